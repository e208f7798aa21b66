/*
 * Edits a DataTable in a grid dialog. The table is bound at load, and every change of the grid's
 * data source is re-raised as DataSourceChanged. OK commits the pending cell edit, and the
 * button's DialogResult then closes the dialog.
 */
using System;
using System.Data;

namespace EVNETO.GUI.General
{
    /// <summary>
    /// DataTableの編集
    /// </summary>
    public partial class FormDataTable : FormBase
    {
        private readonly DataTable _table;

        /// <summary>
        /// グリッドのデータソースが変わった時に発生する（senderはグリッド）
        /// </summary>
        public event EventHandler DataSourceChanged;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="table">編集するテーブル</param>
        public FormDataTable(DataTable table)
        {
            InitializeComponent();
            _table = table;
        }

        private void FormDataTable_Load(object sender, EventArgs e)
        {
            // 表示時に結び付け、呼び出し元で列の設定ができるようにする
            gridData.DataSource = _table;
        }

        private void gridData_DataSourceChanged(object sender, EventArgs e)
        {
            DataSourceChanged?.Invoke(sender, e);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Commits the cell still being edited to the table, so a value typed without leaving
            // the cell is kept.
            gridData.EndEdit();
        }
    }
}
