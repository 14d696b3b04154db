// Stands in for the add-in core's native user data (SolveriaUserData_*, SolveriaXMLProperties_*,
// SolveriaXMLPropertySets_*, TiXmlElement_*): an XML document
//   <UserData><XMLProperties><Property Name=".." [Title Guid Unit ParameterType Description]>value</Property>...
//   </XMLProperties><PropertySets><PropertySet Name Title Guid><Property .../>...</PropertySet></PropertySets>
//   <IFC>...</IFC></UserData>
// with unique properties (one per Name), property sets and IFC sets, serialized as UTF-8 and read back, and JSON
// both ways. Handles returned by the getters are views into their owner: deleting one leaves the data alone.
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Formatting = Newtonsoft.Json.Formatting;

namespace MelroBex
{
	internal static partial class SolveriaCommon
	{
		internal const string PropertiesSection = "XMLProperties", PropertySetsSection = "PropertySets", IfcSection = "IFC";
		static readonly string[] s_sections = { PropertiesSection, PropertySetsSection, IfcSection };

		internal class UserDataDoc
		{
			public XElement Root = new XElement("UserData");
			public string LastError = "";
		}

		/// <summary>A view on one section of a document; the section is made when first written.</summary>
		internal class Section
		{
			public readonly UserDataDoc Doc;
			public readonly string Name;
			public Section(UserDataDoc doc, string name) { Doc = doc; Name = name; }

			public XElement Get(bool create)
			{
				lock (Doc)
				{
					XElement e = Doc.Root.Element(Name);
					if (e != null || !create)
						return e;
					// Sections keep one order, so equal data serializes equally.
					XElement next = Doc.Root.Elements().FirstOrDefault(x => Array.IndexOf(s_sections, x.Name.LocalName) > Array.IndexOf(s_sections, Name));
					if (next != null)
						next.AddBeforeSelf(e = new XElement(Name));
					else
						Doc.Root.Add(e = new XElement(Name));
					return e;
				}
			}
		}

		static UserDataDoc Doc(IntPtr h) => Deref<UserDataDoc>(h);

		public static IntPtr SolveriaUserData_Create() => NewHandle(new UserDataDoc());

		public static void SolveriaUserData_Delete(IntPtr userData) => FreeHandle(userData);

		public static int SolveriaUserData_ReadFromMemory(IntPtr userData, byte[] data, int length)
		{
			UserDataDoc doc = Doc(userData);
			try
			{
				XElement root = XElement.Parse(Encoding.UTF8.GetString(data, 0, length).TrimStart('\uFEFF'));
				lock (doc)
					doc.Root.ReplaceNodes(root.Elements());
				doc.LastError = "";
				return 0;
			}
			catch (XmlException ex)
			{
				doc.LastError = ex.Message;
				return 1;
			}
		}

		public static string SolveriaUserData_GetLastParseErrorMsg(IntPtr userData) => Doc(userData).LastError;

		public static int SolveriaUserData_Serialize(IntPtr userData, byte[] buffer, int size)
		{
			UserDataDoc doc = Doc(userData);
			byte[] data;
			lock (doc)
				data = Encoding.UTF8.GetBytes(doc.Root.ToString(SaveOptions.DisableFormatting));
			if (buffer != null)
				Array.Copy(data, buffer, Math.Min(size, data.Length));
			return data.Length;
		}

		public static bool SolveriaUserData_IsDefault(IntPtr userData)
		{
			UserDataDoc doc = Doc(userData);
			lock (doc)
				return !doc.Root.Elements().Any(e => e.HasElements);
		}

		public static void SolveriaUserData_MakeDefault(IntPtr userData)
		{
			UserDataDoc doc = Doc(userData);
			lock (doc)
				doc.Root.RemoveNodes();
		}

		public static IntPtr SolveriaUserData_GetProperties(IntPtr userData) => NewHandle(new Section(Doc(userData), PropertiesSection));
		public static IntPtr SolveriaUserData_GetPropertySets(IntPtr userData) => NewHandle(new Section(Doc(userData), PropertySetsSection));
		public static IntPtr SolveriaUserData_GetIfcProperties(IntPtr userData) => NewHandle(new Section(Doc(userData), IfcSection));

		/// <summary>The section by its XML name or its JSON name ("properties", "property_sets", "ifc").</summary>
		public static void SolveriaUserData_ClearData(IntPtr userData, string dataName)
		{
			UserDataDoc doc = Doc(userData);
			lock (doc)
				doc.Root.Elements().Where(e => string.Equals(e.Name.LocalName, dataName, StringComparison.OrdinalIgnoreCase) || string.Equals(JsonName(e.Name.LocalName), dataName, StringComparison.OrdinalIgnoreCase)).Remove();
		}

		static string JsonName(string section) => section == PropertiesSection ? "properties" : section == PropertySetsSection ? "property_sets" : section.ToLowerInvariant();

		public static string SolveriaUserData_ToJson(IntPtr userData)
		{
			UserDataDoc doc = Doc(userData);
			var json = new JObject();
			lock (doc)
			{
				json["properties"] = PropertiesToJson(doc.Root.Element(PropertiesSection));
				json["property_sets"] = new JArray(doc.Root.Element(PropertySetsSection)?.Elements().Select(set =>
				{
					JObject o = AttributesToJson(set);
					o["properties"] = PropertiesToJson(set);
					return o;
				}) ?? Enumerable.Empty<JObject>());
				json["ifc"] = IfcToJson(doc.Root.Element(IfcSection));
			}
			return json.ToString(Formatting.None);
		}

		public static int SolveriaUserData_FromJson(IntPtr userData, string json)
		{
			UserDataDoc doc = Doc(userData);
			try
			{
				JObject source = JObject.Parse(json);
				var root = new XElement("UserData");
				if (source["properties"] is JObject props && props.Count > 0)
					root.Add(PropertiesFromJson(new XElement(PropertiesSection), props));
				if (source["property_sets"] is JArray sets && sets.Count > 0)
					root.Add(new XElement(PropertySetsSection, sets.OfType<JObject>().Select(set =>
						PropertiesFromJson(AttributesFromJson(new XElement("PropertySet"), set, "properties"), set["properties"] as JObject))));
				if (source["ifc"] is JArray ifc && ifc.Count > 0)
					root.Add(IfcFromJson(ifc));
				// Only the sections the JSON names are replaced; the others (such as <Etics>) stay.
				lock (doc)
					foreach (string section in s_sections.Where(x => source[JsonName(x)] != null))
					{
						XElement e = root.Element(section);
						if (e == null)
							doc.Root.Element(section)?.Remove();
						else
							new Section(doc, section).Get(true).ReplaceWith(e);
					}
				return 0;
			}
			catch (Exception ex) when (ex is JsonException || ex is InvalidCastException || ex is ArgumentException)
			{
				doc.LastError = ex.Message;
				return 1;
			}
		}

		// A property is "Name": "value", or "Name": {"value": .., other attributes} when it has more attributes.
		static JObject PropertiesToJson(XElement owner)
		{
			var json = new JObject();
			foreach (XElement p in owner?.Elements() ?? Enumerable.Empty<XElement>())
			{
				string name = (string)p.Attribute("Name") ?? "";
				if (p.Attributes().Count() <= 1)
					json[name] = p.Value;
				else
				{
					JObject o = AttributesToJson(p, "Name");
					o["value"] = p.Value;
					json[name] = o;
				}
			}
			return json;
		}

		static XElement PropertiesFromJson(XElement owner, JObject json)
		{
			foreach (JProperty p in json?.Properties() ?? Enumerable.Empty<JProperty>())
			{
				var e = new XElement("Property", new XAttribute("Name", p.Name));
				if (p.Value is JObject o)
					AttributesFromJson(e, o, "value").Value = (string)o["value"] ?? "";
				else
					e.Value = (string)p.Value ?? "";
				owner.Add(e);
			}
			return owner;
		}

		static JObject AttributesToJson(XElement e, string skip = null)
		{
			var json = new JObject();
			foreach (XAttribute a in e.Attributes())
				if (a.Name.LocalName != skip)
					json[a.Name.LocalName] = a.Value;
			return json;
		}

		static XElement AttributesFromJson(XElement e, JObject json, params string[] skip)
		{
			foreach (JProperty p in json.Properties())
				if (!skip.Contains(p.Name) && p.Value.Type != JTokenType.Object && p.Value.Type != JTokenType.Array)
					e.SetAttributeValue(p.Name, (string)p.Value);
			return e;
		}

		// ---- unique properties ----
		static Section View(IntPtr h) => Deref<Section>(h);

		static XElement FindProperty(XElement owner, string name) => owner?.Elements().FirstOrDefault(e => (string)e.Attribute("Name") == name);

		public static void SolveriaXMLProperties_Delete(IntPtr properties) => FreeHandle(properties);

		public static void SolveriaXMLProperties_Clear(IntPtr properties)
		{
			Section s = View(properties);
			lock (s.Doc)
				s.Get(false)?.RemoveNodes();
		}

		public static string SolveriaXMLProperties_GetUniquePropertyValueOrDefault(IntPtr properties, string name, string defaultValue)
		{
			Section s = View(properties);
			lock (s.Doc)
				return FindProperty(s.Get(false), name)?.Value ?? defaultValue;
		}

		public static string SolveriaXMLProperties_GetUniquePropertyValue(IntPtr properties, string name)
		{
			Section s = View(properties);
			lock (s.Doc)
			{
				XElement p = FindProperty(s.Get(false), name);
				if (p == null)
					Fail("No unique property " + name, -3);
				return p.Value;
			}
		}

		public static bool SolveriaXMLProperties_HasUniquePropertyValue(IntPtr properties, string name)
		{
			Section s = View(properties);
			lock (s.Doc)
				return FindProperty(s.Get(false), name) != null;
		}

		static XElement SetProperty(Section s, string name)
		{
			XElement owner = s.Get(true);
			XElement p = FindProperty(owner, name);
			if (p == null)
				owner.Add(p = new XElement("Property", new XAttribute("Name", name)));
			return p;
		}

		public static bool SolveriaXMLProperties_SetUniquePropertyValue(IntPtr properties, string name, string value)
		{
			Section s = View(properties);
			lock (s.Doc)
				SetProperty(s, name).Value = value ?? "";
			return true;
		}

		public static bool SolveriaXMLProperties_SetUniquePropertyCDataValue(IntPtr properties, string name, byte[] value, int length)
		{
			Section s = View(properties);
			lock (s.Doc)
				SetProperty(s, name).ReplaceNodes(new XCData(Convert.ToBase64String(value, 0, length)));
			return true;
		}

		public static bool SolveriaXMLProperties_ClearUniqueProperty(IntPtr properties, string name)
		{
			Section s = View(properties);
			lock (s.Doc)
			{
				XElement p = FindProperty(s.Get(false), name);
				p?.Remove();
				return p != null;
			}
		}

		public static string SolveriaXMLProperties_ToJson(IntPtr properties)
		{
			Section s = View(properties);
			lock (s.Doc)
				return PropertiesToJson(s.Get(false)).ToString(Formatting.None);
		}

		public static IntPtr SolveriaXMLProperties_GetFirstUniqueProperty(IntPtr properties)
		{
			if (properties == IntPtr.Zero)
				return IntPtr.Zero;
			Section s = View(properties);
			lock (s.Doc)
				return ElementHandle(s.Get(false)?.Elements().FirstOrDefault());
		}

		// ---- property sets and elements ----
		public static void SolveriaXMLPropertySets_Delete(IntPtr sets) => FreeHandle(sets);

		public static IntPtr SolveriaXMLPropertySets_GetFirstSet(IntPtr sets)
		{
			Section s = View(sets);
			lock (s.Doc)
				return ElementHandle(s.Get(false)?.Elements().FirstOrDefault());
		}

		public static IntPtr SolveriaXMLPropertySets_NextSet(IntPtr set) => TiXmlElement_NextSibling(set);

		public static IntPtr SolveriaXMLPropertySets_GetSet(IntPtr sets, string name)
		{
			Section s = View(sets);
			lock (s.Doc)
				return ElementHandle(FindProperty(s.Get(false), name));
		}

		public static string TiXmlElement_Attribute(IntPtr element, string name) => (string)Element(element).Attribute(name) ?? "";

		public static string TiXmlElement_TextValue(IntPtr element) => Element(element).Value;

		public static IntPtr TiXmlElement_NextSibling(IntPtr element) => ElementHandle(Element(element).ElementsAfterSelf().FirstOrDefault());

		public static IntPtr TiXmlElement_FirstChildElement(IntPtr element) => ElementHandle(Element(element).Elements().FirstOrDefault());
	}
}
