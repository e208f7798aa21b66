/*
 * Implements three interactive scoot commands that let the user pick circuit symbols or wire
 * segments, drag them, and then bring the current page's locations, wire nodes, wire information
 * and wire number symbols up to date. Each command runs the same sequence: Init, a temporary UCS
 * reset, a connected page tracker and one read of the locked-layer filter. A prompt loop follows,
 * where a read transaction builds a ScootExecutor, Drag previews the move, and a write transaction
 * applies it between the before and after location calls of LocationFactory. After each applied
 * move, wire nodes are redrawn, wire info is refilled and DeleteWireNoSymbols removes the moved
 * wire number symbols with their clones. A negative wire info count stops the loop and queues an
 * UNDO; otherwise leaving the loop lets the tracker decide which connected pages to update, and
 * finally always restores the UCS and calls Exit.
 */
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Internal;
using Valrolio.Quavirel.Runtime;
using EVNETO.Command.Helper;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Linq;
using Document = Valrolio.Quavirel.ApplicationServices.Document;
using TypedValue = Valrolio.Quavirel.DatabaseServices.TypedValue;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using Valrolio.Geometry;

namespace EVNETO.Command.Scoot
{
    /// <summary>
    /// Init, Exit and _pageInfo come from PageCommand; every command here calls Init first and
    /// reaches Exit through its finally block.
    /// </summary>
    public class CmdScoot : PageCommand
    {
        /// <summary>
        /// コマンドの実行
        /// </summary>
        /// <remarks>
        /// コマンド：SCOOT
        /// </remarks>
        [CommandMethod("IJE", "Scoot", Valrolio.Quavirel.Runtime.CommandFlags.Modal)]
        public override void OnCommand()
        {
            // Declared outside the try so the finally block can dispose it; it stays null if Init
            // fails or an exception is thrown before it is created, which is why Dispose is called
            // with the null-conditional operator.
            EVNETO.Common.Utility.UCSReseter targetUCS = null;
            try
            {
                // A failed Init returns straight into finally, so Exit still runs even though
                // nothing else was set up.
                if (!this.Init()) return;

                Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                var ed = doc.Editor;

                //UCSの一時的なリセット
                targetUCS = new EVNETO.Common.Utility.UCSReseter(ed);

                //結線図更新トレース
                WatariSymbolTracker watarisymboltracker =
                    WatariSymbolTracker.GetTracker(doc, this._pageInfo);

                //レイヤーロックのフィルター取得
                IEnumerable<TypedValue> filterValues = null;
                // The lock filter is read once in its own read transaction and captured into
                // filterValues through the closure; the executors, the node renderer and the wire
                // info updater reuse this same snapshot on every pass of the loop.
                CurrentPageTransaction.ReadThrowOnError(
                    (tran, db, pageId) =>
                    {
                        //対象レイヤーのロック情報の取得
                        filterValues = EVNETO.Common.Utility.DwgInfoUtils.GetLockLayersFilterString(db);

                        return true;
                    });

                // One LocationFactory serves every move in the loop; the snapshot returned by
                // BeforChangeLocationFromSymbolMove is handed back to
                // AfterChangeLocationFromSymbol within the same pass.
                LocationFactory fact = new LocationFactory();

                // Set only when a wire info update fails; after the loop it chooses between
                // rolling back with UNDO and updating connected pages.
                bool execCancel = false;
                while (true)
                {
                    var entityOptions = new PromptEntityOptions("\nスクートするシンボル、配線を選択:");
                    // Passing true requests an exact class match, so only Line and BlockReference
                    // themselves are accepted, not classes derived from them; objects on locked
                    // layers are refused at the prompt as well.
                    entityOptions.AddAllowedClass(typeof(Line), true);
                    entityOptions.AddAllowedClass(typeof(BlockReference), true);
                    entityOptions.SetRejectMessage("\nスクートするシンボルか、配線を選択して下さい。");
                    entityOptions.AllowObjectOnLockedLayer = false;
                    var res = ed.GetEntity(entityOptions);
                    // Cancelling the pick ends the loop normally, so the connected page tracker is
                    // still evaluated afterwards.
                    if (Misc.IsCancel(res) == true)
                    {
                        break;
                    }
                    // A result without an object re-prompts instead of ending the command.
                    if (res.ObjectId == ObjectId.Null)
                    {
                        continue;
                    }

                    // Stays null unless the pick resolves to a Segment wire or a CircuitSymbol; a
                    // wire element that is not a Segment falls through to the symbol lookup, and
                    // other symbol types are rejected below.
                    ScootExecutor scootExecutor = null;
                    CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
                    {
                        PageObjectFactory factory = new PageObjectFactory(tran, db, pageId);

                        // The wire lookup is tried first, and the symbol lookup only runs when it
                        // produced no executor.
                        WireElement wire = factory.GetWireElement(res.ObjectId);
                        if (wire != null)
                        {
                            if (wire is Segment segment)
                            {
                                scootExecutor = SegmentScootExecutor.Create(tran, db, ed, pageId, filterValues, segment);
                            }
                        }
                        if (scootExecutor == null)
                        {
                            var symbol = factory.GetPageSymbol(res.ObjectId);
                            if (symbol != null)
                            {
                                if(symbol is CircuitSymbol circuit)
                                {
                                    scootExecutor = CircuitSymbolScootExecutor.Create(tran, db, ed, pageId, filterValues, circuit);
                                }
                            }
                        }

                        return true;
                    });

                    // Covers both an unrecognized object and a Create call that returned null;
                    // either way the loop prompts again.
                    if (scootExecutor == null)
                    {
                        ed.WriteMessage("\n選択したシンボルはスクート対象外です。");
                        continue;
                    }

                    // Drag runs the interactive move on the document database outside any
                    // transaction; only an OK result leads to any change being applied.
                    var ret = scootExecutor.Drag(doc.Database, ed);
                    if (ret.Status == PromptStatus.OK)
                    {
                        // The snapshot, the move and the location update share one write
                        // transaction: the before state is read ahead of Execute, and
                        // AfterChangeLocationFromSymbol runs only when Execute reports success,
                        // receiving that snapshot.
                        CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
                        {
                            // Materialized into an array so exactly the same symbols are passed to
                            // both the before and after calls.
                            PageSymbol[] changeSymbols = scootExecutor.GetPageSymbol().ToArray();
                            var before = fact.BeforChangeLocationFromSymbolMove(tran, db, this._pageInfo.Id.Id, changeSymbols);

                            if (scootExecutor.Execute(tran, db, ed))
                            {
                                fact.AfterChangeLocationFromSymbol(tran, db, this._pageInfo.Id.Id, changeSymbols, this._pageInfo.Location, before);
                            }

                            return true;
                        });

                        SystemManager.Instance.LOGGER.Info("スクート実施完了");

                        // Nodes are refreshed for the whole page first and then drawn for the
                        // segments the executor produced; ResultSegmentHandles is a sequence of
                        // handle lists, flattened here with SelectMany.
                        WireNodeRenderer wireRenderer =
                            new WireNodeRenderer(this._pageInfo, filterValues, true);
                        wireRenderer.RefreshNodesInPage(doc);
                        wireRenderer.RenderNodes(doc, scootExecutor.ResultSegmentHandles.SelectMany(list => list));

                        //配線情報の更新
                        WireInfoUpdater updater = new WireInfoUpdater(this._pageInfo, filterValues);
                        var newSegmentHandles = scootExecutor.ResultSegmentHandles.SelectMany(list => list);
                        // The returned count is logged and any negative value is treated as
                        // failure; for example 3 or 0 lets the command continue, while -1 cancels
                        // it.
                        int upcount = updater.ExecuteFillOrClear(doc, newSegmentHandles, true); 
                        SystemManager.Instance.LOGGER.InfoFormat($"配線情報コピー [{upcount}]");

                        // On failure the loop is left at once, so DeleteWireNoSymbols is skipped
                        // for this move and the UNDO below is queued.
                        if (upcount < 0)
                        {
                            SystemManager.Instance.LOGGER.WarnFormat("配線情報の更新実行不可、操作キャンセル");
                            System.Windows.Forms.MessageBox.Show("配線情報の更新失敗、操作キャンセル");
                            execCancel = true;
                            break;
                        }

                        //移動元の線番記号情報を削除 
                        DeleteWireNoSymbols(scootExecutor, ed);
                    }
                    else if (Misc.IsCancel(ret) == true)
                    {
                        // A cancelled drag ends the loop like a cancelled pick; any other non-OK
                        // drag result falls through and prompts again.
                        break;
                    }
                }

                // SendStringToExecute queues the UNDO text, so it runs only after this command has
                // returned and finally has disposed the UCS and called Exit; the flags activate
                // the document, skip wrapping for an inactive document and suppress echo.
                if (execCancel == true)
                {
                    SystemManager.Instance.LOGGER.Warn("処理キャンセル、ロールバック実行");

                    doc.SendStringToExecute(
                            ".UNDO 1 ",
                            true, false, false);
                    // Returning here skips the connected page tracker, so no connected pages are
                    // updated for a rolled-back run; the finally block still runs.
                    return;
                }

                // A null result means no connected page update is run; otherwise the returned page
                // ids are passed on to ConnectedPageUpdater.
                var updatePageIds = watarisymboltracker.Evaluate();
                if (updatePageIds != null)
                {
                    SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");

                    ConnectedPageUpdater.ExecuteCommand(doc, updatePageIds, null);
                }
            }
            catch (System.Exception ex)
            {
                // Any exception, including those thrown by the ThrowOnError transaction helpers,
                // ends the whole command here; it is logged and shown, and no UNDO is queued on
                // this path.
                SystemManager.Instance.LOGGER.Fatal("スクート", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "スクート", ex.Message);
            }
            finally
            {
                targetUCS?.Dispose();
                this.Exit();
            }
        }

        /// <summary>
        /// 複数スクート
        /// </summary>
        [CommandMethod("IJE", "ScootMSymbol", Valrolio.Quavirel.Runtime.CommandFlags.Modal)]
        public void OnMultiScoot()
        {
            EVNETO.Common.Utility.UCSReseter targetUCS = null;
            try
            {
                // Setup matches OnCommand: Init, UCS reset, connected page tracker and a single
                // read of the lock filter that the whole loop reuses.
                if (!this.Init()) return;

                Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                var ed = doc.Editor;

                //UCSの一時的なリセット
                targetUCS = new EVNETO.Common.Utility.UCSReseter(ed);

                //結線図更新トレース
                WatariSymbolTracker watarisymboltracker =
                    WatariSymbolTracker.GetTracker(doc, this._pageInfo);

                //レイヤーロックのフィルター取得
                IEnumerable<TypedValue> filterValues = null;
                CurrentPageTransaction.ReadThrowOnError(
                    (tran, db, pageId) =>
                    {
                        //対象レイヤーのロック情報の取得
                        filterValues = EVNETO.Common.Utility.DwgInfoUtils.GetLockLayersFilterString(db);

                        return true;
                    });

                LocationFactory fact = new LocationFactory();

                bool execCancel = false;
                while (true)
                {
                    PromptSelectionOptions options = new PromptSelectionOptions();
                    // The selection filter admits only INSERT entities, i.e. block references;
                    // lines are handled by OnMultiScootSegment instead.
                    var filter = new SelectionFilter(new TypedValue[] 
                    {
                        new TypedValue((int)DxfCode.Start, "INSERT"), 
                    });
                    PromptSelectionResult res = ed.GetSelection(options, filter);
                    // Cancel or error ends the loop normally, so the tracker is still evaluated;
                    // an empty selection prompts again.
                    if (res.Status == PromptStatus.Cancel || res.Status == PromptStatus.Error)
                    {
                        break;
                    }
                    if (res.Value.GetObjectIds().Any() == false)
                    {
                        continue;
                    }

                    ScootExecutor scootExecutor = null;
                    CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
                    {
                        PageObjectFactory factory = new PageObjectFactory(tran, db, pageId);
                        // Collects every selected reference that resolves to a CircuitSymbol or,
                        // failing that, to a CircuitWireSymbol; anything that resolves to neither
                        // is dropped without a message.
                        List<CircuitSymbol> symbols = new List<CircuitSymbol>();

                        foreach (var objId in res.Value.GetObjectIds())
                        {
                            var symbol = factory.GetSymbol<CircuitSymbol>(objId);  //CircuitSymbol(仮想線)
                            if (symbol == null)
                            {
                                symbol = factory.GetSymbol<CircuitWireSymbol>(objId);    //CircuitWireSymbol(物理線)
                            }

                            if (symbol != null)
                            {
                                symbols.Add(symbol);
                            }
                            else
                            {
                                var wireSymbol = factory.GetSymbol<CircuitWireSymbol>(objId);
                                if (wireSymbol != null)
                                {
                                    symbols.Add(wireSymbol);
                                }
                            }
                        }

                        // An executor is created only when at least one symbol was found, and
                        // Create may still return null, which the check below reports.
                        if (symbols.Any())
                        {
                            scootExecutor = MultiCircuitSymbolScootExecutor.Create(tran, db, ed, pageId, filterValues, symbols);
                        }

                        return true;
                    });

                    // A null executor means either no usable symbol or a null from Create; the
                    // message asks for shapes that share the same horizontal or vertical move
                    // direction, and the loop re-prompts.
                    if (scootExecutor == null)
                    {
                        ed.WriteMessage("\n移動方向(水平/垂直)が同じ図形を選択してください。");
                        continue;
                    }

                    // An executor can exist yet hold no targets, and that case gets the
                    // not-scootable message instead.
                    if (scootExecutor.TargetCount == 0)
                    {
                        ed.WriteMessage("\n選択したシンボルはスクート対象外です。");
                        continue;
                    }

                    var ret = scootExecutor.Drag(doc.Database, ed);
                    // Cancel is tested before OK here, and any other drag status simply prompts
                    // again.
                    if (Misc.IsCancel(ret.Status) == true)
                    {
                        break;
                    }
                    if (ret.Status == PromptStatus.OK)
                    {
                        // Same single write transaction as in OnCommand: before snapshot, Execute,
                        // and the after update only when Execute succeeds.
                        CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
                        {
                            PageSymbol[] changeSymbols = scootExecutor.GetPageSymbol().ToArray();
                            var before = fact.BeforChangeLocationFromSymbolMove(tran, db, this._pageInfo.Id.Id, changeSymbols);

                            if (scootExecutor.Execute(tran, db, ed))
                            {
                                fact.AfterChangeLocationFromSymbol(tran, db, this._pageInfo.Id.Id, changeSymbols, this._pageInfo.Location, before);
                            }

                            return true;
                        });

                        SystemManager.Instance.LOGGER.Info("スクート実施完了");

                        WireNodeRenderer wireRenderer =
                            new WireNodeRenderer(this._pageInfo, filterValues, true);
                        wireRenderer.RefreshNodesInPage(doc);

                        // Unlike OnCommand, nodes are rendered one result list at a time, and each
                        // list's size is logged, instead of rendering one flattened sequence.
                        foreach (var handlelist in scootExecutor.ResultSegmentHandles)
                        {
                            SystemManager.Instance.LOGGER.InfoFormat("配線ノード新規描画処理実行 [{0}]", handlelist.Count());

                            wireRenderer.RenderNodes(doc, handlelist);
                        }
                               
                        //配線情報の更新
                        WireInfoUpdater updater = new WireInfoUpdater(this._pageInfo, filterValues);
                        var newSegmentHandles = scootExecutor.ResultSegmentHandles.SelectMany(list => list);
                        int upcount = updater.ExecuteFillOrClear(doc, newSegmentHandles, true);
                        SystemManager.Instance.LOGGER.InfoFormat($"配線情報コピー [{upcount}]");

                        // A negative count cancels exactly as in OnCommand, skipping the wire
                        // number deletion for this move.
                        if (upcount < 0)
                        {
                            SystemManager.Instance.LOGGER.WarnFormat("配線情報の更新実行不可、操作キャンセル");
                            System.Windows.Forms.MessageBox.Show("配線情報の更新失敗、操作キャンセル");
                            execCancel = true;
                            break;
                        }

                        //移動元の線番記号を削除 
                        DeleteWireNoSymbols(scootExecutor, ed);
                    }
                }

                // A failed update queues UNDO and returns before the tracker is evaluated, as in
                // OnCommand.
                if (execCancel == true)
                {
                    SystemManager.Instance.LOGGER.Warn("処理キャンセル、ロールバック実行");

                    doc.SendStringToExecute(
                            ".UNDO 1 ",
                            true, false, false);
                    return;
                }

                var updatePageIds = watarisymboltracker.Evaluate();
                if (updatePageIds != null)
                {
                    SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");

                    ConnectedPageUpdater.ExecuteCommand(doc, updatePageIds, null);
                }
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("スクート", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "スクート", ex.Message);
            }
            finally
            {
                targetUCS?.Dispose();
                this.Exit();
            }
        }

        /// <summary>
        /// 線の複数スクート
        /// </summary>
        [CommandMethod("IJE", "ScootMSegment", Valrolio.Quavirel.Runtime.CommandFlags.Modal)]
        public void OnMultiScootSegment()
        {
            EVNETO.Common.Utility.UCSReseter targetUCS = null;
            try
            {
                if (!this.Init()) return;

                Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                var ed = doc.Editor;

                //UCSの一時的なリセット
                targetUCS = new EVNETO.Common.Utility.UCSReseter(ed);

                //結線図更新トレース
                WatariSymbolTracker watarisymboltracker =
                    WatariSymbolTracker.GetTracker(doc, this._pageInfo);

                //レイヤーロックのフィルター取得
                IEnumerable<TypedValue> filterValues = null;
                CurrentPageTransaction.ReadThrowOnError(
                    (tran, db, pageId) =>
                    {
                        //対象レイヤーのロック情報の取得
                        filterValues = EVNETO.Common.Utility.DwgInfoUtils.GetLockLayersFilterString(db);

                        return true;
                    });

                LocationFactory fact = new LocationFactory();

                bool execCancel = false;
                while (true)
                {
                    PromptSelectionOptions options = new PromptSelectionOptions();
                    // Only LINE entities can be selected in this command.
                    var filter = new SelectionFilter(new TypedValue[] 
                    {
                        new TypedValue((int)DxfCode.Start, "LINE"), 
                    });
                    PromptSelectionResult res = ed.GetSelection(options, filter);
                    if (res.Status == PromptStatus.Cancel || res.Status == PromptStatus.Error)
                    {
                        break;
                    }
                    if (res.Value.GetObjectIds().Any() == false)
                    {
                        continue;
                    }

                    ScootExecutor scootExecutor = null;
                    CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
                    {
                        PageObjectFactory factory = new PageObjectFactory(tran, db, pageId);
                        List<Segment> segments = new List<Segment>();

                        // A selected line is kept only when it resolves to a Segment wire element;
                        // other wire elements and unrecognized lines are skipped.
                        foreach (var objId in res.Value.GetObjectIds())
                        {
                            //セグメント
                            var wire = factory.GetWireElement(objId);
                            if (wire != null)
                            {
                                if (wire is Segment segment)
                                {
                                    segments.Add(wire as Segment);
                                }
                            }
                        }

                        if (segments.Any())
                        {
                            // Create may return null for the collected segments, and the check
                            // below reports that as a direction mismatch.
                            scootExecutor = MultiSegmentScootExecutor.Create(tran, db, ed, pageId, filterValues, segments);
                        }

                        return true;
                    });

                    if (scootExecutor == null)
                    {
                        ed.WriteMessage("\n移動方向(水平/垂直)が同じ図形を選択してください。");
                        continue;
                    }

                    if (scootExecutor.TargetCount == 0)
                    {
                        ed.WriteMessage("\n選択したシンボルはスクート対象外です。");
                        continue;
                    }

                    var ret = scootExecutor.Drag(doc.Database, ed);
                    if (Misc.IsCancel(ret.Status) == true)
                    {
                        break;
                    }
                    if (ret.Status == PromptStatus.OK)
                    {
                        // Taken before Execute and kept for both location calls, because here they
                        // run in separate transactions.
                        PageSymbol[] changeSymbols = scootExecutor.GetPageSymbol().ToArray();
                        // The empty dictionary only initializes the variable; it is replaced by
                        // the snapshot returned inside the transaction below, and that snapshot is
                        // kept afterwards so it can be passed to the after update.
                        var dicBeforeSymbolLocation = new Dictionary<EVNETO.Common.Symbol.Symbol, Tuple<LocationSymbol, LocationSymbol>>();

                        //足元情報更新用
                        CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
                        {
                            dicBeforeSymbolLocation =
                                fact.BeforChangeLocationFromSymbolMove(tran, db, this._pageInfo.Id.Id, changeSymbols);

                            return true;
                        });

                        // Unlike the other commands, Execute receives a null transaction and
                        // doc.Database and runs outside any page transaction, so the before
                        // snapshot, the move and the after update happen in three separate steps;
                        // the after update runs only when Execute returns true.
                        if (scootExecutor.Execute(null, doc.Database, ed))
                        {
                            CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
                            {
                                //足元情報の更新
                                fact.AfterChangeLocationFromSymbol(tran, db, this._pageInfo.Id.Id, changeSymbols,
                                    this._pageInfo.Location, dicBeforeSymbolLocation);

                                return true;
                            });
                        }

                        SystemManager.Instance.LOGGER.Info("スクート実施完了");

                        WireNodeRenderer wireRenderer =
                            new WireNodeRenderer(this._pageInfo, filterValues, true);
                        wireRenderer.RefreshNodesInPage(doc);
                        // newSegmentHandles is a lazy SelectMany, so RenderNodes and
                        // ExecuteFillOrClear each enumerate ResultSegmentHandles again.
                        var newSegmentHandles = scootExecutor.ResultSegmentHandles.SelectMany(list => list);
                        wireRenderer.RenderNodes(doc, newSegmentHandles);
                               
                        //配線情報の更新
                        WireInfoUpdater updater = new WireInfoUpdater(this._pageInfo, filterValues);
                        int upcount = updater.ExecuteFillOrClear(doc, newSegmentHandles, true);
                        SystemManager.Instance.LOGGER.InfoFormat($"配線情報コピー [{upcount}]");

                        if (upcount < 0)
                        {
                            SystemManager.Instance.LOGGER.WarnFormat("配線情報の更新実行不可、操作キャンセル");
                            System.Windows.Forms.MessageBox.Show("配線情報の更新失敗、操作キャンセル");
                            execCancel = true;
                            break;
                        }

                        //移動元の線番記号を削除 
                        DeleteWireNoSymbols(scootExecutor, ed);
                    }
                }

                // A failed update queues UNDO and returns before the tracker is evaluated, as in
                // the other two commands.
                if (execCancel == true)
                {
                    SystemManager.Instance.LOGGER.Warn("処理キャンセル、ロールバック実行");

                    doc.SendStringToExecute(
                            ".UNDO 1 ",
                            true, false, false);
                    return;
                }

                var updatePageIds = watarisymboltracker.Evaluate();
                if (updatePageIds != null)
                {
                    SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");

                    ConnectedPageUpdater.ExecuteCommand(doc, updatePageIds, null);
                }
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("スクート", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "スクート", ex.Message);
            }
            finally
            {
                targetUCS?.Dispose();
                this.Exit();
            }
        }

        /// <summary>
        /// 全ての移動対象の線番記号と、そのクローン図形を削除
        /// </summary>
        private void DeleteWireNoSymbols(ScootExecutor executor, Editor ed)
        {
            // When there is nothing to remove, no transaction is opened at all.
            if (executor.RemoveWireNoSymbols.Any() == false)
            {
                return;
            }

            //クローン線番記号情報を取得
            CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
            {
                //クローン図形に振られたハンドルとクローン図形記号情報を取得
                var cloneWireNoSymbols = 
                    Helper.WireNoUtils.GetAllWireNoCloneSymbols(tran, db, ed);

                // The clone list is fetched once per call and then matched to each source by
                // handle, so every source symbol scans the same in-memory list.
                foreach (var wireNo in executor.RemoveWireNoSymbols)
                {
                    //クローン図形を探す
                    var find = cloneWireNoSymbols.Where(clone => clone.SourceWireNoHandle == wireNo.Handle);
                    // The Where query is lazy and is evaluated twice, once by Any and once by the
                    // loop; clones already marked deleted are skipped. Example: three clones share
                    // a source handle and one is already deleted, so two are deleted and count
                    // logs 2.
                    if (find.Any())
                    {
                        int count = 0;
                        foreach (var item in find)
                        {
                            if (item.IsDeleted == false)
                            {
                                item.Delete();
                                item.AppSave(tran, db);

                                count++;
                            }
                        }
                        SystemManager.Instance.LOGGER.InfoFormat($"線番コピーシンボル削除 : sourceWireNoHandle={wireNo.Handle}, count={count}");
                    }

                    //移動対象図形を削除
                    SystemManager.Instance.LOGGER.InfoFormat($"削除セグメント上線番シンボル削除 : handle={wireNo.Handle}, wireNo={wireNo.GetWireNo(null)}");
                    // The source symbol is deleted whether or not any clone was found, and like
                    // each clone its Delete is paired with AppSave on the same transaction and
                    // database.
                    wireNo.Delete();
                    wireNo.AppSave(tran, db);
                }

                return true;
            });
        }
    }
}
