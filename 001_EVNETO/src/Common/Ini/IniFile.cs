/*
 * Wraps the Windows private-profile functions so that one file path can be read and written as
 * sections of key=value text, with typed overloads built on the string calls. Every read goes back
 * to the file through GetValue(string) or the raw byte-array call. Every write goes through
 * SetValue(string) or WritePrivateProfileString, so the only state kept between calls is the path.
 * Numbers, 3D points and vectors are stored as text: points and vectors use an invariant-culture
 * "x,y,z" form both ways, while the double overloads use the current culture on both sides. A
 * failed write blocks on a retry/cancel dialog instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Param = Valrolio.Quavirel.Geometry;

namespace EVNETO.Common.Ini
{
    /// <summary>
    /// INIファイルにROW、COLUMN、LAYERをセット・取得します
    /// Windowsアプリケーションで生成するINIファイル形式を使用 
    /// Microsoft.NET Frameworkで生成していません
    /// </summary>
    public class IniFile
    {
        #region 外部API

        /// <summary>
        /// Imported without a CharSet, so strings are marshalled as ANSI; the result is the number
        /// of characters copied, not counting the terminating null.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern uint GetPrivateProfileString(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            StringBuilder lpReturnedString,
            uint nSize,
            string lpFileName
        );

        /// <summary>
        /// Bound to the ANSI export so that a multi-string result, with names separated by null
        /// characters, arrives as raw bytes; a StringBuilder would stop at the first null.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringA")]
        public static extern uint GetPrivateProfileStringByByteArray(
            string lpAppName,
            string lpKeyName,
            string lpDefault,
            byte[] lpReturnedString,
            uint nSize,
            string lpFileName
        );

        /// <summary>
        /// Returns the key's value read as an integer, or nDefault when the key is missing.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern uint GetPrivateProfileInt(
            string lpAppName,
            string lpKeyName,
            int nDefault,
            string lpFileName
        );

        /// <summary>
        /// A null key removes the whole section and a null value removes only the key; DeleteKey
        /// and DeleteSection rely on this.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int WritePrivateProfileString(
            string lpApplicationName,
            string lpKeyName,
            string lpstring,
            string lpFileName
        );

        #endregion

        #region コンストラクタ

        public IniFile(
            string filePath
        )
        {
            // The path is kept unchanged and is not checked here; every later call passes it
            // straight to the API functions.
            this.filePath = filePath;
        }

        /// <summary>
        /// システムのプロパティから、
        /// ファイル種別の初期ファイルパスを取得し、
        /// iniファイルを生成
        /// システム全体で１カ所でしかインスタンス生成しないこと
        /// </summary>
        /// <param name="kind"></param>
        public IniFile(FileKind kind = FileKind.User)
        {
            // FileKind declares only User, so for any declared value the path becomes User.ini
            // inside the folder given by AppConstants.Paths.Property.
            if (kind == FileKind.User)
            {
                this.filePath =
                    System.IO.Path.Combine(Common.IJEApp.AppConstants.Paths.Property, "User.ini");
            }
        }
        #endregion

        #region パブリック メソッド

        /// <summary>
        /// INIファイルから文字列を取得する
        /// </summary>
        /// 
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// <param name="defaultValue">キー名が見つからなかった時の値</param> 
        /// 
        /// <returns>指定したキーに対する文字列</returns>
        public string GetValue(
            string section,
            string key,
            string defaultValue
        )
        {
            // The buffer's capacity of 0xFFFF characters is the size handed to the API, so a
            // longer value comes back cut to fit.
            StringBuilder retVal = new StringBuilder(stringBuffer);

            GetPrivateProfileString(
                section,
                key,
                defaultValue,
                retVal,
                Convert.ToUInt32(retVal.Capacity),
                this.filePath
            );

            // When the section or key is missing, the API copies defaultValue into the buffer, so
            // the caller gets that default back.
            return retVal.ToString();
        }

        /// <summary>
        /// INIファイルから数値を取得する
        /// </summary>
        /// 
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// <param name="defaultValue">キー名が見つからなかった時の値</param>
        /// 
        /// <returns>指定したキーに対する数値</returns>
        public int GetValue(
            string section,
            string key,
            int defaultValue
        )
        {
            return (int)GetPrivateProfileInt(section, key, defaultValue, this.filePath);
        }

        /// <summary>
        /// INIファイルから数値を取得する
        /// </summary>
        public double GetValue(
            string section,
            string key,
            double defaultValue
        )
        {
            double result = default(double);
            // Reads through the string overload with an empty default, so a missing key yields ""
            // and fails the parse below.
            string str = GetValue(section, key, "");
            // Parsing uses the current culture, which matches SetValue(double) writing with
            // val.ToString(). For example, 1.5 written and read under the same culture comes back
            // as 1.5, while text such as "abc" gives defaultValue.
            if (!double.TryParse(str, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// INIファイルから値を取得し、型Tに変換する
        /// </summary>
        /// 
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// <param name="defaultValue">キー名が見つからない、または変換できなかった時の値</param>
        /// 
        /// <returns>指定したキーに対する値</returns>
        public T GetValue<T>(
            string section,
            string key,
            T defaultValue
        )
        {
            string str = GetValue(section, key, "");
            // An absent key and a key with an empty value both return defaultValue without any
            // conversion attempt.
            if (string.IsNullOrEmpty(str))
            {
                return defaultValue;
            }
            try
            {
                // Convert.ChangeType uses the current culture: for T = bool the text "True" gives
                // true, and for T = int the text "12.5" throws FormatException and falls back to
                // defaultValue. Exception types other than format, cast and overflow still
                // propagate.
                return (T)Convert.ChangeType(str, typeof(T));
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// INIファイルから3次元位置を取得する
        /// </summary>
        public Param.Point3d GetValue(
            string section,
            string key,
            Param.Point3d defaultValue
        )
        {
            Param.Point3d result = defaultValue;
            // Null means the stored text was not exactly three parseable numbers, and then the
            // caller's default is returned unchanged.
            double[] pos = InternalGetValueDimReal(section, key);
            if (pos != null)
            {
                result = new Param.Point3d(pos[0], pos[1], pos[2]);
            }
            return result;
        }

        /// <summary>
        /// INIファイルから3次元ベクトルを取得する
        /// </summary>
        public Param.Vector3d GetValue(
            string section,
            string key,
            Param.Vector3d defaultValue
        )
        {
            Param.Vector3d result = defaultValue;
            // Uses the same three-number parsing as the point overload.
            double[] pos = InternalGetValueDimReal(section, key);
            if (pos != null)
            {
                result = new Param.Vector3d(pos[0], pos[1], pos[2]);
            }
            return result;
        }

        /// <summary>
        /// INIファイルから3次元座標値を取得する
        /// </summary>
        /// 
        /// <param name="section">セクション名</param>
        /// <param name="key">キー名</param>
        /// 
        /// <returns>指定したキーに対する平面上の座標値(nullの場合も考えられる)</returns>
        private double[] InternalGetValueDimReal(
            string section,
            string key
        )
        {
            // Filled in place by TryParse and returned only when all three components parse.
            double[] retVal = new double[3];
            string posStr = GetValue(section, key, "");
            // Splits on commas, so "1.5,-2,0" gives three parts, while "1,2" or "1,2,3,4" fail the
            // count check. A missing key yields "", which splits into one part and returns null.
            string[] posArr = posStr.Split(new char[] { ',' });
            if (posArr.Length == 3)
            {
                for (int i = 0; i < 3; ++i)
                {
                    // Invariant culture makes '.' the decimal separator, which matches the
                    // invariant-culture text that the point and vector SetValue overloads write. A
                    // part such as "" or "x" makes the whole result null.
                    if (!double.TryParse(posArr[i], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out retVal[i]))
                    {
                        return null;
                    }
                }
            }
            else
            {
                return null;
            }
            return retVal;
        }

        /// <summary>
        /// INIファイルに文字列を設定する
        /// </summary>
        ///
        /// <param name="section">セクション名</param> 
        /// <param name="key">キー名</param>  
        /// <param name="val">設定値<</param>
        public void SetValue(
            string section,
            string key,
            string val
        )
        {
            // Keeps calling until the call returns 1, and each failure shows a retry/cancel dialog
            // naming the file. Choosing Cancel returns quietly, with the value not written.
            while (WritePrivateProfileString(section, key, val, this.filePath) != 1)
            {
                if (MessageBox.Show(string.Format("Iniファイルへの登録に失敗しました。\n{0}を開いている場合閉じて下さい。", this.filePath), "", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// INIファイルに数値を設定する
        /// </summary>
        /// 
        /// <param name="section">セクション名</param> 
        /// <param name="key">キー名</param>  
        /// <param name="val">設定値<</param>
        public void SetValue(
            string section,
            string key,
            int val
        )
        {
            SetValue(section, key, val.ToString());
        }

        /// <summary>
        /// INIファイルに数値を設定する
        /// </summary>
        public void SetValue(
            string section,
            string key,
            double val
        )
        {
            // Written as current-culture text, which the double GetValue overload reads back under
            // the same culture.
            SetValue(section, key, val.ToString());
        }

        /// <summary>
        /// INIファイルに3次元位置を設定する
        /// </summary>
        public void SetValue(
            string section,
            string key,
            Param.Point3d val
        )
        {
            // For example, Point3d(1.5, -2, 0) is stored as "1.5,-2,0", the form that
            // InternalGetValueDimReal expects.
            SetValue(section, key, string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", val.X, val.Y, val.Z));
        }

        /// <summary>
        /// INIファイルに3次元ベクトルを設定する
        /// </summary>
        public void SetValue(
            string section,
            string key,
            Param.Vector3d val
        )
        {
            SetValue(section, key, string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", val.X, val.Y, val.Z));
        }

        /// <summary>
        /// セクション内のキーのリストを取得する
        /// </summary>
        /// 
        /// <param name="section"></param>
        /// <returns></returns>
        public IEnumerable<string> GetKeyList(
            string section
        )
        {
            // A byte buffer of 0xFFFF bytes holds the ANSI multi-string result.
            byte[] retVal = new byte[stringBuffer];     //結果格納

            // A null key makes the API return every key name in the section, each followed by a
            // null character. Because this is an iterator, the call runs on the first MoveNext
            // rather than when GetKeyList is called, and the whole list is read in that one call.
            uint result = GetPrivateProfileStringByByteArray(
                section,
                null,
                "",
                retVal,
                (uint)retVal.Length,
                this.filePath
            );
            // The count excludes the final terminating null, and dropping one more byte removes
            // the last name's own terminator before the split. A missing section or file gives 0
            // and an empty sequence.
            if (result > 0)
            {
                //取得した文字を文字列に変換
                string retValStr = Encoding.Default.GetString(retVal, 0, (int)(result - 1));
                //文字列を\0(=NULL文字)で分割
                string[] keysArray = retValStr.Split('\0');

                //\0[NULL文字]で区切られた文字列を1つずつチェック
                foreach (string key in keysArray)
                {
                    // Empty pieces are skipped, so stray separators never yield blank names.
                    if (key.Length > 0)
                    {
                        //空でないキーを1つずつ返す
                        yield return key;
                    }
                }
            }
        }

        /// <summary>
        /// ファイル内のセクションのリストを取得する
        /// </summary>
        public IEnumerable<string> GetSectionList()
        {
            byte[] retVal = new byte[stringBuffer];

            // A null section and a null key return every section name in the file, in the same
            // null-separated form that GetKeyList handles.
            uint result = GetPrivateProfileStringByByteArray(
                null,
                null,
                "",
                retVal,
                (uint)retVal.Length,
                this.filePath
            );
            if (result > 0)
            {
                string retValStr = Encoding.Default.GetString(retVal, 0, (int)(result - 1));
                string[] sections = retValStr.Split('\0');
                foreach (string section in sections)
                {
                    if (section.Length > 0)
                    {
                        yield return section;
                    }
                }
            }
        }

        /// <summary>
        /// キーを削除する
        /// </summary>
        /// 
        /// <param name="section"></param>
        /// <param name="key"></param>
        public void DeleteKey(
            string section,
            string key
        )
        {
            // A null value deletes only this key; a failure goes through the same retry/cancel
            // loop as SetValue.
            while (WritePrivateProfileString(section, key, null, this.filePath) != 1)
            {
                if (MessageBox.Show(string.Format("Iniファイルへの登録に失敗しました。\n{0}を開いている場合閉じて下さい。", this.filePath), "", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// セクションを削除する
        /// </summary>
        /// 
        /// <param name="section"></param>
        public void DeleteSection(
            string section
        )
        {
            // A null key and a null value delete the whole section together with all its keys.
            while (WritePrivateProfileString(section, null, null, this.filePath) != 1)
            {
                if (MessageBox.Show(string.Format("Iniファイルへの登録に失敗しました。\n{0}を開いている場合閉じて下さい。", this.filePath), "", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// キーの名称と値を更新
        /// </summary>
        public void UpdateKeyValue(string section, string oldKey, string newKey, string newValue = null)
        {
            // Holds the keys that come after oldKey, with their current values, so they can be
            // rewritten.
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            // Set once oldKey is met, and keys after that point are collected. If oldKey is
            // absent, nothing is changed.
            bool exist = false;
            // GetKeyList reads the key list once when enumeration starts, so the writes inside the
            // loop do not change which keys are visited.
            foreach (string key in GetKeyList(section))
            {
                if (key == oldKey)
                {
                    // A null newValue keeps the old value. Writing a new key name adds it at the
                    // end of the section.
                    SetValue(section, newKey, newValue ?? GetValue(section, key, ""));
                    // When the name is unchanged, the value is overwritten in place and no delete
                    // is needed.
                    if (newKey != oldKey)
                    {
                        DeleteKey(section, oldKey);
                    }
                    exist = true;
                }
                else if (exist)
                {
                    //最後除去するキーよりあと（後方）を登録
                    keyValues.Add(key, GetValue(section, key, ""));
                }
            }

            //今回、最後に除去するキーよりあと（後方）のものを除去
            foreach (KeyValuePair<string, string> keyValue in keyValues)
            {
                // Deleting and rewriting each later key moves it behind newKey, so newKey ends up
                // in oldKey's place. Example: keys a, b, c with b renamed to x give a, c, x after
                // the loop, and rewriting c gives a, x, c.
                DeleteKey(section, keyValue.Key);
                SetValue(section, keyValue.Key, keyValue.Value);
            }
        }
        #endregion

        #region フィールドと定数

        /// <summary>文字列バッファ最大サイズ</summary>
        private const int stringBuffer = 0xFFFF;

        /// <summary>ファイル名</summary>
        private string filePath;
        #endregion

        /// <summary>
        /// Selects the default file path used by the constructor that takes a FileKind.
        /// </summary>
        public enum FileKind
        {
            /// <summary>ユーザーデータフォルダ内のIni</summary>
            User
        }
    }
}
