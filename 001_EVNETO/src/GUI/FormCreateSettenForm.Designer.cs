namespace EVNETO.GUI
{
    partial class FormCreateSettenForm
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
            this.gridAtt = new System.Windows.Forms.DataGridView();
            this.ClmInsert = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ClmVisible = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ClmTag = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmPrompt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmTextString = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmLayer = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmStyle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gridAtt)).BeginInit();
            this.SuspendLayout();
            // 
            // gridAtt
            // 
            this.gridAtt.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClmInsert,
            this.ClmVisible,
            this.ClmTag,
            this.ClmPrompt,
            this.ClmTextString,
            this.ClmLayer,
            this.ClmStyle});
            this.gridAtt.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridAtt.Location = new System.Drawing.Point(12, 12);
            this.gridAtt.Name = "gridAtt";
            this.gridAtt.RowTemplate.Height = 21;
            this.gridAtt.Size = new System.Drawing.Size(600, 340);
            this.gridAtt.TabIndex = 0;
            this.gridAtt.DefaultValuesNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.gridAtt_DefaultValuesNeeded);
            // 
            // ClmInsert
            // 
            this.ClmInsert.HeaderText = "配置";
            this.ClmInsert.Name = "ClmInsert";
            this.ClmInsert.Width = 40;
            // 
            // ClmVisible
            // 
            this.ClmVisible.HeaderText = "表示";
            this.ClmVisible.Name = "ClmVisible";
            this.ClmVisible.Width = 40;
            // 
            // ClmTag
            // 
            this.ClmTag.HeaderText = "タグ";
            this.ClmTag.Name = "ClmTag";
            this.ClmTag.Width = 120;
            // 
            // ClmPrompt
            // 
            this.ClmPrompt.HeaderText = "プロンプト";
            this.ClmPrompt.Name = "ClmPrompt";
            this.ClmPrompt.Width = 120;
            // 
            // ClmTextString
            // 
            this.ClmTextString.HeaderText = "既定値";
            this.ClmTextString.Name = "ClmTextString";
            this.ClmTextString.Width = 100;
            // 
            // ClmLayer
            // 
            this.ClmLayer.HeaderText = "画層";
            this.ClmLayer.Name = "ClmLayer";
            this.ClmLayer.Width = 70;
            // 
            // ClmStyle
            // 
            this.ClmStyle.HeaderText = "文字スタイル";
            this.ClmStyle.Name = "ClmStyle";
            this.ClmStyle.Width = 90;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(456, 362);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 28);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(537, 362);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormCreateSettenForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(624, 402);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gridAtt);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormCreateSettenForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "接点表属性";
            this.Load += new System.EventHandler(this.FormCreateSettenForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridAtt)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.DataGridView gridAtt;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ClmInsert;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ClmVisible;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmTag;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmPrompt;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmTextString;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmLayer;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmStyle;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
