/*
 * Static helpers for tolerance-based comparison of numbers, points and vectors, angle wrapping and
 * conversion, and geometric tests on Point3d and Extents3d values (point in polygon, point in
 * rectangle, box overlap, box corners). Scalar comparisons all funnel into IsEqualReal: the point
 * and vector variants pass the current Tolerance.Global values, and the remaining methods use the
 * TOLERANCE constant. The polygon test finds boundary hits through the private IsPointOnSegment.
 * No mutable state is shared between calls.
 */
namespace EVNETO.Common.Utility
{
  using Valrolio.Quavirel.DatabaseServices;
  using Valrolio.Quavirel.Geometry;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  public static class MathUtility
  {
    /// <summary>
    /// 百分誤差
    /// </summary>
    public const double TOLERANCE = 0.0001;
    /// <summary>
    /// 座標値の誤差を比較
    /// </summary>
    /// <param name="val1">座標値</param>
    /// <param name="val2">座標値</param>
    /// <returns></returns>
    public static bool IsEqualRealPoint(double val1, double val2)
    {
      return IsEqualReal(val1, val2, Tolerance.Global.EqualPoint);
    }

    /// <summary>
    /// ベクトル値の誤差を比較
    /// </summary>
    /// <param name="val1">ベクトル値</param>
    /// <param name="val2">ベクトル値</param>
    /// <returns></returns>
    public static bool IsEqualRealVector(double val1, double val2)
    {
      return IsEqualReal(val1, val2, Tolerance.Global.EqualVector);
    }

    /// <summary>
    /// 浮動少数点値の誤差を比較
    /// </summary>
    /// <param name="val1">数値</param>
    /// <param name="val2">数値</param>
    /// <returns></returns>
    public static bool IsEqualReal(double val1, double val2, double tolerance = TOLERANCE)
    {
      // Strict less-than, so a zero tolerance makes every pair unequal, even identical values.
      return Math.Abs(val1 - val2) < tolerance;
    }

    /// <summary>
    /// 3D座標の誤差を比較
    /// </summary>
    /// <param name="val1">3D座標</param>
    /// <param name="val2">3D座標</param>
    /// <returns></returns>
    public static bool IsEqualPoint3d(this Point3d val1, Point3d val2)
    {
      // Each axis is checked on its own against the point tolerance, giving a box-shaped match
      // region, unlike the distance-based overload below.
      return IsEqualRealPoint(val1.X, val2.X)
        && IsEqualRealPoint(val1.Y, val2.Y)
        && IsEqualRealPoint(val1.Z, val2.Z);
    }
    /// <summary>
    /// 3D座標の誤差を比較
    /// </summary>
    /// <param name="val1"></param>
    /// <param name="val2"></param>
    /// <returns></returns>
    public static bool IsEqualPoint3d(this Point3d val1,Point3d val2,double tolerance)
    {
      // Compares Euclidean distance, so the match region is a sphere of radius tolerance.
      return IsEqualReal(val1.DistanceTo(val2), 0, tolerance);
    }

    /// <summary>
    /// 方向ベクトルの誤差を比較
    /// </summary>
    /// <param name="val1">方向ベクトル</param>
    /// <param name="val2">方向ベクトル</param>
    /// <returns></returns>
    public static bool IsEqualVector3d(this Vector3d val1, Vector3d val2)
    {
      // Components are compared without normalizing, so parallel vectors of different length
      // compare unequal.
      return IsEqualRealVector(val1.X, val2.X)
        && IsEqualRealVector(val1.Y, val2.Y)
        && IsEqualRealVector(val1.Z, val2.Z);
    }

    /// <summary>
    /// Wraps val into [min, max) by taking the remainder over the span; e.g. min 0, max 5: val 7
    /// gives 0 + 7 % 5 = 2, and val -1 gives 5 - (1 % 5) = 4.
    /// </summary>
    private static double NormalizeLoopRange(double val, double min, double max)
    {
      // A reversed range, or one narrower than the vector tolerance, is rejected before any modulo
      // by a zero or negative span.
      if (min >= max || IsEqualRealVector(min, max))
      {
        throw new ArgumentException("need min < max");
      }
      // Values equal to max within tolerance are wrapped too, so max itself maps to min.
      if (val >= max || IsEqualRealVector(val, max))
      {
        return min + ((val - min) % (max - min));
      }
      else if (val < min)
      {
        return max - ((min - val) % (max - min));
      }
      return val;
    }

    /// <summary>
    /// 0 <= angle < 360 の範囲にする
    /// </summary>
    /// <param name="val">ラジアン値</param>
    /// <returns></returns>
    public static double NormalizeAngle(double val)
    {
      // E.g. -π/2 becomes 3π/2 and 5π/2 becomes π/2.
      return NormalizeLoopRange(val, 0, 2 * Math.PI);
    }

    /// <summary>
    /// 水平ラジアンか
    /// </summary>
    /// <param name="rad"></param>
    /// <returns></returns>
    public static bool IsHorizontalAngle(double rad)
    {
      // Rounds to the nearest multiple of π/2; even multiples (0, π, 2π) count as horizontal. E.g.
      // 0.8 rad / 1.5708 ≈ 0.51, rounds to 1, odd, so not horizontal. Math.Round rounds exact
      // halves to even, so π/4 gives 0 and 3π/4 gives 2, both horizontal.
      var n = (int)Math.Round(rad / (Math.PI / 2));

      return (n % 2) == 0;
    }

    /// <summary>
    /// ラジアンから角度を取得
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public static double RadianToDegree(double val)
    {
      return val * 180 / Math.PI;
    }

    /// <summary>
    /// 角度からラジアンを取得
    /// </summary>
    /// <param name="val"></param>
    /// <returns></returns>
    public static double DegreeToRadian(double val)
    {
      return val * Math.PI / 180;
    }

    /// <summary>
    /// 多角形の中にいるかを検査する
    /// </summary>
    /// <param name="target_pos">チェックオブジェクトポイント</param>
    /// <param name="polygon">チェック多角形</param>
    /// <returns></returns>
    public static bool IsPointInPolygon(Point3d target_pos, List<Point3d> polygon)
    {
      // Signed crossings of edges with a ray running from the target toward +X; a downward edge
      // adds -1, an upward edge adds +1.
      int windingNumber = 0;
      //二分岐になるので、あとひとつはFlag変數で保存する
      Point3d startPoint = polygon[0];
      // Per-vertex flags: the Y flag means the target is at or below the vertex, the X flag means
      // it is at or left of it; both are kept for the start of the current edge.
      bool isUpStart = target_pos.Y <= startPoint.Y || IsEqualRealPoint(target_pos.Y, startPoint.Y);//Y値は本当に値が小いまたはほとんど等しいかどうかを判断する
      bool isUpEnd = target_pos.X <= startPoint.X || IsEqualRealPoint(target_pos.X, startPoint.X);//X値は本当に値が小いまたはほとんど等しいかどうかを判断する

      //多角形のステートポイントとエンドポイントによって天窗計算
      for (int ii = 1; ii < polygon.Count + 1; ii++)
      {
        // ii reaches Count, so the last edge wraps back to polygon[0] and the list need not repeat
        // its first vertex. An empty list throws at polygon[0].
        Point3d endPoint = polygon[ii % polygon.Count];
        bool _isUpEnd = target_pos.X <= endPoint.X || IsEqualRealPoint(target_pos.X, endPoint.X); ;
        bool _isUpStart = target_pos.Y <= endPoint.Y || IsEqualRealPoint(target_pos.Y, endPoint.Y); ;

          //本当に座標位置上に来たら、枠内にしかすぎないと判断した
          if (target_pos.IsEqualTo(endPoint) || IsPointOnSegment(target_pos, startPoint, endPoint))
        {
          return true;
        }

        //ステートポイントエンドポイントがY値で同じ境界線にある場合、チェックする必要はありません
        if (isUpStart != _isUpStart)
        {
          //上下ボーダーLINE交差二値の判定を加速するために
          if (isUpEnd == _isUpEnd)
          {
            // Both ends at or right of the target means the edge crosses the ray; both left means
            // it does not.
            if (isUpEnd)//上のLINE場合、計算
            {
              windingNumber += isUpStart ? -1 : 1;
            }
          }
          else
          {
            //射影線の式：x = x1 + (x2 - x1) (y - y1) / (y2 - y1)
            double intersectX = startPoint.X + (endPoint.X - startPoint.X) * (target_pos.Y - startPoint.Y) / (endPoint.Y - startPoint.Y);
            if (target_pos.X <= intersectX || IsEqualRealPoint(target_pos.X, intersectX))
            {
              //チェックされているオブジェクトポイントがLine Yと等しい指点より小さい座標値を持ち、Xは指射で集まったアンチペアランスLINE回数に半角現れます
              windingNumber += isUpStart ? -1 : 1;
            }
          }
        }

        //次のLINEチェック
        startPoint = endPoint;
        // The end flags become the next edge's start flags, so each vertex is classified once.
        isUpEnd = _isUpEnd;
        isUpStart = _isUpStart;
      }

      // Any nonzero total is inside; a region whose windings cancel to zero is treated as outside.
      return windingNumber != 0;
    }

    /// <summary>
    /// 点是否在线段上
    /// </summary>
    /// <param name="obj_point"></param>
    /// <param name="segment_start"></param>
    /// <param name="segment_end"></param>
    /// <returns></returns>
    private static bool IsPointOnSegment(Point3d obj_point, Point3d segment_start, Point3d segment_end)
    {
      // Works in X and Y only; Z of all three points is ignored.
      var start_point = segment_start;
      var end_point = segment_end;
      //relocate xmin and xmax
      if (start_point.X > end_point.X)
      {
        // Orders the ends by X so the X range check below can assume start ≤ end.
        var tmp_p = start_point; start_point = end_point; end_point = tmp_p;
      }
      // area and pro are the two halves of the 2D cross product; they are equal when the point is
      // collinear. E.g. start (0,0), end (2,2), point (1,1): area = 1·2 = 2, pro = 2·1 = 2.
      var area = (obj_point.Y - start_point.Y) * (end_point.X - start_point.X);
      var pro = (end_point.Y - start_point.Y) * (obj_point.X - start_point.X);
      // 以下の 2つの条件文は、同等の意志を含み、指定されたオブジェクトポイントは、線上に投影されなければならず、線はそれ自体になければならなかった
      if ((start_point.X <= obj_point.X || IsEqualRealPoint(start_point.X, obj_point.X))
          && (obj_point.X <= end_point.X || IsEqualRealPoint(obj_point.X, end_point.X))
          && ((start_point.Y <= end_point.Y || IsEqualRealPoint(start_point.Y, end_point.Y))
              && (start_point.Y <= obj_point.Y || IsEqualRealPoint(start_point.Y, obj_point.Y))
              && (obj_point.Y <= end_point.Y || IsEqualRealPoint(obj_point.Y, end_point.Y))
              || (start_point.Y >= end_point.Y || IsEqualRealPoint(start_point.Y, end_point.Y))
              && (start_point.Y >= obj_point.Y || IsEqualRealPoint(start_point.Y, obj_point.Y))
              && (obj_point.Y >= end_point.Y || IsEqualRealPoint(obj_point.Y, end_point.Y))))
      {
        // The fixed TOLERANCE applies to the cross product, which is segment length times
        // perpendicular offset, so longer segments allow a smaller offset.
        return (area - TOLERANCE < pro) && (pro < area + TOLERANCE);
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// 矩形内に位置しているかを検査する
    /// </summary>
    /// <param name="target_pos">チェックオブジェクトポイント</param>
    /// <param name="extents">チェック矩形</param>
    /// <returns></returns>
    public static bool IsPointInExtents(Point3d target_pos, Extents3d extents)
    {
      // Corners are reordered, so extents with swapped min and max still work; Z is dropped.
      var minPoint = new Point3d(
      Math.Min(extents.MinPoint.X, extents.MaxPoint.X),
      Math.Min(extents.MinPoint.Y, extents.MaxPoint.Y),
      0.0);

      var maxPoint = new Point3d(
        Math.Max(extents.MinPoint.X, extents.MaxPoint.X),
        Math.Max(extents.MinPoint.Y, extents.MaxPoint.Y),
        0.0);

      // Strict comparisons put points on the edge outside, unlike IsPointInPolygon, which counts
      // them inside.
      return target_pos.X > minPoint.X &&
        target_pos.Y > minPoint.Y &&
        target_pos.X < maxPoint.X &&
        target_pos.Y < maxPoint.Y;
    }

    /// <summary>
    /// decimal ⇒ double
    /// </summary>
    /// <param name="dec"></param>
    /// <returns></returns>
    public static double ToDouble(this decimal dec)
    {
      return Convert.ToDouble(dec);
    }

    /// <summary>
    /// double ⇒ decimal
    /// </summary>
    /// <param name="d"></param>
    /// <returns></returns>
    public static decimal ToDecimal(this double d)
    {
      // The decimal constructor throws OverflowException for NaN, infinity or values beyond
      // decimal's range.
      return new decimal(d);
    }

    /// <summary>
    /// 水平判定
    /// </summary>
    /// <param name="dr"></param>
    /// <returns></returns>
    public static bool IsHorizontal(Vector3d dr)
    {
      // Y must be near zero and X clearly nonzero, so a zero-length vector is neither horizontal
      // nor vertical.
      if (Math.Abs(dr.Y) < Tolerance.Global.EqualPoint)
      {
        return Tolerance.Global.EqualPoint < Math.Abs(dr.X);
      }
      return false;
    }

    /// <summary>
    /// 垂直判定
    /// </summary>
    /// <param name="dr"></param>
    /// <returns></returns>
    public static bool IsVertical(Vector3d dr)
    {
      if (Math.Abs(dr.X) < Tolerance.Global.EqualPoint)
      {
        return Tolerance.Global.EqualPoint < Math.Abs(dr.Y);
      }
      return false;
    }

    /// <summary>
    /// 斜め判定
    /// </summary>
    /// <param name="dr"></param>
    /// <returns></returns>
    public static bool IsOblique(Vector3d dr)
    {
      // A zero-length vector therefore counts as oblique.
      return !IsHorizontal(dr) && !IsVertical(dr);
    }

    /// <summary>
    /// 除外矩形リストと作業用矩形が接しているか判定
    /// </summary>
    /// <param name="ext1"></param>
    /// <param name="ext2"></param>
    /// <returns></returns>
    public static bool IntersectWith(Extents3d ext1, Extents3d ext2)
    {
      // Boxes are separate if any axis shows a gap; faces touching within TOLERANCE also count as
      // separate. E.g. X ranges [0,1] and [1,2] give e1.Max = e2.Min, so false.
      Func<Extents3d, Extents3d, bool> hasLink = (e1, e2) =>
      {
        if ((e1.MinPoint.Z > e2.MaxPoint.Z
        || IsEqualReal(e1.MinPoint.Z, e2.MaxPoint.Z, TOLERANCE)) || (e1.MaxPoint.Z < e2.MinPoint.Z
        || IsEqualReal(e1.MaxPoint.Z, e2.MinPoint.Z, TOLERANCE)))
        {
          return false;
        }
        if ((e1.MinPoint.Y > e2.MaxPoint.Y
        || IsEqualReal(e1.MinPoint.Y, e2.MaxPoint.Y, TOLERANCE)) || (e1.MaxPoint.Y < e2.MinPoint.Y
        || IsEqualReal(e1.MaxPoint.Y, e2.MinPoint.Y, TOLERANCE)))
        {
          return false;
        }
        if ((e1.MinPoint.X > e2.MaxPoint.X
        || IsEqualReal(e1.MinPoint.X, e2.MaxPoint.X, TOLERANCE)) || (e1.MaxPoint.X < e2.MinPoint.X
        || IsEqualReal(e1.MaxPoint.X, e2.MinPoint.X, TOLERANCE)))
        {
          return false;
        }
        return true;
      };

      if (hasLink(ext1, ext2))
      {
        return true;
      }

      if (hasLink(ext2, ext1))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// 範囲内に指定点が存在するか判定
    /// </summary>
    /// <param name="ext"></param>
    /// <param name="pt"></param>
    /// <returns></returns>
    public static bool IsPointInside(Extents3d ext, Point3d pt)
    {
      // Works on a copy so that AddPoint never changes the caller's extents.
      var ext2 = new Extents3d(ext.MinPoint, ext.MaxPoint);
      ext2.AddPoint(pt);

      // If adding the point leaves both corners unchanged within the point tolerance, the point is
      // inside or on the boundary, Z included; a point just outside by less than the tolerance
      // also passes.
      if (IsEqualPoint3d(ext2.MinPoint, ext.MinPoint) && IsEqualPoint3d(ext2.MaxPoint, ext.MaxPoint))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Extents3d ⇒ 座標点群
    /// </summary>
    /// <param name="ext"></param>
    /// <returns></returns>
    public static List<Point3d> PointsOfExtents3d(Extents3d ext)
    {
      // Returns eight corners: four at minZ in the order (min,min), (max,min), (max,max),
      // (min,max), then the same four at maxZ, so index i + 4 lies directly above index i.
      var points = new List<Point3d>();
      var minZ = ext.MinPoint.Z;
      var maxZ = ext.MaxPoint.Z;
      var minPoints = new List<Point3d>
      {
        new Point3d(ext.MinPoint.X, ext.MinPoint.Y, minZ),
        new Point3d(ext.MaxPoint.X, ext.MinPoint.Y, minZ),
        new Point3d(ext.MaxPoint.X, ext.MaxPoint.Y, minZ),
        new Point3d(ext.MinPoint.X, ext.MaxPoint.Y, minZ)
      };

      points.AddRange(minPoints);
      points.AddRange(minPoints.Select(p => new Point3d(p.X, p.Y, maxZ)));

      return points;
    }
  }
}
