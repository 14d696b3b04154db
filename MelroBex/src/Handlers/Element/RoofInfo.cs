/*
 * Carries one roof's response data between ElementHandler and a roof sub-handler. The constructor
 * stamps the id and the Roof type into the base info and creates only the sections whose flags
 * were requested. The sub-handler then fills those objects, and ElementHandler reads them back
 * through the interface getters, which return null for any section that was not created.
 */
using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers.Element
{
    public class RoofInfo : ElementHandler.IElementInfo
    {
        /// <summary>
        /// Kept as a field, not a property, so struct members such as Id can be assigned in place;
        /// assigning through a property would act on a copy and not compile.
        /// </summary>
        public ElementHandler.ElementInfo baseInfo;

        /// <summary>
        /// Readonly: each section is fixed at construction, so a sub-handler fills its contents but
        /// cannot reassign the field.
        /// </summary>
        public readonly RoofAttributes attributes;
        public readonly RoofPlacement placement;
        public readonly RoofQuantities quantities;
        public readonly Shape3D geometry;
        public readonly MelroBex.UserData.SolveriaUserData userData;
        public readonly MelroBex.UserData.IfcProperties ifc;

        internal RoofInfo(string id, ElementHandler.ElementProperty properties)
        {
            baseInfo.Id = id;
            baseInfo.ElementType = ElementType.Roof;

            if (properties.HasFlag(ElementHandler.ElementProperty.EAttributes))
            {
                attributes = new RoofAttributes();
            }

            if (properties.HasFlag(ElementHandler.ElementProperty.EPlacement))
            {
                placement = new RoofPlacement();
            }

            if (properties.HasFlag(ElementHandler.ElementProperty.EQuantities))
            {
                quantities = new RoofQuantities();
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
        /// Implemented as a public method, so it can be called directly on a RoofInfo, unlike the
        /// explicitly implemented getters above.
        /// </summary>
        public MelroBex.UserData.IfcProperties GetIfcProperties()
        {
            return ifc;
        }
    }
}
