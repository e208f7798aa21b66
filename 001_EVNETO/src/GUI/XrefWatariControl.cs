/*
 * Lists every watari symbol sharing the target's signal code, read from the current work DB, in a
 * read-only grid. A target that is not a WatariSymbol, or has no code, is queried with an empty
 * code. Each row keeps its page node id and handle in the row Tag. Unlike the symbol list there is
 * no location filter. A double-click passes that pair to CrossPageTools.FocusPageSymbol, so it
 * relies on FormLoad having set _form.
 */
using System;
using System.Data;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;

namespace EVNETO.GUI
{
    /// <summary>
    /// 渡りシンボルのクロスリファレンス（同じ呼び合いコードの渡りシンボル一覧）
    /// </summary>
    public partial class XrefWatariControl : UserControl, IXrefBaseControl
    {
        /// <summary>
        /// Assigned in FormLoad and used unchecked by the double-click handler.
        /// </summary>
        private FormXRef _form;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public XrefWatariControl()
        {
            InitializeComponent();
        }

        /// <inheritdoc/>
        public void FormLoad(FormXRef form, PageSymbol target)
        {
            _form = form;
            var watari = target as WatariSymbol;
            // Falls back to an empty string both when the cast fails and when SignalCode is null.
            string signalCode = (watari != null ? watari.SignalCode : null) ?? string.Empty;
            form.Text = string.Format("クロスリファレンス [{0}]", signalCode);

            var db = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            var addressTable = new AddressAreaTableData(db);
            DataTable table = db.Execute(SQLCreater.SignalCode(signalCode));

            gridXref.Rows.Clear();
            foreach (DataRow row in table.Rows)
            {
                long pageNodeId = Convert.ToInt64(row["PageNodeID"]);
                string address = addressTable.QueryAddress(Convert.ToDouble(row["X"]), Convert.ToDouble(row["Y"]), pageNodeId);
                // "1" covers an integer column and "True" a boolean one; anything else, NULL
                // included, is shown as 着.
                bool isDeparture = Convert.ToString(row["IsDeparture"]) == "1" || Convert.ToString(row["IsDeparture"]) == bool.TrueString;

                int index = gridXref.Rows.Add(
                    isDeparture ? "発" : "着",
                    Convert.ToString(row["PageNo"]),
                    address,
                    Convert.ToString(row["Description"]));
                // Read back by the handler as page node id and handle.
                gridXref.Rows[index].Tag = new Tuple<long, string>(pageNodeId, Convert.ToString(row["Handle"]));
            }
        }

        /// <summary>
        /// ダブルクリックしたシンボルへ移動
        /// </summary>
        private void gridXref_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header double-clicks report RowIndex -1.
            if (e.RowIndex < 0)
            {
                return;
            }
            var item = gridXref.Rows[e.RowIndex].Tag as Tuple<long, string>;
            if (item == null)
            {
                return;
            }
            // Set before focusing the symbol, so a dialog-shown form closes with OK.
            _form.DialogResult = DialogResult.OK;
            new CrossPageTools().FocusPageSymbol(item.Item1, item.Item2);
        }
    }
}
