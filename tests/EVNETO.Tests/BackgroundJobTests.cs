/*
 * Tests the work that runs behind host events. Each test edits or fills in data on the host thread
 * through HostSession.OnHost, then triggers a page open or QUIT and checks the drawing and the
 * project's SQLite tables afterwards. The first test saves a block whose attribute is in the old
 * form, reopens the page, and expects the tag and prompt to have been rewritten. The second test
 * draws three lines as report sheets, writes report-set and report rows straight into the
 * database, runs QUIT, and then reads the saved DWG and the tables. Both tests share the "Host"
 * collection fixture, so xUnit does not run them in parallel.
 */
using System;
using System.Linq;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;

namespace EVNETO.Tests
{
    /// <summary>S6-S9: the jobs that run behind the commands (reactors, activation, quit, open).</summary>
    [Collection("Host")]
    public class BackgroundJobTests
    {
        /// <summary>
        /// Host fixture shared by every test in the "Host" collection; the tests use it to create
        /// projects and to send commands through Run.
        /// </summary>
        private readonly HostSession session;

        /// <summary>
        /// xUnit injects the collection fixture, so every test class in the collection gets the
        /// same session.
        /// </summary>
        public BackgroundJobTests(HostSession session)
        {
            this.session = session;
        }

        [Fact]
        public void OpeningAPage_RepairsTheTerminalTagsOfFreeSymbols()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("FreeSym"), 1);
            var page = project.Pages[0];
            // A free symbol as older drawings hold it: terminal tags without a number of their own and without a prompt.
            HostSession.OnHost(() =>
            {
                // The block is built straight in the page's database, so no command runs that
                // could apply the newer tag form while it is created.
                var db = ProjectSupport.DocumentOf(page).Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                    var btr = new BlockTableRecord { Name = "FREE1" };
                    var defId = bt.Add(btr);
                    tr.AddNewlyCreatedDBObject(btr, true);
                    // The definition has tag "TERMINAL_3", an empty prompt and default text "1";
                    // the assertions later expect "TERMINAL3" and a filled-in prompt.
                    var def = new AttributeDefinition(new Point3d(0, 0, 0), "1", "TERMINAL_3", "", db.Textstyle);
                    btr.AppendEntity(def);
                    tr.AddNewlyCreatedDBObject(def, true);
                    // The xdata set on the reference below names this application, so it is
                    // registered in the same transaction first.
                    var rat = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                    var app = new RegAppTableRecord { Name = "FreeSymbol" };
                    rat.Add(app);
                    tr.AddNewlyCreatedDBObject(app, true);

                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                    var br = new BlockReference(new Point3d(10, 10, 0), defId);
                    ms.AppendEntity(br);
                    tr.AddNewlyCreatedDBObject(br, true);
                    var att = new AttributeReference();
                    // Copies the definition into the reference and places it through the block
                    // transform, so the reference also starts with the tag "TERMINAL_3".
                    att.SetAttributeFromBlock(def, br.BlockTransform);
                    br.AttributeCollection.AppendAttribute(att);
                    tr.AddNewlyCreatedDBObject(att, true);
                    // Only the application name marks the symbol; the "x" payload is never
                    // checked.
                    br.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "FreeSymbol"), new TypedValue((int)DxfCode.ExtendedDataAsciiString, "x"));
                    tr.Commit();
                }
            });
            // Saving and closing before OpenPage means any repair must come from the job that runs
            // when the page opens, not from the edit above.
            DBManagerTests.SavePage(page);
            DBManagerTests.ClosePage(page);

            ProjectSupport.OpenPage(page);

            HostSession.OnHost(() =>
            {
                var db = ProjectSupport.DocumentOf(page).Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    // Single throws if the repair dropped or duplicated the FREE1 reference, so
                    // the test also guards the reference count.
                    var br = ms.Cast<ObjectId>().Select(o => tr.GetObject(o, OpenMode.ForRead)).OfType<BlockReference>().Single(b => b.Name == "FREE1");
                    var def = ((BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead)).Cast<ObjectId>()
                        .Select(o => tr.GetObject(o, OpenMode.ForRead)).OfType<AttributeDefinition>().Single();
                    // The definition inside the block table record must be rewritten, not only the
                    // placed attribute.
                    Assert.Equal("TERMINAL3", def.Tag);
                    Assert.Equal("端子番号3", def.Prompt);
                    var att = (AttributeReference)tr.GetObject(br.AttributeCollection.Cast<ObjectId>().Single(), OpenMode.ForRead);
                    // The existing attribute reference is checked as well, because changing a
                    // definition does not by itself change references already placed.
                    Assert.Equal("TERMINAL3", att.Tag);
                }
            });
        }

        [Fact]
        public void Quit_ErasesTheReportsLeftOfASetThatLostOne_AndTheirRows()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("RepSet"), 2);
            var page = project.Pages[0];
            ProjectSupport.OpenPage(page);
            // Page node id, written as PageNodeId in every row below and used to filter the rows
            // after QUIT.
            long pageId = page.Id.Id;
            // Three report sheets of one report set on the page (set 1, sheets 0, 1, 2).
            var handles = HostSession.OnHost(() =>
            {
                var db = ProjectSupport.DocumentOf(page).Database;
                var list = new System.Collections.Generic.List<string>();
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);
                    // Lines at x = 0, 100 and 200, each 50 long, stand for sheets 0, 1 and 2;
                    // their handle strings let the saved file be checked later.
                    for (int i = 0; i < 3; i++)
                    {
                        var line = new Line(new Point3d(i * 100, 0, 0), new Point3d(i * 100 + 50, 0, 0));
                        ms.AppendEntity(line);
                        tr.AddNewlyCreatedDBObject(line, true);
                        list.Add(line.Handle.ToString());
                    }
                    tr.Commit();
                }
                return list;
            });
            DBManagerTests.SavePage(page);
            DBManagerTests.ClosePage(page);

            // The report writer's rows: the set, and the reports that remain (sheet 1 was deleted).
            HostSession.OnHost(() =>
            {
                using (var conn = new EVNETO.Common.SQLite.DBConnection(project.DbPath, true))
                {
                    var sets = new EVNETO.Report.Editor.ReportSetUtility(conn);
                    for (int i = 0; i < 3; i++)
                        sets.AddNewRow(conn, 1, (int)pageId, handles[i], i);
                    // DBTreeManager is found by name in the assembly that holds ExtendApplication,
                    // and its singleton comes from the static Instance property.
                    var manager = typeof(EVNETO.Common.IJEApp.ExtendApplication).Assembly.GetType("EVNETO.DBManager.DBTreeManager");
                    object instance = manager.GetProperty("Instance").GetValue(null);
                    // Written by the report job: the report table of another page (so the DB is one whose reports changed).
                    manager.GetMethod("DeleteReportRecord").Invoke(instance, new object[] { conn, project.Pages[1].Id.Id });
                }
                using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + project.DbPath))
                {
                    conn.Open();
                    // Report rows go in only for sheets 0 and 2, so sheet 1 is the one the set
                    // lost.
                    foreach (int i in new[] { 0, 2 })
                    {
                        using (var cmd = new System.Data.SQLite.SQLiteCommand("INSERT INTO DWG_Report (PageNodeId, Handle, Category) VALUES (@p, @h, 0)", conn))
                        {
                            cmd.Parameters.AddWithValue("@p", pageId);
                            cmd.Parameters.AddWithValue("@h", handles[i]);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            });

            // QUIT starts the quit job, which should clean up the incomplete set.
            session.Run("QUIT\n");

            // Both the report rows and the set rows for this page must be gone.
            Assert.Empty(DBManagerTests.Rows(project, "DWG_Report", pageId));
            Assert.Empty(DBManagerTests.Rows(project, "DWG_ReportSet", pageId));
            HostSession.OnHost(() =>
            {
                // The file is read from disk into a separate database with no document, so the
                // check sees what QUIT saved rather than an open editor's memory.
                using (var db = new Database(false, true))
                {
                    db.ReadDwgFile(page.GetDwgFullPath(), System.IO.FileShare.Read, true, "");
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                        var left = ms.Cast<ObjectId>().Select(o => tr.GetObject(o, OpenMode.ForRead)).OfType<Line>().Select(l => l.Handle.ToString()).ToList();
                        // The remaining sheets 0 and 2 are erased, and sheet 1, which had no
                        // report row, stays.
                        Assert.DoesNotContain(handles[0], left);
                        Assert.DoesNotContain(handles[2], left);
                        Assert.Contains(handles[1], left);
                    }
                }
            });
        }
    }
}
