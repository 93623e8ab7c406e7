// Stand-in for the Revit host's API (Autodesk.Revit.DB): element collectors and filters that really filter the
// in-memory document. Not Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Collectors wrap a lazy query over the document's elements. Each Where/Of call narrows that
    /// query in place and returns the same collector. Nothing is evaluated until ToElements,
    /// FirstElement or enumeration. Each filter decides per element, and Inverted flips its answer.
    /// </summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _items;

        public FilteredElementCollector(Document doc) { _items = doc; }

        public FilteredElementCollector(Document doc, ElementId viewId)
        {
            var view = (View)doc.GetElement(viewId);
            _items = doc.Where(e => !(e is ElementType) && !(e is View) && view.Shows(e.Id));
        }

        public FilteredElementCollector(Document doc, ICollection<ElementId> ids)
        {
            if (ids.Count == 0) throw new Exceptions.ArgumentException("Пустой список элементов");
            _items = ids.Select(doc.GetElement).Where(e => e != null);
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            var items = _items;
            _items = items.Where(filter.PassesFilter);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter());
        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));

        /// <summary>
        /// Extraction and iteration work here with no filter applied. Revit instead throws
        /// InvalidOperationException when a collector has no filter.
        /// </summary>
        public IList<Element> ToElements() => _items.ToList();
        public Element FirstElement() => _items.FirstOrDefault();
        public IEnumerator<Element> GetEnumerator() => _items.ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ElementFilter
    {
        protected ElementFilter(bool inverted = false) { Inverted = inverted; }
        public bool Inverted { get; }
        public bool PassesFilter(Element element) => Passes(element) != Inverted;
        protected abstract bool Passes(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly int _category;
        public ElementCategoryFilter(BuiltInCategory category, bool inverted = false) : base(inverted) { _category = (int)category; }
        protected override bool Passes(Element e) => e.Category?.Id.IntegerValue == _category;
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;
        public ElementClassFilter(Type type, bool inverted = false) : base(inverted) { _type = type; }
        protected override bool Passes(Element e) => _type.IsInstanceOfType(e);
    }

    public class ElementIsElementTypeFilter : ElementFilter
    {
        public ElementIsElementTypeFilter(bool inverted = false) : base(inverted) { }
        protected override bool Passes(Element e) => e is ElementType;
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> _filters;
        public LogicalOrFilter(IList<ElementFilter> filters) { _filters = filters.ToList(); }
        protected override bool Passes(Element e) => _filters.Any(f => f.PassesFilter(e));
    }

    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIntersectsFilter(Outline outline, bool inverted = false) : base(inverted) { _outline = outline; }
        protected override bool Passes(Element e) => e.get_BoundingBox(null) is { } b && _outline.Intersects(new Outline(b.Min, b.Max), 0);
    }

    public class BoundingBoxIsInsideFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIsInsideFilter(Outline outline, bool inverted = false) : base(inverted) { _outline = outline; }
        protected override bool Passes(Element e) => e.get_BoundingBox(null) is { } b && _outline.Contains(b.Min, 0) && _outline.Contains(b.Max, 0);
    }

    public class ElementIntersectsSolidFilter : ElementFilter
    {
        private readonly Solid _solid;
        public ElementIntersectsSolidFilter(Solid solid, bool inverted = false) : base(inverted) { _solid = solid; }
        /// <summary>
        /// Only the solid's box and the element's bounding box are compared here. Revit tests the
        /// element's actual geometry against the solid.
        /// </summary>
        protected override bool Passes(Element e) => e.get_BoundingBox(null) is { } b
            && new Outline(_solid.Min, _solid.Max).Intersects(new Outline(b.Min, b.Max), 0);
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly List<FilterRule> _rules;
        public ElementParameterFilter(FilterRule rule, bool inverted = false) : base(inverted) { _rules = new List<FilterRule> { rule }; }
        protected override bool Passes(Element e) => _rules.All(r => r.ElementPasses(e));
    }

    public abstract class FilterRule
    {
        internal FilterRule(ElementId parameterId) { ParameterId = parameterId; }
        public ElementId ParameterId { get; }
        internal Parameter Find(Element e) => e.Parameters.FirstOrDefault(p => p.Id == ParameterId);
        public abstract bool ElementPasses(Element e);
    }

    public class FilterStringRule : FilterRule
    {
        private readonly Func<string, bool> _test;
        internal FilterStringRule(ElementId parameterId, Func<string, bool> test) : base(parameterId) { _test = test; }
        public override bool ElementPasses(Element e) => Find(e) is { } p && _test(p.AsString() ?? p.AsValueString() ?? "");
    }

    /// <summary>Parameter rules; a rule fails on an element without the parameter, as in Revit.</summary>
    public static class ParameterFilterRuleFactory
    {
        private static StringComparison Case(bool caseSensitive) => caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        public static FilterRule CreateNotContainsRule(ElementId id, string value, bool caseSensitive = true)
            => new FilterStringRule(id, s => s.IndexOf(value, Case(caseSensitive)) < 0);
    }

    public class ParameterFilterElement : Element
    {
        private List<ElementId> _categories = new List<ElementId>();
        private ElementFilter _filter;

        public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories, ElementFilter filter)
        {
            if (doc.OfType<ParameterFilterElement>().Any(f => f.Name == name))
                throw new Exceptions.ArgumentException("Фильтр с таким именем уже есть: " + name);
            var element = doc.New(new ParameterFilterElement());
            element.Name = name;
            element.SetCategories(categories);
            element.SetElementFilter(filter);
            return element;
        }

        public bool SetCategories(ICollection<ElementId> categories)
        {
            var old = _categories;
            Document.Change(() => _categories = old);
            _categories = categories.ToList();
            return true;
        }

        public bool SetElementFilter(ElementFilter filter)
        {
            var old = _filter;
            Document.Change(() => _filter = old);
            _filter = filter;
            return true;
        }

        /// <summary>Stand-in: whether the filter applies to the element (its category and rules).</summary>
        public bool Matches(Element e) => e.Category != null && _categories.Contains(e.Category.Id) && (_filter == null || _filter.PassesFilter(e));
    }
}
