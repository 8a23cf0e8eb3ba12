// Stand-in for Rhino (RhinoCommon): the small geometry the plug-in calls, computed in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
    [Serializable]
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Point3d Unset => new Point3d(-1.23432101234321e+308, -1.23432101234321e+308, -1.23432101234321e+308);
        public static Point3d Origin => new Point3d(0, 0, 0);

        /// <summary>
        /// Only the top three rows of the matrix are applied, and there is no division by the
        /// fourth row, so a perspective transform gives other points here than in Rhino, which
        /// divides by the homogeneous w.
        /// </summary>
        public void Transform(Transform xform)
        {
            var m = xform.M;
            double x = m[0, 0] * X + m[0, 1] * Y + m[0, 2] * Z + m[0, 3];
            double y = m[1, 0] * X + m[1, 1] * Y + m[1, 2] * Z + m[1, 3];
            double z = m[2, 0] * X + m[2, 1] * Y + m[2, 2] * Z + m[2, 3];
            X = x; Y = y; Z = z;
        }

        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(Point3d a, double t) => new Point3d(a.X * t, a.Y * t, a.Z * t);
        public static Point3d operator /(Point3d a, double t) => new Point3d(a.X / t, a.Y / t, a.Z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point3d p && p == this;
        public override int GetHashCode() => X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        public override string ToString() => FormattableString.Invariant($"{X:0.###},{Y:0.###},{Z:0.###}");
    }

    [Serializable]
    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        public bool Unitize()
        {
            double l = Length;
            if (l == 0) return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }

        /// <summary>1 when parallel, -1 when anti-parallel, 0 otherwise.</summary>
        public int IsParallelTo(Vector3d other)
        {
            // A cosine within 1e-9 of 1 or -1 is an angle of about 0.003 degrees. Rhino's
            // IsParallelTo without a tolerance allows its default angle tolerance of one degree,
            // so vectors a hundredth of a degree apart give 1 there and 0 here.
            double l = Length * other.Length;
            if (l == 0) return 0;
            double cos = (X * other.X + Y * other.Y + Z * other.Z) / l;
            return cos >= 1 - 1e-9 ? 1 : cos <= -1 + 1e-9 ? -1 : 0;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
            new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        public static Vector3d operator *(Vector3d v, double t) => new Vector3d(v.X * t, v.Y * t, v.Z * t);
        public static Vector3d operator *(double t, Vector3d v) => v * t;
        public static Vector3d operator -(Vector3d v) => v * -1;
        public override string ToString() => FormattableString.Invariant($"{X:0.###},{Y:0.###},{Z:0.###}");
    }

    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Plane
    {
        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            xDirection.Unitize();
            var z = Vector3d.CrossProduct(xDirection, yDirection);
            z.Unitize();
            Origin = origin;
            XAxis = xDirection;
            YAxis = Vector3d.CrossProduct(z, xDirection);
            ZAxis = z;
        }

        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }
        public Vector3d Normal => ZAxis;

        public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
        {
            var d = ptSample - Origin;
            ptPlane = new Point3d(Dot(d, XAxis), Dot(d, YAxis), Dot(d, ZAxis));
            return true;
        }

        static double Dot(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    }

    public struct Transform
    {
        internal double[,] M;

        /// <summary>Maps the first plane's coordinates onto the second's.</summary>
        public static Transform PlaneToPlane(Plane plane0, Plane plane1)
        {
            var rows = new double[4, 4];
            var a = new[] { plane0.XAxis, plane0.YAxis, plane0.ZAxis };
            var b = new[] { plane1.XAxis, plane1.YAxis, plane1.ZAxis };
            for (int r = 0; r < 3; r++)
                for (int c = 0; c < 3; c++)
                    for (int k = 0; k < 3; k++)
                        rows[r, c] += Component(b[k], r) * Component(a[k], c);
            var o = plane0.Origin;
            for (int r = 0; r < 3; r++)
                rows[r, 3] = Component(plane1.Origin - Point3d.Origin, r) - (rows[r, 0] * o.X + rows[r, 1] * o.Y + rows[r, 2] * o.Z);
            rows[3, 3] = 1;
            return new Transform { M = rows };
        }

        static double Component(Vector3d v, int i) => i == 0 ? v.X : i == 1 ? v.Y : v.Z;
    }

    public struct BoundingBox
    {
        public BoundingBox(IEnumerable<Point3d> points)
        {
            var p = points.ToList();
            // An empty point sequence makes Min throw InvalidOperationException here, where Rhino
            // returns an invalid, empty box.
            Min = new Point3d(p.Min(q => q.X), p.Min(q => q.Y), p.Min(q => q.Z));
            Max = new Point3d(p.Max(q => q.X), p.Max(q => q.Y), p.Max(q => q.Z));
        }

        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        /// <summary>Corners 0 to 3 at the bottom, 4 to 7 at the top, counterclockwise; 0 and 6 are opposite.</summary>
        public Point3d[] GetCorners() => new[]
        {
            new Point3d(Min.X, Min.Y, Min.Z), new Point3d(Max.X, Min.Y, Min.Z), new Point3d(Max.X, Max.Y, Min.Z), new Point3d(Min.X, Max.Y, Min.Z),
            new Point3d(Min.X, Min.Y, Max.Z), new Point3d(Max.X, Min.Y, Max.Z), new Point3d(Max.X, Max.Y, Max.Z), new Point3d(Min.X, Max.Y, Max.Z),
        };
    }

    public abstract class GeometryBase
    {
        /// <summary>Stand-in only: set by every change, so CommitChanges knows to replace the object.</summary>
        internal bool Changed { get; set; }

        /// <summary>
        /// Geometry with no points, such as a bare Curve or a DetailView, yields nothing here, so
        /// GetBoundingBox on it throws through the BoundingBox constructor, where Rhino measures
        /// the real object.
        /// </summary>
        internal virtual IEnumerable<Point3d> Points => Enumerable.Empty<Point3d>();

        /// <summary>The box of the geometry in the plane's coordinates.</summary>
        public BoundingBox GetBoundingBox(Plane plane) => new BoundingBox(Points.Select(p =>
        {
            plane.RemapToPlaneSpace(p, out var local);
            return local;
        }));
    }

    public abstract class Curve : GeometryBase { }

    public class NurbsCurve : Curve
    {
        readonly Point3d[] _points;
        internal NurbsCurve(Point3d[] points) { _points = points; }
        internal override IEnumerable<Point3d> Points => _points;
    }

    public struct Rectangle3d
    {
        readonly Point3d[] _corners;

        public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
        {
            plane.RemapToPlaneSpace(cornerA, out var a);
            plane.RemapToPlaneSpace(cornerB, out var b);
            _corners = new[] { plane.PointAt(a.X, a.Y), plane.PointAt(b.X, a.Y), plane.PointAt(b.X, b.Y), plane.PointAt(a.X, b.Y), plane.PointAt(a.X, a.Y) };
        }

        public NurbsCurve ToNurbsCurve() => new NurbsCurve(_corners);
    }

    /// <summary>A clipping plane: its plane, its extents from the origin, depth, and the viewports it clips.</summary>
    public class ClippingPlaneSurface : GeometryBase
    {
        readonly List<Guid> _viewportIds = new List<Guid>();
        double _depth;
        bool _depthEnabled;

        public ClippingPlaneSurface(Plane plane, double width, double height) { Plane = plane; Width = width; Height = height; }

        public Plane Plane { get; }
        internal double Width { get; }
        internal double Height { get; }
        public double PlaneDepth { get => _depth; set { _depth = value; Changed = true; } }
        public bool PlaneDepthEnabled { get => _depthEnabled; set { _depthEnabled = value; Changed = true; } }

        public Guid[] ViewportIds() => _viewportIds.ToArray();

        public bool AddClipViewportId(Guid viewportId)
        {
            if (_viewportIds.Contains(viewportId)) return false;
            _viewportIds.Add(viewportId);
            Changed = true;
            return true;
        }

        public bool RemoveClipViewportId(Guid viewportId)
        {
            Changed = true;
            return _viewportIds.Remove(viewportId);
        }

        internal override IEnumerable<Point3d> Points => new[] { Plane.PointAt(0, 0), Plane.PointAt(Width, 0), Plane.PointAt(Width, Height), Plane.PointAt(0, Height) };
    }

    /// <summary>A layout detail: its page-to-model scale and projection lock.</summary>
    public class DetailView : GeometryBase
    {
        bool _locked;

        public bool IsProjectionLocked { get => _locked; set { _locked = value; Changed = true; } }
        public double PageToModelRatio { get; private set; } = 1;

        public bool SetScale(double modelLength, UnitSystem modelUnits, double pageLength, UnitSystem pageUnits)
        {
            if (modelLength <= 0 || pageLength <= 0) return false;
            PageToModelRatio = pageLength * Millimeters(pageUnits) / (modelLength * Millimeters(modelUnits));
            Changed = true;
            return true;
        }

        static double Millimeters(UnitSystem units) =>
            units == UnitSystem.Inches ? 25.4 : units == UnitSystem.Feet ? 304.8 : units == UnitSystem.Centimeters ? 10 : units == UnitSystem.Meters ? 1000 : 1;
    }
}
