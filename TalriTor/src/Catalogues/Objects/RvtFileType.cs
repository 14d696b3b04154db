/*
 * File kinds that XML serialization writes as their underlying value plus one, so CutFill (1)
 * becomes "2".
 */
using System.Xml.Serialization;

namespace TalriTor.Catalogues.Objects
{
    public enum RvtFileType
    {
        [XmlEnum("1")]
        Appearance = 0,
        [XmlEnum("2")]
        CutFill,
        [XmlEnum("3")]
        SurfaceFill
    }
}
