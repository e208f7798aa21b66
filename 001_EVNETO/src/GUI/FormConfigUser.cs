/*
 * Edits per-mode grid and snap settings kept in the ConfigSwitch section of the user INI file. On
 * load, each of the three mode tabs reads its same-XY checkbox, its grid and snap ON/OFF state and
 * its X/Y spacing. Missing keys fall back to true, CheckOn and 5. The OK button writes the same
 * keys back, plus the active mode number. Per-mode controls are reached through parallel arrays
 * indexed by tab number minus one, so the tab count and the arrays must stay the same length. Each
 * X/Y spinner pair is cross-linked through its Tag, so while the pair's checkbox is checked,
 * editing one spinner copies the value to the other.
 */
using EVNETO.Common.IJEApp;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.GUI
{
    /// <summary>
    /// InitializeComponent wires the handlers: Load goes to FormConfigSet_Load, each ON radio
    /// button's CheckedChanged to rdb_Click, and every X/Y spinner's ValueChanged to
    /// num_ValueChanged.
    /// </summary>
    public class FormConfigUser : FormBase
    {
        /// <summary>
        /// Opened on the user INI file; every read and write in this form goes to its ConfigSwitch
        /// section.
        /// </summary>
        private readonly Common.Ini.IniFile _ini = new Common.Ini.IniFile(Common.Ini.IniFile.FileKind.User);

        /// <summary>
        /// Compared against GetCheck results, and used as the default for missing grid and snap
        /// keys; in the designer the ON radio buttons carry Tag "1" and the OFF ones "0".
        /// </summary>
        private const int CheckOn = 1;
        /// <summary>
        /// One group box per mode tab; index 0 is mode 1.
        /// </summary>
        private readonly GroupBox[] _gridBoxs;
        private readonly GroupBox[] _snapBoxs;
        /// <summary>
        /// Per mode, element 0 is the X spinner and element 1 the Y spinner; load, save and the Tag
        /// links all rely on that order.
        /// </summary>
        private readonly NumericUpDown[][] _gridNums;
        private readonly NumericUpDown[][] _snapNums;
        /// <summary>
        /// Same-XY checkboxes per mode; num_ValueChanged reaches them through the spinner Tags
        /// rather than this array.
        /// </summary>
        private readonly CheckBox[] _chkBoxs;

        public FormConfigUser()
        {
            // Must run first, because the arrays below capture the designer-created controls,
            // which are still null before this call.
            this.InitializeComponent();

            this._gridBoxs = new GroupBox[] { this.gboxGrid1, this.gboxGrid2, this.gboxGrid3 };
            this._snapBoxs = new GroupBox[] { this.gboxSnap1, this.gboxSnap2, this.gboxSnap3 };

            this._gridNums = new NumericUpDown[][]
            {
                new NumericUpDown[] { this.numGridX1, this.numGridY1 },
                new NumericUpDown[] { this.numGridX2, this.numGridY2 },
                new NumericUpDown[] { this.numGridX3, this.numGridY3 }
            };
            this._snapNums = new NumericUpDown[][]
            {
                new NumericUpDown[] { this.numSnapX1, this.numSnapY1 },
                new NumericUpDown[] { this.numSnapX2, this.numSnapY2 },
                new NumericUpDown[] { this.numSnapX3, this.numSnapY3 }
            };

            this._chkBoxs = new System.Windows.Forms.CheckBox[] { this.chkSameXY1, this.chkSameXY2, this.chkSameXY3 };

            // Each spinner's Tag becomes {checkbox, partner spinner}, the shape num_ValueChanged
            // casts to. Because this runs after InitializeComponent, it replaces the string Tags
            // the designer gives the mode-3 spinners.
            for (int i = 0; i < 3; i++)
            {
                this._gridNums[i][0].Tag = new object[] { this._chkBoxs[i], this._gridNums[i][1] };
                this._gridNums[i][1].Tag = new object[] { this._chkBoxs[i], this._gridNums[i][0] };

                this._snapNums[i][0].Tag = new object[] { this._chkBoxs[i], this._snapNums[i][1] };
                this._snapNums[i][1].Tag = new object[] { this._chkBoxs[i], this._snapNums[i][0] };
            }
        }

        private void FormConfigSet_Load(object sender, EventArgs e)
        {
            try
            {
                // Fills a blank spinner with a fallback text, then attaches the handler that
                // refills it whenever it is cleared later.
                Action<NumericUpDown, string> disableEmpty = (nud, defVal) =>
                {
                    if (string.IsNullOrWhiteSpace(nud.Text)) nud.Text = defVal;
                    nud.TextChanged += DisableEmptyNumericUpDownText;
                };

                // Mode numbers are 1-based in the INI keys, so key "grid2" maps to array index 1.
                // The bound is the tab count, which must not exceed the three-element arrays.
                for (int i = 1; i <= this.tabControl.TabCount; i++)
                {
                    // bool.Parse accepts only true or false text, in any case. Other stored text
                    // throws, and the catch logs it and skips all remaining loading, leaving the
                    // designer defaults.
                    this._chkBoxs[i - 1].Checked = bool.Parse(this._ini.GetValue("ConfigSwitch", "IsSameXY" + i, "true"));

                    SetCheck(this._gridBoxs[i - 1], this._ini.GetValue("ConfigSwitch", "grid" + i, CheckOn));

                    this._gridNums[i - 1][0].Text = this._ini.GetValue("ConfigSwitch", "gridValueX" + i, "5");
                    this._gridNums[i - 1][1].Text = this._ini.GetValue("ConfigSwitch", "gridValueY" + i, "5");

                    foreach (NumericUpDown nud in this._gridNums[i - 1]) disableEmpty(nud, "5");

                    SetCheck(this._snapBoxs[i - 1], this._ini.GetValue("ConfigSwitch", "snap" + i, CheckOn));

                    this._snapNums[i - 1][0].Text = this._ini.GetValue("ConfigSwitch", "snapValueX" + i, "5");
                    this._snapNums[i - 1][1].Text = this._ini.GetValue("ConfigSwitch", "snapValueY" + i, "5");

                    foreach (NumericUpDown nud in this._snapNums[i - 1]) disableEmpty(nud, "5");
                }

                // Set before the saved mode is applied, so a stored value up to the tab count (3)
                // fits; Minimum is 1 from the designer.
                this.numMode.Maximum = this.tabControl.TabCount;
                this.numMode.Text = this._ini.GetValue("ConfigSwitch", "mode", "1");
                disableEmpty(this.numMode, this.numMode.Minimum.ToString());
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // Writes the same keys the load reads. Spacing and mode are stored as the control
                // Text, not Value, so the INI gets whatever the box displays.
                for (int i = 1; i <= this.tabControl.TabCount; i++)
                {
                    this._ini.SetValue("ConfigSwitch", "IsSameXY" + i, this._chkBoxs[i - 1].Checked.ToString());

                    this._ini.SetValue("ConfigSwitch", "grid" + i, GetCheck(this._gridBoxs[i - 1]));
                    this._ini.SetValue("ConfigSwitch", "gridValueX" + i, this._gridNums[i - 1][0].Text);
                    this._ini.SetValue("ConfigSwitch", "gridValueY" + i, this._gridNums[i - 1][1].Text);
                    this._ini.SetValue("ConfigSwitch", "snap" + i, GetCheck(this._snapBoxs[i - 1]));
                    this._ini.SetValue("ConfigSwitch", "snapValueX" + i, this._snapNums[i - 1][0].Text);
                    this._ini.SetValue("ConfigSwitch", "snapValueY" + i, this._snapNums[i - 1][1].Text);
                }

                this._ini.SetValue("ConfigSwitch", "mode", this.numMode.Text);
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }

        /// <summary>
        /// Wired only to CheckedChanged of the ON buttons. It therefore runs both when ON becomes
        /// checked and when picking OFF unchecks it, and each time it enables the spinner panel
        /// exactly when the group reads as ON.
        /// </summary>
        private void rdb_Click(object sender, EventArgs e)
        {
            try
            {
                var rdb = (RadioButton)sender;
                if (rdb == null) return;

                var box = (GroupBox)rdb.Parent;
                if (box == null) return;

                foreach (var panel in box.Controls.OfType<Panel>())
                {
                    panel.Enabled = GetCheck(box) == CheckOn;
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }

        /// <summary>
        /// Mirrors a spinner's value into its partner while the shared checkbox is checked. Setting
        /// the partner raises its own ValueChanged, which writes the same value back; NumericUpDown
        /// raises nothing for an unchanged value, so the exchange ends after one round.
        /// </summary>
        private void num_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                var num = sender as NumericUpDown;
                if (num == null) return;

                var tag = num.Tag as object[];
                if (tag == null) return;

                // Unchecked means X and Y are edited independently, so nothing is copied.
                if (((CheckBox)tag[0]).Checked == false) return;

                ((NumericUpDown)tag[1]).Value = num.Value;
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }

        /// <summary>
        /// Limits typing to single digits in the mode range. With Minimum 1 and three tabs, only
        /// '1' to '3' are accepted; other keys are swallowed except backspace (char 8). Bounds
        /// above 9 are clamped to '9', because only one character is compared.
        /// </summary>
        private void numMode_KeyPress(object sender, KeyPressEventArgs e)
        {
            char minVal = numMode.Minimum > 9 ? '9' : numMode.Minimum.ToString()[0];
            char maxVal = tabControl.TabCount > 9 ? '9' : tabControl.TabCount.ToString()[0];
            int enableInputCount = numMode.Maximum.ToString().Length;

            if (e.KeyChar < minVal || maxVal < e.KeyChar)
            {
                if (e.KeyChar != 8)
                {
                    e.Handled = true;
                    return;
                }
            }

            // With Maximum 3 the limit is one digit, and the box always holds a value, so a typed
            // digit replaces it. For example, '2' minus 48 ('0') gives 2, and Handled suppresses
            // the default insertion.
            if (numMode.Value.ToString().Length >= enableInputCount)
            {
                // Backspace keeps default editing; if it empties the box, the TextChanged handler
                // attached at load refills it from Value.
                if (e.KeyChar == 8) return;

                decimal num = e.KeyChar - 48;
                numMode.Value = num;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Attached to every spinner during load. When the text is cleared, it is rewritten from
        /// the current Value, so the save step does not receive blank text from these boxes.
        /// </summary>
        private void DisableEmptyNumericUpDownText(object sender, EventArgs e)
        {
            NumericUpDown nud = sender as NumericUpDown;

            if (nud != null)
            {
                if (string.IsNullOrWhiteSpace(nud.Text))
                {
                    nud.Text = nud.Value.ToString();
                }
            }
        }

        #region デザイナで生成したソース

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

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.chkSameXY1 = new System.Windows.Forms.CheckBox();
            this.gboxSnap1 = new System.Windows.Forms.GroupBox();
            this.pnlSnap1 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.numSnapY1 = new System.Windows.Forms.NumericUpDown();
            this.numSnapX1 = new System.Windows.Forms.NumericUpDown();
            this.rdbSnapOFF1 = new System.Windows.Forms.RadioButton();
            this.rdbSnapON1 = new System.Windows.Forms.RadioButton();
            this.gboxGrid1 = new System.Windows.Forms.GroupBox();
            this.pnlGrid1 = new System.Windows.Forms.Panel();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.numGridY1 = new System.Windows.Forms.NumericUpDown();
            this.numGridX1 = new System.Windows.Forms.NumericUpDown();
            this.rdbGridOFF1 = new System.Windows.Forms.RadioButton();
            this.rdbGridON1 = new System.Windows.Forms.RadioButton();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.chkSameXY2 = new System.Windows.Forms.CheckBox();
            this.gboxSnap2 = new System.Windows.Forms.GroupBox();
            this.pnlSnap2 = new System.Windows.Forms.Panel();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.numSnapY2 = new System.Windows.Forms.NumericUpDown();
            this.numSnapX2 = new System.Windows.Forms.NumericUpDown();
            this.rdbSnapOFF2 = new System.Windows.Forms.RadioButton();
            this.rdbSnapON2 = new System.Windows.Forms.RadioButton();
            this.gboxGrid2 = new System.Windows.Forms.GroupBox();
            this.pnlGrid2 = new System.Windows.Forms.Panel();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.numGridY2 = new System.Windows.Forms.NumericUpDown();
            this.numGridX2 = new System.Windows.Forms.NumericUpDown();
            this.rdbGridOFF2 = new System.Windows.Forms.RadioButton();
            this.rdbGridON2 = new System.Windows.Forms.RadioButton();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.chkSameXY3 = new System.Windows.Forms.CheckBox();
            this.gboxSnap3 = new System.Windows.Forms.GroupBox();
            this.pnlSnap3 = new System.Windows.Forms.Panel();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.numSnapY3 = new System.Windows.Forms.NumericUpDown();
            this.numSnapX3 = new System.Windows.Forms.NumericUpDown();
            this.rdbSnapOFF3 = new System.Windows.Forms.RadioButton();
            this.rdbSnapON3 = new System.Windows.Forms.RadioButton();
            this.gboxGrid3 = new System.Windows.Forms.GroupBox();
            this.pnlGrid3 = new System.Windows.Forms.Panel();
            this.label10 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.numGridY3 = new System.Windows.Forms.NumericUpDown();
            this.numGridX3 = new System.Windows.Forms.NumericUpDown();
            this.rdbGridOFF3 = new System.Windows.Forms.RadioButton();
            this.rdbGridON3 = new System.Windows.Forms.RadioButton();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.numMode = new System.Windows.Forms.NumericUpDown();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabGrid = new System.Windows.Forms.TabPage();
            this.tabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.gboxSnap1.SuspendLayout();
            this.pnlSnap1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapY1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapX1)).BeginInit();
            this.gboxGrid1.SuspendLayout();
            this.pnlGrid1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numGridY1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numGridX1)).BeginInit();
            this.tabPage2.SuspendLayout();
            this.gboxSnap2.SuspendLayout();
            this.pnlSnap2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapY2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapX2)).BeginInit();
            this.gboxGrid2.SuspendLayout();
            this.pnlGrid2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numGridY2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numGridX2)).BeginInit();
            this.tabPage3.SuspendLayout();
            this.gboxSnap3.SuspendLayout();
            this.pnlSnap3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapY3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapX3)).BeginInit();
            this.gboxGrid3.SuspendLayout();
            this.pnlGrid3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numGridY3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numGridX3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMode)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabGrid.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage1);
            this.tabControl.Controls.Add(this.tabPage2);
            this.tabControl.Controls.Add(this.tabPage3);
            this.tabControl.Location = new System.Drawing.Point(94, 67);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(350, 194);
            this.tabControl.TabIndex = 1;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.chkSameXY1);
            this.tabPage1.Controls.Add(this.gboxSnap1);
            this.tabPage1.Controls.Add(this.gboxGrid1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(342, 168);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "モード-1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // chkSameXY1
            // 
            this.chkSameXY1.AutoSize = true;
            this.chkSameXY1.Checked = true;
            this.chkSameXY1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSameXY1.Location = new System.Drawing.Point(6, 13);
            this.chkSameXY1.Name = "chkSameXY1";
            this.chkSameXY1.Size = new System.Drawing.Size(153, 16);
            this.chkSameXY1.TabIndex = 0;
            this.chkSameXY1.Text = "X と Y の間隔を同一にする";
            this.chkSameXY1.UseVisualStyleBackColor = true;
            // 
            // gboxSnap1
            // 
            this.gboxSnap1.Controls.Add(this.pnlSnap1);
            this.gboxSnap1.Controls.Add(this.rdbSnapOFF1);
            this.gboxSnap1.Controls.Add(this.rdbSnapON1);
            this.gboxSnap1.Location = new System.Drawing.Point(6, 44);
            this.gboxSnap1.Name = "gboxSnap1";
            this.gboxSnap1.Size = new System.Drawing.Size(159, 118);
            this.gboxSnap1.TabIndex = 1;
            this.gboxSnap1.TabStop = false;
            this.gboxSnap1.Tag = "Snap";
            this.gboxSnap1.Text = "スナップ";
            // 
            // pnlSnap1
            // 
            this.pnlSnap1.Controls.Add(this.label3);
            this.pnlSnap1.Controls.Add(this.label2);
            this.pnlSnap1.Controls.Add(this.numSnapY1);
            this.pnlSnap1.Controls.Add(this.numSnapX1);
            this.pnlSnap1.Location = new System.Drawing.Point(5, 53);
            this.pnlSnap1.Name = "pnlSnap1";
            this.pnlSnap1.Size = new System.Drawing.Size(152, 50);
            this.pnlSnap1.TabIndex = 0;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 32);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 12);
            this.label3.TabIndex = 3;
            this.label3.Text = "スナップ Y 間隔";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(79, 12);
            this.label2.TabIndex = 3;
            this.label2.Text = "スナップ X 間隔";
            // 
            // numSnapY1
            // 
            this.numSnapY1.DecimalPlaces = 2;
            this.numSnapY1.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numSnapY1.Location = new System.Drawing.Point(88, 30);
            this.numSnapY1.Name = "numSnapY1";
            this.numSnapY1.Size = new System.Drawing.Size(60, 19);
            this.numSnapY1.TabIndex = 1;
            this.numSnapY1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numSnapY1.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numSnapY1.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // numSnapX1
            // 
            this.numSnapX1.DecimalPlaces = 2;
            this.numSnapX1.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numSnapX1.Location = new System.Drawing.Point(88, 6);
            this.numSnapX1.Name = "numSnapX1";
            this.numSnapX1.Size = new System.Drawing.Size(60, 19);
            this.numSnapX1.TabIndex = 0;
            this.numSnapX1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numSnapX1.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numSnapX1.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // rdbSnapOFF1
            // 
            this.rdbSnapOFF1.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbSnapOFF1.Location = new System.Drawing.Point(79, 22);
            this.rdbSnapOFF1.Name = "rdbSnapOFF1";
            this.rdbSnapOFF1.Size = new System.Drawing.Size(74, 25);
            this.rdbSnapOFF1.TabIndex = 1;
            this.rdbSnapOFF1.Tag = "0";
            this.rdbSnapOFF1.Text = "OFF";
            this.rdbSnapOFF1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbSnapOFF1.UseVisualStyleBackColor = true;
            // 
            // rdbSnapON1
            // 
            this.rdbSnapON1.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbSnapON1.Checked = true;
            this.rdbSnapON1.Location = new System.Drawing.Point(5, 22);
            this.rdbSnapON1.Name = "rdbSnapON1";
            this.rdbSnapON1.Size = new System.Drawing.Size(74, 25);
            this.rdbSnapON1.TabIndex = 0;
            this.rdbSnapON1.TabStop = true;
            this.rdbSnapON1.Tag = "1";
            this.rdbSnapON1.Text = "ON";
            this.rdbSnapON1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbSnapON1.UseVisualStyleBackColor = true;
            this.rdbSnapON1.CheckedChanged += new System.EventHandler(this.rdb_Click);
            // 
            // gboxGrid1
            // 
            this.gboxGrid1.Controls.Add(this.pnlGrid1);
            this.gboxGrid1.Controls.Add(this.rdbGridOFF1);
            this.gboxGrid1.Controls.Add(this.rdbGridON1);
            this.gboxGrid1.Location = new System.Drawing.Point(171, 44);
            this.gboxGrid1.Name = "gboxGrid1";
            this.gboxGrid1.Size = new System.Drawing.Size(159, 118);
            this.gboxGrid1.TabIndex = 2;
            this.gboxGrid1.TabStop = false;
            this.gboxGrid1.Tag = "Grid";
            this.gboxGrid1.Text = "グリッド";
            // 
            // pnlGrid1
            // 
            this.pnlGrid1.Controls.Add(this.label4);
            this.pnlGrid1.Controls.Add(this.label5);
            this.pnlGrid1.Controls.Add(this.numGridY1);
            this.pnlGrid1.Controls.Add(this.numGridX1);
            this.pnlGrid1.Location = new System.Drawing.Point(5, 53);
            this.pnlGrid1.Name = "pnlGrid1";
            this.pnlGrid1.Size = new System.Drawing.Size(152, 50);
            this.pnlGrid1.TabIndex = 2;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(3, 32);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(76, 12);
            this.label4.TabIndex = 3;
            this.label4.Text = "グリッド Y 間隔";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(3, 8);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(76, 12);
            this.label5.TabIndex = 3;
            this.label5.Text = "グリッド X 間隔";
            // 
            // numGridY1
            // 
            this.numGridY1.DecimalPlaces = 2;
            this.numGridY1.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numGridY1.Location = new System.Drawing.Point(88, 30);
            this.numGridY1.Name = "numGridY1";
            this.numGridY1.Size = new System.Drawing.Size(60, 19);
            this.numGridY1.TabIndex = 1;
            this.numGridY1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numGridY1.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numGridY1.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // numGridX1
            // 
            this.numGridX1.DecimalPlaces = 2;
            this.numGridX1.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numGridX1.Location = new System.Drawing.Point(88, 6);
            this.numGridX1.Name = "numGridX1";
            this.numGridX1.Size = new System.Drawing.Size(60, 19);
            this.numGridX1.TabIndex = 0;
            this.numGridX1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numGridX1.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numGridX1.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // rdbGridOFF1
            // 
            this.rdbGridOFF1.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbGridOFF1.Location = new System.Drawing.Point(79, 22);
            this.rdbGridOFF1.Name = "rdbGridOFF1";
            this.rdbGridOFF1.Size = new System.Drawing.Size(74, 25);
            this.rdbGridOFF1.TabIndex = 1;
            this.rdbGridOFF1.Tag = "0";
            this.rdbGridOFF1.Text = "OFF";
            this.rdbGridOFF1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbGridOFF1.UseVisualStyleBackColor = true;
            // 
            // rdbGridON1
            // 
            this.rdbGridON1.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbGridON1.Checked = true;
            this.rdbGridON1.Location = new System.Drawing.Point(5, 22);
            this.rdbGridON1.Name = "rdbGridON1";
            this.rdbGridON1.Size = new System.Drawing.Size(74, 25);
            this.rdbGridON1.TabIndex = 0;
            this.rdbGridON1.TabStop = true;
            this.rdbGridON1.Tag = "1";
            this.rdbGridON1.Text = "ON";
            this.rdbGridON1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbGridON1.UseVisualStyleBackColor = true;
            this.rdbGridON1.CheckedChanged += new System.EventHandler(this.rdb_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.chkSameXY2);
            this.tabPage2.Controls.Add(this.gboxSnap2);
            this.tabPage2.Controls.Add(this.gboxGrid2);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(342, 168);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "モード-2";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // chkSameXY2
            // 
            this.chkSameXY2.AutoSize = true;
            this.chkSameXY2.Checked = true;
            this.chkSameXY2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSameXY2.Location = new System.Drawing.Point(6, 13);
            this.chkSameXY2.Name = "chkSameXY2";
            this.chkSameXY2.Size = new System.Drawing.Size(153, 16);
            this.chkSameXY2.TabIndex = 0;
            this.chkSameXY2.Text = "X と Y の間隔を同一にする";
            this.chkSameXY2.UseVisualStyleBackColor = true;
            // 
            // gboxSnap2
            // 
            this.gboxSnap2.Controls.Add(this.pnlSnap2);
            this.gboxSnap2.Controls.Add(this.rdbSnapOFF2);
            this.gboxSnap2.Controls.Add(this.rdbSnapON2);
            this.gboxSnap2.Location = new System.Drawing.Point(6, 44);
            this.gboxSnap2.Name = "gboxSnap2";
            this.gboxSnap2.Size = new System.Drawing.Size(159, 118);
            this.gboxSnap2.TabIndex = 1;
            this.gboxSnap2.TabStop = false;
            this.gboxSnap2.Tag = "Snap";
            this.gboxSnap2.Text = "スナップ";
            // 
            // pnlSnap2
            // 
            this.pnlSnap2.Controls.Add(this.label6);
            this.pnlSnap2.Controls.Add(this.label7);
            this.pnlSnap2.Controls.Add(this.numSnapY2);
            this.pnlSnap2.Controls.Add(this.numSnapX2);
            this.pnlSnap2.Location = new System.Drawing.Point(5, 53);
            this.pnlSnap2.Name = "pnlSnap2";
            this.pnlSnap2.Size = new System.Drawing.Size(152, 50);
            this.pnlSnap2.TabIndex = 2;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(3, 32);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(79, 12);
            this.label6.TabIndex = 3;
            this.label6.Text = "スナップ Y 間隔";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(3, 8);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(79, 12);
            this.label7.TabIndex = 3;
            this.label7.Text = "スナップ X 間隔";
            // 
            // numSnapY2
            // 
            this.numSnapY2.DecimalPlaces = 2;
            this.numSnapY2.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numSnapY2.Location = new System.Drawing.Point(88, 30);
            this.numSnapY2.Name = "numSnapY2";
            this.numSnapY2.Size = new System.Drawing.Size(60, 19);
            this.numSnapY2.TabIndex = 1;
            this.numSnapY2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numSnapY2.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numSnapY2.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // numSnapX2
            // 
            this.numSnapX2.DecimalPlaces = 2;
            this.numSnapX2.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numSnapX2.Location = new System.Drawing.Point(88, 6);
            this.numSnapX2.Name = "numSnapX2";
            this.numSnapX2.Size = new System.Drawing.Size(60, 19);
            this.numSnapX2.TabIndex = 0;
            this.numSnapX2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numSnapX2.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numSnapX2.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // rdbSnapOFF2
            // 
            this.rdbSnapOFF2.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbSnapOFF2.Location = new System.Drawing.Point(79, 22);
            this.rdbSnapOFF2.Name = "rdbSnapOFF2";
            this.rdbSnapOFF2.Size = new System.Drawing.Size(74, 25);
            this.rdbSnapOFF2.TabIndex = 1;
            this.rdbSnapOFF2.Tag = "0";
            this.rdbSnapOFF2.Text = "OFF";
            this.rdbSnapOFF2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbSnapOFF2.UseVisualStyleBackColor = true;
            // 
            // rdbSnapON2
            // 
            this.rdbSnapON2.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbSnapON2.Checked = true;
            this.rdbSnapON2.Location = new System.Drawing.Point(5, 22);
            this.rdbSnapON2.Name = "rdbSnapON2";
            this.rdbSnapON2.Size = new System.Drawing.Size(74, 25);
            this.rdbSnapON2.TabIndex = 0;
            this.rdbSnapON2.TabStop = true;
            this.rdbSnapON2.Tag = "1";
            this.rdbSnapON2.Text = "ON";
            this.rdbSnapON2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbSnapON2.UseVisualStyleBackColor = true;
            this.rdbSnapON2.CheckedChanged += new System.EventHandler(this.rdb_Click);
            // 
            // gboxGrid2
            // 
            this.gboxGrid2.Controls.Add(this.pnlGrid2);
            this.gboxGrid2.Controls.Add(this.rdbGridOFF2);
            this.gboxGrid2.Controls.Add(this.rdbGridON2);
            this.gboxGrid2.Location = new System.Drawing.Point(171, 44);
            this.gboxGrid2.Name = "gboxGrid2";
            this.gboxGrid2.Size = new System.Drawing.Size(159, 118);
            this.gboxGrid2.TabIndex = 2;
            this.gboxGrid2.TabStop = false;
            this.gboxGrid2.Tag = "Grid";
            this.gboxGrid2.Text = "グリッド";
            // 
            // pnlGrid2
            // 
            this.pnlGrid2.Controls.Add(this.label8);
            this.pnlGrid2.Controls.Add(this.label9);
            this.pnlGrid2.Controls.Add(this.numGridY2);
            this.pnlGrid2.Controls.Add(this.numGridX2);
            this.pnlGrid2.Location = new System.Drawing.Point(5, 53);
            this.pnlGrid2.Name = "pnlGrid2";
            this.pnlGrid2.Size = new System.Drawing.Size(152, 50);
            this.pnlGrid2.TabIndex = 2;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(3, 32);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(76, 12);
            this.label8.TabIndex = 3;
            this.label8.Text = "グリッド Y 間隔";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(3, 8);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(76, 12);
            this.label9.TabIndex = 3;
            this.label9.Text = "グリッド X 間隔";
            // 
            // numGridY2
            // 
            this.numGridY2.DecimalPlaces = 2;
            this.numGridY2.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numGridY2.Location = new System.Drawing.Point(88, 30);
            this.numGridY2.Name = "numGridY2";
            this.numGridY2.Size = new System.Drawing.Size(60, 19);
            this.numGridY2.TabIndex = 1;
            this.numGridY2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numGridY2.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numGridY2.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // numGridX2
            // 
            this.numGridX2.DecimalPlaces = 2;
            this.numGridX2.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numGridX2.Location = new System.Drawing.Point(88, 6);
            this.numGridX2.Name = "numGridX2";
            this.numGridX2.Size = new System.Drawing.Size(60, 19);
            this.numGridX2.TabIndex = 0;
            this.numGridX2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numGridX2.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numGridX2.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // rdbGridOFF2
            // 
            this.rdbGridOFF2.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbGridOFF2.Location = new System.Drawing.Point(79, 22);
            this.rdbGridOFF2.Name = "rdbGridOFF2";
            this.rdbGridOFF2.Size = new System.Drawing.Size(74, 25);
            this.rdbGridOFF2.TabIndex = 1;
            this.rdbGridOFF2.Tag = "0";
            this.rdbGridOFF2.Text = "OFF";
            this.rdbGridOFF2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbGridOFF2.UseVisualStyleBackColor = true;
            // 
            // rdbGridON2
            // 
            this.rdbGridON2.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbGridON2.Checked = true;
            this.rdbGridON2.Location = new System.Drawing.Point(5, 22);
            this.rdbGridON2.Name = "rdbGridON2";
            this.rdbGridON2.Size = new System.Drawing.Size(74, 25);
            this.rdbGridON2.TabIndex = 0;
            this.rdbGridON2.TabStop = true;
            this.rdbGridON2.Tag = "1";
            this.rdbGridON2.Text = "ON";
            this.rdbGridON2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbGridON2.UseVisualStyleBackColor = true;
            this.rdbGridON2.CheckedChanged += new System.EventHandler(this.rdb_Click);
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.chkSameXY3);
            this.tabPage3.Controls.Add(this.gboxSnap3);
            this.tabPage3.Controls.Add(this.gboxGrid3);
            this.tabPage3.Location = new System.Drawing.Point(4, 22);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new System.Drawing.Size(342, 168);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "モード-3";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // chkSameXY3
            // 
            this.chkSameXY3.AutoSize = true;
            this.chkSameXY3.Checked = true;
            this.chkSameXY3.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSameXY3.Location = new System.Drawing.Point(6, 13);
            this.chkSameXY3.Name = "chkSameXY3";
            this.chkSameXY3.Size = new System.Drawing.Size(153, 16);
            this.chkSameXY3.TabIndex = 0;
            this.chkSameXY3.Text = "X と Y の間隔を同一にする";
            this.chkSameXY3.UseVisualStyleBackColor = true;
            // 
            // gboxSnap3
            // 
            this.gboxSnap3.Controls.Add(this.pnlSnap3);
            this.gboxSnap3.Controls.Add(this.rdbSnapOFF3);
            this.gboxSnap3.Controls.Add(this.rdbSnapON3);
            this.gboxSnap3.Location = new System.Drawing.Point(6, 44);
            this.gboxSnap3.Name = "gboxSnap3";
            this.gboxSnap3.Size = new System.Drawing.Size(159, 118);
            this.gboxSnap3.TabIndex = 1;
            this.gboxSnap3.TabStop = false;
            this.gboxSnap3.Tag = "Snap";
            this.gboxSnap3.Text = "スナップ";
            // 
            // pnlSnap3
            // 
            this.pnlSnap3.Controls.Add(this.label12);
            this.pnlSnap3.Controls.Add(this.label13);
            this.pnlSnap3.Controls.Add(this.numSnapY3);
            this.pnlSnap3.Controls.Add(this.numSnapX3);
            this.pnlSnap3.Location = new System.Drawing.Point(5, 53);
            this.pnlSnap3.Name = "pnlSnap3";
            this.pnlSnap3.Size = new System.Drawing.Size(152, 50);
            this.pnlSnap3.TabIndex = 2;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(3, 32);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(79, 12);
            this.label12.TabIndex = 3;
            this.label12.Text = "スナップ Y 間隔";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(3, 8);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(79, 12);
            this.label13.TabIndex = 3;
            this.label13.Text = "スナップ X 間隔";
            // 
            // numSnapY3
            // 
            this.numSnapY3.DecimalPlaces = 2;
            this.numSnapY3.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numSnapY3.Location = new System.Drawing.Point(88, 30);
            this.numSnapY3.Name = "numSnapY3";
            this.numSnapY3.Size = new System.Drawing.Size(60, 19);
            this.numSnapY3.TabIndex = 1;
            this.numSnapY3.Tag = "numSnapX3";
            this.numSnapY3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numSnapY3.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numSnapY3.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // numSnapX3
            // 
            this.numSnapX3.DecimalPlaces = 2;
            this.numSnapX3.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numSnapX3.Location = new System.Drawing.Point(88, 6);
            this.numSnapX3.Name = "numSnapX3";
            this.numSnapX3.Size = new System.Drawing.Size(60, 19);
            this.numSnapX3.TabIndex = 0;
            this.numSnapX3.Tag = "numSnapY3";
            this.numSnapX3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numSnapX3.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numSnapX3.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // rdbSnapOFF3
            // 
            this.rdbSnapOFF3.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbSnapOFF3.Location = new System.Drawing.Point(79, 22);
            this.rdbSnapOFF3.Name = "rdbSnapOFF3";
            this.rdbSnapOFF3.Size = new System.Drawing.Size(74, 25);
            this.rdbSnapOFF3.TabIndex = 1;
            this.rdbSnapOFF3.Tag = "0";
            this.rdbSnapOFF3.Text = "OFF";
            this.rdbSnapOFF3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbSnapOFF3.UseVisualStyleBackColor = true;
            // 
            // rdbSnapON3
            // 
            this.rdbSnapON3.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbSnapON3.Checked = true;
            this.rdbSnapON3.Location = new System.Drawing.Point(5, 22);
            this.rdbSnapON3.Name = "rdbSnapON3";
            this.rdbSnapON3.Size = new System.Drawing.Size(74, 25);
            this.rdbSnapON3.TabIndex = 0;
            this.rdbSnapON3.TabStop = true;
            this.rdbSnapON3.Tag = "1";
            this.rdbSnapON3.Text = "ON";
            this.rdbSnapON3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbSnapON3.UseVisualStyleBackColor = true;
            this.rdbSnapON3.CheckedChanged += new System.EventHandler(this.rdb_Click);
            // 
            // gboxGrid3
            // 
            this.gboxGrid3.Controls.Add(this.pnlGrid3);
            this.gboxGrid3.Controls.Add(this.rdbGridOFF3);
            this.gboxGrid3.Controls.Add(this.rdbGridON3);
            this.gboxGrid3.Location = new System.Drawing.Point(171, 44);
            this.gboxGrid3.Name = "gboxGrid3";
            this.gboxGrid3.Size = new System.Drawing.Size(159, 118);
            this.gboxGrid3.TabIndex = 2;
            this.gboxGrid3.TabStop = false;
            this.gboxGrid3.Tag = "Grid";
            this.gboxGrid3.Text = "グリッド";
            // 
            // pnlGrid3
            // 
            this.pnlGrid3.Controls.Add(this.label10);
            this.pnlGrid3.Controls.Add(this.label11);
            this.pnlGrid3.Controls.Add(this.numGridY3);
            this.pnlGrid3.Controls.Add(this.numGridX3);
            this.pnlGrid3.Location = new System.Drawing.Point(5, 53);
            this.pnlGrid3.Name = "pnlGrid3";
            this.pnlGrid3.Size = new System.Drawing.Size(152, 50);
            this.pnlGrid3.TabIndex = 2;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(3, 32);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(76, 12);
            this.label10.TabIndex = 3;
            this.label10.Text = "グリッド Y 間隔";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(3, 8);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(76, 12);
            this.label11.TabIndex = 3;
            this.label11.Text = "グリッド X 間隔";
            // 
            // numGridY3
            // 
            this.numGridY3.DecimalPlaces = 2;
            this.numGridY3.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numGridY3.Location = new System.Drawing.Point(88, 30);
            this.numGridY3.Name = "numGridY3";
            this.numGridY3.Size = new System.Drawing.Size(60, 19);
            this.numGridY3.TabIndex = 1;
            this.numGridY3.Tag = "numGridX3";
            this.numGridY3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numGridY3.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numGridY3.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // numGridX3
            // 
            this.numGridX3.DecimalPlaces = 2;
            this.numGridX3.Increment = new decimal(new int[] {
            25,
            0,
            0,
            131072});
            this.numGridX3.Location = new System.Drawing.Point(88, 6);
            this.numGridX3.Name = "numGridX3";
            this.numGridX3.Size = new System.Drawing.Size(60, 19);
            this.numGridX3.TabIndex = 0;
            this.numGridX3.Tag = "numGridY3";
            this.numGridX3.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numGridX3.Value = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numGridX3.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            // 
            // rdbGridOFF3
            // 
            this.rdbGridOFF3.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbGridOFF3.Location = new System.Drawing.Point(79, 22);
            this.rdbGridOFF3.Name = "rdbGridOFF3";
            this.rdbGridOFF3.Size = new System.Drawing.Size(74, 25);
            this.rdbGridOFF3.TabIndex = 1;
            this.rdbGridOFF3.Tag = "0";
            this.rdbGridOFF3.Text = "OFF";
            this.rdbGridOFF3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbGridOFF3.UseVisualStyleBackColor = true;
            // 
            // rdbGridON3
            // 
            this.rdbGridON3.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdbGridON3.Checked = true;
            this.rdbGridON3.Location = new System.Drawing.Point(5, 22);
            this.rdbGridON3.Name = "rdbGridON3";
            this.rdbGridON3.Size = new System.Drawing.Size(74, 25);
            this.rdbGridON3.TabIndex = 0;
            this.rdbGridON3.TabStop = true;
            this.rdbGridON3.Tag = "1";
            this.rdbGridON3.Text = "ON";
            this.rdbGridON3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdbGridON3.UseVisualStyleBackColor = true;
            this.rdbGridON3.CheckedChanged += new System.EventHandler(this.rdb_Click);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(203, 330);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 30);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "適用";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(289, 330);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 30);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(133, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "有効にするモード ： モード-";
            // 
            // numMode
            // 
            this.numMode.Location = new System.Drawing.Point(155, 16);
            this.numMode.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMode.Name = "numMode";
            this.numMode.Size = new System.Drawing.Size(39, 19);
            this.numMode.TabIndex = 0;
            this.numMode.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.numMode.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.numMode_KeyPress);
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabGrid);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(547, 312);
            this.tabControl1.TabIndex = 0;
            // 
            // tabGrid
            // 
            this.tabGrid.Controls.Add(this.label1);
            this.tabGrid.Controls.Add(this.tabControl);
            this.tabGrid.Controls.Add(this.numMode);
            this.tabGrid.Location = new System.Drawing.Point(4, 22);
            this.tabGrid.Name = "tabGrid";
            this.tabGrid.Padding = new System.Windows.Forms.Padding(3);
            this.tabGrid.Size = new System.Drawing.Size(539, 286);
            this.tabGrid.TabIndex = 0;
            this.tabGrid.Text = "グリッド";
            this.tabGrid.UseVisualStyleBackColor = true;
            // 
            // FormConfigUser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(572, 368);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Name = "FormConfigUser";
            this.Text = "ユーザ設定";
            this.Load += new System.EventHandler(this.FormConfigSet_Load);
            this.tabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.gboxSnap1.ResumeLayout(false);
            this.pnlSnap1.ResumeLayout(false);
            this.pnlSnap1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapY1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapX1)).EndInit();
            this.gboxGrid1.ResumeLayout(false);
            this.pnlGrid1.ResumeLayout(false);
            this.pnlGrid1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numGridY1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numGridX1)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.gboxSnap2.ResumeLayout(false);
            this.pnlSnap2.ResumeLayout(false);
            this.pnlSnap2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapY2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapX2)).EndInit();
            this.gboxGrid2.ResumeLayout(false);
            this.pnlGrid2.ResumeLayout(false);
            this.pnlGrid2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numGridY2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numGridX2)).EndInit();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            this.gboxSnap3.ResumeLayout(false);
            this.pnlSnap3.ResumeLayout(false);
            this.pnlSnap3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapY3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSnapX3)).EndInit();
            this.gboxGrid3.ResumeLayout(false);
            this.pnlGrid3.ResumeLayout(false);
            this.pnlGrid3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numGridY3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numGridX3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMode)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabGrid.ResumeLayout(false);
            this.tabGrid.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Inner tab control holding the three mode pages. Its TabCount sets the loop bounds,
        /// numMode's Maximum and the digit range in numMode_KeyPress.
        /// </summary>
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.GroupBox gboxSnap1;
        private System.Windows.Forms.RadioButton rdbSnapOFF1;
        private System.Windows.Forms.RadioButton rdbSnapON1;
        private System.Windows.Forms.NumericUpDown numSnapX1;
        private System.Windows.Forms.GroupBox gboxGrid1;
        private System.Windows.Forms.RadioButton rdbGridOFF1;
        private System.Windows.Forms.RadioButton rdbGridON1;
        private System.Windows.Forms.NumericUpDown numGridX1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.GroupBox gboxSnap2;
        private System.Windows.Forms.RadioButton rdbSnapOFF2;
        private System.Windows.Forms.RadioButton rdbSnapON2;
        private System.Windows.Forms.NumericUpDown numSnapX2;
        private System.Windows.Forms.GroupBox gboxGrid2;
        private System.Windows.Forms.RadioButton rdbGridOFF2;
        private System.Windows.Forms.RadioButton rdbGridON2;
        private System.Windows.Forms.NumericUpDown numGridX2;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.GroupBox gboxSnap3;
        private System.Windows.Forms.RadioButton rdbSnapOFF3;
        private System.Windows.Forms.RadioButton rdbSnapON3;
        private System.Windows.Forms.NumericUpDown numSnapX3;
        private System.Windows.Forms.GroupBox gboxGrid3;
        private System.Windows.Forms.RadioButton rdbGridOFF3;
        private System.Windows.Forms.RadioButton rdbGridON3;
        private System.Windows.Forms.NumericUpDown numGridX3;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numMode;
        private System.Windows.Forms.CheckBox chkSameXY1;
        private System.Windows.Forms.Panel pnlSnap1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown numSnapY1;
        private System.Windows.Forms.Panel pnlGrid1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown numGridY1;
        private System.Windows.Forms.CheckBox chkSameXY2;
        private System.Windows.Forms.Panel pnlSnap2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.NumericUpDown numSnapY2;
        private System.Windows.Forms.CheckBox chkSameXY3;
        private System.Windows.Forms.Panel pnlGrid2;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.NumericUpDown numGridY2;
        private System.Windows.Forms.Panel pnlSnap3;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.NumericUpDown numSnapY3;
        private System.Windows.Forms.Panel pnlGrid3;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown numGridY3;
        /// <summary>
        /// Outer tab control; its single page holds the mode selector and the inner tab control.
        /// </summary>
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabGrid;
        #endregion
    }
}
