/*
 * Supplies the rows and cell texts for the netlist report. Generate reads wire/symbol pair records
 * from the current work database through NetListDataSource and sorts them. ParseCellValue maps
 * null objects to an empty string and otherwise goes through GetCellValue to GetRecordValue. That
 * method turns a column tag into text: XREF uses the address table, Handles gives an object id
 * string, From_ and To_ tags look up the symbol at that wire end, and anything else is read as a
 * record attribute. The AddressAreaTableData is built once in the constructor and reused for every
 * cell.
 */
using EVNETO.Common.Page;
using EVNETO.PageObject;
using EVNETO.Report.Editor;
using EVNETO.Common.IJEApp;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.SQLite;

namespace EVNETO.Report
{
    /// <summary>
    /// ネットリスト計画書のレポートジェネレータ
    /// </summary>
    public class NetListReportGenerator : ReportGenerator
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NetListReportGenerator() : base()
        {
            // アドレス回路テーブルのクエリ用データを作成
            var conn = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            // Built once per generator from the current work database so that every XREF cell
            // reuses the same query data.
            _addressTableData = new AddressAreaTableData(conn);
        }

        private readonly AddressAreaTableData _addressTableData;

        /// <summary>
        /// 列名とオブジェクトからフォーマット済み値を取得
        /// </summary>
        protected override string GetCellValue(string tagName, object obj)
        {
            // An object of another type becomes null here and is passed on as a null record.
            var data = obj as CircuitSymbolWirePairRecord;
            return GetRecordValue(tagName, data, _addressTableData);
        }

        /// <summary>
        /// 列名とオブジェクトからフォーマット済み値を取得
        /// </summary>
        public static string GetRecordValue(string tagName, CircuitSymbolWirePairRecord record, AddressAreaTableData address)
        {
            string value = "";
            // The stripped tag drives the XREF, Handles and attribute lookups, while the From_ and
            // To_ checks below test the unstripped tagName.
            string tag = RemoveNumberFromTag(tagName, "_");
            SystemManager.Instance.LOGGER.DebugFormat("TAG NAME = {0} ({1})", tag, tagName);

            var conn = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;

            // Upper-casing makes the XREF test case-insensitive and gives the attribute lookup an
            // upper-case key.
            string key = tag.ToUpper();
            // When no address table is given, an XREF column falls through to the attribute lookup
            // with key XREF.
            if (key == "XREF" && address != null)
            {
                return address.QueryAddress(record.X, record.Y, record.PageNodeId);
            }

            // The comparison ignores case; the result is a one-element id list built from the
            // record's page and handle.
            if (string.Compare(tag, "Handles", true) == 0)
            {
                var ids = new List<IJEObjId>
                {
                    new IJEObjId(record.PageNodeId, record.Handle)
                };
                value = IJEObjId.ConvertToString(ids);
            }
            // ネットリストの所属機器タグフィールド
            else if (tagName.StartsWith("From_"))
            {
                // The symbol at the wire's From end on the same page is looked up, e.g. From_TAG
                // gives its Tag and From_TERMINAL gives the attribute for the from terminal
                // number. Any other suffix, or a missing symbol, leaves the value empty.
                var handle = record.WireInfoRecord.FromSymbolHandle;
                var symbol = IJEReportEditor.GetPageSymbolRecord(record.PageNodeId, handle, conn);
                if (symbol != null)
                {
                    if (tagName.EndsWith("TAG"))
                    {
                        value = symbol.Tag;
                    }
                    else if (tagName.EndsWith("TERMINAL"))
                    {
                        var terminalNo = record.WireInfoRecord.FromTerminalNo;
                        // A wire end without a terminal number yields an empty value.
                        if (terminalNo != null)
                        {
                            value = symbol.GetAttributeRow(Terminal.GetAttributeKey(terminalNo.Value));
                        }
                    }
                }
            }
            // ネットリストの機器タグフィールド
            else if (tagName.StartsWith("To_"))
            {
                // Mirrors the From_ branch for the symbol at the wire's To end.
                var handle = record.WireInfoRecord.ToSymbolHandle;
                var symbol = IJEReportEditor.GetPageSymbolRecord(record.PageNodeId, handle, conn);
                if (symbol != null)
                {
                    if (tagName.EndsWith("TAG"))
                    {
                        value = symbol.Tag;
                    }
                    else if (tagName.EndsWith("TERMINAL"))
                    {
                        var terminalNo = record.WireInfoRecord.ToTerminalNo;
                        if (terminalNo != null)
                        {
                            value = symbol.GetAttributeRow(Terminal.GetAttributeKey(terminalNo.Value));
                        }
                    }
                }
            }
            else
            {
                // シンボル属性を出力
                value = record.GetAttribute(key);
            }

            // ログを出力
            if (!string.IsNullOrEmpty(value))
            {
                SystemManager.Instance.LOGGER.DebugFormat("key={0}, value={1}", key, value);
            }

            return value;
        }

        /// <summary>
        /// レポートデータを出力する。
        /// </summary>
        public override IEnumerable<object> Generate(Dictionary<ConditionColumn, IEnumerable<object>> condition)
        {
            var dbPath = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
            var sbst = new NetListDataSource(dbPath);
            // OrderBy(r => r) sorts by the record type's default comparison, so the records are
            // reordered by that comparison rather than kept in query order.
            return sbst.GetRecords(condition).OrderBy(r => r);
        }

        public override string ParseCellValue(string colName, object obj)
        {
            // A null row object gives an empty cell without calling GetCellValue.
            if (obj == null)
            {
                return string.Empty;
            }
            return GetCellValue(colName, obj);
        }
    }
}
