/*
 * Three file kinds, written to XML as the numbers 1 to 3.
 */
using System.Xml.Serialization;


namespace TalriTor.Catalogues.Objects
{
  public enum RvtFileType
  {
    [XmlEnum("1")]
    Appearance,
    [XmlEnum("2")]
    CutFill,
    [XmlEnum("3")]
    SurfaceFill
  }
}
