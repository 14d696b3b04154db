/*
 * Four layered element kinds, written to XML as the numbers 1 to 4.
 */
using System.Xml.Serialization;

namespace TalriTor.Common.Objects
{
  public enum SandwichType
  {
    [XmlEnum("1")]
    Wall,
    [XmlEnum("2")]
    Floor,
    [XmlEnum("3")]
    Roof,
    [XmlEnum("4")]
    Ceiling
  }
}
