/*
 * Lets the user pick wire lines one after another and extends the picked end of each to the
 * nearest block connection point, or to the nearest crossing or collinear wire, inside a window
 * running from that end across the drawing extents. For each pick, OnCommand calls
 * GetExtendObjectNearPoint, which rejects ends already joined to another wire via IsTerminalOfWire
 * and compares the candidates from GetNearPoint and GetNearestIntersectsSegment. Changed wire
 * handles are collected per pick and removed wire-number symbols across all picks; after the loop
 * the deletions, node rendering and wire-info updates run once, undoing one step if an update
 * reports a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.Common.Interaction;
using AcApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;
using IJEApp = EVNETO.Common.IJEApp;
using Exception = System.Exception;

namespace EVNETO.Command {
    /// <summary>
    /// 配線延長コマンド
    /// </summary>
    public class CmdExtendSegment : PageCommand {

        #region プライベートメソッド

        /// <summary>
        /// 終端が線で接続されているか判断する
        /// </summary>
        /// <param name="ed">エディタ</param>
        /// <param name="segment">判断元のセグメント</param>
        /// <param name="pt">終端座標</param>
        /// <returns>判断結果</returns>
        private Boolean IsTerminalOfWire(Editor ed, Segment segment, Point3d pt) {

            // The search window is a square of half-width EqualVector tolerance in X and Y around
            // pt, so only lines passing through or almost through the end point are found.
            var delta = Tolerance.Global.EqualVector;
            var delta3 = new Vector3d(delta, delta, 0); 
            var filter = new SelectionFilter(new[] { new TypedValue((int)DxfCode.Start, "LINE") });
            var res = ed.SelectCrossingWindow(pt - delta3, pt + delta3, filter);
            // A failed or empty selection returns false, which makes the caller give up on
            // extending this end.
            if (res.Status != PromptStatus.OK || res.Value.Count == 0) {
                return false;
            }

            var objIds = res.Value.GetObjectIds();

            foreach (var objId in objIds) {
                Segment segmentWork = null;

                // Each hit is read in its own read transaction; lines the factory does not turn
                // into a Segment leave segmentWork null and are ignored.
                CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) => {
                    var factory = new PageObjectFactory(tran, db, pageId);
                    segmentWork = factory.GetSymbol<Segment>(objId);
                    return true;
                });

                // The test uses Segment.Equals, so the picked wire itself, found at its own end,
                // does not count as another connection.
                if (segmentWork != null && !segmentWork.Equals(segment)) {
                    //他にも線が接続している時はNG
                    return false;
                }
            }

            //他に線が接続していない
            return true;

        }

        /// <summary>
        /// 対象セグメントと交点となるセグメント群の始終点(最近傍座標)を取得する
        /// </summary>
        private Point3d? GetNearestIntersectsSegment(Segment src, IEnumerable<Segment> segments) {

            // 線分との交点を求める

            // 中点
            var ptMid = src.GetMidPoint();            

            // 線分として比較する
            var line = new Line3d(src.GetFromPoint(), src.GetToPoint());

            // pt stays null until the first candidate; the -1 start value of minDist is never
            // compared because the pt == null test accepts the first candidate outright.
            Point3d? pt = null;
            double minDist = -1.0; 

            foreach (var segmentWork in segments) {
                // The source wire itself and oblique wires are never candidates.
                if (segmentWork.Handle == src.Handle || segmentWork.IsOblique()) continue;

                // For a wire parallel to src the candidate is its end nearer src's midpoint; e.g.
                // midpoint (5,0) and a wire from (12,0) to (20,0) give distances 7 and 15, so
                // (12,0) is taken with distance 7.
                if (src.IsParalle(segmentWork)) {
                    // 同一線上比較

                    var dist1 = ptMid.DistanceTo(segmentWork.GetFromPoint());
                    var dist2 = ptMid.DistanceTo(segmentWork.GetToPoint());
                    var pt1 = (dist1 < dist2) ? segmentWork.GetFromPoint() : segmentWork.GetToPoint();
                    var dist = Math.Min(dist1, dist2);
                    if (pt == null || dist < minDist) {
                        pt = pt1;
                        minDist = dist;
                    }

                    continue;
                }

                // 交点が点となる
                var intersections = line.IntersectWith(segmentWork.GetAsLineSegment3d());
                // For non-parallel wires the line through src's two end points is intersected with
                // the other wire's segment; only the first intersection point is used, measured
                // again from src's midpoint.
                if (intersections != null && intersections.Length > 0){

                    var pt1 = intersections[0];
                    var dist = ptMid.DistanceTo(pt1);
                    if (pt == null || dist < minDist) {
                        pt = pt1;
                        minDist = dist;
                    }
                }
            }

            // Null when no wire qualified, otherwise the candidate closest to src's midpoint;
            // because the comparison is strict, a tie keeps the one found first.
            return pt;

        }

        /// <summary>
        /// 各延長コマンド共通の処理
        /// </summary>
        private Boolean GetExtendObjectNearPoint(Document doc, Editor ed, Segment segment, Point3d pickPoint, ISet<String> modifiedWireHandles, List<WireNoSymbol> removedWireNos) {

            // delta3 widens the search window by the tolerance on both sides of ptBase.
            var delta = Tolerance.Global.EqualVector;
            var delta3 = new Vector3d(delta, delta, 0);
            //移動
            var isSetFrom = false;

            //近いほうの始点を基準にして線を延長する
            Point3d ptBase;
            //移動するオブジェクトの終点から始点に伸びるベクトル
            Vector3d vec;
            // The end nearer the pick point is extended, and the to point is used on equal
            // distances; vec runs from the other end through ptBase, e.g. a wire (0,0)-(10,0)
            // picked near (9,1) gives ptBase (10,0) and vec (10,0).
            if (segment.GetFromPoint().DistanceTo(pickPoint) <
                segment.GetToPoint().DistanceTo(pickPoint)) {
                ptBase = segment.GetFromPoint();
                vec = segment.GetFromPoint() - segment.GetToPoint();
                isSetFrom = true;
            } else {
                ptBase = segment.GetToPoint();
                vec = segment.GetToPoint() - segment.GetFromPoint();
                isSetFrom = false;
            }

            //終端が他の線に接続しているかチェック
            if (!IsTerminalOfWire(ed, segment, ptBase)) {
                // An end shared with another wire is left unchanged, and the caller reports that
                // no target was found.
                return false;
            }

            //接続している場合は線を選択して線に延長
            //延長線の終点を範囲の終端とする
            vec = vec.GetNormal() * doc.Database.Extmin.DistanceTo(doc.Database.Extmax);

            // vec has been scaled to the diagonal of the database extents (e.g. extents (0,0) to
            // (300,400) give 500), so min and max span from ptBase across the drawing, each
            // widened by delta3; ext is reused below to reject symbol points outside this range.
            var min = ptBase - delta3;
            var max = ptBase + (vec + delta3);
            var ext = new Extents3d(min, max);

            SelectionFilter filter = null;
            List<TypedValue> filterList = null;
            IEnumerable<TypedValue> lockedLayers = null;
            // The locked-layer values come from the database, so the filter is built in a read
            // transaction; they are placed before an OR group accepting INSERT or LINE, and
            // lockedLayers and filterList are reused later for merging and the terminal-address
            // lookup.
            CurrentPageTransaction.ReadThrowOnError((tr, db, pageId) => {
                filterList = new List<TypedValue>();
                //ロックされた名称をする図面内レイヤーを拾わない
                lockedLayers = DwgInfoUtils.GetLockLayersFilterString(db);
                filterList.AddRange(lockedLayers);
                filterList.Add(new TypedValue((int)DxfCode.Operator, "<OR"));
                filterList.Add(new TypedValue((int)DxfCode.Start, "INSERT"));
                filterList.Add(new TypedValue((int)DxfCode.Start, "LINE"));
                filterList.Add(new TypedValue((int)DxfCode.Operator, "OR>"));
                filter = new SelectionFilter(filterList.ToArray());
                return true;
            });

            var result = false;

            //図面上の延長範囲の線,シンボル取得
            var res = ed.SelectCrossingWindow(ext.MinPoint, ext.MaxPoint, filter);
            // Nothing is changed and false is returned when the crossing selection does not
            // succeed.
            if (res.Status == PromptStatus.OK) {

                var checkTerminalAddress = false;
                // Moving the end, merging and collecting handles all happen in this one write
                // transaction; checkTerminalAddress carries its finding out so the wire-number
                // lookup can run in a separate transaction.
                CurrentPageTransaction.ExecuteThrowOnError((tr, db, pageId) => {

                    var factory = new PageObjectFactory(tr, db, pageId);

                    //シンボル取得
                    var pageSymbols = factory.GetPageSymbols(res.Value.GetObjectIds());
                    CircuitSymbol _targetSymbol = null;

                    // GetNearPoint measures from ptBase and also reports, through _targetSymbol,
                    // the circuit symbol that owns the chosen point.
                    var ptShortSymbol = GetNearPoint(tr, db, pageSymbols, ptBase, ref _targetSymbol);

                    //指定ベクトルの先にないシンボルは含めない
                    if (ptShortSymbol != null && !MathUtility.IsPointInExtents(ptShortSymbol.Value,ext)) {
                        ptShortSymbol = null;
                    }
                    
                    // 図面における配線を取得する
                    var segments = factory.GetSymbols<Segment>(res.Value.GetObjectIds());

                    // The segments in the selection supply a second candidate, and the two
                    // candidates are compared by distance from the wire's midpoint; the symbol
                    // point is kept on a tie.
                    if (segments.Any()) {
                        
                        //(交点を示す配線情報に基づいて)配線位置を修正する
                        var ptShortSegment = GetNearestIntersectsSegment(segment, segments);
                        if(ptShortSegment != null) {
                            if(ptShortSymbol == null) {
                                ptShortSymbol = ptShortSegment;
                            }
                            else {
                                // E.g. midpoint (5,0), symbol point (20,0) at 15 and wire point
                                // (12,0) at 7, so the wire point wins.
                                var ptMid = segment.GetMidPoint();
                                var dist = ptMid.DistanceTo(ptShortSymbol.Value);
                                var dist1 = ptMid.DistanceTo(ptShortSegment.Value);
                                if (dist1 < dist) {
                                    ptShortSymbol = ptShortSegment;
                                }
                            }
                        }
                    }

                    // With neither a symbol point nor a wire point the lambda returns false before
                    // anything is written, and result stays false.
                    if (ptShortSymbol == null) {
                        return false;
                    }

                    //ptShotSymbolに近いほうの配線始点を合わせる
                    if (isSetFrom) {
                        //配線の始点と一致するのでNULLとする
                        segment.SetPoints(tr, db, ptShortSymbol, null);
                    } else {
                        //配線の終点と一致するのでNULLとする
                        segment.SetPoints(tr, db, null, ptShortSymbol);
                    }
                    // SetPoints receives null for the end that stays put, so only the end chosen
                    // by isSetFrom moves, and AppSave then stores the change.
                    segment.AppSave(tr, db);

                    // result becomes true once the end is saved, whether or not the merge below
                    // finds anything to do.
                    result = true;

                    //平行線を排除する
                    var segmentMerger = SegmentMerger.SearchAndCreateSegmentMerger(
                        tr, db, ed, _pageInfo, 
                        new SelectionFilter(lockedLayers.ToArray()), 
                        segment, null, null);
                    
                    // Merging runs only when SearchAndCreateSegmentMerger returns a merger that
                    // needs it; the handles it changed join the caller's set, and the primary
                    // wire-number symbols it removed are queued for deletion after the command
                    // loop.
                    if (segmentMerger != null && segmentMerger.IsRequireMerge()) {
                        //配線i結合か配線結合が必要な場合は実行しておく
                        var modifiedWireHandlesFromMerge = segmentMerger.MergeAll(tr, db);
                        if (modifiedWireHandlesFromMerge != null) {
                            modifiedWireHandles.UnionWith(modifiedWireHandlesFromMerge);
                        }
                        removedWireNos.AddRange(segmentMerger.RemovedPrimaryWireNoSymbols);
                    }

                    //自身も更新対象として登録
                    modifiedWireHandles.Add(segment.Handle);

                    // 端子アドレスからの線番付与チェック
                    var wireNoSymbol = segment.GetWireNoSymbol(tr, db);
                    // A wire that still has no wire-number symbol after the edit is flagged for
                    // the terminal-address lookup below.
                    checkTerminalAddress = wireNoSymbol == null;

                    //線情報更新対象のため登録
                    var wireElement = (object)_targetSymbol as WireElement;
                    if (wireElement != null) {
                        modifiedWireHandles.Add(wireElement.Handle);
                    }

                    return true;
                });

                //ここからCADオブジェクトに対する参照を行っていないので変なことはしない
                if (checkTerminalAddress) {

                    //・線番が付与されていなかったら
                    //・端子アドレスが決まっていたら
                    //　端子に付与されている線番を使用
                    IJEApp.SystemManager.Instance.LOGGER.Info("端子アドレスからの線番付与チェック");
                    // The lookup reuses filterList, which holds the locked-layer values and the
                    // INSERT/LINE group, and runs in its own write transaction after the extension
                    // transaction has finished.
                    var segmentEditor = new SegmentEditor(_pageInfo, filterList.ToArray());

                    CurrentPageTransaction.ExecuteThrowOnError((tr, db, pageId) => {
                        var ret = segmentEditor.SetWireNoByTerminalAddress(ed, segment, true);
                        IJEApp.SystemManager.Instance.LOGGER.InfoFormat("端子アドレスからの線番付与 : ret={0}", ret);
                        return true;
                    });

                }

            }

            // True only when an end point was actually moved.
            return result;

        }

        /// <summary>
        /// 対象ベクトルの始点(ピック位置)に近い点を取得する
        /// </summary>
        /// <param name="tr">トランザクション</param>
        /// <param name="db">データベース</param>
        /// <param name="arySymbol">取得したシンボル一覧</param>
        /// <param name="ptBase">ピック位置</param>
        /// <param name="targetSymbol">
        /// 取得した交点が同じシンボル(回路シンボル)に含まれるものである場合には
        /// シンボル情報を保持した変数にデータが設定される
        /// </param>
        private Point3d? GetNearPoint(Transaction tr, Database db, IList<PageSymbol> arySymbol, Point3d ptBase, ref CircuitSymbol targetSymbol) {

            // dicPoint maps each distinct distance from ptBase to one connection point, and
            // dicRelation maps each point to the first symbol that supplied it.
            Dictionary<double, Point3d> dicPoint = new Dictionary<double, Point3d>();
            Dictionary<Point3d, PageSymbol> dicRelation = new Dictionary<Point3d, PageSymbol>();

            //取得したシンボルから線が接続可能であるポイントを取得
            foreach (var pageSymbol in arySymbol) {
                var objId = pageSymbol.GetObjectID(db);
                // Only block references contribute connection points; no direction check happens
                // here, because the caller applies the extents test.
                if (objId.IsBlockReference()) {
                    var pts = BlockUtility.GetConnectionPoints(tr, objId);
                    foreach (var pt in pts) {
                        //ベクトルの向きに存在するポイントを絞込
                        var dis = ptBase.DistanceTo(pt);
                        // A point at a distance already recorded is dropped, so of two points
                        // equally far from ptBase only the first found is kept; e.g. from (0,0),
                        // both (3,0) and (0,3) give 3.
                        if (dicPoint.ContainsKey(dis)) continue;

                        dicPoint.Add(dis, pt);

                        //接続座標とので関係を保存
                        if (!dicRelation.ContainsKey(pt)) {
                            dicRelation.Add(pt, pageSymbol);
                        }
                    }
                }
            }

            if (dicPoint.Count > 0) {
                //ベクトルの始点より一番近いポイントを取得
                var lsSort = new List<KeyValuePair<double, Point3d>>(dicPoint);
                // Sorting by distance puts the closest point first, and keys are unique because of
                // the check above.
                lsSort.Sort((item1, item2) => item1.Key.CompareTo(item2.Key));

                var ptMin = lsSort.First().Value;

                // targetSymbol is null when the symbol owning the point is not a CircuitSymbol.
                targetSymbol = dicRelation.ContainsKey(ptMin) ? dicRelation[ptMin] as CircuitSymbol : null;
                return ptMin;
            } else {
                // With no connection points both the result and targetSymbol are null.
                targetSymbol = null;
                return null;
            }
        }
        #endregion プライベートメソッド

        #region オーバーライドメソッド
        /// <summary>
        /// 配線延長
        /// </summary>
        [CommandMethod("IJE", "ExtendSegment", CommandFlags.Modal)]
        public override void OnCommand() {

            // ucsReseter is created after Init and disposed in finally, so it is released on
            // normal end, on cancel and on exception.
            UCSReseter ucsReseter = null;
            try {

                if (!Init()) return;

                var doc = AcApplication.DocumentManager.MdiActiveDocument;
                var ed = doc.Editor;

                ucsReseter = new UCSReseter(ed);

                // The tracker is created before any edit, and its Evaluate result at the end
                // decides whether ConnectedPageUpdater runs.
                var wireSymbolTracker = WatariSymbolTracker.GetTracker(doc, _pageInfo);

                // One handle set per successful pick lets wire info be updated pick by pick, while
                // node rendering takes all of them together.
                var modifiedWireHandlesGroup = new List<ISet<string>>();

                // Removed wire-number symbols from all picks are deleted together in one
                // transaction after the loop.
                var removedWireNos = new List<WireNoSymbol>();

                //選択オブジェクトの設定
                while (true) {
                    var ope = new PromptEntityOptions("\n延長する配線の終端を選択:");
                    ope.AddAllowedClass(typeof(Line), true);
                    ope.SetRejectMessage("\n延長する配線を選択して下さい。");

                    var res = ed.GetEntity(ope);
                    // The loop ends only when IsCancel reports true; any other result either
                    // extends the picked wire or prompts again.
                    if (res.IsCancel()) {
                        //キャンセルされた場合は終了
                        break;
                    }

                    if (!res.ObjectId.IsNull) {
                        //交点を近くを取得してセグメント延長
                        Segment segment = null;

                        CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) => {
                            var factory = new PageObjectFactory(tran, db, pageId);
                            segment = factory.GetSymbol<Segment>(res.ObjectId);
                            return true;
                        });

                        //配線以外の場合は処理中断
                        if (segment == null) {
                            ed.WriteMessage("\n配線を選択してください。");
                        } else {

                            var modifiedWireHandles = new HashSet<string>();

                            // A failed extension adds no handle, so only successful picks
                            // contribute a set.
                            if (!GetExtendObjectNearPoint(doc, ed, segment, res.PickedPoint, modifiedWireHandles, removedWireNos)) {

                                ed.WriteMessage("\n延長先が取得出来ませんでした。");
                            }

                            if (modifiedWireHandles.Any()) {
                                modifiedWireHandlesGroup.Add(modifiedWireHandles);
                            }
                        }
                    }
                }

                if (removedWireNos.Any()) {
                    CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) => {
                        WireNoUtils.DeleteWireNosWithClones(tran, db, ed, removedWireNos);
                        return true;
                    });
                }

                // Node rendering covers the handles of every pick at once, before wire info is
                // updated group by group.
                if (modifiedWireHandlesGroup.Any()) {

                    IEnumerable<TypedValue> filterValues = null;
                    CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) => {
                        filterValues = EVNETO.Common.Utility.DwgInfoUtils.GetLockLayersFilterString(db);
                        return true;
                    });

                    //線情報の更新対象番号ごとに対象オブジェクトを上書きしておく
                    //from/toを除いた配線情報／(作成した状態で)接続情報
                    var segmentNodeRenderer = new WireNodeRenderer(_pageInfo, filterValues, false);
                    segmentNodeRenderer.RenderNodes(doc, modifiedWireHandlesGroup.SelectMany(set => set));

                    //配線情報更新
                    var updater = new WireInfoUpdater(_pageInfo, filterValues);

                    String resLog = null;
                    // resLog is passed by reference, and the first group that leaves a non-blank
                    // message stops the remaining updates.
                    foreach (var modifiedWireHandles in modifiedWireHandlesGroup) {
                        updater.ExecuteUpdate(doc, modifiedWireHandles, ref resLog);
                        if (!string.IsNullOrWhiteSpace(resLog)) {
                            break;
                        }
                    }

                    // A message cancels the command: it is shown and logged, one undo step is
                    // queued with SendStringToExecute, and the connected-page check below is
                    // skipped.
                    if (!string.IsNullOrWhiteSpace(resLog)) {
                        System.Windows.Forms.MessageBox.Show(resLog);
                        IJEApp.SystemManager.Instance.LOGGER.WarnFormat("処理キャンセル、ロールバック実行 : {0}", resLog);
                        doc.SendStringToExecute(".UNDO 1 ", true, false, false);
                        return;
                    }
                }


                // This point is reached only if no update reported a message; a non-null result is
                // passed to ConnectedPageUpdater as its second argument.
                var modified = wireSymbolTracker.Evaluate();
                if (modified != null) {
                    IJEApp.SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                    ConnectedPageUpdater.ExecuteCommand(doc, modified, null);
                }

            } catch (Exception ex) {
                // Exceptions are logged and shown instead of propagating; finally still disposes
                // the UCS reset and calls Exit.
                IJEApp.SystemManager.Instance.LOGGER.Fatal("配線延長", ex);
                Message.ErrorFormat("配線延長コマンド実行中にエラーが発生しました。\r\n\r\n例外：{0}", ex.Message);
            } finally {
                if(ucsReseter != null) ucsReseter.Dispose();
                Exit();
            }
        }
        #endregion オーバーライドメソッド
    }
}
