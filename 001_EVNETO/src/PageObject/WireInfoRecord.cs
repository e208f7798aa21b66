/*
 * Wraps one row of the wire-element query, joined with its wire-number symbol, as a read-only
 * record. The constructor reads each column through the private Get* helpers. Those helpers turn a
 * missing column or a DB NULL into null, so the record can be filled from QueryWireInfo or from
 * any result set that carries only some of those columns. Start and end coordinates are exposed as
 * points and as a bounding box. The wire-definition values taken from the symbol table are
 * reachable only through GetWireDefValue, by attribute key.
 */
using System;
using System.Data;
using EVNETO.Common.Page;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    /// <summary>
    /// 配線要素（DWG_WireElement）の1行と、その線番シンボル（DWG_SenbanSymbol）の線仕様
    /// </summary>
    public class WireInfoRecord
    {
        /// <summary>
        /// 配線要素と線番シンボルを結合して取得するSQL。
        /// 線番の無い配線も必要な場合は INNER JOIN を LEFT JOIN に置き換えて使う。
        /// </summary>
        public static readonly string QueryWireInfo =
            "SELECT W.Handle, W.PageNodeId, W.LinkIndex, W.SignalCode, W.WireNo, W.WireNoHandle, W.WireNoPageNodeId," +
            " W.FromX, W.FromY, W.FromHandle, W.FromTerminalNo, W.ToX, W.ToY, W.ToHandle, W.ToTerminalNo," +
            " N.WireName, N.Color, N.Kind, N.Width, N.Desc, N.WireNumberType" +
            " FROM DWG_WireElement W" +
            " INNER JOIN DWG_SenbanSymbol N ON (W.WireNoPageNodeId = N.PageNodeId AND W.WireNoHandle = N.Handle)" +
            " ORDER BY W.PageNodeId, W.Handle, W.LinkIndex";

        /// <summary>
        /// コンストラクタ（配線のハンドルは WireHandle 列があればその値、無ければ Handle 列）
        /// </summary>
        /// <param name="row">配線要素の列を含む行</param>
        public WireInfoRecord(DataRow row)
        {
            // A WireHandle column, when the row has one, is preferred over Handle; if neither
            // column exists the handle is null.
            Handle = GetString(row, row.Table.Columns.Contains("WireHandle") ? "WireHandle" : "Handle");
            // A missing or NULL page id becomes -1, because PageNodeId is not nullable.
            PageNodeId = GetLong(row, "PageNodeId") ?? -1;
            SignalCode = GetString(row, "SignalCode");
            WireNo = GetString(row, "WireNo");
            FromSymbolHandle = GetString(row, "FromHandle");
            ToSymbolHandle = GetString(row, "ToHandle");
            FromTerminalNo = GetInt(row, "FromTerminalNo");
            ToTerminalNo = GetInt(row, "ToTerminalNo");
            // Start coordinates fall back to 0.0. End coordinates stay nullable so that ToPoint
            // and GetExtents can detect a wire without an end point.
            FromX = GetDouble(row, "FromX") ?? 0.0;
            FromY = GetDouble(row, "FromY") ?? 0.0;
            ToX = GetDouble(row, "ToX");
            ToY = GetDouble(row, "ToY");

            // These columns come from the joined symbol table. If the row lacks them, they are
            // null and GetWireDefValue returns null for their keys.
            WireName = GetString(row, "WireName");
            WireColor = GetString(row, "Color");
            WireKind = GetString(row, "Kind");
            WireWidth = GetString(row, "Width");
            WireDesc = GetString(row, "Desc");
            WireNumberType = GetString(row, "WireNumberType");
        }

        /// <summary>配線要素のハンドル</summary>
        public string Handle { get; private set; }

        /// <summary>ページノードID</summary>
        public long PageNodeId { get; private set; }

        /// <summary>信号記号</summary>
        public string SignalCode { get; private set; }

        /// <summary>線番</summary>
        public string WireNo { get; private set; }

        /// <summary>始点側シンボルのハンドル</summary>
        public string FromSymbolHandle { get; private set; }

        /// <summary>終点側シンボルのハンドル</summary>
        public string ToSymbolHandle { get; private set; }

        /// <summary>始点側の端子番号</summary>
        public int? FromTerminalNo { get; private set; }

        /// <summary>終点側の端子番号</summary>
        public int? ToTerminalNo { get; private set; }

        /// <summary>始点X</summary>
        public double FromX { get; private set; }

        /// <summary>始点Y</summary>
        public double FromY { get; private set; }

        /// <summary>終点X（終点が無い場合null）</summary>
        public double? ToX { get; private set; }

        /// <summary>終点Y（終点が無い場合null）</summary>
        public double? ToY { get; private set; }

        /// <summary>始点</summary>
        public Point3d FromPoint
        {
            // Z is fixed at 0.0; only X and Y come from the row.
            get { return new Point3d(FromX, FromY, 0.0); }
        }

        /// <summary>終点（無い場合null）</summary>
        public Point3d? ToPoint
        {
            get
            {
                // Both end coordinates must be present; a row with only ToX or only ToY still
                // yields no end point.
                if (!ToX.HasValue || !ToY.HasValue)
                {
                    return null;
                }
                return new Point3d(ToX.Value, ToY.Value, 0.0);
            }
        }

        /// <summary>配線要素のID（ページノードIDとハンドル）</summary>
        public IJEObjId EVNETOId
        {
            get { return new IJEObjId(PageNodeId, Handle); }
        }

        private string WireName { get; set; }
        private string WireColor { get; set; }
        private string WireKind { get; set; }
        private string WireWidth { get; set; }
        private string WireDesc { get; set; }
        private string WireNumberType { get; set; }

        /// <summary>
        /// 線情報定義属性値を取得（SENBAN, WIREDEFNAME, WIREDEFCOLOR, WIREDEFKIND, WIREDEFWIDTH, WIREDEFDESC）
        /// </summary>
        public string GetWireDefValue(string key)
        {
            // Keys are compared exactly against the AttributeKey constants. Senban returns the
            // wire number taken from the element row; the other keys return values from the symbol
            // table.
            switch (key)
            {
                case AttributeKey.Senban.Key:
                    return WireNo;
                case AttributeKey.WireDefName.Key:
                    return WireName;
                case AttributeKey.WireDefColor.Key:
                    return WireColor;
                case AttributeKey.WireDefKind.Key:
                    return WireKind;
                case AttributeKey.WireDefWidth.Key:
                    return WireWidth;
                case AttributeKey.WireDefDesc.Key:
                    return WireDesc;
            }
            // Any key not listed above, including null, returns null rather than throwing.
            return null;
        }

        /// <summary>
        /// 始点と終点を囲む範囲
        /// </summary>
        public Extents3d GetExtents()
        {
            Point3d from = FromPoint;
            // With no end point the box collapses to the start point. Example: from (5,2) and to
            // (1,4) give min (1,2) and max (5,4).
            Point3d to = ToPoint ?? from;
            return new Extents3d(
                new Point3d(Math.Min(from.X, to.X), Math.Min(from.Y, to.Y), 0.0),
                new Point3d(Math.Max(from.X, to.X), Math.Max(from.Y, to.Y), 0.0));
        }

        private static object GetValue(DataRow row, string column)
        {
            // An absent column and a DBNull are treated the same, so every typed getter below sees
            // plain null for both.
            if (!row.Table.Columns.Contains(column))
            {
                return null;
            }
            object value = row[column];
            return value is DBNull ? null : value;
        }

        private static string GetString(DataRow row, string column)
        {
            object value = GetValue(row, column);
            return value == null ? null : Convert.ToString(value);
        }

        private static long? GetLong(DataRow row, string column)
        {
            object value = GetValue(row, column);
            // Non-null values go straight to Convert.ToInt64, so a non-numeric string here throws
            // instead of returning null.
            return value == null ? (long?)null : Convert.ToInt64(value);
        }

        private static double? GetDouble(DataRow row, string column)
        {
            object value = GetValue(row, column);
            return value == null ? (double?)null : Convert.ToDouble(value);
        }

        private static int? GetInt(DataRow row, string column)
        {
            object value = GetValue(row, column);
            if (value == null)
            {
                return null;
            }
            int result;
            // Strings are parsed with TryParse, so "12" gives 12 and "A" gives null instead of an
            // exception. Other types go through Convert.ToInt32, so 3.0 gives 3 and fractional
            // doubles are rounded.
            if (value is string)
            {
                return int.TryParse((string)value, out result) ? result : (int?)null;
            }
            return Convert.ToInt32(value);
        }
    }
}
