/*
 * Reads wire-to-symbol pairs from the project's SQLite database for the netlist report. CreateSql
 * joins each wire element to the page symbols at its ends and, optionally, to its wire-number
 * symbol, filtered by page ids and location numbers. ExecuteEachRecord runs that query on its own
 * connection, wraps each row in a CircuitSymbolWirePairRecord and passes it to a callback until
 * the callback returns false. GetRecords uses this to collect every record into a list.
 * _withAllAttributes decides both whether the Attributes column is selected and how each record is
 * built.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVNETO.Report
{
    /// <summary>
    /// ネットリスト作成のデータソース
    /// </summary>
    public class NetListDataSource
    {
        private readonly string _dbPath;
        /// <summary>
        /// Passed to each CircuitSymbolWirePairRecord as well, so the record is built to match
        /// whether S.Attributes was selected.
        /// </summary>
        private readonly bool _withAllAttributes;

        public NetListDataSource(string dbPath, bool withAllAttributes)
        {
            _dbPath = dbPath;
            _withAllAttributes = withAllAttributes;
        }

        /// <summary>
        /// The single-argument form selects the Attributes column.
        /// </summary>
        public NetListDataSource(string dbPath) : this(dbPath, true) { }

        /// <summary>
        /// 根元シンボル、終端シンボル、線名記号のSELECT文を作成する。
        /// </summary>
        private string CreateSql(IDictionary<ConditionColumn, IEnumerable<object>> cond)
        {
            List<string> wheres = new List<string>();
            if (cond != null)
            {
                // A key with an empty list is skipped, so it adds no filter instead of producing
                // an empty IN () clause.
                if (cond.ContainsKey(ConditionColumn.PageNodeId) 
                    && 0 < cond[ConditionColumn.PageNodeId].Count()) 
                {
                    // The values are joined as written into the SQL text, e.g. ids 3 and 7 give
                    // W.PageNodeId IN (3,7).
                    wheres.Add($"W.PageNodeId IN ({string.Join(",", cond[ConditionColumn.PageNodeId])})");
                }
                if (cond.ContainsKey(ConditionColumn.LocationNo)
                    && 0 < cond[ConditionColumn.LocationNo].Count())
                {
                    // The S. prefix is concatenated in front of the text returned by
                    // CreateConditionSql so the location filter applies to the DWG_PageSymbol
                    // alias.
                    wheres.Add("S." + ConditionColumnExt.CreateConditionSql(ConditionColumn.LocationNo, cond[ConditionColumn.LocationNo], null));
                }
            }

            // The inner join matches a symbol on either end of the wire on the same page, so a
            // wire with symbols at both ends yields two rows. The left join keeps wires that have
            // no wire-number symbol, with the N columns null. Conditions are combined with AND,
            // and rows are ordered by symbol Tag then LocationNo.
            return
                "SELECT W.Handle as WireHandle,"
                    + " W.PageNodeId,"
                    + " W.LinkIndex,"
                    + " W.SignalCode,"
                    + " W.WireNo,"
                    + " W.WireNoHandle,"
                    + " W.WireNoPageNodeId,"
                    + " W.FromX,"
                    + " W.FromY,"
                    + " W.FromHandle,"
                    + " W.FromTerminalNo,"
                    + " W.ToX,"
                    + " W.ToY,"
                    + " W.ToHandle,"
                    + " W.ToTerminalNo,"
                    + " S.Handle as Handle,"
                    + " S.Tag as Tag,"
                    + " S.Maker,"
                    + " S.CatalogNo,"
                    + " S.LocationNo as LocationNo,"
                    + " S.SymbolGroupType,"
                    + " S.IsParent,"
                    + " S.IsTerminal,"
                    + " S.Contact,"
                    + " S.X,"
                    + " S.Y,"
                    + (_withAllAttributes ? " S.Attributes," : "")
                    + " N.WireName,"
                    + " N.Color,"
                    + " N.Kind,"
                    + " N.Width,"
                    + " N.Desc,"
                    + " N.WireNumberType"
                    + " FROM (DWG_WireElement W"
                    + " INNER JOIN DWG_PageSymbol S ON (S.PageNodeId = W.PageNodeId AND (S.Handle = W.FromHandle OR S.Handle = W.ToHandle)))"
                    + " LEFT JOIN DWG_SenbanSymbol N ON (W.WireNoPageNodeId = N.PageNodeId AND W.WireNoHandle = N.Handle)"
                    + ((0 < wheres.Count) ? " WHERE " + string.Join(" AND ", wheres) : "")
                    + " ORDER BY Tag, LocationNo";
        }

        /// <summary>
        /// DBからデータを取得し、処理ごとに処理を実行する共通部分
        /// </summary>
        /// <param name="func"></param>
        /// <param name="condition"></param>
        /// <returns>処理に成功した</returns>
        public bool ExecuteEachRecord(Func<CircuitSymbolWirePairRecord, bool> func, IDictionary<ConditionColumn, IEnumerable<object>> condition = null)
        {
            var sql = CreateSql(condition);
            SystemManager.Instance.LOGGER.Info(sql);
            using (DBConnection conn = new DBConnection())
            {
                conn.Connect(_dbPath, true);

                // 渡したSQL文を実行してデータテーブルで受け取る
                DataTable dt = conn.Execute(sql);

                // Counts the rows handed to the callback; it is only logged after the whole table
                // was processed.
                int counter = 0;
                foreach (DataRow row in dt.Rows)
                {
                    // データ処理
                    CircuitSymbolWirePairRecord record = new CircuitSymbolWirePairRecord(row, _withAllAttributes);

                    var res = func(record);
                    counter++;

                    if (!res)
                    {
                        // A false result stops processing at once and skips the completion log;
                        // the using block still disposes the connection.
                        return false;
                    }
                }

                SystemManager.Instance.LOGGER.InfoFormat("処理終了 : 処理グループ数={0}", counter);
            }
            return true;
        }

        /// <summary>
        /// 図面シンボルの情報をまとめたアドレス回路のレコードのリストを取得
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public IEnumerable<CircuitSymbolWirePairRecord> GetRecords(IDictionary<ConditionColumn, IEnumerable<object>> condition = null)
        {
            var result = new List<CircuitSymbolWirePairRecord>();

            Func<CircuitSymbolWirePairRecord, bool> func = (CircuitSymbolWirePairRecord record) =>
            {
                result.Add(record);
                return true;
            };

            // The return value is ignored because this callback never returns false, so the list
            // receives every row in query order.
            ExecuteEachRecord(func, condition);

            return result;
        }
    }
}
