namespace EVNETO.GUI
{
    partial class FormConfigSystem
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
            this.lblMaster = new System.Windows.Forms.Label();
            this.pathMaster = new EVNETO.GUI.Control.UserCtrlFilePath();
            this.lblCatalog = new System.Windows.Forms.Label();
            this.pathCatalog = new EVNETO.GUI.Control.UserCtrlFilePath();
            this.lblSpec = new System.Windows.Forms.Label();
            this.pathSpec = new EVNETO.GUI.Control.UserCtrlFilePath();
            this.lblSymbol = new System.Windows.Forms.Label();
            this.pathSymbol = new EVNETO.GUI.Control.UserCtrlFilePath();
            this.lblZuwaku = new System.Windows.Forms.Label();
            this.pathZuwaku = new EVNETO.GUI.Control.UserCtrlFilePath();
            this.lblSetten = new System.Windows.Forms.Label();
            this.pathSetten = new EVNETO.GUI.Control.UserCtrlFilePath();
            this.lblPattern = new System.Windows.Forms.Label();
            this.pathPattern = new EVNETO.GUI.Control.UserCtrlFilePath();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMaster
            // 
            this.lblMaster.AutoSize = true;
            this.lblMaster.Location = new System.Drawing.Point(12, 20);
            this.lblMaster.Name = "lblMaster";
            this.lblMaster.Size = new System.Drawing.Size(100, 12);
            this.lblMaster.TabIndex = 0;
            this.lblMaster.Text = "マスターDB";
            // 
            // pathMaster
            // 
            this.pathMaster.Location = new System.Drawing.Point(130, 15);
            this.pathMaster.Name = "pathMaster";
            this.pathMaster.PathText = "";
            this.pathMaster.Size = new System.Drawing.Size(375, 24);
            this.pathMaster.TabIndex = 1;
            this.pathMaster.Tag = "SQLITE";
            // 
            // lblCatalog
            // 
            this.lblCatalog.AutoSize = true;
            this.lblCatalog.Location = new System.Drawing.Point(12, 52);
            this.lblCatalog.Name = "lblCatalog";
            this.lblCatalog.Size = new System.Drawing.Size(100, 12);
            this.lblCatalog.TabIndex = 2;
            this.lblCatalog.Text = "カタログDB";
            // 
            // pathCatalog
            // 
            this.pathCatalog.Location = new System.Drawing.Point(130, 47);
            this.pathCatalog.Name = "pathCatalog";
            this.pathCatalog.PathText = "";
            this.pathCatalog.Size = new System.Drawing.Size(375, 24);
            this.pathCatalog.TabIndex = 3;
            this.pathCatalog.Tag = "SQLITE";
            // 
            // lblSpec
            // 
            this.lblSpec.AutoSize = true;
            this.lblSpec.Location = new System.Drawing.Point(12, 84);
            this.lblSpec.Name = "lblSpec";
            this.lblSpec.Size = new System.Drawing.Size(100, 12);
            this.lblSpec.TabIndex = 4;
            this.lblSpec.Text = "スペックホルダーDB";
            // 
            // pathSpec
            // 
            this.pathSpec.Location = new System.Drawing.Point(130, 79);
            this.pathSpec.Name = "pathSpec";
            this.pathSpec.PathText = "";
            this.pathSpec.Size = new System.Drawing.Size(375, 24);
            this.pathSpec.TabIndex = 5;
            this.pathSpec.Tag = "SQLITE";
            // 
            // lblSymbol
            // 
            this.lblSymbol.AutoSize = true;
            this.lblSymbol.Location = new System.Drawing.Point(12, 116);
            this.lblSymbol.Name = "lblSymbol";
            this.lblSymbol.Size = new System.Drawing.Size(100, 12);
            this.lblSymbol.TabIndex = 6;
            this.lblSymbol.Text = "シンボルフォルダ";
            // 
            // pathSymbol
            // 
            this.pathSymbol.Location = new System.Drawing.Point(130, 111);
            this.pathSymbol.Name = "pathSymbol";
            this.pathSymbol.PathText = "";
            this.pathSymbol.Size = new System.Drawing.Size(375, 24);
            this.pathSymbol.TabIndex = 7;
            this.pathSymbol.Tag = "FOLDER";
            // 
            // lblZuwaku
            // 
            this.lblZuwaku.AutoSize = true;
            this.lblZuwaku.Location = new System.Drawing.Point(12, 148);
            this.lblZuwaku.Name = "lblZuwaku";
            this.lblZuwaku.Size = new System.Drawing.Size(100, 12);
            this.lblZuwaku.TabIndex = 8;
            this.lblZuwaku.Text = "図枠フォルダ";
            // 
            // pathZuwaku
            // 
            this.pathZuwaku.Location = new System.Drawing.Point(130, 143);
            this.pathZuwaku.Name = "pathZuwaku";
            this.pathZuwaku.PathText = "";
            this.pathZuwaku.Size = new System.Drawing.Size(375, 24);
            this.pathZuwaku.TabIndex = 9;
            this.pathZuwaku.Tag = "FOLDER";
            // 
            // lblSetten
            // 
            this.lblSetten.AutoSize = true;
            this.lblSetten.Location = new System.Drawing.Point(12, 180);
            this.lblSetten.Name = "lblSetten";
            this.lblSetten.Size = new System.Drawing.Size(100, 12);
            this.lblSetten.TabIndex = 10;
            this.lblSetten.Text = "接点表フォルダ";
            // 
            // pathSetten
            // 
            this.pathSetten.Location = new System.Drawing.Point(130, 175);
            this.pathSetten.Name = "pathSetten";
            this.pathSetten.PathText = "";
            this.pathSetten.Size = new System.Drawing.Size(375, 24);
            this.pathSetten.TabIndex = 11;
            this.pathSetten.Tag = "FOLDER";
            // 
            // lblPattern
            // 
            this.lblPattern.AutoSize = true;
            this.lblPattern.Location = new System.Drawing.Point(12, 212);
            this.lblPattern.Name = "lblPattern";
            this.lblPattern.Size = new System.Drawing.Size(100, 12);
            this.lblPattern.TabIndex = 12;
            this.lblPattern.Text = "パターンフォルダ";
            // 
            // pathPattern
            // 
            this.pathPattern.Location = new System.Drawing.Point(130, 207);
            this.pathPattern.Name = "pathPattern";
            this.pathPattern.PathText = "";
            this.pathPattern.Size = new System.Drawing.Size(375, 24);
            this.pathPattern.TabIndex = 13;
            this.pathPattern.Tag = "FOLDER";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(349, 247);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 28);
            this.btnOK.TabIndex = 14;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(430, 247);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormConfigSystem
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(520, 287);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.pathMaster);
            this.Controls.Add(this.lblMaster);
            this.Controls.Add(this.pathCatalog);
            this.Controls.Add(this.lblCatalog);
            this.Controls.Add(this.pathSpec);
            this.Controls.Add(this.lblSpec);
            this.Controls.Add(this.pathSymbol);
            this.Controls.Add(this.lblSymbol);
            this.Controls.Add(this.pathZuwaku);
            this.Controls.Add(this.lblZuwaku);
            this.Controls.Add(this.pathSetten);
            this.Controls.Add(this.lblSetten);
            this.Controls.Add(this.pathPattern);
            this.Controls.Add(this.lblPattern);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConfigSystem";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "環境設定 システム";
            this.Load += new System.EventHandler(this.FormConfigSystem_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblMaster;
        private EVNETO.GUI.Control.UserCtrlFilePath pathMaster;
        private System.Windows.Forms.Label lblCatalog;
        private EVNETO.GUI.Control.UserCtrlFilePath pathCatalog;
        private System.Windows.Forms.Label lblSpec;
        private EVNETO.GUI.Control.UserCtrlFilePath pathSpec;
        private System.Windows.Forms.Label lblSymbol;
        private EVNETO.GUI.Control.UserCtrlFilePath pathSymbol;
        private System.Windows.Forms.Label lblZuwaku;
        private EVNETO.GUI.Control.UserCtrlFilePath pathZuwaku;
        private System.Windows.Forms.Label lblSetten;
        private EVNETO.GUI.Control.UserCtrlFilePath pathSetten;
        private System.Windows.Forms.Label lblPattern;
        private EVNETO.GUI.Control.UserCtrlFilePath pathPattern;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
