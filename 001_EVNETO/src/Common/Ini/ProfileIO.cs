/*
 * Gives typed access to a profile INI file with one nested object per section, all sharing a
 * single IniFile opened on either the current profile's path or a path the caller gives. Each
 * section property maps to one fixed section and key name. A read calls IniFile.GetValue with a
 * default, and a write calls IniFile.SetValue, so a failed write brings up the IniFile retry
 * dialog. The PageSize section works differently: it is treated as a numbered list that is
 * rewritten as a whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.Utility;
using EVNETO.Properties;
using EVNETO.Common.IJEApp;

namespace EVNETO.Common.Ini
{
    /// <summary>
    /// IJEProfileファイルの入出力クラス
    /// </summary>
    class ProfileIO
    {
        /// <summary>初期化ファイルIO</summary>
        protected IniFile SysIni;

        /// <summary>パスセクション</summary>
        public PathItem pathItem;

        /// <summary>ユーザーフォーム表示セクション</summary>
        public FormItem formItem;

        /// <summary>タグ接頭語セクション</summary>
        public PrefixItem prefixItem;

        /// <summary>ページサイズリストセクション</summary>
        public ZuwakuItem zuwakuItem;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">依存のプロフィール情報ファイルパス</param>
        public ProfileIO(string path = null)
        {
            //ファイル名が指定されていない場合は通常のファイル名にする
            if (string.IsNullOrEmpty(path))
            {
                // The profile name comes from application settings, and FileUtility.ProfilePath
                // turns it into a file path; an empty string is treated like null.
                SysIni = new IniFile(FileUtility.ProfilePath(Settings.Default.ProfileCurrent));
            }
            else
            {
                //名前が指定されている場合、フルパスになっているかもしれないので、
                //そのまま使う
                SysIni = new IniFile(path);
            }

            // The section objects hold only this instance's SysIni. Each property reads or writes
            // that file on every access, so values are never cached.
            pathItem = new PathItem { SysIni = SysIni };
            formItem = new FormItem { SysIni = SysIni };
            prefixItem = new PrefixItem { SysIni = SysIni };
            zuwakuItem = new ZuwakuItem { SysIni = SysIni };
        }

        #region 内部セクションクラス
        /// <summary>パスセクション</summary>
        internal class PathItem
        {
            /// <summary>初期化ファイルIO</summary>
            internal IniFile SysIni;

            /// <summary>
            /// マスター図面のフルパス
            /// </summary>
            public string MasterDB
            {
                // The default is read from SystemManager on every get, so a missing Master key
                // follows whatever path SystemManager holds at that moment.
                get { return SysIni.GetValue("Path", "Master", SystemManager.Instance.MasterDBPath); }
                // Writes to the Master key in the Path section. The getter's default is never
                // written back, so the key only appears after a set.
                set { SysIni.SetValue("Path", "Master", value); }
            }
            /// <summary>
            /// カタログ図面のフルパス
            /// </summary>
            public string CatalogDB
            {
                // Follows the same pattern for the Catalog key, with SystemManager's catalog path
                // as the fallback.
                get { return SysIni.GetValue("Path", "Catalog", SystemManager.Instance.CatalogDBPath); }
                set { SysIni.SetValue("Path", "Catalog", value); }
            }
            /// <summary>
            /// 読込む設定ファイルのフルパス
            /// </summary>
            public string Setten
            {
                // An empty string means the key is absent or blank; callers cannot tell these two
                // cases apart.
                get { return SysIni.GetValue("Path", "Setten", ""); }
                set { SysIni.SetValue("Path", "Setten", value); }
            }
            /// <summary>
            /// 読込む図書枠ファイルのフルパス
            /// </summary>
            public string Zuwaku
            {
                get { return SysIni.GetValue("Path", "Zuwaku", ""); }
                set { SysIni.SetValue("Path", "Zuwaku", value); }
            }
            /// <summary>
            /// 読込むシンボルファイルのフルパス
            /// </summary>
            public string Symbol
            {
                get { return SysIni.GetValue("Path", "Symbol", ""); }
                set { SysIni.SetValue("Path", "Symbol", value); }
            }
            /// <summary>
            /// 読込む機器類のパターンファイルのフルパス
            /// </summary>
            public string Pattern
            {
                get { return SysIni.GetValue("Path", "Pattern", ""); }
                set { SysIni.SetValue("Path", "Pattern", value); }
            }

            /// <summary>
            /// 仕様書保存フォルダのフルパス
            /// </summary>
            public string SpecDB
            {
                // Unlike the other Path keys, Spec falls back to a fixed file path when the key is
                // missing.
                get { return SysIni.GetValue("Path", "Spec", @"C:\Users\Public\Documents\QUAVIREL Electrical\IJE_SpecHolder.sqlite3"); }
                set { SysIni.SetValue("Path", "Spec", value); }
            }
        }

        /// <summary>ユーザーフォーム表示セクション</summary>
        internal class FormItem
        {
            /// <summary>初期化ファイルIO</summary>
            internal IniFile SysIni;

            /// <summary>
            /// Every FormItem property uses the "Form" section with a key name equal to its
            /// property name. Values are stored as raw strings, "" is returned for a missing key,
            /// and nothing is converted to bool.
            /// </summary>
            const string Section = "Form";
            /// <summary>機器リスト表示有無</summary>
            public string Buhin
            {
                get { return SysIni.GetValue(Section, "Buhin", ""); }
                set { SysIni.SetValue(Section, "Buhin", value); }
            }
            /// <summary>参考寸法リスト表示有無</summary>
            public string BuhinShukei
            {
                get { return SysIni.GetValue(Section, "BuhinShukei", ""); }
                set { SysIni.SetValue(Section, "BuhinShukei", value); }
            }
            /// <summary>NetList(端子接続図)リスト表示有無</summary>
            public string NetList
            {
                get { return SysIni.GetValue(Section, "NetList", ""); }
                set { SysIni.SetValue(Section, "NetList", value); }
            }
            /// <summary>操作端子台表示有無</summary>
            public string Tanshidai
            {
                get { return SysIni.GetValue(Section, "Tanshidai", ""); }
                set { SysIni.SetValue(Section, "Tanshidai", value); }
            }
            /// <summary>目次リスト表示有無</summary>
            public string Mokuji
            {
                get { return SysIni.GetValue(Section, "Mokuji", ""); }
                set { SysIni.SetValue(Section, "Mokuji", value); }
            }

            /// <summary>機器器具リスト表示有無</summary>
            public string DeviceList
            {
                get { return SysIni.GetValue(Section, "DeviceList", ""); }
                set { SysIni.SetValue(Section, "DeviceList", value); }
            }

            /// <summary>ケーブル一覧表示有無</summary>
            public string CableList
            {
                get { return SysIni.GetValue(Section, "CableList", ""); }
                set { SysIni.SetValue(Section, "CableList", value); }
            }
        }

        /// <summary>タグ接頭語リストセクション</summary>
        internal class PrefixItem
        {
            /// <summary>初期化ファイルIO</summary>
            internal IniFile SysIni;

            /// <summary>
            /// Uses the "Prefix" section, with key names again matching the property names. The
            /// Zuwaku, Buhin and Setten keys here are separate from the same names in the Path and
            /// Form sections, because the section differs.
            /// </summary>
            const string Section = "Prefix";
            /// <summary>図面枠</summary>
            public string Zuwaku
            {
                get { return SysIni.GetValue(Section, "Zuwaku", ""); }
                set { SysIni.SetValue(Section, "Zuwaku", value); }
            }
            /// <summary>機器</summary>
            public string Buhin
            {
                get { return SysIni.GetValue(Section, "Buhin", ""); }
                set { SysIni.SetValue(Section, "Buhin", value); }
            }
            /// <summary>参考寸法シンボル</summary>
            public string BuhinShukei
            {
                get { return SysIni.GetValue(Section, "BuhinShukei", ""); }
                set { SysIni.SetValue(Section, "BuhinShukei", value); }
            }
            /// <summary>
            /// 端子接続図
            /// </summary>
            public string NetList
            {
                get { return SysIni.GetValue(Section, "NetList", ""); }
                set { SysIni.SetValue(Section, "NetList", value); }
            }
            /// <summary>
            /// 目次
            /// </summary>
            public string Mokuji
            {
                get { return SysIni.GetValue(Section, "Mokuji", ""); }
                set { SysIni.SetValue(Section, "Mokuji", value); }
            }
            /// <summary>
            /// 端子台
            /// </summary>
            public string Tanshidai
            {
                get { return SysIni.GetValue(Section, "Tanshidai", ""); }
                set { SysIni.SetValue(Section, "Tanshidai", value); }
            }

            /// <summary>
            /// 製版図面
            /// </summary>
            public string Setten
            {
                // This is the Setten key in the Prefix section, not PathItem.Setten in the Path
                // section.
                get { return SysIni.GetValue(Section, "Setten", ""); }
                set { SysIni.SetValue(Section, "Setten", value); }
            }

            /// <summary>機器器具リスト</summary>
            public string DeviceList
            {
                get { return SysIni.GetValue(Section, "DeviceList", ""); }
                set { SysIni.SetValue(Section, "DeviceList", value); }
            }

            /// <summary>ケーブル一覧</summary>
            public string CableList
            {
                get { return SysIni.GetValue(Section, "CableList", ""); }
                set { SysIni.SetValue(Section, "CableList", value); }
            }
        }

        /// <summary>ページサイズリストセクション</summary>
        internal class ZuwakuItem
        {
            /// <summary>初期化ファイルIO</summary>
            internal IniFile SysIni;

            /// <summary>
            /// The PageSize section stores an ordered list: key names only mark positions, and the
            /// values are the entries.
            /// </summary>
            const string Section = "PageSize";
            /// <summary>ページサイズ</summary>
            public IEnumerable<string> Zuwaku
            {
                // The getter returns a deferred query. The key list and each value are read from
                // the file when the result is enumerated, and read again on every new enumeration.
                get
                {
                    //Iniのキー名とページサイズリストの中身
                    var keys = SysIni.GetKeyList(Section);
                    // Values come back in the key order held by the file, which the setter writes
                    // as 1, 2, 3 and so on.
                    return keys.Select(key => SysIni.GetValue(Section, key, ""));
                }
                set
                {
                    //依存する図面サイズ引数をiniに新設
                    var values = value.ToList();
                    // The list taken just above is filled before this delete. So assigning a query
                    // over this same property, such as Zuwaku = Zuwaku.Skip(1), still sees the old
                    // entries; reading lazily after the delete would find an empty section.
                    SysIni.DeleteSection(Section);
                    // Keys restart at "1" on every save, so removing an entry renumbers all the
                    // entries after it.
                    var i = 1;
                    foreach (string text in values)
                    {
                        // Each entry must have at least three comma-separated parts, and only the
                        // first three are kept. For example, "A4,297,210,x" is stored as
                        // 1=A4,297,210.
                        string[] Items = text.Split(new char[] { ',' });
                        var val = string.Format("{0},{1},{2}", Items[0], Items[1], Items[2]);
                        // Each SetValue can show the retry dialog. Cancelling skips only that
                        // entry, and the loop carries on with the next one.
                        SysIni.SetValue(Section, i.ToString(), val);
                        i++;
                    }
                }
            }
        }
        #endregion

    }
}
