/*
 * Tests for the wire-numbering commands on project pages, all driven through one shared host. Each
 * test creates a project and draws wire segments on the current page with DrawWire. It then queues
 * answers to the dialogs a command will open with HostSession.AnswerDialog, before the session.Run
 * call that types the command, because the dialogs appear during the run. Results are read back
 * three ways: from the open drawing (WireNumbers, CloneNumbers, SegmentNumber, SenbanText), from a
 * closed page's file (SideNumbers), and from the project's SQLite table DWG_SenbanSymbol
 * (DbNumbers, DbRows). Commands that raise message boxes run inside a MessageBoxAnswers scope.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.GUI;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>W1-W11: wire numbers on project pages with wires.</summary>
    [Collection("Host")]
    public class WireNumberTests
    {
        /// <summary>
        /// Injected by xUnit for the "Host" collection. Tests in one collection run one at a time,
        /// so every test here drives the same host in turn.
        /// </summary>
        private readonly HostSession session;

        public WireNumberTests(HostSession session)
        {
            this.session = session;
        }

        // ---- W1 ----

        [Fact]
        public void InsertSenbanNumbersPickedWiresFromMaxPlusOne()
        {
            // DrawWire draws on the current page, so the tests rely on the new project's page
            // being current right after creation.
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W1_"), 1);
            string w1 = DrawWire(10, 100, 60, 100);
            string w2 = DrawWire(10, 80, 60, 80);
            // Takes the start number the dialog proposes. On a page with no numbers yet it is 1,
            // as the asserts below show.
            HostSession.AnswerDialog<FormSenban>(f => Press(f, "btnOK"));
            // Both points sit at x = 30 on the two wires (y = 100 and y = 80). The first pick gets
            // 1 and the second gets 2.
            session.Run("InsertSenban\n30,100\n30,80\n");
            // Saves so that the work DB holds the page's rows before DbNumbers reads them.
            SaveActive();

            var nos = WireNumbers();
            // Sorted first, because the order of symbols in model space is not what is being
            // checked.
            Assert.Equal(new[] { 1, 2 }, nos.Select(n => n.Number).OrderBy(n => n).ToArray());
            Assert.Equal(1, SegmentNumber(w1));
            Assert.Equal(2, SegmentNumber(w2));
            Assert.Equal(new long[] { 1, 2 }, DbNumbers(p, 0));
        }

        // ---- W2 ----

        [Fact]
        public void EditSenbanChangesTheNumberOfAPickedWire()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W2_"), 1);
            string w1 = DrawWire(10, 100, 60, 100);
            HostSession.AnswerDialog<FormSenban>(f => Press(f, "btnOK"));
            session.Run("InsertSenban\n30,100\n");
            // Keeps the handle so the test can check that EditSenban changes the existing symbol
            // rather than placing a new one.
            string before = WireNumbers().Single().Handle;

            HostSession.AnswerDialog<FormSenban>(f =>
            {
                // The dialog opens showing the picked wire's current number.
                Assert.Equal("1", f.Controls.Find("txtNumber", true).Single().Text);
                f.Controls.Find("txtNumber", true).Single().Text = "7";
                Press(f, "btnOK");
            });
            session.Run("EditSenban\n30,100\n");
            SaveActive();

            var no = WireNumbers().Single();
            Assert.Equal(7, no.Number);
            Assert.Equal(before, no.Handle);
            Assert.Equal(7, SegmentNumber(w1));
            Assert.Equal(new long[] { 7 }, DbNumbers(p, 0));
        }

        // ---- W3 ----

        [Fact]
        public void CopySenbanPlacesACloneOnAnotherSegmentOfTheWire()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W3_"), 1);
            // Starts where w1 ends (60,100), so the two segments form one wire. The single number
            // placed on w1 is therefore expected on w2 as well, as the next assert checks.
            string w1 = DrawWire(10, 100, 60, 100);
            string w2 = DrawWire(60, 100, 60, 40);
            HostSession.AnswerDialog<FormSenban>(f => Press(f, "btnOK"));
            session.Run("InsertSenban\n30,100\n");
            Assert.Equal(1, SegmentNumber(w2));
            string source = WireNumbers().Single().Handle;

            HostSession.AnswerDialog<FormSenban>(f => Press(f, "btnOK"));
            // The source number is chosen by its handle. The point 60,70 lies on w2, midway
            // between its ends at y = 100 and y = 40, which is where the clone goes.
            session.Run("CopySenban\n" + source + "\n60,70\n");

            var clones = CloneNumbers();
            Assert.Single(clones);
            Assert.Equal(source, clones[0].SourceWireNoHandle);
            // The clone records both the number it copies and the segment it was placed on.
            Assert.Equal(w2, clones[0].TargetSegmentHandle);
        }

        // ---- W4 ----

        [Fact]
        public void InsertMultiSenbanNumbersTheWiresAnAuxiliaryLineCrosses()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W4_"), 1);
            // The horizontal wire h is numbered first and takes 1. That is why the multi dialog
            // then proposes 2.
            string h = DrawWire(10, 120, 80, 120);
            string a = DrawWire(20, 100, 20, 40);
            string b = DrawWire(40, 100, 40, 40);
            string c = DrawWire(60, 100, 60, 40);
            HostSession.AnswerDialog<FormSenban>(f => Press(f, "btnOK"));
            session.Run("InsertSenban\n30,120\n");

            HostSession.AnswerDialog<FormMultiSenban>(f =>
            {
                Assert.Equal("2", f.Controls.Find("txtNumber", true).Single().Text);
                Press(f, "btnOK");
            });
            // The auxiliary line at y = 70 runs from x = 10 to x = 70 and crosses a, b and c at x
            // = 20, 40 and 60. They get 2, 3 and 4 in that order along the line. h at y = 120 is
            // not crossed and keeps 1.
            session.Run("InsertMultiSenban\n10,70\n70,70\n");

            Assert.Equal(2, SegmentNumber(a));
            Assert.Equal(3, SegmentNumber(b));
            Assert.Equal(4, SegmentNumber(c));
            Assert.Equal(1, SegmentNumber(h));
            // One symbol for h plus three from the auxiliary line.
            Assert.Equal(4, WireNumbers().Count);
        }

        /// <summary>An auxiliary line drawn upwards numbers the wires it crosses from the bottom up.</summary>
        [Fact]
        public void InsertMultiSenbanNumbersFromTheBottomAlongAnUpwardAuxiliaryLine()
        {
            ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W4up_"), 1);
            string high = DrawWire(10, 80, 70, 80);
            string middle = DrawWire(10, 60, 70, 60);
            string low = DrawWire(10, 40, 70, 40);
            HostSession.AnswerDialog<FormMultiSenban>(f => Press(f, "btnOK"));
            // Drawn from y = 30 up to y = 90, the line meets the wires at y = 40, 60 and 80 in
            // that order. So low gets 1, middle 2 and high 3.
            session.Run("InsertMultiSenban\n30,30\n30,90\n");

            Assert.Equal(new int?[] { 1, 2, 3 }, new[] { SegmentNumber(low), SegmentNumber(middle), SegmentNumber(high) });
        }

        // ---- W5 ----

        [Fact]
        public void SenbanAutoSetNumbersTheSelectedWires()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W5_"), 1);
            string a = DrawWire(20, 100, 20, 40);
            string b = DrawWire(40, 100, 40, 40);
            string c = DrawWire(60, 100, 60, 40);
            HostSession.AnswerDialog<FormSenban>(f => Press(f, "btnOK"));
            // The selection is given as handles. b is not selected and so stays unnumbered, while
            // a gets 1 and c gets 2.
            session.Run("SenbanAutoSet\n" + a + " " + c + "\n");
            SaveActive();

            Assert.Equal(1, SegmentNumber(a));
            Assert.Null(SegmentNumber(b));
            Assert.Equal(2, SegmentNumber(c));
            Assert.Equal(new long[] { 1, 2 }, DbNumbers(p, 0));
        }

        // ---- W6 ----

        [Fact]
        public void EditWireDefinitionSetsTheWireTypeOfTheTargetNumbers()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W6_"), 1);
            string a = DrawWire(20, 100, 20, 40);
            string b = DrawWire(40, 100, 40, 40);
            HostSession.AnswerDialog<FormSenban>(f => Press(f, "btnOK"));
            session.Run("SenbanAutoSet\n" + a + " " + b + "\n");

            HostSession.AnswerDialog<FormWireDefinition>(f =>
            {
                f.Controls.Find("cmbWire", true).Single().Text = "IV1.25";
                Press(f, "btnOK");
            });
            // The input is an empty line followed by b's handle. Only b's number (2) is expected
            // to take the new wire type.
            session.Run("EditWireDefinition\n\n" + b + "\n");
            SaveActive();

            var byNumber = WireNumbers().ToDictionary(n => n.Number);
            // Number 1 was not a target, so its wire definition keeps an empty name.
            Assert.Equal("", byNumber[1].GetWireDef().WireName);
            Assert.Equal("IV1.25", byNumber[2].WireName);
            // The width is expected to come from the chosen wire type "IV1.25", giving "1.25".
            Assert.Equal("1.25", byNumber[2].GetWireDef().Width);
            var rows = DbRows(p, "SELECT Number, WireName, Width FROM DWG_SenbanSymbol WHERE PageNodeId = @id ORDER BY Number", p.Pages[0].Id.Id);
            // rows[1] is number 2, because the query orders by Number.
            Assert.Equal("IV1.25", rows[1][1]);
            Assert.Equal("1.25", rows[1][2]);
        }

        // ---- W7 ----

        [Fact]
        public void DeleteSenbanDeletesThePageNumbersButTheConfirmedOnes()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W7_"), 1);
            string a = DrawWire(20, 100, 20, 40);
            string b = DrawWire(40, 100, 40, 40);
            // a is confirmed and takes the proposed 1. b, placed next, takes 2.
            PlaceNumber(a, confirmed: true);
            PlaceNumber(b);

            HostSession.AnswerDialog<FormDeleteSenban>(f => Press(f, "btnOK"));
            session.Run("DeleteSenban\n");
            SaveActive();

            // Only the confirmed number 1 survives DeleteSenban; b's number 2 is gone from the
            // drawing and from the DB.
            var left = WireNumbers().Single();
            Assert.Equal(1, left.Number);
            Assert.True(left.Kakutei);
            Assert.Equal(1, SegmentNumber(a));
            Assert.Null(SegmentNumber(b));
            Assert.Equal(new long[] { 1 }, DbNumbers(p, 0));
        }

        // ---- W8 ----

        [Fact]
        public void SenbanAllSetNumbersTheSelectedPagesClosedOnesIncluded()
        {
            // Two pages. c goes on the page that is current after creation, which later checks
            // show to be Pages[1].
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W8_"), 2);
            string c = DrawWire(20, 100, 20, 40);
            ProjectSupport.OpenPage(p.Pages[0]);
            string a = DrawWire(20, 100, 20, 40);
            string b = DrawWire(40, 100, 40, 40);
            // Page 0 is closed with a save, so SenbanAllSet must number it without an open
            // document.
            ClosePage(p.Pages[0]);
            ProjectSupport.OpenPage(p.Pages[1]);
            session.Run("");

            HostSession.OnHost(() => ProjectSupport.Select(p.Pages[0].Id, p.Pages[1].Id));
            HostSession.AnswerDialog<FormSenban>(f => Press(f, "btnOK"));
            using (new MessageBoxAnswers())
                session.Run("SenbanAllSet\n");

            // The closed page's wires a and b are numbered 1 and 2 first, then c on the open page
            // continues with 3.
            Assert.Equal(new long[] { 1, 2 }, DbNumbers(p, 0));
            // The closed page is still closed afterwards; its numbers were written to its file, as
            // SideNumbers reads next.
            Assert.Null(ProjectSupport.DocumentOf(p.Pages[0]));
            Assert.Equal(new[] { 1, 2 }, SideNumbers(p.PagePath(0)));
            Assert.Equal(3, SegmentNumber(c));
            SaveActive();
            // The open page's row for 3 shows in the DB only after its drawing is saved.
            Assert.Equal(new long[] { 3 }, DbNumbers(p, 1));
        }

        [Fact]
        public void SenbanSelectPageSetNumbersThePickedPagesKeepingExistingAndConfirmedNumbers()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W8s_"), 2);
            string a = DrawWire(20, 100, 20, 40);
            string b = DrawWire(40, 100, 40, 40);
            string c = DrawWire(60, 100, 60, 40);
            string d = DrawWire(80, 100, 80, 40);
            // b is confirmed at 5 and c is unconfirmed at 9, both on the current page Pages[1]. e
            // on Pages[0] stays unnumbered.
            PlaceNumber(b, confirmed: true, number: "5");
            PlaceNumber(c, number: "9");
            ProjectSupport.OpenPage(p.Pages[0]);
            string e = DrawWire(20, 100, 20, 40);
            ClosePage(p.Pages[0]);
            ProjectSupport.OpenPage(p.Pages[1]);
            session.Run("");

            HostSession.AnswerDialog<FormPageSelect>(f =>
            {
                var list = (CheckedListBox)f.Controls.Find("lstPages", true).Single();
                Assert.Equal(2, list.Items.Count);
                // Only the second list entry is ticked. The empty SideNumbers for page 0 at the
                // end shows that the ticked entry is the page with a to d.
                list.SetItemChecked(1, true);
                Press(f, "btnOK");
            });
            HostSession.AnswerDialog<FormSenban>(f =>
            {
                // The proposed start is 10, one past the highest existing number 9.
                Assert.Equal("10", f.Controls.Find("txtNumber", true).Single().Text);
                Press(f, "btnOK");
            });
            using (new MessageBoxAnswers())
                session.Run("SenbanSelectPageSet\n");

            // The unnumbered a and d take 10 and 11. b (confirmed 5) and c (existing 9) keep their
            // numbers.
            Assert.Equal(10, SegmentNumber(a));
            Assert.Equal(5, SegmentNumber(b));
            Assert.Equal(9, SegmentNumber(c));
            Assert.Equal(11, SegmentNumber(d));
            Assert.Empty(SideNumbers(p.PagePath(0)));
        }

        // ---- W9 ----

        [Fact]
        public void SenbanResetRenumbersThePageInTheNewFormatButConfirmedNumbers()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W9_"), 1);
            string a = DrawWire(20, 100, 20, 40);
            string b = DrawWire(40, 100, 40, 40);
            string c = DrawWire(60, 100, 60, 40);
            // a is 5 and b is 9, both unconfirmed, and c is confirmed at 3. The reset should
            // renumber a and b from the new start and leave c alone.
            PlaceNumber(a, number: "5");
            PlaceNumber(b, number: "9");
            PlaceNumber(c, confirmed: true, number: "3");
            session.Run("");
            HostSession.OnHost(() => ProjectSupport.Select(p.Pages[0].Id));

            HostSession.AnswerDialog<FormSenbanReset>(f =>
            {
                f.Controls.Find("txtPrefix", true).Single().Text = "W";
                // The start "001" sets both the first number and the digit width. The DB row below
                // records Digit 3 for it.
                f.Controls.Find("txtNumber", true).Single().Text = "001";
                f.Controls.Find("txtSuffix", true).Single().Text = "-A";
                Press(f, "btnOK");
            });
            using (new MessageBoxAnswers())
                session.Run("SenbanReset\n");

            Assert.Equal(1, SegmentNumber(a));
            Assert.Equal(2, SegmentNumber(b));
            Assert.Equal(3, SegmentNumber(c));
            var texts = WireNumbers().ToDictionary(n => n.Number, n => SenbanText(n.Handle));
            // The shown text is prefix + zero-padded number + suffix: "W" + "001" + "-A".
            Assert.Equal("W001-A", texts[1]);
            Assert.Equal("W002-A", texts[2]);
            // The confirmed number keeps its plain text, without the new prefix or suffix.
            Assert.Equal("3", texts[3]);
            SaveActive();
            var rows = DbRows(p, "SELECT Number, WireNo, Prefix, Suffix, Digit FROM DWG_SenbanSymbol WHERE PageNodeId = @id ORDER BY Number", p.Pages[0].Id.Id);
            // rows[0] is number 1, and integer columns come back as long, hence 1L and 3L.
            Assert.Equal(new object[] { 1L, "W001-A", "W", "-A", 3L }, rows[0]);
        }

        // ---- W10 ----

        [Fact]
        public void DeleteAllSenbanDeletesTheNumbersOfTheSelectedPagesConfirmedToo()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W10_"), 2);
            string a = DrawWire(20, 100, 20, 40);
            string b = DrawWire(40, 100, 40, 40);
            // a (confirmed, 1) and b (2) go on the current page Pages[1], which is saved. c then
            // goes on Pages[0] and takes 3, continuing the project's count.
            PlaceNumber(a, confirmed: true);
            PlaceNumber(b);
            SaveActive();
            ProjectSupport.OpenPage(p.Pages[0]);
            string c = DrawWire(20, 100, 20, 40);
            PlaceNumber(c);
            ClosePage(p.Pages[0]);
            ProjectSupport.OpenPage(p.Pages[1]);
            session.Run("");
            Assert.Equal(new long[] { 3 }, DbNumbers(p, 0));

            HostSession.OnHost(() => ProjectSupport.Select(p.Pages[0].Id, p.Pages[1].Id));
            // Ticking chkDeleteKakutei makes the confirmed number of a go as well.
            HostSession.AnswerDialog<FormDeleteSenban>(f =>
            {
                ((CheckBox)f.Controls.Find("chkDeleteKakutei", true).Single()).Checked = true;
                Press(f, "btnOK");
            });
            using (new MessageBoxAnswers())
                session.Run("DeleteAllSenban\n");

            Assert.Empty(WireNumbers());
            Assert.Null(SegmentNumber(a));
            Assert.Empty(SideNumbers(p.PagePath(0)));
            // The DB rows of the closed page are removed along with the numbers in its file.
            Assert.Empty(DbNumbers(p, 0));
        }

        // ---- W11 ----

        [Fact]
        public void EditMultiSenbanWritesTheGridBackToOpenAndClosedPages()
        {
            // Page 1 holds a's number (1) and is saved. Page 0 holds c's number (2) and is then
            // closed, so the grid mixes an open and a closed page.
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W11_"), 2);
            string a = DrawWire(20, 100, 20, 40);
            PlaceNumber(a);
            SaveActive();
            ProjectSupport.OpenPage(p.Pages[0]);
            string c = DrawWire(20, 100, 20, 40);
            PlaceNumber(c);
            ClosePage(p.Pages[0]);
            ProjectSupport.OpenPage(p.Pages[1]);
            session.Run("");

            HostSession.OnHost(() => ProjectSupport.Select(p.Pages[0].Id, p.Pages[1].Id));
            HostSession.AnswerDialog<FormEditMultiSenban>(f =>
            {
                var grid = (DataGridView)f.Controls.Find("gridEdit", true).Single();
                // One row per number across both selected pages.
                Assert.Equal(2, grid.Rows.Count);
                foreach (DataGridViewRow row in grid.Rows)
                {
                    // Rows are told apart by page node id. The closed page's row gets 30 with
                    // prefix C, the open page's row gets 20 with prefix O.
                    bool onClosed = row.Cells["ClmPageNodeId"].Value.ToString() == p.Pages[0].Id.Id.ToString();
                    EditCell(grid, row.Index, "ClmDisplayNumber", onClosed ? "30" : "20");
                    EditCell(grid, row.Index, "ClmPrefix", onClosed ? "C" : "O");
                    // The display name is recomputed from prefix + number as soon as a cell edit
                    // ends.
                    Assert.Equal(onClosed ? "C30" : "O20", row.Cells["ClmDisplayName"].Value);
                }
                ((DataGridViewCheckBoxCell)grid.Rows[0].Cells["ClmKakutei"]).Value = true;
                grid.CurrentCell = grid.Rows[1].Cells["ClmPrefix"];
                Press(f, "btnOK");
            });
            using (new MessageBoxAnswers())
                session.Run("EditMultiSenban\n");

            // The open page is updated in the drawing directly, prefix included.
            var open = WireNumbers().Single();
            Assert.Equal(20, open.Number);
            Assert.Equal("O", open.Prefix);
            Assert.Equal("O20", SenbanText(open.Handle));
            // The closed page's file carries the new number without the page being opened.
            Assert.Equal(new[] { 30 }, SideNumbers(p.PagePath(0)));
            var rows = DbRows(p, "SELECT Number, WireNo, Kakutei FROM DWG_SenbanSymbol WHERE PageNodeId = @id", p.Pages[0].Id.Id);
            Assert.Equal(30L, rows.Single()[0]);
            Assert.Equal("C30", rows.Single()[1]);
            // The open page's DB row shows 20 here without a save.
            Assert.Equal(new long[] { 20 }, DbNumbers(p, 1));
        }

        [Fact]
        public void EditMultiSenbanOkWithoutEditsReturnsNoChangedRows()
        {
            // Two numbered wires are saved. The dialog is then confirmed with OK and no edits.
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W11_"), 1);
            PlaceNumber(DrawWire(20, 100, 20, 40));
            PlaceNumber(DrawWire(40, 100, 40, 40));
            SaveActive();

            // Starts non-null, so a null afterwards proves the form itself set ChangedDataTable to
            // null. It is read after OK inside the answer callback.
            DataTable changed = new DataTable();
            HostSession.OnHost(() => ProjectSupport.Select(p.Pages[0].Id));
            HostSession.AnswerDialog<FormEditMultiSenban>(f =>
            {
                Press(f, "btnOK");
                changed = f.ChangedDataTable;
            });
            using (new MessageBoxAnswers())
                session.Run("EditMultiSenban\n");

            Assert.Null(changed);
        }

        [Fact]
        public void EditMultiSenbanBaseChangeOnASortedGridStaysInItsRow()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W11_"), 1);
            // Numbers 1 and 2. Rows 0 and 1 of the unsorted grid are taken to be numbers 1 and 2
            // in that order.
            PlaceNumber(DrawWire(20, 100, 20, 40), number: "1");
            PlaceNumber(DrawWire(40, 100, 40, 40), number: "2");
            SaveActive();

            var bases = new List<object>();
            HostSession.OnHost(() => ProjectSupport.Select(p.Pages[0].Id));
            HostSession.AnswerDialog<FormEditMultiSenban>(f =>
            {
                var grid = (DataGridView)f.Controls.Find("gridEdit", true).Single();
                EditCell(grid, 0, "ClmCountUpType", "8進数");
                // After a descending sort, row 0 is number 2. The next edit therefore targets a
                // different symbol than the first did.
                grid.Sort(grid.Columns["ClmNumber"], System.ComponentModel.ListSortDirection.Descending);
                EditCell(grid, 0, "ClmCountUpType", "Alphabet");
                bases.AddRange(grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["ClmCountUpType"].Value));
                // Cancel, so nothing is written back. Only the grid's own row state is checked.
                Press(f, "btnCancel");
            });
            using (new MessageBoxAnswers())
                session.Run("EditMultiSenban\n");

            // In display order (2, then 1) the bases read Alphabet, then 8進数. Each change stayed
            // with the row it was made in, and the sort did not move values between rows.
            Assert.Equal(new object[] { "Alphabet", "8進数" }, bases);
        }

        // ---- helpers ----

        /// <summary>Types a value into a grid cell as the user does: the cell is made current, its editing box typed in, then left.</summary>
        internal static void EditCell(DataGridView grid, int row, string column, object value)
        {
            // EditingControl exists only while the cell is in edit mode, so this relies on the
            // grid entering edit as the cell becomes current.
            grid.CurrentCell = grid.Rows[row].Cells[column];
            grid.EditingControl.Text = value.ToString();
            // Moving to the ClmWire cell of the same row ends the edit and commits the typed text.
            // That lets the form's cell-change handling run, for example recomputing
            // ClmDisplayName.
            grid.CurrentCell = grid.Rows[row].Cells["ClmWire"];
        }

        /// <summary>The text a wire number shows (its SENBAN attribute) in the active drawing.</summary>
        internal static string SenbanText(string handle)
        {
            return HostSession.OnHost(() =>
            {
                var db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                using (var tran = db.TransactionManager.StartTransaction())
                {
                    // The handle string is parsed as hexadecimal, so "2A3" becomes 675, which is
                    // then resolved to the object id.
                    var id = db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0);
                    var br = (BlockReference)tran.GetObject(id, OpenMode.ForRead);
                    foreach (ObjectId aid in br.AttributeCollection)
                    {
                        var att = (AttributeReference)tran.GetObject(aid, OpenMode.ForRead);
                        if (att.Tag == "SENBAN")
                            return att.TextString;
                    }
                    // Returns null when the block has no attribute tagged SENBAN.
                    return null;
                }
            });
        }

        /// <summary>Answers (OK) every message box shown while it lives, keeping their texts.</summary>
        internal sealed class MessageBoxAnswers : IDisposable
        {
            /// <summary>
            /// Kept so that Dispose can detach the same delegate it attached.
            /// </summary>
            private readonly EventHandler handler;
            public readonly List<string> Texts = new List<string>();

            public MessageBoxAnswers(DialogResult answer = DialogResult.OK)
            {
                handler = (s, e) =>
                {
                    // Looks for a visible modal form whose type name is MessageBoxForm. The Tag
                    // check skips a box already answered that is still open on a later idle pass,
                    // so its text is not recorded twice.
                    var box = System.Windows.Forms.Application.OpenForms.Cast<Form>()
                        .FirstOrDefault(f => f.Visible && f.Modal && f.GetType().Name == "MessageBoxForm" && !ReferenceEquals(f.Tag, this));
                    if (box == null)
                        return;
                    box.Tag = this;
                    // Reads the box text from the private field msgbox_text by reflection, because
                    // the form exposes no public property for it.
                    Texts.Add((string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box));
                    // Setting DialogResult on a modal form closes it with that result.
                    box.DialogResult = answer;
                };
                // Application.Idle is raised per thread, so the handler is attached on the host's
                // UI thread. That is where the boxes' message loop runs.
                HostSession.OnHost(() => System.Windows.Forms.Application.Idle += handler);
            }

            public void Dispose()
            {
                HostSession.OnHost(() => System.Windows.Forms.Application.Idle -= handler);
            }
        }

        /// <summary>Closes a page's drawing, saving it (the work DB follows).</summary>
        internal static void ClosePage(PageNode page)
        {
            HostSession.OnHost(() =>
            {
                var doc = ProjectSupport.DocumentOf(page);
                // Saved under its own file name, so the page file on disk holds the changes once
                // the document is gone.
                doc.CloseAndSave(doc.Database.Filename);
            });
        }

        /// <summary>The wire numbers of a closed drawing, read from its file in order.</summary>
        internal static int[] SideNumbers(string path)
        {
            return HostSession.OnHost(() =>
            {
                // The file is read into a database built outside any open document. This lets a
                // closed page be inspected without opening it in the host.
                using (var db = new Database(false, true))
                {
                    db.ReadDwgFile(path, FileOpenMode.OpenForReadAndAllShare, true, null);
                    // Passes the side database, so WireNumbers reads it here on the host thread
                    // instead of marshalling again.
                    return WireNumbers(db).Select(n => n.Number).OrderBy(n => n).ToArray();
                }
            });
        }

        /// <summary>Places one number on a wire of the active page through InsertSenban (confirmed when asked).</summary>
        internal void PlaceNumber(string wireHandle, bool confirmed = false, string number = null)
        {
            HostSession.AnswerDialog<FormSenban>(f =>
            {
                ((CheckBox)f.Controls.Find("chkKakutei", true).Single()).Checked = confirmed;
                // With no number given, the dialog's proposed number is kept.
                if (number != null)
                    f.Controls.Find("txtNumber", true).Single().Text = number;
                Press(f, "btnOK");
            });
            // The wire is picked by its handle instead of by a point.
            session.Run("InsertSenban\n" + wireHandle + "\n");
        }

        /// <summary>Clicks the named button of a dialog.</summary>
        internal static void Press(Form f, string button)
        {
            ((Button)f.Controls.Find(button, true).Single()).PerformClick();
        }

        /// <summary>Draws a wire on the active page as the plug-in's own wire object (a segment).</summary>
        internal static string DrawWire(double x1, double y1, double x2, double y2)
        {
            return HostSession.OnHost(() =>
            {
                string handle = null;
                var page = SystemManager.Instance.ProjectTreeManager.CurrentPage();
                // The segment is created in world coordinates (identity matrix) and saved through
                // the page transaction. Its handle is captured in a local because the callback
                // returns only a success flag.
                PageTransactionManager.GetForCurrentPage(page, false).ExecuteThrowOnError((tran, db, pageId) =>
                {
                    var seg = Segment.CreateSegment(tran, db, Matrix3d.Identity, new Point3d(x1, y1, 0), new Point3d(x2, y2, 0), pageId);
                    seg.AppSave(tran, db);
                    handle = seg.Handle;
                    return true;
                });
                return handle;
            });
        }

        /// <summary>Saves the active page drawing, as the user's save does (the work DB follows).</summary>
        internal static void SaveActive()
        {
            HostSession.OnHost(() =>
            {
                var db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                // Saved under its own file name in the current DWG version.
                db.SaveAs(db.Filename, DwgVersion.Current);
            });
        }

        /// <summary>The wire numbers in the active page drawing.</summary>
        internal static List<WireNoSymbol> WireNumbers(Database database = null)
        {
            Func<List<WireNoSymbol>> read = () =>
            {
                var list = new List<WireNoSymbol>();
                // With no database given, the active document's database is used.
                var db = database ?? CoreApplication.DocumentManager.MdiActiveDocument.Database;
                using (var tran = db.TransactionManager.StartTransaction())
                {
                    var bt = (BlockTable)tran.GetObject(db.BlockTableId, OpenMode.ForRead);
                    var ms = (BlockTableRecord)tran.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                    foreach (ObjectId id in ms)
                    {
                        if (tran.GetObject(id, OpenMode.ForRead) is BlockReference)
                        {
                            var sym = new WireNoSymbol(id);
                            // Every block reference is tried as a wire number. Blocks for which
                            // AppLoad returns false are not wire numbers and are skipped.
                            if (sym.AppLoad(tran, db))
                                list.Add(sym);
                        }
                    }
                    tran.Commit();
                }
                return list;
            };
            // A caller passing a database is already on the host thread (see SideNumbers). Only
            // the active-document case is marshalled onto the host.
            return database != null ? read() : HostSession.OnHost(read);
        }

        /// <summary>The copies of wire numbers in the active page drawing.</summary>
        internal static List<WireNoCloneSymbol> CloneNumbers()
        {
            return HostSession.OnHost(() =>
            {
                var list = new List<WireNoCloneSymbol>();
                var db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                using (var tran = db.TransactionManager.StartTransaction())
                {
                    var bt = (BlockTable)tran.GetObject(db.BlockTableId, OpenMode.ForRead);
                    var ms = (BlockTableRecord)tran.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                    // GetSymbol classifies each block reference, and only the copies
                    // (WireNoCloneSymbol) are kept.
                    foreach (ObjectId id in ms)
                        if (tran.GetObject(id, OpenMode.ForRead) is BlockReference && WireNoBaseSymbol.GetSymbol(tran, db, id) is WireNoCloneSymbol c)
                            list.Add(c);
                    tran.Commit();
                }
                return list;
            });
        }

        /// <summary>The number of the wire number symbol the segment refers to (null if none).</summary>
        internal static int? SegmentNumber(string segmentHandle)
        {
            return HostSession.OnHost(() =>
            {
                int? number = null;
                var page = SystemManager.Instance.ProjectTreeManager.CurrentPage();
                PageTransactionManager.GetForCurrentPage(page, false).ReadThrowOnError((tran, db, pageId) =>
                {
                    // The segment is looked up by its handle on the current page before its wire
                    // number symbol is read.
                    var seg = new Segment(segmentHandle, pageId);
                    seg.AppLoad(tran, db);
                    var no = seg.GetWireNoSymbol(tran, db);
                    // Stays null when the segment has no wire number symbol, which the tests use
                    // for unnumbered wires.
                    number = no?.Number;
                    return true;
                });
                return number;
            });
        }

        /// <summary>The numbers in DWG_SenbanSymbol for a page, in order.</summary>
        internal static long[] DbNumbers(TestProject p, int page)
        {
            // The query is ordered by Number, so the array comes back sorted.
            return DbRows(p, "SELECT Number FROM DWG_SenbanSymbol WHERE PageNodeId = @id ORDER BY Number", p.Pages[page].Id.Id)
                .Select(r => Convert.ToInt64(r[0])).ToArray();
        }

        internal static List<object[]> DbRows(TestProject p, string sql, long pageNodeId)
        {
            var rows = new List<object[]>();
            using (var conn = new SQLiteConnection("Data Source=" + p.DbPath))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", pageNodeId);
                    using (var r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            var v = new object[r.FieldCount];
                            r.GetValues(v);
                            rows.Add(v);
                        }
                }
            }
            return rows;
        }

        /// <summary>
        /// Checks a numbering run that starts at a number one wire already has (5), with a second
        /// wire still unnumbered.
        /// </summary>
        [Fact]
        public void SenbanAllSetStartingAtAKeptNumberGivesAnUnnumberedWireItsOwnSymbol()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("W12_"), 1);
            string a = DrawWire(20, 100, 20, 40);
            string b = DrawWire(40, 100, 40, 40);
            PlaceNumber(a, number: "5");
            session.Run("");
            HostSession.OnHost(() => ProjectSupport.Select(p.Pages[0].Id));
            HostSession.AnswerDialog<FormSenban>(f =>
            {
                f.Controls.Find("txtNumber", true).Single().Text = "5";
                Press(f, "btnOK");
            });
            using (new MessageBoxAnswers())
                session.Run("SenbanAllSet\n");

            Assert.Equal(5, SegmentNumber(a));
            // b reports 5 as well. The count of two symbols below shows that b got a symbol of its
            // own instead of sharing a's.
            Assert.Equal(5, SegmentNumber(b));
            Assert.Equal(2, WireNumbers().Count);
        }
    }
}
