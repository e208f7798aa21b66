using System.Collections.Generic;

using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    /// <summary>
    /// 座枠情報
    /// </summary>
    public class ZuwakuInfo
    {
        /// <summary>
        /// 用紙高さ
        /// </summary>
        public double PaperHeight = 0;
        /// <summary>
        /// 用紙幅
        /// </summary>
        public double PaperWidth = 0;
        /// <summary>
        /// 余白上
        /// </summary>
        public double MarginTop = 0;
        /// <summary>
        /// 余白下
        /// </summary>
        public double MarginBottom = 0;
        /// <summary>
        /// 余白右
        /// </summary>
        public double MarginRight = 0;
        /// <summary>
        /// 余白左
        /// </summary>
        public double MarginLeft = 0;
        /// <summary>
        /// ADDRESS 表示 行方向
        /// </summary>
        public AddressLineType AddressLine = 0;
        /// <summary>
        /// ADDRESS 番地数字フラグ 列方向
        /// </summary>
        public NumberType ColNumberFlg = 0;
        /// <summary>
        /// ADDRESS 番地数字範囲 列方向
        /// </summary>
        public int ColCount = 0;
        /// <summary>
        /// ADDRESS 番地数字フラグ 行方向
        /// </summary>
        public NumberType RowNumberFlg = 0;
        /// <summary>
        /// ADDRESS 番地数字範囲 行方向
        /// </summary>
        public int RowCount = 0;
        /// <summary>
        /// ADDRESS 高さ
        /// </summary>
        public double AddressHeigh = 0;
        /// <summary>
        /// ADDRESS 幅
        /// </summary>
        public double AddressWidth = 0;
        /// <summary>
        /// 余白線部分の数字
        /// 数値データの場合は数値
        /// 文字データの場合は数字
        /// </summary>
        public string NoAddressNumber = "";
        /// <summary>
        /// 余白線部分の文字列
        /// 数値データの場合は空文字
        /// 文字データの場合は文字
        /// </summary>
        public string NoAddressString = "";
        /// <summary>
        /// 座標基点
        /// </summary>
        public Point3d BasePoint;
        /// <summary>
        /// 列方向の刻み幅の単位
        /// </summary>
        public bool SelectCountTypeCol = true;
        /// <summary>
        /// 行方向の刻み幅の単位
        /// </summary>
        public bool SelectCountTypeRow = true;

        /// <summary>
        /// 文字・数字の格納パス
        /// </summary>
        public string Path = "";

        /// <summary>
        /// 文字・数字　行方向の文字列
        /// </summary>
        public string AddressColNames = "";
        /// <summary>
        /// 文字・数字　列方向の文字列
        /// </summary>
        public string AddressRowNames = "";

        /// <summary>
        /// Address表示方向種別
        /// </summary>
        public enum AddressLineType
        {
            /// <summary>
            /// RowCol is 0, so a new ZuwakuInfo with AddressLine = 0 shows addresses in both
            /// directions.
            /// </summary>
            RowCol = 0,
            Row,
            Col,
            None
        }
        /// <summary>
        /// Address値種別
        /// </summary>
        public enum NumberType
        {
            /// <summary>
            /// String is 0, so both number flags start as String by default.
            /// </summary>
            String = 0,
            Number
        }

        /// <summary>
        /// 文字列を追加(列)
        /// </summary>
        /// <param name="value">追加する文字列</param>
        public void AddAddressColName(string value)
        {
            // The first name is stored without a comma so the list never starts with an empty
            // entry.
            if (string.IsNullOrEmpty(AddressColNames))
            {
                AddressColNames = value;
            }
            else
            {
                // Names are comma-joined, so a value that itself contains a comma splits into
                // separate names when read back.
                AddressColNames += "," + value;
            }
        }
        /// <summary>
        /// 文字列を追加(行)
        /// </summary>
        /// <param name="value">追加する文字列</param>
        public void AddAddressRowName(string value)
        {
            if (string.IsNullOrEmpty(AddressRowNames))
            {
                AddressRowNames = value;
            }
            else
            {
                AddressRowNames += "," + value;
            }
        }

        /// <summary>
        /// 文字列を取得する(列)
        /// </summary>
        /// <returns>文字列順次呼出用イテレータ</returns>
        public IEnumerable<string> GetAddressColName()
        {
            // When AddressColNames is empty, Split returns one empty string, so callers get a
            // single "" instead of no items; a null field throws when enumeration starts.
            var strs = AddressColNames.Split(',');
            foreach (var s in strs)
            {
                yield return s;
            }
        }
        /// <summary>
        /// 文字列を取得する(行)
        /// </summary>
        /// <returns>文字列順次呼出用イテレータ</returns>
        public IEnumerable<string> GetAddressRowName()
        {
            // Same split rules as the column list: empty gives one "" and null throws on first
            // enumeration.
            var strs = AddressRowNames.Split(',');
            foreach (var s in strs)
            {
                yield return s;
            }
        }
    }
}
