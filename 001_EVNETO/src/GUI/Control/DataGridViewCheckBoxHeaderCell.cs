/*
 * Column header cell that draws a check box at its center and toggles it on click. Paint records
 * where the box was drawn relative to the cell, and OnMouseClick tests the click position, also
 * cell-relative, against that rectangle. A hit flips the state, raises OnCheckBoxClicked with the
 * column index and the new state, and repaints the cell.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace EVNETO.GUI.Control
{
    /// <summary>
    /// チェックボックスを持つ列ヘッダーセル
    /// </summary>
    public class DataGridViewCheckBoxHeaderCell : DataGridViewColumnHeaderCell
    {
        /// <summary>
        /// ヘッダーのチェックボックスがクリックされた時に発生する
        /// </summary>
        public event CheckBoxClickedHandler OnCheckBoxClicked;

        /// <summary>チェック状態</summary>
        private bool _checked = false;

        /// <summary>直近に描画したチェックボックスの位置（セル内の座標）</summary>
        private Rectangle _checkBoxBounds = Rectangle.Empty;

        /// <inheritdoc/>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
                errorText, cellStyle, advancedBorderStyle, paintParts);

            // セル中央にチェックボックスを描画
            Size size = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.UncheckedNormal);
            var location = new Point(
                cellBounds.X + (cellBounds.Width - size.Width) / 2,
                cellBounds.Y + (cellBounds.Height - size.Height) / 2);
            // Stored relative to the cell to match e.Location: a cell at (100,0) sized 80×24 with
            // a 13×13 glyph draws at (133,5) and stores (33,5,13,13).
            _checkBoxBounds = new Rectangle(location.X - cellBounds.X, location.Y - cellBounds.Y, size.Width, size.Height);
            CheckBoxRenderer.DrawCheckBox(graphics, location, _checked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal);
        }

        /// <inheritdoc/>
        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            // Before the first paint the bounds are empty, so clicks never toggle.
            if (_checkBoxBounds.Contains(e.Location))
            {
                _checked = !_checked;
                OnCheckBoxClicked?.Invoke(e.ColumnIndex, _checked);
                if (DataGridView != null)
                {
                    DataGridView.InvalidateCell(this);
                }
            }
            // Base handling runs for every click, including hits on the box.
            base.OnMouseClick(e);
        }
    }
}
