/*
 * Lists the symbols that share the target's Tag and location, read from the current work DB, in a
 * read-only grid. FormLoad sets the form title, queries the rows for the Tag and keeps only those
 * whose LocationNo equals the target's Location. It stores each row's page node id and handle in
 * the grid row's Tag. A double-click hands that pair to CrossPageTools.FocusPageSymbol, so
 * FormLoad must run first because it also sets _form.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;

namespace EVNETO.GUI
{
    /// <summary>
    /// 器具のクロスリファレンス（同じ記号名・設置場所のシンボル一覧）
    /// </summary>
    public partial class XrefSymbolControl : UserControl, IXrefBaseControl
    {
        /// <summary>
        /// Set by FormLoad; the double-click handler dereferences it without a null check.
        /// </summary>
        private FormXRef _form;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public XrefSymbolControl()
        {
            InitializeComponent();
        }

        /// <inheritdoc/>
        public void FormLoad(FormXRef form, PageSymbol target)
        {
            _form = form;
            form.Text = string.Format("クロスリファレンス [{0}]", target.Tag);

            var db = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            var addressTable = new AddressAreaTableData(db);
            DataTable table = db.Execute(SQLCreater.TagNo(target.Tag));

            gridXref.Rows.Clear();
            // A null target Location is compared as empty, and Convert.ToString turns a DBNull
            // LocationNo into an empty string, so such rows match each other.
            foreach (DataRow row in table.Rows.Cast<DataRow>().Where(r => Convert.ToString(r["LocationNo"]) == (target.Location ?? string.Empty)))
            {
                long pageNodeId = Convert.ToInt64(row["PageNodeID"]);
                string address = addressTable.QueryAddress(Convert.ToDouble(row["X"]), Convert.ToDouble(row["Y"]), pageNodeId);
                // Accepts both an integer 1 and a boolean true, which Convert.ToString gives as
                // "True"; any other value, including NULL, shows 子.
                bool isParent = Convert.ToString(row["IsParent"]) == "1" || Convert.ToString(row["IsParent"]) == bool.TrueString;

                int index = gridXref.Rows.Add(
                    Convert.ToString(row["PageNo"]),
                    address,
                    isParent ? "親" : "子",
                    Convert.ToString(row["Contact"]),
                    Convert.ToString(row["Maker"]),
                    Convert.ToString(row["CatalogNo"]));
                // The handler reads this pair back: page node id first, then handle.
                gridXref.Rows[index].Tag = new Tuple<long, string>(pageNodeId, Convert.ToString(row["Handle"]));
            }
        }

        /// <summary>
        /// ダブルクリックしたシンボルへ移動
        /// </summary>
        private void gridXref_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // RowIndex is -1 when the column header is double-clicked.
            if (e.RowIndex < 0)
            {
                return;
            }
            var item = gridXref.Rows[e.RowIndex].Tag as Tuple<long, string>;
            if (item == null)
            {
                return;
            }
            // Set before jumping, so the form ends with OK when it is shown as a dialog.
            _form.DialogResult = DialogResult.OK;
            new CrossPageTools().FocusPageSymbol(item.Item1, item.Item2);
        }
    }
}
