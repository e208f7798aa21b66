/*
 * Extension helpers for the in-page ordering enum. They tell which corner an order starts from,
 * turn stored integers into a defined value, and derive an order from two points. They also
 * compare points, extents and wire elements under an order. The comparers return 1 when src comes
 * later in the order, -1 when it comes earlier, and 0 when both positions coincide within
 * Tolerance.Global.EqualPoint. Y is decided first and X only breaks ties on the same row. When a
 * SeparatedArea is given, area positions are compared before the points themselves.
 */
using System;

using EVNETO.PageObject;
using EVNETO.Common.Utility;

using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    internal static class OrderInPageExt
    {
        /// <summary>
        /// True for the two orders that start at the left edge.
        /// </summary>
        public static bool IsLeftToRight(this OrderInPage order)
        {
            return order == OrderInPage.LeftBottom_RightTop || order == OrderInPage.LeftTop_RightBottom;
        }

        /// <summary>
        /// True for the two orders that start at the bottom edge.
        /// </summary>
        public static bool IsBottomToTop(this OrderInPage order)
        {
            return order == OrderInPage.LeftBottom_RightTop || order == OrderInPage.RightBottom_LeftTop;
        }

        /// <summary>
        /// Same as ToEnum(int), for values read as short.
        /// </summary>
        public static OrderInPage ToEnum(this short val)
        {
            return ToEnum((int)val);
        }

        /// <summary>
        /// Any value not defined in the enum falls back to 0, so an unknown stored value such as 99
        /// becomes (OrderInPage)0.
        /// </summary>
        public static OrderInPage ToEnum(this int val)
        {
            int order;
            if (Enum.IsDefined(typeof(OrderInPage), val))
            {
                order = val;
            }
            else
            {
                order = 0; // 指定値無しは左下→右上順
            }
            
            return (OrderInPage)order;
        }

        /// <summary>
        ///  2点の位置関係から並び順を取得する。
        /// </summary>
        /// <returns> </returns>
        /// <param name="pt1">1点目の座標</param>
        /// <param name="pt2">2点目の座標</param>
        public static OrderInPage GetOrderEnumByPoints(Point3d pt1, Point3d pt2)
        {
            // Y counts as "top" when it is larger. pt1 above pt2 gives a top-first order; for
            // example (0,5)→(5,0) gives LeftTop_RightBottom and (0,0)→(5,5) LeftBottom_RightTop.
            OrderInPage order;
            // Ties go to the else branches: equal Y counts as bottom-first and equal X as
            // right-first. So (5,0)→(5,5) gives RightBottom_LeftTop.
            if (pt1.Y > pt2.Y)
            {
                order = pt1.X < pt2.X ? OrderInPage.LeftTop_RightBottom : OrderInPage.RightTop_LeftBottom;
            }
            else
            {
                order = pt1.X < pt2.X ? OrderInPage.LeftBottom_RightTop : OrderInPage.RightBottom_LeftTop;
            }
            return order;
        }

        /// <summary>
        /// 端点を比較する
        /// </summary>
        /// <param name="order">順序</param>
        /// <param name="dx">X方向の差分</param>
        /// <param name="dy">Y方向の差分</param>
        /// <returns>同位置の場合0、順序上後ろの場合1、それ以外-1</returns>
        private static int CompareOrder(OrderInPage order, double dx, double dy)
        {
            // Rows come first: once Y differs beyond tolerance, X is ignored. Under
            // LeftBottom_RightTop, dx = -10 and dy = 3 give 1.
            if (Math.Abs(dy) < Tolerance.Global.EqualPoint) // Y座標が比較値の誤差範囲内かどうか
            {
                if (Math.Abs(dx) < Tolerance.Global.EqualPoint)  // X座標が比較値の誤差範囲内かどうか
                {
                    return 0;
                }
                // This reads as (0.0 < dx) == IsLeftToRight(), so src is later when it lies
                // further along the horizontal direction. Under RightTop_LeftBottom, dx = -2 gives
                // false == false, which returns 1.
                if (0.0 < dx == order.IsLeftToRight()) // 左から右に比較
                {
                    return 1;
                }
            }
            else if (0.0 < dy == order.IsBottomToTop()) // 下から上に比較
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// 図面レベルの整列順序Xの端点大小関係を返す。
        /// OrderInPage.LeftBottom_RightTop  => src < dstならば -1, src > dstならば 1
        /// OrderInPage.LeftTop_RightBottom. => src < dstならば -1, src > dstならば 1
        /// </summary>
        /// <param name="dx"></param>
        /// <returns></returns>
        public static int CompareOrderX(this OrderInPage order, double src, double dst)
        {
            // dy is passed as 0, so only X decides. Under LeftTop_RightBottom, src 1 and dst 3
            // give dx = -2 and a result of -1.
            var dx = src - dst;
            return CompareOrder(order, dx, 0.0);
        }

        /// <summary>
        /// 図面レベルの整列順序Yの端点大小関係を返す。
        /// OrderInPage.LeftBottom_RightTop  => src < dstならば -1, src > dstならば 1
        /// OrderInPage.RightBottom_LeftTop  => src < dstならば 1, src > dstならば -1
        /// </summary>
        /// <param name="dy"></param>
        /// <returns></returns>
        public static int CompareOrderY(this OrderInPage order, double src, double dst)
        {
            // Only Y decides, and the result depends only on IsBottomToTop. Under
            // LeftBottom_RightTop, src 1 and dst 3 give dy = -2 and a result of -1.
            var dy = src - dst;
            return CompareOrder(order, 0.0, dy);
        }

        /// <summary>
        /// 図面レベルの整列順序を返す。
        /// SeparatedArea が指定された場合、先に領域の比較を行う
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        public static int CompareOrder(this OrderInPage order, Point3d src, Point3d dst, 
            SeparatedArea separatedArea=null)
        {
            if (separatedArea != null)
            {
                // The area positions are compared with a null area, so this recursion goes only
                // one level deep. The points themselves decide only when the areas tie.
                var result = CompareOrder(order,
                    separatedArea.GetAreaPos(src),
                    separatedArea.GetAreaPos(dst),
                    null);
                if (result != 0)
                {
                    return result;
                }
            }

            var dx = src.X - dst.X;
            var dy = src.Y - dst.Y;
            return CompareOrder(order, dx, dy);
        }

        public static int CompareOrder(this OrderInPage order, WireElement src, WireElement dst, SeparatedArea separatedArea=null)
        {
            // Each element is reduced to the box around all its link endpoints.
            var srcBounds = src.GetWireBounds();
            var dstBounds = dst.GetWireBounds();

            return CompareOrder(order, srcBounds, dstBounds, separatedArea);
        }

        public static int CompareOrder(this OrderInPage order, Extents3d src, Extents3d dst, SeparatedArea separatedArea=null)
        {
            // Each box is compared at the corner where the order starts, for example the
            // lower-left corner for LeftBottom_RightTop.
            var srcPt1 = default(Point3d);
            var dstPt1 = default(Point3d);

            // 並び順の起点となる角の座標で比較する
            if (order.IsLeftToRight())
            {
                if (order.IsBottomToTop())
                {
                    // 左下→右上順
                    srcPt1 = new Point3d(src.MinPoint.X, src.MinPoint.Y, 0.0);
                    dstPt1 = new Point3d(dst.MinPoint.X, dst.MinPoint.Y, 0.0);
                }
                else
                {
                    // 左上→右下順
                    srcPt1 = new Point3d(src.MinPoint.X, src.MaxPoint.Y, 0.0);
                    dstPt1 = new Point3d(dst.MinPoint.X, dst.MaxPoint.Y, 0.0);
                }
            }
            else
            {
                if (order.IsBottomToTop())
                {
                    // 右下→左上順
                    srcPt1 = new Point3d(src.MaxPoint.X, src.MinPoint.Y, 0.0);
                    dstPt1 = new Point3d(dst.MaxPoint.X, dst.MinPoint.Y, 0.0);
                }
                else
                {
                    // 右上→左下順
                    srcPt1 = new Point3d(src.MaxPoint.X, src.MaxPoint.Y, 0.0);
                    dstPt1 = new Point3d(dst.MaxPoint.X, dst.MaxPoint.Y, 0.0);
                }
            }

            var result = CompareOrder(order, srcPt1, dstPt1, separatedArea);
            if (result == 0)
            {
                // 起点が一致する場合は中心点で比較する
                var srcPoint = src.MinPoint + (src.MaxPoint - src.MinPoint) / 2;
                var dstPoint = dst.MinPoint + (dst.MaxPoint - dst.MinPoint) / 2;
                result = CompareOrder(order, srcPoint, dstPoint, separatedArea);
            }

            return result;
        }
    }

}
