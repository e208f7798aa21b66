/*
 * Checks that EditSymbolFamily gathers every symbol with the tag "K8", including one on a page
 * that was saved and closed, shows them in the edit grid, and writes an edited CATALOGNO to each
 * of them. It checks the open page, the closed page's drawing file and the work DB. The answers
 * for the confirmation box and the edit dialog are set up before the command runs, and the
 * callbacks record what the grid showed for checking afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EVNETO.GUI;
using Xunit;

namespace EVNETO.Tests
{
    /// <summary>D6 EditSymbolFamily: one device family (same Tag and Location) edited across the project.</summary>
    [Collection("Host")]
    public class PlacingFamilyTests
    {
        private readonly HostSession session;

        public PlacingFamilyTests(HostSession session)
        {
            this.session = session;
        }

        [Fact]
        public void EditSymbolFamilyEditsEverySymbolWithTheSameTagAndLocation()
        {
            var page = Placing.NewPage(session);
            // a member of the family on a page that is saved and closed
            var closed = ProjectSupport.AddPage(page.Id.GetParentProjectId(), "002");
            // Same block, point and tag as `first`, but on the other page, so it is a separate
            // member of the family.
            string far = Placing.InsertSymbol(session, "Relay", "20,50", new Dictionary<string, string> { { "TAG", "K8" } });
            Placing.Save(closed);
            WireNumberTests.ClosePage(closed);
            // Confirms that the page's document is really closed, so the command has to reach this
            // member without an open drawing.
            Assert.Null(HostSession.OnHost(() => ProjectSupport.DocumentOf(closed)));
            string first = Placing.InsertSymbol(session, "Relay", "20,50", new Dictionary<string, string> { { "TAG", "K8" } });
            string second = Placing.InsertSymbol(session, "Lamp", "60,50", new Dictionary<string, string> { { "TAG", "K8" } });
            // Tag K9 is outside the family, so this symbol must be left out of the grid and keep
            // an empty CATALOGNO.
            string other = Placing.InsertSymbol(session, "Relay", "100,50", new Dictionary<string, string> { { "TAG", "K9" } });

            List<string> listed = null;
            bool missingGreyed = false;
            // the open pages are saved first, after the user agrees
            HostSession.AnswerDialog<Form>(box =>
            {
                // The edit dialog's answer is registered only inside the confirmation box's
                // answer, so the box is expected to come first.
                HostSession.AnswerDialog<FormEditMultiSymbol>(f =>
                {
                    var grid = Placing.Field<DataGridView>(f, "gridEdit");
                    // Columns are found by their bound property name, ignoring case, so the test
                    // does not depend on column order or header text.
                    Func<string, DataGridViewColumn> column = name => grid.Columns.Cast<DataGridViewColumn>().First(c => string.Compare(c.DataPropertyName, name, true) == 0);
                    var rows = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToList();
                    // Each row becomes "pageId:handle", sorted, so it can be compared with the
                    // expected members whatever order the grid uses.
                    listed = rows.Select(r => r.Cells[column("PageNodeId").Index].Value + ":" + r.Cells[column("Handle").Index].Value).OrderBy(h => h).ToList();
                    // the symbols have no FAMILY attribute: its cells are read-only
                    missingGreyed = rows.All(r => r.Cells[column("FAMILY").Index].ReadOnly);
                    foreach (var r in rows)
                        r.Cells[column("CATALOGNO").Index].Value = "FAM-1";
                    Placing.Press(f, "btnOK");
                });
                box.DialogResult = DialogResult.OK;
            });
            // The family is chosen by giving the first symbol's handle at the prompt.
            session.Run("EditSymbolFamily\n" + first + "\n");

            Assert.True(missingGreyed);
            Assert.Equal(new[] { page.Id.Id + ":" + first, page.Id.Id + ":" + second, closed.Id.Id + ":" + far }.OrderBy(h => h), listed);
            var symbols = Placing.Symbols().ToDictionary(s => s.Handle);
            Assert.Equal("FAM-1", symbols[first].Attributes["CATALOGNO"]);
            Assert.Equal("FAM-1", symbols[second].Attributes["CATALOGNO"]);
            Assert.Equal("", symbols[other].Attributes["CATALOGNO"]);
            // Reads the closed page's saved drawing directly, so the edit must have been written
            // into that file.
            Assert.Equal("FAM-1", ProjectSupport.Attributes(closed.GetDwgFullPath())["CATALOGNO"]);
            // Every symbol on both pages has a work DB row; the K9 row ends with an empty
            // CatalogNo, for example "pageId|handle|".
            Assert.Equal(new[] { page.Id.Id + "|" + first + "|FAM-1", page.Id.Id + "|" + second + "|FAM-1", page.Id.Id + "|" + other + "|", closed.Id.Id + "|" + far + "|FAM-1" }.OrderBy(r => r),
                Placing.Query(page, "SELECT PageNodeId, Handle, CatalogNo FROM DWG_PageSymbol").OrderBy(r => r));
        }
    }
}
