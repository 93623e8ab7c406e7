// Stand-in for the Revit host's API: the MEP, structure and assembly types Concept's no-button tools name, and
// namespaces Concept names that the stand-in has nothing in. Not Revit.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ConnectorProfileType { Invalid, Round, Rectangular }

    public class MEPCurveType : ElementType
    {
        public ConnectorProfileType Shape { get; set; }
    }

    public class MEPCurve : Element
    {
        public MEPCurve(BuiltInCategory category) : base(category) { }
        public double Height { get; set; }
        public double Width { get; set; }
    }

    public class AssemblyInstance : Element
    {
        public List<ElementId> MemberIds { get; } = new List<ElementId>();

        public static AssemblyInstance Create(Document doc, ICollection<ElementId> ids, ElementId categoryId)
        {
            // This stub checks only that the id list is not empty. Revit's AssemblyInstance.Create
            // also rejects elements that cannot form an assembly, and it needs an open
            // transaction.
            if (ids.Count == 0) throw new Exceptions.ArgumentException("Сборка без элементов");
            var assembly = doc.New(new AssemblyInstance { Category = new Category((BuiltInCategory)categoryId.IntegerValue) });
            assembly.MemberIds.AddRange(ids);
            return assembly;
        }
    }

    public class CompoundStructureLayer
    {
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
    }

    public class CompoundStructure
    {
        public List<CompoundStructureLayer> Layers { get; } = new List<CompoundStructureLayer>();
        public IList<CompoundStructureLayer> GetLayers() => Layers.ToList();
    }

    public class SpotDimension : Element { }

    namespace Creation
    {
        public class ItemFactory
        {
            private readonly Document _doc;
            internal ItemFactory(Document doc) { _doc = doc; }

            /// <summary>
            /// This stub ignores every argument except origin and places a bare spot at that point.
            /// Revit attaches the spot elevation to the reference in the given view and draws its
            /// leader through the bend and end points.
            /// </summary>
            public SpotDimension NewSpotElevation(View view, Reference reference, XYZ origin, XYZ bend, XYZ end, XYZ refPt, bool hasLeader) =>
                _doc.New(new SpotDimension { Location = new LocationPoint(origin) });
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class DuctType : MEPCurveType { }

    public class Duct : MEPCurve
    {
        public Duct() : base(BuiltInCategory.OST_DuctCurves) { }
        public DuctType DuctType => Document?.GetElement(TypeId) as DuctType;

        /// <summary>
        /// This stub ignores systemTypeId, so the duct gets no system type. Revit assigns the given
        /// mechanical system type to the new duct.
        /// </summary>
        public static Duct Create(Document doc, ElementId systemTypeId, ElementId ductTypeId, ElementId levelId, XYZ start, XYZ end) =>
            doc.New(new Duct { TypeId = ductTypeId, LevelId = levelId, Location = new LocationCurve(Line.CreateBound(start, end)) });
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class ElectricalSystem : Element
    {
        public List<XYZ> CircuitPath { get; } = new List<XYZ>();
        public IList<XYZ> GetCircuitPath() => CircuitPath.ToList();
    }
}

namespace Autodesk.Revit.DB.Structure { internal class Placeholder { } }
namespace Autodesk.Revit.DB.Structure.StructuralSections { internal class Placeholder { } }
namespace Autodesk.Revit.DB.Lighting { internal class Placeholder { } }
namespace Autodesk.Revit.DB.Plumbing { internal class Placeholder { } }
namespace Autodesk.Revit.DB.ExtensibleStorage { internal class Placeholder { } }
namespace Autodesk.Revit.DB.Events { internal class Placeholder { } }
namespace Autodesk.Revit.DB.Analysis { internal class Placeholder { } }
