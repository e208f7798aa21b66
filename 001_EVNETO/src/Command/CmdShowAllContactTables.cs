/*
 * Shows contact tables for parent circuit symbols on the selected pages. OnCommand takes the
 * selected pages, rejecting an empty selection. Outside batch mode it asks for confirmation and
 * saves the open drawings, then hands the page ids to CmdUpdateXRefLinks.InternalExecute with
 * updateOnly false. The private InternalExecute queries parent symbols through a
 * ContactTableManager, groups them by page, and shows each page's tables within that page's
 * transaction. It then flags assigned symbols and reports the totals.
 */
using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Message = EVNETO.Common.Interaction.Message;
using Exception = System.Exception;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Command
{
    public class CmdShowAllContactTables : BaseCommand
    {

        //------------------------------------------
        //親回路シンボルを含む接点表を一括表示する
        //------------------------------------------
        [CommandMethod("IJE", "ShowAllContactTables", CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                // If Init fails the command ends, and Exit in the finally block still runs.
                if (!Init()) return;

                //アクティブなドキュメント
                var doc = Application.DocumentManager.MdiActiveDocument;

                //現在アクティブなワールド座標系
                var srcCs = doc.Editor.CurrentUserCoordinateSystem;

                //----------
                //現図または選択図
                //----------
                var pageIds = SystemManager.Instance.ProjectTreeManager.GetSelectedPages(IsBatch, null);
                // A null or empty page list stops the command with an error message before any
                // drawing is saved.
                if (pageIds == null || !pageIds.Any())
                {
                    Message.Error("対象の図面を選択してください。");
                    return;
                }
                // Only the numeric ids are passed on to the update step.
                var pageIdDataList = pageIds.Select(id => id.Id).ToList();

                // In batch mode the confirmation and the saving of open drawings are skipped.
                if (!IsBatch)
                {

                    //ユーザプロンプトの確認して「キャンセル」した場合は処理を終了する
                    if(!ProjectMenuCommandUtils.ConfirmFileOpened())
                    {
                        // When the confirmation is declined, the command stops before saving or
                        // updating anything.
                        SystemManager.Instance.LOGGER.Info("キャンセルボタン押下、接点表一括表示処理中断");
                        return;
                    }

                    //オープン中図面を保存
                    var count = BatchSaveUtils.SaveOpenedPagesInCurrentProject();
                    SystemManager.Instance.LOGGER.InfoFormat("オープン中図面保存 : count={0}", count);
                }

                //-------------------
                // 以下処理
                //-------------------
                doc.Editor.WriteMessage("\n接点表一括表示処理実行中...");

                //外部参照に対して接点表部分品を表示する
                CmdUpdateXRefLinks.InternalExecute(pageIdDataList, srcCs, updateOnly: false);

                // The finish message is written only when the update step returns without
                // throwing.
                doc.Editor.WriteMessage("\n接点表一括表示処理終了");
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("接点表一括表示", ex);
                // Exceptions are logged as fatal and shown with the command name.
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "接点表一括表示", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        //---------------------------
        // 内部処理
        //---------------------------
        /// <summary>
        /// 親シンボルを含む接点表を一括表示する
        /// </summary>
        /// <param name="pageIds">表示対象のページノードIDの一覧</param>
        /// <param name="cs">図面のワールド座標系</param>
        /// <returns>表示した接点表の件数</returns>
        private int InternalExecute(IEnumerable<long> pageIds, Matrix3d cs )
        {
            // The returned value is the total number of tables shown across all pages.
            SystemManager.Instance.LOGGER.InfoFormat("対象ページ数 = {0}", pageIds.Count());

            //RDB操作クラスを初期化
            var workDbPath = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
            var tableManager = new ContactTableManager(workDbPath);


            //親回路シンボルの一覧を取得
            var parentSymbols = tableManager.QueryAllParentSymbols(pageIds);

            // When there are no parent symbols the method returns 0 without opening any page.
            if (parentSymbols == null || parentSymbols.Count() == 0)
            {
                SystemManager.Instance.LOGGER.Info("親シンボル無し → 処理不要");
                return 0;
            }

            //ページ番号で集約
            var parentSymbolRecs = parentSymbols.SelectMany(group => group.GetRecords()).Where(rec => rec.IsParent);
            // The groups may contain non-parent records, so they are flattened and filtered again
            // before being grouped by page. The lookup's Contains then skips pages with no
            // parents.
            var parentRecGroupByPage = parentSymbolRecs.ToLookup(rec => rec.PageNodeId);

            SystemManager.Instance.LOGGER.InfoFormat("親回路シンボルを含む対象ページ数 = {0}", parentRecGroupByPage.Count());

            //図面ロック用トランザクションを生成（書込み待ち）
            int count = 0;
            int pageCount = 0;
            // Every page transaction from GetForAllPages is visited, but only pages present in the
            // lookup do any work.
            foreach (var pageTran in PageTransactionManager.GetForAllPages(workDbPath, PageNodeState.Dwg | PageNodeState.Layer | PageNodeState.Symbol))
            {
                long pageNodeId = pageTran.PageNodeId;

                //親回路シンボルを含むか？
                if(parentRecGroupByPage.Contains(pageNodeId))
                {
                    //接点表の様式種類
                    var styleType = WorkDbTool.GetStyleType(SystemManager.Instance.ProjectTreeManager.CurrentWorkDB, pageNodeId);

                    // handles is a lazy query over the lookup group, evaluated both for the log
                    // count and inside the page transaction.
                    var handles = parentRecGroupByPage[pageNodeId].Select(rec => rec.Handle);
                    SystemManager.Instance.LOGGER.InfoFormat("ページ中接点表更新 : pageId={0}, parentCount={1}",
                                                                        pageNodeId, handles.Count());

                    //様式線の接点表の様式の有無
                    tableManager.SetStyleOfContactTable(
                        pageTran.Page.StyleContactTable,
                        styleType.ContactTablePageType != (int)ContactTablePageType.None);


                    // cnt starts at -1, so the end log shows -1 if the lambda did not set it.
                    int cnt = -1;
                    //DWG RDB 書込み
                    pageTran.Execute((tran, db, _) =>
                    {
                        // The lambda's third argument, named _, is the page node id.
                        SystemManager.Instance.LOGGER.DebugFormat("PageNodeId={0}", _);
                        cnt = tableManager.ShowContactTables(tran, db, cs, _, handles);
                        // Only a positive count is added to the totals and counts the page; the
                        // lambda returns true only when at least one table was shown.
                        if(0 < cnt)
                        {
                            count += cnt;
                            pageCount++;
                            return true;
                        }
                        return false;
                    });

                    SystemManager.Instance.LOGGER.InfoFormat("ページ中接点表更新終了 : pageId={0}, count={1}",
                                                                        pageNodeId, cnt);
                }
            }


            //図面が扱う対応結線に使われた回路シンボルにフラグ設定
            tableManager.UpdateAssignedSymbols(workDbPath);

            // For example, 5 tables on 2 pages gives a message with 5 and a page count of 2.
            var msg = $"{count}件の接点表を表示／更新しました\n（対象ページ数：{pageCount}）";
            SystemManager.Instance.LOGGER.Info(msg);
            // A modal message box shows the totals before the count is returned.
            System.Windows.Forms.MessageBox.Show(msg);

            return count;
        }
    }
}
