/*
 * Converts between a comma-separated contact string and its NO and NC counts in both directions:
 * Parse reads the first two fields as integers and Write builds the string from two counts. Each
 * returns an instance whose counts and text are fixed once it is constructed.
 */
using System;
using System.Linq;


namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 接点用文字列（NO数値,NC数値）の展開／生成を行うクラス
    /// </summary>
    public class ContactTextFormatter
    {

        /// <summary>
        /// NO数値を取得
        /// </summary>
        public int NOCount { get; private set; }


        /// <summary>
        /// NC数値を取得
        /// </summary>
        public int NCCount { get; private set; }

        /// <summary>
        /// 文字列
        /// </summary>
        public string Text { get; private set; }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="no">NO数値</param>
        /// <param name="nc">NC数値</param>
        /// <param name="str">文字列</param>
        internal ContactTextFormatter(int no, int nc, string str)
        {

            NOCount = no;
            NCCount = nc;
            Text = str;

        }



        /// <summary>
        /// 文字列を展開する
        /// </summary>
        /// <param name="text">文字列</param>
        /// <returns>展開オブジェクト</returns>
        public static ContactTextFormatter Parse(string text)
        {

            // Null, empty or whitespace-only input returns the shared zero instance, so callers
            // never receive null.
            if (string.IsNullOrWhiteSpace(text))
            {

                return NullObject;

            }

            var no = 0;
            var nc = 0;

            // For example, "2,1" gives NO 2 and NC 1, "2" gives NO 2 and NC 0, "x,1" gives NO 0
            // and NC 1, and fields after the second are ignored.
            var items = text.Split(',');

            if (0 < items.Count() && !Int32.TryParse(items[0], out no))
            {
                no = 0;
            }


            if (1 < items.Count() && !Int32.TryParse(items[1], out nc))
            {
                nc = 0;
            }

            // Text keeps the input as given, so "2,1,9" keeps its third field even though the
            // counts come from the first two only.
            return new ContactTextFormatter(no, nc, text);

        }

        /// <summary>
        /// NO数値とNC数値とから、接点用文字列を生成する
        /// </summary>
        /// <param name="no">NO数値</param>
        /// <param name="nc">NC数値</param>
        /// <returns>展開オブジェクト</returns>
        public static ContactTextFormatter Write(int no, int nc)
        {

            // Negative counts become 0, so Write(-1, 3) produces the text "0,3".
            if (no < 0)
            {
                no = 0;
            }

            if (nc < 0)
            {
                nc = 0;
            }

            var text = string.Format("{0},{1}", no, nc);

            return new ContactTextFormatter(no, nc, text);

        }

        /// <summary>
        /// Shared result for blank input, holding counts 0 and 0.
        /// </summary>
        private static readonly ContactTextFormatter NullObject = new ContactTextFormatter(0, 0, "");

    }


}
