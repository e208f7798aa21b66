/*
 * Lets the user choose between an external and an internal cable block file. Assigning a path
 * shows it and enables its radio button only if the file exists at that moment. Load moves the
 * selection to internal when only internal is usable, and disables OK when neither is.
 */
using System;
using System.IO;
using EVNETO.GUI;

namespace EVNETO.Command.Cable
{
    /// <summary>
    /// ケーブルブロック（外線／内線）の選択
    /// </summary>
    public partial class FormSelectBlock : FormBase
    {
        /// <summary>
        /// 外線ケーブルのブロックファイル
        /// </summary>
        public string ExternalFile
        {
            set
            {
                txtExternal.Text = value;
                rdbExternal.Enabled = IsValidPath(value);
            }
        }

        /// <summary>
        /// 内線ケーブルのブロックファイル
        /// </summary>
        public string InternalFile
        {
            set
            {
                txtInternal.Text = value;
                rdbInternal.Enabled = IsValidPath(value);
            }
        }

        /// <summary>
        /// 選択したブロックファイル
        /// </summary>
        public string SelectedFile
        {
            // Any state other than internal checked falls back to the external text.
            get { return rdbInternal.Checked ? txtInternal.Text : txtExternal.Text; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormSelectBlock()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ブロックファイルが存在するか
        /// </summary>
        /// <param name="path">ブロックファイルのパス</param>
        /// <returns>true:存在する</returns>
        public bool IsValidPath(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        private void FormSelectBlock_Load(object sender, EventArgs e)
        {
            // External is checked by the designer, so without this step a missing external file
            // would leave a disabled button selected.
            if (!rdbExternal.Enabled && rdbInternal.Enabled)
            {
                rdbInternal.Checked = true;
            }
            btnOK.Enabled = rdbExternal.Enabled || rdbInternal.Enabled;
        }
    }
}
