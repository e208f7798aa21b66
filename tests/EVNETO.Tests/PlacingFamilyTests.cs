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

        [Fact(Skip = "Mono WinForms defect: FormEditMultiSymbol's Load binds gridEdit to a new, empty BindingSource and only then sets the BindingSource's DataSource to the record list. Mono's DataGridView does not remap its bound columns on the BindingSource's PropertyDescriptorChanged/Reset that follows (the .NET grid does), so the rows come but every bound cell's value is null; a plain WinForms sample binding in that order inside Form.Load shows the same under Mono.")]
        public void EditSymbolFamilyEditsEverySymbolWithTheSameTagAndLocation()
        {
            var page = Placing.NewPage(session);
            string first = Placing.InsertSymbol(session, "Relay", "20,50", new Dictionary<string, string> { { "TAG", "K8" } });
            string second = Placing.InsertSymbol(session, "Lamp", "60,50", new Dictionary<string, string> { { "TAG", "K8" } });
            string other = Placing.InsertSymbol(session, "Relay", "100,50", new Dictionary<string, string> { { "TAG", "K9" } });

            List<string> listed = null;
            // the open pages are saved first, after the user agrees
            HostSession.AnswerDialog<Form>(box =>
            {
                HostSession.AnswerDialog<FormEditMultiSymbol>(f =>
                {
                    var grid = Placing.Field<DataGridView>(f, "gridEdit");
                    var handle = grid.Columns.Cast<DataGridViewColumn>().First(c => string.Compare(c.DataPropertyName, "Handle", true) == 0);
                    var catalogNo = grid.Columns.Cast<DataGridViewColumn>().First(c => c.DataPropertyName == "CATALOGNO");
                    var rows = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).ToList();
                    listed = rows.Select(r => (string)r.Cells[handle.Index].Value).OrderBy(h => h).ToList();
                    foreach (var r in rows)
                        r.Cells[catalogNo.Index].Value = "FAM-1";
                    Placing.Press(f, "btnOK");
                });
                box.DialogResult = DialogResult.OK;
            });
            session.Run("EditSymbolFamily\n" + first + "\n");

            Assert.Equal(new[] { first, second }.OrderBy(h => h), listed);
            var symbols = Placing.Symbols().ToDictionary(s => s.Handle);
            Assert.Equal("FAM-1", symbols[first].Attributes["CATALOGNO"]);
            Assert.Equal("FAM-1", symbols[second].Attributes["CATALOGNO"]);
            Assert.Equal("", symbols[other].Attributes["CATALOGNO"]);
        }
    }
}
