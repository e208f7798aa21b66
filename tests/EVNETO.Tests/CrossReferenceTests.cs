/*
 * Tests the CrossReference command on a two-page project. Symbols are placed with PlaceSymbol,
 * given tags through SetAttributes, and every page is saved before the command runs with the
 * coil's handle as its pick. The FormXRef answer is queued with AnswerDialog before the command
 * starts. That answer copies the grid's rows, then double-clicks the contact's row through
 * reflection. The test then checks the copied rows and which page's document is active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.GUI;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Xunit;
using static EVNETO.Tests.LocationTests;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>D23, D24: the cross-reference dialog and the contact table of a parent symbol.</summary>
    [Collection("Host")]
    public class CrossReferenceTests
    {
        private readonly HostSession session;

        public CrossReferenceTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>Gives a placed symbol attribute values (as its attribute dialog would).</summary>
        internal static void SetAttributes(TestProject project, string handle, Dictionary<string, string> values, int page = 0)
        {
            // The lambda returns 0 only because OnPage takes a function with a result;
            // SetAttributes discards that value.
            OnPage(project, (tr, db) =>
            {
                // Handles travel as the hexadecimal text that Handle.ToString gives, so they are
                // parsed base 16 back into a Handle to find the ObjectId.
                var block = (BlockReference)tr.GetObject(db.GetObjectId(false, new Handle(Convert.ToInt64(handle, 16)), 0), OpenMode.ForRead);
                foreach (ObjectId id in block.AttributeCollection)
                {
                    var a = (AttributeReference)tr.GetObject(id, OpenMode.ForWrite);
                    // Only attributes whose tag is a key of values are rewritten. Keys with no
                    // matching attribute are ignored, and other attributes keep their text.
                    if (values.ContainsKey(a.Tag))
                        a.TextString = values[a.Tag];
                }
                return 0;
            }, page);
        }

        private static Document Active()
        {
            return HostSession.OnHost(() => CoreApplication.DocumentManager.MdiActiveDocument);
        }

        /// <summary>
        /// The coil K1 on page 1 and its contact on page 2: picking the coil lists both (parent, child) in the dialog;
        /// double-clicking the contact's row closes the dialog and makes the contact's page the active drawing.
        /// </summary>
        [Fact]
        public void CrossReferenceListsTheSymbolsOfTheTagAndJumpsToTheChosenOne()
        {
            // Coil on page index 0, both contacts on page index 1. The K2 contact carries another
            // tag, so the two-row assertion shows that the dialog lists only the picked tag.
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("XRef"), 2);
            string coil = PlaceSymbol(project, "Coil", 30, 20, 0);
            SetAttributes(project, coil, new Dictionary<string, string> { { "TAG", "K1" } }, 0);
            string contact = PlaceSymbol(project, "ContactNO", 60, 40, 1);
            SetAttributes(project, contact, new Dictionary<string, string> { { "TAG", "K1" } }, 1);
            string other = PlaceSymbol(project, "ContactNC", 60, 80, 1);
            SetAttributes(project, other, new Dictionary<string, string> { { "TAG", "K2" } }, 1);
            session.Run("BatchSaveAll\n");
            OnPage(project, (tr, db) => 0, 0);

            var rows = new List<string>();
            HostSession.AnswerDialog<FormXRef>(f =>
            {
                var grid = f.Controls.Find("gridXref", true).OfType<DataGridView>().Single();
                foreach (DataGridViewRow r in grid.Rows)
                    rows.Add(string.Join(",", r.Cells.Cast<DataGridViewCell>().Take(4).Select(c => Convert.ToString(c.Value))));
                // Each row's Tag holds the page id and handle, so the contact's row is found by
                // its handle rather than by its position.
                int target = grid.Rows.Cast<DataGridViewRow>().Single(r => ((Tuple<long, string>)r.Tag).Item2 == contact).Index;
                // OnCellDoubleClick is protected, so it is invoked through reflection to raise the
                // grid's double-click event on column 0 of that row.
                var raise = typeof(DataGridView).GetMethod("OnCellDoubleClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                raise.Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, target) });
            });
            string output = null;
            var msgs = HostSession.OnHost(() => ProjectSupport.CollectingMessages(() =>
            {
                // The output length before the command is remembered, so the slice taken
                // afterwards holds only this command's echo. That slice serves as the failure
                // message of the last assertion.
                int start = session.Output.GetStringBuilder().Length;
                CommandLine.Input = new StringReader("CrossReference\n" + coil + "\n");
                CommandLine.Run();
                output = session.Output.ToString().Substring(start);
            }));
            Assert.Empty(msgs);

            Assert.Equal(2, rows.Count);
            Assert.Contains(rows, r => r.StartsWith("1,") && r.Contains(",親,"));
            Assert.Contains(rows, r => r.StartsWith("2,") && r.Contains(",子,"));
            Assert.True(Active() == ProjectSupport.DocumentOf(project.Pages[1]), output);
        }
    }
}
