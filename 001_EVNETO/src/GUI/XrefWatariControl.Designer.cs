namespace EVNETO.GUI
{
    partial class XrefWatariControl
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
            this.gridXref = new System.Windows.Forms.DataGridView();
            this.clmDeparture = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmPage = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmDescription = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridXref)).BeginInit();
            this.SuspendLayout();
            // 
            // gridXref
            // 
            this.gridXref.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clmDeparture,
            this.clmPage,
            this.clmAddress,
            this.clmDescription});
            this.gridXref.AllowUserToAddRows = false;
            this.gridXref.AllowUserToDeleteRows = false;
            this.gridXref.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridXref.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridXref.Location = new System.Drawing.Point(0, 0);
            this.gridXref.MultiSelect = false;
            this.gridXref.Name = "gridXref";
            this.gridXref.ReadOnly = true;
            this.gridXref.RowHeadersVisible = false;
            this.gridXref.RowTemplate.Height = 21;
            this.gridXref.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridXref.Size = new System.Drawing.Size(500, 300);
            this.gridXref.TabIndex = 0;
            this.gridXref.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridXref_CellDoubleClick);
            // 
            // clmDeparture
            // 
            this.clmDeparture.HeaderText = "発着";
            this.clmDeparture.Name = "clmDeparture";
            this.clmDeparture.ReadOnly = true;
            this.clmDeparture.Width = 50;
            // 
            // clmPage
            // 
            this.clmPage.HeaderText = "ページ";
            this.clmPage.Name = "clmPage";
            this.clmPage.ReadOnly = true;
            this.clmPage.Width = 60;
            // 
            // clmAddress
            // 
            this.clmAddress.HeaderText = "アドレス";
            this.clmAddress.Name = "clmAddress";
            this.clmAddress.ReadOnly = true;
            this.clmAddress.Width = 80;
            // 
            // clmDescription
            // 
            this.clmDescription.HeaderText = "説明";
            this.clmDescription.Name = "clmDescription";
            this.clmDescription.ReadOnly = true;
            this.clmDescription.Width = 200;
            // 
            // XrefWatariControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.gridXref);
            this.Name = "XrefWatariControl";
            this.Size = new System.Drawing.Size(500, 300);
            ((System.ComponentModel.ISupportInitialize)(this.gridXref)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.DataGridView gridXref;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmDeparture;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmPage;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmDescription;
    }
}
