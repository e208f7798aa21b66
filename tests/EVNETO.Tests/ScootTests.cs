/*
 * Checks that sliding wire runs on a new project page moves them by a picked offset while the
 * wires joined at their ends stretch or shrink to stay connected. Each test draws wires with
 * InsertSegment, runs the slide command with scripted picks, then reads the page back through
 * WireTests.Read and looks up every expected segment by its end points.
 */
using Xunit;

namespace EVNETO.Tests
{
    /// <summary>D7: sliding wires with their connections kept (Scoot, ScootMSegment) on a project page.</summary>
    [Collection("Host")]
    public class ScootTests
    {
        private readonly HostSession session;

        public ScootTests(HostSession session)
        {
            this.session = session;
        }

        [Fact]
        public void ScootMSegment_SlidesTheSelectedWires_AndTheWiresAtTheirEndsFollow()
        {
            var page = WireTests.NewPage(session, "ScootM");
            // Each InsertSegment draws one wire of three segments going up, across and down; the
            // empty line ends the wire.
            session.Run("InsertSegment\n10,0\n10,10\n50,10\n50,0\n\n");
            session.Run("InsertSegment\n60,0\n60,20\n100,20\n100,0\n\n");
            // The two runs across the top are picked by crossing boxes, then both moved by the offset from 30,10 to 30,15.
            session.Run("ScootMSegment\nc 20,9 40,11 c 70,19 90,21\n30,10\n30,15\n*Cancel*\n");

            var d = WireTests.Read(page);
            Assert.Equal(6, d.Wires.Count);
            Assert.NotNull(d.Wire(10, 15, 50, 15));
            Assert.NotNull(d.Wire(10, 0, 10, 15));
            Assert.NotNull(d.Wire(50, 0, 50, 15));
            Assert.NotNull(d.Wire(60, 25, 100, 25));
            Assert.NotNull(d.Wire(60, 0, 60, 25));
            Assert.NotNull(d.Wire(100, 0, 100, 25));
        }

        [Fact]
        public void Scoot_SlidesOneWire_KeepingItsConnections()
        {
            var page = WireTests.NewPage(session, "Scoot");
            session.Run("InsertSegment\n10,0\n10,10\n50,10\n50,0\n\n");
            session.Run("Scoot\n30,10\n30,6\n*Cancel*\n");

            var d = WireTests.Read(page);
            // Moving the top run from y=10 down to y=6 shortens both legs to end at 6, so no
            // segment is added and the count stays three.
            Assert.Equal(3, d.Wires.Count);
            Assert.NotNull(d.Wire(10, 6, 50, 6));
            Assert.NotNull(d.Wire(10, 0, 10, 6));
            Assert.NotNull(d.Wire(50, 0, 50, 6));
        }
    }
}
