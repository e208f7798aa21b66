/*
 * Holds the settings that every project-tree node shares and persists them to a SQLite work DB
 * keyed by NodeId: the CONF_ProjectTree row plus one row in each of five style tables. Load needs
 * Id.Id set first. It reads the tree row, the attribute and style rows, the DB-wide Standard
 * value, and the direct children. Save inserts the tree row first, because that insert assigns the
 * NodeId that every following style insert writes. Update rewrites name and description in place
 * and replaces the style rows by deleting and inserting them again. Subclasses add file handling
 * through InternalDelete and InternalRemove.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;

namespace EVNETO.ProjectObject
{
    /// <summary>
    /// プロジェクトツリーのノード（プロジェクト・フォルダ・ページ）の基底クラス。
    /// CONF_ProjectTree と各スタイルテーブル（CONF_Attribute, CONF_StyleSenban, CONF_StyleType,
    /// CONF_StyleContactTable, CONF_StyleSymbol）に保存する。
    /// </summary>
    public abstract class BaseNode
    {
        /// <summary>属性の列数（Info_1～Info_50）</summary>
        protected const int InfoCount = 50;

        //----------------------------------------
        // 共通の変数
        public NodeId Id = new NodeId();
        /// <summary>
        /// Null is written as "" by both Save and Update.
        /// </summary>
        public string Description = "";                                  // 説明
        /// <summary>
        /// Load reads this from the CONF_Common key "Standard", so every node loaded from the same
        /// DB gets the same value. The base class never writes it; ProjectNode saves it with its
        /// common settings.
        /// </summary>
        public string Standard = "";                                     // 規格（グループ）
        public AttributeInfo Info = new AttributeInfo();                 // 属性
        public StyleLineNumber StyleLineNumber = new StyleLineNumber();  // 線番スタイル
        public StyleType StyleType = new StyleType();                    // 器具・線番の順序などのスタイル
        public StyleSymbol StyleSymbol = new StyleSymbol();              // シンボルスタイル
        public StyleContactTable StyleContactTable = new StyleContactTable(); // 接点表スタイル
        /// <summary>
        /// Written only when the tree row is inserted. Update leaves the stored flag unchanged, and
        /// LoadChildren skips rows with the flag set.
        /// </summary>
        public bool JogaiFlg = false;                                    // プロジェクトから除外

        /// <summary>
        /// Direct children only. LoadChildren replaces the whole list, and the copy constructor
        /// leaves it empty.
        /// </summary>
        private List<NodeId> _children = new List<NodeId>();

        //----------------------------------------
        // コンストラクタ
        protected BaseNode()
        {
        }

        /// <summary>
        /// コピーコンストラクタ（子ノードは複写しない）
        /// </summary>
        protected BaseNode(BaseNode src)
        {
            // Every part is copied into new objects, so editing the copy leaves the source
            // untouched. Children are not copied, so the copy has no Children until Load runs.
            Id = new NodeId(src.Id);
            Description = src.Description;
            Standard = src.Standard;
            // CopyInfo builds a new list, so the source's InfoList is not shared with the copy.
            Info = CopyInfo(src.Info);
            StyleLineNumber = new StyleLineNumber(src.StyleLineNumber);
            StyleType = new StyleType(src.StyleType);
            StyleSymbol = new StyleSymbol(src.StyleSymbol);
            StyleContactTable = new StyleContactTable(src.StyleContactTable);
            JogaiFlg = src.JogaiFlg;
        }

        /// <summary>
        /// 名称（NodeId の名称と同じ）
        /// </summary>
        public string Name
        {
            // Name and Id.Name are one value; renaming through either changes both.
            get { return Id.Name; }
            set { Id.Name = value; }
        }

        /// <summary>
        /// 直下の子ノード（Loadで読み込む、OrderNo順）
        /// </summary>
        public IEnumerable<NodeId> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// 配下の全ノードを取得する（フォルダは再帰的にたどる）
        /// </summary>
        public IEnumerable<NodeId> GetAllChildren()
        {
            // Builds the list in pre-order: each child is followed by its own descendants.
            // Example: children [F, P3], where folder F holds [P1, P2], give F, P1, P2, P3. A
            // folder whose object cannot be loaded contributes only itself.
            List<NodeId> list = new List<NodeId>();
            foreach (NodeId child in _children)
            {
                list.Add(child);
                if (child.Type == NodeId.NodeObjectType.Folder)
                {
                    BaseNode node = child.GetObject();
                    if (node != null)
                    {
                        list.AddRange(node.GetAllChildren());
                    }
                }
            }
            return list;
        }

        //----------------------------------------
        // 仮想メソッド

        /// <summary>
        /// 配下のページのいずれかが開いているか
        /// </summary>
        public virtual bool isOpened()
        {
            // Only pages in the subtree are asked. Each one is loaded and its own isOpened
            // decides. The first page that reports open ends the loop.
            foreach (NodeId id in GetAllChildren())
            {
                if (id.Type != NodeId.NodeObjectType.Page)
                {
                    continue;
                }
                BaseNode node = id.GetObject();
                if (node != null && node.isOpened())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// DBから読み込む（Id.Id を設定してから呼ぶ）
        /// </summary>
        public virtual void Load(DBConnection db)
        {
            // If the tree row is missing, name, description and flag keep their current values,
            // but the style and child loads below still run.
            DataTable dt = WorkDbCommand.Query(db,
                "SELECT NodeName, Description, JogaiFlg FROM CONF_ProjectTree WHERE NodeId = @p0", Id.Id);
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                Id.Name = row["NodeName"] as string ?? "";
                Description = row["Description"] as string ?? "";
                // A NULL flag counts as 0; any non-zero value means the node is excluded.
                JogaiFlg = Convert.ToInt64(row["JogaiFlg"] is DBNull ? 0L : row["JogaiFlg"]) != 0;
            }

            Info = LoadAttribute(db, Id.Id);
            StyleLineNumber = WorkDbTool.GetStyleLineNumber(db, Id.Id);
            StyleType = WorkDbTool.GetStyleType(db, Id.Id);
            StyleSymbol = WorkDbTool.GetStyleSymbol(db, Id.Id);
            StyleContactTable = LoadStyleContactTable(db, Id.Id);
            // The value is DB-wide, not per node; a missing key gives "".
            Standard = LoadCommonValue(db, "Standard") ?? "";
            LoadChildren(db);
        }

        /// <summary>
        /// DBへ新規登録する（NodeIdは採番される）
        /// </summary>
        public virtual void Save(DBConnection db)
        {
            // InsertProjectTreeDb must run first, because it sets Id.Id and the five inserts after
            // it store that id as their NodeId.
            InsertProjectTreeDb(db);
            InsertAttributeDB(db, Info);
            InsertStyleLineNumberDB(db);
            InsertSytleTypeDB(db);
            InsertStyleContactTableDB(db);
            InsertStyleSymbolDB(db);
        }

        /// <summary>
        /// DBの登録内容を更新する（各スタイルテーブルは行を置き換える）
        /// </summary>
        public virtual void Update(DBConnection db, bool bUpdateChildren)
        {
            // Parent, order and exclusion flag are not changed here; MoveNode and RemoveNode
            // change those through their own SQL.
            WorkDbCommand.Execute(db,
                "UPDATE CONF_ProjectTree SET NodeName = @p0, Description = @p1 WHERE NodeId = @p2",
                Name, Description ?? "", Id.Id);

            // All five style tables are cleared for this node and then refilled from the current
            // fields, so each table ends with exactly the row written below.
            DeleteStyleRows(db, Id.Id);
            InsertAttributeDB(db, Info);
            InsertStyleLineNumberDB(db);
            InsertSytleTypeDB(db);
            InsertStyleContactTableDB(db);
            InsertStyleSymbolDB(db);
        }

        /// <summary>
        /// 名称を変更する
        /// </summary>
        public virtual void UpdateName(DBConnection db, string newName)
        {
            // The DB is updated first; the in-memory name changes only if the UPDATE did not
            // throw.
            WorkDbCommand.Execute(db,
                "UPDATE CONF_ProjectTree SET NodeName = @p0 WHERE NodeId = @p1", newName, Id.Id);
            Name = newName;
        }

        /// <summary>
        /// 削除時のファイル処理など（DB以外）
        /// </summary>
        public abstract bool InternalDelete();

        /// <summary>
        /// 除外時のファイル処理など（DB以外）
        /// </summary>
        public abstract bool InternalRemove();

        //----------------------------------------
        // DB登録

        /// <summary>
        /// CONF_ProjectTree へ登録し、採番された NodeId を Id.Id に設定する
        /// </summary>
        protected void InsertProjectTreeDb(DBConnection db)
        {
            // A node without a parent is stored with ParentNodeId 0.
            long parentId = (Id.Parent != null) ? Id.Parent.Id : 0;
            // The order number is the largest in the whole table plus one, so a new node sorts
            // after every existing node in the DB. Example: a maximum of 7 gives 8, and an empty
            // table gives 1.
            DataTable dt = WorkDbCommand.Query(db, "SELECT COALESCE(MAX(OrderNo), 0) + 1 AS NextOrder FROM CONF_ProjectTree");
            long orderNo = Convert.ToInt64(dt.Rows[0]["NextOrder"]);
            WorkDbCommand.Execute(db,
                "INSERT INTO CONF_ProjectTree (NodeName, Kind, OrderNo, ParentNodeId, Description, JogaiFlg) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                Name, (long)Id.Type, orderNo, parentId, Description ?? "", JogaiFlg ? 1L : 0L);
            // The generated row id is read on the same connection straight after the INSERT and
            // becomes this node's NodeId.
            Id.Id = WorkDbCommand.LastInsertRowId(db);
            SystemManager.Instance.LOGGER.DebugFormat("ノード登録 ID={0}:名称={1}:種別={2}", Id.Id, Name, Id.Type);
        }

        /// <summary>
        /// CONF_Attribute へ登録する
        /// </summary>
        protected void InsertAttributeDB(DBConnection db, AttributeInfo info)
        {
            // A null info still produces a row, filled with the defaults of a new AttributeInfo.
            if (info == null)
            {
                info = new AttributeInfo();
            }
            List<string> columns = new List<string>() { "NodeId", "InfoID", "BaseID", "InfoName" };
            List<object> values = new List<object>() { Id.Id, info.InfoID, info.BaseID, info.InfoName ?? "" };
            // The statement has 54 columns: NodeId, InfoID, BaseID, InfoName and Info_1 to
            // Info_50, bound as @p0 to @p53.
            for (int i = 0; i < InfoCount; i++)
            {
                columns.Add("Info_" + (i + 1));
                // Lists shorter than 50 are padded with "", extra entries are ignored, and null
                // entries become "". Example: three values fill Info_1 to Info_3, and Info_4 to
                // Info_50 get "".
                values.Add((info.InfoList != null && i < info.InfoList.Count) ? (info.InfoList[i] ?? "") : "");
            }
            string sql = string.Format("INSERT INTO CONF_Attribute ({0}) VALUES ({1})",
                string.Join(", ", columns),
                string.Join(", ", Enumerable.Range(0, columns.Count).Select(i => "@p" + i)));
            WorkDbCommand.Execute(db, sql, values.ToArray());
        }

        /// <summary>
        /// CONF_StyleSenban へ登録する
        /// </summary>
        protected void InsertStyleLineNumberDB(DBConnection db)
        {
            // A null style object is stored with default values. Numeric and enum fields are cast
            // to long for binding.
            StyleLineNumber s = StyleLineNumber ?? new StyleLineNumber();
            WorkDbCommand.Execute(db,
                "INSERT INTO CONF_StyleSenban (NodeId, Prefix, StartNumber, Suffix, Countup, Rotate, Positional, " +
                "Deployment, AngleV, Offset, Digits, Radian, TextHeight, Format) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13)",
                Id.Id, s.Prefix ?? "", (long)s.StartNumber, s.Suffix ?? "", (long)s.Countup, (long)s.Rotate, (long)s.Position,
                (long)s.Deployment, (long)s.AngleV, s.Offset, (long)s.Digits, s.Radian, s.TextHeight, s.Format ?? "");
        }

        /// <summary>
        /// CONF_StyleType へ登録する
        /// </summary>
        protected void InsertSytleTypeDB(DBConnection db)
        {
            StyleType s = StyleType ?? new StyleType();
            WorkDbCommand.Execute(db,
                "INSERT INTO CONF_StyleType (NodeId, NumberOrder, LocTE, LocTI, LocCE, LocCI, LocSpan) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                Id.Id, (long)s.NumberOrder, s.LocTE ?? "", s.LocTI ?? "", s.LocCE ?? "", s.LocCI ?? "", s.LocSpan);
        }

        /// <summary>
        /// CONF_StyleContactTable へ登録する
        /// </summary>
        protected void InsertStyleContactTableDB(DBConnection db)
        {
            StyleContactTable s = StyleContactTable ?? new StyleContactTable();
            WorkDbCommand.Execute(db,
                "INSERT INTO CONF_StyleContactTable (NodeId, TemplatePath, DefaultFile, SpaceX, SpaceY) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4)",
                Id.Id, "", s.DefaultFile ?? "", s.SpaceX, s.SpaceY);
        }

        /// <summary>
        /// CONF_StyleSymbol へ登録する
        /// </summary>
        protected void InsertStyleSymbolDB(DBConnection db)
        {
            StyleSymbol s = StyleSymbol ?? new StyleSymbol();
            WorkDbCommand.Execute(db,
                "INSERT INTO CONF_StyleSymbol (NodeId, Topped, XrefFormat) VALUES (@p0, @p1, @p2)",
                Id.Id, s.Topped ? 1L : 0L, s.XrefFormat ?? "");
        }

        //----------------------------------------
        // DB読込

        /// <summary>
        /// 各スタイルテーブルからノードの行を削除する
        /// </summary>
        internal static void DeleteStyleRows(DBConnection db, long nodeId)
        {
            // Only the style tables are cleared; the CONF_ProjectTree row stays.
            foreach (string table in new[] { "CONF_Attribute", "CONF_StyleSenban", "CONF_StyleType", "CONF_StyleContactTable", "CONF_StyleSymbol" })
            {
                WorkDbCommand.Execute(db, "DELETE FROM " + table + " WHERE NodeId = @p0", nodeId);
            }
        }

        /// <summary>
        /// 直下の子ノードを読み込む（除外ノードは含まない）
        /// </summary>
        protected void LoadChildren(DBConnection db)
        {
            _children = new List<NodeId>();
            // Rows with Kind 0 and excluded rows are left out; siblings come back in OrderNo
            // order.
            DataTable dt = WorkDbCommand.Query(db,
                "SELECT NodeId, NodeName, Kind FROM CONF_ProjectTree WHERE ParentNodeId = @p0 AND JogaiFlg = 0 AND Kind <> 0 ORDER BY OrderNo",
                Id.Id);
            foreach (DataRow row in dt.Rows)
            {
                // Each child's Parent is this node's own NodeId instance, linking the child ids
                // back to this node.
                _children.Add(new NodeId()
                {
                    Id = Convert.ToInt64(row["NodeId"]),
                    Name = row["NodeName"] as string ?? "",
                    Type = (NodeId.NodeObjectType)Convert.ToInt64(row["Kind"]),
                    Parent = Id,
                });
            }
        }

        /// <summary>
        /// CONF_Attribute から属性を読み込む。BaseID・InfoName が無い場合はマスタから補う。
        /// </summary>
        private static AttributeInfo LoadAttribute(DBConnection db, long nodeId)
        {
            // If there is no row, the method returns a default AttributeInfo. If any query or
            // conversion throws, the error is logged and the info filled so far is returned.
            AttributeInfo info = new AttributeInfo();
            try
            {
                DataTable dt = WorkDbCommand.Query(db, "SELECT * FROM CONF_Attribute WHERE NodeId = @p0", nodeId);
                if (dt.Rows.Count == 0)
                {
                    return info;
                }
                DataRow row = dt.Rows[0];
                info.InfoID = ToLong(row["InfoID"], -1);
                // BaseID and InfoName are read only when the table has these columns; otherwise
                // they keep their defaults.
                if (dt.Columns.Contains("BaseID"))
                {
                    info.BaseID = ToLong(row["BaseID"], -1);
                }
                if (dt.Columns.Contains("InfoName"))
                {
                    info.InfoName = row["InfoName"] as string ?? string.Empty;
                }
                List<string> list = new List<string>();
                for (int i = 1; i <= InfoCount; i++)
                {
                    string col = "Info_" + i;
                    // A missing Info_n column or a non-string value yields "", so the list always
                    // has 50 entries.
                    list.Add(dt.Columns.Contains(col) ? (row[col] as string ?? "") : "");
                }
                info.InfoList = list;

                // マスタから基本属性IDと名称を補う
                if (info.InfoID != -1 && (info.BaseID == -1 || string.IsNullOrEmpty(info.InfoName))
                    && SystemManager.Instance.MasterDB != null)
                {
                    // Runs only when InfoID is set, BaseID is -1 or InfoName is empty, and a
                    // master DB exists. A master row then overwrites both BaseID and InfoName.
                    DataTable master = WorkDbCommand.Query(SystemManager.Instance.MasterDB,
                        "SELECT BaseID, InfoName FROM M_Attribute WHERE InfoID = @p0", info.InfoID);
                    if (master.Rows.Count > 0)
                    {
                        info.BaseID = ToLong(master.Rows[0]["BaseID"], -1);
                        info.InfoName = master.Rows[0]["InfoName"] as string ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error("属性読み込みエラー", ex);
            }
            return info;
        }

        /// <summary>
        /// CONF_StyleContactTable から読み込む
        /// </summary>
        private static StyleContactTable LoadStyleContactTable(DBConnection db, long nodeId)
        {
            StyleContactTable ret = new StyleContactTable();
            try
            {
                DataTable dt = WorkDbCommand.Query(db, "SELECT * FROM CONF_StyleContactTable WHERE NodeId = @p0", nodeId);
                if (dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];
                    ret.DefaultFile = row["DefaultFile"] as string ?? "";
                    // NULL spacing is read as 0.0. On any error the defaults are kept and the
                    // error is logged.
                    ret.SpaceX = row["SpaceX"] is DBNull ? 0.0 : Convert.ToDouble(row["SpaceX"]);
                    ret.SpaceY = row["SpaceY"] is DBNull ? 0.0 : Convert.ToDouble(row["SpaceY"]);
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error("接点表スタイル読み込みエラー", ex);
            }
            return ret;
        }

        /// <summary>
        /// CONF_Common の値を取得する（無ければnull）
        /// </summary>
        internal static string LoadCommonValue(DBConnection db, string key)
        {
            // Query errors are logged and give null, the same result as a missing key.
            try
            {
                DataTable dt = WorkDbCommand.Query(db, "SELECT Value FROM CONF_Common WHERE Key = @p0", key);
                if (dt.Rows.Count > 0)
                {
                    // Only the first row is used. A Value that is not a string also gives null.
                    return dt.Rows[0]["Value"] as string;
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// CONF_Common へ値を保存する
        /// </summary>
        internal static void SaveCommonValue(DBConnection db, string key, object value)
        {
            // Delete-then-insert keeps at most one row per key, so the pair of statements works as
            // an upsert. Values are formatted with the invariant culture, so 2.5 is stored as
            // "2.5" whatever the locale, and null is stored as "".
            WorkDbCommand.Execute(db, "DELETE FROM CONF_Common WHERE Key = @p0", key);
            WorkDbCommand.Execute(db, "INSERT INTO CONF_Common (Key, Value) VALUES (@p0, @p1)",
                key, value == null ? "" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A null source gives a default AttributeInfo with a null list. A non-null source is
        /// copied field by field, with a fresh list.
        /// </summary>
        private static AttributeInfo CopyInfo(AttributeInfo src)
        {
            AttributeInfo info = new AttributeInfo();
            if (src != null)
            {
                info.InfoID = src.InfoID;
                info.BaseID = src.BaseID;
                info.InfoName = src.InfoName;
                info.InfoList = src.InfoList != null ? new List<string>(src.InfoList) : new List<string>();
            }
            return info;
        }

        /// <summary>
        /// Null and DBNull both give the fallback; any other value goes through Convert.ToInt64.
        /// </summary>
        private static long ToLong(object value, long def)
        {
            if (value == null || value is DBNull)
            {
                return def;
            }
            return Convert.ToInt64(value);
        }
    }
}
