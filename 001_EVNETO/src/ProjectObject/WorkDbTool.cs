/*
 * Reads project-tree nodes, page save paths and style settings from a project database through
 * DBConnection. GetNodeId builds a NodeId together with its chain of parents by querying
 * CONF_ProjectTree recursively. The page listings and GetNode reuse it for that chain, and GetNode
 * creates a ProjectNode, FolderNode or PageNode based on the Kind column. The three style getters
 * read one row per node and, as a side effect, add missing columns with ALTER TABLE or insert
 * default CONF_Common keys, so calling them can change the database. They log any exception and
 * return whatever defaults or values had been set up to that point.
 */
using EVNETO.Common;
using EVNETO.Common.SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.ProjectObject
{
    /// <summary>
    /// プロジェクトデータベースから、プロジェクト、フォルダー、ページデータを取得・保存する。
    /// </summary>
    public static class WorkDbTool
    {
        /// <summary>
        /// プロジェクトツリーからNodeIDを取得する。
        /// </summary>
        /// <param name="db">プロジェクトデータベース</param>
        /// <param name="nodeId">ノードID</param>
        /// <returns>ノードID情報</returns>
        /// <exception cref="ArgumentException">ノードID情報に無効な情報が返った場合</exception>
        public static NodeId GetNodeId(DBConnection db, long nodeId)
        {
            // nodeId is a long, so the formatted SQL can contain only a number at this position.
            string sql = string.Format("SELECT NodeName, Kind, ParentNodeId FROM CONF_ProjectTree WHERE NodeId={0}", nodeId);
            DataTable table = db.Execute(sql);
            if (table.Rows.Count > 0)
            {
                DataRow row = table.Rows[0];
                NodeId ret_nodeId = new NodeId() { Id = nodeId, Type = (NodeId.NodeObjectType)row.Field<long>("Kind"), Name = row.Field<string>("NodeName") };
                IJEApp.SystemManager.Instance.LOGGER.DebugFormat("取得ノード Id={0} : Type={1} : Name={2}", ret_nodeId.Id, ret_nodeId.Type, ret_nodeId.Name);
                long parentId = row.Field<long>("ParentNodeId");
                // A ParentNodeId of 0 or less marks a root and ends the recursion. Otherwise each
                // ancestor costs one more query; for example, page 5 → folder 3 → project 1
                // (parent 0) takes three queries.
                if (0 < parentId)
                {
                    // 親ノード取得（再帰処理）
                    NodeId parentNodeId = GetNodeId(db, parentId);
                    ret_nodeId.Parent = parentNodeId;
                }
                return ret_nodeId;
            }
            else
            {
                // Thrown for an unknown id, and also from inside the recursion when a stored
                // ParentNodeId points to a missing row.
                throw new ArgumentException("nodeId が不正です");
            }
        }

        /// <summary>
        /// プロジェクトの全ページノードを取得する。
        /// </summary>
        /// <param name="db">プロジェクトデータベース</param>
        /// <returns>ノード情報</returns>
        public static IEnumerable<NodeId> GetAllNodeIds(DBConnection db)
        {
            // Returns only rows whose Kind is 2, each with its full parent chain attached.
            string sql = "SELECT NodeId, NodeName, Kind, ParentNodeId FROM CONF_ProjectTree WHERE Kind = 2";
            DataTable table = db.Execute(sql);
            // Select is lazy: the NodeId objects are created while the foreach below runs, and
            // table is already filled at that point.
            var dataList = table.AsEnumerable().Select(rec => new Tuple<NodeId, long>(
                 new NodeId()
                 {
                     Id = rec.Field<long>("NodeId"),
                     Type = (NodeId.NodeObjectType)rec.Field<long>("Kind"),
                     Name = rec.Field<string>("NodeName")
                 },
                 rec.Field<long>("ParentNodeId")
            ));
            List<NodeId> returnIds = new List<NodeId>();
            foreach (var data in dataList)
            {
                NodeId getdata = data.Item1;
                // Parents are resolved separately for each row, so pages sharing a folder re-query
                // that folder and receive separate NodeId parent objects.
                if (0 < data.Item2)
                {
                    NodeId parentNodeId = GetNodeId(db, data.Item2);
                    getdata.Parent = parentNodeId;
                }
                returnIds.Add(getdata);
            }
            return returnIds;
        }

        /// <summary>
        /// 除外フラグが立っているページノードを取得する。
        /// </summary>
        /// <param name="db">プロジェクトデータベース</param>
        /// <returns>ノード情報</returns>
        public static IEnumerable<NodeId> GetJogaiAllNodeIds(DBConnection db)
        {
            // Same procedure as GetAllNodeIds, restricted to rows whose JogaiFlg is 1.
            string sql = "SELECT NodeId, NodeName, Kind, ParentNodeId FROM CONF_ProjectTree WHERE Kind = 2 and JogaiFlg = 1";
            DataTable table = db.Execute(sql);
            var dataList = table.AsEnumerable().Select(rec => new Tuple<NodeId, long>(
                 new NodeId()
                 {
                     Id = rec.Field<long>("NodeId"),
                     Type = (NodeId.NodeObjectType)rec.Field<long>("Kind"),
                     Name = rec.Field<string>("NodeName")
                 },
                 rec.Field<long>("ParentNodeId")
            ));
            List<NodeId> returnIds = new List<NodeId>();
            foreach (var data in dataList)
            {
                NodeId getdata = data.Item1;
                if (0 < data.Item2)
                {
                    NodeId parentNodeId = GetNodeId(db, data.Item2);
                    getdata.Parent = parentNodeId;
                }
                returnIds.Add(getdata);
            }
            return returnIds;
        }

        /// <summary>
        /// ページノードの保存パスを取得する。
        /// </summary>
        /// <param name="db">プロジェクトデータベース</param>
        /// <param name="pageNodeIds">ページノードID</param>
        /// <returns>Key:NodeId,Value:保存パス</returns>
        public static IDictionary<long, string> GetPagePaths(DBConnection db, IEnumerable<long> pageNodeIds)
        {
            // A null or empty input returns early; otherwise the IN () clause would be empty.
            if ((pageNodeIds == null) || !pageNodeIds.Any()) return new Dictionary<long, string>();

            string sql = string.Format("SELECT NodeId, SavePath FROM CONF_StylePage WHERE NodeId IN ({0})", string.Join(",", pageNodeIds));
            var table = db.Execute(sql);
            // Pages with no CONF_StylePage row are absent from the dictionary, and ToDictionary
            // throws if two rows share a NodeId.
            return table.AsEnumerable().ToDictionary(rec => rec.Field<long>("NodeId"), rec => rec.Field<string>("SavePath"));
        }

        /// <summary>
        /// Same as GetPagePaths for every row in CONF_StylePage, with the same rule that NodeId
        /// values must be unique.
        /// </summary>
        public static IDictionary<long, string> GetAllPagePaths(DBConnection db)
        {
            string sql = "SELECT NodeId, SavePath FROM CONF_StylePage";
            var table = db.Execute(sql);
            return table.AsEnumerable().ToDictionary(rec => rec.Field<long>("NodeId"), rec => rec.Field<string>("SavePath"));
        }

        /// <summary>
        /// プロジェクトツリーからノード情報を取得する。
        /// </summary>
        /// <param name="db">プロジェクトデータベース</param>
        /// <param name="nodeId">ノードID</param>
        /// <returns>ノード情報</returns>
        public static BaseNode GetNode(DBConnection db, long nodeId)
        {
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("ノードの取得 DBパス={0} ： ノードIndex={1}", db.Path, nodeId);
            // Throws through GetNodeId for an unknown id; that exception is not caught here.
            NodeId workId = GetNodeId(db, nodeId);
            BaseNode work = null;
            switch (workId.Type)
            {
                case NodeId.NodeObjectType.Project:
                    work = new ProjectNode();
                    break;
                case NodeId.NodeObjectType.Folder:
                    work = new FolderNode();
                    break;
                case NodeId.NodeObjectType.Page:
                    work = new PageNode();
                    break;
                default:
                    break;
            }
            // A Kind outside the three handled cases leaves work null, so Load is skipped and null
            // is returned.
            if (work != null)
            {
                // Id is assigned before Load because Load receives only db and needs the node's
                // identity to read it.
                work.Id = workId;
                work.Load(db);
            }
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("取得ノード={0}", (work == null) ? "null" : work.Name);
            return work;
        }

        /// <summary>
        /// プロジェクトツリー情報からルートノード情報を取得する。
        /// </summary>
        /// <param name="db">プロジェクトデータベース</param>
        /// <returns>ルートノード情報</returns>
        public static ProjectNode GetProjectNode(DBConnection db)
        {
            // The Kind 0 row with the smallest NodeId is treated as the project root. If there is
            // none, a fatal log entry is written and an exception is thrown.
            string sql = "SELECT NodeId, NodeName FROM CONF_ProjectTree WHERE Kind = 0 ORDER BY NodeId LIMIT 1";
            DataTable table = db.Execute(sql);
            if (table.Rows.Count == 0)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("ProjectNodeの検索結果が０件");
                throw new Exception("ProjectNodeの取得失敗");
            }

            DataRow rec = table.Rows[0];
            NodeId ret_nodeId = new NodeId() { Id = rec.Field<long>("NodeId"), Type = NodeId.NodeObjectType.Project, Name = rec.Field<string>("NodeName") };
            ProjectNode work = new ProjectNode();
            work.Id = ret_nodeId;
            work.Load(db);
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("取得ノード={0}", work.Name);
            return work;
        }

        /// <summary>
        /// 線番スタイルを取得する。
        /// </summary>
        /// <param name="db">データベース</param>
        /// <param name="nodeId">ノードID</param>
        /// <returns>線番スタイル</returns>
        public static StyleLineNumber GetStyleLineNumber(DBConnection db, long nodeId)
        {
            // When no row exists or any step throws, the object returned carries whatever the
            // StyleLineNumber constructor set, plus any fields already assigned before the
            // failure.
            StyleLineNumber ret = new StyleLineNumber();
            try
            {
                // SELECT * is needed so the Field calls below can find out whether the optional
                // columns exist.
                string strSqlSenban = string.Format("SELECT * FROM CONF_StyleSenban WHERE NodeId={0};", nodeId);

                IJEApp.SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", strSqlSenban);

                DataTable tableSenban = db.Execute(strSqlSenban);
                if (0 < tableSenban.Rows.Count)
                {
                    DataRow rec = tableSenban.Rows[0];

                    ret.Prefix = rec.Field<string>("Prefix");
                    // SQLite integers arrive as long and are narrowed to int or short here.
                    ret.StartNumber = (int)rec.Field<long>("StartNumber");
                    ret.Suffix = rec.Field<string>("Suffix");
                    ret.Countup = (short)rec.Field<long>("Countup");
                    ret.Rotate = (short)rec.Field<long>("Rotate");
                    ret.Position = (short)rec.Field<long>("Positional");
                    ret.Deployment = (short)rec.Field<long>("Deployment");
                    ret.AngleV = (short)rec.Field<long>("AngleV");
                    ret.Offset = rec.Field<double>("Offset");
                    ret.Digits = (short)rec.Field<long>("Digits");
                    // If Radian or TextHeight is missing from the row, Field throws and both
                    // columns are added with default 0. This call's result keeps its defaults for
                    // them, because the row was read before the ALTER, so the stored values are
                    // only picked up on a later call.
                    try
                    {
                        ret.Radian = (double)rec.Field<double>("Radian");
                        ret.TextHeight = (double)rec.Field<double>("TextHeight");
                    }
                    catch (Exception)
                    {
                        // なかったら追加
                        string strSql = string.Format("ALTER TABLE CONF_StyleSenban ADD Radian double NOT NULL DEFAULT 0;");
                        string strSql2 = string.Format("ALTER TABLE CONF_StyleSenban ADD TextHeight double NOT NULL DEFAULT 0;");
                        db.Execute(strSql);
                        db.Execute(strSql2);
                    }
                    
                    // The Format column is handled the same way: it is added as TEXT when missing,
                    // and this call leaves Format unset.
                    try
                    {
                        ret.Format = rec.Field<string>("Format");
                    }
                    catch (Exception)
                    {
                        // なかったら追加
                        string strSql = string.Format("ALTER TABLE CONF_StyleSenban ADD Format TEXT;");
                        db.Execute(strSql);
                    }
                    
                    IJEApp.SystemManager.Instance.LOGGER.InfoFormat("End 接頭={0}:開始番号={1}:接尾={2}:増分={3}:回転={4}:位置={5}:配置H={6}::配置V={7}:オフセット={8}:桁数={9}:",
                                        ret.Prefix, ret.StartNumber, ret.Suffix, ret.Countup, ret.Rotate, ret.Position, ret.Deployment, ret.AngleV, ret.Offset, ret.Digits);
                }
            }
            catch (Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.Error("線番スタイル読み込みエラー", ex);
            }

            return ret;
        }

        /// <summary>
        /// 器具線種スタイルを取得する。
        /// </summary>
        /// <param name="db">データベース</param>
        /// <param name="nodeId">ノードID</param>
        /// <returns>器具線種スタイル</returns>
        public static StyleType GetStyleType(DBConnection db, long nodeId)
        {
            // Fills NumberOrder, the Loc values and LocSpan from the node's CONF_StyleType row,
            // then merges the project-wide key/value settings from CONF_Common. Missing
            // CONF_Common keys are inserted with the values currently held by ret.
            StyleType ret = new StyleType();
            try
            {
                string strSqlType = string.Format("SELECT * FROM CONF_StyleType WHERE NodeId={0};", nodeId);

                IJEApp.SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", strSqlType);

                DataTable tableType = db.Execute(strSqlType);
                if (0 < tableType.Rows.Count)
                {
                    DataRow rec = tableType.Rows[0];

                    ret.NumberOrder = (int)rec.Field<long>("NumberOrder");
                    ret.LocTE = rec.Field<string>("LocTE");
                    // LocTI and LocCI are always set to empty, whatever the table holds.
                    ret.LocTI = string.Empty;
                    ret.LocCE = rec.Field<string>("LocCE");
                    ret.LocCI = string.Empty;
                    ret.LocSpan = rec.Field<double>("LocSpan");
                }

                //共通設定を取得する。
                string cmn_sql = "SELECT Key, Value FROM CONF_Common;";
                IJEApp.SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", cmn_sql);

                // cmnTable is read once, before any insert, so the rows added below are not in it.
                // The result still matches because ret already holds the values that were
                // inserted.
                var cmnTable = db.Execute(cmn_sql);
                // The match ignores case. Only ConnectPointShape is checked here, yet three keys
                // are inserted, so ConnectPointSize and JumpSymbolRadius are not added if
                // ConnectPointShape already exists.
                if (!cmnTable.AsEnumerable().Any(r => string.Compare(r["Key"].ToString(), "ConnectPointShape", true) == 0))
                {
                    // データが存在しない場合は、既定のデータを作成する。
                    string conf_sql = string.Format("INSERT INTO CONF_Common (Key, Value) VALUES ('{0}', '{1}');", "ConnectPointShape", ret.ConnectPointShape) +
                                        string.Format("INSERT INTO CONF_Common (Key, Value) VALUES ('{0}', '{1}');", "ConnectPointSize", ret.ConnectPointSize) +
                                        string.Format("INSERT INTO CONF_Common (Key, Value) VALUES ('{0}', '{1}');", "JumpSymbolRadius", ret.JumpSymbolRadius);
                    db.Execute(conf_sql);
                }

                // 転送目一覧生成条件
                if (!cmnTable.AsEnumerable().Any(r => string.Compare(r["Key"].ToString(), "ContactTablePageType", true) == 0))
                {
                    // データが存在しない場合は、既定のデータを作成する。
                    string conf_sql = string.Format("INSERT INTO CONF_Common (Key, Value) VALUES ('{0}', '{1}');", 
                                        "ContactTablePageType", ret.ContactTablePageType);
                    db.Execute(conf_sql);
                }

                // ケーブル端子記号
                if (!cmnTable.AsEnumerable().Any(r => string.Compare(r["Key"].ToString(), "CableTerminalExternal", true) == 0))
                {
                    // データが存在しない場合は、既定のデータを作成する。
                    string conf_sql = "INSERT INTO CONF_Common (Key, Value) VALUES ('" + 
                                        "CableTerminalExternal" + "', '" + EscapeSql(ret.CableExternal) + "');" + 
                                        "INSERT INTO CONF_Common (Key, Value) VALUES ('" + 
                                        "CableTerminalInternal" + "', '" + EscapeSql(ret.CableInternal) + "');";
                    db.Execute(conf_sql);
                }

                // ツイストマーク
                if (!cmnTable.AsEnumerable().Any(r => string.Compare(r["Key"].ToString(), "TwistSymbolWidth", true) == 0))
                {
                    // データが存在しない場合は、既定のデータを作成する。
                    string conf_sql = string.Format("INSERT INTO CONF_Common (Key, Value) VALUES ('{0}', '{1}');",
                                        "TwistSymbolWidth", ret.TwistSymbolWidth);
                    db.Execute(conf_sql);
                }
                // ケーブル端子指定しない
                if (!cmnTable.AsEnumerable().Any(r => string.Compare(r["Key"].ToString(), "IgnoreCableTerminal", true) == 0))
                {
                    // データが存在しない場合は、既定のデータを作成する。
                    string conf_sql = string.Format("INSERT INTO CONF_Common (Key, Value) VALUES ('{0}', '{1}');",
                                        "IgnoreCableTerminal", (ret.IgnoreCableTerminal) ? 1 : 0);
                    db.Execute(conf_sql);
                }

                // XREF形式
                if (!cmnTable.AsEnumerable().Any(r => string.Compare(r["Key"].ToString(), "XrefStyle", true) == 0))
                {
                    // データが存在しない場合は、既定のデータを作成する。
                    string conf_sql = string.Format("INSERT INTO CONF_Common (Key, Value) VALUES ('{0}', '{1}');",
                                        "XrefStyle", ret.XrefStyle);
                    db.Execute(conf_sql);
                }

                // 再設定
                foreach (DataRow rec in cmnTable.Rows)
                {
                    string tmpVal = rec["Value"].ToString();
                    switch (rec["Key"].ToString())
                    {
                        case "ZuwakuGrid":
                            ret.ZuwakuGrid = System.Convert.ToInt32(tmpVal);
                            break;
                        case "XrefStyle":
                            ret.XrefStyle = System.Convert.ToInt32(tmpVal);
                            break;
                        case "WireCross":
                            ret.WireCross = System.Convert.ToInt32(tmpVal);
                            break;
                        case "WireTMark":
                            ret.WireTMark = System.Convert.ToInt32(tmpVal);
                            break;
                        case "OverlapString":
                            ret.OverlapString = System.Convert.ToInt32(tmpVal);
                            break;
                        case "ConnectPointShape":
                            ret.ConnectPointShape = System.Convert.ToInt32(tmpVal);
                            break;
                        case "ConnectPointSize":
                            ret.ConnectPointSize = System.Convert.ToDouble(tmpVal);
                            break;
                        case "JumpSymbolRadius":
                            ret.JumpSymbolRadius = System.Convert.ToDouble(tmpVal);
                            break;
                        case "ContactTablePageType":
                            ret.ContactTablePageType = System.Convert.ToInt32(tmpVal);
                            break;
                        case "CableTerminalExternal":
                            ret.CableExternal = tmpVal;
                            break;
                        case "CableTerminalInternal":
                            ret.CableInternal = tmpVal;
                            break;
                        case "TwistSymbolWidth":
                            ret.TwistSymbolWidth = System.Convert.ToDouble(tmpVal);
                            break;
                        case "IgnoreCableTerminal":
                            // Any nonzero value reads as true.
                            ret.IgnoreCableTerminal = (System.Convert.ToInt32(tmpVal) == 0) ? false : true;
                            break;
                    }
                }

                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("End 器具、線番の順序={0}:図枠表示={1}:XREF形式={2}:ロケーションシンボルパス={3}:配線交差={4}:配線T時={5}:指定行に入らない={6}",
                                        ret.NumberOrder, ret.ZuwakuGrid, ret.XrefStyle, ret.LocTE, ret.WireCross, ret.WireTMark, ret.OverlapString);
            }
            catch (Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.Error(ex);
            }

            return ret;
        }

        /// <summary>
        /// スタイルシンボルを取得する。
        /// </summary>
        /// <param name="db">データベース</param>
        /// <param name="nodeId">ノードID</param>
        /// <returns>スタイルシンボル</returns>
        public static StyleSymbol GetStyleSymbol(DBConnection db, long nodeId)
        {
            // Reads Topped as a 0/1 flag, with any nonzero value meaning true, and reads
            // XrefFormat. If XrefFormat is missing, the column is added as TEXT and this call
            // returns without a value for it. With no row, the constructor defaults are returned.
            StyleSymbol ret = new StyleSymbol();
            try
            {
                string strSqlSymbol = string.Format("SELECT * FROM CONF_StyleSymbol WHERE NodeId={0};", nodeId);
                IJEApp.SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", strSqlSymbol);

                DataTable tableSymbol = db.Execute(strSqlSymbol);
                if (0 < tableSymbol.Rows.Count)
                {
                    DataRow rec = tableSymbol.Rows[0];

                    long tmpInt = rec.Field<long>("Topped");
                    ret.Topped = (tmpInt == 0) ? false : true;
                    try
                    {
                        ret.XrefFormat = rec.Field<string>("XrefFormat");
                    }
                    catch (Exception)
                    {
                        // なかったら追加
                        string strSql = string.Format("ALTER TABLE CONF_StyleSymbol ADD XrefFormat TEXT;");
                        db.Execute(strSql);
                    }
                }

                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("End 上詰め={0}:書式（リファレンス）={1}", ret.Topped, ret.XrefFormat);
            }
            catch (Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.Error("シンボルスタイル読み込みエラー", ex);
            }

            return ret;
        }

        /// <summary>
        /// SQL文字列リテラル用に単一引用符をエスケープする。
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>エスケープ後の値</returns>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; for
            // example a'b becomes a''b. Null stays null, and concatenating null into the SQL above
            // yields an empty literal.
            return (value == null) ? null : value.Replace("'", "''");
        }
    }
}
