namespace EVNETO.GUI
{
    partial class FormTerminalBlock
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
            this.gridTerminal = new System.Windows.Forms.DataGridView();
            this.clmTag = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmLocation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmMaker = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmCatalogNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmNextNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lblTag = new System.Windows.Forms.Label();
            this.txtTag = new System.Windows.Forms.TextBox();
            this.lblLocation = new System.Windows.Forms.Label();
            this.txtLocation = new System.Windows.Forms.TextBox();
            this.lblMaker = new System.Windows.Forms.Label();
            this.txtMaker = new System.Windows.Forms.TextBox();
            this.lblCatalogNo = new System.Windows.Forms.Label();
            this.txtCatalogNo = new System.Windows.Forms.TextBox();
            this.lblNextNumber = new System.Windows.Forms.Label();
            this.numNextNumber = new System.Windows.Forms.NumericUpDown();
            this.chkShow1stTag = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gridTerminal)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numNextNumber)).BeginInit();
            this.SuspendLayout();
            // 
            // gridTerminal
            // 
            this.gridTerminal.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clmTag,
            this.clmLocation,
            this.clmMaker,
            this.clmCatalogNo,
            this.clmNextNumber});
            this.gridTerminal.AllowUserToAddRows = false;
            this.gridTerminal.AllowUserToDeleteRows = false;
            this.gridTerminal.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridTerminal.Location = new System.Drawing.Point(12, 12);
            this.gridTerminal.MultiSelect = false;
            this.gridTerminal.Name = "gridTerminal";
            this.gridTerminal.ReadOnly = true;
            this.gridTerminal.RowHeadersVisible = false;
            this.gridTerminal.RowTemplate.Height = 21;
            this.gridTerminal.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridTerminal.Size = new System.Drawing.Size(520, 200);
            this.gridTerminal.TabIndex = 0;
            this.gridTerminal.SelectionChanged += new System.EventHandler(this.gridTerminal_SelectionChanged);
            // 
            // clmTag
            // 
            this.clmTag.HeaderText = "記号名";
            this.clmTag.Name = "clmTag";
            this.clmTag.ReadOnly = true;
            this.clmTag.Width = 100;
            // 
            // clmLocation
            // 
            this.clmLocation.HeaderText = "設置場所";
            this.clmLocation.Name = "clmLocation";
            this.clmLocation.ReadOnly = true;
            this.clmLocation.Width = 100;
            // 
            // clmMaker
            // 
            this.clmMaker.HeaderText = "メーカー";
            this.clmMaker.Name = "clmMaker";
            this.clmMaker.ReadOnly = true;
            this.clmMaker.Width = 100;
            // 
            // clmCatalogNo
            // 
            this.clmCatalogNo.HeaderText = "型番";
            this.clmCatalogNo.Name = "clmCatalogNo";
            this.clmCatalogNo.ReadOnly = true;
            this.clmCatalogNo.Width = 120;
            // 
            // clmNextNumber
            // 
            this.clmNextNumber.HeaderText = "次の番号";
            this.clmNextNumber.Name = "clmNextNumber";
            this.clmNextNumber.ReadOnly = true;
            this.clmNextNumber.Width = 70;
            // 
            // lblTag
            // 
            this.lblTag.AutoSize = true;
            this.lblTag.Location = new System.Drawing.Point(12, 225);
            this.lblTag.Name = "lblTag";
            this.lblTag.Size = new System.Drawing.Size(36, 12);
            this.lblTag.TabIndex = 1;
            this.lblTag.Text = "記号名";
            // 
            // txtTag
            // 
            this.txtTag.Location = new System.Drawing.Point(100, 222);
            this.txtTag.Name = "txtTag";
            this.txtTag.Size = new System.Drawing.Size(200, 19);
            this.txtTag.TabIndex = 2;
            // 
            // lblLocation
            // 
            this.lblLocation.AutoSize = true;
            this.lblLocation.Location = new System.Drawing.Point(12, 251);
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.Size = new System.Drawing.Size(48, 12);
            this.lblLocation.TabIndex = 3;
            this.lblLocation.Text = "設置場所";
            // 
            // txtLocation
            // 
            this.txtLocation.Location = new System.Drawing.Point(100, 248);
            this.txtLocation.Name = "txtLocation";
            this.txtLocation.Size = new System.Drawing.Size(200, 19);
            this.txtLocation.TabIndex = 4;
            // 
            // lblMaker
            // 
            this.lblMaker.AutoSize = true;
            this.lblMaker.Location = new System.Drawing.Point(12, 277);
            this.lblMaker.Name = "lblMaker";
            this.lblMaker.Size = new System.Drawing.Size(48, 12);
            this.lblMaker.TabIndex = 5;
            this.lblMaker.Text = "メーカー";
            // 
            // txtMaker
            // 
            this.txtMaker.Location = new System.Drawing.Point(100, 274);
            this.txtMaker.Name = "txtMaker";
            this.txtMaker.Size = new System.Drawing.Size(200, 19);
            this.txtMaker.TabIndex = 6;
            // 
            // lblCatalogNo
            // 
            this.lblCatalogNo.AutoSize = true;
            this.lblCatalogNo.Location = new System.Drawing.Point(12, 303);
            this.lblCatalogNo.Name = "lblCatalogNo";
            this.lblCatalogNo.Size = new System.Drawing.Size(24, 12);
            this.lblCatalogNo.TabIndex = 7;
            this.lblCatalogNo.Text = "型番";
            // 
            // txtCatalogNo
            // 
            this.txtCatalogNo.Location = new System.Drawing.Point(100, 300);
            this.txtCatalogNo.Name = "txtCatalogNo";
            this.txtCatalogNo.Size = new System.Drawing.Size(200, 19);
            this.txtCatalogNo.TabIndex = 8;
            // 
            // lblNextNumber
            // 
            this.lblNextNumber.AutoSize = true;
            this.lblNextNumber.Location = new System.Drawing.Point(12, 329);
            this.lblNextNumber.Name = "lblNextNumber";
            this.lblNextNumber.Size = new System.Drawing.Size(48, 12);
            this.lblNextNumber.TabIndex = 9;
            this.lblNextNumber.Text = "開始番号";
            // 
            // numNextNumber
            // 
            this.numNextNumber.Location = new System.Drawing.Point(100, 326);
            this.numNextNumber.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
            this.numNextNumber.Name = "numNextNumber";
            this.numNextNumber.Size = new System.Drawing.Size(80, 19);
            this.numNextNumber.TabIndex = 10;
            this.numNextNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numNextNumber.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // chkShow1stTag
            // 
            this.chkShow1stTag.AutoSize = true;
            this.chkShow1stTag.Location = new System.Drawing.Point(12, 356);
            this.chkShow1stTag.Name = "chkShow1stTag";
            this.chkShow1stTag.Size = new System.Drawing.Size(200, 16);
            this.chkShow1stTag.TabIndex = 11;
            this.chkShow1stTag.Text = "最初の端子のみ記号名を表示する";
            this.chkShow1stTag.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(376, 380);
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
            this.btnCancel.Location = new System.Drawing.Point(457, 380);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 91;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormTerminalBlock
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(544, 420);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.chkShow1stTag);
            this.Controls.Add(this.numNextNumber);
            this.Controls.Add(this.lblNextNumber);
            this.Controls.Add(this.txtCatalogNo);
            this.Controls.Add(this.lblCatalogNo);
            this.Controls.Add(this.txtMaker);
            this.Controls.Add(this.lblMaker);
            this.Controls.Add(this.txtLocation);
            this.Controls.Add(this.lblLocation);
            this.Controls.Add(this.txtTag);
            this.Controls.Add(this.lblTag);
            this.Controls.Add(this.gridTerminal);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormTerminalBlock";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "端子台";
            this.Load += new System.EventHandler(this.FormTerminalBlock_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridTerminal)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numNextNumber)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.DataGridView gridTerminal;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmTag;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmLocation;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmMaker;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmCatalogNo;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmNextNumber;
        private System.Windows.Forms.Label lblTag;
        private System.Windows.Forms.TextBox txtTag;
        private System.Windows.Forms.Label lblLocation;
        private System.Windows.Forms.TextBox txtLocation;
        private System.Windows.Forms.Label lblMaker;
        private System.Windows.Forms.TextBox txtMaker;
        private System.Windows.Forms.Label lblCatalogNo;
        private System.Windows.Forms.TextBox txtCatalogNo;
        private System.Windows.Forms.Label lblNextNumber;
        private System.Windows.Forms.NumericUpDown numNextNumber;
        private System.Windows.Forms.CheckBox chkShow1stTag;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
