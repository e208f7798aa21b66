/*
 * Copies tag and prompt rows from a read-only source grid into an editable target grid, and lets
 * the user remove and reorder target rows. After each add, remove or cell edit, ValidateDataGrid
 * recolours both grids. Repeated target tags turn red, and source rows whose tag is already in the
 * target turn gray. Both grids are exposed so callers can fill the source and read the target.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.GUI
{
    /// <summary>
    /// 移動元グリッドから移動先グリッドへ行を移す（タグ、プロンプトの2列）
    /// </summary>
    public partial class UserCtrlExchange : UserControl
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UserCtrlExchange()
        {
            InitializeComponent();
        }

        /// <summary>移動元</summary>
        public DataGridView gridFrom
        {
            get { return dgvFrom; }
        }

        /// <summary>移動先（最終行は新規入力行）</summary>
        public DataGridView gridTo
        {
            get { return dgvTo; }
        }

        /// <summary>
        /// 移動先のタグ重複を赤表示し、移動元の登録済み行を灰色表示する
        /// </summary>
        public void ValidateDataGrid()
        {
            var tags = new List<string>();
            foreach (DataGridViewRow row in dgvTo.Rows)
            {
                // Skips the new-entry row at the end of the grid.
                if (row.IsNewRow) continue;
                string tag = Convert.ToString(row.Cells[0].Value);
                // Tags compare case-insensitively and blank tags are never flagged. The first
                // occurrence stays black and later ones turn red; for example, A, a, A gives
                // black, red, red.
                bool duplicated = !string.IsNullOrEmpty(tag) && tags.Contains(tag, StringComparer.OrdinalIgnoreCase);
                row.DefaultCellStyle.ForeColor = duplicated ? Color.Red : Color.Black;
                tags.Add(tag);
            }
            foreach (DataGridViewRow row in dgvFrom.Rows)
            {
                if (row.IsNewRow) continue;
                string tag = Convert.ToString(row.Cells[0].Value);
                // Blank target tags are collected too, so a blank source tag turns gray whenever
                // any target row has a blank tag.
                row.DefaultCellStyle.ForeColor = tags.Contains(tag, StringComparer.OrdinalIgnoreCase) ? Color.Gray : Color.Black;
            }
        }

        /// <summary>
        /// 選択行を移動先に追加
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Selected rows are taken in grid order, so copies keep source order rather than the
            // order they were clicked.
            foreach (DataGridViewRow row in dgvFrom.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index))
            {
                if (row.IsNewRow) continue;
                // Inserts before the new-entry row when it exists so that row stays last;
                // otherwise it appends.
                int index = dgvTo.NewRowIndex >= 0 ? dgvTo.NewRowIndex : dgvTo.Rows.Count;
                dgvTo.Rows.Insert(index, row.Cells[0].Value, row.Cells[1].Value);
            }
            ValidateDataGrid();
        }

        /// <summary>
        /// 移動先の選択行を削除
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            // Copied to a list first because removing rows changes SelectedRows during the loop.
            foreach (DataGridViewRow row in dgvTo.SelectedRows.Cast<DataGridViewRow>().ToList())
            {
                if (!row.IsNewRow)
                {
                    dgvTo.Rows.Remove(row);
                }
            }
            ValidateDataGrid();
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            MoveRow(-1);
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            MoveRow(1);
        }

        /// <summary>
        /// 移動先の選択行を上下に移動
        /// </summary>
        private void MoveRow(int offset)
        {
            if (dgvTo.CurrentRow == null || dgvTo.CurrentRow.IsNewRow) return;
            int index = dgvTo.CurrentRow.Index;
            int newIndex = index + offset;
            // The last movable index excludes the new-entry row. For example, 4 rows including
            // that row gives 2, so the row at index 2 cannot move down.
            int last = dgvTo.Rows.Count - 1 - (dgvTo.AllowUserToAddRows ? 1 : 0);
            if (newIndex < 0 || newIndex > last) return;

            DataGridViewRow row = dgvTo.Rows[index];
            // The same row object is reinserted, carrying its values. The current cell and
            // selection then follow it so repeated clicks keep moving that row.
            dgvTo.Rows.RemoveAt(index);
            dgvTo.Rows.Insert(newIndex, row);
            dgvTo.ClearSelection();
            dgvTo.CurrentCell = dgvTo.Rows[newIndex].Cells[0];
            dgvTo.Rows[newIndex].Selected = true;
        }

        private void dgvTo_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            ValidateDataGrid();
        }
    }
}
