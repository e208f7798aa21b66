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
            session.Run("InsertSegment\n10,0\n10,10\n50,10\n50,0\n\n");
            // The run across the top is picked by a crossing box, then moved from 30,10 to 30,15.
            session.Run("ScootMSegment\nc 20,9 40,11\n30,10\n30,15\n*Cancel*\n");

            var d = WireTests.Read(page);
            Assert.Equal(3, d.Wires.Count);
            Assert.NotNull(d.Wire(10, 15, 50, 15));
            Assert.NotNull(d.Wire(10, 0, 10, 15));
            Assert.NotNull(d.Wire(50, 0, 50, 15));
        }

        [Fact]
        public void Scoot_SlidesOneWire_KeepingItsConnections()
        {
            var page = WireTests.NewPage(session, "Scoot");
            session.Run("InsertSegment\n10,0\n10,10\n50,10\n50,0\n\n");
            session.Run("Scoot\n30,10\n30,6\n*Cancel*\n");

            var d = WireTests.Read(page);
            Assert.Equal(3, d.Wires.Count);
            Assert.NotNull(d.Wire(10, 6, 50, 6));
            Assert.NotNull(d.Wire(10, 0, 10, 6));
            Assert.NotNull(d.Wire(50, 0, 50, 6));
        }
    }
}
