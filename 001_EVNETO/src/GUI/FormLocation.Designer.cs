namespace EVNETO.GUI
{
    partial class FormLocation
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
            this.lblLocation = new System.Windows.Forms.Label();
            this.cmbLocation = new System.Windows.Forms.ComboBox();
            this.gBoxSymbol = new System.Windows.Forms.GroupBox();
            this.rdbNone = new System.Windows.Forms.RadioButton();
            this.rdbTanshi = new System.Windows.Forms.RadioButton();
            this.rdbConnector = new System.Windows.Forms.RadioButton();
            this.txtSymbolPath = new System.Windows.Forms.TextBox();
            this.btnSymbolPath = new System.Windows.Forms.Button();
            this.selectSymbolPath = new System.Windows.Forms.OpenFileDialog();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gBoxSymbol.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblLocation
            // 
            this.lblLocation.AutoSize = true;
            this.lblLocation.Location = new System.Drawing.Point(12, 15);
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.Size = new System.Drawing.Size(84, 12);
            this.lblLocation.TabIndex = 0;
            this.lblLocation.Text = "ロケーション名";
            // 
            // cmbLocation
            // 
            this.cmbLocation.FormattingEnabled = true;
            this.cmbLocation.Location = new System.Drawing.Point(100, 12);
            this.cmbLocation.Name = "cmbLocation";
            this.cmbLocation.Size = new System.Drawing.Size(250, 20);
            this.cmbLocation.TabIndex = 1;
            // 
            // gBoxSymbol
            // 
            this.gBoxSymbol.Controls.Add(this.btnSymbolPath);
            this.gBoxSymbol.Controls.Add(this.txtSymbolPath);
            this.gBoxSymbol.Controls.Add(this.rdbConnector);
            this.gBoxSymbol.Controls.Add(this.rdbTanshi);
            this.gBoxSymbol.Controls.Add(this.rdbNone);
            this.gBoxSymbol.Location = new System.Drawing.Point(12, 44);
            this.gBoxSymbol.Name = "gBoxSymbol";
            this.gBoxSymbol.Size = new System.Drawing.Size(338, 100);
            this.gBoxSymbol.TabIndex = 2;
            this.gBoxSymbol.TabStop = false;
            this.gBoxSymbol.Text = "境界シンボル";
            // 
            // rdbNone
            // 
            this.rdbNone.AutoSize = true;
            this.rdbNone.Checked = true;
            this.rdbNone.Location = new System.Drawing.Point(14, 22);
            this.rdbNone.Name = "rdbNone";
            this.rdbNone.Size = new System.Drawing.Size(44, 16);
            this.rdbNone.TabIndex = 0;
            this.rdbNone.TabStop = true;
            this.rdbNone.Tag = "0";
            this.rdbNone.Text = "無し";
            this.rdbNone.UseVisualStyleBackColor = true;
            this.rdbNone.CheckedChanged += new System.EventHandler(this.rdbSymbolType_CheckedChanged);
            // 
            // rdbTanshi
            // 
            this.rdbTanshi.AutoSize = true;
            this.rdbTanshi.Location = new System.Drawing.Point(94, 22);
            this.rdbTanshi.Name = "rdbTanshi";
            this.rdbTanshi.Size = new System.Drawing.Size(44, 16);
            this.rdbTanshi.TabIndex = 1;
            this.rdbTanshi.Tag = "1";
            this.rdbTanshi.Text = "端子";
            this.rdbTanshi.UseVisualStyleBackColor = true;
            this.rdbTanshi.CheckedChanged += new System.EventHandler(this.rdbSymbolType_CheckedChanged);
            // 
            // rdbConnector
            // 
            this.rdbConnector.AutoSize = true;
            this.rdbConnector.Location = new System.Drawing.Point(174, 22);
            this.rdbConnector.Name = "rdbConnector";
            this.rdbConnector.Size = new System.Drawing.Size(68, 16);
            this.rdbConnector.TabIndex = 2;
            this.rdbConnector.Tag = "2";
            this.rdbConnector.Text = "コネクタ";
            this.rdbConnector.UseVisualStyleBackColor = true;
            this.rdbConnector.CheckedChanged += new System.EventHandler(this.rdbSymbolType_CheckedChanged);
            // 
            // txtSymbolPath
            // 
            this.txtSymbolPath.Location = new System.Drawing.Point(14, 56);
            this.txtSymbolPath.Name = "txtSymbolPath";
            this.txtSymbolPath.ReadOnly = true;
            this.txtSymbolPath.Size = new System.Drawing.Size(262, 19);
            this.txtSymbolPath.TabIndex = 3;
            // 
            // btnSymbolPath
            // 
            this.btnSymbolPath.Location = new System.Drawing.Point(282, 54);
            this.btnSymbolPath.Name = "btnSymbolPath";
            this.btnSymbolPath.Size = new System.Drawing.Size(44, 23);
            this.btnSymbolPath.TabIndex = 4;
            this.btnSymbolPath.Text = "参照";
            this.btnSymbolPath.UseVisualStyleBackColor = true;
            this.btnSymbolPath.Click += new System.EventHandler(this.btnSymbolPath_Click);
            // 
            // selectSymbolPath
            // 
            this.selectSymbolPath.Filter = "図面|*.dwg";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(194, 154);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 28);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(275, 154);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormLocation
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(362, 194);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gBoxSymbol);
            this.Controls.Add(this.cmbLocation);
            this.Controls.Add(this.lblLocation);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormLocation";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ロケーション";
            this.Load += new System.EventHandler(this.FormLocation_Load);
            this.gBoxSymbol.ResumeLayout(false);
            this.gBoxSymbol.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblLocation;
        private System.Windows.Forms.ComboBox cmbLocation;
        private System.Windows.Forms.GroupBox gBoxSymbol;
        private System.Windows.Forms.RadioButton rdbNone;
        private System.Windows.Forms.RadioButton rdbTanshi;
        private System.Windows.Forms.RadioButton rdbConnector;
        private System.Windows.Forms.TextBox txtSymbolPath;
        private System.Windows.Forms.Button btnSymbolPath;
        private System.Windows.Forms.OpenFileDialog selectSymbolPath;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
