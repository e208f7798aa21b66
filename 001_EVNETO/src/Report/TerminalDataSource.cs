/*
 * Loads terminal symbols that match report conditions from the project database and wraps each one
 * in a TerminalInfoRecord together with its connected wires and its page's element order. The same
 * WHERE fragment feeds both the terminal query and the wire query, so both cover the same
 * terminals. ExecuteEachRecord runs the page-order, wire and terminal queries in that order on one
 * connection. It indexes wires by the terminal ids at their ends, then hands each record to a
 * callback. GetRecords collects those records into a list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;

namespace EVNETO.Report
{
    /// <summary>
    /// 端子シンボルの一括検索クラス
    /// 検索条件を指定すれば端子一覧を取得できます
    /// </summary>
    public class TerminalDataSource
    {
        /// <summary>
        /// 処理対象のプロジェクトパス
        /// </summary>
        private readonly string _dbPath;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dbPath">プロジェクトパス</param>
        public TerminalDataSource(string dbPath)
        {
            // Path of the database file. A new connection to it is opened on each
            // ExecuteEachRecord call.
            _dbPath = dbPath;
        }

        /// <summary>
        /// 検索条件文字列を作る
        /// </summary>
        /// <param name="cond">端子情報の演算子　ConditionColumn と条件式の配列のペア</param>
        /// <returns>検索条件文字列</returns>
        private string CreateWhereClause(IDictionary<ConditionColumn, IEnumerable<object>> cond)
        {
            // Builds the shared filter: each present, non-empty condition adds one clause, and the
            // clauses are joined with AND. For example, page ids 3 and 5 plus tag and location
            // conditions give 'S.PageNodeId IN (3,5) AND S.<tag clause> AND S.<location clause>'.
            // With no usable condition the result is an empty string.
            var list = new List<string>();
            if (cond.ContainsKey(ConditionColumn.PageNodeId) && cond[ConditionColumn.PageNodeId].Any())
            {
                // Each id goes through Convert.ToInt64, so every value must be convertible to a
                // number or this call throws.
                list.Add("S.PageNodeId IN (" + string.Join(",", cond[ConditionColumn.PageNodeId].Select(id => Convert.ToInt64(id))) + ")");
            }

            if (cond.ContainsKey(ConditionColumn.Tag) && cond[ConditionColumn.Tag].Any())
            {
                // The fragment from CreateConditionSql is prefixed with the alias S, which both
                // the terminal and wire queries give the symbol table.
                list.Add("S." + ConditionColumn.Tag.CreateConditionSql(cond[ConditionColumn.Tag]));
            }

            if (cond.ContainsKey(ConditionColumn.LocationNo) && cond[ConditionColumn.LocationNo].Any())
            {
                list.Add("S." + ConditionColumn.LocationNo.CreateConditionSql(cond[ConditionColumn.LocationNo]));
            }

            return string.Join(" AND ", list);
        }

        /// <summary>
        /// 端子心号を取得するSQLを作る
        /// </summary>
        /// <param name="whereClause">検索条件文字列</param>
        /// <returns>端子心号取得SQL</returns>
        private string CreateQueryTerminalSql(string whereClause)
        {
            // The WHERE fragment is appended after 'IsTerminal = 1 AND', so an empty fragment
            // would leave a dangling AND. ExecuteEachRecord calls this only after checking that
            // tag and location conditions exist.
            var str =
                "SELECT" +
                $" S.{ProjectDBDef.DWG_PageSymbol.Handle}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.PageNodeId}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.Tag}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.Maker}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.CatalogNo}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.LocationNo}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.SymbolGroupType}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.IsParent}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.IsTerminal}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.Contact}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.X}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.Y}," +
                $" S.{ProjectDBDef.DWG_PageSymbol.Attributes}" +
                $" FROM {ProjectDBDef.TableNames.DWG_PageSymbol} S" +
                $" WHERE S.{ProjectDBDef.DWG_PageSymbol.IsTerminal} = 1 AND {whereClause}";
            return str;
        }

        /// <summary>
        /// 配線情報取得SQLを作る
        /// </summary>
        /// <param name="whereClause">検索条件文字列</param>
        /// <returns>配線情報取得SQL</returns>
        private string CreateQueryWireElementSql(string whereClause)
        {
            // 複数条件にマッチする場合を除外するため、DISTINCT を使う
            var str = "SELECT DISTINCT " +
                      " W.Handle, W.PageNodeId, W.LinkIndex, W.SignalCode, W.WireNo," +
                      " W.WireNoHandle, W.WireNoPageNodeId, " +
                      " W.FromX, W.FromY, W.FromHandle, W.FromTerminalNo," +
                      " W.ToX, W.ToY, W.ToHandle, W.ToTerminalNo, " +
                      " N.WireName, N.Color, N.Kind, N.Width, N.Desc, N.WireNumberType" +
                      " FROM" +
                      " (DWG_WireElement W" +
                      " INNER JOIN DWG_PageSymbol S" +
                      " ON (S.PageNodeId = W.PageNodeId" +
                      " AND (S.Handle = W.FromHandle" +
                      " OR S.Handle = W.ToHandle)))" +
                      " LEFT JOIN DWG_SenbanSymbol N" +
                      " ON (W.WireNoPageNodeId = N.PageNodeId" +
                      " AND W.WireNoHandle = N.Handle)" +
                      $" WHERE S.IsTerminal = 1 AND {whereClause}";
            // A wire is joined to a terminal at either end on the same page, so a wire linking two
            // matching terminals produces one joined row per end. The LEFT JOIN keeps wires that
            // have no wire-number symbol, and their N columns come back null.
            return str;
        }

        /// <summary>
        /// ページ順取得用 Sql 文を取得
        /// </summary>
        /// <param name="pageNodeIds">処理対象のページの図面ノードのID</param>
        /// <returns>ページ順取得用 Sql 文</returns>
        private string CreateQueryPageInfoSql(IEnumerable<object> pageNodeIds)
        {
            // Null or empty ids leave out the WHERE clause, so every row of CONF_StyleType is
            // read.
            var where = (pageNodeIds != null && pageNodeIds.Any())
                ? $" WHERE NodeId IN ({string.Join(", ", pageNodeIds.Select(id => Convert.ToInt64(id)))})"
                : string.Empty;

            var str =
                $"SELECT NodeId, NumberOrder FROM CONF_StyleType {where}";
            return str;
        }

        /// <summary>
        /// 指定した条件にあった端子に対して処理を実行
        /// </summary>
        /// <param name="func">TerminalInfoRecord を引数に取る処理。終了条件を返す</param>
        /// <param name="condition">端子情報の演算子　ConditionColumn と条件式の配列のペア</param>
        /// <returns>処理終了したかどうか。最後まで処理をしたら true、中断したら false</returns>
        private bool ExecuteEachRecord(Func<TerminalInfoRecord, bool> func,
            IDictionary<ConditionColumn, IEnumerable<object>> condition)
        {
            // Returns false without opening the database when the tag or location condition is
            // missing or empty. GetRecords then yields an empty list.
            if (condition == null ||
                !condition.ContainsKey(ConditionColumn.Tag) ||
                !condition.ContainsKey(ConditionColumn.LocationNo) ||
                !condition[ConditionColumn.Tag].Any() ||
                !condition[ConditionColumn.LocationNo].Any())
            {
                SystemManager.Instance.LOGGER.Warn("必要な検索条件が設定されていない");
                return false;
            }

            var whereClause = CreateWhereClause(condition);

            // The page filter comes only from the PageNodeId condition. Page orders are therefore
            // loaded for exactly the pages the terminal filter can return, or for all pages when
            // no page ids are given.
            var queryPageInfoSql =
                CreateQueryPageInfoSql(condition.ContainsKey(ConditionColumn.PageNodeId)
                    ? condition[ConditionColumn.PageNodeId]
                    : null);
            var queryTerminalsSql = CreateQueryTerminalSql(whereClause);
            var queryWireElementSql = CreateQueryWireElementSql(whereClause);

            // One connection serves all three queries. It is disposed when the block ends,
            // including when a callback stops the loop early.
            using (var db = new DBConnection())
            {
                db.Connect(_dbPath, true);

                // 配線content idに対する図面ページの内部処理位置を取得
                SystemManager.Instance.LOGGER.Debug(queryPageInfoSql);
                var table = db.Execute(queryPageInfoSql);
                // Maps each page node id to its element order. NumberOrder is read as long and
                // narrowed to short before ToEnum. NodeId must be unique in the result, because
                // ToDictionary throws on a repeated key.
                var pageOrders = table.AsEnumerable().ToDictionary(row => row.Field<long>("NodeId"),
                    row => ((short)row.Field<long>("NumberOrder")).ToEnum());

                // 次に配線情報取得
                SystemManager.Instance.LOGGER.Debug(queryWireElementSql);
                var wires = db.Execute(queryWireElementSql);
                var count = 0;
                // 端子位置IDをキーに配線情報のリストにしている。
                var netIdWires = new Dictionary<IJEObjId, IList<DataRow>>();
                // Each wire row is listed under both of its end ids, which combine the wire's own
                // PageNodeId with its From or To handle. This lets a terminal find every wire
                // touching it, whichever end it is on. An end with a null handle is skipped, and
                // count tallies wire rows, not index entries.
                foreach (DataRow wire in wires.Rows)
                {
                    var netId = wire.Field<long>("PageNodeId");
                    var fromHandle = wire.Field<string>("FromHandle");
                    var toHandle = wire.Field<string>("ToHandle");

                    if (fromHandle != null)
                    {
                        var evnetoFromId = new IJEObjId(netId, fromHandle);
                        if (!netIdWires.ContainsKey(evnetoFromId))
                        {
                            netIdWires[evnetoFromId] = new List<DataRow>();
                        }

                        netIdWires[evnetoFromId].Add(wire);
                    }

                    if (toHandle != null)
                    {
                        var evnetoToId = new IJEObjId(netId, toHandle);
                        if (!netIdWires.ContainsKey(evnetoToId))
                        {
                            netIdWires[evnetoToId] = new List<DataRow>();
                        }

                        netIdWires[evnetoToId].Add(wire);
                    }

                    count++;
                }

                SystemManager.Instance.LOGGER.InfoFormat("配線情報取得 : 取得件数={0}", count);

                // 端子情報取得
                SystemManager.Instance.LOGGER.Debug(queryTerminalsSql);
                // Terminals are read only after the wire index is complete, so each record is
                // built with all of its wires.
                var terminals = db.Execute(queryTerminalsSql);
                count = 0;
                foreach (DataRow terminal in terminals.Rows)
                {
                    // This id uses the same page id and handle pair as the wire index keys, so the
                    // lookup below matches wires that touch this terminal on its own page.
                    var netId = terminal.Field<long>("PageNodeId");
                    var handle = terminal.Field<string>("Handle");
                    var evnetoId = new IJEObjId(netId, handle);

                    // A page with no CONF_StyleType row gets the default OrderInPage. A terminal
                    // with no wires gets null, which TerminalInfoRecord treats as zero wires.
                    var pageOrder = pageOrders.ContainsKey(netId) ? pageOrders[netId] : default(OrderInPage);
                    var wireRows = netIdWires.ContainsKey(evnetoId) ? netIdWires[evnetoId] : null;
                    var record = new TerminalInfoRecord(terminal, wireRows, pageOrder);
                    // 処理する
                    var ret = func.Invoke(record);
                    count++;
                    // A false result from the callback ends the loop at once and skips the
                    // completion log. Records already passed to the callback stay processed.
                    if (ret == false)
                    {
                        return false;
                    }
                }

                SystemManager.Instance.LOGGER.InfoFormat("処理終了 : 処理端子回路シンボル数数={0}", count);
            }

            return true;
        }


        /// <summary>
        /// 指定した条件にあった端子のリストを取得
        /// </summary>
        /// <param name="condition">端子情報の属性 ConditionColumn と条件式の配列のペア</param>
        /// <returns>TerminalInfoRecord のリスト</returns>
        public IEnumerable<TerminalInfoRecord> GetRecords(IDictionary<ConditionColumn, IEnumerable<object>> condition = null)
        {
            var result = new List<TerminalInfoRecord>();
            // The local function always returns true, so every matching terminal is collected.
            bool func(TerminalInfoRecord record)
            {
                result.Add(record);
                return true;
            }

            // The false result for missing conditions is ignored here. The caller simply receives
            // an empty list, which is also what the default null condition produces.
            this.ExecuteEachRecord(func, condition);
            return result;
        }
    }
}
