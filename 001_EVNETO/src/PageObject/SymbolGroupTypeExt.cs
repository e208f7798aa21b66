/*
 * Converts the symbol group enum to and from one-letter codes and short numbers, and reports which
 * group a value belongs to. Only the two forward tables, keyed by letter and by number, are
 * written out by hand. The two reverse tables are built from them when the type is first
 * initialised. The From methods fall back to DefaultSymbolGroupType (Normal) for unknown input.
 * The To methods index the reverse tables directly, so a value with no entry throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.PageObject
{
    public static class SymbolGroupTypeExt
    {
        /// <summary>
        /// 一般的な図記号か判定します。<br/>
        /// SymbolGroupType.Primary/Group/Normalであればtrue
        /// </summary>
        /// <returns></returns>
        public static bool IsCircuitSymbol(this SymbolGroupType type)
        {
            // Device is not in this set, so symbols used only in device connection diagrams are
            // excluded.
            return type == SymbolGroupType.Primary
                || type == SymbolGroupType.Group
                || type == SymbolGroupType.Normal;
        }

        /// <summary>
        /// 機器接続図の図記号に使用されているか判定します。<br/>
        /// SymbolGroupType.Deviceであればtrue
        /// </summary>
        /// <returns></returns>
        public static bool IsDeviceSymbol(this SymbolGroupType type)
        {
            return type == SymbolGroupType.Device;
        }

        /// <summary>
        /// 一次回路かを判定します。<br/>
        /// SymbolGroupType.Primaryであればtrue
        /// </summary>
        /// <returns></returns>
        public static bool IsPrimary(this SymbolGroupType type)
        {
            return type == SymbolGroupType.Primary;
        }
        
        /// <summary>
        /// 回路集計の対象図記号か判定します。<br/>
        /// SymbolGroupType.Primary/Groupであればtrue
        /// </summary>
        /// <returns></returns>
        public static bool IsCountableCircuitSymbol(this SymbolGroupType type)
        {
            // Unlike IsCircuitSymbol, this leaves Normal out: Normal gives true there but false
            // here, so only Primary and Group are counted.
            return type == SymbolGroupType.Primary
                || type == SymbolGroupType.Group;
        }
        
        /// <summary>
        /// SymbolGroupTypeを一文字の文字列に変換します。
        /// </summary>
        /// <returns>一文字の文字列</returns>
        public static string ToSingleLetterCode(this SymbolGroupType type)
        {
            // Looks up the table derived from fromSingleLetterCode, so Primary gives "P" and
            // Normal gives "N". There is no fallback here.
            return toSingleLetterCode[type];
        }

        /// <summary>
        /// SymbolGroupTypeを生成します。<br/>
        /// キーの文字列がSymbolGroupTypeに定義されていない場合は、IJE.PageObject.SymbolGroupTypeExt.DefaultSymbolGroupType(Normal)と同等の値を返します。
        /// </summary>
        /// <param name="letter">IJE.PageObject.SymbolGroupType.ToSingleLetterCode()で変換される文字列</param>
        /// <returns>SymbolGroupTypeインスタンス</returns>
        public static SymbolGroupType FromSingleLetterCode(string letter)
        {
            // The null check must come first because Dictionary.ContainsKey throws
            // ArgumentNullException on a null key. Keys compare case-sensitively, so "p" falls
            // back to Normal rather than Primary.
            if (letter is null
                || !fromSingleLetterCode.ContainsKey(letter))
            {
                return DefaultSymbolGroupType;
            }
            return fromSingleLetterCode[letter];
        }

        /// <summary>
        /// SymbolGroupTypeを数値に変換します。
        /// </summary>
        /// <returns>short型の値</returns>
        public static short ToNumber(this SymbolGroupType type)
        {
            return toNumberCode[type];
        }

        /// <summary>
        /// SymbolGroupTypeを生成します。<br/>
        /// キーの数値がSymbolGroupTypeに定義されていない場合は、IJE.PageObject.SymbolGroupTypeExt.DefaultSymbolGroupType(Normal)と同等の値を返します。
        /// </summary>
        /// <param name="code">IJE.PageObject.SymbolGroupType.ToNumber()で変換される数値</param>
        /// <returns>SymbolGroupTypeインスタンス</returns>
        public static SymbolGroupType FromNumber(short code)
        {
            // For example, 3 gives Device, while 7 or -1 gives Normal. Since Normal is also code
            // 0, an unknown code and 0 parse to the same value.
            if (!fromNumberCode.ContainsKey(code))
            {
                return DefaultSymbolGroupType;
            }
            return fromNumberCode[code];
        }

        /// <summary>
        /// メンバ変数初期化等で使用されるデフォルト値。<br/>
        /// 後方互換性維持のためNormalとしている。
        /// </summary>
        public static readonly SymbolGroupType DefaultSymbolGroupType = SymbolGroupType.Normal;

        /// <summary>
        /// SymbolGroupType生成用データ。<br/>
        /// FromHogehoge()系ビルドメソッドの追加/変更/削除を行う際は、本辞書に変更を加えてください。
        /// </summary>
        private static readonly IDictionary<string, SymbolGroupType> fromSingleLetterCode = new Dictionary<string, SymbolGroupType>()
        {
            {"D" , SymbolGroupType.Device },
            {"P" , SymbolGroupType.Primary },
            {"G" , SymbolGroupType.Group },
            {"N" , SymbolGroupType.Normal },
        };
        /// <summary>
        /// Number codes run from 0 to 3, and Normal holds code 0, the same value that FromNumber
        /// falls back to.
        /// </summary>
        private static readonly IDictionary<short, SymbolGroupType> fromNumberCode = new Dictionary<short, SymbolGroupType>()
        {
            {0 , SymbolGroupType.Normal },
            {1 , SymbolGroupType.Primary },
            {2 , SymbolGroupType.Group },
            {3 , SymbolGroupType.Device },
        };

        /// <summary>
        /// SymbolGroupType出力用データ。<br/>
        /// ToHogehoge()系ビルドメソッドの追加/変更/削除を行う際は、上記の辞書に変更を加えてください。
        /// </summary>
        private static readonly IDictionary<SymbolGroupType, string> toSingleLetterCode = fromSingleLetterCode.ToLookup(pair => pair.Value, pair => pair.Key).ToDictionary(group => group.Key, group => group.AsEnumerable().First());
        /// <summary>
        /// Both reverse tables group the forward pairs by enum value and keep the first key of each
        /// group, so if two codes ever map to one value, the earlier entry is what the To methods
        /// output. Static fields initialise in textual order, so these must stay below the forward
        /// tables they read, or the type initialiser fails on a null source.
        /// </summary>
        private static readonly IDictionary<SymbolGroupType, short> toNumberCode = fromNumberCode.ToLookup(pair => pair.Value, pair => pair.Key).ToDictionary(group => group.Key, group => group.AsEnumerable().First());
    }

}
