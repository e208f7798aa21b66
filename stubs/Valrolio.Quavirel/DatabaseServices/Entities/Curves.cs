// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): curves of a drawing database: Curve, Line, Circle, Arc, Xline
// and Ray, with their geometry (parameters, closest points, offsets, transforms).
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.Geometry;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>Base of the entities that are curves.</summary>
    public abstract class Curve : Entity
    {
        protected Curve() { }

        public virtual Point3d StartPoint
        {
            get { return PieceList()[0].At(0); }
            set { throw new Runtime.Exception(Runtime.ErrorStatus.NotImplementedYet); }
        }

        public virtual Point3d EndPoint
        {
            get
            {
                var list = PieceList();
                return list[list.Count - 1].At(1);
            }
            set { throw new Runtime.Exception(Runtime.ErrorStatus.NotImplementedYet); }
        }

        internal List<Piece> PieceList()
        {
            var list = new List<Piece>(Pieces());
            if (list.Count == 0)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "curve without geometry");
            return list;
        }

        /// <summary>The point of the curve nearest to a given point; with extend, a line or arc is taken without its ends.</summary>
        public virtual Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            var list = extend ? IntersectionPieces(true) : PieceList();
            return Geo.Closest(list, givenPoint);
        }

        /// <summary>Parameter of a point on the curve: for a polyline the vertex index plus the fraction of the segment.</summary>
        public virtual double GetParameterAtPoint(Point3d point)
        {
            var list = PieceList();
            int best = 0;
            double bestD = double.MaxValue;
            for (int i = 0; i < list.Count; i++)
            {
                double d = list[i].ClosestPoint(point).DistanceTo(point);
                // In this stub, a point that is off the curve still gets a parameter: the one of
                // its nearest piece, clamped to that piece's ends. The host API throws instead for
                // a point that is not on the curve.
                if (d < bestD - 1e-12)
                {
                    bestD = d;
                    best = i;
                }
            }
            double t = Math.Max(0, Math.Min(1, list[best].ParamOf(point)));
            return best + t;
        }

        /// <summary>The point at a parameter (see <see cref="GetParameterAtPoint"/>).</summary>
        public virtual Point3d GetPointAtParameter(double value)
        {
            var list = PieceList();
            // In this stub, a parameter below zero or past the last piece is clamped onto the
            // first or last piece. The host API rejects an out-of-range parameter with an
            // exception.
            int i = (int)Math.Floor(value);
            if (i >= list.Count) i = list.Count - 1;
            if (i < 0) i = 0;
            return list[i].At(value - i);
        }

        /// <summary>Curves at a distance from this one (new objects outside the database).</summary>
        public virtual DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            throw new Runtime.Exception(Runtime.ErrorStatus.NotImplementedYet, GetType().Name + " offset");
        }
    }

    /// <summary>A straight line between two points. Its parameter is the distance from the start point.</summary>
    public class Line : Curve
    {
        private Point3d _start;
        private Point3d _end;
        private Vector3d _normal = Vector3d.ZAxis;

        public Line() { }

        public Line(Point3d pointer1, Point3d pointer2)
        {
            _start = pointer1;
            _end = pointer2;
        }

        public override Point3d StartPoint
        {
            get { return _start; }
            set
            {
                AssertWriteEnabled();
                _start = value;
            }
        }

        public override Point3d EndPoint
        {
            get { return _end; }
            set
            {
                AssertWriteEnabled();
                _end = value;
            }
        }

        public double Length => _start.DistanceTo(_end);

        internal override IEnumerable<Piece> Pieces()
        {
            yield return new SegPiece(_start, _end);
        }

        internal override List<Piece> IntersectionPieces(bool extend) =>
            new List<Piece> { new SegPiece(_start, _end, extend, extend) };

        /// <summary>
        /// In this stub, a point off the line gets the parameter of its projection. The host API
        /// throws when the point is not on the line.
        /// </summary>
        public override double GetParameterAtPoint(Point3d point)
        {
            var seg = new SegPiece(_start, _end);
            return seg.ParamOf(point) * Length;
        }

        public override Point3d GetPointAtParameter(double value)
        {
            double len = Length;
            if (len == 0) return _start;
            return new SegPiece(_start, _end).At(value / len);
        }

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            _start = transform.Apply(_start);
            _end = transform.Apply(_end);
            _normal = Geo.TransformNormal(transform, _normal);
        }

        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var dir = _end - _start;
            var side = Geo.Cross(dir, _normal).GetNormal() * offsetDist;
            var copy = (Line)Clone();
            copy._start = _start + side;
            copy._end = _end + side;
            var result = new DBObjectCollection();
            result.Add(copy);
            return result;
        }
    }

    /// <summary>A full circle. Its parameter is the angle from the plane's X axis.</summary>
    public class Circle : Curve
    {
        private Point3d _center;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _radius;

        public Circle() { }

        public Circle(Point3d center, Vector3d normal, double radius)
        {
            _center = center;
            _normal = normal.IsZeroLength() ? Vector3d.ZAxis : normal.GetNormal();
            _radius = radius;
        }

        public Point3d Center
        {
            get { return _center; }
            set
            {
                AssertWriteEnabled();
                _center = value;
            }
        }

        public Vector3d Normal
        {
            get { return _normal; }
            set
            {
                AssertWriteEnabled();
                _normal = value.IsZeroLength() ? Vector3d.ZAxis : value.GetNormal();
            }
        }

        public double Radius
        {
            get { return _radius; }
            set
            {
                AssertWriteEnabled();
                _radius = value;
            }
        }

        internal override IEnumerable<Piece> Pieces()
        {
            yield return new ArcPiece(_center, _radius, 0, Geo.TwoPi);
        }

        public override Point3d StartPoint => _center + Geo.DirInPlane(_normal, 0) * _radius;

        public override Point3d EndPoint => StartPoint;

        /// <summary>
        /// In this stub, any point gets the angle of its direction from the center, with no check
        /// that it lies on the circle. The host API throws for a point off the curve.
        /// </summary>
        public override double GetParameterAtPoint(Point3d point) => Geo.AngleInPlane(_normal, point - _center);

        public override Point3d GetPointAtParameter(double value) => _center + Geo.DirInPlane(_normal, value) * _radius;

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            _radius *= Geo.PlaneScale(transform, _normal);
            _center = transform.Apply(_center);
            _normal = Geo.TransformNormal(transform, _normal);
        }

        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var result = new DBObjectCollection();
            if (_radius + offsetDist <= 0)
                return result;
            var copy = (Circle)Clone();
            copy._radius = _radius + offsetDist;
            result.Add(copy);
            return result;
        }
    }

    /// <summary>A circular arc, counter-clockwise from the start angle to the end angle (radians, in its plane).</summary>
    public class Arc : Curve
    {
        private Point3d _center;
        private Vector3d _normal = Vector3d.ZAxis;
        private double _radius;
        private double _startAngle;
        private double _endAngle;

        public Arc() { }

        public Point3d Center
        {
            get { return _center; }
            set
            {
                AssertWriteEnabled();
                _center = value;
            }
        }

        public Vector3d Normal
        {
            get { return _normal; }
            set
            {
                AssertWriteEnabled();
                _normal = value.IsZeroLength() ? Vector3d.ZAxis : value.GetNormal();
            }
        }

        public double Radius
        {
            get { return _radius; }
            set
            {
                AssertWriteEnabled();
                _radius = value;
            }
        }

        public double StartAngle
        {
            get { return _startAngle; }
            set
            {
                AssertWriteEnabled();
                _startAngle = Geo.Norm(value);
            }
        }

        public double EndAngle
        {
            get { return _endAngle; }
            set
            {
                AssertWriteEnabled();
                _endAngle = Geo.Norm(value);
            }
        }

        private double Sweep
        {
            get
            {
                double s = Geo.Norm(_endAngle - _startAngle);
                return s == 0 ? Geo.TwoPi : s;
            }
        }

        private Point3d PointAt(double angle) => _center + Geo.DirInPlane(_normal, angle) * _radius;

        internal override IEnumerable<Piece> Pieces()
        {
            Point3d s = PointAt(_startAngle), m = PointAt(_startAngle + Sweep / 2), e = PointAt(_startAngle + Sweep);
            yield return (Piece)Geo.ArcThrough(s, m, e) ?? new SegPiece(s, e);
        }

        internal override List<Piece> IntersectionPieces(bool extend)
        {
            var list = new List<Piece>(Pieces());
            if (extend)
                list[0] = list[0].Extended(true, true);
            return list;
        }

        public override Point3d StartPoint => PointAt(_startAngle);

        public override Point3d EndPoint => PointAt(_endAngle);

        /// <summary>
        /// In this stub, as with the circle, any point gets the angle of its direction from the
        /// center, whether or not it lies on the arc. The host API throws for a point that is not
        /// on the arc.
        /// </summary>
        public override double GetParameterAtPoint(Point3d point) => Geo.AngleInPlane(_normal, point - _center);

        public override Point3d GetPointAtParameter(double value) => PointAt(value);

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            Point3d s = transform.Apply(StartPoint), e = transform.Apply(EndPoint);
            Vector3d newNormal = Geo.TransformNormal(transform, _normal);
            bool mirrored = Geo.Mirrors(transform, _normal, newNormal);
            _radius *= Geo.PlaneScale(transform, _normal);
            _center = transform.Apply(_center);
            _normal = newNormal;
            double a0 = Geo.AngleInPlane(_normal, s - _center), a1 = Geo.AngleInPlane(_normal, e - _center);
            // A mirrored arc runs the other way round: its ends swap.
            _startAngle = mirrored ? a1 : a0;
            _endAngle = mirrored ? a0 : a1;
        }

        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var result = new DBObjectCollection();
            if (_radius + offsetDist <= 0)
                return result;
            var copy = (Arc)Clone();
            copy._radius = _radius + offsetDist;
            result.Add(copy);
            return result;
        }
    }

    /// <summary>A construction line without ends through a base point and a second point.</summary>
    public class Xline : Curve
    {
        private Point3d _basePoint;
        private Vector3d _unitDir = Vector3d.XAxis;

        public Xline() { }

        public Point3d BasePoint
        {
            get { return _basePoint; }
            set
            {
                AssertWriteEnabled();
                _basePoint = value;
            }
        }

        public Point3d SecondPoint
        {
            get { return _basePoint + _unitDir; }
            set
            {
                AssertWriteEnabled();
                var d = value - _basePoint;
                if (!d.IsZeroLength())
                    _unitDir = d.GetNormal();
            }
        }

        internal override IEnumerable<Piece> Pieces()
        {
            yield return new SegPiece(_basePoint, _basePoint + _unitDir, true, true);
        }

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            var second = transform.Apply(SecondPoint);
            _basePoint = transform.Apply(_basePoint);
            var d = second - _basePoint;
            if (!d.IsZeroLength())
                _unitDir = d.GetNormal();
        }
    }

    /// <summary>A half line from a base point in a direction.</summary>
    public class Ray : Curve
    {
        private Point3d _basePoint;
        private Vector3d _unitDir = Vector3d.XAxis;

        public Ray() { }

        public Point3d BasePoint
        {
            get { return _basePoint; }
            set
            {
                AssertWriteEnabled();
                _basePoint = value;
            }
        }

        public Vector3d UnitDir
        {
            get { return _unitDir; }
            set
            {
                AssertWriteEnabled();
                if (!value.IsZeroLength())
                    _unitDir = value.GetNormal();
            }
        }

        internal override IEnumerable<Piece> Pieces()
        {
            yield return new SegPiece(_basePoint, _basePoint + _unitDir, false, true);
        }

        internal override List<Piece> IntersectionPieces(bool extend) =>
            new List<Piece> { new SegPiece(_basePoint, _basePoint + _unitDir, extend, true) };

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            var second = transform.Apply(_basePoint + _unitDir);
            _basePoint = transform.Apply(_basePoint);
            var d = second - _basePoint;
            if (!d.IsZeroLength())
                _unitDir = d.GetNormal();
        }
    }
}
