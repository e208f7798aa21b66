/*
 * Text-entry dialog: the caller sets Label and optionally InputText, shows it modally and reads
 * InputText after OK. Both properties pass straight through to the label and text box.
 */
using System.Windows.Forms;

namespace EVNETO.Catalog
{
    /// <summary>
    /// 文字列入力ダイアログ
    /// </summary>
    public partial class InputBox : Form
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InputBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 入力欄の説明
        /// </summary>
        public string Label
        {
            get { return lblInput.Text; }
            set { lblInput.Text = value; }
        }

        /// <summary>
        /// 入力された文字列
        /// </summary>
        public string InputText
        {
            get { return txtInput.Text; }
            set { txtInput.Text = value; }
        }
    }
}
