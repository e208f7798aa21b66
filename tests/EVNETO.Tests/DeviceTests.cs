/*
 * Tests InsertDevice, which places a device on a board from a primary circuit.
 * ProjectWithBoardAndPrimary builds each test's page: the primary circuit comes from
 * TestPlaceSymbol and gets its catalog data written directly through CircuitSymbol. The cabinet
 * and board come from commands with queued dialog answers. InEdition switches a private static
 * edition field by reflection around a body and restores it afterwards. AnswerInsertDevice queues
 * the FormInsertDevice answer before InsertDevice runs and records the dialog's list. Tests then
 * check the board and cabinet blocks, REFEDITNAME around SaveRefEdit, and the work-DB row written
 * on save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVNETO.Cabinet;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>K5: devices placed on boards from their primary circuits (InsertDevice, InsertToBoardBlock, SaveRefEdit).</summary>
    [Collection("Host")]
    public class DeviceTests
    {
        private readonly HostSession session;

        public DeviceTests(HostSession session)
        {
            this.session = session;
            // Registers the test assembly's commands on the host thread, so TestPlaceSymbol can be
            // run in every test.
            HostSession.OnHost(() => CommandLine.RegisterCommands(typeof(TestPlaceSymbolCommand).Assembly));
        }

        /// <summary>Runs body in the given product edition (a test's own setting, as ACADPREFIX), then restores it.</summary>
        internal static void InEdition(string edition, Action body)
        {
            // AppConstants is found by name in FormInsertDevice's assembly. AppEdition is an enum
            // field, so edition is parsed by member name; the tests pass "PRO" and "LT".
            var type = typeof(FormInsertDevice).Assembly.GetType("EVNETO.Common.IJEApp.AppConstants");
            var field = type.GetField("AppEdition", BindingFlags.Static | BindingFlags.NonPublic);
            // The previous value is restored in finally, so a failing body does not leave later
            // tests of the collection in the switched edition.
            object saved = field.GetValue(null);
            field.SetValue(null, Enum.Parse(field.FieldType, edition));
            try
            {
                body();
            }
            finally
            {
                field.SetValue(null, saved);
            }
        }

        /// <summary>
        /// A page with cabinet CAB at 0,0, its front board B1 (500 x 700) placed at 1000,0, and a primary circuit K1 at
        /// 3000,0 whose catalog item is the relay RY-2C of the shipped catalog (W 30, H 40, no shape file).
        /// </summary>
        private TestProject ProjectWithBoardAndPrimary(string name, out BlockReference board, bool right = false)
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(name), 1);
            var page = project.Pages[0];
            // The primary circuit is placed at 3000,0 before the cabinet, so at this point it is
            // the only reference with CircuitSymbol xdata on the page.
            session.Run("TestPlaceSymbol\nPrimaryCircuit\n3000,0\n");
            string handle = CabinetTests.References(page).Single(b => b.GetXDataForApplication("CircuitSymbol") != null).Handle.ToString();
            // The catalog item as the attribute dialog's catalog choice sets it.
            HostSession.OnHost(() =>
            {
                var db = ProjectSupport.DocumentOf(page).Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // The symbol is loaded by handle and page id. AppLoad must succeed before the
                    // setters run, and AppSave followed by Commit writes the values into the
                    // drawing.
                    var symbol = new CircuitSymbol(handle, page.Id.Id);
                    Assert.True(symbol.AppLoad(tr, db));
                    symbol.SetTag(tr, db, "K1");
                    symbol.SetLocation(tr, db, "+P1");
                    symbol.SetAttribute(tr, db, "MAKER", "MAKER-A");
                    symbol.SetAttribute(tr, db, "CATALOGNO", "RY-2C");
                    // This Option text is later asserted on the device, showing that the device
                    // copies it from the circuit.
                    symbol.Option = "[V2]|JIS||1";
                    symbol.AppSave(tr, db);
                    tr.Commit();
                }
            });
            // right is passed on to the cabinet's dialog answer. The tests that set it find the
            // device drawn in the cabinet's right view.
            CabinetTests.AnswerCabinet("CAB", 600, 800, 400, right);
            session.Run("AddCabinet\n0,0\n");
            var cabi = CabinetTests.References(page).Single(b => b.GetXDataForApplication("CabinetShape") != null);
            // The board's location +P1 matches the circuit's location set above.
            CabinetTests.AnswerBoard("B1", CabinetShape.eFace.eFront, 500, 700, 50, 50, 10, "+P1");
            // The new board is left edited in place; the edit is closed.
            session.Run("AddBoard\n" + CabinetTests.HandleOf(cabi) + "\n1000,0\nSaveRefEdit\n");
            // The board reference is handed back, and its BlockTableRecord is where placed devices
            // are looked for.
            board = CabinetTests.References(page).Single(b => b.GetXDataForApplication("InnerBoard") != null);
            return project;
        }

        /// <summary>
        /// Answers the device dialog: notes what it lists (tag → "済" for a placed device), chooses the board and the
        /// circuit with the given tag and presses OK; with no tag it cancels.
        /// </summary>
        private static Dictionary<string, string> AnswerInsertDevice(string boardName, string tag)
        {
            // The grid is read before any button is pressed, so listed shows the dialog as it
            // opened.
            var listed = new Dictionary<string, string>();
            HostSession.AnswerDialog<FormInsertDevice>(f =>
            {
                var grid = CabinetTests.Field<DataGridView>(f, "gridCircuit");
                foreach (DataGridViewRow row in grid.Rows)
                    listed[(string)row.Cells["clmTag"].Value] = (string)row.Cells["clmPlaced"].Value;
                // With no tag the dialog is cancelled, and only the listing matters to the caller.
                if (tag == null)
                {
                    CabinetTests.Field<Button>(f, "btnCancel").PerformClick();
                    return;
                }
                var combo = CabinetTests.Field<ComboBox>(f, "comboBoard");
                // Combo items are KeyValuePair<string, InnerBoard>. The index is picked by board
                // name, and Single throws unless exactly one board has that name.
                combo.SelectedIndex = Enumerable.Range(0, combo.Items.Count)
                    .Single(i => ((KeyValuePair<string, InnerBoard>)combo.Items[i]).Value.Name == boardName);
                grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["clmTag"].Value == tag).Selected = true;
                CabinetTests.Field<Button>(f, "btnOK").PerformClick();
            });
            return listed;
        }

        /// <summary>Tag → text of the attributes of a block reference.</summary>
        private static Dictionary<string, string> AttributesOf(BlockReference br)
        {
            return HostSession.OnHost(() =>
            {
                var result = new Dictionary<string, string>();
                // The transaction is only read from and is never committed.
                using (var tr = br.Database.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in br.AttributeCollection)
                    {
                        var att = (AttributeReference)tr.GetObject(id, OpenMode.ForRead);
                        result[att.Tag] = att.TextString;
                    }
                }
                return result;
            });
        }

        [Fact]
        public void InsertDevice_PlacesTheCatalogFrontShapeOfTheCircuitOnTheBoard_AndSaveRefEditKeepsItThere()
        {
            var project = ProjectWithBoardAndPrimary("Device", out var board);
            string output = null;
            Dictionary<string, string> listed = null;
            // InsertDevice runs in the PRO edition; InsertDevice_DoesNothingInTheLtEdition shows
            // the LT case.
            InEdition("PRO", () =>
            {
                listed = AnswerInsertDevice("B1", "K1");
                // InsertToBoardBlock opens the board for editing in place and the shape is dragged to 200,-300 on it.
                output = session.Run("InsertDevice\n200,-300\n");
            });
            // Before placing, K1 is the only row and its placed mark is empty.
            Assert.True(listed.Count == 1 && listed["K1"] == "", output);
            // The board block is still being edited in place after InsertDevice, under a name made
            // from cabinet, board and face.
            Assert.True("Board-CAB-B1-eFront" == HostSession.OnHost(() => (string)CoreApplication.GetSystemVariable("REFEDITNAME")), output);
            output += session.Run("SaveRefEdit\n");

            // An empty REFEDITNAME shows that SaveRefEdit closed the edit.
            Assert.Equal("", HostSession.OnHost(() => (string)CoreApplication.GetSystemVariable("REFEDITNAME")));
            var device = CabinetTests.Contents(board.BlockTableRecord).OfType<BlockReference>().SingleOrDefault(b => b.GetXDataForApplication("DeviceSymbol") != null);
            Assert.True(device != null, output);
            Assert.True(device.Position.IsEqualTo(new Point3d(200, -300, 0)), device.Position.ToString());
            // The front shape: the catalog item's 30 x 40 outline around the insertion point.
            var outline = CabinetTests.Contents(device.BlockTableRecord).OfType<Polyline>().Single();
            // The 30 by 40 outline is centred on the insertion point: x from -15 to 15 and y from
            // -20 to 20.
            Assert.Equal(new Extents3d(new Point3d(-15, -20, 0), new Point3d(15, 20, 0)), outline.GeometricExtents);
            // The circuit's data, and the device belongs to the board.
            var atts = AttributesOf(device);
            Assert.Equal(new[] { "K1", "+P1", "MAKER-A", "RY-2C" }, new[] { atts["TAG"], atts["LOCATION"], atts["MAKER"], atts["CATALOGNO"] });
            HostSession.OnHost(() =>
            {
                var db = board.Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // The device symbol is loaded by ObjectId and page id. Its ParentHandle ties
                    // it to the board.
                    var symbol = new DeviceSymbol(device.ObjectId, project.Pages[0].Id.Id);
                    Assert.True(symbol.AppLoad(tr, db));
                    Assert.Equal(board.Handle.ToString(), symbol.ParentHandle);
                    Assert.Equal("[V2]|JIS||1", symbol.Option);
                }
            });

            // Asked again, the dialog lists the circuit as placed.
            InEdition("PRO", () =>
            {
                listed = AnswerInsertDevice("B1", null);
                output = session.Run("InsertDevice\n");
            });
            Assert.True(listed["K1"] == "済", output);
        }

        /// <summary>The device views (right view and the like) drawn in the cabinet's block.</summary>
        private static List<BlockReference> DeviceViews(BlockReference cabinet)
        {
            // Device views are the references inside the cabinet's block that carry DeviceView
            // xdata.
            return CabinetTests.Contents(cabinet.BlockTableRecord).OfType<BlockReference>().Where(b => b.GetXDataForApplication("DeviceView") != null).ToList();
        }

        [Fact]
        public void SaveRefEdit_AfterInsertDevice_RebuildsTheCabinetWithTheDeviceInItsRightView_OnlyForThatEdit()
        {
            var project = ProjectWithBoardAndPrimary("DeviceCabinet", out var board, right: true);
            var cabinet = CabinetTests.References(project.Pages[0]).Single(b => b.GetXDataForApplication("CabinetShape") != null);
            string output = null;
            InEdition("PRO", () =>
            {
                AnswerInsertDevice("B1", "K1");
                output = session.Run("InsertDevice\n200,-300\n");
            });
            // No view exists yet: the cabinet is rebuilt only when the edit is closed.
            Assert.Empty(DeviceViews(cabinet));
            output += session.Run("SaveRefEdit\n");

            // Closing the edit rebuilt the cabinet: its right view shows the relay's right shape (D 60 x H 40).
            var device = CabinetTests.Contents(board.BlockTableRecord).OfType<BlockReference>().Single(b => b.GetXDataForApplication("DeviceSymbol") != null);
            var view = DeviceViews(cabinet).SingleOrDefault();
            Assert.True(view != null, output);
            // The view's xdata holds the device's handle among its string values.
            Assert.Contains(device.Handle.ToString(), view.GetXDataForApplication("DeviceView").AsArray().Select(v => v.Value as string));
            var outline = CabinetTests.Contents(view.BlockTableRecord).OfType<Polyline>().Single().GeometricExtents;
            // Right view width 60 and height 40, from the outline's extents.
            Assert.Equal(new[] { 60.0, 40.0 }, new[] { outline.MaxPoint.X - outline.MinPoint.X, outline.MaxPoint.Y - outline.MinPoint.Y });

            // The handlers went with that close: a later edit of the board closed by hand leaves the cabinet as it is.
            var before = CabinetTests.Contents(cabinet.BlockTableRecord).Select(e => e.ObjectId).ToList();
            // The board is preselected so that the scripted REFEDIT takes it, and REFCLOSE with S
            // saves the edit by hand.
            HostSession.OnHost(() => ProjectSupport.DocumentOf(project.Pages[0]).Editor.SetImpliedSelection(new[] { board.ObjectId }));
            output = session.Run("REFEDIT\nOK\nA\nY\nREFCLOSE\nS\n");
            Assert.True("" == HostSession.OnHost(() => (string)CoreApplication.GetSystemVariable("REFEDITNAME")), output);
            Assert.Equal(before, CabinetTests.Contents(cabinet.BlockTableRecord).Select(e => e.ObjectId).ToList());
        }

        [Fact]
        public void ACancelledRefClose_DropsTheHandlers_SoTheLaterCloseDoesNotRebuildTheCabinet()
        {
            var project = ProjectWithBoardAndPrimary("DeviceCancel", out var board, right: true);
            var cabinet = CabinetTests.References(project.Pages[0]).Single(b => b.GetXDataForApplication("CabinetShape") != null);
            string output = null;
            InEdition("PRO", () =>
            {
                AnswerInsertDevice("B1", "K1");
                output = session.Run("InsertDevice\n200,-300\n");
            });
            // A cancelled REFCLOSE leaves the board's edit open, as the next assertion shows.
            output += session.Run("REFCLOSE\n*Cancel*\n");
            Assert.True("Board-CAB-B1-eFront" == HostSession.OnHost(() => (string)CoreApplication.GetSystemVariable("REFEDITNAME")), output);
            // The device stays on the board but no view appears, because the handlers were dropped
            // with the cancelled close.
            output += session.Run("SaveRefEdit\n");
            Assert.Single(CabinetTests.Contents(board.BlockTableRecord).OfType<BlockReference>().Where(b => b.GetXDataForApplication("DeviceSymbol") != null));
            Assert.True(DeviceViews(cabinet).Count == 0, output);
        }

        [Fact]
        public void SavingThePage_RecordsTheDeviceOnTheBoard_SoTheCircuitStaysPlacedWhenThePageIsClosed()
        {
            var project = ProjectWithBoardAndPrimary("DeviceSaved", out var board);
            var page = project.Pages[0];
            string output = null;
            InEdition("PRO", () =>
            {
                AnswerInsertDevice("B1", "K1");
                output = session.Run("InsertDevice\n200,-300\nSaveRefEdit\n");
            });
            var device = CabinetTests.Contents(board.BlockTableRecord).OfType<BlockReference>().Single(b => b.GetXDataForApplication("DeviceSymbol") != null);
            // Saving the page writes the device's DWG_PageSymbol row, which the query below reads.
            DBManagerTests.SavePage(page);

            // The device's row, with its board as parent, as the dialog and the cabinet tree read it back.
            var row = ProjectSupport.Query(project.DbPath, "SELECT * FROM DWG_PageSymbol WHERE PageNodeId = @p0 AND Handle = @p1", page.Id.Id, device.Handle.ToString()).Rows.Cast<System.Data.DataRow>().SingleOrDefault();
            Assert.True(row != null, output);
            Assert.Equal(new[] { "K1", "+P1", "RY-2C" }, new[] { row["Tag"], row["LocationNo"], row["CatalogNo"] });
            // SymbolGroupType is stored as a number; FromNumber maps it back and IsDeviceSymbol
            // checks the group.
            Assert.True(SymbolGroupTypeExt.FromNumber(Convert.ToInt16(row["SymbolGroupType"])).IsDeviceSymbol());
            // The Attributes column is text holding "XDATA.PARENTHANDLE" with the board's handle.
            Assert.Contains("\"XDATA.PARENTHANDLE\":\"" + board.Handle + "\"", (string)row["Attributes"]);

            // With its page closed, InsertDevice on another page of the project lists the circuit as placed.
            ProjectSupport.AddPage(project.ProjectId, "002");
            DBManagerTests.ClosePage(page);
            Dictionary<string, string> listed = null;
            InEdition("PRO", () =>
            {
                listed = AnswerInsertDevice("B1", null);
                output = session.Run("InsertDevice\n");
            });
            // K1 shows as placed although its page is closed, which the saved row alone can
            // supply.
            Assert.True(listed.Count == 1 && listed["K1"] == "済", output);
        }

        [Fact]
        public void InsertDevice_DoesNothingInTheLtEdition()
        {
            ProjectWithBoardAndPrimary("DeviceLT", out var board);
            InEdition("LT", () =>
            {
                string output = session.Run("InsertDevice\n");
                // In LT the command output never reaches InsertToBoardBlock, and the board holds
                // no block reference.
                Assert.DoesNotContain("InsertToBoardBlock", output);
            });
            Assert.Empty(CabinetTests.Contents(board.BlockTableRecord).OfType<BlockReference>());
        }
    }
}
