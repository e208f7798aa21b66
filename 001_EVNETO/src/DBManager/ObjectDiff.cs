/*
 * Represents one database row as an ordered list of column values, identified by its Handle and
 * PageNodeId. The constructor copies the row and fills Values with entries that have no before
 * value; SetOriginalData takes an earlier row and rebuilds Values so each column carries its
 * before and current value. IsEqualItems compares content column by column in order, while Equals
 * and GetHashCode compare identity only, so hashed collections pair rows across snapshots
 * regardless of content. State is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVNETO.DBManager
{
    /// <summary>
    /// DBの1行分（1オブジェクト）の差分。同一性は Handle と PageNodeId で判定する。
    /// </summary>
    public class ObjectDiff
    {
        /// <summary>
        /// 差分の状態
        /// </summary>
        public enum eState
        {
            /// <summary>変更なし</summary>
            None = 0,
            /// <summary>追加</summary>
            Added = 1,
            /// <summary>削除</summary>
            Deleted = 2,
            /// <summary>変更</summary>
            Modified = 3,
        }

        private const string ColumnHandle = "Handle";
        private const string ColumnPageNodeId = "PageNodeId";

        /// <summary>
        /// 列名順の値（列名 → 値）
        /// </summary>
        private readonly List<KeyValuePair<string, object>> _items = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// 変更前の値（SetOriginalDataで設定）
        /// </summary>
        private Dictionary<string, object> _original = null;

        /// <summary>
        /// DBの1行から作成する
        /// </summary>
        public ObjectDiff(DataRow row)
        {
            foreach (DataColumn col in row.Table.Columns)
            {
                object value = row[col];
                // DBNull becomes null so comparisons and ValueDiff see one kind of missing value.
                _items.Add(new KeyValuePair<string, object>(col.ColumnName, value is DBNull ? null : value));
            }
            // Looked up case-insensitively; when no Handle column exists the lookup gives null and
            // Convert.ToString turns it into an empty string.
            Handle = Convert.ToString(GetItem(ColumnHandle));
            object pageNodeId = GetItem(ColumnPageNodeId);
            // A missing or null PageNodeId becomes -1.
            PageNodeId = pageNodeId == null ? -1 : Convert.ToInt64(pageNodeId);
            State = eState.None;
            // Before is null for every column until SetOriginalData is called.
            Values = _items.Select(kv => new ValueDiff(kv.Key, null, kv.Value)).ToList();
        }

        /// <summary>ハンドル</summary>
        public string Handle { get; private set; }

        /// <summary>ページノードID</summary>
        public long PageNodeId { get; private set; }

        /// <summary>状態</summary>
        public eState State { get; set; }

        /// <summary>列毎の値の差分</summary>
        public IEnumerable<ValueDiff> Values { get; private set; }

        /// <summary>
        /// 指定した列の値の差分を取得する（無い列はnull）
        /// </summary>
        public ValueDiff GetValue(string column)
        {
            return Values.FirstOrDefault(v => v.Name == column);
        }

        /// <summary>
        /// 全ての列の値が等しいか
        /// </summary>
        public bool IsEqualItems(ObjectDiff other)
        {
            // Column order matters: the same columns in another order count as different.
            if (other == null || other._items.Count != _items.Count)
            {
                return false;
            }
            for (int i = 0; i < _items.Count; i++)
            {
                // object.Equals uses the value's own Equals, so a boxed int 1 and a boxed long 1
                // count as different.
                if (_items[i].Key != other._items[i].Key || !object.Equals(_items[i].Value, other._items[i].Value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 変更前の行の値を設定する
        /// </summary>
        public void SetOriginalData(ObjectDiff before)
        {
            if (before == null)
            {
                // A null earlier row leaves Values as they were.
                return;
            }
            _original = new Dictionary<string, object>();
            foreach (var kv in before._items)
            {
                _original[kv.Key] = kv.Value;
            }
            Values = _items.Select(kv =>
            {
                object beforeValue;
                // A column missing from the earlier row gets a null before value; columns only in
                // the earlier row are dropped, since only this row's columns are iterated.
                _original.TryGetValue(kv.Key, out beforeValue);
                return new ValueDiff(kv.Key, beforeValue, kv.Value);
            }).ToList();
        }

        private object GetItem(string column)
        {
            foreach (var kv in _items)
            {
                if (string.Equals(kv.Key, column, StringComparison.OrdinalIgnoreCase))
                {
                    return kv.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Handle と PageNodeId が等しければ同一
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ObjectDiff;
            if (other == null)
            {
                return false;
            }
            // Column contents are ignored; two rows with the same identity but different values
            // are equal.
            return Handle == other.Handle && PageNodeId == other.PageNodeId;
        }

        public override int GetHashCode()
        {
            return (Handle ?? string.Empty).GetHashCode() ^ PageNodeId.GetHashCode();
        }
    }
}
