// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): transient drawing for point monitors (viewport draw, traits, geometry).
// The stand-in has no screen: what is drawn is accepted and kept nowhere.
using System;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.GraphicsInterface
{
    /// <summary>How closed shapes are filled.</summary>
    public enum FillType
    {
        FillAlways = 1,
        FillNever = 2,
    }

    /// <summary>Traits (color, fill) of what is drawn next.</summary>
    public abstract class SubEntityTraits : RXObject
    {
        /// <summary>Color index of what is drawn next.</summary>
        public abstract short Color { get; set; }

        public abstract FillType FillType { get; set; }
    }

    /// <summary>The view being drawn into.</summary>
    public abstract class Viewport : RXObject
    {
        /// <summary>Pixels per drawing unit at the given point, in x and y.</summary>
        public abstract Point2d GetNumPixelsInUnitSquare(Point3d givenWorldpoint);
    }

    /// <summary>Geometry drawn in world coordinates.</summary>
    public abstract class WorldGeometry : RXObject
    {
        public abstract bool Circle(Point3d center, double radius, Vector3d normal);

        public abstract bool Draw(Entity value);

        public abstract bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarker);

        public abstract bool Text(Point3d position, Vector3d normal, Vector3d direction, double height, double width, double oblique, string message);
    }

    /// <summary>Drawing context of one view.</summary>
    public abstract class ViewportDraw : RXObject
    {
        public abstract WorldGeometry Geometry { get; }

        public abstract SubEntityTraits SubEntityTraits { get; }

        public abstract Viewport Viewport { get; }
    }

    /// <summary>
    /// The stand-in's one drawing context: a view of fixed scale (<see cref="PixelsPerUnit"/>) where drawing
    /// succeeds and leaves nothing behind.
    /// </summary>
    internal sealed class ScreenlessViewportDraw : ViewportDraw
    {
        /// <summary>Pixels per drawing unit of the stand-in's view.</summary>
        internal const double PixelsPerUnit = 1.0;

        private readonly Traits _traits = new Traits();
        private readonly View _viewport = new View();
        private readonly NoGeometry _geometry = new NoGeometry();

        public override WorldGeometry Geometry => _geometry;

        public override SubEntityTraits SubEntityTraits => _traits;

        public override Viewport Viewport => _viewport;

        private sealed class Traits : SubEntityTraits
        {
            public override short Color { get; set; } = 7;

            public override FillType FillType { get; set; } = FillType.FillNever;
        }

        private sealed class View : Viewport
        {
            public override Point2d GetNumPixelsInUnitSquare(Point3d givenWorldpoint) => new Point2d(PixelsPerUnit, PixelsPerUnit);
        }

        private sealed class NoGeometry : WorldGeometry
        {
            public override bool Circle(Point3d center, double radius, Vector3d normal) => true;

            public override bool Draw(Entity value) => true;

            public override bool Polyline(Point3dCollection points, Vector3d normal, IntPtr subEntityMarker) => true;

            public override bool Text(Point3d position, Vector3d normal, Vector3d direction, double height, double width, double oblique, string message) => true;
        }
    }
}
