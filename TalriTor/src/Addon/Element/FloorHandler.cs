/*
 * Fills slab records from Revit floors and lists the ids of all floor instances in the active
 * document. GetSlabInfo finds the floor by the id in info.baseInfo. It writes the level id, then
 * surface, volume, edge and per-material layer quantities when info.quantities is set, and a fresh
 * guid when user data is present. Both methods read the document through baseHandler.App, which
 * must be set before they run.
 */
using Autodesk.Revit.DB;
using MelroBex.Handlers.Element;
using TalriTor.Common;
using System;
using System.Collections.Generic;

namespace TalriTor.Addon.Element
{
    class FloorHandler : BaseTypeHandler, ISlabHandler
    {
        public FloorHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler, attributeHandler)
        {
        }

        public void GetSlabInfo(ref SlabInfo info)
        {
            using (Autodesk.Revit.DB.Floor floor = baseHandler.App.ActiveUIDocument.Document.GetElement(info.baseInfo.BT_ElementId()) as Autodesk.Revit.DB.Floor)
            {
                // GetElement gives null for an unknown id, and the as-cast gives null for a
                // non-floor element; either way the call ends with a bare Exception before
                // anything in info is written.
                if (floor == null) throw new Exception();

                // FloorIndex receives the level's element id number, not a position in a list of
                // storeys.
                info.baseInfo.FloorIndex = floor.LevelId.IntegerValue;

                if (info.quantities != null)
                {
                    info.quantities.TopNetSurface = floor.BT_NetArea();
                    info.quantities.BottomNetSurface = floor.BT_NetArea();

                    // Index 0 of the returned pair is used as the gross area and index 1 as the
                    // gross volume.
                    double[] grossValues = floor.BT_GrossAreaVolume();
                    info.quantities.TopGrossSurface = grossValues[0];
                    info.quantities.BottomGrossSurface = info.quantities.TopGrossSurface;
                    info.quantities.NetVolume = floor.BT_NetVolume();
                    info.quantities.GrossVolume = grossValues[1];

                    info.quantities.Perimeter = floor.BT_Perimeter();
                    // Edge surface is perimeter times thickness, so a perimeter of 20 and a
                    // thickness of 0.25 give 5.
                    info.quantities.EdgeNetSurface = info.quantities.Perimeter * floor.BT_Thickness();
                    info.quantities.EdgeGrossSurface = info.quantities.EdgeNetSurface;
                }

                // Layers belong to the quantities, as for walls and roofs.
                if (info.quantities != null)
                using (CompoundStructure compoundStructure = floor.FloorType.GetCompoundStructure())
                {
                    if (compoundStructure != null)
                    {
                        foreach (var layer in compoundStructure.GetLayers())
                        {
                            ElementId id = layer.MaterialId;

                            // Layers without a material are skipped. Two layers sharing a material
                            // each add an entry with the same totals, because the volume and area
                            // calls report per material, not per layer.
                            if (id != ElementId.InvalidElementId)
                            {
                                info.quantities.Layers.Add(
                                    new ElementHandler.LayerQuantity()
                                    {
                                        BuildingMaterial = id.ToString(),
                                        NetVolume = Utils.ConvertToM3(floor.GetMaterialVolume(id)),
                                        ProjectedSurface = Utils.ConvertToM2(floor.GetMaterialArea(id, false))
                                    });
                            }
                        }
                    }
                }
            }

            if (info.userData != null)
            {
                using (var p = info.userData.GetProperties())
                {
                    // A new guid is made on every call, so repeated calls on one floor store
                    // different values.
                    p.SetUniquePropertyValue("guid", Guid.NewGuid().ToString());
                }
            }
        }


        public IEnumerable<string> ListSlabs()
        {
            // The iterator body runs only once enumeration starts, so App must still be set then;
            // WhereElementIsNotElementType drops floor types and keeps instances.
            var collector = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document);
            ICollection<ElementId> toRetrieve = collector.WhereElementIsNotElementType().OfClass(typeof(Autodesk.Revit.DB.Floor)).ToElementIds();
            foreach (ElementId id in toRetrieve)
            {
                yield return id.ToString();
            }
        }
    }
}
