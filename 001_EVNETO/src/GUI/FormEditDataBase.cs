/*
 * Lets the user pick one of four master tables with the toggle-style radio buttons, loads it with
 * SELECT * into a DataTable bound to the grid, and writes the edits back with Update. The register
 * button is enabled only while the bound table holds uncommitted changes, so it also serves as the
 * "unsaved edits" flag. Switching tables with unsaved edits asks first, and if the user declines,
 * the previously loaded button is checked again. The adapter is created in the constructor and
 * disconnected when the form closes.
 */
using System;
using System.Data;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.SQLite;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
    public partial class FormEditDataBase : FormBase
    {
        /// <summary>
        /// Replaced on every table switch; Update and paste both act on this instance, so it must
        /// stay the one bound to the grid.
        /// </summary>
        DataTable _table = new DataTable();
        readonly DBConnectionAdapter _masterDB;
        /// <summary>
        /// Set when column 0 changes while the drawing-kind table is shown, and cleared only by a
        /// successful Update.
        /// </summary>
        bool _kindIdChanged = false;
        RadioButton _currentRdb;
        /// <summary>
        /// Guards against re-entry while the previous button is re-checked programmatically.
        /// </summary>
        bool _revertingRdb = false;
        public FormEditDataBase()
        {
            InitializeComponent();
            _masterDB = new DBConnectionAdapter(SystemManager.Instance.MasterDBPath);
        }

        void FormEditDataBase_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (_masterDB != null)
                _masterDB.Disconnect();

            this.Close();
        }

        void rdb_CheckedChanged(object sender, EventArgs e)
        {
            var sendingRdb = (RadioButton)sender;
            // CheckedChanged fires for both the button losing the check and the one gaining it, so
            // only the newly checked one proceeds; the programmatic revert's event is also
            // skipped.
            if (!sendingRdb.Checked || _revertingRdb)
            {
                return;
            }

            try
            {
                if (btnRegist.Enabled)
                {
                    DialogResult result = MessageBox.Show("登録が未実行です。\n編集がキャンセルされますが、よろしいですか？", "確認", MessageBoxButtons.YesNo);
                    if (result == DialogResult.No)
                    {
                        if (_currentRdb != null)
                        {
                            // Setting Checked re-raises this handler for _currentRdb; the flag
                            // makes that call return at once, and finally resets it even if the
                            // assignment throws.
                            _revertingRdb = true;
                            try
                            {
                                _currentRdb.Checked = true;
                            }
                            finally
                            {
                                _revertingRdb = false;
                            }
                        }
                        return;
                    }
                }

                // The table name comes from the designer-set Tag and is concatenated directly into
                // the SQL text.
                string tableName = sendingRdb.Tag.ToString();
                SystemManager.Instance.LOGGER.Info("---" + tableName + "読込---");

                _table = _masterDB.Execute("SELECT * FROM " + tableName);
                var bindingSource1 = new BindingSource { DataSource = _table };
                gridDatabase.DataSource = bindingSource1;
                FilterAppend(gridDatabase);
                // A freshly loaded table has no pending changes, so registering starts disabled.
                btnRegist.Enabled = false;
                _currentRdb = sendingRdb;
            }
            catch (Exception exp)
            {
                Message.ErrorFormat("画面の初期化に失敗しました。\n{0}", exp.Message);
                SystemManager.Instance.LOGGER.Error(exp);
            }
        }

        void btnRegist_Click(object sender, EventArgs e)
        {
            SystemManager.Instance.LOGGER.Info("---更新開始---");
            // Column 0 edits in the drawing-kind table need confirmation; Cancel aborts the whole
            // save.
            if (_kindIdChanged)
            {
                DialogResult result = MessageBox.Show("KindIDは自動採番されます。\n更新を続行しますか？"
                   , "確認", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                if (result != DialogResult.OK)
                {
                    return;
                }
            }

            try
            {
                // If Update throws, the button and _kindIdChanged stay set, so the user can
                // correct the rows and retry.
                _masterDB.Update(_table);
                btnRegist.Enabled = false;
                _kindIdChanged = false;
            }
            catch (Exception exp)
            {
                Message.ErrorFormat("空欄がある状態では登録できません。\n");
                SystemManager.Instance.LOGGER.Error(exp);
            }
            SystemManager.Instance.LOGGER.Info("---更新終了---");

            // Reloading the drawing-kind table re-reads the KindID values numbered by the
            // database.
            if (rdbDrawKind.Checked)
            {
                //KindIDを採番するためにリフレッシュ
                rdb_CheckedChanged(rdbDrawKind, new EventArgs());
            }
        }

        void gridDatabase_KeyDown(object sender, KeyEventArgs e)
        {
            //貼り付け
            if ((e.Modifiers & Keys.Control) == Keys.Control &&
                e.KeyCode == Keys.V)
            {
                // Identity mapping: pasted rows are passed to CopyPaste unchanged.
                Func<object[], object[]> addFunc = values => { return values; };
                CopyPaste(_table, addFunc);
            }
        }

        void gridDatabase_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Column 0 of the drawing-kind table is treated as KindID.
            if (rdbDrawKind.Checked && e.ColumnIndex == 0)
            {
                _kindIdChanged = true;
            }

            SetRegistButtonEnable();
        }

        void SetRegistButtonEnable()
        {
            // Stays enabled if the grid is not bound through a BindingSource.
            btnRegist.Enabled = true;
            var bindingSource = (gridDatabase.DataSource as BindingSource);
            if (bindingSource != null)
            {
                // EndEdit commits the in-progress cell edit so GetChanges sees it; a null result
                // means nothing is pending.
                bindingSource.EndEdit();
                var table = bindingSource.DataSource as DataTable;
                if (table != null)
                {
                    btnRegist.Enabled = table.GetChanges() != null;
                }
            }
        }

        void gridDatabase_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            SetRegistButtonEnable();
        }

        void gridDatabase_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            SetRegistButtonEnable();
        }

        void gridDatabase_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (string.IsNullOrEmpty(e.FormattedValue.ToString()))
            {
                return;
            }

            var str = e.FormattedValue.ToString();
            // Only long columns are checked, and any other type is accepted as typed; for example,
            // "12a" fails TryParse, the editor is cleared, and Cancel keeps focus in the cell.
            var underlyingType = gridDatabase.CurrentCell.ValueType.UnderlyingSystemType;
            if (underlyingType == typeof(long))
            {
                if (Int64.TryParse(str, out _))
                {
                    return;
                }
            }
            else
            {
                return;
            }

            Message.ErrorFormat("整数を入力してください。");
            gridDatabase.CurrentCell.InitializeEditingControl(e.RowIndex, string.Empty, gridDatabase.CurrentCell.Style);
            e.Cancel = true;
        }
    }
}
