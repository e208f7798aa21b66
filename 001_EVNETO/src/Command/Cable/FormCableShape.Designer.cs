namespace EVNETO.Command.Cable
{
    partial class FormCableShape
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
            this.lblCable = new System.Windows.Forms.Label();
            this.lstCable = new System.Windows.Forms.ListBox();
            this.picShape = new System.Windows.Forms.PictureBox();
            this.lblDimStr = new System.Windows.Forms.Label();
            this.cmbDimStr = new System.Windows.Forms.ComboBox();
            this.lblXPitch = new System.Windows.Forms.Label();
            this.numXPitch = new System.Windows.Forms.NumericUpDown();
            this.lblYPitch = new System.Windows.Forms.Label();
            this.numYPitch = new System.Windows.Forms.NumericUpDown();
            this.lblLineWidth = new System.Windows.Forms.Label();
            this.numLineWidth = new System.Windows.Forms.NumericUpDown();
            this.lblTextSize = new System.Windows.Forms.Label();
            this.numTextSize = new System.Windows.Forms.NumericUpDown();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picShape)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numXPitch)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numYPitch)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTextSize)).BeginInit();
            this.SuspendLayout();
            // 
            // lblCable
            // 
            this.lblCable.AutoSize = true;
            this.lblCable.Location = new System.Drawing.Point(12, 12);
            this.lblCable.Name = "lblCable";
            this.lblCable.Size = new System.Drawing.Size(48, 12);
            this.lblCable.TabIndex = 0;
            this.lblCable.Text = "ケーブル";
            // 
            // lstCable
            // 
            this.lstCable.FormattingEnabled = true;
            this.lstCable.ItemHeight = 12;
            this.lstCable.Location = new System.Drawing.Point(12, 30);
            this.lstCable.Name = "lstCable";
            this.lstCable.Size = new System.Drawing.Size(200, 250);
            this.lstCable.TabIndex = 1;
            // 
            // picShape
            // 
            this.picShape.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picShape.Location = new System.Drawing.Point(224, 30);
            this.picShape.Name = "picShape";
            this.picShape.Size = new System.Drawing.Size(240, 120);
            this.picShape.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picShape.TabIndex = 2;
            this.picShape.TabStop = false;
            // 
            // lblDimStr
            // 
            this.lblDimStr.AutoSize = true;
            this.lblDimStr.Location = new System.Drawing.Point(224, 165);
            this.lblDimStr.Name = "lblDimStr";
            this.lblDimStr.Size = new System.Drawing.Size(48, 12);
            this.lblDimStr.TabIndex = 3;
            this.lblDimStr.Text = "寸法文字";
            // 
            // cmbDimStr
            // 
            this.cmbDimStr.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDimStr.Location = new System.Drawing.Point(330, 162);
            this.cmbDimStr.Name = "cmbDimStr";
            this.cmbDimStr.Size = new System.Drawing.Size(134, 20);
            this.cmbDimStr.TabIndex = 4;
            // 
            // lblXPitch
            // 
            this.lblXPitch.AutoSize = true;
            this.lblXPitch.Location = new System.Drawing.Point(224, 191);
            this.lblXPitch.Name = "lblXPitch";
            this.lblXPitch.Size = new System.Drawing.Size(48, 12);
            this.lblXPitch.TabIndex = 5;
            this.lblXPitch.Text = "横ピッチ";
            // 
            // numXPitch
            // 
            this.numXPitch.DecimalPlaces = 1;
            this.numXPitch.Location = new System.Drawing.Point(330, 189);
            this.numXPitch.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numXPitch.Name = "numXPitch";
            this.numXPitch.Size = new System.Drawing.Size(80, 19);
            this.numXPitch.TabIndex = 6;
            this.numXPitch.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numXPitch.Value = new decimal(new int[] {
            80,
            0,
            0,
            0});
            // 
            // lblYPitch
            // 
            this.lblYPitch.AutoSize = true;
            this.lblYPitch.Location = new System.Drawing.Point(224, 217);
            this.lblYPitch.Name = "lblYPitch";
            this.lblYPitch.Size = new System.Drawing.Size(48, 12);
            this.lblYPitch.TabIndex = 7;
            this.lblYPitch.Text = "縦ピッチ";
            // 
            // numYPitch
            // 
            this.numYPitch.DecimalPlaces = 1;
            this.numYPitch.Location = new System.Drawing.Point(330, 215);
            this.numYPitch.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numYPitch.Name = "numYPitch";
            this.numYPitch.Size = new System.Drawing.Size(80, 19);
            this.numYPitch.TabIndex = 8;
            this.numYPitch.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numYPitch.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // lblLineWidth
            // 
            this.lblLineWidth.AutoSize = true;
            this.lblLineWidth.Location = new System.Drawing.Point(224, 243);
            this.lblLineWidth.Name = "lblLineWidth";
            this.lblLineWidth.Size = new System.Drawing.Size(24, 12);
            this.lblLineWidth.TabIndex = 9;
            this.lblLineWidth.Text = "線幅";
            // 
            // numLineWidth
            // 
            this.numLineWidth.DecimalPlaces = 2;
            this.numLineWidth.Location = new System.Drawing.Point(330, 241);
            this.numLineWidth.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numLineWidth.Name = "numLineWidth";
            this.numLineWidth.Size = new System.Drawing.Size(80, 19);
            this.numLineWidth.TabIndex = 10;
            this.numLineWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numLineWidth.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // lblTextSize
            // 
            this.lblTextSize.AutoSize = true;
            this.lblTextSize.Location = new System.Drawing.Point(224, 269);
            this.lblTextSize.Name = "lblTextSize";
            this.lblTextSize.Size = new System.Drawing.Size(60, 12);
            this.lblTextSize.TabIndex = 11;
            this.lblTextSize.Text = "文字サイズ";
            // 
            // numTextSize
            // 
            this.numTextSize.DecimalPlaces = 1;
            this.numTextSize.Location = new System.Drawing.Point(330, 267);
            this.numTextSize.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numTextSize.Name = "numTextSize";
            this.numTextSize.Size = new System.Drawing.Size(80, 19);
            this.numTextSize.TabIndex = 12;
            this.numTextSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numTextSize.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(308, 296);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 28);
            this.btnOK.TabIndex = 13;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(389, 296);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormCableShape
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(476, 336);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.numTextSize);
            this.Controls.Add(this.lblTextSize);
            this.Controls.Add(this.numLineWidth);
            this.Controls.Add(this.lblLineWidth);
            this.Controls.Add(this.numYPitch);
            this.Controls.Add(this.lblYPitch);
            this.Controls.Add(this.numXPitch);
            this.Controls.Add(this.lblXPitch);
            this.Controls.Add(this.cmbDimStr);
            this.Controls.Add(this.lblDimStr);
            this.Controls.Add(this.picShape);
            this.Controls.Add(this.lstCable);
            this.Controls.Add(this.lblCable);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormCableShape";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ケーブル形状図";
            this.Load += new System.EventHandler(this.FormCableShape_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picShape)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numXPitch)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numYPitch)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numLineWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numTextSize)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblCable;
        private System.Windows.Forms.ListBox lstCable;
        private System.Windows.Forms.PictureBox picShape;
        private System.Windows.Forms.Label lblDimStr;
        private System.Windows.Forms.ComboBox cmbDimStr;
        private System.Windows.Forms.Label lblXPitch;
        private System.Windows.Forms.NumericUpDown numXPitch;
        private System.Windows.Forms.Label lblYPitch;
        private System.Windows.Forms.NumericUpDown numYPitch;
        private System.Windows.Forms.Label lblLineWidth;
        private System.Windows.Forms.NumericUpDown numLineWidth;
        private System.Windows.Forms.Label lblTextSize;
        private System.Windows.Forms.NumericUpDown numTextSize;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
