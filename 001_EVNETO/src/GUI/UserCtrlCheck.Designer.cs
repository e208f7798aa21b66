namespace EVNETO.GUI
{
    partial class UserCtrlCheck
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
            this.chkAllContrl = new System.Windows.Forms.CheckBox();
            this.gridCheck = new System.Windows.Forms.DataGridView();
            this.ClmCheck = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ClmCategory = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmItem = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmResult = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmButton = new System.Windows.Forms.DataGridViewButtonColumn();
            this.ClmTable = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnRun = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gridCheck)).BeginInit();
            this.SuspendLayout();
            // 
            // chkAllContrl
            // 
            this.chkAllContrl.AutoSize = true;
            this.chkAllContrl.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAllContrl.Checked = true;
            this.chkAllContrl.Location = new System.Drawing.Point(8, 8);
            this.chkAllContrl.Name = "chkAllContrl";
            this.chkAllContrl.Size = new System.Drawing.Size(60, 16);
            this.chkAllContrl.TabIndex = 0;
            this.chkAllContrl.Text = "チェック";
            this.chkAllContrl.UseVisualStyleBackColor = true;
            this.chkAllContrl.CheckedChanged += new System.EventHandler(this.chkAllContrl_CheckedChanged);
            // 
            // gridCheck
            // 
            this.gridCheck.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClmCheck,
            this.ClmCategory,
            this.ClmItem,
            this.ClmResult,
            this.ClmButton,
            this.ClmTable});
            this.gridCheck.AllowUserToAddRows = false;
            this.gridCheck.AllowUserToDeleteRows = false;
            this.gridCheck.AllowUserToResizeRows = false;
            this.gridCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridCheck.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridCheck.Location = new System.Drawing.Point(3, 30);
            this.gridCheck.Name = "gridCheck";
            this.gridCheck.RowHeadersVisible = false;
            this.gridCheck.RowTemplate.Height = 21;
            this.gridCheck.Size = new System.Drawing.Size(414, 420);
            this.gridCheck.TabIndex = 1;
            this.gridCheck.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridCheck_CellContentClick);
            // 
            // ClmCheck
            // 
            this.ClmCheck.HeaderText = "";
            this.ClmCheck.Name = "ClmCheck";
            this.ClmCheck.Width = 40;
            // 
            // ClmCategory
            // 
            this.ClmCategory.HeaderText = "分類";
            this.ClmCategory.Name = "ClmCategory";
            this.ClmCategory.ReadOnly = true;
            this.ClmCategory.Width = 80;
            // 
            // ClmItem
            // 
            this.ClmItem.HeaderText = "チェック項目";
            this.ClmItem.Name = "ClmItem";
            this.ClmItem.ReadOnly = true;
            this.ClmItem.Width = 110;
            // 
            // ClmResult
            // 
            this.ClmResult.HeaderText = "結果";
            this.ClmResult.Name = "ClmResult";
            this.ClmResult.ReadOnly = true;
            this.ClmResult.Width = 90;
            // 
            // ClmButton
            // 
            this.ClmButton.HeaderText = "結果表示";
            this.ClmButton.Name = "ClmButton";
            this.ClmButton.Width = 60;
            // 
            // ClmTable
            // 
            this.ClmTable.HeaderText = "テーブル名";
            this.ClmTable.Name = "ClmTable";
            this.ClmTable.ReadOnly = true;
            this.ClmTable.Visible = false;
            this.ClmTable.Width = 100;
            // 
            // btnRun
            // 
            this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRun.Location = new System.Drawing.Point(261, 458);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(75, 28);
            this.btnRun.TabIndex = 2;
            this.btnRun.Text = "実行";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnClear
            // 
            this.btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClear.Location = new System.Drawing.Point(342, 458);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(75, 28);
            this.btnClear.TabIndex = 3;
            this.btnClear.Text = "クリア";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // UserCtrlCheck
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.gridCheck);
            this.Controls.Add(this.chkAllContrl);
            this.Name = "UserCtrlCheck";
            this.Size = new System.Drawing.Size(420, 492);
            ((System.ComponentModel.ISupportInitialize)(this.gridCheck)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.CheckBox chkAllContrl;
        private System.Windows.Forms.DataGridView gridCheck;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ClmCheck;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmCategory;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmResult;
        private System.Windows.Forms.DataGridViewButtonColumn ClmButton;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmTable;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.Button btnClear;
    }
}
