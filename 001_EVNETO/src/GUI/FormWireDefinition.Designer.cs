namespace EVNETO.GUI
{
    partial class FormWireDefinition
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
            this.gBoxWireKind = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbWire = new System.Windows.Forms.ComboBox();
            this.chkWireName = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtColor = new System.Windows.Forms.TextBox();
            this.chkColor = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.txtKind = new System.Windows.Forms.TextBox();
            this.chkKind = new System.Windows.Forms.CheckBox();
            this.label12 = new System.Windows.Forms.Label();
            this.txtWidth = new System.Windows.Forms.TextBox();
            this.chkWidth = new System.Windows.Forms.CheckBox();
            this.label13 = new System.Windows.Forms.Label();
            this.txtDesc = new System.Windows.Forms.TextBox();
            this.chkDesc = new System.Windows.Forms.CheckBox();
            this.rdbByLayer = new System.Windows.Forms.RadioButton();
            this.rdbColor = new System.Windows.Forms.RadioButton();
            this.chkOverWrite = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gBoxWireKind.SuspendLayout();
            this.SuspendLayout();
            // 
            // gBoxWireKind
            // 
            this.gBoxWireKind.Controls.Add(this.rdbColor);
            this.gBoxWireKind.Controls.Add(this.rdbByLayer);
            this.gBoxWireKind.Controls.Add(this.chkDesc);
            this.gBoxWireKind.Controls.Add(this.txtDesc);
            this.gBoxWireKind.Controls.Add(this.label13);
            this.gBoxWireKind.Controls.Add(this.chkWidth);
            this.gBoxWireKind.Controls.Add(this.txtWidth);
            this.gBoxWireKind.Controls.Add(this.label12);
            this.gBoxWireKind.Controls.Add(this.chkKind);
            this.gBoxWireKind.Controls.Add(this.txtKind);
            this.gBoxWireKind.Controls.Add(this.label9);
            this.gBoxWireKind.Controls.Add(this.chkColor);
            this.gBoxWireKind.Controls.Add(this.txtColor);
            this.gBoxWireKind.Controls.Add(this.label8);
            this.gBoxWireKind.Controls.Add(this.chkWireName);
            this.gBoxWireKind.Controls.Add(this.cmbWire);
            this.gBoxWireKind.Controls.Add(this.label2);
            this.gBoxWireKind.Controls.Add(this.label1);
            this.gBoxWireKind.Location = new System.Drawing.Point(12, 12);
            this.gBoxWireKind.Name = "gBoxWireKind";
            this.gBoxWireKind.Size = new System.Drawing.Size(289, 192);
            this.gBoxWireKind.TabIndex = 0;
            this.gBoxWireKind.TabStop = false;
            this.gBoxWireKind.Text = "ワイヤー種別";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(257, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(24, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "表示";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 36);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(24, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "名称";
            // 
            // cmbWire
            // 
            this.cmbWire.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbWire.Location = new System.Drawing.Point(81, 33);
            this.cmbWire.Name = "cmbWire";
            this.cmbWire.Size = new System.Drawing.Size(161, 20);
            this.cmbWire.TabIndex = 3;
            this.cmbWire.SelectedValueChanged += new System.EventHandler(this.cmbWire_SelectedValueChanged);
            // 
            // chkWireName
            // 
            this.chkWireName.AutoSize = true;
            this.chkWireName.Location = new System.Drawing.Point(264, 36);
            this.chkWireName.Name = "chkWireName";
            this.chkWireName.Size = new System.Drawing.Size(20, 16);
            this.chkWireName.TabIndex = 4;
            this.chkWireName.Text = "";
            this.chkWireName.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(14, 62);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(12, 12);
            this.label8.TabIndex = 5;
            this.label8.Text = "色";
            // 
            // txtColor
            // 
            this.txtColor.Location = new System.Drawing.Point(81, 59);
            this.txtColor.Name = "txtColor";
            this.txtColor.Size = new System.Drawing.Size(161, 19);
            this.txtColor.TabIndex = 6;
            // 
            // chkColor
            // 
            this.chkColor.AutoSize = true;
            this.chkColor.Location = new System.Drawing.Point(264, 62);
            this.chkColor.Name = "chkColor";
            this.chkColor.Size = new System.Drawing.Size(20, 16);
            this.chkColor.TabIndex = 7;
            this.chkColor.Text = "";
            this.chkColor.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(14, 88);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(24, 12);
            this.label9.TabIndex = 8;
            this.label9.Text = "種類";
            // 
            // txtKind
            // 
            this.txtKind.Location = new System.Drawing.Point(81, 85);
            this.txtKind.Name = "txtKind";
            this.txtKind.Size = new System.Drawing.Size(161, 19);
            this.txtKind.TabIndex = 9;
            // 
            // chkKind
            // 
            this.chkKind.AutoSize = true;
            this.chkKind.Location = new System.Drawing.Point(264, 88);
            this.chkKind.Name = "chkKind";
            this.chkKind.Size = new System.Drawing.Size(20, 16);
            this.chkKind.TabIndex = 10;
            this.chkKind.Text = "";
            this.chkKind.UseVisualStyleBackColor = true;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(14, 114);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(24, 12);
            this.label12.TabIndex = 11;
            this.label12.Text = "線径";
            // 
            // txtWidth
            // 
            this.txtWidth.Location = new System.Drawing.Point(81, 111);
            this.txtWidth.Name = "txtWidth";
            this.txtWidth.Size = new System.Drawing.Size(161, 19);
            this.txtWidth.TabIndex = 12;
            // 
            // chkWidth
            // 
            this.chkWidth.AutoSize = true;
            this.chkWidth.Location = new System.Drawing.Point(264, 114);
            this.chkWidth.Name = "chkWidth";
            this.chkWidth.Size = new System.Drawing.Size(20, 16);
            this.chkWidth.TabIndex = 13;
            this.chkWidth.Text = "";
            this.chkWidth.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(14, 140);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(24, 12);
            this.label13.TabIndex = 14;
            this.label13.Text = "説明";
            // 
            // txtDesc
            // 
            this.txtDesc.Location = new System.Drawing.Point(81, 137);
            this.txtDesc.Name = "txtDesc";
            this.txtDesc.Size = new System.Drawing.Size(161, 19);
            this.txtDesc.TabIndex = 15;
            // 
            // chkDesc
            // 
            this.chkDesc.AutoSize = true;
            this.chkDesc.Location = new System.Drawing.Point(264, 140);
            this.chkDesc.Name = "chkDesc";
            this.chkDesc.Size = new System.Drawing.Size(20, 16);
            this.chkDesc.TabIndex = 16;
            this.chkDesc.Text = "";
            this.chkDesc.UseVisualStyleBackColor = true;
            // 
            // rdbByLayer
            // 
            this.rdbByLayer.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbByLayer.Location = new System.Drawing.Point(81, 159);
            this.rdbByLayer.Name = "rdbByLayer";
            this.rdbByLayer.Size = new System.Drawing.Size(79, 26);
            this.rdbByLayer.TabIndex = 17;
            this.rdbByLayer.Tag = "0";
            this.rdbByLayer.Text = "ByLayer";
            this.rdbByLayer.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbByLayer.UseVisualStyleBackColor = true;
            // 
            // rdbColor
            // 
            this.rdbColor.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbColor.Location = new System.Drawing.Point(163, 159);
            this.rdbColor.Name = "rdbColor";
            this.rdbColor.Size = new System.Drawing.Size(79, 26);
            this.rdbColor.TabIndex = 18;
            this.rdbColor.Tag = "1";
            this.rdbColor.Text = "被覆色";
            this.rdbColor.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbColor.UseVisualStyleBackColor = true;
            this.rdbColor.Click += new System.EventHandler(this.rdbColor_Click);
            // 
            // chkOverWrite
            // 
            this.chkOverWrite.AutoSize = true;
            this.chkOverWrite.Location = new System.Drawing.Point(14, 214);
            this.chkOverWrite.Name = "chkOverWrite";
            this.chkOverWrite.Size = new System.Drawing.Size(200, 16);
            this.chkOverWrite.TabIndex = 19;
            this.chkOverWrite.Text = "線径設定済みの配線も上書きする";
            this.chkOverWrite.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(145, 242);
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
            this.btnCancel.Location = new System.Drawing.Point(226, 242);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 91;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormWireDefinition
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(313, 282);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.chkOverWrite);
            this.Controls.Add(this.gBoxWireKind);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormWireDefinition";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ワイヤー種別設定";
            this.gBoxWireKind.ResumeLayout(false);
            this.gBoxWireKind.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.GroupBox gBoxWireKind;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbWire;
        private System.Windows.Forms.CheckBox chkWireName;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtColor;
        private System.Windows.Forms.CheckBox chkColor;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox txtKind;
        private System.Windows.Forms.CheckBox chkKind;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txtWidth;
        private System.Windows.Forms.CheckBox chkWidth;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txtDesc;
        private System.Windows.Forms.CheckBox chkDesc;
        private System.Windows.Forms.RadioButton rdbByLayer;
        private System.Windows.Forms.RadioButton rdbColor;
        private System.Windows.Forms.CheckBox chkOverWrite;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
