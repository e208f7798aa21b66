/*
 * Keeps the two outermost connection points along one axis: First holds the lowest Bottom or
 * leftmost Left point, and Second the highest Top or rightmost Right point. Points are added one
 * at a time through SetVertical or SetHorizontal. The remaining methods derive a centre, span or
 * bounds from whatever has been kept, with results defined for zero, one or two stored points.
 */
using System;

namespace EVNETO.PageObject
{
  public class ConnectionPointPair
  {
    public ConnectionPoint First { set; get; }
    public ConnectionPoint Second { set; get; }

    /// <summary>
    /// 一番上か一番下の接続点を保存する
    /// </summary>
    /// <param name="point"></param>
    public void SetVertical(ConnectionPoint point)
    {
      // Points facing Left or Right are ignored here. With <= and >=, a later point at the same Y
      // replaces the earlier one. For example, Top points at Y=5 then Y=10 leave Second at 10, and
      // Bottom points at -5 then -10 leave First at -10.
      switch (point.Direction)
      {
        case Direction.Top:
          if (Second == null || Second.GetRelativePoint().Y <= point.GetRelativePoint().Y)
            Second = point;
          break;

        case Direction.Bottom:
          if (First == null || First.GetRelativePoint().Y >= point.GetRelativePoint().Y)
            First = point;
          break;
      }
    }

    /// <summary>
    /// 一番右か一番左の接続点を保存する
    /// </summary>
    /// <param name="point"></param>
    public void SetHorizontal(ConnectionPoint point)
    {
      // Same rule on X: Top and Bottom points are ignored, and ties go to the later point.
      switch (point.Direction)
      {
        case Direction.Right:
          if (Second == null || Second.GetRelativePoint().X <= point.GetRelativePoint().X)
            Second = point;
          break;

        case Direction.Left:
          if (First == null || First.GetRelativePoint().X >= point.GetRelativePoint().X)
            First = point;
          break;
      }
    }

    /// <summary>
    /// 2つの接続点がない場合にtrue
    /// </summary>
    /// <returns></returns>
    public bool IsEmpty()
    {
      return First == null && Second == null;
    }

    /// <summary>
    /// 全ての接続点を削除
    /// </summary>
    public void Clear()
    {
      First = null;
      Second = null;
    }

    /// <summary>
    /// 登録済みの接続点の数を返す
    /// </summary>
    /// <returns></returns>
    public int GetCount()
    {
      int count = 0;
      if (First != null) count++;
      if (Second != null) count++;
      return count;
    }

    /// <summary>
    /// どちらでも良いので1つ登録済みの接続点を返す
    /// </summary>
    /// <returns></returns>
    public ConnectionPoint GetEither()
    {
      if (First != null) return First;
      return Second;
    }

    /// <summary>
    /// 2つの接続点の中点
    /// </summary>
    /// <returns></returns>
    public double GetRelativeCenterX()
    {
      // With one point its own X is the centre; with First X=-10 and Second X=10 the centre is 0.
      // An empty pair gives NaN.
      switch(GetCount())
      {
        case 0:
          return double.NaN;

        case 1:
          return GetEither().GetRelativePoint().X;

        case 2:
          return (First.GetRelativePoint().X + Second.GetRelativePoint().X) / 2.0;

        default:
          return double.NaN;
      }
    }

    /// <summary>
    /// 2つの接続点の中点
    /// </summary>
    /// <returns></returns>
    public double GetRelativeCenterY()
    {
      switch (GetCount())
      {
        case 0:
          return double.NaN;

        case 1:
          return GetEither().GetRelativePoint().Y;

        case 2:
          return (First.GetRelativePoint().Y + Second.GetRelativePoint().Y) / 2.0;

        default:
          return double.NaN;
      }
    }

    /// <summary>
    /// 2つの接続点の距離を計算して返す
    /// </summary>
    /// <returns></returns>
    public double GetDistance()
    {
      // -1 marks a pair without both points.
      if (GetCount() < 2)
        return -1.0;

      // The axis follows First's direction; e.g. Left at X=-10 and Right at X=10 give 20.
      if (First.IsHorizontal())
        return Math.Abs(Second.GetRelativePoint().X - First.GetRelativePoint().X);

      return Math.Abs(Second.GetRelativePoint().Y - First.GetRelativePoint().Y);
    }

    /// <summary>
    /// ConnectionPointPair で囲まれる大きさの整数座標のMax値を返す(縦は上座標)
    /// </summary>
    /// <returns></returns>
    public double GetMaxBounds()
    {
      if (Second != null)
      {
        if (Second.IsHorizontal())
          return Second.GetRelativePoint().X;
        else
          return Second.GetRelativePoint().Y;
      }

      // An unset Second reads as 0.0, the same value as a real coordinate of 0.
      return 0.0;
    }

    /// <summary>
    /// ConnectionPointPair で囲まれる大きさの整数座標のMin値を返す(縦は下座標)
    /// </summary>
    /// <returns></returns>
    public double GetMinBounds()
    {
      if (First != null)
      {
        if (First.IsHorizontal())
          return First.GetRelativePoint().X;
        else
          return First.GetRelativePoint().Y;
      }

      return 0.0;
    }

    /// <summary>
    /// 等しいConnectionPointPairであるかを判断する(_connectNumは考慮しない)
    /// </summary>
    /// <param name="dst"></param>
    /// <returns></returns>
    public bool EqualPair(ConnectionPointPair dst)
    {
      int num = GetCount();
      if (dst == null || num != dst.GetCount())
        return false;

      bool retIs = true;
      switch (GetCount())
      {
        case 0:
          retIs = true;
          break;

        case 1:
          // Points are compared by attribute key, so index and direction must match while
          // coordinates are not compared.
          retIs = GetEither().GetAttributeKey().Equals(dst.GetEither().GetAttributeKey());
          break;

        case 2:
          retIs = First.GetAttributeKey().Equals(dst.First.GetAttributeKey());
          retIs &= Second.GetAttributeKey().Equals(dst.Second.GetAttributeKey());
          break;

        default:
          retIs = false;
          break;
      }

      return retIs;
    }

    public override string ToString()
    {
      return String.Format("ConnectionPointPair({0},{1})", First, Second);
    }
  }
}
