/*
 * Lets the user pick one pattern from the .dwg files in the pattern folder. On load the list is
 * filled with the file names minus their extension, sorted, and the first entry is selected; OK is
 * enabled only when at least one entry exists. A double-click on a selected item closes the dialog
 * with OK, and the caller then reads SelectedPatternBox.
 */
using System;
using System.IO;
using System.Linq;

namespace EVNETO.Command.PatternBox
{
    /// <summary>
    /// パターンボックス配置（パターンの選択）
    /// </summary>
    public partial class FormInsertPatternBox : EVNETO.GUI.FormBase
    {
        /// <summary>
        /// 選択したパターン名
        /// </summary>
        public string SelectedPatternBox
        {
            get { return lstPattern.SelectedItem as string; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormInsertPatternBox()
        {
            InitializeComponent();
        }

        private void FormInsertPatternBox_Load(object sender, EventArgs e)
        {
            // パターンフォルダのパターンファイル一覧
            string dir = CmdPatternBox.GetPatternDirectory();
            if (Directory.Exists(dir))
            {
                // Only bare names are kept, ordered by the default string comparer, so the list
                // order does not depend on the order the file system returns.
                var names = Directory.GetFiles(dir, "*.dwg")
                                     .Select(f => Path.GetFileNameWithoutExtension(f))
                                     .OrderBy(n => n);
                foreach (string name in names)
                {
                    lstPattern.Items.Add(name);
                }
            }
            // A missing folder or a folder with no .dwg files leaves the list empty, so nothing is
            // selected and SelectedPatternBox stays null.
            if (lstPattern.Items.Count > 0)
            {
                lstPattern.SelectedIndex = 0;
            }
            btnOK.Enabled = lstPattern.Items.Count > 0;
        }

        private void lstPattern_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking empty space with nothing selected leaves the dialog open.
            if (SelectedPatternBox != null)
            {
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }
    }
}
