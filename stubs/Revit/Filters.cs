// Stand-in for the Revit host's API (Autodesk.Revit.DB): element collectors and filters that really filter the
// in-memory document. Not Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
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
            _items = ids.Select(doc.GetElement).Where(e => e != null);
        }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            var items = _items;
            _items = items.Where(filter.PassesFilter);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => WherePasses(new ElementCategoryFilter(categoryId));
        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));
        public FilteredElementCollector WhereElementIsElementType() => WherePasses(new ElementIsElementTypeFilter());
        public FilteredElementCollector WhereElementIsNotElementType() => WherePasses(new ElementIsElementTypeFilter(true));

        public FilteredElementCollector Excluding(ICollection<ElementId> ids)
        {
            var items = _items;
            _items = items.Where(e => !ids.Contains(e.Id));
            return this;
        }

        public IList<Element> ToElements() => _items.ToList();
        public ICollection<ElementId> ToElementIds() => _items.Select(e => e.Id).ToList();
        public Element FirstElement() => _items.FirstOrDefault();
        public ElementId FirstElementId() => _items.FirstOrDefault()?.Id;
        public int GetElementCount() => _items.Count();
        public IEnumerator<Element> GetEnumerator() => _items.ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ElementFilter
    {
        protected ElementFilter(bool inverted = false) { Inverted = inverted; }
        public bool Inverted { get; }
        public bool PassesFilter(Element element) => Passes(element) != Inverted;
        public bool PassesFilter(Document document, ElementId id) => PassesFilter(document.GetElement(id));
        protected abstract bool Passes(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly int _category;
        public ElementCategoryFilter(BuiltInCategory category, bool inverted = false) : base(inverted) { _category = (int)category; }
        public ElementCategoryFilter(ElementId categoryId, bool inverted = false) : base(inverted) { _category = categoryId.IntegerValue; }
        protected override bool Passes(Element e) => e.Category?.Id.IntegerValue == _category;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<int> _categories;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted = false) : base(inverted) { _categories = new HashSet<int>(categories.Select(c => (int)c)); }
        public ElementMulticategoryFilter(ICollection<ElementId> categories, bool inverted = false) : base(inverted) { _categories = new HashSet<int>(categories.Select(c => c.IntegerValue)); }
        protected override bool Passes(Element e) => e.Category != null && _categories.Contains(e.Category.Id.IntegerValue);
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
        public LogicalOrFilter(ElementFilter first, ElementFilter second) { _filters = new List<ElementFilter> { first, second }; }
        protected override bool Passes(Element e) => _filters.Any(f => f.PassesFilter(e));
    }

    public class LogicalAndFilter : ElementFilter
    {
        private readonly List<ElementFilter> _filters;
        public LogicalAndFilter(IList<ElementFilter> filters) { _filters = filters.ToList(); }
        public LogicalAndFilter(ElementFilter first, ElementFilter second) { _filters = new List<ElementFilter> { first, second }; }
        protected override bool Passes(Element e) => _filters.All(f => f.PassesFilter(e));
    }

    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIntersectsFilter(Outline outline, bool inverted = false) : base(inverted) { _outline = outline; }
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance, bool inverted = false) : this(outline, inverted) { }
        protected override bool Passes(Element e) => e.get_BoundingBox(null) is { } b && _outline.Intersects(new Outline(b.Min, b.Max), 0);
    }

    public class BoundingBoxIsInsideFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIsInsideFilter(Outline outline, bool inverted = false) : base(inverted) { _outline = outline; }
        public BoundingBoxIsInsideFilter(Outline outline, double tolerance, bool inverted = false) : this(outline, inverted) { }
        protected override bool Passes(Element e) => e.get_BoundingBox(null) is { } b && _outline.Contains(b.Min, 0) && _outline.Contains(b.Max, 0);
    }

    public class ElementIntersectsSolidFilter : ElementFilter
    {
        private readonly Solid _solid;
        public ElementIntersectsSolidFilter(Solid solid, bool inverted = false) : base(inverted) { _solid = solid; }
        protected override bool Passes(Element e) => e.get_BoundingBox(null) is { } b
            && new Outline(_solid.Min, _solid.Max).Intersects(new Outline(b.Min, b.Max), 0);
    }

    public class ElementIntersectsElementFilter : ElementFilter
    {
        private readonly Element _element;
        public ElementIntersectsElementFilter(Element element, bool inverted = false) : base(inverted) { _element = element; }
        protected override bool Passes(Element e) => e != _element && e.get_BoundingBox(null) is { } b && _element.get_BoundingBox(null) is { } o
            && new Outline(o.Min, o.Max).Intersects(new Outline(b.Min, b.Max), 0);
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly List<FilterRule> _rules;
        public ElementParameterFilter(FilterRule rule, bool inverted = false) : base(inverted) { _rules = new List<FilterRule> { rule }; }
        public ElementParameterFilter(IList<FilterRule> rules, bool inverted = false) : base(inverted) { _rules = rules.ToList(); }
        public IList<FilterRule> GetRules() => _rules;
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
        internal FilterStringRule(ElementId parameterId, string value, Func<string, bool> test) : base(parameterId) { RuleString = value; _test = test; }
        public string RuleString { get; }
        public override bool ElementPasses(Element e) => Find(e) is { } p && _test(p.AsString() ?? p.AsValueString() ?? "");
    }

    public class FilterNumericRule : FilterRule
    {
        private readonly Func<double, bool> _test;
        internal FilterNumericRule(ElementId parameterId, Func<double, bool> test) : base(parameterId) { _test = test; }
        public override bool ElementPasses(Element e) => Find(e) is { } p
            && _test(p.StorageType == StorageType.Integer ? p.AsInteger() : p.StorageType == StorageType.ElementId ? p.AsElementId().IntegerValue : p.AsDouble());
    }

    /// <summary>Parameter rules; a rule fails on an element without the parameter, as in Revit.</summary>
    public static class ParameterFilterRuleFactory
    {
        private static StringComparison Case(bool caseSensitive) => caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        public static FilterRule CreateEqualsRule(ElementId id, string value, bool caseSensitive = true)
            => new FilterStringRule(id, value, s => string.Equals(s, value, Case(caseSensitive)));
        public static FilterRule CreateNotEqualsRule(ElementId id, string value, bool caseSensitive = true)
            => new FilterStringRule(id, value, s => !string.Equals(s, value, Case(caseSensitive)));
        public static FilterRule CreateContainsRule(ElementId id, string value, bool caseSensitive = true)
            => new FilterStringRule(id, value, s => s.IndexOf(value, Case(caseSensitive)) >= 0);
        public static FilterRule CreateNotContainsRule(ElementId id, string value, bool caseSensitive = true)
            => new FilterStringRule(id, value, s => s.IndexOf(value, Case(caseSensitive)) < 0);
        public static FilterRule CreateBeginsWithRule(ElementId id, string value, bool caseSensitive = true)
            => new FilterStringRule(id, value, s => s.StartsWith(value, Case(caseSensitive)));
        public static FilterRule CreateEqualsRule(ElementId id, int value) => new FilterNumericRule(id, v => v == value);
        public static FilterRule CreateEqualsRule(ElementId id, double value, double epsilon) => new FilterNumericRule(id, v => Math.Abs(v - value) <= epsilon);
        public static FilterRule CreateEqualsRule(ElementId id, ElementId value) => new FilterNumericRule(id, v => (int)v == value.IntegerValue);
        public static FilterRule CreateGreaterRule(ElementId id, double value, double epsilon) => new FilterNumericRule(id, v => v > value + epsilon);
        public static FilterRule CreateLessRule(ElementId id, double value, double epsilon) => new FilterNumericRule(id, v => v < value - epsilon);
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

        public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories)
            => Create(doc, name, categories, null);

        public ICollection<ElementId> GetCategories() => _categories.ToList();
        public ElementFilter GetElementFilter() => _filter;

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

    public class ExclusionFilter : ElementFilter
    {
        private readonly ICollection<ElementId> _ids;
        public ExclusionFilter(ICollection<ElementId> ids) { _ids = ids; }
        protected override bool Passes(Element e) => !_ids.Contains(e.Id);
    }
}
