// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Matrix3d, a 4x4 transform of points and vectors.
using System;

namespace Valrolio.Quavirel.Geometry
{
    /// <summary>
    /// A 4x4 transform (row-major, applied to column vectors: p' = M·p). <c>a * b</c> transforms by
    /// <c>b</c> first, then by <c>a</c>. A new or default matrix is the identity.
    /// </summary>
    public struct Matrix3d
    {
        // null stands for the identity, so that new Matrix3d() and default(Matrix3d) are the identity.
        private readonly double[] _m;

        internal Matrix3d(double[] elements)
        {
            if (elements == null || elements.Length != 16) throw new ArgumentException("16 elements expected", "elements");
            _m = (double[])elements.Clone();
        }

        /// <summary>The element at row <paramref name="row"/>, column <paramref name="column"/>.</summary>
        internal double this[int row, int column]
        {
            get
            {
                if (_m == null) return row == column ? 1.0 : 0.0;
                return _m[row * 4 + column];
            }
        }

        internal double[] ToArray()
        {
            return _m == null ? IdentityElements() : (double[])_m.Clone();
        }

        private static double[] IdentityElements()
        {
            return new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
        }

        public static Matrix3d Identity
        {
            get { return new Matrix3d(); }
        }

        public static Matrix3d Displacement(Vector3d v)
        {
            double[] m = IdentityElements();
            m[3] = v.X;
            m[7] = v.Y;
            m[11] = v.Z;
            return new Matrix3d(m);
        }

        /// <summary>
        /// Rotation by <paramref name="angle"/> (counter-clockwise seen from the tip of <paramref name="axis"/>)
        /// about the axis through <paramref name="center"/>.
        /// </summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d k = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1.0 - c;
            double x = k.X, y = k.Y, z = k.Z;
            double[] m = IdentityElements();
            m[0] = t * x * x + c; m[1] = t * x * y - s * z; m[2] = t * x * z + s * y;
            m[4] = t * x * y + s * z; m[5] = t * y * y + c; m[6] = t * y * z - s * x;
            m[8] = t * x * z - s * y; m[9] = t * y * z + s * x; m[10] = t * z * z + c;
            return AboutPoint(new Matrix3d(m), center);
        }

        /// <summary>Uniform scaling about <paramref name="center"/>.</summary>
        public static Matrix3d Scaling(double scale, Point3d center)
        {
            return AboutPoint(ScalingInternal(scale, scale, scale), center);
        }

        /// <summary>Scaling by separate factors about the origin (for block transforms).</summary>
        internal static Matrix3d ScalingInternal(double x, double y, double z)
        {
            double[] m = IdentityElements();
            m[0] = x;
            m[5] = y;
            m[10] = z;
            return new Matrix3d(m);
        }

        /// <summary>Mirror image about a line: each point goes to its reflection through the line.</summary>
        public static Matrix3d Mirroring(Line3d line)
        {
            Vector3d d = line.Direction.GetNormal();
            Point3d p = line.PointOnLine;
            // Reflection through a line: p' = 2·foot − p, i.e. 2·d·dᵀ − I about a point of the line.
            double[] m = IdentityElements();
            double[] dv = { d.X, d.Y, d.Z };
            for (int r = 0; r < 3; r++)
            {
                for (int c = 0; c < 3; c++)
                {
                    m[r * 4 + c] = 2.0 * dv[r] * dv[c] - (r == c ? 1.0 : 0.0);
                }
            }
            return AboutPoint(new Matrix3d(m), p);
        }

        private static Matrix3d AboutPoint(Matrix3d m, Point3d center)
        {
            Vector3d v = center.GetAsVector();
            return Displacement(v) * m * Displacement(-v);
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            double[] r = new double[16];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < 4; k++)
                    {
                        sum += a[i, k] * b[k, j];
                    }
                    r[i * 4 + j] = sum;
                }
            }
            return new Matrix3d(r);
        }

        public Matrix3d Inverse()
        {
            double[] a = ToArray();
            double[] inv = IdentityElements();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int r = col + 1; r < 4; r++)
                {
                    if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[pivot * 4 + col])) pivot = r;
                }
                if (Math.Abs(a[pivot * 4 + col]) < 1e-300) throw new InvalidOperationException("Matrix3d is singular");
                if (pivot != col)
                {
                    for (int c = 0; c < 4; c++)
                    {
                        double t = a[col * 4 + c]; a[col * 4 + c] = a[pivot * 4 + c]; a[pivot * 4 + c] = t;
                        t = inv[col * 4 + c]; inv[col * 4 + c] = inv[pivot * 4 + c]; inv[pivot * 4 + c] = t;
                    }
                }
                double div = a[col * 4 + col];
                for (int c = 0; c < 4; c++)
                {
                    a[col * 4 + c] /= div;
                    inv[col * 4 + c] /= div;
                }
                for (int r = 0; r < 4; r++)
                {
                    if (r == col) continue;
                    double f = a[r * 4 + col];
                    if (f == 0.0) continue;
                    for (int c = 0; c < 4; c++)
                    {
                        a[r * 4 + c] -= f * a[col * 4 + c];
                        inv[r * 4 + c] -= f * inv[col * 4 + c];
                    }
                }
            }
            return new Matrix3d(inv);
        }

        public bool IsEqualTo(Matrix3d m)
        {
            double tol = Tolerance.Global.EqualVector;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (Math.Abs(this[i, j] - m[i, j]) > tol) return false;
                }
            }
            return true;
        }

        internal Point3d Apply(Point3d p)
        {
            if (_m == null) return p;
            double x = _m[0] * p.X + _m[1] * p.Y + _m[2] * p.Z + _m[3];
            double y = _m[4] * p.X + _m[5] * p.Y + _m[6] * p.Z + _m[7];
            double z = _m[8] * p.X + _m[9] * p.Y + _m[10] * p.Z + _m[11];
            double w = _m[12] * p.X + _m[13] * p.Y + _m[14] * p.Z + _m[15];
            if (w != 1.0 && w != 0.0)
            {
                x /= w; y /= w; z /= w;
            }
            return new Point3d(x, y, z);
        }

        internal Vector3d Apply(Vector3d v)
        {
            if (_m == null) return v;
            return new Vector3d(
                _m[0] * v.X + _m[1] * v.Y + _m[2] * v.Z,
                _m[4] * v.X + _m[5] * v.Y + _m[6] * v.Z,
                _m[8] * v.X + _m[9] * v.Y + _m[10] * v.Z);
        }

        public override string ToString()
        {
            return string.Join(",", Array.ConvertAll(ToArray(), d => d.ToString(System.Globalization.CultureInfo.InvariantCulture)));
        }
    }
}
