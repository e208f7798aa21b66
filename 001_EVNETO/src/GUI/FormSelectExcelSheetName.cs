/*
 * Lists the given sheet names, preselects the first, and returns the highlighted one through
 * SelectName; double-clicking a name closes the dialog with OK.
 */
using System.Collections.Generic;

namespace EVNETO.GUI
{
    /// <summary>
    /// Excelシートの選択
    /// </summary>
    public partial class FormSelectExcelSheetName : FormBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sheetNames">シート名の一覧</param>
        public FormSelectExcelSheetName(List<string> sheetNames)
        {
            InitializeComponent();
            foreach (string name in sheetNames)
            {
                lstSheet.Items.Add(name);
            }
            if (lstSheet.Items.Count > 0)
            {
                lstSheet.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 選択したシート名
        /// </summary>
        public string SelectName
        {
            // Null when nothing is selected, for example when the list was empty.
            get { return lstSheet.SelectedItem as string; }
        }

        private void lstSheet_DoubleClick(object sender, System.EventArgs e)
        {
            // Setting DialogResult closes a modal dialog; it is set only while an item is
            // selected.
            if (SelectName != null)
            {
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }
    }
}
