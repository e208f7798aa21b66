/*
 * Keeps the rows of a diff error list per category (parts, connection, terminal, device, cable)
 * and shows one category at a time in a grid, chosen by five button-style radio buttons. AddItem
 * rebuilds every row that belongs to one database path from a set of changed symbols, while Clear
 * and RemovePageItem drop rows. Each of these, like a radio change, leads to Update, which binds
 * the grid to a new BindingList wrapped around the chosen category list. Because the BindingList
 * wraps the list rather than copying it, rows removed through the grid, as Apply does, also leave
 * the field list. The two button columns send a row to Apply, which applies it and removes it, or
 * to the item's MoveTo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.DBManager
{
	public partial class UserCtrlErrorBox : UserControl
	{
		/// <summary>
		/// Names of the two button columns that Update appends; OnCellContentClick dispatches on
		/// these names.
		/// </summary>
		const string ApplyButtonColumnName = "Apply";
		const string DisplayButtonColumnName = "Display";

		/// <summary>
		/// One list per category. Every item carries a DBPath, so rows from several project
		/// databases can sit side by side and be replaced one database at a time.
		/// </summary>
		List<ErrorBoxItemParts> _partsItems = new List<ErrorBoxItemParts>();
		List<ErrorBoxItemConnection> _connectionItems = new List<ErrorBoxItemConnection>();
		List<ErrorBoxItemTerminal> _terminalItems = new List<ErrorBoxItemTerminal>();
		List<ErrorBoxItemDevice> _deviceItems = new List<ErrorBoxItemDevice>();
		List<ErrorBoxItemCable> _cableItems = new List<ErrorBoxItemCable>();
		/// <summary>
		/// Bound only in Load. Update then replaces the grid source with its own list, and the rest
		/// of the class reads rows through grid.DataSource.
		/// </summary>
		BindingList<ErrorBoxItem> _bindingList;

		public UserCtrlErrorBox()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A symbol whose Status is not None adds one row to each of the parts, device and cable
		/// lists whose category appears in its report handles, so one symbol can give several rows.
		/// Net list and terminal-block handles instead give one row per from-to entry. Example: an
		/// unchanged symbol with two entries, one changed and one not, gives one row carrying the
		/// entry's status. If the symbol itself changed, it gives two rows, and the unchanged entry
		/// takes the symbol's status.
		/// </summary>
		internal void AddItem(string projDBPath, IEnumerable<ChangedSymbol> projDiff)
		{
			// Removing first makes a repeated call for the same path replace its rows instead of
			// duplicating them.
			_partsItems.RemoveAll(x => x.DBPath == projDBPath);
			_connectionItems.RemoveAll(x => x.DBPath == projDBPath);
			_terminalItems.RemoveAll(x => x.DBPath == projDBPath);
			_deviceItems.RemoveAll(x => x.DBPath == projDBPath);
			_cableItems.RemoveAll(x => x.DBPath == projDBPath);
			foreach (var sym in projDiff)
			{
				if (sym.Status != ObjectDiff.eState.None)
				{
					if (sym.ReportHandles.Any(x => x.Category == ProjectObject.SheetAttribute.Category.Buhin || x.Category == ProjectObject.SheetAttribute.Category.BuhinShukei))
					{
						var item = new ErrorBoxItemParts(sym);
						_partsItems.Add(item);
					}
					if (sym.ReportHandles.Any(x => x.Category == ProjectObject.SheetAttribute.Category.DeviceList))
					{
						var item = new ErrorBoxItemDevice(sym);
						_deviceItems.Add(item);
					}
					if (sym.ReportHandles.Any(x => x.Category == ProjectObject.SheetAttribute.Category.CableList))
					{
						var item = new ErrorBoxItemCable(sym);
						_cableItems.Add(item);
					}
				}
				// Checked even when sym.Status is None, because a from-to entry can change on its
				// own.
				if (sym.ReportHandles.Any(x => x.Category == ProjectObject.SheetAttribute.Category.NetList))
				{
					foreach (var fromTo in sym.FromToList)
					{
						var curStatus = fromTo.Status;
						if (curStatus != ObjectDiff.eState.None || sym.Status != ObjectDiff.eState.None)
						{
							var item = new ErrorBoxItemConnection(sym, fromTo);
							if (curStatus == ObjectDiff.eState.None) curStatus = sym.Status;
							item.Status = curStatus;
							_connectionItems.Add(item);
						}
					}
				}
				if (sym.ReportHandles.Any(x => x.Category == ProjectObject.SheetAttribute.Category.Tanshidai))
				{
					foreach (var fromTo in sym.FromToList)
					{
						var curStatus = fromTo.Status;
						if (curStatus != ObjectDiff.eState.None || sym.Status != ObjectDiff.eState.None)
						{
							var item = new ErrorBoxItemTerminal(sym, fromTo);
							if (curStatus == ObjectDiff.eState.None) curStatus = sym.Status;
							item.Status = curStatus;
							_terminalItems.Add(item);
						}
					}
				}
			}
			// Before Load no radio is checked, so this finds null and Update returns without
			// touching the grid.
			Update(GetCheckedRadio());
		}

		internal void Clear(string projDBPath)
		{
			_partsItems.RemoveAll(x => x.DBPath == projDBPath);
			_connectionItems.RemoveAll(x => x.DBPath == projDBPath);
			_terminalItems.RemoveAll(x => x.DBPath == projDBPath);
			_deviceItems.RemoveAll(x => x.DBPath == projDBPath);
			_cableItems.RemoveAll(x => x.DBPath == projDBPath);
			Update(GetCheckedRadio());
		}

		/// <summary>
		/// Returns the first checked button in this fixed order, or null if none is checked.
		/// </summary>
		private RadioButton GetCheckedRadio()
		{
			var radioButtons = new List<RadioButton>() { radioButtonParts, radioButtonConnect, radioButtonTerminal, radioButtonDevice, radioButtonCable };
			return radioButtons.FirstOrDefault(x => x.Checked);
		}

		private void UserCtrlErrorBox_Load(object sender, EventArgs e)
		{
			_bindingList = new BindingList<ErrorBoxItem>();
			foreach (var item in _partsItems) _bindingList.Add(item);
			grid.DataSource = _bindingList;

			// Checking the radio raises CheckedChanged, which runs Update and replaces the source
			// bound just above.
			radioButtonParts.Checked = true;
		}

		/// <summary>
		/// Both the button losing and the button gaining the check raise this event; Update ignores
		/// the one that is now unchecked.
		/// </summary>
		private void radioButtonItem_CheckedChanged(object sender, EventArgs e)
		{
			var radio = sender as RadioButton;
			Update(radio);
		}

		private void Update(RadioButton radio)
		{
			if (radio == null) return;
			if (!radio.Checked) return;
			IBindingList nextData = null;
			// Cleared before the branch, so a radio that matches no category leaves the grid empty
			// with the apply-all button disabled.
			grid.DataSource = null;
			if (radio == radioButtonParts) nextData = new BindingList<ErrorBoxItemParts>(_partsItems);
			else if (radio == radioButtonConnect) nextData = new BindingList<ErrorBoxItemConnection>(_connectionItems);
			else if (radio == radioButtonTerminal) nextData = new BindingList<ErrorBoxItemTerminal>(_terminalItems);
			else if (radio == radioButtonDevice) nextData = new BindingList<ErrorBoxItemDevice>(_deviceItems);
			else if (radio == radioButtonCable) nextData = new BindingList<ErrorBoxItemCable>(_cableItems);
			buttonApplyAll.Enabled = nextData != null && nextData.Count > 0;
			if (nextData == null) return;
			grid.DataSource = nextData;
			if (grid.Rows.Count > 0)
			{
				foreach (DataGridViewColumn col in grid.Columns) col.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
			}
			// Location is moved to the front first and Page after it, so when both columns exist
			// the order starts Page, Location.
			var locCol = grid.Columns["Location"];
			if (locCol != null) locCol.DisplayIndex = 0;
			var pageCol = grid.Columns["Page"];
			if (pageCol != null) pageCol.DisplayIndex = 0;

			// The button columns are not data-bound, so they stay across rebinds; after the first
			// bind they are only moved. Apply goes last, then Display goes last, which leaves the
			// order ..., Apply, Display.
			if (!grid.Columns.Contains(ApplyButtonColumnName))
			{
				var column = new DataGridViewButtonColumn();
				column.Name = ApplyButtonColumnName;
				column.UseColumnTextForButtonValue = true;
				column.Text = "反映";
				column.HeaderText = string.Empty;
				column.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
				grid.Columns.Add(column);
			}
			else
			{
				grid.Columns[ApplyButtonColumnName].DisplayIndex = grid.Columns.Count - 1;
			}
			if (!grid.Columns.Contains(DisplayButtonColumnName))
			{
				var column = new DataGridViewButtonColumn();
				column.Name = DisplayButtonColumnName;
				column.UseColumnTextForButtonValue = true;
				column.Text = "表示";
				column.HeaderText = string.Empty;
				column.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
				grid.Columns.Add(column);
			}
			else
			{
				grid.Columns[DisplayButtonColumnName].DisplayIndex = grid.Columns.Count - 1;
			}
		}

		private void OnCellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			var grid = sender as DataGridView;
			if (grid == null) return;
			// Index -1 means a header cell.
			if (e.RowIndex < 0) return;
			if (e.ColumnIndex < 0) return;
			var colName = grid.Columns[e.ColumnIndex].Name;
			if (colName != ApplyButtonColumnName && colName != DisplayButtonColumnName) return;
			// The bound object is the element of the category list itself, not a copy.
			var item = grid.Rows[e.RowIndex].DataBoundItem as ErrorBoxItem;
			if (item == null) return;
			if (colName == ApplyButtonColumnName) Apply(item);
			else if (colName == DisplayButtonColumnName) item.MoveTo();
		}

		private void grid_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			var grid = sender as DataGridView;
			if (grid == null) return;

			if (e.RowIndex < 0) return;
			if (e.ColumnIndex < 0) return;
			var colName = grid.Columns[e.ColumnIndex].Name;
			if (colName == ApplyButtonColumnName) return;
			var item = grid.Rows[e.RowIndex].DataBoundItem as ErrorBoxItem;
		}

		/// <summary>
		/// The matching rows are gathered first and removed afterwards, because removing from the
		/// binding list while enumerating it would break the enumeration. The RemoveAll calls then
		/// clear the other category lists; rows already gone through the wrapped list are simply
		/// not found again.
		/// </summary>
		public void RemovePageItem(string dbPath, long pageId)
		{
			var bindingList = grid.DataSource as IBindingList;
			if (bindingList != null)
			{
				var removeList = new List<ErrorBoxItem>();
				foreach (var item in bindingList)
				{
					var ebi = item as ErrorBoxItem;
					if (ebi == null) continue;
					if (ebi.PageNodeId == pageId && ebi.DBPath == dbPath) removeList.Add(ebi);
				}
				foreach (var item in removeList) bindingList.Remove(item);
			}

			_partsItems.RemoveAll(x => x.PageNodeId == pageId && x.DBPath == dbPath);
			_connectionItems.RemoveAll(x => x.PageNodeId == pageId && x.DBPath == dbPath);
			_terminalItems.RemoveAll(x => x.PageNodeId == pageId && x.DBPath == dbPath);
			_deviceItems.RemoveAll(x => x.PageNodeId == pageId && x.DBPath == dbPath);
			_cableItems.RemoveAll(x => x.PageNodeId == pageId && x.DBPath == dbPath);
		}

		/// <summary>
		/// Removing the row from the grid's list also removes it from the category list that list
		/// wraps.
		/// </summary>
		private void Apply(ErrorBoxItem item)
		{
			if (item == null) return;
			item.Apply();
			var bindingList = grid.DataSource as IBindingList;
			if (bindingList != null)
			{
				bindingList.Remove(item);
				// One symbol gives one connection row per from-to entry. After one is applied, the
				// other rows are dropped. They are matched by their Symbol cast to IJEObjId.
				if (item is ErrorBoxItemConnection)
				{
					var connItems = bindingList as BindingList<ErrorBoxItemConnection>;
					var same = connItems.Where(x => (EVNETO.Common.Page.IJEObjId)x.Symbol == (EVNETO.Common.Page.IJEObjId)item.Symbol).ToList();
					same.ForEach(sym => connItems.Remove(sym));
				}
			}
		}

		/// <summary>
		/// The rows are copied first because each Apply removes rows from the bound list while the
		/// loop runs.
		/// </summary>
		private void buttonApplyAll_Click(object sender, EventArgs e)
		{
			var bindingList = grid.DataSource as IBindingList;
			var list = new List<ErrorBoxItem>();
			foreach (var item in bindingList) list.Add(item as ErrorBoxItem);
			foreach (var item in list) Apply(item);
		}
	}
}
