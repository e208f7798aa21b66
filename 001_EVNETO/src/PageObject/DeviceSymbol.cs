/*
 * Stores and updates a device symbol on a page. Both constructors set the group type to Device and
 * the page scale to 1.0. AppLoad then rejects the symbol if the group type is no longer Device
 * after the base load. UpdatePageScale rescales the block reference and its attribute references.
 * SetXData and GetXData copy the scale ratio and parent handle between the symbol and its
 * extended-data record, on top of the fields the base class handles.
 */
using System;
using Valrolio.Quavirel.DatabaseServices;
using Geometry = Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
  public class DeviceSymbol : PageSymbol
  {
    public DeviceSymbol(string handle, long pageNodeId) : base(handle, pageNodeId)
    {
      InitDeviceSymbol();
    }

    public DeviceSymbol(ObjectId objId, long pageNodeId) : base(objId, pageNodeId)
    {
      InitDeviceSymbol();
    }

    /// <summary>
    /// Both constructors call this, so every instance starts as a Device with page scale 1.0 before
    /// any load runs.
    /// </summary>
    private void InitDeviceSymbol()
    {
      symbolGroupType = SymbolGroupType.Device;

      PageScale = 1.0;
    }

    // -------------------------
    // --------  特殊化メソッド --------
    public override bool IsCircuitSymbol() { return false; }
    public override bool IsDevice() { return true; }
    public override bool IsWireElement() 
    { 
      return false; 
    }
    // -------------------------

    // -------------------------
    // ---      シンボルロード  ---
    // -------------------------
    public override bool AppLoad(Transaction tran, Database db)
    {
      if (!base.AppLoad(tran, db))
      {
        Common.IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("属性値のロードでエラー : handle={0}", Handle);
        return false;
      }

      // The base load can reject the symbol, and so can this check: AppLoad succeeds only if
      // symbolGroupType is still Device after base.AppLoad.
      if (symbolGroupType != SymbolGroupType.Device)
      {
        Common.IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("機器シンボルの拡張情報に矛盾 : handle={0}", Handle);
        return false;
      }

      return true;
    }
    // -------------------------

    //
    // フィールド
    //

    public double PageScale { get; set; }
    public Int32 ScaleDenominator { get; set; }
    public Int32 ScaleNumerator { set; get; }
    public string ParentHandle { get; set; }

    //
    // 公開メソッド
    //

    public double GetScale()
    {
      // The value is fixed, so UpdatePageScale sets the block scale to pageScale itself.
      return 1.0;
    }

    /// <summary>
    /// Returns false only when the block reference can't be obtained. For example, going from an
    /// old X scale of 2 to pageScale 4 sets the block to 4 and scales each attribute by 4 / 2 = 2
    /// about its own alignment point.
    /// </summary>
    public bool UpdatePageScale(Transaction tran, Database db, double pageScale)
    {
      var br = GetBlockReference(tran, db);
      if (br == null) return false;

      PageScale = pageScale;
      double scale = pageScale / GetScale();
      br.UpgradeOpen();
      // The old X factor must be read before it is overwritten, because the attribute ratio below
      // divides by it.
      double oldScale = br.ScaleFactors.X;
      br.ScaleFactors = new Geometry.Scale3d(scale);

      foreach (ObjectId id in br.AttributeCollection)
      {
        using (var ar = id.GetObject(OpenMode.ForRead) as AttributeReference)
        {
          if (ar != null)
          {
            ar.UpgradeOpen();
            ar.TransformBy(Geometry.Matrix3d.Scaling(scale / oldScale, ar.AlignmentPoint));
          }
        }
      }

      return  true;
    }

    /// <summary>
    /// Base fields are filled first, then the two scale parts and the parent handle, in the reverse
    /// order of GetXData.
    /// </summary>
    protected override void SetXData(PageSymbolXDataIO xData)
    {
      base.SetXData(xData);

      this.ScaleDenominator = xData.GetScaleDenominator();
      this.ScaleNumerator = xData.GetScaleNumerator();
      this.ParentHandle = xData.ParentHandle;
    }

    public override PageSymbolXDataIO GetXData()
    {
      PageSymbolXDataIO xData = base.GetXData();

      xData.SetScaleDenominator(ScaleDenominator);
      xData.SetScaleNumerator(ScaleNumerator);
      xData.ParentHandle = ParentHandle;

      return xData;
    }
  }
}
