namespace EVNETO.GUI
{
    partial class UserCtrlProjectTree
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserCtrlProjectTree));
            this.menuNone = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuNodeAllExpand = new System.Windows.Forms.ToolStripMenuItem();
            this.menuNodeAllCollapse = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuNodeNewProject = new System.Windows.Forms.ToolStripMenuItem();
            this.container = new System.Windows.Forms.SplitContainer();
            this.treeProject = new EVNETO.GUI.Control.CustomTreeViewMultiSelect();
            this.imgThumbnail = new System.Windows.Forms.PictureBox();
            this.menuProject = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuProjectRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectSort = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.menuProjectNameChange = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectSave = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectClose = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.menuProjectAllExpand = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectAllCollapse = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.menuProjectPast = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator17 = new System.Windows.Forms.ToolStripSeparator();
            this.menuProjectUpdateView = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectSetting = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.menuProjectPutSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectDeleteSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectResetSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectEditAttribute = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectEditSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectUpdateXRefLinks = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectOutput = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectSetten = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectCheck = new System.Windows.Forms.ToolStripMenuItem();
            this.menuProjectPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.menuProjectBatch = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolder = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuFolderDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderSort = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.menuFolderNameChange = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderSave = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderClose = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.menuFolderExpande = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderCollapse = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.menuFolderPast = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator18 = new System.Windows.Forms.ToolStripSeparator();
            this.menuFolderUpdateView = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderSetting = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.menuFolderPutSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderDeleteSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderResetSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderEditAttribute = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderEditSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderUpdateXRefLinks = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderOutput = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderSetten = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFolderPrint = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPage = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuPageOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageOut = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageSort = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator14 = new System.Windows.Forms.ToolStripSeparator();
            this.menuPageChangeName = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageSave = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageClose = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator22 = new System.Windows.Forms.ToolStripSeparator();
            this.menuPageCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPagePast = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator13 = new System.Windows.Forms.ToolStripSeparator();
            this.menuPageSetting = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator16 = new System.Windows.Forms.ToolStripSeparator();
            this.menuPagePutSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPagePutSenbanSel = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageDeleteSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageResetSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageEditAttribute = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageEditSenban = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageUpdateXRefLinks = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageOutput = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPageSetten = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPagePrint = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.btnNewProject = new System.Windows.Forms.Button();
            this.btnNewFolder = new System.Windows.Forms.Button();
            this.btnNewPage = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.btnOpenProject = new System.Windows.Forms.Button();
            this.btnOpenPage = new System.Windows.Forms.Button();
            this.menuNone.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.container)).BeginInit();
            this.container.Panel1.SuspendLayout();
            this.container.Panel2.SuspendLayout();
            this.container.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgThumbnail)).BeginInit();
            this.menuProject.SuspendLayout();
            this.menuFolder.SuspendLayout();
            this.menuPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuNone
            // 
            this.menuNone.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuNodeAllExpand,
            this.menuNodeAllCollapse,
            this.toolStripSeparator1,
            this.menuNodeNewProject});
            this.menuNone.Name = "menuNone";
            this.menuNone.Size = new System.Drawing.Size(175, 76);
            // 
            // menuNodeAllExpand
            // 
            this.menuNodeAllExpand.Name = "menuNodeAllExpand";
            this.menuNodeAllExpand.Size = new System.Drawing.Size(174, 22);
            this.menuNodeAllExpand.Text = "すべて展開";
            this.menuNodeAllExpand.Click += new System.EventHandler(this.menuNodeAllExpand_Click);
            // 
            // menuNodeAllCollapse
            // 
            this.menuNodeAllCollapse.Name = "menuNodeAllCollapse";
            this.menuNodeAllCollapse.Size = new System.Drawing.Size(174, 22);
            this.menuNodeAllCollapse.Text = "すべて折りたたむ";
            this.menuNodeAllCollapse.Click += new System.EventHandler(this.menuNodeAllCollapse_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(171, 6);
            // 
            // menuNodeNewProject
            // 
            this.menuNodeNewProject.Name = "menuNodeNewProject";
            this.menuNodeNewProject.Size = new System.Drawing.Size(174, 22);
            this.menuNodeNewProject.Text = "新規プロジェクト作成";
            this.menuNodeNewProject.Click += new System.EventHandler(this.NewProjectEvent);
            // 
            // container
            // 
            this.container.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.container.Location = new System.Drawing.Point(0, 35);
            this.container.Name = "container";
            this.container.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // container.Panel1
            // 
            this.container.Panel1.Controls.Add(this.treeProject);
            // 
            // container.Panel2
            // 
            this.container.Panel2.Controls.Add(this.imgThumbnail);
            this.container.Size = new System.Drawing.Size(279, 533);
            this.container.SplitterDistance = 426;
            this.container.TabIndex = 6;
            // 
            // treeProject
            // 
            this.treeProject.AllowDrop = true;
            this.treeProject.ContextMenuStrip = this.menuNone;
            this.treeProject.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeProject.DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawText;
            this.treeProject.HideSelection = false;
            this.treeProject.HighlightNodeBackColor = System.Drawing.Color.LavenderBlush;
            this.treeProject.HighlightNodeForeColor = System.Drawing.Color.Red;
            this.treeProject.LabelEdit = true;
            this.treeProject.Location = new System.Drawing.Point(0, 0);
            this.treeProject.Name = "treeProject";
            this.treeProject.SelectedNodes = ((System.Collections.Generic.List<System.Windows.Forms.TreeNode>)(resources.GetObject("treeProject.SelectedNodes")));
            this.treeProject.Size = new System.Drawing.Size(279, 426);
            this.treeProject.TabIndex = 0;
            this.treeProject.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeProject_BeforeLabelEdit);
            this.treeProject.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.treeProject_AfterLabelEdit);
            this.treeProject.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeProject_AfterExpand);
            this.treeProject.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.treeProject_DrawNode);
            this.treeProject.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeProject_ItemDrag);
            this.treeProject.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeProject_BeforeSelect);
            this.treeProject.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeProject_AfterSelect);
            this.treeProject.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeProject_DragDrop);
            this.treeProject.DragOver += new System.Windows.Forms.DragEventHandler(this.treeProject_DragOver);
            this.treeProject.DragLeave += new System.EventHandler(this.treeProject_DragLeave);
            this.treeProject.DoubleClick += new System.EventHandler(this.OpenDwgEvent);
            this.treeProject.MouseDown += new System.Windows.Forms.MouseEventHandler(this.treeProject_MouseDown);
            this.treeProject.MouseLeave += new System.EventHandler(this.treeProject_MouseLeave);
            this.treeProject.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeProject_MouseUp);
            // 
            // imgThumbnail
            // 
            this.imgThumbnail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.imgThumbnail.Location = new System.Drawing.Point(0, 0);
            this.imgThumbnail.Name = "imgThumbnail";
            this.imgThumbnail.Size = new System.Drawing.Size(279, 103);
            this.imgThumbnail.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.imgThumbnail.TabIndex = 0;
            this.imgThumbnail.TabStop = false;
            // 
            // menuProject
            // 
            this.menuProject.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuProjectRemove,
            this.menuProjectDelete,
            this.menuProjectSort,
            this.toolStripSeparator6,
            this.menuProjectNameChange,
            this.menuProjectSave,
            this.menuProjectClose,
            this.toolStripSeparator2,
            this.menuProjectAllExpand,
            this.menuProjectAllCollapse,
            this.toolStripSeparator3,
            this.menuProjectPast,
            this.toolStripSeparator17,
            this.menuProjectUpdateView,
            this.menuProjectSetting,
            this.toolStripSeparator4,
            this.menuProjectPutSenban,
            this.menuProjectDeleteSenban,
            this.menuProjectResetSenban,
            this.menuProjectEditAttribute,
            this.menuProjectEditSenban,
            this.menuProjectUpdateXRefLinks,
            this.menuProjectOutput,
            this.menuProjectSetten,
            this.menuProjectCheck,
            this.menuProjectPrint,
            this.toolStripSeparator5,
            this.menuProjectBatch});
            this.menuProject.Name = "menuProject";
            this.menuProject.Size = new System.Drawing.Size(206, 524);
            this.menuProject.Opening += new System.ComponentModel.CancelEventHandler(this.menuProject_Opening);
            // 
            // menuProjectRemove
            // 
            this.menuProjectRemove.Name = "menuProjectRemove";
            this.menuProjectRemove.Size = new System.Drawing.Size(205, 22);
            this.menuProjectRemove.Text = "プロジェクトから除外";
            this.menuProjectRemove.Click += new System.EventHandler(this.ProjectTreeRemoveEvent);
            // 
            // menuProjectDelete
            // 
            this.menuProjectDelete.Name = "menuProjectDelete";
            this.menuProjectDelete.Size = new System.Drawing.Size(205, 22);
            this.menuProjectDelete.Text = "削除";
            this.menuProjectDelete.Click += new System.EventHandler(this.ProjectTreeDeleteEvent);
            // 
            // menuProjectSort
            // 
            this.menuProjectSort.Name = "menuProjectSort";
            this.menuProjectSort.Size = new System.Drawing.Size(205, 22);
            this.menuProjectSort.Text = "ページ並び替え";
            this.menuProjectSort.Click += new System.EventHandler(this.ProjectTreeSortEvent);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(202, 6);
            // 
            // menuProjectNameChange
            // 
            this.menuProjectNameChange.Name = "menuProjectNameChange";
            this.menuProjectNameChange.Size = new System.Drawing.Size(205, 22);
            this.menuProjectNameChange.Text = "名前変更";
            this.menuProjectNameChange.Click += new System.EventHandler(this.StartLabelEditEvent);
            // 
            // menuProjectSave
            // 
            this.menuProjectSave.Name = "menuProjectSave";
            this.menuProjectSave.Size = new System.Drawing.Size(205, 22);
            this.menuProjectSave.Text = "図面保存";
            this.menuProjectSave.Click += new System.EventHandler(this.SaveDwgEvent);
            // 
            // menuProjectClose
            // 
            this.menuProjectClose.Name = "menuProjectClose";
            this.menuProjectClose.Size = new System.Drawing.Size(205, 22);
            this.menuProjectClose.Text = "図面破棄終了";
            this.menuProjectClose.Click += new System.EventHandler(this.CloseDwgEvent);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(202, 6);
            // 
            // menuProjectAllExpand
            // 
            this.menuProjectAllExpand.Name = "menuProjectAllExpand";
            this.menuProjectAllExpand.Size = new System.Drawing.Size(205, 22);
            this.menuProjectAllExpand.Text = "すべて展開";
            this.menuProjectAllExpand.Click += new System.EventHandler(this.ProjectTreeAllExpand);
            // 
            // menuProjectAllCollapse
            // 
            this.menuProjectAllCollapse.Name = "menuProjectAllCollapse";
            this.menuProjectAllCollapse.Size = new System.Drawing.Size(205, 22);
            this.menuProjectAllCollapse.Text = "すべて折りたたむ";
            this.menuProjectAllCollapse.Click += new System.EventHandler(this.ProjectTreeAllCollapse);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(202, 6);
            // 
            // menuProjectPast
            // 
            this.menuProjectPast.Name = "menuProjectPast";
            this.menuProjectPast.Size = new System.Drawing.Size(205, 22);
            this.menuProjectPast.Text = "貼り付け";
            this.menuProjectPast.Click += new System.EventHandler(this.PagePastEvent);
            // 
            // toolStripSeparator17
            // 
            this.toolStripSeparator17.Name = "toolStripSeparator17";
            this.toolStripSeparator17.Size = new System.Drawing.Size(202, 6);
            // 
            // menuProjectUpdateView
            // 
            this.menuProjectUpdateView.Name = "menuProjectUpdateView";
            this.menuProjectUpdateView.Size = new System.Drawing.Size(205, 22);
            this.menuProjectUpdateView.Text = "プロジェクトの表題欄を更新";
            this.menuProjectUpdateView.Click += new System.EventHandler(this.UpdateViewEvent);
            // 
            // menuProjectSetting
            // 
            this.menuProjectSetting.Name = "menuProjectSetting";
            this.menuProjectSetting.Size = new System.Drawing.Size(205, 22);
            this.menuProjectSetting.Text = "プロジェクト設定";
            this.menuProjectSetting.Click += new System.EventHandler(this.EditEvent);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(202, 6);
            // 
            // menuProjectPutSenban
            // 
            this.menuProjectPutSenban.Name = "menuProjectPutSenban";
            this.menuProjectPutSenban.Size = new System.Drawing.Size(205, 22);
            this.menuProjectPutSenban.Text = "一括線番配置";
            this.menuProjectPutSenban.Click += new System.EventHandler(this.menuLineNoSetAllEvent);
            // 
            // menuProjectDeleteSenban
            // 
            this.menuProjectDeleteSenban.Name = "menuProjectDeleteSenban";
            this.menuProjectDeleteSenban.Size = new System.Drawing.Size(205, 22);
            this.menuProjectDeleteSenban.Text = "線番削除";
            this.menuProjectDeleteSenban.Click += new System.EventHandler(this.menuLineNoDeleteEvent);
            // 
            // menuProjectResetSenban
            // 
            this.menuProjectResetSenban.Name = "menuProjectResetSenban";
            this.menuProjectResetSenban.Size = new System.Drawing.Size(205, 22);
            this.menuProjectResetSenban.Text = "線番リセット";
            this.menuProjectResetSenban.Click += new System.EventHandler(this.menuLineNoResetEvent);
            // 
            // menuProjectEditAttribute
            // 
            this.menuProjectEditAttribute.Name = "menuProjectEditAttribute";
            this.menuProjectEditAttribute.Size = new System.Drawing.Size(205, 22);
            this.menuProjectEditAttribute.Text = "一括属性編集";
            this.menuProjectEditAttribute.Click += new System.EventHandler(this.EditMultiSymbolsEvent);
            // 
            // menuProjectEditSenban
            // 
            this.menuProjectEditSenban.Name = "menuProjectEditSenban";
            this.menuProjectEditSenban.Size = new System.Drawing.Size(205, 22);
            this.menuProjectEditSenban.Text = "一括線番編集";
            this.menuProjectEditSenban.Click += new System.EventHandler(this.EditMultiSenbanEvent);
            // 
            // menuProjectUpdateXRefLinks
            // 
            this.menuProjectUpdateXRefLinks.Name = "menuProjectUpdateXRefLinks";
            this.menuProjectUpdateXRefLinks.Size = new System.Drawing.Size(205, 22);
            this.menuProjectUpdateXRefLinks.Text = "XREFLINK更新";
            this.menuProjectUpdateXRefLinks.Click += new System.EventHandler(this.UpdateXRefLinksEvent);
            // 
            // menuProjectOutput
            // 
            this.menuProjectOutput.Name = "menuProjectOutput";
            this.menuProjectOutput.Size = new System.Drawing.Size(205, 22);
            this.menuProjectOutput.Text = "帳票出力";
            this.menuProjectOutput.Click += new System.EventHandler(this.ReportOutputEvent);
            // 
            // menuProjectSetten
            // 
            this.menuProjectSetten.Name = "menuProjectSetten";
            this.menuProjectSetten.Size = new System.Drawing.Size(205, 22);
            this.menuProjectSetten.Text = "接点表作成";
            this.menuProjectSetten.Click += new System.EventHandler(this.ShowAllContactTablesEvent);
            // 
            // menuProjectCheck
            // 
            this.menuProjectCheck.Name = "menuProjectCheck";
            this.menuProjectCheck.Size = new System.Drawing.Size(205, 22);
            this.menuProjectCheck.Text = "整合性チェック";
            this.menuProjectCheck.Click += new System.EventHandler(this.CheckConsistencyEvent);
            // 
            // menuProjectPrint
            // 
            this.menuProjectPrint.Name = "menuProjectPrint";
            this.menuProjectPrint.Size = new System.Drawing.Size(205, 22);
            this.menuProjectPrint.Text = "印刷";
            this.menuProjectPrint.Click += new System.EventHandler(this.PrintLayoutEvent);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(202, 6);
            // 
            // menuProjectBatch
            // 
            this.menuProjectBatch.Name = "menuProjectBatch";
            this.menuProjectBatch.Size = new System.Drawing.Size(205, 22);
            this.menuProjectBatch.Text = "一括処理";
            this.menuProjectBatch.Click += new System.EventHandler(this.menuBatchEvent);
            // 
            // menuFolder
            // 
            this.menuFolder.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFolderDelete,
            this.menuFolderSort,
            this.toolStripSeparator7,
            this.menuFolderNameChange,
            this.menuFolderSave,
            this.menuFolderClose,
            this.toolStripSeparator8,
            this.menuFolderExpande,
            this.menuFolderCollapse,
            this.toolStripSeparator9,
            this.menuFolderPast,
            this.toolStripSeparator18,
            this.menuFolderUpdateView,
            this.menuFolderSetting,
            this.toolStripSeparator10,
            this.menuFolderPutSenban,
            this.menuFolderDeleteSenban,
            this.menuFolderResetSenban,
            this.menuFolderEditAttribute,
            this.menuFolderEditSenban,
            this.menuFolderUpdateXRefLinks,
            this.menuFolderOutput,
            this.menuFolderSetten,
            this.menuFolderPrint});
            this.menuFolder.Name = "menuFolder";
            this.menuFolder.Size = new System.Drawing.Size(196, 474);
            this.menuFolder.Opening += new System.ComponentModel.CancelEventHandler(this.menuFolder_Opening);
            // 
            // menuFolderDelete
            // 
            this.menuFolderDelete.Name = "menuFolderDelete";
            this.menuFolderDelete.Size = new System.Drawing.Size(195, 22);
            this.menuFolderDelete.Text = "削除";
            this.menuFolderDelete.Click += new System.EventHandler(this.ProjectTreeDeleteEvent);
            // 
            // menuFolderSort
            // 
            this.menuFolderSort.Name = "menuFolderSort";
            this.menuFolderSort.Size = new System.Drawing.Size(195, 22);
            this.menuFolderSort.Text = "ページ並び替え";
            this.menuFolderSort.Click += new System.EventHandler(this.ProjectTreeSortEvent);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(192, 6);
            // 
            // menuFolderNameChange
            // 
            this.menuFolderNameChange.Name = "menuFolderNameChange";
            this.menuFolderNameChange.Size = new System.Drawing.Size(195, 22);
            this.menuFolderNameChange.Text = "名前変更";
            this.menuFolderNameChange.Click += new System.EventHandler(this.StartLabelEditEvent);
            // 
            // menuFolderSave
            // 
            this.menuFolderSave.Name = "menuFolderSave";
            this.menuFolderSave.Size = new System.Drawing.Size(195, 22);
            this.menuFolderSave.Text = "図面保存";
            this.menuFolderSave.Click += new System.EventHandler(this.SaveDwgEvent);
            // 
            // menuFolderClose
            // 
            this.menuFolderClose.Name = "menuFolderClose";
            this.menuFolderClose.Size = new System.Drawing.Size(195, 22);
            this.menuFolderClose.Text = "図面破棄終了";
            this.menuFolderClose.Click += new System.EventHandler(this.CloseDwgEvent);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(192, 6);
            // 
            // menuFolderExpande
            // 
            this.menuFolderExpande.Name = "menuFolderExpande";
            this.menuFolderExpande.Size = new System.Drawing.Size(195, 22);
            this.menuFolderExpande.Text = "すべて展開";
            this.menuFolderExpande.Click += new System.EventHandler(this.ProjectTreeAllExpand);
            // 
            // menuFolderCollapse
            // 
            this.menuFolderCollapse.Name = "menuFolderCollapse";
            this.menuFolderCollapse.Size = new System.Drawing.Size(195, 22);
            this.menuFolderCollapse.Text = "すべて折りたたむ";
            this.menuFolderCollapse.Click += new System.EventHandler(this.ProjectTreeAllCollapse);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(192, 6);
            // 
            // menuFolderPast
            // 
            this.menuFolderPast.Name = "menuFolderPast";
            this.menuFolderPast.Size = new System.Drawing.Size(195, 22);
            this.menuFolderPast.Text = "貼り付け";
            this.menuFolderPast.Click += new System.EventHandler(this.PagePastEvent);
            // 
            // toolStripSeparator18
            // 
            this.toolStripSeparator18.Name = "toolStripSeparator18";
            this.toolStripSeparator18.Size = new System.Drawing.Size(192, 6);
            // 
            // menuFolderUpdateView
            // 
            this.menuFolderUpdateView.Name = "menuFolderUpdateView";
            this.menuFolderUpdateView.Size = new System.Drawing.Size(195, 22);
            this.menuFolderUpdateView.Text = "プロジェクト表題欄を更新";
            this.menuFolderUpdateView.Click += new System.EventHandler(this.UpdateViewEvent);
            // 
            // menuFolderSetting
            // 
            this.menuFolderSetting.Name = "menuFolderSetting";
            this.menuFolderSetting.Size = new System.Drawing.Size(195, 22);
            this.menuFolderSetting.Text = "フォルダ設定";
            this.menuFolderSetting.Click += new System.EventHandler(this.EditEvent);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(192, 6);
            // 
            // menuFolderPutSenban
            // 
            this.menuFolderPutSenban.Name = "menuFolderPutSenban";
            this.menuFolderPutSenban.Size = new System.Drawing.Size(195, 22);
            this.menuFolderPutSenban.Text = "一括線番配置";
            this.menuFolderPutSenban.Click += new System.EventHandler(this.menuLineNoSetAllEvent);
            // 
            // menuFolderDeleteSenban
            // 
            this.menuFolderDeleteSenban.Name = "menuFolderDeleteSenban";
            this.menuFolderDeleteSenban.Size = new System.Drawing.Size(195, 22);
            this.menuFolderDeleteSenban.Text = "線番削除";
            this.menuFolderDeleteSenban.Click += new System.EventHandler(this.menuLineNoDeleteEvent);
            // 
            // menuFolderResetSenban
            // 
            this.menuFolderResetSenban.Name = "menuFolderResetSenban";
            this.menuFolderResetSenban.Size = new System.Drawing.Size(195, 22);
            this.menuFolderResetSenban.Text = "線番リセット";
            this.menuFolderResetSenban.Click += new System.EventHandler(this.menuLineNoResetEvent);
            // 
            // menuFolderEditAttribute
            // 
            this.menuFolderEditAttribute.Name = "menuFolderEditAttribute";
            this.menuFolderEditAttribute.Size = new System.Drawing.Size(195, 22);
            this.menuFolderEditAttribute.Text = "一括属性編集";
            this.menuFolderEditAttribute.Click += new System.EventHandler(this.EditMultiSymbolsEvent);
            // 
            // menuFolderEditSenban
            // 
            this.menuFolderEditSenban.Name = "menuFolderEditSenban";
            this.menuFolderEditSenban.Size = new System.Drawing.Size(195, 22);
            this.menuFolderEditSenban.Text = "一括線番編集";
            this.menuFolderEditSenban.Click += new System.EventHandler(this.EditMultiSenbanEvent);
            // 
            // menuFolderUpdateXRefLinks
            // 
            this.menuFolderUpdateXRefLinks.Name = "menuFolderUpdateXRefLinks";
            this.menuFolderUpdateXRefLinks.Size = new System.Drawing.Size(195, 22);
            this.menuFolderUpdateXRefLinks.Text = "XREFLINK更新";
            this.menuFolderUpdateXRefLinks.Click += new System.EventHandler(this.UpdateXRefLinksEvent);
            // 
            // menuFolderOutput
            // 
            this.menuFolderOutput.Name = "menuFolderOutput";
            this.menuFolderOutput.Size = new System.Drawing.Size(195, 22);
            this.menuFolderOutput.Text = "帳票出力";
            this.menuFolderOutput.Click += new System.EventHandler(this.ReportOutputEvent);
            // 
            // menuFolderSetten
            // 
            this.menuFolderSetten.Name = "menuFolderSetten";
            this.menuFolderSetten.Size = new System.Drawing.Size(195, 22);
            this.menuFolderSetten.Text = "接点表作成";
            this.menuFolderSetten.Click += new System.EventHandler(this.ShowAllContactTablesEvent);
            // 
            // menuFolderPrint
            // 
            this.menuFolderPrint.Name = "menuFolderPrint";
            this.menuFolderPrint.Size = new System.Drawing.Size(195, 22);
            this.menuFolderPrint.Text = "印刷";
            this.menuFolderPrint.Click += new System.EventHandler(this.PrintLayoutEvent);
            // 
            // menuPage
            // 
            this.menuPage.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuPageOpen,
            this.menuPageOut,
            this.menuPageDelete,
            this.menuPageSort,
            this.toolStripSeparator14,
            this.menuPageChangeName,
            this.menuPageSave,
            this.menuPageClose,
            this.toolStripSeparator22,
            this.menuPageCopy,
            this.menuPagePast,
            this.toolStripSeparator13,
            this.menuPageSetting,
            this.toolStripSeparator16,
            this.menuPagePutSenban,
            this.menuPagePutSenbanSel,
            this.menuPageDeleteSenban,
            this.menuPageResetSenban,
            this.menuPageEditAttribute,
            this.menuPageEditSenban,
            this.menuPageUpdateXRefLinks,
            this.menuPageOutput,
            this.menuPageSetten,
            this.menuPagePrint});
            this.menuPage.Name = "menuPage";
            this.menuPage.Size = new System.Drawing.Size(179, 468);
            this.menuPage.Opening += new System.ComponentModel.CancelEventHandler(this.menuPage_Opening);
            // 
            // menuPageOpen
            // 
            this.menuPageOpen.Name = "menuPageOpen";
            this.menuPageOpen.Size = new System.Drawing.Size(178, 22);
            this.menuPageOpen.Text = "開く";
            this.menuPageOpen.Click += new System.EventHandler(this.OpenDwgEvent);
            // 
            // menuPageOut
            // 
            this.menuPageOut.Name = "menuPageOut";
            this.menuPageOut.Size = new System.Drawing.Size(178, 22);
            this.menuPageOut.Text = "プロジェクトから除外";
            this.menuPageOut.Click += new System.EventHandler(this.ProjectTreeRemoveEvent);
            // 
            // menuPageDelete
            // 
            this.menuPageDelete.Name = "menuPageDelete";
            this.menuPageDelete.Size = new System.Drawing.Size(178, 22);
            this.menuPageDelete.Text = "削除";
            this.menuPageDelete.Click += new System.EventHandler(this.ProjectTreeDeleteEvent);
            // 
            // menuPageSort
            // 
            this.menuPageSort.Name = "menuPageSort";
            this.menuPageSort.Size = new System.Drawing.Size(178, 22);
            this.menuPageSort.Text = "ページ並び替え";
            this.menuPageSort.Click += new System.EventHandler(this.ProjectTreeSortEvent);
            // 
            // toolStripSeparator14
            // 
            this.toolStripSeparator14.Name = "toolStripSeparator14";
            this.toolStripSeparator14.Size = new System.Drawing.Size(175, 6);
            // 
            // menuPageChangeName
            // 
            this.menuPageChangeName.Name = "menuPageChangeName";
            this.menuPageChangeName.Size = new System.Drawing.Size(178, 22);
            this.menuPageChangeName.Text = "名前変更";
            this.menuPageChangeName.Click += new System.EventHandler(this.StartLabelEditEvent);
            // 
            // menuPageSave
            // 
            this.menuPageSave.Name = "menuPageSave";
            this.menuPageSave.Size = new System.Drawing.Size(178, 22);
            this.menuPageSave.Text = "図面保存";
            this.menuPageSave.Click += new System.EventHandler(this.SaveDwgEvent);
            // 
            // menuPageClose
            // 
            this.menuPageClose.Name = "menuPageClose";
            this.menuPageClose.Size = new System.Drawing.Size(178, 22);
            this.menuPageClose.Text = "図面破棄終了";
            this.menuPageClose.Click += new System.EventHandler(this.CloseDwgEvent);
            // 
            // toolStripSeparator22
            // 
            this.toolStripSeparator22.Name = "toolStripSeparator22";
            this.toolStripSeparator22.Size = new System.Drawing.Size(175, 6);
            // 
            // menuPageCopy
            // 
            this.menuPageCopy.Name = "menuPageCopy";
            this.menuPageCopy.Size = new System.Drawing.Size(178, 22);
            this.menuPageCopy.Text = "コピー";
            this.menuPageCopy.Click += new System.EventHandler(this.menuPageCopy_Click);
            // 
            // menuPagePast
            // 
            this.menuPagePast.Name = "menuPagePast";
            this.menuPagePast.Size = new System.Drawing.Size(178, 22);
            this.menuPagePast.Text = "貼り付け";
            this.menuPagePast.Click += new System.EventHandler(this.PagePastEvent);
            // 
            // toolStripSeparator13
            // 
            this.toolStripSeparator13.Name = "toolStripSeparator13";
            this.toolStripSeparator13.Size = new System.Drawing.Size(175, 6);
            // 
            // menuPageSetting
            // 
            this.menuPageSetting.Name = "menuPageSetting";
            this.menuPageSetting.Size = new System.Drawing.Size(178, 22);
            this.menuPageSetting.Text = "ページ設定";
            this.menuPageSetting.Click += new System.EventHandler(this.EditEvent);
            // 
            // toolStripSeparator16
            // 
            this.toolStripSeparator16.Name = "toolStripSeparator16";
            this.toolStripSeparator16.Size = new System.Drawing.Size(175, 6);
            // 
            // menuPagePutSenban
            // 
            this.menuPagePutSenban.Name = "menuPagePutSenban";
            this.menuPagePutSenban.Size = new System.Drawing.Size(178, 22);
            this.menuPagePutSenban.Text = "一括線番配置";
            this.menuPagePutSenban.Click += new System.EventHandler(this.menuLineNoSetAllEvent);
            // 
            // menuPagePutSenbanSel
            // 
            this.menuPagePutSenbanSel.Name = "menuPagePutSenbanSel";
            this.menuPagePutSenbanSel.Size = new System.Drawing.Size(178, 22);
            this.menuPagePutSenbanSel.Text = "一括線番配置(範囲)";
            this.menuPagePutSenbanSel.Click += new System.EventHandler(this.menuPagePutSenbanSel_Click);
            // 
            // menuPageDeleteSenban
            // 
            this.menuPageDeleteSenban.Name = "menuPageDeleteSenban";
            this.menuPageDeleteSenban.Size = new System.Drawing.Size(178, 22);
            this.menuPageDeleteSenban.Text = "線番削除";
            this.menuPageDeleteSenban.Click += new System.EventHandler(this.menuLineNoDeleteEvent);
            // 
            // menuPageResetSenban
            // 
            this.menuPageResetSenban.Name = "menuPageResetSenban";
            this.menuPageResetSenban.Size = new System.Drawing.Size(178, 22);
            this.menuPageResetSenban.Text = "線番リセット";
            this.menuPageResetSenban.Click += new System.EventHandler(this.menuLineNoResetEvent);
            // 
            // menuPageEditAttribute
            // 
            this.menuPageEditAttribute.Name = "menuPageEditAttribute";
            this.menuPageEditAttribute.Size = new System.Drawing.Size(178, 22);
            this.menuPageEditAttribute.Text = "一括属性編集";
            this.menuPageEditAttribute.Click += new System.EventHandler(this.EditMultiSymbolsEvent);
            // 
            // menuPageEditSenban
            // 
            this.menuPageEditSenban.Name = "menuPageEditSenban";
            this.menuPageEditSenban.Size = new System.Drawing.Size(178, 22);
            this.menuPageEditSenban.Text = "一括線番編集";
            this.menuPageEditSenban.Click += new System.EventHandler(this.EditMultiSenbanEvent);
            // 
            // menuPageUpdateXRefLinks
            // 
            this.menuPageUpdateXRefLinks.Name = "menuPageUpdateXRefLinks";
            this.menuPageUpdateXRefLinks.Size = new System.Drawing.Size(178, 22);
            this.menuPageUpdateXRefLinks.Text = "XREFLINK更新";
            this.menuPageUpdateXRefLinks.Click += new System.EventHandler(this.UpdateXRefLinksEvent);
            // 
            // menuPageOutput
            // 
            this.menuPageOutput.Name = "menuPageOutput";
            this.menuPageOutput.Size = new System.Drawing.Size(178, 22);
            this.menuPageOutput.Text = "帳票出力";
            this.menuPageOutput.Click += new System.EventHandler(this.ReportOutputEvent);
            // 
            // menuPageSetten
            // 
            this.menuPageSetten.Name = "menuPageSetten";
            this.menuPageSetten.Size = new System.Drawing.Size(178, 22);
            this.menuPageSetten.Text = "接点表作成";
            this.menuPageSetten.Click += new System.EventHandler(this.ShowAllContactTablesEvent);
            // 
            // menuPagePrint
            // 
            this.menuPagePrint.Name = "menuPagePrint";
            this.menuPagePrint.Size = new System.Drawing.Size(178, 22);
            this.menuPagePrint.Text = "印刷";
            this.menuPagePrint.Click += new System.EventHandler(this.PrintLayoutEvent);
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 5000;
            this.toolTip.InitialDelay = 100;
            this.toolTip.IsBalloon = true;
            this.toolTip.ReshowDelay = 100;
            // 
            // btnNewProject
            // 
            this.btnNewProject.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnNewProject.BackgroundImage")));
            this.btnNewProject.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnNewProject.Location = new System.Drawing.Point(1, 2);
            this.btnNewProject.Name = "btnNewProject";
            this.btnNewProject.Size = new System.Drawing.Size(32, 32);
            this.btnNewProject.TabIndex = 0;
            this.toolTip.SetToolTip(this.btnNewProject, "新規プロジェクト");
            this.btnNewProject.UseVisualStyleBackColor = true;
            this.btnNewProject.Click += new System.EventHandler(this.NewProjectEvent);
            // 
            // btnNewFolder
            // 
            this.btnNewFolder.BackgroundImage = global::EVNETO.Properties.Resources.NewFolder;
            this.btnNewFolder.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnNewFolder.Location = new System.Drawing.Point(32, 2);
            this.btnNewFolder.Name = "btnNewFolder";
            this.btnNewFolder.Size = new System.Drawing.Size(32, 32);
            this.btnNewFolder.TabIndex = 1;
            this.toolTip.SetToolTip(this.btnNewFolder, "新規フォルダ");
            this.btnNewFolder.UseVisualStyleBackColor = true;
            this.btnNewFolder.Click += new System.EventHandler(this.NewFolderEvent);
            // 
            // btnNewPage
            // 
            this.btnNewPage.BackgroundImage = global::EVNETO.Properties.Resources.NewPage;
            this.btnNewPage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnNewPage.Location = new System.Drawing.Point(63, 2);
            this.btnNewPage.Name = "btnNewPage";
            this.btnNewPage.Size = new System.Drawing.Size(32, 32);
            this.btnNewPage.TabIndex = 2;
            this.toolTip.SetToolTip(this.btnNewPage, "新規ページ");
            this.btnNewPage.UseVisualStyleBackColor = true;
            this.btnNewPage.Click += new System.EventHandler(this.NewPageEvent);
            // 
            // btnEdit
            // 
            this.btnEdit.BackgroundImage = global::EVNETO.Properties.Resources.EditPage;
            this.btnEdit.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnEdit.Location = new System.Drawing.Point(101, 2);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(32, 32);
            this.btnEdit.TabIndex = 3;
            this.toolTip.SetToolTip(this.btnEdit, "設定編集");
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.EditEvent);
            // 
            // btnOpenProject
            // 
            this.btnOpenProject.BackgroundImage = global::EVNETO.Properties.Resources.ImportProject;
            this.btnOpenProject.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnOpenProject.Location = new System.Drawing.Point(139, 2);
            this.btnOpenProject.Name = "btnOpenProject";
            this.btnOpenProject.Size = new System.Drawing.Size(32, 32);
            this.btnOpenProject.TabIndex = 4;
            this.toolTip.SetToolTip(this.btnOpenProject, "プロジェクトインポート");
            this.btnOpenProject.UseVisualStyleBackColor = true;
            this.btnOpenProject.Click += new System.EventHandler(this.OpenProjectEvent);
            // 
            // btnOpenPage
            // 
            this.btnOpenPage.BackgroundImage = global::EVNETO.Properties.Resources.ImportPage;
            this.btnOpenPage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnOpenPage.Location = new System.Drawing.Point(170, 2);
            this.btnOpenPage.Name = "btnOpenPage";
            this.btnOpenPage.Size = new System.Drawing.Size(32, 32);
            this.btnOpenPage.TabIndex = 5;
            this.toolTip.SetToolTip(this.btnOpenPage, "DWGインポート");
            this.btnOpenPage.UseVisualStyleBackColor = true;
            this.btnOpenPage.Click += new System.EventHandler(this.ImportPageEvent);
            // 
            // UserCtrlProjectTree
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.btnOpenPage);
            this.Controls.Add(this.btnOpenProject);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnNewPage);
            this.Controls.Add(this.btnNewFolder);
            this.Controls.Add(this.btnNewProject);
            this.Controls.Add(this.container);
            this.Font = new System.Drawing.Font("ＭＳ Ｐゴシック", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Name = "UserCtrlProjectTree";
            this.Size = new System.Drawing.Size(279, 568);
            this.Load += new System.EventHandler(this.UserCtrlProjectTree_Load);
            this.menuNone.ResumeLayout(false);
            this.container.Panel1.ResumeLayout(false);
            this.container.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.container)).EndInit();
            this.container.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.imgThumbnail)).EndInit();
            this.menuProject.ResumeLayout(false);
            this.menuFolder.ResumeLayout(false);
            this.menuPage.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer container;
        private System.Windows.Forms.ContextMenuStrip menuNone;
        private System.Windows.Forms.ToolStripMenuItem menuNodeAllExpand;
        private System.Windows.Forms.ToolStripMenuItem menuNodeAllCollapse;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem menuNodeNewProject;
        private System.Windows.Forms.ContextMenuStrip menuProject;
        private System.Windows.Forms.ToolStripMenuItem menuProjectRemove;
        private System.Windows.Forms.ToolStripMenuItem menuProjectDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem menuProjectAllExpand;
        private System.Windows.Forms.ToolStripMenuItem menuProjectAllCollapse;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem menuProjectUpdateView;
        private System.Windows.Forms.ToolStripMenuItem menuProjectOutput;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem menuProjectSetting;
        private System.Windows.Forms.ToolStripMenuItem menuProjectPutSenban;
        private System.Windows.Forms.ToolStripMenuItem menuProjectResetSenban;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ContextMenuStrip menuFolder;
        private System.Windows.Forms.ToolStripMenuItem menuFolderDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem menuFolderNameChange;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem menuFolderExpande;
        private System.Windows.Forms.ToolStripMenuItem menuFolderCollapse;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem menuFolderUpdateView;
        private System.Windows.Forms.ToolStripMenuItem menuFolderOutput;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripMenuItem menuFolderSetting;
        private System.Windows.Forms.ToolStripMenuItem menuFolderPutSenban;
        private System.Windows.Forms.ToolStripMenuItem menuFolderResetSenban;
        private System.Windows.Forms.ContextMenuStrip menuPage;
        private System.Windows.Forms.ToolStripMenuItem menuPageOpen;
        private System.Windows.Forms.ToolStripMenuItem menuPageOut;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator14;
        private System.Windows.Forms.ToolStripMenuItem menuPageCopy;
        private System.Windows.Forms.ToolStripMenuItem menuPagePast;
        private System.Windows.Forms.ToolStripMenuItem menuPageDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator13;
        private System.Windows.Forms.ToolStripMenuItem menuPageChangeName;
        private System.Windows.Forms.ToolStripMenuItem menuPageOutput;
        private System.Windows.Forms.ToolStripMenuItem menuPagePutSenban;
        private System.Windows.Forms.ToolStripMenuItem menuPageResetSenban;
        private System.Windows.Forms.PictureBox imgThumbnail;
        private System.Windows.Forms.Button btnNewProject;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator16;
        private System.Windows.Forms.ToolStripMenuItem menuPageSetting;
        private System.Windows.Forms.Button btnNewFolder;
        private System.Windows.Forms.Button btnNewPage;
        private System.Windows.Forms.Button btnEdit;
        private System.Windows.Forms.Button btnOpenProject;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.ToolStripMenuItem menuProjectPast;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator17;
        private System.Windows.Forms.ToolStripMenuItem menuFolderPast;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator18;
        private EVNETO.GUI.Control.CustomTreeViewMultiSelect treeProject;
        private System.Windows.Forms.ToolStripMenuItem menuProjectCheck;
        private System.Windows.Forms.ToolStripMenuItem menuProjectSetten;
        private System.Windows.Forms.ToolStripMenuItem menuFolderSetten;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator22;
        private System.Windows.Forms.ToolStripMenuItem menuPageSetten;
        private System.Windows.Forms.ToolStripMenuItem menuProjectUpdateXRefLinks;
        private System.Windows.Forms.ToolStripMenuItem menuFolderUpdateXRefLinks;
        private System.Windows.Forms.ToolStripMenuItem menuPageUpdateXRefLinks;
        private System.Windows.Forms.Button btnOpenPage;
        private System.Windows.Forms.ToolStripMenuItem menuProjectBatch;
        private System.Windows.Forms.ToolStripMenuItem menuPagePrint;
        private System.Windows.Forms.ToolStripMenuItem menuProjectPrint;
        private System.Windows.Forms.ToolStripMenuItem menuFolderPrint;
        private System.Windows.Forms.ToolStripMenuItem menuProjectDeleteSenban;
        private System.Windows.Forms.ToolStripMenuItem menuFolderDeleteSenban;
        private System.Windows.Forms.ToolStripMenuItem menuPageDeleteSenban;
        private System.Windows.Forms.ToolStripMenuItem menuProjectEditAttribute;
        private System.Windows.Forms.ToolStripMenuItem menuFolderEditAttribute;
        private System.Windows.Forms.ToolStripMenuItem menuPageEditAttribute;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem menuProjectNameChange;
        private System.Windows.Forms.ToolStripMenuItem menuProjectSave;
        private System.Windows.Forms.ToolStripMenuItem menuProjectClose;
        private System.Windows.Forms.ToolStripMenuItem menuFolderSave;
        private System.Windows.Forms.ToolStripMenuItem menuFolderClose;
        private System.Windows.Forms.ToolStripMenuItem menuPageSave;
        private System.Windows.Forms.ToolStripMenuItem menuPageClose;
        private System.Windows.Forms.ToolStripMenuItem menuProjectSort;
        private System.Windows.Forms.ToolStripMenuItem menuFolderSort;
        private System.Windows.Forms.ToolStripMenuItem menuPageSort;
        private System.Windows.Forms.ToolStripMenuItem menuPagePutSenbanSel;
        private System.Windows.Forms.ToolStripMenuItem menuProjectEditSenban;
        private System.Windows.Forms.ToolStripMenuItem menuFolderEditSenban;
        private System.Windows.Forms.ToolStripMenuItem menuPageEditSenban;
    }
}
