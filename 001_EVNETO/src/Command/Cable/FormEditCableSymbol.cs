/*
 * Shows a cable symbol's attributes in an editable grid and hands the edited list back to the
 * caller. The constructor sorts the given fields into a fixed tag order and binds them to the
 * grid. The catalog button can overwrite attribute values from a chosen catalog record. After the
 * dialog closes, callers read GetModifiedDataItems, IsPrimary and CatalogAttributes, and use the
 * Show/Can properties beforehand to set which controls are shown or editable.
 */
using EVNETO.Catalog;
using EVNETO.Common;
using EVNETO.Common.Attribute;
using EVNETO.Common.Symbol;
using EVNETO.GUI;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EVNETO.Command.Cable
{
    public partial class FormEditCableSymbol :  FormBase
    {
        private IList<AttributeField> dataItems;
        private IDictionary<string, AttributeField> originalValues;

        /// <summary>
        /// Display rank per tag, used by AttributeKeyDisplayOrder; the default comparer is
        /// case-sensitive, so a tag such as "Maker" counts as unmapped.
        /// </summary>
        private static readonly IDictionary<string, int> AttributeKeyOrderMap = new Dictionary<string, int>()
        {
            {"TAG", 1},
            {"LOCATION", 2},
            {"MAKER", 3},
            {"CATALOGNO", 4},
            {"WIRENUMBER", 5},
            {"CABLECOLOR", 6 },
            {"SIGNALNAME", 7},
            {"TERMINALBLOCKNO", 8 },
            {"TERMINAL", 9},
            {"CABLELENGTH", 10 },
        };

        /// <summary>
        /// Comparison for List.Sort: mapped tags come first by rank, and unmapped tags follow
        /// sorted by their tag string; Tag must not be null, since ContainsKey rejects a null key.
        /// </summary>
        public static int AttributeKeyDisplayOrder(AttributeField attr1, AttributeField attr2)
        {
            //指定されたタグがマッピングになければ、タグ文字列の辞書順に並び替えます
            var orderAttr1 = AttributeKeyOrderMap.ContainsKey(attr1.Tag) ? AttributeKeyOrderMap[attr1.Tag] : int.MaxValue;
            var orderAttr2 = AttributeKeyOrderMap.ContainsKey(attr2.Tag) ? AttributeKeyOrderMap[attr2.Tag] : int.MaxValue;

            if (orderAttr1 == orderAttr2)
            {
                return attr1.Tag.CompareTo(attr2.Tag);
            }
            else
            {
                // Ranks are at most 10 or int.MaxValue, so the difference cannot overflow; for
                // "MAKER" (3) against "TAG" (1) it returns 2, which puts TAG first.
                return orderAttr1 - orderAttr2;
            }
        }
        
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public FormEditCableSymbol()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="items"></param>
        /// <param name="symbol"></param>
        public FormEditCableSymbol(
            IList<AttributeField> items,
            Symbol symbol)
        {
            InitializeComponent();
                        
            // Sorting happens on a new list, so the order of the caller's list is left as it was.
            var l = new List<AttributeField>();
            this.originalValues = new Dictionary<string, AttributeField>();
            foreach (var dataitem in items)
            {
                l.Add(dataitem);
                // Tags must be unique, because Dictionary.Add throws on a repeated tag.
                this.originalValues.Add(dataitem.Tag, new AttributeField(dataitem));
            }
            l.Sort(AttributeKeyDisplayOrder);
            this.dataItems = l;
            // From here the grid edits the bound dataItems entries through the IsDisplay,
            // TextString and other bound properties.
            this.attributeSettingBindingSource.DataSource = this.dataItems;
        }

        public bool IsPrimary
        {
            get { return this.checkPrimary.Checked; }
            set { this.checkPrimary.Checked = value; }
        }

        /// <summary>
        /// プライマリを選択するチェックを表示するかどうか。
        /// </summary>
        public bool ShowPrimaryCheck
        {
            get { return this.checkPrimary.Visible; }
            set { this.checkPrimary.Visible = value; }
        }

        /// <summary>
        /// カタログとリンクするボタンを表示するかどうか
        /// </summary>
        public bool ShowCatalogLink {
            get { return this.btnCatalog.Visible; }
            set { this.btnCatalog.Visible = value; }
        }

        public bool CanEditValue {
            get { return !this.ClmTextString.ReadOnly; }
            // Locks or unlocks only the value column; the display checkbox stays editable either
            // way.
            set { this.ClmTextString.ReadOnly = !value; }
        }

        /// <summary>
        /// Set only by the catalog button after a record is picked; it holds that record's full
        /// attribute list, including keys with no matching row.
        /// </summary>
        public Dictionary<string, string> CatalogAttributes { get; set; }

        /// <summary>
        /// ダイアログによって変更された可能性がある属性データリストを取得します。
        /// </summary>
        /// <returns>属性データリスト</returns>
        public IDictionary<string, AttributeField> GetModifiedDataItems()
        {
            // Keyed by Tag, so a repeated tag here would also throw.
            var result = new Dictionary<string, AttributeField>();
            foreach (var item in this.dataItems)
            {
                result.Add(item.Tag, item);
            }
            return result;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Setting DialogResult already ends a modal dialog; Close makes sure it also ends when
            // shown modelessly.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// カタログ参照ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCatalog_Click(object sender, EventArgs e)
        {
            // The catalog form always opens with this fixed maker argument, and the grid's MAKER
            // row is passed separately as InitialMaker.
            var maker = "JIS";

            using (var form = new FormCatalog(maker))
            {
                form.IsSelectMode = true;

                // 設備マスターのメーカー、機種名を初期値として渡す。
                foreach (DataGridViewRow row in this.gridAtt.Rows)
                {
                    // If several rows carry the same tag, the last one's value is the one passed
                    // on.
                    if (this.GetCell(row, this.ClmTag.Name).Equals("MAKER")) { form.InitialMaker = this.GetCell(row, this.ClmTextString.Name); }
                    if (this.GetCell(row, this.ClmTag.Name).Equals("FAMILY")) { form.InitialFamily = this.GetCell(row, this.ClmTextString.Name); }
                }

                var result = form.ShowDialog(this);
                // On cancel nothing changes, including CatalogAttributes.
                if(result != DialogResult.OK)
                {
                    return;
                }
                if(form.SelectedCatalogRecord != null)
                {
                    var attList = form.SelectedCatalogRecord.AttributeList();
                    foreach (DataGridViewRow row in this.gridAtt.Rows)
                    {
                        var rowTag = this.GetCell(row, this.ClmTag.Name);
                        foreach (var tv in attList)
                        {
                            // Catalog keys are matched to row tags ignoring case, so a catalog
                            // "maker" key fills the "MAKER" row; rows with no matching key keep
                            // their value.
                            if (String.Compare(tv.Key, rowTag, true) == 0)
                            {
                                this.SetCell(row, this.ClmTextString.Name, tv.Value);
                            }
                        }
                    }
                    this.CatalogAttributes = attList;
                }
            }
        }

        /// <summary>
        /// 属性一覧のエラー発生時に処理を終了させない
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridAtt_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Only logs the error; because a handler is attached, the grid does not show its own
            // error dialog and editing goes on.
            EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("グリッドデータエラー : message={0}, exception={1}, context={2}", e.ToString(), e.Exception, e.Context);
        }

        /// <summary>
        /// コンボボックス列のセルに入ったらドロップダウンを開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridAtt_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            if(this.gridAtt.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn) {
                // F4 opens the dropdown of the combo cell that EditOnEnter has just put in edit
                // mode, which saves the user a click on the text style and layer columns.
                System.Windows.Forms.SendKeys.Send("{F4}");
            }
        }

        /// <summary>
        /// 属性表示チェックボックスの値を属性の各行に表示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chkAllAtt_CheckedChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in this.gridAtt.Rows)
            {
                // Sets the display flag of every row to the header checkbox's state, overwriting
                // any flags set row by row.
                this.SetCell(row, this.ClmIsDisplay.Name, this.chkAllAtt.Checked);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Matches btnCancel being the form's CancelButton, so Esc and this button give the
            // same result.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
