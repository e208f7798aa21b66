/*
 * Drives the master-data dialogs (database editor, wire-style editor, attribute-set editor)
 * through the running host and checks what they write. Each test sets
 * SystemManager.Instance.MasterDBPath to a copy made by SavedSettings. It registers an
 * AnswerDialog callback that scripts the form, then starts the command with session.Run, so the
 * callback runs while the dialog is shown. Message boxes are caught by MessageBoxes, whose
 * optional function picks each answer from the message text. After Run returns, the copy is read
 * back through Rows or Column and compared with the expected rows. The "Host" collection makes
 * xUnit run these tests one after another on the shared host session.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.GUI;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>C4, C5, C7: the master tables edited in the grid, the wire styles. Each test works on a copy of the master DB.</summary>
    [Collection("Host")]
    public class MasterDataTests
    {
        /// <summary>
        /// The shared host fixture from the "Host" collection; here it is used only to send
        /// commands with Run.
        /// </summary>
        private readonly HostSession session;

        public MasterDataTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Opens a new connection on the given file for each call and returns Execute's table; the
        /// connection is disposed before the caller reads the table.
        /// </summary>
        private static DataTable Rows(string database, string sql)
        {
            using (var db = new DBConnection(database, false))
                return db.Execute(sql);
        }

        /// <summary>
        /// Takes the first column of every row as a string, in the SQL's own order;
        /// Convert.ToString turns a DBNull into an empty string.
        /// </summary>
        private static string[] Column(string database, string sql)
        {
            return Rows(database, sql).Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])).ToArray();
        }

        [Fact]
        public void EditDataBaseSavesTheRowsEditedAndAddedInTheGrid()
        {
            using (var saved = new SavedSettings())
            {
                // The chained assignment points the application at the copy and keeps that path so
                // the test can read it back afterwards.
                string master = SystemManager.Instance.MasterDBPath = saved.Copy(saved.MasterDBPath);
                // Set inside the dialog callback and asserted only after the command has returned.
                bool savedEnabled = false;
                HostSession.AnswerDialog<FormEditDataBase>(f =>
                {
                    var grid = Ui.Find<DataGridView>(f, "gridDatabase");
                    // Selecting this radio button switches the grid to the family table before any
                    // row is touched.
                    Ui.Find<RadioButton>(f, "rdbFamily").Checked = true;
                    // rename the relay's family name, add a timer
                    var relay = grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells["Family"].Value == "CR");
                    relay.Cells["FamilyName"].Value = "補助リレー";
                    // AddNew on the grid's BindingSource yields a DataRowView, and EndEdit commits
                    // it to the table as an added row.
                    var added = (DataRowView)((BindingSource)grid.DataSource).AddNew();
                    added["Family"] = "TR";
                    added["FamilyName"] = "タイマー";
                    added["Standard"] = "JIS";
                    added.EndEdit();
                    // Read before the click: with pending edits, the register button is expected
                    // to be enabled.
                    savedEnabled = Ui.Find<Button>(f, "btnRegist").Enabled;
                    Ui.Click(f, "btnRegist");
                    Ui.Click(f, "btnCancel");
                });
                session.Run("EditDataBase\n");

                Assert.True(savedEnabled);
                // The CR family is renamed, MC is kept as it was in the copy, and TR is added, in
                // the order given by ORDER BY Family.
                Assert.Equal(new[] { "CR:補助リレー", "MC:電磁接触器", "TR:タイマー" },
                    Column(master, "SELECT Family || ':' || FamilyName FROM M_FamilyList ORDER BY Family"));
            }
        }

        [Fact]
        public void EditDataBaseRefusesABlankKeyAndAsksBeforeRenumberingOrDroppingEdits()
        {
            using (var saved = new SavedSettings())
            {
                // Counts the unsaved-edits questions: the first is answered Yes and every later
                // one No.
                int unsaved = 0;
                // the first "unsaved" question is answered Yes, the second No; the KindID question Cancel
                var boxes = new MessageBoxes(text => text.StartsWith("KindID") ? DialogResult.Cancel
                    : text.StartsWith("登録が未実行です") ? (unsaved++ == 0 ? DialogResult.Yes : DialogResult.No) : DialogResult.OK);
                string master = SystemManager.Instance.MasterDBPath = saved.Copy(saved.MasterDBPath);
                bool stayedOnKinds = false;
                HostSession.AnswerDialog<FormEditDataBase>(f =>
                {
                    var grid = Ui.Find<DataGridView>(f, "gridDatabase");
                    // a family with no standard: the save fails and says why
                    Ui.Find<RadioButton>(f, "rdbFamily").Checked = true;
                    // The new family row gets only Family here and FamilyName below, so Standard
                    // stays blank and registering gives the first message.
                    var added = (DataRowView)((BindingSource)grid.DataSource).AddNew();
                    added["Family"] = "TR";
                    added.EndEdit();
                    // Finds the grid row by the added row's index in the table, which assumes the
                    // grid shows the table's rows in the same order.
                    grid.Rows[added.Row.Table.Rows.IndexOf(added.Row)].Cells["FamilyName"].Value = "タイマー";
                    Ui.Click(f, "btnRegist");

                    // a changed KindID asks first; cancelled, nothing is written
                    Ui.Find<RadioButton>(f, "rdbDrawKind").Checked = true;
                    // Switching to the kinds table with the refused family row still pending
                    // raises the second message; its Yes answer moves on without saving that row.
                    stayedOnKinds = grid.Columns.Contains("KindID");
                    // The value is a long (9L), the type the KindID cell is given; changing it on
                    // register raises the third message, and the Cancel answer writes nothing.
                    grid.Rows[0].Cells["KindID"].Value = 9L;
                    Ui.Click(f, "btnRegist");

                    // moving to another table with unsaved edits asks; "No" keeps the table
                    Ui.Find<RadioButton>(f, "rdbComment").Checked = true;
                    // The fourth message asks about the unsaved KindID edit; No keeps the kinds
                    // table, so the KindID column must still be there.
                    stayedOnKinds &= grid.Columns.Contains("KindID");
                    Ui.Click(f, "btnCancel");
                });
                session.Run("EditDataBase\n");
                boxes.Dispose();

                // Exactly four messages, in the order the steps above raised them; the final
                // Cancel click adds none.
                Assert.Equal(4, boxes.Texts.Count);
                Assert.StartsWith("空欄がある状態では登録できません。", boxes.Texts[0]);
                Assert.StartsWith("登録が未実行です。", boxes.Texts[1]);
                Assert.StartsWith("KindIDは自動採番されます。", boxes.Texts[2]);
                Assert.StartsWith("登録が未実行です。", boxes.Texts[3]);
                Assert.True(stayedOnKinds);
                // Neither the TR family nor KindID 9 reached the copy: the families stay CR and MC
                // and the kinds stay 1 and 2.
                Assert.Equal(new[] { "CR", "MC" }, Column(master, "SELECT Family FROM M_FamilyList ORDER BY Family"));
                Assert.Equal(new[] { "1", "2" }, Column(master, "SELECT KindID FROM M_DrawingKindList ORDER BY KindID"));
            }
        }

        [Fact]
        public void CreateWireDefinitionWritesTheStylesInTheGrid()
        {
            using (var saved = new SavedSettings())
            {
                string master = SystemManager.Instance.MasterDBPath = saved.Copy(saved.MasterDBPath);
                DialogResult result = DialogResult.None;
                HostSession.AnswerDialog<FormCreateWireDefinition>(f =>
                {
                    var grid = Ui.Find<DataGridView>(f, "gridAtt");
                    // Row 0 holds the copy's existing IV1.25 style; only its description is
                    // changed.
                    grid.Rows[0].Cells["ClmDesc"].Value = "制御線 赤";
                    // Rows.Add takes the cell values in column order: name, color, kind, width,
                    // description.
                    grid.Rows.Add("KIV2.0", "Black", "KIV", "2.0", "主回路");
                    Ui.Click(f, "btnRegist");
                    result = f.DialogResult;
                });
                session.Run("CreateWireDefinition\n");

                // A successful register closes the dialog with OK.
                Assert.Equal(DialogResult.OK, result);
                Assert.Equal(new[] { "IV1.25|Red|IV|1.25|制御線 赤", "KIV2.0|Black|KIV|2.0|主回路" },
                    Column(master, "SELECT WireName || '|' || Color || '|' || Kind || '|' || Width || '|' || Desc FROM M_WireStyleList ORDER BY WireName"));
            }
        }

        [Fact]
        public void CreateWireDefinitionRefusesDuplicateAndEmptyNamesAndReplacesARenamedStyle()
        {
            using (var saved = new SavedSettings())
            using (var boxes = new MessageBoxes())
            {
                string master = SystemManager.Instance.MasterDBPath = saved.Copy(saved.MasterDBPath);
                // Filled inside the callback between clicks, so each snapshot shows what a refused
                // register left in the database.
                string[] afterDuplicate = null, afterEmpty = null;
                HostSession.AnswerDialog<FormCreateWireDefinition>(f =>
                {
                    var grid = Ui.Find<DataGridView>(f, "gridAtt");
                    // "IV1.25 " trims to the name already there
                    int row = grid.Rows.Add("IV1.25 ", "Blue", "IV", "1.25", "");
                    Ui.Click(f, "btnRegist");
                    afterDuplicate = Column(master, "SELECT Color FROM M_WireStyleList");

                    // An empty name is refused with a message that names only row 2.
                    grid.Rows[row].Cells["ClmName"].Value = "";
                    Ui.Click(f, "btnRegist");
                    afterEmpty = Column(master, "SELECT Color FROM M_WireStyleList");

                    // the old style renamed, the empty row gone: the old name is replaced by the new
                    grid.Rows.RemoveAt(row);
                    grid.Rows[0].Cells["ClmName"].Value = "IV1.25R";
                    Ui.Click(f, "btnRegist");
                });
                session.Run("CreateWireDefinition\n");

                // Only the two refusals show a message; the third register goes through silently.
                Assert.Equal(2, boxes.Texts.Count);
                Assert.Equal("同じ名称が入力されています。\n\n1行目\n2行目", boxes.Texts[0]);
                Assert.Equal("名称を入力してください。\n\n2行目", boxes.Texts[1]);
                Assert.Equal(new[] { "Red" }, afterDuplicate);
                Assert.Equal(new[] { "Red" }, afterEmpty);
                Assert.Equal(new[] { "IV1.25R|Red" }, Column(master, "SELECT WireName || '|' || Color FROM M_WireStyleList"));
            }
        }
    
        /// <summary>An attribute definition in model space of the drawing, on a frozen layer of its own; erased again on dispose.</summary>
        private sealed class AttributeInDrawing : IDisposable
        {
            /// <summary>
            /// A new GUID per instance gives each test its own layer name.
            /// </summary>
            public readonly string Layer = "ATT-" + Guid.NewGuid().ToString("N");
            private readonly ObjectId definition;
            private readonly ObjectId layer;

            /// <summary>
            /// On the host thread, one transaction adds a frozen layer and an attribute definition
            /// at the origin in model space on that layer, then commits; ids[0] is the definition
            /// and ids[1] the layer.
            /// </summary>
            public AttributeInDrawing(string tag, string prompt)
            {
                var ids = HostSession.OnHost(() =>
                {
                    Database db = CoreApplication.DocumentManager.MdiActiveDocument.Database;
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        var layers = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForWrite);
                        var record = new LayerTableRecord { Name = Layer, IsFrozen = true };
                        ObjectId layerId = layers.Add(record);
                        tr.AddNewlyCreatedDBObject(record, true);
                        var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                        var model = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        var att = new AttributeDefinition(Point3d.Origin, "", tag, prompt, ObjectId.Null) { Layer = Layer };
                        ObjectId attId = model.AppendEntity(att);
                        tr.AddNewlyCreatedDBObject(att, true);
                        tr.Commit();
                        return new[] { attId, layerId };
                    }
                });
                definition = ids[0];
                layer = ids[1];
            }

            /// <summary>
            /// Reads the layer's IsFrozen in a new read transaction on the host thread, so it shows
            /// the state after whatever the command did.
            /// </summary>
            public bool LayerFrozen
            {
                get
                {
                    return HostSession.OnHost(() =>
                    {
                        using (Transaction tr = layer.Database.TransactionManager.StartTransaction())
                            return ((LayerTableRecord)tr.GetObject(layer, OpenMode.ForRead)).IsFrozen;
                    });
                }
            }

            /// <summary>
            /// Erases the definition and then the layer in one committed transaction on the host
            /// thread.
            /// </summary>
            public void Dispose()
            {
                HostSession.OnHost(() =>
                {
                    using (Transaction tr = definition.Database.TransactionManager.StartTransaction())
                    {
                        tr.GetObject(definition, OpenMode.ForWrite).Erase();
                        tr.GetObject(layer, OpenMode.ForWrite).Erase();
                        tr.Commit();
                    }
                });
            }
        }

        /// <summary>
        /// Joins the five columns of the one matching row with commas; Single throws unless exactly
        /// one row matches, and a null column becomes empty, as in "5,制御盤,MAKER,DRAWNO,".
        /// </summary>
        private static string InfoRow(string master, string where)
        {
            return string.Join(",", Rows(master, "SELECT BaseID, InfoName, Info_1, Info_2, Info_3 FROM M_Attribute WHERE " + where)
                .Rows.Cast<DataRow>().Single().ItemArray.Select(Convert.ToString));
        }

        [Fact]
        public void CreateAttributeStoresTheDrawingsAttributesAsANewSet()
        {
            using (var saved = new SavedSettings())
            using (var drawing = new AttributeInDrawing("maker", "メーカー"))
            using (var boxes = new MessageBoxes())
            {
                string master = SystemManager.Instance.MasterDBPath = saved.Copy(saved.MasterDBPath);
                HostSession.AnswerDialog<FormCreateAttribute>(f =>
                {
                    var exchange = Ui.Find<UserCtrlExchange>(f, "usrCtrlBase");
                    // the set shown first is the shipped one: empty the list, take MAKER over, type one more
                    exchange.gridTo.Rows.Clear();
                    exchange.gridFrom.ClearSelection();
                    exchange.gridFrom.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "MAKER").Selected = true;
                    Ui.Click(exchange, "btnAdd");
                    // A row typed directly into the list, tag and prompt, next to the one taken
                    // over from the drawing.
                    exchange.gridTo.Rows.Add("DRAWNO", "図番");
                    Ui.Find<TextBox>(f, "txtBaseName").Text = "制御盤";
                    Ui.Click(f, "btnRegistBase");
                    Ui.Click(f, "btnEnd");
                });
                session.Run("CreateAttribute\n");

                // No message at all: the name is new, so nothing is asked or refused.
                Assert.Empty(boxes.Texts);
                // Creating the attribute set thaws the layer that AttributeInDrawing created
                // frozen.
                Assert.False(drawing.LayerFrozen);
                // Stored as a new set under InfoID 5 in the copy; Info_3 is empty because the list
                // had only two rows.
                Assert.Equal("5,制御盤,MAKER,DRAWNO,", InfoRow(master, "Category = 'Tag' AND InfoID = 5"));
                // The prompt stored for MAKER is the one given to AttributeInDrawing, so it comes
                // from the drawing's attribute definition.
                Assert.Equal("5,制御盤,メーカー,図番,", InfoRow(master, "Category = 'Prompt' AND InfoID = 5"));
            }
        }

        [Fact]
        public void CreateAttributeChecksTheSetBeforeWritingAndOverwritesOnlyWhenConfirmed()
        {
            // Only the overwrite question gets Yes; every other message gets OK.
            using (var saved = new SavedSettings())
            using (var boxes = new MessageBoxes(text => text.StartsWith("基本属性を上書き") ? DialogResult.Yes : DialogResult.OK))
            {
                string master = SystemManager.Instance.MasterDBPath = saved.Copy(saved.MasterDBPath);
                HostSession.AnswerDialog<FormCreateAttribute>(f =>
                {
                    var exchange = Ui.Find<UserCtrlExchange>(f, "usrCtrlBase");
                    var name = Ui.Find<TextBox>(f, "txtBaseName");
                    // no name
                    Ui.Click(f, "btnRegistBase");
                    // a row without its prompt
                    name.Text = "標準";
                    // Empties the second cell of row 2, which the check reports as a row with a
                    // blank name.
                    exchange.gridTo.Rows[1].Cells[1].Value = "";
                    Ui.Click(f, "btnRegistBase");
                    // nothing in the list
                    exchange.gridTo.Rows.Clear();
                    Ui.Click(f, "btnRegistBase");
                    // the shipped set again, two rows: overwritten after the question, the third slot emptied
                    exchange.gridTo.Rows.Add("CUSTOMER", "客先");
                    exchange.gridTo.Rows.Add("DRAWER", "作成者");
                    Ui.Click(f, "btnRegistBase");
                    Ui.Click(f, "btnEnd");
                });
                session.Run("CreateAttribute\n");
                boxes.Dispose();

                Assert.Equal(new[]
                {
                    "基本属性名称を入力してください。",
                    "属性名が空欄の行があります。\n行を削除するか、属性名を入力してください。",
                    "登録する属性を入力してください。",
                    "基本属性を上書きしてよろしいですか？",
                }, boxes.Texts);
                // No InfoID in the filter, so Single also proves that the overwrite left exactly
                // one Tag row and added no second one.
                Assert.Equal("1,標準,CUSTOMER,DRAWER,", InfoRow(master, "Category = 'Tag'"));
                Assert.Equal("1,標準,客先,作成者,", InfoRow(master, "Category = 'Prompt'"));
            }
        }

        [Fact]
        public void CreateAttributeAddsAPageSettingOfTheSetAndRefusesAUsedName()
        {
            using (var saved = new SavedSettings())
            using (var boxes = new MessageBoxes())
            {
                string master = SystemManager.Instance.MasterDBPath = saved.Copy(saved.MasterDBPath);
                string[] columns = null;
                HostSession.AnswerDialog<FormCreateAttribute>(f =>
                {
                    var grid = Ui.Find<DataGridView>(f, "gridProject");
                    // Choosing PAGE makes the name box add a page setting; 標準ページ already exists,
                    // so the first add is refused with the only message.
                    Ui.Find<ComboBox>(f, "cmbCategory").SelectedValue = "PAGE";
                    var name = Ui.Find<TextBox>(f, "txtName");
                    name.Text = "標準ページ";
                    var tab = Ui.Find<TabPage>(f, "tabProject");
                    Ui.Find<TabControl>(f, "tabCtrl").SelectedTab = tab;
                    Ui.Click(tab, "btnAdd");
                    name.Text = "表紙";
                    Ui.Click(tab, "btnAdd");
                    // the new setting takes the customer and the checker
                    grid.Rows[0].Cells[grid.ColumnCount - 1].Value = true;
                    grid.Rows[2].Cells[grid.ColumnCount - 1].Value = true;
                    Ui.Click(f, "btnRegist");
                    // Headers are read after registering and before closing: base set, one project
                    // setting, then the two page settings.
                    columns = grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText).ToArray();
                    Ui.Click(f, "btnEnd");
                });
                session.Run("CreateAttribute\n");
                boxes.Dispose();

                Assert.Equal(new[] { "ページ設定-標準ページは既に登録されています。" }, boxes.Texts);
                Assert.Equal(new[] { "基本属性", "PROJECT【標準プロジェクト】", "PAGE【標準ページ】", "PAGE【表紙】" }, columns);
                Assert.Equal("1,表紙,顧客名,,確認者", InfoRow(master, "Category = 'PAGE' AND InfoName = '表紙'"));
            }
        }

        [Fact]
        public void CreateAttributeStoresASetNamedLikeAPageSettingAsANewSet()
        {
            using (var saved = new SavedSettings())
            using (var boxes = new MessageBoxes(text => text.StartsWith("基本属性を上書き") ? DialogResult.Yes : DialogResult.OK))
            {
                string master = SystemManager.Instance.MasterDBPath = saved.Copy(saved.MasterDBPath);
                HostSession.AnswerDialog<FormCreateAttribute>(f =>
                {
                    var exchange = Ui.Find<UserCtrlExchange>(f, "usrCtrlBase");
                    exchange.gridTo.Rows.Clear();
                    exchange.gridTo.Rows.Add("DRAWNO", "図番");
                    Ui.Find<TextBox>(f, "txtBaseName").Text = "標準ページ";
                    // A set name equal to a page setting's name is not taken as a clash: no
                    // message, and the overwrite question is never asked.
                    Ui.Click(f, "btnRegistBase");
                    Ui.Click(f, "btnEnd");
                });
                session.Run("CreateAttribute\n");
                boxes.Dispose();

                Assert.Empty(boxes.Texts);
                // The shipped set 1 keeps its three tags untouched.
                Assert.Equal("1,標準,CUSTOMER,DRAWER,CHECKER", InfoRow(master, "Category = 'Tag' AND InfoID = 1"));
                // The new set is stored under InfoID 5 with one tag, so both unused slots are
                // empty.
                Assert.Equal("5,標準ページ,DRAWNO,,", InfoRow(master, "Category = 'Tag' AND InfoID = 5"));
            }
        }
    }
}
