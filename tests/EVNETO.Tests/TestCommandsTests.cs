using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVNETO.Catalog;
using EVNETO.Common.IJEApp;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;

namespace EVNETO.Tests
{
    /// <summary>T1-T8: the code's own test and debug commands; S7: the project DB changes shown on activation.</summary>
    [Collection("Host")]
    public class TestCommandsTests
    {
        private readonly HostSession session;

        public TestCommandsTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>Handles of what lies in the page drawing's model space.</summary>
        private static string[] ModelSpace(PageNode page)
        {
            return HostSession.OnHost(() =>
            {
                var db = ProjectSupport.DocumentOf(page).Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    return ms.Cast<ObjectId>().Select(id => id.Handle.ToString()).ToArray();
                }
            });
        }

        [Fact]
        public void DinRail_DrawsAHorizontal35mmRailFromTheStartPointToTheEndPointsX()
        {
            var page = WireTests.NewPage(session, "DinRail");
            string output = session.Run("DinRail\n10,10\n100,50\n");

            HostSession.OnHost(() =>
            {
                var db = ProjectSupport.DocumentOf(page).Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    var rail = ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Mline>().SingleOrDefault();
                    Assert.True(rail != null, output);
                    var styles = (DBDictionary)tr.GetObject(db.MLStyleDictionaryId, OpenMode.ForRead);
                    Assert.Equal(styles.GetAt("__RAIL35__"), rail.Style);
                    Assert.Equal(2, rail.NumberOfVertices);
                    Extents3d ext = rail.GeometricExtents;
                    Assert.True(ext.MinPoint.IsEqualTo(new Point3d(10, -7.5, 0)) && ext.MaxPoint.IsEqualTo(new Point3d(100, 27.5, 0)), ext.ToString());
                }
            });
        }

        [Fact]
        public void TestCabi_ReadsTheWorkDBAndLeavesTheDrawingAsItWas()
        {
            var page = WireTests.NewPage(session, "TestCabi");
            var before = ModelSpace(page);
            string output = session.Run("TestCabi\n");

            Assert.DoesNotContain("Error", output);
            Assert.Equal(before, ModelSpace(page));
        }

        [Fact]
        public void TestSave_WithoutItsDemoDrawingDoesNothing()
        {
            const string path = @"C:\project\QUAVIREL Electrical V2\Demo\DEMO_SAMPLE01\001.dwg";
            Assert.False(File.Exists(path));
            string output = session.Run("TestSave\n");

            Assert.DoesNotContain("Error", output);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void CatalogTest_OpensTheCatalogFilteredToItsMaker()
        {
            using (var saved = new SavedSettings())
            {
                string catalog = SystemManager.Instance.CatalogDBPath = saved.Copy(saved.CatalogDBPath);
                ProjectSupport.Query(catalog, "INSERT INTO JIS (SEQNUMBER, Category, MAKER, CATALOGNO, Obsolete) VALUES (4, 'リレー', '富士電機', 'SK-1', 0)");
                string[] shown = null;
                HostSession.AnswerDialog<FormCatalog>(f =>
                {
                    var grid = Ui.Find<DataGridView>(f, "gridMain");
                    shown = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow && r.Visible).Select(r => (string)r.Cells["CATALOGNO"].Value).ToArray();
                    Ui.Click(f, "buttonClose");
                });
                string output = session.Run("CatalogTest\n");

                Assert.True(shown != null, output);
                Assert.Equal(new[] { "SK-1" }, shown);
            }
        }

        [Fact]
        public void ProjTest_ReadsThePickedEntityAndLeavesTheDrawingAsItWas()
        {
            var page = WireTests.NewPage(session, "ProjTest");
            session.Run("InsertSegment\n10,10\n50,10\n\n");
            var before = ModelSpace(page);
            string output = session.Run("ProjTest\n30,10\n");

            Assert.Contains("Select:", output);
            Assert.DoesNotContain("Error", output);
            Assert.Equal(before, ModelSpace(page));
        }

        [Fact]
        public void BoardEditor_EchoesTheTypedName()
        {
            string output = session.Run("BoardEditor\nBOARD1\n");

            Assert.Contains("BlockName:BOARD1aaaaaaaaaa", output.Replace("\r", "").Replace("\n", ""));
        }

        [Fact]
        public void TraceSegment_TracesFromAPickedWireOfABranchingNet()
        {
            var page = WireTests.NewPage(session, "Trace");
            session.Run("InsertSegment\n10,10\n50,10\n\n");
            session.Run("InsertSegment\n30,0\n30,10\n\n");
            session.Run("InsertSegment\n50,10\n50,40\n\n");
            DBManagerTests.SavePage(page);
            string output = session.Run("TraceSegment\n20,10\n");

            Assert.Contains("Select Segment:", output);
            Assert.DoesNotContain("Error", output);
        }

        private static readonly Assembly Plugin = typeof(ExtendApplication).Assembly;

        /// <summary>Writes a row into the project's temporary DB table of changed symbols (made as the plug-in makes it).</summary>
        private static void LeaveChange(TestProject project, string handle, string tag, string reports)
        {
            ProjectSupport.Query(project.TemporaryDbPath, (string)Plugin.GetType("EVNETO.DBManager.ChangedSymbol").GetField("QueryCreateTempTable").GetValue(null));
            ProjectSupport.Query(project.TemporaryDbPath,
                "INSERT INTO DIFF_Symbol (PageNodeId, Handle, State, Location, Tag, Maker, CatalogNo, Reports, FromTo, SymbolGroupType) VALUES (@p0, @p1, 3, '+A', @p2, 'MAKER-A', 'RY-2C', @p3, '', 0)",
                project.Pages[0].Id.Id, handle, tag, reports);
        }

        /// <summary>The parts rows of the DB manager's error box for the project: page|location|tag|catalog no.|status.</summary>
        private static string[] ErrorBoxRows(TestProject project)
        {
            return HostSession.OnHost(() =>
            {
                var box = (Control)Plugin.GetType("EVNETO.DBManager.DBTreeManager").GetField("_errBox", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                if (box == null || !box.Visible)
                    return null;
                var grid = box.Controls.Find("grid", true).OfType<DataGridView>().Single();
                Func<DataGridViewRow, string, object> cell = (r, name) => r.Cells[grid.Columns.Cast<DataGridViewColumn>().Single(c => c.DataPropertyName == name).Index].Value;
                return grid.Rows.Cast<DataGridViewRow>()
                    .Where(r => (string)r.DataBoundItem.GetType().GetProperty("DBPath").GetValue(r.DataBoundItem) == project.DbPath)
                    .Select(r => string.Join("|", new[] { "Page", "Location", "Tag", "CatalogNo", "StatusString" }.Select(c => cell(r, c)))).ToArray();
            });
        }

        private static string PartsReport(TestProject project)
        {
            return "[" + project.Pages[0].Id.Id + "|30|" + (int)SheetAttribute.Category.Buhin + "]";
        }

        /// <summary>
        /// S7 (PRO edition): another session changed a symbol that a parts list of the project shows and left the change
        /// in the project's temporary DB; when a page of the project becomes the active drawing, the change is shown in
        /// the DB manager's error box.
        /// </summary>
        [Fact]
        public void ActivatingAPage_ShowsTheSymbolChangesLeftInTheTemporaryDB()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Diff"), 2);
            LeaveChange(project, "2F", "X1", PartsReport(project));

            DeviceTests.InEdition("PRO", () => ProjectSupport.OpenPage(project.Pages[0]));

            Assert.Equal(new[] { "001|+A|X1|RY-2C|変更" }, ErrorBoxRows(project));
        }

        /// <summary>S7: a project's temporary DB is looked at once per session: a change left after that is not shown on a later activation.</summary>
        [Fact]
        public void ActivatingAPageAgain_DoesNotLookAtTheProjectAgain()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("DiffOnce"), 2);
            LeaveChange(project, "2F", "X1", PartsReport(project));

            DeviceTests.InEdition("PRO", () =>
            {
                ProjectSupport.OpenPage(project.Pages[0]);
                LeaveChange(project, "3A", "X2", PartsReport(project));
                ProjectSupport.OpenPage(project.Pages[1]);
                ProjectSupport.OpenPage(project.Pages[0]);
            });

            Assert.Equal(new[] { "001|+A|X1|RY-2C|変更" }, ErrorBoxRows(project));
        }

        /// <summary>S7: a row whose report list does not parse clears every row the temporary DB holds, and nothing is shown.</summary>
        [Fact]
        public void ActivatingAPage_WithARowThatDoesNotParse_ClearsAllRows()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("DiffBad"), 2);
            LeaveChange(project, "2F", "X1", PartsReport(project));
            LeaveChange(project, "3A", "X2", "[x|30|1]");

            DeviceTests.InEdition("PRO", () => ProjectSupport.OpenPage(project.Pages[0]));

            Assert.True(ErrorBoxRows(project) == null || ErrorBoxRows(project).Length == 0);
            Assert.Equal(0L, ProjectSupport.Query(project.TemporaryDbPath, "SELECT COUNT(*) FROM DIFF_Symbol").Rows[0][0]);
        }

        /// <summary>Sets the TAG attribute of a symbol on an open page, as editing the attribute does. Host thread inside.</summary>
        private static void SetTag(PageNode page, string handle, string tag)
        {
            HostSession.OnHost(() =>
            {
                var doc = ProjectSupport.DocumentOf(page);
                using (doc.LockDocument())
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var br = (BlockReference)tr.GetObject(doc.Database.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForRead);
                    foreach (ObjectId id in br.AttributeCollection)
                    {
                        var attr = (AttributeReference)tr.GetObject(id, OpenMode.ForWrite);
                        if (attr.Tag == "TAG")
                            attr.TextString = tag;
                    }
                    tr.Commit();
                }
            });
        }

        /// <summary>
        /// A project whose coil K1 is shown by a parts list placed on page 001; in the PRO edition K1's tag is changed to
        /// K9 and the page saved, the report-update question answered with answer. Returns the question.
        /// </summary>
        private string ChangeReportedSymbolAndSave(string prefix, DialogResult answer, out TestProject project, out string k1, out System.Data.DataRow report)
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(prefix), 1);
            string h = HostSession.OnHost(() =>
            {
                string placed = OutputSupport.Place(p.Pages[0], "Coil", 50, 100, OutputSupport.Values("K1", "+A", "MK", "RY-1"));
                OutputSupport.Save(p.Pages[0]);
                return placed;
            });
            session.Run("");
            report = ReportTests.TableOnFirstPage(p, new[] { "TAG", "LOCATION", "MAKER", "CATALOGNO" });

            System.Runtime.CompilerServices.StrongBox<string> question = null;
            DeviceTests.InEdition("PRO", () =>
            {
                SetTag(p.Pages[0], h, "K9");
                question = ProjectSupport.AnswerMessage(answer);
                DBManagerTests.SavePage(p.Pages[0]);
            });
            project = p;
            k1 = h;
            return question.Value;
        }

        /// <summary>
        /// Report monitoring (PRO edition): a symbol that a placed parts list shows is changed and its page saved; on
        /// the idle after the save the change is detected and the question to update the reports appears; answered No,
        /// the change is kept in the project's temporary DB and shown in the DB manager's error box.
        /// </summary>
        [Fact]
        public void SavingAPageWithAChangedSymbolOfAReport_AsksToUpdateTheReports_NoKeepsTheChange()
        {
            TestProject project;
            string k1;
            System.Data.DataRow report;
            Assert.Equal("シンボルが変更されました。帳票を更新しますか?", ChangeReportedSymbolAndSave("Monitor", DialogResult.No, out project, out k1, out report));
            Assert.Equal(new[] { "001|+A|K9|RY-1|変更" }, ErrorBoxRows(project));
            var kept = ProjectSupport.Query(project.TemporaryDbPath, "SELECT Handle, Tag FROM DIFF_Symbol").Rows.Cast<System.Data.DataRow>()
                .Select(r => r[0] + "|" + r[1]).ToArray();
            Assert.Equal(new[] { k1 + "|K9" }, kept);
        }

        /// <summary>Report monitoring (PRO edition): answered Yes, the placed parts list is updated with the change and nothing is kept.</summary>
        [Fact]
        public void SavingAPageWithAChangedSymbolOfAReport_AnsweredYes_UpdatesTheReport()
        {
            TestProject project;
            string k1;
            System.Data.DataRow report;
            Assert.Equal("シンボルが変更されました。帳票を更新しますか?", ChangeReportedSymbolAndSave("MonitorYes", DialogResult.Yes, out project, out k1, out report));
            Assert.Equal(new[] { "K9", "+A", "MK", "RY-1" }, ReportTests.TableAttributes(project.PagePath(0), (string)report["Handle"]));
            Assert.Empty(ErrorBoxRows(project) ?? new string[0]);
            Assert.Equal(0L, ProjectSupport.Query(project.TemporaryDbPath, "SELECT COUNT(*) FROM DIFF_Symbol").Rows[0][0]);
        }
    }
}
