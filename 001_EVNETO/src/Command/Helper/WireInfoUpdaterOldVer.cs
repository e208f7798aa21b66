/*
 * Brings the wire-number symbol of connected wire elements on the current page into line with one
 * reference number. The public overloads put a single handle into a one-element list and pass it
 * to one of two internal paths. The fill-or-clear path first commits a pass that takes the symbol
 * off unnumbered start segments whose connected group reaches none of the numbered start handles.
 * It then runs the update path on the remaining starts. The update path does a read-only neighbour
 * search and a read-only connected walk, then one write transaction that removes surplus symbols,
 * assigns the reference symbol and adds copy symbols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using IJECommon = EVNETO.Common.IJEApp;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;

namespace EVNETO.Command.Helper
{
  /// <summary>
  /// 配線情報の更新ロジック
  /// </summary>
  public class WireInfoUpdaterOldVer
  {
    #region --- メンバ変数 ---
    /// <summary>
    /// Comparison key taken from the page style; it decides which numbered element becomes the
    /// reference and which segment of a separated piece receives a copy symbol.
    /// </summary>
    private readonly OrderInPage _order;
    private readonly PageNode _currentPage;
    /// <summary>
    /// Passed unchanged to every EditorWireCreator built in this class.
    /// </summary>
    private readonly IEnumerable<TypedValue> _filterValues;
    /// <summary>
    /// Passed to every PageTransactionManager.GetForCurrentPage call, so all read and write passes
    /// run in the same mode.
    /// </summary>
    private readonly bool _isSessionMode;
    #endregion

    #region --- 公開メソッド ---
    public WireInfoUpdaterOldVer(
      PageNode currentPage,
      bool isSessionMode,
      IEnumerable<TypedValue> filterValues)
    {
      _currentPage = currentPage;
      // currentPage is dereferenced here, so it must not be null.
      _order = currentPage.StyleType.OrderInPage;
      _filterValues = filterValues;
      _isSessionMode = isSessionMode;
    }

    public int ExecuteUpdate(
      Document doc,
      IEnumerable<string> handles)
    {
      return InternalExecuteUpdate(doc, handles);
    }

    public int ExecuteUpdate(
      Document doc,
      string handle)
    {
      // Wrapping the single handle lets both overloads share the list-based path.
      var handles = new List<string> { handle };
      return InternalExecuteUpdate(doc, handles);
    }

    public int ExecuteFillOrClear(
      Document doc,
      IEnumerable<string> handles)
    {
      return InternalExecuteFillOrClear(doc, handles);
    }

    public int ExecuteFillOrClear(
      Document doc,
      string handle)
    {
      var handles = new List<string> { handle };
      return InternalExecuteFillOrClear(doc, handles);
    }
    #endregion

    #region --- 非公開メソッド ---
    #region --- 位置によるフィルタ、クリア対応版 ---
    private int InternalExecuteFillOrClear(
      Document doc,
      IEnumerable<string> handles)
    {
      IJECommon.SystemManager.Instance.LOGGER.InfoFormat("配線情報更新処理 -- START --");
      var copyCount = 0;
      var clearCount = 0;

      // Collects the starts for the later copy pass: the numbered input handles, plus any
      // unnumbered start whose walk reaches one of them.
      var numberedElemHandles = new List<string>();
      // This pass is committed. Clearing happens inside it, before the copy transaction below
      // runs, so InternalExecuteUpdate only sees numbered starting points and the segments
      // connected to them.
      PageTransactionManager.GetForCurrentPage(doc, _currentPage, _isSessionMode).ExecuteThrowOnError((tran, db, pageId) =>
      {
        var fac = new PageObjectFactory(tran, db, pageId);
        var workSegments = new HashSet<WireElement>();
        // クリア対象：起点となるセグメントを検出（線番付与済み以外）
        foreach (var handle in handles)
        {
          // Handles that do not resolve to a wire element are logged and skipped; they are neither
          // cleared nor used as starts.
          var elem = fac.GetWireElement(db.ToObjectId(handle));
          if (elem == null)
          {
            IJECommon.SystemManager.Instance.LOGGER.WarnFormat("WireElement取得失敗 : handle={0}", handle);
            continue;
          }

          // The split uses the fetched symbol object, not only the stored symbol handle, so an
          // element whose handle points nowhere counts as unnumbered here.
          var symbol = elem.GetWireNoSymbol(tran, db);
          if (symbol == null)
          {
            workSegments.Add(elem);  // クリア対象
          }
          else
          {
            numberedElemHandles.Add(handle); // コピー・クリア対象外
          }
        }

        // Returning true commits an empty pass; the copy pass below still runs for the numbered
        // handles.
        if (!workSegments.Any())
        {
          IJECommon.SystemManager.Instance.LOGGER.Info("配線情報クリア処理不要：対象無し");
          return true;
        }

        var wireCreator = new EditorWireCreator(tran, db, doc.Editor, pageId, _filterValues);
        // クリア対象のWireElementを保持
        var clearList = new List<WireElement>();
        // Shared by all starts, so an element reached from an earlier start is skipped for later
        // ones and ends up in at most one copyList.
        var closed = new HashSet<string>();
        foreach (var elem in workSegments)
        {
          bool isDiscard = false;
          var copyList = new List<WireElement>();
          wireCreator.SearchWire(
            elem,
            e =>
            {
              // 処理済みのものは省略(EditorWireCreator内でも処理済みはスキップされるので重複)
              if (closed.Contains(e.Handle))
              {
                // 処理済み
                return false;
              }
              closed.Add(e.Handle); // 処理済み登録

              // Only numbered handles from the input cause a discard; other elements met in the
              // walk are collected for clearing whatever symbol they carry.
              if (numberedElemHandles.Contains(e.Handle))
              {
                // 既に処理対象として検出済みの線番付与済みのセグメントに接続。
                // ⇒クリア対象外とする
                isDiscard = true;
                // Returning false stops the walk past this element; everything already gathered
                // for this start is dropped because isDiscard is set.
                return false;
              }

              // 保持
              copyList.Add(e);
              return true;
            });
          if (isDiscard)
          {
            IJECommon.SystemManager.Instance.LOGGER.InfoFormat("配線の接続あり、線番クリア対象外 : start={0}", elem.Handle);
            // The unnumbered start joins the copy pass as a start, so its group receives the
            // number instead of being cleared.
            numberedElemHandles.Insert(0, elem.Handle);
          }
          else
          {
            IJECommon.SystemManager.Instance.LOGGER.InfoFormat(
              "配線情報クリア対象 : start={0}, count={1}",
              elem.Handle, copyList.Count());
            // Example: start S reaches A and B, and none of them is a numbered input handle, so S,
            // A and B are all queued for clearing.
            clearList.AddRange(copyList);
          }
        }

        if (!clearList.Any())
        {
          IJECommon.SystemManager.Instance.LOGGER.Info("配線情報クリア処理不要：配線情報有りのセグメントと接続のため");
          return true;
        }

        IJECommon.SystemManager.Instance.LOGGER.Info("配線情報クリア処理実行");
        foreach (var elem in clearList.ToList())
        {
          elem.SetWireNoSymbol(tran, db, null);
          // The cast result is dereferenced without a check, so every element reached here must be
          // a Symbol.
          var sym = elem as Symbol;
          sym.AppSave(tran, db);
          clearCount++;
        }
        IJECommon.SystemManager.Instance.LOGGER.InfoFormat("配線情報クリア処理終了 : count={0}", clearCount);
        return true;
      });

      // 残りのセグメントは配線情報のコピー
      if (numberedElemHandles.Any())
      {
        IJECommon.SystemManager.Instance.LOGGER.InfoFormat("配線情報更新処理 : 起点セグメント数={0}", numberedElemHandles.Count());
        // Runs in its own transactions after the clearing pass has committed, so its searches see
        // the cleared state.
        copyCount = InternalExecuteUpdate(doc, numberedElemHandles);
      }
      else
      {
        IJECommon.SystemManager.Instance.LOGGER.Info("配線情報更新処理不要");
      }

      IJECommon.SystemManager.Instance.LOGGER.InfoFormat("配線情報更新処理 -- END -- copyCount={0}, clearCount={1}", copyCount, clearCount);
      // Example: 3 cleared plus 5 copied gives 8; a copy pass that aborted returns -1, so the sum
      // is one less than the cleared count.
      return copyCount + clearCount;
    }
    #endregion

    #region --- 位置によるフィルタ非対応版 ---
    /// <summary>
    /// 線番情報更新
    /// </summary>
    /// <remarks>
    /// <para>同一の敷設・配線経路上の線番情報を一致させます。</para>
    /// </remarks>
    /// <param name="doc">CADドキュメント</param>
    /// <param name="handles">起点とする配線要素のハンドルリスト</param>
    /// <returns>線番情報コピー件数</returns>
    private int InternalExecuteUpdate(
      Document doc,
      IEnumerable<string> handles)
    {
      // 隣接する接続情報を取得
      var numberedWires = new HashSet<WireElement>();
      var neighbors = new HashSet<WireElement>();
      // Read-only pass that fills both sets; numberedWires holds elements whose stored symbol
      // handle is non-empty.
      SearchNeightbors(doc, handles, neighbors, numberedWires);
      IJECommon.SystemManager.Instance.LOGGER.DebugFormat("線番付与配線要素数 : count={0}", numberedWires.Count);
      IJECommon.SystemManager.Instance.LOGGER.DebugFormat("隣接配線要素数 : count={0}", neighbors.Count);
      // Returns without opening a write transaction, so nothing on the page changes.
      if (numberedWires.Count() == 0)
      {
        IJECommon.SystemManager.Instance.LOGGER.Info("線番情報無し、線番情報コピー実施せず");
        return 0; // 線番情報無し   
      }

      // Filled by SearchConnected; here it is only used for logging.
      var watariSymbols = new HashSet<WireElement>();
      var connectedElems = new HashSet<WireElement>();
      var cloneTargetElems = new HashSet<WireElement>();
      // 線番コピーシンボル情報を全作業図面から取得（削除対象選出に使う）
      var allCloneSymbols = new List<WireNoCloneSymbol>();
      // 隣接情報を元に、接続されている配線要素群のうち線番付き要素の一番上のものを参照元とする。

      WireElement refWire = SearchConnected(doc, numberedWires, neighbors, watariSymbols, connectedElems, cloneTargetElems, allCloneSymbols);
      // SearchConnected also adds to numberedWires the numbered elements it reaches, so the
      // removal check below covers the whole connected group.
      IJECommon.SystemManager.Instance.LOGGER.DebugFormat("渡りシンボル : count={0}", watariSymbols.Count);
      // 参照元線番を他の配線要素に辿っていく
      var count = -1;

      // count stays -1 when the reference symbol cannot be fetched, which tells an abort apart
      // from zero updates.
      WireNoSymbol refWireNoSymbol = null;
      // Removals must be chosen before the reassignment below; afterwards every connected element
      // holds the reference handle and GetRemoveWireNoSymbols would find nothing.
      PageTransactionManager.GetForCurrentPage(doc, _currentPage, _isSessionMode).ExecuteThrowOnError((tran, db, pageId) =>
      {

        // 削除対象
        var remove = GetRemoveWireNoSymbols(tran, db, refWire, numberedWires);

        refWireNoSymbol = refWire.GetWireNoSymbol(tran, db);
        if (refWireNoSymbol == null)
        {
          IJECommon.SystemManager.Instance.LOGGER.ErrorFormat("参照元線番シンボル取得失敗、処理中断: pageNodeId={0}, wireNoHandle={1}", pageId, refWire.GetWireNoSymbolHandle());
          // Returns true with nothing written, and count stays -1.
          return true;
        }

        IJECommon.SystemManager.Instance.LOGGER.InfoFormat("カレント図面配線情報更新: pageNodeId={0}", pageId);
        // 参照元線番シンボル情報をカレント図面内をたどって登録（後で配線連結部に線番コピーシンボルを付与する）
        count = UpdateWireInfoInCurrentPage(tran, db, refWireNoSymbol, connectedElems);

        // 不要な線番シンボル削除処理
        DeleteUnuseWireNoSymbols(tran, db, remove, allCloneSymbols);

        // 配線情報のコピー
        if (cloneTargetElems.Any())
        {
          // The current user coordinate system is passed through to the creation of the copy
          // symbols.
          var cs = doc.Editor.CurrentUserCoordinateSystem;
          AppendWireNoClones(tran, db, cs, refWireNoSymbol, cloneTargetElems);
        }
        return true;
      });
      return count;
    }

    private void SearchNeightbors(
      Document doc,
      IEnumerable<string> handles,
      ISet<WireElement> neighbors,
      ISet<WireElement> numberedWires)
    {
      IJECommon.SystemManager.Instance.LOGGER.InfoFormat("隣接配線要素探索 : handles={0}", handles.Count());
      var editor = doc.Editor;
      // Read-only pass; it only records elements and does not change them.
      PageTransactionManager.GetForCurrentPage(doc, _currentPage, _isSessionMode).ReadThrowOnError((tran, db, pageId) =>
      {
        var wireCreator = new EditorWireCreator(tran, db, editor, pageId, _filterValues);
        var fac = new PageObjectFactory(tran, db, pageId);
        var closed = new HashSet<string>();
        // Returns true only for start handles, so the walk expands from each start to its direct
        // neighbours and stops there. Example: with handles {S}, S linked to A and A linked to C,
        // S and A are recorded, but C is never reached.
        Func<WireElement, bool> action = elem =>
        {
          if (closed.Contains(elem.Handle))
          {
            IJECommon.SystemManager.Instance.LOGGER.DebugFormat("隣接配線要素探索：既に処理済み、スキップ : handle={0}", elem.Handle);
            return false;
          }
          closed.Add(elem.Handle);
          neighbors.Add(elem);

          var wireNoHandle = elem.GetWireNoSymbolHandle();

          if (!string.IsNullOrEmpty(wireNoHandle))
          {
            IJECommon.SystemManager.Instance.LOGGER.DebugFormat("隣接配線要素探索：配線番号有り : handle={0}, wireNoHandle={1}", elem.Handle, wireNoHandle);
            numberedWires.Add(elem);
          }

          // handles is an IEnumerable, so each Contains call scans it.
          if (handles.Contains(elem.Handle))
          {
            // 起点となる配線要素ならば、探索継続
            IJECommon.SystemManager.Instance.LOGGER.DebugFormat("隣接配線要素探索：起点セグメント、隣接探索継続 : handle={0}", elem.Handle);
            return true;
          }

          IJECommon.SystemManager.Instance.LOGGER.DebugFormat("隣接配線要素探索：隣接配線要素、探索終了 : handle={0}", elem.Handle);
          return false; // 隣接情報は検出したいだけなので、決して線番情報は継続探索しない
        };

        foreach (var handle in handles)
        {
          // Skips a start that an earlier start's walk already reached as a neighbour.
          if (closed.Contains(handle))
          {
            IJECommon.SystemManager.Instance.LOGGER.DebugFormat("起点となる配線情報処理済み、スキップ : handle={0}", handle);
            continue;
          }

          var elem = fac.GetWireElement(db.ToObjectId(handle));
          if (elem == null)
          {
            IJECommon.SystemManager.Instance.LOGGER.WarnFormat("起点となる配線要素取得失敗、スキップ : handle={0}", handle);
          }
          else
          {
            wireCreator.SearchWire(elem, action);
          }
        }
        return true;
      });
    }

    private WireElement SearchConnected(
      Document doc,
      ISet<WireElement> numberedWires,
      ISet<WireElement> neighbors,
      ISet<WireElement> watariSymbols,
      ISet<WireElement> connectedElems,
      ISet<WireElement> cloneTargetElems,
      List<WireNoCloneSymbol> allCloneSymbols)
    {
      // 線番情報付きの配線を並び順で前のもの
      var neighborsSorted = new List<WireElement>();
      // The caller has already returned when numberedWires is empty, so First below has an
      // element.
      neighborsSorted.AddRange(numberedWires);
      // Sorting by page order makes the first numbered element in that order the reference wire,
      // which is returned even if the pass below ends early.
      neighborsSorted.Sort((src, dst) => OrderInPageExt.CompareOrder(_order, src, dst, null));
      WireElement refWire = neighborsSorted.First();      // 非空は検証済み

      PageTransactionManager.GetForCurrentPage(doc, _currentPage, _isSessionMode).ReadThrowOnError((tran, db, pageId) =>
      {
        // 線番余剰シンボル検出処理用
        WireNoSymbol refWireNoSymbol = refWire.GetWireNoSymbol(tran, db);
        // When the reference symbol is missing, the walk is skipped and connectedElems stays
        // empty; the caller then fails the same fetch and aborts.
        if (refWireNoSymbol == null)
        {
          return true;
        }
        var closed = new HashSet<string>();

        // 線番コピーシンボル改名処理用
        var allCloneSymbolsEx = WireNoUtils.GetAllWireNoCloneSymbols(tran, db, doc.Editor);
        allCloneSymbols.AddRange(allCloneSymbolsEx);

        // Records every element reached, keeps the numbered ones and those with a signal code, and
        // walks past an element unless it already carries the reference symbol. Example: A (no
        // number) then B (reference symbol) then C: A is recorded and passed, B is recorded and
        // the walk stops there.
        Func<WireElement, bool> action = elem =>
        {
          if (closed.Contains(elem.Handle))
          {
            IJECommon.SystemManager.Instance.LOGGER.DebugFormat("接続配線情報処理済み（WireCreator中）、スキップ : handle={0}", elem.Handle);
            return false;
          }

          closed.Add(elem.Handle); // 処理済み
          connectedElems.Add(elem);

          var wireNoSymbolHandle = elem.GetWireNoSymbolHandle();

          // 線番コピー情報を保持
          if (!string.IsNullOrEmpty(wireNoSymbolHandle))
          {
            IJECommon.SystemManager.Instance.LOGGER.DebugFormat("接続配線情報、配線番号保持 : handle={0}", elem.Handle);
            numberedWires.Add(elem);
          }

          // 渡りシンボル情報を保持
          if (!string.IsNullOrEmpty(elem.GetSignalCode()))
          {
            watariSymbols.Add(elem);
          }

          // An element with no symbol handle compares unequal to the reference handle, so the walk
          // continues past it.
          var searchNext = refWireNoSymbol.Handle != wireNoSymbolHandle;
          IJECommon.SystemManager.Instance.LOGGER.DebugFormat("接続配線情報 : searchNext={0} handle={1}", searchNext, elem.Handle);

          return searchNext;
        };

        var editor = doc.Editor;
        var wireCreator = new EditorWireCreator(tran, db, editor, pageId, _filterValues);
        // Starts the connected walk from every element the neighbour pass found, skipping those
        // already reached.
        foreach (var elem in neighbors)
        {
          if (closed.Contains(elem.Handle))
          {
            IJECommon.SystemManager.Instance.LOGGER.DebugFormat("接続配線情報処理済み、スキップ : handle={0}", elem.Handle);
            continue;
          }

          wireCreator.SearchWire(elem, action);
          IJECommon.SystemManager.Instance.LOGGER.DebugFormat("接続セグメント数（積算） : count={0} (numbered={1})", connectedElems.Count, numberedWires.Count);
        }

        // 渡り線などで配線が分かれている場合のチェック
        if (!watariSymbols.Any())
        {
          // 分割配線が存在し得ないのでチェック省略
          return true;
        }
        IJECommon.SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル有り→分割配線チェック : count={0}", watariSymbols.Count);

        // 線番コピー済み情報
        var existsClones = WireNoUtils.SelectCloneSymbols(refWireNoSymbol.Handle, allCloneSymbolsEx, null) ?? Enumerable.Empty<WireNoCloneSymbol>();
        // Kept apart from closed, so the piece check walks again over elements the first walk
        // already visited.
        var closedElems = new HashSet<string>();
        foreach (var elem in connectedElems)
        {
          string startHandle = elem.Handle;
          // Skips elements already in a checked piece and the signal-code elements themselves, so
          // each piece is examined once.
          if (closedElems.Contains(startHandle) || watariSymbols.Any(w => w.Handle == startHandle))
          {
            IJECommon.SystemManager.Instance.LOGGER.DebugFormat("チェック不要、処理スキップ : handle={0}", startHandle);
            continue;
          }

          // どこかでぶつ切りになった配線を取得
          var separatedWire = new List<WireElement>();
          // Replaces the first callback: it gathers every element it reaches and stops at a
          // WatariSymbol after adding it, so each piece is bounded by those symbols.
          action = each =>
          {
            separatedWire.Add(each);
            closedElems.Add(each.Handle);

            if (each is WatariSymbol)
            {
              IJECommon.SystemManager.Instance.LOGGER.DebugFormat("渡りシンボルに接続、探索中断 : handle={0}", each.Handle);
              return false;
            }
            return true;
          };
          wireCreator.SearchWire(elem, action);

          // 線番付きで検出→Primaryセグメント有り
          if (separatedWire.Any(e => e is Segment && ((Segment)e).IsWireNoPrimary && e.GetWireNoSymbolHandle() == refWireNoSymbol.Handle))
          {
            // A piece that holds a primary segment carrying the reference number already shows the
            // number and needs no copy.
            IJECommon.SystemManager.Instance.LOGGER.InfoFormat("Primaryの線番を含む分離した配線、線番コピー不要 : count={0}", separatedWire.Count);
            continue;
          }

          // 既に線番コピー済みの場合
          if (separatedWire.Any(e => existsClones.Any(clone => clone.TargetSegmentHandle == e.Handle)))
          {
            // A piece with an existing copy symbol of the reference number is not given a second
            // one.
            IJECommon.SystemManager.Instance.LOGGER.InfoFormat("既に線番コピーシンボル付与済み、スキップ : count={0}", separatedWire.Count);
            continue; // 既に線番コピーシンボル有りの場合はスキップ
          }

          // 並び順で先頭のセグメントに線番コピーシンボルを付与
          separatedWire.Sort((src, dst) => OrderInPageExt.CompareOrder(_order, src, dst, null));
          // Non-segments are skipped; a piece with no segment gets no copy symbol.
          var cpTarget = separatedWire.FirstOrDefault(e => e is Segment);

          if (cpTarget != null)
          {
            IJECommon.SystemManager.Instance.LOGGER.InfoFormat("線番コピー対象 : handle={0} (count={1})", cpTarget.Handle, separatedWire.Count);
            cloneTargetElems.Add(cpTarget);
          }
        }
        return true;
      });
      return refWire;
    }

    /// <summary>
    /// Assigns the reference symbol to each given element that does not already hold it and returns
    /// how many changed. Example: 5 connected elements, 2 already holding it, give 3.
    /// </summary>
    private int UpdateWireInfoInCurrentPage(Transaction tran, Database db, WireNoSymbol wireNoSymbol, IEnumerable<WireElement> list)
    {
      var updateCount = 0;

      foreach (var elem in list)
      {
        // sym is used without a null check, so every element here must be a Symbol.
        var sym = elem as Symbol;
        if (wireNoSymbol.Handle == elem.GetWireNoSymbolHandle())
        {
          IJECommon.SystemManager.Instance.LOGGER.DebugFormat("同一の配線情報を保持済み、処理スキップ : handle={0}", sym.Handle);
          continue;
        }
        elem.SetWireNoSymbol(tran, db, wireNoSymbol);
        var seg = elem as Segment;
        if (seg != null)
        {
          // Copied numbers are marked non-primary, and GetRemoveWireNoSymbols only considers
          // primary segments, so copies are never chosen for deletion.
          seg.IsWireNoPrimary = false;
        }
        sym.AppSave(tran, db); // 保存して特段の不都合は発生しない
        IJECommon.SystemManager.Instance.LOGGER.InfoFormat("配線情報コピー : handle={0}, wireNo={1}", sym.Handle, wireNoSymbol.GetWireNo(null));
        updateCount++;
      }
      return updateCount;
    }

    private int AppendWireNoClones(Transaction tran, Database db, Matrix3d cs, WireNoSymbol refWireNoSymbol, IEnumerable<WireElement> cloneTargetElems)
    {
      int copyCount = 0;

      // 線番コピーシンボル情報を元に、複写シンボルを追加する
      var style = new StyleLineNumber(refWireNoSymbol.GetStyle());
      // The style is built from the reference symbol's style and only its Position is changed for
      // the copies.
      style.Position = 1;

      foreach (var elem in cloneTargetElems)
      {
        // コピー情報追加
        var seg = elem as Segment;
        // Targets come from the `e is Segment` selection in SearchConnected, so seg is non-null
        // here.
        var wireNoClone = WireNoCloneSymbol.CreateCloneSymbol(tran, db, cs, refWireNoSymbol, seg, style);
        // Each copy is placed at the midpoint of its target segment.
        wireNoClone.SetPosition(tran, db, seg.GetMidPoint());
        wireNoClone.AppSave(tran, db);
        copyCount++;
      }
      return copyCount;
    }

    private void DeleteUnuseWireNoSymbols(Transaction tran, Database db, IEnumerable<WireNoSymbol> delSymbols, IEnumerable<WireNoCloneSymbol> allCloneSymbols)
    {
      // Handles of the deleted symbols are kept so the second loop can match copy symbols by
      // source handle.
      var delWireNoHandles = new HashSet<string>();
      // 線番整理のため余剰線番シンボルを削除（オーナー解除・消去フラグ設定）
      // (新しくaddした線番シンボルだけで置き換えられるのであれば、それ以外は全て消去するのが一番良い)
      foreach (var sym in delSymbols)
      {
        IJECommon.SystemManager.Instance.LOGGER.InfoFormat("線番シンボル削除 : handle={0}, wireNo={1}", sym.Handle, sym.GetWireNo(null));
        delWireNoHandles.Add(sym.Handle);
        // Delete marks the symbol, and the AppSave after it stores that change in the transaction.
        sym.Delete();
        sym.AppSave(tran, db);
      }

      // 線番コピーシンボルが元シンボルを参照している場合、削除予定のシンボルかもしれないので
      // 識別できるよう線番コピーシンボルの方に「線番コピーシンボル削除フラグ」を設ける必要がある。
      // (親の知らない間に子が死んでいるみたいな状態)
      // ここでは線番情報を全く見ないようにするために２回のループでやる。
      if (allCloneSymbols == null || !allCloneSymbols.Any())
      {
        // Without copy symbols there is nothing more to remove.
        return;
      }

      // Copy symbols whose source is a symbol deleted above are deleted too, so no copy points at
      // a removed source.
      foreach (var removeTarget in allCloneSymbols.Where(sym => delWireNoHandles.Contains(sym.SourceWireNoHandle)))
      {
        IJECommon.SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボル削除 : handle={0}", removeTarget.Handle);
        removeTarget.Delete();
        removeTarget.AppSave(tran, db);
      }
    }

    /// <summary>
    /// Picks the symbols of numbered elements that differ from the reference and sit on primary
    /// segments. Example: reference R holds X, primary segment P holds Y, and non-primary Q holds
    /// Z, so only Y is returned.
    /// </summary>
    private IEnumerable<WireNoSymbol> GetRemoveWireNoSymbols(Transaction tran, Database db, WireElement refWire, IEnumerable<WireElement> numberedWires)
    {
      var retValue = new List<WireNoSymbol>();
      foreach (var elem in numberedWires)
      {
        // Skipping the reference itself depends on WireElement equality.
        if (elem.Equals(refWire))
        {
          IJECommon.SystemManager.Instance.LOGGER.DebugFormat("線番情報コピー元、処理スキップ : handle={0}", elem.Handle);
          continue; // 参照セグメントは処理対象外（引数で渡されたhandle）
        }

        // Elements already sharing the reference symbol are kept, because deleting it would remove
        // the number being propagated.
        if (refWire.GetWireNoSymbolHandle() == elem.GetWireNoSymbolHandle())
        {
          IJECommon.SystemManager.Instance.LOGGER.DebugFormat("コピー元と同一の線番情報、処理スキップ : handle={0}", elem.Handle);
          continue; // 同じ線番シンボル
        }

        var seg = elem as Segment;
        // Non-segments and non-primary segments only point at another symbol, so their symbols are
        // left in place.
        if (seg == null || !seg.IsWireNoPrimary)
        {
          IJECommon.SystemManager.Instance.LOGGER.DebugFormat("非セグメントあるいは非プライマリの線番情報、処理スキップ : handle={0}", elem.Handle);
          continue; // セグメント以外     
        }

        IJECommon.SystemManager.Instance.LOGGER.InfoFormat("削除が必要な線番シンボル : wireNoSymbolHandle={0} (wire={1})", elem.GetWireNoSymbolHandle(), elem.Handle);

        retValue.Add(seg.GetWireNoSymbol(tran, db));
      }
      return retValue;
    }
    #endregion
    #endregion
  }
}
