/*
 * Dialog for registering a pattern: it collects a trimmed pattern name and whether the frame is
 * included. OK stays disabled until the trimmed name is non-empty, rechecked on every text change.
 */
using System;

namespace EVNETO.Command.PatternBox
{
    /// <summary>
    /// パターンボックス登録
    /// </summary>
    public partial class FormPatternBox : EVNETO.GUI.FormBase
    {
        /// <summary>
        /// パターン名
        /// </summary>
        public string PatternName
        {
            // Trimmed, so "  A " gives "A" and a name made only of spaces counts as empty.
            get { return txtPatternName.Text.Trim(); }
        }

        /// <summary>
        /// 枠線もパターンに含めるか
        /// </summary>
        public bool DrawFrame
        {
            get { return chkDrawFrame.Checked; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormPatternBox()
        {
            InitializeComponent();
            // The text box starts empty and TextChanged has not fired yet, so OK must be disabled
            // here explicitly.
            btnOK.Enabled = false;
        }

        private void txtPatternName_TextChanged(object sender, EventArgs e)
        {
            // 名称が空の場合は登録できない
            btnOK.Enabled = !string.IsNullOrEmpty(PatternName);
        }
    }
}
