/*
 * A dialog that lets the user pick a symbol kind and then build one of three results: attribute
 * definitions with symbol XData, connection-point attributes, or a hole-insert request.
 * FormSymbol_Load reads one attribute table per kind from the manager database and the standards
 * list from the master database, then restores the kind from any existing XData. Checking a kind
 * radio runs rdbKind_CheckedChanged, which sets which options are shown and rebuilds the grid
 * through InitAttributeTable. Each insert button fills _insertAtts and sometimes InsertXDatas,
 * sets Result and closes the form. The caller then reads Result, InsertAtts and InsertXDatas.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Catalog;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Message = EVNETO.Common.Interaction.Message;
using System.Collections;

namespace EVNETO.GUI
{
    public partial class FormCreateSymbol : FormBase
    {
        #region フィールド

        /// <summary>
        /// Read by the caller after the dialog closes; holds one entry per tag, because later
        /// writes to the same tag replace earlier ones.
        /// </summary>
        public IEnumerable<AttributeField> InsertAtts => _insertAtts.Values;
        /// <summary>
        /// Tells the caller which button closed the form; None starts at 1, so InsertAttribute,
        /// InsertPoint and InsertHole are 2, 3 and 4.
        /// </summary>
        public enum FormResult
        {
            None = 1,
            InsertAttribute,
            InsertPoint,
            InsertHole
        }
        /// <summary>
        /// Stays None when the form is closed with the cancel button or the window close box,
        /// because only the three insert handlers assign it.
        /// </summary>
        public FormResult Result = FormResult.None;
        /// <summary>
        /// Existing attributes keyed by tag. Lookups here always use upper-cased tags, so the
        /// caller's keys must be upper case to be matched.
        /// </summary>
        private readonly Dictionary<string, AttributeField> _existAtts = new Dictionary<string, AttributeField>();
        /// <summary>
        /// Null when a new symbol is being defined; otherwise Load, rdbKind_CheckedChanged and
        /// InitAttributeTable read its values back into the controls.
        /// </summary>
        private readonly PageSymbolXDataIO _existXDatas;
        /// <summary>
        /// Output collection filled by btnInsertAtt_Click or btnInsertPnt_Click, keyed by the final
        /// tag.
        /// </summary>
        private Dictionary<string, AttributeField> _insertAtts = new Dictionary<string, AttributeField>();
        /// <summary>
        /// Output XData written only by btnInsertAtt_Click; the constructor argument is passed
        /// through unchanged.
        /// </summary>
        public PageSymbolXDataIO InsertXDatas = new PageSymbolXDataIO("2015071701");
        /// <summary>
        /// Copied to grpBoxPoint.Enabled only in FormSymbol_Load, so it must be set before the form
        /// is shown.
        /// </summary>
        public bool EnableConnectionPoint { get; set; } = true;
        /// <summary>
        /// One DataTable per symbol kind, filled in FormSymbol_Load. A kind whose query failed
        /// there has no entry.
        /// </summary>
        private readonly Dictionary<PageSymbolXDataIO.SymbolKind, DataTable> _symbolTable =
            new Dictionary<PageSymbolXDataIO.SymbolKind, DataTable>();
        /// <summary>
        /// Maps each kind radio button to its symbol kind. GetCheckedSymbol and SetRadioCheck look
        /// up the kind for a checked radio and the radio for a kind through this map.
        /// </summary>
        private Dictionary<RadioButton, PageSymbolXDataIO.SymbolKind> _symbolRadio;
        /// <summary>
        /// File name of the active drawing without its extension, matched against family codes in
        /// cmbStandard_SelectedIndexChanged.
        /// </summary>
        private string dwgFileName = "";
        #endregion
        #region 初期化

        /// <summary>
        /// This constructor leaves _symbolRadio null, so the kind handlers only work with the
        /// overload below.
        /// </summary>
        public FormCreateSymbol()
        {
            InitializeComponent();
        }

        public FormCreateSymbol(IList<string> layers, IList<string> styles, Dictionary<string, AttributeField> existAtts,
            PageSymbolXDataIO existXDatas)
        {
            // The radio map is built after InitializeComponent because it needs the
            // designer-created radio instances.
            InitializeComponent();
            _symbolRadio = new Dictionary<RadioButton, PageSymbolXDataIO.SymbolKind>();
            _symbolRadio.Add(rdbCircuitOther, PageSymbolXDataIO.SymbolKind.Circuit);
            _symbolRadio.Add(rdbCoil, PageSymbolXDataIO.SymbolKind.Coil);
            _symbolRadio.Add(rdbSetten, PageSymbolXDataIO.SymbolKind.Setten);
            _symbolRadio.Add(rdbBraker, PageSymbolXDataIO.SymbolKind.MS);
            _symbolRadio.Add(rdbTanshi, PageSymbolXDataIO.SymbolKind.Tanshi);
            _symbolRadio.Add(radioButton3, PageSymbolXDataIO.SymbolKind.Connector);
            _symbolRadio.Add(rdbWatari, PageSymbolXDataIO.SymbolKind.Watari);
            _symbolRadio.Add(rdbTwist, PageSymbolXDataIO.SymbolKind.Twist);
            _symbolRadio.Add(rdbShield, PageSymbolXDataIO.SymbolKind.Shield);
            _symbolRadio.Add(rdbDeviceOther, PageSymbolXDataIO.SymbolKind.Device);
            _symbolRadio.Add(rdbDuct, PageSymbolXDataIO.SymbolKind.Duct);
            _symbolRadio.Add(rdbRail, PageSymbolXDataIO.SymbolKind.Rail);
            // Seeds the layer and style combo columns with the caller's lists before any grid row
            // exists. A combo cell value must be one of its column's items, so InitAttributeTable
            // adds any missing database values later.
            foreach (var layer in layers)
                ClmLayer.Items.Add(layer);
            foreach (var style in styles)
                ClmStyle.Items.Add(style);
            _existAtts = existAtts;
            _existXDatas = existXDatas;
        }
        #endregion

        /// <summary>
        /// The database reads happen here, not in the constructor, so _symbolTable is empty until
        /// the form loads. Any exception is logged rather than shown, which can leave the form
        /// partly set up.
        /// </summary>
        private void FormSymbol_Load(object sender, EventArgs e)
        {
            try
            {
                // The scale inputs start disabled; InitAttributeTable checks this and then resets
                // both values to 1.
                numScale1.Enabled = false;
                numScale2.Enabled = false;

                var dwg = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // dwgFileName is set before cmbStandard gets its DataSource below, because binding
                // raises cmbStandard_SelectedIndexChanged, which matches family codes against this
                // name.
                dwgFileName = System.IO.Path.GetFileNameWithoutExtension(dwg.Database.Filename);
                using (var db = new DBConnection(SystemManager.Instance.ManagerDBPath, true))
                {
                    // One query per enum value. A failing query is skipped, so that kind simply
                    // has no table.
                    foreach (PageSymbolXDataIO.SymbolKind kind in Enum.GetValues(typeof (PageSymbolXDataIO.SymbolKind)))
                    {
                        try
                        {
                            var dt = db.Execute(SQLCreater.Symbol(kind.ToString()));
                            _symbolTable.Add(kind, dt);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                using (var db = new DBConnection(SystemManager.Instance.MasterDBPath, true))
                {
                    cmbStandard.DataSource = db.Execute(SQLCreater.StandardList());
                }

                // Setting a radio's Checked here raises rdbKind_CheckedChanged, which rebuilds the
                // grid for the restored kind.
                if (_existXDatas == null)
                {
                    rdbCircuitOther.Checked = true;
                }
                else
                {
                    PageSymbolXDataIO.SymbolKind kind;
                    // Enum.TryParse also accepts numeric strings, such as "99", that parse to
                    // values with no named member; IsDefined rejects those, and the form falls
                    // back to rdbCircuitOther.
                    if (Enum.TryParse(_existXDatas.GetCategory(), out kind) &&
                        Enum.IsDefined(typeof (PageSymbolXDataIO.SymbolKind), kind))
                    {
                        // Device, Duct and Rail radios sit in pnlDevice, and every other kind sits
                        // in pnlCircuit. The matching top-level radio is checked first so that
                        // GetCheckedSymbol searches the right panel.
                        if (kind == PageSymbolXDataIO.SymbolKind.Device ||
                            kind == PageSymbolXDataIO.SymbolKind.Duct ||
                            kind == PageSymbolXDataIO.SymbolKind.Rail)
                        {
                            rdbDevice.Checked = true;
                            SetRadioCheck(kind);
                        }
                        else
                        {
                            rdbCircuit.Checked = true;
                            SetRadioCheck(kind);
                        }
                    }
                    else
                    {
                        rdbCircuitOther.Checked = true;
                    }
                    if (!string.IsNullOrEmpty(_existXDatas.GetFamily()))
                    {
                        // Assigning Text selects the matching family item, which raises
                        // cmbFamily_SelectedIndexChanged and writes the family into the TAG and
                        // FAMILY rows.
                        cmbFamily.Text = _existXDatas.GetFamily();
                    }
                }
                grpBoxPoint.Enabled = EnableConnectionPoint;
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }

        /// <summary>
        /// Rebuilds every grid row from the checked kind's table. Rows are added only for the flags
        /// System, OptionCheck and Option in the kind's column; any other value leaves the
        /// attribute out.
        /// </summary>
        private void InitAttributeTable()
        {
            gridAtt.Rows.Clear();
            var kind = GetCheckedSymbol();

            // Throws if FormSymbol_Load could not load a table for this kind.
            var dt = _symbolTable[kind];

            // Adds one row and returns its index. isInsert is 2 for System, 1 for OptionCheck and
            // 0 for Option. With no existing attributes, Insert starts checked for 2 and 1. With
            // existing attributes, a tag found there copies its values and is checked, while any
            // other tag is checked only for 2.
            Func<DataRow, int, int> gridAddRow = (sym, isInsert) =>
            {
                if (_existAtts.Count > 0)
                {
                    AttributeField existAtt;
                    if (_existAtts.TryGetValue(sym["Tag"].ToString().ToUpper(), out existAtt))
                    {
                        return gridAtt.Rows.Add(true,
                            existAtt.IsDisplay, existAtt.Tag, existAtt.Prompt,
                            existAtt.TextString, existAtt.Layer, existAtt.TextStyle);
                    }

                    // Values from the database are added to the combo columns first; without them
                    // the combo cell would reject the value when the row is added.
                    if (!ClmLayer.Items.Contains(sym["Layer"])) ClmLayer.Items.Add(sym["Layer"]);
                    if (!ClmStyle.Items.Contains(sym["Style"])) ClmStyle.Items.Add(sym["Style"]);
                    return gridAtt.Rows.Add(isInsert == 2, false, sym["Tag"].ToString().ToUpper(), sym["Prompt"].ToString(), "", sym["Layer"].ToString(), sym["Style"].ToString());
                }
                if (!ClmLayer.Items.Contains(sym["Layer"])) ClmLayer.Items.Add(sym["Layer"]);
                if (!ClmStyle.Items.Contains(sym["Style"])) ClmStyle.Items.Add(sym["Style"]);

                return gridAtt.Rows.Add(isInsert != 0, false, sym["Tag"].ToString().ToUpper(), sym["Prompt"].ToString(), "",
                    sym["Layer"].ToString(), sym["Style"].ToString());
            };
            foreach (DataRow symbol in dt.Rows)
            {
                string flag = symbol[kind.ToString()].ToString();
                switch (flag)
                {
                    case "System":
                        var i = gridAddRow(symbol, 2);
                        // System rows are locked in the Insert column and greyed.
                        // chkAllInsert_CheckedChanged then skips them because of this ReadOnly
                        // flag.
                        gridAtt[ClmInsert.Name, i].ReadOnly = true;
                        gridAtt[ClmInsert.Name, i].Style.BackColor = System.Drawing.Color.Gray;

                        break;
                    case "OptionCheck":

                        gridAddRow(symbol, 1);
                        break;
                    case "Option":

                        gridAddRow(symbol, 0);
                        break;
                }
            }

            // The remaining steps restore options from existing XData and run after
            // rdbKind_CheckedChanged has set its defaults, so these values win.
            if (_existXDatas == null) return;
            chkIsPrimary.Checked = _existXDatas.GetSymbolGroupType() == SymbolGroupType.Primary;
            chkIsParent.Checked = _existXDatas.IsParent();
            chkCanSwitch.Checked = _existXDatas.IsPrimaryConfigurable();

            chkSenbanKeisho.Checked = (_existXDatas.GetAppName() == typeof(CircuitWireSymbol).Name);

            numScale1.Value = _existXDatas.GetScaleNumerator();
            numScale2.Value = _existXDatas.GetScaleDenominator();

            // Uses the same contact pairs that btnInsertAtt_Click writes. SB_NC or XB_XNC selects
            // the B radio; XA_XNO or XB_XNC checks chkIsHojo.
            rdbBSetten.Checked = (_existXDatas.GetContact() == ContactType.SB_NC || _existXDatas.GetContact() == ContactType.XB_XNC);
            chkIsHojo.Checked = (_existXDatas.GetContact() == ContactType.XA_XNO || _existXDatas.GetContact() == ContactType.XB_XNC);
            rdbDesc.Checked = !_existXDatas.IsDeparture();

            // The scale inputs are disabled in FormSymbol_Load, so while they stay disabled the
            // values just read are replaced by 1.
            if (!numScale1.Enabled)
                numScale1.Value = 1.0M;
            if (!numScale2.Enabled)
                numScale2.Value = 1.0M;
        }

        /// <summary>
        /// Only radios inside the panel picked by rdbCircuit are searched. For example, rdbDevice
        /// plus rdbDuct gives Duct. If no radio in that panel is checked, Circuit is returned.
        /// </summary>
        private PageSymbolXDataIO.SymbolKind GetCheckedSymbol()
        {
            var parent = rdbCircuit.Checked ? pnlCircuit : pnlDevice;

            foreach (var kv in _symbolRadio.Where(kv => kv.Key.Parent == parent))
            {
                if (kv.Key.Checked) return kv.Value;
            }
            return PageSymbolXDataIO.SymbolKind.Circuit;
        }

        /// <summary>
        /// Opens the catalog in selection mode, preset from the MAKER and FAMILY rows. On OK with a
        /// record, every attribute whose key matches a row tag, ignoring case, overwrites that
        /// row's value.
        /// </summary>
        private void btnCatalog_Click(object sender, EventArgs e)
        {
            using (FormCatalog f = new FormCatalog(cmbStandard.Text))
            {
                f.IsSelectMode = true;
                foreach (DataGridViewRow row in gridAtt.Rows)
                {
                    if(GetCell(row, ClmTag.Name).Equals("MAKER"))
                        f.InitialMaker = GetCell(row, ClmTextString.Name);
                    if (GetCell(row, ClmTag.Name).Equals("FAMILY"))
                        f.InitialFamily = GetCell(row, ClmTextString.Name);
                }
                var dret = f.ShowDialog(this);

                // Cancel or close leaves the grid unchanged.
                if (dret != DialogResult.OK) return;

                if (f.SelectedCatalogRecord != null)
                {
                    var att = f.SelectedCatalogRecord.AttributeList();
                    foreach (DataGridViewRow row in gridAtt.Rows)
                    {
                        var tag = GetCell(row, ClmTag.Name);
                        foreach (var kv in att)
                        {
                            if (string.Compare(kv.Key, tag, true) == 0)
                            {
                                SetCell(row, ClmTextString.Name, kv.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared by the kind radios and by rdbCircuit. rdbCircuit and rdbDevice sit in the same
        /// group box, so checking rdbDevice unchecks rdbCircuit and still runs this handler.
        /// </summary>
        private void rdbKind_CheckedChanged(object sender, EventArgs e)
        {
            // Only the panel of the selected top-level radio stays enabled, which matches the
            // panel GetCheckedSymbol searches.
            pnlCircuit.Enabled = rdbCircuit.Checked;
            pnlDevice.Enabled = rdbDevice.Checked;
            var symbol = GetCheckedSymbol();
            switch (symbol)
            {
                case PageSymbolXDataIO.SymbolKind.Circuit:
                    chkIsPrimary.Checked = false;
                    chkIsPrimary.Visible = true;
                    chkIsParent.Visible = true;
                    chkCanSwitch.Visible = true;
                    break;
                case PageSymbolXDataIO.SymbolKind.Coil:
                    // Setting Checked raises chkIsPrimary_CheckedChanged, which also checks and
                    // locks chkIsParent. Coil keeps the switch option visible but hides the other
                    // two.
                    chkIsPrimary.Checked = true;
                    chkIsPrimary.Visible = false;
                    chkIsParent.Visible = false;
                    chkCanSwitch.Visible = true;
                    break;
                default:
                    chkIsPrimary.Checked = false;
                    chkIsPrimary.Visible = false;
                    chkIsParent.Visible = false;
                    chkCanSwitch.Visible = false;
                    break;
            }

            // Watari, Twist and Shield force the wire option on and hide it. Circuit, Tanshi and
            // Connector let the user choose. btnInsertAtt_Click reads the checkbox only for those
            // last three kinds.
            switch (symbol)
            {
                case PageSymbolXDataIO.SymbolKind.Watari:
                case PageSymbolXDataIO.SymbolKind.Twist:
                case PageSymbolXDataIO.SymbolKind.Shield:
                    chkSenbanKeisho.Checked = true;
                    chkSenbanKeisho.Visible = false;
                    break;
                case PageSymbolXDataIO.SymbolKind.Circuit:
                case PageSymbolXDataIO.SymbolKind.Tanshi:
                case PageSymbolXDataIO.SymbolKind.Connector:
                    chkSenbanKeisho.Checked = false;
                    chkSenbanKeisho.Visible = true;
                    break;
                default:
                    chkSenbanKeisho.Checked = false;
                    chkSenbanKeisho.Visible = false;
                    break;
            }

            // The auxiliary flag is cleared on every kind change; InitAttributeTable may set it
            // again from existing XData.
            if (symbol == PageSymbolXDataIO.SymbolKind.Setten)
            {
                chkIsHojo.Checked = false;
                chkIsHojo.Visible = true;

            }
            else
            {
                chkIsHojo.Checked = false;
                chkIsHojo.Visible = false;

            }

            // The catalog button is hidden for Duct and Rail and shown for every other kind.
            if (symbol == PageSymbolXDataIO.SymbolKind.Duct ||
                symbol == PageSymbolXDataIO.SymbolKind.Rail)
            {
                btnCatalog.Enabled = false;
                btnCatalog.Visible = false;
            }
            else
            {
                btnCatalog.Enabled = true;
                btnCatalog.Visible = true;
            }

            // The scale, contact and Watari groups share one location, and at most one is shown:
            // scale for any device kind, contact for Setten, Watari group for Watari.
            gBoxScale.Visible = rdbDevice.Checked;
            gBoxSetten.Visible = symbol == PageSymbolXDataIO.SymbolKind.Setten;
            gBoxWatari.Visible = symbol == PageSymbolXDataIO.SymbolKind.Watari;

            // Overrides some of the defaults just set with values from the existing XData.
            if(_existXDatas != null)
            {
                rdbSrc.Checked = _existXDatas.IsDeparture();
                chkIsPrimary.Checked = _existXDatas.IsParent();
                chkSenbanKeisho.Checked = (_existXDatas.GetAppName() == typeof(CircuitWireSymbol).Name);
            }
            // Runs last so that the grid and the XData-derived checkboxes reflect the final kind.
            InitAttributeTable();
        }

        /// <summary>
        /// Rebinds both family combos to one table for the chosen standard, with a blank row
        /// inserted at index 0. Because both combos share the table, their indexes line up, which
        /// the two family handlers rely on.
        /// </summary>
        private void cmbStandard_SelectedIndexChanged(object sender, EventArgs e)
        {
            using (var db = new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                var dt = db.Execute(SQLCreater.CatalogFamilyList(cmbStandard.Text));

                DataRow row = dt.NewRow();
                row["Family"] = "";
                row["FamilyName"] = "";
                dt.Rows.InsertAt(row, 0);
                cmbFamily.DataSource = dt;
                cmbFamilyName.DataSource = dt;

                // Picks the longest family code contained in the drawing file name. For example,
                // with the name "X-CR01" and families "CR" and "CR01", both match and "CR01" wins
                // because 4 > 2. When nothing matches, the blank row is selected.
                int maxlength = 0;
                string maxfamily = "";
                foreach (DataRow dr in dt.Rows)
                {
                    string family = dr["Family"].ToString();
                    if (dwgFileName.Contains(family))
                    {
                        if (maxlength < family.Length)
                        {
                            maxlength = family.Length;
                            maxfamily = family;
                        }
                    }
                }
                cmbFamily.Text = maxfamily;
            }
        }

        /// <summary>
        /// Does nothing until cmbFamilyName has items. Otherwise it mirrors the index into the name
        /// combo and writes the family text into every TAG and FAMILY row.
        /// </summary>
        private void cmbFamily_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cmbFamilyName.Items.Count == 0) return;
            cmbFamilyName.SelectedIndex = cmbFamily.SelectedIndex;
            foreach (DataGridViewRow row in gridAtt.Rows)
            {
                if (GetCell(row, ClmTag.Name).Equals("TAG") || GetCell(row, ClmTag.Name).Equals("FAMILY"))
                {
                    SetCell(row, ClmTextString.Name, cmbFamily.Text);
                }
            }
        }

        /// <summary>
        /// Keeps the code combo on the same row as the name combo.
        /// </summary>
        private void cmbFamilyName_SelectedIndexChanged(object sender, EventArgs e)
        {
            cmbFamily.SelectedIndex = cmbFamilyName.SelectedIndex;
        }

        /// <summary>
        /// Sends F4 so a combo cell opens its drop-down as soon as it is entered, saving one click.
        /// </summary>
        private void gridAtt_CellEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (gridAtt.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn)
            {
                SendKeys.Send("{F4}");
            }
        }

        /// <summary>
        /// A check-box cell's new value stays pending until it is committed. Committing on every
        /// dirty change makes CellValueChanged fire right after each click.
        /// </summary>
        private void gridAtt_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (gridAtt.IsCurrentCellDirty)
                gridAtt.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        /// <summary>
        /// Keeps the rule that a visible row is also inserted. Indexes 0 and 1 are ClmInsert and
        /// ClmVisible in the column order the designer sets. Unchecking Insert clears Visible, and
        /// checking Visible sets Insert. The SetCell call raises this handler again for the other
        /// column, and that second pass changes nothing.
        /// </summary>
        private void gridAtt_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            try
            {
                var row = gridAtt.Rows[e.RowIndex];
                switch (e.ColumnIndex)
                {
                    case 0:
                        if (!IsCheckOn(row, ClmInsert.Name))
                            SetCell(row, ClmVisible.Name, false);
                        break;
                    case 1:
                        if (IsCheckOn(row, ClmVisible.Name))
                            SetCell(row, ClmInsert.Name, true);
                        break;
                }
            }
            catch (Exception ex)
            {
                Message.Error(ex);
            }
        }

        /// <summary>
        /// Every row goes into _insertAtts, including rows with Insert unchecked, which are stored
        /// with IsInsert false.
        /// </summary>
        private void btnInsertAtt_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (DataGridViewRow row in gridAtt.Rows)
                {
                    var att = new AttributeField
                    {
                        Tag = GetCell(row, ClmTag.Name).ToUpper(),
                        Justify = AttachmentPoint.TopCenter,
                    };

                    // An existing attribute object is reused, keeping properties such as Justify
                    // and Position that the grid does not show. The columns below then overwrite
                    // the fields the grid does show.
                    if (_existAtts.ContainsKey(att.Tag))
                        att = _existAtts[att.Tag];

                    att.IsInsert = IsCheckOn(row, ClmInsert.Name);
                    att.IsDisplay = IsCheckOn(row, ClmVisible.Name);
                    att.Prompt = GetCell(row, ClmPrompt.Name);
                    att.TextString = GetCell(row, ClmTextString.Name);
                    att.Layer = GetCell(row, ClmLayer.Name);
                    att.TextStyle = GetCell(row, ClmStyle.Name);

                    _insertAtts[att.Tag] = att;
                }

                // Each kind sets its own XData fields; a field left unset for one kind keeps
                // whatever InsertXDatas already held.
                var sym = GetCheckedSymbol();
                switch (sym)
                {
                    case PageSymbolXDataIO.SymbolKind.Circuit:
                        InsertXDatas.SetAppName(chkSenbanKeisho.Checked ? typeof (CircuitWireSymbol) : typeof (CircuitSymbol));
                        InsertXDatas.SetSymbolGroupType(chkIsPrimary.Checked ? SymbolGroupType.Primary : SymbolGroupType.Normal);

                        InsertXDatas.SetParent(chkIsParent.Checked);
                        InsertXDatas.SetPrimaryConfigurable(chkCanSwitch.Checked);
                        break;
                    case PageSymbolXDataIO.SymbolKind.Coil:
                        InsertXDatas.SetAppName(typeof (CircuitSymbol));
                        InsertXDatas.SetSymbolGroupType(SymbolGroupType.Primary);
                        InsertXDatas.SetParent(true);
                        InsertXDatas.SetPrimaryConfigurable(true);
                        InsertXDatas.SetTableHandle("");
                        break;
                    case PageSymbolXDataIO.SymbolKind.Setten:
                        InsertXDatas.SetAppName(typeof (CircuitSymbol));
                        InsertXDatas.SetSymbolGroupType(SymbolGroupType.Normal);
                        InsertXDatas.SetParent(false);
                        // A GetCheck result of 0 selects the A form, and any other result selects
                        // the B form. InitAttributeTable reads these four values back the same
                        // way.
                        if (chkIsHojo.Checked)
                            InsertXDatas.SetContact(GetCheck(gBoxSetten) == 0 ? ContactType.XA_XNO : ContactType.XB_XNC);
                        else 
                            InsertXDatas.SetContact(GetCheck(gBoxSetten) == 0 ? ContactType.SA_NO : ContactType.SB_NC);
                        break;
                    case PageSymbolXDataIO.SymbolKind.MS:
                        InsertXDatas.SetAppName(typeof (CircuitSymbol));
                        InsertXDatas.SetSymbolGroupType(SymbolGroupType.Normal);
                        InsertXDatas.SetParent(true);
                        InsertXDatas.SetTableHandle("");
                        break;
                    case PageSymbolXDataIO.SymbolKind.Tanshi:
                        InsertXDatas.SetAppName(chkSenbanKeisho.Checked ? typeof (CircuitWireSymbol) : typeof (CircuitSymbol));
                        InsertXDatas.SetSymbolGroupType(SymbolGroupType.Group);
                        InsertXDatas.SetTerminal(true);
                        InsertXDatas.SetWireNoSymbolHandle("");
                        break;
                    case PageSymbolXDataIO.SymbolKind.Connector:
                        InsertXDatas.SetAppName(chkSenbanKeisho.Checked ? typeof (CircuitWireSymbol) : typeof (CircuitSymbol));
                        InsertXDatas.SetSymbolGroupType(SymbolGroupType.Group);
                        InsertXDatas.SetTerminal(false);
                        InsertXDatas.SetWireNoSymbolHandle("");
                        break;
                    case PageSymbolXDataIO.SymbolKind.Watari:
                        InsertXDatas.SetAppName(typeof (WatariSymbol));
                        InsertXDatas.SetSymbolGroupType(SymbolGroupType.Normal);
                        InsertXDatas.SetDeparture(rdbSrc.Checked);
                        InsertXDatas.SetWireNoSymbolHandle("");
                        break;
                    case PageSymbolXDataIO.SymbolKind.Twist:
                        InsertXDatas.SetAppName(typeof (SimpleTwistSymbol));
                        InsertXDatas.SetSymbolGroupType(SymbolGroupType.Normal);
                        break;
                    case PageSymbolXDataIO.SymbolKind.Shield:
                        InsertXDatas.SetAppName(typeof (StretchCircuitSymbol));
                        InsertXDatas.SetSymbolGroupType(SymbolGroupType.Normal);
                        break;
                    case PageSymbolXDataIO.SymbolKind.Device:
                        InsertXDatas.SetAppName(typeof(DeviceSymbol));
                        InsertXDatas.SetSymbolGroupType(SymbolGroupType.Device);
                        // The decimal scale values are truncated to int; both inputs allow only
                        // whole numbers from 1 to 1000.
                        InsertXDatas.SetScaleNumerator((int)numScale1.Value);
                        InsertXDatas.SetScaleDenominator((int)numScale2.Value);
                        break;
                    case PageSymbolXDataIO.SymbolKind.Duct:
                        InsertXDatas.SetAppName(typeof(DuctDeviceSymbol));
                        InsertXDatas.SetSymbolGroupType(SymbolGroupType.Device);
                        InsertXDatas.SetScaleNumerator((int)numScale1.Value);
                        InsertXDatas.SetScaleDenominator((int)numScale2.Value);
                        break;
                    case PageSymbolXDataIO.SymbolKind.Rail:
                        InsertXDatas.SetAppName(typeof(RailDeviceSymbol));
                        InsertXDatas.SetSymbolGroupType(SymbolGroupType.Device);
                        InsertXDatas.SetScaleNumerator((int)numScale1.Value);
                        InsertXDatas.SetScaleDenominator((int)numScale2.Value);
                        break;
                }
                // The category is the enum name, which FormSymbol_Load parses back with
                // Enum.TryParse when the symbol is edited again.
                InsertXDatas.SetCategory(sym.ToString());

                Result = FormResult.InsertAttribute;
                Close();
            }
            catch (Exception ex)
            {
                Message.Error(ex);
            }
        }

        /// <summary>
        /// Builds numPntCount point sets for each checked side, in the order left, right, top,
        /// bottom. One counter runs across all sides, so with left and top checked and a count of
        /// 2, left gets 01 and 02 and top gets 03 and 04.
        /// </summary>
        private void btnInsertPnt_Click(object sender, EventArgs e)
        {
            try
            {
                var direct = new List<CheckBox>();
                if (chkLeft.Checked) direct.Add(chkLeft);
                if (chkRight.Checked) direct.Add(chkRight);
                if (chkTop.Checked) direct.Add(chkTop);
                if (chkBottom.Checked) direct.Add(chkBottom);

                int cnt = 1;
                foreach (var cb in direct)
                {
                    int i = 0;
                    // i counts only point sets actually added, so a skipped number does not reduce
                    // the requested count.
                    while (i < (int)numPntCount.Value)
                    {
                        // Formats the counter with at least two digits, so 1 becomes "01" and 100
                        // becomes "100".
                        var counter = string.Format("{0:00}", cnt);
                        cnt++;

                        // Numbers whose TERMINAL tag already exists are skipped. For example, with
                        // TERMINAL01 present and a count of 2, the loop adds 02 and 03.
                        if (_existAtts.ContainsKey("TERMINAL" + counter))
                        {
                            continue;
                        }
                        // Builds one attribute whose tag is key, counter and suffix, for example
                        // POINT01L, TERMINAL01 or TERMINAL01ADDR.
                        Action<string, string, string, string, double> addPntAtt = (prompt, key, suffix, promptSuffix, height) =>
                            {
                                var att = new AttributeField();

                                // The default offset is (0.5, 1). A left-side terminal text moves
                                // to x -0.5 and is right-aligned. A top-side attribute moves to y
                                // -1. POINT attributes always keep x 0.
                                var posX = 0.5;
                                var posY = 1.0;
                                switch (cb.Tag.ToString())
                                {
                                    case "L":
                                        if (key == "POINT")
                                            att.Justify = AttachmentPoint.BottomLeft;
                                        else
                                        {
                                            att.Justify = AttachmentPoint.TopRight;
                                            posX = -0.5;
                                        }
                                        break;
                                    case "T":
                                        att.Justify = AttachmentPoint.BottomLeft;
                                        posY = -1;
                                        break;
                                    default:
                                        att.Justify = key == "POINT" ? AttachmentPoint.BottomLeft : AttachmentPoint.TopLeft;
                                        break;
                                }

                                att.Position = key == "POINT" ? new Point3d(0, posY, 0) : new Point3d(posX, posY, 0);
                                // A tag that already exists replaces the new object, keeping its
                                // stored justification and position, while the lines below
                                // overwrite tag, prompt, layer, height and both flags.
                                if (_existAtts.ContainsKey(key + counter + suffix))
                                    att = _existAtts[key + counter + suffix];
                                att.IsInsert = true;
                                att.IsDisplay = true;
                                att.Tag = key + counter + suffix;
                                att.Prompt = prompt + counter + promptSuffix;
                                att.Layer = "ATT_" + key;
                                att.Height = height;

                                _insertAtts[att.Tag] = att;
                            };

                        // 接続ポイント
                        addPntAtt("接続ポイント", "POINT", cb.Tag.ToString(), cb.Tag.ToString(), 0.5);
                        // 端子番号
                        addPntAtt("端子番号", "TERMINAL", "", "", 1.5);
                        // 端子アドレス・説明
                        if (chkTanshi.Checked)
                        {
                            // The address and description tags share the terminal's counter and
                            // differ only by suffix.
                            addPntAtt("端子アドレス", "TERMINAL", "ADDR", "", 0.5);
                            addPntAtt("端子説明", "TERMINAL", "DESC", "", 0.5);
                        }
                        i++;
                    }
                }

                // If no side is checked, nothing is added and the form stays open with an error.
                if (_insertAtts.Count == 0)
                {
                    Message.Error("一つ以上チェックONにしてください");
                    return;
                }

                Result = FormResult.InsertPoint;
                Close();
            }
            catch (Exception ex)
            {
                Message.Error(ex);
            }
        }

        /// <summary>
        /// Only sets the result and closes the form.
        /// </summary>
        private void btnInsertHole_Click(object sender, EventArgs e)
        {
            Result = FormResult.InsertHole;
            Close();
        }

        /// <summary>
        /// A primary symbol is always a parent, so checking primary forces chkIsParent on and locks
        /// it; unchecking primary only unlocks it.
        /// </summary>
        private void chkIsPrimary_CheckedChanged(object sender, EventArgs e)
        {
            if (chkIsPrimary.Checked)
            {
                chkIsParent.Checked = true;
                chkIsParent.Enabled = false;
            }
            else
            {
                chkIsParent.Enabled = true;
            }
        }

        /// <summary>
        /// Checks every radio mapped to the kind. Radios in the same container uncheck each other,
        /// so the previous choice in that panel is cleared.
        /// </summary>
        private void SetRadioCheck(PageSymbolXDataIO.SymbolKind kind)
        {
            foreach (var kv in _symbolRadio)
            {
                if (kv.Value == kind)
                    kv.Key.Checked = true;
            }
        }

        /// <summary>
        /// Locked System rows keep their Insert state. Turning this off also turns off chkAllVis,
        /// whose handler then clears Visible on every row.
        /// </summary>
        private void chkAllInsert_CheckedChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in gridAtt.Rows)
            {
                if (row.Cells[ClmInsert.Name].ReadOnly) continue;
                SetCell(row, ClmInsert.Name, chkAllInsert.Checked);
            }
            if (!chkAllInsert.Checked)
                chkAllVis.Checked = chkAllInsert.Checked;
        }

        /// <summary>
        /// Writes Visible to every row, including locked ones. Each write runs
        /// gridAtt_CellValueChanged, which sets Insert on rows made visible. Checking this also
        /// checks chkAllInsert.
        /// </summary>
        private void chkAllVis_CheckStateChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in gridAtt.Rows)
            {
                SetCell(row, ClmVisible.Name, chkAllVis.Checked);
            }
            if (chkAllVis.Checked)
                chkAllInsert.Checked = chkAllVis.Checked;
        }
    }
}
