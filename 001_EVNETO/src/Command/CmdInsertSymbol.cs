/*
 * Runs the symbol placement command. A dialog picks a symbol drawing, and a separate database read
 * of that drawing yields a class name. SymbolInsertExecutor, chosen by that name, then places
 * symbols in a loop, either fresh from the drawing or duplicated from the symbol placed last.
 * Watari placements run inside their own transaction, so a failed wire-number update can roll that
 * placement back. After the loop, the watari tracker reports which connected pages need updating.
 * UCS and OSMODE are restored and the command exits through finally; when the dialog is not
 * confirmed, an idle handler may open the symbol editing drawing instead.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.Ini;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.GUI;
using EVNETO.PageObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;
using EI = EVNETO.Common.Interaction;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Command
{
    /// <summary>
    /// シンボル配置クラス
    /// </summary>
    class CmdInsertSymbol : PageCommand
    {
        /// <summary>
        /// シンボル編集用dwg名
        /// dwgが編集用フォルダに存在しなければコマンドを終了する
        /// </summary>
        public string EditSymbolPath { get; set; } = null;

        /// <summary>
        /// Shows the symbol insert dialog and returns its SymbolPath on OK, or null otherwise;
        /// OnCommand treats null as "no symbol chosen".
        /// </summary>
        private string GetSymbolBlockPath()
        {
            FormInsertSymbol fis = new FormInsertSymbol();
            DialogResult result = fis.ShowDialog();
            // Copied before the result check so that OnIdle still has the editing drawing path
            // when the dialog closes without OK.
            this.EditSymbolPath = fis.EditSymbolPath;
            if (result != DialogResult.OK) return null;

            return fis.SymbolPath;
        }

        /// <summary>
        /// 指定のシンボルブロックのdwgXData辞書から、
        /// ブロック参照オブジェクトの配置クラス名を取得する。
        /// </summary>
        /// <param name="blockPath"></param>
        /// <returns></returns>
        private string ReadSymbolDwgType(string blockPath)
        {
            // Stays null when the dictionary is missing or any read fails, so callers get null for
            // every failure rather than an exception.
            string className = null;
            // A separate Database, disposed at the end of this using block, holds the symbol
            // drawing only for this read and leaves the active drawing untouched.
            using (Database db = new Database(false, true))
            {
                try
                {
                    // A file that cannot be read throws here; the outer catch logs it and
                    // className stays null.
                    db.ReadDwgFile(blockPath, FileShare.Read, true, "");

                    // XData辞書取得
                    try
                    {
                        PageSymbolXDataIO xDataIO = DwgDictionaryUtils.LoadPageSymbolDictionary(db);
                        if (xDataIO != null)
                        {
                            // The app name stored in the symbol dictionary is the class name that
                            // GetInsertExecutor uses to pick the placement strategy.
                            className = xDataIO.GetAppName();
                        }
                        else
                        {
                            SystemManager.Instance.LOGGER.ErrorFormat("シンボルdwgファイル解読失敗 : blockPath={0}", blockPath);
                        }
                    }
                    catch (System.Exception)
                    {
                        // Rethrown to the outer catch, which logs it and lets the method return
                        // null.
                        throw;
                    }
                }
                catch (System.Exception ex)
                {
                    SystemManager.Instance.LOGGER.Error("シンボルdwgファイルからのクラス名取得失敗", ex);
                }
            }
            return className;
        }

        /// <summary>
        /// 終了処理 
        /// </summary>
        private void OnExit()
        {
            this.Exit();
        }

        /// <summary>
        /// シンボル配置クラス
        /// </summary>
        [CommandMethod("IJE", "InsertSymbol", CommandFlags.Modal)]
        public override void OnCommand()
        {
            // ページトランザクション開始用ドキュメント
            Document doc = Application.DocumentManager.MdiActiveDocument;

            // コマンド終了・異常終了のてもUCSはリセットする
            UCSReseter currentUCS = new UCSReseter(doc.Editor);

            // OSMODEを一時的に変更（「一時的に」というのはDisposeで元に戻す）
            TemporaryOSMODE currentOsMode = new TemporaryOSMODE(0);

            // Every return inside this try still passes through finally, so UCS and OSMODE are
            // restored and Exit runs on cancellation, on errors and on a normal end alike.
            try
            {
                if (!Init())
                {
                    return;
                }

                /* 共通処理：シンボル配置データ定義 */
                // シンボル図面パスを取得（シンボル挿入ダイアログを起動する）
                string symbolDwg = GetSymbolBlockPath();
                // Null means the dialog was not confirmed; the idle handler is registered so that,
                // after this command ends, the symbol editing drawing can be opened if its file
                // exists.
                if (symbolDwg == null)
                {
                    // 図面未選択時は、コマンドを継続する
                    AppIdleManager.Instance.Regist(this.OnIdle);
                    SystemManager.Instance.LOGGER.Warn("配置シンボル選択結果が空：処理終了");
                    return;
                }

                // 渡り図面追跡機能のトラッカー取得
                WatariSymbolTracker watariTracker = WatariSymbolTracker.GetTracker(doc, this._pageInfo);
                
                // エディタ（図面に対する入出力を提供するクラス）
                Editor ed = doc.Editor;

                // 編集対象ページのロックレイヤ情報取得
                IEnumerable<TypedValue> filterValues = null;
                // Lock-layer filter values are read once before the loop and reused by every
                // line-colour update below.
                CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
                {
                    filterValues = DwgInfoUtils.GetLockLayersFilterString(db);
                    return true;
                });

                // シンボルブロックを読み込んでdwgXData辞書のテーブルを読込
                string blockClassName = ReadSymbolDwgType(symbolDwg);
                // Null covers both a missing symbol dictionary and any read error in
                // ReadSymbolDwgType; both stop the command with a message.
                if (blockClassName == null)
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("シンボルdwgファイルの読み込み失敗（ファイル不正）、処理終了 : file={0}", symbolDwg);
                    MessageBox.Show("シンボルdwgファイル読み込み失敗\nシンボルdwgファイルの不正あるいは使用中の可能性があります。");
                    return;
                }

                // DWG保存クラスから各情報を取得
                // blockClassNameより通常配置、流用配置を判別、
                // ゾーン指定などの文字列配置コマンド（なぜかWatariSymbol）を判別
                SymbolInsertExecutor ie = SymbolInsertExecutor.GetInsertExecutor(blockClassName, _pageInfo);


                /* シンボルの連続配置に関する処理 */
                PageSymbol srcSymbol = null;  // 配置したシンボルの参照元配置
                // Declared outside the loop so that the last pass's wire-number error is still
                // available for the message after the loop.
                string errorMessage = null; // シンボル配置エラー発生時のメッセージ

                // for文の最後に条件を書くよりも、条件に応じてbreakさせる方が良さそうなのでwhile(true)にしている
                int seq = 1; // トランザクションデバッグ用
                // Each pass places one symbol. The loop ends when the result does not ask to
                // continue or a wire-number error occurs, and the method returns when BeforeInsert
                // fails.
                while (true)
                {
                    SymbolInsertExecutor.SymbolInsertResult result = null;  // 配置とその処理結果を取得
                    errorMessage = null;

                    // シンボル配置前処理
                    if (!ie.BeforeInsert(doc, ed))
                    {
                        SystemManager.Instance.LOGGER.Warn("シンボル配置：前処理での処理終了");
                        return;
                    }

                    // Reset on each pass so that a watari symbol from an earlier placement is not
                    // reused for this pass's line-colour update.
                    WatariSymbol watari = null;
                    // Only watari placements get their own transaction; for other kinds insertTran
                    // is null, the using block disposes nothing, and the commit-or-abort step
                    // below is skipped.
                    using (Transaction insertTran = (ie.IsWatari() ? doc.TransactionManager.StartTransaction() : null))
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("-- シンボル配置 -- BEGIN TRANSACTION ({0}) --", seq);

                        // From the second pass on, srcSymbol holds the symbol placed last time;
                        // executors that allow duplication copy it, and the others insert from
                        // symbolDwg again with srcSymbol passed along.
                        if (srcSymbol != null && ie.IsDuplicatable())
                        {
                            result = ie.DoInsert(doc, ed, srcSymbol);  // srcSymbolから複製して配置
                        }
                        else
                        {
                            result = ie.DoInsert(doc, ed, symbolDwg, srcSymbol);  // symbolDwgから配置
                        }

                        // ユーザによる配置キャンセル時
                        if (!result.IsOk)
                        {
                            // A result that is not OK skips the wire-number update; its IsContinue
                            // value still decides below whether the loop goes on.
                            SystemManager.Instance.LOGGER.Info("シンボル配置：属性編集キャンセルによる処理終了");
                        }
                        else
                        {
                            if (result.IsOk)
                            {
                                // 渡り図面の配置時は線番情報を更新する
                                if (ie.IsWatari())
                                {
                                    CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
                                    {
                                        PageObjectFactory factory = new PageObjectFactory(tran, db, pageId);

                                        // 渡り図面の線番情報を更新 
                                        watari = factory.GetPageSymbol(DwgInfoUtils.ToObjectId(db, result.InsertedSymbolHandle)) as WatariSymbol;
                                        // If the placed object is not a WatariSymbol, nothing is
                                        // updated and watari stays null, so the line-colour update
                                        // falls back to the modified segments.
                                        if (watari == null) return true;
                                            

                                        // シンボル参照に線番をくっつける（分岐シンボル・T字シンボルは省く）
                                        WireNoSymbol symbol = null;
                                        // The first modified segment that yields a wire-number
                                        // symbol wins; e.g. with segments A (none) and B (has
                                        // one), B's symbol is attached and later segments are not
                                        // checked.
                                        if (result.ModifiedSegments != null && result.ModifiedSegments.Any())
                                        {
                                              foreach (Segment seg in result.ModifiedSegments)
                                              {
                                                  symbol = seg.GetWireNoSymbol(tran, db);
                                                  if (symbol != null) break;
                                              }
                                        }
                                        if (symbol != null)
                                        {
                                            watari.SetWireNoSymbol(tran, db, symbol);
                                            watari.AppSave(tran, db);
                                        }

                                        // A non-empty message means the wire number could not be
                                        // updated; it both aborts insertTran below and ends the
                                        // loop.
                                        errorMessage = WireNoUtils.UpdateWatariSymbolWireNo(
                                                                         tran, db, pageId, ed,
                                                                         watari);	// 配置されたWatariSymbol

                                        return true;
                                    });
                                }
                            }
                        }

                        if (insertTran != null)
                        {
                            // エラーメッセージが存在する場合はロールバック実行
                            if (!string.IsNullOrWhiteSpace(errorMessage))
                            {
                                SystemManager.Instance.LOGGER.WarnFormat("線番情報更新不可、ロールバック実行 : handle={0}, msg={1}", result.InsertedSymbolHandle, errorMessage);
                                // Aborting discards the changes made under insertTran in this
                                // pass.
                                insertTran.Abort();
                                SystemManager.Instance.LOGGER.WarnFormat("-- シンボル配置 -- ABORT TRANSACTION ({0}) --", seq);
                            }
                            else
                            {
                                insertTran.Commit();
                                SystemManager.Instance.LOGGER.InfoFormat("-- シンボル配置 -- END TRANSACTION ({0}) --", seq);
                                // seq counts only committed watari placements and is used only in
                                // these log lines.
                                seq++;
                            }
                        }
                    }

                    // 線色の更新
                    if(string.IsNullOrWhiteSpace(errorMessage))
                    {
                        // 渡り図面であれば、渡り図面を指定する
                        IEnumerable<WireElement> modified;
                        // Watari placements refresh line colours from the watari symbol itself;
                        // all other placements use the segments the executor reported as modified.
                        if (watari == null)
                            modified = result.ModifiedSegments;
                        else
                            modified = new WatariSymbol[] { watari };

                        if (modified != null && modified.Count() > 0)
                            SymbolEditTool.UpdateWireInfos(doc, ed, this._pageInfo, modified, filterValues);
                    }

                    // 配置を継続して行うか判定
                    if (!result.IsContinue || !string.IsNullOrWhiteSpace(errorMessage))
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("シンボル配置 : 配置終了");
                        break;
                    }
                    SystemManager.Instance.LOGGER.InfoFormat("シンボル配置 : 連続配置モード、処理続行");

                    // 連続配置の場合、連続配置元をセット
                    if (!string.IsNullOrEmpty(result.InsertedSymbolHandle))
                    {
                        // Reloads the just-placed symbol by its handle so the next pass can
                        // duplicate it; if the handle is empty, srcSymbol keeps its previous
                        // value.
                        CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
                        {
                            PageObjectFactory factory = new PageObjectFactory(tran, db, pageId);

                            // 前回配置シンボルを取得し、連続配置元に設定
                            srcSymbol = factory.GetPageSymbol(DwgInfoUtils.ToObjectId(db, result.InsertedSymbolHandle));
                            return true;
                        });
                        // A failed lookup is only logged; srcSymbol is then null, and the next
                        // pass inserts from symbolDwg again.
                        if (srcSymbol == null)
                        {
                            SystemManager.Instance.LOGGER.ErrorFormat("連続配置のための参照元シンボル取得失敗 : handle={0}", result.InsertedSymbolHandle);
                        }
                    }
                }

                // errorMessage is non-empty here only when the loop ended on a wire-number error.
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    EI.Message.Error(errorMessage);
                }

                // 渡り図面の更新対象PageId
                IEnumerable<string> damagedPageIds = watariTracker.Evaluate();
                // Null means no connected page needs updating.
                if (damagedPageIds != null)
                {
                    // Entries in newPages are removed from damagedPageIds before the call, so no
                    // value is passed in both groups.
                    var newPages = watariTracker.GetNewlyAddedSymbolHandles();  // 新規追加だけは親が編集元になるように更新

                    SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                    ConnectedPageUpdater.ExecuteCommand(doc,
                        newPages,
                        damagedPageIds.Except(newPages));
                }

                // Reached only when the loop finished without an exception or an early return.
                CmdJumpSymbol.RefreshReferenceHandle(this._pageInfo.Id.Id, doc);
            }
            catch (System.Exception e)
            {
                SystemManager.Instance.LOGGER.Fatal("シンボル配置", e);
                EI.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "シンボル配置", e.Message);
            }
            finally
            {
                currentUCS.Dispose();
                currentOsMode.Dispose();
                OnExit();
            }
        }

        /// <summary>
        /// アイドル時イベント.
        /// 
        /// シンボル編集用の図面を開く、あるいは起動する
        /// dwgが編集用フォルダに存在しなければコマンドを終了する
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OnIdle(object sender, System.EventArgs e)
        {
            // EditSymbolPath is set by the dialog even when it was not confirmed; a null or
            // nonexistent path opens nothing.
            string path = EditSymbolPath;
            if (File.Exists(path))
            {
                Document newDoc = Application.DocumentManager.Open(path);
                SystemManager.Instance.LOGGER.Warn("シンボル編集：処理終了");
            }

            // The handler detaches itself from Application.Idle after this call, whether or not a
            // drawing was opened.
            Application.Idle -= this.OnIdle;
        }
    }
}
