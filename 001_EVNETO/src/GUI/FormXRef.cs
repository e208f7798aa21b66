/*
 * Shows a cross-reference list control in a form: the constructor docks it into pnlControl when it
 * is a WinForms Control, and loading the form passes the form and the selected PageSymbol to the
 * control.
 */
using System;
using EVNETO.PageObject;

namespace EVNETO.GUI
{
    /// <summary>
    /// クロスリファレンス
    /// </summary>
    public partial class FormXRef : FormBase
    {
        private readonly IXrefBaseControl _control;
        private readonly PageSymbol _target;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="control">一覧を表示するコントロール</param>
        /// <param name="target">選択されたページシンボル</param>
        public FormXRef(IXrefBaseControl control, PageSymbol target)
        {
            InitializeComponent();
            _control = control;
            _target = target;

            // A control that is not a WinForms Control is still called at load but is never added
            // to the panel.
            var ctrl = control as System.Windows.Forms.Control;
            if (ctrl != null)
            {
                ctrl.Dock = System.Windows.Forms.DockStyle.Fill;
                pnlControl.Controls.Add(ctrl);
            }
        }

        private void FormXRef_Load(object sender, EventArgs e)
        {
            _control.FormLoad(this, _target);
        }
    }
}
