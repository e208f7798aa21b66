/*
 * Wraps one joined data row as a page symbol plus its wire and answers attribute lookups for it by
 * trying a fixed chain of sources. The symbol part and the wire part are both built from the same
 * row in the constructor and are only read afterwards. Terminal-related keys are resolved through
 * the wire's from/to terminal numbers. Records sort by tag, then location number, then terminal. A
 * companion extension turns filter columns and value lists into SQL IN clauses joined by AND.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVNETO.PageObject;
using EVNETO.Common.IJEApp;

namespace EVNETO.Report
{
    // 配線情報付きシンボルレコードクラス

    /// <summary>
    /// 回路編集の配線情報付きレコードクラス
    /// </summary>
    public class CircuitSymbolWirePairRecord : IComparable<CircuitSymbolWirePairRecord>
    {
        /// <summary>
        /// Both parts are assigned only in the constructor, from the same row, so they always
        /// describe the same symbol/wire pair.
        /// </summary>
        private PageSymbolRecord _pageSymbol;
        private WireInfoRecord _wireRecord;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="row">対象行レコード</param>
        /// <param name="withAllAttributes">全属性読込有無</param>
        public CircuitSymbolWirePairRecord(DataRow row, bool withAllAttributes)
        {
            // PAGE_SYMBOL_INFO
            _pageSymbol = new PageSymbolRecord(row, withAllAttributes);

            // WIRE_INFO
            _wireRecord = new WireInfoRecord(row);
        }

        // PAGE_SYMBOL_INFO
        public string Tag { get { return _pageSymbol.Tag ?? ""; } }        // TAG

        /// <summary>
        /// Tag and LocationNo turn null into "", so CompareTo can call CompareTo on them without a
        /// null check; Handle passes null through unchanged.
        /// </summary>
        public string LocationNo { get { return _pageSymbol.LocationNo ?? ""; } }        // LINE_NO

        public string Handle { get { return _pageSymbol.Handle; } }        // Handle

        public long PageNodeId { get { return _pageSymbol.PageNodeId; } }    // ページノードID

        public SymbolGroupType SymbolGroupType { get { return _pageSymbol.SymbolGroupType; } } // //---No MerCat Terminal---//
        public bool IsParent   { get { return _pageSymbol.IsParent; } } // //---No MerCat Terminal---//
        public bool IsTerminal { get { return _pageSymbol.IsTerminal; } } // //---No MerCat Terminal---//

        public ContactType Contact { get { return _pageSymbol.Contact; } }  // CONTACT

        public double X { get { return _pageSymbol.X; } }
        public double Y { get { return _pageSymbol.Y; } }                    // シンボルの相対位置

        // WIRE_INFO
        public WireInfoRecord WireInfoRecord { get { return _wireRecord; } }

        // PAGE_SYMBOL_INFO
        public PageSymbolRecord PageSymbol { get { return _pageSymbol; } }

        /// <summary>
        /// 端子用属性の取得処理
        /// </summary>
        /// <param name="key">属性キー</param>
        /// <returns>対象情報</returns>
        public string GetAsTerminalAttribute(string key)
        {
            // The terminal number comes from whichever wire end names this symbol's handle. The
            // from side is checked first, so a wire whose two ends both name this handle uses
            // FromTerminalNo.
            int? index = null;
            // TerminalNoの取得
            if (Handle == _wireRecord.FromSymbolHandle) // 自身が始点側の場合
            {
                index = _wireRecord.FromTerminalNo;
            }
            else if (Handle == _wireRecord.ToSymbolHandle) // 自身が終点側の場合
            {
                index = _wireRecord.ToTerminalNo;
            }

            // Reached when the handle matches neither wire end or that end has no terminal number;
            // a warning is logged and null returned.
            if (!index.HasValue)
            {
                SystemManager.Instance.LOGGER.WarnFormat("端子のINDEXが取得できません : handle={0}, key={1}", Handle, key);
                return null;
            }

            // For "ADDR" and "DESC" the key is appended to the terminal's attribute name, while
            // "TERMINAL" and any other key use the bare terminal attribute name.
            string attr_name = Terminal.GetAttributeKey(index.Value);
            if (key == "ADDR" || key == "DESC") attr_name += key;

            string result = _pageSymbol.GetAttributeRow(attr_name);
            SystemManager.Instance.LOGGER.InfoFormat("端子属性取得 : key={0}, value={1}", key, result);

            return result;
        }

        /// <summary>
        /// Keys that may be answered from the wire's terminal number once the symbol's own
        /// attribute is empty.
        /// </summary>
        static readonly ISet<string> terminalKeys = new HashSet<string>() { "TERMINAL", "DESC", "ADDR" };

        /// <summary>
        /// 属性の取得処理
        /// </summary>
        /// <param name="key">属性キー</param>
        /// <returns>対象情報</returns>
        public string GetAttribute(string key)
        {
            // Lookup order: symbol attribute, then the terminal lookup for TERMINAL/DESC/ADDR,
            // then the raw attribute row, then the wire definition default; the first non-empty
            // value wins.
            string result  = _pageSymbol.GetAttribute(key);
            if (!string.IsNullOrEmpty(result)) return result;

            // For terminal keys the terminal result is final, even when it is null, so the row and
            // wire-default fallbacks are never tried for them.
            if (terminalKeys.Contains(key)) { return GetAsTerminalAttribute(key); }

            result = _pageSymbol.GetAttributeRow(key);
            if (!string.IsNullOrEmpty(result)) return result;

            return _wireRecord.GetWireDefValue(key);        // WIRE_INFO_DEFINITION
        }

        public int CompareTo(CircuitSymbolWirePairRecord other)
        {
            // String CompareTo here is culture-sensitive, not ordinal.
            int result = Tag.CompareTo(other.Tag);
            if (result != 0) return result;

            result = LocationNo.CompareTo(other.LocationNo);
            if (result != 0) return result;

            string terA = this.GetAttribute("TERMINAL");
            string terB = other.GetAttribute("TERMINAL");
            // A missing TERMINAL value sorts before a present one, and two missing values compare
            // as equal.
            if (terA == null || terB == null)
            {
                if (terA != null) return 1;
                else if (terB != null) return -1;
                else return 0;
            }

            return terA.CompareTo(terB);
        }
    }

    public static class ConditionColumnExt
    {
        public static string CreateConditionSql(this ConditionColumn column, IEnumerable<object> values, string tableName = null)
        {
            // Null or empty value lists yield null so the combining overload can drop the column.
            if(values == null || values.Count() == 0)
            {
                return null;
            }

            IEnumerable<object> converted = null;
            string separator = "";
            // Text columns are escaped and wrapped in single quotes, numeric columns are left
            // bare, and SymbolGroupType values are turned into their numbers.
            switch (column)
            {
                case ConditionColumn.PageNodeId:
                case ConditionColumn.IsParent:
                    separator = "";
                    converted = values;
                    break;
                case ConditionColumn.LocationNo:
                case ConditionColumn.Tag:
                    separator = "'";
                    converted = values.Select(v => v != null ? Common.Utility.StringUtils.EscapeSql(v.ToString()) : string.Empty);
                    break;
                case ConditionColumn.SymbolGroupType:
                    separator = "";
                    converted = values.Select(v => ((SymbolGroupType)v).ToNumber() as object);
                    break;
            }

            if (tableName == null)
            {
                // Example: Tag with values A and B gives "Tag IN ('A','B')", and PageNodeId with 3
                // and 5 gives "PageNodeId IN (3,5)".
                return string.Format("{0} IN ({1}{2}{1})", column.ToString(), separator, string.Join(separator + "," + separator, converted));
            }
            else
            {
                // With tableName "t" the column is qualified, as in "t.PageNodeId IN (3,5)".
                return string.Format("{3}.{0} IN ({1}{2}{1})", column.ToString(), separator, string.Join(separator + "," + separator, converted), tableName);
            }
        }

        public static string CreateConditionSql(IDictionary<ConditionColumn, IEnumerable<object>> condition, string tableName = null)
        {
            if(condition == null || condition.Count() == 0)
            {
                return null;
            }

            // Columns with no values produce null and are filtered out, so {PageNodeId:[3],
            // Tag:[]} yields just "PageNodeId IN (3)". Null is returned when nothing is left.
            var conditionGen = condition
                            .Select(entry => CreateConditionSql(entry.Key, entry.Value, tableName))
                            .Where(text => text != null);

            if(conditionGen.Count() <= 0)
            {
                return null;
            }

            return string.Join(" AND " , conditionGen);
        }

    }
}
