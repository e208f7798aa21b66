/*
 * Test form with three columns and three added rows, whose bottom-right cell is an editable combo
 * box that keeps a most-recent-first history of entered values. OnLoad builds the grid and hooks
 * two events. EditingControlShowing lets the combo box take typed text and makes Enter end the
 * edit. CellValidating passes the entered value to UpdateCmbList, which adds it to the list or
 * moves it to the top before the cell stores it.
 */
using System;
using System.Windows.Forms;

namespace EVNETO.DebugFunc
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            dataGridView1.Columns.Add("aaaa", "aaaa");
            dataGridView1.Columns.Add("bbbb", "bbbb");
            dataGridView1.Columns.Add("cccc", "cccc");
            dataGridView1.Rows.Add();
            dataGridView1.Rows.Add();
            dataGridView1.Rows.Add();
            dataGridView1.ReadOnly = false;
            // The indexer takes the column first and then the row, so this is the third column of
            // the third row, the only cell the handlers below act on.
            dataGridView1[2, 2] = new DataGridViewComboBoxCell();
            dataGridView1[2, 2].ReadOnly = false;

            ((DataGridViewComboBoxCell)dataGridView1[2, 2]).Items.Add("あああ");
            ((DataGridViewComboBoxCell)dataGridView1[2, 2]).Items.Add("いいい");
            ((DataGridViewComboBoxCell)dataGridView1[2, 2]).Items.Add("ううう");
            ((DataGridViewComboBoxCell)dataGridView1[2, 2]).Items.Add("えええ");
            ((DataGridViewComboBoxCell)dataGridView1[2, 2]).Items.Add("おおお");

            dataGridView1.EditingControlShowing += DataGridView1_EditingControlShowing;
            dataGridView1.CellValidating += DataGridView1_CellValidating;
        }

        private void DataGridView1_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            DataGridView dataGridView1 = (DataGridView)sender;
            if (dataGridView1.CurrentCell.RowIndex == 2 &&
                dataGridView1.CurrentCell.ColumnIndex == 2)
            {
                // The combo box cell can hold only a value that is in its item list, so
                // UpdateCmbList adds the value here, before the commit.
                this.UpdateCmbList( dataGridView1.CurrentCell.ColumnIndex,
                                    dataGridView1.CurrentCell.RowIndex,
                                    e.FormattedValue, ref dataGridView1);
            }
        }
        
        void DataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            DataGridView dataGridView1 = (DataGridView)sender;
            // DropDown style lets the user type text that is not in the list.
            if(e.Control is DataGridViewComboBoxEditingControl &&
                dataGridView1.CurrentCell.RowIndex == 2 &&
                dataGridView1.CurrentCell.ColumnIndex == 2)
            {
                ((DataGridViewComboBoxEditingControl)e.Control).DropDownStyle = ComboBoxStyle.DropDown;
                ((DataGridViewComboBoxEditingControl)e.Control).PreviewKeyDown += new PreviewKeyDownEventHandler(Form1_PreviewKeyDown);
            }
        }

        void Form1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Clearing and restoring CurrentCell ends the edit, which raises CellValidating with
            // the typed text, and then puts the same cell back as current.
            if (e.KeyCode == Keys.Return)
            {
                DataGridViewCell currentCell = ((DataGridViewComboBoxEditingControl)sender).EditingControlDataGridView.CurrentCell;
                ((DataGridViewComboBoxEditingControl)sender).EditingControlDataGridView.CurrentCell = null;
                ((DataGridViewComboBoxEditingControl)sender).EditingControlDataGridView.CurrentCell = currentCell;
            }
        }


        /// <summary>
        /// Keeps the list most-recent-first. New text is inserted at the top, and once the list
        /// holds more than five items the last one is dropped; existing text that is not at the top
        /// is moved there. For example, five items plus a typed X gives six; typing Y then gives
        /// seven and removes the last, which brings the list back to six. With six items, picking
        /// the one at index 3 inserts it at 0, so the old copy moves to 4 and is removed.
        /// </summary>
        private void UpdateCmbList(int colIndex, int rowIndex, object value, ref DataGridView dgv)
        {
            bool blRev = false;
            bool blInsert = false;

            string checkStr = string.Empty;

            // A null value is treated as empty text.
            if (value != null)
            {
                checkStr = value.ToString();
            }

            //先頭項目以外ならリバースあり
            if (((DataGridViewComboBoxCell)dgv.Rows[rowIndex].Cells[colIndex]).Items.Count > 5 &&
                ((DataGridViewComboBoxCell)dgv.Rows[rowIndex].Cells[colIndex]).Items[0].ToString() != checkStr)
            {
                blRev = true;
            }
            //存在しなければ
            if (!((DataGridViewComboBoxCell)dgv.Rows[rowIndex].Cells[colIndex]).Items.Contains(checkStr))
            {
                //先頭位置にInsert
                ((DataGridViewComboBoxCell)dgv.Rows[rowIndex].Cells[colIndex]).Items.Insert(0, checkStr);
                blInsert = true;
            }

            dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);
            ((DataGridViewComboBoxCell)dgv.Rows[rowIndex].Cells[colIndex]).Value = checkStr;


            //Delete
            if (blRev)
            {
                int del = ((DataGridViewComboBoxCell)dgv.Rows[rowIndex].Cells[colIndex]).Items.Count - 1;
                //Insertありなら末尾（最古）を削除、なしなら選択値を先頭へ移動して元の位置を削除
                if (!blInsert)
                {
                    // Inserting at 0 shifts the old copy up by one place, hence the + 1.
                    del = ((DataGridViewComboBoxCell)dgv.Rows[rowIndex].Cells[colIndex]).Items.IndexOf(checkStr) + 1;
                    ((DataGridViewComboBoxCell)dgv.Rows[rowIndex].Cells[colIndex]).Items.Insert(0, checkStr);
                }

                ((DataGridViewComboBoxCell)dgv.Rows[rowIndex].Cells[colIndex]).Items.RemoveAt(del);
            }

            dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);

        }

        /// <summary>
        /// Closes the form with Cancel, the same result that button1's DialogResult sets.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
