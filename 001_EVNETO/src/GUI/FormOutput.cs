/*
 * Shows a WinForms dialog where the user picks a report kind, a template form file, the target
 * locations, cabinets or terminal tags, and an output destination. Nothing is generated here. On
 * OK the choices are packed into an OutputInfo, and for item selection a ReportFormInfo; callers
 * read them through GetInfo, GetReportInfo and NewPageParentId. OnLoad reads location, terminal,
 * cabinet and cable-location data from the current work database for the node ids given to the
 * constructor. It then restores earlier choices from the user INI file. SetGridPanel switches the
 * left pane between a checkable grid and a location tree to match the chosen kind. ControlValidate
 * runs before OK collects and saves the values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using log4net;
using EVNETO.Cabinet;
using EVNETO.Common;
using EVNETO.Common.Ini;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using static EVNETO.ProjectObject.SheetAttribute;
using Newtonsoft.Json;
using EVNETO.Common.Utility;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
	public class FormOutput : FormBase
	{

		#region define

		/// <summary>
		/// Parent node for new report pages, taken from comboFolder when OK succeeds; it stays -1
		/// until then.
		/// </summary>
		public long NewPageParentId { get; private set; } = -1L;
		/// <summary>
		/// Filled only in btnOK_Click and handed out as-is by GetInfo.
		/// </summary>
		private OutputInfo _info = new OutputInfo();
		/// <summary>
		/// Set only when item selection is chosen and FormCreateForm returns OK; otherwise
		/// GetReportInfo returns null.
		/// </summary>
		private ReportFormInfo _repInfo;
        private DataTable _locationTable;
        private DataTable _terminalTable;
        private DataTable _cabinetTable;
        private readonly string _sqlNodeList;

        /// <summary>
        /// LOCATION values read from each cable attribute JSON on the given pages; duplicates are
        /// kept here and removed when SetGridPanel merges them into the tree.
        /// </summary>
        private List<string> _cableLocations = new List<string>();
       
		#endregion define

		/// <summary>
		/// This constructor leaves _sqlNodeList null and _nodeIds empty.
		/// </summary>
		public FormOutput()
		{
			InitializeComponent();
		}

		public FormOutput(List<long> nodeIdList)
		{
			InitializeComponent();
            // Builds the comma list placed inside SQL IN (...) clauses in OnLoad; for example ids
            // 3, 7 and 12 give "3,7,12".
            _sqlNodeList = string.Join(",", nodeIdList.Select(id => id.ToString()).ToList());
            _nodeIds.AddRange(nodeIdList);
		}

        private readonly ProfileIO _profile = new ProfileIO(null);
		private List<long> _nodeIds = new List<long>();

		protected override void OnLoad(EventArgs e)
		{
			// Fixes the designed size as the minimum, so the dialog can grow but not shrink below
			// its layout.
			this.MinimumSize = new Size(this.Width, this.Height);
            try
            {
                var work = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
                // Column 0 of this table holds the location paths that SetGridPanel turns into
                // tree nodes.
                _locationTable = work.Execute(SQLCreater.LocationList(_sqlNodeList));
                _terminalTable = work.Execute(SQLCreater.TerminalTagLocationList(_sqlNodeList));

                // Cabinet names come from CabinetManager shapes, not from an SQL query, so the
                // table is built by hand in GetCabinetNames.
                _cabinetTable = GetCabinetNames(work.Path);

                string sql = string.Format("SELECT {0} FROM {1}  WHERE {2} in ({3})", ProjectDBDef.DWG_Cable.Attribute, ProjectDBDef.TableNames.DWG_Cable, ProjectDBDef.DWG_Cable.PageNodeId, _sqlNodeList);
                var table = work.Execute(sql);
                if (table != null)
                {
                    // Column 0 of each DWG_Cable row is the cable's attribute JSON; rows without a
                    // LOCATION key are skipped.
                    foreach (string jsonstr in table.AsEnumerable().Select(r => Convert.ToString(r[0])))
                    {
                        var attribute = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonstr);
                        if (attribute.ContainsKey("LOCATION"))
                        {
                            string location = attribute["LOCATION"];
                            _cableLocations.Add(location);
                        }
                    }
                }

                // The LT edition allows only the two parts-list kinds. It also ticks and hides the
                // consistency checkbox, because btnOK is enabled only while that box is checked.
                if (AppConstants.AppEdition == AppConstants.eEdition.LT)
                {
                    this.rdbCable.Enabled = false;
                    this.rdbDevice.Enabled = false;
                    this.rdbMokuji.Enabled = false;
                    this.rdbNetList.Enabled = false;
                    this.rdbTanshi.Enabled = false;
                    this.chkConsis.Checked = true;
                    this.chkConsis.Visible = false;
                    this.btnOK.Enabled = true;
                }

                // Ticking select-all here means the check column gets values as soon as the
                // cabinet grid is shown.
                this.chkLocationAll.Checked = true;
                IniFile ini = new IniFile(IniFile.FileKind.User);
                // Restoring the checked radio buttons can raise rdbKind_CheckedChanged and
                // rdbOutput_CheckedChanged, which already call SetGridPanel and UpdateSplitOption;
                // the explicit calls below cover the case where the stored choice equals the
                // designer default and no event fires.
                SetCheck(pnlFormSelect, ini.GetValue(Name, pnlFormSelect.Name, 0));
                SetCheck(pnlOutput, ini.GetValue(Name, pnlOutput.Name, 0));
                SetCheck(grbOutputPath, ini.GetValue(Name, grbOutputPath.Name, 1));
                // Each path defaults to the system profile value when the INI file has no entry
                // under this control's name.
                txtBuhin1.Text = ini.GetValue(Name, txtBuhin1.Name, _profile.formItem.Buhin);
                txtBuhin2.Text = ini.GetValue(Name, txtBuhin2.Name, _profile.formItem.BuhinShukei);
                txtNetList.Text = ini.GetValue(Name, txtNetList.Name, _profile.formItem.NetList);
                txtTanshi.Text = ini.GetValue(Name, txtTanshi.Name, _profile.formItem.Tanshidai);
                txtMokuji.Text = ini.GetValue(Name, txtMokuji.Name, _profile.formItem.Mokuji);
                txtDevice.Text = ini.GetValue(Name, txtDevice.Name, _profile.formItem.DeviceList);
                txtCable.Text = ini.GetValue(Name, txtCable.Name, _profile.formItem.CableList);
                txtExcel.Text = ini.GetValue(Name, txtExcel.Name, "");
                txtCSV.Text = ini.GetValue(Name, txtCSV.Name, "");
                checkOption.Checked = (ini.GetValue(Name, checkOption.Name, 0) == 1);
                this.comboFolder.Enabled = this.rdbOutputNew.Checked;
                SetGridPanel();

                var projNode = SystemManager.Instance.ProjectTreeManager.GetPathProject(SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path);
                var folderTable = SystemManager.Instance.ProjectTreeManager.GetExistDataTable(NodeId.NodeObjectType.Folder, true);
                var folderNames = folderTable.AsEnumerable().Select(r => projNode.Name + "\\" + r.Field<string>("NodeName")).ToList();
                folderNames.Insert(0, projNode.Name);

                // Maps display text such as "Project\Folder" to its node id for the combo. The
                // project root comes first, so it is the default parent. A folder name that
                // repeats makes Dictionary.Add throw, and the outer catch then reports the load
                // failure.
                var dictNode = new Dictionary<string, long>();
                dictNode.Add(projNode.Name, projNode.Id.Id);
                foreach (var row in folderTable.AsEnumerable())
                {
                    string name = projNode.Name + "\\" + row.Field<string>("NodeName");
                    dictNode.Add(name, row.Field<long>("NodeId"));
                }

                this.comboFolder.DisplayMember = "Key";
                this.comboFolder.ValueMember = "Value";
                BindingSource nodeBinding = new BindingSource(dictNode, null);
                this.comboFolder.DataSource = nodeBinding;

                UpdateSplitOption();

            }
            catch (Exception ex)
            {
                Message.Error("画面の初期値取得に失敗しました。", ex);
            }
		}

        /// <summary>
        /// Wraps the cabinet shape names in a one-column DataTable named like the DWG_Cabinet name
        /// column. SetGridPanel looks up that column by this name to set its header.
        /// </summary>
        private DataTable GetCabinetNames(string dbPath)
		{
			CabinetManager info = CabinetManager.GetManager(dbPath, true);
			var names = info.CabinetShapes.Select(x => x.Name);

			DataTable table = new DataTable();
			table.Columns.Add(ProjectDBDef.DWG_Cabinet.Name.ToString());
			foreach (var name in names)
			{
				table.Rows.Add(new object[] { name });
			}
			return table;
		}



		/// <summary>
		/// Validation runs first, and the item-selection dialog runs second, so the user is not
		/// asked for items while the paths are still invalid. Cancelling either one leaves the
		/// dialog open with DialogResult unchanged.
		/// </summary>
		private void btnOK_Click(object sender, EventArgs e)
		{
			//出力方法取得
			_info.TypeOutput = (Output)GetCheck(grbOutputPath);
            if (!this.ControlValidate(_info.TypeOutput))
			{
				return;
			}

			//項目選択の場合
			if (rdbSelectItem.Checked)
			{
				Category category = (Category)GetCheck(pnlFormSelect);
				FormCreateForm frm = new FormCreateForm(category, false);
				if (frm.ShowDialog() == DialogResult.Cancel)
				{
					return;
				}
				_repInfo = frm.ReportInfo;
			}

			//種別取得
			_info.TypeCategory = (Category)GetCheck(pnlFormSelect);
			// FormPath is taken from the text box of the chosen kind only; the other paths are
			// saved to the INI file but not passed on.
			switch (_info.TypeCategory)
			{
				case Category.Buhin:
					_info.FormPath = this.txtBuhin1.Text;
					break;
				case Category.BuhinShukei:
					_info.FormPath = this.txtBuhin2.Text;
					break;
				case Category.NetList:
					_info.FormPath = this.txtNetList.Text;
					break;
				case Category.Tanshidai:
					_info.FormPath = this.txtTanshi.Text;
					break;
				case Category.Mokuji:
					_info.FormPath = this.txtMokuji.Text;
					break;
				case Category.DeviceList:
					_info.FormPath = this.txtDevice.Text;
					break;
				case Category.CableList:
					_info.FormPath = this.txtCable.Text;
					break;
			}

			//出力情報取得
			switch (_info.TypeOutput)
			{
				case Output.Excel:
					_info.OutputPath = this.txtExcel.Text;
					break;
				case Output.Csv:
					_info.OutputPath = this.txtCSV.Text;
					break;
			}

			// The terminal and cabinet kinds read the grid, and the other kinds read the tree. In
			// the grid, cell 0 is the designer check column, so cells 1 and 2 are the first two
			// bound data columns.
			if (rdbDevice.Checked || rdbTanshi.Checked)
			{
				//グリッドからロケーション情報取り出し
				foreach (DataGridViewRow row in this.gridLocation.Rows)
				{
                    // The terminal grid hides the check column and allows one selected row
                    // (MultiSelect is false). That row supplies both the tag (cell 2) and the
                    // location (cell 1).
                    if(_info.TypeCategory == Category.Tanshidai)
                    {
                        if (row.Selected)
                        {
                            _info.Tags.Add(row.Cells[2].Value.ToString());
                            _info.Locations.Add(row.Cells[1].Value.ToString());
                        }
                    }
                    else
                    {
                        if (IsCheckOn(row, "ClmCheck"))
                        {
                            _info.Locations.Add(row.Cells[1].Value.ToString());
                        }
                    }
				}
			}
			else
			{
				// FullPath joins node texts with PathSeparator, so stripping the root prefix gives
				// the stored location path. For example "ロケーション_A_B" becomes "A_B", and the blank
				// child "ロケーション_" becomes an empty string. The root itself keeps its own text, and
				// the next line filters it out.
				string topNodeName = treeLocation.TopNode.Text;
				var checkedNodes = treeLocation.Nodes.OfType<TreeNode>()
									.SelectMany(x => GetNodeAndChildren(x))
									.Where(x => x.Checked)
									.Select(x => x.FullPath.Replace(topNodeName + PathSeparator.ToString(), ""));

				_info.Locations.AddRange(checkedNodes.Where(x => x != topNodeName));
			}

			// Accessories are included only for the kinds that enable checkOption (both parts
			// lists and the device list), whatever the box's saved state.
			_info.IncludeOptions = this.checkOption.Enabled ? this.checkOption.Checked : false;
			// SelectedValue is the long node id from the dictionary bound in OnLoad. It is read
			// even when the destination is not a new page.
			NewPageParentId = (long)this.comboFolder.SelectedValue;

			_info.TableDivideSetting = GetTableDivideSetting(_info.TypeOutput);

			//値保存
			IniFile ini = new IniFile(IniFile.FileKind.User);
			// These keys match those read in OnLoad, so the next opening of the dialog restores
			// the same choices.
			ini.SetValue(Name, pnlFormSelect.Name, GetCheck(pnlFormSelect));
			ini.SetValue(Name, pnlOutput.Name, GetCheck(pnlOutput));
			ini.SetValue(Name, grbOutputPath.Name, GetCheck(grbOutputPath));
			ini.SetValue(Name, txtBuhin1.Name, txtBuhin1.Text);
			ini.SetValue(Name, txtBuhin2.Name, txtBuhin2.Text);
			ini.SetValue(Name, txtNetList.Name, txtNetList.Text);
			ini.SetValue(Name, txtTanshi.Name, txtTanshi.Text);
			ini.SetValue(Name, txtMokuji.Name, txtMokuji.Text);
			ini.SetValue(Name, txtDevice.Name, txtDevice.Text);
			ini.SetValue(Name, txtCable.Name, txtCable.Text);
			ini.SetValue(Name, txtExcel.Name, txtExcel.Text);
			ini.SetValue(Name, txtCSV.Name, txtCSV.Text);
			ini.SetValue(Name, checkOption.Name, checkOption.Checked ? 1 : 0);

			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Handles the browse button of every kind. The target text box comes from the checked
		/// kind, and the numbers match the Tag values "1"–"6" of the kind radio buttons; any other
		/// value falls back to txtBuhin1.
		/// </summary>
		private void btnForm_Click(object sender, EventArgs e)
		{
			TextBox txt = this.txtBuhin1;
			switch (GetCheck(pnlFormSelect))
            {
                case 1: txt = this.txtBuhin2;
                    break;
				case 2: txt = this.txtNetList;
					break;
				case 3: txt = this.txtTanshi;
					break;
				case 4: txt = this.txtMokuji;
					break;
				case 5: txt = this.txtDevice;
					break;
				case 6: txt = this.txtCable;
					break;
			}

			// With an empty path the dialog is reset so it opens with no stale folder or file
			// name.
			if (String.IsNullOrEmpty(txt.Text))
			{
				openFileDialog.InitialDirectory = "";
				openFileDialog.FileName = "";
			}
			else
			{
				ControlUtility.SeedFileDialog(this.openFileDialog, txt.Text);
			}
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				txt.Text = openFileDialog.FileName;
			}
		}

		private void btnExcel_Click(object sender, EventArgs e)
		{
			if (!String.IsNullOrEmpty(txtExcel.Text))
			{
				ControlUtility.SeedFileDialog(this.outPathFileDialog, txtExcel.Text);
			}

			// The same SaveFileDialog serves Excel and CSV, so the filter and extension are set on
			// every click.
			this.outPathFileDialog.Filter = "XLSXファイル|*.xlsx";
			this.outPathFileDialog.DefaultExt = "xlsx";
			if (outPathFileDialog.ShowDialog() == DialogResult.OK)
			{
				txtExcel.Text = outPathFileDialog.FileName;
			}
		}

		private void btnCSV_Click(object sender, EventArgs e)
		{
			if (!String.IsNullOrEmpty(txtCSV.Text))
			{
				ControlUtility.SeedFileDialog(this.outPathFileDialog, txtCSV.Text);
			}

			this.outPathFileDialog.Filter = "CSVファイル|*.csv";
			this.outPathFileDialog.DefaultExt = "csv";
			if (outPathFileDialog.ShowDialog() == DialogResult.OK)
			{
				txtCSV.Text = outPathFileDialog.FileName;
			}
		}


		/// <summary>
		/// Used both as the tree's PathSeparator and to strip the root prefix from FullPath in
		/// btnOK_Click; the location strings from the database are split on this character.
		/// </summary>
		public static char PathSeparator = '_';

		/// <summary>
		/// Has three modes. The terminal kind shows _terminalTable as a read-only,
		/// single-row-select grid. The device kind shows the cabinet grid with check boxes. Every
		/// other kind shows the location tree. Each mode is rebuilt only when the grid's DataSource
		/// differs, except the cable list, which is always rebuilt because it shares _locationTable
		/// with the tree kinds.
		/// </summary>
		private void SetGridPanel()
		{
			SystemManager.Instance.LOGGER.DebugFormat("帳票種別：端子台表={0}", rdbTanshi.Checked);
			if (rdbTanshi.Checked)
			{
				if (this.gridLocation.DataSource != _terminalTable)
				{
					SystemManager.Instance.LOGGER.Info("端子回路シンボル（器具番号、ロケーション）一覧設定");
					this.chkLocationAll.Visible = false;
					this.gridLocation.DataSource = _terminalTable;
					// Column 0 is the designer check column; terminal rows are picked by selection
					// instead.
					this.gridLocation.Columns[0].Visible = false;
					this.gridLocation.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
					this.gridLocation.ReadOnly = true;
					this.treeLocation.Visible = false;
				}
			}
			else if (rdbDevice.Checked)
			{
				if (gridLocation.DataSource != _cabinetTable)
				{
					SystemManager.Instance.LOGGER.Info("筐体名一覧設定");
					this.chkLocationAll.Visible = true;
					this.gridLocation.DataSource = _cabinetTable;
					this.gridLocation.Columns[0].Visible = true;
					this.gridLocation.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
					this.gridLocation.ReadOnly = false;
					this.gridLocation.Columns[ProjectDBDef.DWG_Cabinet.Name.ToString()].HeaderText = "筐体名";
					// Reapplies the select-all state so the newly bound rows get check values,
					// which ControlValidate parses as booleans.
					this.chkLocationAll_CheckedChanged(null, null);
					this.treeLocation.Visible = false;
				}
			}
			else
			{
				if (this.gridLocation.DataSource != _locationTable || rdbCable.Checked)
				{
					SystemManager.Instance.LOGGER.Info("ロケーション一覧設定");
					// Binding the grid here lets the DataSource comparison above skip rebuilding
					// the tree on later calls.
					this.gridLocation.DataSource = _locationTable;
					this.treeLocation.Visible = true;
					this.treeLocation.CheckBoxes = true;
					this.treeLocation.LabelEdit = true;
					this.treeLocation.PathSeparator = PathSeparator.ToString();
					this.treeLocation.Nodes.Clear();

					//top
                    var rootNode = new TreeNode("ロケーション");

                    this.treeLocation.Nodes.Add(rootNode);

					// Existing locations come first and cable locations are added only when not
					// already present, so each path becomes one set of nodes.
					var source = _locationTable.AsEnumerable().Select(r => Convert.ToString(r[0])).ToList();
					//ケーブルリストの場合は、ケーブルのロケーションから情報を取る
					if (rdbCable.Checked)
					{
						foreach (var loc in _cableLocations)
						{
							if (!source.Contains(loc))
							{
								source.Add(loc);
							}
						}
						// Clearing the grid source makes ControlValidate skip its empty-grid check
						// for the cable list, which may have locations only from cables.
						this.gridLocation.DataSource = null;
					}
					//以下ノード生成
					foreach (string location in source)
					{
						ControlUtility.CreateNodeByPath(rootNode, location, treeLocation.PathSeparator);

						// An empty location gets an explicit blank child under the root so it can
						// be checked; btnOK_Click then turns it into an empty string.
						if (location == string.Empty)
						{
							//全体
							rootNode.Nodes.Add(location);
						}
					}
					this.treeLocation.ExpandAll();
					// A null event checks every top-level node. Each assignment raises AfterCheck
					// again, and that cascades down, so the whole tree starts checked.
					this.treeLocation_AfterCheck(null, null);
				}
			}
		}

		/// <summary>
		/// Writes the checkbox state into the ClmCheck cell of every grid row; it is also called
		/// directly with null arguments when the cabinet grid is bound.
		/// </summary>
		private void chkLocationAll_CheckedChanged(object sender, EventArgs e)
		{
			for (int i = 0; i < this.gridLocation.Rows.Count; i++)
			{
				this.gridLocation["ClmCheck", i].Value = chkLocationAll.Checked;
			}
		}

		/// <summary>
		/// Pushes a node's checked state to its direct children; each child's own AfterCheck then
		/// carries it further down. Unchecking a child does not change its parent.
		/// </summary>
		private void treeLocation_AfterCheck(object sender, TreeViewEventArgs e)
		{
			TreeNodeCollection nodes = this.treeLocation.Nodes;
			bool check = true;
			//ロケーション単位チェック更新
			if (e != null)
			{
				nodes = e.Node.Nodes;
				check = e.Node.Checked;
			}

			//子供チェック
			foreach (TreeNode child in nodes)
			{
				child.Checked = check;
			}
		}

		/// <summary>
		/// When 項目選択 is checked, pnlForm is disabled, which also makes every form path box report
		/// Enabled false, so ControlValidate skips them all.
		/// </summary>
		private void rdbForm_CheckedChanged(object sender, EventArgs e)
		{
			pnlForm.Enabled = rdbForm.Checked;
		}

		private void rdbKind_CheckedChanged(object sender, EventArgs e)
		{
			// Only the panel of the chosen kind stays enabled, so ControlValidate checks only that
			// kind's form path.
			pnlBuhin1.Enabled = rdbBuhin1.Checked;
			pnlBuhin2.Enabled = rdbBuhin2.Checked;
			pnlNetList.Enabled = rdbNetList.Checked;
			pnlMokuji.Enabled = rdbMokuji.Checked;
			pnlTanshi.Enabled = rdbTanshi.Checked;
			pnlDevice.Enabled = rdbDevice.Checked;
			pnlCable.Enabled = rdbCable.Checked;
			this.checkOption.Enabled = rdbBuhin1.Checked || rdbBuhin2.Checked || rdbDevice.Checked;
			SetGridPanel();
		}
		
		private void rdbOutput_CheckedChanged(object sender, EventArgs e)
		{
			UpdateSplitOption();
		}

		/// <summary>
		/// OK stays disabled until the user confirms the consistency check, except in the LT
		/// edition where OnLoad ticks this box.
		/// </summary>
		private void chkConsis_CheckedChanged(object sender, EventArgs e)
		{
			btnOK.Enabled = chkConsis.Checked;
		}

		/// <summary>
		/// Returns false and focuses the offending control at the first failure, showing one
		/// message. The order is: form path, non-empty grid, output file path, then at least one
		/// selected target. Any exception in the target check is shown and counts as a failure.
		/// </summary>
		private bool ControlValidate(Output typeOutput)
		{
			Func<TextBox, bool> validForm = txt =>
			{
				// Control.Enabled is false when a parent panel is disabled, so boxes of kinds not
				// chosen pass without a check.
				if (!txt.Enabled)
				{
					return true;
				}

				if (String.IsNullOrEmpty(txt.Text) || !File.Exists(txt.Text))
				{
					Message.ErrorFormat("{0}のパスが不正です。\nパスを確認して下さい。", "フォーム");
					txt.Focus();
					return false;
				}
				return true;
			};

			if (!validForm(this.txtBuhin1))
				return false;

			if (!validForm(this.txtBuhin2))
				return false;

			if (!validForm(this.txtNetList))
				return false;

			if (!validForm(this.txtTanshi))
				return false;

			if (!validForm(this.txtMokuji))
				return false;

			if (!validForm(this.txtDevice))
				return false;

			if (!validForm(this.txtCable))
				return false;


			// A grid with no rows is rejected only when it has a data source; the cable list
			// clears it, so it is skipped.
			if (this.gridLocation.DataSource != null)
			{
				if (this.gridLocation.Rows.Count == 0)
				{
					Message.Error("ロケーションがありません。");
					this.gridLocation.Focus();
					return false;
				}
			}

			Func<TextBox, bool> validOutput = txt =>
			{
				if (!txt.Enabled)
				{
					return true;
				}

				if (String.IsNullOrEmpty(txt.Text))
				{
					Message.ErrorFormat("{0}のパスが不正です。\nパスを確認して下さい。", "フォーム");
					txt.Focus();
					return false;
				}

				// GetDirectoryName returns null or empty for a bare root or a relative file name,
				// and those values are rejected here.
				string dirPath = Path.GetDirectoryName(txt.Text);
				if (string.IsNullOrEmpty(dirPath) || !Directory.Exists(dirPath))
				{
					Message.ErrorFormat("出力先のフォルダが存在しません。\n{0}", dirPath);
					txt.Focus();
					return false;
				}

				// The dialog's OverwritePrompt is off, so the overwrite question is asked here. No
				// is the default button, and answering No keeps the dialog open.
				if (File.Exists(txt.Text) && DialogResult.Yes != MessageBox.Show($"ファイル[{txt.Text}]は既に存在します。\n上書きしますか？", "上書き確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
				{
					txt.Focus();
					return false;
				}
				return true;
			};

			if (!validOutput(this.txtExcel))
				return false;

			if (!validOutput(this.txtCSV))
				return false;

			try
			{
				if (rdbTanshi.Checked)
				{
					var Tags = this.gridLocation.Rows.Cast<DataGridViewRow>()
														.Where(row => row.Selected)
														.Select(row => $"({row.Cells[1].Value.ToString()},{row.Cells[2].Value.ToString()})");
					// The terminal kind needs exactly one selected row, which matches the
					// single-row selection set in SetGridPanel.
					if (Tags.Count() != 1)
                    {
                        Message.Error($"出力対象の（器具番号、ロケーション）を選択して下さい。");
                        this.gridLocation.Focus();
                        return false;
                    }
                }
                else if (rdbDevice.Checked)
                {
                    // bool.Parse reads each ClmCheck cell as text; a cell without a value throws,
                    // and the catch below reports it.
                    var locations = this.gridLocation.Rows.Cast<DataGridViewRow>()
                                                        .Where(row => bool.Parse(row.Cells["ClmCheck"].Value.ToString()))
                                                        .Select(row => row.Cells[1].Value.ToString());

                    string message = "出力対象のロケーションを選択して下さい。";
                    if (rdbDevice.Checked)
                    {
                        message = "出力対象の筐体を選択して下さい。";
                    }
                    if (locations.Any() == false)
                    {
                        Message.Error(message);
                        this.gridLocation.Focus();
                        return false;
                    }
                }
                else
                {
                    // Any checked node counts here, including the root, so the tree check passes
                    // as long as one box is ticked.
                    var locations = treeLocation.Nodes.OfType<TreeNode>()
                                        .SelectMany(x => GetNodeAndChildren(x))
                                        .Where(x => x.Checked)
                                        .Select(x => x.Text);

                    if (locations.Any() == false)
                    {
                        Message.Error("出力対象の（器具番号、ロケーション）を選択して下さい。");
                        this.treeLocation.Focus();
                        return false;
                    }
                }

			}
			catch (Exception ex)
			{
				Message.Error(ex);
				this.gridLocation.Focus();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Lazy pre-order walk: the node itself, then each subtree in turn. It is used to gather
		/// checked nodes at any depth.
		/// </summary>
		private IEnumerable<TreeNode> GetNodeAndChildren(TreeNode node)
		{
			return new TreeNode[] { node }
				.Concat(node.Nodes.OfType<TreeNode>().SelectMany(x => GetNodeAndChildren(x)));
		}

		public OutputInfo GetInfo()
		{
			return _info;
		}

		public ReportFormInfo GetReportInfo()
		{
			return _repInfo;
		}

		/// <summary>
		/// Resets the form paths to the system profile values; they are written to the INI file
		/// only when OK succeeds.
		/// </summary>
		private void btnProfile_Click(object sender, EventArgs e)
		{
			this.txtBuhin1.Text = _profile.formItem.Buhin;
			this.txtBuhin2.Text = _profile.formItem.BuhinShukei;
			this.txtNetList.Text = _profile.formItem.NetList;
			this.txtTanshi.Text = _profile.formItem.Tanshidai;
			this.txtMokuji.Text = _profile.formItem.Mokuji;
			this.txtDevice.Text = _profile.formItem.DeviceList;
			this.txtCable.Text = _profile.formItem.CableList;
		}

		private void UpdateSplitOption()
		{
			// Table splitting applies only to page outputs (new page or current page), the folder
			// choice only to a new page, and each file panel only to its own output.
			this.btnTableDivideSettings.Enabled = (this.rdbOutputNew.Checked || this.rdbOutputCurrent.Checked);
			this.pnlExcel.Enabled = this.rdbOutputExcel.Checked;
			this.pnlCSV.Enabled = this.rdbOutputCSV.Checked;
			this.comboFolder.Enabled = this.rdbOutputNew.Checked;			
		}

		private void btnTableDivideSettings_Click(object sender, EventArgs e)
		{
			// The choices are not read back here. GetTableDivideSetting reads the
			// "FormTableDivideSettings" section of the user INI file when OK is pressed.
			FormTableDivideSettings form = new FormTableDivideSettings();
			form.InsertCurrentPage = this.rdbOutputCurrent.Checked;
			form.ShowDialog();
		}

		/// <summary>
		/// Builds the split options from the user INI file. Excel and CSV return a default object.
		/// Options that depend on others get -1 or "" when they do not apply. For a new page with
		/// keys tabPage1, tabPage2 and tabPage4 set to 1 and panelSequence set to 0, StartNum and
		/// NumDigit take numStartNum and numNumDigit, and StartAlphabet is "". If panelSequence is
		/// 1, both numbers become -1 and StartAlphabet takes textBoxAlphabet (default "A"). For the
		/// current page, DivideToSame is forced true, LimTableInPage is false, and all numbering
		/// fields stay -1 or "".
		/// </summary>
		private TableDivideSettingInfo GetTableDivideSetting(Output type)
		{
			IniFile ini = new IniFile(IniFile.FileKind.User);
			string section = "FormTableDivideSettings";

            TableDivideSettingInfo info = new TableDivideSettingInfo();
			if (type == Output.Excel || type == Output.Csv)
			{
				return info;
			}

			info.DivideTable = ini.GetValue(section, "tabPage1", 0) == 1;
			info.RowNumFix = ini.GetValue(section, "tabPage2", 0) == 1;
			info.DivideToSame = (type == Output.CurrentPage) || (ini.GetValue(section, "tabPage3", 1) == 1);
			info.PageNameSeq = ini.GetValue(section, "tabPage4", 0) == 1; 
			// Sequence mode 0 means numeric page numbering, and any other value means alphabetic.
			info.NumberSeq = ini.GetValue(section, "panelSequence", 0) == 0; 
			// The fixed row count is kept only when both splitting and fixed row numbers are on;
			// for example tabPage1=1 and tabPage2=0 gives -1.
			info.FixedRowCount = !info.DivideTable || !info.RowNumFix ? -1 : ini.GetValue(section, "numRowNumFix", 1);
			info.LimTableInPage = type != Output.CurrentPage && info.DivideTable && info.RowNumFix && info.DivideToSame && ini.GetValue(section, "checkBoxLimTableInPage", 0) == 1;
			info.NumLimTableInPage = !info.LimTableInPage ? -1 : ini.GetValue(section, "numLimTableInPage", 1);
			info.StartNum = type == Output.CurrentPage || !info.DivideTable || !info.RowNumFix || !info.PageNameSeq || !info.NumberSeq ? -1 : ini.GetValue(section, "numStartNum", 0);
			info.NumDigit = type == Output.CurrentPage || !info.DivideTable || !info.RowNumFix || !info.PageNameSeq || !info.NumberSeq ? -1 : ini.GetValue(section, "numNumDigit", 1);
			info.StartAlphabet = type == Output.CurrentPage || !info.DivideTable || !info.RowNumFix || !info.PageNameSeq || info.NumberSeq ? "" : ini.GetValue(section, "textBoxAlphabet", "A");

			return info;
		}

        #region Windows コンポーネント デザイナーで生成されたコード

        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 使用されているリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を、破棄しない場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer's component container (null when the form has none) before the
            // base Form disposes its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.chkLocationAll = new System.Windows.Forms.CheckBox();
            this.gridLocation = new System.Windows.Forms.DataGridView();
            this.ClmCheck = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.rdbOutputNew = new System.Windows.Forms.RadioButton();
            this.rdbOutputExcel = new System.Windows.Forms.RadioButton();
            this.grbOutputPath = new System.Windows.Forms.GroupBox();
            this.comboFolder = new System.Windows.Forms.ComboBox();
            this.pnlExcel = new System.Windows.Forms.Panel();
            this.btnExcel = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.txtExcel = new System.Windows.Forms.TextBox();
            this.pnlCSV = new System.Windows.Forms.Panel();
            this.btnCSV = new System.Windows.Forms.Button();
            this.txtCSV = new System.Windows.Forms.TextBox();
            this.rdbOutputCurrent = new System.Windows.Forms.RadioButton();
            this.rdbOutputCSV = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.txtBuhin1 = new System.Windows.Forms.TextBox();
            this.btnBuhin1 = new System.Windows.Forms.Button();
            this.grbForm = new System.Windows.Forms.GroupBox();
            this.btnProfile = new System.Windows.Forms.Button();
            this.pnlFormSelect = new System.Windows.Forms.Panel();
            this.rdbCable = new System.Windows.Forms.RadioButton();
            this.rdbDevice = new System.Windows.Forms.RadioButton();
            this.rdbMokuji = new System.Windows.Forms.RadioButton();
            this.rdbTanshi = new System.Windows.Forms.RadioButton();
            this.rdbNetList = new System.Windows.Forms.RadioButton();
            this.rdbBuhin2 = new System.Windows.Forms.RadioButton();
            this.rdbBuhin1 = new System.Windows.Forms.RadioButton();
            this.pnlForm = new System.Windows.Forms.Panel();
            this.pnlCable = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.btnCable = new System.Windows.Forms.Button();
            this.txtCable = new System.Windows.Forms.TextBox();
            this.pnlDevice = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.btnDevice = new System.Windows.Forms.Button();
            this.txtDevice = new System.Windows.Forms.TextBox();
            this.pnlMokuji = new System.Windows.Forms.Panel();
            this.label12 = new System.Windows.Forms.Label();
            this.btnMokuji = new System.Windows.Forms.Button();
            this.txtMokuji = new System.Windows.Forms.TextBox();
            this.pnlTanshi = new System.Windows.Forms.Panel();
            this.label10 = new System.Windows.Forms.Label();
            this.btnTanshi = new System.Windows.Forms.Button();
            this.txtTanshi = new System.Windows.Forms.TextBox();
            this.pnlNetList = new System.Windows.Forms.Panel();
            this.label8 = new System.Windows.Forms.Label();
            this.btnNetList = new System.Windows.Forms.Button();
            this.txtNetList = new System.Windows.Forms.TextBox();
            this.pnlBuhin2 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.btnBuhin2 = new System.Windows.Forms.Button();
            this.txtBuhin2 = new System.Windows.Forms.TextBox();
            this.pnlBuhin1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.pnlOutput = new System.Windows.Forms.Panel();
            this.rdbSelectItem = new System.Windows.Forms.RadioButton();
            this.rdbForm = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.treeLocation = new System.Windows.Forms.TreeView();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.outPathFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.chkConsis = new System.Windows.Forms.CheckBox();
            this.checkOption = new System.Windows.Forms.CheckBox();
            this.groupSetting = new System.Windows.Forms.GroupBox();
            this.btnTableDivideSettings = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.dataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridLocation)).BeginInit();
            this.grbOutputPath.SuspendLayout();
            this.pnlExcel.SuspendLayout();
            this.pnlCSV.SuspendLayout();
            this.grbForm.SuspendLayout();
            this.pnlFormSelect.SuspendLayout();
            this.pnlForm.SuspendLayout();
            this.pnlCable.SuspendLayout();
            this.pnlDevice.SuspendLayout();
            this.pnlMokuji.SuspendLayout();
            this.pnlTanshi.SuspendLayout();
            this.pnlNetList.SuspendLayout();
            this.pnlBuhin2.SuspendLayout();
            this.pnlBuhin1.SuspendLayout();
            this.pnlOutput.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupSetting.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // chkLocationAll
            // 
            this.chkLocationAll.AutoSize = true;
            this.chkLocationAll.Location = new System.Drawing.Point(17, 27);
            this.chkLocationAll.Name = "chkLocationAll";
            this.chkLocationAll.Size = new System.Drawing.Size(15, 14);
            this.chkLocationAll.TabIndex = 1;
            this.chkLocationAll.UseVisualStyleBackColor = true;
            this.chkLocationAll.CheckedChanged += new System.EventHandler(this.chkLocationAll_CheckedChanged);
            // 
            // gridLocation
            // 
            this.gridLocation.AllowUserToAddRows = false;
            this.gridLocation.AllowUserToDeleteRows = false;
            this.gridLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridLocation.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.gridLocation.ColumnHeadersHeight = 30;
            this.gridLocation.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClmCheck});
            this.gridLocation.Location = new System.Drawing.Point(8, 19);
            this.gridLocation.MultiSelect = false;
            this.gridLocation.Name = "gridLocation";
            this.gridLocation.RowHeadersVisible = false;
            this.gridLocation.RowTemplate.Height = 21;
            this.gridLocation.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridLocation.Size = new System.Drawing.Size(137, 579);
            this.gridLocation.TabIndex = 0;
            // 
            // ClmCheck
            // 
            this.ClmCheck.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.ClmCheck.HeaderText = "";
            this.ClmCheck.MinimumWidth = 30;
            this.ClmCheck.Name = "ClmCheck";
            this.ClmCheck.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ClmCheck.Width = 30;
            // 
            // rdbOutputNew
            // 
            this.rdbOutputNew.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbOutputNew.Location = new System.Drawing.Point(15, 21);
            this.rdbOutputNew.Name = "rdbOutputNew";
            this.rdbOutputNew.Size = new System.Drawing.Size(120, 25);
            this.rdbOutputNew.TabIndex = 0;
            this.rdbOutputNew.Tag = "0";
            this.rdbOutputNew.Text = "新規ページ作成";
            this.rdbOutputNew.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbOutputNew.UseVisualStyleBackColor = true;
            this.rdbOutputNew.CheckedChanged += new System.EventHandler(this.rdbOutput_CheckedChanged);
            // 
            // rdbOutputExcel
            // 
            this.rdbOutputExcel.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbOutputExcel.Location = new System.Drawing.Point(15, 83);
            this.rdbOutputExcel.Name = "rdbOutputExcel";
            this.rdbOutputExcel.Size = new System.Drawing.Size(120, 25);
            this.rdbOutputExcel.TabIndex = 3;
            this.rdbOutputExcel.Tag = "2";
            this.rdbOutputExcel.Text = "Excel出力";
            this.rdbOutputExcel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbOutputExcel.UseVisualStyleBackColor = true;
            this.rdbOutputExcel.CheckedChanged += new System.EventHandler(this.rdbOutput_CheckedChanged);
            // 
            // grbOutputPath
            // 
            this.grbOutputPath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grbOutputPath.Controls.Add(this.comboFolder);
            this.grbOutputPath.Controls.Add(this.pnlExcel);
            this.grbOutputPath.Controls.Add(this.pnlCSV);
            this.grbOutputPath.Controls.Add(this.rdbOutputCurrent);
            this.grbOutputPath.Controls.Add(this.rdbOutputNew);
            this.grbOutputPath.Controls.Add(this.rdbOutputCSV);
            this.grbOutputPath.Controls.Add(this.rdbOutputExcel);
            this.grbOutputPath.Location = new System.Drawing.Point(3, 405);
            this.grbOutputPath.Name = "grbOutputPath";
            this.grbOutputPath.Size = new System.Drawing.Size(517, 151);
            this.grbOutputPath.TabIndex = 2;
            this.grbOutputPath.TabStop = false;
            this.grbOutputPath.Text = "出力先";
            // 
            // comboFolder
            // 
            this.comboFolder.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboFolder.FormattingEnabled = true;
            this.comboFolder.Location = new System.Drawing.Point(145, 24);
            this.comboFolder.Name = "comboFolder";
            this.comboFolder.Size = new System.Drawing.Size(311, 20);
            this.comboFolder.TabIndex = 1;
            // 
            // pnlExcel
            // 
            this.pnlExcel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlExcel.Controls.Add(this.btnExcel);
            this.pnlExcel.Controls.Add(this.label3);
            this.pnlExcel.Controls.Add(this.txtExcel);
            this.pnlExcel.Enabled = false;
            this.pnlExcel.Location = new System.Drawing.Point(141, 52);
            this.pnlExcel.Name = "pnlExcel";
            this.pnlExcel.Size = new System.Drawing.Size(372, 56);
            this.pnlExcel.TabIndex = 4;
            // 
            // btnExcel
            // 
            this.btnExcel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnExcel.Location = new System.Drawing.Point(319, 31);
            this.btnExcel.Margin = new System.Windows.Forms.Padding(2);
            this.btnExcel.Name = "btnExcel";
            this.btnExcel.Size = new System.Drawing.Size(47, 24);
            this.btnExcel.TabIndex = 2;
            this.btnExcel.Text = "参照";
            this.btnExcel.UseVisualStyleBackColor = true;
            this.btnExcel.Click += new System.EventHandler(this.btnExcel_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ForeColor = System.Drawing.Color.Red;
            this.label3.Location = new System.Drawing.Point(14, 13);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(225, 12);
            this.label3.TabIndex = 5;
            this.label3.Text = "※Excel出力は、Excel2007以降が対象です。";
            // 
            // txtExcel
            // 
            this.txtExcel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtExcel.Location = new System.Drawing.Point(4, 34);
            this.txtExcel.Margin = new System.Windows.Forms.Padding(2);
            this.txtExcel.Name = "txtExcel";
            this.txtExcel.Size = new System.Drawing.Size(311, 19);
            this.txtExcel.TabIndex = 1;
            // 
            // pnlCSV
            // 
            this.pnlCSV.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlCSV.Controls.Add(this.btnCSV);
            this.pnlCSV.Controls.Add(this.txtCSV);
            this.pnlCSV.Enabled = false;
            this.pnlCSV.Location = new System.Drawing.Point(141, 114);
            this.pnlCSV.Name = "pnlCSV";
            this.pnlCSV.Size = new System.Drawing.Size(372, 27);
            this.pnlCSV.TabIndex = 6;
            // 
            // btnCSV
            // 
            this.btnCSV.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCSV.Location = new System.Drawing.Point(319, 0);
            this.btnCSV.Margin = new System.Windows.Forms.Padding(2);
            this.btnCSV.Name = "btnCSV";
            this.btnCSV.Size = new System.Drawing.Size(47, 24);
            this.btnCSV.TabIndex = 2;
            this.btnCSV.Text = "参照";
            this.btnCSV.UseVisualStyleBackColor = true;
            this.btnCSV.Click += new System.EventHandler(this.btnCSV_Click);
            // 
            // txtCSV
            // 
            this.txtCSV.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCSV.Location = new System.Drawing.Point(4, 3);
            this.txtCSV.Margin = new System.Windows.Forms.Padding(2);
            this.txtCSV.Name = "txtCSV";
            this.txtCSV.Size = new System.Drawing.Size(311, 19);
            this.txtCSV.TabIndex = 1;
            // 
            // rdbOutputCurrent
            // 
            this.rdbOutputCurrent.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbOutputCurrent.Checked = true;
            this.rdbOutputCurrent.Location = new System.Drawing.Point(15, 52);
            this.rdbOutputCurrent.Name = "rdbOutputCurrent";
            this.rdbOutputCurrent.Size = new System.Drawing.Size(120, 25);
            this.rdbOutputCurrent.TabIndex = 2;
            this.rdbOutputCurrent.TabStop = true;
            this.rdbOutputCurrent.Tag = "1";
            this.rdbOutputCurrent.Text = "カレントページに挿入";
            this.rdbOutputCurrent.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbOutputCurrent.UseVisualStyleBackColor = true;
            this.rdbOutputCurrent.CheckedChanged += new System.EventHandler(this.rdbOutput_CheckedChanged);
            // 
            // rdbOutputCSV
            // 
            this.rdbOutputCSV.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbOutputCSV.Location = new System.Drawing.Point(15, 114);
            this.rdbOutputCSV.Name = "rdbOutputCSV";
            this.rdbOutputCSV.Size = new System.Drawing.Size(120, 25);
            this.rdbOutputCSV.TabIndex = 5;
            this.rdbOutputCSV.Tag = "3";
            this.rdbOutputCSV.Text = "CSV出力";
            this.rdbOutputCSV.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbOutputCSV.UseVisualStyleBackColor = true;
            this.rdbOutputCSV.CheckedChanged += new System.EventHandler(this.rdbOutput_CheckedChanged);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(527, 629);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 30);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "作成";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(607, 629);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 30);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "終了";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // txtBuhin1
            // 
            this.txtBuhin1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtBuhin1.Location = new System.Drawing.Point(4, 20);
            this.txtBuhin1.Name = "txtBuhin1";
            this.txtBuhin1.Size = new System.Drawing.Size(281, 19);
            this.txtBuhin1.TabIndex = 0;
            // 
            // btnBuhin1
            // 
            this.btnBuhin1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBuhin1.Location = new System.Drawing.Point(289, 17);
            this.btnBuhin1.Name = "btnBuhin1";
            this.btnBuhin1.Size = new System.Drawing.Size(47, 24);
            this.btnBuhin1.TabIndex = 1;
            this.btnBuhin1.Text = "参照";
            this.btnBuhin1.UseVisualStyleBackColor = true;
            this.btnBuhin1.Click += new System.EventHandler(this.btnForm_Click);
            // 
            // grbForm
            // 
            this.grbForm.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grbForm.Controls.Add(this.btnProfile);
            this.grbForm.Controls.Add(this.pnlFormSelect);
            this.grbForm.Controls.Add(this.pnlForm);
            this.grbForm.Controls.Add(this.pnlOutput);
            this.grbForm.Location = new System.Drawing.Point(3, 9);
            this.grbForm.Name = "grbForm";
            this.grbForm.Size = new System.Drawing.Size(517, 390);
            this.grbForm.TabIndex = 1;
            this.grbForm.TabStop = false;
            this.grbForm.Text = "出力項目";
            // 
            // btnProfile
            // 
            this.btnProfile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnProfile.Location = new System.Drawing.Point(378, 16);
            this.btnProfile.Name = "btnProfile";
            this.btnProfile.Size = new System.Drawing.Size(120, 25);
            this.btnProfile.TabIndex = 1;
            this.btnProfile.Text = "システム設定取得";
            this.btnProfile.UseVisualStyleBackColor = true;
            this.btnProfile.Click += new System.EventHandler(this.btnProfile_Click);
            // 
            // pnlFormSelect
            // 
            this.pnlFormSelect.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.pnlFormSelect.Controls.Add(this.rdbCable);
            this.pnlFormSelect.Controls.Add(this.rdbDevice);
            this.pnlFormSelect.Controls.Add(this.rdbMokuji);
            this.pnlFormSelect.Controls.Add(this.rdbTanshi);
            this.pnlFormSelect.Controls.Add(this.rdbNetList);
            this.pnlFormSelect.Controls.Add(this.rdbBuhin2);
            this.pnlFormSelect.Controls.Add(this.rdbBuhin1);
            this.pnlFormSelect.Location = new System.Drawing.Point(9, 47);
            this.pnlFormSelect.Name = "pnlFormSelect";
            this.pnlFormSelect.Size = new System.Drawing.Size(145, 337);
            this.pnlFormSelect.TabIndex = 13;
            // 
            // rdbCable
            // 
            this.rdbCable.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbCable.Location = new System.Drawing.Point(3, 285);
            this.rdbCable.Name = "rdbCable";
            this.rdbCable.Size = new System.Drawing.Size(141, 41);
            this.rdbCable.TabIndex = 6;
            this.rdbCable.Tag = "6";
            this.rdbCable.Text = "ケーブルリスト";
            this.rdbCable.UseVisualStyleBackColor = true;
            this.rdbCable.CheckedChanged += new System.EventHandler(this.rdbKind_CheckedChanged);
            // 
            // rdbDevice
            // 
            this.rdbDevice.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbDevice.Location = new System.Drawing.Point(3, 238);
            this.rdbDevice.Name = "rdbDevice";
            this.rdbDevice.Size = new System.Drawing.Size(141, 41);
            this.rdbDevice.TabIndex = 5;
            this.rdbDevice.Tag = "5";
            this.rdbDevice.Text = "機器リスト";
            this.rdbDevice.UseVisualStyleBackColor = true;
            this.rdbDevice.CheckedChanged += new System.EventHandler(this.rdbKind_CheckedChanged);
            // 
            // rdbMokuji
            // 
            this.rdbMokuji.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbMokuji.Location = new System.Drawing.Point(3, 191);
            this.rdbMokuji.Name = "rdbMokuji";
            this.rdbMokuji.Size = new System.Drawing.Size(141, 41);
            this.rdbMokuji.TabIndex = 4;
            this.rdbMokuji.Tag = "4";
            this.rdbMokuji.Text = "目次";
            this.rdbMokuji.UseVisualStyleBackColor = true;
            this.rdbMokuji.CheckedChanged += new System.EventHandler(this.rdbKind_CheckedChanged);
            // 
            // rdbTanshi
            // 
            this.rdbTanshi.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbTanshi.Location = new System.Drawing.Point(3, 144);
            this.rdbTanshi.Name = "rdbTanshi";
            this.rdbTanshi.Size = new System.Drawing.Size(141, 41);
            this.rdbTanshi.TabIndex = 3;
            this.rdbTanshi.Tag = "3";
            this.rdbTanshi.Text = "端子台表";
            this.rdbTanshi.UseVisualStyleBackColor = true;
            this.rdbTanshi.CheckedChanged += new System.EventHandler(this.rdbKind_CheckedChanged);
            // 
            // rdbNetList
            // 
            this.rdbNetList.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbNetList.Location = new System.Drawing.Point(3, 97);
            this.rdbNetList.Name = "rdbNetList";
            this.rdbNetList.Size = new System.Drawing.Size(141, 41);
            this.rdbNetList.TabIndex = 2;
            this.rdbNetList.Tag = "2";
            this.rdbNetList.Text = "接続リスト";
            this.rdbNetList.UseVisualStyleBackColor = true;
            this.rdbNetList.CheckedChanged += new System.EventHandler(this.rdbKind_CheckedChanged);
            // 
            // rdbBuhin2
            // 
            this.rdbBuhin2.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbBuhin2.Location = new System.Drawing.Point(3, 50);
            this.rdbBuhin2.Name = "rdbBuhin2";
            this.rdbBuhin2.Size = new System.Drawing.Size(141, 41);
            this.rdbBuhin2.TabIndex = 1;
            this.rdbBuhin2.Tag = "1";
            this.rdbBuhin2.Text = "部品集計表\r\n(メーカー＋型番)";
            this.rdbBuhin2.UseVisualStyleBackColor = true;
            this.rdbBuhin2.CheckedChanged += new System.EventHandler(this.rdbKind_CheckedChanged);
            // 
            // rdbBuhin1
            // 
            this.rdbBuhin1.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbBuhin1.Checked = true;
            this.rdbBuhin1.Location = new System.Drawing.Point(3, 3);
            this.rdbBuhin1.Name = "rdbBuhin1";
            this.rdbBuhin1.Size = new System.Drawing.Size(141, 41);
            this.rdbBuhin1.TabIndex = 0;
            this.rdbBuhin1.TabStop = true;
            this.rdbBuhin1.Tag = "0";
            this.rdbBuhin1.Text = "部品表\r\n(器具番号＋ロケーション)";
            this.rdbBuhin1.UseVisualStyleBackColor = true;
            this.rdbBuhin1.CheckedChanged += new System.EventHandler(this.rdbKind_CheckedChanged);
            // 
            // pnlForm
            // 
            this.pnlForm.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlForm.Controls.Add(this.pnlCable);
            this.pnlForm.Controls.Add(this.pnlDevice);
            this.pnlForm.Controls.Add(this.pnlMokuji);
            this.pnlForm.Controls.Add(this.pnlTanshi);
            this.pnlForm.Controls.Add(this.pnlNetList);
            this.pnlForm.Controls.Add(this.pnlBuhin2);
            this.pnlForm.Controls.Add(this.pnlBuhin1);
            this.pnlForm.Location = new System.Drawing.Point(159, 47);
            this.pnlForm.Name = "pnlForm";
            this.pnlForm.Size = new System.Drawing.Size(348, 338);
            this.pnlForm.TabIndex = 14;
            // 
            // pnlCable
            // 
            this.pnlCable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlCable.Controls.Add(this.label4);
            this.pnlCable.Controls.Add(this.btnCable);
            this.pnlCable.Controls.Add(this.txtCable);
            this.pnlCable.Enabled = false;
            this.pnlCable.Location = new System.Drawing.Point(3, 286);
            this.pnlCable.Name = "pnlCable";
            this.pnlCable.Size = new System.Drawing.Size(341, 40);
            this.pnlCable.TabIndex = 7;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(2, 2);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(75, 12);
            this.label4.TabIndex = 0;
            this.label4.Text = "フォームファイル";
            // 
            // btnCable
            // 
            this.btnCable.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCable.Location = new System.Drawing.Point(289, 17);
            this.btnCable.Name = "btnCable";
            this.btnCable.Size = new System.Drawing.Size(47, 24);
            this.btnCable.TabIndex = 2;
            this.btnCable.Text = "参照";
            this.btnCable.UseVisualStyleBackColor = true;
            this.btnCable.Click += new System.EventHandler(this.btnForm_Click);
            // 
            // txtCable
            // 
            this.txtCable.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCable.Location = new System.Drawing.Point(4, 20);
            this.txtCable.Name = "txtCable";
            this.txtCable.Size = new System.Drawing.Size(281, 19);
            this.txtCable.TabIndex = 1;
            // 
            // pnlDevice
            // 
            this.pnlDevice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlDevice.Controls.Add(this.label1);
            this.pnlDevice.Controls.Add(this.btnDevice);
            this.pnlDevice.Controls.Add(this.txtDevice);
            this.pnlDevice.Enabled = false;
            this.pnlDevice.Location = new System.Drawing.Point(3, 237);
            this.pnlDevice.Name = "pnlDevice";
            this.pnlDevice.Size = new System.Drawing.Size(341, 40);
            this.pnlDevice.TabIndex = 6;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(2, 2);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(75, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "フォームファイル";
            // 
            // btnDevice
            // 
            this.btnDevice.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDevice.Location = new System.Drawing.Point(289, 17);
            this.btnDevice.Name = "btnDevice";
            this.btnDevice.Size = new System.Drawing.Size(47, 24);
            this.btnDevice.TabIndex = 2;
            this.btnDevice.Text = "参照";
            this.btnDevice.UseVisualStyleBackColor = true;
            this.btnDevice.Click += new System.EventHandler(this.btnForm_Click);
            // 
            // txtDevice
            // 
            this.txtDevice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDevice.Location = new System.Drawing.Point(4, 20);
            this.txtDevice.Name = "txtDevice";
            this.txtDevice.Size = new System.Drawing.Size(281, 19);
            this.txtDevice.TabIndex = 1;
            // 
            // pnlMokuji
            // 
            this.pnlMokuji.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlMokuji.Controls.Add(this.label12);
            this.pnlMokuji.Controls.Add(this.btnMokuji);
            this.pnlMokuji.Controls.Add(this.txtMokuji);
            this.pnlMokuji.Enabled = false;
            this.pnlMokuji.Location = new System.Drawing.Point(3, 191);
            this.pnlMokuji.Name = "pnlMokuji";
            this.pnlMokuji.Size = new System.Drawing.Size(341, 40);
            this.pnlMokuji.TabIndex = 5;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(2, 2);
            this.label12.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(75, 12);
            this.label12.TabIndex = 0;
            this.label12.Text = "フォームファイル";
            // 
            // btnMokuji
            // 
            this.btnMokuji.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMokuji.Location = new System.Drawing.Point(289, 17);
            this.btnMokuji.Name = "btnMokuji";
            this.btnMokuji.Size = new System.Drawing.Size(47, 24);
            this.btnMokuji.TabIndex = 2;
            this.btnMokuji.Text = "参照";
            this.btnMokuji.UseVisualStyleBackColor = true;
            this.btnMokuji.Click += new System.EventHandler(this.btnForm_Click);
            // 
            // txtMokuji
            // 
            this.txtMokuji.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtMokuji.Location = new System.Drawing.Point(4, 20);
            this.txtMokuji.Name = "txtMokuji";
            this.txtMokuji.Size = new System.Drawing.Size(281, 19);
            this.txtMokuji.TabIndex = 1;
            // 
            // pnlTanshi
            // 
            this.pnlTanshi.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlTanshi.Controls.Add(this.label10);
            this.pnlTanshi.Controls.Add(this.btnTanshi);
            this.pnlTanshi.Controls.Add(this.txtTanshi);
            this.pnlTanshi.Enabled = false;
            this.pnlTanshi.Location = new System.Drawing.Point(3, 144);
            this.pnlTanshi.Name = "pnlTanshi";
            this.pnlTanshi.Size = new System.Drawing.Size(341, 40);
            this.pnlTanshi.TabIndex = 4;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(2, 2);
            this.label10.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(75, 12);
            this.label10.TabIndex = 0;
            this.label10.Text = "フォームファイル";
            // 
            // btnTanshi
            // 
            this.btnTanshi.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTanshi.Location = new System.Drawing.Point(289, 17);
            this.btnTanshi.Name = "btnTanshi";
            this.btnTanshi.Size = new System.Drawing.Size(47, 24);
            this.btnTanshi.TabIndex = 2;
            this.btnTanshi.Text = "参照";
            this.btnTanshi.UseVisualStyleBackColor = true;
            this.btnTanshi.Click += new System.EventHandler(this.btnForm_Click);
            // 
            // txtTanshi
            // 
            this.txtTanshi.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtTanshi.Location = new System.Drawing.Point(4, 20);
            this.txtTanshi.Name = "txtTanshi";
            this.txtTanshi.Size = new System.Drawing.Size(281, 19);
            this.txtTanshi.TabIndex = 1;
            // 
            // pnlNetList
            // 
            this.pnlNetList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlNetList.Controls.Add(this.label8);
            this.pnlNetList.Controls.Add(this.btnNetList);
            this.pnlNetList.Controls.Add(this.txtNetList);
            this.pnlNetList.Enabled = false;
            this.pnlNetList.Location = new System.Drawing.Point(3, 97);
            this.pnlNetList.Name = "pnlNetList";
            this.pnlNetList.Size = new System.Drawing.Size(341, 40);
            this.pnlNetList.TabIndex = 3;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(2, 2);
            this.label8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(75, 12);
            this.label8.TabIndex = 0;
            this.label8.Text = "フォームファイル";
            // 
            // btnNetList
            // 
            this.btnNetList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNetList.Location = new System.Drawing.Point(289, 17);
            this.btnNetList.Name = "btnNetList";
            this.btnNetList.Size = new System.Drawing.Size(47, 24);
            this.btnNetList.TabIndex = 2;
            this.btnNetList.Text = "参照";
            this.btnNetList.UseVisualStyleBackColor = true;
            this.btnNetList.Click += new System.EventHandler(this.btnForm_Click);
            // 
            // txtNetList
            // 
            this.txtNetList.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNetList.Location = new System.Drawing.Point(4, 20);
            this.txtNetList.Name = "txtNetList";
            this.txtNetList.Size = new System.Drawing.Size(281, 19);
            this.txtNetList.TabIndex = 1;
            // 
            // pnlBuhin2
            // 
            this.pnlBuhin2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlBuhin2.Controls.Add(this.label6);
            this.pnlBuhin2.Controls.Add(this.btnBuhin2);
            this.pnlBuhin2.Controls.Add(this.txtBuhin2);
            this.pnlBuhin2.Enabled = false;
            this.pnlBuhin2.Location = new System.Drawing.Point(3, 50);
            this.pnlBuhin2.Name = "pnlBuhin2";
            this.pnlBuhin2.Size = new System.Drawing.Size(341, 40);
            this.pnlBuhin2.TabIndex = 2;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(2, 2);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(75, 12);
            this.label6.TabIndex = 0;
            this.label6.Text = "フォームファイル";
            // 
            // btnBuhin2
            // 
            this.btnBuhin2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBuhin2.Location = new System.Drawing.Point(289, 17);
            this.btnBuhin2.Name = "btnBuhin2";
            this.btnBuhin2.Size = new System.Drawing.Size(47, 24);
            this.btnBuhin2.TabIndex = 2;
            this.btnBuhin2.Text = "参照";
            this.btnBuhin2.UseVisualStyleBackColor = true;
            this.btnBuhin2.Click += new System.EventHandler(this.btnForm_Click);
            // 
            // txtBuhin2
            // 
            this.txtBuhin2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtBuhin2.Location = new System.Drawing.Point(4, 20);
            this.txtBuhin2.Name = "txtBuhin2";
            this.txtBuhin2.Size = new System.Drawing.Size(281, 19);
            this.txtBuhin2.TabIndex = 1;
            // 
            // pnlBuhin1
            // 
            this.pnlBuhin1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlBuhin1.Controls.Add(this.label2);
            this.pnlBuhin1.Controls.Add(this.btnBuhin1);
            this.pnlBuhin1.Controls.Add(this.txtBuhin1);
            this.pnlBuhin1.Location = new System.Drawing.Point(3, 3);
            this.pnlBuhin1.Name = "pnlBuhin1";
            this.pnlBuhin1.Size = new System.Drawing.Size(341, 40);
            this.pnlBuhin1.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(2, 2);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "フォームファイル";
            // 
            // pnlOutput
            // 
            this.pnlOutput.Controls.Add(this.rdbSelectItem);
            this.pnlOutput.Controls.Add(this.rdbForm);
            this.pnlOutput.Location = new System.Drawing.Point(9, 15);
            this.pnlOutput.Name = "pnlOutput";
            this.pnlOutput.Size = new System.Drawing.Size(250, 28);
            this.pnlOutput.TabIndex = 0;
            // 
            // rdbSelectItem
            // 
            this.rdbSelectItem.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbSelectItem.Location = new System.Drawing.Point(126, 1);
            this.rdbSelectItem.Name = "rdbSelectItem";
            this.rdbSelectItem.Size = new System.Drawing.Size(120, 25);
            this.rdbSelectItem.TabIndex = 1;
            this.rdbSelectItem.Tag = "2";
            this.rdbSelectItem.Text = "項目選択";
            this.rdbSelectItem.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbSelectItem.UseVisualStyleBackColor = true;
            this.rdbSelectItem.CheckedChanged += new System.EventHandler(this.rdbForm_CheckedChanged);
            // 
            // rdbForm
            // 
            this.rdbForm.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbForm.Checked = true;
            this.rdbForm.Location = new System.Drawing.Point(3, 1);
            this.rdbForm.Name = "rdbForm";
            this.rdbForm.Size = new System.Drawing.Size(120, 25);
            this.rdbForm.TabIndex = 0;
            this.rdbForm.TabStop = true;
            this.rdbForm.Tag = "1";
            this.rdbForm.Text = "フォーム使用";
            this.rdbForm.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbForm.UseVisualStyleBackColor = true;
            this.rdbForm.CheckedChanged += new System.EventHandler(this.rdbForm_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.treeLocation);
            this.groupBox1.Controls.Add(this.chkLocationAll);
            this.groupBox1.Controls.Add(this.gridLocation);
            this.groupBox1.Location = new System.Drawing.Point(3, 9);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(152, 608);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "出力対象";
            // 
            // treeLocation
            // 
            this.treeLocation.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeLocation.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeLocation.CheckBoxes = true;
            this.treeLocation.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.treeLocation.Location = new System.Drawing.Point(8, 19);
            this.treeLocation.Name = "treeLocation";
            this.treeLocation.PathSeparator = "_";
            this.treeLocation.ShowNodeToolTips = true;
            this.treeLocation.Size = new System.Drawing.Size(137, 579);
            this.treeLocation.TabIndex = 2;
            this.treeLocation.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeLocation_AfterCheck);
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "dwg";
            this.openFileDialog.Filter = "DWGファイル|*.dwg";
            this.openFileDialog.Title = "フォーム選択";
            // 
            // outPathFileDialog
            // 
            this.outPathFileDialog.DefaultExt = "csv";
            this.outPathFileDialog.Filter = "CSVファイル|*.csv";
            this.outPathFileDialog.OverwritePrompt = false;
            // 
            // chkConsis
            // 
            this.chkConsis.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkConsis.AutoSize = true;
            this.chkConsis.Location = new System.Drawing.Point(284, 637);
            this.chkConsis.Name = "chkConsis";
            this.chkConsis.Size = new System.Drawing.Size(228, 16);
            this.chkConsis.TabIndex = 4;
            this.chkConsis.Text = "整合性チェック結果の確認は終了している。";
            this.chkConsis.UseVisualStyleBackColor = true;
            this.chkConsis.CheckedChanged += new System.EventHandler(this.chkConsis_CheckedChanged);
            // 
            // checkOption
            // 
            this.checkOption.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkOption.AutoSize = true;
            this.checkOption.Location = new System.Drawing.Point(15, 21);
            this.checkOption.Name = "checkOption";
            this.checkOption.Size = new System.Drawing.Size(100, 16);
            this.checkOption.TabIndex = 0;
            this.checkOption.Text = "付属品を含める";
            this.checkOption.UseVisualStyleBackColor = true;
            // 
            // groupSetting
            // 
            this.groupSetting.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupSetting.Controls.Add(this.btnTableDivideSettings);
            this.groupSetting.Controls.Add(this.checkOption);
            this.groupSetting.Location = new System.Drawing.Point(2, 562);
            this.groupSetting.Name = "groupSetting";
            this.groupSetting.Size = new System.Drawing.Size(517, 55);
            this.groupSetting.TabIndex = 3;
            this.groupSetting.TabStop = false;
            this.groupSetting.Text = "出力設定";
            // 
            // btnTableDivideSettings
            // 
            this.btnTableDivideSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTableDivideSettings.Location = new System.Drawing.Point(118, 17);
            this.btnTableDivideSettings.Name = "btnTableDivideSettings";
            this.btnTableDivideSettings.Size = new System.Drawing.Size(86, 23);
            this.btnTableDivideSettings.TabIndex = 8;
            this.btnTableDivideSettings.Text = "表の分割設定";
            this.btnTableDivideSettings.UseVisualStyleBackColor = true;
            this.btnTableDivideSettings.Click += new System.EventHandler(this.btnTableDivideSettings_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(3, 3);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.groupBox1);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.grbForm);
            this.splitContainer1.Panel2.Controls.Add(this.groupSetting);
            this.splitContainer1.Panel2.Controls.Add(this.grbOutputPath);
            this.splitContainer1.Size = new System.Drawing.Size(684, 620);
            this.splitContainer1.SplitterDistance = 157;
            this.splitContainer1.TabIndex = 7;
            // 
            // dataGridViewCheckBoxColumn1
            // 
            this.dataGridViewCheckBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.dataGridViewCheckBoxColumn1.HeaderText = "";
            this.dataGridViewCheckBoxColumn1.MinimumWidth = 30;
            this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
            this.dataGridViewCheckBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewCheckBoxColumn1.Width = 30;
            // 
            // FormOutput
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(695, 665);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.chkConsis);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "FormOutput";
            this.Text = "帳票出力";
            ((System.ComponentModel.ISupportInitialize)(this.gridLocation)).EndInit();
            this.grbOutputPath.ResumeLayout(false);
            this.pnlExcel.ResumeLayout(false);
            this.pnlExcel.PerformLayout();
            this.pnlCSV.ResumeLayout(false);
            this.pnlCSV.PerformLayout();
            this.grbForm.ResumeLayout(false);
            this.pnlFormSelect.ResumeLayout(false);
            this.pnlForm.ResumeLayout(false);
            this.pnlCable.ResumeLayout(false);
            this.pnlCable.PerformLayout();
            this.pnlDevice.ResumeLayout(false);
            this.pnlDevice.PerformLayout();
            this.pnlMokuji.ResumeLayout(false);
            this.pnlMokuji.PerformLayout();
            this.pnlTanshi.ResumeLayout(false);
            this.pnlTanshi.PerformLayout();
            this.pnlNetList.ResumeLayout(false);
            this.pnlNetList.PerformLayout();
            this.pnlBuhin2.ResumeLayout(false);
            this.pnlBuhin2.PerformLayout();
            this.pnlBuhin1.ResumeLayout(false);
            this.pnlBuhin1.PerformLayout();
            this.pnlOutput.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupSetting.ResumeLayout(false);
            this.groupSetting.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Several of these controls have their Name used as an INI key in OnLoad and btnOK_Click,
        /// so renaming one drops its stored value.
        /// </summary>
        private System.Windows.Forms.RadioButton rdbOutputNew;
        private System.Windows.Forms.RadioButton rdbOutputExcel;
        private System.Windows.Forms.GroupBox grbOutputPath;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.RadioButton rdbOutputCurrent;
        private System.Windows.Forms.RadioButton rdbOutputCSV;
        private System.Windows.Forms.TextBox txtBuhin1;
        private System.Windows.Forms.Button btnBuhin1;
        private System.Windows.Forms.GroupBox grbForm;
        private System.Windows.Forms.RadioButton rdbSelectItem;
        private System.Windows.Forms.RadioButton rdbForm;
        private System.Windows.Forms.DataGridView gridLocation;
        private System.Windows.Forms.CheckBox chkLocationAll;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ClmCheck;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.Button btnCSV;
        private System.Windows.Forms.TextBox txtCSV;
        private System.Windows.Forms.SaveFileDialog outPathFileDialog;
        private System.Windows.Forms.Panel pnlCSV;
        private System.Windows.Forms.Panel pnlBuhin1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Panel pnlExcel;
        private System.Windows.Forms.Button btnExcel;
        private System.Windows.Forms.TextBox txtExcel;
        private System.Windows.Forms.Panel pnlFormSelect;
        private System.Windows.Forms.RadioButton rdbMokuji;
        private System.Windows.Forms.RadioButton rdbTanshi;
        private System.Windows.Forms.RadioButton rdbNetList;
        private System.Windows.Forms.RadioButton rdbBuhin2;
        private System.Windows.Forms.RadioButton rdbBuhin1;
        private System.Windows.Forms.Panel pnlOutput;
        private System.Windows.Forms.Panel pnlMokuji;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Button btnMokuji;
        private System.Windows.Forms.TextBox txtMokuji;
        private System.Windows.Forms.Panel pnlTanshi;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Button btnTanshi;
        private System.Windows.Forms.TextBox txtTanshi;
        private System.Windows.Forms.Panel pnlNetList;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Button btnNetList;
        private System.Windows.Forms.TextBox txtNetList;
        private System.Windows.Forms.Panel pnlBuhin2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button btnBuhin2;
        private System.Windows.Forms.TextBox txtBuhin2;
        private System.Windows.Forms.Panel pnlForm;
        private System.Windows.Forms.CheckBox chkConsis;
        private System.Windows.Forms.Button btnProfile;
        private System.Windows.Forms.RadioButton rdbDevice;
        private System.Windows.Forms.Panel pnlDevice;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnDevice;
        private System.Windows.Forms.TextBox txtDevice;
        private System.Windows.Forms.CheckBox checkOption;
        private System.Windows.Forms.GroupBox groupSetting;
        private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
        private System.Windows.Forms.ComboBox comboFolder;
        private System.Windows.Forms.RadioButton rdbCable;
        private System.Windows.Forms.Panel pnlCable;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnCable;
        private System.Windows.Forms.TextBox txtCable;
        private System.Windows.Forms.TreeView treeLocation;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Button btnTableDivideSettings;

        #endregion

    }
}
