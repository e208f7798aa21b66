/*
 * Removes and resets all wire numbers on the current page only. After Init, FormDeleteSenban asks
 * about Kakutei entries. On OK the answer is inverted into isSkipKakutei and applied inside the
 * page's transaction through WireNoUtils. Any exception is logged and shown, and Exit always runs
 * from the finally block.
 */
using System;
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
using Message = EVNETO.Common.Interaction.Message;
using Exception = System.Exception;

namespace EVNETO.Command
{
    public class CmdDeleteSenban : PageCommand
    {
        [CommandMethod("IJE", "DeleteSenban", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;

                InternalExecute();
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("線番削除（ページ内全削除）", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "線番削除（ページ内全削除）", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        private void InternalExecute()
        {
            FormDeleteSenban formDeleteSenban = new FormDeleteSenban();
            DialogResult dlgRes = formDeleteSenban.ShowDialog();
            if (dlgRes != DialogResult.OK)
            {
                SystemManager.Instance.LOGGER.Info("一括線番削除ダイアログ ⇒ キャンセル");
                return;
            }

            var isSkipKakutei = !formDeleteSenban.IsDeleteKakutei();

            // The lambda returns true whatever count DeleteAndResetAllWireNo reports, so a page
            // with nothing to delete is treated like one where entries were removed.
            CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageNodeId) =>
            {
                WireNoUtils.DeleteAndResetAllWireNo(tran, db, pageNodeId, isSkipKakutei);
                return true;
            });
        }
    }
}
