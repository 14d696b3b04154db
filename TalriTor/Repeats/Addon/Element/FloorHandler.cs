/*
 * Fills a caller's SlabInfo from one floor in the active Revit document: its level id, optional
 * surface, volume, perimeter, edge and per-material layer quantities, and an optional fresh guid
 * property. GetSlabInfo looks up the element by the id already in info.baseInfo, and ListSlabs
 * yields the string ids of all placed floors.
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
using Floor = Autodesk.Revit.DB.Floor;

namespace TalriTor.Addon.Element
{
    internal class FloorHandler : BaseTypeHandler, ISlabHandler
    {
        public FloorHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler, attributeHandler)
        {
        }

        /// <summary>
        /// Throws when the id does not resolve to a Floor. Quantities are filled only when
        /// info.quantities is set, and a guid is written only when info.userData is set.
        /// </summary>
        public void GetSlabInfo(ref SlabInfo info)
        {
            using (var floor = baseHandler.App.ActiveUIDocument.Document.GetElement(info.baseInfo.BT_ElementId()) as Floor)
            {
                if (floor == null)
                    throw new Exception();

                // Stores the integer element id of the floor's level, not a storey position.
                info.baseInfo.FloorIndex = floor.LevelId.IntegerValue;

                if (info.quantities != null)
                {
                    // Top and bottom net surface both come from the same net-area call, so they
                    // always match.
                    info.quantities.TopNetSurface = floor.BT_NetArea();
                    info.quantities.BottomNetSurface = floor.BT_NetArea();

                    // Index 0 of the result is used as gross area and index 1 as gross volume.
                    var grossValues = floor.BT_GrossAreaVolume();

                    info.quantities.TopGrossSurface = grossValues[0];
                    info.quantities.BottomGrossSurface = info.quantities.TopGrossSurface;

                    info.quantities.NetVolume = floor.BT_NetVolume();
                    info.quantities.GrossVolume = grossValues[1];

                    info.quantities.Perimeter = floor.BT_Perimeter();

                    // Edge surface is perimeter times thickness; a perimeter of 20 and a thickness
                    // of 0.25 give 5, and the gross edge value copies it.
                    info.quantities.EdgeNetSurface = info.quantities.Perimeter * floor.BT_Thickness();
                    info.quantities.EdgeGrossSurface = info.quantities.EdgeNetSurface;

                    using (var compStruct = floor.FloorType.GetCompoundStructure())
                    {
                        // Floor types without a compound structure add no layer entries.
                        if (compStruct != null)
                        {
                            foreach (CompoundStructureLayer layer in compStruct.GetLayers())
                            {
                                var buildMaterial = layer.MaterialId;

                                // Layers with no material are skipped; entries are appended to the
                                // existing Layers list, which must be non-null and is not cleared
                                // first.
                                if (buildMaterial != ElementId.InvalidElementId)
                                {
                                    // Volume and area are per material over the whole element, so
                                    // two layers sharing a material each carry that material's
                                    // full totals; false asks for non-paint area.
                                    info.quantities.Layers.Add(new ElementHandler.LayerQuantity
                                    {
                                        BuildingMaterial = buildMaterial.ToString(),
                                        NetVolume = floor.GetMaterialVolume(buildMaterial).ConvertToM3(),
                                        ProjectedSurface = floor.GetMaterialArea(buildMaterial, false).ConvertToM2()
                                    });
                                }
                            }
                        }
                    }
                }
            }

            // Each call writes a new random guid, so calling twice gives different values.
            if (info.userData != null)
                using (var userData = info.userData.GetProperties())
                    userData.SetUniquePropertyValue("guid",
                        Guid.NewGuid().ToString());
        }

        public IEnumerable<string> ListSlabs()
        {
            using (var collector = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                var collection = collector.WhereElementIsNotElementType().OfClass(typeof (Floor)).ToElementIds();

                foreach (var entityId in collection)
                {
                    // Enumeration is lazy: the collector is only created when iteration starts and
                    // is disposed when it ends or is abandoned.
                    yield return entityId.ToString();
                }
            }
        }
    }
}
