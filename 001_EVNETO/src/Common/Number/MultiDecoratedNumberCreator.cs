/*
 * Builds a sequence of labels of the form header + number + footer, where the header and footer
 * are comma-separated lists and the number can advance with the position. Each call to Next moves
 * one shared index. GetIndex turns that index into a position within a group of NumUnit items,
 * GetTextValue picks or counts up the header and footer for that position, and GetCurrentNumber
 * derives the number from the same index. Next must run before the first value is read, because
 * the index starts at -1. DecoratedNumberCounter separately splits one tag into a header, its last
 * run of digits and a footer, and steps the number up or down while keeping its zero padding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using EVNETO.Command.Helper;

namespace EVNETO.Common.Number
{
    /// <summary>
    /// 数値・文字列属性を補った番号を生成する。
    /// 文字列が英語の場合、数値と連動でカウントアップ。それ以外はそのまま
    /// </summary>
    public class MultiDecoratedNumberCreator
    {
        /// <summary>
        /// 文字列が加算されるかどうか（True => 加算される）
        /// </summary>
        public bool IncrementHeader { get; set; }
        /// <summary>
        /// 文字列が加算されるかどうか（True => 加算される）
        /// </summary>
        public bool IncrementFooter { get; set; }
        /// <summary>
        /// 数値が加算されるかどうか（True => 加算される）
        /// </summary>
        public bool IncrementNumber { get; set; }
        /// <summary>
        /// 数値のカウントアップ単位（文字値・数値のカウントアップ必要回数）
        /// </summary>
        public int NumUnit { get; private set; }
        /// <summary>
        /// 文字列がカウントアップ可能か（True => カウントアップ可能）
        /// </summary>
        public bool CountableText
        {
            get
            {
                // The result is worked out on the first read and then kept, so IncrementHeader and
                // IncrementFooter must be set before this property is first used; later changes to
                // them have no effect on it.
                if (!_countableText.HasValue)
                {
                    // Only the last element of each list is tested, because only that element is
                    // ever counted up in GetTextValue.
                    _countableText = (IncrementHeader && !(TextNumberCounterFactory.ParseAndCreateCounter(headerList.Last()) is UncountableTextCounter)) ||
                                     (IncrementFooter && !(TextNumberCounterFactory.ParseAndCreateCounter(footerList.Last()) is UncountableTextCounter));
                }
                return _countableText ?? false;
            }
        }

        //MultiDecoratedNumberCreator.CurrentValueを呼んでいったときに
        //最後に返す値を保持しているindex番号
        private readonly string rawHeader;
        private readonly string rawFooter;
        private readonly int startNumber;
        private readonly string numberFormat;
        private readonly IEnumerable<string> headerList;
        private readonly IEnumerable<string> footerList;
        /// <summary>
        /// The position in the sequence; every value read is derived from it.
        /// </summary>
        private int _currentIndex;
        private bool? _countableText;

        /// <summary>
        /// 新規生成
        /// </summary>
        /// <param name="header">接頭語</param>
        /// <param name="number">番号(数値)</param>
        /// <param name="footer">接尾語</param>
        /// <param name="numUnit">数値のカウントアップ単位（値・数値のカウントアップ必要回数）（2016.7.19時点では、負、正のみ指定）</param>
        public MultiDecoratedNumberCreator(
            string header,
            string number,
            string footer,
            int numUnit
        )
        {
            int intNumber;
            // Text that is not an integer starts the count at 1 with a width of one digit.
            if (!int.TryParse(number, out intNumber))
            {
                intNumber = 1;
                number = "1";
            }

            this.NumUnit = numUnit;
            this.rawHeader = header ?? string.Empty;
            this.rawFooter = footer ?? string.Empty;
            this.startNumber = intNumber;
            // Pads to the width of the given number text. For example, "007" gives start 7 and
            // format "{0:000}", so later values print as "008", "009", "010".
            this.numberFormat = "{0:" + string.Join("", Enumerable.Repeat("0", number.Length)) + "}";
            this.headerList = ToArray(this.rawHeader);
            this.footerList = ToArray(this.rawFooter);
            // Starts at -1 so that the first Next brings the index to 0.
            this._currentIndex = -1;
        }

        /// <summary>
        /// 接頭語の値を取得する
        /// </summary>
        /// <returns></returns>
        public string GetCurrentHeaderValue()
        {
            return GetTextValue(headerList, IncrementHeader);
        }

        /// <summary>
        /// 接尾語の値を取得する
        /// </summary>
        /// <returns></returns>
        public string GetCurrentFooterValue()
        {
            return GetTextValue(footerList, IncrementFooter);
        }

        /// <summary>
        /// 現在の数値を取得する
        /// </summary>
        /// <returns></returns>
        public int GetCurrentNumber()
        {
            // With IncrementNumber off, the start number is repeated for every item.
            if (!IncrementNumber)
            {
                return startNumber;
            }

            // Example: start 1, NumUnit 3 and countable text give 1,1,1,2,2,2 for indexes 0 to 5,
            // with the text supplying the change inside each group. Otherwise the number rises by
            // one per index: 1,2,3 and so on.
            if (0 < NumUnit && CountableText)
            {
                //カウントアップしたあとであれば、表示用のカウントアップ値を返す
                return startNumber + (int)Math.Floor((_currentIndex * 1.0) / (NumUnit * 1.0));
            }
            else
            {
                //数値単位が指定されていないか、
                //文字列がカウントアップできない場合は
                //開始値にインデックスを加えた値を返す
                return startNumber + this._currentIndex;
            }
        }

        /// <summary>
        /// 現在の数値を取得する
        /// </summary>
        /// <returns></returns>
        public string GetCurrentNumberValue()
        {
            int intNumber = GetCurrentNumber();
            // The format pads to the starting width, and longer numbers print in full; for
            // example, 123 with "{0:00}" gives "123".
            return string.Format(numberFormat, intNumber);
        }

        /// <summary>
        /// 現在の値を取得する
        /// </summary>
        /// <returns></returns>
        public string GetCurrentValue(int CountUp)
        {
            string strNumber = GetCurrentNumberValue();
            // CountUp selects the radix: 0 means octal, 2 means hexadecimal, and 3 means letters
            // from WireNoUtils.ConvertAlphabet. Any other value keeps the padded decimal text.
            switch (CountUp)
            {
                case 0:     //8進数
                    try
                    {
                        // Parsing drops the zero padding first, so "010" becomes 10 and prints as
                        // "12". On an error the message is shown and the decimal text is kept.
                        strNumber = Convert.ToString(long.Parse(strNumber), 8);
                    }
                    catch (Exception ex)
                    {
                        EVNETO.Common.Interaction.Message.Error(ex);
                    }

                    break;
                case 2:     //16進数
                    try
                    {
                        // Hex digits come out in lower case; for example, 255 gives "ff".
                        strNumber = Convert.ToString(long.Parse(strNumber), 16);
                    }
                    catch (Exception ex)
                    {
                        Message.Error(ex);
                    }
                    break;
                case 3:     //アルファベット
                    try
                    {
                        strNumber = WireNoUtils.ConvertAlphabet(long.Parse(strNumber), true);
                    }
                    catch (Exception ex)
                    {
                        Message.Error(ex);
                    }
                    break;


            }
            // The header and footer are worked out for the same index as the number.
            return string.Format("{0}{1}{2}", GetCurrentHeaderValue(), strNumber, GetCurrentFooterValue());
        }

        /// <summary>
        /// カウントアップ
        /// </summary>
        public void Next()
        {
            this._currentIndex++;
        }

        /// <summary>
        /// 次の値を取得する
        /// </summary>
        /// <returns></returns>
        public string NextAndGetValue(int countUp)
        {
            this.Next();
            return this.GetCurrentValue(countUp);
        }

        private int GetIndex()
        {
            // With NumUnit 0 or negative, the raw index is used, so text positions are not
            // grouped.
            if (0 >= NumUnit)
            {
                return _currentIndex;
            }
            // For example, with NumUnit 3 the indexes 0,1,2,3 give positions 0,1,2,0.
            return _currentIndex % NumUnit;
        }

        /// <summary>
        /// Picks the text for the current position. A position inside the list takes that list
        /// element; a position past the end either counts up the last element or falls back,
        /// depending on increment and NumUnit.
        /// </summary>
        private string GetTextValue(
            IEnumerable<string> textList,
            bool increment
        )
        {
            //テキストのリストの要素数を取得
            var maxIndex = textList.Count();

            //現在のインデックスを取得
            var index = GetIndex();

            //最大インデックス数と新規に設定するインデックス値のうち小さい方を抽出
            var index2 = Math.Min(index, maxIndex - 1);
            //小さい方のインデックスのテキストを取得
            var textValue = textList.ElementAt(index2);

            //インデックスが要素数の範囲内であれば、その要素の値を返す
            if (index == index2)
            {
                // For example, the list "A,B" at position 1 returns "B".
                return textValue;
            }

            //インデックスが要素数を超えている場合

            //そのままカウントアップさせない場合
            if (!increment)
            {
                // A one-element list repeats its single value, such as "-" for every item.
                if (maxIndex == 1)
                {
                    //要素が1つの場合、先頭の値を返す
                    return textList.First();
                }

                // A negative NumUnit cycles through the list using the raw index, so "X,Y" gives
                // X, Y, X, Y and so on.
                if (0 > NumUnit)
                {
                    //数値単位が負の場合、インデックスに応じた要素を返す
                    return textList.ElementAt(index % maxIndex);
                }

                // In every other case, positions past the end of the list get no text.
                return string.Empty;
            }

            // Example: list "A,B", NumUnit 3, position 2. Here index2 is 1, the counter starts
            // from "B", and Countup(2) spends its first step on the skipped first call and then
            // moves once, giving "C". Together with the number this gives A1, B1, C1, A2 and so
            // on.
            var count = TextNumberCounterFactory.ParseAndCreateCounter(textValue);

            //超えた分だけ最終要素の値をカウントアップさせる
            count.Countup(index - index2 + 1);

            return count.GetCurrentValue();
        }

        /// <summary>
        /// 文字列を','で区切って配列を返す
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private static IEnumerable<string> ToArray(string str)
        {
            //カンマで区切られた文字を要素にもつ配列を返す
            return str.Split(',');
        }
    }

    /// <summary>
    /// 接頭語、番号、接尾句を含んだ文字列のカウンター
    /// </summary>
    public class DecoratedNumberCounter
    {
        /// <summary>
        /// Groups 1 and 2 hold the header, which must end in a non-digit; group 3 holds the last
        /// run of digits and group 4 any trailing non-digits. For example, "A1B2C" gives header
        /// "A1B", number "2" and footer "C", and "TB-012" gives "TB-", "012" and "".
        /// </summary>
        private readonly static System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"((.*[^0-9])?)([0-9]+)([^0-9]*)$");
        private long _currentValue;
        private readonly string _format;

        /// <summary>
        /// DecoratedNumberCounterを作成する
        /// </summary>
        /// <param name="tag">カウント対象</param>
        /// <returns></returns>
        public static DecoratedNumberCounter Parse(string tag)
        {
            if (string.IsNullOrEmpty(tag))
            {
                return null;
            }

            var matchResult = regex.Match(tag);

            if (matchResult.Success)
            {
                var matchResultGroups = matchResult.Groups;
                // The pattern has four groups plus the whole match, so this count is 5 whenever
                // the match succeeds.
                if (matchResultGroups.Count == 5)
                {
                    var strNumber = matchResultGroups[3].Value;

                    long currentValue;
                    // A digit run too long for a long fails here; it is logged, and the tag
                    // becomes uncountable.
                    if (long.TryParse(strNumber, out currentValue))
                    {
                        return new DecoratedNumberCounter(
                            tag,
                            matchResultGroups[2].Value,
                            strNumber,
                            matchResultGroups[4].Value,
                            currentValue
                        );
                    }
                    else
                    {
                        SystemManager.Instance.LOGGER.ErrorFormat("Tag数値解析エラー : {0}", tag);
                    }
                }
            }
            // A tag with no digits, or with a number that cannot be parsed, is kept whole and
            // never changes.
            return new DecoratedNumberCounter(tag);
        }

        /// <summary>
        /// カウント対象の場合のコンストラクタ
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="header"></param>
        /// <param name="number"></param>
        /// <param name="footer"></param>
        /// <param name="value"></param>
        private DecoratedNumberCounter(
            string tag,
            string header,
            string number,
            string footer,
            long value
        )
        {
            this.IsCountable = true;
            this.RawText = tag;
            this.Header = header;
            this.Number = number;
            this.Footer = footer;
            this._currentValue = value;
            // The width comes from the digit text, so "012" keeps three digits and 13 prints as
            // "013".
            this._format = "{0}{1:" + string.Join("", Enumerable.Repeat("0", number.Length)) + "}{2}";
        }

        /// <summary>
        /// カウントしない場合のコンストラクタ
        /// </summary>
        /// <param name="tag"></param>
        private DecoratedNumberCounter(
            string tag
        )
        {
            this.IsCountable = false;
            this.RawText = tag;
            this.Header = null;
            this.Number = null;
            this.Footer = null;
            // -1 marks the uncountable state that GetCurrentValue reports.
            this._currentValue = -1;
            this._format = null;
        }

        /// <summary>
        /// カウントできるかどうか（True => カウント可能）
        /// </summary>
        public bool IsCountable { get; private set; }
        /// <summary>
        /// カウントできない場合の入力値
        /// </summary>
        public string RawText { get; private set; }
        /// <summary>
        /// 接頭語
        /// </summary>
        public string Header { get; private set; }
        /// <summary>
        /// 番号
        /// </summary>
        public string Number { get; private set; }
        /// <summary>
        /// 接尾辞
        /// </summary>
        public string Footer { get; private set; }

        /// <summary>
        /// 現在の数値を取得する（カウントできない場合は-1を返す）
        /// </summary>
        /// <returns></returns>
        public long GetCurrentValue()
        {
            return _currentValue;
        }

        /// <summary>
        /// 現在の値を取得する
        /// </summary>
        /// <returns></returns>
        public string GetCurrent()
        {
            if (!IsCountable)
            {
                return RawText;
            }

            var strNum = _currentValue.ToString();
            // Once the value has more digits than the original, it is printed without padding; for
            // example, "9" stepping up to 10 gives "10".
            if (strNum.Length > this.Number.Length)
            {
                //桁数が書式を超える場合はそのまま使う
                return String.Format("{0}{1}{2}", Header, strNum, Footer);
            }
            return string.Format(_format, Header, this._currentValue, Footer);
        }

        /// <summary>
        /// カウントアップして次の値を取得する
        /// </summary>
        /// <returns></returns>
        public string CountupAndGetNext()
        {
            if (IsCountable)
            {
                _currentValue++;
                return GetCurrent();
            }
            return RawText;
        }

        /// <summary>
        /// カウントダウンして次の値を取得する
        /// </summary>
        /// <returns></returns>
        public string CountdownAndGetNext()
        {
            if (IsCountable)
            {
                // Counting down stops at zero: "A0" stays "A0", while "A10" goes to "A09".
                if (_currentValue > 0)
                {
                    //0未満にはしない
                    _currentValue--;
                }
                return GetCurrent();
            }
            return RawText;
        }

        /// <summary>
        /// 次の値を取得する
        /// </summary>
        /// <param name="isCountUp"></param>
        /// <returns></returns>
        public string GetNext(bool isCountUp)
        {
            // false counts down and true counts up; an uncountable tag returns its raw text either
            // way.
            if (!isCountUp)
            {
                return CountdownAndGetNext();
            }

            return CountupAndGetNext();
        }
    }
}
