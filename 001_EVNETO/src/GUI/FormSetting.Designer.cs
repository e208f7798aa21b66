namespace EVNETO.GUI
{
    partial class FormSetting
    {
        #region Windows フォーム デザイナで生成されたコード

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabProject = new System.Windows.Forms.TabPage();
            this.lblComment = new System.Windows.Forms.Label();
            this.lblSavePath = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.txtSavePath = new EVNETO.GUI.Control.CustomTextBox();
            this.txtProjectName = new System.Windows.Forms.TextBox();
            this.btnSavePath = new System.Windows.Forms.Button();
            this.cmbExistProject = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.cmbStandard = new EVNETO.GUI.Control.CustomComboBox();
            this.chkExistProject = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtProjectDiscript = new System.Windows.Forms.RichTextBox();
            this.usrCtrlProjectAtt = new EVNETO.GUI.UserCtrlAttribute();
            this.tabFolder = new System.Windows.Forms.TabPage();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.txtFolderDiscript = new System.Windows.Forms.RichTextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtFolderName = new System.Windows.Forms.TextBox();
            this.tabPage = new System.Windows.Forms.TabPage();
            this.panelPage = new System.Windows.Forms.Panel();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.txtPageDiscript = new System.Windows.Forms.RichTextBox();
            this.cmbPageKind = new System.Windows.Forms.ComboBox();
            this.label18 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.chkExistPage = new System.Windows.Forms.CheckBox();
            this.cmbExistPage = new System.Windows.Forms.ComboBox();
            this.numPageNo = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.txtLoc = new System.Windows.Forms.TextBox();
            this.lstLoc = new System.Windows.Forms.ListBox();
            this.groupBoxScale = new System.Windows.Forms.GroupBox();
            this.numScale2 = new System.Windows.Forms.NumericUpDown();
            this.numScale1 = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.lblZuwaku = new System.Windows.Forms.Label();
            this.txtPageName = new System.Windows.Forms.TextBox();
            this.txtZuwaku = new System.Windows.Forms.TextBox();
            this.btnZuwaku = new System.Windows.Forms.Button();
            this.usrCtlPageAtt = new EVNETO.GUI.UserCtrlAttribute();
            this.tabStyle = new System.Windows.Forms.TabPage();
            this.usrCtrlSenban = new EVNETO.GUI.UserCtrlSenban();
            this.tabSenban = new System.Windows.Forms.TabPage();
            this.groupBoxCableList = new System.Windows.Forms.GroupBox();
            this.chkIgnoreCableTerminal = new System.Windows.Forms.CheckBox();
            this.groupBoxCableTerminal = new System.Windows.Forms.GroupBox();
            this.labelCableInternal = new System.Windows.Forms.Label();
            this.labelCableExternal = new System.Windows.Forms.Label();
            this.txtCableInternal = new System.Windows.Forms.TextBox();
            this.txtCableExternal = new System.Windows.Forms.TextBox();
            this.CableInternal = new System.Windows.Forms.Button();
            this.btnCableExternal = new System.Windows.Forms.Button();
            this.groupConPt = new System.Windows.Forms.GroupBox();
            this.groupConPtShape = new System.Windows.Forms.GroupBox();
            this.radioDiamond = new EVNETO.GUI.Control.CustomRadioButton();
            this.radioCircle = new EVNETO.GUI.Control.CustomRadioButton();
            this.radioSquare = new EVNETO.GUI.Control.CustomRadioButton();
            this.nudConPtSize = new System.Windows.Forms.NumericUpDown();
            this.labelConPt = new System.Windows.Forms.Label();
            this.groupBoxLoc = new System.Windows.Forms.GroupBox();
            this.pictureBoxLoc = new System.Windows.Forms.PictureBox();
            this.numLocSpan = new System.Windows.Forms.NumericUpDown();
            this.labelLocSpan = new System.Windows.Forms.Label();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.txtLocCI = new System.Windows.Forms.TextBox();
            this.btnLocCI = new System.Windows.Forms.Button();
            this.txtLocCE = new System.Windows.Forms.TextBox();
            this.labelLocCI = new System.Windows.Forms.Label();
            this.btnLocCE = new System.Windows.Forms.Button();
            this.labelLocCE = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txtLocTI = new System.Windows.Forms.TextBox();
            this.btnLocTI = new System.Windows.Forms.Button();
            this.txtLocTE = new System.Windows.Forms.TextBox();
            this.labelLocTI = new System.Windows.Forms.Label();
            this.btnLocTE = new System.Windows.Forms.Button();
            this.labelLocTE = new System.Windows.Forms.Label();
            this.groupBoxChohyo = new System.Windows.Forms.GroupBox();
            this.rdbChohyoNewLine = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbChohyoRow = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbChohyoExpan = new EVNETO.GUI.Control.CustomRadioButton();
            this.groupBoxWireStyle = new System.Windows.Forms.GroupBox();
            this.nudTwistWidth = new System.Windows.Forms.NumericUpDown();
            this.labelTwistWidth = new System.Windows.Forms.Label();
            this.nudJumpSymRad = new System.Windows.Forms.NumericUpDown();
            this.labelJumpSymRad = new System.Windows.Forms.Label();
            this.groupBoxCross = new System.Windows.Forms.GroupBox();
            this.rdbCrossLoop = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbCrossNo = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbCrossGap = new EVNETO.GUI.Control.CustomRadioButton();
            this.groupBoxTMark = new System.Windows.Forms.GroupBox();
            this.rdbTAngle2 = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbTCircle = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbTAngle1 = new EVNETO.GUI.Control.CustomRadioButton();
            this.groupBoxOrder = new System.Windows.Forms.GroupBox();
            this.rdbOrder3 = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbOrder1 = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbOrder2 = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbOrder0 = new EVNETO.GUI.Control.CustomRadioButton();
            this.groupBoxXref = new System.Windows.Forms.GroupBox();
            this.groupBoxXrefAddress = new System.Windows.Forms.GroupBox();
            this.rdbZuwakuH_V = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbZuwakuV_H = new EVNETO.GUI.Control.CustomRadioButton();
            this.groupBoxXrefDisp = new System.Windows.Forms.GroupBox();
            this.rdbPageNameAddress = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbPageNumberAddress = new EVNETO.GUI.Control.CustomRadioButton();
            this.tabSetten = new System.Windows.Forms.TabPage();
            this.groupContactTableAddress = new System.Windows.Forms.GroupBox();
            this.radioPageName = new System.Windows.Forms.RadioButton();
            this.radioPageNumber = new System.Windows.Forms.RadioButton();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.txtBaseSettenFileName = new EVNETO.GUI.Control.CustomTextBox();
            this.btnBaseSettenFileName = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.numDistY = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this.numDistX = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.tabSymbol = new System.Windows.Forms.TabPage();
            this.gBoxXrefFormat = new System.Windows.Forms.GroupBox();
            this.labelXrefFormat = new System.Windows.Forms.Label();
            this.labelXrefFormatItem = new System.Windows.Forms.Label();
            this.comboBoxXrefFormatItem = new System.Windows.Forms.ComboBox();
            this.txtXrefFormat = new System.Windows.Forms.TextBox();
            this.rdbXrefFormatAdd = new System.Windows.Forms.Button();
            this.groupBox8 = new System.Windows.Forms.GroupBox();
            this.groupBox9 = new System.Windows.Forms.GroupBox();
            this.chkTopped = new System.Windows.Forms.CheckBox();
            this.folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.selectLocPath = new System.Windows.Forms.OpenFileDialog();
            this.selectZuwakuDwg = new System.Windows.Forms.OpenFileDialog();
            this.buttonOutputXML = new System.Windows.Forms.Button();
            this.buttonInputXML = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.tabProject.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tabFolder.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.tabPage.SuspendLayout();
            this.panelPage.SuspendLayout();
            this.groupBox7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPageNo)).BeginInit();
            this.groupBox4.SuspendLayout();
            this.groupBoxScale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numScale2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numScale1)).BeginInit();
            this.tabStyle.SuspendLayout();
            this.tabSenban.SuspendLayout();
            this.groupBoxCableList.SuspendLayout();
            this.groupBoxCableTerminal.SuspendLayout();
            this.groupConPt.SuspendLayout();
            this.groupConPtShape.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudConPtSize)).BeginInit();
            this.groupBoxLoc.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoc)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLocSpan)).BeginInit();
            this.groupBox6.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBoxChohyo.SuspendLayout();
            this.groupBoxWireStyle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTwistWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudJumpSymRad)).BeginInit();
            this.groupBoxCross.SuspendLayout();
            this.groupBoxTMark.SuspendLayout();
            this.groupBoxOrder.SuspendLayout();
            this.groupBoxXref.SuspendLayout();
            this.groupBoxXrefAddress.SuspendLayout();
            this.groupBoxXrefDisp.SuspendLayout();
            this.tabSetten.SuspendLayout();
            this.groupContactTableAddress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numDistY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDistX)).BeginInit();
            this.tabSymbol.SuspendLayout();
            this.gBoxXrefFormat.SuspendLayout();
            this.groupBox8.SuspendLayout();
            this.groupBox9.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.Location = new System.Drawing.Point(256, 589);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(84, 29);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(346, 589);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(84, 29);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // tabControl
            // 
            this.tabControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl.Controls.Add(this.tabProject);
            this.tabControl.Controls.Add(this.tabFolder);
            this.tabControl.Controls.Add(this.tabPage);
            this.tabControl.Controls.Add(this.tabStyle);
            this.tabControl.Controls.Add(this.tabSenban);
            this.tabControl.Controls.Add(this.tabSetten);
            this.tabControl.Controls.Add(this.tabSymbol);
            this.tabControl.Location = new System.Drawing.Point(16, 12);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(654, 567);
            this.tabControl.TabIndex = 0;
            // 
            // tabProject
            // 
            this.tabProject.Controls.Add(this.lblComment);
            this.tabProject.Controls.Add(this.lblSavePath);
            this.tabProject.Controls.Add(this.label5);
            this.tabProject.Controls.Add(this.txtSavePath);
            this.tabProject.Controls.Add(this.txtProjectName);
            this.tabProject.Controls.Add(this.btnSavePath);
            this.tabProject.Controls.Add(this.cmbExistProject);
            this.tabProject.Controls.Add(this.groupBox3);
            this.tabProject.Controls.Add(this.chkExistProject);
            this.tabProject.Controls.Add(this.groupBox1);
            this.tabProject.Controls.Add(this.usrCtrlProjectAtt);
            this.tabProject.Location = new System.Drawing.Point(4, 22);
            this.tabProject.Name = "tabProject";
            this.tabProject.Padding = new System.Windows.Forms.Padding(3);
            this.tabProject.Size = new System.Drawing.Size(646, 541);
            this.tabProject.TabIndex = 6;
            this.tabProject.Tag = "PROJECT";
            this.tabProject.Text = "プロジェクト設定";
            this.tabProject.UseVisualStyleBackColor = true;
            // 
            // lblComment
            // 
            this.lblComment.AutoSize = true;
            this.lblComment.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblComment.ForeColor = System.Drawing.Color.Red;
            this.lblComment.Location = new System.Drawing.Point(79, 54);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(276, 11);
            this.lblComment.TabIndex = 39;
            this.lblComment.Text = "※　保存先を変更する場合、ファイルは手動で移動して下さい。";
            this.lblComment.Visible = false;
            // 
            // lblSavePath
            // 
            this.lblSavePath.AutoSize = true;
            this.lblSavePath.Location = new System.Drawing.Point(7, 35);
            this.lblSavePath.Name = "lblSavePath";
            this.lblSavePath.Size = new System.Drawing.Size(65, 12);
            this.lblSavePath.TabIndex = 38;
            this.lblSavePath.Text = "図面保存先";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 9);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(29, 12);
            this.label5.TabIndex = 33;
            this.label5.Text = "名称";
            // 
            // txtSavePath
            // 
            this.txtSavePath.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSavePath.Location = new System.Drawing.Point(81, 31);
            this.txtSavePath.Name = "txtSavePath";
            this.txtSavePath.Size = new System.Drawing.Size(509, 19);
            this.txtSavePath.TabIndex = 1;
            // 
            // txtProjectName
            // 
            this.txtProjectName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtProjectName.Location = new System.Drawing.Point(81, 6);
            this.txtProjectName.Name = "txtProjectName";
            this.txtProjectName.Size = new System.Drawing.Size(509, 19);
            this.txtProjectName.TabIndex = 0;
            this.txtProjectName.TextChanged += new System.EventHandler(this.txtName_TextChanged);
            // 
            // btnSavePath
            // 
            this.btnSavePath.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSavePath.Location = new System.Drawing.Point(596, 31);
            this.btnSavePath.Name = "btnSavePath";
            this.btnSavePath.Size = new System.Drawing.Size(44, 21);
            this.btnSavePath.TabIndex = 2;
            this.btnSavePath.Text = "参照";
            this.btnSavePath.UseVisualStyleBackColor = true;
            this.btnSavePath.Click += new System.EventHandler(this.btnSavePath_Click);
            // 
            // cmbExistProject
            // 
            this.cmbExistProject.DisplayMember = "プロジェクト名";
            this.cmbExistProject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbExistProject.Enabled = false;
            this.cmbExistProject.FormattingEnabled = true;
            this.cmbExistProject.Location = new System.Drawing.Point(192, 70);
            this.cmbExistProject.Name = "cmbExistProject";
            this.cmbExistProject.Size = new System.Drawing.Size(394, 20);
            this.cmbExistProject.TabIndex = 4;
            this.cmbExistProject.SelectedIndexChanged += new System.EventHandler(this.cmbExistProject_SelectedIndexChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.cmbStandard);
            this.groupBox3.Location = new System.Drawing.Point(414, 96);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(156, 74);
            this.groupBox3.TabIndex = 6;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "グループ";
            // 
            // cmbStandard
            // 
            this.cmbStandard.DisplayMember = "グループ";
            this.cmbStandard.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbStandard.FormattingEnabled = true;
            this.cmbStandard.Location = new System.Drawing.Point(17, 29);
            this.cmbStandard.Name = "cmbStandard";
            this.cmbStandard.Size = new System.Drawing.Size(122, 20);
            this.cmbStandard.TabIndex = 0;
            // 
            // chkExistProject
            // 
            this.chkExistProject.AutoSize = true;
            this.chkExistProject.Location = new System.Drawing.Point(9, 72);
            this.chkExistProject.Name = "chkExistProject";
            this.chkExistProject.Size = new System.Drawing.Size(177, 16);
            this.chkExistProject.TabIndex = 3;
            this.chkExistProject.Text = "既存プロジェクトから設定をコピー";
            this.chkExistProject.UseVisualStyleBackColor = true;
            this.chkExistProject.CheckedChanged += new System.EventHandler(this.chkExistProject_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtProjectDiscript);
            this.groupBox1.Location = new System.Drawing.Point(414, 176);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(224, 171);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "説明";
            // 
            // txtProjectDiscript
            // 
            this.txtProjectDiscript.Location = new System.Drawing.Point(7, 18);
            this.txtProjectDiscript.Name = "txtProjectDiscript";
            this.txtProjectDiscript.Size = new System.Drawing.Size(211, 147);
            this.txtProjectDiscript.TabIndex = 0;
            this.txtProjectDiscript.Text = "";
            // 
            // usrCtrlProjectAtt
            // 
            this.usrCtrlProjectAtt.Location = new System.Drawing.Point(9, 93);
            this.usrCtrlProjectAtt.Name = "usrCtrlProjectAtt";
            this.usrCtrlProjectAtt.Size = new System.Drawing.Size(396, 399);
            this.usrCtrlProjectAtt.TabIndex = 5;
            this.usrCtrlProjectAtt.Tag = "PROJECT";
            // 
            // tabFolder
            // 
            this.tabFolder.Controls.Add(this.groupBox5);
            this.tabFolder.Controls.Add(this.label6);
            this.tabFolder.Controls.Add(this.txtFolderName);
            this.tabFolder.Location = new System.Drawing.Point(4, 22);
            this.tabFolder.Name = "tabFolder";
            this.tabFolder.Padding = new System.Windows.Forms.Padding(3);
            this.tabFolder.Size = new System.Drawing.Size(646, 541);
            this.tabFolder.TabIndex = 9;
            this.tabFolder.Tag = "FOLDER";
            this.tabFolder.Text = "フォルダ設定";
            this.tabFolder.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.txtFolderDiscript);
            this.groupBox5.Location = new System.Drawing.Point(8, 43);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(224, 171);
            this.groupBox5.TabIndex = 1;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "説明";
            // 
            // txtFolderDiscript
            // 
            this.txtFolderDiscript.Location = new System.Drawing.Point(7, 18);
            this.txtFolderDiscript.Name = "txtFolderDiscript";
            this.txtFolderDiscript.Size = new System.Drawing.Size(211, 147);
            this.txtFolderDiscript.TabIndex = 0;
            this.txtFolderDiscript.Text = "";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 12);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(29, 12);
            this.label6.TabIndex = 38;
            this.label6.Text = "名称";
            // 
            // txtFolderName
            // 
            this.txtFolderName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtFolderName.Location = new System.Drawing.Point(81, 9);
            this.txtFolderName.Name = "txtFolderName";
            this.txtFolderName.Size = new System.Drawing.Size(559, 19);
            this.txtFolderName.TabIndex = 0;
            // 
            // tabPage
            // 
            this.tabPage.Controls.Add(this.panelPage);
            this.tabPage.Location = new System.Drawing.Point(4, 22);
            this.tabPage.Name = "tabPage";
            this.tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage.Size = new System.Drawing.Size(646, 541);
            this.tabPage.TabIndex = 10;
            this.tabPage.Tag = "PAGE";
            this.tabPage.Text = "ページ設定";
            this.tabPage.UseVisualStyleBackColor = true;
            // 
            // panelPage
            // 
            this.panelPage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelPage.Controls.Add(this.groupBox7);
            this.panelPage.Controls.Add(this.cmbPageKind);
            this.panelPage.Controls.Add(this.label18);
            this.panelPage.Controls.Add(this.label12);
            this.panelPage.Controls.Add(this.chkExistPage);
            this.panelPage.Controls.Add(this.cmbExistPage);
            this.panelPage.Controls.Add(this.numPageNo);
            this.panelPage.Controls.Add(this.label1);
            this.panelPage.Controls.Add(this.groupBox4);
            this.panelPage.Controls.Add(this.groupBoxScale);
            this.panelPage.Controls.Add(this.lblZuwaku);
            this.panelPage.Controls.Add(this.txtPageName);
            this.panelPage.Controls.Add(this.txtZuwaku);
            this.panelPage.Controls.Add(this.btnZuwaku);
            this.panelPage.Controls.Add(this.usrCtlPageAtt);
            this.panelPage.Location = new System.Drawing.Point(1, 1);
            this.panelPage.Name = "panelPage";
            this.panelPage.Size = new System.Drawing.Size(642, 495);
            this.panelPage.TabIndex = 0;
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.txtPageDiscript);
            this.groupBox7.Location = new System.Drawing.Point(412, 196);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(220, 103);
            this.groupBox7.TabIndex = 8;
            this.groupBox7.TabStop = false;
            this.groupBox7.Text = "ページ説明";
            // 
            // txtPageDiscript
            // 
            this.txtPageDiscript.Location = new System.Drawing.Point(6, 21);
            this.txtPageDiscript.Name = "txtPageDiscript";
            this.txtPageDiscript.Size = new System.Drawing.Size(207, 76);
            this.txtPageDiscript.TabIndex = 0;
            this.txtPageDiscript.Text = "";
            // 
            // cmbPageKind
            // 
            this.cmbPageKind.DisplayMember = "DrawingKind";
            this.cmbPageKind.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPageKind.FormattingEnabled = true;
            this.cmbPageKind.Location = new System.Drawing.Point(82, 63);
            this.cmbPageKind.Name = "cmbPageKind";
            this.cmbPageKind.Size = new System.Drawing.Size(168, 20);
            this.cmbPageKind.TabIndex = 3;
            this.cmbPageKind.ValueMember = "KindID";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(7, 66);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(59, 12);
            this.label18.TabIndex = 3;
            this.label18.Text = "ページ種別";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(7, 8);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(47, 12);
            this.label12.TabIndex = 0;
            this.label12.Text = "ページ名";
            // 
            // chkExistPage
            // 
            this.chkExistPage.AutoSize = true;
            this.chkExistPage.Location = new System.Drawing.Point(411, 65);
            this.chkExistPage.Name = "chkExistPage";
            this.chkExistPage.Size = new System.Drawing.Size(156, 16);
            this.chkExistPage.TabIndex = 5;
            this.chkExistPage.Text = "既存ページから設定をコピー";
            this.chkExistPage.UseVisualStyleBackColor = true;
            this.chkExistPage.CheckedChanged += new System.EventHandler(this.chkExistPage_CheckedChanged);
            // 
            // cmbExistPage
            // 
            this.cmbExistPage.DisplayMember = "ページ名";
            this.cmbExistPage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbExistPage.Enabled = false;
            this.cmbExistPage.FormattingEnabled = true;
            this.cmbExistPage.Location = new System.Drawing.Point(412, 86);
            this.cmbExistPage.Name = "cmbExistPage";
            this.cmbExistPage.Size = new System.Drawing.Size(213, 20);
            this.cmbExistPage.TabIndex = 5;
            this.cmbExistPage.SelectedIndexChanged += new System.EventHandler(this.cmbExistPage_SelectedIndexChanged);
            // 
            // numPageNo
            // 
            this.numPageNo.Location = new System.Drawing.Point(321, 63);
            this.numPageNo.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numPageNo.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numPageNo.Name = "numPageNo";
            this.numPageNo.Size = new System.Drawing.Size(62, 19);
            this.numPageNo.TabIndex = 4;
            this.numPageNo.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numPageNo.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(256, 66);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 12);
            this.label1.TabIndex = 4;
            this.label1.Text = "ページ番号";
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.txtLoc);
            this.groupBox4.Controls.Add(this.lstLoc);
            this.groupBox4.Location = new System.Drawing.Point(411, 305);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(221, 180);
            this.groupBox4.TabIndex = 9;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "ロケーション";
            // 
            // txtLoc
            // 
            this.txtLoc.Location = new System.Drawing.Point(12, 25);
            this.txtLoc.Name = "txtLoc";
            this.txtLoc.Size = new System.Drawing.Size(202, 19);
            this.txtLoc.TabIndex = 0;
            this.txtLoc.Text = "AS";
            // 
            // lstLoc
            // 
            this.lstLoc.FormattingEnabled = true;
            this.lstLoc.ItemHeight = 12;
            this.lstLoc.Items.AddRange(new object[] {
            "MC",
            "LB"});
            this.lstLoc.Location = new System.Drawing.Point(12, 53);
            this.lstLoc.Name = "lstLoc";
            this.lstLoc.Size = new System.Drawing.Size(202, 112);
            this.lstLoc.TabIndex = 1;
            this.lstLoc.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lstLoc_MouseClick);
            // 
            // groupBoxScale
            // 
            this.groupBoxScale.Controls.Add(this.numScale2);
            this.groupBoxScale.Controls.Add(this.numScale1);
            this.groupBoxScale.Controls.Add(this.label4);
            this.groupBoxScale.Location = new System.Drawing.Point(412, 126);
            this.groupBoxScale.Name = "groupBoxScale";
            this.groupBoxScale.Size = new System.Drawing.Size(220, 64);
            this.groupBoxScale.TabIndex = 7;
            this.groupBoxScale.TabStop = false;
            this.groupBoxScale.Text = "尺度";
            // 
            // numScale2
            // 
            this.numScale2.DecimalPlaces = 2;
            this.numScale2.Location = new System.Drawing.Point(97, 29);
            this.numScale2.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numScale2.Name = "numScale2";
            this.numScale2.Size = new System.Drawing.Size(62, 19);
            this.numScale2.TabIndex = 2;
            this.numScale2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numScale2.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // numScale1
            // 
            this.numScale1.DecimalPlaces = 2;
            this.numScale1.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numScale1.Location = new System.Drawing.Point(12, 29);
            this.numScale1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numScale1.Name = "numScale1";
            this.numScale1.Size = new System.Drawing.Size(62, 19);
            this.numScale1.TabIndex = 0;
            this.numScale1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numScale1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(80, 31);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(11, 12);
            this.label4.TabIndex = 0;
            this.label4.Text = "/";
            // 
            // lblZuwaku
            // 
            this.lblZuwaku.AutoSize = true;
            this.lblZuwaku.Location = new System.Drawing.Point(7, 35);
            this.lblZuwaku.Name = "lblZuwaku";
            this.lblZuwaku.Size = new System.Drawing.Size(29, 12);
            this.lblZuwaku.TabIndex = 11;
            this.lblZuwaku.Text = "図枠";
            // 
            // txtPageName
            // 
            this.txtPageName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtPageName.Location = new System.Drawing.Point(82, 5);
            this.txtPageName.Name = "txtPageName";
            this.txtPageName.Size = new System.Drawing.Size(470, 19);
            this.txtPageName.TabIndex = 0;
            // 
            // txtZuwaku
            // 
            this.txtZuwaku.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtZuwaku.Location = new System.Drawing.Point(82, 32);
            this.txtZuwaku.Name = "txtZuwaku";
            this.txtZuwaku.Size = new System.Drawing.Size(470, 19);
            this.txtZuwaku.TabIndex = 1;
            // 
            // btnZuwaku
            // 
            this.btnZuwaku.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnZuwaku.Location = new System.Drawing.Point(558, 31);
            this.btnZuwaku.Name = "btnZuwaku";
            this.btnZuwaku.Size = new System.Drawing.Size(59, 21);
            this.btnZuwaku.TabIndex = 2;
            this.btnZuwaku.Text = "参照";
            this.btnZuwaku.UseVisualStyleBackColor = true;
            this.btnZuwaku.Click += new System.EventHandler(this.btnZuwaku_Click);
            // 
            // usrCtlPageAtt
            // 
            this.usrCtlPageAtt.Location = new System.Drawing.Point(9, 87);
            this.usrCtlPageAtt.Name = "usrCtlPageAtt";
            this.usrCtlPageAtt.Size = new System.Drawing.Size(396, 399);
            this.usrCtlPageAtt.TabIndex = 6;
            this.usrCtlPageAtt.Tag = "PAGE";
            // 
            // tabStyle
            // 
            this.tabStyle.Controls.Add(this.usrCtrlSenban);
            this.tabStyle.Location = new System.Drawing.Point(4, 22);
            this.tabStyle.Name = "tabStyle";
            this.tabStyle.Padding = new System.Windows.Forms.Padding(3);
            this.tabStyle.Size = new System.Drawing.Size(646, 541);
            this.tabStyle.TabIndex = 2;
            this.tabStyle.Text = "線番";
            this.tabStyle.UseVisualStyleBackColor = true;
            // 
            // usrCtrlSenban
            // 
            this.usrCtrlSenban.Location = new System.Drawing.Point(6, 6);
            this.usrCtrlSenban.Name = "usrCtrlSenban";
            this.usrCtrlSenban.Size = new System.Drawing.Size(630, 497);
            this.usrCtrlSenban.TabIndex = 0;
            // 
            // tabSenban
            // 
            this.tabSenban.Controls.Add(this.groupBoxCableList);
            this.tabSenban.Controls.Add(this.groupBoxCableTerminal);
            this.tabSenban.Controls.Add(this.groupConPt);
            this.tabSenban.Controls.Add(this.groupBoxLoc);
            this.tabSenban.Controls.Add(this.groupBoxChohyo);
            this.tabSenban.Controls.Add(this.groupBoxWireStyle);
            this.tabSenban.Controls.Add(this.groupBoxOrder);
            this.tabSenban.Controls.Add(this.groupBoxXref);
            this.tabSenban.Location = new System.Drawing.Point(4, 22);
            this.tabSenban.Name = "tabSenban";
            this.tabSenban.Padding = new System.Windows.Forms.Padding(3);
            this.tabSenban.Size = new System.Drawing.Size(646, 541);
            this.tabSenban.TabIndex = 1;
            this.tabSenban.Text = "形式";
            this.tabSenban.UseVisualStyleBackColor = true;
            // 
            // groupBoxCableList
            // 
            this.groupBoxCableList.Controls.Add(this.chkIgnoreCableTerminal);
            this.groupBoxCableList.Location = new System.Drawing.Point(486, 6);
            this.groupBoxCableList.Name = "groupBoxCableList";
            this.groupBoxCableList.Size = new System.Drawing.Size(154, 73);
            this.groupBoxCableList.TabIndex = 2;
            this.groupBoxCableList.TabStop = false;
            this.groupBoxCableList.Text = "ケーブルリスト";
            // 
            // chkIgnoreCableTerminal
            // 
            this.chkIgnoreCableTerminal.Location = new System.Drawing.Point(6, 35);
            this.chkIgnoreCableTerminal.Name = "chkIgnoreCableTerminal";
            this.chkIgnoreCableTerminal.Size = new System.Drawing.Size(154, 18);
            this.chkIgnoreCableTerminal.TabIndex = 6;
            this.chkIgnoreCableTerminal.Text = "ケーブル定義端子を無視";
            this.chkIgnoreCableTerminal.UseVisualStyleBackColor = true;
            // 
            // groupBoxCableTerminal
            // 
            this.groupBoxCableTerminal.Controls.Add(this.labelCableInternal);
            this.groupBoxCableTerminal.Controls.Add(this.labelCableExternal);
            this.groupBoxCableTerminal.Controls.Add(this.txtCableInternal);
            this.groupBoxCableTerminal.Controls.Add(this.txtCableExternal);
            this.groupBoxCableTerminal.Controls.Add(this.CableInternal);
            this.groupBoxCableTerminal.Controls.Add(this.btnCableExternal);
            this.groupBoxCableTerminal.Location = new System.Drawing.Point(6, 468);
            this.groupBoxCableTerminal.Name = "groupBoxCableTerminal";
            this.groupBoxCableTerminal.Size = new System.Drawing.Size(586, 67);
            this.groupBoxCableTerminal.TabIndex = 7;
            this.groupBoxCableTerminal.TabStop = false;
            this.groupBoxCableTerminal.Text = "ケーブル端子";
            // 
            // labelCableInternal
            // 
            this.labelCableInternal.AutoSize = true;
            this.labelCableInternal.Location = new System.Drawing.Point(6, 43);
            this.labelCableInternal.Name = "labelCableInternal";
            this.labelCableInternal.Size = new System.Drawing.Size(29, 12);
            this.labelCableInternal.TabIndex = 3;
            this.labelCableInternal.Text = "内側";
            // 
            // labelCableExternal
            // 
            this.labelCableExternal.AutoSize = true;
            this.labelCableExternal.Location = new System.Drawing.Point(6, 22);
            this.labelCableExternal.Name = "labelCableExternal";
            this.labelCableExternal.Size = new System.Drawing.Size(29, 12);
            this.labelCableExternal.TabIndex = 0;
            this.labelCableExternal.Text = "外側";
            // 
            // txtCableInternal
            // 
            this.txtCableInternal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCableInternal.Location = new System.Drawing.Point(73, 40);
            this.txtCableInternal.Name = "txtCableInternal";
            this.txtCableInternal.Size = new System.Drawing.Size(442, 19);
            this.txtCableInternal.TabIndex = 4;
            this.txtCableInternal.Click += new System.EventHandler(this.txtLoc_Click);
            // 
            // txtCableExternal
            // 
            this.txtCableExternal.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtCableExternal.Location = new System.Drawing.Point(73, 19);
            this.txtCableExternal.Name = "txtCableExternal";
            this.txtCableExternal.Size = new System.Drawing.Size(442, 19);
            this.txtCableExternal.TabIndex = 1;
            this.txtCableExternal.Click += new System.EventHandler(this.txtLoc_Click);
            // 
            // CableInternal
            // 
            this.CableInternal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.CableInternal.Location = new System.Drawing.Point(521, 38);
            this.CableInternal.Name = "CableInternal";
            this.CableInternal.Size = new System.Drawing.Size(59, 21);
            this.CableInternal.TabIndex = 5;
            this.CableInternal.Text = "参照";
            this.CableInternal.UseVisualStyleBackColor = true;
            this.CableInternal.Click += new System.EventHandler(this.CableInternal_Click);
            // 
            // btnCableExternal
            // 
            this.btnCableExternal.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCableExternal.Location = new System.Drawing.Point(521, 17);
            this.btnCableExternal.Name = "btnCableExternal";
            this.btnCableExternal.Size = new System.Drawing.Size(59, 21);
            this.btnCableExternal.TabIndex = 2;
            this.btnCableExternal.Text = "参照";
            this.btnCableExternal.UseVisualStyleBackColor = true;
            this.btnCableExternal.Click += new System.EventHandler(this.btnCabT_Click);
            // 
            // groupConPt
            // 
            this.groupConPt.Controls.Add(this.groupConPtShape);
            this.groupConPt.Controls.Add(this.nudConPtSize);
            this.groupConPt.Controls.Add(this.labelConPt);
            this.groupConPt.Location = new System.Drawing.Point(486, 321);
            this.groupConPt.Name = "groupConPt";
            this.groupConPt.Size = new System.Drawing.Size(106, 141);
            this.groupConPt.TabIndex = 5;
            this.groupConPt.TabStop = false;
            this.groupConPt.Text = "接続ポイント";
            // 
            // groupConPtShape
            // 
            this.groupConPtShape.Controls.Add(this.radioDiamond);
            this.groupConPtShape.Controls.Add(this.radioCircle);
            this.groupConPtShape.Controls.Add(this.radioSquare);
            this.groupConPtShape.Location = new System.Drawing.Point(8, 15);
            this.groupConPtShape.Name = "groupConPtShape";
            this.groupConPtShape.Size = new System.Drawing.Size(89, 93);
            this.groupConPtShape.TabIndex = 0;
            this.groupConPtShape.TabStop = false;
            this.groupConPtShape.Text = "形状";
            // 
            // radioDiamond
            // 
            this.radioDiamond.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioDiamond.Location = new System.Drawing.Point(6, 63);
            this.radioDiamond.Name = "radioDiamond";
            this.radioDiamond.Size = new System.Drawing.Size(74, 22);
            this.radioDiamond.TabIndex = 2;
            this.radioDiamond.Tag = "2";
            this.radioDiamond.Text = "◇";
            this.radioDiamond.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioDiamond.UseVisualStyleBackColor = true;
            // 
            // radioCircle
            // 
            this.radioCircle.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioCircle.Checked = true;
            this.radioCircle.Location = new System.Drawing.Point(6, 19);
            this.radioCircle.Name = "radioCircle";
            this.radioCircle.Size = new System.Drawing.Size(74, 22);
            this.radioCircle.TabIndex = 0;
            this.radioCircle.TabStop = true;
            this.radioCircle.Tag = "0";
            this.radioCircle.Text = "○";
            this.radioCircle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioCircle.UseVisualStyleBackColor = true;
            // 
            // radioSquare
            // 
            this.radioSquare.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioSquare.Location = new System.Drawing.Point(6, 41);
            this.radioSquare.Name = "radioSquare";
            this.radioSquare.Size = new System.Drawing.Size(74, 22);
            this.radioSquare.TabIndex = 1;
            this.radioSquare.Tag = "1";
            this.radioSquare.Text = "□";
            this.radioSquare.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioSquare.UseVisualStyleBackColor = true;
            // 
            // nudConPtSize
            // 
            this.nudConPtSize.DecimalPlaces = 1;
            this.nudConPtSize.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudConPtSize.Location = new System.Drawing.Point(46, 113);
            this.nudConPtSize.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudConPtSize.Name = "nudConPtSize";
            this.nudConPtSize.Size = new System.Drawing.Size(51, 19);
            this.nudConPtSize.TabIndex = 2;
            this.nudConPtSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nudConPtSize.Value = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            // 
            // labelConPt
            // 
            this.labelConPt.AutoSize = true;
            this.labelConPt.Location = new System.Drawing.Point(6, 115);
            this.labelConPt.Name = "labelConPt";
            this.labelConPt.Size = new System.Drawing.Size(34, 12);
            this.labelConPt.TabIndex = 1;
            this.labelConPt.Text = "サイズ";
            // 
            // groupBoxLoc
            // 
            this.groupBoxLoc.Controls.Add(this.pictureBoxLoc);
            this.groupBoxLoc.Controls.Add(this.numLocSpan);
            this.groupBoxLoc.Controls.Add(this.labelLocSpan);
            this.groupBoxLoc.Controls.Add(this.groupBox6);
            this.groupBoxLoc.Controls.Add(this.groupBox2);
            this.groupBoxLoc.Location = new System.Drawing.Point(6, 85);
            this.groupBoxLoc.Name = "groupBoxLoc";
            this.groupBoxLoc.Size = new System.Drawing.Size(586, 230);
            this.groupBoxLoc.TabIndex = 2;
            this.groupBoxLoc.TabStop = false;
            this.groupBoxLoc.Text = "ロケーションボックス";
            // 
            // pictureBoxLoc
            // 
            this.pictureBoxLoc.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBoxLoc.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBoxLoc.Location = new System.Drawing.Point(478, 170);
            this.pictureBoxLoc.Name = "pictureBoxLoc";
            this.pictureBoxLoc.Size = new System.Drawing.Size(93, 54);
            this.pictureBoxLoc.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBoxLoc.TabIndex = 7;
            this.pictureBoxLoc.TabStop = false;
            // 
            // numLocSpan
            // 
            this.numLocSpan.DecimalPlaces = 2;
            this.numLocSpan.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numLocSpan.Location = new System.Drawing.Point(204, 189);
            this.numLocSpan.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            131072});
            this.numLocSpan.Name = "numLocSpan";
            this.numLocSpan.Size = new System.Drawing.Size(56, 19);
            this.numLocSpan.TabIndex = 3;
            this.numLocSpan.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numLocSpan.Value = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            // 
            // labelLocSpan
            // 
            this.labelLocSpan.AutoSize = true;
            this.labelLocSpan.Location = new System.Drawing.Point(12, 193);
            this.labelLocSpan.Name = "labelLocSpan";
            this.labelLocSpan.Size = new System.Drawing.Size(183, 12);
            this.labelLocSpan.TabIndex = 2;
            this.labelLocSpan.Text = "External端子とInternal端子との間隔";
            // 
            // groupBox6
            // 
            this.groupBox6.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox6.Controls.Add(this.txtLocCI);
            this.groupBox6.Controls.Add(this.btnLocCI);
            this.groupBox6.Controls.Add(this.txtLocCE);
            this.groupBox6.Controls.Add(this.labelLocCI);
            this.groupBox6.Controls.Add(this.btnLocCE);
            this.groupBox6.Controls.Add(this.labelLocCE);
            this.groupBox6.Location = new System.Drawing.Point(6, 95);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(574, 71);
            this.groupBox6.TabIndex = 1;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "コネクタ";
            // 
            // txtLocCI
            // 
            this.txtLocCI.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLocCI.Location = new System.Drawing.Point(58, 43);
            this.txtLocCI.Name = "txtLocCI";
            this.txtLocCI.Size = new System.Drawing.Size(442, 19);
            this.txtLocCI.TabIndex = 4;
            this.txtLocCI.Click += new System.EventHandler(this.txtLoc_Click);
            // 
            // btnLocCI
            // 
            this.btnLocCI.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLocCI.Location = new System.Drawing.Point(506, 41);
            this.btnLocCI.Name = "btnLocCI";
            this.btnLocCI.Size = new System.Drawing.Size(59, 21);
            this.btnLocCI.TabIndex = 5;
            this.btnLocCI.Text = "参照";
            this.btnLocCI.UseVisualStyleBackColor = true;
            this.btnLocCI.Click += new System.EventHandler(this.btnLocCI_Click);
            // 
            // txtLocCE
            // 
            this.txtLocCE.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLocCE.Location = new System.Drawing.Point(58, 23);
            this.txtLocCE.Name = "txtLocCE";
            this.txtLocCE.Size = new System.Drawing.Size(442, 19);
            this.txtLocCE.TabIndex = 1;
            this.txtLocCE.Click += new System.EventHandler(this.txtLoc_Click);
            // 
            // labelLocCI
            // 
            this.labelLocCI.AutoSize = true;
            this.labelLocCI.Location = new System.Drawing.Point(6, 46);
            this.labelLocCI.Name = "labelLocCI";
            this.labelLocCI.Size = new System.Drawing.Size(43, 12);
            this.labelLocCI.TabIndex = 3;
            this.labelLocCI.Text = "Internal";
            // 
            // btnLocCE
            // 
            this.btnLocCE.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLocCE.Location = new System.Drawing.Point(506, 21);
            this.btnLocCE.Name = "btnLocCE";
            this.btnLocCE.Size = new System.Drawing.Size(59, 21);
            this.btnLocCE.TabIndex = 2;
            this.btnLocCE.Text = "参照";
            this.btnLocCE.UseVisualStyleBackColor = true;
            this.btnLocCE.Click += new System.EventHandler(this.btnLocCE_Click);
            // 
            // labelLocCE
            // 
            this.labelLocCE.AutoSize = true;
            this.labelLocCE.Location = new System.Drawing.Point(6, 25);
            this.labelLocCE.Name = "labelLocCE";
            this.labelLocCE.Size = new System.Drawing.Size(47, 12);
            this.labelLocCE.TabIndex = 0;
            this.labelLocCE.Text = "External";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.txtLocTI);
            this.groupBox2.Controls.Add(this.btnLocTI);
            this.groupBox2.Controls.Add(this.txtLocTE);
            this.groupBox2.Controls.Add(this.labelLocTI);
            this.groupBox2.Controls.Add(this.btnLocTE);
            this.groupBox2.Controls.Add(this.labelLocTE);
            this.groupBox2.Location = new System.Drawing.Point(6, 18);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(574, 71);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "端子";
            // 
            // txtLocTI
            // 
            this.txtLocTI.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLocTI.Location = new System.Drawing.Point(58, 43);
            this.txtLocTI.Name = "txtLocTI";
            this.txtLocTI.Size = new System.Drawing.Size(442, 19);
            this.txtLocTI.TabIndex = 4;
            this.txtLocTI.Click += new System.EventHandler(this.txtLoc_Click);
            // 
            // btnLocTI
            // 
            this.btnLocTI.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLocTI.Location = new System.Drawing.Point(506, 41);
            this.btnLocTI.Name = "btnLocTI";
            this.btnLocTI.Size = new System.Drawing.Size(59, 21);
            this.btnLocTI.TabIndex = 5;
            this.btnLocTI.Text = "参照";
            this.btnLocTI.UseVisualStyleBackColor = true;
            this.btnLocTI.Click += new System.EventHandler(this.btnLocTI_Click);
            // 
            // txtLocTE
            // 
            this.txtLocTE.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtLocTE.Location = new System.Drawing.Point(58, 23);
            this.txtLocTE.Name = "txtLocTE";
            this.txtLocTE.Size = new System.Drawing.Size(442, 19);
            this.txtLocTE.TabIndex = 1;
            this.txtLocTE.Click += new System.EventHandler(this.txtLoc_Click);
            // 
            // labelLocTI
            // 
            this.labelLocTI.AutoSize = true;
            this.labelLocTI.Location = new System.Drawing.Point(6, 46);
            this.labelLocTI.Name = "labelLocTI";
            this.labelLocTI.Size = new System.Drawing.Size(43, 12);
            this.labelLocTI.TabIndex = 3;
            this.labelLocTI.Text = "Internal";
            // 
            // btnLocTE
            // 
            this.btnLocTE.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLocTE.Location = new System.Drawing.Point(506, 21);
            this.btnLocTE.Name = "btnLocTE";
            this.btnLocTE.Size = new System.Drawing.Size(59, 21);
            this.btnLocTE.TabIndex = 2;
            this.btnLocTE.Text = "参照";
            this.btnLocTE.UseVisualStyleBackColor = true;
            this.btnLocTE.Click += new System.EventHandler(this.btnLocTE_Click);
            // 
            // labelLocTE
            // 
            this.labelLocTE.AutoSize = true;
            this.labelLocTE.Location = new System.Drawing.Point(6, 25);
            this.labelLocTE.Name = "labelLocTE";
            this.labelLocTE.Size = new System.Drawing.Size(47, 12);
            this.labelLocTE.TabIndex = 0;
            this.labelLocTE.Text = "External";
            // 
            // groupBoxChohyo
            // 
            this.groupBoxChohyo.Controls.Add(this.rdbChohyoNewLine);
            this.groupBoxChohyo.Controls.Add(this.rdbChohyoRow);
            this.groupBoxChohyo.Controls.Add(this.rdbChohyoExpan);
            this.groupBoxChohyo.Location = new System.Drawing.Point(181, 6);
            this.groupBoxChohyo.Name = "groupBoxChohyo";
            this.groupBoxChohyo.Size = new System.Drawing.Size(299, 73);
            this.groupBoxChohyo.TabIndex = 1;
            this.groupBoxChohyo.TabStop = false;
            this.groupBoxChohyo.Text = "帳票作成時、指定行幅内に文字が入りきらない場合";
            // 
            // rdbChohyoNewLine
            // 
            this.rdbChohyoNewLine.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbChohyoNewLine.Enabled = false;
            this.rdbChohyoNewLine.Location = new System.Drawing.Point(195, 31);
            this.rdbChohyoNewLine.Name = "rdbChohyoNewLine";
            this.rdbChohyoNewLine.Size = new System.Drawing.Size(95, 22);
            this.rdbChohyoNewLine.TabIndex = 2;
            this.rdbChohyoNewLine.Tag = "2";
            this.rdbChohyoNewLine.Text = "改行する";
            this.rdbChohyoNewLine.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbChohyoNewLine.UseVisualStyleBackColor = true;
            this.rdbChohyoNewLine.Visible = false;
            // 
            // rdbChohyoRow
            // 
            this.rdbChohyoRow.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbChohyoRow.Checked = true;
            this.rdbChohyoRow.Location = new System.Drawing.Point(6, 31);
            this.rdbChohyoRow.Name = "rdbChohyoRow";
            this.rdbChohyoRow.Size = new System.Drawing.Size(95, 22);
            this.rdbChohyoRow.TabIndex = 0;
            this.rdbChohyoRow.TabStop = true;
            this.rdbChohyoRow.Tag = "0";
            this.rdbChohyoRow.Text = "そのまま出力する";
            this.rdbChohyoRow.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbChohyoRow.UseVisualStyleBackColor = true;
            // 
            // rdbChohyoExpan
            // 
            this.rdbChohyoExpan.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbChohyoExpan.Enabled = false;
            this.rdbChohyoExpan.Location = new System.Drawing.Point(100, 31);
            this.rdbChohyoExpan.Name = "rdbChohyoExpan";
            this.rdbChohyoExpan.Size = new System.Drawing.Size(95, 22);
            this.rdbChohyoExpan.TabIndex = 1;
            this.rdbChohyoExpan.Tag = "1";
            this.rdbChohyoExpan.Text = "行幅を拡げる";
            this.rdbChohyoExpan.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbChohyoExpan.UseVisualStyleBackColor = true;
            this.rdbChohyoExpan.Visible = false;
            // 
            // groupBoxWireStyle
            // 
            this.groupBoxWireStyle.Controls.Add(this.nudTwistWidth);
            this.groupBoxWireStyle.Controls.Add(this.labelTwistWidth);
            this.groupBoxWireStyle.Controls.Add(this.nudJumpSymRad);
            this.groupBoxWireStyle.Controls.Add(this.labelJumpSymRad);
            this.groupBoxWireStyle.Controls.Add(this.groupBoxCross);
            this.groupBoxWireStyle.Controls.Add(this.groupBoxTMark);
            this.groupBoxWireStyle.Location = new System.Drawing.Point(6, 321);
            this.groupBoxWireStyle.Name = "groupBoxWireStyle";
            this.groupBoxWireStyle.Size = new System.Drawing.Size(195, 141);
            this.groupBoxWireStyle.TabIndex = 3;
            this.groupBoxWireStyle.TabStop = false;
            this.groupBoxWireStyle.Text = "配線スタイル";
            // 
            // nudTwistWidth
            // 
            this.nudTwistWidth.DecimalPlaces = 1;
            this.nudTwistWidth.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudTwistWidth.Location = new System.Drawing.Point(138, 113);
            this.nudTwistWidth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudTwistWidth.Name = "nudTwistWidth";
            this.nudTwistWidth.Size = new System.Drawing.Size(51, 19);
            this.nudTwistWidth.TabIndex = 5;
            this.nudTwistWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nudTwistWidth.Value = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            // 
            // labelTwistWidth
            // 
            this.labelTwistWidth.AutoSize = true;
            this.labelTwistWidth.Location = new System.Drawing.Point(6, 117);
            this.labelTwistWidth.Name = "labelTwistWidth";
            this.labelTwistWidth.Size = new System.Drawing.Size(101, 12);
            this.labelTwistWidth.TabIndex = 4;
            this.labelTwistWidth.Text = "ツイストシンボルの幅";
            // 
            // nudJumpSymRad
            // 
            this.nudJumpSymRad.DecimalPlaces = 1;
            this.nudJumpSymRad.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudJumpSymRad.Location = new System.Drawing.Point(138, 91);
            this.nudJumpSymRad.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.nudJumpSymRad.Name = "nudJumpSymRad";
            this.nudJumpSymRad.Size = new System.Drawing.Size(51, 19);
            this.nudJumpSymRad.TabIndex = 3;
            this.nudJumpSymRad.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nudJumpSymRad.Value = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            // 
            // labelJumpSymRad
            // 
            this.labelJumpSymRad.AutoSize = true;
            this.labelJumpSymRad.Location = new System.Drawing.Point(6, 95);
            this.labelJumpSymRad.Name = "labelJumpSymRad";
            this.labelJumpSymRad.Size = new System.Drawing.Size(114, 12);
            this.labelJumpSymRad.TabIndex = 2;
            this.labelJumpSymRad.Text = "ジャンプシンボルの半径";
            // 
            // groupBoxCross
            // 
            this.groupBoxCross.Controls.Add(this.rdbCrossLoop);
            this.groupBoxCross.Controls.Add(this.rdbCrossNo);
            this.groupBoxCross.Controls.Add(this.rdbCrossGap);
            this.groupBoxCross.Location = new System.Drawing.Point(6, 18);
            this.groupBoxCross.Name = "groupBoxCross";
            this.groupBoxCross.Size = new System.Drawing.Size(89, 53);
            this.groupBoxCross.TabIndex = 0;
            this.groupBoxCross.TabStop = false;
            this.groupBoxCross.Text = "交差点";
            // 
            // rdbCrossLoop
            // 
            this.rdbCrossLoop.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbCrossLoop.Enabled = false;
            this.rdbCrossLoop.Location = new System.Drawing.Point(8, 63);
            this.rdbCrossLoop.Name = "rdbCrossLoop";
            this.rdbCrossLoop.Size = new System.Drawing.Size(74, 22);
            this.rdbCrossLoop.TabIndex = 2;
            this.rdbCrossLoop.Tag = "2";
            this.rdbCrossLoop.Text = "ループ";
            this.rdbCrossLoop.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbCrossLoop.UseVisualStyleBackColor = true;
            this.rdbCrossLoop.Visible = false;
            // 
            // rdbCrossNo
            // 
            this.rdbCrossNo.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbCrossNo.Checked = true;
            this.rdbCrossNo.Location = new System.Drawing.Point(8, 19);
            this.rdbCrossNo.Name = "rdbCrossNo";
            this.rdbCrossNo.Size = new System.Drawing.Size(74, 22);
            this.rdbCrossNo.TabIndex = 0;
            this.rdbCrossNo.TabStop = true;
            this.rdbCrossNo.Tag = "0";
            this.rdbCrossNo.Text = "なし";
            this.rdbCrossNo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbCrossNo.UseVisualStyleBackColor = true;
            // 
            // rdbCrossGap
            // 
            this.rdbCrossGap.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbCrossGap.Enabled = false;
            this.rdbCrossGap.Location = new System.Drawing.Point(8, 41);
            this.rdbCrossGap.Name = "rdbCrossGap";
            this.rdbCrossGap.Size = new System.Drawing.Size(74, 22);
            this.rdbCrossGap.TabIndex = 1;
            this.rdbCrossGap.Tag = "1";
            this.rdbCrossGap.Text = "ギャップ";
            this.rdbCrossGap.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbCrossGap.UseVisualStyleBackColor = true;
            this.rdbCrossGap.Visible = false;
            // 
            // groupBoxTMark
            // 
            this.groupBoxTMark.Controls.Add(this.rdbTAngle2);
            this.groupBoxTMark.Controls.Add(this.rdbTCircle);
            this.groupBoxTMark.Controls.Add(this.rdbTAngle1);
            this.groupBoxTMark.Location = new System.Drawing.Point(101, 18);
            this.groupBoxTMark.Name = "groupBoxTMark";
            this.groupBoxTMark.Size = new System.Drawing.Size(88, 53);
            this.groupBoxTMark.TabIndex = 1;
            this.groupBoxTMark.TabStop = false;
            this.groupBoxTMark.Text = "分岐点";
            // 
            // rdbTAngle2
            // 
            this.rdbTAngle2.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbTAngle2.Enabled = false;
            this.rdbTAngle2.Location = new System.Drawing.Point(6, 63);
            this.rdbTAngle2.Name = "rdbTAngle2";
            this.rdbTAngle2.Size = new System.Drawing.Size(74, 22);
            this.rdbTAngle2.TabIndex = 2;
            this.rdbTAngle2.Tag = "2";
            this.rdbTAngle2.Text = "角度2";
            this.rdbTAngle2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbTAngle2.UseVisualStyleBackColor = true;
            this.rdbTAngle2.Visible = false;
            // 
            // rdbTCircle
            // 
            this.rdbTCircle.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbTCircle.Checked = true;
            this.rdbTCircle.Location = new System.Drawing.Point(6, 19);
            this.rdbTCircle.Name = "rdbTCircle";
            this.rdbTCircle.Size = new System.Drawing.Size(74, 22);
            this.rdbTCircle.TabIndex = 0;
            this.rdbTCircle.TabStop = true;
            this.rdbTCircle.Tag = "0";
            this.rdbTCircle.Text = "交点マーク";
            this.rdbTCircle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbTCircle.UseVisualStyleBackColor = true;
            // 
            // rdbTAngle1
            // 
            this.rdbTAngle1.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbTAngle1.Enabled = false;
            this.rdbTAngle1.Location = new System.Drawing.Point(6, 41);
            this.rdbTAngle1.Name = "rdbTAngle1";
            this.rdbTAngle1.Size = new System.Drawing.Size(74, 22);
            this.rdbTAngle1.TabIndex = 1;
            this.rdbTAngle1.Tag = "1";
            this.rdbTAngle1.Text = "角度1";
            this.rdbTAngle1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbTAngle1.UseVisualStyleBackColor = true;
            this.rdbTAngle1.Visible = false;
            // 
            // groupBoxOrder
            // 
            this.groupBoxOrder.Controls.Add(this.rdbOrder3);
            this.groupBoxOrder.Controls.Add(this.rdbOrder1);
            this.groupBoxOrder.Controls.Add(this.rdbOrder2);
            this.groupBoxOrder.Controls.Add(this.rdbOrder0);
            this.groupBoxOrder.Location = new System.Drawing.Point(6, 6);
            this.groupBoxOrder.Name = "groupBoxOrder";
            this.groupBoxOrder.Size = new System.Drawing.Size(169, 73);
            this.groupBoxOrder.TabIndex = 0;
            this.groupBoxOrder.TabStop = false;
            this.groupBoxOrder.Text = "器具番号/線番の順序";
            // 
            // rdbOrder3
            // 
            this.rdbOrder3.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbOrder3.Location = new System.Drawing.Point(83, 41);
            this.rdbOrder3.Name = "rdbOrder3";
            this.rdbOrder3.Size = new System.Drawing.Size(76, 22);
            this.rdbOrder3.TabIndex = 3;
            this.rdbOrder3.Tag = "3";
            this.rdbOrder3.Text = "右下→左上";
            this.rdbOrder3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbOrder3.UseVisualStyleBackColor = true;
            // 
            // rdbOrder1
            // 
            this.rdbOrder1.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbOrder1.Location = new System.Drawing.Point(6, 41);
            this.rdbOrder1.Name = "rdbOrder1";
            this.rdbOrder1.Size = new System.Drawing.Size(76, 22);
            this.rdbOrder1.TabIndex = 2;
            this.rdbOrder1.Tag = "1";
            this.rdbOrder1.Text = "左下→右上";
            this.rdbOrder1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbOrder1.UseVisualStyleBackColor = true;
            // 
            // rdbOrder2
            // 
            this.rdbOrder2.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbOrder2.Location = new System.Drawing.Point(83, 18);
            this.rdbOrder2.Name = "rdbOrder2";
            this.rdbOrder2.Size = new System.Drawing.Size(76, 22);
            this.rdbOrder2.TabIndex = 1;
            this.rdbOrder2.Tag = "2";
            this.rdbOrder2.Text = "右上→左下";
            this.rdbOrder2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbOrder2.UseVisualStyleBackColor = true;
            // 
            // rdbOrder0
            // 
            this.rdbOrder0.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbOrder0.Checked = true;
            this.rdbOrder0.Location = new System.Drawing.Point(6, 18);
            this.rdbOrder0.Name = "rdbOrder0";
            this.rdbOrder0.Size = new System.Drawing.Size(76, 22);
            this.rdbOrder0.TabIndex = 0;
            this.rdbOrder0.TabStop = true;
            this.rdbOrder0.Tag = "0";
            this.rdbOrder0.Text = "左上→右下";
            this.rdbOrder0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbOrder0.UseVisualStyleBackColor = true;
            // 
            // groupBoxXref
            // 
            this.groupBoxXref.Controls.Add(this.groupBoxXrefAddress);
            this.groupBoxXref.Controls.Add(this.groupBoxXrefDisp);
            this.groupBoxXref.Location = new System.Drawing.Point(207, 321);
            this.groupBoxXref.Name = "groupBoxXref";
            this.groupBoxXref.Size = new System.Drawing.Size(273, 141);
            this.groupBoxXref.TabIndex = 4;
            this.groupBoxXref.TabStop = false;
            this.groupBoxXref.Text = "クロスリファレンス表示形式";
            // 
            // groupBoxXrefAddress
            // 
            this.groupBoxXrefAddress.Controls.Add(this.rdbZuwakuH_V);
            this.groupBoxXrefAddress.Controls.Add(this.rdbZuwakuV_H);
            this.groupBoxXrefAddress.Location = new System.Drawing.Point(6, 31);
            this.groupBoxXrefAddress.Name = "groupBoxXrefAddress";
            this.groupBoxXrefAddress.Size = new System.Drawing.Size(125, 72);
            this.groupBoxXrefAddress.TabIndex = 0;
            this.groupBoxXrefAddress.TabStop = false;
            this.groupBoxXrefAddress.Text = "図枠アドレス形式";
            // 
            // rdbZuwakuH_V
            // 
            this.rdbZuwakuH_V.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbZuwakuH_V.Checked = true;
            this.rdbZuwakuH_V.Location = new System.Drawing.Point(6, 18);
            this.rdbZuwakuH_V.Name = "rdbZuwakuH_V";
            this.rdbZuwakuH_V.Size = new System.Drawing.Size(114, 22);
            this.rdbZuwakuH_V.TabIndex = 0;
            this.rdbZuwakuH_V.TabStop = true;
            this.rdbZuwakuH_V.Tag = "0";
            this.rdbZuwakuH_V.Text = "水平-垂直";
            this.rdbZuwakuH_V.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbZuwakuH_V.UseVisualStyleBackColor = true;
            // 
            // rdbZuwakuV_H
            // 
            this.rdbZuwakuV_H.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbZuwakuV_H.Enabled = false;
            this.rdbZuwakuV_H.Location = new System.Drawing.Point(6, 39);
            this.rdbZuwakuV_H.Name = "rdbZuwakuV_H";
            this.rdbZuwakuV_H.Size = new System.Drawing.Size(114, 22);
            this.rdbZuwakuV_H.TabIndex = 1;
            this.rdbZuwakuV_H.Tag = "1";
            this.rdbZuwakuV_H.Text = "垂直-水平";
            this.rdbZuwakuV_H.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbZuwakuV_H.UseVisualStyleBackColor = true;
            this.rdbZuwakuV_H.Visible = false;
            // 
            // groupBoxXrefDisp
            // 
            this.groupBoxXrefDisp.Controls.Add(this.rdbPageNameAddress);
            this.groupBoxXrefDisp.Controls.Add(this.rdbPageNumberAddress);
            this.groupBoxXrefDisp.Location = new System.Drawing.Point(137, 31);
            this.groupBoxXrefDisp.Name = "groupBoxXrefDisp";
            this.groupBoxXrefDisp.Size = new System.Drawing.Size(129, 72);
            this.groupBoxXrefDisp.TabIndex = 1;
            this.groupBoxXrefDisp.TabStop = false;
            this.groupBoxXrefDisp.Text = "リファレンス先表示形式";
            // 
            // rdbPageNameAddress
            // 
            this.rdbPageNameAddress.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbPageNameAddress.Location = new System.Drawing.Point(6, 40);
            this.rdbPageNameAddress.Name = "rdbPageNameAddress";
            this.rdbPageNameAddress.Size = new System.Drawing.Size(114, 22);
            this.rdbPageNameAddress.TabIndex = 1;
            this.rdbPageNameAddress.Tag = "1";
            this.rdbPageNameAddress.Text = "ページ名-アドレス";
            this.rdbPageNameAddress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbPageNameAddress.UseVisualStyleBackColor = true;
            // 
            // rdbPageNumberAddress
            // 
            this.rdbPageNumberAddress.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbPageNumberAddress.Checked = true;
            this.rdbPageNumberAddress.Location = new System.Drawing.Point(6, 18);
            this.rdbPageNumberAddress.Name = "rdbPageNumberAddress";
            this.rdbPageNumberAddress.Size = new System.Drawing.Size(114, 22);
            this.rdbPageNumberAddress.TabIndex = 0;
            this.rdbPageNumberAddress.TabStop = true;
            this.rdbPageNumberAddress.Tag = "0";
            this.rdbPageNumberAddress.Text = "ページ番号-アドレス";
            this.rdbPageNumberAddress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbPageNumberAddress.UseVisualStyleBackColor = true;
            // 
            // tabSetten
            // 
            this.tabSetten.Controls.Add(this.groupContactTableAddress);
            this.tabSetten.Controls.Add(this.label14);
            this.tabSetten.Controls.Add(this.label13);
            this.tabSetten.Controls.Add(this.txtBaseSettenFileName);
            this.tabSetten.Controls.Add(this.btnBaseSettenFileName);
            this.tabSetten.Controls.Add(this.label11);
            this.tabSetten.Controls.Add(this.numDistY);
            this.tabSetten.Controls.Add(this.label10);
            this.tabSetten.Controls.Add(this.numDistX);
            this.tabSetten.Controls.Add(this.label9);
            this.tabSetten.Location = new System.Drawing.Point(4, 22);
            this.tabSetten.Name = "tabSetten";
            this.tabSetten.Padding = new System.Windows.Forms.Padding(3);
            this.tabSetten.Size = new System.Drawing.Size(646, 541);
            this.tabSetten.TabIndex = 7;
            this.tabSetten.Text = "接点表";
            this.tabSetten.UseVisualStyleBackColor = true;
            // 
            // groupContactTableAddress
            // 
            this.groupContactTableAddress.Controls.Add(this.radioPageName);
            this.groupContactTableAddress.Controls.Add(this.radioPageNumber);
            this.groupContactTableAddress.Location = new System.Drawing.Point(342, 115);
            this.groupContactTableAddress.Name = "groupContactTableAddress";
            this.groupContactTableAddress.Size = new System.Drawing.Size(233, 44);
            this.groupContactTableAddress.TabIndex = 12;
            this.groupContactTableAddress.TabStop = false;
            this.groupContactTableAddress.Text = "アドレス表記";
            // 
            // radioPageName
            // 
            this.radioPageName.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioPageName.Location = new System.Drawing.Point(138, 15);
            this.radioPageName.Name = "radioPageName";
            this.radioPageName.Size = new System.Drawing.Size(80, 24);
            this.radioPageName.TabIndex = 1;
            this.radioPageName.TabStop = true;
            this.radioPageName.Tag = "1";
            this.radioPageName.Text = "ページ名";
            this.radioPageName.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioPageName.UseVisualStyleBackColor = true;
            // 
            // radioPageNumber
            // 
            this.radioPageNumber.Appearance = System.Windows.Forms.Appearance.Button;
            this.radioPageNumber.Location = new System.Drawing.Point(52, 15);
            this.radioPageNumber.Name = "radioPageNumber";
            this.radioPageNumber.Size = new System.Drawing.Size(80, 24);
            this.radioPageNumber.TabIndex = 0;
            this.radioPageNumber.TabStop = true;
            this.radioPageNumber.Tag = "0";
            this.radioPageNumber.Text = "ページ番号";
            this.radioPageNumber.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.radioPageNumber.UseVisualStyleBackColor = true;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(119, 65);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(450, 12);
            this.label14.TabIndex = 6;
            this.label14.Text = "※接点表既定フォーム ＝ 該当する型式の接点表フォームが存在しないときに使用するフォーム";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(6, 39);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(101, 12);
            this.label13.TabIndex = 3;
            this.label13.Text = "接点表既定フォーム";
            // 
            // txtBaseSettenFileName
            // 
            this.txtBaseSettenFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtBaseSettenFileName.Location = new System.Drawing.Point(125, 36);
            this.txtBaseSettenFileName.Name = "txtBaseSettenFileName";
            this.txtBaseSettenFileName.Size = new System.Drawing.Size(450, 19);
            this.txtBaseSettenFileName.TabIndex = 4;
            // 
            // btnBaseSettenFileName
            // 
            this.btnBaseSettenFileName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnBaseSettenFileName.Location = new System.Drawing.Point(581, 35);
            this.btnBaseSettenFileName.Name = "btnBaseSettenFileName";
            this.btnBaseSettenFileName.Size = new System.Drawing.Size(59, 21);
            this.btnBaseSettenFileName.TabIndex = 5;
            this.btnBaseSettenFileName.Text = "参照";
            this.btnBaseSettenFileName.UseVisualStyleBackColor = true;
            this.btnBaseSettenFileName.Click += new System.EventHandler(this.btnBaseSettenFileName_Click);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(230, 142);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(12, 12);
            this.label11.TabIndex = 10;
            this.label11.Text = "Y";
            // 
            // numDistY
            // 
            this.numDistY.DecimalPlaces = 1;
            this.numDistY.Location = new System.Drawing.Point(248, 140);
            this.numDistY.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numDistY.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
            this.numDistY.Name = "numDistY";
            this.numDistY.Size = new System.Drawing.Size(73, 19);
            this.numDistY.TabIndex = 11;
            this.numDistY.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numDistY.Value = new decimal(new int[] {
            20,
            0,
            0,
            -2147483648});
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(230, 117);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(12, 12);
            this.label10.TabIndex = 8;
            this.label10.Text = "X";
            // 
            // numDistX
            // 
            this.numDistX.DecimalPlaces = 1;
            this.numDistX.Location = new System.Drawing.Point(248, 115);
            this.numDistX.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numDistX.Minimum = new decimal(new int[] {
            1000,
            0,
            0,
            -2147483648});
            this.numDistX.Name = "numDistX";
            this.numDistX.Size = new System.Drawing.Size(73, 19);
            this.numDistX.TabIndex = 9;
            this.numDistX.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(6, 117);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(206, 12);
            this.label9.TabIndex = 7;
            this.label9.Text = "コイル　～　接点表　挿入基点間　の距離";
            // 
            // tabSymbol
            // 
            this.tabSymbol.Controls.Add(this.gBoxXrefFormat);
            this.tabSymbol.Controls.Add(this.groupBox8);
            this.tabSymbol.Location = new System.Drawing.Point(4, 22);
            this.tabSymbol.Name = "tabSymbol";
            this.tabSymbol.Padding = new System.Windows.Forms.Padding(3);
            this.tabSymbol.Size = new System.Drawing.Size(646, 541);
            this.tabSymbol.TabIndex = 11;
            this.tabSymbol.Tag = "SYMBOL";
            this.tabSymbol.Text = "シンボル";
            this.tabSymbol.UseVisualStyleBackColor = true;
            // 
            // gBoxXrefFormat
            // 
            this.gBoxXrefFormat.Controls.Add(this.labelXrefFormat);
            this.gBoxXrefFormat.Controls.Add(this.labelXrefFormatItem);
            this.gBoxXrefFormat.Controls.Add(this.comboBoxXrefFormatItem);
            this.gBoxXrefFormat.Controls.Add(this.txtXrefFormat);
            this.gBoxXrefFormat.Controls.Add(this.rdbXrefFormatAdd);
            this.gBoxXrefFormat.Location = new System.Drawing.Point(6, 75);
            this.gBoxXrefFormat.Name = "gBoxXrefFormat";
            this.gBoxXrefFormat.Size = new System.Drawing.Size(634, 76);
            this.gBoxXrefFormat.TabIndex = 1;
            this.gBoxXrefFormat.TabStop = false;
            this.gBoxXrefFormat.Text = "書式（リファレンス）";
            // 
            // labelXrefFormat
            // 
            this.labelXrefFormat.AutoSize = true;
            this.labelXrefFormat.Location = new System.Drawing.Point(10, 52);
            this.labelXrefFormat.Name = "labelXrefFormat";
            this.labelXrefFormat.Size = new System.Drawing.Size(29, 12);
            this.labelXrefFormat.TabIndex = 3;
            this.labelXrefFormat.Text = "書式";
            // 
            // labelXrefFormatItem
            // 
            this.labelXrefFormatItem.AutoSize = true;
            this.labelXrefFormatItem.Location = new System.Drawing.Point(10, 26);
            this.labelXrefFormatItem.Name = "labelXrefFormatItem";
            this.labelXrefFormatItem.Size = new System.Drawing.Size(29, 12);
            this.labelXrefFormatItem.TabIndex = 0;
            this.labelXrefFormatItem.Text = "項目";
            // 
            // comboBoxXrefFormatItem
            // 
            this.comboBoxXrefFormatItem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxXrefFormatItem.FormattingEnabled = true;
            this.comboBoxXrefFormatItem.Location = new System.Drawing.Point(45, 23);
            this.comboBoxXrefFormatItem.Name = "comboBoxXrefFormatItem";
            this.comboBoxXrefFormatItem.Size = new System.Drawing.Size(113, 20);
            this.comboBoxXrefFormatItem.TabIndex = 1;
            // 
            // txtXrefFormat
            // 
            this.txtXrefFormat.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtXrefFormat.Location = new System.Drawing.Point(45, 49);
            this.txtXrefFormat.Name = "txtXrefFormat";
            this.txtXrefFormat.Size = new System.Drawing.Size(583, 19);
            this.txtXrefFormat.TabIndex = 4;
            // 
            // rdbXrefFormatAdd
            // 
            this.rdbXrefFormatAdd.Location = new System.Drawing.Point(168, 22);
            this.rdbXrefFormatAdd.Name = "rdbXrefFormatAdd";
            this.rdbXrefFormatAdd.Size = new System.Drawing.Size(43, 22);
            this.rdbXrefFormatAdd.TabIndex = 2;
            this.rdbXrefFormatAdd.Tag = "0";
            this.rdbXrefFormatAdd.Text = "追加";
            this.rdbXrefFormatAdd.UseVisualStyleBackColor = true;
            this.rdbXrefFormatAdd.Click += new System.EventHandler(this.rdbXrefFormatAdd_Click);
            // 
            // groupBox8
            // 
            this.groupBox8.Controls.Add(this.groupBox9);
            this.groupBox8.Location = new System.Drawing.Point(6, 6);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(634, 63);
            this.groupBox8.TabIndex = 0;
            this.groupBox8.TabStop = false;
            this.groupBox8.Text = "回路シンボル";
            // 
            // groupBox9
            // 
            this.groupBox9.Controls.Add(this.chkTopped);
            this.groupBox9.Location = new System.Drawing.Point(6, 18);
            this.groupBox9.Name = "groupBox9";
            this.groupBox9.Size = new System.Drawing.Size(622, 39);
            this.groupBox9.TabIndex = 0;
            this.groupBox9.TabStop = false;
            this.groupBox9.Text = "属性の上詰め";
            // 
            // chkTopped
            // 
            this.chkTopped.AutoSize = true;
            this.chkTopped.Location = new System.Drawing.Point(6, 18);
            this.chkTopped.Name = "chkTopped";
            this.chkTopped.Size = new System.Drawing.Size(284, 16);
            this.chkTopped.TabIndex = 0;
            this.chkTopped.Text = "シンボル属性挿入時、歯抜けの部分を上方向に詰める";
            this.chkTopped.UseVisualStyleBackColor = true;
            // 
            // selectLocPath
            // 
            this.selectLocPath.DefaultExt = "*.png";
            this.selectLocPath.Filter = "DWGファイル|*.dwg";
            // 
            // selectZuwakuDwg
            // 
            this.selectZuwakuDwg.Filter = "DWGファイル|*.dwg";
            // 
            // buttonOutputXML
            // 
            this.buttonOutputXML.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOutputXML.Location = new System.Drawing.Point(20, 589);
            this.buttonOutputXML.Name = "buttonOutputXML";
            this.buttonOutputXML.Size = new System.Drawing.Size(70, 29);
            this.buttonOutputXML.TabIndex = 40;
            this.buttonOutputXML.Text = "エクスポート";
            this.buttonOutputXML.UseVisualStyleBackColor = true;
            this.buttonOutputXML.Visible = false;
            this.buttonOutputXML.Click += new System.EventHandler(this.buttonOutputXML_Click);
            // 
            // buttonInputXML
            // 
            this.buttonInputXML.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonInputXML.Location = new System.Drawing.Point(96, 589);
            this.buttonInputXML.Name = "buttonInputXML";
            this.buttonInputXML.Size = new System.Drawing.Size(70, 29);
            this.buttonInputXML.TabIndex = 41;
            this.buttonInputXML.Text = "インポート";
            this.buttonInputXML.UseVisualStyleBackColor = true;
            this.buttonInputXML.Visible = false;
            this.buttonInputXML.Click += new System.EventHandler(this.buttonInputXML_Click);
            // 
            // FormSetting
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(683, 626);
            this.Controls.Add(this.buttonInputXML);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.buttonOutputXML);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormSetting";
            this.Text = "";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormSetting_FormClosed);
            this.Load += new System.EventHandler(this.FormSetting_Load);
            this.tabControl.ResumeLayout(false);
            this.tabProject.ResumeLayout(false);
            this.tabProject.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.tabFolder.ResumeLayout(false);
            this.tabFolder.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.tabPage.ResumeLayout(false);
            this.panelPage.ResumeLayout(false);
            this.panelPage.PerformLayout();
            this.groupBox7.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numPageNo)).EndInit();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBoxScale.ResumeLayout(false);
            this.groupBoxScale.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numScale2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numScale1)).EndInit();
            this.tabStyle.ResumeLayout(false);
            this.tabSenban.ResumeLayout(false);
            this.groupBoxCableList.ResumeLayout(false);
            this.groupBoxCableTerminal.ResumeLayout(false);
            this.groupBoxCableTerminal.PerformLayout();
            this.groupConPt.ResumeLayout(false);
            this.groupConPt.PerformLayout();
            this.groupConPtShape.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudConPtSize)).EndInit();
            this.groupBoxLoc.ResumeLayout(false);
            this.groupBoxLoc.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLoc)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLocSpan)).EndInit();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBoxChohyo.ResumeLayout(false);
            this.groupBoxWireStyle.ResumeLayout(false);
            this.groupBoxWireStyle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTwistWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudJumpSymRad)).EndInit();
            this.groupBoxCross.ResumeLayout(false);
            this.groupBoxTMark.ResumeLayout(false);
            this.groupBoxOrder.ResumeLayout(false);
            this.groupBoxXref.ResumeLayout(false);
            this.groupBoxXrefAddress.ResumeLayout(false);
            this.groupBoxXrefDisp.ResumeLayout(false);
            this.tabSetten.ResumeLayout(false);
            this.tabSetten.PerformLayout();
            this.groupContactTableAddress.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numDistY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numDistX)).EndInit();
            this.tabSymbol.ResumeLayout(false);
            this.gBoxXrefFormat.ResumeLayout(false);
            this.gBoxXrefFormat.PerformLayout();
            this.groupBox8.ResumeLayout(false);
            this.groupBox9.ResumeLayout(false);
            this.groupBox9.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components;

        public System.Windows.Forms.TabControl tabControl;
        public System.Windows.Forms.Button btnOK;
        public System.Windows.Forms.Button btnCancel;
        public System.Windows.Forms.TabPage tabSenban;
        public System.Windows.Forms.TabPage tabStyle;
        public UserCtrlSenban usrCtrlSenban;
        public System.Windows.Forms.GroupBox groupBoxLoc;
        public System.Windows.Forms.Button btnLocTE;
        public System.Windows.Forms.Label labelLocTE;
        public System.Windows.Forms.GroupBox groupBoxChohyo;
        public EVNETO.GUI.Control.CustomRadioButton rdbChohyoNewLine;
        public EVNETO.GUI.Control.CustomRadioButton rdbChohyoRow;
        public EVNETO.GUI.Control.CustomRadioButton rdbChohyoExpan;
        public System.Windows.Forms.GroupBox groupBoxOrder;
        public EVNETO.GUI.Control.CustomRadioButton rdbOrder3;
        public EVNETO.GUI.Control.CustomRadioButton rdbOrder1;
        public EVNETO.GUI.Control.CustomRadioButton rdbOrder2;
        public EVNETO.GUI.Control.CustomRadioButton rdbOrder0;
        public System.Windows.Forms.GroupBox groupBoxWireStyle;
        public EVNETO.GUI.Control.CustomRadioButton rdbTCircle;
        public EVNETO.GUI.Control.CustomRadioButton rdbTAngle2;
        public EVNETO.GUI.Control.CustomRadioButton rdbTAngle1;
        public EVNETO.GUI.Control.CustomRadioButton rdbCrossLoop;
        public EVNETO.GUI.Control.CustomRadioButton rdbCrossGap;
        public EVNETO.GUI.Control.CustomRadioButton rdbCrossNo;
        public System.Windows.Forms.GroupBox groupBoxXref;
        public EVNETO.GUI.Control.CustomRadioButton rdbZuwakuV_H;
        public EVNETO.GUI.Control.CustomRadioButton rdbZuwakuH_V;
        public System.Windows.Forms.GroupBox groupBoxXrefDisp;
        public EVNETO.GUI.Control.CustomRadioButton rdbPageNameAddress;
        public EVNETO.GUI.Control.CustomRadioButton rdbPageNumberAddress;
        public System.Windows.Forms.GroupBox groupBoxTMark;
        public System.Windows.Forms.GroupBox groupBoxXrefAddress;
        public System.Windows.Forms.TabPage tabProject;
        public System.Windows.Forms.ComboBox cmbExistProject;
        public System.Windows.Forms.Label label5;
        public System.Windows.Forms.TextBox txtProjectName;
        public System.Windows.Forms.GroupBox groupBoxCross;
        public System.Windows.Forms.RichTextBox txtProjectDiscript;
        private System.Windows.Forms.FolderBrowserDialog folderBrowser;
        private System.Windows.Forms.OpenFileDialog selectLocPath;
        public UserCtrlAttribute usrCtrlProjectAtt;
        private System.Windows.Forms.OpenFileDialog selectZuwakuDwg;
        private System.Windows.Forms.TabPage tabSetten;
        public System.Windows.Forms.Label label14;
        public System.Windows.Forms.Label label13;
        public EVNETO.GUI.Control.CustomTextBox txtBaseSettenFileName;
        public System.Windows.Forms.Button btnBaseSettenFileName;
        public System.Windows.Forms.Label label11;
        public System.Windows.Forms.Label label10;
        public System.Windows.Forms.Label label9;
        public System.Windows.Forms.NumericUpDown numDistY;
        public System.Windows.Forms.NumericUpDown numDistX;
        public System.Windows.Forms.CheckBox chkExistProject;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TabPage tabFolder;
        private System.Windows.Forms.TabPage tabPage;
        private System.Windows.Forms.GroupBox groupBox5;
        public System.Windows.Forms.RichTextBox txtFolderDiscript;
        public System.Windows.Forms.Label label6;
        public System.Windows.Forms.TextBox txtFolderName;
        public System.Windows.Forms.Panel panelPage;
        public System.Windows.Forms.Label label12;
        public System.Windows.Forms.CheckBox chkExistPage;
        public System.Windows.Forms.ComboBox cmbExistPage;
        public System.Windows.Forms.NumericUpDown numPageNo;
        public System.Windows.Forms.Label label1;
        public System.Windows.Forms.RichTextBox txtPageDiscript;
        public System.Windows.Forms.GroupBox groupBox4;
        public System.Windows.Forms.TextBox txtLoc;
        public System.Windows.Forms.ListBox lstLoc;
        public System.Windows.Forms.GroupBox groupBoxScale;
        public System.Windows.Forms.NumericUpDown numScale2;
        public System.Windows.Forms.NumericUpDown numScale1;
        public System.Windows.Forms.Label label4;
        public System.Windows.Forms.Label lblZuwaku;
        public System.Windows.Forms.TextBox txtPageName;
        public System.Windows.Forms.TextBox txtZuwaku;
        public System.Windows.Forms.Button btnZuwaku;
        public UserCtrlAttribute usrCtlPageAtt;
        public System.Windows.Forms.Label lblSavePath;
        public EVNETO.GUI.Control.CustomTextBox txtSavePath;
        public System.Windows.Forms.Button btnSavePath;
        private System.Windows.Forms.GroupBox groupBox3;
        public EVNETO.GUI.Control.CustomComboBox cmbStandard;
        public System.Windows.Forms.Label lblComment;
        private System.Windows.Forms.Label labelLocSpan;
        private System.Windows.Forms.GroupBox groupBox6;
        public System.Windows.Forms.Button btnLocCI;
        public System.Windows.Forms.Label labelLocCI;
        public System.Windows.Forms.Button btnLocCE;
        public System.Windows.Forms.Label labelLocCE;
        private System.Windows.Forms.GroupBox groupBox2;
        public System.Windows.Forms.Button btnLocTI;
        public System.Windows.Forms.Label labelLocTI;
        public System.Windows.Forms.PictureBox pictureBoxLoc;
        public System.Windows.Forms.ComboBox cmbPageKind;
        public System.Windows.Forms.Label label18;
        public System.Windows.Forms.NumericUpDown numLocSpan;
        public System.Windows.Forms.TextBox txtLocCI;
        public System.Windows.Forms.TextBox txtLocCE;
        public System.Windows.Forms.TextBox txtLocTI;
        public System.Windows.Forms.TextBox txtLocTE;
        private System.Windows.Forms.GroupBox groupBox7;
        public EVNETO.GUI.Control.CustomRadioButton radioDiamond;
        public EVNETO.GUI.Control.CustomRadioButton radioCircle;
        public EVNETO.GUI.Control.CustomRadioButton radioSquare;
        public System.Windows.Forms.NumericUpDown nudConPtSize;
        private System.Windows.Forms.Label labelConPt;
        public System.Windows.Forms.GroupBox groupConPt;
        public System.Windows.Forms.GroupBox groupConPtShape;
        public System.Windows.Forms.NumericUpDown nudJumpSymRad;
        private System.Windows.Forms.Label labelJumpSymRad;
        private System.Windows.Forms.RadioButton radioPageName;
        private System.Windows.Forms.RadioButton radioPageNumber;
        public System.Windows.Forms.GroupBox groupContactTableAddress;
        public System.Windows.Forms.TextBox txtCableExternal;
        public System.Windows.Forms.Button btnCableExternal;
        public System.Windows.Forms.Label labelCableExternal;
        public System.Windows.Forms.Label labelCableInternal;
        public System.Windows.Forms.TextBox txtCableInternal;
        public System.Windows.Forms.Button CableInternal;
        public System.Windows.Forms.GroupBox groupBoxCableTerminal;
        public System.Windows.Forms.NumericUpDown nudTwistWidth;
        private System.Windows.Forms.Label labelTwistWidth;
        private System.Windows.Forms.GroupBox groupBox8;
        private System.Windows.Forms.GroupBox groupBox9;
        public System.Windows.Forms.TabPage tabSymbol;
        public System.Windows.Forms.CheckBox chkTopped;
        public System.Windows.Forms.Button buttonOutputXML;
        public System.Windows.Forms.Button buttonInputXML;
        public System.Windows.Forms.GroupBox groupBoxCableList;
        public System.Windows.Forms.CheckBox chkIgnoreCableTerminal;
        public System.Windows.Forms.GroupBox gBoxXrefFormat;
        public System.Windows.Forms.Label labelXrefFormat;
        public System.Windows.Forms.Label labelXrefFormatItem;
        public System.Windows.Forms.TextBox txtXrefFormat;
        public System.Windows.Forms.Button rdbXrefFormatAdd;
        public System.Windows.Forms.ComboBox comboBoxXrefFormatItem;
    }
}
