/*
 * Drives a shared host CAD session to run the plug-in's wire commands on fresh project pages and
 * checks what ends up in the page drawing. Each test creates a page with NewPage, types command
 * input through HostSession.Run, and registers any form answers with AnswerDialog before the
 * command that opens the form. Read then sorts model space into wires, junction nodes and all
 * other entities, and the Drawing helpers look up wires and nodes by their coordinates. Read and
 * any direct database work run through HostSession.OnHost, and a page's drawing must be the active
 * document when it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;

namespace EVNETO.Tests
{
    /// <summary>D11-D16: wires, junction nodes, jumps, twists and shields drawn on a project page.</summary>
    [Collection("Host")]
    public class WireTests
    {
        private readonly HostSession session;

        /// <summary>
        /// xUnit supplies the HostSession shared by every class in the "Host" collection, so these
        /// tests use one host and never run in parallel with each other.
        /// </summary>
        public WireTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>A new project with one page; its drawing is the active document.</summary>
        internal static PageNode NewPage(HostSession session, string name)
        {
            // UniqueName keeps each test's project apart from the projects of earlier tests in the
            // same host; the project is created with one page, so index 0 is that page.
            return ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(name), 1).Pages[0];
        }

        /// <summary>What lies in the page drawing's model space.</summary>
        internal sealed class Drawing
        {
            /// <summary>
            /// Only Line entities carrying "Segment" XData are put here, so a wire arc or polyline
            /// that also carries that XData lands in Others.
            /// </summary>
            public List<Line> Wires = new List<Line>();
            public List<Entity> Others = new List<Entity>();
            public List<BlockReference> Nodes = new List<BlockReference>();
            public Database Db;

            /// <summary>The wire running between the two points (either way round), or null.</summary>
            public Line Wire(double x1, double y1, double x2, double y2)
            {
                var a = new Point3d(x1, y1, 0);
                var b = new Point3d(x2, y2, 0);
                // Matches regardless of drawing direction because splitting or merging may leave a
                // piece reversed; the first match is returned.
                return Wires.FirstOrDefault(l => (l.StartPoint.IsEqualTo(a) && l.EndPoint.IsEqualTo(b)) || (l.StartPoint.IsEqualTo(b) && l.EndPoint.IsEqualTo(a)));
            }

            public bool NodeAt(double x, double y)
            {
                // Compares insertion points, so a node block counts wherever its Position is,
                // whatever it is drawn around.
                return Nodes.Any(n => n.Position.IsEqualTo(new Point3d(x, y, 0)));
            }
        }

        /// <summary>Reads the page drawing (the active document must be the page): wires (lines with Segment XData), junction nodes, the rest.</summary>
        internal static Drawing Read(PageNode page)
        {
            // All database access has to happen on the host side, so the whole read is wrapped in
            // OnHost and its Drawing is returned from there.
            return HostSession.OnHost(() =>
            {
                Document doc = ProjectSupport.DocumentOf(page);
                var result = new Drawing { Db = doc.Database };
                // The transaction is never committed; it is only used to open objects for reading.
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(doc.Database), OpenMode.ForRead);
                    foreach (ObjectId id in ms)
                    {
                        var e = (Entity)tr.GetObject(id, OpenMode.ForRead);
                        // Checks run in order: Lines with "Segment" XData, then block references
                        // with "CircleNodeSymbol" XData, then everything else.
                        if (e is Line l && l.GetXDataForApplication("Segment") != null)
                            result.Wires.Add(l);
                        else if (e is BlockReference br && br.GetXDataForApplication("CircleNodeSymbol") != null)
                            result.Nodes.Add(br);
                        else
                            result.Others.Add(e);
                    }
                }
                return result;
            });
        }

        [Fact]
        public void InsertSegment_DrawsAWireAndSplitsTheOneItEndsOn()
        {
            var page = NewPage(session, "Wire");
            // Each value after the command name answers one prompt, and the trailing empty line
            // ends the point input.
            session.Run("InsertSegment\n10,10\n50,10\n\n");
            // This wire ends at 30,10 on the first wire, which splits it into 10-30 and 30-50, so
            // three wire ends meet and a node is expected there.
            session.Run("InsertSegment\n30,0\n30,10\n\n");

            var d = Read(page);
            Assert.Equal(3, d.Wires.Count);
            Assert.NotNull(d.Wire(10, 10, 30, 10));
            Assert.NotNull(d.Wire(30, 10, 50, 10));
            Assert.NotNull(d.Wire(30, 0, 30, 10));
            Assert.True(d.NodeAt(30, 10));
        }
    
        private static T Field<T>(object o, string name)
        {
            // Reads a form's control field by name, public or not, so a test can set the controls
            // the user would use and press OK.
            return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);
        }

        [Fact]
        public void InsertMultiSegments_DrawsParallelWiresSetInTheDialog()
        {
            var page = NewPage(session, "Multi");
            // The answer is registered before the command runs and is applied when the
            // FormMultiSegments dialog opens during it.
            HostSession.AnswerDialog<EVNETO.GUI.FormMultiSegments>(f =>
            {
                Field<RadioButton>(f, "rdbH").Checked = true;
                Field<RadioButton>(f, "rdb3").Checked = true;
                // rdbH and rdb3 give three horizontal wires, and a span of 4 sets them 4 apart
                // downward from the picked line: y = 20, 16, 12.
                Field<NumericUpDown>(f, "numSpan").Value = 4;
                Field<Button>(f, "btnOK").PerformClick();
            });
            session.Run("InsertMultiSegments\n10,20\n50,20\n\n");

            var d = Read(page);
            Assert.Equal(3, d.Wires.Count);
            Assert.NotNull(d.Wire(10, 20, 50, 20));
            Assert.NotNull(d.Wire(10, 16, 50, 16));
            Assert.NotNull(d.Wire(10, 12, 50, 12));
            // The chosen wire count is written to the user ini file, so the next dialog can start
            // from 3.
            var ini = new EVNETO.Common.Ini.IniFile(EVNETO.Common.Ini.IniFile.FileKind.User);
            Assert.Equal(3, ini.GetValue("FormMultiSegments", "gBoxCount", 0));
        }

        [Fact]
        public void ExtendSegment_RunsTheWireEndOnToTheNextWire()
        {
            var page = NewPage(session, "Extend");
            session.Run("InsertSegment\n10,10\n50,10\n\n");
            session.Run("InsertSegment\n40,0\n40,5\n\n");
            // The pick at 40,4 is near the upper end of the short stem, so that end runs on until
            // it meets the wire at y = 10, which is split there.
            session.Run("ExtendSegment\n40,4\n\n");

            var d = Read(page);
            Assert.NotNull(d.Wire(40, 0, 40, 10));
            Assert.NotNull(d.Wire(10, 10, 40, 10));
            Assert.NotNull(d.Wire(40, 10, 50, 10));
            Assert.True(d.NodeAt(40, 10));
        }

        [Fact]
        public void RefreshNodes_RemovesANodeNoLongerAtAJunction()
        {
            var page = NewPage(session, "Refresh");
            session.Run("InsertSegment\n10,10\n50,10\n\n");
            session.Run("InsertSegment\n30,0\n30,10\n\n");
            Assert.True(Read(page).NodeAt(30, 10));
            // The stem goes (a plain erase, outside the plug-in): the node at 30,10 now joins only two wires.
            HostSession.OnHost(() =>
            {
                var db = ProjectSupport.DocumentOf(page).Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    foreach (ObjectId id in ms)
                    {
                        // The stem is the only line that starts at 30,0; it is erased directly so
                        // that no plug-in code tidies the nodes.
                        if (tr.GetObject(id, OpenMode.ForRead) is Line l && l.StartPoint.IsEqualTo(new Point3d(30, 0, 0)))
                            tr.GetObject(id, OpenMode.ForWrite).Erase();
                    }
                    tr.Commit();
                }
            });
            // The run stays in two pieces, but a node joining only two wire ends is removed.
            session.Run("RefreshNodes\n");

            Assert.Empty(Read(page).Nodes);
        }

        [Fact]
        public void CreateCrossNode_SplitsBothWiresAtTheirCrossing()
        {
            var page = NewPage(session, "Cross");
            session.Run("InsertSegment\n10,10\n50,10\n\n");
            session.Run("InsertSegment\n40,0\n40,20\n\n");
            // Crossing wires are not split when drawn, so two wires are left until CreateCrossNode
            // is run.
            Assert.Equal(2, Read(page).Wires.Count);
            // Picks one point on each wire; the crossing at 40,10 becomes the split point of both.
            session.Run("CreateCrossNode\n20,10\n40,5\n");

            var d = Read(page);
            Assert.Equal(4, d.Wires.Count);
            Assert.NotNull(d.Wire(10, 10, 40, 10));
            Assert.NotNull(d.Wire(40, 10, 50, 10));
            Assert.NotNull(d.Wire(40, 0, 40, 10));
            Assert.NotNull(d.Wire(40, 10, 40, 20));
            Assert.True(d.NodeAt(40, 10));
        }

        /// <summary>The x direction (cosine) of an arc's middle: the side of the wire it bulges to.</summary>
        private static double MidSide(Arc arc)
        {
            // Adding 4π before the modulo keeps the sweep in [0, 2π) even when EndAngle is below
            // StartAngle. Example: start 3π/2, end π/2 gives (π/2 − 3π/2 + 4π) % 2π = π, so the
            // middle is at 2π and the cosine is 1 (bulging toward +x).
            double sweep = (arc.EndAngle - arc.StartAngle + 4 * Math.PI) % (2 * Math.PI);
            return Math.Cos(arc.StartAngle + sweep / 2);
        }

        /// <summary>
        /// Handles are typed at the prompt, so the command's object selection receives them as
        /// text.
        /// </summary>
        private static string HandleOf(Line line) => line.Handle.ToString();

        [Fact]
        public void JumpSymbol_ArcsTheUpperWireOverTheLowerOne_AndFlipJumpSymbolTurnsIt()
        {
            var page = NewPage(session, "Jump");
            session.Run("InsertSegment\n10,10\n50,10\n\n");
            session.Run("InsertSegment\n30,0\n30,20\n\n");
            var d0 = Read(page);
            string lower = HandleOf(d0.Wire(10, 10, 50, 10)), upper = HandleOf(d0.Wire(30, 0, 30, 20));
            // The upper wire is given first, then the lower one; *Cancel* ends the repeating
            // prompt.
            session.Run("JumpSymbol\n" + upper + "\n" + lower + "\n*Cancel*\n");

            var d = Read(page);
            // The upper wire is cut around the crossing (radius 1 from the page style) and an arc bridges the gap.
            Assert.NotNull(d.Wire(30, 0, 30, 9));
            Assert.NotNull(d.Wire(30, 11, 30, 20));
            Assert.NotNull(d.Wire(10, 10, 50, 10));
            var arc = d.Others.OfType<Arc>().Single();
            Assert.True(arc.Center.IsEqualTo(new Point3d(30, 10, 0)));
            Assert.Equal(1.0, arc.Radius, 6);
            // The arc carries the wire XData but is not a Line, so Read puts it in Others.
            Assert.NotNull(arc.GetXDataForApplication("Segment"));
            double side = MidSide(arc);

            // Flipping should move the arc to the other side of the lower wire, which negates the
            // cosine of its middle.
            session.Run("FlipJumpSymbol\n" + arc.Handle + "\n*Cancel*\n");
            var flipped = Read(page).Others.OfType<Arc>().Single();
            Assert.Equal(-side, MidSide(flipped), 6);
        }

        [Fact]
        public void TwistSymbol_DrawsAMarkAndSplitsTheWire()
        {
            var page = NewPage(session, "Twist");
            session.Run("InsertSegment\n10,10\n50,10\n\n");
            // Mark width 5 (page style): the wire is cut 2.5 either side of 15,10; the mark's tip is at 15,12.
            session.Run("TwistSymbol\n15,10\n15,12\n");

            var d = Read(page);
            Assert.NotNull(d.Wire(10, 10, 12.5, 10));
            Assert.NotNull(d.Wire(17.5, 10, 50, 10));
            var mark = d.Others.OfType<Polyline>().Single();
            // Three vertices: the two cut ends and the tip at index 1.
            Assert.Equal(3, mark.NumberOfVertices);
            Assert.True(mark.GetPoint3dAt(1).IsEqualTo(new Point3d(15, 12, 0)));
            // The mark is the jump piece between the two wire pieces.
            var xd = mark.GetXDataForApplication("Segment").AsArray().Select(v => v.Value as string).ToList();
            Assert.Contains(HandleOf(d.Wire(10, 10, 12.5, 10)), xd);
            Assert.Contains(HandleOf(d.Wire(17.5, 10, 50, 10)), xd);
        }

        [Fact]
        public void Shield_DrawsAShieldOverTheWires_WithTheStyleKeptInTheDrawing()
        {
            var page = NewPage(session, "Shield");
            session.Run("InsertSegment\n10,10\n50,10\n\n");
            session.Run("InsertSegment\n10,14\n50,14\n\n");
            session.Run("InsertSegment\n10,30\n50,30\n\n");
            var d0 = Read(page);
            string w1 = HandleOf(d0.Wire(10, 10, 50, 10)), w2 = HandleOf(d0.Wire(10, 14, 50, 14));
            string w3 = HandleOf(d0.Wire(10, 30, 50, 30));
            HostSession.AnswerDialog<EVNETO.GUI.FormShield>(f =>
            {
                f.Offset = 3;
                Field<Button>(f, "btnOK").PerformClick();
            });
            // Picks the first wire, answers Yes to add more, gives the second wire by handle, then
            // places the shield with 40,12.
            session.Run("Shield\n15,10\nYes\n" + w2 + "\n40,12\n");
            // The second shield takes the stored style: no dialog opens.
            session.Run("Shield\n20,30\nNo\n45,30\n");

            var d = Read(page);
            var shields = d.Others.OfType<BlockReference>().Where(b => b.GetXDataForApplication("Shield") != null).ToList();
            Assert.Equal(2, shields.Count);
            // 12 is the y halfway between the wires at 10 and 14.
            var first = shields.Single(b => b.Position.IsEqualTo(new Point3d(15, 12, 0)));
            // The first XData value is skipped; the remaining values are the shielded wire handles
            // in the order they were chosen.
            var handles = first.GetXDataForApplication("Shield").AsArray().Skip(1).Select(v => v.Value).ToList();
            Assert.Equal(new object[] { w1, w2 }, handles);
            HostSession.OnHost(() =>
            {
                using (var tr = d.Db.TransactionManager.StartTransaction())
                {
                    var btr = (BlockTableRecord)tr.GetObject(first.BlockTableRecord, OpenMode.ForRead);
                    // Every entity in the shield block is cast to Line; the sorted start Y values
                    // give the lower and upper shield lines.
                    var ys = btr.Cast<ObjectId>().Select(id => ((Line)tr.GetObject(id, OpenMode.ForRead)).StartPoint.Y).OrderBy(y => y).ToList();
                    // Offset 3 outside the outer wires (10 and 14), drawn relative to the block's origin at y=12.
                    Assert.Equal(new[] { -5.0, 5.0 }, ys);
                    // The style lives as "IJEShieldStyle" XData on the linetype table, so it stays
                    // with the drawing; value 1 is the offset.
                    var style = tr.GetObject(d.Db.LinetypeTableId, OpenMode.ForRead).GetXDataForApplication("IJEShieldStyle").AsArray();
                    Assert.Equal(3.0, (double)style[1].Value);
                }
            });
            var second = shields.Single(b => b != first);
            // With one wire, the block sits at the picked point itself.
            Assert.True(second.Position.IsEqualTo(new Point3d(20, 30, 0)));
            Assert.Equal(new object[] { w3 }, second.GetXDataForApplication("Shield").AsArray().Skip(1).Select(v => v.Value).ToList());
        }

        // ---- the rules the wire jobs rest on ----

        [Fact]
        public void Merge_AWireDrawnOnFromAnotherBecomesOneWire_KeepingOneWireNumber()
        {
            var page = NewPage(session, "Merge");
            session.Run("InsertSegment\n10,10\n30,10\n\n");
            session.Run("InsertSegment\n30,10\n50,10\n\n");
            var d = Read(page);
            // The second wire starts where the first ends and runs on in line, so the two become
            // one 10-50 wire and no node is made.
            Assert.Single(d.Wires);
            Assert.NotNull(d.Wire(10, 10, 50, 10));
            Assert.Empty(d.Nodes);

            // Two numbered wires joined by a third: one wire, one number left.
            session.Run("InsertSegment\n10,20\n30,20\n\n");
            session.Run("InsertSegment\n40,20\n60,20\n\n");
            // OK with the dialog's defaults puts an unconfirmed number on the wire at the picked
            // point.
            HostSession.AnswerDialog<EVNETO.GUI.FormSenban>(f => Field<Button>(f, "btnOK").PerformClick());
            session.Run("InsertSenban\n20,20\n*Cancel*\n");
            HostSession.AnswerDialog<EVNETO.GUI.FormSenban>(f => Field<Button>(f, "btnOK").PerformClick());
            session.Run("InsertSenban\n50,20\n*Cancel*\n");
            Assert.Equal(2, Read(page).Others.OfType<BlockReference>().Count(b => b.GetXDataForApplication("WireNoSymbol") != null));
            // The bridge joins both numbered wires in line into one 10-60 wire, which keeps only
            // one of the two numbers.
            session.Run("InsertSegment\n30,20\n40,20\n\n");

            d = Read(page);
            Assert.NotNull(d.Wire(10, 20, 60, 20));
            // The y = 10 wire and the merged y = 20 wire.
            Assert.Equal(2, d.Wires.Count);
            Assert.Single(d.Others.OfType<BlockReference>().Where(b => b.GetXDataForApplication("WireNoSymbol") != null));
        }

        [Fact]
        public void Nodes_AtATJunctionAndASplitCross_NotWhereWiresOnlyCross()
        {
            var page = NewPage(session, "Nodes");
            // T: the stem ends on the run, which is split there: three wire ends meet.
            session.Run("InsertSegment\n10,10\n50,10\n\n");
            session.Run("InsertSegment\n20,0\n20,10\n\n");
            // A wire drawn across another is not joined to it.
            session.Run("InsertSegment\n40,0\n40,20\n\n");
            var d = Read(page);
            // Three ends meet at 20,10, whereas the vertical wire at 40 only passes over the run
            // and is left whole.
            Assert.True(d.NodeAt(20, 10));
            Assert.False(d.NodeAt(40, 10));
            Assert.Single(d.Nodes);
            Assert.NotNull(d.Wire(40, 0, 40, 20));

            // A wire drawn from the T point on the other side makes it a cross of four ends: still one node there.
            session.Run("InsertSegment\n20,10\n20,20\n\n");
            d = Read(page);
            Assert.NotNull(d.Wire(20, 10, 20, 20));
            // Four ends now meet at 20,10, and exactly one node block must be there.
            Assert.Single(d.Nodes.Where(n => n.Position.IsEqualTo(new Point3d(20, 10, 0))));
        }

        [Fact]
        public void FailedWireUpdate_IsUndone()
        {
            var page = NewPage(session, "Undo");
            session.Run("InsertSegment\n10,20\n60,20\n\n");
            session.Run("InsertSegment\n35,0\n35,10\n\n");
            // Both wires get confirmed numbers.
            for (int i = 0; i < 2; i++)
            {
                HostSession.AnswerDialog<EVNETO.GUI.FormSenban>(f =>
                {
                    // chkKakutei marks the number as confirmed, which is what makes the later join
                    // fail.
                    Field<CheckBox>(f, "chkKakutei").Checked = true;
                    Field<Button>(f, "btnOK").PerformClick();
                });
                session.Run("InsertSenban\n" + (i == 0 ? "20,20" : "35,5") + "\n*Cancel*\n");
            }
            var before = Read(page);
            Assert.Equal(2, before.Wires.Count);

            // Joining them would give one wire two confirmed numbers: the message is shown and the wire is taken back.
            string message = null;
            // Any form that opens is answered with OK; its control texts are collected into
            // message.
            HostSession.AnswerDialog<Form>(f => { message = string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text)); f.DialogResult = DialogResult.OK; });
            // This piece runs up from the stem's end at 35,10 to the run at 35,20, which would
            // make stem and piece one wire carrying two confirmed numbers.
            string o = session.Run("InsertSegment\n35,10\n35,20\n\n");

            // The command's echoed output shows the undo that takes the wire back.
            Assert.Contains("UNDO", o);
            var d = Read(page);
            Assert.Equal(2, d.Wires.Count);
            Assert.NotNull(d.Wire(10, 20, 60, 20));
            Assert.NotNull(d.Wire(35, 0, 35, 10));
            Assert.Empty(d.Nodes);
        }

        [Fact]
        public void BridgeAll_SplitsAWireAtEveryWireItCrosses()
        {
            var page = NewPage(session, "Bridge");
            session.Run("InsertSegment\n0,50\n100,50\n\n");
            session.Run("InsertSegment\n30,0\n30,100\n\n");
            session.Run("InsertSegment\n70,0\n70,100\n\n");
            var wires = Read(page).Wires;
            var pieces = HostSession.OnHost(() =>
            {
                using (var tr = wires[0].Database.TransactionManager.StartTransaction())
                {
                    // Segments are built straight from the wire entities and the page id and
                    // loaded in this transaction before BridgeAll is called.
                    var segments = wires.Select(l => new EVNETO.PageObject.Segment(l.ObjectId, page.Id.Id)).ToList();
                    segments.ForEach(s => s.AppLoad(tr, wires[0].Database));
                    // Identity matrix and the page style's order are passed in; the handles of the
                    // resulting pieces are collected.
                    var result = EVNETO.PageObject.Segment.BridgeAll(tr, wires[0].Database, Matrix3d.Identity, page.StyleType.OrderInPage, segments).Select(s => s.Handle).ToList();
                    tr.Commit();
                    return result;
                }
            });
            // 0-30, 30-70 and 70-100 of the horizontal wire, and two halves of each vertical one.
            Assert.Equal(7, pieces.Count);
            // Distinct handles show that each of the 7 pieces is a separate entity.
            Assert.Equal(7, pieces.Distinct().Count());
            // The pieces are read back after the commit, so the split is stored in the drawing
            // itself.
            Assert.Equal(7, Read(page).Wires.Count);
        }
    }
}
