/*
 * Represents a circuit symbol that also acts as a wire element. It turns the symbol's stored
 * points into numbered straight links and keeps an optional link to a separate wire-number symbol.
 * That link is held only as a handle, which SetXData reads from the symbol's XData record and
 * GetXData writes back. AppLoad then resolves the handle into a WireNoSymbol and caches its wire
 * number in _wireNo. Link geometry is rebuilt on each call from the shared _points collection and
 * the current position, so nothing about links is cached.
 */
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.DatabaseServices;
using Geometry = Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
  public class CircuitWireSymbol : CircuitSymbol, WireElement
  {
    protected string _wireNo;
    protected string _wireNoSymbolHandle;

    public CircuitWireSymbol(string handle, long pageNodeId) : base(handle, pageNodeId)
    {
      InitCircuitWireSymbol();
    }

    public CircuitWireSymbol(ObjectId objId, long pageNodeId) : base(objId, pageNodeId)
    {
      InitCircuitWireSymbol();
    }

    //
    // 特殊化メソッド
    //
    #region 特殊化メソッド
    public override bool IsWireElement() { return true; }
    #endregion 特殊化メソッド

    //
    // シンボルをロード
    //
    public override bool AppLoad(Transaction tran, Database db)
    {
      // A failed base load returns before the wire number is touched. Otherwise the current handle
      // decides: an empty one yields no symbol and clears both the handle and the wire number.
      if (!base.AppLoad(tran, db)) return false;

      var wireNoSymbol = GetWireNoSymbol(tran, db);
      SetWireNoSymbol(tran, db, wireNoSymbol);
      return true;
    }

    #region 初期化
    private void InitCircuitWireSymbol()
    {
      _wireNo = null;
      _wireNoSymbolHandle = null;

      symbolGroupType = SymbolGroupType.Group;
    }
    #endregion 初期化

    public Common.Symbol.Symbol GetSymbol(Transaction tran, Database db)
    {
      return this;
    }

    public virtual string GetSignalCode()
    {
      return null;
    }

    public virtual int GetLinkCount()
    {
      // n points give n-1 links, e.g. 4 points give 3; zero or one point gives 0, not a negative
      // count.
      int count = _points.GetAllPointCount() - 1;
      return count <= 0 ? 0 : count;
    }

    public virtual WireElementLink GetLink(int index)
    {
      // Link i runs from point i to point i+1.
      IEnumerator<Geometry.Point3d> points = _points.GetAllConnectPoint(GetPosition()).GetEnumerator();
      if (!points.MoveNext()) return null;
      Geometry.Point3d ret1 = points.Current;

      // Each pass steps one point forward, so afterwards ret1 is point index and Current is point
      // index+1; for index 1 over p0,p1,p2 this returns (p1,p2). Too few points returns null.
      for (int i = 0; i <= index; i++)
      {
        ret1 = points.Current;
        if (!points.MoveNext()) return null;
      }

      return new WireElementLinkImpl(ret1, points.Current, index);
    }

    public virtual IEnumerable<WireElementLink> GetLinks()
    {
      IEnumerable<Geometry.Point3d> points = _points.GetAllConnectPoint(GetPosition());
      List<WireElementLink> links = new List<WireElementLink>();

      Geometry.Point3d? before = null;
      int idx = 0;
      // Links join each neighbouring pair of points, numbered from 0.
      foreach (Geometry.Point3d p in points)
      {
        // The first point only seeds before, so fewer than two points leave the list empty.
        if (!before.HasValue)
        {
          before = p;
          continue;
        }
        links.Add(new WireElementLinkImpl(before.Value, p, idx++));
        before = p;
      }

      return links;
    }

    public void SetWireNo(string wireNo)
    {
      _wireNo = wireNo;
    }

    public void SetWireNoSymbol(Transaction tr, Database db, WireNoSymbol wireNoSymbol)
    {
      // 設定されていない場合
      if (wireNoSymbol == null)
      {
        _wireNoSymbolHandle = null;
        SetWireNo(null);
        return;
      }

      // 設定されている場合
      // ワイヤ番号のみの記号があるようなので追加
      _wireNoSymbolHandle = wireNoSymbol.Handle;
      SetWireNo(wireNoSymbol.GetWireNo(db));
    }

    public string GetWireNo()
    {
      return _wireNo;
    }

    public WireNoSymbol GetWireNoSymbol(Transaction tr, Database db)
    {
      if (String.IsNullOrEmpty(_wireNoSymbolHandle))
        return null;

      // 取得できない場合は記号がないことになる
      WireNoSymbol wireNoSymbol = new WireNoSymbol(_wireNoSymbolHandle);
      wireNoSymbol.AppLoad(tr, db);
      return wireNoSymbol;
    }

    public string GetWireNoSymbolHandle()
    {
      return _wireNoSymbolHandle;
    }

    public Extents3d GetWireBounds()
    {
      return _points.GetBound(GetPosition());
    }

    protected override void SetXData(PageSymbolXDataIO xData)
    {
      base.SetXData(xData);
      // Only the handle is restored here; the wire number comes from AppLoad resolving it.
      _wireNoSymbolHandle = xData.GetWireNoSymbolHandle();
    }

    public override PageSymbolXDataIO GetXData()
    {
      PageSymbolXDataIO xData = base.GetXData();
      xData.SetWireNoSymbolHandle(_wireNoSymbolHandle);

      return xData;
    }

  }

}
