/*
 * Carries one shell's response data between ElementHandler and a shell sub-handler. The
 * constructor sets the id and the Shell type in the base info and creates only the sections whose
 * flags were requested. The sub-handler fills those objects, and ElementHandler reads them back
 * through the interface getters, which return null for any section left uncreated.
 */
using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers.Element
{
    public class ShellInfo : ElementHandler.IElementInfo
    {
        /// <summary>
        /// A field rather than a property, so struct members like Id and ElementType can be set in
        /// place instead of on a copy.
        /// </summary>
        public ElementHandler.ElementInfo baseInfo;

        /// <summary>
        /// Readonly: sections exist only if created in the constructor, so a sub-handler fills them
        /// but cannot reassign them later.
        /// </summary>
        public readonly ShellAttributes attributes;
        public readonly ShellPlacement placement;
        public readonly ShellQuantities quantities;
        public readonly Shape3D geometry;
        public readonly MelroBex.UserData.SolveriaUserData userData;
        public readonly MelroBex.UserData.IfcProperties ifc;

        internal ShellInfo(string id, ElementHandler.ElementProperty properties)
        {
            baseInfo.Id = id;
            baseInfo.ElementType = ElementType.Shell;

            if (properties.HasFlag(ElementHandler.ElementProperty.EAttributes))
            {
                attributes = new ShellAttributes();
            }

            if (properties.HasFlag(ElementHandler.ElementProperty.EPlacement))
            {
                placement = new ShellPlacement();
            }

            if (properties.HasFlag(ElementHandler.ElementProperty.EQuantities))
            {
                quantities = new ShellQuantities();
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
        /// Public rather than explicit, so callers can reach it on a ShellInfo without casting to
        /// the interface.
        /// </summary>
        public MelroBex.UserData.IfcProperties GetIfcProperties()
        {
            return ifc;
        }
    }
}
