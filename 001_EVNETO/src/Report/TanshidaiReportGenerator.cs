/*
 * Produces cell values for this report generator from terminal records. Generate checks that tag
 * and location conditions are present, loads the matching TerminalInfoRecord objects through
 * TerminalDataSource and sorts them. ParseCellValue then resolves each column name against one
 * record. It tries the handle key first, then wire-side values, then the XREF address lookup, and
 * finally the record's attribute fallback chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;

namespace EVNETO.Report
{
    public class TanshidaiReportGenerator : ReportGenerator
    {
        private readonly AddressAreaTableData _addressTableData;

        /// <summary>
        /// Captures the work database that is current at construction for address lookups, whereas
        /// Generate reads CurrentWorkDB.Path again on every call.
        /// </summary>
        public TanshidaiReportGenerator()
        {
            var dbConnection = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            _addressTableData = new AddressAreaTableData(dbConnection);
        }

        protected override string GetCellValue(string tagName, object obj)
        {
            var terminalRecord = obj as TerminalInfoRecord;
            // The comparison ignores case. The result encodes this record's page node id and
            // handle as a key list with one element, and it is returned before any attribute
            // lookup.
            if (string.Compare(tagName, "Handles", true) == 0)
            {
                var keys = new List<Common.Page.IJEObjId>
                    { new Common.Page.IJEObjId(terminalRecord.PageNodeId, terminalRecord.Handle) };
                return Common.Page.IJEObjId.ConvertToString(keys);
            }

            string values = "";
            var tag = RemoveNumberFromTag(tagName, "_");
            SystemManager.Instance.LOGGER.DebugFormat("TAG NAME = {0} ({1})", tag, tagName);
            var attName = tagName.ToUpper();

            // A column such as WIREDEF_FROM is split at '_': 'WIREDEF_FROM' gives name WIREDEF and
            // key FROM, and GetWireInfoRecord maps that key to the from-side wire. A missing wire
            // or a null value falls through to the later lookups instead of returning an empty
            // cell.
            if (attName.StartsWith("WIREDEF") || attName.StartsWith("SENBAN"))
            {
                string[] names = attName.Split('_');
                if (1 < names.Length)
                {
                    string name = names[0];
                    var key = names[1];
                    var record = terminalRecord.GetWireInfoRecord(key);
                    if (record != null)
                    {
                        var value = record.GetWireDefValue(name);
                        if (value != null)
                        {
                            return value;
                        }
                    }
                }
            }

            // XREF is resolved from the terminal's page coordinates and page id through the
            // address table, not from stored attributes.
            if (tag == "XREF")
            {
                var address = this._addressTableData.QueryAddress(terminalRecord.X, terminalRecord.Y,
                    terminalRecord.PageNodeId);
                return address;
            }

            // All remaining tags go through the record's attribute fallback chain. The debug log
            // is written only for non-empty values.
            values = terminalRecord.GetAttribute(tag);
            if (!string.IsNullOrEmpty(values))
            {
                SystemManager.Instance.LOGGER.DebugFormat("key={0}, value={1}", attName, values);
            }

            return values;
        }


        public override IEnumerable<object> Generate(Dictionary<ConditionColumn, IEnumerable<object>> condition)
        {
            // Both tag and location conditions must exist and be non-empty. Without this check
            // TerminalDataSource would silently return an empty list instead of failing.
            if (!condition.ContainsKey(ConditionColumn.Tag) ||
                !condition.ContainsKey(ConditionColumn.LocationNo) ||
                !condition[ConditionColumn.Tag].Any() ||
                !condition[ConditionColumn.LocationNo].Any())
            {
                throw new ArgumentException("器具番号、ロケーションが指定されていない");
            }

            var dbPath = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
            var terminalDataSource = new TerminalDataSource(dbPath);
            // Records are sorted by the attribute read with an empty key, which
            // GetAsTerminalAttribute resolves to the base code-1 terminal attribute key.
            IOrderedEnumerable<TerminalInfoRecord> records = terminalDataSource.GetRecords(condition)
                .OrderBy(r => r.GetAsTerminalAttribute(""));
            return records;
        }

        public override string ParseCellValue(string colName, object obj)
        {
            // A null row gives an empty cell instead of reaching GetCellValue.
            if (obj == null)
            {
                return string.Empty;
            }

            return this.GetCellValue(colName, obj);
        }
    }
}
