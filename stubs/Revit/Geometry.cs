// Stand-in for the Revit host's API (Autodesk.Revit.DB): plain geometry. Not Revit: an element's solid is the box
// of its bounding box with six planar faces, a line meets a solid where it runs inside that box. Lengths in feet.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Value types for points, boxes, transforms and curves, plus box-shaped solids. Element
    /// geometry is built from these solids, and lines can be clipped against them.
    /// </summary>
    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        public double this[int i] => i == 0 ? X : i == 1 ? Y : Z;

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator -(XYZ a) => new XYZ(-a.X, -a.Y, -a.Z);
        public static XYZ operator *(XYZ a, double k) => new XYZ(a.X * k, a.Y * k, a.Z * k);
        public static XYZ operator *(double k, XYZ a) => a * k;
        public static XYZ operator /(XYZ a, double k) => new XYZ(a.X / k, a.Y / k, a.Z / k);

        public XYZ Add(XYZ other) => this + other;
        public XYZ Subtract(XYZ other) => this - other;
        public double DotProduct(XYZ o) => X * o.X + Y * o.Y + Z * o.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        public double GetLength() => Math.Sqrt(DotProduct(this));
        public XYZ Normalize() => this / GetLength();
        public double DistanceTo(XYZ o) => (this - o).GetLength();
        public bool IsAlmostEqualTo(XYZ o, double tolerance) => DistanceTo(o) < tolerance;
        public override string ToString() => FormattableString.Invariant($"({X:0.000000000}, {Y:0.000000000}, {Z:0.000000000})");
    }

    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    public class BoundingBoxUV
    {
        public BoundingBoxUV(double minU, double minV, double maxU, double maxV) { Min = new UV(minU, minV); Max = new UV(maxU, maxV); }
        public UV Min { get; }
        public UV Max { get; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
        public bool Enabled { get; set; } = true;
    }

    public class Outline
    {
        public Outline(XYZ min, XYZ max) { MinimumPoint = min; MaximumPoint = max; }
        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }

        public bool Contains(XYZ p, double tolerance) =>
            p.X >= MinimumPoint.X - tolerance && p.X <= MaximumPoint.X + tolerance &&
            p.Y >= MinimumPoint.Y - tolerance && p.Y <= MaximumPoint.Y + tolerance &&
            p.Z >= MinimumPoint.Z - tolerance && p.Z <= MaximumPoint.Z + tolerance;

        public bool Intersects(Outline o, double tolerance) =>
            MinimumPoint.X <= o.MaximumPoint.X + tolerance && o.MinimumPoint.X <= MaximumPoint.X + tolerance &&
            MinimumPoint.Y <= o.MaximumPoint.Y + tolerance && o.MinimumPoint.Y <= MaximumPoint.Y + tolerance &&
            MinimumPoint.Z <= o.MaximumPoint.Z + tolerance && o.MinimumPoint.Z <= MaximumPoint.Z + tolerance;
    }

    public class Transform
    {
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;
        public static Transform Identity => new Transform();
        public static Transform CreateTranslation(XYZ vector) => new Transform { Origin = vector };
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
    }

    public abstract class GeometryObject { }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> _objects = new List<GeometryObject>();
        internal void Add(GeometryObject o) => _objects.Add(o);
        public IEnumerator<GeometryObject> GetEnumerator() => _objects.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement _geometry;
        public GeometryInstance(GeometryElement geometry) { _geometry = geometry; }
        public GeometryElement GetInstanceGeometry() => _geometry;
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
        public ViewDetailLevel DetailLevel { get; set; }
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        private readonly XYZ _start, _end;
        private Line(XYZ start, XYZ end) { _start = start; _end = end; }
        /// <summary>
        /// Any two points are accepted here, even equal ones. Revit throws when the endpoints are
        /// closer than its short-curve tolerance.
        /// </summary>
        public static Line CreateBound(XYZ start, XYZ end) => new Line(start, end);
        public XYZ Origin => _start;
        public XYZ Direction => (_end - _start).Normalize();
        public override XYZ GetEndPoint(int index) => index == 0 ? _start : _end;
    }

    /// <summary>Only named by PlaneExtensionMethods (no button); nothing in Concept creates a plane.</summary>
    public class Plane
    {
        public XYZ Normal { get; }
        public XYZ Origin { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }
    }

    public abstract class Face : GeometryObject
    {
        public double Area { get; protected set; }
    }

    public class PlanarFace : Face
    {
        private readonly XYZ _u, _v;
        private readonly double _uLength, _vLength;

        internal PlanarFace(XYZ origin, XYZ u, XYZ v, XYZ normal)
        {
            Origin = origin;
            _uLength = u.GetLength();
            _vLength = v.GetLength();
            _u = _uLength > 0 ? u / _uLength : u;
            _v = _vLength > 0 ? v / _vLength : v;
            FaceNormal = normal;
            Area = _uLength * _vLength;
        }

        public XYZ Origin { get; }
        public XYZ FaceNormal { get; }
        public BoundingBoxUV GetBoundingBox() => new BoundingBoxUV(0, 0, _uLength, _vLength);
        public XYZ Evaluate(UV uv) => Origin + _u * uv.U + _v * uv.V;
    }

    public class FaceArray : List<Face> { }

    /// <summary>A box-shaped solid with its six planar faces.</summary>
    public class Solid : GeometryObject
    {
        private Solid(XYZ min, XYZ max)
        {
            Min = min;
            Max = max;
            var d = max - min;
            var (dx, dy, dz) = (new XYZ(d.X, 0, 0), new XYZ(0, d.Y, 0), new XYZ(0, 0, d.Z));
            Faces = new FaceArray
            {
                new PlanarFace(min, dx, dy, -XYZ.BasisZ),
                new PlanarFace(min + dz, dx, dy, XYZ.BasisZ),
                new PlanarFace(min, dy, dz, -XYZ.BasisX),
                new PlanarFace(min + dx, dy, dz, XYZ.BasisX),
                new PlanarFace(min, dx, dz, -XYZ.BasisY),
                new PlanarFace(min + dy, dx, dz, XYZ.BasisY)
            };
        }

        internal XYZ Min { get; }
        internal XYZ Max { get; }
        public static Solid FromBox(XYZ min, XYZ max) => new Solid(min, max);
        public FaceArray Faces { get; }
        public double Volume => (Max.X - Min.X) * (Max.Y - Min.Y) * (Max.Z - Min.Z);

        /// <summary>The part of the line inside the box (Liang-Barsky clipping).</summary>
        public SolidCurveIntersection IntersectWithCurve(Curve curve, SolidCurveIntersectionOptions options)
        {
            // The options argument is ignored, so the result is always the part inside the box, as
            // one segment at most. Revit's options can request the outside segments instead. A
            // line that only touches a face gives t0 == t1, which still counts as one segment.
            XYZ p0 = curve.GetEndPoint(0), d = curve.GetEndPoint(1) - p0;
            double t0 = 0, t1 = 1;
            for (var axis = 0; axis < 3; axis++)
            {
                double start = p0[axis], delta = d[axis], min = Min[axis], max = Max[axis];
                if (Math.Abs(delta) < 1e-12)
                {
                    if (start < min || start > max) return new SolidCurveIntersection(null);
                    continue;
                }
                double a = (min - start) / delta, b = (max - start) / delta;
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
            }
            return new SolidCurveIntersection(t0 <= t1 ? Line.CreateBound(p0 + d * t0, p0 + d * t1) : null);
        }
    }

    public static class SolidUtils
    {
        /// <summary>The box through the moved corners of the solid's box.</summary>
        public static Solid CreateTransformed(Solid solid, Transform transform)
        {
            // The result is the axis-aligned box around the eight moved corners. Rotating a 1×1
            // box 45° about Z gives a box about 1.414 wide here. Revit keeps the exact rotated
            // solid.
            var corners = (from x in new[] { solid.Min.X, solid.Max.X } from y in new[] { solid.Min.Y, solid.Max.Y }
                           from z in new[] { solid.Min.Z, solid.Max.Z } select transform.OfPoint(new XYZ(x, y, z))).ToList();
            return Solid.FromBox(new XYZ(corners.Min(c => c.X), corners.Min(c => c.Y), corners.Min(c => c.Z)),
                new XYZ(corners.Max(c => c.X), corners.Max(c => c.Y), corners.Max(c => c.Z)));
        }
    }

    public class SolidCurveIntersection
    {
        private readonly Curve _segment;
        internal SolidCurveIntersection(Curve segment) { _segment = segment; }
        public int SegmentCount => _segment == null ? 0 : 1;
    }

    public class SolidCurveIntersectionOptions { }

    public class SpatialElementBoundaryOptions { }

    public class BoundarySegment
    {
        private readonly Curve _curve;
        public BoundarySegment(Curve curve) { _curve = curve; }
        public Curve GetCurve() => _curve;
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; }
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("mm");
    }

    /// <summary>Revit keeps lengths in feet.</summary>
    public static class UnitUtils
    {
        /// <summary>
        /// Only millimetres are converted, for example 304.8 mm → 1 ft. Every other unit passes
        /// through unchanged, whereas Revit converts each unit.
        /// </summary>
        public static double ConvertToInternalUnits(double value, ForgeTypeId unit) => unit == UnitTypeId.Millimeters ? value / 304.8 : value;
    }
}
