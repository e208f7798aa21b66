/*
 * Tests for placing cables on a project page. Each test queues answers for the dialogs a host
 * command will show, runs the command as typed input through the session, and then reads the
 * page's blocks, lines and the saved work DB back. CableProject builds the usual starting page,
 * which has the cable relay terminal libraries set and two horizontal wires at y = 20 and y = 50
 * from x = 0 to 100. AnswerCable, AnswerSelectBlock and CableProject are internal so that
 * CableShapeTests can build its cable pages the same way. In every test the answers are registered
 * before the session.Run that opens their dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Command.Cable;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using static EVNETO.Tests.LocationTests;

namespace EVNETO.Tests
{
    /// <summary>D21: cables on a project page (D22, the cable connection drawing, is in CableShapeTests).</summary>
    [Collection("Host")]
    public class CableTests
    {
        private readonly HostSession session;

        public CableTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>Answers the cable attribute dialog: the values by tag, then OK.</summary>
        internal static void AnswerCable(Dictionary<string, string> values, bool ok = true)
        {
            // Only the rows whose ClmTag is a key of values are edited, and keys with no matching
            // row are ignored. For example, "TERMINALBLOCKNO" → "XT1" later shows up as the
            // relays' TAG.
            HostSession.AnswerDialog<FormEditCableSymbol>(f =>
            {
                var grid = f.Controls.Find("gridAtt", true).OfType<DataGridView>().Single();
                foreach (DataGridViewRow row in grid.Rows)
                {
                    string tag = Convert.ToString(row.Cells["ClmTag"].Value);
                    if (values.ContainsKey(tag))
                    {
                        // The cell is edited through the grid's editing control rather than by
                        // setting Value, so EndEdit commits it the way it commits typed text.
                        grid.CurrentCell = row.Cells["ClmTextString"];
                        grid.BeginEdit(true);
                        grid.EditingControl.Text = values[tag];
                        grid.EndEdit();
                    }
                }
                // This closes any edit still open before OK or Cancel is pressed.
                grid.EndEdit();
                f.Controls.Find(ok ? "btnOK" : "btnCancel", true).OfType<Button>().Single().PerformClick();
            });
        }

        internal static void AnswerSelectBlock(bool @internal)
        {
            HostSession.AnswerDialog<FormSelectBlock>(f =>
            {
                // true checks rdbInternal; InsertCablePlaces... then expects relays named
                // "Terminal", which is the internal library set in CableProject.
                f.Controls.Find(@internal ? "rdbInternal" : "rdbExternal", true).OfType<RadioButton>().Single().Checked = true;
                f.Controls.Find("btnOK", true).OfType<Button>().Single().PerformClick();
            });
        }

        /// <summary>A project whose cable relay terminals are set (external: TerminalWire, internal: Terminal), with two horizontal wires.</summary>
        internal static TestProject CableProject(HostSession session, string name)
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(name), 1);
            // The choice between these two libraries is what the FormSelectBlock answer picks.
            EditProjectSettings(project, f =>
            {
                f.txtCableExternal.Text = Library("TerminalWire");
                f.txtCableInternal.Text = Library("Terminal");
            });
            // A cable picked from y = 10 to y = 80 at any x between 0 and 100 crosses both of
            // these wires.
            session.Run("InsertSegment\n0,20\n100,20\n\n");
            session.Run("InsertSegment\n0,50\n100,50\n\n");
            return project;
        }

        /// <summary>The vertical wires of the page, each as "x,y1-x,y2", sorted.</summary>
        internal static string[] VerticalWires(Transaction tr, Database db)
        {
            // Only non-erased model space lines with "Segment" XData and equal X at both ends are
            // kept. Each pair of ends is ordered by Y, so drawing direction does not matter:
            // (5,150)→(5,110) gives "5,110-5,150". The result is sorted as strings.
            var space = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            return space.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Line>()
                .Where(l => !l.IsErased && l.GetXDataForApplication("Segment") != null && l.StartPoint.X == l.EndPoint.X)
                .Select(l => new[] { l.StartPoint, l.EndPoint }.OrderBy(p => p.Y).ToArray())
                .Select(p => p[0].X + "," + p[0].Y + "-" + p[1].X + "," + p[1].Y).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void InsertCablePlacesTheCableAndARelayTerminalOnEachCrossedWire()
        {
            var project = CableProject(session, "Cable");

            AnswerSelectBlock(@internal: true);
            AnswerCable(new Dictionary<string, string> { { "TAG", "W1" }, { "TERMINALBLOCKNO", "XT1" }, { "TERMINAL", "1" } });
            string output = session.Run("InsertCable\n30,10\n30,80\n");

            // Taken as plain values inside the transaction, so they can be asserted after it ends.
            var blocks = OnPage(project, (tr, db) => Blocks(tr, db).Select(b => new { b.Name, b.Position, b.Handle, Attributes = Attributes(tr, b) }).ToArray());
            // The cable is found by its CABLECOLOR attribute, not by block name. Its position is
            // the second pick, (30,80).
            var cable = Assert.Single(blocks.Where(b => b.Attributes.ContainsKey("CABLECOLOR")));
            Assert.Equal(new Point3d(30, 80, 0), cable.Position);
            Assert.Equal("W1", cable.Attributes["TAG"]);
            // Sorted top-down, the relays are the y = 50 wire then the y = 20 wire, and TERMINAL01
            // counts 1, 2 in that order from the TERMINAL value given.
            var relays = blocks.Where(b => b.Name == "Terminal").OrderBy(b => -b.Position.Y).ToArray();
            Assert.Equal(new[] { new Point3d(30, 50, 0), new Point3d(30, 20, 0) }, relays.Select(r => r.Position));
            Assert.All(relays, r => Assert.Equal("XT1", r.Attributes["TAG"]));
            Assert.Equal(new[] { "1", "2" }, relays.Select(r => r.Attributes["TERMINAL01"]));

            // The cable keeps its relay terminals; the wires are cut round them.
            var record = OnPage(project, (tr, db) =>
            {
                // The cable record is loaded by its handle string and the page node id; AppLoad
                // returning true is asserted before its lists are read.
                var symbol = new CableSymbol(cable.Handle.ToString(), project.Pages[0].Id.Id);
                Assert.True(symbol.AppLoad(tr, db));
                return new { Terminals = symbol.TerminalHandles.ToArray(), Segments = symbol.SegmentHandles.ToArray() };
            });
            Assert.Equal(relays.Select(r => r.Handle.ToString()).OrderBy(h => h), record.Terminals.OrderBy(h => h));
            // Each wire from 0 to 100 is cut into 0-25 and 35-100, leaving a gap from 25 to 35
            // around the relay at x = 30. Two wires give four pieces.
            Assert.Equal(new[] { "0-25", "0-25", "35-100", "35-100" }, OnPage(project, Wires));
            // The wire pieces right of a vertical cable are its segments.
            Assert.Equal(2, record.Segments.Length);
            Assert.All(record.Segments, h => Assert.StartsWith("35-", OnPage(project, (tr, db) =>
            {
                // Segment handles are hexadecimal strings, so they are parsed base 16 to look up
                // the line.
                var l = (Line)tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(h, 16)), 0), OpenMode.ForRead);
                return Math.Min(l.StartPoint.X, l.EndPoint.X) + "-";
            })));

            // Saved: the cable in the work DB with its terminals.
            session.Run("BatchSaveAll\n");
            // The saved row's Terminal column holds every relay handle and its Attribute column
            // holds the tag.
            var row = Assert.Single(Query(project, "SELECT Handle, Terminal, Attribute FROM DWG_Cable WHERE PageNodeId = " + project.Pages[0].Id.Id));
            Assert.Equal(cable.Handle.ToString(), row[0]);
            Assert.All(relays, r => Assert.Contains(r.Handle.ToString(), row[1]));
            Assert.Contains("W1", row[2]);
        }

        /// <summary>
        /// With one relay terminal set only, it is used without the block dialog; an oblique cable is refused; a cancelled
        /// attribute dialog leaves no cable.
        /// </summary>
        [Fact]
        public void InsertCableRefusesObliqueCablesAndLeavesNothingWhenCancelled()
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("CableX"), 1);
            // Only the internal library is set, so no FormSelectBlock answer is queued.
            EditProjectSettings(project, f => f.txtCableInternal.Text = Library("Terminal"));
            session.Run("InsertSegment\n0,20\n100,20\n\n");

            // The pick from (10,10) to (50,60) is neither vertical nor horizontal. It is refused
            // before any dialog appears.
            string output = session.Run("InsertCable\n10,10\n50,60\n");
            Assert.Contains("斜めのケーブルは配置できません。", output);

            // Cancelling the attribute dialog leaves no CABLECOLOR block, and the single wire
            // stays uncut.
            AnswerCable(new Dictionary<string, string> { { "TAG", "W9" } }, ok: false);
            session.Run("InsertCable\n30,10\n30,80\n");
            Assert.Empty(OnPage(project, (tr, db) => Blocks(tr, db).Where(b => Attributes(tr, b).ContainsKey("CABLECOLOR")).ToArray()));
            Assert.Single(OnPage(project, Wires));
        }
    }
}
