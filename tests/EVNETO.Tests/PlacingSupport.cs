using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.GUI;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>A block reference of the active drawing, as the placing tests look at it.</summary>
    public sealed class PlacedSymbol
    {
        public string Handle;
        public string Block;
        public Point3d Position;
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        public List<string> XDataApps = new List<string>();
    }

    /// <summary>
    /// What the placing tests share: a page to work on, a small symbol library of the tests' own, wires drawn with
    /// InsertSegment, symbols placed with InsertSymbol, and views of the active drawing and the work DB.
    /// </summary>
    public static class Placing
    {
        /// <summary>The tests' symbol library (User.ini [Symbol] 1).</summary>
        public static readonly string SymbolFolder = Path.Combine(HostSession.AppDataRoot, "placing-symbols");

        /// <summary>A new project with one page made through the project tree; the page is the active drawing.</summary>
        public static PageNode NewPage(HostSession session)
        {
            HostSession.OnHost(MakeLibrary);
            return ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Placing"), 1).Pages[0];
        }

        private static void MakeLibrary()
        {
            if (Directory.Exists(SymbolFolder))
                return;
            MakeSymbol("Relay", 2, (tr, db) => Register("RegisterAsOrdinaryCircuitSymbol", tr, db, false));
            MakeSymbol("Lamp", 3, (tr, db) => Register("RegisterAsOrdinaryCircuitSymbol", tr, db, false));
            new EVNETO.Common.Ini.IniFile(EVNETO.Common.Ini.IniFile.FileKind.User).SetValue("Symbol", "1", SymbolFolder);
        }

        /// <summary>
        /// A circuit symbol drawing: a circle between two wire stubs, connection points 5 left and right of the base
        /// point, terminals 1 and 2, and the usual attributes; marked as a symbol by the plug-in's own registration.
        /// </summary>
        private static void MakeSymbol(string name, double radius, Func<Transaction, Database, bool> register)
        {
            Directory.CreateDirectory(SymbolFolder);
            using (var db = new Database(true, true))
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                    Action<Entity> add = e => { ms.AppendEntity(e); tr.AddNewlyCreatedDBObject(e, true); };
                    add(new Line(new Point3d(-5, 0, 0), new Point3d(-radius, 0, 0)));
                    add(new Line(new Point3d(radius, 0, 0), new Point3d(5, 0, 0)));
                    add(new Circle(Point3d.Origin, Vector3d.ZAxis, radius));
                    Action<string, double, double, string, bool> att = (tag, x, y, text, invisible) =>
                        add(new AttributeDefinition(new Point3d(x, y, 0), text, tag, tag, ObjectId.Null) { Height = 2.5, Invisible = invisible });
                    att("TAG", -3, 4, "", false);
                    att("LOCATION", -3, 7, "", true);
                    att("MAKER", -3, -5, "", true);
                    att("CATALOGNO", -3, -8, "", true);
                    att("TERMINAL01", -5, 1, "1", false);
                    att("TERMINAL02", 4, 1, "2", false);
                    att("POINT01L", -5, 0, "", true);
                    att("POINT02R", 5, 0, "", true);
                    register(tr, db);
                    tr.Commit();
                }
                db.SaveAs(Path.Combine(SymbolFolder, name + ".dwg"), DwgVersion.Current);
            }
        }

        /// <summary>Marks a drawing as a symbol through the plug-in's own registration, as its Reg* commands do.</summary>
        private static bool Register(string method, Transaction tr, Database db, params object[] args)
        {
            var type = typeof(SystemManager).Assembly.GetType("EVNETO.Common.Utility.DwgDictionaryUtils");
            return (bool)type.GetMethod(method).Invoke(null, new object[] { tr, db }.Concat(args).ToArray());
        }

        /// <summary>Draws a wire with InsertSegment.</summary>
        public static void DrawWire(HostSession session, string from, string to)
        {
            session.Run("InsertSegment\n" + from + "\n" + to + "\n\n");
        }

        /// <summary>
        /// Places a symbol of the library with InsertSymbol: picks it in FormInsertSymbol, places it at the point and
        /// fills the attribute dialog (FormEditPageSymbol) with the given values. Returns the new symbol's handle.
        /// </summary>
        public static string InsertSymbol(HostSession session, string symbol, string at, IDictionary<string, string> values)
        {
            var before = Symbols().Select(s => s.Handle).ToList();
            ChooseSymbol(symbol);
            HostSession.AnswerDialog<FormEditPageSymbol>(f =>
            {
                SetAttributes(f, values);
                Press(f, "btnOK");
            });
            session.Run("InsertSymbol\n" + at + "\n");
            return Symbols().Select(s => s.Handle).Except(before).Single();
        }

        /// <summary>Answers the next FormInsertSymbol: the library's folder, then the symbol, then its menu item "insert".</summary>
        public static void ChooseSymbol(string symbol)
        {
            HostSession.AnswerDialog<FormInsertSymbol>(f =>
            {
                var tree = Field<TreeView>(f, "treeView");
                tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == SymbolFolder);
                Field<ListView>(f, "lvSymbols").Items.Cast<ListViewItem>().First(i => i.Text == symbol).Selected = true;
                Field<ToolStripItem>(f, "menuFileOperationsInsertSymbol").PerformClick();
            });
        }

        /// <summary>Types values into the attribute grid of FormEditPageSymbol.</summary>
        public static void SetAttributes(FormEditPageSymbol f, IDictionary<string, string> values)
        {
            var grid = Field<DataGridView>(f, "gridAtt");
            foreach (var kv in values)
            {
                var row = grid.Rows.Cast<DataGridViewRow>().First(r => f.GetCell(r, "ClmTag") == kv.Key);
                f.SetCell(row, "ClmTextString", kv.Value);
            }
        }

        public static void Press(Form f, string button)
        {
            Field<Button>(f, button).PerformClick();
        }

        public static T Field<T>(object o, string name) where T : class
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        private static readonly string[] SymbolApps = { "CircuitSymbol", "CircuitWireSymbol", "DeviceSymbol", "WatariSymbol", "StretchCircuitSymbol", "SimpleTwistSymbol", "DuctDeviceSymbol", "RailDeviceSymbol" };

        /// <summary>The symbols (block references carrying a symbol kind's XData) of the active drawing's model space.</summary>
        public static List<PlacedSymbol> Symbols()
        {
            return HostSession.OnHost(() =>
            {
                var list = new List<PlacedSymbol>();
                var db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    foreach (var e in ModelSpace(tr, db).OfType<BlockReference>())
                    {
                        var s = new PlacedSymbol { Handle = e.Handle.ToString(), Block = e.Name, Position = e.Position };
                        foreach (ObjectId a in e.AttributeCollection)
                        {
                            var ar = (AttributeReference)tr.GetObject(a, OpenMode.ForRead);
                            s.Attributes[ar.Tag] = ar.TextString;
                        }
                        if (e.XData != null)
                            s.XDataApps.AddRange(e.XData.AsArray().Where(v => v.TypeCode == (int)DxfCode.ExtendedDataRegAppName).Select(v => (string)v.Value));
                        if (s.XDataApps.Intersect(SymbolApps).Any())
                            list.Add(s);
                    }
                }
                return list;
            });
        }

        /// <summary>The wires (lines carrying Segment XData) of the active drawing, "(x,y,z)-(x,y,z)", in order.</summary>
        public static string[] Wires()
        {
            return HostSession.OnHost(() =>
            {
                var db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    return ModelSpace(tr, db).OfType<Line>()
                        .Where(l => l.XData != null && l.XData.AsArray().Any(v => v.TypeCode == (int)DxfCode.ExtendedDataRegAppName && (string)v.Value == "Segment"))
                        .Select(l => l.StartPoint.X <= l.EndPoint.X ? l.StartPoint + "-" + l.EndPoint : l.EndPoint + "-" + l.StartPoint)
                        .OrderBy(s => s, StringComparer.Ordinal).ToArray();
                }
            });
        }

        private static IEnumerable<Entity> ModelSpace(Transaction tr, Database db)
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            foreach (ObjectId id in ms)
            {
                var e = tr.GetObject(id, OpenMode.ForRead) as Entity;
                if (e != null && !e.IsErased)
                    yield return e;
            }
        }

        /// <summary>Saves the page as the project tree does, which writes its objects to the work DB.</summary>
        public static void Save(PageNode page)
        {
            HostSession.OnHost(() => page.Save());
        }

        /// <summary>Rows of the page's work DB, each as its values joined by '|'.</summary>
        public static string[] Query(PageNode page, string sql, object p = null)
        {
            string path = HostSession.OnHost(() => SystemManager.Instance.ProjectTreeManager.GetWorkDBPath(page.Id.GetParentProjectId()));
            using (var c = new SQLiteConnection("Data Source=" + path))
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = sql;
                if (p != null)
                    cmd.Parameters.AddWithValue("@p", p);
                var rows = new List<string>();
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(k => Convert.ToString(r.GetValue(k), System.Globalization.CultureInfo.InvariantCulture))));
                return rows.ToArray();
            }
        }
    }
}
