/*
 * Lets the user choose which accessory options of a catalog item are needed, and writes the
 * choices back into the item's OptionItems. The constructor keeps the item only when it has a
 * group and items. OnLoad queries the option table for the item's sequence numbers, adds an IsNeed
 * boolean column filled from OptionItems, and binds it to the grid. The Load, painting and edit
 * handlers lock required options and show them gray. OK rebuilds OptionItems from the grid.
 */
using EVNETO.Common;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.GUI;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.Catalog
{
  public partial class FormOptionDataEdit : FormBase
  {
    /// <summary>オプションが必要か</summary>
    private const string COLUMN_ISNEED = "IsNeed";

    /// <summary>項目</summary>
    private CatalogItemAttribute _options;

    /// <summary>コンストラクタ</summary>
    /// <param name="opt">編集対象付属品情報</param>
    public FormOptionDataEdit(CatalogItemAttribute opt)
    {
      InitializeComponent();

      // When there is no group or no items, _options stays null, so OnLoad binds nothing and OK
      // closes the dialog with Cancel.
      if (opt == null || string.IsNullOrEmpty(opt.Group)
        || !opt.HasItem)
      {
        return;
      }

      _options = opt;
    }

    /// <summary>
    /// フォームロード時に付属品一覧を読み込む
    /// </summary>
    /// <param name="e"></param>
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      if (_options == null)
      {
        return;
      }

      SetDoubleBuffer(gridOption, true);

      // The OptionItems keys are the sequence numbers used in the IN list; for example, keys 3 and
      // 7 give "WHERE SEQNUMBER IN (3,7)".
      string sql = string.Join(",", _options.OptionItems.Keys);
      sql = "SELECT * FROM " + _options.OptionTableName + " WHERE SEQNUMBER IN (" + sql + ")";
      DataTable table = null;
      try
      {
        using (DBConnectionAdapter adapter = new DBConnectionAdapter(SystemManager.Instance.CatalogDBPath))
        {
          table = adapter.Execute(sql);
        }

        // IsNeed is added to the query result here and holds each option's selected flag for the
        // grid.
        DataColumn isNeed = new DataColumn(COLUMN_ISNEED, typeof(bool));
        table.Columns.Add(isNeed);

        EnumerableRowCollection<DataRow> rows = table.AsEnumerable();

        foreach (var item in _options.OptionItems)
        {
          // A key with no matching row is skipped, and a row with no matching key keeps IsNeed as
          // DBNull.
          DataRow row = rows.Where(r => r.Field<long>("SEQNUMBER") == item.Key).FirstOrDefault();
          if(row != null)
          {
            row[COLUMN_ISNEED] = item.Value;
          }
        }

        BindingSource source = new BindingSource
        {
          DataSource = table
        };

        gridOption.DataSource = source;

        // All columns except IsNeed are made read-only and get their display header from
        // CatalogManager.ToHeaderText.
        foreach (DataGridViewColumn column in gridOption.Columns)
        {
          if (column.Name == COLUMN_ISNEED)
          {
            column.HeaderText = "あり";
            continue;
          }

          column.ReadOnly = true;
          column.HeaderText = CatalogManager.ToHeaderText(column.HeaderText);
        }
      }
      catch(Exception ex)
      {
        // On failure the message is shown, and table may be null or only partly set up.
        MessageBox.Show(ex.Message);
      }

      if (table == null)
      {
        return;
      }

      if (!table.Columns.Contains(COLUMN_ISNEED))
      {
        table.Columns.Add(COLUMN_ISNEED, typeof(bool));
      }

      // Places IsNeed right after Required; throws if the table has no Required column.
      gridOption.Columns[COLUMN_ISNEED].DisplayIndex = gridOption.Columns[CatalogManager.CatalogOptionFields.Required.ToString()].DisplayIndex + 1;
    }

    /// <summary>
    /// 確定ボタンクリック
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OKButtun_Click(object sender, EventArgs e)
    {
      if (_options == null)
      {
        DialogResult = DialogResult.Cancel;
        Close();
        return;
      }

      // OptionItems is cleared and refilled from the grid, so the result holds only the rows
      // shown.
      _options.OptionItems.Clear();

      foreach (DataGridViewRow row in gridOption.Rows)
      {
        int seqnumber = 0;
        // A row whose SEQNUMBER does not parse as an int is left out of the result.
        if (int.TryParse(row.Cells["SEQNUMBER"].Value.ToString(), out seqnumber))
        {
          // The check compares text, so only a cell holding true counts as needed, and DBNull
          // counts as false.
          bool isNeed = (row.Cells[COLUMN_ISNEED].Value.ToString() == true.ToString());
          _options.OptionItems.Add(seqnumber, isNeed);
        }
      }
      
      DialogResult = DialogResult.OK;
      Close();
    }

    private void cancelButtun_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
      Close();
    }

    /// <summary>
    /// ダイアログフォームロード
    /// </summary>
    private void FormSelectExcelSheetName_Load(object sender, EventArgs e)
    {
      TopMost = true;

      foreach (DataGridViewRow row in gridOption.Rows)
      {
        // A row is required when its Required cell's text equals the text of true.
        bool isRequired = (row.Cells[CatalogManager.CatalogOptionFields.Required.ToString()].Value.ToString() == true.ToString());

        int seqnumber = 0;
        // The loop stops at the first row whose sequence number does not parse, so later rows are
        // left as they are.
        if (!int.TryParse(row.Cells["SEQNUMBER"].Value.ToString(), out seqnumber))
        {
          break;
        }

        // A required option is always checked and cannot be unchecked; other options take their
        // value from OptionItems.
        row.Cells[COLUMN_ISNEED].Value = isRequired || _options.OptionItems[seqnumber];
        row.Cells[COLUMN_ISNEED].ReadOnly = isRequired;
      }

      TopMost = false;
    }

    private void dataGridView1_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.KeyCode == Keys.Escape)
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// 表示時のセル背景色
    /// </summary>
    private void gridOption_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
    {
      if (e.RowIndex < 0 || e.ColumnIndex < 0)
      {
        return;
      }

      DataGridViewColumn column = gridOption.Columns[e.ColumnIndex];
      // The whole Required column is drawn gray, but IsNeed cells are gray only on rows that are
      // required.
      if (column == gridOption.Columns[CatalogManager.CatalogOptionFields.Required.ToString()])
      {
        e.CellStyle.BackColor = Color.Gray;
        return;
      }

      if (column == gridOption.Columns[COLUMN_ISNEED] && this.IsRequiredRow(e.RowIndex))
      {
        e.CellStyle.BackColor = Color.Gray;
      }
    }

    private void gridOption_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
    {
      if (e.RowIndex < 0 || e.ColumnIndex < 0)
      {
        return;
      }

      // Editing any cell in a required row is cancelled, which also blocks changing its IsNeed
      // value.
      e.Cancel = this.IsRequiredRow(e.RowIndex);
    }

    /// <summary>
    /// オプション必須フラグ取得
    /// </summary>
    /// <param name="rowIndex"></param>
    private bool IsRequiredRow(int rowIndex)
    {
      if(rowIndex < 0)
      {
        return false;
      }
      
      object requiredValue = gridOption.Rows[rowIndex].Cells[CatalogManager.CatalogOptionFields.Required.ToString()].Value;
      bool ret = false;

      // A DBNull Required value counts as not required; any other value goes through
      // Convert.ToBoolean.
      if (requiredValue != DBNull.Value)
      {
        ret = Convert.ToBoolean(requiredValue);
      }

      return ret;
    }
  }
}
