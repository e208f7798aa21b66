// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Scale3d, the scale factors of a block reference.
namespace Valrolio.Quavirel.Geometry
{
    /// <summary>
    /// Scale factors along X, Y and Z.
    /// </summary>
    public struct Scale3d
    {
        private readonly double _x;
        private readonly double _y;
        private readonly double _z;

        public Scale3d(double factor)
            : this(factor, factor, factor)
        {
        }

        public Scale3d(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public double X { get { return _x; } }
        public double Y { get { return _y; } }
        internal double Z { get { return _z; } }
    }
}
