/*
 * Combines several report editors into one editable table and splits it back. Parse concatenates
 * each editor's table, parsing it when it has none, into Report and numbers the NO column. Commit
 * cuts Report into consecutive slices sized by each editor's OriginalRowCount, the last editor
 * taking the rest, and commits every editor. Report must be supplied by Parse or SetReport before
 * Commit, which otherwise returns false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVNETO.Report.Editor
{
    public class ReportSetEditor : IReportEditor, IDisposable
    {
        #region ノード内部プロパティ
        private bool _disposed = false;

        #region IReportEditor プロパティ
        protected IEnumerable<IReportEditor> ReportEditors => _reports;
        #endregion

        #region ビューフォームに対して編集されたリポートのコピーを提供するプロパティ
        public DataTable Report { get; private set; } = null;
        #endregion
        #endregion

        #region IReportEditor メソッド
        public void SetReport(DataTable dataTbl)
        {
            Report = dataTbl;
        }
        #endregion

        #region コンストラクタ・デストラクタ
        public ReportSetEditor(IEnumerable<IReportEditor> reports)
        {
            _reports.AddRange(reports);
        }

        /// <summary>
        /// Disposal only sets _disposed, so the finalizer and Dispose end in the same state.
        /// </summary>
        ~ReportSetEditor()
        {
            Dispose(true);
        }
        #endregion

        #region Dispose
        public void Dispose()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }
        #endregion

        #region レポートデータ:ReportXData取得メソッド
        public List<DBManager.ReportXData> GetReportData()
        {
            List<DBManager.ReportXData> list = new List<DBManager.ReportXData>();
            foreach (var rd in _reports)
            {
                // Each member must be an IJEReportEditor, or the cast throws InvalidCastException.
                list.Add(((IJEReportEditor)rd).ReportXData);
            }
            return list;
        }
        #endregion
        #region パースメソッド
        /// <summary>
        /// パース
        /// </summary>
        /// <note>保持しているレポートリストがレポートビューの表示に対応しているレポートリストであること</note>
        public virtual DataTable Parse()
        {
            Report = null;
            foreach (IReportEditor ed in _reports)
            {
                // An editor's existing table is reused as is; only editors without one are parsed.
                DataTable dt = ed.Report ?? ed.Parse();
                if (Report == null)
                {
                    // The first table is copied so edits to Report do not touch that editor's own
                    // table; later tables contribute only their non-deleted rows.
                    Report = dt.Copy();
                }
                else
                {
                    foreach (var r in dt.AsEnumerable())
                    {
                        if (r.RowState != DataRowState.Deleted)
                        {
                            Report.ImportRow(r);
                        }
                    }
                }
            }
            if (Report.Columns.Contains("NO"))
            {
                for (int i = 0; i < Report.Rows.Count; i++)
                {
                    if (Report.Rows[i].RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    // NO follows the row index, so deleted rows leave gaps: live, deleted, live
                    // gives 1 and 3.
                    Report.Rows[i]["NO"] = i + 1;
                }
            }
            return Report;
        }
        #endregion
        #region コミットメソッド
        public virtual bool Commit()
        {
            if (Report == null || !_reports.Any() || _reports.Any(rep => rep.Report == null))
            {
                return false;
            }

            // 配置数を持つレポートたち
            var reportToRowCount = _reports.ToDictionary(rep => rep, rep => rep.Report.Rows.Count);

            bool result = true;
            int top = 0;
            foreach (ReportEditor ed in _reports)
            {
                int rowCount = ed.OriginalRowCount;
                // The editor's previous rows are discarded before its slice is imported.
                ed.Report.Clear();
                // レポートセットの配置数を超えないように
                var bottom = Math.Min(top + rowCount, Report.Rows.Count);
                if (_reports.Last() == ed)
                {
                    bottom = Report.Rows.Count;
                }
                for (int i = top; i < bottom; i++)
                {
                    DataRow row = Report.Rows[i];
                    ed.Report.ImportRow(row);
                }
                top += rowCount;
                ed.UseIndexToRowNumber = false;
                // The &= form still calls Commit on every editor after a failure; the result is
                // false if any returned false.
                result &= ed.Commit();
            }
            return result;
        }
        #endregion

        /// <summary>
        /// レポートセットに属するレポートの中から（同じになるので）項目名を求める
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public string GetColumnHeaderLabel(DataColumn column)
        {
            // Labels come from the first ReportEditor member, since all members share the same
            // headers; an empty set yields an empty string.
            if (_reports.Any())
            {
                return _reports.OfType<ReportEditor>().First().GetColumnHeaderLabel(column);
            }
            return string.Empty;
        }

        #region プロパティの定義
        /// <summary>
        /// 所属するレポートの情報リスト
        /// </summary>
        private List<IReportEditor> _reports = new List<IReportEditor>();
        #endregion
    }
}
