/*
 * Dialog for entering a terminal block: the blocks passed to the constructor are listed in the
 * grid, selecting one copies its values into the input fields, and OK packs the fields into Info.
 * The grid row index is used as the index into _terminals, so rows must stay in the order Load
 * added them.
 */
using System;
using System.Collections.Generic;

namespace EVNETO.GUI
{
    /// <summary>
    /// 端子台設定
    /// </summary>
    public partial class FormTerminalBlock : FormBase
    {
        /// <summary>
        /// 端子台の情報
        /// </summary>
        public class TerminalInfo
        {
            /// <summary>記号名</summary>
            public string Tag { get; set; }
            /// <summary>設置場所</summary>
            public string Location { get; set; }
            /// <summary>メーカー名</summary>
            public string Maker { get; set; }
            /// <summary>型番</summary>
            public string CatalogNo { get; set; }
            /// <summary>次の番号</summary>
            public int NextNumber { get; set; }
        }

        /// <summary>
        /// Kept by reference, not copied; a null argument becomes an empty list.
        /// </summary>
        private readonly List<TerminalInfo> _terminals;

        /// <summary>
        /// 入力した端子台の情報（OK後に有効）
        /// </summary>
        public TerminalInfo Info { get; private set; }

        /// <summary>
        /// 最初の端子台のみ記号名を表示するか
        /// </summary>
        public bool Show1stTag
        {
            get { return chkShow1stTag.Checked; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="terminals">既存の端子台</param>
        public FormTerminalBlock(List<TerminalInfo> terminals)
        {
            InitializeComponent();
            _terminals = terminals ?? new List<TerminalInfo>();
        }

        private void FormTerminalBlock_Load(object sender, EventArgs e)
        {
            foreach (TerminalInfo info in _terminals)
            {
                gridTerminal.Rows.Add(info.Tag, info.Location, info.Maker, info.CatalogNo, info.NextNumber);
            }
            // With no row selected after filling, SelectionChanged returns early, so opening the
            // form does not overwrite the input fields.
            gridTerminal.ClearSelection();
        }

        /// <summary>
        /// 既存の端子台を選択した場合、入力欄に反映する
        /// </summary>
        private void gridTerminal_SelectionChanged(object sender, EventArgs e)
        {
            if (gridTerminal.CurrentRow == null || !gridTerminal.CurrentRow.Selected)
            {
                return;
            }
            TerminalInfo info = _terminals[gridTerminal.CurrentRow.Index];
            txtTag.Text = info.Tag;
            txtLocation.Text = info.Location;
            txtMaker.Text = info.Maker;
            txtCatalogNo.Text = info.CatalogNo;
            // NumericUpDown throws when Value is outside Minimum..Maximum, so the stored number is
            // clamped first; if the bounds were 1 to 999, a stored 0 would show as 1.
            numNextNumber.Value = Math.Max(numNextNumber.Minimum, Math.Min(numNextNumber.Maximum, info.NextNumber));
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Info stays null until this runs, so callers should read it only after OK.
            Info = new TerminalInfo
            {
                Tag = txtTag.Text,
                Location = txtLocation.Text,
                Maker = txtMaker.Text,
                CatalogNo = txtCatalogNo.Text,
                NextNumber = (int)numNextNumber.Value,
            };
        }
    }
}
