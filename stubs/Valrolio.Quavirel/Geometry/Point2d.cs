// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Point2d and Vector2d, a point and a vector in the plane.
namespace Valrolio.Quavirel.Geometry
{
    /// <summary>
    /// A point in the plane. <c>==</c> compares under <see cref="Tolerance.Global"/>.
    /// </summary>
    public struct Point2d
    {
        private readonly double _x;
        private readonly double _y;

        public Point2d(double x, double y)
        {
            _x = x;
            _y = y;
        }

        public double X { get { return _x; } }
        public double Y { get { return _y; } }

        public override bool Equals(object o)
        {
            if (!(o is Point2d)) return false;
            Point2d p = (Point2d)o;
            return _x == p._x && _y == p._y;
        }

        public override int GetHashCode()
        {
            return _x.GetHashCode() ^ (_y.GetHashCode() * 397);
        }

        public static Point2d operator +(Point2d p, Vector2d v)
        {
            return new Point2d(p._x + v.X, p._y + v.Y);
        }

        public static Vector2d operator -(Point2d a, Point2d b)
        {
            return new Vector2d(a._x - b._x, a._y - b._y);
        }

        public static bool operator ==(Point2d a, Point2d b)
        {
            double dx = a._x - b._x, dy = a._y - b._y;
            return System.Math.Sqrt(dx * dx + dy * dy) <= Tolerance.Global.EqualPoint;
        }

        public static bool operator !=(Point2d a, Point2d b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0},{1})", _x, _y);
        }
    }

    /// <summary>
    /// A vector in the plane.
    /// </summary>
    public struct Vector2d
    {
        private readonly double _x;
        private readonly double _y;

        public Vector2d(double x, double y)
        {
            _x = x;
            _y = y;
        }

        internal double X { get { return _x; } }
        internal double Y { get { return _y; } }

        public static Vector2d operator /(Vector2d v, double d)
        {
            return new Vector2d(v._x / d, v._y / d);
        }
    }
}
