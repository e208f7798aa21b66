namespace EVNETO.GUI
{
    partial class FormCheck
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        private void InitializeComponent()
        {
            this.gridCheck = new System.Windows.Forms.DataGridView();
            this.ClmCheck = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ClmCategory = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmItem = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmResult = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmButton = new System.Windows.Forms.DataGridViewButtonColumn();
            this.ClmTable = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnEnd = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.chkAllContrl = new System.Windows.Forms.CheckBox();
            this.btnClear = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gridCheck)).BeginInit();
            this.SuspendLayout();
            // 
            // gridCheck
            // 
            this.gridCheck.AllowUserToAddRows = false;
            this.gridCheck.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridCheck.ColumnHeadersHeight = 30;
            this.gridCheck.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.gridCheck.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClmCheck,
            this.ClmCategory,
            this.ClmItem,
            this.ClmResult,
            this.ClmButton,
            this.ClmTable});
            this.gridCheck.Location = new System.Drawing.Point(0, 0);
            this.gridCheck.Name = "gridCheck";
            this.gridCheck.RowHeadersVisible = false;
            this.gridCheck.RowTemplate.Height = 21;
            this.gridCheck.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridCheck.Size = new System.Drawing.Size(508, 251);
            this.gridCheck.TabIndex = 0;
            this.gridCheck.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridCheck_CellContentClick);
            // 
            // ClmCheck
            // 
            this.ClmCheck.HeaderText = "";
            this.ClmCheck.Name = "ClmCheck";
            this.ClmCheck.Width = 60;
            // 
            // ClmCategory
            // 
            this.ClmCategory.HeaderText = "分類";
            this.ClmCategory.Name = "ClmCategory";
            this.ClmCategory.ReadOnly = true;
            this.ClmCategory.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ClmCategory.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // ClmItem
            // 
            this.ClmItem.HeaderText = "チェック項目";
            this.ClmItem.Name = "ClmItem";
            this.ClmItem.ReadOnly = true;
            this.ClmItem.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ClmItem.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            this.ClmItem.Width = 150;
            // 
            // ClmResult
            // 
            this.ClmResult.HeaderText = "結果";
            this.ClmResult.Name = "ClmResult";
            this.ClmResult.ReadOnly = true;
            this.ClmResult.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ClmResult.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Programmatic;
            // 
            // ClmButton
            // 
            this.ClmButton.HeaderText = "結果表示";
            this.ClmButton.Name = "ClmButton";
            this.ClmButton.Width = 70;
            // 
            // ClmTable
            // 
            this.ClmTable.DataPropertyName = "TableName";
            this.ClmTable.HeaderText = "テーブル名";
            this.ClmTable.Name = "ClmTable";
            this.ClmTable.ReadOnly = true;
            this.ClmTable.Visible = false;
            // 
            // btnEnd
            // 
            this.btnEnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnEnd.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnEnd.Location = new System.Drawing.Point(257, 256);
            this.btnEnd.Name = "btnEnd";
            this.btnEnd.Size = new System.Drawing.Size(80, 30);
            this.btnEnd.TabIndex = 3;
            this.btnEnd.Text = "終了";
            this.btnEnd.UseVisualStyleBackColor = true;
            // 
            // btnRun
            // 
            this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnRun.Location = new System.Drawing.Point(171, 256);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(80, 30);
            this.btnRun.TabIndex = 2;
            this.btnRun.Text = "実行";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // chkAllContrl
            // 
            this.chkAllContrl.AutoSize = true;
            this.chkAllContrl.Checked = true;
            this.chkAllContrl.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkAllContrl.Location = new System.Drawing.Point(4, 8);
            this.chkAllContrl.Name = "chkAllContrl";
            this.chkAllContrl.Size = new System.Drawing.Size(55, 16);
            this.chkAllContrl.TabIndex = 0;
            this.chkAllContrl.Text = "チェック";
            this.chkAllContrl.UseVisualStyleBackColor = true;
            this.chkAllContrl.CheckedChanged += new System.EventHandler(this.chkAllContrl_CheckedChanged);
            // 
            // btnClear
            // 
            this.btnClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnClear.Location = new System.Drawing.Point(12, 256);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(80, 30);
            this.btnClear.TabIndex = 1;
            this.btnClear.Text = "クリア";
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // FormCheck
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnEnd;
            this.ClientSize = new System.Drawing.Size(508, 289);
            this.Controls.Add(this.chkAllContrl);
            this.Controls.Add(this.btnEnd);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.gridCheck);
            this.Name = "FormCheck";
            this.Text = "整合性チェック";
            ((System.ComponentModel.ISupportInitialize)(this.gridCheck)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.Button btnEnd;
        private System.Windows.Forms.DataGridView gridCheck;
        private System.Windows.Forms.CheckBox chkAllContrl;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ClmCheck;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmCategory;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmItem;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmResult;
        private System.Windows.Forms.DataGridViewButtonColumn ClmButton;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmTable;
        private System.Windows.Forms.Button btnClear;
    }
}
