namespace EVNETO.GUI
{
    partial class XrefSymbolControl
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
            this.clmPage = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmAddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmKind = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmContact = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmMaker = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clmCatalogNo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.gridXref)).BeginInit();
            this.SuspendLayout();
            // 
            // gridXref
            // 
            this.gridXref.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clmPage,
            this.clmAddress,
            this.clmKind,
            this.clmContact,
            this.clmMaker,
            this.clmCatalogNo});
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
            // clmKind
            // 
            this.clmKind.HeaderText = "親子";
            this.clmKind.Name = "clmKind";
            this.clmKind.ReadOnly = true;
            this.clmKind.Width = 50;
            // 
            // clmContact
            // 
            this.clmContact.HeaderText = "接点";
            this.clmContact.Name = "clmContact";
            this.clmContact.ReadOnly = true;
            this.clmContact.Width = 80;
            // 
            // clmMaker
            // 
            this.clmMaker.HeaderText = "メーカー";
            this.clmMaker.Name = "clmMaker";
            this.clmMaker.ReadOnly = true;
            this.clmMaker.Width = 100;
            // 
            // clmCatalogNo
            // 
            this.clmCatalogNo.HeaderText = "型番";
            this.clmCatalogNo.Name = "clmCatalogNo";
            this.clmCatalogNo.ReadOnly = true;
            this.clmCatalogNo.Width = 120;
            // 
            // XrefSymbolControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.gridXref);
            this.Name = "XrefSymbolControl";
            this.Size = new System.Drawing.Size(500, 300);
            ((System.ComponentModel.ISupportInitialize)(this.gridXref)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.DataGridView gridXref;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmPage;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmAddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmKind;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmContact;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmMaker;
        private System.Windows.Forms.DataGridViewTextBoxColumn clmCatalogNo;
    }
}
