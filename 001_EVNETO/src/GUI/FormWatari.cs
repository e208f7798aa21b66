/*
 * Fills a dialog grid with one row per signal code, listing the addresses where that code appears,
 * from the rows of a cross-reference query. Consecutive rows sharing a code are merged into one
 * grid row. Double-clicking a grid row stores its code in SignalCode and closes the dialog with
 * OK.
 */
using EVNETO.Common.IJEApp;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.GUI
{
	public partial class FormWatari : FormBase
	{
		public string SignalCode { get; set; }

		public FormWatari()
		{
			InitializeComponent();

			var tableWatari = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Execute(Common.SQLite.SQLCreater.WatariXref());
			SystemManager.Instance.LOGGER.DebugFormat("呼び合いコード検索 : count={0}", tableWatari.Rows.Count);

			if (tableWatari.Rows.Count == 0)
			{
				return;
			}

			var db = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
			var table = new PageObject.AddressAreaTableData(db);

			// Seeded from the first row so the first iteration does not add an empty row.
			string signalCode = tableWatari.Rows[0]["SignalCode"].ToString(); // コード比較用
			string getCode = signalCode;
			string address;

			string arrivalAddress = "";
			string departureAddress = "";

			for (int i = 0; i < tableWatari.Rows.Count; i++)
			{
				var pageID = tableWatari.Rows[i].Field<Int64>("PageNodeID");
				var x = tableWatari.Rows[i].Field<double>("X");
				var y = tableWatari.Rows[i].Field<double>("Y");
				address = table.QueryAddress(x, y, pageID);

				getCode = tableWatari.Rows[i]["SignalCode"].ToString();
				
				SystemManager.Instance.LOGGER.DebugFormat("呼び合いコード : code={0}, address={1}", getCode, address);

				// A change of code adds the previous group to the grid. For codes A, A, B, row A
				// is added when the third row is read. Grouping only works if rows with equal
				// codes come back adjacent.
				if (signalCode != getCode)
				{
					SystemManager.Instance.LOGGER.DebugFormat("行追加 : code={0}, arrival={1}, departure={2}", signalCode, arrivalAddress, departureAddress);

					this.gridWatari.Rows.Add(signalCode, arrivalAddress, departureAddress);

					arrivalAddress = "";
					departureAddress = "";

					signalCode = getCode;
				}

				// Rows with IsDeparture 1 fill the second column and all others the third. Each
				// column joins its addresses with ", ", as in "a, b".
				if (int.Parse(tableWatari.Rows[i]["IsDeparture"].ToString()) == 1)
				{
					if (arrivalAddress.Length == 0)
					{
						arrivalAddress += address;
					} 
					else
					{
						arrivalAddress += ", " + address;
					}
				}
				else
				{
					if (departureAddress.Length == 0)
					{
						departureAddress += address;
					}
					else
					{
						departureAddress += ", " + address;
					}
				}
			}

			// Adds the group left over after the loop, unless both of its lists are empty.
			if (!(string.IsNullOrEmpty(arrivalAddress) && string.IsNullOrEmpty(departureAddress)))
			{
				SystemManager.Instance.LOGGER.DebugFormat("行追加（最終行） : code={0}, arrival={1}, departure={2}", signalCode, arrivalAddress, departureAddress);

				this.gridWatari.Rows.Add(signalCode, arrivalAddress, departureAddress);
			}
		}

		private void gridWatari_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			// A negative RowIndex means the header was double-clicked.
			if (e.RowIndex < 0 || this.gridWatari.SelectedRows.Count == 0)
			{
				return;
			}

			this.SignalCode = this.gridWatari["ColumnCode", this.gridWatari.SelectedRows[0].Index].Value.ToString();
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
