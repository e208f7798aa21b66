// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Point3d, a point in space.
using System;

namespace Valrolio.Quavirel.Geometry
{
    /// <summary>
    /// A point in space. <c>==</c>/<c>!=</c> compare under <see cref="Tolerance.Global"/>;
    /// <see cref="Equals(object)"/> compares the coordinates exactly.
    /// </summary>
    public struct Point3d
    {
        private readonly double _x;
        private readonly double _y;
        private readonly double _z;

        public Point3d(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public static Point3d Origin { get { return new Point3d(0, 0, 0); } }

        public double X { get { return _x; } }
        public double Y { get { return _y; } }
        public double Z { get { return _z; } }

        public double DistanceTo(Point3d p)
        {
            return (this - p).Length;
        }

        public Vector3d GetAsVector()
        {
            return new Vector3d(_x, _y, _z);
        }

        public bool IsEqualTo(Point3d p)
        {
            return DistanceTo(p) <= Tolerance.Global.EqualPoint;
        }

        public Point3d TransformBy(Matrix3d m)
        {
            return m.Apply(this);
        }

        public override bool Equals(object o)
        {
            if (!(o is Point3d)) return false;
            Point3d p = (Point3d)o;
            return _x == p._x && _y == p._y && _z == p._z;
        }

        public override int GetHashCode()
        {
            return _x.GetHashCode() ^ (_y.GetHashCode() * 397) ^ (_z.GetHashCode() * 7919);
        }

        public static bool operator ==(Point3d a, Point3d b)
        {
            return a.IsEqualTo(b);
        }

        public static bool operator !=(Point3d a, Point3d b)
        {
            return !a.IsEqualTo(b);
        }

        public static Point3d operator +(Point3d p, Vector3d v)
        {
            return new Point3d(p._x + v.X, p._y + v.Y, p._z + v.Z);
        }

        public static Point3d operator -(Point3d p, Vector3d v)
        {
            return new Point3d(p._x - v.X, p._y - v.Y, p._z - v.Z);
        }

        public static Vector3d operator -(Point3d a, Point3d b)
        {
            return new Vector3d(a._x - b._x, a._y - b._y, a._z - b._z);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0},{1},{2})", _x, _y, _z);
        }
    }
}
