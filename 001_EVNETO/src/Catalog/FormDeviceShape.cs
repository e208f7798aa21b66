/*
 * Edits the dimensions and four DWG view paths of catalog entries and writes them to a
 * per-standard table in a database file. The constructor stores the catalog rows, the standard and
 * the database path. On Load the grid gets its columns and one bound record per catalog row,
 * filled from the table row with the same sequence number or with zeros and empty paths. Values
 * come from typing, Ctrl+V paste or the reference buttons, and two cell events check them. OK
 * re-reads the table, updates or adds a row for each grid row and passes the table to the
 * adapter's Update. The handlers share the column-index fields.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using EVNETO.Common;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.GUI;
using EVNETO.Report;
using ProjectDBDef = EVNETO.Common.IJEApp.ProjectDBDef;

namespace EVNETO.Catalog
{
    /// <summary>
    /// 機器形状取込フォーム
    /// </summary>
    public partial class FormDeviceShape : EVNETO.GUI.FormBase
    {
        /// <summary>
        /// データベースファイルパス
        /// </summary>
        private string _dbPath;

        /// <summary>
        /// テーブル名(規格名_Chape）
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>グループ名</summary>
        private string _groupName = string.Empty;

        /// <summary>
        /// Rows of the caller's catalog grid; each becomes one row here through CatalogRecord. When
        /// this is null or empty, GetSelectSQL returns null, so loading leaves the grid without
        /// rows and saving fails.
        /// </summary>
        private DataGridViewRowCollection _catalogRows;
    
        /// <summary>
        /// 連番のカラムインデックス
        /// </summary>
        private int _seqNumberColIndex;
        /// <summary>
        /// 種別のカラムインデックス
        /// </summary>
        private int _categoryColIndex;
        /// <summary>
        /// 製造元のカラムインデックス
        /// </summary>
        private int _makerColIndex;
        /// <summary>
        /// 型番のカラムインデックス
        /// </summary>
        private int _catalogNoColIndex;
        /// <summary>
        /// 幅のカラムインデックス
        /// </summary>
        private int _wColIndex;
        /// <summary>
        /// 高さのカラムインデックス
        /// </summary>
        private int _hColIndex;
        /// <summary>
        /// 奥行きのカラムインデックス
        /// </summary>
        private int _dColIndex;
        /// <summary>
        /// 識別のカラムインデックス
        /// </summary>
        private int _eColIndex;
        /// <summary>
        /// 正面図のカラムインデックス
        /// </summary>
        private int _frontColIndex;
        /// <summary>
        /// 正面図の参照のカラムインデックス
        /// </summary>
        private int _frontRefButtonIndex;
        /// <summary>
        /// 右側面図のカラムインデックス
        /// </summary>
        private int _rightColIndex;
        /// <summary>
        /// 右側面図の参照のカラムインデックス
        /// </summary>
        private int _rightRefButtonIndex;
        /// <summary>
        /// 左側面図のカラムインデックス
        /// </summary>
        private int _leftColIndex;
        /// <summary>
        /// 左側面図の参照のカラムインデックス
        /// </summary>
        private int _leftRefButtonIndex;
        /// <summary>
        /// 上面図のカラムインデックス
        /// </summary>
        private int _topColIndex;
        /// <summary>
        /// 上面図の参照のカラムインデックス
        /// </summary>
        private int _topRefButtonIndex;
        

        /// <summary>
        /// 機器形状編集テーブルに定義されたカラム
        /// </summary>
        public enum ColumnType
        {
            /// <summary>
            /// 正面図
            /// </summary>
            FrontRef = 0,
            /// <summary>
            /// 右側面図
            /// </summary>
            RightRef = 1,
            /// <summary>
            /// 左側面図
            /// </summary>
            LeftRef = 2,
            /// <summary>
            /// 上面図
            /// </summary>
            TopRef = 3
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormDeviceShape(DataGridViewRowCollection catalogRows, string standard, string dbPath)
        {
            // Creates the designer controls and wires their handlers; columns and rows are only
            // added in OnLoad, after the fields below are set.
            InitializeComponent();

            _groupName = standard;
            // The table name is the standard with "_Shape" appended, so "ABC" gives ABC_Shape;
            // GetSelectSQL quotes it before use.
            TableName = standard + "_Shape";
            _dbPath = dbPath;
            _catalogRows = catalogRows;
           
        }


        /// <summary>
        /// DataGridViewのエラー判定
        /// </summary>
        private bool HasInputError()
        {
            // Reading ErrorText on a cell of a grid that has a DataSource raises
            // CellErrorTextNeeded, so this loop re-runs the checks for every cell instead of
            // reading stored text, and it stops at the first cell with an error.
            for (int i = 0; i < dgvDeviceShape.Rows.Count; i++)
            {
                for (int j = 0; j < dgvDeviceShape.Columns.Count; j++)
                {
                    if (!string.IsNullOrEmpty(dgvDeviceShape[j, i].ErrorText))
                    {
                        return true;
                    }
                }
            }

            return false;
        }



        /// <summary>
        /// 登録ボタンクリック
        /// </summary>
        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // Errors only warn. Answering Yes saves anyway, and SaveToDb checks only that each
            // dimension is a double, so a width above FormCatalogShape._maxWidth is still written.
            if (HasInputError())
            {
                if (MessageBox.Show(
                    "入力値にエラーが見つかりました。\n登録を続行しますか?",
                    "確認",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }
            }
            

            // SaveToDb returns false when the select cannot be built or run, or when a row holds a
            // non-double dimension; in each case the form stays open and the table is not written,
            // because the update is its last step.
            if (!SaveToDb())
            {
                MessageBox.Show("入力値にエラーが見つかったため更新できません。");
                return;
            }

            // Setting DialogResult before Close lets a caller that used ShowDialog tell a save
            // from a cancel.
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// キャンセルボタンクリック
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        #region 初期化(Initialize)
        /// <summary>
        /// 各種初期化を実行
        /// </summary>
        private void InitializeControls()
        {
            InitializeDgvDeviceShape();
         }


        /// <summary>
        /// データグリッドビューの初期化
        /// </summary>
        private void InitializeDgvDeviceShape()
        {
            // With AutoGenerateColumns off, binding adds no columns, so only the columns added
            // below are shown, each bound by its DataPropertyName.
            dgvDeviceShape.RowHeadersVisible = false;
            dgvDeviceShape.AutoGenerateColumns = false;

            // 列追加
            _seqNumberColIndex = AddTextColumn(string.Format("{0}", ProjectDBDef.CatalogShape.SeqNumber), string.Format("{0}", ProjectDBDef.CatalogShape.SeqNumber), "", readOnly: true, visible: false);	//連番
            // Columns.Add returns the new index, and the designer adds no columns, so these come
            // out in order: sequence 0, category 1, maker 2, type number 3, width 4, height 5,
            // depth 6, embedded size 7, then each view path followed by its button, 8 to 15. Other
            // handlers treat the width column as the first editable one.
            _categoryColIndex = this.AddTextColumn("Category", "Category", "種別", readOnly: true, visible: true);				//種類
            _makerColIndex = this.AddTextColumn("MAKER", "MAKER", "製造元", readOnly: true, visible: true);						//メーカ
            _catalogNoColIndex = this.AddTextColumn("CATALOGNO", "CATALOGNO", "型番", readOnly: true, visible: true);				//型番

            _wColIndex = AddTextColumn(string.Format("{0}", ProjectDBDef.CatalogShape.W), string.Format("{0}", ProjectDBDef.CatalogShape.W), "幅", readOnly: false, visible: true);		//幅
            _hColIndex = AddTextColumn(string.Format("{0}", ProjectDBDef.CatalogShape.H), string.Format("{0}", ProjectDBDef.CatalogShape.H), "高さ", readOnly: false, visible: true);		//高さ
            _dColIndex = AddTextColumn(string.Format("{0}", ProjectDBDef.CatalogShape.D), string.Format("{0}", ProjectDBDef.CatalogShape.D), "奥行き", readOnly: false, visible: true);	//奥行き
            _eColIndex = AddTextColumn(string.Format("{0}", ProjectDBDef.CatalogShape.E), string.Format("{0}", ProjectDBDef.CatalogShape.E), "埋め込み寸法", readOnly: false, visible: true);//埋め込み寸法
			
            // 正面図
            _frontColIndex = AddTextColumn(string.Format("{0}", ProjectDBDef.CatalogShape.Front), string.Format("{0}", ProjectDBDef.CatalogShape.Front), "正面図", readOnly: false, visible: true);
            // 正面図参照ボタン
            _frontRefButtonIndex = AddButtonColumn(string.Format("{0}", FormDeviceShape.ColumnType.FrontRef), "", "参照");
            // 右側面図
            _rightColIndex = AddTextColumn(string.Format("{0}", ProjectDBDef.CatalogShape.Right), string.Format("{0}", ProjectDBDef.CatalogShape.Right), "右側面図", readOnly: false, visible: true);
            // 右側面図参照ボタン
            _rightRefButtonIndex = AddButtonColumn(string.Format("{0}", FormDeviceShape.ColumnType.RightRef), "", "参照");
            // 左側面図
            _leftColIndex = AddTextColumn(string.Format("{0}", ProjectDBDef.CatalogShape.Left), string.Format("{0}", ProjectDBDef.CatalogShape.Left), "左側面図", readOnly: false, visible: true);
            // 左側面図参照ボタン
            _leftRefButtonIndex = AddButtonColumn(string.Format("{0}", FormDeviceShape.ColumnType.LeftRef), "", "参照");

            // 上面図
            _topColIndex = AddTextColumn(string.Format("{0}", ProjectDBDef.CatalogShape.Top), string.Format("{0}", ProjectDBDef.CatalogShape.Top), "上面図", readOnly: false, visible: true);
            // 上面図参照ボタン
            _topRefButtonIndex = AddButtonColumn(string.Format("{0}", FormDeviceShape.ColumnType.TopRef), "", "参照");

            // ソート禁止
            foreach (DataGridViewColumn col in this.dgvDeviceShape.Columns)
            {
                // With sorting off, the rows stay in the order of the caller's catalog rows.
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            // DBから既存データを取得しdatagridviewにセット            
            DeviceShapeTable records; 
            // Records are collected here and bound only after the connection closes. The two early
            // returns below skip the binding and the grey styling, so the grid keeps its columns
            // but shows no rows.
            records = new DeviceShapeTable();
            
            using (DBConnectionAdapter dbcon = new DBConnectionAdapter(_dbPath))
            {
                // The select is SELECT * on the shape table, so the position of each value in a
                // row follows the table's column order.
                string sql = GetSelectSQL();
                if (sql == null)
                {
                    return;
                }
                DataTable dt = dbcon.Execute(sql);
                if (dt == null)
                {
                    return;
                }

                // Turns null or DBNull into an empty string, so a row with no drawing path still
                // gives text for the view columns.
                Func<object, string> func = (val) =>
                {
                    return (val != null && val != DBNull.Value ? val.ToString() : string.Empty);
                };

                // For each catalog row the whole table is scanned for a matching sequence number,
                // so the work grows with catalog rows times table rows. The casts throw when the
                // stored types differ, so column 0 must hold 64-bit integers and columns 1 to 4
                // must hold reals.
                foreach (DataGridViewRow catalogRow in _catalogRows)
                {
                    CatalogRecord catalogRecord = new CatalogRecord(catalogRow, this._groupName);
                    bool exist = false;
                    foreach (DataRow dataRow in dt.Rows)
                    {
                        // Only the sequence number is matched, and the break keeps the first table
                        // row with that number.
                        if (catalogRecord.SeqNumber == (long)dataRow[0])
                        {
                            records.Add(catalogRecord.SeqNumber, catalogRecord.Category, catalogRecord.Maker, catalogRecord.CatalogNo,
                                (double)dataRow[1], (double)dataRow[2], (double)dataRow[3], (double)dataRow[4],
                                func(dataRow[5]), func(dataRow[6]), func(dataRow[7]), func(dataRow[8]));

                            exist = true;
                            break;
                        }
                    }
                    if (!exist)
                    {
                        // A catalog entry with no saved shape starts with every dimension at 0.0
                        // and no paths; it reaches the table only when OK is pressed.
                        records.Add(catalogRecord.SeqNumber, catalogRecord.Category, catalogRecord.Maker, catalogRecord.CatalogNo,
                            0.0, 0.0, 0.0, 0.0,
                            "", "", "", "");
                    }
                }
            }
            
            // The BindingSource gives one grid row per record, in the order the records were added
            // above.
            this.dgvDeviceShape.DataSource = new BindingSource(records.Records, null);
            
            // A grey background marks the three descriptive columns as not editable. These
            // per-cell styles are set after binding because the rows exist only from that point.
            for (int i = 0; i < this.dgvDeviceShape.Rows.Count; i++)
            {
                if (_categoryColIndex >= 0)
                {
                    this.dgvDeviceShape[_categoryColIndex, i].Style.BackColor = Color.FromKnownColor(KnownColor.Control);
                }
                if (_makerColIndex >= 0)
                {
                    this.dgvDeviceShape[_makerColIndex, i].Style.BackColor = Color.FromKnownColor(KnownColor.Control);
                }
                if (_catalogNoColIndex >= 0)
                {
                    this.dgvDeviceShape[_catalogNoColIndex, i].Style.BackColor = Color.FromKnownColor(KnownColor.Control);
                }
            }
        }


        /// <summary>
        /// テーブル情報読み取りSQLを生成します。
        /// </summary>
        /// <returns></returns>
        private string GetSelectSQL()
        {
            // Returns null when there are no catalog rows, which both callers treat as nothing to
            // load or save.
            if (_catalogRows == null || _catalogRows.Count == 0)
            {
                return null;
            }

            // Double quotes inside the name are doubled so it stays one quoted identifier: a
            // standard A"B gives "A""B_Shape".
            return "SELECT * FROM \"" + (TableName ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }

        #endregion

        #region イベント

        //OnLoad
        private void OnLoad(object sender, EventArgs e)
        {
            // Columns and rows are built on Load, not in the constructor, so the grid and its
            // handlers exist before binding starts.
            InitializeControls();
        }

        /// <summary>
        /// 仕様項目選択時
        /// </summary>
        private void dgvDeviceShape_SelectionChanged(object sender, EventArgs e)
        {
            // 種別、製造元、型番を選択している時は幅のセルを再設定
            if (this.dgvDeviceShape.CurrentCellAddress.X <= _catalogNoColIndex)
            {
                // A current cell left of the width column (sequence, category, maker or type
                // number) moves to the width cell of the same row; clicking the maker cell in row
                // 3 makes width of row 3 current. The guard keeps the target inside the column
                // count.
                int colIdx = this.dgvDeviceShape.CurrentCellAddress.X;

                // 再帰防止
                if (colIdx <= _catalogNoColIndex && _catalogNoColIndex + 1 < this.dgvDeviceShape.Columns.Count)
                {
                    colIdx = _catalogNoColIndex + 1;
                }

                // The handler is detached while CurrentCell is set, because setting it raises
                // SelectionChanged again and would re-enter this method.
                this.dgvDeviceShape.SelectionChanged -= new System.EventHandler(this.dgvDeviceShape_SelectionChanged);
                this.dgvDeviceShape.CurrentCell = this.dgvDeviceShape[colIdx, this.dgvDeviceShape.CurrentCellAddress.Y];
                this.dgvDeviceShape.SelectionChanged += new System.EventHandler(this.dgvDeviceShape_SelectionChanged);
            }

            // 読取専用項目の選択解除
            this.dgvDeviceShape.SelectionChanged -= new System.EventHandler(this.dgvDeviceShape_SelectionChanged);
            // Column-level selection left of the width column is cleared with the handler detached
            // for the same reason.
            foreach (DataGridViewColumn col in this.dgvDeviceShape.Columns)
            {
                if (col.Index < _wColIndex)
                {
                    col.Selected = false;
                }
            }

            this.dgvDeviceShape.SelectionChanged += new System.EventHandler(this.dgvDeviceShape_SelectionChanged);
        }
        #endregion

        #region カラム追加

        /// <summary>
        /// Returns the index from Columns.Add, and the other handlers compare column indexes
        /// against it. Visibility is set only when that index is valid.
        /// </summary>
        private int AddTextColumn(string dataPropertyName, string name, string headerText, bool readOnly = false, bool visible = true)
        {

            DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
            col.DataPropertyName = dataPropertyName;
            col.Name = name;        // カラムの識別名
            col.HeaderText = headerText;
            col.ReadOnly = readOnly;

            int retVal = dgvDeviceShape.Columns.Add(col);
            if (retVal >= 0)
            {
                dgvDeviceShape.Columns[retVal].Visible = visible;
            }

            return retVal;
        }

        /// <summary>
        /// Button columns have no data property, so they stay unbound, and every button shows the
        /// column Text because UseColumnTextForButtonValue is set. CellContentClick matches the
        /// Name, an enum name such as FrontRef, to find the path column to fill.
        /// </summary>
        private int AddButtonColumn(string name, string headerText, string text)
        {
            DataGridViewButtonColumn col = new DataGridViewButtonColumn();
            // 参照ボタンのカラム設定
            col.Name = name;
            col.HeaderText = headerText;
            col.Text = text;
            col.UseColumnTextForButtonValue = true;
            col.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            col.Resizable = DataGridViewTriState.False;
            return this.dgvDeviceShape.Columns.Add(col);
        }

        /// <summary>
        /// データグリッドビューにCTRL+Vでペーストできるようにする
        /// KeyDownイベントで呼ぶようにセットする
        /// </summary>
        public void PasteValue(object sender, KeyEventArgs e)
        {

            // Runs only for Ctrl+V with no other modifier, since Modifiers must equal Control
            // exactly; Ctrl+Shift+V and all other keys pass through to the grid.
            DataGridView dgv = sender as DataGridView;

            // ペーストが必要なイベントか判別する
            if ((dgv == null) ||
                (e.Modifiers != Keys.Control || e.KeyCode != Keys.V))
            {
                // ペースト以外のキー入力のためreturn
                return;
            }

            //////////////////////////////////////////////////////
            // クリップボードの文字列取得
            string cbStr = Clipboard.GetText();

            // クリップボードに有効のなデータがあるか
            if (string.IsNullOrEmpty(cbStr))
            {
                // クリップボードに貼り付け可能データなし
                return;
            }

            // 最後に復帰改行があった場合、削除する
            cbStr = cbStr.Replace("\r\n", "\r");
            // CRLF and LF both become CR before the trim, so text that ends in a line break gives
            // no trailing empty row.
            cbStr = cbStr.Replace("\n", "\r");
            cbStr = cbStr.TrimEnd('\r');

            // 改行コードごとの分解
            string[] rowValue = cbStr.Split('\r');

            // 行番号初期化
            int rowIndex = 0;
            // With no selection the paste starts at row 0, column 0; the column loop then passes
            // over column 0 and the other skipped columns.
            int colIndex = 0;

            // dgvに選択セルが無いならば貼り付け開始位置は0,0,それ以外は選択セルの最小値
            if (dgv.SelectedCells.Count != 0)
            {
                // 行と列番号初期値
                rowIndex = dgv.SelectedCells[0].RowIndex;
                // The start is the smallest row and the smallest column over the selected cells,
                // taken separately: cells at row 2 column 6 and row 4 column 5 start the paste at
                // row 2, column 5, a cell that is not itself selected.
                colIndex = dgv.SelectedCells[0].ColumnIndex;

                foreach (DataGridViewCell d in dgv.SelectedCells)
                {
                    if (rowIndex > d.RowIndex)
                    {
                        rowIndex = d.RowIndex;
                    }
                    if (colIndex > d.ColumnIndex)
                    {
                        colIndex = d.ColumnIndex;
                    }
                }
                // 「CategoryColIndex」「MakerColIndex」「CatalogNoColIndex」より以前のカラムが指定された場合は「幅のカラム」に設定
                if (colIndex < _wColIndex)
                {
                    // A start left of the width column moves to it, so pasting with a category
                    // cell selected puts the first value into the width.
                    colIndex = _wColIndex;
                }
            }

            // 最大行数
            int maxRow;
            if (dgv.AllowUserToAddRows)
            {
                maxRow = dgv.RowCount - 1;
            }
            else
            {
                maxRow = dgv.RowCount;
            }

            // 最大列数
            int maxCol = maxRow;

            // 貼り付け開始位置 - 行/列
            int cbPointOfRow = rowIndex;
            // The start column is reused for each clipboard line, and cbx and cby restore the
            // current cell once pasting ends.
            int cbPointOfCol = colIndex;
            //貼り付け開始位置のカーソル復元用
            int cbx = cbPointOfCol;
            int cby = cbPointOfRow;

            // 選択行・列数取得
            int selectedRowCount = GetSelectedRowCount(dgv);
            int selectedColCount = GetSelectedColumnCount(dgv);

            // クリップボードからの行ループ
            foreach (var rw in rowValue)
            {
                // 行が範囲外になったら処理終了
                if (rowIndex >= dgv.RowCount)
                {
                    // Clipboard lines past the last grid row are dropped.
                    break;
                }


                // 行が空の場合、次の行は処理スキップしてループ
                if (string.IsNullOrEmpty(rw))
                {
                    // An empty line moves on to the next grid row and leaves the current one
                    // unchanged.
                    rowIndex++;
                    continue;
                }

                // 列文字列分割
                string[] colValue = rw.Split('\t');

                // 列位置初期値戻し
                colIndex = cbPointOfCol;

                // クリップボードから分割された列分、ループ
                int i = 0;
                // The column index and the value index advance separately. At a skipped column
                // only colIndex moves, so the value goes to the next editable column: six values
                // from the width column fill width, height, depth, embedded size and front path,
                // skip the front button at index 9, and put the sixth into the right path.
                while (i < colValue.Count())
                {
                    // 列が範囲外になったら1行の処理終了
                    if (colIndex >= dgv.ColumnCount)
                    {
                        // Values past the last grid column are dropped for this line.
                        break;
                    }

                    string cs = colValue[i];
                    // 「Seed.SeqNumber」「CategoryColIndex」「MakerColIndex」「CatalogNoColIndex」の入力は行わない
                    if (colIndex == _seqNumberColIndex || colIndex == _categoryColIndex || colIndex == _makerColIndex || colIndex == _catalogNoColIndex ||
                        colIndex == _frontRefButtonIndex || colIndex == _rightRefButtonIndex || colIndex == _leftRefButtonIndex || colIndex == _topRefButtonIndex)
                    {
                        colIndex++;
                        continue;
                    }

                    object obj = null;
                    // A value that does not parse for the column type leaves the cell as it was;
                    // the remaining values still go on to the following columns.
                    if (parseCellValue(dgv, cs, colIndex, ref obj))
                    {
                        // Setting Value in code does not raise CellValidating, so an empty pasted
                        // value stores DBNull in a dimension cell, which CellErrorTextNeeded
                        // reports and SaveToDb refuses.
                        dgvDeviceShape[colIndex, rowIndex].Value = obj;
                    }

                    colIndex++;
                    i++;
                }
                rowIndex++;
            }

            //下にある現在のセルを再選択する
            dgv.CurrentCell = dgv.Rows[cby].Cells[cbx];
        }

        /// <summary>
        /// 選択行数取得
        /// </summary>
        private int GetSelectedRowCount(DataGridView dvg)
        {
            // Returns the span from the lowest to the highest selected row, counting rows between
            // that hold no selected cell: cells in rows 2 and 5 give 4. With nothing selected both
            // bounds stay 0 and the result is 1.
            int ret = 0;

            int top = 0;
            int bottom = 0;
            for (int i = 0; i < dvg.SelectedCells.Count; i++)
            {
                DataGridViewCell dc = dvg.SelectedCells[i];
                // 初期化
                if (0 == i)
                {
                    top = dc.RowIndex;
                    bottom = dc.RowIndex;
                }

                if (top > dc.RowIndex)
                {
                    top = dc.RowIndex;
                }

                if (bottom < dc.RowIndex)
                {
                    bottom = dc.RowIndex;
                }
            }

            ret = bottom - top + 1;

            return ret;
        }

        /// <summary>
        /// 選択列数取得
        /// </summary>
        private int GetSelectedColumnCount(DataGridView dvg)
        {
            // Same span rule over column indexes: cells in columns 4 and 7 give 4, and an empty
            // selection gives 1.
            int ret = 0;
            int left = 0;
            int right = 0;
            for (int i = 0; i < dvg.SelectedCells.Count; i++)
            {
                DataGridViewCell dc = dvg.SelectedCells[i];
                // 初期化
                if (0 == i)
                {
                    left = dc.ColumnIndex;
                    right = dc.ColumnIndex;
                }

                if (left > dc.ColumnIndex)
                {
                    left = dc.ColumnIndex;
                }

                if (right < dc.ColumnIndex)
                {
                    right = dc.ColumnIndex;
                }
            }

            ret = right - left + 1;

            return ret;
        }

        /// <summary>
        /// メソッド内のみで使用しています。
        /// 解析ロジックが思いつかないので共通方法としてメソッドにします。(実際には変換処理)
        /// レポートの値がクリップボードから貼り付けを行う時の、セルの値解析を行います。
        /// </summary>
        /// <param name="cellStr">値</param>
        /// <param name="cellIndex">貼り付けセルのカラムインデックス</param>
        /// <param name="value">貼り付けセルに貼り付けるObject</param>
        /// <returns>変換できた場合はtrue</returns>
        private bool parseCellValue(DataGridView dgv, string cellStr, int cellIndex, ref object value)
        {
            // Converts by the column's ValueType and reports failure instead of throwing. An empty
            // string gives DBNull and true, so an empty pasted value clears the cell; for a double
            // column "12.5" gives 12.5 and "abc" gives false. Other column types keep the text.
            // Parsing uses the current culture.
            object obj = DBNull.Value;

            // 空文字列の場合はDBNullを返却
            if (!string.IsNullOrEmpty(cellStr))
            {
                // カラムの型により変換を行う
                if (dgv.Columns[cellIndex].ValueType == typeof(int))
                {
                    int ret = 0;
                    if (int.TryParse(cellStr, out ret))
                    {
                        // Parse reads the same text TryParse already accepted, so it gives the
                        // same number and does not throw here.
                        obj = int.Parse(cellStr);
                    }
                    else
                    {
                        // 数値以外が入力された     
                        return false;
                    }
                }
                else if (dgv.Columns[cellIndex].ValueType == typeof(float))
                {
                    float ret = 0;
                    if (float.TryParse(cellStr, out ret))
                    {
                        obj = float.Parse(cellStr);
                    }
                    else
                    {
                        // 数値以外が入力された     
                        return false;
                    }
                }
                else if (dgv.Columns[cellIndex].ValueType == typeof(double))
                {
                    double ret = 0;
                    if (double.TryParse(cellStr, out ret))
                    {
                        obj = double.Parse(cellStr);
                    }
                    else
                    {
                        // 数値以外が入力された     
                        return false;
                    }
                }
                else
                {
                    // 文字列の場合はそのまま
                    obj = cellStr;
                }
            }
            // Only the success paths reach this point; on failure value keeps what the caller
            // passed.
            value = obj;
            return true;
        }

        /// <summary>
        /// データグリッドビューの行オブジェクトをデータ行に変換します。
        /// </summary>
        /// <param name="dgvR">データグリッドビューの行</param>
        /// <returns>DataRowNull</returns>
        private DataRow ToDataRow(DataGridViewRow dgvR)
        {
            if (dgvR == null || dgvR.DataBoundItem == null)
            {
                return null;
            }

            DataRowView row = dgvR.DataBoundItem as DataRowView;
            if (row == null)
            {
                return null;
            }

            return row.Row;
        }
        #endregion

        #region セルボタン関連

        private void dgvDeviceShape_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // sequence gets the index of the path column paired with the clicked button. A click
            // in any other column returns before a dialog opens.
            int sequence = 0;

            DataGridView dgv = (DataGridView)sender;
            if (dgv.Columns[e.ColumnIndex].Name == string.Format("{0}", ColumnType.FrontRef))
            {
                // 正面参照ボタンクリック
                sequence = this._frontColIndex;
            }
            else if (dgv.Columns[e.ColumnIndex].Name == string.Format("{0}", ColumnType.RightRef))
            {
                // 右側面参照ボタンクリック
                sequence = this._rightColIndex;
            }
            else if (dgv.Columns[e.ColumnIndex].Name == string.Format("{0}", ColumnType.LeftRef))
            {
                // 左側面参照ボタンクリック
                sequence = this._leftColIndex;
            }
            else if (dgv.Columns[e.ColumnIndex].Name == string.Format("{0}", ColumnType.TopRef))
            {
                // 上面参照ボタンクリック
                sequence = this._topColIndex;
            }
            else
            {
                return;
            }

            //ファイルダイアログ
            Valrolio.Quavirel.Windows.OpenFileDialog.OpenFileDialogFlags flags = Valrolio.Quavirel.Windows.OpenFileDialog.OpenFileDialogFlags.FilterDefault;
            // The dialog is set to the dwg extension. Only an OK result writes the chosen file
            // name into the path cell of the clicked row; cancelling keeps the old path.
            Valrolio.Quavirel.Windows.OpenFileDialog dialog = new Valrolio.Quavirel.Windows.OpenFileDialog("DWGファイルの選択", string.Empty, "dwg", "Select File", flags);
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The path is set in code, so CellValidating does not run, but CellErrorTextNeeded
                // still checks the extension and whether the file exists.
                dgv[sequence, e.RowIndex].Value = dialog.Filename;
            }
        }
        #endregion

        #region 更新
        /// <summary>
        /// DB反映
        /// </summary>
        private bool SaveToDb()
        {
            // The table is read again here, and grid rows are matched to it by sequence number, as
            // in loading.
            using (DBConnectionAdapter dbcon = new DBConnectionAdapter(_dbPath))
            {
                // select文生成
                string sql = GetSelectSQL();
                //作成できなかったらnullが返る
                if (sql == null)
                {
                    return false;
                }
                DataTable dt = dbcon.Execute(sql);
                if (dt == null)
                {
                    return false;
                }

                for (int i = 0; i < dgvDeviceShape.Rows.Count; i++)
                {
                    DataGridViewRow row = dgvDeviceShape.Rows[i];
                    // The sequence cell must hold a long; the cast throws otherwise.
                    long seqNumber = (long)row.Cells[this._seqNumberColIndex].Value;
                    // A dimension that is not a double, such as DBNull from a pasted empty cell, cannot be saved.
                    if (!(row.Cells[this._wColIndex].Value is double) || !(row.Cells[this._hColIndex].Value is double) ||
                        !(row.Cells[this._dColIndex].Value is double) || !(row.Cells[this._eColIndex].Value is double))
                    {
                        // This return comes before Update, so one bad row leaves the whole table
                        // unwritten.
                        return false;
                    }
                    double w = (double)row.Cells[this._wColIndex].Value;
					double h = (double)row.Cells[this._hColIndex].Value;
                    double d = (double)row.Cells[this._dColIndex].Value;
                    double e = (double)row.Cells[this._eColIndex].Value;
                    // Convert.ToString gives an empty string for null and DBNull, so a missing
                    // path is stored as empty text.
                    string frontPath = Convert.ToString(row.Cells[this._frontColIndex].Value);
                    string rightPath = Convert.ToString(row.Cells[this._rightColIndex].Value);
                    string leftPath = Convert.ToString(row.Cells[this._leftColIndex].Value);
                    string topPath = Convert.ToString(row.Cells[this._topColIndex].Value);

                    bool exist = false;
                    // Existing rows are changed in place by positions 1 to 8, which assumes the
                    // columns after the sequence number run width, height, depth, embedded size,
                    // then front, right, left and top paths.
                    foreach (DataRow dataRow in dt.Rows)
                    {
                        if (seqNumber == (long)dataRow[0])
                        {
                            dataRow[1] = w;
							dataRow[2] = h;
							dataRow[3] = d;
                            dataRow[4] = e;
                            dataRow[5] = frontPath;
                            dataRow[6] = rightPath;
                            dataRow[7] = leftPath;
                            dataRow[8] = topPath;
                            exist = true;
                            break;
                        }
                    }
                    if (!exist)
                    {
                        // A catalog entry with no table row gets a new one, with the sequence
                        // number set by column name and the other values by position.
                        DataRow row1 = dt.NewRow();
                        row1[EVNETO.Common.IJEApp.ProjectDBDef.CatalogShape.SeqNumber.ToString()] = seqNumber;
                        row1[1] = w;
						row1[2] = h;
                        row1[3] = d;
                        row1[4] = e;
                        row1[5] = frontPath;
                        row1[6] = rightPath;
                        row1[7] = leftPath;
                        row1[8] = topPath;
                        dt.Rows.Add(row1);
                    }
                }
                // Edits and additions go to the adapter together in one Update, after every row
                // has passed the type check.
                dbcon.Update(dt);
            }
            return true;
        }
        #endregion

        #region 入力検証

        /// <summary>
        /// ErrorTextNeededイベント
        /// </summary>
        private void dgvDeviceShape_CellErrorTextNeeded(object sender, DataGridViewCellErrorTextNeededEventArgs e)
        {
            // Works out the error for a cell each time the grid asks. Only dimension and path
            // columns are checked; other columns leave ErrorText as the grid supplied it.
            DataGridView dgv = (DataGridView)sender;
            object val = dgv[e.ColumnIndex, e.RowIndex].Value;
            if (e.ColumnIndex == _wColIndex || e.ColumnIndex == _hColIndex || e.ColumnIndex == _dColIndex || e.ColumnIndex == _eColIndex)
            {
                // A dimension must hold a double; anything else, such as DBNull from a pasted
                // empty value, gets the not-a-real-number error.
                if (val is double)
                {
                    double valDouble = (double)(val);
                    if (e.ColumnIndex == _wColIndex)
                    {
                        // Each dimension is compared with the decimal limits on FormCatalogShape,
                        // converted to double. The limits themselves are accepted, and the message
                        // quotes both.
                        if (valDouble < Decimal.ToDouble(FormCatalogShape._minWidth) || valDouble > Decimal.ToDouble(FormCatalogShape._maxWidth))
                        {
                            e.ErrorText = string.Format("幅の入力範囲({0}～{1})を超えています", FormCatalogShape._minWidth, FormCatalogShape._maxWidth);
                            return;
                        }
                    }
                    if (e.ColumnIndex == _hColIndex)
                    {
                        if (valDouble < Decimal.ToDouble(FormCatalogShape._minHeight) || valDouble > Decimal.ToDouble(FormCatalogShape._maxHeight))
                        {
                            e.ErrorText = string.Format("高さの入力範囲({0}～{1})を超えています", FormCatalogShape._minHeight, FormCatalogShape._maxHeight);
                            return;
                        }
                    }
                    if (e.ColumnIndex == _dColIndex)
                    {
                        if (valDouble < Decimal.ToDouble(FormCatalogShape._minDepth) || valDouble > Decimal.ToDouble(FormCatalogShape._maxDepth))
                        {
                            e.ErrorText = string.Format("奥行きの入力範囲({0}～{1})を超えています", FormCatalogShape._minDepth, FormCatalogShape._maxDepth);
                            return;
                        }
                    }
                    if (e.ColumnIndex == _eColIndex)
                    {
                        if (valDouble < Decimal.ToDouble(FormCatalogShape._minEmbedded) || valDouble > Decimal.ToDouble(FormCatalogShape._maxEmbedded))
                        {
                            e.ErrorText = string.Format("埋め込み寸法の入力範囲({0}～{1})を超えています", FormCatalogShape._minEmbedded, FormCatalogShape._maxEmbedded);
                            return;
                        }
                    }
                    // ここまで来たら多分大丈夫
                    e.ErrorText = "";

                    // 埋め込み寸法
                    if (e.ColumnIndex == _eColIndex && valDouble > 0.0)
                    {
                        // The embedded size is compared with the depth of the same row only when
                        // it is above 0, so 0 skips this comparison. With depth 100, 99 passes,
                        // while 100 or 120 fails; equality is judged by MathUtility.IsEqualReal
                        // with tolerance 0.0001.
                        object valOfEmbedded = dgv[_eColIndex, e.RowIndex].Value;
                        object valOfDepth = dgv[_dColIndex, e.RowIndex].Value;

                        if (valOfDepth != null && valOfDepth != DBNull.Value)
                        {
                            double dDepth = Convert.ToDouble(valOfDepth);

                            // 埋め込み寸法が深さを超える場合はエラー
                            if (valDouble > dDepth || MathUtility.IsEqualReal(dDepth, valDouble, 0.0001))
                            {
                                e.ErrorText = "埋込寸法は奥行より小さい値を入力してください";
                                return;
                            }
                        }
                    }
                }
                else
                {
                    e.ErrorText = "実数値が入力されていません";
                    return;
                }
            }
            else if (e.ColumnIndex == _frontColIndex || e.ColumnIndex == _rightColIndex || e.ColumnIndex == _leftColIndex || e.ColumnIndex == _topColIndex)
            {
                // A path cell that is empty or holds a non-string is valid. Otherwise the
                // extension must be .dwg in any letter case, so PLAN.DWG passes, and the file must
                // exist at the time of the check.
                string path = val as string;
                bool empty = string.IsNullOrEmpty(path);
                if (!empty)
                {
                    if (Path.GetExtension(path).ToLower() != ".dwg")
                    {
                        e.ErrorText = "DWGファイルではありません";
                        return;
                    }
                }

                if (!empty)
                {
                    if (!File.Exists(path))
                    {
                        e.ErrorText = "ファイルが見つかりません";
                        return;
                    }
                }

                e.ErrorText = "";
            }
        }

        /// <summary>
        /// CellValidatingイベント
        /// </summary>
        private void dgvDeviceShape_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            DataGridView dgv = (DataGridView)sender;

            // Runs only when the user has changed the current cell, so leaving an untouched cell
            // is not blocked, even when it holds an error.
            if (!dgv.IsCurrentCellDirty)
            {
                return;
            }

            // 幅、高さ、深さの入力検証を行います。数値以外が入力された場合は入力時に戻り警告ダイアログを出します。
            if (dgv.Columns[e.ColumnIndex].Name == string.Format("{0}", ProjectDBDef.CatalogShape.W) ||
                dgv.Columns[e.ColumnIndex].Name == string.Format("{0}", ProjectDBDef.CatalogShape.H) ||
                dgv.Columns[e.ColumnIndex].Name == string.Format("{0}", ProjectDBDef.CatalogShape.D) ||
                dgv.Columns[e.ColumnIndex].Name == string.Format("{0}", ProjectDBDef.CatalogShape.E))
            {
                // Dimension columns are found by name, and Cancel keeps the user in the cell until
                // the text parses as a double: "abc" is refused and "12.5" accepted. Ranges are
                // not checked here; CellErrorTextNeeded reports them.
                double vd = 0;

                // 空欄の場合は戻る
                if (e.FormattedValue.ToString() == "")
                {
                    // A blank entry is refused instead of being stored as DBNull, so typing cannot
                    // clear a dimension.
                    e.Cancel = true;
                    return;
                }

                if (!Double.TryParse((string)e.FormattedValue, out vd))
                {
                    e.Cancel = true;
                }
            }
        }

        #endregion
    }
}
