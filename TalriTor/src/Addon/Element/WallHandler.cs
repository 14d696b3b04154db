/*
 * Fills wall records from Revit walls and lists the ids of all wall instances in the active
 * document. GetWallInfo finds the wall by the id in info.baseInfo and writes its level id. When
 * attributes are present it records the wall type id and whether hosted inserts include windows or
 * doors. When quantities are present it writes surfaces, volumes, length, height, footprint area
 * and per-material layers, and it stores a fresh guid when user data is present. Everything goes
 * through baseHandler.App, which must be set first.
 */
using Autodesk.Revit.DB;
using MelroBex.Handlers.Element;
using TalriTor.Common;
using System;
using System.Collections.Generic;

namespace TalriTor.Addon.Element
{
    class WallHandler : BaseTypeHandler, IWallHandler
    {
        public WallHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler, attributeHandler)
        {
        }

        public void GetWallInfo(ref WallInfo info)
        {
            using (Autodesk.Revit.DB.Wall wall = baseHandler.App.ActiveUIDocument.Document.GetElement(info.baseInfo.BT_ElementId()) as Autodesk.Revit.DB.Wall)
            {
                // A missing element or a non-wall ends the call with a bare Exception.
                if (wall == null) throw new Exception();

                info.baseInfo.FloorIndex = wall.LevelId.IntegerValue;

                if (info.attributes != null)
                {
                    info.attributes.CompositeId = wall.WallType.Id.ToString();
                    // The flags ask for rectangular openings and leave out shadows, embedded walls
                    // and shared embedded inserts.
                    IList<ElementId> ids = wall.FindInserts(true, false, false, false);
                    foreach (ElementId id in ids)
                    {
                        // The flags are only ever set to true, so values already on
                        // info.attributes are kept, and the scan stops once both are true.
                        if (info.attributes.HasWindows && info.attributes.HasDoors)
                        {
                            break;
                        }

                        var insert = baseHandler.App.ActiveUIDocument.Document.GetElement(id);

                        var categoryId = insert.Category.Id.IntegerValue;
                        // Built-in category element ids equal the integer of their BuiltInCategory
                        // value, so the comparison works on ints; inserts of any other category
                        // change neither flag.
                        if (categoryId == (int)BuiltInCategory.OST_Windows)
                        {
                            info.attributes.HasWindows = true;
                        }
                        else if (categoryId == (int)BuiltInCategory.OST_Doors)
                        {
                            info.attributes.HasDoors = true;
                        }
                    }
                }

                if (info.quantities != null)
                {
                    info.quantities.ExteriorNetSurface = wall.BT_NetArea();
                    // Exterior and interior faces share one net area, and below one gross area.
                    info.quantities.InteriorNetSurface = info.quantities.ExteriorNetSurface;

                    double[] grossValues = wall.BT_GrossAreaVolume();
                    info.quantities.ExteriorGrossSurface = grossValues[0];
                    info.quantities.InteriorGrossSurface = info.quantities.ExteriorGrossSurface;

                    // Area is the plan footprint, length times thickness: a wall 10 long and 0.3
                    // thick gives 3.
                    info.quantities.Area = wall.BT_Length() * wall.BT_Thickness();
                    info.quantities.NetVolume = wall.BT_NetVolume();
                    info.quantities.GrossVolume = grossValues[1];
                    info.quantities.Length = wall.BT_Length();
                    info.quantities.MaxHeight = wall.BT_Height();
                    // One height serves as both bounds, and Perimeter is always 0 for walls.
                    info.quantities.MinHeight = info.quantities.MaxHeight;

                    info.quantities.Perimeter = 0.0;

                    using (CompoundStructure compoundStructure = wall.WallType.GetCompoundStructure())
                    {
                        if (compoundStructure != null)
                        {
                            foreach (var layer in compoundStructure.GetLayers())
                            {
                                ElementId id = layer.MaterialId;

                                // Layers with no material are skipped; each kept entry gets the
                                // material's totals for the whole wall.
                                if (id != ElementId.InvalidElementId)
                                {
                                    info.quantities.Layers.Add(
                                        new ElementHandler.LayerQuantity()
                                        {
                                            BuildingMaterial = id.ToString(),
                                            NetVolume = Utils.ConvertToM3(wall.GetMaterialVolume(id)),
                                            ProjectedSurface = Utils.ConvertToM2(wall.GetMaterialArea(id, false))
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
                        // Each call stores a new random guid, so values differ between calls.
                        p.SetUniquePropertyValue("guid", Guid.NewGuid().ToString());
                    }
                }
            }
        }

        public IEnumerable<string> ListWalls()
        {
            var collector = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document);
            // The collector runs only once enumeration starts, yielding wall instance ids and no
            // wall types.
            ICollection<ElementId> toRetrieve = collector.WhereElementIsNotElementType().OfClass(typeof(Autodesk.Revit.DB.Wall)).ToElementIds();
            foreach (ElementId id in toRetrieve)
            {
                yield return id.ToString();
            }
        }
    }
}
