/*
 * Lets the user edit one wire-number style: SetFormItem loads a StyleLineNumber into the controls,
 * and GetFormItem builds a new style from a copy of the loaded one plus the control values. The
 * start number is kept twice. The hidden txtNumber10 holds the decimal value, and txtNumber shows
 * it in the radix picked in gBoxSenban. The radix handlers, the KeyPress filter, the up/down
 * handler and PadLeftStarNumber keep the two boxes in step. Their switch cases follow the Tag
 * values of the radix buttons: 8 is 0, 10 is 1, 16 is 2, alphabet is 3.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Message = EVNETO.Common.Interaction.Message;
using EVNETO.ProjectObject;

namespace EVNETO.GUI
{
    public partial class UserCtrlSenban :  UserControl
    {
        /// <summary>
        /// Copy of the style last passed to SetFormItem. GetFormItem starts from a copy of it, so
        /// style fields that have no control keep their loaded values.
        /// </summary>
        StyleLineNumber originalStyle;
        /// <summary>
        /// Minimum width that PadLeftStarNumber zero-pads txtNumber to. It is loaded from
        /// style.Digits and re-read from the displayed length before each up/down step.
        /// </summary>
        int digits = 1;
        string[] defaultItems = {
            "[線番]",
            "[ページ番号]",
            "[ロケーション名]" };

        public int SetPositionBox
        { 
            set
            {
                // The group is disabled after the check is set, so the position passed in cannot
                // be changed on this control.
                FormBase.SetCheck(gBoxPosition, value);
                this.gBoxPosition.Enabled = false;
            }
        }
        
        
        public UserCtrlSenban()
        {
            InitializeComponent();
        }

        public void SetFormItem(StyleLineNumber style)
        {
            try
            {
                originalStyle = new StyleLineNumber(style);
                FormBase.SetCheck(gBoxSenban, style.Countup);
                FormBase.SetCheck(gBoxRotate, style.Rotate);
                FormBase.SetCheck(gBoxPosition, style.Position);
                FormBase.SetCheck(gBoxPlaceH, style.Deployment);
                FormBase.SetCheck(gBoxPlaceV, style.AngleV);
                txtPrefix.Text = style.Prefix;
                // A negative StartNumber becomes an empty box, and GetFormItem turns an empty box
                // back into -1.
                txtNumber10.Text = (style.StartNumber < 0) ? string.Empty : style.StartNumber.ToString();
                txtSuffix.Text = style.Suffix;
                digits = style.Digits;
                // Runs after both digits and txtNumber10 are set. It rewrites txtNumber in the
                // loaded radix, whatever the radix handlers fired by SetCheck above wrote there.
                PadLeftStarNumber();
                decimal value = new decimal(style.Offset);
                // Only the lower bound is clamped, so an offset below numOffset.Minimum shows as
                // the minimum.
                numOffset.Value = (numOffset.Minimum > value) ? numOffset.Minimum : value;
                numRotate.Value = (decimal)Math.Round(Common.Utility.MathUtility.RadianToDegree(style.Radian));
                // A TextHeight of 0 means the text size is left unchanged. The spinner keeps its
                // current value, and rdbSelectSize is checked only for a nonzero height.
                numSize.Value = style.TextHeight != 0 ? (decimal)style.TextHeight : numSize.Value;
                rdbSelectSize.Checked = style.TextHeight != 0;

                // The list is filled only on the first load, so items added later through
                // AddComboBoxFormatItem survive later loads.
                if (comboBoxFormatItem.Items.Count == 0)
                {
                    comboBoxFormatItem.Items.AddRange(defaultItems);
                    comboBoxFormatItem.SelectedIndex = 0;
                }
                txtFormat.Text = style.Format;
            }
            catch (System.Exception e)
            { Message.Error(e); }
        }

        public StyleLineNumber GetFormItem()
        {
            // Without a prior SetFormItem, the style starts from a default instance.
            var style = (originalStyle != null) ? new StyleLineNumber(originalStyle) : new StyleLineNumber();
            try
            {
                style.Prefix = txtPrefix.Text;
                // An empty decimal box is stored as -1, the same value that SetFormItem shows as
                // empty.
                style.StartNumber = (!string.IsNullOrEmpty(txtNumber10.Text)) ? Convert.ToInt32(txtNumber10.Text) : -1;
                style.Suffix = txtSuffix.Text;
                style.Countup = FormBase.GetCheck(gBoxSenban);
                style.Rotate = FormBase.GetCheck(gBoxRotate);
                style.Position = FormBase.GetCheck(gBoxPosition);
                style.Deployment = FormBase.GetCheck(gBoxPlaceH);
                style.AngleV = FormBase.GetCheck(gBoxPlaceV);
                style.Offset = Convert.ToDouble(numOffset.Value);
                // Digits is the width of the displayed text, so "007" is stored as 3 and padded
                // back to three places on the next load.
                style.Digits = txtNumber.Text.Length;
                // An angle is stored only when the checked rotate button has Tag 2 (angle given).
                // Otherwise Radian is 0.
                style.Radian = (style.Rotate == 2) ? Common.Utility.MathUtility.DegreeToRadian((double)numRotate.Value) : 0;
                style.TextHeight = rdbSelectSize.Checked ? (double)numSize.Value : 0;
                style.Format = txtFormat.Text;
            }
            catch (System.Exception e)
            { Message.Error(e); }
            // If a conversion throws, the error is shown and the partly filled style is still
            // returned.
            return style;
        }

        public void UnVisibleCoutup()
        {
            chkCountup.Visible = false;
            // Unchecked as well as hidden, so a style read later does not count up.
            chkCountup.Checked = false;
        }

        /// <summary>  移動しない設定の表示/非表示  </summary>
        public bool NoMoveEnable
        {
            set
            {
                rdbNoMove.Visible = value;
                rdbNoMove.Checked = value;
            }
        }

        /// <summary>  移動しない設定のチェック状態  </summary>
        public bool IsNoMove
        { get { return rdbNoMove.Checked; } }

        /// <summary>  8進数カウントアップラジオボタンのチェック変更イベント  </summary>
        private void tdbCountup_8_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both check and uncheck, so only the newly checked radix
            // converts. With no start number there is nothing to convert.
            if (string.IsNullOrEmpty(txtNumber10.Text))
                return;
            if (!tdbCountup_8.Checked)
                return;
            try
            { txtNumber.Text = Convert.ToString(long.Parse(txtNumber10.Text), 8); }
            catch (System.Exception ex)
            { Message.Error(ex); }
            // Pads the octal text to digits, e.g. 10 becomes "12", and with digits 3 it becomes
            // "012".
            PadLeftStarNumber();
        }

        /// <summary>  10進数カウントアップラジオボタンのチェック変更イベント  </summary>
        private void tdbCountup_10_CheckedChanged(object sender, EventArgs e)
        {
            if (!tdbCountup_10.Checked)
                return;
            // No empty check is needed: an empty value empties txtNumber, and PadLeftStarNumber
            // then returns at once.
            txtNumber.Text = txtNumber10.Text;
            PadLeftStarNumber();
        }

        /// <summary>  16進数カウントアップラジオボタンのチェック変更イベント  </summary>
        private void tdbCountup_16_CheckedChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtNumber10.Text))
                return;
            if (!tdbCountup_16.Checked)
                return;
            try
            { txtNumber.Text = Convert.ToString(long.Parse(txtNumber10.Text), 16); }
            catch (System.Exception ex)
            { Message.Error(ex); }
            PadLeftStarNumber();
        }

        /// <summary> 開始番号テキストの直接編集イベント </summary>
        private void txtNumber_TextChanged(object sender, EventArgs e)
        {
            // Parses the displayed text in the current radix back into the decimal box, e.g. hex
            // "1F" gives 31. It also runs each time the other handlers write txtNumber, which
            // writes the same value back.
            if (string.IsNullOrEmpty(txtNumber.Text))
                return;
            switch (FormBase.GetCheck(gBoxSenban))
            {
                case 0:
                    Int64 t8 = Convert.ToInt32(txtNumber.Text, 8);
                    txtNumber10.Text = t8.ToString();
                    break;
                case 1:
                    txtNumber10.Text = txtNumber.Text;
                    break;
                case 2:
                    Int64 t16 = Convert.ToInt32(txtNumber.Text, 16);
                    txtNumber10.Text = t16.ToString();
                    break;
                case 3:
                    // Alphabet text is turned into a number through WireNoUtils.ConvertAlphabet.
                    Int64 ta = EVNETO.Command.Helper.WireNoUtils.ConvertAlphabet(txtNumber.Text);
                    txtNumber10.Text = ta.ToString();
                    break;
                default: break;
            }
        }

        /// <summary>  直接入力イベント  </summary>
        private void txtNumber_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Backspace always passes, so the text can be erased in every radix.
            if (e.KeyChar == '\b')
                return;
            switch (FormBase.GetCheck(gBoxSenban))
            {
                case 0:
                    // Setting Handled drops the key. Octal accepts only 0 to 7.
                    if ((e.KeyChar < '0') || ('7' < e.KeyChar))
                        e.Handled = true;
                    break;
                case 1:
                    if (!char.IsDigit(e.KeyChar))
                        e.Handled = true;
                    break;
                case 2:
                    // Hex accepts digits or any character found in FormBase.STRING_16.
                    if (!char.IsDigit(e.KeyChar) && Array.IndexOf(FormBase.STRING_16, e.KeyChar) < 0)
                        e.Handled = true;
                    break;
                case 3:
                    if (!char.IsLetterOrDigit(e.KeyChar))
                        e.Handled = true;
                    break;
                default: break;
            }
        }

        /// <summary>  開始番号アップダウンクリックイベント  </summary>
        private void numStartNumber_UpDown(object sender, Control.CustomNumericUpDown.UpDownEventArgs e)
        {
            if (string.IsNullOrEmpty(txtNumber10.Text))
                return;
            try
            {
                // numStartNumber serves only as the up/down arrows. Its own value is not read
                // here, and each click steps the decimal value by one.
                int sign = e.Up ? 1 : -1;
                // Stepping down from 0 gives -1, which the check below rejects.
                long newNumber = long.Parse(txtNumber10.Text) + sign;
                // マイナスになる場合は処理しない
                if (newNumber < 0)
                    return;
                // The current display width is kept, so "009" stepped up gives 10 and shows as
                // "010".
                digits = txtNumber.TextLength;
                txtNumber10.Text = newNumber.ToString();
                PadLeftStarNumber();
            }
            catch (System.Exception ex)
            { Message.Error(ex); }
            PadLeftStarNumber();
        }

        /// <summary> 開始番号を左0詰め文字で作成する </summary>
        private void PadLeftStarNumber()
        {
            if (string.IsNullOrEmpty(txtNumber10.Text))
                return;
            try
            {
                // The padding follows the radix checked now, reading the value from the decimal
                // box.
                int stnum = FormBase.GetCheck(gBoxSenban);
                switch (stnum)
                {
                    case 0:
                        string t8 = Convert.ToString(long.Parse(txtNumber10.Text), 8);
                        // Octal text comes from Convert.ToString, so it is right-aligned to the
                        // width and the spaces become zeros. With digits 4, the value 8 gives
                        // "10", then "  10", then "0010".
                        string strFormat8 = String.Format("{{0,{0}}}", digits);
                        txtNumber.Text = String.Format(strFormat8, t8).Replace(' ', '0');
                        break;
                    case 1:
                        // D pads decimal with zeros, e.g. 7 with digits 3 gives "007".
                        string strFormat10 = String.Format("{{0:D{0}}}", digits);
                        txtNumber.Text = String.Format(strFormat10, long.Parse(txtNumber10.Text));
                        break;
                    case 2:
                        // X writes uppercase hex with zeros, e.g. 255 with digits 4 gives "00FF".
                        string strFormat16 = String.Format("{{0:X{0}}}", digits);
                        txtNumber.Text = String.Format(strFormat16, long.Parse(txtNumber10.Text));
                        break;
                    case 3:
                        string strFormata = String.Format("{{0:X{0}}}", digits);
                        txtNumber.Text = String.Format(strFormata,
                            EVNETO.Command.Helper.WireNoUtils.ConvertAlphabet(long.Parse(txtNumber10.Text), true));
                        break;
                    default: break;
                }
            }
            catch (System.Exception ex)
            { Message.Error(ex); }
        }

        /// <summary>  線番配置ラジオボタンの変更イベント  </summary>
        private void rdbSenban_CheckedChanged(object sender, EventArgs e)
        {
            // Picks the preview images. The W set is used while the text runs parallel to the wire
            // and the H set otherwise, and within each set the choice is up or down and left or
            // right.
            if (rdbRotateWire.Checked)
            {
                picH.Image = rdbUp.Checked ? Properties.Resources.SenbanTW : Properties.Resources.SenbanBW;
                picV.Image = rdbLeft.Checked ? Properties.Resources.SenbanLW : Properties.Resources.SenbanRW;
            }
            else
            {
                picH.Image = rdbUp.Checked ? Properties.Resources.SenbanTH : Properties.Resources.SenbanBH;
                picV.Image = rdbLeft.Checked ? Properties.Resources.SenbanLH : Properties.Resources.SenbanRH;
            }
        }

        /// <summary>  アルファベットチェック変更イベント  </summary>
        private void tdbCountup_Alphabet_CheckedChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtNumber10.Text))
                return;
            if (!tdbCountup_Alphabet.Checked)
                return;
            try
            { txtNumber.Text = EVNETO.Command.Helper.WireNoUtils.ConvertAlphabet(long.Parse(txtNumber10.Text), true); }
            catch (System.Exception ex)
            { Message.Error(ex); }
        }

        /// <summary>  書式項目の追加ボタンイベント  </summary>
        private void rdbFormatAdd_Click(object sender, EventArgs e)
        {
            if (comboBoxFormatItem.SelectedItem == null)
                return;
            // The selected token is appended to the end of the format with no separator, e.g. ""
            // becomes "[線番]".
            txtFormat.Text = txtFormat.Text + comboBoxFormatItem.SelectedItem.ToString();
        }

        /// <summary>
        /// Returns the field's own array, not a copy, so changes made by the caller also change the
        /// items used on later loads.
        /// </summary>
        public string[] GetdefaultItems()
        { return defaultItems; }

        public void AddComboBoxFormatItem(string[] items, string[] parentItems, bool bInit)
        {
            // An initial call resets the list to the defaults, then the parent items if there are
            // any, and selects the first entry.
            if ( bInit)
            {
                comboBoxFormatItem.Items.Clear();
                comboBoxFormatItem.Items.AddRange(defaultItems);
                if(parentItems != null && parentItems.Any())
                    comboBoxFormatItem.Items.AddRange(parentItems);
                comboBoxFormatItem.SelectedIndex = 0;
            }
            // Items are appended on every call. Without bInit they add to the current list, so the
            // same item passed twice appears twice.
            comboBoxFormatItem.Items.AddRange(items);
        }
    }
}
