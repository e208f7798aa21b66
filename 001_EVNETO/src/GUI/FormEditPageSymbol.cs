/*
 * Implements a modal Windows Forms dialog that edits a page symbol's attributes in a grid before
 * the symbol is inserted or updated. The constructor filters and sorts the caller's AttributeField
 * list and binds it to gridAtt, so grid edits land in those objects, which GetModifiedDataItems
 * later returns keyed by Tag. For circuit symbols a second grid lists pins parsed from PINLIST and
 * PINLIST2, taken from the symbol itself or from the primary symbol with the same TAG and LOCATION
 * in the work database. Double-clicking a pin writes terminal, group and index values back into
 * the attribute grid. Buttons pull values from a catalog, a signal-code dialog and an options
 * dialog, and the user ini file keeps the tag count-up choice and a custom attribute order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Valrolio.Quavirel.DatabaseServices;
using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.Attribute;
using EVNETO.Common.Ini;
using EVNETO.Common.Number;
using EVNETO.Common.PinList;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Newtonsoft.Json;


namespace EVNETO.GUI
{
    using EVNETO.Catalog;
    using EVNETO.Common.Interaction;
    using EVNETO.Common.SQLite;
    using System.Data.SqlClient;
    using IJEApp = EVNETO.Common.IJEApp;

    /// <summary>
    /// シンボル属性更新・追加ダイアログクラス
    /// </summary>
    public class FormEditPageSymbol : FormBase
    {
        #region プライベートフィールド
        /// <summary>
        /// Key under which the tag count-up checkbox state is stored as 1 or 0 in the user ini
        /// file, in the section named after the form.
        /// </summary>
        private const string IniFileKeyIsTagCountUp = "isTagCountUp";
        /// <summary>
        /// Suffix appended to the form name to make the ini section holding the custom attribute
        /// order; when that section exists the constructor sorts with DisplayOrder instead of the
        /// fixed AttributeKeyOrderMap ranking.
        /// </summary>
        private const string IniFileSectionIndex = "_Index";
        /// <summary>
        /// Assigned only in the constructors, so the value reported by IsChangePrimaryEnabled
        /// cannot change while the dialog is open.
        /// </summary>
        private readonly bool isChangePrimaryEnabled;
        #endregion

        #region 属性名
        // カタログ品目により差し替え可能な属性名
        private static readonly ISet<string> ReadOnlyItemSet = new HashSet<string>() { "CONTACT", "XREF", "XREFLINK" };
        // 表示順の決定に用いる属性名
        private static readonly IDictionary<string, int> AttributeKeyOrderMap = new Dictionary<string, int>() { { "TAG", 1 }, { "SIGNALCODE", 2 }, { "LOCATION", 3 }, { "MAKER", 4 }, { "CATALOGNO", 5 }, { "CONTACT", 6 }, { "XREF", 7 } };
        #endregion

        /// <summary>
        /// カタログアイテム属性
        /// </summary>
        public EVNETO.Common.Attribute.CatalogItemAttribute Options = null;

        #region プライベートフィールド
        // 属性項目リスト（コントロールにバインド）
        private IList<AttributeField> dataItems;

        // 入力された属性値
        private IDictionary<string, AttributeField> originalValues;
        /// <summary>
        /// User ini file that the constructor reads, and that SaveToIniFile and
        /// buttonSortAttribute_Click write.
        /// </summary>
        readonly IniFile iniFile = new IniFile(IniFile.FileKind.User);

        /// <summary>
        /// Null when the edited symbol is not a CircuitSymbol; MakeGridPinList,
        /// gridPinList_CellDoubleClick and gridAtt_CellValueChanged then return early, so the pin
        /// list grid stays empty.
        /// </summary>
        private EVNETO.PageObject.CircuitSymbol circuitSymbol;

        /// <summary>
        /// Attribute tag to display position, filled lazily by SetOrderMap with -1 for tags that
        /// have no saved position; tags missing from the map sort last in DisplayOrder.
        /// </summary>
        private IDictionary<string, int> OrderMap = new Dictionary<string, int>();

        /// <summary>
        /// Tag to attribute name pairs shown in the sort dialog; their keys are the tags that
        /// SetOrderMap looks up in the ini file. Built once by GetAttributeNames.
        /// </summary>
        private Dictionary<string, string> AttributeNames;

        /// <summary>
        /// Keeps an attribute in the grid only when ConnectionPoint does not recognise its tag as a
        /// connection point key.
        /// </summary>
        private static bool VisibleItemFilter(AttributeField attr)
        {
            return !ConnectionPoint.IsAttributeKey(attr.Tag);
        }

        /// <summary>
        /// Fixed ordering used when no custom order is saved. Tags in AttributeKeyOrderMap come
        /// first by rank, every other tag gets int.MaxValue and sorts after them, and ties are
        /// broken by comparing the tag strings. For example, TAG (1) against LOCATION (3) gives 1 -
        /// 3 = -2, so TAG comes first, while two unranked tags such as FAMILY and INDEX are ordered
        /// by string comparison.
        /// </summary>
        private static int AttributeKeyDisplayOrder(AttributeField attr1, AttributeField attr2)
        {
            int order1 = AttributeKeyOrderMap.ContainsKey(attr1.Tag) ? AttributeKeyOrderMap[attr1.Tag] : int.MaxValue;
            int order2 = AttributeKeyOrderMap.ContainsKey(attr2.Tag) ? AttributeKeyOrderMap[attr2.Tag] : int.MaxValue;

            if (order1 != order2)
            {
                return order1 - order2;
            }
            return attr1.Tag.CompareTo(attr2.Tag);
        }
        #endregion

        /// <summary>
        /// 接点情報ヘルパー
        /// </summary>
        internal CContactHelper ContactHelper
        {
            // Optional helper supplied by the caller. When it is null, MakeGridPinList and the pin
            // double-click do not pass tag, location or index to it, and no common terminal names
            // are used.
            get;
            set;
        }

        #region プライベートコンストラクタ
        /// <summary>
        /// FormEditPageSymbolのプライベートコンストラク(初期化禁止)
        /// </summary>
        private FormEditPageSymbol()
        {
            // Private, so callers must use the public constructor; this one only sets default
            // control states and loads no attributes.
            InitializeComponent();
            IsContinue = false;
            IsTagCountUp = true;
            this.isChangePrimaryEnabled = false;
            btnOptions.Enabled = false;
        }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="items">属性項目リスト</param>
        /// <param name="textStyleNames">選択可能な文字スタイル名一覧</param>
        /// <param name="layerNames">選択可能な画層名一覧</param>
        /// <param name="enableContinue">連続配置の有効・無効指定フラグ</param>
        /// <param name="symbol">回路シンボル</param>
        /// <param name="enableChangePrimary">回路シンボル種別の変更有効・無効指定フラグ</param>
        /// <param name="opt">カタログ属性アイテム</param>
        public FormEditPageSymbol(IList<AttributeField> items, IList<string> textStyleNames, IList<string> layerNames, bool enableContinue, PageSymbol symbol, bool enableChangePrimary, CatalogItemAttribute opt = null)
        {
            // InitializeComponent must run first: it creates the controls used below and sets
            // this.Name, which names the ini section read next.
            InitializeComponent();

            Options = opt;

            // Copies the count-up setting from the older FormEditSymbol section into the section
            // named after this form, but only while the new section does not exist yet; a missing
            // key yields the default 1.
            if (iniFile.GetSectionList().Contains("FormEditSymbol") && !iniFile.GetSectionList().Contains(this.Name))
            {
                int tmp = iniFile.GetValue("FormEditSymbol", IniFileKeyIsTagCountUp, 1);
                iniFile.SetValue("FormEditSymbol", null, null);
                iniFile.SetValue(this.Name, IniFileKeyIsTagCountUp, tmp);
            }

            // Any stored value above zero means count up, so the default 1 checks the box. Writing
            // IsTagCountUp can fire cbTagCountUp_CheckedChanged, but the grid is not bound yet, so
            // ChangeTagValue finds no TAG row and returns false without changing anything.
            int value = iniFile.GetValue(this.Name, IniFileKeyIsTagCountUp, 1);
            IsTagCountUp = 0 < value;

            this.circuitSymbol = symbol as EVNETO.PageObject.CircuitSymbol;

            // 連続配置ボタン、連続配置挿入前のTag増減チェックボックスを表示するかどうかチェック
            if (enableContinue)
            {
                this.btnContinue.Show();
                this.cbTagCountUp.Show();
            }
            else
            {
                this.btnContinue.Hide();
                this.cbTagCountUp.Hide();
            }

            this.isChangePrimaryEnabled = enableChangePrimary;

            // プライマリーチェックボックスを表示するかどうかチェック
            if (symbol.GetSymbolGroupType() == SymbolGroupType.Primary || symbol.GetSymbolGroupType() == SymbolGroupType.Normal)
            {
                // Only primary and normal symbols show the checkbox. It starts checked for a
                // primary symbol, and the user can toggle it only when the caller allowed changing
                // the primary state.
                this.cbPrimary.Checked = symbol.GetSymbolGroupType() == SymbolGroupType.Primary;
                this.cbPrimary.Show();
                this.cbPrimary.Enabled = enableChangePrimary;
            }
            else
            {
                this.cbPrimary.Hide();
            }

            // The three flags record whether MAKER or CATALOGNO, SIGNALCODE and TAG appear among
            // the items, whatever their values. They enable the catalog and signal code buttons
            // and decide whether the count-up checkbox stays visible.
            this.IsContinue = false;
            bool isEnableMaker = false;
            bool isEnableSignalCode = false;
            bool isEnableTag = false;

            var attributeList = new List<AttributeField>();

            // originalValues is keyed by Tag, so two visible items with the same tag make
            // Dictionary.Add throw and the dialog cannot be constructed.
            this.originalValues = new Dictionary<string, AttributeField>();
            foreach (AttributeField item in items)
            {
                // 回路シンボルの場合、属性編集ダイアログに表示する属性一覧を生成
                if (VisibleItemFilter(item))
                {
                    // The caller's own AttributeField instances go into the bound list, so edits
                    // in the grid change the caller's objects.
                    attributeList.Add(item);
                    this.originalValues.Add(item.Tag, new AttributeField(item)); // 編集前の値を控えておく
                }

                // カタログ属性は一つでも値が設定してある場合、カタログ参照ボタンを有効にする
                if ("MAKER" == item.Tag || "CATALOGNO" == item.Tag)
                {
                    isEnableMaker = true;
                }

                if ("SIGNALCODE" == item.Tag)
                {
                    isEnableSignalCode = true;
                }

                if ("TAG" == item.Tag)
                {
                    isEnableTag = true;
                }
            }

            // A saved order section, written by the sort button, switches sorting to the user's
            // order; otherwise the fixed AttributeKeyOrderMap ranking applies.
            if (iniFile.GetSectionList().Contains(this.Name + FormEditPageSymbol.IniFileSectionIndex))
            {
                this.GetAttributeNames();
                this.SetOrderMap();
                attributeList.Sort(this.DisplayOrder);
            }
            else
            {
                attributeList.Sort(FormEditPageSymbol.AttributeKeyDisplayOrder);
            }


            // dataItems, the binding source and SortNewOrder all work on this one list instance,
            // so re-sorting also changes the order that GetModifiedDataItems walks.
            this.dataItems = attributeList;

            // 多言語化対応を考慮して、属性編集ダイアログにバインドする値を各項目の値でなく、ここで設定する
            this.attributeSettingBindingSource.DataSource = this.dataItems;

            this.btnCatalog.Enabled = isEnableMaker;
            this.btnSignalCode.Enabled = isEnableSignalCode;

            // 器具番号カウントアップチェックボックスを表示するかどうかチェック
            if (!isEnableTag)
            {
                // Without a TAG attribute there is nothing to count up, so the checkbox is hidden
                // even in continuous mode, and Form_Load then skips the increment.
                this.cbTagCountUp.Hide();
            }

            // Combo cells accept only values in their column's Items, so the caller's style and
            // layer names are loaded here; a bound value outside these lists raises
            // gridAtt_DataError.
            this.ClmTextStyle.Items.Clear();
            foreach (string styleName in textStyleNames)
            {
                this.ClmTextStyle.Items.Add(styleName);
            }

            this.ClmLayer.Items.Clear();
            foreach (string layerName in layerNames)
            {
                this.ClmLayer.Items.Add(layerName);
            }

            // Enabled only when catalog item attributes were passed and report HasItem;
            // btnCatalog_Click recomputes this after a catalog pick.
            this.btnOptions.Enabled = this.Options != null && this.Options.HasItem == true;

        }

        #region プロパティ
        /// <summary>
        /// 連続配置するかどうかを取得
        /// </summary>
        public bool IsContinue
        {
            // Set to true only by the continuous-insert button; the caller reads it after the
            // dialog closes.
            get;
            private set;
        }
        /// <summary>
        /// Tag増減チェックボックスのチェック状態取得
        /// </summary>
        public bool IsTagCountUp // 横展開処理のため、保存了解
        {
            // Reads and writes the checkbox directly, so setting the property can fire
            // cbTagCountUp_CheckedChanged and change the TAG value.
            get { return this.cbTagCountUp.Checked; }
            set { this.cbTagCountUp.Checked = value; }
        }

        /// <summary>
        /// プライマリが変更可能かどうかを取得
        /// </summary>
        public bool IsChangePrimaryEnabled
        {
            get { return this.isChangePrimaryEnabled; }
        }

        /// <summary>
        /// プライマリ化しているかどうかを取得
        /// </summary>
        public bool IsPrimaryChecked
        {
            // Reflects the checkbox even when it is hidden; in that case it keeps its designer
            // default of unchecked.
            get { return this.cbPrimary.Checked; }
        }

        /// <summary>
        /// カタログから属性値を取得した場合、ここから取得可能、取得しない場合は空
        /// </summary>
        public Dictionary<string, string> CatalogAttributes
        {
            // Stays null until btnCatalog_Click applies a catalog record. It then holds that
            // record's full attribute list, including keys that have no matching grid row.
            get;
            set;
        }

        #endregion

        #region プライベートメソッド
        /// <summary>
        /// 保存
        /// </summary>
        private void SaveToIniFile()
        {
            // Stored as 1 or 0 because the constructor treats any value above zero as checked.
            int check = this.IsTagCountUp ? 1 : 0;
            this.iniFile.SetValue(this.Name, IniFileKeyIsTagCountUp, check);
        }

        /// <summary>
        /// 編集された属性項目一覧リストを取得
        /// </summary>
        /// <returns>属性項目一覧</returns>
        public IDictionary<string, AttributeField> GetModifiedDataItems()
        {
            // Keys follow the current grid order. The values are the bound objects themselves, so
            // they carry every edit made in the grid.
            Dictionary<string, AttributeField> modifiedItems = new Dictionary<string, AttributeField>();
            foreach (AttributeField item in this.dataItems)
            {
                modifiedItems.Add(item.Tag, item);
            }
            return modifiedItems;
        }

        /// <summary>
        /// 端子リストグリッドを作成する
        /// </summary>
        private void MakeGridPinList()
        {
            // Only circuit symbols have pins; for any other symbol the pin grid and the error
            // label keep their current state.
            if (this.circuitSymbol == null)
            {
                return;
            }

            // Clearing first means a rebuild after a TAG, LOCATION or PINLIST edit never mixes old
            // and new rows, and an earlier parse error message is hidden.
            this.gridPinList.Rows.Clear();
            this.label1.Visible = false;

            // 指定した属性が１つだけ存在する場合、その属性値を取得する
            Func<string, string> getSingleTextString = tagName =>
            {
                // Returns the text only when exactly one row has that tag and its value is not
                // null; zero or several matches give an empty string.
                var cells = this.gridAtt.Rows.Cast<DataGridViewRow>()
                    .Where(row => tagName.Equals(row.Cells[this.ClmTag.Name].Value))
                    .Select(row => row.Cells[this.ClmTextString.Name])
                    .ToList();
                return cells.Count == 1 && cells[0].Value != null ? cells[0].Value.ToString() : "";
            };

            string pinList = "";
            string pinList2 = "";
            // A primary symbol carries its own pin lists; any other symbol borrows them from its
            // primary.
            if (this.circuitSymbol.GetSymbolGroupType() == SymbolGroupType.Primary)
            {
                // プライマリの場合は自身の属性からピンリストを取得
                pinList = getSingleTextString("PINLIST");
                pinList2 = getSingleTextString("PINLIST2");
            }
            else
            {
                string tag = getSingleTextString("TAG");
                string location = getSingleTextString("LOCATION");

                // 同じ器具番号・ロケーションのプライマリシンボルを検索
                string sql = string.Format("SELECT {0}, {1}, {2}, {3} FROM {4} ",
                        IJEApp.ProjectDBDef.DWG_PageSymbol.Attributes,
                        IJEApp.ProjectDBDef.DWG_PageSymbol.X,
                        IJEApp.ProjectDBDef.DWG_PageSymbol.Y,
                        IJEApp.ProjectDBDef.DWG_PageSymbol.PageNodeId,
                        IJEApp.ProjectDBDef.TableNames.DWG_PageSymbol)
                    + string.Format(" WHERE {0}='{1}' AND {2}='{3}'",
                        IJEApp.ProjectDBDef.DWG_PageSymbol.Tag,
                        tag.Replace("'", "''"),
                        IJEApp.ProjectDBDef.DWG_PageSymbol.LocationNo,
                        location.Replace("'", "''"))
                    + string.Format(" AND {0}={1}",
                        IJEApp.ProjectDBDef.DWG_PageSymbol.SymbolGroupType,
                        SymbolGroupTypeExt.ToNumber(SymbolGroupType.Primary))
                    + string.Format(" ORDER BY {0}, {1};",
                        IJEApp.ProjectDBDef.DWG_PageSymbol.PageNodeId,
                        IJEApp.ProjectDBDef.DWG_PageSymbol.Handle);

                // The query selects primary symbols with the same TAG and LOCATION. Single quotes
                // in the values are doubled so they stay inside the SQL string literals. The
                // result is checked for null and for zero rows, and either case leaves both pin
                // lists empty.
                DataTable table = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.ExecuteNonExcp(sql);
                if (table != null && table.Rows.Count > 0)
                {
                    // Only the first row is used; the ORDER BY makes this the primary with the
                    // lowest page node id, then the lowest handle.
                    DataRow primaryRow = table.Rows[0];
                    string attributesJson = primaryRow.Field<string>(IJEApp.ProjectDBDef.DWG_PageSymbol.Attributes.ToString());
                    double x = primaryRow.Field<double>(IJEApp.ProjectDBDef.DWG_PageSymbol.X.ToString());
                    double y = primaryRow.Field<double>(IJEApp.ProjectDBDef.DWG_PageSymbol.Y.ToString());
                    long pageNodeId = primaryRow.Field<long>(IJEApp.ProjectDBDef.DWG_PageSymbol.PageNodeId.ToString());

                    // The primary's attributes are stored as a JSON object of string to string;
                    // PINLIST and PINLIST2 keep their empty defaults when the key is absent.
                    if (attributesJson != null)
                    {
                        // プライマリの属性からピンリストを取得
                        Dictionary<string, string> primaryAttributes = JsonConvert.DeserializeObject<Dictionary<string, string>>(attributesJson);
                        if (primaryAttributes.ContainsKey("PINLIST"))
                        {
                            pinList = primaryAttributes["PINLIST"];
                        }
                        if (primaryAttributes.ContainsKey("PINLIST2"))
                        {
                            pinList2 = primaryAttributes["PINLIST2"];
                        }

                        // プライマリの位置からアドレスを求めてXREF属性に設定
                        AddressAreaTableData addressTable = new AddressAreaTableData(IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB);
                        addressTable.RemoveEmptyAddress = true;
                        string address = string.Empty;
                        // The style of the primary's page decides the address form: a non-empty
                        // XrefFormat uses the formatted query, otherwise the plain address is
                        // used. Either way the address comes from the primary's coordinates, not
                        // from this symbol's.
                        StyleSymbol styleSymbol = WorkDbTool.GetStyleSymbol(IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB, pageNodeId);
                        string format = string.Empty;
                        if (!string.IsNullOrEmpty(styleSymbol.XrefFormat))
                        {
                            address = addressTable.QueryAddressFormat(x, y, pageNodeId, ref format);
                        }
                        else
                        {
                            address = addressTable.QueryAddress(x, y, pageNodeId);
                        }

                        // Writing XREF fires gridAtt_CellValueChanged again, but XREF matches none
                        // of its branches, so the pin list is not rebuilt a second time.
                        DataGridViewRow xrefRow = this.gridAtt.Rows.Cast<DataGridViewRow>().FirstOrDefault(row => row.Cells[this.ClmTag.Name].Value.ToString() == "XREF");
                        if (xrefRow != null)
                        {
                            xrefRow.Cells[this.ClmTextString.Name].Value = address;
                        }
                    }
                }

                // Pushes this symbol's TAG, LOCATION and current INDEX from the grid to the
                // helper, keyed by the symbol's ObjectId in the helper's database.
                if (this.ContactHelper != null)
                {
                    ObjectId objId = this.circuitSymbol.GetObjectID(this.ContactHelper.Database);
                    this.ContactHelper.SetTag(objId, tag);
                    this.ContactHelper.SetLocation(objId, location);

                    DataGridViewRow indexRow = this.gridAtt.Rows.Cast<DataGridViewRow>().FirstOrDefault(row => "INDEX".Equals(row.Cells[this.ClmTag.Name].Value));
                    if (indexRow != null)
                    {
                        string indexText = Convert.ToString(indexRow.Cells[this.ClmTextString.Name].Value);
                        this.ContactHelper.SetIndex(objId, indexText);
                    }
                }
            }

            // With no pin list nothing is parsed and the grid stays empty. Parsed items become
            // rows in column order group, index, kind, pin list, contact and real pin list; the
            // last two columns are hidden but read by gridPinList_CellDoubleClick.
            if (pinList.Length > 0)
            {
                string errorMessage;
                PinListParser parser = new PinListParser();
                if (parser.Parse(pinList, pinList2, out errorMessage))
                {
                    foreach (PinListItem item in parser.Items)
                    {
                        this.gridPinList.Rows.Add(item.GroupTypeText, item.IndexText, item.TerminalTypeText, item.TerminalsText, item.ContactText, item.RealTerminalsText);
                    }
                }
                else
                {
                    // A parse failure leaves the grid empty and shows the parser's message in its
                    // place.
                    this.label1.Text = errorMessage;
                    this.label1.Visible = true;
                }
            }
        }
        #endregion

        #region イベントハンドラ
        /// <summary>
        /// Formロードイベントハンドラ
        /// (Formの外観のみを変更するロジックはFormControlsへ)
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void Form_Load(object sender, EventArgs e)
        {
            // 値を変更されても困る属性は入力欄の背景色をグレーにして入力不可にしておく
            foreach (DataGridViewRow row in this.gridAtt.Rows)
            {
                // CONTACT, XREF and XREFLINK rows get their value cell made read-only and grey, so
                // they change only through code such as catalog matching, the primary address
                // lookup or UpdateXRefLink.
                string tag = row.Cells[ClmTag.Name].Value as string;
                if (ReadOnlyItemSet.Contains(tag))
                {
                    row.Cells[ClmTextString.Name].ReadOnly = true;
                    row.Cells[ClmTextString.Name].Style.BackColor = Color.Gray;
                }
            }

            // 連続挿入の場合、初期化時に増加
            if (this.cbTagCountUp.CanSelect && IsTagCountUp)
            {
                // Advances the tag once as the dialog opens, but only when the checkbox is
                // selectable, which excludes the cases where the constructor hid it.
                this.ChangeTagValue(true);
            }

            // Built after the tag change, so the primary lookup uses the advanced TAG.
            this.MakeGridPinList();
        }

        /// <summary>
        /// OKボタンクリック時イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The cancel button is wired to this handler too, so closing with cancel also stores
            // the count-up choice; the DialogResult set on each button is what closes the dialog.
            this.IsContinue = false;
            this.SaveToIniFile();
        }

        /// <summary>
        /// 連続配置ボタンクリック時イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void btnContinue_Click(object sender, EventArgs e)
        {
            // This button returns the same OK result as the insert button, so IsContinue is the
            // only thing that tells the caller to keep placing.
            this.IsContinue = true;
            this.SaveToIniFile();
        }
        /// <summary>
        /// カタログボタンをクリック
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void btnCatalog_Click(object sender, EventArgs e)
        {
            // カタログアイテムに設定された費目を設定する(費目が設定されていない場合はJISを初期表示する)
            string initMode = this.Options == null || string.IsNullOrEmpty(this.Options.Group) ? "JIS" : this.Options.Group;
            // The catalog dialog opens on the item's group, or on JIS when no options or no group
            // were given.
            FormCatalog dlg = new FormCatalog(initMode);

            // ダイアログ表示上のメンバをカタログアイテム定義の値を初期表示するよう設定する
            dlg.IsSelectMode = true;
            // Prefills the dialog from the options and from the MAKER, FAMILY and CATALOGNO rows;
            // when a tag appears more than once, the last row wins.
            dlg.InitialAssemblyName = this.Options?.AssemName;

            // フォーム上のメーカ、シリーズ、型式をカタログ選択ダイアログ上に初期表示する
            foreach (DataGridViewRow row in this.gridAtt.Rows)
            {
                if (this.GetCell(row, this.ClmTag.Name).Equals("MAKER"))
                {
                    dlg.InitialMaker = this.GetCell(row, this.ClmTextString.Name);
                }

                if (this.GetCell(row, this.ClmTag.Name).Equals("FAMILY"))
                {
                    dlg.InitialFamily = this.GetCell(row, this.ClmTextString.Name);
                }

                if (this.GetCell(row, this.ClmTag.Name).Equals("CATALOGNO"))
                {
                    dlg.InitialCatalogNo = this.GetCell(row, this.ClmTextString.Name);
                }
            }

            // Cancelling leaves the grid, CatalogAttributes, Options and the options button
            // untouched.
            if (dlg.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            if (dlg.SelectedCatalogRecord != null)
            {
                Dictionary<string, string> attrs = dlg.SelectedCatalogRecord.AttributeList();
                foreach (DataGridViewRow attRow in this.gridAtt.Rows)
                {
                    string attTag = this.GetCell(attRow, this.ClmTag.Name);
                    foreach (KeyValuePair<string, string> keyValue in attrs)
                    {
                        // ユーザー定義属性は番号を2桁にした属性名とも照合する
                        string userDefKey = keyValue.Key.ToUpper();
                        // Catalog keys like userDef3 are also tried as userDef03: the upper-cased
                        // key USERDEF3 loses its prefix, leaving 3, and that single digit is
                        // padded. A key with two or more digits, such as userDef12, falls back to
                        // the key itself. The comparison ignores case, so either form matches a
                        // grid tag such as USERDEF03.
                        if (userDefKey.StartsWith("userDef".ToUpper()))
                        {
                            userDefKey = userDefKey.Replace("userDef".ToUpper(), "");
                            if (userDefKey.Length == 1)
                            {
                                userDefKey = "userDef0" + userDefKey;
                            }
                            else
                            {
                                userDefKey = keyValue.Key;
                            }
                        }

                        if (string.Compare(keyValue.Key, attTag, true) == 0 || string.Compare(userDefKey, attTag, true) == 0)
                        {
                            this.SetCell(attRow, this.ClmTextString.Name, keyValue.Value);
                        }
                    }
                }
                // Stored even when no grid row matched, so the caller gets every attribute of the
                // chosen record.
                this.CatalogAttributes = attrs;

                // カタログアイテム属性を最新にする
                Options = dlg.GetSelectedCatalogItem();
            }
            // Runs after any OK, even when no record was selected, so the button follows the
            // latest Options.
            this.btnOptions.Enabled = this.Options != null && this.Options.HasItem == true;
        }

        /// <summary>
        /// 信号配管呼び合い順号ボタンクリック
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void btnSignalCode_Click(object sender, EventArgs e)
        {
            // Only the first SIGNALCODE row receives the chosen code; nothing is written if the
            // dialog is not confirmed with OK.
            FormWatari dlg = new FormWatari();
            DialogResult result = dlg.ShowDialog();
            if (result != DialogResult.OK)
            {
                return;
            }

            foreach (DataGridViewRow row in this.gridAtt.Rows)
            {
                if ("SIGNALCODE".Equals(this.GetCell(row, this.ClmTag.Name)) == true)
                {
                    this.SetCell(row, this.ClmTextString.Name, dlg.SignalCode);
                    return;
                }
            }
        }

        /// <summary>
        /// 属性グリッド上でのエラーの通知
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void gridAtt_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Data errors, such as a combo cell holding a value missing from its item list, are
            // only logged; because a handler is attached, the grid does not show its own error
            // dialog.
            IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("グリッドデータエラー : message={0}, exception={1}, context={2}", e.ToString(), e.Exception, e.Context);
        }

        /// <summary>
        /// セルがフォーカスを得た
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void gridAtt_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            // With EditOnEnter the cell is already in edit mode, so sending F4 opens the drop-down
            // as soon as the user enters a style or layer cell.
            var comboBoxColumn = (this.gridAtt.Columns[e.ColumnIndex] as DataGridViewComboBoxColumn);
            if (comboBoxColumn != null)
            {
                // F4キーを送信してドロップダウンを表示する
                SendKeys.Send("{F4}");
            }


            #region 回路配置で信号配管呼び合い順号が選択されたことによりXREFLINKを連動更新

            // Entering the SIGNALCODE cell of a Watari symbol also refreshes XREFLINK from the
            // current value, using an empty string when the cell is null.
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0)
            {
                var tagObj = this.gridAtt.Rows[e.RowIndex].Cells[ClmTag.Name].Value;
                if (tagObj != null && tagObj.ToString() == "SIGNALCODE")
                {
                    // テキスト値の変更をトリガーにXREFLINK属性を更新する
                    if (this.circuitSymbol is WatariSymbol)
                    {
                        var textStringObj = this.gridAtt.Rows[e.RowIndex].Cells[ClmTextString.Name].Value;
                        string textString = textStringObj != null ? textStringObj.ToString() : string.Empty;

                        UpdateXRefLink(textString);
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// 器具番号カウントDOWN/UPのチェックが変更された際のイベント
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void cbTagCountUp_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the box counts the tag up and unchecking it counts down at once, so each
            // toggle changes the TAG value.
            this.ChangeTagValue(this.IsTagCountUp);
        }

        /// <summary>
        /// 属性値の変更
        /// </summary>
        /// <param name="isCountUp">UPならtrue, DOWNならfalse</param>
        /// <returns>変更の有無</returns>
        private bool ChangeTagValue(bool isCountUp)
        {
            // Tag値の取得
            string tag = this.gridAtt.Rows.Cast<DataGridViewRow>().Where(row => "TAG".Equals(this.GetCell(row, this.ClmTag.Name))).Select(row => this.GetCell(row, this.ClmTextString.Name)).FirstOrDefault();
            // Reads the first TAG row; a missing, empty or blank tag leaves the grid unchanged and
            // returns false.
            if (string.IsNullOrWhiteSpace(tag))
            {
                IJEApp.SystemManager.Instance.LOGGER.DebugFormat("Tagが取得できないか空 : tag={0}", tag);
                return false;
            }

            // Tag値の値を変更
            // Tagの数値部分を抜き出す
            DecoratedNumberCounter counter = DecoratedNumberCounter.Parse(tag);
            // Parse returns null when the tag has no number part, which also leaves the tag
            // unchanged.
            if (counter == null)
            {
                IJEApp.SystemManager.Instance.LOGGER.DebugFormat("数値部分を含まない : tag={0}", tag);
                return false;
            }

            // 数値（番号）部分を更新して取得
            var newTag = counter.GetNext(isCountUp);

            // ログに記録
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("器具番号変更 : tag={0} => {1}, (inc={2})", tag, newTag, isCountUp);

            // 新しい値をTAG属性値として更新
            foreach (DataGridViewRow row in this.gridAtt.Rows.Cast<DataGridViewRow>().Where(row => "TAG".Equals(this.GetCell(row, this.ClmTag.Name))))
            {
                // Only the first TAG row is written, the same row the value was read from.
                this.SetCell(row, this.ClmTextString.Name, newTag);

                // 重複はあり得ないので、最初の１つを設定したら終了する
                break;
            }

            return true;
        }

        /// <summary>
        /// グリッドピングリストセルダブルクリク時イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void gridPinList_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (this.circuitSymbol == null)
            {
                return;
            }

            // Double-clicks on the header give a negative row index and are ignored.
            if (e.RowIndex < 0)
            {
                return;
            }

            DataGridViewRow selecteGridRow = this.gridPinList.Rows[e.RowIndex];
            // The hidden Contact column must match the symbol's contact type text; otherwise an
            // error is shown and no attribute changes.
            var contactText = selecteGridRow.Cells[ClmContact.Name].Value.ToString();
            var contactType = this.circuitSymbol.Contact;
            if (contactText != contactType.ToTextNONC())
            {
                Message.Error("シンボルと端子リストの端子種別が異なるため設定できません。");
                return;
            }

            // 選択された端子番号で属性値の上書き
            List<string> commonNames = new List<string>();
            // The helper is given the picked row's index before the common terminal names are
            // read, so the names belong to that contact.
            if (this.ContactHelper != null)
            {
                ObjectId objId = this.circuitSymbol.GetObjectID(this.ContactHelper.Database);
                var indexText = Convert.ToString(selecteGridRow.Cells[ClmIndex.Name].Value);
                this.ContactHelper.SetIndex(objId, indexText);
                commonNames.AddRange(this.ContactHelper.GetCommonTerminalNames(objId));
            }

            // The hidden real pin list is comma-separated; its entries go to the TERMINALnn
            // attributes by number.
            var pinList = selecteGridRow.Cells[ClmRealPinList.Name].Value.ToString().Split(',');
            var kind = selecteGridRow.Cells[ClmKind.Name].Value.ToString();

            foreach (DataGridViewRow grieAttsItem in this.gridAtt.Rows)
            {
                var tag = grieAttsItem.Cells[ClmTag.Name].Value.ToString();
                // Only tags exactly two characters longer than TERMINAL, such as TERMINAL03, are
                // handled; their last two characters are parsed as the terminal number, here 3.
                if (tag.Contains("TERMINAL") && tag.Length == "TERMINAL".Length + 2)
                {
                    var number = int.Parse(tag.Substring(tag.Length - 2));
                    // For a kind starting with C, TERMINAL01 gets the second pin and every other
                    // terminal the first: with 13,14 this sets TERMINAL01=14 and TERMINAL02=13.
                    // When the helper reports exactly one common terminal name, that terminal gets
                    // the second pin and the rest get the first.
                    if (kind.StartsWith("C"))
                    {
                        // 接点で共通端子名のみで構成されるピンリストの場合
                        var commonPin1 = pinList[1];
                        var commonPin2 = pinList[0];
                        var setValue = number == 1 ? commonPin1 : commonPin2;

                        // 共通接点で共通端子名が１つの場合、入力としているTermを優先する
                        if (commonNames.Count == 1)
                        {
                            setValue = commonNames.Contains(tag) ? commonPin1 : commonPin2;
                        }

                        this.SetCell(grieAttsItem, this.ClmTextString.Name, setValue);
                    }
                    else
                    {
                        // シンボルのTerminalタグ数以内に設定の場合
                        if (number <= pinList.Count())
                        {
                            // Otherwise TERMINALnn takes entry nn-1: with 1,2,3, TERMINAL03 gets 3
                            // and TERMINAL04 is left as it is.
                            this.SetCell(grieAttsItem, this.ClmTextString.Name, pinList[number - 1]);
                        }
                    }
                }
                else if (tag.Equals("GROUPNO"))
                {
                    // GROUPNO and INDEX are copied from the picked row's group and index cells.
                    this.SetCell(grieAttsItem, this.ClmTextString.Name, selecteGridRow.Cells[this.ClmGroup.Name].Value);
                }
                else if (tag.Equals("INDEX"))
                {
                    this.SetCell(grieAttsItem, this.ClmTextString.Name, selecteGridRow.Cells[this.ClmIndex.Name].Value);
                }
            }
        }

        /// <summary>
        /// 属性グリッドセル値変更時イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void gridAtt_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // 回路シンボル以外はTAG、LOCATIONタグ以外に影響は無い。 
            if (this.circuitSymbol == null)
            {
                IJEApp.SystemManager.Instance.LOGGER.Debug("回路シンボル以外の場合は処理不要");
                return;
            }

            // Negative indices come from header cells and are skipped.
            if (e.ColumnIndex >= 0 && e.RowIndex >= 0)
            {
                var tag = this.gridAtt.Rows[e.RowIndex].Cells[ClmTag.Name].Value.ToString();

                // テキスト値の変更をトリガーにXREFLINK属性を更新する
                if (tag == "SIGNALCODE" && this.circuitSymbol is WatariSymbol)
                {
                    // SIGNALCODE edits on a Watari symbol only refresh XREFLINK and then return,
                    // without touching the pin list.
                    var textStringObj = this.gridAtt.Rows[e.RowIndex].Cells[ClmTextString.Name].Value;
                    string textString = textStringObj != null ? textStringObj.ToString() : string.Empty;

                    UpdateXRefLink(textString);
                    return;
                }

                // A primary's pins depend on its PINLIST and PINLIST2 values. Other symbols' pins
                // depend on TAG and LOCATION, which select the primary in the database.
                if (this.circuitSymbol.GetSymbolGroupType() == SymbolGroupType.Primary)
                {
                    if (tag == "PINLIST" || tag == "PINLIST2")
                    {
                        MakeGridPinList();
                    }
                }
                else
                {
                    if (tag == "TAG" || tag == "LOCATION")
                    {
                        MakeGridPinList();
                    }
                }
            }
        }

        /// <summary>
        /// XREFLINK属性を更新する
        /// </summary>
        /// <param name="signalCode">信号名</param>
        private void UpdateXRefLink(string signalCode)
        {
            var watariSymbol = this.circuitSymbol as WatariSymbol;
            if (watariSymbol == null)
            {
                // Watari以外は処理不要
                return;
            }

            // The lookup passes the negation of IsDeparture, so it asks for the opposite end of
            // the signal code from this symbol.
            var db = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            XRefAttributeManager manager = new XRefAttributeManager(db);

            // 自分の居るページの相手渡り先を参照する
            var xrefLink = manager.GetXRefLink(signalCode, !watariSymbol.IsDeparture);
            IJEApp.SystemManager.Instance.LOGGER.DebugFormat("渡りシンボルXREFLINK : {0} (signalCode={1})", xrefLink, signalCode);

            // テキスト値の変更をトリガーにXREFLINK属性を更新する
            foreach (DataGridViewRow row in this.gridAtt.Rows)
            {
                var tag = row.Cells[this.ClmTag.Name].Value.ToString();
                // Only the first XREFLINK row is written; without such a row the computed link is
                // only logged.
                if (tag.Equals("XREFLINK"))
                {
                    this.SetCell(row, this.ClmTextString.Name, xrefLink);
                    return;
                }
            }
        }

        /// <summary>
        /// 付属品設定ボタンクリック時イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            // Does nothing without options that have items. The dialog receives the current
            // Options object, and its result is not checked here.
            if (this.Options == null || !this.Options.HasItem)
            {
                return;
            }
            using (FormOptionDataEdit dlg = new FormOptionDataEdit(this.Options))
            {
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// 全属性表示チェック変更イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void chkAllAtt_CheckedChanged(object sender, EventArgs e)
        {
            // Sets IsDisplay on every row to match the header checkbox.
            foreach (DataGridViewRow row in gridAtt.Rows)
            {
                SetCell(row, ClmIsDisplay.Name, chkAllAtt.Checked);
            }
        }

        /// <summary>
        /// 並び替えボタンクリック時イベントハンドラ
        /// </summary>
        /// <param name="sender">イベント発生もと</param>
        /// <param name="e">イベントの情報を格納しているオブジェクト</param>
        private void buttonSortAttribute_Click(object sender, EventArgs e)
        {
            // Loads the names and any saved order, lets the user reorder them in FormPageSort,
            // re-sorts the grid, then writes every OrderMap entry to the ini file. If the sort
            // dialog is cancelled, OrderMap keeps its previous content, which is still applied and
            // saved.
            this.GetAttributeNames();
            this.SetOrderMap(true); // 設定ファイルの値をコピー

            this.SortNewOrder();

            foreach (var order in this.OrderMap)
            {
                // Writing this section makes later dialogs sort with DisplayOrder from their
                // constructor.
                this.iniFile.SetValue(this.Name + FormEditPageSymbol.IniFileSectionIndex, order.Key, order.Value);
            }
        }
        #endregion

        /// <summary>
        /// AttributeNamesを設定する
        /// </summary>
        private void GetAttributeNames()
        {
            // Built once per dialog; later calls reuse it.
            if (this.AttributeNames != null && this.AttributeNames.Any())
            {
                return;
            }

            this.AttributeNames = FormPageSort.ATTRIBUTE_DICTIONARY;
            // Multi-attribute names are added only when their key is not already present, so the
            // single-attribute names take precedence.
            var multiNameDic = FormPageSort.MULTI_ATTRIBUTE_DICTIONARY(5, 15, 20);
            foreach (var keyValue in multiNameDic)
            {
                if (!this.AttributeNames.ContainsKey(keyValue.Key))
                {
                    this.AttributeNames.Add(keyValue.Key, keyValue.Value);
                }
            }
        }

        /// <summary>
        /// 属性値のDisplayOrderを取得する
        /// </summary>
        /// <param name="showDialog">属性値並び替えのダイアログを表示するか</param>
        private void SetOrderMap(bool showDialog = false)
        {
            // OrderMap is read from the ini file only while it is empty; every known attribute
            // gets its saved position, or -1 if none is saved.
            if (this.OrderMap == null || !this.OrderMap.Any())
            {
                // iniファイルで登録されているか確認
                this.OrderMap = new Dictionary<string, int>();

                foreach (string attKey in this.AttributeNames.Keys)
                {
                    int order = this.iniFile.GetValue(this.Name + FormEditPageSymbol.IniFileSectionIndex, attKey, -1);
                    this.OrderMap.Add(attKey, order);
                }
            }

            if (!showDialog)
            {
                return;
            }

            // The sort dialog receives AttributeNames as its key/value list and hands the keys
            // back in the user's order.
            using (FormPageSort dlg = new FormPageSort("Key", "Prompt")
            {
                SortTarget = FormPageSort.eSortTarget.eAttribute,     // ダイアログにしたいシンボルの属性を
                KeyValues = this.AttributeNames
            })
            {
                if (dlg.ShowDialog() != DialogResult.OK)  // ダイアログを出す
                {
                    return;
                }
                // After OK, positions are renumbered from 0 in the returned order; for example
                // keys A, B, C become 0, 1, 2, and tags not in that list then sort last.
                this.OrderMap.Clear();

                int order = 0;
                foreach (KeyValuePair<string, string> item in dlg.KeyValues)
                {
                    this.OrderMap.Add(item.Key, order);
                    order++;
                }
            }
        }

        /// <summary>
        /// 新しい順番でソートする
        /// </summary>
        private void SortNewOrder()
        {
            // The binding source holds the same list as dataItems, so sorting in place reorders
            // both; assigning DataSource again and refreshing makes the grid redraw in the new
            // order.
            List<AttributeField> attributeList = attributeSettingBindingSource.DataSource as List<AttributeField>;
            attributeList.Sort(this.DisplayOrder);
            this.attributeSettingBindingSource.DataSource = attributeList;
            this.gridAtt.Refresh();
        }

        /// <summary>
        /// Orders by OrderMap position using CompareTo. Unsaved tags at -1 sort before saved ones
        /// at 0 and above, tags absent from the map sort last at int.MaxValue, and equal positions
        /// fall back to comparing tag strings. For example TAG=0, LOCATION=1 and an unsaved
        /// MAKER=-1 give MAKER, TAG, LOCATION.
        /// </summary>
        private int DisplayOrder(AttributeField attr1, AttributeField attr2)
        {
            int order1 = this.OrderMap.ContainsKey(attr1.Tag) ? this.OrderMap[attr1.Tag] : int.MaxValue;
            int order2 = this.OrderMap.ContainsKey(attr2.Tag) ? this.OrderMap[attr2.Tag] : int.MaxValue;

            if (order1 != order2)
            {
                return order1.CompareTo(order2);
            }
            return attr1.Tag.CompareTo(attr2.Tag);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// Container owning components such as the binding source; disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnContinue;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button btnCatalog;
        private System.Windows.Forms.Button btnSignalCode;
        private System.Windows.Forms.BindingSource attributeSettingBindingSource;
        private System.Windows.Forms.DataGridView gridAtt;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.CheckBox cbTagCountUp;
        private System.Windows.Forms.CheckBox cbPrimary;
        private System.Windows.Forms.DataGridView gridPinList;
        private System.Windows.Forms.Button btnTag;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmGroup;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmIndex;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmKind;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmPinList;
        /// <summary>
        /// Hidden column holding the parsed contact text that gridPinList_CellDoubleClick compares
        /// against the symbol.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmContact;
        /// <summary>
        /// Hidden column holding the comma-separated real pin list used to fill the TERMINALnn
        /// attributes.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmRealPinList;
        private System.Windows.Forms.Button btnOptions;
        private System.Windows.Forms.CheckBox chkAllAtt;
        private System.Windows.Forms.Button buttonSortAttribute;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ClmIsDisplay;
        private System.Windows.Forms.DataGridViewCheckBoxColumn ClmTag;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmPrompt;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmTextString;
        private System.Windows.Forms.DataGridViewTextBoxColumn ClmHeight;
        /// <summary>
        /// Items come from the constructor's textStyleNames; the column itself is hidden.
        /// </summary>
        private System.Windows.Forms.DataGridViewComboBoxColumn ClmTextStyle;
        private System.Windows.Forms.DataGridViewComboBoxColumn ClmLayer;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only on an explicit Dispose, not when called from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls. gridAtt binds its columns through the binding source by
        /// DataPropertyName to AttributeField properties and enters edit mode when a cell is
        /// entered. Insert and continuous insert both return OK, while cancel returns Cancel and is
        /// the form's CancelButton. cbTagCountUp starts checked, and btnTag starts hidden and
        /// disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.attributeSettingBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.btnCatalog = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnContinue = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.btnSignalCode = new System.Windows.Forms.Button();
            this.gridAtt = new System.Windows.Forms.DataGridView();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cbTagCountUp = new System.Windows.Forms.CheckBox();
            this.cbPrimary = new System.Windows.Forms.CheckBox();
            this.gridPinList = new System.Windows.Forms.DataGridView();
            this.ClmGroup = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmIndex = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmKind = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmPinList = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmContact = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmRealPinList = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnTag = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btnOptions = new System.Windows.Forms.Button();
            this.chkAllAtt = new System.Windows.Forms.CheckBox();
            this.buttonSortAttribute = new System.Windows.Forms.Button();
            this.ClmIsDisplay = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ClmTag = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ClmPrompt = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmTextString = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmHeight = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ClmTextStyle = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.ClmLayer = new System.Windows.Forms.DataGridViewComboBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.attributeSettingBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridAtt)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridPinList)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCatalog
            // 
            this.btnCatalog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCatalog.Location = new System.Drawing.Point(384, 314);
            this.btnCatalog.Name = "btnCatalog";
            this.btnCatalog.Size = new System.Drawing.Size(89, 46);
            this.btnCatalog.TabIndex = 3;
            this.btnCatalog.Text = "カタログとリンク";
            this.btnCatalog.UseVisualStyleBackColor = true;
            this.btnCatalog.Click += new System.EventHandler(this.btnCatalog_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(479, 474);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(94, 30);
            this.btnOK.TabIndex = 10;
            this.btnOK.Text = "挿入";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnContinue
            // 
            this.btnContinue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnContinue.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnContinue.Location = new System.Drawing.Point(384, 474);
            this.btnContinue.Name = "btnContinue";
            this.btnContinue.Size = new System.Drawing.Size(89, 30);
            this.btnContinue.TabIndex = 9;
            this.btnContinue.Text = "連続挿入";
            this.btnContinue.UseVisualStyleBackColor = true;
            this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
            // 
            // button2
            // 
            this.button2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.button2.Location = new System.Drawing.Point(209, -32);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(78, 30);
            this.button2.TabIndex = 12;
            this.button2.Text = "カタログ参照";
            this.button2.UseVisualStyleBackColor = true;
            // 
            // btnSignalCode
            // 
            this.btnSignalCode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSignalCode.Location = new System.Drawing.Point(479, 314);
            this.btnSignalCode.Name = "btnSignalCode";
            this.btnSignalCode.Size = new System.Drawing.Size(94, 46);
            this.btnSignalCode.TabIndex = 4;
            this.btnSignalCode.Text = "呼び合いコード取得";
            this.btnSignalCode.UseVisualStyleBackColor = true;
            this.btnSignalCode.Click += new System.EventHandler(this.btnSignalCode_Click);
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
            this.gridAtt.Location = new System.Drawing.Point(1, 0);
            this.gridAtt.Name = "gridAtt";
            this.gridAtt.RowHeadersVisible = false;
            this.gridAtt.RowTemplate.Height = 21;
            this.gridAtt.Size = new System.Drawing.Size(377, 473);
            this.gridAtt.TabIndex = 1;
            this.gridAtt.CellEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridAtt_CellEnter);
            this.gridAtt.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridAtt_CellValueChanged);
            this.gridAtt.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.gridAtt_DataError);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(576, 474);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 30);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // cbTagCountUp
            // 
            this.cbTagCountUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbTagCountUp.AutoSize = true;
            this.cbTagCountUp.Checked = true;
            this.cbTagCountUp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTagCountUp.Location = new System.Drawing.Point(384, 452);
            this.cbTagCountUp.Name = "cbTagCountUp";
            this.cbTagCountUp.Size = new System.Drawing.Size(132, 16);
            this.cbTagCountUp.TabIndex = 7;
            this.cbTagCountUp.Text = "器具番号カウントアップ";
            this.cbTagCountUp.UseVisualStyleBackColor = true;
            this.cbTagCountUp.CheckedChanged += new System.EventHandler(this.cbTagCountUp_CheckedChanged);
            // 
            // cbPrimary
            // 
            this.cbPrimary.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cbPrimary.AutoSize = true;
            this.cbPrimary.Location = new System.Drawing.Point(384, 430);
            this.cbPrimary.Name = "cbPrimary";
            this.cbPrimary.Size = new System.Drawing.Size(76, 16);
            this.cbPrimary.TabIndex = 6;
            this.cbPrimary.Text = "プライマリー";
            this.cbPrimary.UseVisualStyleBackColor = true;
            // 
            // gridPinList
            // 
            this.gridPinList.AllowUserToAddRows = false;
            this.gridPinList.AllowUserToDeleteRows = false;
            this.gridPinList.AllowUserToResizeRows = false;
            this.gridPinList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.gridPinList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridPinList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ClmGroup,
            this.ClmIndex,
            this.ClmKind,
            this.ClmPinList,
            this.ClmContact,
            this.ClmRealPinList});
            this.gridPinList.Location = new System.Drawing.Point(384, 0);
            this.gridPinList.Name = "gridPinList";
            this.gridPinList.ReadOnly = true;
            this.gridPinList.RowHeadersVisible = false;
            this.gridPinList.RowTemplate.Height = 21;
            this.gridPinList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gridPinList.Size = new System.Drawing.Size(286, 308);
            this.gridPinList.TabIndex = 2;
            this.gridPinList.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gridPinList_CellDoubleClick);
            // 
            // ClmGroup
            // 
            dataGridViewCellStyle1.Format = "N0";
            dataGridViewCellStyle1.NullValue = "0";
            this.ClmGroup.DefaultCellStyle = dataGridViewCellStyle1;
            this.ClmGroup.HeaderText = "Group";
            this.ClmGroup.Name = "ClmGroup";
            this.ClmGroup.ReadOnly = true;
            this.ClmGroup.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ClmGroup.Width = 45;
            // 
            // ClmIndex
            // 
            dataGridViewCellStyle2.Format = "N0";
            dataGridViewCellStyle2.NullValue = "0";
            this.ClmIndex.DefaultCellStyle = dataGridViewCellStyle2;
            this.ClmIndex.HeaderText = "Index";
            this.ClmIndex.Name = "ClmIndex";
            this.ClmIndex.ReadOnly = true;
            this.ClmIndex.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ClmIndex.Width = 45;
            // 
            // ClmKind
            // 
            this.ClmKind.HeaderText = "種別";
            this.ClmKind.Name = "ClmKind";
            this.ClmKind.ReadOnly = true;
            this.ClmKind.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ClmKind.Width = 80;
            // 
            // ClmPinList
            // 
            this.ClmPinList.HeaderText = "端子リスト";
            this.ClmPinList.Name = "ClmPinList";
            this.ClmPinList.ReadOnly = true;
            this.ClmPinList.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ClmPinList.Width = 80;
            // 
            // ClmContact
            // 
            this.ClmContact.HeaderText = "Contact";
            this.ClmContact.Name = "ClmContact";
            this.ClmContact.ReadOnly = true;
            this.ClmContact.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ClmContact.Visible = false;
            // 
            // ClmRealPinList
            // 
            this.ClmRealPinList.HeaderText = "RealPinList";
            this.ClmRealPinList.Name = "ClmRealPinList";
            this.ClmRealPinList.ReadOnly = true;
            this.ClmRealPinList.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.ClmRealPinList.Visible = false;
            // 
            // btnTag
            // 
            this.btnTag.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnTag.Enabled = false;
            this.btnTag.Location = new System.Drawing.Point(576, 314);
            this.btnTag.Name = "btnTag";
            this.btnTag.Size = new System.Drawing.Size(94, 46);
            this.btnTag.TabIndex = 5;
            this.btnTag.Text = "器具番号取得";
            this.btnTag.UseVisualStyleBackColor = true;
            this.btnTag.Visible = false;
            this.btnTag.Click += new System.EventHandler(this.btnSignalCode_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(401, 116);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(252, 77);
            this.label1.TabIndex = 13;
            this.label1.Text = "エラーメッセージ";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.label1.Visible = false;
            // 
            // btnOptions
            // 
            this.btnOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOptions.Enabled = false;
            this.btnOptions.Location = new System.Drawing.Point(576, 438);
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(94, 30);
            this.btnOptions.TabIndex = 8;
            this.btnOptions.Text = "付属品設定";
            this.btnOptions.UseVisualStyleBackColor = true;
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // chkAllAtt
            // 
            this.chkAllAtt.AutoSize = true;
            this.chkAllAtt.Location = new System.Drawing.Point(3, 3);
            this.chkAllAtt.Name = "chkAllAtt";
            this.chkAllAtt.Size = new System.Drawing.Size(48, 16);
            this.chkAllAtt.TabIndex = 0;
            this.chkAllAtt.Text = "表示";
            this.chkAllAtt.UseVisualStyleBackColor = true;
            this.chkAllAtt.CheckedChanged += new System.EventHandler(this.chkAllAtt_CheckedChanged);
            // 
            // buttonSortAttribute
            // 
            this.buttonSortAttribute.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonSortAttribute.Location = new System.Drawing.Point(1, 479);
            this.buttonSortAttribute.Name = "buttonSortAttribute";
            this.buttonSortAttribute.Size = new System.Drawing.Size(94, 30);
            this.buttonSortAttribute.TabIndex = 14;
            this.buttonSortAttribute.Text = "並び替え";
            this.buttonSortAttribute.UseVisualStyleBackColor = true;
            this.buttonSortAttribute.Click += new System.EventHandler(this.buttonSortAttribute_Click);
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
            // FormEditPageSymbol
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(685, 513);
            this.Controls.Add(this.buttonSortAttribute);
            this.Controls.Add(this.chkAllAtt);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.gridPinList);
            this.Controls.Add(this.cbPrimary);
            this.Controls.Add(this.cbTagCountUp);
            this.Controls.Add(this.gridAtt);
            this.Controls.Add(this.btnTag);
            this.Controls.Add(this.btnSignalCode);
            this.Controls.Add(this.btnCatalog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnContinue);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.btnOptions);
            this.Name = "FormEditPageSymbol";
            this.Text = "属性編集";
            this.Load += new System.EventHandler(this.Form_Load);
            ((System.ComponentModel.ISupportInitialize)(this.attributeSettingBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridAtt)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridPinList)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
