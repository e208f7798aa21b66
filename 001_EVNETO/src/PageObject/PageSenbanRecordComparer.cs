/*
 * Orders wire-number symbol records for output. When either record has a GROUPNO attribute, the
 * records are ordered by group text and then by numeric INDEX. Otherwise primary-group records
 * come first, then parents, then records by their XDATA.CATEGORY rank, and finally by page number.
 */
namespace EVNETO.PageObject
{
    using System.Collections.Generic;

    /// <summary>
    /// 線番シンボルレコード用比較クラス
    /// </summary>
    internal class PageSenbanRecordComparer : IComparer<EVNETO.PageObject.PageSymbolRecord>
    {
        /// <summary>
        /// カテゴリ判定用辞書
        /// </summary>
        /// <remarks>小さい方から出力</remarks>
        private static readonly Dictionary<string, int> _categoryOrder
            = new Dictionary<string, int>()
        {
            { "CIRCUIT", 0 },
            { "COIL", 1 },
            { "MS", 2 },
            { "SETTEN", 3 },
            { "TANSHI", 4 },
        };

        /// <summary>
        /// 比較する
        /// </summary>
        /// <param name="a">パラメーター1</param>
        /// <param name="b">パラメーター２</param>
        /// <returns></returns>
        public int Compare(EVNETO.PageObject.PageSymbolRecord a, EVNETO.PageObject.PageSymbolRecord b)
        {
            // 同一比較の場合は0を返す
            if (a == b)
            {
                // Returns 0 for the same reference, which includes two nulls.
                return 0;
            }

            var attrA = a.GetAllAttributeRows();
            var attrB = b.GetAllAttributeRows();
            // A missing attribute is treated as "". An empty group sorts before any non-empty one,
            // so ungrouped records come first when compared with grouped records.
            var groupA = attrA.ContainsKey("GROUPNO") ? attrA["GROUPNO"] : "";
            var groupB = attrB.ContainsKey("GROUPNO") ? attrB["GROUPNO"] : "";

            if (groupA != "" || groupB != "")
            {
                // グループ番号、インデックスの順に整列する
                var groupTmp = groupA.CompareTo(groupB);
                if (groupTmp != 0)
                {
                    return groupTmp;
                }
                var indexStrA = attrA.ContainsKey("INDEX") ? attrA["INDEX"] : "";
                int indexA = 0;
                // A missing or non-numeric INDEX counts as 0.
                if (!int.TryParse(indexStrA, out indexA)) indexA = 0;
                var indexStrB = attrB.ContainsKey("INDEX") ? attrB["INDEX"] : "";
                int indexB = 0;
                if (!int.TryParse(indexStrB, out indexB)) indexB = 0;

                return indexA - indexB;
            }
            else
            {
                // 主系を優先表示する
                if (a.SymbolGroupType == SymbolGroupType.Primary && b.SymbolGroupType != SymbolGroupType.Primary)
                {
                    return -1;
                }
                if (a.SymbolGroupType != SymbolGroupType.Primary && b.SymbolGroupType == SymbolGroupType.Primary)
                {
                    return 1;
                }

                // 親情報を優先表示する
                if (a.IsParent && !b.IsParent)
                {
                    return -1;
                }
                if (!a.IsParent && b.IsParent)
                {
                    return 1;
                }

                // カテゴリで順番に並べる
                int orderA = 9;
                // Categories are matched case-insensitively through ToUpper. A missing or unlisted
                // category ranks 9, after TANSHI at 4, so "coil" (rank 1) sorts before "Tanshi"
                // (rank 4).
                string categoryA = attrA.ContainsKey("XDATA.CATEGORY") ? attrA["XDATA.CATEGORY"].ToUpper() : "";
                if (_categoryOrder.ContainsKey(categoryA))
                {
                    orderA = _categoryOrder[categoryA];
                }
                int orderB = 9;
                string categoryB = attrB.ContainsKey("XDATA.CATEGORY") ? attrB["XDATA.CATEGORY"].ToUpper() : "";
                if (_categoryOrder.ContainsKey(categoryB))
                {
                    orderB = _categoryOrder[categoryB];
                }
                if (orderA != orderB)
                {
                    return orderA - orderB;
                }

                // ページ番号の小さい方を優先する
                return (int)(a.PageNo - b.PageNo);
            }
        }
    }
}
