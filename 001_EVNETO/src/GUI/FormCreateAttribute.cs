#pragma warning disable CA1416
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.Attribute;
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.GUI.Control;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI;

/// <summary>
/// A Windows Forms dialog whose controls are built in InitializeComponent and whose event handlers
/// hold all of the database work.
/// </summary>
public class FormCreateAttribute : FormBase
{
    /// <summary>
    /// Stays null when the parameterless constructor is used; the Load handler then lists nothing
    /// in usrCtrlBase.gridFrom.
    /// </summary>
    private readonly Dictionary<string, AttributeField> _existAttribute;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button btnEnd;
    private System.Windows.Forms.TabControl tabCtrl;
    private System.Windows.Forms.TabPage tabBase;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.Button btnDeleteBase;
    private System.Windows.Forms.Label label9;
    private System.Windows.Forms.TextBox txtBaseName;
    private System.Windows.Forms.Label label8;
    private System.Windows.Forms.ComboBox cmbBaseName;
    private System.Windows.Forms.Button btnRegistBase;
    public UserCtrlExchange usrCtrlBase;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.TabPage tabProject;
    private System.Windows.Forms.TextBox txtName;
    private System.Windows.Forms.Button btnAdd;
    private System.Windows.Forms.Label label11;
    private System.Windows.Forms.ComboBox cmbBaseNameP;
    private System.Windows.Forms.Label label7;
    private System.Windows.Forms.DataGridView gridProject;
    private System.Windows.Forms.Button btnDelete;
    private System.Windows.Forms.ComboBox cmbCategory;
    private System.Windows.Forms.Button btnRegist;

    /// <summary>
    /// Keys are the values written to the Category column and used as the prefix of checkbox column
    /// headers, for example "PAGE【A】". The Japanese values are what cmbCategory displays and what
    /// the delete confirmation shows.
    /// </summary>
    private readonly Dictionary<string, string> categoryMap = new Dictionary<string, string>
    {
        { "PROJECT", "プロジェクト設定" },
        { "PAGE", "ページ設定" }
    };

    public FormCreateAttribute()
    {
        InitializeComponent();
    }

    public FormCreateAttribute(Dictionary<string, AttributeField> existAttribute)
    {
        InitializeComponent();
        _existAttribute = existAttribute;
    }

    private void FormCreateAtt_Load(object sender, EventArgs e)
    {
        // Lists the supplied attributes in the source grid, skipping tags with the IJPROJ_ or
        // IJPAGE_ prefixes.
        if (_existAttribute != null)
            foreach (var attribute in _existAttribute.Values)
                if (!attribute.Tag.StartsWith("IJPROJ_") && !attribute.Tag.StartsWith("IJPAGE_"))
                    usrCtrlBase.gridFrom.Rows.Add(attribute.Tag, attribute.Prompt);
        using (var dbConnection =
               new DBConnection(SystemManager.Instance.MasterDBPath, true))
        {
            // A base set is identified by its Tag row, so each list entry shows that row's
            // InfoName and carries its InfoID as value. The designer sets DisplayMember and
            // ValueMember to match these columns.
            var dataTable = dbConnection.Execute("SELECT InfoName, InfoID FROM M_Attribute WHERE Category = 'Tag';");
            // Each combo box gets its own BindingSource over the shared table, so each keeps its
            // own current position and selecting on one tab does not move the other.
            cmbBaseName.DataSource = new BindingSource(dataTable, null);

            cmbBaseNameP.DataSource = new BindingSource(dataTable, null);
        }

        // A Dictionary bound through a BindingSource yields KeyValuePair items, so SelectedValue
        // becomes "PROJECT" or "PAGE" while the text is shown. This replaces the designer's Items
        // and its InfoID ValueMember.
        cmbCategory.ValueMember = "Key";
        cmbCategory.DisplayMember = "Value";
        cmbCategory.DataSource = new BindingSource(categoryMap, null);
    }

    private void cmbBaseName_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            DataTable dataTable = null;
            using (var dbConnection =
                   new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                // Filters on BaseID using the selected InfoID. This works because an inserted base
                // set gets the same number as both InfoID and BaseID.
                var strSql = "SELECT InfoID, InfoName, Category, " + SQLCreater.InfoFields(AppConstants.Attribute.FieldCount) +
                             " FROM M_Attribute WHERE BaseID = " +
                             cmbBaseName.SelectedValue;
                dataTable = dbConnection.Execute(strSql);
            }

            if (dataTable == null)
                return;

            DataRow tagRow = null;
            DataRow promptRow = null;
            // If several rows share a category, the last one wins. Rows of other categories, such
            // as PROJECT or PAGE, are ignored here.
            foreach (DataRow dr in dataTable.Rows)
                switch (dr["Category"].ToString())
                {
                    case "Tag":
                        tagRow = dr;
                        break;
                    case "Prompt":
                        promptRow = dr;
                        break;
                }

            // Clears the target grid first, so switching bases replaces the rows instead of
            // appending to them.
            usrCtrlBase.gridTo.Rows.Clear();
            // Pairs Info_n of the Tag and Prompt rows until the first empty tag. A database NULL
            // reads as DBNull, whose ToString is empty, so the IsNullOrEmpty test stops at unset
            // columns. For example, with Info_1..Info_3 filled and Info_4 empty, three rows are
            // added. If either row is missing, the grid stays empty.
            if (tagRow != null && promptRow != null)
                for (var i = 1; i <= 50; i++)
                {
                    if (tagRow["Info_" + i] == null || promptRow["Info_" + i] == null ||
                        string.IsNullOrEmpty(tagRow["Info_" + i].ToString())) break;
                    usrCtrlBase.gridTo.Rows.Add(tagRow["Info_" + i].ToString(),
                        promptRow["Info_" + i].ToString());
                }

            usrCtrlBase.ValidateDataGrid();
        }
        catch (Exception exception)
        {
            // Failures here are only written to the console and nothing is shown to the user.
            Console.WriteLine(exception);
        }
    }

    private void btnRegistBase_Click(object sender, EventArgs e)
    {
        try
        {
            //1.入力値チェック
            if (string.IsNullOrEmpty(txtBaseName.Text))
            {
                Message.Error("基本属性名称を入力してください。");
                return;
            }

            // The code treats the last grid row as the empty entry row. A single row with an empty
            // first cell therefore means nothing was entered.
            if (usrCtrlBase.gridTo.RowCount == 1 && usrCtrlBase.gridTo[0, 0].Value == null)
            {
                Message.Error("登録する属性を入力してください。");
                return;
            }

            // 51 rows means 50 entries plus the entry row; more than that is refused.
            if (usrCtrlBase.gridTo.RowCount > 51)
            {
                var errorMsg = string.Format("登録可能属性行数は50行です。\n入力行数={0}", usrCtrlBase.gridTo.RowCount - 1);
                Message.ErrorFormat(errorMsg);
                return;
            }

            // Stops before the entry row. Any earlier row with an empty tag or an empty name
            // aborts the whole registration before the database is touched.
            for (var i = 0; i < usrCtrlBase.gridTo.RowCount - 1; i++)
            {
                if (usrCtrlBase.gridTo[0, i].Value == null || string.IsNullOrEmpty(usrCtrlBase.gridTo[0, i].Value.ToString()))
                {
                    Message.Error("属性が空欄の行があります。\n行を削除するか、属性を入力してください。");
                    return;
                }

                if (usrCtrlBase.gridTo[1, i].Value == null || string.IsNullOrEmpty(usrCtrlBase.gridTo[1, i].Value.ToString()))
                {
                    Message.Error("属性名が空欄の行があります。\n行を削除するか、属性名を入力してください。");
                    return;
                }
            }

            if (usrCtrlBase.gridTo.RowCount > 51)
            {
                var errorMsg = string.Format("登録可能属性行数は50行です。\n入力行数={0}", usrCtrlBase.gridTo.RowCount - 1);
                Message.ErrorFormat(errorMsg);
                return;
            }


            using (var dbConnection =
                   new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                // An existing Tag row with the same name turns this into an overwrite; otherwise a
                // new base set is inserted.
                var dt = dbConnection.Execute("SELECT InfoName FROM M_Attribute WHERE InfoName = '" +
                                              StringUtils.EscapeSql(txtBaseName.Text) + "' AND Category = 'Tag';");

                // Exactly 50 slots are used, so every Info_1..Info_50 column gets a value. Slots
                // past the entered rows are set to empty text, which clears leftovers from a
                // longer earlier set. For example, 3 entries fill indexes 0–2 and blank 3–49.
                var tagArray = new string[50];
                var promptArray = new string[50];
                // Converts a null cell to empty text and escapes everything else before it is
                // placed between quotes.
                Func<object, string> e2s = obj => obj != null ? StringUtils.EscapeSql(obj.ToString()) : string.Empty;

                string insertTagSql;
                string insertPromptSql;

                // The overwrite path asks for confirmation and returns without any change if the
                // user does not answer Yes.
                if (dt.Rows.Count > 0)
                {
                    //UPDATE
                    if (MessageBox.Show("基本属性を上書きしてよろしいですか？", "確認", MessageBoxButtons.YesNo) !=
                        DialogResult.Yes) return;
                    for (var i = 0; i < usrCtrlBase.gridTo.RowCount - 1; i++)
                    {
                        tagArray[i] = "Info_" + (i + 1) + "='" + e2s(usrCtrlBase.gridTo.Rows[i].Cells[0].Value) + "'";
                        promptArray[i] = "Info_" + (i + 1) + "='" + e2s(usrCtrlBase.gridTo.Rows[i].Cells[1].Value) + "'";
                    }

                    for (var i = usrCtrlBase.gridTo.RowCount - 1; i < 50; i++)
                    {
                        tagArray[i] = "Info_" + (i + 1) + "=''";
                        promptArray[i] = "Info_" + (i + 1) + "=''";
                    }

                    // Both statements target the BaseID of the existing Tag row, so the Tag and
                    // Prompt rows of that set are overwritten together.
                    var dataTable = dbConnection.Execute("SELECT BaseID FROM M_Attribute WHERE InfoName = '" +
                                                         StringUtils.EscapeSql(txtBaseName.Text) + "' AND Category = 'Tag';");
                    var result = dataTable.Rows[0][0];

                    insertTagSql = string.Format(
"UPDATE M_Attribute SET {0} WHERE BaseID={1} AND Category='Tag';",
                        string.Join(",", tagArray), result);
                    insertPromptSql = string.Format(
"UPDATE M_Attribute SET {0} WHERE BaseID={1} AND Category='Prompt';",
                        string.Join(",", promptArray), result);
                }
                else
                {
                    for (var i = 0; i < usrCtrlBase.gridTo.RowCount - 1; i++)
                    {
                        tagArray[i] = "'" + e2s(usrCtrlBase.gridTo.Rows[i].Cells[0].Value) + "'";
                        promptArray[i] = "'" + e2s(usrCtrlBase.gridTo.Rows[i].Cells[1].Value) + "'";
                    }

                    for (var i = usrCtrlBase.gridTo.RowCount - 1; i < 50; i++)
                    {
                        tagArray[i] = "''";
                        promptArray[i] = "''";
                    }

                    // MAX on an empty table returns NULL, which cannot be cast to long, so the
                    // count is checked first and the id starts at 1.
                    var data = dbConnection.Execute("SELECT Count(*) as count FROM M_Attribute;");
                    var cntAttribute = (long)data.Rows[0][0];
                    long nextId = 1;
                    if (cntAttribute > 0)
                    {
                        var dataTable = dbConnection.Execute("SELECT MAX(InfoID) FROM M_Attribute;");
                        // For example, with a largest InfoID of 7, both new rows get 8 as InfoID
                        // and BaseID.
                        nextId = (long)dataTable.Rows[0][0] + 1;
                    }

                    // The column list comes from SQLCreater.InfoFields. For the INSERT to succeed,
                    // its column count must match the 50 values joined after it.
                    insertTagSql = string.Format(
                        "INSERT INTO M_Attribute (InfoID, BaseID, Category, InfoName, {0} ) VALUES ( {1}, {2}, 'Tag', '{3}', {4} );",
                        SQLCreater.InfoFields(AppConstants.Attribute.FieldCount),
                        nextId,
                        nextId,
                        StringUtils.EscapeSql(txtBaseName.Text), string.Join(",", tagArray));
                    insertPromptSql = string.Format(
                        "INSERT INTO M_Attribute (InfoID, BaseID, Category, InfoName, {0} ) VALUES ( {1}, {2}, 'Prompt', '{3}', {4} );",
                        SQLCreater.InfoFields(AppConstants.Attribute.FieldCount), nextId, nextId,
                        StringUtils.EscapeSql(txtBaseName.Text), string.Join(",", promptArray));
                }

                //2.登録処理
                SystemManager.Instance.LOGGER.Info(insertTagSql);
                // Both statements are logged before they run. The Tag statement runs first; if the
                // Prompt statement then fails, the catch reports it but the Tag change stays.
                SystemManager.Instance.LOGGER.Info(insertPromptSql);
                dbConnection.Execute(insertTagSql);
                dbConnection.Execute(insertPromptSql);
                // Rebinds both combo boxes so a new or renamed base appears on both tabs.
                var dataTable2 = dbConnection.Execute("SELECT InfoName, InfoID FROM M_Attribute WHERE Category = 'Tag';");
                cmbBaseName.DataSource = new BindingSource(dataTable2, null);
                cmbBaseNameP.DataSource = new BindingSource(dataTable2, null);
                // On a drop-down-list combo box, setting Text selects the entry with that display
                // text, which brings the saved set back into view.
                cmbBaseName.Text = txtBaseName.Text;
            }
        }
        catch (Exception exception)
        {
            Message.ErrorFormat("登録に失敗しました。\n{0}", exception.Message);
        }
    }

    private void btnDeleteBase_Click(object sender, EventArgs e)
    {
        if (cmbBaseName.SelectedValue == null) return;
        try
        {
            var strSql = "";
            var confirmMessage = string.Format("{0}から生成されたプロジェクト設定/ページ設定がある場合、削除されます。\nよろしいですか？",cmbBaseName.Text);
            if (MessageBox.Show(this, confirmMessage, "確認", MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;
            using (var dbConnection = new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                // Removes every row with this BaseID. That includes the Tag and Prompt rows and
                // also any PROJECT or PAGE rows registered under the base on the second tab.
                strSql = "DELETE FROM M_Attribute WHERE BaseID = " + cmbBaseName.SelectedValue;
                dbConnection.Execute(strSql);
                var dataTable = dbConnection.Execute("SELECT InfoName, InfoID FROM M_Attribute WHERE Category = 'Tag';");
                cmbBaseName.DataSource = new BindingSource(dataTable, null);
                cmbBaseNameP.DataSource = new BindingSource(dataTable, null);
            }
        }
        catch (Exception exception)
        {
            Message.ErrorFormat("削除に失敗しました。\n{0}", exception.Message);
        }
    }

    private void btnNew_Click(object sender, EventArgs e)
    {
        try
        {
            using (var dbConnection = new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                // Refuses a name already stored for the same base and category. Registration later
                // uses the same three-part key.
                var strSql = "SELECT InfoName FROM M_Attribute WHERE InfoName = '" + StringUtils.EscapeSql(txtName.Text) + "'" +
                             " AND BaseID = " + cmbBaseNameP.SelectedValue + " AND Category = '" + cmbCategory.SelectedValue + "';";
                var dt = dbConnection.Execute(strSql);
                if (dt.Rows.Count > 0)
                {
                    var message = string.Format("{0}-{1}は既に登録されています。", cmbCategory.Text, txtName.Text);
                    MessageBox.Show(message, "Information", MessageBoxButtons.OK);
                    return;
                }
            }

            // Only a grid column is added here; nothing is written until the register button runs.
            // The "CATEGORY【name】" header is parsed back by the delete and register handlers.
            var headerText = $"{cmbCategory.SelectedValue}【{txtName.Text}】";

            var newColumn = new DataGridViewCheckBoxColumnWithCheckBoxHeaderCell
            {
                SortMode = DataGridViewColumnSortMode.NotSortable,
                HeaderText = headerText,
                Name = "Clm" + gridProject.Columns.Count
            };
            gridProject.Columns.Add(newColumn);
        }
        catch (Exception ex)
        {
            Message.Error(ex);
        }
    }

    private void btnDelete_Click(object sender, EventArgs e)
    {
        try
        {
            // The column of the first selected cell is the target. With no selection, the index
            // throws and the catch shows the error.
            var clmIdx = gridProject.SelectedCells[0].ColumnIndex;
            var headerText = gridProject.Columns[clmIdx].HeaderText;
            // "基本属性" is the header ReloadProject gives to the label column; that column is never
            // deleted.
            if (headerText == "基本属性")
            {
                MessageBox.Show("削除したい設定を選択後、削除をクリックしてください。\n", "Information", MessageBoxButtons.OK);
                return;
            }
            // For "PAGE【A】", IndexOf("【") is 4, giving the category "PAGE"; the rest is "A】",
            // which becomes "A" once the bracket is removed.
            var category = headerText.Substring( 0, headerText.IndexOf("【"));
            var name = headerText.Substring(headerText.IndexOf("【")+1);
            name = name.Replace("】", "");
            // A header prefix that is not a categoryMap key throws here, and the catch reports it.
            var confirmMessage = string.Format("{0}-{1}を削除します。\nよろしいですか？", categoryMap[category], name);

            if (MessageBox.Show(confirmMessage, "確認", MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;
            
            using (var dbConnection = new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                // A column that was added but never registered matches no row. Its delete changes
                // nothing, and the column is still removed.
                var sql = "DELETE FROM M_Attribute WHERE BaseID = " + $"{cmbBaseNameP.SelectedValue} AND Category = '{category}' AND InfoName = '{StringUtils.EscapeSql(name)}';";
                dbConnection.Execute(sql);
            }
            gridProject.Columns.RemoveAt(clmIdx);
        }
        catch (Exception ex)
        {
            Message.Error(ex);
        }
    }

    private void btnRegist_Click(object sender, EventArgs e)
    {
        try
        {
            // A column count of 1 means only the label column exists, so there is nothing to
            // register.
            if (gridProject.ColumnCount == 1)
            {
                Message.Error("登録する属性を入力してください。");
                return;
            }
            using (var dbConnection = new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                foreach (DataGridViewColumn column in gridProject.Columns)
                {
                    // The header must parse as "CATEGORY【name】"; the label column is skipped by
                    // its literal header.
                    if (column.HeaderText.Equals("基本属性")) continue;
                    var category = column.HeaderText.Substring(0, column.HeaderText.IndexOf("【"));
                    var name = column.HeaderText.Substring(column.HeaderText.IndexOf("【") + 1);
                    name = name.Replace("】", "");
                    var sql = "";
                    var strSql = "SELECT InfoName FROM M_Attribute WHERE InfoName = '" + StringUtils.EscapeSql(name) + "'" +
                                 " AND BaseID = " + cmbBaseNameP.SelectedValue + " AND Category = '" + category + "';";
                    var dt = dbConnection.Execute(strSql);
                    // Chooses between UPDATE and INSERT with the same key used by the add check:
                    // name, base and category.
                    if (dt.Rows.Count > 0)
                    {
                        // Each grid row maps to Info_(row+1). A checked box stores the row's label
                        // text from column 0, and an unchecked box stores empty text. For example,
                        // with 3 rows and only row 2 checked, the result is Info_1='',
                        // Info_2='label', Info_3=''.
                        var dataArray = new string[gridProject.RowCount];
                        for (var i = 0; i < gridProject.RowCount; i++)
                        {
                            if (IsCheckOn(gridProject.Rows[i], column.Index))
                                dataArray[i] = "Info_" + (i + 1) + "='" + StringUtils.EscapeSql(GetCell(gridProject.Rows[i], 0)) + "'";
                            else
                                dataArray[i] = "Info_" + (i + 1) + "=''";
                        }

                        // Only Info_1..Info_RowCount are set; Info columns beyond the grid's row
                        // count keep their stored values.
                        sql = string.Format(
    "UPDATE M_Attribute SET {0} WHERE BaseID = {1} AND Category = '{2}' AND InfoName = '{3}';",
                            string.Join(",",dataArray), cmbBaseNameP.SelectedValue, category, StringUtils.EscapeSql(name));
                    }
                    else
                    {
                        // No empty-table guard is used here. The id is read again for each new
                        // column, so several new columns get consecutive ids.
                        var dataTable = dbConnection.Execute("SELECT MAX(InfoID) FROM M_Attribute;");
                        var nextId = (long)dataTable.Rows[0][0] + 1;
                        var dataArray = new string[gridProject.RowCount];
                        for (var i = 0; i < gridProject.RowCount; i++)
                        {
                            if (IsCheckOn(gridProject.Rows[i], column.Index))
                                dataArray[i] = "'" + StringUtils.EscapeSql(GetCell(gridProject.Rows[i], 0)) + "'";
                            else
                                dataArray[i] = "''";
                        }

                        // The new row's BaseID is the selected base's InfoID. This is what ties it
                        // to the base for ReloadProject and for deleting the base.
                        sql = string.Format(
                            "INSERT INTO M_Attribute (InfoID, BaseID, Category, InfoName, {0} ) VALUES ( {1}, {2}, '{3}', '{4}', {5} );",
                            SQLCreater.InfoFields(gridProject.RowCount), nextId, cmbBaseNameP.SelectedValue, category, StringUtils.EscapeSql(name), string.Join(",", dataArray));
                        
                    }

                    dbConnection.Execute(sql);
                }
                
            }
            // Rebuilds the grid from the table, so the columns and checks show what was stored.
            ReloadProject();
        }
        catch (Exception exception)
        {
            Message.Error(exception);
        }
    }

    private void cmbBaseNameP_SelectedIndexChanged(object sender, EventArgs e)
    {
        ReloadProject();
    }

    private void ReloadProject()
    {
        // Without a selected base there is nothing to load, and the grid is left as it is.
        if (cmbBaseNameP.SelectedValue == null) return;
        try
        {
            // Clears the name box, rows and columns, so unregistered columns added with the add
            // button are discarded.
            txtName.Text = "";
            gridProject.Rows.Clear();
            gridProject.Columns.Clear();


            using (var dbConnection =
                                   new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                
                var strSql = "SELECT InfoID, InfoName, Category, " + SQLCreater.InfoFields(AppConstants.Attribute.FieldCount) +
                             " FROM M_Attribute WHERE BaseID = " +
                             cmbBaseNameP.SelectedValue;
                var dataTable = dbConnection.Execute(strSql);

                DataRow tagRow = null;
                var dynamicFields = new List<DataRow>();
                // Tag rows are skipped. The Prompt row supplies the labels, and every row of
                // another category becomes a checkbox column, in the order the query returns them.
                foreach (DataRow dr in dataTable.Rows)
                {
                    switch (dr["Category"].ToString())
                    {
                        case "Tag":
                            break;
                        case "Prompt":
                            tagRow = dr;
                            break;
                        default:
                            dynamicFields.Add(dr);
                            break;
                    }
                }

                // The readOnly flag only paints the column gray, with black text when selected.
                // Its header is the literal that the delete and register handlers compare against.
                gridProject.Columns.Add(NotSortColumn("基本属性", "ClmBase", true));

                for (var i = 0; i < dynamicFields.Count; i++)
                {
                    var fieldName = $"{dynamicFields[i]["Category"]}【{dynamicFields[i]["InfoName"]}】";
                    DataGridViewColumn nameColumn = new DataGridViewCheckBoxColumnWithCheckBoxHeaderCell();
                    nameColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                    nameColumn.HeaderText = fieldName;
                    nameColumn.Name = "Clm" + i;
                    gridProject.Columns.Add(nameColumn);
                }

                // Rows stop at the first empty Prompt value. A cell is checked where that column's
                // Info_i is non-empty, so the label text stored by registration reads back as
                // checked. For example, if a PROJECT row has Info_1='x' and Info_2='', row 1 is
                // checked and row 2 is not.
                for (var i = 1; i <= 50; i++)
                {
                    var tagArray = new List<object>();
                    var fieldName = "Info_" + i;
                    if (tagRow[fieldName] == null || string.IsNullOrEmpty(tagRow[fieldName].ToString())) break;
                    tagArray.Add(tagRow[fieldName]);
                    tagArray.AddRange(dynamicFields.Select(t => t[fieldName]).Select(o =>
                    {
                        if (o == null) return (object)false;
                        return string.IsNullOrEmpty(o.ToString()) ? (object)false : true;
                    }));
                    gridProject.Rows.Add(tagArray.ToArray());
                }
            }
        }
        catch (Exception exception)
        {
            Message.Error(exception);
        }
    }

    /// <summary>
    /// Builds a text column that cannot be sorted, so clicking its header cannot reorder rows away
    /// from their Info_n positions.
    /// </summary>
    private DataGridViewColumn NotSortColumn(string headerText, string clmName, bool readOnly = false)
    {
        DataGridViewColumn column = new DataGridViewTextBoxColumn
        {
            SortMode = DataGridViewColumnSortMode.NotSortable,
            HeaderText = headerText,
            Name = clmName,
        };
        if (readOnly)
        {
            column.DefaultCellStyle.BackColor = System.Drawing.Color.Gray;
            column.DefaultCellStyle.SelectionBackColor = System.Drawing.Color.Gray;
            column.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
        }

        return column;
    }

    /// <summary>
    /// Disposes the designer container when present, then lets the base form release the controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and lays out the controls and wires the Load handler, the two combo boxes'
    /// SelectedIndexChanged handlers and the four action buttons. The add button is wired to
    /// btnNew_Click. The end button is the form's CancelButton and returns DialogResult.Cancel.
    /// </summary>
    private void InitializeComponent()
    {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.btnEnd = new System.Windows.Forms.Button();
            this.tabCtrl = new System.Windows.Forms.TabControl();
            this.tabBase = new System.Windows.Forms.TabPage();
            this.label6 = new System.Windows.Forms.Label();
            this.btnDeleteBase = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.txtBaseName = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cmbBaseName = new System.Windows.Forms.ComboBox();
            this.btnRegistBase = new System.Windows.Forms.Button();
            this.usrCtrlBase = new UserCtrlExchange();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tabProject = new System.Windows.Forms.TabPage();
            this.btnRegist = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.txtName = new System.Windows.Forms.TextBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.cmbBaseNameP = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.gridProject = new System.Windows.Forms.DataGridView();
            this.cmbCategory = new System.Windows.Forms.ComboBox();
            this.tabCtrl.SuspendLayout();
            this.tabBase.SuspendLayout();
            this.tabProject.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridProject)).BeginInit();
            this.SuspendLayout();
            // 
            // btnEnd
            // 
            this.btnEnd.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnEnd.Location = new System.Drawing.Point(350, 552);
            this.btnEnd.Name = "btnEnd";
            this.btnEnd.Size = new System.Drawing.Size(80, 30);
            this.btnEnd.TabIndex = 2;
            this.btnEnd.Text = "終了";
            this.btnEnd.UseVisualStyleBackColor = true;
            // 
            // tabCtrl
            // 
            this.tabCtrl.Controls.Add(this.tabBase);
            this.tabCtrl.Controls.Add(this.tabProject);
            this.tabCtrl.Location = new System.Drawing.Point(12, 12);
            this.tabCtrl.Name = "tabCtrl";
            this.tabCtrl.SelectedIndex = 0;
            this.tabCtrl.Size = new System.Drawing.Size(756, 534);
            this.tabCtrl.TabIndex = 0;
            // 
            // tabBase
            // 
            this.tabBase.Controls.Add(this.label6);
            this.tabBase.Controls.Add(this.btnDeleteBase);
            this.tabBase.Controls.Add(this.label9);
            this.tabBase.Controls.Add(this.txtBaseName);
            this.tabBase.Controls.Add(this.label8);
            this.tabBase.Controls.Add(this.cmbBaseName);
            this.tabBase.Controls.Add(this.btnRegistBase);
            this.tabBase.Controls.Add(this.usrCtrlBase);
            this.tabBase.Controls.Add(this.label5);
            this.tabBase.Controls.Add(this.label4);
            this.tabBase.Location = new System.Drawing.Point(4, 22);
            this.tabBase.Name = "tabBase";
            this.tabBase.Padding = new System.Windows.Forms.Padding(3);
            this.tabBase.Size = new System.Drawing.Size(748, 508);
            this.tabBase.TabIndex = 0;
            this.tabBase.Text = "基本属性";
            this.tabBase.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.ForeColor = System.Drawing.Color.Red;
            this.label6.Location = new System.Drawing.Point(6, 27);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(178, 12);
            this.label6.TabIndex = 2;
            this.label6.Text = "※属性は、50行まで登録可能です。";
            // 
            // btnDeleteBase
            // 
            this.btnDeleteBase.Location = new System.Drawing.Point(682, 426);
            this.btnDeleteBase.Name = "btnDeleteBase";
            this.btnDeleteBase.Size = new System.Drawing.Size(60, 32);
            this.btnDeleteBase.TabIndex = 8;
            this.btnDeleteBase.Text = "削除";
            this.btnDeleteBase.UseVisualStyleBackColor = true;
            this.btnDeleteBase.Click += new System.EventHandler(this.btnDeleteBase_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(390, 480);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(77, 12);
            this.label9.TabIndex = 58;
            this.label9.Text = "基本属性名称";
            // 
            // txtBaseName
            // 
            this.txtBaseName.Location = new System.Drawing.Point(473, 477);
            this.txtBaseName.Name = "txtBaseName";
            this.txtBaseName.Size = new System.Drawing.Size(203, 19);
            this.txtBaseName.TabIndex = 7;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(390, 45);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(77, 12);
            this.label8.TabIndex = 5;
            this.label8.Text = "基本属性名称";
            // 
            // cmbBaseName
            // 
            this.cmbBaseName.DisplayMember = "InfoName";
            this.cmbBaseName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBaseName.FormattingEnabled = true;
            this.cmbBaseName.Location = new System.Drawing.Point(473, 42);
            this.cmbBaseName.Name = "cmbBaseName";
            this.cmbBaseName.Size = new System.Drawing.Size(203, 20);
            this.cmbBaseName.TabIndex = 6;
            this.cmbBaseName.ValueMember = "InfoID";
            this.cmbBaseName.SelectedIndexChanged += new System.EventHandler(this.cmbBaseName_SelectedIndexChanged);
            // 
            // btnRegistBase
            // 
            this.btnRegistBase.Location = new System.Drawing.Point(682, 464);
            this.btnRegistBase.Name = "btnRegistBase";
            this.btnRegistBase.Size = new System.Drawing.Size(60, 32);
            this.btnRegistBase.TabIndex = 9;
            this.btnRegistBase.Text = "登録";
            this.btnRegistBase.UseVisualStyleBackColor = true;
            this.btnRegistBase.Click += new System.EventHandler(this.btnRegistBase_Click);
            // 
            // usrCtrlBase
            // 
            this.usrCtrlBase.Location = new System.Drawing.Point(8, 68);
            this.usrCtrlBase.Name = "usrCtrlBase";
            this.usrCtrlBase.Size = new System.Drawing.Size(737, 412);
            this.usrCtrlBase.TabIndex = 4;
            this.usrCtrlBase.Tag = "PROJECT";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.ForeColor = System.Drawing.Color.Red;
            this.label5.Location = new System.Drawing.Point(6, 9);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(425, 12);
            this.label5.TabIndex = 1;
            this.label5.Text = "※基本設定を変更すると既存のプロジェクト属性と整合性が取れなくなる場合があります。";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 53);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(122, 12);
            this.label4.TabIndex = 3;
            this.label4.Text = "カレント図面の属性情報";
            // 
            // tabProject
            // 
            this.tabProject.Controls.Add(this.btnRegist);
            this.tabProject.Controls.Add(this.btnDelete);
            this.tabProject.Controls.Add(this.txtName);
            this.tabProject.Controls.Add(this.btnAdd);
            this.tabProject.Controls.Add(this.label11);
            this.tabProject.Controls.Add(this.cmbBaseNameP);
            this.tabProject.Controls.Add(this.label7);
            this.tabProject.Controls.Add(this.gridProject);
            this.tabProject.Controls.Add(this.cmbCategory);
            this.tabProject.Location = new System.Drawing.Point(4, 22);
            this.tabProject.Name = "tabProject";
            this.tabProject.Padding = new System.Windows.Forms.Padding(3);
            this.tabProject.Size = new System.Drawing.Size(748, 508);
            this.tabProject.TabIndex = 2;
            this.tabProject.Text = "プロジェクト設定";
            this.tabProject.UseVisualStyleBackColor = true;
            // 
            // btnRegist
            // 
            this.btnRegist.Location = new System.Drawing.Point(687, 18);
            this.btnRegist.Name = "btnRegist";
            this.btnRegist.Size = new System.Drawing.Size(54, 30);
            this.btnRegist.TabIndex = 28;
            this.btnRegist.Text = "登録";
            this.btnRegist.UseVisualStyleBackColor = true;
            this.btnRegist.Click += new System.EventHandler(this.btnRegist_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(629, 18);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(54, 30);
            this.btnDelete.TabIndex = 27;
            this.btnDelete.Text = "削除";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(421, 24);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(142, 19);
            this.txtName.TabIndex = 23;
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(569, 18);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(54, 30);
            this.btnAdd.TabIndex = 24;
            this.btnAdd.Text = "追加";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(425, 5);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(53, 12);
            this.label11.TabIndex = 25;
            this.label11.Text = "属性名称";
            // 
            // cmbBaseNameP
            // 
            this.cmbBaseNameP.DisplayMember = "InfoName";
            this.cmbBaseNameP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBaseNameP.FormattingEnabled = true;
            this.cmbBaseNameP.Location = new System.Drawing.Point(69, 23);
            this.cmbBaseNameP.Name = "cmbBaseNameP";
            this.cmbBaseNameP.Size = new System.Drawing.Size(156, 20);
            this.cmbBaseNameP.TabIndex = 20;
            this.cmbBaseNameP.ValueMember = "InfoID";
            this.cmbBaseNameP.SelectedIndexChanged += new System.EventHandler(this.cmbBaseNameP_SelectedIndexChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(7, 27);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(53, 12);
            this.label7.TabIndex = 21;
            this.label7.Text = "基本属性";
            // 
            // gridProject
            // 
            this.gridProject.AllowUserToAddRows = false;
            this.gridProject.AllowUserToDeleteRows = false;
            this.gridProject.AllowUserToOrderColumns = true;
            this.gridProject.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.gridProject.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.gridProject.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridProject.Location = new System.Drawing.Point(3, 53);
            this.gridProject.Name = "gridProject";
            this.gridProject.RowHeadersVisible = false;
            this.gridProject.RowTemplate.Height = 21;
            this.gridProject.Size = new System.Drawing.Size(738, 449);
            this.gridProject.TabIndex = 19;
            // 
            // cmbCategory
            // 
            this.cmbCategory.DisplayMember = "InfoName";
            this.cmbCategory.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCategory.FormattingEnabled = true;
            this.cmbCategory.Items.AddRange(new object[] {
            "プロジェクト設定",
            "ページ設定"});
            this.cmbCategory.Location = new System.Drawing.Point(302, 23);
            this.cmbCategory.Name = "cmbCategory";
            this.cmbCategory.Size = new System.Drawing.Size(111, 20);
            this.cmbCategory.TabIndex = 22;
            this.cmbCategory.ValueMember = "InfoID";
            // 
            // FormCreateAttribute
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CancelButton = this.btnEnd;
            this.ClientSize = new System.Drawing.Size(781, 586);
            this.Controls.Add(this.tabCtrl);
            this.Controls.Add(this.btnEnd);
            this.Name = "FormCreateAttribute";
            this.Text = "属性";
            this.Load += new System.EventHandler(this.FormCreateAtt_Load);
            this.tabCtrl.ResumeLayout(false);
            this.tabBase.ResumeLayout(false);
            this.tabBase.PerformLayout();
            this.tabProject.ResumeLayout(false);
            this.tabProject.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridProject)).EndInit();
            this.ResumeLayout(false);

    }
}
