/*
 * Maps drawing coordinates to grid addresses. For a point on a page, it finds the
 * DWG_ZuwakuAddress cell whose rectangle contains the point and formats the page number, column
 * and row through a format string. The bulk QueryAddressMap overloads read the page list, which is
 * cached in _pageInfosCache after the first read. They group elements by PageNodeId and call a
 * per-page overload, which builds one SQL template per page and calls the private QueryAddress for
 * each element's point. Results go into AddressDataMap, keyed by page and then by handle. The
 * watari-symbol queries instead join symbol points to cells in one SQL statement and sort by page,
 * column and row.
 */
namespace EVNETO.PageObject
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using EVNETO.Common.IJEApp;
    using EVNETO.Common.SQLite;
    using EVNETO.ProjectObject;
    using Valrolio.Quavirel.Geometry;

    public class AddressAreaTableData
    {
        /// <summary>
        /// デフォルトのアドレス生成書式
        /// </summary>
        public const string DefaultAddressFormatter = "{0}-{1}-{2}";

        /// <summary>
        /// ページ行番号列番号→アドレス変換書式
        /// </summary>
        private readonly string _pageColRowToAddressFormatter;

        /// <summary>
        /// DB connection
        /// </summary>
        private readonly DBConnection _dbConn;

        /// <summary>
        /// ページ情報キャッシュ
        /// </summary>
        private IEnumerable<PageInfo> _pageInfosCache;

        /// <summary>
        /// アドレス文字列から「- 」を取り除くかどうか
        /// </summary>
        public bool RemoveEmptyAddress { get; set; } = true;

        #region コンストラクタ。

        /// <summary>
        /// _pageInfosCache starts null, so the first query that needs page info fills it from the
        /// database and later queries reuse that list.
        /// </summary>
        public AddressAreaTableData(DBConnection conn, string addressFormatter)
        {
            this._dbConn = conn;
            this._pageColRowToAddressFormatter = addressFormatter;
            this._pageInfosCache = null;
        }

        /// <summary>
        /// Uses DefaultAddressFormatter, so page 3, column "A" and row "2" give "3-A-2".
        /// </summary>
        public AddressAreaTableData(DBConnection conn) :
            this(conn, DefaultAddressFormatter)
        {

        }
        #endregion

        #region クエリメソッド。

        /// <summary>
        /// Returns addresses for symbol records across all pages, visiting pages in PageNo order. A
        /// page with no records adds no entry. Records whose PageNodeId is not in the page list are
        /// dropped, so GetAddress returns "" for them.
        /// </summary>
        public AddressDataMap QueryAddressMap(IEnumerable<PageSymbolRecord> records)
        {
            SystemManager.Instance.LOGGER.Info("機器回路シンボルDBレコードアドレス情報検索（全ページ）");

            AddressDataMap res = new AddressDataMap();

            // 表の形に合わせるため、PageNo昇順
            IEnumerable<PageInfo> pageInfos = QueryPageInfos();

            // PageNodeId -> 属する要素のリストの対応
            Dictionary<long, IEnumerable<PageSymbolRecord>> pageToSymbols = records.GroupBy(rec => rec.PageNodeId).ToDictionary(group => group.Key, group => group.AsEnumerable());

            foreach (PageInfo pageInfo in pageInfos)
            {
                if (pageToSymbols.ContainsKey(pageInfo.PageNodeId))
                {
                    IEnumerable<PageSymbolRecord> pageSymbols = pageToSymbols[pageInfo.PageNodeId];
                    IDictionary<string, string> handleToAddress = this.QueryAddressMap(pageSymbols, pageInfo.PageNodeId, pageInfo.PageNo);
                    res.AddDataForPage(pageInfo.PageNodeId, handleToAddress);
                }
            }

            return res;
        }

        /// <summary>
        /// Same flow as the record overload, but it also passes each page's numbering order, which
        /// decides which wire end is looked up.
        /// </summary>
        public AddressDataMap QueryAddressMap(IEnumerable<WireElement> elems)
        {
            SystemManager.Instance.LOGGER.Info("配線要素アドレス情報検索（全ページ）");

            AddressDataMap res = new AddressDataMap();

            // 表の形に合わせるため、PageNo昇順
            IEnumerable<PageInfo> pageInfos = QueryPageInfos();

            // PageNodeId -> 属する要素のリストの対応
            Dictionary<long, IEnumerable<WireElement>> pageToElems = elems.GroupBy(elem => elem.PageNodeId).ToDictionary(group => group.Key, group => group.AsEnumerable());

            foreach (PageInfo pageInfo in pageInfos)
            {
                if (pageToElems.ContainsKey(pageInfo.PageNodeId))
                {
                    IEnumerable<WireElement> pageElems = pageToElems[pageInfo.PageNodeId];
                    IDictionary<string, string> handleToAddress = this.QueryAddressMap(pageElems, pageInfo.Order, pageInfo.PageNodeId, pageInfo.PageNo);
                    res.AddDataForPage(pageInfo.PageNodeId, handleToAddress);
                }
            }

            return res;
        }

        /// <summary>
        /// Looks up one address per wire element, using only the endpoints of the element's first
        /// link. A repeated handle makes Dictionary.Add throw.
        /// </summary>
        public IDictionary<string, string> QueryAddressMap(IEnumerable<WireElement> elems, OrderInPage order, long pageNodeId, int pageNo)
        {
            SystemManager.Instance.LOGGER.InfoFormat("配線要素アドレス情報検索 : pageNodeId={0}", pageNodeId);

            string sql = AddressAreaTableData.CreateQuerySql(pageNodeId);
            Dictionary<string, string> res = new Dictionary<string, string>();

            foreach (WireElement elem in elems)
            {
                // Along each axis, the endpoint that comes first in the page's numbering order is
                // chosen. For left-to-right, from X 10 and to X 50 give true == true, so X is 10.
                // For right-to-left they give false == true, so X is 50. Y works the same way,
                // taking the smaller Y for bottom-to-top and the larger Y otherwise.
                WireElementLink link = elem.GetLink(0);

                // XY座標ともになるべく小さい方の座標で判断する。但し配線記号の場合は左上端の座標で判断したい
                double x = (order.IsLeftToRight() == (link.GetFromPoint().X <= link.GetToPoint().X)) ? link.GetFromPoint().X : link.GetToPoint().X;
                double y = (order.IsBottomToTop() == (link.GetFromPoint().Y <= link.GetToPoint().Y)) ? link.GetFromPoint().Y : link.GetToPoint().Y;
                string addr = this.QueryAddress(sql, x, y, pageNo);
                res.Add(elem.Handle, addr);
            }

            return res;
        }

        /// <summary>
        /// Uses each symbol's position as the lookup point.
        /// </summary>
        public IDictionary<string, string> QueryAddressMap(IEnumerable<PageSymbol> symbols, long pageNodeId, int pageNo)
        {
            SystemManager.Instance.LOGGER.InfoFormat("PageSymbolアドレス情報検索 : pageNodeId={0}", pageNodeId);

            string sql = AddressAreaTableData.CreateQuerySql(pageNodeId);
            Dictionary<string, string> res = new Dictionary<string, string>();

            foreach (PageSymbol symbol in symbols)
            {
                Point3d pos = symbol.GetPosition();
                string addr = this.QueryAddress(sql, pos.X, pos.Y, pageNo);
                res.Add(symbol.Handle, addr);
            }

            return res;
        }

        /// <summary>
        /// Same as the PageSymbol overload, but it takes X and Y from each record.
        /// </summary>
        public IDictionary<string, string> QueryAddressMap(IEnumerable<PageSymbolRecord> records, long pageNodeId, int pageNo)
        {
            SystemManager.Instance.LOGGER.InfoFormat("PageSymbolRecordアドレス情報検索 : pageNodeId={0}", pageNodeId);

            string sql = AddressAreaTableData.CreateQuerySql(pageNodeId);
            Dictionary<string, string> res = new Dictionary<string, string>();

            foreach (PageSymbolRecord rec in records)
            {
                string addr = this.QueryAddress(sql, rec.X, rec.Y, pageNo);
                res.Add(rec.Handle, addr);
            }

            return res;
        }

        /// <summary>
        /// Gets the page number from the cached page list. PageInfo is a struct, so an unknown
        /// pageNodeId yields the default value and page number 0 is formatted, while the SQL still
        /// filters on the given id.
        /// </summary>
        public string QueryAddress(double x, double y, long pageNodeId)
        {
            IEnumerable<PageInfo> pageInfos = QueryPageInfos();
            PageInfo pageInfo = pageInfos.FirstOrDefault(info => info.PageNodeId == pageNodeId);
            string sql = AddressAreaTableData.CreateQuerySql(pageNodeId);
            return this.QueryAddress(sql, x, y, pageInfo.PageNo);
        }

        /// <summary>
        /// Finds the cell the same way as QueryAddress, but the text comes from the page's
        /// cross-reference style, and strPageNo is set by the private overload.
        /// </summary>
        public string QueryAddressFormat(double x, double y, long pageNodeId, ref string strPageNo)
        {
            IEnumerable<PageInfo> pageInfos = QueryPageInfos();
            PageInfo pageInfo = pageInfos.FirstOrDefault(info => info.PageNodeId == pageNodeId);
            string sql = AddressAreaTableData.CreateQuerySql(pageNodeId);
            return this.QueryAddressFormat(sql, x, y, pageInfo.PageNo, pageNodeId, ref strPageNo);
        }
        #endregion

        /// <summary>
        /// Returns a formatted address for each pair of cell and matching watari symbol with the
        /// given signal code and direction. Cell bounds are half-open, min inclusive and max
        /// exclusive, so a point on a shared edge falls in one cell only. A symbol on a page
        /// missing from the page list makes the nodeToInfo lookup throw KeyNotFoundException.
        /// </summary>
        public IEnumerable<string> QueryAddressForWatariSymbol(string signalCode, bool queryDeparture)
        {
            Dictionary<long, PageInfo> nodeToInfo = this.QueryPageInfos().ToDictionary(rec => rec.PageNodeId);
            List<Tuple<int, string, string>> candidates = new List<Tuple<int, string, string>>();

            using (var cmd = this._dbConn.Connection.CreateCommand())
            {
                cmd.CommandText = "SELECT w.PageNodeId, z.AddressCol, z.AddressRow FROM DWG_ZuwakuAddress z, DWG_WatariSymbol w WHERE  z.PointMinX <= w.X AND w.X < z.PointMaxX AND z.PointMinY <= w.Y AND w.Y < z.PointMaxY AND z.PageNodeId = w.PageNodeId AND w.SignalCode = @signalCode AND w.IsDeparture = @isDeparture";
                cmd.Parameters.AddWithValue("@signalCode", signalCode);
                // The direction flag is passed as 1 or 0 to compare against IsDeparture.
                cmd.Parameters.AddWithValue("@isDeparture", queryDeparture ? 1 : 0);

                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    long nodeId = reader.GetInt64(0);
                    string addressCol = reader.GetString(1);
                    string addressRow = reader.GetString(2);
                    int pageNo = nodeToInfo[nodeId].PageNo;
                    candidates.Add(new Tuple<int, string, string>(pageNo, addressCol, addressRow));
                }
            }

            // Sorts by page number, then by column and row through AddressComparison, then
            // formats. The sequence is lazy, so the formatting runs when the caller enumerates it.
            return candidates
                .OrderBy(rec => rec.Item1)
                .ThenBy(rec => AddressAreaTableData.AddressComparison(rec.Item2))
                .ThenBy(rec => AddressAreaTableData.AddressComparison(rec.Item3))
                .Select(rec => string.Format(this._pageColRowToAddressFormatter, rec.Item1, rec.Item2, rec.Item3));
        }

        /// <summary>
        /// Same join without the signal filter, returning the addresses grouped by signal code.
        /// Within each group the addresses keep the page, column, row order from the sort, because
        /// ToLookup preserves element order inside a group.
        /// </summary>
        public ILookup<string, string> QueryAddressForWatariSymbol(bool queryDeparture)
        {
            Dictionary<long, PageInfo> nodeToInfo = this.QueryPageInfos().ToDictionary(rec => rec.PageNodeId);
            List<Tuple<string, int, string, string>> candidates = new List<Tuple<string, int, string, string>>();

            using (var cmd = this._dbConn.Connection.CreateCommand())
            {
                cmd.CommandText = "SELECT w.PageNodeId, w.SignalCode, z.AddressCol, z.AddressRow FROM DWG_ZuwakuAddress z, DWG_WatariSymbol w WHERE z.PointMinX <= w.X AND w.X < z.PointMaxX AND z.PointMinY <= w.Y AND w.Y < z.PointMaxY AND z.PageNodeId = w.PageNodeId AND w.IsDeparture = @isDeparture ORDER BY w.SignalCode";
                cmd.Parameters.AddWithValue("@isDeparture", queryDeparture ? 1 : 0);

                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    long nodeId = reader.GetInt64(0);
                    string signalCode = reader.GetString(1);
                    string addressCol = reader.GetString(2);
                    string addressRow = reader.GetString(3);
                    int pageNo = nodeToInfo[nodeId].PageNo;
                    candidates.Add(new Tuple<string, int, string, string>(signalCode, pageNo, addressCol, addressRow));
                }
            }

            return candidates
                .OrderBy(rec => rec.Item2)
                .ThenBy(rec => AddressAreaTableData.AddressComparison(rec.Item3))
                .ThenBy(rec => AddressAreaTableData.AddressComparison(rec.Item4))
                .ToLookup(rec => rec.Item1, rec => string.Format(this._pageColRowToAddressFormatter, rec.Item2, rec.Item3, rec.Item4));
        }

        /// <summary>
        /// Builds a sort key. Numeric text becomes an int, so "2" sorts before "10", where string
        /// order would put "10" first. Other text stays a string.
        /// </summary>
        private static Object AddressComparison(string value)
        {
            int num;
            return int.TryParse(value, out num) ? (object)num : value;
        }

        /// <summary>
        /// Fills x and y into the template with InvariantCulture, so decimals use a dot whatever
        /// the thread culture is. Only the first matching row is used. With no match, column and
        /// row stay empty, so page 3 with the default format gives "3--".
        /// </summary>
        private string QueryAddress(string sql, double x, double y, int pageNo)
        {
            DataTable res = this._dbConn.Execute(string.Format(CultureInfo.InvariantCulture, sql, x, y));

            string col = "";
            string row = "";

            if (0 < res.Rows.Count)
            {
                col = res.Rows[0].Field<string>("AddressCol");
                row = res.Rows[0].Field<string>("AddressRow");
            }

            string result = string.Format(this._pageColRowToAddressFormatter, pageNo, col, row);

            // Only a hyphen followed by a space is removed: with column " " and row "2", "3- -2"
            // becomes "3-2".
            if (this.RemoveEmptyAddress && !string.IsNullOrEmpty(result))
            {
                result = result.Replace("- ", "");
            }

            return result;
        }

        /// <summary>
        /// Finds the cell as QueryAddress does, but builds the result from the page's XrefFormat.
        /// [アドレス] becomes column plus row, the horizontal and vertical placeholders become column
        /// and row alone, and the page name and page number are filled in. An empty XrefFormat
        /// gives an empty result.
        /// </summary>
        private string QueryAddressFormat(string sql, double x, double y, int pageNo, long pageNodeId, ref string strPageNo)
        {
            DataTable res = this._dbConn.Execute(string.Format(CultureInfo.InvariantCulture, sql, x, y));

            string col = "";
            string row = "";

            if (0 < res.Rows.Count)
            {
                col = res.Rows[0].Field<string>("AddressCol");
                row = res.Rows[0].Field<string>("AddressRow");
            }

            StyleSymbol styleSymbol = WorkDbTool.GetStyleSymbol(this._dbConn, pageNodeId);
            // strPageNo is always set: first to the page number, then to the page name when the
            // page's XrefStyle is anything other than Off.
            strPageNo = pageNo.ToString();
            NodeId nodeId = WorkDbTool.GetNodeId(this._dbConn, pageNodeId);
            string result = string.Empty;

            if (!string.IsNullOrEmpty(styleSymbol.XrefFormat))
            {
                result = styleSymbol.XrefFormat
                    .Replace("[アドレス]", col + row)
                    .Replace("[アドレス（水平）]", col)
                    .Replace("[アドレス（垂直）]", row)
                    .Replace("[ページ名]", nodeId.Name)
                    .Replace("[ページ番号]", strPageNo);
            }

            StyleType styleType = WorkDbTool.GetStyleType(this._dbConn, pageNodeId);
            bool isXrefStyle = styleType.XrefStyle != StyleType.XrefStyleValue.Off;

            if (isXrefStyle)
            {
                strPageNo = nodeId.Name;
            }

            return result;
        }

        /// <summary>
        /// Builds a per-page template. pageNodeId is concatenated in now, while {0} and {1} stay
        /// for string.Format to fill with x and y for each point. Each bound range is half-open.
        /// </summary>
        static private string CreateQuerySql(long pageNodeId)
        {
            return "SELECT AddressCol, AddressRow FROM DWG_ZuwakuAddress WHERE " +
                        " PointMinX <= {0} " +
                        "AND {0} < PointMaxX " +
                        "AND PointMinY <= {1} " +
                        "AND {1} < PointMaxY " +
                        "AND PageNodeId = " + pageNodeId;
        }

        /// <summary>
        /// Per-page data read once from the page and style tables.
        /// </summary>
        internal struct PageInfo
        {
            public long PageNodeId;
            public int PageNo;
            public OrderInPage Order;
        }

        /// <summary>
        /// Loaded on the first call and reused for the life of this instance. The inner join keeps
        /// only pages that have a CONF_StyleType row with the same NodeId. NumberOrder is narrowed
        /// to short before ToEnum turns it into the numbering order.
        /// </summary>
        private IEnumerable<PageInfo> QueryPageInfos()
        {
            if (this._pageInfosCache == null)
            {
                // ツリービューに合わせてPageNo昇順。同じPageNoはありえない
                DataTable res = this._dbConn.Execute("SELECT P.NodeId, P.PageNo, S.NumberOrder FROM CONF_StylePage P, CONF_StyleType S WHERE P.NodeId = S.NodeId ORDER BY P.PageNo");

                this._pageInfosCache = res.Rows
                    .Cast<DataRow>()
                    .Select(row => new PageInfo
                    {
                        PageNodeId = row.Field<long>("NodeId"),
                        PageNo = (int)row.Field<long>("PageNo"),
                        Order = ((short)row.Field<long>("NumberOrder")).ToEnum()
                    })
                    .ToList();
            }

            return this._pageInfosCache;
        }

        /// <summary>
        /// Two-level map from page id to handle to address. AddDataForPage throws on a repeated
        /// page id, and GetAddress returns "" when the page or the handle is absent.
        /// </summary>
        public class AddressDataMap
        {
            public AddressDataMap()
            {
                this.map = new Dictionary<long, IDictionary<string, string>>();
            }

            internal void AddDataForPage(long pageNodeId, IDictionary<string, string> handleToAddress)
            {
                this.map.Add(pageNodeId, handleToAddress);
            }

            public string GetAddress(long pageNodeId, string handle)
            {
                if (!this.map.ContainsKey(pageNodeId))
                {
                    return "";
                }

                if (!this.map[pageNodeId].ContainsKey(handle))
                {
                    return "";
                }

                return this.map[pageNodeId][handle];
            }

            private IDictionary<long, IDictionary<string, string>> map;
        }
    }
}
