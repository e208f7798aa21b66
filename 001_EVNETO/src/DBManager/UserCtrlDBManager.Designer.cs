using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using EVNETO.GUI.Control;

namespace EVNETO.DBManager;

partial class UserCtrlDBManager
{
    private IContainer components;
    private CustomTreeViewMultiSelect treeView;
    private RadioButton radioPage;
    private RadioButton radioLocation;
    private ComboBox comboBoxType;
    private RadioButton radioCabinet;
    private ContextMenuStrip cMenuCabinetProject;
    private ToolStripMenuItem cMenuAddCabiToProj;
    private ToolStripMenuItem cMenuAddBoardToProj;
    private ContextMenuStrip cMenuCabinet;
    private ToolStripMenuItem cMenuAddBoardToCabi;
    private ToolStripMenuItem cMenuEditCabiAttr;
    private ToolStripMenuItem cMenuEraseCabinet;
    private ContextMenuStrip cMenuBoard;
    private ToolStripMenuItem cMenuEditBoard;
    private ToolStripMenuItem cMenuInsertDeviceToBoard;
    private ToolStripMenuItem cMenuEditBoardAttr;
    private ToolStripMenuItem cMenuEraseBoard;
    private ContextMenuStrip cMenuBoardDevice;
    private ToolStripMenuItem cMenuEraseDevice;
    private ToolStripMenuItem cMenuEditDeviceAttr;
    private ContextMenuStrip cMenuCircuitSym;
    private ToolStripMenuItem cMenuInsertDevice;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.components = new Container();
        this.radioPage = new RadioButton();
        this.radioLocation = new RadioButton();
        this.comboBoxType = new ComboBox();
        this.radioCabinet = new RadioButton();
        this.treeView = new CustomTreeViewMultiSelect();
        this.cMenuCabinetProject = new ContextMenuStrip(this.components);
        this.cMenuAddCabiToProj = new ToolStripMenuItem();
        this.cMenuAddBoardToProj = new ToolStripMenuItem();
        this.cMenuCabinet = new ContextMenuStrip(this.components);
        this.cMenuAddBoardToCabi = new ToolStripMenuItem();
        this.cMenuEditCabiAttr = new ToolStripMenuItem();
        this.cMenuEraseCabinet = new ToolStripMenuItem();
        this.cMenuBoard = new ContextMenuStrip(this.components);
        this.cMenuEditBoard = new ToolStripMenuItem();
        this.cMenuInsertDeviceToBoard = new ToolStripMenuItem();
        this.cMenuEditBoardAttr = new ToolStripMenuItem();
        this.cMenuEraseBoard = new ToolStripMenuItem();
        this.cMenuBoardDevice = new ContextMenuStrip(this.components);
        this.cMenuEraseDevice = new ToolStripMenuItem();
        this.cMenuEditDeviceAttr = new ToolStripMenuItem();
        this.cMenuCircuitSym = new ContextMenuStrip(this.components);
        this.cMenuInsertDevice = new ToolStripMenuItem();
        this.cMenuCabinetProject.SuspendLayout();
        this.cMenuCabinet.SuspendLayout();
        this.cMenuBoard.SuspendLayout();
        this.cMenuBoardDevice.SuspendLayout();
        this.cMenuCircuitSym.SuspendLayout();
        this.SuspendLayout();
        // 
        // radioPage
        // 
        this.radioPage.Appearance = Appearance.Button;
        this.radioPage.Location = new Point(3, 3);
        this.radioPage.Name = "radioPage";
        this.radioPage.Size = new Size(50, 24);
        this.radioPage.TabIndex = 1;
        this.radioPage.TabStop = true;
        this.radioPage.Text = "ページ";
        this.radioPage.UseVisualStyleBackColor = true;
        this.radioPage.CheckedChanged += new System.EventHandler(this.SwitchTreeView);
        // 
        // radioLocation
        // 
        this.radioLocation.Appearance = Appearance.Button;
        this.radioLocation.Location = new Point(59, 3);
        this.radioLocation.Name = "radioLocation";
        this.radioLocation.Size = new Size(68, 24);
        this.radioLocation.TabIndex = 1;
        this.radioLocation.TabStop = true;
        this.radioLocation.Text = "ロケーション";
        this.radioLocation.UseVisualStyleBackColor = true;
        this.radioLocation.CheckedChanged += new System.EventHandler(this.SwitchTreeView);
        // 
        // comboBoxType
        // 
        this.comboBoxType.DropDownStyle = ComboBoxStyle.DropDownList;
        this.comboBoxType.FormattingEnabled = true;
        this.comboBoxType.Location = new Point(3, 33);
        this.comboBoxType.Name = "comboBoxType";
        this.comboBoxType.Size = new Size(169, 20);
        this.comboBoxType.TabIndex = 2;
        this.comboBoxType.SelectedValueChanged += new System.EventHandler(this.SwitchTreeView);
        // 
        // radioCabinet
        // 
        this.radioCabinet.Appearance = Appearance.Button;
        this.radioCabinet.Location = new Point(133, 3);
        this.radioCabinet.Name = "radioCabinet";
        this.radioCabinet.Size = new Size(39, 24);
        this.radioCabinet.TabIndex = 1;
        this.radioCabinet.TabStop = true;
        this.radioCabinet.Text = "外形";
        this.radioCabinet.UseVisualStyleBackColor = true;
        this.radioCabinet.CheckedChanged += new System.EventHandler(this.SwitchTreeView);
        // 
        // treeView
        // 
        this.treeView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this.treeView.HighlightNodeBackColor = Color.LavenderBlush;
        this.treeView.HighlightNodeForeColor = Color.Red;
        this.treeView.Location = new Point(3, 59);
        this.treeView.Name = "treeView";
        this.treeView.Size = new Size(169, 168);
        this.treeView.TabIndex = 0;
        this.treeView.BeforeCollapse += new TreeViewCancelEventHandler(this.CancelExpand);
        this.treeView.BeforeExpand += new TreeViewCancelEventHandler(this.CancelExpand);
        this.treeView.DoubleClick += new System.EventHandler(this.treeView_DoubleClick);
        this.treeView.MouseDown += new MouseEventHandler(this.treeView_MouseDown);
        this.treeView.MouseUp += new MouseEventHandler(this.treeView_MouseUp);
        // 
        // cMenuCabinetProject
        // 
        this.cMenuCabinetProject.Items.AddRange(new ToolStripItem[] {
            this.cMenuAddCabiToProj,
            this.cMenuAddBoardToProj});
        this.cMenuCabinetProject.Name = "contextMenuCabinet";
        this.cMenuCabinetProject.Size = new Size(123, 48);
        this.cMenuCabinetProject.Opening += new CancelEventHandler(this.cMenu_Opening);
        // 
        // cMenuAddCabiToProj
        // 
        this.cMenuAddCabiToProj.Name = "cMenuAddCabiToProj";
        this.cMenuAddCabiToProj.Size = new Size(122, 22);
        this.cMenuAddCabiToProj.Text = "筐体追加";
        this.cMenuAddCabiToProj.Click += new System.EventHandler(this.cMenuAddCabiToProj_Click);
        // 
        // cMenuAddBoardToProj
        // 
        this.cMenuAddBoardToProj.Name = "cMenuAddBoardToProj";
        this.cMenuAddBoardToProj.Size = new Size(122, 22);
        this.cMenuAddBoardToProj.Text = "中板追加";
        this.cMenuAddBoardToProj.Click += new System.EventHandler(this.cMenuAddBoardToProj_Click);
        // 
        // cMenuCabinet
        // 
        this.cMenuCabinet.Items.AddRange(new ToolStripItem[] {
            this.cMenuAddBoardToCabi,
            this.cMenuEditCabiAttr,
            this.cMenuEraseCabinet});
        this.cMenuCabinet.Name = "cMenuCabinet";
        this.cMenuCabinet.Size = new Size(123, 70);
        this.cMenuCabinet.Opening += new CancelEventHandler(this.cMenu_Opening);
        // 
        // cMenuAddBoardToCabi
        // 
        this.cMenuAddBoardToCabi.Name = "cMenuAddBoardToCabi";
        this.cMenuAddBoardToCabi.Size = new Size(122, 22);
        this.cMenuAddBoardToCabi.Text = "中板追加";
        this.cMenuAddBoardToCabi.Click += new System.EventHandler(this.cMenuAddBoardToCabi_Click);
        // 
        // cMenuEditCabiAttr
        // 
        this.cMenuEditCabiAttr.Name = "cMenuEditCabiAttr";
        this.cMenuEditCabiAttr.Size = new Size(122, 22);
        this.cMenuEditCabiAttr.Text = "属性編集";
        this.cMenuEditCabiAttr.Click += new System.EventHandler(this.cMenuEditCabiAttr_Click);
        // 
        // cMenuEraseCabinet
        // 
        this.cMenuEraseCabinet.Name = "cMenuEraseCabinet";
        this.cMenuEraseCabinet.Size = new Size(122, 22);
        this.cMenuEraseCabinet.Text = "削除";
        this.cMenuEraseCabinet.Click += new System.EventHandler(this.cMenuEraseCabinet_Click);
        // 
        // cMenuBoard
        // 
        this.cMenuBoard.Items.AddRange(new ToolStripItem[] {
            this.cMenuEditBoard,
            this.cMenuInsertDeviceToBoard,
            this.cMenuEditBoardAttr,
            this.cMenuEraseBoard});
        this.cMenuBoard.Name = "cMenuBoard";
        this.cMenuBoard.Size = new Size(162, 92);
        this.cMenuBoard.Opening += new CancelEventHandler(this.cMenu_Opening);
        // 
        // cMenuEditBoard
        // 
        this.cMenuEditBoard.Name = "cMenuEditBoard";
        this.cMenuEditBoard.Size = new Size(161, 22);
        this.cMenuEditBoard.Text = "編集開始";
        this.cMenuEditBoard.Click += new System.EventHandler(this.cMenuEditBoard_Click);
        // 
        // cMenuInsertDeviceToBoard
        // 
        this.cMenuInsertDeviceToBoard.Name = "cMenuInsertDeviceToBoard";
        this.cMenuInsertDeviceToBoard.Size = new Size(161, 22);
        this.cMenuInsertDeviceToBoard.Text = "機器シンボル挿入";
        this.cMenuInsertDeviceToBoard.Click += new System.EventHandler(this.cMenuInsertDeviceToBoard_Click);
        // 
        // cMenuEditBoardAttr
        // 
        this.cMenuEditBoardAttr.Name = "cMenuEditBoardAttr";
        this.cMenuEditBoardAttr.Size = new Size(161, 22);
        this.cMenuEditBoardAttr.Text = "属性編集";
        this.cMenuEditBoardAttr.Click += new System.EventHandler(this.cMenuEditBoardAttr_Click);
        // 
        // cMenuEraseBoard
        // 
        this.cMenuEraseBoard.Name = "cMenuEraseBoard";
        this.cMenuEraseBoard.Size = new Size(161, 22);
        this.cMenuEraseBoard.Text = "削除";
        this.cMenuEraseBoard.Click += new System.EventHandler(this.cMenuEraseBoard_Click);
        // 
        // cMenuBoardDevice
        // 
        this.cMenuBoardDevice.Items.AddRange(new ToolStripItem[] {
            this.cMenuEraseDevice,
            this.cMenuEditDeviceAttr});
        this.cMenuBoardDevice.Name = "cMenuBoardDevice";
        this.cMenuBoardDevice.Size = new Size(123, 48);
        this.cMenuBoardDevice.Opening += new CancelEventHandler(this.cMenu_Opening);
        // 
        // cMenuEraseDevice
        // 
        this.cMenuEraseDevice.Name = "cMenuEraseDevice";
        this.cMenuEraseDevice.Size = new Size(122, 22);
        this.cMenuEraseDevice.Text = "削除";
        this.cMenuEraseDevice.Click += new System.EventHandler(this.cMenuEraseDevice_Click);
        // 
        // cMenuEditDeviceAttr
        // 
        this.cMenuEditDeviceAttr.Name = "cMenuEditDeviceAttr";
        this.cMenuEditDeviceAttr.Size = new Size(122, 22);
        this.cMenuEditDeviceAttr.Text = "属性編集";
        this.cMenuEditDeviceAttr.Click += new System.EventHandler(this.cMenuEditDeviceAttr_Click);
        // 
        // cMenuCircuitSym
        // 
        this.cMenuCircuitSym.Items.AddRange(new ToolStripItem[] {
            this.cMenuInsertDevice});
        this.cMenuCircuitSym.Name = "cMenuCircuitSym";
        this.cMenuCircuitSym.Size = new Size(162, 26);
        this.cMenuCircuitSym.Opening += new CancelEventHandler(this.cMenu_Opening);
        // 
        // cMenuInsertDevice
        // 
        this.cMenuInsertDevice.Name = "cMenuInsertDevice";
        this.cMenuInsertDevice.Size = new Size(161, 22);
        this.cMenuInsertDevice.Text = "機器シンボル挿入";
        this.cMenuInsertDevice.Click += new System.EventHandler(this.cMenuInsertDevice_Click);
        // 
        // UserCtrlDBManager
        // 
        this.AutoScaleMode = AutoScaleMode.None;
        this.Controls.Add(this.treeView);
        this.Controls.Add(this.comboBoxType);
        this.Controls.Add(this.radioCabinet);
        this.Controls.Add(this.radioLocation);
        this.Controls.Add(this.radioPage);
        this.Name = "UserCtrlDBManager";
        this.Size = new Size(198, 230);
        this.Load += new System.EventHandler(this.UserCtrlDBManager_Load);
        this.cMenuCabinetProject.ResumeLayout(false);
        this.cMenuCabinet.ResumeLayout(false);
        this.cMenuBoard.ResumeLayout(false);
        this.cMenuBoardDevice.ResumeLayout(false);
        this.cMenuCircuitSym.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
