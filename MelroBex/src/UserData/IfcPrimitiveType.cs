/*
 * Primitive kinds of an IFC value, defined as an AdvancedEnum with indices 0 to 5. IfcValueType
 * reads a value type's primitive kind through this type and hands it back to SetType when changing
 * it.
 */
using System;

namespace MelroBex.UserData
{
    // For internal use only. May be removed in future release.
    public class IfcPrimitiveType : AdvancedEnum
    {
        protected IfcPrimitiveType(int index, string name) : base(index, name) { }
        /// <summary>
        /// Uses the same lookup as IfcLogicalValue: the index is searched in this type's entry of
        /// the inherited values table, and an unknown index yields null rather than an exception.
        /// </summary>
        public static implicit operator IfcPrimitiveType(int index)
        {
            AdvancedEnum enumVal;
            return (IfcPrimitiveType)(values[typeof(IfcPrimitiveType).FullName].TryGetValue(index, out enumVal) ? enumVal : null);
        }

        public static readonly IfcPrimitiveType Int = new IfcPrimitiveType(0, "int");
        public static readonly IfcPrimitiveType Real = new IfcPrimitiveType(1, "real");
        public static readonly IfcPrimitiveType Bool = new IfcPrimitiveType(2, "bool");
        public static readonly IfcPrimitiveType Logical = new IfcPrimitiveType(3, "logical");
        public static readonly IfcPrimitiveType String = new IfcPrimitiveType(4, "string");
        public static readonly IfcPrimitiveType Complex = new IfcPrimitiveType(5, "complex");
    }
}
