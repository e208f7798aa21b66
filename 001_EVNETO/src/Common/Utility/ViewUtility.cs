/*
 * Provides IDisposable scopes that temporarily change editor state and restore it on Dispose: a
 * system variable, the UCS, and window redraw. They are meant to be used in using blocks so the
 * restore runs when the block exits. ViewUtility reads and sets the center and size of the active
 * viewport record in a drawing database. Its ZoomExt overloads all funnel into the Point3d
 * version, and ZoomEntity merges entity extents before calling it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using Misc = EVNETO.Common.Utility.Misc;
using Valrolio.Quavirel.Windows;
using quavirel = Valrolio.Quavirel;

namespace EVNETO.Common.Utility
{
  /// <summary>
  /// システム変数を一時的に変更するスコープ クラス
  /// </summary>
  class TemporarySysVar : IDisposable
  {
    /// <summary>
    /// The original value is read before the temporary one is set. If reading it fails,
    /// _originalValue stays null and Dispose restores nothing. Failures are only logged and never
    /// rethrown.
    /// </summary>
    public TemporarySysVar(string sysvar, object tempval)
    {
      try
      {
        _sysvarName = sysvar;
        _originalValue = quavirel.ApplicationServices.Core.Application.GetSystemVariable(sysvar);
        quavirel.ApplicationServices.Core.Application.SetSystemVariable(sysvar, tempval);
      }
      catch (Exception)
      {
        SystemManager.Instance.LOGGER.Error(string.Format("System Variable Error : {0}, Value = {1}", sysvar, tempval));
      }
    }

    protected virtual void ResetVariable()
    {
      // A null original means nothing was captured or it was already restored. Clearing it after
      // the restore makes a second Dispose a no-op.
      if (string.IsNullOrEmpty(_sysvarName) || _originalValue == null)
        return;

      quavirel.ApplicationServices.Core.Application.SetSystemVariable(_sysvarName, _originalValue);
      _originalValue = null;
    }
    string _sysvarName;
    object _originalValue;
    #region IDisposable メンバ

    public void Dispose()
    {
      ResetVariable();
    }

    #endregion
  }

  class TemporaryOSMODE : TemporarySysVar
  {
    /// <summary>
    /// Temporarily sets the OSMODE system variable to the given short value.
    /// </summary>
    public TemporaryOSMODE(short tempval) : base("OSMODE", tempval)
    {
    }
  }

  class UCSReseter : IDisposable
  {
    /// <summary>
    /// A null editor turns the whole scope into a no-op. Otherwise the current UCS is saved and
    /// replaced with the identity matrix, which is the world coordinate system.
    /// </summary>
    public UCSReseter(Editor editor)
    {
      _editor = editor;
      if (editor != null)
      {
        _ucs = editor.CurrentUserCoordinateSystem;
        editor.CurrentUserCoordinateSystem = Matrix3d.Identity;
      }
    }

    void Reset()
    {
      if (_editor != null)
      {
        _editor.CurrentUserCoordinateSystem = _ucs;
      }
      // The editor is dropped after restoring, so further Dispose calls change nothing.
      _editor = null;
    }

    private Editor _editor = null;
    private Matrix3d _ucs = Matrix3d.Identity;
    #region IDisposable メンバ

    public void Dispose()
    {
      Reset();
    }


    #endregion
  }

  class VetoRedraw : IDisposable
  {
    /// <summary>
    /// This is the Win32 WM_SETREDRAW message, where wParam 1 enables redraw and 0 disables it.
    /// </summary>
    const uint WM_SETREDRAW = 0x000B;

    public IntPtr HWnd { get; protected set; } = IntPtr.Zero;

    #region 構築/消滅

    public VetoRedraw(IntPtr hwnd)
    {
      HWnd = hwnd;

      // 描画の無効化
      AllowRedraw(HWnd, false);
    }

    #endregion


    #region IDisposable メンバ

    /// <summary>
    /// 解放処理
    /// </summary>
    public void Dispose()
    {
      // 描画の許可
      AllowRedraw(HWnd, true);

      // A zero handle makes any later AllowRedraw call return without sending.
      HWnd = IntPtr.Zero;
    }

    #endregion


    #region その他

    /// <summary>
    /// パフォーマンス向上の為、画面更新の制御する
    /// </summary>
    [DllImport("user32", EntryPoint = "SendMessage")]
    private static extern int SendMessage(IntPtr hWnd, uint Msg, Int64 wParam, Int64 lParam);

    /// <summary>
    /// 指定したウィンドウの描画を許可／禁止にする
    /// </summary>
    /// <param name="hwnd">ウィンドウのハンドル</param>
    /// <param name="allow">trueは描画許可、falseは描画禁止</param>
    protected void AllowRedraw(IntPtr hwnd, bool allow)
    {
      // A zero handle, either given at construction or left after Dispose, skips the message.
      if (hwnd == IntPtr.Zero)
        return;

      SendMessage(hwnd, WM_SETREDRAW, (allow ? 1 : 0), 0);
    }

    #endregion
  }

  /// <summary>
  /// メインウィンドウの描画を抑止するスコープ クラス
  /// </summary>
  class RedrawDisabler : VetoRedraw
  {
    /// <summary>
    /// Targets the main application window's handle.
    /// </summary>
    public RedrawDisabler()
      : base(quavirel.ApplicationServices.Core.Application.MainWindow.Handle)
    { }
  }

  /// <summary>
  /// ビュー ユーティリティ。
  /// </summary>
  public static class ViewUtility
  {
    /// <summary>
    /// 図面の中心と拡大率を設定する。
    /// </summary>
    /// <param name="db">Database</param>
    /// <param name="ptmax">図面の最大点</param>
    /// <param name="ptmin">図面の最小点</param>
    /// <returns>result of operation</returns>
    public static bool ZoomExt(Database db, Point3d ptmin, Point3d ptmax)
    {
      if (db == null)
        return false;

      using (var tr = db.TransactionManager.StartTransaction())
      {
        var vt = tr.GetObject(db.ViewportTableId, OpenMode.ForRead) as ViewportTable;
        if (vt == null)
          return false;

        // The "*Active" viewport record is opened for write, and Commit below persists the new
        // view.
        var view = tr.GetObject(vt["*Active"], OpenMode.ForWrite) as ViewportTableRecord;
        if (view == null)
          return false;

        Point2d pt_min2d = new Point2d(ptmin.X, ptmin.Y);
        Point2d pt_max2d = new Point2d(ptmax.X, ptmax.Y);

        // Z is ignored. Example: min (0,0) and max (100,50) give center (50,25), height 50 and
        // width 100.
        view.CenterPoint = pt_min2d + ((pt_max2d - pt_min2d) / 2.0);
        view.Height = pt_max2d.Y - pt_min2d.Y;
        view.Width = pt_max2d.X - pt_min2d.X;

        tr.Commit();
      }

      return true;
    }

    /// <summary>
    /// 図面の画面表示領域を取得する。
    /// </summary>
    /// <param name="db">データベース</param>
    /// <returns>図面の画面表示領域。</returns>
    public static Extents3d GetViewingArea(Database db)
    {
      Extents3d ext = new Extents3d();
      if (db == null)
        return ext;

      using (var tr = db.TransactionManager.StartTransaction())
      {
        var vt = tr.GetObject(db.ViewportTableId, OpenMode.ForRead) as ViewportTable;
        if (vt == null)
          return ext;

        var view = tr.GetObject(vt["*Active"], OpenMode.ForRead) as ViewportTableRecord;
        if (view == null)
          return ext;

        // This inverts ZoomExt: center plus or minus half the width and height, with Z = 0. For
        // example, center (50,25), width 100 and height 50 give (0,0,0)-(100,50,0). An empty
        // Extents3d is returned on failure.
        ext = new Extents3d(new Point3d(view.CenterPoint.X - (view.Width * 0.5), view.CenterPoint.Y - (view.Height * 0.5), 0.0),
                                 new Point3d(view.CenterPoint.X + (view.Width * 0.5), view.CenterPoint.Y + (view.Height * 0.5), 0.0));
        return ext;
      }
    }

    /// <summary>
    /// 図面の中心と拡大率を設定する。
    /// </summary>
    /// <param name="db">データベース</param>
    /// <param name="ext">表示領域</param>
    /// <returns>result of operation</returns>
    public static bool ZoomExt(Database db, Extents3d ext)
    {
      // Delegates using the corners of the given extents.
      return ViewUtility.ZoomExt(db, ext.MinPoint, ext.MaxPoint);
    }

    /// <summary>
    /// 図面全体を表示する。
    /// </summary>
    /// <param name="db">データベース</param>
    /// <returns>result of operation</returns>
    public static bool ZoomExt(Database db)
    {
      // UpdateExt(true) recomputes the extents so that Extmin and Extmax reflect the current
      // contents before they are read.
      db.UpdateExt(true);
      return ViewUtility.ZoomExt(db, db.Extmin, db.Extmax);
    }

    /// <summary>
    /// 指定エンティティを表示する。
    /// </summary>
    /// <param name="ids">対象エンティティのObjectId</param>
    /// <returns>result of operation</returns>
    public static bool ZoomEntity(IEnumerable<ObjectId> ids)
    {
      if (ids == null)
        return false;

      Extents3d? extent = null;
      // "doc" is the Database of the first id, and the transaction runs on it. An empty sequence
      // gives null and returns false.
      var doc = ids.Select(x => x.Database).FirstOrDefault();
      if (doc == null)
        return false;

      using (var tr = doc.TransactionManager.StartTransaction())
      {
        foreach (var id in ids)
        {
          // Objects that are not entities are skipped.
          var ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
          if (ent == null)
            continue;

          var ext = ent.GeometricExtents;
          if (extent.HasValue == false)
            extent = ext;           // first loop
          else
          {
            // The running extents are grown to include each further entity's extents.
            ext.AddExtents(extent.Value);
            extent = ext;
          }
        }
      }

      // False when none of the ids resolved to an entity.
      if (extent.HasValue == false)
        return false;

      return EVNETO.Common.Utility.ViewUtility.ZoomExt(doc, extent.Value);
    }

    /// <summary>
    /// 指定エンティティを表示する。
    /// </summary>
    /// <param name="id">対象エンティティのObjectId</param>
    /// <returns>result of operation</returns>
    public static bool ZoomEntity(ObjectId id)
    {
      // Wraps the single id in an array and uses the list overload.
      return ZoomEntity(new[] { id });
    }
  }
}
