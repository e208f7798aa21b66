namespace EVNETO.GUI
{
    partial class FormCreateZuwaku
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
            this.gBoxPaper = new System.Windows.Forms.GroupBox();
            this.lblPaper = new System.Windows.Forms.Label();
            this.cmbPaper = new System.Windows.Forms.ComboBox();
            this.lblPaperW = new System.Windows.Forms.Label();
            this.numPaperW = new System.Windows.Forms.NumericUpDown();
            this.lblPaperH = new System.Windows.Forms.Label();
            this.numPaperH = new System.Windows.Forms.NumericUpDown();
            this.gBoxMargin = new System.Windows.Forms.GroupBox();
            this.lblMarginTop = new System.Windows.Forms.Label();
            this.numMarginTop = new System.Windows.Forms.NumericUpDown();
            this.lblMarginBottom = new System.Windows.Forms.Label();
            this.numMarginBottom = new System.Windows.Forms.NumericUpDown();
            this.lblMarginLeft = new System.Windows.Forms.Label();
            this.numMarginLeft = new System.Windows.Forms.NumericUpDown();
            this.lblMarginRight = new System.Windows.Forms.Label();
            this.numMarginRight = new System.Windows.Forms.NumericUpDown();
            this.gBoxAddressLine = new System.Windows.Forms.GroupBox();
            this.rdbAddressRowCol = new System.Windows.Forms.RadioButton();
            this.rdbAddressRow = new System.Windows.Forms.RadioButton();
            this.rdbAddressCol = new System.Windows.Forms.RadioButton();
            this.rdbAddressNone = new System.Windows.Forms.RadioButton();
            this.gBoxCol = new System.Windows.Forms.GroupBox();
            this.pnlColType = new System.Windows.Forms.Panel();
            this.rdbColString = new System.Windows.Forms.RadioButton();
            this.rdbColNumber = new System.Windows.Forms.RadioButton();
            this.pnlColSelect = new System.Windows.Forms.Panel();
            this.rdbColCount = new System.Windows.Forms.RadioButton();
            this.numColCount = new System.Windows.Forms.NumericUpDown();
            this.rdbColWidth = new System.Windows.Forms.RadioButton();
            this.numColWidth = new System.Windows.Forms.NumericUpDown();
            this.gBoxRow = new System.Windows.Forms.GroupBox();
            this.pnlRowType = new System.Windows.Forms.Panel();
            this.rdbRowString = new System.Windows.Forms.RadioButton();
            this.rdbRowNumber = new System.Windows.Forms.RadioButton();
            this.pnlRowSelect = new System.Windows.Forms.Panel();
            this.rdbRowCount = new System.Windows.Forms.RadioButton();
            this.numRowCount = new System.Windows.Forms.NumericUpDown();
            this.rdbRowHeight = new System.Windows.Forms.RadioButton();
            this.numRowHeight = new System.Windows.Forms.NumericUpDown();
            this.gBoxNoAddress = new System.Windows.Forms.GroupBox();
            this.lblNoAddressNumber = new System.Windows.Forms.Label();
            this.txtNoAddressNumber = new System.Windows.Forms.TextBox();
            this.lblNoAddressString = new System.Windows.Forms.Label();
            this.txtNoAddressString = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gBoxPaper.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPaperW)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPaperH)).BeginInit();
            this.gBoxMargin.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMarginTop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMarginBottom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMarginLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMarginRight)).BeginInit();
            this.gBoxAddressLine.SuspendLayout();
            this.gBoxCol.SuspendLayout();
            this.pnlColType.SuspendLayout();
            this.pnlColSelect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numColCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numColWidth)).BeginInit();
            this.gBoxRow.SuspendLayout();
            this.pnlRowType.SuspendLayout();
            this.pnlRowSelect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRowCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRowHeight)).BeginInit();
            this.gBoxNoAddress.SuspendLayout();
            this.SuspendLayout();
            // 
            // gBoxPaper
            // 
            this.gBoxPaper.Controls.Add(this.numPaperH);
            this.gBoxPaper.Controls.Add(this.lblPaperH);
            this.gBoxPaper.Controls.Add(this.numPaperW);
            this.gBoxPaper.Controls.Add(this.lblPaperW);
            this.gBoxPaper.Controls.Add(this.cmbPaper);
            this.gBoxPaper.Controls.Add(this.lblPaper);
            this.gBoxPaper.Location = new System.Drawing.Point(12, 12);
            this.gBoxPaper.Name = "gBoxPaper";
            this.gBoxPaper.Size = new System.Drawing.Size(300, 80);
            this.gBoxPaper.TabIndex = 0;
            this.gBoxPaper.TabStop = false;
            this.gBoxPaper.Text = "用紙";
            // 
            // lblPaper
            // 
            this.lblPaper.AutoSize = true;
            this.lblPaper.Location = new System.Drawing.Point(12, 22);
            this.lblPaper.Name = "lblPaper";
            this.lblPaper.Size = new System.Drawing.Size(36, 12);
            this.lblPaper.TabIndex = 0;
            this.lblPaper.Text = "サイズ";
            // 
            // cmbPaper
            // 
            this.cmbPaper.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPaper.Location = new System.Drawing.Point(80, 19);
            this.cmbPaper.Name = "cmbPaper";
            this.cmbPaper.Size = new System.Drawing.Size(200, 20);
            this.cmbPaper.TabIndex = 1;
            this.cmbPaper.SelectedIndexChanged += new System.EventHandler(this.cmbPaper_SelectedIndexChanged);
            // 
            // lblPaperW
            // 
            this.lblPaperW.AutoSize = true;
            this.lblPaperW.Location = new System.Drawing.Point(12, 50);
            this.lblPaperW.Name = "lblPaperW";
            this.lblPaperW.Size = new System.Drawing.Size(12, 12);
            this.lblPaperW.TabIndex = 2;
            this.lblPaperW.Text = "幅";
            // 
            // numPaperW
            // 
            this.numPaperW.DecimalPlaces = 1;
            this.numPaperW.Location = new System.Drawing.Point(40, 48);
            this.numPaperW.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numPaperW.Name = "numPaperW";
            this.numPaperW.Size = new System.Drawing.Size(90, 19);
            this.numPaperW.TabIndex = 3;
            this.numPaperW.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblPaperH
            // 
            this.lblPaperH.AutoSize = true;
            this.lblPaperH.Location = new System.Drawing.Point(150, 50);
            this.lblPaperH.Name = "lblPaperH";
            this.lblPaperH.Size = new System.Drawing.Size(24, 12);
            this.lblPaperH.TabIndex = 4;
            this.lblPaperH.Text = "高さ";
            // 
            // numPaperH
            // 
            this.numPaperH.DecimalPlaces = 1;
            this.numPaperH.Location = new System.Drawing.Point(190, 48);
            this.numPaperH.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numPaperH.Name = "numPaperH";
            this.numPaperH.Size = new System.Drawing.Size(90, 19);
            this.numPaperH.TabIndex = 5;
            this.numPaperH.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // gBoxMargin
            // 
            this.gBoxMargin.Controls.Add(this.numMarginRight);
            this.gBoxMargin.Controls.Add(this.lblMarginRight);
            this.gBoxMargin.Controls.Add(this.numMarginLeft);
            this.gBoxMargin.Controls.Add(this.lblMarginLeft);
            this.gBoxMargin.Controls.Add(this.numMarginBottom);
            this.gBoxMargin.Controls.Add(this.lblMarginBottom);
            this.gBoxMargin.Controls.Add(this.numMarginTop);
            this.gBoxMargin.Controls.Add(this.lblMarginTop);
            this.gBoxMargin.Location = new System.Drawing.Point(12, 98);
            this.gBoxMargin.Name = "gBoxMargin";
            this.gBoxMargin.Size = new System.Drawing.Size(300, 80);
            this.gBoxMargin.TabIndex = 1;
            this.gBoxMargin.TabStop = false;
            this.gBoxMargin.Text = "余白";
            // 
            // lblMarginTop
            // 
            this.lblMarginTop.AutoSize = true;
            this.lblMarginTop.Location = new System.Drawing.Point(12, 24);
            this.lblMarginTop.Name = "lblMarginTop";
            this.lblMarginTop.Size = new System.Drawing.Size(12, 12);
            this.lblMarginTop.TabIndex = 0;
            this.lblMarginTop.Text = "上";
            // 
            // numMarginTop
            // 
            this.numMarginTop.DecimalPlaces = 1;
            this.numMarginTop.Location = new System.Drawing.Point(40, 22);
            this.numMarginTop.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numMarginTop.Name = "numMarginTop";
            this.numMarginTop.Size = new System.Drawing.Size(90, 19);
            this.numMarginTop.TabIndex = 1;
            this.numMarginTop.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblMarginBottom
            // 
            this.lblMarginBottom.AutoSize = true;
            this.lblMarginBottom.Location = new System.Drawing.Point(150, 24);
            this.lblMarginBottom.Name = "lblMarginBottom";
            this.lblMarginBottom.Size = new System.Drawing.Size(12, 12);
            this.lblMarginBottom.TabIndex = 2;
            this.lblMarginBottom.Text = "下";
            // 
            // numMarginBottom
            // 
            this.numMarginBottom.DecimalPlaces = 1;
            this.numMarginBottom.Location = new System.Drawing.Point(190, 22);
            this.numMarginBottom.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numMarginBottom.Name = "numMarginBottom";
            this.numMarginBottom.Size = new System.Drawing.Size(90, 19);
            this.numMarginBottom.TabIndex = 3;
            this.numMarginBottom.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblMarginLeft
            // 
            this.lblMarginLeft.AutoSize = true;
            this.lblMarginLeft.Location = new System.Drawing.Point(12, 50);
            this.lblMarginLeft.Name = "lblMarginLeft";
            this.lblMarginLeft.Size = new System.Drawing.Size(12, 12);
            this.lblMarginLeft.TabIndex = 4;
            this.lblMarginLeft.Text = "左";
            // 
            // numMarginLeft
            // 
            this.numMarginLeft.DecimalPlaces = 1;
            this.numMarginLeft.Location = new System.Drawing.Point(40, 48);
            this.numMarginLeft.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numMarginLeft.Name = "numMarginLeft";
            this.numMarginLeft.Size = new System.Drawing.Size(90, 19);
            this.numMarginLeft.TabIndex = 5;
            this.numMarginLeft.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // lblMarginRight
            // 
            this.lblMarginRight.AutoSize = true;
            this.lblMarginRight.Location = new System.Drawing.Point(150, 50);
            this.lblMarginRight.Name = "lblMarginRight";
            this.lblMarginRight.Size = new System.Drawing.Size(12, 12);
            this.lblMarginRight.TabIndex = 6;
            this.lblMarginRight.Text = "右";
            // 
            // numMarginRight
            // 
            this.numMarginRight.DecimalPlaces = 1;
            this.numMarginRight.Location = new System.Drawing.Point(190, 48);
            this.numMarginRight.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numMarginRight.Name = "numMarginRight";
            this.numMarginRight.Size = new System.Drawing.Size(90, 19);
            this.numMarginRight.TabIndex = 7;
            this.numMarginRight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // gBoxAddressLine
            // 
            this.gBoxAddressLine.Controls.Add(this.rdbAddressNone);
            this.gBoxAddressLine.Controls.Add(this.rdbAddressCol);
            this.gBoxAddressLine.Controls.Add(this.rdbAddressRow);
            this.gBoxAddressLine.Controls.Add(this.rdbAddressRowCol);
            this.gBoxAddressLine.Location = new System.Drawing.Point(12, 184);
            this.gBoxAddressLine.Name = "gBoxAddressLine";
            this.gBoxAddressLine.Size = new System.Drawing.Size(300, 50);
            this.gBoxAddressLine.TabIndex = 2;
            this.gBoxAddressLine.TabStop = false;
            this.gBoxAddressLine.Text = "アドレス表示";
            // 
            // rdbAddressRowCol
            // 
            this.rdbAddressRowCol.AutoSize = true;
            this.rdbAddressRowCol.Checked = true;
            this.rdbAddressRowCol.Location = new System.Drawing.Point(12, 20);
            this.rdbAddressRowCol.Name = "rdbAddressRowCol";
            this.rdbAddressRowCol.Size = new System.Drawing.Size(56, 16);
            this.rdbAddressRowCol.TabIndex = 0;
            this.rdbAddressRowCol.TabStop = true;
            this.rdbAddressRowCol.Tag = "0";
            this.rdbAddressRowCol.Text = "行と列";
            this.rdbAddressRowCol.UseVisualStyleBackColor = true;
            this.rdbAddressRowCol.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // rdbAddressRow
            // 
            this.rdbAddressRow.AutoSize = true;
            this.rdbAddressRow.Location = new System.Drawing.Point(90, 20);
            this.rdbAddressRow.Name = "rdbAddressRow";
            this.rdbAddressRow.Size = new System.Drawing.Size(32, 16);
            this.rdbAddressRow.TabIndex = 1;
            this.rdbAddressRow.Tag = "1";
            this.rdbAddressRow.Text = "行";
            this.rdbAddressRow.UseVisualStyleBackColor = true;
            this.rdbAddressRow.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // rdbAddressCol
            // 
            this.rdbAddressCol.AutoSize = true;
            this.rdbAddressCol.Location = new System.Drawing.Point(150, 20);
            this.rdbAddressCol.Name = "rdbAddressCol";
            this.rdbAddressCol.Size = new System.Drawing.Size(32, 16);
            this.rdbAddressCol.TabIndex = 2;
            this.rdbAddressCol.Tag = "2";
            this.rdbAddressCol.Text = "列";
            this.rdbAddressCol.UseVisualStyleBackColor = true;
            this.rdbAddressCol.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // rdbAddressNone
            // 
            this.rdbAddressNone.AutoSize = true;
            this.rdbAddressNone.Location = new System.Drawing.Point(210, 20);
            this.rdbAddressNone.Name = "rdbAddressNone";
            this.rdbAddressNone.Size = new System.Drawing.Size(44, 16);
            this.rdbAddressNone.TabIndex = 3;
            this.rdbAddressNone.Tag = "3";
            this.rdbAddressNone.Text = "無し";
            this.rdbAddressNone.UseVisualStyleBackColor = true;
            this.rdbAddressNone.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // gBoxCol
            // 
            this.gBoxCol.Controls.Add(this.pnlColSelect);
            this.gBoxCol.Controls.Add(this.pnlColType);
            this.gBoxCol.Location = new System.Drawing.Point(324, 12);
            this.gBoxCol.Name = "gBoxCol";
            this.gBoxCol.Size = new System.Drawing.Size(300, 110);
            this.gBoxCol.TabIndex = 3;
            this.gBoxCol.TabStop = false;
            this.gBoxCol.Text = "列";
            // 
            // pnlColType
            // 
            this.pnlColType.Controls.Add(this.rdbColNumber);
            this.pnlColType.Controls.Add(this.rdbColString);
            this.pnlColType.Location = new System.Drawing.Point(6, 16);
            this.pnlColType.Name = "pnlColType";
            this.pnlColType.Size = new System.Drawing.Size(288, 24);
            this.pnlColType.TabIndex = 0;
            // 
            // rdbColString
            // 
            this.rdbColString.AutoSize = true;
            this.rdbColString.Checked = true;
            this.rdbColString.Location = new System.Drawing.Point(6, 4);
            this.rdbColString.Name = "rdbColString";
            this.rdbColString.Size = new System.Drawing.Size(44, 16);
            this.rdbColString.TabIndex = 0;
            this.rdbColString.TabStop = true;
            this.rdbColString.Tag = "0";
            this.rdbColString.Text = "文字";
            this.rdbColString.UseVisualStyleBackColor = true;
            // 
            // rdbColNumber
            // 
            this.rdbColNumber.AutoSize = true;
            this.rdbColNumber.Location = new System.Drawing.Point(90, 4);
            this.rdbColNumber.Name = "rdbColNumber";
            this.rdbColNumber.Size = new System.Drawing.Size(44, 16);
            this.rdbColNumber.TabIndex = 1;
            this.rdbColNumber.Tag = "1";
            this.rdbColNumber.Text = "数字";
            this.rdbColNumber.UseVisualStyleBackColor = true;
            // 
            // pnlColSelect
            // 
            this.pnlColSelect.Controls.Add(this.numColWidth);
            this.pnlColSelect.Controls.Add(this.rdbColWidth);
            this.pnlColSelect.Controls.Add(this.numColCount);
            this.pnlColSelect.Controls.Add(this.rdbColCount);
            this.pnlColSelect.Location = new System.Drawing.Point(6, 44);
            this.pnlColSelect.Name = "pnlColSelect";
            this.pnlColSelect.Size = new System.Drawing.Size(288, 60);
            this.pnlColSelect.TabIndex = 1;
            // 
            // rdbColCount
            // 
            this.rdbColCount.AutoSize = true;
            this.rdbColCount.Checked = true;
            this.rdbColCount.Location = new System.Drawing.Point(6, 6);
            this.rdbColCount.Name = "rdbColCount";
            this.rdbColCount.Size = new System.Drawing.Size(44, 16);
            this.rdbColCount.TabIndex = 0;
            this.rdbColCount.TabStop = true;
            this.rdbColCount.Tag = "0";
            this.rdbColCount.Text = "個数";
            this.rdbColCount.UseVisualStyleBackColor = true;
            this.rdbColCount.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // numColCount
            // 
            this.numColCount.Location = new System.Drawing.Point(90, 4);
            this.numColCount.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numColCount.Name = "numColCount";
            this.numColCount.Size = new System.Drawing.Size(80, 19);
            this.numColCount.TabIndex = 1;
            this.numColCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // rdbColWidth
            // 
            this.rdbColWidth.AutoSize = true;
            this.rdbColWidth.Location = new System.Drawing.Point(6, 34);
            this.rdbColWidth.Name = "rdbColWidth";
            this.rdbColWidth.Size = new System.Drawing.Size(32, 16);
            this.rdbColWidth.TabIndex = 2;
            this.rdbColWidth.Tag = "1";
            this.rdbColWidth.Text = "幅";
            this.rdbColWidth.UseVisualStyleBackColor = true;
            this.rdbColWidth.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // numColWidth
            // 
            this.numColWidth.DecimalPlaces = 1;
            this.numColWidth.Location = new System.Drawing.Point(90, 32);
            this.numColWidth.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numColWidth.Name = "numColWidth";
            this.numColWidth.Size = new System.Drawing.Size(80, 19);
            this.numColWidth.TabIndex = 3;
            this.numColWidth.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // gBoxRow
            // 
            this.gBoxRow.Controls.Add(this.pnlRowSelect);
            this.gBoxRow.Controls.Add(this.pnlRowType);
            this.gBoxRow.Location = new System.Drawing.Point(324, 128);
            this.gBoxRow.Name = "gBoxRow";
            this.gBoxRow.Size = new System.Drawing.Size(300, 110);
            this.gBoxRow.TabIndex = 4;
            this.gBoxRow.TabStop = false;
            this.gBoxRow.Text = "行";
            // 
            // pnlRowType
            // 
            this.pnlRowType.Controls.Add(this.rdbRowNumber);
            this.pnlRowType.Controls.Add(this.rdbRowString);
            this.pnlRowType.Location = new System.Drawing.Point(6, 16);
            this.pnlRowType.Name = "pnlRowType";
            this.pnlRowType.Size = new System.Drawing.Size(288, 24);
            this.pnlRowType.TabIndex = 0;
            // 
            // rdbRowString
            // 
            this.rdbRowString.AutoSize = true;
            this.rdbRowString.Checked = true;
            this.rdbRowString.Location = new System.Drawing.Point(6, 4);
            this.rdbRowString.Name = "rdbRowString";
            this.rdbRowString.Size = new System.Drawing.Size(44, 16);
            this.rdbRowString.TabIndex = 0;
            this.rdbRowString.TabStop = true;
            this.rdbRowString.Tag = "0";
            this.rdbRowString.Text = "文字";
            this.rdbRowString.UseVisualStyleBackColor = true;
            // 
            // rdbRowNumber
            // 
            this.rdbRowNumber.AutoSize = true;
            this.rdbRowNumber.Location = new System.Drawing.Point(90, 4);
            this.rdbRowNumber.Name = "rdbRowNumber";
            this.rdbRowNumber.Size = new System.Drawing.Size(44, 16);
            this.rdbRowNumber.TabIndex = 1;
            this.rdbRowNumber.Tag = "1";
            this.rdbRowNumber.Text = "数字";
            this.rdbRowNumber.UseVisualStyleBackColor = true;
            // 
            // pnlRowSelect
            // 
            this.pnlRowSelect.Controls.Add(this.numRowHeight);
            this.pnlRowSelect.Controls.Add(this.rdbRowHeight);
            this.pnlRowSelect.Controls.Add(this.numRowCount);
            this.pnlRowSelect.Controls.Add(this.rdbRowCount);
            this.pnlRowSelect.Location = new System.Drawing.Point(6, 44);
            this.pnlRowSelect.Name = "pnlRowSelect";
            this.pnlRowSelect.Size = new System.Drawing.Size(288, 60);
            this.pnlRowSelect.TabIndex = 1;
            // 
            // rdbRowCount
            // 
            this.rdbRowCount.AutoSize = true;
            this.rdbRowCount.Checked = true;
            this.rdbRowCount.Location = new System.Drawing.Point(6, 6);
            this.rdbRowCount.Name = "rdbRowCount";
            this.rdbRowCount.Size = new System.Drawing.Size(44, 16);
            this.rdbRowCount.TabIndex = 0;
            this.rdbRowCount.TabStop = true;
            this.rdbRowCount.Tag = "0";
            this.rdbRowCount.Text = "個数";
            this.rdbRowCount.UseVisualStyleBackColor = true;
            this.rdbRowCount.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // numRowCount
            // 
            this.numRowCount.Location = new System.Drawing.Point(90, 4);
            this.numRowCount.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numRowCount.Name = "numRowCount";
            this.numRowCount.Size = new System.Drawing.Size(80, 19);
            this.numRowCount.TabIndex = 1;
            this.numRowCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // rdbRowHeight
            // 
            this.rdbRowHeight.AutoSize = true;
            this.rdbRowHeight.Location = new System.Drawing.Point(6, 34);
            this.rdbRowHeight.Name = "rdbRowHeight";
            this.rdbRowHeight.Size = new System.Drawing.Size(44, 16);
            this.rdbRowHeight.TabIndex = 2;
            this.rdbRowHeight.Tag = "1";
            this.rdbRowHeight.Text = "高さ";
            this.rdbRowHeight.UseVisualStyleBackColor = true;
            this.rdbRowHeight.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // numRowHeight
            // 
            this.numRowHeight.DecimalPlaces = 1;
            this.numRowHeight.Location = new System.Drawing.Point(90, 32);
            this.numRowHeight.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numRowHeight.Name = "numRowHeight";
            this.numRowHeight.Size = new System.Drawing.Size(80, 19);
            this.numRowHeight.TabIndex = 3;
            this.numRowHeight.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // gBoxNoAddress
            // 
            this.gBoxNoAddress.Controls.Add(this.txtNoAddressString);
            this.gBoxNoAddress.Controls.Add(this.lblNoAddressString);
            this.gBoxNoAddress.Controls.Add(this.txtNoAddressNumber);
            this.gBoxNoAddress.Controls.Add(this.lblNoAddressNumber);
            this.gBoxNoAddress.Location = new System.Drawing.Point(12, 244);
            this.gBoxNoAddress.Name = "gBoxNoAddress";
            this.gBoxNoAddress.Size = new System.Drawing.Size(612, 50);
            this.gBoxNoAddress.TabIndex = 5;
            this.gBoxNoAddress.TabStop = false;
            this.gBoxNoAddress.Text = "使用しないアドレス（カンマ区切り）";
            // 
            // lblNoAddressNumber
            // 
            this.lblNoAddressNumber.AutoSize = true;
            this.lblNoAddressNumber.Location = new System.Drawing.Point(12, 22);
            this.lblNoAddressNumber.Name = "lblNoAddressNumber";
            this.lblNoAddressNumber.Size = new System.Drawing.Size(24, 12);
            this.lblNoAddressNumber.TabIndex = 0;
            this.lblNoAddressNumber.Text = "数字";
            // 
            // txtNoAddressNumber
            // 
            this.txtNoAddressNumber.Location = new System.Drawing.Point(50, 19);
            this.txtNoAddressNumber.Name = "txtNoAddressNumber";
            this.txtNoAddressNumber.Size = new System.Drawing.Size(240, 19);
            this.txtNoAddressNumber.TabIndex = 1;
            // 
            // lblNoAddressString
            // 
            this.lblNoAddressString.AutoSize = true;
            this.lblNoAddressString.Location = new System.Drawing.Point(310, 22);
            this.lblNoAddressString.Name = "lblNoAddressString";
            this.lblNoAddressString.Size = new System.Drawing.Size(24, 12);
            this.lblNoAddressString.TabIndex = 2;
            this.lblNoAddressString.Text = "文字";
            // 
            // txtNoAddressString
            // 
            this.txtNoAddressString.Location = new System.Drawing.Point(348, 19);
            this.txtNoAddressString.Name = "txtNoAddressString";
            this.txtNoAddressString.Size = new System.Drawing.Size(240, 19);
            this.txtNoAddressString.TabIndex = 3;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(468, 304);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 28);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(549, 304);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 28);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // FormCreateZuwaku
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(636, 344);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gBoxNoAddress);
            this.Controls.Add(this.gBoxRow);
            this.Controls.Add(this.gBoxCol);
            this.Controls.Add(this.gBoxAddressLine);
            this.Controls.Add(this.gBoxMargin);
            this.Controls.Add(this.gBoxPaper);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormCreateZuwaku";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "図枠作成";
            this.Load += new System.EventHandler(this.FormCreateZuwaku_Load);
            this.gBoxPaper.ResumeLayout(false);
            this.gBoxPaper.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPaperW)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPaperH)).EndInit();
            this.gBoxMargin.ResumeLayout(false);
            this.gBoxMargin.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numMarginTop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMarginBottom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMarginLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMarginRight)).EndInit();
            this.gBoxAddressLine.ResumeLayout(false);
            this.gBoxAddressLine.PerformLayout();
            this.gBoxCol.ResumeLayout(false);
            this.gBoxCol.PerformLayout();
            this.pnlColType.ResumeLayout(false);
            this.pnlColType.PerformLayout();
            this.pnlColSelect.ResumeLayout(false);
            this.pnlColSelect.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numColCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numColWidth)).EndInit();
            this.gBoxRow.ResumeLayout(false);
            this.gBoxRow.PerformLayout();
            this.pnlRowType.ResumeLayout(false);
            this.pnlRowType.PerformLayout();
            this.pnlRowSelect.ResumeLayout(false);
            this.pnlRowSelect.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numRowCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numRowHeight)).EndInit();
            this.gBoxNoAddress.ResumeLayout(false);
            this.gBoxNoAddress.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.GroupBox gBoxPaper;
        private System.Windows.Forms.Label lblPaper;
        private System.Windows.Forms.ComboBox cmbPaper;
        private System.Windows.Forms.Label lblPaperW;
        private System.Windows.Forms.NumericUpDown numPaperW;
        private System.Windows.Forms.Label lblPaperH;
        private System.Windows.Forms.NumericUpDown numPaperH;
        private System.Windows.Forms.GroupBox gBoxMargin;
        private System.Windows.Forms.Label lblMarginTop;
        private System.Windows.Forms.NumericUpDown numMarginTop;
        private System.Windows.Forms.Label lblMarginBottom;
        private System.Windows.Forms.NumericUpDown numMarginBottom;
        private System.Windows.Forms.Label lblMarginLeft;
        private System.Windows.Forms.NumericUpDown numMarginLeft;
        private System.Windows.Forms.Label lblMarginRight;
        private System.Windows.Forms.NumericUpDown numMarginRight;
        private System.Windows.Forms.GroupBox gBoxAddressLine;
        private System.Windows.Forms.RadioButton rdbAddressRowCol;
        private System.Windows.Forms.RadioButton rdbAddressRow;
        private System.Windows.Forms.RadioButton rdbAddressCol;
        private System.Windows.Forms.RadioButton rdbAddressNone;
        private System.Windows.Forms.GroupBox gBoxCol;
        private System.Windows.Forms.Panel pnlColType;
        private System.Windows.Forms.RadioButton rdbColString;
        private System.Windows.Forms.RadioButton rdbColNumber;
        private System.Windows.Forms.Panel pnlColSelect;
        private System.Windows.Forms.RadioButton rdbColCount;
        private System.Windows.Forms.NumericUpDown numColCount;
        private System.Windows.Forms.RadioButton rdbColWidth;
        private System.Windows.Forms.NumericUpDown numColWidth;
        private System.Windows.Forms.GroupBox gBoxRow;
        private System.Windows.Forms.Panel pnlRowType;
        private System.Windows.Forms.RadioButton rdbRowString;
        private System.Windows.Forms.RadioButton rdbRowNumber;
        private System.Windows.Forms.Panel pnlRowSelect;
        private System.Windows.Forms.RadioButton rdbRowCount;
        private System.Windows.Forms.NumericUpDown numRowCount;
        private System.Windows.Forms.RadioButton rdbRowHeight;
        private System.Windows.Forms.NumericUpDown numRowHeight;
        private System.Windows.Forms.GroupBox gBoxNoAddress;
        private System.Windows.Forms.Label lblNoAddressNumber;
        private System.Windows.Forms.TextBox txtNoAddressNumber;
        private System.Windows.Forms.Label lblNoAddressString;
        private System.Windows.Forms.TextBox txtNoAddressString;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
