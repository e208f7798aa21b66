/*
 * Finds junction points in the wiring of the current page and draws circle node symbols on them.
 * It also removes node symbols that no longer sit on a junction. The public RenderNodes overloads
 * resolve their start segments and pass them to the private RenderNodes. That method runs a
 * WireNodeSearcher traversal in a read transaction, keeps points with three or more connection
 * directions, drops points that already carry a node, and creates the rest in a second
 * transaction. The Refresh methods pick existing node symbols on the whole page or inside a
 * rectangle, count the segments ending at each node's center, and delete nodes with two or fewer.
 * The filter values and the search-next flag given to the constructor are shared by every search
 * and selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;

namespace EVNETO.Command.Helper
{
    /// <summary>
    ///     ページ図面上のワイヤーエレメントからノード描画さべき点を収集し、ノードを描画します。
    /// </summary>
    public class WireNodeRenderer
    {
        /// <summary>
        /// Extra selection-filter entries used by every selection here. Each use copies them into a
        /// new list and appends the XData application name of the wanted type, so the stored
        /// sequence itself is not extended.
        /// </summary>
        private readonly IEnumerable<TypedValue> _filterValues;
        /// <summary>
        /// Page whose transaction manager and object factory every search, render and refresh works
        /// on.
        /// </summary>
        private readonly PageNode _currentPage;

        /// <summary>
        /// Passed to each WireNodeSearcher. When false, SearchByPoint enqueues nothing, so a
        /// traversal examines only the two endpoints of its start segment and does not follow
        /// connected segments.
        /// </summary>
        private bool _isSearchNext;

        /// <summary>
        ///     指定したページに対する探索器を初期化します。
        /// </summary>
        /// <param name="curPage">探索器の対象ページとなるページノード</param>
        public WireNodeRenderer(PageNode curPage, IEnumerable<TypedValue> typedValues, bool isSearchNext)
        {
            _currentPage = curPage;
            // The sequence reference is stored as given; copies are made at each selection.
            _filterValues = typedValues;
            _isSearchNext = isSearchNext;
        }

        /// <summary>
        ///     指定のハンドルに該当する「Segment」セグメントエンティティから、現在のレイヤに描画される全ての
        ///     ワイヤーエレメントを探索して、接続数が３個以上の点にノードを描画します。
        /// </summary>
        /// <remarks>
        ///     指定したページに配置された「Segment」から始めて、接続された配線を探索して
        ///     図面領域にノードシンボルを描画します。
        /// </remarks>
        public int RenderNodes(Document doc, IEnumerable<string> segmentHandles)
        {
            // nodeCount sums the nodes created over all starts; count only numbers the starts for
            // the log.
            var nodeCount = 0;
            var count = 0;

            // Shared across all starts, so handles reached by an earlier traversal are skipped. A
            // wire network listed by several handles is then searched and drawn once.
            var closedSegments = new HashSet<string>();
            var manager = PageTransactionManager.GetForCurrentPage(doc, _currentPage, false);
            foreach (var handle in segmentHandles)
            {
                if (closedSegments.Contains(handle))
                {
                    SystemManager.Instance.LOGGER.InfoFormat("探索済み、処理スキップ : handle={0}", handle);
                    continue;
                }

                Segment segment = null;
                // The segment is looked up in its own read transaction before the traversal opens
                // another one.
                manager.Read((tran, db, pageId) =>
                {
                    var factory = new PageObjectFactory(tran, db, pageId);
                    // The as cast turns any wire element that is not a Segment into null, which is
                    // then logged and skipped.
                    segment = factory.GetWireElement(DwgInfoUtils.ToObjectId(db, handle)) as Segment;
                    return true;
                });

                if (segment == null)
                {
                    SystemManager.Instance.LOGGER.WarnFormat("セグメント取得失敗、処理スキップ : handle={0}", handle);
                    continue;
                }

                SystemManager.Instance.LOGGER.InfoFormat("ノード描画セグメント探索 : step={0}, start={1}", count, segment.Handle);
                // Passing the shared set lets the private overload add every handle this traversal
                // visited.
                nodeCount += RenderNodes(doc, segment, closedSegments);
                count++;
            }

            return nodeCount;
        }

        /// <summary>
        ///     指定のハンドルに該当する「Segment」セグメントエンティティから、現在のレイヤに描画される全ての
        ///     ワイヤーエレメントを探索して、接続数が３個以上の点にノードを描画します
        /// </summary>
        /// <remarks>
        ///     指定したページに配置された「Segment」から始めて、接続された配線を探索して
        ///     図面領域にノードシンボルを描画します。
        /// </remarks>
        /// <param name="doc">現在編集中のグラフィック図面</param>
        /// <param name="segmentHandle">最初に調査するセグメントのハンドル</param>
        /// <returns>描画されるノード数</returns>
        public int RenderNodes(Document doc, string segmentHandle)
        {
            // Single start, so no visited set is kept and a null set is passed on through the
            // Segment overload.
            var manager = PageTransactionManager.GetForCurrentPage(doc, _currentPage, false);
            Segment segment = null;
            manager.Read((tran, db, pageId) =>
            {
                var factory = new PageObjectFactory(tran, db, pageId);
                segment = factory.GetWireElement(DwgInfoUtils.ToObjectId(db, segmentHandle)) as Segment;
                return true;
            });

            if (segment == null)
            {
                SystemManager.Instance.LOGGER.WarnFormat("セグメント取得失敗、処理終了 : handle={0}", segmentHandle);
                return 0;
            }

            return RenderNodes(doc, segment);
        }

        /// <summary>
        ///     指定のセグメントから始めて、現在のレイヤに描画される全ての
        ///     ワイヤーエレメントを探索して、接続数が３個以上の点にノードを描画します
        /// </summary>
        /// <remarks>
        ///     指定したページに配置された「Segment」から始めて、接続された配線を探索して
        ///     図面領域にノードシンボルを描画します。
        /// </remarks>
        /// <param name="doc">現在編集中のグラフィック図面</param>
        /// <param name="segments">ノードの要否を調査するセグメント群</param>
        /// <returns>新規に描画されたノード数</returns>
        public int RenderNodes(Document doc, IEnumerable<Segment> segments)
        {
            var nodeCount = 0;
            var count = 0;

            var closedSegments = new HashSet<string>();
            // Same skip-and-accumulate logic as the handle list overload, but the Segment objects
            // are given directly and no lookup transaction is needed.
            foreach (var segment in segments)
            {
                if (closedSegments.Contains(segment.Handle))
                {
                    SystemManager.Instance.LOGGER.InfoFormat("探索済み、処理スキップ : handle={0}", segment.Handle);
                    continue;
                }

                SystemManager.Instance.LOGGER.InfoFormat("ノード描画セグメント探索 : step={0}, start={1}", count, segment.Handle);
                nodeCount += RenderNodes(doc, segment, closedSegments);
                count++;
            }

            return nodeCount;
        }

        /// <summary>
        ///     指定のセグメントから始めて、現在のレイヤに描画される全ての
        ///     ワイヤーエレメントを探索して、接続数が３個以上の点にノードを描画します
        /// </summary>
        /// <remarks>
        ///     指定したページに配置された「Segment」から始めて、接続された配線を探索して
        ///     図面領域にノードシンボルを描画します。
        /// </remarks>
        /// <param name="doc">現在編集中のグラフィック図面</param>
        /// <param name="start">ノードの要否を調査するセグメント</param>
        /// <returns>新規に描画されたノード数</returns>
        public int RenderNodes(Document doc, Segment start)
        {
            // A null visited set means the handles this traversal reaches are not recorded.
            return RenderNodes(doc, start, null);
        }

        /// <summary>
        ///     指定のセグメントから始めて、現在のレイヤに描画される全ての
        ///     ワイヤーエレメントを探索して、接続数が３個以上の点にノードを描画します
        /// </summary>
        /// <remarks>
        ///     指定したページに配置された「Segment」から始めて、接続された配線を探索して
        ///     図面領域にノードシンボルを描画します。
        /// </remarks>
        /// <param name="doc">現在編集中のグラフィック図面</param>
        /// <param name="start">ノードの要否を調査するセグメント</param>
        /// <param name="closedSegments">探索済みセグメントコレクション。nullが指定可能。</param>
        /// <returns>新規に描画されたノード数</returns>
        private int RenderNodes(Document doc, Segment start, ISet<string> closedSegments)
        {
            var ed = doc.Editor;
            var manager = PageTransactionManager.GetForCurrentPage(doc, _currentPage, false);

            // ノード検索
            IEnumerable<string> searchedSegments = null;
            // Filled by the searcher callback with each point whose count is above 2. A T-junction
            // with segments leaving in three directions yields 3 and is kept; a bend or straight
            // continuation yields 2 and is not.
            var nodes = new List<Point3d>();
            var result = manager.Read((tran, db, pageId) =>
            {
                // The searcher is built from this read transaction's objects and is used only
                // inside this lambda.
                var wireNodeSearcher = new WireNodeSearcher(tran, db, ed, pageId, _filterValues, _isSearchNext);
                searchedSegments = wireNodeSearcher.Search(start, (node, count) =>
                {
                    SystemManager.Instance.LOGGER.DebugFormat("Node pos={0}, count={1}", node, count);
                    if (2 < count)
                    {
                        nodes.Add(node);
                    }
                });

                return true;
            });

            // If Read reports failure, nothing is drawn and closedSegments is not updated. A later
            // start may then reach the same segments again.
            if (!result)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("ノード取得失敗、処理中断 : 起点セグメント={0}", start.Handle);
                return 0;
            }

            // closedSegments is null when called through the single-start overloads.
            if (closedSegments != null)
            {
                closedSegments.UnionWith(searchedSegments);
            }

            // With no junction points, no write transaction is opened.
            if (nodes.Count() <= 0)
            {
                SystemManager.Instance.LOGGER.Info("ノード描画不要");
                return 0;
            }
            SystemManager.Instance.LOGGER.InfoFormat("ノードが必要な点数 : count={0}", nodes.Count());

            // ノード描画
            // 重複しているノードに対しては描画しない
            var newNodes = nodes.Where(node => GetNodeObjectIds(doc, node).Count() == 0).ToList();
            SystemManager.Instance.LOGGER.InfoFormat("ノード新規描画が必要な点数 : count={0}", newNodes.Count());

            var nodeCount = 0;
            // The current UCS is read once and used for every symbol created below.
            var cs = doc.Editor.CurrentUserCoordinateSystem;
            // All new nodes are created in one Execute call. nodeCount is incremented after each
            // AppSave, whatever AppSave returns.
            manager.Execute((tran, db, pageId) =>
            {
                foreach (var pos in newNodes)
                {
                    var circleNode = CircleNodeSymbol.CreateSymbol(tran, db, cs, pos);
                    circleNode.AppSave(tran, db);
                    nodeCount++;
                }
                return true;
            });

            return nodeCount;
        }

        /// <summary>
        ///     再計算を要するノードの再描画を行います。
        /// </summary>
        /// <param name="doc">現在編集中のグラフィック図面</param>
        /// <returns>再描画したノードの数</returns>
        /// <remarks>
        ///     再描画対象ノードは以下の基準で特定します。
        ///     <list type="bullet">
        ///         <item>
        ///             <description>接続線分の個数が2以下（配線の延長線上）にあるノードは対象に含まれません</description>
        ///         </item>
        ///         <item>
        ///             <description>接続線分の個数が3以上（曲がり・追加点等）にあるノードは対象に含まれます</description>
        ///         </item>
        ///     </list>
        /// </remarks>
        public int RefreshNodesInPage(Document doc)
        {
            // This selector ignores position: every entity in the drawing that matches the filter
            // is a candidate. A null selection result becomes an empty array.
            return RefreshNodes(doc, filter =>
            {
                var results = doc.Editor.SelectAll(filter);
                if (results == null || results.Value == null) return new ObjectId[0];
                return results.Value.GetObjectIds();
            });
        }

        /// <summary>
        ///     指定された矩形範囲内の再計算を要するノードの再描画を行います。
        /// </summary>
        /// <param name="doc">現在編集中のグラフィック図面</param>
        /// <param name="min">対象矩形範囲の図面座標。Minimum</param>
        /// <param name="max">対象矩形範囲の図面座標。Maximum</param>
        /// <returns>再描画したノードの数</returns>
        /// <remarks>
        ///     再描画対象ノードは以下の基準で特定します。
        ///     <list type="bullet">
        ///         <item>
        ///             <description>配線の延長線上にあるノードは対象に含まれません</description>
        ///         </item>
        ///         <item>
        ///             <description>曲がり・追加点等にあるノードは対象に含まれます</description>
        ///         </item>
        ///     </list>
        /// </remarks>
        public int RefreshNodesInRect(Document doc, Point3d min, Point3d max)
        {
            // This selector keeps only filtered entities whose bounds meet or enclose the
            // rectangle from min to max, as decided by GetIntersectNodes.
            return RefreshNodes(doc, filter => GetIntersectNodes(filter, doc, min, max));
        }

        /// <summary>
        ///     指定された条件に一致する図形に対して、再計算を要するノードの再描画を行います。
        /// </summary>
        /// <param name="doc">現在編集中のグラフィック図面</param>
        /// <param name="selector">選択条件を指定して、図形のIDを返却するメソッド</param>
        /// <returns>削除したノードの数</returns>
        /// <remarks>
        ///     再描画対象ノードは以下の基準で特定します。
        ///     <list type="bullet">
        ///         <item>
        ///             <description>配線の延長線上にあるノードは対象に含まれません</description>
        ///         </item>
        ///         <item>
        ///             <description>曲がり・追加点等にあるノードは対象に含まれます</description>
        ///         </item>
        ///     </list>
        /// </remarks>
        private int RefreshNodes(Document doc, Func<SelectionFilter, IEnumerable<ObjectId>> selector)
        {
            var ed = doc.Editor;

            // 指定矩形領域内の節点の対象外ノード（配線延長上にあるノード）を削除
            var selected = GetIntersectsNodeObjectIds(selector);
            // Returns early without opening a transaction when no node symbol is selected.
            if (selected.Count() == 0)
            {
                SystemManager.Instance.LOGGER.Info("指定領域内にノード無し、ノード再描画不要");
                return 0;
            }
            SystemManager.Instance.LOGGER.InfoFormat("指定領域内の既存ノード数 ={0}", selected.Count());

            // Segment の絞り込み条件を含んだ filterValues
            var existConnectCapacity2 = new List<TypedValue>(_filterValues);
            existConnectCapacity2.Add(new TypedValue((int)(DxfCode.ExtendedDataRegAppName), typeof(Segment).Name));

            var renderCount = 0;
            var nodes = new List<CircleNodeSymbol>();
            // One transaction covers loading, counting and deleting, and it is committed once at
            // the end.
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                var factory = new PageObjectFactory(tr, doc.Database, _currentPage.Id.Id);
                // All Segment symbols on the page are loaded once and reused for every node.
                IList<Segment> segments = factory.GetAllSymbols<Segment>(doc.Database);
                foreach (var nodeId in selected)
                {
                    var node = new CircleNodeSymbol(nodeId);
                    // A node that fails to load is skipped, so it is neither kept nor deleted.
                    var ret = node.AppLoad(tr, doc.Database);
                    if (!ret)
                    {
                        SystemManager.Instance.LOGGER.ErrorFormat("NodeSymbolのロード失敗、処理スキップ : handle={0}", nodeId.Handle);
                        continue;
                    }

                    var center = node.GetPosition();
                    // A square of half-width Tolerance.Global.EqualPoint around the center, at Z =
                    // 0, is used to find segments reaching the node.
                    var rectMin = new Point3d(center.X - Tolerance.Global.EqualPoint, center.Y - Tolerance.Global.EqualPoint, 0);
                    var rectMax = new Point3d(center.X + Tolerance.Global.EqualPoint, center.Y + Tolerance.Global.EqualPoint, 0);
                    var count = 0;
                    // Only segments crossing an edge of that square are candidates. Of those, only
                    // segments with an endpoint equal to the center are counted, so a wire passing
                    // straight through the node adds nothing.
                    foreach (var segment in GetIntersectSegments(rectMin, rectMax, segments))
                    {
                        // ノード位置を端点とするセグメントのみ数える
                        if (!segment.GetFromPoint().IsEqualTo(center))
                        {
                            if (!segment.GetToPoint().IsEqualTo(center))
                            {
                                continue;
                            }
                        }
                        count++;
                    }

                    // 配線延長でノードが配置されていたら削除する
                    if (2 < count)
                    {
                        SystemManager.Instance.LOGGER.DebugFormat("変更無しノード {0} : 接続セグメント数 count={1}", nodeId.Handle, count);
                        continue;
                    }

                    // Nodes with three or more ending segments were kept above. A node where two
                    // segments meet end to end gives count 2 and is scheduled for deletion, as is
                    // a node with no ending segment (count 0).
                    SystemManager.Instance.LOGGER.DebugFormat("削除予定ノード {0} : 接続セグメント数が２個以下 count={1}", nodeId.Handle, count);
                    nodes.Add(node);
                }

                SystemManager.Instance.LOGGER.InfoFormat("指定領域内の削除予定ノード数 ={0}", nodes.Count());
                // renderCount counts only nodes whose AppSave after Delete returned true. That
                // deleted count is the method's result.
                foreach (var node in nodes)
                {
                    node.Delete();
                    if (node.AppSave(tr, doc.Database)) renderCount++;
                }

                tr.Commit();
            }

            if (0 < renderCount)
            {
                SystemManager.Instance.LOGGER.InfoFormat("指定領域内のノード削除 : count={0}", renderCount);
            }

            return renderCount;
        }

        /// <summary>
        ///     指定した図面で指定した座標の近傍に配置されたノードのオブジェクトIDを得る
        /// </summary>
        /// <param name="doc">対象図面</param>
        /// <param name="pos">対象座標</param>
        /// <returns>対象のオブジェクトID</returns>
        private IEnumerable<ObjectId> GetNodeObjectIds(Document doc, Point3d pos)
        {
            // The square is built at Z = 0 whatever pos.Z is. Any node symbol whose bounds meet or
            // enclose it counts as already present at pos.
            var rectMin = new Point3d(pos.X - Tolerance.Global.EqualPoint, pos.Y - Tolerance.Global.EqualPoint, 0);
            var rectMax = new Point3d(pos.X + Tolerance.Global.EqualPoint, pos.Y + Tolerance.Global.EqualPoint, 0);

            return GetIntersectsNodeObjectIds(doc, rectMin, rectMax);
        }

        /// <summary>
        ///     指定した図面の指定した矩形領域に交差するノードのオブジェクトIDを得る
        /// </summary>
        /// <param name="doc">対象図面</param>
        /// <param name="min">矩形領域の図面座標。Minimum</param>
        /// <param name="max">矩形領域の図面座標。Maximum</param>
        /// <returns>オブジェクトID</returns>
        private IEnumerable<ObjectId> GetIntersectsNodeObjectIds(Document doc, Point3d min, Point3d max)
        {
            // Binds the rectangle into a selector so the filter-building overload below can be
            // shared with RefreshNodes.
            return GetIntersectsNodeObjectIds(filter => GetIntersectNodes(filter, doc, min, max));
        }

        /// <summary>
        ///     現在ページに描画されるノードのオブジェクトIDを取得する。
        /// </summary>
        /// <param name="selector">選択条件を指定して、図形のIDを返却するメソッド</param>
        /// <returns>オブジェクトID</returns>
        private IEnumerable<ObjectId> GetIntersectsNodeObjectIds(Func<SelectionFilter, IEnumerable<ObjectId>> selector)
        {
            // A new list holding the shared filter values plus the CircleNodeSymbol XData
            // application name, so that only node symbols are selected.
            var existConnectCapacity1 = new List<TypedValue>(_filterValues);
            existConnectCapacity1.Add(new TypedValue((int)(DxfCode.ExtendedDataRegAppName), typeof(CircleNodeSymbol).Name));
            var filter = new SelectionFilter(existConnectCapacity1.ToArray());
            var candidate = selector(filter);
            // An empty result becomes a new empty array; otherwise the selector's own sequence is
            // returned.
            if (candidate.Count() <= 0) return new ObjectId[0];

            return candidate;
        }

        /// <summary>
        ///     指定したリストから指定した矩形範囲に含まれるワイヤーエレメントを取得する
        /// </summary>
        /// <param name="pMin">矩形範囲のInsertion</param>
        /// <param name="pMax">矩形範囲のExtension</param>
        /// <param name="segments">検査対象のワイヤーエレメント</param>
        /// <returns>範囲内に含まれたワイヤーエレメント</returns>
        private IEnumerable<Segment> GetIntersectSegments(Point3d pMin, Point3d pMax, IEnumerable<Segment> segments)
        {
            var intersects = new List<Segment>();
            foreach (var segment in segments)
            {
                // A null segment, or one without a line form, is skipped.
                var line = segment?.GetAsLineSegment3d();
                if (line == null) continue;
                // A segment is kept when it intersects at least one of the rectangle's four edges.
                if (!GetRectangleLines(pMin, pMax).Any(x =>
                {
                    var intersect = x.IntersectWith(line);
                    if (intersect == null) return false;
                    return intersect.Any();
                }))
                {
                    continue;
                }

                intersects.Add(segment);
            }
            return intersects;
        }

        /// <summary>
        ///     指定した矩形範囲内に含まれてるノードのオブジェクトIDを取得する。
        /// </summary>
        /// <param name="filter">対象図面からオブジェクトIDを取り出すための抽出条件</param>
        /// <param name="doc">対象図面</param>
        /// <param name="pMin">矩形領域のInsertion</param>
        /// <param name="pMax">矩形領域のExtension</param>
        /// <returns>矩形領域内のオブジェクトIDリスト</returns>
        private IEnumerable<ObjectId> GetIntersectNodes(SelectionFilter filter, Document doc, Point3d pMin, Point3d pMax)
        {
            var result = new List<ObjectId>();
            var targetRegionLines = GetRectangleLines(pMin, pMax);
            // Candidates come from SelectAll over the whole drawing with the given filter. The
            // rectangle test is then done here on each object's bounds inside an Execute
            // transaction.
            PageTransactionManager.GetForCurrentPage(doc, _currentPage, false)
                .Execute((tran, db, pageId) =>
                {
                    // A null anywhere along this chain yields no candidates and an empty result.
                    var objectIds = doc?.Editor?.SelectAll(filter)?.Value?.GetObjectIds();
                    if (objectIds == null) return true;
                    foreach (var candidate in objectIds)
                    {
                        var dbObj = tran.GetObject(candidate, OpenMode.ForRead);
                        if (dbObj == null) continue;
                        var minNode = dbObj.Bounds.Value.MinPoint;
                        // There are two strict containment cases. Either the bounds enclose the
                        // rectangle: bounds (9,9)-(11,11) around a query square
                        // (9.99,9.99)-(10.01,10.01) take the first branch. Or the rectangle
                        // encloses the bounds, as for a node lying inside a large query region.
                        var maxNode = dbObj.Bounds.Value.MaxPoint;

                        // 内包している場合すぐリストに追加する
                        if ((minNode.X < pMin.X && minNode.Y < pMin.Y && maxNode.X > pMax.X && maxNode.Y > pMax.Y) ||
                            (minNode.X > pMin.X && minNode.Y > pMin.Y && maxNode.X < pMax.X && maxNode.Y < pMax.Y))
                        {
                            result.Add(candidate);
                            continue;
                        }

                        // 外部からの交差をチェック
                        var count = 0;
                        // Otherwise each of the four bounds edges is tested against the four
                        // rectangle edges, and one touching edge is enough. For example, bounds
                        // (0,0)-(2,2) against rectangle (1,1)-(3,3): the bounds' top edge at y=2
                        // crosses the rectangle's left edge at x=1, so the object is included.
                        foreach (var objLine in GetRectangleLines(dbObj.Bounds.Value.MinPoint, dbObj.Bounds.Value.MaxPoint))
                        {
                            if (targetRegionLines.Any(x =>
                            {
                                var intersect = x.IntersectWith(objLine);
                                if (intersect == null) return false;
                                return intersect.Any();
                            }))
                            {
                                count++;
                            }
                        }

                        if (count > 0)
                        {
                            result.Add(candidate);
                        }
                    }
                    return true;
                });

            return result;
        }

        /// <summary>
        ///     指定した矩形の図面座標から矩形を構成する4本の線分を取得する
        /// </summary>
        /// <param name="pMin">矩形のInsertion</param>
        /// <param name="pMax">矩形のExtension</param>
        /// <returns>構成する4本の線分</returns>
        private IEnumerable<LineSegment3d> GetRectangleLines(Point3d pMin, Point3d pMax)
        {
            // Corners run top-left, top-right (pMax), bottom-right, bottom-left (pMin). The two
            // built corners take the mean Z while pMin and pMax keep their own Z, so inputs both
            // at Z = 0 give a flat rectangle.
            var pLeftTop = new Point3d(pMin.X, pMax.Y, (pMin.Z + pMax.Z) / 2);
            var pRightBottom = new Point3d(pMax.X, pMin.Y, (pMin.Z + pMax.Z) / 2);
            // This is an iterator, so each enumeration builds four new LineSegment3d objects;
            // GetIntersectSegments enumerates once per segment.
            yield return new LineSegment3d(pLeftTop, pMax);     // 上
            yield return new LineSegment3d(pMax, pRightBottom); // 右
            yield return new LineSegment3d(pRightBottom, pMin); // 下
            yield return new LineSegment3d(pMin, pLeftTop);     // 左
        }
    }
}
