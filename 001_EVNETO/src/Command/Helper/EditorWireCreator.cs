/*
 * Finds every wire element electrically connected to a starting element on a drawing page by
 * breadth-first search, handing each one to a caller-supplied callback. For each link endpoint of
 * a visited element, a small crossing-window selection around that point (plus the page reactor's
 * circuit wire symbols) supplies candidates, and a candidate is queued when one of its own link
 * endpoints matches the point. Watari symbols that share a signal code are joined through a
 * per-search map built from a whole-drawing scan, so wiring jumps between them without touching
 * geometry. A separate test-oriented path walks plain Line segments by shared endpoints, using a
 * segment list cached on first use.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.Reactor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using Exception = System.Exception;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 配線作成ヘルパー
    /// </summary>
    public class EditorWireCreator : WireCreator
    {
        /// <summary>
        /// Builds page objects from the object ids returned by editor selections, using the
        /// transaction, database and page node id given to the public constructor.
        /// </summary>
        private readonly PageObjectFactory _factory;
        private readonly Editor _editor;
        /// <summary>
        /// Half the side length of the square crossing window used in SearchByPoint; the public
        /// constructor takes it from the global equal-point tolerance.
        /// </summary>
        private readonly double _tolerance;
        /// <summary>
        /// Base selection filter applied to every selection; the watari scan appends a
        /// registered-application-name entry to a copy of it.
        /// </summary>
        private readonly IEnumerable<TypedValue> _filterValues;

        /// <summary>
        /// 渡り差込リンク情報
        /// </summary>
        private IDictionary<string, IList<WireElementLink>> watariLinks;

        /// <summary>
        /// Line segments of the page, filled by the first GetConnection call and reused by later
        /// calls on this instance because it is only rebuilt while null.
        /// </summary>
        List<SegmentInfo> _segments = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EditorWireCreator(Transaction tran, Database db, Editor ed, long pageNodeId, IEnumerable<TypedValue> typedValues)
            : this(new PageObjectFactory(tran, db, pageNodeId), ed, typedValues, Tolerance.Global.EqualPoint)
        {
        }

        private EditorWireCreator(PageObjectFactory f, Editor e, IEnumerable<TypedValue> values, double t)
        {
            _editor = e;
            _tolerance = t;
            _factory = f;
            _filterValues = values;
            // Null marks the watari map as not built yet; GetLinks builds it lazily and SearchWire
            // clears it at the start of each search.
            watariLinks = null;
        }

        /// <summary>
        /// 渡りシンボルでの全接続情報を取得する
        /// </summary>
        /// <returns>渡りシンボルリスト</returns>
        private IDictionary<string, IList<WireElementLink>> GetAllWatariLinks()
        {
            // Groups all watari symbols by signal code and turns each group into a star of links
            // around the group's first symbol, e.g. symbols A, B, C with the same code give links
            // (B→A) and (C→A), while a lone symbol gets a self-link (A→A).
            Dictionary<string, IList<WireElementLink>> retMapLinks = new Dictionary<string, IList<WireElementLink>>();

            List<TypedValue> values = new List<TypedValue>(_filterValues);
            // Restricts the scan to entities carrying extended data registered under the
            // WatariSymbol type name.
            values.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(WatariSymbol).Name));
            List<TypedValue> filters = values;
            PromptSelectionResult psr = _editor.SelectAll(new SelectionFilter(filters.ToArray()));
            // Any non-OK selection status yields an empty map, so every watari symbol then falls
            // back to its own links.
            if (psr.Status != PromptStatus.OK)
            {
                return retMapLinks;
            }

            Dictionary<string, IList<WatariSymbol>> sameWatariSignalMap = new Dictionary<string, IList<WatariSymbol>>();

            foreach (ObjectId oid in psr.Value.GetObjectIds())
            {
                WatariSymbol watariSymbol = _factory.GetSymbol<WatariSymbol>(oid);
                // Symbols without a signal code are left out of the map and are handled by their
                // own links in GetLinks.
                if (watariSymbol == null || watariSymbol.SignalCode == null) continue;

                if (!sameWatariSignalMap.ContainsKey(watariSymbol.SignalCode))
                {
                    sameWatariSignalMap[watariSymbol.SignalCode] = new List<WatariSymbol>();
                }

                sameWatariSignalMap[watariSymbol.SignalCode].Add(watariSymbol);
            }

            foreach (var item in sameWatariSignalMap)
            {
                int cnt = item.Value.Count;
                List<WireElementLink> links = new List<WireElementLink>();
                // The first symbol in selection order serves as the shared end of every link in
                // its group.
                WatariSymbol start = item.Value[0];
                if (cnt == 1)
                {
                    links.Add(new WatariLink(start, start));
                }
                else
                {
                    for (int i = 1; i < cnt; i++)
                    {
                        links.Add(new WatariLink(item.Value[i], start));
                    }
                }

                retMapLinks.Add(item.Key, links);
            }

            return retMapLinks;
        }

        /// <summary>
        /// 配線部品リンク情報を取得する
        /// </summary>
        /// <param name="element">配線部品</param>
        /// <returns>配線部品リンクリスト</returns>
        private IEnumerable<WireElementLink> GetLinks(WireElement element)
        {
            // Only watari symbols are redirected through the signal-code map; every other element
            // reports its own links.
            if (element is WatariSymbol)
            {
                if (watariLinks == null)
                {
                    watariLinks = GetAllWatariLinks();
                }

                // An empty or null signal code cannot key the map lookup, so the symbol's own
                // links are used.
                if (String.IsNullOrEmpty((element as WatariSymbol).SignalCode))
                {
                    return element.GetLinks();
                }

                // The map holds every non-null signal code found by the full-drawing scan; a
                // symbol absent from that selection (for example one filtered out) falls back to
                // its own geometric links.
                IList<WireElementLink> signalLinks;
                if (watariLinks.TryGetValue((element as WatariSymbol).SignalCode, out signalLinks))
                {
                    return signalLinks;
                }

                return element.GetLinks();
            }

            return element.GetLinks();
        }

        /// <summary>
        /// 指定位置を含む図面要素を検索
        /// </summary>
        private void SearchByPoint(Point3d pos, Queue<WireElement> openQueue, ISet<string> closedSet)
        {
            // Window corners are pos shifted by the tolerance on both axes at z = 0, e.g. pos (10,
            // 5) with tolerance 0.01 spans (9.99, 4.99) to (10.01, 5.01).
            Point3d startPos = new Point3d(pos.X - _tolerance, pos.Y - _tolerance, 0);
            Point3d endPos = new Point3d(pos.X + _tolerance, pos.Y + _tolerance, 0);
            PromptSelectionResult psr =
                _editor.SelectCrossingWindow(startPos, endPos, new SelectionFilter(_filterValues.ToArray()));
            if (psr.Status != PromptStatus.OK || psr.Value.Count <= 0)
            {
                return; // 配線要素なし
            }

            List<ObjectId> lstSelectedID = psr.Value.GetObjectIds().ToList();

            // 回路シンボルの接続点の場合は接続処理をしない
            CircuitSymbol circuitSymbol = null;
            // Watari symbols and non-circuit elements are skipped here, so only a real circuit
            // symbol's terminal can end the search at this point.
            foreach (ObjectId objId in lstSelectedID)
            {
                CircuitSymbol cs = _factory.GetPageSymbol(objId) as CircuitSymbol;
                if (cs == null || cs.SymbolKind == PageSymbolXDataIO.SymbolKind.Watari)
                {
                    // 回路シンボルでない（配線である）場合は次へ
                    continue;
                }

                bool isConnector = cs.GetAllConnectionPoint().Any(cp => cp.IsEqualTo(pos));
                if (isConnector)
                {
                    circuitSymbol = cs;
                    break;  //接続判定ができるコネクタが見つかった場合は、処理終了
                }
            }

            // The point is a circuit symbol terminal, so nothing is queued and the traversal does
            // not continue through the symbol.
            if (circuitSymbol != null)
            {
                return;
            }

            IJEPageReactor pageReactor = IJEPageObjectManager.Instance.GetReactor(_editor.Document);
            if (pageReactor != null)
            {
                // Circuit wire symbols from the page reactor join the candidates even when outside
                // the window, unless already selected or already processed; they are still queued
                // only if a link endpoint matches pos.
                foreach (var id in pageReactor.GetCircuitWireSymbols(true))
                {
                    if (lstSelectedID.Contains(id))
                    {
                        continue;
                    }

                    // 処理中でない場合
                    if (!closedSet.Contains(id.Handle.ToString()))
                    {
                        lstSelectedID.Add(id);
                    }
                }
            }

            foreach (ObjectId objId in lstSelectedID)
            {
                // 処理中の場合
                if (closedSet.Contains(objId.Handle.ToString()))
                {
                    continue;
                }

                WireElement element = _factory.GetWireElement(objId);
                if (element == null) continue;

                bool isConnect = false;
                // Watari symbols are tested against their signal-code links, so a matching
                // endpoint on any symbol of the group queues this element.
                foreach (WireElementLink link in GetLinks(element))
                {
                    if (pos.IsEqualTo(link.GetFromPoint()) || pos.IsEqualTo(link.GetToPoint()))
                    {
                        isConnect = true;
                        break;
                    }
                }

                if (isConnect)
                {
                    openQueue.Enqueue(element);
                }
            }
        }

        /// <summary>
        /// シンボル間の連結配線をすべてたどり,処理を実行
        /// </summary>
        /// <param name="start"></param>
        /// <param name="proc"></param>
        public void SearchWire(WireElement start, Func<WireElement, bool> proc)
        {
            // A null start ends the search before the callback is ever invoked.
            if (start == null) return;

            var sw = new Stopwatch();
            sw.Start();

            // Clearing the cache forces a fresh watari scan per search, so symbols added or
            // changed since the last search are seen.
            watariLinks = null;

            // 処理済みID
            HashSet<string> closedSet = new HashSet<string>();

            // 接続探索対象PageObject（幅優先探索）
            Queue<WireElement> openQueue = new Queue<WireElement>();

            // 確認済み点リスト
            HashSet<Point3d> connectedPoints = new HashSet<Point3d>();

            // 起点を追加
            openQueue.Enqueue(start);
            int count = 0;

            while (0 < openQueue.Count)
            {
                WireElement current = openQueue.Dequeue();

                // Processed elements are tracked by handle string; the cast assumes every queued
                // wire element is also a Symbol.
                string curHandle = (current as EVNETO.Common.Symbol.Symbol).Handle;

                // 処理済みの場合は処理を行わない
                if (closedSet.Contains(curHandle))
                {
                    continue;
                }

                bool isNext = true;

                // A throwing callback is logged and leaves isNext true, so the search still
                // expands past that element; finally marks it processed either way so it is never
                // retried.
                try
                {
                    isNext = proc(current);
                    count++;
                }
                catch (Exception exp)
                {
                    SystemManager.Instance.LOGGER.Error("配線要素に対する処理適用エラー", exp);
                }
                finally
                {
                    // 処理済みIDリストに追加
                    closedSet.Add(curHandle);
                }

                // A false result stops expansion from this element only; elements already queued
                // are still processed.
                if (!isNext)
                {
                    continue;
                }

                foreach (WireElementLink link in GetLinks(current))
                {
                    Point3d fromPos = link.GetFromPoint();
                    // 処理済みの接続点でない場合
                    if (!connectedPoints.Contains(fromPos))
                    {
                        SearchByPoint(fromPos, openQueue, closedSet);
                        connectedPoints.Add(fromPos);
                    }

                    Point3d toPos = link.GetToPoint();
                    if (!connectedPoints.Contains(toPos))
                    {
                        SearchByPoint(toPos, openQueue, closedSet);
                        connectedPoints.Add(toPos);
                    }
                }
            }

            // 検索経過時間
            sw.Stop();
            // The count covers only callback calls that returned without throwing.
            SystemManager.Instance.LOGGER.InfoFormat("連結配線処理：処理数={0}, 処理時間={1} [msec]", count, sw.ElapsedMilliseconds);
        }

        /// <summary>
        /// 指定された配線要素から連結された配線要素を取得します。
        /// </summary>
        /// <param name="start">開始配線要素</param>
        /// <returns>配線要素リスト</returns>
        public IList<WireElement> GetWire(WireElement start)
        {
            List<WireElement> retWires = new List<WireElement>();

            // Returning true keeps the search expanding, so the list receives every reachable
            // element in breadth-first order, starting with start itself.
            Func<WireElement, bool> proc = (element) =>
            {
                retWires.Add(element);
                return true;
            };

            // 連結配線要素を収集
            this.SearchWire(start, proc);

            return retWires;
        }

        #region 配線要素連結シンボル取得(試験用)

        /// <summary>
        /// Pairs a wire element with a circuit symbol; both values are fixed by the constructor
        /// because the setters are private.
        /// </summary>
        private class ConnectedSymbol
        {
            /// <summary>
            /// 配線要素
            /// </summary>
            public WireElement Element
            {
                get;
                private set;
            }

            /// <summary>
            /// 回路シンボル
            /// </summary>
            public CircuitSymbol Symbol
            {
                get;
                private set;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="elem">配線要素</param>
            /// <param name="sym">回路シンボル</param>
            public ConnectedSymbol(WireElement elem, CircuitSymbol sym)
            {

                Element = elem;
                Symbol = sym;
            }
        }

        /// <summary>
        /// Snapshot of a Line's endpoints and id taken when the segment cache is built.
        /// </summary>
        private class SegmentInfo
        {
            public Point3d StartPoint { get; set; }

            public Point3d EndPoint { get; set; }

            public ObjectId SegmentId { get; set; }
        }

        /// <summary>
        /// Returns handles of segments reached from startHandle by shared endpoints, start first;
        /// an unknown handle gives an empty list. For A (0,0)-(1,0), B (1,0)-(1,1), C (1,1)-(2,1)
        /// starting at A: round one adds B, round two adds C, round three finds nothing, giving [A,
        /// B, C]; with nextOnly only one round runs, giving [A, B].
        /// </summary>
        public List<string> GetConnection(Database db, string startHandle, bool nextOnly=false)
        {
            if (_segments == null)
            {
                _segments = CollectSegments(db);
            }
            List<SegmentInfo> segments = new List<SegmentInfo>();
            // Works on a copy so removing the start segment leaves the cache intact.
            segments.AddRange(_segments);

            List<string> ret = new List<string>();
            var start = segments.FirstOrDefault(s => s.SegmentId.Handle.ToString() == startHandle);
            if (start == null)
            {
                return ret;
            }
            segments.Remove(start);

            List<SegmentInfo> selected = new List<SegmentInfo>();
            selected.Add(start);
            do
            {
                List<SegmentInfo> tmp = new List<SegmentInfo>();
                foreach (var s in selected)
                {
                    foreach (var n in segments)
                    {
                        // Checking both lists keeps a segment from being added twice, whether from
                        // an earlier round or from another selected segment in this round.
                        if (selected.Contains(n) || tmp.Contains(n))
                        {
                            continue;
                        }

                        // Two segments touch when any endpoint of one equals any endpoint of the
                        // other; crossings in the middle of a segment do not count.
                        if (!s.StartPoint.IsEqualTo(n.StartPoint)
                            && !s.StartPoint.IsEqualTo(n.EndPoint)
                            && !s.EndPoint.IsEqualTo(n.StartPoint)
                            && !s.EndPoint.IsEqualTo(n.EndPoint))
                        {
                            continue;
                        }

                        tmp.Add(n);
                    }
                }

                // No new segment in a round means the connected set is complete.
                if (!tmp.Any())
                {
                    break;
                }
                selected.AddRange(tmp);
            } while (!nextOnly);

            return selected.Select(s => s.SegmentId.Handle.ToString()).ToList();
        }

        private static List<SegmentInfo> CollectSegments(Database db)
        {
            List<SegmentInfo> ret = new List<SegmentInfo>();
            // Opens its own read-only transaction, separate from the one held by the page object
            // factory.
            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                //全配線要素を取得
                var reactor = IJEPageObjectManager.Current;
                foreach (var id in reactor.GetSegments(true))
                {
                    var dbObj = tran.GetObject(id, OpenMode.ForRead);
                    // Only Line objects are kept; other segment types returned by the reactor do
                    // not take part in GetConnection.
                    if (DwgInfoUtils.IsObjectClass(id, typeof(Line)))
                    {
                        var line = dbObj as Line;
                        SegmentInfo seg = new SegmentInfo();
                        seg.StartPoint = line.StartPoint;
                        seg.EndPoint = line.EndPoint;
                        seg.SegmentId = id;

                        ret.Add(seg);
                    }
                }
            }
            return ret;
        }

        #endregion
    }
}
