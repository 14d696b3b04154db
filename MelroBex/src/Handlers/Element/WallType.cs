/*
 * Defines three fixed wall type values, each passing an index and short name to the AdvancedEnum
 * base.
 */
namespace MelroBex.Handlers.Element
{
    public class WallType : AdvancedEnum
    {
        public readonly static WallType Normal = new WallType(0, "normal");
        public readonly static WallType Trapezoid = new WallType(1, "trapez");
        public readonly static WallType Polygonal = new WallType(2, "polygon");

        /// <summary>
        /// Being protected, only this class or subclasses can create further wall types.
        /// </summary>
        protected WallType(int index, string name) : base(index, name)
        {
        }
    }
}
