/*
 * Lists the consistency checks in a grid, one row per check, keyed by a hidden result-table name.
 * Building the grid restores the last summary from CmdCheckConsistency. Run sends the ticked table
 * names with their row indexes and writes the returned per-row hit flags back. Clear blanks the
 * results in the grid and in CmdCheckConsistency. A row's result button opens FormCheckResult for
 * its table once a result exists, and the header checkbox sets every row's tick.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EVNETO.Command;
using EVNETO.Common.IJEApp;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.GUI
{
    /// <summary>
    /// 整合性チェック（パレット）
    /// </summary>
    public partial class UserCtrlCheck : UserControl
    {
        /// <summary>
        /// Result column texts: the first when a check reported a hit (row painted red), the second
        /// when it did not.
        /// </summary>
        private static readonly string RESULT_ERROR = "適合箇所あり";
        private static readonly string RESULT_SUCCESS = "適合箇所なし";

        /// <summary>
        /// 分類、チェック項目、結果テーブル名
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
        public UserCtrlCheck()
        {
            InitializeComponent();
            // Fills the grid at construction so results from an earlier run show without pressing
            // Run.
            setGridCheckData();
        }

        /// <summary>
        /// 前回のチェック結果をグリッドに表示する
        /// </summary>
        public void setGridCheckData()
        {
            try
            {
                // チェック状態は引き継ぐ
                var checkedTables = new Dictionary<string, bool>();
                foreach (DataGridViewRow row in gridCheck.Rows)
                {
                    // Keyed by the hidden table name so a refresh keeps each row's tick; an empty
                    // cell converts to false.
                    checkedTables[Convert.ToString(row.Cells[ClmTable.Name].Value)] = Convert.ToBoolean(row.Cells[ClmCheck.Name].Value);
                }
                // Rows are rebuilt from DisplayItems, so their order and indexes always match that
                // array.
                gridCheck.Rows.Clear();

                var checkSummary = CmdCheckConsistency.QuerySummary();
                foreach (var d in DisplayItems)
                {
                    string hitResult = "";
                    bool wasError = false;
                    // A check missing from the summary or stored as null leaves the result blank
                    // and the row black. For example, true gives the hit text in red, and false
                    // gives the no-hit text in black.
                    if (checkSummary.ContainsKey(d[2]) && checkSummary[d[2]] != null)
                    {
                        wasError = checkSummary[d[2]] == true;
                        hitResult = wasError ? RESULT_ERROR : RESULT_SUCCESS;
                    }
                    // On the first build there are no earlier rows, so every check starts ticked,
                    // matching the header checkbox's initial checked state.
                    bool isChecked = checkedTables.ContainsKey(d[2]) ? checkedTables[d[2]] : true;
                    // Values follow the column order: tick, category, item, result, button text,
                    // hidden table name.
                    int index = gridCheck.Rows.Add(isChecked, d[0], d[1], hitResult, "表示", d[2]);
                    gridCheck.Rows[index].DefaultCellStyle.ForeColor = wasError ? Color.Red : Color.Black;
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
                // Commits a tick the user is still editing so the loop below reads its new value.
                gridCheck.EndEdit();
                var samplingMap = new Dictionary<string, int>();
                foreach (DataGridViewRow row in gridCheck.Rows)
                {
                    if (Convert.ToBoolean(row.Cells[ClmCheck.Name].Value))
                    {
                        // Maps each ticked table name to its row index; the results come back
                        // keyed by these indexes, which address the rows below.
                        samplingMap.Add(Convert.ToString(row.Cells[ClmTable.Name].Value), row.Index);
                    }
                }
                // Nothing ticked: report it and stop without calling Execute.
                if (samplingMap.Count == 0)
                {
                    Message.Error("チェックONになっている項目がありません。\n" +
                        "いずれかのチェック項目にチェックを入れて実行してください。");
                    return;
                }

                // The returned map gives, per row index sent in samplingMap, whether that check
                // had a hit.
                var errorBodyMap = CmdCheckConsistency.Execute(samplingMap, Valrolio.Quavirel.Colors.Color.FromRgb(255, 0, 0), false);
                foreach (var pair in errorBodyMap)
                {
                    gridCheck[ClmResult.Name, pair.Key].Value = pair.Value ? RESULT_ERROR : RESULT_SUCCESS;
                    gridCheck.Rows[pair.Key].DefaultCellStyle.ForeColor = pair.Value ? Color.Red : Color.Black;
                }

                Message.Information("チェック完了しました。");
            }
            catch (Exception ex)
            {
                Message.Error("整合性チェック実行に失敗しました。", ex);
            }
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            try
            {
                foreach (DataGridViewRow row in gridCheck.Rows)
                {
                    // Only results and colours are reset; the ticks are left as they are.
                    row.Cells[ClmResult.Name].Value = string.Empty;
                    row.DefaultCellStyle.ForeColor = Color.Black;
                }
                CmdCheckConsistency.Clear();
            }
            catch (Exception ex)
            {
                Message.Error("整合性チェッククリアに失敗しました。", ex);
            }
        }

        private void chkAllContrl_CheckedChanged(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in gridCheck.Rows)
            {
                // Overwrites every row's tick with the header state, discarding individually set
                // ticks.
                row.Cells[ClmCheck.Name].Value = chkAllContrl.Checked;
            }
        }

        /// <summary>
        /// 結果表示ボタンで結果一覧を開く
        /// </summary>
        private void gridCheck_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Ignores header clicks (row index -1) and clicks outside the result-button column.
            if (e.RowIndex < 0 || e.ColumnIndex != ClmButton.Index)
            {
                return;
            }
            // A blank result means the check has not been run or was cleared, so no window opens.
            if (string.IsNullOrEmpty(Convert.ToString(gridCheck[ClmResult.Name, e.RowIndex].Value)))
            {
                return;
            }
            try
            {
                // Each click opens a new non-modal window for that row's table name.
                var form = new FormCheckResult(Convert.ToString(gridCheck[ClmTable.Name, e.RowIndex].Value));
                form.Show();
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
                Message.Error("整合性チェック結果の表示に失敗しました。", ex);
            }
        }
    }
}
