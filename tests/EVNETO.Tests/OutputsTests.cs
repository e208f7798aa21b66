using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.GUI;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>
    /// Symbols for the output jobs: small symbol drawings made with the plug-in's own registration code
    /// (DwgDictionaryUtils.RegisterAs*, as the Reg* commands do), placed on pages through the plug-in's own
    /// symbol-creation code (PageObjectFactory.CreatePageSymbolFromDwg in a page transaction, as InsertSymbol does).
    /// </summary>
    public static class OutputSupport
    {
        public static readonly string SymbolDir = Path.Combine(HostSession.AppDataRoot, "outputs-symbols");

        public static readonly string[] Tags = { "TAG", "LOCATION", "MAKER", "CATALOGNO", "MODEL", "XREF", "COMMENT1" };

        /// <summary>A symbol drawing of the given kind ("Coil", "ContactNO", "Device"), made once.</summary>
        public static string SymbolPath(string kind)
        {
            return SymbolPath(SymbolDir, Tags, kind);
        }

        /// <summary>A symbol drawing of the given kind with the given attribute tags, made once in the folder.</summary>
        public static string SymbolPath(string folder, string[] tags, string kind)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, kind + ".dwg");
            if (File.Exists(path))
                return path;
            using (var db = new Database(true, true))
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite);
                    var line = new Line(new Point3d(0, 0, 0), new Point3d(10, 0, 0));
                    ms.AppendEntity(line);
                    tr.AddNewlyCreatedDBObject(line, true);
                    double y = 5;
                    foreach (string tag in tags)
                    {
                        var def = new AttributeDefinition(new Point3d(0, y, 0), "", tag, tag, db.Textstyle);
                        def.Height = 2.5;
                        ms.AppendEntity(def);
                        tr.AddNewlyCreatedDBObject(def, true);
                        y += 3;
                    }
                    switch (kind)
                    {
                        case "Coil":
                            Internal("Common.Utility.DwgDictionaryUtils", "RegisterAsCoilCircuitSymbol", tr, db);
                            break;
                        case "ContactNO":
                            Internal("Common.Utility.DwgDictionaryUtils", "RegisterAsContactCircuitSymbol", tr, db, ContactType.SA_NO);
                            break;
                        default:
                            Internal("Common.Utility.DwgDictionaryUtils", "RegisterAsOrdinaryCircuitSymbol", tr, db, false);
                            break;
                    }
                    tr.Commit();
                }
                db.SaveAs(path, DwgVersion.Current);
            }
            return path;
        }

        /// <summary>
        /// Places a symbol on an open page at (x, y) with the given attribute values; returns its handle. Host thread.
        /// </summary>
        public static string Place(PageNode page, string kind, double x, double y, IDictionary<string, string> values)
        {
            return PlaceDrawing(page, SymbolPath(kind), x, y, values);
        }

        /// <summary>Places the symbol drawing on an open page at (x, y) with the given attribute values; returns its handle. Host thread.</summary>
        public static string PlaceDrawing(PageNode page, string blockPath, double x, double y, IDictionary<string, string> values)
        {
            Document doc = page.Open();
            string handle = null;
            using (doc.LockDocument())
            {
                var tm = PageTransactionManager.GetForCurrentPage(doc, page, false);
                tm.ExecuteThrowOnError((tran, db, pageId) =>
                {
                    var factory = new PageObjectFactory(tran, db, pageId);
                    PageSymbol symbol = factory.CreatePageSymbolFromDwg(doc.Editor.CurrentUserCoordinateSystem, blockPath, false);
                    var br = symbol.GetBlockReference(tran, db);
                    br.UpgradeOpen();
                    br.TransformBy(Matrix3d.Displacement(new Vector3d(x, y, 0)));
                    foreach (var attr in symbol.GetAttributeList(tran, db))
                    {
                        string value;
                        if (values.TryGetValue(attr.Tag, out value))
                        {
                            attr.UpgradeOpen();
                            attr.TextString = value;
                        }
                    }
                    handle = symbol.Handle;
                    return true;
                });
            }
            return handle;
        }

        /// <summary>Saves an open page (its objects go to the work DB on save). Host thread.</summary>
        public static void Save(PageNode page)
        {
            page.Save();
        }

        /// <summary>The attribute values of a block reference in a page drawing read from its file.</summary>
        public static Dictionary<string, string> AttributesInFile(string dwgPath, string handle)
        {
            return HostSession.OnHost(() =>
            {
                using (var db = new Database(false, true))
                {
                    db.ReadDwgFile(dwgPath, FileShare.Read, true, "");
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var br = (BlockReference)tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForRead);
                        var result = new Dictionary<string, string>();
                        foreach (ObjectId id in br.AttributeCollection)
                        {
                            var attr = (AttributeReference)tr.GetObject(id, OpenMode.ForRead);
                            result[attr.Tag] = attr.TextString;
                        }
                        return result;
                    }
                }
            });
        }

        /// <summary>Calls a static method of one of the plug-in's internal classes (EVNETO.&lt;type&gt;).</summary>
        public static object Internal(string type, string method, params object[] args)
        {
            var t = typeof(ExtendApplication).Assembly.GetType("EVNETO." + type, true);
            return t.GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                .First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(null, args);
        }

        /// <summary>
        /// Commits a value into a bound grid cell, as the grid does when the user leaves an edited cell.
        /// </summary>
        public static void CommitCell(DataGridView grid, DataGridViewRow row, string column, string text)
        {
            row.Cells[column].Value = text;
        }

        public static Dictionary<string, string> Values(string tag, string location = "", string maker = "", string catalog = "")
        {
            return new Dictionary<string, string> { { "TAG", tag }, { "LOCATION", location }, { "MAKER", maker }, { "CATALOGNO", catalog } };
        }
    }

    /// <summary>O1-O7: bulk edit, contact tables, cross-reference links, consistency check, reports, printing.</summary>
    [Collection("Host")]
    public class OutputsTests
    {
        private readonly HostSession session;

        public OutputsTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>A project with two pages: a coil K1 on page 1, its contact K1 and a device on page 2; all saved.</summary>
        private TestProject ProjectWithSymbols(string prefix, out string coil, out string contact)
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(prefix), 2);
            string c1 = null, c2 = null;
            HostSession.OnHost(() =>
            {
                c1 = OutputSupport.Place(project.Pages[0], "Coil", 50, 100, OutputSupport.Values("K1", "+A", "MK", "RY-1"));
                OutputSupport.Save(project.Pages[0]);
                c2 = OutputSupport.Place(project.Pages[1], "ContactNO", 80, 120, OutputSupport.Values("K1", "+A", "MK", "RY-1"));
                OutputSupport.Save(project.Pages[1]);
            });
            coil = c1;
            contact = c2;
            session.Run("");    // the tree follows the active page on idle; let it before the tests select
            return project;
        }

        [Fact]
        public void EditMultiSymbolsWritesTheChangedAttributesIntoThePages()
        {
            string coil, contact;
            var project = ProjectWithSymbols("Edit", out coil, out contact);
            var rows = ProjectSupport.Query(project.DbPath, "SELECT PageNodeId, Handle FROM DWG_PageSymbol");
            Assert.Equal(2, rows.Rows.Count);

            HostSession.OnHost(() => ProjectSupport.Select(project.ProjectId));
            int gridRows = -1;
            HostSession.OnHost(() => HostSession.AnswerDialog<FormEditMultiSymbol>(f =>
            {
                var grid = ProjectSupport.ControlOf<DataGridView>(f, "gridEdit");
                gridRows = grid.Rows.Count;
                foreach (DataGridViewRow row in grid.Rows)
                    OutputSupport.CommitCell(grid, row, "ClmCatalog", "RY-2");
                ProjectSupport.ControlOf<Button>(f, "btnOK").PerformClick();
            }));
            var confirm = HostSession.OnHost(() => ProjectSupport.AnswerMessage(DialogResult.OK));  // open pages are saved first
            session.Run("EditMultiSymbols\n");
            Assert.NotNull(confirm.Value);
            Assert.Equal(2, gridRows);

            Assert.Equal("RY-2", OutputSupport.AttributesInFile(project.PagePath(0), coil)["CATALOGNO"]);
            Assert.Equal("RY-2", OutputSupport.AttributesInFile(project.PagePath(1), contact)["CATALOGNO"]);
            var saved = ProjectSupport.Query(project.DbPath, "SELECT CatalogNo FROM DWG_PageSymbol");
            Assert.All(saved.Rows.Cast<DataRow>(), r => Assert.Equal("RY-2", r[0]));
        }

        [Fact]
        public void EditMultiSymbolsCancelAnsweredNoKeepsTheDialogOpen()
        {
            string coil, contact;
            var project = ProjectWithSymbols("EditCancel", out coil, out contact);
            HostSession.OnHost(() => ProjectSupport.Select(project.ProjectId));
            int asked = 0;
            bool stayedOpen = false;
            using (var boxes = new MessageBoxes(text => !text.StartsWith("登録が未実行です") ? DialogResult.OK : asked++ == 0 ? DialogResult.No : DialogResult.Yes))
            {
                HostSession.OnHost(() => HostSession.AnswerDialog<FormEditMultiSymbol>(f =>
                {
                    var grid = ProjectSupport.ControlOf<DataGridView>(f, "gridEdit");
                    OutputSupport.CommitCell(grid, grid.Rows[0], "ClmCatalog", "RY-2");
                    ProjectSupport.ControlOf<Button>(f, "btnCancel").PerformClick();
                    stayedOpen = f.DialogResult == DialogResult.None;
                    ProjectSupport.ControlOf<Button>(f, "btnCancel").PerformClick();
                }));
                session.Run("EditMultiSymbols\n");
            }

            Assert.Equal(2, asked);
            Assert.True(stayedOpen);
            Assert.Equal("RY-1", OutputSupport.AttributesInFile(project.PagePath(0), coil)["CATALOGNO"]);
        }
    }
}
