/*
 * Shows a dialog for browsing up to five root folders and picking a .dwg symbol from them. Each
 * root is scanned recursively into the tree; selecting a folder fills the list with one thumbnail
 * per .dwg, built from the .png of the same name or from a placeholder, filtered by the
 * orientation combo. Picking an item either returns its path in SymbolPath with DialogResult OK,
 * or, from the preview, returns it in EditSymbolPath. The user ini file carries state between
 * sessions: root paths in "Symbol", per-node expansion and the selected node in "SymbolStatus",
 * and the last chosen node path plus combo indices under the form's own section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EVNETO.Common;
using EVNETO.Common.Ini;
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
    public partial class FormInsertSymbol : FormBase
    {
        /// <summary>
        /// Full path of the .dwg chosen for insertion, taken from the list item's Tag; set only by
        /// InsertSymbol just before the form closes with DialogResult OK.
        /// </summary>
        public string SymbolPath { get; set; }
        /// <summary>
        /// Full path of the .dwg chosen from the preview or the "open file" menu; set by
        /// EditLvSymbol, which closes without setting DialogResult.
        /// </summary>
        public string EditSymbolPath { get; set; }

        /// <summary>
        /// Upper bound on root folders, and the number of numbered ini keys ("1" to "5") read and
        /// written in the "Symbol" and "SymbolStatus" sections.
        /// </summary>
        private const int MaxcountPath = 5;
        /// <summary>
        /// Shared by the recursive treeViewInsertFolder calls of one root scan; reset when a root
        /// (level 0) scan starts.
        /// </summary>
        private bool _Interruption;

        /// <summary>
        /// Indexed by menuSymDisplay.SelectedIndex: 0 gives 32×24, 1 gives 64×48, matching the two
        /// display entries in that combo, so the index must stay 0 or 1 whenever ViewThumbnail
        /// runs.
        /// </summary>
        private readonly Size[] _symbolSize = { new Size(32, 24), new Size(64, 48) };
        /// <summary>
        /// Image shown for any .dwg that has no .png beside it; ViewThumbnail loads it with
        /// Image.FromFile, so it must exist as a readable image.
        /// </summary>
        private readonly string _nonePath = Path.Combine(SystemManager.Instance.AppDir, "SYMBOL", "None.png");
        /// <summary>
        /// Joins node texts from the root down to the selected node in the ini value written by
        /// InsertSymbol; '?' is not allowed in Windows file or folder names, so it cannot occur
        /// inside a node's text.
        /// </summary>
        private const char Separator = '?';

        /// <summary>
        /// Win32 API from uxtheme.dll that applies a visual theme to a window; used once to give
        /// the list view the Explorer look.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern int SetWindowTheme(IntPtr hWnd, string appName, string partList);

        /// <summary>
        /// One saved tree node: its text, its depth, whether it was expanded, and the texts of its
        /// ancestors ordered nearest first, so the last entry is the root's full path. A default
        /// instance has null FolderName and ParentsName, which match no node.
        /// </summary>
        private struct SymbolStatus
        {
            public string FolderName;
            public List<string> ParentsName;
            public int Level;
            public bool IsExpanded;
        }

        /// <summary>
        /// Builds the controls, reloads the roots from the ini file, restores expansion and
        /// selection, then restores the display and filter choices. The order matters: selecting a
        /// node fires AfterSelect and thus ViewThumbnail, which needs a valid display index and a
        /// bound orientation filter.
        /// </summary>
        public FormInsertSymbol()
        {
            {
                // User-scoped ini file; every read in this constructor comes from the same
                // instance.
                var iniFile = new IniFile(IniFile.FileKind.User);

                //コントロール初期化
                //コンポーネント生成
                this.InitializeComponent();
                // Gives the size combo a valid index before anything can call ViewThumbnail; -1
                // would fail when used to index _symbolSize.
                menuSymDisplay.SelectedIndex = 0;

                //ツリー生成
                var folderList = new List<string>();

                // Adds a saved path as a root and scans its subfolders. Empty values, paths
                // already added and folders that no longer exist are skipped, so gaps or
                // duplicates in the ini keys do not produce bad roots.
                Action<string> registerTreeNode = (path) =>
                {
                    if (string.IsNullOrEmpty(path)) { return; }
                    if (folderList.Contains(path)) { return; }
                    if (!Directory.Exists(path)) { return; }

                    var nbase = this.treeView.Nodes.Add(path);
                    this.treeViewInsertFolder(nbase);
                    folderList.Add(path);
                };

                // Reads keys "1" to "5" of the "Symbol" section, in the order FormClosed wrote
                // them.
                for (int i = 1; i <= MaxcountPath; i++)
                {
                    var path = iniFile.GetValue("Symbol", i.ToString(), "");
                    registerTreeNode.Invoke(path);
                }

                // Maps each root path to the list of saved node states for that root.
                Hashtable dicSymbols = GetSymbolsInfo(iniFile);
                // Saved selected node in the form "name|level|parent1|parent2…", written by
                // SetIniSymbolStatus.
                string symbolNodeStatus = iniFile.GetValue("SymbolStatus", "SN", "");              
                // An empty or malformed value yields a default status, and then the search below
                // selects nothing.
                SymbolStatus selectedNode = GetSelectedNodeStatus(symbolNodeStatus);

                //表示切替用ログコンボボックス初期化
                var styleData = new DataTable();
                // The Filter value is a substring that excludes files in ViewThumbnail: choosing
                // "縦方向" hides paths containing "_H", and "横方向" hides paths containing "_V".
                styleData.Columns.Add("Display", typeof(string));
                styleData.Columns.Add("Filter", typeof(string));
                styleData.Rows.Add("縦方向", "_H");
                styleData.Rows.Add("横方向", "_V");

                // Gives the combo box hosted in the menu strip the form's binding context, so the
                // DataTable binding takes effect here in the constructor. ViewThumbnail, reached
                // through the node selection below, reads SelectedValue from this binding.
                this.menuSymHV.ComboBox.BindingContext = this.BindingContext;
                this.menuSymHV.ComboBox.DataSource = styleData;
                this.menuSymHV.ComboBox.DisplayMember = "Display";
                this.menuSymHV.ComboBox.ValueMember = "Filter";

                // リストビューをエクスプローラ風に変更
                SetWindowTheme(lvSymbols.Handle, "explorer", null);

                // Value written by InsertSymbol: node texts from the root down to the last used
                // folder, joined by Separator, e.g. "C:\Sym?Pipe?Valve".
                string sNodeText = iniFile.GetValue(this.Name, this.treeView.Name, "");
                string[] nodePaths = sNodeText.Split(Separator);

                // Declared first and assigned afterwards so that the lambda can call itself
                // recursively.
                Action<TreeNodeCollection> nodeExpand = null;
                //ツリー初期状態復元
                nodeExpand = (nodes) =>
                {
                    // Parents are visited before their children, so an ancestor has already been
                    // expanded by the time its descendants are checked.
                    foreach (TreeNode n in nodes.Cast<TreeNode>())
                    {
                        bool flag = false;
                        foreach (DictionaryEntry kvp in dicSymbols)
                        {
                            if (flag) { break; }
                            string path = (string)kvp.Key;
                            // Root node text is the root's full path, which is the key used in
                            // dicSymbols.
                            if (path.Equals(FindRootNodeName(n)))
                            {
                                
                                List<SymbolStatus> symbolStatuses = (List<SymbolStatus>)kvp.Value;
                                foreach(SymbolStatus info in symbolStatuses)
                                {
                                    // A saved entry matches on text, depth and the expanded flag
                                    // "T"; entries saved as collapsed never cause an expand.
                                    if(n.Text.Equals(info.FolderName) && n.Level == info.Level && info.IsExpanded == true)
                                    {
                                        bool parentCheck = true;
                                        // Roots are saved with an empty parent list, and
                                        // CheckAllParents returns false for an empty list, so the
                                        // ancestor check is skipped at level 0.
                                        if(n.Level != 0)
                                        {
                                            parentCheck = this.CheckAllParents(n, info.ParentsName);
                                        }
                                        
                                        if (parentCheck == true)
                                        {
                                            n.Expand();
                                            // Stops scanning dicSymbols for this node once it has
                                            // been expanded.
                                            flag = true;
                                            break;
                                        }
                                    }
                                }
                                
                            }
                        }

                        // Recurses whether or not this node matched, so deeper saved expansions
                        // are still restored.
                        if (n.Nodes.Count != 0)
                        {
                            nodeExpand.Invoke(n.Nodes);
                        }
                    }
                };
                nodeExpand.Invoke(this.treeView.Nodes);

                Action<TreeNodeCollection> searchNode = null;
                // Looks for the node described by the "SN" value and selects it, matching the same
                // way nodeExpand does.
                searchNode = (nodes) =>
                {
                    bool flag = false;
                    foreach (TreeNode n in nodes.Cast<TreeNode>())
                    {
                        if (flag) { return; }
                        
                        // With the default status, FolderName is null, so Equals is false for
                        // every node and nothing is selected.
                        if (n.Text.Equals(selectedNode.FolderName) && n.Level == selectedNode.Level)
                        {
                            bool parentCheck = true;
                            if (n.Level != 0)
                            {
                                parentCheck = this.CheckAllParents(n, selectedNode.ParentsName);
                            }

                            if (parentCheck == true)
                            {
                                // Setting SelectedNode raises AfterSelect, which fills the list
                                // view and updates the Remove menu item for the restored node.
                                this.treeView.SelectedNode = n;
                                flag = true;
                                return;
                            }
                        }

                        if (n.Nodes.Count != 0)
                        {
                            searchNode.Invoke(n.Nodes);
                        }
                    }
                };
                searchNode.Invoke(this.treeView.Nodes);

                // 説明 GetValueで取得したindexはそれしか使えないので、配列の数や並び順が異なると事前例外が出てしまう
                this.menuSymDisplay.SelectedIndex = iniFile.GetValue(this.Name, this.menuSymDisplay.Name, 0);
                // Setting these indices raises SelectedIndexChanged, which rebuilds the thumbnails
                // of the restored node at the restored size and filter.
                this.menuSymHV.SelectedIndex = iniFile.GetValue(this.Name, this.menuSymHV.Name, 0);
            }

            this.lvSymbols.PropertyChanged += IsClickedMarginPropertyChanged;
            this.lvSymbols.IsClickedMargin = false;
            // Disables Remove unless a root node ended up selected during restoration.
            this.ChangeMenuRemoveEnabled();
        }

        /// <summary>
        /// Saves the roots and the tree state for the next time the form opens.
        /// </summary>
        private void FormSymbolInsert_FormClosed(object sender, FormClosedEventArgs e)
        {
            var iniFile = new IniFile(IniFile.FileKind.User);
            // Both sections are cleared before being rewritten so that keys of removed roots are
            // not reloaded; e.g. going from four roots to two would otherwise leave keys "3" and
            // "4" behind.
            iniFile.DeleteSection("Symbol");
            iniFile.DeleteSection("SymbolStatus");
            int count = 1;
            for (var i = 0; i < this.treeView.Nodes.Count; i++)
            {                                        
                // For a root node FullPath equals its own text, which is the folder path it was
                // added with.
                iniFile.SetValue("Symbol", (i + 1).ToString(), this.treeView.Nodes[i].FullPath);
                count++;
                // count is 1 more than the number of keys written, so the loop stops after key
                // "5"; keys stay aligned with SetIniSymbolStatus, which uses the same numbering.
                if (count > 5)
                {
                    break;
                }
            }
            SetIniSymbolStatus();
        }

        private void menuOpen_Click(object sender, EventArgs e)
        {
            // Once five roots exist, no further root can be added; the constructor and this method
            // are the only places roots are added.
            if (this.treeView.Nodes.Count == MaxcountPath)
            {
                Message.Error($"追加できるパスの上限に達しました。\n上限数={MaxcountPath}");
                return;
            }

            if (this.treeView.Nodes.Count > 0)
            {
                // Starts the folder dialog at the most recently added root.
                this.folderDialog.SelectedPath = this.treeView.Nodes[this.treeView.Nodes.Count - 1].FullPath;
            }

            if (this.folderDialog.ShowDialog() == DialogResult.OK)
            {
                this.treeView.Nodes.Add(this.folderDialog.SelectedPath);
                // The new root is at level 0, so the scan resets the interruption flag before
                // listing its subfolders.
                this.treeViewInsertFolder(this.treeView.Nodes[this.treeView.Nodes.Count - 1]);
            }
        }

        private void menuRemove_Click(object sender, EventArgs e)
        {
            TreeNode node = this.treeView.SelectedNode;
            if (node == null)
            {
                return;
            }

            // Climbs from the selected node to its root, so only whole roots are ever removed.
            for (int i = node.Level; i > 0; i--)
            {
                node = node.Parent;
            }

            // Button2 makes "No" the default, so pressing Enter does not remove the root.
            if (DialogResult.Yes != MessageBox.Show(string.Format("パス[{0}]をツリーから除外しますか？", node.Text), "除外確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
            {
                return;
            }


            int index = node.Index;
            if (index >= 0)
            {
                this.treeView.Nodes[index].Remove();
            }
        }

        /// <summary>
        /// Depth first, adds one child node per subfolder of node's path, then fills each child
        /// recursively before moving to its next sibling. Any exception (such as a folder that
        /// cannot be listed) is reported through Message.ErrorInterruption, and answering No sets
        /// _Interruption.
        /// </summary>
        private void treeViewInsertFolder(TreeNode node)
        {
            try
            {
                // A node with no TreeView has been detached, e.g. because its root was removed by
                // the interruption branch below; its subtree is then not scanned further.
                if (node.TreeView == null || !Directory.Exists(node.FullPath))
                {
                    return;
                }

                // Once the user answers No to an error, every later call in that scan removes the
                // root that owns the node being filled instead of listing it, so the rest of that
                // scan is dropped from the tree; each new root scan starts uninterrupted.
                if (node.Level == 0)
                {
                    _Interruption = false;
                }

                if (_Interruption)
                {
                    var node1 = node;
                    if (node1 == null)
                    {                        
                        return;
                    }

                    // Climbs to the root that owns this node; if an ancestor is already detached,
                    // the root has already been removed and there is nothing left to do.
                    for (int i = node1.Level; i > 0; i--)
                    {
                        node1 = node1.Parent;
                        if (node1.TreeView == null)
                        {
                            return;
                        }
                    }

                    int index = node1.Index;
                    if (index >= 0)
                    {
                        this.treeView.Nodes[index].Remove();
                    }
                    return;
                }

                var directoryInfo = new DirectoryInfo(node.FullPath);
                // Lists only direct subfolders; files are handled separately in ViewThumbnail.
                var directoryInfos = directoryInfo.GetDirectories();

                foreach (var folderInfo in directoryInfos)
                {
                    var child = node.Nodes.Add(folderInfo.Name);
                    // Image 0 of imageIcon is the folder icon, used for both the normal and the
                    // selected state.
                    child.ImageIndex = 0;
                    child.SelectedImageIndex = 0;

                    this.treeViewInsertFolder(child);
                }
            }
            catch (Exception exception)
            {
                // The exception is caught at the level where it occurs, so the calling loop
                // continues with the next sibling, which then takes the interruption branch.
                if (Message.ErrorInterruption(exception) == DialogResult.No)
                {
                    _Interruption = true;
                }
            }
        }



        /// <summary>
        /// Draws image scaled to fit inside w×h, keeping its aspect ratio and centring it on a
        /// white background. Example: a 100×50 image into 32×24 gives rw=0.32 and rh=0.48, so
        /// r=0.32, and it is drawn 32×16 at (0,4). The caller owns and disposes the returned
        /// bitmap.
        /// </summary>
        private Image createThumbnail(Image image, int w, int h)
        {
            var bmp = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.FillRectangle(new SolidBrush(Color.White), 0, 0, w, h);

                float rw = (float)w / image.Width;
                float rh = (float)h / image.Height;
                float r = Math.Min(rw, rh);

                rw = image.Width * r;
                rh = image.Height * r;

                g.DrawImage(image, (w - rw) / 2, (h - rh) / 2, rw, rh);
            }
            return bmp;
        }

        /// <summary>
        /// Rebuilds the list view for node's folder. There is one item per .dwg that passes the
        /// filters, labelled with the file name without extension, tagged with the .dwg full path,
        /// and shown with a thumbnail of its .png or the placeholder.
        /// </summary>
        private void ViewThumbnail(TreeNode node)
        {
            if (node == null || string.IsNullOrEmpty(node.FullPath))
            {
                return;
            }

            //ラージアイコン初期化
            this.ilSymbol.Images.Clear();
            // The list is cleared before any check, so a missing or empty folder leaves an empty
            // list rather than stale items.
            this.lvSymbols.Items.Clear();

            if (!Directory.Exists(node.FullPath))
            {
                return;
            }

            //パス取得
            var path = Directory.GetFiles(node.FullPath, "*.dwg").Where(f => !f.Contains("recover")).ToArray();
            // Files whose full path contains "recover" (case-sensitive) are left out, as are
            // folders with no .dwg at all.
            if (path.Length == 0)
            {
                return;
            }

            //ラージアイコンサイズ設定
            this.ilSymbol.ImageSize = _symbolSize[this.menuSymDisplay.SelectedIndex];
            this.lvSymbols.LargeImageList = this.ilSymbol;

            // Incremented only when an image is added, so each item's image index points to its
            // own thumbnail even when earlier files were skipped.
            int imgIndex = 0;
            foreach (var p in path)
            {
                //フィルタにHVが入っているファイルを除外
                if (p.Contains(this.menuSymHV.ComboBox.SelectedValue.ToString())) { continue; }

                // Thumbnail is expected beside the drawing with the same name, e.g. "Valve.dwg"
                // uses "Valve.png".
                var thumbPath = Path.ChangeExtension(p, ".png");

                //ファイルの存在チェック
                if (!File.Exists(thumbPath)) { thumbPath = _nonePath; }

                // The source file is opened only for the duration of the copy, so the .png is not
                // held open after the list is built.
                using (var srcImg = Image.FromFile(thumbPath))
                using (var dstImg = createThumbnail(srcImg, this.ilSymbol.ImageSize.Width, this.ilSymbol.ImageSize.Height))
                {
                    this.ilSymbol.Images.Add(dstImg);

                    var item = this.lvSymbols.Items.Add(Path.GetFileNameWithoutExtension(p), imgIndex++);
                    item.Tag = p;
                }
            }
        }

        /// <summary>
        /// Runs on every selection change, including those set from code in the constructor and in
        /// treeView_MouseDown.
        /// </summary>
        private void treeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            TreeNode select = this.treeView.SelectedNode;
            this.ViewThumbnail(select);
            this.ChangeMenuRemoveEnabled();
        }

        private void lvSymbols_DoubleClick(object sender, EventArgs e)
        {
            this.InsertSymbol();
        }

        /// <summary>
        /// Saves the last used folder path and the display settings to the ini file, returns the
        /// first selected item's .dwg path in SymbolPath, and closes with DialogResult OK.
        /// </summary>
        private void InsertSymbol()
        {
            var selectedItems = this.lvSymbols.SelectedItems;

            if (selectedItems.Count <= 0)
            {
                return;
            }

            // Builds the Separator-joined path by prepending ancestors. Example: selected "Valve"
            // under "Pipe" under root "C:\Sym" gives "Pipe?Valve", then "C:\Sym?Pipe?Valve".
            string hierarTree = this.treeView.SelectedNode.Text;

            Action<TreeNode> createHieral = null;
            createHieral = (node) =>
            {
                if (node == null) { return; }
                hierarTree = $"{node.Text}{Separator}{hierarTree}";
                createHieral.Invoke(node.Parent);
            };
            createHieral.Invoke(this.treeView.SelectedNode.Parent);

            var iniFile = new IniFile(IniFile.FileKind.User);
            iniFile.SetValue(this.Name, this.treeView.Name, hierarTree);
            // The display and filter indices are saved only when a symbol is inserted; the
            // constructor restores them from these keys.
            iniFile.SetValue(this.Name, this.menuSymDisplay.Name, this.menuSymDisplay.SelectedIndex);
            iniFile.SetValue(this.Name, this.menuSymHV.Name, this.menuSymHV.SelectedIndex);

            this.SymbolPath = (string)selectedItems[0].Tag;
            this.DialogResult = DialogResult.OK;
            this.Close();

        }

        /// <summary>
        /// Single click previews the .png that sits beside the selected .dwg in the picture box.
        /// </summary>
        private void lvSymbols_Click(object sender, EventArgs e)
        {
            var selectedItems = this.lvSymbols.SelectedItems;

            if (selectedItems.Count <= 0)
            {
                return;
            }
            var itemPath = (string)selectedItems[0].Tag;
            // Path.ChangeExtension adds the missing dot, so "png" becomes ".png".
            this.picBox.ImageLocation = Path.ChangeExtension(itemPath, "png");
        }

        private void picBox_DoubleClick(object sender, EventArgs e)
        {
            this.EditLvSymbol();
        }

        /// <summary>
        /// Returns the selected item's .dwg path in EditSymbolPath and closes without setting
        /// DialogResult, unlike InsertSymbol, so the two outcomes can be told apart by DialogResult
        /// and by which property is set.
        /// </summary>
        private void EditLvSymbol()
        {
            var selectedItems = this.lvSymbols.SelectedItems;

            if (selectedItems.Count <= 0)
            {
                return;
            }

            var itemPath = (string)selectedItems[0].Tag;
            this.EditSymbolPath = itemPath;
            this.Close();
        }

        private void menuTreeExpand_Click(object sender, EventArgs e)
        {
            this.treeView.ExpandAll();
        }

        private void menuSelectedTreeExpand_Click(object sender, EventArgs e)
        {
            this.ExpandAllBelowSelectedNode();
        }

        /// <summary>
        /// Walks the whole tree and expands every node whose own text, or an ancestor's text,
        /// equals the selected node's text. Matching is by text, so selecting "Pipe" also expands
        /// any other branch containing a folder named "Pipe", together with everything below it.
        /// </summary>
        private void ExpandAllBelowSelectedNode()
        {
            if (this.treeView.SelectedNode == null) { return; }

            Action<TreeNodeCollection> nodeExpand = null;

            nodeExpand = (nodes) =>
            {
                foreach (TreeNode n in nodes.Cast<TreeNode>())
                {
                    if (CheckParents(n, treeView.SelectedNode.Text))
                    {
                        n.Expand();
                    }
                    if (n.Nodes.Count != 0)
                    {
                        nodeExpand.Invoke(n.Nodes);
                    }
                }
            };
            nodeExpand.Invoke(this.treeView.Nodes);
        }

        private void menuTreeClose_Click(object sender, EventArgs e)
        {
            this.treeView.CollapseAll();
            // Keeps the Remove item's enabled state in line with the selection after the collapse.
            this.ChangeMenuRemoveEnabled();
        }

        private void menuSymDisplay_SelectedIndexChanged(object sender, EventArgs e)
        {
            TreeNode sel = this.treeView.SelectedNode;
            // Rebuilds the thumbnails at the newly chosen size; when no node is selected
            // ViewThumbnail returns immediately.
            this.ViewThumbnail(sel);
        }

        private void menuSymHV_SelectedIndexChanged(object sender, EventArgs e)
        {
            TreeNode sel = this.treeView.SelectedNode;
            // Rebuilds the list with the newly chosen orientation filter.
            this.ViewThumbnail(sel);
        }

        /// <summary>
        /// Parses "name|level|parent1|parent2…" into a SymbolStatus. Fewer than three parts gives a
        /// default status that matches nothing. A non-numeric level becomes -1, which no node has.
        /// Empty parent parts are dropped, so "Root|0||" gives no parents.
        /// </summary>
        private SymbolStatus GetSelectedNodeStatus(string sNodeText)
        {
            if(sNodeText == string.Empty) { return new SymbolStatus(); }

            string[] parts = sNodeText.Split('|');
            if (parts.Length <3) { return new SymbolStatus(); }

            SymbolStatus retSymbol;
            retSymbol = new SymbolStatus();

            retSymbol.FolderName = parts[0];
            if (int.TryParse(parts[1], out int nLevel))
            {
                retSymbol.Level = nLevel;
            }
            else
            {
                retSymbol.Level = -1;
            }
            List<string> listParent = new List<string>();
            for (int i= 2; i < parts.Length ; i++)
            {
                string sParent = parts[i];
                if (sParent != string.Empty)
                {
                    listParent.Add(sParent);
                }
            }
            retSymbol.ParentsName = listParent;
            return retSymbol;
            
        }

        /// <summary>
        /// Follows Parent links up to the level-0 node.
        /// </summary>
        private TreeNode FindRootNode(TreeNode treeNode)
        {            
            while (treeNode.Parent != null)
            {
                treeNode = treeNode.Parent;
            }

            return treeNode;
        }

        private string FindRootNodeName(TreeNode treeNode)
        {
            TreeNode retNode = FindRootNode(treeNode);
            return retNode.Text;
        }

        /// <summary>
        /// True only when the ancestor exactly levelHigher steps up exists and its text equals
        /// parentName. Example: levelHigher=2 checks the grandparent. Returns false for levelHigher
        /// ≤ 0, for an empty name, or when the tree is not that deep.
        /// </summary>
        private bool CheckParent(TreeNode treeNode,int levelHigher, string parentName)
        {
            if(levelHigher <= 0 || parentName == string.Empty) { return false; }

            for (int i = 0; i < levelHigher; i++)
            {
                

                if (treeNode.Parent == null)
                {
                    return false;
                }
                else
                {
                    treeNode = treeNode.Parent;
                }                
            }

            if (!treeNode.Text.Equals(parentName))
            {
                return false;                
            }
            
            return true;
        }

        /// <summary>
        /// Entry i is compared with the ancestor i+1 levels up, matching the nearest-first order
        /// that GetAllParents writes. A null or empty list returns false, which is why callers skip
        /// this check for roots.
        /// </summary>
        private bool CheckAllParents(TreeNode treeNode, List<string> parentsName)
        {
            if(parentsName == null || parentsName.Count == 0) { return false; }

            for (int i = 0; i < parentsName.Count; i++)
            {
                if(!CheckParent(treeNode, i + 1, parentsName[i])) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Pairs "SymbolStatus" key i with "Symbol" key i, both written under the same numbering by
        /// FormClosed and SetIniSymbolStatus. Skips a key when either value is empty, and for a
        /// repeated path keeps the first entry.
        /// </summary>
        private Hashtable GetSymbolsInfo(IniFile userIni)
        {
            Hashtable retHash = new Hashtable();
            for (int i = 1; i <= MaxcountPath; i++)
            {
                var nodeText = userIni.GetValue("SymbolStatus", i.ToString(), "");
                if (nodeText == string.Empty) { continue; }
                var path = userIni.GetValue("Symbol", i.ToString(), "");
                if(path == string.Empty) { continue; }
                if (retHash.ContainsKey(path)) { continue; }

                // ,で分割
                List<SymbolStatus> look = GetSymbolStatus(path, nodeText);
                retHash[path] = look;
            }

            return retHash;
        }

        /// <summary>
        /// Parses the comma-separated node entries of one root, each in the form "name|level|T or
        /// F|parent1|…", into a list of SymbolStatus.
        /// </summary>
        private List<SymbolStatus> GetSymbolStatus(string path,string nodeText)
        {
            string[] parts = nodeText.Split(',');
            if (parts.Length == 0) { return new List<SymbolStatus>(); }
            List<SymbolStatus> retList = new List<SymbolStatus>();

            for (int i = 0; i < parts.Length; i++)
            {
                string looking = parts[i];
                string[] strPart = looking.Split('|');
                // Entries with fewer than four parts are dropped; roots reach four parts only
                // because the writer appends "||".
                if (strPart.Length < 4) { continue; }
                SymbolStatus tmpStatus;
                tmpStatus = new SymbolStatus();

                tmpStatus.FolderName = strPart[0];
                if (int.TryParse(strPart[1], out int nLevel))
                {
                    tmpStatus.Level = nLevel;
                }
                else
                {
                    tmpStatus.Level = -1;
                }
                string boolStr = strPart[2];
                // Only "T" counts as expanded; any other text, including "F", is read as
                // collapsed.
                tmpStatus.IsExpanded = boolStr == "T" ? true : false;
                List<string> listParent = new List<string>();
                for (int j = 3; j < strPart.Length; j++)
                {
                    string sParent = strPart[j];
                    if (sParent != string.Empty)
                    {
                        listParent.Add(sParent);
                    }
                }
                tmpStatus.ParentsName = listParent;
                retList.Add(tmpStatus);

            }
            return retList;
        }

        /// <summary>
        /// Writes the selected node under key "SN" and, for each root, one entry per node under
        /// that root's number. Example: "Valve" at level 2 under "Pipe" under "C:\Sym", expanded,
        /// is written as "Valve|2|T|Pipe|C:\Sym". A root is written as "C:\Sym|0|T||".
        /// </summary>
        private void SetIniSymbolStatus()
        {

            IniFile inifile = new IniFile(IniFile.FileKind.User);

            TreeNode selectedNode = this.treeView.SelectedNode;
            if(selectedNode != null)
            {
                string sName = selectedNode.Text;
                List<string> parentNames = this.GetAllParents(selectedNode);
                var level = selectedNode.Level;

                string nodeText = $"{sName}|{level}|";
                for (int i = 0; i < parentNames.Count; i++)
                {
                    var parent = parentNames[i];
                    nodeText += $"{parent}|";
                }
                // Removes the trailing '|'. For a root this leaves "name|0", and the two bars
                // appended below restore enough parts for GetSelectedNodeStatus, which needs at
                // least three.
                nodeText = nodeText.TrimEnd('|');
                if (parentNames.Count == 0)
                {
                    nodeText += "||";
                }
                inifile.SetValue("SymbolStatus", "SN", nodeText);
            }

            string symbolStatusText = string.Empty;
            Action<string,TreeNodeCollection> getNodeInfo = null;
             
            getNodeInfo = (path,nodes) =>
            {
                foreach (TreeNode n in nodes.Cast<TreeNode>())
                {
                    // Each node belongs to the entry of the root whose full path equals its root's
                    // text.
                    string rootPath = this.FindRootNodeName(n);
                    //取得したルートのパスと一致しているか確認
                    if (rootPath.Equals(path))
                    {
                        string sName = n.Text;
                        var level = n.Level;
                        bool isExpand = n.IsExpanded;
                        string sIsExpand = isExpand ? "T" : "F";
                        List<string> parentNames = this.GetAllParents(n);
                        if(level >= 0)
                        {
                            symbolStatusText += $"{sName}|{level}|{sIsExpand}|";
                            for (int i = 0; i < parentNames.Count; i++)
                            {
                                var parent = parentNames[i];
                                symbolStatusText += $"{parent}|";
                            }
                            // Without the "||" added below, a root entry such as "C:\Sym|0|T"
                            // would have only three parts and GetSymbolStatus would skip it.
                            symbolStatusText = symbolStatusText.TrimEnd('|');
                            if (parentNames.Count == 0)
                            {
                                symbolStatusText += "||";
                            }
                            symbolStatusText += ",";
                        }
                        

                    }

                    if (n.Nodes.Count != 0)
                    {
                        getNodeInfo.Invoke(path, n.Nodes);
                    }
                }
            };

            int count = 1;
            for (int i = 0; i < this.treeView.Nodes.Count; i++)
            {
                // Reset per root, because the lambda appends to this captured variable.
                symbolStatusText = string.Empty;
                string FolderIndex = (i + 1).ToString();
                string path = this.treeView.Nodes[i].FullPath;
                // Walks every root but appends only the nodes whose root text equals path, so each
                // numbered entry holds only its own root's nodes.
                getNodeInfo.Invoke(path, this.treeView.Nodes);
                symbolStatusText = symbolStatusText.TrimEnd(',');
                inifile.SetValue("SymbolStatus", (i + 1).ToString(), symbolStatusText);
                count++;
                if (count > 5)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns ancestor texts nearest first, e.g. "Valve" under "Pipe" under root "C:\Sym"
        /// gives ["Pipe", "C:\Sym"]; a root gives an empty list.
        /// </summary>
        private List<string> GetAllParents(TreeNode treeNode)
        {
            List<string> retStr = new List<string>();
            while (treeNode.Parent != null)
            {                
                treeNode = treeNode.Parent;
                retStr.Add(treeNode.Text);                
            }
            return retStr;
        }

        /// <summary>
        /// True when node itself or any ancestor has exactly this text; used to expand everything
        /// beneath nodes that share the selected node's name.
        /// </summary>
        private bool CheckParents(TreeNode node, string text)
        {
            bool flag = false;
            while (true)
            {
                flag = node.Text.Equals(text);
                if (flag || node.Parent == null)
                {
                    break;
                }

                node = node.Parent;
            }
            return flag;
        }

        private void lvSymbols_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                this.ShowMenuFileOperations();
            }
        }

        /// <summary>
        /// Insert and open-file are enabled only while a list item is selected; open-folder uses
        /// the tree selection and stays enabled.
        /// </summary>
        private void ShowMenuFileOperations()
        {
            var selectedItems = this.lvSymbols.SelectedItems;

            if (selectedItems.Count <= 0)
            {
                this.menuFileOperationsInsertSymbol.Enabled = false;
                this.menuFileOperationsOpenFile.Enabled = false;
            }
            else
            {
                this.menuFileOperationsInsertSymbol.Enabled = true;
                this.menuFileOperationsOpenFile.Enabled = true;
            }

            this.menuFileOperations.Show(Cursor.Position);
        }

        private void menuFileOperationsInsertSymbol_Click(object sender, EventArgs e)
        {
            this.InsertSymbol();
        }

        private void menuFileOperationsOpenFile_Click(object sender, EventArgs e)
        {
            this.EditLvSymbol();
        }

        private void menuFileOperationsOpenFolder_Click(object sender, EventArgs e)
        {
            var sel = this.treeView.SelectedNode;
            if (sel == null || string.IsNullOrEmpty(sel.FullPath))
            {
                return;
            }

            var path = sel.FullPath;
            if (!Directory.Exists(path))
            {
                return;
            }

            // Quotes are stripped from the path and the whole path is wrapped in quotes, so a path
            // with spaces reaches Explorer as a single argument.
            System.Diagnostics.Process.Start("EXPLORER.EXE", "\"" + path.Replace("\"", string.Empty) + "\"");
        }

        private void treeView_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Right-click moves the selection to the node under the cursor, or to null over
                // empty space, before the folder menu is shown on mouse up.
                this.treeView.SelectedNode = this.treeView.GetNodeAt(e.X,e.Y);
            }
        }

        private void treeView_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                TreeNode sel = this.treeView.SelectedNode;
                if (sel == null)
                {
                    return;
                }

                // Refreshes the list for the right-clicked node before the folder menu appears.
                this.ViewThumbnail(sel);
                this.menuTreeFolder.Show(Cursor.Position);
            }
        }

        private void menuTreeFolderExpand_Click(object sender, EventArgs e)
        {
            var sel = this.treeView.SelectedNode;

            if (sel == null) { return; }

            sel.Expand();
        }

        private void menuTreeFolderAllExpand_Click(object sender, EventArgs e)
        {
            this.ExpandAllBelowSelectedNode();
        }

        private void menuTreeFolderClose_Click(object sender, EventArgs e)
        {
            var sel = this.treeView.SelectedNode;

            if (sel == null) { return; }

            sel.Collapse();
        }

        /// <summary>
        /// CustomListViewのIsClickedMarginプロパティ更新イベント
        /// </summary>
        private void IsClickedMarginPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only root nodes can be removed, so Remove is enabled only when the selection is at level
        /// 0.
        /// </summary>
        private void ChangeMenuRemoveEnabled()
        {
            if (this.treeView.SelectedNode == null)
            {
                this.menuRemove.Enabled = false;
                return;
            }
            this.menuRemove.Enabled = this.treeView.SelectedNode.Level == 0 ? true : false;
        }
    }
}
