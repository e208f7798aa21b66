/*
 * Defines the tables of the project work database as CREATE TABLE IF NOT EXISTS statements and
 * creates them when needed. CreateWorkDb creates the file if there is none, then
 * CreateMissingTables runs each statement through WorkDbCommand.Execute, creates the cable table
 * and adds the BaseID and InfoName columns to a CONF_Attribute that lacks them. Because of IF NOT
 * EXISTS, running this again on an existing database keeps its data and adds only the tables that
 * are absent. CreateTemporaryDb only creates an empty file. PageObjectTables names the DWG tables
 * whose rows belong to a page; DWG_Report is not among them.
 */
using System.IO;
using EVNETO.Common.SQLite;

namespace EVNETO.ProjectObject
{
    /// <summary>
    /// プロジェクトのワークDBと一時DBのテーブル定義。
    /// 列は既存の読み書き（ProjectDBDef, WorkDbTool, SQLCreater, 各TableData）に合わせる。
    /// </summary>
    internal static class WorkDbSchema
    {
        /// <summary>
        /// ワークDBのテーブル作成SQL
        /// </summary>
        private static readonly string[] CreateWorkDbTables = new string[]
        {
            "CREATE TABLE IF NOT EXISTS CONF_ProjectTree (" +
                "NodeId INTEGER PRIMARY KEY, NodeName TEXT, Kind INTEGER NOT NULL, OrderNo INTEGER NOT NULL DEFAULT 0, " +
                "ParentNodeId INTEGER NOT NULL DEFAULT 0, Description TEXT, JogaiFlg INTEGER NOT NULL DEFAULT 0)",
            "CREATE TABLE IF NOT EXISTS CONF_StylePage (" +
                "NodeId INTEGER PRIMARY KEY, KindID INTEGER NOT NULL DEFAULT -1, SavePath TEXT, Scale1 REAL NOT NULL DEFAULT 1, " +
                "Scale2 REAL NOT NULL DEFAULT 1, PageNo INTEGER NOT NULL DEFAULT 1, LocationNo TEXT, ZuwakuPath TEXT)",
            "CREATE TABLE IF NOT EXISTS CONF_StyleType (" +
                "NodeId INTEGER PRIMARY KEY, NumberOrder INTEGER NOT NULL DEFAULT 0, LocTE TEXT, LocTI TEXT, LocCE TEXT, LocCI TEXT, " +
                "LocSpan REAL NOT NULL DEFAULT 0.5)",
            "CREATE TABLE IF NOT EXISTS CONF_StyleSymbol (" +
                "NodeId INTEGER PRIMARY KEY, Topped INTEGER NOT NULL DEFAULT 0, XrefFormat TEXT)",
            "CREATE TABLE IF NOT EXISTS CONF_StyleSenban (" +
                "NodeId INTEGER PRIMARY KEY, Prefix TEXT, StartNumber INTEGER NOT NULL DEFAULT 1, Suffix TEXT, " +
                "Countup INTEGER NOT NULL DEFAULT 1, Rotate INTEGER NOT NULL DEFAULT 0, Positional INTEGER NOT NULL DEFAULT 1, " +
                "Deployment INTEGER NOT NULL DEFAULT 0, AngleV INTEGER NOT NULL DEFAULT 90, Offset REAL NOT NULL DEFAULT 0.5, " +
                "Digits INTEGER NOT NULL DEFAULT 1, Radian REAL NOT NULL DEFAULT 0, TextHeight REAL NOT NULL DEFAULT 0, Format TEXT)",
            "CREATE TABLE IF NOT EXISTS CONF_StyleContactTable (" +
                "NodeId INTEGER PRIMARY KEY, TemplatePath TEXT, DefaultFile TEXT, SpaceX REAL NOT NULL DEFAULT 0, SpaceY REAL NOT NULL DEFAULT 0)",
            "CREATE TABLE IF NOT EXISTS CONF_Attribute (" +
                "NodeId INTEGER PRIMARY KEY, InfoID INTEGER NOT NULL DEFAULT -1, BaseID INTEGER NOT NULL DEFAULT -1, InfoName TEXT, " +
                SQLCreater.InfoFields(50).Trim().Replace(",", " TEXT,") + " TEXT)",
            "CREATE TABLE IF NOT EXISTS CONF_Common (Key TEXT PRIMARY KEY, Value TEXT)",

            "CREATE TABLE IF NOT EXISTS DWG_PageSymbol (" +
                "Handle TEXT NOT NULL, PageNodeId INTEGER NOT NULL, Tag TEXT, LocationNo TEXT, Maker TEXT, CatalogNo TEXT, " +
                "SymbolGroupType INTEGER NOT NULL DEFAULT 0, IsParent INTEGER NOT NULL DEFAULT 0, IsTerminal INTEGER NOT NULL DEFAULT 0, " +
                "Contact TEXT, X REAL NOT NULL DEFAULT 0, Y REAL NOT NULL DEFAULT 0, Attributes TEXT, PRIMARY KEY (PageNodeId, Handle))",
            "CREATE TABLE IF NOT EXISTS DWG_SenbanSymbol (" +
                "Handle TEXT NOT NULL, PageNodeId INTEGER NOT NULL, WireNo TEXT, Prefix TEXT, Number INTEGER NOT NULL DEFAULT 0, " +
                "Suffix TEXT, Base INTEGER NOT NULL DEFAULT 1, Digit INTEGER NOT NULL DEFAULT 1, WireName TEXT, Color TEXT, Kind TEXT, " +
                "Width TEXT, Desc TEXT, Kakutei BOOLEAN NOT NULL DEFAULT 0, WireNumberType TEXT, Format TEXT, PRIMARY KEY (PageNodeId, Handle))",
            "CREATE TABLE IF NOT EXISTS DWG_WireElement (" +
                "Handle TEXT NOT NULL, PageNodeId INTEGER NOT NULL, LinkIndex INTEGER NOT NULL, SignalCode TEXT, WireNo TEXT, " +
                "WireNoHandle TEXT, WireNoPageNodeId INTEGER, FromX REAL NOT NULL, FromY REAL NOT NULL, FromHandle TEXT, " +
                "FromTerminalNo TEXT, ToX REAL, ToY REAL, ToHandle TEXT, ToTerminalNo TEXT, PRIMARY KEY (PageNodeId, Handle, LinkIndex))",
            "CREATE TABLE IF NOT EXISTS DWG_WatariSymbol (" +
                "Handle TEXT NOT NULL, PageNodeId INTEGER NOT NULL, SignalCode TEXT, IsDeparture INTEGER NOT NULL DEFAULT 0, " +
                "Description TEXT, X REAL NOT NULL DEFAULT 0, Y REAL NOT NULL DEFAULT 0, PRIMARY KEY (PageNodeId, Handle))",
            "CREATE TABLE IF NOT EXISTS DWG_Location (" +
                "Handle TEXT NOT NULL, PageNodeId INTEGER NOT NULL, LocationNo TEXT, PRIMARY KEY (PageNodeId, Handle))",
            "CREATE TABLE IF NOT EXISTS DWG_ZuwakuAddress (" +
                "PageNodeId INTEGER NOT NULL, AddressCol TEXT, AddressRow TEXT, PointMinX REAL NOT NULL, PointMaxX REAL NOT NULL, " +
                "PointMinY REAL NOT NULL, PointMaxY REAL NOT NULL)",
            "CREATE TABLE IF NOT EXISTS DWG_Separator (" +
                "Handle TEXT NOT NULL, PageNodeId INTEGER NOT NULL, BasePointX REAL, BasePointY REAL, SecondPointX REAL, " +
                "SecondPointY REAL, PRIMARY KEY (Handle, PageNodeId))",
            "CREATE TABLE IF NOT EXISTS DWG_Report (" +
                "PageNodeId INTEGER NOT NULL, Handle TEXT NOT NULL, Category INTEGER NOT NULL, FilePath TEXT, Locations TEXT, " +
                "Tags TEXT, Items TEXT, Pages TEXT, IncOption INTEGER, PRIMARY KEY (PageNodeId, Handle))",
        };

        /// <summary>
        /// ページを持つ DWG_* テーブル（ページ削除・除外時に行を消す）
        /// </summary>
        public static readonly string[] PageObjectTables = new string[]
        {
            "DWG_PageSymbol", "DWG_SenbanSymbol", "DWG_WireElement", "DWG_WatariSymbol",
            "DWG_Location", "DWG_ZuwakuAddress", "DWG_Separator",
        };

        /// <summary>
        /// ワークDBを作成する（既にあればテーブルの不足分だけ作成する）
        /// </summary>
        public static void CreateWorkDb(string path)
        {
            // An existing file is not recreated; it is opened and only the missing tables are
            // added, so its data stays.
            if (!File.Exists(path))
            {
                DBConnection.CreateFile(path);
            }
            // The using block disposes the connection once the tables are created, even if a
            // statement throws.
            using (DBConnection db = new DBConnection(path, false))
            {
                CreateMissingTables(db);
            }
        }

        /// <summary>
        /// 一時DBを作成する（テーブルは使用時に各処理が作成する）
        /// </summary>
        public static void CreateTemporaryDb(string path)
        {
            // A null or empty path is skipped without error, and an existing file is left with
            // whatever tables it already has.
            if (!string.IsNullOrEmpty(path) && !File.Exists(path))
            {
                DBConnection.CreateFile(path);
            }
        }

        /// <summary>
        /// 不足しているテーブルを作成する
        /// </summary>
        public static void CreateMissingTables(DBConnection db)
        {
            // Each statement is a no-op for a table that already exists, so a table with older or
            // different columns is not changed here. The CONF_Attribute statement turns the comma
            // list from SQLCreater.InfoFields(50) into TEXT columns by replacing each comma with "
            // TEXT," and appending " TEXT" for the last field; for example "A,B" becomes "A TEXT,B
            // TEXT". Because the array is static readonly, this list is built once, on first use
            // of the class.
            foreach (string sql in CreateWorkDbTables)
            {
                WorkDbCommand.Execute(db, sql);
            }
            // ケーブル（保存時の参照更新が作成前に読むため）
            EVNETO.Command.Cable.CableRecord.CreateCableTable(db);

            // 属性の基本属性IDと名称の列（無い場合は追加する）
            var columns = db.GetFieldNames("CONF_Attribute");
            // IF NOT EXISTS cannot add columns to an older CONF_Attribute, so they are added here
            // one at a time. SQLite requires a non-null default when ALTER TABLE adds a NOT NULL
            // column, so BaseID is given DEFAULT -1, and existing rows receive -1.
            if (!columns.Contains("BaseID"))
            {
                WorkDbCommand.Execute(db, "ALTER TABLE CONF_Attribute ADD BaseID INTEGER NOT NULL DEFAULT -1");
            }
            if (!columns.Contains("InfoName"))
            {
                // InfoName is nullable, so existing rows get NULL for it.
                WorkDbCommand.Execute(db, "ALTER TABLE CONF_Attribute ADD InfoName TEXT");
            }
        }
    }
}
