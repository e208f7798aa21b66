/*
 * Builds an index permutation for the first bundle's segments. The main segment (index 0, offset
 * 0) and each sub segment (index i+1, from-point offset) are sorted along X for a horizontal
 * start, otherwise along Y. GetOrderedIndex then maps a sorted position back to its original
 * segment index. CalcSegmentBundleOrder must run before GetOrderedIndex, and it clears and refills
 * the same list on each call.
 */
using EVNETO.Common.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 手動描画とシンボルの番号の生成順序が一致するように
    /// 複数線分時にサブセグメントの端点を並び替えるためのクラス
    /// 高速化のため、極力メモリの確保は最初の一回だけ行うように実装する
    /// </summary>
    class SegmentEndPointOrderer
    {
        /// <summary>
        /// Item1 is the offset coordinate being compared; Item2 is 0 for the main segment or i+1
        /// for SubSegFromPointOffset[i].
        /// </summary>
        List<Tuple<double, int>> _order;

        public SegmentEndPointOrderer() 
        {
            _order = new List<Tuple<double, int>>();
        }

        /// <summary>
        /// 文字列としてソートしたときに結果が同じになるintを返す比較関数
        /// </summary>
        int orderBy(Tuple<double, int> a, Tuple<double, int> b)
        {
            if (a.Item1 < b.Item1) return -1;
            if (a.Item1 > b.Item1) return 1;
            // Equal offsets are ordered by ascending index in both comparers. The subtraction
            // cannot overflow for small segment indices.
            return a.Item2 - b.Item2;
        }

        /// <summary>
        /// 文字列としてソートしたときに降順で結果が同じになるintを返す比較関数
        /// </summary>
        int orderByDescending(Tuple<double, int> a, Tuple<double, int> b)
        {
            if (a.Item1 < b.Item1) return 1;
            if (a.Item1 > b.Item1) return -1;
            return a.Item2 - b.Item2;
        }

        public void CalcSegmentBundleOrder(SegmentBundle firstSegBundle)
        {
            _order.Clear();
            if (firstSegBundle.SubSegFromPointOffset == null)
            {
                // Without from-point offsets the list stays empty, and GetOrderedIndex returns
                // indices unchanged.
                return;
            }

            if (firstSegBundle.StartFlg == MultiSegmentsStartFlg.Horizontal)
            {
                // 水平始点ならX座標で比べる
                _order.Add(new Tuple<double, int>(0, 0));
                for (int i = 0; i < firstSegBundle.SubSegFromPointOffset.Count(); i++)
                {
                    _order.Add(new Tuple<double, int>(firstSegBundle.SubSegFromPointOffset[i].X, i + 1));
                }

                // Example: main segment running from x=0 to x=10 with X offsets 5 and -5 gives
                // (0,0), (5,1), (-5,2). Descending order yields indices 1, 0, 2.
                if (firstSegBundle.MainSegFromPoint.X < firstSegBundle.MainSegToPoint.X)
                {
                    _order.Sort(orderByDescending);
                }
                else
                {
                    _order.Sort(orderBy);
                }

                return;
            }

            // 垂直始点ならY座標で比べる
            // 水平でも垂直でも無い場合は、始点からのオフセットが小さい方で比べる
            System.Diagnostics.Debug.Assert(firstSegBundle.StartFlg == MultiSegmentsStartFlg.Vertical || false == firstSegBundle.HasPrevious);

            // This branch handles both a Vertical start flag and a null start flag.
            _order.Add(new Tuple<double, int>(0, 0));
            for (int i = 0; i < firstSegBundle.SubSegFromPointOffset.Count(); i++)
            {
                _order.Add(new Tuple<double, int>(firstSegBundle.SubSegFromPointOffset[i].Y, i + 1));
            }

            if (firstSegBundle.MainSegFromPoint.Y < firstSegBundle.MainSegToPoint.Y)
            {
                _order.Sort(orderByDescending);
            }
            else
            {
                _order.Sort(orderBy);
            }
        }

        // 並び替え後のインデックスを返す
        public int GetOrderedIndex(int index)
        {
            // Positions beyond the sorted list, including every position when the list is empty,
            // map to themselves.
            if (_order == null || index >= _order.Count)
            {
                return index;
            }

            return _order[index].Item2;
        }
    }
}
