/*
 * Merges a wiring segment with the non-oblique segments around it on a page.
 * SearchAndCreateSegmentMerger selects objects in a crossing window around the segment, sorts each
 * neighbor into one of nine relation lists, and returns a merger holding those lists. Neighbors
 * are sorted by orientation and by where their endpoints meet the segment. MergeAll then runs
 * fixed steps: trim parallel overlaps, join included segments, split perpendicular neighbors and
 * join parallel ones at each end, split the segment where perpendicular neighbors touch its
 * middle, and copy a wire number from overlap pieces. CurrentSegment and ResultSegments follow the
 * live segment as joins and splits replace it, while _originalSegment keeps the starting geometry
 * for trims and splits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common;
using EVNETO.ProjectObject;
using EVNETO.PageObject;
using SystemManager = EVNETO.Common.IJEApp.SystemManager;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// セグメントのマージクラス
    /// 基準セグメント`segment`に対して、周辺セグメントの端点が重なりや中間に接した場合に、
    /// 基準セグメントを追加セグメントの形状に合わせて新規作成する
    /// </summary>
    public class SegmentMerger
    {
        //　メンバ変数定義      
        readonly Matrix3d _coordSpace;
        /// <summary>
        /// Page ordering rule used to rank segments when deciding which one keeps a wire number, in
        /// JoinSegments and MergeWireNoWithOverlaps.
        /// </summary>
        readonly OrderInPage _orderInPage;

        /// <summary>
        /// Copy of the starting segment's From and To points, taken at construction. Trims, middle
        /// splits and the result ordering use it, so they stay on the original geometry after joins
        /// have replaced CurrentSegment.
        /// </summary>
        readonly LineSegment3d _originalSegment;
        /// <summary>
        /// Null until PrepareOverlap runs. Afterwards it holds the live trimmed pieces lying on the
        /// original From point, and the list may be empty.
        /// </summary>
        IEnumerable<Segment> _overlapAtFromPoint;    // 対象セグメントのFrom側端点に重なる水平セグメント
        /// <summary>
        /// Same as the From list but for pieces on the original To point. A piece lying on both
        /// points is placed only in the From list.
        /// </summary>
        IEnumerable<Segment> _overlapAtToPoint;      // 対象セグメントのTo側端点に重なる水平セグメント

        //　インスタンス作成処理

        /// <summary>
        /// セグメントのマージクラスのインスタンスを作成
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="editor"></param>
        /// <param name="page"></param>
        /// <param name="filter"></param>
        /// <param name="segment"></param>
        /// <param name="optionalSegments"></param>
        /// <returns></returns>
        public static SegmentMerger SearchAndCreateSegmentMerger(Transaction tran, Database db, Editor editor, PageNode page, SelectionFilter filter, Segment segment, IEnumerable<Segment> optionalSegments = null, IEnumerable<string> ignoreHandles = null)
        {
            // マージ対象となる周囲のオブジェクトを取得
            var neighbors = SearchNeighborObjects(segment, editor, filter);
            // Returns null when the window finds nothing, and also for an oblique segment, since
            // SearchNeighborObjects reports that case as null.
            if (neighbors == null || neighbors.Length == 0)
            {
                SystemManager.Instance.LOGGER.Info($"セグメント周囲に取得できる対象セグメント無し : handle={segment.Handle}");
                return null;
            }

            // 周囲のセグメントを取得
            var sources = new List<Segment>();
            // GetSegments already drops the segment itself and oblique neighbors. ToList runs its
            // lazy iterator once, so RemoveAll can then filter the materialized list.
            var segments = GetSegments(tran, db, page, neighbors, segment).ToList();
            if (segments != null && ignoreHandles != null)
            {
                // Neighbors whose handle equals any entry in ignoreHandles are dropped before
                // classification.
                segments.RemoveAll(s => ignoreHandles.Any(h => h == s.Handle));
            }
            if (segments != null && segments.Any())
            {
                sources.AddRange(segments);
            }
            // Caller-supplied segments are added after the filtering, so they skip both the
            // ignore-handle filter and the oblique check.
            if (optionalSegments != null && optionalSegments.Any())
            {
                sources.AddRange(optionalSegments);
            }
            // Null is also returned when filtering left no candidate and no optional segment was
            // given.
            if (sources == null || sources.Count() == 0)
            {
                SystemManager.Instance.LOGGER.Info($"セグメント周囲に取得できる対象セグメント無し : handle={segment.Handle}");
                return null;
            }

            // 取得したセグメントに対して、対象セグメントとの位置関係を調査する(接続しているか、どこからか重なっているか)
            var perpendicularTouchInMiddle = new List<Segment>();
            var parallelOverlap = new List<Segment>();
            var parallelIncluded = new List<Segment>();

            var perpendicularConnectedAtFromPoint = new List<Segment>();
            var perpendicularTouchAtFromPoint = new List<Segment>();
            var parallelConnectedAtFromPoint = new List<Segment>();

            var perpendicularConnectedAtToPoint = new List<Segment>();
            var perpendicularTouchAtToPoint = new List<Segment>();
            var parallelConnectedAtToPoint = new List<Segment>();

            var otherReasons = 0;
            // Each candidate goes into at most one list, because the branches are tried in order
            // and the first match wins. Equal IsHorizontal results count as parallel, and anything
            // else counts as perpendicular.
            foreach (var s in sources)
            {
                SystemManager.Instance.LOGGER.Debug($"SEGMENT {s.Handle} {s}");
                if (segment.IsHorizontal() == s.IsHorizontal())
                {
                    // Both ends of s on the segment means s lies inside it. This test comes first,
                    // so a contained piece sharing an endpoint is never treated as an end
                    // connection.
                    if (segment.IsOn(s.GetFromPoint()) && segment.IsOn(s.GetToPoint()))
                    {
                        // 完全に内包される
                        SystemManager.Instance.LOGGER.Debug($"対象セグメントと水平で完全に内包される : src={segment.Handle}, dst={s.Handle}");
                        parallelIncluded.Add(s);
                    }
                    else if (ConnectedAtEndPoints(segment.GetFromPoint(), s) && !s.IsOn(segment.GetToPoint()))
                    {
                        // 相手のFromに接続する
                        SystemManager.Instance.LOGGER.Debug($"対象セグメントと端点(From)で水平に接続する : src={segment.Handle}, dst={s.Handle}");
                        // Chosen only when s shares the segment's From point and does not reach
                        // its To point. A same-orientation s that shares From but also covers To
                        // falls through to ParallelOverlap.
                        parallelConnectedAtFromPoint.Add(s);
                    }
                    else if (ConnectedAtEndPoints(segment.GetToPoint(), s) && !s.IsOn(segment.GetFromPoint()))
                    {
                        // 相手のToに接続する
                        SystemManager.Instance.LOGGER.Debug($"対象セグメントと端点(To)で水平に接続する : src={segment.Handle}, dst={s.Handle}");
                        parallelConnectedAtToPoint.Add(s);
                    }
                    else
                    {
                        // 水平に重なる
                        SystemManager.Instance.LOGGER.Debug($"対象セグメントと水平に重なる : src={segment.Handle}, dst={s.Handle}");
                        // Catch-all for the parallel case: partial overlaps, segments covering the
                        // whole target, and any other same-orientation neighbor found in the
                        // window.
                        parallelOverlap.Add(s);
                    }
                }
                else
                {
                    // Endpoint equality is tested before any IsOn check, so a perpendicular
                    // neighbor meeting the segment at one of its ends never lands in the
                    // middle-touch list.
                    if (ConnectedAtEndPoints(segment.GetFromPoint(), s))
                    {
                        // 相手のFromに接続する
                        SystemManager.Instance.LOGGER.Debug($"対象セグメントと端点(From)で垂直に接続する : src={segment.Handle}, dst={s.Handle}");
                        perpendicularConnectedAtFromPoint.Add(s);
                    }
                    else if (ConnectedAtEndPoints(segment.GetToPoint(), s))
                    {
                        // 相手のToに接続する
                        SystemManager.Instance.LOGGER.Debug($"対象セグメントと端点(To)で垂直に接続する : src={segment.Handle}, dst={s.Handle}");
                        perpendicularConnectedAtToPoint.Add(s);
                    }
                    else if (segment.IsOn(s.GetFromPoint()) || segment.IsOn(s.GetToPoint()))
                    {
                        // 中間のどこかに接している
                        SystemManager.Instance.LOGGER.Debug($"対象セグメントと中間で垂直に接する : src={segment.Handle}, dst={s.Handle}");
                        // Reached when an endpoint of s lies on the segment but coincides with
                        // neither of the segment's ends.
                        perpendicularTouchInMiddle.Add(s);
                    }
                    else if (s.IsOn(segment.GetFromPoint()))
                    {
                        // 相手の中間が対象セグメントのFromに接する
                        SystemManager.Instance.LOGGER.Debug($"対象セグメントと端点(From)で垂直に中間が接する : src={segment.Handle}, dst={s.Handle}");
                        // Reached when the segment's From point lies on s but not at s's ends,
                        // meaning the target ends on the interior of s. SplitDestAtFromPoint later
                        // splits s at that point.
                        perpendicularTouchAtFromPoint.Add(s);
                    }
                    else if (s.IsOn(segment.GetToPoint()))
                    {
                        // 相手の中間が対象セグメントのToに接する
                        SystemManager.Instance.LOGGER.Debug($"対象セグメントと端点(To)で垂直に中間が接する : src={segment.Handle}, dst={s.Handle}");
                        perpendicularTouchAtToPoint.Add(s);
                    }
                    else
                    {
                        // それ以外のケース、おそらくは端点周辺に居たけど実は接続できていないヤツ
                        SystemManager.Instance.LOGGER.Debug($"マージ対象外、スキップ : src={segment.Handle}, dst={s.Handle}");
                        // Neighbors matching none of the tests are only tallied here. They go into
                        // no list, so they take no part in the merge.
                        otherReasons++;
                    }
                }
            }

            // マージ処理クラスのインスタンスを作成
            var orderInPage = page.StyleType.OrderInPage;

            // The initializer replaces the empty lists set by the constructor with the
            // classification results. The user coordinate system is stored for later trims and
            // splits.
            return new SegmentMerger(segment, editor.CurrentUserCoordinateSystem, orderInPage)
            {
                PerpendicularTouchInMiddle = perpendicularTouchInMiddle,
                ParallelOverlap = parallelOverlap,
                ParallelIncluded = parallelIncluded,
                PerpendicularConnectedAtFromPoint = perpendicularConnectedAtFromPoint,
                PerpendicularTouchAtFromPoint = perpendicularTouchAtFromPoint,
                ParallelConnectedAtFromPoint = parallelConnectedAtFromPoint,
                PerpendicularConnectedAtToPoint = perpendicularConnectedAtToPoint,
                PerpendicularTouchAtToPoint = perpendicularTouchAtToPoint,
                ParallelConnectedAtToPoint = parallelConnectedAtToPoint
            };
        }

        /// <summary>
        /// ２つのセグメントのいずれかの端点同士が一致しているかを判定する
        /// </summary>
        /// <param name="srcPoint"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        private static bool ConnectedAtEndPoints(Point3d srcPoint, Segment dst)
        {
            // Compares srcPoint with both ends of dst using Point3d.IsEqualTo, so the result is
            // true when the point coincides with either end.
            return srcPoint.IsEqualTo(dst.GetFromPoint()) || srcPoint.IsEqualTo(dst.GetToPoint());
        }

        /// <summary>
        /// 指定されたセグメントIDs一覧から、セグメントの一覧を取得する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="currentPage"></param>
        /// <param name="objIds"></param>
        /// <param name="src"></param>
        /// <returns></returns>
        static IEnumerable<Segment> GetSegments(Transaction tran, Database db, PageNode currentPage, ObjectId[] objIds, Segment src)
        {
            // Lazily yields candidate segments: the factory resolves each id to a Segment on this
            // page, and ids that resolve to null are skipped.
            var factory = new PageObjectFactory(tran, db, currentPage.Id.Id);

            var srcId = src.GetObjectID(db);
            foreach (var id in objIds)
            {
                // The selection window is built around the target, so its own id is skipped here.
                if (id == srcId)
                {
                    // 同じIDならスキップ
                    continue;
                }

                var s = factory.GetSymbol<Segment>(id);
                if (s != null)
                {
                    // Oblique neighbors are skipped, so only non-oblique segments reach the
                    // classification in SearchAndCreateSegmentMerger.
                    if (s.IsOblique())
                    {
                        SystemManager.Instance.LOGGER.Debug($"セグメントマージ処理スキップ - 相手側セグメントが斜め：handles={srcId.Handle} - {s.Handle}");
                        continue;
                    }

                    yield return s;
                }
            }
        }

        /// <summary>
        /// 周囲のセグメントオブジェクトを取得する
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="editor"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public static ObjectId[] SearchNeighborObjects(Segment segment, Editor editor, SelectionFilter filter)
        {
            // 対象セグメントが斜めの場合はマージ処理は行わない
            if (segment == null || segment.IsOblique())
            {
                return null;
            }

            // 対象セグメントのバウンディング情報（AABB）を取得
            var min = segment.GetBound().MinPoint;
            var max = segment.GetBound().MaxPoint;
            // The box is grown by the global point tolerance in X and Y so touching neighbors
            // cross the window. For a segment from (10,5) to (30,5) with tolerance 0.01, the
            // window runs from (9.99,4.99) to (30.01,5.01). Z is forced to 0.
            min = new Point3d(min.X - Tolerance.Global.EqualPoint, min.Y - Tolerance.Global.EqualPoint, 0);
            max = new Point3d(max.X + Tolerance.Global.EqualPoint, max.Y + Tolerance.Global.EqualPoint, 0);

            // The caller's filter decides which object types the crossing window returns.
            var p = editor.SelectCrossingWindow(min, max, filter);
            if (p.Status == PromptStatus.OK && 0 < p.Value.Count)
            {
                return p.Value.GetObjectIds();
            }

            // Null is returned both for a failed selection and for an empty one.
            return null;
        }

        //　パブリックプロパティ定義――
        /// <summary>
        /// マージ処理の起点となった配線セグメント
        /// maege処理後は削除済みである可能性があるので注意
        /// マージ処理後のセグメントは CurrentSegment プロパティを参照する
        /// </summary>
        public Segment SrcSegment { get; internal set; }

        /// <summary>
        /// マージ処理の起点セグメントが（マージ処理によって）変更されていたら、最新のセグメントを保持する
        /// </summary>
        public Segment CurrentSegment { get; internal set; }

        /// <summary>
        /// マージ前の配線セグメントに対して重なる水平セグメント
        /// ●（current)－－－－－－－○         垂直or水平
        ///           ○－－－－－－－○（dst1) ←水平
        ///        ○－－－－－－－－－○（dst2)←水平
        /// </summary>
        public IEnumerable<Segment> ParallelOverlap { get; internal set; }
        /// <summary>
        /// マージ前の配線セグメントに完全に内包される水平セグメント
        /// ●○－－－－－－－－－－●（current)   垂直or水平
        ///  ○－－－－－－－－－○（dst1) ←水平
        /// </summary>
        public IEnumerable<Segment> ParallelIncluded { get; internal set; }

        /// <summary>
        /// マージ前の配線セグメントの中間で垂直に接する相手側セグメント
        /// ○             垂直or水平
        /// ☆’－－－－－－○（current)   
        ///        ○（dst1)     ←垂直
        /// </summary>
        public IEnumerable<Segment> PerpendicularTouchInMiddle { get; internal set; }

        /// <summary>
        /// マージ前の配線セグメントの端において垂直に接するセグメント
        /// ○             垂直or水平
        /// ☆－－－－－○（current)   
        ///        ○（dst1)     ←垂直
        /// </summary>
        public IEnumerable<Segment> PerpendicularConnectedAtFromPoint { get; internal set; }

        /// <summary>
        /// マージ前の配線セグメントの端（From)において垂直に中間が接する相手側セグメント
        /// ☆（current)
        /// ○－－－－－－○（dst1)   
        ///          ↑      垂直
        /// </summary>
        public IEnumerable<Segment> PerpendicularTouchAtFromPoint { get; internal set; }

        /// <summary>
        /// マージ前の配線セグメントの端（From)において水平に接続する相手側セグメント
        /// ☆（current)
        /// ○－－－－－－○（dst1) 水平
        ///         </summary>
        public IEnumerable<Segment> ParallelConnectedAtFromPoint { get; internal set; }

        /// <summary>
        /// マージ前の配線セグメントの端において垂直に接するセグメント
        /// ○             垂直or水平
        /// ○－－－－－－○☆（current)   
        ///            ○（dst1)     ←垂直
        /// </summary>
        public IEnumerable<Segment> PerpendicularConnectedAtToPoint { get; internal set; }

        /// <summary>
        /// マージ前の配線セグメントの端（To)において垂直に中間が接する相手側セグメント
        ///         ☆（current)
        /// ○－－－－－－○（dst1)   
        ///          ↑      垂直
        /// </summary>
        public IEnumerable<Segment> PerpendicularTouchAtToPoint { get; internal set; }

        /// <summary>
        /// マージ前の配線セグメントの端（To)において水平に接続する相手側セグメント
        ///         ☆（current)
        /// ○－－－－－－○（dst1) 水平        ///         </summary>
        public IEnumerable<Segment> ParallelConnectedAtToPoint { get; internal set; }

        /// <summary>
        /// マージで作業対象になった新たなセグメント群
        /// </summary>
        public IEnumerable<Segment> ResultSegments { get; internal set; }

        /// <summary>
        /// マージ処理の中で削除された相手側の配線情報（メイン配線の配線情報になっていたもの）の一覧
        /// </summary>
        public List<WireNoSymbol> RemovedPrimaryWireNoSymbols { get; internal set; }

        /// <summary>
        /// マージに必要な SEGMENTクラスインスタンスを作成
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="cs"></param>
        /// <param name="order"></param>
        internal SegmentMerger(Segment segment, Matrix3d cs, OrderInPage order)
        {
            // SrcSegment keeps the starting segment even after a join has deleted it.
            // CurrentSegment starts as the same object and is moved on by UpdateCurrentSegment.
            SrcSegment = segment;

            // 処理対象のセグメントとして、最初は登録済みのセグメントをセット
            CurrentSegment = segment;
            // ResultSegments begins as the single starting segment, so callers still get it when
            // no step replaces it.
            ResultSegments = new List<Segment>() { CurrentSegment };

            // 対象用座標系
            _coordSpace = cs;
            _orderInPage = order;

            // 対象セグメントの情報を作成
            _originalSegment = new LineSegment3d(segment.GetFromPoint(), segment.GetToPoint());

            // CurrentSegment が Splitまたは Mergeにより書き換わっても、
            // 対象セグメント自身の位置関係の分類は保持したままの方が良いと思われる

            // マージ先の垂線交差状況は空のコレクションで初期化しておく
            PerpendicularTouchInMiddle = new List<Segment>();

            // マージ先の平行状況は空にしておく
            ParallelOverlap = new List<Segment>();
            ParallelIncluded = new List<Segment>();

            // マージ先の端点接続状況(垂直)は空にしておく
            PerpendicularConnectedAtFromPoint = new List<Segment>();
            PerpendicularTouchAtFromPoint = new List<Segment>();
            ParallelConnectedAtFromPoint = new List<Segment>();

            // マージ先の端点接続状況(垂直)は空にしておく
            PerpendicularConnectedAtToPoint = new List<Segment>();
            PerpendicularTouchAtToPoint = new List<Segment>();
            ParallelConnectedAtToPoint = new List<Segment>();

            // 削除したプライマリタグ情報は初期化しておく
            RemovedPrimaryWireNoSymbols = new List<WireNoSymbol>();

            // Left null so IsRequreMerge can tell that PrepareOverlap has not run yet.
            _overlapAtFromPoint = null;
            _overlapAtToPoint = null;
        }

        //　処理実行メソッド――
        /// <summary>
        /// Splitが必要かどうかを判定する
        /// </summary>
        /// <returns></returns>
        public bool IsRequireMerge()
        {
            // True when any step of MergeAll has work to do. The wire-number step is not part of
            // this test, because it depends on what PrepareOverlap produces.
            return IsRequireMergeAtFromPoint() || IsRequireMergeAtToPoint() || IsRequreSplitDestAtFromPoint() || IsRequreSplitDestAtToPoint() || IsRequreSplitInMiddle()
                || IsExistIncluded() || IsExistOverlap();
        }

        /// <summary>
        /// Before PrepareOverlap runs, _overlapAtFromPoint is null. The answer then relies on the
        /// fallback in IsRequreMerge that checks ParallelOverlap against the From point.
        /// </summary>
        public bool IsRequireMergeAtFromPoint()
        {
            return IsRequreMerge(SrcSegment.GetFromPoint(), PerpendicularTouchAtFromPoint, PerpendicularConnectedAtFromPoint, ParallelConnectedAtFromPoint, _overlapAtFromPoint);
        }

        public bool IsRequireMergeAtToPoint()
        {
            return IsRequreMerge(SrcSegment.GetToPoint(), PerpendicularTouchAtToPoint, PerpendicularConnectedAtToPoint, ParallelConnectedAtToPoint, _overlapAtToPoint);
        }

        /// <summary>
        /// This test and the ones below only check whether the matching list is non-empty. Count
        /// enumerates the list on each call.
        /// </summary>
        public bool IsRequreSplitDestAtFromPoint()
        {
            return 0 < PerpendicularTouchAtFromPoint.Count();
        }

        public bool IsRequreSplitDestAtToPoint()
        {
            return 0 < PerpendicularTouchAtToPoint.Count();
        }

        public bool IsExistOverlap()
        {
            return 0 < ParallelOverlap.Count();
        }

        public bool IsExistIncluded()
        {
            return 0 < ParallelIncluded.Count();
        }

        public bool IsRequreSplitInMiddle()
        {
            return 0 < PerpendicularTouchInMiddle.Count();
        }

        /// <summary>
        /// 番線情報を保持していない重なるセグメントから、番線情報を取得する必要があるかを判定する
        /// </summary>
        /// <returns></returns>
        private bool IsRequireMergeWireNoWithOverlaps()
        {
            // True only once PrepareOverlap has produced at least one endpoint piece and the
            // current segment still has no wire number handle (null, empty or whitespace).
            if ((_overlapAtFromPoint != null && _overlapAtFromPoint.Any()) ||
                (_overlapAtToPoint != null && _overlapAtToPoint.Any()))
            {
                return string.IsNullOrWhiteSpace(CurrentSegment.GetWireNoSymbolHandle());
            }

            return false;
        }

        /// <summary>
        /// 実際にマージ処理を行う、登録データを持つオブジェクトは破壊的な変更に伴って適宜削除がされる
        /// </summary>
        public IEnumerable<string> MergeAll(Transaction tran, Database db)
        {
            // Handles from all steps are collected in a set, so a segment saved by several steps
            // is reported once.
            var result = new HashSet<string>();

            // Overlaps are trimmed first, because the endpoint merges and the wire-number step use
            // the pieces that PrepareOverlap stores in the endpoint overlap fields.
            if (IsExistOverlap())
            {
                var r = PrepareOverlap(tran, db);
                result.UnionWith(r);
                SystemManager.Instance.LOGGER.Info($"重なるセグメントが存在する場合の事前トリム処理 : result count={r.Count()}");
            }

            if (IsExistIncluded())
            {
                var r = MergeWithIncluded(tran, db);
                result.UnionWith(r);
                SystemManager.Instance.LOGGER.Info($"完全に内容するセグメントの統合処理 : result count={r.Count()}");
            }

            // At each end the perpendicular neighbor is split before the merge test. With any
            // perpendicular neighbor at that end, IsRequreMerge returns false, so no merge happens
            // there.
            if (IsRequreSplitDestAtFromPoint())
            {
                var r = SplitDestAtFromPoint(tran, db);
                result.UnionWith(r);
                SystemManager.Instance.LOGGER.Info($"From側端点相手側セグメント分割 : result count={r.Count()}");
            }

            if (IsRequireMergeAtFromPoint())
            {
                var r = MergeAtFromPoint(tran, db);
                result.UnionWith(r);
                SystemManager.Instance.LOGGER.Info($"From側端点セグメントマージ : result count={r.Count()}");
            }

            if (IsRequreSplitDestAtToPoint())
            {
                var r = SplitDestAtToPoint(tran, db);
                result.UnionWith(r);
                SystemManager.Instance.LOGGER.Info($"To側端点相手側セグメント分割 : result count={r.Count()}");
            }

            if (IsRequireMergeAtToPoint())
            {
                var r = MergeAtToPoint(tran, db);
                result.UnionWith(r);
                SystemManager.Instance.LOGGER.Info($"To側端点セグメントマージ : result count={r.Count()}");
            }

            // The middle split runs after the joins, so it cuts CurrentSegment as the joins left
            // it, at points taken from the original geometry.
            if (IsRequreSplitInMiddle())
            {
                var r = SplitInMiddle(tran, db);
                result.UnionWith(r);
                SystemManager.Instance.LOGGER.Info($"セグメント中間での垂線による分割 : result count={r.Count()}");
            }

            // Its boolean outcome is only logged. The step saves segments itself but adds no
            // handles to the returned set.
            if (IsRequireMergeWireNoWithOverlaps())
            {
                var r = MergeWireNoWithOverlaps(tran, db);
                SystemManager.Instance.LOGGER.Info($"重なるセグメントからの配線情報のマージ : result={r}");
            }

            return result;
        }

        /// <summary>
        /// 対象セグメントの端点に重なる水平セグメントを端点で統合する
        /// </summary>
        public IEnumerable<string> MergeAtFromPoint(Transaction tran, Database db)
        {
            // Joins into the current segment, one at a time, the parallel neighbors connected at
            // From and, once PrepareOverlap has run, the trimmed overlap pieces lying on the From
            // point.
            var horiConn = new List<Segment>(ParallelConnectedAtFromPoint);
            if (_overlapAtFromPoint != null)
            {
                horiConn.AddRange(_overlapAtFromPoint);
            }

            return MergeAtEndPoint(tran, db, horiConn);
        }

        /// <summary>
        /// 対象セグメントの端点で重なる水平セグメントを統合する
        /// </summary>
        public IEnumerable<string> MergeAtToPoint(Transaction tran, Database db)
        {
            var horiConn = new List<Segment>(ParallelConnectedAtToPoint);
            if (_overlapAtToPoint != null)
            {
                horiConn.AddRange(_overlapAtToPoint);
            }

            return MergeAtEndPoint(tran, db, horiConn);
        }

        /// <summary>
        /// 対象セグメントの端点(From)に重なる垂直セグメントを分割する
        /// </summary>
        public IEnumerable<string> SplitDestAtFromPoint(Transaction tran, Database db)
        {
            // Uses SrcSegment's From point, so the split stays at the start of the original
            // segment even after joins.
            return SplitDestAtEndPoint(tran, db, SrcSegment.GetFromPoint(), PerpendicularTouchAtFromPoint);
        }

        /// <summary>
        /// 対象セグメントの端点(To)に重なる垂直セグメントを分割する
        /// </summary>
        public IEnumerable<string> SplitDestAtToPoint(Transaction tran, Database db)
        {
            return SplitDestAtEndPoint(tran, db, SrcSegment.GetToPoint(), PerpendicularTouchAtToPoint);
        }

        /// <summary>
        /// マージ前に重なる相手側セグメントを事前に処理する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public IEnumerable<string> PrepareOverlap(Transaction tran, Database db)
        {
            // Trims every parallel overlap against the original endpoints and saves the pieces. It
            // keeps the surviving pieces that sit on an endpoint for the later endpoint merges.
            var saveIds = new HashSet<string>();
            var overlapAtFrom = new List<Segment>();
            var overlapAtTo = new List<Segment>();

            var counter = 0;
            foreach (var s in ParallelOverlap)
            {
                // 相手側のセグメントを対象セグメントで分割する、このとき、まだ登録されていない端点ならセグメントを作る
                var ret = s.Trim(tran, db, _coordSpace, _originalSegment.StartPoint, _originalSegment.EndPoint, true);
                // A null result from Trim leaves that segment untouched and uncounted.
                if (ret != null)
                {
                    // 分割成功、セーブして、端点で重なっているセグメントだけ取り出す
                    var saves = SaveSegments(tran, db, ret);
                    saveIds.UnionWith(saves);

                    // 分割で生成された相手側セグメントへの参照を確保しなくてはならないが、ret は分割された結果を返却してくるもので、
                    // 実際にはDB上に相手側セグメントとして新規に追加されている可能性があるので、分割時に生成されたオブジェクトを改めて取得する
                    foreach (var seg in ret)
                    {
                        // A piece spanning the whole original segment lies on both endpoints and
                        // is added to the From list only.
                        if (!seg.IsDeleted)
                        {
                            // Deleted pieces are ignored. Pieces on neither endpoint remain saved
                            // but are not kept for merging.
                            if (seg.IsOn(_originalSegment.StartPoint))
                            {
                                overlapAtFrom.Add(seg);
                            }
                            else if (seg.IsOn(_originalSegment.EndPoint))
                            {
                                overlapAtTo.Add(seg);
                            }
                        }
                    }
                    counter++;
                }
            }

            // マージ前に重なっている相手側セグメントへの参照を更新する、後続処理でマージ処理に用いられることを想定
            _overlapAtFromPoint = overlapAtFrom;
            // The fields are overwritten even when no trim succeeded, so afterwards they are
            // non-null lists that may be empty.
            _overlapAtToPoint = overlapAtTo;

            SystemManager.Instance.LOGGER.Info($"平行に重なるセグメントの事前分割処理 : srcHandle={SrcSegment.Handle}, count={counter}");
            return saveIds;
        }

        /// <summary>
        /// 完全に内包される水平セグメントを統合する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public IEnumerable<string> MergeWithIncluded(Transaction tran, Database db)
        {
            var saveIds = new HashSet<string>();

            var counter = 0;
            foreach (var s in ParallelIncluded)
            {
                // 完全に内包されている場合、内包しているセグメントを統合する
                var segments = JoinSegments(tran, db, s);

                // After each join, the first non-deleted result becomes CurrentSegment, so the
                // next included segment is joined to the merged one rather than to the original.
                UpdateCurrentSegment(segments);

                // Saving the join results also records the wire number symbol of a deleted primary
                // segment in RemovedPrimaryWireNoSymbols.
                var ids = SaveSegments(tran, db, segments);
                saveIds.UnionWith(ids);
                counter++;
            }
            SystemManager.Instance.LOGGER.Info($"完全に内包するセグメントの統合処理 : srcHandle={SrcSegment.Handle}, count={counter}");
            return saveIds;
        }

        /// <summary>
        /// 対象セグメントの中間位置（端点以外）で垂直に接している相手側セグメントを分割する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public IEnumerable<string> SplitInMiddle(Transaction tran, Database db)
        {
            var saveIds = new HashSet<string>();

            var counter = 0;
            // The pieces to cut start as just the current segment. Each touch point then splits
            // every piece produced by the previous touch point.
            var sources = new List<Segment>() { CurrentSegment };
            foreach (var s in PerpendicularTouchInMiddle)
            {
                var allResult = new List<Segment>();

                // 対象セグメントに接している相手側の端点を取得する
                var middlePoint = _originalSegment.IsOn(s.GetFromPoint()) ? s.GetFromPoint() : s.GetToPoint();

                // The touch point is the end of s lying on the original segment, trying From
                // first. When Split returns null the piece is carried over unchanged, so touch
                // points at x=10 and x=20 on a segment from x=0 to x=30 can grow the list from one
                // piece to three.
                foreach (var c in sources)
                {
                    // 分割する
                    var ret = c.Split(tran, db, _coordSpace, middlePoint, true);

                    // 分割することで追加されたオブジェクトを登録する
                    var saves = SaveSegments(tran, db, ret);
                    // SaveSegments accepts a null split result and then saves nothing.
                    saveIds.UnionWith(saves);

                    if (ret != null)
                    {
                        // 分割成功の場合は返却されたセグメントを追加する
                        allResult.AddRange(ret);
                    }
                    else
                    {
                        // 分割できなかった場合は対象セグメント自身を追加する
                        allResult.Add(c);
                    }
                }

                // 分割後の次ステップとして、完全に分割された結果を次の処理対象とする
                sources = allResult;

                counter++;

                SystemManager.Instance.LOGGER.Debug($"中間での分割、次ステップ : sources={sources.Count()}");
            }

            // 分割前のセグメントの左上右下順序とは逆順の場合は逆順で分割後の結果を返却する
            OrderInPage srcSegmentOrder = OrderInPage.LeftTop_RightBottom;
            // Picks the sort order from the direction of the original segment. From (0,0) To
            // (10,0) gives vec (10,0): Y is not negative and X is positive, so
            // RightTop_LeftBottom. From (10,0) To (0,0) gives LeftBottom_RightTop.
            var vec = _originalSegment.EndPoint - _originalSegment.StartPoint;
            if (0 <= vec.Y)
            {
                srcSegmentOrder = (0 < vec.X) ? OrderInPage.RightTop_LeftBottom : OrderInPage.LeftBottom_RightTop;
            }
            else
            {
                srcSegmentOrder = (0 < vec.X) ? OrderInPage.LeftTop_RightBottom : OrderInPage.RightBottom_LeftTop;
            }
            // ResultSegments ends up listing the pieces in this order, replacing any single-entry
            // list set by earlier joins.
            sources.Sort((src, dst) => srcSegmentOrder.CompareOrder(src, dst, null));

            // 分割後の結果を保持する
            ResultSegments = sources;

            SystemManager.Instance.LOGGER.Info($"セグメント中間で接する垂線による分割処理 : srcHandle={SrcSegment.Handle}, count={counter}");
            return saveIds;
        }

        /// <summary>
        /// Decides whether one end of the segment should be joined. Any perpendicular neighbor
        /// connected or touching at that end rules the join out. Otherwise a parallel connection or
        /// a trimmed overlap piece at that end makes it required.
        /// </summary>
        private bool IsRequreMerge(Point3d srcPoint, IEnumerable<Segment> vertTouch, IEnumerable<Segment> vertConn, IEnumerable<Segment> horiConn, IEnumerable<Segment> horiOver)
        {
            if (0 < vertConn.Count())
            {
                // 垂直（直交）接続の場合はマージしない
                return false;
            }
            if (0 < vertTouch.Count())
            {
                // 垂直接続でMiddle-Touchの場合はマージしない
                return false;
            }

            if (0 < horiConn.Count())
            {
                // 水平の場合は端点同士でマージ対象
                return true;
            }

            // horiOver is null before PrepareOverlap runs. After it, an empty list falls through
            // to the untrimmed overlap check below.
            if (null != horiOver && 0 < horiOver.Count())
            {
                // 水平の場合は端点重なりでマージ対象
                return true;
            }

            if (ParallelOverlap.Count() == 0)
            {
                return false;
            }

            // 水平重なりの場合は、相手側セグメント（ParallelOverlap）のいずれかの端点に、自分自身の端点が重なっているかを確認する
            foreach (var horiOverlap in ParallelOverlap)
            {
                // Fallback: an untrimmed parallel overlap covering this end point also makes a
                // merge required, and this is what IsRequireMerge sees before PrepareOverlap runs.
                if (horiOverlap.IsOn(srcPoint))
                {
                    // いずれかの端点に重なっていたらマージ処理が必要と判定する
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 対象となる配線セグメントにマージ可能な状態の重なるセグメントが含まれるかどうかを取得する
        /// トリムの結果により重なった場合も対象となる
        /// </summary>
        /// <returns></returns>
        private bool MergeWireNoWithOverlaps(Transaction tran, Database db)
        {
            // 確保する
            var overlaps = new List<Segment>();

            // 端点重なりのリスト
            if (_overlapAtFromPoint != null && _overlapAtFromPoint.Any())
            {
                overlaps.AddRange(_overlapAtFromPoint);
            }
            if (_overlapAtToPoint != null && _overlapAtToPoint.Any())
            {
                overlaps.AddRange(_overlapAtToPoint);
            }

            // Without any endpoint piece there is nothing to copy, so false is returned.
            if (!overlaps.Any())
            {
                return false;
            }

            // 配線情報検索順でソート
            overlaps.Sort((src, dst) => _orderInPage.CompareOrder(src, dst, null));

            // 配線情報があるものを取得する
            foreach (var overlap in overlaps)
            {
                // Pieces are visited in page order, so the first one carrying a wire number symbol
                // supplies it and the loop stops.
                var wireno = overlap.GetWireNoSymbol(tran, db);
                if (wireno != null)
                {
                    // 配線情報を上座にセットする
                    CurrentSegment.SetWireNoSymbol(tran, db, wireno);

                    // もともとこのセグメントがプライマリタグの認識を持っていたら、それを引き継いでおく
                    // もうひとつの選択肢として、相手側の情報がプライマリだったらならとりやめて、新しいセグメント側で保持させる方法もあり、、
                    if (overlap.IsWireNoPrimary)
                    {
                        // The primary flag moves to the current segment and is cleared on the
                        // source piece. The piece is saved so that only one of the two keeps the
                        // flag.
                        CurrentSegment.IsWireNoPrimary = true;
                        overlap.IsWireNoPrimary = false;
                        overlap.AppSave(tran, db);
                    }

                    CurrentSegment.AppSave(tran, db);

                    return true;
                }
            }

            // False when no endpoint piece has a wire number symbol.
            return false;
        }

        /// <summary>
        /// 端点接続による統合処理
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="horiConn"></param>
        /// <returns></returns>
        IEnumerable<string> MergeAtEndPoint(Transaction tran, Database db, IEnumerable<Segment> horiConn)
        {
            // Handles go into a list, so duplicates are possible here. MergeAll removes them by
            // collecting into a set.
            var saveIds = new List<string>();

            var counter = 0;
            foreach (var s in horiConn)
            {
                // 端点で接続している場合、それらのセグメントを統合する
                var segments = JoinSegments(tran, db, s);

                // Moves CurrentSegment to the surviving join result, so later neighbors in
                // horiConn join onto the already merged segment.
                UpdateCurrentSegment(segments);

                // 保存する
                var ids = SaveSegments(tran, db, segments);
                saveIds.AddRange(ids);
                counter++;
            }

            SystemManager.Instance.LOGGER.Info($"端点でのマージ処理 : srcHandle={SrcSegment.Handle}, count={counter}");

            return saveIds;
        }

        /// <summary>
        /// 端点に重なる垂線を分割する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="pt"></param>
        /// <param name="vertTouch"></param>
        /// <returns></returns>
        IEnumerable<string> SplitDestAtEndPoint(Transaction tran, Database db, Point3d pt, IEnumerable<Segment> vertTouch)
        {
            var saveIds = new List<string>();

            var counter = 0;
            // Each perpendicular neighbor is split at pt, the segment's end lying on its interior.
            // Its pieces are saved and their handles returned.
            foreach (var s in vertTouch)
            {
                var segments = s.Split(tran, db, _coordSpace, pt, true);
                var ids = SaveSegments(tran, db, segments);
                saveIds.AddRange(ids);
                counter++;
            }

            SystemManager.Instance.LOGGER.Info($"端点で接する垂線の分割処理 : srcHandle={SrcSegment.Handle}, count={counter}");

            return saveIds;
        }

        /// <summary>
        /// 完全に内包するセグメント同士を統合して新たなセグメントを作る
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        IEnumerable<Segment> JoinSegments(Transaction tran, Database db, Segment dst)
        {
            // By default dst is the receiver of Join, and the current segment is joined into it.
            Segment s1 = dst;
            Segment s2 = CurrentSegment;

            // 対象セグメントが配線情報を持っていたらマージプラス、ただし相手側セグメントにも配線がある場合は
            //　配線情報を優先する方を上座にしておく
            if (!string.IsNullOrEmpty(CurrentSegment.GetWireNoSymbolHandle()))
            {
                // The current segment becomes the receiver only if it has a wire number handle and
                // either dst has none or CompareOrder(dst, current) is positive. If the current
                // segment has no wire number, dst stays the receiver.
                if (string.IsNullOrEmpty(dst.GetWireNoSymbolHandle()) ||
                    0 < _orderInPage.CompareOrder(dst, CurrentSegment, null))
                {
                    s1 = CurrentSegment;
                    s2 = dst;
                }
            }

            // Callers pass Join's result on to UpdateCurrentSegment and SaveSegments.
            return s1.Join(tran, db, s2);
        }

        /// <summary>
        /// Only the first non-deleted segment is taken. If the list is null or every entry is
        /// deleted, CurrentSegment and ResultSegments stay as they were and false is returned.
        /// </summary>
        private bool UpdateCurrentSegment(IEnumerable<Segment> segments)
        {
            if (segments == null)
            {
                return false;
            }

            foreach (var s in segments)
            {
                if (!s.IsDeleted)
                {
                    // もっとも削除されていないセグメントを選択して、処理対象を再設定する
                    SystemManager.Instance.LOGGER.Info($"対象セグメントハンドル移行 : {CurrentSegment.Handle} -> {s.Handle}");
                    CurrentSegment = s;

                    // 結果として作業対象になったセグメントを再構築する、ただし、今回は１つだけ
                    ResultSegments = new List<Segment>() { CurrentSegment };
                    // ResultSegments is reset to this one segment, discarding any earlier list
                    // such as the sorted pieces from SplitInMiddle.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// セグメントを保存する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="segments"></param>
        /// <returns></returns>
        IEnumerable<string> SaveSegments(Transaction tran, Database db, IEnumerable<Segment> segments)
        {
            // マージ処理では配線情報を持つセグメントが削除されたとき（or削除によって配線情報が
            // 次に優先度が高いセグメントに移動するとき）には、配線情報も次に優先度が高いシンボルに移動
            // または、一時的に保持していて、あとから処理する仕様とする

            var segmentHandles = new List<string>();
            // A null input yields an empty handle list.
            if (segments == null)
            {
                return segmentHandles;
            }
            foreach (var s in segments)
            {
                // Handles of deleted segments are returned too, so callers get every segment the
                // step touched.
                segmentHandles.Add(s.Handle);
                // The wire number symbol of a deleted primary segment is read and recorded in
                // RemovedPrimaryWireNoSymbols before AppSave runs on it.
                if (s.IsDeleted && s.IsWireNoPrimary)
                {
                    // 配線情報を持っていた場合は削除済みの配線情報をセットしておく
                    var wireno = s.GetWireNoSymbol(tran, db);
                    if (wireno != null)
                    {
                        RemovedPrimaryWireNoSymbols.Add(wireno);
                    }
                }

                // セーブする
                if (!s.AppSave(tran, db))
                {
                    // A failed save is only logged. The handle stays in the result and the loop
                    // continues with the next segment.
                    SystemManager.Instance.LOGGER.Error($"Segment#AppSave failed!! skip..: handle={s.Handle}");
                }
            }

            return segmentHandles;
        }
    }
}
