/*
 * Tree of projects, folders and pages on a tri-state check-box tree, each TreeNode holding its
 * NodeId in Tag. Root projects are added with a placeholder child so they can be expanded, and on
 * first expansion OnBeforeExpand opens that project's work database and builds its folders and
 * pages through AddNodeId. expandProject records projects already built; Reload and RemoveNodeId
 * take entries out so they are rebuilt next time.
 */
using EVNETO.Common;
using EVNETO.ProjectObject;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TriStateTreeViewSharp;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.GUI.Control
{
    /// <summary>
    /// プロジェクト用ツリー
    /// </summary>
    public class CustomProjectTreeView : TriStateTreeView
    {
        protected List<NodeId> expandProject = new List<NodeId>();

        /// <summary>
        /// CustomProjectTreeView
        /// </summary>
        public CustomProjectTreeView()
        {
        }

        /// <summary>
        /// 再描画
        /// </summary>
        public void Reload()
        {
            // Only forgets which projects were built; existing nodes stay, and each project is
            // refilled from its work database the next time it is expanded.
            expandProject.Clear();
        }

        /// <summary>
        /// 画面描画
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            if (!DesignMode)
            {
                // フォント
                Font = new Font("ＭＳ Ｐゴシック", 11, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));

                // ノードタイプ毎アイコン登録
                ImageList = new ImageList();
                // Added in the order project, folder, page; AddNodeId uses the node type's numeric
                // value as the index into this list, so these must stay in step with that type's
                // values.
                ImageList.Images.Add(Properties.Resources.NewProject16);
                ImageList.Images.Add(Properties.Resources.NewFolder16);
                ImageList.Images.Add(Properties.Resources.NewPage16);
            }
        }

        /// <summary>
        /// ノードの追加
        /// </summary>
        /// <param name="parent">親ノード(nullの場合はルート直下)</param>
        /// <param name="nodeId">追加対象</param>
        /// <returns>追加したノード</returns>
        public TreeNode AddNodeId(TreeNode parent, NodeId nodeId)
        {
            int iconIndex = (int)nodeId.Type;
            TreeNode treeNode = new TreeNode(nodeId.Name, iconIndex, iconIndex);

            treeNode.Name = nodeId.Name;
            treeNode.Tag = nodeId;

            // Only root nodes get the placeholder child, which makes the expand button appear
            // before any content is loaded; OnBeforeExpand clears it before filling the project.
            if (parent != null)
            {
                // 親ノードを指定
                parent.Nodes.Add(treeNode);
            }
            else
            {
                // ダミー下位ノードを挿入
                treeNode.Nodes.Add("Dammy");

                // ツリーのルートに追加
                Nodes.Add(treeNode);
            }

            // 画面がCheckBox有りならノードの状態をリフレッシュ
            if (CheckBoxes)
            {
                // Refresh() dispatches virtually, so an override in a derived class would run;
                // base.Refresh() calls the TriStateTreeView implementation directly.
                Refresh();
            }
            else
            {
                base.Refresh();
            }

            return treeNode;
        }

        /// <summary>
        /// ノードの削除
        /// </summary>
        /// <param name="nodeId">削除対象</param>
        public void RemoveNodeId(NodeId nodeId)
        {
            if (nodeId.Type == NodeId.NodeObjectType.Project)
            {
                expandProject.Remove(nodeId);
            }
        }

        /// <summary>
        /// タグ追加対象のノードを見つける（親側）
        /// </summary>
        /// <param name="treeNode">ノード</param>
        /// <returns>ノードID</returns>
        public TreeNode GetCreateTargetNodeId(TreeNode treeNode)
        {
            if (treeNode == null)
            {
                return null;
            }

            TreeNode selectTreeNode = treeNode;
            NodeId selectNodeId = selectTreeNode.Tag as NodeId;

            if (selectNodeId == null)
            {
                return null;
            }

            // ページの場合は親に登録する
            if (selectNodeId.Type == NodeId.NodeObjectType.Page)
            {
                // A page holds no children, so its parent is returned instead; e.g. a page under
                // folder F yields F's node, and a page with no parent yields null.
                selectTreeNode = selectTreeNode.Parent;
            }

            return selectTreeNode;
        }

        /// <summary>
        /// 選択項目をつかむ
        /// </summary>
        /// <returns>選択中のノード</returns>
        public NodeId SelectedNodeId()
        {
            if (SelectedNode != null)
            {
                return SelectedNode.Tag as NodeId;
            }

            return null;
        }

        /// <summary>
        /// 指定した選択項目が親ノードの子かどうかを調べる
        /// </summary>
        /// <param name="parentNode">比較する対象の親のノード</param>
        /// <param name="childNode">指定する選択項目</param>
        /// <returns>true:childNodeの親は、parentNode／false:childNodeの親は、parentNode以外</returns>
        public bool IsChildNode(TreeNode parentNode, TreeNode childNode)
        {
            // 同一ノード判定
            if (childNode.Parent == parentNode)
            {
                // Walks every ancestor, not only the direct parent: a page under folder F under
                // project P counts as a child of P. A null parentNode gives true for any node,
                // since the walk ends at a root; childNode must not be null.
                return true;
            }

            // 親ノードがnullでない場合は、親ノードで再帰で見に切る
            return (childNode.Parent != null)
                ? IsChildNode(parentNode, childNode.Parent)
                : false;
        }

        /// <summary>
        /// 指定した項目の再帰による子ノードの取得（指定による絞り込み有り）
        /// </summary>
        /// <param name="tvNode">親ノード</param>
        /// <param name="aryId">子Id</param>
        /// <param name="isSelect">絞り込みメソッド</param>
        public void RecursiveTreeNodeChild(TreeNode tvNode, ref List<NodeId> aryId, Func<TreeNode, bool> isSelect = null)
        {
            // デフォルトで取得対象として設定
            bool isAddArray = true;

            // 絞り込み中の場合は絞り込み対象か調べる
            if (isSelect != null)
            {
                // The filter decides only whether this node's NodeId is collected; children are
                // visited either way, so pages of a rejected folder can still be added.
                isAddArray = isSelect(tvNode);
            }

            if (isAddArray)
            {
                NodeId id = tvNode.Tag as NodeId;
                if (id != null)
                {
                    aryId.Add(id);
                }
            }

            foreach (TreeNode childNode in tvNode.Nodes)
            {
                // 再帰
                RecursiveTreeNodeChild(childNode, ref aryId, isSelect);
            }
        }

        /// <inheritdoc/>
        protected override void OnBeforeExpand(TreeViewCancelEventArgs e)
        {
            base.OnBeforeExpand(e);

            ProjectTreeManager ptm = IJEApp.SystemManager.Instance.ProjectTreeManager;

            NodeId expandNodeId = e.Node.Tag as NodeId;

            // Only a project not yet built is filled; folders, pages and projects already in
            // expandProject expand with the nodes they have.
            if ((expandNodeId != null) &&
                (expandNodeId.Type == NodeId.NodeObjectType.Project) &&
                (!expandProject.Contains(expandNodeId)))
            {
                e.Node.Nodes.Clear();

                // カレントプロジェクトに展開ノードのワークDBに切り替える
                string dbPath = ptm.GetWorkDBPath(expandNodeId);
                // If the database does not open, the placeholder is already gone and the project
                // is not recorded, so the next expansion tries again. Setting SelectedNode inside
                // raises the selection events, which in CustomTreeViewMultiSelect update its
                // selection list.
                if (ptm.OpenWorkDb(dbPath))
                {
                    // 一時的に選択ノードをして中身構成
                    SelectedNode = e.Node;

                    // Maps each NodeId already placed to its TreeNode so later entries can find
                    // their parent; the project node is the first parent.
                    Dictionary<NodeId, TreeNode> parentNodes = new Dictionary<NodeId, TreeNode>();
                    parentNodes[expandNodeId] = e.Node;

                    List<NodeId> list = ptm.GetProjectTreeList();

                    int cnt = list.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        NodeId id = list[i];
                        if (id.Type == NodeId.NodeObjectType.Project)
                        {
                            continue;
                        }

                        TreeNode parent;
                        if (parentNodes.ContainsKey(id.Parent))
                        {
                            parent = parentNodes[id.Parent];
                        }
                        else
                        {
                            // An entry whose parent has not been placed yet is dropped, so the
                            // list must give every parent before its children.
                            continue;
                        }

                        var node = AddNodeId(parent, id);

                        // フォルダ、ページの追加
                        parentNodes[id] = node;
                    }

                    // 一度でも閉じる操作をした場合に再構成するのを防ぐ
                    expandProject.Add(expandNodeId);
                }
            }
        }
    }
}
