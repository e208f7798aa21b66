/*
 * Dialog that edits one InnerBoard. OnLoad copies the board's fields into the controls, and the OK
 * button checks the name and sizes and then writes every control back into the board, so the board
 * changes only when OK passes its checks. The face combo is bound to a fixed list that pairs each
 * eFace with its display label. Options holds the catalog item attribute: the catalog button can
 * replace it with a newly chosen item and fill in maker, catalog number and size from it, and the
 * options button opens it in a separate dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Catalog;
using EVNETO.Common.Attribute;
using EVNETO.Common.Utility;

namespace EVNETO.Cabinet
{
    /// <summary>
    /// 中板の設定（OKで中板に反映する）
    /// </summary>
    public partial class FormBoard : Form
    {
        /// <summary>
        /// 取付面の表示名
        /// </summary>
        private static readonly List<KeyValuePair<CabinetShape.eFace, string>> FACES = new List<KeyValuePair<CabinetShape.eFace, string>>
        {
            new KeyValuePair<CabinetShape.eFace, string>(CabinetShape.eFace.eFront, "正面"),
            new KeyValuePair<CabinetShape.eFace, string>(CabinetShape.eFace.eTop, "天面"),
            new KeyValuePair<CabinetShape.eFace, string>(CabinetShape.eFace.eBottom, "底面"),
            new KeyValuePair<CabinetShape.eFace, string>(CabinetShape.eFace.eRight, "右側面"),
            new KeyValuePair<CabinetShape.eFace, string>(CabinetShape.eFace.eLeft, "左側面"),
            new KeyValuePair<CabinetShape.eFace, string>(CabinetShape.eFace.eDoor, "扉"),
            new KeyValuePair<CabinetShape.eFace, string>(CabinetShape.eFace.eDoorTop, "扉天面"),
        };

        /// <summary>
        /// Shows an error icon beside each control that failed the OK checks; it is set to never
        /// blink in the constructor.
        /// </summary>
        private readonly ErrorProvider _errProvider = new ErrorProvider();

        /// <summary>
        /// 編集対象の中板
        /// </summary>
        public InnerBoard Board { get; private set; }

        /// <summary>
        /// カタログのオプション
        /// </summary>
        public CatalogItemAttribute Options { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="board">編集対象の中板</param>
        /// <param name="opt">カタログのオプション</param>
        public FormBoard(InnerBoard board, CatalogItemAttribute opt)
        {
            InitializeComponent();
            Board = board;
            Options = opt;
            _errProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;

            // The combo shows each pair's label, and SelectedValue returns the pair's eFace, which
            // buttonOK_Click casts back.
            comboFace.DisplayMember = "Value";
            comboFace.ValueMember = "Key";
            comboFace.DataSource = FACES;
        }

        /// <summary>
        /// OnLoad
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            textBoxName.Text = Board.Name;
            comboFace.SelectedValue = Board.Face;
            // NumericUpDown.Value throws ArgumentOutOfRangeException outside Minimum..Maximum, so
            // each stored size or position is clamped first rather than copied directly.
            numW.Value = Clamp(numW, Board.W);
            numH.Value = Clamp(numH, Board.H);
            numT.Value = Clamp(numT, Board.T);
            numX.Value = Clamp(numX, Board.X);
            numY.Value = Clamp(numY, Board.Y);
            numZ.Value = Clamp(numZ, Board.Z);
            checkWipeout.Checked = Board.HasWipeout;
            textBoxLocation.Text = Board.Location;
            textBoxMaker.Text = Board.Maker;
            textBoxCatalogNo.Text = Board.CatalogNo;

            // The options button is usable only when there is an option attribute that has items
            // to edit.
            buttonOptions.Enabled = (Options != null && Options.HasItem);
        }

        /// <summary>
        /// Converts the value to decimal and limits it to the control's range. For example, with
        /// Minimum 0 and Maximum 1000, 1250.5 becomes 1000 and -3 becomes 0.
        /// </summary>
        private static decimal Clamp(NumericUpDown num, double value)
        {
            return Math.Max(num.Minimum, Math.Min(num.Maximum, value.ToDecimal()));
        }

        /// <summary>
        /// OKボタン
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            bool err = false;
            // Uses |= instead of || so that every check runs and each control gets or loses its
            // own error mark. With || the checks would stop at the first error, and the marks on
            // later controls would stay out of date.
            err |= SetError(textBoxName, "入力してください。", string.IsNullOrWhiteSpace(textBoxName.Text));
            // !(x > 0) rejects both zero and negative sizes.
            err |= SetError(numW, "入力してください。", !(numW.Value > 0m));
            err |= SetError(numH, "入力してください。", !(numH.Value > 0m));
            err |= SetError(numT, "入力してください。", !(numT.Value > 0m));
            if (err)
            {
                return;
            }

            //入力を反映
            Board.Name = textBoxName.Text;
            Board.Face = (CabinetShape.eFace)comboFace.SelectedValue;
            Board.W = numW.Value.ToDouble();
            Board.H = numH.Value.ToDouble();
            Board.T = numT.Value.ToDouble();
            Board.X = numX.Value.ToDouble();
            Board.Y = numY.Value.ToDouble();
            Board.Z = numZ.Value.ToDouble();
            Board.HasWipeout = checkWipeout.Checked;
            Board.Location = textBoxLocation.Text;
            Board.Maker = textBoxMaker.Text;
            Board.CatalogNo = textBoxCatalogNo.Text;
            // When Options is null, the board keeps its previous Option text.
            if (Options != null)
            {
                Board.Option = Options.ToString();
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// エラーの時はTrueを返す
        /// </summary>
        private bool SetError(System.Windows.Forms.Control ctrl, string errMsg, bool isError)
        {
            // Passing null as the message clears any icon left from an earlier failed OK.
            _errProvider.SetError(ctrl, isError ? errMsg : null);
            return isError;
        }

        private void buttonOptions_Click(object sender, EventArgs e)
        {
            if (Options == null || !(Options.HasItem))
                return;

            using (var dlg = new FormOptionDataEdit(Options))
            {
                dlg.ShowDialog(this);
            }
        }

        private void buttonCatalog_Click(object sender, EventArgs e)
        {
            // Falls back to the "JIS" group when there is no option attribute or its Group is
            // empty.
            var group = (Options == null || string.IsNullOrEmpty(Options.Group)) ? "JIS" : Options.Group;
            using (var dlg = new FormCatalog(group))
            {
                dlg.IsSelectMode = true;
                dlg.InitialAssemblyName = this.Options?.AssemName;
                dlg.InitialMaker = textBoxMaker.Text;
                dlg.InitialCatalogNo = textBoxCatalogNo.Text;

                // Cancelling returns before anything is changed, including the options button
                // state at the end.
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;

                if (dlg.SelectedCatalogRecord != null)
                {
                    foreach (var kv in dlg.SelectedCatalogRecord.AttributeList())
                    {
                        // Keys are compared ignoring case; the record's other attributes are not
                        // used here.
                        if (string.Compare(kv.Key, "MAKER", true) == 0)
                            this.textBoxMaker.Text = kv.Value;
                        else if (string.Compare(kv.Key, "CATALOGNO", true) == 0)
                            this.textBoxCatalogNo.Text = kv.Value;
                    }

                    // Options is replaced by the dialog's item even when that item is null, which
                    // then disables the options button below.
                    Options = dlg.GetSelectedCatalogItem();

                    CatalogShapeRecord rec = null;
                    if (Options != null)
                    {
                        rec = CatalogShapeRecord.Load(Options, new List<CatalogShapeRecord>());
                    }
                    // Width and height are overwritten only when the shape record has a positive W
                    // and HasSize. H is not checked on its own and is clamped like W.
                    if (rec != null && rec.W > 0.0 && rec.HasSize)
                    {
                        this.numW.Value = Clamp(numW, rec.W);
                        this.numH.Value = Clamp(numH, rec.H);
                    }
                }
            }

            buttonOptions.Enabled = (Options != null && Options.HasItem);
        }
    }
}
