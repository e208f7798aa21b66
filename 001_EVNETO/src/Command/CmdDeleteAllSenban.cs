/*
 * Removes and resets wire numbers on the project pages chosen in the tree. OnCommand gathers the
 * selection and, outside batch mode, confirms opened files. It then shows FormDeleteSenban and
 * passes the page ids and the dialog's choice to InternalExecute. InternalExecute runs one
 * transaction per page and collects the failures. The Batch subclass only sets IsBatch before
 * running the same flow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Cabinet;
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.GUI;
using EVNETO.ProjectObject;
using EVNETO.PageObject;
using EVNETO.Command.Helper;

using EVNETO.Common.IJEApp;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Message = EVNETO.Common.Interaction.Message;
using Exception = System.Exception;

namespace EVNETO.Command
{
    class CmdDeleteAllSenban : BaseCommand
    {
        [CommandMethod("IJE", "DeleteAllSenban", CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;

                Document currentDocument = Application.DocumentManager.MdiActiveDocument;

                // バッチ指定の有無で、プロジェクトのツリーで選択されているページ情報を取得する
                var pageNodeIds = SystemManager.Instance.ProjectTreeManager.GetSelectedPages(IsBatch);

                if (pageNodeIds == null || !pageNodeIds.Any())
                {
                    Message.Error("対象の図面を選択してください。");
                    return;
                }

                // Selection items are reduced to their long Id so they can be matched against
                // PageNodeId in InternalExecute.
                var pagesIds = pageNodeIds.Select(id => id.Id).ToList();

                // The opened-file confirmation is asked only outside batch mode. A cancel ends the
                // command with nothing changed.
                if (!IsBatch && !ProjectMenuCommandUtils.ConfirmFileOpened(pagesIds))
                {
                    SystemManager.Instance.LOGGER.Info("キャンセルボタン押下、一括線番削除処理中断");
                    return;
                }


                FormDeleteSenban formDeleteSenban = new FormDeleteSenban();
                DialogResult dlgRes = formDeleteSenban.ShowDialog();
                if (dlgRes != DialogResult.OK)
                {
                    SystemManager.Instance.LOGGER.Info("一括線番削除ダイアログ ⇒ キャンセル");
                    return;
                }

                // 線番削除中のメッセージをコマンド入力行へ表示する。
                currentDocument.Editor.WriteMessage("\n一括線番削除処理実行中...");

                IEnumerable<long> failList = null;
                // The dialog answer is inverted. When IsDeleteKakutei is false, skipKakutei is
                // true, and that same value goes to every page.
                var skipKakutei = !formDeleteSenban.IsDeleteKakutei();
                InternalExecute(skipKakutei, pagesIds, out failList);

                // failList is null when every page succeeded, so the null test has to come before
                // Any.
                if (failList != null && failList.Any())
                {
                    ProjectMenuCommandUtils.ShowErrorDialogForPages("次のページの一括線番削除に失敗しました", failList);
                }

                // 線番削除終了のメッセージをコマンド入力行へ表示する。
                currentDocument.Editor.WriteMessage("\n一括線番削除処理終了");
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("一括線番削除（プロジェクト内）", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "一括線番削除（プロジェクト内）", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        /// <summary>
        /// Returns the number of pages that ran without an exception and hands back the failed ids,
        /// or null when none failed. Only pages that both carry the flag and are in
        /// targetPageNodeIds are touched. Example: targets are {1, 2, 5}, flagged pages are {1, 2,
        /// 3} and page 2 throws. The result is 1, the failures are [2], page 3 is skipped, and page
        /// 5 is never visited or reported.
        /// </summary>
        private int InternalExecute(bool skipKakutei, IEnumerable<long> targetPageNodeIds, out IEnumerable<long> failedPageNodeIds)
        {
            var projectPath = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;

            // 全ページコマンド処理実行マネージャを作成。全ページから、作画電力フラグがONのページを抽出する。
            var pageTransactionManagers = PageTransactionManager.GetForAllPages(projectPath, FlagBitInProject.SakugaDenryoku);

            // 処理成功カウンタ
            var successCount = 0;

            // エラーページIDリスト
            var errPageNodeIds = new List<long>();

            foreach (var ptm in pageTransactionManagers)
            {
                var pageNodeId = ptm.PageNodeId;

                // Contains scans the target ids once for every flagged page.
                if (!targetPageNodeIds.Contains(pageNodeId))
                {
                    SystemManager.Instance.LOGGER.InfoFormat("削除対象外のページため処理不要、スキップ : pageNodeId={0}", pageNodeId);
                    continue;
                }

                try
                {
                    SystemManager.Instance.LOGGER.DebugFormat("一括線番削除処理実行 : pageNodeId={0}", pageNodeId);

                    // Errors surface as exceptions, and the catch below records the page as failed
                    // so the loop goes on to the next page. The lambda returns true only when at
                    // least one wire number was deleted: a count of 3 gives true, 0 gives false.
                    ptm.ExecuteThrowOnError((tran, db, pageId) =>
                    {
                        int deleteCntWithWireNo = WireNoUtils.DeleteAndResetAllWireNo(tran, db, pageId, skipKakutei);
                        return (0 < deleteCntWithWireNo);
                    });
                    successCount++;
                }
                catch (Exception ex)
                {
                    SystemManager.Instance.LOGGER.Error(String.Format("一括線番削除処理中にエラー、処理スキップ : pageNodeId={0}", pageNodeId), ex);
                    errPageNodeIds.Add(pageNodeId);
                    continue;
                }
            }

            failedPageNodeIds = errPageNodeIds.Any() ? errPageNodeIds : null;
            SystemManager.Instance.LOGGER.InfoFormat("一括線番削除処理 -- END -- : 処理ページ数={0}, 失敗={1}", successCount, errPageNodeIds.Count());
            return successCount;
        }
    }

    /// <summary>
    /// Runs the same flow with IsBatch set to true first. This changes the selection source and
    /// skips the opened-file confirmation.
    /// </summary>
    class CmdDeleteAllSenbanBatch : CmdDeleteAllSenban
    {
        [CommandMethod("IJE", "DeleteAllSenbanBatch", CommandFlags.Session)]
        public override void OnCommand()
        {
            IsBatch = true;
            base.OnCommand();
        }
    }
}
