/*
 * Wraps one terminal symbol row together with up to two connected wire rows, and answers attribute
 * and wire lookups for report cells. The constructor decides which wire is the from side and which
 * is the to side by using the page's element order. The report's WIREDEF and SENBAN columns later
 * reach those wires through GetWireInfoRecord. Attribute reads fall back in three steps: the
 * symbol's own attribute, then the code-1 terminal attribute for a few keys, then the raw
 * attribute row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;

namespace EVNETO.Report
{
    /// <summary>
    /// 総合端子台帳で処理中の図面ページ内端子回路情報
    /// </summary>
    public class TerminalInfoRecord
    {
        /// <summary>
        /// 端子属性保持用の効率化ハッシュセット
        /// </summary>
        private static readonly ISet<string> terminalKeys = new HashSet<string> { "TERMINAL", "DESC", "ADDR" };

        /// <summary>
        /// 端子情報
        /// </summary>
        private readonly PageSymbolRecord _terminal;

        /// <summary>
        /// 始点側の配線情報
        /// </summary>
        private readonly WireInfoRecord _fromWire;

        /// <summary>
        /// 終点側の配線情報
        /// </summary>
        private readonly WireInfoRecord _toWire;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="terminalRow">端子情報行</param>
        /// <param name="wireRows">端子情報に接続している配線情報行</param>
        /// <param name="order">ページ要素並び替え順設定</param>
        public TerminalInfoRecord(DataRow terminalRow, IEnumerable<DataRow> wireRows, OrderInPage order)
        {
            this._terminal = new PageSymbolRecord(terminalRow, true);
            // A null list counts as no wires.
            int wireCount = wireRows != null ? wireRows.Count() : 0;
            switch (wireCount)
            {
                case 0:
                    this._fromWire = null;
                    this._toWire = null;
                    break;
                // A single wire always becomes the from side, and the to side stays null.
                case 1:
                    this._fromWire = new WireInfoRecord(wireRows.ElementAt(0));
                    this._toWire = null;
                    break;
                default:
                    // With two or more rows only the first two are used, and CompareOrder on their
                    // extents decides the sides. A result of 1, for example, means wire1 sorts
                    // after wire2 on this page, so wire2 becomes the from wire. A result of 0 or
                    // less keeps the query order.
                    if (2 <= wireCount)
                    {
                        var wire1 = new WireInfoRecord(wireRows.ElementAt(0));
                        var wire2 = new WireInfoRecord(wireRows.ElementAt(1));
                        var result = order.CompareOrder(wire1.GetExtents(), wire2.GetExtents());

                        if (0 < result)
                        {
                            this._fromWire = wire2;
                            this._toWire = wire1;
                        }
                        else
                        {
                            this._fromWire = wire1;
                            this._toWire = wire2;
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// 端子記号（器具番号）
        /// </summary>
        public string Tag => _terminal.Tag ?? "";

        /// <summary>
        /// 器具室番
        /// </summary>
        public string LocationNo => _terminal.LocationNo ?? "";

        /// <summary>
        /// ハンドル文字列
        /// </summary>
        public string Handle => _terminal.Handle;

        /// <summary>
        /// 図面ページを示すノードID
        /// </summary>
        public long PageNodeId => _terminal.PageNodeId;

        /// <summary>
        /// 回路記号のグループタイプ
        /// </summary>
        public SymbolGroupType SymbolGroupType => _terminal.SymbolGroupType;

        /// <summary>
        /// 親記号か？
        /// </summary>
        public bool IsParent => _terminal.IsParent;

        /// <summary>
        /// 端子記号か？
        /// </summary>
        public bool IsTerminal => _terminal.IsTerminal;

        /// <summary>
        /// 端子接続面
        /// </summary>
        public ContactType Contact => _terminal.Contact;

        /// <summary>
        /// 図面ページ上のX座標 [mm]
        /// </summary>
        public double X => _terminal.X;

        /// <summary>
        /// 図面ページ上のY座標 [mm] 
        /// </summary>
        public double Y => _terminal.Y;

        /// <summary>
        /// 端子に関する属性値を取得
        /// </summary>
        /// <param name="key">端子属性キー</param>
        /// <returns>属性値</returns>
        public string GetAsTerminalAttribute(string key)
        {
            // codeNo==1の属性のみ取得する
            var newKey = Terminal.GetAttributeKey(1);
            // Only ADDR and DESC extend the code-1 key. Any other key, including the empty key the
            // report generator sorts by, reads the base key itself.
            if (key == "ADDR" || key == "DESC")
                newKey += key;

            var ret = this._terminal.GetAttributeRow(newKey);
            // This is logged at Info on every call, which includes once per record during the
            // report sort.
            SystemManager.Instance.LOGGER.InfoFormat("端子属性取得 : key={0}, value={1}", key, ret);
            return ret;
        }

        /// <summary>
        /// 始点側情報記号（配線情報記号のキャッシュありgetter）
        /// </summary>
        /// <returns>始点側の配線情報記号</returns>
        public WireInfoRecord GetFromWireRecord()
        {
            return this._fromWire;
        }

        /// <summary>
        /// 終点側情報記号（配線情報記号のキャッシュありgetter）
        /// </summary>
        /// <returns>終点側の配線情報記号</returns>
        public WireInfoRecord GetToWireRecord()
        {
            return this._toWire;
        }

        /// <summary>
        /// 配線情報記号のgetter
        /// </summary>
        /// <param name="side">"FROM"か"TO"</param>
        /// <returns>配線情報記号</returns>
        public WireInfoRecord GetWireInfoRecord(string side)
        {
            if (side == null)
            {
                return null;
            }

            WireInfoRecord wire = null;
            // Side names are matched case-insensitively. Any other value, like null above, gives
            // null.
            switch (side.ToUpper())
            {
                case "FROM":
                    wire = this.GetFromWireRecord();
                    break;
                case "TO":
                    wire = this.GetToWireRecord();
                    break;
            }

            return wire;
        }

        /// <summary>
        /// 端子にキーが設定されていれば、そこから端子属性値を取得<br />
        /// 設定されていなければ端子記号から属性値を取得
        /// </summary>
        /// <param name="key">端子属性キー</param>
        /// <returns>端子属性値</returns>
        public string GetAttribute(string key)
        {
            // A non-empty attribute on the symbol itself takes priority over both fallbacks below.
            var value = _terminal.GetAttribute(key);
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }

            // terminalKeys uses the default case-sensitive comparer, so only TERMINAL, DESC and
            // ADDR written exactly that way reach the code-1 terminal attribute. A key like 'desc'
            // skips this branch.
            if (terminalKeys.Contains(key))
            {
                return this.GetAsTerminalAttribute(key);
            }

            // Every other key is read from the raw attribute row, and whatever that returns is
            // passed back unchanged.
            value = _terminal.GetAttributeRow(key);

            return value;
        }
    }
}
