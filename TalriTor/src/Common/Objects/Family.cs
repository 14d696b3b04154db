/*
 * Describes a catalogue family whose file names are stored relative to the families folder from
 * Settings. GetTxt and GetFile turn them into full paths, and disposing the family also disposes
 * its material.
 */
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System;

namespace TalriTor.Common.Objects
{
    public class Family: XmlObject
    {
        public string Txt { get; set; }
        public string GetTxt()
        {
            return Settings.Instance.FamiliesDir + Txt;
        }
        public Material Material { get; set; }
        public string MaterialParameter { get; set; }
        public string GetFamilyName()
        {
            // Removes every ".rfa" in the name, case-sensitively: "Door.rfa" gives "Door", but
            // "Door.RFA" stays unchanged.
            return File.Replace(".rfa", string.Empty);
        }
        public override string GetFile()
        {
            return Settings.Instance.FamiliesDir + File;
        }

        protected override void DoDispose()
        {

            if (this.Material != null)
            {
                Material.Dispose();
                Material = null;
            }

            base.DoDispose();
        }
    }
}
