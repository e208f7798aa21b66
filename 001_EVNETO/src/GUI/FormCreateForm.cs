/*
 * Lets the user build a report's column list: gridBefore is filled from
 * SheetAttribute.SetAttributes for the chosen output category and base name, and chosen rows are
 * copied into gridAfter, where they can be reordered, renamed and given widths. Every change to
 * gridAfter rebuilds gridOutputImage, a preview whose columns are later turned into
 * ReportAttribute entries on ReportInfo. gridAfter's rows are stored per category in an XML file
 * under the app data folder. Insert writes that file and Load reads it back through the shared,
 * lazily loaded ColumnDefinitions DataSet. btnSingle instead writes the selected gridBefore rows
 * straight into ReportInfo.AttInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using EVNETO.Common;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.PageObject;
using EVNETO.ProjectObject;

using System.Drawing;
using Message = EVNETO.Common.Interaction.Message;


namespace EVNETO.GUI
{
    public partial class FormCreateForm : FormBase
    {
        /// <summary>
        /// Builds the table shown in gridBefore each time the output category or base name changes.
        /// </summary>
        private SheetAttribute _sheetAtt = new SheetAttribute();
        /// <summary>
        /// Cache behind ColumnDefinitions; null until the first access.
        /// </summary>
        private DataSet _colDefinitions;
        private string ColumnDefFilePath { get => Path.Combine(EVNETO.Common.IJEApp.AppConstants.Paths.AppData, "ReportColumnSettings.xml");  }

        /// <summary>
        /// The first access creates an empty DataSet named "ReportColumns" and fills it from the
        /// XML file only if the file exists. The result is cached for the life of the form, so a
        /// file created later is not read again.
        /// </summary>
        private DataSet ColumnDefinitions
        {
            get
            {
                if (_colDefinitions == null)
                {
                    _colDefinitions = new DataSet("ReportColumns");
                    if (File.Exists(ColumnDefFilePath))
                    {
                        _colDefinitions.ReadXml(ColumnDefFilePath);
                    }
                }

                return _colDefinitions;
            }
        }

        /// <summary>
        /// Replaces the category's stored rows with gridAfter's current rows, copying each cell by
        /// column name, then writes the whole DataSet. Other categories' tables are written back
        /// unchanged. Any write failure is only logged as a warning, so the dialog still closes
        /// normally.
        /// </summary>
        private void SaveColumnDefinitions(SheetAttribute.Category type)
        {
            var dt = GetColumnDefinition(type);
            dt.Rows.Clear();
            foreach (DataGridViewRow row in gridAfter.Rows)
            {
                List<object> rowData = new List<object>();
                foreach (DataColumn column in dt.Columns)
                {
                    // Looks cells up by the DataTable's column names, so every stored column must
                    // exist in gridAfter under the same name.
                    rowData.Add(row.Cells[column.ColumnName].Value);
                }

                dt.Rows.Add(rowData.ToArray());
            }

            try
            {
                var filepath = ColumnDefFilePath;
                if (File.Exists(filepath))
                {
                    var attributes = File.GetAttributes(filepath);

                    if (attributes.HasFlag(FileAttributes.ReadOnly))
                    {
                        // Clears only the read-only bit and keeps the file's other attributes, so
                        // WriteXml can overwrite the file.
                        attributes &= ~FileAttributes.ReadOnly;
                        File.SetAttributes(filepath, attributes);
                    }
                }

                // Writes the schema with the data so typed columns come back with their types when
                // ReadXml loads the file.
                ColumnDefinitions.WriteXml(filepath, XmlWriteMode.WriteSchema);
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Warn(e.ToString());
            }
        }

        /// <summary>
        /// Passes false so that a category never saved leaves gridAfter as it is. ItemArray order
        /// matches gridAfter's column order because the table was built from those columns.
        /// </summary>
        private void LoadColumnDefinitions(SheetAttribute.Category type)
        {
            var dt = GetColumnDefinition(type, false);
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    gridAfter.Rows.Add(row.ItemArray);
                }

                ResetGridOutputImage();
                ValidateDataGrid();
            }
        }

        /// <summary>
        /// The table name is the enum member's name. A missing table is created with one column per
        /// gridAfter column only when createIfNotExist is true. Otherwise the name indexer of
        /// DataTableCollection returns null, which callers must check.
        /// </summary>
        private DataTable GetColumnDefinition(SheetAttribute.Category type, bool createIfNotExist = true)
        {
            string tableName = type.ToString();
            DataTable tbl = null;
            if (!ColumnDefinitions.Tables.Contains(tableName) & createIfNotExist)
            {
                tbl = new DataTable(tableName);

                foreach (DataGridViewColumn column in gridAfter.Columns)
                {
                    // A column without a ValueType is stored as string.
                    Type colType = column.ValueType;
                    if (colType == null)
                    {
                        colType = typeof(string);
                    }

                    tbl.Columns.Add(column.Name, colType);
                }

                ColumnDefinitions.Tables.Add(tbl);
            }
            else
            {
                tbl = ColumnDefinitions.Tables[tableName];
            }

            return tbl;
        }
        /// <summary>
        /// Result of the dialog: btnInsert_Click fills the attribute list, direction and category,
        /// and btnSingle_Click fills AttInfo.
        /// </summary>
        public ReportFormInfo ReportInfo = new ReportFormInfo();
        /// <summary>
        /// Colour restored on gridAfter rows whose values are valid. Only the parameterless
        /// constructor reads it from the grid; the other constructor keeps White.
        /// </summary>
        private Color _defaultCellBackColor = Color.White;
        /// <summary>
        /// IsCreate only decides whether btnSingle is shown.
        /// </summary>
        public FormCreateForm(bool IsCreate = true)
        {
            InitializeComponent();
            if (IsCreate)
            {
                this.btnSingle.Show();
            }
            else
            {
                this.btnSingle.Hide();
            }
            _defaultCellBackColor = gridAfter.DefaultCellStyle.BackColor;
        }

        /// <summary>
        /// Presets the category, which Load selects in cmbOutput. When IsCreate is false, cmbOutput
        /// is also disabled, so the category cannot change.
        /// </summary>
        public FormCreateForm(SheetAttribute.Category type, bool IsCreate = true)
        {
            this.InitializeComponent();
            this.ReportInfo.CategoryType = type;
            if (IsCreate)
            {
                this.btnSingle.Show();
            }
            else
            {
                this.btnSingle.Hide();
                this.cmbOutput.Enabled = false;
            }
        }

        private void FormCreateForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Binding Key and Value means SelectedValue is the Category value that later code
                // casts to SheetAttribute.Category.
                this.cmbOutput.DisplayMember = "Key";
                this.cmbOutput.ValueMember = "Value";
                this.cmbOutput.DataSource = new BindingSource(SheetAttribute.OutputLists, null);

                using (var db = new Common.SQLite.DBConnection(SystemManager.Instance.MasterDBPath, true))
                {
                    // The binding replaces the designer's fixed items. DisplayMember InfoName and
                    // ValueMember BaseID, set in the designer, match the selected columns.
                    DataTable dtBaseAtt = db.Execute("SELECT InfoName, BaseID FROM M_Attribute WHERE Category = 'Tag';");
                    this.cmbBaseName.DataSource = new BindingSource(dtBaseAtt, null);
                }

                // Selecting the category runs cmbOutput_SelectedValueChanged, which clears
                // gridAfter, so the saved columns must be loaded after this line.
                cmbOutput.SelectedValue = ReportInfo.CategoryType;
                LoadColumnDefinitions(ReportInfo.CategoryType);
            }
            catch (Exception ex)
            {
                Message.Error("画面の初期値取得に失敗しました。", ex);
            }
        }

        /// <summary>
        /// The designer gives btnInsert DialogResult OK. Setting None on a validation failure keeps
        /// the dialog open.
        /// </summary>
        private void btnInsert_Click(object sender, EventArgs e)
        {
            if (!ValidateControl())
            {
                this.DialogResult = DialogResult.None;
                return;
            }

            // Reads the preview columns rather than gridAfter, so blanks are already "***" and bad
            // widths are already 10. FillWeight holds the unscaled width.
            foreach (DataGridViewColumn column in gridOutputImage.Columns)
            {
                //列名が空白ならタグ名を利用する
                if (column.HeaderText.Equals(string.Empty))
                {
                    // The column name is the tag, so an empty header falls back to it.
                    column.HeaderText = column.Name;
                }
                SystemManager.Instance.LOGGER.DebugFormat("{0}:{1}", column.Name, column.HeaderText);
                ReportAttribute att = new ReportAttribute
                {
                    IsDisplay = true,
                    IsInsert = true,
                    Tag = column.Name,
                    TextString = column.HeaderText,
                    ColumnWidth = column.FillWeight,
                };
                ReportInfo.AryAttr.Add(att);
            }

            // The designer gives rdbDown the Tag "1" and rdbUp the Tag "0".
            ReportInfo.Direction = (SheetAttribute.Direction)GetCheck(gboxTitleDirection);

            this.ReportInfo.CategoryType = (SheetAttribute.Category)this.cmbOutput.SelectedValue;

            // Runs after ReportInfo is filled, and only for the category that was actually
            // selected.
            SaveColumnDefinitions(ReportInfo.CategoryType);
        }

        /// <summary>
        /// The designer gives btnSingle DialogResult Yes, so the dialog closes with Yes after this
        /// runs. Cell 1 holds the tag and cell 2 the prompt. Rows without a tag are skipped, an
        /// empty prompt falls back to the tag, and a repeated tag overwrites the earlier entry in
        /// AttInfo.
        /// </summary>
        private void btnSingle_Click(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in this.gridBefore.SelectedRows)
            {
                //フィルターを使用しているため、非表示のものは選択されない
                object tag = row.Cells[1].Value;
                object prompt = row.Cells[2].Value;
                if (tag == null)
                {
                    continue;
                }

                if (prompt == null || string.IsNullOrEmpty(prompt.ToString()))
                {
                    prompt = tag;
                }
                AttributeField att = new AttributeField
                {
                    Tag = tag.ToString(),
                    Prompt = prompt.ToString(),
                    IsInsert = true,
                    IsDisplay = true,
                };

                this.ReportInfo.AttInfo[att.Tag] = att;
            }
        }

        /// <summary>
        /// The only rule checked is that gridAfter has at least one row.
        /// </summary>
        private bool ValidateControl()
        {
            if (this.gridAfter.Rows.Count == 0)
            {
                Message.Error("挿入する属性を追加して下さい。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Delete-all is enabled only while a gridAfter row is selected. Up and down also need at
        /// least two rows.
        /// </summary>
        private void ValidateDataGrid()
        {
            this.btnAdd.Enabled = this.gridBefore.SelectedRows.Count != 0;
            bool hasSelectedAfter = this.gridAfter.SelectedRows.Count != 0;
            this.btnDel.Enabled = hasSelectedAfter;
            this.btnDelALL.Enabled = hasSelectedAfter;
            bool hasElementAfter = this.gridAfter.Rows.Count > 1;
            this.btnUp.Enabled = hasSelectedAfter & hasElementAfter;
            this.btnDown.Enabled = hasSelectedAfter & hasElementAfter;
        }

        /// <summary>
        /// Walks the selected rows from last to first and skips any whose tag (cell 1) already
        /// appears in gridAfter. For example, adding tags A and B when B is present adds only A.
        /// New rows get the width "20".
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                for (int cnt = this.gridBefore.SelectedRows.Count - 1; cnt >= 0; --cnt)
                {
                    DataGridViewRow row = this.gridBefore.SelectedRows[cnt];

                    //重複のチェック
                    bool isNotOverwrap = true;
                    foreach (DataGridViewRow row2 in this.gridAfter.Rows)
                    {
                        if (row2.Cells[1].Value.ToString() == row.Cells[1].Value.ToString())
                        {
                            isNotOverwrap = false;
                            break;
                        }
                    }

                    if (isNotOverwrap)
                    {
                        this.gridAfter.Rows.Add(new object[] { 
                            row.Cells[0].Value.ToString(), 
                            row.Cells[1].Value.ToString(), 
                            row.Cells[2].Value.ToString(), 
                            "20"
                        });
                    }
                }

                ResetGridOutputImage();

                ValidateDataGrid();
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }


        private void btnDel_Click(object sender, EventArgs e)
        {
            try
            {
                for (int cnt = this.gridAfter.SelectedRows.Count - 1; cnt >= 0; --cnt)
                {
                    // Removes the preview column named after the row's tag before removing the
                    // row, because the tag cannot be read once the row is gone. Walking backwards
                    // keeps the remaining SelectedRows positions valid.
                    this.gridOutputImage.Columns.Remove(this.gridAfter.SelectedRows[cnt].Cells[ClmAftTag.Name].Value.ToString());
                    this.gridAfter.Rows.Remove(this.gridAfter.SelectedRows[cnt]);
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }

            ValidateDataGrid();
        }

        private void btnDelALL_Click(object sender, EventArgs e)
        {
            try
            {
                this.gridAfter.Rows.Clear();
                this.gridOutputImage.Columns.Clear();
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
            ValidateDataGrid();
        }

        /// <summary>
        /// Indexes come back ascending. If row 0 is selected, nothing moves. Moving rows in
        /// ascending order shifts a block up as a whole: with rows 2 and 3 selected, row 2 goes to
        /// 1, then row 3 goes to 2. The moved rows are then selected again at index minus one.
        /// </summary>
        private void btnUp_Click(object sender, EventArgs e)
        {
            try
            {
                ArrayList indexes = getSelectedRowIndex();
                if ((int)indexes[0] == 0)
                {
                    //一番上の行が選択されている
                    return;
                }

                int i;
                for (i = 0; i < indexes.Count; i++)
                {
                    int index = (int)indexes[i];
                    var row = this.gridAfter.Rows[index];
                    this.gridAfter.Rows.RemoveAt(index);
                    this.gridAfter.Rows.Insert(index - 1, row);
                }

                this.gridAfter.Rows[(int)indexes[0] - 1].Selected = true;

                this.gridAfter.ClearSelection();

                for (i = 0; i < indexes.Count; i++)
                {
                    int index = (int)indexes[i];
                    this.gridAfter.Rows[index - 1].Selected = true;
                }

                ResetGridOutputImage();
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }

        /// <summary>
        /// Mirrors btnUp_Click, but rows move in descending order so the lower row clears space
        /// first. With rows 2 and 3 of five selected, row 3 goes to 4, then row 2 goes to 3.
        /// </summary>
        private void btnDown_Click(object sender, EventArgs e)
        {
            try
            {
                ArrayList indexes = getSelectedRowIndex();
                if ((int)indexes[indexes.Count - 1] == this.gridAfter.RowCount - 1)
                {
                    //一番下の行が選択されている
                    return;
                }

                int i;
                for (i = indexes.Count - 1; i >= 0; i--)
                {
                    int index = (int)indexes[i];
                    var row = this.gridAfter.Rows[index];
                    this.gridAfter.Rows.RemoveAt(index);
                    this.gridAfter.Rows.Insert(index + 1, row);
                }

                this.gridAfter.Rows[(int)indexes[0] + 1].Selected = true;

                this.gridAfter.ClearSelection();

                for (i = 0; i < indexes.Count; i++)
                {
                    int index = (int)indexes[i];
                    this.gridAfter.Rows[index + 1].Selected = true;
                }

                ResetGridOutputImage();

            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
        }

        /// <summary>
        /// Collects the selected row indexes and sorts them ascending. After a swap, i-- followed
        /// by the loop's i++ re-checks the same position. For example, [3,1,2] becomes [1,3,2] and
        /// then [1,2,3].
        /// </summary>
        private ArrayList getSelectedRowIndex()
        {
            ArrayList indexes = new ArrayList();

            foreach (DataGridViewRow row in this.gridAfter.SelectedRows)
            {
                indexes.Add(row.Index);
            }

            for (int i = 0; i < indexes.Count - 1; i++)
            {
                for (int j = i + 1; j < indexes.Count; j++)
                {
                    int iVal = (int)indexes[i];
                    int jVal = (int)indexes[j];
                    if (iVal > jVal)
                    {
                        int hen = (int)indexes[i];
                        indexes[i] = indexes[j];
                        indexes[j] = hen;
                        i--;
                        break;
                    }
                }
            }

            return indexes;
        }

        /// <summary>
        /// A null value is skipped because the combo has no selection yet. Changing the category
        /// drops all chosen columns and the preview, and rebuilds gridBefore for the new category
        /// and current base name. Only the Mokuji category enables cmbBaseName.
        /// </summary>
        private void cmbOutput_SelectedValueChanged(object sender, EventArgs e)
        {
            if (cmbOutput.SelectedValue == null)
            {
                return;
            }

            this.gridAfter.Rows.Clear();
            this.gridOutputImage.Columns.Clear();
            var dt = this._sheetAtt.SetAttributes(cmbOutput.SelectedValue, cmbBaseName.SelectedValue);
            this.gridBefore.DataSource = new BindingSource(dt, string.Empty);

            FilterAppend(this.gridBefore);

            this.gridBefore.AutoResizeColumns();

            this.cmbBaseName.Enabled = ((SheetAttribute.Category)cmbOutput.SelectedValue) == SheetAttribute.Category.Mokuji;
        }
        /// <summary>
        /// Does the same rebuild as a category change but leaves cmbBaseName's enabled state alone.
        /// </summary>
        private void cmbBaseName_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.gridAfter.Rows.Clear();
            this.gridOutputImage.Columns.Clear();
            var dt = this._sheetAtt.SetAttributes(cmbOutput.SelectedValue, cmbBaseName.SelectedValue);
            this.gridBefore.DataSource = new BindingSource(dt, string.Empty);

            FilterAppend(this.gridBefore);

            this.gridBefore.AutoResizeColumns();
        }

        private void gridAfter_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            ResetGridOutputImage();
        }

        /// <summary>
        /// Rebuilds the preview with one column per gridAfter row, in the same order, so the column
        /// at index i matches row i. EditedFormattedValue includes text still being edited. A null
        /// width ends the loop, and later rows get no column. Blank tags or prompts show "***" and
        /// turn the row gray; each check sets the row colour, so the last one decides it.
        /// </summary>
        private void ResetGridOutputImage()
        {
            gridOutputImage.Columns.Clear();

            for (int i = 0; i < gridAfter.Rows.Count; ++i)
            {
                object objTag = gridAfter.Rows[i].Cells[this.ClmAftTag.Name].EditedFormattedValue;
                object objPrompt = gridAfter.Rows[i].Cells[this.ClmAftPrompt.Name].EditedFormattedValue;
                object objWidth = gridAfter.Rows[i].Cells[this.ClmAftWidth.Name].EditedFormattedValue;
                if (objWidth == null)
                {
                    break;
                }

                Func<object, object> defaultStr = obj =>
                {
                    if (obj == null || string.IsNullOrEmpty(obj.ToString()))
                    {
                        gridAfter.Rows[i].DefaultCellStyle.BackColor = Color.Gray;
                        return "***";
                    }
                    else
                    {
                        gridAfter.Rows[i].DefaultCellStyle.BackColor = _defaultCellBackColor;
                        return obj;
                    }
                };
                objTag = defaultStr(objTag);
                objPrompt = defaultStr(objPrompt);

                float width;
                // Text that does not parse and any width of zero or less both become 10 with a
                // gray row. A width of 20 gives a 40-pixel column; 12.5 rounds to 12 and gives 24
                // pixels.
                if (!float.TryParse(objWidth.ToString(), out width))
                {
                    width = 0;
                }
                if (width <= 0)
                {
                    gridAfter.Rows[i].DefaultCellStyle.BackColor = Color.Gray;
                    width = 10;
                }

                // Names the column with the tag and uses the prompt as its header; btnInsert_Click
                // reads both back as Tag and TextString.
                this.gridOutputImage.Columns.Add(objTag.ToString(), objPrompt.ToString());
                this.gridOutputImage.Columns[i].Width = Convert.ToInt32(width) * 2;
                // FillWeight keeps the unscaled width, which btnInsert_Click stores as
                // ColumnWidth.
                this.gridOutputImage.Columns[i].FillWeight = width;
            }
        }
    }
}
