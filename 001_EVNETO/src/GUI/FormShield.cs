/*
 * Exposes the shield-line settings (offset, line type, line scale) as properties backed directly
 * by the dialog's controls, plus the line-type list for the caller to fill.
 */
using System.Windows.Forms;

namespace EVNETO.GUI
{
    /// <summary>
    /// シールド線の設定
    /// </summary>
    public partial class FormShield : FormBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormShield()
        {
            InitializeComponent();
        }

        /// <summary>配線からのオフセット</summary>
        public double Offset
        {
            get { return (double)numOffset.Value; }
            // The value is clamped to the control's range first, since an out-of-range Value
            // throws; with the designer limits, 20000 becomes 10000 and -5 becomes 0.
            set { numOffset.Value = System.Math.Max(numOffset.Minimum, System.Math.Min(numOffset.Maximum, (decimal)value)); }
        }

        /// <summary>線種</summary>
        public string LineType
        {
            get { return cmbLineType.Text; }
            set { cmbLineType.Text = value; }
        }

        /// <summary>線種尺度</summary>
        public double LineScale
        {
            get { return (double)numLineScale.Value; }
            set { numLineScale.Value = System.Math.Max(numLineScale.Minimum, System.Math.Min(numLineScale.Maximum, (decimal)value)); }
        }

        /// <summary>線種の一覧</summary>
        public ComboBox.ObjectCollection Items
        {
            // Items added here become the line-type choices.
            get { return cmbLineType.Items; }
        }
    }
}
