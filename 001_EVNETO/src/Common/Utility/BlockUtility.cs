/*
 * Reads connection points from equipment blocks: each attribute reference of a block reference
 * whose tag contains POINT, in any letter case, supplies one point. GetConnectionPoints yields
 * these points lazily and can narrow them with a predicate, while ExecuteEachConnectionPoint hands
 * each upper-cased tag and its point to a callback. Both read through the caller's transaction and
 * do nothing for objects that are not block references.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;

namespace EVNETO.Common.Utility
{
    /// <summary>
    /// ブロック情報関連ユーティリティクラス
    /// </summary>
    public static class BlockUtility
    {
        /// <summary>
        /// ブロック参照かどうかを返す
        /// </summary>
        /// <param name="id">オブジェクトID</param>
        public static bool IsBlockReference(this ObjectId id)
        {
            // Null or erased IDs return false at once, so they never reach the class check.
            if (id.IsNull || id.IsErased) return false;

            return DwgInfoUtils.IsObjectClass(id, typeof(BlockReference));
        }

        /// <summary>
        /// 機器の接続点の座標を取得する
        /// </summary>
        /// <param name="tran">Transaction</param>
        /// <param name="id">ObjectId</param>
        /// <returns>機器の接続点の座標</returns>
        public static IEnumerable<Point3d> GetConnectionPoints(Transaction tran, ObjectId id, Func<AttributeReference, bool> func = null)
        {
            // This runs only when the caller enumerates the result, so the transaction must still
            // be open at that time.
            var obj = tran.GetObject(id, OpenMode.ForRead);
            if (!(obj is BlockReference blkRef))
            {
                yield break;
            }

            foreach (ObjectId refId in blkRef.AttributeCollection)
            {
                if (!(tran.GetObject(refId, OpenMode.ForRead) is AttributeReference current))
                    continue;

                // Upper-casing makes the match case-insensitive: a tag such as "Point1" becomes
                // "POINT1" and is kept.
                if (current.Tag.ToUpper().IndexOf("POINT") < 0)
                    continue;

                // Default-aligned attributes sit at Position, while any other alignment anchors
                // them at AlignmentPoint.
                Point3d point = current.IsDefaultAlignment ? current.Position : current.AlignmentPoint;
                if(func == null)
                {
                    yield return point;
                }
                else
                {
                    if (func.Invoke(current))
                        yield return point;
                }
            }
        }
        public static void ExecuteEachConnectionPoint(Transaction tran, ObjectId id, Action<String,Point3d> func)
        {
            var obj = tran.GetObject(id, OpenMode.ForRead);
            if (!(obj is BlockReference blkRef))
            {
                return;
            }

            foreach (ObjectId refId in blkRef.AttributeCollection)
            {
                if (!(tran.GetObject(refId, OpenMode.ForRead) is AttributeReference current))
                    continue;

                String tag = current.Tag.ToUpper();
                if (tag.IndexOf("POINT") < 0)
                    continue;

                Point3d point = current.IsDefaultAlignment ? current.Position : current.AlignmentPoint;

                // The callback receives the upper-cased tag, not the attribute's own spelling.
                func.Invoke(tag, point);
            }
        }
    }
}
