namespace EVNETO.GUI
{
    partial class UserCtrlSenban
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

        private void InitializeComponent()
        {
            this.gBoxPlaceH = new System.Windows.Forms.GroupBox();
            this.rdbUp = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbDown = new EVNETO.GUI.Control.CustomRadioButton();
            this.numOffset = new System.Windows.Forms.NumericUpDown();
            this.gBoxPosition = new System.Windows.Forms.GroupBox();
            this.rdbSidePoint = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbNoMove = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbCenter = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbClick = new EVNETO.GUI.Control.CustomRadioButton();
            this.gBoxRotate = new System.Windows.Forms.GroupBox();
            this.labelRotateUnit = new System.Windows.Forms.Label();
            this.numRotate = new System.Windows.Forms.NumericUpDown();
            this.rdbRotateSetting = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbRotateHorizon = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbRotateWire = new EVNETO.GUI.Control.CustomRadioButton();
            this.gBoxSenban = new System.Windows.Forms.GroupBox();
            this.tdbCountup_Alphabet = new EVNETO.GUI.Control.CustomRadioButton();
            this.numStartNumber = new EVNETO.GUI.Control.CustomNumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.tdbCountup_16 = new EVNETO.GUI.Control.CustomRadioButton();
            this.txtNumber10 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tdbCountup_8 = new EVNETO.GUI.Control.CustomRadioButton();
            this.chkCountup = new System.Windows.Forms.CheckBox();
            this.tdbCountup_10 = new EVNETO.GUI.Control.CustomRadioButton();
            this.txtSuffix = new System.Windows.Forms.TextBox();
            this.txtNumber = new System.Windows.Forms.TextBox();
            this.txtPrefix = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.gBoxSenbanAngle = new System.Windows.Forms.GroupBox();
            this.picV = new System.Windows.Forms.PictureBox();
            this.gBoxPlaceV = new System.Windows.Forms.GroupBox();
            this.rdbLeft = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbRight = new EVNETO.GUI.Control.CustomRadioButton();
            this.picH = new System.Windows.Forms.PictureBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.gBoxTextSize = new System.Windows.Forms.GroupBox();
            this.numSize = new System.Windows.Forms.NumericUpDown();
            this.rdbSelectSize = new EVNETO.GUI.Control.CustomRadioButton();
            this.rdbNoChange = new EVNETO.GUI.Control.CustomRadioButton();
            this.gBoxFormat = new System.Windows.Forms.GroupBox();
            this.labelFormat = new System.Windows.Forms.Label();
            this.labelFormatItem = new System.Windows.Forms.Label();
            this.comboBoxFormatItem = new System.Windows.Forms.ComboBox();
            this.txtFormat = new System.Windows.Forms.TextBox();
            this.rdbFormatAdd = new System.Windows.Forms.Button();
            this.gBoxPlaceH.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numOffset)).BeginInit();
            this.gBoxPosition.SuspendLayout();
            this.gBoxRotate.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRotate)).BeginInit();
            this.gBoxSenban.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numStartNumber)).BeginInit();
            this.gBoxSenbanAngle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picV)).BeginInit();
            this.gBoxPlaceV.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picH)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.gBoxTextSize.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSize)).BeginInit();
            this.gBoxFormat.SuspendLayout();
            this.SuspendLayout();
            // 
            // gBoxPlaceH
            // 
            this.gBoxPlaceH.Controls.Add(this.rdbUp);
            this.gBoxPlaceH.Controls.Add(this.rdbDown);
            this.gBoxPlaceH.Location = new System.Drawing.Point(6, 110);
            this.gBoxPlaceH.Name = "gBoxPlaceH";
            this.gBoxPlaceH.Size = new System.Drawing.Size(144, 85);
            this.gBoxPlaceH.TabIndex = 2;
            this.gBoxPlaceH.TabStop = false;
            this.gBoxPlaceH.Text = "横方向";
            // 
            // rdbUp
            // 
            this.rdbUp.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbUp.Location = new System.Drawing.Point(6, 26);
            this.rdbUp.Name = "rdbUp";
            this.rdbUp.Size = new System.Drawing.Size(133, 22);
            this.rdbUp.TabIndex = 0;
            this.rdbUp.Tag = "0";
            this.rdbUp.Text = "配線の上";
            this.rdbUp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbUp.UseVisualStyleBackColor = true;
            this.rdbUp.CheckedChanged += new System.EventHandler(this.rdbSenban_CheckedChanged);
            // 
            // rdbDown
            // 
            this.rdbDown.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbDown.Enabled = false;
            this.rdbDown.Location = new System.Drawing.Point(6, 47);
            this.rdbDown.Name = "rdbDown";
            this.rdbDown.Size = new System.Drawing.Size(133, 22);
            this.rdbDown.TabIndex = 1;
            this.rdbDown.Tag = "2";
            this.rdbDown.Text = "配線の下";
            this.rdbDown.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbDown.UseVisualStyleBackColor = true;
            this.rdbDown.Visible = false;
            this.rdbDown.CheckedChanged += new System.EventHandler(this.rdbSenban_CheckedChanged);
            // 
            // numOffset
            // 
            this.numOffset.DecimalPlaces = 2;
            this.numOffset.Increment = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numOffset.Location = new System.Drawing.Point(28, 37);
            this.numOffset.Name = "numOffset";
            this.numOffset.Size = new System.Drawing.Size(88, 19);
            this.numOffset.TabIndex = 3;
            this.numOffset.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numOffset.Value = new decimal(new int[] { 5, 0, 0, 65536 });
            // 
            // gBoxPosition
            // 
            this.gBoxPosition.Controls.Add(this.rdbSidePoint);
            this.gBoxPosition.Controls.Add(this.rdbNoMove);
            this.gBoxPosition.Controls.Add(this.rdbCenter);
            this.gBoxPosition.Controls.Add(this.rdbClick);
            this.gBoxPosition.Location = new System.Drawing.Point(321, 3);
            this.gBoxPosition.Name = "gBoxPosition";
            this.gBoxPosition.Size = new System.Drawing.Size(144, 109);
            this.gBoxPosition.TabIndex = 1;
            this.gBoxPosition.TabStop = false;
            this.gBoxPosition.Text = "線番配置位置";
            // 
            // rdbSidePoint
            // 
            this.rdbSidePoint.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbSidePoint.Location = new System.Drawing.Point(6, 63);
            this.rdbSidePoint.Name = "rdbSidePoint";
            this.rdbSidePoint.Size = new System.Drawing.Size(127, 22);
            this.rdbSidePoint.TabIndex = 2;
            this.rdbSidePoint.Tag = "2";
            this.rdbSidePoint.Text = "クリックした配線の端点";
            this.rdbSidePoint.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbSidePoint.UseVisualStyleBackColor = true;
            // 
            // rdbNoMove
            // 
            this.rdbNoMove.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbNoMove.Location = new System.Drawing.Point(6, 84);
            this.rdbNoMove.Name = "rdbNoMove";
            this.rdbNoMove.Size = new System.Drawing.Size(127, 22);
            this.rdbNoMove.TabIndex = 1;
            this.rdbNoMove.Tag = "1";
            this.rdbNoMove.Text = "移動しない";
            this.rdbNoMove.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbNoMove.UseVisualStyleBackColor = true;
            this.rdbNoMove.Visible = false;
            // 
            // rdbCenter
            // 
            this.rdbCenter.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbCenter.Location = new System.Drawing.Point(6, 42);
            this.rdbCenter.Name = "rdbCenter";
            this.rdbCenter.Size = new System.Drawing.Size(127, 22);
            this.rdbCenter.TabIndex = 1;
            this.rdbCenter.Tag = "1";
            this.rdbCenter.Text = "クリックした配線の中央";
            this.rdbCenter.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbCenter.UseVisualStyleBackColor = true;
            // 
            // rdbClick
            // 
            this.rdbClick.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbClick.Checked = true;
            this.rdbClick.Location = new System.Drawing.Point(6, 21);
            this.rdbClick.Name = "rdbClick";
            this.rdbClick.Size = new System.Drawing.Size(127, 22);
            this.rdbClick.TabIndex = 0;
            this.rdbClick.TabStop = true;
            this.rdbClick.Tag = "0";
            this.rdbClick.Text = "クリックした位置";
            this.rdbClick.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbClick.UseVisualStyleBackColor = true;
            // 
            // gBoxRotate
            // 
            this.gBoxRotate.Controls.Add(this.labelRotateUnit);
            this.gBoxRotate.Controls.Add(this.numRotate);
            this.gBoxRotate.Controls.Add(this.rdbRotateSetting);
            this.gBoxRotate.Controls.Add(this.rdbRotateHorizon);
            this.gBoxRotate.Controls.Add(this.rdbRotateWire);
            this.gBoxRotate.Location = new System.Drawing.Point(6, 21);
            this.gBoxRotate.Name = "gBoxRotate";
            this.gBoxRotate.Size = new System.Drawing.Size(144, 83);
            this.gBoxRotate.TabIndex = 0;
            this.gBoxRotate.TabStop = false;
            this.gBoxRotate.Text = "線番回転";
            // 
            // labelRotateUnit
            // 
            this.labelRotateUnit.AutoSize = true;
            this.labelRotateUnit.Location = new System.Drawing.Point(122, 43);
            this.labelRotateUnit.Name = "labelRotateUnit";
            this.labelRotateUnit.Size = new System.Drawing.Size(17, 12);
            this.labelRotateUnit.TabIndex = 4;
            this.labelRotateUnit.Text = "度";
            // 
            // numRotate
            // 
            this.numRotate.Location = new System.Drawing.Point(68, 40);
            this.numRotate.Maximum = new decimal(new int[] { 360, 0, 0, 0 });
            this.numRotate.Name = "numRotate";
            this.numRotate.Size = new System.Drawing.Size(53, 19);
            this.numRotate.TabIndex = 3;
            this.numRotate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // rdbRotateSetting
            // 
            this.rdbRotateSetting.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbRotateSetting.Location = new System.Drawing.Point(6, 38);
            this.rdbRotateSetting.Name = "rdbRotateSetting";
            this.rdbRotateSetting.Size = new System.Drawing.Size(62, 22);
            this.rdbRotateSetting.TabIndex = 2;
            this.rdbRotateSetting.Tag = "2";
            this.rdbRotateSetting.Text = "角度指定";
            this.rdbRotateSetting.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbRotateSetting.UseVisualStyleBackColor = true;
            // 
            // rdbRotateHorizon
            // 
            this.rdbRotateHorizon.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbRotateHorizon.Enabled = false;
            this.rdbRotateHorizon.Location = new System.Drawing.Point(23, 59);
            this.rdbRotateHorizon.Name = "rdbRotateHorizon";
            this.rdbRotateHorizon.Size = new System.Drawing.Size(104, 22);
            this.rdbRotateHorizon.TabIndex = 1;
            this.rdbRotateHorizon.Tag = "1";
            this.rdbRotateHorizon.Text = "常に水平";
            this.rdbRotateHorizon.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbRotateHorizon.UseVisualStyleBackColor = true;
            this.rdbRotateHorizon.Visible = false;
            this.rdbRotateHorizon.CheckedChanged += new System.EventHandler(this.rdbSenban_CheckedChanged);
            // 
            // rdbRotateWire
            // 
            this.rdbRotateWire.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbRotateWire.Location = new System.Drawing.Point(6, 17);
            this.rdbRotateWire.Name = "rdbRotateWire";
            this.rdbRotateWire.Size = new System.Drawing.Size(133, 22);
            this.rdbRotateWire.TabIndex = 0;
            this.rdbRotateWire.Tag = "0";
            this.rdbRotateWire.Text = "配線に平行";
            this.rdbRotateWire.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbRotateWire.UseVisualStyleBackColor = true;
            this.rdbRotateWire.CheckedChanged += new System.EventHandler(this.rdbSenban_CheckedChanged);
            // 
            // gBoxSenban
            // 
            this.gBoxSenban.Controls.Add(this.tdbCountup_Alphabet);
            this.gBoxSenban.Controls.Add(this.numStartNumber);
            this.gBoxSenban.Controls.Add(this.label4);
            this.gBoxSenban.Controls.Add(this.tdbCountup_16);
            this.gBoxSenban.Controls.Add(this.txtNumber10);
            this.gBoxSenban.Controls.Add(this.label5);
            this.gBoxSenban.Controls.Add(this.tdbCountup_8);
            this.gBoxSenban.Controls.Add(this.chkCountup);
            this.gBoxSenban.Controls.Add(this.tdbCountup_10);
            this.gBoxSenban.Controls.Add(this.txtSuffix);
            this.gBoxSenban.Controls.Add(this.txtNumber);
            this.gBoxSenban.Controls.Add(this.txtPrefix);
            this.gBoxSenban.Controls.Add(this.label2);
            this.gBoxSenban.Controls.Add(this.label3);
            this.gBoxSenban.Controls.Add(this.label6);
            this.gBoxSenban.Location = new System.Drawing.Point(3, 3);
            this.gBoxSenban.Name = "gBoxSenban";
            this.gBoxSenban.Size = new System.Drawing.Size(312, 109);
            this.gBoxSenban.TabIndex = 0;
            this.gBoxSenban.TabStop = false;
            this.gBoxSenban.Text = "線番";
            // 
            // tdbCountup_Alphabet
            // 
            this.tdbCountup_Alphabet.Appearance = System.Windows.Forms.Appearance.Button;
            this.tdbCountup_Alphabet.Location = new System.Drawing.Point(228, 81);
            this.tdbCountup_Alphabet.Name = "tdbCountup_Alphabet";
            this.tdbCountup_Alphabet.Size = new System.Drawing.Size(78, 22);
            this.tdbCountup_Alphabet.TabIndex = 12;
            this.tdbCountup_Alphabet.Tag = "3";
            this.tdbCountup_Alphabet.Text = "アルファベット";
            this.tdbCountup_Alphabet.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.tdbCountup_Alphabet.UseVisualStyleBackColor = true;
            this.tdbCountup_Alphabet.CheckedChanged += new System.EventHandler(this.tdbCountup_Alphabet_CheckedChanged);
            // 
            // numStartNumber
            // 
            this.numStartNumber.Location = new System.Drawing.Point(173, 37);
            this.numStartNumber.Maximum = new decimal(new int[] { 1000000, 0, 0, 0 });
            this.numStartNumber.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numStartNumber.Name = "numStartNumber";
            this.numStartNumber.Size = new System.Drawing.Size(18, 19);
            this.numStartNumber.TabIndex = 3;
            this.numStartNumber.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numStartNumber.UpDown += new EVNETO.GUI.Control.CustomNumericUpDown.UpDownEventHandler(this.numStartNumber_UpDown);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(73, 86);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(29, 12);
            this.label4.TabIndex = 7;
            this.label4.Text = "増分";
            // 
            // tdbCountup_16
            // 
            this.tdbCountup_16.Appearance = System.Windows.Forms.Appearance.Button;
            this.tdbCountup_16.Location = new System.Drawing.Point(160, 81);
            this.tdbCountup_16.Name = "tdbCountup_16";
            this.tdbCountup_16.Size = new System.Drawing.Size(27, 22);
            this.tdbCountup_16.TabIndex = 10;
            this.tdbCountup_16.Tag = "2";
            this.tdbCountup_16.Text = "16";
            this.tdbCountup_16.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.tdbCountup_16.UseVisualStyleBackColor = true;
            this.tdbCountup_16.CheckedChanged += new System.EventHandler(this.tdbCountup_16_CheckedChanged);
            // 
            // txtNumber10
            // 
            this.txtNumber10.Location = new System.Drawing.Point(151, 59);
            this.txtNumber10.Name = "txtNumber10";
            this.txtNumber10.Size = new System.Drawing.Size(65, 19);
            this.txtNumber10.TabIndex = 6;
            this.txtNumber10.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(193, 86);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(29, 12);
            this.label5.TabIndex = 11;
            this.label5.Text = "進数";
            // 
            // tdbCountup_8
            // 
            this.tdbCountup_8.Appearance = System.Windows.Forms.Appearance.Button;
            this.tdbCountup_8.Location = new System.Drawing.Point(106, 81);
            this.tdbCountup_8.Name = "tdbCountup_8";
            this.tdbCountup_8.Size = new System.Drawing.Size(27, 22);
            this.tdbCountup_8.TabIndex = 8;
            this.tdbCountup_8.Tag = "0";
            this.tdbCountup_8.Text = "8";
            this.tdbCountup_8.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.tdbCountup_8.UseVisualStyleBackColor = true;
            this.tdbCountup_8.CheckedChanged += new System.EventHandler(this.tdbCountup_8_CheckedChanged);
            // 
            // chkCountup
            // 
            this.chkCountup.AutoSize = true;
            this.chkCountup.Checked = true;
            this.chkCountup.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkCountup.Location = new System.Drawing.Point(33, 61);
            this.chkCountup.Name = "chkCountup";
            this.chkCountup.Size = new System.Drawing.Size(112, 16);
            this.chkCountup.TabIndex = 5;
            this.chkCountup.Text = "カウントアップを行う";
            this.chkCountup.UseVisualStyleBackColor = true;
            // 
            // tdbCountup_10
            // 
            this.tdbCountup_10.Appearance = System.Windows.Forms.Appearance.Button;
            this.tdbCountup_10.Checked = true;
            this.tdbCountup_10.Location = new System.Drawing.Point(133, 81);
            this.tdbCountup_10.Name = "tdbCountup_10";
            this.tdbCountup_10.Size = new System.Drawing.Size(27, 22);
            this.tdbCountup_10.TabIndex = 9;
            this.tdbCountup_10.TabStop = true;
            this.tdbCountup_10.Tag = "1";
            this.tdbCountup_10.Text = "10";
            this.tdbCountup_10.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.tdbCountup_10.UseVisualStyleBackColor = true;
            this.tdbCountup_10.CheckedChanged += new System.EventHandler(this.tdbCountup_10_CheckedChanged);
            // 
            // txtSuffix
            // 
            this.txtSuffix.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtSuffix.Location = new System.Drawing.Point(193, 37);
            this.txtSuffix.MaxLength = 10;
            this.txtSuffix.Name = "txtSuffix";
            this.txtSuffix.Size = new System.Drawing.Size(69, 19);
            this.txtSuffix.TabIndex = 4;
            this.txtSuffix.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // txtNumber
            // 
            this.txtNumber.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtNumber.Location = new System.Drawing.Point(104, 36);
            this.txtNumber.MaxLength = 5;
            this.txtNumber.Name = "txtNumber";
            this.txtNumber.Size = new System.Drawing.Size(69, 19);
            this.txtNumber.TabIndex = 2;
            this.txtNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.txtNumber.TextChanged += new System.EventHandler(this.txtNumber_TextChanged);
            this.txtNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtNumber_KeyPress);
            // 
            // txtPrefix
            // 
            this.txtPrefix.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtPrefix.Location = new System.Drawing.Point(33, 36);
            this.txtPrefix.MaxLength = 10;
            this.txtPrefix.Name = "txtPrefix";
            this.txtPrefix.Size = new System.Drawing.Size(69, 19);
            this.txtPrefix.TabIndex = 1;
            this.txtPrefix.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(209, 21);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(29, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "接尾";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(55, 21);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 12);
            this.label3.TabIndex = 0;
            this.label3.Text = "接頭";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(114, 21);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(53, 12);
            this.label6.TabIndex = 1;
            this.label6.Text = "開始番号";
            // 
            // gBoxSenbanAngle
            // 
            this.gBoxSenbanAngle.Controls.Add(this.picV);
            this.gBoxSenbanAngle.Controls.Add(this.gBoxPlaceV);
            this.gBoxSenbanAngle.Controls.Add(this.gBoxPlaceH);
            this.gBoxSenbanAngle.Controls.Add(this.picH);
            this.gBoxSenbanAngle.Controls.Add(this.groupBox2);
            this.gBoxSenbanAngle.Controls.Add(this.gBoxRotate);
            this.gBoxSenbanAngle.Location = new System.Drawing.Point(3, 118);
            this.gBoxSenbanAngle.Name = "gBoxSenbanAngle";
            this.gBoxSenbanAngle.Size = new System.Drawing.Size(312, 290);
            this.gBoxSenbanAngle.TabIndex = 3;
            this.gBoxSenbanAngle.TabStop = false;
            this.gBoxSenbanAngle.Text = "線番配置方向";
            // 
            // picV
            // 
            this.picV.Location = new System.Drawing.Point(156, 201);
            this.picV.Name = "picV";
            this.picV.Size = new System.Drawing.Size(144, 76);
            this.picV.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picV.TabIndex = 1;
            this.picV.TabStop = false;
            // 
            // gBoxPlaceV
            // 
            this.gBoxPlaceV.Controls.Add(this.rdbLeft);
            this.gBoxPlaceV.Controls.Add(this.rdbRight);
            this.gBoxPlaceV.Location = new System.Drawing.Point(156, 110);
            this.gBoxPlaceV.Name = "gBoxPlaceV";
            this.gBoxPlaceV.Size = new System.Drawing.Size(144, 85);
            this.gBoxPlaceV.TabIndex = 3;
            this.gBoxPlaceV.TabStop = false;
            this.gBoxPlaceV.Text = "縦方向";
            // 
            // rdbLeft
            // 
            this.rdbLeft.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbLeft.Location = new System.Drawing.Point(28, 26);
            this.rdbLeft.Name = "rdbLeft";
            this.rdbLeft.Size = new System.Drawing.Size(44, 43);
            this.rdbLeft.TabIndex = 0;
            this.rdbLeft.Tag = "90";
            this.rdbLeft.Text = "配線の左";
            this.rdbLeft.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbLeft.UseVisualStyleBackColor = true;
            this.rdbLeft.CheckedChanged += new System.EventHandler(this.rdbSenban_CheckedChanged);
            // 
            // rdbRight
            // 
            this.rdbRight.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbRight.Location = new System.Drawing.Point(72, 26);
            this.rdbRight.Name = "rdbRight";
            this.rdbRight.Size = new System.Drawing.Size(44, 43);
            this.rdbRight.TabIndex = 1;
            this.rdbRight.Tag = "270";
            this.rdbRight.Text = "配線の右";
            this.rdbRight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbRight.UseVisualStyleBackColor = true;
            this.rdbRight.CheckedChanged += new System.EventHandler(this.rdbSenban_CheckedChanged);
            // 
            // picH
            // 
            this.picH.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.picH.Location = new System.Drawing.Point(6, 201);
            this.picH.Name = "picH";
            this.picH.Size = new System.Drawing.Size(144, 76);
            this.picH.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picH.TabIndex = 1;
            this.picH.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.numOffset);
            this.groupBox2.Location = new System.Drawing.Point(156, 21);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(144, 83);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "オフセット";
            // 
            // gBoxTextSize
            // 
            this.gBoxTextSize.Controls.Add(this.numSize);
            this.gBoxTextSize.Controls.Add(this.rdbSelectSize);
            this.gBoxTextSize.Controls.Add(this.rdbNoChange);
            this.gBoxTextSize.Location = new System.Drawing.Point(471, 5);
            this.gBoxTextSize.Name = "gBoxTextSize";
            this.gBoxTextSize.Size = new System.Drawing.Size(144, 107);
            this.gBoxTextSize.TabIndex = 2;
            this.gBoxTextSize.TabStop = false;
            this.gBoxTextSize.Text = "文字サイズ";
            // 
            // numSize
            // 
            this.numSize.DecimalPlaces = 1;
            this.numSize.Increment = new decimal(new int[] { 25, 0, 0, 65536 });
            this.numSize.Location = new System.Drawing.Point(33, 63);
            this.numSize.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.numSize.Minimum = new decimal(new int[] { 1, 0, 0, 65536 });
            this.numSize.Name = "numSize";
            this.numSize.Size = new System.Drawing.Size(100, 19);
            this.numSize.TabIndex = 5;
            this.numSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numSize.Value = new decimal(new int[] { 5, 0, 0, 0 });
            // 
            // rdbSelectSize
            // 
            this.rdbSelectSize.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbSelectSize.Location = new System.Drawing.Point(6, 41);
            this.rdbSelectSize.Name = "rdbSelectSize";
            this.rdbSelectSize.Size = new System.Drawing.Size(127, 22);
            this.rdbSelectSize.TabIndex = 1;
            this.rdbSelectSize.Tag = "1";
            this.rdbSelectSize.Text = "指定したサイズ";
            this.rdbSelectSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbSelectSize.UseVisualStyleBackColor = true;
            // 
            // rdbNoChange
            // 
            this.rdbNoChange.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbNoChange.Checked = true;
            this.rdbNoChange.Location = new System.Drawing.Point(6, 20);
            this.rdbNoChange.Name = "rdbNoChange";
            this.rdbNoChange.Size = new System.Drawing.Size(127, 22);
            this.rdbNoChange.TabIndex = 0;
            this.rdbNoChange.TabStop = true;
            this.rdbNoChange.Tag = "0";
            this.rdbNoChange.Text = "変更しない";
            this.rdbNoChange.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbNoChange.UseVisualStyleBackColor = true;
            // 
            // gBoxFormat
            // 
            this.gBoxFormat.Controls.Add(this.labelFormat);
            this.gBoxFormat.Controls.Add(this.labelFormatItem);
            this.gBoxFormat.Controls.Add(this.comboBoxFormatItem);
            this.gBoxFormat.Controls.Add(this.txtFormat);
            this.gBoxFormat.Controls.Add(this.rdbFormatAdd);
            this.gBoxFormat.Location = new System.Drawing.Point(3, 414);
            this.gBoxFormat.Name = "gBoxFormat";
            this.gBoxFormat.Size = new System.Drawing.Size(312, 76);
            this.gBoxFormat.TabIndex = 4;
            this.gBoxFormat.TabStop = false;
            this.gBoxFormat.Text = "書式";
            // 
            // labelFormat
            // 
            this.labelFormat.AutoSize = true;
            this.labelFormat.Location = new System.Drawing.Point(10, 52);
            this.labelFormat.Name = "labelFormat";
            this.labelFormat.Size = new System.Drawing.Size(29, 12);
            this.labelFormat.TabIndex = 3;
            this.labelFormat.Text = "書式";
            // 
            // labelFormatItem
            // 
            this.labelFormatItem.AutoSize = true;
            this.labelFormatItem.Location = new System.Drawing.Point(10, 26);
            this.labelFormatItem.Name = "labelFormatItem";
            this.labelFormatItem.Size = new System.Drawing.Size(29, 12);
            this.labelFormatItem.TabIndex = 0;
            this.labelFormatItem.Text = "項目";
            // 
            // comboBoxFormatItem
            // 
            this.comboBoxFormatItem.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFormatItem.FormattingEnabled = true;
            this.comboBoxFormatItem.Location = new System.Drawing.Point(45, 23);
            this.comboBoxFormatItem.Name = "comboBoxFormatItem";
            this.comboBoxFormatItem.Size = new System.Drawing.Size(130, 20);
            this.comboBoxFormatItem.TabIndex = 1;
            // 
            // txtFormat
            // 
            this.txtFormat.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.txtFormat.Location = new System.Drawing.Point(45, 49);
            this.txtFormat.Name = "txtFormat";
            this.txtFormat.Size = new System.Drawing.Size(255, 19);
            this.txtFormat.TabIndex = 4;
            // 
            // rdbFormatAdd
            // 
            this.rdbFormatAdd.Location = new System.Drawing.Point(185, 21);
            this.rdbFormatAdd.Name = "rdbFormatAdd";
            this.rdbFormatAdd.Size = new System.Drawing.Size(43, 22);
            this.rdbFormatAdd.TabIndex = 2;
            this.rdbFormatAdd.Tag = "0";
            this.rdbFormatAdd.Text = "追加";
            this.rdbFormatAdd.UseVisualStyleBackColor = true;
            this.rdbFormatAdd.Click += new System.EventHandler(this.rdbFormatAdd_Click);
            // 
            // UserCtrlSenban
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.gBoxFormat);
            this.Controls.Add(this.gBoxTextSize);
            this.Controls.Add(this.gBoxSenbanAngle);
            this.Controls.Add(this.gBoxPosition);
            this.Controls.Add(this.gBoxSenban);
            this.Name = "UserCtrlSenban";
            this.Size = new System.Drawing.Size(620, 500);
            this.gBoxPlaceH.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numOffset)).EndInit();
            this.gBoxPosition.ResumeLayout(false);
            this.gBoxRotate.ResumeLayout(false);
            this.gBoxRotate.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRotate)).EndInit();
            this.gBoxSenban.ResumeLayout(false);
            this.gBoxSenban.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numStartNumber)).EndInit();
            this.gBoxSenbanAngle.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picV)).EndInit();
            this.gBoxPlaceV.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picH)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.gBoxTextSize.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numSize)).EndInit();
            this.gBoxFormat.ResumeLayout(false);
            this.gBoxFormat.PerformLayout();
            this.ResumeLayout(false);
        }

        public System.Windows.Forms.GroupBox gBoxPlaceH;
        public System.Windows.Forms.NumericUpDown numOffset;
        public EVNETO.GUI.Control.CustomRadioButton rdbUp;
        public EVNETO.GUI.Control.CustomRadioButton rdbDown;
        public System.Windows.Forms.GroupBox gBoxPosition;
        public EVNETO.GUI.Control.CustomRadioButton rdbCenter;
        public EVNETO.GUI.Control.CustomRadioButton rdbClick;
        public System.Windows.Forms.GroupBox gBoxRotate;
        public EVNETO.GUI.Control.CustomRadioButton rdbRotateHorizon;
        public EVNETO.GUI.Control.CustomRadioButton rdbRotateWire;
        public System.Windows.Forms.GroupBox gBoxSenban;
        public System.Windows.Forms.CheckBox chkCountup;
        public System.Windows.Forms.TextBox txtSuffix;
        public System.Windows.Forms.TextBox txtNumber;
        public System.Windows.Forms.TextBox txtPrefix;
        public System.Windows.Forms.Label label2;
        public System.Windows.Forms.Label label3;
        public System.Windows.Forms.Label label6;
        public System.Windows.Forms.Label label4;
        public EVNETO.GUI.Control.CustomRadioButton tdbCountup_16;
        public System.Windows.Forms.Label label5;
        public EVNETO.GUI.Control.CustomRadioButton tdbCountup_8;
        public EVNETO.GUI.Control.CustomRadioButton tdbCountup_10;
        public System.Windows.Forms.TextBox txtNumber10;
        public EVNETO.GUI.Control.CustomNumericUpDown numStartNumber;
        public System.Windows.Forms.GroupBox gBoxSenbanAngle;
        private System.Windows.Forms.PictureBox picV;
        public System.Windows.Forms.GroupBox gBoxPlaceV;
        public EVNETO.GUI.Control.CustomRadioButton rdbLeft;
        public EVNETO.GUI.Control.CustomRadioButton rdbRight;
        private System.Windows.Forms.PictureBox picH;
        public System.Windows.Forms.GroupBox groupBox2;
        public EVNETO.GUI.Control.CustomRadioButton rdbNoMove;
        public EVNETO.GUI.Control.CustomRadioButton tdbCountup_Alphabet;
        public EVNETO.GUI.Control.CustomRadioButton rdbSidePoint;
        private System.Windows.Forms.Label labelRotateUnit;
        private System.Windows.Forms.NumericUpDown numRotate;
        public EVNETO.GUI.Control.CustomRadioButton rdbRotateSetting;
        public System.Windows.Forms.GroupBox gBoxTextSize;
        public EVNETO.GUI.Control.CustomRadioButton rdbSelectSize;
        public EVNETO.GUI.Control.CustomRadioButton rdbNoChange;
        private System.Windows.Forms.NumericUpDown numSize;
        public System.Windows.Forms.GroupBox gBoxFormat;
        public System.Windows.Forms.Label labelFormat;
        public System.Windows.Forms.Label labelFormatItem;
        private System.Windows.Forms.ComboBox comboBoxFormatItem;
        public System.Windows.Forms.TextBox txtFormat;
        public System.Windows.Forms.Button rdbFormatAdd;
    }
}
