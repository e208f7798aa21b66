namespace EVNETO.Command.Cable
{
    partial class FormSelectBlock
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
            this.gBoxBlock = new System.Windows.Forms.GroupBox();
            this.rdbExternal = new System.Windows.Forms.RadioButton();
            this.txtExternal = new System.Windows.Forms.TextBox();
            this.rdbInternal = new System.Windows.Forms.RadioButton();
            this.txtInternal = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gBoxBlock.SuspendLayout();
            this.SuspendLayout();
            // 
            // gBoxBlock
            // 
            this.gBoxBlock.Controls.Add(this.txtInternal);
            this.gBoxBlock.Controls.Add(this.rdbInternal);
            this.gBoxBlock.Controls.Add(this.txtExternal);
            this.gBoxBlock.Controls.Add(this.rdbExternal);
            this.gBoxBlock.Location = new System.Drawing.Point(12, 12);
            this.gBoxBlock.Name = "gBoxBlock";
            this.gBoxBlock.Size = new System.Drawing.Size(400, 100);
            this.gBoxBlock.TabIndex = 0;
            this.gBoxBlock.TabStop = false;
            this.gBoxBlock.Text = "ケーブルブロック";
            // 
            // rdbExternal
            // 
            this.rdbExternal.AutoSize = true;
            this.rdbExternal.Checked = true;
            this.rdbExternal.Location = new System.Drawing.Point(14, 22);
            this.rdbExternal.Name = "rdbExternal";
            this.rdbExternal.Size = new System.Drawing.Size(44, 16);
            this.rdbExternal.TabIndex = 0;
            this.rdbExternal.TabStop = true;
            this.rdbExternal.Tag = "0";
            this.rdbExternal.Text = "外線";
            this.rdbExternal.UseVisualStyleBackColor = true;
            // 
            // txtExternal
            // 
            this.txtExternal.Location = new System.Drawing.Point(80, 20);
            this.txtExternal.Name = "txtExternal";
            this.txtExternal.ReadOnly = true;
            this.txtExternal.Size = new System.Drawing.Size(306, 19);
            this.txtExternal.TabIndex = 1;
            // 
            // rdbInternal
            // 
            this.rdbInternal.AutoSize = true;
            this.rdbInternal.Location = new System.Drawing.Point(14, 58);
            this.rdbInternal.Name = "rdbInternal";
            this.rdbInternal.Size = new System.Drawing.Size(44, 16);
            this.rdbInternal.TabIndex = 2;
            this.rdbInternal.Tag = "1";
            this.rdbInternal.Text = "内線";
            this.rdbInternal.UseVisualStyleBackColor = true;
            // 
            // txtInternal
            // 
            this.txtInternal.Location = new System.Drawing.Point(80, 56);
            this.txtInternal.Name = "txtInternal";
            this.txtInternal.ReadOnly = true;
            this.txtInternal.Size = new System.Drawing.Size(306, 19);
            this.txtInternal.TabIndex = 3;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(256, 122);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 28);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(337, 122);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormSelectBlock
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(424, 162);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gBoxBlock);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSelectBlock";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ケーブルブロック選択";
            this.Load += new System.EventHandler(this.FormSelectBlock_Load);
            this.gBoxBlock.ResumeLayout(false);
            this.gBoxBlock.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.GroupBox gBoxBlock;
        private System.Windows.Forms.RadioButton rdbExternal;
        private System.Windows.Forms.TextBox txtExternal;
        private System.Windows.Forms.RadioButton rdbInternal;
        private System.Windows.Forms.TextBox txtInternal;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
