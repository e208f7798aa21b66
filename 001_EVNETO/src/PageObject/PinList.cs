/*
 * Parses pin text such as "A,1,2;B,3,4" into two lists of pin pairs: type A goes to the NO list
 * and type B to the NC list, and the source text is kept. Blank input returns one shared empty
 * instance. Lookups by index return null past the end of a list, and GetPinUnit picks the list
 * from a contact type. PinListAccessor keeps a separate cursor for each list, so repeated calls
 * hand out successive units until they return null.
 */
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.PageObject
{
    /// <summary>
    /// ピン情報リスト
    /// </summary>
    public class PinList
    {
        /// <summary>
        /// リストの項目区切り文字
        /// </summary>
        private const char SeparatorList = ';';

        /// <summary>
        /// ピン情報の項目区切り文字
        /// </summary>
        private const char SeparatorPin = ',';

        /// <summary>
        /// ヌルオブジェクト
        /// </summary>
        private static readonly PinList NullObject = new PinList();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        internal PinList()
        {
            NOList = new List<PinUnit>();
            NCList = new List<PinUnit>();
            Text = "";
        }

        /// <summary>
        /// NOピンリスト
        /// </summary>
        public IEnumerable<PinUnit> NOList { get; private set; }

        /// <summary>
        /// NCピンリスト
        /// </summary>
        public IEnumerable<PinUnit> NCList { get; private set; }

        /// <summary>
        /// ピンリストのテキスト
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// リストが空か
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            // True both for the shared empty instance and for a parsed list whose every segment
            // was rejected; in the second case Text still holds the input.
            return NOList.Count() == 0 && NCList.Count() == 0;
        }

        /// <summary>
        /// NOリストの指定indexのピンユニットを返す
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public PinUnit GetNOUnit(int index)
        {
            // An index at or past the end gives null instead of throwing; the index must not be
            // negative, because ElementAt throws for negative values.
            if (index >= NOList.Count()) return null;
            return NOList.ElementAt(index);
        }

        /// <summary>
        /// NCリストの指定indexのピンユニットを返す
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public PinUnit GetNCUnit(int index)
        {
            if (index >= NCList.Count()) return null;
            return NCList.ElementAt(index);
        }

        /// <summary>
        /// 指定のコンタクト種類の指定indexのピンユニットを返す
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public PinUnit GetPinUnit(ContactType contact, int index)
        {
            PinUnit unit = null;
            // SA_NO and XA_XNO read the NO list and SB_NC and XB_XNC read the NC list; any other
            // contact logs a warning and returns null.
            switch (contact)
            {
                case ContactType.SA_NO:
                case ContactType.XA_XNO:
                    unit = GetNOUnit(index);
                    break;
                case ContactType.SB_NC:
                case ContactType.XB_XNC:
                    unit = GetNCUnit(index);
                    break;
                default:
                    Common.IJEApp.SystemManager.Instance.LOGGER.WarnFormat("対応外のCONTACT、スキップ : contact={0}", contact);
                    break;
            }
            return unit;
        }

        /// <summary>
        /// ピン情報アクセッサーを取得
        /// </summary>
        /// <returns></returns>
        public PinListAccessor GetPinListAccessor()
        {
            // Each call makes a new accessor whose cursors start at 0, so two accessors over the
            // same list walk it independently.
            return new PinListAccessor(this);
        }

        /// <summary>
        /// 文字列解析
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static PinList Parse(string text)
        {
            // Null, empty and whitespace-only input skip parsing entirely.
            if (string.IsNullOrWhiteSpace(text)) return NullObject;

            var NOList = new List<PinUnit>();
            var NCList = new List<PinUnit>();
            // Empty segments, such as the one after a trailing ";" or between ";;", are skipped by
            // the blank check below.
            var units = text.Split(SeparatorList);
            foreach (var unit in units)
            {
                if (string.IsNullOrWhiteSpace(unit)) continue;
                var pins = unit.Split(SeparatorPin);
                // A segment needs at least type, Pin1 and Pin2; fields after the third are
                // ignored, so "A,1,2,9" gives the pair 1,2.
                if (pins.Count() < 3)
                {
                    Common.IJEApp.SystemManager.Instance.LOGGER.WarnFormat("PinList書式エラー : {0} in {1}", unit, text);
                    continue;
                }
                // The type is trimmed and upper-cased, so " a" counts as "A"; for example "A,1,2;
                // b,3,4;C,5,6" gives NO [1,2] and NC [3,4], and logs and drops "C,5,6".
                string type = pins[0].Trim().ToUpper();
                var item = new PinUnit()
                {
                    Pin1 = pins[1].Trim(),
                    Pin2 = pins[2].Trim(),
                };
                switch (type)
                {
                    case "A":
                        NOList.Add(item);
                        break;
                    case "B":
                        NCList.Add(item);
                        break;
                    default:
                        Common.IJEApp.SystemManager.Instance.LOGGER.WarnFormat("PinList書式エラー（不明な種別） : {0} in {1}", unit, text);
                        break;
                }
            }
            // The object initializer can set the private setters because it runs inside the class;
            // the locals named NOList and NCList hide the properties only within this method.
            return new PinList
            {
                NOList = NOList,
                NCList = NCList,
                Text = text,
            };
        }

        /// <summary>
        /// ピン情報
        /// </summary>
        public class PinUnit
        {
            /// <summary>
            /// ピン1
            /// </summary>
            public string Pin1 { get; set; }

            /// <summary>
            /// ピン2
            /// </summary>
            public string Pin2 { get; set; }

            /// <summary>
            /// 文字列化
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                // Formats as "PinUnit[1,2]"; a null pin prints as nothing, as in "PinUnit[,2]".
                return string.Format("PinUnit[{0},{1}]", Pin1, Pin2);
            }
        }

        /// <summary>
        /// ピンリストからピン要素を取得するためのヘルパー
        /// </summary>
        public class PinListAccessor
        {
            private readonly PinList _pinList;
            /// <summary>
            /// Index of the next NO unit to hand out; it advances on every call, even when the call
            /// returns null.
            /// </summary>
            private int _noIndex;
            private int _ncIndex;

            internal PinListAccessor(PinList pinList)
            {
                this._pinList = pinList;
                this._noIndex = 0;
                this._ncIndex = 0;
            }

            /// <summary>
            /// NOリストから未取得の要素を取得
            /// </summary>
            /// <returns></returns>
            public PinUnit GetNOUnit()
            {
                // Post-increment hands out index 0, then 1, and so on; once the list is exhausted
                // each later call still returns null.
                return _pinList.GetNOUnit(_noIndex++);
            }

            /// <summary>
            /// NCリストから未取得の要素を取得
            /// </summary>
            /// <returns></returns>
            public PinUnit GetNCUnit()
            {
                return _pinList.GetNCUnit(_ncIndex++);
            }

            /// <summary>
            /// NOリストまたはNCリストから未取得の要素を取得
            /// </summary>
            /// <param name="contact"></param>
            /// <returns></returns>
            public PinUnit GetPinUnitByContact(ContactType contact)
            {
                PinUnit unit = null;
                // Only the cursor of the chosen list advances; an unsupported contact logs a
                // warning, moves neither cursor and returns null.
                switch (contact)
                {
                    case ContactType.SA_NO:
                    case ContactType.XA_XNO:
                        unit = GetNOUnit();
                        break;
                    case ContactType.SB_NC:
                    case ContactType.XB_XNC:
                        unit = GetNCUnit();
                        break;
                    default:
                        Common.IJEApp.SystemManager.Instance.LOGGER.WarnFormat("対応外のCONTACT、スキップ : contact={0}", contact);
                        break;
                }
                return unit;
            }
        }
    }
}
