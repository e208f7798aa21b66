using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EVNETO.Common.IJEApp;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>D24: the contact table of a parent symbol, drawn or updated with ShowContactTable, on the shipped symbols and forms.</summary>
    [Collection("Host")]
    public class ContactTableTests
    {
        private readonly HostSession session;

        public ContactTableTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>The relay RY-2C of the shipped catalog as its coil carries it: model, contact counts and pin list.</summary>
        private static Dictionary<string, string> Relay(string tag, string model = "RY", string countA = "2", string countB = "2", string pinList = "P,A1,A2;C,11,14,12;C,21,24,22")
        {
            return CheckTests.V("TAG", tag, "LOCATION", "+A", "MAKER", "MAKER-A", "CATALOGNO", "RY-2C", "MODEL", model,
                     "COUNTA", countA, "COUNTB", countB, "PINLIST", pinList);
        }

        /// <summary>A one-page project with the given shipped symbols placed (name, x, y, values), saved; returns their handles in order.</summary>
        private TestProject PageWith(string prefix, out List<string> placed, params Tuple<string, double, double, Dictionary<string, string>>[] symbols)
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(prefix), 1);
            var handles = new List<string>();
            HostSession.OnHost(() =>
            {
                foreach (var s in symbols)
                    handles.Add(OutputSupport.PlaceDrawing(project.Pages[0], LocationTests.Library(s.Item1), s.Item2, s.Item3, s.Item4));
                project.Pages[0].Save();
            });
            session.Run("");
            placed = handles;
            return project;
        }

        private static Tuple<string, double, double, Dictionary<string, string>> At(string symbol, double x, double y, Dictionary<string, string> values)
        {
            return Tuple.Create(symbol, x, y, values);
        }

        /// <summary>A block reference of the active drawing: its block, position and attributes.</summary>
        private sealed class Block
        {
            public string Handle, Name;
            public Point3d Position;
            public Dictionary<string, string> Atts = new Dictionary<string, string>();
        }

        private static Dictionary<string, Block> Blocks()
        {
            return HostSession.OnHost(() =>
            {
                var db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                var result = new Dictionary<string, Block>();
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    foreach (ObjectId id in ms)
                    {
                        var br = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                        if (br == null || br.IsErased)
                            continue;
                        var b = new Block { Handle = br.Handle.ToString(), Name = br.Name, Position = br.Position };
                        foreach (ObjectId a in br.AttributeCollection)
                        {
                            var att = (AttributeReference)tr.GetObject(a, OpenMode.ForRead);
                            b.Atts[att.Tag] = att.TextString;
                        }
                        result[b.Handle] = b;
                    }
                }
                return result;
            });
        }

        /// <summary>Runs ShowContactTable, picking the given entity by its handle; returns the message boxes shown.</summary>
        private List<string> ShowContactTable(string pick)
        {
            List<string> messages = null;
            HostSession.OnHost(() => messages = ProjectSupport.CollectingMessages(() =>
            {
                Valrolio.Quavirel.ApplicationServices.CommandLine.Input = new StringReader("ShowContactTable\n" + pick + "\n");
                Valrolio.Quavirel.ApplicationServices.CommandLine.Run();
            }));
            return messages;
        }

        [Fact]
        public void ShowContactTableDrawsTheParentsTableAndUpdatesItInPlace()
        {
            List<string> h;
            var project = PageWith("Setten", out h,
                At("Coil", 50, 100, Relay("K1")),
                At("ContactNO", 150, 100, CheckTests.V("TAG", "K1", "LOCATION", "+A")),
                At("ContactNC", 150, 150, CheckTests.V("TAG", "K1", "LOCATION", "+A")));

            var messages = ShowContactTable(h[0]);

            Assert.Empty(messages);
            var blocks = Blocks();
            // The form of the coil's model (Setten/RY.dwg), at the coil (the project's spacing is 0,0).
            var table = Assert.Single(blocks.Values, b => b.Name == "RY");
            Assert.Equal(new Point3d(50, 100, 0), table.Position);
            Assert.Equal("K1", table.Atts["TAG"]);
            Assert.Equal("+A", table.Atts["LOCATION"]);
            Assert.Equal("RY", table.Atts["MODEL"]);
            // The two changeover contacts of the pin list went to the NO and NC contact: their terminals and addresses.
            Assert.Equal(new[] { "14", "11", "1-4-E" }, new[] { table.Atts["SA01T"], table.Atts["SA01C"], table.Atts["SA01XREF"] });
            Assert.Equal(new[] { "12", "11", "1-4-D" }, new[] { table.Atts["SB01T"], table.Atts["SB01C"], table.Atts["SB01XREF"] });
            Assert.Equal("1-2-E", table.Atts["COIL_XREF"]);
            // The assignment was written into the coil (its group, from the pin list's coil item) and the contacts.
            Assert.Equal("Coil1", blocks[h[0]].Atts["GROUPNO"]);
            Assert.Equal(new[] { "Coil1", "1", "14", "11" }, new[] { "GROUPNO", "INDEX", "TERMINAL01", "TERMINAL02" }.Select(t => blocks[h[1]].Atts[t]));
            Assert.Equal(new[] { "Coil1", "1", "12", "11" }, new[] { "GROUPNO", "INDEX", "TERMINAL01", "TERMINAL02" }.Select(t => blocks[h[2]].Atts[t]));

            // The table moved aside, the NO contact moved elsewhere; picking the table updates it where it stands.
            HostSession.OnHost(() =>
            {
                CheckTests.Move(project.Pages[0], table.Handle, 100, 50);
                CheckTests.Move(project.Pages[0], h[1], 100, 0);
            });
            messages = ShowContactTable(table.Handle);

            Assert.Empty(messages);
            blocks = Blocks();
            Assert.False(blocks.ContainsKey(table.Handle));
            var updated = Assert.Single(blocks.Values, b => b.Name == "RY");
            Assert.Equal(new Point3d(150, 150, 0), updated.Position);
            Assert.Equal("1-6-E", updated.Atts["SA01XREF"]);
            Assert.Equal("1-4-D", updated.Atts["SB01XREF"]);
        }

        [Fact]
        public void ShowContactTableRefusesWhatLeadsToNoParentAndTakesAPreselectedSymbol()
        {
            List<string> h;
            PageWith("SettenPick", out h,
                At("Coil", 50, 100, Relay("K1")),
                At("ContactNO", 150, 100, CheckTests.V("TAG", "K1", "LOCATION", "+A")),
                At("Device", 250, 100, CheckTests.V("TAG", "D1")));

            Assert.Equal(new[] { "選択されたシンボル（親以外の回路シンボル）は接点表の表示対象外です。\n親回路シンボル、あるいは接点表シンボルを選択してください。" }, ShowContactTable(h[1]));
            Assert.Equal(new[] { "選択されたシンボル（機器シンボル）は接点表の表示対象外です。\n親回路シンボル、あるいは接点表シンボルを選択してください。" }, ShowContactTable(h[2]));
            Assert.DoesNotContain(Blocks().Values, b => b.Name == "RY");

            // The coil selected before the command (UsePickSet) is taken without a prompt.
            HostSession.OnHost(() =>
            {
                var doc = CoreApplication.DocumentManager.MdiActiveDocument;
                doc.Editor.SetImpliedSelection(new[] { doc.Database.GetObjectId(false, new Handle(Convert.ToInt64(h[0], 16)), 0) });
            });
            Assert.Empty(ShowContactTable(""));
            var table = Assert.Single(Blocks().Values, b => b.Name == "RY");
            Assert.Equal("K1", table.Atts["TAG"]);

            // A table whose parent is gone leads nowhere.
            HostSession.OnHost(() =>
            {
                var doc = CoreApplication.DocumentManager.MdiActiveDocument;
                using (doc.LockDocument())
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                {
                    tr.GetObject(doc.Database.GetObjectId(false, new Handle(Convert.ToInt64(h[0], 16)), 0), OpenMode.ForWrite).Erase();
                    tr.Commit();
                }
            });
            Assert.Equal(new[] { "選択されたシンボルは接点表の表示対象外です。\n親回路シンボル、あるいは接点表シンボルを選択してください。" }, ShowContactTable(table.Handle));
        }

        [Fact]
        public void ShowContactTableSaysWhatThePrimaryLacks()
        {
            List<string> h;
            PageWith("SettenLack", out h,
                At("Coil", 50, 250, Relay("K1", pinList: "")),                 // no group: nothing to take it from
                At("Coil", 100, 250, Relay("K2", countA: "0", countB: "x")),   // no contact counted
                At("Coil", 150, 250, Relay("K3")),                             // two primaries of one device
                At("Coil", 200, 250, Relay("K3")));

            Assert.Equal(new[] { "親回路シンボルにグループ番号(GroupNo)が定義されていません" }, ShowContactTable(h[0]));
            Assert.Equal(new[] { "接点表作成に必要な情報が設定されていません。\nA接点最大数(COUNTA)あるいはB接点最大数(COUNTB)の\n少なくとも一方が1以上の値である必要があります。" }, ShowContactTable(h[1]));
            Assert.Equal(new[] { "プライマリの回路シンボルが複数（2個）存在します : Tag=K3, Location=+A" }, ShowContactTable(h[2]));
            Assert.DoesNotContain(Blocks().Values, b => b.Name == "RY");
        }

        [Fact]
        public void TheFormFollowsTheModelThenThePagesDefaultFileThenTheSystemTemplate()
        {
            List<string> h;
            var project = PageWith("SettenForm", out h,
                At("Coil", 50, 250, Relay("K1", model: "ＲＹ")),     // full-width
                At("Coil", 100, 250, Relay("K2", model: "XX")),
                At("Coil", 150, 250, Relay("K3", model: "XX")));

            ShowContactTable(h[0]);
            ShowContactTable(h[1]);
            // The page's settings name a form of the library and a distance from the parent.
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(project.Pages[0].Id);
                HostSession.AnswerDialog<EVNETO.GUI.FormSetting>(f =>
                {
                    f.txtBaseSettenFileName.Text = "Default.dwg";
                    f.numDistX.Value = 20;
                    f.numDistY.Value = -10;
                    f.btnOK.PerformClick();
                });
                ProjectSupport.Click("menuPageSetting");
            });
            ShowContactTable(h[2]);

            var tables = Blocks().Values.Where(b => b.Atts.ContainsKey("SA01XREF")).ToDictionary(b => b.Atts["TAG"], b => b.Name + " " + b.Position);
            Assert.Equal(new Dictionary<string, string>
            {
                { "K1", "RY (50,250,0)" },                    // Setten/RY.dwg, by the model made half-width
                { "K2", "DefaultContactTable (100,250,0)" },  // no form of the model, no default file: the system template
                { "K3", "Default (170,240,0)" },              // the page's default file, at its distance
            }, tables);
        }

        [Fact]
        public void AContactThatHoldsItsGroupAndIndexKeepsThem()
        {
            List<string> h;
            PageWith("SettenKeep", out h,
                At("Coil", 50, 100, Relay("K1")),
                At("ContactNO", 100, 150, CheckTests.V("TAG", "K1", "LOCATION", "+A", "GROUPNO", "Coil1", "INDEX", "2")),
                At("ContactNO", 150, 100, CheckTests.V("TAG", "K1", "LOCATION", "+A")));

            Assert.Empty(ShowContactTable(h[0]));

            var blocks = Blocks();
            // The first contact keeps the pin list's second changeover; the other gets the first.
            Assert.Equal(new[] { "Coil1", "2" }, new[] { blocks[h[1]].Atts["GROUPNO"], blocks[h[1]].Atts["INDEX"] });
            Assert.Equal(new[] { "Coil1", "1", "14", "11" }, new[] { "GROUPNO", "INDEX", "TERMINAL01", "TERMINAL02" }.Select(t => blocks[h[2]].Atts[t]));
            var table = Assert.Single(blocks.Values, b => b.Name == "RY");
            Assert.Equal(new[] { "14", "11", "1-4-E" }, new[] { table.Atts["SA01T"], table.Atts["SA01C"], table.Atts["SA01XREF"] });
        }
    }
}
