using System.Windows.Forms;

namespace EVNETO.GUI
{
    partial class FormEditDataBase
    {
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnRegist;
        private System.Windows.Forms.DataGridView gridDatabase;
        private System.Windows.Forms.RadioButton rdbStandard;
        private System.Windows.Forms.RadioButton rdbFamily;
        private System.Windows.Forms.RadioButton rdbDrawKind;
        private System.Windows.Forms.RadioButton rdbComment;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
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
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnRegist = new System.Windows.Forms.Button();
            this.gridDatabase = new System.Windows.Forms.DataGridView();
            this.rdbStandard = new System.Windows.Forms.RadioButton();
            this.rdbFamily = new System.Windows.Forms.RadioButton();
            this.rdbDrawKind = new System.Windows.Forms.RadioButton();
            this.rdbComment = new System.Windows.Forms.RadioButton();
            ((System.ComponentModel.ISupportInitialize)(this.gridDatabase)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(321, 359);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(84, 28);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "終了";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnRegist
            // 
            this.btnRegist.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRegist.Enabled = false;
            this.btnRegist.Location = new System.Drawing.Point(321, 325);
            this.btnRegist.Name = "btnRegist";
            this.btnRegist.Size = new System.Drawing.Size(84, 28);
            this.btnRegist.TabIndex = 5;
            this.btnRegist.Text = "登録";
            this.btnRegist.UseVisualStyleBackColor = true;
            this.btnRegist.Click += new System.EventHandler(this.btnRegist_Click);
            // 
            // gridDatabase
            // 
            this.gridDatabase.AllowDrop = true;
            this.gridDatabase.AllowUserToResizeRows = false;
            this.gridDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gridDatabase.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridDatabase.Location = new System.Drawing.Point(12, 12);
            this.gridDatabase.Name = "gridDatabase";
            this.gridDatabase.RowHeadersWidth = 20;
            this.gridDatabase.RowTemplate.Height = 21;
            this.gridDatabase.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridDatabase.Size = new System.Drawing.Size(303, 375);
            this.gridDatabase.TabIndex = 0;
            this.gridDatabase.CellValidating += new System.Windows.Forms.DataGridViewCellValidatingEventHandler(this.gridDatabase_CellValidating);
            this.gridDatabase.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridDatabase_CellValueChanged);
            this.gridDatabase.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.gridDatabase_RowsAdded);
            this.gridDatabase.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.gridDatabase_RowsRemoved);
            this.gridDatabase.KeyDown += new System.Windows.Forms.KeyEventHandler(this.gridDatabase_KeyDown);
            // 
            // rdbStandard
            // 
            this.rdbStandard.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rdbStandard.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbStandard.Location = new System.Drawing.Point(321, 12);
            this.rdbStandard.Name = "rdbStandard";
            this.rdbStandard.Size = new System.Drawing.Size(84, 28);
            this.rdbStandard.TabIndex = 1;
            this.rdbStandard.TabStop = true;
            this.rdbStandard.Tag = "M_StandardList";
            this.rdbStandard.Text = "グループ";
            this.rdbStandard.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbStandard.UseVisualStyleBackColor = true;
            this.rdbStandard.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // rdbFamily
            // 
            this.rdbFamily.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rdbFamily.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbFamily.Location = new System.Drawing.Point(321, 46);
            this.rdbFamily.Name = "rdbFamily";
            this.rdbFamily.Size = new System.Drawing.Size(84, 28);
            this.rdbFamily.TabIndex = 2;
            this.rdbFamily.TabStop = true;
            this.rdbFamily.Tag = "M_FamilyList";
            this.rdbFamily.Text = "文字記号";
            this.rdbFamily.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbFamily.UseVisualStyleBackColor = true;
            this.rdbFamily.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // rdbDrawKind
            // 
            this.rdbDrawKind.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rdbDrawKind.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbDrawKind.Location = new System.Drawing.Point(321, 80);
            this.rdbDrawKind.Name = "rdbDrawKind";
            this.rdbDrawKind.Size = new System.Drawing.Size(84, 28);
            this.rdbDrawKind.TabIndex = 3;
            this.rdbDrawKind.TabStop = true;
            this.rdbDrawKind.Tag = "M_DrawingKindList";
            this.rdbDrawKind.Text = "図面種別";
            this.rdbDrawKind.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbDrawKind.UseVisualStyleBackColor = true;
            this.rdbDrawKind.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // rdbComment
            // 
            this.rdbComment.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.rdbComment.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbComment.Location = new System.Drawing.Point(321, 114);
            this.rdbComment.Name = "rdbComment";
            this.rdbComment.Size = new System.Drawing.Size(84, 28);
            this.rdbComment.TabIndex = 4;
            this.rdbComment.TabStop = true;
            this.rdbComment.Tag = "M_CommentList";
            this.rdbComment.Text = "コメント";
            this.rdbComment.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbComment.UseVisualStyleBackColor = true;
            this.rdbComment.CheckedChanged += new System.EventHandler(this.rdb_CheckedChanged);
            // 
            // FormEditDataBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(417, 399);
            this.Controls.Add(this.rdbStandard);
            this.Controls.Add(this.rdbFamily);
            this.Controls.Add(this.rdbDrawKind);
            this.Controls.Add(this.rdbComment);
            this.Controls.Add(this.gridDatabase);
            this.Controls.Add(this.btnRegist);
            this.Controls.Add(this.btnCancel);
            this.Name = "FormEditDataBase";
            this.Text = "マスター";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormEditDataBase_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.gridDatabase)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
