// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the geometric curves Curve3d, Line3d, LineSegment3d and PointOnCurve3d.
using System;

namespace Valrolio.Quavirel.Geometry
{
    /// <summary>
    /// Base of the geometric entities; disposable so that they can sit in <c>using</c>.
    /// </summary>
    public abstract class Entity3d : Valrolio.Quavirel.Runtime.DisposableWrapper
    {
    }

    /// <summary>
    /// A geometric curve.
    /// </summary>
    public abstract class Curve3d : Entity3d
    {
        /// <summary>The point of this curve closest to <paramref name="p"/>.</summary>
        public abstract PointOnCurve3d GetClosestPointTo(Point3d p);
    }

    /// <summary>
    /// A point found on a curve.
    /// </summary>
    public class PointOnCurve3d : Entity3d
    {
        private readonly Point3d _point;

        internal PointOnCurve3d(Point3d point)
        {
            _point = point;
        }

        public Point3d Point
        {
            get { return _point; }
        }
    }

    /// <summary>
    /// A straight curve through a point with a direction: an unbounded line or a segment.
    /// The parameter runs along <see cref="Direction"/>; a segment spans [0, 1] from start to end.
    /// </summary>
    public abstract class LinearEntity3d : Curve3d
    {
        private readonly Point3d _origin;
        private readonly Vector3d _vector;

        internal LinearEntity3d(Point3d origin, Vector3d vector)
        {
            _origin = origin;
            _vector = vector;
        }

        /// <summary>The unit direction of this line.</summary>
        public Vector3d Direction
        {
            get { return _vector.GetNormal(); }
        }

        internal Point3d PointOnLine
        {
            get { return _origin; }
        }

        internal Vector3d Vector
        {
            get { return _vector; }
        }

        /// <summary>True for a segment: parameters are limited to [0, 1].</summary>
        internal abstract bool IsBounded { get; }

        private double Clamp(double t)
        {
            if (!IsBounded) return t;
            return Math.Max(0.0, Math.Min(1.0, t));
        }

        private Point3d PointAt(double t)
        {
            return _origin + _vector * t;
        }

        private double ParameterOf(Point3d p)
        {
            double len2 = _vector.DotProduct(_vector);
            if (len2 <= 0.0) return 0.0;
            return (p - _origin).DotProduct(_vector) / len2;
        }

        public override PointOnCurve3d GetClosestPointTo(Point3d p)
        {
            return new PointOnCurve3d(PointAt(Clamp(ParameterOf(p))));
        }

        /// <summary>True if <paramref name="p"/> lies on this line (or segment) within <see cref="Tolerance.Global"/>.</summary>
        public bool IsOn(Point3d p)
        {
            return GetClosestPointTo(p).Point.IsEqualTo(p);
        }

        public bool IsParallelTo(LinearEntity3d other)
        {
            return _vector.IsParallelTo(other._vector);
        }

        public bool IsPerpendicularTo(LinearEntity3d other)
        {
            return _vector.IsPerpendicularTo(other._vector);
        }

        /// <summary>
        /// The point where this line (or segment) meets <paramref name="other"/>, or null if they
        /// do not meet, or are parallel.
        /// </summary>
        public Point3d[] IntersectWith(LinearEntity3d other)
        {
            Vector3d u = _vector;
            Vector3d v = other._vector;
            if (u.IsZeroLength() || v.IsZeroLength() || u.IsParallelTo(v)) return null;

            // Closest points of the two unbounded lines.
            Vector3d w = _origin - other._origin;
            double a = u.DotProduct(u), b = u.DotProduct(v), c = v.DotProduct(v);
            double d = u.DotProduct(w), e = v.DotProduct(w);
            double denom = a * c - b * b;
            if (denom == 0.0) return null;
            double s = (b * e - c * d) / denom;
            double t = (a * e - b * d) / denom;
            Point3d p = PointAt(s);
            Point3d q = other.PointAt(t);
            if (!p.IsEqualTo(q)) return null;

            // A segment must hold the point itself (within tolerance at its ends).
            if (IsBounded && !IsOn(p)) return null;
            if (other.IsBounded && !other.IsOn(p)) return null;
            return new Point3d[] { p };
        }
    }

    /// <summary>
    /// An unbounded straight line.
    /// </summary>
    public class Line3d : LinearEntity3d
    {
        public Line3d(Point3d p1, Point3d p2)
            : base(p1, p2 - p1)
        {
        }

        public Line3d(Point3d point, Vector3d vector)
            : base(point, vector)
        {
        }

        internal override bool IsBounded
        {
            get { return false; }
        }
    }

    /// <summary>
    /// A straight segment from a start point to an end point.
    /// </summary>
    public class LineSegment3d : LinearEntity3d
    {
        private readonly Point3d _start;
        private readonly Point3d _end;

        public LineSegment3d(Point3d start, Point3d end)
            : base(start, end - start)
        {
            _start = start;
            _end = end;
        }

        internal override bool IsBounded
        {
            get { return true; }
        }

        public Point3d StartPoint
        {
            get { return _start; }
        }

        public Point3d EndPoint
        {
            get { return _end; }
        }

        public Point3d MidPoint
        {
            get { return new Point3d((_start.X + _end.X) / 2.0, (_start.Y + _end.Y) / 2.0, (_start.Z + _end.Z) / 2.0); }
        }

        public double Length
        {
            get { return _start.DistanceTo(_end); }
        }
    }
}
