/*
 * Fills roof records from Revit roofs and lists the ids of all roof instances in the active
 * document. GetRoofInfo finds the roof by the id in info.baseInfo and writes its level id. When
 * info.quantities is set, it also writes net and gross surfaces, volumes and per-material layers,
 * converted through Utils; when user data is present it stores a fresh guid. The document is
 * reached through baseHandler.App, which must be set first.
 */
using Autodesk.Revit.DB;
using MelroBex.Handlers.Element;
using TalriTor.Common;
using System;
using System.Collections.Generic;

namespace TalriTor.Addon.Element
{
    class RoofHandler : BaseTypeHandler, IRoofHandler
    {
        public RoofHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler, attributeHandler)
        {
        }

        public void GetRoofInfo(ref RoofInfo info)
        {
            using (Autodesk.Revit.DB.RoofBase roof = baseHandler.App.ActiveUIDocument.Document.GetElement(info.baseInfo.BT_ElementId()) as Autodesk.Revit.DB.RoofBase)
            {
                // A missing element or one that is not a RoofBase ends the call with a bare
                // Exception before info is touched.
                if (roof == null) throw new Exception();

                info.baseInfo.FloorIndex = roof.LevelId.IntegerValue;

                if (info.quantities != null)
                {
                    // Top and bottom share one net area, and below one gross area; no perimeter or
                    // edge values are set for roofs.
                    info.quantities.BottomNetSurface = roof.BT_NetArea();
                    info.quantities.TopNetSurface = info.quantities.BottomNetSurface;
                    info.quantities.NetVolume = roof.BT_NetVolume();

                    // Index 0 is taken as gross area and index 1 as gross volume.
                    double[] grossValues = roof.BT_GrossAreaVolume();
                    info.quantities.BottomGrossSurface = grossValues[0];
                    info.quantities.TopGrossSurface = info.quantities.BottomGrossSurface;
                    info.quantities.GrossVolume = grossValues[1];

                    using (CompoundStructure compoundStructure = roof.RoofType.GetCompoundStructure())
                    {
                        if (compoundStructure != null)
                        {
                            foreach (var layer in compoundStructure.GetLayers())
                            {
                               ElementId id = layer.MaterialId;

                                // Layers with no material are skipped; the volume and area calls
                                // return totals for the material across the whole roof.
                                if (id != ElementId.InvalidElementId)
                                {
                                    info.quantities.Layers.Add(
                                        new ElementHandler.LayerQuantity()
                                        {
                                            BuildingMaterial = id.ToString(),
                                            NetVolume = Utils.ConvertToM3(roof.GetMaterialVolume(id)),
                                            ProjectedSurface = Utils.ConvertToM2(roof.GetMaterialArea(id, false))
                                        });
                                }
                            }
                        }
                    }
                }

                // This runs even when info.quantities is null, and each call stores a new random
                // guid.
                if (info.userData != null)
                {
                    using (var p = info.userData.GetProperties())
                    {
                        p.SetUniquePropertyValue("guid", Guid.NewGuid().ToString());
                    }
                }
            }
        }

        public IEnumerable<string> ListRoofs()
        {
            var collector = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document);
            // Lazily yields roof instance ids; the collector only queries the document when
            // enumeration begins.
            ICollection<ElementId> toRetrieve = collector.WhereElementIsNotElementType().OfClass(typeof(Autodesk.Revit.DB.RoofBase)).ToElementIds();
            foreach (ElementId id in toRetrieve)
            {
                yield return id.ToString();
            }
        }
    }
}
