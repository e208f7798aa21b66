/*
 * Lets the user pick one cable from a list and edit the drawing settings for its shape diagram.
 * The caller assigns a settings object and the cable list before showing the dialog. Load copies
 * the settings into the controls, and OK writes them back into that same object. The caller
 * therefore sees changes only through the shared instance, and only after OK is accepted with a
 * cable selected.
 */
using System;
using System.Collections.Generic;
using EVNETO.GUI;

namespace EVNETO.Command.Cable
{
    /// <summary>
    /// ケーブル形状図（対象ケーブルと作図設定の選択）
    /// </summary>
    public partial class FormCableShape : FormBase
    {
        /// <summary>
        /// Stays null if ShapeSetting is never assigned; Load then keeps the designer defaults and
        /// OK writes nothing.
        /// </summary>
        private CableShapeSetting _setting;

        /// <summary>
        /// 作図設定（OKで値を反映する）
        /// </summary>
        public CableShapeSetting ShapeSetting
        {
            set { _setting = value; }
        }

        /// <summary>
        /// ケーブルの一覧
        /// </summary>
        public IEnumerable<CableConnection> Cables
        {
            set
            {
                // Clearing first makes each assignment replace the list instead of appending to
                // it.
                lstCable.Items.Clear();
                foreach (CableConnection cable in value)
                {
                    lstCable.Items.Add(cable);
                }
                // The first cable is preselected so OK works without a click; an empty list leaves
                // no selection, and OK is then refused.
                if (lstCable.Items.Count > 0)
                {
                    lstCable.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// 選択したケーブル
        /// </summary>
        public CableConnection SelectedItem
        {
            get { return lstCable.SelectedItem as CableConnection; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormCableShape()
        {
            InitializeComponent();
            // Items follow the order of DimStrStyleTxt, so an item's index is used as the
            // DimStrStyleType value in Load and OK.
            cmbDimStr.Items.AddRange(CableShapeSetting.DimStrStyleTxt);
            picShape.Image = Properties.Resources.CableShape;
        }

        private void FormCableShape_Load(object sender, EventArgs e)
        {
            if (_setting == null)
            {
                return;
            }
            // Out-of-range values throw ArgumentOutOfRangeException: a style index outside the
            // combo's items, or a number outside a control's range (0 to 10000 for pitches, 0 to
            // 1000 for line width and text size).
            cmbDimStr.SelectedIndex = (int)_setting.DimStrStyle;
            numXPitch.Value = (decimal)_setting.XPitch;
            numYPitch.Value = (decimal)_setting.YPitch;
            numLineWidth.Value = (decimal)_setting.LineWidth;
            numTextSize.Value = (decimal)_setting.TextSize;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (SelectedItem == null)
            {
                // Setting None cancels the close that the button's OK DialogResult would cause, so
                // the dialog stays open.
                DialogResult = System.Windows.Forms.DialogResult.None;
                return;
            }
            if (_setting != null)
            {
                // Math.Max turns the -1 of an unselected combo into 0, the first style.
                _setting.DimStrStyle = (CableShapeSetting.DimStrStyleType)Math.Max(0, cmbDimStr.SelectedIndex);
                _setting.XPitch = (double)numXPitch.Value;
                _setting.YPitch = (double)numYPitch.Value;
                _setting.LineWidth = (double)numLineWidth.Value;
                _setting.TextSize = (double)numTextSize.Value;
            }
        }
    }
}
