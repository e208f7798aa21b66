/*
 * Collects a location name and an optional boundary symbol, meaning a type and a drawing file, for
 * the caller to read after the dialog closes. On load, the combo is filled with location numbers
 * from the current work database; the user can still type a new name. Choosing "none" disables the
 * path controls. Browsing accepts a file only after it passes validation for the symbol type
 * selected at that moment.
 */
using System;
using System.Data;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Ini;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;

namespace EVNETO.GUI
{
    /// <summary>
    /// ロケーション入力
    /// </summary>
    public partial class FormLocation : FormBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormLocation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ロケーション名
        /// </summary>
        public string GetLocation()
        {
            return cmbLocation.Text;
        }

        /// <summary>
        /// 境界シンボルのファイルパス（境界シンボル無しは空文字）
        /// </summary>
        public string GetSymbolPath()
        {
            // The path text is ignored while "none" is selected, even if a file was chosen
            // earlier.
            return rdbNone.Checked ? string.Empty : txtSymbolPath.Text;
        }

        /// <summary>
        /// 境界シンボルの種類（端子／コネクタ、無しは空文字）
        /// </summary>
        public string GetBoundarySymbolType()
        {
            if (rdbTanshi.Checked)
            {
                return LocBoxBoundarySymbolManager.SymbolTypeTanshi;
            }
            if (rdbConnector.Checked)
            {
                return LocBoxBoundarySymbolManager.SymbolTypeConnector;
            }
            // Reached only when neither symbol radio is checked, which is when rdbNone is
            // selected.
            return string.Empty;
        }

        private void FormLocation_Load(object sender, EventArgs e)
        {
            // 登録済みのロケーション
            DataTable dt = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Execute(SQLCreater.LocationList(-1));
            foreach (DataRow row in dt.Rows)
            {
                // Each row's LocationNo value becomes one combo item.
                cmbLocation.Items.Add(Convert.ToString(row["LocationNo"]));
            }
            UpdateControl();
        }

        /// <summary>
        /// All three symbol radios share this handler, so it runs for both the radio being
        /// unchecked and the one being checked.
        /// </summary>
        private void rdbSymbolType_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControl();
        }

        private void UpdateControl()
        {
            txtSymbolPath.Enabled = !rdbNone.Checked;
            btnSymbolPath.Enabled = !rdbNone.Checked;
        }

        /// <summary>
        /// 境界シンボルファイルの選択
        /// </summary>
        private void btnSymbolPath_Click(object sender, EventArgs e)
        {
            // With no path yet, the dialog opens in the profile's symbol folder with an empty file
            // name; otherwise the current path is handed to SeedFileDialog.
            if (string.IsNullOrEmpty(txtSymbolPath.Text))
            {
                selectSymbolPath.InitialDirectory = new ProfileIO(null).pathItem.Symbol;
                selectSymbolPath.FileName = "";
            }
            else
            {
                EVNETO.Common.Utility.ControlUtility.SeedFileDialog(selectSymbolPath, txtSymbolPath.Text);
            }
            if (selectSymbolPath.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }
            string errorText = string.Empty;
            // On failure, an error is shown and the previously accepted path is kept.
            if (!LocBoxBoundarySymbolManager.ValidateSymbolFile(selectSymbolPath.FileName, GetBoundarySymbolType(), ref errorText))
            {
                EVNETO.Common.Interaction.Message.Error(errorText);
                return;
            }
            txtSymbolPath.Text = selectSymbolPath.FileName;
        }
    }
}
