/*
 * Compares a catalog table held in SQLite with incoming rows and writes the differences back.
 * LoadCurrentData reads the target table into a shared field, first creating the table from
 * another table's definition when it is missing. MergeData then reads the same table from a second
 * database, while MergeTables and MergeExcel take a DataTable; each fills AddedData and
 * ModifiedData. UpdateModifiedData, InsertAddedData or Update then write those two tables to the
 * target database inside a transaction. Rows are matched by SEQNUMBER when the tables have that
 * column, and otherwise by the MAKER and CATALOGNO pair.
 */
namespace EVNETO.Common.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Linq;
    using System.Text.RegularExpressions;

    using EVNETO.Common;
    using EVNETO.Common.IJEApp;
    using EVNETO.PageObject;

    /// <summary>
    /// データテーブルの差分データをマージする。
    /// </summary>
    public class DataTableMerger
    {
        #region コンストラクタ

        /// <summary>
        /// 対象DB、テーブルを指定してマージャを初期化する。
        /// </summary>
        /// <param name="targetDbPath"></param>
        /// <param name="table"></param>
        public DataTableMerger(string targetDbPath, string table)
        {
            // The table name is fixed here and used by every query. The loaded data stays null
            // until LoadCurrentData runs.
            this._targetDbPath = targetDbPath;
            this._targetData = null;
            this._table = table;
        }
        #endregion

        #region Public実装

        /// <summary>
        /// 更新行一覧
        /// </summary>
        public DataTable ModifiedData { get; private set; }

        /// <summary>
        /// 追加行一覧
        /// </summary>
        public DataTable AddedData { get; private set; }

        /// <summary>
        /// SQLiteから対象テーブルのデータを取得する。
        /// 存在しない場合は空のテーブルを生成する。
        /// </summary>
        /// <param name="errmsg">エラーメッセージ</param>
        /// <returns>
        /// 取得成功：true / 失敗：false
        /// </returns>
        public bool LoadCurrentData(ref string errmsg)
        {
            // Each public load, merge or write opens its own connection, which is disposed at the
            // end of its using block.
            using (SQLiteConnection conn = CreateConnection(_targetDbPath))
            {
                // An empty database counts as success but leaves the loaded data null, which makes
                // a later MergeData return true without computing anything.
                var alltables = QueryAllTableNames(conn);
                if (!alltables.Any())
                {
                    // テーブルがないので何もしなくてＯＫ。
                    return true;
                }

                // The table name must match a name read from the schema exactly.
                if (!alltables.Contains(_table))
                {
                    // 該当テーブルが存在しない場合、適当に取得できた別のテーブルの定義を元に
                    // 該当テーブルを生成する。
                    string refTable = alltables.First();
                    // The first listed table serves as the template; it must expose MAKER and
                    // CATALOGNO, or the database is rejected before anything is created.
                    if (!CheckTableKeys(conn, refTable))
                    {
                        errmsg = string.Format("テーブル中にキーとなるカラム {0}, {1} が存在しません。\nカタログDB以外のDBの可能性があります。", PkColumnMaker, PkColumnCatalogNo);
                        return false;
                    }

                    // The new table's CREATE statement is the template's with only the name
                    // replaced, so it gets the same columns and constraints but no rows.
                    if (!CreateTableByClone(conn, _table, refTable))
                    {
                        errmsg = "データ移行先となるテーブルの生成に失敗しました。\n適切なカタログDBでない可能性があります。";
                        return false;
                    }
                }

                // Reads every row of the target table, whether it was just created or already
                // existed.
                _targetData = QueryAllData(conn);
                // Clears any uniqueness on the key columns, so rows that share a MAKER or
                // CATALOGNO value can be held without a ConstraintException.
                _targetData.Columns[PkColumnMaker].Unique = false;
                _targetData.Columns[PkColumnCatalogNo].Unique = false;
            }

            // errmsg is cleared only on this path; the early return for an empty database leaves
            // it as passed in.
            errmsg = null;
            return true;
        }

        /// <summary>
        /// 別のDBからデータ取得して追加と更新の両データを生成する。
        /// </summary>
        /// <param name="mergeDbPath"></param>
        /// <param name="preserveCurrent"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public bool MergeData(string mergeDbPath, bool preserveCurrent, ref string errmsg)
        {
            // Without loaded data, or without both key columns, there is nothing to match against,
            // so the call succeeds and leaves AddedData and ModifiedData untouched.
            if (_targetData == null
                || !_targetData.Columns.Contains(PkColumnCatalogNo)
                || !_targetData.Columns.Contains(PkColumnMaker))
            {
                return true;
            }

            errmsg = null; // Set default value
            DataTable mergeData = null;
            using (SQLiteConnection conn = CreateConnection(mergeDbPath))
            {
                // If the merge database lacks the table, mergeData stays null and the call ends
                // successfully with nothing computed.
                if (IsExistsTable(conn, _table))
                {
                    mergeData = QueryAllData(conn);
                }
            }

            if (mergeData == null 
                || !mergeData.Columns.Contains(PkColumnCatalogNo) 
                || !mergeData.Columns.Contains(PkColumnMaker))
            {
                return true;
            }

            // As with the loaded data, rows with repeated key values must be importable.
            mergeData.Columns[PkColumnMaker].Unique = false;
            mergeData.Columns[PkColumnCatalogNo].Unique = false;

            var tmpTargetData = this._targetData.Copy();
            // SEQNUMBER matching is used when either side has that column; the MAKER and CATALOGNO
            // pair is used only when neither does.
            if (this._targetData.Columns.Contains(PkSeqNumber) || mergeData.Columns.Contains(PkSeqNumber))
            {
                // When only the target has SEQNUMBER, the merge rows get a new SEQNUMBER column
                // numbered after the target's largest value (target 1 to 10 gives 11, 12 and so
                // on). None of them then shares a number with a parseable target value, so they
                // can only become AddedData.
                if (this._targetData.Columns.Contains(PkSeqNumber) && !mergeData.Columns.Contains(PkSeqNumber))
                {
                    SetSequenceNumber(this._targetData, mergeData);
                }
                else if (!this._targetData.Columns.Contains(PkSeqNumber) && mergeData.Columns.Contains(PkSeqNumber))
                {
                    // A merge database that has SEQNUMBER while the target does not is treated as
                    // source and target being the wrong way round.
                    errmsg = "新旧バージョンが逆です";
                    return false;
                }

                Dictionary<string, DataRow> mergeDataRows = new Dictionary<string, DataRow>();

                tmpTargetData = mergeData.Clone();
                tmpTargetData.PrimaryKey = new DataColumn[0];

                // Builds a lookup from SEQNUMBER text to merge row; Dictionary.Add throws
                // ArgumentException if two merge rows share a SEQNUMBER.
                foreach (DataRow r in mergeData.Rows)
                {
                    string seqNumber = r[PkSeqNumber].ToString();
                    for (int i = 0; i < r.ItemArray.Count(); i++)
                    {
                        var item = r.ItemArray[i];
                        if (item == null)
                        {
                            r.ItemArray[i] = DBNull.Value;
                        }
                    }

                    mergeDataRows.Add(seqNumber, r);
                }

                // With preserveCurrent, ModifiedData is null and existing rows are never
                // overwritten. Otherwise both outputs start as empty clones of the target's
                // schema.
                this.ModifiedData = preserveCurrent ? null : this._targetData.Clone();
                this.AddedData = this._targetData.Clone();

                HashSet<string> targetDataSeqNumberKeys = new HashSet<string>();
                foreach (DataRow r in this._targetData.Rows)
                {
                    string seqNumber = r[PkSeqNumber].ToString();
                    // A target row whose SEQNUMBER appears in the merge data is replaced by that
                    // merge row, whatever its content.
                    if (this.ModifiedData != null && mergeDataRows.ContainsKey(seqNumber))
                    {
                        this.ModifiedData.ImportRow(mergeDataRows[seqNumber]);
                    }
                    targetDataSeqNumberKeys.Add(seqNumber);
                }

                // Drops merge rows that equal some target row in every shared column except
                // SEQNUMBER, then keeps only those whose SEQNUMBER is new to the target. Example:
                // target numbers {1,2} and merge rows 2 and 3 with new content; row 2 goes to
                // ModifiedData (when not preserving) and row 3 to AddedData.
                DataTable noDupData = GetNoDuplicateDataTable(mergeData, this._targetData);
                foreach (DataRow r in noDupData.Rows)
                {
                    string seqNumber = r[PkSeqNumber].ToString();
                    if (!targetDataSeqNumberKeys.Contains(seqNumber))
                    {
                        this.AddedData.ImportRow(r);
                    }
                }
            }
            else
            {
                // Here the key is the MAKER text plus the CATALOGNO text; a repeated pair in the
                // merge data makes Dictionary.Add throw.
                Dictionary<Tuple<string, string>, DataRow> mergeDataRows = new Dictionary<Tuple<string, string>, DataRow>();

                foreach (DataRow r in mergeData.Rows)
                {
                    Tuple<string, string> makerCStr = new Tuple<string, string>(r[PkColumnMaker].ToString(), r[PkColumnCatalogNo].ToString());
                    mergeDataRows.Add(makerCStr, r);
                }

                this.ModifiedData = preserveCurrent ? null : this._targetData.Clone();
                this.AddedData = this._targetData.Clone();

                HashSet<Tuple<string, string>> orgMkNoKeys = new HashSet<Tuple<string, string>>();
                foreach (DataRow r in this._targetData.Rows)
                {
                    Tuple<string, string> makerCStr = new Tuple<string, string>(r[PkColumnMaker].ToString(), r[PkColumnCatalogNo].ToString());
                    // Same replacement rule as the SEQNUMBER path, keyed by the pair.
                    if (this.ModifiedData != null && mergeDataRows.ContainsKey(makerCStr))
                    {
                        this.ModifiedData.ImportRow(mergeDataRows[makerCStr]);
                    }
                    orgMkNoKeys.Add(makerCStr);
                }

                // Unlike the SEQNUMBER path, no content comparison is done here; any pair absent
                // from the target is added.
                foreach (DataRow r in mergeData.Rows)
                {
                    Tuple<string, string> makerCStr = new Tuple<string, string>(r[PkColumnMaker].ToString(), r[PkColumnCatalogNo].ToString());
                    if (!orgMkNoKeys.Contains(makerCStr))
                    {
                        this.AddedData.ImportRow(r);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Excelファイルをマージする。
        /// 条件：typeと範囲指定が完了している。
        /// データ数量・形式チェックは完了している。
        /// ヘッダー行を除いたデータ数が0以上
        /// 更新元テーブルの主キーが (MAKER, CATALOGNO), id, seqnumber のどれかを持つ
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="mergeTable"></param>
        /// <param name="overWrite"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public bool MergeExcel(string basePath, DataTable mergeTable, bool overWrite, ref string errmsg)
        {
            // The base table comes from basePath, not from the constructor's path, but the table
            // name is the constructor's.
            DataTable baseTable = null;
            using (SQLiteConnection conn = CreateConnection(basePath))
            {
                if (IsExistsTable(conn, _table))
                {
                    baseTable = QueryAllData(conn);
                }
            }

            // A missing table gives a null base, which MergeTables treats as nothing to do.
            return MergeTables(baseTable, mergeTable, overWrite, ref errmsg);
        }

        /// <summary>
        /// データテーブルをマージする。
        /// 条件：typeと範囲指定が完了している。
        /// データ数量・形式チェックは完了している。
        /// ヘッダー行を除いたデータ数が0以上
        /// 更新元テーブルの主キーが (MAKER, CATALOGNO), id, seqnumber のどれかを持つ
        /// </summary>
        /// <param name="baseTable"></param>
        /// <param name="mergeTable"></param>
        /// <param name="overWrite"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        public bool MergeTables(DataTable baseTable, DataTable mergeTable, bool overWrite, ref string errmsg)
        {
            // A null table, or a base without SEQNUMBER, returns true and leaves AddedData and
            // ModifiedData as they were.
            if (baseTable == null || mergeTable == null || !baseTable.Columns.Contains(PkSeqNumber))
            {
                return true;
            }

            // Column cleanup runs before row cleanup and before the count check, so the count
            // covers only rows that survive both.
            CheckMergeColumns(mergeTable);
            CheckMergeRows(mergeTable);

            if (mergeTable.Rows.Count < 1)
            {
                errmsg = "インポートできるデータがありません。";
                return false;
            }

            // Fresh empty clones of the base schema replace the results of any earlier merge.
            ModifiedData = baseTable.Clone();
            AddedData = baseTable.Clone();

            // Non-numeric values in numeric columns become DBNull before comparison and import.
            FormatTable(mergeTable);

            // This check comes after CheckMergeColumns because that step can remove the key
            // columns.
            if (!mergeTable.Columns.Contains(PkColumnMaker) || !mergeTable.Columns.Contains(PkColumnCatalogNo))
            {
                errmsg = "製造元、または、型番の情報が不足しています。";
                return false;
            }

            var tableColums = baseTable.Columns;
            var importTableColums = mergeTable.Columns;

            // インポートするデータのSEQNUMBERを生成
            if (tableColums.Contains(PkSeqNumber) && !importTableColums.Contains(PkSeqNumber))
            {
                // As in MergeData, a merge table without SEQNUMBER gets one, numbered after the
                // base's highest value.
                SetSequenceNumber(baseTable, mergeTable);
            }

            if (tableColums.Contains(PkSeqNumber))
            {
                // SEQNUMBERをキーに情報を更新する
                Dictionary<string, DataRow> updataInfo = new Dictionary<string, DataRow>();

                // Input in which every row matches some base row on the compared columns ends
                // here, with both outputs empty.
                DataTable checkTable = GetNoDuplicateDataTable(mergeTable, baseTable);
                if (checkTable == null || checkTable.Rows.Count < 1)
                {
                    return true;
                }

                // nextNum becomes one past the highest integer SEQNUMBER in the base and merge
                // rows together; non-integer values are ignored. Example: base 1, 2, 5 and merge 5
                // and blank give 6.
                int nextNum = 1;
                foreach (DataRow row in baseTable.Rows.Cast<DataRow>().Concat(mergeTable.Rows.Cast<DataRow>()))
                {
                    int n;
                    if (int.TryParse(row[PkSeqNumber].ToString(), out n) && n >= nextNum)
                    {
                        nextNum = n + 1;
                    }
                }

                foreach (DataRow r in checkTable.Rows)
                {
                    string key = null;
                    key = r[PkSeqNumber].ToString();
                    // Blank or repeated SEQNUMBER values get fresh numbers, so every key is
                    // unique. Continuing the example, a second row keyed 5 is rewritten to 6 and
                    // the next free number becomes 7. When the base has no rows, checkTable is the
                    // merge table itself, so this renumbering writes into the caller's table.
                    if (string.IsNullOrWhiteSpace(key) || updataInfo.ContainsKey(key))
                    {
                        r[PkSeqNumber] = nextNum;
                        key = (nextNum++).ToString();
                    }
                    updataInfo.Add(key, r);
                }

                foreach (KeyValuePair<string, DataRow> updateData in updataInfo)
                {
                    bool findFlg = false;
                    // Searches the base for the same SEQNUMBER text; when a match is found,
                    // overWrite decides whether the row becomes an update or is dropped.
                    foreach (DataRow org in baseTable.Rows)
                    {
                        if (org[PkSeqNumber].ToString() == updateData.Key)
                        {
                            findFlg = true;
                            break;
                        }
                    }

                    if (findFlg)
                    {
                        if (overWrite)
                        {
                            ModifiedData.ImportRow(updateData.Value);
                        }
                    }
                    else
                    {
                        // Rows whose key is not in the base are added regardless of overWrite.
                        AddedData.ImportRow(updateData.Value);
                    }
                }
            }
            else if (tableColums.Contains(PkColumnMaker)
                    && tableColums.Contains(PkColumnCatalogNo)
                    && importTableColums.Contains(PkColumnMaker)
                    && importTableColums.Contains(PkColumnCatalogNo))
            {
                // SEQNUMBERが存在しない場合はMAKER、型番で更新
                Dictionary<Tuple<string, string>, DataRow> updataInfo = new Dictionary<Tuple<string, string>, DataRow>();

                // This path is keyed by the MAKER and CATALOGNO pair, with no renumbering and no
                // content deduplication; a repeated pair in the merge table makes Dictionary.Add
                // throw.
                foreach (DataRow r in mergeTable.Rows)
                {
                    Tuple<string, string> makerCStr = null;
                    makerCStr = new Tuple<string, string>(r[PkColumnMaker].ToString(), r[PkColumnCatalogNo].ToString());
                    updataInfo.Add(makerCStr, r);
                }

                foreach (KeyValuePair<Tuple<string, string>, DataRow> updateData in updataInfo)
                {
                    string maker = updateData.Key.Item1;
                    string catalog = updateData.Key.Item2;

                    bool findFlg = false;
                    foreach (DataRow org in baseTable.Rows)
                    {
                        if (org[PkColumnMaker].ToString() == maker
                            && org[PkColumnCatalogNo].ToString() == catalog)
                        {
                            findFlg = true;
                            break;
                        }
                    }

                    if (findFlg)
                    {
                        if (overWrite)
                        {
                            ModifiedData.ImportRow(updateData.Value);
                        }
                    }
                    else
                    {
                        AddedData.ImportRow(updateData.Value);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 更新対象行をUPDATEする。
        /// </summary>
        /// <returns></returns>
        public int UpdateModifiedData()
        {
            // Opens its own unpooled connection and transaction; if the update throws, the
            // transaction is disposed without Commit and rolls back.
            int count = 0;
            using (SQLiteConnection targetConn = CreateConnection(_targetDbPath))
            using (SQLiteTransaction tran = targetConn.BeginTransaction())
            {
                // The count is the number of statements executed, one per row of ModifiedData, not
                // the number of rows the database reports as changed.
                count = UpdateModifiedData(targetConn);
                tran.Commit();
            }

            return count;
        }

        /// <summary>
        /// 新規追加行をINSERTする。
        /// </summary>
        /// <returns></returns>
        public int InsertAddedData()
        {
            int count = 0;
            using (SQLiteConnection targetConn = CreateConnection(_targetDbPath))
            using (SQLiteTransaction tran = targetConn.BeginTransaction())
            {
                count = InsertAddedData(targetConn);
                tran.Commit();
            }

            return count;
        }

        /// <summary>
        /// 新旧行をマージしてUPDATEする。
        /// </summary>
        /// <returns></returns>
        public int Update()
        {
            // Updates and then inserts in a single transaction, so either both are committed or,
            // on an exception, neither is.
            int count = 0;
            using (SQLiteConnection targetConn = CreateConnection(_targetDbPath))
            using (SQLiteTransaction tran = targetConn.BeginTransaction())
            {
                count += UpdateModifiedData(targetConn);
                count += InsertAddedData(targetConn);

                tran.Commit();
            }

            return count;
        }

        /// <summary>
        /// 更新対象行を指定SQLiteコネクションでUPDATEする。
        /// SQLiteConnectionはParameterが追加されるのでコネクション共有しない。
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public int UpdateModifiedData(SQLiteConnection conn)
        {
            // Null ModifiedData (the preserveCurrent case) or an empty one writes nothing.
            if(ModifiedData == null || ModifiedData.Rows.Count <= 0)
            {
                return 0;
            }

            List<string> paramKeys = new List<string>();
            List<string> sqlColms = new List<string>();
            List<int> errColmIndex = new List<int>();
            string seqParamKey = null;
            string makerParamKey = null;
            string catalogParamKey = null;
            foreach (DataColumn col in ModifiedData.Columns)
            {
                // Every column gets a parameter named after its position, including the key
                // columns left out of SET, so @pN always refers to row[N] when ExecuteNonQuery
                // binds values by index.
                string paramKey = "@p" + paramKeys.Count;
                paramKeys.Add(paramKey);
                string formatColName = col.ColumnName.ToUpper();
                // Names are upper-cased before the comparison, so a key column with a lower-case
                // name still supplies the WHERE parameter.
                if (formatColName == PkSeqNumber)
                {
                    seqParamKey = paramKey;
                }
                else if (formatColName == PkColumnMaker)
                {
                    makerParamKey = paramKey;
                }
                else if (formatColName == PkColumnCatalogNo)
                {
                    catalogParamKey = paramKey;
                }

                // SEQNUMBER, MAKER and CATALOGNO are never assigned in SET; they only identify the
                // row.
                if (ModifiedData.Columns.Contains(PkSeqNumber)
                    && formatColName == PkSeqNumber)
                {
                    continue;
                }

                if (formatColName == PkColumnMaker||
                    formatColName == PkColumnCatalogNo)
                {
                    continue;
                }

                if (string.IsNullOrEmpty(formatColName))
                {
                    var index = ModifiedData.Columns.IndexOf(col);
                    errColmIndex.Add(index);
                }

                sqlColms.Add(string.Format("{0} = {1}", QuoteIdentifier(col.ColumnName), paramKey));
            }

            foreach (var errIndex in errColmIndex)
            {
                ModifiedData.Columns.RemoveAt(errIndex);
            }

            string sql = "";
            // Example with columns SEQNUMBER, MAKER, CATALOGNO and NAME: the statement is UPDATE t
            // SET "NAME" = @p3 WHERE SEQNUMBER = @p0.
            if (ModifiedData.Columns.Contains(PkSeqNumber))
            {
                sql = string.Format("UPDATE {0} SET {1} WHERE SEQNUMBER = {2}", _table, string.Join(",", sqlColms), seqParamKey);
            }
            else
            {
                // Without SEQNUMBER, the row is located by the MAKER and CATALOGNO pair; the table
                // name is inserted unquoted, while the SET columns are quoted.
                sql = string.Format("UPDATE {0} SET {1} WHERE MAKER = {2} AND CATALOGNO = {3}", _table, string.Join(",", sqlColms), makerParamKey, catalogParamKey);
            }

            int count = ExecuteNonQuery(conn, sql, paramKeys, ModifiedData.Rows);

            return count;
        }

        /// <summary>
        /// 新規追加行を指定SQLiteコネクションでINSERTする。
        /// SQLiteConnectionはParameterが追加されるのでコネクション共有しない。
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public int InsertAddedData(SQLiteConnection conn)
        {
            // Null or empty AddedData writes nothing.
            if (AddedData == null || AddedData.Rows.Count <= 0)
            {
                return 0;
            }

            List<string> paramKeys = new List<string>();
            List<string> sqlColms = new List<string>();
            List<DataColumn> errColmns = new List<DataColumn>();
            foreach (DataColumn col in AddedData.Columns)
            {
                string formatColName = col.ColumnName.ToUpper();
                // Columns with an empty name get no parameter and are removed from AddedData
                // afterwards, so the remaining columns line up by position with @p0, @p1 and so
                // on.
                if (string.IsNullOrEmpty(formatColName))
                {
                    errColmns.Add(col);
                    continue;
                }
                paramKeys.Add("@p" + paramKeys.Count);
                sqlColms.Add(QuoteIdentifier(col.ColumnName));
            }

            // Removal waits until after the loop because changing Columns inside its own foreach
            // would throw.
            foreach (DataColumn col in errColmns)
            {
                AddedData.Columns.Remove(col);
            }

            // Example with columns SEQNUMBER, MAKER and NAME: INSERT INTO t
            // ("SEQNUMBER","MAKER","NAME") VALUES (@p0,@p1,@p2).
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", _table, string.Join(",", sqlColms), string.Join(",", paramKeys));
            // Making SEQNUMBER the primary key requires its values to be unique and non-null in
            // AddedData before any row is written.
            AddedData.PrimaryKey = new DataColumn[] { AddedData.Columns[PkSeqNumber] };

            int count = ExecuteNonQuery(conn, sql, paramKeys, AddedData.Rows);

            return count;
        }

        /// <summary>
        /// 登録予定データのフォーマットを整形する。
        /// </summary>
        /// <param name="table"></param>
        public void FormatTable(DataTable table)
        {
            // Columns expected to hold numbers; names containing COUNT are parsed as int, the
            // others as double.
            HashSet<string> intColums = new HashSet<string>
            {
                "COUNTA", "COUNTB", "COUNTA2", "COUNTB2", "HEIGHT",
                "HOLEX", "HOLEY", "HOLER", "HOLEW"
            };

            // Columns absent from the table are skipped for each row; parsing uses the current
            // culture.
            foreach (DataRow row in table.Rows)
            {
                foreach (var c in intColums)
                {
                    if (!table.Columns.Contains(c))
                    {
                        continue;
                    }

                    // Example: "12.5" in COUNTA fails int parsing and becomes DBNull, while "12.5"
                    // in HOLEX stays; empty text becomes DBNull in both.
                    if (c.IndexOf("COUNT") >= 0)
                    {
                        int n = 0;
                        if (!int.TryParse(row[c].ToString(), out n))
                        {
                            row[c] = DBNull.Value;
                        }
                    }
                    else
                    {
                        double n = 0;
                        if (!double.TryParse(row[c].ToString(), out n))
                        {
                            row[c] = DBNull.Value;
                        }
                    }
                }
            }
        }

        #endregion

        #region 静的メソッド

        /// <summary>
        /// 取り込みファイルのカラム名を、SQLiteと同じ形式にしてチェックする。
        /// </summary>
        /// <param name="table">チェック対象</param>
        public static void CheckMergeColumns(DataTable table)
        {
            // ImportDialogがForceImportパターンで動いた時と同じ動作が欲しい。
            List<DataColumn> errColumns = new List<DataColumn>();
            // A column is dropped when TranslateColumnsName and FormatColumnsName return the same
            // text for its name; the others stay, with their names unchanged.
            foreach (DataColumn col in table.Columns)
            {
                // ForceImportパターン
                string readName = AttributeKey.TranslateColumnsName(col.ColumnName);
                string target = AttributeKey.FormatColumnsName(col.ColumnName);
                if (readName == target)
                {
                    errColumns.Add(col);
                }
            }

            // Removal waits until after the loop, since the collection cannot change while it is
            // enumerated.
            foreach (DataColumn col in errColumns)
            {
                table.Columns.Remove(col);
            }
        }

        /// <summary>
        /// 行の不正チェックをする
        /// 削除行除外、製造元・型番設定済み、他が全部空ではない、PARENTはみない
        /// </summary>
        /// <param name="table"></param>
        public static void CheckMergeRows(DataTable table)
        {
            // Without both key columns, no row is checked or removed.
            if (!table.Columns.Contains(PkColumnMaker) || !table.Columns.Contains(PkColumnCatalogNo))
            {
                return;
            }

            List<DataRow> errRows = new List<DataRow>();
            foreach (DataRow row in table.Rows)
            {
                // RowState is tested first because reading the values of a Deleted row throws.
                // Rows whose MAKER or CATALOGNO text is empty are removed; a DBNull value gives
                // empty text.
                if(row.RowState == DataRowState.Deleted
                    || string.IsNullOrEmpty(row[PkColumnMaker].ToString())
                    || string.IsNullOrEmpty(row[PkColumnCatalogNo].ToString()))
                {
                    errRows.Add(row);
                    continue;
                }

                // A row is kept when any column other than SEQNUMBER and PARENT has non-empty
                // text.
                bool hasOtherValue = false;
                foreach (DataColumn col in table.Columns)
                {
                    if (col.ColumnName == PkSeqNumber
                        || col.ColumnName == "PARENT")
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(row[col.ColumnName].ToString()))
                    {
                        hasOtherValue = true;
                        break;
                    }
                }

                if (!hasOtherValue)
                {
                    errRows.Add(row);
                }
            }

            foreach(DataRow row in errRows)
            {
                table.Rows.Remove(row);
            }
        }

        /// <summary>
        /// SQLiteとのコネクションを生成。
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static SQLiteConnection CreateConnection(string path)
        {
            // Pooling is off, so each call opens a fresh connection, which the caller must
            // dispose.
            string connString = string.Format("Data Source={0};version=3;Pooling=False;", path);
            var conn = new SQLiteConnection(connString);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// データベース内のテーブル一覧取得
        /// （システムテーブルは除外）
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static IEnumerable<string> QueryAllTableNames(SQLiteConnection conn)
        {
            DataTable ret = new DataTable();
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // Returns every schema entry of type table, with no filtering by name.
                cmd.CommandText = "SELECT tbl_name FROM SQLITE_MASTER WHERE type='table'";
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                {
                    cmd.Connection = conn;
                    adapter.Fill(ret);
                }
            }
            // The projection runs lazily over the already filled table, so enumerating it later
            // does not need the connection.
            return ret.AsEnumerable().Select(row => row.Field<string>("tbl_name"));
        }
        #endregion

        #region Private Section

        #region 静的プロパティ

        /// <summary>
        /// PKカラムSeqNumber
        /// </summary>
        public const string PkSeqNumber = "SEQNUMBER";

        /// <summary>
        /// PKカラムaMaker
        /// </summary>
        public const string PkColumnMaker = "MAKER";

        /// <summary>
        /// PKカラムbCatalogNo
        /// </summary>
        public const string PkColumnCatalogNo = "CATALOGNO";

        /// <summary>
        /// Group 1 is CREATE TABLE plus the name up to the first opening parenthesis; group 2 is
        /// everything from that parenthesis to the end, across line breaks.
        /// </summary>
        private static readonly Regex regexCreateTableSql = new Regex(@"^(CREATE\s+TABLE[^(]+)(\(.+$)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        #endregion

        #region フィールド

        private readonly string _targetDbPath;
        /// <summary>
        /// Set by LoadCurrentData and read by MergeData; it stays null until a load finds at least
        /// one table.
        /// </summary>
        private DataTable _targetData;
        private readonly string _table;

        #endregion

        #region 非公開静的メソッド

        /// <summary>
        /// 列名をSQLiteの識別子として引用符で囲む。
        /// </summary>
        /// <param name="name">列名</param>
        /// <returns>引用符付きの識別子</returns>
        private static string QuoteIdentifier(string name)
        {
            // Embedded double quotes are doubled; for example a"b becomes "a""b".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// 指定したテーブルにデータを登録/更新する。
        /// </summary>
        /// <remarks>
        /// ・パラメータ名は列名と同一とする。
        /// ・更新ラインの対象列と同名のパラメータを作っておく。
        /// ・SEQNUMBERをキー列とする想定。
        /// </remarks>
        /// <param name="conn">
        /// 更新対象のコネクション。
        /// </param>
        /// <param name="sql">
        /// パラメータの指定されたINSERT/UPDATE文。
        /// </param>
        /// <param name="keys">
        /// ロウからの取得順に並んだ列名。0:append/1:update列情報の順に、パラメータ列名と対応している。
        /// </param>
        /// <param name="rows">
        /// 新規登録・更新対象のロウ
        /// </param>
        /// <returns>
        /// 処理した行数。
        /// </returns>
        static int ExecuteNonQuery(SQLiteConnection conn, string sql, IEnumerable<string> keys, DataRowCollection rows)
        {
            // result counts statements executed, one per row.
            int result = 0;
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;

                foreach (DataRow row in rows)
                {
                    int iClm = 0;
                    // Binds by position: the k-th parameter name takes the row's k-th column
                    // value, so keys must be listed in column order.
                    foreach (string k in keys)
                    {
                        cmd.Parameters.AddWithValue(k, row[iClm]);
                        ++iClm;
                    }
                    cmd.ExecuteNonQuery();
                    ++result;
                }
            }
            return result;
        }

        /// <summary>
        /// テーブルの存在チェック
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        static bool IsExistsTable(SQLiteConnection conn, string table)
        {
            bool result = false;
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // 指定したテーブル名が存在するかどうか
                cmd.CommandText = "SELECT 'X' FROM SQLITE_MASTER WHERE type='table' AND tbl_name = @table";
                // This query takes the table name as a parameter, while the key checks below
                // format it into the SQL text.
                cmd.Parameters.AddWithValue("@table", table);
                var obj = cmd.ExecuteScalar();
                // ExecuteScalar returns null when no row matches, so any non-null result means the
                // table exists.
                result = (obj != null); // 成立したらtableは存在する
            }
            return result;
        }

        /// <summary>
        /// テーブルにIJEカタログDB用のキーが存在するかどうか
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        static bool CheckTableKeys(SQLiteConnection conn, string table)
        {
            // A query naming both columns fails when either column is missing, and the catch turns
            // that failure into false.
            string sql = string.Format("SELECT {0}, {1} FROM {2} LIMIT 1", PkColumnMaker, PkColumnCatalogNo, table);
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Warn("テーブルのキーチェック時のSQLエラー", ex);
                return false; // エラーになったらカラムが無い
            }
            return true;
        }
        /// <summary>
        /// テーブルにIJEカタログDB用のIDキーが存在するかどうか
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        static bool CheckTableIdKeys(SQLiteConnection conn, string table)
        {
            // The same test as above, for the SEQNUMBER column alone.
            string sql = string.Format("SELECT {0} FROM " + table + " LIMIT 1", PkSeqNumber);
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Warn("テーブルのキーチェック時のSQLエラー", ex);
                return false; // エラーになったらカラムが無い
            }
            return true;
        }

        /// <summary>
        /// テーブル定義文を複製先のテーブル名で作り替える。
        /// </summary>
        /// <param name="templateSql">テーブル定義文</param>
        /// <param name="replaceTable">テーブル名</param>
        /// <returns>再定義された定義文</returns>
        static string ReplaceCreateSql(string templateSql, string replaceTable)
        {
            // Example: "CREATE TABLE Foo (A, B)" with Bar gives "CREATE TABLE [Bar] (A, B)"; text
            // without an opening parenthesis does not match and yields null.
            var m = regexCreateTableSql.Match(templateSql);
            if (!m.Success)
            {
                return null;
            }

            return string.Format("CREATE TABLE [{0}] {1}", replaceTable, m.Groups[2].Value);
        }

        /// <summary>
        /// 指定した参照テーブルと同じ定義でテーブルを作る
        /// </summary>
        /// <param name="conn">操作対象のコネクション</param>
        /// <param name="targetTable">参照テーブルで作成するテーブル名</param>
        /// <param name="refTable">参照テーブル名</param>
        static bool CreateTableByClone(SQLiteConnection conn, string targetTable, string refTable)
        {
            // テーブル定義を取得する
            string templateSql = null;
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // Reads the stored CREATE statement of the reference table.
                cmd.CommandText = "SELECT sql FROM SQLITE_MASTER WHERE type = 'table' AND tbl_name = @table";
                cmd.Parameters.AddWithValue("@table", refTable);
                var obj = cmd.ExecuteScalar();
                templateSql = (obj != null ? obj.ToString() : null);
            }

            // A missing schema row for the reference table means there is nothing to clone.
            if (templateSql == null)
            {
                return false;
            }

            // テーブル定義の置換
            string sql = ReplaceCreateSql(templateSql, targetTable);
            if (sql == null)
            {
                return false;
            }

            // テーブル作成
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                // The statement runs on the caller's connection; if the name already exists,
                // ExecuteNonQuery throws.
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
            return true;
        }

        #endregion

        #region 非公開メソッド

        /// <summary>
        /// 登録するテーブルのカラムが登録先のテーブルに存在するかチェックする
        /// </summary>
        /// <param name="targetTable">登録先のテーブル</param>
        /// <param name="mergeTable">登録するテーブル</param>
        static bool CheckColumns(DataTable targetTable, DataTable mergeTable, ref string errmsg)
        {
            // targetTableの情報を取っておく
            HashSet<string> targetTableColumns = new HashSet<string>();
            // Names are compared case-sensitively through the HashSet's default comparer.
            foreach (DataColumn col in targetTable.Columns)
            {
                targetTableColumns.Add(col.ColumnName);
            }

            // targetTableに存在しないカラム名を探す
            var errorClomns = (from col in mergeTable.Columns.Cast<DataColumn>()
                               select col.ColumnName)
                        .Where(cname => !targetTableColumns.Contains(cname));
            // errorClomns is a lazy query, evaluated again by string.Join.
            if (!errorClomns.Any())
            {
                errmsg = null;
                return true;
            }

            // The message lists, comma-separated, every merge column the target lacks.
            errmsg = "インポートするDBに不足しているカラムがあります。\n新旧バージョンが逆、あるいは対象外のテーブルが存在する可能性があります。\n\n不足しているカラム : \n" + string.Join(",", errorClomns);

            return false;
        }

        /// <summary>
        /// インポートしたデータの連番を、マージ先のDBでの次の連番個別に設定する
        /// </summary>
        /// <param name="hasNumTable">登録されている項目</param>
        /// <param name="setNumTable">インポート項目</param>
        private void SetSequenceNumber(DataTable hasNumTable, DataTable setNumTable)
        {
            int nextNum = 0;
            HashSet<int> numList = new HashSet<int>();
            foreach (DataRow r in hasNumTable.Rows)
            {
                int numValue = 0;
                // Values that are not integers are skipped when finding the highest number.
                if (!int.TryParse(r[PkSeqNumber].ToString(), out numValue))
                {
                    continue;
                }

                numList.Add(numValue);
            }

            // Example: existing values 3, 7 and "x" give nextNum 8; a table with no parseable
            // values gives 1.
            nextNum = numList.Count > 0 ? numList.Max() + 1: 1;

            // Adding the column throws if setNumTable already has SEQNUMBER; both callers call
            // this only when it is missing.
            setNumTable.Columns.Add(PkSeqNumber, typeof(int));
            foreach (DataRow r in setNumTable.Rows)
            {
                r[PkSeqNumber] = nextNum;
                nextNum += 1;
            }
        }


        /// <summary>
        /// 新旧データテーブルを比較して、新規登録対象のみのデータテーブルを返却する
        /// </summary>
        /// <param name="checkTable"></param>
        /// <param name="compareTable"></param>
        /// <returns></returns>
        private DataTable GetNoDuplicateDataTable(DataTable checkTable, DataTable compareTable)
        {
            // With no rows to compare against, the same table instance is returned rather than a
            // copy, so changes to the result change checkTable.
            if (compareTable.Rows.Count < 1)
            {
                return checkTable;
            }

            DataTable reuslt = checkTable.Clone();
            foreach (DataRow cRow in checkTable.Rows)
            {
                bool isLike = true;
                foreach (DataRow cmpRow in compareTable.Rows)
                {
                    isLike = true;
                    foreach (DataColumn col in compareTable.Columns)
                    {
                        // Only columns of compareTable that also exist in checkTable are compared,
                        // as text, and SEQNUMBER is ignored.
                        if (col.ColumnName == PkSeqNumber
                            || !checkTable.Columns.Contains(col.ColumnName))
                        {
                            continue;
                        }

                        if (cmpRow[col.ColumnName].ToString() != cRow[col.ColumnName].ToString())
                        {
                            isLike = false;
                            break;
                        }
                    }

                    // One fully matching compare row marks the row as a duplicate; after the inner
                    // loop, isLike is true only if such a row was found.
                    if (isLike)
                    {
                        break;
                    }
                }

                // Kept rows are copied by value into a clone of checkTable's schema; the work
                // grows as rows times rows times columns.
                if (!isLike)
                {
                    DataRow nr = reuslt.NewRow();
                    nr.ItemArray = cRow.ItemArray;
                    reuslt.Rows.Add(nr);
                }
            }

            return reuslt;
        }

        /// <summary>
        /// データ取得
        /// </summary>
        /// <param name="conn">カタログDBへのコネクション</param>
        /// <returns>データテーブルにマッピングされた全件。</returns>
        private DataTable QueryAllData(SQLiteConnection conn)
        {
            // The table name is placed into the SQL unquoted.
            string sql = string.Format("SELECT * FROM {0}", _table);
            DataTable result = new DataTable();
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                {
                    cmd.Connection = conn;
                    // Column types are those Fill infers from the query result.
                    adapter.Fill(result);
                }
            }
            return result;
        }

        #endregion

        #endregion
    }
}
