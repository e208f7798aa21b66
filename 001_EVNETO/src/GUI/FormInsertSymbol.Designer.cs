using EVNETO.Common;
using EVNETO.GUI.Control;
using System.Windows.Forms;

namespace EVNETO.GUI
{
    partial class FormInsertSymbol
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInsertSymbol));
            this.treeView = new System.Windows.Forms.TreeView();
            this.imageIcon = new ImageList(this.components);
            this.lvSymbols = new CustomListView();
            this.ilSymbol = new System.Windows.Forms.ImageList(this.components);
            this.menuStrip = new MenuStrip();
            this.menuOpen = new ToolStripMenuItem();
            this.menuRemove = new ToolStripMenuItem();
            this.menuTreeExpand = new ToolStripMenuItem();
            this.menuSelectedTreeExpand = new ToolStripMenuItem();
            this.menuTreeClose = new ToolStripMenuItem();
            this.menuSymDisplay = new ToolStripComboBox();
            this.menuSymHV = new ToolStripComboBox();
            this.folderDialog = new FolderBrowserDialog();
            this.splitBase = new System.Windows.Forms.SplitContainer();
            this.splitLeft = new System.Windows.Forms.SplitContainer();
            this.picBox = new System.Windows.Forms.PictureBox();
            this.menuFileOperations = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuFileOperationsInsertSymbol = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileOperationsOpenFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileOperationsOpenFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTreeFolder = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuTreeFolderExpand = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTreeFolderAllExpand = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTreeFolderClose = new System.Windows.Forms.ToolStripMenuItem();
            this.menuTreeFolderOpenFolder = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitBase)).BeginInit();
            this.splitBase.Panel1.SuspendLayout();
            this.splitBase.Panel2.SuspendLayout();
            this.splitBase.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitLeft)).BeginInit();
            this.splitLeft.Panel1.SuspendLayout();
            this.splitLeft.Panel2.SuspendLayout();
            this.splitLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBox)).BeginInit();
            this.menuFileOperations.SuspendLayout();
            this.menuTreeFolder.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.AllowDrop = true;
            this.treeView.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.treeView.HideSelection = false;
            this.treeView.HotTracking = true;
            this.treeView.ImageIndex = 0;
            this.treeView.ImageList = this.imageIcon;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.SelectedImageIndex = 0;
            this.treeView.Size = new System.Drawing.Size(274, 346);
            this.treeView.TabIndex = 0;
            this.treeView.AfterSelect += new TreeViewEventHandler(this.treeView_AfterSelect);
            this.treeView.MouseDown += new MouseEventHandler(this.treeView_MouseDown);
            this.treeView.MouseUp += new MouseEventHandler(this.treeView_MouseUp);
            // 
            // imageIcon
            // 
            this.imageIcon.ImageStream = ((ImageListStreamer)(resources.GetObject("imageIcon.ImageStream")));
            this.imageIcon.TransparentColor = System.Drawing.Color.Transparent;
            this.imageIcon.Images.SetKeyName(0, "NewFolder16.ico");
            this.imageIcon.Images.SetKeyName(1, "");
            // 
            // lvSymbols
            // 
            this.lvSymbols.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.lvSymbols.BorderStyle = BorderStyle.FixedSingle;
            this.lvSymbols.GridLines = true;
            this.lvSymbols.HideSelection = false;
            this.lvSymbols.IsClickedMargin = false;
            this.lvSymbols.Location = new System.Drawing.Point(0, 0);
            this.lvSymbols.MultiSelect = false;
            this.lvSymbols.Name = "lvSymbols";
            this.lvSymbols.Size = new System.Drawing.Size(659, 524);
            this.lvSymbols.TabIndex = 4;
            this.lvSymbols.UseCompatibleStateImageBehavior = false;
            this.lvSymbols.Click += new System.EventHandler(this.lvSymbols_Click);
            this.lvSymbols.DoubleClick += new System.EventHandler(this.lvSymbols_DoubleClick);
            this.lvSymbols.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lvSymbols_MouseUp);
            // 
            // ilSymbol
            // 
            this.ilSymbol.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.ilSymbol.ImageSize = new System.Drawing.Size(16, 16);
            this.ilSymbol.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new ToolStripItem[] {
                    this.menuOpen,                    
                    this.menuRemove,
                    this.menuTreeExpand,
                    this.menuSelectedTreeExpand,
                    this.menuTreeClose,
                this.menuSymDisplay,
                this.menuSymHV});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(939, 27);
            this.menuStrip.TabIndex = 6;
            this.menuStrip.Text = "menuStrip1";
            // 
            // menuOpen
            // 
            this.menuOpen.BackgroundImageLayout = ImageLayout.Stretch;
            this.menuOpen.Image = global::EVNETO.Properties.Resources.NewFolder16;
            this.menuOpen.Name = "menuOpen";
            this.menuOpen.Size = new System.Drawing.Size(112, 23);
            this.menuOpen.Text = "ツリーにパス追加";
            this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
            // 
            // menuRemove
            // 
            this.menuRemove.Image = global::EVNETO.Properties.Resources.Remove;
            this.menuRemove.Name = "menuRemove";
            this.menuRemove.Size = new System.Drawing.Size(122, 23);
            this.menuRemove.Text = "ツリーからパス除外";
            this.menuRemove.Click += new System.EventHandler(this.menuRemove_Click);
            // 
            // menuTreeExpand
            // 
            this.menuTreeExpand.Image = global::EVNETO.Properties.Resources.FoldersExpand;
            this.menuTreeExpand.Name = "menuTreeExpand";
            this.menuTreeExpand.Size = new System.Drawing.Size(84, 23);
            this.menuTreeExpand.Text = "ツリー展開";
            this.menuTreeExpand.Click += new System.EventHandler(this.menuTreeExpand_Click);
            // 
            // menuSelectedTreeExpand
            // 
            this.menuSelectedTreeExpand.Image = global::EVNETO.Properties.Resources.FoldersExpand;
            this.menuSelectedTreeExpand.Name = "menuSelectedTreeExpand";
            this.menuSelectedTreeExpand.Size = new System.Drawing.Size(94, 23);
            this.menuSelectedTreeExpand.Text = "フォルダ展開";
            this.menuSelectedTreeExpand.Click += new System.EventHandler(this.menuSelectedTreeExpand_Click);
            // 
            // menuTreeClose
            // 
            this.menuTreeClose.Image = global::EVNETO.Properties.Resources.FolderClose;
            this.menuTreeClose.Name = "menuTreeClose";
            this.menuTreeClose.Size = new System.Drawing.Size(109, 23);
            this.menuTreeClose.Text = "ツリー折りたたみ";
            this.menuTreeClose.Click += new System.EventHandler(this.menuTreeClose_Click);
            // 
            // menuSymDisplay
            // 
            this.menuSymDisplay.DropDownStyle = ComboBoxStyle.DropDownList;
            this.menuSymDisplay.Items.AddRange(new object[] {
            "シンボル表示小",
            "シンボル表示大"});
            this.menuSymDisplay.Name = "menuSymDisplay";
            this.menuSymDisplay.Size = new System.Drawing.Size(121, 23);
            this.menuSymDisplay.SelectedIndexChanged += new System.EventHandler(this.menuSymDisplay_SelectedIndexChanged);
            // 
            // menuSymHV
            // 
            this.menuSymHV.DropDownStyle = ComboBoxStyle.DropDownList;
            this.menuSymHV.Items.AddRange(new object[] {
            "縦方向",
            "横方向"});
            this.menuSymHV.Name = "menuSymHV";
            this.menuSymHV.Size = new System.Drawing.Size(121, 23);
            this.menuSymHV.SelectedIndexChanged += new System.EventHandler(this.menuSymHV_SelectedIndexChanged);
            // 
            // splitBase
            // 
            this.splitBase.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.splitBase.Location = new System.Drawing.Point(2, 33);
            this.splitBase.Name = "splitBase";
            // 
            // splitBase.Panel1
            // 
            this.splitBase.Panel1.Controls.Add(this.splitLeft);
            // 
            // splitBase.Panel2
            // 
            this.splitBase.Panel2.Controls.Add(this.lvSymbols);
            this.splitBase.Size = new System.Drawing.Size(937, 524);
            this.splitBase.SplitterDistance = 274;
            this.splitBase.TabIndex = 8;
            // 
            // splitLeft
            // 
            this.splitLeft.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.splitLeft.Location = new System.Drawing.Point(0, 0);
            this.splitLeft.Name = "splitLeft";
            this.splitLeft.Orientation = Orientation.Horizontal;
            // 
            // splitLeft.Panel1
            // 
            this.splitLeft.Panel1.Controls.Add(this.treeView);
            // 
            // splitLeft.Panel2
            // 
            this.splitLeft.Panel2.Controls.Add(this.picBox);
            this.splitLeft.Size = new System.Drawing.Size(274, 524);
            this.splitLeft.SplitterDistance = 346;
            this.splitLeft.TabIndex = 1;
            // 
            // picBox
            // 
            this.picBox.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
            this.picBox.Location = new System.Drawing.Point(0, 0);
            this.picBox.Name = "picBox";
            this.picBox.Size = new System.Drawing.Size(274, 174);
            this.picBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.picBox.TabIndex = 0;
            this.picBox.TabStop = false;
            this.picBox.DoubleClick += new System.EventHandler(this.picBox_DoubleClick);
            // 
            // menuFileOperations
            // 
            this.menuFileOperations.Items.AddRange(new ToolStripItem[] {
            this.menuFileOperationsInsertSymbol,
            this.menuFileOperationsOpenFile,
            this.menuFileOperationsOpenFolder});
            this.menuFileOperations.Name = "menuFileOperations";
            this.menuFileOperations.Size = new System.Drawing.Size(138, 70);
            // 
            // menuFileOperationsInsertSymbol
            // 
            this.menuFileOperationsInsertSymbol.Name = "menuFileOperationsInsertSymbol";
            this.menuFileOperationsInsertSymbol.Size = new System.Drawing.Size(137, 22);
            this.menuFileOperationsInsertSymbol.Text = "シンボル配置";
            this.menuFileOperationsInsertSymbol.Click += new System.EventHandler(this.menuFileOperationsInsertSymbol_Click);
            // 
            // menuFileOperationsOpenFile
            // 
            this.menuFileOperationsOpenFile.Name = "menuFileOperationsOpenFile";
            this.menuFileOperationsOpenFile.Size = new System.Drawing.Size(137, 22);
            this.menuFileOperationsOpenFile.Text = "ファイルを開く";
            this.menuFileOperationsOpenFile.Click += new System.EventHandler(this.menuFileOperationsOpenFile_Click);
            // 
            // menuFileOperationsOpenFolder
            // 
            this.menuFileOperationsOpenFolder.Name = "menuFileOperationsOpenFolder";
            this.menuFileOperationsOpenFolder.Size = new System.Drawing.Size(137, 22);
            this.menuFileOperationsOpenFolder.Text = "フォルダを開く";
            this.menuFileOperationsOpenFolder.Click += new System.EventHandler(this.menuFileOperationsOpenFolder_Click);
            // 
            // menuTreeFolder
            // 
            this.menuTreeFolder.Items.AddRange(new ToolStripItem[] {
            this.menuTreeFolderExpand,
            this.menuTreeFolderAllExpand,
            this.menuTreeFolderClose,
            this.menuTreeFolderOpenFolder});
            this.menuTreeFolder.Name = "menuTreeFolder";
            this.menuTreeFolder.Size = new System.Drawing.Size(138, 92);
            // 
            // menuTreeFolderExpand
            // 
            this.menuTreeFolderExpand.Name = "menuTreeFolderExpand";
            this.menuTreeFolderExpand.Size = new System.Drawing.Size(137, 22);
            this.menuTreeFolderExpand.Text = "展開";
            this.menuTreeFolderExpand.Click += new System.EventHandler(this.menuTreeFolderExpand_Click);
            // 
            // menuTreeFolderAllExpand
            // 
            this.menuTreeFolderAllExpand.Name = "menuTreeFolderAllExpand";
            this.menuTreeFolderAllExpand.Size = new System.Drawing.Size(137, 22);
            this.menuTreeFolderAllExpand.Text = "すべて展開";
            this.menuTreeFolderAllExpand.Click += new System.EventHandler(this.menuTreeFolderAllExpand_Click);
            // 
            // menuTreeFolderClose
            // 
            this.menuTreeFolderClose.Name = "menuTreeFolderClose";
            this.menuTreeFolderClose.Size = new System.Drawing.Size(137, 22);
            this.menuTreeFolderClose.Text = "折りたたみ";
            this.menuTreeFolderClose.Click += new System.EventHandler(this.menuTreeFolderClose_Click);
            // 
            // menuTreeFolderOpenFolder
            // 
            this.menuTreeFolderOpenFolder.Name = "menuTreeFolderOpenFolder";
            this.menuTreeFolderOpenFolder.Size = new System.Drawing.Size(137, 22);
            this.menuTreeFolderOpenFolder.Text = "フォルダを開く";
            this.menuTreeFolderOpenFolder.Click += new System.EventHandler(this.menuFileOperationsOpenFolder_Click);
            // 
            // FormInsertSymbol
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(939, 560);
            this.Controls.Add(this.menuStrip);
            this.Controls.Add(this.splitBase);
            this.KeyPreview = true;
            this.Name = "FormInsertSymbol";
            this.Text = "シンボル配置";
            this.FormClosed += new FormClosedEventHandler(this.FormSymbolInsert_FormClosed);
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.splitBase.Panel1.ResumeLayout(false);
            this.splitBase.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitBase)).EndInit();
            this.splitBase.ResumeLayout(false);
            this.splitLeft.Panel1.ResumeLayout(false);
            this.splitLeft.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitLeft)).EndInit();
            this.splitLeft.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picBox)).EndInit();
            this.menuFileOperations.ResumeLayout(false);
            this.menuTreeFolder.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TreeView treeView;
        private CustomListView lvSymbols;
        private System.Windows.Forms.MenuStrip menuStrip;
        private ToolStripMenuItem menuOpen;
        private FolderBrowserDialog folderDialog;
        private System.Windows.Forms.ImageList imageIcon;
        private ToolStripMenuItem menuRemove;
        private System.Windows.Forms.ImageList ilSymbol;
        private ToolStripMenuItem menuTreeExpand;
        private ToolStripMenuItem menuTreeClose;
        private ToolStripComboBox menuSymDisplay;
        private SplitContainer splitBase;
        private ToolStripComboBox menuSymHV;
        private SplitContainer splitLeft;
        private PictureBox picBox;
        private ToolStripMenuItem menuSelectedTreeExpand;
        private ContextMenuStrip menuFileOperations;
        private ContextMenuStrip menuTreeFolder;
        private ToolStripMenuItem menuFileOperationsInsertSymbol;
        private ToolStripMenuItem menuFileOperationsOpenFile;
        private ToolStripMenuItem menuFileOperationsOpenFolder;
        private ToolStripMenuItem menuTreeFolderExpand;
        private ToolStripMenuItem menuTreeFolderAllExpand;
        private ToolStripMenuItem menuTreeFolderClose;
        private ToolStripMenuItem menuTreeFolderOpenFolder;
    }
}
