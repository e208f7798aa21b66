/*
 * Dialog for choosing the inner board to insert into and, optionally, a circuit symbol. The caller
 * sets CabinetItems, Primary_Device and SelectedBoard before showing it. OnLoad fills the board
 * combo from the boards of every cabinet and fills the grid from the symbol map. OK returns the
 * choice through SelectedBoard and InsertItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EVNETO.PageObject;

namespace EVNETO.Cabinet
{
    /// <summary>
    /// 機器シンボル挿入（挿入先の中板と回路シンボルの選択）
    /// </summary>
    public partial class FormInsertDevice : Form
    {
        /// <summary>
        /// Maps each circuit symbol to its placed device symbol, or to null when it is not yet
        /// placed.
        /// </summary>
        private Dictionary<PageSymbolRecord, PageSymbolRecord> _primaryDevice = new Dictionary<PageSymbolRecord, PageSymbolRecord>();
        private List<CabinetShape> _cabinetItems = new List<CabinetShape>();

        /// <summary>
        /// 挿入先の中板
        /// </summary>
        public InnerBoard SelectedBoard { get; set; }

        /// <summary>
        /// 回路シンボルと配置済みの機器シンボル（未配置はnull）
        /// </summary>
        public Dictionary<PageSymbolRecord, PageSymbolRecord> Primary_Device
        {
            // A null value is replaced with an empty map so that OnLoad can always iterate it.
            set { _primaryDevice = value ?? new Dictionary<PageSymbolRecord, PageSymbolRecord>(); }
        }

        /// <summary>
        /// 筐体の一覧
        /// </summary>
        public List<CabinetShape> CabinetItems
        {
            set { _cabinetItems = value ?? new List<CabinetShape>(); }
        }

        /// <summary>
        /// 挿入する回路シンボル（未選択はnull）
        /// </summary>
        public PageSymbolRecord InsertItem { get; private set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormInsertDevice()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OnLoad
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // 中板の一覧（筐体 / 中板）
            foreach (CabinetShape cabi in _cabinetItems)
            {
                foreach (InnerBoard board in cabi)
                {
                    // Each combo item pairs the text "cabinet / board" with the board itself;
                    // DisplayMember "Key" shows the text.
                    comboBoard.Items.Add(new KeyValuePair<string, InnerBoard>(cabi.ToString() + " / " + board.ToString(), board));
                }
            }
            comboBoard.DisplayMember = "Key";
            for (int i = 0; i < comboBoard.Items.Count; i++)
            {
                // Preselects the entry whose board is == SelectedBoard; when none matches, the
                // first entry is used instead.
                if (((KeyValuePair<string, InnerBoard>)comboBoard.Items[i]).Value == SelectedBoard)
                {
                    comboBoard.SelectedIndex = i;
                    break;
                }
            }
            if (comboBoard.SelectedIndex < 0 && comboBoard.Items.Count > 0)
            {
                comboBoard.SelectedIndex = 0;
            }

            // 回路シンボルの一覧
            foreach (var pair in _primaryDevice)
            {
                PageSymbolRecord primary = pair.Key;
                // The row's Tag keeps the record so OK can return it, and "済" marks symbols whose
                // map value is non-null.
                int index = gridCircuit.Rows.Add(primary.Tag, primary.LocationNo, primary.Maker, primary.CatalogNo, primary.PageNo, pair.Value != null ? "済" : string.Empty);
                gridCircuit.Rows[index].Tag = primary;
            }
            // Starts with no row selected, so pressing OK without clicking a row leaves InsertItem
            // null.
            gridCircuit.ClearSelection();
        }

        /// <summary>
        /// OKボタン
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            // The index is -1 only when the combo is empty, because OnLoad selects the first entry
            // whenever one exists.
            if (comboBoard.SelectedIndex < 0)
            {
                MessageBox.Show("挿入先の中板を選択してください。");
                return;
            }
            SelectedBoard = ((KeyValuePair<string, InnerBoard>)comboBoard.SelectedItem).Value;
            InsertItem = (gridCircuit.SelectedRows.Count > 0) ? gridCircuit.SelectedRows[0].Tag as PageSymbolRecord : null;

            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
