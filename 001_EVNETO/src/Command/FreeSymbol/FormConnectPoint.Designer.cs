namespace EVNETO.Command.FreeSymbol
{
    partial class FormConnectPoint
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
            this.chkBottom = new System.Windows.Forms.RadioButton();
            this.chkTop = new System.Windows.Forms.RadioButton();
            this.chkRight = new System.Windows.Forms.RadioButton();
            this.chkLeft = new System.Windows.Forms.RadioButton();
            this.btnInsertPnt = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // chkBottom
            // 
            this.chkBottom.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkBottom.Location = new System.Drawing.Point(57, 68);
            this.chkBottom.Name = "chkBottom";
            this.chkBottom.Size = new System.Drawing.Size(70, 26);
            this.chkBottom.TabIndex = 25;
            this.chkBottom.Tag = "B";
            this.chkBottom.Text = "下側";
            this.chkBottom.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkBottom.UseVisualStyleBackColor = true;
            // 
            // chkTop
            // 
            this.chkTop.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkTop.Location = new System.Drawing.Point(57, 12);
            this.chkTop.Name = "chkTop";
            this.chkTop.Size = new System.Drawing.Size(70, 26);
            this.chkTop.TabIndex = 26;
            this.chkTop.Tag = "T";
            this.chkTop.Text = "上側";
            this.chkTop.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkTop.UseVisualStyleBackColor = true;
            // 
            // chkRight
            // 
            this.chkRight.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkRight.Location = new System.Drawing.Point(91, 40);
            this.chkRight.Name = "chkRight";
            this.chkRight.Size = new System.Drawing.Size(70, 26);
            this.chkRight.TabIndex = 24;
            this.chkRight.Tag = "R";
            this.chkRight.Text = "右側";
            this.chkRight.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkRight.UseVisualStyleBackColor = true;
            // 
            // chkLeft
            // 
            this.chkLeft.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkLeft.Location = new System.Drawing.Point(20, 40);
            this.chkLeft.Name = "chkLeft";
            this.chkLeft.Size = new System.Drawing.Size(70, 26);
            this.chkLeft.TabIndex = 24;
            this.chkLeft.Tag = "L";
            this.chkLeft.Text = "左側";
            this.chkLeft.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkLeft.UseVisualStyleBackColor = true;
            // 
            // btnInsertPnt
            // 
            this.btnInsertPnt.Location = new System.Drawing.Point(12, 142);
            this.btnInsertPnt.Name = "btnInsertPnt";
            this.btnInsertPnt.Size = new System.Drawing.Size(75, 23);
            this.btnInsertPnt.TabIndex = 2;
            this.btnInsertPnt.Text = "挿入";
            this.btnInsertPnt.UseVisualStyleBackColor = true;
            this.btnInsertPnt.Click += new System.EventHandler(this.btnInsertPnt_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Location = new System.Drawing.Point(93, 142);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 27;
            this.buttonClose.Text = "閉じる";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // FormConnectPoint
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(183, 177);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.chkBottom);
            this.Controls.Add(this.chkTop);
            this.Controls.Add(this.btnInsertPnt);
            this.Controls.Add(this.chkRight);
            this.Controls.Add(this.chkLeft);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormConnectPoint";
            this.Text = "接続ポイント";
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.RadioButton chkBottom;
        private System.Windows.Forms.RadioButton chkTop;
        private System.Windows.Forms.RadioButton chkRight;
        private System.Windows.Forms.RadioButton chkLeft;
        private System.Windows.Forms.Button btnInsertPnt;
        private System.Windows.Forms.Button buttonClose;
    }
}
