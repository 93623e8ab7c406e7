// Stand-in for the Revit host's API (Autodesk.Revit.DB): views that record what the code asks of them
// (isolation, hiding, filters, overrides, hidden categories, section box) so that a test can read it. Not Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class View : Element
    {
        public View() : base(BuiltInCategory.OST_Views) { }

        private readonly Dictionary<ElementId, bool> _filters = new Dictionary<ElementId, bool>();
        private readonly Dictionary<ElementId, OverrideGraphicSettings> _overrides = new Dictionary<ElementId, OverrideGraphicSettings>();
        private bool _annotationHidden, _modelHidden;
        private DisplayStyle _displayStyle;

        public bool IsTemplate { get; set; }
        public HashSet<ElementId> HiddenElementIds { get; } = new HashSet<ElementId>();
        public HashSet<ElementId> HiddenCategoryIds { get; } = new HashSet<ElementId>();
        /// <summary>Stand-in: the elements a temporary isolation keeps, or null.</summary>
        public HashSet<ElementId> IsolatedElementIds { get; private set; }
        public HashSet<ElementId> TemporaryHiddenElementIds { get; } = new HashSet<ElementId>();
        public bool CropBoxActive { get; set; }
        public bool CropBoxVisible { get; set; }

        public bool AreAnnotationCategoriesHidden { get => _annotationHidden; set => Record(ref _annotationHidden, value); }
        public bool AreModelCategoriesHidden { get => _modelHidden; set => Record(ref _modelHidden, value); }
        public DisplayStyle DisplayStyle { get => _displayStyle; set => Record(ref _displayStyle, value); }

        private void Record<T>(ref T field, T value)
        {
            Document?.CheckModifiable();
            field = value;
        }

        private void Change(Action apply, Action undo)
        {
            Document?.Change(undo);
            apply();
        }

        /// <summary>Stand-in: whether the element shows in this view (not hidden, isolated if isolation is on).</summary>
        public bool Shows(ElementId id)
        {
            var e = Document?.GetElement(id);
            if (HiddenElementIds.Contains(id) || TemporaryHiddenElementIds.Contains(id)) return false;
            if (IsolatedElementIds != null && !IsolatedElementIds.Contains(id)) return false;
            if (e?.Category != null && HiddenCategoryIds.Contains(e.Category.Id)) return false;
            return !_filters.Any(f => !f.Value && Document.GetElement(f.Key) is ParameterFilterElement pf && e != null && pf.Matches(e));
        }

        public void IsolateElementsTemporary(ICollection<ElementId> ids)
        {
            var old = IsolatedElementIds;
            Change(() => IsolatedElementIds = new HashSet<ElementId>(ids), () => IsolatedElementIds = old);
        }

        public void HideElementsTemporary(ICollection<ElementId> ids)
        {
            var added = ids.Where(TemporaryHiddenElementIds.Add).ToList();
            Document?.Change(() => added.ForEach(i => TemporaryHiddenElementIds.Remove(i)));
        }

        public bool IsTemporaryHideIsolateActive() => IsolatedElementIds != null || TemporaryHiddenElementIds.Count > 0;

        public void DisableTemporaryViewMode(TemporaryViewMode mode)
        {
            var old = IsolatedElementIds;
            var hidden = TemporaryHiddenElementIds.ToList();
            Change(() => { IsolatedElementIds = null; TemporaryHiddenElementIds.Clear(); },
                () => { IsolatedElementIds = old; hidden.ForEach(i => TemporaryHiddenElementIds.Add(i)); });
        }

        public void HideElements(ICollection<ElementId> ids)
        {
            var added = ids.Where(HiddenElementIds.Add).ToList();
            Document?.Change(() => added.ForEach(i => HiddenElementIds.Remove(i)));
        }

        /// <summary>
        /// Only the views category is refused here, while Revit decides category by category
        /// whether a category can be hidden in the view.
        /// </summary>
        public bool CanCategoryBeHidden(ElementId categoryId) => categoryId.IntegerValue != (int)BuiltInCategory.OST_Views;

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            var had = HiddenCategoryIds.Contains(categoryId);
            Change(() => { if (hide) HiddenCategoryIds.Add(categoryId); else HiddenCategoryIds.Remove(categoryId); },
                () => { if (had) HiddenCategoryIds.Add(categoryId); else HiddenCategoryIds.Remove(categoryId); });
        }


        public void AddFilter(ElementId filterId)
        {
            if (_filters.ContainsKey(filterId)) throw new Exceptions.ArgumentException("Фильтр уже добавлен на вид");
            Change(() => _filters[filterId] = true, () => _filters.Remove(filterId));
        }


        public void SetFilterVisibility(ElementId filterId, bool visible)
        {
            var old = _filters[filterId];
            Change(() => _filters[filterId] = visible, () => _filters[filterId] = old);
        }

        public OverrideGraphicSettings GetElementOverrides(ElementId id)
            => _overrides.TryGetValue(id, out var o) ? o : new OverrideGraphicSettings();

        public void SetElementOverrides(ElementId id, OverrideGraphicSettings settings)
        {
            var had = _overrides.TryGetValue(id, out var old);
            Change(() => _overrides[id] = settings, () => { if (had) _overrides[id] = old; else _overrides.Remove(id); });
        }
    }

    public class View3D : View
    {
        private BoundingBoxXYZ _sectionBox;
        public bool IsPerspective { get; set; }
        public bool IsSectionBoxActive { get; set; }

        public static View3D CreateIsometric(Document doc, ElementId viewFamilyTypeId)
        {
            if (!(doc.GetElement(viewFamilyTypeId) is ViewFamilyType)) throw new Exceptions.ArgumentException("Нет типа 3D-вида");
            return doc.New(new View3D());
        }

        public BoundingBoxXYZ GetSectionBox() => _sectionBox;

        /// <summary>
        /// Unlike the other setters, this one does not check for an open transaction, so outside a
        /// transaction it still changes the box, with no undo recorded.
        /// </summary>
        public void SetSectionBox(BoundingBoxXYZ box)
        {
            var old = _sectionBox;
            var wasActive = IsSectionBoxActive;
            Document?.Change(() => { _sectionBox = old; IsSectionBoxActive = wasActive; });
            _sectionBox = box;
            IsSectionBoxActive = true;
        }
    }

    public class ViewSchedule : View
    {
        /// <summary>
        /// The category id is ignored and the schedule gets no category, unlike Revit, which builds
        /// a schedule of that category.
        /// </summary>
        public static ViewSchedule CreateSchedule(Document doc, ElementId categoryId) => doc.New(new ViewSchedule());
    }

    public class ViewFamilyType : ElementType
    {
        public ViewFamily ViewFamily { get; set; }
    }

    public class OverrideGraphicSettings
    {
        public Color SurfaceForegroundPatternColor { get; private set; }
        public ElementId SurfaceForegroundPatternId { get; private set; } = ElementId.InvalidElementId;
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color color) { SurfaceForegroundPatternColor = color; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) { SurfaceForegroundPatternId = id ?? ElementId.InvalidElementId; return this; }
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }
}
