/*
 * Extension helpers for Direction: axis tests, conversion to and from the single-letter codes used
 * in connection-point attribute keys, and unit or scaled vectors pointing each way. Left and
 * Bottom count as the less side, matching the First slot of ConnectionPointPair.
 */
using Geo = Valrolio.Quavirel.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.PageObject
{
  public static class DirectionExt
  {
    public static bool IsHorizontal(this Direction direction)
    {
      return direction == Direction.Left || direction == Direction.Right;
    }

    public static bool IsVertical(this Direction direction)
    {
      return direction == Direction.Bottom || direction == Direction.Top;
    }

    /// <summary>
    /// 小さい方向かどうか。
    /// </summary>
    /// <param name="direction"></param>
    /// <returns>ExConnectLeft, ExConnectBottom の場合に true。それ以外は false。</returns>
    public static bool IsLess(this Direction direction)
    {
      return direction == Direction.Left || direction == Direction.Bottom;
    }

    /// <summary>
    /// Codes are case-sensitive; only upper-case R, T, L and B map to a direction.
    /// </summary>
    static readonly IDictionary<string, Direction> fromSingleLetterCode = new Dictionary<string, Direction>
    {
      { "R", Direction.Right },
      { "T", Direction.Top },
      { "L", Direction.Left },
      { "B", Direction.Bottom },
    };

    /// <summary>
    /// Built by inverting fromSingleLetterCode, so it must stay declared after it: static
    /// initializers run in text order, and an earlier position would fail on a null map. If two
    /// letters ever mapped to one direction, First keeps the one listed first.
    /// </summary>
    static readonly IDictionary<Direction, string> toSingleLetterCode = fromSingleLetterCode.ToLookup(pair => pair.Value, pair => pair.Key)
                                                  .ToDictionary(group => group.Key, group => group.AsEnumerable().First());

    /// <summary>
    /// 単一の英字に変換する。不正な値の場合は null を返す。
    /// </summary>
    /// <param name="direction"></param>
    /// <returns></returns>
    public static string ToSingleLetterCode(this Direction direction)
    {
      // Any Direction value outside the four mapped ones yields null.
      if (!toSingleLetterCode.ContainsKey(direction))
      {
        return null;
      }
      return toSingleLetterCode[direction];
    }

    /// <summary>
    /// 単一の英字から Direction に変換する。不正な値の場合は null を返す。
    /// </summary>
    /// <param name="code"></param>
    /// <returns></returns>
    public static Direction? FromSingleLetterCode(string code)
    {
      if (code == null || !fromSingleLetterCode.ContainsKey(code))
      {
        return null;
      }
      return fromSingleLetterCode[code];
    }

    /// <summary>
    /// ベクトルを取得する。
    /// </summary>
    /// <param name="direction">接続点</param>
    /// <param name="dr">interval/2</param>
    /// <returns></returns>
    public static Geo.Vector3d GetVector(this Direction direction, double dr = 1.0)
    {
      Geo.Vector3d ret = new Geo.Vector3d();
      // A direction other than the four leaves the zero vector. With dr=2.5, Left gives
      // (-2.5,0,0).
      switch (direction)
      {
        case Direction.Top:
          ret = new Geo.Vector3d(0, dr, 0);
          break;

        case Direction.Bottom:
          ret = new Geo.Vector3d(0, -dr, 0);
          break;

        case Direction.Right:
          ret = new Geo.Vector3d(dr, 0, 0);
          break;

        case Direction.Left:
          ret = new Geo.Vector3d(-dr, 0, 0);
          break;
      }

      return ret;
    }
  }
}
