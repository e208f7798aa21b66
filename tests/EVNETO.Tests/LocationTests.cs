using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Command.Helper;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.GUI;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>D17-D20: location boxes, separators, mounting holes, terminal blocks, on a project page.</summary>
    [Collection("Host")]
    public class LocationTests
    {
        private readonly HostSession session;

        public LocationTests(HostSession session)
        {
            this.session = session;
        }

        // ---- shared with the cable and cross-reference tests ----

        /// <summary>The shipped symbol library (the User.ini symbol root).</summary>
        internal static string Library(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(SystemManager).Assembly.Location), "Data", "Symbol", name + ".dwg");
        }

        /// <summary>Runs f in a transaction on the page's drawing (made the active document first), committed.</summary>
        internal static T OnPage<T>(TestProject project, Func<Transaction, Database, T> f, int page = 0)
        {
            return HostSession.OnHost(() =>
            {
                Document doc = ProjectSupport.DocumentOf(project.Pages[page]);
                CoreApplication.DocumentManager.MdiActiveDocument = doc;
                using (doc.LockDocument())
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    T result = f(tr, doc.Database);
                    tr.Commit();
                    return result;
                }
            });
        }

        /// <summary>
        /// Places a library symbol on the page at a point through the plug-in's own fixed-point insertion (the one the
        /// cable command uses for its relay terminals): the wires it lies on are trimmed. Returns its handle.
        /// </summary>
        internal static string PlaceSymbol(TestProject project, string name, double x, double y, int page = 0)
        {
            return HostSession.OnHost(() =>
            {
                Document doc = ProjectSupport.DocumentOf(project.Pages[page]);
                CoreApplication.DocumentManager.MdiActiveDocument = doc;
                var executor = new CableSymbolInsertExecutor(project.Pages[page], false, new Point3d(x, y, 0));
                var result = executor.DoInsert(doc, doc.Editor, Library(name), null);
                Assert.True(result.IsOk, "placing " + name);
                return result.InsertedSymbolHandle;
            });
        }

        /// <summary>Edits the project's settings through the tree's edit button and its dialog.</summary>
        internal static void EditProjectSettings(TestProject project, Action<FormSetting> fill)
        {
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(project.ProjectId);
                HostSession.AnswerDialog<FormSetting>(f =>
                {
                    fill(f);
                    f.btnOK.PerformClick();
                });
                ProjectSupport.Click("btnEdit");
                CoreApplication.DocumentManager.MdiActiveDocument = ProjectSupport.DocumentOf(project.Pages[0]);
            });
        }

        /// <summary>The block references of the page's model space.</summary>
        internal static BlockReference[] Blocks(Transaction tr, Database db)
        {
            var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            return space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>()
                .Where(b => !b.IsErased).ToArray();
        }

        /// <summary>The wires (lines with Segment XData) of the page, each as "x1-x2" (horizontal ones), sorted.</summary>
        internal static string[] Wires(Transaction tr, Database db)
        {
            var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            return space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Line>()
                .Where(l => !l.IsErased && l.GetXDataForApplication("Segment") != null)
                .Select(l => new[] { l.StartPoint.X, l.EndPoint.X }.OrderBy(x => x).ToArray())
                .OrderBy(x => x[0]).Select(x => x[0] + "-" + x[1]).ToArray();
        }

        /// <summary>The attribute values of a block reference, by tag.</summary>
        internal static Dictionary<string, string> Attributes(Transaction tr, BlockReference block)
        {
            return block.AttributeCollection.Cast<ObjectId>().Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead))
                .ToDictionary(a => a.Tag, a => a.TextString);
        }

        /// <summary>Attribute values of the block with the handle, by tag.</summary>
        internal static Dictionary<string, string> AttributesOf(TestProject project, string handle, int page = 0)
        {
            return OnPage(project, (tr, db) => Attributes(tr, (BlockReference)tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForRead)), page);
        }

        /// <summary>Rows of the project's work DB, each value as text.</summary>
        internal static string[][] Query(TestProject project, string sql)
        {
            using (var conn = new DBConnection(project.DbPath, false))
                return conn.Execute(sql).Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(Convert.ToString).ToArray()).ToArray();
        }

        // ---- location boxes ----

        private static Polyline[] LocationBoxes(Transaction tr, Database db)
        {
            var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            return space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Polyline>()
                .Where(x => !x.IsErased && x.Layer == "LOCBOX").ToArray();
        }

        private static Point2d[] Corners(Polyline box)
        {
            return Enumerable.Range(0, box.NumberOfVertices).Select(i => box.GetPoint2dAt(i)).OrderBy(p => p.X).ThenBy(p => p.Y).ToArray();
        }

        private static void AnswerLocation(string name, bool terminals = false)
        {
            HostSession.AnswerDialog<FormLocation>(f =>
            {
                f.Controls.Find("cmbLocation", true).OfType<ComboBox>().Single().Text = name;
                f.Controls.Find(terminals ? "rdbTanshi" : "rdbNone", true).OfType<RadioButton>().Single().Checked = true;
                f.Controls.Find("btnOK", true).OfType<Button>().Single().PerformClick();
            });
        }

        [Fact]
        public void CreateLocationBoxRectDrawsTheBoxWithItsLocation()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("LocR"), 1);

            AnswerLocation("+CP1");
            string output = session.Run("CreateLocationBoxRect\n110,80\n10,10\n");
            var box = Assert.Single(OnPage(project, LocationBoxes));
            Assert.True(box.Closed, output);
            Assert.Equal(new[] { new Point2d(10, 10), new Point2d(10, 80), new Point2d(110, 10), new Point2d(110, 80) }, Corners(box));
            var xdata = OnPage(project, (tr, db) => box.GetXDataForApplication("LocationSymbol").AsArray().Select(v => Convert.ToString(v.Value)).ToArray());
            Assert.Contains("+CP1", xdata);

            // Saved, the page writes the box to the work DB.
            session.Run("BatchSaveAll\n");
            var row = Assert.Single(Query(project, "SELECT Handle, LocationNo FROM DWG_Location WHERE PageNodeId = " + project.Pages[0].Id.Id));
            Assert.Equal(box.Handle.ToString(), row[0]);
            Assert.Equal("+CP1", row[1]);
        }

        /// <summary>
        /// A polygon box round a symbol on a wire: the symbol takes the box's location; the project's outer boundary
        /// terminal is placed where the wire crosses the box, trimming the wire.
        /// </summary>
        [Fact]
        public void CreateLocationBoxSetsTheLocationInsideAndPlacesBoundaryTerminalsOnCrossingWires()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("LocP"), 1);
            EditProjectSettings(project, f => f.txtLocTE.Text = Library("Terminal"));
            session.Run("InsertSegment\n0,50\n100,50\n\n");
            string inside = PlaceSymbol(project, "Circuit", 50, 50);
            string outside = PlaceSymbol(project, "Circuit", 90, 50);

            AnswerLocation("+CP2", terminals: true);
            string output = session.Run("CreateLocationBox\n30,30\n70,30\n70,70\n30,70\n\n");

            var box = Assert.Single(OnPage(project, LocationBoxes));
            Assert.Equal(new[] { new Point2d(30, 30), new Point2d(30, 70), new Point2d(70, 30), new Point2d(70, 70) }, Corners(box));
            Assert.Equal("+CP2", AttributesOf(project, inside)["LOCATION"]);
            Assert.Equal("", AttributesOf(project, outside)["LOCATION"]);

            // One terminal at each crossing; the wire is cut round each.
            var terminals = OnPage(project, (tr, db) => Blocks(tr, db).Where(b => b.Name == "Terminal").Select(b => b.Position).OrderBy(p => p.X).ToArray());
            Assert.Equal(new[] { new Point3d(30, 50, 0), new Point3d(70, 50, 0) }, terminals);
            Assert.Equal(new[] { "0-25", "35-45", "55-65", "75-85", "95-100" }, OnPage(project, Wires));

            // Saved: the box and the symbol's location in the work DB.
            session.Run("BatchSaveAll\n");
            long pageId = project.Pages[0].Id.Id;
            Assert.Equal("+CP2", Assert.Single(Query(project, "SELECT LocationNo FROM DWG_Location WHERE PageNodeId = " + pageId))[0]);
            Assert.Equal("+CP2", Assert.Single(Query(project, "SELECT LocationNo FROM DWG_PageSymbol WHERE Handle = '" + inside + "' AND PageNodeId = " + pageId))[0]);
            Assert.True(output.Contains("4点目"), output);
        }

        /// <summary>
        /// A rectangle whose edges cross an existing box is refused and the corner is asked again, the start kept;
        /// one nested inside the other box crosses no edge and is taken.
        /// </summary>
        [Fact]
        public void CreateLocationBoxRectCrossingAnotherBoxIsRefused()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("LocX"), 1);
            AnswerLocation("+A");
            session.Run("CreateLocationBoxRect\n10,10\n50,50\n");

            AnswerLocation("+B");
            string output = session.Run("CreateLocationBoxRect\n40,40\n80,80\n45,45\n");
            Assert.Contains("他のロケーションBOXと交差しないように作成してください。", output);
            var boxes = OnPage(project, LocationBoxes).Select(Corners).ToArray();
            Assert.Equal(2, boxes.Length);
            Assert.Contains(new[] { new Point2d(10, 10), new Point2d(10, 50), new Point2d(50, 10), new Point2d(50, 50) }, boxes);
            Assert.Contains(new[] { new Point2d(40, 40), new Point2d(40, 45), new Point2d(45, 40), new Point2d(45, 45) }, boxes);
        }

        /// <summary>
        /// Polygon checks: an edge crossing another box is refused; closing on the start after one point is refused;
        /// closing on the start after two points ends the box; a cancelled dialog leaves no box and no preview lines.
        /// </summary>
        [Fact]
        public void CreateLocationBoxRefusesCrossingEdgesAndEarlyClosing()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("LocC"), 1);
            AnswerLocation("+A");
            session.Run("CreateLocationBoxRect\n40,0\n60,100\n");

            // 10,10 again after one point is refused; 10,10 -> 80,10 would cross box A; 30,10 and 30,30 are taken; 10,10 closes.
            AnswerLocation("+B");
            string output = session.Run("CreateLocationBox\n10,10\n10,10\n80,10\n30,10\n30,30\n10,10\n");
            Assert.Contains("他のロケーションBOXと交差しないように作成してください。", output);
            Assert.Contains("3点以上指定してから、始点を選択してください。", output);
            var b = OnPage(project, LocationBoxes).Single(x => x.NumberOfVertices != 4 || Corners(x)[0] != new Point2d(40, 0));
            Assert.Equal(new[] { new Point2d(10, 10), new Point2d(10, 10), new Point2d(30, 10), new Point2d(30, 30) }, Corners(b));

            // Cancelled in the dialog: nothing is left, not even the preview lines.
            int before = OnPage(project, (tr, db) => ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Count(id => !tr.GetObject(id, OpenMode.ForRead).IsErased));
            HostSession.AnswerDialog<FormLocation>(f => f.Controls.Find("btnCancel", true).OfType<Button>().Single().PerformClick());
            session.Run("CreateLocationBox\n70,10\n90,10\n90,30\n\n");
            int after = OnPage(project, (tr, db) => ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Count(id => !tr.GetObject(id, OpenMode.ForRead).IsErased));
            Assert.Equal(before, after);
            Assert.Equal(2, OnPage(project, LocationBoxes).Length);
        }

        // ---- separators, holes ----

        private static Xline[] Separators(Transaction tr, Database db)
        {
            var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            return space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Xline>()
                .Where(x => !x.IsErased && x.Layer == "Separate").ToArray();
        }

        [Fact]
        public void EditSeparatorInsertsMovesAndDeletesSeparatorLines()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Sep"), 1);

            // A new line: its position, then a direction mostly along X (horizontal); Esc ends the command.
            string output = session.Run("EditSeparator\n100,100\n200,110\n*Cancel*\n");
            var line = Assert.Single(OnPage(project, Separators));
            Assert.Equal(new Point3d(0, 100, 0), line.BasePoint);
            Assert.Equal(new Point3d(1, 100, 0), line.SecondPoint);
            Assert.True(OnPage(project, (tr, db) =>
            {
                var layer = (LayerTableRecord)tr.GetObject(((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))["Separate"], OpenMode.ForRead);
                return layer.IsLocked && !layer.IsPlottable;
            }), output);

            // Picking the line moves it to the next point.
            session.Run("EditSeparator\n150,100\n150,60\n*Cancel*\n");
            line = Assert.Single(OnPage(project, Separators));
            Assert.Equal(new Point3d(0, 60, 0), line.BasePoint);

            // Picking it again and answering D deletes it.
            session.Run("EditSeparator\n150,60\nD\n*Cancel*\n");
            Assert.Empty(OnPage(project, Separators));
        }

        [Fact]
        public void SwitchHoleVisibilityTogglesTheHoleLayer()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Hole"), 1);
            OnPage(project, (tr, db) =>
            {
                var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                var hole = new LayerTableRecord { Name = "Hole" };
                layers.Add(hole);
                tr.AddNewlyCreatedDBObject(hole, true);
                return 0;
            });
            Func<Transaction, Database, bool> isOff = (tr, db) =>
                ((LayerTableRecord)tr.GetObject(((LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead))["Hole"], OpenMode.ForRead)).IsOff;

            string output = session.Run("SwitchHoleVisibility\n");
            Assert.True(OnPage(project, isOff), output);
            session.Run("SwitchHoleVisibility\n");
            Assert.False(OnPage(project, isOff));
        }

        // ---- terminal blocks ----

        internal static void AnswerTerminalBlock(string tag, string location, int next, bool show1st, Action<FormTerminalBlock> look = null)
        {
            HostSession.AnswerDialog<FormTerminalBlock>(f =>
            {
                look?.Invoke(f);
                f.Controls.Find("txtTag", true).Single().Text = tag;
                f.Controls.Find("txtLocation", true).Single().Text = location;
                f.Controls.Find("numNextNumber", true).OfType<NumericUpDown>().Single().Value = next;
                f.Controls.Find("chkShow1stTag", true).OfType<CheckBox>().Single().Checked = show1st;
                f.Controls.Find("btnOK", true).OfType<Button>().Single().PerformClick();
            });
        }

        private static Dictionary<string, bool> Invisible(TestProject project, string handle)
        {
            return OnPage(project, (tr, db) => ((BlockReference)tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForRead))
                .AttributeCollection.Cast<ObjectId>().Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead)).ToDictionary(a => a.Tag, a => a.Invisible));
        }

        [Fact]
        public void SetTerminalBlockNumbersPickedTerminalsSerially()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("TB"), 1);
            string[] t = { PlaceSymbol(project, "Terminal", 20, 50), PlaceSymbol(project, "Terminal", 40, 50), PlaceSymbol(project, "Terminal", 60, 50) };

            AnswerTerminalBlock("TB1", "+CP1", 1, true);
            string output = session.Run("SetTerminalBlock\n20,50\n40,50\n60,50\n*Cancel*\n");

            for (int i = 0; i < 3; i++)
            {
                var a = AttributesOf(project, t[i]);
                Assert.Equal("TB1", a["TAG"]);
                Assert.Equal("+CP1", a["LOCATION"]);
                Assert.Equal((i + 1).ToString(), a["TERMINAL01"]);
                Assert.Equal((i + 1).ToString(), a["TERMINAL02"]);
                var hidden = Invisible(project, t[i]);
                Assert.Equal(i != 0, hidden["TAG"]);
                Assert.False(hidden["TERMINAL01"], output);
                Assert.True(hidden["TERMINAL02"]);
            }

            session.Run("BatchSaveAll\n");
            var rows = Query(project, "SELECT Tag, LocationNo FROM DWG_PageSymbol WHERE PageNodeId = " + project.Pages[0].Id.Id);
            Assert.Equal(3, rows.Count(r => r[0] == "TB1" && r[1] == "+CP1"));
        }

        /// <summary>
        /// The dialog lists the project's terminal blocks with the next number (the largest + 1, not the first gap);
        /// a pick that is not a terminal is skipped and the prompt repeats.
        /// </summary>
        [Fact]
        public void SetTerminalBlockOffersTheNextNumberAfterTheLargestAndSkipsOtherSymbols()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("TBN"), 1);
            string a = PlaceSymbol(project, "Terminal", 20, 50);
            string b = PlaceSymbol(project, "Terminal", 40, 50);
            string c = PlaceSymbol(project, "Circuit", 60, 50);
            AnswerTerminalBlock("TB2", "", 1, false);
            session.Run("SetTerminalBlock\n20,50\n*Cancel*\n");
            AnswerTerminalBlock("TB2", "", 5, false);
            session.Run("SetTerminalBlock\n40,50\n*Cancel*\n");

            // Third run: the grid lists TB2 with 6; the circuit symbol pick changes nothing; the terminal gets 6.
            string listed = null;
            string d = PlaceSymbol(project, "Terminal", 80, 50);
            AnswerTerminalBlock("TB2", "", 6, false, f =>
            {
                var grid = f.Controls.Find("gridTerminal", true).OfType<DataGridView>().Single();
                listed = string.Join(";", grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow)
                    .Select(r => string.Join(",", r.Cells.Cast<DataGridViewCell>().Select(x => Convert.ToString(x.Value)))));
            });
            session.Run("SetTerminalBlock\n60,50\n80,50\n*Cancel*\n");

            Assert.Contains("TB2,,,,6", listed.Split(';'));
            Assert.Equal("1", AttributesOf(project, a)["TERMINAL01"]);
            Assert.Equal("5", AttributesOf(project, b)["TERMINAL01"]);
            Assert.Equal("6", AttributesOf(project, d)["TERMINAL01"]);
            Assert.NotEqual("TB2", AttributesOf(project, c)["TAG"]);
            // Every TAG is hidden when the first-tag box is not checked.
            Assert.True(Invisible(project, a)["TAG"]);
        }

        [Fact]
        public void SymbolDeleteOfAnInnerLocationBoxGivesItsSymbolTheEnclosingBoxLocation()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("LocN"), 1);
            string symbol = PlaceSymbol(project, "Circuit", 50, 50);
            AnswerLocation("+IN");
            session.Run("CreateLocationBoxRect\n40,40\n60,60\n");
            AnswerLocation("+OUT");
            session.Run("CreateLocationBoxRect\n10,10\n90,90\n");
            Assert.Equal("+IN", AttributesOf(project, symbol)["LOCATION"]);

            var inner = OnPage(project, LocationBoxes).Single(b => Corners(b)[0] == new Point2d(40, 40));
            session.Run("SymbolDelete\n" + inner.Handle + "\n");
            Assert.Equal("+OUT", AttributesOf(project, symbol)["LOCATION"]);
        }
    }
}
