/*
 * Tests the DB manager palette, the cabinet palette's erase menu on a closed page, and the work-DB
 * rows written on save. SavedProject builds the shared start: a circuit symbol, a cabinet and a
 * board, created by commands whose dialog answers are queued from CabinetTests. It then saves and
 * closes the first page through the project tree menus; saving must come first, since that writes
 * the rows. Tests read the SQLite work DB directly with Rows, or drive the palette. The palette
 * control is fetched by reflection from DBTreeManager's static field and is null until the
 * DBManager command opens it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVNETO.Cabinet;
using EVNETO.Common.IJEApp;
using EVNETO.DBManager;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>K1: the DB manager palette; the cabinet palette menus on a closed page; the work-DB rows of cabinets and boards.</summary>
    [Collection("Host")]
    public class DBManagerTests
    {
        private readonly HostSession session;

        public DBManagerTests(HostSession session)
        {
            this.session = session;
            // Registers the commands of the test assembly, TestPlaceSymbol among them, on the host
            // thread, so every test of the class can run them.
            HostSession.OnHost(() => CommandLine.RegisterCommands(typeof(TestPlaceSymbolCommand).Assembly));
        }

        /// <summary>
        /// DBTreeManager is reached only by name through the assembly that holds ExtendApplication.
        /// Palette reads its private static _control field from it.
        /// </summary>
        private static readonly Type TreeManagerType = typeof(ExtendApplication).Assembly.GetType("EVNETO.DBManager.DBTreeManager");

        /// <summary>The palette's control (null when the palette is closed).</summary>
        internal static UserCtrlDBManager Palette =>
            (UserCtrlDBManager)TreeManagerType.GetField("_control", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        /// <summary>Page id and handle a palette node points at (null for grouping nodes).</summary>
        internal static Tuple<long, string> Target(TreeNode node)
        {
            // Grouping nodes carry no Tag or a string Tag. Any other Tag is read by reflection, so
            // any object with PageNodeId and Handle properties is accepted.
            if (node.Tag == null || node.Tag is string)
                return null;
            var t = node.Tag.GetType();
            // PageNodeId must box a long and Handle must be a string, otherwise the casts throw.
            return Tuple.Create((long)t.GetProperty("PageNodeId").GetValue(node.Tag), (string)t.GetProperty("Handle").GetValue(node.Tag));
        }

        /// <summary>
        /// Walks the tree depth-first and lazily, yielding each node before all of its descendants.
        /// </summary>
        internal static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (var c in All(n.Nodes))
                    yield return c;
            }
        }

        /// <summary>Saves the page through the project tree's menu 図面保存 (the work DB is written on save).</summary>
        internal static void SavePage(PageNode page)
        {
            HostSession.OnHost(() =>
            {
                // The menu acts on the tree's selected node, so the page is selected before the
                // click; the same holds in ClosePage.
                ProjectSupport.Select(page.Id);
                ProjectSupport.Click("menuPageSave");
            });
        }

        /// <summary>Closes the page through the project tree's menu 図面破棄終了.</summary>
        internal static void ClosePage(PageNode page)
        {
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(page.Id);
                ProjectSupport.Click("menuPageClose");
            });
        }

        /// <summary>Rows of a work-DB table for the page.</summary>
        internal static List<Dictionary<string, object>> Rows(TestProject project, string table, long pageNodeId)
        {
            var rows = new List<Dictionary<string, object>>();
            // Each call opens its own connection to the project's work-DB file and closes it when
            // done, so rows reflect what has already been written.
            using (var conn = new SQLiteConnection("Data Source=" + project.DbPath))
            {
                conn.Open();
                // The table name goes into the SQL text and the page id is bound as @p. Every
                // column of each row is kept under its name.
                using (var cmd = new SQLiteCommand("SELECT * FROM " + table + " WHERE PageNodeId = @p", conn))
                {
                    cmd.Parameters.AddWithValue("@p", pageNodeId);
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            var row = new Dictionary<string, object>();
                            for (int i = 0; i < r.FieldCount; i++)
                                row[r.GetName(i)] = r.GetValue(i);
                            rows.Add(row);
                        }
                    }
                }
            }
            return rows;
        }

        /// <summary>A project whose first page holds a circuit symbol and cabinet CAB with front board B1, saved and closed; its second page is open.</summary>
        private TestProject SavedProject(string name, out string symbolHandle)
        {
            // Two pages, so the project still has an open page once the first one is closed.
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(name), 2);
            var page = project.Pages[0];
            ProjectSupport.OpenPage(page);
            // TestPlaceSymbol reads the symbol name and then the insertion point 50,0.
            session.Run("TestPlaceSymbol\nCircuit\n50,0\n");
            // The circuit symbol is the single block reference with CircuitSymbol xdata. Its
            // handle is what the palette's symbol node must point at.
            symbolHandle = WireTests.Read(page).Others.OfType<BlockReference>().Single(b => b.GetXDataForApplication("CircuitSymbol") != null).Handle.ToString();
            // The cabinet dialog's answer is queued before AddCabinet, which places CAB at 1000,0.
            // The 600 and the 1000 come back as the W and X columns.
            CabinetTests.AnswerCabinet("CAB", 600, 800, 400);
            session.Run("AddCabinet\n1000,0\n");
            var cabi = CabinetTests.References(page).Single(b => b.GetXDataForApplication("CabinetShape") != null);
            CabinetTests.AnswerBoard("B1", CabinetShape.eFace.eFront, 500, 700, 50, 50, 10);
            // AddBoard takes the cabinet's handle and then the point 3000,0, which comes back as
            // the board row's PosX.
            session.Run("AddBoard\n" + CabinetTests.HandleOf(cabi) + "\n3000,0\n");
            // Save before close: the close menu discards the drawing, so without the save the work
            // DB would hold no rows for it.
            SavePage(page);
            ClosePage(page);
            Assert.Null(HostSession.OnHost(() => ProjectSupport.DocumentOf(page)));
            return project;
        }

        [Fact]
        public void SavingAPage_WritesItsCabinetsAndBoardsToTheWorkDB()
        {
            var project = SavedProject("CabiRows", out _);
            // The page node's id is the PageNodeId key of every work-DB row of that page.
            long id = project.Pages[0].Id.Id;

            var cabinet = Rows(project, "DWG_Cabinet", id).Single();
            Assert.Equal("CAB", cabinet["Name"]);
            Assert.Equal(600.0, Convert.ToDouble(cabinet["W"]));
            Assert.Equal(1000.0, Convert.ToDouble(cabinet["X"]));
            var board = Rows(project, "DWG_Board", id).Single();
            Assert.Equal("B1", board["Name"]);
            // A board row links to its cabinet through ParentHandle, which equals the cabinet
            // row's Handle.
            Assert.Equal(cabinet["Handle"], board["ParentHandle"]);
            Assert.Equal(3000.0, Convert.ToDouble(board["PosX"]));
        }

        [Fact]
        public void DBManager_ShowsTheSymbolsAndCabinetsOfTheProjects_AndADoubleClickOpensThePage()
        {
            var project = SavedProject("Palette", out string symbolHandle);
            var page = project.Pages[0];

            // Opens the palette; Palette stays null before this.
            session.Run("DBManager\n");
            HostSession.OnHost(() =>
            {
                var palette = Palette;
                Assert.NotNull(palette);
                var circuits = palette.GetTreeView(UserCtrlDBManager.GroupingType.Page, UserCtrlDBManager.DisplaySymbolType.Circuit);
                var projectNode = circuits.Nodes.Cast<TreeNode>().Single(n => n.Text == project.Project.Name);
                var pageNode = projectNode.Nodes.Cast<TreeNode>().Single(n => n.Text == "001");
                // The symbol node can sit under grouping nodes, so every level below page 001 is
                // searched for the one node that has a target.
                var symbolNode = All(pageNode.Nodes).Single(n => Target(n) != null);
                Assert.Equal(Tuple.Create(page.Id.Id, symbolHandle), Target(symbolNode));

                var cabinets = palette.GetTreeView(UserCtrlDBManager.GroupingType.Cabinet, UserCtrlDBManager.DisplaySymbolType.Device);
                // In the cabinet grouping, the project node holds exactly one cabinet node, and
                // the board lies two levels below it.
                var cabiNode = cabinets.Nodes.Cast<TreeNode>().Single(n => n.Text == project.Project.Name).Nodes.Cast<TreeNode>().Single();
                Assert.Equal("CAB", cabiNode.Text);
                Assert.Equal("B1", cabiNode.Nodes[0].Nodes[0].Text);

                // The user double-clicks the symbol: its page opens.
                circuits.SelectedNode = symbolNode;
                // OnDoubleClick is protected and is raised through reflection. The selected node
                // is set first, so the palette opens that node's page.
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(circuits, new object[] { EventArgs.Empty });
                var doc = ProjectSupport.DocumentOf(page);
                Assert.NotNull(doc);
                Assert.Same(doc, CoreApplication.DocumentManager.MdiActiveDocument);
            });

            // ResetDBManager leaves the palette open, while CloseDBManager clears the static
            // control back to null.
            session.Run("ResetDBManager\n");
            Assert.NotNull(HostSession.OnHost(() => Palette));
            session.Run("CloseDBManager\n");
            Assert.Null(HostSession.OnHost(() => Palette));
        }

        /// <summary>Opens the node's context menu where the node lies and clicks its item (field name of UserCtrlDBManager).</summary>
        internal static void ClickMenu(TreeView tree, TreeNode node, string item)
        {
            tree.SelectedNode = node;
            // item names a private field of the palette holding the menu item. The strip shown is
            // that item's owner.
            var menu = (ToolStripMenuItem)typeof(UserCtrlDBManager).GetField(item, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Palette);
            var strip = (ContextMenuStrip)menu.Owner;
            // The strip is shown 2 pixels inside the node's bounds, as a right-click on the node
            // would open it, before the item is clicked and the strip closed.
            strip.Show(tree, new System.Drawing.Point(node.Bounds.Left + 2, node.Bounds.Top + 2));
            menu.PerformClick();
            strip.Close();
        }

        [Fact]
        public void PaletteErase_OfACabinetOnAClosedPage_EditsTheDrawingFileAndTheWorkDB()
        {
            var project = SavedProject("PaletteErase", out _);
            var page = project.Pages[0];
            long id = page.Id.Id;
            session.Run("DBManager\n");
            HostSession.OnHost(() =>
            {
                var palette = Palette;
                // Checks the cabinet radio button before the cabinet tree is used.
                palette.Controls.OfType<RadioButton>().Single(r => r.Name == "radioCabinet").Checked = true;
                var cabinets = palette.GetTreeView(UserCtrlDBManager.GroupingType.Cabinet, UserCtrlDBManager.DisplaySymbolType.Device);
                var cabiNode = cabinets.Nodes.Cast<TreeNode>().Single(n => n.Text == project.Project.Name).Nodes.Cast<TreeNode>().Single();
                // The first root node is expanded, so the cabinet node is laid out and its Bounds
                // can place the menu.
                cabinets.Nodes[0].Expand();
                ClickMenu(cabinets, cabiNode, "cMenuEraseCabinet");
            });
            session.Run("");

            Assert.Empty(Rows(project, "DWG_Cabinet", id));
            Assert.Empty(Rows(project, "DWG_Board", id));
            // The page stays closed: the erase edited its drawing file and the work DB without
            // opening a document.
            Assert.Null(HostSession.OnHost(() => ProjectSupport.DocumentOf(page)));
            HostSession.OnHost(() =>
            {
                // A separate Database without a document reads the saved file from disk, so its
                // content is checked as stored.
                using (var db = new Database(false, true))
                {
                    db.ReadDwgFile(page.GetDwgFullPath(), System.IO.FileShare.Read, true, "");
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                        var refs = ms.Cast<ObjectId>().Select(o => tr.GetObject(o, OpenMode.ForRead)).OfType<BlockReference>().ToList();
                        // Cabinet and board references are gone while the circuit symbol stays,
                        // and the cabinet's block definition __CABI_CAB__ was removed as well.
                        Assert.DoesNotContain(refs, b => b.GetXDataForApplication("CabinetShape") != null || b.GetXDataForApplication("InnerBoard") != null);
                        Assert.Contains(refs, b => b.GetXDataForApplication("CircuitSymbol") != null);
                        Assert.False(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead)).Has("__CABI_CAB__"));
                    }
                }
            });
            // Closes the palette so the next test starts without it.
            session.Run("CloseDBManager\n");
        }
    }
}
