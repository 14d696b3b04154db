// Stand-in for Revit's views (View, TableView, ViewSchedule, graphic overrides) and for copying
// elements between documents (ElementTransformUtils, CopyPasteOptions, duplicate type handling).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class View : Element
    {
        internal ViewType viewType = ViewType.FloorPlan;
        internal readonly Dictionary<int, OverrideGraphicSettings> overrides = new Dictionary<int, OverrideGraphicSettings>();

        protected View() { }

        public ViewType ViewType => viewType;
        public int Scale { get; set; } = 100;
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;

        public OverrideGraphicSettings GetElementOverrides(ElementId elementId) => overrides.TryGetValue(elementId.IntegerValue, out OverrideGraphicSettings o) ? o.Copy() : new OverrideGraphicSettings();

        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings overrideGraphicSettings)
        {
            int id = elementId.IntegerValue;
            bool had = overrides.TryGetValue(id, out OverrideGraphicSettings old);
            Document.Touch(this, () => { if (had) overrides[id] = old; else overrides.Remove(id); });
            overrides[id] = overrideGraphicSettings.Copy();
        }
    }

    public partial class TableView : View
    {
        protected TableView() { }
    }

    /// <summary>A schedule; the stand-in keeps its name and the category it lists.</summary>
    public partial class ViewSchedule : TableView
    {
        protected ViewSchedule() { viewType = ViewType.Schedule; }

        public ElementId ScheduledCategoryId { get; internal set; } = ElementId.InvalidElementId;
    }

    public partial class OverrideGraphicSettings : APIObject
    {
        /// <summary>
        /// The stub drops the color and returns the same settings. Revit stores it as the
        /// projection line color of the override.
        /// </summary>
        public OverrideGraphicSettings SetProjectionLineColor(Color color) => this;
        internal OverrideGraphicSettings Copy() => (OverrideGraphicSettings)MemberwiseClone();
    }

    public partial class DuplicateTypeNamesHandlerArgs
    {
        /// <summary>
        /// The stub drops typeIds, so a handler cannot see which types clash. Revit's args carry
        /// those ids.
        /// </summary>
        internal DuplicateTypeNamesHandlerArgs(Document document, IList<ElementId> typeIds) { Document = document; }
        public Document Document { get; }
    }

    public partial interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }

    public partial class CopyPasteOptions : APIObject
    {
        internal IDuplicateTypeNamesHandler handler;
        public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) => this.handler = handler;
    }

    public static partial class ElementTransformUtils
    {
        /// <summary>
        /// Copies elements into another document (new ids, transformed locations). Types whose name the
        /// destination already has go to the handler: UseDestinationTypes maps them onto the destination's.
        /// </summary>
        public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options)
        {
            List<Element> sources = elementsToCopy.Select(sourceDocument.GetElement).Where(e => e != null).ToList();
            Dictionary<ElementId, ElementId> map = new Dictionary<ElementId, ElementId>();
            List<ElementId> duplicates = sources.OfType<ElementType>()
                .Where(t => destinationDocument.AllElements.Any(d => d.GetType() == t.GetType() && d.Name == t.Name)).Select(t => t.Id).ToList();
            if (duplicates.Count > 0)
            {
                DuplicateTypeAction action = options?.handler?.OnDuplicateTypeNamesFound(new DuplicateTypeNamesHandlerArgs(destinationDocument, duplicates)) ?? DuplicateTypeAction.UseDestinationTypes;
                if (action == DuplicateTypeAction.Abort)
                {
                    throw new Exceptions.OperationCanceledException("The copy was aborted on duplicate type names.");
                }
                foreach (ElementId id in duplicates)
                {
                    Element source = sourceDocument.GetElement(id);
                    map[id] = destinationDocument.AllElements.First(d => d.GetType() == source.GetType() && d.Name == source.Name).Id;
                }
            }
            List<ElementId> result = new List<ElementId>();
            foreach (Element source in sources)
            {
                if (map.TryGetValue(source.Id, out ElementId mapped))
                {
                    result.Add(mapped);
                    continue;
                }
                Element copy = destinationDocument.AddElement(Model.StandInFile.Clone(source));
                CopyMaterialAssets(sourceDocument, copy, destinationDocument);
                if (map.TryGetValue(copy.typeId, out ElementId typeId))
                {
                    copy.typeId = typeId;
                }
                if (transform != null && copy.Location != null)
                {
                    Model.StandInFile.TransformLocation(copy, transform);
                }
                map[source.Id] = copy.Id;
                result.Add(copy.Id);
            }
            return result;
        }

        public static void MoveElement(Document document, ElementId elementId, XYZ translation) => document.GetElement(elementId).Location?.Move(translation);

        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            Element e = document.GetElement(elementId);
            if (e.Location == null)
            {
                return;
            }
            Transform t = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin);
            document.Touch(e, () => { }, true);
            Model.StandInFile.TransformLocation(e, t);
        }
    }
}
