/*
 * Keeps an attribute definition in a drawing in step with a TitleBlockInfo. AppLoad accepts
 * unversioned data or the version AppSave stamps. It then copies the attribute's tag, prompt,
 * text, layer, position, style name, justification and visibility into Info. AppSave writes those
 * values back, resolving the style name to a style ID first, and then rewrites the extended data,
 * which carries only the type name and an integer.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.Symbol;
using Valrolio.Quavirel.DatabaseServices;

namespace EVNETO.ProjectObject
{
  /// <summary>
  /// 図面枠シンボル情報
  /// </summary>
  public class TitleBlockSymbol : Symbol
  {
    public TitleBlockInfo Info = new TitleBlockInfo();

    public TitleBlockSymbol()
    {
    }

    public TitleBlockSymbol(string handle) : base(handle)
    {
    }

    public TitleBlockSymbol(ObjectId id) : base(id)
    {
    }

    /// <summary>
    /// AppData読込
    /// </summary>
    public override bool AppLoad(Transaction tran, Database db)
    {
      if (!IsValid(db))
      {
        return false;
      }

      var obj = GetDBObject(tran, db, OpenMode.ForRead);
      // バージョンチェック
      bool type = false;
      var version = GetVersion(obj);
      switch (version)
      {
        // Unversioned data and the version AppSave writes are read the same way; any other version
        // is logged and loading fails.
        case "":
        case "2015060501":
          type = InternalAppLoad(obj);
          break;
        default:
          SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", version);
          return false;
      }
      return type;
    }

    private bool InternalAppLoad(DBObject obj)
    {
      var att = obj as AttributeDefinition;
      if (att == null)
      {
        return false;
      }
      // Visibility is stored inverted: an attribute with Invisible false gives IsDisplay true.
      Info.IsDisplay = !att.Invisible;
      Info.IsInsert = true;

      Info.Tag = att.Tag;
      Info.Prompt = att.Prompt;
      Info.TextString = att.TextString;
      Info.Layer = att.Layer;
      Info.Position = att.Position;
      Info.TextStyle = att.TextStyleName;
      Info.Justify = att.Justify;
      
      Info.IsCreate = true;
      // Continues with the two-argument overload, passing this type's name.
      return InternalAppLoad(obj, GetType().Name);
    }

    /// <summary>
    /// Accepts every extended data item without reading it, so nothing from the extended data
    /// reaches Info.
    /// </summary>
    protected override bool ParseXData(string appName, int index, TypedValue value)
    {
      return true;
    }

    /// <summary>
    /// AppData書込
    /// </summary>
    public override bool AppSave(Transaction tran, Database db)
    {
      // バージョンを最新にする
      CurrentVersion = "2015060501";
      ObjectId id = GetObjectID(db);
      // The attribute is opened for write as its properties are written below; the save fails
      // before any change if the object is not an attribute definition.
      var att = tran.GetObject(id, OpenMode.ForWrite) as AttributeDefinition;
      if (att == null)
      {
        return false;
      }

      // テキストスタイルを取得
      ObjectId styleId = EVNETO.Common.Utility.DwgInfoUtils.GetTextStyleId(tran, db, Info.TextStyle);
      // A style name not found in the drawing stops the save before any attribute property is
      // changed.
      if (styleId.IsNull)
      {
        return false;
      }

      // 各属性を更新
      att.Invisible = !Info.IsDisplay;
      att.Tag = Info.Tag;
      att.Prompt = Info.Prompt;
      att.TextString = Info.TextString;
      att.Layer = Info.Layer;
      att.Position = Info.Position;
      att.TextStyleId = styleId;
      att.Justify = Info.Justify;

      // AppData上書き
      return InternalAppSave(tran, db, CreateXData());
    }

    /// <summary>
    /// Builds extended data with this type's name as the application name, followed by one 32-bit
    /// integer of 0.
    /// </summary>
    protected override ResultBuffer CreateXData()
    {
      ResultBuffer rv = new ResultBuffer();
      EVNETO.Common.Utility.XDataUtility.Add(rv, DxfCode.ExtendedDataRegAppName, this.GetType().Name);
      EVNETO.Common.Utility.XDataUtility.Add(rv, DxfCode.ExtendedDataInteger32, 0);
      return rv;
    }
  }
}
