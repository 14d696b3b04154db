/*
 * Describes a beam element for the handler layer. BeamInfo's constructor takes an id and a set of
 * property flags and creates only the sections those flags ask for. The interface getters then
 * pass those sections, or null, to ElementHandler for serialization. BeamQuantities turns its
 * eight numeric properties into nested JSON objects for volume, surface and length.
 */
using MelroBex.UserData;
using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers.Element
{
    /// <summary>
    /// Adds no members beyond StructureAttributes.
    /// </summary>
    public class BeamAttributes : ElementHandler.StructureAttributes
    {
        public BeamAttributes()
        {
        }
    }
    
    public class BeamPlacement : IJsonSerializable
    {
        /// <summary>
        /// Placement serializes as an empty object.
        /// </summary>
        public JObject ToJson()
        {
            return new JObject();
        }
    }
    
    public class BeamQuantities : IJsonSerializable
    {
        /// <summary>
        /// All eight properties start at 0, so any value the caller never sets is written to the
        /// JSON as 0.
        /// </summary>
        public double Volume { get; set; }
        public double TopSurface { get; set; }
        public double BottomSurface { get; set; }
        public double EdgeSurface { get; set; }
        public double EdgeSurfaceLeft { get; set; }
        public double EdgeSurfaceRight { get; set; }
        public double LeftLength { get; set; }
        public double RightLength { get; set; }
        
        public JObject ToJson()
        {
            JObject json = new JObject();
            // Volume is nested under "total", matching the shape used for column quantities.
            json["volume"] = new JObject()
            {
                ["total"] = Volume
            };
            // The total sums all five surfaces, for example 2 + 2 + 1 + 0.5 + 0.5 = 6. Lengths get
            // no total.
            json["surface"] = new JObject()
            {
                ["total"] = (TopSurface + BottomSurface + EdgeSurface + EdgeSurfaceLeft + EdgeSurfaceRight),
                ["top"] = TopSurface,
                ["bottom"] = BottomSurface,
                ["edge"] = EdgeSurface,
                ["edge_left"] = EdgeSurfaceLeft,
                ["edge_right"] = EdgeSurfaceRight
            };
            // Left and right lengths are written as given, with no derived values.
            json["length"] = new JObject()
            {
                ["left"] = LeftLength,
                ["right"] = RightLength
            };
            // The result has exactly three top-level keys: volume, surface and length.
            return json;
        }
    }

    /// <summary>
    /// Each section exists only when its flag was requested. The others stay null, and the
    /// interface getters return that null.
    /// </summary>
    public class BeamInfo : ElementHandler.IElementInfo
    {
        public ElementHandler.ElementInfo baseInfo;
        /// <summary>
        /// These section fields are readonly, so one that was not requested in the constructor
        /// stays null for the life of the object.
        /// </summary>
        public readonly BeamAttributes attributes;
        public readonly BeamPlacement placement;
        public readonly BeamQuantities quantities;
        public readonly Shape3D geometry;
        public readonly SolveriaUserData userData;
        public readonly IfcProperties ifc;

        internal BeamInfo(string id, ElementHandler.ElementProperty properties)
        {
            // Id and type are set whatever flags are passed.
            this.baseInfo.Id = id;
            this.baseInfo.ElementType = ElementType.Beam;

            // Each flag is tested on its own, so flags combine freely. For example, EAttributes |
            // EQuantities fills attributes and quantities and leaves placement, geometry, userData
            // and ifc null.
            if (properties.HasFlag(ElementHandler.ElementProperty.EAttributes))
            {
                this.attributes = new BeamAttributes();
            }
            if (properties.HasFlag(ElementHandler.ElementProperty.EPlacement))
            {
                this.placement = new BeamPlacement();
            }
            if (properties.HasFlag(ElementHandler.ElementProperty.EQuantities))
            {
                this.quantities = new BeamQuantities();
            }
            if (properties.HasFlag(ElementHandler.ElementProperty.EGeometry))
            {
                // The geometry starts as a new, empty Shape3D, and other code must fill it in.
                this.geometry = new Shape3D();
            }
            if (properties.HasFlag(ElementHandler.ElementProperty.EUserData))
            {
                this.userData = new SolveriaUserData();
            }
            if (properties.HasFlag(ElementHandler.ElementProperty.EIfc))
            {
                // Allocates a native handle that IfcProperties releases on Dispose or
                // finalization. BeamInfo itself never disposes it.
                this.ifc = new IfcProperties();
            }
        }

        /// <summary>
        /// The getters are explicit interface implementations, so they can only be called through
        /// an ElementHandler.IElementInfo reference.
        /// </summary>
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

        SolveriaUserData ElementHandler.IElementInfo.GetUserData()
        {
            return userData;
        }

        /// <summary>
        /// This accessor is public rather than part of the interface, and it returns null unless
        /// EIfc was passed. Because BeamInfo never disposes the handle, whoever uses it decides
        /// when it is released.
        /// </summary>
        public IfcProperties GetIfcProperties()
        {
            return ifc;
        }
    }
}
