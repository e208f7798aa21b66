/*
 * Copies an existing page symbol, either once or continuously: the user picks a source symbol, and
 * an insert executor chosen by the symbol's runtime type name places a copy. In continuous mode
 * each copy just placed becomes the source of the next one. For executors that report IsWatari,
 * each placement runs inside its own outer transaction, which also links the inserted symbol to a
 * wire-number symbol taken from the modified segments and refreshes its wire number. A non-blank
 * error message rolls that transaction back and ends the loop. After each step without an error
 * the affected wires are refreshed. Once the loop ends, a tracker created before any placement
 * reports the back pages whose wiring must be rechecked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.PageObject;
using EVNETO.Command.Helper;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command
{
    /// <summary>
    /// シンボル複写配置コマンドクラス
    /// </summary>
    public class CmdCopySymbol : PageCommand
    {
        /// <summary>
        /// 参照元となるシンボルを選択
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="srcSymbol"></param>
        /// <returns></returns>
        private bool GetSourceSymbol(Document doc, Editor editor, out PageSymbol srcSymbol)
        {
            // 選択されているオブジェクトを取得する
            var selector = new UsePickOrPromptSelector(editor) { MessageForAdding = "\nシンボルの選択:" };
            // Returns false only when the selection itself is null, which the caller treats as an
            // abort; an empty selection returns true with a null symbol, so the caller prompts
            // again.
            var resSet = selector.GetSelection();
            if (resSet == null)
            {
                srcSymbol = null;
                return false;
            }
            if (resSet.Count == 0)
            {
                srcSymbol = null;
                return true;
            }

            // 画層ロックを除外した選択オブジェクト
            ObjectId[] objIds = null;
            PageSymbol resultSymbol = null;
            // 現在図面トランザクション実行
            var pageTransactionManager = PageTransactionManager.GetForCurrentPage(doc, this._pageInfo, false);
            // Both locals are written inside this read lambda and read after it returns; every
            // path returns true, and a null resultSymbol sends the caller back to the prompt.
            pageTransactionManager.ReadThrowOnError((Transaction tran, Database db, long pageId) =>
            {
                // 選択したオブジェクトのうち画層ロックされていないオブジェクトを所得する
                objIds = DwgInfoUtils.GetLockLayerObjectIDs(tran, resSet.GetObjectIds());
                // GetLockLayerObjectIDs keeps the selected ids that are not on locked layers; when
                // none remain, the first raw id's handle is logged and no symbol is returned.
                if (objIds.Count() < 1)
                {
                    IJEApp.SystemManager.Instance.LOGGER.WarnFormat("選択したオブジェクトが取得できない（ロック画層？） : handle={0}", resSet.GetObjectIds()[0].Handle);
                    resultSymbol = null;
                    return true;
                }

                // 選択オブジェクトからシンボルを取得する
                PageObjectFactory factory = new PageObjectFactory(tran, db, pageId);
                // Only the first remaining object is examined, even if several were selected; a
                // null result is logged and passed back unchanged.
                ObjectId id = objIds[0];
                resultSymbol = factory.GetPageSymbol(id);
                if (resultSymbol == null)
                {
                    IJEApp.SystemManager.Instance.LOGGER.WarnFormat("選択したオブジェクトが取得できない（対象シンボル以外？） : handle={0}", id.Handle);
                }
                return true;
            });

            srcSymbol = resultSymbol;
            return true;
        }

        private void OnExit()
        {
            this.Exit();
        }

        /// <summary>
        /// シンボル複写配置コマンド実行
        /// </summary>
        [CommandMethod("IJE", "CopySymbol", CommandFlags.UsePickSet)]
        public override void OnCommand()
        {
            try
            {
                // A failed Init ends the command here, but the finally block still runs OnExit.
                if (!this.Init())
                {
                    return;
                }

                // アクティブドキュメント・エディタ・データベース取得
                var doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                var editor = doc.Editor;

                // 画層ロック除外フィルターを生成
                var lockFilterDataList = DwgInfoUtils.GetLockLayersFilterString(doc.Database);

                // 裏情報配置記録作成
                WatariSymbolTracker watariTracker = WatariSymbolTracker.GetTracker(doc, this._pageInfo);

                // The lock-layer filter and the tracker are both created before any placement, and
                // the tracker is evaluated only after the loop ends.
                PageSymbol srcSymbol;
                SymbolInsertExecutor executor;

                // 参照元シンボル選択
                do
                {
                    // Repeats until a symbol is obtained: false aborts the whole command, while
                    // true with a null symbol (empty pick, only locked objects, or no symbol
                    // found) prompts again.
                    var result = this.GetSourceSymbol(doc, editor, out srcSymbol);
                    if (!result)
                    {
                        IJEApp.SystemManager.Instance.LOGGER.WarnFormat("複写配置コマンド処理中断");
                        return;
                    }
                } while (srcSymbol == null);

                // 配置処理実行クラスを取得
                executor = SymbolInsertExecutor.GetInsertExecutor(srcSymbol.GetType().Name, this._pageInfo);
                // Executors that refuse duplication end the command with a message box before
                // anything is placed.
                if (!executor.IsDuplicatable())
                {
                    IJEApp.SystemManager.Instance.LOGGER.WarnFormat("シンボル複写配置不可、処理終了：type={0}", srcSymbol.GetType().Name);
                    System.Windows.Forms.MessageBox.Show("複写配置対象外のシンボルです");
                    return;
                }
                // Copy mode is set once, before the loop, so every DoInsert call in this command
                // runs as a copy.
                executor.IsCopyMode = true;

                string errorMessage = null;
                // count only numbers the transaction log lines and advances only after a commit,
                // so for executors that are not watari it stays 1.
                int count = 1;
                SymbolInsertExecutor.SymbolInsertResult result1 = null;
                errorMessage = null;

                // 連続配置が終了するまでシンボル配置を繰り返す
                while (true)
                {
                    result1 = null;
                    errorMessage = null;
                    WatariSymbol watari = null;
                    // The outer transaction exists only for watari executors; otherwise the using
                    // statement receives null, which C# allows, and nothing is disposed.
                    using (var watariTran = executor.IsWatari() ? doc.TransactionManager.StartTransaction() : null)
                    {
                        IJEApp.SystemManager.Instance.LOGGER.InfoFormat("-- シンボル複写配置 -- BEGIN TRANSACTION ({0}) --", count);

                        // 配置前処理実行
                        if (!executor.BeforeInsert( doc , editor))
                        {
                            IJEApp.SystemManager.Instance.LOGGER.Warn("シンボル複写配置：前処理での処理終了");
                            // Leaving here disposes the outer transaction without Commit having
                            // been called.
                            break;
                        }

                        // UCSを現在図面の座標系で実行
                        using (new UCSReseter(editor))
                        {
                            // シンボル配置実行
                            result1 = executor.DoInsert(doc,editor,srcSymbol);
                        }

                        // キャンセル
                        if (!result1.IsOk)
                        {
                            // IsOk false is treated as the user cancelling attribute editing and
                            // ends the loop.
                            IJEApp.SystemManager.Instance.LOGGER.Info("シンボル複写配置：属性編集キャンセルによる処理終了");
                            break;
                        }

                        // 回線リストに登録が必要なシンボルの場合
                        if (executor.IsWatari())
                        {
                            // 現在図面トランザクション実行
                            CurrentPageTransaction.ExecuteThrowOnError((Transaction tran, Database db, long pageId) =>
                            {
                                // シンボルインスタンス取得
                                var factory = new PageObjectFactory(tran, db, pageId);
                                // The inserted symbol is reloaded from its handle in this
                                // transaction; if it is not a WatariSymbol, no link or wire-number
                                // update happens and errorMessage stays null.
                                watari = factory.GetPageSymbol(DwgInfoUtils.ToObjectId(db, result1.InsertedSymbolHandle)) as WatariSymbol;
                                if (watari == null)
                                {
                                    return true;
                                }

                                // 配線の端点のシンボルを取得する
                                WireNoSymbol wireNoSymbol = null;
                                // Takes the first modified segment that yields a wire-number
                                // symbol; later segments are not checked.
                                if ((result1.ModifiedSegments != null) && result1.ModifiedSegments.Any())
                                {
                                    foreach (Segment seg in result1.ModifiedSegments)
                                    {
                                        // 端点シンボルを取得
                                        wireNoSymbol = seg.GetWireNoSymbol(tran, db);
                                        if (wireNoSymbol != null)
                                        {
                                            break;
                                        }
                                    }
                                }

                                // 端点シンボルが取得できた場合
                                if (wireNoSymbol != null)
                                {
                                    // The link is saved only when such a symbol was found, but the
                                    // wire-number update below runs in both cases.
                                    watari.SetWireNoSymbol(tran, db, wireNoSymbol);
                                    watari.AppSave(tran, db);
                                }

                                // 線番更新 
                                errorMessage = WireNoUtils.UpdateWatariSymbolWireNo(tran, db, pageId, editor, watari);
                                return true;
                            });
                        }

                        // トランザクションが生成されていた場合
                        if (watariTran != null)
                        {
                            // 処理時にエラーが発生した場合
                            if (!string.IsNullOrWhiteSpace(errorMessage))
                            {
                                // A non-blank message from UpdateWatariSymbolWireNo aborts this
                                // pass's outer transaction and, through the check further down,
                                // ends the loop.
                                IJEApp.SystemManager.Instance.LOGGER.WarnFormat("線番情報更新不可、ロールバック実行 : handle={0}, msg={1}", result1.InsertedSymbolHandle, errorMessage);
                                watariTran.Abort();
                                IJEApp.SystemManager.Instance.LOGGER.WarnFormat("-- シンボル複写配置 -- ABORT TRANSACTION ({0}) --", count);
                            }
                            // エラーが発生してない場合
                            else
                            {
                                // Only a commit advances count.
                                watariTran.Commit();
                                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("-- シンボル複写配置 -- END TRANSACTION ({0}) --", count);
                                ++count;
                            }
                        }
                    }

                    // 更新した配線の情報更新
                    if (string.IsNullOrWhiteSpace(errorMessage))
                    {
                        // Wires to refresh are the watari symbol alone when one was found,
                        // otherwise the segments DoInsert modified; when those are null, nothing
                        // is refreshed.
                        var watariOrSegment = ((watari == null) ? (IEnumerable<WireElement>)result1.ModifiedSegments : new[] { watari });
                        if (watariOrSegment != null)
                        {
                            SymbolEditTool.UpdateWireInfos(doc, editor, this._pageInfo, watariOrSegment, lockFilterDataList);
                        }
                    }

                    // 配置終了指定押下もしくは、更新時にエラーが発生した場合
                    if ((result1.IsContinue == false) || (string.IsNullOrWhiteSpace(errorMessage) == false))
                    {
                        // The loop stops when the executor reports no continuation or when an
                        // error message was set; that error is shown once, after the loop.
                        IJEApp.SystemManager.Instance.LOGGER.InfoFormat("シンボル複写配置 : 配置終了");
                        break;
                    }
                    else
                    {
                        IJEApp.SystemManager.Instance.LOGGER.InfoFormat("シンボル複写配置 : 連続配置モード、処理続行");
                    }

                    // The copy just placed is reloaded from its handle and becomes the next
                    // source, so each copy is taken from the previous one rather than from the
                    // first pick.
                    PageSymbol nextSymbol = null;
                    CurrentPageTransaction.ExecuteThrowOnError((Transaction tran, Database db, long pageId) =>
                    {
                        PageObjectFactory factory = new PageObjectFactory(tran, db, pageId);
                        nextSymbol = factory.GetPageSymbol(DwgInfoUtils.ToObjectId(db, result1.InsertedSymbolHandle));
                        return true;
                    });

                    if (nextSymbol == null)
                    {
                        // If the inserted symbol cannot be reloaded, the loop ends with an error
                        // log and no message to the user.
                        IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("連続配置のための参照元シンボル取得失敗 : handle={0}", result1.InsertedSymbolHandle);
                        break;
                    }

                    srcSymbol = nextSymbol;
                }

                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    Message.Error(errorMessage);
                }

                // 配置・削除されたシンボルについて（裏図面への影響があるシンボルならば）該当する裏図面一覧を取得する。
                IEnumerable<string> backPageNames = watariTracker.Evaluate();
                if (backPageNames != null)
                {
                    IJEApp.SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                    // 裏図面の配線を確認・更新する。
                    ConnectedPageUpdater.ExecuteCommand(doc, backPageNames, null);
                }

            }
            catch (System.Exception e)
            {
                // Any exception is logged and shown to the user instead of propagating out of the
                // command.
                IJEApp.SystemManager.Instance.LOGGER.Fatal("シンボル複写配置", e);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "シンボル複写配置", e.Message);
            }
            finally
            {
                // Runs on every exit path, including the early returns inside the try block.
                this.OnExit();
            }
        }
    }
}
