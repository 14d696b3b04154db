/*
 * Describes a column element built from optional parts. ColumnInfo creates attributes, placement,
 * quantities, geometry, user data and IFC properties only for the flags requested. It exposes them
 * through the element-info interface so generic code can serialize each part. ColumnQuantities
 * groups its numbers into volume, surface, area, perimeter and height sections when turned into
 * JSON.
 */
using MelroBex.UserData;
using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers.Element
{
    public class ColumnAttributes : ElementHandler.StructureAttributes
    {
        public ColumnAttributes()
        {
        }
    }
    
    /// <summary>
    /// Serializes to an empty JSON object because it carries no data.
    /// </summary>
    public class ColumnPlacement : IJsonSerializable
    {
        public JObject ToJson()
        {
            return new JObject();
        }
    }
    
    /// <summary>
    /// Plain numeric holder. Every value stays 0 until set, and ToJson nests the values into
    /// groups.
    /// </summary>
    public class ColumnQuantities : IJsonSerializable
    {
        public double CoreSurface { get; set; }
        public double CoreVolume { get; set; }
        public double CoreTopSurface { get; set; }
        public double CoreBottomSurface { get; set; }
        public double VeneSurface { get; set; }
        public double VeneVolume { get; set; }
        public double VeneTopSurface { get; set; }
        public double VeneBottomSurface { get; set; }
        public double Area { get; set; }
        public double Perimeter { get; set; }
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; }
        
        public JObject ToJson()
        {
            return new JObject()
            {
                ["volume"] = new JObject()
                {
                    ["core"] = CoreVolume,
                    ["vene"] = VeneVolume,
                    ["total"] = (CoreVolume + VeneVolume)
                },
                ["surface"] = new JObject()
                {
                    ["core"] = CoreSurface,
                    ["core_top"] = CoreTopSurface,
                    ["core_bottom"] = CoreBottomSurface,
                    ["vene"] = VeneSurface,
                    ["vene_top"] = VeneTopSurface,
                    ["vene_bottom"] = VeneBottomSurface,
                    ["total"] = (CoreSurface + VeneSurface)
                },
                ["area"] = Area,
                ["perimeter"] = Perimeter,
                ["height"] = new JObject()
                {
                    ["min"] = MinHeight,
                    ["max"] = MaxHeight
                }
            };
        }
    }

    public class ColumnInfo : ElementHandler.IElementInfo
    {
        /// <summary>
        /// Public mutable field returned by GetBaseInfo. The constructor sets its Id and
        /// ElementType.
        /// </summary>
        public ElementHandler.ElementInfo baseInfo;

        public readonly ColumnAttributes attributes;
        public readonly ColumnPlacement placement;
        public readonly ColumnQuantities quantities;
        public readonly Shape3D geometry;
        public readonly MelroBex.UserData.SolveriaUserData userData;
        public readonly MelroBex.UserData.IfcProperties ifc;

        /// <summary>
        /// Each part is created only when its flag is set in properties. For example, EAttributes
        /// combined with EQuantities yields attributes and quantities, while placement, geometry,
        /// userData and ifc stay null and their getters return null.
        /// </summary>
        internal ColumnInfo(string id, ElementHandler.ElementProperty properties)
        {
            baseInfo.Id = id;
            baseInfo.ElementType = ElementType.Column;

            if (properties.HasFlag(ElementHandler.ElementProperty.EAttributes))
            {
                attributes = new ColumnAttributes();
            }

            if (properties.HasFlag(ElementHandler.ElementProperty.EPlacement))
            {
                placement = new ColumnPlacement();
            }

            if (properties.HasFlag(ElementHandler.ElementProperty.EQuantities))
            {
                quantities = new ColumnQuantities();
            }

            if (properties.HasFlag(ElementHandler.ElementProperty.EGeometry))
            {
                geometry = new Shape3D();
            }

            if (properties.HasFlag(ElementHandler.ElementProperty.EUserData))
            {
                userData = new MelroBex.UserData.SolveriaUserData();
            }

            if (properties.HasFlag(ElementHandler.ElementProperty.EIfc))
            {
                // A new IfcProperties allocates its native object in its constructor, so
                // requesting EIfc makes one native allocation per column.
                ifc = new MelroBex.UserData.IfcProperties();
            }
        }

        ElementHandler.ElementInfo ElementHandler.IElementInfo.GetBaseInfo()
        {
            return baseInfo;
        }

        IJsonSerializable ElementHandler.IElementInfo.GetAttributes()
        {
            return attributes;
        }

        IJsonSerializable ElementHandler.IElementInfo.GetPlacement()
        {
            return placement;
        }

        Shape3D ElementHandler.IElementInfo.GetGeometry()
        {
            return geometry;
        }

        IJsonSerializable ElementHandler.IElementInfo.GetQuantities()
        {
            return quantities;
        }

        MelroBex.UserData.SolveriaUserData ElementHandler.IElementInfo.GetUserData()
        {
            return userData;
        }

        /// <summary>
        /// Unlike the other accessors, this one is public on the class rather than an explicit
        /// interface implementation, so callers reach it without casting.
        /// </summary>
        public MelroBex.UserData.IfcProperties GetIfcProperties()
        {
            return ifc;
        }
    }
}
