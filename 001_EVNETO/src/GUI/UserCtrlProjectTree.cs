/*
 * Hosts the project tree panel: root nodes are built from the project manager's project list, and
 * the last selected project is remembered in the user INI file. Context-menu, toolbar and tree
 * events are routed to the project manager, node creators and editors. Selection drives most
 * commands: a right-click narrows the multi-selection to one node type in one project and picks
 * the project, folder or page menu. Drag and drop encodes the drop position as an index path
 * string that DragOver and DragDrop share, then moves nodes in the database before the tree and
 * saves the order. Several menu items forward a command string to the active drawing document.
 */
using EVNETO.Command.Helper;
using EVNETO.DBManager;
using EVNETO.GUI.Control;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using log4net;
using EVNETO.ProjectObject;
using EVNETO.Common.Ini;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
    public partial class UserCtrlProjectTree: UserControl
    {
        #region メンバー変数
        /// <summary>
        /// Value of the Ctrl key flag in the KeyState bits of a drag-and-drop event.
        /// </summary>
        private const int keyStateCtrl = 8;
        /// <summary>
        /// Set only by the constructor that takes a manager. The Load handler and nearly every menu
        /// handler call into it, so the control has to be built with that constructor before it
        /// loads.
        /// </summary>
        private ProjectTreeManager projectManager = null;
        /// <summary>
        /// Initial capacity of the StringBuilder that holds the drop-position map; a longer map
        /// simply grows the builder.
        /// </summary>
        private const int MAPSIZE = 128;
        #endregion

        #region プロパティ
        /// <summary>
        /// True only while OpenDwgEvent is opening pages. It is raised inside a try and cleared in
        /// the finally block, so it drops back to false even after an early return or an exception.
        /// </summary>
        public bool IsOpening { get; private set; }
        /// <summary>
        /// True while CreateNewPage, CreateAutoNewPage or ImportPageEvent runs. Each of these
        /// methods resets it in its finally block, so other code can query whether page creation is
        /// under way.
        /// </summary>
        public bool IsCreating { get; private set; }
        #endregion

        /// <summary>
        /// Node ids recorded by the page copy command and read by paste. The list is kept after a
        /// paste, so one copy can be pasted into several places.
        /// </summary>
        private List<NodeId> aryCopyId = new List<NodeId>();

        #region Constructer
        /// <summary>
        /// Builds the child controls only; projectManager stays null.
        /// </summary>
        public UserCtrlProjectTree()
        {
            InitializeComponent();
        } // UserCtrlProjectTree

        /// <summary>
        /// Builds the child controls and keeps the manager that the event handlers use for every
        /// database-side operation.
        /// </summary>
        public UserCtrlProjectTree(ProjectTreeManager manager)
        {
            InitializeComponent();
            projectManager = manager;
        }// UserCtrlProjectTree

        #endregion

        #region Event Handler

        // コントロールロード時イベント
        private void UserCtrlProjectTree_Load(object sender, EventArgs e)
        {
            // Reads the project name that OnHandleDestroyed saved. The section is this control's
            // Name and the key is the tree's Name, so both must stay stable for the choice to
            // survive a restart.
            IniFile ini = new IniFile(IniFile.FileKind.User);
            string projectName = ini.GetValue(Name, treeProject.Name, "");
            // Builds all project roots, then selects and fully expands the saved project if one
            // has that name.
            CreateProjectTree(projectName);
        }
        /// <summary>
        /// When the window handle goes away, stores the project that contains the selected node,
        /// not the node itself, so the next load reselects that project. Nothing is written when no
        /// node is selected, which leaves the previously saved value in place.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            NodeId nodeId = SelectedNodeId;
            if (nodeId != null)
            {
                NodeId projectNodeId = nodeId.GetParentProjectId();
                IniFile ini = new IniFile(IniFile.FileKind.User);
                ini.SetValue(Name, treeProject.Name, projectNodeId.Name);
            }
            base.OnHandleDestroyed(e);
        }

        /// <summary>
        /// A right-click selects the node under the cursor before MouseUp shows a menu. Over empty
        /// space GetNodeAt returns null, and that null is assigned as the selection.
        /// </summary>
        private void treeProject_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                treeProject.SelectedNode = treeProject.GetNodeAt(e.X, e.Y);
            }
        }// treeProject_MouseDown

        /// <summary>
        /// ツリービュー(プロジェクト)上でマウス右ボタン離した時、各メニューを表示
        /// </summary>
        private void treeProject_MouseUp(object sender, MouseEventArgs e)
        {
            // The menu is chosen from the node's type after the multi-selection has been narrowed;
            // a node without a NodeId tag gets no menu from this handler.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                TreeNode treeNode = treeProject.SelectedNode;
                if (treeNode != null)
                {
                    NodeId nodeId = treeNode.Tag as NodeId;
                    if (nodeId != null)
                    {
                        // Drops selected nodes of another type or another project, so a menu
                        // command never mixes pages with folders and never spans two projects.
                        SelectedNodesMatch(treeNode);
                        ContextMenuStrip menu = null;
                        switch (nodeId.Type)
                        {
                            case NodeId.NodeObjectType.Project:
                                menu = menuProject;
                                break;
                            case NodeId.NodeObjectType.Page:
                                menu = menuPage;
                                break;
                            case NodeId.NodeObjectType.Folder:
                                menu = menuFolder;
                                break;
                        }// switch (nodeId.Type)
                        if (menu != null)
                        {
                            // Cursor.Position is in screen coordinates, which is what
                            // ContextMenuStrip.Show(Point) takes.
                            menu.Show(Cursor.Position);
                        }
                    }
                }// if (treeNode != null)
            }// if (e.Button == MouseButtons.Right)
        }// treeProject_MouseUp
        /// <summary>
        /// ツリービュー(プロジェクト)上からカーソルが外れたイベント
        /// </summary>
        private void treeProject_MouseLeave(object sender, EventArgs e)
        {
        }// treeProject_MouseLeave

        /// <summary>
        /// 複数DWGを開く
        /// </summary>
        private void OpenDwgEvent(object sender, EventArgs e)
        {
            // Also bound to double-click on the tree. IsOpening stays raised for the whole loop.
            try
            {
                IsOpening = true;
                List<TreeNode> nodes = treeProject.SelectedNodes;

                // Iterates over an array snapshot, so the loop does not depend on the live
                // selection list while pages open.
                foreach (TreeNode node in nodes.ToArray())
                {
                    NodeId nodeId = node.Tag as NodeId;
                    if (nodeId != null)
                    {
                        // The first selected node that is not a page ends the command; pages
                        // earlier in the selection are already open, and the finally block still
                        // clears IsOpening.
                        if (nodeId.Type != NodeId.NodeObjectType.Page)
                        {
                            return;
                        }
                        PageNode page = nodeId.GetObject() as PageNode;
                        if (page != null)
                        {
                            page.Open();
                        }
                    }
                }
            }
            finally
            {
                IsOpening = false;
            }
        }// OpenDwgEvent

        /// <summary>
        /// 複数DWGを破棄して閉じる
        /// </summary>
        private void CloseDwgEvent(object sender, EventArgs e)
        {
            // The lambda is declared first and assigned afterwards so that its body can call
            // itself for nested folders.
            Action<List<TreeNode>> closePage = null;
            closePage = (nodes) =>
            {
                foreach (TreeNode node in nodes.ToArray())
                {
                    NodeId nodeId = node.Tag as NodeId;
                    if (nodeId != null)
                    {
                        // Projects and folders are not closed themselves; their children are
                        // walked recursively, so every page below the selection is closed with its
                        // changes discarded.
                        if (nodeId.Type != NodeId.NodeObjectType.Page)
                        {
                            if (node.Nodes.Count > 0)
                            {
                                closePage(node.Nodes.Cast<TreeNode>().ToList());
                            }
                        }
                        else
                        {
                            PageNode page = nodeId.GetObject() as PageNode;
                            if (page != null)
                            {
                                page.CloseAndDiscard();
                            }
                        }
                    }
                }

            };
            closePage(this.treeProject.SelectedNodes);
        }

        /// <summary>
        /// 複数DWGを保存
        /// </summary>
        private void SaveDwgEvent(object sender, EventArgs e)
        {
            // The page list comes from the manager rather than straight from the tree selection,
            // and all of those pages are saved in one batch.
            var nodeIds = projectManager.GetSelectedPages();

            BatchSaveUtils.SavePages(nodeIds);

            // Cross-reference links are refreshed only when a drawing is active, because the
            // command takes that document's current user coordinate system.
            var brush = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if(brush != null)
            {
                // Only the numeric ids of the saved pages are passed to the two XRef updaters.
                var ids = nodeIds.Select(id => id.Id).ToList();
                IEnumerable<long> ammendPagIds = null;
                XRefAttributeManager.UpdateAllXRefLinks(ids, out ammendPagIds);
                EVNETO.Command.CmdUpdateXRefLinks.InternalExecute(ids, brush.Editor.CurrentUserCoordinateSystem, true);
            }
        }// SaveDwgEvent


        /// <summary>
        /// Tells the manager which node is about to be selected, before the selection actually
        /// changes.
        /// </summary>
        private void treeProject_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            projectManager.InternalSelectedNodeEvent(e.Node);
        }// treeProject_BeforeSelect
        /// <summary>
        /// Shows a preview of the selected page. An open document supplies the thumbnail from its
        /// database; for a closed page the thumbnail is read from the DWG file on disk.
        /// </summary>
        private void treeProject_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                NodeId nodeId = SelectedNodeId;

                // Stays null for projects, folders and pages whose object cannot be found, so the
                // picture box is cleared for them.
                Bitmap bitmap = null;
                if (nodeId != null)
                {
                    if (nodeId.Type == NodeId.NodeObjectType.Page)
                    {
                        PageNode pageNode = nodeId.GetObject() as PageNode;
                        if (pageNode != null)
                        {
                            Document doc = pageNode.GetDocument();
                            if (doc == null)
                            {
                                bitmap = DWGThumbnailReader.GetBitmap(pageNode.GetDwgFullPath());
                            }
                            else
                            {
                                bitmap = doc.Database.ThumbnailBitmap;
                            }
                        }
                    }
                }
                imgThumbnail.Image = bitmap;
            }
            catch (Exception ex)
            {
                // Errors are only logged, so an unreadable file does not interrupt selection.
                SystemManager.Instance.LOGGER.Error("ノード選択後イベントハンドラでのエラー", ex);
            }
        }// treeProject_AfterSelect

        private void treeProject_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Newly expanded children are drawn for the first time, so the error marks are applied
            // again.
            CheckResultLeaderManager.MarkErrorPageNodes();
        }

        private void treeProject_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {

        }

        private void treeProject_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            // Cancelled by default: every early return below keeps the old label, and only a
            // successful database rename at the end accepts the new text.
            e.CancelEdit = true;

            // In WinForms, Label is null when the user cancels the edit; an empty label is
            // rejected the same way.
            if(string.IsNullOrEmpty(e.Label))
            {
                return;
            }


            // ノードラベルの有効な文字列か確認する
            if(e.Label.IndexOfAny(StringUtils.InvalidNodeNameChars) >= 0)
            {
                // The message lists only the printable forbidden characters; control characters in
                // the set are still rejected but not shown.
                var onlyInvalidChars = StringUtils.InvalidNodeNameChars.Where(c => !char.IsControl(c));
                var message = new string(onlyInvalidChars.ToArray());
                Message.Error("使用禁止文字が使用されています。\n以下の文字は使用しないで下さい。\n" + message);
                return;
            }

            SystemManager.Instance.LOGGER.DebugFormat("リネームノード = {0}", e.Node.Name );

            {
                // Narrows the multi-selection to the edited node alone.
                var nodeList = new List<TreeNode>(){e.Node};
                treeProject.SelectedNodes = nodeList;
            }

            NodeId nodeId = e.Node.Tag as NodeId;
            if (nodeId == null)
            {
                return;
            }

            // Renaming is refused while isOpened reports true for the page, folder or project
            // being renamed.
            if(nodeId.Type == NodeId.NodeObjectType.Page)
            {
                PageNode page = nodeId.GetObject() as PageNode;
                if(page.isOpened())
                {
                    Message.ErrorFormat("名称変更は\"{0}\"ファイルを閉じてから実行して下さい。", page.Name);
                    return;
                }
            }
            if (nodeId.Type == NodeId.NodeObjectType.Folder)
            {
                FolderNode folder = nodeId.GetObject() as FolderNode;
                if (folder.isOpened())
                {
                    Message.Error("DWGファイルを全て閉じてから実行して下さい。");
                    return;
                }
            }
            if (nodeId.Type == NodeId.NodeObjectType.Project)
            {
                ProjectNode project = nodeId.GetObject() as ProjectNode;
                if (project.isOpened())
                {
                    Message.Error("DWGファイルを全て閉じてから実行して下さい。");
                    return;
                }
            }

            // Project names must be unique across the whole tree; page and folder names are
            // checked only among nodes of the same type under the same parent.
            if (nodeId.Type == NodeId.NodeObjectType.Project)
            {
                if (projectManager.IsContainProject(e.Label))
                {
                    Message.Error("同一プロジェクト名があるため、名称変更できません。");
                    return;
                }
            }
            else
            {
                // Nodes without a parent are checked with parent id -1.
                long parentId = nodeId.Parent != null ? nodeId.Parent.Id : -1;
                if (projectManager.IsContainNodeName(nodeId.Type, e.Label, parentId))
                {
                    if (nodeId.Type == NodeId.NodeObjectType.Page)
                    {
                        Message.Error("同一ファイル名があるため、名称変更できません。");
                    }
                    else if (nodeId.Type == NodeId.NodeObjectType.Folder)
                    {
                        Message.Error("同一フォルダ名があるため、名称変更できません。");
                    }
                    return;
                }
            }

            // EditNodeName writes the new name; when it returns false the edit stays cancelled.
            if(projectManager.EditNodeName(nodeId, e.Label))
            {
                if (nodeId.Type == NodeId.NodeObjectType.Project)
                {
                    // After a project rename, the name held by the children's parent id has to
                    // follow. The loop updates the Parent of the first child that has one and then
                    // stops.
                    foreach (TreeNode child in e.Node.Nodes)
                    {
                        NodeId childId = child.Tag as NodeId;
                        if (childId != null && childId.Parent != null)
                        {
                            childId.Parent.Name = e.Label;
                            break;
                        }
                    }
                }

                // The node's Name is the key that Nodes.Find uses in RemoveNodes, SetSelectNode
                // and the warning highlighter, so it has to match the new label.
                e.Node.Name = e.Label;
                e.CancelEdit = false;
            }

        }


        /// <summary>
        /// プロジェクトから除外
        /// </summary>
        private void ProjectTreeRemoveEvent(object sender, EventArgs e)
        {
            // Removal goes through RemoveNode; a positive count counts as success, and only then
            // are the tree nodes deleted. Exceptions are logged without a message box.
            SystemManager.Instance.LOGGER.Info("■ プロジェクト除外 Start");
            try
            {
                int delCount = 0;
                RemoveNodes(
                    "をプロジェクトから除外します。\r\n\r\nデータベース連携の対象外となります。\r\nよろしいでしょうか？",
                    " 除外 ",
                    (aryId) =>
                    {
                        delCount = projectManager.RemoveNode(aryId);
                        return delCount > 0;
                    }
                    );
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }

            SystemManager.Instance.LOGGER.Info("■ プロジェクト除外 End");
        }// ProjectTreeRemoveEvent

        /// <summary>
        /// プロジェクトから削除＆ファイル削除
        /// </summary>
        private void ProjectTreeDeleteEvent(object sender, EventArgs e)
        {
            // Same flow as removal, but through DeleteNode; a failure is shown to the user with
            // the exception text.
            SystemManager.Instance.LOGGER.Info("■ プロジェクト削除 Start");
            try
            {
                int delCount = 0;
                RemoveNodes(
                    "のデータを完全に削除します。\r\n\r\nこの作業は取り消せません。\r\nよろしいでしょうか？",
                    " 削除 ",
                    (aryId) =>
                    {
                        delCount = projectManager.DeleteNode(aryId);
                        return delCount > 0;
                    }
                    );
            }
            catch (Exception ex)
            {
                Message.ErrorFormat("削除に失敗しました。\n{0}", ex.Message);
            }

            SystemManager.Instance.LOGGER.Info("■ プロジェクト削除 End");
        }// ProjectTreeDelete

        /// <summary>
        /// 選択ノードをすべて展開
        /// </summary>
        private void ProjectTreeAllExpand(object sender, EventArgs e)
        {
            // Acts on the single focused node, not on the whole multi-selection.
            TreeNode treeNode = treeProject.SelectedNode;
            if (treeNode != null)
            {
                treeNode.ExpandAll();
            }
        }// ProjectTreeAllExpand

        private void ProjectTreeAllCollapse (object sender, EventArgs e)
        {
            TreeNode treeNode = treeProject.SelectedNode;
            if (treeNode != null)
            {
                treeNode.Collapse();
            }
        }

        /// <summary>
        /// The background menu's handlers act on every node in the tree.
        /// </summary>
        private void menuNodeAllExpand_Click(object sender, EventArgs e)
        {
            treeProject.ExpandAll();
        }
        private void menuNodeAllCollapse_Click(object sender, EventArgs e)
        {
            treeProject.CollapseAll();
        }
        /// <summary>
        /// 新規プロジェクト作成
        /// </summary>
        private void NewProjectEvent(object sender, EventArgs e)
        {
            // A created project becomes a new root node and is selected; nothing is added when
            // Execute returns false.
            SystemManager.Instance.LOGGER.Info("■ プロジェクト作成 Start");
            try
            {
                ProjectCreator creator = new ProjectCreator();

                if (creator.Execute(""))
                {
                    NodeId nodeId = creator.GetCreateNodeId();
                    treeProject.SelectedNode = treeProject.AddNodeId(null, nodeId);
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }

            SystemManager.Instance.LOGGER.Info("■ プロジェクト作成 End");
        }// NewProject

        /// <summary>
        /// フォルダ作成
        /// </summary>
        private void NewFolderEvent(object sender, EventArgs e)
        {
            SystemManager.Instance.LOGGER.Info("■ フォルダ作成 Start");
            try
            {
                // GetCreateTargetNodeId maps the selected node to the node that receives the new
                // folder; a null result is logged and the command stops.
                TreeNode treeNode = treeProject.SelectedNode;

                TreeNode createTargetNode = treeProject.GetCreateTargetNodeId(treeNode);
                if(createTargetNode == null)
                {
                    SystemManager.Instance.LOGGER.FatalFormat("ノードIDが取得できない。[{0}]", treeNode.Tag);
                    return;
                }

                FolderCreator creator = new FolderCreator(createTargetNode.Tag as NodeId);
                if (creator.Execute(""))
                {
                    NodeId nodeId = creator.GetCreateNodeId();
                    treeProject.AddNodeId(createTargetNode, nodeId);
                    createTargetNode.Expand();
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }

            SystemManager.Instance.LOGGER.Info("■ フォルダ作成 End");
        }// NewFolder

        /// <summary>
        /// ページ作成
        /// </summary>
        private void NewPageEvent(object sender, EventArgs e)
        {
            SystemManager.Instance.LOGGER.Info("■ ページ作成 Start");
            try
            {
                // Unlike folder creation, page creation checks for an empty selection before it
                // asks for a target node.
                TreeNode treeNode = treeProject.SelectedNode;
                if(treeNode == null)
                {
                    SystemManager.Instance.LOGGER.Error("ツリーノードがnull。");
                    return;
                }

                TreeNode createTargetNode = treeProject.GetCreateTargetNodeId(treeNode);
                if (createTargetNode == null)
                {
                    SystemManager.Instance.LOGGER.FatalFormat("ノードIDが取得できない。[{0}]", treeNode.Tag);
                    return;
                }

                CreateNewPage(createTargetNode.Tag as NodeId);
                // Repaints the tree after the page has been added.
                treeProject.Invalidate();
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }

            SystemManager.Instance.LOGGER.Info("■ ページ作成 End");
        }// NewPage

        /// <summary>
        /// Creates a page under parent. The tree node is found by comparing FullPath with the
        /// parent's tree path, so both must use the same separator; when nothing matches, null is
        /// returned and nothing is created. The tail is passed on to PageCreator.Execute.
        /// </summary>
        public NodeId CreateNewPage(NodeId parent, string tail = "")
        {
            try
            {
                IsCreating = true;

                string fullPath = parent.GetTreeFullPath();
                TreeNode createTargetNode = GetAllNodes().FirstOrDefault(t => t.FullPath == fullPath);

                if(createTargetNode == null)
                {
                    return null;
                }


                PageCreator creator = new PageCreator(parent);
                // The id from GetCreateNodeId is returned whether or not Execute succeeded; the
                // tree changes only on success.
                if(creator.Execute(tail))
                {
                    TreeNode newNode = treeProject.AddNodeId(createTargetNode, creator.GetCreateNodeId());
                    createTargetNode.Expand();
                    treeProject.SelectedNode = newNode;
                }

                return creator.GetCreateNodeId();
            }
            finally
            {
                IsCreating = false;
            }
        }

        /// <summary>
        /// Creates a page by copying an existing drawing and deriving the new name: oriTail must
        /// end the origin file name and is replaced by tail. Example: origin "P-010", oriTail
        /// "010", tail "011" gives "P-011". Empty tails, a missing parent node, a non-page origin
        /// or a name that does not match all return null.
        /// </summary>
        public NodeId CreateAutoNewPage(NodeId parent, NodeId origin, string oriTail, string tail)
        {
            try
            {
                IsCreating = true;

                if(oriTail.Equals(string.Empty) || tail.Equals(string.Empty))
                {
                    return null;
                }
                string fullPath = parent.GetTreeFullPath();
                TreeNode createTargetNode = GetAllNodes().FirstOrDefault(t => t.FullPath == fullPath);

                if(createTargetNode == null)
                {
                    return null;
                }

                var originPage = origin.GetObject() as PageNode;
                if(originPage == null)
                {
                    return null;
                }

                string originPath = originPage.GetDwgFullPath();
                string fileName = Path.GetFileNameWithoutExtension(originPath);

                string newFileName = fileName;

                // oriTail is used as a regular expression anchored at the end by "$", so any
                // character with a regex meaning is interpreted as a pattern, not matched
                // literally.
                var parsteAtters = oriTail + @"$";
                if(!Regex.IsMatch(newFileName, parsteAtters))
                {
                    return null;
                }

                newFileName = Regex.Replace(newFileName, parsteAtters, tail);

                PageNode newPageNode = null;
                // Every page in the tree is collected and passed to the Zuwaku reader together
                // with the source drawing.
                List<PageNode> allPages = new List<PageNode>();
                foreach(TreeNode item in GetAllNodes())
                {
                    var id = item.Tag as NodeId;
                    if(id != null)
                    {
                        var page = id.GetObject() as PageNode;
                        if(page != null)
                        {
                            allPages.Add(page);
                        }
                    }
                }

                var testId = parent.GetParentProjectId();
                // The work database of the parent's project is opened before the attributes are
                // read and the page is created.
                projectManager.OpenWorkDb(projectManager.GetWorkDBPath(testId));

                var parentObject = parent.GetObject();
                newPageNode = ZuwakuInfoReader.GetZuwakuAttribute(originPath, parentObject, allPages);
                newPageNode.copyPath = originPath;
                newPageNode.Name = newFileName;
                // The new page gets the number after the manager's current last page number.
                newPageNode.PageNumber = SystemManager.Instance.ProjectTreeManager.GetLastPageNumber() + 1;
                // When the parent is a page, the new page is attached to that page's parent
                // instead.
                newPageNode.Id.Parent = parentObject.Id.Type == NodeId.NodeObjectType.Page ? parentObject.Id.Parent : parentObject.Id;

                PageCreator creator = new PageCreator(createTargetNode.Tag as NodeId);
                creator.copyPath = originPath;
                creator.copyName = newPageNode.Name;
                // The creator receives the prepared PageNode, the source path and the new name,
                // with updateInfo switched off for this copy.
                creator.updateInfo = false;
                creator.PageNode = newPageNode;
                // Execute runs with the database monitor disabled for the duration of the using
                // block.
                using (new DBManager.DBMonitorDisabler())
                {
                    if (creator.Execute(""))
                    {
                        TreeNode newNode = treeProject.AddNodeId(createTargetNode, creator.GetCreateNodeId());
                        createTargetNode.Expand();
                        treeProject.SelectedNode = newNode;
                    }
                }

                return creator.GetCreateNodeId();
            }
            catch(Exception ex)
            {
                // Any failure is logged and reported to the caller as null.
                SystemManager.Instance.LOGGER.Error(ex);
                return null;
            }
            finally
            {
                IsCreating = false;
            }
        }

        /// <summary>
        /// 設定編集
        /// </summary>
        private void EditEvent(object sender, EventArgs e)
        {
            SystemManager.Instance.LOGGER.Info("■ 設定編集 Start");
            try
            {
                // Edits only the focused node; the editor class is chosen by the node's type.
                TreeNode treeNode = treeProject.SelectedNode;

                NodeId nodeId = treeNode.Tag as NodeId;
                BaseNode node = nodeId.GetObject();

                NodeEditor editor = null;
                switch (node.Id.Type)
                {
                    case NodeId.NodeObjectType.Project:
                        SystemManager.Instance.LOGGER.Info("プロジェクト設定");
                        editor = new ProjectEditor(nodeId);
                        break;
                    case NodeId.NodeObjectType.Folder:
                        SystemManager.Instance.LOGGER.Info("フォルダ設定");
                        editor = new FolderEditor(nodeId);
                        break;
                    case NodeId.NodeObjectType.Page:
                        SystemManager.Instance.LOGGER.Info("ページ設定");
                        editor = new PageEditor(nodeId);
                        break;
                }
                // A false result is only logged; exceptions are shown to the user with their
                // message.
                if (!editor.Execute(""))
                {
                    SystemManager.Instance.LOGGER.Fatal("設定編集失敗");
                }
            }
            catch (Exception ex)
            {
                Message.ErrorFormat("設定編集に失敗しました。\n{0}", ex.Message);
            }

            SystemManager.Instance.LOGGER.Info("■ 設定編集 End");
        }// EditEvent

        /// <summary>
        /// プロジェクトインポート
        /// </summary>
        private void OpenProjectEvent(object sender, EventArgs e)
        {
            SystemManager.Instance.LOGGER.Info("■ プロジェクトインポート Start");

            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Title = "プロジェクトをインポート";
                // Suggests a default database file name and restricts the dialog to the WORKDB
                // filter.
                dialog.FileName = "IJE_Project.sqlite3";
                dialog.Filter = AppConstants.Paths.Filter["WORKDB"];
                dialog.RestoreDirectory = true;

                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                string message = string.Empty;
                // A null id means the project could not be opened. The error dialog appears only
                // when the manager returned a non-blank reason; otherwise the command ends
                // silently.
                NodeId nodeId = projectManager.OpenProject(dialog.FileName, out message);
                if (nodeId == null)
                {
                    if (!string.IsNullOrWhiteSpace(message))
                    {
                        Message.Error("プロジェクトを開くことができません。\n既にインポート済みであるか、他のシステムで開いている可能性があります。");
                        SystemManager.Instance.LOGGER.Fatal("End Porjcet Open Error");
                    }
                    return;
                }
                // The imported project becomes a new root node and is selected.
                treeProject.SelectedNode = treeProject.AddNodeId(null, nodeId);

                SystemManager.Instance.LOGGER.Info("End");
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
            finally
            {
                SystemManager.Instance.LOGGER.Info("■ プロジェクトインポート End");
            }
        }// OpenProjectEvent

        /// <summary>
        /// 対象DWGインポート
        /// </summary>
        private void ImportPageEvent(object sender, EventArgs e)
        {
            SystemManager.Instance.LOGGER.Info("■ ＤＷＧインポート Start");
            try
            {
                // IsCreating covers the whole import, including the file and settings dialogs.
                IsCreating = true;

                TreeNode treeNode = treeProject.SelectedNode;
                if (treeNode == null)
                {
                    SystemManager.Instance.LOGGER.Error("ツリーノードがnull。");
                    return;
                }

                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Title = "DWGをインポート";
                dialog.Filter = "DWG(*.dwg, *.removed)|*.dwg;*.removed";
                dialog.RestoreDirectory = true;
                // Several files can be chosen; each one gets its own settings dialog and is
                // imported separately.
                dialog.Multiselect = true;

                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // The target tree node is computed once from the starting selection and reused for
                // every file.
                TreeNode createTargetNode = treeProject.GetCreateTargetNodeId(treeNode);
                NodeId sel = treeNode.Tag as NodeId;
                NodeId sel_parent = sel.GetParentId();

                foreach(var filePath in dialog.FileNames)
                {
                    PageNode newPageNode = null;
                    string fileName = Path.GetFileNameWithoutExtension(filePath);
                    List<PageNode> allPages = new List<PageNode>();
                    // The page list is rebuilt for each file, so pages imported earlier in the
                    // same loop are included when the next file is read.
                    foreach(TreeNode item in GetAllNodes())
                    {
                        var id = item.Tag as NodeId;
                        if(id != null)
                        {
                            var page = id.GetObject() as PageNode;
                            if(page != null)
                            {
                                allPages.Add(page);
                            }
                        }
                    }

                    // SelectedNodeId is read again for each file, and its project's work database
                    // is opened before the file is read.
                    var nodeId = SelectedNodeId.GetParentProjectId();
                    projectManager.OpenWorkDb(projectManager.GetWorkDBPath(nodeId));

                    BaseNode parentNode = sel.GetObject();
                    newPageNode = ZuwakuInfoReader.GetZuwakuAttribute(filePath, parentNode, allPages);
                    newPageNode.copyPath = filePath;
                    newPageNode.Name = fileName;
                    newPageNode.PageNumber = SystemManager.Instance.ProjectTreeManager.GetLastPageNumber() + 1;
                    // Same page-parent rule as in CreateAutoNewPage: a page selected as parent
                    // hands the new page to its own parent.
                    newPageNode.Id.Parent = parentNode.Id.Type == NodeId.NodeObjectType.Page ? parentNode.Id.Parent : parentNode.Id;

                    // The settings dialog shows the prepared page before creation; Cancel skips
                    // only this file.
                    PageSetting pageSetting = new PageSetting(newPageNode, FormSetting.ExecMode.New, "");
                    FormSetting setting = new FormSetting(pageSetting);
                    if(setting.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        PageCreator creator = new PageCreator(createTargetNode.Tag as NodeId);
                        // Marked as a batch import when more than one file was chosen.
                        creator.IsBatchImport = dialog.FileNames.Length > 1;
                        creator.copyPath = filePath;
                        creator.copyName = newPageNode.Name;
                        creator.updateInfo = false;

                        creator.PageNode = newPageNode;
                        using (new DBManager.DBMonitorDisabler())
                        {
                            if (creator.Execute(""))
                            {
                                TreeNode newNode = treeProject.AddNodeId(createTargetNode, creator.GetCreateNodeId());
                                createTargetNode.Expand();
                                treeProject.SelectedNode = newNode;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the remaining files; pages already imported stay in the tree.
                Message.ErrorFormat("インポートに失敗しました。\n{0}", ex.Message);
                SystemManager.Instance.LOGGER.Error(ex);
            }
            finally
            {
                IsCreating = false;
                SystemManager.Instance.LOGGER.Info("■ ＤＷＧインポート End");
            }
        }// ImportPageEvent
        #endregion

        #region drap and drop

        #region member value
        // 移動するノードが格納されます。
        private List<TreeNode> aryMoveTreeNode = new List<TreeNode>();
        #endregion

        /// <summary>
        /// Starts a drag. Project nodes cannot be dragged: the move list is cleared and no drag
        /// begins. Otherwise the drag carries the grabbed node, while aryMoveTreeNode keeps the
        /// whole selection that will be moved.
        /// </summary>
        private void treeProject_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode selectNode = (TreeNode)e.Item;
            // The grabbed node becomes the selected node before the selection is copied into the
            // move list.
            treeProject.SelectedNode = selectNode;
            treeProject.Focus();	 // ドラッグソースをフォーカス状態にしておく処理

            // DropImageが表示できるように反映しておく。
            aryMoveTreeNode.Clear();
            aryMoveTreeNode.AddRange(treeProject.SelectedNodes);

            SystemManager.Instance.LOGGER.DebugFormat("選択ノード={0}", selectNode.Name);

            NodeId nodeId = selectNode.Tag as NodeId;
            if(nodeId.Type == NodeId.NodeObjectType.Project)
            {
                aryMoveTreeNode.Clear();
                return;
            }

            // The dragged data is the TreeNode itself; DragOver and DragDrop read it back under
            // its type name.
            treeProject.DoDragDrop(e.Item, DragDropEffects.Move); // ドラッグ開始
        }// treeProject_ItemDrag

        /// <summary>
        /// Runs repeatedly during a drag. It works out where the cursor would drop, encodes that as
        /// an index path in NewNodeMap, and draws a marker only when that path differs from
        /// NodeMap. Page rows are split into upper and lower halves; other rows into thirds, with
        /// the middle third meaning "drop inside".
        /// </summary>
        private void treeProject_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Move;

            Point point = treeProject.PointToClient(Cursor.Position);
            // ドラッグ中のカーソル下のノードを選択
            TreeNode selectNode = treeProject.GetNodeAt(point);

            // ドロップされたオブジェクトを取得する
            TreeNode dropTreeNode = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");

            // Data that is not a tree node keeps the Move effect, but nothing else happens.
            if (dropTreeNode == null) return;	// ドラッグしてるのがツリーノードでない場合は終了

            if (selectNode != null)
            {
                // Hovering over the dragged node itself does nothing, unless it is the last child
                // of its parent, where the lower part can mean "after the parent".
                if (selectNode == dropTreeNode && !(selectNode.Parent != null && selectNode.Index == selectNode.Parent.Nodes.Count - 1))
                {
                    return;
                }

                NodeId selectNodeId = selectNode.Tag as NodeId;
                NodeId dropNodeId = dropTreeNode.Tag as NodeId;

                // Drops across projects are refused: the effect becomes None and any marker is
                // erased.
                if (selectNodeId == null || dropNodeId == null || selectNodeId.GetParentProjectId().Name != dropNodeId.GetParentProjectId().Name)
                {
                    e.Effect = DragDropEffects.None;
                    if (NodeMap.Length > 0)
                    {
                        NodeMap = "";
                        Refresh();
                    }
                    return;
                }
            }

            if (selectNode == null) return;

            // diff is the cursor's height inside the hovered row. Example: with row height 18,
            // diff 5 is the upper half for a page (5 < 9) and the top third for a folder (5 < 6).
            int diff = treeProject.PointToClient(System.Windows.Forms.Cursor.Position).Y - selectNode.Bounds.Top;
            int indent = treeProject.ImageList.Images[selectNode.ImageIndex].Size.Width + 8;

            // ページの場合の状態
            if (selectNode.Tag as NodeId != null && (selectNode.Tag as NodeId).Type == NodeId.NodeObjectType.Page)
            {
                // ノードの上側にドロップされた場合
                if (diff < (selectNode.Bounds.Height / 2))
                {
                    // Walks up from the hovered node; finding the dragged node as an ancestor
                    // means the drop would land inside its own subtree, so the map is cleared and
                    // nothing is drawn.
                    for (TreeNode t = selectNode; t.Parent != null; t = t.Parent)
                    {
                        if (t.Parent == dropTreeNode) { NodeMap = ""; return; }
                    }

                    // A level of 0 means the hovered node is a project root, so no marker is shown
                    // above or below a project.
                    if (SetNewNodeMap(selectNode, false) != 0 && SetMapsEqual() == false)
                    {
                        Refresh();
                        DrawLeafTopPlaceholders(selectNode);
                    }
                }
                // ノードの下側にドロップされた場合
                else
                {
                    for (TreeNode t = selectNode; t.Parent != null; t = t.Parent)
                    {
                        if (t.Parent == dropTreeNode) { NodeMap = ""; return; }
                    }

                    // Below the last child of a parent, moving the cursor left of the node's text
                    // retargets the drop to after the parent, and moving further left than the
                    // parent's icon retargets it to after the grandparent, if there is one.
                    TreeNode BoldNode = null;
                    if (selectNode.Parent != null && selectNode.Index == selectNode.Parent.Nodes.Count - 1)
                    {
                        if (treeProject.PointToClient(Cursor.Position).X < selectNode.Bounds.Left)
                        {
                            BoldNode = selectNode.Parent;
                            if (treeProject.PointToClient(Cursor.Position).X < (BoldNode.Bounds.Left - treeProject.ImageList.Images[BoldNode.ImageIndex].Size.Width))
                            {
                                if (BoldNode.Parent != null)
                                {
                                    BoldNode = BoldNode.Parent;
                                }
                            }
                        }
                    }
                    // BoldNode replaces the hovered node when the map is built, but the marker is
                    // still drawn at the hovered node's bottom edge, starting at the chosen
                    // level's indent.
                    if (SetNewNodeMap(BoldNode == null ? selectNode : BoldNode, true) != 0 && SetMapsEqual() == false)
                    {
                        Refresh();
                        DrawLeafBottomPlaceholders(selectNode, BoldNode);
                    }
                }
            }
            else // ページ以外の場合
            {
                // ノードの上側にドロップされた場合
                if (diff < (selectNode.Bounds.Height / 3))
                {
                    for (TreeNode t = selectNode; t.Parent != null; t = t.Parent)
                    {
                        if (t.Parent == dropTreeNode) { NodeMap = ""; return; }
                    }
                    if (SetNewNodeMap(selectNode, false) != 0 && SetMapsEqual() == false)
                    {
                        Refresh();
                        DrawFolderTopPlaceholders(selectNode);
                    }
                }
                // ノードの下側にドロップされた場合
                else
                {
                    // Only a childless non-page node accepts "below" in its bottom third. A node
                    // with children is expanded instead, so the drop can be aimed at its children.
                    if (selectNode.Nodes.Count == 0)
                    {
                        if (diff > (selectNode.Bounds.Height - (selectNode.Bounds.Height / 3)))
                        {
                            for (TreeNode t = selectNode; t.Parent != null; t = t.Parent)
                            {
                                if (t.Parent == dropTreeNode) { NodeMap = ""; return; }
                            }
                            TreeNode BoldNode = null;
                            if (selectNode.Parent != null && selectNode.Index == selectNode.Parent.Nodes.Count - 1)
                            {
                                if (treeProject.PointToClient(Cursor.Position).X < selectNode.Bounds.Left)
                                {
                                    BoldNode = selectNode.Parent;
                                    if (treeProject.PointToClient(Cursor.Position).X < (BoldNode.Bounds.Left - treeProject.ImageList.Images[BoldNode.ImageIndex].Size.Width))
                                    {
                                        if (BoldNode.Parent != null)
                                        {
                                            BoldNode = BoldNode.Parent;
                                        }
                                    }
                                }
                            }
                            if (SetNewNodeMap(BoldNode == null ? selectNode : BoldNode, true) != 0 && SetMapsEqual() == false)
                            {
                                Refresh();
                                DrawLeafBottomPlaceholders(selectNode, BoldNode);
                            }
                            return;
                        }
                    }

                    if (selectNode.Nodes.Count > 0)
                    {
                        selectNode.Expand();
                    }
                    else
                    {
                        // Dropping a childless folder into itself is ignored.
                        if (dropTreeNode == selectNode)
                        {
                            return;
                        }

                        for (TreeNode t = selectNode; t.Parent != null; t = t.Parent)
                        {
                            if (t.Parent == dropTreeNode) { NodeMap = ""; return; }
                        }

                        if (SetNewNodeMap(selectNode, false) != 0)
                        {
                            // Appending "|0" turns the folder's own path into "insert as the first
                            // child of this folder". Example: "0|2" for the third child of the
                            // first project becomes "0|2|0".
                            NewNodeMap = NewNodeMap.Insert(NewNodeMap.Length, "|0");
                            if (SetMapsEqual() == false)
                            {
                                Refresh();
                                DrawAddToFolderPlaceholder(selectNode);
                            }
                        }
                    }
                }
            }
        }// treeProject_DragOver

        #region drawing
        /// <summary>
        /// Draws the insertion line above a page row: a 2-pixel line across the tree, starting one
        /// icon width plus 8 pixels left of the node, with small filled shapes at both ends. It
        /// draws straight onto the control's surface, so the next Refresh erases it.
        /// </summary>
        private void DrawLeafTopPlaceholders(TreeNode NodeOver)
        {
            Graphics g = treeProject.CreateGraphics();
            int indent = treeProject.ImageList.Images[NodeOver.ImageIndex].Size.Width + 8;
            int FromLeft = NodeOver.Bounds.Left - indent;
            int ToRight = treeProject.Width - 4;
            Point[] LeftTriangle = new Point[5] {
                    new Point(FromLeft, NodeOver.Bounds.Top - 4),
                    new Point(FromLeft, NodeOver.Bounds.Top + 4),
                    new Point(FromLeft + 4, NodeOver.Bounds.Y),
                    new Point(FromLeft + 4, NodeOver.Bounds.Top - 1),
                    new Point(FromLeft, NodeOver.Bounds.Top - 5) };
            Point[] RightTriangle = new Point[5] {
                    new Point(ToRight, NodeOver.Bounds.Top - 4),
                    new Point(ToRight, NodeOver.Bounds.Top + 4),
                    new Point(ToRight - 4, NodeOver.Bounds.Y),
                    new Point(ToRight - 4, NodeOver.Bounds.Top - 1),
                    new Point(ToRight, NodeOver.Bounds.Top - 5) };

            g.FillPolygon(Brushes.Black, LeftTriangle);
            g.FillPolygon(Brushes.Black, RightTriangle);
            g.DrawLine(new Pen(Color.Black, 2), new Point(FromLeft, NodeOver.Bounds.Top), new Point(ToRight, NodeOver.Bounds.Top));
        }// DrawLeafTopPlaceholders
        /// <summary>
        /// Same marker at the row's bottom edge. When the drop was retargeted to a parent or
        /// grandparent, the left end starts at that node's indent instead.
        /// </summary>
        private void DrawLeafBottomPlaceholders(TreeNode NodeOver, TreeNode ParentDragDrop)
        {
            Graphics g = treeProject.CreateGraphics();
            int indent = treeProject.ImageList.Images[NodeOver.ImageIndex].Size.Width + 8;
            int FromLeft;
            if (ParentDragDrop != null)
            {
                FromLeft = ParentDragDrop.Bounds.Left - (treeProject.ImageList.Images[ParentDragDrop.ImageIndex].Size.Width + 8);
            }
            else
            {
                FromLeft = NodeOver.Bounds.Left - indent;
            }

            int ToRight = treeProject.Width - 4;
            Point[] LeftTriangle = new Point[5] {
                    new Point(FromLeft, NodeOver.Bounds.Bottom - 4),
                    new Point(FromLeft, NodeOver.Bounds.Bottom + 4),
                    new Point(FromLeft + 4, NodeOver.Bounds.Bottom),
                    new Point(FromLeft + 4, NodeOver.Bounds.Bottom - 1),
                    new Point(FromLeft, NodeOver.Bounds.Bottom - 5) };
            Point[] RightTriangle = new Point[5] {
                    new Point(ToRight, NodeOver.Bounds.Bottom - 4),
                    new Point(ToRight, NodeOver.Bounds.Bottom + 4),
                    new Point(ToRight - 4, NodeOver.Bounds.Bottom),
                    new Point(ToRight - 4, NodeOver.Bounds.Bottom - 1),
                    new Point(ToRight, NodeOver.Bounds.Bottom - 5) };
            g.FillPolygon(Brushes.Black, LeftTriangle);
            g.FillPolygon(Brushes.Black, RightTriangle);
            g.DrawLine(new Pen(Color.Black, 2), new Point(FromLeft, NodeOver.Bounds.Bottom), new Point(ToRight, NodeOver.Bounds.Bottom));
        }// DrawLeafBottomPlaceholders
        /// <summary>
        /// Marker above a folder or project row; the geometry is the same as in
        /// DrawLeafTopPlaceholders.
        /// </summary>
        private void DrawFolderTopPlaceholders(TreeNode NodeOver)
        {
            Graphics g = treeProject.CreateGraphics();
            int indent = treeProject.ImageList.Images[NodeOver.ImageIndex].Size.Width + 8;
            int FromLeft = NodeOver.Bounds.Left - indent;
            int ToRight = treeProject.Width - 4;
            Point[] LeftTriangle = new Point[5] {
                    new Point(FromLeft, NodeOver.Bounds.Top - 4),
                    new Point(FromLeft, NodeOver.Bounds.Top + 4),
                    new Point(FromLeft + 4, NodeOver.Bounds.Y),
                    new Point(FromLeft + 4, NodeOver.Bounds.Top - 1),
                    new Point(FromLeft, NodeOver.Bounds.Top - 5) };
            Point[] RightTriangle = new Point[5] {
                    new Point(ToRight, NodeOver.Bounds.Top - 4),
                    new Point(ToRight, NodeOver.Bounds.Top + 4),
                    new Point(ToRight - 4, NodeOver.Bounds.Y),
                    new Point(ToRight - 4, NodeOver.Bounds.Top - 1),
                    new Point(ToRight, NodeOver.Bounds.Top - 5) };
            g.FillPolygon(Brushes.Black, LeftTriangle);
            g.FillPolygon(Brushes.Black, RightTriangle);
            g.DrawLine(new Pen(Color.Black, 2), new Point(FromLeft, NodeOver.Bounds.Top), new Point(ToRight, NodeOver.Bounds.Top));
        }// DrawFolderTopPlaceholders
        /// <summary>
        /// Marks "add into this folder" with a small shape just right of the node's text. The
        /// Refresh here clears older markers before drawing.
        /// </summary>
        private void DrawAddToFolderPlaceholder(TreeNode NodeOver)
        {
            Graphics g = treeProject.CreateGraphics();
            int FromLeft = NodeOver.Bounds.Right + 6;
            Point[] CenterTriangle = new Point[5] {
                    new Point(FromLeft, NodeOver.Bounds.Y + NodeOver.Bounds.Height / 2 + 4),
                    new Point(FromLeft , NodeOver.Bounds.Y + NodeOver.Bounds.Height / 2 + 4),
                    new Point(FromLeft - 4, NodeOver.Bounds.Y + NodeOver.Bounds.Height / 2),
                    new Point(FromLeft - 4, NodeOver.Bounds.Y + NodeOver.Bounds.Height / 2 - 1),
                    new Point(FromLeft, NodeOver.Bounds.Y + NodeOver.Bounds.Height / 2 - 5) };
            Refresh();
            g.FillPolygon(Brushes.Black, CenterTriangle);
        }// DrawAddToFolderPlaceholder
        #endregion

        #region drawing map
        /// <summary>
        /// Last drop path that was drawn. DragDrop reads it to find the target, and an empty value
        /// means there is no valid drop position.
        /// </summary>
        string NodeMap = "";
        /// <summary>
        /// Candidate path, built on each DragOver before it is compared with NodeMap.
        /// </summary>
        StringBuilder NewNodeMap = new StringBuilder(MAPSIZE);
        /// <summary>
        /// Builds the index path from the root down to tnNode, separated by "|"; for a drop below,
        /// the last index is one past the node. Example: a page at index 2 in folder 1 of project 0
        /// gives "0|1|3" below and "0|1|2" above. Returns the number of ancestors, which is 0 for a
        /// root node.
        /// </summary>
        private int SetNewNodeMap(TreeNode tnNode, Boolean boolBelowNode)
        {
            NewNodeMap.Length = 0;
            if (boolBelowNode)
            {
                NewNodeMap.Insert(0, tnNode.Index + 1);
            }
            else
            {
                NewNodeMap.Insert(0, tnNode.Index);
            }

            TreeNode tnCurNode = tnNode;
            int level = 0;
            while (tnCurNode.Parent != null)
            {
                tnCurNode = tnCurNode.Parent;
                if ((NewNodeMap.Length == 0) && (boolBelowNode != false))
                {
                    NewNodeMap.Insert(0, tnCurNode.Index + 1 + "|");
                }
                else
                {
                    NewNodeMap.Insert(0, tnCurNode.Index + "|");
                }
                level = level + 1;
            }
            return level;
        }// SetNewNodeMap

        /// <summary>
        /// Returns true when the new path equals the one already drawn; otherwise stores it as
        /// NodeMap and returns false. Callers therefore redraw only when the drop position actually
        /// changes, not on every mouse move.
        /// </summary>
        private Boolean SetMapsEqual()
        {
            if (NewNodeMap.ToString() == NodeMap)
                return true;
            else
            {
                NodeMap = NewNodeMap.ToString();
                return false;
            }
        }// SetMapsEqual
        #endregion

        /// <summary>
        /// Completes a drop from NodeMap: every part but the last selects a node going down from
        /// the roots, and the last part is the insert index under that node. Example: "0|1|3" walks
        /// to project 0, then its child 1, and inserts at index 3 there.
        /// </summary>
        private void treeProject_DragDrop(object sender, DragEventArgs e)
        {
            // The refresh erases the marker drawn during DragOver.
            this.Refresh();	// 描画クリア

            if (e.Data.GetDataPresent(typeof(TreeNode)) && NodeMap != "")
            {
                TreeNode dropTreeNode = (TreeNode)e.Data.GetData("System.Windows.Forms.TreeNode");

                string[] Nodes = NodeMap.Split('|');
                TreeNodeCollection curNodeCollection = treeProject.Nodes;
                TreeNode dropTargetNode = null;

                for (int i = 0; i < Nodes.Length - 1; i++)
                {
                    dropTargetNode = curNodeCollection[int.Parse(Nodes[i])];
                    curNodeCollection = dropTargetNode.Nodes;
                }

                int newNodeIndex = int.Parse(Nodes[Nodes.Length - 1]);

                NodeId dropNodeId = dropTreeNode.Tag as NodeId;
                NodeId dropTargetId = dropTargetNode.Tag as NodeId;
                NodeId dropProjectNameId = dropNodeId == null ? null : dropNodeId.GetParentProjectId();
                NodeId dropTargetProjectNameId = dropTargetId == null ? null : dropTargetId.GetParentProjectId();

                // The move is applied only when the dragged node and the target belong to the same
                // project.
                if (dropProjectNameId != null && dropTargetProjectNameId != null && dropProjectNameId.Equals(dropTargetProjectNameId))
                {
                    var dropNodeIdList = this.aryMoveTreeNode.Select(item => item.Tag as NodeId);
                    var dropIdList = dropNodeIdList.ToList();
                    string reasonString = "ノードの移動に失敗しました";
                    // CanMoveNode may replace reasonString, and MoveNode runs only if the check
                    // passed. If either one fails, the reason is shown and the tree is left
                    // unchanged.
                    if (!this.projectManager.CanMoveNode(dropIdList, dropTargetId, ref reasonString)
                        || !this.projectManager.MoveNode(dropIdList, dropTargetId))
                    {
                        Message.Error(reasonString);
                    }
                    else
                    {
                        // The tree changes only after the database move has succeeded; the order
                        // of the whole project is then saved.
                        this.MoveDraggedTreeNodes(e, dropTargetNode, newNodeIndex);
                        if(this.aryMoveTreeNode.Count > 0)
                        {
                            UpdateOrder();
                        }
                    }
                }
            }
            // 後処理
            aryMoveTreeNode.Clear();

            // Error marks are applied again to the rearranged nodes.
            CheckResultLeaderManager.MarkErrorPageNodes();
        }// treeProject_DragDrop

        /// <summary>
        /// Leaving the tree erases any marker.
        /// </summary>
        private void treeProject_DragLeave(object sender, EventArgs e)
        {
            this.Refresh();
        }// treeProject_DragLeave
        #endregion

        #region CustomTreeViewMultiSelectの描画処理

        // DrawModeプロパティをOwnerDrawText にしてから、このメソッドを呼び出します。
        // TreeViewの描画
        #region メモ
        // これを利用することで、TreeViewの左端からもツールチップがだせるようになります。
        // Text文字列の幅と高さを取得し、幅にはX方向の移動pixel数を高さにはY方向に移動した値が加算されているので、
        // 文字列の長さぶんだけその要素（ノード ）の長さが変更されているので、注意が必要です。
        // なおTreeViewの DrawModeプロパティは
        // TreeViewDrawMode.OwnerDrawText（ノードの表示を自分で行う。ただし、テキスト描画はシステムが行う）
        // で設定を行いました。
        // 違いの一例は以下のとおり
        // OwnerDrawText = ノードの表示を自分で行う。ただし、テキスト描画はシステムが行う。つまり変更出来るのは背景色とフォント
        // OwnerDraw = ノードの描画は自分で行う。つまりDevice Contextを取得して、文字列と文字列の背景色とを自分で描画しなければいけない。このモードにしないとBackGroundColorは取れない
        #endregion
        private void treeProject_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            #region　このノードにつかわれているフォント情報
            // A node without its own font uses the tree's font.
            Font nodeFont = e.Node.NodeFont ?? e.Node.TreeView.Font;
            #endregion

            #region このノードにつかわれている文字列幅とその高さとを長方形に格納する
            // 文字列幅はMeasureTextを利用して取得。
            // 高さは e.Boundsで取得。
            Size textSize = TextRenderer.MeasureText(e.Node.Text, nodeFont);
            // The background box is the measured text width plus 2 pixels, starting one pixel left
            // of the system bounds, at the row's full height.
            Rectangle textBounds = new Rectangle(e.Bounds.X - 1, e.Bounds.Y, textSize.Width + 2, e.Bounds.Height);
            #endregion

            #region 文字列の色・背景色
            // 文字色は、e.Node.ForeColor、背景色はe.Node.BackColorで取得されるが、
            // 取得される値はColor.Empty となっている。
            // よって　e.Node.ForeColor == Color.Empty　ならば TreeView　のForeColorプロパティを、
            //         e.Node.BackColor == Color.Empty　ならば TreeViwer のBackColorプロパティを用いています
            Color foreColor = e.Node.ForeColor;
            // Node colours are Color.Empty unless set, in which case the tree's colours are used;
            // the selected node replaces both with the system highlight colours.
            if (foreColor == Color.Empty) foreColor = e.Node.TreeView.ForeColor;
            // 選択ノードは反転表示
            if (e.Node == e.Node.TreeView.SelectedNode) foreColor = SystemColors.HighlightText;

            Color backColor = e.Node.BackColor;
            if (backColor == Color.Empty) backColor = e.Node.TreeView.BackColor;
            if (e.Node == e.Node.TreeView.SelectedNode) backColor = SystemColors.Highlight;
            #endregion

            // e.Graphics.DrawStringで背景色を設定できないので、別途背景色Rectangleを書いている
            using (SolidBrush backBrush = new SolidBrush(backColor))
            {
                // Filled before the text is drawn, so the text sits on the chosen background.
                e.Graphics.FillRectangle(backBrush, textBounds);
            }

            // 文字列の表示。DrawStringでなく、TextRendererを利用して表示する。
            // ColorプロパティをTextRendererのDrawTextメソッドに引数として渡す
            TextRenderer.DrawText(e.Graphics, e.Node.Text, nodeFont, textBounds,
                foreColor, TextFormatFlags.Default);
        }
        #endregion

        /// <summary>
        /// ノードをドラッグアンドドロップした結果を見た目に反映させるメソッド
        /// </summary>
        /// <param name="e">ドラッグアンドドロップのイベント引数</param>
        /// <param name="targetParentNode">ドロップ先の親ノード</param>
        /// <param name="targetNodeIndex">ドロップ先の親ノードに挿入する際のインデックス</param>
        private void MoveDraggedTreeNodes(DragEventArgs e, TreeNode targetParentNode, int targetNodeIndex)
        {
            // Applies a completed move to the tree. Each dragged node is cloned and inserted at
            // consecutive indices from targetNodeIndex in selection order; for example, three
            // nodes dropped at index 2 land at 2, 3 and 4. The first clone is selected, and the
            // dragged source nodes are removed only when the effect is Move.
            SystemManager.Instance.LOGGER.DebugFormat("移動対象　{0}個", aryMoveTreeNode.Count);
            foreach (TreeNode oldSelectedNode in this.aryMoveTreeNode)
            {
                TreeNode clonedNode = (TreeNode)oldSelectedNode.Clone();

                // 対象位置に挿入する。
                targetParentNode.Nodes.Insert(targetNodeIndex, clonedNode);
                targetNodeIndex++;

                // 最初のノードは、選択状態に持っていきます。
                if (oldSelectedNode == this.aryMoveTreeNode.First())
                    treeProject.SelectedNode = clonedNode;
            }

            // ドラッグアンドドロップのeffectメンバがDragDropEffects.Move だった場合は、
            // ドラッグ元（oldSelectedNodeはTreeNode型のListオブジェクトを格納する）をノード削除
            if (e.Effect == DragDropEffects.Move)
            {
                foreach (TreeNode oldSelectedNode in this.aryMoveTreeNode)
                    oldSelectedNode.Remove();
            }

        }// MoveDraggedTreeNodes

        #region ページコピー処理
        private void menuPageCopy_Click(object sender, EventArgs e)
        {
            // Each copy replaces the previous list of copied ids.
            aryCopyId.Clear();

            TreeNode[] nodes = treeProject.SelectedNodes.ToArray();
            foreach (TreeNode node in nodes)
            {
                NodeId nodeId = node.Tag as NodeId;
                if (nodeId != null)
                {
                    aryCopyId.Add(nodeId);
                    // The current work database path is recorded so that a later paste knows which
                    // database the copied pages came from.
                    copyDwgDBPath = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
                }
            }
        }// menuPageCopy_Click

        /// <summary>
        /// Source database of the last copy, passed to CopyPages.
        /// </summary>
        string copyDwgDBPath = null;
        /// <summary>
        /// Pastes the copied pages. Pasting onto a page targets its parent. The manager copies the
        /// pages and reports the new ids, which are added to the tree before the project order is
        /// saved.
        /// </summary>
        private void PagePastEvent(object sender, EventArgs e)
        {
            if (aryCopyId.Count <= 0)
            {
                return;
            }
            TreeNode selectNode = treeProject.SelectedNode;
            NodeId selectId = selectNode.Tag as NodeId;
            if (selectId != null && selectId.Type == NodeId.NodeObjectType.Page)
            {
                selectNode = selectNode.Parent;
                selectId = selectNode.Tag as NodeId;
            }
            if (selectId == null)
            {
                return;
            }

            List<NodeId> createdId = new List<NodeId>();
            if (projectManager.CopyPages(selectId, aryCopyId, createdId, this.copyDwgDBPath))
            {
                foreach (NodeId id in createdId)
                {
                    treeProject.AddNodeId(selectNode, id);
                }
                UpdateOrder();
            }

        }

        /// <summary>
        /// プロジェクト名称変更
        /// </summary>
        private void StartLabelEditEvent(object sender, EventArgs e)
        {
            // BeginEdit starts in-place editing; the new text is validated in
            // treeProject_AfterLabelEdit.
            if (treeProject.SelectedNode != null)
            {
                treeProject.SelectedNode.BeginEdit();
            }
        }// StartLabelEditEvent
        #endregion

        #region 線番メソッド
        /// <summary>
        /// 線番を出力(DWGの図面要素を全て作成する)
        /// </summary>
        private void menuLineNoSetAllEvent(object sender, EventArgs e)
        {
            // Sends the command name, prefixed with an escape character and ended by a space, to
            // the active document; nothing happens without an active document. The other tool
            // handlers below follow the same pattern.
            var document = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if(document != null)
            {
                document.SendStringToExecute("\x1b" + "SenbanAllSet ", true, false, false);
            }
        }
        /// <summary>
        /// Clicks the Open menu item first to open the selected page, then sends the range command
        /// to the active document. menuPage_Opening enables this item only when exactly one node is
        /// selected.
        /// </summary>
        private void menuPagePutSenbanSel_Click(object sender, EventArgs e)
        {
            // ファイルを開く
            menuPageOpen.PerformClick();

            // ファイルの中で"線番を配置"コマンドを動かす
            var document = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if(document != null)
            {
                document.SendStringToExecute("\x1b" + "SenbanAutoSet ", true, false, false);
            }
        }// menuPagePutSenbanSel_Click

        /// <summary>
        /// Forwards the SenbanDelete command in the same way.
        /// </summary>
        private void menuLineNoDeleteEvent(object sender, EventArgs e)
        {
            var document = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if(document != null)
            {
                document.SendStringToExecute("\x1b" + "DeleteAllSenban ", true, false, false);
            }
        }// menuLineNoDeleteEvent

        /// <summary>
        /// Forwards the Senban reset command in the same way.
        /// </summary>
        private void menuLineNoResetEvent(object sender, EventArgs e)
        {
            var document = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if(document != null)
            {
                document.SendStringToExecute("\x1b" + "SenbanReset ", true, false, false);
            }
        }// menuLineNoResetEvent
        #endregion

        #region ツールを起動
        /// <summary>
        /// Forwards the report output command to the active document.
        /// </summary>
        private void ReportOutputEvent(object sender, EventArgs e)
        {
            var document = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if(document != null)
            {
                document.SendStringToExecute("\x1b" + "ReportOutput ", true, false, false);
            }
        }// ReportOutputEvent

        /// <summary>
        /// Forwards the consistency check command; its menu item is shown only in the PRO edition.
        /// </summary>
        private void CheckConsistencyEvent(object sender, EventArgs e)
        {
            var document = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if(document != null)
            {
                document.SendStringToExecute("\x1b" + "CheckConsistency ", true, false, false);
            }
        }// CheckConsistencyEvent

        /// <summary>
        /// 接点表作成
        /// </summary>
        private void ShowAllContactTablesEvent(object sender, EventArgs e)
        {
            // Forwards the contact table command to the active document.
            var doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.SendStringToExecute("\x1b" + "ShowAllContactTables ", true, false, false);
            }
        }// ShowAllContactTablesEvent

        /// <summary>
        /// XREFLINK更新
        /// </summary>
        private void UpdateXRefLinksEvent(object sender, EventArgs e)
        {
            // Forwards the XRef link update command; its menu items are shown only in the PRO
            // edition.
            var doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.SendStringToExecute("\x1b" + "UpdateXRefLinks ", true, false, false);
            }
        }// UpdateXRefLinksEvent


        /// <summary>
        /// 一括属性編集
        /// </summary>
        private void EditMultiSymbolsEvent(object sender, EventArgs e)
        {
            // Forwards the multi-symbol attribute editing command.
            var doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.SendStringToExecute("\x1b" + "EditMultiSymbols ", true, false, false);
            }
        }// EditMultiSymbolsEvent

        /// <summary>
        /// 一括線番編集
        /// </summary>
        private void EditMultiSenbanEvent(object sender, EventArgs e)
        {
            // Forwards the multi-Senban editing command.
            var doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.SendStringToExecute("\x1b" + "EditMultiSenban ", true, false, false);
            }
        }// EditMultiSenbanEvent


        /// <summary>
        /// 印刷
        /// </summary>
        private void PrintLayoutEvent(object sender, EventArgs e)
        {
            // Forwards the print layout command to the active document.
            var doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.SendStringToExecute("\x1b" + "PrintLayout ", true, false, false);
            }
        }// PrintLayout
        #endregion

        /// <summary>
        /// 一括処理
        /// </summary>
        public Tuple<string, List<NodeId>> BatchDlgSelectedNodeIds { get; set; }
        /// <summary>
        /// Before the batch dialog opens, the user must confirm the open files, and open pages of
        /// the current project are saved. The dialog receives the previous choice; on OK its
        /// project name and ids are kept for SelectedNodeIds(true).
        /// </summary>
        private void menuBatchEvent(object sender, EventArgs e)
        {
            if (ProjectMenuCommandUtils.ConfirmFileOpened() == false) {
                SystemManager.Instance.LOGGER.Info("キャンセルボタン押下、一括処理中断");
                return;
            }
            var opendPageCount = BatchSaveUtils.SaveOpenedPagesInCurrentProject();
            SystemManager.Instance.LOGGER.InfoFormat("オープン中図面保存 : count={0}", opendPageCount);

            var dlg = new FormBatch();
            dlg.PrevSelectedNodeIds = this.BatchDlgSelectedNodeIds;
            if (dlg.ShowDialog() == DialogResult.OK) {
                this.BatchDlgSelectedNodeIds = new Tuple<string, List<NodeId>>(dlg.ProjectName, dlg.SelectedNodeIds().ToList());
            }
        }// menuBatchEvent

        #region
        /// <summary>
        /// Searches only the root nodes' tags; deeper nodes are not searched, and when nothing
        /// matches the selection is left unchanged.
        /// </summary>
        public void SetSelectProjectNode(NodeId nodeId)
        {
            foreach (TreeNode item in treeProject.Nodes)
            {
                NodeId project = item.Tag as NodeId;
                if (project == null) continue;

                if (project.Equals(nodeId))
                {
                    treeProject.SelectedNode = item;
                    return;
                }
            }
        } // SetSelectProjectNode
        #endregion

        #region property
        public NodeId SelectedNodeId
        {
            get
            {
                // Delegates to the tree's helper for the id of the focused node.
                return this.treeProject.SelectedNodeId();
            }
        }

        /// <summary>
        /// Lazy iterator: the body runs only when the caller enumerates. With isBatch it yields the
        /// ids stored by the last confirmed batch dialog, so BatchDlgSelectedNodeIds must have been
        /// set. Otherwise it yields the ids of the selected tree nodes and skips untagged ones.
        /// </summary>
        public IEnumerable<NodeId> SelectedNodeIds(bool isBatch)
        {
            if (isBatch)
            {
                foreach (var id in this.BatchDlgSelectedNodeIds.Item2)
                {
                    yield return id;
                }
            }
            else
            {
                if(this.treeProject.SelectedNodes != null)
                {
                    foreach (TreeNode n in this.treeProject.SelectedNodes)
                    {
                        var id = n.Tag as NodeId;
                        if (id != null)
                        {
                            yield return id;
                        }
                    }
                }
            }
        }
        #endregion

        #region method

        /// <summary>
        /// プロジェクトツリーコントロールのノード作成
        /// </summary>
        /// <param name="name">選択状態にするプロジェクト名</param>
        private void CreateProjectTree(string name)
        {
            // Adds every project from the manager as a root node. The one whose text equals name
            // is selected and fully expanded; if several match, the last one wins.
            TreeNode openNode = null;
            foreach (NodeId id in projectManager.GetProjectIdList())
            {
                SystemManager.Instance.LOGGER.DebugFormat("{0}", id.Name);
                var prj = this.treeProject.AddNodeId(null, id);
                if(prj.Text == name)
                {
                    openNode = prj;
                }
            }
            if(openNode != null)
            {
                treeProject.SelectedNode = openNode;
                openNode.ExpandAll();
            }
        }// CreateProjectTree

        /// <summary>
        /// ツリー再描画
        /// </summary>
        public void Reload()
        {
            // Clears the view and the tree's own state, then rebuilds it and reselects the saved
            // project, as on load.
            treeProject.Nodes.Clear();
            treeProject.Reload();

            IniFile ini = new IniFile(IniFile.FileKind.User);
            string projectName = ini.GetValue(Name, treeProject.Name, "");
            CreateProjectTree(projectName);

        } // Reload
        #endregion

        #region ノード選択メソッド

        /// <summary>
        /// 同一のプロジェクトかつ同一の階層のみノード選択状態を保つ
        /// </summary>
        /// <param name="treeNode"></param>
        private void SelectedNodesMatch(TreeNode treeNode)
        {
            // Keeps only selected nodes with the clicked node's type in the same project. Example:
            // with two pages and one folder of project A selected, right-clicking a page leaves
            // the two pages. A clicked node without a NodeId empties the selection.
            List<TreeNode> matchTree = new List<TreeNode>();
            NodeId nodeId = treeNode.Tag as NodeId;
            if (nodeId != null)
            {
                NodeId nodeProject = nodeId.GetParentProjectId();
                List<TreeNode> treeNodes = treeProject.SelectedNodes;
                foreach (TreeNode node in treeNodes)
                {
                    NodeId tagid = node.Tag as NodeId;
                    if (tagid != null && tagid.Type == nodeId.Type && nodeProject.Equals(tagid.GetParentProjectId()))
                    {
                        matchTree.Add(node);
                    }
                }
            }
            treeProject.SelectedNodes = matchTree;
        }
        #endregion

        #region
        /// <summary>
        /// ノードの並び替え
        /// </summary>
        private void UpdateOrder()
        {
            // 選択ノード取得
            TreeNode selectNode = treeProject.SelectedNode;

            // Finds the project above the selected node, collects the ids of all its descendants
            // in tree order and passes them to the manager's UpdateOrder. Without a selection,
            // nothing is saved and a fatal entry is logged.
            if (selectNode != null)
            {
                SystemManager.Instance.LOGGER.DebugFormat("並び替え ノードIndex={0}", selectNode.Index);

                NodeId selectNodeId = selectNode.Tag as NodeId;

                TreeNode projectTreeNode = null;
                if (selectNodeId.Type == NodeId.NodeObjectType.Project)
                {
                    projectTreeNode = selectNode;
                }
                else
                {
                    projectTreeNode = selectNode.Parent;
                }

                NodeId projectNodeId = projectTreeNode.Tag as NodeId;

                // Climbs parent by parent until the project node is reached.
                while (projectNodeId.Type != NodeId.NodeObjectType.Project)
                {
                    projectTreeNode = projectTreeNode.Parent;
                    projectNodeId = projectTreeNode.Tag as NodeId;
                }

                List<NodeId> listNodeId = new List<NodeId>();
                treeProject.RecursiveTreeNodeChild(projectTreeNode, ref listNodeId);
                SystemManager.Instance.LOGGER.DebugFormat("ソート個数 {0}個", listNodeId.Count);

                projectManager.UpdateOrder(0, listNodeId.ToArray());

            }
            else
            {
                SystemManager.Instance.LOGGER.Fatal("並び替え失敗：選択ノードがない");
            }
        }// UpdateOrder

        /// <summary>
        /// プロジェクトから削除＆ファイル削除
        /// </summary>
        private void RemoveNodes( string msg, string dialogTitle, Func<List<NodeId>, bool> act )
        {
            // Shared by remove and delete. Every selected tagged node is checked, and one open
            // drawing aborts before confirmation. The dialog lists each name on its own line,
            // followed by msg. On OK the action runs, and only if it reports success are nodes
            // removed from the view and from DBTreeManager.
            ProjectNode prjNode = null;

            string selectName = "";
            List<NodeId> aryId = new List<NodeId>();
            List<TreeNode> treeNodes = treeProject.SelectedNodes;
            foreach (TreeNode treeNode in treeNodes)
            {
                NodeId nodeId = treeNode.Tag as NodeId;
                if (nodeId != null)
                {
                    SystemManager.Instance.LOGGER.DebugFormat("削除・除外対象 {0}({1})", nodeId.Name, nodeId.Type);
                    BaseNode node = nodeId.GetObject();
                    if (node != null)
                    {
                        if (node.isOpened())
                        {
                            Message.Error("DWGファイルを全て閉じてから実行して下さい。");
                            return;
                        }

                        selectName += string.Format("{0}\r\n", node.Name);
                        aryId.Add(nodeId);
                        if (nodeId.Type == NodeId.NodeObjectType.Project)
                        {
                            // When several projects are selected, prjNode keeps the last one.
                            prjNode = node as ProjectNode;
                        }
                    }
                }
            }
            selectName += msg;
            if (aryId.Count == 0)
            {
                Message.Error("削除対象がありません。");
                return;
            }

            DialogResult ans = MessageBox.Show(selectName, dialogTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
            if (ans != DialogResult.OK)
            {
                return;
            }

            if (!act(aryId))
            {
                return;
            }

            // 成功。画面から削除。
            foreach (var node in aryId)
            {
                // Nodes.Find matches on Name, so several nodes can share it; the one whose
                // FullPath equals the id's backslash-separated tree path is removed. A backslash
                // is the TreeView's default path separator.
                TreeNode[] nodes = treeProject.Nodes.Find(node.Name, true);
                var targetPages = nodes.Where(n => n.Tag.Equals(node));

                TreeNode target = nodes.FirstOrDefault(n => n.FullPath == node.GetTreeFullPath("\\"));
                if (target != null)
                {
                    target.Remove();
                }
            }
            // プロジェクトノードの場合は、プロジェクトノードを開放する
            if (prjNode != null)
            {
                // A removed project is released from DBTreeManager and from the tree, and the
                // SQLite connection pools are cleared.
                DBTreeManager.Instance.RemoveProject(prjNode);
                treeProject.RemoveNodeId(prjNode.Id);
                SQLiteConnection.ClearAllPools();
            }
            else
            {
                // For pages and folders, the project order is rewritten and the removed ids are
                // passed to DBTreeManager.RemovePages.
                UpdateOrder();
                DBTreeManager.Instance.RemovePages(aryId);
            }
        }

        /// <summary>
        /// Searches every level by Name and selects the first node whose id matches completely;
        /// when nothing matches, the selection is unchanged.
        /// </summary>
        public void SetSelectNode(NodeId nodeId)
        {
            TreeNode[] nodes = treeProject.Nodes.Find(nodeId.Name, true);
            var id = nodes.Where(n =>
            {
                var okI = n.Tag as NodeId;
                return ((okI != null) && okI.EqualsCompletely(nodeId));
            });

            if (id.Count() > 0)
            {
                treeProject.SelectedNode = id.First();
            }
        }
        /// <summary>
        /// Returns the number of highlighted pages, or -1 for null arguments, a missing project or
        /// an error, which is logged.
        /// </summary>
        public int SetWarningPageNodes(string projectName, IEnumerable<long> targetNodeIds)
        {
            try
            {
                if(projectName == null || targetNodeIds == null)
                {
                    return -1;
                }
                return this.InternalRefreshWarningPageNodes(projectName, targetNodeIds);
            }
            catch(Exception e) {
                SystemManager.Instance.LOGGER.Error(string.Format("ノード背景警戒色設定処理エラー : project={0}", projectName), e);
            }
            return -1;
        }
        private int InternalRefreshWarningPageNodes(string projectName, IEnumerable<long> targetNodeIds)
        {
            if (projectName == null || targetNodeIds == null)
            {
                return -1;
            }

            // The project is looked up among the root nodes by Name only.
            var targetProjects = this.treeProject.Nodes.Find(projectName, false);
            if (!targetProjects.Any())
            {
                return -1;
            }

            var targetProject = targetProjects.First();

            var targetCount = 0;
            var refreshTargetNodes = new List<TreeNode>();
            var rejectTargetNodes = new List<TreeNode>();
            {
                // Breadth-first walk through folders: every visited child is cleared of
                // highlighting, and pages whose Id is in the targets are highlighted. Example: a
                // project with folder F holding pages 10 and 11, and targets {11}: F, 10 and 11
                // are cleared, 11 is highlighted, and the result is 1. Children of pages are not
                // visited.
                var queue = new Queue<TreeNode>();

                queue.Enqueue(targetProject);

                while (queue.Any())
                {
                    var targetTreeNode = queue.Dequeue();
                    foreach(var node in targetTreeNode.Nodes)
                    {
                        var eachTargetTreeNode = node as TreeNode;
                        if(eachTargetTreeNode != null)
                        {
                            rejectTargetNodes.Add(eachTargetTreeNode);
                            var targetId = eachTargetTreeNode.Tag as NodeId;
                            if (targetId != null)
                            {
                                if(targetId.Type == NodeId.NodeObjectType.Folder)
                                {
                                    queue.Enqueue(eachTargetTreeNode);
                                }
                                else if(targetId.Type == NodeId.NodeObjectType.Page)
                                {
                                    if(targetNodeIds.Contains(targetId.Id))
                                    {
                                        refreshTargetNodes.Add(eachTargetTreeNode);
                                        targetCount ++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Highlights are removed before they are added, so a page that is in both lists ends
            // up highlighted.
            this.treeProject.RemoveHighlightNodes(rejectTargetNodes);
            this.treeProject.AddHighlightNodes(refreshTargetNodes);
            return targetCount;
        }
        
        /// <summary>
        /// For each selected page, and recursively every page below selected projects and folders,
        /// PageEditor.SetDrawingAtter is applied; the screen is updated once at the end.
        /// </summary>
        private void UpdateViewEvent(object sender, EventArgs e)
        {
            // 再帰的に処理を行う内部メソッド
            Action<List<TreeNode>> updatePage = null;
            updatePage = (nodes) =>
            {
                foreach(var node in nodes.ToArray())
                {
                    var targetId = node.Tag as NodeId;
                    if(targetId != null)
                    {
                        if(targetId.Type != NodeId.NodeObjectType.Page)
                        {
                            if(node.Nodes.Count > 0)
                            {
                                updatePage(node.Nodes.Cast<TreeNode>().ToList());
                            }
                        }
                        else
                        {
                            var page = targetId.GetObject() as PageNode;
                            if(page != null)
                            {
                                var editor = new PageEditor(targetId);
                                editor.SetDrawingAtter(page);
                            }
                        }
                    }
                }
            };

            updatePage(treeProject.SelectedNodes);
            Valrolio.Quavirel.ApplicationServices.Core.Application.UpdateScreen();
        }

        #endregion

        /// <summary>
        /// ツリー枠を再描画
        /// </summary>
        public void InvalidateTree()
        {
            // Repaints the tree without rebuilding its nodes.
            this.treeProject.Invalidate();
        }

        /// <summary>
        /// ツリー全ノード取得
        /// </summary>
        public List<TreeNode> GetAllNodes()
        {
            // Flattens the nodes of every level into a single list.
            return ControlUtility.GetAllNodes(this.treeProject.Nodes);
        }

        /// <summary>
        /// Lets the user reorder the pages of one parent by name or creation date. A project or
        /// folder is its own parent; for a page, its parent is used. Sorted pages go back into the
        /// slots that pages already occupied, so folders keep their positions.
        /// </summary>
        private void ProjectTreeSortEvent(object sender, EventArgs e)
        {
            TreeNode selectNode = treeProject.SelectedNode;

            if (selectNode != null)
            {
                NodeId nodeId = selectNode.Tag as NodeId;

                NodeId parentId = null;
                if (nodeId != null)
                {
                    // Narrows the multi-selection to the clicked node's type and project.
                    SelectedNodesMatch(selectNode);
                    switch (nodeId.Type)
                    {
                        case NodeId.NodeObjectType.Project:
                        case NodeId.NodeObjectType.Folder:
                            parentId = nodeId;
                            break;
                        case NodeId.NodeObjectType.Page:
                            parentId = nodeId.GetParentId();
                            break;
                    }
                }

                var objs = ControlUtility.GetAllNodes(this.treeProject.Nodes);
                var sortData = new List<SortData>();

                foreach (TreeNode tn in objs)
				{
                    var id = tn.Tag as NodeId;
                    if(id != null){
                        var idParentId = id.GetParentId();
                        if(id.Type == NodeId.NodeObjectType.Page)
                        {
                            // Pages without a parent id are included as well.
                            if(idParentId == null || idParentId.EqualsCompletely(parentId))
                            {
                                var page = id.GetObject() as PageNode;
                                if(page != null)
                                {
                                    var path = page.GetDwgFullPath();
                                    // The date offered for sorting is the DWG file's creation time
                                    // on disk.
                                    var datetime = File.GetCreationTime(path);
                                    sortData.Add(new SortData(tn.Text, datetime));
                                }
                            }
                        }
                    }
				}

                using (FormPageSort form = new FormPageSort("ページ名", "作成日時"))
                {
                    form.SortDatas = sortData;
                    if(form.ShowDialog() == DialogResult.OK)
                    {
                        var targetParent = objs.FirstOrDefault(x => parentId.EqualsCompletely(x.Tag));

                        var sels = new List<TreeNode>();

                        foreach(var item in form.SortDatas)
                        {
                            TreeNode itemTreeNode = null;
                            // Each sorted entry is matched back to a child by its text; if two
                            // children share a text, the first one is taken.
                            foreach (TreeNode tn in targetParent.Nodes)
                            {
                                var id = tn.Tag as NodeId;
                                if(id != null && tn.Text == item.Name)
                                {
                                    itemTreeNode = tn;
                                    break;
                                }
                            }

                            var itemNodeId = itemTreeNode.Tag as NodeId;
                            if(itemNodeId != null)
                            {
                                var page = itemNodeId.GetObject() as PageNode;
                                if(page != null)
                                {
                                    sels.Add(itemTreeNode);
                                }
                            }
                        }
                        // Example: pages at indices 1, 3 and 4, with folders at 0 and 2, sorted to
                        // C, A, B. All three are removed, then C goes to 1, A to 3 and B to 4;
                        // inserting in ascending index order restores exactly those slots.
                        var indexList = sels.Select(nd => nd.Index).ToList();
                        indexList.Sort();

                        sels.ForEach(nd => nd.Remove());
                        targetParent.BeginEdit();

                        for(var i = 0; i < sels.Count; i++)
                        {
                            var nd = sels[i];
                            var idx = indexList[i];

                            targetParent.Nodes.Insert(idx, nd);
                        }
                        targetParent.EndEdit(false);

                        // The new order is saved for the whole project.
                        UpdateOrder();
                    }
                }
            }
            return;
        }

        #region
        private void menuPage_Opening(object sender, CancelEventArgs e)
        {
            // Range placement needs exactly one selected node.
            if (treeProject.SelectedNodes == null || treeProject.SelectedNodes.Count != 1)
            {
                menuPagePutSenbanSel.Enabled = false;
            }
            else
            {
                menuPagePutSenbanSel.Enabled = true;
            }

            // The XRef link item is shown only in the PRO edition.
            bool pro = AppConstants.AppEdition == AppConstants.eEdition.PRO;
            menuPageUpdateXRefLinks.Visible = pro;
        }

        private void menuProject_Opening(object sender, CancelEventArgs e)
        {
            // The consistency check and XRef link items are shown only in the PRO edition.
            bool pro = AppConstants.AppEdition == AppConstants.eEdition.PRO;
            menuProjectCheck.Visible = pro;
            menuProjectCheck.Visible = pro;
            menuProjectUpdateXRefLinks.Visible = pro;
        }

        private void menuFolder_Opening(object sender, CancelEventArgs e)
        {
            // The folder menu's XRef link item is shown only in the PRO edition.
            bool pro = AppConstants.AppEdition == AppConstants.eEdition.PRO;
            menuFolderUpdateXRefLinks.Visible = pro;
        }
        #endregion
   }// UserCtrlProjectTree

}
