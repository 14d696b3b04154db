// Stands in for the add-in core's native catalogue XML parser (CMaterialXMLParser_*): loads a package's XML file
// and reads the user data of the element at a path like "Layers/Layer[1]/Material" (indexes 0-based, no index
// meaning the first, "" the root). The user data is the element's "SolveRiaUserData" child, holding the sections
// of the user-data document (see UserData.cs); an element without one has empty user data.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace MelroBex
{
	internal static partial class SolveriaCommon
	{
		internal class CatalogueXml
		{
			public XElement Root;
		}

		public static IntPtr CMaterialXMLParser_Create() => NewHandle(new CatalogueXml());

		public static void CMaterialXMLParser_Delete(IntPtr parser) => FreeHandle(parser);

		/// <summary>0 when loaded, 1 for a missing file, 2 for a file that is not XML.</summary>
		public static int CMaterialXMLParser_Parse(IntPtr parser, string file)
		{
			CatalogueXml p = Deref<CatalogueXml>(parser);
			p.Root = null;
			if (!System.IO.File.Exists(file))
				return 1;
			try
			{
				p.Root = XDocument.Load(file).Root;
				return 0;
			}
			catch (System.Xml.XmlException)
			{
				return 2;
			}
		}

		public static bool CMaterialXMLParser_GetUserData(IntPtr parser, string path, IntPtr userData)
		{
			XElement e = Deref<CatalogueXml>(parser).Root;
			UserDataDoc doc = Doc(userData);
			foreach (string step in (path ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Match m = Regex.Match(step, @"^([^\[]+)(?:\[(\d+)\])?$");
				if (e == null || !m.Success)
					return false;
				e = e.Elements(m.Groups[1].Value).ElementAtOrDefault(m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0);
			}
			if (e == null)
				return false;
			lock (doc)
				doc.Root.ReplaceNodes(e.Element("SolveRiaUserData")?.Elements().Select(x => new XElement(x)));
			return true;
		}
	}
}
