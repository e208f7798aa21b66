/*
 * Drives the project tree palette the way a user does, then checks the result in the project
 * database, on disk and in the host's open documents. The user steps are selecting nodes, clicking
 * named buttons and menu items, and answering the dialogs and message boxes those clicks raise.
 * Each UI step runs through HostSession.OnHost, and each dialog or message answer is registered
 * before the click that shows it, so the order of calls inside each lambda matters. Tree reads the
 * joined node and page tables, and Row, PageOrder and most assertions build on it. A second class
 * runs the page save commands through the session and counts the lines saved in each drawing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.Utility;
using EVNETO.GUI;
using EVNETO.ProjectObject;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>P2-P9: projects, folders and pages through the project tree palette.</summary>
    [Collection("Host")]
    public class ProjectTreeTests
    {
        private readonly HostSession session;

        /// <summary>
        /// xUnit passes in the HostSession shared by the Host collection, so every test here works
        /// against the same host. Tests in one collection do not run in parallel, but each test
        /// still has to leave the host usable for the next one.
        /// </summary>
        public ProjectTreeTests(HostSession session)
        {
            this.session = session;
        }


        /// <summary>
        /// Queries again on every call, so a table read before a UI action never shows that
        /// action's effect. The LEFT JOIN keeps project and folder rows, whose PageNo and SavePath
        /// come back as DBNull. Rows are sorted by OrderNo and then NodeId.
        /// </summary>
        private static DataTable Tree(TestProject p) =>
            ProjectSupport.Query(p.DbPath, "SELECT T.NodeId, T.NodeName, T.Kind, T.ParentNodeId, T.JogaiFlg, T.OrderNo, P.PageNo, P.SavePath FROM CONF_ProjectTree T LEFT JOIN CONF_StylePage P ON P.NodeId = T.NodeId ORDER BY T.OrderNo, T.NodeId");

        /// <summary>
        /// Single throws when no node or more than one node carries this name, so use it only for
        /// names that are unique in the project. The copy-and-paste check counts duplicates through
        /// Tree instead.
        /// </summary>
        private static DataRow Row(TestProject p, string name) => Tree(p).Rows.Cast<DataRow>().Single(r => (string)r["NodeName"] == name);

        /// <summary>
        /// The ?. returns null when no document is active instead of throwing, so tests can compare
        /// the result against an expected path.
        /// </summary>
        private static string ActivePath() => HostSession.OnHost(() => CoreApplication.DocumentManager.MdiActiveDocument?.Database.Filename);

        /// <summary>Adds a folder under the project through the new-folder button and its dialog.</summary>
        private static NodeId AddFolder(NodeId parent, string name)
        {
            // The FormSetting answer is registered before btnNewFolder is clicked, because that
            // click is what shows the dialog. The new folder is then looked up by type and name
            // among all tree nodes, and Single fails if the folder was not added or if two folders
            // with this name exist anywhere in the tree.
            return HostSession.OnHost(() =>
            {
                ProjectSupport.Select(parent);
                HostSession.AnswerDialog<FormSetting>(f =>
                {
                    f.txtFolderName.Text = name;
                    f.btnOK.PerformClick();
                });
                ProjectSupport.Click("btnNewFolder");
                // Nodes whose Tag is not a NodeId become null through the as cast and are filtered
                // out before the type and name checks.
                return ProjectSupport.Tree.GetAllNodes().Select(t => t.Tag as NodeId).Single(id => id != null && id.Type == NodeId.NodeObjectType.Folder && id.Name == name);
            });
        }

        /// <summary>
        /// Selects the project node and clicks its close item. Some tests call it right after
        /// creating a project so their pages start closed, and others call it at the end.
        /// </summary>
        private static void CloseAll(TestProject p)
        {
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.ProjectId);
                ProjectSupport.Click("menuProjectClose");
            });
        }

        // P2
        [Fact]
        public void NewFolderAndPageWithFrameFromTheTreeButtons()
        {
            // The last argument is the number of starting pages; other tests pass 2 or 3 and then
            // index p.Pages. With 0, the folder and page made below are the project's only
            // children.
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("New"), 0);
            Assert.True(File.Exists(p.DbPath));
            Assert.True(File.Exists(p.TemporaryDbPath));
            // Kind is 0 for the project row, 1 for a folder and 2 for a page. Convert.ToInt64
            // makes the comparison independent of the integer type the query returns.
            Assert.Equal(0L, Convert.ToInt64(Row(p, p.Project.Name)["Kind"]));

            NodeId folder = AddFolder(p.ProjectId, "F1");
            // Adding a folder node also creates a matching directory inside the project folder.
            Assert.True(Directory.Exists(Path.Combine(p.Folder, "F1")));
            DataRow folderRow = Row(p, "F1");
            Assert.Equal(1L, Convert.ToInt64(folderRow["Kind"]));

            PageNode page = null;
            // CollectingMessages gathers the text of every message box shown while the action
            // runs; the empty list asserted below means the page was created without complaint.
            List<string> messages = HostSession.OnHost(() => ProjectSupport.CollectingMessages(() =>
            {
                ProjectSupport.Select(folder);
                HostSession.AnswerDialog<FormSetting>(f =>
                {
                    f.txtPageName.Text = "101";
                    f.txtPageDiscript.Text = "Motor circuit";
                    f.txtZuwaku.Text = ProjectSupport.FramePath;
                    f.btnOK.PerformClick();
                });
                ProjectSupport.Click("btnNewPage");
                // The new page becomes the tree's selection, so its PageNode can be read back from
                // SelectedNodeId.
                page = (PageNode)ProjectSupport.Tree.SelectedNodeId.GetObject();
            }));
            Assert.Empty(messages);

            DataRow pageRow = Row(p, "101");
            Assert.Equal(2L, Convert.ToInt64(pageRow["Kind"]));
            Assert.Equal(folderRow["NodeId"], pageRow["ParentNodeId"]);
            // PageNo is 1 because this is the first page of a project that was created empty.
            Assert.Equal(1L, Convert.ToInt64(pageRow["PageNo"]));
            string dwg = Path.Combine(p.Folder, "F1", "101.dwg");
            Assert.Equal(dwg, page.GetDwgFullPath());
            Assert.True(File.Exists(dwg));
            // Creating the page also opens its drawing and makes it the active document.
            Assert.Equal(dwg, ActivePath());
            // the frame is in the page with the page's values in its title block
            var attributes = ProjectSupport.Attributes(dwg);
            // The page name and description typed into the dialog show up among the frame's
            // attribute values in the saved drawing.
            Assert.Contains("101", attributes.Values);
            Assert.Contains("Motor circuit", attributes.Values);
            CloseAll(p);
        }

        // P3
        [Fact]
        public void ImportProjectDbAndDrawingsAsPages()
        {
            // Two pages are created here so that two drawings can be imported into the target
            // project below.
            var source = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Src"), 2);
            CloseAll(source);
            // the project leaves the tree (its files stay), then comes back through the import button
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(source.ProjectId);
                // The confirmation answer must be registered before the remove click shows the
                // message box.
                ProjectSupport.AnswerMessage(DialogResult.OK);
                ProjectSupport.Click("menuProjectRemove");
            });
            // Removal drops the project from the manager, but its database file stays on disk,
            // which is what lets the import below reopen it.
            Assert.False(ProjectSupport.Manager.IsContainProject(source.Project.Name));
            HostSession.OnHost(() =>
            {
                // The file dialog is answered with the project's database path before
                // btnOpenProject shows that dialog.
                ProjectSupport.AnswerFileDialog(source.DbPath);
                ProjectSupport.Click("btnOpenProject");
            });
            Assert.True(ProjectSupport.Manager.IsContainProject(source.Project.Name));
            Assert.Contains(HostSession.OnHost(() => ProjectSupport.Tree.GetAllNodes().Select(n => n.Text).ToList()), n => n == source.Project.Name);

            // two drawings of that project come in as pages of another one, each through its page dialog
            var target = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Dst"), 0);
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(target.ProjectId);
                // Both drawing paths are returned from one file dialog, and AnswerDialogs accepts
                // a FormSetting for each of the two files with its default values.
                ProjectSupport.AnswerFileDialog(source.PagePath(0), source.PagePath(1));
                ProjectSupport.AnswerDialogs<FormSetting>(2, (f, i) => f.btnOK.PerformClick());
                ProjectSupport.Click("btnOpenPage");
            });
            // Exactly one node named 001 shows that the first file was imported once.
            Assert.Equal(1, Tree(target).Rows.Cast<DataRow>().Count(r => (string)r["NodeName"] == "001"));
            // the second file's dialog was answered as well
            Assert.True(File.Exists(Path.Combine(target.Folder, "001.dwg")));
            Assert.True(File.Exists(Path.Combine(target.Folder, "002.dwg")));
            // Because Tree sorts by OrderNo, the page numbers read in tree order are 1 and 2, with
            // no gap or repeat.
            Assert.Equal(new long[] { 1, 2 }, Tree(target).Rows.Cast<DataRow>().Where(r => Convert.ToInt64(r["Kind"]) == 2).Select(r => Convert.ToInt64(r["PageNo"])).ToArray());
            CloseAll(target);
        }
    
        /// <summary>
        /// Keeps only page rows (Kind 2) that are not removed (JogaiFlg 0) and returns their names
        /// by PageNo. For example, after the sort below, the result is Main, 001, 002.
        /// </summary>
        private static string[] PageOrder(TestProject p) =>
            Tree(p).Rows.Cast<DataRow>().Where(r => Convert.ToInt64(r["Kind"]) == 2 && Convert.ToInt64(r["JogaiFlg"]) == 0)
                .OrderBy(r => Convert.ToInt64(r["PageNo"])).Select(r => (string)r["NodeName"]).ToArray();

        private static TreeNode NodeOf(NodeId id) => ProjectSupport.NodeOf(id);

        /// <summary>
        /// Renames a node as the user does: the menu item 名前変更 starts the label edit, the new text is typed into the
        /// tree's edit box and the edit ends. Returns the texts of the message boxes shown.
        /// </summary>
        private static List<string> Rename(NodeId id, string label)
        {
            // Picks the rename menu item from the node type, so a page, folder or project can each
            // be renamed through the same path. Any other type falls through to the project item.
            return HostSession.OnHost(() => ProjectSupport.CollectingMessages(() =>
            {
                ProjectSupport.Select(id);
                string item = id.Type == NodeId.NodeObjectType.Page ? "menuPageChangeName" : id.Type == NodeId.NodeObjectType.Folder ? "menuFolderNameChange" : "menuProjectNameChange";
                ProjectSupport.Click(item);
                // The edit box is a non-public TreeView field reached by reflection. If that field
                // or the LabelEditFinished method is absent, GetField or GetMethod returns null
                // and the helper throws.
                var box = (System.Windows.Forms.Control)typeof(TreeView).GetField("edit_text_box", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ProjectSupport.TreeView);
                box.Text = label;
                // the edit box's "editing finished" (Enter or leaving it) ends the edit with its text
                typeof(TreeView).GetMethod("LabelEditFinished", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(ProjectSupport.TreeView, new object[] { box, EventArgs.Empty });
            }));
        }

        // P4, P8
        [Fact]
        public void EditSettingsAndUpdateTitleBlocks()
        {
            // Both pages are closed first so the settings dialogs and the title block update write
            // to drawings that are not open.
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Set"), 2);
            CloseAll(p);
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.Pages[0].Id);
                HostSession.AnswerDialog<FormSetting>(f =>
                {
                    f.txtPageDiscript.Text = "Power supply";
                    f.btnOK.PerformClick();
                });
                ProjectSupport.Click("menuPageSetting");
            });
            // The page description is saved to the database and also written to the IJPAGE_DESC
            // attribute of that page's drawing.
            Assert.Equal("Power supply", ProjectSupport.Manager.GetPage(p.DbPath, p.Pages[0].Id.Id).Description);
            Assert.Equal("Power supply", ProjectSupport.Attributes(p.PagePath(0))["IJPAGE_DESC"]);

            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.ProjectId);
                HostSession.AnswerDialog<FormSetting>(f =>
                {
                    f.txtProjectDiscript.Text = "Plant A";
                    f.btnOK.PerformClick();
                });
                ProjectSupport.Click("menuProjectSetting");
            });
            // The project description is checked through GetPathProject against the same database
            // path.
            Assert.Equal("Plant A", ProjectSupport.Manager.GetPathProject(p.DbPath).Description);

            // P8: the project's title block values go into every page under the selection
            Assert.NotEqual("Plant A", ProjectSupport.Attributes(p.PagePath(1))["IJPROJ_DESC"]);
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.ProjectId);
                ProjectSupport.Click("menuProjectUpdateView");
            });
            Assert.Equal("Plant A", ProjectSupport.Attributes(p.PagePath(0))["IJPROJ_DESC"]);
            Assert.Equal("Plant A", ProjectSupport.Attributes(p.PagePath(1))["IJPROJ_DESC"]);
            // The update leaves each page's own values alone; page 2 keeps 002 as its IJPAGE_NAME.
            Assert.Equal("002", ProjectSupport.Attributes(p.PagePath(1))["IJPAGE_NAME"]);
        }

        // P5
        [Fact]
        public void OpenSaveAndDiscardPagesFromTheMenu()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Open"), 2);
            CloseAll(p);
            // After CloseAll, neither page has an open document.
            Assert.Null(HostSession.OnHost(() => ProjectSupport.DocumentOf(p.Pages[0])));
            Assert.Null(HostSession.OnHost(() => ProjectSupport.DocumentOf(p.Pages[1])));

            // OpenPage returns the page's document, and that document becomes the active one.
            var doc = ProjectSupport.OpenPage(p.Pages[0]);
            Assert.NotNull(doc);
            Assert.Equal(p.PagePath(0), ActivePath());

            HostSession.OnHost(() =>
            {
                // One line is added and the page is saved from its menu, so the file holds one
                // line while the document stays open.
                ProjectSupport.AddLine(doc);
                ProjectSupport.Select(p.Pages[0].Id);
                ProjectSupport.Click("menuPageSave");
            });
            Assert.Equal(1, ProjectSupport.LineCount(p.PagePath(0)));
            Assert.NotNull(HostSession.OnHost(() => ProjectSupport.DocumentOf(p.Pages[0])));

            HostSession.OnHost(() =>
            {
                // A second line is added and the page is closed from the menu. The count stays at
                // 1, so the close did not save the change.
                ProjectSupport.AddLine(doc);
                ProjectSupport.Select(p.Pages[0].Id);
                ProjectSupport.Click("menuPageClose");
            });
            Assert.Null(HostSession.OnHost(() => ProjectSupport.DocumentOf(p.Pages[0])));
            Assert.Equal(1, ProjectSupport.LineCount(p.PagePath(0)));
        }

        // P6
        [Fact]
        public void RenameMoveSortCopyAndPaste()
        {
            // Three pages named 001, 002 and 003 are created, plus a folder Sub next to them under
            // the project.
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Move"), 3);
            CloseAll(p);
            NodeId folder = AddFolder(p.ProjectId, "Sub");

            // rename: the drawing file follows the name
            Assert.Empty(Rename(p.Pages[2].Id, "Main"));
            Assert.True(File.Exists(Path.Combine(p.Folder, "Main.dwg")));
            Assert.False(File.Exists(Path.Combine(p.Folder, "003.dwg")));
            Assert.Equal("Main.dwg", (string)Row(p, "Main")["SavePath"]);

            // move: page 002 dropped into the folder
            HostSession.OnHost(() =>
            {
                var tree = ProjectSupport.TreeView;
                TreeNode page = NodeOf(p.Pages[1].Id), target = NodeOf(folder);
                ProjectSupport.Select(p.Pages[1].Id);
                var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                // The drop is staged the way the control reads it: the private list of nodes being
                // moved holds just page 002, and NodeMap is built from the target folder's parent
                // index and its own index. For example, a project at index 0 with the folder at
                // index 3 gives "0|3|0".
                var moving = (List<TreeNode>)typeof(UserCtrlProjectTree).GetField("aryMoveTreeNode", flags).GetValue(ProjectSupport.Tree);
                moving.Clear();
                moving.Add(page);
                typeof(UserCtrlProjectTree).GetField("NodeMap", flags).SetValue(ProjectSupport.Tree, target.Parent.Index + "|" + target.Index + "|0");
                var args = new DragEventArgs(new DataObject(page), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move);
                // Control.OnDragDrop is protected, so it is invoked through reflection. It raises
                // the tree's DragDrop event with the staged state.
                typeof(System.Windows.Forms.Control).GetMethod("OnDragDrop", flags).Invoke(tree, new object[] { args });
            });
            // The move changes the database parent, moves the file into Sub, and rewrites SavePath
            // relative to the project folder.
            Assert.Equal(Row(p, "Sub")["NodeId"], Row(p, "002")["ParentNodeId"]);
            Assert.True(File.Exists(Path.Combine(p.Folder, "Sub", "002.dwg")));
            Assert.Equal(Path.Combine("Sub", "002.dwg"), (string)Row(p, "002")["SavePath"]);
            // the tree shows the page once, under the folder only
            var pageNodes = HostSession.OnHost(() => ControlUtility.GetAllNodes(NodeOf(p.ProjectId).Nodes).Where(t => p.Pages[1].Id.Equals(t.Tag)).ToList());
            Assert.Equal(folder, Assert.Single(pageNodes).Parent.Tag);

            // sort (FormPageSort): Main moves up before 001
            Assert.Equal(new[] { "001", "Main", "002" }, PageOrder(p));
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.ProjectId);
                HostSession.AnswerDialog<FormPageSort>(f =>
                {
                    var grid = ProjectSupport.ControlOf<DataGridView>(f, "gridSort");
                    // Making the Main row the current cell and then pressing Up moves it one
                    // place, ahead of 001, before OK applies the new order.
                    grid.CurrentCell = grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == "Main").Cells[0];
                    ProjectSupport.ControlOf<Button>(f, "btnUp").PerformClick();
                    ProjectSupport.ControlOf<Button>(f, "btnOK").PerformClick();
                });
                ProjectSupport.Click("menuProjectSort");
            });
            Assert.Equal(new[] { "Main", "001", "002" }, PageOrder(p));

            // copy 001 and paste it into the folder
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.Pages[0].Id);
                ProjectSupport.Click("menuPageCopy");
                ProjectSupport.Select(folder);
                ProjectSupport.Click("menuFolderPast");
            });
            // After pasting, two rows named 001 exist, so Row cannot be used here. One of them has
            // SavePath Sub\001.dwg, and PageOrder now counts four pages.
            var copies = Tree(p).Rows.Cast<DataRow>().Where(r => (string)r["NodeName"] == "001").ToList();
            Assert.Equal(2, copies.Count);
            Assert.Contains(copies, r => (string)r["SavePath"] == Path.Combine("Sub", "001.dwg"));
            Assert.True(File.Exists(Path.Combine(p.Folder, "Sub", "001.dwg")));
            Assert.Equal(4, PageOrder(p).Length);
        }

        [Fact]
        public void RenameRefusesDuplicateInvalidAndOpenPages()
        {
            // The project is left open after creation, so the first rename attempt hits an open
            // page and must be refused with the file still in place.
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Name"), 2);
            // the page is open
            Assert.Contains(Rename(p.Pages[1].Id, "X"), m => m.Contains("閉じてから"));
            Assert.True(File.Exists(p.PagePath(1)));
            CloseAll(p);
            // With the pages closed, a name that matches another page, a name containing '/', and
            // a project name already used by another project are each refused with their own
            // message.
            Assert.Contains(Rename(p.Pages[1].Id, "001"), m => m.Contains("同一ファイル名"));
            Assert.Contains(Rename(p.Pages[1].Id, "a/b"), m => m.Contains("使用禁止文字"));
            var other = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Other"), 0);
            Assert.Contains(Rename(p.ProjectId, other.Project.Name), m => m.Contains("同一プロジェクト名"));
            // None of the refused renames changed the page order or moved a file.
            Assert.Equal(new[] { "001", "002" }, PageOrder(p));
            Assert.True(File.Exists(p.PagePath(1)));
        }

        [Fact]
        public void PageDialogRefusesDuplicateAndInvalidNames()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Dup"), 1);
            // One dialog instance is tried three times. DialogResult is reset to None before each
            // OK, so a result still None after the click means the OK handler rejected the name.
            var refused = new List<bool>();
            List<string> messages = HostSession.OnHost(() => ProjectSupport.CollectingMessages(() =>
            {
                ProjectSupport.Select(p.ProjectId);
                HostSession.AnswerDialog<FormSetting>(f =>
                {
                    // The three names are a duplicate of the existing page, a name with a
                    // forbidden character, and an empty name.
                    foreach (string name in new[] { "001", "a/b", "" })
                    {
                        f.DialogResult = DialogResult.None;
                        f.txtPageName.Text = name;
                        f.btnOK.PerformClick();
                        refused.Add(f.DialogResult == DialogResult.None);
                    }
                    // Setting Cancel at the end closes the dialog without creating a page, which
                    // PageOrder confirms by still listing only 001.
                    f.DialogResult = DialogResult.Cancel;
                });
                ProjectSupport.Click("btnNewPage");
            }));
            Assert.Equal(new[] { true, true, true }, refused);
            Assert.Contains(messages, m => m.Contains("重複"));
            Assert.Contains(messages, m => m.Contains("使用禁止文字"));
            Assert.Contains(messages, m => m.Contains("ページ名を記入"));
            Assert.Equal(new[] { "001" }, PageOrder(p));
            CloseAll(p);
        }

        [Fact]
        public void NewProjectCopiesToppedFromTheChosenProject()
        {
            var source = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Top"), 0);
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(source.ProjectId);
                HostSession.AnswerDialog<FormSetting>(f =>
                {
                    // Checking the box and confirming stores the Topped flag in the project's
                    // StyleSymbol.
                    f.chkTopped.Checked = true;
                    f.btnOK.PerformClick();
                });
                ProjectSupport.Click("menuProjectSetting");
            });
            Assert.True(ProjectSupport.Manager.GetPathProject(source.DbPath).StyleSymbol.Topped);

            bool copied = false;
            HostSession.OnHost(() =>
            {
                HostSession.AnswerDialog<FormSetting>(f =>
                {
                    // In the new-project dialog, choosing an existing project is expected to copy
                    // its Topped setting into the checkbox. The value is captured before Cancel,
                    // so no project is created.
                    f.chkExistProject.Checked = true;
                    f.cmbExistProject.SelectedValue = source.DbPath;
                    copied = f.chkTopped.Checked;
                    f.btnCancel.PerformClick();
                });
                ProjectSupport.Click("btnNewProject");
            });
            Assert.True(copied);
            CloseAll(source);
        }

        // P7
        [Fact]
        public void RemoveFromProjectAndDelete()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Del"), 3);
            // an open page is neither removed nor deleted
            List<string> messages = HostSession.OnHost(() => ProjectSupport.CollectingMessages(() =>
            {
                // The project's pages are still open from creation, so the delete is refused with
                // a message and the file stays.
                ProjectSupport.Select(p.Pages[2].Id);
                ProjectSupport.Click("menuPageDelete");
            }));
            Assert.Contains(messages, m => m.Contains("閉じてから"));
            Assert.True(File.Exists(p.PagePath(2)));
            CloseAll(p);

            string removedPath = p.PagePath(0);
            // AnswerMessage both answers the coming confirmation and returns the text that was
            // shown, which is checked below.
            var confirm = HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.Pages[0].Id);
                var text = ProjectSupport.AnswerMessage(DialogResult.OK);
                ProjectSupport.Click("menuPageOut");
                return text;
            });
            Assert.Contains("除外", confirm.Value);
            DataRow removed = Row(p, "001");
            // Removal keeps the row, sets JogaiFlg to 1, and moves the drawing to a path under the
            // project folder that starts with __removed__.
            Assert.Equal(1L, Convert.ToInt64(removed["JogaiFlg"]));
            Assert.False(File.Exists(removedPath));
            Assert.True(File.Exists(Path.Combine(p.Folder, (string)removed["SavePath"])));
            Assert.StartsWith("__removed__", (string)removed["SavePath"]);

            string deletedPath = p.PagePath(1);
            // Delete, in contrast, drops the row and the drawing file together.
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.Pages[1].Id);
                ProjectSupport.AnswerMessage(DialogResult.OK);
                ProjectSupport.Click("menuPageDelete");
            });
            Assert.DoesNotContain(Tree(p).Rows.Cast<DataRow>(), r => (string)r["NodeName"] == "002");
            Assert.False(File.Exists(deletedPath));
            // the remaining page is numbered 1
            Assert.Equal(new[] { "003" }, PageOrder(p));
            // 003 started as page 3. After 001 is removed and 002 is deleted, it is renumbered to
            // 1.
            Assert.Equal(1L, Convert.ToInt64(Row(p, "003")["PageNo"]));
        }

        // P9
        [Fact]
        public void BatchDialogKeepsTheChosenPages()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Batch"), 3);
            // Page 001 gets an unsaved line before the batch dialog is opened.
            var doc = ProjectSupport.OpenPage(p.Pages[0]);
            HostSession.OnHost(() => ProjectSupport.AddLine(doc));
            var confirm = ProjectSupport.ChooseBatchPages(p, "001", "003");
            // open pages of the project were saved first
            Assert.Contains("保存", confirm.Value);
            // The batch dialog saves open pages of the project first, so the line is now in the
            // file.
            Assert.Equal(1, ProjectSupport.LineCount(p.PagePath(0)));
            // BatchDlgSelectedNodeIds pairs the project name with the chosen page ids. The names
            // are sorted before comparing because the order of the selection is not asserted.
            var chosen = HostSession.OnHost(() => ProjectSupport.Tree.BatchDlgSelectedNodeIds);
            Assert.Equal(p.Project.Name, chosen.Item1);
            Assert.Equal(new[] { "001", "003" }, chosen.Item2.Select(id => id.Name).OrderBy(n => n).ToArray());
            var pages = HostSession.OnHost(() => ProjectSupport.Manager.GetSelectedPages(true).Select(id => id.Id).ToList());
            // The manager returns the same two pages, 001 and 003; their ids are sorted on both
            // sides before comparing.
            Assert.Equal(new[] { p.Pages[0].Id.Id, p.Pages[2].Id.Id }, pages.OrderBy(i => i).ToArray());
            CloseAll(p);
        }

        [Fact]
        public void EditingAPageKeepsItsFramePath()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Frm"), 1);
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.Pages[0].Id);
                // Confirming the page dialog without changes must keep the frame path the page was
                // created with.
                HostSession.AnswerDialog<FormSetting>(f => f.btnOK.PerformClick());
                ProjectSupport.Click("menuPageSetting");
            });
            Assert.Equal(ProjectSupport.FramePath, ProjectSupport.Manager.GetPage(p.DbPath, p.Pages[0].Id.Id).ZuwakuPath);
            CloseAll(p);
        }

        [Fact]
        public void NewPageLeavesTheWireNumberHeightUnchanged()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Hgt"), 1);
            // TextHeight of the page's line number style stays 0 after the page is created.
            Assert.Equal(0, ProjectSupport.Manager.GetPage(p.DbPath, p.Pages[0].Id.Id).StyleLineNumber.TextHeight);
            CloseAll(p);
        }
    }

    /// <summary>P11: saving and closing many pages by command.</summary>
    [Collection("Host")]
    public class PageSaveCommandTests
    {
        private readonly HostSession session;

        /// <summary>
        /// xUnit passes in the HostSession shared by the Host collection; Run sends command text to
        /// the host.
        /// </summary>
        public PageSaveCommandTests(HostSession session)
        {
            this.session = session;
        }

        [Fact]
        public void BatchSaveAllSaveAndCloseAndDiscard()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Cmd"), 3);
            // Pages are open straight after creation, so each one has a document to add a line to.
            var docs = HostSession.OnHost(() => p.Pages.Select(ProjectSupport.DocumentOf).ToList());
            Assert.All(docs, Assert.NotNull);
            HostSession.OnHost(() => docs.ForEach(ProjectSupport.AddLine));

            // BatchSave: the pages selected in the tree
            HostSession.OnHost(() => ProjectSupport.Select(p.Pages[0].Id));
            // The trailing newline submits the command. With only page 001 selected, BatchSave
            // saves just that page, giving counts of 1, 0 and 0.
            session.Run("BatchSave\n");
            Assert.Equal(new[] { 1, 0, 0 }, Enumerable.Range(0, 3).Select(i => ProjectSupport.LineCount(p.PagePath(i))).ToArray());

            // BatchSaveAll: every open page
            session.Run("BatchSaveAll\n");
            Assert.Equal(new[] { 1, 1, 1 }, Enumerable.Range(0, 3).Select(i => ProjectSupport.LineCount(p.PagePath(i))).ToArray());

            // AllSave: all open pages again
            HostSession.OnHost(() => docs.ForEach(ProjectSupport.AddLine));
            // After one more line on each page, AllSave brings every count to 2.
            session.Run("AllSave\n");
            Assert.Equal(new[] { 2, 2, 2 }, Enumerable.Range(0, 3).Select(i => ProjectSupport.LineCount(p.PagePath(i))).ToArray());

            // AllCloseAndDiscard: closed, the last changes are lost
            HostSession.OnHost(() => docs.ForEach(ProjectSupport.AddLine));
            // AllCloseAndDiscard closes every page document and drops the third round of lines, so
            // the files keep 2 lines each.
            session.Run("AllCloseAndDiscard\n");
            Assert.All(HostSession.OnHost(() => p.Pages.Select(ProjectSupport.DocumentOf).ToList()), Assert.Null);
            Assert.Equal(new[] { 2, 2, 2 }, Enumerable.Range(0, 3).Select(i => ProjectSupport.LineCount(p.PagePath(i))).ToArray());
        }
    }
}
