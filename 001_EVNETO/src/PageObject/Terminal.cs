/*
 * Builds and recognises terminal attribute keys and holds one terminal's index, address and
 * description. A key is "TERMINAL" followed by a two-digit zero-padded index, optionally followed
 * by "ADDR" or "DESC" for the terminal's individual attributes. GetAttributeKey and the No
 * property share the same number format.
 */
using System;

using Valrolio.Quavirel.DatabaseServices;

using EVNETO.Common.Utility;

namespace EVNETO.PageObject
{
    /// <summary>
    /// 端子
    /// </summary>
    public class Terminal
    {
        /// <summary>
        /// 連番フォーマット。0でパディングした2桁。
        /// </summary>
        private const string FormatNo = "{0:D2}";

        /// <summary>
        /// 指定したインデックスの、属性キーを取得する。
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>属性キー</returns>
        public static string GetAttributeKey(int index)
        {
            // For example, index 3 gives "TERMINAL03". An index of 100 or more gives three digits,
            // and the resulting key fails IsAttributeKey's length check.
            return "TERMINAL" + String.Format(FormatNo, index);
        }

        /// <summary>
        /// 属性キーならtrueを返す。接続端子個別属性も含む。
        /// </summary>
        /// <param name="key">属性キー</param>
        /// <returns>属性キー判定結果</returns>
        public static bool IsAttributeKey(string key)
        {
            if (key == null)
            {
                return false;
            }

            var length = key.Length;
            // Only lengths 10 (the base key) and 14 (the base key plus a four-letter suffix) get
            // past this check.
            if (length < AttributeKeyBaseLength || (length != AttributeKeyBaseLength && length != AttributeKeyOptionLength))
            {
                return false;
            }

            if (!key.StartsWith("TERMINAL"))
            {
                return false;
            }

            // 接続端子個別属性
            if (length == AttributeKeyOptionLength && !key.EndsWith("ADDR") && !key.EndsWith("DESC"))
            {
                // For example, "TERMINAL05ADDR" passes and "TERMINAL05NAME" fails. A 10-character
                // key skips the suffix check.
                return false;
            }

            return true;
        }

        /// <summary>
        /// 属性キーの基本長さ
        /// </summary>
        public static readonly int AttributeKeyBaseLength = "TERMINAL".Length + 2;

        /// <summary>
        /// 属性キーの接続端子個別属性の長さ
        /// </summary>
        private static readonly int AttributeKeyOptionLength = AttributeKeyBaseLength + 4;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="index">端子のインデックス</param>
        public Terminal(int index)
        {
            Index = index;
        }

        /// <summary>
        /// 端子のインデックス
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// 端子の連番文字列
        /// </summary>
        public string No
        {
            get
            {
                // Uses the same two-digit format as GetAttributeKey, so for indexes 0 to 99, No
                // equals the last two characters of this terminal's base key.
                return String.Format(FormatNo, Index);
            }
        }

        /// <summary>
        /// 端子の尺
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 端子の名称
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 文字列化する
        /// </summary>
        /// <returns>文字列</returns>
        public override string ToString()
        {
            return $"Terminal[no={No},addr={Address},desc={Description}]";
        }
    }
}
