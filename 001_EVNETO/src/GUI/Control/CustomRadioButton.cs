/*
 * Radio button that ignores Checked assignments while disabled; the property is hidden with new,
 * not overridden, so code typed as RadioButton still sets it.
 */
using System.Windows.Forms;

namespace EVNETO.GUI.Control
{
    /// <summary>
    /// 独自コントロールラジオボタン
    /// </summary>
    public class CustomRadioButton : RadioButton
    {
        /// <summary>
        /// Checked属性アクセッサ
        /// </summary>
        public new bool Checked
        {
            get { return base.Checked; }
            set
            {
                if (Enabled)
                {
                    base.Checked = value;
                }
            }
        }
    }
}
