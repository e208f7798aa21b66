/*
 * Picks a counter for a piece of text by trying each parser in turn and taking the first one that
 * accepts the text.
 */
namespace EVNETO.Common.Number
{
    /// <summary>
    /// 文字列から適切な文字カウンターを生成する
    /// </summary>
    public class TextNumberCounterFactory
    {
        /// <summary>
        /// アルファベット、数値、カウント不可の順に解析してカウンターを生成する
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static TextNumberCounter ParseAndCreateCounter(string text)
        {
            // The order matters: text ending in a letter, optionally followed by punctuation,
            // becomes an alphabet counter even when it also contains digits, such as "12a". Only
            // text for which the first two parsers return null reaches the uncountable counter.
            return ParseAsAlphabetTextCounter(text) ?? ParseAsNumericTextCounter(text) ?? ParseAsUncountableTextCounter(text);
        }

        /// <summary>
        /// アルファベットのカウンターとして解析する
        /// </summary>
        public static TextNumberCounter ParseAsAlphabetTextCounter(string text)
        {
            return AlphabetTextCounter.Parse(text);
        }

        /// <summary>
        /// 数値のカウンターとして解析する
        /// </summary>
        public static TextNumberCounter ParseAsNumericTextCounter(string text)
        {
            return NumericTextCounter.Parse(text);
        }

        /// <summary>
        /// カウント不可のカウンターとして解析する
        /// </summary>
        public static TextNumberCounter ParseAsUncountableTextCounter(string text)
        {
            return UncountableTextCounter.Parse(text);
        }
    }
}
