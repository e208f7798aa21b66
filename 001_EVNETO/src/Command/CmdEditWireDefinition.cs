/*
 * Implements an interactive command that copies wire-definition settings from one source wire or
 * wire-number symbol onto chosen target wires or wire-number symbols on the current page.
 * OnCommand snapshots a tracker before editing and evaluates it afterwards, so that connected
 * pages are refreshed only when it reports affected items. InternalExecuteCommand loops on source
 * selection and hands each valid source to EditWireDefinitionOnly. That method shows the settings
 * form, collects targets and rewrites each target's primary wire-number symbol inside one page
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.EditorInput;

using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using Exception = System.Exception;

namespace EVNETO.Command
{
    /// <summary>
    /// ワイヤー種別編集コマンド
    /// </summary>
    public class CmdEditWireDefinition : CmdSenbanBase
    {
        [CommandMethod("IJE", "EditWireDefinition", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                // Both the base and the local initialization must succeed; on failure the method
                // returns early, but the finally block still runs OnExit.
                if (!base.Init())
                    return;
                if (!Initialize())
                    return;

                // The tracker is created before any edit so its later Evaluate can compare against
                // the page as it was before the command changed it.
                var evaluator = Helper.WatariSymbolTracker.GetTracker(doc, _pageInfo);
                InternalExecuteCommand();
                // A null result means no connected-page update is needed; any non-null collection
                // is passed on to the updater.
                var senbans = evaluator.Evaluate();
                if (senbans != null)
                {
                    SystemManager.Instance.LOGGER.Info(@"裏図面更新チェックの必要有り");
                    Common.Page.ConnectedPageUpdater.ExecuteCommand(doc, null, senbans);
                }
            }
            catch (Exception e)
            {
                // Every exception is logged and shown to the user instead of propagating, so the
                // command ends quietly with OnExit still called.
                SystemManager.Instance.LOGGER.Fatal("ワイヤー種別編集", e);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "ワイヤー種別編集", e.Message);
            }
            finally
            {
                OnExit();
            }
        }

        private void InternalExecuteCommand()
        {
            // カレントUCS
            Matrix3d cs = ed.CurrentUserCoordinateSystem;

            // The loop repeats source selection until the user cancels or an edit call returns
            // true; any other prompt status just asks again.
            while (true)
            {
                PageObject.WireNoBaseSymbol baseSymbol = null;
                PromptStatus ret = SelectSegmentOrSenban(ref baseSymbol, true, "\nコピー元の配線あるいは線番を選択、もしくは右クリック:", false);
                // None counts as a right-click, which reaches the final branch with no segment and
                // no symbol and opens the form without a source.
                if (ret == PromptStatus.OK || ret == PromptStatus.None)
                {
                    if (selectedSegment != null)
                    {
                        // Only horizontal or vertical segments are accepted; an oblique pick
                        // prints a message and restarts selection.
                        if (selectedSegment.IsOblique())
                        {
                            ed.WriteMessage("水平または垂直の配線を選択して下さい。");
                            continue;
                        }
                        else
                        {
                            PageObject.WireNoSymbol selectedWireNo = null;
                            // The segment's wire-number symbol is looked up in a read-only
                            // transaction, and the lambda returns true to let it complete.
                            CurrentPageTransaction.ReadThrowOnError((tran, db0, pageId) =>
                            {
                                selectedWireNo = selectedSegment.GetWireNoSymbol(tran, db0);
                                return true;
                            });
                            SystemManager.Instance.LOGGER.DebugFormat("セグメント選択：線番シンボル有無={0}", selectedWireNo);

                            if (selectedWireNo != null)
                            {
                                if (EditWireDefinitionOnly(selectedWireNo, ed, cs))
                                    break;
                            }
                            else
                            {
                                // A segment without a wire-number symbol cannot serve as a source,
                                // so the user is told and the loop asks again.
                                System.Windows.Forms.MessageBox.Show("線番が配置されている配線を選択してください。");
                            }
                        }
                    }
                    else
                    {
                        // 線番シンボル選択
                        if (baseSymbol != null)
                        {
                            // If the picked symbol is not a WireNoSymbol, the cast yields null and
                            // the form is shown as in the right-click case.
                            if (EditWireDefinitionOnly(baseSymbol as PageObject.WireNoSymbol, ed, cs))
                                break;
                            else
                                continue;
                        }
                        else
                        {
                            if (EditWireDefinitionOnly(null, ed, cs))
                                break;
                        }
                    }
                }
                else
                {
                    // Statuses other than OK, None or cancel fall through and the loop prompts
                    // again.
                    if (Misc.IsCancel(ret))
                        break;
                }

            }
        }

        /// <summary>
        /// 単品（配線or線番選択時）のワイヤー種別編集処理
        /// </summary>
        private bool EditWireDefinitionOnly(PageObject.WireNoSymbol wireNo, Editor editor, Matrix3d cs)
        {
            // A null return means the form was cancelled, which ends the whole command by
            // returning true.
            var senbanFormInfo = FormWireDefinitionShow(wireNo);

            // 入力途中でキャンセルボタン押下
            if (senbanFormInfo == null)
            {
                // 終了
                OnExit();
                return true;
            }

            // Targets are requested repeatedly until at least one of them is actually updated;
            // cancelling this prompt also ends the command.
            while (true)
            {
                List<PageObject.WireNoSymbol> wireNoSymbols = null;
                var result = SelectMultiSegmentOrSenban(ref wireNoSymbols, "\nコピー先の配線あるいは線番を選択:");

                // 終了
                if (Misc.IsCancel(result))
                    return true;

                string errmsg = null;
                bool isUpdated = false;

                // All targets are processed in a single write transaction, so their updates commit
                // together.
                CurrentPageTransaction.ExecuteThrowOnError((tran, database, pageNodeId) =>
                {
                    SystemManager.Instance.LOGGER.InfoFormat("カレント図面ワイヤー種別編集: pageNodeId={0}", pageNodeId);
                    {
                        foreach (var w in wireNoSymbols)
                        {
                            SystemManager.Instance.LOGGER.InfoFormat("ワイヤー種別編集: type={0}", w.GetType().Name);
                            if (w != null)
                            {
                                // The target's own style overwrites the form's style, so the
                                // copied settings take on each target's appearance.
                                senbanFormInfo.Style = w.GetStyle();
                                var pageObjectFactory = new PageObject.PageObjectFactory(tran, database, pageNodeId);
                                // プライマリセグメントを取得
                                PageObject.Segment primarySegment = null;
                                var segments = pageObjectFactory.GetAllWireElements(database);
                                if (segments != null && segments.Any())
                                {
                                    // The primary segment is the wire segment linked to the target
                                    // symbol's handle; the update is applied through its
                                    // wire-number symbol.
                                    primarySegment = Command.Helper.PageWireUtils.GetPrimarySegment(tran, db, pageNodeId, segments, w.Handle);
                                    if (primarySegment == null)
                                    {
                                        SystemManager.Instance.LOGGER.ErrorFormat(
                                            "線番シンボルからのプライマリセグメントの取得に失敗 : wireNoHandle={0}", w.Handle);
                                    }
                                }
                                // A failed lookup only records an error message and skips this
                                // target; the remaining targets are still processed.
                                if (primarySegment == null)
                                {
                                    errmsg = "プライマリのセグメントの取得に失敗";
                                    SystemManager.Instance.LOGGER.Error(errmsg);
                                }
                                else
                                {
                                    // When the picked symbol is already the primary's symbol it is
                                    // used directly; otherwise the primary segment's own symbol is
                                    // fetched.
                                    var wireNoSymbol = (w.Handle == primarySegment.GetWireNoSymbolHandle())
                                        ? w
                                        : primarySegment.GetWireNoSymbol(tran, database);

                                    if (wireNoSymbol == null)
                                    {
                                        errmsg = "プライマリの線番シンボルの取得に失敗";
                                        SystemManager.Instance.LOGGER.Error(errmsg);
                                    }
                                    else
                                    {
                                        // Without overwrite, a target whose wire definition
                                        // already has a non-empty width is left unchanged; for
                                        // example, a width of "1.25" is skipped while "" is
                                        // updated.
                                        if (!senbanFormInfo.IsOverWrite && wireNoSymbol.GetWireDef().Width != "")
                                        {
                                            SystemManager.Instance.LOGGER.Info($"当該配線は線径が設定されているため更新しない。");
                                            
                                        }
                                        else
                                        {
                                            // 新規線番シンボル挿入
                                            var senban = InsertWireNo(tran, database, senbanFormInfo, cs, wireNoSymbol.GetPosition(), primarySegment);

                                            // IJEの新規線番情報を挿入する
                                            wireNoSymbol.CopyFrom(tran, db, senban, false);
                                            // The existing symbol keeps its handle and only
                                            // receives the new content; the temporary symbol is
                                            // then deleted and that deletion saved.
                                            wireNoSymbol.AppSave(tran, db);
                                            senban.Delete();
                                            senban.AppSave(tran, db);

                                            // プライマリ線番シンボルの参照先をコピーから新規線番シンボルに付け替え
                                            var replacedCount = Command.Helper.WireNoUtils.ReplaceWireNoForWireElements(
                                                tran, database, pageNodeId, ed, wireNoSymbol, null, primarySegment.Handle);

                                            // The log shows the picked symbol's handle next to the
                                            // temporary symbol's handle and the number of wire
                                            // elements re-pointed.
                                            SystemManager.Instance.LOGGER.InfoFormat("セグメント線番シンボル付け替え : handle={0}->{1}, count={2}",
                                                w.Handle, senban.Handle, replacedCount);

                                            // 線番コピーシンボルの場合、参照先および内容を新規線番シンボルに付け替え
                                            var cloneSymbols = EVNETO.Command.Helper.WireNoUtils.SelectCloneSymbols(tran, db, ed, wireNoSymbol.Handle);
                                            // Copy symbols that refer to the primary symbol get
                                            // the new content and reference, so copies elsewhere
                                            // stay consistent with it.
                                            if (cloneSymbols != null && cloneSymbols.Any())
                                            {
                                                var count = Command.Helper.WireNoUtils.ReplaceWireNoForClones(tran, db, wireNoSymbol, cloneSymbols);
                                                SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボルの内容・参照先更新 : wireNoSymbol={0}, numOfClones={1}",
                                                    senban.Handle, count);
                                            }

                                            // Setting this flag after any one successful update is
                                            // enough to end target selection after the
                                            // transaction.
                                            isUpdated = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    return true;
                });
                // If no target qualified, for example when every target already had a width and
                // overwrite was off, the user is told and asked for new targets.
                if (isUpdated)
                {
                    break;
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("ワイヤー種別が設定されていない配線がありませんでした。");
                }
            }

            // Returning false after an update sends control back to source selection in
            // InternalExecuteCommand instead of ending the command.
            return false;
        }

    }
}
