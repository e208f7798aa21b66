using System.Drawing;

namespace EVNETO.Command.FreeSymbol
{
    partial class FormCreateFreeSymbol
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を破棄しない場合は false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
  this.groupBox4 = new System.Windows.Forms.GroupBox();
  this.pnlDevice = new System.Windows.Forms.Panel();
  this.rdbDeviceOther = new System.Windows.Forms.RadioButton();
  this.rdbRail = new System.Windows.Forms.RadioButton();
  this.rdbDuct = new System.Windows.Forms.RadioButton();
  this.pnlCircuit = new System.Windows.Forms.Panel();
  this.radioButton3 = new System.Windows.Forms.RadioButton();
  this.rdbBraker = new System.Windows.Forms.RadioButton();
  this.rdbCircuitOther = new System.Windows.Forms.RadioButton();
  this.rdbWatari = new System.Windows.Forms.RadioButton();
  this.rdbShield = new System.Windows.Forms.RadioButton();
  this.rdbTanshi = new System.Windows.Forms.RadioButton();
  this.rdbTwist = new System.Windows.Forms.RadioButton();
  this.rdbSetten = new System.Windows.Forms.RadioButton();
  this.rdbCoil = new System.Windows.Forms.RadioButton();
  this.rdbDevice = new System.Windows.Forms.RadioButton();
  this.rdbCircuit = new System.Windows.Forms.RadioButton();
  this.grpBoxType = new System.Windows.Forms.GroupBox();
  this.label2 = new System.Windows.Forms.Label();
  this.label1 = new System.Windows.Forms.Label();
  this.cmbFamily = new System.Windows.Forms.ComboBox();
  this.cmbStandard = new System.Windows.Forms.ComboBox();
  this.cmbFamilyName = new System.Windows.Forms.ComboBox();
  this.grpBoxAtt = new System.Windows.Forms.GroupBox();
  this.chkCanSwitch = new System.Windows.Forms.CheckBox();
  this.chkIsParent = new System.Windows.Forms.CheckBox();
  this.gridAtt = new System.Windows.Forms.DataGridView();
  this.ClmInsert = new System.Windows.Forms.DataGridViewCheckBoxColumn();
  this.ClmVisible = new System.Windows.Forms.DataGridViewCheckBoxColumn();
  this.ClmTag = new System.Windows.Forms.DataGridViewTextBoxColumn();
  this.ClmPrompt = new System.Windows.Forms.DataGridViewTextBoxColumn();
  this.ClmTextString = new System.Windows.Forms.DataGridViewTextBoxColumn();
  this.ClmLayer = new System.Windows.Forms.DataGridViewComboBoxColumn();
  this.ClmStyle = new System.Windows.Forms.DataGridViewComboBoxColumn();
  this.chkIsPrimary = new System.Windows.Forms.CheckBox();
  this.chkSenbanKeisho = new System.Windows.Forms.CheckBox();
  this.btnCatalog = new System.Windows.Forms.Button();
  this.btnInsertAtt = new System.Windows.Forms.Button();
  this.gBoxSetten = new System.Windows.Forms.GroupBox();
  this.chkIsHojo = new System.Windows.Forms.CheckBox();
  this.rdbASetten = new System.Windows.Forms.RadioButton();
  this.rdbBSetten = new System.Windows.Forms.RadioButton();
  this.gBoxScale = new System.Windows.Forms.GroupBox();
  this.numScale2 = new System.Windows.Forms.NumericUpDown();
  this.numScale1 = new System.Windows.Forms.NumericUpDown();
  this.label5 = new System.Windows.Forms.Label();
  this.gBoxWatari = new System.Windows.Forms.GroupBox();
  this.rdbSrc = new System.Windows.Forms.RadioButton();
  this.rdbDesc = new System.Windows.Forms.RadioButton();
  this.groupBox4.SuspendLayout();
  this.pnlDevice.SuspendLayout();
  this.pnlCircuit.SuspendLayout();
  this.grpBoxType.SuspendLayout();
  this.grpBoxAtt.SuspendLayout();
  ((System.ComponentModel.ISupportInitialize)(this.gridAtt)).BeginInit();
  this.gBoxSetten.SuspendLayout();
  this.gBoxScale.SuspendLayout();
  ((System.ComponentModel.ISupportInitialize)(this.numScale2)).BeginInit();
  ((System.ComponentModel.ISupportInitialize)(this.numScale1)).BeginInit();
  this.gBoxWatari.SuspendLayout();
  this.SuspendLayout();
  // 
  // groupBox4
  // 
  this.groupBox4.Controls.Add(this.pnlDevice);
  this.groupBox4.Controls.Add(this.pnlCircuit);
  this.groupBox4.Controls.Add(this.rdbDevice);
  this.groupBox4.Controls.Add(this.rdbCircuit);
  this.groupBox4.Location = new System.Drawing.Point(12, 12);
  this.groupBox4.Name = "groupBox4";
  this.groupBox4.Size = new System.Drawing.Size(601, 81);
  this.groupBox4.TabIndex = 1;
  this.groupBox4.TabStop = false;
  this.groupBox4.Text = "シンボル種別";
  // 
  // pnlDevice
  // 
  this.pnlDevice.Controls.Add(this.rdbDeviceOther);
  this.pnlDevice.Controls.Add(this.rdbRail);
  this.pnlDevice.Controls.Add(this.rdbDuct);
  this.pnlDevice.Location = new System.Drawing.Point(100, 50);
  this.pnlDevice.Name = "pnlDevice";
  this.pnlDevice.Size = new System.Drawing.Size(400, 25);
  this.pnlDevice.TabIndex = 19;
  // 
  // rdbDeviceOther
  // 
  this.rdbDeviceOther.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbDeviceOther.Checked = true;
  this.rdbDeviceOther.Location = new System.Drawing.Point(2, 1);
  this.rdbDeviceOther.Name = "rdbDeviceOther";
  this.rdbDeviceOther.Size = new System.Drawing.Size(55, 22);
  this.rdbDeviceOther.TabIndex = 6;
  this.rdbDeviceOther.TabStop = true;
  this.rdbDeviceOther.Tag = "9";
  this.rdbDeviceOther.Text = "基本";
  this.rdbDeviceOther.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbDeviceOther.UseVisualStyleBackColor = true;
  // 
  // rdbRail
  // 
  this.rdbRail.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbRail.Enabled = false;
  this.rdbRail.Location = new System.Drawing.Point(114, 1);
  this.rdbRail.Name = "rdbRail";
  this.rdbRail.Size = new System.Drawing.Size(55, 22);
  this.rdbRail.TabIndex = 1;
  this.rdbRail.Tag = "11";
  this.rdbRail.Text = "レール";
  this.rdbRail.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbRail.UseVisualStyleBackColor = true;
  // 
  // rdbDuct
  // 
  this.rdbDuct.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbDuct.Enabled = false;
  this.rdbDuct.Location = new System.Drawing.Point(58, 1);
  this.rdbDuct.Name = "rdbDuct";
  this.rdbDuct.Size = new System.Drawing.Size(55, 22);
  this.rdbDuct.TabIndex = 0;
  this.rdbDuct.Tag = "10";
  this.rdbDuct.Text = "ダクト";
  this.rdbDuct.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbDuct.UseVisualStyleBackColor = true;
  // 
  // pnlCircuit
  // 
  this.pnlCircuit.Controls.Add(this.radioButton3);
  this.pnlCircuit.Controls.Add(this.rdbBraker);
  this.pnlCircuit.Controls.Add(this.rdbCircuitOther);
  this.pnlCircuit.Controls.Add(this.rdbWatari);
  this.pnlCircuit.Controls.Add(this.rdbShield);
  this.pnlCircuit.Controls.Add(this.rdbTanshi);
  this.pnlCircuit.Controls.Add(this.rdbTwist);
  this.pnlCircuit.Controls.Add(this.rdbSetten);
  this.pnlCircuit.Controls.Add(this.rdbCoil);
  this.pnlCircuit.Location = new System.Drawing.Point(100, 21);
  this.pnlCircuit.Name = "pnlCircuit";
  this.pnlCircuit.Size = new System.Drawing.Size(495, 25);
  this.pnlCircuit.TabIndex = 18;
  // 
  // radioButton3
  // 
  this.radioButton3.Appearance = System.Windows.Forms.Appearance.Button;
  this.radioButton3.Location = new System.Drawing.Point(275, 1);
  this.radioButton3.Name = "radioButton3";
  this.radioButton3.Size = new System.Drawing.Size(55, 22);
  this.radioButton3.TabIndex = 8;
  this.radioButton3.Tag = "5";
  this.radioButton3.Text = "コネクタ";
  this.radioButton3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.radioButton3.UseVisualStyleBackColor = true;
  // 
  // rdbBraker
  // 
  this.rdbBraker.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbBraker.Location = new System.Drawing.Point(165, 1);
  this.rdbBraker.Name = "rdbBraker";
  this.rdbBraker.Size = new System.Drawing.Size(55, 22);
  this.rdbBraker.TabIndex = 7;
  this.rdbBraker.Tag = "3";
  this.rdbBraker.Text = "MS";
  this.rdbBraker.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbBraker.UseVisualStyleBackColor = true;
  // 
  // rdbCircuitOther
  // 
  this.rdbCircuitOther.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbCircuitOther.Location = new System.Drawing.Point(0, 1);
  this.rdbCircuitOther.Name = "rdbCircuitOther";
  this.rdbCircuitOther.Size = new System.Drawing.Size(55, 22);
  this.rdbCircuitOther.TabIndex = 6;
  this.rdbCircuitOther.Tag = "0";
  this.rdbCircuitOther.Text = "基本";
  this.rdbCircuitOther.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbCircuitOther.UseVisualStyleBackColor = true;
  // 
  // rdbWatari
  // 
  this.rdbWatari.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbWatari.Enabled = false;
  this.rdbWatari.Location = new System.Drawing.Point(330, 1);
  this.rdbWatari.Name = "rdbWatari";
  this.rdbWatari.Size = new System.Drawing.Size(55, 22);
  this.rdbWatari.TabIndex = 5;
  this.rdbWatari.Tag = "6";
  this.rdbWatari.Text = "渡り";
  this.rdbWatari.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbWatari.UseVisualStyleBackColor = true;
  // 
  // rdbShield
  // 
  this.rdbShield.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbShield.Checked = true;
  this.rdbShield.Location = new System.Drawing.Point(440, 1);
  this.rdbShield.Name = "rdbShield";
  this.rdbShield.Size = new System.Drawing.Size(55, 22);
  this.rdbShield.TabIndex = 4;
  this.rdbShield.TabStop = true;
  this.rdbShield.Tag = "8";
  this.rdbShield.Text = "シールド";
  this.rdbShield.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbShield.UseVisualStyleBackColor = true;
  this.rdbShield.Visible = false;
  // 
  // rdbTanshi
  // 
  this.rdbTanshi.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbTanshi.Location = new System.Drawing.Point(220, 1);
  this.rdbTanshi.Name = "rdbTanshi";
  this.rdbTanshi.Size = new System.Drawing.Size(55, 22);
  this.rdbTanshi.TabIndex = 2;
  this.rdbTanshi.Tag = "4";
  this.rdbTanshi.Text = "端子";
  this.rdbTanshi.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbTanshi.UseVisualStyleBackColor = true;
  // 
  // rdbTwist
  // 
  this.rdbTwist.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbTwist.Location = new System.Drawing.Point(385, 1);
  this.rdbTwist.Name = "rdbTwist";
  this.rdbTwist.Size = new System.Drawing.Size(55, 22);
  this.rdbTwist.TabIndex = 3;
  this.rdbTwist.Tag = "7";
  this.rdbTwist.Text = "ツイスト";
  this.rdbTwist.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbTwist.UseVisualStyleBackColor = true;
  this.rdbTwist.Visible = false;
  // 
  // rdbSetten
  // 
  this.rdbSetten.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbSetten.Location = new System.Drawing.Point(110, 1);
  this.rdbSetten.Name = "rdbSetten";
  this.rdbSetten.Size = new System.Drawing.Size(55, 22);
  this.rdbSetten.TabIndex = 1;
  this.rdbSetten.Tag = "2";
  this.rdbSetten.Text = "接点";
  this.rdbSetten.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbSetten.UseVisualStyleBackColor = true;
  // 
  // rdbCoil
  // 
  this.rdbCoil.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbCoil.Location = new System.Drawing.Point(55, 1);
  this.rdbCoil.Name = "rdbCoil";
  this.rdbCoil.Size = new System.Drawing.Size(55, 22);
  this.rdbCoil.TabIndex = 0;
  this.rdbCoil.Tag = "1";
  this.rdbCoil.Text = "コイル";
  this.rdbCoil.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbCoil.UseVisualStyleBackColor = true;
  // 
  // rdbDevice
  // 
  this.rdbDevice.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbDevice.Location = new System.Drawing.Point(6, 51);
  this.rdbDevice.Name = "rdbDevice";
  this.rdbDevice.Size = new System.Drawing.Size(81, 22);
  this.rdbDevice.TabIndex = 1;
  this.rdbDevice.Tag = "1";
  this.rdbDevice.Text = "機器シンボル";
  this.rdbDevice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbDevice.UseVisualStyleBackColor = true;
  // 
  // rdbCircuit
  // 
  this.rdbCircuit.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbCircuit.Checked = true;
  this.rdbCircuit.Location = new System.Drawing.Point(6, 21);
  this.rdbCircuit.Name = "rdbCircuit";
  this.rdbCircuit.Size = new System.Drawing.Size(81, 22);
  this.rdbCircuit.TabIndex = 0;
  this.rdbCircuit.TabStop = true;
  this.rdbCircuit.Tag = "0";
  this.rdbCircuit.Text = "回路シンボル";
  this.rdbCircuit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbCircuit.UseVisualStyleBackColor = true;
  // 
  // grpBoxType
  // 
  this.grpBoxType.Controls.Add(this.label2);
  this.grpBoxType.Controls.Add(this.label1);
  this.grpBoxType.Controls.Add(this.cmbFamily);
  this.grpBoxType.Controls.Add(this.cmbStandard);
  this.grpBoxType.Controls.Add(this.cmbFamilyName);
  this.grpBoxType.Location = new System.Drawing.Point(619, 12);
  this.grpBoxType.Name = "grpBoxType";
  this.grpBoxType.Size = new System.Drawing.Size(292, 81);
  this.grpBoxType.TabIndex = 2;
  this.grpBoxType.TabStop = false;
  // 
  // label2
  // 
  this.label2.AutoSize = true;
  this.label2.Location = new System.Drawing.Point(7, 15);
  this.label2.Name = "label2";
  this.label2.Size = new System.Drawing.Size(43, 12);
  this.label2.TabIndex = 16;
  this.label2.Text = "グループ";
  // 
  // label1
  // 
  this.label1.AutoSize = true;
  this.label1.Location = new System.Drawing.Point(7, 37);
  this.label1.Name = "label1";
  this.label1.Size = new System.Drawing.Size(29, 12);
  this.label1.TabIndex = 16;
  this.label1.Text = "種別";
  // 
  // cmbFamily
  // 
  this.cmbFamily.DisplayMember = "Family";
  this.cmbFamily.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
  this.cmbFamily.FormattingEnabled = true;
  this.cmbFamily.Location = new System.Drawing.Point(56, 34);
  this.cmbFamily.Name = "cmbFamily";
  this.cmbFamily.Size = new System.Drawing.Size(118, 20);
  this.cmbFamily.TabIndex = 1;
  // 
  // cmbStandard
  // 
  this.cmbStandard.DisplayMember = "StandardName";
  this.cmbStandard.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
  this.cmbStandard.FormattingEnabled = true;
  this.cmbStandard.Location = new System.Drawing.Point(56, 12);
  this.cmbStandard.Name = "cmbStandard";
  this.cmbStandard.Size = new System.Drawing.Size(118, 20);
  this.cmbStandard.TabIndex = 0;
  // 
  // cmbFamilyName
  // 
  this.cmbFamilyName.DisplayMember = "FamilyName";
  this.cmbFamilyName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
  this.cmbFamilyName.DropDownWidth = 400;
  this.cmbFamilyName.FormattingEnabled = true;
  this.cmbFamilyName.Items.AddRange(new object[] {
            "CR(制御リレー)",
            "PLCIO(プログラマブル ロジック コントローラ)",
            "------------------------------------------------------",
            "ツイスト",
            "シールド",
            "渡り線",
            "端子"});
  this.cmbFamilyName.Location = new System.Drawing.Point(56, 55);
  this.cmbFamilyName.Name = "cmbFamilyName";
  this.cmbFamilyName.Size = new System.Drawing.Size(230, 20);
  this.cmbFamilyName.TabIndex = 2;
  // 
  // grpBoxAtt
  // 
  this.grpBoxAtt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
  this.grpBoxAtt.Controls.Add(this.chkCanSwitch);
  this.grpBoxAtt.Controls.Add(this.chkIsParent);
  this.grpBoxAtt.Controls.Add(this.gridAtt);
  this.grpBoxAtt.Controls.Add(this.chkIsPrimary);
  this.grpBoxAtt.Controls.Add(this.chkSenbanKeisho);
  this.grpBoxAtt.Controls.Add(this.btnCatalog);
  this.grpBoxAtt.Controls.Add(this.btnInsertAtt);
  this.grpBoxAtt.Controls.Add(this.gBoxSetten);
  this.grpBoxAtt.Controls.Add(this.gBoxScale);
  this.grpBoxAtt.Controls.Add(this.gBoxWatari);
  this.grpBoxAtt.Location = new System.Drawing.Point(12, 99);
  this.grpBoxAtt.Name = "grpBoxAtt";
  this.grpBoxAtt.Size = new System.Drawing.Size(700, 553);
  this.grpBoxAtt.TabIndex = 3;
  this.grpBoxAtt.TabStop = false;
  this.grpBoxAtt.Text = "■ 属性情報";
  // 
  // chkCanSwitch
  // 
  this.chkCanSwitch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
  this.chkCanSwitch.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
  this.chkCanSwitch.Location = new System.Drawing.Point(576, 62);
  this.chkCanSwitch.Name = "chkCanSwitch";
  this.chkCanSwitch.Size = new System.Drawing.Size(118, 40);
  this.chkCanSwitch.TabIndex = 25;
  this.chkCanSwitch.Text = "シンボル挿入時、\r\nプライマリー切替可能";
  this.chkCanSwitch.UseVisualStyleBackColor = true;
  // 
  // chkIsParent
  // 
  this.chkIsParent.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
  this.chkIsParent.AutoSize = true;
  this.chkIsParent.Location = new System.Drawing.Point(576, 40);
  this.chkIsParent.Name = "chkIsParent";
  this.chkIsParent.Size = new System.Drawing.Size(36, 16);
  this.chkIsParent.TabIndex = 24;
  this.chkIsParent.Text = "親";
  this.chkIsParent.UseVisualStyleBackColor = true;
  // 
  // gridAtt
  // 
  this.gridAtt.AllowUserToAddRows = false;
  this.gridAtt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
  this.gridAtt.ColumnHeadersHeight = 25;
  this.gridAtt.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClmInsert,
            this.ClmVisible,
            this.ClmTag,
            this.ClmPrompt,
            this.ClmTextString,
            this.ClmLayer,
            this.ClmStyle});
  this.gridAtt.Location = new System.Drawing.Point(6, 18);
  this.gridAtt.Name = "gridAtt";
  this.gridAtt.RowHeadersVisible = false;
  this.gridAtt.RowTemplate.Height = 21;
  this.gridAtt.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
  this.gridAtt.Size = new System.Drawing.Size(564, 529);
  this.gridAtt.TabIndex = 0;
  // 
  // ClmInsert
  // 
  this.ClmInsert.HeaderText = "挿入";
  this.ClmInsert.Name = "ClmInsert";
  this.ClmInsert.Width = 40;
  // 
  // ClmVisible
  // 
  this.ClmVisible.HeaderText = "表示";
  this.ClmVisible.IndeterminateValue = "";
  this.ClmVisible.Name = "ClmVisible";
  this.ClmVisible.Width = 40;
  // 
  // ClmTag
  // 
  this.ClmTag.HeaderText = "属性";
  this.ClmTag.Name = "ClmTag";
  this.ClmTag.ReadOnly = true;
  // 
  // ClmPrompt
  // 
  this.ClmPrompt.HeaderText = "属性名";
  this.ClmPrompt.Name = "ClmPrompt";
  // 
  // ClmTextString
  // 
  this.ClmTextString.HeaderText = "属性値";
  this.ClmTextString.Name = "ClmTextString";
  this.ClmTextString.Width = 80;
  // 
  // ClmLayer
  // 
  this.ClmLayer.HeaderText = "画層";
  this.ClmLayer.Name = "ClmLayer";
  this.ClmLayer.Resizable = System.Windows.Forms.DataGridViewTriState.True;
  // 
  // ClmStyle
  // 
  this.ClmStyle.HeaderText = "文字スタイル";
  this.ClmStyle.Name = "ClmStyle";
  this.ClmStyle.Resizable = System.Windows.Forms.DataGridViewTriState.True;
  this.ClmStyle.Width = 80;
  // 
  // chkIsPrimary
  // 
  this.chkIsPrimary.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
  this.chkIsPrimary.AutoSize = true;
  this.chkIsPrimary.Checked = true;
  this.chkIsPrimary.CheckState = System.Windows.Forms.CheckState.Checked;
  this.chkIsPrimary.Location = new System.Drawing.Point(576, 18);
  this.chkIsPrimary.Name = "chkIsPrimary";
  this.chkIsPrimary.Size = new System.Drawing.Size(76, 16);
  this.chkIsPrimary.TabIndex = 2;
  this.chkIsPrimary.Text = "プライマリー";
  this.chkIsPrimary.UseVisualStyleBackColor = true;
  // 
  // chkSenbanKeisho
  // 
  this.chkSenbanKeisho.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
  this.chkSenbanKeisho.AutoSize = true;
  this.chkSenbanKeisho.Location = new System.Drawing.Point(576, 108);
  this.chkSenbanKeisho.Name = "chkSenbanKeisho";
  this.chkSenbanKeisho.Size = new System.Drawing.Size(91, 16);
  this.chkSenbanKeisho.TabIndex = 3;
  this.chkSenbanKeisho.Text = "線番中継する";
  this.chkSenbanKeisho.UseVisualStyleBackColor = true;
  // 
  // btnCatalog
  // 
  this.btnCatalog.Location = new System.Drawing.Point(576, 166);
  this.btnCatalog.Name = "btnCatalog";
  this.btnCatalog.Size = new System.Drawing.Size(107, 30);
  this.btnCatalog.TabIndex = 4;
  this.btnCatalog.Text = "カタログとリンク";
  this.btnCatalog.UseVisualStyleBackColor = true;
  // 
  // btnInsertAtt
  // 
  this.btnInsertAtt.Location = new System.Drawing.Point(576, 130);
  this.btnInsertAtt.Name = "btnInsertAtt";
  this.btnInsertAtt.Size = new System.Drawing.Size(107, 30);
  this.btnInsertAtt.TabIndex = 5;
  this.btnInsertAtt.Text = "属性挿入";
  this.btnInsertAtt.UseVisualStyleBackColor = true;
  // 
  // gBoxSetten
  // 
  this.gBoxSetten.Controls.Add(this.chkIsHojo);
  this.gBoxSetten.Controls.Add(this.rdbASetten);
  this.gBoxSetten.Controls.Add(this.rdbBSetten);
  this.gBoxSetten.Location = new System.Drawing.Point(576, 21);
  this.gBoxSetten.Name = "gBoxSetten";
  this.gBoxSetten.Size = new System.Drawing.Size(107, 84);
  this.gBoxSetten.TabIndex = 22;
  this.gBoxSetten.TabStop = false;
  this.gBoxSetten.Text = "接点種別";
  // 
  // chkIsHojo
  // 
  this.chkIsHojo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
  this.chkIsHojo.AutoSize = true;
  this.chkIsHojo.Location = new System.Drawing.Point(9, 51);
  this.chkIsHojo.Name = "chkIsHojo";
  this.chkIsHojo.Size = new System.Drawing.Size(72, 16);
  this.chkIsHojo.TabIndex = 24;
  this.chkIsHojo.Text = "補助接点";
  this.chkIsHojo.UseVisualStyleBackColor = true;
  // 
  // rdbASetten
  // 
  this.rdbASetten.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbASetten.Checked = true;
  this.rdbASetten.Location = new System.Drawing.Point(9, 18);
  this.rdbASetten.Name = "rdbASetten";
  this.rdbASetten.Size = new System.Drawing.Size(45, 22);
  this.rdbASetten.TabIndex = 0;
  this.rdbASetten.TabStop = true;
  this.rdbASetten.Tag = "0";
  this.rdbASetten.Text = "A接点";
  this.rdbASetten.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbASetten.UseVisualStyleBackColor = true;
  // 
  // rdbBSetten
  // 
  this.rdbBSetten.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbBSetten.Location = new System.Drawing.Point(56, 18);
  this.rdbBSetten.Name = "rdbBSetten";
  this.rdbBSetten.Size = new System.Drawing.Size(45, 22);
  this.rdbBSetten.TabIndex = 1;
  this.rdbBSetten.Tag = "1";
  this.rdbBSetten.Text = "B接点";
  this.rdbBSetten.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbBSetten.UseVisualStyleBackColor = true;
  // 
  // gBoxScale
  // 
  this.gBoxScale.Controls.Add(this.numScale2);
  this.gBoxScale.Controls.Add(this.numScale1);
  this.gBoxScale.Controls.Add(this.label5);
  this.gBoxScale.Location = new System.Drawing.Point(576, 21);
  this.gBoxScale.Name = "gBoxScale";
  this.gBoxScale.Size = new System.Drawing.Size(107, 56);
  this.gBoxScale.TabIndex = 21;
  this.gBoxScale.TabStop = false;
  this.gBoxScale.Text = "機器シンボル尺度";
  // 
  // numScale2
  // 
  this.numScale2.Location = new System.Drawing.Point(57, 22);
  this.numScale2.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
  this.numScale2.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
  this.numScale2.Name = "numScale2";
  this.numScale2.Size = new System.Drawing.Size(44, 19);
  this.numScale2.TabIndex = 1;
  this.numScale2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
  this.numScale2.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
  // 
  // numScale1
  // 
  this.numScale1.Location = new System.Drawing.Point(6, 22);
  this.numScale1.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
  this.numScale1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
  this.numScale1.Name = "numScale1";
  this.numScale1.Size = new System.Drawing.Size(44, 19);
  this.numScale1.TabIndex = 1;
  this.numScale1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
  this.numScale1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
  // 
  // label5
  // 
  this.label5.AutoSize = true;
  this.label5.Location = new System.Drawing.Point(49, 26);
  this.label5.Name = "label5";
  this.label5.Size = new System.Drawing.Size(11, 12);
  this.label5.TabIndex = 0;
  this.label5.Text = "/";
  // 
  // gBoxWatari
  // 
  this.gBoxWatari.Controls.Add(this.rdbSrc);
  this.gBoxWatari.Controls.Add(this.rdbDesc);
  this.gBoxWatari.Location = new System.Drawing.Point(576, 21);
  this.gBoxWatari.Name = "gBoxWatari";
  this.gBoxWatari.Size = new System.Drawing.Size(107, 56);
  this.gBoxWatari.TabIndex = 23;
  this.gBoxWatari.TabStop = false;
  this.gBoxWatari.Text = "渡り種別";
  // 
  // rdbSrc
  // 
  this.rdbSrc.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbSrc.Checked = true;
  this.rdbSrc.Location = new System.Drawing.Point(9, 20);
  this.rdbSrc.Name = "rdbSrc";
  this.rdbSrc.Size = new System.Drawing.Size(45, 22);
  this.rdbSrc.TabIndex = 0;
  this.rdbSrc.TabStop = true;
  this.rdbSrc.Tag = "1";
  this.rdbSrc.Text = "発";
  this.rdbSrc.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbSrc.UseVisualStyleBackColor = true;
  // 
  // rdbDesc
  // 
  this.rdbDesc.Appearance = System.Windows.Forms.Appearance.Button;
  this.rdbDesc.Location = new System.Drawing.Point(56, 20);
  this.rdbDesc.Name = "rdbDesc";
  this.rdbDesc.Size = new System.Drawing.Size(45, 22);
  this.rdbDesc.TabIndex = 1;
  this.rdbDesc.Tag = "0";
  this.rdbDesc.Text = "着";
  this.rdbDesc.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
  this.rdbDesc.UseVisualStyleBackColor = true;
  // 
  // FormCreateFreeSymbol
  // 
  this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
  this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
  this.ClientSize = new System.Drawing.Size(935, 586);
  this.Controls.Add(this.grpBoxAtt);
  this.Controls.Add(this.grpBoxType);
  this.Controls.Add(this.groupBox4);
  this.Name = "FormCreateFreeSymbol";
  this.Text = "フリーシンボル";
  this.groupBox4.ResumeLayout(false);
  this.pnlDevice.ResumeLayout(false);
  this.pnlCircuit.ResumeLayout(false);
  this.grpBoxType.ResumeLayout(false);
  this.grpBoxType.PerformLayout();
  this.grpBoxAtt.ResumeLayout(false);
  this.grpBoxAtt.PerformLayout();
  ((System.ComponentModel.ISupportInitialize)(this.gridAtt)).EndInit();
  this.gBoxSetten.ResumeLayout(false);
  this.gBoxSetten.PerformLayout();
  this.gBoxScale.ResumeLayout(false);
  this.gBoxScale.PerformLayout();
  ((System.ComponentModel.ISupportInitialize)(this.numScale2)).EndInit();
  ((System.ComponentModel.ISupportInitialize)(this.numScale1)).EndInit();
  this.gBoxWatari.ResumeLayout(false);
  this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.Panel pnlDevice;
        private System.Windows.Forms.RadioButton rdbDeviceOther;
        private System.Windows.Forms.RadioButton rdbRail;
        private System.Windows.Forms.RadioButton rdbDuct;
        private System.Windows.Forms.Panel pnlCircuit;
        private System.Windows.Forms.RadioButton radioButton3;
        private System.Windows.Forms.RadioButton rdbBraker;
        private System.Windows.Forms.RadioButton rdbCircuitOther;
        private System.Windows.Forms.RadioButton rdbShield;
        private System.Windows.Forms.RadioButton rdbTanshi;
        private System.Windows.Forms.RadioButton rdbTwist;
        private System.Windows.Forms.RadioButton rdbSetten;
        private System.Windows.Forms.RadioButton rdbCoil;
        private System.Windows.Forms.RadioButton rdbDevice;
        private System.Windows.Forms.RadioButton rdbCircuit;
        private System.Windows.Forms.GroupBox grpBoxType;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbFamily;
        private System.Windows.Forms.ComboBox cmbStandard;
        private System.Windows.Forms.ComboBox cmbFamilyName;
        private System.Windows.Forms.RadioButton rdbWatari;
        private System.Windows.Forms.GroupBox grpBoxAtt;
        private System.Windows.Forms.CheckBox chkCanSwitch;
        private System.Windows.Forms.CheckBox chkIsParent;
        private System.Windows.Forms.DataGridView gridAtt;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ClmInsert;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ClmVisible;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmTag;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmPrompt;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmTextString;
        private System.Windows.Forms.DataGridViewComboBoxColumn ClmLayer;
        private System.Windows.Forms.DataGridViewComboBoxColumn ClmStyle;
        private System.Windows.Forms.CheckBox chkIsPrimary;
        private System.Windows.Forms.CheckBox chkSenbanKeisho;
        private System.Windows.Forms.Button btnCatalog;
        private System.Windows.Forms.Button btnInsertAtt;
        private System.Windows.Forms.GroupBox gBoxSetten;
        private System.Windows.Forms.CheckBox chkIsHojo;
        private System.Windows.Forms.RadioButton rdbASetten;
        private System.Windows.Forms.RadioButton rdbBSetten;
        private System.Windows.Forms.GroupBox gBoxScale;
        private System.Windows.Forms.NumericUpDown numScale2;
        private System.Windows.Forms.NumericUpDown numScale1;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.GroupBox gBoxWatari;
        private System.Windows.Forms.RadioButton rdbSrc;
        private System.Windows.Forms.RadioButton rdbDesc;
    }
}
