/*
 * A catalogue family entry whose file and text names are resolved against the families directory
 * from Settings. Disposing it also disposes its material.
 */
using System;
using System.Xml.Serialization;

namespace TalriTor.Common.Objects
{
    public class Family : XmlObject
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
            // Removes every ".rfa" occurrence, case-sensitively; for example "Door.rfa" gives
            // "Door".
            return File.Replace(".rfa", string.Empty);
        }

        public override string GetFile()
        {
            return Settings.Instance.FamiliesDir + File;
        }

        protected override void DoDispose()
        {
            // The material is disposed and cleared before base disposal, so a second dispose skips
            // it.
            if (Material != null)
            {
                Material.Dispose();
                Material = null;
            }

            base.DoDispose();
        }
    }
}
