// Stand-in for the Revit host's API (Autodesk.Revit.DB): not Revit, a plain in-memory model written from
// Concept's callers. A Document holds elements; parameters hold values; changes need a started Transaction and a
// transaction disposed without Commit undoes them. Tests and the example fill a document with Document.Add and
// Element.AddParameter / SetBox / MaterialIds.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using ModificationOutsideTransactionException = Autodesk.Revit.Exceptions.ModificationOutsideTransactionException;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Document.Add numbers elements from 1000 and stores them by integer id. Each undoable setter
    /// hands Document.Change a closure that restores the old value. The open Transaction collects
    /// these closures, and RollBack runs them newest-first.
    /// </summary>
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) : this((int)category) { }
        public ElementId(BuiltInParameter parameter) : this((int)parameter) { }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public bool Equals(ElementId other) => other is not null && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => IntegerValue.ToString();
    }

    public class Category
    {
        public Category(BuiltInCategory category) { BuiltInCategory = category; Id = new ElementId(category); }
        public ElementId Id { get; }
        public BuiltInCategory BuiltInCategory { get; }
        /// <summary>
        /// The name drops the first four characters of the enum name, so OST_Walls gives "Walls"
        /// and OST_IOSModelGroups gives "IOSModelGroups". Revit returns the localized display name
        /// instead.
        /// </summary>
        public string Name => BuiltInCategory.ToString().Substring(4);
    }

    public class CategorySet : List<Category> { }

    public class Definition
    {
        public Definition(string name) { Name = name; }
        public string Name { get; }
        public ParameterType ParameterType { get; set; }
    }

    public class Parameter
    {
        private object _value;

        internal Parameter(Element element, string name, StorageType storageType, object value, ElementId id, Guid guid)
        {
            Element = element;
            Definition = new Definition(name);
            StorageType = storageType;
            _value = value;
            Id = id;
            GUID = guid;
        }

        public Element Element { get; }
        public Definition Definition { get; }
        public ElementId Id { get; }
        public Guid GUID { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; set; }
        public bool HasValue => _value != null;

        public double AsDouble() => _value is double d ? d : _value is int i ? i : 0;
        public int AsInteger() => _value is int i ? i : 0;
        public string AsString() => StorageType == StorageType.String ? (string)_value : null;
        /// <summary>Stand-in: a double is a length shown in millimetres, as AsValueString shows it.</summary>
        public ForgeTypeId GetUnitTypeId() => UnitTypeId.Millimeters;

        public string AsValueString()
        {
            switch (_value)
            {
                case null: return null;
                case double d: return Math.Round(d * 304.8).ToString(System.Globalization.CultureInfo.InvariantCulture);
                case ElementId id: return Element.Document?.GetElement(id)?.Name;
                default: return _value.ToString();
            }
        }

        public bool Set(string value) => Write(StorageType.String, value);
        public bool Set(double value) => Write(StorageType.Double, value);
        public bool Set(int value) => StorageType == StorageType.Double ? Write(StorageType.Double, (double)value) : Write(StorageType.Integer, value);

        private bool Write(StorageType type, object value)
        {
            if (IsReadOnly) throw new InvalidOperationException("Параметр только для чтения: " + Definition.Name);
            if (type != StorageType) return false;
            var old = _value;
            Element.Document?.Change(() => _value = old);
            _value = value;
            return true;
        }
    }

    public class ParameterSet : List<Parameter> { }

    public class Element
    {
        private readonly List<Parameter> _parameters = new List<Parameter>();
        private string _name = "";
        private BoundingBoxXYZ _box;

        public Element() { }
        public Element(BuiltInCategory category) { Category = new Category(category); }

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        public Category Category { get; set; }
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public WorksetId WorksetId { get; set; } = new WorksetId(0);
        public Location Location { get; set; }

        public virtual string Name
        {
            get => _name;
            set { var old = _name; Document?.Change(() => _name = old); _name = value; }
        }

        public ParameterSet Parameters { get { var set = new ParameterSet(); set.AddRange(_parameters); return set; } }
        public ElementId GetTypeId() => TypeId;
        public Parameter LookupParameter(string name) => _parameters.FirstOrDefault(p => p.Definition.Name == name);
        public Parameter get_Parameter(BuiltInParameter parameter) => _parameters.FirstOrDefault(p => p.Id.IntegerValue == (int)parameter);
        public Parameter get_Parameter(Guid guid) => _parameters.FirstOrDefault(p => p.GUID == guid);

        /// <summary>Stand-in: gives the element a parameter (built-in when bip is set, shared when guid is set).</summary>
        public Parameter AddParameter(string name, object value, BuiltInParameter bip = BuiltInParameter.INVALID, Guid guid = default)
        {
            var type = value is string ? StorageType.String : value is double ? StorageType.Double
                : value is int ? StorageType.Integer : value is ElementId ? StorageType.ElementId : StorageType.String;
            var id = bip != BuiltInParameter.INVALID ? new ElementId(bip) : new ElementId(Math.Abs(name.GetHashCode() % 1000000) + 1000000);
            var parameter = new Parameter(this, name ?? bip.ToString(), type, value, id, guid);
            _parameters.Add(parameter);
            return parameter;
        }

        public Parameter AddParameter(BuiltInParameter bip, object value) => AddParameter(bip.ToString(), value, bip);

        /// <summary>Stand-in: the element's extent; its geometry is the box of it.</summary>
        public Element SetBox(XYZ min, XYZ max)
        {
            _box = new BoundingBoxXYZ { Min = min, Max = max };
            return this;
        }

        /// <summary>
        /// The view argument is ignored. Revit can return a box specific to the given view.
        /// </summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view) => _box == null ? null : new BoundingBoxXYZ { Min = _box.Min, Max = _box.Max };

        public GeometryElement get_Geometry(Options options)
        {
            var box = get_BoundingBox(null);
            var geometry = new GeometryElement();
            if (box != null) geometry.Add(Solid.FromBox(box.Min, box.Max));
            return geometry;
        }

        /// <summary>Stand-in: the ids of the element's materials; each of them fills the element's solid.</summary>
        public List<ElementId> MaterialIds { get; } = new List<ElementId>();
        /// <summary>
        /// Paint materials always come back empty here. In Revit, passing true returns the painted
        /// materials.
        /// </summary>
        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) => returnPaintMaterials ? new List<ElementId>() : MaterialIds.ToList();
        public double GetMaterialVolume(ElementId materialId) => MaterialIds.Contains(materialId) ? get_Geometry(null).OfType<Solid>().Sum(s => s.Volume) : 0;
    }

    public class ElementType : Element
    {
        public ElementType() { }
        public ElementType(BuiltInCategory category) : base(category) { }
        public string FamilyName { get; set; } = "";
    }

    public class Family : Element { }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(BuiltInCategory category) : base(category) { }
        public Family Family { get; set; }
    }

    public class HostObject : Element
    {
        public HostObject(BuiltInCategory category) : base(category) { }
    }

    public class WallType : ElementType
    {
        public WallType() : base(BuiltInCategory.OST_Walls) { }
        public CompoundStructure CompoundStructure { get; set; }
        public CompoundStructure GetCompoundStructure() => CompoundStructure;
    }

    public class Wall : HostObject
    {
        public Wall() : base(BuiltInCategory.OST_Walls) { }
        public WallType WallType => Document?.GetElement(TypeId) as WallType;
        public override string Name { get => WallType?.Name ?? base.Name; set => base.Name = value; }
    }

    public class Floor : HostObject
    {
        public Floor() : base(BuiltInCategory.OST_Floors) { }
    }

    public class FamilyInstance : Element
    {
        public FamilyInstance(BuiltInCategory category) : base(category) { }
        public FamilySymbol Symbol => Document?.GetElement(TypeId) as FamilySymbol;
        public Element Host { get; set; }
        public bool Mirrored { get; set; }
        public XYZ FacingOrientation { get; set; } = XYZ.BasisY;
        public override string Name { get => Symbol?.Name ?? base.Name; set => base.Name = value; }
    }

    public class Level : Element
    {
        public Level() : base(BuiltInCategory.OST_Levels) { }
        public double Elevation { get; set; }
    }

    public class Grid : Element
    {
        public Grid() : base(BuiltInCategory.OST_Grids) { }
        public Curve Curve { get; set; }
    }

    public class BasePoint : Element
    {
        public BasePoint() : base(BuiltInCategory.OST_ProjectBasePoint) { }
        public bool IsShared { get; set; }
        public XYZ Position { get; set; } = XYZ.Zero;
        public bool Clipped { get; set; }
        public static BasePoint GetProjectBasePoint(Document doc) => doc.OfType<BasePoint>().FirstOrDefault(b => !b.IsShared);
        public static BasePoint GetSurveyPoint(Document doc) => doc.OfType<BasePoint>().FirstOrDefault(b => b.IsShared);
    }

    public class Group : Element
    {
        public Group() : base(BuiltInCategory.OST_IOSModelGroups) { }
        public List<ElementId> MemberIds { get; } = new List<ElementId>();
        public IList<ElementId> GetMemberIds() => MemberIds;
    }

    public class InsulationLiningBase : Element
    {
        public ElementId HostElementId { get; set; } = ElementId.InvalidElementId;
    }

    public class RevitLinkInstance : Element
    {
        public RevitLinkInstance() : base(BuiltInCategory.OST_RvtLinks) { }
        public Document LinkDocument { get; set; }
        public Transform Transform { get; set; } = Transform.Identity;
        public Document GetLinkDocument() => LinkDocument;
        public Transform GetTotalTransform() => Transform;
    }

    public class ProjectLocation : Element
    {
        public Transform Transform { get; set; } = Transform.Identity;
        public Transform GetTransform() => Transform;
    }

    public class FillPatternElement : Element { }

    public class Workset
    {
        public Workset(int id, string name, WorksetKind kind = WorksetKind.UserWorkset) { Id = new WorksetId(id); Name = name; Kind = kind; }
        public WorksetId Id { get; }
        public string Name { get; }
        public WorksetKind Kind { get; }
    }

    public class WorksetId : ElementId
    {
        public WorksetId(int id) : base(id) { }
    }

    public class FilteredWorksetCollector : IEnumerable<Workset>
    {
        private readonly Document _doc;
        public FilteredWorksetCollector(Document doc) { _doc = doc; }
        public IEnumerator<Workset> GetEnumerator() => _doc.Worksets.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class Document : IEnumerable<Element>
    {
        private readonly Dictionary<int, Element> _elements = new Dictionary<int, Element>();
        private int _nextId = 1000;
        internal Transaction OpenTransaction;

        public Document(string title = "Проект") { Title = title; }

        public string Title { get; set; }
        public string PathName { get; set; } = "";
        public bool IsModifiable => OpenTransaction != null;
        public List<Workset> Worksets { get; } = new List<Workset>();
        public View ActiveView { get; set; }
        public ProjectLocation ActiveProjectLocation { get; set; } = new ProjectLocation();
        public BindingMap ParameterBindings { get; } = new BindingMap();

        /// <summary>Stand-in: puts an element into the document and gives it an id.</summary>
        public T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(_nextId++);
            element.Document = this;
            _elements[element.Id.IntegerValue] = element;
            Change(() => _elements.Remove(element.Id.IntegerValue), false);
            return element;
        }

        internal T New<T>(T element) where T : Element
        {
            CheckModifiable();
            return Add(element);
        }

        public Element GetElement(ElementId id) => id != null && _elements.TryGetValue(id.IntegerValue, out var e) ? e : null;

        /// <summary>
        /// The room's bounding box is used, inclusive on every face, and the first match in
        /// enumeration order wins. Revit tests the room's actual volume.
        /// </summary>
        public Room GetRoomAtPoint(XYZ point) => this.OfType<Room>().FirstOrDefault(r => r.get_BoundingBox(null) is { } b
            && point.X >= b.Min.X && point.X <= b.Max.X && point.Y >= b.Min.Y && point.Y <= b.Max.Y && point.Z >= b.Min.Z && point.Z <= b.Max.Z);

        public Creation.ItemFactory Create => new Creation.ItemFactory(this);
        /// <summary>
        /// Nothing is closed and saveModified is ignored, so the document stays usable afterwards,
        /// unlike in Revit.
        /// </summary>
        public bool Close(bool saveModified) => true;

        internal void CheckModifiable()
        {
            if (OpenTransaction == null)
                throw new ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }

        /// <summary>Records how to undo a change; a change outside a transaction throws.</summary>
        internal void Change(Action undo, bool check = true)
        {
            if (OpenTransaction == null)
            {
                if (check) CheckModifiable();
                return;
            }
            OpenTransaction.Undo.Add(undo);
        }

        public IEnumerator<Element> GetEnumerator() => _elements.Values.ToList().GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Transaction : IDisposable
    {
        private readonly Document _doc;
        internal readonly List<Action> Undo = new List<Action>();
        private TransactionStatus _status = TransactionStatus.Uninitialized;

        public Transaction(Document doc) { _doc = doc; }
        public Transaction(Document doc, string name) : this(doc) { Name = name; }
        public string Name { get; private set; }

        public TransactionStatus Start(string name)
        {
            Name = name;
            return Start();
        }

        /// <summary>
        /// A transaction with a null name starts here. Revit throws when the transaction has no
        /// valid name.
        /// </summary>
        public TransactionStatus Start()
        {
            if (_doc.OpenTransaction != null) throw new InvalidOperationException("Транзакция уже открыта: " + _doc.OpenTransaction.Name);
            _doc.OpenTransaction = this;
            Undo.Clear();
            return _status = TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            if (_status != TransactionStatus.Started) throw new InvalidOperationException("Транзакция не начата");
            _doc.OpenTransaction = null;
            return _status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (_status != TransactionStatus.Started) throw new InvalidOperationException("Транзакция не начата");
            _doc.OpenTransaction = null;
            for (var i = Undo.Count - 1; i >= 0; i--) Undo[i]();
            return _status = TransactionStatus.RolledBack;
        }


        public void Dispose()
        {
            if (_status == TransactionStatus.Started) RollBack();
        }
    }

    public class BindingMap : Dictionary<Definition, Binding>
    {
        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(this);
        /// <summary>
        /// Here an existing definition is silently rebound and the call returns true. Revit returns
        /// false for an already bound definition and uses ReInsert to replace it. No undo is
        /// recorded, so a rollback keeps the binding.
        /// </summary>
        public bool Insert(Definition key, Binding binding) { this[key] = binding; return true; }
    }



    public class Binding { }

    public class InstanceBinding : Binding { }
    public class TypeBinding : Binding { }

    public class DefinitionBindingMapIterator
    {
        private readonly List<KeyValuePair<Definition, Binding>> _items;
        private int _index = -1;
        internal DefinitionBindingMapIterator(BindingMap map) { _items = map.ToList(); }
        public bool MoveNext() => ++_index < _items.Count;
        public void Reset() => _index = -1;
        public Definition Key => _items[_index].Key;
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; set; }
    }

    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; set; }
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    using Autodesk.Revit.DB;

    public class Room : SpatialElement
    {
        public Room() : base(BuiltInCategory.OST_Rooms) { }
    }

    public class SpatialElement : Element
    {
        public SpatialElement(BuiltInCategory category) : base(category) { }
        /// <summary>
        /// A plain stored value that does not follow the box. In Revit, Area is read-only and
        /// computed from the room's boundary.
        /// </summary>
        public double Area { get; set; }
        public string Number { get; set; } = "";
        public Level Level => Document?.GetElement(LevelId) as Level;

        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
        {
            // This gives one rectangular loop on the bottom face of the bounding box, and the
            // options are ignored. For example, a box from (0,0,0) to (4,3,3) gives lines from
            // (0,0,0) to (4,0,0) to (4,3,0) to (0,3,0) and back. Revit returns the real boundary
            // loops.
            var box = get_BoundingBox(null);
            var loops = new List<IList<BoundarySegment>>();
            if (box == null) return loops;
            var z = box.Min.Z;
            var corners = new[] { new XYZ(box.Min.X, box.Min.Y, z), new XYZ(box.Max.X, box.Min.Y, z), new XYZ(box.Max.X, box.Max.Y, z), new XYZ(box.Min.X, box.Max.Y, z) };
            loops.Add(corners.Select((c, i) => new BoundarySegment(Line.CreateBound(c, corners[(i + 1) % 4]))).ToList());
            return loops;
        }
    }

}
