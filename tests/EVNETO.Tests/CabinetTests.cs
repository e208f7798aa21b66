/*
 * Tests the cabinet and board commands end to end against the shared host session. Each test
 * answers a dialog before running the command that opens it. It then sends the command as scripted
 * prompt input and reads the page drawing back on the host thread, checking block names, insertion
 * points, block contents, extended-data tags and colours. The dialog helpers reach into the forms'
 * controls by field name through reflection. One test writes the page scale straight into the
 * project's SQLite database so the next regeneration picks it up. The helpers are internal static
 * so other test classes can reuse them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVNETO.Cabinet;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>K2-K5: cabinets and boards on a project page, devices placed on boards.</summary>
    [Collection("Host")]
    public class CabinetTests
    {
        /// <summary>
        /// The xUnit "Host" collection fixture shares this session across tests, and tests in one
        /// collection do not run in parallel, so state on the host carries from one command to the
        /// next.
        /// </summary>
        private readonly HostSession session;

        public CabinetTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Looks up an instance field by name, public or not, and casts its value; a wrong name
        /// makes GetField return null and the call fails with a NullReferenceException rather than
        /// an assertion.
        /// </summary>
        internal static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        /// <summary>Fills the cabinet dialog (size, depth, door depth, views) and presses OK.</summary>
        internal static void AnswerCabinet(string name, decimal w, decimal h, decimal d, bool right = false, bool door = false)
        {
            // Every control is set before OK is pressed, so no value from an earlier dialog leaks
            // in; the dialog must be answered before the command that shows it runs.
            HostSession.AnswerDialog<FormCabinet>(f =>
            {
                Field<TextBox>(f, "textBoxName").Text = name;
                Field<NumericUpDown>(f, "numW").Value = w;
                Field<NumericUpDown>(f, "numH").Value = h;
                Field<NumericUpDown>(f, "numD").Value = d;
                // Thickness is always 2 and door depth always 20, which is why the dialog-only
                // test expects DoorD to be 20.
                Field<NumericUpDown>(f, "numT").Value = 2;
                Field<NumericUpDown>(f, "numDoorD").Value = 20;
                Field<CheckBox>(f, "checkRight").Checked = right;
                Field<CheckBox>(f, "checkDoor").Checked = door;
                Field<Button>(f, "buttonOK").PerformClick();
            });
        }

        /// <summary>What lies in the page drawing's model space, and the block definitions by name.</summary>
        internal static List<BlockReference> References(PageNode page)
        {
            // The transaction is only read from and is never committed, so disposing it changes
            // nothing in the drawing.
            return HostSession.OnHost(() =>
            {
                Document doc = ProjectSupport.DocumentOf(page);
                var list = new List<BlockReference>();
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(doc.Database), OpenMode.ForRead);
                    foreach (ObjectId id in ms)
                    {
                        // The pattern match skips polylines, text and other entities, so the list
                        // holds block references only.
                        if (tr.GetObject(id, OpenMode.ForRead) is BlockReference br)
                            list.Add(br);
                    }
                }
                return list;
            });
        }

        [Fact]
        public void AddCabinet_BuildsTheCabinetBlockAndPlacesIt()
        {
            var page = WireTests.NewPage(session, "Cabi");
            AnswerCabinet("CAB1", 600, 800, 400);
            // The script text answers the command's prompts in order; here the single point
            // 100,200 is the insertion point.
            string output = session.Run("AddCabinet\n100,200\n");

            var refs = References(page);
            // The cabinet is found by its CabinetShape extended data, not by name; SingleOrDefault
            // yields null when none exists, so the next assert can report the command output.
            var cabi = refs.SingleOrDefault(b => b.GetXDataForApplication("CabinetShape") != null);
            Assert.True(cabi != null, output);
            Assert.True(cabi.Position.IsEqualTo(new Point3d(100, 200, 0)));
            // The block name wraps the typed cabinet name, so CAB1 gives __CABI_CAB1__.
            Assert.Equal("__CABI_CAB1__", cabi.Name);
        }

        /// <summary>Opened without a shape, the dialog starts a new one and OK stores what was typed in it.</summary>
        [Fact]
        public void CabinetDialogWithoutAShape_StoresTheInputInANewShape()
        {
            AnswerCabinet("NEW", 600, 800, 400, right: true);
            // The form is built here with no shape, so the answer registered above fills it when
            // ShowDialog runs; a result other than OK yields null.
            var cabi = HostSession.OnHost(() =>
            {
                using (var f = new FormCabinet(null) { RegisteredNames = new[] { "CAB" } })
                    return f.ShowDialog() == DialogResult.OK ? f.Cabinet : null;
            });

            Assert.NotNull(cabi);
            Assert.Equal("NEW", cabi.Name);
            // The NumericUpDown decimals come back as doubles on the shape; 20 is the door depth
            // AnswerCabinet always sets.
            Assert.Equal(new[] { 600.0, 800.0, 400.0, 20.0 }, new[] { cabi.W, cabi.H, cabi.D, cabi.DoorD });
            Assert.True(cabi.Right);
            // Pitch has no control in the answer, so a new shape keeps the class default.
            Assert.Equal(CabinetShape.DefaultPitch, cabi.Pitch);
        }

        internal static void AnswerBoard(string name, CabinetShape.eFace face, decimal w, decimal h, decimal x = 0, decimal y = 0, decimal z = 0, string location = null)
        {
            HostSession.AnswerDialog<FormBoard>(f =>
            {
                Field<TextBox>(f, "textBoxName").Text = name;
                // The face is chosen by SelectedValue, which relies on the combo box being bound
                // with the enum values as its value member.
                Field<ComboBox>(f, "comboFace").SelectedValue = face;
                Field<NumericUpDown>(f, "numW").Value = w;
                Field<NumericUpDown>(f, "numH").Value = h;
                Field<NumericUpDown>(f, "numT").Value = 2;
                Field<NumericUpDown>(f, "numX").Value = x;
                Field<NumericUpDown>(f, "numY").Value = y;
                Field<NumericUpDown>(f, "numZ").Value = z;
                // Location is typed only when given, so otherwise the form's own value stays.
                if (location != null)
                    Field<TextBox>(f, "textBoxLocation").Text = location;
                Field<Button>(f, "btnOK").PerformClick();
            });
        }

        internal static bool BlockExists(PageNode page, string name)
        {
            return HostSession.OnHost(() =>
            {
                var db = ProjectSupport.DocumentOf(page).Database;
                using (var tr = db.TransactionManager.StartTransaction())
                    return ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead)).Has(name);
            });
        }

        /// <summary>
        /// Commands that pick an entity are answered by typing its handle in the script.
        /// </summary>
        internal static string HandleOf(BlockReference br) => br.Handle.ToString();

        /// <summary>A new page with a cabinet CAB placed at 0,0 (600 x 800 x 400).</summary>
        internal PageNode PageWithCabinet(string name, out BlockReference cabinet, bool right = false)
        {
            var page = WireTests.NewPage(session, name);
            AnswerCabinet("CAB", 600, 800, 400, right);
            session.Run("AddCabinet\n0,0\n");
            // Single fails the test at once if AddCabinet placed no cabinet or more than one.
            cabinet = References(page).Single(b => b.GetXDataForApplication("CabinetShape") != null);
            return page;
        }

        /// <summary>The entities of a block definition.</summary>
        internal static List<Entity> Contents(ObjectId blockId)
        {
            return HostSession.OnHost(() =>
            {
                var list = new List<Entity>();
                using (var tr = blockId.Database.TransactionManager.StartTransaction())
                {
                    var btr = (BlockTableRecord)tr.GetObject(blockId, OpenMode.ForRead);
                    foreach (ObjectId id in btr)
                        list.Add((Entity)tr.GetObject(id, OpenMode.ForRead));
                }
                return list;
            });
        }

        [Fact]
        public void EditCabinet_RebuildsTheBlockWithTheNewSize()
        {
            var page = PageWithCabinet("CabiEdit", out var cabi);
            AnswerCabinet("CAB", 900, 800, 400, right: true);
            // The dialog, answered with width 900 and the right view, opens on the cabinet picked
            // by handle.
            string output = session.Run("EditCabinet\n" + HandleOf(cabi) + "\n");

            // The reference is read again because the rebuild may have replaced the object held
            // from before.
            cabi = References(page).Single(b => b.GetXDataForApplication("CabinetShape") != null);
            var faces = Contents(cabi.BlockTableRecord).OfType<Polyline>().Where(p => p.GetXDataForApplication("CabinetFace") != null).ToList();
            Assert.True(faces.Count == 3, output);
            // The first tagged face polyline is taken as the front, so its X extent must match the
            // new width 900.
            var front = faces.First();
            Assert.Equal(900.0, front.GeometricExtents.MaxPoint.X - front.GeometricExtents.MinPoint.X, 6);
        }

        [Fact]
        public void EraseCabinet_RemovesTheReferenceAndItsBlock()
        {
            var page = PageWithCabinet("CabiErase", out var cabi);
            string output = session.Run("EraseCabinet\n" + HandleOf(cabi) + "\n");

            Assert.True(!References(page).Any(b => b.GetXDataForApplication("CabinetShape") != null), output);
            // Erasing must also purge the definition named after the cabinet CAB.
            Assert.False(BlockExists(page, "__CABI_CAB__"));
        }

        [Fact]
        public void AddBoard_PlacesTheBoardAndDrawsItInTheCabinet()
        {
            var page = PageWithCabinet("Board", out var cabi);
            AnswerBoard("B1", CabinetShape.eFace.eFront, 500, 700, 50, 50, 10);
            // The prompts take the cabinet handle first, then the board's insertion point on the
            // page.
            string output = session.Run("AddBoard\n" + HandleOf(cabi) + "\n1000,0\n");

            var board = References(page).SingleOrDefault(b => b.GetXDataForApplication("InnerBoard") != null);
            Assert.True(board != null, output);
            Assert.True(board.Position.IsEqualTo(new Point3d(1000, 0, 0)));
            // The name joins cabinet, board and face: CAB, B1 and eFront give Board-CAB-B1-eFront.
            Assert.Equal("Board-CAB-B1-eFront", board.Name);
            cabi = References(page).Single(b => b.GetXDataForApplication("CabinetShape") != null);
            var nested = Contents(cabi.BlockTableRecord).OfType<BlockReference>().Single();
            Assert.Equal("Board-CAB-B1-eFront", nested.Name);
            // The front board hangs from the cabinet's top-left corner at X, Y, set back by D - Z.
            Assert.True(nested.Position.IsEqualTo(new Point3d(50, 750, -390)), nested.Position.ToString());
        }

        /// <summary>A page with cabinet CAB at 0,0 and its front board B1 (500 x 700 at 50,50) placed at 1000,0.</summary>
        private PageNode PageWithBoard(string name, out BlockReference cabinet, out BlockReference board)
        {
            var page = PageWithCabinet(name, out cabinet);
            AnswerBoard("B1", CabinetShape.eFace.eFront, 500, 700, 50, 50, 10);
            session.Run("AddBoard\n" + HandleOf(cabinet) + "\n1000,0\n");
            var refs = References(page);
            // Both references are re-read after AddBoard, since the cabinet block now holds the
            // nested board.
            cabinet = refs.Single(b => b.GetXDataForApplication("CabinetShape") != null);
            board = refs.Single(b => b.GetXDataForApplication("InnerBoard") != null);
            return page;
        }

        private static Polyline Outline(BlockReference board)
        {
            // A board definition is expected to hold exactly one polyline outline; Single throws
            // otherwise.
            return Contents(board.BlockTableRecord).OfType<Polyline>().Single();
        }

        [Fact]
        public void EditBoard_RedrawsTheBoardAndItsPlaceInTheCabinet()
        {
            var page = PageWithBoard("BoardEdit", out var cabi, out var board);
            // Only width (500 to 300) and X (50 to 150) change, so the nested board moves to X 150
            // while Y 750 and Z −390 stay.
            AnswerBoard("B1", CabinetShape.eFace.eFront, 300, 700, 150, 50, 10);
            string output = session.Run("EditBoard\n" + HandleOf(board) + "\n");

            var ext = Outline(board).GeometricExtents;
            // The outline's X extent is checked against the new width within 1e-6.
            Assert.True(Math.Abs(ext.MaxPoint.X - ext.MinPoint.X - 300) < 1e-6, output);
            var nested = Contents(cabi.BlockTableRecord).OfType<BlockReference>().Single();
            Assert.True(nested.Position.IsEqualTo(new Point3d(150, 750, -390)), nested.Position.ToString());
        }

        [Fact]
        public void EraseBoard_RemovesTheBoardFromThePageAndTheCabinet()
        {
            var page = PageWithBoard("BoardErase", out var cabi, out var board);
            string output = session.Run("EraseBoard\n" + HandleOf(board) + "\n");

            Assert.True(!References(page).Any(b => b.GetXDataForApplication("InnerBoard") != null), output);
            Assert.False(BlockExists(page, "Board-CAB-B1-eFront"));
            // No nested block reference may remain inside the cabinet definition.
            Assert.Empty(Contents(cabi.BlockTableRecord).OfType<BlockReference>());
        }

        /// <summary>Sets the page's scale as the page settings keep it (CONF_StylePage Scale1 / Scale2).</summary>
        internal static void SetPageScale(TestProject project, PageNode page, double scale1, double scale2)
        {
            using (var conn = new SQLiteConnection("Data Source=" + project.DbPath))
            {
                conn.Open();
                // The query is parameterised, and the assert on one affected row fails the test
                // when the page has no settings row.
                using (var cmd = new SQLiteCommand("UPDATE CONF_StylePage SET Scale1 = @a, Scale2 = @b WHERE NodeId = @n", conn))
                {
                    cmd.Parameters.AddWithValue("@a", scale1);
                    cmd.Parameters.AddWithValue("@b", scale2);
                    cmd.Parameters.AddWithValue("@n", page.Id.Id);
                    Assert.Equal(1, cmd.ExecuteNonQuery());
                }
            }
        }

        [Fact]
        public void RegenCabinet_RebuildsTheBlocksOfThePage_AtThePageScale()
        {
            // The project is created with a single page, so Pages[0] is that page.
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Regen"), 1);
            var page = project.Pages[0];
            AnswerCabinet("CAB", 600, 800, 400);
            session.Run("AddCabinet\n0,0\n");
            // A board standing on its own (no cabinet picked).
            AnswerBoard("FREE", CabinetShape.eFace.eFront, 200, 100);
            // *Cancel* answers the cabinet prompt, so the board is placed alone and its name
            // carries only the board name.
            session.Run("AddBoard\n*Cancel*\n2000,0\n");
            var refs = References(page);
            var cabi = refs.Single(b => b.GetXDataForApplication("CabinetShape") != null);
            var board = refs.Single(b => b.GetXDataForApplication("InnerBoard") != null);
            Assert.Equal("Board-FREE", board.Name);
            // At the page's initial scale the outline's linetype scale is 1.
            Assert.Equal(1.0, Outline(board).LinetypeScale, 6);

            // The cabinet's block lost its drawing; the page is now drawn at 1:2.
            HostSession.OnHost(() =>
            {
                using (var tr = cabi.Database.TransactionManager.StartTransaction())
                {
                    // Every entity of the cabinet definition is erased and committed, leaving
                    // RegenCabinet an empty block to rebuild.
                    foreach (ObjectId id in (BlockTableRecord)tr.GetObject(cabi.BlockTableRecord, OpenMode.ForRead))
                        tr.GetObject(id, OpenMode.ForWrite).Erase();
                    tr.Commit();
                }
            });
            // Scale1 = 1 and Scale2 = 2 make the page 1:2, and the board outline is then expected
            // to carry linetype scale 0.5.
            SetPageScale(project, page, 1, 2);
            string output = session.Run("RegenCabinet\n");

            Assert.True(Contents(cabi.BlockTableRecord).OfType<Polyline>().Any(p => p.GetXDataForApplication("CabinetFace") != null), output);
            Assert.Equal(0.5, Outline(board).LinetypeScale, 6);
        }

        [Fact]
        public void EditingABoardInPlace_SetsTheUcsOnTheBoard_AndSaveRefEditKeepsWhatWasDrawnInIt()
        {
            // Registers the commands of the test assembly so TestPlaceSymbol can be run by name.
            HostSession.OnHost(() => CommandLine.RegisterCommands(typeof(TestPlaceSymbolCommand).Assembly));
            var page = PageWithBoard("RefEdit", out var cabi, out var board);
            // AddBoard leaves the new board edited in place (InsertToBoardBlock runs -REFEDIT on it).
            string output = session.Output.ToString();
            var doc = HostSession.OnHost(() => ProjectSupport.DocumentOf(page));
            Assert.True("Board-CAB-B1-eFront" == HostSession.OnHost(() => (string)CoreApplication.GetSystemVariable("REFEDITNAME")), output);
            // S6: the UCS sits on the board's insertion point.
            Assert.True(HostSession.OnHost(() => Point3d.Origin.TransformBy(doc.Editor.CurrentUserCoordinateSystem)).IsEqualTo(new Point3d(1000, 0, 0)));

            // A symbol placed in board coordinates, then the edit saved.
            session.Run("TestPlaceSymbol\nCircuit\n100,-200\n");
            output = session.Run("SaveRefEdit\n");

            // An empty REFEDITNAME means the in-place edit has ended.
            Assert.Equal("", HostSession.OnHost(() => (string)CoreApplication.GetSystemVariable("REFEDITNAME")));
            Assert.True(HostSession.OnHost(() => doc.Editor.CurrentUserCoordinateSystem).IsEqualTo(Matrix3d.Identity), output);
            // The symbol must not stay in model space; SaveRefEdit moves it into the board
            // definition.
            Assert.DoesNotContain(References(page), b => b.GetXDataForApplication("CircuitSymbol") != null);
            var inBoard = Contents(board.BlockTableRecord).OfType<BlockReference>().Single(b => b.GetXDataForApplication("CircuitSymbol") != null);
            // Its position in the block is the typed 100,−200, showing the board coordinates were
            // kept.
            Assert.True(inBoard.Position.IsEqualTo(new Point3d(100, -200, 0)), inBoard.Position.ToString());
        }

        [Fact]
        public void RegenCabinet_MarksTheSymbolsOfABoardThatLieOffTheBoard()
        {
            HostSession.OnHost(() => CommandLine.RegisterCommands(typeof(TestPlaceSymbolCommand).Assembly));
            var page = PageWithBoard("OffBoard", out var cabi, out var board);
            // Both symbols are placed during the in-place edit that AddBoard leaves open, and the
            // one SaveRefEdit stores them.
            session.Run("TestPlaceSymbol\nCircuit\n100,-200\n");
            session.Run("TestPlaceSymbol\nCircuit\n600,-200\n");
            session.Run("SaveRefEdit\n");
            string output = session.Run("RegenCabinet\n");

            var symbols = Contents(board.BlockTableRecord).OfType<BlockReference>().Where(b => b.GetXDataForApplication("CircuitSymbol") != null).ToList();
            // Both symbols are still in the board definition; RegenCabinet recolours them but does
            // not remove them.
            Assert.True(symbols.Count == 2, output);
            // The board is 500 wide: the symbol at X 600 is off it and shown in red, the other keeps its colour.
            Assert.Equal(1, symbols.Single(b => b.Position.X > 500).ColorIndex);
            Assert.Equal(256, symbols.Single(b => b.Position.X < 500).ColorIndex);
        }
    }
}
