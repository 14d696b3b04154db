/*
 * Limits interactive picking to whole Wall and FaceWall elements; references such as faces or
 * edges are always refused.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace torderel.Model.Revit
{
    public class SelectionWallFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            return elem is Wall || elem is FaceWall;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
