/*
 * Edits a line-number style: assigning Senban loads it into the embedded control, and OK replaces
 * it with the control's values.
 */
using System;
using EVNETO.ProjectObject;

namespace EVNETO.GUI
{
    /// <summary>
    /// 線番リセット
    /// </summary>
    public partial class FormSenbanReset : FormBase
    {
        private StyleLineNumber _senban;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormSenbanReset()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 線番スタイル（OK後は画面で設定した値）
        /// </summary>
        public StyleLineNumber Senban
        {
            get { return _senban; }
            set
            {
                _senban = value;
                // The control is filled at assignment, so Senban must be set before the dialog is
                // shown.
                ctlSenban.SetFormItem(value);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            _senban = ctlSenban.GetFormItem();
        }
    }
}
