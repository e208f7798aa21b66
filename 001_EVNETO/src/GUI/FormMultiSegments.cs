/*
 * Shows a dialog for multiple wiring where the user picks a start mode, a spacing and a segment
 * count. The last choices are restored from the user ini file on load and saved back on OK, under
 * keys made from the form name and each control's name.
 */
using EVNETO.Common.Ini;
using System.Windows.Forms;

namespace EVNETO.GUI
{
    public partial class FormMultiSegments : FormBase
    {
        // 配線方法
        public enum StartFlg
        {
            /// <summary>
            /// These values 0 to 3 match the Tag of rdbH, rdbV, rdbSymbol and rdbWire.
            /// </summary>
            Horizontal,
            Vertical,
            Symbol,
            Wire,
        }

        // 線分数
        public enum CountNum
        {
            /// <summary>
            /// Two = 2 makes Three and Four equal 3 and 4, the same as the Tags and labels of the
            /// count buttons.
            /// </summary>
            Two = 2,
            Three,
            Four,
        }

        public FormMultiSegments()
        {
            InitializeComponent();
        }

        private void FormMultiWire_Load(object sender, System.EventArgs e)
        {
            IniFile ini = new IniFile(IniFile.FileKind.User);

            // Defaults apply when nothing has been saved yet: a horizontal start, a span of 5.0
            // and three segments.
            SetCheck(gBoxStart, ini.GetValue(Name, gBoxStart.Name, 0));
            numSpan.Value = decimal.Parse(ini.GetValue(Name, numSpan.Name, "5.0"));
            SetCheck(gBoxCount, ini.GetValue(Name, gBoxCount.Name, 3));

        }

        private void btnOK_Click(object sender, System.EventArgs e)
        {
            // btnOK carries DialogResult.OK, so the dialog closes after these values are stored.
            // Cancel stores nothing.
            int startFlg = GetCheck(gBoxStart);
            double span = double.Parse(numSpan.Value.ToString());
            int lineCnt = GetCheck(gBoxCount);

            IniFile ini = new IniFile(IniFile.FileKind.User);
            ini.SetValue(Name, gBoxStart.Name, startFlg);
            ini.SetValue(Name, numSpan.Name, span);
            ini.SetValue(Name, gBoxCount.Name, lineCnt);
        }

        private void rdbStart_CheckedChanged(object sender, System.EventArgs e)
        {
            RadioButton rdb = sender as RadioButton;
            // CheckedChanged also fires on the button being unchecked, so only the newly checked
            // one acts. The segment count can be chosen only for a horizontal or vertical start.
            if (rdb != null && rdb.Checked == true)
            {
                bool isEnable = rdb == rdbH || rdb == rdbV;
                rdb2.Enabled = isEnable;
                rdb3.Enabled = isEnable;
                rdb4.Enabled = isEnable;
            }
        }
    }
}
