/*
 * Serves as the base for report generators. A subclass turns filter conditions into a list of
 * record objects and maps a column name plus record to cell text. SetValues fills a DataRow by
 * asking GetCellValue for each column that is not auto-increment. Static helpers split a tag name
 * at its last separator into a base name and a trailing number.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Data;

namespace EVNETO.Report
{
    public abstract class ReportGenerator
    {
        public bool IncludeOptions { get; set; }

        public abstract IEnumerable<object> Generate(Dictionary<ConditionColumn, IEnumerable<object>> condition);

        /// <summary>
        /// タグ名の連番サフィックス（"#" or "_"+数字）を削除
        /// </summary>
        /// <param name="tagName">タグ名</param>
        /// <remarks>
        /// ※ 元Fromの「SymbolAttribute.getKeyName」から変更
        /// </remarks>
        public static string RemoveNumberFromTag(string tagName, string separator = "_")
        {
            // Everything after the last separator is removed, digits or not: "COL_12" gives "COL",
            // "A_B_3" gives "A_B", and a tag without separator comes back unchanged.
            if (string.IsNullOrEmpty(tagName) || !tagName.Contains(separator))
            {
                return tagName;
            }

            var postfixPos = tagName.LastIndexOf(separator);
            return tagName.Substring(0, postfixPos);
        }

        /// <summary>
        /// タグ名の連番サフィックス（"#" or "_"+数字）から数字を取得
        /// </summary>
        /// <param name="tagName">タグ名</param>
        public static int GetNumberFromTag(string tagName, string separator = "_")
        {
            // Returns -1 only when there is no separator. A suffix that is not a number, such as
            // in "COL_X", gives 0 because TryParse writes 0 when it fails; "COL_12" gives 12.
            if (string.IsNullOrEmpty(tagName) || !tagName.Contains(separator))
            {
                return -1;
            }

            var postfixPos = tagName.LastIndexOf(separator);
            int result = -1;
            int.TryParse(tagName.Substring(postfixPos + 1), out result);
            return result;
        }

        protected void SetValues(DataRow row, object obj)
        {
            foreach (DataColumn column in row.Table.Columns)
            {
                // Auto-increment columns are left for the table to fill.
                if (column.AutoIncrement)
                    continue;

                row[column] = GetCellValue(column.ColumnName, obj);
            }
        }

        protected abstract string GetCellValue(string colName, object obj);
        public abstract string ParseCellValue(string colName, object obj);
    }
}
