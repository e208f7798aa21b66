/*
 * Finds every wire element connected to a starting element by breadth-first search over the
 * DWG_WireElement table of a SQLite database, and runs a caller-supplied callback on each one.
 * SearchWire dequeues an element, runs the callback, and marks the element as visited. Unless the
 * callback returns false, it then asks GetLinks for the element's end points and asks
 * SearchByPoint for elements touching those points, which go back on the queue. PagePoint2d pairs
 * a page id with a coordinate so that a point already searched is not searched again. The
 * overloads without a connection open one from the stored path, and GetWire collects the visited
 * elements into a list.
 */
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// DBアクセスをして配線を探索する
    /// </summary>
    public class DBWireCreator : WireCreator
    {
        /// <summary>
        /// 中継用の点セットの型
        /// </summary>
        protected class PagePoint2d : IEquatable<PagePoint2d>
        {
            public long PageId { get; private set; }
            public Point2d Point { get; private set; }

            public PagePoint2d(long pageId, Point2d point)
            {
                this.PageId = pageId;
                this.Point = point;
            }
            /// <summary>
            /// Equality is exact on both page id and coordinate, with no tolerance, so the
            /// foundedSet in SearchWire only skips points that match exactly.
            /// </summary>
            public bool Equals(PagePoint2d other)
            {
                return other != null
                    && this.PageId == other.PageId
                    && this.Point == other.Point;
            }
            public override bool Equals(object obj)
            {
                if (obj == null || this.GetType() != obj.GetType())
                {
                    return false;
                }
                return this.Equals(obj as PagePoint2d);
            }

            /// <summary>
            /// The hash combines the same two fields Equals compares, so equal points always land
            /// in the same HashSet bucket.
            /// </summary>
            public override int GetHashCode()
            {
                return 31 * this.PageId.GetHashCode() + this.Point.GetHashCode();
            }
        }

        /// <summary>
        /// May be null, and then only the SearchWire overload that takes an open connection can do
        /// any work.
        /// </summary>
        private readonly string _dbPath;

        /// <summary>
        /// Half the width of the square box SearchByPoint uses around a point.
        /// </summary>
        private readonly double _tolerance;

        public DBWireCreator(string dbPath, double tol)
        {
            this._dbPath = dbPath;
            this._tolerance = tol;
        }
        public DBWireCreator(string dbPath) : this(dbPath, Tolerance.Global.EqualPoint)
        {
        }

        public DBWireCreator(double tol) : this(null, tol)
        {
        }

        public DBWireCreator() : this(null, Tolerance.Global.EqualPoint)
        {
        }

        /// <summary>
        /// SignalCode（回路名）で、配線要素のリンク先を接続子でひく。
        /// 配線要素リンクのSignalCodeで比較されるので、
        /// 接続子側のphSignalCode属性は現行のInstanciateJudgeSignalCodeに依存する
        /// 
        /// なお、引いた結果に、対象の配線要素自体に登録されているSignalCodeでの結果もある
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="elem"></param>
        /// <returns></returns>
        private IEnumerable<KeyValuePair<PagePoint2d, PagePoint2d>> GetLinks(
            Common.SQLite.DBConnection conn, PageObject.WireElement elem)
        {
            // The first query returns the element's own row or rows, matched on both page and
            // handle.
            string sql_get_link = $"SELECT PageNodeId, FromX, FromY, ToX, ToY FROM DWG_WireElement WHERE PageNodeId = {elem.PageNodeId} AND Handle = '{Common.Utility.StringUtils.EscapeSql(elem.Handle)}'";
            if (elem.GetSignalCode() != null)
            {
                // Rows sharing the signal code can sit on any page, and the page id is carried per
                // row into each PagePoint2d. UNION drops rows that both queries return.
                sql_get_link += $" UNION SELECT PageNodeId, FromX, FromY, ToX, ToY FROM DWG_WireElement WHERE SignalCode = '{Common.Utility.StringUtils.EscapeSql(elem.GetSignalCode())}'";
            }
            Common.IJEApp.SystemManager.Instance.LOGGER.Debug(sql_get_link);
            DataTable links = conn.Execute(sql_get_link);
            var list = new List<KeyValuePair<PagePoint2d, PagePoint2d>>();
            foreach (DataRow row in links.Rows)
            {
                long pageId = row.Field<long>("PageNodeId");
                // IJEver15以前の接続子同士の接続用ExtendedDataはFromとToの内、Fromにしかつけていない歴史的経緯により、
                // FromとToのハンドルは空文字・NULLをありうるとして扱う
                // ページ間の連結用シンボル(phJkoShibari)は、ToにしかExtendedDataがつかないが、ToハンドルはNULLで引き渡される
                // 1ページ内の連結用シンボル(phKWIRE)は、Fromにも、ToにもExtendedDataがつくが、Fromハンドルには空文字が引き渡される
                // elem直下については、連結用シンボルと配線は、必ずTo側にExtendedDataがついている仕様であるため
                // 配線要素のFromDBExtensionHandleとToDBExtensionHandleにはNULLも空文字も引き渡されることがありうる
                // （回路名のみの配線要素のときはNULLが引き渡される、連結用か回路名かもわからない配線要素のときは空文字が引き渡される）
                var start = new PagePoint2d(pageId, new Point2d(row.Field<double>("FromX"), row.Field<double>("FromY")));
                // End stays null when either To coordinate is NULL, so a link like that only
                // offers its start point for searching.
                PagePoint2d end = null;
                if (row.IsNull("ToX") == false && row.IsNull("ToY") == false)
                {
                    end = new PagePoint2d(pageId, new Point2d(row.Field<double>("ToX"), row.Field<double>("ToY")));
                }
                // 配線要素の始点、終点
                list.Add(new KeyValuePair<PagePoint2d, PagePoint2d>(start, end));
            }
            Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat("取得リンク数 : count={0} (handle={1})", list.Count, elem.Handle);
            return list;
        }

        /// <summary>
        /// 指定したPointが始点、終点にある配線要素を配線要素キューにキューイングする。
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="pos"></param>
        /// <param name="openQueue"></param>
        /// <param name="closedSet"></param>
        /// <param name="except"></param>
        /// <returns></returns>
        private int SearchByPoint(Common.SQLite.DBConnection conn, PagePoint2d pos, Queue<PageObject.WireElement> openQueue, ISet<PageObject.WireElement> closedSet, PageObject.WireElement except)
        {
            // For a point (10, 5) with tolerance 0.01, the box is 9.99 < X < 10.01 and 4.99 < Y <
            // 5.01.
            double fromX = pos.Point.X - _tolerance;
            double toX = pos.Point.X + _tolerance;
            double fromY = pos.Point.Y - _tolerance;
            double toY = pos.Point.Y + _tolerance;
            // Invariant formatting writes decimals with a dot whatever the current culture. The
            // comparisons are strict, so an end lying exactly on the box edge does not match. A
            // row matches if either of its ends is inside the box, and only rows on the point's
            // page qualify.
            string sql_search_by_point = FormattableString.Invariant($"SELECT Handle, PageNodeId, LinkIndex, SignalCode, WireNo, WireNoHandle, WireNoPageNodeId, FromX, FromY, FromHandle, ToX, ToY, ToHandle FROM DWG_WireElement WHERE (({fromX} < FromX AND FromX < {toX} AND {fromY} < FromY AND FromY < {toY}) ")
                + FormattableString.Invariant($" OR ({fromX} < ToX AND ToX < {toX} AND {fromY} < ToY AND ToY < {toY})) AND PageNodeId = {pos.PageId}");
            Common.IJEApp.SystemManager.Instance.LOGGER.Debug(sql_search_by_point);
            DataTable works = conn.Execute(sql_search_by_point);
            int count = 0;
            var ienum_works =
                // 集合内と集合外で結果が分析できるように、handleを主キーにして集める
                from row in works.AsEnumerable()
                group row by row.Field<string>(nameof(PageObject.WireElement.Handle));
            // グループごとの検索結果を処理する
            foreach (var grouprows in ienum_works)
            {
                // All rows that share a handle are built into one DBWireElement.
                var tmp = new PageObject.DBWireElement(grouprows);
                // 処理済み集合に含まれない、かつ、除外指定の要素と同じ要素ではないものをキューイングする
                if (closedSet.Contains(tmp) == false && ((tmp.Handle == except.Handle && tmp.PageNodeId == except.PageNodeId) != true))
                {
                    openQueue.Enqueue(tmp);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Returns false only when an argument is null. Otherwise it returns true, whatever the
        /// callback returned or threw.
        /// </summary>
        public bool SearchWire(Common.SQLite.DBConnection conn, PageObject.WireElement start, Func<PageObject.WireElement, bool> proc)
        {
            if (conn == null || start == null || proc == null)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Warn("引数の不正 (null)");
                return false;
            }
            var sw = new Stopwatch();
            sw.Start();
            // 幅優先探索用のオープンキュー(探索する配線要素)
            var openQueue = new Queue<PageObject.WireElement>();
            // 幅優先探索用のクローズドセット集合(探索済みの配線要素)
            var closedSet = new HashSet<PageObject.WireElement>();
            // 幅優先探索用の探索済み座標集合
            var foundedSet = new HashSet<PagePoint2d>();
            openQueue.Enqueue(start);
            Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat("配線要素処理起点 : handle={0}", start.Handle);

            int count = 0;
            while (0 < openQueue.Count)
            {
                // 探索キューから配線要素を取り出す
                var elem = openQueue.Dequeue();

                var dbElem = elem as PageObject.DBWireElement;
                // 探索済み配線要素は除外、対象の配線要素に対して下記(処理適用、
                // 他配線要素の発見、探索キューへのエンキュー(キューイング)、探索済みの移行)を行う。
                if (closedSet.Contains(elem) == false)
                {
                    // 対象の配線要素自身への処理適用可否判断
                    bool wasApply = true;
                    try
                    {
                        // If the callback throws, wasApply stays true and count is not
                        // incremented. The element is still marked visited and is expanded.
                        wasApply = proc(elem);
                        ++count; // 処理実施回数を加算
                        Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat("配線要素処理適用 : handle={0}", elem.Handle);
                    }
                    catch (Exception ex)
                    {
                        Common.IJEApp.SystemManager.Instance.LOGGER.Error("配線要素に対する処理適用エラー：処理続行", ex);
                    }
                    // 処理済みのアイテムを探索済み集合に入れる。
                    // (処理がfalseを返した場合は、その先の探索をしない)
                    closedSet.Add(elem);
                    if (wasApply)
                    {
                        // 配線の始点側ハンドル
                        string from_handle = null;
                        // 配線の終点側ハンドル
                        string to_handle = null;
                        // Elements that are not DBWireElement keep both handles null, so both of
                        // their ends get searched.
                        if (dbElem != null)
                        {
                            // Returns true when the handle is itself a wire element on the same
                            // page. Null or empty handles return false.
                            Func<string, bool> check_handle_circuit = (symhandle) =>
                            {
                                if (string.IsNullOrEmpty(symhandle))
                                {
                                    // 配線要素単体だとNULLがありうる
                                    return false;
                                }
                                string sql_check_circuit = $"SELECT Handle FROM DWG_WireElement WHERE Handle = '{Common.Utility.StringUtils.EscapeSql(symhandle)}' AND PageNodeId = {dbElem.PageNodeId}";
                                var circuit = conn.Execute(sql_check_circuit);
                                if (circuit.Rows.Count > 0)
                                {
                                    return true; // 配線要素として登録されている
                                }
                                return false; // 配線要素として登録されていなかった
                            };
                            from_handle = dbElem.FromHandle;
                            to_handle = dbElem.ToHandle;
                            // A handle pointing at another wire element is cleared, so that end is
                            // searched by coordinate. A non-empty handle that is not a wire
                            // element suppresses the coordinate search on that side. For example,
                            // FromHandle "A1" with no matching row keeps "A1", and the from end is
                            // skipped.
                            if (check_handle_circuit(from_handle))
                            {
                                from_handle = null;
                            }
                            if (check_handle_circuit(to_handle))
                            {
                                to_handle = null;
                            }
                        }
                        // 始点側ハンドルがNULLか空文字だった場合は、配線要素の始点座標を探索対象とする
                        foreach (var link in GetLinks(conn, elem))
                        {
                            var linkStart = link.Key;
                            // The handle decision is applied to every link, including links that
                            // come from the signal code on other pages.
                            if (!string.IsNullOrEmpty(from_handle))
                            {
                                linkStart = null;
                            }
                            // foundedSet makes each exact page point query the database at most
                            // once per search.
                            if (linkStart != null && foundedSet.Contains(linkStart) == false)
                            {
                                var add = SearchByPoint(conn, linkStart, openQueue, closedSet, start);
                                foundedSet.Add(linkStart);
                                Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat("From端点側追加配線要素数 : count={0} (handle={1})", add, elem.Handle);
                            }
                            // 終点側ハンドルがNULLか空文字だった場合は、配線要素の終点座標を探索対象とする
                            var end = link.Value;
                            if (!string.IsNullOrEmpty(to_handle))
                            {
                                end = null;
                            }
                            if (end != null && foundedSet.Contains(end) == false)
                            {
                                var add = SearchByPoint(conn, end, openQueue, closedSet, start);
                                foundedSet.Add(end);
                                Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat("To端点側追加配線要素数 : count={0} (handle={1})", add, elem.Handle);
                            }
                        }
                    }
                }
            }
            sw.Stop();
            Common.IJEApp.SystemManager.Instance.LOGGER.InfoFormat("連結配線処理：処理数={0}, 処理時間={1} [msec]", count, sw.ElapsedMilliseconds);
            return true;
        }

        public void SearchWire(PageObject.WireElement start, Func<PageObject.WireElement, bool> proc)
        {
            if (start == null || proc == null)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Warn("引数の不正 (null)");
                return;
            }
            // Without a stored path there is no way to connect, so the search is skipped and only
            // a warning is logged.
            if (this._dbPath == null)
            {
                Common.IJEApp.SystemManager.Instance.LOGGER.Warn($"DBファイルのパスが与えられていません。DBファイルのパスか、DBConnectionのいずれかが必要です。");
                return;
            }
            // The connection is opened here and disposed when the search ends.
            using (var conn = new Common.SQLite.DBConnection())
            {
                conn.Connect(this._dbPath, true);
                this.SearchWire(conn, start, proc);
            }
        }

        /// <summary>
        /// The callback always returns true, so the whole connected set is collected in visiting
        /// order, starting with start. The list is empty when start is null or no database path was
        /// given.
        /// </summary>
        public System.Collections.Generic.IList<PageObject.WireElement> GetWire(PageObject.WireElement start)
        {
            var list = new List<PageObject.WireElement>();
            Func<PageObject.WireElement, bool> func = element =>
            {
                list.Add(element);
                return true;
            };
            this.SearchWire(start, func);
            return list;
        }
    }
}
