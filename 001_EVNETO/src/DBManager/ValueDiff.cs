/*
 * Holds one column's name with its before and current value and reports whether the value changed,
 * treating null and DBNull as the same.
 */
namespace EVNETO.DBManager
{
    /// <summary>
    /// DBの1列分の変更前後の値
    /// </summary>
    public class ValueDiff
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">列名</param>
        /// <param name="before">変更前の値（無い場合null）</param>
        /// <param name="current">現在の値</param>
        public ValueDiff(string name, object before, object current)
        {
            Name = name;
            Before = before;
            Current = current;
        }

        /// <summary>列名</summary>
        public string Name { get; private set; }

        /// <summary>変更前の値</summary>
        public object Before { get; set; }

        /// <summary>現在の値</summary>
        public object Current { get; set; }

        /// <summary>
        /// 値が変わったか（DBNull は null と同じに扱う）
        /// </summary>
        public bool HasChange
        {
            get
            {
                object before = Normalize(Before);
                object current = Normalize(Current);
                if (before == null || current == null)
                {
                    // When either side is missing, it is a change unless both are: null to 5 is a
                    // change, DBNull to null is not.
                    return before != current;
                }
                // Uses the before value's type's Equals, so an int 1 changed to a long 1 counts as
                // a change.
                return !before.Equals(current);
            }
        }

        private static object Normalize(object value)
        {
            return (value == null || value is System.DBNull) ? null : value;
        }
    }
}
