namespace EVNETO.Command.Cable
{
    partial class FormEditCableSymbol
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
            this.components = new System.ComponentModel.Container();
            this.attributeSettingBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.btnCatalog = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.gridAtt = new System.Windows.Forms.DataGridView();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.chkAllAtt = new System.Windows.Forms.CheckBox();
            this.checkPrimary = new System.Windows.Forms.CheckBox();
            this.ClmIsDisplay = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ClmTag = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ClmPrompt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmTextString = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmHeight = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmTextStyle = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ClmLayer = new System.Windows.Forms.DataGridViewComboBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.attributeSettingBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridAtt)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCatalog
            // 
            this.btnCatalog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCatalog.Location = new System.Drawing.Point(12, 420);
            this.btnCatalog.Name = "btnCatalog";
            this.btnCatalog.Size = new System.Drawing.Size(94, 30);
            this.btnCatalog.TabIndex = 2;
            this.btnCatalog.Text = "カタログとリンク";
            this.btnCatalog.UseVisualStyleBackColor = true;
            this.btnCatalog.Click += new System.EventHandler(this.btnCatalog_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(191, 420);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(94, 30);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button2.Location = new System.Drawing.Point(209, -83);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(78, 30);
            this.button2.TabIndex = 12;
            this.button2.Text = "カタログ参照";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // gridAtt
            // 
            this.gridAtt.AllowUserToAddRows = false;
            this.gridAtt.AllowUserToDeleteRows = false;
            this.gridAtt.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridAtt.AutoGenerateColumns = false;
            this.gridAtt.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridAtt.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClmIsDisplay,
            this.ClmTag,
            this.ClmPrompt,
            this.ClmTextString,
            this.ClmHeight,
            this.ClmTextStyle,
            this.ClmLayer});
            this.gridAtt.DataSource = this.attributeSettingBindingSource;
            this.gridAtt.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.gridAtt.Location = new System.Drawing.Point(12, 12);
            this.gridAtt.Name = "gridAtt";
            this.gridAtt.RowHeadersVisible = false;
            this.gridAtt.RowTemplate.Height = 21;
            this.gridAtt.Size = new System.Drawing.Size(373, 380);
            this.gridAtt.TabIndex = 0;
            this.gridAtt.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridAtt_CellEnter);
            this.gridAtt.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.gridAtt_DataError);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(291, 420);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 30);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(34, 170);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(252, 77);
            this.label1.TabIndex = 99;
            this.label1.Text = "エラーメッセージ";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label1.Visible = false;
            // 
            // chkAllAtt
            // 
            this.chkAllAtt.AutoSize = true;
            this.chkAllAtt.Location = new System.Drawing.Point(14, 15);
            this.chkAllAtt.Name = "chkAllAtt";
            this.chkAllAtt.Size = new System.Drawing.Size(48, 16);
            this.chkAllAtt.TabIndex = 0;
            this.chkAllAtt.Text = "表示";
            this.chkAllAtt.UseVisualStyleBackColor = true;
            this.chkAllAtt.CheckedChanged += new System.EventHandler(this.chkAllAtt_CheckedChanged);
            // 
            // checkPrimary
            // 
            this.checkPrimary.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.checkPrimary.AutoSize = true;
            this.checkPrimary.Location = new System.Drawing.Point(14, 398);
            this.checkPrimary.Name = "checkPrimary";
            this.checkPrimary.Size = new System.Drawing.Size(66, 16);
            this.checkPrimary.TabIndex = 1;
            this.checkPrimary.Text = "プライマリ";
            this.checkPrimary.UseVisualStyleBackColor = true;
            // 
            // ClmIsDisplay
            // 
            this.ClmIsDisplay.DataPropertyName = "IsDisplay";
            this.ClmIsDisplay.HeaderText = "表示";
            this.ClmIsDisplay.Name = "ClmIsDisplay";
            this.ClmIsDisplay.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.ClmIsDisplay.Width = 50;
            // 
            // ClmTag
            // 
            this.ClmTag.DataPropertyName = "Tag";
            this.ClmTag.HeaderText = "属性";
            this.ClmTag.Name = "ClmTag";
            this.ClmTag.ReadOnly = true;
            this.ClmTag.Visible = false;
            // 
            // ClmPrompt
            // 
            this.ClmPrompt.DataPropertyName = "Prompt";
            this.ClmPrompt.HeaderText = "属性名";
            this.ClmPrompt.Name = "ClmPrompt";
            this.ClmPrompt.ReadOnly = true;
            // 
            // ClmTextString
            // 
            this.ClmTextString.DataPropertyName = "TextString";
            this.ClmTextString.HeaderText = "属性値";
            this.ClmTextString.Name = "ClmTextString";
            this.ClmTextString.Width = 150;
            // 
            // ClmHeight
            // 
            this.ClmHeight.DataPropertyName = "Height";
            this.ClmHeight.HeaderText = "高さ";
            this.ClmHeight.Name = "ClmHeight";
            this.ClmHeight.Width = 50;
            // 
            // ClmTextStyle
            // 
            this.ClmTextStyle.DataPropertyName = "TextStyle";
            this.ClmTextStyle.HeaderText = "文字スタイル";
            this.ClmTextStyle.Name = "ClmTextStyle";
            this.ClmTextStyle.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ClmTextStyle.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.ClmTextStyle.Visible = false;
            // 
            // ClmLayer
            // 
            this.ClmLayer.DataPropertyName = "Layer";
            this.ClmLayer.HeaderText = "画層";
            this.ClmLayer.Name = "ClmLayer";
            this.ClmLayer.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.ClmLayer.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.ClmLayer.Visible = false;
            this.ClmLayer.Width = 150;
            // 
            // FormEditCableSymbol
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(396, 462);
            this.Controls.Add(this.checkPrimary);
            this.Controls.Add(this.chkAllAtt);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.gridAtt);
            this.Controls.Add(this.btnCatalog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.button2);
            this.Name = "FormEditCableSymbol";
            this.Text = "属性編集";
            ((System.ComponentModel.ISupportInitialize)(this.attributeSettingBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridAtt)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button btnCatalog;
        private System.Windows.Forms.BindingSource attributeSettingBindingSource;
        private System.Windows.Forms.DataGridView gridAtt;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkAllAtt;
        private System.Windows.Forms.CheckBox checkPrimary;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ClmIsDisplay;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ClmTag;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmPrompt;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmTextString;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmHeight;
        private System.Windows.Forms.DataGridViewComboBoxColumn ClmTextStyle;
        private System.Windows.Forms.DataGridViewComboBoxColumn ClmLayer;
    }
}
