namespace EVNETO.GUI
{
    partial class UserCtrlExchange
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
            this.dgvFrom = new System.Windows.Forms.DataGridView();
            this.ClmFromTag = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmFromPrompt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.dgvTo = new System.Windows.Forms.DataGridView();
            this.ClmToTag = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmToPrompt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgvFrom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTo)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvFrom
            // 
            this.dgvFrom.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClmFromTag,
            this.ClmFromPrompt});
            this.dgvFrom.AllowUserToAddRows = false;
            this.dgvFrom.AllowUserToDeleteRows = false;
            this.dgvFrom.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvFrom.Location = new System.Drawing.Point(3, 3);
            this.dgvFrom.Name = "dgvFrom";
            this.dgvFrom.ReadOnly = true;
            this.dgvFrom.RowTemplate.Height = 21;
            this.dgvFrom.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvFrom.Size = new System.Drawing.Size(320, 400);
            this.dgvFrom.TabIndex = 0;
            // 
            // ClmFromTag
            // 
            this.ClmFromTag.HeaderText = "タグ";
            this.ClmFromTag.Name = "ClmFromTag";
            this.ClmFromTag.ReadOnly = true;
            this.ClmFromTag.Width = 140;
            // 
            // ClmFromPrompt
            // 
            this.ClmFromPrompt.HeaderText = "プロンプト";
            this.ClmFromPrompt.Name = "ClmFromPrompt";
            this.ClmFromPrompt.ReadOnly = true;
            this.ClmFromPrompt.Width = 140;
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(334, 120);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(68, 28);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "→";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(334, 156);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(68, 28);
            this.btnRemove.TabIndex = 2;
            this.btnRemove.Text = "←";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnUp
            // 
            this.btnUp.Location = new System.Drawing.Point(334, 212);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(68, 28);
            this.btnUp.TabIndex = 3;
            this.btnUp.Text = "↑";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnDown
            // 
            this.btnDown.Location = new System.Drawing.Point(334, 248);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(68, 28);
            this.btnDown.TabIndex = 4;
            this.btnDown.Text = "↓";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // dgvTo
            // 
            this.dgvTo.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClmToTag,
            this.ClmToPrompt});
            this.dgvTo.AllowUserToDeleteRows = false;
            this.dgvTo.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvTo.Location = new System.Drawing.Point(414, 3);
            this.dgvTo.Name = "dgvTo";
            this.dgvTo.RowTemplate.Height = 21;
            this.dgvTo.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvTo.Size = new System.Drawing.Size(320, 400);
            this.dgvTo.TabIndex = 5;
            this.dgvTo.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvTo_CellEndEdit);
            // 
            // ClmToTag
            // 
            this.ClmToTag.HeaderText = "タグ";
            this.ClmToTag.Name = "ClmToTag";
            this.ClmToTag.Width = 140;
            // 
            // ClmToPrompt
            // 
            this.ClmToPrompt.HeaderText = "プロンプト";
            this.ClmToPrompt.Name = "ClmToPrompt";
            this.ClmToPrompt.Width = 140;
            // 
            // UserCtrlExchange
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.dgvTo);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.dgvFrom);
            this.Name = "UserCtrlExchange";
            this.Size = new System.Drawing.Size(737, 412);
            ((System.ComponentModel.ISupportInitialize)(this.dgvFrom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvTo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.DataGridView dgvFrom;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmFromTag;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmFromPrompt;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.DataGridView dgvTo;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmToTag;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmToPrompt;
    }
}
