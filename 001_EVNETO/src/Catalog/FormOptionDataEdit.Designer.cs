namespace EVNETO.Catalog
{
  partial class FormOptionDataEdit
  {
    /// <summary>
    /// 必要なデザイナー変数です。
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// 使用中のリソースをすべてクリーンアップします。
    /// </summary>
    /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows フォーム デザイナーで生成されたコード

    /// <summary>
    /// デザイナー サポートに必要なメソッドです。
    /// </summary>
    private void InitializeComponent()
    {
      this.gridOption = new System.Windows.Forms.DataGridView();
      this.cancelButtun = new System.Windows.Forms.Button();
      this.OKButtun = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.gridOption)).BeginInit();
      this.SuspendLayout();
      // 
      // gridOption
      // 
      this.gridOption.AllowUserToAddRows = false;
      this.gridOption.AllowUserToDeleteRows = false;
      this.gridOption.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.gridOption.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.gridOption.Location = new System.Drawing.Point(2, 2);
      this.gridOption.MultiSelect = false;
      this.gridOption.Name = "gridOption";
      this.gridOption.RowHeadersVisible = false;
      this.gridOption.RowTemplate.Height = 21;
      this.gridOption.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.gridOption.Size = new System.Drawing.Size(655, 367);
      this.gridOption.TabIndex = 0;
      this.gridOption.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.gridOption_CellBeginEdit);
      this.gridOption.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.gridOption_CellPainting);
      this.gridOption.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView1_KeyDown);
      // 
      // cancelButtun
      // 
      this.cancelButtun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.cancelButtun.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.cancelButtun.Location = new System.Drawing.Point(582, 375);
      this.cancelButtun.Name = "cancelButtun";
      this.cancelButtun.Size = new System.Drawing.Size(65, 25);
      this.cancelButtun.TabIndex = 2;
      this.cancelButtun.Text = "キャンセル";
      this.cancelButtun.UseVisualStyleBackColor = true;
      this.cancelButtun.Click += new System.EventHandler(this.cancelButtun_Click);
      // 
      // OKButtun
      // 
      this.OKButtun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.OKButtun.Location = new System.Drawing.Point(511, 375);
      this.OKButtun.Name = "OKButtun";
      this.OKButtun.Size = new System.Drawing.Size(65, 25);
      this.OKButtun.TabIndex = 1;
      this.OKButtun.Text = "確定";
      this.OKButtun.UseVisualStyleBackColor = true;
      this.OKButtun.Click += new System.EventHandler(this.OKButtun_Click);
      // 
      // FormOptionDataEdit
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.CancelButton = this.cancelButtun;
      this.ClientSize = new System.Drawing.Size(659, 412);
      this.Controls.Add(this.OKButtun);
      this.Controls.Add(this.cancelButtun);
      this.Controls.Add(this.gridOption);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.Name = "FormOptionDataEdit";
      this.Text = "付属品設定";
      this.Load += new System.EventHandler(this.FormSelectExcelSheetName_Load);
      ((System.ComponentModel.ISupportInitialize)(this.gridOption)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.DataGridView gridOption;
    private System.Windows.Forms.Button cancelButtun;
    private System.Windows.Forms.Button OKButtun;
  }
}
