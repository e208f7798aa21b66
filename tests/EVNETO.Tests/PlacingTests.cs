using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVNETO.Catalog;
using EVNETO.Common.IJEApp;
using EVNETO.GUI;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>
    /// D2 InsertSymbol, D3 CopySymbol, D4 ReplaceSymbol, D5 EditSymbol, D9 SymbolDelete: placing and editing symbols on a page, from their commands, the dialogs answered through WinForms.
    /// </summary>
    [Collection("Host")]
    public class PlacingTests
    {
        private readonly HostSession session;

        public PlacingTests(HostSession session)
        {
            this.session = session;
        }

        [Fact]
        public void InsertSymbolPlacesItOnTheWireSplitsTheWireAndSavesItsRow()
        {
            var page = Placing.NewPage(session);
            Placing.DrawWire(session, "0,0", "100,0");

            // at 50,0 the connection points are at 45 and 55, which is where the wire is cut.
            string handle = Placing.InsertSymbol(session, "Relay", "50,0", new Dictionary<string, string> { { "TAG", "K7" }, { "MAKER", "ACME" } });

            var symbol = Placing.Symbols().Single();
            Assert.Equal(handle, symbol.Handle);
            Assert.Equal("Relay", symbol.Block);
            Assert.Equal(new Point3d(50, 0, 0), symbol.Position);
            Assert.Equal("K7", symbol.Attributes["TAG"]);
            Assert.Equal("ACME", symbol.Attributes["MAKER"]);
            // the wire now ends at the symbol's connection points on both sides
            Assert.Equal(new[] { "(0,0,0)-(45,0,0)", "(55,0,0)-(100,0,0)" }, Placing.Wires());

            Placing.Save(page);
            var rows = Placing.Query(page, "SELECT Handle, Tag, Maker, X, Y FROM DWG_PageSymbol WHERE PageNodeId = @p", page.Id.Id);
            // the row is written only by the save, and its coordinates are the insertion point, 50
            // and 0.
            Assert.Equal(new[] { handle + "|K7|ACME|50|0" }, rows);
        }

        [Fact]
        public void CopySymbolPlacesACopyWithTheNextTagAndSplitsTheWireThere()
        {
            Placing.NewPage(session);
            Placing.DrawWire(session, "0,0", "100,0");
            string source = Placing.InsertSymbol(session, "Relay", "30,0", new Dictionary<string, string> { { "TAG", "K1" } });

            // the copy opens the attribute dialog; OK keeps the values it suggests.
            HostSession.AnswerDialog<FormEditPageSymbol>(f => Placing.Press(f, "btnOK"));
            session.Run("CopySymbol\n" + source + "\n70,0\n");

            var symbols = Placing.Symbols().OrderBy(s => s.Position.X).ToList();
            Assert.Equal(2, symbols.Count);
            Assert.Equal(new Point3d(70, 0, 0), symbols[1].Position);
            Assert.Equal("Relay", symbols[1].Block);
            // the count-up is on by default: the copy gets the next tag
            Assert.Equal("K2", symbols[1].Attributes["TAG"]);
            // the source at 30 cuts the wire at 25 and 35, the copy at 70 at 65 and 75.
            Assert.Equal(new[] { "(0,0,0)-(25,0,0)", "(35,0,0)-(65,0,0)", "(75,0,0)-(100,0,0)" }, Placing.Wires());
        }
    

        [Fact]
        public void ReplaceSymbolSwapsTheBlockAndKeepsTheAttributes()
        {
            var page = Placing.NewPage(session);
            Placing.DrawWire(session, "0,0", "100,0");
            string old = Placing.InsertSymbol(session, "Relay", "50,0", new Dictionary<string, string> { { "TAG", "K3" }, { "MAKER", "ACME" }, { "CATALOGNO", "R-1" } });

            // the replacement is picked in FormInsertSymbol, which the command opens after the
            // symbol is selected.
            Placing.ChooseSymbol("Lamp");
            // the empty line ends the selection.
            session.Run("ReplaceSymbol\n" + old + "\n\n");

            var symbol = Placing.Symbols().Single();
            Assert.Equal("Lamp", symbol.Block);
            Assert.Equal(new Point3d(50, 0, 0), symbol.Position);
            Assert.Equal("K3", symbol.Attributes["TAG"]);
            Assert.Equal("ACME", symbol.Attributes["MAKER"]);
            Assert.Equal("R-1", symbol.Attributes["CATALOGNO"]);
            // Lamp has its connection points at ±5 too, so the wire pieces stay as they were.
            Assert.Equal(new[] { "(0,0,0)-(45,0,0)", "(55,0,0)-(100,0,0)" }, Placing.Wires());
        }

        [Fact]
        public void EditSymbolWritesTheEditedAttributes()
        {
            var page = Placing.NewPage(session);
            string handle = Placing.InsertSymbol(session, "Relay", "50,50", new Dictionary<string, string> { { "TAG", "K4" } });

            HostSession.AnswerDialog<FormEditPageSymbol>(f =>
            {
                Placing.SetAttributes(f, new Dictionary<string, string> { { "TAG", "K40" }, { "CATALOGNO", "X-9" } });
                Placing.Press(f, "btnOK");
            });
            session.Run("EditSymbol\n" + handle + "\n\n");

            var symbol = Placing.Symbols().Single();
            Assert.Equal("K40", symbol.Attributes["TAG"]);
            Assert.Equal("X-9", symbol.Attributes["CATALOGNO"]);
            Placing.Save(page);
            Assert.Equal(new[] { "K40|X-9" }, Placing.Query(page, "SELECT Tag, CatalogNo FROM DWG_PageSymbol WHERE PageNodeId = @p", page.Id.Id));
        }

        /// <summary>D5's options: the shipped assembly RY-2C linked from the catalog, its option ticked in the options dialog, is written to the symbol.</summary>
        [Fact]
        public void EditSymbolWritesTheOptionPickedForALinkedAssembly()
        {
            var page = Placing.NewPage(session);
            string handle = Placing.InsertSymbol(session, "Relay", "50,50", new Dictionary<string, string> { { "TAG", "K6" } });

            HostSession.AnswerDialog<FormEditPageSymbol>(f =>
            {
                // the catalog's answer is set up before btnCatalog is pressed, which opens it.
                HostSession.AnswerDialog<FormCatalog>(c =>
                {
                    var list = Placing.Field<ListBox>(c, "listBoxAssembly");
                    // FindIndex gives -1 when RY-2C is not listed, and then the rectangle lookup
                    // fails.
                    var at = list.GetItemRectangle(list.Items.Cast<object>().ToList().FindIndex(a => a.ToString() == "RY-2C"));
                    // the double click is raised through the protected handler, at a point just
                    // inside the item's rectangle.
                    typeof(ListBox).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 2, at.X + 1, at.Y + 1, 0) });
                });
                Placing.Press(f, "btnCatalog");
                // the options dialog's answer likewise comes before btnOptions.
                HostSession.AnswerDialog<FormOptionDataEdit>(o =>
                {
                    Placing.Field<DataGridView>(o, "gridOption").Rows[0].Cells["IsNeed"].Value = true;
                    Placing.Press(o, "OKButtun");
                });
                Placing.Press(f, "btnOptions");
                Placing.Press(f, "btnOK");
            });
            session.Run("EditSymbol\n" + handle + "\n\n");

            Placing.Save(page);
            // the option is stored in the Attributes text of the row, so it is matched as a part
            // of that text.
            Assert.Contains("\"OPTIONS\":\"[V2]|JIS|RY-2C|1|1,1\"", Placing.Query(page, "SELECT Attributes FROM DWG_PageSymbol WHERE PageNodeId = @p", page.Id.Id).Single());
        }

        [Fact]
        public void SymbolDeleteRemovesTheSymbolAndJoinsTheWire()
        {
            var page = Placing.NewPage(session);
            Placing.DrawWire(session, "0,0", "100,0");
            string handle = Placing.InsertSymbol(session, "Relay", "50,0", new Dictionary<string, string> { { "TAG", "K5" } });

            session.Run("SymbolDelete\n" + handle + "\n");

            Assert.Empty(Placing.Symbols());
            // the two pieces of the wire are one wire again
            Assert.Equal(new[] { "(0,0,0)-(100,0,0)" }, Placing.Wires());
            Placing.Save(page);
            Assert.Empty(Placing.Query(page, "SELECT Handle FROM DWG_PageSymbol WHERE PageNodeId = @p", page.Id.Id));
        }
    

        [Fact]
        public void ASymbolPlacedNearAWireSnapsOntoItAndOneFarOffLeavesTheWireWhole()
        {
            Placing.NewPage(session);
            Placing.DrawWire(session, "0,0", "100,0");
            Placing.DrawWire(session, "0,40", "100,40");

            // within the search box around the connection points (5 units): moved onto the wire, which is split
            string near = Placing.InsertSymbol(session, "Relay", "30,3", new Dictionary<string, string> { { "TAG", "K1" } });
            // farther than that: placed where picked, the wires stay as they are
            string far = Placing.InsertSymbol(session, "Relay", "70,20", new Dictionary<string, string> { { "TAG", "K2" } });

            var symbols = Placing.Symbols().ToDictionary(s => s.Handle);
            Assert.Equal(new Point3d(30, 0, 0), symbols[near].Position);
            Assert.Equal(new Point3d(70, 20, 0), symbols[far].Position);
            // the order is ordinal string order, which puts the upper wire between the two pieces
            // of the lower one.
            Assert.Equal(new[] { "(0,0,0)-(25,0,0)", "(0,40,0)-(100,40,0)", "(35,0,0)-(100,0,0)" }, Placing.Wires());
        }

        [Fact]
        public void InsertSymbolIsRefusedOutsideAPage()
        {
            Placing.NewPage(session);
            // a plain drawing, not a page of any project, becomes the active one
            HostSession.OnHost(() => CoreApplication.DocumentManager.MdiActiveDocument = CoreApplication.DocumentManager.Add(null));

            string output = session.Run("InsertSymbol\n50,0\n");

            // no dialog opened (an unanswered one would hang) and nothing was placed
            Assert.Empty(Placing.Symbols());
            // once the command is refused, the next input line is read as a command, which shows
            // that no point was asked for.
            Assert.Contains("Unknown command \"50,0\"", output);
        }
    }
}
