/*
 * Keeps the SQLite tables that hold consistency-check results: eight page-symbol tables and three
 * wire tables, all with one column layout (Handle, PageNodeId, Label, LocationNo, Address, Error,
 * Message). CheckAndCreateTables probes each table and drops and recreates any that fails the
 * probe, so it has to run before InsertResults writes rows into a table. Readers then query per
 * table: QuerySummary and QuerySummaryAll report empty, clean or erroneous, QueryErrorPageNodeIds
 * unions the pages with Error = 1 across validated table names, and QueryErrorData and
 * QueryErrorSymbolHandles list the failing rows. DeleteAll empties every table but keeps its
 * schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;

namespace EVNETO.PageObject
{
    public class CheckResultTableData
    {
        /// <summary>
        /// Table names for the checks run on page symbols. AllPageSymbolTables holds all eight of
        /// them in declaration order.
        /// </summary>
        public class PageSymbol
        {
            /// <summary>
            /// タグ重複テーブル
            /// </summary>
            public const string TagOverlap = "CHK_TagOverlap";
            /// <summary>
            /// タグ未設定テーブル
            /// </summary>
            public const string TagUnset = "CHK_TagUnset";
            /// <summary>
            /// 設置場所重複テーブル
            /// </summary>
            public const string SettenOver = "CHK_SettenOver";
            /// <summary>
            /// カタログ未設定テーブル
            /// </summary>
            public const string CatalogUnset = "CHK_CatalogUnset";
            /// <summary>
            /// 設置場所未設定テーブル
            /// </summary>
            public const string LocationUnset = "CHK_LocationUnset";
            /// <summary>
            /// 設置表未作成テーブル
            /// </summary>
            public const string SettenhyoUncreated = "CHK_SettenhyoUncreated";
            /// <summary>
            /// 設置表／結線表構成シンボル乖離テーブル
            /// </summary>
            public const string SettenKousei = "CHK_SettenKousei";
            /// <summary>
            /// 機器重複（内包以外）テーブル
            /// </summary>
            public const string Intersect = "CHK_Intersect";


            /// <summary>
            /// The list order sets the order in which AllTables is probed, created, cleared and
            /// summarized.
            /// </summary>
            public static readonly IEnumerable<string> AllPageSymbolTables =
                new List<string>
                {
                    TagOverlap,
                    TagUnset,
                    SettenOver,
                    CatalogUnset,
                    LocationUnset,
                    SettenhyoUncreated,
                    SettenKousei,
                    Intersect
                };

        }
        /// <summary>
        /// Table names for the wire checks. AllWireTables holds all three, but SenbanConnection
        /// comes before SenbanUnset there, unlike the declaration order.
        /// </summary>
        public class Wire
        {
            /// <summary>
            /// 線番重複テーブル
            /// </summary>
            public const string SenbanOverlap = "CHK_SenbanOverlap";
            /// <summary>
            /// 線番未設定テーブル
            /// </summary>
            public const string SenbanUnset = "CHK_SenbanUnset";
            /// <summary>
            /// 線番飛び火（結線点欠損）テーブル
            /// </summary>
            public const string SenbanConnection = "CHK_SenbanConnection";

            public static readonly IEnumerable<string> AllWireTables =
                new List<string>
                {
                    SenbanOverlap,
                    SenbanConnection,
                    SenbanUnset
                };
        }

        /// <summary>
        /// A lazy Concat of the two lists, giving 11 names that are walked again on each
        /// enumeration. It is the set of names that ValidateTableNames lets through.
        /// </summary>
        public static readonly IEnumerable<string> AllTables =
            PageSymbol.AllPageSymbolTables
            .Concat(Wire.AllWireTables);

        /// <summary>
        /// 整合性チェック対象テーブル名群
        /// </summary>
        /// <param name="tables"></param>
        /// <returns></returns>
        public static IEnumerable<string> ValidateTableNames(IEnumerable<string> tables)
        {
            // A null argument becomes an empty sequence, so callers can use Any() on the result
            // without a null check.
            if (tables == null)
            {
                return Enumerable.Empty<string>();
            }
            // Intersect keeps the caller's order, drops names not in AllTables and removes
            // duplicates. For example {"CHK_TagUnset", "X", "CHK_TagUnset"} gives
            // {"CHK_TagUnset"}.
            return tables.Intersect(AllTables);
        }

        /// <summary>
        /// Selecting every expected column by name makes a missing table and a missing or renamed
        /// column fail alike. Either way the table counts as needing recreation. LIMIT 1 keeps the
        /// probe to at most one row.
        /// </summary>
        private bool CheckTable(DBConnection conn, string table)
        {
            try
            {
                var query = string.Format(
@"SELECT Handle, PageNodeId, Label, LocationNo, Address, Error, Message FROM {0} LIMIT 1"
                    , table);

                conn.Execute(query);
            }
            catch (Exception ex)
            {
                // The exception is logged as a warning and not rethrown, so one broken table does
                // not stop the remaining tables from being probed.
                SystemManager.Instance.LOGGER.WarnFormat(
                    string.Format("整合性チェックテーブルの不足／カラム不整合 : {0}", table), ex
                );
                return false;
            }
            return true;
        }

        /// <summary>
        /// The drop comes first because CheckTable also fails for a table that exists with the
        /// wrong columns, and any rows in it are lost. The (Handle, PageNodeId) primary key allows
        /// one row per symbol per page, so a second insert of the same pair fails.
        /// </summary>
        private void CreateTable(DBConnection conn, string table)
        {
            var dropQuery = string.Format(
@"DROP TABLE IF EXISTS [{0}]"
                , table);

            var createQuery = string.Format(
@"CREATE TABLE [{0}] ( Handle        TEXT       NOT NULL, PageNodeId    INTEGER    NOT NULL, Label         TEXT, LocationNo    TEXT, Address       TEXT, Error         INTEGER    NOT NULL, Message       TEXT, PRIMARY KEY (Handle, PageNodeId))"
                , table);

            // Drop must run before create, or CREATE TABLE would hit the existing table.
            conn.Execute(dropQuery);
            conn.Execute(createQuery);

        }

        /// <summary>
        /// Returns how many tables were recreated, or 0 when every probe passes. An exception from
        /// CreateTable leaves this method, and the tables after it in the list are not created.
        /// </summary>
        public int CheckAndCreateTables(DBConnection conn)
        {
            var tablesToCreate = new List<string>();

            // 作成可能性のあるテーブル全件チェック
            foreach (var table in AllTables)
            {
                if (!CheckTable(conn, table))
                {
                    tablesToCreate.Add(table);
                }
            }

            // This early return also skips the summary log line.
            if (!tablesToCreate.Any())
            {
                return 0;
            }

            // 全て作成
            int successCount = 0;
            foreach (var table in tablesToCreate)
            {
                SystemManager.Instance.LOGGER.Info(
                    string.Format("整合性チェックテーブル作成 : table={0}", table)
                );

                CreateTable(conn, table);
                successCount++;
            }

            SystemManager.Instance.LOGGER.Info(
                string.Format("新規追加整合性チェックテーブル生成 : count={0}", successCount)
            );

            return successCount;
        }

        public void DeleteFromTable(DBConnection conn, string table)
        {
            // Removes rows only; the table and its columns stay.
            conn.Execute("DELETE FROM " + table);
        }

        public void DeleteAll(DBConnection conn)
        {
            // Clears the tables in AllTables order.
            foreach (var table in AllTables)
            {
                DeleteFromTable(conn, table);
            }
        }

        /// <summary>
        /// Null becomes the unquoted SQL keyword NULL. Any other string is escaped by
        /// StringUtils.EscapeSql and wrapped in single quotes, so "A" becomes 'A'.
        /// </summary>
        private static string StringOrDBNull(string str)
        {
            if (str == null) return "NULL";

            return new StringBuilder("'")
                .Append(StringUtils.EscapeSql(str))
                .Append("'")
                .ToString();
        }

        /// <summary>
        /// One row of a check table, with property names matching the columns. A nonzero Error
        /// marks an inconsistency, but the queries below select only Error = 1.
        /// </summary>
        public class CheckResult
        {
            public string Handle { get; set; }
            public string Label { get; set; }
            public string LocationNo { get; set; }
            public long PageNodeId { get; set; }
            public string Address { get; set; }
            public int Error { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Issues one INSERT per record while enumerating results once. Returns true if any record
        /// has a nonzero Error. With empty results nothing is inserted, it returns false, and it
        /// still logs a count of 0.
        /// </summary>
        public bool InsertResults(DBConnection conn, string table, IEnumerable<CheckResult> results)
        {
            bool containsError = false;

            // The quotes around {0} are already in the format, so Handle skips StringOrDBNull. A
            // null Handle formats as an empty string and is stored as ''.
            var insertFormat
                = "INSERT INTO " + table + " (Handle, PageNodeId, Label, LocationNo, Address, Error, Message) "
                + "VALUES ('{0}', {1}, {2}, {3}, {4}, {5}, {6})";

            int count = 0;
            foreach (var rec in results)
            {
                // Any nonzero Error sets the flag, including values other than 1.
                containsError |= rec.Error != 0;

                var insertQuery = string.Format(
                    insertFormat
                    , rec.Handle == null ? null : StringUtils.EscapeSql(rec.Handle)
                    , rec.PageNodeId
                    , StringOrDBNull(rec.Label)
                    , StringOrDBNull(rec.LocationNo)
                    , StringOrDBNull(rec.Address)
                    , rec.Error
                    , StringOrDBNull(rec.Message)
                    );

                SystemManager.Instance.LOGGER.Debug(insertQuery);

                conn.Execute(insertQuery);
                count++;
            }

            SystemManager.Instance.LOGGER.Info(
                string.Format("チェック結果格納 => {0} : 件数={1}, 不整合有無={2}", table, count, containsError)
            );

            return containsError;
        }

        /// <summary>
        /// Tables {CHK_TagUnset, CHK_Intersect} give "SELECT DISTINCT PageNodeId FROM (SELECT
        /// DISTINCT PageNodeId FROM CHK_TagUnset WHERE ERROR = 1 UNION SELECT DISTINCT PageNodeId
        /// FROM CHK_Intersect WHERE ERROR = 1)". That is one id per page with errors in any listed
        /// table.
        /// </summary>
        public IEnumerable<long> QueryErrorPageNodeIds(DBConnection conn, IEnumerable<string> tables)
        {
            var valueTables = ValidateTableNames(tables);
            // If no valid names remain, the method returns early instead of building an empty
            // union, which would not be valid SQL.
            if (!valueTables.Any())
            {
                return Enumerable.Empty<long>();
            }

            var selects = valueTables.Select((table) =>
                    string.Format("SELECT DISTINCT PageNodeId FROM {0} WHERE ERROR = 1", table)
                    );

            var unionQuery = string.Format("SELECT DISTINCT PageNodeId FROM ({0})", string.Join(" UNION ", selects));


            var data = conn.Execute(unionQuery);

            // A lazy projection over the table already fetched. Field<long> matches the INTEGER
            // PageNodeId column.
            return data.AsEnumerable().Select(rec => rec.Field<long>("PageNodeId"));
        }
        public DataTable QueryErrorData(DBConnection conn, string table)
        {
            // Returns error rows sorted by Label, then Address. LocationNo and Error are not
            // selected.
            var query = string.Format(
@"SELECT  Handle, PageNodeId, Label, Address, Message FROM {0} WHERE ERROR = 1 ORDER BY Label, Address"
                , table);

            return conn.Execute(query);
        }
        /// <summary>
        /// 指定したテーブルのエラーとなっているシンボルのハンドルを取得します
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="table"></param>
        /// <param name="pageNodeId"></param>
        /// <returns></returns>
        public DataTable QueryErrorSymbolHandles(DBConnection conn, string table, long pageNodeId)
        {
            // The pageNodeId is formatted as a plain number, so the query matches only rows of
            // that one page.
            var query = string.Format(
@"SELECT Handle FROM {0} WHERE ERROR = 1 AND PageNodeId={1}"
                , table
                , pageNodeId);

            return conn.Execute(query);
        }

        /// <summary>
        /// Returns null for an empty table, true if any row has Error = 1, and false otherwise. The
        /// LIMIT 1 inside each subquery caps the count at 1, so each check needs at most one
        /// matching row.
        /// </summary>
        public bool? QuerySummary(DBConnection conn, string table)
        {
            var count = (long)conn.ExecuteScaler(
                string.Format(
                    @"SELECT COUNT(Handle) FROM (SELECT Handle FROM {0} LIMIT 1)"
                    , table)
                );

            if (count == 0) return null;

            var errorCount = (long)conn.ExecuteScaler(
                string.Format(
                    @"SELECT COUNT(Handle) FROM (SELECT Handle FROM {0} WHERE ERROR = 1 LIMIT 1)"
                    , table)
                );

            return errorCount > 0;
        }

        /// <summary>
        /// Holds one entry per table in AllTables. Dictionary.Add throws on a duplicate key, but
        /// the 11 names are distinct.
        /// </summary>
        public IDictionary<string, bool?> QuerySummaryAll(DBConnection conn)
        {
            var result = new Dictionary<string, bool?>();
            foreach (var table in AllTables)
            {
                var val = QuerySummary(conn, table);
                result.Add(table, val);
            }
            return result;
        }

    }
}
