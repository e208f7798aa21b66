/*
 * Xunit tests, run in the shared "Host" collection, that drive one host CAD session through
 * command-line scripts and check what the pattern commands leave behind. Each test builds a page
 * with wires and circuit symbols and then answers the WinForms dialogs it expects by setting their
 * private designer fields through reflection. It runs PatternBox, PatternPolygon, DeployPattern,
 * SpecHolder or SetSpecHolderHighlight, then inspects three things: the marked groups and XData of
 * the active drawing, the SPEC_HOLDER rows of the SQLite spec DB, and the pattern .dwg saved in
 * the pattern folder. A dialog answer must be registered before the command that shows the dialog
 * runs, and drawing, form and control access goes through HostSession.OnHost. The spec DB and
 * pattern folder persist across tests, so pattern names are made unique per process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Command.PatternBox;
using EVNETO.Common.IJEApp;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>L11-L13, S10: pattern boxes registered, placed and given property sets (spec holders).</summary>
    [Collection("Host")]
    public class PatternTests
    {
        /// <summary>
        /// Static because xunit builds a new instance of the class for every test. Commands are
        /// registered once per process, by whichever test's constructor runs first.
        /// </summary>
        private static bool registered;
        private readonly HostSession session;

        public PatternTests(HostSession session)
        {
            this.session = session;
            // The flag is set only after OnHost returns, so if registration throws, the next
            // test's constructor tries again.
            if (!registered)
            {
                // Registers the commands of the assembly that holds TestPlaceSymbolCommand, so
                // that "TestPlaceSymbol" scripts resolve. The registration runs on the host
                // thread.
                HostSession.OnHost(() => CommandLine.RegisterCommands(typeof(TestPlaceSymbolCommand).Assembly));
                registered = true;
            }
        }

        /// <summary>
        /// A pattern name not used before: the spec DB and the pattern folder are shared by the whole session and outlive
        /// it, so the name carries a tag of this process too.
        /// </summary>
        private static string Unique(string prefix)
        {
            // The result is UniqueName's result with RunTag appended. RunTag is always 7
            // characters: an underscore and 6 hex digits.
            return ProjectSupport.UniqueName(prefix) + RunTag;
        }

        /// <summary>
        /// "N" formats the GUID as 32 hex digits with no hyphens, and Substring keeps the first 6.
        /// The value is fixed for the process, so every name made in one run shares it.
        /// </summary>
        private static readonly string RunTag = "_" + Guid.NewGuid().ToString("N").Substring(0, 6);

        private static T Field<T>(object o, string name)
        {
            // Reads an instance field, public or not, by its exact name. GetField returns null for
            // a name the form does not have, so a renamed designer field surfaces here as a
            // NullReferenceException rather than an assertion failure.
            return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);
        }

        /// <summary>A page with a wire from 0,0 to 100,0 and a circuit symbol (with attributes) on it at 50,0.</summary>
        private PageNode PageWithSymbol(string name)
        {
            // In a script each "\n" answers one prompt, and an empty line (two "\n" in a row) ends
            // the point input. The wire runs from 0,0 to 100,0.
            var page = WireTests.NewPage(session, name);
            session.Run("InsertSegment\n0,0\n100,0\n\n");
            // "*Cancel*" stands for Esc at the next prompt, so only the one symbol at 50,0 is
            // placed. Later tests show the symbol splits the wire into two Lines, 0..45 and
            // 55..100.
            session.Run("TestPlaceSymbol\nCircuit\n50,0\n*Cancel*\n");
            return page;
        }

        /// <summary>Answers the next FormPatternBox with the name (and the frame option).</summary>
        private static void AnswerPatternBox(string name, bool frame = false)
        {
            // The handler fills the dialog and presses OK itself, so the command that shows the
            // dialog continues without user input.
            HostSession.AnswerDialog<FormPatternBox>(f =>
            {
                Field<TextBox>(f, "txtPatternName").Text = name;
                Field<CheckBox>(f, "chkDrawFrame").Checked = frame;
                Field<Button>(f, "btnOK").PerformClick();
            });
        }

        /// <summary>The pattern groups of the active drawing: the group and its members.</summary>
        internal static List<KeyValuePair<Group, List<DBObject>>> PatternGroups()
        {
            // Runs on the host and reads through a transaction that is never committed, which is
            // enough for OpenMode.ForRead. Groups come back in the group dictionary's order, which
            // the DeployPattern test relies on when it takes the last one as the command's group.
            return HostSession.OnHost(() =>
            {
                var result = new List<KeyValuePair<Group, List<DBObject>>>();
                Database db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var dict = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead);
                    foreach (DBDictionaryEntry entry in dict)
                    {
                        var g = (Group)tr.GetObject(entry.Value, OpenMode.ForRead);
                        // Groups without APP_PATTERNBOX XData are skipped, so other groups in the
                        // drawing never disturb the Single() calls made on this result.
                        if (g.GetXDataForApplication(SpecHolderMarkManager.APP_PATTERNBOX) == null)
                            continue;
                        // The member list holds every entity of the group, including the
                        // base-point DBPoint and any frame polylines.
                        result.Add(new KeyValuePair<Group, List<DBObject>>(g, g.GetAllEntityIds().Select(id => tr.GetObject(id, OpenMode.ForRead)).ToList()));
                    }
                }
                return result;
            });
        }

        /// <summary>The DATA of every SPEC_HOLDER row of the spec DB, by ID.</summary>
        internal static Dictionary<long, string> SpecRows()
        {
            var rows = new Dictionary<long, string>();
            // Opens the spec DB file directly rather than through the host, so this sees only what
            // the code under test has already written to disk.
            using (var conn = new System.Data.SQLite.SQLiteConnection("Data Source=" + SystemManager.Instance.SpecDBPath))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT ID, DATA FROM SPEC_HOLDER";
                    using (var r = cmd.ExecuteReader())
                        while (r.Read())
                            rows[Convert.ToInt64(r[0])] = Convert.ToString(r[1]);
                }
            }
            return rows;
        }

        /// <summary>The pattern drawing of that name in the profile's pattern folder.</summary>
        internal static string PatternFile(string name)
        {
            // Resolves to the folder of the assembly holding SystemManager, plus
            // Data/Pattern/<name>.dwg. For example, name "X" gives <dir>/Data/Pattern/X.dwg.
            return Path.Combine(Path.GetDirectoryName(typeof(SystemManager).Assembly.Location), "Data", "Pattern", name + ".dwg");
        }

        /// <summary>The model-space entities of a drawing file.</summary>
        internal static List<Entity> ReadModelSpace(string file)
        {
            return HostSession.OnHost(() =>
            {
                // A new Database that the file is read into, not a document opened through the
                // document manager, so the active document stays as it is.
                var db = new Database(false, true);
                db.ReadDwgFile(file, FileShare.Read, true, "");
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    // The entities are opened inside the transaction and then used by the caller
                    // after it ends, only for read-only property checks.
                    return ms.Cast<ObjectId>().Select(id => (Entity)tr.GetObject(id, OpenMode.ForRead)).ToList();
                }
            });
        }

        private static int XInt(DBObject o, string app)
        {
            // Takes the value after the application-name entry, as ReopenWithGroupValue lays XData
            // out: (RegAppName, app) followed by the value. For example, [(RegAppName,
            // APP_PATTERNBOX), (Integer32, 5)] gives 5. It throws if the object has no XData for
            // that app.
            return Convert.ToInt32(o.GetXDataForApplication(app).AsArray()[1].Value);
        }

        [Fact]
        public void PatternBox_GroupsTheWindow_SavesThePatternDrawing_AndAddsItToTheSpecDb()
        {
            string name = Unique("PatBox");
            PageWithSymbol(name);
            AnswerPatternBox(name);
            // A window from -10,-30 to 110,30 covers both wire pieces and the symbol. The empty
            // line ends the selection, and 10,0 is picked as the base point.
            session.Run("PatternBox\n-10,-30\n110,30\n\n10,0\n");

            // GetPatternBoxId gives -1 for a name the spec DB does not know (see the cancel test),
            // so a non-negative id means the name was registered.
            long id = HostSession.OnHost(() => ExtendApplication.SpecHolderManager.GetPatternBoxId(name));
            Assert.True(id >= 0);
            Assert.Contains(name, SpecRows()[id]);

            // Matching on the id, rather than calling Single() alone, ties the group to this
            // pattern's row.
            var group = PatternGroups().Single(g => XInt(g.Key, SpecHolderMarkManager.APP_PATTERNBOX) == id);
            Assert.False(group.Key.Selectable);
            var symbol = group.Value.OfType<BlockReference>().Single(b => b.GetXDataForApplication("CircuitSymbol") != null);
            // Member number 1: the only attributed block in the window is numbered from 1.
            Assert.Equal(1, XInt(symbol, SpecHolderMarkManager.APP_PATTERNBOX_MEMBER));
            var basePoint = group.Value.OfType<DBPoint>().Single();
            Assert.NotNull(basePoint.GetXDataForApplication(SpecHolderMarkManager.APP_BASEPOINT));
            // The base point is stored in the group as a DBPoint at the picked position, 10,0.
            Assert.True(basePoint.Position.IsEqualTo(new Point3d(10, 0, 0)));

            // The pattern drawing holds the members moved so that the base point lies at the origin.
            var saved = ReadModelSpace(PatternFile(name));
            // Every member is shifted by (-10,0) so that the base point 10,0 lands on the origin.
            // The symbol moves from 50,0 to 40,0.
            Assert.True(saved.OfType<BlockReference>().Single(b => b.GetXDataForApplication("CircuitSymbol") != null).Position.IsEqualTo(new Point3d(40, 0, 0)));
            // Two Lines, the wire pieces 0..45 and 55..100 on either side of the symbol.
            Assert.Equal(2, saved.OfType<Line>().Count());
            Assert.True(saved.OfType<DBPoint>().Single().Position.IsEqualTo(Point3d.Origin));
        }
    
        [Fact]
        public void PatternBox_OnTheFirstOfTwoOpenPages_LeavesThatPageActive()
        {
            string name = Unique("PatActive");
            var project = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName(name), 2);
            Document first = ProjectSupport.OpenPage(project.Pages[0]);
            session.Run("InsertSegment\n0,0\n100,0\n\n");
            session.Run("TestPlaceSymbol\nCircuit\n50,0\n*Cancel*\n");
            AnswerPatternBox(name);
            // The same script as the first test, run while the first of the two pages is active.
            session.Run("PatternBox\n-10,-30\n110,30\n\n10,0\n");

            // The pattern drawing opened and closed by the command gives the activation back to the page worked on.
            Assert.True(File.Exists(PatternFile(name)));
            // Assert.Same checks that it is the very Document object opened at the start, not just
            // a document with the same name.
            Assert.Same(first, HostSession.OnHost(() => CoreApplication.DocumentManager.MdiActiveDocument));
            session.Run("InsertSegment\n0,50\n100,50\n\n");
            // The follow-up InsertSegment lands in page 0's drawing, which shows that the command
            // line went back to that page as well.
            Assert.NotNull(WireTests.Read(project.Pages[0]).Wire(0, 50, 100, 50));
        }

        /// <summary>Registers a pattern of the page's wire and symbol (base point 10,0) under a new name; returns the name.</summary>
        private string RegisterPattern(string prefix)
        {
            string name = Unique(prefix);
            PageWithSymbol(name);
            AnswerPatternBox(name);
            // Base point 10,0 here is what DeployPattern's expected coordinates are worked out
            // from.
            session.Run("PatternBox\n-10,-30\n110,30\n\n10,0\n");
            // Checking the file up front lets the tests built on this helper fail at registration
            // rather than later.
            Assert.True(File.Exists(PatternFile(name)));
            return name;
        }

        /// <summary>Answers the next FormInsertPatternBox by choosing the pattern.</summary>
        private static void AnswerInsertPatternBox(string name)
        {
            HostSession.AnswerDialog<FormInsertPatternBox>(f =>
            {
                // The list is selected by item value, so this only works if the list shows the
                // pattern names as plain strings.
                Field<ListBox>(f, "lstPattern").SelectedItem = name;
                Field<Button>(f, "btnOK").PerformClick();
            });
        }

        [Fact]
        public void DeployPattern_CopiesThePatternInAsOneGroupAtThePickedPoint()
        {
            string name = RegisterPattern("PatDeploy");
            var page = WireTests.NewPage(session, name + "Dst");
            AnswerInsertPatternBox(name);
            // 200,100 is the insertion point, which the pattern's base point is placed on.
            session.Run("DeployPattern\n200,100\n");

            long id = HostSession.OnHost(() => ExtendApplication.SpecHolderManager.GetPatternBoxId(name));
            // The group the command makes; the pattern drawing's own group comes along with the cloned entities, on
            // the same members.
            var groups = PatternGroups();
            // The command's own group is taken to be the last one in dictionary order.
            var group = groups.Last();
            // Each group, whether the command's own or the one cloned from the pattern drawing,
            // must carry the same id, be unselectable and hold exactly the same ObjectIds.
            Assert.All(groups, g =>
            {
                Assert.Equal(id, XInt(g.Key, SpecHolderMarkManager.APP_PATTERNBOX));
                Assert.False(g.Key.Selectable);
                Assert.Equal(group.Value.Select(o => o.ObjectId), g.Value.Select(o => o.ObjectId));
            });
            var symbol = group.Value.OfType<BlockReference>().Single(b => b.GetXDataForApplication("CircuitSymbol") != null);
            // The offset is (200,100) - (10,0) = (190,100), so the symbol at 50,0 lands on
            // 240,100.
            Assert.True(symbol.Position.IsEqualTo(new Point3d(240, 100, 0)));
            Assert.Equal(1, XInt(symbol, SpecHolderMarkManager.APP_PATTERNBOX_MEMBER));
            Assert.True(group.Value.OfType<DBPoint>().Single().Position.IsEqualTo(new Point3d(200, 100, 0)));
            var d = WireTests.Read(page);
            // The wire pieces 0..45 and 55..100 move by the same offset to 190..235 and 245..290
            // at y 100.
            Assert.NotNull(d.Wire(190, 100, 235, 100));
            Assert.NotNull(d.Wire(245, 100, 290, 100));
        }
    
        /// <summary>The open spec-holder editor (host thread).</summary>
        private static FormSpecHolder SpecHolderForm()
        {
            // Single throws if no editor is open or if more than one undisposed editor is open.
            // Disposed forms are filtered out so that an editor closed by an earlier test does not
            // count.
            return System.Windows.Forms.Application.OpenForms.OfType<FormSpecHolder>().Single(f => !f.IsDisposed);
        }

        /// <summary>Opens the spec-holder editor and its pattern drawing (編集) for the pattern.</summary>
        private FormSpecHolder OpenSpecHolder(string name)
        {
            // The editor stays open after the command returns, which is why it can be found among
            // Application.OpenForms.
            session.Run("SpecHolder\n");
            var form = HostSession.OnHost(() =>
            {
                var f = SpecHolderForm();
                // Selecting the pattern and pressing btnEdit happen on the host thread, in this
                // order, because Edit works on the pattern selected in cmbPattern.
                Field<ComboBox>(f, "cmbPattern").SelectedItem = name;
                Field<Button>(f, "btnEdit").PerformClick();
                return f;
            });
            // The empty run gives the host a turn on the command line, so the work started by the
            // Edit click finishes before the form is used.
            session.Run("");
            return form;
        }

        /// <summary>Adds a property set through 追加 and its FormSpecHolderProperty.</summary>
        private static void AddProperty(FormSpecHolder form, string property)
        {
            HostSession.OnHost(() =>
            {
                // The answer is registered inside the same host callback and before the click, so
                // it is already waiting when the click shows FormSpecHolderProperty.
                HostSession.AnswerDialog<FormSpecHolderProperty>(p =>
                {
                    Field<TextBox>(p, "tbPropertyName1").Text = property;
                    Field<Button>(p, "btnOK").PerformClick();
                });
                Field<Button>(form, "btnAddProperty").PerformClick();
            });
        }

        [Fact]
        public void SpecHolder_SavesPropertySetsAndTheirSymbolValues_ToTheSpecDb()
        {
            string name = RegisterPattern("PatSpec");
            var form = OpenSpecHolder(name);
            AddProperty(form, "SetA");

            // MessageBoxAnswers records the text of every message box shown while it is alive, so
            // the exact message sequence can be asserted.
            using (var boxes = new WireNumberTests.MessageBoxAnswers())
            {
                HostSession.OnHost(() =>
                {
                    Assert.Equal(new[] { "SetA" }, Field<ListBox>(form, "lbPropertyName").Items.Cast<string>());
                    var symbols = Field<ListBox>(form, "lbSymbolSegment");
                    Assert.Equal(1, symbols.Items.Count);
                    symbols.SelectedIndex = 0;
                    var grid = Field<DataGridView>(form, "dgvAttribute");
                    // The row is found by its header text, not by index, so the test does not
                    // depend on where the 器具番号 attribute sits among the symbol's attributes.
                    int row = grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.HeaderCell.Value == "器具番号").Index;
                    // The value typed in the cell, then the edit ended (the grid validates the cell with its value).
                    grid.CurrentCell = grid[0, row];
                    grid[0, row].Value = "K1";
                    // Setting Value alone does not go through the grid's edit path. BeginEdit and
                    // EndEdit make the grid validate and commit the cell as if it had been typed.
                    grid.BeginEdit(true);
                    grid.EndEdit();
                    Field<Button>(form, "btnSave").PerformClick();
                });
                Assert.Equal(new[] { "保存しました。" }, boxes.Texts);
                // What the form sent on the command line (the symbol's highlight) runs.
                session.Run("");
                Assert.Equal(new[] { "保存しました。" }, boxes.Texts);
            }

            long id = HostSession.OnHost(() => ExtendApplication.SpecHolderManager.GetPatternBoxId(name));
            // The row's DATA is JSON for a PatternBox: an indexer by property-set name gives a set
            // keyed by member number.
            var box = Newtonsoft.Json.JsonConvert.DeserializeObject<PatternBox>(SpecRows()[id]);
            var set = box["SetA"];
            // Key 1 is the member number of the pattern's one symbol, the same value as its
            // APP_PATTERNBOX_MEMBER XData.
            Assert.Equal(new[] { 1 }, set.Keys);
            Assert.Equal("K1", set[1].AttributeFields.Single(a => a.Prompt == "器具番号").TextString);

            HostSession.OnHost(() => Field<Button>(form, "btnOK").PerformClick());
            // Pressing OK with nothing left unsaved closes the editor without asking.
            Assert.True(HostSession.OnHost(() => form.IsDisposed));
        }
    
        /// <summary>Rewrites the pattern group's XData value (as another or an older drawing carries it), then closes the page saved and opens it again.</summary>
        private static void ReopenWithGroupValue(PageNode page, TypedValue value)
        {
            HostSession.OnHost(() =>
            {
                Database db = ProjectSupport.DocumentOf(page).Database;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var dict = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead);
                    foreach (DBDictionaryEntry entry in dict)
                    {
                        // Groups are opened ForWrite, but only those that carry the pattern mark
                        // are changed.
                        var g = (Group)tr.GetObject(entry.Value, OpenMode.ForWrite);
                        if (g.GetXDataForApplication(SpecHolderMarkManager.APP_PATTERNBOX) != null)
                            g.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, SpecHolderMarkManager.APP_PATTERNBOX), value);
                    }
                    // The change is committed before the page is closed, so that the saved file
                    // holds it and reopening runs the drawing-open handling on it.
                    tr.Commit();
                }
            });
            WireNumberTests.ClosePage(page);
            ProjectSupport.OpenPage(page);
        }

        [Fact]
        public void OpeningADrawing_DropsTheMarksOfPatternGroupsTheSpecDbDoesNotDefine()
        {
            string name = Unique("PatGone");
            var page = PageWithSymbol(name);
            // frame: true makes sure there is a frame polyline whose mark and entity can be
            // dropped on reopening.
            AnswerPatternBox(name, frame: true);
            session.Run("PatternBox\n-10,-30\n110,30\n\n10,0\n");
            // int.MaxValue is taken as an id that no SPEC_HOLDER row holds.
            ReopenWithGroupValue(page, new TypedValue((int)DxfCode.ExtendedDataInteger32, int.MaxValue));

            // The group is still found, and PatternGroups keeps only groups with the
            // APP_PATTERNBOX mark. What goes is the base point, frame and member marks of its
            // entities.
            var group = PatternGroups().Single();
            Assert.DoesNotContain(group.Value, o => o.GetXDataForApplication(SpecHolderMarkManager.APP_BASEPOINT) != null);
            Assert.DoesNotContain(group.Value, o => o.GetXDataForApplication(SpecHolderMarkManager.APP_PATTERNBOX_FRAME) != null);
            Assert.DoesNotContain(group.Value, o => o.GetXDataForApplication(SpecHolderMarkManager.APP_PATTERNBOX_MEMBER) != null);
            var d = WireTests.Read(page);
            Assert.Single(d.Others.OfType<BlockReference>(), b => b.GetXDataForApplication("CircuitSymbol") != null);
            Assert.Equal(2, d.Wires.Count);
            // The base-point DBPoint and the frame Polyline are removed from the drawing, not just
            // unmarked. The symbol and the two wire pieces stay.
            Assert.DoesNotContain(d.Others, e => e is DBPoint || e is Polyline);
        }

        [Fact]
        public void OpeningADrawing_GivesAPatternGroupNamedTheOldWayItsId_AndKeepsItsMarks()
        {
            string name = Unique("PatOld");
            var page = PageWithSymbol(name);
            AnswerPatternBox(name);
            session.Run("PatternBox\n-10,-30\n110,30\n\n10,0\n");
            // A string value that holds the pattern name, as opposed to the Integer32 id the
            // command writes.
            ReopenWithGroupValue(page, new TypedValue((int)DxfCode.ExtendedDataAsciiString, name));

            long id = HostSession.OnHost(() => ExtendApplication.SpecHolderManager.GetPatternBoxId(name));
            var group = PatternGroups().Single();
            var value = group.Key.GetXDataForApplication(SpecHolderMarkManager.APP_PATTERNBOX).AsArray()[1];
            // After reopening, the group value is an Integer32 again and equals the id that the
            // name maps to.
            Assert.Equal((int)DxfCode.ExtendedDataInteger32, value.TypeCode);
            Assert.Equal(id, Convert.ToInt64(value.Value));
            Assert.Single(group.Value, o => o.GetXDataForApplication(SpecHolderMarkManager.APP_BASEPOINT) != null);
            Assert.Single(group.Value, o => o.GetXDataForApplication(SpecHolderMarkManager.APP_PATTERNBOX_MEMBER) != null);
        }
    
        [Fact]
        public void PatternPolygon_GroupsThePolygon_AndRegistersThePattern()
        {
            string name = Unique("PatPoly");
            PageWithSymbol(name);
            AnswerPatternBox(name);
            // The four corners are followed by two empty lines. The first closes the outline and
            // the second ends the selection, and then 10,0 is given as the base point.
            session.Run("PatternPolygon\n-10,-30\n110,-30\n110,30\n-10,30\n\n\n10,0\n");

            long id = HostSession.OnHost(() => ExtendApplication.SpecHolderManager.GetPatternBoxId(name));
            Assert.Contains(name, SpecRows()[id]);
            var group = PatternGroups().Single();
            Assert.Equal(id, XInt(group.Key, SpecHolderMarkManager.APP_PATTERNBOX));
            // Four members: the two wire pieces, the symbol and the base-point DBPoint. No frame
            // is added, because the frame option was left off.
            Assert.Equal(4, group.Value.Count);
            Assert.Equal(1, XInt(group.Value.OfType<BlockReference>().Single(), SpecHolderMarkManager.APP_PATTERNBOX_MEMBER));
            Assert.True(File.Exists(PatternFile(name)));
        }

        [Fact]
        public void PatternPolygon_AnOutlineCancelledPartWayOrOfTwoPoints_SelectsNothing()
        {
            string name = Unique("PatPolyPart");
            var page = PageWithSymbol(name);
            AnswerPatternBox(name);
            // An outline around the left wire given up with Esc, then two points closed with Enter, then the outline
            // around the symbol alone (its wires reach outside).
            session.Run("PatternPolygon\n-10,-30\n40,-30\n*Cancel*\n-10,-30\n40,30\n\n44,-30\n56,-30\n56,30\n44,30\n\n\n50,0\n");

            var group = PatternGroups().Single();
            Assert.Single(group.Value.OfType<BlockReference>());
            // The wires run 0..45 and 55..100, so they reach past x 44..56 and are not selected.
            // Only entities wholly inside an outline are taken.
            Assert.Empty(group.Value.OfType<Line>());
            // With the frame option off, none of the outlines remains on the page as a Polyline.
            Assert.Empty(WireTests.Read(page).Others.OfType<Polyline>());
            Assert.True(File.Exists(PatternFile(name)));
        }

        [Fact]
        public void PatternBox_NumbersOnlyBlocksWithAttributes_AndKeepsTheFrameWhenAsked()
        {
            string name = Unique("PatTwo");
            var page = WireTests.NewPage(session, name);
            session.Run("InsertSegment\n0,0\n100,0\n\n");
            // Two symbols at 30,0 and 70,0 cut the wire into three Lines.
            session.Run("TestPlaceSymbol\nCircuit\n30,0\n*Cancel*\n");
            session.Run("TestPlaceSymbol\nCircuit\n70,0\n*Cancel*\n");
            AnswerPatternBox(name, frame: true);
            // Two windows, the second overlapping the first.
            session.Run("PatternBox\n-10,-30\n66,30\n20,-30\n110,30\n\n0,0\n");

            var group = PatternGroups().Single();
            var symbols = group.Value.OfType<BlockReference>().Where(b => b.GetXDataForApplication("CircuitSymbol") != null).ToList();
            // Only the two attributed blocks are numbered, 1 and 2. The order in which they got
            // those numbers is not checked.
            Assert.Equal(new[] { 1, 2 }, symbols.Select(b => XInt(b, SpecHolderMarkManager.APP_PATTERNBOX_MEMBER)).OrderBy(n => n));
            Assert.Equal(3, group.Value.OfType<Line>().Count());
            Assert.All(group.Value.OfType<Line>(), l => Assert.Null(l.GetXDataForApplication(SpecHolderMarkManager.APP_PATTERNBOX_MEMBER)));
            // An entity that lies in both windows is in the group once: the count of members
            // equals the count of distinct ObjectIds.
            Assert.Equal(group.Value.Count, group.Value.Select(o => o.ObjectId).Distinct().Count());
            // Both frames are kept, in the group and in the drawing.
            Assert.Equal(2, group.Value.OfType<Polyline>().Count(p => p.GetXDataForApplication(SpecHolderMarkManager.APP_PATTERNBOX_FRAME) != null));
            Assert.Equal(2, WireTests.Read(page).Others.OfType<Polyline>().Count());
            // The frames are also saved into the pattern drawing.
            Assert.Equal(2, ReadModelSpace(PatternFile(name)).OfType<Polyline>().Count());
        }

        [Fact]
        public void PatternBox_CancelledAtTheDialogOrByEsc_RegistersNothing_AndRemovesTheFrames()
        {
            string name = Unique("PatCancel");
            var page = PageWithSymbol(name);
            HostSession.AnswerDialog<FormPatternBox>(f =>
            {
                // OK starts out disabled while the name box is empty. The answer then types a name
                // and still presses Cancel.
                Assert.False(Field<Button>(f, "btnOK").Enabled);
                Field<TextBox>(f, "txtPatternName").Text = name;
                Field<Button>(f, "btnCancel").PerformClick();
            });
            // The first run is given up at the dialog, after the window and base point have
            // already been picked.
            session.Run("PatternBox\n-10,-30\n110,30\n\n10,0\n");
            // The second run is given up with Esc during the window, so the selection never
            // completes.
            session.Run("PatternBox\n-10,-30\n110,30\n*Cancel*\n");

            Assert.Empty(PatternGroups());
            var d = WireTests.Read(page);
            Assert.Empty(d.Others.OfType<Polyline>());
            Assert.Empty(d.Others.OfType<DBPoint>());
            // -1 is what GetPatternBoxId gives for an unregistered name.
            Assert.Equal(-1, HostSession.OnHost(() => ExtendApplication.SpecHolderManager.GetPatternBoxId(name)));
            Assert.DoesNotContain(SpecRows().Values, v => v.Contains(name));
            Assert.False(File.Exists(PatternFile(name)));
        }

        [Fact]
        public void PatternBox_ANameRegisteredBefore_KeepsItsIdAndItsOneEntry()
        {
            string name = RegisterPattern("PatAgain");
            long id = HostSession.OnHost(() => ExtendApplication.SpecHolderManager.GetPatternBoxId(name));
            PageWithSymbol(name + "b");
            AnswerPatternBox(name);
            // A window from 40,-30 to 60,30 on the new page takes only the symbol. Base point 50,0
            // is the symbol's own position.
            session.Run("PatternBox\n40,-30\n60,30\n\n50,0\n");

            // The name already in the spec DB keeps its id in the new group.
            Assert.Equal(id, XInt(PatternGroups().Single().Key, SpecHolderMarkManager.APP_PATTERNBOX));
            // Matching the name inside quotes counts only a JSON string equal to the name, so a
            // longer name that merely contains it does not match.
            Assert.Single(SpecRows().Values, v => v.Contains("\"" + name + "\""));
            // The pattern drawing is the new one: the symbol alone, at the origin.
            Assert.True(ReadModelSpace(PatternFile(name)).OfType<BlockReference>().Single(b => b.GetXDataForApplication("CircuitSymbol") != null).Position.IsEqualTo(Point3d.Origin));
        }

        [Fact]
        public void PatternBox_WithoutThePatternFolder_SaysSoAndAsksNothing()
        {
            string dir = Path.GetDirectoryName(PatternFile("x"));
            PageWithSymbol("PatNoDir");
            string output;
            using (var boxes = new WireNumberTests.MessageBoxAnswers())
            {
                // The folder is moved aside only for this one command run. The finally block puts
                // it back even if Run throws, because the other tests need it.
                Directory.Move(dir, dir + ".away");
                try
                {
                    output = session.Run("PatternBox\n-10,-30\n110,30\n\n10,0\n");
                }
                finally
                {
                    Directory.Move(dir + ".away", dir);
                }
                // The command reports the missing folder once. No pattern dialog answer was
                // registered, and none is expected to be needed.
                Assert.Equal(new[] { "システム設定のパターンパスのフォルダが存在しないため処理できません。" }, boxes.Texts);
            }
            // "1点目を指示" is the point prompt. Its absence shows the command stopped before asking
            // for a window.
            Assert.DoesNotContain("1点目を指示", output);
            Assert.Empty(PatternGroups());
        }

        [Fact]
        public void DeployPattern_CancelledAtThePoint_PlacesNothing_AndDropsThePreviewBlock()
        {
            string name = RegisterPattern("PatDeployEsc");
            var page = WireTests.NewPage(session, name + "Dst");
            // Counts block table records that are not erased. The count taken before the run is
            // the baseline for spotting a preview block left behind.
            Func<int> blocks = () => HostSession.OnHost(() =>
            {
                Database db = ProjectSupport.DocumentOf(page).Database;
                using (var tr = db.TransactionManager.StartTransaction())
                    return ((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead)).Cast<ObjectId>().Count(id => !id.IsErased);
            });
            int before = blocks();
            AnswerInsertPatternBox(name);
            // Esc at the insertion-point prompt, after the pattern was chosen in the dialog.
            session.Run("DeployPattern\n*Cancel*\n");

            Assert.Empty(PatternGroups());
            // The block count is unchanged, so any block definition made for the preview is gone
            // again.
            Assert.Equal(before, blocks());
            var d = WireTests.Read(page);
            Assert.Empty(d.Wires);
            Assert.DoesNotContain(d.Others, e => e.GetXDataForApplication("CircuitSymbol") != null);
        }
    
        /// <summary>Answers the next FormSpecHolderProperty: each name in turn is typed in its new-name box and OK pressed; then Cancel if it is still open.</summary>
        private static void AnswerProperty(string box, params string[] names)
        {
            HostSession.AnswerDialog<FormSpecHolderProperty>(p =>
            {
                foreach (string n in names)
                {
                    // A DialogResult of OK means the dialog accepted the previous name and is
                    // closing, so no further name is typed.
                    if (p.DialogResult == DialogResult.OK)
                        return;
                    Field<TextBox>(p, box).Text = n;
                    Field<Button>(p, "btnOK").PerformClick();
                }
                // Every name was refused, so the dialog is still open and has to be closed with
                // Cancel. For example, "SetA" when SetA exists and then "" are both refused, and
                // Cancel follows.
                if (p.DialogResult != DialogResult.OK)
                    Field<Button>(p, "btnCancel").PerformClick();
            });
        }

        private static string[] PropertyNames(FormSpecHolder form)
        {
            return HostSession.OnHost(() => Field<ListBox>(form, "lbPropertyName").Items.Cast<string>().ToArray());
        }

        private static void Click(FormSpecHolder form, string button, string selectProperty = null)
        {
            HostSession.OnHost(() =>
            {
                // A property is selected first when given, because the edit, copy and delete
                // buttons act on the selected property set.
                if (selectProperty != null)
                    Field<ListBox>(form, "lbPropertyName").SelectedItem = selectProperty;
                Field<Button>(form, button).PerformClick();
            });
        }

        [Fact]
        public void SpecHolder_PropertyNamesAreChecked_AndSetsAreRenamedCopiedAndDeleted()
        {
            string name = RegisterPattern("PatNames");
            var form = OpenSpecHolder(name);
            AddProperty(form, "SetA");

            // Every message box in this block is answered Yes, which covers both the delete
            // confirmation and the closing question.
            using (var boxes = new WireNumberTests.MessageBoxAnswers(DialogResult.Yes))
            {
                // A name in use, then no name: both refused, the dialog stays until cancelled.
                AnswerProperty("tbPropertyName1", "SetA", "");
                Click(form, "btnAddProperty");
                Assert.Equal(new[] { "SetAはすでに登録されています。", "プロパティ名が入力されていません。" }, boxes.Texts);
                Assert.Equal(new[] { "SetA" }, PropertyNames(form));
                boxes.Texts.Clear();

                // tbPropertyName2 is the new-name box used for renaming and copying.
                // tbPropertyName1 is used when adding.
                AnswerProperty("tbPropertyName2", "SetB");
                Click(form, "btnEditProperty", "SetA");
                Assert.Equal(new[] { "SetB" }, PropertyNames(form));

                // A copy under the name of the set copied is refused.
                AnswerProperty("tbPropertyName2", "SetB", "SetC");
                Click(form, "btnCopyProperty", "SetB");
                Assert.Equal(new[] { "SetB", "SetC" }, PropertyNames(form));
                Assert.Equal(new[] { "SetBはすでに登録されています。" }, boxes.Texts);
                boxes.Texts.Clear();

                Click(form, "btnDeleteProperty", "SetB");
                Assert.Equal(new[] { "SetBを削除しますか？" }, boxes.Texts);
                Assert.Equal(new[] { "SetC" }, PropertyNames(form));
                // An empty run lets the host run what the delete queued before the editor is
                // closed.
                session.Run("");

                // Closing with the edits unsaved asks, and Yes saves them.
                boxes.Texts.Clear();
                Click(form, "btnOK");
                Assert.Equal(new[] { "編集結果を保存しますか？" }, boxes.Texts);
            }
            Assert.True(HostSession.OnHost(() => form.IsDisposed));

            long id = HostSession.OnHost(() => ExtendApplication.SpecHolderManager.GetPatternBoxId(name));
            var box = Newtonsoft.Json.JsonConvert.DeserializeObject<PatternBox>(SpecRows()[id]);
            Assert.Equal(new[] { "SetC" }, box.Keys);
            // The copied set keeps member 1 of the pattern's symbol.
            Assert.Equal(new[] { 1 }, box["SetC"].Keys);
        }

        [Fact]
        public void SpecHolder_ClosingWithUnsavedEdits_CancelKeepsTheEditorOpen_NoDropsThem()
        {
            string name = RegisterPattern("PatDiscard");
            var form = OpenSpecHolder(name);
            // An added set counts as an unsaved edit, which makes closing ask the question.
            AddProperty(form, "SetX");
            session.Run("");

            using (var boxes = new WireNumberTests.MessageBoxAnswers(DialogResult.Cancel))
            {
                Click(form, "btnOK");
                Assert.Equal(new[] { "編集結果を保存しますか？" }, boxes.Texts);
            }
            // Cancel on the question leaves the editor open with its edits.
            Assert.False(HostSession.OnHost(() => form.IsDisposed));

            using (var boxes = new WireNumberTests.MessageBoxAnswers(DialogResult.No))
            {
                Click(form, "btnOK");
                Assert.Equal(new[] { "編集結果を保存しますか？" }, boxes.Texts);
            }
            Assert.True(HostSession.OnHost(() => form.IsDisposed));
            // The manager's indexer returns null for SetX, so the unsaved set was dropped from
            // memory as well as from the DB.
            Assert.Null(HostSession.OnHost(() => ExtendApplication.SpecHolderManager[name]["SetX"]));
            long id = HostSession.OnHost(() => ExtendApplication.SpecHolderManager.GetPatternBoxId(name));
            // The row's JSON has no property sets at all, because the pattern was registered
            // without any and nothing was saved.
            Assert.Empty(Newtonsoft.Json.JsonConvert.DeserializeObject<PatternBox>(SpecRows()[id]).Keys);
            // The pattern drawing opened for the editor is closed with it.
            Assert.DoesNotContain(HostSession.OnHost(() => CoreApplication.DocumentManager.Cast<Document>().Select(d => d.Name).ToList()),
                n => string.Equals(Path.GetFileName(n), name + ".dwg", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void SetSpecHolderHighlight_RunsWhileTheEditorIsOpen_OtherCommandsAreRefused_AndANonNumberIsReported()
        {
            string name = RegisterPattern("PatLight");
            var form = OpenSpecHolder(name);
            // Counts the Line entities in the active drawing's model space. That drawing is the
            // pattern drawing while the editor has it open.
            Func<int> lines = () => HostSession.OnHost(() =>
            {
                Database db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                using (var tr = db.TransactionManager.StartTransaction())
                    return ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Count(id => tr.GetObject(id, OpenMode.ForRead) is Line);
            });
            int before = lines();

            using (var boxes = new WireNumberTests.MessageBoxAnswers())
            {
                // Two numeric arguments, 1 and 7, run without any message. A non-number gives one
                // error message whose text starts with the expected prefix.
                session.Run("SetSpecHolderHighlight\n1\n");
                session.Run("SetSpecHolderHighlight\n7\n");
                Assert.Empty(boxes.Texts);
                session.Run("SetSpecHolderHighlight\nabc\n");
                Assert.Single(boxes.Texts, t => t.StartsWith("スペックホルダコマンド実行中にエラーが発生しました。"));

                // While the editor is open, InsertSegment is refused before it shows its first
                // prompt.
                string output = session.Run("InsertSegment\n0,50\n100,50\n\n");
                Assert.DoesNotContain("配線の始端を選択", output);
                Assert.Single(boxes.Texts);
                // The refusal adds no message and no Line.
                Assert.Equal(before, lines());
            }
            HostSession.OnHost(() => Field<Button>(form, "btnOK").PerformClick());
            Assert.True(HostSession.OnHost(() => form.IsDisposed));
        }

        /// <summary>The X display the tests' pointer and clicks go to (the one the host's WinForms draws on).</summary>
        private static class X11
        {
            /// <summary>
            /// P/Invoke into Xlib. XOpenDisplay with a null name opens the display named by the
            /// DISPLAY environment variable.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("libX11.so.6")]
            public static extern IntPtr XOpenDisplay(IntPtr name);

            [System.Runtime.InteropServices.DllImport("libX11.so.6")]
            public static extern int XCloseDisplay(IntPtr display);

            [System.Runtime.InteropServices.DllImport("libX11.so.6")]
            public static extern IntPtr XDefaultRootWindow(IntPtr display);

            [System.Runtime.InteropServices.DllImport("libX11.so.6")]
            public static extern bool XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child,
                out int rootX, out int rootY, out int winX, out int winY, out uint mask);

            [System.Runtime.InteropServices.DllImport("libX11.so.6")]
            public static extern int XFlush(IntPtr display);

            /// <summary>
            /// XTest lets the test send a real pointer button event to the X server, so it reaches
            /// whatever window lies under the pointer.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("libXtst.so.6")]
            public static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, ulong delay);

            /// <summary>A left click where the pointer is.</summary>
            public static void Click()
            {
                // Each call opens and closes its own display connection, so no X state is kept
                // between calls.
                IntPtr d = XOpenDisplay(IntPtr.Zero);
                // Button 1 is pressed and then released, with zero delay, making one left click.
                XTestFakeButtonEvent(d, 1, true, 0);
                XTestFakeButtonEvent(d, 1, false, 0);
                // XFlush sends the queued events before the connection is closed.
                XFlush(d);
                XCloseDisplay(d);
            }

            /// <summary>The innermost window under the pointer.</summary>
            public static IntPtr WindowUnderPointer()
            {
                IntPtr d = XOpenDisplay(IntPtr.Zero);
                IntPtr window = XDefaultRootWindow(d), root, child;
                int rx, ry, wx, wy;
                uint mask;
                // Starting from the root, the query is repeated on the child that holds the
                // pointer until there is no child. The last window reached is the innermost one.
                while (XQueryPointer(d, window, out root, out child, out rx, out ry, out wx, out wy, out mask) && child != IntPtr.Zero)
                    window = child;
                XCloseDisplay(d);
                return window;
            }
        }

        /// <summary>Lets the host handle its window messages until the condition holds (or two seconds pass).</summary>
        private static bool PumpUntil(Func<bool> condition)
        {
            // 200 rounds with a 10 ms sleep each make about two seconds, plus the time the pumping
            // takes.
            for (int i = 0; i < 200; i++)
            {
                // DoEvents and the condition both run on the host thread, so the condition may
                // read controls and host state directly.
                if (HostSession.OnHost(() => { System.Windows.Forms.Application.DoEvents(); return condition(); }))
                    return true;
                System.Threading.Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>Gives the property set the value of 器具番号 for the pattern's symbol, in the open editor.</summary>
        private static void SetDeviceNumber(FormSpecHolder form, string property, string value)
        {
            HostSession.OnHost(() =>
            {
                Field<ListBox>(form, "lbPropertyName").SelectedItem = property;
                // Index 0 is the pattern's only symbol.
                Field<ListBox>(form, "lbSymbolSegment").SelectedIndex = 0;
                var grid = Field<DataGridView>(form, "dgvAttribute");
                int row = grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.HeaderCell.Value == "器具番号").Index;
                grid.CurrentCell = grid[0, row];
                grid[0, row].Value = value;
                grid.BeginEdit(true);
                grid.EndEdit();
                Field<Button>(form, "btnSave").PerformClick();
            });
        }

        [Fact]
        public void SpecHolderMark_ClickedOnTheDrawing_ListsThePropertySets_AndTheChosenOneFillsTheGroupsBlocks()
        {
            string name = RegisterPattern("PatClick");
            var form = OpenSpecHolder(name);
            // Both sets are added and filled while message boxes are being recorded and
            // auto-answered.
            using (var boxes = new WireNumberTests.MessageBoxAnswers())
            {
                AddProperty(form, "SetA");
                SetDeviceNumber(form, "SetA", "K1");
                AddProperty(form, "SetB");
                SetDeviceNumber(form, "SetB", "K2");
                // The empty runs let the host run what the save clicks and the closing OK queued.
                session.Run("");
                HostSession.OnHost(() => Field<Button>(form, "btnOK").PerformClick());
                session.Run("");
            }
            long id = HostSession.OnHost(() => ExtendApplication.SpecHolderManager.GetPatternBoxId(name));
            // The tag is looked up through the prompt 器具番号 in SetB's stored values, so the
            // attribute can later be checked by its tag.
            string tag = HostSession.OnHost(() => ExtendApplication.SpecHolderManager[id]["SetB"][1].AttributeFields.Single(a => a.Prompt == "器具番号").Tag);

            // The page's drawing window, shown on the screen as the host shows it in its frame.
            var doc = HostSession.OnHost(() => CoreApplication.DocumentManager.MdiActiveDocument);
            var frame = HostSession.OnHost(() =>
            {
                // Wraps the page's drawing-window handle so it can be put into a WinForms form.
                var window = Control.FromHandle(doc.Window.Handle);
                // A borderless form at screen 50,50 with the window's size. Showing it puts the
                // drawing on the screen, where X pointer events can reach it.
                var f = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = new System.Drawing.Point(50, 50), ClientSize = window.Size, ShowInTaskbar = false };
                f.Controls.Add(window);
                f.Show();
                return f;
            });
            try
            {
                Assert.True(PumpUntil(() => frame.Visible));
                // The pointer on the wire where the group's name is marked (the base point is 10,0 on the wire; the
                // view shows world x,y at its pixel x,y).
                HostSession.OnHost(() => Cursor.Position = Control.FromHandle(doc.Window.Handle).PointToScreen(new System.Drawing.Point(14, 1)));
                // Waits until the manager reports exactly one mark under the pointer, which is the
                // condition for a click to be taken.
                Assert.True(PumpUntil(() => ExtendApplication.SpecHolderMarkManager.GetSpecHolderMarkPositionCount(doc) == 1), "no mark under the pointer");

                X11.Click();
                Assert.True(PumpUntil(() => ExtendApplication.SpecHolderMarkManager.GetSpecHolderMarkClicked(doc)), "the click was not taken");
                // The empty run lets the host carry out what the click started before the
                // drop-down is searched for.
                session.Run("");

                ListView list = null;
                Assert.True(PumpUntil(() =>
                {
                    // The drop-down opens where the mark was clicked, under the pointer.
                    var dropDown = Control.FromChildHandle(X11.WindowUnderPointer()) as ToolStripDropDown;
                    list = dropDown?.Items.OfType<ToolStripControlHost>().Select(h => h.Control).OfType<ListView>().FirstOrDefault();
                    return list != null && list.Visible;
                }), "no drop-down");
                Assert.Equal(new[] { "SetA", "SetB" }, HostSession.OnHost(() => list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray()));

                HostSession.OnHost(() =>
                {
                    var b = list.Items.Cast<ListViewItem>().Single(i => i.Text == "SetB").Bounds;
                    // The pointer is moved to the centre of the SetB item's bounds, in screen
                    // coordinates.
                    Cursor.Position = list.PointToScreen(new System.Drawing.Point(b.X + b.Width / 2, b.Y + b.Height / 2));
                });
                X11.Click();
                // The clicked state clears once a set is chosen and the drop-down closes.
                Assert.True(PumpUntil(() => !ExtendApplication.SpecHolderMarkManager.GetSpecHolderMarkClicked(doc)), "the drop-down stayed open");
            }
            finally
            {
                HostSession.OnHost(() =>
                {
                    // The drawing window goes back out of the frame, its handle kept.
                    frame.Controls.Clear();
                    frame.Dispose();
                });
            }

            var symbol = PatternGroups().Single().Value.OfType<BlockReference>().Single(b => b.GetXDataForApplication("CircuitSymbol") != null);
            var values = HostSession.OnHost(() =>
            {
                using (var tr = doc.Database.TransactionManager.StartTransaction())
                    return symbol.AttributeCollection.Cast<ObjectId>().Select(a => (AttributeReference)tr.GetObject(a, OpenMode.ForRead)).ToDictionary(a => a.Tag, a => a.TextString);
            });
            // Choosing SetB wrote its stored value, K2, into the symbol's attribute.
            Assert.Equal("K2", values[tag]);
        }

        [Fact]
        public void DeployPattern_RunAgainAndCancelledAtTheDialog_EndsQuietly()
        {
            string name = RegisterPattern("PatDeployTwice");
            WireTests.NewPage(session, name + "Dst");
            AnswerInsertPatternBox(name);
            // A first deploy, so that a second run happens after a completed one.
            session.Run("DeployPattern\n200,100\n");
            int groups = PatternGroups().Count;
            // The second run is given up at the dialog.
            HostSession.AnswerDialog<FormInsertPatternBox>(f => Field<Button>(f, "btnCancel").PerformClick());
            string output = session.Run("DeployPattern\n");

            // The second run ends without an error report on the command line and without adding
            // any group.
            Assert.DoesNotContain("Error in command", output);
            Assert.Equal(groups, PatternGroups().Count);
        }
    }
}
