/*
 * Provides a check box column whose header cell carries its own check box; when that header box is
 * clicked, its new state is written to every editable cell in the column. An event-args type
 * holding a checked state is declared alongside it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace EVNETO.GUI.Control
{
    public class DataGridViewCheckBoxHeaderCellEventArgs : EventArgs
    {
        public bool Checked { get; private set; }

        public DataGridViewCheckBoxHeaderCellEventArgs(int columnIndex, bool bChecked)
        {
            this.Checked = bChecked;
        }

    }

    /// <summary>
    /// ヘッダーにチェックボックスを持つチェックボックス列
    /// </summary>
    [ToolboxBitmap(typeof(DataGridViewCheckBoxColumn))]
    public class DataGridViewCheckBoxColumnWithCheckBoxHeaderCell : DataGridViewCheckBoxColumn
    {
        public DataGridViewCheckBoxColumnWithCheckBoxHeaderCell()
        {
            DataGridViewCheckBoxHeaderCell checkboxHeader = new DataGridViewCheckBoxHeaderCell();
            this.HeaderCell = checkboxHeader;
            checkboxHeader.OnCheckBoxClicked += new CheckBoxClickedHandler(datagridViewCheckBoxHeaderCell_OnCheckBoxClicked);
        }

        private void datagridViewCheckBoxHeaderCell_OnCheckBoxClicked(int columnIndex, bool state)
        {
            // RefreshEdit runs before and after the loop so the cell in edit mode shows the values
            // the loop writes rather than a stale edited value.
            this.DataGridView.RefreshEdit();
            foreach (DataGridViewRow _row in this.DataGridView.Rows)
            {
                // Read-only cells keep their value.
                if (!_row.Cells[columnIndex].ReadOnly)
                {
                    _row.Cells[columnIndex].Value = state;
                }
            }
            this.DataGridView.RefreshEdit();
        }
    }
}
