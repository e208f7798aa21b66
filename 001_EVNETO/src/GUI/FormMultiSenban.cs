/*
 * A dialog that collects numbering and placement options. SetCurrentNumber pushes the start number
 * and counting base into the controls, and callers read the other choices back through read-only
 * properties that wrap individual controls. btnOK_Click packs the header, number and footer text,
 * the unit value and the three increment flags into NumberCreator, so callers should read
 * NumberCreator after the dialog closes with OK.
 */
using System;
using EVNETO.Common.Number;
using EVNETO.Common.Utility;

namespace EVNETO.GUI
{
    /// <summary>
    /// 複相線番配置
    /// </summary>
    public partial class FormMultiSenban : FormBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormMultiSenban()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 開始番号と進数（0:8進 1:10進 2:16進 3:アルファベット）を設定
        /// </summary>
        /// <param name="start">開始番号</param>
        /// <param name="countup">進数</param>
        public void SetCurrentNumber(int start, int countup)
        {
            txtNumber.Text = start.ToString();
            // countup is passed as the group-box index that GetCountUp later reads back through
            // GetCheck on the same group box.
            SetCheck(gBoxCountup, countup);
        }

        /// <summary>
        /// 進数（0:8進 1:10進 2:16進 3:アルファベット）
        /// </summary>
        public int GetCountUp()
        {
            return GetCheck(gBoxCountup);
        }

        /// <summary>文字高さ（0以下は変更しない）</summary>
        public double TextHeight
        {
            get { return (double)numTextHeight.Value; }
            // The value is clamped to the control's Minimum..Maximum before assignment, because
            // NumericUpDown.Value throws for out-of-range values; with a range of 0 to 100,
            // setting 250 stores 100.
            set { numTextHeight.Value = Math.Max(numTextHeight.Minimum, Math.Min(numTextHeight.Maximum, (decimal)value)); }
        }

        /// <summary>角度を指定するか</summary>
        public bool IsRotate
        {
            get { return chkRotate.Checked; }
        }

        /// <summary>指定角度（ラジアン）</summary>
        public double RotateRadian
        {
            // The degree value is converted on every read, whether or not IsRotate is checked; 90
            // degrees gives about 1.5708.
            get { return MathUtility.DegreeToRadian((double)numRotate.Value); }
        }

        /// <summary>線番配置位置（0:クリックした位置 1:配線の中央 2:配線の端点）</summary>
        public int Position
        {
            get { return GetCheck(gBoxPosition); }
        }

        /// <summary>確定線番にするか</summary>
        public bool IsKakutei
        {
            get { return chkKakutei.Checked; }
        }

        /// <summary>ページ内の順序で番号を振るか</summary>
        public bool UsePageOrder
        {
            get { return chkUsePageOrder.Checked; }
        }

        /// <summary>既存の線番を上書きするか</summary>
        public bool IsOverwrite
        {
            get { return chkOverwrite.Checked; }
        }

        /// <summary>確定線番をスキップするか</summary>
        public bool SkipKakutei
        {
            get { return chkSkipKakutei.Checked; }
        }

        /// <summary>番号生成（OK後に有効）</summary>
        public MultiDecoratedNumberCreator NumberCreator { get; private set; }

        private void chkRotate_CheckedChanged(object sender, EventArgs e)
        {
            // The angle can only be edited while rotation is checked.
            numRotate.Enabled = chkRotate.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // numUnit's decimal value is truncated to int, and each increment flag is copied from
            // its own checkbox.
            NumberCreator = new MultiDecoratedNumberCreator(txtHeader.Text, txtNumber.Text, txtFooter.Text, (int)numUnit.Value)
            {
                IncrementHeader = chkIncHeader.Checked,
                IncrementNumber = chkIncNumber.Checked,
                IncrementFooter = chkIncFooter.Checked,
            };
        }
    }
}
