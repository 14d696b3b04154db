/*
 * Writes per-layer text parameters on the type of a wall, floor, roof or ceiling and tags the
 * element with a multi-category tag type chosen by its layer count. Each compound-structure layer
 * becomes one line. The line holds the material name, or the by-category label, padded to the
 * longest name. After it comes the thickness in millimetres, right-aligned to ten characters. The
 * line goes into parameter layer_N, numbered from the last layer down. CreateIndependentTag does
 * this inside its own transaction and creates a new tag. UpdateTag reuses SetStructureLayers to
 * refresh the texts and then moves existing tags of the configured family to the type matching the
 * current count.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using TalriTor.Common;
using System.Windows.Forms;

namespace TalriTor.LayersTag
{
    class TagHandler
    {
        const string UNITS_SUFFIX = " mm";
        const string PARAM_NAME_PREFIX = "layer_";
        /// <summary>
        /// Serves both as the count from which the tag number is written without a leading zero and
        /// as the width the thickness text is left-padded to.
        /// </summary>
        const int MAX_TAG_LAYERS = 10;

        /// <summary>
        /// Label for layers whose material id resolves to no element: the localized by-category
        /// text wrapped in angle brackets.
        /// </summary>
        private string byCategory;

        public TagHandler()
        {
            this.byCategory = String.Format("<{0}>", LocalizedStrings.ByCategory);
        }

        /// <summary>
        /// Returns null when the element is not one of the four host kinds, its type has no
        /// compound structure, or tag creation fails; otherwise returns the new tag, committed
        /// together with the layer parameters.
        /// </summary>
        public IndependentTag CreateIndependentTag(Document document, Reference reference, XYZ basePoint)
        {
            Element element = document.GetElement(reference.ElementId);
            Autodesk.Revit.DB.View view = document.ActiveView;
            IndependentTag tag = null;
            TagMode mode = TagMode.TM_ADDBY_MULTICATEGORY;
            TagOrientation orientation = TagOrientation.Horizontal;
            HostObjAttributes type = null;


            if (element is Wall)
            {
                type = (element as Wall).WallType as HostObjAttributes;
            }
            if (element is Floor)
            {
                type = (element as Floor).FloorType as HostObjAttributes;
            }
            if (element is RoofBase)
            {
                type = (element as RoofBase).RoofType as HostObjAttributes;
            }
            if (element is CeilingAndFloor)
            {
                CeilingAndFloor ceiling = (element as CeilingAndFloor);
                type = (document.GetElement(ceiling.GetTypeId()) as HostObjAttributes);
            }

            // Unsupported elements return before any transaction is opened.
            if (type == null) return null;

            using (Transaction transaction = new Transaction(document))
            {
                transaction.Start("SolveRia - Creating layers tag");

                CompoundStructure structure = type.GetCompoundStructure();

                if (structure == null)
                {
                    TaskDialog.Show(LocalizedStrings.Caution, LocalizedStrings.ErrLayerNotTag);
                    // Nothing has been changed yet; the using block disposes the uncommitted
                    // transaction.
                    return null;
                }

                IList<CompoundStructureLayer> structureLayers = structure.GetLayers();
                int longestText = 0;

                // Finds the widest name column. For example, materials "Brick" and "Insulation
                // Board" give 16, and a layer with no material counts with the length of
                // byCategory.
                foreach (CompoundStructureLayer layer in structureLayers)
                {
                    Element material = document.GetElement(layer.MaterialId);
                    int length;
                    if (material == null) length = byCategory.Length;
                    else length = material.Name.Length;

                    if (longestText < length) longestText = length;
                }

                int count = structureLayers.Count;
                // Parameters are filled in reverse: with three layers, layer 0 goes to layer_2,
                // layer 1 to layer_1 and layer 2 to layer_0. A missing parameter is skipped, but
                // count still steps down so the later layers keep their numbers.
                for (int i = 0; i < structureLayers.Count; i++)
                {
                    Autodesk.Revit.DB.Parameter newLayer = type.LookupParameter(PARAM_NAME_PREFIX + (count - 1).ToString());
                    if (newLayer != null)
                    {
                        Element material = document.GetElement(structureLayers[i].MaterialId);
                        if (material == null)
                        {
                            // With a column width of 12 and ConvertToMillimeters giving 100, a
                            // layer becomes the label padded to 12 characters followed by "    100
                            // mm", which is "100 mm" padded left to 10.
                            newLayer.Set(byCategory.PadRight(longestText) + (Utils.ConvertToMillimeters(structureLayers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS));
                        }
                        else
                        {
                            newLayer.Set(material.Name.PadRight(longestText) + (Utils.ConvertToMillimeters(structureLayers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS));
                        }
                    }
                    count = count - 1;
                }

                FamilySymbol symbolTag = null;
                // Takes every element of the multi-category tag category, types and instances
                // alike. The loop below keeps the first one whose name starts with the count and
                // that casts to FamilySymbol.
                FilteredElementCollector collectorSymbol = new FilteredElementCollector(document)
                    .OfCategory(BuiltInCategory.OST_MultiCategoryTags);
                string numberTag;
                // Three layers give "03" and twelve give "12"; tag type names are matched by this
                // prefix.
                if (structureLayers.Count >= MAX_TAG_LAYERS)
                {
                    numberTag = structureLayers.Count.ToString();
                }
                else
                {
                    numberTag = "0" + structureLayers.Count.ToString();
                }

                foreach (Element e in collectorSymbol)
                {
                    if (e.Name.StartsWith(numberTag))
                    {
                        symbolTag = (e as FamilySymbol);
                        if (symbolTag != null) break;
                    }
                }

                try
                {
                    tag = document.Create.NewTag(view, element, false, mode, orientation, basePoint);
                    tag.LeaderEndCondition = LeaderEndCondition.Attached;
                    tag.TagHeadPosition = basePoint;

                    // If no type matched, symbolTag is null and reading its Id throws
                    // NullReferenceException, which the catch reports as too many layers.
                    // Returning without Commit leaves the created tag and the parameter writes in
                    // an uncommitted transaction, which the using block disposes.
                    tag.ChangeTypeId(symbolTag.Id);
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
                    return null;
                }

                transaction.Commit();
            }

            return tag;
        }

        /// <summary>
        /// Changes parameters and tag types without opening a transaction, so the caller must have
        /// one in progress. Does nothing when the element is unsupported, has no compound structure
        /// or has zero layers.
        /// </summary>
        public void UpdateTag(Document document, Element element)
        {
            int? structureLayersCount = SetStructureLayers(document, element);

            if (structureLayersCount == null || structureLayersCount == 0)
            {
                return;
            }

            string numberTag;
            if (structureLayersCount < MAX_TAG_LAYERS)
            {
                numberTag = "0" + structureLayersCount.ToString();
            }
            else
            {
                numberTag = structureLayersCount.ToString();
            }

            FamilySymbol actualFamilySymbolTag = null;
            FilteredElementCollector collectorActualSymbol = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_MultiCategoryTags)
                .OfClass(typeof(FamilySymbol));

            foreach (Element e in collectorActualSymbol)
            {
                // Matches the count anywhere in the type name, not only at the start as
                // CreateIndependentTag does; the first match that is a FamilySymbol wins.
                if (e.Name.Contains(numberTag))
                {
                    actualFamilySymbolTag = (e as FamilySymbol);
                    if (actualFamilySymbolTag != null) break;
                }
            }

            if (actualFamilySymbolTag != null)
            {
                FilteredElementCollector collectorIndependentTag = new FilteredElementCollector(document)
                   .OfCategory(BuiltInCategory.OST_MultiCategoryTags)
                   .OfClass(typeof(IndependentTag));

                // Scans every multi-category tag in the document. Only tags whose tagged local
                // element is this element and whose current type belongs to the family named by
                // Settings.Instance.RealLayerTagFamilyName are switched. Other tags on the element
                // keep their type.
                foreach (Element e in collectorIndependentTag)
                {
                    IndependentTag t = e as IndependentTag;
                    if (t != null && t.TaggedLocalElementId == element.Id)
                    {
                        Autodesk.Revit.DB.Parameter symbol = t.get_Parameter(BuiltInParameter.SYMBOL_ID_PARAM);
                        if (symbol != null)
                        {
                            if (symbol.AsElementId() != ElementId.InvalidElementId)
                            {
                                FamilySymbol actualFamilySymbol = document.GetElement(symbol.AsElementId()) as FamilySymbol;

                                if (actualFamilySymbol != null)
                                {
                                    if (actualFamilySymbol.Family.Name == Settings.Instance.RealLayerTagFamilyName)
                                    {
                                        t.ChangeTypeId(actualFamilySymbolTag.Id);
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns null if the type has no compound structure, 0 if the element is none of the four
        /// host kinds, and the layer count otherwise. Texts are written exactly as in
        /// CreateIndependentTag, onto the element's type, so every element of that type shares
        /// them.
        /// </summary>
        private int? SetStructureLayers(Document document, Element element)
        {
            int count = 0;
            HostObjAttributes type = null;

            if (element is Wall)
            {
                type = (element as Wall).WallType as HostObjAttributes;
            }
            if (element is Floor)
            {
                type = (element as Floor).FloorType as HostObjAttributes;
            }
            if (element is RoofBase)
            {
                type = (element as RoofBase).RoofType as HostObjAttributes;
            }
            if (element is CeilingAndFloor)
            {
                CeilingAndFloor ceiling = (element as CeilingAndFloor);
                type = (document.GetElement(ceiling.GetTypeId()) as HostObjAttributes);
            }

            if (type != null)
            {
                CompoundStructure structure = type.GetCompoundStructure();

                if (structure == null)
                {
                    return null;
                }

                IList<CompoundStructureLayer> structureLayers = structure.GetLayers();
                count = structureLayers.Count;
                int longestText = 0;

                foreach (CompoundStructureLayer layer in structureLayers)
                {
                    Element material = document.GetElement(layer.MaterialId);
                    int length;
                    if (material == null) length = byCategory.Length;
                    else length = material.Name.Length;

                    if (longestText < length) longestText = length;
                }

                int remaining = structureLayers.Count;
                for (int i = 0; i < structureLayers.Count; i++)
                {
                    Autodesk.Revit.DB.Parameter newLayer = type.LookupParameter(PARAM_NAME_PREFIX + (remaining - 1).ToString());
                    if (newLayer != null)
                    {
                        Element material = document.GetElement(structureLayers[i].MaterialId);
                        if (material == null)
                        {
                            newLayer.Set(byCategory.PadRight(longestText) + (Utils.ConvertToMillimeters(structureLayers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS));
                        }
                        else
                        {
                            newLayer.Set(material.Name.PadRight(longestText) + (Utils.ConvertToMillimeters(structureLayers[i].Width).ToString() + UNITS_SUFFIX).PadLeft(MAX_TAG_LAYERS));
                        }
                    }
                    remaining = remaining - 1;
                }
            }

            return count;
        }
    }
}
