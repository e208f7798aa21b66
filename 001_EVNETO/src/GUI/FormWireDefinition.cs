/*
 * Dialog for choosing a wire type and its display options. The constructor loads wire styles from
 * the master database into the combo, then pre-fills the fields, the visibility checkboxes and the
 * color from an existing symbol if one is given. Picking a combo entry copies that style's values
 * into the text boxes, clicking the color button opens a color picker, and OK gathers everything
 * into the public properties. _wireLists and the combo's name list are built in the same order,
 * and isUpdateColor keeps the picker closed while the constructor sets the color itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;

namespace EVNETO.GUI
{
    /// <summary>
    /// ワイヤー種別設定
    /// </summary>
    public partial class FormWireDefinition : FormBase
    {
        /// <summary>ワイヤー種別</summary>
        public WireDefinition WireDef { get; private set; }

        /// <summary>色（ARGB）</summary>
        public int Color { get; private set; }

        /// <summary>色の名称</summary>
        public string ColorName { get; private set; }

        /// <summary>非表示（名称,色,種類,線径,説明）</summary>
        public List<bool> AryInvisible { get; private set; }

        /// <summary>線径設定済みの線番も上書きするか</summary>
        public bool IsOverWrite { get; private set; }

        /// <summary>
        /// Index 0 is the default entry; the rest follow the rows of the master query.
        /// </summary>
        private readonly List<WireDefinition> _wireLists = new List<WireDefinition>();
        /// <summary>
        /// While false, rdbColor_Click returns at once; the constructor clears it only around its
        /// own selection of rdbColor.
        /// </summary>
        private bool isUpdateColor = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="symbol">元の線番（nullの場合は初期値）</param>
        public FormWireDefinition(WireNoSymbol symbol)
        {
            InitializeComponent();

            // 線種マスタ情報
            DataTable dt;
            using (var master = new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                dt = master.Execute(SQLCreater.WireStyleList());
            }
            var wireName = new List<string>();

            // コンボの先頭に空表示レコードを追加
            _wireLists.Add(WireDefinition.GetDefault());
            wireName.Add(_wireLists[0].WireName);
            foreach (DataRow r in dt.Rows)
            {
                _wireLists.Add(new WireDefinition(
                                   r["WireName"].ToString(),
                                   r["Color"].ToString(),
                                   r["Kind"].ToString(),
                                   r["Width"].ToString(),
                                   r["Desc"].ToString()
                                   ));
                wireName.Add(r["WireName"].ToString());
            }
            cmbWire.DataSource = wireName;

            // Before OK, and when no symbol is given, every field counts as hidden, which matches
            // the checkboxes because the designer leaves them unchecked.
            AryInvisible = new List<bool> { true, true, true, true, true };
            // 0 and 1 are the Tag values the designer gives rdbByLayer and rdbColor.
            SetCheck(gBoxWireKind, 0);
            if (symbol == null)
            {
                return;
            }

            // 元の線番の値
            WireDefinition def = symbol.GetWireDef();
            if (def != null)
            {
                if (wireName.Contains(def.WireName))
                {
                    // A DropDownList combo cannot show a name outside its items, so an unknown
                    // name leaves the selection as it is. The text boxes are set afterwards, so
                    // the symbol's own values replace anything the combo handler copied.
                    cmbWire.Text = def.WireName;
                }
                txtColor.Text = def.Color;
                txtKind.Text = def.Kind;
                txtWidth.Text = def.Width;
                txtDesc.Text = def.Desc;
            }

            List<bool> invisible = symbol.GetInvisibleList();
            // A missing or short list counts as visible: with invisible = [false, true], indexes
            // 0, 2, 3 and 4 are checked and index 1 is not.
            Func<int, bool> isVisible = (idx) => (invisible == null || invisible.Count <= idx) ? true : !invisible[idx];
            chkWireName.Checked = isVisible(0);
            chkColor.Checked = isVisible(1);
            chkKind.Checked = isVisible(2);
            chkWidth.Checked = isVisible(3);
            chkDesc.Checked = isVisible(4);

            // An empty name or ByLayer keeps the selection made above. Otherwise the stored ARGB
            // goes on the button's back color and the name on its Tag, where btnOK_Click reads
            // them.
            if (!string.IsNullOrEmpty(symbol.WireColorName) && symbol.WireColorName != "ByLayer")
            {
                isUpdateColor = false;
                SetCheck(gBoxWireKind, 1);
                rdbColor.BackColor = System.Drawing.Color.FromArgb(symbol.WireColor);
                rdbColor.Tag = symbol.WireColorName;
                isUpdateColor = true;
            }
        }

        /// <summary>
        /// コンボ選択時にテキスト色などを選択値変更する
        /// </summary>
        private void cmbWire_SelectedValueChanged(object sender, EventArgs e)
        {
            // On duplicate names the first entry wins.
            var style = _wireLists.FirstOrDefault(w => w.WireName == cmbWire.Text);
            if (style != null)
            {
                txtColor.Text = style.Color;
                txtKind.Text = style.Kind;
                txtWidth.Text = style.Width;
                txtDesc.Text = style.Desc;
            }
        }

        private void rdbColor_Click(object sender, EventArgs e)
        {
            // 値書き換え中は何もしない
            if (!isUpdateColor) return;

            var dialog = new Valrolio.Quavirel.Windows.ColorDialog
            {
                Color = Valrolio.Quavirel.Colors.Color.FromColor(rdbColor.BackColor),
                IncludeByBlockByLayer = false
            };
            if (dialog.ShowDialog() != DialogResult.OK) return;

            rdbColor.BackColor = dialog.Color.ColorValue;
            rdbColor.Tag = dialog.Color.ColorNameForDisplay;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (rdbByLayer.Checked)
            {
                Color = DwgInfoUtils.ColorByLayer.ColorValue.ToArgb();
                ColorName = "ByLayer";
            }
            else
            {
                Color = rdbColor.BackColor.ToArgb();
                // Convert.ToString gives an empty string for a null Tag.
                ColorName = Convert.ToString(rdbColor.Tag);
            }

            WireDef = new WireDefinition(cmbWire.Text, txtColor.Text, txtKind.Text, txtWidth.Text, txtDesc.Text);

            // The order is name, color, kind, width, description, the same indexes the constructor
            // reads; each flag is the inverse of its checkbox.
            AryInvisible = new List<bool>
            {
                !chkWireName.Checked,
                !chkColor.Checked,
                !chkKind.Checked,
                !chkWidth.Checked,
                !chkDesc.Checked,
            };

            IsOverWrite = chkOverWrite.Checked;
        }
    }
}
