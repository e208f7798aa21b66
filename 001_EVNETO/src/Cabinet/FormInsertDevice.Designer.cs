namespace EVNETO.Cabinet
{
    partial class FormInsertDevice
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
            this.labelBoard = new System.Windows.Forms.Label();
            this.comboBoard = new System.Windows.Forms.ComboBox();
            this.gridCircuit = new System.Windows.Forms.DataGridView();
            this.clmTag = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmLocation = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmMaker = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmCatalogNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmPageNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmPlaced = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gridCircuit)).BeginInit();
            this.SuspendLayout();
            // 
            // labelBoard
            // 
            this.labelBoard.AutoSize = true;
            this.labelBoard.Location = new System.Drawing.Point(12, 15);
            this.labelBoard.Name = "labelBoard";
            this.labelBoard.Size = new System.Drawing.Size(36, 12);
            this.labelBoard.TabIndex = 0;
            this.labelBoard.Text = "挿入先";
            // 
            // comboBoard
            // 
            this.comboBoard.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoard.Location = new System.Drawing.Point(80, 12);
            this.comboBoard.Name = "comboBoard";
            this.comboBoard.Size = new System.Drawing.Size(300, 20);
            this.comboBoard.TabIndex = 1;
            // 
            // gridCircuit
            // 
            this.gridCircuit.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clmTag,
            this.clmLocation,
            this.clmMaker,
            this.clmCatalogNo,
            this.clmPageNo,
            this.clmPlaced});
            this.gridCircuit.AllowUserToAddRows = false;
            this.gridCircuit.AllowUserToDeleteRows = false;
            this.gridCircuit.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridCircuit.Location = new System.Drawing.Point(12, 40);
            this.gridCircuit.MultiSelect = false;
            this.gridCircuit.Name = "gridCircuit";
            this.gridCircuit.ReadOnly = true;
            this.gridCircuit.RowHeadersVisible = false;
            this.gridCircuit.RowTemplate.Height = 21;
            this.gridCircuit.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridCircuit.Size = new System.Drawing.Size(520, 300);
            this.gridCircuit.TabIndex = 2;
            // 
            // clmTag
            // 
            this.clmTag.HeaderText = "記号名";
            this.clmTag.Name = "clmTag";
            this.clmTag.ReadOnly = true;
            this.clmTag.Width = 90;
            // 
            // clmLocation
            // 
            this.clmLocation.HeaderText = "器具番号";
            this.clmLocation.Name = "clmLocation";
            this.clmLocation.ReadOnly = true;
            this.clmLocation.Width = 90;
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
            this.clmCatalogNo.HeaderText = "品番";
            this.clmCatalogNo.Name = "clmCatalogNo";
            this.clmCatalogNo.ReadOnly = true;
            this.clmCatalogNo.Width = 120;
            // 
            // clmPageNo
            // 
            this.clmPageNo.HeaderText = "ページ";
            this.clmPageNo.Name = "clmPageNo";
            this.clmPageNo.ReadOnly = true;
            this.clmPageNo.Width = 50;
            // 
            // clmPlaced
            // 
            this.clmPlaced.HeaderText = "配置";
            this.clmPlaced.Name = "clmPlaced";
            this.clmPlaced.ReadOnly = true;
            this.clmPlaced.Width = 40;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(376, 350);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 28);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(457, 350);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormInsertDevice
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(544, 390);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gridCircuit);
            this.Controls.Add(this.comboBoard);
            this.Controls.Add(this.labelBoard);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormInsertDevice";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "機器シンボル挿入";
            ((System.ComponentModel.ISupportInitialize)(this.gridCircuit)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label labelBoard;
        private System.Windows.Forms.ComboBox comboBoard;
        private System.Windows.Forms.DataGridView gridCircuit;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmTag;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmLocation;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmMaker;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmCatalogNo;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmPageNo;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmPlaced;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
