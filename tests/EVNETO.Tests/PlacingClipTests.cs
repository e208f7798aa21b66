using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVNETO.Common.Interaction;
using EVNETO.GUI;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>D10 ExtCopyClip / PasteCircuit: a circuit copied through the clipboard drawing and pasted on another page.</summary>
    [Collection("Host")]
    public class PlacingClipTests
    {
        private readonly HostSession session;

        public PlacingClipTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// A page with a circuit: a wire from 0,0 to 100,0, a coil "Coil_V" at 50,0 splitting it (the symbol list
        /// shows the "_V" ones by default; its turned variant Coil_H is in the library, so the page holds both
        /// blocks), and a wire number on its left part.
        /// </summary>
        private EVNETO.ProjectObject.PageNode CircuitPage()
        {
            var page = Placing.NewPage(session);
            foreach (string name in new[] { "Coil_H", "Coil_V" })
            {
                string path = Path.Combine(Placing.SymbolFolder, name + ".dwg");
                if (!File.Exists(path))
                    File.Copy(Path.Combine(Placing.SymbolFolder, "Relay.dwg"), path);
            }
            Placing.DrawWire(session, "0,0", "100,0");
            Placing.InsertSymbol(session, "Coil_V", "50,0", new Dictionary<string, string> { { "TAG", "K1" } });
            HostSession.AnswerDialog<FormSenban>(f => WireNumberTests.Press(f, "btnOK"));
            session.Run("InsertSenban\n20,0\n");
            return page;
        }

        /// <summary>The clipboard drawing's file, as the plug-in finds it.</summary>
        private static string ClipboardFile()
        {
            return HostSession.OnHost(() => ClipboardDwgManager.GetClipboardDwg(0)?.Path);
        }

        /// <summary>Model space of a drawing: block names of its block references (else the class) and the kinds of plug-in objects (XData applications but the format version).</summary>
        private static List<string> Contents(Database db)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                return ms.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).Where(e => !e.IsErased)
                    .Select(e => (e is BlockReference br ? br.Name : e.GetType().Name) + ":" + string.Join("+", e.XData == null ? new string[0]
                        : e.XData.AsArray().Where(v => v.TypeCode == (int)DxfCode.ExtendedDataRegAppName && (string)v.Value != "VERSION").Select(v => (string)v.Value)))
                    .OrderBy(s => s, System.StringComparer.Ordinal).ToList();
            }
        }

        /// <summary>The names of the blocks of a block definition, in order.</summary>
        private static List<string> BlockContents(Database db, string block)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                if (!bt.Has(block))
                    return null;
                var btr = (BlockTableRecord)tr.GetObject(bt[block], OpenMode.ForRead);
                return btr.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<BlockReference>().Select(b => b.Name).ToList();
            }
        }

        /// <summary>The wire-number links (handles) of the active page's wires, by their start point.</summary>
        private static Dictionary<Point3d, string> WireNumberLinks()
        {
            return HostSession.OnHost(() =>
            {
                var links = new Dictionary<Point3d, string>();
                var page = EVNETO.Common.IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentPage();
                EVNETO.Common.Page.PageTransactionManager.GetForCurrentPage(page, false).ReadThrowOnError((tran, db, pageId) =>
                {
                    var ms = (BlockTableRecord)tran.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    foreach (ObjectId id in ms)
                    {
                        var line = tran.GetObject(id, OpenMode.ForRead) as Line;
                        var segment = new EVNETO.PageObject.Segment(id, pageId);
                        if (line != null && !line.IsErased && segment.AppLoad(tran, db))
                            links[line.StartPoint.X <= line.EndPoint.X ? line.StartPoint : line.EndPoint] = segment.GetWireNoSymbolHandle() ?? "";
                    }
                    return true;
                });
                return links;
            });
        }

        private static Database Active => CoreApplication.DocumentManager.MdiActiveDocument.Database;

        [Fact]
        public void ExtCopyClipWritesTheCircuitWithTheTurnedSymbolsToTheClipboardDrawing()
        {
            CircuitPage();
            Assert.NotEqual("", WireNumberLinks()[new Point3d(0, 0, 0)]);
            var before = HostSession.OnHost(() => Contents(Active));

            session.Run("ExtCopyClip\n0,0\nw -10,-20 110,20\n");

            string file = ClipboardFile();
            Assert.NotNull(file);
            HostSession.OnHost(() =>
            {
                using (var db = new Database(false, true))
                {
                    db.ReadDwgFile(file, FileShare.Read, true, "");
                    Assert.Equal(new Point3d(0, 0, 0), db.Insbase);
                    // the selection with its plug-in data: the wires, the coil and the wire number
                    Assert.Equal(new[] { "Coil_V:CircuitSymbol", "Line:Segment", "Line:Segment" }, Contents(db).Where(s => !s.Contains("WireNo")));
                    Assert.Single(Contents(db), s => s.Contains("WireNoSymbol"));
                    // the coil's turned block rides along in a block nothing refers to
                    Assert.Equal(new[] { "Coil_H" }, BlockContents(db, ClipboardDwgManager.BlockNameHiddenEntity));
                }
                // the page keeps what it had (the turned coil placed to be copied is gone again)
                Assert.Equal(before, Contents(Active));
            });
        }

        [Fact]
        public void PasteCircuitPastesTheCircuitWithoutItsWireNumbersAndJoinsItsWires()
        {
            var page = CircuitPage();
            session.Run("ExtCopyClip\n0,0\nw -10,-20 110,20\n");
            ProjectSupport.AddPage(page.Id.GetParentProjectId(), "002");
            // a wire on the other page that the pasted circuit's right wire continues
            Placing.DrawWire(session, "120,100", "200,100");

            session.Run("PasteCircuit\n20,100\n");

            var symbol = Placing.Symbols().Single();
            Assert.Equal("Coil_V", symbol.Block);
            Assert.Equal(new Point3d(70, 100, 0), symbol.Position);
            Assert.Equal("K1", symbol.Attributes["TAG"]);
            Assert.Equal(new[] { "(20,100,0)-(65,100,0)", "(75,100,0)-(200,100,0)" }, Placing.Wires());
            // the wire number stays behind: none is pasted, and no wire refers to one
            Assert.Empty(WireNumberTests.WireNumbers());
            Assert.Equal("", WireNumberLinks()[new Point3d(20, 100, 0)]);
            // the turned coil's block came with the paste, no reference to the block carrying it
            HostSession.OnHost(() =>
            {
                Assert.NotNull(BlockContents(Active, "Coil_H"));
                Assert.DoesNotContain(Contents(Active), s => s.StartsWith(ClipboardDwgManager.BlockNameHiddenEntity));
            });
        }
    }
}
