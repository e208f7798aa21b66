/*
 * Treats a text with no number as a counter. The first advance yields the starting text, and every
 * later advance yields an empty string. Null input becomes an empty string.
 */
namespace EVNETO.Common.Number
{
    /// <summary>
    /// 文字の連番生成クラス
    /// </summary>
    public class UncountableTextCounter : TextNumberCounter
    {
        private int counter;

        public static UncountableTextCounter Parse(string text)
        {
            return new UncountableTextCounter(text ?? string.Empty);
        }

        /// <summary>
        /// 連番の開始テキスト
        /// </summary>
        public string RawText { get; private set; }

        internal UncountableTextCounter(string rawText)
        {
            this.RawText = rawText;
            // Starting at -1 makes the first Countup(1) reach 0, where GetCurrentValue still
            // returns RawText. At 1 or more it returns empty.
            this.counter = -1;
        }

        public string GetCurrentValue()
        {
            if (0 < this.counter)
            {
                return string.Empty;
            }
            else
            {
                return RawText;
            }
        }

        public string NextAndGetValue()
        {
            Countup(1);
            return GetCurrentValue();
        }

        public bool Countup(int count)
        {
            this.counter += count;
            return 0 < this.counter;
        }
    }
}
