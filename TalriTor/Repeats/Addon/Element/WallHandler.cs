/*
 * Fills a caller's WallInfo from one wall in the active Revit document: level id, optional
 * attributes describing the wall type and whether it hosts windows or doors, optional quantities,
 * per-material layers and an optional guid. The attributes step asks the wall for its inserts and
 * checks each one's category. ListWalls yields the string ids of all placed walls for use with
 * GetWallInfo.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using MelroBex.Handlers.Element;
using MelroBex.Revit;
using MelroBex.UI;
using TalriTor.Common;
using MelroBex.UserData;
using ElementId = Autodesk.Revit.DB.ElementId;

namespace TalriTor.Addon.Element
{
    internal class WallHandler : BaseTypeHandler, IWallHandler
    {
        public WallHandler(ElementHandler baseHandler, AttributeHandler attributeHandler) : base(baseHandler,
            attributeHandler)
        {
        }

        /// <summary>
        /// Throws when the id does not resolve to a Wall; attributes, quantities and guid are each
        /// written only when their part of info is set.
        /// </summary>
        public void GetWallInfo(ref WallInfo info)
        {
            using (var wall = baseHandler.App.ActiveUIDocument.Document.GetElement(info.baseInfo.BT_ElementId()) as Wall)
            {
                if (wall == null)
                    throw new Exception();

                info.baseInfo.FloorIndex = wall.LevelId.IntegerValue;

                if (info.attributes != null)
                {
                    // CompositeId holds the wall type's element id as a string.
                    info.attributes.CompositeId = wall.WallType.Id.ToString();

                    // The arguments keep rectangular openings but leave out shadows and embedded
                    // walls and their inserts.
                    var dependents = wall.FindInserts(true, false, false, false);
                    foreach (var dependentId in dependents)
                    {
                        // Stops once both flags are set; since flags are only ever set to true,
                        // values already true on entry can end the loop early.
                        if (info.attributes.HasWindows && info.attributes.HasDoors)
                        {
                            break;
                        }

                        var curr = baseHandler.App.ActiveUIDocument.Document.GetElement(dependentId);
                        // Inserts whose category is neither windows nor doors, such as rectangular
                        // openings, set no flag.
                        if (curr.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
                        {
                            info.attributes.HasWindows = true;
                        }
                        else if (curr.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
                        {
                            info.attributes.HasDoors = true;
                        }
                    }
                }

                if (info.quantities != null)
                {
                    info.quantities.ExteriorNetSurface = wall.BT_NetArea();
                    // Exterior and interior surfaces share one value, both net and gross.
                    info.quantities.InteriorNetSurface = info.quantities.ExteriorNetSurface;
                    var grossValues = wall.BT_GrossAreaVolume();
                    info.quantities.ExteriorGrossSurface = grossValues[0];
                    info.quantities.InteriorGrossSurface = info.quantities.ExteriorGrossSurface;
                    // Area is length times thickness, so a length of 10 and a thickness of 0.3
                    // give 3.
                    info.quantities.Area = wall.BT_Length()*wall.BT_Thickness();
                    info.quantities.NetVolume = wall.BT_NetVolume();
                    info.quantities.GrossVolume = grossValues[1];
                    info.quantities.Length = wall.BT_Length();
                    info.quantities.MaxHeight = wall.BT_Height();
                    // Minimum height copies the maximum and perimeter is fixed at 0, so these give
                    // no extra information for walls.
                    info.quantities.MinHeight = info.quantities.MaxHeight;
                    info.quantities.Perimeter = 0;

                    using (var compStruct = wall.WallType.GetCompoundStructure())
                    {
                        if (compStruct != null)
                        {
                            foreach (CompoundStructureLayer layer in compStruct.GetLayers())
                            {
                                var buildMaterial = layer.MaterialId;

                                // Material-less layers are skipped; entries are appended to the
                                // existing Layers list without clearing it.
                                if (buildMaterial != ElementId.InvalidElementId)
                                {
                                    info.quantities.Layers.Add(new ElementHandler.LayerQuantity
                                    {
                                        BuildingMaterial = buildMaterial.ToString(),
                                        NetVolume = wall.GetMaterialVolume(buildMaterial).ConvertToM3(),
                                        ProjectedSurface = wall.GetMaterialArea(buildMaterial, false).ConvertToM2()
                                    });
                                }
                            }
                        }
                    }
                }

                // Each call writes a new random guid.
                if (info.userData != null)
                    using (var userData = info.userData.GetProperties())
                        userData.SetUniquePropertyValue("guid",
                            Guid.NewGuid().ToString());
            }
        }

        public IEnumerable<string> ListWalls()
        {
            using (var collector = new FilteredElementCollector(baseHandler.App.ActiveUIDocument.Document))
            {
                // Excluding element types keeps only placed walls, not wall type definitions.
                var collection = collector.WhereElementIsNotElementType().OfClass(typeof (Wall)).ToElementIds();

                foreach (var entityId in collection)
                {
                    yield return entityId.ToString();
                }
            }
        }
    }
}
