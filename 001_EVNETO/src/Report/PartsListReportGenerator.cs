/*
 * Produces parts-list rows from the current work database. Generate walks device groups and keeps
 * the parts-list records in each group, ordered by maker and then catalog number. Each kept record
 * may be followed by its option records when IncludeOptions is set. Cell text comes from
 * GetRecordValue, which handles the COUNT, Handles and XREF columns specially and otherwise reads
 * symbol attributes or option values. Address lookups use an address table built once in the
 * constructor.
 */
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Report
{
    /// <summary>
    /// 部品リストの生成
    /// </summary>
    public class PartsListReportGenerator : ReportGenerator
    {
        private readonly AddressAreaTableData _addressTableData;

        public PartsListReportGenerator()
        {
            var db = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            // The address table is taken from the work database current at construction, so a
            // generator is bound to that database.
            _addressTableData = new AddressAreaTableData(db);
        }

        protected override string GetCellValue(string tagName, object obj)
        {
            return GetRecordValue(tagName, obj, _addressTableData);
        }

        public static string GetRecordValue(string tagName, object obj, AddressAreaTableData address)
        {
            // COUNT is matched case-insensitively and is "1" for every row, so each output record
            // counts as one part.
            if (string.Compare(tagName, "COUNT", true) == 0)
            {
                return 1.ToString();
            }

            // Only PageSymbolRecord and OptionRecord are understood; any other object gives an
            // empty string.
            if (obj is PageSymbolRecord)
            {
                return GetSymbolValue(tagName, obj as PageSymbolRecord, address);
            }
            else if (obj is OptionRecord)
            {
                var rec = obj as OptionRecord;

                if (string.Compare(tagName, "Handles", true) == 0)
                {
                    // For an option, Handles holds a single option-item id built from the owning
                    // page node, owner handle, group and item id.
                    var ids = new List<Common.Page.IJEObjId>()
                    {
                        new Common.Page.OptionItemId(rec.OwnerPageNodeId, rec.OwnerHandle, rec.Group, rec.ItemId)
                    };
                    return Common.Page.IJEObjId.ConvertToString(ids);
                }

                return rec.GetValue(tagName);
            }

            return string.Empty;
        }

        private static string GetSymbolValue(string tagName, PageSymbolRecord rec, AddressAreaTableData address)
        {
            if (string.Compare(tagName, "Handles", true) == 0)
            {
                var ids = new List<Common.Page.IJEObjId>()
                    {
                        new Common.Page.IJEObjId(rec.PageNodeId, rec.Handle)
                    };
                return Common.Page.IJEObjId.ConvertToString(ids);
            }

            SystemManager.Instance.LOGGER.DebugFormat("レコード出力処理：Tag={0}, Loc={1}", rec.Tag, rec.LocationNo);

            var attrValue = "";

            // The column's suffix after the last "_" is dropped, so "MAKER_2" reads attribute
            // MAKER.
            string key = RemoveNumberFromTag(tagName);

            // XREF is matched case-insensitively and resolved from the symbol's X/Y on its page,
            // but only when an address table was supplied.
            if (key.ToUpper() == "XREF" && address != null)
                return address.QueryAddress(rec.X, rec.Y, rec.PageNodeId);

            attrValue = rec.GetAttributeRow(key);
            if (string.IsNullOrEmpty(attrValue))
            {
                attrValue = rec.GetAttribute(key.ToUpper()); // 旧属性定義でFKで取得するため追加(TA1,2はTAになる)
            }
            return attrValue;
        }

        private string GetValue(string tagName, PageSymbolRecord rec)
        {
            return GetSymbolValue(tagName, rec, _addressTableData);
        }

        public override IEnumerable<object> Generate(Dictionary<ConditionColumn, IEnumerable<object>> condition)
        {
            var path = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
            var data = new PageSymbolDataSource(path, true);

            var result = new List<object>();
            foreach(var grp in data.GetDeviceGroups(condition))
            {
                // The query is deferred, so Any, Count and the loop each evaluate it again.
                var valids = grp.GetRecords().Where(r => r.IsPartsListTarget)
                                .OrderBy(r => r.Maker)
                                .ThenBy(r => r.CatalogNo);
                if (!valids.Any())
                {
                    SystemManager.Instance.LOGGER.InfoFormat("Primary/（カタログ情報付与済みの）Terminalのシンボルが存在しない、スキップ : count={0}", grp.Count);
                    continue;
                }

                SystemManager.Instance.LOGGER.InfoFormat("グループ (Tag={0}, Loc={1}) : データ数={2}、うち出力候補={3}", 
                                                        grp.Tag, grp.LocationNo, grp.Count, valids.Count());

                foreach (var rec in valids)
                {
                    result.Add(rec);

                    // Option records are inserted straight after their parent symbol, keeping them
                    // next to it in the output.
                    if (IncludeOptions)
                    {
                        result.AddRange(OptionRecord.GetOptionRecords(rec));
                    }
                }
            }

            return result;
        }


        public override string ParseCellValue(string colName, object obj)
        {
            // A null object gives an empty string without consulting GetCellValue.
            if (obj == null)
                return string.Empty;

            var result = GetCellValue(colName, obj);

            return result;
        }
    }
}
