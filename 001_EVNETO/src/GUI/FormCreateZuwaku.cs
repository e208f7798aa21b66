/*
 * Edits a drawing-frame layout held in a ZuwakuInfo and writes it back when OK is clicked. On
 * load, the paper-size list is filled from profile entries, and every numeric control is set from
 * the current _zuwaku with each value clamped to the control's range. Picking a paper entry copies
 * its width and height into the size controls. The radio handlers re-enable only the inputs that
 * fit the chosen mode. OK copies the controls into the same _zuwaku and derives, for each axis,
 * the cell size from the count or the count from the cell size.
 */
using System;
using System.Linq;
using EVNETO.Common.Ini;
using EVNETO.PageObject;

namespace EVNETO.GUI
{
    /// <summary>
    /// 図枠作成（OKで図枠情報に反映する）
    /// </summary>
    public partial class FormCreateZuwaku : FormBase
    {
        private ZuwakuInfo _zuwaku = new ZuwakuInfo();

        /// <summary>
        /// 図枠情報
        /// </summary>
        public ZuwakuInfo Zuwaku
        {
            get { return _zuwaku; }
            // Null is replaced by a fresh object so _zuwaku is never null, because Load and OK
            // dereference it without checks.
            set { _zuwaku = value ?? new ZuwakuInfo(); }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormCreateZuwaku()
        {
            InitializeComponent();
        }

        private void FormCreateZuwaku_Load(object sender, EventArgs e)
        {
            // 用紙サイズ一覧（名称,幅,高さ）
            foreach (string item in new ProfileIO(null).zuwakuItem.Zuwaku)
            {
                // Entries with fewer than three comma-separated fields are skipped; the raw line
                // is added as the item text, and cmbPaper_SelectedIndexChanged splits it again.
                string[] items = item.Split(',');
                if (items.Length >= 3)
                {
                    cmbPaper.Items.Add(item);
                }
            }

            SetValue(numPaperW, _zuwaku.PaperWidth);
            SetValue(numPaperH, _zuwaku.PaperHeight);
            SetValue(numMarginTop, _zuwaku.MarginTop);
            SetValue(numMarginBottom, _zuwaku.MarginBottom);
            SetValue(numMarginLeft, _zuwaku.MarginLeft);
            SetValue(numMarginRight, _zuwaku.MarginRight);
            SetCheck(gBoxAddressLine, (int)_zuwaku.AddressLine);

            SetCheck(pnlColType, (int)_zuwaku.ColNumberFlg);
            // True is passed as index 0 and false as index 1.
            SetCheck(pnlColSelect, _zuwaku.SelectCountTypeCol ? 0 : 1);
            SetValue(numColCount, _zuwaku.ColCount);
            SetValue(numColWidth, _zuwaku.AddressWidth);

            SetCheck(pnlRowType, (int)_zuwaku.RowNumberFlg);
            SetCheck(pnlRowSelect, _zuwaku.SelectCountTypeRow ? 0 : 1);
            SetValue(numRowCount, _zuwaku.RowCount);
            SetValue(numRowHeight, _zuwaku.AddressHeigh);

            txtNoAddressNumber.Text = _zuwaku.NoAddressNumber;
            txtNoAddressString.Text = _zuwaku.NoAddressString;

            // Runs after all radios are set, so the enabled states match the loaded values rather
            // than the designer defaults.
            UpdateControl();
        }

        private static void SetValue(System.Windows.Forms.NumericUpDown num, double value)
        {
            // Assigning an out-of-range Value to NumericUpDown throws, so the value is clamped
            // first; for example, 1500 into a control with Maximum 1000 becomes 1000.
            num.Value = Math.Max(num.Minimum, Math.Min(num.Maximum, (decimal)value));
        }

        private void cmbPaper_SelectedIndexChanged(object sender, EventArgs e)
        {
            // With nothing selected, Convert.ToString gives an empty string, which splits into one
            // field and fails the length check.
            string[] items = Convert.ToString(cmbPaper.SelectedItem).Split(',');
            double w, h;
            // If either number fails to parse, the current width and height stay as they are.
            if (items.Length >= 3 && double.TryParse(items[1], out w) && double.TryParse(items[2], out h))
            {
                SetValue(numPaperW, w);
                SetValue(numPaperH, h);
            }
        }

        private void rdb_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControl();
        }

        /// <summary>
        /// 画面制御
        /// </summary>
        private void UpdateControl()
        {
            // The column group is enabled in both the row-and-column mode and the column-only
            // mode, and the row group likewise.
            bool isCol = rdbAddressRowCol.Checked || rdbAddressCol.Checked;
            bool isRow = rdbAddressRowCol.Checked || rdbAddressRow.Checked;
            gBoxCol.Enabled = isCol;
            gBoxRow.Enabled = isRow;
            // For each axis only the input matching the selected way of specifying it can be
            // edited.
            numColCount.Enabled = rdbColCount.Checked;
            numColWidth.Enabled = rdbColWidth.Checked;
            numRowCount.Enabled = rdbRowCount.Checked;
            numRowHeight.Enabled = rdbRowHeight.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            _zuwaku.PaperWidth = (double)numPaperW.Value;
            _zuwaku.PaperHeight = (double)numPaperH.Value;
            _zuwaku.MarginTop = (double)numMarginTop.Value;
            _zuwaku.MarginBottom = (double)numMarginBottom.Value;
            _zuwaku.MarginLeft = (double)numMarginLeft.Value;
            _zuwaku.MarginRight = (double)numMarginRight.Value;
            _zuwaku.AddressLine = (ZuwakuInfo.AddressLineType)GetCheck(gBoxAddressLine);

            // Usable area inside the margins; for example, paper width 420 with left and right
            // margins of 10 gives w = 400.
            double w = _zuwaku.PaperWidth - _zuwaku.MarginLeft - _zuwaku.MarginRight;
            double h = _zuwaku.PaperHeight - _zuwaku.MarginTop - _zuwaku.MarginBottom;

            // 列：個数指定なら幅を、幅指定なら個数を算出する
            _zuwaku.ColNumberFlg = (ZuwakuInfo.NumberType)GetCheck(pnlColType);
            _zuwaku.SelectCountTypeCol = rdbColCount.Checked;
            if (_zuwaku.SelectCountTypeCol)
            {
                _zuwaku.ColCount = (int)numColCount.Value;
                // A count of 8 with w = 400 gives a width of 50; a count of 0 gives width 0
                // instead of dividing by zero.
                _zuwaku.AddressWidth = (_zuwaku.ColCount > 0) ? w / _zuwaku.ColCount : 0;
            }
            else
            {
                _zuwaku.AddressWidth = (double)numColWidth.Value;
                // A width of 30 with w = 400 gives floor(13.33) = 13 columns; the leftover 10 is
                // not used.
                _zuwaku.ColCount = (_zuwaku.AddressWidth > 0) ? (int)Math.Floor(w / _zuwaku.AddressWidth) : 0;
            }

            // 行：個数指定なら高さを、高さ指定なら個数を算出する
            _zuwaku.RowNumberFlg = (ZuwakuInfo.NumberType)GetCheck(pnlRowType);
            _zuwaku.SelectCountTypeRow = rdbRowCount.Checked;
            if (_zuwaku.SelectCountTypeRow)
            {
                _zuwaku.RowCount = (int)numRowCount.Value;
                // Same rule as the columns, using the usable height h.
                _zuwaku.AddressHeigh = (_zuwaku.RowCount > 0) ? h / _zuwaku.RowCount : 0;
            }
            else
            {
                _zuwaku.AddressHeigh = (double)numRowHeight.Value;
                // Rounds down like the column count, so the rows never exceed the usable height.
                _zuwaku.RowCount = (_zuwaku.AddressHeigh > 0) ? (int)Math.Floor(h / _zuwaku.AddressHeigh) : 0;
            }

            _zuwaku.NoAddressNumber = txtNoAddressNumber.Text;
            _zuwaku.NoAddressString = txtNoAddressString.Text;
        }
    }
}
