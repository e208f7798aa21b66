/*
 * Tests of the catalog editor that EditCatalog opens. Most tests use the same steps: SavedSettings
 * wraps the run, SystemManager.Instance.CatalogDBPath is pointed at a copy of the catalog DB, a
 * FormCatalog answer drives its buttons and grids, and the command is run. MessageBoxes is then
 * disposed before its Texts are compared, and Column reads the copy back. Where the forms give no
 * public way in, the helpers reach non-public members by reflection: OnKeyDown for key presses,
 * FormCatalog's _subMenu for the group menu, and FileDialog's own controls for file names.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVNETO.Catalog;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using Xunit;
using WinFormsApplication = System.Windows.Forms.Application;

namespace EVNETO.Tests
{
    /// <summary>C6: the parts catalog (items, options, assemblies, groups, search, Excel). Each test works on a copy of the catalog DB.</summary>
    [Collection("Host")]
    public class CatalogTests
    {
        private readonly HostSession session;

        public CatalogTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// A new connection is opened per call. Each row becomes its values joined by "|", and
        /// Convert.ToString turns DBNull into "", so the row (3, TB-10, 12) reads "3|TB-10|12".
        /// </summary>
        private static string[] Column(string database, string sql)
        {
            using (var db = new DBConnection(database, false))
                return db.Execute(sql).Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray.Select(Convert.ToString))).ToArray();
        }

        private static DataGridViewRow RowOf(DataGridView grid, string catalogNo)
        {
            // The placeholder new row is skipped. Single throws when the number is missing or
            // appears twice.
            return grid.Rows.Cast<DataGridViewRow>().Single(r => !r.IsNewRow && (string)r.Cells["CATALOGNO"].Value == catalogNo);
        }

        private static void Select(DataGridView grid, string catalogNo)
        {
            // Clearing first leaves this row as the only selected one and also the current one, so
            // a button that reads either sees the same row.
            grid.ClearSelection();
            var row = RowOf(grid, catalogNo);
            grid.CurrentCell = row.Cells["CATALOGNO"];
            row.Selected = true;
        }

        /// <summary>Answers the next InputBox with the text, pressing OK.</summary>
        private static void AnswerInput(string text)
        {
            // Like every dialog answer, this must be registered before the click that shows the
            // InputBox.
            HostSession.AnswerDialog<InputBox>(box =>
            {
                box.InputText = text;
                Ui.Click(box, "btnOK");
            });
        }

        [Fact]
        public void EditCatalogSavesItemsAndAssembliesAndFindsACatalogNumber()
        {
            using (var saved = new SavedSettings())
            using (var boxes = new MessageBoxes())
            {
                string catalog = SystemManager.Instance.CatalogDBPath = saved.Copy(saved.CatalogDBPath);
                string found = null;
                HostSession.AnswerDialog<FormCatalog>(f =>
                {
                    var main = Ui.Find<DataGridView>(f, "gridMain");
                    var options = Ui.Find<DataGridView>(f, "gridOption");

                    // items: a new timer and a wider terminal block
                    Ui.Click(f, "buttonEdit");
                    // The new row goes in through the grid's BindingSource rather than through its
                    // cells. EndEdit commits it, and buttonUpdate then writes it; the DB gives it
                    // SEQNUMBER 4.
                    var added = (DataRowView)((BindingSource)main.DataSource).AddNew();
                    added["Category"] = "タイマー";
                    added["MAKER"] = "MAKER-C";
                    added["CATALOGNO"] = "TM-1";
                    added["FAMILY"] = "TR";
                    added.EndEdit();
                    // Only W = 12 shows in the later query, whose CASE turns every other width
                    // into "".
                    RowOf(main, "TB-10").Cells["W"].Value = 12.0;
                    Ui.Click(f, "buttonUpdate");

                    // an assembly of the contactor and its auxiliary contact
                    AnswerInput("SET-MC");
                    Ui.Click(f, "buttonAddAssembly");
                    Select(main, "MC-10");
                    Ui.Click(f, "buttonAddMainItem");
                    Select(options, "AUX-11");
                    Ui.Click(f, "buttonAddOption");
                    Ui.Click(f, "buttonSave");

                    // Ctrl+F opens the search; it moves to the row with the number
                    InvokeKeyDown(main, Keys.Control | Keys.F);
                    var search = WinFormsApplication.OpenForms.OfType<FormSearch>().Single();
                    Ui.Find<TextBox>(search, "txtQuery").Text = "tm-";
                    Ui.Click(search, "btnSearch");
                    // The result is kept in a local because the assertion runs after the command
                    // returns.
                    found = (string)main.CurrentRow.Cells["CATALOGNO"].Value;
                    Ui.Click(search, "btnClose");

                    Ui.Click(f, "buttonClose");
                });
                session.Run("EditCatalog\n");
                // The boxes are disposed before their Texts are read; the successful edits expect
                // none at all.
                boxes.Dispose();

                Assert.Empty(boxes.Texts);
                Assert.Equal("TM-1", found);
                Assert.Equal(new[] { "1|RY-2C|", "2|MC-10|", "3|TB-10|12", "4|TM-1|" },
                    Column(catalog, "SELECT SEQNUMBER, CATALOGNO, CASE WHEN W = 12 THEN W ELSE '' END FROM JIS ORDER BY SEQNUMBER"));
                // The RY-2C rows are already in the catalog copy; the SET-MC rows come from the
                // assembly built above.
                Assert.Equal(new[] { "RY-2C|1|False|1", "RY-2C|1|True|1", "SET-MC|1|True|1", "SET-MC|2|False|1" },
                    Column(catalog, "SELECT Name, ItemNumber, IsOption, Count FROM JIS_Assembly ORDER BY Name, ItemNumber"));
            }
        }

        [Fact]
        public void EditCatalogRefusesAnItemWithoutAMaker()
        {
            using (var saved = new SavedSettings())
            using (var boxes = new MessageBoxes())
            {
                string catalog = SystemManager.Instance.CatalogDBPath = saved.Copy(saved.CatalogDBPath);
                HostSession.AnswerDialog<FormCatalog>(f =>
                {
                    // A row with only CATALOGNO set is refused on update with a single box, and
                    // the copy keeps its three items.
                    Ui.Click(f, "buttonEdit");
                    var added = (DataRowView)((BindingSource)Ui.Find<DataGridView>(f, "gridMain").DataSource).AddNew();
                    added["CATALOGNO"] = "TM-1";
                    added.EndEdit();
                    Ui.Click(f, "buttonUpdate");
                    // refused, the form stays in edit mode (closing is disabled there): the edit is cancelled
                    Ui.Click(f, "buttonCancelEdit");
                    Ui.Click(f, "buttonClose");
                });
                session.Run("EditCatalog\n");
                boxes.Dispose();

                Assert.Equal(new[] { "製造元、型番を入力してください。" }, boxes.Texts);
                Assert.Equal(new[] { "RY-2C", "MC-10", "TB-10" }, Column(catalog, "SELECT CATALOGNO FROM JIS ORDER BY SEQNUMBER"));
            }
        }

        /// <summary>A key pressed in the control, as the user would.</summary>
        private static void InvokeKeyDown(Control control, Keys keys)
        {
            // The protected OnKeyDown is invoked directly, which raises the control's KeyDown
            // handlers with these keys.
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new KeyEventArgs(keys) });
        }
    
        /// <summary>Clicks the item of the group menu (☰) with the text.</summary>
        private static void GroupMenu(FormCatalog form, string item)
        {
            // The click builds the menu. It is taken from the private _subMenu field and closed
            // before the item with exactly this text is clicked.
            Ui.Click(form, "buttonGroupMenu");
            var menu = (ContextMenuStrip)typeof(FormCatalog).GetField("_subMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            menu.Close();
            menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == item).PerformClick();
        }

        /// <summary>Answers the next open/save file dialog with the path, as typed into its file name box.</summary>
        private static void AnswerFileDialog(string path)
        {
            // The handler runs on every Application.Idle until a visible modal form of type
            // DialogForm is open, and it returns early until then. It removes itself first so that
            // it answers only one dialog.
            EventHandler handler = null;
            handler = (s, e) =>
            {
                var form = WinFormsApplication.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.Modal && f.GetType().Name == "DialogForm");
                if (form == null)
                    return;
                WinFormsApplication.Idle -= handler;
                // From the form's private owner field it gets the FileDialog, then types the path
                // into its file name box and presses its open/save button.
                var dialog = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Func<string, object> field = name => typeof(FileDialog).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                ((ComboBox)field("fileNameComboBox")).Text = path;
                ((Button)field("openSaveButton")).PerformClick();
            };
            WinFormsApplication.Idle += handler;
        }

        [Fact]
        public void EditCatalogAsksBeforeDeletingItemsAndRefusesThoseAnAssemblyUses()
        {
            using (var saved = new SavedSettings())
            using (var boxes = new MessageBoxes(text => DialogResult.No))
            {
                string catalog = SystemManager.Instance.CatalogDBPath = saved.Copy(saved.CatalogDBPath);
                HostSession.AnswerDialog<FormCatalog>(f =>
                {
                    Ui.Click(f, "buttonEdit");
                    // the auxiliary contact belongs to the assembly RY-2C: refused
                    Select(Ui.Find<DataGridView>(f, "gridOption"), "AUX-11");
                    Ui.Click(f, "buttonDelOption");
                    // the contactor belongs to none: asked for, "No" keeps it
                    // (with "Yes" the row leaves the grid, but Mono's grid leaves a removed bound row in its table)
                    Select(Ui.Find<DataGridView>(f, "gridMain"), "MC-10");
                    Ui.Click(f, "buttonDelMain");
                    Ui.Click(f, "buttonUpdate");
                    Ui.Click(f, "buttonClose");
                });
                session.Run("EditCatalog\n");
                boxes.Dispose();

                // Both boxes appear in order, and neither table loses a row.
                Assert.Equal(new[] { "アセンブリで使用されているデータは削除できません。", "本体の選択行を削除します。よろしいですか?" }, boxes.Texts);
                Assert.Equal(new[] { "RY-2C", "MC-10", "TB-10" }, Column(catalog, "SELECT CATALOGNO FROM JIS ORDER BY SEQNUMBER"));
                Assert.Equal(new[] { "AUX-11" }, Column(catalog, "SELECT CATALOGNO FROM JIS_Options"));
            }
        }

        [Fact]
        public void EditCatalogAssemblyNamesAreUniqueItsProductIsReplacedOnlyWhenConfirmedAndChangesAreSavedOnClose()
        {
            using (var saved = new SavedSettings())
            using (var boxes = new MessageBoxes(text => DialogResult.Yes))
            {
                string catalog = SystemManager.Instance.CatalogDBPath = saved.Copy(saved.CatalogDBPath);
                HostSession.AnswerDialog<FormCatalog>(f =>
                {
                    var main = Ui.Find<DataGridView>(f, "gridMain");
                    // a second RY-2C is refused and the name box stays open; cancelled
                    HostSession.AnswerDialog<InputBox>(box =>
                    {
                        box.InputText = "RY-2C";
                        Ui.Click(box, "btnOK");
                        Ui.Click(box, "btnCancel");
                    });
                    Ui.Click(f, "buttonAddAssembly");
                    // the relay's assembly gets the contactor in place of the relay
                    Select(main, "MC-10");
                    Ui.Click(f, "buttonAddMainItem");
                    // renamed
                    AnswerInput("MC-SET");
                    Ui.Click(f, "buttonRenameAssembly");
                    // closing with the changes unsaved asks, "Yes" saves
                    Ui.Click(f, "buttonClose");
                });
                session.Run("EditCatalog\n");
                boxes.Dispose();

                Assert.Equal(new[]
                {
                    "同じ名前のアセンブリが登録されています。",
                    "このアセンブリには既に製品が登録されています。\n置き換えますか?",
                    "アセンブリへの変更を保存しますか?",
                }, boxes.Texts);
                // The query has no name filter, so the absence of RY-2C rows shows the assembly
                // was renamed in place. MC-10 becomes ItemNumber 2 as the main item.
                Assert.Equal(new[] { "MC-SET|1|True", "MC-SET|2|False" },
                    Column(catalog, "SELECT Name, ItemNumber, IsOption FROM JIS_Assembly ORDER BY ItemNumber"));
            }
        }

        [Fact]
        public void EditCatalogExportsAGroupToExcelAndImportsItIntoANewGroup()
        {
            using (var saved = new SavedSettings())
            using (var boxes = new MessageBoxes())
            {
                string catalog = SystemManager.Instance.CatalogDBPath = saved.Copy(saved.CatalogDBPath);
                // The workbook lives in the settings folder, and both the export and the import
                // answer their file dialog with it.
                string workbook = Path.Combine(saved.Folder, "JIS.xlsx");
                HostSession.AnswerDialog<FormCatalog>(f =>
                {
                    AnswerFileDialog(workbook);
                    GroupMenu(f, "エクスポート");

                    // a new group: no name and a used name are refused, then JIS2
                    HostSession.AnswerDialog<InputBox>(box =>
                    {
                        Ui.Click(box, "btnOK");
                        box.InputText = "JIS";
                        Ui.Click(box, "btnOK");
                        box.InputText = "JIS2";
                        Ui.Click(box, "btnOK");
                    });
                    GroupMenu(f, "作成");

                    // The import lands in JIS2, as the assertions show, and copies the JIS items,
                    // options and assembly.
                    AnswerFileDialog(workbook);
                    GroupMenu(f, "インポート");
                    Ui.Click(f, "buttonClose");
                });
                session.Run("EditCatalog\n");
                boxes.Dispose();

                Assert.Equal(new[]
                {
                    "エクスポートが完了しました。",
                    "グループ名を入力してください。",
                    "同じ名前のグループが登録されています。\n他のグループ名称を入力してください。",
                    "インポートが完了しました。",
                }, boxes.Texts);
                Assert.True(File.Exists(workbook));
                Assert.Equal(Column(catalog, "SELECT SEQNUMBER, MAKER, CATALOGNO, W FROM JIS ORDER BY SEQNUMBER"),
                    Column(catalog, "SELECT SEQNUMBER, MAKER, CATALOGNO, W FROM JIS2 ORDER BY SEQNUMBER"));
                Assert.Equal(new[] { "1|AUX-11" }, Column(catalog, "SELECT SEQNUMBER, CATALOGNO FROM JIS2_Options"));
                Assert.Equal(new[] { "RY-2C|1|False|1", "RY-2C|1|True|1" }, Column(catalog, "SELECT Name, ItemNumber, IsOption, Count FROM JIS2_Assembly ORDER BY IsOption"));
            }
        }

        /// <summary>
        /// Regenerating the tables restores each group from its own backup, also when one group name ends with the other.
        /// </summary>
        [Fact]
        public void RegenerateTablesRestoresEachGroupFromItsOwnBackup()
        {
            using (var saved = new SavedSettings())
            {
                string catalog = saved.Copy(saved.CatalogDBPath);
                using (var db = new DBConnection(catalog, false))
                {
                    // ZJIS ends with "JIS" and gets Z- prefixed numbers, so a backup restored into
                    // the wrong table would show.
                    db.Execute("CREATE TABLE ZJIS AS SELECT * FROM JIS");
                    db.Execute("UPDATE ZJIS SET CATALOGNO = 'Z-' || CATALOGNO");
                    db.Execute("CREATE TABLE Old_JIS AS SELECT * FROM JIS");
                    db.Execute("CREATE TABLE Old_ZJIS AS SELECT * FROM ZJIS");
                }
                // as after a start: the first catalog opened regenerates the tables
                SystemManager.Instance.CatalogDBPath = catalog;
                SystemManager.Instance.IsRegenerateTables = true;
                HostSession.AnswerDialog<FormCatalog>(f => Ui.Click(f, "buttonClose"));
                session.Run("EditCatalog\n");

                Assert.Equal(new[] { "RY-2C", "MC-10", "TB-10" }, Column(catalog, "SELECT CATALOGNO FROM JIS ORDER BY SEQNUMBER"));
                Assert.Equal(new[] { "Z-RY-2C", "Z-MC-10", "Z-TB-10" }, Column(catalog, "SELECT CATALOGNO FROM ZJIS ORDER BY SEQNUMBER"));
                // No Old_ backup tables are left after the restore.
                Assert.Empty(Column(catalog, "SELECT name FROM sqlite_master WHERE name LIKE 'Old_%'"));
            }
        }

        [Fact]
        public void EditCatalogOpensOnACatalogWithNoGroups()
        {
            using (var saved = new SavedSettings())
            {
                string catalog = SystemManager.Instance.CatalogDBPath = Path.Combine(saved.Folder, "Empty.sqlite3");
                // The new file has no tables. The command output is passed as the message if the
                // form never shows.
                DBConnection.CreateFile(catalog);
                bool shown = false;
                HostSession.AnswerDialog<FormCatalog>(f =>
                {
                    shown = true;
                    Ui.Click(f, "buttonClose");
                });
                string output = session.Run("EditCatalog\n");

                Assert.True(shown, output);
            }
        }
    }
}
