// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): selection sets and selection filters, and how the
// editor finds entities (filter evaluation, window / crossing / polygon tests, picks).
//
// A SelectionFilter is a list of TypedValues, all of which must hold (AND), except inside operator groups:
//   (-4 "<OR") ... (-4 "OR>"), (-4 "<AND") ... (-4 "AND>"), (-4 "<NOT") one term (-4 "NOT>"), (-4 "<XOR") two terms (-4 "XOR>").
// Terms: 0 (DxfCode.Start) the entity's DXF class name (RXClass.DxfName: LINE, INSERT, LWPOLYLINE, TEXT, ...);
//        8 (LayerName) the layer name; 1001 (ExtendedDataRegAppName) an application the entity has XData of;
//        410 (LayoutName) the name of the layout whose space holds the entity ("Model" for model space);
//        5 (Handle) the entity's handle.
// Text values are matched ignoring case, with wildcards: "," separates alternatives, "*" any text, "?" one
// character, "#" a digit, "@" a letter, "." a character that is neither, "[...]" / "[~...]" a character class,
// "~" at the start negates, "`" takes the next character as it is.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.EditorInput
{
    /// <summary>An object of a selection set.</summary>
    public class SelectedObject
    {
        internal SelectedObject(ObjectId objectId)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }

    /// <summary>A set of selected objects, in the order they were selected.</summary>
    public abstract class SelectionSet : IEnumerable
    {
        internal SelectionSet() { }

        public abstract int Count { get; }

        public abstract ObjectId[] GetObjectIds();

        /// <summary>Enumerates <see cref="SelectedObject"/>s.</summary>
        public abstract IEnumerator GetEnumerator();

        public static SelectionSet FromObjectIds(ObjectId[] ids) => new IdSelectionSet(ids);
    }

    /// <summary>The stand-in's selection set: a list of ids without duplicates.</summary>
    internal sealed class IdSelectionSet : SelectionSet
    {
        private readonly ObjectId[] _ids;

        internal IdSelectionSet(IEnumerable<ObjectId> ids)
        {
            _ids = (ids ?? Enumerable.Empty<ObjectId>()).Distinct().ToArray();
        }

        public override int Count => _ids.Length;

        public override ObjectId[] GetObjectIds() => (ObjectId[])_ids.Clone();

        public override IEnumerator GetEnumerator() => _ids.Select(id => new SelectedObject(id)).GetEnumerator();
    }

    /// <summary>Conditions that selected entities must meet (see the top of this file).</summary>
    public sealed class SelectionFilter
    {
        private readonly TypedValue[] _values;
        private Term _root;

        public SelectionFilter(TypedValue[] value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            _values = (TypedValue[])value.Clone();
        }

        public TypedValue[] GetFilter() => (TypedValue[])_values.Clone();

        /// <summary>True when the entity meets the filter.</summary>
        internal bool Matches(Entity entity)
        {
            if (_root == null)
                _root = Parse(_values);
            return _root.Eval(entity);
        }

        // ---- parsing ----

        private abstract class Term
        {
            public abstract bool Eval(Entity e);
        }

        private sealed class Group : Term
        {
            public string Op;
            public readonly List<Term> Items = new List<Term>();

            public override bool Eval(Entity e)
            {
                switch (Op)
                {
                    case "OR": return Items.Any(t => t.Eval(e));
                    case "NOT": return !Items.All(t => t.Eval(e));
                    case "XOR": return Items.Count(t => t.Eval(e)) == 1;
                    default: return Items.All(t => t.Eval(e));
                }
            }
        }

        private sealed class Condition : Term
        {
            public TypedValue Value;

            public override bool Eval(Entity e) => EntityFinder.MeetsCondition(e, Value);
        }

        private static Term Parse(TypedValue[] values)
        {
            var root = new Group { Op = "AND" };
            var stack = new Stack<Group>();
            stack.Push(root);
            foreach (TypedValue tv in values)
            {
                if (tv.TypeCode == (short)DxfCode.Operator)
                {
                    string op = Convert.ToString(tv.Value).Trim().ToUpperInvariant();
                    if (op.StartsWith("<"))
                    {
                        var g = new Group { Op = op.Substring(1) };
                        stack.Peek().Items.Add(g);
                        stack.Push(g);
                    }
                    else if (op.EndsWith(">") && stack.Count > 1 && stack.Peek().Op == op.Substring(0, op.Length - 1))
                    {
                        stack.Pop();
                    }
                    else
                    {
                        throw new Runtime.Exception(ErrorStatus.InvalidInput, "Bad selection filter operator: " + tv.Value);
                    }
                }
                else
                {
                    stack.Peek().Items.Add(new Condition { Value = tv });
                }
            }
            if (stack.Count != 1)
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "Unbalanced selection filter operators.");
            return root;
        }
    }

    /// <summary>Finds entities of a drawing for the editor: filters, windows, polygons and picks.</summary>
    internal static class EntityFinder
    {
        // ---- filter conditions ----

        internal static bool MeetsCondition(Entity e, TypedValue tv)
        {
            switch (tv.TypeCode)
            {
                case (short)DxfCode.Start:
                    return WildcardMatch(DxfName(e), Convert.ToString(tv.Value));
                case (short)DxfCode.LayerName:
                    return WildcardMatch(e.Layer ?? string.Empty, Convert.ToString(tv.Value));
                case (short)DxfCode.ExtendedDataRegAppName:
                    return XDataAppNames(e).Any(app => WildcardMatch(app, Convert.ToString(tv.Value)));
                case (short)DxfCode.LayoutName:
                    return WildcardMatch(LayoutName(e), Convert.ToString(tv.Value));
                case (short)DxfCode.Handle:
                    return string.Equals(e.Handle.ToString(), HandleText(tv.Value), StringComparison.OrdinalIgnoreCase);
                default:
                    throw new Runtime.Exception(ErrorStatus.InvalidInput, "The stand-in's selection filters do not take group code " + tv.TypeCode + ".");
            }
        }

        private static string HandleText(object value)
        {
            if (value is Handle)
                return value.ToString();
            string s = Convert.ToString(value).Trim().TrimStart('0');
            return s.Length > 0 ? s : "0";
        }

        /// <summary>DXF name of the entity's host class (a class of the plug-in is named by its nearest host base).</summary>
        internal static string DxfName(Entity e)
        {
            Type t = e.GetType();
            while (t.BaseType != null && t.Assembly != typeof(Entity).Assembly)
                t = t.BaseType;
            return RXObject.GetClass(t).DxfName;
        }

        private static IEnumerable<string> XDataAppNames(Entity e)
        {
            if (e._xdata == null)
                yield break;
            foreach (TypedValue tv in e._xdata)
                if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                    yield return Convert.ToString(tv.Value);
        }

        private static string LayoutName(Entity e)
        {
            Database db = e.Database;
            var space = db?.Get<BlockTableRecord>(e.OwnerId);
            if (space == null || !space.IsLayout)
                return string.Empty;
            if (string.Equals(space.Name, BlockTableRecord.ModelSpace, StringComparison.OrdinalIgnoreCase))
                return "Model";
            var layout = db.Get<Layout>(space.LayoutId);
            return layout?.LayoutName ?? string.Empty;
        }

        private static readonly Dictionary<string, Regex> s_patterns = new Dictionary<string, Regex>();

        /// <summary>Matches a text against a wildcard pattern (see the top of this file), ignoring case.</summary>
        internal static bool WildcardMatch(string text, string pattern)
        {
            if (pattern == null)
                return false;
            Regex re;
            lock (s_patterns)
            {
                if (!s_patterns.TryGetValue(pattern, out re))
                {
                    re = new Regex(WildcardToRegex(pattern), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    s_patterns.Add(pattern, re);
                }
            }
            return re.IsMatch(text ?? string.Empty);
        }

        private static string WildcardToRegex(string pattern)
        {
            var alternatives = new List<string>();
            var cur = new StringBuilder();
            bool negate = false;
            bool start = true;
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (start && c == '~')
                {
                    negate = true;
                    start = false;
                    continue;
                }
                start = false;
                switch (c)
                {
                    case '`':
                        if (i + 1 < pattern.Length)
                            cur.Append(Regex.Escape(pattern[++i].ToString()));
                        break;
                    case ',':
                        alternatives.Add(Wrap(cur.ToString(), negate));
                        cur.Clear();
                        negate = false;
                        start = true;
                        break;
                    case '*': cur.Append(".*"); break;
                    case '?': cur.Append("."); break;
                    case '#': cur.Append("[0-9]"); break;
                    case '@': cur.Append("[A-Za-z]"); break;
                    case '.': cur.Append("[^A-Za-z0-9]"); break;
                    case '[':
                        {
                            int end = pattern.IndexOf(']', i + 1);
                            if (end < 0)
                            {
                                cur.Append(Regex.Escape("["));
                                break;
                            }
                            string cls = pattern.Substring(i + 1, end - i - 1);
                            bool not = cls.StartsWith("~");
                            if (not)
                                cls = cls.Substring(1);
                            cur.Append(not ? "[^" : "[").Append(cls.Replace("\\", "\\\\").Replace("^", "\\^")).Append("]");
                            i = end;
                            break;
                        }
                    default:
                        cur.Append(Regex.Escape(c.ToString()));
                        break;
                }
            }
            alternatives.Add(Wrap(cur.ToString(), negate));
            return string.Join("|", alternatives);
        }

        private static string Wrap(string body, bool negate) => negate ? "^(?!(?:" + body + ")$).*$" : "^(?:" + body + ")$";

        // ---- where entities are ----

        /// <summary>The non-erased entities of one space (block table record), in drawing order.</summary>
        internal static IEnumerable<Entity> EntitiesOf(Database db, ObjectId spaceId)
        {
            var space = db.Get<BlockTableRecord>(spaceId);
            if (space == null)
                yield break;
            foreach (ObjectId id in space)
            {
                var e = db.Get<Entity>(id);
                if (e != null && !e.IsErased)
                    yield return e;
            }
        }

        /// <summary>The non-erased entities of every layout (model space and the paper spaces).</summary>
        internal static IEnumerable<Entity> EntitiesOfAllLayouts(Database db)
        {
            var table = db.Get<BlockTable>(db.BlockTableId);
            if (table == null)
                yield break;
            foreach (ObjectId spaceId in table)
            {
                var space = db.Get<BlockTableRecord>(spaceId);
                if (space == null || space.IsErased || !space.IsLayout)
                    continue;
                foreach (Entity e in EntitiesOf(db, spaceId))
                    yield return e;
            }
        }

        /// <summary>The entity's extents, or null when it has none.</summary>
        internal static Extents3d? ExtentsOf(Entity e)
        {
            try
            {
                return e.GeometricExtents;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        // ---- windows and polygons (x and y only) ----

        internal static bool InsideWindow(Entity e, Point3d min, Point3d max)
        {
            var ext = ExtentsOf(e);
            if (ext == null)
                return false;
            Point3d a = ext.Value.MinPoint, b = ext.Value.MaxPoint;
            return a.X >= min.X && a.Y >= min.Y && b.X <= max.X && b.Y <= max.Y;
        }

        internal static bool CrossesWindow(Entity e, Point3d min, Point3d max)
        {
            // A construction line has no ends: it touches the box wherever its whole line does.
            var xline = e as Xline;
            if (xline != null)
                return SegmentCrossesBox(xline.BasePoint, xline.SecondPoint, min, max, double.NegativeInfinity, double.PositiveInfinity);
            var ext = ExtentsOf(e);
            if (ext == null)
                return false;
            Point3d a = ext.Value.MinPoint, b = ext.Value.MaxPoint;
            if (a.X > max.X || b.X < min.X || a.Y > max.Y || b.Y < min.Y)
                return false;
            var line = e as Line;
            if (line != null)
                return SegmentCrossesBox(line.StartPoint, line.EndPoint, min, max);
            return true;
        }

        /// <summary>Whether the segment p-q touches the box (Liang-Barsky clipping in x and y).</summary>
        private static bool SegmentCrossesBox(Point3d p, Point3d q, Point3d min, Point3d max, double t0 = 0, double t1 = 1)
        {
            double dx = q.X - p.X, dy = q.Y - p.Y;
            double[] pp = { -dx, dx, -dy, dy };
            double[] qq = { p.X - min.X, max.X - p.X, p.Y - min.Y, max.Y - p.Y };
            for (int i = 0; i < 4; i++)
            {
                if (pp[i] == 0)
                {
                    if (qq[i] < 0)
                        return false;
                    continue;
                }
                double r = qq[i] / pp[i];
                if (pp[i] < 0)
                {
                    if (r > t1) return false;
                    if (r > t0) t0 = r;
                }
                else
                {
                    if (r < t0) return false;
                    if (r < t1) t1 = r;
                }
            }
            return true;
        }

        internal static bool InsidePolygon(Entity e, IList<Point3d> polygon)
        {
            foreach (Point3d c in Corners(e))
                if (!PointInPolygon(c, polygon))
                    return false;
            return Corners(e).Any();
        }

        internal static bool CrossesPolygon(Entity e, IList<Point3d> polygon)
        {
            var ext = ExtentsOf(e);
            if (ext == null)
                return false;
            var line = e as Line;
            Point3d[] pts = line != null
                ? new[] { line.StartPoint, line.EndPoint }
                : BoxCorners(ext.Value.MinPoint, ext.Value.MaxPoint);
            // A point of the shape inside the polygon, or the polygon's first point inside the shape's box,
            // or an edge of the shape crossing an edge of the polygon.
            if (pts.Any(pt => PointInPolygon(pt, polygon)))
                return true;
            if (line == null && polygon.Count > 0 && InBox(polygon[0], ext.Value.MinPoint, ext.Value.MaxPoint))
                return true;
            for (int i = 0; i < pts.Length; i++)
            {
                Point3d a = pts[i], b = pts[(i + 1) % pts.Length];
                if (line != null && i == 1)
                    break;
                for (int j = 0; j < polygon.Count; j++)
                    if (SegmentsCross(a, b, polygon[j], polygon[(j + 1) % polygon.Count]))
                        return true;
            }
            return false;
        }

        private static IEnumerable<Point3d> Corners(Entity e)
        {
            var line = e as Line;
            if (line != null)
                return new[] { line.StartPoint, line.EndPoint };
            var ext = ExtentsOf(e);
            return ext == null ? new Point3d[0] : BoxCorners(ext.Value.MinPoint, ext.Value.MaxPoint);
        }

        private static Point3d[] BoxCorners(Point3d a, Point3d b) => new[]
        {
            new Point3d(a.X, a.Y, 0), new Point3d(b.X, a.Y, 0), new Point3d(b.X, b.Y, 0), new Point3d(a.X, b.Y, 0),
        };

        private static bool InBox(Point3d p, Point3d min, Point3d max) => p.X >= min.X && p.X <= max.X && p.Y >= min.Y && p.Y <= max.Y;

        private static bool PointInPolygon(Point3d p, IList<Point3d> poly)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y)
                    && p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X)
                    inside = !inside;
            }
            return inside;
        }

        private static bool SegmentsCross(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            double d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
                return true;
            return (d1 == 0 && OnSegment(c, d, a)) || (d2 == 0 && OnSegment(c, d, b))
                || (d3 == 0 && OnSegment(a, b, c)) || (d4 == 0 && OnSegment(a, b, d));
        }

        private static double Cross(Point3d o, Point3d a, Point3d b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);

        private static bool OnSegment(Point3d a, Point3d b, Point3d p) =>
            Math.Min(a.X, b.X) <= p.X && p.X <= Math.Max(a.X, b.X) && Math.Min(a.Y, b.Y) <= p.Y && p.Y <= Math.Max(a.Y, b.Y);

        // ---- picks ----

        /// <summary>
        /// Whether the entity lies under the pick box of half size <paramref name="aperture"/> around the point:
        /// a curve when its closest point is within the box, another entity when its extents meet the box.
        /// </summary>
        internal static bool UnderPick(Entity e, Point3d pt, double aperture)
        {
            var min = new Point3d(pt.X - aperture, pt.Y - aperture, 0);
            var max = new Point3d(pt.X + aperture, pt.Y + aperture, 0);
            var ext = ExtentsOf(e);
            if (ext == null)
                return false;
            Point3d a = ext.Value.MinPoint, b = ext.Value.MaxPoint;
            if (a.X > max.X || b.X < min.X || a.Y > max.Y || b.Y < min.Y)
                return false;
            var curve = e as Curve;
            if (curve != null)
            {
                try
                {
                    Point3d c = curve.GetClosestPointTo(new Point3d(pt.X, pt.Y, a.Z), false);
                    return Math.Abs(c.X - pt.X) <= aperture && Math.Abs(c.Y - pt.Y) <= aperture;
                }
                catch (System.Exception)
                {
                    return true;
                }
            }
            return true;
        }
    }
}
