/*
 * Orders page symbol records by a chain of keys, where each key is used only when all earlier ones
 * tie. The keys are group number and index, primary group role, parent before non-parent, symbol
 * category, and finally page number. Attributes come from each record's attribute rows, and a
 * missing attribute falls back to empty text or a default rank.
 */
using EVNETO.PageObject;
using System;
using System.Collections.Generic;

namespace EVNETO.GUI
{
    class PageSymbolRecordComparer : IComparer<PageSymbolRecord>
    {
        /// <summary>
        /// A lower rank sorts first. A category not listed here, or no category at all, gets rank 9
        /// and follows every listed one. Lookups use the upper-cased attribute, so letter case does
        /// not matter.
        /// </summary>
        private static readonly Dictionary<string, int> _categoryOrder = new Dictionary<string, int>
        {
            { "CIRCUIT", 0 },
            { "COIL", 1 },
            { "MS", 2 },
            { "SETTEN", 3 },
            { "TANSHI", 4 },
        };

        public int Compare(PageSymbolRecord a, PageSymbolRecord b)
        {
            // The same reference compares equal at once, skipping the attribute lookups.
            if(a == b)
            {
                return 0;
            }

            var aAttr = a.GetAllAttributeRows();
            var bAttr = b.GetAllAttributeRows();

            // 1番最初：GROUPNOの昇順、INDEXの昇順
            string aGroupNo = aAttr.ContainsKey("GROUPNO") ? aAttr["GROUPNO"] : "";
            string bGroupNo = bAttr.ContainsKey("GROUPNO") ? bAttr["GROUPNO"] : "";
            // Once either record has a GROUPNO, this branch alone decides the result. An empty
            // string compares before non-empty text, so an ungrouped record sorts ahead of a
            // grouped one.
            if (aGroupNo != "" || bGroupNo != "")
            {
                int resultGroupNo = aGroupNo.CompareTo(bGroupNo);
                if (resultGroupNo != 0)
                {
                    return resultGroupNo;
                }
                // Within one group, a missing or non-numeric INDEX counts as 0. For example, INDEX
                // 3 against 1 returns 2, so a follows b.
                string ax = aAttr.ContainsKey("INDEX") ? aAttr["INDEX"] : "";
                if(!int.TryParse(ax, out int aIndex))
                {
                    aIndex = 0;
                }
                string ay = bAttr.ContainsKey("INDEX") ? bAttr["INDEX"] : "";
                if(!int.TryParse(ay, out int bIndex))
                {
                    bIndex = 0;
                }
                return aIndex - bIndex;
            }
            // 2番目：GROUPNOの軸となるもの
            if (a.SymbolGroupType == SymbolGroupType.Primary && b.SymbolGroupType != SymbolGroupType.Primary)
            {
                // This is reached only when neither record has a GROUPNO. Primary records go ahead
                // of all others.
                return -1;
            }
            if (a.SymbolGroupType != SymbolGroupType.Primary && b.SymbolGroupType == SymbolGroupType.Primary)
            {
                return 1;
            }
            // 3番目：親子関係
            if (a.IsParent && !b.IsParent)
            {
                // When group type ties, parent records come ahead of non-parents.
                return -1;
            }
            if (!a.IsParent && b.IsParent)
            {
                return 1;
            }
            //４番目：シンボルのカテゴリによる優先順
            int aPriority = 9;
            string aCategory = aAttr.ContainsKey("XDATA.CATEGORY") ? aAttr["XDATA.CATEGORY"].ToUpper() : "";
            if (_categoryOrder.ContainsKey(aCategory))
            {
                aPriority = _categoryOrder[aCategory];
            }
            int bPriority = 9;
            string bCategory = bAttr.ContainsKey("XDATA.CATEGORY") ? bAttr["XDATA.CATEGORY"].ToUpper() : "";
            if (_categoryOrder.ContainsKey(bCategory))
            {
                bPriority = _categoryOrder[bCategory];
            }
            // With equal category ranks, the final key is the page number difference cast to int,
            // which gives ascending page order.
            if (aPriority != bPriority)
            {
                return aPriority - bPriority;
            }

            // ページ番号で返す
            return (int)(a.PageNo - b.PageNo);
        }
    }
}
