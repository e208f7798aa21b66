/*
 * Text helpers for values headed into the database and for sorting. They double single quotes for
 * SQL, extract the first number in a string with a regex, and map full-width Latin letters and
 * digits to ASCII. NumericStringComparer uses GetNumberFromString, so strings whose text before
 * the number matches are ordered by numeric value, for example "item2" before "item10".
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVNETO.Common.Utility
{
    /// <summary>
    /// 文字列をDBに入力する前の変換ユーティリティクラス
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// 句読点の正規表現文字列
        /// </summary>
        /// <remarks>対象文字列：!#$%&()-=^~|@`[]{};:+*,./?_</remarks>
        public static readonly string PunctuationRegexText = @"[\x20-\x2f\x3a-\x40\x5b-\x60\x7b-\x7e]";

        /// <summary>
        /// 英数字・句読点
        /// </summary>
        public static readonly string AlphaNumPuncRegexText = @"[a-zA-Z0-9\x20-\x2f\x3a-\x40\x5b-\x60\x7b-\x7e]";

        /// <summary>
        /// フォルダ/ファイル作成禁止文字
        /// </summary>
        public static readonly char[] InvalidNodeNameChars = Path.GetInvalidFileNameChars().Union(new[] {Convert.ToChar("'")}).ToArray();

        /// <summary>
        /// 文字列中のシングルクォーテーションをシングルクォーテーション2つ（''）に変換する
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string EscapeSql(this string val)
        {
            // A null value becomes an empty string; otherwise each quote is doubled, so it's
            // becomes it''s.
            if (val == null) return string.Empty;
            return val.Replace("'", "''");
        }

        /// <summary>
        /// 文字列に含まれる数値部分のみを取得する
        /// </summary>
        /// <param name="val"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static string GetNumberFromString(string val, string pattern = @"\d+([.][0-9]+)?")
        {
            // Only the first match is returned. "Pipe 12.5 x 3" gives "12.5", and ".5" gives "5"
            // because the default pattern needs a digit before the point.
            if (string.IsNullOrEmpty(val))
            {
                return string.Empty;
            }

            // A null or empty pattern, as passed by a comparer whose Pattern is unset, falls back
            // to the default.
            if (string.IsNullOrEmpty(pattern))
            {
                pattern = @"\d+([.][0-9]+)?";
            }

            // A new Regex is built on every call, including every comparison made by
            // NumericStringComparer.
            Regex regex = new Regex(pattern);
            Match match = regex.Match(val);

            if (match.Success)
            {
                return match.Value;
            }
            return string.Empty;
        }


        /// <summary>
        /// 全角数字を半角数字に変換
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string FullToHalfNumber(string s)
        {
            // Full-width digits are contiguous, so each one shifts by the same offset to ASCII,
            // for example '３' to '3'. A null s throws.
            return Regex.Replace(s, @"[０-９]", p => ((char)(p.Value[0] - '０' + '0')).ToString());
        }

        /// <summary>
        /// 全角英字を半角英字に変換
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string FullToHalfAlphabet(string s)
        {
            // Lower-case and upper-case full-width letters are each contiguous ranges, so the same
            // offset shift works per case.
            var tmp = Regex.Replace(s, @"[ａ-ｚ]", p => ((char)(p.Value[0] - 'ａ' + 'a')).ToString());
            return Regex.Replace(tmp, @"[Ａ-Ｚ]", p => ((char)(p.Value[0] - 'Ａ' + 'A')).ToString());
        }

        /// <summary>
        /// 全角数字、英字を半角変換
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string FullToHalfAlNum(string s)
        {
            // Letters are converted first, then digits; each pass changes only its own range, so
            // the order does not change the result.
            var tmp = FullToHalfAlphabet(s);
            return FullToHalfNumber(tmp);
        }
    }

    /// <summary>
    /// 文字列内の数値列のみで比較する IComparer
    /// </summary>
    /// <remarks>
    /// 文字列にマッチしない場合は文字列の大小で比較する
    /// </remarks>
    public class NumericStringComparer : System.Collections.Generic.IComparer<string>
    {
        /// <summary>
        /// 数値部分抽出用正規表現
        /// </summary>
        public string Pattern { get; set; }

        /// <summary>
        /// 文字列のxとyを比較して相対的な値を返す。
        /// 文字列中の数値部分のみで比較する
        /// </summary>
        /// <param name="x">比較対象の1つ。xはyより小さいかもしれないし、同じかもしれないし、大きいかもしれない。</param>
        /// <param name="y">比較対象のもう1つ。</param>
        /// <returns>
        /// xがyより小さい場合は負の値と、xがyに等しい場合はゼロと、xがyより大きい場合は正の値。
        /// </returns>
        public int Compare(string x, string y)
        {
            var x1 = x;
            var y1 = y;

            // Each side is reduced to its first number under Pattern, or under the default pattern
            // when Pattern is null.
            var x1num = StringUtils.GetNumberFromString(x1, this.Pattern);
            var y1num = StringUtils.GetNumberFromString(y1, this.Pattern);

            // どちらかの文字列が数値と一致しない場合は文字列で比較する
            if (string.IsNullOrEmpty(x1num) || string.IsNullOrEmpty(y1num))
            {
                // When either side has no number, the whole strings are compared with
                // string.Compare.
                return string.Compare(x1, y1);
            }

            // The text before the number is compared first. "A10" and "B2" are ordered by "A"
            // against "B", while "A10" and "A2" share "A", so 2 against 10 decides.
            var x1base = x1.Substring(0, x1.IndexOf(x1num));
            var y1base = y1.Substring(0, y1.IndexOf(y1num));

            if (x1base != y1base)
            {
                return x1base.CompareTo(y1base);
            }

            // 数値で比較する
            double x1Val = 0;
            double y1Val = 0;

            if (!(double.TryParse(x1num, out x1Val) && double.TryParse(y1num, out y1Val)))
            {
                // If either number fails to parse, which a custom Pattern can cause, the two
                // strings are reported as equal.
                return 0;
            }

            var ret = x1Val.CompareTo(y1Val);

            if (ret == 0)
            {
                // 末尾が"_0"などの場合は文字列で比較する
                ret = x1.CompareTo(y1);
            }

            return ret;
        }
    }
}
