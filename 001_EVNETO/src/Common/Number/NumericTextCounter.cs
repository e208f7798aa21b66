/*
 * Splits text that ends in a run of digits into a prefix, a number and a trailing punctuation
 * suffix, then produces successive texts by counting that number up. Parse builds the counter,
 * Countup and NextAndGetValue advance it, and GetCurrentValue formats the result. The first step
 * taken is absorbed, so the starting text itself comes out first.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace EVNETO.Common.Number
{
    /// <summary>
    /// 数値付き文字の連番生成クラス
    /// </summary>
    public class NumericTextCounter : TextNumberCounter
    {
        private readonly string prefix;
        private readonly string suffix;
        private readonly string format;

        private long currentValue;
        private bool isFirst;

        /// <summary>
        /// The lazy prefix lets the digit group take the whole last digit run: for "item007" the
        /// groups are "item", "007" and an empty suffix.
        /// </summary>
        private static readonly Regex regex = new Regex(@"^(.*?)([0-9]+)(" + Common.Utility.StringUtils.PunctuationRegexText + @"*)$");

        public static NumericTextCounter Parse(string text)
        {
            if (text == null)
            {
                return null;
            }

            Match m = regex.Match(text);
            if (m.Success == false)
            {
                return null;
            }

            string prefix = m.Groups[1].Value;
            string num = m.Groups[2].Value;
            string suffix = m.Groups[3].Value;

            return new NumericTextCounter(text, prefix, num, suffix);
        }

        /// <summary>
        /// 連番の開始テキスト
        /// </summary>
        public string RawText { get; private set; }

        internal NumericTextCounter(string rawText, string prefix, string numberText, string suffix)
        {
            this.RawText = rawText;
            this.prefix = prefix;
            this.suffix = suffix;
            // Pads to the starting digit count, so "007" gives {1:000}: 8 prints as "008", while
            // 1000 still prints in full.
            this.format = @"{0}{1:" + string.Join("", Enumerable.Repeat("0", numberText.Length)) + @"}{2}";

            // The regex leaves only digits here, but a digit run too large for a long makes
            // long.Parse throw OverflowException.
            this.currentValue = long.Parse(numberText);
            this.isFirst = true;
        }

        public string GetCurrentValue()
        {
            return string.Format(format, prefix, currentValue, suffix);
        }

        public string NextAndGetValue()
        {
            Countup(1);
            return GetCurrentValue();
        }

        public bool Countup(int count)
        {
            int countup = count;

            // The first advance consumes one step without changing the value: for "item007",
            // NextAndGetValue returns "item007", then "item008". A first Countup(3) adds only 2.
            if (this.isFirst && 0 < countup)
            {
                countup--;
                this.isFirst = false;
            }

            // Zero or negative counts, or a single first step, change nothing and return false.
            if (countup <= 0)
            {
                return false;
            }

            this.currentValue += countup;
            return true;
        }
    }
}
