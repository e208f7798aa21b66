namespace EVNETO.GUI
{
    partial class UserCtrlAttribute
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.groupBoxAtt = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbBaseName = new System.Windows.Forms.ComboBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cmbAttName = new System.Windows.Forms.ComboBox();
            this.gridAtt = new System.Windows.Forms.DataGridView();
            this.ClmID = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmPrompt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmValue = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.groupBoxAtt.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridAtt)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBoxAtt
            // 
            this.groupBoxAtt.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBoxAtt.Controls.Add(this.label1);
            this.groupBoxAtt.Controls.Add(this.cmbBaseName);
            this.groupBoxAtt.Controls.Add(this.label8);
            this.groupBoxAtt.Controls.Add(this.cmbAttName);
            this.groupBoxAtt.Controls.Add(this.gridAtt);
            this.groupBoxAtt.Location = new System.Drawing.Point(3, 3);
            this.groupBoxAtt.Name = "groupBoxAtt";
            this.groupBoxAtt.Size = new System.Drawing.Size(394, 389);
            this.groupBoxAtt.TabIndex = 0;
            this.groupBoxAtt.TabStop = false;
            this.groupBoxAtt.Text = "属性";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "基本属性";
            // 
            // cmbBaseName
            // 
            this.cmbBaseName.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbBaseName.DisplayMember = "InfoName";
            this.cmbBaseName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBaseName.FormattingEnabled = true;
            this.cmbBaseName.Location = new System.Drawing.Point(90, 18);
            this.cmbBaseName.Name = "cmbBaseName";
            this.cmbBaseName.Size = new System.Drawing.Size(285, 20);
            this.cmbBaseName.TabIndex = 1;
            this.cmbBaseName.ValueMember = "BaseID";
            this.cmbBaseName.SelectedIndexChanged += new System.EventHandler(this.cmbBaseName_SelectedIndexChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(15, 46);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(53, 12);
            this.label8.TabIndex = 2;
            this.label8.Text = "属性情報";
            // 
            // cmbAttName
            // 
            this.cmbAttName.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbAttName.DisplayMember = "InfoName";
            this.cmbAttName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAttName.FormattingEnabled = true;
            this.cmbAttName.Location = new System.Drawing.Point(90, 43);
            this.cmbAttName.Name = "cmbAttName";
            this.cmbAttName.Size = new System.Drawing.Size(285, 20);
            this.cmbAttName.TabIndex = 3;
            this.cmbAttName.ValueMember = "InfoID";
            this.cmbAttName.SelectedIndexChanged += new System.EventHandler(this.cmbAttKind_SelectedIndexChanged);
            // 
            // gridAtt
            // 
            this.gridAtt.AllowUserToAddRows = false;
            this.gridAtt.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridAtt.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gridAtt.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridAtt.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClmID,
            this.ClmPrompt,
            this.ClmValue});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.gridAtt.DefaultCellStyle = dataGridViewCellStyle2;
            this.gridAtt.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.gridAtt.Location = new System.Drawing.Point(90, 69);
            this.gridAtt.Name = "gridAtt";
            this.gridAtt.RowHeadersVisible = false;
            this.gridAtt.RowTemplate.Height = 21;
            this.gridAtt.Size = new System.Drawing.Size(285, 314);
            this.gridAtt.TabIndex = 4;
            // 
            // ClmID
            // 
            this.ClmID.HeaderText = "Info";
            this.ClmID.Name = "ClmID";
            this.ClmID.ReadOnly = true;
            this.ClmID.Visible = false;
            // 
            // ClmPrompt
            // 
            this.ClmPrompt.HeaderText = "属性";
            this.ClmPrompt.Name = "ClmPrompt";
            this.ClmPrompt.ReadOnly = true;
            // 
            // ClmValue
            // 
            this.ClmValue.HeaderText = "属性値";
            this.ClmValue.Name = "ClmValue";
            this.ClmValue.Width = 150;
            // 
            // UserCtrlAttribute
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.groupBoxAtt);
            this.Name = "UserCtrlAttribute";
            this.Size = new System.Drawing.Size(399, 393);
            this.groupBoxAtt.ResumeLayout(false);
            this.groupBoxAtt.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridAtt)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.GroupBox groupBoxAtt;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.DataGridView gridAtt;
        public System.Windows.Forms.ComboBox cmbAttName;
        private System.Windows.Forms.Label label1;
        public System.Windows.Forms.ComboBox cmbBaseName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmID;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmPrompt;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmValue;
    }
}
