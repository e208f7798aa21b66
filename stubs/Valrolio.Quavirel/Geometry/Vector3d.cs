// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Vector3d, a vector in space.
using System;

namespace Valrolio.Quavirel.Geometry
{
    /// <summary>
    /// A vector in space.
    /// </summary>
    public struct Vector3d
    {
        private readonly double _x;
        private readonly double _y;
        private readonly double _z;

        public Vector3d(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public double X { get { return _x; } }
        public double Y { get { return _y; } }
        public double Z { get { return _z; } }

        public static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
        public static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }

        public double Length
        {
            get { return Math.Sqrt(_x * _x + _y * _y + _z * _z); }
        }

        public double DotProduct(Vector3d v)
        {
            return _x * v._x + _y * v._y + _z * v._z;
        }

        internal Vector3d CrossProduct(Vector3d v)
        {
            return new Vector3d(_y * v._z - _z * v._y, _z * v._x - _x * v._z, _x * v._y - _y * v._x);
        }

        /// <summary>
        /// The unit vector of this direction; a zero-length vector stays as it is.
        /// </summary>
        public Vector3d GetNormal()
        {
            double len = Length;
            if (len <= 0.0) return this;
            return new Vector3d(_x / len, _y / len, _z / len);
        }

        /// <summary>
        /// The angle from this vector to <paramref name="v"/>, counter-clockwise seen from the tip of
        /// <paramref name="reference"/>, in [0, 2π).
        /// </summary>
        public double GetAngleTo(Vector3d v, Vector3d reference)
        {
            Vector3d a = GetNormal();
            Vector3d b = v.GetNormal();
            double sin = a.CrossProduct(b).DotProduct(reference.GetNormal());
            double cos = a.DotProduct(b);
            double angle = Math.Atan2(sin, cos);
            if (angle < 0.0) angle += 2.0 * Math.PI;
            if (angle >= 2.0 * Math.PI) angle -= 2.0 * Math.PI;
            return angle;
        }

        public bool IsZeroLength()
        {
            return Length <= Tolerance.Global.EqualVector;
        }

        public bool IsEqualTo(Vector3d v)
        {
            return Subtract(this, v).Length <= Tolerance.Global.EqualVector;
        }

        public bool IsParallelTo(Vector3d v)
        {
            if (IsZeroLength() || v.IsZeroLength()) return false;
            return GetNormal().CrossProduct(v.GetNormal()).Length <= Tolerance.Global.EqualVector;
        }

        public bool IsCodirectionalTo(Vector3d v)
        {
            return IsParallelTo(v) && DotProduct(v) > 0.0;
        }

        internal bool IsPerpendicularTo(Vector3d v)
        {
            if (IsZeroLength() || v.IsZeroLength()) return false;
            return Math.Abs(GetNormal().DotProduct(v.GetNormal())) <= Tolerance.Global.EqualVector;
        }

        /// <summary>
        /// The mirror image of this vector in the plane with the given normal.
        /// </summary>
        public Vector3d Mirror(Vector3d normal)
        {
            Vector3d n = normal.GetNormal();
            return Subtract(this, n * (2.0 * DotProduct(n)));
        }

        /// <summary>
        /// This vector rotated by <paramref name="angle"/> (counter-clockwise) about <paramref name="axis"/>.
        /// </summary>
        public Vector3d RotateBy(double angle, Vector3d axis)
        {
            Vector3d k = axis.GetNormal();
            double c = Math.Cos(angle);
            double s = Math.Sin(angle);
            return this * c + k.CrossProduct(this) * s + k * (k.DotProduct(this) * (1.0 - c));
        }

        internal Vector3d TransformBy(Matrix3d m)
        {
            return m.Apply(this);
        }

        public static Vector3d operator *(Vector3d v, double d)
        {
            return new Vector3d(v._x * d, v._y * d, v._z * d);
        }

        public static Vector3d operator *(double d, Vector3d v)
        {
            return v * d;
        }

        public static Vector3d operator /(Vector3d v, double d)
        {
            return new Vector3d(v._x / d, v._y / d, v._z / d);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b)
        {
            return new Vector3d(a._x + b._x, a._y + b._y, a._z + b._z);
        }

        internal static Vector3d Subtract(Vector3d a, Vector3d b)
        {
            return new Vector3d(a._x - b._x, a._y - b._y, a._z - b._z);
        }

        public static Vector3d operator -(Vector3d a)
        {
            return new Vector3d(-a._x, -a._y, -a._z);
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0},{1},{2})", _x, _y, _z);
        }
    }
}
