/*
 * Builds one hidden tree view for each grouping and symbol pair: three for Page, three for
 * Location and one for Cabinet (Device only), seven in all. The radio buttons and the combo box
 * choose which one is visible. DBTreeManager supplies the nodes and handles every menu action; the
 * internal constructor is the only path that creates the trees. ResetTree saves each tree's
 * expanded paths, clears and rebuilds the trees through CreateTree, then re-expands the saved
 * paths. Context-menu handlers locate the node under the menu's position in the visible tree and
 * pass it to DBTreeManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.GUI.Control;

namespace EVNETO.DBManager;

public partial class UserCtrlDBManager : UserControl
{
    //ページ・CP別の対象階層レベル
    private const int ProjectLevel = (int)GroupingType.Page;
    /// <summary>
    /// ProjectLevel and ParentLevel take the enum positions 0 (Page) and 1 (Location).
    /// </summary>
    private const int ParentLevel = (int)GroupingType.Location;
    /// <summary>
    /// Set by MouseDown when the press is the second click of a double-click, and cleared by the
    /// next BeforeExpand or BeforeCollapse that CancelExpand handles.
    /// </summary>
    private bool _doubleClicked;

    /// <summary>
    /// Stays null when the parameterless constructor is used, which is why every forwarding call
    /// uses ?.
    /// </summary>
    internal DBTreeManager DBTreeManager { get; private set; }

    public ContextMenuStrip ContextMenuCabinetProject => cMenuCabinetProject;
    public ContextMenuStrip ContextMenuCabinet => cMenuCabinet;
    public ContextMenuStrip ContextMenuBoard => cMenuBoard;
    public ContextMenuStrip ContextMenuBoardDevice => cMenuBoardDevice;
    public ContextMenuStrip ContextMenuBoardCircuit => cMenuCircuitSym;

    /// <summary>
    /// treeView保管クラス
    /// </summary>
    private class TreeViewContainer
    {
        public DisplaySymbolType SymbolType { get; private set; }
        public GroupingType Group { get; private set; }
        public TreeView Tree { get; private set; }

        public TreeViewContainer(TreeView tv, GroupingType group, DisplaySymbolType symbol)
        {
            Tree = tv;
            Group = group;
            SymbolType = symbol;
        }
    }
    /// <summary>
    /// Filled once by CreateTreeViews and searched by (Group, SymbolType); CurrentTreeView takes
    /// the first entry whose tree is visible.
    /// </summary>
    private List<TreeViewContainer> _treeViews = new List<TreeViewContainer>();

    /// <summary>
    /// 分類区分
    /// </summary>
    public enum GroupingType
    {
        /// <summary>
        /// Declaration order sets the loop order in CreateTreeViews, CreateTree and ResetTree, and
        /// also the values of the level constants.
        /// </summary>
        Page,
        Location,
        Cabinet
    }

    /// <summary>
    /// DB管理の表示内容
    /// </summary>
    public enum DisplaySymbolType
    {
        /// <summary>
        /// The first ComboItem entry; SelectedSymbol falls back to it while the combo box has no
        /// value.
        /// </summary>
        Circuit,
        Device,
        TerminalBlock
    }
    //コンボフォームの内容
    private static readonly Dictionary<DisplaySymbolType, string> ComboItem = new()
    {
        { DisplaySymbolType.Circuit, "回路シンボル" },
        { DisplaySymbolType.Device, "機器シンボル" },
        { DisplaySymbolType.TerminalBlock, "端子台" }
    };

    public UserCtrlDBManager()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Trees exist only when this constructor runs; with the parameterless one, _treeViews stays
    /// empty and GetTreeView returns null everywhere.
    /// </summary>
    internal UserCtrlDBManager(DBTreeManager dbTreeManager)
    {
        InitializeComponent();
        DBTreeManager = dbTreeManager;
        CreateTreeViews();
    }

    /// <summary>
    /// TreeView生成分岐
    /// </summary>
    private void CreateTreeViews()
    {
        try
        {
            SuspendLayout();

            foreach (GroupingType group in Enum.GetValues(typeof(GroupingType)))
            {
                foreach (DisplaySymbolType symbolType in Enum.GetValues(typeof(DisplaySymbolType)))
                {
                    // The Cabinet grouping keeps only Device, so the loop creates 3 + 3 + 1 = 7
                    // trees.
                    if (group == GroupingType.Cabinet && symbolType != DisplaySymbolType.Device)
                    {
                        //筐体の場合、機器シンボルのみ
                        continue;
                    }

                    var tv = new CustomTreeViewMultiSelect();
                    if (group == GroupingType.Location)
                    {
                        //ロケーションビューの場合階層記号を .にすると
                        //NodeKeyとの混在にてオートシャッフルとPerformLayoutの堂々巡りが避けられないので
                        //_に変更
                        //見た目の違いはほぼない
                        tv.PathSeparator = "_";
                    }
                    // The designer's treeView serves only as a template for position, size and
                    // anchoring; it is hidden and disabled below.
                    tv.Location = treeView.Location;
                    tv.Size = treeView.Size;
                    tv.Anchor = treeView.Anchor;
                    Controls.Add(tv);
                    // Each tree starts hidden until SetCurrentTreeView shows it.
                    tv.Visible = false;
                    tv.ImageList = null;
                    // For example "treeLocationDevice", built from the enum names.
                    tv.Name = "tree" + group + symbolType;
                    tv.BeforeCollapse += CancelExpand;
                    tv.BeforeExpand += CancelExpand;
                    tv.DoubleClick += treeView_DoubleClick;
                    tv.MouseDown += treeView_MouseDown;
                    tv.MouseUp += treeView_MouseUp;

                    // Giving the highlight the tree's own background means a highlighted node gets
                    // no separate background colour.
                    tv.HighlightNodeBackColor = tv.BackColor;
                    tv.HideSelection = false;
                    tv.DrawMode = TreeViewDrawMode.OwnerDrawText;
                    tv.Enabled = true;

                    _treeViews.Add(new TreeViewContainer(tv, group, symbolType));
                }
            }

            treeView.Enabled = false;
            treeView.Visible = false;
        }
        finally
        {
            ResumeLayout();
        }
    }

    private void UserCtrlDBManager_Load(object sender, System.EventArgs e)
    {
        // Setting radioPage raises SwitchTreeView before the combo box is bound, so SelectedSymbol
        // falls back to Circuit and the Page/Circuit tree is shown. Binding the DataSource then
        // raises SelectedValueChanged, which runs SwitchTreeView again.
        radioPage.Checked = true;
        radioLocation.Checked = false;
        radioCabinet.Checked = false;
        comboBoxType.DisplayMember = "Value";
        comboBoxType.ValueMember = "Key";
        // A BindingSource over the dictionary lists KeyValuePair items, so the text is shown and
        // SelectedValue is the DisplaySymbolType key.
        comboBoxType.DataSource = new BindingSource(ComboItem, null);

        // LT用制限処理追加
        if (AppConstants.AppEdition == AppConstants.eEdition.LT)
        {
            this.radioPage.Checked = false;
            this.radioLocation.Checked = false;
            // Checking radioCabinet runs SwitchTreeView, which sets the combo box to Device and
            // disables it.
            this.radioCabinet.Checked = true;
            // LT版ではページ・ロケーションは使わないので非活性
            this.radioPage.Enabled = false;
            this.radioLocation.Enabled = false;
        }
        CreateTree();
    }

    /// <summary>
    /// 現在選択中の分類
    /// </summary>
    public GroupingType SelectedOwner
    {
        get
        {
            // Page is the result whenever neither Location nor Cabinet is checked, including when
            // no radio button is checked.
            var ret = GroupingType.Page;

            if (this.radioLocation.Checked)
            {
                ret = GroupingType.Location;
            }
            else if (this.radioCabinet.Checked)
            {
                ret = GroupingType.Cabinet;
            }

            return ret;
        }
    }

    /// <summary>
    /// 現在選択中のDB選別
    /// </summary>
    public DisplaySymbolType SelectedSymbol
    {
        get
        {
            if (comboBoxType.SelectedValue == null)
            {
                return ComboItem.First().Key;
            }
            return (DisplaySymbolType)comboBoxType.SelectedValue;
        }
    }

    /// <summary>
    /// ツリーを生成する
    /// </summary>
    /// <param name="targetGroup"></param>
    private void CreateTree(GroupingType? targetGroup = null)
    {
        SystemManager.Instance.LOGGER.Info("CreateTree Start");
        //ページ単位・ロケーション別等設定により表示内容が違う
        foreach (GroupingType group in Enum.GetValues(typeof(GroupingType)))
        {
            // A null targetGroup rebuilds every grouping.
            if (targetGroup == null || targetGroup == group)
            {
                foreach (DisplaySymbolType symbolType in Enum.GetValues(typeof(DisplaySymbolType)))
                {
                    var tv = GetTreeView(group, symbolType);
                    // GetTreeView returns null for the Cabinet pairs that were never created, so
                    // those pairs are skipped.
                    if (tv != null)
                    {
                        SystemManager.Instance.LOGGER.Info(string.Format("Create DBManager Tree {0} : {1}", group, symbolType));
                        tv.BeginUpdate();
                        var nodes = DBTreeManager.CreateProjectTreeNodes(group, symbolType);
                        // Nodes are appended and never cleared here, so callers must clear a tree
                        // first, as ResetTree does, or its nodes are duplicated.
                        tv.Nodes.AddRange(nodes.ToArray());
                        tv.EndUpdate();
                    }
                }
            }
        }
        SystemManager.Instance.LOGGER.Info("CreateTree End");
    }

    /// <summary>
    /// ツリーのリセット
    /// </summary>
    public void ResetTree(GroupingType? targetGroup = null)
    {
        // Captured before the rebuild so the same grouping and symbol tree is shown again
        // afterwards.
        var target = GetTreeView(SelectedOwner, SelectedSymbol);

        //現在開いている状態を保存
        var nodePaths = new Dictionary<TreeView, List<string>>();
        foreach (GroupingType group in Enum.GetValues(typeof(GroupingType)))
        {
            if (targetGroup == null || targetGroup == group)
            {
                foreach (DisplaySymbolType symbolType in Enum.GetValues(typeof(DisplaySymbolType)))
                {
                    var tv = GetTreeView(group, symbolType);
                    if (tv != null)
                    {
                        var targetNodes = ControlUtility.GetAllNodes(tv.Nodes);
                        // Expanded nodes are recorded by FullPath, so any two nodes with the same
                        // path count as one entry and both are re-expanded on restore. In Location
                        // trees the path uses "_", for example "A_B".
                        nodePaths[tv] = targetNodes.Where(n => n.IsExpanded).Select(n => n.FullPath).Distinct().ToList();
                        tv?.Nodes.Clear();
                    }
                }
            }
        }

        CreateTree(targetGroup);
        // Does nothing if target is null.
        SetCurrentTreeView(target);

        //開いている状態を復元
        foreach (var nodePath in nodePaths)
        {
            var tree = nodePath.Key;
            var list = nodePath.Value;
            // Trees that had no expanded nodes need no restore pass.
            if (!list.Any()) continue;
            tree.BeginUpdate();
            var nodes = ControlUtility.GetAllNodes(tree.Nodes);
            foreach (var node in nodes.Where(n => list.Contains(n.FullPath)))
            {
                if (!node.IsExpanded)
                {
                    node.Expand();
                    tree.Invalidate();
                }
            }
            tree.EndUpdate();
            tree.Invalidate();
        }
    }

    private void treeView_DoubleClick(object sender, System.EventArgs e)
    {
        DBTreeManager?.OnDoubleClick(sender, e);
    }

    /// <summary>
    /// MouseDown() -> Click() -> MouseUp() and
    /// TV.Click() -> TV.DoubleClick()
    /// </summary>
    private void treeView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
    {
        // Clicks is 2 only on the second press of a double-click, so a single press resets the
        // flag.
        _doubleClicked = (e.Clicks == 2);
    }

    private void CancelExpand(object sender, TreeViewCancelEventArgs e)
    {
        // A double-click on a node also toggles its expansion. For nodes with a Tag this cancels
        // that first toggle. The flag is cleared either way, so only one toggle per double-click
        // is affected.
        if (_doubleClicked)
        {
            if (e.Node != null && e.Node.Tag != null) //回路、機器シンボルのみ
            {
                e.Cancel = true;
            }
            _doubleClicked = false;
        }
    }

    /// <summary>
    /// Null when no created tree is visible, for example before Load or when no trees were created.
    /// </summary>
    private TreeView CurrentTreeView => _treeViews.FirstOrDefault(x => x.Tree.Visible)?.Tree;

    /// <summary>
    /// Hides and disables the previous tree before showing the new one, so at most one created tree
    /// is visible. Passing the current tree hides it and shows it again.
    /// </summary>
    private void SetCurrentTreeView(TreeView tv)
    {
        if (tv == null) return;
        if (CurrentTreeView != null)
        {
            CurrentTreeView.Enabled = false;
            CurrentTreeView.Visible = false;
        }
        tv.Enabled = true;
        tv.Visible = true;
        tv.Focus();
    }

    /// <summary>
    /// Returns null for any pair that was never created, such as Cabinet with Circuit.
    /// </summary>
    public TreeView GetTreeView(GroupingType owner, DisplaySymbolType symbol)
    {
        var ret = _treeViews.FirstOrDefault(x => x.Group == owner && x.SymbolType == symbol);
        if (ret != null)
        {
            return ret.Tree;
        }

        return null;
    }

    /// <summary>
    /// The selection is lazy, so it reflects _treeViews when it is enumerated.
    /// </summary>
    public IEnumerable<TreeView> GetTreeViews()
    {
        return _treeViews.Select(x => x.Tree);
    }

    /// <summary>
    /// ツリーからプロジェクトを削除
    /// </summary>
    /// <param name="projName">Project Name</param>
    public void RemoveProject(string projName)
    {
        foreach (var item in _treeViews)
        {
            // 作り直すより名前で消した方が速い
            List<TreeNode> nodes = new();
            // Only top-level nodes are compared, by exact Text, and every match is removed.
            // Matches are collected first because removing inside the foreach would change the
            // collection being enumerated.
            foreach (TreeNode node in item.Tree.Nodes)
            {
                if (node.Text == projName)
                {
                    nodes.Add(node);
                }
            }
            foreach (var node in nodes)
            {
                item.Tree.Nodes.Remove(node);
            }
        }
    }

    /// <summary>
    /// Handles both the radio buttons and the combo box. CheckedChanged fires for the button being
    /// cleared as well as the one being set, so the cleared one returns early.
    /// </summary>
    private void SwitchTreeView(object sender, EventArgs e)
    {
        if (sender is RadioButton b)
        {
            if (b.Checked == false) return;
            if (b == radioCabinet)
            {
                //筐体の場合、機器シンボルのみ表示するという仕様変更にて
                comboBoxType.SelectedValue = DisplaySymbolType.Device;
                comboBoxType.Enabled = false;
            }
            else
            {
                comboBoxType.Enabled = true;
            }
        }
        var tv = GetTreeView(this.SelectedOwner, this.SelectedSymbol);
        if (tv != null)
        {
            SetCurrentTreeView(tv);
        }
    }

    private void treeView_MouseUp(object sender, MouseEventArgs e)
    {
    }

    /// <summary>
    /// A clicked menu item is resolved through its owning ContextMenuStrip.
    /// </summary>
    private TreeNode GetNodeOfContextMenu(ToolStripItem item)
    {
        if (CurrentTreeView == null || item == null) return null;
        return GetNodeOfContextMenu(item.Owner);
    }

    private TreeNode GetNodeOfContextMenu(ToolStrip item)
    {
        if (CurrentTreeView == null || item == null) return null;
        // The menu's Location is its on-screen top-left corner. After conversion to tree
        // coordinates, GetNodeAt returns the node under that point, or null if there is none.
        return CurrentTreeView.GetNodeAt(CurrentTreeView.PointToClient(item.Location));
    }

    /// <summary>
    /// Each click handler follows the same pattern: find the node, ignore the click when there is
    /// none, and forward the node to the matching DBTreeManager method.
    /// </summary>
    private void cMenuAddCabiToProj_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.AddCabiToProj(node);
    }

    private void cMenuAddBoardToProj_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.AddBoardToProj(node);
    }

    private void cMenuAddBoardToCabi_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.AddBoardToCabi(node);
    }

    private void cMenuEditCabiAttr_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.EditCabiAttr(node);
    }

    private void cMenuEraseCabinet_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.EraseCabinet(node);
    }

    private void cMenuEditBoard_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.EditBoard(node);
    }

    private void cMenuInsertDeviceToBoard_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.InsertDeviceToBoard(node);
    }

    private void cMenuEditBoardAttr_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.EditBoardAttr(node);
    }

    private void cMenuEraseBoard_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.EraseBoard(node);
    }

    private void cMenuEraseDevice_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.EraseDevice(node);
    }

    private void cMenuInsertDevice_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.InsertDevice(node);
    }

    private void cMenuEditDeviceAttr_Click(object sender, System.EventArgs e)
    {
        var node = GetNodeOfContextMenu(sender as ToolStripItem);
        if (node == null) return;
        DBTreeManager?.EditDeviceAttr(node);
    }

    private void cMenu_Opening(object sender, CancelEventArgs e)
    {
        // Unlike the click handlers, this one forwards even a null node, together with the cancel
        // arguments, so DBTreeManager handles the opening in every case.
        var node = GetNodeOfContextMenu(sender as ToolStrip);
        DBTreeManager?.cMenu_Opening(sender, e, node);
    }
}
