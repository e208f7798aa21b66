/*
 * Multi-selecting project tree that keeps its own list of selected nodes beside the native single
 * SelectedNode and paints them itself, together with a separate set of highlighted nodes. Each
 * selection first passes OnBeforeSelect, which may cancel it and moves the anchor _firstNode, then
 * OnAfterSelect, which adds, removes or replaces entries in _selNodes according to Ctrl or Shift.
 * OnDrawNode reads _selNodes and _coloredNodes on every repaint, so changes to the selection list
 * end with Invalidate.
 */
using EVNETO.Common;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.GUI.Control
{
    /// <summary>
    ///　色付きの多重選択式のプロジェクトデータを設けたプロジェクトツリー
    /// </summary>
    public class CustomTreeViewMultiSelect : CustomProjectTreeView
    {
        /// <summary>
        /// 選択したノードリストオブジェクト変数
        /// </summary>
        protected List<TreeNode> _selNodes;
        /// <summary>
        /// 最後に選択していたノードオブジェクト変数
        /// </summary>
        protected TreeNode _lastNode;
        /// <summary>
        /// 最後に選択した時点の最初の選択だったノードオブジェクト変数
        /// </summary>
        protected TreeNode _firstNode;
        /// <summary>
        /// 重複のない色の状態になったノードリスト集
        /// </summary>
        protected ISet<TreeNode> _coloredNodes;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CustomTreeViewMultiSelect()
        {
            // Highlighted nodes default to red text on a LavenderBlush background; selection
            // colours still take precedence over these.
            _selNodes = new List<TreeNode>();
            _coloredNodes = new HashSet<TreeNode>();
            HighlightNodeBackColor = Color.LavenderBlush;
            HighlightNodeForeColor = Color.Red;
        }

        /// <summary>
        /// 表示
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        }

        /// <summary>
        /// ノードの部分を描写するときに実行
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            // OnDrawNode only runs when DrawMode is an owner-draw mode; nodes that are not visible
            // are left unpainted.
            if (!e.Node.IsVisible)
                return;

            bool selected = _selNodes.Contains(e.Node);

            Color foreColor = e.Node.ForeColor;
            Color backColor = e.Node.BackColor;

            // Colour precedence: the node's own colours, else the control's, then the highlight
            // colours, then the system selection colours; e.g. a highlighted node that is also
            // selected draws in Highlight and HighlightText.
            if (foreColor.IsEmpty)
                foreColor = ForeColor;
            if (backColor.IsEmpty)
                backColor = BackColor;

            if (_coloredNodes.Contains(e.Node))
            {
                foreColor = HighlightNodeForeColor;
                backColor = HighlightNodeBackColor;
            }

            if (selected)
            {
                foreColor = SystemColors.HighlightText;
                backColor = SystemColors.Highlight;
            }

            // 背景描画
            using (SolidBrush bkgrBrush = new SolidBrush(backColor))
                e.Graphics.FillRectangle(bkgrBrush, e.Bounds);

            if ((e.State & TreeNodeStates.Focused) == TreeNodeStates.Focused)
            {
                using (Pen focusPen = new Pen(Color.Black))
                {
                    focusPen.DashStyle = DashStyle.Dot;
                    // DrawRectangle covers width+1 by height+1 pixels, so one is taken off to keep
                    // the dotted frame inside the node bounds.
                    Rectangle focusBounds = new Rectangle(e.Bounds.Location, new Size(e.Bounds.Width - 1, e.Bounds.Height - 1));
                    e.Graphics.DrawRectangle(focusPen, focusBounds);
                }
            }

            // 文字列描画
            using (SolidBrush forBrush = new SolidBrush(foreColor))
            {
                // Widened by 2 on each side then moved 3 right: bounds at x=20, width 50 give
                // x=21, width 54, so the text starts 1 pixel in with room past the right edge.
                Rectangle textRect = Rectangle.Inflate(e.Bounds, 2, 0);
                textRect.Offset(3, 0);
                e.Graphics.DrawString(e.Node.Text, Font, forBrush, textRect);
            }
        }

        /// <summary>
        /// 選択時の色（背景色）を指定する
        /// </summary>
        public Color HighlightNodeBackColor { get; set; }

        /// <summary>
        /// 選択時の色（文字色）を指定する
        /// </summary>
        public Color HighlightNodeForeColor { get; set; }

        /// <summary>
        /// 色つきで選択させるノードリストを追加する
        /// </summary>
        /// <param name="nodes">ノードリスト</param>
        public void AddHighlightNodes(System.Collections.Generic.IEnumerable<TreeNode> nodes)
        {
            // A HashSet, so adding a node twice has no effect; none of the highlight methods
            // repaint, so the caller must invalidate to see the change.
            _coloredNodes.UnionWith(nodes);
        }

        /// <summary>
        /// 色つきで選択させているノードを解除する
        /// </summary>
        /// <param name="nodes">ノードリスト</param>
        public void RemoveHighlightNodes(System.Collections.Generic.IEnumerable<TreeNode> nodes)
        {
            foreach (TreeNode node in nodes)
            {
                // Nodes that are not highlighted are ignored.
                _coloredNodes.Remove(node);
            }
        }

        /// <summary>
        /// 色つきで選択させていたすべてのノードを解除する
        /// </summary>
        public void ClearHighlightNodes()
        {
            _coloredNodes.Clear();
        }

        /// <summary>
        /// 通常で選択されたノードのリストを設定する
        /// </summary>
        public List<TreeNode> SelectedNodes
        {
            get
            {
                return _selNodes;
            }
            set
            {
                // The old list is emptied before being replaced by a different one, so a list handed in earlier by a
                // caller is cleared too; null leaves an empty list.
                if (!ReferenceEquals(value, _selNodes))
                    _selNodes.Clear();
                if (value != null)
                    _selNodes = value;
                // Repaint so OnDrawNode shows the new list.
                Invalidate();
            }
        }

        /// <summary>
        /// ノードを選択する直前に実行する
        /// </summary>
        /// <param name="e"></param>
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            base.OnBeforeSelect(e);
            // ノードの選択を解除できるのはCtrl押しのときだけ
            IJEApp.SystemManager.Instance.LOGGER.DebugFormat("Befor ノード={0}", e.Node.Name);

            // Exact comparison: with Ctrl and Shift held together both are false and the click is
            // handled as a plain selection.
            bool isCtrlPress = (ModifierKeys == Keys.Control);
            bool isShiftPress = (ModifierKeys == Keys.Shift);
            // ctrlが押されていて、すでにリストにノードがあったら、いったん
            // 選択を中止して、選択ノードからそのノードを削除して、再描写す。
            if (isCtrlPress && _selNodes.Contains(e.Node))
            {
                // Cancelling stops the native selection, so OnAfterSelect does not run for this
                // click; the node is only removed from the list.
                e.Cancel = true;
                _selNodes.Remove(e.Node);
                Invalidate();
                return;
            }

            // ShiftかCtrlが押されている時で親ノードが違うかのチェック。
            if (_selNodes.Count > 0 && (isCtrlPress | isShiftPress) &&
                _selNodes[0].Parent != null && !((_selNodes[0].Parent).Equals(e.Node.Parent)))
            {
                // Ctrl or Shift selection across parents is refused: the node's parent is compared
                // with that of the first listed node, and the check is skipped when that first
                // node is a root.
                e.Cancel = true;
                return;
            }

            // 普通にノードを選択した場合は、どちらの処理にもかからない
            _lastNode = e.Node;
            // During Shift clicks an existing anchor stays put; any other click makes the clicked
            // node the new anchor, and _lastNode follows every click that gets this far.
            if (!isShiftPress || _firstNode == null)
                _firstNode = e.Node;

        }

        /// <summary>
        /// ノードが選択された後に実行する
        /// </summary>
        /// <param name="e"></param>
        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            IJEApp.SystemManager.Instance.LOGGER.DebugFormat("After ノード={0}", e.Node.Name);
            try
            {
                bool isCtrlPress = (ModifierKeys == Keys.Control);
                bool isShiftPress = (ModifierKeys == Keys.Shift);
                // Ctrlで選択した場合
                if (isCtrlPress)
                {
                    // まだリストにない場合
                    if (!_selNodes.Contains(e.Node))
                    {
                        _selNodes.Add(e.Node);
                    }
                    else
                    {
                        _selNodes.Remove(e.Node);
                    }
                }

                // Shiftで選択された場合
                else if (isShiftPress)
                {
                    // _firstNodeから_lastNodeの範囲を選択ノードに追加する。
                    // 追加した領域のNodeは、_firstNodeと_selNodesの_lastNodeを更新。
                    // _firstNodeの場所（状態）によって結果が異なる。
                    // _firstNodeが、_selNodesの_lastNodeの上の状態（親側）の状態では
                    // 親から子へ選択
                    // そうでない場合は、子から親へ選択の２状態で動作する
                    Queue<TreeNode> newNodesQueue = new Queue<TreeNode>();
                    TreeNode firstNode = _firstNode;
                    TreeNode lastNode = e.Node;
                    // まずはFirstNodeが親側にあるかをチェック
                    bool isParentFirst = isParent(_firstNode, e.Node);
                    // 無理な場合は、逆に繰り返す。
                    if (!isParentFirst)
                    {
                        // When the anchor is not above the clicked node the reverse is tried; if
                        // the clicked node is the ancestor the two are swapped so firstNode is the
                        // upper one.
                        isParentFirst = isParent(lastNode, firstNode);
                        // 逆転したら、first、lastノードを入れ替えて親側Firstにする。
                        if (isParentFirst)
                        {
                            TreeNode tmpNode = firstNode;
                            firstNode = lastNode;
                            lastNode = tmpNode;
                        }
                    }


                    // firstNodeの方が親にあるときは、親から子に内容を追加
                    if (isParentFirst)
                    {
                        // レベルが違う場合には、子から同じレベルに至るまで、_selNodesに登録してるかチェックし、
                        // 登録していないものに関してはqueueに入れていく。
                        for (TreeNode nd = lastNode; nd != firstNode.Parent; nd = nd.Parent)
                        {
                            // Walks up from lastNode to firstNode inclusive: e.g. anchor folder F
                            // and clicked page P under it enqueue P then F, skipping any already
                            // selected; only this ancestor chain is added, not siblings.
                            if (!_selNodes.Contains(nd))
                                newNodesQueue.Enqueue(nd);
                        }
                    }
                    // 親にない場合は、下から上に領域を追加する
                    else
                    {
                        // レベルが同じ場合
                        if ((firstNode.Parent == null && lastNode.Parent == null) ||
                            (firstNode.Parent != null && firstNode.Parent.Nodes.Contains(lastNode)))
                        {
                            // Same parent or both roots: the range is filled by index; e.g. anchor
                            // at index 4 and click at index 1 are swapped and indexes 1 to 4 are
                            // added in order.
                            int first = firstNode.Index;
                            int last = lastNode.Index;
                            // 上下の入れ替え
                            if (last < first)
                            {
                                TreeNode tmpNode = firstNode;
                                firstNode = lastNode;
                                lastNode = tmpNode;
                                first = firstNode.Index;
                                last = lastNode.Index;
                            }

                            // 順に足していき、登録にない場合にはqueueに入れていく
                            TreeNode currentNode = firstNode;
                            for (int i = first; i <= last; i++)
                            {
                                if (!_selNodes.Contains(currentNode))
                                    newNodesQueue.Enqueue(currentNode);
                                currentNode = currentNode.NextNode;
                            }
                        }
                        // レベルが違う場合は、２つのノードを追加する
                        else
                        {
                            // Nodes on unrelated branches add only the two end nodes, nothing in
                            // between.
                            if (!_selNodes.Contains(firstNode))
                                newNodesQueue.Enqueue(firstNode);
                            if (!_selNodes.Contains(lastNode))
                                newNodesQueue.Enqueue(lastNode);
                        }
                    }

                    // queueに追加がないかをチェック
                    _selNodes.AddRange(newNodesQueue);
                    // The clicked node becomes the anchor, so the next Shift click ranges from
                    // here.
                    _firstNode = e.Node;
                }

                // 普通の選択の場合
                else
                {
                    // すでに選択されているノードがあればクリアしておく。
                    if (_selNodes != null && _selNodes.Count > 0)
                    {
                        // A plain click replaces the whole list with the clicked node.
                        _selNodes.Clear();
                    }
                    // 新しいノードを追加
                    _selNodes.Add(e.Node);
                    IJEApp.SystemManager.Instance.LOGGER.DebugFormat("シングル選択 ノード={0} : {1}個", e.Node.Name, _selNodes.Count);
                }
            }
            finally
            {
                // In finally so the control repaints even if updating the list throws.
                Invalidate();
            }
        }

        /// <summary>
        /// あるノードが親かを調べる
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="childNode"></param>
        /// <returns>true=親である、false=親ではない</returns>
        protected bool isParent(TreeNode parentNode, TreeNode childNode)
        {
            // レベルが同じ場合
            if (parentNode == childNode)
            {
                // A node counts as its own parent, so a Shift click on the anchor itself takes the
                // ancestor path and adds just that node.
                return true;
            }

            // 親にない場合
            TreeNode currentNode = childNode;
            bool findNode = false;
            // Climbs one parent per pass until parentNode is met or a root's null parent ends the
            // walk; e.g. P is found for a page under folder F under P after two steps.
            while (!findNode && currentNode != null)
            {
                // 親をたどる
                currentNode = currentNode.Parent;
                // 親のノードが見つかったら
                findNode = (currentNode == parentNode);
            }

            return findNode;
        }
    }
}
