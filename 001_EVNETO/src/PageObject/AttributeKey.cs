/*
 * Holds the catalogue of symbol attribute keys. Each nested struct pairs a constant Key, the
 * attribute tag, with a Prompt label in most cases, and a few structs also carry a KeySuffix.
 * CATALOG is a hand-kept subset that maps keys to column labels. TranslateColumnsName and
 * FormatColumnsName convert a column name between key and label through CATALOG plus two substring
 * rules. GetPrompt does not use CATALOG: on every call it walks the nested structs by reflection
 * and matches the attribute name against their Key constants, first exactly and then as a prefix.
 * A new struct with public const Key and Prompt fields is seen by GetPrompt at once, but CATALOG
 * needs its own entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.PageObject
{
    public class AttributeKey
    {
        /// <summary>
        /// Key prefixes for project, page and folder. Joined with the two suffixes below they spell
        /// keys such as ProjectName.Key or PageDescription.Key; for example, the folder prefix plus
        /// NAME gives FolderName.Key.
        /// </summary>
        public const string Pref_Project = "IJPROJ_";
        public const string Pref_Page = "IJPAGE_";
        public const string Pref_Folder = "IJFLD_";
        public const string Suff_Name = "NAME";
        public const string Suff_Description = "DESC";

        /// <summary>
        /// Maps a key to its column label. The comparer ignores case, so "maker" and "MAKER" reach
        /// the same entry. Every label here is distinct, which lets FormatColumnsName turn a label
        /// back into exactly one key. Some labels differ from the struct's own Prompt (Maker is
        /// one), so column text and GetPrompt can give different text for the same key.
        /// </summary>
        public static Dictionary<string, string> CATALOG = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { AttributeKey.Maker.Key, "メーカー" },
            { AttributeKey.CatalogNo.Key, "型番" },
            { AttributeKey.Family.Key, "文字記号" },
            { AttributeKey.Contact.Key, "接点情報" },
            { AttributeKey.Model.Key, "型式" },
            { AttributeKey.CountA.Key, "A接点数上限" },
            { AttributeKey.CountB.Key, "B接点数上限" },
            { AttributeKey.PinList.Key, "端子リスト" },
            { AttributeKey.Model2.Key, "型式2" },
            { AttributeKey.CountA2.Key, "A接点数上限2" },
            { AttributeKey.CountB2.Key, "B接点数上限2" },
            { AttributeKey.PinList2.Key, "端子リスト2" },
            { AttributeKey.DeviceHeight.Key, "レール/ダクト幅" },
            { AttributeKey.DeviceDepth.Key, "レール/ダクト厚み" },
            { AttributeKey.HoleX.Key, "取付穴X" },
            { AttributeKey.HoleY.Key, "取付穴Y" },
            { AttributeKey.HoleR.Key, "取付穴直径" },
            { AttributeKey.HoleW.Key, "取付穴間隔" },
            { AttributeKey.Spec.Key, "定格" },
            { AttributeKey.SeqNumber.Key, "番号" },
            { AttributeKey.Parent.Key, "親番号" },
            { AttributeKey.Required.Key, "必需品" },
            { AttributeKey.Category.Key, "種別" },
            { AttributeKey.WireNumber.Key, "芯数" },
            { AttributeKey.CableColor.Key, "線色" },
            { AttributeKey.SignalName.Key, "信号名" },
        };

        /// <summary>
        /// Turns a stored column name into its display label. A name found in CATALOG becomes its
        /// label. Otherwise every SPEC or userDef substring is replaced, which covers numbered
        /// columns: "SPEC2" becomes the Spec label followed by 2. Any other name is returned
        /// unchanged. FormatColumnsName reverses this.
        /// </summary>
        public static string TranslateColumnsName(string colName)
        {
            string re = colName;
            if (CATALOG.Keys.Contains(colName))
            {
                // The indexer uses the same case-insensitive comparer, so uppercasing does not
                // change which entry is read; "category" and "Category" give the same label.
                re = CATALOG[colName.ToUpper()];
            }                
            else if (colName.IndexOf("SPEC") >= 0)
            {
                // IndexOf with a string argument compares case-sensitively under the current
                // culture, so "spec1" is left as it is. Replace swaps every occurrence, not only
                // the first.
                re = colName.Replace("SPEC", "定格");
            }
            else if (colName.IndexOf("userDef") >= 0)
            {
                // This test runs only after the SPEC test fails, so a name holding both substrings
                // gets only the SPEC replacement.
                re = colName.Replace("userDef", "ユーザ定義");
            }

            return re;            
        }

        /// <summary>
        /// Inverse of TranslateColumnsName. A CATALOG label becomes its key, and the two label
        /// substrings become SPEC and userDef again. For example, the label produced for "SPEC2"
        /// turns back into "SPEC2". A key comes back in the constant's spelling, so "maker"
        /// round-trips to "MAKER".
        /// </summary>
        public static string FormatColumnsName(string colName)
        {
            string re = colName;
            // Values.Contains uses the default ordinal string equality, unlike the
            // case-insensitive key lookups above.
            if (CATALOG.Values.Contains(colName))
            {
                // Labels are unique, so First finds the single entry whose label matched.
                re = CATALOG.First(x => x.Value == colName).Key;
            }
            else if (colName.IndexOf("定格") >= 0)
            {
                re = colName.Replace("定格", "SPEC");
            }
            else if (colName.IndexOf("ユーザ定義") >= 0)
            {
                re = colName.Replace("ユーザ定義", "userDef");
            }

            return re;
        }

        /// <summary>
        /// 補足文字列を返す
        /// </summary>
        /// <param name="attrName">属性タグ</param>
        /// <returns>補足文字列; 見つからない場合は空文字列</returns>
        public static string GetPrompt(string attrName)
        {
            // The key-to-prompt table is rebuilt from the nested types on every call; nothing is
            // cached, so each call pays for reflection over all nested structs.
            System.Type type = typeof(AttributeKey);
            // GetMembers returns public members, nested types included; only the members that are
            // Types are used below. The order of the returned members is not guaranteed.
            System.Reflection.MemberInfo[] members = type.GetMembers();

            // このクラスで定義されている内部構造体フィールドのキーと補足文字列を取得する
            Dictionary<string, string> kv = new Dictionary<string, string>();
            foreach(System.Reflection.MemberInfo member in members)
            {
                System.Type t = member as System.Type;
                if (t != null)
                {
                    // GetRawConstantValue works only on const fields, so every public field named
                    // Key or Prompt in a nested type must stay const.
                    System.Reflection.FieldInfo[] fields = t.GetFields();

                    // Reset for each nested type. A struct without a Prompt field, such as
                    // CoilTerminal, then maps its key to an empty prompt instead of the previous
                    // struct's prompt.
                    string key = "";
                    string prompt = "";
                    // Field names are compared whole and ignoring case, so KeySuffix fields are
                    // never taken as Key.
                    foreach(System.Reflection.FieldInfo field in fields)
                    {
                        // この内部構造体の dictionary の Key に相当するフィールドは Key
                        if (string.Compare(field.Name, "Key", true) == 0)
                        {
                            key = Convert.ToString(field.GetRawConstantValue());
                        }
                        // この内部構造体の dictionary の Value に相当するフィールドは Prompt
                        else if (string.Compare(field.Name, "Prompt", true) == 0)
                        {
                            prompt = Convert.ToString(field.GetRawConstantValue());
                        }
                    }
                    // A nested type with no Key field is skipped. kv uses the default
                    // case-sensitive comparer, so a second struct with the same Key text would
                    // overwrite the first.
                    if (string.IsNullOrEmpty(key) == false)
                    {
                        kv[key] = prompt;
                    }
                }
            }

            // attrName と完全に一致するキーを先に探す
            string exactKey = kv.Keys.FirstOrDefault(k => string.Compare(attrName, k, true) == 0);
            // Exact match ignoring case: "tag" returns Tag.Prompt. A struct without a Prompt also
            // lands here and yields an empty string, the same result as no match at all.
            if (exactKey != null)
            {
                return kv[exactKey];
            }

            // attrName で参照できそうなキーを抽出し、補足文字列(現在は日本語)を返す
            foreach(KeyValuePair<string, string> pair in kv)
            {
                // attrName がキーと同じもの
                if (string.Compare(attrName, pair.Key, true) == 0)
                {
                    return pair.Value;
                }
                // attrName から始まるもの
                else if (attrName.StartsWith(pair.Key, StringComparison.OrdinalIgnoreCase))
                {
                    // Prefix match. The whole name is uppercased, and the uppercased key inside it
                    // is replaced by the prompt: "userDef5" becomes the UserDef prompt followed by
                    // 5. When several keys are prefixes of the name, for instance ADDR and ADDRESS
                    // for "ADDRESS1", the key met first while enumerating kv decides. The part of
                    // the name after the key stays uppercased.
                    return attrName.ToUpper().Replace(pair.Key.ToUpper(), pair.Value);
                }
            }
            // Reached only when no key equals attrName or starts it.
            return "";
        }

        /// <summary>
        /// This key begins with SuffixAddr.Key, so in GetPrompt's prefix stage a longer name such
        /// as "ADDRESS1" matches both keys.
        /// </summary>
        public struct Address
        {
            /// <summary>
            /// アドレス（インデックス付き文字列）
            /// </summary>
            public const string Key = "ADDRESS";
            /// <summary>
            /// アドレス
            /// </summary>
            public const string Prompt = "アドレス";
        }
        public struct AngleV
        {
            /// <summary>
            /// 垂直配置の方向
            /// </summary>
            public const string Key = "ANGLEV";
            /// <summary>
            /// 垂直配置方向
            /// </summary>
            public const string Prompt = "垂直配置方向";
        }
        /// <summary>
        /// WireColor has the same Prompt. CATALOG lists only CableColor, so FormatColumnsName turns
        /// that label into "CABLECOLOR".
        /// </summary>
        public struct CableColor
        {
            /// <summary>
            /// 線色
            /// </summary>
            public const string Key = "CABLECOLOR";
            /// <summary>
            /// 線色
            /// </summary>
            public const string Prompt = "線色";
        }
        public struct CableLength
        {
            /// <summary>
            /// ケーブル長さ
            /// </summary>
            public const string Key = "CABLELENGTH";
            /// <summary>
            /// ケーブル長さ
            /// </summary>
            public const string Prompt = "ケーブル長さ";
        }        

        public struct CatalogNo
        {
            /// <summary>
            /// 型番（製造メーカが持っている部品や製品の番号）
            /// </summary>
            public const string Key = "CATALOGNO";
            /// <summary>
            /// 型番
            /// </summary>
            public const string Prompt = "型番";
        }
        /// <summary>
        /// The key is mixed case and is the same text as PageSymbolXDataIO.KeyCategory. DeviceType
        /// shares this Prompt, but only Category is in CATALOG, so that label converts back to
        /// "Category".
        /// </summary>
        public struct Category
        {
            /// <summary>
            /// 分類
            /// </summary>
            public const string Key = "Category";
            /// <summary>
            /// 分類
            /// </summary>
            public const string Prompt = "種別";
        }
        /// <summary>
        /// Has no Prompt field, so GetPrompt returns an empty string for COIL_TERM, the same as for
        /// an unknown name.
        /// </summary>
        public struct CoilTerminal
        {
            public const string Key = "COIL_TERM";
        }
        /// <summary>
        /// Has no Prompt field; GetPrompt yields an empty string for this key.
        /// </summary>
        public struct CoilXREF
        {
            public const string Key = "COIL_XREF";
        }

        /// <summary>
        /// 接点
        /// </summary>
        public struct Contact
        {
            /// <summary>
            /// 接点
            /// </summary>
            public const string Key = "CONTACT";
            /// <summary>
            /// 接点情報
            /// </summary>
            public const string Prompt = "接点情報";
        }

        /// <summary>
        /// 数
        /// </summary>
        public struct Count
        {
            /// <summary>
            /// 数
            /// </summary>
            public const string Key = "COUNT";
            /// <summary>
            /// 数
            /// </summary>
            public const string Prompt = "数";
        }
        /// <summary>
        /// CountA.Key is a prefix of CountA2.Key. GetPrompt tries exact matches first, so "COUNTA2"
        /// still gets CountA2's prompt, but a longer name such as "COUNTA25" may match either key
        /// in the prefix stage.
        /// </summary>
        public struct CountA
        {
            /// <summary>
            /// A接点数上限
            /// </summary>
            public const string Key = "COUNTA";
            /// <summary>
            /// A接点数上限
            /// </summary>
            public const string Prompt = "A接点数上限";
        }
        public struct CountA2
        {
            /// <summary>
            /// A接点数上限2
            /// </summary>
            public const string Key = "COUNTA2";
            /// <summary>
            /// A接点数上限2
            /// </summary>
            public const string Prompt = "A接点数上限2";
        }
        public struct CountB
        {
            /// <summary>
            /// B接点数上限
            /// </summary>
            public const string Key = "COUNTB";
            /// <summary>
            /// B接点数上限
            /// </summary>
            public const string Prompt = "B接点数上限";
        }
        public struct CountB2
        {
            /// <summary>
            /// B接点数上限2
            /// </summary>
            public const string Key = "COUNTB2";
            /// <summary>
            /// B接点数上限2
            /// </summary>
            public const string Prompt = "B接点数上限2";
        }

        /// <summary>
        /// Count.Key is a prefix of this key and of the CountA/CountB keys; only the exact stage of
        /// GetPrompt tells them apart.
        /// </summary>
        public struct Countup
        {
            /// <summary>
            /// 増分進数
            /// </summary>
            public const string Key = "COUNTUP";
            /// <summary>
            /// 増分進数
            /// </summary>
            public const string Prompt = "増分進数";
        }
        public struct Deployment
        {
            /// <summary>
            /// 配置
            /// </summary>
            public const string Key = "DEPLOYMENT";
            /// <summary>
            /// 線番配置
            /// </summary>
            public const string Prompt = "線番配置";
        }
        /// <summary>
        /// SuffixDesc.Key is a prefix of this key. WireDefDesc shares this Prompt, and neither
        /// struct is in CATALOG.
        /// </summary>
        public struct Description
        {
            /// <summary>
            /// 説明
            /// </summary>
            public const string Key = "DESCRIPTION";
            /// <summary>
            /// 説明
            /// </summary>
            public const string Prompt = "説明";
        }
        /// <summary>
        /// The key is DEPTH, not the struct name. CATALOG and column names use this tag.
        /// </summary>
        public struct DeviceDepth
        {
            /// <summary>
            /// レール/ダクト厚み
            /// </summary>
            public const string Key = "DEPTH";
            /// <summary>
            /// レール/ダクト厚み
            /// </summary>
            public const string Prompt = "レール/ダクト厚み";
        }
        /// <summary>
        /// The key is HEIGHT. PageSymbolXDataIO keeps a separate XData value under its own name
        /// DeviceHeight, which is unrelated to this tag.
        /// </summary>
        public struct DeviceHeight
        {
            /// <summary>
            /// レール/ダクト幅
            /// </summary>
            public const string Key = "HEIGHT";
            /// <summary>
            /// レール/ダクト幅
            /// </summary>
            public const string Prompt = "レール/ダクト幅";
        }
        public struct DeviceType
        {
            /// <summary>
            /// 種別
            /// </summary>
            public const string Key = "DeviceType";
            /// <summary>
            /// 種別
            /// </summary>
            public const string Prompt = "種別";
        }
        public struct Digits
        {
            /// <summary>
            /// 16進数連番の表示桁数
            /// </summary>
            public const string Key = "DIGITS";            
            /// <summary>
            /// 表示桁数
            /// </summary>
            public const string Prompt = "表示桁数";
        }
        public struct Family
        {
            /// <summary>
            /// 文字記号
            /// </summary>
            public const string Key = "FAMILY";
            /// <summary>
            /// 文字記号
            /// </summary>
            public const string Prompt = "文字記号";
        }
        /// <summary>
        /// Key is the folder prefix followed by the description suffix.
        /// </summary>
        public struct FolderDescription
        {
            /// <summary>
            /// フォルダ説明
            /// </summary>
            public const string Key = "IJFLD_DESC";
            
            /// <summary>
            /// フォルダ説明
            /// </summary>
            public const string Prompt = "フォルダ説明";
        }
        /// <summary>
        /// Key is the folder prefix followed by the name suffix.
        /// </summary>
        public struct FolderName
        {
            /// <summary>
            /// フォルダ名
            /// </summary>
            public const string Key = "IJFLD_NAME";
            /// <summary>
            /// フォルダ名
            /// </summary>
            public const string Prompt = "フォルダ名";
        }
        public struct GroupNo
        {
            /// <summary>
            /// グループ番号
            /// </summary>
            public const string Key = "GROUPNO";
            /// <summary>
            /// グループ番号
            /// </summary>
            public const string Prompt = "グループ番号";
        }
        public struct HoleR
        {
            /// <summary>
            /// 取り付け穴直径
            /// </summary>
            public const string Key = "HOLER";
            /// <summary>
            /// 取付穴直径
            /// </summary>
            public const string Prompt = "取付穴直径";
        }
        public struct HoleW
        {
            /// <summary>
            /// 取り付け穴間隔
            /// </summary>
            public const string Key = "HOLEW";
            /// <summary>
            /// 取付穴間隔
            /// </summary>
            public const string Prompt = "取付穴間隔";
        }
        public struct HoleX
        {
            /// <summary>
            /// 取り付け穴配置間隔（横型定尺用）
            /// </summary>
            public const string Key = "HOLEX";
            /// <summary>
            /// 取付穴X
            /// </summary>
            public const string Prompt = "取付穴X";
        }
        public struct HoleY
        {
            /// <summary>
            /// 取り付け穴配置間隔（縦型定尺用）
            /// </summary>
            public const string Key = "HOLEY";
            /// <summary>
            /// 取付穴Y
            /// </summary>
            public const string Prompt = "取付穴Y";
        }
        public struct Index
        {
            /// <summary>
            /// 配線のパスのインデックス
            /// </summary>
            public const string Key = "INDEX";
            /// <summary>
            /// インデックス
            /// </summary>
            public const string Prompt = "インデックス";
        }
        public struct Kakutei
        {
            /// <summary>
            /// 回路確定状態
            /// </summary>
            public const string Key = "KAKUTEI";
            /// <summary>
            /// 確定
            /// </summary>
            public const string Prompt = "確定";
        }
        /// <summary>
        /// PageLocation shares this Prompt, but its key carries the page prefix.
        /// </summary>
        public struct Location
        {
            /// <summary>
            /// 機器配置符号
            /// </summary>
            public const string Key = "LOCATION";
            /// <summary>
            /// ロケーション
            /// </summary>
            public const string Prompt = "ロケーション";
        }
        /// <summary>
        /// Has no Prompt field; GetPrompt yields an empty string for MS_TERM.
        /// </summary>
        public struct MSTerminal
        {
            public const string Key = "MS_TERM";
        }
        /// <summary>
        /// Has no Prompt field; GetPrompt yields an empty string for MS_XREF.
        /// </summary>
        public struct MSXREF
        {
            public const string Key = "MS_XREF";
        }
        /// <summary>
        /// The CATALOG label for MAKER differs from this Prompt. TranslateColumnsName and GetPrompt
        /// therefore return different text for the same key.
        /// </summary>
        public struct Maker
        {
            /// <summary>
            /// メーカー
            /// </summary>
            public const string Key = "MAKER";
            /// <summary>
            /// 製造元
            /// </summary>
            public const string Prompt = "製造元";
        }
        public struct Model
        {
            /// <summary>
            /// 型式
            /// </summary>
            public const string Key = "MODEL";
            /// <summary>
            /// 型式
            /// </summary>
            public const string Prompt = "型式";
        }
        public struct Model2
        {
            /// <summary>
            /// 型式
            /// </summary>
            public const string Key = "MODEL2";
            /// <summary>
            /// 型式2
            /// </summary>
            public const string Prompt = "型式2";
        }
        /// <summary>
        /// The key NO is short. In GetPrompt's prefix stage it matches any otherwise unmatched name
        /// beginning with those letters: "NOTE" becomes "NoTE", because Prompt is "No".
        /// </summary>
        public struct Number
        {
            /// <summary>
            /// ハンディ端末用
            /// </summary>
            public const string Key = "NO";
            
            public const string Prompt = "No";
        }
        public struct Offset
        {
            /// <summary>
            /// テキスト文字列のオフセット量 (x, y, deg)
            /// </summary>
            public const string Key = "OFFSET";
            /// <summary>
            /// オフセット
            /// </summary>
            public const string Prompt = "オフセット";
        }
        public struct Options
        {
            /// <summary>
            /// オプション
            /// </summary>
            public const string Key = "OPTIONS";
            /// <summary>
            /// 付属品
            /// </summary>
            public const string Prompt = "付属品";
        }
        /// <summary>
        /// Key is the page prefix followed by the description suffix.
        /// </summary>
        public struct PageDescription
        {
            /// <summary>
            /// ページ説明
            /// </summary>
            public const string Key = "IJPAGE_DESC";
            /// <summary>
            /// ページ説明
            /// </summary>
            public const string Prompt = "ページ説明";
        }
        /// <summary>
        /// Key is the page prefix followed by KeySuffix. GetPrompt reads only the fields named
        /// exactly Key and Prompt, so KeySuffix never enters its table.
        /// </summary>
        public struct PageLocation
        {
            /// <summary>
            /// ページロケーションキー（サフィックス）
            /// </summary>
            public const string KeySuffix = "LOCATION";
            /// <summary>
            /// ページロケーションキー
            /// </summary>
            public const string Key = "IJPAGE_LOCATION";
            /// <summary>
            /// ロケーション
            /// </summary>
            public const string Prompt = "ロケーション";
        }
        /// <summary>
        /// Key is the page prefix followed by the name suffix.
        /// </summary>
        public struct PageName
        {
            /// <summary>
            /// ページ名
            /// </summary>
            public const string Key = "IJPAGE_NAME";
            /// <summary>
            /// ページ名
            /// </summary>
            public const string Prompt = "ページ名";
        }
        /// <summary>
        /// KeySuffix has the same text as Number.Key. Only the full key IJPAGE_NO is seen by
        /// GetPrompt.
        /// </summary>
        public struct PageNumber
        {
            /// <summary>
            /// ページ番号キー(サフィックス)
            /// </summary>
            public const string KeySuffix = "NO";
            /// <summary>
            /// ページ番号キー
            /// </summary>
            public const string Key = "IJPAGE_NO";
            /// <summary>
            /// ページ番号
            /// </summary>
            public const string Prompt = "ページ番号";
        }
        /// <summary>
        /// 親番号(PROVING)
        /// </summary>
        [Obsolete("このフィールドはDBから削除されました。")]
        public struct Parent
        {
            /// <summary>
            /// 親番号(PROVING)
            /// </summary>
            public const string Key = "PARENT";
            /// <summary>
            /// 親番号
            /// </summary>
            public const string Prompt = "親番号";
        }
        /// <summary>
        /// 端子リスト(box type device: 親タグに対する端子リスト（"半角カンマ"区切りで列挙）)
        /// </summary>
        public struct PinList
        {
            /// <summary>
            /// 端子リスト
            /// </summary>
            public const string Key = "PINLIST";
            /// <summary>
            /// 端子リスト
            /// </summary>
            public const string Prompt = "端子リスト";
        }
        /// <summary>
        /// 端子リスト(box type device: 親タグに対する端子リスト（"半角カンマ"区切りで列挙）)
        /// </summary>
        public struct PinList2
        {
            /// <summary>
            /// 端子リスト
            /// </summary>
            public const string Key = "PINLIST2";
            /// <summary>
            /// 端子リスト2
            /// </summary>
            public const string Prompt = "端子リスト2";
        }
        public struct Point
        {
            /// <summary>
            /// 接続ポイント
            /// </summary>
            public const string Key = "POINT";
            /// <summary>
            /// 接続ポイント
            /// </summary>
            public const string Prompt = "接続ポイント";
        }
        public struct Position
        {
            /// <summary>
            /// 線番位置
            /// </summary>
            public const string Key = "POSITION";
            /// <summary>
            /// 線番位置
            /// </summary>
            public const string Prompt = "線番位置";
        }
        public struct Prefix
        {
            /// <summary>
            /// 部品番号（シンボルマーク番号）の先頭に付加される文字列（From/To 不可）
            /// </summary>
            public const string Key = "PREFIX";
            /// <summary>
            /// 接頭
            /// </summary>
            public const string Prompt = "接頭";
        }
        /// <summary>
        /// Mixed-case key with a trailing underscore. GetPrompt's prefix stage turns "From_X1" into
        /// "(From)X1".
        /// </summary>
        public struct PrefixFrom
        {
            /// <summary>
            /// "From" シンボルにカスタム属性で指定できる接頭文字列。
            /// </summary>
            public const string Key = "From_";
            /// <summary>
            /// "(From)"
            /// </summary>
            public const string Prompt = "(From)";
        }
        /// <summary>
        /// Same scheme as PrefixFrom: "To_T2" becomes "(To)T2" in GetPrompt's prefix stage.
        /// </summary>
        public struct PrefixTo
        {
            /// <summary>
            /// "To" シンボルにカスタム属性で指定できる接頭文字列。
            /// </summary>
            public const string Key = "To_";
            /// <summary>
            /// "(To)"
            /// </summary>
            public const string Prompt = "(To)";
        }
        /// <summary>
        /// Key is the project prefix followed by the description suffix.
        /// </summary>
        public struct ProjectDescription
        {
            /// <summary>
            /// プロジェクト説明
            /// </summary>
            public const string Key = "IJPROJ_DESC";
            /// <summary>
            /// プロジェクト説明
            /// </summary>
            public const string Prompt = "プロジェクト説明";
        }
        /// <summary>
        /// Key is the project prefix followed by the name suffix.
        /// </summary>
        public struct ProjectName
        {
            /// <summary>
            /// プロジェクト名
            /// </summary>
            public const string Key = "IJPROJ_NAME";
            /// <summary>
            /// プロジェクト名称
            /// </summary>
            public const string Prompt = "プロジェクト名称";
        }
        /// <summary>
        /// Key is the project prefix followed by KeySuffix. GetPrompt ignores KeySuffix, as it does
        /// for the page keys.
        /// </summary>
        public struct ProjectStandard
        {
            /// <summary>
            /// プロジェクト規格キー（サフィックス） (like NF-31033)
            /// </summary>
            public const string KeySuffix = "STANDARD";
            /// <summary>
            /// プロジェクト規格キー
            /// </summary>
            public const string Key = "IJPROJ_STANDARD";
            /// <summary>
            /// グループ
            /// </summary>
            public const string Prompt = "グループ";
        }
        public struct Reason
        {
            /// <summary>
            /// 理由
            /// </summary>
            public const string Key = "REASON";
            /// <summary>
            /// 理由
            /// </summary>
            public const string Prompt = "理由";
        }
        public struct Required
        {
            /// <summary>
            /// 必需品(REQUIRED)
            /// </summary>
            public const string Key = "REQUIRED";
            /// <summary>
            /// 必需品
            /// </summary>
            public const string Prompt = "必需品";
        }        
        public struct Rotate
        {
            /// <summary>
            /// 線番回転
            /// </summary>
            public const string Key = "ROTATE";
            /// <summary>
            /// 線番回転
            /// </summary>
            public const string Prompt = "線番回転";
        }
        /// <summary>
        /// Key is the page prefix followed by KeySuffix. PageSymbolXDataIO stores its own scale
        /// values under separate names, with a default of 1.
        /// </summary>
        public struct ScaleDenominator
        {
            /// <summary>
            /// 尺度分母
            /// </summary>
            public const string KeySuffix = "SCALE2";
            /// <summary>
            /// 尺度分母
            /// </summary>
            public const string Key = "IJPAGE_SCALE2";
            /// <summary>
            /// 尺度分母
            /// </summary>
            public const string Prompt = "尺度分母";
        }
        /// <summary>
        /// Key is the page prefix followed by KeySuffix; it pairs with ScaleDenominator to form a
        /// scale ratio.
        /// </summary>
        public struct ScaleNumerator
        {
            /// <summary>
            /// 尺度分子
            /// </summary>
            public const string KeySuffix = "SCALE1";
            /// <summary>
            /// 尺度分子
            /// </summary>
            public const string Key = "IJPAGE_SCALE1";
            /// <summary>
            /// 尺度分子
            /// </summary>
            public const string Prompt = "尺度分子";
        }
        public struct Senban
        {
            /// <summary>
            /// 線の番号
            /// </summary>
            public const string Key = "SENBAN";
            /// <summary>
            /// 線番
            /// </summary>
            public const string Prompt = "線番";
        }
        public struct SenbanDecimal
        {
            /// <summary>
            /// 10進数表記のクロスリファレンスに記載する要素の番号
            /// </summary>
            public const string Key = "NUMBER";
            /// <summary>
            /// 線番10進
            /// </summary>
            public const string Prompt = "線番10進";
        }
        public struct SeqNumber
        {
            public const string Key = "SEQNUMBER";

            /// <summary>
            /// 番号
            /// </summary>
            public const string Prompt = "番号";
        }
        public struct SignalCode
        {
            /// <summary>
            /// 呼び合い信号コード
            /// </summary>
            public const string Key = "SIGNALCODE";
            /// <summary>
            /// 呼び合いコード
            /// </summary>
            public const string Prompt = "呼び合いコード";
        }
        public struct SignalName
        {
            /// <summary>
            /// 信号名
            /// </summary>
            public const string Key = "SIGNALNAME";
            /// <summary>
            /// 信号名
            /// </summary>
            public const string Prompt = "信号名";
        }
        /// <summary>
        /// The four Size keys are mixed case. GetPrompt compares ignoring case, so "SIZEW" still
        /// finds SizeW.
        /// </summary>
        public struct SizeD
        {
            /// <summary>
            /// 奥行き
            /// </summary>
            public const string Key = "SizeD";
            /// <summary>
            /// 奥行
            /// </summary>
            public const string Prompt = "奥行";
        }
        public struct SizeH
        {
            /// <summary>
            /// 高さ
            /// </summary>
            public const string Key = "SizeH";
            /// <summary>
            /// 高さ
            /// </summary>
            public const string Prompt = "高さ";
        }
        public struct SizeT
        {
            /// <summary>
            /// 厚さ？
            /// </summary>
            public const string Key = "SizeT";
            /// <summary>
            /// 厚さ？
            /// </summary>
            public const string Prompt = "厚さ";
        }
        public struct SizeW
        {
            /// <summary>
            /// 幅
            /// </summary>
            public const string Key = "SizeW";
            /// <summary>
            /// 幅
            /// </summary>
            public const string Prompt = "幅";
        }

        /// <summary>
        /// TranslateColumnsName and FormatColumnsName hard-code the same SPEC text for numbered
        /// columns, so changing this Key would not change their substring rule.
        /// </summary>
        public struct Spec
        {
            /// <summary>
            /// 「定格」属性キー
            /// </summary>
            public const string Key = "SPEC";
            /// <summary>
            /// 定格
            /// </summary>
            public const string Prompt = "定格";
        }
        public struct Suffix
        {
            /// <summary>
            /// 部品番号（シンボルマーク番号）の末尾に付加される文字列
            /// </summary>
            public const string Key = "SUFFIX";
            /// <summary>
            /// 接尾
            /// </summary>
            public const string Prompt = "接尾";
        }
        public struct SuffixAddr
        {
            /// <summary>
            /// 端子アドレス [xxx.yyy][-][zzz.www]
            /// </summary>
            public const string Key = "ADDR";
            /// <summary>
            /// 端子アドレス
            /// </summary>
            public const string Prompt = "端子アドレス";
        }
        /// <summary>
        /// The same text as the description suffix used by the page, project and folder keys. It is
        /// also a prefix of Description.Key; the exact stage of GetPrompt keeps "DESCRIPTION" on
        /// Description.
        /// </summary>
        public struct SuffixDesc
        {
            /// <summary>
            /// 端子説明
            /// </summary>
            public const string Key = "DESC";
            /// <summary>
            /// 端子説明
            /// </summary>
            public const string Prompt = "端子説明";
        }
        public struct Tag
        {            
            /// <summary>
            /// 器具番号
            /// </summary>
            public const string Key = "TAG";
            /// <summary>
            /// 器具番号
            /// </summary>
            public const string Prompt = "器具番号";
        }
        /// <summary>
        /// This key is a prefix of the Terminal01 and TerminalBlockNo keys; only the exact stage of
        /// GetPrompt separates them.
        /// </summary>
        public struct Terminal
        {
            /// <summary>
            /// 端子番号 ※端子台では使われない
            /// </summary>
            public const string Key = "TERMINAL";
            /// <summary>
            /// 端子番号
            /// </summary>
            public const string Prompt = "端子番号";
        }
        public struct Terminal01
        {
            public const string Key = "TERMINAL01";
            /// <summary>
            /// 端子番号01
            /// </summary>
            public const string Prompt = "端子番号01";
        }

        public struct TerminalBlockNo
        {
            public const string Key = "TERMINALBLOCKNO";
            /// <summary>
            /// 端子台番号
            /// </summary>
            public const string Prompt = "端子台番号";
        }

        /// <summary>
        /// ユーザ定義
        /// </summary>
        public struct UserDef
        {
            /// <summary>
            /// Mixed-case key. The column converters hard-code the same text for numbered user
            /// columns such as "userDef3".
            /// </summary>
            public const string Key = "userDef";
            /// <summary>
            /// ユーザ定義
            /// </summary>
            public const string Prompt = "ユーザ定義";
        }

        /// <summary>
        /// 直線状コイル要素の線色
        /// </summary>
        public struct WireColor
        {
            /// <summary>
            /// Shares its Prompt with CableColor, but only CableColor is in CATALOG.
            /// </summary>
            public const string Key = "WIRECOLOR";
            /// <summary>
            /// 線色
            /// </summary>
            public const string Prompt = "線色";
        }
        /// <summary>
        /// 線色名
        /// </summary>
        public struct WireColorName
        {
            public const string Key = "WIRECOLORNAME";
            /// <summary>
            /// 線色名
            /// </summary>
            public const string Prompt = "線色名";
        }
        /// <summary>
        /// 被覆色
        /// </summary>
        public struct WireDefColor
        {
            public const string Key = "WIREDEFCOLOR";
            /// <summary>
            /// 被覆色
            /// </summary>
            public const string Prompt = "被覆色";
        }
        /// <summary>
        /// 説明
        /// </summary>
        public struct WireDefDesc
        {
            public const string Key = "WIREDEFDESC";
            /// <summary>
            /// 説明
            /// </summary>
            public const string Prompt = "説明";
        }
        /// <summary>
        /// 線種
        /// </summary>
        public struct WireDefKind
        {
            public const string Key = "WIREDEFKIND";
            /// <summary>
            /// 線種
            /// </summary>
            public const string Prompt = "線種";
        }
        /// <summary>
        /// ワイヤー種別名称
        /// </summary>
        public struct WireDefName
        {
            public const string Key = "WIREDEFNAME";
            /// <summary>
            /// ワイヤー種別名称
            /// </summary>
            public const string Prompt = "ワイヤー種別名称";
        }
        /// <summary>
        /// 線の太さ
        /// </summary>
        public struct WireDefWidth
        {
            public const string Key = "WIREDEFWIDTH";
            /// <summary>
            /// 線の太さ
            /// </summary>
            public const string Prompt = "線の太さ";
        }
        /// <summary>
        /// 芯数
        /// </summary>
        public struct WireNumber
        {
            public const string Key = "WIRENUMBER";
            /// <summary>
            /// 芯数
            /// </summary>
            public const string Prompt = "芯数";
        }


        /// <summary>
        /// This key is a prefix of XREFLink.Key; an exact match is needed to reach XREFLink's
        /// prompt.
        /// </summary>
        public struct XREF
        {
            /// <summary>
            /// クロスリファレンス図記号に記載する文字列
            /// </summary>
            public const string Key = "XREF";
            /// <summary>
            /// クロスリファレンス
            /// </summary>
            public const string Prompt = "クロスリファレンス";
        }
        public struct XREFLink
        {
            /// <summary>
            /// 呼び合い先
            /// </summary>
            public const string Key = "XREFLINK";
            /// <summary>
            /// 呼び合い先
            /// </summary>
            public const string Prompt = "呼び合い先";
        }
    }
}
