/*
 * Updates drawings connected to the current page from a command that runs in session context with
 * no history and no undo marker. OnCommand reads one string argument from the command line and
 * passes it to ConnectedPageUpdater.GetUpdater along with the active document and the current
 * page; when no updater comes back, there is nothing to update. Otherwise the project's open pages
 * are saved first and the connected pages are updated afterwards. A negative count shows the
 * returned message and undoes one step.
 */
using System;
using System.Text;

using Valrolio.Quavirel.Runtime;

using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.ApplicationServices;
using System.Windows.Forms;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using IJEApp = EVNETO.Common.IJEApp;
using Message = EVNETO.Common.Interaction.Message;
using Exception = System.Exception;

namespace EVNETO.Command
{
    /// <summary>
    /// 接続先の図面を更新するコマンド
    /// </summary>
    public class CmdUpdateConnectedPages : BaseCommand
    {
        #region Private method

        private static string GetArgument()
        {
            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            // Reads the argument with an empty prompt; any status other than OK yields null, which
            // is still logged and passed on.
            PromptResult pr = ed.GetString("");
            if (pr.Status != PromptStatus.OK) { return null; }
            return pr.StringResult;
        }

        #endregion

        #region コマンド実行

        [CommandMethod("IJE", "UpdateConnectedPages", CommandFlags.Session | CommandFlags.NoHistory | CommandFlags.NoUndoMarker)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) { return; }

                /*
                 * 引数チェック（コマンド完了時の処理を受け取る）
                 */
                string arg = GetArgument();
                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("引数 : {0}", arg);
                this.ExecuteInternal(arg);
            }
            catch (Exception e)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("他ページ情報更新", e);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "他ページ情報更新", e.Message);
            }
            finally
            {
                this.Exit();
            }
        }

        #endregion

        #region Private method

        private void ExecuteInternal(string arg)
        {
            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            EVNETO.ProjectObject.PageNode pageNode = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentPage();
            ConnectedPageUpdater updater = ConnectedPageUpdater.GetUpdater(doc, pageNode, arg);
            // A null updater is logged with the page id and ends the command before any save or
            // update.
            if (updater == null)
            {
                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル無し、処理不要 : pageId={0}", pageNode.Id.Id);
                return;
            }

            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("接続先図面更新処理開始");

            // BOMDB上の図面を全て保存する
            int saveCnt = BatchSaveUtils.SaveOpenedPagesInCurrentProject();
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("オープン中図面保存 : count={0}", saveCnt);

            /*
             * 他図面更新
             */
            string msg = null;
            // UpdateConnectedPages signals failure with a negative count and fills msg through the
            // ref parameter; otherwise the count is logged as the number of pages updated.
            int count = updater.UpdateConnectedPages(ref msg);

            if (count < 0)
            {
                IJEApp.SystemManager.Instance.LOGGER.WarnFormat("更新処理不可 : msg={0}", msg);

                MessageBox.Show(msg);

                IJEApp.SystemManager.Instance.LOGGER.Warn("処理キャンセル、ロールバック実行");
                // On failure, the message is shown and then ".UNDO 1 " is sent to the active
                // document to roll back one step.
                doc.SendStringToExecute(".UNDO 1 ", true, false, false);
                return;
            }

            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("接続した他図面の更新実行 : count={0}", count);
        }

        #endregion
    }
}
