/*
 * Three-state logical value (false, true, unknown) defined as an AdvancedEnum with indices 0, 1
 * and 2.
 */
namespace MelroBex.UserData
{
    // For internal use only. May be removed in future release.
    public class IfcLogicalValue : AdvancedEnum
    {
        protected IfcLogicalValue(int index, string name) : base(index, name) { }
        /// <summary>
        /// Looks the index up in this type's entry of the inherited values table. An index with no
        /// entry yields null instead of throwing.
        /// </summary>
        public static implicit operator IfcLogicalValue(int index)
        {
            AdvancedEnum enumVal;
            return (IfcLogicalValue)(values[typeof(IfcLogicalValue).FullName].TryGetValue(index, out enumVal) ? enumVal : null);
        }

        public static readonly IfcLogicalValue False = new IfcLogicalValue(0, "false");
        public static readonly IfcLogicalValue True = new IfcLogicalValue(1, "true");
        public static readonly IfcLogicalValue Unknown = new IfcLogicalValue(2, "unknown");
    }
}
