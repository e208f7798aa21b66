/*
 * Builds table-of-contents records, one for each CONF_StylePage row of the requested page node
 * ids, ordered by PageNo, and resolves report cell tags against them. Generate queries the work
 * database once per table for project info, common settings, project attributes, the project tree,
 * page styles and page attributes, plus one folder query per distinct parent. It then reads
 * tag-to-column master maps from the master database and attaches everything to each MokujiRecord.
 * GetRecordValue resolves a tag in a fixed order: IJPROJ_, IJFLD_ and IJPAGE_ prefixes through
 * static key maps, then the page master attributes, then the project master attributes. Records
 * are created lazily when the returned sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;

namespace EVNETO.Report
{
    /// <summary>
    /// Report generator whose rows are MokujiRecord objects. Every value a cell needs is gathered
    /// in Generate, so cell parsing runs no database queries.
    /// </summary>
    public class MokujiReportGenerator : ReportGenerator
    {
        #region Constructor

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MokujiReportGenerator()
        {
        }

        #endregion

        #region Master attribute

        /// <summary>
        /// PROJECT情報から属性取得
        /// </summary>
        /// <param name="tagName">変換タグ名</param>
        /// <param name="record">帳票データ</param>
        /// <returns>属性値</returns>
        private string GetProjectValue(string tagName, MokujiRecord record)
        {
            // Project tree keys are checked first, so NAME reads NodeName from the project row.
            // Only tags not in that map, such as STANDARD, are looked up in the CONF_Common
            // values.
            SystemManager.Instance.LOGGER.DebugFormat("ProjectValue : {0}", tagName);
            object val = null;

            if (record.ProjectInfoRow != null && keyMapProjectTree.ContainsKey(tagName))
            {
                string attrName = keyMapProjectTree[tagName];
                // Field<object> returns null for DBNull, and a null result becomes the empty
                // string below.
                val = record.ProjectInfoRow.Field<object>(attrName);
            }
            else if (record.CommonInfoMap != null && attributeMapCommonInfo.ContainsKey(tagName))
            {
                string key = attributeMapCommonInfo[tagName];
                if (record.CommonInfoMap.ContainsKey(key))
                {
                    val = record.CommonInfoMap[key];
                }
            }

            if (val == null)
            {
                return string.Empty;
            }
            else
            {
                return val.ToString();
            }
        }

        /// <summary>
        /// フォルダ情報から属性取得
        /// </summary>
        /// <param name="tagName">変換タグ名</param>
        /// <param name="record">帳票データ</param>
        /// <returns>属性値</returns>
        private string GetFolderValue(string tagName, MokujiRecord record)
        {
            SystemManager.Instance.LOGGER.DebugFormat("FolderValue : {0}", tagName);
            object val = null;

            // Only NAME and DESC can resolve here, read from the parent folder row. A page without
            // a folder row gives the empty string.
            if (record.FolderInfoRow != null && keyMapProjectTree.ContainsKey(tagName))
            {
                string attrName = keyMapProjectTree[tagName];
                val = record.FolderInfoRow.Field<object>(attrName);
            }

            if (val == null)
            {
                return string.Empty;
            }
            else
            {
                return val.ToString();
            }
        }

        /// <summary>
        /// フォルダ、ページ情報から属性取得
        /// </summary>
        /// <param name="tagName">変換タグ名</param>
        /// <param name="record">帳票データ</param>
        /// <returns>属性値</returns>
        private string GetPageValue(string tagName, MokujiRecord record)
        {
            SystemManager.Instance.LOGGER.DebugFormat("PageValue : {0}", tagName);
            object val = null;

            // NAME and DESC come from the page's project tree row. The style keys, for example NO
            // reading PageNo, are used only when the tree row is null or the tag is not a tree
            // key.
            if (record.ProjectTreeRow != null && keyMapProjectTree.ContainsKey(tagName))
            {
                string attrName = keyMapProjectTree[tagName];
                val = record.ProjectTreeRow.Field<object>(attrName);
            }
            else if (record.StyleRow != null && keyMapPageStyle.ContainsKey(tagName))
            {
                string attrName = keyMapPageStyle[tagName];
                val = record.StyleRow.Field<object>(attrName);
            }

            if (val == null)
            {
                return string.Empty;
            }
            else
            {
                return val.ToString();
            }
        }

        /// <summary>
        /// ページ属性から属性取得
        /// </summary>
        /// <param name="tag">変換タグ名</param>
        /// <param name="attrRow">属性情報</param>
        /// <param name="master">[タグ名 → フィールド名]</param>
        /// <returns>属性値</returns>
        private string GetAttributeValue(string tag, DataRow attrRow, IDictionary<string, string> master)
        {
            // Callers check master.ContainsKey first. A null attrRow throws here, and
            // GetRecordValue catches that and returns the empty string.
            string key = master[tag];

            SystemManager.Instance.LOGGER.InfoFormat("Use Master : tag={0} => key={1}", tag, key);
            object val = attrRow.Field<object>(key);
            if (val == null) return null;
            return val.ToString();
        }

        private string GetRecordValue(string tagName, object obj)
        {
            try
            {
                MokujiRecord record = obj as MokujiRecord;
                SystemManager.Instance.LOGGER.DebugFormat("TAGNAME : {0}", tagName);
                // Only the prefix test and the split use the upper-cased tag. For example,
                // "IJPage_No_1" gives split[1] "NO" and ignores the rest. The master lookups
                // further down use the original casing.
                string upper = tagName.ToUpper();

                if (upper.StartsWith("IJPROJ_"))
                {
                    string[] split = upper.Split('_');
                    if (split.Count() < 2) return string.Empty;
                    string value = GetProjectValue(split[1], record);
                    // An empty prefix result does not end the lookup. The tag still goes on to the
                    // page master and then the project master.
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }

                if (upper.StartsWith("IJFLD_"))
                {
                    string[] split = upper.Split('_');
                    if (split.Count() < 2) return string.Empty;
                    string value = GetFolderValue(split[1], record);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }

                if (upper.StartsWith("IJPAGE_"))
                {
                    string[] split = upper.Split('_');
                    if (split.Count() < 2) return string.Empty;
                    string value = GetPageValue(split[1], record);
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }
                }

                // The page's own attribute row is tried before the project attribute row, so a tag
                // present in both masters takes the page value unless that value is empty.
                if (record.Master != null && record.Master.ContainsKey(tagName))
                {
                    string value = GetAttributeValue(tagName, record.AttributeRow, record.Master);
                    SystemManager.Instance.LOGGER.DebugFormat("Page Master : tag={0} => {1}", tagName, value);
                    if (!string.IsNullOrEmpty(value)) return value;
                }

                if (record.ProjectMaster != null && record.ProjectMaster.ContainsKey(tagName))
                {
                    string value = GetAttributeValue(tagName, record.ProjectAttributeRow, record.ProjectMaster);
                    SystemManager.Instance.LOGGER.DebugFormat("Project Master : tag={0} => {1}", tagName, value);
                    if (!string.IsNullOrEmpty(value)) return value;
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                // Any failure while resolving a tag is logged with the tag name and becomes an
                // empty cell.
                SystemManager.Instance.LOGGER.Error(string.Format("属性値取得エラー : tag={0}", tagName), e);
                return string.Empty;
            }
        }

        #endregion

        #region Generate

        /// <summary>
        /// Maps upper-case tag suffixes to CONF_Common keys, used only by GetProjectValue.
        /// </summary>
        static readonly IDictionary<string, string> attributeMapCommonInfo = new Dictionary<string, string>
        {
            {"STANDARD", "Standard"},
        };
        /// <summary>
        /// Maps upper-case tag suffixes to CONF_ProjectTree columns. It is shared by the project,
        /// folder and page lookups.
        /// </summary>
        static readonly IDictionary<string, string> keyMapProjectTree = new Dictionary<string, string>
        {
            {"NAME", "NodeName"},
            {"DESC", "Description"},
        };
        /// <summary>
        /// Maps page tag suffixes to CONF_StylePage columns. These are the same columns
        /// QueryStylePage selects.
        /// </summary>
        static readonly IDictionary<string, string> keyMapPageStyle = new Dictionary<string, string>
        {
            {"SCALE1", "Scale1"},
            {"SCALE2", "Scale2"},
            {"NO", "PageNo"},
            {"LOCATION", "LocationNo"},
        };

        /// <summary>
        /// 目次記録リストを生成
        /// </summary>
        /// <param name="condition">対象ページIDが入ったディクショナリ。</param>
        /// <returns>目次記録</returns>
        public override IEnumerable<object> Generate(Dictionary<ConditionColumn, IEnumerable<object>> condition)
        {
            // Without at least one page node id nothing is queried, and an empty sequence is
            // returned after an error log.
            if (!condition.ContainsKey(ConditionColumn.PageNodeId) || !condition[ConditionColumn.PageNodeId].Any())
            {
                SystemManager.Instance.LOGGER.Error("対象ページIDが指定されていません");
                return Enumerable.Empty<object>();
            }

            DBConnection conn = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;

            // ProjectInfo(1件-n属性)
            DataRow projectInfo = QueryProjectInfo(conn);
            if (projectInfo == null)
            {
                SystemManager.Instance.LOGGER.Error("PROJECT情報の取得失敗、目次出力中断");
                return Enumerable.Empty<object>();
            }
            // Null when the query returns no table. GetProjectValue then skips the common info
            // lookup.
            IDictionary<string, string> commonInfo = QueryCommonInfo(conn);

            // Project Attribute(1件-n属性)
            DataTable projAttrTable = QueryProjectAttribute(conn);

            // ToDictionary throws if two attribute rows share a NodeId. Only the first project
            // attribute row is used for every record.
            var projAttrMap = projAttrTable.AsEnumerable()
                .ToDictionary<DataRow, long, DataRow>(r => r.Field<long>("NodeId"), r => r);
            DataRow projectAttr = projAttrMap.Any() ? projAttrMap.Values.First() : null;

            // ページ
            var nodeIds = condition[ConditionColumn.PageNodeId];
            // The ids are inserted as text into SQL IN clauses. For example, ids 3 and 7 give
            // "(3,7)".
            string inClause = string.Format("({0})", string.Join(",", nodeIds));

            // プロジェクトツリー
            DataTable projTreeTable = QueryProjectTree(conn, inClause);
            var projTreeMap = projTreeTable.AsEnumerable()
                .ToDictionary<DataRow, long, DataRow>(r => r.Field<long>("NodeId"), r => r);

            // StylePageテーブル
            DataTable styleTable = QueryStylePage(conn, inClause);

            // 属性
            DataTable attributes = QueryAttribute(conn, inClause);
            var attributesMap = attributes.AsEnumerable()
                .ToDictionary<DataRow, long, DataRow>(r => r.Field<long>("NodeId"), r => r);

            // フォルダ情報数は1件を想定
            IDictionary<long, DataRow> folderInfoMap = QueryFolderInfo(conn, projTreeTable);

            // マスタ属性情報
            IDictionary<long, IDictionary<string, string>> masterAttributesMap
                = QueryMaster(conn, attributesMap);

            // The same master lookup is applied to the project attribute rows. Only the first
            // resulting map is shared by all records.
            IDictionary<long, IDictionary<string, string>> masterProjectAttrMap = QueryMaster(conn, projAttrMap);

            IDictionary<string, string> projectMaster = masterProjectAttrMap.Any()
                ? masterProjectAttrMap.Values.First() : null;

            // The records are created when the sequence is enumerated. A requested page with no
            // CONF_StylePage row produces no record, and a missing folder, tree, attribute or
            // master entry leaves that field null.
            IEnumerable<MokujiRecord> records = styleTable.Rows.Cast<DataRow>()
                .Select(row => new { row = row, nodeId = row.Field<long>("NodeId") })
                .Select(a => new MokujiRecord
                {
                    NodeId = a.nodeId,
                    CommonInfoMap = commonInfo,
                    ProjectInfoRow = projectInfo,
                    ProjectAttributeRow = projectAttr,
                    ProjectMaster = projectMaster,
                    FolderInfoRow = folderInfoMap.ContainsKey(a.nodeId) ? folderInfoMap[a.nodeId] : null,
                    ProjectTreeRow = projTreeMap.ContainsKey(a.nodeId) ? projTreeMap[a.nodeId] : null,
                    StyleRow = a.row,
                    AttributeRow = attributesMap.ContainsKey(a.nodeId) ? attributesMap[a.nodeId] : null,
                    Master = masterAttributesMap.ContainsKey(a.nodeId) ? masterAttributesMap[a.nodeId] : null
                });

            return records;
        }

        #endregion

        #region ExecCell

        public override string ParseCellValue(string colName, object obj)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            return GetRecordValue(colName, obj);
        }

        #endregion

        #region Query

        /// <summary>
        /// カタログ共通情報
        /// </summary>
        /// <param name="conn">QueryExecuter</param>
        /// <returns>Key-Valueディクショナリ</returns>
        private IDictionary<string, string> QueryCommonInfo(DBConnection conn)
        {
            // Returns CONF_Common as a Key to Value map. ToDictionary throws on duplicate keys.
            string sql = string.Format(@"SELECT Key, Value FROM CONF_Common");
            SystemManager.Instance.LOGGER.Debug(sql);
            var table = conn.Execute(sql);
            if (table == null) return null;

            return table.AsEnumerable().ToDictionary(r => r.Field<string>("Key"), r => r.Field<string>("Value"));
        }

        /// <summary>
        /// PROJECT情報取得
        /// </summary>
        /// <param name="conn">QueryExecuter</param>
        /// <returns>PROJECTテーブル西情報。１件目を返す</returns>
        private DataRow QueryProjectInfo(DBConnection conn)
        {
            // Kind 0 rows are the project node, and only the first row is returned.
            string sql = @"SELECT NodeId, NodeName, ParentNodeId, Description FROM CONF_ProjectTree WHERE Kind = 0";
            SystemManager.Instance.LOGGER.Debug(sql);
            var table = conn.Execute(sql);
            if (table.Rows.Count <= 0) return null;
            return table.Rows[0];
        }

        /// <summary>
        /// プロジェクトツリーテーブル情報取得
        /// </summary>
        /// <param name="conn">QueryExecuter</param>
        /// <param name="whereClause">IN句</param>
        /// <returns>対象ページのプロジェクトツリー情報</returns>
        private DataTable QueryProjectTree(DBConnection conn, string whereClause)
        {
            // Kind 2 limits the project tree rows to page nodes among the requested ids.
            string sql = string.Format(@"SELECT NodeId, NodeName, ParentNodeId, Description FROM CONF_ProjectTree WHERE Kind = 2 AND NodeId IN {0} ORDER BY NodeId", whereClause);
            SystemManager.Instance.LOGGER.Debug(sql);
            return conn.Execute(sql);
        }

        /// <summary>
        /// StylePageテーブル情報取得
        /// </summary>
        /// <param name="conn">QueryExecuter</param>
        /// <param name="whereClause">IN句</param>
        /// <returns>対象ページのStylePageテーブル情報</returns>
        private DataTable QueryStylePage(DBConnection conn, string whereClause)
        {
            string sql = string.Format(@"SELECT NodeId, Scale1, Scale2, PageNo, LocationNo FROM CONF_StylePage WHERE NodeId IN {0} ORDER BY PageNo", whereClause);
            SystemManager.Instance.LOGGER.Debug(sql);
            return conn.Execute(sql);
        }

        /// <summary>
        /// ページ属性取得
        /// </summary>
        /// <param name="conn">QueryExecuter</param>
        /// <param name="whereClause">IN句</param>
        /// <returns>対象ページの属性情報</returns>
        private DataTable QueryAttribute(DBConnection conn, string whereClause)
        {
            // Selects every column, because master maps refer to attribute columns by name.
            string sql = @"SELECT * FROM CONF_Attribute WHERE NodeId IN " + whereClause;
            SystemManager.Instance.LOGGER.Debug(sql);
            return conn.Execute(sql);
        }

        /// <summary>
        /// PROJECT属性取得
        /// </summary>
        /// <param name="conn">QueryExecuter</param>
        /// <returns>PROJECT属性</returns>
        private DataTable QueryProjectAttribute(DBConnection conn)
        {
            // Selects the attribute rows of the project node or nodes, that is, the Kind 0 rows.
            string sql = "SELECT a.* FROM CONF_Attribute a, CONF_ProjectTree p WHERE a.NodeId = p.NodeId AND p.Kind = 0";
            SystemManager.Instance.LOGGER.Debug(sql);
            return conn.Execute(sql);
        }

        /// <summary>
        /// [ページノードID → フォルダ情報]の取得
        /// </summary>
        /// <param name="conn">QueryExecuter</param>
        /// <param name="pageTable">プロジェクトツリーテーブルのDataTable</param>
        /// <returns>ノードID, フォルダ情報のDataRow</returns>
        private IDictionary<long, DataRow> QueryFolderInfo(DBConnection conn, DataTable pageTable)
        {
            // Parent folders are cached, so pages that share a folder cost one query. For example,
            // pages 10 and 11 under folder 4 query folder 4 once. A parent that is not a Kind 1
            // row is not cached and is queried again for each of its pages.
            var map = new Dictionary<long, DataRow>();
            var parentCache = new Dictionary<long, DataRow>();
            foreach (DataRow pageRow in pageTable.Rows)
            {
                long pageNodeId = pageRow.Field<long>("NodeId");
                long parentNodeId = pageRow.Field<long>("ParentNodeId");
                if (parentCache.ContainsKey(parentNodeId))
                {
                    SystemManager.Instance.LOGGER.InfoFormat(
                        "Use Cache : pageNodeId={0}, parentNodeId={1}", pageNodeId, parentNodeId);
                    map.Add(pageNodeId, parentCache[parentNodeId]);
                    continue;
                }

                string sql = string.Format(@"SELECT NodeId, NodeName, ParentNodeId, Description FROM CONF_ProjectTree WHERE Kind = 1 AND NodeId = {0}", parentNodeId);
                SystemManager.Instance.LOGGER.Debug(sql);
                DataTable table = conn.Execute(sql);

                if (table != null && table.Rows.Count > 0)
                {
                    DataRow row = table.Rows[0];
                    map.Add(pageNodeId, row);
                    parentCache.Add(parentNodeId, row);
                }
            }

            return map;
        }

        /// <summary>
        /// [ノードID → マスタ属性]の取得
        /// </summary>
        /// <param name="workDb">現在開いている作業中DB</param>
        /// <param name="attributeMap">[ノードID → CONF_Attribute]</param>
        /// <returns>[ノードID → [マスタタグ → マスタフィールド]]のMap</returns>
        private IDictionary<long, IDictionary<string, string>> QueryMaster(DBConnection workDb, IDictionary<long, DataRow> attributeMap)
        {
            var map = new Dictionary<long, IDictionary<string, string>>();

            // All master lookups share one connection to the master database, which is disposed
            // after the loop.
            using (var conn = new DBConnection(SystemManager.Instance.MasterDBPath, true))
            {
                // Master maps are cached by InfoID, so nodes with the same InfoID share one
                // dictionary instance.
                var mAttributeMap = new Dictionary<long, IDictionary<string, string>>();
                foreach (var kv in attributeMap)
                {
                    long nodeId = kv.Key;
                    long infoId = kv.Value.Field<long>("InfoID");

                    SystemManager.Instance.LOGGER.DebugFormat(
                        "MasterKey : nodeId={0}, infoId={1}", nodeId, infoId);

                    if (mAttributeMap.ContainsKey(infoId))
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("Use M_Attribute cache : infoId={0}", infoId);
                        map.Add(nodeId, mAttributeMap[infoId]);
                        continue;
                    }

                    // Reads the "Tag" row that has the same BaseID as the node's InfoID.
                    string sql = string.Format(
                        @"SELECT * FROM M_Attribute WHERE Category = 'Tag' AND BaseID = (SELECT BaseID FROM M_Attribute WHERE InfoID = {0})",
                        infoId);

                    SystemManager.Instance.LOGGER.Debug(sql);
                    DataTable table = conn.Execute(sql);

                    // When no tag row exists, the node is left out of the map, and its record's
                    // Master is null.
                    if (table.Rows.Count > 0)
                    {
                        DataRow row = table.Rows[0];
                        var dic = new Dictionary<string, string>();
                        // The map is inverted: each non-blank string cell becomes a key that
                        // points to its column name. For example, "CUSTOMER" stored in column
                        // Field3 maps "CUSTOMER" to Field3, and GetAttributeValue then reads
                        // Field3 from the attribute row.
                        foreach (DataColumn column in table.Columns)
                        {
                            string colName = row.Field<object>(column.ColumnName) as string;
                            if (!String.IsNullOrWhiteSpace(colName))
                            {
                                // When two columns hold the same tag, the first column is kept and
                                // the repeat is logged as an error.
                                if (dic.ContainsKey(colName))
                                {
                                    SystemManager.Instance.LOGGER.ErrorFormat(
                                        "重複したキー : key={0} => {1} (nodeId={2})", colName, column.ColumnName, nodeId);
                                    continue;
                                }
                                dic.Add(colName, column.ColumnName);
                            }
                        }
                        map.Add(nodeId, dic);
                        mAttributeMap.Add(infoId, dic);
                    }
                }
            }
            return map;
        }

        #endregion

        /// <summary>
        /// Same lookup as ParseCellValue but without its null-row check.
        /// </summary>
        protected override string GetCellValue(string colName, object obj)
        {
            return GetRecordValue(colName, obj);
        }
    }

    /// <summary>
    /// Holds everything one page row needs for tag lookup. CommonInfoMap, ProjectInfoRow,
    /// ProjectAttributeRow and ProjectMaster are the same instances in every record from one
    /// Generate call.
    /// </summary>
    public class MokujiRecord
    {
        /// <summary>
        /// Page node id taken from the CONF_StylePage row.
        /// </summary>
        public long NodeId;

        /// <summary>
        /// CONF_Common Key to Value pairs. Only the STANDARD tag reads them, through the Standard
        /// key.
        /// </summary>
        public IDictionary<string, string> CommonInfoMap;

        /// <summary>
        /// PROJECTテーブルの情報
        /// ノード1つにつき1件
        /// </summary>
        public DataRow ProjectInfoRow;

        /// <summary>
        /// PROJECTの属性情報
        /// ノード1つにつき1件
        /// </summary>
        public DataRow ProjectAttributeRow;

        /// <summary>
        /// PROJECTの属性に対するマスター情報
        /// [タグ名 → フィールド名]
        /// </summary>
        public IDictionary<string, string> ProjectMaster;

        /// <summary>
        /// このページノードが所属するフォルダ情報
        /// ノード1つにつき1件
        /// </summary>
        public DataRow FolderInfoRow;

        /// <summary>
        /// このフォルダノードが所属するフォルダ情報
        /// ノード1つにつき1件
        /// </summary>
        public IDictionary<string, string> FolderMaster;

        /// <summary>
        /// プロジェクトツリーテーブルの情報
        /// ノード1つにつき1件
        /// </summary>
        public DataRow ProjectTreeRow;

        /// <summary>
        /// StylePageテーブルの情報
        /// ノード1つにつき1件
        /// </summary>
        public DataRow StyleRow;

        /// <summary>
        /// CONF_Attributeの属性情報
        /// ノード1つにつき1件
        /// </summary>
        public DataRow AttributeRow;

        /// <summary>
        /// [タグ名 → フィールド名]
        /// </summary>
        public IDictionary<string, string> Master;
    }
}
