using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.GUI;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>
    /// S3-S5, P12, P13: what happens to a page around the drafting commands: its objects written to the work DB when
    /// it is saved, the tree following the active page, the page reactors, the other pages refreshed afterwards.
    /// </summary>
    [Collection("Host")]
    public class PageJobTests
    {
        private static bool registered;
        private readonly HostSession session;

        public PageJobTests(HostSession session)
        {
            this.session = session;
            if (!registered)
            {
                HostSession.OnHost(() => CommandLine.RegisterCommands(typeof(TestPlaceSymbolCommand).Assembly));
                registered = true;
            }
        }

        private static DataTable Rows(TestProject p, string table, int page = 0)
        {
            return ProjectSupport.Query(p.DbPath, "SELECT * FROM " + table + " WHERE PageNodeId = @p0", p.Pages[page].Id.Id);
        }

        private static void Press(Form f, string button)
        {
            f.Controls.Find(button, true).OfType<Button>().Single().PerformClick();
        }

        // ---- S3 ----

        [Fact]
        public void SavingAPage_WritesItsObjectsToTheWorkDB()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("S3_"), 1);
            session.Run("InsertSegment\n0,50\n100,50\n\n");
            session.Run("TestPlaceSymbol\nCircuit\n50,50\n*Cancel*\n");
            HostSession.AnswerDialog<FormSenban>(f => Press(f, "btnOK"));
            session.Run("InsertSenban\n20,50\n");
            HostSession.AnswerDialog<FormLocation>(f =>
            {
                f.Controls.Find("cmbLocation", true).OfType<ComboBox>().Single().Text = "+CP1";
                f.Controls.Find("rdbNone", true).OfType<RadioButton>().Single().Checked = true;
                Press(f, "btnOK");
            });
            session.Run("CreateLocationBoxRect\n30,30\n70,70\n");
            Assert.Empty(Rows(p, "DWG_PageSymbol").Rows);

            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.Pages[0].Id);
                ProjectSupport.Click("menuPageSave");
            });

            var symbol = Rows(p, "DWG_PageSymbol").Rows.Cast<DataRow>().Single();
            Assert.Equal("+CP1", symbol["LocationNo"]);
            Assert.Equal(50.0, Convert.ToDouble(symbol["X"]));
            var number = Rows(p, "DWG_SenbanSymbol").Rows.Cast<DataRow>().Single();
            Assert.Equal(1L, Convert.ToInt64(number["Number"]));
            // The wire is cut round the symbol's terminals: two wire rows; the numbered one carries its number.
            var wires = Rows(p, "DWG_WireElement").Rows.Cast<DataRow>().OrderBy(r => Convert.ToDouble(r["FromX"])).ToList();
            Assert.Equal(new[] { 0.0, 45.0, 55.0, 100.0 }, wires.SelectMany(r => new[] { Convert.ToDouble(r["FromX"]), Convert.ToDouble(r["ToX"]) }).ToArray());
            Assert.Equal(number["Handle"], wires[0]["WireNoHandle"]);
            Assert.Equal(DBNull.Value, wires[1]["WireNoHandle"]);
            Assert.Equal("+CP1", Rows(p, "DWG_Location").Rows.Cast<DataRow>().Single()["LocationNo"]);
            Assert.NotEmpty(Rows(p, "DWG_ZuwakuAddress", 0).Rows);
        }

        [Fact]
        public void SavingAgain_ReplacesThePagesRows_AndLeavesTheOtherPagesRows()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("S3r_"), 2);
            string other = PlaceSymbol("Circuit", "50,50");
            DBManagerTests.SavePage(p.Pages[1]);
            Activate(p, 0);
            string gone = PlaceSymbol("Circuit", "20,20");
            DBManagerTests.SavePage(p.Pages[0]);
            Assert.Equal(new[] { gone }, Rows(p, "DWG_PageSymbol").Rows.Cast<DataRow>().Select(r => (string)r["Handle"]).ToArray());

            // The first symbol is erased (the host's ERASE), another placed: the next save leaves only the new one.
            HostErase(HostSession.OnHost(() => CoreApplication.DocumentManager.MdiActiveDocument.Database.GetObjectId(false, new Handle(Convert.ToInt64(gone, 16)), 0)), true);
            string kept = PlaceSymbol("Circuit", "80,20");
            DBManagerTests.SavePage(p.Pages[0]);

            Assert.Equal(new[] { kept }, Rows(p, "DWG_PageSymbol").Rows.Cast<DataRow>().Select(r => (string)r["Handle"]).ToArray());
            Assert.Equal(new[] { other }, Rows(p, "DWG_PageSymbol", 1).Rows.Cast<DataRow>().Select(r => (string)r["Handle"]).ToArray());
        }

        // ---- S4 ----

        [Fact]
        public void ActivatingAPage_SelectsItsNodeInTheTree()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("S4_"), 2);
            NodeId selected = HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.ProjectId);
                CoreApplication.DocumentManager.MdiActiveDocument = ProjectSupport.DocumentOf(p.Pages[0]);
                ProjectSupport.Idle();
                return ProjectSupport.Tree.SelectedNodeId;
            });
            Assert.True(p.Pages[0].Id.EqualsCompletely(selected));

            // A drawing outside the projects leaves the selection as it is.
            selected = HostSession.OnHost(() =>
            {
                var drawing = DocumentCollectionExtension.Add(CoreApplication.DocumentManager, null);
                try
                {
                    ProjectSupport.Idle();
                    return ProjectSupport.Tree.SelectedNodeId;
                }
                finally
                {
                    drawing.CloseAndDiscard();
                }
            });
            Assert.True(p.Pages[0].Id.EqualsCompletely(selected));
        }

        // ---- S5 ----

        /// <summary>The cabinets the DB manager palette lists for the project.</summary>
        private static string[] PaletteCabinets(TestProject p)
        {
            return HostSession.OnHost(() =>
            {
                var tree = DBManagerTests.Palette.GetTreeView(EVNETO.DBManager.UserCtrlDBManager.GroupingType.Cabinet, EVNETO.DBManager.UserCtrlDBManager.DisplaySymbolType.Device);
                var project = tree.Nodes.Cast<TreeNode>().SingleOrDefault(n => n.Text == p.Project.Name);
                return project == null ? new string[0] : project.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
            });
        }

        /// <summary>Erases (or brings back) an object of the active page as the host's own ERASE / OOPS do, outside the plug-in.</summary>
        private static void HostErase(ObjectId id, bool erase)
        {
            HostSession.OnHost(() =>
            {
                var doc = CoreApplication.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    tr.GetObject(id, OpenMode.ForWrite, true).Erase(erase);
                    tr.Commit();
                }
            });
        }

        [Fact]
        public void ErasingACabinetOnAnOpenPage_TakesItOffTheDBManagerPalette_AndBringingItBackPutsItBack()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("S5_"), 1);
            CabinetTests.AnswerCabinet("CAB", 600, 800, 400);
            session.Run("AddCabinet\n1000,0\n");
            ObjectId cabinet = CabinetTests.References(p.Pages[0]).Single(b => b.GetXDataForApplication("CabinetShape") != null).ObjectId;
            session.Run("DBManager\n");
            try
            {
                Assert.Equal(new[] { "CAB" }, PaletteCabinets(p));

                // The page reactor sees the erase and has the palette rebuilt when the host idles.
                HostErase(cabinet, true);
                string output = session.Run("");
                Assert.Contains("RegenCabinet", output);
                Assert.Empty(PaletteCabinets(p));

                HostErase(cabinet, false);
                session.Run("");
                Assert.Equal(new[] { "CAB" }, PaletteCabinets(p));
            }
            finally
            {
                session.Run("CloseDBManager\n");
            }
        }

        [Fact]
        public void APageOpenedFromItsFile_HasTheObjectsInItTracked()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("S5o_"), 1);
            CabinetTests.AnswerCabinet("CAB", 600, 800, 400);
            session.Run("AddCabinet\n1000,0\n");
            DBManagerTests.SavePage(p.Pages[0]);
            DBManagerTests.ClosePage(p.Pages[0]);
            ProjectSupport.OpenPage(p.Pages[0]);

            // For an open page the palette lists what the page's reactor tracks, not the saved rows.
            session.Run("DBManager\n");
            try
            {
                Assert.Equal(new[] { "CAB" }, PaletteCabinets(p));
            }
            finally
            {
                session.Run("CloseDBManager\n");
            }
        }

        // ---- symbols, their attributes ----

        /// <summary>
        /// Places a symbol of the library on the active page with attribute values typed into its attribute dialog (e.g.
        /// the signal code of a cross-page connection symbol, WatariDep / WatariArr). Returns its handle.
        /// </summary>
        private string PlaceSymbol(string symbol, string point, params string[] tagsAndValues)
        {
            HostSession.AnswerDialog<FormEditPageSymbol>(f =>
            {
                for (int i = 0; i < tagsAndValues.Length; i += 2)
                    SetAttribute(f, tagsAndValues[i], tagsAndValues[i + 1]);
            });
            session.Run("TestPlaceSymbol\n" + symbol + "\n" + point + "\n*Cancel*\n");
            return HostSession.OnHost(() =>
            {
                var db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>()
                        .Last(b => !b.IsErased && b.Name == symbol).Handle.ToString();
                }
            });
        }

        /// <summary>Types a value into the attribute grid of the symbol dialog.</summary>
        private static void SetAttribute(FormEditPageSymbol f, string tag, string value)
        {
            var grid = f.Controls.Find("gridAtt", true).OfType<DataGridView>().Single();
            f.SetCell(grid.Rows.Cast<DataGridViewRow>().Single(r => f.GetCell(r, "ClmTag") == tag), "ClmTextString", value);
        }

        /// <summary>Edits one attribute of a symbol of the active page through EditSymbol and its dialog.</summary>
        private string EditAttribute(string handle, string tag, string value)
        {
            HostSession.AnswerDialog<FormEditPageSymbol>(f =>
            {
                SetAttribute(f, tag, value);
                Press(f, "btnOK");
            });
            return session.Run("EditSymbol\n" + handle + "\n\n");
        }

        /// <summary>An attribute of a block reference (by handle) of a drawing, open or read from its file.</summary>
        private static string AttributeOf(PageNode page, string handle, string tag)
        {
            return HostSession.OnHost(() =>
            {
                Document doc = ProjectSupport.DocumentOf(page);
                Database db = doc?.Database ?? new Database(false, true);
                try
                {
                    if (doc == null)
                        db.ReadDwgFile(page.GetDwgFullPath(), FileShare.ReadWrite, true, "");
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var br = (BlockReference)tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForRead);
                        return br.AttributeCollection.Cast<ObjectId>().Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForRead))
                            .Single(a => a.Tag == tag).TextString;
                    }
                }
                finally
                {
                    if (doc == null)
                        db.Dispose();
                }
            });
        }

        // ---- P12 ----

        /// <summary>
        /// Two pages joined by a signal (S1): on page 001 a wire ending on a departure symbol, on page 002 an arrival
        /// symbol with its wire, both wires from 10,50 to 100,50; both pages saved, page 001 active.
        /// </summary>
        private TestProject JoinedPages(string name, out string departureHandle, string departure = "S1")
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(name), 2);
            session.Run("InsertSegment\n10,50\n100,50\n\n");
            PlaceSymbol("WatariArr", "10,50", "SIGNALCODE", "S1");
            ProjectSupport.OpenPage(p.Pages[0]);
            session.Run("InsertSegment\n10,50\n100,50\n\n");
            departureHandle = PlaceSymbol("WatariDep", "100,50", "SIGNALCODE", departure);
            session.Run("BatchSaveAll\n");
            return p;
        }

        [Fact]
        public void NumberingAWireThatLeavesThePage_NumbersItsContinuationOnTheConnectedPage()
        {
            var p = JoinedPages("P12_", out _);
            WireNumberTests.ClosePage(p.Pages[1]);

            HostSession.AnswerDialog<FormSenban>(f => Press(f, "btnOK"));
            string output = session.Run("InsertSenban\n50,50\n");

            // InsertSenban queued the refresh of the connected pages, which ran after it.
            Assert.Contains("Command: UpdateConnectedPages", output);
            // The closed page 002 got the number on its wire, in its file and in the work DB.
            Assert.Equal(new[] { 1 }, WireNumberTests.SideNumbers(p.PagePath(1)));
            Assert.Equal(new long[] { 1 }, WireNumberTests.DbNumbers(p, 1));
            var arrival = ProjectSupport.Query(p.DbPath, "SELECT E.WireNo FROM DWG_WireElement E JOIN DWG_WatariSymbol W ON W.Handle = E.Handle AND W.PageNodeId = E.PageNodeId WHERE E.PageNodeId = @p0", p.Pages[1].Id.Id);
            Assert.Equal("1", Convert.ToString(arrival.Rows.Cast<DataRow>().Single()[0]));
        }

        [Fact]
        public void GivingADepartureTheSignalOfAConfirmedNumber_IsRefusedAndUndone()
        {
            // Page 002's wire carries a confirmed number 5; page 001's departure symbol has another signal, its wire number 1.
            string departure;
            var p = ConfirmedArrival("P12R_", out departure);
            session.Run("BatchSaveAll\n");

            // Giving the departure symbol signal S1 would carry number 1 onto the confirmed 5: refused, undone.
            string output;
            using (var boxes = new WireNumberTests.MessageBoxAnswers())
            {
                output = EditAttribute(departure, "SIGNALCODE", "S1");
                Assert.Equal(new[] { "着側の線番が確定線番です。\n発側の線番で着側の線番を更新できません。" }, boxes.Texts);
            }
            Assert.Contains("Command: UpdateConnectedPages", output);
            Assert.Contains("Command: .UNDO", output);
            Assert.Equal("S2", AttributeOf(p.Pages[0], departure, "SIGNALCODE"));
            Activate(p, 1);
            Assert.Equal(new[] { 5 }, WireNumberTests.WireNumbers().Select(n => n.Number).ToArray());
        }

        /// <summary>Joined pages whose page 002 wire has the confirmed number 5 and whose page 001 wire, leaving by a departure of signal S2, its own number.</summary>
        private TestProject ConfirmedArrival(string name, out string departure)
        {
            var p = JoinedPages(name, out departure, "S2");
            Activate(p, 1);
            HostSession.AnswerDialog<FormSenban>(f =>
            {
                f.Controls.Find("chkKakutei", true).OfType<CheckBox>().Single().Checked = true;
                f.Controls.Find("txtNumber", true).Single().Text = "5";
                Press(f, "btnOK");
            });
            session.Run("InsertSenban\n50,50\n");
            Activate(p, 0);
            HostSession.AnswerDialog<FormSenban>(f => Press(f, "btnOK"));
            session.Run("InsertSenban\n50,50\n");
            return p;
        }

        private static void Activate(TestProject p, int page)
        {
            HostSession.OnHost(() => { CoreApplication.DocumentManager.MdiActiveDocument = ProjectSupport.DocumentOf(p.Pages[page]); });
        }

        // ---- P13 ----

        [Fact]
        public void RenamingACoil_RenamesItsContactsOnEveryPage()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("P13_"), 2);
            string farContact = PlaceSymbol("ContactNO", "50,50", "TAG", "R1");
            Activate(p, 0);
            string coil = PlaceSymbol("Coil", "50,50", "TAG", "R1");
            string nearContact = PlaceSymbol("ContactNC", "50,80", "TAG", "R1");
            string otherContact = PlaceSymbol("ContactNO", "50,110", "TAG", "R2");
            session.Run("BatchSaveAll\n");
            WireNumberTests.ClosePage(p.Pages[1]);

            string output = EditAttribute(coil, "TAG", "R9");

            // EditSymbol queued the coil contact update, which ran after it.
            Assert.Contains("Command: UpdateCoilContacts", output);
            Assert.Equal("R9", AttributeOf(p.Pages[0], coil, "TAG"));
            Assert.Equal("R9", AttributeOf(p.Pages[0], nearContact, "TAG"));
            Assert.Equal("R2", AttributeOf(p.Pages[0], otherContact, "TAG"));
            // The closed page's file, and its rows (the page was saved by the update).
            Assert.Equal("R9", AttributeOf(p.Pages[1], farContact, "TAG"));
            Assert.Equal("R9", ProjectSupport.Query(p.DbPath, "SELECT Tag FROM DWG_PageSymbol WHERE PageNodeId = @p0 AND Handle = @p1", p.Pages[1].Id.Id, farContact).Rows[0][0]);
        }

        [Fact]
        public void CoilContacts_FollowOnlyATagOrLocationChange_OfContactsWithTheSameTagAndLocation()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("P13r_"), 1);
            string coil = PlaceSymbol("Coil", "50,50", "TAG", "R1");
            string same = PlaceSymbol("ContactNO", "50,80", "TAG", "R1");
            string elsewhere = PlaceSymbol("ContactNO", "50,110", "TAG", "R1", "LOCATION", "+B");
            session.Run("BatchSaveAll\n");

            // Another attribute of the coil: nothing is queued.
            string output = EditAttribute(coil, "MAKER", "M1");
            Assert.DoesNotContain("UpdateCoilContacts", output);
            Assert.Equal("R1", AttributeOf(p.Pages[0], same, "TAG"));

            // Its location: the contact at the same tag and location follows; the one at another location does not.
            output = EditAttribute(coil, "LOCATION", "+A");
            Assert.Contains("Command: UpdateCoilContacts", output);
            Assert.Equal("+A", AttributeOf(p.Pages[0], same, "LOCATION"));
            Assert.Equal("+B", AttributeOf(p.Pages[0], elsewhere, "LOCATION"));
            Assert.Equal("R1", AttributeOf(p.Pages[0], elsewhere, "TAG"));
        }

        [Fact]
        public void NormalAndForcedHandlesSentTogether_ForceTheDepartureNumberOverAConfirmedOne()
        {
            // Page 002's wire has the confirmed number 5, page 001's departure (signal S2 at first) its own number.
            string departure;
            var p = ConfirmedArrival("P12F_", out departure);
            int number = WireNumberTests.WireNumbers().Single().Number;
            // The departure now takes signal S1, and is sent as a forced handle beside a normal one.
            HostSession.OnHost(() =>
            {
                var db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var br = (BlockReference)tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(departure, 16)), 0), OpenMode.ForRead);
                    br.AttributeCollection.Cast<ObjectId>().Select(id => (AttributeReference)tr.GetObject(id, OpenMode.ForWrite))
                        .Single(a => a.Tag == "SIGNALCODE").TextString = "S1";
                    tr.Commit();
                }
            });
            session.Run("BatchSaveAll\n");

            string output;
            using (var boxes = new WireNumberTests.MessageBoxAnswers())
            {
                HostSession.OnHost(() => EVNETO.Common.Page.ConnectedPageUpdater.ExecuteCommand(
                    CoreApplication.DocumentManager.MdiActiveDocument, new[] { "0" }, new[] { departure }));
                output = session.Run("");
                Assert.Empty(boxes.Texts);
            }
            Assert.Contains("Command: UpdateConnectedPages", output);
            Assert.DoesNotContain("Command: .UNDO", output);
            Activate(p, 1);
            Assert.Equal(new[] { number }, WireNumberTests.WireNumbers().Select(n => n.Number).ToArray());
        }
    }
}
