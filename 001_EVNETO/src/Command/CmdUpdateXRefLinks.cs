/*
 * Refreshes cross-reference links and contact tables for the pages selected in the project tree.
 * OnCommand checks the selection and, outside batch mode, confirms open drawings and saves them.
 * It then runs the link update followed by InternalExecute, and lists any pages whose link update
 * failed. InternalExecute queries parent symbols for the given pages and groups them by page. For
 * each page that has any, it shows or updates contact tables inside that page's transaction and
 * returns the total number of tables handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Valrolio.Quavirel.Runtime;

using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Geometry;
using IJEApp = EVNETO.Common.IJEApp;
using Exception = System.Exception;

namespace EVNETO.Command
{
    /// <summary>
    /// XRefLink更新処理を実行するコマンド
    /// </summary>
    public class CmdUpdateXRefLinks : BaseCommand
    {
        #region コマンド実行

        /// <summary>
        /// OnCommand
        /// </summary>
        [CommandMethod("IJE", "UpdateXRefLinks", CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) { return; }

                Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                // 選択されたページを取得
                var allIds = IJEApp.SystemManager.Instance.ProjectTreeManager.GetSelectedPages(this.IsBatch, null);
                // A null or empty selection shows an error and returns; finally still runs Exit.
                if (allIds == null || !allIds.Any())
                {
                    Message.Error("対象の図面を選択してください。");
                    return;
                }
                List<long> pageIds = allIds.Select(id => id.Id).ToList();

                // In batch mode, the open-drawing confirmation and the save are skipped.
                if (!IsBatch)
                {
                    // オープン中の図面の確認
                    if (ProjectMenuCommandUtils.ConfirmFileOpened() == false)
                    {
                        IJEApp.SystemManager.Instance.LOGGER.Info("キャンセルボタン押下、XRefLink一括更新処理中断");
                        return;
                    }

                    // BOMDB上の図面を全て保存する
                    int saveCnt = BatchSaveUtils.SaveOpenedPagesInCurrentProject();
                    IJEApp.SystemManager.Instance.LOGGER.InfoFormat("オープン中図面保存 : count={0}", saveCnt);
                }

                doc.Editor.WriteMessage("\nXRefLink一括更新処理実行中...");
                {
                    IEnumerable<long> failedPageIds = null;
                    XRefAttributeManager.UpdateAllXRefLinks(pageIds, out failedPageIds);
                    // The link update runs before the contact table pass on the same page ids; the
                    // table count returned here is not used, and no summary box is shown.
                    InternalExecute(pageIds, doc.Editor.CurrentUserCoordinateSystem, updateOnly:true, showMsgBox:false);

                    if (failedPageIds != null && failedPageIds.Any())
                    {
                        ProjectMenuCommandUtils.ShowErrorDialogForPages("次のページのXREFLINK更新に失敗しました", failedPageIds);
                    }
                }
                doc.Editor.WriteMessage("\nXRefLink一括更新処理終了");
            }
            catch (Exception e)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("XRefLink更新処理", e);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "XRefLink更新処理", e.Message);
            }
            finally
            {
                this.Exit();
            }
        }

        /// <summary>
        /// XRefLink更新
        /// </summary>
        public static int InternalExecute(IEnumerable<long> pageIds, Matrix3d cs, bool updateOnly = true, bool showMsgBox = false)
        {
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("対象ページ数 = {0}", pageIds.Count());

            /*
             * 事前条件
             */
            // 親記号のグループを取得
            string projDbFilePath = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
            ContactTableManager tableManager = new ContactTableManager(projDbFilePath);
            tableManager.UpdateOnly = updateOnly;
            // With no parent symbol groups, the method returns 0 before any page is visited.
            var parentSymbolGroups = tableManager.QueryAllParentSymbols(pageIds);
            if ((parentSymbolGroups == null) || (parentSymbolGroups.Count() == 0))
            {
                IJEApp.SystemManager.Instance.LOGGER.Info("親シンボル無し → 処理不要");
                return 0;
            }

            // 親記号レコードを抽出する
            var parentSymbols = parentSymbolGroups.SelectMany(group => group.GetRecords())
                                                  .Where(rec => rec.IsParent);

            // ページID毎に記号をグループ化
            var parentSymbolMap = parentSymbols.ToLookup(rec => rec.PageNodeId);
            // Only records flagged IsParent are kept, and the lookup groups their handles by page
            // id, so pages without parent symbols are skipped in the loop below.
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("親回路シンボルを含む対象ページ数 = {0}", parentSymbolMap.Count());

            /*
             * 実行開始
             */
            // 親記号を含むページのみ、ページ単位で接点表を更新する

            int count = 0;
            int pageCount = 0;
            foreach (PageTransactionManager transMan in PageTransactionManager.GetForAllPages(projDbFilePath, 7))
            {
                long pageNodeId = transMan.PageNodeId;

                if (!parentSymbolMap.Contains(pageNodeId)) { continue;}

                var stypeType = ProjectObject.WorkDbTool.GetStyleType(IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB, pageNodeId);

                var handles = parentSymbolMap[pageNodeId].Select(rec => rec.Handle).ToList();
                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("ページ中接点表更新 : pageId={0}, parentCount={1}", pageNodeId, handles.Count());

                // The contact table style comes from the page, and the second argument is true
                // unless the page's style type is ContactTablePageType.None.
                tableManager.SetStyleOfContactTable(transMan.Page.StyleContactTable, stypeType.ContactTablePageType != (int)ProjectObject.ContactTablePageType.None);

                // cnt starts at -1, so the log after Execute shows -1 if the callback did not run
                // for this page.
                int cnt = -1;
                transMan.Execute((tran, db, id) =>
                {
                    IJEApp.SystemManager.Instance.LOGGER.DebugFormat("PageNodeId={0}", id);
                    cnt = tableManager.ShowContactTables(tran, db, cs,id, handles);
                    // Totals grow only for pages that produced tables. Pages with 3 and 0 tables
                    // give count 3 and pageCount 1, and the callback returns true only for the
                    // first.
                    if (cnt > 0)
                    {
                        count += cnt;
                        pageCount++;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                });

                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("ページ中接点表更新終了 : pageId={0}, count={1}", pageNodeId, cnt);
            }

            // Assigned symbols are updated once, after the page loop ends.
            tableManager.UpdateAssignedSymbols(projDbFilePath);

            if (showMsgBox)
            {
                // The summary box is shown only when showMsgBox is true; the returned count is the
                // same total either way.
                string msg = string.Format("{0}件の接点表を表示／更新しました\n（対象ページ数：{1}）", count, pageCount);
                IJEApp.SystemManager.Instance.LOGGER.Info(msg);
                System.Windows.Forms.MessageBox.Show(msg);
            }

            return count;
        }

        #endregion
    }
}
