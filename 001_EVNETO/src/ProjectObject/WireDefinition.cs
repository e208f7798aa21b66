/*
 * Describes one wire type by five strings: name, color, kind, width and description. GetWireList
 * loads an entry from the master database by name. The equality members compare all five fields by
 * value, so equal definitions match and hash alike.
 */
using System.Data;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;

namespace EVNETO.ProjectObject
{
  /// <summary>
  /// 線番種別設定
  /// </summary>
  public class WireDefinition
  {
    public string WireName { get; set; }

    public string Color { get; set; }

    public string Kind { get; set; }

    public string Width { get; set; }

    public string Desc { get; set; }
      
    public WireDefinition(string wireName, string color, string kind, string width, string desc)
    {
      WireName = wireName;
      Color = color;
      Kind = kind;
      Width = width;
      Desc = desc;
    }

    public WireDefinition(WireDefinition src)
    {
      WireName = src.WireName;
      Color = src.Color;
      Kind = src.Kind;
      Width = src.Width;
      Desc = src.Desc;
    }

    public static WireDefinition GetDefault()
    {
      // Fields are empty strings rather than null, so callers can read them without null checks.
      return new WireDefinition("", "", "", "", "");
    }

    /// <summary>
    /// Returns null when the query gives no rows; with several rows only the first is used, and the
    /// name comes from the argument, not the row.
    /// </summary>
    public static WireDefinition GetWireList(string wireName)
    {
      DataTable dt = new DataTable();
      using (var helper = new DBConnection(SystemManager.Instance.MasterDBPath, true))
      {
        dt = helper.Execute(SQLCreater.WireStyleList(wireName));
      }
      if (dt == null || dt.Rows.Count == 0)
      {
        return null;
      }
      WireDefinition wd = new WireDefinition(wireName, dt.Rows[0]["Color"].ToString(), dt.Rows[0]["Kind"].ToString(),
        dt.Rows[0]["Width"].ToString(), dt.Rows[0]["Desc"].ToString());
      return wd;
    }

    protected bool Equals(WireDefinition other)
    {
      return string.Equals(WireName, other.WireName) && string.Equals(Color, other.Color) && string.Equals(Kind, other.Kind) && string.Equals(Width, other.Width) && string.Equals(Desc, other.Desc);
    }

    public override bool Equals(object obj)
    {
      if (ReferenceEquals(null, obj)) return false;
      if (ReferenceEquals(this, obj)) return true;
      // Exact type check: an instance of a derived type never equals a plain WireDefinition.
      if (obj.GetType() != this.GetType()) return false;
      return Equals((WireDefinition) obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Null fields hash as 0; each step multiplies by 397 and XORs the next field, and
        // unchecked lets overflow wrap instead of throwing.
        var hashCode = (WireName != null ? WireName.GetHashCode() : 0);
        hashCode = (hashCode*397) ^ (Color != null ? Color.GetHashCode() : 0);
        hashCode = (hashCode*397) ^ (Kind != null ? Kind.GetHashCode() : 0);
        hashCode = (hashCode*397) ^ (Width != null ? Width.GetHashCode() : 0);
        hashCode = (hashCode*397) ^ (Desc != null ? Desc.GetHashCode() : 0);
        return hashCode;
      }
    }

    public static bool operator ==(WireDefinition left, WireDefinition right)
    {
      // Resolves to the static object.Equals, so two nulls are equal, one null is unequal, and
      // otherwise the override compares the fields.
      return Equals(left, right);
    }

    public static bool operator !=(WireDefinition left, WireDefinition right)
    {
      return !Equals(left, right);
    }
  }
}
