/*
 * Base form for the application's dialogs. When it is first shown and again when it closes, it
 * walks the control tree and writes each enabled input control's value to the shared logger, and
 * Escape closes it. It also carries helpers that subclasses and other forms call directly. Static
 * helpers read or set a RadioButton choice through numeric Tag values, attach auto-filter header
 * cells, switch on double buffering and paint 1-based row numbers in a DataGridView. Instance
 * helpers read, test and write grid cells by column name or index and paste tab-separated
 * clipboard text into a DataTable. The event wiring is done in InitializeComponent, so every
 * derived form gets the logging and the Escape handling through the base constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using Valrolio.Quavirel.Data;
using Valrolio.Quavirel.Configuration;
using EVNETO.Common;
using EVNETO.GUI.DataGridViewAutoFilter;
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
    /// <summary>
    /// IJ-CAD用フォーム基本機能
    /// </summary>
    public class FormBase : Form
    {
        /// <summary>
        /// Designer container. InitializeComponent here never assigns it and the field is private,
        /// so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 16進数文字を定数で定義
        /// </summary>
        public static char[] STRING_16 = new char[] { 'a', 'b', 'c', 'd', 'e', 'f',
        'A', 'B', 'C', 'D', 'E', 'F'};

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormBase()
        {
            // Hooks Shown, FormClosed and KeyPress. A derived constructor runs this base
            // constructor before its own InitializeComponent, so these handlers are active on
            // every subclass.
            InitializeComponent();
        }

        /// <summary>
        /// フォーム表示後発生イベント
        /// コントロールがアクティブになり、入力可能になった後に発生する。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormBase_Shown(object sender, EventArgs e)
        {
            //デザイナのとき何もしない
            if (DesignMode)
            {
                // In design mode nothing is logged, so SystemManager.Instance is never reached
                // while a form is open in the designer.
                return;
            }

            //画面起動ログ
            SystemManager.Instance.LOGGER.Info("■START " + ToString());
            //入力項目値ログ
            SystemManager.Instance.LOGGER.Info("■START 画面入力値");
            // 画面項目のログを取得し保管する
            outputLog(Controls);
            SystemManager.Instance.LOGGER.Info("■ END  画面入力値");
        }

        /// <summary>
        /// フォームが閉じた時発生するイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormBase_FormClosed(object sender, FormClosedEventArgs e)
        {
            //デザイナのとき何もしない
            if (DesignMode)
            {
                return;
            }
            
            //入力項目値ログ
            SystemManager.Instance.LOGGER.Info("■START 画面入力値");
            // 画面項目のログを取得し保管する
            outputLog(Controls);
            SystemManager.Instance.LOGGER.Info("■ END  画面入力値");

            //画面終了ログ
            SystemManager.Instance.LOGGER.Info("■ END  " + sender.GetType().Name + "[" + e.CloseReason.ToString() + "]");
        }
        #region privateメソッド

        /// <summary>
        /// コントロールの値のログ取得
        /// </summary>
        /// <param name="ctrls">コントロールの一覧</param>
        private void outputLog(System.Windows.Forms.Control.ControlCollection ctrls)
        {
            // The try wraps the whole loop, so an exception stops logging for the rest of this
            // collection. Each recursive call has its own try, so a failure inside a child
            // container is logged there and the parent loop carries on.
            try
            {

                // コントロール内にあるコントロールを取得し、
                // 値をログに書き込むループ
                foreach (System.Windows.Forms.Control ctrl in ctrls)
                {
                    // A disabled control is skipped together with everything inside it, so the
                    // children of a disabled panel are never logged.
                    if (ctrl.Enabled)
                    {
                        string strValue = "";
                        // Types are compared exactly with GetType().Equals. A subclass of TextBox
                        // or of the other listed types that is not itself named falls through to
                        // the container branch, and its own value is not logged.
                        if (ctrl.GetType().Equals(typeof(TextBox))
                            || ctrl.GetType().Equals(typeof(EVNETO.GUI.Control.CustomTextBox)))
                        {
                            strValue = ctrl.Text;
                        } else if (ctrl.GetType().Equals(typeof(ComboBox))
                            || ctrl.GetType().Equals(typeof(EVNETO.GUI.Control.CustomComboBox)))
                        {
                            strValue = ctrl.Text;
                        } else if (ctrl.GetType().Equals(typeof(ListBox)))
                        {
                            strValue = ctrl.Text;
                        } else if (ctrl.GetType().Equals(typeof(NumericUpDown)))
                        {
                            NumericUpDown numNumber = ctrl as NumericUpDown;
                            strValue = numNumber.Value.ToString();
                        } else if (ctrl.GetType().Equals(typeof(CheckBox)))
                        {
                            CheckBox chkBox = ctrl as CheckBox;
                            strValue = chkBox.Checked.ToString();
                        } else 
                        if (ctrl.GetType().Equals(typeof(RadioButton))
                            || ctrl.GetType().Equals(typeof(EVNETO.GUI.Control.CustomRadioButton))) 
                        {
                            RadioButton chkBox = ctrl as RadioButton;
                            strValue = chkBox.Checked.ToString();
                        } else if (ctrl.Controls.Count > 0)
                        {
                            // Only a control that matched none of the value types is descended
                            // into. Its strValue stays empty, so no line is written for the
                            // container itself.
                            outputLog(ctrl.Controls);
                        }
                        // Empty values write nothing, so a blank text box leaves no line. An
                        // enabled CheckBox or RadioButton always yields True or False and so is
                        // always logged, as e.g. "chkX  [ True ]".
                        if (!String.IsNullOrEmpty(strValue))
                        {
                            SystemManager.Instance.LOGGER.Info(ctrl.Name + "  [ " + strValue + " ]");
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);                
            }
        }

        /// <summary>
        /// GroupBoxやPanel内のRadioButton.CheckedをTagで指定した番号で取得。
        /// </summary>
        /// <param name="gbox"></param>
        public static int GetCheck(System.Windows.Forms.Control gbox)
        {
            // Only direct children are scanned, not nested containers. The first checked
            // RadioButton decides the result: its Tag text is parsed as an int, so Tag "2" gives 2
            // and a non-numeric Tag makes int.Parse throw FormatException. If no child RadioButton
            // is checked, the method throws instead of returning a default.
            foreach (object ctl in gbox.Controls)
            {
                RadioButton rbtn = ctl as RadioButton;
                if (rbtn != null && rbtn.Checked)
                {
                    if(rbtn.Tag==null)
                    {
                        throw new NullReferenceException(gbox.Name + "\nTagに値がセットされていません。");

                    }
                    return int.Parse(rbtn.Tag.ToString());
                }
            }
            throw new Exception(gbox.Name + "\nチェック状態取得に失敗しました。");
        }

        /// <summary>
        /// GroupBoxやPanel内のRadioButton.CheckedをTagで指定した番号に応じて設定。
        /// </summary>
        /// <param name="gbox"></param>
        /// <param name="index"></param>
        public static void SetCheck(System.Windows.Forms.Control gbox, int index)
        {
            // Every direct RadioButton child must carry a numeric Tag, even one that will not be
            // checked, or the loop throws. The button whose Tag equals index is checked, and
            // standard RadioButton auto-check clears its siblings in the same container. If no Tag
            // matches, nothing changes.
            foreach (object ctl in gbox.Controls)
            {
                RadioButton rbtn = ctl as RadioButton;
                if (rbtn != null)
                {
                    if (rbtn.Tag == null)
                    {
                        throw new NullReferenceException(gbox.Name + "\nTagに値がセットされていません。");

                    }
                    int tag = int.Parse(rbtn.Tag.ToString());
                    bool isCheck = index == tag ? true : false;
                    if (isCheck)
                    {
                        rbtn.Checked = true;
                    }
                }
            }
        }

        /// <summary>
        /// DataGridViewにオートフィルター追加.
        /// </summary>
        /// <param name="gridView"></param>
        public static void FilterAppend(DataGridView gridView, Func<DataGridViewColumn, bool> cond = null)
        {
            // DataSourceが登録されていない時の起動を回避
            if (gridView.DataSource == null)
            {
                return;
            }
            // グリッドビューの各カラムに、オートフィルター機能のアタッチを行う
            foreach (DataGridViewColumn clm in gridView.Columns)
            {
                if (cond != null && !cond(clm))
                {
                    // predicate が渡された場合はそちらをみる。
                    continue;
                }
                // The type match is exact. Only a plain DataGridViewTextBoxColumn gets the filter;
                // check box, button and derived column types keep their header. The new header
                // cell is built from the existing one.
                if (clm.GetType() == typeof(DataGridViewTextBoxColumn))
                {
                    // テキストコラムのみが対象。
                    clm.HeaderCell = new DataGridViewAutoFilterColumnHeaderCell(clm.HeaderCell);
                }
            }
        }

        /// <summary>
        /// 指定したカラムから値を取得
        /// </summary>
        /// <typeparam name="T">戻り値の型</typeparam>
        /// <param name="row">テキスト取得対象row</param>
        /// <param name="column">取得カラム名</param>
        /// <returns></returns>
        public T GetCell<T>(DataGridViewRow row, string column)
        {
            // The stored value is cast directly. For a value-type T the boxed type must match
            // exactly: an int cell read as long throws InvalidCastException, and a null cell
            // throws, while a reference-type T gets null.
            return (T)row.Cells[column].Value;
        }

        /// <summary>
        /// 指定したカラムから値を取得
        /// </summary>
        /// <param name="row">テキスト取得対象row</param>
        /// <param name="column">取得カラム名</param>
        /// <returns>指定したカラムの値</returns>
        public string GetCell(DataGridViewRow row, string column)
        {
            // A null cell becomes an empty string, so callers can compare text without null
            // checks. DBNull.Value is not null, but its ToString also gives an empty string.
            if (row.Cells[column].Value != null)
            {
                return row.Cells[column].Value.ToString();
            }
            else
            { 
                return ""; 
            }
        }

        /// <summary>
        /// 指定したカラムから値を取得。
        /// </summary>
        /// <param name="row">テキスト取得対象row</param>
        /// <param name="column">取得カラム番号</param>
        /// <returns>指定したカラムの値</returns>
        public string GetCell(DataGridViewRow row, int column)
        {
            // Same rule as the name-based overload, with the cell addressed by index.
            if (row.Cells[column].Value != null)
            {
                return row.Cells[column].Value.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// チェックボックスがOnかどうかを判定
        /// </summary>
        /// <param name="row">テキスト取得対象row</param>
        /// <param name="column">取得カラム名</param>
        /// <returns>指定したカラムの値</returns>
        public bool IsCheckOn(DataGridViewRow row, string column)
        {
            // A null cell counts as unchecked. Any other value's text goes through bool.Parse,
            // which accepts "True" or "False" in any case and throws FormatException for anything
            // else, including DBNull's empty string.
            if (row.Cells[column].Value == null)
            {
                return false;
            }
            return bool.Parse(row.Cells[column].Value.ToString());
        }

        /// <summary>
        /// チェックボックスがOnかどうかを判定
        /// </summary>
        /// <param name="row">テキスト取得対象row</param>
        /// <param name="column">取得カラム番号</param>
        /// <returns>指定したカラムの値</returns>
        public bool IsCheckOn(DataGridViewRow row, int column)
        {
            // Index-based counterpart of the overload above, with the same null and parse rules.
            if (row.Cells[column].Value == null)
            {
                return false;
            }
            return bool.Parse(row.Cells[column].Value.ToString());
        }


        /// <summary>
        /// 指定したカラムに値をセットする。
        /// </summary>
        /// <param name="row">セットする行</param>
        /// <param name="column">指定カラム</param>
        /// <param name="setValue">セットする値</param>
        public void SetCell(DataGridViewRow row, string column, object setValue)
        {
            row.Cells[column].Value = setValue;

        }

        /// <summary>
        /// 指定したカラムに値をセットする。
        /// </summary>
        /// <param name="row">セットする行</param>
        /// <param name="column">指定カラム</param>
        /// <param name="setValue">セットする値</param>
        public void SetCell(DataGridViewRow row, int column, object setValue)
        {
            row.Cells[column].Value = setValue;

        }

        /// <summary>
        /// datatableにクリップボードの値を貼り付ける
        /// </summary>
        /// <param name="table">クリップボードの値を貼り付けるテーブル</param>
        /// <param name="nullTOstrFunc">テーブルに貼り付けるときの処理（NullをDBNull.Valueへ変換するとか）</param>
        public void CopyPaste(DataTable table, Func<object[], object[]> nullTOstrFunc, Func<object[], object[]> checkPrimaryKey = null)
        {
            // Clipboard text is treated as lines of tab-separated cells, and each non-empty line
            // becomes one table row after passing through nullTOstrFunc. CRLF and lone CR are
            // turned into LF first, so every line-ending style splits the same way.
            string s = Clipboard.GetText();
            s = s.Replace("\r\n", "\n"); // for Windows-style line-endings
            s = s.Replace("\r", "\n"); // for Macintosh-style line-endings
            string[] lines = s.Split('\n');
            // index counts only non-empty lines, starting at 0, because the continue for an empty
            // line also skips the increment at the end of the loop. It is the line number shown in
            // error messages.
            int index=0;
            StringBuilder errorMessage = new StringBuilder();
            foreach (string line in lines)
            {
                try
                {
                    if (String.IsNullOrEmpty(line))
                    {
                        continue;
                    }
                    // The cells are strings held in an object[], so the converter may replace them
                    // with values of other types before Rows.Add.
                    object[] values = line.Split('\t');
                    //行からはみ出ていないかのチェック
                    if (values.Length == table.Columns.Count)
                    {
                        table.Rows.Add(nullTOstrFunc(values));
                    }
                    else if (values.Length == table.Columns.Count + 1 && String.IsNullOrEmpty(values[0].ToString()))
                    {
                        // A line one cell too long whose first cell is empty is taken to start
                        // with a tab. The first character is dropped and the rest is split again:
                        // for three columns, "\tA\tB\tC" gives four cells with an empty first one,
                        // then A, B, C.
                        values = line.Substring(1).Split('\t');
                        table.Rows.Add(nullTOstrFunc(values));
                    }
                    else if (values.Length < table.Columns.Count)
                    { //不足分を足す
                        //キーチェックをして足りない分をそれっぽいテキストで補う
                        if (checkPrimaryKey != null)
                        {
                            // checkPrimaryKey may return an array of a different length. The
                            // padding and trimming below bring whatever it returns back to exactly
                            // the column count.
                            values = checkPrimaryKey(values);
                        }
                        List<Object> adder = new List<object>(values);
                        // Missing trailing cells are filled with DBNull.Value, so two cells for a
                        // four-column table give A, B, DBNull, DBNull.
                        for (int i = adder.Count; i < table.Columns.Count; i++)
                        {
                            adder.Add(DBNull.Value);
                        }
                        // Removes surplus cells from the end. This only happens when
                        // checkPrimaryKey returned more cells than the table has columns.
                        while (adder.Count > table.Columns.Count)
                        {
                            adder.RemoveAt(adder.Count - 1);
                        }
                        values = adder.ToArray();
                        table.Rows.Add(nullTOstrFunc(values));
                    }
                    else if (values.Length > table.Columns.Count)
                    {//余る分は削ってしまう
                        // Extra cells on the right are dropped, so five cells into three columns
                        // keep the first three. A line one cell too long whose first cell is not
                        // empty also lands here.
                        List<Object> adder = new List<object>();
                        for (int i = 0; i < table.Columns.Count; i++)
                        {
                            adder.Add(values[i]);
                        }
                        table.Rows.Add(nullTOstrFunc(adder.ToArray()));
                    }
                }
                catch (Exception ex)
                {
                    //うまく入らなかった時はログを残す
                    errorMessage.Append(String.Format("{0}行目:{1}", index, ex.Message));
                }
                // Reached after both a successful add and a caught failure, so each failing line
                // is recorded and the remaining lines are still added.
                index++;
            }
            // All failures are shown together in one error dialog after the loop. Each entry reads
            // "{index}行目:{message}" and the entries are appended one after another.
            if (errorMessage.Length > 0)
            {
                Message.Error(errorMessage.ToString());
            }
        }
        
        #endregion


        #region Internal+static
        /// <summary>
        /// DataGridViewのダブルバッファリングを設定する
        /// </summary>
        /// <param name="dgv">対象のDataGridView</param>
        /// <param name="isOn">有効にするかどうか</param>
        internal static void SetDoubleBuffer(DataGridView dgv, bool isOn) 
        { 
            // A null grid is ignored.
            if (dgv == null)
            {
                return;
            }
            // DoubleBuffered is a protected property of Control, so it can only be set here
            // through reflection with NonPublic and Instance flags.
            dgv.GetType().GetProperty("DoubleBuffered", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dgv, isOn, null);
        }

        /// <summary>
        /// DataGridView行数描画
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント引数</param>
        internal static void PaintRowNumber(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Only row header cells are handled. The header column has index -1 and column header
            // cells have row index -1, so data cells and the top-left corner cell are left to
            // default painting.
            if (e.ColumnIndex >= 0 || e.RowIndex < 0)
            {
                return;
            }
            //Viewを取得
            var view = sender as DataGridView;
            // Intended as a CellPainting handler. Any sender that is not a DataGridView, or a grid
            // with hidden row headers, keeps default painting.
            if (view == null || !view.RowHeadersVisible)
            {
                return;
            }
            //行ヘッダの描画インデックスを取得
            var displayIndex = e.RowIndex;
            //Rowヘッダの描画
            e.Paint(e.ClipBounds, DataGridViewPaintParts.All);
            //Numberを描画するマージンを指定
            var r = e.CellBounds;
            // The header is first painted normally. The number is then drawn inside the cell
            // bounds shrunk by 2 pixels on each side, right-aligned and vertically centred, so row
            // index 0 shows "1" and index 9 shows "10".
            r.Inflate(-2, -2);
            //Numberを描画
            TextRenderer.DrawText(e.Graphics,
                (displayIndex + 1).ToString(),
                e.CellStyle.Font,
                r,
                e.CellStyle.ForeColor,
                TextFormatFlags.Right
                    | TextFormatFlags.VerticalCenter);
            // Marking the event handled stops the grid from painting the header again over the
            // number.
            e.Handled = true;
        }

        #endregion
        // ESCキーでフォームを閉じる
        private void FormBase_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Escape arrives as character 27. Close raises FormClosed, so the closing log is
            // written just as for any other way of closing.
            if (e.KeyChar == ((char)Keys.Escape))
            {
                Close();
            }
        }

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the base defaults: a fixed 284x241 client size, no minimize or maximize box, no
        /// icon and a centred start position. A derived designer's InitializeComponent runs later
        /// and can override any of them.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(284, 241);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormBase";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FormBase";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormBase_FormClosed);
            this.Shown += new System.EventHandler(this.FormBase_Shown);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.FormBase_KeyPress);
            this.ResumeLayout(false);
        }
    }

}
