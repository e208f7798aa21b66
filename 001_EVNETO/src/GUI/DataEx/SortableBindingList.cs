using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;

namespace EVNETO.GUI.DataEx
{
    // クラスT での並べ替えを実装する派生 BindingList<T> です。
    public class SortableBindingList<T> : BindingList<T> where T : class
    {
        /// <summary>
        /// Holds the last requested sort property and direction even when the sort could not be
        /// applied.
        /// </summary>
        private bool _isSorted;//並べ変え選択されているならば
        private ListSortDirection sortDirection = ListSortDirection.Ascending;//並び順
        private PropertyDescriptor _sortProperty;

        public SortableBindingList() { }
        public SortableBindingList(IList<T> list) : base(list) { }

        /// <summary>
        /// 並べ変え有効化
        /// </summary>
        protected override bool SupportsSortingCore { get { return true; } }

        protected override bool IsSortedCore { get { return _isSorted; } }
        protected override ListSortDirection SortDirectionCore { get { return sortDirection; } }
        protected override PropertyDescriptor SortPropertyCore { get { return _sortProperty; } }


        /// <summary>
        /// Reset to not do any sorting.
        /// </summary>
        protected override void RemoveSortCore()
        {
            sortDirection = ListSortDirection.Ascending;
            _sortProperty = null;
            _isSorted = false;
        }

        /// <summary>
        /// Sorts the underlying list in place
        /// </summary>
        /// <param name="prop">Property to sort by</param>
        /// <param name="direction">Sort direction</param>
        protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
        {
            _sortProperty = prop;
            sortDirection = direction;

            // Get list to sort
            var itemsList = this.Items as List<T>;
            // If the list passed to the constructor is not a List<T> (an array, for example),
            // nothing is sorted and IsSorted stays false, though the property and direction are
            // kept.
            if (itemsList == null)
                return;

            // List.Sort is not stable, so rows with equal keys may change their relative order on
            // each sort.
            itemsList.Sort(Compare);
            _isSorted = true;

            //fire an event that the list has been changed.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Descending order is the ascending result negated.
        /// </summary>
        private int Compare(T lhs, T rhs)
        {
            var result = OnComparison(lhs, rhs);
            //invert if sorting descending order
            if (sortDirection != ListSortDirection.Ascending)
                result = -result;
            return result;
        }

        /// <summary>
        /// A Comparison handler gets the first say. If it returns null, the built-in order applies:
        /// nulls first, then IComparable, then equality, then ToString text.
        /// </summary>
        private int OnComparison(T lhs, T rhs)
        {
            var lhsValue = lhs == null ? null : _sortProperty.GetValue(lhs);
            var rhsValue = rhs == null ? null : _sortProperty.GetValue(rhs);
            if (Comparison != null)
            {
                var args = Comparison(_sortProperty.Name, lhsValue, rhsValue);
                if (args != null)
                {
                    return (int)args;
                }
            }
            //still null argument?
            if (lhsValue == null)
            {
                return rhsValue == null ? 0 : -1;//nulls are equal
            }
            if (rhsValue == null)
            {
                return 1;// first has value, second doesn't
            }
            if (lhsValue is IComparable)
            {
                return ((IComparable)lhsValue).CompareTo(rhsValue);
            }
            if (lhsValue.Equals(rhsValue))
            {
                return 0;//both are the same
            }
            //not comparable, compare ToString
            return lhsValue.ToString().CompareTo(rhsValue.ToString());

        }

        /// <summary>
        /// Return a value to decide the order of two values, or null to fall back to the built-in
        /// comparison.
        /// </summary>
        public delegate int? ComparisonHandler(string propName, object lhs, object rhs);
        public event ComparisonHandler Comparison;

    }
}
