/*
 * Serializable set of drawing-style settings with default values, plus string keys and constants
 * used alongside them. The copy constructor duplicates every instance field of another StyleType.
 * The page order is kept in two forms: NumberOrder holds the integer, and its setter also converts
 * it with ToEnum into the OrderInPage value. The two stay in step only when the value is set
 * through that setter.
 */
using log4net.Repository.Hierarchy;
using System;
using System.Xml.Serialization;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.DatabaseServices;
using EVNETO.Common.Utility;
using EVNETO.PageObject;

namespace EVNETO.ProjectObject
{
    /// <summary>
    /// 描画プロパティのXMLバージョンからXML操作クラス共通の基底クラス
    /// </summary>
    [Serializable]
    public class StyleType
    {
        /// <summary>
        /// 局部回路の描画プロパティのKey
        /// </summary>
        public const string ContactTablePageTypeKey = "ContactTablePageType";

        /// <summary>
        /// カラムの描画プロパティのキー
        /// </summary>
        public const string CableTerminalExternalKey = "CableTerminalExternal";
        public const string CableTerminalInternalKey = "CableTerminalInternal";
        /// <summary>
        /// Its value is the name of the TwistSymbolWidth field.
        /// </summary>
        public const string TwistSymbolWidthKey = "TwistSymbolWidth";

        /// <summary>
        /// ロケーションを単数扱い
        /// </summary>
        public const bool SingleLocationTerminal = true;

        /// <summary>
        /// 文字列同士の重なりスタイル
        /// </summary>
        public int OverlapString = 0;

        /// <summary>
        /// 線同士の交差スタイル
        /// </summary>
        public int WireCross;

        /// <summary>
        /// 線のT字点スタイル
        /// </summary>
        public int WireTMark;

        /// <summary>
        /// ゾーングリットを取るための値
        /// </summary>
        public int ZuwakuGrid = 0;

        /// <summary>
        /// XRef描画スタイル
        /// </summary>
        public int XrefStyle = 0;

        /// <summary>
        /// XrefStyle の値 (0: ページ番号-アドレス, 1: ページ名-アドレス)
        /// </summary>
        public static class XrefStyleValue
        {
            /// <summary>
            /// Matches the default value 0 of XrefStyle.
            /// </summary>
            public const int Off = 0;
        }

        /// <summary>
        /// 接続点のスタイル
        /// </summary>
        public int ConnectPointShape = 0;

        /// <summary>
        /// カラムの表示/非表示フラグ
        /// </summary>
        public bool IgnoreCableTerminal = false;

        /// <summary>
        /// ロケーション名
        /// </summary>
        public string LocTE = "";
        public string LocTI = "";
        public string LocCE = "";
        public string LocCI = "";

        /// <summary>
        /// ケーブル名
        /// </summary>
        public string CableExternal = "";
        public string CableInternal = "";

        /// <summary>
        /// ロケーションスパン
        /// </summary>
        public double LocSpan = 0.5;

        /// <summary>
        /// 接続点のサイズ
        /// </summary>
        public double ConnectPointSize = 1.0;

        /// <summary>
        /// ジャンプマークの半径
        /// </summary>
        public double JumpSymbolRadius = 1.0;

        /// <summary>
        /// 配線表示位置
        /// </summary>
        public int ContactTablePageType = 0;

        /// <summary>
        /// よじりマークの幅
        /// </summary>
        public double TwistSymbolWidth = 5;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StyleType()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="style">代入元</param>
        public StyleType(StyleType style)
        {
            // Assigned through the NumberOrder setter, so the copy's OrderInPage is recomputed
            // from the integer and not left at its default.
            NumberOrder = style.NumberOrder;
            ZuwakuGrid = style.ZuwakuGrid;
            XrefStyle = style.XrefStyle;
            LocTE = style.LocTE;
            LocTI = style.LocTI;
            LocCE = style.LocCE;
            LocCI = style.LocCI;
            CableExternal = style.CableExternal;
            CableInternal = style.CableInternal;
            LocSpan = style.LocSpan;
            WireCross = style.WireCross;
            WireTMark = style.WireTMark;
            OverlapString = style.OverlapString;
            ConnectPointShape = style.ConnectPointShape;
            ConnectPointSize = style.ConnectPointSize;
            JumpSymbolRadius = style.JumpSymbolRadius;
            ContactTablePageType = style.ContactTablePageType;
            TwistSymbolWidth = style.TwistSymbolWidth;
            // Every instance field is listed here. A new field must be added here too, or copies
            // will keep its default value.
            IgnoreCableTerminal = style.IgnoreCableTerminal;
        }

        /// <summary>
        /// ベース参照ページ、端子側優先の切り替え(列挙型)
        /// </summary>
        public OrderInPage OrderInPage
        {
            // Read-only; to change it, set NumberOrder.
            get { return _order; }
        }

        /// <summary>
        /// ベース参照ページ、端子側優先の切り替え(int)
        /// </summary>
        public int NumberOrder
        {
            get { return _numberOrder; }
            set
            {
                // Both backing fields come from the same integer, so OrderInPage reflects the last
                // value assigned here.
                _order = value.ToEnum();
                _numberOrder = value;
            }
        }

        /// <summary>
        /// A default-built instance never runs the setter, so _order stays at the enum's zero value
        /// and _numberOrder at 0, and ToEnum is never applied.
        /// </summary>
        private OrderInPage _order;
        private int _numberOrder;
    }
}
