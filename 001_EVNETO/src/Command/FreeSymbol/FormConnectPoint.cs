/*
 * Dialog for choosing the side (top, bottom, left or right) where a connection point goes. Insert
 * copies the four toggle buttons into HasTop, HasBottom, HasLeft and HasRight and closes with OK
 * only when at least one is checked; otherwise the dialog stays open. Close or Escape ends with
 * Cancel, and the properties keep whatever Insert last set, which is false if Insert was never
 * clicked.
 */
using System;
using System.Windows.Forms;
using EVNETO.GUI;

namespace EVNETO.Command.FreeSymbol
{
    public partial class FormConnectPoint : FormBase
    {
        public bool HasTop { get;private set; }
        public bool HasBottom { get; private set; }
        public bool HasLeft { get; private set; }
        public bool HasRight { get; private set; }

        public FormConnectPoint()
        {
            InitializeComponent();
        }

        private void btnInsertPnt_Click(object sender, EventArgs e)
        {

            this.HasTop = this.chkTop.Checked;
            this.HasBottom = this.chkBottom.Checked;
            this.HasLeft = this.chkLeft.Checked;
            this.HasRight = this.chkRight.Checked;
            
            if (!this.HasTop
            && !this.HasBottom
            && !this.HasLeft
            && !this.HasRight)
            {
                return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
