using System.Text;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.PageObject;

namespace EVNETO.Common.SQLite
{
    public static class SQLCreater
    {
        /// <summary>
        /// スタイルページの符号名称一覧を取得する
        /// </summary>
        /// <param name="infoID">符号ID</param>
        /// <param name="category">JACS or User</param>
        public static string InfoNameList(long infoID, string category)
        {
            // infoID is a long joined in as a number, while category goes through EscapeText, so a
            // null category is compared against an empty string.
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT InfoName, InfoID FROM M_Attribute");
            sb.Append(" WHERE BaseID = " + infoID);
            sb.Append(" AND Category = '" + EscapeText(category) + "';");

            return sb.ToString();
        }

        public static string AttributeName(long infoID, string category)
        {
            StringBuilder sb = new StringBuilder();
            // Selects Info_1 through Info_N, with N taken from AppConstants.Attribute.FieldCount
            // through InfoFields.
            sb.Append("SELECT " + InfoFields(AppConstants.Attribute.FieldCount) + " FROM M_Attribute");
            // The subquery finds the BaseID group of infoID; if infoID matches no row, BaseID is
            // compared with NULL and no rows come back.
            sb.Append(" WHERE BaseID = ( SELECT BaseID FROM M_Attribute WHERE InfoID = " + infoID + " )");
            sb.Append(" AND Category = '" + EscapeText(category) + "';");

            return sb.ToString();
        }

        public static string FolderList()
        {
            // Returns tree nodes with JogaiFlg 0 and Kind 1, in OrderNo order; PageList differs
            // only in using Kind 2.
            return "SELECT NodeId, NodeName, ParentNodeId FROM CONF_ProjectTree" +
                " WHERE Kind = 1 AND JogaiFlg = 0" +
                " ORDER BY OrderNo;";
        }

        public static string PageList()
        {
            return "SELECT NodeId, NodeName, ParentNodeId FROM CONF_ProjectTree" +
                " WHERE Kind = 2 AND JogaiFlg = 0" +
                " ORDER BY OrderNo;";
        }

        public static string LocationList(long pageNo = -1)
        {
            // Merges location numbers from style pages, locations and page symbols. UNION removes
            // duplicate pairs, and GROUP BY leaves one row per LocationNo. The empty-string test
            // drops both '' and NULL values, because a comparison with NULL yields NULL. With
            // pageNo 12 the format string gains " AND PageNodeId=12"; with the default -1 no
            // placeholder is added and all pages are searched.
            var sql = string.Format(@"SELECT LocationNo, PageNodeId FROM 
(SELECT COALESCE(LocationNo, '') as LocationNo, NodeId PageNodeId FROM CONF_StylePage UNION SELECT LocationNo, PageNodeId FROM DWG_Location UNION SELECT LocationNo, PageNodeId FROM DWG_PageSymbol) 
WHERE NOT LocationNo = ''" + (pageNo >= 0 ? " AND PageNodeId={0}" : "") + " GROUP BY LocationNo ORDER BY LocationNo;", pageNo);
            return sql;
        }

        public static string TerminalTagLocationList(string nodeIdList)
        {
            // nodeIdList is inserted unquoted into IN (...), so it must already be a
            // comma-separated list of numbers such as 3,5,8; grouping yields each Tag and
            // LocationNo pair once.
            return string.Format(@"SELECT LocationNo, Tag FROM DWG_PageSymbol
WHERE IsTerminal = 1
AND PageNodeId IN ({0}) 
GROUP BY Tag, LocationNo ORDER BY Tag, LocationNo;", nodeIdList);
        }

        public static string LocationList(string nodeIdList)
        {
            // The same node list fills all three {0} slots; unlike the overload above, no
            // condition removes empty or NULL location numbers.
            var sql = string.Format(@"SELECT LocationNo FROM 
(SELECT COALESCE(LocationNo, '') as LocationNo FROM CONF_StylePage WHERE NodeId in ({0}) UNION SELECT LocationNo FROM DWG_Location WHERE PageNodeId in ({0}) UNION SELECT LocationNo FROM DWG_PageSymbol WHERE PageNodeId in ({0})) 
GROUP BY LocationNo ORDER BY LocationNo;", nodeIdList);
            return sql;
        }

        public static string StandardList()
        {
            return "SELECT StandardName FROM M_StandardList;";
        }

        public static string DrawingKindList()
        {
            return "SELECT KindID, DrawingKind FROM M_DrawingKindList;";
        }
        /// <summary>
        /// 渡り線クロスリファレンス一覧を出力する（PageSymbolに利用できる項目を出力する）
        /// </summary>
        /// <returns>SQL</returns>
        public static string WatariXref()
        {
            StringBuilder sb = new StringBuilder();
            // Joins each crossover symbol to its style page to get the page number; symbols
            // without a SignalCode are excluded, and rows that share a code end up next to each
            // other.
            sb.Append("SELECT D.SignalCode, P.PageNo, D.IsDeparture, D.PageNodeID, D.X, D.Y");
            sb.Append(" FROM CONF_StylePage as P, DWG_WatariSymbol as D");
            sb.Append(" WHERE P.NodeID = D.PageNodeID AND D.SignalCode is not null");
            sb.Append(" ORDER BY D.SignalCode");
            return sb.ToString();
        }

        /// <summary>
        /// 指定した符号名の渡り線一覧を出力する（PageSymbolに利用できる項目を出力する）
        /// </summary>
        /// <param name="code">符号名</param>
        /// <returns>SQL</returns>
        public static string SignalCode(string code)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT D.IsDeparture, P.PageNo, D.Description, D.Handle, D.PageNodeID, D.X, D.Y");
            sb.Append(" FROM CONF_StylePage as P, DWG_WatariSymbol as D");
            sb.Append(" WHERE D.SignalCode = '").Append(code.EscapeSql()).Append("' AND P.NodeID = D.PageNodeID");
            // With IsDeparture DESC, rows with a higher IsDeparture value, such as 1, come before
            // rows with 0, and each group is in page order.
            sb.Append(" ORDER BY D.IsDeparture DESC, P.PageNo");
            return sb.ToString();
        }

        /// <summary>
        /// 指定したタグNo.の一覧を出力する（PageSymbolに利用できる項目を出力する）
        /// </summary>
        /// <param name="code">符号名</param>
        /// <returns>SQL</returns>
        public static string TagNo(string code)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT");
            sb.Append(" D.SymbolGroupType, P.PageNo, D.LocationNo, D.Maker, D.CatalogNo,");
            sb.Append(" D.Handle, D.PageNodeID, D.IsParent, D.Contact, D.X, D.Y, D.Attributes");
            sb.Append(" FROM CONF_StylePage as P, DWG_PageSymbol as D");
            sb.Append(" WHERE D.Tag = '").Append(code.EscapeSql()).Append("' AND P.NodeID = D.PageNodeID");
            // Every row has the same Tag, so in effect the rows are ordered by page number.
            sb.Append(" ORDER BY D.Tag DESC, P.PageNo");
            return sb.ToString();
        }

        /// <summary>
        /// 指定した規格の分類番号一覧を取得するSQL文を作成する
        /// </summary>
        /// <param name="standard">規格</param>
        /// <returns>分類番号と分類名称のSELECT文</returns>
        public static string CatalogFamilyList(string standard)
        {
            // Filters on the Standard column, while FamilyList below filters on StandardName.
            return string.Format("SELECT Family, FamilyName FROM M_FamilyList WHERE Standard = '{0}' ORDER BY Family;", standard.EscapeSql());
        }

        /// <summary>
        /// 図記号一覧取得
        /// </summary>
        /// <param name="key">取得する図記号ID</param>
        public static string Symbol(string key)
        {
            StringBuilder sb = new StringBuilder();
            // key is used as a column name with no escaping or quoting, so it must be an existing
            // M_Symbol column; rows where that column is NULL are skipped.
            sb.Append("SELECT Tag, Prompt, Layer, Style, " + key);
            sb.Append(" FROM M_Symbol");
            sb.Append(" WHERE " + key + " not null");
            sb.Append(" ORDER BY SortOrder;");
            return sb.ToString();
        }


        public static string FamilyList(string standard)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT Family, FamilyName");
            sb.Append(" FROM M_FamilyList");
            // Through EscapeText, a null standard becomes an empty literal and so matches only
            // rows whose StandardName is ''.
            sb.Append(" WHERE StandardName = '" + EscapeText(standard) + "' ORDER BY Family;");

            return sb.ToString();
        }

        public static string FamilyName(string family, string standard)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT FamilyName FROM M_FamilyList");
            // Returns one name when Family and StandardName identify a single row, or all matching
            // names otherwise.
            sb.Append(" WHERE Family = '" + EscapeText(family) + "' AND StandardName = '" + EscapeText(standard) + "';");

            return sb.ToString();
        }

        public static string FamilyTable(string standard, string family)
        {
            // standard is used as the table name itself and is bracketed and escaped, like
            // the catalog methods that go through EscapeName.
            return "SELECT * FROM [" + EscapeName(standard) + "] WHERE Family = '" + EscapeText(family) + "';";
        }

        public static string WireStyleList()
        {
            return "SELECT WireName, Color, Kind, Width, Desc FROM M_WireStyleList ORDER BY WireName;";
        }

        public static string WireStyleList(string wireName)
        {
            // Returns the style of one wire name; the overload without a parameter lists all
            // styles in name order.
            return string.Format("SELECT Color, Kind, Width, Desc FROM M_WireStyleList WHERE WireName = '{0}';",wireName.EscapeSql());
        }
        public static string InfoFields(int count = 50)
        {
            // Produces Info_1 through Info_count joined by commas, with a trailing space; for
            // example, count 3 gives "Info_1, Info_2, Info_3 ". For a count of 1 or less the loop
            // is skipped and the result is "Info_1 ".
            string rtn = "";
            int i = 1;
            for (; i < count; i++)
            {
                rtn += "Info_" + i + ", ";
            }
            rtn += "Info_" + i + " ";
            return rtn;
        }

        /// <summary>
        /// テーブル情報の列定義を列挙した列挙体
        /// </summary>
        public enum TableInfoFields
        {
            /// <summary>フィールド番号</summary>
            cid,
            /// <summary>列名</summary>
            name,
            /// <summary>列の型</summary>
            type,
            /// <summary>N.N.フラグ</summary>
            notnull,
            /// <summary>既定値</summary>
            dflt_value,
            /// <summary>主キーフラグ</summary>
            pk,
        };

        /// <summary>
        /// テーブル一覧を取得するSQLを作成する
        /// </summary>
        /// <returns>テーブル名のSELECT文</returns>
        public static string GetTableNameList()
        {
            // Reads table names from SQLite's schema table, leaving out indexes, views and
            // triggers.
            return "SELECT tbl_name FROM SQLITE_MASTER WHERE type='table';";
        }

        public static string GetTableInfo(string tblName)
        {
            // The result has one row per column, with the fields named in TableInfoFields.
            return "PRAGMA TABLE_INFO('" + EscapeText(tblName) + "')";
        }

        public static string GetAttributeList(string filter)
        {
            // filter becomes a LIKE pattern, so matching follows SQLite's LIKE rules.
            return "SELECT * FROM M_AttributeList WHERE type='table' AND tbl_name LIKE '" + EscapeText(filter) + "';";
        }

        public static string ExistTableName(string target)
        {
            // An empty result means that no table with exactly that name exists.
            return "SELECT tbl_name FROM SQLITE_MASTER WHERE type='table' AND tbl_name = '" + EscapeText(target) + "';";
        }

        public static string CreateCatalog(string tableName)
        {
            // These 39 columns appear in the same order in CopyCatalog's SELECT, which inserts by
            // position, so any column added, removed or moved here must be changed there too.
            string sql = "CREATE TABLE [" + EscapeName(tableName) + "] " +
                "(SEQNUMBER INTEGER NOT NULL" +
                ",Category TEXT" +
                ",MAKER TEXT NOT NULL" +
                ",CATALOGNO TEXT NOT NULL" +
                ",FAMILY TEXT" +
                ",CONTACT TEXT" +
                ",MODEL TEXT" +
                ",COUNTA INTEGER" +
                ",COUNTB INTEGER" +
                ",PINLIST TEXT" +
                ",MODEL2 TEXT" +
                ",COUNTA2 INTEGER" +
                ",COUNTB2 INTEGER" +
                ",PINLIST2 TEXT" +
                ",HEIGHT REAL" +
                ",DEPTH REAL" +
                ",HOLEX REAL" +
                ",HOLEY REAL" +
                ",HOLER REAL" +
                ",HOLEW REAL" +
                ",WIRENUMBER TEXT" +
                ",CABLECOLOR TEXT" +
                ",SIGNALNAME TEXT" +
                ",SPEC TEXT" +
                ",SPEC1 TEXT" +
                ",SPEC2 TEXT" +
                ",SPEC3 TEXT" +
                ",SPEC4 TEXT" +
                ",SPEC5 TEXT" +
                ",userDef1 TEXT" +
                ",userDef2 TEXT" +
                ",userDef3 TEXT" +
                ",userDef4 TEXT" +
                ",userDef5 TEXT" +
                ",userDef6 TEXT" +
                ",userDef7 TEXT" +
                ",userDef8 TEXT" +
                ",userDef9 TEXT" +
                ",userDef10 TEXT" +
                ",PRIMARY KEY(SEQNUMBER));";
            return sql;
        }

        public static string CreateOptionCatalog(string tableName)
        {
            // These 26 columns, with PARENT and REQUIRED after SEQNUMBER, match
            // CopyOptionCatalog's SELECT by position.
            string sql = "CREATE TABLE [" + EscapeName(tableName) + "] " +
                "(SEQNUMBER INTEGER NOT NULL" +
                ",PARENT INTEGER NOT NULL" +
                ",REQUIRED BIT" +
                ",Category TEXT" +
                ",MAKER TEXT NOT NULL" +
                ",CATALOGNO TEXT NOT NULL" +
                ",HEIGHT REAL" +
                ",DEPTH REAL" +
                ",HOLEX REAL" +
                ",HOLEY REAL" +
                ",HOLER REAL" +
                ",HOLEW REAL" +
                ",WIRENUMBER TEXT" +
                ",CABLECOLOR TEXT" +
                ",SIGNALNAME TEXT" +
                ",SPEC TEXT" +
                ",userDef1 TEXT" +
                ",userDef2 TEXT" +
                ",userDef3 TEXT" +
                ",userDef4 TEXT" +
                ",userDef5 TEXT" +
                ",userDef6 TEXT" +
                ",userDef7 TEXT" +
                ",userDef8 TEXT" +
                ",userDef9 TEXT" +
                ",userDef10 TEXT" +
                ",PRIMARY KEY(SEQNUMBER));";
            return sql;
        }



        public static string CopyCatalog(string fromName, string toName)
        {
            // The INSERT has no column list, so values fill toName's columns in order. toName must
            // already exist with this layout, as CreateCatalog builds it, and a SEQNUMBER already
            // present there breaks the primary key and fails the statement.
            string sql = "INSERT INTO [" + EscapeName(toName) + "] " +
                "SELECT " +
                "SEQNUMBER" +
                ",Category" +
                ",MAKER" +
                ",CATALOGNO" +
                ",FAMILY" +
                ",CONTACT" +
                ",MODEL" +
                ",COUNTA" +
                ",COUNTB" +
                ",PINLIST" +
                ",MODEL2" +
                ",COUNTA2" +
                ",COUNTB2" +
                ",PINLIST2" +
                ",HEIGHT" +
                ",DEPTH" +
                ",HOLEX" +
                ",HOLEY" +
                ",HOLER" +
                ",HOLEW" +
                ",WIRENUMBER" +
                ",CABLECOLOR" +
                ",SIGNALNAME" +
                ",SPEC" +
                ",SPEC1" +
                ",SPEC2" +
                ",SPEC3" +
                ",SPEC4" +
                ",SPEC5" +
                ",userDef1" +
                ",userDef2" +
                ",userDef3" +
                ",userDef4" +
                ",userDef5" +
                ",userDef6" +
                ",userDef7" +
                ",userDef8" +
                ",userDef9" +
                ",userDef10" +
                " FROM [" + EscapeName(fromName) + "];";

            return sql;
        }

        public static string CopyOptionCatalog(string fromName, string toName)
        {
            // Does the same positional copy for option catalogs, so toName must have the
            // CreateOptionCatalog layout.
            string sql = "INSERT INTO [" + EscapeName(toName) + "] " +
                "SELECT " +
                "SEQNUMBER" +
                ",PARENT" +
                ",REQUIRED" +
                ",Category" +
                ",MAKER" +
                ",CATALOGNO" +
                ",HEIGHT" +
                ",DEPTH" +
                ",HOLEX" +
                ",HOLEY" +
                ",HOLER" +
                ",HOLEW" +
                ",WIRENUMBER" +
                ",CABLECOLOR" +
                ",SIGNALNAME" +
                ",SPEC" +
                ",userDef1" +
                ",userDef2" +
                ",userDef3" +
                ",userDef4" +
                ",userDef5" +
                ",userDef6" +
                ",userDef7" +
                ",userDef8" +
                ",userDef9" +
                ",userDef10" +
                " FROM [" + EscapeName(fromName) + "];";

            return sql;
        }



        /// <summary>
        /// 図面からタグ単位の属性値リストを出力するSQLを返す
        /// </summary>
        /// <param name="tag">タグ名</param>
        /// <param name="locationNo">記号取付場所番号</param>
        /// <param name="symbolGroupType">設備対象 or 配線対象</param>
        /// <returns>SQL</returns>
        public static string GetPageSymbolAttributes(string tag, string locationNo, PageObject.SymbolGroupType symbolGroupType)
        {
            // SymbolGroupType is written unquoted as its number from ToNumber; ordering by
            // PageNodeId and Handle keeps the attribute rows in a stable order.
            string sql = string.Format(@"SELECT Attributes FROM DWG_PageSymbol
WHERE Tag='{0}' AND LocationNo='{1}' AND SymbolGroupType={2}
ORDER BY PageNodeId, Handle;", 
        tag.EscapeSql(), locationNo.EscapeSql(), symbolGroupType.ToNumber());
            return sql;
        }


        /// <summary>
        /// 区割線SQL
        /// </summary>
        public static string CreateSeparator(string tableName)
        {
            // The key on Handle and PageNodeId lets the same handle appear once on each page.
            return @"CREATE TABLE DWG_Separator (
    Handle         TEXT        NOT NULL,
    PageNodeId     INTEGER     NOT NULL,
    BasePointX     REAL,
    BasePointY     REAL,
    SecondPointX   REAL,
    SecondPointY   REAL,
    PRIMARY KEY (Handle, PageNodeId)
)";        

        }

        /// <summary>
        /// 文字列リテラルに埋め込む値をエスケープする
        /// </summary>
        private static string EscapeText(string value)
        {
            if (value == null)
            {
                // Null becomes an empty string, so the caller's surrounding quotes produce the
                // literal ''.
                return string.Empty;
            }
            return value.EscapeSql();
        }

        /// <summary>
        /// []で囲むテーブル名をエスケープする
        /// </summary>
        private static string EscapeName(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // Doubling ] keeps the name inside its brackets; for example, a]b becomes [a]]b] once
            // wrapped.
            return value.Replace("]", "]]");
        }
    }
}
