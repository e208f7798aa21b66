/*
 * Places wire-number symbols on the wires of one drawing page and renumbers existing ones. Each
 * public entry point first turns its input into pairs of a segment handle and a pick point. Those
 * pairs come from auxiliary-line crossings, picked segments, or picked symbols and their clones.
 * GetSortedWireData resolves each pair to its Segment and whole PageWire, optionally sorted by
 * page order. InsertWireNo or UpdateWireNo then creates, replaces or clones symbols in that order,
 * drawing one style from the shared style creator per new or replaced symbol. Replaced symbols are
 * only collected during the loop and are deleted after every new symbol has been saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Exception = System.Exception;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// The options are fixed at construction, and the style creator is advanced on each new or
    /// replaced symbol. Several calls on one instance therefore keep advancing the same creator.
    /// </summary>
    public class WireNoManager
    {
        /// <summary>
        /// Written to the editor; {0} is the old wire number and {1} the new one, both read with
        /// GetWireNo(null).
        /// </summary>
        private const string Msg_OverwriteSenban = "\n線番<{0}>を<{1}>に更新しました。";
        /// <summary>
        /// Printed by ValidateOverwriteWireNo when overwriting is disabled; {0} is the existing
        /// wire number.
        /// </summary>
        private const string Msg_SkipOverwriteSenban = "\n線番<{0}>が配置済みのため、線番配置スキップしました。";
        /// <summary>
        /// Printed when _skipKakutei is set and the existing symbol has Kakutei set.
        /// </summary>
        private const string Msg_SkipKakuteiSenban = "\n確定線番<{0}>が配置済みのため、線番配置スキップしました。";
        /// <summary>
        /// Printed by ReplaceWireNoSymbol whenever the replaced symbol had Kakutei set, whatever
        /// _isOverwrite is.
        /// </summary>
        private const string Msg_OverwriteKakuteiSenban = "\n確定線番<{0}>を<{1}>に更新しました。";

        /// <summary>
        /// Used to sort wire groups when _usePageOrder is set. It is always used to choose which
        /// segment of a separated wire part receives an extra clone.
        /// </summary>
        private readonly OrderInPage _order;
        /// <summary>
        /// Its rotation, radian, text height and Kakutei are copied into each newly created symbol,
        /// and it is the style used to position clones on separated parts.
        /// </summary>
        private readonly StyleLineNumber _pageStyle;
        /// <summary>
        /// NextAndGetStyle is called once per created or replaced symbol and never for clones, so
        /// processing order decides which style each symbol receives.
        /// </summary>
        private readonly StyleLineNumberCreator _styleCreator;
        /// <summary>
        /// When true, wire groups are sorted with _order. When false, InsertAlongAuxiliaryLine
        /// sorts crossings along the auxiliary line, and the other two paths keep the caller's
        /// order.
        /// </summary>
        private readonly bool _usePageOrder;
        /// <summary>
        /// When false, existing symbols are never replaced and the skip message is printed for each
        /// one met.
        /// </summary>
        private readonly bool _isOverwrite;
        /// <summary>
        /// When true, existing symbols with Kakutei set are left untouched even if overwriting is
        /// allowed.
        /// </summary>
        private readonly bool _skipKakutei;

        /// <summary>
        /// Null keeps each replaced symbol's own Kakutei value; true or false forces that value
        /// onto every replacement made by ReplaceWireNoSymbol.
        /// </summary>
        public bool? OverWriteKakutei { get; set; }

        public WireNoManager(StyleLineNumberCreator styleCreator, StyleLineNumber style, OrderInPage order, bool usePageOrder, bool isOverwrite, bool skipKakutei)
        {
            _styleCreator = styleCreator;
            _pageStyle = style;
            _order = order;
            _usePageOrder = usePageOrder;
            _isOverwrite = isOverwrite;
            _skipKakutei = skipKakutei;
        }

        /// <summary>
        /// 指定された線分を補助線として、線番配置を行う。
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">対象データベース</param>
        /// <param name="pageNodeId"></param>
        /// <param name="editor">エディタ</param>
        /// <param name="line">配置時の補助線（配線との交差確認に使用）</param>
        /// <returns>処理した件数</returns>
        public int InsertAlongAuxiliaryLine(
            Transaction tran, Database db, long pageNodeId, Editor editor, LineSegment3d line)
        {
            SystemManager.Instance.LOGGER.InfoFormat("補助線に沿った線番配置 -- START -- : pageNodeId={0}", pageNodeId);

            // 補助線の線分で結合線と交差する結合線を取得する
            var objIds = SelectIntersectsSegmentIds(editor, line);
            // SelectIntersectsSegmentIds returns null, not an empty sequence, when the selection
            // fails or finds nothing.
            if (objIds == null)
            {
                SystemManager.Instance.LOGGER.InfoFormat(
                    "交差するセグメント無し、処理終了 -- END -- : pageNodeId={0} line={1}-{2}",
                    pageNodeId, line.StartPoint, line.EndPoint);
                return 0;
            }

            // 交点を取得する
            var wireValues = GetIntersectPoints(tran, db, pageNodeId, objIds, line);
            // Candidates can all be dropped here, for example when every segment is parallel to
            // the auxiliary line or only touches its bounding box.
            if (!wireValues.Any())
            {
                SystemManager.Instance.LOGGER.InfoFormat(
                    "交差するセグメント無し、処理終了 -- END -- : pageNodeId={0} line={1}-{2}",
                    pageNodeId, line.StartPoint, line.EndPoint);
                return 0;
            }

            // 必要であれば補助線に対してソートを掛ける
            if (!_usePageOrder)
            {
                // The order is derived from the line's start and end points. GetSortedWireData
                // leaves it alone because page order is off on this branch, so wires are numbered
                // along the line.
                var userOrder = OrderInPageExt.GetOrderEnumByPoints(line.StartPoint, line.EndPoint);
                wireValues.Sort((src, dst) =>
                        userOrder.CompareOrder(src.Value, dst.Value));
            }

            var oldWireNoSymbols = new Dictionary<string, WireNoSymbol>();
            // A separate StyleLineNumber built from _pageStyle, used to position the new symbols
            // and clones of this run.
            var style = new StyleLineNumber(_pageStyle);

            // 指定線分の交点と交差する線分を含む配線群を補助線の並び順でソートして返す
            var wireData = GetSortedWireData(tran, db, editor, pageNodeId, wireValues);

            // 線番配置
            int count = InsertWireNo(tran, db, pageNodeId, editor, wireData, style, oldWireNoSymbols);

            // 更新前の線番およびその線番コピーを削除
            DeleteWireNoSymbolChains(tran, db, editor, oldWireNoSymbols.Values);

            SystemManager.Instance.LOGGER.InfoFormat("補助線に沿った線番配置 -- END -- : pageNodeId={0}, count={1}", pageNodeId, count);

            return count;
        }

        /// <summary>
        /// 指定された配線との交点に線番配置を行う。
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">対象データベース</param>
        /// <param name="pageNodeId"></param>
        /// <param name="editor">エディタ</param>
        /// <param name="values">配置時に指定された配線のハンドルと座標のDictionary</param>
        /// <returns>処理した件数</returns>
        public int InsertWireNoForSegments(
            Transaction tran, Database db, long pageNodeId, Editor editor,
            IEnumerable<KeyValuePair<ObjectId, Point3d>> values)
        {
            SystemManager.Instance.LOGGER.InfoFormat("セグメント選択による線番配置 -- START -- : pageNodeId={0}", pageNodeId);

            var oldWireNoSymbols = new Dictionary<string, WireNoSymbol>();

            // 同一配線の配線ハンドルを、配線取得順にソートして返す
            var wireData = GetSortedWireData(tran, db, editor, pageNodeId, values.Select(entry => new KeyValuePair<string, Point3d>(entry.Key.Handle.ToString(), entry.Value)));

            // 線番配置
            int count = InsertWireNo(tran, db, pageNodeId, editor, wireData, _pageStyle, oldWireNoSymbols);

            // 更新前の線番を削除
            DeleteWireNoBaseSymbols(tran, db, oldWireNoSymbols.Values);

            SystemManager.Instance.LOGGER.InfoFormat("セグメント選択による線番配置 -- END -- : pageNodeId={0}, count={1}", pageNodeId, count);

            return count;
        }

        /// <summary>
        /// 指定された配線群に対して線番配置（新規配置・置換・線番コピー配置）を行う。
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">対象データベース</param>
        /// <param name="pageNodeId">ページのノードID</param>
        /// <param name="editor">エディタ</param>
        /// <param name="data">ソート済みの配線データ</param>
        /// <param name="style">線番スタイル</param>
        /// <param name="oldWireNoSymbols">置き換えられた旧線番</param>
        /// <returns>処理した件数</returns>
        private int InsertWireNo(
            Transaction tran, Database db, long pageNodeId, Editor editor,
            List<Tuple<string, Point3d, Segment, PageWire>> data, StyleLineNumber style,
            Dictionary<string, WireNoSymbol> oldWireNoSymbols)
        {
            SystemManager.Instance.LOGGER.InfoFormat("セグメント選択による線番配置 -- START -- : pageNodeId={0}", pageNodeId);

            // Holds every segment of a wire that received a new symbol in this run, keyed by
            // handle. A later pick on any of them adds a clone instead of a second symbol.
            // Example: picks on A1 then A2 of one unnumbered wire give a new symbol at A1, a clone
            // at A2, and a count of 2.
            var createdSegments = new Dictionary<string, Segment>();
            // Holds every segment of a wire whose symbol was replaced in this run; later picks on
            // that wire are skipped so it is renumbered only once.
            var replacedSegments = new Dictionary<string, Segment>();
            // Holds the clones made in this run, keyed by target segment, so the separated-wire
            // pass does not add another clone to a part that already has one.
            var createdClones = new Dictionary<string, WireNoCloneSymbol>();

            int count = 0;
            foreach (var entry in data)
            {
                var point = entry.Item2;
                var segment = entry.Item3;
                var wire = entry.Item4;

                // Replaced and created wires are checked before the segment's own symbol, so a
                // second pick on the same wire is never handled as a fresh replacement or
                // placement.
                if (replacedSegments.ContainsKey(segment.Handle))
                {
                    SystemManager.Instance.LOGGER.DebugFormat("線番更新スキップ（線番変更済み） : handle={0}", segment.Handle);
                    continue;
                }

                if (createdSegments.ContainsKey(segment.Handle))
                {
                    // 今回配置した線番のコピーを配置
                    var createdSegment = createdSegments[segment.Handle];
                    var clone = CreateWireNoCloneSymbol(tran, db, style, createdSegment, point);
                    count++;

                    // Only the first clone per target segment is recorded, but a second pick on
                    // the same segment still creates and counts another clone.
                    if (!createdClones.ContainsKey(clone.TargetSegmentHandle))
                    {
                        createdClones.Add(clone.TargetSegmentHandle, clone);
                    }
                    continue;
                }

                var wireNoSymbol = segment.GetWireNoSymbol(tran, db);
                if (wireNoSymbol != null)
                {
                    // 既存線番の置換
                    if (ValidateOverwriteWireNo(wireNoSymbol, editor))
                    {
                        // Several picks can reach the same old symbol; it is stored once because
                        // every stored symbol is deleted after the loop.
                        if (!oldWireNoSymbols.ContainsKey(wireNoSymbol.Handle))
                        {
                            oldWireNoSymbols.Add(wireNoSymbol.Handle, wireNoSymbol);
                        }
                        ReplaceWireNoSymbol(tran, db, editor, wireNoSymbol, wire, replacedSegments);
                        count++;
                    }
                }
                else
                {
                    // 新規の線番配置
                    var position = WireNoUtils.CalcWireNoPosition(style, segment, point);
                    CreateWireNoSymbol(tran, db, segment, position, wire, createdSegments);
                    count++;
                }
            }

            // Only wires numbered from scratch are searched for separated parts; replaced wires
            // are not checked.
            if (createdSegments.Any())
            {
                int numOfClones = AppendWireNoCloneSymbolsForSeparatedWires(tran, db, editor, pageNodeId, createdSegments.Values, createdClones);
                SystemManager.Instance.LOGGER.DebugFormat("分離した配線への線番シンボル追加生成 : count={0}", numOfClones);
            }

            return count;
        }

        /// <summary>
        /// 指定された配線グループのデータを、ソート（補助線による順序を優先）して返す。
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">対象データベース</param>
        /// <param name="editor">エディタ</param>
        /// <param name="pageNodeId">ページのノードID</param>
        /// <param name="values">配線のハンドルと座標のDictionary</param>
        /// <returns>引数の値で指定された配線グループ</returns>
        private List<Tuple<string, Point3d, Segment, PageWire>> GetSortedWireData(
            Transaction tran, Database db, Editor editor, long pageNodeId,
            IEnumerable<KeyValuePair<string, Point3d>> values)
        {
            SystemManager.Instance.LOGGER.InfoFormat("配線取得（入力データ件数={0}） -- START --", values.Count());

            // One wire creator serves the whole batch; its GetWire result for a segment becomes
            // that segment's PageWire.
            WireCreator wireCreator = new EditorWireCreator(tran, db, editor, pageNodeId, db.GetLockLayersFilterString());
            var factory = new PageObjectFactory(tran, db, pageNodeId);

            var data = new List<Tuple<string, Point3d, Segment, PageWire>>();
            foreach (var entry in values)
            {
                var handle = entry.Key;
                var point = entry.Value;

                // Handles that do not resolve to a Segment, such as other lines, are skipped with
                // a warning.
                if (!(factory.GetWireElement(db.ToObjectId(handle)) is Segment segment))
                {
                    SystemManager.Instance.LOGGER.WarnFormat(
                        "セグメント取得失敗（セグメント以外のLineの可能性）、処理スキップ : handle={0}",
                        handle);
                    continue;
                }

                // 既に取得済みのデータ（配線）であれば、後続処理をスキップ
                var item = data.FirstOrDefault(
                    tuple => tuple.Item4.GetElements().Any(elem => elem.Handle == segment.Handle));
                if (item != null)
                {
                    data.Add(new Tuple<string, Point3d, Segment, PageWire>(
                        handle, point, segment, item.Item4));
                }
                else
                {
                    var elems = wireCreator.GetWire(segment);
                    // A wire that cannot be built or is empty drops the pick silently. This also
                    // means every stored PageWire has at least one element, which WireComparator
                    // needs.
                    if (elems != null && elems.Any())
                    {
                        data.Add(new Tuple<string, Point3d, Segment, PageWire>(
                            handle, point, segment, new PageWire(pageNodeId, elems)));
                    }
                }
            }

            if (_usePageOrder)
            {
                // List.Sort is not stable, so picks on the same wire, which compare equal, may
                // lose their input order. In InsertWireNo whichever comes first gets the new
                // symbol and the rest become clones.
                data.Sort((src, dst) => WireComparator(_order, src.Item4, dst.Item4));
            }

            SystemManager.Instance.LOGGER.InfoFormat("配線取得（取得件数={0}） -- END --", data.Count);

            return data;
        }

        /// <summary>
        /// 配線グループのソート（ページ設定での並び順に対応）
        /// </summary>
        /// <param name="order">ページ設定での並び順</param>
        /// <param name="src">ソート比較値</param>
        /// <param name="dst">ソート比較値</param>
        /// <returns>ソート順序指定値（正、負、ゼロ）</returns>
        private static int WireComparator(OrderInPage order, PageWire src, PageWire dst)
        {
            // Each wire is represented by its first element in page order, and those two
            // representatives are compared. The element lists are copied and sorted on every
            // comparison, and First throws if a wire has no elements.
            var srcElems = new List<WireElement>(src.GetElements());
            var dstElems = new List<WireElement>(dst.GetElements());

            // 配線グループ内の要素をソート
            srcElems.Sort((a, b) => order.CompareOrder(a, b));
            dstElems.Sort((a, b) => order.CompareOrder(a, b));

            var srcElem = srcElems.First();
            var dstElem = dstElems.First();

            return order.CompareOrder(srcElem, dstElem);
        }

        /// <summary>
        /// 指定された線分と交わる線分を選択する
        /// </summary>
        /// <param name="editor">エディター</param>
        /// <param name="line">線分</param>
        /// <returns>交わる線分のオブジェクトＩＤ</returns>
        private IEnumerable<ObjectId> SelectIntersectsSegmentIds(Editor editor, LineSegment3d line)
        {
            // The window is the auxiliary line's bounding box, taking min and max per axis
            // independently with Z flattened to 0. Example: start (10,5) and end (2,8) give
            // corners (2,5) and (10,8).
            var leftPoint = new Point3d(
                line.StartPoint.X < line.EndPoint.X ? line.StartPoint.X : line.EndPoint.X,
                line.StartPoint.Y < line.EndPoint.Y ? line.StartPoint.Y : line.EndPoint.Y, 0);
            var rightPoint = new Point3d(
                line.StartPoint.X < line.EndPoint.X ? line.EndPoint.X : line.StartPoint.X,
                line.StartPoint.Y < line.EndPoint.Y ? line.EndPoint.Y : line.StartPoint.Y, 0);

            // Padding by the point tolerance keeps the window from having zero width when the line
            // is exactly horizontal or vertical.
            var tolerance = new Vector3d(Tolerance.Global.EqualPoint, Tolerance.Global.EqualPoint, 0);

            // The only filter entry matches group code 1001 against the Segment type name.
            var filters = new List<TypedValue>();

            // その領域の要素をフィルタリング
            filters.Add(new TypedValue(1001, typeof(Segment).Name));

            // セグメントの要素を全て取得するため
            var result = editor.SelectCrossingWindow(leftPoint - tolerance, rightPoint + tolerance, new SelectionFilter(filters.ToArray()));

            // 選択結果が無いならば処理を抜ける
            if (result.Status != PromptStatus.OK)
            { return null; }
            // A cancelled or failed selection and an empty one both yield null rather than an
            // empty list.
            if (0 >= result.Value.Count)
            { return null; }

            // A crossing window also returns segments that merely touch the box without crossing
            // the line; GetIntersectPoints removes those.
            return result.Value.GetObjectIds();
        }

        /// <summary>
        /// 補助線分と交差するセグメントのハンドルと座標を返す
        /// </summary>
        /// <param name="objIds">オブジェクトId</param>
        /// <param name="line">線分</param>
        private List<KeyValuePair<string, Point3d>> GetIntersectPoints(
            Transaction tran, Database db, long pageNodeId, IEnumerable<ObjectId> objIds, LineSegment3d line)
        {
            var data = new List<KeyValuePair<string, Point3d>>();

            var factory = new PageObjectFactory(tran, db, pageNodeId);

            // IDから実際のオブジェクトを取得
            foreach (var objId in objIds)
            {
                // Ids that do not resolve to a wire Segment are skipped with a warning.
                if (!(factory.GetWireElement(objId) is Segment segment))
                {
                    SystemManager.Instance.LOGGER.WarnFormat(
                        "セグメント取得失敗、処理スキップ : handle={0}",
                        objId.Handle);
                    continue;
                }

                // Parallel segments, including ones lying on the auxiliary line itself, are
                // skipped before intersecting because they give no single crossing point.
                var segLine = segment.GetAsLineSegment3d();

                // 補助線分とセグメントが平行の場合は、処理を行わない
                if (line.IsParallelTo(segLine))
                {
                    SystemManager.Instance.LOGGER.WarnFormat(
                        "補助線とセグメントが平行、処理スキップ : handle={0}, line={1}-{2}",
                        segment.Handle, segLine.StartPoint, segLine.EndPoint);
                    continue;
                }

                // 交点の座標を求める
                var ptArray = line.IntersectWith(segLine);

                // 交点が取得できなかった場合は、処理を行わない
                if (ptArray == null || !ptArray.Any())
                {
                    SystemManager.Instance.LOGGER.WarnFormat(
                        "補助線との交点無し、処理スキップ : handle={0}, line={1}-{2}",
                        segment.Handle, segLine.StartPoint, segLine.EndPoint);
                    continue;
                }

                // Only the first intersection is used, so each segment contributes at most one
                // entry, keyed by its handle.
                var crossPoint = ptArray[0];

                SystemManager.Instance.LOGGER.DebugFormat(
                    "交点 : pos={0}, (handle={1}, line={2}-{3})",
                    crossPoint, segment.Handle, segLine.StartPoint, segLine.EndPoint);

                data.Add(new KeyValuePair<string, Point3d>(segment.Handle, crossPoint));
            }

            return data;
        }

        /// <summary>
        /// 線番のコピーシンボルを返す
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="editor"></param>
        /// <param name="wireNos"></param>
        /// <returns></returns>
        private IEnumerable<WireNoCloneSymbol> GetWireNoCloneSymbols(Transaction tran, Database db, Editor editor, IEnumerable<WireNoSymbol> wireNos)
        {
            // Null or empty input returns an empty sequence without scanning the drawing.
            if (wireNos == null || !wireNos.Any())
            {
                return Enumerable.Empty<WireNoCloneSymbol>();
            }

            var wireNoHandleSet = new HashSet<string>(wireNos.Select(wireNo => wireNo.Handle));
            // All clone symbols are fetched and then filtered by source handle. The Where is
            // deferred, so the filter runs when the caller enumerates it, against the handle set
            // built above.
            var allCloneSymbols = WireNoUtils.GetAllWireNoCloneSymbols(tran, db, editor);

            return allCloneSymbols.Where(clone => wireNoHandleSet.Contains(clone.SourceWireNoHandle));
        }

        /// <summary>
        /// 指定された座標にセグメントをコピーとして線番を配置する。
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">対象データベース</param>
        /// <param name="style">線番スタイル</param>
        /// <param name="segment">既に線番が配置された配線を構成するセグメント</param>
        /// <param name="pickPoint">線番配置時のピック座標</param>
        /// <returns>作成した線番コピー線番</returns>
        private WireNoCloneSymbol CreateWireNoCloneSymbol(
            Transaction tran, Database db, StyleLineNumber style, Segment segment, Point3d pickPoint)
        {
            SystemManager.Instance.LOGGER.DebugFormat("線番コピーシンボル付与対象: segmentHandle={0}", segment.Handle);

            // The clone is built from the symbol found through this segment, so the segment's wire
            // must already carry a symbol.
            var wireNo = segment.GetWireNoSymbol(tran, db);

            // 線番コピーの位置を求める
            var position = WireNoUtils.CalcWireNoPosition(style, segment, pickPoint);

            // 同一配線の線番をコピー作成
            var symbol = WireNoCloneSymbol.CreateCloneSymbol(tran, db, Matrix3d.Identity, wireNo, segment);

            // 線番コピーの位置調整
            symbol.SetPosition(tran, db, position);

            symbol.AppSave(tran, db);

            return symbol;
        }

        /// <summary>
        /// 更新対象配線について、指定された配線上に配置された線番を置き換える。
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">対象データベース</param>
        /// <param name="editor">エディター</param>
        /// <param name="oldWireNo">置き換え対象の線番</param>
        /// <param name="wire">更新対象配線</param>
        /// <param name="processedSegments">参照先変更済みセグメントMap</param>
        private void ReplaceWireNoSymbol(Transaction tran, Database db, Editor editor, WireNoSymbol oldWireNo, PageWire wire, Dictionary<string, Segment> processedSegments)
        {
            SystemManager.Instance.LOGGER.DebugFormat("線番編集（既存線番の付け替え）: oldWireNoHandle={0}", oldWireNo.Handle);

            // 線番コピー用付与先（セグメントの情報を使用する）
            var refSegment = wire.GetPrimarySegment(tran, db);

            // The new symbol is placed at the old symbol's position, not at a pick point.
            var oldPosition = oldWireNo.GetPosition();

            // Takes a fresh style from the creator, then copies layout attributes from the old
            // symbol. Only what the creator supplies beyond those attributes changes.
            var style = _styleCreator.NextAndGetStyle();

            // ページ情報以外のスタイル情報は上書き前の設定を踏襲
            var oldStyle = oldWireNo.GetStyle();
            style.Rotate = oldStyle.Rotate;
            style.Position = oldStyle.Position;
            style.Offset = oldStyle.Offset;
            style.Deployment = oldStyle.Deployment;
            style.AngleV = oldStyle.AngleV;
            style.Radian = oldStyle.Radian;
            style.TextHeight = oldStyle.TextHeight;
            style.Kakutei = oldStyle.Kakutei;

            // When set, OverWriteKakutei overrides the Kakutei inherited from the old symbol.
            if (OverWriteKakutei != null)
            {
                style.Kakutei = (bool)OverWriteKakutei;
            }

            // The horizontal flag comes from the angle of the wire's primary segment, not from the
            // picked segment.
            var horzFlag = MathUtility.IsHorizontalAngle(refSegment.GetAngle());

            // The wire definition, colour name, colour and invisible list are carried over
            // unchanged from the old symbol.
            var newWireNo = WireNoSymbol.CreateSymbol(tran, db, Matrix3d.Identity, oldPosition, horzFlag, style,
                oldWireNo.GetWireDef(), oldWireNo.WireColorName, oldWireNo.WireColor,
                oldWireNo.GetInvisibleList(), style.Kakutei);

            newWireNo.AppSave(tran, db);

            // モデルへ設定
            wire.SetWireNoSymbol(tran, db, newWireNo);

            // 処理済みセグメントMapへ追加
            foreach (var elem in wire.GetElements().OfType<Segment>())
            {
                // Add throws on a duplicate key, so one map must not receive the same wire twice.
                // InsertWireNo keeps to this by skipping picks on segments already in the map.
                processedSegments.Add(elem.Handle, elem);
            }

            // 線番コピーがあれば同じ設定に変更する
            var clones = WireNoUtils.SelectCloneSymbols(tran, db, editor, oldWireNo.Handle);
            // Clones of the old symbol get the new symbol's content and reference. The old symbol
            // itself is not deleted here; the caller deletes it after the loop.
            if (clones != null && clones.Any())
            {
                // 新設定をコピーへ設定
                var count = WireNoUtils.ReplaceWireNoForClones(tran, db, newWireNo, clones);
                SystemManager.Instance.LOGGER.InfoFormat(
                    "線番コピーシンボルの内容・参照先更新 : wireNoSymbol={0}, numOfClones={1}",
                    newWireNo.Handle, count);
            }

            // A replaced Kakutei symbol always gets the Kakutei message; any other replacement
            // gets the plain update message only when overwriting is enabled.
            if (oldWireNo.Kakutei)
            {
                var msg = string.Format(Msg_OverwriteKakuteiSenban, oldWireNo.GetWireNo(null), newWireNo.GetWireNo(null));

                editor.WriteMessage(msg);

                SystemManager.Instance.LOGGER.DebugFormat("線番更新 : handle={0}, msg={1}", refSegment.Handle, msg);
            }
            else if (_isOverwrite)
            {
                var msg = string.Format(Msg_OverwriteSenban, oldWireNo.GetWireNo(null), newWireNo.GetWireNo(null));

                editor.WriteMessage(msg);

                SystemManager.Instance.LOGGER.DebugFormat("線番更新 : handle={0}, msg={1}", refSegment.Handle, msg);
            }
        }

        /// <summary>
        /// 指定された座標に線番を新規配置する。
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">対象データベース</param>
        /// <param name="segment">線番配置を行うセグメント</param>
        /// <param name="pos">線番配置を行う座標</param>
        /// <param name="wire">線番配置対象の配線</param>
        /// <param name="processedSegments">線番付与済みのセグメント集合</param>
        private void CreateWireNoSymbol(Transaction tran, Database db, Segment segment, Point3d pos, PageWire wire, Dictionary<string, Segment> processedSegments)
        {
            SystemManager.Instance.LOGGER.Debug("線番配置（新規の線番配置）");

            // Only rotation, radian, text height and Kakutei are taken from the page style; every
            // other attribute is as the creator returns it.
            var style = _styleCreator.NextAndGetStyle();
            style.Rotate = _pageStyle.Rotate;
            style.Radian = _pageStyle.Radian;
            style.TextHeight = _pageStyle.TextHeight;
            style.Kakutei = _pageStyle.Kakutei;

            var horzFlag = MathUtility.IsHorizontalAngle(segment.GetAngle());

            var wireNoSymbol = WireNoSymbol.CreateSymbol(tran, db, Matrix3d.Identity, pos, horzFlag, style);
            // Rotation is applied explicitly after creation, using the radian just taken from the
            // page style.
            wireNoSymbol.SetRotation(tran, db, style.Radian);
            wireNoSymbol.AppSave(tran, db);

            // モデルへ設定
            wire.SetWireNoSymbol(tran, db, wireNoSymbol, segment.Handle);

            // Every segment of the wire is marked, guarded against duplicates, so later picks on
            // any of them in InsertWireNo become clones.
            foreach (var elem in wire.GetElements().OfType<Segment>())
            {
                if (!processedSegments.Keys.Contains(elem.Handle))
                {
                    processedSegments.Add(elem.Handle, elem);
                }
            }
        }

        /// <summary>
        /// 線番配置対象の配線群と、不連続の配線に対する追加の線番配置
        /// </summary>
        /// <param name="tran">トランザクション</param>
        /// <param name="db">対象データベース</param>
        /// <param name="editor">エディタ</param>
        /// <param name="pageNodeId">線番配置対象ページの管理ノードID</param>
        /// <param name="processedSegments">線番配置対象の配線群に含まれるセグメント</param>
        /// <param name="createdClones">作成された線番コピー</param>
        private int AppendWireNoCloneSymbolsForSeparatedWires(Transaction tran, Database db, Editor editor, long pageNodeId, IEnumerable<Segment> processedSegments, IDictionary<string, WireNoCloneSymbol> createdClones)
        {
            WireCreator wireCreator = new EditorWireCreator(tran, db, editor, pageNodeId, db.GetLockLayersFilterString());

            int count = 0;

            // Holds the handles of every element visited, shared across all walks. Each connected
            // part is examined once even when several input segments lie in it.
            var checkedElems = new HashSet<string>();
            foreach (var segment in processedSegments)
            {
                if (checkedElems.Contains(segment.Handle))
                {
                    continue;
                }

                // hasPrimary is set when the part holds a segment flagged IsWireNoPrimary.
                // hasClone is set only by clones created in this run; clones that existed before
                // do not count.
                bool hasPrimary = false;
                bool hasClone = false;
                var separatedSegments = new List<Segment>();

                // 分離した配線は検索当時の配線状態に関わらず配線の端（左・上）からとなる
                wireCreator.SearchWire(segment, elem =>
                {
                    // Only segments are collected for placement, but every visited element is
                    // marked as checked.
                    if (elem is Segment seg)
                    {
                        hasPrimary |= seg.IsWireNoPrimary;
                        hasClone |= createdClones.ContainsKey(seg.Handle);
                        separatedSegments.Add(seg);
                    }
                    // The callback then returns false for a WatariSymbol, which stops the walk
                    // there, so a part ends at the first such symbol.
                    checkedElems.Add(elem.Handle);

                    // 渡り線シンボルが出現したら終了
                    return !(elem is WatariSymbol);
                });

                // A part with neither a primary segment nor a clone from this run gets one clone.
                // It goes on the part's first segment in page order, at that segment's midpoint.
                if (!hasPrimary && !hasClone && separatedSegments.Any())
                {
                    // 順番を考慮して一致するセグメントに装飾を施す
                    separatedSegments.Sort((src, dst) =>
                        _order.CompareOrder(src, dst));

                    var targetSegment = separatedSegments.First();

                    // セグメント上の座標を線番配置基準座標にして配置
                    CreateWireNoCloneSymbol(tran, db, _pageStyle, targetSegment, targetSegment.GetMidPoint());

                    // This count is only logged by InsertWireNo and is not added to the count it
                    // returns.
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// 既存線番の上書きが可能か検証する
        /// </summary>
        /// <param name="origWireNo"></param>
        /// <returns></returns>
        private bool ValidateOverwriteWireNo(WireNoSymbol origWireNo, Editor editor)
        {
            // Overwriting disabled rejects every symbol; otherwise Kakutei symbols are rejected
            // only when _skipKakutei is set. Each rejection prints a message, so callers print
            // once per rejected pick.
            if (!_isOverwrite)
            {
                var msg = string.Format(Msg_SkipOverwriteSenban, origWireNo.GetWireNo(null));

                editor.WriteMessage(msg);

                SystemManager.Instance.LOGGER.DebugFormat("線番更新スキップ : msg={0}", msg);

                return false;
            }
            else if (_skipKakutei && origWireNo.Kakutei)
            {
                var msg = string.Format(Msg_SkipKakuteiSenban, origWireNo.GetWireNo(null));

                editor.WriteMessage(msg);

                SystemManager.Instance.LOGGER.DebugFormat("線番更新スキップ : msg={0}", msg);

                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 指定の線番変更に伴い、
        /// 旧線番および旧線番の線番コピーシンボルを削除するため、旧線番の関連シンボルはすべて削除する。
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="editor"></param>
        /// <param name="oldWireNos"></param>
        private int DeleteWireNoSymbolChains(Transaction tran, Database db, Editor editor, IEnumerable<WireNoSymbol> oldWireNos)
        {
            // Clones are looked up before the old symbols are deleted. Their filter is evaluated
            // only when they are deleted below, against handles taken from oldWireNos now.
            var oldWireNoClones = GetWireNoCloneSymbols(tran, db, editor, oldWireNos);

            int numOfTargets = DeleteWireNoBaseSymbols(tran, db, oldWireNos);

            SystemManager.Instance.LOGGER.DebugFormat("旧線番シンボル削除 : count={0}", numOfTargets);

            int numOfClones = DeleteWireNoBaseSymbols(tran, db, oldWireNoClones);

            SystemManager.Instance.LOGGER.DebugFormat("旧線番コピーシンボル削除 : count={0}", numOfClones);

            // Returns symbols and clones together; InsertAlongAuxiliaryLine ignores the value.
            return numOfTargets + numOfClones;
        }

        /// <summary>
        /// Accepts any base symbols, so symbols and clones both pass through here. Each one is
        /// marked deleted and saved, and the number handled is returned, which is 0 for empty
        /// input.
        /// </summary>
        private int DeleteWireNoBaseSymbols(Transaction tran, Database db, IEnumerable<WireNoBaseSymbol> symbols)
        {
            int i = 0;
            foreach (var symbol in symbols)
            {
                symbol.Delete();
                symbol.AppSave(tran, db);
                i++;
            }
            return i;
        }

        /// <summary>
        /// Renumbers wires from picks on existing wire-number symbols or their clones. Each pick is
        /// resolved to a source symbol and a segment, validated and deduplicated per source symbol.
        /// The picks are then sorted like the other paths, the symbols replaced, and the old
        /// symbols deleted.
        /// </summary>
        public int UpdateWireNo(Transaction tran, Database db, long pageNodeId, Editor editor, IEnumerable<KeyValuePair<ObjectId, Point3d>> values)
        {
            SystemManager.Instance.LOGGER.InfoFormat("線番選択による線番配置 -- START -- : pageNodeId={0}", pageNodeId);

            // Holds picked ObjectIds so a repeated pick of the same object is processed once.
            var checkedWireNoHandleSet = new HashSet<ObjectId>();

            // 参照先を更新する対象の線番コピーシンボル・配線の情報を作成する
            var symbols = new Dictionary<string, WireNoSymbol>();

            var factory = new PageObjectFactory(tran, db, pageNodeId);
            // All wire elements of the page are read once and reused for every primary-segment
            // lookup below.
            var wireElems = factory.GetAllWireElements(db);

            var wireData = new List<KeyValuePair<string, Point3d>>();

            foreach (var entry in values)
            {
                var handle = entry.Key;

                // 処理済みであれば、後続処理をスキップ
                if (checkedWireNoHandleSet.Contains(handle))
                {
                    continue;
                }
                checkedWireNoHandleSet.Add(handle);

                var baseSymbol = WireNoBaseSymbol.GetSymbol(tran, db, handle);

                // Picks that do not yield a base symbol are skipped with a warning.
                if (baseSymbol == null)
                {
                    SystemManager.Instance.LOGGER.WarnFormat(
                        "線番（コピー）シンボル取得失敗（線番以外のオブジェクトの可能性）、処理スキップ : handle={0}",
                        handle.Handle);
                    continue;
                }

                string segHandle = null;
                var wireNoSymbol = baseSymbol as WireNoSymbol;
                // For a clone, the segment comes from the clone's target, since the source symbol
                // itself does not identify the picked segment.
                if (wireNoSymbol == null)
                {
                    // 参照先に設定すべき配線IDを、クローンシンボルから取得する（線番シンボルは実際に移動しないため取得できない）
                    if (baseSymbol is WireNoCloneSymbol cloneSymbol)
                    {
                        wireNoSymbol = cloneSymbol.GetSourceWireNoSymbol(tran, db);
                        segHandle = cloneSymbol.TargetSegmentHandle;
                    }

                    if (wireNoSymbol == null)
                    {
                        SystemManager.Instance.LOGGER.WarnFormat(
                            "線番シンボル本体取得失敗（線番シンボル本体が無い？）、処理スキップ : handle={0}",
                            handle.Handle);
                        continue;
                    }
                }

                // A rejected pick leaves no entry, so a later pick on another clone of the same
                // symbol is validated and messaged again.
                if (!ValidateOverwriteWireNo(wireNoSymbol, editor))
                {
                    // 処理スキップ
                    continue;
                }

                // 処理済み判定
                if (symbols.ContainsKey(wireNoSymbol.Handle))
                {
                    SystemManager.Instance.LOGGER.DebugFormat(
                        "線番更新スキップ（既に処理済みの線番シンボル） : wireNoHandle={0}",
                        wireNoSymbol.Handle);
                    continue;
                }

                if (segHandle == null)
                {
                    var segment = PageWireUtils.GetPrimarySegment(tran, db, pageNodeId, wireElems, wireNoSymbol.Handle);
                    if (segment != null)
                    {
                        segHandle = segment.Handle;
                    }
                }

                // Symbols without a resolvable segment are dropped. The first accepted pick for a
                // symbol fixes its segment, so picking a symbol and then its clone replaces it
                // once.
                if (segHandle != null)
                {
                    symbols.Add(wireNoSymbol.Handle, wireNoSymbol);
                    // The pick point is carried along but not used for placement;
                    // ReplaceWireNoSymbol keeps the old symbol's position.
                    wireData.Add(new KeyValuePair<string, Point3d>(segHandle, entry.Value));
                }
            }

            // Filled by ReplaceWireNoSymbol with the segments of replaced wires; the loop below
            // does not read it.
            var wireNoMap = new Dictionary<string, Segment>();
            var replacedHandles = new HashSet<string>();

            // 同一配線ハンドルをグループとして、配線をソート順で返す
            var sortData = GetSortedWireData(tran, db, editor, pageNodeId, wireData);

            // 線番配置（置換）
            int count = 0;
            foreach (var entry in sortData)
            {
                var elem = entry.Item3;
                var wire = entry.Item4;

                // The symbol is looked up again through the segment instead of being taken from
                // the symbols map.
                var wireNoSymbol = elem.GetWireNoSymbol(tran, db);

                ReplaceWireNoSymbol(tran, db, editor, wireNoSymbol, wire, wireNoMap);
                // Only symbols that are both in the map and found by these lookups are deleted
                // below.
                replacedHandles.Add(wireNoSymbol.Handle);

                count += 1;
            }

            // 更新前の線番を削除
            DeleteWireNoBaseSymbols(tran, db, symbols.Values.Where(symbol => replacedHandles.Contains(symbol.Handle)));

            SystemManager.Instance.LOGGER.InfoFormat("線番選択による線番配置 -- END -- : pageNodeId={0}, count={1}", pageNodeId, count);

            return count;
        }
    }
}
