/*
 * Defines six structural element kinds, each pairing an integer code with a lowercase name, and
 * lets callers look one up by name through the base class lookup.
 */
namespace MelroBex.Handlers
{
    public class ElementType : AdvancedEnum
    {
        /// <summary>
        /// Private, so the six static fields below are the only instances; the value and name go to
        /// the base class.
        /// </summary>
        private ElementType(int aValue, string aName) : base(aValue, aName) { }

        public static AdvancedEnum FromName(string name)
        {
            // Passes this type's full name so the base lookup knows which enum's values to search.
            return AdvancedEnum.FromName(typeof(ElementType).FullName, name);
        }
        public static readonly ElementType Wall = new ElementType(1, "wall");
        public static readonly ElementType Slab = new ElementType(2, "slab");
        public static readonly ElementType Column = new ElementType(3, "column");
        public static readonly ElementType Beam = new ElementType(4, "beam");
        public static readonly ElementType Roof = new ElementType(5, "roof");
        public static readonly ElementType Shell = new ElementType(6, "shell");
        
    }
}
