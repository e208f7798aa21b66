// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the editor of a document (prompts, selection, drag,
// point monitor, running host commands).
//
// Input rules. Every prompt writes its message to the command line (CommandLine.Write) and reads one answer
// (CommandLine.ReadLine: an answer queued by SendStringToExecute or by the rest of a command line, else one typed
// line). Leading and trailing blanks of an answer are ignored. Then:
// - end of input, or "*Cancel*" (any case): PromptStatus.Cancel.
// - an empty answer is Enter: PromptStatus.None; a keyword prompt with a default keyword returns that keyword (OK);
//   a string prompt returns the empty string (OK).
// - a keyword of the prompt, matched ignoring case, in full or by a prefix that fits only it: PromptStatus.Keyword
//   with StringResult the keyword as the prompt lists it (OK for GetKeywords). Keywords are checked first.
// - a point: "x,y" or "x,y,z" (numbers with a '.' decimal point), in the current UCS. Before a prompt returns a
//   point, PointMonitor is raised once at it (world coordinates), as if the cursor had moved there.
// - an entity (GetEntity, GetNestedEntity): a point picks the topmost (last drawn) non-erased entity of the current
//   space whose geometry lies within the pick box around it (half size 1.5 drawing units; a curve by its closest
//   point, another entity by its extents); or the entity's handle in hex (e.g. "2A"). A miss, an entity of a class
//   the options do not allow, or one on a locked layer when the options refuse those, writes a message and reads
//   again. GetNestedEntity goes on into block references: an attribute of the block, else an entity of the block's
//   definition under the point; containers are listed innermost first.
// - a selection (GetSelection): one answer of items separated by blanks: handles in hex, "w x1,y1 x2,y2" (window:
//   entities whose extents lie inside) and "c x1,y1 x2,y2" (crossing: entities that touch the box). Corner points
//   missing from the answer are read as the next answers. The filter applies to every item; with SingleOnly only the
//   first item counts. An answer that selects nothing gives PromptStatus.Error. When an implied (pick-first)
//   selection is set, GetSelection takes it (filtered) without reading and clears it.
// - numbers: an integer (GetInteger), a real number (GetDouble, GetDistance).
// - text that fits none of the above writes a message and reads again; a point prompt that allows arbitrary input
//   returns it as PromptStatus.Keyword with the text as StringResult, a keyword prompt that allows it returns it (OK).
// Drag reads one point: with a selection it calls the callback once; with a jig it calls the jig's Sampler once
// (whose AcquirePoint reads the point) and, when the sampler reports OK, the jig's Update once.
// Command(name, args...) runs a command of the command line; its args answer that command's first prompts (a point
// as "x,y[,z]", a selection set as its handles) and any it leaves unread are dropped when it ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.GraphicsInterface;

namespace Valrolio.Quavirel.EditorInput
{
    /// <summary>The editor of a document: the command line's prompts, selection and drag (input rules at the top of this file).</summary>
    public sealed class Editor
    {
        /// <summary>Size of the pick box in pixels.</summary>
        private const double PickBoxPixels = 3;

        /// <summary>Answers given by <see cref="Command"/> to the command it runs, read before the command line.</summary>
        private static readonly LinkedList<KeyValuePair<object, string>> s_commandAnswers = new LinkedList<KeyValuePair<object, string>>();

        private readonly Document _document;
        private ObjectId[] _implied = new ObjectId[0];

        internal Editor(Document document)
        {
            _document = document;
            CurrentUserCoordinateSystem = Matrix3d.Identity;
        }

        public Document Document => _document;

        /// <summary>The current UCS: typed points are in it.</summary>
        public Matrix3d CurrentUserCoordinateSystem { get; set; }

        /// <summary>Raised once for every point read, at that point.</summary>
        public event PointMonitorEventHandler PointMonitor;

        /// <summary>Raised when GetNestedEntity ends.</summary>
        public event PromptNestedEntityResultEventHandler PromptedForNestedEntity;

        private Database Db => _document.Database;

        private static double Aperture => PickBoxPixels / ScreenlessViewportDraw.PixelsPerUnit / 2;

        // ---- output, screen ----

        public void WriteMessage(string message)
        {
            CommandLine.Write(message ?? string.Empty);
        }

        /// <summary>No screen: nothing to regenerate.</summary>
        public void Regen() { }

        /// <summary>No screen: nothing to update.</summary>
        public void UpdateScreen() { }

        /// <summary>No screen: the view is not kept.</summary>
        public void SetCurrentView(ViewTableRecord value) { }

        /// <summary>A point of the (screenless) drawing window in world coordinates, at the stand-in's fixed scale.</summary>
        public Point3d PointToWorld(System.Drawing.Point pt) =>
            new Point3d(pt.X / ScreenlessViewportDraw.PixelsPerUnit, pt.Y / ScreenlessViewportDraw.PixelsPerUnit, 0);

        // ---- commands ----

        /// <summary>Runs a command of the command line; the other parameters answer its first prompts.</summary>
        public void Command(params object[] parameter)
        {
            if (parameter == null || parameter.Length == 0)
                return;
            string name = ToAnswer(parameter[0]);
            var owner = new object();
            lock (s_commandAnswers)
            {
                for (int i = parameter.Length - 1; i >= 1; i--)
                    s_commandAnswers.AddFirst(new KeyValuePair<object, string>(owner, ToAnswer(parameter[i])));
            }
            try
            {
                CommandLine.Execute(name);
            }
            finally
            {
                lock (s_commandAnswers)
                {
                    var node = s_commandAnswers.First;
                    while (node != null)
                    {
                        var next = node.Next;
                        if (node.Value.Key == owner)
                            s_commandAnswers.Remove(node);
                        node = next;
                    }
                }
            }
        }

        private static string ToAnswer(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is Point3d)
            {
                var p = (Point3d)value;
                return Num(p.X) + "," + Num(p.Y) + "," + Num(p.Z);
            }
            if (value is Point2d)
            {
                var p = (Point2d)value;
                return Num(p.X) + "," + Num(p.Y);
            }
            if (value is ObjectId)
                return ((ObjectId)value).Handle.ToString();
            if (value is SelectionSet)
                return string.Join(" ", ((SelectionSet)value).GetObjectIds().Select(id => id.Handle.ToString()));
            if (value is double)
                return Num((double)value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static string Num(double d) => d.ToString("R", CultureInfo.InvariantCulture);

        // ---- reading ----

        /// <summary>The next answer: one given by <see cref="Command"/>, else the command line's; null at end of input.</summary>
        private static string ReadAnswer()
        {
            lock (s_commandAnswers)
            {
                if (s_commandAnswers.Count > 0)
                {
                    string a = s_commandAnswers.First.Value.Value;
                    s_commandAnswers.RemoveFirst();
                    return a;
                }
            }
            return CommandLine.ReadLine();
        }

        private enum AnswerKind { Cancel, Enter, Keyword, Text }

        /// <summary>Writes the message, reads an answer and sorts out cancel, Enter and keywords.</summary>
        private static AnswerKind Ask(string message, KeywordCollection keywords, out string text)
        {
            CommandLine.Write(message ?? string.Empty);
            string a = ReadAnswer();
            if (a == null)
            {
                CommandLine.Write(Environment.NewLine);
                text = null;
                return AnswerKind.Cancel;
            }
            text = a.Trim();
            if (string.Equals(text, CommandLine.CancelAnswer, StringComparison.OrdinalIgnoreCase))
                return AnswerKind.Cancel;
            if (text.Length == 0)
                return AnswerKind.Enter;
            string kw = keywords?.Match(text);
            if (kw != null)
            {
                text = kw;
                return AnswerKind.Keyword;
            }
            return AnswerKind.Text;
        }

        /// <summary>Parses "x,y" or "x,y,z".</summary>
        internal static bool TryParsePoint(string text, out Point3d point)
        {
            point = Point3d.Origin;
            if (string.IsNullOrEmpty(text))
                return false;
            string[] parts = text.Split(',');
            if (parts.Length < 2 || parts.Length > 3)
                return false;
            var v = new double[3];
            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return false;
            }
            point = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        private static bool TryParseHandle(string text, out Handle handle)
        {
            long value;
            if (long.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) && value > 0)
            {
                handle = new Handle(value);
                return true;
            }
            handle = default(Handle);
            return false;
        }

        private Point3d ToWorld(Point3d ucsPoint) => ucsPoint.TransformBy(CurrentUserCoordinateSystem);

        /// <summary>Reads a point (see the input rules); raises PointMonitor at it.</summary>
        internal PromptPointResult ReadPoint(string message, KeywordCollection keywords, bool allowArbitraryInput)
        {
            while (true)
            {
                string text;
                switch (Ask(message, keywords, out text))
                {
                    case AnswerKind.Cancel:
                        return new PromptPointResult(PromptStatus.Cancel, null, Point3d.Origin);
                    case AnswerKind.Enter:
                        return new PromptPointResult(PromptStatus.None, string.Empty, Point3d.Origin);
                    case AnswerKind.Keyword:
                        return new PromptPointResult(PromptStatus.Keyword, text, Point3d.Origin);
                }
                Point3d p;
                if (TryParsePoint(text, out p))
                {
                    RaisePointMonitor(ToWorld(p));
                    return new PromptPointResult(PromptStatus.OK, null, p);
                }
                if (allowArbitraryInput)
                    return new PromptPointResult(PromptStatus.Keyword, text, Point3d.Origin);
                CommandLine.Write("\nPoint or option keyword required." + Environment.NewLine);
            }
        }

        internal void RaisePointMonitor(Point3d worldPoint)
        {
            var handler = PointMonitor;
            if (handler == null)
                return;
            var picked = EntitiesUnder(worldPoint)
                .Select(e => new FullSubentityPath(new[] { e.ObjectId }))
                .ToArray();
            handler(this, new PointMonitorEventArgs(new InputPointContext(worldPoint, new ScreenlessViewportDraw(), picked)));
        }

        // ---- points, numbers, strings, keywords ----

        public PromptPointResult GetPoint(PromptPointOptions options) =>
            ReadPoint(options.FullMessage, options.Keywords, options.AllowArbitraryInput);

        public PromptPointResult GetPoint(string message) => ReadPoint(message, null, false);

        public PromptPointResult GetCorner(PromptCornerOptions options) => ReadPoint(options.FullMessage, options.Keywords, false);

        public PromptPointResult GetCorner(string message, Point3d basePoint) => ReadPoint(message, null, false);

        public PromptDoubleResult GetDistance(PromptDistanceOptions options) => ReadDouble(options.FullMessage, options.Keywords);

        public PromptDoubleResult GetDouble(string message) => ReadDouble(message, null);

        private static PromptDoubleResult ReadDouble(string message, KeywordCollection keywords)
        {
            while (true)
            {
                string text;
                switch (Ask(message, keywords, out text))
                {
                    case AnswerKind.Cancel:
                        return new PromptDoubleResult(PromptStatus.Cancel, null, 0);
                    case AnswerKind.Enter:
                        return new PromptDoubleResult(PromptStatus.None, string.Empty, 0);
                    case AnswerKind.Keyword:
                        return new PromptDoubleResult(PromptStatus.Keyword, text, 0);
                }
                double d;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    return new PromptDoubleResult(PromptStatus.OK, null, d);
                CommandLine.Write("\nRequires numeric value." + Environment.NewLine);
            }
        }

        public PromptIntegerResult GetInteger(string message)
        {
            while (true)
            {
                string text;
                switch (Ask(message, null, out text))
                {
                    case AnswerKind.Cancel:
                        return new PromptIntegerResult(PromptStatus.Cancel, null, 0);
                    case AnswerKind.Enter:
                        return new PromptIntegerResult(PromptStatus.None, string.Empty, 0);
                }
                int i;
                if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                    return new PromptIntegerResult(PromptStatus.OK, null, i);
                CommandLine.Write("\nRequires an integer value." + Environment.NewLine);
            }
        }

        /// <summary>Reads a string; Enter gives the empty string.</summary>
        public PromptResult GetString(string message)
        {
            string text;
            if (Ask(message, null, out text) == AnswerKind.Cancel)
                return new PromptResult(PromptStatus.Cancel, null);
            return new PromptResult(PromptStatus.OK, text);
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                string text;
                switch (Ask(options.FullMessage, options.Keywords, out text))
                {
                    case AnswerKind.Cancel:
                        return new PromptResult(PromptStatus.Cancel, null);
                    case AnswerKind.Enter:
                        if (!string.IsNullOrEmpty(options.Keywords.Default))
                            return new PromptResult(PromptStatus.OK, options.Keywords.Default);
                        return new PromptResult(PromptStatus.None, string.Empty);
                    case AnswerKind.Keyword:
                        return new PromptResult(PromptStatus.OK, text);
                }
                if (options.AllowArbitraryInput)
                    return new PromptResult(PromptStatus.OK, text);
                CommandLine.Write("\nInvalid option keyword." + Environment.NewLine);
            }
        }

        // ---- entities ----

        public PromptEntityResult GetEntity(string message) => GetEntity(new PromptEntityOptions(message));

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string text;
                switch (Ask(options.FullMessage, options.Keywords, out text))
                {
                    case AnswerKind.Cancel:
                        return new PromptEntityResult(PromptStatus.Cancel, null, ObjectId.Null, Point3d.Origin);
                    case AnswerKind.Enter:
                        return new PromptEntityResult(PromptStatus.None, string.Empty, ObjectId.Null, Point3d.Origin);
                    case AnswerKind.Keyword:
                        return new PromptEntityResult(PromptStatus.Keyword, text, ObjectId.Null, Point3d.Origin);
                }
                Entity picked;
                Point3d pickedPoint;
                Func<Entity, bool> usable = e => options.AllowObjectOnLockedLayer || !OnLockedLayer(e);
                if (!TryPick(text, usable, out picked, out pickedPoint))
                    continue;
                if (!options.IsAllowed(picked.GetType()))
                {
                    CommandLine.Write((options.RejectMessage ?? "\nThe object is not of an allowed type.") + Environment.NewLine);
                    continue;
                }
                return new PromptEntityResult(PromptStatus.OK, null, picked.ObjectId, pickedPoint);
            }
        }

        public PromptNestedEntityResult GetNestedEntity(string message)
        {
            PromptNestedEntityResult result = null;
            while (result == null)
            {
                string text;
                switch (Ask(message, null, out text))
                {
                    case AnswerKind.Cancel:
                        result = new PromptNestedEntityResult(PromptStatus.Cancel, null, ObjectId.Null, Point3d.Origin, null);
                        continue;
                    case AnswerKind.Enter:
                        result = new PromptNestedEntityResult(PromptStatus.None, string.Empty, ObjectId.Null, Point3d.Origin, null);
                        continue;
                }
                Entity picked;
                Point3d pickedPoint;
                if (!TryPick(text, e => true, out picked, out pickedPoint))
                    continue;
                var containers = new List<ObjectId>();
                Point3d ucsPoint;
                if (TryParsePoint(text, out ucsPoint))
                    picked = PickNested(picked, ToWorld(ucsPoint), containers);
                else
                    picked = ContainersOfHandlePick(picked, containers);
                containers.Reverse();
                result = new PromptNestedEntityResult(PromptStatus.OK, null, picked.ObjectId, pickedPoint, containers.ToArray());
            }
            PromptedForNestedEntity?.Invoke(this, new PromptNestedEntityResultEventArgs(result));
            return result;
        }

        /// <summary>
        /// Picks by a point or a handle (see the input rules). On a miss or bad text writes a message and returns false.
        /// </summary>
        private bool TryPick(string text, Func<Entity, bool> usable, out Entity picked, out Point3d pickedPoint)
        {
            picked = null;
            pickedPoint = Point3d.Origin;
            Point3d p;
            Handle h;
            if (TryParsePoint(text, out p))
            {
                Point3d w = ToWorld(p);
                RaisePointMonitor(w);
                picked = EntitiesUnder(w).LastOrDefault(usable);
                if (picked == null)
                {
                    CommandLine.Write("\nNothing found." + Environment.NewLine);
                    return false;
                }
                pickedPoint = p;
                return true;
            }
            if (TryParseHandle(text, out h))
            {
                ObjectId id = Db.GetObjectId(false, h, 0);
                picked = id.IsNull ? null : Db.Get<Entity>(id);
                if (picked == null || picked.IsErased || !usable(picked))
                {
                    CommandLine.Write("\nNo entity has handle " + text + "." + Environment.NewLine);
                    picked = null;
                    return false;
                }
                pickedPoint = RepresentativePoint(picked);
                return true;
            }
            CommandLine.Write("\nInvalid selection: give a point x,y or a handle." + Environment.NewLine);
            return false;
        }

        /// <summary>The point a pick by handle is taken at: the curve's point closest to its extents' center, else that center.</summary>
        private static Point3d RepresentativePoint(Entity e)
        {
            var ext = EntityFinder.ExtentsOf(e);
            if (ext == null)
                return Point3d.Origin;
            Point3d a = ext.Value.MinPoint, b = ext.Value.MaxPoint;
            var center = new Point3d((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
            var curve = e as Curve;
            if (curve != null)
            {
                try
                {
                    return curve.GetClosestPointTo(center, false);
                }
                catch (System.Exception)
                {
                }
            }
            return center;
        }

        /// <summary>Non-erased entities of the current space under the pick box at a world point, in drawing order.</summary>
        private List<Entity> EntitiesUnder(Point3d worldPoint)
        {
            var db = Db;
            if (db == null)
                return new List<Entity>();
            return EntityFinder.EntitiesOf(db, db.CurrentSpaceId).Where(e => EntityFinder.UnderPick(e, worldPoint, Aperture)).ToList();
        }

        /// <summary>Goes into block references under the point; adds the references passed, outermost first.</summary>
        private Entity PickNested(Entity picked, Point3d worldPoint, List<ObjectId> containers)
        {
            var db = Db;
            while (picked is BlockReference)
            {
                var br = (BlockReference)picked;
                Entity attribute = null;
                foreach (ObjectId attId in br.AttributeCollection)
                {
                    var att = db.Get<Entity>(attId);
                    if (att != null && !att.IsErased && EntityFinder.UnderPick(att, worldPoint, Aperture))
                        attribute = att;
                }
                if (attribute != null)
                {
                    containers.Add(br.ObjectId);
                    return attribute;
                }
                Point3d local = worldPoint.TransformBy(br.BlockTransform.Inverse());
                Entity inner = EntityFinder.EntitiesOf(db, br.BlockTableRecord)
                    .LastOrDefault(e => EntityFinder.UnderPick(e, local, Aperture));
                if (inner == null)
                    break;
                containers.Add(br.ObjectId);
                picked = inner;
                worldPoint = local;
            }
            return picked;
        }

        /// <summary>
        /// For an entity given by handle: the block references of the current space (and further out) that hold it,
        /// outermost first (the first reference found at each level).
        /// </summary>
        private Entity ContainersOfHandlePick(Entity picked, List<ObjectId> containers)
        {
            var db = Db;
            ObjectId ownerId = picked.OwnerId;
            var chain = new List<ObjectId>();
            for (int guard = 0; guard < 32; guard++)
            {
                var attOwner = db.Get<BlockReference>(ownerId);
                if (attOwner != null)
                {
                    chain.Add(attOwner.ObjectId);
                    ownerId = attOwner.OwnerId;
                    continue;
                }
                var space = db.Get<BlockTableRecord>(ownerId);
                if (space == null || space.IsLayout)
                    break;
                ObjectId blockId = ownerId;
                var reference = db.AllObjects.OfType<BlockReference>()
                    .FirstOrDefault(r => !r.IsErased && r.BlockTableRecord == blockId && r.Database == db);
                if (reference == null)
                    break;
                chain.Add(reference.ObjectId);
                ownerId = reference.OwnerId;
            }
            chain.Reverse();
            containers.AddRange(chain);
            return picked;
        }

        private static bool OnLockedLayer(Entity e)
        {
            var layer = e.Database?.Get<LayerTableRecord>(e.LayerId);
            return layer != null && layer.IsLocked;
        }

        // ---- selection ----

        public PromptSelectionResult GetSelection(PromptSelectionOptions options) => GetSelection(options, null);

        public PromptSelectionResult GetSelection(SelectionFilter filter) => GetSelection(new PromptSelectionOptions(), filter);

        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            var db = Db;
            if (_implied.Length > 0)
            {
                var ids = _implied.Where(id => Matches(db, id, filter)).ToArray();
                SetImpliedSelection(new ObjectId[0]);
                return Result(ids);
            }
            while (true)
            {
                string text;
                string message = string.IsNullOrEmpty(options.MessageForAdding) ? "\nSelect objects: " : options.MessageForAdding;
                switch (Ask(message, null, out text))
                {
                    case AnswerKind.Cancel:
                        return new PromptSelectionResult(PromptStatus.Cancel, null);
                    case AnswerKind.Enter:
                        return new PromptSelectionResult(PromptStatus.None, null);
                }
                List<ObjectId> selected;
                if (TryReadSelection(text, filter, options.SingleOnly, out selected))
                {
                    CommandLine.Write(string.Format(CultureInfo.InvariantCulture, "\n{0} found" + Environment.NewLine, selected.Count));
                    return Result(selected);
                }
            }
        }

        /// <summary>Reads the items of a selection answer; false (with a message) on bad text.</summary>
        private bool TryReadSelection(string text, SelectionFilter filter, bool singleOnly, out List<ObjectId> selected)
        {
            var db = Db;
            selected = new List<ObjectId>();
            var tokens = new List<string>(text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            for (int i = 0; i < tokens.Count; i++)
            {
                string t = tokens[i];
                bool window = string.Equals(t, "w", StringComparison.OrdinalIgnoreCase);
                bool crossing = string.Equals(t, "c", StringComparison.OrdinalIgnoreCase);
                if (window || crossing)
                {
                    while (tokens.Count < i + 3)
                    {
                        string more;
                        if (Ask(tokens.Count == i + 1 ? "\nFirst corner: " : "\nOther corner: ", null, out more) != AnswerKind.Text)
                        {
                            CommandLine.Write("\nSelection ended: a window needs two corners." + Environment.NewLine);
                            return false;
                        }
                        tokens.AddRange(more.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    Point3d p1, p2;
                    if (!TryParsePoint(tokens[i + 1], out p1) || !TryParsePoint(tokens[i + 2], out p2))
                    {
                        CommandLine.Write("\nInvalid window corners: " + tokens[i + 1] + " " + tokens[i + 2] + Environment.NewLine);
                        return false;
                    }
                    i += 2;
                    Point3d min, max;
                    Box(ToWorld(p1), ToWorld(p2), out min, out max);
                    selected.AddRange(EntityFinder.EntitiesOf(db, db.CurrentSpaceId)
                        .Where(e => window ? EntityFinder.InsideWindow(e, min, max) : EntityFinder.CrossesWindow(e, min, max))
                        .Where(e => filter == null || filter.Matches(e))
                        .Select(e => e.ObjectId));
                }
                else
                {
                    Handle h;
                    ObjectId id = TryParseHandle(t, out h) ? db.GetObjectId(false, h, 0) : ObjectId.Null;
                    var e = id.IsNull ? null : db.Get<Entity>(id);
                    if (e == null || e.IsErased)
                    {
                        CommandLine.Write("\nInvalid selection: " + t + " (give handles, or w / c and two corners)." + Environment.NewLine);
                        return false;
                    }
                    if (filter == null || filter.Matches(e))
                        selected.Add(id);
                }
                if (singleOnly)
                    break;
            }
            return true;
        }

        private static PromptSelectionResult Result(IEnumerable<ObjectId> ids)
        {
            var set = new IdSelectionSet(ids);
            return set.Count == 0
                ? new PromptSelectionResult(PromptStatus.Error, null)
                : new PromptSelectionResult(PromptStatus.OK, set);
        }

        private static bool Matches(Database db, ObjectId id, SelectionFilter filter)
        {
            var e = db?.Get<Entity>(id);
            if (e == null || e.IsErased)
                return false;
            return filter == null || filter.Matches(e);
        }

        private static void Box(Point3d a, Point3d b, out Point3d min, out Point3d max)
        {
            min = new Point3d(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
            max = new Point3d(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        }

        /// <summary>Every entity of the drawing's layouts (model space and paper spaces).</summary>
        public PromptSelectionResult SelectAll() => SelectAll(null);

        /// <summary>Every entity of the drawing's layouts (model space and paper spaces) that meets the filter.</summary>
        public PromptSelectionResult SelectAll(SelectionFilter filter)
        {
            var db = Db;
            return Result(EntityFinder.EntitiesOfAllLayouts(db).Where(e => filter == null || filter.Matches(e)).Select(e => e.ObjectId));
        }

        public PromptSelectionResult SelectCrossingWindow(Point3d pointPair1, Point3d pointPair2) =>
            SelectCrossingWindow(pointPair1, pointPair2, null);

        /// <summary>Entities of the current space that touch the box of the two corners (UCS) and meet the filter.</summary>
        public PromptSelectionResult SelectCrossingWindow(Point3d pointPair1, Point3d pointPair2, SelectionFilter filter)
        {
            var db = Db;
            Point3d min, max;
            Box(ToWorld(pointPair1), ToWorld(pointPair2), out min, out max);
            return Result(EntityFinder.EntitiesOf(db, db.CurrentSpaceId)
                .Where(e => EntityFinder.CrossesWindow(e, min, max) && (filter == null || filter.Matches(e)))
                .Select(e => e.ObjectId));
        }

        /// <summary>Entities of the current space inside or crossing the polygon (UCS) that meet the filter.</summary>
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon, SelectionFilter filter)
        {
            var db = Db;
            var poly = polygon.Cast<Point3d>().Select(ToWorld).ToList();
            return Result(EntityFinder.EntitiesOf(db, db.CurrentSpaceId)
                .Where(e => EntityFinder.CrossesPolygon(e, poly) && (filter == null || filter.Matches(e)))
                .Select(e => e.ObjectId));
        }

        /// <summary>Entities of the current space wholly inside the polygon (UCS).</summary>
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon)
        {
            var db = Db;
            var poly = polygon.Cast<Point3d>().Select(ToWorld).ToList();
            return Result(EntityFinder.EntitiesOf(db, db.CurrentSpaceId)
                .Where(e => EntityFinder.InsidePolygon(e, poly))
                .Select(e => e.ObjectId));
        }

        /// <summary>The implied (pick-first) selection: Error when there is none.</summary>
        public PromptSelectionResult SelectImplied()
        {
            var db = Db;
            return Result(_implied.Where(id => Matches(db, id, null)));
        }

        public void SetImpliedSelection(ObjectId[] selectedObjects)
        {
            var ids = (selectedObjects ?? new ObjectId[0]).Distinct().ToArray();
            bool changed = !ids.SequenceEqual(_implied);
            _implied = ids;
            if (changed)
                _document.OnImpliedSelectionChanged();
        }

        public void SetImpliedSelection(SelectionSet selectionSet) =>
            SetImpliedSelection(selectionSet == null ? new ObjectId[0] : selectionSet.GetObjectIds());

        // ---- drag ----

        /// <summary>Reads one point, calls the callback once at it and returns the point.</summary>
        public PromptPointResult Drag(SelectionSet selection, string message, DragCallback callback)
        {
            PromptPointResult r = ReadPoint(message, null, false);
            if (r.Status == PromptStatus.OK && callback != null)
            {
                Matrix3d m = Matrix3d.Identity;
                if (callback(r.Value, ref m) == SamplerStatus.Cancel)
                    return new PromptPointResult(PromptStatus.Cancel, null, r.Value);
            }
            return r;
        }

        /// <summary>Calls the jig's sampler once (it reads one point) and, when it reports OK, the jig's update once.</summary>
        public PromptResult Drag(Jig jig)
        {
            var prompts = new EditorJigPrompts(this);
            SamplerStatus status = jig.Sampler(prompts);
            PromptResult acquired = prompts.LastResult;
            if (acquired != null && acquired.Status != PromptStatus.OK)
                return new PromptResult(acquired.Status, acquired.StringResult);
            if (status == SamplerStatus.Cancel)
                return new PromptResult(PromptStatus.Cancel, null);
            if (status == SamplerStatus.OK)
                jig.UpdateAfterSample();
            var point = acquired as PromptPointResult;
            return new PromptPointResult(PromptStatus.OK, null, point == null ? Point3d.Origin : point.Value);
        }
    }
}
