// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the plain pieces (segments and arcs) that entity geometry is
// made of, with the math the entities share: extents, intersections, closest points and transforms.
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.Geometry;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>A piece of an entity's outline in world coordinates. Arcs and circles lie in planes parallel to XY.</summary>
    internal abstract class Piece
    {
        public abstract void AddToExtents(ref Extents3d ext);
        public abstract Point3d ClosestPoint(Point3d p);
        public abstract Piece Transformed(Matrix3d m);
        public abstract double Length { get; }
        /// <summary>Point at a local parameter in [0, 1].</summary>
        public abstract Point3d At(double t);
        /// <summary>Local parameter in [0, 1] of a point on (or near) the piece.</summary>
        public abstract double ParamOf(Point3d p);
        /// <summary>The same piece, extended (lines become infinite, arcs full circles).</summary>
        public abstract Piece Extended(bool atStart, bool atEnd);
    }

    /// <summary>A straight piece from A to B; either end may run on without limit (rays, construction lines, extension).</summary>
    internal sealed class SegPiece : Piece
    {
        public Point3d A, B;
        public bool OpenStart, OpenEnd;

        public SegPiece(Point3d a, Point3d b, bool openStart = false, bool openEnd = false)
        {
            A = a; B = b; OpenStart = openStart; OpenEnd = openEnd;
        }

        public override double Length => A.DistanceTo(B);

        public override void AddToExtents(ref Extents3d ext)
        {
            ext.AddPoint(A);
            ext.AddPoint(B);
        }

        public override Point3d At(double t) => new Point3d(A.X + (B.X - A.X) * t, A.Y + (B.Y - A.Y) * t, A.Z + (B.Z - A.Z) * t);

        public override double ParamOf(Point3d p)
        {
            Vector3d d = B - A;
            double len2 = d.DotProduct(d);
            if (len2 <= 0) return 0;
            return (p - A).DotProduct(d) / len2;
        }

        public double ClampParam(double t)
        {
            if (!OpenStart && t < 0) t = 0;
            if (!OpenEnd && t > 1) t = 1;
            return t;
        }

        public override Point3d ClosestPoint(Point3d p) => At(ClampParam(ParamOf(p)));

        public override Piece Transformed(Matrix3d m) => new SegPiece(m.Apply(A), m.Apply(B), OpenStart, OpenEnd);

        public override Piece Extended(bool atStart, bool atEnd) => new SegPiece(A, B, OpenStart || atStart, OpenEnd || atEnd);
    }

    /// <summary>An arc counter-clockwise (seen from +Z) from <see cref="Start"/> through <see cref="Sweep"/> radians; a sweep of 2π is a circle.</summary>
    internal sealed class ArcPiece : Piece
    {
        public Point3d Center;
        public double Radius;
        public double Start;
        public double Sweep;

        public ArcPiece(Point3d center, double radius, double start, double sweep)
        {
            Center = center; Radius = radius; Start = Geo.Norm(start); Sweep = Math.Min(sweep, Geo.TwoPi);
        }

        public bool IsFull => Sweep >= Geo.TwoPi - 1e-12;

        public override double Length => Radius * Sweep;

        public Point3d PointAtAngle(double a) => new Point3d(Center.X + Radius * Math.Cos(a), Center.Y + Radius * Math.Sin(a), Center.Z);

        public override Point3d At(double t) => PointAtAngle(Start + Sweep * t);

        public override double ParamOf(Point3d p)
        {
            if (Sweep <= 0) return 0;
            double rel = Geo.Norm(Math.Atan2(p.Y - Center.Y, p.X - Center.X) - Start);
            if (rel > Sweep && !IsFull)
            {
                // Beyond the end: the nearer end decides.
                if (rel - Sweep > (Geo.TwoPi - rel)) rel = rel - Geo.TwoPi;
            }
            return rel / Sweep;
        }

        /// <summary>True when the angle (world, radians) lies on the arc, within a small angular tolerance.</summary>
        public bool Contains(double angle, double tolAngle)
        {
            if (IsFull) return true;
            double rel = Geo.Norm(angle - Start);
            return rel <= Sweep + tolAngle || rel >= Geo.TwoPi - tolAngle;
        }

        public override void AddToExtents(ref Extents3d ext)
        {
            ext.AddPoint(At(0));
            ext.AddPoint(At(1));
            for (int k = 0; k < 4; k++)
            {
                double a = k * Math.PI / 2;
                if (Contains(a, 0))
                    ext.AddPoint(PointAtAngle(a));
            }
        }

        public override Point3d ClosestPoint(Point3d p)
        {
            double a = Math.Atan2(p.Y - Center.Y, p.X - Center.X);
            if ((p.X - Center.X) == 0 && (p.Y - Center.Y) == 0) a = Start;
            if (Contains(a, 0))
                return PointAtAngle(a);
            Point3d s = At(0), e = At(1);
            return p.DistanceTo(s) <= p.DistanceTo(e) ? s : e;
        }

        public override Piece Transformed(Matrix3d m)
        {
            if (IsFull)
            {
                Point3d p0 = m.Apply(PointAtAngle(0)), p1 = m.Apply(PointAtAngle(Math.PI / 2)), p2 = m.Apply(PointAtAngle(Math.PI));
                Point3d c = m.Apply(Center);
                double r = (p0.DistanceTo(c) + p1.DistanceTo(c) + p2.DistanceTo(c)) / 3.0;
                return new ArcPiece(c, r, 0, Geo.TwoPi);
            }
            return Geo.ArcThrough(m.Apply(At(0)), m.Apply(At(0.5)), m.Apply(At(1))) ?? (Piece)new SegPiece(m.Apply(At(0)), m.Apply(At(1)));
        }

        public override Piece Extended(bool atStart, bool atEnd) =>
            (atStart || atEnd) ? new ArcPiece(Center, Radius, Start, Geo.TwoPi) : (Piece)this;
    }

    /// <summary>Shared plane and piece math of the entities.</summary>
    internal static class Geo
    {
        public const double TwoPi = Math.PI * 2;

        public static double Tol => Math.Max(Tolerance.Global.EqualPoint, 1e-10);

        public static double Norm(double a)
        {
            a %= TwoPi;
            if (a < 0) a += TwoPi;
            return a;
        }

        public static Vector3d Cross(Vector3d a, Vector3d b) => a.CrossProduct(b);

        public static Vector3d Sub(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);

        /// <summary>The X and Y axes of the plane with the given normal (the arbitrary-axis rule of drawing files).</summary>
        public static void Axes(Vector3d normal, out Vector3d ax, out Vector3d ay)
        {
            Vector3d n = normal.IsZeroLength() ? Vector3d.ZAxis : normal.GetNormal();
            if (Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64)
                ax = Cross(Vector3d.YAxis, n).GetNormal();
            else
                ax = Cross(Vector3d.ZAxis, n).GetNormal();
            ay = Cross(n, ax).GetNormal();
        }

        /// <summary>From plane coordinates (x, y, elevation) to world.</summary>
        public static Point3d ToWorld(Vector3d normal, double x, double y, double elevation)
        {
            Vector3d ax, ay;
            Axes(normal, out ax, out ay);
            Vector3d n = normal.IsZeroLength() ? Vector3d.ZAxis : normal.GetNormal();
            Vector3d v = ax * x + ay * y + n * elevation;
            return new Point3d(v.X, v.Y, v.Z);
        }

        /// <summary>From world to plane coordinates (x, y, elevation).</summary>
        public static void ToPlane(Vector3d normal, Point3d p, out double x, out double y, out double elevation)
        {
            Vector3d ax, ay;
            Axes(normal, out ax, out ay);
            Vector3d n = normal.IsZeroLength() ? Vector3d.ZAxis : normal.GetNormal();
            Vector3d v = p.GetAsVector();
            x = v.DotProduct(ax);
            y = v.DotProduct(ay);
            elevation = v.DotProduct(n);
        }

        /// <summary>The angle of a world direction in the plane with the given normal.</summary>
        public static double AngleInPlane(Vector3d normal, Vector3d dir)
        {
            Vector3d ax, ay;
            Axes(normal, out ax, out ay);
            return Norm(Math.Atan2(dir.DotProduct(ay), dir.DotProduct(ax)));
        }

        /// <summary>The world direction of an angle in the plane with the given normal.</summary>
        public static Vector3d DirInPlane(Vector3d normal, double angle)
        {
            Vector3d ax, ay;
            Axes(normal, out ax, out ay);
            return ax * Math.Cos(angle) + ay * Math.Sin(angle);
        }

        /// <summary>Transforms a normal the way entities do: the transformed vector, made unit; Z when it vanishes.</summary>
        public static Vector3d TransformNormal(Matrix3d m, Vector3d normal)
        {
            Vector3d n = m.Apply(normal);
            return n.Length < 1e-12 ? Vector3d.ZAxis : n.GetNormal();
        }

        /// <summary>True when the transform turns the plane of the (old) normal over, seen along the new normal.</summary>
        public static bool Mirrors(Matrix3d m, Vector3d normal, Vector3d newNormal)
        {
            Vector3d ax, ay;
            Axes(normal, out ax, out ay);
            return Cross(m.Apply(ax), m.Apply(ay)).DotProduct(newNormal) < 0;
        }

        /// <summary>Uniform scale of a transform in the plane of a normal (length of a transformed unit axis).</summary>
        public static double PlaneScale(Matrix3d m, Vector3d normal)
        {
            Vector3d ax, ay;
            Axes(normal, out ax, out ay);
            return m.Apply(ax).Length;
        }

        /// <summary>The arc through three points (seen from +Z), or null when they lie on a line.</summary>
        public static ArcPiece ArcThrough(Point3d s, Point3d m, Point3d e)
        {
            double ax = s.X, ay = s.Y, bx = m.X, by = m.Y, cx = e.X, cy = e.Y;
            double d = 2 * (ax * (by - cy) + bx * (cy - ay) + cx * (ay - by));
            if (Math.Abs(d) < 1e-14)
                return null;
            double a2 = ax * ax + ay * ay, b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
            double ux = (a2 * (by - cy) + b2 * (cy - ay) + c2 * (ay - by)) / d;
            double uy = (a2 * (cx - bx) + b2 * (ax - cx) + c2 * (bx - ax)) / d;
            double r = Math.Sqrt((ax - ux) * (ax - ux) + (ay - uy) * (ay - uy));
            double a0 = Math.Atan2(ay - uy, ax - ux);
            double am = Math.Atan2(by - uy, bx - ux);
            double a1 = Math.Atan2(cy - uy, cx - ux);
            // Counter-clockwise when the middle point is on the counter-clockwise way from start to end.
            double sweepCcw = Norm(a1 - a0);
            if (sweepCcw == 0) sweepCcw = TwoPi;
            bool ccw = Norm(am - a0) <= sweepCcw;
            var c = new Point3d(ux, uy, s.Z);
            if (ccw)
                return new ArcPiece(c, r, a0, sweepCcw);
            return new ArcPiece(c, r, a1, TwoPi - sweepCcw == 0 ? TwoPi : TwoPi - sweepCcw);
        }

        /// <summary>The arc of a bulged segment from s to e (bulge = tan(sweep/4), positive counter-clockwise in the plane).</summary>
        public static Piece BulgePiece(Point3d s, Point3d e, double bulge, Vector3d normal)
        {
            if (Math.Abs(bulge) < 1e-12 || s.IsEqualTo(e))
                return new SegPiece(s, e);
            // Middle point of the arc: the chord's middle, moved by the sagitta to the right of s->e (for a positive bulge).
            Vector3d chord = e - s;
            double half = chord.Length / 2;
            double sagitta = bulge * half;
            Vector3d n = normal.IsZeroLength() ? Vector3d.ZAxis : normal.GetNormal();
            Vector3d right = Cross(chord, n).GetNormal();
            Point3d mid = new Point3d((s.X + e.X) / 2, (s.Y + e.Y) / 2, (s.Z + e.Z) / 2) + right * sagitta;
            return (Piece)ArcThrough(s, mid, e) ?? new SegPiece(s, e);
        }

        public static Extents3d ExtentsOf(IEnumerable<Piece> pieces)
        {
            var ext = new Extents3d();
            foreach (var p in pieces)
                p.AddToExtents(ref ext);
            return ext;
        }

        public static bool HasPoints(IEnumerable<Piece> pieces)
        {
            foreach (var p in pieces)
                return true;
            return false;
        }

        /// <summary>Outline of a rectangle given by its corners in order.</summary>
        public static List<Piece> Outline(params Point3d[] corners)
        {
            var list = new List<Piece>();
            for (int i = 0; i < corners.Length; i++)
                list.Add(new SegPiece(corners[i], corners[(i + 1) % corners.Length]));
            return list;
        }

        public static List<Piece> BoxOutline(Extents3d ext)
        {
            Point3d a = ext.MinPoint, b = ext.MaxPoint;
            return Outline(new Point3d(a.X, a.Y, a.Z), new Point3d(b.X, a.Y, a.Z), new Point3d(b.X, b.Y, a.Z), new Point3d(a.X, b.Y, a.Z));
        }

        public static Point3d Closest(IList<Piece> pieces, Point3d p)
        {
            Point3d best = p;
            double bestD = double.MaxValue;
            foreach (var piece in pieces)
            {
                Point3d q = piece.ClosestPoint(p);
                double d = q.DistanceTo(p);
                if (d < bestD)
                {
                    bestD = d;
                    best = q;
                }
            }
            return best;
        }

        /// <summary>Adds the points where the pieces of a meet those of b (in the XY plane; Z taken from a).</summary>
        public static void Intersect(IList<Piece> a, IList<Piece> b, Point3dCollection result)
        {
            var found = new List<Point3d>();
            foreach (var pa in a)
                foreach (var pb in b)
                    Intersect(pa, pb, found);
            foreach (var p in found)
            {
                bool dup = false;
                foreach (Point3d q in result)
                {
                    if (q.DistanceTo(p) <= Tol) { dup = true; break; }
                }
                if (!dup)
                    result.Add(p);
            }
        }

        private static void Intersect(Piece a, Piece b, List<Point3d> found)
        {
            var sa = a as SegPiece;
            var sb = b as SegPiece;
            var ca = a as ArcPiece;
            var cb = b as ArcPiece;
            if (sa != null && sb != null) SegSeg(sa, sb, found);
            else if (sa != null && cb != null) SegArc(sa, cb, found, false);
            else if (ca != null && sb != null) SegArc(sb, ca, found, true);
            else if (ca != null && cb != null) ArcArc(ca, cb, found);
        }

        private static bool InRange(SegPiece s, double t)
        {
            double len = s.Length;
            double tol = len > 0 ? Tol / len : 0;
            if (!s.OpenStart && t < -tol) return false;
            if (!s.OpenEnd && t > 1 + tol) return false;
            return true;
        }

        private static void SegSeg(SegPiece a, SegPiece b, List<Point3d> found)
        {
            double d1x = a.B.X - a.A.X, d1y = a.B.Y - a.A.Y;
            double d2x = b.B.X - b.A.X, d2y = b.B.Y - b.A.Y;
            double den = d1x * d2y - d1y * d2x;
            double l1 = Math.Sqrt(d1x * d1x + d1y * d1y), l2 = Math.Sqrt(d2x * d2x + d2y * d2y);
            if (l1 == 0 || l2 == 0 || Math.Abs(den) <= 1e-12 * l1 * l2)
            {
                // Parallel: only touching ends count.
                if (l1 == 0 || l2 == 0) return;
                foreach (var p in new[] { a.A, a.B })
                    if (!a.OpenStart && !a.OpenEnd && b.ClosestPoint(p).DistanceTo(p) <= Tol && IsEndOf(b, p)) found.Add(p);
                return;
            }
            double wx = b.A.X - a.A.X, wy = b.A.Y - a.A.Y;
            double t = (wx * d2y - wy * d2x) / den;
            double u = (wx * d1y - wy * d1x) / den;
            if (InRange(a, t) && InRange(b, u))
                found.Add(a.At(t));
        }

        private static bool IsEndOf(SegPiece s, Point3d p) => s.A.DistanceTo(p) <= Tol || s.B.DistanceTo(p) <= Tol;

        private static void SegArc(SegPiece s, ArcPiece c, List<Point3d> found, bool arcFirst)
        {
            double dx = s.B.X - s.A.X, dy = s.B.Y - s.A.Y;
            double fx = s.A.X - c.Center.X, fy = s.A.Y - c.Center.Y;
            double qa = dx * dx + dy * dy;
            if (qa == 0) return;
            double qb = 2 * (fx * dx + fy * dy);
            double qc = fx * fx + fy * fy - c.Radius * c.Radius;
            double disc = qb * qb - 4 * qa * qc;
            double len = Math.Sqrt(qa);
            // Tangency within the point tolerance counts as one point.
            double distLine = Math.Abs(fx * dy - fy * dx) / len;
            var ts = new List<double>();
            if (Math.Abs(distLine - c.Radius) <= Tol && disc < 4 * qa * 2 * c.Radius * Tol)
            {
                ts.Add(-qb / (2 * qa));
            }
            else if (disc >= 0)
            {
                double sq = Math.Sqrt(disc);
                ts.Add((-qb - sq) / (2 * qa));
                ts.Add((-qb + sq) / (2 * qa));
            }
            double tolA = c.Radius > 0 ? Tol / c.Radius : 0;
            foreach (double t in ts)
            {
                if (!InRange(s, t)) continue;
                Point3d p = s.At(t);
                if (!c.Contains(Math.Atan2(p.Y - c.Center.Y, p.X - c.Center.X), tolA)) continue;
                found.Add(arcFirst ? new Point3d(p.X, p.Y, c.Center.Z) : p);
            }
        }

        private static void ArcArc(ArcPiece a, ArcPiece b, List<Point3d> found)
        {
            double dx = b.Center.X - a.Center.X, dy = b.Center.Y - a.Center.Y;
            double d = Math.Sqrt(dx * dx + dy * dy);
            if (d <= Tol) return; // concentric
            if (d > a.Radius + b.Radius + Tol || d < Math.Abs(a.Radius - b.Radius) - Tol) return;
            double x = (d * d + a.Radius * a.Radius - b.Radius * b.Radius) / (2 * d);
            double h2 = a.Radius * a.Radius - x * x;
            double h = h2 > 0 ? Math.Sqrt(h2) : 0;
            double ux = dx / d, uy = dy / d;
            double px = a.Center.X + ux * x, py = a.Center.Y + uy * x;
            var pts = new List<Point3d>();
            if (h <= Tol)
                pts.Add(new Point3d(px, py, a.Center.Z));
            else
            {
                pts.Add(new Point3d(px - uy * h, py + ux * h, a.Center.Z));
                pts.Add(new Point3d(px + uy * h, py - ux * h, a.Center.Z));
            }
            double tolA = a.Radius > 0 ? Tol / a.Radius : 0, tolB = b.Radius > 0 ? Tol / b.Radius : 0;
            foreach (var p in pts)
            {
                if (a.Contains(Math.Atan2(p.Y - a.Center.Y, p.X - a.Center.X), tolA) &&
                    b.Contains(Math.Atan2(p.Y - b.Center.Y, p.X - b.Center.X), tolB))
                    found.Add(p);
            }
        }
    }
}
