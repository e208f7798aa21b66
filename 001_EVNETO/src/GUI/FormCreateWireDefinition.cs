/*
 * Edits the wire style definitions kept in the M_WireStyleList table of the master database
 * through a grid of name, color, kind, width and description. Loading creates the table if it is
 * missing and fills the grid sorted by name with a numeric-aware comparer. It also records each
 * loaded name in _existWireNames and in that name cell's Tag. Registering reads every grid row and
 * rejects duplicate or blank names. It then updates rows whose name is already known, inserts the
 * rest, and deletes known names that were not saved. The delete button and the paste handling also
 * change the grid and _existWireNames, so later registrations see their effects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.ProjectObject;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
	/// <summary>ワイヤー種別定義画面</summary>
	public class FormCreateWireDefinition : FormBase
	{
		#region コンストラクタ

		/// <summary>コンストラクタ</summary>
		public FormCreateWireDefinition()
		{
			InitializeComponent();
		}

		#endregion

		#region フィールド

		/// <summary><see cref="FormCreateWireDefinition"/>で扱うワイヤー種別の名称一覧</summary>
		/// <remarks>
		/// <para>名称の変更等の行った場合のためにRowを持たない。</para>
		/// <para>このリストに残った名称が、データベースから削除する対象となる。</para>
		/// <para>名称は直接使用することを禁止する。使用する場合は、<see cref="StringUtils.EscapeSql"/>でエスケープして使用する。</para>
		/// </remarks>
		private readonly List<string> _existWireNames = new List<string>();

		#endregion

		#region イベントハンドラ

		/// <summary>初期化処理</summary>
		private void FormCreateWirAttribute_Load(object sender, EventArgs e)
		{
			try
			{
				DataTable oDt;
				using (DBConnection oMaster = new DBConnection(SystemManager.Instance.MasterDBPath, true))
				{
					// テーブルが無ければ作成
					string sql = "CREATE TABLE IF NOT EXISTS M_WireStyleList (" +
								"WireName     TEXT     NOT NULL," +
								"Color        TEXT," +
								"Kind         TEXT," +
								"Width        TEXT," +
								"Desc         TEXT," +
								"PRIMARY KEY (WireName)" +
							");";
					// The table is created before the query so that the query has a table to read
					// on a fresh database.
					oMaster.Execute(sql);

					// データベースからワイヤー種別情報を取得
					oDt = oMaster.Execute(SQLCreater.WireStyleList());
				}

				// 一時的にレイアウトロジックを処理停止
				gridAtt.SuspendLayout();

				#region データベースから登録データを解釈して名称リストへ格納

				List<WireDefinition> wires = new List<WireDefinition>();
				foreach (DataRow row in oDt.Rows)
				{
					// NULL columns arrive as DBNull, whose ToString gives an empty string, so the
					// optional fields load as "" rather than null.
					wires.Add(new WireDefinition(row["WireName"].ToString(), row["Color"].ToString(), row["Kind"].ToString(), row["Width"].ToString(), row["Desc"].ToString()));
				}

				// 存在する名称リストを格納
				_existWireNames.AddRange(wires.Select(w => w.WireName));

				// 並べ替え
				wires = wires.OrderBy(w => w.WireName, new NumericStringComparer()).ToList();

				#endregion

				#region 登録されている明細を積み上げ、リストを作成

				// リスト生成
				ClmColor.Items.AddRange(wires.Select(l => l.Color).Distinct().ToArray());
				// Each combo column starts with the distinct values of its field among the loaded
				// rows, so every loaded value is a valid choice. Values typed or pasted later are
				// added by the validating and paste handlers.
				ClmKind.Items.AddRange(wires.Select(l => l.Kind).Distinct().ToArray());
				ClmWidth.Items.AddRange(wires.Select(l => l.Width).Distinct().ToArray());

				// 画面に表示
				foreach (WireDefinition wire in wires)
				{
					// The Tag keeps the loaded name after the user edits the cell, and
					// btnErase_Click uses it to decide whether the row exists in the database.
					int rowIndex = gridAtt.Rows.Add(new string[] { wire.WireName, wire.Color, wire.Kind, wire.Width, wire.Desc });

					// 変更前の名称を、セルのTagプロパティに格納
					gridAtt.Rows[rowIndex].Cells[ClmName.Name].Tag = wire.WireName;
				}
				gridAtt.ResumeLayout();

				#endregion

				// The row-number painting handler is attached only after the rows have loaded
				// without error.
				gridAtt.CellPainting += PaintRowNumber;
			}
			catch (Exception ex)
			{
				// On failure the error is shown and logged, and the form stays open with whatever
				// rows were added before the exception.
				Message.ErrorFormat("画面の初期化に失敗しました。\n{0}", ex.Message);
				SystemManager.Instance.LOGGER.Error(ex);
			}
		}

		/// <summary>登録処理</summary>
		private void btnRegist_Click(object sender, EventArgs e)
		{
			SystemManager.Instance.LOGGER.Info("---WireStyleList登録開始---");
			try
			{
				#region 確定情報を取得

				// 明細を解釈してリストへ格納
				List<WireDefinition> wires = new List<WireDefinition>();
				// Rows are read in displayed order, and only the new-row placeholder is skipped,
				// which is always last. So a row's index in wires plus one equals the row number
				// shown to the user.
				foreach (DataGridViewRow row in gridAtt.Rows)
				{
					// 編集途中の新規行は対象外
					if (row.IsNewRow) { continue; }

					// Trimming only the name makes "A " and "A" count as the same name in the
					// duplicate check; the other fields are saved as entered.
					WireDefinition wire = new WireDefinition(
						GetCell(row, ClmName.Name).Trim(),		// 名称は入力値をトリムして処理する
						GetCell(row, ClmColor.Name),
						GetCell(row, ClmKind.Name),
						GetCell(row, ClmWidth.Name),
						GetCell(row, ClmDesc.Name));
					wires.Add(wire);
				}
				#endregion

				#region 登録しようとしている情報に不備が無いか確認

				// 行とそれに対応した名称を保持した一時的なリストを生成
				List<NameIndexPair<string, int>> tmp = wires.Select((w, i) => new NameIndexPair<string, int>(w.WireName, i)).ToList();

				// 1. 名称の重複が無いか
				IEnumerable<IGrouping<string, NameIndexPair<string, int>>> groupByName = tmp.GroupBy(n => n.Name);
				// Example: names A, B, A at indexes 0, 1, 2 form a group A of count 2, so the
				// message lists rows 1 and 3. Several blank names also form one group and are
				// reported here as duplicates first.
				IEnumerable<IGrouping<string, NameIndexPair<string, int>>> duplicateNames = groupByName.Where(g => g.Count() > 1);

				// 2. 名称が空欄の行が無いか
				IEnumerable<IGrouping<string, NameIndexPair<string, int>>> emptyNames = groupByName.Where(g => string.IsNullOrEmpty(g.Key));

				// 入力上の不備がある場合、警告を表示して終了。
				if (duplicateNames.Any())
				{
					IEnumerable<string> rows = duplicateNames.SelectMany(g => g).Select(item => string.Format("{0}行目", item.Index + 1));
					Message.Error("同じ名称が入力されています。" + "\n\n" + string.Join("\n", rows));
					return;
				}
				// This check is reached only when there are no duplicates, so it reports exactly
				// one blank row.
				if (emptyNames.Any())
				{
					IEnumerable<string> rows = emptyNames.SelectMany(g => g).Select(item => string.Format("{0}行目", item.Index + 1));
					Message.Error("名称を入力してください。" + "\n\n" + string.Join("\n", rows));
					return;
				}
				#endregion

				#region INSERT文/UPDATE文 生成・実行

				using (DBConnection oMaster = new DBConnection(SystemManager.Instance.MasterDBPath, true))
				{
					// 登録処理
					List<string> savedNames = new List<string>();
					foreach (WireDefinition wire in wires)
					{
						// 既存の名称の行はUPDATE文で、新規・名称を変更した行はINSERT文を実行する
						string sqlText = string.Empty;
						// Only names loaded at start or already written to the database, and not
						// deleted, are in _existWireNames, so a renamed row's new name is missing
						// from it and goes to INSERT; its old name stays in the list and is deleted
						// after the loop.
						if (_existWireNames.Contains(wire.WireName))
						{
							// The same name is used in SET and WHERE, so this rewrites the other
							// four fields of the row keyed by that name.
							sqlText = string.Format(
								"UPDATE M_WireStyleList SET WireName = '{0}', Color = '{1}', Kind = '{2}', Width = '{3}', Desc = '{4}' WHERE WireName = '{5}';",
								StringUtils.EscapeSql(wire.WireName),
								StringUtils.EscapeSql(wire.Color),
								StringUtils.EscapeSql(wire.Kind),
								StringUtils.EscapeSql(wire.Width),
								StringUtils.EscapeSql(wire.Desc),
								StringUtils.EscapeSql(wire.WireName));

						}
						else
						{
							// The positional VALUES rely on the column order of the CREATE TABLE
							// in the load handler: WireName, Color, Kind, Width, Desc.
							sqlText = string.Format(
							"INSERT INTO M_WireStyleList VALUES ( '{0}', '{1}', '{2}', '{3}', '{4}'); ",
							StringUtils.EscapeSql(wire.WireName),
							StringUtils.EscapeSql(wire.Color),
							StringUtils.EscapeSql(wire.Kind),
							StringUtils.EscapeSql(wire.Width),
							StringUtils.EscapeSql(wire.Desc));
						}
						SystemManager.Instance.LOGGER.Debug(sqlText);
						oMaster.Execute(sqlText);

						// 登録済みの名称として保持する
						if (!_existWireNames.Contains(wire.WireName)) { _existWireNames.Add(wire.WireName); }
						// Example: A and B are loaded and B is renamed to C. A is updated and C is
						// inserted, while B stays in _existWireNames without being saved and is
						// deleted below. Recording C as known makes a second press of Register
						// update it instead of inserting it again.
						savedNames.Add(wire.WireName);
					}

					// 結果に存在しない、かつ、既存データが残っている場合は、既存データを削除する
					foreach (string wireName in _existWireNames.Where(n => !savedNames.Contains(n)).ToList())
					{
						// The candidates are copied with ToList before this loop because
						// DeleteFromDatabase removes names from _existWireNames while the loop
						// runs.
						DeleteFromDatabase(oMaster, wireName);
					}
				}
				#endregion

				// Setting DialogResult closes the form when it is shown modally. The validation
				// returns and the catch leave it open for correction.
				base.DialogResult = DialogResult.OK;
			}
			catch (Exception ex)
			{
				Message.ErrorFormat("登録処理に失敗しました。\n{0}", ex.Message);
				SystemManager.Instance.LOGGER.Error(ex);
			}
			// This line runs after success or a caught exception, but the early validation returns
			// skip it.
			SystemManager.Instance.LOGGER.Info("---WireStyleList登録終了---");
		}

		/// <summary>DataGridViewのセル検証イベントハンドラ</summary>
		private void gridAtt_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
		{
			DataGridView oGrid = (DataGridView)sender;
			// A combo cell whose value is not in its column's Items raises a data error. Adding
			// the typed text to Items first lets free input be stored as the cell value.
			if (oGrid.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn)
			{
				DataGridViewComboBoxColumn oColumn = (DataGridViewComboBoxColumn)oGrid.Columns[e.ColumnIndex];
				if (!oColumn.Items.Contains(e.FormattedValue))
				{
					oColumn.Items.Add(e.FormattedValue);
				}
				oGrid[e.ColumnIndex, e.RowIndex].Value = e.FormattedValue;
			}
		}

		/// <summary>DataGridViewのセル入場イベントハンドラ</summary>
		private void gridAtt_CellEnter(object sender, DataGridViewCellEventArgs e)
		{
			if (gridAtt.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn)
			{
				// Sending F4 opens the drop-down as soon as a combo cell is entered.
				SendKeys.Send("{F4}");
			}
		}

		/// <summary>DataGridViewのコントロール表示イベントハンドラ</summary>
		private void gridAtt_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
		{
			if (e.Control is DataGridViewComboBoxEditingControl && gridAtt.CurrentCell.OwningColumn.CellType.Name == "DataGridViewComboBoxCell")
			{
				DataGridViewComboBoxEditingControl cmb = (DataGridViewComboBoxEditingControl)e.Control;
				// DropDown style lets the user type text that is not in the list, which
				// gridAtt_CellValidating then adds to Items.
				cmb.DropDownStyle = ComboBoxStyle.DropDown;
			}
		}

		/// <summary>DataGridViewのキーダウンイベントハンドラ</summary>
		private void gridAtt_KeyDown(object sender, KeyEventArgs e)
		{
			// 選択セルを削除
			if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back)
			{
				// Only cell values are cleared and no rows are removed. A row whose name is
				// cleared this way fails the blank-name check on Register.
				foreach (DataGridViewCell cell in gridAtt.SelectedCells)
				{
					cell.Value = "";
				}
			}
			// クリップボードからペースト
			else if ((e.Modifiers & Keys.Control) == Keys.Control && e.KeyCode == Keys.V)
			{
				string s = Clipboard.GetText();

				// 文字列の行区切りが\rとなっている場合は置換
				s = s.Replace("\r\n", "\n");
				// After CRLF pairs are replaced, any lone CR also becomes a line break. For
				// example, "a\r\nb\rc" becomes "a\nb\nc".
				s = s.Replace("\r", "\n");

				// 改行を基準に行毎に分割
				string[] Lines = s.Split('\n');

				// Pasted color, kind and width values are added to their combo columns so the new
				// cells hold values the columns accept.
				Action<DataGridViewComboBoxColumn, string> importComboItem = (clm, txt) =>
				{
					if (!string.IsNullOrEmpty(txt) && !clm.Items.Contains(txt))
					{
						clm.Items.Add(txt);
					}
				};

				#region 文字列から情報を解釈して格納

				List<WireDefinition> list = new List<WireDefinition>();
				foreach (string line in Lines)
				{
					// Empty lines are skipped, including the empty last element produced when the
					// text ends with a line break.
					if (!string.IsNullOrEmpty(line))
					{
						int i = 0;
						string[] items = line.Split('\t');

						#region 行の先頭に空白を解釈して無視する

						// 空のセルをスキップ(テキストエリア)
						// テキストエリアから送信される文字列は           | 名称 | 色 | ・・・
						// のように、先頭に空白が付くようだ。よって、先頭が空白の場合は無視する

						if (items.Length == gridAtt.ColumnCount + 1 && string.IsNullOrEmpty(items[0]))
						{
							// With five grid columns, a line of six fields starting with an empty
							// one is shifted by one. For example, "\tA\tred\t..." reads A as the
							// name.
							i = 1;
						}
						#endregion

						// 構成体へ格納
						WireDefinition wire = WireDefinition.GetDefault();
						wire.WireName = items[i++];
						// Fields missing at the end of a line become "", and fields beyond the
						// description are ignored. The name always exists, because Split returns
						// at least one element.
						wire.Color = items.Length > i ? items[i++] : "";
						wire.Kind = items.Length > i ? items[i++] : "";
						wire.Width = items.Length > i ? items[i++] : "";
						wire.Desc = items.Length > i ? items[i] : "";

						list.Add(wire);

						// リストに存在しない要素は動的に追加する
						importComboItem(ClmColor, wire.Color);
						importComboItem(ClmKind, wire.Kind);
						importComboItem(ClmWidth, wire.Width);
					}
				}
				#endregion

				#region 格納した情報を表示

				foreach (WireDefinition wire in list)
				{
					// Pasted rows are appended without a Tag, so btnErase_Click treats them as
					// screen-only. Register updates them if their name is already in
					// _existWireNames and inserts them otherwise.
					gridAtt.Rows.Add(new string[] { wire.WireName, wire.Color, wire.Kind, wire.Width, wire.Desc });
				} 
				#endregion
			}
		}

		/// <summary>削除ボタンのクリックイベントハンドラ</summary>
		/// <remarks>選択されたセルを含む行を削除する。データベースから存在する名称を削除する。</remarks>
		private void btnErase_Click(object sender, EventArgs e)
		{
			try
			{
				// When no cell is selected there is nothing to delete, so the method returns.
				if (gridAtt.CurrentCell == null) { return; };

				// 選択しているセルを含む行情報を取得
				DataGridViewRow row = gridAtt.CurrentCell.OwningRow;

				// 新規行はNG
				if (row.IsNewRow) { return; }

				DataGridViewCell cell = gridAtt.CurrentRow.Cells[ClmName.Name];
				// An empty or never-set name cell gives an empty name, which is used only in the
				// confirmation text.
				string name = cell.Value == DBNull.Value || cell.Value == null ? string.Empty : cell.Value.ToString();
				// The Tag is set only for rows loaded from the database. A row is deleted from the
				// database only when its loaded name is still in _existWireNames.
				string orgName = cell.Tag == null ? string.Empty : cell.Tag.ToString();

				// 選択された行が、DBに存在していたか。
				if (!string.IsNullOrEmpty(orgName) && _existWireNames.Contains(orgName))
				{
					// 変更した場合「新しい名称(元の名称)」で削除  変更してない場合は「元の名称」で削除
					// データベースに登録されているものは、存在した名称から削除する。
					string msg = "データベースから " + name + "(元の名称:" + orgName + ") を削除しますか？" + "\n";
					if (name == orgName)
					{
						msg = "データベースから " + name + " を削除しますか？" + "\n";
					}

					if (MessageBox.Show(msg, "削除", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk)
						!= DialogResult.OK) { return; }

					using (DBConnection oMaster = new DBConnection(SystemManager.Instance.MasterDBPath, true))
					{
						// The delete is done by the loaded name, because an edited name has not
						// been written yet. It takes effect at once, without waiting for Register.
						DeleteFromDatabase(oMaster, orgName);
					}
				}
				else
				{
					// データベースから削除されないので、確認メッセージ調整
					if (MessageBox.Show("画面から " + name + " を削除しますか？" + "\n", "削除", MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk)
						!= DialogResult.OK) { return; }
				}

				// The row is removed only after the user confirms with OK in either branch.
				gridAtt.Rows.RemoveAt(gridAtt.CurrentRow.Index);
			}
			catch (Exception ex)
			{
				Message.ErrorFormat("削除処理に失敗しました。\n{0}", ex.Message);
				SystemManager.Instance.LOGGER.Error(ex);
			}
		}

		/// <summary>データベースからの削除処理</summary>
		/// <param name="master">データベース接続</param>
		/// <param name="name">ワイヤー種別名称</param>
		/// <remarks>nameには名称定義に使用できない文字が含まれているため、このメソッドではエスケープ処理を行う。</remarks>
		private void DeleteFromDatabase(DBConnection master, string name)
		{
			string sqlText = string.Format("DELETE FROM M_WireStyleList WHERE WireName = '{0}';", StringUtils.EscapeSql(name));
			SystemManager.Instance.LOGGER.Debug(sqlText);
			master.Execute(sqlText);
			// Removing the name stops the cleanup loop in btnRegist_Click from deleting it again.
			// It also means a later row with the same name is inserted rather than updated.
			_existWireNames.Remove(name);
		}
		#endregion

		#region Windows フォーム デザイナーで生成されたコード

		/// <summary> 使用中のリソースをすべてクリーンアップします。</summary>
		/// <param name="disposing">マネージド リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) { components.Dispose(); }
			base.Dispose(disposing);
		}

		/// <summary> デザイナー サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディターで変更しないでください。</summary>
		private void InitializeComponent()
		{
			btnCancel = new Button();
			btnRegist = new Button();
			gridAtt = new DataGridView();
			ClmName = new DataGridViewTextBoxColumn();
			ClmColor = new DataGridViewComboBoxColumn();
			ClmKind = new DataGridViewComboBoxColumn();
			ClmWidth = new DataGridViewComboBoxColumn();
			ClmDesc = new DataGridViewTextBoxColumn();
			btnErase = new Button();
			((System.ComponentModel.ISupportInitialize)gridAtt).BeginInit();
			SuspendLayout();
			// 
			// btnCancel
			// 
			btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new System.Drawing.Point(720, 385);
			btnCancel.Name = "btnCancel";
			btnCancel.Size = new System.Drawing.Size(85, 30);
			btnCancel.TabIndex = 3;
			btnCancel.Text = "終了";
			btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnRegist
			// 
			btnRegist.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			btnRegist.Location = new System.Drawing.Point(629, 385);
			btnRegist.Name = "btnRegist";
			btnRegist.Size = new System.Drawing.Size(85, 30);
			btnRegist.TabIndex = 2;
			btnRegist.Text = "登録";
			btnRegist.UseVisualStyleBackColor = true;
			btnRegist.Click += btnRegist_Click;
			// 
			// gridAtt
			// 
			gridAtt.AllowDrop = true;
			gridAtt.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			gridAtt.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			gridAtt.Columns.AddRange(new DataGridViewColumn[] { ClmName, ClmColor, ClmKind, ClmWidth, ClmDesc });
			gridAtt.Location = new System.Drawing.Point(12, 12);
			gridAtt.Name = "gridAtt";
			gridAtt.RowHeadersWidth = 30;
			gridAtt.RowTemplate.Height = 21;
			gridAtt.Size = new System.Drawing.Size(793, 367);
			gridAtt.TabIndex = 0;
			gridAtt.CellEnter += gridAtt_CellEnter;
			gridAtt.CellValidating += gridAtt_CellValidating;
			gridAtt.EditingControlShowing += gridAtt_EditingControlShowing;
			gridAtt.KeyDown += gridAtt_KeyDown;
			// 
			// ClmName
			// 
			ClmName.HeaderText = "名称";
			ClmName.Name = "ClmName";
			ClmName.Resizable = DataGridViewTriState.True;
			ClmName.SortMode = DataGridViewColumnSortMode.Programmatic;
			ClmName.Width = 200;
			// 
			// ClmColor
			// 
			ClmColor.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
			ClmColor.HeaderText = "被覆色";
			ClmColor.Name = "ClmColor";
			ClmColor.Resizable = DataGridViewTriState.True;
			ClmColor.SortMode = DataGridViewColumnSortMode.Automatic;
			// 
			// ClmKind
			// 
			ClmKind.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
			ClmKind.HeaderText = "線種";
			ClmKind.Name = "ClmKind";
			ClmKind.Resizable = DataGridViewTriState.True;
			ClmKind.SortMode = DataGridViewColumnSortMode.Automatic;
			ClmKind.Width = 150;
			// 
			// ClmWidth
			// 
			ClmWidth.DisplayStyle = DataGridViewComboBoxDisplayStyle.ComboBox;
			ClmWidth.HeaderText = "線の太さ";
			ClmWidth.Name = "ClmWidth";
			// 
			// ClmDesc
			// 
			ClmDesc.HeaderText = "説明";
			ClmDesc.Name = "ClmDesc";
			ClmDesc.Width = 200;
			// 
			// btnErase
			// 
			btnErase.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			btnErase.Location = new System.Drawing.Point(12, 385);
			btnErase.Name = "btnErase";
			btnErase.Size = new System.Drawing.Size(85, 30);
			btnErase.TabIndex = 1;
			btnErase.Text = "削除";
			btnErase.UseVisualStyleBackColor = true;
			btnErase.Click += btnErase_Click;
			// 
			// FormCreateWireDefinition
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			AutoScaleMode = AutoScaleMode.None;
			CancelButton = btnCancel;
			ClientSize = new System.Drawing.Size(817, 427);
			Controls.Add(btnErase);
			Controls.Add(gridAtt);
			Controls.Add(btnRegist);
			Controls.Add(btnCancel);
			Name = "FormCreateWireDefinition";
			Text = "ワイヤー種別";
			Load += FormCreateWirAttribute_Load;
			((System.ComponentModel.ISupportInitialize)gridAtt).EndInit();
			ResumeLayout(false);
		}

		/// <summary>
		/// 必要なデザイナー変数です。
		/// </summary>
		private IContainer components = null;
		private Button btnCancel;
		private Button btnRegist;
		private DataGridView gridAtt;
		/// <summary>
		/// The Name values of these columns are the keys used by GetCell and Cells lookups in the
		/// handlers above.
		/// </summary>
		private DataGridViewTextBoxColumn ClmName;
		private DataGridViewComboBoxColumn ClmColor;
		private DataGridViewComboBoxColumn ClmKind;
		private DataGridViewComboBoxColumn ClmWidth;
		private DataGridViewTextBoxColumn ClmDesc;
		private Button btnErase;
		#endregion
	}
}
