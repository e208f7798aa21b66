/*
 * Loads a batch of wire-number symbol rows into an editable grid and returns only the rows the
 * user changed. On load, each row of InputTable is copied into the private _dataTable, whose
 * columns are named after the grid columns' DataPropertyNames, and its base code is turned into a
 * label through CountUpDictionary. The grid is then bound to that table through a BindingSource,
 * DBNull cells are greyed out and locked, and AcceptChanges fixes the starting point for change
 * tracking. While the user edits, the visible number-or-letters column is validated and converted
 * into the hidden number column, and the display name is rebuilt from the prefix, number, suffix
 * and base. OK stores GetChanges in ChangedDataTable, and Cancel asks for confirmation before
 * discarding edits; InputTable must be set before the form loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.GUI
{
    /// <summary>
    /// 一括線番編集ダイアログ
    /// </summary>
    public partial class FormEditMultiSenban : FormBase
    {
        /// <summary>
        /// 編集対象のデータテーブル
        /// </summary>
        public DataTable InputTable { private get; set; }

        /// <summary>
        /// 編集結果データテーブル
        /// </summary>
        public DataTable ChangedDataTable { get; private set; }

        /// <summary>
        /// データテーブルから編集対象のデータソースを作る際の列名変換用
        /// </summary>
        private DataTable _dataTable;

        /// <summary>
        /// カウントアップ（和文で線番符号、計器符号を作る際に数字、アルファベットでカウントアップする際の進数）
        /// </summary>
        public static Dictionary<long, string> CountUpDictionary =
            new Dictionary<long, string>()
            {
                { 0L, EVNETO.GUI.FormEditMultiSenban.COUNT_STR_8 },
                { 1L, EVNETO.GUI.FormEditMultiSenban.COUNT_STR_10 },
                { 2L, EVNETO.GUI.FormEditMultiSenban.COUNT_STR_16 },
                { 3L, EVNETO.GUI.FormEditMultiSenban.COUNT_STR_ALPHABET },
            };
        /// <summary>
        /// カウントアップ（8進数）
        /// </summary>
        private const string COUNT_STR_8 = "8進数";
        /// <summary>
        /// カウントアップ（10進数）
        /// </summary>
        private const string COUNT_STR_10 = "10進数";
        /// <summary>
        /// カウントアップ（16進数）
        /// </summary>
        private const string COUNT_STR_16 = "16進数";
        /// <summary>
        /// カウントアップ（Alphabet）
        /// </summary>
        private const string COUNT_STR_ALPHABET = "Alphabet";

        /// <summary>
        /// 指定及び固定の列名を取得する
        /// </summary>
        public string ClmPageNodeIdName { get { return ClmPageNodeId.DataPropertyName; } }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormEditMultiSenban()
        {
            InitializeComponent();
            // The designer gives Cancel a DialogResult of Cancel, which would close the form on
            // any click. Resetting it to None leaves the decision to btnCancel_Click, which sets
            // Cancel only after the confirmation prompt. Because the designer also makes this the
            // form's CancelButton, pressing Esc goes through the same prompt.
            this.btnCancel.DialogResult = DialogResult.None;

            // These two grid handlers are attached here rather than in the designer: one commits
            // combo box choices at once, and the other fills in DBNull values and enables OK.
            this.gridEdit.CurrentCellDirtyStateChanged +=
                new System.EventHandler(this.GridEdit_CurrentCellDirtyStateChanged);
            this.gridEdit.CellValueChanged +=
                new System.Windows.Forms.DataGridViewCellEventHandler(this.gridEdit_CellValueChanged);

            // Load builds _dataTable from each column's ValueType, so these settings make NUMBER a
            // long column and SIZE a double column in the table.
            this.ClmNumber.ValueType = typeof(long);
            this.ClmSize.ValueType = typeof(double);
            SetDoubleBuffer(this.gridEdit, true);
        }
        /// <summary>
        /// コンボボックスの選択が変わった時にコミット
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GridEdit_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            DataGridView dgv = sender as DataGridView;

            // A combo box choice would otherwise stay pending until the cell loses focus.
            // Committing on the dirty notification lets a new base take effect immediately.
            // Checkbox and text columns are not committed here.
            if (dgv.IsCurrentCellDirty && dgv.CurrentCell.OwningColumn is DataGridViewComboBoxColumn)
            {
                // 変更をコミット
                dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
                dgv.EndEdit();

                // Rebuilds the display name with the newly chosen base and writes the base back to
                // the bound row; Invalidate then repaints the grid.
                UpdateDisplayNumber(dgv.CurrentCell.RowIndex, dgv.CurrentCell.ColumnIndex);
                dgv.Invalidate();
            }
        }

        /// <summary>
        /// 隠し属性か（「@」で始まっているか）
        /// </summary>
        /// <param name="txtclm"></param>
        /// <returns></returns>
        private bool IsHidingColumn(DataGridViewColumn txtclm)
        {
            return ((txtclm != null) && txtclm.HeaderText.StartsWith("@"));
        }

        /// <summary>
        /// Loadイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormEditMultiSymbol_Load(object sender, EventArgs e)
        {
            // Each grid column gets a table column of the same name, which lets the binding pair
            // every grid column with its own table column.
            _dataTable = new DataTable();
            DataGridViewColumnCollection clms = gridEdit.Columns;
            foreach (DataGridViewColumn clm in clms)
            {
                if (clm.ValueType != null)
                {
                    _dataTable.Columns.Add(clm.DataPropertyName, clm.ValueType);
                }
                else
                {
                    _dataTable.Columns.Add(clm.DataPropertyName);
                }
            }

            // The combo box items are the labels from CountUpDictionary, so a base cell holds a
            // label string rather than its numeric code.
            foreach (KeyValuePair<Int64, String> pair in CountUpDictionary)
            {
                ClmCountUpType.Items.Add(pair.Value);
            }

            // データソースを組み替える
            foreach (DataRow inputRow in InputTable.Rows)
            {
                var row = _dataTable.NewRow();

                // InputTable must contain every column read below, including the literal
                // "DisplayName" and "Size"; the DataRow indexer throws for a missing column.
                row[ClmPrefix.DataPropertyName] =
                    inputRow[EVNETO.Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.Prefix.ToString()];
                row[ClmNumber.DataPropertyName] =
                    inputRow[EVNETO.Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.Number.ToString()];
                row[ClmSuffix.DataPropertyName] =
                    inputRow[EVNETO.Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.Suffix.ToString()];
                row[ClmDisplayName.DataPropertyName] =
                    inputRow["DisplayName"];
                row[ClmWire.DataPropertyName] =
                    inputRow[EVNETO.Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.WireName.ToString()];
                row[ClmKakutei.DataPropertyName] =
                    inputRow[EVNETO.Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.Kakutei.ToString()];
                row[ClmWireNumberType.DataPropertyName] =
                    inputRow[EVNETO.Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.WireNumberType.ToString()];
                // Starts empty and is filled from NUMBER once the grid is bound.
                row[ClmDisplayNumber.DataPropertyName] = string.Empty;

                long key;
                // DBNull converts to an empty string, so a missing base fails to parse just like
                // non-numeric text.
                if (!long.TryParse(inputRow[EVNETO.Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.Base.ToString()].ToString(), out key))
                {
                    key = -1L;
                }
                // The key -1 is never in the dictionary, so an unknown base leaves the cell empty.
                // For example, "2" gives "16進数", while "" or "7" gives an empty string.
                row[ClmCountUpType.DataPropertyName] =
                    CountUpDictionary.ContainsKey(key) ? CountUpDictionary[key] : string.Empty;
                row[ClmSize.DataPropertyName] =
                    inputRow["Size"];
                row[ClmHandle.DataPropertyName] =
                    inputRow[EVNETO.Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.Handle.ToString()];
                row[ClmPageNodeId.DataPropertyName] =
                    inputRow[EVNETO.Common.IJEApp.ProjectDBDef.DWG_SenbanSymbol.PageNodeId.ToString()];

                _dataTable.Rows.Add(row);
            }
            // データソースを紐付ける
            BindingSource bs = new BindingSource();
            // A later Reset of the binding source greys out and locks the DBNull cells again.
            bs.ListChanged += bs_ListChanged;

            // データソースを付け替える
            bs.DataSource = _dataTable;
            // The grid is bound once the binding source holds the table, then its DBNull cells
            // are greyed out and locked.
            this.gridEdit.DataSource = bs;
            SetReadOnlyCell();

            foreach (DataGridViewRow row in gridEdit.Rows)
            {
                // Fills the editable column with the stored number. Rows with the Alphabet base
                // therefore also start out showing digits.
                row.Cells[ClmDisplayNumber.Name].Value = row.Cells[ClmNumber.Name].Value;

                // 表示名称を設定する
                SetDisplayName(row.Index);
            }

            // Marking the loaded rows as unchanged once the display numbers and names are filled
            // in makes GetChanges return only rows the user edits. Both the OK result and the
            // cancel prompt rely on this. The current cell's edit is ended first, as the reset
            // that AcceptChanges raises would otherwise commit it into its row again.
            gridEdit.EndEdit();
            _dataTable.AcceptChanges();

            // Moves the display-number column into the number column's position and hides NUMBER,
            // so users edit numbers only through ClmDisplayNumber. TrySetNumber then writes the
            // accepted value into NUMBER.
            gridEdit.Columns[ClmDisplayNumber.Name].DisplayIndex = gridEdit.Columns[ClmNumber.Name].DisplayIndex;
            gridEdit.Columns[ClmNumber.Name].Visible = false;
        }

        /// <summary>
        /// データソースがBindingSourceかつ、DataTableの場合は「DBNull」を返す
        /// </summary>
        /// <returns></returns>
        private object GetNullValue()
        {
            // Returns null when the grid is not bound to a DataTable through a BindingSource.
            // Callers that compare cell values against this result then match null instead of
            // DBNull.
            object val = null;
            if (gridEdit.DataSource is BindingSource)
            {
                BindingSource bs = gridEdit.DataSource as BindingSource;
                if (bs.DataSource is DataTable)
                {
                    val = DBNull.Value;
                }
            }

            return val;
        }

        /// <summary>
        /// 「DBNull」の時は背景色を暗くし、読取専用にする
        /// </summary>
        private void SetReadOnlyCell()
        {
            object nullValue = GetNullValue();
            foreach (DataGridViewRow row in gridEdit.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    // DBNull.Value is a single shared instance, so a reference comparison finds
                    // every DBNull cell. Such cells become read-only and are painted silver.
                    if (cell.Value == nullValue)
                    {
                        cell.ReadOnly = true;
                        cell.Style.BackColor = Color.Silver;
                    }
                }
            }
        }

        /// <summary>
        /// コレクション変更イベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bs_ListChanged(object sender, ListChangedEventArgs e)
        {

            // Only a Reset re-scans the grid; changes to single items do not lock or colour cells
            // again.
            if (e.ListChangedType == ListChangedType.Reset)
            {
                // ロード時
                SetReadOnlyCell();
            }
        }
        private void gridEdit_DataSourceChanged(object sender, EventArgs e)
        {
            List<string> filterCols = new List<string>() {
                ClmPrefix.DataPropertyName,
                ClmNumber.DataPropertyName,
                ClmSuffix.DataPropertyName,
                ClmWire.DataPropertyName,
                ClmSize.DataPropertyName,
                ClmDisplayNumber.DataPropertyName,
            };

            // FilterAppend receives a predicate that selects only the columns whose
            // DataPropertyName is in this list of six columns.
            FilterAppend(gridEdit, (col) => filterCols.Any((a) => a == col.DataPropertyName));
        }


        /// <summary>
        /// 登録ボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            gridEdit.Refresh();
            // GetChanges returns null when no row differs from the state accepted at load, in
            // which case ChangedDataTable is null. Setting DialogResult closes the modal dialog.
            this.ChangedDataTable = this._dataTable.GetChanges();
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// キャンセルボタンクリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            bool isModified = false;
            var changeTable = _dataTable.GetChanges();

            // A non-null change table with at least one row means there are unsaved edits.
            if (changeTable != null && 0 < changeTable.Rows.Count)
            {
                isModified = true;
            }

            if (isModified)
            {
                if (System.Windows.Forms.MessageBox.Show("登録が未実行です。\n編集がキャンセルされますが、よろしいですか？",
                                                         "確認",
                                                         System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No)
                {
                    // Answering No keeps the dialog open with its edits intact.
                    return;
                }
            }

            this.DialogResult = DialogResult.Cancel;
        }
        private void gridEdit_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            var nullValue = GetNullValue();
            // A cell that becomes DBNull is replaced with false for checkboxes and an empty string
            // for other cells. Writing the value raises this event again, but the new value is no
            // longer DBNull, so the replacement does not repeat.
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0 &&
                gridEdit[e.ColumnIndex, e.RowIndex].Value == nullValue)
            {
                DataGridViewCheckBoxCell chkCell = gridEdit[e.ColumnIndex, e.RowIndex] as DataGridViewCheckBoxCell;
                if (chkCell != null)
                {
                    chkCell.Value = false;
                }
                else
                {
                    gridEdit[e.ColumnIndex, e.RowIndex].Value = String.Empty;
                }

            }

            // OK starts out disabled in the designer and is enabled by any cell value change.
            this.btnOK.Enabled = true;
        }

        /// <summary>
        /// 線番の比較
        /// </summary>
        /// <param name="propName"></param>
        /// <param name="lhs"></param>
        /// <param name="rhs"></param>
        /// <returns></returns>
        private int? TagNameComparison(string propName, Object lhs, Object rhs)
        {
            return EVNETO.Common.Utility.ControlUtility.NumericStringComparison(lhs, rhs);
        }
        private void gridEdit_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            // Runs only after validation succeeds, because a cancelled CellValidating does not
            // raise CellValidated.
            UpdateDisplayNumber(e.RowIndex, e.ColumnIndex);
        }

        /// <summary>
        /// 行、若は列の変更時に各セルの表示を更新する
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="columnIndex"></param>
        private void UpdateDisplayNumber(int rowIndex, int columnIndex)
        {
            if (rowIndex < 0 || columnIndex < 0)
            {
                return;
            }

            string colName = gridEdit.Columns[columnIndex].Name;

            // Only the number, base, display number, prefix and suffix columns affect the display
            // name; edits to any other column return here.
            if (colName != ClmNumber.Name && colName != ClmCountUpType.Name &&
                colName != ClmDisplayNumber.Name &&
                colName != ClmPrefix.Name && colName != ClmSuffix.Name)
            {
                return;
            }

            if (colName == ClmDisplayNumber.Name)
            {
                // If the typed text cannot be converted into NUMBER, the display name keeps its
                // previous value.
                if (!TrySetNumber(rowIndex))
                {
                    return;
                }
            }

            // 表示名称を設定する
            SetDisplayName(rowIndex);

            if (colName == ClmCountUpType.Name)
            {
                // The selected base is written back to the table row bound to the grid row, which
                // differs from the row at the same index once the grid is sorted or filtered.
                ((DataRowView)gridEdit.Rows[rowIndex].DataBoundItem).Row[ClmCountUpType.DataPropertyName] =
                    gridEdit[columnIndex, rowIndex].Value;
            }

        }

        /// <summary>
        /// 表示名称を生成する
        /// </summary>
        /// <param name="rowIndex"></param>
        private void SetDisplayName(int rowIndex)
        {
            DataGridViewRow row = gridEdit.Rows[rowIndex];
            string baseStr = row.Cells[ClmCountUpType.Name].Value.ToString();
            int number = 0;
            // A NUMBER that is DBNull, and so converts to "", fails to parse, and the display name
            // is left unchanged.
            if (!int.TryParse(row.Cells[ClmNumber.Name].Value.ToString(), out number))
            {
                return;
            }

            // The edited text, as CellValidated can come before the edit reaches Value (Mono's grid).
            string prefix = row.Cells[ClmPrefix.Name].EditedFormattedValue.ToString();
            string suffix = row.Cells[ClmSuffix.Name].EditedFormattedValue.ToString();

            // The argument to NextAndGetValue is the same key that CountUpDictionary maps to each
            // label. For example, "10進数" passes 1. An empty or unknown base matches no case and
            // leaves the display name unchanged.
            EVNETO.Common.Number.MultiDecoratedNumberCreator num =
                new EVNETO.Common.Number.MultiDecoratedNumberCreator(prefix, number.ToString(), suffix, -1);

            switch (baseStr)
            {
                case FormEditMultiSenban.COUNT_STR_8:
                    row.Cells[ClmDisplayName.Name].Value = num.NextAndGetValue(0);
                    break;
                case FormEditMultiSenban.COUNT_STR_10:
                    row.Cells[ClmDisplayName.Name].Value = num.NextAndGetValue(1);
                    break;
                case FormEditMultiSenban.COUNT_STR_16:
                    row.Cells[ClmDisplayName.Name].Value = num.NextAndGetValue(2);
                    break;
                case FormEditMultiSenban.COUNT_STR_ALPHABET:
                    row.Cells[ClmDisplayName.Name].Value = num.NextAndGetValue(3);
                    break;
                default:
                    break;
            }
        }

        private bool TrySetNumber(int rowIndex)
        {
            DataGridViewRow row = gridEdit.Rows[rowIndex];
            string baseStr = row.Cells[ClmCountUpType.Name].Value.ToString();
            // The edited text, as CellValidated can come before the edit reaches Value (Mono's grid).
            string value = row.Cells[ClmDisplayNumber.Name].EditedFormattedValue.ToString();
            string trueValue = string.Empty;

            int number = 0;
            // Digits are taken as typed, whatever the base: "12" becomes "12".
            if (Int32.TryParse(value, out number))
            {
                trueValue = value;
            }
            else if (baseStr == FormEditMultiSenban.COUNT_STR_ALPHABET &&
                     EVNETO.Command.Helper.WireNoUtils.IsAlphabet(value))
            {
                trueValue = EVNETO.Command.Helper.WireNoUtils.ConvertNumber(value);
            }
            else
            {
                // Any other text leaves NUMBER unchanged.
                return false;
            }

            // The converted text is stored in the hidden NUMBER column. SetDisplayName reads it
            // from there right after this returns.
            row.Cells[ClmNumber.Name].Value= trueValue;
            return true;
        }

        /// <summary>
        /// セル入力チェック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridEdit_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            int workInt = 0;

            bool flg = false;
            // The display number must be non-empty. Integers must lie between 0 and 99999, so
            // "100000" and "-5" are rejected. Text that is not an integer is allowed only on an
            // Alphabet row and only when WireNoUtils.IsAlphabet accepts it.
            if (gridEdit.Columns[e.ColumnIndex].Name == ClmDisplayNumber.Name)
            {
                if (e.FormattedValue.ToString().Length < 1)
                {
                    flg = true;
                }
                else if (Int32.TryParse(e.FormattedValue.ToString(), out workInt))
                {
                    // 数値の場合範囲チェック
                    if (workInt < 0 || 99999 < workInt)
                    {
                        flg = true;
                    }
                }
                else
                {
                    // 非数値の場合
                    string rowtype = gridEdit.Rows[e.RowIndex].Cells[ClmCountUpType.Name].Value.ToString();
                    if (rowtype != FormEditMultiSenban.COUNT_STR_ALPHABET ||
                        !EVNETO.Command.Helper.WireNoUtils.IsAlphabet(e.FormattedValue.ToString()))
                    {
                        flg = true;
                    }
                }
            }

            double doubleInt = 0;

            if (gridEdit.Columns[e.ColumnIndex].Name == ClmSize.Name)
            {
                // The size must parse as a double between 0.1 and 65535 inclusive, so a blank
                // entry or "0.05" is rejected.
                if (!Double.TryParse(e.FormattedValue.ToString(), out doubleInt) ||
                    doubleInt < 0.1 || 65535 < doubleInt)
                {
                    flg = true;
                }
            }

            if (true == flg)
            {
                // Cancelling keeps the focus in the cell, and CancelEdit discards the typed text
                // so the cell shows its previous value again.
                e.Cancel = true;
                gridEdit.CancelEdit();
            }
        }
    }
}
