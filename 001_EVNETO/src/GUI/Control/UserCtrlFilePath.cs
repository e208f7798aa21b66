/*
 * A path picker made of a text box and a browse button, where the control's Tag chooses whether
 * the button opens a file dialog filtered for that kind or a folder dialog. The chosen path is
 * written into the text box, which callers read or set through PathText. A cancelled dialog leaves
 * the text unchanged, and any existing text is handed to the dialog before it opens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;

namespace EVNETO.GUI.Control
{
    public partial class UserCtrlFilePath : UserControl
    {
        public UserCtrlFilePath()
        {
            InitializeComponent();
        }


        /// <summary>
        /// TextBoxのテキスト
        /// </summary>
        public string PathText
        {
            get { return this.txtBox.Text; }
            set { this.txtBox.Text = value; }
        }

        /// <summary>
        /// TextBoxの文字色を変更
        /// </summary>
        public Color PathForeColor
        {
            get { return this.txtBox.ForeColor; }
            set { this.txtBox.ForeColor = value; }
        }

        public TextBox TextBox
        {
            get { return this.txtBox; }
        }

        private void btnRef_Click(object sender, EventArgs e)
        {
            // Tag must be set to the kind; values other than SQLITE, DWG and FOLDER fall to the
            // default case, and the button then does nothing.
            string type = this.Tag.ToString();

            switch (type)
            {
                case "SQLITE":
                case "DWG":

                    if (false == string.IsNullOrEmpty(this.txtBox.Text))
                    {
                        EVNETO.Common.Utility.ControlUtility.SeedFileDialog(this.fileDialog, this.txtBox.Text);
                    }
                    // The filter is looked up with the same Tag string, so each file kind needs an
                    // entry in that table.
                    this.fileDialog.Filter = AppConstants.Paths.Filter[type];

                    if (this.fileDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        this.txtBox.Text = this.fileDialog.FileName;
                    }

                    break;


                case "FOLDER":
                    if (false == string.IsNullOrEmpty(this.txtBox.Text))
                    {
                        this.folderDialog.SelectedPath = this.txtBox.Text;
                    }

                    if (this.folderDialog.ShowDialog(this) == DialogResult.OK)
                    {
                        this.txtBox.Text = folderDialog.SelectedPath;
                    }

                    break;

                default:
                    break;
            }
        }

    }
}
