// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): prompt options, keywords and prompt results of the editor.
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace Valrolio.Quavirel.EditorInput
{
    /// <summary>How a prompt ended.</summary>
    public enum PromptStatus
    {
        /// <summary>Enter on an empty line.</summary>
        None = 5000,
        Error = -5001,
        Cancel = -5002,
        OK = 5100,
        /// <summary>A keyword (or, where allowed, arbitrary text) was typed; see <see cref="PromptResult.StringResult"/>.</summary>
        Keyword = -5005,
    }

    /// <summary>The keywords a prompt accepts besides its own kind of input.</summary>
    public sealed class KeywordCollection
    {
        private readonly List<string> _names = new List<string>();

        internal KeywordCollection() { }

        /// <summary>The keyword taken on Enter (prompts that read keywords only).</summary>
        public string Default { get; set; }

        public void Add(string globalAndLocalName)
        {
            if (string.IsNullOrWhiteSpace(globalAndLocalName))
                throw new ArgumentException("A keyword needs a name.", nameof(globalAndLocalName));
            _names.Add(globalAndLocalName.Trim());
        }

        internal int Count => _names.Count;

        internal IEnumerable<string> Names => _names;

        /// <summary>
        /// The keyword that <paramref name="input"/> names: equal to it ignoring case, else the only keyword
        /// it is a prefix of (ignoring case); null when none or several.
        /// </summary>
        internal string Match(string input)
        {
            if (string.IsNullOrEmpty(input))
                return null;
            string exact = _names.FirstOrDefault(n => string.Equals(n, input, StringComparison.OrdinalIgnoreCase));
            if (exact != null)
                return exact;
            var prefixed = _names.Where(n => n.StartsWith(input, StringComparison.OrdinalIgnoreCase)).ToList();
            return prefixed.Count == 1 ? prefixed[0] : null;
        }
    }

    /// <summary>Options common to the editor's prompts: the message and the keywords.</summary>
    public abstract class PromptOptions
    {
        private readonly KeywordCollection _keywords = new KeywordCollection();

        protected PromptOptions(string message)
        {
            Message = message;
            AppendKeywordsToMessage = true;
        }

        /// <summary>The message holds its keywords (e.g. "Pick [Setting]"); <paramref name="globalKeywords"/> names them, separated by spaces.</summary>
        protected PromptOptions(string messageAndKeywords, string globalKeywords)
            : this(messageAndKeywords)
        {
            foreach (string k in (globalKeywords ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                _keywords.Add(k);
        }

        public string Message { get; set; }

        public bool AppendKeywordsToMessage { get; set; }

        public KeywordCollection Keywords => _keywords;

        /// <summary>The message as printed: with " [K1/K2]" appended when asked and the message has no keyword list yet.</summary>
        internal string FullMessage
        {
            get
            {
                string m = Message ?? string.Empty;
                if (AppendKeywordsToMessage && _keywords.Count > 0 && m.IndexOf('[') < 0)
                    m = m.TrimEnd(':', ' ') + " [" + string.Join("/", _keywords.Names) + "]: ";
                return m;
            }
        }
    }

    /// <summary>Options of a point prompt.</summary>
    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }

        public PromptPointOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }

        /// <summary>Text that is neither a point nor a keyword is returned as a keyword result.</summary>
        public bool AllowArbitraryInput { get; set; }

        public bool AllowNone { get; set; }

        public Point3d BasePoint { get; set; }

        public bool UseBasePoint { get; set; }
    }

    /// <summary>Options of the prompt for the second corner of a rectangle.</summary>
    public class PromptCornerOptions : PromptOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint) : base(message)
        {
            BasePoint = basePoint;
        }

        internal Point3d BasePoint { get; }

        public bool AllowNone { get; set; }
    }

    /// <summary>Options of a distance prompt.</summary>
    public class PromptDistanceOptions : PromptOptions
    {
        public PromptDistanceOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
    }

    /// <summary>Options of an entity pick.</summary>
    public class PromptEntityOptions : PromptOptions
    {
        private readonly List<KeyValuePair<Type, bool>> _allowed = new List<KeyValuePair<Type, bool>>();

        public PromptEntityOptions(string message) : base(message)
        {
            AllowObjectOnLockedLayer = true;
        }

        public PromptEntityOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords)
        {
            AllowObjectOnLockedLayer = true;
        }

        public bool AllowNone { get; set; }

        public bool AllowObjectOnLockedLayer { get; set; }

        internal string RejectMessage { get; private set; }

        /// <summary>Limits the pick to entities of this type (<paramref name="exactMatch"/>) or derived from it.</summary>
        public void AddAllowedClass(Type type, bool exactMatch)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            _allowed.Add(new KeyValuePair<Type, bool>(type, exactMatch));
        }

        /// <summary>Printed when a picked entity is of a class that is not allowed.</summary>
        public void SetRejectMessage(string message)
        {
            RejectMessage = message;
        }

        internal bool IsAllowed(Type entityType)
        {
            if (_allowed.Count == 0)
                return true;
            return _allowed.Any(a => a.Value ? entityType == a.Key : a.Key.IsAssignableFrom(entityType));
        }
    }

    /// <summary>Options of a keyword prompt.</summary>
    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }

        /// <summary>Text that names no keyword is returned as it is.</summary>
        public bool AllowArbitraryInput { get; set; }

        public bool AllowNone { get; set; }
    }

    /// <summary>Options of a selection prompt.</summary>
    public class PromptSelectionOptions
    {
        public PromptSelectionOptions() { }

        public string MessageForAdding { get; set; }

        public string MessageForRemoval { get; set; }

        /// <summary>Only the first item of the answer (one handle, or one window) is taken.</summary>
        public bool SingleOnly { get; set; }
    }

    /// <summary>The result of a prompt: its status and, for keywords and strings, the text.</summary>
    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; set; }

        public string StringResult { get; }

        public override string ToString() => "(" + Status + "," + StringResult + ")";
    }

    /// <summary>The result of a point prompt.</summary>
    public sealed class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    /// <summary>The result of a number prompt that reads a real number.</summary>
    public sealed class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string stringResult, double value) : base(status, stringResult)
        {
            Value = value;
        }

        public double Value { get; }
    }

    /// <summary>The result of a number prompt that reads an integer.</summary>
    public sealed class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, string stringResult, int value) : base(status, stringResult)
        {
            Value = value;
        }

        public int Value { get; }
    }

    /// <summary>The result of an entity pick.</summary>
    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, string stringResult, ObjectId objectId, Point3d pickedPoint) : base(status, stringResult)
        {
            ObjectId = objectId;
            PickedPoint = pickedPoint;
        }

        public ObjectId ObjectId { get; }

        public Point3d PickedPoint { get; }
    }

    /// <summary>The result of a pick that may reach into block references.</summary>
    public sealed class PromptNestedEntityResult : PromptEntityResult
    {
        private readonly ObjectId[] _containers;

        internal PromptNestedEntityResult(PromptStatus status, string stringResult, ObjectId objectId, Point3d pickedPoint, ObjectId[] containers)
            : base(status, stringResult, objectId, pickedPoint)
        {
            _containers = containers ?? new ObjectId[0];
        }

        /// <summary>The block references that hold the picked entity, innermost first.</summary>
        public ObjectId[] GetContainers() => (ObjectId[])_containers.Clone();
    }

    /// <summary>Data of <see cref="Editor.PromptedForNestedEntity"/>.</summary>
    public sealed class PromptNestedEntityResultEventArgs : EventArgs
    {
        internal PromptNestedEntityResultEventArgs(PromptNestedEntityResult result)
        {
            Result = result;
        }

        public PromptNestedEntityResult Result { get; }
    }

    public delegate void PromptNestedEntityResultEventHandler(object sender, PromptNestedEntityResultEventArgs e);

    /// <summary>The result of a selection.</summary>
    public sealed class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }

        /// <summary>The selected objects; null unless <see cref="Status"/> is OK.</summary>
        public SelectionSet Value { get; }

        public override string ToString() => "(" + Status + "," + (Value == null ? 0 : Value.Count) + ")";
    }
}
