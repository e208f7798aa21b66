// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Tolerance, the tolerances under which points and vectors count as equal.
namespace Valrolio.Quavirel.Geometry
{
    /// <summary>
    /// Tolerances for equal points and equal (parallel, zero-length) vectors.
    /// </summary>
    public struct Tolerance
    {
        private static Tolerance _global = new Tolerance(1e-10, 1e-10);

        private readonly double _equalVector;
        private readonly double _equalPoint;

        public Tolerance(double equalVector, double equalPoint)
        {
            _equalVector = equalVector;
            _equalPoint = equalPoint;
        }

        /// <summary>The tolerance used by every comparison that is not given one.</summary>
        public static Tolerance Global
        {
            get { return _global; }
            set { _global = value; }
        }

        /// <summary>Two points closer than this are equal.</summary>
        public double EqualPoint
        {
            get { return _equalPoint; }
        }

        /// <summary>Two vectors whose difference (or angle, for directions) is below this are equal.</summary>
        public double EqualVector
        {
            get { return _equalVector; }
        }
    }
}
