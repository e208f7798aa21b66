/*
 * Singleton lookup from message keys to display strings. The indexer falls back to the key itself
 * for unknown keys, so a missing entry shows the key text instead of throwing.
 */
using System.Collections.Generic;

namespace EVNETO.Common
{
    /// <summary>
    /// 画面表示用の文字列テーブル
    /// </summary>
    public sealed class Language
    {
        private static readonly Language _instance = new Language();

        /// <summary>
        /// キー → 表示文字列
        /// </summary>
        private readonly Dictionary<string, string> _table = new Dictionary<string, string>()
        {
            { "MsgInputProjectName", "プロジェクト名を入力してください" },
        };

        private Language()
        {
        }

        /// <summary>
        /// 唯一のインスタンス
        /// </summary>
        public static Language Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// キーに対応する文字列を取得する（未定義のキーはキーそのものを返す）
        /// </summary>
        public string this[string key]
        {
            get
            {
                string value;
                if (key != null && _table.TryGetValue(key, out value))
                {
                    return value;
                }
                // An unknown key such as "Unknown" comes back as "Unknown", and a null key returns
                // null.
                return key;
            }
        }
    }
}
