/*
 * Deletes the user's selection on the current page and keeps wire labels, shields, cabinets and
 * connected pages consistent with what is left. OnCommand reads the preselection or prompts for
 * one, then runs DeleteSymbol inside a page transaction. Afterwards it re-renders the labels of
 * the affected wires, refreshes jump references, refills wire information and evaluates the
 * tracker for other pages. DeleteSymbol sorts the targets by kind, moves or removes wire-number
 * symbols, erases cabinets and boards, rejoins wires around jump segments, trims shields, and
 * reassigns primary labels through UpdateWireInfos. It then deletes segments through
 * DeleteSegments, runs the symbol executors in reverse page order and erases the queued entities
 * last. The filterValues field is set in OnCommand before any of these helpers run, and they all
 * share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Cabinet;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using EVNETO.PageObject;
using EVNETO.Reactor;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command
{
  /// <summary>
  /// シンボルを削除するコマンドを提供します。
  /// </summary>
  public class CmdDelete : PageCommand
  {
    /// <summary>
    /// Lock-layer filter read from the database in OnCommand. It stays null until then and is
    /// passed to every EditorWireCreator, SegmentTrimTool, WireNodeRenderer and WireInfoUpdater
    /// this class builds.
    /// </summary>
    private IEnumerable<TypedValue> filterValues = null;

    /// <summary>
    /// 削除対象セグメントを更新対象セグメントに変更し、
    /// 更新対象配線群の配線情報を更新します。
    /// </summary>
    /// <param name="tr"></param>
    /// <param name="db"></param>
    /// <param name="ed"></param>
    /// <param name="delSegments"></param>
    /// <returns>更新対象配線群に渡りシンボルがあった場合は、渡りシンボルを返します。</returns>
    private IEnumerable<WireElement> UpdateWireInfos(Transaction tr, Database db, Editor ed
                                                     , IEnumerable<Segment> delSegments)
    {
      // Works in three passes. First it demotes each deleted segment that was primary and records
      // its label symbol. Next it collects the surviving wires that touch the deleted segments, in
      // page order. Last it walks each connected group once and decides whether the group's label
      // stays, moves to a new primary segment, or is cleared. delHandles keeps the group walk off
      // segments that are being deleted.
      var delHandles = new HashSet<string>();

      // Keyed by label symbol handle, so two deleted primaries of the same label collapse into one
      // entry; retentionStatus is built from these keys.
      Dictionary<string, WireNoSymbol> tmpPrimaryWireNoSymbols = new Dictionary<string, WireNoSymbol>();

      foreach(var seg in delSegments)
      {
        delHandles.Add(seg.Handle);
        if(!seg.IsWireNoPrimary)
          continue;

        var primaryWireNo = seg.GetWireNoSymbol(tr, db);
        if (primaryWireNo == null)
        {
          IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("プライマリのセグメントの線番シンボルがnull、スキップ : handle={0}", seg.Handle);
          continue;
        }

        // Two deleted segments that are primary for the same label symbol share one entry.
        tmpPrimaryWireNoSymbols[primaryWireNo.Handle] = primaryWireNo;
        // The deleted segment gives up its primary flag and is saved here, while its label is kept
        // in the dictionary so that a surviving segment can take over the role below.
        seg.IsWireNoPrimary = false;
        seg.AppSave(tr, db);
      }

      var creator = new EditorWireCreator(tr, db, ed, _pageInfo.Id.Id, this.filterValues);

      var touchedWires = new List<WireElement>();

      List<string> foundConnections = new List<string>();
      foreach(var seg in delSegments)
      {
        // Connections are gathered per deleted segment, so the list holds duplicates and the
        // deleted segments themselves. For example, with adjacent deleted segments A and B, A's
        // result contains B; Distinct and RemoveAll reduce the list to surviving handles only.
        foundConnections.AddRange(creator.GetConnection(db, seg.Handle, true));
      }
      foundConnections = foundConnections.Distinct().ToList();
      foundConnections.RemoveAll((h) => delSegments.Any(s => s.Handle == h));

      if(foundConnections.Any())
      {
        var factory = new PageObjectFactory(tr, db, _pageInfo.Id.Id);
        foreach(var h in foundConnections)
        {
          // Handles that no longer resolve to a wire element give null and are dropped.
          var w = factory.GetWireElement(DwgInfoUtils.ToObjectId(db, h));
          if(w != null)
          {
            // 接続探索で取得できた配線の再追加
            touchedWires.Add(w);
          }
        }
      }

      // Sorting by the page's number order decides which group is visited first for a label, and
      // therefore which segment inherits the primary role.
      var order = _pageInfo.StyleType.NumberOrder.ToEnum();
      touchedWires.Sort((src, dst) =>
      {
        return OrderInPageExt.CompareOrder(order, src, dst);
      });

      var untouchablePrimaryWires = new List<WireElement>();

      // 複数回考慮しなくてもいいように、最初に見つかったものを利用するためのリストを作る
      var retentionStatus = tmpPrimaryWireNoSymbols.ToDictionary(entry => entry.Key, entry => false);

      // 更新対象配線の更新処理
      var updatedWires = new HashSet<string>();
      foreach (var elem in touchedWires)
      {
        if (updatedWires.Contains(elem.Handle))
        {
          IJEApp.SystemManager.Instance.LOGGER.InfoFormat(
            "隣接配線要素：配線情報更新済み、処理スキップ : handle={0}", elem.Handle);
          continue;
        }

        // A wire with no label reference has nothing to keep, move or clear.
        var refWireNoHandle = elem.GetWireNoSymbolHandle();
        if (refWireNoHandle == null)
        {
          IJEApp.SystemManager.Instance.LOGGER.InfoFormat(
            "隣接配線要素：配線情報無し、処理スキップ : handle={0}", elem.Handle);

          continue;
        }

        var hasPrimary = false;
        var connectedWires = new List<WireElement>();
        // Callback for SearchWire. Each wire that is neither deleted nor already claimed is
        // recorded in updatedWires and connectedWires, and hasPrimary is set if it is a primary
        // segment. Deleted segments return false, unlike claimed ones.
        var searchTrace = new Func<WireElement, bool>((trace) =>
        {
          string traceHandle = trace.Handle;
          if (delHandles.Contains(traceHandle))
          {
            // 削除対象セグメントは隣接配線検索から除外
            return false;
          }

          if (updatedWires.Contains(traceHandle))
          {
            IJEApp.SystemManager.Instance.LOGGER.DebugFormat(
              "配線情報更新済みセグメント、スキップ : handle={0}", traceHandle);

            // 配線情報更新済みの場合は、展開しない
            return true;
          }

          updatedWires.Add(traceHandle);
          
          if(trace is Segment s && s.IsWireNoPrimary)
          {
            hasPrimary = true;
          }
          connectedWires.Add(trace);

          // A different label inside the same group is only logged; the group is still handled
          // under refWireNoHandle.
          if (trace.GetWireNoSymbolHandle() != refWireNoHandle)
          {
            IJEApp.SystemManager.Instance.LOGGER.WarnFormat(
              "連結した配線上で異なる線番ラベルを参照しています : wireNoHandle={0}-{1}",
              refWireNoHandle, trace.GetWireNoSymbolHandle());
          }
          return true;
        });

        creator.SearchWire(elem, searchTrace);

        // The group still has its primary, so its label is kept unchanged. The indexer assignment
        // adds the key if this label was not among the lost primaries.
        if (hasPrimary)
        {
          IJEApp.SystemManager.Instance.LOGGER.InfoFormat(
            "プライマリの線番を持つ配線、更新処理不要 : count={0}", connectedWires.Count);

          retentionStatus[refWireNoHandle] = true;

          continue;
        }

        // もしプライマリセグメントを失ってて、プライマリセグメントが見つかったら、プライマリセグメントに切り替える
        if (tmpPrimaryWireNoSymbols.ContainsKey(refWireNoHandle) && !retentionStatus[refWireNoHandle])
        {
          // 最初に見つけた配線に新しいプライマリを据え置く
          bool hasNewPrimary = false;
          // Only Segment instances carry the primary flag; a group without any segment falls
          // through to clearing.
          foreach (var wire in connectedWires)
          {
            if (wire is Segment segment)
            {
              IJEApp.SystemManager.Instance.LOGGER.InfoFormat(
                "プライマリ線番配線移行 : wireNoHandle={0}, segmentHandle={1}", refWireNoHandle, segment.Handle);

              segment.IsWireNoPrimary = true;
              segment.AppSave(tr, db);
              retentionStatus[refWireNoHandle] = true;
              hasNewPrimary = true;

              break;
            }
          }
          if (hasNewPrimary) continue;
        }

        // プライマリはいないので、線番情報消去
        int cnt = 0;
        // Each wire in the group loses its label reference and is saved; wires that have a signal
        // code are also collected into the returned list.
        foreach (var wire in connectedWires)
        {
          wire.SetWireNoSymbol(tr, db, null);

          // symbolで固定
          var symbol = wire as Common.Symbol.Symbol;
          symbol.AppSave(tr, db);

          ++cnt;

          if (!string.IsNullOrEmpty(wire.GetSignalCode()))
          {
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("線番情報クリア対象渡りシンボル : handle={0}, signalCode={1}"
              , wire.Handle, wire.GetSignalCode());
            untouchablePrimaryWires.Add(wire);
          }
        }
        IJEApp.SystemManager.Instance.LOGGER.InfoFormat("線番情報クリア: count={0}", cnt);
      }

      return untouchablePrimaryWires;
    }

    /// <summary>
    /// For each selected label symbol that has clones, it builds a replacement from the first
    /// clone, repoints every clone to it, and moves wire references from the old symbol to the new
    /// one. It queues the old symbol and the representative clone for erasure. Labels without
    /// clones remain in aryWireNoDel for ordinary deletion. Returns false, leaving the lists
    /// untouched, when the drawing has no clones at all.
    /// </summary>
    private bool CheckAndReplaceWireNoForSegments(Transaction tr, Database db, Editor ed
      , List<WireNoSymbol> aryWireNoDel
      , List<WireNoCloneSymbol> aryWireNoCloneDel
      , List<Entity> aryEntity)
    {
      IJEApp.SystemManager.Instance.LOGGER.Debug("セグメントに対する線番シンボル付け替えチェック処理 - START");

      var aryWireNoCloneAll = WireNoUtils.GetAllWireNoCloneSymbols(tr, db, ed);
      if (!aryWireNoCloneAll.Any())
      {
        IJEApp.SystemManager.Instance.LOGGER.Debug("セグメントに対する線番シンボル付け替えチェック処理 - 不要、中断");
        return false;
      }

      var aryWireNoDelRetension = new List<WireNoSymbol>();

      // 配線に配置された線番シンボルの移し替え
      foreach (var wireNoDel in aryWireNoDel)
      {
        var selectedCloneWireNos = WireNoUtils.SelectCloneSymbols(wireNoDel.Handle
                                                                  , aryWireNoCloneAll, aryWireNoCloneDel);

        // A null or empty selection means there is nothing to move onto, so the label is retained
        // in the list for later deletion.
        if (selectedCloneWireNos == null || !selectedCloneWireNos.Any())
        {
          aryWireNoDelRetension.Add(wireNoDel);
          continue;
        }

        IJEApp.SystemManager.Instance.LOGGER.DebugFormat(
          "線番コピーシンボル有り、線番シンボル移行実行 : numOfClones={0}"
          , selectedCloneWireNos.Count());

        //全クローンに共通のパラメータをつかって、新規作成。
        var representativeClone = selectedCloneWireNos.First();
        // The new label is created in the current user coordinate system from the representative
        // clone and the symbol being replaced.
        var wireNo = representativeClone.CreateWireNoSymbolFromClone(
          tr, db, ed.CurrentUserCoordinateSystem, wireNoDel);

        IJEApp.SystemManager.Instance.LOGGER.InfoFormat("線番シンボル移行 : handle={0} => {1} (pos={2})"
          , wireNoDel.Handle, wireNo.Handle, wireNo.GetPosition());

        //削除対象の線番シンボルに貼り付いていた線番クローンシンボルを、新規作成した線番シンボルに張り付け変える
        foreach (var clone in selectedCloneWireNos)
        {
          clone.SourceWireNoHandle = wireNo.Handle;
          clone.AppSave(tr, db);
        }
        //配線要素をつかって、線番切り替え
        var replaceCount = WireNoUtils.ReplaceWireNoForWireElements(
          tr, db, _pageInfo.Id.Id, ed, wireNoDel, wireNo, representativeClone.TargetSegmentHandle);
        IJEApp.SystemManager.Instance.LOGGER.InfoFormat(
          "セグメントに対する線番シンボル付け替え : count={0}", replaceCount);

        // Queued only; DeleteSymbol erases aryEntity after all executors have run.
        aryEntity.Add(wireNoDel.GetBlockReference(tr, db));
        aryEntity.Add(representativeClone.GetBlockReference(tr, db));
      }

      // Rewrites the caller's list in place, so DeleteSymbol's later deletion step sees only
      // labels that had no clones.
      aryWireNoDel.Clear();
      aryWireNoDel.AddRange(aryWireNoDelRetension);

      return true;
    }

    private bool DeleteSymbol(Transaction tr, Database db, Editor ed, ObjectId[] targets
      , ref IEnumerable<string> resultSegmentHandles)
    {
      // Returns false at the first failing step. resultSegmentHandles is assigned only after the
      // symbol executors have run.
      IJEApp.SystemManager.Instance.LOGGER.Info("Start");

      var reactor = IJEPageObjectManager.Instance.GetReactor(db);
      long pageNodeId = _pageInfo.Id.Id;

      // Cabinet and board ids are checked first, so a selected cabinet or board never goes through
      // the symbol factory.
      var cabinetIDs = reactor.GetCabinetShapes(true);
      var boardIDs = reactor.GetInnerBoards(true);

      var arySegment = new List<Segment>();           //セグメント
      var aryExecutor = new List<DeleteExecutor>();  //削除対象
      var aryWireNoDel = new List<WireNoSymbol>();              //線番シンボル (線番シンボルを直接削除する場合もあるので)
      var aryWireNoCloneDel = new List<WireNoCloneSymbol>();      //線番クローンシンボル
      var aryEntity = new List<Entity>();             //その他

      var aryCircuitSBC = new List<CircuitSymbol>();

      var factory = new PageObjectFactory(tr, db, _pageInfo.Id.Id);
      SegmentTrimTool trimer = new SegmentTrimTool(filterValues);

      var delCabinetIds = new List<ObjectId>();
      var delBoardIds = new List<ObjectId>();

      // The first matching category wins, in this order: cabinet, board, page symbol, segment,
      // label, clone, location symbol, then any other entity. Page symbols that are neither
      // circuit nor device symbols are skipped and not queued for erasure.
      foreach (var id in targets)
      {
        if (cabinetIDs.Contains(id))
        {
          delCabinetIds.Add(id);
          continue;
        }

        if (boardIDs.Contains(id))
        {
          delBoardIds.Add(id);
          continue;
        }

        var symbol = factory.GetPageSymbol(id);
        if (null != symbol)
        {
          if (symbol is CircuitSymbol bs1)
          {
            aryExecutor.Add(new CircuitSymbolDeleteExecutor(bs1, _pageInfo, trimer));

            // 接点表有りなら、接点表コネクションも削除
            if (bs1.HasContactTable())
            {
              // A circuit symbol's contact table entity is queued so that it is erased together
              // with the symbol.
              ContactTableSymbol cts = ContactTableSymbol.GetSymbol(tr, db, bs1.TableHandle);
              if (cts != null)
              {
                var id1 = cts.GetObjectID(db);
                var s = tr.GetObject(id1, OpenMode.ForRead) as Entity;
                if (s != null)
                {
                  aryEntity.Add(s);
                }
              }
            }
              
            continue;
          }

          if (symbol is DeviceSymbol bs2)
          {
            aryExecutor.Add(new DeviceSymbolDeleteExecutor(bs2, trimer));
            continue;
          }

          continue;
        }

        // Wire elements that are not Segment instances fall through to the label checks below.
        var seg = factory.GetWireElement(id) as Segment;
        if (seg != null)
        {
          arySegment.Add(seg);
          continue;
        }

        //線番
        var wireNoSymbol = new WireNoSymbol(id);
        // A successful AppLoad is the test that the id is a label symbol; a clone or location
        // symbol is tested the same way below.
        if (wireNoSymbol.AppLoad(tr, db))
        {
          aryWireNoDel.Add(wireNoSymbol);
          continue;
        }

        //線番コピーシンボル
        var wireNoCloneSymbol = new WireNoCloneSymbol(id);
        if (wireNoCloneSymbol.AppLoad(tr, db))
        {
          aryWireNoCloneDel.Add(wireNoCloneSymbol);
          continue;
        }


        // サーチタグシンボル
        var locSymbol = new LocationSymbol(id);
        if (locSymbol.AppLoad(tr, db))
        {
          var factorySearchTag = new LocationFactory();
          // Related boundary symbols are gathered here and get executors at 428; the location
          // entity itself is erased with the others at the end.
          factorySearchTag.ChangeSymbolFromLocationDelete(tr, db,
                                                          _pageInfo.Id.Id, locSymbol,
                                                          _pageInfo.Location);

          // ジャンパがあれば、削除する。
          var relateCircuitSymbols =
            locSymbol.GetRelatedBoundarySymbols(tr, db, ed, _pageInfo.Id.Id);
          if (relateCircuitSymbols != null)
          {
            aryCircuitSBC.AddRange(relateCircuitSymbols);
          }

          var tmpSt = tr.GetObject(id, OpenMode.ForRead) as Entity;
          if (tmpSt != null)
          {
            aryEntity.Add(tmpSt);
          }

          continue;
        }

        //ここでは削除しない
        var ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
        if (ent != null)
        {
          aryEntity.Add(ent);
        }
      }

      if (aryWireNoCloneDel.Any())
      {
        // Clone block references are queued before CheckAndReplaceWireNoForSegments, which also
        // receives aryWireNoCloneDel.
        aryEntity.AddRange(aryWireNoCloneDel.Select(clone => clone.GetBlockReference(tr, db)));
      }

      // 配線に配置されていない、単独で置かれた線番シンボルの削除
      if (aryWireNoDel.Any())
      {
        // Afterwards aryWireNoDel holds only labels with no clone to move onto; they are deleted
        // after the executors.
        CheckAndReplaceWireNoForSegments(tr, db, ed,
                                         aryWireNoDel, aryWireNoCloneDel,
                                         aryEntity);
      }

      // 閉回路記号があれば、削除する。
      if(aryCircuitSBC.Any())
      {
        foreach(var boundarySymbol in aryCircuitSBC)
        {
          // A boundary symbol that was also selected directly already has an executor, so it is
          // not added twice.
          if(!aryExecutor.Any(ex => ex.symbol.Handle == boundarySymbol.Handle))
            aryExecutor.Add(new CircuitSymbolDeleteExecutor(boundarySymbol, _pageInfo, trimer));
        }
      }

      //キャビネット、インナーボード削除処理
      if (delCabinetIds.Any() || delBoardIds.Any())
      {
        // Inner boards come from this page's cabinets plus the boards of the dummy cabinet that
        // belong to this page.
        var mgr = CabinetManager.GetManager(reactor.ProjectDBPath, true);
        var targetCabinets = mgr.CabinetShapes.Where(x => x.PageNodeId == pageNodeId);
        var targetInners = targetCabinets.SelectMany(x => x);
        var dummyCabinet = mgr.CabinetShapes.FirstOrDefault(x => x.IsDummy);

        if (dummyCabinet != null)
        {
          targetInners = targetInners.Union(dummyCabinet.Where(bd => bd.PageNodeId == pageNodeId));
        }

        //削除対象
        var delCabinets = targetCabinets.Where(x => delCabinetIds.Contains(DwgInfoUtils.ToObjectId(db, x.Handle))).ToList();
        var delInners = targetInners.Where(x => delBoardIds.Contains(DwgInfoUtils.ToObjectId(db, x.Handle))).ToList();

        //キャビネットに依存しているものは削除できないので、除外する
        //特I形キャビネットに内在する特I形盤を単体で削除対象にしてしまった場合、NPEになるのを防ぐための除外対象
        delInners.RemoveAll(x => delCabinets.Any(c => c.Contains(x)));
        delInners.ForEach(x => CmdCabinet.EraseBoard(x, db));
        delCabinets.ForEach(x => CmdCabinet.EraseCabinet(x, db));
      }

      // 削除対象にジャンプ記号があった場合、接続する配線群を削除対象として取り直し、ジャンプ記号の前後の配線をつなぎ直す
      {
        // Runs only when a jump segment is selected. Each other selected segment is expanded to
        // its connected group, skipping segments already covered, and jumps inside those groups go
        // with their group. For each remaining jump, the to-segment takes the from-segment's start
        // point and primary flag. Segments ending at the from-segment are repointed to the
        // to-segment, and the jump and the from-segment are marked deleted.
        EditorWireCreator creator = new EditorWireCreator(tr, db, ed,
                                                          _pageInfo.Id.Id, this.filterValues);

        List<List<Segment>> segmentDups = new List<List<Segment>>();

        // ジャンプ記号
        var jumpSegments = arySegment.Where(s => s.IsJumpSegment).ToList();
        if (jumpSegments.Any())
        {
          arySegment.RemoveAll(s => jumpSegments.Contains(s));
          foreach (var seg in arySegment)
          {
            if (!segmentDups.SelectMany(x => x).Any(s => s.Handle == seg.Handle))
            {
              segmentDups.Add(CmdJumpSymbol.GetConnectedWires(seg, creator));
            }
          }
                  
          arySegment = segmentDups.SelectMany(x => x).ToList();
          jumpSegments.RemoveAll(j => arySegment.Contains(j));
          foreach (Segment j in jumpSegments)
          {
            j.AppLoad(tr, db);
            Segment jsFrom = j.GetFromSegment(tr, db);
            Segment jsTo = j.GetToSegment(tr, db);
            if (jsFrom != null && jsTo != null)
            {
              if (jsFrom.IsWireNoPrimary)
              {
                jsTo.IsWireNoPrimary = true;
              }
              jsTo.SetPoints(tr, db, jsFrom.GetFromPoint());
              jsTo.AppSave(tr, db);
                      
              // Scans every segment arc in the drawing, not only those of the selection.
              var ofFilter = new SelectionFilter(new[]
              {
                //セグメントに限定
                new TypedValue((int)DxfCode.Start, RXObject.GetClass(typeof(Arc)).DxfName),
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, nameof(Segment))
              });
                      
              var result = ed.SelectAll(ofFilter);
              if (result.Status == PromptStatus.OK)
              {
                // 始点を配置済みのセグメントの終点が、削除対象のジャンプ記号であったら、ジャンプ記号のエンドポイントに登録する
                foreach (var jsSegmentID in result.Value.GetObjectIds())
                {
                  if (jsSegmentID == j.GetObjectID(db)) continue; //削除対象のジャンプ記号自身は対象外
                              
                  var s = new Segment(jsSegmentID, jsTo.PageNodeId);
                  // The segment is saved only when it ended at the from-segment and SetToSegment
                  // accepted jsTo.
                  if (s.AppLoad(tr, db) && s.GetToHandle() == jsFrom.Handle && s.SetToSegment(jsTo))
                  {
                    s.AppSave(tr, db);
                  }
                }
              }

              // If the from-segment was part of a deleted group, the to-segment replacing it is
              // deleted too.
              if (arySegment.Any(s => s.Handle == jsFrom.Handle))
              {
                arySegment.Add(jsTo);
              }
              // The jump and the from-segment are marked deleted and saved here; they are not
              // added to arySegment.
              j.Delete();
              j.AppSave(tr, db);

              jsFrom.Delete();
              jsFrom.AppSave(tr, db);
            }
          }

          // Reload so that the following steps see the saved state.
          arySegment.ForEach(s => s.AppLoad(tr, db));
                  
        }
      }

      // シールド図形、線群の更新
      if (arySegment.Any())
      {
        var reactorPage = IJEPageObjectManager.Instance.GetReactor(db);

        // Deleted segment handles are removed from each shield. A shield left with no wires is
        // erased; otherwise it is rebuilt from the remaining handles and saved under the same id.
        foreach (var shieldID in reactorPage.GetShields(true))
        {
          var shield = Shield.LoadFrom(pageNodeId, shieldID);
          if (shield == null) continue;

          var wireHandles = shield.WireHandles.ToList();

          wireHandles.RemoveAll(w => arySegment.Any(s => s.Handle == w));

          if (wireHandles.Count() != shield.WireHandles.Count())
          {
            //セグメント数増減したら、シールドを見た目を更新
            if (!wireHandles.Any())
            {
              //全セグメント削除されたら、シールド図形を削除
              var dbObj = tr.GetObject(shieldID, OpenMode.ForWrite);
              dbObj.Erase();
            }
            else
            {
              //外周長さの変更
              var reShield = new Shield(shieldID, pageNodeId, wireHandles);
              reShield.SaveTo(shieldID);
            }
          }
        }
      }

      // 配線情報の更新
      UpdateWireInfos(tr, db, ed, arySegment);

      // セグメント、シンボルの削除
      List<DeleteExecutor> segmentExecutors = arySegment.Select<Segment, DeleteExecutor>(
        seg => new SegmentDeleteExecutor(seg, trimer)).ToList();

      // Segments are deleted before any symbol executor runs; a failure aborts the whole deletion.
      if (!this.DeleteSegments(tr, db, ed, segmentExecutors))
      {
        IJEApp.SystemManager.Instance.LOGGER.Fatal("セグメント削除失敗");
        return false;
      }

      var orderEnum = _pageInfo.StyleType.NumberOrder.ToEnum();
      // Reverse page order: positions ordered A < B < C execute as C, B, A.
      aryExecutor.Sort((src, dst) =>
      {
        int ret = OrderInPageExt.CompareOrder(orderEnum, src.GetSortPosition(), dst.GetSortPosition());
        return ret * -1;
      });

      // 更新対象配線群、渡りシンボルを削除する
      var untouchedDeleteLines = new Dictionary<string, WireElement>();

      // Each executor sees the wire elements modified by earlier executors through the live Values
      // view. Its own modifications are then stored by handle, so a later executor's element
      // replaces an earlier one with the same handle.
      foreach (var exe in aryExecutor)
      {
        exe.UncommitedWireElements = untouchedDeleteLines.Values;
        if (!exe.Execute(tr, db, ed))
        {
          IJEApp.SystemManager.Instance.LOGGER.Fatal("シンボル削除失敗");
          return false;
        }

        if (exe.ModifiedWireElements != null)
        {
          foreach (var elem in exe.ModifiedWireElements)
          {
            untouchedDeleteLines[elem.Handle] = elem;
          }
        }
      }

      // The result handles are in page order and drive re-rendering and wire-info refill in
      // OnCommand.
      var elements = untouchedDeleteLines.Values.ToList();
      elements.Sort((src, dst) =>
      {
        return OrderInPageExt.CompareOrder(orderEnum, src, dst);
      });
      resultSegmentHandles = elements.Select(elem => elem.Handle);

      // 孤立した線番シンボルの削除
      if (!MoveExecutor.DeleteWireNoSymbol(tr, db, ed
        , aryWireNoDel, new HashSet<string>()))
      {
        IJEApp.SystemManager.Instance.LOGGER.Fatal("線番削除失敗");
        return false;
      }

      // Queued entities were opened for read, so UpgradeOpen is needed before Erase. They go last,
      // after the executors and label deletion.
      foreach (var ent in aryEntity)
      {
        ent.UpgradeOpen();
        ent.Erase();
      }

      IJEApp.SystemManager.Instance.LOGGER.Info("End true");

      return true;
    }

    private bool DeleteSegments(Transaction tr, Database db, Editor ed, List<DeleteExecutor> aryExecutor)
    {
      // Jump segments run first; OrderBy keeps the original order within each key. Each executor
      // receives, in _margeSegment, the segments updated by the previous one. After it runs, those
      // segments are reloaded and dropped if they fail to load or are now deleted, and this
      // executor's _updateSegment list is added for the next one.
      var updatedSegments = new HashSet<Segment>();
      var orderdExecutors = aryExecutor.OrderBy(x=>(x.symbol as Segment).IsJumpSegment ? 0 : 1);
      foreach (SegmentDeleteExecutor exe in orderdExecutors)
      {
        if (exe == null) continue;

        // 削除したくないセグメントを引き渡す
        exe._margeSegment.AddRange(updatedSegments.ToArray());

        if (!exe.Execute(tr, db, ed))
        {
          IJEApp.SystemManager.Instance.LOGGER.Fatal("セグメント削除失敗");
          return false;
        }

        // 直前のExecuteの変更を受けた配線群を
        // 直前のExecuteの変更の直前の状態に復調する
        var loadUpdateSegs = new List<Segment>();
        foreach (var seg in updatedSegments)
        {
          if (seg.AppLoad(tr, db))
          {
            if (seg.IsDeleted == false)
            {
              loadUpdateSegs.Add(seg);
            }
          }
        }
        updatedSegments.Clear();

        foreach (var loadSeg in loadUpdateSegs)
        {
          updatedSegments.Add(loadSeg);
        }

        // 直前のExecuteの変更を受けた配線群を、次のExecuteの対象に含める
        foreach (var updateSeg in exe._updateSegment)
        {
          updatedSegments.Add(updateSeg);
        }
      }

      return true;
    }

    private void DefaultDelete()
    {
      // Fallback path: any preselected objects are erased in their own transaction, and the host
      // ERASE command is queued in every case.
      var doc = Application.DocumentManager.MdiActiveDocument;
      Editor ed = doc.Editor;

      PromptSelectionResult res = ed.SelectImplied();
      if (PromptStatus.OK == res.Status)
      {
        // 選択状態を解除
        ed.SetImpliedSelection(new ObjectId[] { });

        var ids = res.Value.GetObjectIds();
        if (ids != null && ids.Any())
        {
          using (var tr = doc.Database.TransactionManager.StartTransaction())
          {
            foreach (var id in ids)
            {
              var o = tr.GetObject(id, OpenMode.ForWrite);
              o.Erase();
            }

            tr.Commit();
          }
        }
      }

      doc.SendStringToExecute(".ERASE ", true, false, true);
    }

    /// <summary>
    /// 削除コマンド
    /// 選択があった場合そのまま
    /// 選択がなかった場合突入して、選択状態にする。
    /// </summary>
    [CommandMethod("IJE", "SymbolDelete", CommandFlags.UsePickSet)]
    public override void OnCommand()
    {
      // Created once the page is known and disposed in finally, whatever path the command takes.
      UCSReseter ucsReseter = null;
      try
      {
        // Without Init or a current page, the plain erase runs; finally still calls Exit.
        if (!Init())
        {
          DefaultDelete();
          return;
        }

        _pageInfo = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentPage();
        if (_pageInfo == null)
        {
          DefaultDelete();
          return;
        }

        var document = Application.DocumentManager.MdiActiveDocument;
        Editor ed = document.Editor;

        ucsReseter = new UCSReseter(ed);

        // Obtained before anything is deleted and evaluated at the end; a non-null result lists
        // the pages handed to ConnectedPageUpdater.
        WatariSymbolTracker tracker = WatariSymbolTracker.GetTracker(document, _pageInfo);

        this.filterValues = document.Database.GetLockLayersFilterString();

        PromptSelectionResult res = ed.SelectImplied();
        // An Error status is treated as having no preselection, and the user is prompted.
        // Otherwise the preselection is used and cleared. A cancelled prompt skips deletion, but
        // the tracker is still evaluated.
        if (PromptStatus.Error == res.Status)
        {
          //選択前の場合は、選択を促す
          var selOption = new PromptSelectionOptions();
          selOption.MessageForAdding = "\nシンボルまたは配線の選択:";
          res = ed.GetSelection(selOption);
        }
        else
        {
          ed.SetImpliedSelection(new ObjectId[] { });
        }

        if (PromptStatus.OK == res.Status)
        {
          IEnumerable<string> resultSegmentHandles = null;

          CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
          {
            // Only ids returned by GetLockLayerObjectIDs become deletion targets.
            var targets = DwgInfoUtils.GetLockLayerObjectIDs(tran, res.Value.GetObjectIds());
            var result = this.DeleteSymbol(tran, db, ed, targets, ref resultSegmentHandles);

            if (!result)
            {
              Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。", "削除");
              return false;
            }

            return true;
          });

          // 線番ラベル、オブジェクト削除しないと再描画されてしまう
          if (resultSegmentHandles != null)
          {
            // Runs only when DeleteSymbol assigned the result handles.
            WireNodeRenderer renderer = new WireNodeRenderer(_pageInfo, this.filterValues, false);
            renderer.RenderNodes(document, resultSegmentHandles);

            renderer.RefreshNodesInPage(document);
          }

          // ジャンプ記号の参照ハンドル更新
          CmdJumpSymbol.RefreshReferenceHandle(_pageInfo.Id.Id, document);

          if (resultSegmentHandles != null && resultSegmentHandles.Any())
          {
            WireInfoUpdater updater
                            = new WireInfoUpdater(_pageInfo, this.filterValues);
            // Fill or clear runs first, then a separate transaction removes the label symbols left
            // without a primary.
            updater.ExecuteFillOrClear(document, resultSegmentHandles, false);

            // プライマリがなくなったら、孤立したシンボルを削除する
            CurrentPageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
            {
              MoveExecutor.DeleteWireNoSymbol(tran, db, ed);
              return true;
            });
          }
        }

        // Evaluated even when no selection was made.
        var refCablePages = tracker.Evaluate();
        if (refCablePages != null)
        {
          IJEApp.SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");

          ConnectedPageUpdater.ExecuteCommand(document, null, refCablePages);
        }
      }
      catch (System.Exception ex)
      {
        // Any exception is logged and shown to the user; finally still disposes the reseter and
        // calls Exit.
        IJEApp.SystemManager.Instance.LOGGER.Fatal("削除", ex);
        Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}"
          , "削除", ex.Message);
      }
      finally
      {
        if (ucsReseter != null)
          ucsReseter.Dispose();

        Exit();
      }
    }
  }
}
