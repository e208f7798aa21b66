namespace EVNETO.GUI
{
    partial class FormCheckResult
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        private void InitializeComponent()
        {
            this.gridResult = new System.Windows.Forms.DataGridView();
            this.Handle = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PageNodeId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Label = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.LocationNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Address = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Message = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Error = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridResult)).BeginInit();
            this.SuspendLayout();
            // 
            // gridResult
            // 
            this.gridResult.AllowUserToAddRows = false;
            this.gridResult.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.ColumnHeader;
            this.gridResult.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridResult.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Handle,
            this.PageNodeId,
            this.Label,
            this.LocationNo,
            this.Address,
            this.Message,
            this.Error});
            this.gridResult.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridResult.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.gridResult.Location = new System.Drawing.Point(0, 0);
            this.gridResult.Name = "gridResult";
            this.gridResult.ReadOnly = true;
            this.gridResult.RowHeadersVisible = false;
            this.gridResult.RowTemplate.Height = 21;
            this.gridResult.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridResult.Size = new System.Drawing.Size(333, 251);
            this.gridResult.TabIndex = 0;
            this.gridResult.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridResult_CellContentClick);
            this.gridResult.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridResult_CellDoubleClick);
            this.gridResult.BindingContextChanged += new System.EventHandler(this.gridResult_BindingContextChanged);
            // 
            // Handle
            // 
            this.Handle.DataPropertyName = "Handle";
            this.Handle.HeaderText = "Handle";
            this.Handle.Name = "Handle";
            this.Handle.ReadOnly = true;
            this.Handle.Visible = false;
            this.Handle.Width = 46;
            // 
            // PageNodeId
            // 
            this.PageNodeId.DataPropertyName = "PageNodeId";
            this.PageNodeId.HeaderText = "PageNodeId";
            this.PageNodeId.Name = "PageNodeId";
            this.PageNodeId.ReadOnly = true;
            this.PageNodeId.Visible = false;
            this.PageNodeId.Width = 71;
            // 
            // Label
            // 
            this.Label.DataPropertyName = "Label";
            this.Label.HeaderText = "器具番号";
            this.Label.Name = "Label";
            this.Label.ReadOnly = true;
            this.Label.Width = 78;
            // 
            // LocationNo
            // 
            this.LocationNo.DataPropertyName = "LocationNo";
            this.LocationNo.HeaderText = "ロケーション";
            this.LocationNo.Name = "LocationNo";
            this.LocationNo.ReadOnly = true;
            this.LocationNo.Visible = false;
            this.LocationNo.Width = 83;
            // 
            // Address
            // 
            this.Address.DataPropertyName = "Address";
            this.Address.HeaderText = "アドレス";
            this.Address.Name = "Address";
            this.Address.ReadOnly = true;
            this.Address.Width = 66;
            // 
            // Message
            // 
            this.Message.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Message.DataPropertyName = "Message";
            this.Message.HeaderText = "内容";
            this.Message.Name = "Message";
            this.Message.ReadOnly = true;
            this.Message.Width = 94;
            // 
            // Error
            // 
            this.Error.DataPropertyName = "Error";
            this.Error.HeaderText = "Error";
            this.Error.Name = "Error";
            this.Error.ReadOnly = true;
            this.Error.Visible = false;
            this.Error.Width = 55;
            // 
            // FormCheckResult
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(333, 251);
            this.Controls.Add(this.gridResult);
            this.Name = "FormCheckResult";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "整合性チェック結果";
            ((System.ComponentModel.ISupportInitialize)(this.gridResult)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView gridResult;
        private new System.Windows.Forms.DataGridViewTextBoxColumn Handle;
        private System.Windows.Forms.DataGridViewTextBoxColumn PageNodeId;
        private System.Windows.Forms.DataGridViewTextBoxColumn Label;
        private System.Windows.Forms.DataGridViewTextBoxColumn LocationNo;
        private System.Windows.Forms.DataGridViewTextBoxColumn Address;
        private System.Windows.Forms.DataGridViewTextBoxColumn Message;
        private System.Windows.Forms.DataGridViewTextBoxColumn Error;
    }
}
