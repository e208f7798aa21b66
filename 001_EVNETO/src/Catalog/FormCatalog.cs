/*
 * Runs the catalog window. The group combo box picks one catalog group, and its product table,
 * accessory table and assembly table are read from the SQLite catalog database into gridMain,
 * gridOption and a BindingList of CatalogAssembly objects. Rows are dragged or pushed from the two
 * grids into the selected assembly, whose parts appear in gridParts. Any change to the assembly
 * list enables 保存, and SaveAssemblyIfChanged asks about that pending state before group switches,
 * imports, editing, selection and closing. Edit mode unlocks the two grids, checks cells through
 * CellErrorTextNeeded, and on 更新 writes the tables back, collects changed shape rows for redrawing
 * on close, and reloads the group. In select mode a double-click on a product row or an assembly
 * closes the form with OK and leaves the choice in SelectedItem.
 */
using EVNETO.Common.IJEApp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Serialization;
using EVNETO.GUI.Control;

namespace EVNETO.Catalog
{
    public partial class FormCatalog : Form
    {
        /// <summary>
        /// Raw assembly rows of the active group, set by SetActiveGroupImpl and null until a group
        /// has been loaded. buttonSave_Click rebuilds it from _assemblies before writing, and
        /// import and export hand it to CatalogManager together with the two grid tables.
        /// </summary>
        DataTable _assemblyTable;
        /// <summary>
        /// One header menu is shared by both grids. GridCellMouseClick stores the clicked grid and
        /// column index on it before showing it, and the three handlers below read them back to
        /// know which grid and which column to act on.
        /// </summary>
        ColumnVisibleSettingContextMenuStrip _contextMenuColumnVisible;

        /// <summary>
        /// Built on the first access and reused afterwards. The clear-filter command, a separator
        /// and the two freeze commands are appended to the strip's own item collection.
        /// </summary>
        private ColumnVisibleSettingContextMenuStrip ContextMenuColumnVisible
        {
            get
            {
                if (_contextMenuColumnVisible == null)
                {
                    _contextMenuColumnVisible = new ColumnVisibleSettingContextMenuStrip();
                    var toolStripMenuItemClearFilter = new ToolStripMenuItem("すべてのフィルタをクリア");
                    toolStripMenuItemClearFilter.CheckOnClick = false;
                    toolStripMenuItemClearFilter.Click += new EventHandler(ClearFilter_Click);
                    _contextMenuColumnVisible.Items.Add(toolStripMenuItemClearFilter);

                    _contextMenuColumnVisible.Items.Add(new ToolStripSeparator());
                    var toolStripMenuItemFreezeColumn1 = new ToolStripMenuItem("この列で固定");
                    toolStripMenuItemFreezeColumn1.Click += new EventHandler(FreezeColumnOn_Click);
                    _contextMenuColumnVisible.Items.Add(toolStripMenuItemFreezeColumn1);
                    var toolStripMenuItemFreezeColumnOff = new ToolStripMenuItem("すべての固定を解除");
                    toolStripMenuItemFreezeColumnOff.Click += new EventHandler(FreezeColumnOff_Click);
                    _contextMenuColumnVisible.Items.Add(toolStripMenuItemFreezeColumnOff);
                }

                return _contextMenuColumnVisible;
            }
        }

        /// <summary>
        /// Removes the auto-filter from whichever grid the header menu was last opened on. The
        /// field check covers a click that arrives before the menu has ever been built.
        /// </summary>
        private void ClearFilter_Click(object sender, EventArgs e)
        {
            if (_contextMenuColumnVisible == null) return;
            var grid = _contextMenuColumnVisible.Grid;

            EVNETO.GUI.DataGridViewAutoFilter.DataGridViewAutoFilterColumnHeaderCell.RemoveFilter(grid);
        }

        /// <summary>
        /// Unfreezes every column and then freezes the column that was right-clicked. A frozen
        /// DataGridView column also freezes the columns to its left, so this pins everything up to
        /// and including the clicked column.
        /// </summary>
        private void FreezeColumnOn_Click(object sender, EventArgs e)
        {
            if (_contextMenuColumnVisible == null) return;
            var grid = _contextMenuColumnVisible.Grid;
            foreach (DataGridViewColumn column in grid.Columns)
            {
                column.Frozen = false;
            }
            grid.Columns[_contextMenuColumnVisible.ColumnIndex].Frozen = true;
        }

        /// <summary>
        /// Clears the frozen state on every column of the grid the menu was last opened for.
        /// </summary>
        private void FreezeColumnOff_Click(object sender, EventArgs e)
        {
            if (_contextMenuColumnVisible == null) return;
            var grid = _contextMenuColumnVisible.Grid;
            foreach (DataGridViewColumn column in grid.Columns)
            {
                column.Frozen = false;
            }
        }

        /// <summary>
        /// 選択モードが有効 ("OK"による終了)
        /// </summary>
        public bool IsSelectMode { get; set; }

        /// <summary>
        /// 選択したグループのレコード
        ///  選択モード時のみ
        /// </summary>
        public object SelectedItem { get; private set; }

        #region sub menu

        /// <summary>
        /// The group menu items are kept in fields so that GroupSubMenuOpening can enable or
        /// disable them each time the menu opens.
        /// </summary>
        private ContextMenuStrip _subMenu;
        private ToolStripMenuItem _subMenuItemAdd;
        private ToolStripMenuItem _subMenuItemDel;
        private ToolStripMenuItem _subMenuItemCopy;
        private ToolStripMenuItem _subMenuItemRename;

        /// <summary>
        /// Created on first access. It holds create, delete, copy and rename for groups, then a
        /// separator, then import and export, each wired to its handler here.
        /// </summary>
        private ContextMenuStrip SubMenu
        {
            get
            {
                if (_subMenu == null)
                {
                    _subMenu = new ContextMenuStrip();
                    // 作成
                    _subMenuItemAdd = new ToolStripMenuItem("作成");
                    _subMenuItemAdd.Click += new EventHandler(AddGroupClick);
                    _subMenu.Items.Add(_subMenuItemAdd);
                    // 削除
                    _subMenuItemDel = new ToolStripMenuItem("削除");
                    _subMenuItemDel.Click += new EventHandler(DelGroupClick);
                    _subMenu.Items.Add(_subMenuItemDel);
                    // コピー
                    _subMenuItemCopy = new ToolStripMenuItem("コピー");
                    _subMenuItemCopy.Click += new EventHandler(CopyGroupClick);
                    _subMenu.Items.Add(_subMenuItemCopy);
                    // 名前変更
                    _subMenuItemRename = new ToolStripMenuItem("名前変更");
                    _subMenuItemRename.Click += new EventHandler(RenameGroupClick);
                    _subMenu.Items.Add(_subMenuItemRename);
                    _subMenu.Items.Add(new ToolStripSeparator());
                    // インポート
                    var itemImport = new ToolStripMenuItem("インポート");
                    itemImport.Click += new EventHandler(ImportClick);
                    _subMenu.Items.Add(itemImport);
                    // エクスポート
                    var itemExport = new ToolStripMenuItem("エクスポート");
                    itemExport.Click += new EventHandler(ExportClick);
                    _subMenu.Items.Add(itemExport);
                }

                return _subMenu;
            }
        }
        #endregion

        /// <summary>
        /// Read again from SystemManager on each access. Every CatalogManager and
        /// DBConnectionAdapter in this form is opened on this path.
        /// </summary>
        private string DBFilePath { get { return SystemManager.Instance.CatalogDBPath; } }

        /// <summary>
        /// Bound to listBoxAssembly in the constructor, so adding or removing an item here changes
        /// the list box directly. After a group load, ListChanged is hooked to AssembliesChanged,
        /// so any later change enables 保存.
        /// </summary>
        BindingList<CatalogAssembly> _assemblies = new BindingList<CatalogAssembly>();
        /// <summary>
        /// A copy of the selected assembly's DisplayItems that serves as gridParts' data source.
        /// ShowAssemblyItems rebuilds it, so removing a part has to happen both here and in the
        /// assembly itself.
        /// </summary>
        BindingList<CatalogParts> _assemParts = new BindingList<CatalogParts>();
        /// <summary>
        /// Shape records gathered by UpdateDatabase, keyed by ParentId so that a later change to
        /// the same parent replaces the earlier one. The collection grows over the whole life of
        /// the window and is handed to DeviceShapeUpdator in OnFormClosed.
        /// </summary>
        Dictionary<long, CatalogShapeRecord> _changedShapes = new Dictionary<long, CatalogShapeRecord>();

        /// <summary>
        /// Group name passed to the constructor. OnLoad selects it when it is among the stored
        /// groups, and falls back to the first group otherwise.
        /// </summary>
        string _initialGroup;
        /// <summary>
        /// These four initial values are set by the caller before the form is shown. OnShown turns
        /// them into maker and family filters, a catalog-number search, and an assembly selection.
        /// </summary>
        public string InitialMaker { private get; set; }
        public string InitialFamily { private get; set; }

        public string InitialCatalogNo { private get; set; }
        public string InitialAssemblyName { private get; set; }

        /// <summary>
        /// 現在のアクティブなグループ名
        /// </summary>
        public string ActiveGroup { get { return comboBoxGroup.Text; } }

        /// <summary>
        /// 現在選択されている項目のカタログレコード
        /// </summary>
        public CatalogRecord SelectedCatalogRecord
        {
            // When SelectedItem is a record, it is returned as is. When it is an assembly, the
            // first non-option item's Record is returned. The result is null when nothing is
            // selected, when the assembly holds only options, or when that item's Record is not a
            // CatalogRecord.
            get
            {
                if (SelectedItem is CatalogRecord)
                {
                    return SelectedItem as CatalogRecord;
                }
                else if (SelectedItem is CatalogAssembly)
                {
                    var select = SelectedItem as CatalogAssembly;
                    var firstItem = select.DisplayItems.FirstOrDefault(x => x.IsOption == false);
                    if (firstItem != null)
                    {
                        return (firstItem.Record as CatalogRecord);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// InitializeComponent has to run first, because it creates every control used below. The
        /// DataSourceChanged hooks are attached before any grid receives data, so each later group
        /// load passes through GridDataSourceChanged.
        /// </summary>
        public FormCatalog(string group = null)
        {
            InitializeComponent();

            // イベント登録
            gridMain.DataSourceChanged += new EventHandler(GridDataSourceChanged);
            gridOption.DataSourceChanged += new EventHandler(GridDataSourceChanged);

            gridMain.CellMouseClick += new DataGridViewCellMouseEventHandler(GridCellMouseClick);
            gridOption.CellMouseClick += new DataGridViewCellMouseEventHandler(GridCellMouseClick);

            // With _assemblies as the data source, listBoxAssembly.SelectedItem is a
            // CatalogAssembly wherever this form reads it.
            listBoxAssembly.DataSource = _assemblies;

            // ダブルバッファ ON
            GUI.FormBase.SetDoubleBuffer(gridMain, true);
            GUI.FormBase.SetDoubleBuffer(gridOption, true);

            gridMain.CellErrorTextNeeded += new DataGridViewCellErrorTextNeededEventHandler(GridCellErrorTextNeeded);
            gridOption.CellErrorTextNeeded += new DataGridViewCellErrorTextNeededEventHandler(GridCellErrorTextNeeded);

            gridMain.KeyDown += new KeyEventHandler(GridKeyDown);
            gridOption.KeyDown += new KeyEventHandler(GridKeyDown);

            gridMain.CellDoubleClick += GridCellDoubleClick;
            gridOption.CellDoubleClick += GridCellDoubleClick;

            // No assembly change is pending when the form opens, so SaveAssemblyIfChanged stays
            // silent until the list actually changes.
            buttonSave.Enabled = false;
            _initialGroup = group;
        }

        #region フォームの状態設定
        /// <summary>
        /// Window position, size and the three splitter distances are serialised to JSON. GetFrom
        /// runs in OnFormClosing, and SetTo runs in OnLoad with whatever Load returns.
        /// </summary>
        class FormSizeState
        {
            /// <summary>
            /// The file is FormCatalogSize.json in the user's temp folder. It is shared by every
            /// FormCatalog instance, so the window closed last determines the next layout.
            /// </summary>
            static string FormSizeStatePath
            {
                get
                {
                    string folder = Path.GetTempPath();
                    return Path.Combine(folder, typeof(FormCatalog).Name + "Size.json");
                }
            }

            /// <summary>
            /// X位置
            /// </summary>
            public int X { get; set; }
            /// <summary>
            /// Y位置
            /// </summary>
            public int Y { get; set; }
            /// <summary>
            /// 幅
            /// </summary>
            public int Width { get; set; }
            /// <summary>
            /// 高さ
            /// </summary>
            public int Height { get; set; }
            /// <summary>
            /// スプリットパネル2の分割位置
            /// </summary>
            public int SplDistMain { get; set; }
            /// <summary>
            /// スプリットパネル3の分割位置
            /// </summary>
            public int SplDistLeft { get; set; }
            /// <summary>
            /// スプリットパネル4の分割位置
            /// </summary>
            public int SplDistRight { get; set; }

            public FormSizeState()
            {
            }

            public void GetFrom(FormCatalog form)
            {
                X = form.Location.X;
                Y = form.Location.Y;
                Width = form.Width;
                Height = form.Height;
                SplDistMain = form.splitContainerMain.SplitterDistance;
                SplDistLeft = form.splitContainerLeft.SplitterDistance;
                SplDistRight = form.splitContainerRight.SplitterDistance;
            }

            /// <summary>
            /// The size is applied before the splitter distances, so each distance is set against
            /// the restored window size rather than the designer size.
            /// </summary>
            public void SetTo(FormCatalog form)
            {
                form.Location = new System.Drawing.Point(X, Y);
                form.Size = new Size(Width, Height);
                form.splitContainerMain.SplitterDistance = SplDistMain;
                form.splitContainerLeft.SplitterDistance = SplDistLeft;
                form.splitContainerRight.SplitterDistance = SplDistRight;
            }

            /// <summary>
            /// Any write error is swallowed, so a failure only means the next window opens with the
            /// designer layout.
            /// </summary>
            public void Save()
            {
                try
                {
                    File.WriteAllText(FormSizeStatePath, JsonConvert.SerializeObject(this));
                }
                catch (Exception) { }
            }

            /// <summary>
            /// Returns null when the file is missing or unreadable or its JSON does not
            /// deserialise, and OnLoad then keeps the designer layout.
            /// </summary>
            public static FormSizeState Load()
            {
                FormSizeState state = null;
                try
                {
                    string json = File.ReadAllText(FormSizeStatePath);
                    state = JsonConvert.DeserializeObject<FormSizeState>(json);
                }
                catch (Exception) { }
                return state;
            }
        }
        #endregion

        #region フィルタONを窺っておく
        /// <summary>
        /// Runs whenever a grid gets a new DataSource, which includes each group load in
        /// SetActiveGroupImpl. The FormBase filter handling is therefore applied again to the
        /// freshly generated columns.
        /// </summary>
        private void GridDataSourceChanged(object sender, EventArgs e)
        {
            var grid = sender as DataGridView;
            if (grid != null)
            {
                GUI.FormBase.FilterAppend(grid, null);
            }
        }
        #endregion

        #region ColumnVisibilityの機能
        /// <summary>
        /// Reacts only to a right-click on the column header row, where RowIndex is -1. The menu is
        /// closed first so that a repeated right-click reopens it at the new cursor position, and
        /// Grid and ColumnIndex are set before Show so the handlers see the new target.
        /// </summary>
        private void GridCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if ((e.RowIndex != -1) || (e.Button != MouseButtons.Right)) return;
            DataGridView dgv = sender as DataGridView;
            ContextMenuColumnVisible.Close();
            ContextMenuColumnVisible.Grid = dgv;
            ContextMenuColumnVisible.ColumnIndex = e.ColumnIndex;
            ContextMenuColumnVisible.Show(Cursor.Position);
        }
        #endregion

        /// <summary>
        /// The visibility files are named after the grids, giving gridMain.json and gridOption.json
        /// in the temp folder.
        /// </summary>
        private string MainGridVisibleStatePath
        {
            get
            {
                string folder = Path.GetTempPath();
                return Path.Combine(folder, gridMain.Name + ".json");
            }
        }

        private string OptionGridVisibleStatePath
        {
            get
            {
                string folder = Path.GetTempPath();
                return Path.Combine(folder, gridOption.Name + ".json");
            }
        }

        /// <summary>
        /// Assembly buttons start disabled until an assembly is selected. Setting
        /// comboBoxGroup.SelectedIndex raises comboBoxGroup_SelectedIndexChanged, which loads the
        /// group and binds both grids before the rest of this method runs.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            SwitchButtonEnable(false);
            var catEdit = new CatalogManager(DBFilePath);

            //  カタロググループ
            var regGroups = catEdit.GetGroupList();
            if (regGroups.Any())
            {
                comboBoxGroup.Items.AddRange(regGroups.ToArray());
                // For example, with groups A, B and C and an initial group of B, IndexOf gives 1.
                // A null, empty or unknown initial group leaves the index at 0.
                int index = 0;
                if (!string.IsNullOrEmpty(_initialGroup) && regGroups.Contains(_initialGroup))
                {
                    index = regGroups.IndexOf(_initialGroup);
                }
                comboBoxGroup.SelectedIndex = index;
            }

            // SwitchEditMode casts each grid's DataSource to a BindingSource and reads its table,
            // so it can only run after a group has been bound. That requires at least one group.
            if (regGroups.Any())
            {
                SwitchEditMode(false);
            }

            // 表示カラムの状態を復元
            EVNETO.Common.Utility.ControlUtility.LoadVisibleState(MainGridVisibleStatePath, gridMain);
            EVNETO.Common.Utility.ControlUtility.LoadVisibleState(OptionGridVisibleStatePath, gridOption);

            // フォームサイズ
            var state = FormSizeState.Load();
            if (state != null)
            {
                state.SetTo(this);
            }
        }

        /// <summary>
        /// Runs after OnLoad, so the grids already have their columns. The maker filter is applied
        /// to both grids and the family filter to gridMain only. The catalog number goes through
        /// the same search as Ctrl+F, and the assembly is chosen by its displayed text.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            // 原点から起動された場合
            if (!string.IsNullOrEmpty(InitialMaker))
            {
                var field = CatalogManager.CatalogFields.MAKER.ToString();
                if (gridMain.Columns.Contains(field))
                {
                    var header = gridMain.Columns[field].HeaderCell as GUI.DataGridViewAutoFilter.DataGridViewAutoFilterColumnHeaderCell;
                    if (header != null)
                    {
                        header.UpdateFilter(InitialMaker);
                    }
                }
                if (gridOption.Columns.Contains(field))
                {
                    var header = gridOption.Columns[field].HeaderCell as GUI.DataGridViewAutoFilter.DataGridViewAutoFilterColumnHeaderCell;
                    if (header != null)
                    {
                        header.UpdateFilter(InitialMaker);
                    }
                }
            }

            if (!string.IsNullOrEmpty(InitialFamily))
            {
                var field = CatalogManager.CatalogFields.FAMILY.ToString();
                if (gridMain.Columns.Contains(field))
                {
                    var header = gridMain.Columns[field].HeaderCell as GUI.DataGridViewAutoFilter.DataGridViewAutoFilterColumnHeaderCell;
                    if (header != null)
                    {
                        header.UpdateFilter(InitialFamily);
                    }
                }
            }

            if (!string.IsNullOrEmpty(InitialCatalogNo))
            {
                var field = CatalogManager.CatalogFields.CATALOGNO.ToString();
                if (gridMain.Columns.Contains(field))
                {
                    // OnSearch starts from the grid's current cell, which at this point is
                    // normally the first row, and wraps around, so the first matching row becomes
                    // current.
                    OnSearch(InitialCatalogNo, gridMain, gridMain.Columns[field].Index);
                }
            }

            if (!string.IsNullOrEmpty(InitialAssemblyName))
            {
                // A list box without a DisplayMember shows each item's ToString(), so the items
                // are matched against the same text the user sees. Setting SelectedItem raises
                // SelectedValueChanged, which fills gridParts.
                for (int i = 0; i < this.listBoxAssembly.Items.Count; i++)
                {
                    if (this.listBoxAssembly.Items[i].ToString() == InitialAssemblyName)
                    {
                        this.listBoxAssembly.SelectedItem = this.listBoxAssembly.Items[i];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A Cancel answer to the save prompt keeps the form open. Any other answer lets the window
        /// geometry and column visibility be written before the base class continues closing. With
        /// formClosing set to true, SaveAssemblyIfChanged also disables 保存 and clicks 閉じる itself.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (SaveAssemblyIfChanged(true, true) == DialogResult.Cancel)
            {
                e.Cancel = true;
                return;
            }

            // フォームのサイズを保存しておく
            var state = new FormSizeState();
            state.GetFrom(this);
            state.Save();
            // 表示カラムの状態を保存
            EVNETO.Common.Utility.ControlUtility.SaveVisibleState(MainGridVisibleStatePath, gridMain);
            EVNETO.Common.Utility.ControlUtility.SaveVisibleState(OptionGridVisibleStatePath, gridOption);

            base.OnFormClosing(e);
        }

        /// <summary>
        /// Pushes every shape record collected by UpdateDatabase during this window's life. If no
        /// shape column changed, the collection passed is empty.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);

            // 図面実体を更新する
            EVNETO.Cabinet.DeviceShapeUpdator.UpdateDeviceShapes(_changedShapes.Values);
        }

        #region マスタードロップからマスタ③へのドロップ
        /// <summary>
        /// Starts a drag when the left button is held over a data cell. The payload is the array of
        /// currently selected rows, not only the row under the cursor. Hits on headers are rejected
        /// by the hit type check.
        /// </summary>
        private void gridSorce_MouseMove(object sender, MouseEventArgs e)
        {
            var source = sender as DataGridView;
            if (e.Button != MouseButtons.Left) return;
            var hit = source.HitTest(e.X, e.Y);
            if (hit.Type != DataGridViewHitTestType.Cell)
            {
                return;
            }
            if (hit.RowIndex < 0)
            {
                return;
            }
            source.DoDragDrop(source.SelectedRows.OfType<DataGridViewRow>().ToArray(), DragDropEffects.All);
        }

        /// <summary>
        /// The drop is accepted only while an assembly is selected and the payload is a
        /// DataGridViewRow array. The source offers All, and this target picks Move from it.
        /// </summary>
        private void gridParts_DragEnter(object sender, DragEventArgs e)
        {
            if (listBoxAssembly.SelectedItem == null)
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            // ターゲットがマスタ③かどうか
            if (e.Data.GetDataPresent(typeof(DataGridViewRow[])))
            {
                e.Effect = DragDropEffects.Move;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Repeats both checks from DragEnter before reading the payload, then uses the same path
        /// as the 追加→ buttons.
        /// </summary>
        private void gridParts_DragDrop(object sender, DragEventArgs e)
        {
            //ターゲットがマスタ③かどうか
            if (!e.Data.GetDataPresent(typeof(DataGridViewRow[])) ||
                (listBoxAssembly.SelectedItem == null)) return;
            var assem = listBoxAssembly.SelectedItem as CatalogAssembly;
            var src = e.Data.GetData(typeof(DataGridViewRow[])) as DataGridViewRow[];

            AddToAssembly(assem, src);
        }

        /// <summary>
        /// The grid is taken from the first row and used for all rows. gridMain rows become
        /// CatalogRecord, gridOption rows become OptionRecord, and rows from any other grid are
        /// skipped. Each record takes the active group name.
        /// </summary>
        private void AddToAssembly(CatalogAssembly assembly, DataGridViewRow[] src)
        {
            if ((assembly == null) || (src == null) || !src.Any()) return;

            var adds = new List<CatalogItemBase>();
            DataGridView grid = null;
            foreach (var gridRow in src)
            {
                if (grid == null)
                {
                    grid = gridRow.DataGridView;
                }

                CatalogItemBase src1 = null;
                if (grid.Equals(gridMain))
                {
                    src1 = new CatalogRecord(gridRow, ActiveGroup);
                }
                else if (grid.Equals(gridOption))
                {
                    src1 = new OptionRecord(gridRow, ActiveGroup);
                }

                if (src1 != null)
                {
                    adds.Add(src1);
                }
            }

            // An assembly holds one set of product items. When the rows being added include a
            // product and the assembly already has one, the user decides whether to replace it. No
            // aborts the whole addition, including any accessories. Yes removes every existing
            // non-option item.
            if (adds.Any(x => x.IsOptionItem == false))
            {
                // assemblyに本体のパーツを登録済かどうか
                if (assembly.DisplayItems.Any(x => x.IsOption == false))
                {
                    var result = MessageBox.Show("このアセンブリには既に製品が登録されています。\n置き換えますか?",
                        "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (result == DialogResult.No)
                    {
                        return;
                    }

                    // The items to remove are copied to a list first, so the loop does not read
                    // DisplayItems through a live query while assembly.Remove changes the
                    // assembly. For example, with product P and accessory O, dropping product Q
                    // removes P, keeps O and then adds Q.
                    var removes = assembly.DisplayItems.Where(x => x.IsOption == false).ToList();
                    foreach (var item in removes)
                    {
                        assembly.Remove(item);
                    }
                }
            }

            // Every record is added with 1 as the second argument, and the parts grid is then
            // rebuilt from the updated assembly.
            foreach (var addrow in adds)
            {
                assembly.Add(addrow, 1);
            }

            ShowAssemblyItems(assembly);
        }

        /// <summary>
        /// Rebuilds _assemParts from the assembly, or empties it for null. The first call binds
        /// gridParts and sets AllCells auto-size on the generated columns. Later calls only reset
        /// bindings, so the column settings stay. The remove button follows whether any part is
        /// shown.
        /// </summary>
        private void ShowAssemblyItems(CatalogAssembly assem)
        {
            _assemParts.Clear();
            if (assem != null)
            {
                foreach (var item in assem.DisplayItems)
                {
                    _assemParts.Add(item);
                }
            }

            if (gridParts.DataSource == null)
            {
                gridParts.DataSource = _assemParts;
                foreach (DataGridViewColumn column in gridParts.Columns)
                {
                    column.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                }
            }
            else
            {
                _assemParts.ResetBindings();
            }

            buttonRemoveItem.Enabled = _assemParts.Any();
        }
        #endregion

        #region buttonClick
        // 閉じるボタン
        private void buttonClose_Click(object sender, EventArgs e)
        {
            // Leaves DialogResult as Cancel, so a caller in select mode sees no selection. Close
            // still runs OnFormClosing and its save prompt.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        // アセンブリ作成
        private void buttonAddAssembly_Click(object sender, EventArgs e)
        {
            // The duplicate-name check runs in the InputBox's FormClosing handler. Cancelling the
            // close keeps the box open with the typed text, so the user can correct it. Names are
            // compared exactly against assemblies of the current group only.
            string name = null;
            using (var input = new InputBox())
            {
                input.Text = "アセンブリ追加";
                input.Label = "アセンブリ名を入力:";

                input.FormClosing += new FormClosingEventHandler((sender2, e2) =>
                {
                    if (input.DialogResult == DialogResult.OK)
                    {
                        if (_assemblies.Any(x => x.Name == input.InputText))
                        {
                            MessageBox.Show("同じ名前のアセンブリが登録されています。",
                                        "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            e2.Cancel = true;
                        }
                    }
                });

                if (input.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                name = input.InputText;
            }

            /* 新規アセンブリを追加 */
            AddNewAssembly(ActiveGroup, name);
        }

        /// <summary>
        /// Adding to _assemblies raises ListChanged, which enables 保存 once a group has been loaded.
        /// Selecting the new assembly raises SelectedValueChanged, which shows its still-empty
        /// parts grid.
        /// </summary>
        private CatalogAssembly AddNewAssembly(string groupName, string name)
        {
            var addAssem = new CatalogAssembly();
            addAssem.Group = groupName;
            addAssem.Name = name;

            _assemblies.Add(addAssem);

            // 追加したモジュールをデフォルト選択する
            listBoxAssembly.SelectedItem = addAssem;
            return addAssem;
        }

        // アセンブリ削除
        private void buttonDelAssembly_Click(object sender, EventArgs e)
        {
            // After the confirmation, the assembly is removed from the binding list in memory. It
            // disappears from the database only when 保存 rewrites the assembly table.
            if (listBoxAssembly.SelectedItem == null) return;
            var select = listBoxAssembly.SelectedItem as CatalogAssembly;

            // 選択モジュールを確認メッセージを出して削除する
            if (MessageBox.Show(this, "アセンブリ[" + select.Name + "]を削除します。\n" +
                "よろしいですか?", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            _assemblies.Remove(select);

            // The parts grid is cleared explicitly, because the removed assembly's parts would
            // otherwise stay visible.
            ShowAssemblyItems(null);

            _assemblies.ResetBindings();
        }

        // アセンブリ名前変更
        private void buttonRenameAssembly_Click(object sender, EventArgs e)
        {
            // 選択していない場合は編集しない
            if (listBoxAssembly.SelectedItem != null)
            {
                // Renaming changes only the in-memory assembly. Keeping the same name is accepted
                // without a duplicate check, while any other name already used by an assembly in
                // the group keeps the box open.
                var assem = listBoxAssembly.SelectedItem as CatalogAssembly;

                using (var input = new InputBox())
                {
                    input.Text = "アセンブリ追加";
                    input.Label = "アセンブリ名を入力:";
                    input.InputText = assem.Name;

                    input.FormClosing += new FormClosingEventHandler((sender2, e2) =>
                    {
                        if (input.DialogResult == DialogResult.OK)
                        {
                            if (assem.Name == input.InputText) return;  // 変更なしならOK

                            if (_assemblies.Any(x => x.Name == input.InputText))
                            {
                                MessageBox.Show("同じ名前のアセンブリが登録されています。",
                                            "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                e2.Cancel = true;
                            }
                        }
                    });

                    if (input.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }

                    assem.Name = input.InputText;
                }
            }
        }

        // アセンブリのコピー作成
        private void buttonCopyAssembly_Click(object sender, EventArgs e)
        {
            // 選択していない場合は編集しない
            if (listBoxAssembly.SelectedItem != null)
            {
                // Unlike rename, the unchanged name is rejected here, because the source assembly
                // itself already has it. The copy is created in the active group, and each of the
                // source's DisplayItems records is added with 1 as the second argument.
                var assem = listBoxAssembly.SelectedItem as CatalogAssembly;

                using (var input = new InputBox())
                {
                    input.Text = "アセンブリ追加";
                    input.Label = "アセンブリ名を入力:";
                    input.InputText = assem.Name;

                    input.FormClosing += new FormClosingEventHandler((sender2, e2) =>
                    {
                        if (input.DialogResult == DialogResult.OK)
                        {
                            if (_assemblies.Any(x => x.Name == input.InputText))
                            {
                                MessageBox.Show("同じ名前のアセンブリが登録されています。",
                                            "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                e2.Cancel = true;
                            }
                        }
                    });

                    if (input.ShowDialog(this) != DialogResult.OK)
                    {
                        return;
                    }

                    var newAssem = AddNewAssembly(ActiveGroup, input.InputText);
                    foreach (var itemAssem in assem.DisplayItems)
                    {
                        newAssem.Add(itemAssem.Record, 1);
                    }

                    listBoxAssembly.SelectedItem = newAssem;
                }
            }
        }

        // 部品取り外し
        private void buttonRemoveItem_Click(object sender, EventArgs e)
        {
            // Collects the bound CatalogParts of every selected row and lists them in the
            // confirmation as Maker:CatalogNo lines, for example M1:ABC-1. Each part is removed
            // from both the grid's list and the assembly model.
            if ((listBoxAssembly.SelectedItem == null) ||
                (gridParts.SelectedRows == null)) return;
            var assem = listBoxAssembly.SelectedItem as CatalogAssembly;

            var removes = new List<CatalogParts>();
            foreach (DataGridViewRow row in gridParts.SelectedRows)
            {
                var item = row.DataBoundItem as CatalogParts;
                removes.Add(item);
            }

            string msg = "アセンブリ[" + assem.Name + "]から次のパーツを除去します。\nよろしいですか?\n\n";
            msg += string.Join("\n", removes.Select(p => p.Maker + ":" + p.CatalogNo));
            if (MessageBox.Show(this, msg, "確認",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                return;
            }

            foreach (var remove in removes)
            {
                _assemParts.Remove(remove);
                assem.Remove(remove);
            }

            _assemParts.ResetBindings();

            buttonRemoveItem.Enabled = _assemParts.Any();
        }

        // 付属品追加
        private void buttonAddMainItem_Click(object sender, EventArgs e)
        {
            // Uses the same path as a drag from gridMain, taking its selected rows. With no
            // assembly selected, the cast yields null and AddToAssembly returns without doing
            // anything.
            var assem = listBoxAssembly.SelectedItem as CatalogAssembly;
            var src = gridMain.SelectedRows.Cast<DataGridViewRow>().ToArray();
            AddToAssembly(assem, src);
        }
        // 付属品追加
        private void buttonAddOption_Click(object sender, EventArgs e)
        {
            // Same as the product button, but the selected gridOption rows become OptionRecord
            // items.
            var assem = listBoxAssembly.SelectedItem as CatalogAssembly;
            var src = gridOption.SelectedRows.Cast<DataGridViewRow>().ToArray();
            AddToAssembly(assem, src);
        }
        #endregion

        // ## モジュールの選択が変更された
        private void listBoxAssembly_SelectedValueChanged(object sender, EventArgs e)
        {
            // Keeps gridParts and the assembly buttons in step with the list box. A null
            // selection, for example during a group reload, clears the parts and disables the
            // buttons.
            bool isEnable = false;
            if (listBoxAssembly.SelectedItem != null)
            {
                ShowAssemblyItems(listBoxAssembly.SelectedItem as CatalogAssembly);
                isEnable = true;
            }
            else
            {
                ShowAssemblyItems(null);
            }
            SwitchButtonEnable(isEnable);
        }

        /// <summary>
        /// 選択したアセンブリに応じたボタン操作を active/disable状態にする
        /// </summary>
        /// <param name="enable">有効化の有無</param>
        private void SwitchButtonEnable(bool enable)
        {
            // Enabling does not switch on the remove button. That is decided by ShowAssemblyItems
            // from whether any parts are shown. SwitchEditMode writes the two add buttons as well,
            // so whichever runs last sets their state.
            buttonAddMainItem.Enabled = enable;
            buttonAddOption.Enabled = enable;
            buttonRenameAssembly.Enabled = enable;
            buttonCopyAssembly.Enabled = enable;
            buttonDelAssembly.Enabled = enable;
            if (!enable)
            {
                //アセンブリ解除時も十字はOFF
                buttonRemoveItem.Enabled = false;
            }
        }

        // _subMenuのクリックイベント
        private void buttonMenu_Click(object sender, EventArgs e)
        {
            // The Opening handler is attached on each click and detaches itself when it runs, so
            // it fires once per show and reads the combo box state at that moment.
            SubMenu.Opening += new CancelEventHandler(GroupSubMenuOpening);
            SubMenu.Show(Cursor.Position);
        }

        /// <summary>
        /// Rename and copy need a selected group. Delete needs more than one group, so at least one
        /// group always remains after a deletion.
        /// </summary>
        private void GroupSubMenuOpening(object sender, CancelEventArgs e)
        {
            SubMenu.Opening -= new CancelEventHandler(GroupSubMenuOpening);

            _subMenuItemRename.Enabled = (comboBoxGroup.SelectedItem != null);
            _subMenuItemDel.Enabled = (comboBoxGroup.Items.Count > 1);
            _subMenuItemCopy.Enabled = (comboBoxGroup.SelectedItem != null);
        }

        /// <summary>
        /// The current name is removed from the duplicate list, so keeping it passes the validation
        /// and then returns without a database call. An empty name keeps the box open.
        /// </summary>
        private void RenameGroupClick(object sender, EventArgs e)
        {
            var menuitem = sender as ToolStripMenuItem;
            string initName = ActiveGroup;
            var mgr = new CatalogManager(DBFilePath);
            List<string> regGroups = mgr.GetGroupList();
            regGroups.Remove(initName);

            FormClosingEventHandler closeEvent = new FormClosingEventHandler((sender2, e2) =>
            {
                var inputBox = sender2 as InputBox;
                if (inputBox.DialogResult != DialogResult.OK) return;

                if (string.IsNullOrEmpty(inputBox.InputText))
                {
                    MessageBox.Show(inputBox.Label + "を入力してください。",
                        "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e2.Cancel = true;
                }
                else if (regGroups.Contains(inputBox.InputText))
                {
                    MessageBox.Show("同じ名前のグループが登録されています。\n" +
                        "他のグループ名称を入力してください。",
                        "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e2.Cancel = true;
                }
            });

            string newgrp = string.Empty;
            using (var inputbox = new InputBox())
            {
                inputbox.Text = menuitem.Text;
                inputbox.Label = "グループ名";
                inputbox.InputText = initName;
                inputbox.FormClosing += closeEvent;
                if (inputbox.ShowDialog(this) != DialogResult.OK) return;

                newgrp = inputbox.InputText;
            }

            if (initName == newgrp)
            {
                //変更せず
                return;
            }

            // After a successful rename, the old entry is removed and the new name is appended at
            // the end of the combo box. For example, renaming A in [A, B] to C gives [B, C] with
            // index 1 selected. Selecting it reloads the group under its new name through
            // SelectedIndexChanged.
            if (mgr.RenameGroup(initName, newgrp))
            {
                comboBoxGroup.Items.Remove(initName);
                comboBoxGroup.Items.Add(newgrp);
                comboBoxGroup.SelectedIndex = comboBoxGroup.Items.OfType<string>().ToList().IndexOf(newgrp);

            }
        }

        /// <summary>
        /// Here the duplicate list keeps the current name, so the copy must get a different name.
        /// After a successful copy, the new group is appended to the combo box and selected, which
        /// loads it.
        /// </summary>
        private void CopyGroupClick(object sender, EventArgs e)
        {
            var menuitem = sender as ToolStripMenuItem;
            string initName = ActiveGroup;
            var mgr = new CatalogManager(DBFilePath);
            List<string> regGroups = mgr.GetGroupList();

            FormClosingEventHandler closeEvent = new FormClosingEventHandler((sender2, e2) =>
            {
                var inputBox = sender2 as InputBox;
                if (inputBox.DialogResult != DialogResult.OK) return;

                if (string.IsNullOrEmpty(inputBox.InputText))
                {
                    MessageBox.Show(inputBox.Label + "を入力してください。",
                        "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e2.Cancel = true;
                }
                else if (regGroups.Contains(inputBox.InputText))
                {
                    MessageBox.Show("同じ名前のグループが登録されています。\n" +
                        "他のグループ名称を入力してください。",
                        "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e2.Cancel = true;
                }
            });

            string newgrp = string.Empty;
            using (var inputbox = new InputBox())
            {
                inputbox.Text = menuitem.Text;
                inputbox.Label = "グループ名";
                inputbox.InputText = initName;
                inputbox.FormClosing += closeEvent;
                if (inputbox.ShowDialog(this) != DialogResult.OK) return;

                newgrp = inputbox.InputText;
            }

            if (mgr.CopyGroup(initName, newgrp))
            {
                comboBoxGroup.Items.Add(newgrp);
                comboBoxGroup.SelectedIndex = comboBoxGroup.Items.OfType<string>().ToList().IndexOf(newgrp);
            }
        }

        /// <summary>
        /// The deletion is confirmed first. When CatalogManager reports success, the name is
        /// dropped from the combo box and the first remaining group is selected, which loads it.
        /// With no group left, the index becomes -1 and no group is loaded.
        /// </summary>
        private void DelGroupClick(object sender, EventArgs e)
        {
            string group = ActiveGroup;

            DialogResult res = MessageBox.Show("グループ[" + group + "]を削除しますか?", "確認",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Question);
            if (res != System.Windows.Forms.DialogResult.Yes) return;

            var mgr = new CatalogManager(DBFilePath);

            if (mgr.RemoveGroup(group))
            {
                comboBoxGroup.Items.Remove(group);
                if (comboBoxGroup.Items.Count > 0)
                {
                    comboBoxGroup.SelectedIndex = 0;
                }
                else
                {
                    comboBoxGroup.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Unlike rename and copy, the duplicate check asks the database for the group list again
        /// on each OK press. The new group is appended to the combo box and selected.
        /// </summary>
        private void AddGroupClick(object sender, EventArgs e)
        {
            var menuitem = sender as ToolStripMenuItem;
            var editor = new CatalogManager(DBFilePath);

            FormClosingEventHandler closeEvent = new FormClosingEventHandler((sender2, e2) =>
            {
                var inputBox = sender2 as InputBox;
                if (inputBox.DialogResult != DialogResult.OK) return;

                if (string.IsNullOrEmpty(inputBox.InputText))
                {
                    MessageBox.Show(inputBox.Label + "を入力してください。",
                        "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e2.Cancel = true;
                }
                else if (editor.GetGroupList().Contains(inputBox.InputText))
                {
                    MessageBox.Show("同じ名前のグループが登録されています。\n" +
                        "他のグループ名称を入力してください。",
                        "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    e2.Cancel = true;
                }
            });

            string newgrp = string.Empty;
            using (var inputbox = new InputBox())
            {
                inputbox.Text = menuitem.Text;
                inputbox.Label = "グループ名";
                inputbox.FormClosing += closeEvent;
                if (inputbox.ShowDialog(this) != DialogResult.OK) return;

                newgrp = inputbox.InputText;
            }

            if (editor.AddGroup(newgrp))
            {
                comboBoxGroup.Items.Add(newgrp);
                comboBoxGroup.SelectedIndex = comboBoxGroup.Items.OfType<string>().ToList().IndexOf(newgrp);
            }
        }

        /// <summary>
        /// Pending assembly changes are settled first, and Cancel aborts the import. The file
        /// extension picks the SQLite importer or the Excel importer. Both receive the bound grid
        /// tables and _assemblyTable to fill.
        /// </summary>
        private void ImportClick(object sender, EventArgs e)
        {
            // アセンブリの変更があれば確認して保存
            if (SaveAssemblyIfChanged(true) == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            string path = null;
            using (var ofd = new OpenFileDialog())
            {
                ofd.Filter = "sqlite3ファイル|*.sqlite3|Excelファイル|*.xlsx;*.xls;*.xlsm";
                if (ofd.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                path = ofd.FileName;
            }

            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            var mainTable = GetMainTable();
            var optionTable = GetOptionTable();

            bool isImportSucces = false;
            bool isCancel = false;

            using (var pd = new Common.Interaction.ProgressDialog())
            {
                pd.Title = "DBインポート状況";
                pd.Minimum = 0;
                pd.Maximum = 100;
                pd.Value = 0;
                pd.Message = "インポート中...";
                pd.Show(this);

                // The progress callback moves the bar and returns false once the user presses
                // cancel, which gives the importer a way to stop.
                Func<int, bool> prog = (int step) =>
                {
                    pd.Value = step;
                    return !pd.Canceled;
                };

                // The progress delegate is a static on CatalogManager. It is cleared after the
                // import, so later CatalogManager work cannot reach the disposed dialog.
                CatalogManager.SetProgressStatus = new CatalogManager.SetProgressStatusDelegate(prog);
                CatalogManager.SetProgressStatus(0);

                // Only the end of the lower-cased path is checked. For example, data.SQLITE3 goes
                // to the SQLite importer, while .xlsx or any other ending goes to the Excel
                // importer.
                if (path.ToLower().EndsWith("sqlite3"))
                {
                    isImportSucces = CatalogManager.ImportFromSQLite(path, mainTable, optionTable, _assemblyTable);
                }
                else
                {
                    isImportSucces = CatalogManager.ImportFromExcel(path, mainTable, optionTable, _assemblyTable);
                }

                CatalogManager.SetProgressStatus = null;
                isCancel = pd.Canceled;
            }

            sw.Stop();

            // On success, the imported rows are written with UpdateDatabase and the group is
            // reloaded without another prompt. On failure, RejectChanges undoes the rows added to
            // both grid tables. The error message is skipped when the user cancelled.
            if (isImportSucces)
            {
                UpdateDatabase();
                SetActiveGroup(ActiveGroup, true);
                MessageBox.Show("インポートが完了しました。",
                    "確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                mainTable.RejectChanges();
                optionTable.RejectChanges();
                if (!isCancel)
                {
                    MessageBox.Show("インポートに失敗しました。",
                        "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// The file name defaults to the active group. The same extension rule as import picks
        /// SQLite or Excel, and the grid tables and assembly table are passed as they currently
        /// are.
        /// </summary>
        private void ExportClick(object sender, EventArgs e)
        {
            var group = ActiveGroup;

            string path = null;
            using (var sfd = new SaveFileDialog())
            {
                sfd.Filter = "sqlite3ファイル|*.sqlite3|Excelファイル|*.xlsx;*.xls;*.xlsm";
                sfd.FileName = group;
                if (sfd.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                path = sfd.FileName;
            }

            bool success = false;
            if (path.ToLower().EndsWith("sqlite3"))
            {
                success = CatalogManager.ExportToSQLite(path, group, GetMainTable(), GetOptionTable(), _assemblyTable);
            }
            else
            {
                success = CatalogManager.ExportToExcel(path, group, GetMainTable(), GetOptionTable(), _assemblyTable);
            }

            if (success)
            {
                MessageBox.Show("エクスポートが完了しました。",
                    "確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                MessageBox.Show("エクスポートが失敗しました。",
                    "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void comboBoxGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectGroup = null;
            // An index of -1, which occurs while the selected item is being removed during a
            // rename or delete, is ignored, so no empty group is loaded.
            if (comboBoxGroup.SelectedIndex >= 0)
            {
                selectGroup = comboBoxGroup.Text;
            }

            if (selectGroup == null) return;

            SetActiveGroup(selectGroup);
        }

        /// <summary>
        /// The prompt offers no Cancel here, because the combo box change has already happened.
        /// Passing true skips the prompt. Import and update do this right after their own write.
        /// </summary>
        private void SetActiveGroup(string group, bool forceSave = false)
        {
            if (!forceSave)
            {
                SaveAssemblyIfChanged(false);
            }
            SetActiveGroupImpl(group);
        }

        private void SetActiveGroupImpl(string group)
        {
            // The list box selection is cleared and ListChanged is unhooked before the reload.
            // Clearing and refilling _assemblies then does not enable 保存.
            listBoxAssembly.SelectedItem = null;
            _assemblies.ListChanged -= AssembliesChanged;

            // An empty group unbinds both grids and empties the assembly list.
            if (string.IsNullOrEmpty(group))
            {
                gridMain.DataSource = null;
                gridOption.DataSource = null;
                _assemblies.Clear();
                return;
            }

            /* グループ設定 */
            DataTable tbl = null;
            DataTable optionTbl = null;
            DataTable assemTbl = null;
            using (var catDB = new Common.SQLite.DBConnectionAdapter(DBFilePath))
            {
                // When Execute returns null, an empty table with the query's schema is used
                // instead, so the grids still get their columns and the later BindingSource casts
                // succeed.
                Func<string, DataTable> executeSQL = (sql) =>
                    {
                        DataTable result = catDB.Execute(sql);
                        if (result == null)
                        {
                            result = new DataTable();
                            catDB.DataAdapter.FillSchema(result, SchemaType.Source);
                        }
                        return result;
                    };

                tbl = executeSQL(CatalogManager.SQLSelectCatalog(group));
                optionTbl = executeSQL(CatalogManager.SQLSelectOption(group));
                assemTbl = executeSQL(CatalogManager.SQLSelectAssembly(group));

                // Marking the loaded rows Unchanged means GetChanges later reports only what the
                // user edited, added or deleted.
                tbl.AcceptChanges();
                optionTbl.AcceptChanges();
                assemTbl.AcceptChanges();
            }

            // Each table is wrapped in a BindingSource, which GetMainTable, GetOptionTable and
            // SwitchEditMode rely on when they unwrap the grid's DataSource.
            gridMain.DataSource = new BindingSource(tbl, null);
            gridOption.DataSource = new BindingSource(optionTbl, null);
            _assemblyTable = assemTbl;

            foreach (DataGridViewColumn column in gridMain.Columns)
            {
                // Database column names keep their Name, which the code uses as a key, and only
                // HeaderText is replaced with CatalogManager's display text.
                column.HeaderText = CatalogManager.ToHeaderText(column.Name);
            }
            foreach (DataGridViewColumn column in gridOption.Columns)
            {
                column.HeaderText = CatalogManager.ToHeaderText(column.Name);
            }

            _assemblies.Clear();
            // ParseTable builds the assemblies from the assembly rows together with the loaded
            // product and accessory tables.
            var parsed = CatalogAssembly.ParseTable(ActiveGroup, assemTbl, tbl, optionTbl);
            foreach (var item in parsed)
            {
                _assemblies.Add(item);
            }

            _assemblies.ResetBindings();

            // ListChanged is hooked again only after the list is complete, so later user changes
            // mark the assemblies as modified.
            _assemblies.ListChanged += AssembliesChanged;

            if (_assemblies.Any())
            {
                listBoxAssembly.SelectedItem = _assemblies.First();
                ShowAssemblyItems(_assemblies.First());
            }
        }

        /// <summary>
        /// Any add, remove or reset of _assemblies after a group load counts as a pending assembly
        /// change.
        /// </summary>
        private void AssembliesChanged(object sender, ListChangedEventArgs e)
        {
            buttonSave.Enabled = true;
        }

        #region 編集ボタン
        /// <summary>
        /// Pending assembly changes are settled first. The group is then reloaded from the
        /// database, so editing starts from stored data and any unsaved assembly changes the user
        /// declined are dropped. That is why 保存 is switched off here.
        /// </summary>
        private void buttonEdit_Click(object sender, EventArgs e)
        {
            // 編集モード中なら確認して保存
            if (SaveAssemblyIfChanged(true) == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }

            SetActiveGroupImpl(ActiveGroup);
            buttonSave.Enabled = false;
            SwitchEditMode(true);
        }

        /// <summary>
        /// Toggles between browsing and editing the two grids. During editing, the group controls,
        /// the whole assembly side and the add buttons are disabled, so assemblies cannot change
        /// while the tables are being edited. 更新, キャンセル and the two delete buttons appear only in
        /// edit mode.
        /// </summary>
        private void SwitchEditMode(bool isEditMode)
        {
            bool other = !isEditMode;
            bool self = isEditMode;

            comboBoxGroup.Enabled = other;
            buttonGroupMenu.Enabled = other;
            splitContainerRight.Enabled = other;
            buttonAddMainItem.Enabled = other;
            buttonAddOption.Enabled = other;
            buttonEdit.Enabled = other;
            buttonUpdate.Visible = self;
            buttonCancelEdit.Visible = self;
            buttonDelMain.Visible = self;
            buttonDelOption.Visible = self;

            // Each edit session starts with fresh lists, which collect the rows that NewCatalogRow
            // creates.
            if (isEditMode)
            {
                _addedMainRow = new List<DataRow>();
                _addedOptionRow = new List<DataRow>();
            }

            Action<DataGridView> func = (grid) =>
            {
                grid.ReadOnly = !isEditMode;
                grid.AllowUserToAddRows = isEditMode;
                grid.SelectionMode = isEditMode ? DataGridViewSelectionMode.RowHeaderSelect : DataGridViewSelectionMode.FullRowSelect;
                grid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
                grid.AllowUserToDeleteRows = isEditMode;
                // The sequence column is made read-only because NewCatalogRow numbers it. Both
                // tables must carry that column.
                grid.Columns[ProjectDBDef.Catalog.SEQNUMBER.ToString()].ReadOnly = true;

                // Handlers are removed before they are added, so switching into edit mode twice
                // does not double them. Removing a handler that was never attached has no effect.
                grid.CellValidating -= new DataGridViewCellValidatingEventHandler(Common.Utility.ControlUtility.CancelEditIfError);
                var bindingSource = grid.DataSource as BindingSource;
                var gridTbl = bindingSource.DataSource as DataTable;
                gridTbl.TableNewRow -= NewCatalogRow;
                if (isEditMode)
                {
                    grid.CellValidating += new DataGridViewCellValidatingEventHandler(Common.Utility.ControlUtility.CancelEditIfError);
                    gridTbl.TableNewRow += NewCatalogRow;
                }
            };
            func(gridMain);
            func(gridOption);

            // Only gridMain changes its MultiSelect with the mode. gridOption keeps the designer
            // setting.
            gridMain.MultiSelect = isEditMode;
        }

        /// <summary>
        /// Rows already deleted or detached are skipped. Calling Delete on a row that is still
        /// Added removes it from the table entirely, so an untouched new row leaves nothing to
        /// write.
        /// </summary>
        private void RemoveEmptyRows(IEnumerable<DataRow> rows)
        {
            if (rows == null) return;

            var sequenceColumn = ProjectDBDef.Catalog.SEQNUMBER.ToString();
            foreach (var row in rows)
            {
                if ((row.RowState == DataRowState.Deleted) ||
                    (row.RowState == DataRowState.Detached))
                    continue;

                bool isEmpty = IsEmptyRow(row);
                if (isEmpty)
                {
                    // 削除対象とする
                    row.Delete();
                }
            }
        }

        /// <summary>
        /// The sequence column and Boolean columns are ignored. For example, a new row that holds
        /// only its sequence number and unchecked flags counts as empty, while any non-blank text
        /// or value in another column makes it non-empty. A null row is not empty.
        /// </summary>
        private bool IsEmptyRow(DataRow r)
        {
            if (r == null) return false;

            var sequenceColumn = ProjectDBDef.Catalog.SEQNUMBER.ToString();
            bool isEmpty = true;
            foreach (DataColumn c in r.Table.Columns)
            {
                //名称行 と boolタイプの列は除外
                if ((c.ColumnName == sequenceColumn) ||
                    (c.DataType == typeof(Boolean)))
                {
                    continue;
                }

                var val = r[c];
                if (val != DBNull.Value && val != null && !string.IsNullOrEmpty(val.ToString()))
                {
                    isEmpty = false;
                    break;
                }
            }

            return isEmpty;
        }

        /// <summary>
        /// Reports whether any column that disallows DBNull holds null or DBNull in this row.
        /// </summary>
        private bool HasNotNullError(DataRow r)
        {
            foreach (DataColumn c in r.Table.Columns)
            {
                var val = r[c];
                if ((val == DBNull.Value || val == null) && !c.AllowDBNull)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rows created during the current edit session. They are set in SwitchEditMode(true) and
        /// cleared after a successful update.
        /// </summary>
        List<DataRow> _addedMainRow;
        List<DataRow> _addedOptionRow;

        /// <summary>
        /// Runs on TableNewRow, which fires before the new row is added to the table. The new
        /// sequence number is the current maximum plus one. Deleted rows are read through their
        /// Original version, because their current values cannot be read. For example, rows 1, 2
        /// and a deleted 5 give 6, and an empty table gives 1.
        /// </summary>
        private void NewCatalogRow(object sender, DataTableNewRowEventArgs e)
        {
            var sequenceColumn = ProjectDBDef.Catalog.SEQNUMBER.ToString();
            var tbl = sender as DataTable;
            long number = 0;
            if (tbl.Rows.Count > 0)
            {
                number = tbl.AsEnumerable().Max(r =>
                    r.RowState == DataRowState.Deleted ? (long)r[sequenceColumn, DataRowVersion.Original] : r.Field<long>(sequenceColumn));
            }
            number++;

            e.Row[sequenceColumn] = number;   // SeqNoを連番採番しておく

            // ヘッダーで設定してあるフィルタ値があれば初期値としてセットしておく
            DataGridView dgv = null;
            // The new row is recorded for its grid, so 更新 can discard it if it stays empty. A
            // table that belongs to neither grid is left unnumbered by filters.
            if (GetMainTable() == tbl)
            {
                dgv = gridMain;
                _addedMainRow.Add(e.Row);
            }
            else if (GetOptionTable() == tbl)
            {
                dgv = gridOption;
                _addedOptionRow.Add(e.Row);
            }
            else
            {
                // その他テーブル
                return;
            }
            // Each active header filter value is copied into the new row, converted to the
            // column's type. For example, a MAKER filter of X makes the new row start with MAKER
            // X. Values that fail to convert are ignored and the column keeps its default.
            foreach (DataGridViewColumn col in dgv.Columns)
            {
                if (col.Name == sequenceColumn) continue;
                if (col.HeaderCell is EVNETO.GUI.DataGridViewAutoFilter.DataGridViewAutoFilterColumnHeaderCell)
                {
                    var header = col.HeaderCell as EVNETO.GUI.DataGridViewAutoFilter.DataGridViewAutoFilterColumnHeaderCell;
                    if (header.Filtered && !string.IsNullOrEmpty(header.CurrentFilterValue))
                    {
                        try
                        {
                            e.Row[col.Index] = Convert.ChangeType(header.CurrentFilterValue, col.ValueType);
                        }
                        catch (Exception) { }
                    }
                }
            }
        }

        /// <summary>
        /// On a data-bound grid, reading a cell's ErrorText raises CellErrorTextNeeded, so this
        /// runs GridCellErrorTextNeeded for the named column on every row, including the new-row
        /// placeholder.
        /// </summary>
        private bool HasErrorText(DataGridView dgv, string col)
        {
            foreach (DataGridViewRow r in dgv.Rows)
            {
                if (!string.IsNullOrEmpty(r.Cells[col].ErrorText))
                {
                    return true;
                }
            }
            return false;
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            // 空行（追加したまま操作がなかった行は行削除する)
            RemoveEmptyRows(_addedMainRow);
            RemoveEmptyRows(_addedOptionRow);

            // エラーがなければ更新
            if (HasErrorText(gridMain, CatalogManager.CatalogFields.MAKER.ToString()) ||
                HasErrorText(gridMain, CatalogManager.CatalogFields.CATALOGNO.ToString()) ||
                HasErrorText(gridOption, CatalogManager.CatalogFields.MAKER.ToString()) ||
                HasErrorText(gridOption, CatalogManager.CatalogFields.CATALOGNO.ToString()) ||
                // Mono's grid raises no CellErrorTextNeeded, so the bound rows are checked for the same empty cells.
                GetMainTable().Select().Concat(GetOptionTable().Select()).Any(r => string.IsNullOrEmpty(r[CatalogManager.CatalogFields.MAKER.ToString()].ToString()) ||
                    string.IsNullOrEmpty(r[CatalogManager.CatalogFields.CATALOGNO.ToString()].ToString())))
            {
                // When any error is found, edit mode stays on and nothing is written.
                // DataTable.Select() without arguments skips deleted rows, so the rows removed
                // just above are not counted.
                MessageBox.Show("製造元、型番を入力してください。",
                    "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }
            // The session row lists are dropped, and the tables are written. The group is then
            // reloaded without a prompt, so the grids show the stored state, and the grids return
            // to browse mode.
            _addedMainRow = null;
            _addedOptionRow = null;

            // 活性化中のグループに更新反映
            UpdateDatabase();
            SetActiveGroup(ActiveGroup, true);
            SwitchEditMode(false);
        }

        /// <summary>
        /// 変更があった場合、図面の表示更新の為の情報を返す
        /// </summary>
        /// <param name="row"></param>
        /// <param name="group"></param>
        /// <returns>引数のrow/groupの図面実体の情報</returns>
        private CatalogShapeRecord GetShapeIfChanged(DataRow row, string group)
        {
            // A cell counts as changed only in a Modified row whose current value differs from its
            // original one by Equals. For example, W going from 100 to 120 counts, while a value
            // written back unchanged does not.
            Func<DataRow, string, bool> IsCellChanged = new Func<DataRow, string, bool>((DataRow r, string col) =>
            {
                bool IsChange = false;
                if (r.RowState != DataRowState.Modified) return false;

                IsChange = !r[col, DataRowVersion.Current].Equals(r[col, DataRowVersion.Original]);
                return IsChange;
            });
            // The eight shape columns are the four dimensions and the four drawing paths. A change
            // to any one of them produces a shape record for the row.
            var shapeCol = new List<string>
                    {
                        CatalogManager.CatalogFields.W.ToString(),
                        CatalogManager.CatalogFields.H.ToString(),
                        CatalogManager.CatalogFields.D.ToString(),
                        CatalogManager.CatalogFields.E.ToString(),
                        CatalogManager.CatalogFields.Front.ToString(),
                        CatalogManager.CatalogFields.Left.ToString(),
                        CatalogManager.CatalogFields.Right.ToString(),
                        CatalogManager.CatalogFields.Top.ToString(),
                    };

            if (shapeCol.Any(col => IsCellChanged(row, col)))
            {
                return CatalogShapeRecord.FromDataRow(row, group);
            }
            return null;
        }

        private void UpdateDatabase()
        {
            var mainTable = GetMainTable();
            var optionTable = GetOptionTable();

            var group = ActiveGroup;

            // _changedShapesを登録
            var changedTableShape = mainTable.GetChanges(DataRowState.Modified);
            if (changedTableShape != null)
            {
                // 変更のあった行の図面パスを収集しておく
                foreach (DataRow row in changedTableShape.AsEnumerable())
                {
                    var shape = GetShapeIfChanged(row, group);
                    if (shape != null)
                    {
                        _changedShapes[shape.ParentId] = shape;
                    }
                }
            }

            // DB更新
            using (var catDB = new Common.SQLite.DBConnectionAdapter(DBFilePath))
            {
                // Each table is written only when it has changes, and the group's select statement
                // is run on the adapter just before Update.
                if (mainTable.GetChanges() != null)
                {
                    catDB.Execute(CatalogManager.SQLSelectCatalog(group));
                    catDB.Update(mainTable);
                }
                if (optionTable.GetChanges() != null)
                {
                    catDB.Execute(CatalogManager.SQLSelectOption(group));
                    catDB.Update(optionTable);
                }
            }
            // After the write, both tables are marked Unchanged, so the next GetChanges starts
            // from this state. The assembly table is then rewritten in full from _assemblyTable.
            mainTable.AcceptChanges();
            optionTable.AcceptChanges();

            // アセンブリ
            SaveAssemblyTable(group, _assemblyTable);
        }

        /// <summary>
        /// RejectChanges returns both tables to their last accepted state, from the load or the
        /// previous update. Added rows disappear and deleted rows come back, and the grids leave
        /// edit mode. Pending assembly changes are not affected.
        /// </summary>
        private void buttonCancelEdit_Click(object sender, EventArgs e)
        {
            var mainTable = GetMainTable();
            var optionTable = GetOptionTable();

            mainTable.RejectChanges();
            optionTable.RejectChanges();

            SwitchEditMode(false);
        }
        #endregion

        /// <summary>
        /// Both grids must be bound through a BindingSource, as SetActiveGroupImpl does. The cast
        /// chain gives the DataTable underneath it.
        /// </summary>
        private DataTable GetMainTable()
        {
            return (gridMain.DataSource as BindingSource).DataSource as DataTable;
        }

        private DataTable GetOptionTable()
        {
            return (gridOption.DataSource as BindingSource).DataSource as DataTable;
        }

        /// <summary>
        /// Supplies an error icon text for each cell, based on the column name. An empty string
        /// clears the icon. HasErrorText reads these texts through the grid before 更新 accepts the
        /// edits.
        /// </summary>
        private void GridCellErrorTextNeeded(object sender, DataGridViewCellErrorTextNeededEventArgs e)
        {
            var grid = (DataGridView)sender;
            var col = grid.Columns[e.ColumnIndex];
            var row = grid.Rows[e.RowIndex];

            var val = grid[e.ColumnIndex, e.RowIndex].Value;
            // For these seven columns, a string that parses as a double is checked as that number.
            // Any other non-empty value that is not a double gets the not-a-number message, while
            // an empty cell is accepted.
            if (col.Name == "HEIGHT" ||
                col.Name == "DEPTH" ||
                col.Name == "HOLEX" ||
                col.Name == "HOLEY" ||
                col.Name == "HOLER" ||
                col.Name == "HOLEW" ||
                col.Name == "WIRENUMBER")
            {
                if (val is string)
                {
                    var str = val as string;
                    double tmp;
                    if (double.TryParse(str, out tmp))
                    {
                        val = tmp;
                    }
                }

                if (val is Double)
                {
                    var dbl = (double)val;
                    if ((col.Name == "HEIGHT") ||
                        (col.Name == "DEPTH") ||
                        (col.Name == "HOLER") ||
                        (col.Name == "HOLEW") ||
                        (col.Name == "WIRENUMBER"))
                    {
                        // These five columns must be positive, for example 0 in HEIGHT is
                        // rejected. HOLEX and HOLEY only reject negatives, so 0 is accepted there.
                        if (dbl <= 0)
                        {
                            var msg = string.Format("入力が0以下です。");
                            e.ErrorText = msg;
                            return;
                        }
                    }
                    if ((col.Name == "HOLEX") ||
                        (col.Name == "HOLEY"))
                    {
                        if (dbl < 0)
                        {
                            var msg = string.Format("入力が負の値です。");
                            e.ErrorText = msg;
                            return;
                        }
                    }
                    e.ErrorText = "";
                }
                else if (string.IsNullOrEmpty(val != null ? val.ToString() : null))
                {
                    e.ErrorText = "";
                }
                else
                {
                    e.ErrorText = "実数値が入力されていません";
                }
            }
            else if (col.Name == CatalogManager.CatalogFields.W.ToString() ||
                        col.Name == CatalogManager.CatalogFields.H.ToString() ||
                        col.Name == CatalogManager.CatalogFields.D.ToString() ||
                        col.Name == CatalogManager.CatalogFields.E.ToString())
            {
                // The four dimensions accept only values already held as doubles, with no string
                // parsing. An empty or DBNull cell therefore also gets the not-a-number message.
                // The limits come from FormCatalogShape's constants.
                if (val is Double)
                {
                    var dbl = (double)val;
                    if (col.Name == CatalogManager.CatalogFields.W.ToString())
                    {
                        if (dbl < (double)FormCatalogShape._minWidth || dbl > (double)FormCatalogShape._maxWidth)
                        {
                            var msg = string.Format("幅の入力範囲({0}～{1})を超えています", FormCatalogShape._minWidth, FormCatalogShape._maxWidth);
                            e.ErrorText = msg;
                            return;
                        }
                    }
                    if (col.Name == CatalogManager.CatalogFields.H.ToString())
                    {
                        if (dbl < (double)FormCatalogShape._minHeight || dbl > (double)FormCatalogShape._maxHeight)
                        {
                            var msg = string.Format("高さの入力範囲({0}～{1})を超えています", FormCatalogShape._minHeight, FormCatalogShape._maxHeight);
                            e.ErrorText = msg;
                            return;
                        }
                    }
                    if (col.Name == CatalogManager.CatalogFields.D.ToString())
                    {
                        if (dbl < (double)FormCatalogShape._minDepth || dbl > (double)FormCatalogShape._maxDepth)
                        {
                            var msg = string.Format("奥行きの入力範囲({0}～{1})を超えています", FormCatalogShape._minDepth, FormCatalogShape._maxDepth);
                            e.ErrorText = msg;
                            return;
                        }
                    }
                    if (col.Name == CatalogManager.CatalogFields.E.ToString())
                    {
                        if (dbl < (double)FormCatalogShape._minEmbedded || dbl > (double)FormCatalogShape._maxEmbedded)
                        {
                            var msg = string.Format("埋め込み寸法の入力範囲({0}～{1})を超えています", FormCatalogShape._minEmbedded, FormCatalogShape._maxEmbedded);
                            e.ErrorText = msg;
                            return;
                        }
                    }
                    e.ErrorText = "";

                    // 同行の値取得
                    if (col.Name == CatalogManager.CatalogFields.E.ToString() && dbl > 0)
                    {
                        var embedded = (object)dbl;
                        var dVal = grid.Rows[e.RowIndex].Cells[CatalogManager.CatalogFields.D.ToString()].Value;
                        if (dVal != null && dVal != DBNull.Value)
                        {
                            double dVal2 = Convert.ToDouble(dVal);
                            if (((dbl > dVal2) || Common.Utility.MathUtility.IsEqualReal(dVal2, dbl, 0.0001)))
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
                }
            }
            else if (col.Name == CatalogManager.CatalogFields.Front.ToString() ||
                col.Name == CatalogManager.CatalogFields.Left.ToString() ||
                col.Name == CatalogManager.CatalogFields.Right.ToString() ||
                col.Name == CatalogManager.CatalogFields.Top.ToString())
            {
                // The four drawing paths may be empty. Otherwise the path must end in .dwg,
                // compared case-insensitively so a.DWG passes, and the file must exist. The
                // existence check runs each time the grid asks for the error text.
                var path = (val == DBNull.Value || val == null) ? string.Empty : val.ToString();
                bool isEmpty = string.IsNullOrEmpty(path);
                if (!isEmpty && Path.GetExtension(path).ToLower() != ".dwg")
                {
                    e.ErrorText = "DWGファイルではありません";
                }
                else if (!isEmpty && !File.Exists(path))
                {
                    e.ErrorText = "ファイルが見つかりません";
                }
                else
                {
                    e.ErrorText = "";
                }
            }
            else if (col.Name == CatalogManager.CatalogFields.MAKER.ToString() ||
                 col.Name == CatalogManager.CatalogFields.CATALOGNO.ToString())
            {
                // An empty maker or catalog number is flagged on stored and typed rows, but not on
                // the grid's new-row placeholder, so a fresh editable grid shows no warning there.
                if ((val == DBNull.Value || val == null || string.IsNullOrEmpty(val.ToString())))
                {
                    if (!row.IsNewRow)
                    {
                        // 警告
                        e.ErrorText = "入力してください";
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the last visible column that is not frozen. When it is not on screen, it
        /// becomes the first scrolled column, which brings the right edge of the grid into view. An
        /// empty grid is left as it is.
        /// </summary>
        private void ScrollDgvToLastColumn(DataGridView dgv)
        {
            if (dgv == null || dgv.RowCount < 1)
            {
                return;
            }
            var col = dgv.Columns.GetLastColumn(DataGridViewElementStates.Visible, DataGridViewElementStates.Frozen);
            if (col.Displayed)
            {
                return;
            }
            dgv.FirstDisplayedScrollingColumnIndex = col.Index;
        }

        #region 検索
        /// <summary>
        /// There is at most one modeless search dialog. It is created by Ctrl+F, and on closing it
        /// is disposed and cleared, so the next Ctrl+F builds a new one for the grid that had
        /// focus.
        /// </summary>
        FormSearch _searchDlg;
        private void OnSearchClosing(object sender, FormClosingEventArgs e)
        {
            _searchDlg.Dispose();
            _searchDlg = null;
        }

        /// <summary>
        /// Searches from the dialog look in the CATALOGNO column of the grid the dialog was opened
        /// for.
        /// </summary>
        private void OnSearch(object sender, string query)
        {
            FormSearch search = sender as FormSearch;
            var grid = search.TargetControl;

            OnSearch(query, grid, grid.Columns["CATALOGNO"].Index);
        }

        /// <summary>
        /// Searches one column from the current row and wraps around the grid. Holding Shift
        /// searches upward. An empty query or a missing grid does nothing.
        /// </summary>
        private void OnSearch(string query, DataGridView grid, int columnIndex)
        {
            if (string.IsNullOrEmpty(query) || grid == null) return;
            bool isShift = Control.ModifierKeys.HasFlag(Keys.Shift);

            // When the current cell is already in the searched column, the start moves one row, so
            // pressing F3 again moves to the next match. For example, with 10 rows and row 3
            // current, the forward search scans rows 4 to 9 and then 0 to 3. With Shift it scans 2
            // down to 0 and then 9 down to 3.
            int start = 0;
            if (grid.CurrentCell != null)
            {
                start = grid.CurrentCell.RowIndex;
                if (columnIndex == grid.CurrentCell.ColumnIndex)
                {
                    if (isShift)
                    {
                        start--;
                    }
                    else
                    {
                        start++;
                    }
                }
            }

            bool hit = false;
            // A cell with empty formatted text never matches. For Int32 or Int64 cells and an
            // integer query the value must be equal, so 12 matches 12 but not 112. Other cells
            // match a case-insensitive substring of their formatted text, so 12 also matches
            // AB-12X.
            Func<DataGridViewCell, bool> selCell = (cell) =>
            {
                string txt = cell.FormattedValue.ToString();
                if (string.IsNullOrEmpty(txt))
                {
                    return false;
                }

                bool isHit = false;
                int valNum = 0;     //int32,64が指定された場合は厳密チェック
                if (((cell.ValueType == typeof(Int64)) ||
                    (cell.ValueType == typeof(Int32))) &&
                    int.TryParse(query, out valNum))
                {
                    isHit = Convert.ToInt32(cell.Value) == valNum;
                }
                else if (txt.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    isHit = true;
                }

                if (isHit)
                {
                    // CurrentCell must be a visible cell, so a match in a hidden column moves to
                    // the first visible cell of the same row. When no visible cell exists, only
                    // the return value reports the hit.
                    var col = cell.OwningColumn.Visible ? cell :
                        cell.OwningRow.Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.OwningColumn.Visible);
                    if (col != null)
                    {
                        grid.CurrentCell = col;
                        if (!col.Displayed)
                        {
                            try
                            {
                                grid.FirstDisplayedCell = col;
                            }
                            catch { }//Visibleプロパティが不明な為原因不明な例外が発生する場合あり
                        }
                    }
                }
                return isHit;
            };
            // Starting at the last row plus one leaves the first loop empty, so the wrap-around
            // loop scans the whole grid. With Shift, a start of -1 likewise makes the second loop
            // cover every row down to 0.
            if (!isShift)
            {
                for (int i = start; i < grid.Rows.Count; i++)
                {
                    DataGridViewCell cell = grid.Rows[i].Cells[columnIndex];
                    if (selCell(cell))
                    {
                        hit = true;
                        break;
                    }
                }
                if (!hit)
                {
                    for (int i = 0; i < start; i++)
                    {
                        DataGridViewCell cell = grid.Rows[i].Cells[columnIndex];
                        if (selCell(cell))
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                for (int i = start; i >= 0; i--)
                {
                    DataGridViewCell cell = grid.Rows[i].Cells[columnIndex];
                    if (selCell(cell))
                    {
                        hit = true;
                        break;
                    }
                }
                if (!hit)
                {
                    for (int i = grid.Rows.Count - 1; i > start; i--)
                    {
                        DataGridViewCell cell = grid.Rows[i].Cells[columnIndex];
                        if (selCell(cell))
                        {
                            break;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Handles keys shared by both grids. Ctrl+Right and End scroll to the last column. Ctrl+V
        /// pastes the clipboard and Delete erases the selected cell values, both only when the grid
        /// is editable. Ctrl+F opens the search dialog when none is open, and F3 repeats the last
        /// query.
        /// </summary>
        private void GridKeyDown(object sender, KeyEventArgs e)
        {
            var grid = sender as DataGridView;
            // The Control test masks the modifiers, so Ctrl+Shift+Right and Ctrl+Shift+V are
            // handled the same way as the plain Ctrl shortcuts.
            if ((((e.Modifiers & Keys.Control) == Keys.Control) && e.KeyCode == Keys.Right) ||
                e.KeyCode == Keys.End)
            {
                ScrollDgvToLastColumn(grid);
                return;
            }

            if (((e.Modifiers & Keys.Control) == Keys.Control) && e.KeyCode == Keys.V)
            {
                if ((grid == null) || (grid.ReadOnly)) return;
                Common.Utility.ControlUtility.PasteClipToDataGridView(grid);
                return;
            }

            if (e.KeyCode == Keys.Delete)
            {
                if (!grid.ReadOnly)
                {
                    Common.Utility.ControlUtility.EraseSelectedCellValues(grid);
                }
                return;
            }

            if (e.Modifiers.HasFlag(Keys.Control) && e.KeyCode == Keys.F) // Ctrl + F
            {
                if (_searchDlg == null)
                {
                    _searchDlg = new FormSearch();
                    _searchDlg.TargetControl = grid;
                    _searchDlg.Text = "型番検索" + ((grid == gridOption) ? "(付属品)" : string.Empty);
                    _searchDlg.Search += new FormSearch.SearchEventHandler(OnSearch);
                    _searchDlg.FormClosing += new FormClosingEventHandler(OnSearchClosing);
                    _searchDlg.Show(this);
                }
                return;
            }

            // F3 searches the grid the dialog was opened for, not necessarily the grid that
            // received the key.
            if (e.KeyCode == Keys.F3)   // F3
            {
                if (_searchDlg != null)
                {
                    OnSearch(_searchDlg, _searchDlg.Query);
                }
                return;
            }
        }

        /// <summary>
        /// In browse mode, a double-click matters only in select mode and only on a gridMain data
        /// row. After the save prompt, unless it is cancelled, the row becomes a CatalogRecord in
        /// SelectedItem and the form closes with OK. In edit mode, a double-click on one of the
        /// four drawing columns opens a DWG file picker.
        /// </summary>
        private void GridCellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView grid = sender as DataGridView;
            if (grid.ReadOnly)
            {
                if (IsSelectMode)
                {
                    if (e.RowIndex < 0) return;
                    var row = grid.Rows[e.RowIndex];
                    CatalogItemBase rer = null;
                    if (grid == gridMain)
                    {
                        rer = new CatalogRecord(row, ActiveGroup);
                    }

                    if (rer == null) return;
                    var dialogResult = SaveAssemblyIfChanged(true);
                    if (dialogResult == DialogResult.Cancel)
                    {
                        // キャンセルの場合はそのまま終了
                        return;
                    }
                    SelectedItem = rer;
                    DialogResult = DialogResult.OK;
                    Close();
                }
                return;
            }

            //### 編集モードの場合に、ファイル選択
            if ((e.RowIndex < 0) || (e.ColumnIndex < 0)) return;
            var col = grid.Columns[e.ColumnIndex].Name;
            if (col == CatalogManager.CatalogFields.Front.ToString() ||
                col == CatalogManager.CatalogFields.Left.ToString() ||
                col == CatalogManager.CatalogFields.Right.ToString() ||
                col == CatalogManager.CatalogFields.Top.ToString())
            {
                var options = Valrolio.Quavirel.Windows.OpenFileDialog.OpenFileDialogFlags.CurrentDirectory; //カレントフォルダ基点で取得する
                var openfileDlg = new Valrolio.Quavirel.Windows.OpenFileDialog(
                    "DWGファイルの選択", string.Empty, "dwg", "Select File", options);
                // The chosen path is written into the cell. The grid then shows the .dwg and
                // file-exists checks of GridCellErrorTextNeeded for it.
                if (openfileDlg.ShowDialog() == DialogResult.OK)
                {
                    grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = openfileDlg.Filename;
                }
            }
        }

        /// <summary>
        /// Jumps to the source row of the double-clicked part. Its SeqNumber is searched in the
        /// SEQNUMBER column of gridMain for a product, or of gridOption for an accessory. For
        /// example, accessory 7 searches 7 in gridOption.
        /// </summary>
        private void gridParts_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if ((listBoxAssembly.SelectedItem == null) ||
                (gridParts.SelectedRows == null)) return;
            var assem = listBoxAssembly.SelectedItem as CatalogAssembly;

            if (e.RowIndex < 0) return;
            var row = gridParts.Rows[e.RowIndex];
            var parts = row.DataBoundItem as CatalogParts;

            if (!parts.IsOption)
            {
                OnSearch(parts.SeqNumber.ToString(), gridMain, gridMain.Columns[CatalogManager.CatalogFields.SEQNUMBER.ToString()].Index);
            }
            else
            {
                OnSearch(parts.SeqNumber.ToString(), gridOption, gridOption.Columns[CatalogManager.CatalogFields.SEQNUMBER.ToString()].Index);
            }
        }

        /// <summary>
        /// Rebuilds _assemblyTable from the in-memory assemblies and writes the whole table for the
        /// active group. 保存 is disabled afterwards, which marks nothing as pending. Before any
        /// group is loaded, only the button is disabled.
        /// </summary>
        private void buttonSave_Click(object sender, EventArgs e)
        {
            if (_assemblyTable != null)
            {
                CatalogAssembly.UpdateAssemblyTable(_assemblyTable, _assemblies);
                var group = ActiveGroup;
                SaveAssemblyTable(group, _assemblyTable);
            }

            buttonSave.Enabled = false;
        }

        /// <summary>
        /// Rewrites the group's assembly table as a full replacement. The bracketed table name
        /// doubles any ] it contains, so the name stays one identifier. For example, a]b is written
        /// as [a]]b].
        /// </summary>
        private void SaveAssemblyTable(string group, DataTable assemTbl)
        {
            using (var catDB = new Common.SQLite.DBConnectionAdapter(DBFilePath))
            {
                //いったん全データを削除し
                catDB.Execute("DELETE FROM [" + CatalogManager.ToAssemblyTableName(group).Replace("]", "]]") + "]");  //更新時
                //Addedで更新する
                catDB.Execute(CatalogManager.SQLSelectAssembly(group));
                // AcceptChanges comes first because SetAdded works only on Unchanged rows. It also
                // drops rows marked Deleted. With every remaining row marked Added, Update inserts
                // all of them into the emptied table. BeginLoadData and EndLoadData suspend
                // notifications and constraint checks during this.
                _assemblyTable.BeginLoadData();
                _assemblyTable.AcceptChanges();
                foreach (DataRow row in _assemblyTable.AsEnumerable())
                {
                    row.SetAdded();
                }
                _assemblyTable.EndLoadData();
                catDB.Update(_assemblyTable);
                // After the insert, the rows are marked Unchanged, so the next rewrite starts
                // clean.
                _assemblyTable.AcceptChanges();

            }
        }

        private void listBoxAssembly_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (!IsSelectMode)
            {
                //このイベントは不要
                return;
            }

            // IndexFromPoint returns -1 for a click below the last item, and such a click is
            // ignored. Otherwise the clicked assembly, after the save prompt unless it is
            // cancelled, becomes SelectedItem and the form closes with OK.
            int index = listBoxAssembly.IndexFromPoint(e.X, e.Y);
            if (index == -1) return;

            var dialogResult = SaveAssemblyIfChanged(true);
            if (dialogResult == DialogResult.Cancel)
            {
                // キャンセルの場合はそのまま終了
                return;
            }
            SelectedItem = listBoxAssembly.Items[index];
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// A pending assembly change is signalled by 保存 being enabled. With nothing pending, the
        /// result is No and no prompt appears. Yes goes through the save button's click path.
        /// Cancel is offered only when allowCancel is true, and callers treat a Cancel result as an
        /// abort.
        /// </summary>
        private DialogResult SaveAssemblyIfChanged(bool allowCancel, bool formClosing = false)
        {
            var res = DialogResult.No;
            if (buttonSave.Enabled)
            {
                var btns = MessageBoxButtons.YesNo;
                if (allowCancel)
                {
                    btns = MessageBoxButtons.YesNoCancel;
                }
                res = MessageBox.Show("アセンブリへの変更を保存しますか?", "確認",
                    btns, MessageBoxIcon.Question);
                if (res == DialogResult.Yes)
                {
                    buttonSave.PerformClick();
                    buttonSave.Enabled = false;
                }
                // For form closing, any answer other than Cancel disables 保存 and clicks 閉じる.
                // Disabling first means a repeated call finds nothing pending and does not prompt
                // again.
                if (res != DialogResult.Cancel && formClosing)
                {
                    buttonSave.Enabled = false;
                    buttonClose.PerformClick();
                }
            }
            return res;
        }

        /// <summary>
        /// Returns null when nothing was chosen. An assembly is converted by FromAssembly. A single
        /// product record becomes an attribute holding its group and its SeqNumber as the one main
        /// item.
        /// </summary>
        public Common.Attribute.CatalogItemAttribute GetSelectedCatalogItem()
        {
            if (SelectedItem == null) return null;

            if (SelectedItem is CatalogAssembly)
            {
                return Common.Attribute.CatalogItemAttribute.FromAssembly(SelectedItem as CatalogAssembly);
            }

            var newAttr = new Common.Attribute.CatalogItemAttribute();
            newAttr.Group = SelectedCatalogRecord.Group;
            newAttr.MainItems.Add(SelectedCatalogRecord.SeqNumber);
            return newAttr;
        }

        /// <summary>
        /// The flag tells DeleteRows which kind of assembly item to compare against, false for
        /// products and true for accessories.
        /// </summary>
        private void buttonDelMain_Click(object sender, EventArgs e)
        {
            DeleteRows(gridMain, false);
        }
        private void buttonDelOption_Click(object sender, EventArgs e)
        {
            DeleteRows(gridOption, true);
        }

        /// <summary>
        /// EndEdit commits any cell being edited before rows are collected. The rows are taken from
        /// the selected cells, de-duplicated, and stripped of the new-row placeholder, so any
        /// selected cell marks its whole row for deletion.
        /// </summary>
        private void DeleteRows(DataGridView grid, bool isOption)
        {
            if ((grid.SelectedCells == null) || (grid.SelectedCells.Count == 0)) return;
            grid.EndEdit();

            var rows = grid.SelectedCells.Cast<DataGridViewCell>()
                                .ToList().Select(c=> c.OwningRow).Distinct().ToList();
            rows.RemoveAll(r => r.IsNewRow);

            var seqcol = ProjectDBDef.Catalog.SEQNUMBER.ToString();
            var hasEditingRow = new List<DataGridViewRow>();
            // Rows whose sequence number is used by any assembly of the active group are kept and
            // reported, and only the rest can be deleted. A row with no sequence number is never
            // treated as in use.
            foreach (var v in rows)
            {
                object seq = v.Cells[seqcol].Value;
                if ((seq != DBNull.Value) && (seq != null))
                {
                    if(IsUsedInAssembly(Convert.ToInt64(seq),isOption))
                    {
                        hasEditingRow.Add(v);
                    }
                }
            }

            if(hasEditingRow.Any())
            {
                MessageBox.Show("アセンブリで使用されているデータは削除できません。",
                                "確認", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // 編集中を除外
            hasEditingRow.ForEach(p => { rows.Remove(p); });

            if (!rows.Any()) return;

            hasEditingRow.ForEach(p => { p.Selected = false; });    //ここで選択を外しておく

            // The rows to delete are shown selected in crimson during the confirmation. The
            // finally block restores the selection colour on both answers.
            var tmpColor = grid.DefaultCellStyle.SelectionBackColor;
            grid.DefaultCellStyle.SelectionBackColor = Color.Crimson;
            rows.ForEach(r => { r.Selected = true; });

            try
            {
                if (MessageBox.Show((isOption ? "付属品" : "本体") + "の選択行を削除します。よろしいですか?",
                    "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            }
            finally
            {
                grid.DefaultCellStyle.SelectionBackColor = tmpColor;
            }

            // Indexes are removed from highest to lowest, so earlier indexes stay valid. For
            // example, rows 2 and 5 are removed as 5 then 2. In ascending order, removing 2 would
            // shift row 5 to index 4. On the bound grid, removing a row deletes its DataRow, which
            // UpdateDatabase later writes.
            var indexes = rows.Select(r => new { Idx = r.Index }).Select(r => r.Idx).ToList();   //Rows自体を削除すると、インデックスが変わるので、リストでやり直し
            indexes.Sort();
            indexes.Reverse();
            foreach (var index in indexes)
            {
                grid.Rows.RemoveAt(index);
            }
        }

        /// <summary>
        /// Scans every in-memory assembly of the active group, including unsaved ones. It matches
        /// on both the sequence number and the option flag, so product 7 and accessory 7 are told
        /// apart.
        /// </summary>
        private bool IsUsedInAssembly(long seqNumber,bool isOption)
        {
           
            foreach(var assm in _assemblies)
            {
                foreach(var itm in assm.DisplayItems)
                {
                    if(itm.SeqNumber == seqNumber &&  itm.IsOption == isOption) {
                        return true;
                    }
                }
            }

            return false;
        }
    }

}
