/*
 * Plain data holder for one plugin's descriptive fields: author, product, name, version, product
 * and upgrade codes, and XML file, each a settable string.
 */
using System.Xml.Serialization;

namespace TalriTor.PluginUpdater
{
    public class Plugin
    {
        public override string ToString()
        {
            return base.ToString();
        }

        public string Author { get; set; }

        public string AutodeskProduct { get; set; }

        public string Name { get; set; }

        public string AppVersion { get; set; }

        public string ProductCode { get; set; }

        public string UpgradeCode { get; set; }

        public string XmlFile { get; set; } 
    }
}
