/*
 * Closes, without saving, every open drawing that has a file on disk and that the project tree
 * maps to a page node; any other drawing is logged and left open. Init and Exit bracket the work,
 * and Exit sits in a finally block, so it runs on every path. Any exception stops the loop and is
 * logged, then shown to the user with its message.
 */
using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using System;
using System.IO;
using static Valrolio.Quavirel.Internal.AcException;
using Exception = System.Exception;
using IJEApp = EVNETO.Common.IJEApp;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Command
{
    /// <summary>
    /// 終了破棄 コマンドのエグゼキューター
    /// </summary>
    public class CmdCloseDiscardExecutor : BaseCommand
    {
        /// <summary>
        /// コマンド実行
        /// </summary>
        [CommandMethod("IJE", "AllCloseAndDiscard", CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                // If Init fails the command returns here, but the finally block still calls Exit.
                if (!Init())
                {
                    return;
                }

                foreach (Document document in Application.DocumentManager)
                {
                    // Documents whose Name is not an existing file path are skipped and stay open.
                    if (!File.Exists(document.Name)) { continue; }
                    var pn = IJEApp.SystemManager.Instance.ProjectTreeManager.GetPageNode(document);
                    
                    // A null page node means the project tree does not know this document, so it
                    // is logged at fatal level and left open while the loop continues.
                    if (pn is null)
                    {
                        // Elecページではない
                        // なにか対処が必要だが致命的なので落とす
                        IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Eleページではないものは閉じない[{0}]", document.Name);
                    }
                    else
                    {
                        IJEApp.SystemManager.Instance.LOGGER.DebugFormat("Ele図面を閉じる [{0}]", document.Name);
                        // Only page documents reach this call, one at a time, while the
                        // DocumentManager is being enumerated.
                        DocumentExtension.CloseAndDiscard(document);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here ends the whole loop, so documents not yet reached stay open.
                IJEApp.SystemManager.Instance.LOGGER.Fatal("図面一括終了", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "図面一括終了", ex.Message);
            }
            finally
            {
                Exit();
            }
        }
    }
}
