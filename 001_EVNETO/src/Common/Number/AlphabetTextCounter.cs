/*
 * Counts through the letters of the alphabet inside a piece of text. Parse splits the text into
 * what comes before its last letter, that letter, and any trailing punctuation, and Countup
 * advances only the letter. Upper and lower case each wrap within their own range, so 'Z' goes to
 * 'A' and 'z' goes to 'a'. The first step after construction is used up without advancing, so the
 * first value returned is the parsed letter itself.
 */
using System;
using System.Text.RegularExpressions;
using EVNETO.Common.Utility;

namespace EVNETO.Common.Number
{
    /// <summary>
    /// アルファベットの文字カウンター
    /// </summary>
    public class AlphabetTextCounter : TextNumberCounter
    {
        private readonly string prefix;
        private readonly string suffix;
        private char currentValue;
        private bool isFirst;
        /// <summary>
        /// The greedy prefix makes the letter group match the last letter in the text, and only
        /// punctuation may follow it. For example, "X1a" gives prefix "X1", letter 'a' and an empty
        /// suffix, while "a1" does not match.
        /// </summary>
        private readonly static Regex regex = new Regex("^(.*)([a-zA-Z])(" + StringUtils.PunctuationRegexText + "*)$");

        /// <summary>
        /// AlphabetTextCounterを作成する
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static AlphabetTextCounter Parse(string text)
        {
            if (text == null)
            {
                return null;
            }

            var match = regex.Match(text);
            if (!match.Success)
            {
                // Null tells the caller that the text does not end in a letter, so another counter
                // type can be tried.
                return null;
            }

            return new AlphabetTextCounter(text, match.Groups[1].Value, match.Groups[2].Value, match.Groups[3].Value);
        }

        /** Raw text */
        public string RawText { get; private set; }

        internal AlphabetTextCounter(string rawText, string prefix, string letter, string suffix)
        {
            this.RawText = rawText;
            this.prefix = prefix;
            this.suffix = suffix;
            this.currentValue = letter.ToCharArray()[0];
            this.isFirst = true;
        }

        /// <summary>
        /// 現在値を取得する
        /// </summary>
        /// <returns></returns>
        public string GetCurrentValue()
        {
            return String.Format("{0}{1}{2}", prefix, new string(currentValue, 1), suffix);
        }

        /// <summary>
        /// 次の値を取得する
        /// </summary>
        /// <returns></returns>
        public string NextAndGetValue()
        {
            // The first call after Parse returns the original text unchanged, because the first
            // step is skipped.
            Countup(1);
            return GetCurrentValue();
        }

        /// <summary>
        /// カウントアップする
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public bool Countup(int count)
        {
            if (count < 0)
            {
                //負のカウントはカウントアップ不可
                return false;
            }
            bool ret = false;
            for (int i = 0; i < count; ++i)
            {
                // Example from 'a': Countup(1) leaves 'a' and returns false, while Countup(2) on a
                // fresh counter gives 'b' and returns true.
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {//1回のコードを実行してカウントアップさせる。指定カウント分まわす
                    switch (this.currentValue)
                    {
                        case 'Z':
                            this.currentValue = 'A';
                            break;
                        case 'z':
                            this.currentValue = 'a';
                            break;
                        default:
                            // The regex admits only ASCII letters, so for any letter other than
                            // 'Z' or 'z' this moves to the next letter.
                            this.currentValue++;
                            break;
                    }
                    ret = true;
                }
            }
            // Returns true only if the letter actually moved; a count of 0 also returns false.
            return ret;
        }
    }
}
