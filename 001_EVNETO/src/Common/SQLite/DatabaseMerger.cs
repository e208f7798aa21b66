/*
 * Merges a second SQLite database, or one Excel sheet, into an original database by working on a
 * copy placed beside the original. The expected order is Prepare, ExecuteMerge, then FinalizeDB.
 * Prepare collects table names from both files and copies the original to the temporary file.
 * ExecuteMerge merges each table into that copy. FinalizeDB backs up the original and overwrites
 * it with the copy. MergeExcel is a separate path: it makes the copy through SetTempPath and
 * merges a sheet into one named table.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using EVNETO.Common.Excel;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.GUI;

namespace EVNETO.Common.SQLite
{
    /// <summary>
    /// EVNETO.exe用のSQLiteマージ処理クラス
    /// </summary>
    public class DatabaseMerger
    {
        /// <summary>
        /// 一時ファイル名
        /// </summary>
        public const string temporaryDbName = @"EVNETO_dbmerge_temp.sqlite3";

        private readonly string _mergeDbPath, _originalDbPath;
        /// <summary>
        /// Set by CopyFile or SetTempPath. ExecuteMerge and FinalizeDB read it, so one of those
        /// must run first.
        /// </summary>
        private string _temporaryDbPath;

        /// <summary>
        /// Null until CheckTables or MergeExcel fills it. Calling ExecuteMerge before then makes
        /// Count() throw ArgumentNullException.
        /// </summary>
        IEnumerable<string> _targetTables;

        public DatabaseMerger(string originalDbPath, string mergeDbPath)
        {
            this._originalDbPath = originalDbPath;
            this._mergeDbPath = mergeDbPath;
            _targetTables = null;
        }

        public bool Prepare(ref string errmsg)
        {
            SQLiteConnection.ClearAllPools();

            if (!CheckTables(ref errmsg))
            {
                return false;
            }

            if (!CopyFile(ref errmsg))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// マージの実行
        /// </summary>
        /// <param name="preserveFromData">trueの場合、マージされる元のデータをそのまま残す</param>
        /// <returns>マージ成功で処理したテーブル数、失敗または中止で-1</returns>
        public int ExecuteMerge(bool preserveFromData, Func<int, bool> progress, ref string errmsg)
        {
            errmsg = null;

            if (progress == null)
            {
                progress = (v) => true;
            }

            // Each table counts as three stages. With 2 tables allStages is 6, and the first table
            // reports 16, 33 and 50 percent.
            var allStages = _targetTables.Count() * 3; // stage = ロード/マージ/保存
            var stagePhase = 0;

            // A progress callback returning false at any check stops the merge with -1. Tables
            // already updated in the temporary copy are not reverted here.
            if (!progress(0))
            {
                return -1;
            }

            foreach (var table in _targetTables)
            {
                // たまたま上手いこと_Shapeで終わるテーブルの場合はスキップ
                if (table.IndexOf("_Shape") > 0)
                {
                    // Names containing "_Shape" after the first character are dropped and not
                    // counted. Reassigning _targetTables does not change the sequence this foreach
                    // is already walking, and allStages keeps its earlier count.
                    List<string> nt = _targetTables.ToList();
                    nt.Remove(table);
                    _targetTables = nt;
                    continue;
                }

                // Each table gets its own merger, which reads from the temporary copy rather than
                // the original file.
                var merger = new DataTableMerger(_temporaryDbPath, table);

                try
                {
                    if (!merger.LoadCurrentData(ref errmsg))
                    {
                        return -1;
                    }
                }
                catch (Exception ex)
                {
                    SystemManager.Instance.LOGGER.Error(string.Format("DBロードエラー : DB={0}, table={1}", _temporaryDbPath, table), ex);
                    errmsg = "カタログDB以外のファイルが指定された可能性があります。";
                    return -1;
                }

                if (!progress((int)(100.0d * (stagePhase * 3 + 1) / allStages)))
                {
                    return -1;
                }

                var mergeSuccess = merger.MergeData(_mergeDbPath, preserveFromData, ref errmsg);
                // On failure errmsg is whatever MergeData set, and Update is not called for this
                // table.
                if (!mergeSuccess)
                {
                    return -1;
                }
                else
                {
                    if (!progress((int)(100.0d * (stagePhase * 3 + 2) / allStages)))
                    {
                        return -1;
                    }
                    // Reached only after a successful merge and an uncancelled progress check.
                    merger.Update();

                    if (!progress((int)(100.0d * (stagePhase * 3 + 3) / allStages)))
                    {
                        return -1;
                    }
                    // Counts finished tables; it drives the progress figures and is the return
                    // value.
                    stagePhase++;
                }
            }

            // Completion is reported regardless, and the callback's answer is ignored.
            progress(100);
            return stagePhase;
        }

        /// <summary>
        /// Excelデータのマージ
        /// </summary>
        public bool MergeExcel(bool overWrite, Func<int, bool> progress, string standard, ref string errmsg)
        {
            if (progress == null)
            {
                progress = (v) => true;
            }
            // In this path every progress result is ignored, so the callback cannot cancel the
            // Excel merge.
            progress(0);

            // Here _mergeDbPath names the Excel workbook, not a database.
            using (var excel = new ExcelParser(_mergeDbPath))
            {
                var sheetNames = excel.GetSheetNames();
                // No sheets returns false without setting errmsg.
                if (sheetNames == null || sheetNames.Count < 1)
                {
                    return false;
                }

                string selectedSheetName = sheetNames.First();

                // The selection dialog appears only with two or more sheets. Cancelling it returns
                // false, again leaving errmsg untouched.
                if (1 < sheetNames.Count)
                {
                    using (var ss = new FormSelectExcelSheetName(sheetNames))
                    {
                        if (ss.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        {
                            return false;
                        }
                        selectedSheetName = ss.SelectName;
                    }
                }

                if (!excel.CreateTable(selectedSheetName) || excel.Table == null)
                {
                    errmsg = "インポートできるデータがありません。";
                    return false;
                }

                excel.TranslateTableColumnName();

                // The original is copied before merging, and only the table named by standard is
                // merged. The table list is refreshed from the original alone.
                string tempPath = SetTempPath();
                _targetTables = QueryAllTableNames(_originalDbPath);

                var merger = new DataTableMerger(tempPath, standard);
                if (!merger.MergeExcel(_originalDbPath, excel.Table, overWrite, ref errmsg))
                {
                    return false;
                }

                progress(50);
                merger.Update();
            }

            progress(100);
            return true;
        }

        public string SetTempPath()
        {
            var dir = Path.GetDirectoryName(_originalDbPath);
            // Uses the same file name in the original's directory as CopyFile. Here any leftover
            // file is deleted first and the copy does not overwrite.
            _temporaryDbPath = Path.Combine(dir, temporaryDbName);
            if (File.Exists(_temporaryDbPath))
            {
                File.Delete(_temporaryDbPath);
            }
            File.Copy(_originalDbPath, _temporaryDbPath);

            return _temporaryDbPath;
        }

        public bool FinalizeDB(ref string errmsg)
        {
            SQLiteConnection.ClearAllPools();

            // マージされるほうのDBをコピーしてバックアップ
            var backupDbPath = FileUtility.GetBackupFilePath(_originalDbPath, null);
            // An existing backup path stops finalizing, so the original is overwritten only after
            // a fresh backup copy succeeds.
            if (File.Exists(backupDbPath))
            {
                errmsg = string.Format("マージ元DBバックアップ失敗（同名のファイルが既に存在）: {0}", backupDbPath);
                return false;
            }

            try
            {
                File.Copy(_originalDbPath, backupDbPath, true);
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(string.Format("ファイル移動失敗 : {0} -> {1}", _originalDbPath, backupDbPath), ex);
                errmsg = string.Format("マージ元DBバックアップ失敗（リネーム失敗）: {0}", backupDbPath);
                return false;
            }

            // マージ済みDBを上書きコピー
            try
            {
                File.Copy(_temporaryDbPath, _originalDbPath, true);
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(string.Format("ファイル移動失敗 : {0} -> {1}", _temporaryDbPath, _originalDbPath), ex);

                try
                {
                    // The backup is copied back only when the original is gone after the failed
                    // copy. Errors here are just logged, so the first failure's message is
                    // returned.
                    if (!File.Exists(_originalDbPath) && File.Exists(backupDbPath))
                    {
                        File.Copy(backupDbPath, _originalDbPath, true);
                    }
                }
                catch (Exception ex2)
                {
                    SystemManager.Instance.LOGGER.Error(string.Format("ファイルコピー（リカバリ処理）失敗 : {0} -> {1}", backupDbPath, _originalDbPath), ex2);

                }

                errmsg = string.Format("マージ済みDBリネーム失敗: {0}", _temporaryDbPath);
                return false;
            }

            return true;
        }

        private bool CheckTables(ref string errmsg)
        {
            // Union keeps each name once, so tables found in only one file are still processed.
            var originalTables = QueryAllTableNames(_originalDbPath);
            var mergeTables = QueryAllTableNames(_mergeDbPath);

            // Only the merge side must have tables; an empty merge database stops preparation.
            if (mergeTables == null || mergeTables.Any() == false)
            {
                errmsg = "インポートDBが空です。";
                return false;
            }

            _targetTables = originalTables.Union(mergeTables);

            errmsg = null;
            return true;
        }

        private bool CopyFile(ref string errmsg)
        {
            // Declared outside the try so the catch can delete a partial copy. It stays null if
            // building the path itself failed.
            string tempFile = null;

            try
            {
                var dir = Path.GetDirectoryName(_originalDbPath);
                tempFile = Path.Combine(dir, temporaryDbName);
                File.Copy(_originalDbPath, tempFile, true);
                _temporaryDbPath = tempFile;

                errmsg = null;
                return true;
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(string.Format("ファイルコピー失敗 : {0} -> {1}", _mergeDbPath, tempFile), ex);
                if (tempFile != null)
                {
                    try
                    {
                        File.Delete(tempFile);
                    }
                    catch (Exception ex2)
                    {
                        SystemManager.Instance.LOGGER.Error(string.Format("ファイル削除失敗 : {0}", tempFile), ex2);
                    }
                }

                errmsg = "インポートDBのマージ元DBへのコピー処理に失敗しました。";
                return false;
            }
        }

        /// <summary>
        /// Opens a connection only for this query and disposes it once the names are returned.
        /// </summary>
        private IEnumerable<string> QueryAllTableNames(string path)
        {
            using (var con = DataTableMerger.CreateConnection(path))
            {
                return DataTableMerger.QueryAllTableNames(con);
            }
        }
    }
}
