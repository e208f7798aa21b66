/*
 * Lets the user resize device symbols one after another. Each round takes a selection from the
 * pick set or a prompt and resolves the first id returned by the lock-layer lookup to a PageSymbol
 * inside a page transaction. When that symbol is a ResizableDeviceSymbol, SymbolResizeExecutor
 * resizes it, horizontally for the duct symbol type and vertically otherwise. The loop ends only
 * when a selection comes back null or empty.
 */
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Colors;

using EVNETO.Common;
using EVNETO.Common.Page;
using EVNETO.Common.Interaction;
using EVNETO.Common.Utility;
using EVNETO.Common.IJEApp;
using EVNETO.Command.Helper;
using EVNETO.PageObject;
using System;
using System.Linq;
using Exception = System.Exception;

namespace EVNETO.Command
{
    class CmdResizeSymbol : PageCommand
    {
        //------------------------------------------------------------------------------
        // 選択したシンボルをリサイズするコマンド
        //------------------------------------------------------------------------------
        [CommandMethod("IJE", "ResizeSymbol", CommandFlags.UsePickSet)]
        public override void OnCommand()
        {
            try
            {
                // If Init fails nothing is selected, and Exit in the finally block still runs.
                if (!Init()) return;

                var doc = Application.DocumentManager.MdiActiveDocument;
                InternalExecute(doc);
            }
            catch (Exception ex)
            {
                // Exceptions are logged as fatal and reported with the command name, so they do
                // not propagate out of the command.
                SystemManager.Instance.LOGGER.Fatal("シンボルサイズ変更", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "シンボルサイズ変更", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        private void InternalExecute(Document doc)
        {
           
            var editor = doc.Editor;

            // The selector uses the pick set when there is one and otherwise prompts with the
            // given message.
            var selector = new UsePickOrPromptSelector(editor) { MessageForAdding = "\nシンボルの選択:" };

            // Each round handles one symbol; after a resize, or a pick that cannot be resized, the
            // user is asked again.
            while (true)
            {
                //-------------
                //オブジェクトを選択する
                //-------------
                var res = selector.GetSelection();
                // An empty or cancelled selection is the only way out of the loop.
                if (res == null || res.Count == 0)
                {
                    SystemManager.Instance.LOGGER.Warn("オブジェクトの選択無し、処理終了");
                    return;
                }

                // sym is reset every round, so a symbol from an earlier round is never resized
                // again.
                PageSymbol sym = null;

                //シンボルの取得
                CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageNodeId) =>
                {
                    //図面設定でロックされたレイヤのオブジェクトは取得しない
                    var lockedLayerIds = DwgInfoUtils.GetLockLayerObjectIDs(tran, res.GetObjectIds());
                    // Only the first returned id is used, even when several objects were selected.
                    if (0 < lockedLayerIds.Count())
                    {
                        var id = lockedLayerIds[0];
                        var factory = new PageObjectFactory(tran, db, pageNodeId);
                        sym = factory.GetPageSymbol(id);
                    }
                    else
                    {
                        //画層のロックまたはフリーズされていて該当オブジェクトが選択できない
                        SystemManager.Instance.LOGGER.WarnFormat("選択したオブジェクトが取得できない（ロック画層？） : handle={0}", res.GetObjectIds()[0].Handle);
                    }

                    // The lambda returns true whether or not a symbol was found; a missing symbol
                    // simply leaves sym null.
                    return true;
                });

                //--------------
                //リサイズ処理
                //--------------
                if (sym is ResizableDeviceSymbol symbol)
                {
                    // The duct check compares simple type names. A DuctDeviceSymbol gets
                    // Horizontal, and every other resizable symbol gets Vertical.
                    var executor = new EVNETO.Command.Helper.SymbolResizeExecutor(doc, _pageInfo);
                    executor.Resize(symbol, symbol.GetType().Name == typeof(EVNETO.PageObject.DuctDeviceSymbol).Name ? 
                        EVNETO.Command.Helper.SymbolResizeExecutor.eResizeType.Horizontal :
                        EVNETO.Command.Helper.SymbolResizeExecutor.eResizeType.Vertical);
                }

            }

        }
    }
}
