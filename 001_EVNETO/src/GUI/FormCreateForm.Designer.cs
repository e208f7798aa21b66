namespace EVNETO.GUI
{
    partial class FormCreateForm
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.DataGridView gridBefore;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnDel;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.DataGridView gridAfter;
        private System.Windows.Forms.GroupBox gBox;

        /// <summary>
        /// 使用されているリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            this.gridBefore = new System.Windows.Forms.DataGridView();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnDel = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.gridAfter = new System.Windows.Forms.DataGridView();
            this.ClmAftAttribute = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmAftTag = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmAftPrompt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmAftWidth = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.gBox = new System.Windows.Forms.GroupBox();
            this.btnSingle = new System.Windows.Forms.Button();
            this.btnDelALL = new System.Windows.Forms.Button();
            this.gboxTitleDirection = new System.Windows.Forms.GroupBox();
            this.rdbDown = new System.Windows.Forms.RadioButton();
            this.rdbUp = new System.Windows.Forms.RadioButton();
            this.btnInsert = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cmbOutput = new System.Windows.Forms.ComboBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.gridOutputImage = new System.Windows.Forms.DataGridView();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbBaseName = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.gridBefore)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridAfter)).BeginInit();
            this.gBox.SuspendLayout();
            this.gboxTitleDirection.SuspendLayout();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridOutputImage)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridBefore
            // 
            this.gridBefore.AllowUserToAddRows = false;
            this.gridBefore.AllowUserToDeleteRows = false;
            this.gridBefore.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left))));
            this.gridBefore.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridBefore.Location = new System.Drawing.Point(8, 18);
            this.gridBefore.Name = "gridBefore";
            this.gridBefore.ReadOnly = true;
            this.gridBefore.RowHeadersVisible = false;
            this.gridBefore.RowTemplate.Height = 21;
            this.gridBefore.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridBefore.Size = new System.Drawing.Size(326, 328);
            this.gridBefore.TabIndex = 0;
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(340, 56);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(85, 25);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = "追加 >>";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDel
            // 
            this.btnDel.Location = new System.Drawing.Point(340, 87);
            this.btnDel.Name = "btnDel";
            this.btnDel.Size = new System.Drawing.Size(85, 25);
            this.btnDel.TabIndex = 2;
            this.btnDel.Text = "<< 削除";
            this.btnDel.UseVisualStyleBackColor = true;
            this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
            // 
            // btnUp
            // 
            this.btnUp.Location = new System.Drawing.Point(783, 56);
            this.btnUp.Name = "btnUp";
            this.btnUp.Size = new System.Drawing.Size(60, 25);
            this.btnUp.TabIndex = 6;
            this.btnUp.Text = "▲";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnDown
            // 
            this.btnDown.Location = new System.Drawing.Point(783, 87);
            this.btnDown.Name = "btnDown";
            this.btnDown.Size = new System.Drawing.Size(60, 25);
            this.btnDown.TabIndex = 7;
            this.btnDown.Text = "▼";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // gridAfter
            // 
            this.gridAfter.AllowUserToAddRows = false;
            this.gridAfter.AllowUserToDeleteRows = false;
            this.gridAfter.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left))));
            this.gridAfter.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridAfter.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClmAftAttribute,
            this.ClmAftTag,
            this.ClmAftPrompt,
            this.ClmAftWidth});
            this.gridAfter.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.gridAfter.Location = new System.Drawing.Point(431, 18);
            this.gridAfter.Name = "gridAfter";
            this.gridAfter.RowHeadersVisible = false;
            this.gridAfter.RowTemplate.Height = 21;
            this.gridAfter.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridAfter.Size = new System.Drawing.Size(346, 328);
            this.gridAfter.TabIndex = 5;
            this.gridAfter.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridAfter_CellValueChanged);
            // 
            // ClmAftAttribute
            // 
            this.ClmAftAttribute.HeaderText = "種別";
            this.ClmAftAttribute.Name = "ClmAftAttribute";
            this.ClmAftAttribute.ReadOnly = true;
            // 
            // ClmAftTag
            // 
            this.ClmAftTag.HeaderText = "属性";
            this.ClmAftTag.Name = "ClmAftTag";
            this.ClmAftTag.ReadOnly = true;
            this.ClmAftTag.Width = 80;
            // 
            // ClmAftPrompt
            // 
            this.ClmAftPrompt.HeaderText = "属性名";
            this.ClmAftPrompt.Name = "ClmAftPrompt";
            this.ClmAftPrompt.Width = 80;
            // 
            // ClmAftWidth
            // 
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle7.Format = "N0";
            dataGridViewCellStyle7.NullValue = "10";
            this.ClmAftWidth.DefaultCellStyle = dataGridViewCellStyle7;
            this.ClmAftWidth.HeaderText = "列幅";
            this.ClmAftWidth.Name = "ClmAftWidth";
            this.ClmAftWidth.Width = 60;
            // 
            // gBox
            // 
            this.gBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left))));
            this.gBox.Controls.Add(this.btnSingle);
            this.gBox.Controls.Add(this.btnDelALL);
            this.gBox.Controls.Add(this.btnDel);
            this.gBox.Controls.Add(this.btnDown);
            this.gBox.Controls.Add(this.btnUp);
            this.gBox.Controls.Add(this.btnAdd);
            this.gBox.Controls.Add(this.gridAfter);
            this.gBox.Controls.Add(this.gridBefore);
            this.gBox.Location = new System.Drawing.Point(12, 70);
            this.gBox.Name = "gBox";
            this.gBox.Size = new System.Drawing.Size(849, 355);
            this.gBox.TabIndex = 3;
            this.gBox.TabStop = false;
            this.gBox.Text = "属性";
            // 
            // btnSingle
            // 
            this.btnSingle.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSingle.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnSingle.Location = new System.Drawing.Point(340, 316);
            this.btnSingle.Name = "btnSingle";
            this.btnSingle.Size = new System.Drawing.Size(85, 30);
            this.btnSingle.TabIndex = 4;
            this.btnSingle.Text = "個別挿入";
            this.btnSingle.UseVisualStyleBackColor = true;
            this.btnSingle.Click += new System.EventHandler(this.btnSingle_Click);
            // 
            // btnDelALL
            // 
            this.btnDelALL.Location = new System.Drawing.Point(340, 118);
            this.btnDelALL.Name = "btnDelALL";
            this.btnDelALL.Size = new System.Drawing.Size(85, 25);
            this.btnDelALL.TabIndex = 3;
            this.btnDelALL.Text = "<< すべて削除";
            this.btnDelALL.UseVisualStyleBackColor = true;
            this.btnDelALL.Click += new System.EventHandler(this.btnDelALL_Click);
            // 
            // gboxTitleDirection
            // 
            this.gboxTitleDirection.Controls.Add(this.rdbDown);
            this.gboxTitleDirection.Controls.Add(this.rdbUp);
            this.gboxTitleDirection.Location = new System.Drawing.Point(529, 12);
            this.gboxTitleDirection.Name = "gboxTitleDirection";
            this.gboxTitleDirection.Size = new System.Drawing.Size(220, 50);
            this.gboxTitleDirection.TabIndex = 2;
            this.gboxTitleDirection.TabStop = false;
            this.gboxTitleDirection.Text = "データ行の作成方向";
            // 
            // rdbDown
            // 
            this.rdbDown.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbDown.Checked = true;
            this.rdbDown.Location = new System.Drawing.Point(6, 17);
            this.rdbDown.Name = "rdbDown";
            this.rdbDown.Size = new System.Drawing.Size(100, 27);
            this.rdbDown.TabIndex = 0;
            this.rdbDown.TabStop = true;
            this.rdbDown.Tag = "1";
            this.rdbDown.Text = "タイトルの下方向";
            this.rdbDown.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbDown.UseVisualStyleBackColor = true;
            // 
            // rdbUp
            // 
            this.rdbUp.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbUp.Location = new System.Drawing.Point(112, 16);
            this.rdbUp.Name = "rdbUp";
            this.rdbUp.Size = new System.Drawing.Size(100, 27);
            this.rdbUp.TabIndex = 1;
            this.rdbUp.Tag = "0";
            this.rdbUp.Text = "タイトルの上方向";
            this.rdbUp.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbUp.UseVisualStyleBackColor = true;
            // 
            // btnInsert
            // 
            this.btnInsert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnInsert.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnInsert.Location = new System.Drawing.Point(354, 532);
            this.btnInsert.Name = "btnInsert";
            this.btnInsert.Size = new System.Drawing.Size(80, 30);
            this.btnInsert.TabIndex = 7;
            this.btnInsert.Text = "挿入";
            this.btnInsert.UseVisualStyleBackColor = true;
            this.btnInsert.Click += new System.EventHandler(this.btnInsert_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(440, 532);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 30);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "終了";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // cmbOutput
            // 
            this.cmbOutput.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbOutput.FormattingEnabled = true;
            this.cmbOutput.Location = new System.Drawing.Point(8, 20);
            this.cmbOutput.Name = "cmbOutput";
            this.cmbOutput.Size = new System.Drawing.Size(228, 20);
            this.cmbOutput.TabIndex = 5;
            this.cmbOutput.SelectedValueChanged += new System.EventHandler(this.cmbOutput_SelectedValueChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.cmbOutput);
            this.groupBox3.Location = new System.Drawing.Point(12, 12);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(242, 50);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "フォーム種別";
            // 
            // gridOutputImage
            // 
            this.gridOutputImage.AllowUserToAddRows = false;
            this.gridOutputImage.AllowUserToDeleteRows = false;
            this.gridOutputImage.AllowUserToResizeColumns = false;
            this.gridOutputImage.AllowUserToResizeRows = false;
            this.gridOutputImage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridOutputImage.BackgroundColor = System.Drawing.SystemColors.ButtonHighlight;
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle9.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle9.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            dataGridViewCellStyle9.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle9.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle9.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle9.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.gridOutputImage.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle9;
            this.gridOutputImage.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.gridOutputImage.GridColor = System.Drawing.Color.Black;
            this.gridOutputImage.Location = new System.Drawing.Point(12, 455);
            this.gridOutputImage.Name = "gridOutputImage";
            this.gridOutputImage.ReadOnly = true;
            this.gridOutputImage.RowHeadersVisible = false;
            this.gridOutputImage.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
            dataGridViewCellStyle10.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.gridOutputImage.RowsDefaultCellStyle = dataGridViewCellStyle10;
            this.gridOutputImage.RowTemplate.DefaultCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.gridOutputImage.RowTemplate.Height = 21;
            this.gridOutputImage.Size = new System.Drawing.Size(849, 71);
            this.gridOutputImage.TabIndex = 5;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 434);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(66, 12);
            this.label1.TabIndex = 4;
            this.label1.Text = "出力イメージ";
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.Color.Red;
            this.label2.Location = new System.Drawing.Point(33, 541);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(304, 12);
            this.label2.TabIndex = 6;
            this.label2.Text = "※再挿入する際は、挿入済みの表を削除後、挿入して下さい。";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbBaseName);
            this.groupBox1.Location = new System.Drawing.Point(260, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(260, 50);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "基本属性";
            // 
            // cmbBaseName
            // 
            this.cmbBaseName.DisplayMember = "InfoName";
            this.cmbBaseName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBaseName.FormattingEnabled = true;
            this.cmbBaseName.Items.AddRange(new object[] {
            "部品表",
            "部品集計表",
            "端子台表",
            "FromToリスト",
            "目次"});
            this.cmbBaseName.Location = new System.Drawing.Point(8, 20);
            this.cmbBaseName.Name = "cmbBaseName";
            this.cmbBaseName.Size = new System.Drawing.Size(243, 20);
            this.cmbBaseName.TabIndex = 5;
            this.cmbBaseName.ValueMember = "BaseID";
            this.cmbBaseName.SelectedIndexChanged += new System.EventHandler(this.cmbBaseName_SelectedIndexChanged);
            // 
            // FormCreateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(874, 573);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.gridOutputImage);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnInsert);
            this.Controls.Add(this.gboxTitleDirection);
            this.Controls.Add(this.gBox);
            this.Name = "FormCreateForm";
            this.Text = "帳票";
            this.Load += new System.EventHandler(this.FormCreateForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gridBefore)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridAfter)).EndInit();
            this.gBox.ResumeLayout(false);
            this.gboxTitleDirection.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridOutputImage)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox gboxTitleDirection;
        private System.Windows.Forms.RadioButton rdbDown;
        private System.Windows.Forms.RadioButton rdbUp;
        private System.Windows.Forms.Button btnInsert;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnDelALL;
        private System.Windows.Forms.ComboBox cmbOutput;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.DataGridView gridOutputImage;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmAftAttribute;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmAftTag;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmAftPrompt;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmAftWidth;
        private System.Windows.Forms.Label label2;

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbBaseName;

        private System.Windows.Forms.Button btnSingle;
    }
}
