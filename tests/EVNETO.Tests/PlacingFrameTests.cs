using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVNETO.Common.Ini;
using Valrolio.Quavirel.DatabaseServices;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>D1 InsertZuwaku: the page frame replaced from a frame drawing the user picks, with its plot settings.</summary>
    [Collection("Host")]
    public class PlacingFrameTests
    {
        private readonly HostSession session;

        public PlacingFrameTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// The shipped A3 frame saved under another name (its block takes the file's name), its page setup "A3" set to
        /// another device, medium and rotation than the page's.
        /// </summary>
        private static string FrameCopy(string name)
        {
            return HostSession.OnHost(() =>
            {
                string folder = Path.Combine(HostSession.AppDataRoot, "frames");
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, name + ".dwg");
                using (var db = new Database(false, true))
                {
                    db.ReadDwgFile(ProjectSupport.FramePath, FileShare.Read, true, "");
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var dict = (DBDictionary)tr.GetObject(db.PlotSettingsDictionaryId, OpenMode.ForRead);
                        var setup = (PlotSettings)tr.GetObject(dict.GetAt("A3"), OpenMode.ForWrite);
                        PlotSettingsValidator.Current.SetPlotConfigurationName(setup, "DWG To PDF.pc3", "ISO_A2_(594.00_x_420.00_MM)");
                        PlotSettingsValidator.Current.SetPlotRotation(setup, PlotRotation.Degrees090);
                        tr.Commit();
                    }
                    db.SaveAs(path, DwgVersion.Current);
                }
                return path;
            });
        }

        /// <summary>Block names of the frames (block references carrying frame XData) in model space.</summary>
        private static List<string> Frames(Transaction tr, Database db)
        {
            var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            return ms.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead) as BlockReference)
                .Where(br => br != null && !br.IsErased && br.GetXDataForApplication("ZuwakuSymbol") != null)
                .Select(br => br.Name).ToList();
        }

        /// <summary>The active drawing's frames, its current layout's device, medium and rotation, and whether the frame layer is locked.</summary>
        private static string ActivePage()
        {
            return HostSession.OnHost(() =>
            {
                var db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var layouts = (DBDictionary)tr.GetObject(db.LayoutDictionaryId, OpenMode.ForRead);
                    var layout = (Layout)tr.GetObject(layouts.GetAt(LayoutManager.Current.CurrentLayout), OpenMode.ForRead);
                    var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    bool locked = ((LayerTableRecord)tr.GetObject(layers["Zuwaku"], OpenMode.ForRead)).IsLocked;
                    return string.Join(",", Frames(tr, db)) + "|" + layout.PlotConfigurationName + "|" + layout.CanonicalMediaName + "|" + layout.PlotRotation + "|" + (locked ? "locked" : "unlocked");
                }
            });
        }

        /// <summary>The frames of a drawing file.</summary>
        private static List<string> FramesInFile(string path)
        {
            return HostSession.OnHost(() =>
            {
                using (var db = new Database(false, true))
                {
                    db.ReadDwgFile(path, FileShare.ReadWrite, true, "");
                    using (var tr = db.TransactionManager.StartTransaction())
                        return Frames(tr, db);
                }
            });
        }

        /// <summary>Runs command lines on the host after setting up the answers; returns the texts of the message boxes nobody answered.</summary>
        private static List<string> RunCollecting(string lines, System.Action answers)
        {
            return HostSession.OnHost(() => ProjectSupport.CollectingMessages(() =>
            {
                answers();
                Valrolio.Quavirel.ApplicationServices.CommandLine.Input = new StringReader(lines);
                Valrolio.Quavirel.ApplicationServices.CommandLine.Run();
            }));
        }

        [Fact]
        public void InsertZuwakuReplacesTheFrameTakesItsPageSetupAndSavesThePage()
        {
            var page = Placing.NewPage(session);
            string frame = FrameCopy("A3pdf");
            Assert.Equal("A3|DWG To PDF.pc3|ISO_A3_(420.00_x_297.00_MM)|Degrees000|locked", ActivePage());

            var messages = RunCollecting("InsertZuwaku\n", () => ProjectSupport.AnswerFileDialog(frame));

            Assert.Empty(messages);
            // the old frame is gone, the new one in; the page setup of the same name is the new frame's, the layer locked again
            Assert.Equal("A3pdf|DWG To PDF.pc3|ISO_A2_(594.00_x_420.00_MM)|Degrees090|locked", ActivePage());
            // the page is saved, and the frame remembered for the next time
            Assert.Equal(new[] { "A3pdf" }, FramesInFile(page.GetDwgFullPath()));
            Assert.Equal(frame, HostSession.OnHost(() => new IniFile(IniFile.FileKind.User).GetValue("CmdInsertZuwaku", "DwgPath", "")));
        }

        [Fact]
        public void InsertZuwakuRefusesADrawingThatIsNoFrameAndLeavesThePageAsItWas()
        {
            var page = Placing.NewPage(session);
            string symbol = Path.Combine(Placing.SymbolFolder, "Relay.dwg");

            var messages = RunCollecting("InsertZuwaku\n", () => ProjectSupport.AnswerFileDialog(symbol));

            Assert.Equal(new[] { "図枠のDWGファイルを選択して下さい。" }, messages);
            Assert.Equal("A3|DWG To PDF.pc3|ISO_A3_(420.00_x_297.00_MM)|Degrees000|locked", ActivePage());
            Assert.Equal(new[] { "A3" }, FramesInFile(page.GetDwgFullPath()));
        }
    }
}
