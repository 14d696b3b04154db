using System.Xml.Serialization;

namespace torderel.Model.Revit.UserData
{
    /// <summary>
    /// The user data of a build-up as xml: its composition and its ETICS anchoring. Other sections of
    /// the user data are skipped when read.
    /// </summary>
    [XmlRoot("UserData")]
    public class SolveRiaUserData
    {
        public Composition Composition { get; set; }

        public Etics Etics { get; set; }

        /// <summary>
        /// Null for empty or unreadable data.
        /// </summary>
        public static SolveRiaUserData FromString(string data)
        {
            try
            {
                return string.IsNullOrEmpty(data) ? null : WriteToXml.DeserializeFromString<SolveRiaUserData>(data);
            }
            catch (System.InvalidOperationException)
            {
                return null;
            }
        }
    }
}
