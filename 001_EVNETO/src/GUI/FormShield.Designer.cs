namespace EVNETO.GUI
{
    partial class FormShield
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
            this.lblOffset = new System.Windows.Forms.Label();
            this.numOffset = new System.Windows.Forms.NumericUpDown();
            this.lblLineType = new System.Windows.Forms.Label();
            this.cmbLineType = new System.Windows.Forms.ComboBox();
            this.lblLineScale = new System.Windows.Forms.Label();
            this.numLineScale = new System.Windows.Forms.NumericUpDown();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineScale)).BeginInit();
            this.SuspendLayout();
            // 
            // lblOffset
            // 
            this.lblOffset.AutoSize = true;
            this.lblOffset.Location = new System.Drawing.Point(12, 15);
            this.lblOffset.Name = "lblOffset";
            this.lblOffset.Size = new System.Drawing.Size(60, 12);
            this.lblOffset.TabIndex = 0;
            this.lblOffset.Text = "オフセット";
            // 
            // numOffset
            // 
            this.numOffset.DecimalPlaces = 2;
            this.numOffset.Location = new System.Drawing.Point(100, 13);
            this.numOffset.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numOffset.Name = "numOffset";
            this.numOffset.Size = new System.Drawing.Size(90, 19);
            this.numOffset.TabIndex = 1;
            this.numOffset.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblLineType
            // 
            this.lblLineType.AutoSize = true;
            this.lblLineType.Location = new System.Drawing.Point(12, 41);
            this.lblLineType.Name = "lblLineType";
            this.lblLineType.Size = new System.Drawing.Size(24, 12);
            this.lblLineType.TabIndex = 2;
            this.lblLineType.Text = "線種";
            // 
            // cmbLineType
            // 
            this.cmbLineType.FormattingEnabled = true;
            this.cmbLineType.Location = new System.Drawing.Point(100, 38);
            this.cmbLineType.Name = "cmbLineType";
            this.cmbLineType.Size = new System.Drawing.Size(160, 20);
            this.cmbLineType.TabIndex = 3;
            // 
            // lblLineScale
            // 
            this.lblLineScale.AutoSize = true;
            this.lblLineScale.Location = new System.Drawing.Point(12, 67);
            this.lblLineScale.Name = "lblLineScale";
            this.lblLineScale.Size = new System.Drawing.Size(48, 12);
            this.lblLineScale.TabIndex = 4;
            this.lblLineScale.Text = "線種尺度";
            // 
            // numLineScale
            // 
            this.numLineScale.DecimalPlaces = 2;
            this.numLineScale.Location = new System.Drawing.Point(100, 65);
            this.numLineScale.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numLineScale.Name = "numLineScale";
            this.numLineScale.Size = new System.Drawing.Size(90, 19);
            this.numLineScale.TabIndex = 5;
            this.numLineScale.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numLineScale.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(104, 98);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 28);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(185, 98);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormShield
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(272, 138);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.numLineScale);
            this.Controls.Add(this.lblLineScale);
            this.Controls.Add(this.cmbLineType);
            this.Controls.Add(this.lblLineType);
            this.Controls.Add(this.numOffset);
            this.Controls.Add(this.lblOffset);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormShield";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "シールド";
            ((System.ComponentModel.ISupportInitialize)(this.numOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineScale)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblOffset;
        private System.Windows.Forms.NumericUpDown numOffset;
        private System.Windows.Forms.Label lblLineType;
        private System.Windows.Forms.ComboBox cmbLineType;
        private System.Windows.Forms.Label lblLineScale;
        private System.Windows.Forms.NumericUpDown numLineScale;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
