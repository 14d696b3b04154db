/*
 * Writes the layers of a wall, floor, roof or ceiling type into text parameters named layer_N on
 * that type, then places or retypes a multi-category tag that displays them. CreateIndependentTag
 * and UpdateTag both resolve the element's HostObjAttributes type. They format each
 * compound-structure layer as its material name padded to the longest name, followed by its width
 * in millimetres, and pick a tag type whose name carries the two-digit layer count.
 * CreateIndependentTag does this inside its own transaction and adds a new tag in the active view.
 * UpdateTag works through SetStructureLayers and then switches existing tags of the configured
 * layer-tag family to the matching type.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using TalriTor.Common;
using System.Windows.Forms;

namespace TalriTor.LayersTag
{
    internal class TagHandler
    {
        private const String UNITS_SUFFIX = " mm";
        private const String PARAM_NAME_PREFIX = "layer_";
        /// <summary>
        /// Also serves as the width the millimetre text is left-padded to, and as the threshold
        /// below which the layer count gets a leading zero.
        /// </summary>
        private const int MAX_TAG_LAYERS = 10; // max count of layers in family layer tag
        /// <summary>
        /// Set in the constructor to the localized by-category text in angle brackets; it stands in
        /// for the name of a layer that has no material.
        /// </summary>
        private String byCategory = null;

        #region ctor
        public TagHandler()
        {
            byCategory = $"<{LocalizedStrings.ByCategory}>";
        }

        /// <summary>
        /// Returns null, creating no tag, when the element is not one of the four supported host
        /// kinds, when its type has no compound structure, or when tag creation throws; otherwise
        /// it returns the tag after committing the transaction.
        /// </summary>
        public IndependentTag CreateIndependentTag(Document document, Reference reference, XYZ basePoint)
        {
            Element element = document.GetElement(reference.ElementId);
            Autodesk.Revit.DB.View view = document.ActiveView;
            IndependentTag independentTag = null;

            TagMode tagMode = TagMode.TM_ADDBY_MULTICATEGORY;
            TagOrientation tagOrientation = TagOrientation.Horizontal;  // or TagOrientation.Vertical

            HostObjAttributes type = null;
            // Each check runs independently, so if more than one cast succeeds, the last matching
            // branch decides the type.
            if (element as Wall != null)
            {
                type = (element as Wall).WallType;
            }
            if (element as Floor != null)
            {
                type = (element as Floor).FloorType;
            }
            if (element as RoofBase != null)
            {
                type = (element as RoofBase).RoofType;
            }
            if (element as CeilingAndFloor != null)
            {
                CeilingAndFloor celFloor = element as CeilingAndFloor;
                type = document.GetElement(celFloor.GetTypeId()) as HostObjAttributes;
            }
            // skip other elements than we support
            if (type == null)
                return null;
            Transaction transaction = new Transaction(document);
            try
            {
                transaction.Start("SolveRia - Creating layers tag");
                CompoundStructure structure = type.GetCompoundStructure();
                if (structure == null)
                {
                    // Returning here leaves the started transaction uncommitted when the finally
                    // block disposes it.
                    TaskDialog.Show(LocalizedStrings.Caution, LocalizedStrings.ErrLayerNotTag);
                    return null;
                }
                IList<CompoundStructureLayer> layers = structure.GetLayers();
                // layers with prims --> modify for family tag can contain max 10
                int longestText = 0;
                foreach (CompoundStructureLayer layer in layers)
                {
                    Element material = document.GetElement(layer.MaterialId);
                    // Sets the width of the text column; a layer without a material counts with
                    // the length of the by-category label.
                    int length = material == null ? this.byCategory.Length : material.Name.Length;
                    if (longestText < length)
                    {
                        longestText = length;
                    }
                }
                int t = layers.Count;
                for (int i = 0; i < layers.Count; i++)
                {
                    // Layers are numbered in reverse: with 3 layers, layers[0] goes to layer_2,
                    // layers[1] to layer_1 and layers[2] to layer_0. A missing parameter is
                    // skipped, but t still decreases, which keeps the numbering aligned.
                    Parameter newLayer = type.LookupParameter(PARAM_NAME_PREFIX + (t - 1).ToString());
                    if (newLayer != null)
                    {
                        var material = document.GetElement(layers[i].MaterialId);
                        if (material == null)
                        {
                            // For example, a 0.5 ft layer converts to 152.4, so "152.4 mm" (8
                            // characters) is left-padded to 10 and appended after the name, which
                            // is padded to the longest name.
                            newLayer.Set(this.byCategory.PadRight(longestText) + (Utils.ConvertToMillimeters(layers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS));
                        }
                        else
                        {
                            newLayer.Set(material.Name.PadRight(longestText) + (Utils.ConvertToMillimeters(layers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS));
                        }
                    }
                    t--;
                }
                FamilySymbol familySymbol = null;
                var collectorSymbol = new FilteredElementCollector(document).OfCategory(BuiltInCategory.OST_MultiCategoryTags);

                // Builds the tag type prefix: 3 layers give "03" and 12 give "12". The first
                // multi-category element whose name starts with this prefix and is a FamilySymbol
                // is used.
                String numberTag = layers.Count < MAX_TAG_LAYERS ? "0" + layers.Count.ToString() : layers.Count.ToString();

                foreach (Element element2 in collectorSymbol)
                {
                    if (element2.Name.StartsWith(numberTag))
                    {
                        familySymbol = element2 as FamilySymbol;
                        if (familySymbol != null)
                        {
                            break;
                        }
                    }
                }
                // If no tag type matched, familySymbol is still null and reading its Id throws a
                // NullReferenceException, which the catch reports as the too-many-layers warning.
                try
                {
                    independentTag = IndependentTag.Create(document, view.Id, reference, false, tagMode, tagOrientation, basePoint);
                    // axis only
                    independentTag.LeaderEndCondition = LeaderEndCondition.Attached;
                    independentTag.TagHeadPosition = basePoint;
                    // final update independent tag
                    independentTag.ChangeTypeId(familySymbol.Id);
                }
                catch (Exception ex)
                {
                    if (ex is NullReferenceException)
                    {
                        MessageBox.Show(LocalizedStrings.ErrorMaxLayers, LocalizedStrings.Caution, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        TaskDialog.Show(LocalizedStrings.Error, ex.Message);
                    }
                    // Returning from the catch skips Commit, so the finally block disposes an
                    // uncommitted transaction.
                    return null;
                }
                transaction.Commit();
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }

            return independentTag;
        }

        /// <summary>
        /// Update independent tag after changing layer with index
        /// please load family layers_for_tags first
        /// </summary>
        /// <param name="document">document</param>
        /// <param name="element">element (wall, floor, roof, ceiling)</param>
        public void UpdateTag(Document document, Element element)
        {
            // Opens no transaction of its own, so the parameter writes in SetStructureLayers and
            // the ChangeTypeId calls below run inside whatever transaction the caller holds. A
            // null count (no compound structure) or a zero count (unsupported element) stops here.
            int? structureLayersCount = this.SetStructureLayers(document, element);
            if (!structureLayersCount.HasValue || structureLayersCount == 0)
                return;

            // Uses the same two-digit form as CreateIndependentTag, but matches with Contains, so
            // the digits may appear anywhere in the type name.
            String numberTag = structureLayersCount < MAX_TAG_LAYERS && structureLayersCount != 0 ? "0" + structureLayersCount.ToString() : structureLayersCount.ToString();

            var collectorActualSymbol = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_MultiCategoryTags)
                .OfClass(typeof(FamilySymbol));

            FamilySymbol familySymbol = null;
            foreach (Element element2 in collectorActualSymbol)
            {
                if (element2.Name.Contains(numberTag))
                {
                    familySymbol = element2 as FamilySymbol;
                    if (familySymbol != null)
                    {
                        break;
                    }
                }
            }

            if (familySymbol != null)
            {
                var collector = new FilteredElementCollector(document)
                        .OfCategory(BuiltInCategory.OST_MultiCategoryTags)
                        .OfClass(typeof(IndependentTag));

                foreach (var item in collector)
                {
                    IndependentTag tag = item as IndependentTag;
                    // Only tags on this element whose current type belongs to the family named in
                    // Settings.Instance.RealLayerTagFamilyName are switched; tags of other
                    // families are left as they are.
                    if (tag != null && tag.TaggedLocalElementId == element.Id)
                    {
                        Parameter p2 = tag.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);
                        if (p2 != null && p2.AsElementId() != ElementId.InvalidElementId)
                        {
                            FamilySymbol actualFamilySymbol = document.GetElement(p2.AsElementId()) as FamilySymbol;
                            if (actualFamilySymbol != null && actualFamilySymbol.Family.Name == Settings.Instance.RealLayerTagFamilyName)
                            {
                                tag.ChangeTypeId(familySymbol.Id);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// set compound structure layers
        /// </summary>
        /// <param name="document">Revit document</param>
        /// <param name="element">element, on which I want to set layers</param>
        private int? SetStructureLayers(Document document, Element element)
        {
            // Stays 0 when the element is not a supported host kind. Null means a supported type
            // without a compound structure; otherwise the method returns the layer count.
            int result = 0;

            HostObjAttributes type = null;
            if (element as Wall != null)
            {
                type = (element as Wall).WallType;
            }
            if (element as Floor != null)
            {
                type = (element as Floor).FloorType;
            }
            if (element as RoofBase != null)
            {
                type = (element as RoofBase).RoofType;
            }
            if (element as CeilingAndFloor != null)
            {
                CeilingAndFloor celFloor = element as CeilingAndFloor;
                type = document.GetElement(celFloor.GetTypeId()) as HostObjAttributes;
            }
            if (type != null)
            {
                CompoundStructure structure = type.GetCompoundStructure();
                if (structure == null)
                    return null;
                IList<CompoundStructureLayer> layers = structure.GetLayers();
                result = layers.Count;
                // layers with prims --> modify for family tag can contain max 10
                int longestText = 0;
                foreach (CompoundStructureLayer layer in layers)
                {
                    Element material = document.GetElement(layer.MaterialId);
                    int length = material == null ? this.byCategory.Length : material.Name.Length;
                    if (longestText < length)
                    {
                        longestText = length;
                    }
                }

                // Uses the same reverse numbering and formatting as CreateIndependentTag, so the
                // first layer is written to the highest layer_N parameter.
                int t = layers.Count;
                for (int i = 0; i < layers.Count; i++)
                {
                    Parameter newLayer = type.LookupParameter(PARAM_NAME_PREFIX + (t - 1).ToString());
                    if (newLayer != null)
                    {
                        var material = document.GetElement(layers[i].MaterialId);
                        if (material == null)
                        {
                            newLayer.Set(this.byCategory.PadRight(longestText) + (Utils.ConvertToMillimeters(layers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS));
                        }
                        else
                        {
                            newLayer.Set(material.Name.PadRight(longestText) + (Utils.ConvertToMillimeters(layers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS));
                        }
                    }
                    t--;
                }
            }

            return result;
        }
        #endregion
    }
}
