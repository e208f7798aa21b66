/*
 * Adds string filtering to the sortable binding list so that a bound grid can hide rows not
 * matching conditions such as [Name]='A' AND LEN([Code])>0. While a filter is active,
 * _originalItems holds the full row set and the visible list holds only matching rows; null there
 * means no filter. Each new filter first restores the full set and its sort, then snapshots it and
 * rebuilds the visible list, so filters never stack. EndNew and RemoveItem keep the snapshot in
 * step with rows the grid adds or deletes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;

namespace EVNETO.GUI.DataEx
{
    public class SortableBindingListView<T> : SortableBindingList<T>, IBindingListView where T : class
    {
        #region IBindingListView Interface
        private string _filter = string.Empty;

        public string Filter
        {
            get { return _filter; }
            set
            {
                ApplyFilter(value);
                _filter = value;
            }
        }

        private ListSortDescriptionCollection _listSortDescriptionCollection = new ListSortDescriptionCollection();
        public ListSortDescriptionCollection SortDescriptions
        {
            get
            {
                return _listSortDescriptionCollection;
            }
        }

        public bool SupportsAdvancedSorting
        {
            get
            {
                return false;
            }
        }

        public bool SupportsFiltering
        {
            get
            {
                return true;
            }
        }

        public void ApplySort(ListSortDescriptionCollection sorts)
        {

        }

        public void RemoveFilter()
        {
            // An empty filter brings back every row and drops the snapshot.
            Filter = string.Empty;
        }
        #endregion

        #region Overrides of Base Class
        public SortableBindingListView() { }

        private bool _disableEndNew = false;

        private List<T> _originalItems;

        public override void EndNew(int itemIndex)
        {
            if (_disableEndNew)
                return;

            if (itemIndex < 0 || itemIndex >= this.Count)
                return;

            T newItem = Items[itemIndex];

            base.EndNew(itemIndex);

            try
            {
                // With a filter active, the committed row joins the snapshot and the filter is
                // reapplied, so the row stays visible only if it matches. The flag makes any
                // EndNew reached during the rebuild return at once, and errors there are dropped.
                if (_originalItems != null)
                {
                    if (!_originalItems.Contains(newItem))
                    {
                        _originalItems.Add(newItem);
                        //行追加されたらFilter再適用
                        bool _disabled = _disableEndNew;
                        _disableEndNew = true;
                        ApplyFilter(Filter);
                        _disableEndNew = _disabled;
                    }
                }
            }
            catch (Exception) { }

        }

        protected override void RemoveItem(int index)
        {
            if (index < 0 || index >= this.Count)
                return;

            T row = Items[index];

            try
            {
                // The flag stops EndNew from re-filtering while the base removal runs.
                bool _disabled = _disableEndNew;
                _disableEndNew = true;
                base.RemoveItem(index);
                _disableEndNew = _disabled;
            }
            catch (Exception) { }

            //行削除されたらFilter待機リストから削除
            if (_originalItems != null)
            {
                // Dropping the row from the snapshot keeps a deleted row from coming back when the
                // filter is cleared or changed.
                if (_originalItems.Contains(row))
                {
                    _originalItems.Remove(row);
                }
            }
        }
        #endregion

        #region Private Method
        protected void ApplyFilter(string filter)
        {
            if (_originalItems != null)
            {
                // Clear goes through ClearItems, not RemoveItem, so the snapshot is not trimmed
                // while it is being copied back.
                this.Clear();

                foreach (T item in _originalItems)
                {
                    base.Add(item);
                }

                _originalItems = null;

                // Restored rows come back in snapshot order, so an active sort is reapplied before
                // the next snapshot is taken, and the filtered rows then keep that order.
                if (this.IsSortedCore)
                {
                    this.ApplySortCore(this.SortPropertyCore, this.SortDirectionCore);
                }
            }

            if (string.IsNullOrEmpty(filter))
                return;

            _originalItems = new List<T>();
            _originalItems.AddRange(this.Items);

            // Clearing the underlying Items directly raises no ListChanged for the removal; the
            // Reset at the end covers it.
            Items.Clear();

            // The name pattern is greedy, running from the first [ to the last ] in a piece; the
            // value pattern likewise spans the outermost quotes.
            string propNameExpression = Regex.Escape("[") + ".*]";
            string propValueExpression = "'.*'";


            var filterPieces = new Dictionary<PropertyDescriptor, string>();
            while (!string.IsNullOrWhiteSpace(filter))
            {
                string prop = string.Empty;
                string piece = filter;

                // Each pass takes the text up to the next " AND " as one condition and cuts it,
                // with the separator, from filter; the last condition takes the rest. For example,
                // [Name]='A' AND LEN([Code])>0 yields [Name]='A', then LEN([Code])>0.
                int indexOfAND = filter.IndexOf(" AND ");
                if (indexOfAND > 0)
                {
                    piece = filter.Substring(0, indexOfAND);
                }

                filter = filter.Substring(piece.Length + (indexOfAND >= 0 ? " AND ".Length : 0));

                int indexOfEQUAL = piece.IndexOf("=");
                if (indexOfEQUAL == -1)
                    indexOfEQUAL = piece.IndexOf(">");
                if (indexOfEQUAL != -1)
                {
                    prop = string.Empty;
                    string val = piece.Substring(indexOfEQUAL + 1).Trim();

                    Match m = Regex.Match(piece, propNameExpression);
                    if (m.Success)
                    {
                        prop = m.Value;
                    }
                    m = Regex.Match(val, propValueExpression);
                    if (m.Success)
                    {
                        val = m.Value;
                    }
                    prop = prop.Trim("[]".ToCharArray());
                    val = val.Trim("'".ToCharArray());

                    try
                    {
                        // A LEN condition ignores its number: it tests for blank unless the piece
                        // ends with >0, so LEN([Code])>0 becomes Code = __NotBlank__.
                        if (piece.StartsWith("LEN"))
                        {
                            val = "__Blank__";
                            if (piece.EndsWith(">0"))
                                val = "__NotBlank__";
                        }

                        // The name matches public instance properties case-insensitively; an
                        // unknown name drops the condition, and a later condition on the same
                        // property replaces an earlier one.
                        PropertyInfo bindProperty = typeof(T)
                            .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                            .FirstOrDefault(p => String.Compare(p.Name, prop, true) == 0);
                        if (bindProperty != null)
                        {
                            PropertyDescriptor propValue = TypeDescriptor.GetProperties(typeof(T))[bindProperty.Name];
                            filterPieces[propValue] = val;
                        }
                    }
                    catch (Exception) { }
                }
            }

            //filterPieces
            //key: Property
            //value: value

            //条件判定
            foreach (var row in this._originalItems)
            {
                bool bContinue = true;
                foreach (var filterPiece in filterPieces)
                {
                    PropertyDescriptor filterProp = filterPiece.Key;
                    string filterValue = filterPiece.Value;

                    //対象プロパティの取得
                    object targetValue = filterProp.GetValue(row);

                    // A row is kept only if every condition holds; blank means null or an empty
                    // ToString.
                    if (filterValue == "__Blank__")
                    {
                        //空白比較
                        if (targetValue == null || string.IsNullOrEmpty(targetValue.ToString()))
                        {
                            continue;
                        }
                        else
                        {
                            bContinue = false;
                            break;
                        }
                    }
                    else if (filterValue == "__NotBlank__")
                    {
                        //非空白比較
                        if (targetValue != null && !string.IsNullOrEmpty(targetValue.ToString()))
                        {
                            continue;
                        }
                        else
                        {
                            bContinue = false;
                            break;
                        }
                    }
                    else if (targetValue == null)
                    {
                        // A null value matches only an empty filter value.
                        if (string.IsNullOrEmpty(filterValue))
                        {
                            continue;
                        }
                        else
                        {
                            bContinue = false;
                            break;
                        }
                    }
                    else if (targetValue.ToString() != filterValue)
                    {
                        // Otherwise the value's ToString must equal the filter text exactly, case
                        // included; for example an int 5 matches '5'.
                        bContinue = false;
                        break;
                    }
                }
                if (bContinue)
                {
                    this.Add(row);
                }

            }

            // One Reset at the end tells bound controls to reread the whole list.
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }
        #endregion
    }
}
