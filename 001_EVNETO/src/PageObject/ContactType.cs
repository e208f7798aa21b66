/*
 * Defines the contact kinds and a fixed table that maps each kind to a two-letter code, NO/NC
 * display text, a name and NO/NC flags. Extension methods read single fields of that table, and
 * FromTextNONC reverses the display-text mapping.
 */
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.PageObject
{
    /// <summary>
    /// 接点種別
    /// NULL is an ordinary member with value 0, not a null reference.
    /// </summary>
    public enum ContactType
    {
        /// <summary>
        /// 無し
        /// </summary>
        NULL,
        /// <summary>
        /// SA接点(NO接点)
        /// </summary>
        SA_NO,
        /// <summary>
        /// SB接点(NC接点) 
        /// </summary>
        SB_NC,
        /// <summary>
        /// 補助A接点(XNO接点)
        /// </summary>
        XA_XNO,
        /// <summary>
        /// 補助B接点(XNC接点)
        /// </summary>
        XB_XNC,
    }

    /// <summary>
    /// 接点種別のテキスト定義
    /// </summary>
    internal class ContactTypeInfo
    {
        //2文字 〇〇略称
        public string Text2Letter { get; internal set; }
        //テキスト　NC,NO
        public string Text { get; internal set; }
        //名称
        public string Name { get; internal set; }
        //A接点かどうか
        public bool IsNO { get; internal set; }
        //B接点かどうか
        public bool IsNC { get; internal set; }

        /// <summary>
        /// The first string becomes Text2Letter and the second becomes Text, so argument order
        /// decides which is the code and which is the display text.
        /// </summary>
        internal ContactTypeInfo(string str1, string str2, string name, bool isNo, bool isNc)
        {
            this.Text2Letter = str1;
            this.Text = str2;
            this.Name = name;
            this.IsNO = isNo;
            this.IsNC = isNc;
        }
    }

    internal static class ContactTypeExt
    {
        /// <summary>
        /// Every enum member has an entry, so the extension methods work for all defined values. A
        /// value cast from an undefined number makes the indexer throw KeyNotFoundException.
        /// </summary>
        private static readonly IDictionary<ContactType, ContactTypeInfo> contactTypeMap =
            new Dictionary<ContactType, ContactTypeInfo>()
            { 
                { ContactType.NULL,     new ContactTypeInfo("", "",         "",     false, false) },
                { ContactType.SA_NO,    new ContactTypeInfo("SA", "NO",     "A接点", true, false) },
                { ContactType.SB_NC,    new ContactTypeInfo("SB", "NC",     "B接点", false, true) },
                { ContactType.XA_XNO,   new ContactTypeInfo("XA", "XNO",    "補助A接点", true, false) },
                { ContactType.XB_XNC,   new ContactTypeInfo("XB", "XNC",    "補助B接点", false, true) },
            };

        /// <summary>
        /// Built by grouping kinds on their display text and keeping the first kind in each group.
        /// All five texts differ, so each group holds one kind, and the empty text maps back to
        /// NULL.
        /// </summary>
        private static readonly IDictionary<string, ContactType> fromTextNONC =
            contactTypeMap.ToLookup(pair => pair.Value.Text, pair => pair.Key)
                .ToDictionary(group => group.Key, group => group.AsEnumerable().First());
        
        //内部で使ってるテキスト
        public static string ToTextAB(this ContactType type)
        {
            return contactTypeMap[type].Text2Letter;
        }

        //テキストとして表示しているテキスト
        public static string ToTextNONC(this ContactType type)
        {
            return contactTypeMap[type].Text;
        }

        //名前
        public static string ToName(this ContactType type)
        {
            return contactTypeMap[type].Name;
        }

        //A接点かどうか
        public static bool IsNO(this ContactType type)
        {
            // True for both SA_NO and XA_XNO; IsNC is true for SB_NC and XB_XNC; NULL is false for
            // both.
            return contactTypeMap[type].IsNO;
        }

        //B接点かどうか
        public static bool IsNC(this ContactType type)
        {
            return contactTypeMap[type].IsNC;
        }

        /// <summary>
        /// テキストから変換
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static ContactType FromTextNONC(string text)
        {
            // Matching is exact and case-sensitive: "NC" gives SB_NC and "XNO" gives XA_XNO, while
            // "nc" or any unlisted text gives NULL.
            if( !fromTextNONC.ContainsKey(text) )
            {
                return ContactType.NULL;
            }

            return fromTextNONC[text];
        }
    }
}
