/*
 * A dialog for choosing one project and the pages within it for batch processing. On load the
 * combo box is filled with every project id from the project tree manager, and the project named
 * in PrevSelectedNodeIds is selected, or the first one if that name is absent. Each selection
 * change rebuilds the checkbox tree from that project's root and re-checks pages remembered from
 * the previous run. PrevSelectedNodeIds must be set before the form loads for either restore to
 * happen. After the dialog closes, callers read ProjectName and SelectedNodeIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.ProjectObject;

namespace EVNETO.GUI
{
    /// <summary>
    /// 一括処理の対象（プロジェクトとページ）の選択
    /// </summary>
    public partial class FormBatch : FormBase
    {
        /// <summary>
        /// 前回選択したプロジェクト名とノード
        /// </summary>
        public Tuple<string, List<NodeId>> PrevSelectedNodeIds { private get; set; }

        /// <summary>
        /// 選択したプロジェクト名
        /// </summary>
        public string ProjectName
        {
            get
            {
                var id = SelectedProjectId;
                // Yields an empty string, never null, when no project is selected.
                return (id != null) ? id.Name : string.Empty;
            }
        }

        /// <summary>
        /// 選択中のプロジェクト
        /// </summary>
        private NodeId SelectedProjectId
        {
            get
            {
                if (cmbProject.SelectedItem == null)
                {
                    return null;
                }
                // Every item is a KeyValuePair of name and NodeId added in FormBatch_Load, so this
                // cast holds for each item.
                return ((KeyValuePair<string, NodeId>)cmbProject.SelectedItem).Value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormBatch()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 選択したページ
        /// </summary>
        public IEnumerable<NodeId> SelectedNodeIds()
        {
            // Walks every root node and lets the tree control gather checked nodes into one list.
            var checkedNodes = new List<NodeId>();
            foreach (TreeNode node in treeProject.Nodes)
            {
                treeProject.RecursiveTreeNodeChild(node, ref checkedNodes, n => n.Checked);
            }
            // Only Page ids are returned, so checked project or other non-page nodes are dropped.
            return checkedNodes.Where(id => id.Type == NodeId.NodeObjectType.Page);
        }

        private void FormBatch_Load(object sender, EventArgs e)
        {
            // The combo box shows each item's Key, which is the project name.
            cmbProject.DisplayMember = "Key";
            foreach (NodeId id in SystemManager.Instance.ProjectTreeManager.GetProjectIdList())
            {
                cmbProject.Items.Add(new KeyValuePair<string, NodeId>(id.Name, id));
            }

            // 前回のプロジェクトを選択、なければ先頭
            int index = 0;
            if (PrevSelectedNodeIds != null)
            {
                for (int i = 0; i < cmbProject.Items.Count; i++)
                {
                    // Matching is by name only, and the first project with that name wins.
                    if (((KeyValuePair<string, NodeId>)cmbProject.Items[i]).Key == PrevSelectedNodeIds.Item1)
                    {
                        index = i;
                        break;
                    }
                }
            }
            if (cmbProject.Items.Count > 0)
            {
                // The guard avoids an out-of-range index on an empty list. Changing the index from
                // its initial -1 raises SelectedIndexChanged, which builds the tree.
                cmbProject.SelectedIndex = index;
            }
        }

        private void cmbProject_SelectedIndexChanged(object sender, EventArgs e)
        {
            treeProject.Nodes.Clear();
            treeProject.Reload();

            var projectId = SelectedProjectId;
            if (projectId == null)
            {
                return;
            }

            // 展開時にプロジェクトの中身が構成される
            TreeNode root = treeProject.AddNodeId(null, projectId);
            // CollectNodes below walks only existing child nodes, so pages are found only once
            // this expansion has built them.
            root.ExpandAll();

            // 前回選択したページをチェック
            if (PrevSelectedNodeIds != null && PrevSelectedNodeIds.Item1 == projectId.Name && PrevSelectedNodeIds.Item2 != null)
            {
                var all = new List<TreeNode>();
                CollectNodes(root, all);
                foreach (TreeNode node in all)
                {
                    // Nodes whose Tag is not a NodeId are skipped.
                    var id = node.Tag as NodeId;
                    if (id != null && id.Type == NodeId.NodeObjectType.Page && PrevSelectedNodeIds.Item2.Contains(id))
                    {
                        node.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order walk that adds the node itself followed by all of its
        /// descendants.
        /// </summary>
        private static void CollectNodes(TreeNode node, List<TreeNode> nodes)
        {
            nodes.Add(node);
            foreach (TreeNode child in node.Nodes)
            {
                CollectNodes(child, nodes);
            }
        }
    }
}
