using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace TalriTor.Common
{
    /// <summary>
    /// Selection filter that admits only elements of one built-in category. References such as
    /// faces or edges are always rejected.
    /// </summary>
    public class FilterCategory : ISelectionFilter
    {
        private BuiltInCategory category;

        public FilterCategory(BuiltInCategory category)
        {
            this.category = category;
        }

        public bool AllowElement(Element elem)
        {
            // Built-in category ids equal the integer value of their BuiltInCategory. Elements
            // without a category are rejected.
            if (elem.Category != null && elem.Category.Id.IntegerValue == (int)category)
                return true;
            else
                return false;
        }

        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
