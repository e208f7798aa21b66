namespace EVNETO.Cabinet
{
    partial class FormBoard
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
            this.labelName = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.labelFace = new System.Windows.Forms.Label();
            this.comboFace = new System.Windows.Forms.ComboBox();
            this.labelW = new System.Windows.Forms.Label();
            this.numW = new System.Windows.Forms.NumericUpDown();
            this.labelH = new System.Windows.Forms.Label();
            this.numH = new System.Windows.Forms.NumericUpDown();
            this.labelT = new System.Windows.Forms.Label();
            this.numT = new System.Windows.Forms.NumericUpDown();
            this.labelX = new System.Windows.Forms.Label();
            this.numX = new System.Windows.Forms.NumericUpDown();
            this.labelY = new System.Windows.Forms.Label();
            this.numY = new System.Windows.Forms.NumericUpDown();
            this.labelZ = new System.Windows.Forms.Label();
            this.numZ = new System.Windows.Forms.NumericUpDown();
            this.checkWipeout = new System.Windows.Forms.CheckBox();
            this.labelLocation = new System.Windows.Forms.Label();
            this.textBoxLocation = new System.Windows.Forms.TextBox();
            this.labelMaker = new System.Windows.Forms.Label();
            this.textBoxMaker = new System.Windows.Forms.TextBox();
            this.labelCatalogNo = new System.Windows.Forms.Label();
            this.textBoxCatalogNo = new System.Windows.Forms.TextBox();
            this.buttonCatalog = new System.Windows.Forms.Button();
            this.buttonOptions = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numW)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numH)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numT)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numX)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numY)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numZ)).BeginInit();
            this.SuspendLayout();
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(12, 15);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(24, 12);
            this.labelName.TabIndex = 0;
            this.labelName.Text = "名称";
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(100, 12);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(200, 19);
            this.textBoxName.TabIndex = 1;
            // 
            // labelFace
            // 
            this.labelFace.AutoSize = true;
            this.labelFace.Location = new System.Drawing.Point(12, 41);
            this.labelFace.Name = "labelFace";
            this.labelFace.Size = new System.Drawing.Size(36, 12);
            this.labelFace.TabIndex = 2;
            this.labelFace.Text = "取付面";
            // 
            // comboFace
            // 
            this.comboFace.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboFace.Location = new System.Drawing.Point(100, 38);
            this.comboFace.Name = "comboFace";
            this.comboFace.Size = new System.Drawing.Size(120, 20);
            this.comboFace.TabIndex = 3;
            // 
            // labelW
            // 
            this.labelW.AutoSize = true;
            this.labelW.Location = new System.Drawing.Point(12, 67);
            this.labelW.Name = "labelW";
            this.labelW.Size = new System.Drawing.Size(12, 12);
            this.labelW.TabIndex = 4;
            this.labelW.Text = "幅";
            // 
            // numW
            // 
            this.numW.DecimalPlaces = 1;
            this.numW.Location = new System.Drawing.Point(100, 65);
            this.numW.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numW.Name = "numW";
            this.numW.Size = new System.Drawing.Size(90, 19);
            this.numW.TabIndex = 5;
            this.numW.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // labelH
            // 
            this.labelH.AutoSize = true;
            this.labelH.Location = new System.Drawing.Point(12, 93);
            this.labelH.Name = "labelH";
            this.labelH.Size = new System.Drawing.Size(24, 12);
            this.labelH.TabIndex = 6;
            this.labelH.Text = "高さ";
            // 
            // numH
            // 
            this.numH.DecimalPlaces = 1;
            this.numH.Location = new System.Drawing.Point(100, 91);
            this.numH.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numH.Name = "numH";
            this.numH.Size = new System.Drawing.Size(90, 19);
            this.numH.TabIndex = 7;
            this.numH.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // labelT
            // 
            this.labelT.AutoSize = true;
            this.labelT.Location = new System.Drawing.Point(12, 119);
            this.labelT.Name = "labelT";
            this.labelT.Size = new System.Drawing.Size(24, 12);
            this.labelT.TabIndex = 8;
            this.labelT.Text = "厚み";
            // 
            // numT
            // 
            this.numT.DecimalPlaces = 1;
            this.numT.Location = new System.Drawing.Point(100, 117);
            this.numT.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numT.Name = "numT";
            this.numT.Size = new System.Drawing.Size(90, 19);
            this.numT.TabIndex = 9;
            this.numT.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // labelX
            // 
            this.labelX.AutoSize = true;
            this.labelX.Location = new System.Drawing.Point(210, 67);
            this.labelX.Name = "labelX";
            this.labelX.Size = new System.Drawing.Size(12, 12);
            this.labelX.TabIndex = 10;
            this.labelX.Text = "X";
            // 
            // numX
            // 
            this.numX.DecimalPlaces = 1;
            this.numX.Location = new System.Drawing.Point(240, 65);
            this.numX.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numX.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this.numX.Name = "numX";
            this.numX.Size = new System.Drawing.Size(90, 19);
            this.numX.TabIndex = 11;
            this.numX.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // labelY
            // 
            this.labelY.AutoSize = true;
            this.labelY.Location = new System.Drawing.Point(210, 93);
            this.labelY.Name = "labelY";
            this.labelY.Size = new System.Drawing.Size(12, 12);
            this.labelY.TabIndex = 12;
            this.labelY.Text = "Y";
            // 
            // numY
            // 
            this.numY.DecimalPlaces = 1;
            this.numY.Location = new System.Drawing.Point(240, 91);
            this.numY.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numY.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this.numY.Name = "numY";
            this.numY.Size = new System.Drawing.Size(90, 19);
            this.numY.TabIndex = 13;
            this.numY.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // labelZ
            // 
            this.labelZ.AutoSize = true;
            this.labelZ.Location = new System.Drawing.Point(210, 119);
            this.labelZ.Name = "labelZ";
            this.labelZ.Size = new System.Drawing.Size(12, 12);
            this.labelZ.TabIndex = 14;
            this.labelZ.Text = "Z";
            // 
            // numZ
            // 
            this.numZ.DecimalPlaces = 1;
            this.numZ.Location = new System.Drawing.Point(240, 117);
            this.numZ.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numZ.Minimum = new decimal(new int[] {
            100000,
            0,
            0,
            -2147483648});
            this.numZ.Name = "numZ";
            this.numZ.Size = new System.Drawing.Size(90, 19);
            this.numZ.TabIndex = 15;
            this.numZ.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // checkWipeout
            // 
            this.checkWipeout.AutoSize = true;
            this.checkWipeout.Location = new System.Drawing.Point(100, 145);
            this.checkWipeout.Name = "checkWipeout";
            this.checkWipeout.Size = new System.Drawing.Size(176, 16);
            this.checkWipeout.TabIndex = 16;
            this.checkWipeout.Text = "背景を隠す(ワイプアウト)";
            this.checkWipeout.UseVisualStyleBackColor = true;
            // 
            // labelLocation
            // 
            this.labelLocation.AutoSize = true;
            this.labelLocation.Location = new System.Drawing.Point(12, 173);
            this.labelLocation.Name = "labelLocation";
            this.labelLocation.Size = new System.Drawing.Size(48, 12);
            this.labelLocation.TabIndex = 17;
            this.labelLocation.Text = "器具番号";
            // 
            // textBoxLocation
            // 
            this.textBoxLocation.Location = new System.Drawing.Point(100, 170);
            this.textBoxLocation.Name = "textBoxLocation";
            this.textBoxLocation.Size = new System.Drawing.Size(200, 19);
            this.textBoxLocation.TabIndex = 18;
            // 
            // labelMaker
            // 
            this.labelMaker.AutoSize = true;
            this.labelMaker.Location = new System.Drawing.Point(12, 199);
            this.labelMaker.Name = "labelMaker";
            this.labelMaker.Size = new System.Drawing.Size(48, 12);
            this.labelMaker.TabIndex = 19;
            this.labelMaker.Text = "メーカー";
            // 
            // textBoxMaker
            // 
            this.textBoxMaker.Location = new System.Drawing.Point(100, 196);
            this.textBoxMaker.Name = "textBoxMaker";
            this.textBoxMaker.Size = new System.Drawing.Size(200, 19);
            this.textBoxMaker.TabIndex = 20;
            // 
            // labelCatalogNo
            // 
            this.labelCatalogNo.AutoSize = true;
            this.labelCatalogNo.Location = new System.Drawing.Point(12, 225);
            this.labelCatalogNo.Name = "labelCatalogNo";
            this.labelCatalogNo.Size = new System.Drawing.Size(24, 12);
            this.labelCatalogNo.TabIndex = 21;
            this.labelCatalogNo.Text = "品番";
            // 
            // textBoxCatalogNo
            // 
            this.textBoxCatalogNo.Location = new System.Drawing.Point(100, 222);
            this.textBoxCatalogNo.Name = "textBoxCatalogNo";
            this.textBoxCatalogNo.Size = new System.Drawing.Size(200, 19);
            this.textBoxCatalogNo.TabIndex = 22;
            // 
            // buttonCatalog
            // 
            this.buttonCatalog.Location = new System.Drawing.Point(100, 250);
            this.buttonCatalog.Name = "buttonCatalog";
            this.buttonCatalog.Size = new System.Drawing.Size(95, 26);
            this.buttonCatalog.TabIndex = 23;
            this.buttonCatalog.Text = "カタログ...";
            this.buttonCatalog.UseVisualStyleBackColor = true;
            this.buttonCatalog.Click += new System.EventHandler(this.buttonCatalog_Click);
            // 
            // buttonOptions
            // 
            this.buttonOptions.Location = new System.Drawing.Point(205, 250);
            this.buttonOptions.Name = "buttonOptions";
            this.buttonOptions.Size = new System.Drawing.Size(95, 26);
            this.buttonOptions.TabIndex = 24;
            this.buttonOptions.Text = "オプション...";
            this.buttonOptions.UseVisualStyleBackColor = true;
            this.buttonOptions.Click += new System.EventHandler(this.buttonOptions_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(174, 290);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 28);
            this.btnOK.TabIndex = 25;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(255, 290);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 26;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormBoard
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(344, 330);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.buttonOptions);
            this.Controls.Add(this.buttonCatalog);
            this.Controls.Add(this.textBoxCatalogNo);
            this.Controls.Add(this.labelCatalogNo);
            this.Controls.Add(this.textBoxMaker);
            this.Controls.Add(this.labelMaker);
            this.Controls.Add(this.textBoxLocation);
            this.Controls.Add(this.labelLocation);
            this.Controls.Add(this.checkWipeout);
            this.Controls.Add(this.numZ);
            this.Controls.Add(this.labelZ);
            this.Controls.Add(this.numY);
            this.Controls.Add(this.labelY);
            this.Controls.Add(this.numX);
            this.Controls.Add(this.labelX);
            this.Controls.Add(this.numT);
            this.Controls.Add(this.labelT);
            this.Controls.Add(this.numH);
            this.Controls.Add(this.labelH);
            this.Controls.Add(this.numW);
            this.Controls.Add(this.labelW);
            this.Controls.Add(this.comboFace);
            this.Controls.Add(this.labelFace);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.labelName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormBoard";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "中板";
            ((System.ComponentModel.ISupportInitialize)(this.numW)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numH)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numT)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numX)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numY)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numZ)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label labelFace;
        private System.Windows.Forms.ComboBox comboFace;
        private System.Windows.Forms.Label labelW;
        private System.Windows.Forms.NumericUpDown numW;
        private System.Windows.Forms.Label labelH;
        private System.Windows.Forms.NumericUpDown numH;
        private System.Windows.Forms.Label labelT;
        private System.Windows.Forms.NumericUpDown numT;
        private System.Windows.Forms.Label labelX;
        private System.Windows.Forms.NumericUpDown numX;
        private System.Windows.Forms.Label labelY;
        private System.Windows.Forms.NumericUpDown numY;
        private System.Windows.Forms.Label labelZ;
        private System.Windows.Forms.NumericUpDown numZ;
        private System.Windows.Forms.CheckBox checkWipeout;
        private System.Windows.Forms.Label labelLocation;
        private System.Windows.Forms.TextBox textBoxLocation;
        private System.Windows.Forms.Label labelMaker;
        private System.Windows.Forms.TextBox textBoxMaker;
        private System.Windows.Forms.Label labelCatalogNo;
        private System.Windows.Forms.TextBox textBoxCatalogNo;
        private System.Windows.Forms.Button buttonCatalog;
        private System.Windows.Forms.Button buttonOptions;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
