namespace EVNETO.GUI
{
    partial class FormMultiSenban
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
            this.gBoxNumber = new System.Windows.Forms.GroupBox();
            this.lblHeader = new System.Windows.Forms.Label();
            this.txtHeader = new System.Windows.Forms.TextBox();
            this.chkIncHeader = new System.Windows.Forms.CheckBox();
            this.lblNumber = new System.Windows.Forms.Label();
            this.txtNumber = new System.Windows.Forms.TextBox();
            this.chkIncNumber = new System.Windows.Forms.CheckBox();
            this.lblFooter = new System.Windows.Forms.Label();
            this.txtFooter = new System.Windows.Forms.TextBox();
            this.chkIncFooter = new System.Windows.Forms.CheckBox();
            this.gBoxCountup = new System.Windows.Forms.GroupBox();
            this.rdbCountup8 = new System.Windows.Forms.RadioButton();
            this.rdbCountup10 = new System.Windows.Forms.RadioButton();
            this.rdbCountup16 = new System.Windows.Forms.RadioButton();
            this.rdbCountupAlphabet = new System.Windows.Forms.RadioButton();
            this.gBoxSetting = new System.Windows.Forms.GroupBox();
            this.lblUnit = new System.Windows.Forms.Label();
            this.numUnit = new System.Windows.Forms.NumericUpDown();
            this.lblTextHeight = new System.Windows.Forms.Label();
            this.numTextHeight = new System.Windows.Forms.NumericUpDown();
            this.chkRotate = new System.Windows.Forms.CheckBox();
            this.numRotate = new System.Windows.Forms.NumericUpDown();
            this.gBoxPosition = new System.Windows.Forms.GroupBox();
            this.rdbClick = new System.Windows.Forms.RadioButton();
            this.rdbCenter = new System.Windows.Forms.RadioButton();
            this.rdbSidePoint = new System.Windows.Forms.RadioButton();
            this.chkKakutei = new System.Windows.Forms.CheckBox();
            this.chkUsePageOrder = new System.Windows.Forms.CheckBox();
            this.chkOverwrite = new System.Windows.Forms.CheckBox();
            this.chkSkipKakutei = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gBoxNumber.SuspendLayout();
            this.gBoxCountup.SuspendLayout();
            this.gBoxSetting.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUnit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTextHeight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRotate)).BeginInit();
            this.gBoxPosition.SuspendLayout();
            this.SuspendLayout();
            // 
            // gBoxNumber
            // 
            this.gBoxNumber.Controls.Add(this.chkIncFooter);
            this.gBoxNumber.Controls.Add(this.txtFooter);
            this.gBoxNumber.Controls.Add(this.lblFooter);
            this.gBoxNumber.Controls.Add(this.chkIncNumber);
            this.gBoxNumber.Controls.Add(this.txtNumber);
            this.gBoxNumber.Controls.Add(this.lblNumber);
            this.gBoxNumber.Controls.Add(this.chkIncHeader);
            this.gBoxNumber.Controls.Add(this.txtHeader);
            this.gBoxNumber.Controls.Add(this.lblHeader);
            this.gBoxNumber.Location = new System.Drawing.Point(12, 12);
            this.gBoxNumber.Name = "gBoxNumber";
            this.gBoxNumber.Size = new System.Drawing.Size(330, 150);
            this.gBoxNumber.TabIndex = 0;
            this.gBoxNumber.TabStop = false;
            this.gBoxNumber.Text = "線番";
            // 
            // lblHeader
            // 
            this.lblHeader.AutoSize = true;
            this.lblHeader.Location = new System.Drawing.Point(14, 22);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Size = new System.Drawing.Size(132, 12);
            this.lblHeader.TabIndex = 0;
            this.lblHeader.Text = "接頭語（カンマ区切り）";
            // 
            // txtHeader
            // 
            this.txtHeader.Location = new System.Drawing.Point(14, 38);
            this.txtHeader.Name = "txtHeader";
            this.txtHeader.Size = new System.Drawing.Size(200, 19);
            this.txtHeader.TabIndex = 1;
            // 
            // chkIncHeader
            // 
            this.chkIncHeader.AutoSize = true;
            this.chkIncHeader.Location = new System.Drawing.Point(222, 40);
            this.chkIncHeader.Name = "chkIncHeader";
            this.chkIncHeader.Size = new System.Drawing.Size(104, 16);
            this.chkIncHeader.TabIndex = 2;
            this.chkIncHeader.Text = "カウントアップ";
            this.chkIncHeader.UseVisualStyleBackColor = true;
            // 
            // lblNumber
            // 
            this.lblNumber.AutoSize = true;
            this.lblNumber.Location = new System.Drawing.Point(14, 64);
            this.lblNumber.Name = "lblNumber";
            this.lblNumber.Size = new System.Drawing.Size(24, 12);
            this.lblNumber.TabIndex = 3;
            this.lblNumber.Text = "番号";
            // 
            // txtNumber
            // 
            this.txtNumber.Location = new System.Drawing.Point(14, 80);
            this.txtNumber.Name = "txtNumber";
            this.txtNumber.Size = new System.Drawing.Size(200, 19);
            this.txtNumber.TabIndex = 4;
            // 
            // chkIncNumber
            // 
            this.chkIncNumber.AutoSize = true;
            this.chkIncNumber.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkIncNumber.Checked = true;
            this.chkIncNumber.Location = new System.Drawing.Point(222, 82);
            this.chkIncNumber.Name = "chkIncNumber";
            this.chkIncNumber.Size = new System.Drawing.Size(104, 16);
            this.chkIncNumber.TabIndex = 5;
            this.chkIncNumber.Text = "カウントアップ";
            this.chkIncNumber.UseVisualStyleBackColor = true;
            // 
            // lblFooter
            // 
            this.lblFooter.AutoSize = true;
            this.lblFooter.Location = new System.Drawing.Point(14, 106);
            this.lblFooter.Name = "lblFooter";
            this.lblFooter.Size = new System.Drawing.Size(132, 12);
            this.lblFooter.TabIndex = 6;
            this.lblFooter.Text = "接尾語（カンマ区切り）";
            // 
            // txtFooter
            // 
            this.txtFooter.Location = new System.Drawing.Point(14, 122);
            this.txtFooter.Name = "txtFooter";
            this.txtFooter.Size = new System.Drawing.Size(200, 19);
            this.txtFooter.TabIndex = 7;
            // 
            // chkIncFooter
            // 
            this.chkIncFooter.AutoSize = true;
            this.chkIncFooter.Location = new System.Drawing.Point(222, 124);
            this.chkIncFooter.Name = "chkIncFooter";
            this.chkIncFooter.Size = new System.Drawing.Size(104, 16);
            this.chkIncFooter.TabIndex = 8;
            this.chkIncFooter.Text = "カウントアップ";
            this.chkIncFooter.UseVisualStyleBackColor = true;
            // 
            // gBoxCountup
            // 
            this.gBoxCountup.Controls.Add(this.rdbCountupAlphabet);
            this.gBoxCountup.Controls.Add(this.rdbCountup16);
            this.gBoxCountup.Controls.Add(this.rdbCountup10);
            this.gBoxCountup.Controls.Add(this.rdbCountup8);
            this.gBoxCountup.Location = new System.Drawing.Point(12, 168);
            this.gBoxCountup.Name = "gBoxCountup";
            this.gBoxCountup.Size = new System.Drawing.Size(330, 48);
            this.gBoxCountup.TabIndex = 1;
            this.gBoxCountup.TabStop = false;
            this.gBoxCountup.Text = "進数";
            // 
            // rdbCountup8
            // 
            this.rdbCountup8.AutoSize = true;
            this.rdbCountup8.Location = new System.Drawing.Point(14, 20);
            this.rdbCountup8.Name = "rdbCountup8";
            this.rdbCountup8.Size = new System.Drawing.Size(32, 16);
            this.rdbCountup8.TabIndex = 0;
            this.rdbCountup8.Tag = "0";
            this.rdbCountup8.Text = "8";
            this.rdbCountup8.UseVisualStyleBackColor = true;
            // 
            // rdbCountup10
            // 
            this.rdbCountup10.AutoSize = true;
            this.rdbCountup10.Checked = true;
            this.rdbCountup10.Location = new System.Drawing.Point(80, 20);
            this.rdbCountup10.Name = "rdbCountup10";
            this.rdbCountup10.Size = new System.Drawing.Size(44, 16);
            this.rdbCountup10.TabIndex = 1;
            this.rdbCountup10.TabStop = true;
            this.rdbCountup10.Tag = "1";
            this.rdbCountup10.Text = "10";
            this.rdbCountup10.UseVisualStyleBackColor = true;
            // 
            // rdbCountup16
            // 
            this.rdbCountup16.AutoSize = true;
            this.rdbCountup16.Location = new System.Drawing.Point(146, 20);
            this.rdbCountup16.Name = "rdbCountup16";
            this.rdbCountup16.Size = new System.Drawing.Size(44, 16);
            this.rdbCountup16.TabIndex = 2;
            this.rdbCountup16.Tag = "2";
            this.rdbCountup16.Text = "16";
            this.rdbCountup16.UseVisualStyleBackColor = true;
            // 
            // rdbCountupAlphabet
            // 
            this.rdbCountupAlphabet.AutoSize = true;
            this.rdbCountupAlphabet.Location = new System.Drawing.Point(212, 20);
            this.rdbCountupAlphabet.Name = "rdbCountupAlphabet";
            this.rdbCountupAlphabet.Size = new System.Drawing.Size(104, 16);
            this.rdbCountupAlphabet.TabIndex = 3;
            this.rdbCountupAlphabet.Tag = "3";
            this.rdbCountupAlphabet.Text = "アルファベット";
            this.rdbCountupAlphabet.UseVisualStyleBackColor = true;
            // 
            // gBoxSetting
            // 
            this.gBoxSetting.Controls.Add(this.numRotate);
            this.gBoxSetting.Controls.Add(this.chkRotate);
            this.gBoxSetting.Controls.Add(this.numTextHeight);
            this.gBoxSetting.Controls.Add(this.lblTextHeight);
            this.gBoxSetting.Controls.Add(this.numUnit);
            this.gBoxSetting.Controls.Add(this.lblUnit);
            this.gBoxSetting.Location = new System.Drawing.Point(12, 222);
            this.gBoxSetting.Name = "gBoxSetting";
            this.gBoxSetting.Size = new System.Drawing.Size(330, 110);
            this.gBoxSetting.TabIndex = 2;
            this.gBoxSetting.TabStop = false;
            this.gBoxSetting.Text = "設定";
            // 
            // lblUnit
            // 
            this.lblUnit.AutoSize = true;
            this.lblUnit.Location = new System.Drawing.Point(14, 22);
            this.lblUnit.Name = "lblUnit";
            this.lblUnit.Size = new System.Drawing.Size(72, 12);
            this.lblUnit.TabIndex = 0;
            this.lblUnit.Text = "繰り返し単位";
            // 
            // numUnit
            // 
            this.numUnit.Location = new System.Drawing.Point(120, 20);
            this.numUnit.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.numUnit.Minimum = new decimal(new int[] {
            100,
            0,
            0,
            -2147483648});
            this.numUnit.Name = "numUnit";
            this.numUnit.Size = new System.Drawing.Size(60, 19);
            this.numUnit.TabIndex = 1;
            this.numUnit.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numUnit.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lblTextHeight
            // 
            this.lblTextHeight.AutoSize = true;
            this.lblTextHeight.Location = new System.Drawing.Point(14, 48);
            this.lblTextHeight.Name = "lblTextHeight";
            this.lblTextHeight.Size = new System.Drawing.Size(48, 12);
            this.lblTextHeight.TabIndex = 2;
            this.lblTextHeight.Text = "文字高さ";
            // 
            // numTextHeight
            // 
            this.numTextHeight.DecimalPlaces = 2;
            this.numTextHeight.Location = new System.Drawing.Point(120, 46);
            this.numTextHeight.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numTextHeight.Name = "numTextHeight";
            this.numTextHeight.Size = new System.Drawing.Size(60, 19);
            this.numTextHeight.TabIndex = 3;
            this.numTextHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // chkRotate
            // 
            this.chkRotate.AutoSize = true;
            this.chkRotate.Location = new System.Drawing.Point(14, 74);
            this.chkRotate.Name = "chkRotate";
            this.chkRotate.Size = new System.Drawing.Size(80, 16);
            this.chkRotate.TabIndex = 4;
            this.chkRotate.Text = "角度指定";
            this.chkRotate.UseVisualStyleBackColor = true;
            this.chkRotate.CheckedChanged += new System.EventHandler(this.chkRotate_CheckedChanged);
            // 
            // numRotate
            // 
            this.numRotate.Enabled = false;
            this.numRotate.Location = new System.Drawing.Point(120, 72);
            this.numRotate.Maximum = new decimal(new int[] {
            360,
            0,
            0,
            0});
            this.numRotate.Minimum = new decimal(new int[] {
            360,
            0,
            0,
            -2147483648});
            this.numRotate.Name = "numRotate";
            this.numRotate.Size = new System.Drawing.Size(60, 19);
            this.numRotate.TabIndex = 5;
            this.numRotate.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // gBoxPosition
            // 
            this.gBoxPosition.Controls.Add(this.rdbSidePoint);
            this.gBoxPosition.Controls.Add(this.rdbCenter);
            this.gBoxPosition.Controls.Add(this.rdbClick);
            this.gBoxPosition.Location = new System.Drawing.Point(348, 12);
            this.gBoxPosition.Name = "gBoxPosition";
            this.gBoxPosition.Size = new System.Drawing.Size(200, 100);
            this.gBoxPosition.TabIndex = 3;
            this.gBoxPosition.TabStop = false;
            this.gBoxPosition.Text = "線番配置位置";
            // 
            // rdbClick
            // 
            this.rdbClick.AutoSize = true;
            this.rdbClick.Location = new System.Drawing.Point(14, 22);
            this.rdbClick.Name = "rdbClick";
            this.rdbClick.Size = new System.Drawing.Size(116, 16);
            this.rdbClick.TabIndex = 0;
            this.rdbClick.Tag = "0";
            this.rdbClick.Text = "クリックした位置";
            this.rdbClick.UseVisualStyleBackColor = true;
            // 
            // rdbCenter
            // 
            this.rdbCenter.AutoSize = true;
            this.rdbCenter.Checked = true;
            this.rdbCenter.Location = new System.Drawing.Point(14, 46);
            this.rdbCenter.Name = "rdbCenter";
            this.rdbCenter.Size = new System.Drawing.Size(80, 16);
            this.rdbCenter.TabIndex = 1;
            this.rdbCenter.TabStop = true;
            this.rdbCenter.Tag = "1";
            this.rdbCenter.Text = "配線の中央";
            this.rdbCenter.UseVisualStyleBackColor = true;
            // 
            // rdbSidePoint
            // 
            this.rdbSidePoint.AutoSize = true;
            this.rdbSidePoint.Location = new System.Drawing.Point(14, 70);
            this.rdbSidePoint.Name = "rdbSidePoint";
            this.rdbSidePoint.Size = new System.Drawing.Size(80, 16);
            this.rdbSidePoint.TabIndex = 2;
            this.rdbSidePoint.Tag = "2";
            this.rdbSidePoint.Text = "配線の端点";
            this.rdbSidePoint.UseVisualStyleBackColor = true;
            // 
            // chkKakutei
            // 
            this.chkKakutei.AutoSize = true;
            this.chkKakutei.Location = new System.Drawing.Point(360, 130);
            this.chkKakutei.Name = "chkKakutei";
            this.chkKakutei.Size = new System.Drawing.Size(104, 16);
            this.chkKakutei.TabIndex = 4;
            this.chkKakutei.Text = "確定線番にする";
            this.chkKakutei.UseVisualStyleBackColor = true;
            // 
            // chkUsePageOrder
            // 
            this.chkUsePageOrder.AutoSize = true;
            this.chkUsePageOrder.Location = new System.Drawing.Point(360, 156);
            this.chkUsePageOrder.Name = "chkUsePageOrder";
            this.chkUsePageOrder.Size = new System.Drawing.Size(140, 16);
            this.chkUsePageOrder.TabIndex = 5;
            this.chkUsePageOrder.Text = "ページ内の順序で振る";
            this.chkUsePageOrder.UseVisualStyleBackColor = true;
            // 
            // chkOverwrite
            // 
            this.chkOverwrite.AutoSize = true;
            this.chkOverwrite.Location = new System.Drawing.Point(360, 182);
            this.chkOverwrite.Name = "chkOverwrite";
            this.chkOverwrite.Size = new System.Drawing.Size(152, 16);
            this.chkOverwrite.TabIndex = 6;
            this.chkOverwrite.Text = "既存の線番を上書きする";
            this.chkOverwrite.UseVisualStyleBackColor = true;
            // 
            // chkSkipKakutei
            // 
            this.chkSkipKakutei.AutoSize = true;
            this.chkSkipKakutei.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSkipKakutei.Checked = true;
            this.chkSkipKakutei.Location = new System.Drawing.Point(360, 208);
            this.chkSkipKakutei.Name = "chkSkipKakutei";
            this.chkSkipKakutei.Size = new System.Drawing.Size(152, 16);
            this.chkSkipKakutei.TabIndex = 7;
            this.chkSkipKakutei.Text = "確定線番はスキップする";
            this.chkSkipKakutei.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(392, 304);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 28);
            this.btnOK.TabIndex = 90;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(473, 304);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 91;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormMultiSenban
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(560, 344);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.chkSkipKakutei);
            this.Controls.Add(this.chkOverwrite);
            this.Controls.Add(this.chkUsePageOrder);
            this.Controls.Add(this.chkKakutei);
            this.Controls.Add(this.gBoxPosition);
            this.Controls.Add(this.gBoxSetting);
            this.Controls.Add(this.gBoxCountup);
            this.Controls.Add(this.gBoxNumber);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormMultiSenban";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "複相線番配置";
            this.gBoxNumber.ResumeLayout(false);
            this.gBoxNumber.PerformLayout();
            this.gBoxCountup.ResumeLayout(false);
            this.gBoxCountup.PerformLayout();
            this.gBoxSetting.ResumeLayout(false);
            this.gBoxSetting.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numUnit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTextHeight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRotate)).EndInit();
            this.gBoxPosition.ResumeLayout(false);
            this.gBoxPosition.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.GroupBox gBoxNumber;
        private System.Windows.Forms.Label lblHeader;
        private System.Windows.Forms.TextBox txtHeader;
        private System.Windows.Forms.CheckBox chkIncHeader;
        private System.Windows.Forms.Label lblNumber;
        private System.Windows.Forms.TextBox txtNumber;
        private System.Windows.Forms.CheckBox chkIncNumber;
        private System.Windows.Forms.Label lblFooter;
        private System.Windows.Forms.TextBox txtFooter;
        private System.Windows.Forms.CheckBox chkIncFooter;
        private System.Windows.Forms.GroupBox gBoxCountup;
        private System.Windows.Forms.RadioButton rdbCountup8;
        private System.Windows.Forms.RadioButton rdbCountup10;
        private System.Windows.Forms.RadioButton rdbCountup16;
        private System.Windows.Forms.RadioButton rdbCountupAlphabet;
        private System.Windows.Forms.GroupBox gBoxSetting;
        private System.Windows.Forms.Label lblUnit;
        private System.Windows.Forms.NumericUpDown numUnit;
        private System.Windows.Forms.Label lblTextHeight;
        private System.Windows.Forms.NumericUpDown numTextHeight;
        private System.Windows.Forms.CheckBox chkRotate;
        private System.Windows.Forms.NumericUpDown numRotate;
        private System.Windows.Forms.GroupBox gBoxPosition;
        private System.Windows.Forms.RadioButton rdbClick;
        private System.Windows.Forms.RadioButton rdbCenter;
        private System.Windows.Forms.RadioButton rdbSidePoint;
        private System.Windows.Forms.CheckBox chkKakutei;
        private System.Windows.Forms.CheckBox chkUsePageOrder;
        private System.Windows.Forms.CheckBox chkOverwrite;
        private System.Windows.Forms.CheckBox chkSkipKakutei;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
