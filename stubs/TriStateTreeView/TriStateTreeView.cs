// Stand-in for the third-party tri-state TreeView (TriStateTreeViewSharp): a TreeView whose check boxes have a third, partly checked state.
using System.Drawing;
using System.Windows.Forms;

namespace TriStateTreeViewSharp
{
    /// <summary>
    /// A TreeView with tri-state check boxes: checking a node checks (or unchecks) all its children, and a
    /// parent shows checked when all its children are, unchecked when none is, and a third, partly checked
    /// state otherwise (its <see cref="TreeNode.Checked"/> is then false).
    /// </summary>
    public class TriStateTreeView : TreeView
    {
        private const int StateUnchecked = 0;
        private const int StateChecked = 1;
        private const int StateMixed = 2;

        // True while this class itself changes Checked, so that the changes do not cascade again.
        private bool _updating;

        public TriStateTreeView()
        {
        }

        /// <inheritdoc/>
        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            // The three state images (unchecked, checked, partly checked) only on a tree with check boxes.
            if (CheckBoxes && StateImageList == null)
            {
                StateImageList = CreateStateImages();
            }
        }

        /// <summary>
        /// Recomputes the state of every parent from its children, then redraws.
        /// </summary>
        public override void Refresh()
        {
            if (CheckBoxes)
            {
                _updating = true;
                try
                {
                    foreach (TreeNode node in Nodes)
                    {
                        UpdateFromChildren(node);
                    }
                }
                finally
                {
                    _updating = false;
                }
            }
            base.Refresh();
        }

        /// <inheritdoc/>
        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            if (!_updating && e.Node != null)
            {
                _updating = true;
                try
                {
                    SetState(e.Node, e.Node.Checked ? StateChecked : StateUnchecked);
                    CheckChildren(e.Node, e.Node.Checked);
                    for (TreeNode parent = e.Node.Parent; parent != null; parent = parent.Parent)
                    {
                        UpdateOwnState(parent);
                    }
                }
                finally
                {
                    _updating = false;
                }
            }
            base.OnAfterCheck(e);
        }

        private void CheckChildren(TreeNode node, bool isChecked)
        {
            foreach (TreeNode child in node.Nodes)
            {
                child.Checked = isChecked;
                SetState(child, isChecked ? StateChecked : StateUnchecked);
                CheckChildren(child, isChecked);
            }
        }

        // Sets the node's state from its children, after doing the same for them (leaves keep their own).
        private int UpdateFromChildren(TreeNode node)
        {
            if (node.Nodes.Count == 0)
            {
                int leafState = node.Checked ? StateChecked : StateUnchecked;
                SetState(node, leafState);
                return leafState;
            }
            int first = -1;
            bool mixed = false;
            foreach (TreeNode child in node.Nodes)
            {
                int s = UpdateFromChildren(child);
                if (first < 0) first = s;
                else if (s != first) mixed = true;
            }
            int state = mixed ? StateMixed : first;
            ApplyState(node, state);
            return state;
        }

        // Sets the node's state from the states its children already have.
        private void UpdateOwnState(TreeNode node)
        {
            int first = -1;
            bool mixed = false;
            foreach (TreeNode child in node.Nodes)
            {
                int s = GetState(child);
                if (first < 0) first = s;
                else if (s != first) mixed = true;
            }
            if (first < 0) return;
            ApplyState(node, mixed ? StateMixed : first);
        }

        private void ApplyState(TreeNode node, int state)
        {
            bool isChecked = state == StateChecked;
            if (node.Checked != isChecked) node.Checked = isChecked;
            SetState(node, state);
        }

        private static int GetState(TreeNode node)
        {
            if (node.StateImageIndex == StateMixed) return StateMixed;
            return node.Checked ? StateChecked : StateUnchecked;
        }

        private static void SetState(TreeNode node, int state)
        {
            if (node.StateImageIndex != state) node.StateImageIndex = state;
        }

        private static ImageList CreateStateImages()
        {
            ImageList images = new ImageList();
            images.ImageSize = new Size(16, 16);
            for (int state = StateUnchecked; state <= StateMixed; state++)
            {
                Bitmap bmp = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Transparent);
                    g.FillRectangle(Brushes.White, 2, 2, 12, 12);
                    g.DrawRectangle(Pens.Black, 2, 2, 12, 12);
                    if (state == StateChecked)
                    {
                        g.DrawLines(new Pen(Color.Black, 2), new[] { new Point(4, 8), new Point(7, 11), new Point(12, 4) });
                    }
                    else if (state == StateMixed)
                    {
                        g.FillRectangle(Brushes.Gray, 5, 5, 7, 7);
                    }
                }
                images.Images.Add(bmp);
            }
            return images;
        }
    }
}
