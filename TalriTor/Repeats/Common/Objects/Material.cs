/*
 * Material data built on BaseProduct, with colours, patterns, appearance, transparency and thermal
 * and structural properties held in private fields behind plain get and set properties. The
 * appearance and the two patterns are BaseRevitNameable objects that can have files on disk, and
 * ClearMess deletes those files.
 */
using System.Xml.Serialization;

namespace TalriTor.Common.Objects
{
    public class Material : BaseProduct
    {
        private string _class;
        private BaseRevitNameable _appearance;
        private Color _color;
        private Color _cutPatternColor;
        private Color _surfacePatternColor;
        /// <summary>
        /// Stored exactly as given; no setter checks its range.
        /// </summary>
        private int _transparency;
        private BaseRevitNameable _cutPattern;
        private BaseRevitNameable _surfacePattern;
        private ThermalProperties _thermalProperties;
        private StructuralProperties _structuralProperties;

        public string Class
        {
            get { return _class; }
            set { _class = value; }
        }

        public BaseRevitNameable Appearance
        {
            get { return _appearance; }
            set { _appearance = value; }
        }

        public Color Color
        {
            get { return _color; }
            set { _color = value; }
        }

        public Color CutPatternColor
        {
            get { return _cutPatternColor; }
            set { _cutPatternColor = value; }
        }

        public Color SurfacePatternColor
        {
            get { return _surfacePatternColor; }
            set { _surfacePatternColor = value; }
        }

        public int Transparency
        {
            get { return _transparency; }
            set { _transparency = value; }
        }

        public BaseRevitNameable CutPattern
        {
            get { return _cutPattern; }
            set { _cutPattern = value; }
        }

        public BaseRevitNameable SurfacePattern
        {
            get { return _surfacePattern; }
            set { _surfacePattern = value; }
        }

        public ThermalProperties ThermalProperties
        {
            get { return _thermalProperties; }
            set { _thermalProperties = value; }
        }

        public StructuralProperties StructuralProperties
        {
            get { return _structuralProperties; }
            set { _structuralProperties = value; }
        }

        /// <summary>
        /// Deletes the files behind the appearance and both patterns, skipping any that are null.
        /// The references stay set after their files are deleted, and the other properties are left
        /// unchanged.
        /// </summary>
        public void ClearMess()
        {
            if (Appearance != null)
                Appearance.DeleteFile();
            // Each reference is checked on its own, so a missing appearance does not stop the
            // pattern files from being deleted.
            if (SurfacePattern != null)
                SurfacePattern.DeleteFile();
            if (CutPattern != null)
                CutPattern.DeleteFile();
        }
    }
}
