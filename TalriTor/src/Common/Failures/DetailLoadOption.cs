using Autodesk.Revit.DB;

namespace TalriTor.Common.Failures
{
    /// <summary>
    /// Family load options for CAD details: an existing detail family is overwritten. The import's
    /// progress form is closed first, so it does not stay on top while Revit replaces the family.
    /// </summary>
    public class DetailLoadOption : IFamilyLoadOptions
    {
        private ProgressForm progress;

        public DetailLoadOption(ProgressForm progress)
        {
            this.progress = progress;
        }

        public bool OnFamilyFound(bool familyInUse, out bool overwriteParameterValues)
        {
            if (progress != null)
            {
                progress.CloseForm();
            }
            overwriteParameterValues = true;
            return true;
        }

        public bool OnSharedFamilyFound(Autodesk.Revit.DB.Family sharedFamily, bool familyInUse, out FamilySource source, out bool overwriteParameterValues)
        {
            source = FamilySource.Family;
            return OnFamilyFound(familyInUse, out overwriteParameterValues);
        }
    }
}
