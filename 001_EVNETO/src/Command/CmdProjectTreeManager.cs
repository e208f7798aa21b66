/*
 * Opens the project tree view from a command: after Init succeeds, it asks the shared project tree
 * manager to show the tree. Any exception is logged as fatal and reported to the user in a dialog.
 * Exit runs from the finally block whether Init failed, the tree was shown or an error was caught.
 */
using System;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Geometry;

using EVNETO.Common;
using EVNETO.Common.SQLite;
using EVNETO.Common.Interaction;
using IJEApp = EVNETO.Common.IJEApp;
using Exception = System.Exception;

namespace EVNETO.Command
{
    /// <summary>
    /// プロジェクトツリー管理コマンド
    /// </summary>
    public class CmdProjectTreeManager : BaseCommand
    {
        #region コマンド実行

        /// <summary>
        /// プロジェクトツリーを表示する
        /// </summary>
        [CommandMethod("IJE", "ProjectTreeManager", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                // When Init returns false, the return still passes through finally, so Exit runs.
                if (!Init()) { return; }
                EVNETO.ProjectObject.ProjectTreeManager proM = IJEApp.SystemManager.Instance.ProjectTreeManager;
                proM.ShowProjectTree();
            }
            catch (Exception e)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("プロジェクトツリー管理", e);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "プロジェクトツリー管理", e.Message);
            }
            finally
            {
                this.Exit();
            }
        }

        #endregion
    }
}
