// Stands in for the add-in core's native IFC user data (IFCUserData*): the IFC section of a user-data document
// (see UserData.cs), <IFC><PropertySet Name DisplayName Applicability="IfcWall;IfcSlab"><Property Name DisplayName
// Description Type="0..5" Custom="1"><Type Column="0" IfcType PrimitiveType="real" Unit UnitName DisplayName
// Definition/><Value Column="0" Definition Referenced="1">text</Value>...</Property></PropertySet></IFC>.
// Every handle a getter returns is a view on its element; values and types asked for are made when missing.
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;

namespace MelroBex
{
	internal static partial class SolveriaCommon
	{
		static readonly string[] s_primitiveTypes = { "int", "real", "bool", "logical", "string", "complex" };

		static XElement Ifc(IntPtr h) => Deref<Section>(h).Get(true);
		static XElement Node(IntPtr h) => Deref<XElement>(h);
		static string Attr(IntPtr h, string name) => (string)Node(h).Attribute(name) ?? "";
		static IntPtr ByName(XElement owner, string name, string what)
		{
			XElement e = FindProperty(owner, name);
			if (e == null)
				Fail("No IFC " + what + " " + name, -3);
			return NewHandle(e);
		}
		static IntPtr ByIndex(XElement owner, string kind, int index)
		{
			XElement e = owner.Elements(kind).ElementAtOrDefault(index);
			if (e == null)
				Fail("No IFC " + kind + " at " + index, -3);
			return NewHandle(e);
		}
		static XElement Child(XElement owner, string kind, int column, int index = 0)
		{
			var all = owner.Elements(kind).Where(e => ((int?)e.Attribute("Column") ?? 0) == column).ToList();
			for (int i = all.Count; i <= index; i++)
				owner.Add(new XElement(kind, new XAttribute("Column", column)));
			return owner.Elements(kind).Where(e => ((int?)e.Attribute("Column") ?? 0) == column).ElementAt(index);
		}

		internal static JArray IfcToJson(XElement ifc) => new JArray(ifc?.Elements().Select(NodeToJson) ?? Enumerable.Empty<JObject>());

		static JObject NodeToJson(XElement e)
		{
			JObject json = AttributesToJson(e);
			json["kind"] = e.Name.LocalName;
			if (e.HasElements)
				json["items"] = new JArray(e.Elements().Select(NodeToJson));
			else if (e.Value.Length > 0)
				json["value"] = e.Value;
			return json;
		}

		internal static XElement IfcFromJson(JArray json) => new XElement(IfcSection, json.OfType<JObject>().Select(NodeFromJson));

		static XElement NodeFromJson(JObject json)
		{
			XElement e = AttributesFromJson(new XElement((string)json["kind"] ?? "PropertySet"), json, "kind", "value");
			if (json["items"] is JArray items)
				e.Add(items.OfType<JObject>().Select(NodeFromJson));
			else if (json["value"] != null)
				e.Value = (string)json["value"];
			return e;
		}

		public static IntPtr IFCUserData_Create() => NewHandle(new Section(new UserDataDoc(), IfcSection));
		public static void IFCUserData_Delete(IntPtr ifc) => FreeHandle(ifc);
		public static string IFCUserData_ToJSON(IntPtr ifc) => IfcToJson(Ifc(ifc)).ToString(Formatting.None);
		public static bool IFCUserData_HasProperty(IntPtr ifc, string setName, string propertyName) => FindProperty(FindProperty(Ifc(ifc), setName), propertyName) != null;
		public static IntPtr IFCUserData_GetPropertySetByName(IntPtr ifc, string setName) => ByName(Ifc(ifc), setName, "property set");
		public static IntPtr IFCUserData_GetPropertySet(IntPtr ifc, int index) => ByIndex(Ifc(ifc), "PropertySet", index);
		public static int IFCUserData_GetPropertySetsCount(IntPtr ifc) => Ifc(ifc).Elements("PropertySet").Count();

		public static void IFCUserDataPropertySet_Delete(IntPtr set) => FreeHandle(set);
		public static string IFCUserDataPropertySet_ToJSON(IntPtr set) => NodeToJson(Node(set)).ToString(Formatting.None);
		public static string IFCUserDataPropertySet_GetName(IntPtr set) => Attr(set, "Name");
		public static string IFCUserDataPropertySet_GetDisplayName(IntPtr set) => Attr(set, "DisplayName");
		public static int IFCUserDataPropertySet_GetPropertiesCount(IntPtr set) => Node(set).Elements("Property").Count();
		public static bool IFCUserDataPropertySet_IsApplicableOnEntity(IntPtr set, string entity)
		{
			string[] entities = Attr(set, "Applicability").Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			return entities.Length == 0 || entities.Contains(entity, StringComparer.OrdinalIgnoreCase);
		}
		public static bool IFCUserDataPropertySet_HasProperty(IntPtr set, string propertyName) => FindProperty(Node(set), propertyName) != null;
		public static IntPtr IFCUserDataPropertySet_GetProperty(IntPtr set, int index) => ByIndex(Node(set), "Property", index);
		public static IntPtr IFCUserDataPropertySet_GetPropertyByName(IntPtr set, string propertyName) => ByName(Node(set), propertyName, "property");

		public static void IFCUserDataProperty_Delete(IntPtr property) => FreeHandle(property);
		public static string IFCUserDataProperty_ToJSON(IntPtr property) => NodeToJson(Node(property)).ToString(Formatting.None);
		public static string IFCUserDataProperty_GetName(IntPtr property) => Attr(property, "Name");
		public static string IFCUserDataProperty_GetDisplayName(IntPtr property) => Attr(property, "DisplayName");
		public static string IFCUserDataProperty_GetDescription(IntPtr property) => Attr(property, "Description");
		public static string IFCUserDataProperty_GetValueAsString(IntPtr property) => string.Join("; ", Node(property).Elements("Value").Select(v => v.Value));
		public static string IFCUserDataProperty_GetValueAsDisplayString(IntPtr property) => string.Join("; ", Node(property).Elements("Value").Select(v => DisplayString(v)));
		public static int IFCUserDataProperty_GetTypeEnum(IntPtr property) => (int?)Node(property).Attribute("Type") ?? 0;
		public static void IFCUserDataProperty_SetPropertyType(IntPtr property, int type) => Node(property).SetAttributeValue("Type", type);
		public static int IFCUserDataProperty_GetValuesCount(IntPtr property) => Node(property).Elements("Value").Count(v => ((int?)v.Attribute("Column") ?? 0) == 0);
		public static bool IFCUserDataProperty_IsCustom(IntPtr property) => Attr(property, "Custom") == "1";
		public static IntPtr IFCUserDataProperty_GetValueType(IntPtr property, int column) => NewHandle(Child(Node(property), "Type", column));
		public static IntPtr IFCUserDataProperty_GetValue(IntPtr property, int index, int column) => NewHandle(Child(Node(property), "Value", column, index));

		static XElement TypeOf(XElement value) => Child(value.Parent, "Type", (int?)value.Attribute("Column") ?? 0);
		static string DisplayString(XElement value)
		{
			string unit = (string)TypeOf(value).Attribute("UnitName") ?? "";
			return unit.Length > 0 ? value.Value + " " + unit : value.Value;
		}
		static string Invariant(IConvertible v) => v.ToString(CultureInfo.InvariantCulture);

		public static void IFCUserDataValue_Delete(IntPtr value) => FreeHandle(value);
		public static string IFCUserDataValue_ToJSON(IntPtr value) => NodeToJson(Node(value)).ToString(Formatting.None);
		public static string IFCUserDataValue_GetDefinition(IntPtr value) => Attr(value, "Definition");
		public static string IFCUserDataValue_GetAsDisplayString(IntPtr value) => DisplayString(Node(value));
		public static string IFCUserDataValue_GetAsString(IntPtr value) => Node(value).Value;
		public static void IFCUserDataValue_SetValue(IntPtr value, string text) => Node(value).Value = text ?? "";
		public static double IFCUserDataValue_GetAsReal(IntPtr value) => double.TryParse(Node(value).Value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0d;
		public static void IFCUserDataValue_SetDoubleValue(IntPtr value, double number) => Node(value).Value = Invariant(number);
		public static long IFCUserDataValue_GetAsInt(IntPtr value) => long.TryParse(Node(value).Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l) ? l : 0L;
		public static void IFCUserDataValue_SetIntValue(IntPtr value, long number) => Node(value).Value = Invariant(number);
		public static bool IFCUserDataValue_GetAsBool(IntPtr value) => Node(value).Value == "true" || Node(value).Value == "1";
		public static void IFCUserDataValue_SetBoolValue(IntPtr value, bool flag) => Node(value).Value = flag ? "true" : "false";
		public static int IFCUserDataValue_GetAsLogical(IntPtr value) => Node(value).Value == "true" ? 1 : Node(value).Value == "false" ? 0 : 2;
		public static void IFCUserDataValue_SetLogicalValue(IntPtr value, int logical) => Node(value).Value = logical == 1 ? "true" : logical == 0 ? "false" : "unknown";
		public static bool IFCUserDataValue_IsReferenced(IntPtr value) => Attr(value, "Referenced") == "1";
		public static IntPtr IFCUserDataValue_GetDataType(IntPtr value) => NewHandle(TypeOf(Node(value)));

		public static void IFCUserDataValueType_Delete(IntPtr type) => FreeHandle(type);
		public static string IFCUserDataValueType_ToJSON(IntPtr type) => NodeToJson(Node(type)).ToString(Formatting.None);
		public static string IFCUserDataValueType_GetIfcType(IntPtr type) => Attr(type, "IfcType");
		public static int IFCUserDataValueType_GetPrimitiveTypeEnum(IntPtr type)
		{
			int i = Array.IndexOf(s_primitiveTypes, Attr(type, "PrimitiveType"));
			return i < 0 ? 4 : i;
		}
		public static string IFCUserDataValueType_GetDisplayName(IntPtr type) => Attr(type, "DisplayName");
		public static string IFCUserDataValueType_GetDefinition(IntPtr type) => Attr(type, "Definition");
		public static string IFCUserDataValueType_GetUnitName(IntPtr type) => Attr(type, "UnitName");
		public static string IFCUserDataValueType_GetUnit(IntPtr type) => Attr(type, "Unit");
		public static bool IFCUserDataValueType_IsDerived(IntPtr type) => Node(type).Element("Type") != null;
		public static bool IFCUserDataValueType_HasBaseType(IntPtr type) => Node(type).Element("Type") != null;
		public static IntPtr IFCUserDataValueType_GetBaseType(IntPtr type)
		{
			XElement t = Node(type);
			if (t.Element("Type") == null)
				t.Add(new XElement("Type"));
			return NewHandle(t.Element("Type"));
		}
		public static int IFCUserDataValueType_GetComplexComponentsCount(IntPtr type) => Node(type).Elements("Component").Count();
		public static bool IFCUserDataValueType_SetType(IntPtr type, string ifcType, string primitiveTypeName)
		{
			if (Array.IndexOf(s_primitiveTypes, primitiveTypeName) < 0)
				return false;
			Node(type).SetAttributeValue("IfcType", ifcType);
			Node(type).SetAttributeValue("PrimitiveType", primitiveTypeName);
			return true;
		}
	}
}
