/*
 * Fills a caller's RoofInfo from one roof in the active Revit document, following the same steps
 * as the floor handler but with no perimeter or edge values. Any RoofBase subclass is accepted, so
 * footprint and extrusion roofs are handled alike, and ListRoofs yields the string ids that
 * GetRoofInfo can then be called with.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using MelroBex.Handlers.Element;
using MelroBex.Revit;
using MelroBex.UI;
using MelroBex.UserData;
using TalriTor.Common;
using ElementId = Autodesk.Revit.DB.ElementId;

namespace TalriTor.Addon.Element
{
    internal class RoofHandler : BaseTypeHandler, IRoofHandler
    {
        public RoofHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler,
            attributeHandler)
        {
        }

        /// <summary>
        /// Throws when the id does not resolve to a roof. Quantities are filled only when
        /// info.quantities is set.
        /// </summary>
        public void GetRoofInfo(ref RoofInfo info)
        {
            using (
                var roofbase = baseHandler.App.ActiveUIDocument.Document.GetElement(info.baseInfo.BT_ElementId()) as
                    RoofBase)
            {
                if (roofbase == null)
                    throw new Exception();

                // Stores the integer element id of the roof's level.
                info.baseInfo.FloorIndex = roofbase.LevelId.IntegerValue;

                if (info.quantities != null)
                {
                    info.quantities.BottomNetSurface = roofbase.BT_NetArea();
                    // Net area is read once and copied, so top and bottom net surface are always
                    // equal.
                    info.quantities.TopNetSurface = info.quantities.BottomNetSurface;

                    info.quantities.NetVolume = roofbase.BT_NetVolume();

                    // Index 0 is used as gross area and index 1 as gross volume; the gross area
                    // also fills both top and bottom.
                    var grossValues = roofbase.BT_GrossAreaVolume();

                    info.quantities.BottomGrossSurface = grossValues[0];
                    info.quantities.TopGrossSurface = info.quantities.BottomGrossSurface;

                    info.quantities.GrossVolume = grossValues[1];

                    using (var compStruct = roofbase.RoofType.GetCompoundStructure())
                    {
                        // Roof types without a compound structure add no layer entries.
                        if (compStruct != null)
                        {
                            foreach (CompoundStructureLayer layer in compStruct.GetLayers())
                            {
                                var buildMaterial = layer.MaterialId;

                                // Material-less layers are skipped; new entries are appended to
                                // Layers without clearing it, so a repeat call on the same info
                                // adds the layers again.
                                if (buildMaterial != ElementId.InvalidElementId)
                                {
                                    info.quantities.Layers.Add(new ElementHandler.LayerQuantity
                                    {
                                        BuildingMaterial = buildMaterial.ToString(),
                                        NetVolume = roofbase.GetMaterialVolume(buildMaterial).ConvertToM3(),
                                        ProjectedSurface = roofbase.GetMaterialArea(buildMaterial, false).ConvertToM2()
                                    });
                                }
                            }
                        }
                    }
                }

                // This runs inside the using block, so it happens only when the roof was found;
                // each call writes a new random guid.
                if (info.userData != null)
                    using (var userData = info.userData.GetProperties())
                        userData.SetUniquePropertyValue("guid",
                            Guid.NewGuid().ToString());
            }
        }

        public IEnumerable<string> ListRoofs()
        {
            using (var collector = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                // Excluding element types keeps only placed roofs, not roof type definitions.
                var collection = collector.WhereElementIsNotElementType().OfClass(typeof (RoofBase)).ToElementIds();

                foreach (var entityId in collection)
                {
                    yield return entityId.ToString();
                }
            }
        }
    }
}
