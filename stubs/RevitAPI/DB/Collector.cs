// Stand-in for Revit's FilteredElementCollector and element filters (class, category, type/instance,
// logical and/or), evaluated over the document's in-memory elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class ElementFilter : APIObject
    {
        public abstract bool PassesFilter(Element element);
        public bool PassesFilter(Document document, ElementId id) => document.GetElement(id) is Element e && PassesFilter(e);
    }

    public partial class ElementClassFilter : ElementFilter
    {
        private readonly Type type;
        private readonly bool inverted;
        public ElementClassFilter(Type type) : this(type, false) { }
        public ElementClassFilter(Type type, bool inverted) { this.type = type; this.inverted = inverted; }
        public override bool PassesFilter(Element element) => type.IsInstanceOfType(element) != inverted;
    }

    public partial class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId categoryId;
        private readonly bool inverted;
        public ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false) { }
        public ElementCategoryFilter(BuiltInCategory category, bool inverted) : this(new ElementId(category), inverted) { }
        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }
        public ElementCategoryFilter(ElementId categoryId, bool inverted) { this.categoryId = categoryId; this.inverted = inverted; }
        public override bool PassesFilter(Element element) => (element.categoryId == categoryId) != inverted;
    }

    public partial class ElementMulticategoryFilter : ElementFilter
    {
        private readonly List<ElementId> ids;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { ids = categories.Select(c => new ElementId(c)).ToList(); }
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) { ids = categoryIds.ToList(); }
        public override bool PassesFilter(Element element) => ids.Contains(element.categoryId);
    }

    public partial class ElementIsElementTypeFilter : ElementFilter
    {
        private readonly bool inverted;
        public ElementIsElementTypeFilter() : this(false) { }
        public ElementIsElementTypeFilter(bool inverted) { this.inverted = inverted; }
        public override bool PassesFilter(Element element) => (element is ElementType) != inverted;
    }

    public partial class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> filters;
        public LogicalOrFilter(ElementFilter a, ElementFilter b) { filters = new List<ElementFilter> { a, b }; }
        public LogicalOrFilter(IList<ElementFilter> filters) { this.filters = filters.ToList(); }
        public override bool PassesFilter(Element element) => filters.Any(f => f.PassesFilter(element));
    }

    public partial class LogicalAndFilter : ElementFilter
    {
        private readonly List<ElementFilter> filters;
        public LogicalAndFilter(ElementFilter a, ElementFilter b) { filters = new List<ElementFilter> { a, b }; }
        public LogicalAndFilter(IList<ElementFilter> filters) { this.filters = filters.ToList(); }
        public override bool PassesFilter(Element element) => filters.All(f => f.PassesFilter(element));
    }

    /// <summary>Elements of a document (or of a view's document) narrowed by the filters applied.</summary>
    public partial class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document document;
        private readonly List<ElementFilter> filters = new List<ElementFilter>();
        private readonly ICollection<ElementId> among;

        public FilteredElementCollector(Document document) { this.document = document; }
        /// <summary>
        /// This stub ignores viewId and searches all the document's elements, while Revit keeps
        /// only the elements visible in that view.
        /// </summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document) { }
        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) : this(document) { among = elementIds; }

        public FilteredElementCollector WherePasses(ElementFilter filter) { filters.Add(filter); return this; }
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter());
        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));

        /// <summary>
        /// This stub does not check that a filter was applied, while Revit throws when a collector
        /// with no filter is enumerated or asked for its results.
        /// </summary>
        private IEnumerable<Element> Matching() => document.AllElements.Where(e => (among == null || among.Contains(e.Id)) && filters.All(f => f.PassesFilter(e)));

        public IList<Element> ToElements() => Matching().ToList();
        public ICollection<ElementId> ToElementIds() => Matching().Select(e => e.Id).ToList();
        public Element FirstElement() => Matching().FirstOrDefault();
        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;
        public IEnumerator<Element> GetEnumerator() => Matching().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }
    }

    public partial class ExclusionFilter : ElementFilter
    {
        private readonly ICollection<ElementId> ids;
        public ExclusionFilter(ICollection<ElementId> ids) { this.ids = ids; }
        public override bool PassesFilter(Element element) => !ids.Contains(element.Id);
    }
}
