// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): point monitor events of the editor.
// The stand-in has no cursor: the editor raises Editor.PointMonitor once for every point it reads, at that
// point, before the prompt returns (as if the cursor had moved there before the click).
using System;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.GraphicsInterface;

namespace Valrolio.Quavirel.EditorInput
{
    /// <summary>The input point as the cursor gives it, and the view to draw transient graphics into.</summary>
    public sealed class InputPointContext
    {
        private readonly FullSubentityPath[] _picked;

        internal InputPointContext(Point3d point, ViewportDraw drawContext, FullSubentityPath[] picked)
        {
            RawPoint = point;
            ComputedPoint = point;
            ObjectSnappedPoint = point;
            PointComputed = true;
            DrawContext = drawContext;
            _picked = picked ?? new FullSubentityPath[0];
        }

        /// <summary>The point after snaps and ortho (the stand-in has none: the point as read, in world coordinates).</summary>
        public Point3d ComputedPoint { get; }

        public Point3d RawPoint { get; }

        public Point3d ObjectSnappedPoint { get; }

        public bool PointComputed { get; }

        public ViewportDraw DrawContext { get; }

        /// <summary>The entities under the point.</summary>
        public FullSubentityPath[] GetPickedEntities() => (FullSubentityPath[])_picked.Clone();
    }

    /// <summary>Data of <see cref="Editor.PointMonitor"/>.</summary>
    public sealed class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context)
        {
            Context = context;
        }

        public InputPointContext Context { get; }
    }

    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);
}
