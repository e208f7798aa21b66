/*
 * Toggles the visibility of the page's "Hole" layer in a single command. OnCommand initialises the
 * page command, runs the switch inside the current page's transaction and logs the outcome. Errors
 * are logged as fatal and shown to the user, and Exit always runs from the finally block.
 */
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using System;
using IJEApp = EVNETO.Common.IJEApp;
using Exception = System.Exception;

namespace EVNETO.Command
{
    /// <summary>
    /// ページの取付穴レイヤの表示・非表示をトグルする
    /// </summary>
    /// <remarks>
    /// 巨大図面を使う場面が多く、不要な表示要素を取り除くことでコマンド実行時の安定性や速度を上げることを期待したもの。
    /// </remarks>
    class CmdSwitchHoleVisibility : EVNETO.Common.Page.PageCommand
    {
        #region コマンド実行

        [CommandMethod("IJE", "SwitchHoleVisibility", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                // A false Init returns early, but finally still calls Exit.
                if (!Init()) { return; }

                InternalExecute();
            }
            catch (Exception e)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("取付穴表示切替", e);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "取付穴表示切替", e.Message);   
            }
            finally
            {
                Exit();
            }
        }

        #endregion

        #region 表示切替

        /// <summary>
        /// 図面上の取付穴レイヤの表示・非表示を切り替え
        /// </summary>
        private void InternalExecute()
        {
            bool changed = false;
            // The lambda copies the switch result into changed before returning it, so the log
            // line below can report it after the transaction call returns.
            this.CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageNodeId) =>
            {
                changed = DwgInfoUtils.SwitchLayerVisibility(tran, db, "Hole", true);
                return changed;
            });

            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("取付穴画層表示切替結果 : changed={0}", changed);
        }

        #endregion
    }
}
