/*
 * Minimal command that prints one line to the active editor. It follows the shared command
 * pattern: Init, work inside try, a Fatal log plus an error dialog on any exception, and Exit in
 * finally.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using EVNETO.Common;
using Valrolio.Quavirel.Runtime;
using System;
using EVNETO.Common.IJEApp;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Command
{
    /// <summary>
    /// サンプル
    /// </summary>
    public class CmdSample : BaseCommand
    {
        /// <summary>
        /// コマンド実行
        /// </summary>
        [CommandMethod("IJE", "Sample", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                // Even on this early return the finally block runs, so Exit is called on every
                // path.
                if (!Init())
                    return;

                Document doc = Application.DocumentManager.MdiActiveDocument;
                Valrolio.Quavirel.EditorInput.Editor ed = doc.Editor;

                ed.WriteMessage("\nQUAVIREL Electrical サンプル実行");
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("サンプル", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "サンプル", ex.Message);
            }
            finally
            {
                Exit();
            }
        }
    }
}
