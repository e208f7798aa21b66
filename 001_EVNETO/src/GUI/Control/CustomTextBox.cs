/*
 * Text box whose Text setter does nothing while the control is disabled, leaving the displayed
 * text unchanged; getting Text behaves as in TextBox.
 */
using System.Windows.Forms;

namespace EVNETO.GUI.Control
{
    /// <summary>
    /// 独自コントロールテキストボックス
    /// </summary>
    public class CustomTextBox : TextBox
    {
        /// <summary>
        /// Text属性アクセッサ
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                if (Enabled)
                {
                    base.Text = value;
                }
            }
        }
    }
}
