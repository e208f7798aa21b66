// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): jigs and drag callbacks of the editor.
// Editor.Drag reads one point: it calls the jig's Sampler once (which acquires that point) and, when the
// sampler reports OK, the jig's Update once.
using System;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace Valrolio.Quavirel.EditorInput
{
    /// <summary>What a sampler (or drag callback) found.</summary>
    public enum SamplerStatus
    {
        OK = 0,
        NoChange = 1,
        Cancel = 2,
    }

    /// <summary>Input controls of a jig's prompt.</summary>
    [Flags]
    public enum UserInputControls
    {
        /// <summary>Enter ends the drag with <see cref="PromptStatus.None"/>.</summary>
        NullResponseAccepted = 8,
        Accept3dCoordinates = 128,
    }

    /// <summary>Called with the point read by <see cref="Editor.Drag(SelectionSet, string, DragCallback)"/>.</summary>
    public delegate SamplerStatus DragCallback(Point3d currentPoint, ref Matrix3d transformationMatrix);

    /// <summary>A drag: the editor calls its sampler to acquire input.</summary>
    public abstract class Jig
    {
        protected Jig() { }

        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);

        /// <summary>Brings the jig's drawing up to date after a sample that changed something.</summary>
        internal abstract void UpdateAfterSample();
    }

    /// <summary>A drag that moves or shapes one entity.</summary>
    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity)
        {
            JigEntity = entity;
        }

        internal Entity JigEntity { get; }

        protected internal abstract bool Update();

        internal override void UpdateAfterSample() => Update();
    }

    /// <summary>Options common to a jig's prompts.</summary>
    public abstract class JigPromptOptions : PromptOptions
    {
        protected JigPromptOptions(string message) : base(message) { }

        public UserInputControls UserInputControls { get; set; }
    }

    /// <summary>Options of a jig's point prompt.</summary>
    public class JigPromptPointOptions : JigPromptOptions
    {
        public JigPromptPointOptions(string message) : base(message) { }
    }

    /// <summary>What a jig's sampler asks the editor for.</summary>
    public abstract class JigPrompts
    {
        internal JigPrompts() { }

        public abstract PromptPointResult AcquirePoint(JigPromptPointOptions options);
    }

    /// <summary>The prompts of one <see cref="Editor.Drag(Jig)"/>: remembers the last result acquired.</summary>
    internal sealed class EditorJigPrompts : JigPrompts
    {
        private readonly Editor _editor;

        internal EditorJigPrompts(Editor editor)
        {
            _editor = editor;
        }

        internal PromptResult LastResult { get; private set; }

        public override PromptPointResult AcquirePoint(JigPromptPointOptions options)
        {
            PromptPointResult r = _editor.ReadPoint(options.FullMessage, options.Keywords, false);
            // A jig acquires world points (the typed point is in the current UCS).
            if (r.Status == PromptStatus.OK)
                r = new PromptPointResult(PromptStatus.OK, null, r.Value.TransformBy(_editor.CurrentUserCoordinateSystem));
            LastResult = r;
            return r;
        }
    }
}
