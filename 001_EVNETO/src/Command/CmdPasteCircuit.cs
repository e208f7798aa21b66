/*
 * Pastes the clipboard content onto an IJE page as circuit objects. A drawing without page context
 * falls back to the standard PASTECLIP. After pasting, every returned wire handle is checked for
 * segments it should merge with. Junction nodes are then redrawn for the merged and pasted handles
 * together, and the wire labels of the merged wires are refreshed. A failed label update undoes
 * the paste. A WatariSymbolTracker taken before the paste is evaluated at the end, so that
 * connected pages can be updated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.EditorInput;

using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Command.Helper;
using Message = EVNETO.Common.Interaction.Message;
using EVNETO.Common.Page;


namespace EVNETO.Command
{
    /// <summary>回路コピーのコマンドクラス</summary>
    public class CmdPasteCircuit : Common.Page.PageCommand
    {
        /// <summary>
        /// 通常の貼り付けの実行
        /// </summary>
        private void DefaultPaste()
        {
            // The paste is queued with SendStringToExecute, so it runs after this command ends.
            SystemManager.Instance.LOGGER.Info("非IJE図面：通常の貼り付け処理実行");
            Document doc = Application.DocumentManager.MdiActiveDocument;
            doc.SendStringToExecute(".PASTECLIP ", true, false, true);
        }

        [CommandMethod("IJE", "PasteCircuit", CommandFlags.Modal)]
		public override void OnCommand()
		{
            try
            {
                // IJE図面内で実行
                // 図面の初期化
                if (!Init())
                {
                    // A drawing that fails Init gets an ordinary paste instead of an error.
                    DefaultPaste();
                    return;
                }

                // ページ情報を取得
                this._pageInfo = SystemManager.Instance.ProjectTreeManager.CurrentPage();
                if (this._pageInfo == null)
                {
                    DefaultPaste();
                    return;
                }


                //----------------------------------------------------
                // クリップボードの図面にIJEオブジェクトが含まれているか？
                ClipboardDwgManager cdm = ClipboardDwgManager.GetClipboardDwg(_pageInfo.Id.Id);
                // With no clipboard drawing the command ends silently, and no default paste is
                // issued.
                if (cdm == null)
				{
                    SystemManager.Instance.LOGGER.Debug("CLIPBOARD IS EMPTY");
					return;
				}
                SystemManager.Instance.LOGGER.DebugFormat("CLIPBOARD PATH : {0}", cdm.Path);


                //----------------------------------------------------
                // 回路 を挿入する前の準備
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Editor ed = doc.Editor;
                // The tracker is obtained before anything is inserted and is evaluated only after
                // the paste and redraw succeed.
                WatariSymbolTracker tracker = WatariSymbolTracker.GetTracker(doc, _pageInfo);


                //----------------------------------------------------
                // 回路を挿入
                IEnumerable<string> segmentHandles = null;
                {
                    SystemManager.Instance.LOGGER.Info("回路コピー処理実行");
                    // The returned handles identify the pasted objects. A null result skips the
                    // merge and redraw stage.
                    segmentHandles = cdm.PasteObjectsToCurrentPage(doc.Database, ed);
                }


                //----------------------------------------------------
                // （挿入したのが配線なら）配線のマージ、交点の再描画と配線記号の更新
                if (segmentHandles != null)
                {
                    // A false result comes from the label update rejecting the merge, and the
                    // whole paste is then undone.
                    bool bResult = RedrawSegments(doc, segmentHandles);
                    if (!bResult)
                    {
                        SystemManager.Instance.LOGGER.Warn("処理キャンセル、ロールバック実行");
                        // The undo is queued and runs after the command finishes.
                        doc.SendStringToExecute(".UNDO 1 ", true, false, false);
                        return;
                    }
                }


                //----------------------------------------------------
                // 配線による連接情報を受け取って、接続先の図面を更新する
                var connectedHandles = tracker.Evaluate();
                if (connectedHandles != null)
                {
                    SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                    ConnectedPageUpdater.ExecuteCommand(doc, connectedHandles);
                }
			}
			catch (System.Exception e)
            {
				SystemManager.Instance.LOGGER.Fatal("回路コピー", e);
				Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "回路コピー", e.Message);
            }
			finally
			{
				Exit();
			}
		}


        /// <summary>
        /// 配線の再描画
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="segmentHandles"></param>
        /// <returns></returns>
        private bool RedrawSegments(Document doc, IEnumerable<string> segmentHandles)
        {
            // Count() enumerates the handle sequence once just for the log.
            SystemManager.Instance.LOGGER.InfoFormat("セグメント再描画 : count={0}", segmentHandles.Count());
            Editor ed = doc.Editor;


            #region マージ対象取得時のオブジェクトスナップを行わないための設定：Filterの設定

            // スナップしないように画層の設定
            IEnumerable<TypedValue> filterValues = null;
            // The filter values are read in a read-only transaction and reused for the merge
            // search, the node renderer and the label updater.
            CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
            {
                filterValues = EVNETO.Common.Utility.DwgInfoUtils.GetLockLayersFilterString(db);
                return true;
            });
            // Filterを設定する
            var filter = new SelectionFilter(filterValues.ToArray());

            #endregion マージ対象取得時のオブジェクトスナップを行わないための設定：Filterの設定


            // 対象の線分のリスト
            List<IEnumerable<string>> mergedHandles = new List<IEnumerable<string>>();

            // 挿入後の統合判定と実行
            foreach (var handle in segmentHandles)
            {
                // Each handle gets its own transaction, so a merge made for one handle is already
                // committed when the next handle is searched.
                CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
                {
                    // 回路配線であれば配線探索処理に移る
                    var pof = new EVNETO.PageObject.PageObjectFactory(tran, db, this._pageInfo.Id.Id);
                    var segment = pof.GetWireElement(EVNETO.Common.Utility.DwgInfoUtils.ToObjectId(db, handle)) as EVNETO.PageObject.Segment;
                    // Handles that are not wire segments are skipped, and the transaction still
                    // completes normally.
                    if (segment == null)
                    {
                        return true;
                    }

                    // 整合（統合）対象の有無確認
                    var merger = SegmentMerger.SearchAndCreateSegmentMerger(
                        tran, db, ed, _pageInfo, filter, segment, null, null);
                    // A null merger, or one that needs no merge, leaves the segment as pasted.
                    if (merger == null || !merger.IsRequireMerge())
                    {
                        return true;
                    }

                    // 整合（統合）処理の実行と結果格納
                    var merged = merger.MergeAll(tran, db);
                    if (merged != null)
                    {
                        // Each merge adds its own handle list, so one handle can appear in several
                        // lists.
                        mergedHandles.Add(merged);
                    }

                    return true;
                });
            }


            //----------------------------------------------------
            // 交点ノードの再描画
            SystemManager.Instance.LOGGER.Debug("交点ノード再描画実行");

            // 交点ノードの再格納を行うハンドル値のリストを生成
            // （マージ後＋貼付時に描画するセグメントの重複除去）
            var nodeHandles = mergedHandles.SelectMany((h) => { return h; });
            // Union removes duplicates. For example, merged {h1,h2} and pasted {h2,h3} give
            // {h1,h2,h3}. The sequence is lazy and is enumerated again by RenderNodes and by the
            // Count in the log.
            nodeHandles = nodeHandles.Union(segmentHandles);

            // 交点ノードを再描画
            var wnr = new WireNodeRenderer(this._pageInfo, filterValues, false);
            var renderedNodeCount = wnr.RenderNodes(doc, nodeHandles);
            SystemManager.Instance.LOGGER.InfoFormat("交点ノード再描画 : count={0} （対象セグメント数={1}", renderedNodeCount, nodeHandles.Count());


            //----------------------------------------------------
            // セグメント配線記号の更新
            var wiu = new WireInfoUpdater(this._pageInfo, filterValues);

            // Only merged wires have their labels updated. Pasted wires that were not merged are
            // left as they came from the clipboard.
            var targetHandles = mergedHandles.SelectMany((list) => { return list; });
            string errmsg = null;
            var updateCount = wiu.ExecuteUpdate(doc, targetHandles, ref errmsg);
            SystemManager.Instance.LOGGER.InfoFormat("配線情報コピー : count={0}", updateCount);

            // A negative count signals that the update could not be done, and errmsg carries the
            // reason shown to the user.
            if (updateCount < 0)
            {
                // 入力端子が無効な配線がマージ対象配線にある
                SystemManager.Instance.LOGGER.WarnFormat("配線情報の更新実行不可、操作キャンセル : {0}", errmsg);
                System.Windows.Forms.MessageBox.Show(errmsg);
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
