using System.IO;
using System.Linq;
using EVNETO.Command.Helper;
using EVNETO.Common.IJEApp;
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
    /// Places a symbol of the shipped library on the current page the way InsertSymbol does after its symbol dialog:
    /// through the plug-in's own insert executor, answering its prompts (insertion point, end point) and its attribute
    /// dialog. It stands in front of the symbol dialog only, so that the jobs that move symbols have one to move.
    /// </summary>
    public class TestPlaceSymbolCommand
    {
        [CommandMethod("IJE", "TestPlaceSymbol", CommandFlags.Modal)]
        public void Place()
        {
            Document doc = CoreApplication.DocumentManager.MdiActiveDocument;
            PageNode page = SystemManager.Instance.ProjectTreeManager.CurrentPage();
            string path = Path.Combine(Path.GetDirectoryName(typeof(SystemManager).Assembly.Location), "Data", "Symbol", doc.Editor.GetString("symbol").StringResult + ".dwg");
            string className;
            using (var db = new Database(false, true))
            {
                db.ReadDwgFile(path, FileShare.Read, true, "");
                // The class the symbol drawing records (read as InsertSymbol reads it; the reader is internal).
                var io = (EVNETO.PageObject.PageSymbolXDataIO)typeof(SystemManager).Assembly.GetType("EVNETO.Common.Utility.DwgDictionaryUtils")
                    .GetMethod("LoadPageSymbolDictionary").Invoke(null, new object[] { db });
                className = io.GetAppName();
            }
            var executor = SymbolInsertExecutor.GetInsertExecutor(className, page);
            HostSession.AnswerDialog<EVNETO.GUI.FormEditPageSymbol>(f =>
                ((System.Windows.Forms.Button)f.GetType().GetField("btnOK", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(f)).PerformClick());
            if (executor.BeforeInsert(doc, doc.Editor))
                executor.DoInsert(doc, doc.Editor, path, null);
        }
    }

    /// <summary>D7, D8: moving, sliding and resizing symbols on a project page, the wires following.</summary>
    [Collection("Host")]
    public class SymbolMoveTests
    {
        private static bool registered;
        private readonly HostSession session;

        public SymbolMoveTests(HostSession session)
        {
            this.session = session;
            if (!registered)
            {
                HostSession.OnHost(() => CommandLine.RegisterCommands(typeof(TestPlaceSymbolCommand).Assembly));
                registered = true;
            }
        }

        /// <summary>A page with a wire from 0,0 to 100,0 and a two-terminal symbol (connection points at ±5) placed on it at 50,0.</summary>
        private PageNode PageWithSymbolOnWire(string name)
        {
            var page = WireTests.NewPage(session, name);
            session.Run("InsertSegment\n0,0\n100,0\n\n");
            session.Run("TestPlaceSymbol\nCircuit\n50,0\n*Cancel*\n");
            return page;
        }

        private static BlockReference Symbol(WireTests.Drawing d, string appName)
        {
            return d.Others.OfType<BlockReference>().Single(b => b.GetXDataForApplication(appName) != null);
        }

        [Fact]
        public void PlacingASymbolOnAWire_TrimsTheWireToItsConnectionPoints()
        {
            var d = WireTests.Read(PageWithSymbolOnWire("Trim"));
            Assert.Equal(2, d.Wires.Count);
            Assert.NotNull(d.Wire(0, 0, 45, 0));
            Assert.NotNull(d.Wire(55, 0, 100, 0));
        }

        [Fact]
        public void MoveSymbol_MovesTheSymbol_AndTheWiresFollow()
        {
            var page = PageWithSymbolOnWire("Move");
            session.Run("MoveSymbol\n50,0\n70,0\n");

            var d = WireTests.Read(page);
            Assert.True(Symbol(d, "CircuitSymbol").Position.IsEqualTo(new Point3d(70, 0, 0)));
            Assert.Equal(2, d.Wires.Count);
            Assert.NotNull(d.Wire(0, 0, 65, 0));
            Assert.NotNull(d.Wire(75, 0, 100, 0));
        }

        [Fact]
        public void ScootMSymbol_SlidesTheSelectedSymbols_AndScootOneSymbol()
        {
            var page = PageWithSymbolOnWire("ScootSym");
            session.Run("InsertSegment\n0,20\n100,20\n\n");
            session.Run("TestPlaceSymbol\nCircuit\n70,20\n*Cancel*\n");
            // Both symbols move by the displacement from the base point (70,20 to 50,20), whatever their own positions.
            session.Run("ScootMSymbol\nc 48,-1 72,21\n70,20\n50,20\n*Cancel*\n");
            var d = WireTests.Read(page);
            Assert.Equal(new[] { 30.0, 50.0 }, SymbolsX(d));
            Assert.NotNull(d.Wire(0, 0, 25, 0));
            Assert.NotNull(d.Wire(35, 0, 100, 0));
            Assert.NotNull(d.Wire(0, 20, 45, 20));
            Assert.NotNull(d.Wire(55, 20, 100, 20));

            session.Run("Scoot\n30,0\n40,0\n*Cancel*\n");
            d = WireTests.Read(page);
            Assert.Equal(new[] { 40.0, 50.0 }, SymbolsX(d));
            Assert.Equal(4, d.Wires.Count);
            Assert.NotNull(d.Wire(0, 0, 35, 0));
            Assert.NotNull(d.Wire(45, 0, 100, 0));
        }

        /// <summary>The X of each circuit symbol, the lowest symbol first.</summary>
        private static double[] SymbolsX(WireTests.Drawing d)
        {
            return d.Others.OfType<BlockReference>().Where(b => b.GetXDataForApplication("CircuitSymbol") != null)
                .OrderBy(b => b.Position.Y).Select(b => b.Position.X).ToArray();
        }

        [Fact]
        public void ResizeSymbol_MakesADuctWider()
        {
            var page = WireTests.NewPage(session, "Resize");
            session.Run("TestPlaceSymbol\nDuct\n0,0\n100,0\n");
            var duct = Symbol(WireTests.Read(page), "DuctDeviceSymbol");
            Assert.Equal(100.0, duct.GeometricExtents.MaxPoint.X, 6);

            session.Run("ResizeSymbol\n0,20\n150,0\n\n");

            duct = Symbol(WireTests.Read(page), "DuctDeviceSymbol");
            Assert.Equal(150.0, duct.GeometricExtents.MaxPoint.X - duct.GeometricExtents.MinPoint.X, 6);
            Assert.Equal(40.0, duct.GeometricExtents.MaxPoint.Y - duct.GeometricExtents.MinPoint.Y, 6);
        }

        [Fact]
        public void ResizeSymbol_MakesARailTallerKeepingItsTopEdge()
        {
            var page = WireTests.NewPage(session, "ResizeRail");
            session.Run("TestPlaceSymbol\nRail\n200,200\n300,200\n");

            session.Run("ResizeSymbol\n250,220\n250,180\n\n");

            // the drawn outline (the hidden base outline keeps the original size), in the block at 200,200
            var d = WireTests.Read(page);
            var body = HostSession.OnHost(() =>
            {
                using (var tr = d.Db.TransactionManager.StartTransaction())
                    return ((BlockTableRecord)tr.GetObject(Symbol(d, "RailDeviceSymbol").BlockTableRecord, OpenMode.ForRead)).Cast<ObjectId>()
                        .Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<Polyline>().Single(p => p.Visible).GeometricExtents;
            });
            Assert.Equal(-20.0, body.MinPoint.Y, 6);
            Assert.Equal(35.0, body.MaxPoint.Y, 6);
        }
    }
}
