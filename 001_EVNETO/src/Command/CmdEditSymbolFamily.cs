/*
 * Edits the attributes of one device across the whole project, starting from a symbol the user
 * picks in the current drawing. It first confirms and saves opened drawings, then takes a coil
 * tracker and a parent-child linker over every page id of the project. It loops on selection until
 * the pick resolves to a circuit or device symbol. That symbol's Tag and Location become the
 * filter for CmdEditMultiSymbols.InternalExecuteCommand. When the edit is applied, the linker runs
 * and the coils are re-evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.Report;
using EVNETO.PageObject;
using EVNETO.GUI;
using System.Windows.Forms;
using EVNETO.ProjectObject;
using System.IO;
using EVNETO.Cabinet;
using EVNETO.Common.IJEApp;
using EVNETO.Command.Helper;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Message = EVNETO.Common.Interaction.Message;
using Exception = System.Exception;

namespace EVNETO.Command
{
    class CmdEditSymbolFamily : PageCommand
    {
        [CommandMethod("IJE", "EditSymbolFamily", CommandFlags.Session | CommandFlags.UsePickSet)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;

                if (!ProjectMenuCommandUtils.ConfirmFileOpened())
                {
                    SystemManager.Instance.LOGGER.Info("キャンセルボタン押下、一括属性編集処理中断");
                    return;
                }

                // オープン中の図面を保存
                int saveCount = BatchSaveUtils.SaveOpenedPagesInCurrentProject();
                SystemManager.Instance.LOGGER.InfoFormat("オープン中図面保存 : count={0}", saveCount);

                var currentDocument = Application.DocumentManager.MdiActiveDocument;
                var currentEditor = currentDocument.Editor;
                CoilSymbolTracker tracker = null;
                tracker = CoilSymbolTracker.GetTracker(CoilSymbolTracker.EXECUTE_TYPE.ET_ALL);
                // 親子属性の連動準備
                var linker = new DeviceAttributeLinker(
                    SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path,
                    ProjectUtility.GetPageNodeIds(SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path));

                PageSymbol symbol = null;
                // The command carries CommandFlags.UsePickSet, so a selection made before the
                // command starts is available to this selector. MessageForAdding holds its prompt
                // text.
                UsePickOrPromptSelector sel = new UsePickOrPromptSelector(currentEditor);
                sel.MessageForAdding = "\nシンボルの選択:";
                // Repeats until the pick is usable. An empty or missing selection ends the
                // command, and Exit still runs from the finally block. A pick that yields no
                // object ids, a non-symbol, or a stretch circuit or Watari symbol shows a message
                // box and prompts again.
                while (true)
                {
                    SelectionSet resSet = sel.GetSelection();
                    if (resSet == null || resSet.Count == 0)
                    {
                        SystemManager.Instance.LOGGER.Error("オブジェクトが取得できませんでした。");
                        return;
                    }

                    SystemManager.Instance.LOGGER.Info("-- シンボル属性編集 -- BEGIN TRANSACTION --");
                    // 図面内の対象オブジェクトを取得してトランザクション内でダイアログを呼ぶ
                    bool discriminationSuccess = CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
                    {
                        var objIds = DwgInfoUtils.GetLockLayerObjectIDs(tran, resSet.GetObjectIds());
                        if (objIds.Count() < 1)
                        {
                            SystemManager.Instance.LOGGER.WarnFormat("選択したオブジェクトが取得できない（ロック画層？） : handle={0}", resSet.GetObjectIds()[0].Handle);
                            return false;
                        }

                        var factory = new PageObjectFactory(tran, db, pageId);
                        var objId = objIds[0];
                        symbol = factory.GetPageSymbol(objId);
                        if (symbol == null)
                        {
                            SystemManager.Instance.LOGGER.WarnFormat("選択したオブジェクトが取得できない（対象シンボル以外？） : handle={0}", objId.Handle);
                            return false;
                        }

                        // 伸縮回路シンボルまたは渡りシンボルを選択した場合
                        if (symbol is StretchCircuitSymbol || symbol is WatariSymbol)
                        {
                            return false;
                        }
                        return true;
                    });

                    if (discriminationSuccess)
                    {
                        // 回路シンボルまたは機器シンボルの時、ループを終了する。
                        break;
                    }
                    MessageBox.Show("回路シンボルまたは機器シンボルを選択してください。");
                }

                // Matching on both Tag and Location makes the dialog list every symbol that shares
                // the picked device's tag and location, on any page of the project.
                var condition = new Dictionary<ConditionColumn, IEnumerable<object>>()
                {
                    { ConditionColumn.Tag, new[] { symbol.Tag } },
                    { ConditionColumn.LocationNo, new[] { symbol.Location } }
                };

                // Shared with the multi-page command: it shows the dialog and writes the changes.
                // It returns false when nothing was applied, and then the linker and coil steps
                // are skipped.
                var res = CmdEditMultiSymbols.InternalExecuteCommand(condition);

                if (res)
                {
                    // 親子属性の連動処理
                    linker.ExecuteUpdate();
                    if (tracker != null)
                    {
                        // コイル接点の更新チェック
                        CoilContactsUpdater.ModifiedCoils = tracker.Evaluate(CoilSymbolTracker.EXECUTE_TYPE.ET_ALL);
                        if (CoilContactsUpdater.ModifiedCoils.Count > 0)
                        {
                            SystemManager.Instance.LOGGER.Info("コイル接点更新の必要有り");
                            CoilContactsUpdater.ExecuteCommand(currentDocument);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("一括属性編集", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "一括属性編集", ex.Message);
            }
            finally
            {
                Exit();
            }
        }
    }
}
