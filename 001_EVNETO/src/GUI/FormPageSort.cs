/*
 * Shows a reorderable two-column grid, filled from SortDatas (name and creation time) or, when
 * that is null, from KeyValues, and writes the user's order back into whichever of the two was
 * used when OK is clicked. Each grid row carries its source item in Tag, so Up and Down only move
 * rows and OK rebuilds the result from the Tags in display order. SortDatas or KeyValues must be
 * set before the dialog is shown, because the Load handler reads them. The two static helpers
 * build attribute key-to-prompt dictionaries of the same shape as KeyValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EVNETO.PageObject;

namespace EVNETO.GUI
{
    /// <summary>
    /// 並び替え対象の1行（ページ名と作成日時）
    /// </summary>
    public class SortData
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="created">作成日時</param>
        public SortData(string name, DateTime created)
        {
            Name = name;
            Created = created;
        }

        /// <summary>名称</summary>
        public string Name { get; private set; }

        /// <summary>作成日時</summary>
        public DateTime Created { get; private set; }
    }

    /// <summary>
    /// 並び替えダイアログ
    /// </summary>
    public partial class FormPageSort : FormBase
    {
        /// <summary>
        /// 並び替え対象
        /// </summary>
        public enum eSortTarget
        {
            /// <summary>ページ</summary>
            ePage,
            /// <summary>シンボルの属性</summary>
            eAttribute,
        }

        /// <summary>
        /// 並び替え対象
        /// </summary>
        public eSortTarget SortTarget { get; set; }

        /// <summary>
        /// キーと値（OK後は並び替えた順）
        /// </summary>
        public Dictionary<string, string> KeyValues { get; set; }

        /// <summary>
        /// ページ名と作成日時（OK後は並び替えた順）
        /// </summary>
        public List<SortData> SortDatas { get; set; }

        /// <summary>
        /// 属性キーと補足文字列の一覧（呼び出し毎に新しい辞書を返す）
        /// </summary>
        public static Dictionary<string, string> ATTRIBUTE_DICTIONARY
        {
            // A fresh dictionary is built by reflection on every read, so a caller changing the
            // result does not affect later reads.
            get
            {
                var dic = new Dictionary<string, string>();
                // A public nested type of AttributeKey adds an entry only when it has a constant
                // field named Key with a non-empty value; Prompt is optional and becomes an empty
                // string when missing or not constant. Two types with the same Key value leave
                // only the later one.
                foreach (Type t in typeof(AttributeKey).GetNestedTypes(BindingFlags.Public))
                {
                    FieldInfo key = t.GetField("Key");
                    if (key == null || !key.IsLiteral)
                    {
                        continue;
                    }
                    string keyValue = Convert.ToString(key.GetRawConstantValue());
                    if (string.IsNullOrEmpty(keyValue))
                    {
                        continue;
                    }
                    FieldInfo prompt = t.GetField("Prompt");
                    dic[keyValue] = (prompt != null && prompt.IsLiteral) ? Convert.ToString(prompt.GetRawConstantValue()) : string.Empty;
                }
                return dic;
            }
        }

        /// <summary>
        /// 連番付き属性キーと補足文字列の一覧
        /// </summary>
        /// <param name="specCount">定格(SPEC1～)の数</param>
        /// <param name="userDefCount">ユーザ定義(userDef01～)の数</param>
        /// <param name="terminalCount">端子番号(TERMINAL01～)の数</param>
        public static Dictionary<string, string> MULTI_ATTRIBUTE_DICTIONARY(int specCount, int userDefCount, int terminalCount)
        {
            // Numbering starts at 1, and a count of zero or less adds nothing for that group. Spec
            // numbers are appended without padding (1, 10), while user-defined keys and prompts
            // and terminal prompts use two digits (3 becomes 03, 100 stays 100).
            var dic = new Dictionary<string, string>();
            for (int i = 1; i <= specCount; i++)
            {
                dic[AttributeKey.Spec.Key + i] = AttributeKey.Spec.Prompt + i;
            }
            for (int i = 1; i <= userDefCount; i++)
            {
                dic[string.Format("{0}{1:D2}", AttributeKey.UserDef.Key, i)] = string.Format("{0}{1:D2}", AttributeKey.UserDef.Prompt, i);
            }
            for (int i = 1; i <= terminalCount; i++)
            {
                // Only the terminal prompt is formatted here; the key's form comes from
                // Terminal.GetAttributeKey.
                dic[Terminal.GetAttributeKey(i)] = string.Format("{0}{1:D2}", AttributeKey.Terminal.Prompt, i);
            }
            return dic;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="keyHeader">1列目の見出し</param>
        /// <param name="valueHeader">2列目の見出し</param>
        public FormPageSort(string keyHeader, string valueHeader)
        {
            InitializeComponent();
            clmKey.HeaderText = keyHeader;
            clmValue.HeaderText = valueHeader;
        }

        private void FormPageSort_Load(object sender, EventArgs e)
        {
            // Any target other than eAttribute gets the page title.
            Text = (SortTarget == eSortTarget.eAttribute) ? "属性並び替え" : "ページ並び替え";

            // SortDatas takes priority when both are set; with neither, the grid stays empty.
            gridSort.Rows.Clear();
            if (SortDatas != null)
            {
                foreach (SortData data in SortDatas)
                {
                    int index = gridSort.Rows.Add(data.Name, data.Created);
                    // The Tag keeps the original object so OK can rebuild the list from the rows
                    // without re-reading cell text.
                    gridSort.Rows[index].Tag = data;
                }
            }
            else if (KeyValues != null)
            {
                foreach (KeyValuePair<string, string> pair in KeyValues)
                {
                    int index = gridSort.Rows.Add(pair.Key, pair.Value);
                    // The pair is boxed into Tag and unboxed in btnOK_Click, so key and value come
                    // back unchanged whatever the row order.
                    gridSort.Rows[index].Tag = pair;
                }
            }
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            MoveRow(-1);
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            MoveRow(1);
        }

        /// <summary>
        /// 選択行を移動
        /// </summary>
        private void MoveRow(int offset)
        {
            // Nothing happens when no row is current or when the move would leave the grid, e.g.
            // offset -1 on row 0 or +1 on the last row.
            if (gridSort.CurrentRow == null)
            {
                return;
            }
            int index = gridSort.CurrentRow.Index;
            int newIndex = index + offset;
            if (newIndex < 0 || newIndex >= gridSort.Rows.Count)
            {
                return;
            }
            DataGridViewRow row = gridSort.Rows[index];
            // The same row object is removed and re-inserted, so its Tag moves with it.
            gridSort.Rows.RemoveAt(index);
            gridSort.Rows.Insert(newIndex, row);
            gridSort.ClearSelection();
            // Making the moved row current keeps it selected, so repeated clicks keep moving the
            // same row.
            gridSort.CurrentCell = gridSort.Rows[newIndex].Cells[0];
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // 画面の行順で結果を作り直す
            if (SortDatas != null)
            {
                // Rows are read in on-screen order into a new list that replaces the one passed
                // in.
                SortDatas = gridSort.Rows.Cast<DataGridViewRow>().Select(r => (SortData)r.Tag).ToList();
            }
            else if (KeyValues != null)
            {
                var sorted = new Dictionary<string, string>();
                foreach (DataGridViewRow row in gridSort.Rows)
                {
                    var pair = (KeyValuePair<string, string>)row.Tag;
                    // Keys come from the original dictionary, so Add meets no duplicate; entries
                    // are added in grid order.
                    sorted.Add(pair.Key, pair.Value);
                }
                KeyValues = sorted;
            }
        }
    }
}
