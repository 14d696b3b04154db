/*
 * Selection filter for the layers-tag pick. It accepts walls, floors, roofs, ceilings and RoofType
 * elements, and rejects every reference checked through AllowReference.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace TalriTor.LayersTag
{
    class StructureFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            if (elem is Wall)
                return true;
            else if (elem is Floor)
                return true;
            else if (elem is RoofType)
                return true;
            else if (elem is RoofBase)
                return true;
            else if (elem is CeilingAndFloor)
                return true;
            else return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
