using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace EVNETO.Command.PatternBox
{
    public class FormSpecHolder : EVNETO.GUI.FormBase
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
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.gbPropertyName = new System.Windows.Forms.GroupBox();
            this.btnDeleteProperty = new System.Windows.Forms.Button();
            this.btnEditProperty = new System.Windows.Forms.Button();
            this.btnCopyProperty = new System.Windows.Forms.Button();
            this.lbPropertyName = new System.Windows.Forms.ListBox();
            this.btnAddProperty = new System.Windows.Forms.Button();
            this.gbSymbolSegment = new System.Windows.Forms.GroupBox();
            this.btnEditSymbolSegment = new System.Windows.Forms.Button();
            this.dgvAttribute = new System.Windows.Forms.DataGridView();
            this.lbSymbolSegment = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbPattern = new System.Windows.Forms.ComboBox();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnEdit = new System.Windows.Forms.Button();
            this.gbPropertyName.SuspendLayout();
            this.gbSymbolSegment.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAttribute)).BeginInit();
            this.SuspendLayout();
            // 
            // gbPropertyName
            // 
            this.gbPropertyName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.gbPropertyName.Controls.Add(this.btnDeleteProperty);
            this.gbPropertyName.Controls.Add(this.btnEditProperty);
            this.gbPropertyName.Controls.Add(this.btnCopyProperty);
            this.gbPropertyName.Controls.Add(this.lbPropertyName);
            this.gbPropertyName.Controls.Add(this.btnAddProperty);
            this.gbPropertyName.Location = new System.Drawing.Point(12, 42);
            this.gbPropertyName.Name = "gbPropertyName";
            this.gbPropertyName.Size = new System.Drawing.Size(168, 370);
            this.gbPropertyName.TabIndex = 3;
            this.gbPropertyName.TabStop = false;
            this.gbPropertyName.Text = "プロパティ名";
            // 
            // btnDeleteProperty
            // 
            this.btnDeleteProperty.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnDeleteProperty.Location = new System.Drawing.Point(87, 336);
            this.btnDeleteProperty.Name = "btnDeleteProperty";
            this.btnDeleteProperty.Size = new System.Drawing.Size(75, 22);
            this.btnDeleteProperty.TabIndex = 10;
            this.btnDeleteProperty.Text = "削除";
            this.btnDeleteProperty.UseVisualStyleBackColor = true;
            this.btnDeleteProperty.Click += new System.EventHandler(this.btnDeleteProperty_Click);
            // 
            // btnEditProperty
            // 
            this.btnEditProperty.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnEditProperty.Location = new System.Drawing.Point(87, 308);
            this.btnEditProperty.Name = "btnEditProperty";
            this.btnEditProperty.Size = new System.Drawing.Size(75, 22);
            this.btnEditProperty.TabIndex = 2;
            this.btnEditProperty.Text = "変更";
            this.btnEditProperty.UseVisualStyleBackColor = true;
            this.btnEditProperty.Click += new System.EventHandler(this.btnEditProperty_Click);
            // 
            // btnCopyProperty
            // 
            this.btnCopyProperty.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCopyProperty.Location = new System.Drawing.Point(6, 336);
            this.btnCopyProperty.Name = "btnCopyProperty";
            this.btnCopyProperty.Size = new System.Drawing.Size(75, 22);
            this.btnCopyProperty.TabIndex = 9;
            this.btnCopyProperty.Text = "複写";
            this.btnCopyProperty.UseVisualStyleBackColor = true;
            this.btnCopyProperty.Click += new System.EventHandler(this.btnCopyProperty_Click);
            // 
            // lbPropertyName
            // 
            this.lbPropertyName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.lbPropertyName.FormattingEnabled = true;
            this.lbPropertyName.ItemHeight = 12;
            this.lbPropertyName.Location = new System.Drawing.Point(6, 18);
            this.lbPropertyName.Name = "lbPropertyName";
            this.lbPropertyName.Size = new System.Drawing.Size(156, 280);
            this.lbPropertyName.TabIndex = 0;
            this.lbPropertyName.SelectedIndexChanged += new System.EventHandler(this.lbPropertyName_SelectedIndexChanged);
            // 
            // btnAddProperty
            // 
            this.btnAddProperty.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAddProperty.Location = new System.Drawing.Point(6, 308);
            this.btnAddProperty.Name = "btnAddProperty";
            this.btnAddProperty.Size = new System.Drawing.Size(75, 22);
            this.btnAddProperty.TabIndex = 1;
            this.btnAddProperty.Text = "追加";
            this.btnAddProperty.UseVisualStyleBackColor = true;
            this.btnAddProperty.Click += new System.EventHandler(this.btnAddProperty_Click);
            // 
            // gbSymbolSegment
            // 
            this.gbSymbolSegment.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gbSymbolSegment.Controls.Add(this.btnEditSymbolSegment);
            this.gbSymbolSegment.Controls.Add(this.dgvAttribute);
            this.gbSymbolSegment.Controls.Add(this.lbSymbolSegment);
            this.gbSymbolSegment.Location = new System.Drawing.Point(186, 42);
            this.gbSymbolSegment.Name = "gbSymbolSegment";
            this.gbSymbolSegment.Size = new System.Drawing.Size(522, 370);
            this.gbSymbolSegment.TabIndex = 4;
            this.gbSymbolSegment.TabStop = false;
            this.gbSymbolSegment.Text = "シンボル/線番";
            // 
            // btnEditSymbolSegment
            // 
            this.btnEditSymbolSegment.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnEditSymbolSegment.Location = new System.Drawing.Point(6, 308);
            this.btnEditSymbolSegment.Name = "btnEditSymbolSegment";
            this.btnEditSymbolSegment.Size = new System.Drawing.Size(75, 22);
            this.btnEditSymbolSegment.TabIndex = 3;
            this.btnEditSymbolSegment.Text = "変更";
            this.btnEditSymbolSegment.UseVisualStyleBackColor = true;
            this.btnEditSymbolSegment.Click += new System.EventHandler(this.btnEditSymbolSegment_Click);
            // 
            // dgvAttribute
            // 
            this.dgvAttribute.AllowUserToAddRows = false;
            this.dgvAttribute.AllowUserToDeleteRows = false;
            this.dgvAttribute.AllowUserToResizeRows = false;
            this.dgvAttribute.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvAttribute.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvAttribute.ColumnHeadersVisible = false;
            this.dgvAttribute.Location = new System.Drawing.Point(168, 18);
            this.dgvAttribute.Name = "dgvAttribute";
            this.dgvAttribute.RowHeadersVisible = false;
            this.dgvAttribute.RowTemplate.Height = 21;
            this.dgvAttribute.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvAttribute.Size = new System.Drawing.Size(348, 340);
            this.dgvAttribute.TabIndex = 2;
            this.dgvAttribute.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dgvAttribute_CellPainting);
            this.dgvAttribute.CellValidated += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvAttribute_CellValidated);
            // 
            // lbSymbolSegment
            // 
            this.lbSymbolSegment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)));
            this.lbSymbolSegment.FormattingEnabled = true;
            this.lbSymbolSegment.ItemHeight = 12;
            this.lbSymbolSegment.Location = new System.Drawing.Point(6, 18);
            this.lbSymbolSegment.Name = "lbSymbolSegment";
            this.lbSymbolSegment.Size = new System.Drawing.Size(156, 280);
            this.lbSymbolSegment.TabIndex = 1;
            this.lbSymbolSegment.SelectedIndexChanged += new System.EventHandler(this.lbSymbolSegment_SelectedIndexChanged);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOK.Location = new System.Drawing.Point(633, 426);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 22);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "終了";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "パターン：";
            // 
            // cmbPattern
            // 
            this.cmbPattern.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbPattern.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPattern.FormattingEnabled = true;
            this.cmbPattern.Location = new System.Drawing.Point(64, 8);
            this.cmbPattern.Name = "cmbPattern";
            this.cmbPattern.Size = new System.Drawing.Size(563, 20);
            this.cmbPattern.TabIndex = 1;
            this.cmbPattern.TextChanged += new System.EventHandler(this.cmbPattern_TextChanged);
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSave.Location = new System.Drawing.Point(12, 426);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 22);
            this.btnSave.TabIndex = 5;
            this.btnSave.Text = "保存";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnEdit.Location = new System.Drawing.Point(633, 7);
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(75, 22);
            this.btnEdit.TabIndex = 2;
            this.btnEdit.Text = "編集";
            this.btnEdit.UseVisualStyleBackColor = true;
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // FormSpecHolder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(720, 461);
            this.Controls.Add(this.btnEdit);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.cmbPattern);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.gbSymbolSegment);
            this.Controls.Add(this.gbPropertyName);
            this.Name = "FormSpecHolder";
            this.Text = "スペックホルダ設定";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSpecHolder_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormSpecHolder_FormClosed);
            this.gbPropertyName.ResumeLayout(false);
            this.gbSymbolSegment.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvAttribute)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        protected string PreviousPatternFile { get; set; }
        protected bool UpdatingDgvAttribute { get; set; }
        protected bool Edited { get; set; }

        protected static EVNETO.Common.Utility.CommandDisabler _cmdDisabler = null;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public FormSpecHolder()
        {
            StartCommandDisabler();

            InitializeComponent();

            PreviousPatternFile = "";
            UpdatingDgvAttribute = false;
            Edited = false;

            InitControls();
        }

        /// <summary>
        /// 画面の初期化
        /// </summary>
        protected void InitControls()
        {
            try
            {
                dgvAttribute.AutoGenerateColumns = false;
                dgvAttribute.RowHeadersVisible = true;

                // 列スタイルを設定
                DataGridViewTextBoxColumn _columnText = new DataGridViewTextBoxColumn();
                dgvAttribute.Columns.Add(_columnText);

                foreach (var _Box in Common.IJEApp.ExtendApplication.SpecHolderManager.PatternBoxes)
                {
                    cmbPattern.Items.Add(_Box.Value.PatternBoxName);
                }
                cmbPattern.SelectedIndex = -1;

                ChangeEditable(false);
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        private void dgvAttribute_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            try
            {
                // 行ヘッダーのセルは背景と内容のみ描画する
                if (e.ColumnIndex < 0 && e.RowIndex >= 0)
                {
                    e.PaintBackground(e.CellBounds, false);
                    e.Paint(e.CellBounds, DataGridViewPaintParts.ContentForeground);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        protected static readonly string MB_MESSAGE_01 = "プロパティ名が選択されていません。";
        protected static readonly string MB_MESSAGE_02 = "編集結果を保存しますか？";
        protected static readonly string MB_MESSAGE_03 = "保存しました。";
        protected static readonly string MB_MESSAGE_04 = "保存に失敗しました。";
        protected static readonly string MB_MESSAGE_05 = "{0}を削除しますか？";

        /// <summary>
        /// 追加ボタンのクリック(プロパティ追加フォーム起動)
        /// </summary>
        private void btnAddProperty_Click(object sender, EventArgs e)
        {
            try
            {
                if (cmbPattern.SelectedIndex < 0)
                {
                    Common.Interaction.Message.Warning(MB_MESSAGE_01);
                    return;
                }

                FormSpecHolderProperty _formSpecHolderProp = new EVNETO.Command.PatternBox.FormSpecHolderProperty(
                    FormSpecHolderProperty.FORM_TYPE.FORM_TYPE_PROP_ADD, cmbPattern.Text, "", "");
                if (_formSpecHolderProp.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                CmdSpecHolder.AddPropertyName(cmbPattern.Text, _formSpecHolderProp.PropertyName1);
                UpdatePropertyNameListBox(_formSpecHolderProp.PropertyName1);
                Edited = true;
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }


        /// <summary>
        /// 変更ボタンのクリック(プロパティ変更フォーム起動)
        /// </summary>
        private void btnEditProperty_Click(object sender, EventArgs e)
        {
            try
            {
                if (cmbPattern.SelectedIndex < 0)
                {
                    Common.Interaction.Message.Warning(MB_MESSAGE_01);
                    return;
                }

                PatternBox _patternBox = Common.IJEApp.ExtendApplication.SpecHolderManager[cmbPattern.Text];
                if (_patternBox == null)
                {
                    return;
                }

                FormSpecHolderProperty _formSpecHolderProp = new EVNETO.Command.PatternBox.FormSpecHolderProperty(
                    FormSpecHolderProperty.FORM_TYPE.FORM_TYPE_PROP_EDIT, cmbPattern.Text, lbPropertyName.Text, lbPropertyName.Text);
                if (_formSpecHolderProp.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                Dictionary<string, PropertyName> _alteresPropNames = new Dictionary<string, PropertyName>();
                foreach (var _keyValue in _patternBox.PropertyNames)
                {
                    if (_keyValue.Key == lbPropertyName.Text)
                    {
                        _alteresPropNames.Add(_formSpecHolderProp.PropertyName2, _keyValue.Value);
                    }
                    else
                    {
                        _alteresPropNames.Add(_keyValue.Key, _keyValue.Value);
                    }
                }
                _patternBox.PropertyNames.Clear();
                foreach (var _alterKeyValue in _alteresPropNames)
                {
                    _patternBox.PropertyNames.Add(new KeyValuePair<string, PropertyName>(_alterKeyValue.Key, _alterKeyValue.Value));
                }

                UpdatePropertyNameListBox(_formSpecHolderProp.PropertyName2);
                Edited = true;
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        /// <summary>
        /// 複写ボタンのクリック(プロパティ複写フォーム起動)
        /// </summary>
        private void btnCopyProperty_Click(object sender, EventArgs e)
        {
            try
            {
                if (cmbPattern.SelectedIndex < 0)
                {
                    Common.Interaction.Message.Warning(MB_MESSAGE_01);
                    return;
                }

                PatternBox _patternBox = Common.IJEApp.ExtendApplication.SpecHolderManager[cmbPattern.Text];
                if (_patternBox == null)
                {
                    return;
                }

                FormSpecHolderProperty _formSpecHolderProp = new EVNETO.Command.PatternBox.FormSpecHolderProperty(
                    FormSpecHolderProperty.FORM_TYPE.FORM_TYPE_PROP_COPY, cmbPattern.Text, lbPropertyName.Text, lbPropertyName.Text);
                if (_formSpecHolderProp.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                PropertyName _newPoperty = Common.IJEApp.ExtendApplication.SpecHolderManager[cmbPattern.Text][lbPropertyName.Text];
                if (_newPoperty != null)
                {
                    _patternBox.Add(_formSpecHolderProp.PropertyName2, _newPoperty);
                    UpdatePropertyNameListBox(_formSpecHolderProp.PropertyName2);
                }

                Edited = true;
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        /// <summary>
        /// 削除ボタンのクリック(プロパティ削除)
        /// </summary>
        private void btnDeleteProperty_Click(object sender, EventArgs e)
        {
            try
            {
                if (cmbPattern.SelectedIndex < 0)
                {
                    Common.Interaction.Message.Warning(MB_MESSAGE_01);
                    return;
                }

                PatternBox _patternBox = Common.IJEApp.ExtendApplication.SpecHolderManager[cmbPattern.Text];
                if (_patternBox == null)
                {
                    return;
                }

                if (Common.Interaction.Message.YesNo(string.Format(MB_MESSAGE_05, lbPropertyName.Text)) != DialogResult.Yes)
                {
                    return;
                }

                _patternBox.Remove(lbPropertyName.Text);
                int _idx = lbPropertyName.SelectedIndex;
                UpdatePropertyNameListBox("");

                if (lbPropertyName.Items.Count > _idx)
                {
                    lbPropertyName.SelectedIndex = _idx;
                }
                else
                {
                    lbPropertyName.SelectedIndex = _idx - 1;
                }

                if (lbPropertyName.SelectedIndex < 0)
                {
                    UpdateSymbolListBox();
                }

                Edited = true;
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        private void btnEditSymbolSegment_Click(object sender, EventArgs e)
        {
            try
            {
                FormSpecHolderProperty _formSpecHolderProp = new EVNETO.Command.PatternBox.FormSpecHolderProperty(
                    FormSpecHolderProperty.FORM_TYPE.FORM_TYPE_SYBL_EDIT, cmbPattern.Text, lbSymbolSegment.Text, lbSymbolSegment.Text);
                if (_formSpecHolderProp.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                PropertyName _property = Common.IJEApp.ExtendApplication.SpecHolderManager[cmbPattern.Text][lbPropertyName.Text];
                if (_property == null)
                {
                    return;
                }
                SymbolSegmentList _symbolSegment = lbSymbolSegment.SelectedItem as SymbolSegmentList;
                if (_symbolSegment == null)
                {
                    return;
                }
                foreach (var _patSymbolKeyValue in _property.PatternSymbols)
                {
                    if (_patSymbolKeyValue.Key == _symbolSegment.ID)
                    {
                        _patSymbolKeyValue.Value.DisplayName = _formSpecHolderProp.PropertyName2;
                        break;
                    }
                }

                UpdateSymbolListBox();
                Edited = true;
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        public void ChangeEditable(bool enable)
        {
            try
            {
                gbPropertyName.Enabled = enable;
                gbSymbolSegment.Enabled = enable;
                btnSave.Enabled = enable;
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }
        /// <summary>
        /// 編集ボタンのクリック(スペックホルダ編集モード起動)
        /// </summary>
        private void btnEdit_Click(object sender, EventArgs e)
        {
            try
            {
                if (cmbPattern.SelectedIndex < 0)
                {
                    return;
                }

                if (!CmdPatternBox.ExistsPatternFile(cmbPattern.Text))
                {
                    return;
                }

                EndCommandDisabler();

                string _nextPatternFile = System.IO.Path.GetFullPath(CmdPatternBox.GetPatternFile(cmbPattern.Text)).ToLower();
                if (CmdSpecHolder.OpenPatternFile(_nextPatternFile, PreviousPatternFile))
                {
                    PreviousPatternFile = _nextPatternFile;
                }

                StartCommandDisabler();

                UpdatePropertyNameListBox("");

                if (lbPropertyName.Items.Count > 0)
                {
                    lbPropertyName.SelectedIndex = 0;
                }

                ChangeEditable(true);
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        private void cmbPattern_TextChanged(object sender, EventArgs e)
        {
            try
            {
                ChangeEditable(false);
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        private void FormSpecHolder_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                EndCommandDisabler();

                CmdSpecHolder.BackSpecHolderMode(PreviousPatternFile);

                Edited = false;
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        protected void StartCommandDisabler()
        {
            if (_cmdDisabler == null)
            {
                _cmdDisabler = new Common.Utility.CommandDisabler();

                _cmdDisabler.AddAllowCommand("SetSpecHolderHighlight");
                _cmdDisabler.AddAllowCommand("ZOOM");
                _cmdDisabler.AddAllowCommand("PAN");
                _cmdDisabler.AddAllowCommand("QUIT");
            }
        }

        protected void EndCommandDisabler()
        {
            if (_cmdDisabler != null)
            {
                _cmdDisabler.Dispose();
                _cmdDisabler = null;
            }
        }


        private void lbPropertyName_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateSymbolListBox();
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        public void UpdatePropertyNameListBox(string selectedItem)
        {
            try
            {
                lbPropertyName.BeginUpdate();

                lbPropertyName.Items.Clear();

                PatternBox _patternBox = Common.IJEApp.ExtendApplication.SpecHolderManager[cmbPattern.Text];
                if (_patternBox != null)
                {
                    foreach (var _nameKeyValue in _patternBox.PropertyNames)
                    {
                        lbPropertyName.Items.Add(_nameKeyValue.Key);
                    }
                }

                if (string.IsNullOrEmpty(selectedItem))
                {
                    UpdateSymbolListBox();
                    UpdateAttributeDataGridView();
                }
                else
                {
                    lbPropertyName.SelectedItem = selectedItem;
                }
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
            finally
            {
                lbPropertyName.EndUpdate();
            }
        }

        public void UpdateSymbolListBox()
        {
            try
            {
                lbSymbolSegment.BeginUpdate();

                if (lbPropertyName.SelectedIndex < 0)
                {
                    lbSymbolSegment.DataSource = null;
                    lbSymbolSegment.SelectedIndex = -1;
                    return;
                }

                SortedDictionary<int, PatternSymbol> _patternSymbols = new SortedDictionary<int, PatternSymbol>();
                PropertyName _property = Common.IJEApp.ExtendApplication.SpecHolderManager[cmbPattern.Text][lbPropertyName.Text];
                if (_property != null)
                {
                    foreach (var _symbolSegKeyValue in _property.PatternSymbols)
                    {
                        _patternSymbols.Add(_symbolSegKeyValue.Key, _symbolSegKeyValue.Value);
                    }
                }

                List<SymbolSegmentList> _symbolSegList = new List<SymbolSegmentList>();
                foreach (var _symbolSegKeyValue in _patternSymbols)
                {
                    _symbolSegList.Add(new SymbolSegmentList(_symbolSegKeyValue.Key, _symbolSegKeyValue.Value.DisplayName));
                }

                BindingSource _bindSource = new BindingSource();
                _bindSource.DataSource = _symbolSegList;
                lbSymbolSegment.DisplayMember = "DisplayName";
                lbSymbolSegment.DataSource = _bindSource;
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
            finally
            {
                lbSymbolSegment.EndUpdate();
            }
        }

        public void UpdateAttributeDataGridView()
        {
            try
            {
                UpdatingDgvAttribute = true;

                if (lbSymbolSegment.SelectedIndex < 0)
                {
                    dgvAttribute.Rows.Clear();
                    return;
                }

                SymbolSegmentList _symbolSegment = lbSymbolSegment.SelectedItem as SymbolSegmentList;
                if (_symbolSegment != null)
                {
                    List<Common.Attribute.AttributeField> _attFields = new List<Common.Attribute.AttributeField>();

                    PatternSymbol _patternSymbols = Common.IJEApp.ExtendApplication.SpecHolderManager[cmbPattern.Text][lbPropertyName.Text][_symbolSegment.ID];
                    if (_patternSymbols != null)
                    {
                        _attFields = _patternSymbols.AttributeFields;
                    }

                    dgvAttribute.Rows.Clear();
                    if (_attFields.Count > 0)
                    {
                        dgvAttribute.Rows.Add(_attFields.Count);
                        dgvAttribute.EnableHeadersVisualStyles = false;
                        dgvAttribute.RowHeadersDefaultCellStyle.BackColor =
                            Color.FromKnownColor(KnownColor.Control);
                        dgvAttribute.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToAllHeaders;
                        dgvAttribute.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                        dgvAttribute.Columns[0].MinimumWidth = 100;

                        for (int i = 0; i < _attFields.Count; ++i)
                        {
                            dgvAttribute.Rows[i].HeaderCell.Value = string.IsNullOrEmpty(_attFields[i].Prompt) ?
                                _attFields[i].Tag : _attFields[i].Prompt;
                            dgvAttribute[0, i].Value = _attFields[i].TextString;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
            finally
            {
                UpdatingDgvAttribute = false;
            }
        }
        private void lbSymbolSegment_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                UpdateAttributeDataGridView();

                if (lbSymbolSegment.SelectedIndex >= 0)
                {
                    SymbolSegmentList _symbolSegment = lbSymbolSegment.SelectedItem as SymbolSegmentList;
                    if (_symbolSegment != null)
                    {
                        Valrolio.Quavirel.ApplicationServices.Document _thisDoc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                        _thisDoc.Window.Focus();
                        _thisDoc.SendStringToExecute("SetSpecHolderHighlight\n", true, false, false);
                        _thisDoc.SendStringToExecute(_symbolSegment.ID.ToString() + "\n", true, false, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        private void dgvAttribute_CellValidated(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (!UpdatingDgvAttribute)
                {
                    SymbolSegmentList _symbolSegment = lbSymbolSegment.SelectedItem as SymbolSegmentList;
                    if (_symbolSegment != null)
                    {
                        List<Common.Attribute.AttributeField> _attFields = new List<Common.Attribute.AttributeField>();

                        PatternSymbol _patternSymbols = Common.IJEApp.ExtendApplication.SpecHolderManager[cmbPattern.Text][lbPropertyName.Text][_symbolSegment.ID];
                        if (_patternSymbols != null)
                        {
                            if (_patternSymbols.AttributeFields[e.RowIndex].TextString !=
                                (dgvAttribute[e.ColumnIndex, e.RowIndex].Value as string))
                            {
                                _patternSymbols.AttributeFields[e.RowIndex].TextString =
                                    dgvAttribute[e.ColumnIndex, e.RowIndex].Value as string;
                                Edited = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (!Common.IJEApp.ExtendApplication.SpecHolderManager.SaveDb())
                {
                    Common.Interaction.Message.Error(MB_MESSAGE_04);
                    return;
                }
                Common.Interaction.Message.Information(MB_MESSAGE_03);
                Edited = false;
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        private void FormSpecHolder_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (Edited)
                {
                    DialogResult _result = Common.Interaction.Message.YesNoCancel(MB_MESSAGE_02);
                    if (_result == DialogResult.Yes)
                    {
                        if (!Common.IJEApp.ExtendApplication.SpecHolderManager.SaveDb())
                        {
                            Common.Interaction.Message.Error(MB_MESSAGE_04);
                            e.Cancel = true;
                            return;
                        }
                        Edited = false;
                    }
                    else if (_result == DialogResult.No)
                    {
                        Common.IJEApp.ExtendApplication.SpecHolderManager.LoadDb();
                        Edited = false;
                    }
                    else if (_result == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "スペックホルダ", ex.Message });
            }
        }

        private System.Windows.Forms.GroupBox gbPropertyName;
        private System.Windows.Forms.ListBox lbPropertyName;
        private System.Windows.Forms.GroupBox gbSymbolSegment;
        private System.Windows.Forms.ListBox lbSymbolSegment;
        private System.Windows.Forms.Button btnEditProperty;
        private System.Windows.Forms.Button btnAddProperty;
        private System.Windows.Forms.DataGridView dgvAttribute;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbPattern;
        private System.Windows.Forms.Button btnDeleteProperty;
        private System.Windows.Forms.Button btnCopyProperty;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnEditSymbolSegment;
        private System.Windows.Forms.Button btnEdit;
    }
}
