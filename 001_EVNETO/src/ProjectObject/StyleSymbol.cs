
namespace EVNETO.ProjectObject
{
  /// <summary>
  /// シンボルスタイル情報
  /// </summary>
  public class StyleSymbol 
  {
    /// <summary>ページ名称</summary>
    public const string PageName = "[ページ名]";

    /// <summary>ページ番号</summary>
    public const string PageNumber = "[ページ番号]";

    /// <summary>アドレス</summary>
    public const string Address = "[アドレス]";

    /// <summary>横表記アドレス</summary>
    public const string AddressHorizontal = "[アドレス（水平）]";

    /// <summary>縦表記アドレス</summary>
    public const string AddressVertical = "[アドレス（垂直）]";

    /// <summary>アドレス書式</summary>
    public string XrefFormat = "";

    /// <summary>天付き表記</summary>
    public bool  Topped = false;

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public StyleSymbol() { }

    /// <summary>
    /// コピーコンストラクタ
    /// </summary>
    /// <param name="style">複写元</param>
    public StyleSymbol(StyleSymbol  style)
    {
      // Only instance fields are copied; the bracketed placeholder constants are shared.
      Topped = style.Topped;
      XrefFormat = style.XrefFormat;
    }
  }
}
