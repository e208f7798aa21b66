using System;
using System.IO;
using System.Linq;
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
    /// <summary>T1-T8: the code's own test and debug commands.</summary>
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
        public void CatalogTest_RegeneratesTheCatalogAndOpensItFilteredToItsMaker()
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
    }
}
