/*
 * Updates coil contacts on the current page. CoilContactsUpdater returns no updater when the page
 * has no coil symbols, and then the command stops. Otherwise the open drawings are saved and a
 * Yes/No prompt is attached for syncing the main-contact symbols. UpdateCoilContacts then runs,
 * and a negative result shows its error text and sends an UNDO of one step to the document.
 */
using System;
using System.Windows.Forms;
using Valrolio.Quavirel.Runtime;

using EVNETO.Common;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;
using Message = EVNETO.Common.Interaction.Message;
using Exception = System.Exception;

namespace EVNETO.Command
{
    public class CmdUpdateCoilContacts : BaseCommand
    {
        [CommandMethod("IJE", "UpdateCoilContacts", CommandFlags.Session | CommandFlags.NoHistory | CommandFlags.NoUndoMarker)]
        public override void OnCommand()
        {
            try
            {
                // If Init fails the command ends, and Exit in the finally block still runs.
                if (!Init()) return;

                ExecuteInternal();
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("コイル接点更新", ex);
                // Exceptions are logged as fatal and shown with the command name.
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "コイル接点更新", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        private void ExecuteInternal()
        {
            //初期化
            var doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            //アクティブなページノードを取得
            var currentPage = SystemManager.Instance.ProjectTreeManager.CurrentPage();

            //------------------
            //コイル接点更新
            //------------------
            var updater = CoilContactsUpdater.GetUpdater(doc, currentPage, SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path);
            // A null updater means there are no coil symbols on this page, so the command returns
            // before any drawing is saved.
            if (updater == null)
            {
                SystemManager.Instance.LOGGER.InfoFormat("コイルシンボル無し、処理不要 : pageId={0}", currentPage.Id.Id);
                return;
            }

            SystemManager.Instance.LOGGER.InfoFormat("コイル接点更新処理開始");

            //オープン中図面を保存
            var count = BatchSaveUtils.SaveOpenedPagesInCurrentProject();
            // The open drawings are saved before the update begins.
            SystemManager.Instance.LOGGER.InfoFormat("オープン中図面保存 : count={0}", count);

            //--------------
            //更新処理を実行
            //--------------

            //主接点側も反映しますか？の問い合わせ関数を指定
            updater.ConfirmSyncMSSymbol += Updater_ConfirmSyncMSSymbol;

            // errMsg is filled in through the ref parameter, and it is read only when the count is
            // negative.
            string errMsg = null;

            var cnt =  updater.UpdateCoilContacts(ref errMsg);
            // A negative count signals failure; zero or more is the number of updates, which is
            // only logged.
            if(cnt < 0)
            {
                SystemManager.Instance.LOGGER.WarnFormat("更新処理不可 : msg={0}", errMsg);
                MessageBox.Show(errMsg);

                SystemManager.Instance.LOGGER.Warn("処理キャンセル、ロールバック実行");
                // The UNDO string is queued to the document's command line to roll back one step
                // after the failure message is shown.
                doc.SendStringToExecute(".UNDO 1 ", true, false, false);
                return;
            }

            SystemManager.Instance.LOGGER.InfoFormat("コイル接点更新 : count={0}", cnt);

            return;
        }

        //主接点側も反映しますか？の問い合わせ
        private bool Updater_ConfirmSyncMSSymbol()
        {
            // The handler returns true only when the user answers Yes to syncing the main-contact
            // side.
            return Message.YesNo("主接点側も反映しますか？") == DialogResult.Yes;
        }

    }
}
