/*
 * Walks the wiring of one page breadth-first from a start segment. For each endpoint it reaches,
 * it reports how many distinct directions segments leave that point in. Search keeps a queue of
 * segments to visit, a set of visited handles and a set of visited points. For each endpoint not
 * yet visited it calls SearchByPoint, which scans every Segment symbol on the page, enqueues
 * segments ending there, and returns the direction count handed to the caller's callback. All
 * lookups go through a PageObjectFactory built in the constructor from the caller's transaction
 * and database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;

namespace EVNETO.Command.Helper
{
    /// <summary>
    ///     ページ図面上のワイヤーエレメントからノード描画さべき点を収集するインスタンスを表現します。
    /// </summary>
    public class WireNodeSearcher
    {
        private readonly PageObjectFactory _factory;
        private readonly Editor _editor;
        /// <summary>
        /// Maximum distance from a segment's line to a point for that segment to be a candidate in
        /// SearchByPoint. It defaults to Tolerance.Global.EqualPoint.
        /// </summary>
        private readonly double _tolerance;
        private readonly SelectionFilter _selectionFilter;
        private readonly Database _db;
        /// <summary>
        /// When false, SearchByPoint enqueues nothing, so Search examines only the start segment's
        /// two endpoints.
        /// </summary>
        private bool isSearchNext;

        /// <summary>
        ///     指定したページに対する探索器を初期化します。
        /// </summary>
        /// <param name="tran">トランザクションオブジェクト</param>
        /// <param name="ed">図面エディター</param>
        /// <param name="currentPageNodeId">現在のページノードのID</param>
        /// <param name="filterValues">追加フィルター情報</param>
        public WireNodeSearcher(Transaction tran, Database db, Editor ed, long currentPageNodeId, IEnumerable<TypedValue> filterValues, double tol, bool isSerchNext)
        {
            _editor = ed;
            _tolerance = tol;
            isSearchNext = isSerchNext;
            _db = db;
            _factory = new PageObjectFactory(tran, db, currentPageNodeId);
            var typedValues = new List<TypedValue>(filterValues)
            {
                new TypedValue((int) (DxfCode.ExtendedDataRegAppName), typeof(Segment).Name) // 絞り込み条件 : Segment
            };

            _selectionFilter = new SelectionFilter(typedValues.ToArray());
        }

        public WireNodeSearcher(Transaction tran, Database db, Editor ed, long currentPageNodeId, IEnumerable<TypedValue> filterValues, bool isSerchNext)
            : this(tran, db, ed, currentPageNodeId, filterValues, Tolerance.Global.EqualPoint, isSerchNext)
        {
        }

        /// <summary>
        ///     指定された座標位置を含むシンボルエンティティを探索する。
        /// </summary>
        /// <remarks>
        ///     探索の結果、座標位置を端点とする線を得た場合、キューに送る。
        /// </remarks>
        /// <param name="pos">起点とする座標</param>
        /// <param name="openQueue">オープンとして探索すべきセグメント(配線)のキュー</param>
        /// <param name="closedSet">クローズ状態とみなされたオブジェクトのハンドルコレクション</param>
        /// <param name="searchNext">次の探索先に探索キューを追加するか</param>
        /// <returns>座標位置から伸びるセグメント(配線)の方向数。該当するセグメントが無い場合は-1</returns>
        private int SearchByPoint(Point3d pos, Queue<Segment> openQueue, ISet<string> closedSet, bool searchNext)
        {
            // A segment is a candidate when the closest point of its line is nearer than
            // _tolerance to pos. This includes segments passing through pos as well as those
            // ending there.
            Func<Curve3d, Point3d, bool> checkNearPoint = (curve, point) =>
            {
                if (curve == null) return false;
                var closest = curve.GetClosestPointTo(point);
                if (closest == null) return false;
                return closest.Point.DistanceTo(point) < _tolerance;
            };

            // Every Segment symbol on the page is scanned again for each point evaluated.
            var segments = _factory.GetAllSymbols<Segment>(_db);
            var intersects = new List<Segment>();
            foreach (var segment in segments)
            {
                using (var line = segment.GetAsLineSegment3d())
                {
                    if (checkNearPoint(line, pos)) intersects.Add(segment);
                }
            }
            // Search treats -1 like 0 and does not run the callback.
            if (intersects.Count <= 0) return -1;
            // キューに追加する都合上、１線分づつ実行する。
            var count = new HashSet<Vector3d>();
            // Only candidates whose link 0 has an endpoint equal to pos contribute. The unit
            // vector from pos toward the other end goes into a set, so duplicate directions count
            // once. At a T-junction with segments toward (+1,0), (-1,0) and (0,+1) the result is
            // 3.
            foreach (var intersect in intersects)
            {
                if (intersect == null) continue;
                var link = intersect.GetLink(0);
                if (!(pos.IsEqualTo(link.GetFromPoint()) || pos.IsEqualTo(link.GetToPoint()))) continue;
                var to = pos.IsEqualTo(link.GetFromPoint()) ? link.GetToPoint() : link.GetFromPoint();
                var vec = (to - pos).GetNormal();
                count.Add(vec);
                // Visited segments are not enqueued. A segment enqueued twice is dropped when
                // dequeued in Search.
                if (searchNext && !closedSet.Contains(intersect.Handle)) openQueue.Enqueue(intersect);
            }
            return count.Count;
        }

        /// <summary>
        ///     指定したセグメントにつながっているセグメントを順に探索する
        /// </summary>
        /// <param name="start">探索開始セグメント</param>
        /// <param name="func">セグメントの節点に処理を加えるデリゲート。引数は第一節点座標。第２は接続数。</param>
        /// <returns>探索したセグメントのハンドル</returns>
        public IEnumerable<string> Search(Segment start, Action<Point3d, int> func)
        {
            // A null start returns an empty handle set without searching.
            var closeSegments = new HashSet<string>();
            if (start == null) return closeSegments;
            var watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            var searchNext = new Queue<Segment>();      // 検索キュー
            // An endpoint shared by several segments is evaluated once, as far as the set finds
            // the points equal.
            var closedNodes = new HashSet<Point3d>();   // 探索クローズノードポイント

            searchNext.Enqueue(start);

            var stepCount = 0;
            while (0 < searchNext.Count)
            {
                // 探索キュー先頭を検索先としてセット
                var targetSegment = searchNext.Dequeue();
                var handle = targetSegment.Handle;
                // A segment can be queued more than once before it is visited; later copies are
                // dropped here.
                if (closeSegments.Contains(handle)) continue;

                closeSegments.Add(handle);
                var link = targetSegment.GetLink(0);

                // 探索済みノードでなければ探索する
                var from = link.GetFromPoint();
                // The point is marked visited whether or not any segment ended there. The callback
                // runs only for a positive count.
                if (!closedNodes.Contains(from))
                {
                    var count = SearchByPoint(from, searchNext, closeSegments, isSearchNext);
                    if (0 < count) ExecuteAction(from, count, func);
                    closedNodes.Add(from);
                }
                var to = link.GetToPoint();
                if (!closedNodes.Contains(to))
                {
                    var count = SearchByPoint(to, searchNext, closeSegments, isSearchNext);
                    if (0 < count) ExecuteAction(to, count, func);
                    closedNodes.Add(to);
                }
            }

            watch.Stop();
            SystemManager.Instance.LOGGER.InfoFormat("連結配線処理：処理数={0}, 処理時間={1} [msec]", stepCount, watch.ElapsedMilliseconds);

            // Holds every visited segment handle, the start included.
            return closeSegments;
        }

        /// <summary>
        ///     ワイヤエレメントの節点に効果を与える処理を含むデリゲートを実行する。
        /// </summary>
        /// <param name="node">処理する節点</param>
        /// <param name="count">接続数</param>
        /// <param name="func">実行する処理</param>
        private void ExecuteAction(Point3d node, int count, Action<Point3d, int> func)
        {
            try
            {
                // Exceptions from the callback are logged and swallowed, so one failing point does
                // not stop the traversal.
                func(node, count);
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Error("WireNodeに対する処理適用エラー", e);
            }
        }
    }
}
