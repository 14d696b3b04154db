/*
 * Building element kinds that XML serialization writes as their value plus one, so Roof (2)
 * becomes "3".
 */
using System.Xml.Serialization;

namespace TalriTor.Common.Objects
{
    public enum SandwichType
    {
        [XmlEnum("1")]
        Wall = 0,
        [XmlEnum("2")]
        Floor,
        [XmlEnum("3")]
        Roof,
        [XmlEnum("4")]
        Ceiling
    }
}
