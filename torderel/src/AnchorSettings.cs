using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace torderel
{
    /// <summary>
    /// Files of the module (all in Resources beside the assembly) and the UI strings of App.Lang from
    /// anchor-data.xml (English first, then App.Lang over it). Instance never throws.
    /// </summary>
    public class AnchorSettings
    {
        private static AnchorSettings instance;

        public static AnchorSettings Instance
        {
            get
            {
                return instance ??= new AnchorSettings();
            }
        }

        private AnchorSettings()
        {
            // CodeBase is where the assembly was loaded from, also when a test runner shadow-copies it.
            string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(AnchorSettings).Assembly.CodeBase).LocalPath), "Resources");
            DataFile = Path.Combine(dir, "anchor-data.xml");
            AnchorTemplateFamily = Path.Combine(dir, "anchor_template.rft");
            ScheduleTemplate = Path.Combine(dir, "anchor_schedule.rvt");
            ProgressImage = Path.Combine(dir, "progress.png");
            Strings = new Dictionary<string, string>();
            try
            {
                XElement data = XElement.Load(DataFile);
                foreach (string lang in new[] { "en", App.Lang })
                {
                    foreach (XElement s in data.Elements("Strings").Where(x => (string)x.Attribute("lang") == lang).Elements("String"))
                    {
                        Strings[(string)s.Attribute("key")] = s.Value;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public Dictionary<string, string> Strings { get; private set; }

        /// <summary>
        /// Generic model family template: subcategories ETICS_kotveni(_popiska), materials ETICS_0..16
        /// and LOAD_01..11, the type parameters of every language.
        /// </summary>
        public string AnchorTemplateFamily { get; private set; }

        /// <summary>
        /// Project holding the anchor schedule under its name in each language.
        /// </summary>
        public string ScheduleTemplate { get; private set; }

        public string ProgressImage { get; private set; }

        /// <summary>
        /// Strings, wind areas, cities and terrain categories.
        /// </summary>
        public string DataFile { get; private set; }
    }
}
