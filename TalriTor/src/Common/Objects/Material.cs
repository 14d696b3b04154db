/*
 * Holds catalogue material data: colours, transparency, appearance and pattern assets, and thermal
 * and structural properties. Its only behaviour, ClearMess, removes the files behind the asset
 * references.
 */
using torderel.Model.Revit.UserData;
using System.Xml.Serialization;
using Autodesk.Revit.DB.Structure;
using MelroBex;

namespace TalriTor.Common.Objects
{
    public class Material: BaseProduct
    {
        public string Class { get; set; }
        public BaseRevitNameable Appearance { get; set; }
        public Color Color { get; set; }
        public Color CutPatternColor { get; set; }
        public Color SurfacePatternColor { get; set; }
        public int Transparency { get; set; }
        public BaseRevitNameable CutPattern { get; set; }
        public BaseRevitNameable SurfacePattern { get; set; }
        public ThermalProperties ThermalProperties { get; set; }
        public StructuralProperties StructuralProperties { get; set; }

        public void ClearMess()
        {
            // DeleteFile is called on the appearance and on both patterns, and any of them left
            // null is skipped.
            if (Appearance != null) Appearance.DeleteFile();
            if (SurfacePattern != null) SurfacePattern.DeleteFile();
            if (CutPattern != null) CutPattern.DeleteFile();
        }
    }
}
