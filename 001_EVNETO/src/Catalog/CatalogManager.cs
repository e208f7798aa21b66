/*
 * Keeps catalog data in a SQLite file, where each catalog group is a main table plus two companion
 * tables named with the "_Options" and "_Assembly" suffixes. Instance methods work on DBFilePath
 * to list, create, copy, rename and delete groups, and each change runs in one transaction that is
 * rolled back and reported as false on any exception. The constructor may first run
 * RegenerateTables, which rebuilds tables from an older layout. Static methods move whole tables
 * between in-memory DataTables and separate SQLite or Excel files, translating column names
 * through ColumnHeaderTextDict. Import and ImportAssembly merge rows, reporting progress to the
 * shared SetProgressStatus delegate, which can cancel them.
 */
using EVNETO.Common;
using EVNETO.Common.Excel;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ExcelSheet = Microsoft.Office.Interop.Excel.Worksheet;
using System.Data;

namespace EVNETO.Catalog
{
    /// <summary>
    /// Holds no state besides DBFilePath. SQL text is built by string concatenation from the three
    /// field enums, so enum member names double as database column names.
    /// </summary>
    internal class CatalogManager
    {
        /// <summary>
        /// Member names are the main table's column names. SQLSelectCatalog and CopyCatalogSQL list
        /// them in declaration order, and RegenerateTables uses the full set to decide which old
        /// shape-table columns to carry over. A new member therefore also needs a column in
        /// CreateCatalogSQL and an entry in ColumnHeaderTextDict for Excel round trips.
        /// </summary>
        public enum CatalogFields
        {
            /// <summary>
            /// Primary key of the main table. Import numbers new rows as the current maximum plus
            /// one, and assembly rows refer to it through ItemNumber.
            /// </summary>
            SEQNUMBER,
            Category,
            MAKER,
            CATALOGNO,
            FAMILY,
            CONTACT,
            MODEL,
            COUNTA,
            COUNTB,
            PINLIST,
            MODEL2,
            COUNTA2,
            COUNTB2,
            PINLIST2,
            HEIGHT,
            HOLEX,
            HOLEY,
            HOLER,
            HOLEW,
            SPEC,
            SPEC1,
            SPEC2,
            SPEC3,
            SPEC4,
            SPEC5,
            userDef1,
            userDef2,
            userDef3,
            userDef4,
            userDef5,
            userDef6,
            userDef7,
            userDef8,
            userDef9,
            userDef10,
            WIRENUMBER,
            CABLECOLOR,
            SIGNALNAME,
            DEPTH,
            /// <summary>
            /// W through Top are created from ProjectDBDef.CatalogShape names in CreateCatalogSQL
            /// but are read and copied under these enum names, so both must spell the same text.
            /// </summary>
            W,
            H,
            D,
            E,
            Front,
            Right,
            Left,
            Top,
            /// <summary>
            /// Created as BIT DEFAULT 0. RegenerateTables leaves it out of the columns it copies,
            /// so converted rows start at 0.
            /// </summary>
            Obsolete
        }

        /// <summary>
        /// Column names of the "_Options" table. It adds Required and omits FAMILY, CONTACT, the
        /// MODEL/COUNT/PINLIST pairs and SPEC1 to SPEC5, so option rows carry a single SPEC column.
        /// </summary>
        public enum CatalogOptionFields
        {
            SEQNUMBER,
            Required,
            Category,
            MAKER,
            CATALOGNO,
            HEIGHT,
            HOLEX,
            HOLEY,
            HOLER,
            HOLEW,
            SPEC,
            userDef1,
            userDef2,
            userDef3,
            userDef4,
            userDef5,
            userDef6,
            userDef7,
            userDef8,
            userDef9,
            userDef10,
            WIRENUMBER,
            CABLECOLOR,
            SIGNALNAME,
            DEPTH,
            W,
            H,
            D,
            E,
            Front,
            Right,
            Left,
            Top,
            Obsolete
        }

        /// <summary>
        /// Column names of the "_Assembly" table, whose primary key is Name, ItemNumber and
        /// IsOption. When RegenerateTables fills it, ItemNumber holds a main-table SEQNUMBER when
        /// IsOption is 0 and an option-table SEQNUMBER when it is 1.
        /// </summary>
        public enum CatalogAssemblyFields
        {
            Name,
            ItemNumber,
            IsOption,
            Count,
            Comment
        }

        /// <summary>
        /// A table whose name ends in one of these suffixes counts as a companion table and is
        /// hidden from GetGroupList. The match is case-sensitive, so a table named "Relay_options"
        /// would be listed as a group.
        /// </summary>
        public const string OptionTableNameSuffix = "_Options";
        public const string AssemblyTableNameSuffix = "_Assembly";
        /// <summary>
        /// Only tables in the older layout carry "_Shape". RegenerateTables merges them into the
        /// main and option tables and then drops them.
        /// </summary>
        public const string ShapeTableNameSuffix = "_Shape";

        /// <summary>
        ///　列名をヘッダテキストに変換する
        /// </summary>
        public static string ToHeaderText(string columnName)
        {
            // Scans the keys linearly and case-insensitively, so "seqnumber" and "SEQNUMBER" give
            // the same header. A name with no entry comes back unchanged, and ExportToExcel then
            // writes the raw column name as the header.
            foreach( var p in ColumnHeaderTextDict)
            {
                if( string.Compare( p.Key, columnName, true) == 0)
                {
                    return p.Value;
                }
            }
            return columnName;
        }

        /// <summary>
        ///　ヘッダテキストを列名に変換する
        /// </summary>
        public static string ToColumnName( string headerText)
        {
            // Reverse lookup by value, also case-insensitive. Every value in ColumnHeaderTextDict
            // is distinct, so a header written by ExportToExcel maps back to its column. Unknown
            // text is returned as is, and LoadTablesFromExcel reads that unchanged result as "not
            // a catalog column".
            foreach (var p in ColumnHeaderTextDict)
            {
                if (string.Compare(p.Value, headerText, true) == 0)
                {
                    return p.Key;
                }
            }
            return headerText;
        }
        
        /// <summary>
        /// Assigned only when dbPath names an existing file. Otherwise the constructor neither
        /// throws nor creates the file.
        /// </summary>
        public string DBFilePath { get; private set; } = string.Empty;

        public CatalogManager(string dbPath)
        {
            if (File.Exists(dbPath))
            {
                DBFilePath = dbPath;
            }
           
            // The shared flag is cleared before RegenerateTables runs. Only the first manager
            // created after the flag is set performs the conversion, and a conversion that throws
            // is not retried by managers created later.
            if( SystemManager.Instance.IsRegenerateTables)
            {
                SystemManager.Instance.IsRegenerateTables = false;
                RegenerateTables();
            }
        }

        /// <summary>
        /// Opens a short-lived adapter on DBFilePath. The DataTable overload lets RegenerateTables
        /// filter a table list it has already fetched.
        /// </summary>
        public List<string> GetGroupList()
        {
            using (var adapter = new DBConnectionAdapter(DBFilePath))
            {
                return GetGroupList(adapter);
            }
        }

        private List<string> GetGroupList(DBConnectionAdapter adapter)
        {
            // The table-list query comes from SQLCreater, and its first column is read as the
            // table name.
            DataTable dt =  adapter.Execute(SQLCreater.GetTableNameList());
            return GetGroupList(dt);
        }

        private List<string> GetGroupList(DataTable result)
        {
            var grps = new List<string>();
            // Field<string>(0) reads each row's first column, so the list keeps the order in which
            // the query returned the tables.
            grps.AddRange(result.AsEnumerable().Select(r => r.Field<string>(0)));
            // Example: tables Relay, Relay_Options, Relay_Assembly and Relay_Shape give [Relay].
            // Tables prefixed "Old_" are not removed here; RegenerateTables separates them itself.
            grps.RemoveAll(grp => IsOptionTableName(grp) || IsShapeTableName(grp) || IsAssemblyTableName(grp));
            return grps;
        }

        /// <summary>
        /// Null or empty names are never companion tables. The three predicates differ only in the
        /// suffix they test.
        /// </summary>
        private bool IsOptionTableName( string tableName)
        {
            if( string.IsNullOrEmpty(tableName))
            {
                return false;
            }
            return tableName.EndsWith(OptionTableNameSuffix);
        }

        private bool IsShapeTableName(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                return false;
            }
            return tableName.EndsWith(ShapeTableNameSuffix);
        }

        private bool IsAssemblyTableName(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                return false;
            }
            return tableName.EndsWith(AssemblyTableNameSuffix);
        }

        /// <summary>
        /// Creates the three tables of a group in one transaction. Every statement uses CREATE
        /// TABLE IF NOT EXISTS, so adding an existing name returns true and leaves its tables and
        /// rows unchanged. Any exception rolls all three back and yields false.
        /// </summary>
        public bool AddGroup(string name)
        {
            bool res = false;
            using (var conn = new DBConnection(DBFilePath, pooling: true))
            {
                try
                {
                    conn.BeginTransaction();
                    conn.Execute(CreateCatalogSQL(name));
                    conn.Execute(CreateOptionCatalogSQL(name));
                    conn.Execute( CreateAssemblySQL(name));
                    conn.CommitTransaction();
                    res = true;
                }
                catch (Exception)
                {
                    conn.RollbackTransaction();
                    return false;
                }
            }
            return res;
        }

        /// <summary>
        /// Always copies the main table, but copies the option and assembly tables only when the
        /// source group has an option table. A group without one is copied as a main table alone.
        /// </summary>
        public bool CopyGroup(string nameFrom, string nameTo)
        {
            bool res = false;
            using (var conn = new DBConnection(DBFilePath, pooling: true))
            {
                try
                {
                    conn.BeginTransaction();
                    // CreateCatalogSQL does nothing when nameTo already exists, so the rows go
                    // into that table. A SEQNUMBER already present there raises a primary-key
                    // error, which rolls the whole copy back.
                    conn.Execute(CreateCatalogSQL(nameTo));
                    conn.Execute(CopyCatalogSQL(nameFrom, nameTo));

                    // A non-empty result from the existence query is taken to mean the table
                    // exists.
                    var dt = conn.Execute(SQLCreater.ExistTableName(ToOptionTableName(nameFrom)));
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        dt = conn.Execute(SQLCreater.ExistTableName(ToOptionTableName(nameTo)));
                        if( dt != null && dt.Rows.Count > 0)
                        {
                            // An existing destination option table is dropped so the copied option
                            // rows are neither mixed with nor blocked by its rows.
                            conn.Execute("DROP TABLE [" + ToOptionTableName( nameTo) + "]");
                        }

                        conn.Execute(CreateOptionCatalogSQL(nameTo));
                        conn.Execute(CopyOptionSQL(nameFrom, nameTo));
                        // The destination assembly table is created only if missing; unlike the
                        // option table, it is not dropped first.
                        conn.Execute(CreateAssemblySQL(nameTo));
                        conn.Execute( CopyAssemblySQL( nameFrom, nameTo));
                    }

                    conn.CommitTransaction();
                    res = true;
                }
                catch (Exception)
                {
                    conn.RollbackTransaction();
                    return false;
                }
            }
            return res;
        }

        /// <summary>
        /// Renames the main table and, when an option table exists, the option and assembly tables,
        /// all in one transaction. If nameTo is already a table, ALTER TABLE fails and everything
        /// is rolled back.
        /// </summary>
        public bool RenameGroup(string nameFrom, string nameTo)
        {
            bool res = false;
            using (var conn = new DBConnection(DBFilePath, pooling: true))
            {
                try
                {
                    conn.BeginTransaction();
                    conn.Execute(RenameTableSQL(nameFrom, nameTo));

                    var dt = conn.Execute(SQLCreater.ExistTableName(ToOptionTableName(nameFrom)));
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // renameの時は新しいオプション名テーブルが存在したらDropする
                        dt = conn.Execute(SQLCreater.ExistTableName(ToOptionTableName(nameTo)));
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            conn.Execute("DROP TABLE [" + ToOptionTableName(nameTo) + "]");
                        }

                        conn.Execute(RenameTableSQL(ToOptionTableName(nameFrom), ToOptionTableName(nameTo)));
                        // The assembly table is renamed on the assumption that it exists whenever
                        // the option table does. If it is missing, the ALTER throws and the whole
                        // rename is rolled back, leaving the old names.
                        conn.Execute(RenameTableSQL(ToAssemblyTableName(nameFrom), ToAssemblyTableName(nameTo)));
                    }

                    conn.CommitTransaction();
                    res = true;
                }
                catch (Exception)
                {
                    conn.RollbackTransaction();
                    return false;
                }
            }

            return res;
        }

        /// <summary>
        /// Drops all three tables of the group together. If any of them is missing, its DROP fails
        /// and the drops already done are rolled back, so the group is removed whole or not at all.
        /// </summary>
        public bool RemoveGroup(string name)
        {
            bool res = false;
            using (var conn = new DBConnection(DBFilePath, pooling: true))
            {
                try
                {
                    conn.BeginTransaction();
                    conn.Execute("DROP TABLE [" + name + "]");
                    conn.Execute("DROP TABLE [" + ToOptionTableName(name) + "]");
                    conn.Execute("DROP TABLE [" + ToAssemblyTableName(name) + "]");
                    conn.CommitTransaction();
                    res = true;
                }
                catch (Exception)
                {
                    conn.RollbackTransaction();
                    return false;
                }
            }

            // VACUUM runs only after the transaction has committed and the connection has been
            // disposed, because SQLite refuses VACUUM inside an open transaction.
            if (res)
            {
                Vacuum();
            }
            return res;
        }

        /// <summary>
        /// Rebuilds the database file so pages freed by the dropped tables are released and the
        /// file shrinks.
        /// </summary>
        private void Vacuum()
        {
            using (var adapter = new DBConnectionAdapter(DBFilePath))
            {
                adapter.ExecuteNonQuery("VACUUM;");
            }
        }

        /// <summary>
        /// Converts every group from the older layout into the current one. The older layout kept
        /// drawing data in separate "_Shape" tables and linked options to their main item through a
        /// PARENT column. The current layout holds shape columns inline and keeps links in the
        /// "_Assembly" table. Groups that already have a Front column are only checked for
        /// companion tables. Each group is renamed to "Old_" plus its name before rebuilding. Old_
        /// tables left by an interrupted run are restored or dropped at the start of the next run.
        /// No BeginTransaction is called here.
        /// </summary>
        public void RegenerateTables()
        {
            // Becomes true once the database file has been copied aside, so after one successful
            // copy no further backup is attempted in this run.
            bool backUp = false;

            using (var conn = new DBConnection(DBFilePath, pooling: true))
            {
                // すべてのテーブル
                var tableDT = conn.Execute(SQLCreater.GetTableNameList());
                // Full table list, kept so later existence checks need no further queries. A
                // backup's name is removed from it once that backup is renamed back into place.
                var tableNames = tableDT.AsEnumerable().Select(r => r.Field<string>(0)).ToList();
                // カタログのみ
                var grps = GetGroupList(tableDT);
                // バックアップ済みテーブルは変換の必要ないので、情報更新対象から除外する。
                var backUpGroups = grps.Where(g => g.StartsWith("Old_")).ToList();
                // Old_ tables are never converted as groups. They serve below only as restore
                // sources or are deleted.
                grps.RemoveAll(g => backUpGroups.Contains(g));

                // 新方式で既に作成済みのバックアップテーブルがあれば、それを利用する
                backUpGroups.Sort();
                // Sort followed by Reverse puts names in descending order, so the first match
                // picked below is the one that sorts last.
                backUpGroups.Reverse();  // 新しいものから並べる

                // Each group is handled on its own: restore a leftover backup, delete the
                // remaining backups, then either top up the companion tables or rebuild the group.
                foreach ( var group in grps)
                {
                    // 終わったらバックアップ削除

                    #region 新方式で作成済みのバックアップ利用
                    // グループを含むバックアップテーブルを取得する。
                    var bks = backUpGroups.Where(g => g.EndsWith(group) && !grps.Any(o => o.Length > group.Length && g.EndsWith(o))).ToList();
                    // もっとも最近作成されたバックアップ
                    var bk = bks.FirstOrDefault();

                    // A backup belongs to a group when its name ends with the group name but not
                    // with a longer group name; with groups Relay and PowerRelay, Old_PowerRelay
                    // belongs only to PowerRelay. When a backup is found, the partly rebuilt group
                    // table is dropped and the backup renamed back, so the rebuild starts from the
                    // original data.
                    if ( ! string.IsNullOrEmpty(bk))
                    {
                        conn.Execute(DropTableSQL(group));
                        conn.Execute(RenameTableSQL(bk, group));
                        // Removing the restored name keeps the cleanup loop below from dropping
                        // the table that now holds the group.
                        tableNames.Remove(bk);
                    }
                    #endregion

                    #region カタログの本体テーブルの作成が失敗している場合の対応
                    // グループを含むすべてのバックアップテーブルを削除。
                    foreach ( var table in tableNames)
                    {
                        // Uses Contains rather than EndsWith, so Old_Relay_Options and
                        // Old_Relay_Shape left by an interrupted run are dropped along with
                        // Old_Relay. The longer-group check keeps Old_PowerRelay_Options out of
                        // Relay's cleanup.
                        if( table.StartsWith("Old_") && table.Contains(group) && !grps.Any(o => o.Length > group.Length && table.Contains(o)))
                        {
                            conn.Execute(DropTableSQL(table));
                        }
                    }
                    #endregion
                    // Column names of the group table, read from the table-info query's name
                    // field. They decide whether the table already has the current layout and
                    // which columns are carried over.
                    var fields = conn.Execute(SQLCreater.GetTableInfo(group)).AsEnumerable().Select(r => r.Field<string>(SQLCreater.TableInfoFields.name.ToString())).ToList();

                    var optName = ToOptionTableName(group);
                    bool optExist = tableNames.Contains(optName);

                    // 正面図のフィールドがあるものは新方式で作成済みと判定する
                    if ( fields.Any( f => f == CatalogFields.Front.ToString()))
                    {
                        // Reached only when the group table has a Front column, which marks the
                        // current layout. The comparison is case-sensitive, so a column spelled
                        // "front" sends the group through the full rebuild.
                        var assemName = ToAssemblyTableName(group);
                        if ( tableNames.Contains(assemName))
                        {
                            var assmFields = conn.Execute(SQLCreater.GetTableInfo(assemName));

                            // An assembly table with a SEQNUMBER column predates the
                            // Name/ItemNumber/IsOption layout. It is dropped and recreated empty,
                            // so its rows are not kept.
                            if( assmFields.AsEnumerable().Any( r => r.Field<string>(SQLCreater.TableInfoFields.name.ToString()) == CatalogFields.SEQNUMBER.ToString() ))
                            {
                                // IsOption開発前の残骸
                                conn.Execute(DropTableSQL(assemName));
                                conn.Execute(CreateAssemblySQL(group));
                            }
                        }
                        else
                        {
                            conn.Execute(CreateAssemblySQL(group));
                        }

                        // OptionTable がなければ作成
                        if (!optExist)
                        {
                            conn.Execute(CreateOptionCatalogSQL(group));
                        }

                        // Groups already in the current layout skip both the rebuild and the file
                        // backup.
                        continue;
                    }
                    // 変換する前に、DBファイルをバックアップしておく。
                    if (!backUp)
                    {
                        // Copies the database file before the first conversion. If the call
                        // returns false, backUp stays false and the copy is tried again for the
                        // next group that needs converting.
                        backUp = FileUtility.CreateBackupFile(DBFilePath, true, "(V1)");
                    }

                    //　カタログと形状テーブル名
                    var shapeName = group + ShapeTableNameSuffix;
                    //  原紙テーブルにリネーム
                    var oldGroupName = "Old_" + group;
                    var oldShapeName = "Old_" + shapeName;
                    // The original table becomes Old_<group>. If the run stops after this rename,
                    // the next run finds it as a backup at the top of the loop and restores it.
                    conn.Execute(RenameTableSQL(group, oldGroupName));

                    // 新カラムでテーブル作成
                    // Category追加
                    conn.Execute(CreateCatalogSQL(group));

                    // カタログテーブルのデータ更新
                    var columns = new List<string>();
                    columns.AddRange(fields);
                    // Old columns are inserted under the same names, so each must exist in the new
                    // layout or the INSERT fails. Obsolete is left out so new rows take its
                    // default of 0.
                    columns.Remove(CatalogFields.Obsolete.ToString());

                    // 形状テーブルにのみ存在する新カタログのカラム
                    bool shapeExist = tableNames.Contains(shapeName);
                    var shapeColumns = new List<string>();
                    if (shapeExist)
                    {
                        var newFields = Misc.EnumToStrings(typeof(CatalogFields)).ToList();
                        newFields.Remove(CatalogFields.Obsolete.ToString());
                        // Shape-table columns are carried over only when they are current catalog
                        // columns not already in the old main table, compared case-insensitively.
                        // This excludes the shape table's own SEQNUMBER, which serves as the join
                        // key.
                        shapeColumns.AddRange(conn.GetFieldNames(shapeName)
                            .Where(f => newFields.Contains(f, StringComparer.OrdinalIgnoreCase) && !columns.Contains(f, StringComparer.OrdinalIgnoreCase)));
                    }

                    // 通常の更新クエリだと　No の捉え方（String, Long)が異なるため、SQLのキャストでは更新ができない。
                    // テンポラリテーブル ->　ターゲットテーブル　に変更
                    var columnString = string.Join(",", columns.Concat(shapeColumns));

                    // いま作った（表示に出てくる）テーブルの順番
                    for (int i = 0; i < columns.Count; i++)
                    {
                        // Both joined tables have a SEQNUMBER column, so the source list qualifies
                        // the old main table's copy to keep the SELECT unambiguous. The match here
                        // is exact and case-sensitive.
                        if (columns[i] == CatalogFields.SEQNUMBER.ToString())
                        {
                            columns[i] = string.Format("{0}.{1}", oldGroupName, CatalogFields.SEQNUMBER);
                            break;
                        }
                    }
                    // Example: old fields SEQNUMBER, MAKER and CATALOGNO plus shape columns W and
                    // Front give the target list SEQNUMBER,MAKER,CATALOGNO,W,Front. The source
                    // list is
                    // Old_Relay.SEQNUMBER,MAKER,CATALOGNO,Old_Relay_Shape.W,Old_Relay_Shape.Front,
                    // paired by position.
                    var columnString2 = string.Join(",", columns.Concat(shapeColumns.Select(f => oldShapeName + "." + f)));
                    // テンポラルの順番
                    var stmt = "INSERT INTO " + group + "(" + columnString + ") SELECT " + columnString2 + " FROM " + oldGroupName;

                    // 形状テーブルが存在する時だけ、平面図、側面図を使って、値をいれてやる。
                    if (shapeExist)
                    {
                        // The shape table is renamed before the INSERT runs, because the source
                        // list and the join already refer to it as Old_<group>_Shape.
                        conn.Execute(RenameTableSQL(shapeName, oldShapeName));
                        // LEFT JOIN keeps main rows that have no shape row, and their shape
                        // columns are inserted as NULL.
                        stmt += string.Format(" LEFT JOIN {0} ON {1}.{2} = {3}.{4}", oldShapeName, oldGroupName, CatalogFields.SEQNUMBER, oldShapeName, CatalogFields.SEQNUMBER);
                    }
                    // update文の実行
                    conn.Execute(stmt);

                    // 基準にしたテーブルとシェイプを削除する。
                    conn.Execute(DropTableSQL(oldGroupName));
                    if ( shapeExist )
                    {
                        conn.Execute(DropTableSQL(oldShapeName));
                    }

                    //　オプション用の形状テーブル名
                    var optionShapeName = optName + ShapeTableNameSuffix;
                    // An older option table could also have its own shape table, named
                    // <group>_Options_Shape.
                    bool optOld = tableNames.Contains(optionShapeName);

                    // オプションテーブルを作成する
                    DataTable optTable = null;
                    if (optExist)
                    {
                        // リネームして退避
                        var oldOptionName = "Old_" + optName;
                        // リネームして退避
                        oldShapeName = "Old_" + optionShapeName;

                        // The old option table is renamed first, freeing its name for the new
                        // table created next.
                        conn.Execute(RenameTableSQL(optName, oldOptionName));

                        conn.Execute(CreateOptionCatalogSQL(group));

                        var optFields = new List<string>();
                        // Starts from every current option column except Obsolete and keeps only
                        // those found in the old option table or its shape table, so the INSERT
                        // names no column the old tables lack.
                        optFields.AddRange(Misc.EnumToStrings(typeof(CatalogOptionFields)));
                        optFields.Remove(CatalogOptionFields.Obsolete.ToString());

                        // 旧テーブルに存在するカラムのみを対象とする
                        var oldOptFields = conn.GetFieldNames(oldOptionName);
                        if (optOld)
                        {
                            // Read while the shape table still has its original name; it is
                            // renamed just before the INSERT.
                            oldOptFields.AddRange(conn.GetFieldNames(optionShapeName));
                        }
                        optFields.RemoveAll(f => !oldOptFields.Contains(f, StringComparer.OrdinalIgnoreCase));

                        var optColumn = string.Join(",", optFields);
                        for (int i = 0; i < optFields.Count; i++)
                        {
                            // Same qualification as for the main table: SEQNUMBER exists in both
                            // joined tables and must be taken from the old option table.
                            if (optFields[i] == CatalogOptionFields.SEQNUMBER.ToString())
                            {
                                optFields[i] = string.Format("{0}.{1}", oldOptionName, CatalogFields.SEQNUMBER);
                                break;
                            }
                        }

                        var optColumn2 = string.Join(",", optFields);
                       
                        var ops = "INSERT INTO " + optName + "(" + optColumn + ") SELECT " + optColumn2 + " FROM " + oldOptionName;

                        if (optOld)
                        {
                            conn.Execute(RenameTableSQL(optionShapeName, oldShapeName));
                            // Joined on SEQNUMBER, as for the main table. Options without a shape
                            // row get NULL shape values.
                            ops += string.Format(" LEFT JOIN {0} ON {1}.{2} = {3}.{4}", oldShapeName, oldOptionName, CatalogFields.SEQNUMBER, oldShapeName, CatalogFields.SEQNUMBER);
                        }
                        // update文の実行
                        conn.Execute(ops);

                        // データ取得
                        optTable = conn.Execute(string.Format("SELECT {0},{1} FROM {2}", "PARENT", CatalogFields.SEQNUMBER, oldOptionName));

                        // 基準にしたテーブルとシェイプを削除する。
                        conn.Execute(DropTableSQL(oldOptionName));
                        if (optOld)
                        {
                            conn.Execute(DropTableSQL(oldShapeName));
                        }
                    }
                    else
                    {
                        // A group without an option table gets an empty one, so every converted
                        // group ends up with both companion tables.
                        conn.Execute(CreateOptionCatalogSQL(group));
                    }

                    // Created empty whether or not options existed. IF NOT EXISTS keeps any
                    // assembly table that is already present.
                    conn.Execute(CreateAssemblySQL(group));

                    // optTable holds the PARENT and SEQNUMBER of every old option row, read before
                    // Old_<group>_Options was dropped. It stays null when the group had no option
                    // table, and then no assembly rows are derived.
                    if (optTable != null)
                    {
                        // オプションから　アセンブリテーブルを作成する。
                        var ids = new List<string>();
                        // Option rows are grouped by PARENT, read as a 64-bit integer. Each group
                        // becomes one assembly made of the parent main item and its options.
                        foreach( var g in optTable.AsEnumerable().GroupBy( r => r.Field<long>("PARENT")))
                        {
                            var cql = SQLSelectCatalog(group) + string.Format(" WHERE {0} = {1}", CatalogFields.SEQNUMBER, g.Key);
                            var dtc = conn.Execute(cql);
                            // A PARENT with no matching main row produces no assembly, and its
                            // options stay unlinked.
                            if (dtc.Rows.Count == 0)
                            {
                                continue;
                            }

                            // 同名チェック
                            var dr = dtc.AsEnumerable().First();
                            // The assembly is named after the parent's CATALOGNO.
                            string assm_id = dr.Field<string>(CatalogFields.CATALOGNO.ToString());
                            int incr = 0;
                            var wk = assm_id;
                            // Names must be unique because Name is part of the assembly key.
                            // Parents sharing CATALOGNO X become X, X_1 and X_2, in the order
                            // their groups are met. ids is reset for each catalog group, so the
                            // same name can recur in different groups.
                            while (ids.Contains(wk))
                            {
                                // すでに存在するアセンブリ名 -> _1　を付ける
                                ++incr;
                                wk = assm_id + "_" + incr.ToString();
                            }
                            ids.Add(wk);

                            // insert Into文
                            var ins = "INSERT INTO " + ToAssemblyTableName( group) + string.Format(" ({0}, {1}, {2}, {3})",
                                        CatalogAssemblyFields.Name, CatalogAssemblyFields.ItemNumber, CatalogAssemblyFields.IsOption, CatalogAssemblyFields.Count ) + " VALUES ";

                            // 主品の追加
                            var stmt_main = ins + string.Format("('{0}', {1}, {2}, {3})", EscapeSqlText(wk), g.Key, 0, 1);
                            // The main item row has ItemNumber set to the parent SEQNUMBER,
                            // IsOption 0 and Count 1.
                            conn.Execute(stmt_main);

                            foreach (var opt in g)
                            {
                                long seq = opt.Field<long>(CatalogFields.SEQNUMBER.ToString());
                                // Each option of the parent becomes a row under the same name,
                                // with IsOption 1, Count 1 and its own SEQNUMBER as ItemNumber.
                                var stmt_opt = ins + string.Format("('{0}', {1}, {2}, {3})", EscapeSqlText(wk), seq, 1, 1);
                                conn.Execute(stmt_opt);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so the text can sit inside a quoted SQL literal, turning A'B into
        /// A''B. A null input returns null.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The column list comes from the enum in declaration order, Obsolete included.
        /// </summary>
        private string CopyCatalogSQL(string srcTable, string dstTable)
        {
            var names = Misc.EnumToStrings(typeof(CatalogFields)).ToArray();
            return CopyTableSQL(names, srcTable, dstTable);
        }

        private string CopyOptionSQL(string srcGroup, string dstGroup)
        {
            var names = Misc.EnumToStrings(typeof(CatalogOptionFields)).ToArray();
            return CopyTableSQL(names, ToOptionTableName(srcGroup), ToOptionTableName(dstGroup));
        }

        private string CopyAssemblySQL(string srcGroup, string dstGroup)
        {
            var names = Misc.EnumToStrings(typeof(CatalogAssemblyFields)).ToArray();
            return CopyTableSQL(names, ToAssemblyTableName(srcGroup), ToAssemblyTableName(dstGroup));
        }

        /// <summary>
        /// Builds INSERT INTO [dst] SELECT &lt;fields&gt; FROM [src]. Table names are bracketed,
        /// while field names are emitted bare.
        /// </summary>
        private string CopyTableSQL(IEnumerable<string>fields, string srcGroup, string dstGroup)
        {
            return "INSERT INTO [" + dstGroup + "] SELECT " + string.Join(",", fields) + " FROM [" + srcGroup + "];";
        }

        /// <summary>
        /// Brackets let group names containing spaces or SQL keywords be used as identifiers.
        /// </summary>
        private string RenameTableSQL(string nameFrom, string nameTo)
        {
            return "ALTER TABLE [" + nameFrom + "] RENAME TO [" + nameTo + "]";
        }

        private string DropTableSQL( string name)
        {
            return "DROP TABLE [" + name + "]";
        }

        /// <summary>
        /// IF NOT EXISTS makes the statement a no-op for an existing table, which AddGroup,
        /// CopyGroup and RegenerateTables depend on. MAKER and CATALOGNO are NOT NULL, matching
        /// Import's rule that rows lacking either are skipped, and SEQNUMBER is the primary key.
        /// </summary>
        private static string CreateCatalogSQL(string tableName)
        {
            var sql = "CREATE TABLE IF NOT EXISTS '" + tableName + "' (" + string.Format("{0} INTEGER NOT NULL", CatalogFields.SEQNUMBER) + "," + string.Format("{0} TEXT, ", CatalogFields.Category) + string.Format("{0} TEXT NOT NULL, ", CatalogFields.MAKER) + string.Format("{0} TEXT NOT NULL, ", CatalogFields.CATALOGNO) + string.Format("{0} TEXT, ", CatalogFields.FAMILY) + string.Format("{0} TEXT, ", CatalogFields.CONTACT) + string.Format("{0} TEXT, ", CatalogFields.MODEL) + string.Format("{0} INTEGER, ", CatalogFields.COUNTA) + string.Format("{0} INTEGER, ", CatalogFields.COUNTB) + string.Format("{0} TEXT, ", CatalogFields.PINLIST) + string.Format("{0} TEXT, ", CatalogFields.MODEL2) + string.Format("{0} INTEGER, ", CatalogFields.COUNTA2) + string.Format("{0} INTEGER, ", CatalogFields.COUNTB2) + string.Format("{0} TEXT, ", CatalogFields.PINLIST2) + string.Format("{0} REAL, ", CatalogFields.HEIGHT) + string.Format("{0} REAL, ", CatalogFields.DEPTH) + string.Format("{0} REAL, ", CatalogFields.HOLEX) + string.Format("{0} REAL, ", CatalogFields.HOLEY) + string.Format("{0} REAL, ", CatalogFields.HOLER) + string.Format("{0} REAL, ", CatalogFields.HOLEW) + string.Format("{0} TEXT, ", CatalogFields.WIRENUMBER) + string.Format("{0} TEXT, ", CatalogFields.CABLECOLOR) + string.Format("{0} TEXT, ", CatalogFields.SIGNALNAME) + string.Format("{0} TEXT, ", CatalogFields.SPEC) + string.Format("{0} TEXT, ", CatalogFields.SPEC1) + string.Format("{0} TEXT, ", CatalogFields.SPEC2) + string.Format("{0} TEXT, ", CatalogFields.SPEC3) + string.Format("{0} TEXT, ", CatalogFields.SPEC4) + string.Format("{0} TEXT, ", CatalogFields.SPEC5) + string.Format("{0} TEXT, ", CatalogFields.userDef1) + string.Format("{0} TEXT, ", CatalogFields.userDef2) + string.Format("{0} TEXT, ", CatalogFields.userDef3) + string.Format("{0} TEXT, ", CatalogFields.userDef4) + string.Format("{0} TEXT, ", CatalogFields.userDef5) + string.Format("{0} TEXT, ", CatalogFields.userDef6) + string.Format("{0} TEXT, ", CatalogFields.userDef7) + string.Format("{0} TEXT, ", CatalogFields.userDef8) + string.Format("{0} TEXT, ", CatalogFields.userDef9) + string.Format("{0} TEXT, ", CatalogFields.userDef10) +
                    string.Format("{0} REAL, ", ProjectDBDef.CatalogShape.W) +
                    string.Format("{0} REAL, ", ProjectDBDef.CatalogShape.H) +
                    string.Format("{0} REAL, ", ProjectDBDef.CatalogShape.D) +
                    string.Format("{0} REAL, ", ProjectDBDef.CatalogShape.E) +                                             
                    string.Format("{0} TEXT, ", ProjectDBDef.CatalogShape.Front) +
                    string.Format("{0} TEXT, ", ProjectDBDef.CatalogShape.Right) +
                    string.Format("{0} TEXT, ", ProjectDBDef.CatalogShape.Left) +
                    string.Format("{0} TEXT, ", ProjectDBDef.CatalogShape.Top) +
                    string.Format("{0} BIT DEFAULT 0, ", CatalogFields.Obsolete) +
                    "PRIMARY KEY(SEQNUMBER));";
            return sql;
        }


        /// <summary>
        /// Same pattern for "&lt;group&gt;_Options": Required is a BIT column, and only the columns
        /// of CatalogOptionFields are created.
        /// </summary>
        private static string CreateOptionCatalogSQL(string group)
        {
            string tableName = ToOptionTableName(group);

            var sql = "CREATE TABLE IF NOT EXISTS '" + tableName + "' (" + string.Format("{0} INTEGER NOT NULL", CatalogOptionFields.SEQNUMBER) + "," + string.Format("{0} BIT,", CatalogOptionFields.Required) + string.Format("{0} TEXT, ", CatalogOptionFields.Category) + string.Format("{0} TEXT NOT NULL, ", CatalogOptionFields.MAKER) + string.Format("{0} TEXT NOT NULL, ", CatalogOptionFields.CATALOGNO) + string.Format("{0} REAL, ", CatalogOptionFields.HEIGHT) + string.Format("{0} REAL, ", CatalogOptionFields.DEPTH) + string.Format("{0} REAL, ", CatalogOptionFields.HOLEX) + string.Format("{0} REAL, ", CatalogOptionFields.HOLEY) + string.Format("{0} REAL, ", CatalogOptionFields.HOLER) + string.Format("{0} REAL, ", CatalogOptionFields.HOLEW) + string.Format("{0} TEXT, ", CatalogOptionFields.WIRENUMBER) + string.Format("{0} TEXT, ", CatalogOptionFields.CABLECOLOR) + string.Format("{0} TEXT, ", CatalogOptionFields.SIGNALNAME) + string.Format("{0} TEXT, ", CatalogOptionFields.SPEC) + string.Format("{0} TEXT, ", CatalogOptionFields.userDef1) + string.Format("{0} TEXT, ", CatalogOptionFields.userDef2) + string.Format("{0} TEXT, ", CatalogOptionFields.userDef3) + string.Format("{0} TEXT, ", CatalogOptionFields.userDef4) + string.Format("{0} TEXT, ", CatalogOptionFields.userDef5) + string.Format("{0} TEXT, ", CatalogOptionFields.userDef6) + string.Format("{0} TEXT, ", CatalogOptionFields.userDef7) + string.Format("{0} TEXT, ", CatalogOptionFields.userDef8) + string.Format("{0} TEXT, ", CatalogOptionFields.userDef9) + string.Format("{0} TEXT, ", CatalogOptionFields.userDef10) +
                    string.Format("{0} REAL, ", ProjectDBDef.CatalogShape.W) +
                    string.Format("{0} REAL, ", ProjectDBDef.CatalogShape.H) +
                    string.Format("{0} REAL, ", ProjectDBDef.CatalogShape.D) +
                    string.Format("{0} REAL, ", ProjectDBDef.CatalogShape.E) +
                    string.Format("{0} TEXT, ", ProjectDBDef.CatalogShape.Front) +
                    string.Format("{0} TEXT, ", ProjectDBDef.CatalogShape.Right) +
                    string.Format("{0} TEXT, ", ProjectDBDef.CatalogShape.Left) +
                    string.Format("{0} TEXT, ", ProjectDBDef.CatalogShape.Top) +
                    string.Format("{0} BIT  DEFAULT 0, ", CatalogOptionFields.Obsolete) +
                    "PRIMARY KEY(SEQNUMBER));";

            return sql;
        }

        /// <summary>
        /// The composite primary key lets one assembly name list the same item number once as a
        /// main item and once as an option. The columns themselves allow NULL.
        /// </summary>
        private static string CreateAssemblySQL(string group)
        {
            string tableName = ToAssemblyTableName(group);

            var sql = "CREATE TABLE IF NOT EXISTS '" + tableName + "'(" + string.Format("{0} TEXT,", CatalogAssemblyFields.Name) + string.Format("{0} INTEGER,", CatalogAssemblyFields.ItemNumber) + string.Format("{0} BIT,", CatalogAssemblyFields.IsOption) + string.Format("{0} INTEGER,", CatalogAssemblyFields.Count) + string.Format("{0} TEXT, ", CatalogAssemblyFields.Comment) +
                      string.Format("PRIMARY KEY({0},{1},{2}))", CatalogAssemblyFields.Name, CatalogAssemblyFields.ItemNumber, CatalogAssemblyFields.IsOption);

            return sql;
        }

        /// <summary>
        /// Selects the columns in enum order. ExportToSQLite runs it on a freshly created, empty
        /// table to get a DataTable shaped like the target, and RegenerateTables uses it to fetch a
        /// parent row.
        /// </summary>
        public static string SQLSelectCatalog(string groupName)
        {
            var fields = Misc.EnumToStrings(typeof(CatalogFields)).ToArray();
            return "SELECT " + string.Join(",", fields) + " FROM [" + groupName + "]";
        }

        public static string SQLSelectOption(string groupName)
        {
            var fields = Misc.EnumToStrings(typeof(CatalogOptionFields)).ToArray();
            return "SELECT "+ string.Join(",", fields) + " FROM [" + ToOptionTableName( groupName)  + "]";
        }

        public static string SQLSelectAssembly(string groupName)
        {
            var fields = Misc.EnumToStrings(typeof(CatalogAssemblyFields)).ToArray();
            return "SELECT " + string.Join(",", fields) + " FROM [" + ToAssemblyTableName(groupName) + "]";
        }

        /// <summary>
        /// Plain suffixing with no checks: Relay gives Relay_Options.
        /// </summary>
        public static string ToOptionTableName(string group)
        {
            return group + OptionTableNameSuffix;
        }

        public static string ToAssemblyTableName(string group)
        {
            return group + AssemblyTableNameSuffix;
        }

        /// <summary>
        /// Writes one group to a new SQLite file: any existing file at filePath is deleted, the
        /// three tables are created, and the rows of main, option and assem are inserted. There is
        /// no catch, so an exception reaches the caller before CommitTransaction.
        /// </summary>
        public static bool ExportToSQLite(string filePath, string group, DataTable main, DataTable option, DataTable assem)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            DBConnection.CreateFile(filePath);

            using (var conn = new DBConnection(filePath, pooling: true))
            using (var adapter = new DBConnectionAdapter(conn))
            {
                conn.BeginTransaction();

                adapter.Execute( CreateCatalogSQL(group));
                adapter.Execute( CreateOptionCatalogSQL(group));
                adapter.Execute( CreateAssemblySQL(group));
 
                // Querying the just-created, empty table yields a DataTable with the target's
                // columns. ImportRow then copies each source row's values into columns of the same
                // name and drops any source column the target lacks.
                var dt = adapter.Execute(SQLSelectCatalog(group));
                foreach (DataRow r in main.Rows)
                {
                    dt.ImportRow(r);
                }
                // ImportRow keeps each source row's state, so AcceptChanges followed by SetAdded
                // marks every row as Added. Update then issues an INSERT for each row, whereas
                // rows left Unchanged would be skipped.
                dt.AcceptChanges();
                foreach (var r in dt.AsEnumerable())
                {
                    r.SetAdded();
                }
                adapter.Update(dt);

                dt = adapter.Execute(SQLSelectOption(group));
                foreach (DataRow r in option.Rows)
                {
                    dt.ImportRow(r);
                }
                dt.AcceptChanges();
                foreach (var r in dt.AsEnumerable())
                {
                    r.SetAdded();
                }
                adapter.Update(dt);

                dt = adapter.Execute(SQLSelectAssembly(group));
                foreach (DataRow r in assem.Rows)
                {
                    dt.ImportRow(r);
                }
                dt.AcceptChanges();
                foreach (var r in dt.AsEnumerable())
                {
                    r.SetAdded();
                }
                adapter.Update(dt);

                conn.CommitTransaction();
            }
            return true;
        }

        /// <summary>
        /// Writes the assembly, option and main tables of one group to a new workbook, one sheet
        /// each, after deleting any existing file. The companion sheets' names end in (アセンブリ) and
        /// (付属品), the markers ImportFromExcel uses to route sheets back to their tables.
        /// </summary>
        public static bool ExportToExcel(string filePath, string group, DataTable main, DataTable option, DataTable assem)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            // Builds a values array one row taller than the table: row 0 holds header text from
            // ToHeaderText and row j+1 holds the ItemArray of table row j. A table with 2 rows and
            // 3 columns gives a 3 by 3 array.
            Func<DataTable, object[,]> conv = (tbl) =>
            {
                var values = new object[tbl.Rows.Count + 1, tbl.Columns.Count];
                for (int i = 0; i < tbl.Columns.Count; i++)
                {
                    values[0, i] = ToHeaderText(tbl.Columns[i].ColumnName);
                }
                for (int j = 0; j < tbl.Rows.Count; j++)
                {
                    object[] v = tbl.Rows[j].ItemArray;
                    for (int ix = 0; ix < v.Length; ix++)
                    {
                        values[j + 1, ix] = v[ix];
                    }
                }
                return values;
            };

            using (var app = new ComWrapper<Microsoft.Office.Interop.Excel.Application>(new Microsoft.Office.Interop.Excel.Application()))
            {
                using (var wb = app.ComObject.CreateDocument())
                {
                    using (var sheet = wb.CreateSheet(group + "(アセンブリ)"))
                    {
                        object[,] values = conv(assem);
                        // The whole array is written from A1 in a single SetValues call.
                        sheet.SetValues("A1", values);
                    }
                    using (var sheet = wb.CreateSheet(group + "(付属品)"))
                    {
                        object[,] values = conv(option);
                        sheet.SetValues("A1", values);
                    }

                    using (var sheet = wb.CreateSheet(group))
                    {
                        object[,] values = conv(main);
                        sheet.SetValues("A1", values);
                    }
                    app.SaveAsWithoutDialogs(wb, filePath);
                }
            }
            return true;
        }

        /// <summary>
        /// Reads every worksheet into a DataTable named after the sheet, keeping only the columns
        /// whose header text maps back to a catalog column name.
        /// </summary>
        public static DataSet LoadTablesFromExcel(string filePath)
        {
            var dataSet = new DataSet();

            using (var app = new ComWrapper<Microsoft.Office.Interop.Excel.Application>(new Microsoft.Office.Interop.Excel.Application()))
            {
                using (var wb = app.ComObject.OpenDocument(filePath))
                using (var wbComWrapper = new ComWrapper<Microsoft.Office.Interop.Excel.Sheets>(wb.ComObject.Sheets))
                {
                    // Excel's Sheets collection is 1-based, so the loop runs from 1 to Count.
                    for (int i = 1; i <= wbComWrapper.ComObject.Count; i++)
                    {
                        var wsComWrapper = new ComWrapper<ExcelSheet>(wbComWrapper.ComObject[i]);

                        var pair = wsComWrapper.GetMaxRowAndCol();
                        int maxTotalRowNum = pair.Item1;
                        int maxColNum = pair.Item2;
                        // Sheets with at most one row or one column are skipped, so a sheet
                        // holding only a header row is ignored. This also ensures Value below
                        // returns a 2-D array rather than a single cell's value.
                        if ( maxTotalRowNum <= 1 || maxColNum <= 1)
                        {
                            continue;
                        }

                        using (var range = wsComWrapper.GetRange("A1", maxTotalRowNum, maxColNum))
                        {
                            // Excel returns the range as a 1-based array, so row 1 is the header
                            // row and column indices start at 1.
                            object[,] values = range.ComObject.Value as object[,];
                            // 先頭行が列名を想定
                            int columnNum = values.GetLength(1);
                            var col = new Dictionary<int, string>();
                            for( int c =1; c <= columnNum; c++)
                            {
                                var headerText = string.Empty;
                                var v = values[1, c];
                                if ( v != null)
                                {
                                    headerText = v.ToString();
                                }
                                // A header that ToColumnName leaves unchanged has no dictionary
                                // entry, and its column is left out.
                                var columnName = ToColumnName(headerText);
                                // ヘッダテキストがカラム名に変換できない場合はインポート対象外
                                if ( columnName == headerText )
                                {
                                    continue;
                                }
                                // col maps each sheet column index to its catalog column name,
                                // e.g. {1: SEQNUMBER, 3: MAKER} when column 2's header is unknown.
                                col[c] = columnName;
                            }
                            // A sheet with no recognised headers adds no table.
                            if( col.Any())
                            {
                                var tbl = new DataTable( wsComWrapper.ComObject.Name);
                                foreach( var p in col)
                                {
                                    // Columns are added without a type, so DataTable's default
                                    // string type applies. Import later converts each value to the
                                    // destination column's type.
                                    tbl.Columns.Add(p.Value);
                                }
                                // Every row below the header is added, including rows whose cells
                                // are all empty.
                                for (int r=2; r <= values.GetLength(0); r++)
                                {
                                    var newRow = tbl.NewRow();
                                    foreach( var p in col)
                                    {
                                        newRow[p.Value] = values[r, p.Key];
                                    }
                                    tbl.Rows.Add(newRow);
                                }
                                dataSet.Tables.Add(tbl);
                            }
                        }
                    }
                }

            }

            return dataSet;
        }

        private class DataTableValueComparer : IEqualityComparer<object>
        {
            public bool Equals(object x, object y)
            {
                // 両方 null または空白の場合は同等とみなす
                var l = x == DBNull.Value ? null : x as object;
                var r = y == DBNull.Value ? null : y as object;
                if (l == r)
                {
                    return true;
                }
                if (l is string && r == null)
                {
                    return string.IsNullOrEmpty( l as string);
                }
                if (r is string && l == null)
                {
                    return string.IsNullOrEmpty(r as string);
                }
                if (l is string && r is string)
                {
                    if (string.IsNullOrEmpty(l as string) && string.IsNullOrEmpty(r as string))
                    {
                        return true;
                    }
                }
                return x == y;
            }

            public int GetHashCode(object obj)
            {
                // null の場合は 0を返す
                return (obj == null || obj == DBNull.Value) ? 0 : obj.GetHashCode();
            }
        }

        #region 進捗ステータス取得
        /// <summary>
        /// Receives a percentage from 0 to 100; returning false asks the running import to stop.
        /// </summary>
        public delegate bool SetProgressStatusDelegate(int pos);
        /// <summary>
        /// One static handler is shared by every import. While it is null, progress is not reported
        /// and imports cannot be cancelled.
        /// </summary>
        public static SetProgressStatusDelegate SetProgressStatus = null;
        #endregion

        /// <summary>
        /// Merges srcTable into dstTable over the columns both share, matched case-insensitively.
        /// Returns false only when SetProgressStatus cancels, and rows merged before the cancel
        /// stay in dstTable.
        /// </summary>
        public static bool Import(DataTable dstTable, DataTable srcTable)
        {
            Func<DataTable, List<string>> colNames = (tbl) =>
              {
                  var ret = new List<string>();
                  foreach (DataColumn c in tbl.Columns)
                  {
                      ret.Add(c.ColumnName);
                  }
                  return ret;
              };

            // カタログで共通するカラム名のリスト
            var commonColumnNames = colNames(dstTable).Intersect(colNames(srcTable), StringComparer.OrdinalIgnoreCase).ToList();

            // 作成するSeqNumber
            long seqNumber;

            // dstTable's SEQNUMBER column must be a non-null 64-bit integer, because Max and
            // Field<long> read it that way.
            var seqColumn = CatalogFields.SEQNUMBER.ToString();
            // Dstテーブルの最大SeqNumberを取得しておく
            seqNumber = 0;
            if (dstTable.Rows.Count > 0)
            {
                // New rows are numbered from the current maximum plus one. With existing numbers
                // 3, 7 and 10, the first added row gets 11 and the next 12; an empty dstTable
                // starts at 1.
                seqNumber = dstTable.AsEnumerable().Max(r => r.Field<long>(seqColumn));
            }
            // SEQNUMBERは　Max + 1の値になる
            seqNumber = seqNumber + 1;

            // 初期値を設定
            SetProgressStatus?.Invoke(0);
            var numberOfRecords = srcTable.Rows.Count;

            foreach (DataRow r in srcTable.AsEnumerable())
            {
                #region 進捗ステータス
                int pos = srcTable.Rows.IndexOf(r);
                // pos is zero-based, so for 4 rows the reported values are 0, 25, 50 and 75; this
                // loop never reports 100.
                if (SetProgressStatus?.Invoke(Convert.ToInt32(Math.Ceiling((double)(pos) / (double)numberOfRecords * 100))) == false)
                {
                    // キャンセルされたらfalseを返す
                    return false;
                }
                #endregion

                // 1レコード分の更新を行う。
                var nextRow = dstTable.NewRow();
                
                // isLoadingError drops the row on a missing key column or a failed conversion.
                // isImported records whether any value was stored.
                bool isLoadingError = false;
                bool isImported = false;

                // Intersect kept dstTable's spelling of each name. r[p] still finds the source
                // column because DataRow lookup by name falls back to a case-insensitive match.
                foreach (var p in commonColumnNames)
                {
                    // カタログの候補：対象カラムの型はわかっている。
                    var dstColumn = dstTable.Columns[p];
                    // ソース
                    var srcValue = r[p];

                    if (srcValue == null || srcValue == DBNull.Value)
                    {
                        // Empty values in other columns leave the new row's defaults in place. A
                        // row missing MAKER or CATALOGNO, the two NOT NULL text columns, is
                        // rejected as a whole.
                        if (string.Compare(p, CatalogFields.MAKER.ToString(), true) != 0 &&
                            string.Compare(p, CatalogFields.CATALOGNO.ToString(), true) != 0)
                        {
                            continue;
                        }
                        isLoadingError = true;
                        break;
                    }

                    // 格納時に変換できなかったらスキップする
                    try
                    {
                        // Convert.ChangeType turns, for example, the text "12" into a 64-bit
                        // integer for SEQNUMBER. Text that cannot be converted, such as "abc" for
                        // a REAL column, drops the whole row, not just that value.
                        nextRow[p] = Convert.ChangeType(srcValue, dstColumn.DataType);
                        isImported = true;
                    }
                    catch (Exception)
                    {
                        isLoadingError = true;
                        break;
                    }
                }

                if (isLoadingError)
                {
                    continue;
                }

                // Skipped when no shared column received a value, for example when the source
                // shares no columns with dstTable.
                if (!isImported)
                {
                    continue;
                }

                // 上位のテーブルに記録されているレコードならスキップ
                if (dstTable.AsEnumerable().Any(d => DataRowComparer.Default.Equals(nextRow, d)))
                {
                    // DataRowComparer compares every column, SEQNUMBER included, so only exact
                    // copies of an existing row are skipped. A row with the same data but another
                    // number goes on to the steps below.
                    continue;
                }

                // SEQを狙い撃ちする場合
                var seq = nextRow[seqColumn] == DBNull.Value ? 0 : nextRow.Field<long>(seqColumn);
                
                DataRow target = null;

                // A non-zero SEQNUMBER from the source selects an existing row to overwrite; zero
                // or a missing number always appends.
                if ( seq != 0)
                {
                    target = dstTable.AsEnumerable().FirstOrDefault(d => d.Field<long>(seqColumn) == seq);
                }
                // A source number that matches no row is not kept: the row is appended under the
                // next free number, so source 25 with a maximum of 10 becomes 11.
                if (target == null)
                {
                    // 存在していなければ新規作成
                    // 番号を設定する。
                    nextRow[seqColumn] = seqNumber;

                    // テーブルに追加
                    dstTable.Rows.Add(nextRow);
                    seqNumber++;
                }
                else
                {
                    // Overwrites every column of the matched row. Columns the source lacked take
                    // the new row's defaults.
                    target.ItemArray = nextRow.ItemArray;
                }
            }
            return true;
        }


        /// <summary>
        /// Merges assembly rows. Unlike Import, shared columns are matched case-sensitively, empty
        /// values are simply left out, rows are never renumbered, and an existing row is matched on
        /// the full key of ItemNumber, Name and IsOption.
        /// </summary>
        public static bool ImportAssembly(DataTable dstTable, DataTable srcTable)
        {
            Func<DataTable, List<string>> colNames = (tbl) =>
            {
                var ret = new List<string>();
                foreach (DataColumn c in tbl.Columns)
                {
                    ret.Add(c.ColumnName);
                }
                return ret;
            };

            // カタログで共通するカラム名のリスト
            var commonColumnNames = colNames(dstTable).Intersect(colNames(srcTable)).ToList();

            // 初期値を設定
            SetProgressStatus?.Invoke(0);

            var numberOfRecords = srcTable.Rows.Count;
            foreach (DataRow r in srcTable.AsEnumerable())
            {
                #region 進捗ステータス
                int pos = srcTable.Rows.IndexOf(r);
                // Same progress and cancel handling as in Import.
                if (SetProgressStatus?.Invoke(Convert.ToInt32(Math.Ceiling((double)(pos) / (double)numberOfRecords * 100))) == false)
                {
                    // キャンセルされたらfalseを返す
                    return false;
                }
                #endregion

                // 1レコード分の更新を行う。
                var nextRow = dstTable.NewRow();

                bool isLoadingError = false;

                foreach (var p in commonColumnNames)
                {
                    // カタログの候補：対象カラムの型はわかっている。
                    var dstColumn = dstTable.Columns[p];
                    // ソース
                    var srcValue = r[p];

                    // Empty source values leave the column at its default; no column is required
                    // here.
                    if (srcValue == null || srcValue == DBNull.Value)
                    {
                        continue;
                    }

                    // 格納時に変換できなかったらスキップする
                    try
                    {
                        // A long 1 from SQLite converts to true for IsOption, but the text "1"
                        // cannot be converted to a Boolean and drops the row.
                        nextRow[p] = Convert.ChangeType(srcValue, dstColumn.DataType);
                    }
                    catch (Exception)
                    {
                        isLoadingError = true;
                        break;
                    }
                }

                if (isLoadingError)
                {
                    continue;
                }

                // 上位のテーブルに記録されているレコードならスキップ
                if (dstTable.AsEnumerable().Any(d => DataRowComparer.Default.Equals(nextRow, d)))
                {
                    // Exact duplicates of an existing row, compared over all columns, are skipped.
                    continue;
                }

                // SEQと、アセンブリ名、オプション属性で指定する。
                var seq = nextRow[CatalogAssemblyFields.ItemNumber.ToString()] == DBNull.Value ? 0 : nextRow.Field<long>(CatalogAssemblyFields.ItemNumber.ToString());
                // Missing key values count as 0, empty text and false when matching.
                var name = nextRow[CatalogAssemblyFields.Name.ToString()] == DBNull.Value ? string.Empty : nextRow.Field<string>(CatalogAssemblyFields.Name.ToString());
                var isOpt = nextRow[CatalogAssemblyFields.IsOption.ToString()] == DBNull.Value ? false : nextRow.Field<bool>(CatalogAssemblyFields.IsOption.ToString());

                DataRow target = null;

                // Existing rows are read with Field<long>, Field<string> and Field<bool>, so
                // dstTable must hold these key columns with those types and no nulls in ItemNumber
                // or IsOption.
                target = dstTable.AsEnumerable().FirstOrDefault(d => 
                    d.Field<long>(CatalogAssemblyFields.ItemNumber.ToString()) == seq &&
                    d.Field<string>(CatalogAssemblyFields.Name.ToString()) == name &&
                    d.Field<bool>(CatalogAssemblyFields.IsOption.ToString()) == isOpt);

                // A new key combination is appended. A matching key has all its columns replaced,
                // including Comment and Count.
                if (target == null)
                {
                    // 存在していなければ新規作成
                    dstTable.Rows.Add(nextRow);
                }
                else
                {
                    target.ItemArray = nextRow.ItemArray;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads every sheet of the workbook and merges each into one of the three tables according
        /// to its name. Returns false when no sheet yields a table or when an import is cancelled;
        /// sheets merged earlier then stay merged.
        /// </summary>
        public static bool ImportFromExcel(string excelPath, DataTable mainTable, DataTable optionTable, DataTable assem)
        {
            var ds = CatalogManager.LoadTablesFromExcel(excelPath);
            if (ds.Tables.Count == 0)
            {
                return false;
            }

            foreach (DataTable dt in ds.Tables)
            {
                // Sheet names containing (付属品) go to the option table and those containing (アセンブリ)
                // to the assembly table, matching the markers ExportToExcel writes. Any other
                // sheet, whatever its name, is merged into the main table.
                if (dt.TableName.Contains("(付属品)"))
                {
                    try
                    {
                        // BeginLoadData suspends notifications, index maintenance and constraint
                        // checks during the merge. The finally block makes EndLoadData run even
                        // after a cancel or an exception, and EndLoadData is where constraint
                        // violations surface.
                        optionTable.BeginLoadData();
                        if (!Import(optionTable, dt))
                        {
                            return false;
                        }
                        // A continue inside the try still runs the finally block before the next
                        // sheet.
                        continue;
                    }
                    finally
                    {
                        optionTable.EndLoadData();
                    }
                }
                if (dt.TableName.Contains("(アセンブリ)"))
                {
                    try
                    {
                        // アセンブリテーブルは、アイテム番号が0の場合は本体を想定される。
                        // アイテム番号が本体が記録されていなくても、アセンブリに属しているものがあるため、そのまま記録する。
                        assem.BeginLoadData();
                        if (!ImportAssembly(assem, dt))
                        {
                            return false;
                        }
                        continue;
                    }
                    finally
                    {
                        assem.EndLoadData();
                    }
                }
                try
                {
                    mainTable.BeginLoadData();
                    if (!Import(mainTable, dt))
                    {
                        return false;
                    }
                }
                finally
                {
                    mainTable.EndLoadData();
                }
            }
            return true;
        }

        /// <summary>
        /// Loads every table of another SQLite file, then routes each by suffix: "_Options" tables
        /// to optionTable, "_Assembly" tables to assem, and every other table, including several
        /// groups or Old_ tables, into mainTable.
        /// </summary>
        public static bool ImportFromSQLite(string filePath, DataTable mainTable, DataTable optionTable, DataTable assem)
        {
            var ds = new DataSet();
            using (var conn = new DBConnection(filePath, pooling: true))
            {
                var tableNames = conn.Execute(SQLCreater.GetTableNameList()).AsEnumerable().Select(r => r.Field<String>(0)).ToList();
                foreach (var tableName in tableNames)
                {
                    // A ] in a table name is doubled so the bracketed identifier stays intact.
                    var dt = conn.Execute("SELECT * FROM [" + tableName.Replace("]", "]]") + "]");
                    dt.TableName = tableName;
                    ds.Tables.Add(dt);
                }
            }

            // The connection is already closed here, so merging works only on the copies held in
            // ds.
            foreach (DataTable dt in ds.Tables)
            {
                if ( dt.TableName.EndsWith(OptionTableNameSuffix))
                {
                    try
                    {
                        optionTable.BeginLoadData();
                        if (!Import(optionTable, dt))
                        {
                            return false;
                        }
                        continue;
                    }
                    finally
                    {
                        optionTable.EndLoadData();
                    }
                }
                if ( dt.TableName.EndsWith(AssemblyTableNameSuffix))
                {
                    try
                    {
                        // アセンブリテーブルは、アイテム番号が0の場合は本体を想定される。
                        // アイテム番号が本体が記録されていなくても、アセンブリに属しているものがあるため、そのまま記録する。
                        assem.BeginLoadData();
                        if (!ImportAssembly(assem, dt))
                        {
                            return false;
                        }
                        continue;
                    }
                    finally
                    {
                        assem.EndLoadData();
                    }
                }
                try
                {
                    mainTable.BeginLoadData();
                    if (!Import(mainTable, dt))
                    {
                        return false;
                    }
                }
                finally
                {
                    mainTable.EndLoadData();
                }
            }
            return true;
        }

        /// <summary>
        ///　アセンブリ名、ソース　を指定して、対応した　数量を取得する
        /// </summary>
        public static int GetCount(string group, string assm, bool isOption, long seqNum, DBConnection conn = null)
        {
            // Returns the Count of the assembly row keyed by assembly name, IsOption and
            // ItemNumber; an empty name or no matching row gives 0.
            if (string.IsNullOrEmpty(assm))
            {
                return 0;
            }

            var useConn = conn;
            bool disposeConn = false;
            // Without a connection, one is opened on SystemManager's catalog path rather than
            // DBFilePath and disposed in the finally block. A passed connection is left open for
            // the caller.
            if (useConn == null)
            {
                useConn = new DBConnection(SystemManager.Instance.CatalogDBPath, pooling: true);
                disposeConn = true;
            }

            try
            {
                // GetCount("Relay", "X", true, 12) queries Relay_Assembly for Name 'X', IsOption 1
                // and ItemNumber 12.
                string sql = string.Format("SELECT {0} FROM {1}{2} ", CatalogAssemblyFields.Count, group, AssemblyTableNameSuffix) +
                         string.Format("WHERE {0} = '{1}'", CatalogAssemblyFields.Name, EscapeSqlText(assm)) +
                         string.Format(" AND {0} = {1}", CatalogAssemblyFields.IsOption, isOption ? 1 : 0) +
                         string.Format(" AND {0} = {1}", CatalogAssemblyFields.ItemNumber, seqNum);

                var dt = useConn.Execute(sql);
                if (dt == null || dt.Rows.Count == 0)
                {
                    return 0;
                }
                var r = dt.AsEnumerable().First();
                // Count is read as a 64-bit integer and narrowed with Convert.ToInt32, which
                // throws OverflowException for values outside the int range.
                return System.Convert.ToInt32( r.Field<long>(CatalogAssemblyFields.Count.ToString()));
            }
            finally
            {
                if (disposeConn)
                {
                    useConn.Dispose();
                }

            }
        }


        /// <summary>
        /// Maps column names to the header text used in Excel. It covers every column of the three
        /// enums once, with option columns reusing the main-table entries of the same name. All
        /// header texts are distinct, so ToHeaderText and ToColumnName round-trip. A duplicate key
        /// would make the initializer throw during type initialization.
        /// </summary>
        private static Dictionary<string, string> ColumnHeaderTextDict = new Dictionary<string, string>()
        {
            {CatalogFields.SEQNUMBER.ToString() , "番号"},
            {CatalogFields.Category.ToString() ,  "種別"},
            {CatalogFields.MAKER.ToString()  ,  "製造元"},
            {CatalogFields.CATALOGNO.ToString()  ,  "型番"},
            {CatalogFields.FAMILY.ToString()  ,  "文字記号"},
            {CatalogFields.CONTACT.ToString()  ,  "接点情報"},
            {CatalogFields.MODEL.ToString()  ,  "型式"},
            {CatalogFields.COUNTA.ToString()  ,  "A接点数上限"},
            {CatalogFields.COUNTB.ToString()  ,  "B接点数上限"},
            {CatalogFields.PINLIST.ToString()  ,  "端子リスト"},
            {CatalogFields.MODEL2.ToString()  ,  "型式2"},
            {CatalogFields.COUNTA2.ToString()  ,  "A接点数上限2"},
            {CatalogFields.COUNTB2.ToString()  ,  "B接点数上限2"},
            {CatalogFields.PINLIST2.ToString()  ,  "端子リスト2"},
            {CatalogFields.HEIGHT.ToString()  ,  "レール/ダクト幅"},
            {CatalogFields.HOLEX.ToString()  ,  "取付穴X"},
            {CatalogFields.HOLEY.ToString()  ,  "取付穴Y"},
            {CatalogFields.HOLER.ToString()  ,  "取付穴直径"},
            {CatalogFields.HOLEW.ToString()  ,  "取付穴間隔"},
            {CatalogFields.SPEC.ToString()  ,  "定格"},
            {CatalogFields.SPEC1.ToString()  ,  "定格1"},
            {CatalogFields.SPEC2.ToString()  ,  "定格2"},
            {CatalogFields.SPEC3.ToString()  ,  "定格3"},
            {CatalogFields.SPEC4.ToString()  ,  "定格4"},
            {CatalogFields.SPEC5.ToString()  ,  "定格5"},
            {CatalogFields.userDef1.ToString()  ,  "ユーザ定義1"},
            {CatalogFields.userDef2.ToString()  ,  "ユーザ定義2"},
            {CatalogFields.userDef3.ToString()  ,  "ユーザ定義3"},
            {CatalogFields.userDef4.ToString()  ,  "ユーザ定義4"},
            {CatalogFields.userDef5.ToString()  ,  "ユーザ定義5"},
            {CatalogFields.userDef6.ToString()  ,  "ユーザ定義6"},
            {CatalogFields.userDef7.ToString()  ,  "ユーザ定義7"},
            {CatalogFields.userDef8.ToString()  ,  "ユーザ定義8"},
            {CatalogFields.userDef9.ToString()  ,  "ユーザ定義9"},
            {CatalogFields.userDef10.ToString()  ,  "ユーザ定義10"},
            {CatalogFields.WIRENUMBER.ToString()  ,  "芯数"},
            {CatalogFields.CABLECOLOR.ToString()  ,  "線色"},
            {CatalogFields.SIGNALNAME.ToString()  ,  "信号名"},
            {CatalogFields.DEPTH.ToString()  ,  "レール/ダクト厚み"},

            {CatalogOptionFields.Required.ToString()  ,  "必需品"},
            {CatalogFields.W.ToString()  ,  "幅"},
            {CatalogFields.H.ToString()  ,  "高さ"},
            {CatalogFields.D.ToString()  ,  "奥行き"},
            {CatalogFields.E.ToString()  ,  "埋込寸法"},
            {CatalogFields.Front.ToString()  ,  "正面図"},
            {CatalogFields.Right.ToString()  ,  "右側面図"},
            {CatalogFields.Left.ToString()  ,  "左側面図"},
            {CatalogFields.Top.ToString()  ,  "上面図"},
            {CatalogFields.Obsolete.ToString()  ,  "廃番"},

            {CatalogAssemblyFields.Name.ToString() , "アセンブリ名" },
            {CatalogAssemblyFields.ItemNumber.ToString() , "アイテム番号" },
            {CatalogAssemblyFields.IsOption.ToString() , "付属品" },
            {CatalogAssemblyFields.Comment.ToString() , "コメント" },
            {CatalogAssemblyFields.Count.ToString() , "数量" }
        };
    }
}
