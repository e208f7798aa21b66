using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.GUI;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>
    /// D2-D5, D9: placing and editing symbols on a page, from their commands, the dialogs answered through WinForms.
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
            Assert.Equal(new[] { handle + "|K7|ACME|50|0" }, rows);
        }

        [Fact]
        public void CopySymbolPlacesACopyWithTheNextTagAndSplitsTheWireThere()
        {
            Placing.NewPage(session);
            Placing.DrawWire(session, "0,0", "100,0");
            string source = Placing.InsertSymbol(session, "Relay", "30,0", new Dictionary<string, string> { { "TAG", "K1" } });

            HostSession.AnswerDialog<FormEditPageSymbol>(f => Placing.Press(f, "btnOK"));
            session.Run("CopySymbol\n" + source + "\n70,0\n");

            var symbols = Placing.Symbols().OrderBy(s => s.Position.X).ToList();
            Assert.Equal(2, symbols.Count);
            Assert.Equal(new Point3d(70, 0, 0), symbols[1].Position);
            Assert.Equal("Relay", symbols[1].Block);
            // the count-up is on by default: the copy gets the next tag
            Assert.Equal("K2", symbols[1].Attributes["TAG"]);
            Assert.Equal(new[] { "(0,0,0)-(25,0,0)", "(35,0,0)-(65,0,0)", "(75,0,0)-(100,0,0)" }, Placing.Wires());
        }
    }
}
