/*
 * Groups catalog products and accessories under an assembly name and converts between this model
 * and the assembly DataTable. ParseTable reads the table rows, looks up each referenced item by
 * sequence number in the product or accessory table, and merges repeated entries into one part per
 * name. UpdateAssemblyTable writes a list of assemblies back, deleting, updating and adding rows
 * until the table matches. Add and Remove identify a part by sequence number plus its option flag,
 * and raise PropertyChanged so a bound list refreshes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using static EVNETO.Catalog.CatalogManager;

namespace EVNETO.Catalog
{
    /// <summary>
    /// アセンブリ（製品と付属品を名前でまとめたもの。カタログの「グループ_Assembly」テーブル）
    /// </summary>
    public class CatalogAssembly : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds at most one part per (SeqNumber, IsOption) pair, because Add merges counts instead
        /// of adding a duplicate.
        /// </summary>
        private readonly List<CatalogParts> _parts = new List<CatalogParts>();
        private string _name;

        /// <summary>名前・部品の変更（一覧の BindingList が変更として受け取る）</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CatalogAssembly()
        {
        }

        /// <summary>アセンブリ名</summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        /// <summary>分類（カタロググループ）</summary>
        public string Group { get; set; }

        /// <summary>
        /// 表示用の部品一覧（製品が先、付属品が後）
        /// </summary>
        public IEnumerable<CatalogParts> DisplayItems
        {
            // OrderBy puts false before true and is stable, so products come first and each group
            // keeps the order in which its parts were added.
            get { return _parts.OrderBy(p => p.IsOption).ToList(); }
        }

        /// <summary>
        /// 構成する製品・付属品
        /// </summary>
        public IEnumerable<CatalogItemBase> Records
        {
            get { return _parts.Select(p => p.Record).ToList(); }
        }

        /// <summary>
        /// 部品を追加する（登録済みの部品は数量を加える）
        /// </summary>
        public void Add(CatalogItemBase item, int count)
        {
            if (item == null)
            {
                return;
            }
            // Parts match only when both the sequence number and the option flag match. For
            // example, product 5 and accessory 5 are two separate parts.
            var exist = _parts.FirstOrDefault(p => p.SeqNumber == item.SeqNumber && p.IsOption == item.IsOptionItem);
            if (exist != null)
            {
                // Adding product 5 with count 2 and then again with count 3 leaves one part with
                // count 5.
                exist.Count += count;
            }
            else
            {
                _parts.Add(new CatalogParts(item, count));
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayItems)));
        }

        /// <summary>
        /// 部品を取り除く
        /// </summary>
        public void Remove(CatalogParts part)
        {
            if (part == null)
            {
                return;
            }
            // Removes the given part and any part with the same sequence number and option flag.
            _parts.RemoveAll(p => p == part || (p.SeqNumber == part.SeqNumber && p.IsOption == part.IsOption));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayItems)));
        }

        /// <summary>
        /// リスト表示用の名称
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// アセンブリテーブルからアセンブリの一覧を作成する
        /// </summary>
        /// <param name="group">カタロググループ</param>
        /// <param name="assemblyTbl">アセンブリテーブル（Name, ItemNumber, IsOption, Count, Comment）</param>
        /// <param name="mainTbl">製品テーブル</param>
        /// <param name="optionTbl">付属品テーブル</param>
        public static IEnumerable<CatalogAssembly> ParseTable(string group, DataTable assemblyTbl, DataTable mainTbl, DataTable optionTbl)
        {
            var result = new List<CatalogAssembly>();
            // A null table yields an empty list rather than null.
            if (assemblyTbl == null)
            {
                return result;
            }
            string seqColumn = CatalogFields.SEQNUMBER.ToString();
            foreach (DataRow row in assemblyTbl.Rows)
            {
                // A deleted row's values cannot be read through the default indexer, so such rows
                // are skipped before any access.
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                string name = row[CatalogAssemblyFields.Name.ToString()] as string;
                // Rows whose Name is DBNull or not a string are ignored.
                if (name == null)
                {
                    continue;
                }
                // The first row with a given name creates the assembly; later rows with that name
                // add parts to it.
                var assembly = result.FirstOrDefault(a => a.Name == name);
                if (assembly == null)
                {
                    assembly = new CatalogAssembly() { Name = name, Group = group };
                    result.Add(assembly);
                }

                long itemNumber = ToLong(row[CatalogAssemblyFields.ItemNumber.ToString()]);
                bool isOption = ToBool(row[CatalogAssemblyFields.IsOption.ToString()]);
                // Empty cells read as 0, so a row with no Count produces a part with count 0.
                int count = (int)ToLong(row[CatalogAssemblyFields.Count.ToString()]);

                DataTable source = isOption ? optionTbl : mainTbl;
                if (source == null)
                {
                    continue;
                }
                DataRow itemRow = source.Rows.Cast<DataRow>().FirstOrDefault(r =>
                    r.RowState != DataRowState.Deleted && ToLong(r[seqColumn]) == itemNumber);
                // When the referenced item is missing, the row is skipped, but the assembly
                // created above stays in the result and may end up with no parts.
                if (itemRow == null)
                {
                    continue;
                }
                CatalogItemBase item = isOption ? (CatalogItemBase)new OptionRecord(itemRow, group) : new CatalogRecord(itemRow, group);
                assembly.Add(item, count);
            }
            return result;
        }

        /// <summary>
        /// アセンブリの一覧をアセンブリテーブルへ反映する（無くなった行は削除、無い行は追加、数量は更新）
        /// </summary>
        public static void UpdateAssemblyTable(DataTable table, IEnumerable<CatalogAssembly> assemblies)
        {
            string colName = CatalogAssemblyFields.Name.ToString();
            string colItem = CatalogAssemblyFields.ItemNumber.ToString();
            string colOption = CatalogAssemblyFields.IsOption.ToString();
            string colCount = CatalogAssemblyFields.Count.ToString();

            // Flattens every assembly into (name, part) pairs; each pair that matches a row is
            // removed, and the pairs left over become new rows.
            var items = assemblies.SelectMany(a => a.DisplayItems.Select(p => new { a.Name, Part = p })).ToList();

            // Iterates over a copy, because Delete on a newly added row removes it from table.Rows
            // and would break a live enumeration.
            foreach (DataRow row in table.Rows.Cast<DataRow>().ToList())
            {
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                string name = row[colName] as string;
                long itemNumber = ToLong(row[colItem]);
                bool isOption = ToBool(row[colOption]);
                // A row matches when name, sequence number and option flag are all equal. Because
                // each match is removed at the end of this loop, a second row with the same key
                // finds nothing and is deleted.
                var match = items.FirstOrDefault(i => i.Name == name && i.Part.SeqNumber == itemNumber && i.Part.IsOption == isOption);
                if (match == null)
                {
                    row.Delete();
                    continue;
                }
                // The count is written only when it differs, so unchanged rows are not marked as
                // modified.
                if (ToLong(row[colCount]) != match.Part.Count)
                {
                    row[colCount] = (long)match.Part.Count;
                }
                items.Remove(match);
            }

            foreach (var item in items)
            {
                // Only the name, item, option and count columns are set; other columns keep their
                // defaults.
                DataRow row = table.NewRow();
                row[colName] = item.Name;
                row[colItem] = item.Part.SeqNumber;
                row[colOption] = item.Part.IsOption;
                row[colCount] = (long)item.Part.Count;
                table.Rows.Add(row);
            }
        }

        /// <summary>
        /// Null and DBNull read as 0; any other value goes through Convert.ToInt64, which throws on
        /// text that is not a number.
        /// </summary>
        private static long ToLong(object value)
        {
            if (value == null || value is DBNull)
            {
                return 0;
            }
            return Convert.ToInt64(value);
        }

        /// <summary>
        /// A bool is returned as is; any other value is true when it converts to a non-zero number.
        /// For example, 1 gives true and 0 gives false.
        /// </summary>
        private static bool ToBool(object value)
        {
            if (value == null || value is DBNull)
            {
                return false;
            }
            if (value is bool)
            {
                return (bool)value;
            }
            return Convert.ToInt64(value) != 0;
        }
    }
}
