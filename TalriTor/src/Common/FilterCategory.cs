using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace TalriTor.Common
{
    /// <summary>
    /// Selection filter for selecting of a specified category.
    /// <para>
    /// This is an implementation of the
    /// <see cref="Autodesk.Revit.UI.Selection.ISelectionFilter"/>
    /// which allow the user to highlight only assigned categories
    /// </para>
    /// </summary>
    public class FilterCategory : ISelectionFilter
    {
        private BuiltInCategory category;
        /// <summary>
        /// FilterCategory constructor.
        /// </summary>
        /// <param name="category">Category</param>
        public FilterCategory(BuiltInCategory category)
        {
            this.category = category;
        }
        /// <summary>
        /// Allow the user to pick only this category.
        /// </summary>
        /// <param name="elem">Selected element</param>
        /// <returns>Return true for this category, otherwise false.</returns>
        public bool AllowElement(Element elem)
        {
            // A built-in category's element id equals its enum value, so comparing integers
            // matches the category directly. Subcategories, every other category and elements
            // without a category are rejected.
            if (elem.Category != null && elem.Category.Id.IntegerValue == (int)this.category)
            {
                return true;

            }
            return false;
        }
        /// <summary>
        /// Is always returns false.
        /// </summary>
        /// <param name="reference"></param>
        /// <param name="position"></param>
        /// <returns>Returns false.</returns>
        public bool AllowReference(Reference reference, XYZ position)
        {
            // Picking by reference (faces, edges, points) is never allowed, so only whole elements
            // can be chosen.
            return false;
        }
    }
}
