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

        /// <summary>A symbol of the shipped library (out/Data/Symbol).</summary>
        private static string Shipped(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(SystemManager).Assembly.Location), "Data", "Symbol", name + ".dwg");
        }

        private static Dictionary<string, string> V(params string[] pairs)
        {
            var d = new Dictionary<string, string>();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
                d[pairs[i]] = pairs[i + 1];
            return d;
        }

        /// <summary>The relay RY-2C of the shipped catalog as its coil carries it: model, counts, pin list and group.</summary>
        private static Dictionary<string, string> Relay(string tag, string model = "RY", string countA = "2", string groupNo = "Coil1")
        {
            return V("TAG", tag, "LOCATION", "+A", "MAKER", "MAKER-A", "CATALOGNO", "RY-2C", "MODEL", model,
                     "COUNTA", countA, "COUNTB", "2", "PINLIST", "P,A1,A2;C,11,14,12;C,21,24,22", "GROUPNO", groupNo);
        }

        /// <summary>A one-page project with the given coil at (50,100), its NO contact at (150,100) and NC contact at (150,150), saved.</summary>
        private TestProject CoilWithContacts(string prefix, Dictionary<string, string> coil, out Dictionary<string, string> handles)
        {
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(prefix), 1);
            var h = new Dictionary<string, string>();
            HostSession.OnHost(() =>
            {
                var page = project.Pages[0];
                h["coil"] = OutputSupport.PlaceDrawing(page, Shipped("Coil"), 50, 100, coil);
                h["no"] = OutputSupport.PlaceDrawing(page, Shipped("ContactNO"), 150, 100, V("TAG", coil["TAG"], "LOCATION", "+A"));
                h["nc"] = OutputSupport.PlaceDrawing(page, Shipped("ContactNC"), 150, 150, V("TAG", coil["TAG"], "LOCATION", "+A"));
                page.Save();
            });
            handles = h;
            session.Run("");
            return project;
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

        /// <summary>Moves a block reference of the active drawing and saves the page. Host thread.</summary>
        private static void Move(PageNode page, string handle, double dx, double dy)
        {
            var doc = ProjectSupport.DocumentOf(page);
            using (doc.LockDocument())
            using (var tr = doc.Database.TransactionManager.StartTransaction())
            {
                var br = (BlockReference)tr.GetObject(doc.Database.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForWrite);
                br.TransformBy(Matrix3d.Displacement(new Vector3d(dx, dy, 0)));
                tr.Commit();
            }
            page.Save();
        }

        [Fact]
        public void ShowContactTableDrawsTheParentsTableAndUpdatesItInPlace()
        {
            Dictionary<string, string> h;
            var project = CoilWithContacts("Setten", Relay("K1"), out h);

            var messages = ShowContactTable(h["coil"]);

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
            // The assignment was written into the contacts.
            Assert.Equal(new[] { "Coil1", "1", "14", "11" }, new[] { "GROUPNO", "INDEX", "TERMINAL01", "TERMINAL02" }.Select(t => blocks[h["no"]].Atts[t]));
            Assert.Equal(new[] { "Coil1", "1", "12", "11" }, new[] { "GROUPNO", "INDEX", "TERMINAL01", "TERMINAL02" }.Select(t => blocks[h["nc"]].Atts[t]));

            // The table moved aside, the NO contact moved elsewhere; picking the table updates it where it stands.
            HostSession.OnHost(() =>
            {
                Move(project.Pages[0], table.Handle, 100, 50);
                Move(project.Pages[0], h["no"], 100, 0);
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
    }
}
