/*
 * Rebuilds the merged view table of an ID-design report set after symbol changes. ApplyChanges
 * gives every page editor the shared address table, applies each changed symbol to the pages
 * holding it and to the last page, and, if any change took effect, refills the inherited Report
 * from each editor's table, skipping repeated Handles values except for net lists, then renumbers
 * NO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.DBManager;
using EVNETO.PageObject;
using EVNETO.ProjectObject;

namespace EVNETO.Report.Editor
{
    /// <summary>
    /// ID設計専用のレポートセットエディタ/編集者クラス
    /// </summary>
    class EVNETOReportSetEditor : ReportSetEditor
    {
        /// <summary>
        /// 外部参照リストの配線表（先頭ページのみ）
        /// </summary>
        public AddressAreaTableData AddressTable { get; set; }

        public EVNETOReportSetEditor(List<IJEReportEditor> reports) : base(reports)
        {
        }

        /// <summary>
        /// 変更点の適用
        /// </summary>
        /// <param name="symbols"></param>
        /// MEMO 記号を持つページと最後のページのエディタに変更を適用する
        public void ApplyChanges(IEnumerable<ChangedSymbol> symbols)
        {
            List<IJEReportEditor> rs = ReportEditors.OfType<IJEReportEditor>().ToList();
            // The address table is set on every editor before any ApplyChange call runs.
            rs.ForEach(ed => ed.AddressTable = AddressTable);
            int count = 0;
            foreach (var c in symbols)
            {
                // 記号を持つレポートと末尾のレポートに変更点を適用する
                for (int i = 0; i < rs.Count; i++)
                {
                    // The last page gets every symbol even without holding it; with three pages
                    // and a symbol only on page 0, pages 0 and 2 receive it.
                    if (rs[i].ReportXData.HasSymbol(c) || i == rs.Count - 1)
                    {
                        if ((int)rs[i].ApplyChange(c) != 0)
                        {
                            count++;
                        }
                    }
                }
            }

            // If no page returned a nonzero result, the merged Report is left as it was.
            if (count == 0)
            {
                return;
            }
            // ロジックだけか調べる
            bool bLogic = rs.First().ReportXData.Category == SheetAttribute.Category.NetList;
            // レポート清掃
            if (Report != null)
            {
                Report.Clear();
            }

            // 重複を回避するためのリスト
            List<string> overwrapList = new List<string>();
            // レポートのコピーを提供
            foreach (IReportEditor ed in ReportEditors)
            {
                DataTable dt = ed.Report;
                // With no merged table yet, the first editor's table is copied whole and its
                // Handles values are not recorded in overwrapList.
                if (Report == null)
                {
                    SetReport(dt.Copy());
                }
                else
                {
                    foreach (var r in dt.AsEnumerable())
                    {
                        if (r.RowState != DataRowState.Deleted)
                        {
                            string type = r["Handles"].ToString();

                            // Net-list sets keep every row; otherwise a row with an empty Handles
                            // value is always kept, a non-empty one only on its first appearance.
                            if (bLogic || string.IsNullOrEmpty(type) || (!string.IsNullOrEmpty(type) && !overwrapList.Contains(type)))
                            {
                                Report.ImportRow(r);
                                overwrapList.Add(type);
                            }
                        }
                    }
                }
            }

            // 行番号を作る
            if (Report.Columns.Contains("NO"))
            {
                // Only live rows are counted, so live, deleted, live gives NO 1 and 2.
                int NO = 0;
                for (int i = 0; i < Report.Rows.Count; i++)
                {
                    if (Report.Rows[i].RowState != DataRowState.Deleted)
                    {
                        NO++;
                        Report.Rows[i][("NO")] = NO;
                    }
                }
            }
        }
    }
}
