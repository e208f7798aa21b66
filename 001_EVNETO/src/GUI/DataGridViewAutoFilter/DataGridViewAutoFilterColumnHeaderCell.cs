/*
 * Header cell with a drop-down button that lists the column's distinct values; choosing one
 * filters the grid's bound DataView. Each cell keeps only its own Filtered flag and value, and
 * ApplyFilter gathers every filtered auto-filter header in the grid, turns each into a filter
 * expression and joins them with AND. The result goes to the BindingSource's Filter when the grid
 * is bound through one, otherwise to the view's RowFilter. The drop-down is a ListBox added to the
 * grid's controls and removed and disposed on commit, Escape or focus loss. A null value means no
 * filter and an empty string means blank rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.GUI.DataGridViewAutoFilter
{
    /// <summary>
    /// ドロップダウンで値を選ぶと、グリッドに結び付いたビューをその値で絞り込む列ヘッダーセル。
    /// 絞り込みは列毎に持ち、グリッドの全列分をANDで結んでビューのフィルタにする。
    /// </summary>
    public class DataGridViewAutoFilterColumnHeaderCell : DataGridViewColumnHeaderCell
    {
        /// <summary>全件表示の項目</summary>
        private const string ALL_ITEM = "(すべて)";

        /// <summary>空欄の項目</summary>
        private const string BLANK_ITEM = "(空白)";

        /// <summary>ドロップダウンボタンの幅</summary>
        private const int BUTTON_WIDTH = 16;

        /// <summary>表示中のドロップダウン</summary>
        private ListBox _dropDown;

        /// <summary>
        /// 絞り込み中か
        /// </summary>
        public bool Filtered { get; private set; }

        /// <summary>
        /// 絞り込みの値（空白で絞り込み中は空文字）
        /// </summary>
        public string CurrentFilterValue { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DataGridViewAutoFilterColumnHeaderCell()
        {
        }

        /// <summary>
        /// 既存のヘッダーセルの表示内容を引き継いで作成する
        /// </summary>
        /// <param name="oldHeaderCell">置き換える前のヘッダーセル</param>
        public DataGridViewAutoFilterColumnHeaderCell(DataGridViewColumnHeaderCell oldHeaderCell)
        {
            // Copies the old cell's display state so replacing a column's header keeps its text,
            // tooltip, menu and tag.
            this.ContextMenuStrip = oldHeaderCell.ContextMenuStrip;
            this.ErrorText = oldHeaderCell.ErrorText;
            this.Tag = oldHeaderCell.Tag;
            this.ToolTipText = oldHeaderCell.ToolTipText;
            this.Value = oldHeaderCell.Value;
            this.ValueType = oldHeaderCell.ValueType;
            // Style is copied only when the old cell has its own, so no style object is created
            // needlessly.
            if (oldHeaderCell.HasStyle)
            {
                this.Style = oldHeaderCell.Style;
            }
        }

        /// <inheritdoc/>
        public override object Clone()
        {
            // base.Clone copies the standard cell properties; the filter state is added here so a
            // copy filters the same way. The open drop-down is not carried over.
            var clone = (DataGridViewAutoFilterColumnHeaderCell)base.Clone();
            clone.Filtered = this.Filtered;
            clone.CurrentFilterValue = this.CurrentFilterValue;
            return clone;
        }

        /// <summary>
        /// 指定した値で絞り込む（nullは絞り込み解除）
        /// </summary>
        /// <param name="value">絞り込む値</param>
        public void UpdateFilter(string value)
        {
            // null clears this column's filter, while an empty string filters for blank values.
            Filtered = value != null;
            CurrentFilterValue = value;
            // Reapplies the filters of all columns, not only this one.
            ApplyFilter(DataGridView);
        }

        /// <summary>
        /// グリッドの全列の絞り込みを解除する
        /// </summary>
        /// <param name="grid">対象グリッド</param>
        public static void RemoveFilter(DataGridView grid)
        {
            if (grid == null)
            {
                return;
            }
            foreach (DataGridViewColumn column in grid.Columns)
            {
                var cell = column.HeaderCell as DataGridViewAutoFilterColumnHeaderCell;
                if (cell != null)
                {
                    // Every auto-filter header is reset before a single ApplyFilter, which then
                    // builds an empty filter and shows all rows.
                    cell.Filtered = false;
                    cell.CurrentFilterValue = null;
                }
            }
            ApplyFilter(grid);
        }

        #region 描画・操作

        /// <summary>
        /// ドロップダウンボタンの位置（セル内の座標）
        /// </summary>
        private Rectangle GetButtonBounds(Size cellSize)
        {
            // The button is 16 wide and at most 16 high, but 4 less than the cell height: a 100×22
            // cell gives (82,3,16,16), a 100×14 cell gives height 10 at y 2.
            int height = Math.Min(cellSize.Height - 4, BUTTON_WIDTH);
            return new Rectangle(cellSize.Width - BUTTON_WIDTH - 2, (cellSize.Height - height) / 2, BUTTON_WIDTH, height);
        }

        /// <inheritdoc/>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
                errorText, cellStyle, advancedBorderStyle, paintParts);

            // The button is drawn only when the content background is part of this paint.
            if ((paintParts & DataGridViewPaintParts.ContentBackground) == 0)
            {
                return;
            }
            Rectangle button = GetButtonBounds(cellBounds.Size);
            // Shifted because GetButtonBounds works in cell-relative coordinates.
            button.Offset(cellBounds.Location);
            ControlPaint.DrawComboButton(graphics, button, ButtonState.Normal);
            if (Filtered)
            {
                // 絞り込み中は枠で示す
                graphics.DrawRectangle(Pens.Blue, button.X, button.Y, button.Width - 1, button.Height - 1);
            }
        }

        /// <inheritdoc/>
        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
        {
            // RowIndex -1 is the header row; only left clicks are tested against the button, and
            // everything else falls through to the base handler.
            if (DataGridView != null && e.RowIndex == -1 && e.Button == MouseButtons.Left)
            {
                // Only the rectangle's size is used, so the test stays in the same cell-relative
                // frame as e.Location.
                Rectangle cell = DataGridView.GetCellDisplayRectangle(e.ColumnIndex, -1, false);
                if (GetButtonBounds(cell.Size).Contains(e.Location))
                {
                    // Returning skips the base mouse-down handling for button clicks.
                    ShowDropDown(cell);
                    return;
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// 値の一覧をドロップダウン表示
        /// </summary>
        private void ShowDropDown(Rectangle cell)
        {
            // Any list this cell already has open is closed first.
            HideDropDown();
            // Without a bound DataView there are no values to list, so nothing opens.
            DataView view = GetDataView(DataGridView);
            if (view == null)
            {
                return;
            }

            var list = new ListBox();
            list.IntegralHeight = true;
            list.Items.Add(ALL_ITEM);
            list.Items.AddRange(GetDistinctValues(view).Cast<object>().ToArray());
            list.Width = Math.Max(cell.Width, 120);
            // Sized for one item more than the list holds, capped at 240 pixels: with ItemHeight
            // 13 and 5 items the height is 78.
            list.Height = Math.Min(list.ItemHeight * (list.Items.Count + 1), 240);
            // Keeps the list inside the grid's right edge: grid width 300, list width 120 and cell
            // left 250 give left 180.
            list.Left = Math.Min(cell.Left, Math.Max(0, DataGridView.ClientSize.Width - list.Width));
            // The cell rectangle is grid-relative and the list is a child of the grid, so this
            // places it directly under the header.
            list.Top = cell.Bottom;
            // Preselects the current choice; an empty filter value maps to the BLANK_ITEM entry.
            list.SelectedItem = Filtered ? (string.IsNullOrEmpty(CurrentFilterValue) ? BLANK_ITEM : CurrentFilterValue) : ALL_ITEM;
            // A mouse click commits whatever item is selected at once.
            list.MouseClick += (s, e) => CommitDropDown();
            list.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter) CommitDropDown();
                else if (e.KeyCode == Keys.Escape) HideDropDown();
            };
            // Losing focus closes the list without applying anything.
            list.LostFocus += (s, e) => HideDropDown();

            _dropDown = list;
            DataGridView.Controls.Add(list);
            list.BringToFront();
            list.Focus();
        }

        /// <summary>
        /// 選択した値で絞り込む
        /// </summary>
        private void CommitDropDown()
        {
            if (_dropDown == null)
            {
                return;
            }
            // Read before HideDropDown disposes the list.
            string selected = _dropDown.SelectedItem as string;
            HideDropDown();
            if (selected == null)
            {
                return;
            }
            if (selected == ALL_ITEM)
            {
                UpdateFilter(null);
            }
            else
            {
                // BLANK_ITEM becomes an empty string, which GetFilterExpression turns into a
                // null-or-empty test.
                UpdateFilter(selected == BLANK_ITEM ? string.Empty : selected);
            }
        }

        private void HideDropDown()
        {
            if (_dropDown == null)
            {
                return;
            }
            ListBox list = _dropDown;
            // Cleared first, so a LostFocus raised while the list is removed or the grid takes
            // focus calls HideDropDown, finds null and returns.
            _dropDown = null;
            if (list.Parent != null)
            {
                list.Parent.Controls.Remove(list);
            }
            list.Dispose();
            if (DataGridView != null)
            {
                // Keyboard focus goes back to the grid.
                DataGridView.Focus();
            }
        }

        #endregion

        #region 絞り込み

        /// <summary>
        /// グリッドに結び付いたビュー
        /// </summary>
        private static DataView GetDataView(DataGridView grid)
        {
            if (grid == null)
            {
                return null;
            }
            object source = grid.DataSource;
            var bs = source as BindingSource;
            if (bs != null)
            {
                // Behind a BindingSource, only a DataView list is accepted.
                return bs.List as DataView;
            }
            var table = source as DataTable;
            if (table != null)
            {
                // A DataTable bound directly is filtered through its DefaultView.
                return table.DefaultView;
            }
            return source as DataView;
        }

        /// <summary>
        /// この列の値の一覧（重複なし、昇順、空欄は末尾）
        /// </summary>
        private IEnumerable<string> GetDistinctValues(DataView view)
        {
            string name = OwningColumn.DataPropertyName;
            // A column with no DataPropertyName, or one the table lacks, gives an empty list, so
            // only ALL_ITEM is offered.
            if (view.Table == null || string.IsNullOrEmpty(name) || !view.Table.Columns.Contains(name))
            {
                return Enumerable.Empty<string>();
            }
            // Reads every non-deleted row of the table, not only the rows currently shown, so
            // values hidden by other columns' filters still appear. Convert.ToString turns DBNull
            // into an empty string.
            var values = view.Table.Rows.Cast<DataRow>()
                .Where(r => r.RowState != DataRowState.Deleted)
                .Select(r => Convert.ToString(r[name]))
                .ToList();
            // Non-empty values are de-duplicated and sorted, and BLANK_ITEM is appended if any row
            // is empty: "b", "a", "", "b" gives a, b, BLANK_ITEM.
            var result = values.Where(v => !string.IsNullOrEmpty(v)).Distinct().OrderBy(v => v).ToList();
            if (values.Any(v => string.IsNullOrEmpty(v)))
            {
                result.Add(BLANK_ITEM);
            }
            return result;
        }

        /// <summary>
        /// この列の絞り込み条件
        /// </summary>
        private string GetFilterExpression()
        {
            // The column name is bracketed with any "]" escaped as "\]", so names with spaces or
            // brackets stay valid in the expression.
            string column = "[" + OwningColumn.DataPropertyName.Replace("]", "\\]") + "]";
            if (string.IsNullOrEmpty(CurrentFilterValue))
            {
                // A blank filter matches null or empty text: for column Name it gives ([Name] IS
                // NULL OR CONVERT([Name], 'System.String') = '').
                return string.Format("({0} IS NULL OR CONVERT({0}, 'System.String') = '')", column);
            }
            // Compares as strings so numeric columns match the text shown in the list; single
            // quotes are doubled, so O'Neil becomes 'O''Neil'.
            return string.Format("CONVERT({0}, 'System.String') = '{1}'", column, CurrentFilterValue.Replace("'", "''"));
        }

        /// <summary>
        /// グリッドの全列の絞り込みをビューに設定する
        /// </summary>
        private static void ApplyFilter(DataGridView grid)
        {
            DataView view = GetDataView(grid);
            if (view == null)
            {
                return;
            }
            // Only filtered auto-filter headers with a bound property contribute, in column order.
            var filters = grid.Columns.Cast<DataGridViewColumn>()
                .Select(c => c.HeaderCell as DataGridViewAutoFilterColumnHeaderCell)
                .Where(c => c != null && c.Filtered && !string.IsNullOrEmpty(c.OwningColumn.DataPropertyName))
                .Select(c => c.GetFilterExpression())
                .ToList();
            // With no filters the string is empty, which removes all filtering.
            string filter = string.Join(" AND ", filters);

            var bs = grid.DataSource as BindingSource;
            if (bs != null)
            {
                // When the grid is bound through a BindingSource the filter is set there;
                // otherwise it goes straight to the view.
                bs.Filter = filter;
            }
            else
            {
                view.RowFilter = filter;
            }
        }

        #endregion
    }
}
