/*
 * Runs an interactive move of one circuit or device symbol on the current page. It prompts until a
 * supported block is picked or the user cancels, then builds a matching MoveExecutor that supplies
 * the drag preview. Inside one write transaction it captures location-label data, executes the
 * move and repositions the labels. It also collects the wire elements the executor reports as
 * modified. Those elements then get their nodes re-rendered and their wire info filled or cleared,
 * and the tracker decides whether connected pages need updating. Init must succeed first, and Exit
 * runs in finally on every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Command.Helper;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

using IJEApp = EVNETO.Common.IJEApp;
using Exception = System.Exception;

namespace EVNETO.Command
{
    public class CmdMoveSymbol : PageCommand
    {
        [CommandMethod("IJE", "MoveSymbol", CommandFlags.Modal)]
        public override void OnCommand()
        {
            // Declared outside the try so finally can dispose it; it stays null when Init fails or
            // Init throws.
            UCSReseter resetUCS = null;
            try
            {
                if (!Init())
                    return;

                Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                Editor ed = doc.Editor;
                resetUCS = new UCSReseter(ed);

                // Filled once by the first read transaction and reused for the trim tool, node
                // renderer and wire info updater.
                IEnumerable<TypedValue> filterValues = null;
                MoveExecutor executor = null;
                PromptEntityResult res;
                PageSymbol symbol;

                SelectionSet ss_move = null;

                // Taken before any edit; its Evaluate call at the end decides whether connected
                // pages are updated.
                var tracker = WatariSymbolTracker.GetTracker(doc, this._pageInfo);

                // つじつま合わせ
                var modifiedNumberedSegments = new List<WireElement>();
                // Both lists are merged into one handle list later, so the split only matters for
                // deciding whether cleanup runs at all.
                var modifiedPlainSegments = new List<WireElement>();

                // Repeats when nothing usable was picked, or the block is neither a circuit nor a
                // device symbol. It exits only on cancel or on a supported pick.
                while (true)
                {
                    PromptEntityOptions peo =
                        new PromptEntityOptions("\n移動するシンボルを選択:");
                    peo.AddAllowedClass(typeof(BlockReference), true);
                    peo.SetRejectMessage("\nシンボルを選択して下さい。");
                    peo.AllowObjectOnLockedLayer = false;

                    res = ed.GetEntity(peo);

                    // A cancel leaves ss_move null, so the drag and write steps are skipped.
                    if (Misc.IsCancel(res))
                    {
                        ss_move = null;
                        break;
                    }

                    if (res.ObjectId == ObjectId.Null)
                        continue;

                    symbol = null;

                    // Read-only pass that resolves the picked block to a page symbol through the
                    // closure; symbol stays null for blocks the factory does not map.
                    CurrentPageTransaction
                        .ReadThrowOnError((tran, db, pageId) => {
                            PageObjectFactory pof = new PageObjectFactory(tran, db, pageId);
                            symbol = pof.GetPageSymbol(res.ObjectId);

                            if (filterValues == null)
                                filterValues = DwgInfoUtils.GetLockLayersFilterString(db);

                            return true;
                        });

                    var segmentTrim = new SegmentTrimTool(filterValues);

                    // A block that is not a page symbol just re-prompts.
                    if (symbol == null)
                        continue;

                    // Circuit symbols are tested first, so a symbol matching both types gets the
                    // circuit executor.
                    if (symbol is CircuitSymbol)
                    {
                        executor = new CircuitSymbolMoveExecutor(symbol as CircuitSymbol, segmentTrim);
                        // The drag preview is measured from the symbol's current position.
                        executor.PreviewStartPoint = symbol.GetPosition();
                        ss_move = SelectionSet.FromObjectIds(new ObjectId[] { res.ObjectId });
                        break;
                    }
                    else if (symbol is DeviceSymbol)
                    {
                        executor = new DeviceSymbolMoveExecutor(symbol as DeviceSymbol, segmentTrim);
                        executor.PreviewStartPoint = symbol.GetPosition();
                        ss_move = SelectionSet.FromObjectIds(new ObjectId[] { res.ObjectId });
                        break;
                    }

                    continue;
                }

                if (ss_move != null && ss_move.Count > 0)
                {
                    // For each cursor position the executor supplies the transform used to draw
                    // the preview.
                    PromptPointResult pPtRes = ed.Drag(ss_move, "\n移動先を指定:",
                        (Point3d pt, ref Matrix3d mat) => {
                            return executor.MovePreview(pt, ref mat);
                        });

                    // Any non-OK result leaves the drawing and both lists untouched, though the
                    // tracker check and the reference refresh below still run.
                    if (pPtRes.Status == PromptStatus.OK)
                    {
                        // The lambda returns true only when the executor succeeded.
                        CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
                        {
                            LocationFactory locFactory = new LocationFactory();
                            PageSymbol stubSym = executor.symbol as PageSymbol;

                            if (stubSym != null)
                            {
                                // ロケーションラベルの位置を変更する前に情報を吸いだす
                                var symsInfo = locFactory.BeforChangeLocationFromSymbolMove(tran, db, this._pageInfo.Id.Id, new PageSymbol[] { stubSym });

                                // コマンド実行
                                if (executor.Execute(tran, db, ed) == true)
                                {
                                    // ロケーションラベルの再配置
                                    locFactory.AfterChangeLocationFromSymbol(tran, db, this._pageInfo.Id.Id, new PageSymbol[] { stubSym }, this._pageInfo.Location, symsInfo);

                                    if (executor.ModifiedWireElements != null && executor.ModifiedWireElements.Any())
                                    {
                                        foreach (WireElement elem in executor.ModifiedWireElements)
                                        {
                                            // Segments are sorted by whether they currently carry
                                            // a wire number symbol.
                                            if (elem.GetWireNoSymbol(tran, db) is WireNoSymbol wnSym)
                                            {
                                                modifiedNumberedSegments.Add(elem);
                                            }
                                            else
                                            {
                                                modifiedPlainSegments.Add(elem);
                                            }
                                        }
                                    }

                                    return true;
                                }
                            }

                            return false;
                        });
                    }
                }

                // つじつま合わせ
                if (modifiedNumberedSegments.Any() || modifiedPlainSegments.Any())
                {
                    var renderer = new WireNodeRenderer(this._pageInfo, filterValues, false);

                    var targetHandles = new List<string>();
                    targetHandles.AddRange(modifiedNumberedSegments.Select(elem => elem.Handle));
                    targetHandles.AddRange(modifiedPlainSegments.Select(elem => elem.Handle));

                    // Node rendering is limited to the handles of the modified segments.
                    renderer.RenderNodes(doc, targetHandles);

                    var wireInfoUpdater = new WireInfoUpdater(_pageInfo, filterValues);
                    wireInfoUpdater.ExecuteFillOrClear(doc, targetHandles, false);

                    CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
                    {
                        // A separate write transaction for the static wire-number cleanup, run
                        // after rendering and the info update.
                        MoveExecutor.DeleteWireNoSymbol(tran, db, ed);
                        return true;
                    });
                }

                var wariHandles = tracker.Evaluate();

                // A null result means no connected page needs checking.
                if (wariHandles != null)
                {
                    IJEApp.SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                    ConnectedPageUpdater.ExecuteCommand(doc, wariHandles, null);
                }

                // Reached after every run without an exception, even when nothing moved.
                CmdJumpSymbol.RefreshReferenceHandle(this._pageInfo.Id.Id, doc);
            }
            catch (Exception ex)
            {
                // Errors are logged and shown to the user; the finally block still resets the UCS
                // and calls Exit.
                IJEApp.SystemManager.Instance.LOGGER.Fatal("移動", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "移動", ex.Message);
            }
            finally
            {
                if (resetUCS != null)
                {
                    resetUCS.Dispose();
                }

                Exit();
            }
        }
    }

}
