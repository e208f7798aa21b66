/*
 * Supplies line-number styles built from a multi-part number creator: GetCurrentStyle copies the
 * source style when one was given, then overwrites prefix, start number, suffix, digit count and
 * count-up from the creator's current state, and NextAndGetStyle advances the creator first.
 */
using EVNETO.Common.Number;
using EVNETO.Command.Helper;
using EVNETO.ProjectObject;

namespace EVNETO.Command
{
    /// <summary>
    /// 複合した複相線番に対して対応する StyleLineNumberCreator
    /// 既存の線番で作る場合，オリジナルの整番のスタイルを拡張したものとする
    /// </summary>
    public class ComplexStyleLineNumberCreator : StyleLineNumberCreator
    {
        readonly MultiDecoratedNumberCreator numberCreator;
        readonly int countUp;
        StyleLineNumber _srcStyle = null;
        public ComplexStyleLineNumberCreator(
            MultiDecoratedNumberCreator numberCreator, 
            int count = 1,
            StyleLineNumber style = null)
        {
            this.numberCreator = numberCreator;
            countUp = count;
            _srcStyle = style;
        }

        public StyleLineNumber GetCurrentStyle()
        {
            StyleLineNumber style = new StyleLineNumber();

            if( _srcStyle != null) {
                style = new StyleLineNumber(_srcStyle);
            }

            style.Prefix = numberCreator.GetCurrentHeaderValue();
            style.StartNumber = numberCreator.GetCurrentNumber();
            style.Suffix = numberCreator.GetCurrentFooterValue();
            // Digits is the length of the current number text, so a text such as "007" gives 3.
            style.Digits = numberCreator.GetCurrentNumberValue().Length;
            style.Countup = countUp;
            // Position and Deployment are reset to 0 whatever the source style holds.
            style.Position = 0;
            style.Deployment = 0;
            return style;
        }

        public StyleLineNumber NextAndGetStyle()
        {
            numberCreator.Next();
            return GetCurrentStyle();
        }
    }
}
