// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Extents3d and Extents2d, axis-aligned bounding boxes.
using Valrolio.Quavirel.Geometry;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>
    /// An axis-aligned box in space. A new, empty box takes the first point or box added as it is.
    /// </summary>
    public struct Extents3d
    {
        private Point3d _min;
        private Point3d _max;
        private bool _isSet;

        public Extents3d(Point3d min, Point3d max)
        {
            _min = min;
            _max = max;
            _isSet = true;
        }

        public Point3d MinPoint
        {
            get { return _min; }
        }

        public Point3d MaxPoint
        {
            get { return _max; }
        }

        public void Set(Point3d min, Point3d max)
        {
            _min = min;
            _max = max;
            _isSet = true;
        }

        public void AddPoint(Point3d pt)
        {
            if (!_isSet)
            {
                _min = pt;
                _max = pt;
                _isSet = true;
                return;
            }
            _min = new Point3d(System.Math.Min(_min.X, pt.X), System.Math.Min(_min.Y, pt.Y), System.Math.Min(_min.Z, pt.Z));
            _max = new Point3d(System.Math.Max(_max.X, pt.X), System.Math.Max(_max.Y, pt.Y), System.Math.Max(_max.Z, pt.Z));
        }

        public void AddExtents(Extents3d src)
        {
            if (!src._isSet) return;
            AddPoint(src._min);
            AddPoint(src._max);
        }

        /// <summary>
        /// Moves the max corner by the positive components of <paramref name="vec"/> and the min corner
        /// by the negative ones.
        /// </summary>
        public void ExpandBy(Vector3d vec)
        {
            _min = new Point3d(_min.X + System.Math.Min(0.0, vec.X), _min.Y + System.Math.Min(0.0, vec.Y), _min.Z + System.Math.Min(0.0, vec.Z));
            _max = new Point3d(_max.X + System.Math.Max(0.0, vec.X), _max.Y + System.Math.Max(0.0, vec.Y), _max.Z + System.Math.Max(0.0, vec.Z));
            _isSet = true;
        }

        /// <summary>
        /// Becomes the box around the eight transformed corners.
        /// </summary>
        public void TransformBy(Matrix3d mat)
        {
            Point3d a = _min, b = _max;
            _isSet = false;
            for (int i = 0; i < 8; i++)
            {
                Point3d corner = new Point3d((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z);
                AddPoint(corner.TransformBy(mat));
            }
        }

        public override bool Equals(object obj)
        {
            return obj is Extents3d && this == (Extents3d)obj;
        }

        public override int GetHashCode()
        {
            return _min.GetHashCode() ^ (_max.GetHashCode() * 31);
        }

        public static bool operator ==(Extents3d a, Extents3d b)
        {
            return a._min.IsEqualTo(b._min) && a._max.IsEqualTo(b._max);
        }

        public static bool operator !=(Extents3d a, Extents3d b)
        {
            return !(a == b);
        }

        public override string ToString()
        {
            return "(" + _min + "," + _max + ")";
        }
    }

    /// <summary>
    /// An axis-aligned box in the plane.
    /// </summary>
    public struct Extents2d
    {
        private readonly Point2d _min;
        private readonly Point2d _max;

        public Extents2d(Point2d min, Point2d max)
        {
            _min = min;
            _max = max;
        }

        public Point2d MinPoint
        {
            get { return _min; }
        }

        public Point2d MaxPoint
        {
            get { return _max; }
        }
    }
}
