using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.GUI;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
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

        private void SaveAllPages() { session.Run("BatchSaveAll\n"); }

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
        }

        // ---- P12 ----

        /// <summary>
        /// Places a cross-page connection symbol (WatariDep / WatariArr of the library) with its signal code typed into
        /// the symbol's attribute dialog. Returns its handle.
        /// </summary>
        private string PlaceWatari(string symbol, string point, string signalCode)
        {
            HostSession.AnswerDialog<FormEditPageSymbol>(f =>
            {
                var grid = f.Controls.Find("gridAtt", true).OfType<DataGridView>().Single();
                f.SetCell(grid.Rows.Cast<DataGridViewRow>().Single(r => f.GetCell(r, "ClmTag") == "SIGNALCODE"), "ClmTextString", signalCode);
            });
            session.Run("TestPlaceSymbol\n" + symbol + "\n" + point + "\n*Cancel*\n");
            return HostSession.OnHost(() =>
            {
                var db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>()
                        .Last(b => !b.IsErased && b.GetXDataForApplication("WatariSymbol") != null).Handle.ToString();
                }
            });
        }

        /// <summary>Two pages joined by signal S1: page 001 a wire ending on a departure symbol, page 002 an arrival symbol with its wire.</summary>
        private TestProject JoinedPages(string name)
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(name), 2);
            session.Run("InsertSegment\n10,50\n100,50\n\n");
            PlaceWatari("WatariArr", "10,50", "S1");
            ProjectSupport.OpenPage(p.Pages[0]);
            session.Run("InsertSegment\n10,50\n100,50\n\n");
            PlaceWatari("WatariDep", "100,50", "S1");
            session.Run("BatchSaveAll\n");
            return p;
        }

        [Fact]
        public void NumberingAWireThatLeavesThePage_NumbersItsContinuationOnTheConnectedPage()
        {
            var p = JoinedPages("P12_");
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
    }
}
