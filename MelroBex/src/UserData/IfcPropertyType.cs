/*
 * Enumeration-like class with six named instances, indices 0 to 5, and an implicit conversion from
 * int.
 */
namespace MelroBex.UserData
{
	public class IfcPropertyType : AdvancedEnum
	{
		protected IfcPropertyType(int index, string name)
			: base(index, name) { }

		public static implicit operator IfcPropertyType(int index)
		{
			// Looks up the index in the base class's values map under this type's full name; an
			// unknown index such as 9 gives null rather than throwing.
			return values[typeof(IfcPropertyType).FullName].TryGetValue(index, out AdvancedEnum val) ? (IfcPropertyType)val : null;
		}

		public static readonly IfcPropertyType SingleValue = new IfcPropertyType(0, "SingleValue");
		public static readonly IfcPropertyType ListValue = new IfcPropertyType(1, "ListValue");
		public static readonly IfcPropertyType BoundedValue = new IfcPropertyType(2, "BoundedValue");
		public static readonly IfcPropertyType EnumeratedValue = new IfcPropertyType(3, "EnumeratedValue");
		public static readonly IfcPropertyType TableValue = new IfcPropertyType(4, "TableValue");
		public static readonly IfcPropertyType ReferenceValue = new IfcPropertyType(5, "ReferenceValue");
	}
}
