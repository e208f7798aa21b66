/*
 * Shows the rows of one check-result table from the current temporary database in a read-only grid
 * with auto-filter headers. Double-clicking a row moves the drawing view to the object that row
 * refers to, using its page id and handle.
 */
using EVNETO.Common.IJEApp;
using System;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.GUI
{
    /// <summary>
    /// グリッド表示
    /// </summary>
    public partial class FormCheckResult : FormBase
    {
        public FormCheckResult(string tableName)
        {
            //画面をインスタンス化
            InitializeComponent();

            //チェック結果を画面に表示する
            BindingSource bindingSource = new BindingSource();

            //バインディング
            var path = SystemManager.Instance.ProjectTreeManager.CurrentTemporaryDBPath;
            // The connection is disposed right after the query, before the grid is bound.
            using (var conn = new Common.SQLite.DBConnection(path, true))
            {
                bindingSource.DataSource = new PageObject.CheckResultTableData().QueryErrorData(conn, tableName);
            }
            gridResult.DataSource = bindingSource;
            // The message column is shown only for the CHK_SettenKousei table.
            gridResult.Columns["Message"].Visible = tableName == "CHK_SettenKousei";
            // The form width is the total width of the visible columns plus 10 pixels, so visible
            // widths of 78 and 66 give 154.
            Width = gridResult.Columns.GetColumnsWidth(DataGridViewElementStates.Visible) + 10;
            gridResult.Columns["Label"].HeaderText = (PageObject.CheckResultTableData.Wire.AllWireTables.Contains(tableName)) ? "線番" : "器具番号";
        }

        private void gridResult_BindingContextChanged(object sender, EventArgs e)
        {
            // This fires once the grid has its binding context after DataSource is set.
            // FilterAppend then finds a data source and wraps the text column headers.
            FormBase.FilterAppend(gridResult);
        }

        private void gridResult_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                gridResult.ClearSelection();
                gridResult.Rows[e.RowIndex].Selected = true;

                var row = gridResult.Rows[e.RowIndex];
                var handle = GetCell(row, "Handle");
                var pageId = GetCell(row, "PageNodeId");
                SystemManager.Instance.LOGGER.InfoFormat("Selected record : pageId={0}, Handle={1}", pageId, handle);

                long pageNodeId;
                // GetCell turns a null cell into an empty string, which fails to parse and is
                // reported like any other invalid page id.
                if (!long.TryParse(pageId.ToString(), out pageNodeId))
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("PageNodeId parse error! : {0}", pageId);
                    System.Windows.Forms.MessageBox.Show("選択されたオブジェクトのフォーカスに失敗しました\n（ページID不正）");
                    return;
                }
                var crossPage = new Common.Page.CrossPageTools();
                // A false result is only reported to the user, and the form stays open either way.
                var result = crossPage.FocusObject(pageNodeId, handle);
                if (!result)
                {
                    System.Windows.Forms.MessageBox.Show("選択されたオブジェクトのフォーカスに失敗しました\n（整合性チェック後に図面が変更された可能性があります）");
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal(ex.Message, ex);
                System.Windows.Forms.MessageBox.Show("選択されたオブジェクトのフォーカスに失敗しました\n（予期せぬエラー）");
            }
        }

        private void gridResult_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }
    }
}
