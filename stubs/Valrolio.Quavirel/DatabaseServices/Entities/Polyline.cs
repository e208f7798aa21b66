// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Polyline, a light-weight polyline of straight and bulged
// (arc) segments in a plane, with explode into lines and arcs and offset curves.
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.Geometry;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>
    /// A polyline: vertices in the plane of its normal (at its elevation), each with the bulge of the segment that
    /// starts there (tan of a quarter of the arc's angle, positive counter-clockwise) and start/end widths.
    /// Its parameter is the vertex index plus the fraction of the segment.
    /// </summary>
    public class Polyline : Curve
    {
        /// <summary>One vertex and the segment that starts at it.</summary>
        private sealed class Vertex
        {
            public double X;
            public double Y;
            public double Bulge;
            public double StartWidth;
            public double EndWidth;
        }

        private List<Vertex> _vertices = new List<Vertex>();
        private bool _closed;
        private double _elevation;
        private Vector3d _normal = Vector3d.ZAxis;

        public Polyline() { }

        public Polyline(int vertices)
        {
            _vertices = new List<Vertex>(Math.Max(0, vertices));
        }

        public bool Closed
        {
            get { return _closed; }
            set
            {
                AssertWriteEnabled();
                _closed = value;
            }
        }

        public double Elevation
        {
            get { return _elevation; }
            set
            {
                AssertWriteEnabled();
                _elevation = value;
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

        public int NumberOfVertices => _vertices.Count;

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            AssertWriteEnabled();
            if (index < 0 || index > _vertices.Count)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "vertex index " + index);
            _vertices.Insert(index, new Vertex { X = pt.X, Y = pt.Y, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }

        public void RemoveVertexAt(int index)
        {
            AssertWriteEnabled();
            CheckIndex(index);
            _vertices.RemoveAt(index);
        }

        public Point2d GetPoint2dAt(int index)
        {
            CheckIndex(index);
            return new Point2d(_vertices[index].X, _vertices[index].Y);
        }

        public Point3d GetPoint3dAt(int index)
        {
            CheckIndex(index);
            return World(_vertices[index]);
        }

        public void SetPointAt(int index, Point2d pt)
        {
            AssertWriteEnabled();
            CheckIndex(index);
            _vertices[index].X = pt.X;
            _vertices[index].Y = pt.Y;
        }

        /// <summary>The straight segment that starts at a vertex (the chord of a bulged one).</summary>
        public LineSegment3d GetLineSegmentAt(int index)
        {
            CheckIndex(index);
            int next = NextIndex(index);
            if (next < 0)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "no segment at vertex " + index);
            return new LineSegment3d(World(_vertices[index]), World(_vertices[next]));
        }

        public double Length
        {
            get
            {
                double len = 0;
                foreach (var p in Pieces())
                    len += p.Length;
                return len;
            }
        }

        public override Point3d StartPoint
        {
            get { return _vertices.Count == 0 ? Point3d.Origin : World(_vertices[0]); }
            set
            {
                AssertWriteEnabled();
                if (_vertices.Count == 0)
                    return;
                SetWorld(_vertices[0], value);
            }
        }

        public override Point3d EndPoint
        {
            get
            {
                if (_vertices.Count == 0)
                    return Point3d.Origin;
                return _closed ? World(_vertices[0]) : World(_vertices[_vertices.Count - 1]);
            }
            set
            {
                AssertWriteEnabled();
                if (_vertices.Count == 0)
                    return;
                SetWorld(_closed ? _vertices[0] : _vertices[_vertices.Count - 1], value);
            }
        }

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= _vertices.Count)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "vertex index " + index);
        }

        private int NextIndex(int index)
        {
            if (index + 1 < _vertices.Count)
                return index + 1;
            return _closed && _vertices.Count > 1 ? 0 : -1;
        }

        private Point3d World(Vertex v) => Geo.ToWorld(_normal, v.X, v.Y, _elevation);

        private void SetWorld(Vertex v, Point3d p)
        {
            double x, y, z;
            Geo.ToPlane(_normal, p, out x, out y, out z);
            v.X = x;
            v.Y = y;
        }

        private int SegmentCount => _vertices.Count < 2 ? 0 : (_closed ? _vertices.Count : _vertices.Count - 1);

        private Piece SegmentPiece(int i)
        {
            var a = _vertices[i];
            var b = _vertices[(i + 1) % _vertices.Count];
            return Geo.BulgePiece(World(a), World(b), a.Bulge, _normal);
        }

        internal override IEnumerable<Piece> Pieces()
        {
            if (_vertices.Count == 1)
            {
                var p = World(_vertices[0]);
                yield return new SegPiece(p, p);
                yield break;
            }
            for (int i = 0; i < SegmentCount; i++)
                yield return SegmentPiece(i);
        }

        internal override List<Piece> IntersectionPieces(bool extend)
        {
            var list = new List<Piece>(Pieces());
            if (extend && !_closed && list.Count > 0)
            {
                // An open polyline is extended at its two ends only.
                if (list.Count == 1)
                    list[0] = list[0].Extended(true, true);
                else
                {
                    list[0] = list[0].Extended(true, false);
                    list[list.Count - 1] = list[list.Count - 1].Extended(false, true);
                }
            }
            return list;
        }

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            var points = new List<Point3d>();
            foreach (var v in _vertices)
                points.Add(transform.Apply(World(v)));
            Vector3d newNormal = Geo.TransformNormal(transform, _normal);
            bool mirrored = Geo.Mirrors(transform, _normal, newNormal);
            double scale = Geo.PlaneScale(transform, _normal);
            _normal = newNormal;
            for (int i = 0; i < _vertices.Count; i++)
            {
                double x, y, z;
                Geo.ToPlane(_normal, points[i], out x, out y, out z);
                var v = _vertices[i];
                v.X = x;
                v.Y = y;
                if (i == 0)
                    _elevation = z;
                if (mirrored)
                    v.Bulge = -v.Bulge;
                v.StartWidth *= scale;
                v.EndWidth *= scale;
            }
        }

        /// <summary>The segments as lines and arcs with the polyline's layer, colour and linetype.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            for (int i = 0; i < SegmentCount; i++)
            {
                var piece = SegmentPiece(i);
                Entity part;
                var arc = piece as ArcPiece;
                if (arc != null)
                {
                    var a = new Arc();
                    a.Center = arc.Center;
                    a.Radius = arc.Radius;
                    a.StartAngle = arc.Start;
                    a.EndAngle = arc.Start + arc.Sweep;
                    part = a;
                }
                else
                {
                    var seg = (SegPiece)piece;
                    part = new Line(seg.A, seg.B);
                }
                CopyPropertiesTo(part);
                entitySet.Add(part);
            }
        }

        /// <summary>
        /// The polyline moved sideways by a distance (positive to the left of its direction, in its plane): straight
        /// segments are moved and joined at their new corners, bulged ones keep their centre with a changed radius.
        /// </summary>
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var result = new DBObjectCollection();
            int n = _vertices.Count;
            int segs = SegmentCount;
            if (segs == 0)
                return result;
            // Offset lines of each segment in plane coordinates: a point and a direction.
            var px = new double[segs];
            var py = new double[segs];
            var dx = new double[segs];
            var dy = new double[segs];
            var ex = new double[segs];
            var ey = new double[segs];
            for (int i = 0; i < segs; i++)
            {
                var a = _vertices[i];
                var b = _vertices[(i + 1) % n];
                double sx = b.X - a.X, sy = b.Y - a.Y;
                double len = Math.Sqrt(sx * sx + sy * sy);
                if (len == 0)
                {
                    px[i] = a.X; py[i] = a.Y; ex[i] = b.X; ey[i] = b.Y; dx[i] = 1; dy[i] = 0;
                    continue;
                }
                double ux = sx / len, uy = sy / len;
                if (Math.Abs(a.Bulge) < 1e-12)
                {
                    // Left normal (-uy, ux).
                    px[i] = a.X - uy * offsetDist; py[i] = a.Y + ux * offsetDist;
                    ex[i] = b.X - uy * offsetDist; ey[i] = b.Y + ux * offsetDist;
                    dx[i] = ux; dy[i] = uy;
                }
                else
                {
                    // Arc: the ends move along their radius; a counter-clockwise arc has its centre on the left.
                    double theta = 4 * Math.Atan(a.Bulge);
                    double r = len / (2 * Math.Sin(Math.Abs(theta) / 2));
                    double h = r * Math.Cos(theta / 2);
                    double mx = (a.X + b.X) / 2, my = (a.Y + b.Y) / 2;
                    double sgn = a.Bulge > 0 ? 1 : -1;
                    double cx = mx - uy * h * sgn, cy = my + ux * h * sgn;
                    double newR = a.Bulge > 0 ? r - offsetDist : r + offsetDist;
                    if (newR <= 0)
                        return result;
                    double f = newR / r;
                    px[i] = cx + (a.X - cx) * f; py[i] = cy + (a.Y - cy) * f;
                    ex[i] = cx + (b.X - cx) * f; ey[i] = cy + (b.Y - cy) * f;
                    dx[i] = double.NaN; dy[i] = double.NaN;
                }
            }
            var copy = (Polyline)Clone();
            copy._vertices = new List<Vertex>();
            int count = _closed ? segs : segs + 1;
            for (int k = 0; k < count; k++)
            {
                double x, y;
                int prev = k - 1;
                int next = k;
                if (_closed && prev < 0) prev = segs - 1;
                if (!_closed && k == segs) next = -1;
                if (prev < 0)
                {
                    x = px[next]; y = py[next];
                }
                else if (next < 0)
                {
                    x = ex[prev]; y = ey[prev];
                }
                else if (double.IsNaN(dx[prev]) || double.IsNaN(dx[next]))
                {
                    x = double.IsNaN(dx[next]) ? px[next] : ex[prev];
                    y = double.IsNaN(dx[next]) ? py[next] : ey[prev];
                }
                else
                {
                    // Corner: where the two moved lines meet (the end of the first when they are parallel).
                    double den = dx[prev] * dy[next] - dy[prev] * dx[next];
                    if (Math.Abs(den) < 1e-12)
                    {
                        x = px[next]; y = py[next];
                    }
                    else
                    {
                        double wx = px[next] - px[prev], wy = py[next] - py[prev];
                        double t = (wx * dy[next] - wy * dx[next]) / den;
                        x = px[prev] + dx[prev] * t;
                        y = py[prev] + dy[prev] * t;
                    }
                }
                var src = _vertices[k % n];
                copy._vertices.Add(new Vertex { X = x, Y = y, Bulge = src.Bulge, StartWidth = src.StartWidth, EndWidth = src.EndWidth });
            }
            result.Add(copy);
            return result;
        }
    }
}
