namespace EVNETO.GUI
{
    partial class FormMultiSegments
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
            this.gBoxStart = new System.Windows.Forms.GroupBox();
            this.pnlSpan = new System.Windows.Forms.Panel();
            this.numSpan = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.rdbV = new System.Windows.Forms.RadioButton();
            this.rdbH = new System.Windows.Forms.RadioButton();
            this.rdbWire = new System.Windows.Forms.RadioButton();
            this.rdbSymbol = new System.Windows.Forms.RadioButton();
            this.gBoxCount = new System.Windows.Forms.GroupBox();
            this.rdb2 = new System.Windows.Forms.RadioButton();
            this.rdb4 = new System.Windows.Forms.RadioButton();
            this.rdb3 = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gBoxStart.SuspendLayout();
            this.pnlSpan.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSpan)).BeginInit();
            this.gBoxCount.SuspendLayout();
            this.SuspendLayout();
            // 
            // gBoxStart
            // 
            this.gBoxStart.Controls.Add(this.pnlSpan);
            this.gBoxStart.Controls.Add(this.rdbV);
            this.gBoxStart.Controls.Add(this.rdbH);
            this.gBoxStart.Controls.Add(this.rdbWire);
            this.gBoxStart.Controls.Add(this.rdbSymbol);
            this.gBoxStart.Location = new System.Drawing.Point(18, 14);
            this.gBoxStart.Name = "gBoxStart";
            this.gBoxStart.Size = new System.Drawing.Size(257, 172);
            this.gBoxStart.TabIndex = 0;
            this.gBoxStart.TabStop = false;
            this.gBoxStart.Text = "開始場所";
            // 
            // pnlSpan
            // 
            this.pnlSpan.Controls.Add(this.numSpan);
            this.pnlSpan.Controls.Add(this.label1);
            this.pnlSpan.Location = new System.Drawing.Point(137, 20);
            this.pnlSpan.Name = "pnlSpan";
            this.pnlSpan.Size = new System.Drawing.Size(110, 37);
            this.pnlSpan.TabIndex = 4;
            // 
            // numSpan
            // 
            this.numSpan.DecimalPlaces = 2;
            this.numSpan.Location = new System.Drawing.Point(43, 9);
            this.numSpan.Minimum = new decimal(new int[] {
            5,
            0,
            0,
            65536});
            this.numSpan.Name = "numSpan";
            this.numSpan.Size = new System.Drawing.Size(58, 19);
            this.numSpan.TabIndex = 1;
            this.numSpan.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numSpan.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "間隔";
            // 
            // rdbV
            // 
            this.rdbV.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbV.Location = new System.Drawing.Point(7, 58);
            this.rdbV.Name = "rdbV";
            this.rdbV.Size = new System.Drawing.Size(121, 29);
            this.rdbV.TabIndex = 1;
            this.rdbV.Tag = "1";
            this.rdbV.Text = "垂直";
            this.rdbV.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbV.UseVisualStyleBackColor = true;
            this.rdbV.CheckedChanged += new System.EventHandler(this.rdbStart_CheckedChanged);
            // 
            // rdbH
            // 
            this.rdbH.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbH.Checked = true;
            this.rdbH.Location = new System.Drawing.Point(7, 23);
            this.rdbH.Name = "rdbH";
            this.rdbH.Size = new System.Drawing.Size(121, 29);
            this.rdbH.TabIndex = 0;
            this.rdbH.TabStop = true;
            this.rdbH.Tag = "0";
            this.rdbH.Text = "水平";
            this.rdbH.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbH.UseVisualStyleBackColor = true;
            this.rdbH.CheckedChanged += new System.EventHandler(this.rdbStart_CheckedChanged);
            // 
            // rdbWire
            // 
            this.rdbWire.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbWire.Location = new System.Drawing.Point(7, 128);
            this.rdbWire.Name = "rdbWire";
            this.rdbWire.Size = new System.Drawing.Size(121, 29);
            this.rdbWire.TabIndex = 3;
            this.rdbWire.Tag = "3";
            this.rdbWire.Text = "配線";
            this.rdbWire.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbWire.UseVisualStyleBackColor = true;
            this.rdbWire.CheckedChanged += new System.EventHandler(this.rdbStart_CheckedChanged);
            // 
            // rdbSymbol
            // 
            this.rdbSymbol.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbSymbol.Location = new System.Drawing.Point(7, 93);
            this.rdbSymbol.Name = "rdbSymbol";
            this.rdbSymbol.Size = new System.Drawing.Size(121, 29);
            this.rdbSymbol.TabIndex = 2;
            this.rdbSymbol.Tag = "2";
            this.rdbSymbol.Text = "シンボル";
            this.rdbSymbol.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbSymbol.UseVisualStyleBackColor = true;
            this.rdbSymbol.CheckedChanged += new System.EventHandler(this.rdbStart_CheckedChanged);
            // 
            // gBoxCount
            // 
            this.gBoxCount.Controls.Add(this.rdb2);
            this.gBoxCount.Controls.Add(this.rdb4);
            this.gBoxCount.Controls.Add(this.rdb3);
            this.gBoxCount.Location = new System.Drawing.Point(281, 14);
            this.gBoxCount.Name = "gBoxCount";
            this.gBoxCount.Size = new System.Drawing.Size(69, 172);
            this.gBoxCount.TabIndex = 1;
            this.gBoxCount.TabStop = false;
            this.gBoxCount.Text = "配線数";
            // 
            // rdb2
            // 
            this.rdb2.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdb2.Checked = true;
            this.rdb2.Location = new System.Drawing.Point(6, 23);
            this.rdb2.Name = "rdb2";
            this.rdb2.Size = new System.Drawing.Size(58, 29);
            this.rdb2.TabIndex = 0;
            this.rdb2.TabStop = true;
            this.rdb2.Tag = "2";
            this.rdb2.Text = "2";
            this.rdb2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdb2.UseVisualStyleBackColor = true;
            // 
            // rdb4
            // 
            this.rdb4.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdb4.Location = new System.Drawing.Point(6, 93);
            this.rdb4.Name = "rdb4";
            this.rdb4.Size = new System.Drawing.Size(58, 29);
            this.rdb4.TabIndex = 2;
            this.rdb4.Tag = "4";
            this.rdb4.Text = "4";
            this.rdb4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdb4.UseVisualStyleBackColor = true;
            // 
            // rdb3
            // 
            this.rdb3.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdb3.Location = new System.Drawing.Point(6, 58);
            this.rdb3.Name = "rdb3";
            this.rdb3.Size = new System.Drawing.Size(58, 29);
            this.rdb3.TabIndex = 1;
            this.rdb3.Tag = "3";
            this.rdb3.Text = "3";
            this.rdb3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdb3.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(118, 192);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(64, 30);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(188, 192);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(64, 30);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormMultiSegments
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(370, 231);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gBoxCount);
            this.Controls.Add(this.gBoxStart);
            this.Name = "FormMultiSegments";
            this.Text = "複数配線";
            this.Load += new System.EventHandler(this.FormMultiWire_Load);
            this.gBoxStart.ResumeLayout(false);
            this.pnlSpan.ResumeLayout(false);
            this.pnlSpan.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSpan)).EndInit();
            this.gBoxCount.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox gBoxStart;
        private System.Windows.Forms.RadioButton rdbV;
        private System.Windows.Forms.RadioButton rdbH;
        private System.Windows.Forms.RadioButton rdbWire;
        private System.Windows.Forms.RadioButton rdbSymbol;
        private System.Windows.Forms.GroupBox gBoxCount;
        private System.Windows.Forms.RadioButton rdb2;
        private System.Windows.Forms.RadioButton rdb4;
        private System.Windows.Forms.RadioButton rdb3;
        private System.Windows.Forms.Panel pnlSpan;
        private System.Windows.Forms.NumericUpDown numSpan;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
