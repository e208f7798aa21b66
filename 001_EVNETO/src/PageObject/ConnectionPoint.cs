/*
 * Describes one connection point of a symbol: an index, a direction and an offset relative to the
 * symbol's base point. Each point round-trips through an attribute key made of POINT, a two-digit
 * index and a direction letter, such as POINT03L for index 3 facing left. CreateFromAttribute
 * parses such keys, and GetAttributeKey rebuilds them using DirectionExt's letter codes.
 */
using System;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
  public class ConnectionPoint
  {
    private static readonly string FormatNo = "{0:D2}";
    private int index;
    private string no;
    private Direction direction;
    private Vector3d point;

    /// <summary>
    /// Gives the key without the direction letter, e.g. 3 becomes POINT03; indices of 100 or more
    /// format to three digits, which IsAttributeKey's length check then rejects.
    /// </summary>
    public static string GetAttributeKey(int index)
    {
      return "POINT" + String.Format(FormatNo, index);
    }

    public static bool IsAttributeKey(String key)
    {
      // Checks only the prefix and a total length of eight; the digits and the direction letter
      // are validated by CreateFromAttribute.
      return key != null && key.Length == "POINT".Length + 3 && key.StartsWith("POINT");
    }

    public static ConnectionPoint CreateFromAttribute(string key, Vector3d point)
    {
      int index;
      // Expects a key at least eight characters long, as IsAttributeKey ensures; a shorter one
      // makes Substring throw. Returns null when the two characters after POINT are not a number
      // or the last letter is not R, T, L or B.
      if (!Int32.TryParse(key.Substring("POINT".Length, 2), out index))
      {
        return null;
      }
      String directionString = key.Substring("POINT".Length + 2, 1);
      var dirOp = PageObject.DirectionExt.FromSingleLetterCode(directionString);
      if (!dirOp.HasValue)
      {
        return null;
      }
      return new ConnectionPoint(index, dirOp.Value, point);
    }

    public ConnectionPoint(int index, Direction direction, Vector3d point)
    {
      this.index = index;
      no = String.Format(FormatNo, index);
      this.direction = direction;
      this.point = point;
    }

    // --- public

    public int Index
    {
      get { return index; }
    }

    public Direction Direction
    {
      get { return this.direction; }
    }

    public bool IsHorizontal()
    {
      return PageObject.DirectionExt.IsHorizontal(direction);
    }

    public bool IsVertical()
    {
      return PageObject.DirectionExt.IsVertical(direction);
    }

    /// <summary>
    /// 外接点の方向をVectorの相対座標として返す
    /// </summary>
    /// <returns></returns>
    public Vector3d GetRelativePoint()
    {
      return point;
    }

    /// <summary>
    /// 外接点の方向をVectorの絶対座標(point + basePoint)として返す
    /// </summary>
    /// <param name="basePoint"></param>
    /// <returns></returns>
    public Point3d GetPoint(Point3d basePoint)
    {
      return basePoint + this.point;
    }

    /// <summary>
    /// relative X
    /// </summary>
    /// <param name="relativeX"></param>
    /// <returns></returns>
    public bool EqualsX(double relativeX)
    {
      // Uses the global point tolerance, so nearly equal coordinates count as equal.
      return Math.Abs(relativeX - point.X) < Tolerance.Global.EqualPoint;
    }

    /// <summary>
    /// relative Y
    /// </summary>
    /// <param name="relativeY"></param>
    /// <returns></returns>
    public bool EqualsY(double relativeY)
    {
      return Math.Abs(relativeY - point.Y) < Tolerance.Global.EqualPoint;
    }

    public string GetAttributeKey()
    {
      return GetAttributeKey(index) + DirectionExt.ToSingleLetterCode(direction);
    }


    public override string ToString()
    {
      return this.GetAttributeKey();
    }
  }
}
