/*
 * Edits the entries of a TitleBlockSetting in two grids and writes them back when the insert
 * button is clicked. The upper grid holds every entry whose Type is not 属性. The lower grid holds
 * the 属性 entries whose Info matches the base attribute picked in cmbBaseName, whose list is read
 * from the master database. Each row keeps its source TitleBlockInfo in Tag, and
 * buttonInsert_Click rebuilds Setting.InfoList from both grids. Checking Visible forces Insert on,
 * both per cell and through the four select-all boxes; only the constructor that takes a setting
 * fills Setting and TextStyle.
 */
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.SQLite;
using EVNETO.ProjectObject;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EVNETO.Common.Utility;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
    /// <summary>
    /// 表題欄作成ダイアログ                 
    /// </summary>
    public partial class FormCreateHyodairan : FormBase
    {
        //============================================================
        // Enum
        //============================================================

        /// <summary>グリッドの列番号</summary>
        private enum GridIndex
        {
            /// <summary>挿入</summary>
            Insert,
            /// <summary>表示</summary>
            Visible,
            /// <summary>Type</summary>
            Type,
            /// <summary>属性</summary>
            Tag,
            /// <summary>属性名</summary>
            Prompt,
            /// <summary>属性値</summary>
            Value,
            /// <summary>TextStyle</summary>
            TextStyle,
        }

        //============================================================
        // Construtcor
        //============================================================

        /// <summary>
        /// 表題欄作成ダイアログ
        /// </summary>
        public FormCreateHyodairan()
        {
            // Builds the controls only, so Setting and TextStyle stay unset.
            InitializeComponent();
        }

        /// <summary>
        /// 表題欄作成ダイアログ
        /// </summary>
        /// <param name="ts">TS：表題欄設定</param>
        /// <param name="style">TS：TextStyle</param>
        public FormCreateHyodairan(TitleBlockSetting ts, List<string> style)
        {
            InitializeComponent();
            // The same list feeds both style columns and is used again in
            // cmbBaseName_SelectedIndexChanged to match each row's stored style.
            TextStyle = style;
            //図面情報の表題欄のコンボボックスを作成
            ClmTextStyle.DataSource = this.TextStyle;
            ClmTextStyleBase.DataSource = this.TextStyle;
            // Setting must be assigned before cmbBaseName is bound below, because binding selects
            // the first entry and runs cmbBaseName_SelectedIndexChanged, which reads
            // Setting.InfoList.
            this.Setting = ts;
            //属性以外の値
            foreach (var info in this.Setting.InfoList)
            {
                if (info.Type != "属性")
                {
                    // Values are passed in GridIndex column order. The stored style goes through
                    // GetMatchStyleName against the list, since a combo cell's value has to be one
                    // of its column's items.
                    int rowIndex = gridAttribute.Rows.Add(info.IsInsert, info.IsDisplay, info.Type, info.Tag, info.Prompt, info.TextString, DwgInfoUtils.GetMatchStyleName(style, info.TextStyle));
                    // The original entry rides along so buttonInsert_Click can copy the fields the
                    // grid does not show, such as Position, Layer, Justify and Height.
                    gridAttribute.Rows[rowIndex].Tag = info;
                }
            }

            //基本属性のコンボボックスを作成
            using (var db = new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                var dt = db.Execute(@"SELECT InfoName, BaseID FROM M_Attribute WHERE Category = 'Tag';");
                // DisplayMember is InfoName, so cmbBaseName.Text is the InfoName that the
                // selection handler compares with each entry's Info.
                this.cmbBaseName.DataSource = new BindingSource(dt, null);
            }
        }

        //============================================================
        // 変数/プロパティ
        //============================================================

        /// <summary>TS：表題欄設定</summary>
        public TitleBlockSetting Setting { get; set; }

        /// <summary>TS：TextStyle</summary>
        private List<String> TextStyle { get; set; }

        //============================================================
        // Control Event
        //============================================================

        /// <summary>
        /// 基本属性選択
        /// </summary>
        private void cmbBaseName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips the rebuild while the combo shows no text, for example when the query returned
            // no rows.
            if (this.cmbBaseName.Text == "")
            {
                return;
            }
            // Edits made in the lower grid for the previous base name are dropped here, because
            // Setting is only written in buttonInsert_Click.
            gridBase.Rows.Clear();
            foreach (var info in this.Setting.InfoList)
            {
                if (info.Type == "属性" && info.Info == this.cmbBaseName.Text)
                {
                    int rowIndex = gridBase.Rows.Add(info.IsInsert, info.IsDisplay, info.Type, info.Tag, info.Prompt, info.TextString, DwgInfoUtils.GetMatchStyleName(TextStyle, info.TextStyle));
                    gridBase.Rows[rowIndex].Tag = info;

                }
            }
        }

        /// <summary>
        /// 挿入
        /// </summary>
        private void buttonInsert_Click(object sender, EventArgs e)
        {
            // The list is rebuilt only from rows now in the grids, with gridAttribute rows first.
            // 属性 entries for any base name other than the selected one are not in gridBase, so
            // they do not reappear. The button's DialogResult is OK, so the dialog closes after
            // this.
            this.Setting.InfoList.Clear();

            Action<DataGridView> Execute = (grid) =>
            {
                foreach (DataGridViewRow row in grid.Rows)
                {
                    // Every row this form adds carries a TitleBlockInfo; rows without one are
                    // skipped.
                    var ti = row.Tag as TitleBlockInfo;
                    if (ti != null)
                    {
                        // The four text cells and two check cells take the edited values, and all
                        // other fields are copied from the original entry into a new object.
                        this.Setting.InfoList.Add(new TitleBlockInfo()
                        {
                            Type = ti.Type,
                            Info = ti.Info,
                            Tag = GetCell(row, (int)GridIndex.Tag),
                            Prompt = GetCell(row, (int)GridIndex.Prompt),
                            TextString = GetCell(row, (int)GridIndex.Value),
                            TextStyle = GetCell(row, (int)GridIndex.TextStyle),
                            IsDisplay = IsCheckOn(row, (int)GridIndex.Visible),
                            IsInsert = IsCheckOn(row, (int)GridIndex.Insert),
                            IsCreate = ti.IsCreate,
                            Position = ti.Position,
                            Layer = ti.Layer,
                            Justify = ti.Justify,
                            Height = ti.Height
                        });
                    }
                }
            };

            Execute(this.gridAttribute);
            Execute(this.gridBase);
        }

        #region ●チェックボックスの制御

        /// <summary>
        /// チェックボックスをクリックしたら値をコミットする
        /// </summary>
        private void grid_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            var grid = (DataGridView) sender;

            if (grid.IsCurrentCellDirty)
            {
                // Committing at once makes a checkbox click raise CellValueChanged immediately
                // rather than when the cell loses focus.
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// 値が変更されたら表示のチェックボックスの値を変更する
        /// </summary>
        private void grid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            //ヘッダクリックはスルー
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }

            try
            {
                var grid = (DataGridView) sender;
                var row = grid.Rows[e.RowIndex];

                // The two branches settle after one step. Checking Insert sets Visible on, and the
                // Visible branch then finds Insert already on. Clearing Insert clears Visible, and
                // the Visible branch does nothing for an unchecked box.
                switch (e.ColumnIndex)
                {
                        // 挿入
                    case (int) GridIndex.Insert:
                        this.SetCell(row, (int) GridIndex.Visible, this.IsCheckOn(row, (int) GridIndex.Insert));
                        break;
                        // 表示
                    case (int) GridIndex.Visible:
                        // Checking Visible forces Insert on. Clearing Visible leaves Insert
                        // unchanged, so a field can be inserted but hidden.
                        // (Insert already on is left alone: Mono raises CellValueChanged for an unchanged value too.)
                        if (this.IsCheckOn(row, (int) GridIndex.Visible) && !this.IsCheckOn(row, (int) GridIndex.Insert))
                        {
                            this.SetCell(row, (int) GridIndex.Insert, true);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are shown through Message.Error instead of leaving the event handler.
                Message.Error(ex);
            }
        }

        /// <summary>
        /// ComboBoxをクリックしたらドロップダウンさせる
        /// </summary>
        private void grid_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            var grid = (DataGridView) sender;
            if (grid.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn)
            {
                // F4 opens the drop-down list, so a single click on a style cell shows its
                // choices.
                SendKeys.Send("{F4}");
            }
        }

        /// <summary>
        /// 属性の挿入チェックボックスの値が変更された
        /// </summary>
        private void chkAllInsertAtt_CheckStateChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in this.gridAttribute.Rows)
            {
                this.SetCell(row, ClmInsert.Name, chkAllInsertAtt.Checked);
            }
            // The 表示 box raises CheckStateChanged only if its state changes. When it does, its own
            // handler sets every Visible cell in this grid as well.
            this.chkAllVisAtt.Checked = this.chkAllInsertAtt.Checked;
        }

        /// <summary>
        /// 属性の表示チェックボックスの値が変更された
        /// </summary>
        private void chkAllVisAtt_CheckStateChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in this.gridAttribute.Rows)
            {
                this.SetCell(row, ClmVisible.Name, chkAllVisAtt.Checked);
            }
            // Only checking spreads to Insert. Clearing all Visible cells leaves the Insert cells
            // as they are, which is the same rule as the per-row handler.
            if (this.chkAllVisAtt.Checked)
            {
                this.chkAllInsertAtt.Checked = this.chkAllVisAtt.Checked;
            }
        }

        /// <summary>
        /// 基本属性の挿入チェックボックスの値が変更された
        /// </summary>
        private void chkAllInsertBase_CheckStateChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in this.gridBase.Rows)
            {
                this.SetCell(row, ClmInsertBase.Name, chkAllInsertBase.Checked);
            }
            // Mirrors chkAllInsertAtt_CheckStateChanged for the lower grid.
            this.chkAllVisBase.Checked = this.chkAllInsertBase.Checked;
        }

        /// <summary>
        /// 基本属性の表示チェックボックスの値が変更された
        /// </summary>
        private void chkAllVisBase_CheckStateChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in this.gridBase.Rows)
            {
                this.SetCell(row, ClmVisibleBase.Name, chkAllVisBase.Checked);
            }
            // As in chkAllVisAtt_CheckStateChanged, clearing Visible for the lower grid leaves its
            // Insert box alone.
            if (this.chkAllVisBase.Checked)
            {
                this.chkAllInsertBase.Checked = this.chkAllVisBase.Checked;
            }
        }

        #endregion

    }
}
