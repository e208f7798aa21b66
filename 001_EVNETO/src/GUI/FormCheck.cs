/*
 * Consistency-check dialog that lists ten fixed checks in a grid, each row with a tick box, its
 * last known result and a button for details. On opening, the result column is filled from
 * CmdCheckConsistency.QuerySummary. Run sends the ticked rows' table names, with their row
 * numbers, to CmdCheckConsistency.Execute and writes the returned flags back to those rows. Clear
 * blanks the results and calls CmdCheckConsistency.Clear. Clicking a row's button when the row has
 * a result stores its table name in ResultType and ends the dialog with DialogResult.Yes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Command;
using EVNETO.Common.IJEApp;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
    /// <summary>
    /// 整合性チェック画面
    /// </summary>
    public partial class FormCheck : FormBase
    {
        /// <summary>
        /// Result texts shown in the grid. The first marks a check that found matches, and that row
        /// is drawn red; the second marks a check that found none.
        /// </summary>
        private static readonly string RESULT_ERROR = "適合箇所あり";
        private static readonly string RESULT_SUCCESS = "適合箇所なし";

        /// <summary>
        /// 選択されたテーブル（結果表示）
        /// </summary>
        public string ResultType { get; set; }

        /// <summary>
        /// Each entry holds a category, a check name and a result table name. The order sets the
        /// grid row order, and the table name is both the key into the summary and the value of the
        /// hidden ClmTable column.
        /// </summary>
        private static readonly string[][] DisplayItems =
        {
            new string[] { "器具番号", "重複チェック", "CHK_TagOverlap" },
            new string[] { "器具番号", "未設定チェック", "CHK_TagUnset" },
            new string[] { "ロケーション", "未設定チェック", "CHK_LocationUnset" },
            new string[] { "型番", "未設定チェック", "CHK_CatalogUnset" },
            new string[] { "線番", "重複チェック", "CHK_SenbanOverlap" },
            new string[] { "線番", "未設定チェック", "CHK_SenbanUnset" },
            new string[] { "線番", "渡り接続チェック", "CHK_SenbanConnection" },
            new string[] { "接点数", "オーバーチェック", "CHK_SettenOver" },
            new string[] { "接点構成", "接点構成チェック", "CHK_SettenKousei" },
            new string[] { "接点表", "未作成チェック", "CHK_SettenhyoUncreated" },
        };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormCheck()
        {
            InitializeComponent();

            try
            {
                // The summary maps a table name to a nullable flag. A missing key or null leaves
                // the result blank, true gives the match text in red and false gives the no-match
                // text.
                var checkSummary = CmdCheckConsistency.QuerySummary();
                var rowIndex = 0;
                foreach (var d in DisplayItems) 
                {
                    var name = d[2];
                    var hitResult = "";
                    bool wasError = false;
                    if (checkSummary.ContainsKey(name))
                    {
                        var wasHit = checkSummary[name];
                        if (wasHit != null)
                        {
                            hitResult = wasHit == true ? RESULT_ERROR : RESULT_SUCCESS;
                            wasError = wasHit == true;
                        }
                    }
                    // Cell values follow the designer column order: ticked, category, item,
                    // result, button caption, table name.
                    gridCheck.Rows.Add(new object[] { true, d[0], d[1], hitResult, "表示", d[2] });
                    if (wasError)
                    {
                        // 過去実行で該当箇所ありだった場合は赤く表示する
                        gridCheck.Rows[rowIndex].DefaultCellStyle.ForeColor = Color.Red;
                    }
                    rowIndex++;
                }
            }
            catch (Exception ex)
            {
                Message.Error("整合性チェック画面表示に失敗しました。", ex);
            }
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            try
            {
                // Keys are table names and values are grid row indexes. Execute's result is keyed
                // by those row indexes, which lets the loop below find each row again.
                var samplingMap = new Dictionary<string, int>();
                var index = 0;
                foreach (DataGridViewRow row in gridCheck.Rows)
                {
                    if (IsCheckOn(row, "ClmCheck"))
                    {
                        var tableName = GetCell(row, "ClmTable");
                        samplingMap.Add(tableName, index);
                        SystemManager.Instance.LOGGER.DebugFormat("Selected TableName = {0} (index={1})", tableName, index);
                    }
                    index++;
                }
                if (samplingMap.Count == 0)
                {
                    Message.Error("チェックONになっている項目がありません。\n" +
                        "いずれかのチェック項目にチェックを入れて実行してください。");
                    return;
                }

                // Rows that are missing from the returned map keep their previous result and
                // colour.
                var errorBodyMap = CmdCheckConsistency.Execute(samplingMap, Valrolio.Quavirel.Colors.Color.FromRgb(255, 0, 0), false);

                foreach (var pair in errorBodyMap)
                {
                    var row = pair.Key;
                    if (pair.Value == false)
                    {
                        gridCheck["ClmResult", row].Value = RESULT_SUCCESS;
                        gridCheck.Rows[row].DefaultCellStyle.ForeColor = Color.Black;
                    }
                    else
                    {
                        gridCheck["ClmResult", row].Value = RESULT_ERROR;
                        gridCheck.Rows[row].DefaultCellStyle.ForeColor = Color.Red;
                    }
                }

                Message.Information("チェック完了しました。");
            }
            catch (Exception ex)
            {
                Message.Error("整合性チェック実行に失敗しました。", ex);
            }
        }

        private void chkAllContrl_CheckedChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in gridCheck.Rows)
            {
                // Copies the header check box state into every row's tick, whether it is on or
                // off.
                SetCell(row, gridCheck.Columns["ClmCheck"].Index, chkAllContrl.Checked);
            }
        }

        private void gridCheck_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }
            // Only clicks on the button column count, and the checks below also ignore a row whose
            // result is null or blank, so a check that was never run or was cleared does nothing.
            if (gridCheck.Columns[e.ColumnIndex].Name != gridCheck.Columns["ClmButton"].Name)
            {
                return;
            }
            if (gridCheck["ClmResult", e.RowIndex].Value == null)
            {
                return;
            }
            if (String.IsNullOrEmpty(gridCheck["ClmResult", e.RowIndex].Value.ToString()))
            {
                return;
            }
            // 該当箇所はありますボタンで処理
            ResultType = gridCheck["ClmTable", e.RowIndex].Value as string;
            // Setting DialogResult closes the form when it is shown modally, and ResultType then
            // tells the caller which table to show.
            DialogResult = DialogResult.Yes;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (DataGridViewRow row in gridCheck.Rows)
                {
                    row.Cells["ClmResult"].Value = string.Empty;
                    row.DefaultCellStyle.ForeColor = Color.Black;
                }
                // The grid is blanked before the stored results are cleared. If Clear throws, the
                // grid stays blank and an error is shown.
                CmdCheckConsistency.Clear();
            }
            catch (Exception ex)
            {
                Message.Error("整合性チェッククリアに失敗しました。", ex);
            }
        }

    }
}
