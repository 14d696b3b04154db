/*
 * Holds a plugin's metadata as settable string properties that stay null until assigned, with
 * missing-XML-comment warnings suppressed.
 */
#pragma warning disable 1591
namespace TalriTor.PluginUpdater {
	public class Plugin {

		public string Author { get; set; }
		public string AutodeskProduct { get; set; }
		public string Name { get; set; }
		public string AppVersion { get; set; }
		public string ProductCode { get; set; }
		public string UpgradeCode { get; set; }
		public string XmlFile { get; set; }

		/// <summary>
		/// Defers to object.ToString, so it returns the type's full name, not any property value.
		/// </summary>
		public override string ToString() {
			return base.ToString();
		}
	}
}
