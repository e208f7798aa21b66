/*
 * A dialog for entering or editing a wire-number item: its style (via ctlSenban), a wire
 * definition picked from the master wire-style table, a display color, five visibility flags, a
 * fixed flag and a type. Both constructors open the shared master DB connection, load the wire
 * styles into _wireLists and a parallel name list, then fill the controls; FormSenban_FormClosed
 * disconnects that connection. The SenbanFormInfo constructor applies the caller's values first,
 * and for New and Create lets RestoreFromUserIni overwrite them with the last values saved to the
 * user ini. btnOK_Click collects every control into the public properties and Info, and writes
 * them back to the ini unless the form was built for synonym editing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Windows;
using EVNETO.Command.Helper;
using EVNETO.Common.Attribute;
using EVNETO.Common.Ini;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.ProjectObject;

namespace EVNETO.GUI
{
    public class FormSenban : FormBase
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private UserCtrlSenban ctlSenban;
        private System.Windows.Forms.GroupBox gBoxWireKind;
        private System.Windows.Forms.TextBox txtDesc;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txtWidth;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txtKind;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox txtColor;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cmbWire;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton rdbByLayer;
        private System.Windows.Forms.RadioButton rdbColor;
        private System.Windows.Forms.CheckBox chkKind;
        private System.Windows.Forms.CheckBox chkWidth;
        private System.Windows.Forms.CheckBox chkDesc;
        private System.Windows.Forms.CheckBox chkWireName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkColor;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox chkKakutei;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupLineType;
        private System.Windows.Forms.ComboBox comboLineType;

        /// <summary>
        /// This and the next five properties are only assigned in btnOK_Click (AryInvisible also in
        /// the constructors), so they hold meaningful values only after OK.
        /// </summary>
        public WireDefinition WireDef { get; private set; }

        public StyleLineNumber StyleLineNumber { get; private set; }

        public string ColorName { get; private set; }

        /// <summary>
        /// ARGB value, either the library's ByLayer color or rdbColor's back color.
        /// </summary>
        public int Color { get; private set; }

        /// <summary>
        /// Five flags indexed 0 wire name, 1 color, 2 kind, 3 width, 4 desc; true means hidden, the
        /// inverse of the matching check box. The SenbanFormInfo constructor stores the caller's
        /// list object itself, so btnOK_Click writes into the caller's list.
        /// </summary>
        public List<bool> AryInvisible { get; private set; }

        public bool IsKakutei { get; set; }

        public string WireNumberType { get; set; }

        /// <summary>
        /// Stays null until the first OK click creates it; later clicks overwrite the same
        /// instance.
        /// </summary>
        public SenbanFormInfo Info { get; private set; }

        /// <summary>
        /// Index 0 is WireDefinition.GetDefault() and the rest follow the master rows in order,
        /// matching the name list bound to cmbWire entry for entry.
        /// </summary>
        private readonly List<WireDefinition> _wireLists = new List<WireDefinition>();
        /// <summary>
        /// While false, rdbColor_Click returns at once, so color values set by code do not open the
        /// color dialog.
        /// </summary>
        private bool isUpdateColor = true;
        /// <summary>
        /// Cleared only by the synonym constructor; btnOK_Click then skips SaveToUserIni.
        /// </summary>
        private bool _enableWire = true;

        public FormSenban()
        {
            InitializeComponent();
        }

        public FormSenban(SenbanFormInfo info, PageNode pageInfo, ExecMode mode = ExecMode.New)
            : this()
        {
            // Replaces the shared connection on SystemManager; the wire-style query here and
            // GetAttributePrompts read through it, and FormClosed disconnects it.
            SystemManager.Instance.MasterDB = new DBConnection(SystemManager.Instance.MasterDBPath, true);

            // ワイヤー情報
            AryInvisible = info.AryInvisible;

            // 線番設定
            ctlSenban.SetFormItem(info.Style);

            // 線種マスタ情報
            var dt = SystemManager.Instance.MasterDB.Execute(SQLCreater.WireStyleList());
            var wireName = new List<string>();

            // コンボの先頭に空表示レコードを追加
            _wireLists.Insert(0, WireDefinition.GetDefault());
            // The default entry is inserted first so the combo's top item maps to _wireLists[0].
            wireName.Insert(0, _wireLists[0].WireName);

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

            // cmbWire is a DropDownList, so its Text can only take a value present in this list,
            // hence the Exists check before assigning it.
            cmbWire.DataSource = wireName;

            // マスタ上の線種名称が存在した場合のみ
            if (wireName.Exists(r => r == info.WireDef.WireName))
            {
                // Selecting the name can raise cmbWire_SelectedValueChanged, which fills the boxes
                // from the master row; the next four lines then put the caller's stored values
                // over them.
                cmbWire.Text = info.WireDef.WireName;
                txtColor.Text = info.WireDef.Color;
                txtKind.Text = info.WireDef.Kind;
                txtWidth.Text = info.WireDef.Width;
                txtDesc.Text = info.WireDef.Desc;
            }

            // Returns the check-box state for a flag: the inverse of the stored flag, or true when
            // the index is outside the list, e.g. a three-entry list leaves index 3 and 4 checked.
            Func<int, bool> IsEnabled = (idx) =>
            { 
                bool isVisible = true;
                if ((idx >= 0) && (info.AryInvisible.Count > idx)) isVisible = !info.AryInvisible[idx];
                return isVisible;
            };
            
            chkWireName.Checked = IsEnabled(0);
            chkColor.Checked = IsEnabled(1);
            chkKind.Checked = IsEnabled(2);
            chkWidth.Checked = IsEnabled(3);
            chkDesc.Checked = IsEnabled(4);

            // 色
            if (info.ColorName == "ByLayer")
            {
                // ByLayer色
                SetCheck(gBoxWireKind, 0);
            }
            else
            {
                // 被覆色
                isUpdateColor = false;
                // isUpdateColor is cleared around these steps so a Click raised while switching to
                // rdbColor does not open the color dialog.
                SetCheck(gBoxWireKind, 1);
                rdbColor.BackColor = System.Drawing.Color.FromArgb(info.Color);
                // The Tag carries the color name that btnOK_Click reads back into ColorName.
                rdbColor.Tag = info.ColorName;
                isUpdateColor = true;
            }

            if (mode == ExecMode.New || mode == ExecMode.Create)
            {
                // Runs after the caller's values are applied, so saved ini values replace them;
                // Edit and Copy keep the caller's values.
                RestoreFromUserIni(wireName);
            }

            if (mode == ExecMode.Edit)
            {
                // In Edit mode ctlSenban gets NoMoveEnable and UnVisibleCoutup; their effect lies
                // inside that control.
                ctlSenban.NoMoveEnable = true;
                ctlSenban.UnVisibleCoutup();
            }
            else if (mode == ExecMode.Copy)
            {
                // Copy keeps the caller's line type fixed.
                comboLineType.Enabled = false;
            }

            // 確定線番か（チェックあり = 確定線番）
            chkKakutei.Checked = info.IsKakutei;
            WireNumberType = info.WireNumberType;

            // 一部項目の入力許可変更
            var isEnabled = mode != ExecMode.Copy;
            // isEnabled is false only in Copy mode, which locks the wire kind, the fixed flag and
            // the style group.
            gBoxWireKind.Enabled = isEnabled;
            chkKakutei.Enabled = isEnabled;      // 確定線番は線番設定項目にグループ化しているので別出し
            label4.Enabled = isEnabled;
            ctlSenban.gBoxSenban.Enabled = isEnabled;

            // EditAttributesOnly locks position and angle but leaves the other groups as set
            // above.
            var isEnabled2 = mode != ExecMode.EditAttributesOnly;
            ctlSenban.gBoxPosition.Enabled = isEnabled2;    // 位置調整不可
            ctlSenban.gBoxSenbanAngle.Enabled = isEnabled2;  // 向き調整不可
        }

        /// <summary>
        /// フォームロード時に呼び出される
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // The line-type items are added here rather than in the constructor; comboLineType is
            // not a DropDownList, so any WireNumberType text, even one not in the list, is shown
            // as is.
            base.OnLoad(e);

            comboLineType.Items.Add("コモン線");
            comboLineType.Items.Add("アース");
            comboLineType.Text = WireNumberType;
        }

        /// <summary>
        /// シノニム編集用初期化
        /// </summary>
        /// <param name="styleValue"></param>
        public FormSenban(StyleLineNumber styleValue)
        {
            // Does not chain to this(), so it calls InitializeComponent itself.
            InitializeComponent();

            SystemManager.Instance.MasterDB = new DBConnection(SystemManager.Instance.MasterDBPath, true);

            // ワイヤー情報
            AryInvisible = new List<bool> { true, true, true, true, true };

            // 線番設定
            ctlSenban.SetFormItem(styleValue);

            // 線種マスタ情報
            var dt = SystemManager.Instance.MasterDB.Execute(SQLCreater.WireStyleList());
            var wireName = new List<string>();

            // コンボの先頭に空表示レコードを追加
            _wireLists.Insert(0, WireDefinition.GetDefault());
            wireName.Insert(0, _wireLists[0].WireName);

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

            // ワイヤー種別非活性
            gBoxWireKind.Enabled = false;
            // With wire input disabled, OK does not save wire settings to the ini.
            _enableWire = false;

            // 位置設定は左上
            ctlSenban.SetPositionBox = 1;

            // Restores only the check boxes and color unless the saved wire name is in wireName.
            RestoreFromUserIni(wireName);
        }

        /// <summary>
        /// OKボタンがクリックされたとき
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Runs before the form closes, since btnOK's DialogResult is OK.
            StyleLineNumber = ctlSenban.GetFormItem();

            if (rdbByLayer.Checked)
            {
                Color = DwgInfoUtils.ColorByLayer.ColorValue.ToArgb();
                ColorName = "ByLayer";
            }
            else
            {
                Color = rdbColor.BackColor.ToArgb();
                // ColorName comes from Tag, which the constructor, the color dialog or the ini
                // last set.
                ColorName = rdbColor.Tag.ToString();
            }

            WireDef = new WireDefinition(
                cmbWire.Text,
                txtColor.Text,
                txtKind.Text,
                txtWidth.Text,
                txtDesc.Text
                );

            // Check boxes mean shown and flags mean hidden, so each value is inverted.
            AryInvisible[0] = !chkWireName.Checked;
            AryInvisible[1] = !chkColor.Checked;
            AryInvisible[2] = !chkKind.Checked;
            AryInvisible[3] = !chkWidth.Checked;
            AryInvisible[4] = !chkDesc.Checked;

            IsKakutei = chkKakutei.Checked;

            WireNumberType = comboLineType.Text;

            if (_enableWire)
            {
                // ワイヤー情報が活性の場合（シノニム以外はワイヤー入力を保存する）
                SaveToUserIni();
            }

            // Only the fields below are written; Position and IsOverWrite keep whatever the
            // instance already held.
            if (Info == null) Info = new SenbanFormInfo();
            Info.Style = StyleLineNumber;
            Info.WireDef = WireDef;
            Info.IsCountup = IsCountUp();
            Info.IsNoMove = IsNoMove();
            Info.Color = Color;
            Info.ColorName = ColorName;
            Info.AryInvisible = AryInvisible;
            Info.IsKakutei = IsKakutei;
            Info.WireNumberType = WireNumberType;
        }

        private void FormSenban_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Pairs with the connection each constructor opens.
            SystemManager.Instance.MasterDB.Disconnect();
        }

        /// <summary>
        /// カウントアップするか
        /// </summary>
        /// <returns></returns>
        public bool IsCountUp()
        {
            return ctlSenban.chkCountup.Checked;
        }

        /// <summary>
        /// 移動不可にするか
        /// </summary>
        /// <returns></returns>
        public bool IsNoMove()
        {
            return ctlSenban.IsNoMove;
        }

        /// <summary>
        /// コンボ選択時にテキスト色などを選択値変更する
        /// </summary>
        private void cmbWire_SelectedValueChanged(object sender, EventArgs e)
        {
            // Uses only the first match; when no entry matches, the boxes keep their current text.
            var styleList = _wireLists.Where(w => w.WireName == cmbWire.Text);

            foreach (var style in styleList)
            {
                txtColor.Text = style.Color;
                txtKind.Text = style.Kind;
                txtWidth.Text = style.Width;
                txtDesc.Text = style.Desc;
                break;
            }
        }

        private void rdbColor_Click(object sender, EventArgs e)
        {
            // 値書き換え中は何もしない
            if (!isUpdateColor) return;

            var currentColor = Valrolio.Quavirel.Colors.Color.FromColor(rdbColor.BackColor);
            var newColor = ShowColorDialog(currentColor);

            // Null means the dialog was cancelled, so the current color stays.
            if (newColor == null) return;

            rdbColor.BackColor = newColor.ColorValue;
            rdbColor.Tag = newColor.ColorNameForDisplay;
        }

        /// <summary>
        /// ByBlock and ByLayer are left out of the dialog because ByLayer has its own radio button.
        /// </summary>
        private static Valrolio.Quavirel.Colors.Color ShowColorDialog(Valrolio.Quavirel.Colors.Color currentColor)
        {
            var dialog = new Valrolio.Quavirel.Windows.ColorDialog
            {
                Color = currentColor,
                IncludeByBlockByLayer = false
            };

            if (dialog.ShowDialog() != DialogResult.OK) return null;

            return dialog.Color;
        }

        /// <summary>
        /// ユーザー定義iniファイルから設定値を復元
        /// </summary>
        /// <param name="wireNameList"></param>
        private void RestoreFromUserIni(IEnumerable<string> wireNameList)
        {
            SystemManager.Instance.LOGGER.Debug("前回値からの復元");

            // Every key uses the form's Name as the section and the control's Name as the key,
            // matching SaveToUserIni.
            var ini = new IniFile(IniFile.FileKind.User);

            // Each GetValue passes the current value as the default, so a missing key keeps what
            // the constructor set.
            var wireName = ini.GetValue(Name, cmbWire.Name, cmbWire.Text);
            // Text box values are restored only when the saved wire name is still in the master
            // list, so stale definitions are not shown.
            if (wireNameList.Any(name => name == wireName))
            {
                cmbWire.Text = wireName;

                Action<TextBox> setTextBoxValue = (textBox) =>
                {
                    textBox.Text = ini.GetValue(Name, textBox.Name, textBox.Text);
                };

                setTextBoxValue(txtColor);
                setTextBoxValue(txtKind);
                setTextBoxValue(txtWidth);
                setTextBoxValue(txtDesc);
            }

            Action<CheckBox> setCheckBoxValue = (chk) =>
            {
                // Unlike the other items, a missing check-box key defaults to 0, which unchecks
                // the box.
                chk.Checked = ini.GetValue(Name, chk.Name, 0) == 1;
            };
            setCheckBoxValue(chkWireName);
            setCheckBoxValue(chkColor);
            setCheckBoxValue(chkKind);
            setCheckBoxValue(chkWidth);
            setCheckBoxValue(chkDesc);

            rdbByLayer.Checked = ini.GetValue(Name, rdbByLayer.Name, rdbByLayer.Checked ? 1 : 0) == 1;
            rdbColor.Checked = ini.GetValue(Name, rdbColor.Name, rdbColor.Checked ? 1 : 0) == 1;
            // A missing key keeps the color chosen earlier in the constructor.
            rdbColor.BackColor = System.Drawing.Color.FromArgb(ini.GetValue(Name, rdbColor.Name + "_Color", rdbColor.BackColor.ToArgb()));
            // Convert.ToString turns a null Tag into an empty default instead of throwing.
            rdbColor.Tag = ini.GetValue(Name, rdbColor.Name + "_ColorName", Convert.ToString(rdbColor.Tag));
        }

        /// <summary>
        /// ユーザー定義iniファイルに画面項目を保存
        /// </summary>
        private void SaveToUserIni()
        {
            // Writes the same keys RestoreFromUserIni reads; booleans are stored as 1 or 0.
            SystemManager.Instance.LOGGER.Debug("画面上の値の保存");

            var ini = new IniFile(IniFile.FileKind.User);

            ini.SetValue(Name, cmbWire.Name, cmbWire.Text);

            Action<TextBox> setTextBoxValue = (textBox) =>
            {
                ini.SetValue(Name, textBox.Name, textBox.Text);
            };
            setTextBoxValue(txtColor);
            setTextBoxValue(txtKind);
            setTextBoxValue(txtWidth);
            setTextBoxValue(txtDesc);

            Action<CheckBox> setCheckValue = (chk) =>
            {
                ini.SetValue(Name, chk.Name, chk.Checked ? 1 : 0);
            };
            setCheckValue(chkWireName);
            setCheckValue(chkColor);
            setCheckValue(chkKind);
            setCheckValue(chkWidth);
            setCheckValue(chkDesc);

            ini.SetValue(Name, rdbByLayer.Name, rdbByLayer.Checked ? 1 : 0);
            ini.SetValue(Name, rdbColor.Name, rdbColor.Checked ? 1 : 0);
            // The color is stored as its ARGB integer so FromArgb can rebuild it on restore.
            ini.SetValue(Name, rdbColor.Name + "_Color", rdbColor.BackColor.ToArgb());
            ini.SetValue(Name, rdbColor.Name + "_ColorName", (string)rdbColor.Tag);
        }

        /// <summary>
        /// Returns null for a null info, an empty kindCode, no matching row or a query error (after
        /// showing the error); otherwise returns the non-empty values from the first row, so a
        /// position in the list does not match a column index.
        /// </summary>
        private List<string> GetAttributePrompts(AttributeInfo info, string kindCode)
        {
            if (info == null || string.IsNullOrEmpty(kindCode)) return null;

            var attPrompts = new List<string>();

            try
            {
                // Doubles single quotes so the text values sit inside the SQL string literals;
                // BaseID is inserted as is.
                Func<object, string> quote = (value) => Convert.ToString(value).Replace("'", "''");

                var sql = string.Format("SELECT {0} FROM M_Attribute WHERE Category = '{1}' AND BaseID = {2} AND InfoName = '{3}';",
                                        SQLCreater.InfoFields(AppConstants.Attribute.FieldCount), quote(kindCode), info.BaseID, quote(info.InfoName));

                var dt = SystemManager.Instance.MasterDB.Execute(sql);

                if (dt.Rows.Count <= 0) return null;

                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    var prompt = dt.Rows[0][i].ToString();
                    if (!string.IsNullOrEmpty(prompt)) attPrompts.Add(prompt);
                }
            }
            catch (Exception ex)
            {
                EVNETO.Common.Interaction.Message.Error(ex);
                return null;
            }

            return attPrompts;
        }

        /// <summary>
        /// ローカル名称を変換する
        /// ※選択した項目（名称、説明...）のデータのみ変換
        /// </summary>
        /// <param name="items">ワイヤー定義</param>
        /// <param name="bProj">プロジェクト形式か</param>
        public void ConvertItems(ref string[] items, bool bProj)
        {
            // Returns at once for a null or empty array; otherwise each element is converted in
            // place through WireNoUtils.ConvertItem with the same bProj.
            if ((items == null) || (!items.Any())) return;

            for (int i = 0; i < items.Length; i++)
            {
                WireNoUtils.ConvertItem(ref items[i], bProj);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: btnOK and btnCancel close the dialog through their DialogResult values,
        /// btnCancel is also the CancelButton, rdbByLayer starts checked, and the Click,
        /// SelectedValueChanged and FormClosed handlers are hooked up here.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.ctlSenban = new UserCtrlSenban();
            this.gBoxWireKind = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.rdbByLayer = new System.Windows.Forms.RadioButton();
            this.rdbColor = new System.Windows.Forms.RadioButton();
            this.chkKind = new System.Windows.Forms.CheckBox();
            this.chkWidth = new System.Windows.Forms.CheckBox();
            this.chkDesc = new System.Windows.Forms.CheckBox();
            this.chkWireName = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkColor = new System.Windows.Forms.CheckBox();
            this.txtDesc = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.txtWidth = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.txtKind = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.txtColor = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.cmbWire = new System.Windows.Forms.ComboBox();
            this.chkKakutei = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupLineType = new System.Windows.Forms.GroupBox();
            this.comboLineType = new System.Windows.Forms.ComboBox();
            this.gBoxWireKind.SuspendLayout();
            this.groupLineType.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(294, 514);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 30);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "終了";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(204, 514);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 30);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "挿入";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // ctlSenban
            // 
            this.ctlSenban.Location = new System.Drawing.Point(3, 3);
            this.ctlSenban.Name = "ctlSenban";
            this.ctlSenban.Size = new System.Drawing.Size(624, 495);
            this.ctlSenban.TabIndex = 0;
            // 
            // gBoxWireKind
            // 
            this.gBoxWireKind.Controls.Add(this.label2);
            this.gBoxWireKind.Controls.Add(this.rdbByLayer);
            this.gBoxWireKind.Controls.Add(this.rdbColor);
            this.gBoxWireKind.Controls.Add(this.chkKind);
            this.gBoxWireKind.Controls.Add(this.chkWidth);
            this.gBoxWireKind.Controls.Add(this.chkDesc);
            this.gBoxWireKind.Controls.Add(this.chkWireName);
            this.gBoxWireKind.Controls.Add(this.label1);
            this.gBoxWireKind.Controls.Add(this.chkColor);
            this.gBoxWireKind.Controls.Add(this.txtDesc);
            this.gBoxWireKind.Controls.Add(this.label13);
            this.gBoxWireKind.Controls.Add(this.txtWidth);
            this.gBoxWireKind.Controls.Add(this.label12);
            this.gBoxWireKind.Controls.Add(this.txtKind);
            this.gBoxWireKind.Controls.Add(this.label9);
            this.gBoxWireKind.Controls.Add(this.txtColor);
            this.gBoxWireKind.Controls.Add(this.label3);
            this.gBoxWireKind.Controls.Add(this.label8);
            this.gBoxWireKind.Controls.Add(this.cmbWire);
            this.gBoxWireKind.Location = new System.Drawing.Point(325, 121);
            this.gBoxWireKind.Name = "gBoxWireKind";
            this.gBoxWireKind.Size = new System.Drawing.Size(289, 192);
            this.gBoxWireKind.TabIndex = 1;
            this.gBoxWireKind.TabStop = false;
            this.gBoxWireKind.Text = "ワイヤー種別";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 166);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(65, 12);
            this.label2.TabIndex = 5;
            this.label2.Text = "図面表示色";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // rdbByLayer
            // 
            this.rdbByLayer.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbByLayer.Checked = true;
            this.rdbByLayer.Location = new System.Drawing.Point(81, 159);
            this.rdbByLayer.Name = "rdbByLayer";
            this.rdbByLayer.Size = new System.Drawing.Size(79, 26);
            this.rdbByLayer.TabIndex = 8;
            this.rdbByLayer.TabStop = true;
            this.rdbByLayer.Tag = "0";
            this.rdbByLayer.Text = "ByLayer";
            this.rdbByLayer.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbByLayer.UseVisualStyleBackColor = true;
            // 
            // rdbColor
            // 
            this.rdbColor.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbColor.Location = new System.Drawing.Point(163, 159);
            this.rdbColor.Name = "rdbColor";
            this.rdbColor.Size = new System.Drawing.Size(79, 26);
            this.rdbColor.TabIndex = 9;
            this.rdbColor.Tag = "1";
            this.rdbColor.Text = "被覆色";
            this.rdbColor.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbColor.UseVisualStyleBackColor = true;
            this.rdbColor.Click += new System.EventHandler(this.rdbColor_Click);
            // 
            // chkKind
            // 
            this.chkKind.AutoSize = true;
            this.chkKind.Location = new System.Drawing.Point(264, 87);
            this.chkKind.Name = "chkKind";
            this.chkKind.Size = new System.Drawing.Size(15, 14);
            this.chkKind.TabIndex = 9;
            this.chkKind.UseVisualStyleBackColor = true;
            // 
            // chkWidth
            // 
            this.chkWidth.AutoSize = true;
            this.chkWidth.Location = new System.Drawing.Point(264, 112);
            this.chkWidth.Name = "chkWidth";
            this.chkWidth.Size = new System.Drawing.Size(15, 14);
            this.chkWidth.TabIndex = 9;
            this.chkWidth.UseVisualStyleBackColor = true;
            // 
            // chkDesc
            // 
            this.chkDesc.AutoSize = true;
            this.chkDesc.Location = new System.Drawing.Point(264, 137);
            this.chkDesc.Name = "chkDesc";
            this.chkDesc.Size = new System.Drawing.Size(15, 14);
            this.chkDesc.TabIndex = 9;
            this.chkDesc.UseVisualStyleBackColor = true;
            // 
            // chkWireName
            // 
            this.chkWireName.AutoSize = true;
            this.chkWireName.Location = new System.Drawing.Point(264, 36);
            this.chkWireName.Name = "chkWireName";
            this.chkWireName.Size = new System.Drawing.Size(15, 14);
            this.chkWireName.TabIndex = 7;
            this.chkWireName.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(257, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 12);
            this.label1.TabIndex = 6;
            this.label1.Text = "表示";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // chkColor
            // 
            this.chkColor.AutoSize = true;
            this.chkColor.Location = new System.Drawing.Point(264, 62);
            this.chkColor.Name = "chkColor";
            this.chkColor.Size = new System.Drawing.Size(15, 14);
            this.chkColor.TabIndex = 8;
            this.chkColor.UseVisualStyleBackColor = true;
            // 
            // txtDesc
            // 
            this.txtDesc.Location = new System.Drawing.Point(81, 134);
            this.txtDesc.Name = "txtDesc";
            this.txtDesc.Size = new System.Drawing.Size(161, 19);
            this.txtDesc.TabIndex = 4;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(46, 137);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(29, 12);
            this.label13.TabIndex = 4;
            this.label13.Text = "説明";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtWidth
            // 
            this.txtWidth.Location = new System.Drawing.Point(81, 109);
            this.txtWidth.Name = "txtWidth";
            this.txtWidth.Size = new System.Drawing.Size(161, 19);
            this.txtWidth.TabIndex = 3;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(28, 112);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(47, 12);
            this.label12.TabIndex = 3;
            this.label12.Text = "線の太さ";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtKind
            // 
            this.txtKind.Location = new System.Drawing.Point(81, 84);
            this.txtKind.Name = "txtKind";
            this.txtKind.Size = new System.Drawing.Size(161, 19);
            this.txtKind.TabIndex = 2;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(46, 87);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(29, 12);
            this.label9.TabIndex = 2;
            this.label9.Text = "線種";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // txtColor
            // 
            this.txtColor.Location = new System.Drawing.Point(81, 59);
            this.txtColor.Name = "txtColor";
            this.txtColor.Size = new System.Drawing.Size(161, 19);
            this.txtColor.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(46, 36);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 12);
            this.label3.TabIndex = 0;
            this.label3.Text = "名称";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(34, 62);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(41, 12);
            this.label8.TabIndex = 1;
            this.label8.Text = "被覆色";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cmbWire
            // 
            this.cmbWire.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbWire.FormattingEnabled = true;
            this.cmbWire.Location = new System.Drawing.Point(81, 33);
            this.cmbWire.Name = "cmbWire";
            this.cmbWire.Size = new System.Drawing.Size(162, 20);
            this.cmbWire.TabIndex = 0;
            this.cmbWire.SelectedValueChanged += new System.EventHandler(this.cmbWire_SelectedValueChanged);
            // 
            // chkKakutei
            // 
            this.chkKakutei.AutoSize = true;
            this.chkKakutei.Location = new System.Drawing.Point(361, 377);
            this.chkKakutei.Name = "chkKakutei";
            this.chkKakutei.Size = new System.Drawing.Size(99, 16);
            this.chkKakutei.TabIndex = 3;
            this.chkKakutei.Text = "確定線番とする";
            this.chkKakutei.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(371, 396);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(221, 30);
            this.label4.TabIndex = 4;
            this.label4.Text = "※\u3000確定された線番は、線番リセット機能で\u3000\u3000\u3000線番が更新されません。";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupLineType
            // 
            this.groupLineType.Controls.Add(this.comboLineType);
            this.groupLineType.Location = new System.Drawing.Point(325, 319);
            this.groupLineType.Name = "groupLineType";
            this.groupLineType.Size = new System.Drawing.Size(289, 52);
            this.groupLineType.TabIndex = 2;
            this.groupLineType.TabStop = false;
            this.groupLineType.Text = "線番種別";
            // 
            // comboLineType
            // 
            this.comboLineType.FormattingEnabled = true;
            this.comboLineType.Location = new System.Drawing.Point(81, 18);
            this.comboLineType.Name = "comboLineType";
            this.comboLineType.Size = new System.Drawing.Size(162, 20);
            this.comboLineType.TabIndex = 0;
            // 
            // FormSenban
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(629, 556);
            this.Controls.Add(this.groupLineType);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.chkKakutei);
            this.Controls.Add(this.gBoxWireKind);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.ctlSenban);
            this.Name = "FormSenban";
            this.Text = "線番";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormSenban_FormClosed);
            this.gBoxWireKind.ResumeLayout(false);
            this.gBoxWireKind.PerformLayout();
            this.groupLineType.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// 線番画面の入出力情報
        /// </summary>
        public class SenbanFormInfo
        {
            public bool IsCountup;
            public bool IsNoMove;
            public StyleLineNumber Style;
            public WireDefinition WireDef;
            /// <summary>
            /// Nullable and never read or written by this form.
            /// </summary>
            public Point3d? Position;
            public bool IsKakutei;
            public bool IsOverWrite;
            public string WireNumberType;
            /// <summary>
            /// Defaults to all hidden, ByLayer, and the ByLayer ARGB value; the constructor checks
            /// ColorName against "ByLayer" to pick the radio button.
            /// </summary>
            public List<bool> AryInvisible = new List<bool> { true, true, true, true, true };
            public string ColorName = "ByLayer";
            public int Color = DwgInfoUtils.ColorByLayer.ColorValue.ToArgb();
        }

        /// <summary>
        /// 実行モード
        /// </summary>
        public enum ExecMode
        {
            /// <summary>
            /// New and Create behave alike here: both restore the last saved ini values.
            /// </summary>
            New = 0,
            Create = 1,
            Edit = 2,
            Copy = 3,
            EditAttributesOnly = 4,
        }
    }
}
