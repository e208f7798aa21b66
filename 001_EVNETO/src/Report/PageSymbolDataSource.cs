/*
 * Builds device groups from page symbols for reports. CreateSql selects symbols joined with the
 * page's style-page and style-type configuration, plus any filter from the condition.
 * ExecuteEachDeviceGroup loads those rows and appends cable records fetched with the same
 * condition, converted to PageSymbolRecord. It groups everything by Tag and LocationNo and passes
 * each group to a callback as a PageSymbolDeviceGroup, stopping when the callback returns false.
 * GetDeviceGroups collects all groups into a list.
 */
using EVNETO.Command.Cable;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVNETO.Report
{
    /// <summary>
    /// 図面シンボルのデータソース
    /// </summary>
    public class PageSymbolDataSource
    {
        private readonly string _dbPath;
        private readonly bool _withAllAttributes;

        /// <summary>
        /// When false, neither the SQL nor the PageSymbolRecord constructors take the Attributes
        /// column.
        /// </summary>
        public PageSymbolDataSource(string dbPath, bool withAllAttributes = true)
        {
            _dbPath = dbPath;
            _withAllAttributes = withAllAttributes;
        }

        /// <summary>
        /// 図面シンボルを取得するSQLを作成する。
        /// </summary>
        private string CreateSql(IDictionary<ConditionColumn, IEnumerable<object>> cond)
        {
            // A null result means the condition adds no filter, and only the two join conditions
            // stay in the WHERE clause.
            string where = ConditionColumnExt.CreateConditionSql(cond, $@"{ProjectDBDef.TableNames.DWG_PageSymbol}");

            // The tables are joined through the WHERE clause, so a symbol whose page has no row in
            // either CONF_StylePage or CONF_StyleType is left out. LocationNo is qualified with
            // the table name and aliased back to its own name; the other columns are not
            // qualified.
            return
                    $"SELECT" +
                    $" {ProjectDBDef.DWG_PageSymbol.Handle}," +
                    $" {ProjectDBDef.DWG_PageSymbol.PageNodeId}," +
                    $" {ProjectDBDef.DWG_PageSymbol.Tag}," +
                    $" {ProjectDBDef.DWG_PageSymbol.Maker}," +
                    $" {ProjectDBDef.DWG_PageSymbol.CatalogNo}," +
                    $" {ProjectDBDef.TableNames.DWG_PageSymbol}.{ProjectDBDef.DWG_PageSymbol.LocationNo} as {ProjectDBDef.DWG_PageSymbol.LocationNo}," +
                    $" {ProjectDBDef.DWG_PageSymbol.SymbolGroupType}," +
                    $" {ProjectDBDef.DWG_PageSymbol.IsParent}," +
                    $" {ProjectDBDef.DWG_PageSymbol.IsTerminal}," +
                    $" {ProjectDBDef.DWG_PageSymbol.Contact}," +
                    $" {ProjectDBDef.DWG_PageSymbol.X}," +
                    $" {ProjectDBDef.DWG_PageSymbol.Y}," +
                    (_withAllAttributes ?
                        $" {ProjectDBDef.DWG_PageSymbol.Attributes}," : "") +
                    $" {ProjectDBDef.CONF_StylePage.SavePath}," +
                    $" {ProjectDBDef.CONF_StylePage.PageNo}," +
                    $" {ProjectDBDef.CONF_StyleType.NumberOrder}" +

                    $" FROM {ProjectDBDef.TableNames.DWG_PageSymbol}, {ProjectDBDef.TableNames.CONF_StylePage}, {ProjectDBDef.TableNames.CONF_StyleType}" +

                    $" WHERE {ProjectDBDef.TableNames.DWG_PageSymbol}.{ProjectDBDef.DWG_PageSymbol.PageNodeId} = {ProjectDBDef.TableNames.CONF_StylePage}.{ProjectDBDef.CONF_StylePage.NodeId}" +
                    $" AND {ProjectDBDef.TableNames.DWG_PageSymbol}.{ProjectDBDef.DWG_PageSymbol.PageNodeId} = {ProjectDBDef.TableNames.CONF_StyleType}.{ProjectDBDef.CONF_StyleType.NodeId}" +

                    (where != null ? $" AND {where}" : "") +

                    $" ORDER BY {ProjectDBDef.DWG_PageSymbol.Tag}, {ProjectDBDef.DWG_PageSymbol.LocationNo}";
        }

        /// <summary>
        /// 所属機器グループ単位ごとに処理を実行する共通部分
        /// </summary>
        /// <param name="func"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        private bool ExecuteEachDeviceGroup(Func<PageSymbolDeviceGroup, bool> func, IDictionary<ConditionColumn, IEnumerable<object>> condition = null)
        {
            var sql = CreateSql(condition);
            SystemManager.Instance.LOGGER.Info(sql);
            using (DBConnection conn = new DBConnection())
            {
                conn.Connect(_dbPath, true);

                // 渡したSQL文を実行してデータテーブルで受け取る
                DataTable dt = conn.Execute(sql);

                string tag = null;
                string loc = null;
                int counter = 0;
                // The query rows are materialized into a list so the cable records can be appended
                // before grouping.
                var records = dt.AsEnumerable().Select(x => new PageSymbolRecord(x, _withAllAttributes)).ToList();

                // 中間配線の結束点を所属機器グループに含める
                records.AddRange(CableListReportGenerator.GetCableRecords(condition).Select(c => new PageSymbolRecord(c, _withAllAttributes)));

                // 所属機器グループ単位ごとに処理を実行する
                var groups = records.GroupBy(r => new { Tag = r.Tag ?? string.Empty, Loc = r.LocationNo ?? string.Empty });
                foreach (var group in groups)
                {
                    var res = func(new PageSymbolDeviceGroup(group.ToList(), group.Key.Tag, group.Key.Loc));
                    counter++;

                    if (!res)
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("(Tag,Loc)=({0},{1}) : 処理中断", tag, loc);
                        // A false result stops the remaining groups and returns false; the
                        // connection is still disposed.
                        return false;
                    }
                }

                SystemManager.Instance.LOGGER.InfoFormat("処理終了 : 処理グループ数={0}", counter);
                
                return true;
            }
        }

        /// <summary>
        /// 所属機器グループのリストを取得する。
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public IEnumerable<PageSymbolDeviceGroup> GetDeviceGroups(IDictionary<ConditionColumn, IEnumerable<object>> condition = null)
        {
            var result = new List<PageSymbolDeviceGroup>();

            Func<PageSymbolDeviceGroup, bool> func = (PageSymbolDeviceGroup group) =>
            {
                result.Add(group);
                return true;
            };

            // The return value is ignored because this callback never returns false, so every
            // group is collected.
            ExecuteEachDeviceGroup(func, condition);
            return result;
        }
    }
}
