/*
 * Copies wire-number symbols between pages that are joined by watari symbols sharing a signal
 * code. A caller passes handles of watari symbols on the current page to ExecuteCommand, which
 * encodes them as U/F option groups and queues the UpdateConnectedPages command; on the command
 * side GetUpdater decodes that string and turns the matching symbols into WireUpdateInfo entries,
 * returning null when none match. UpdateConnectedPages then crawls each entry's whole wire and
 * stops with WarnMessage when a confirmed (kakutei) wire number would be overwritten. Otherwise it
 * sorts the entries into those that pull a wire number into the current page and those that push
 * the current page's number to every other page the wire reaches. Both directions use
 * CreateAndAppendWireNo, or DeleteAndResetWireNo when there is no number to copy. The two entry
 * lists are instance state that SearchConnectedWires replaces, so it has to run before any page is
 * changed.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using EVNETO.PageObject;
using EVNETO.ProjectObject;

namespace EVNETO.Common.Page
{
  /// <summary>
  /// Instances are created only through GetUpdater because the constructor is private.
  /// </summary>
  public class ConnectedPageUpdater {

    /// <summary>
    /// Option tags that start each group of the command argument: U for normal update handles, F
    /// for forced update handles, and N when neither list has a handle. Example: normal handles a
    /// and b with forced handle c give "U,a,b;F,c".
    /// </summary>
    const string OptUpdateHandles = "U";
    const string OptForceUpdateHandles = "F";
    const string OptNone = "N";
    /// <summary>
    /// Message handed back to the caller when a confirmed wire number blocks the update.
    /// SearchConnectedWires sets it in both of its blocking cases.
    /// </summary>
    const string WarnMessage = "着側の線番が確定線番です。\n発側の線番で着側の線番を更新できません。";

    /// <summary>
    /// Current document and page, work database path and current user coordinate system, all
    /// captured once in the constructor. The coordinate system is passed when main wire-number
    /// symbols are created, while copy symbols use the identity matrix.
    /// </summary>
    readonly Document currentDoc;
    readonly PageNode currentPage;
    readonly Matrix3d coordinateSpace;
    readonly string currentWorkDbPath;

    /// <summary>
    /// Entries keyed in effect by signal code, for normal and forced updates. GetUpdater fills them
    /// with symbol and wire-number data only. SearchConnectedWires replaces each list with a
    /// filtered one whose entries also carry Wire and DirectConnectedElements, which every later
    /// step reads.
    /// </summary>
    IEnumerable<WireUpdateInfo> updateWireInfos;
    IEnumerable<WireUpdateInfo> forceUpdateWireInfos;

    #region 呼出処理

    /// <summary>
    /// Update配線情報取得＋他図面更新コマンド実行
    /// </summary>
    /// <param name="updateHandles"></param>
    /// <param name="forceUpdateHandles"></param>
    public static void ExecuteCommand(Document doc, IEnumerable<string> updateHandles, IEnumerable<string> forceUpdateHandles = null)
    {
      // The argument follows the command name after a space, and the queued string ends with a
      // space; ParseArgument reads the same format back on the command side.
      var arg = ToArgument(updateHandles, forceUpdateHandles);
      var command = string.Format("{0} {1} ", "UpdateConnectedPages", arg);
      SystemManager.Instance.LOGGER.InfoFormat("COMMAND : {0}", command);
      doc.SendStringToExecute(command, true, false, false);
    }

    /// <summary>
    /// Null and empty lists are left out, and the normal group comes before the forced one. If both
    /// lists are empty the result is the single tag N. Handles are joined as given, so the format
    /// holds only while handles contain no comma or semicolon.
    /// </summary>
    static string ToArgument(IEnumerable<string> updateHandles, IEnumerable<string> forceUpdateHandles)
    {
      var args = new List<string>();
      if (updateHandles != null && updateHandles.Any()) {
        args.Add(string.Format("{0},{1}", OptUpdateHandles, string.Join(",", updateHandles)));
      }
      if (forceUpdateHandles != null && forceUpdateHandles.Any()) {
        args.Add(string.Format("{0},{1}", OptForceUpdateHandles, string.Join(",", forceUpdateHandles)));
      }
      // Example: no normal handles and forced handles x and y give "F,x,y"; two empty lists give
      // "N".
      if (!args.Any()) { return OptNone; }
      return string.Join(";", args);
    }

    /// <summary>
    /// Splits the argument on semicolons into groups and each group on commas; the first field is
    /// the tag and the rest are handles. Example: "U,1A,2B;F,3C" gives U → [1A, 2B] and F → [3C]. A
    /// group with an unknown tag is logged and skipped. This includes the lone N written by
    /// ToArgument, so that input yields an empty map.
    /// </summary>
    static IDictionary<string, IEnumerable<string>> ParseArgument(string arg)
    {
      var argMap = new Dictionary<string, IEnumerable<string>>();
      // Null, empty or blank input gives an empty map, which GetUpdater treats like two empty
      // handle lists.
      if (string.IsNullOrWhiteSpace(arg)) { return argMap; }

      var splitedArgs = arg.Split(new char[] { ';' });
      if (splitedArgs.Length == 0) { return argMap; }

      foreach (var ar in splitedArgs) {
        var splitedOpt = ar.Split(new char[] { ',' });
        if (splitedOpt.Length == 0) { continue; }

        if (splitedOpt[0] != OptUpdateHandles && 
            splitedOpt[0] != OptForceUpdateHandles) {
          SystemManager.Instance.LOGGER.ErrorFormat("不正なオプション : {0}", splitedOpt[0]);
          continue;
        }

        // 引数部が存在しない場合は除外
        if (1 >= splitedOpt.Length || argMap.ContainsKey(splitedOpt[0])) { continue; }
        // A tag with no field after it is dropped. When a tag repeats, only its first group is
        // kept, because the ContainsKey check above skips the later ones.
        var subLen = splitedOpt.Length - 1;
        argMap[splitedOpt[0]] = splitedOpt.Skip(1).Take(subLen);
      }
      return argMap;
    }

    #endregion

    /// <summary>
    /// Stores the lists built by SearchWatariSymbols. The work database path is read from the
    /// project tree at this moment and reused for every page transaction in the run.
    /// </summary>
    ConnectedPageUpdater(Document curDoc, PageNode curPage,
      IEnumerable<WireUpdateInfo> updateWireInfos, IEnumerable<WireUpdateInfo> forceUpdateWireInfos)
    {
      this.currentDoc = curDoc;
      this.currentPage = curPage;
      this.currentWorkDbPath = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
      this.updateWireInfos = updateWireInfos;
      this.forceUpdateWireInfos = forceUpdateWireInfos;
      this.coordinateSpace = this.currentDoc.Editor.CurrentUserCoordinateSystem;
    }

    /// <summary>
    /// ConnectedPageUpdaterを取得する。
    /// </summary>
    /// <param name="arg"></param>
    /// <returns></returns>
    public static ConnectedPageUpdater GetUpdater(Document currentDoc, PageNode currentPage, string arg)
    {
      // A missing tag becomes an empty handle list. An argument of only N therefore reaches
      // SearchWatariSymbols with two empty lists, matches no symbol and ends with null.
      var argMap = ParseArgument(arg);

      var updateHandles = argMap != null && argMap.ContainsKey(OptUpdateHandles) ?
        argMap[OptUpdateHandles] : Enumerable.Empty<string>();
      var forceUpdateHandles = argMap != null && argMap.ContainsKey(OptForceUpdateHandles) ?
        argMap[OptForceUpdateHandles] : Enumerable.Empty<string>();

      var updateWireInfos = new List<WireUpdateInfo>();
      var forceUpdateWireInfos = new List<WireUpdateInfo>();

      // SearchWatariSymbols fills the two lists in place. It reports false when the drawing has no
      // watari symbol or none of them is named by the handles, and then no updater is built.
      var found = SearchWatariSymbols(currentDoc, currentPage,
        updateHandles, forceUpdateHandles, updateWireInfos, forceUpdateWireInfos);
      if (!found) { return null; }
      return new ConnectedPageUpdater(currentDoc, currentPage,
        updateWireInfos, forceUpdateWireInfos);
    }

    /// <summary>
    /// キャッシュ配線情報を使用して、他図面接続側ページの配線情報
    /// および、カレント図面の接続元となる配線情報を更新する。
    /// </summary>
    /// <param name="errmsg"></param>
    /// <returns>カレント図面の更新件数、更新不可の場合は -1</returns>
    public int UpdateConnectedPages(ref string errmsg)
    {
      // The return value counts only the current page: 0 or 1, depending on whether
      // UpdateCurrentPage ran and reported success. Other pages are updated but not counted. When
      // a confirmed wire number blocks the run, -1 is returned and errmsg is set.
      errmsg = null;

      // 更新始点となる図面を取得する。
      string tmpErrmsg = null;
      // SearchConnectedWires both checks for connected pages and sets Wire and
      // DirectConnectedElements on every entry it keeps, which the sorting below needs. A false
      // result with a message means a blocking confirmed wire number. Without a message it means
      // no other page shares a signal code with the selected symbols.
      if (!this.SearchConnectedWires(ref tmpErrmsg))
      {
        if (!String.IsNullOrWhiteSpace(tmpErrmsg))
        {
          SystemManager.Instance.LOGGER.InfoFormat(
            "更新不可、処理中断 : pageId={0}, {1}", this.currentPage.Id.Id, tmpErrmsg);

          errmsg = tmpErrmsg;
          return -1;
        }
        else
        {
          SystemManager.Instance.LOGGER.InfoFormat(
            "他図面への接続無し、処理終了 : pageId={0}", this.currentPage.Id.Id);

          return 0;
        }
      }

      // 更新単位をフィルタリング
      var updateForCurrentWireInfos = new List<WireUpdateInfo>();
      var updateForConnectedWireInfos = new List<WireUpdateInfo>();

      // Normal entries are split by direction. If no element with a wire number exists on another
      // page, the entry pushes to other pages. An arrival-side symbol with such elements pulls
      // into the current page. A departure-side symbol without its own wire number pulls. A
      // departure-side symbol with its own wire number pushes.
      foreach (var info in this.updateWireInfos) {
        if (!info.DirectConnectedElements.Any()) {
          // 他図面接続先に配線が無い: 他図面の処理を行う
          SystemManager.Instance.LOGGER.DebugFormat("他図面接続先の配線情報が空⇒他図面更新対象 : origin={0}", info.OriginalSymbol.Handle);
          updateForConnectedWireInfos.Add(info);
          continue;
        }

        if (!info.OriginalSymbol.IsDeparture) {
          // 他図面接続先に配線有り／着側: 自図面の処理を行う
          SystemManager.Instance.LOGGER.DebugFormat("接続先に配線情報有り、着側シンボル⇒カレント図面更新対象 : origin={0}", info.OriginalSymbol.Handle);
          updateForCurrentWireInfos.Add(info);
          continue;
        }

        if (info.OriginalWireNoSymbol == null) {
          // 自図面側の配線情報無し
          SystemManager.Instance.LOGGER.DebugFormat("接続先に配線情報有り、自図面側配線情報無し⇒カレント図面更新対象 : origin={0}", info.OriginalSymbol.Handle);
          updateForCurrentWireInfos.Add(info);
          continue;
        }

        // 自図面／他図面とも配線情報有り
        // 更新時間の比較は必要となる状況は殆ど発生しないことから
        // デフォルトとして発側の情報を優先し他図面の更新を行う。
        SystemManager.Instance.LOGGER.DebugFormat("自図面／接続先とも配線情報有り、発側シンボル⇒他図面更新対象 : origin={0}", info.OriginalSymbol.Handle);
        updateForConnectedWireInfos.Add(info);
      }

      SystemManager.Instance.LOGGER.InfoFormat("通常更新：他図面更新対象配線 : count={0}", updateForConnectedWireInfos.Count());
      SystemManager.Instance.LOGGER.InfoFormat("通常更新：カレント図面更新対象配線 : count={0}", updateForCurrentWireInfos.Count());

      // カレント図面を更新
      // 発見された配線は渡りシンボル周りのみなので、
      // 他図面探索時と配線情報の内容に矛盾は生じない。
      var updateCount = 0;
      // The current page is handled in its own transaction before any other page. Its success
      // counts as one update, however many wires changed.
      if (updateForCurrentWireInfos.Any()) {
        var success = this.UpdateCurrentPage(updateForCurrentWireInfos);
        if (success) { updateCount++; }
      }

      // Forced entries always push to other pages and come first, ahead of the normal entries
      // chosen for pushing. UpdateBackgroundPage processes them in this order on every page.
      var bgPageWireInfos = new List<WireUpdateInfo>();
      bgPageWireInfos.AddRange(this.forceUpdateWireInfos);
      bgPageWireInfos.AddRange(updateForConnectedWireInfos);
      // With nothing to push, the run ends after the current page.
      if (!bgPageWireInfos.Any()) {
        SystemManager.Instance.LOGGER.InfoFormat("接続図面更新処理不要、処理終了");
        return updateCount;
      }

      // 更新対象ページに対して処理を行う。
      var targetPageIds = this.GetConnectedPageIds(bgPageWireInfos);
      SystemManager.Instance.LOGGER.InfoFormat("接続図面更新処理 -- 開始 : targetPageIds={0}", string.Join(",", targetPageIds));

      // The managers cover all non-current pages of the work database, and pages outside the
      // target set are skipped. Each target page receives the whole push list, and
      // UpdateBackgroundPage skips the wires that do not reach that page.
      var ptMans = PageTransactionManager.GetForNonCurrentPages(
        this.currentWorkDbPath, Constants.PageObjectKind.LYLPageAndNonPage, null);

      foreach (var ptMan in ptMans) {
        
        if (!targetPageIds.Contains(ptMan.PageNodeId)) {
          SystemManager.Instance.LOGGER.InfoFormat("非更新対象、処理スキップ : pageId={0}", ptMan.PageNodeId);
          continue;
        }

        SystemManager.Instance.LOGGER.InfoFormat("更新対象ページ : pageId={0}", ptMan.PageNodeId);
        // The page is taken from the manager before the transaction, so UpdateBackgroundPage can
        // read its order and line-number styles.
        var page = ptMan.Page;
        ptMan.ExecuteThrowOnError((tran, db, pageId) =>
        {
          return this.UpdateBackgroundPage(tran, db, page, bgPageWireInfos);
        });
      }

      SystemManager.Instance.LOGGER.InfoFormat(
        "接続図面更新処理 -- 終了 : count={0}", updateCount);
      return updateCount;
    }

    /// <summary>
    /// 自図面中に配線情報キャッシュの配線を探索しデータベースに追記する。
    /// </summary>
    /// <param name="wireInfos"></param>
    bool UpdateCurrentPage(IEnumerable<WireUpdateInfo> wireInfos)
    {
      // Works in two phases. First it reads the connected pages to learn the present wire-number
      // symbol for each signal code. Then it opens a saving transaction on the current page and
      // rebuilds the wire number on the current page's part of each wire. It returns true whenever
      // the transaction completes; the per-wire count is only logged.
      SystemManager.Instance.LOGGER.InfoFormat(
        "カレント図面更新処理 -- 開始 : pageId={0}", this.currentPage.Id.Id);

      // カレント図面における配線ページ情報を取得する。
      var pageIdToHandles = wireInfos.SelectMany(info => info.DirectConnectedElements).ToLookup(elem => elem.PageNodeId);

      // Maps a signal code to the wire-number symbol read from a connected page. A symbol without
      // a wire number is never stored.
      Dictionary<string, WireNoSymbol> signalCodeToWireNo = new Dictionary<string, WireNoSymbol>();
      var ptMans = PageTransactionManager.GetForNonCurrentPages(
        this.currentWorkDbPath, Constants.PageObjectKind.LYLPageAndNonPage, null);

      foreach (var ptMan in ptMans)
      {
        if (!pageIdToHandles.Contains(ptMan.PageNodeId))
        {
          SystemManager.Instance.LOGGER.InfoFormat(
            "非接続ページ、処理スキップ : pageId={0}", ptMan.PageNodeId);
          continue;
        }

        SystemManager.Instance.LOGGER.InfoFormat(
          "配線情報取得対象ページ : pageId={0}", ptMan.PageNodeId);

        // Handles recorded for this page are turned into object ids of this page's database before
        // they are loaded as watari symbols.
        var handles = pageIdToHandles[ptMan.PageNodeId].Select(elem => elem.Handle);
        ptMan.ReadThrowOnError((tran, db, pageId) =>
        {
          var factory = new PageObjectFactory(tran, db, pageId); // ページ情報
          var watariSymbols = factory.GetSymbols<WatariSymbol>(
            handles.Select(h => DwgInfoUtils.ToObjectId(db, h)));
          
          foreach (var watariSymbol in watariSymbols)
          {
            var wirenoSymbol = watariSymbol.GetWireNoSymbol(tran, db);
            if (wirenoSymbol == null) { continue; }

            // 複数存在した場合は発側を優先
            if (!signalCodeToWireNo.ContainsKey(watariSymbol.SignalCode) ||
                watariSymbol.IsDeparture)
            {
              // When several symbols share a signal code, the first one stored stays until a
              // departure-side symbol appears. Each departure-side symbol then overwrites the
              // entry, so the last departure-side symbol read wins.
              signalCodeToWireNo[watariSymbol.SignalCode] = wirenoSymbol;
            }
          }
          return true;
        });
      }

      // カレント図面のページ情報に対して、カレント図面の接続情報を更新を行う。
      var updateCount = 0;
      // IsSave is set before executing, so the manager keeps the changes made to the current page.
      var curPtMan = PageTransactionManager.GetForCurrentPage(this.currentDoc, this.currentPage, false);
      curPtMan.IsSave = true;
      curPtMan.ExecuteThrowOnError((tran, db, pageId) =>
      {
        SystemManager.Instance.LOGGER.InfoFormat("カレント図面更新実行 : pageId={0}", pageId);

        // 処理中の図面の順序地情報を取得
        var pageOrderEnum = this.currentPage.StyleType.OrderInPage;

        // All copy symbols on the page are collected before any wire number is replaced, so later
        // steps can still find the clones of source symbols that are about to be deleted.
        var oldWireNoClones = WireNoUtils.GetAllWireNoCloneSymbols(tran, db);

        // The locked-layer filter, editor wire creator and factory are built once per transaction
        // and shared by every wire in the loop.
        var ids = DwgInfoUtils.GetLockLayersFilterString(db);
        var creator = new EditorWireCreator(tran, db, this.currentDoc.Editor, pageId, ids);
        var factory = new PageObjectFactory(tran, db, pageId); // 処理中の図面情報

        foreach (var info in wireInfos) {
          // 配線情報に対応する線番シンボルを取得
          // ⇒ 線番シンボルの更新要求等の実装は複雑になるのでしない。

          // この際点に関しては配線情報中の線番シンボルとは不整合が生じている可能性がある！
          // ⇒ 接続先の線番シンボルの情報で置き換える
          var signalCode = info.OriginalSymbol.SignalCode;
          // An entry is skipped when none of the watari symbols loaded for its signal code had a
          // wire-number symbol.
          if (!signalCodeToWireNo.ContainsKey(signalCode)) {
            SystemManager.Instance.LOGGER.ErrorFormat(
              "SignalCodeに対応する配線情報の取得失敗、処理スキップ : signalCode={0}", signalCode);
            continue;
          }
          var wireNo = signalCodeToWireNo[signalCode];

          // The wire is crawled again in the current drawing, starting from its watari symbols, so
          // the element set reflects the page as it stands now rather than the cached wire.
          var pageWire = ExtractWireInCurrentPage(db, creator, factory, info.Wire, pageId);
          if (pageWire == null) {
            SystemManager.Instance.LOGGER.InfoFormat(
              "カレント図面処理スキップ : pageId={0}, watariHandle={1}", pageId, info.OriginalSymbol.Handle);
            continue;
          }

          // Order情報を用いて配線をソート
          pageWire.Sort(pageOrderEnum);

          if (wireNo != null) {
            CreateAndAppendWireNo(tran, db, this.currentPage, wireNo, pageWire, oldWireNoClones);
          } else {
            DeleteAndResetWireNo(tran, db, pageWire, oldWireNoClones);
          }

          // The count is only logged; the method's result does not depend on it.
          updateCount++;
        }
        return true;
      });

      SystemManager.Instance.LOGGER.InfoFormat(
        "カレント図面更新処理 -- 終了 : pageId={0}, count={1}", this.currentPage.Id.Id, updateCount);
      return true;
    }


    /// <summary>
    /// 自図面以外の指定されたページ中に配線情報キャッシュの配線を探索しデータベースに追記する。
    /// </summary>
    /// <param name="tran"></param>
    /// <param name="db"></param>
    /// <param name="page"></param>
    /// <param name="wireUpdateInfos"></param>
    bool UpdateBackgroundPage(Transaction tran, Database db, PageNode page, 
      IEnumerable<WireUpdateInfo> wireUpdateInfos)
    {
      // Runs inside the page's transaction opened by UpdateConnectedPages. Each entry's cached
      // wire is mapped onto live elements of this page, and wires that do not reach the page come
      // back null and are skipped. An entry with a wire-number symbol pushes a copy of it, and an
      // entry without one clears the numbers on this page's part of the wire. Returns true when at
      // least one wire was processed.
      var pageId = page.Id.Id;
      SystemManager.Instance.LOGGER.InfoFormat(
        "接続面更新処理 -- 開始 : pageId={0}", pageId);

      // 他図面の順序情報を取得する。
      var pageOrderEnum = page.StyleType.OrderInPage;
      // One factory serves every entry on this page.
      var factory = new PageObjectFactory(tran, db, pageId);

      var updateCount = 0;

      // 既存に配置される線番情報の収集
      // 端点の計算に影響の出るコピーシンボルも断裁済みとして存在する為
      // 先に配線情報を収集して古いシンボルをデータベースから削除する手順を踏む。
      var allOldWireNoClones = WireNoUtils.GetAllWireNoCloneSymbols(tran, db);

      // Entries are processed in list order, forced ones first. They all share the clone list
      // gathered above, which is not collected again after each replacement.
      foreach (var updateInfo in wireUpdateInfos) {
        var pageWire = ExtractWireInPage(db, factory, updateInfo.Wire, pageId);
        if (pageWire == null) {
          SystemManager.Instance.LOGGER.InfoFormat(
            "処理スキップ : targetPageId={0}, watariHandle={1}", pageId, updateInfo.OriginalSymbol.Handle);
          continue;
        }

        // Order情報を用いて配線をソート
        pageWire.Sort(pageOrderEnum);

        if (updateInfo.OriginalWireNoSymbol != null) {
          CreateAndAppendWireNo(tran, db, page, updateInfo.OriginalWireNoSymbol, pageWire, allOldWireNoClones);
        } else {
          DeleteAndResetWireNo(tran, db, pageWire, allOldWireNoClones);
        }

        updateCount++;
      }

      return 0 < updateCount;
    }

    /// <summary>
    /// 自図面／他図面ともに処理に使用する線番シンボルの生成付与
    /// 旧線番シンボルの削除(旧線番シンボルのリセット,キャッシュ情報の破棄)
    /// </summary>
    /// <param name="tran"></param>
    /// <param name="db"></param>
    /// <param name="pageWire"></param>
    /// <param name="origWireNo"></param>
    void CreateAndAppendWireNo(Transaction tran, Database db, PageNode page, WireNoSymbol origWireNo,
                               PageWire pageWire, IEnumerable<WireNoCloneSymbol> allOldWireNoClones)
    {
      // Builds a new wire-number symbol from origWireNo on the page's part of the wire and moves
      // existing copy symbols over to it. It then adds copy symbols to separated pieces of the
      // wire that lack one, and finally deletes the old wire-number symbols. The old symbols are
      // deleted last because their position and style feed the placement and their handles
      // identify the clones to move.
      SystemManager.Instance.LOGGER.InfoFormat("線番シンボルの付与 : count={0}", pageWire.Count());

      // 問題は複数個のOldWireNoがある場合。こんなときどうなる？
      // 古いWireNoが二つ有るときはPrimaryと思われる線上にコピーシンボルが存在するため
      // 0個判定で十分と考えられる。
      var oldWireNos = pageWire.GetWireNoSymbols(tran, db);
      // Stays empty when the wire has no old wire-number symbol, and then the clone redirection
      // below is skipped.
      IEnumerable<WireNoCloneSymbol> oldWireNoClones = new List<WireNoCloneSymbol>();
      if (oldWireNos.Any()) // 旧の線番シンボルが存在する
      {
        foreach (var oldWireNo in oldWireNos)
        {
          oldWireNoClones = allOldWireNoClones.Where(
            clone => clone.SourceWireNoHandle == oldWireNo.Handle);

          SystemManager.Instance.LOGGER.InfoFormat("旧線番コピーシンボル : count={0}", oldWireNoClones.Count());
        }
      }

      // 配置位置の算出
      // 既存の線番シンボルを使用可能なら計算に使用する。

      // 1.既存の線番シンボルの位置調整(Segmentが垂直時の)を行う。
      //  cad/ijcpage.lisp l-2120 の処理
      // 2.端点が水平配線の場合は水平配線位置
      //   端点が傾斜配線の場合は垂直配線位置を用いる
      // ⇒ 上記処理を行うことは出来ない為、以下を求める
      // 自身から取得した線番シンボルが配置されているSegmentを利用して
      // 水平・垂直のどちらであるかを取得する

      StyleLineNumber style = origWireNo.GetStyle(); // 情報を引き継ぐ。

      // Placement has two cases. If the wire has a primary segment and an old wire number, the new
      // symbol takes the old position and the old style's position, offset, rotation and vertical
      // angle, and its direction comes from the primary segment's angle.
      Segment targetSegment = pageWire.GetPrimarySegment(tran, db);

      WireNoSymbol anOldWireNo = oldWireNos.FirstOrDefault();
      Point3d insertPoint;
      bool isHorz;
      WireElement relativeElem;

      if ((targetSegment != null) && (anOldWireNo != null)) // Primaryが存在し、古い位置情報が存在する
      {
        insertPoint = anOldWireNo.GetPosition();
        isHorz = MathUtility.IsHorizontalAngle(targetSegment.GetAngle());
        relativeElem = targetSegment;

        var oldStyle = anOldWireNo.GetStyle();
        style.Position = oldStyle.Position;
        style.Offset = oldStyle.Offset;
        style.Rotate = oldStyle.Rotate;
        style.AngleV = oldStyle.AngleV;
      }
      else
      {
        // Otherwise the base point is the midpoint of the first segment, with the direction taken
        // from its angle.
        Point3d basePoint;
        Segment target = pageWire.GetFirstSegment(tran, db);
        if (target != null) // SegmentがあるならだいたいPrimaryの方向は特定可能
        {
          basePoint = target.GetMidPoint();
          isHorz = MathUtility.IsHorizontalAngle(target.GetAngle());
          relativeElem = target;
        }
        else // だめなら指定方向は水平扱い
        {
          // With no segment at all, the first element is used, cast to PageSymbol, and treated as
          // horizontal. The page wire is never empty here because both extract methods return null
          // for an empty result.
          relativeElem = pageWire.GetElements().First();
          // シンボル中点を基点とする
          basePoint = ((PageSymbol)relativeElem).GetPosition();
          isHorz = true;
        }

        // In this case the style starts at position 1 with the page's line-number offset, rotation
        // and vertical angle. The insert point is the base point moved by the style's offset
        // vector for the chosen direction. Fields not reset here keep the values of origWireNo's
        // style.
        var pageStyle = page.StyleLineNumber;
        style.Position = 1;
        style.Offset = pageStyle.Offset;
        style.Rotate = pageStyle.Rotate;
        style.AngleV = pageStyle.AngleV;
        insertPoint = basePoint + style.GetOffsetVector(isHorz);
      }

      // 線番シンボルの情報
      // 実体のCADブロック挿入は不要
      var wireNoSymbol = WireNoSymbol.CreateSymbol(
        tran, db, this.coordinateSpace, insertPoint, isHorz, style,
        origWireNo.GetWireDef(), origWireNo.WireColorName, origWireNo.WireColor,
        origWireNo.GetInvisibleList(), origWireNo.Kakutei);
      // The new symbol is saved before it is bound to the wire. The handle of relativeElem ties it
      // to the segment or symbol used for placement.
      wireNoSymbol.AppSave(tran, db);

      // 線番シンボルに配線情報を紐づける。
      pageWire.SetWireNoSymbol(tran, db, wireNoSymbol, relativeElem.Handle);

      // 分岐線コピーシンボルに関して
      // 切断せずに調整可能かどうかを検討する => 消失する情報は存在しない。
      // 切断位置に従って線番シンボルを除去するのが一番簡単
      HashSet<string> oldCloneTargetSegments = new HashSet<string>();
      // Existing copy symbols are redirected to the new symbol instead of being deleted. Their
      // target segment handles are kept, so the piece scan below adds no second copy to a piece
      // that already has one.
      if (oldWireNoClones.Any()) {
        oldCloneTargetSegments.UnionWith(oldWireNoClones.Select(cl => cl.TargetSegmentHandle));
        var n = WireNoUtils.ReplaceWireNoForClones(tran, db, wireNoSymbol, oldWireNoClones);
        SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボル情報更新：count={0}", n); 
      }

      // 線番を伴う配線情報キャッシュのJSONフレームワークを生成
      var dbPath = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
      var creator = new DBWireCreator(dbPath);
      var orderEnum = page.StyleType.OrderInPage;
      // Watari symbols on this wire are stop points: a crawl ends when it reaches one, and they
      // are never used as a starting element.
      var watariHandles = pageWire.GetElements().
        Where(elem => elem is WatariSymbol).
        Select(elem => elem.Handle);

      // closedElems records every element reached by any crawl, so each separated piece is crawled
      // only once. copyTargetWires holds the one chosen segment for each piece that needs a copy
      // symbol.
      HashSet<string> closedElems = new HashSet<string>();
      HashSet<WireElement> copyTargetWires = new HashSet<WireElement>();

      // Each element not yet reached starts a crawl that collects one separated piece, the part of
      // the wire reachable up to a watari symbol. Example: a crawl from segment A that reaches
      // watari symbol W adds W to A's piece and then stops; a later element B not yet reached
      // starts a piece of its own.
      foreach (var elem in pageWire.GetElements())
      {
        var targetElemHandle = elem.Handle;

        if (closedElems.Contains(targetElemHandle) || watariHandles.Contains(targetElemHandle))
        {
          SystemManager.Instance.LOGGER.DebugFormat("チェック不要、処理スキップ : handle={0}", targetElemHandle);
          continue;
        }

        var separatedWire = new List<WireElement>();

        // 配線情報の取得
        Func<WireElement, bool> closure = dbelem =>
        {
          // Each reached element is recorded when it converts to a live wire element. Its handle
          // is closed even when the conversion fails, so it is never used as a start.
          var dbElemHandle = dbelem.Handle;
          SystemManager.Instance.LOGGER.DebugFormat("線番コピーチェック : handle={0}", dbElemHandle);

          // 起動はシンボルではない可能性があるため、チェック
          var wire = dbelem.GetSymbol(tran, db) as WireElement;
          if (wire != null) { separatedWire.Add(wire); }
          closedElems.Add(dbElemHandle);

          // 渡りシンボルを見つけた場合は探索を終了する。
          if (watariHandles.Contains(dbElemHandle)) {
            SystemManager.Instance.LOGGER.DebugFormat("渡りシンボルに接続、探索中断 : handle={0}", dbElemHandle);
            return false;
          }
          return true;
        };

        // 渡りシンボルと接続する配線要素を取得する
        creator.SearchWire(elem, closure);
        // From here a piece is skipped if it holds the primary segment or already has a copy
        // symbol; otherwise its first segment in page order becomes the copy target.
        SystemManager.Instance.LOGGER.DebugFormat("分離された配線 : numWireElems={0}", separatedWire.Count());

        // PageWireに存在する渡りシンボルと同じ配置の分離されたひとまとまりの配線で
        // PrimarySegmentを含む場合、同じ線番を複数貼る必要は無い

        // 分離された配線でPrimaryの線番シンボルが存在する場合は処理をしない
        if (separatedWire.Any(e => e is Segment && ((Segment)e).IsWireNoPrimary))
        {
          SystemManager.Instance.LOGGER.InfoFormat("Primaryの線番を含む分離した配線、線番コピー不要 : count={0}", separatedWire.Count());
          continue;
        }

        // PageWire配置位置と同じである
        // PageWireの位置は順序情報からソートされている。
        // Primaryの始点位置は上記の条件からチェック済み

        // 分離された配線の内、既に線番コピーシンボルを配置している配線には
        // 線番コピーシンボルを付加しない。
        if (separatedWire.Any(s => oldCloneTargetSegments.Contains(s.Handle)))
        {
          SystemManager.Instance.LOGGER.InfoFormat(
            "既に線番コピーシンボル付与済み、スキップ : count={0}", separatedWire.Count());
          continue;
        }

        // 分離された配線を順序情報を用いてソートをかけ、線番の配置対象を決める。
        //   必要な配線がLineであるか？  ⇒ Lineのみ使用
        // 複数候補が出現した場合は動作が保障できないため、ソートをかけてどれかに張り付くようにする。 
        separatedWire.Sort(
          (src, dst) => OrderInPageExt.CompareOrder(orderEnum, src, dst));

        // Only segments can carry a copy symbol, so a piece with no segment gets none.
        var targetWire = separatedWire.FirstOrDefault(e => e is Segment);
        if (targetWire != null)
        {
          SystemManager.Instance.LOGGER.InfoFormat(
            "線番コピー対象 : handle={0} (count={1})", targetWire.Handle, separatedWire.Count());
          copyTargetWires.Add(targetWire);
        }
      }

      // 渡ったWireに対応するコピー線番シンボルを挿入する
      if (copyTargetWires.Any() && wireNoSymbol != null)
      {
        var replacedCloneCount = 0;
        // Copies use a copy of the new symbol's style with position forced to 1, so each copy is
        // placed the same way relative to its own segment.
        var style2 = new StyleLineNumber(wireNoSymbol.GetStyle());
        style2.Position = 1;

        foreach (var created in copyTargetWires)
        {
          // Insert位置はこちらで計算する
          var wire = created as Segment;
          // Only segments are ever added to copyTargetWires, so this cast always succeeds. Each
          // copy is created against its target segment with the identity matrix, then moved to the
          // position computed from the segment's midpoint before it is saved.
          var copyWireNo = WireNoCloneSymbol.CreateCloneSymbol(tran, db, Matrix3d.Identity, wireNoSymbol, wire, style2);
          var relativePoint = WireNoUtils.CalcWireNoPosition(style2, wire, wire.GetMidPoint());
          
          copyWireNo.SetPosition(tran, db, relativePoint);
          copyWireNo.AppSave(tran, db);

          replacedCloneCount++;
        }
        SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボル生成 : count={0}", replacedCloneCount);
      }

      // 旧線番シンボルの削除
      if (oldWireNos.Any())
      {
        SystemManager.Instance.LOGGER.InfoFormat("旧線番シンボルの削除実行 : count={0}", oldWireNos.Count());
        WireNoUtils.DeleteWireNoBaseSymbols(tran, db, oldWireNos);
      }
    }

    // 呼び合いコードの情報を持つ配線情報をクリアした上で
    // 付与されていた線番シンボルを削除する関数
    /// <summary>
    /// 旧線番シンボルの削除(旧線番シンボルのリセット,キャッシュ情報の破棄)
    /// </summary>
    /// <param name="tran"></param>
    /// <param name="db"></param>
    /// <param name="pageWire"></param>
    /// <param name="allOldWireNoClones"></param>
    void DeleteAndResetWireNo(Transaction tran, Database db, PageWire pageWire, IEnumerable<WireNoCloneSymbol> allOldWireNoClones)
    {
      // Clears the wire-number link from every element of the page wire and deletes the
      // wire-number symbols that were linked. It then deletes the copy symbols whose source was
      // one of them, matched against the list collected before this call.
      SystemManager.Instance.LOGGER.InfoFormat("カレント図面線番シンボル=NULL、配線情報クリア処理適用");
      SystemManager.Instance.LOGGER.InfoFormat("線番シンボル削除対象配線要素 : count={0}", pageWire.Count());

      // 旧線番シンボルの削除実行(旧線番シンボルのリセット,キャッシュ情報の破棄)
      var oldWireNoHandles = pageWire.ResetWireNoSymbols(tran, db);
      WireNoUtils.DeleteWireNoBaseSymbols(tran, db, oldWireNoHandles);

      var oldWireNoClones = allOldWireNoClones.Where(symbol => oldWireNoHandles.Contains(symbol.SourceWireNoHandle));
      WireNoUtils.DeleteWireNoBaseSymbols(tran, db, oldWireNoClones);
    }

    /// <summary>
    /// 対象ページIdを持つ配線情報を管理 PageWire情報を抽出する。
    /// </summary>
    /// <param name="factory"></param>
    /// <param name="wire"></param>
    /// <param name="pageId"></param>
    /// <returns></returns>
    PageWire ExtractWireInPage(Database db, PageObjectFactory factory, Wire wire, long pageId)
    {
      // Maps the cached elements of this page onto live objects through the factory, and logs and
      // drops missing handles. Returns null when the wire is null, does not reach the page, or
      // none of its elements could be loaded, so the caller skips that entry.
      if (wire == null) {
        SystemManager.Instance.LOGGER.DebugFormat("配線が空、処理スキップ : targetPageId={0}", pageId);
        return null;
      }

      if (!wire.GetPageNodeIds().Contains(pageId)) {
        SystemManager.Instance.LOGGER.DebugFormat("該当ページ外の配線、処理スキップ : targetPageId={0}", pageId);
        return null;
      }

      var origPageWire = wire.GetPageWire(pageId);
      var resultPageWire = new PageWire(pageId);
      foreach (var wireElement in origPageWire.GetElements()) {
        var element = factory.GetWireElement(DwgInfoUtils.ToObjectId(db, wireElement.Handle));
        if (element == null) {
          SystemManager.Instance.LOGGER.ErrorFormat(
            "配線要素取得失敗（DBとの情報の不整合？）、処理スキップ : pageId={0}, handle={1}",
            pageId, wireElement.Handle);
          continue;
        }

        resultPageWire.AddElement(element);
      }

      if (resultPageWire.Count() == 0) {
        SystemManager.Instance.LOGGER.ErrorFormat(
          "取得配線要素数が０件（DBとの情報の不整合？）、処理スキップ : pageId={0}", pageId);
        return null;
      }

      return resultPageWire;
    }

    /// <summary>
    /// 対象ページIdを持つ配線情報を管理 PageWire情報を抽出する。
    /// </summary>
    /// <param name="factory"></param>
    /// <param name="wire"></param>
    /// <param name="pageId"></param>
    /// <returns></returns>
    PageWire ExtractWireInCurrentPage(Database db, EditorWireCreator wireCreator, 
      PageObjectFactory factory, Wire wire, long pageId)
    {
      // Unlike ExtractWireInPage, the cached elements here serve only to find watari symbols. Each
      // symbol not yet reached starts an editor crawl that adds every element it meets, once.
      // Other cached elements are loaded but not added themselves, so the result holds only what
      // is connected to a watari symbol in the current drawing.
      if (wire == null)
      {
        SystemManager.Instance.LOGGER.DebugFormat("配線が空、処理スキップ : targetPageId={0}", pageId);
        return null;
      }

      if (!wire.GetPageNodeIds().Contains(pageId))
      {
        SystemManager.Instance.LOGGER.DebugFormat("該当ページ外の配線、処理スキップ : targetPageId={0}", pageId);
        return null;
      }

      // 配線のページ存在情報ではなく、ページ情報内の配線要素を取得する
      // 再探索を行うことでページ域を取得する。
      var origPageWire = wire.GetPageWire(pageId);
      var resultPageWire = new PageWire(pageId);
      // closed keeps an element from being added twice and stops a watari symbol already reached
      // by an earlier crawl from starting another.
      var closed = new HashSet<string>();
      foreach (var wireElement in origPageWire.GetElements()) {
        if (closed.Contains(wireElement.Handle)) { continue; }

        var element = factory.GetWireElement(DwgInfoUtils.ToObjectId(db, wireElement.Handle));
        if (element == null) {
          SystemManager.Instance.LOGGER.ErrorFormat(
            "配線要素取得失敗（DBとの情報の不整合？）、処理スキップ : pageId={0}, handle={1}",
            pageId, wireElement.Handle);
          continue;
        }

        var symbol = element as WatariSymbol;
        if (symbol != null) {
          SystemManager.Instance.LOGGER.DebugFormat(
            "カレント図面内再探索起点 : watariHandle={0}", symbol.Handle);
          wireCreator.SearchWire(symbol, e => {
            // The callback always returns true, so it never cuts a crawl short; it only filters
            // elements already seen.
            if (closed.Contains(e.Handle)) { return true; }
            resultPageWire.AddElement(e);
            closed.Add(e.Handle);
            return true;
          });
        }
      }

      if (resultPageWire.Count() == 0) {
        SystemManager.Instance.LOGGER.ErrorFormat(
          "取得配線要素数が０件（DBとの情報の不整合？）、処理スキップ : pageId={0}", pageId);
        return null;
      }

      return resultPageWire;
    }

    /// <summary>
    /// 指定された配線情報のページ側を収集する。
    /// カレント図面部分に関しては除外する。
    /// </summary>
    /// <param name="wireInfos"></param>
    /// <returns></returns>
    IEnumerable<long>GetConnectedPageIds(IEnumerable<WireUpdateInfo> wireInfos)
    {
      // Entries without a wire are ignored, and the set removes page ids repeated across wires.
      // Example: wires on pages {1, 3} and {3, 5} with current page 3 give {1, 5}.
      var ret = new HashSet<long>();

      ret.UnionWith(wireInfos.Where(info => info.Wire != null).
        SelectMany(info => info.Wire.GetPageNodeIds()));
      ret.Remove(this.currentPage.Id.Id);

      return ret;
    }

    #region 主メソッド

    /// <summary>
    /// 引数で指定された更新対象情報に基づき
    /// 渡りシンボル (TWatari) を対象に配線情報のクロール中にすれ違った渡りシンボルを
    /// 配線情報キャッシュ(OriginalSymbol)と関連づける。
    /// 
    /// ★付与対象の渡りシンボルの必須の存在条件
    /// カレント図面に存在するかつ 
    /// (Object_Enabler情報を持つ かつ 対象登録情報が登録済み) かつ
    /// (updateHandles or forceUpdateHandles に含まれる)
    /// </summary>
    /// <param name="errmsg"></param>
    /// <returns></returns>
    bool SearchConnectedWires(ref string errmsg)
    {
      // Called first by UpdateConnectedPages. It asks the watari table whether another page uses
      // one of the selected signal codes, then crawls each entry's whole wire. Entries whose
      // symbol lies on a wire already crawled are dropped, and the run stops with WarnMessage when
      // a confirmed wire number is in the way. A false result without errmsg means there is
      // nothing to do.
      SystemManager.Instance.LOGGER.InfoFormat(
        "他図面へ接続する配線の取得 : pageId={0}", this.currentPage.Id.Id);

      errmsg = null;

      var workDb = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;

      // 他図面更新・取得対象の収集
      var signalCodes = new HashSet<string>();
      signalCodes.UnionWith(this.forceUpdateWireInfos.Select(info => info.OriginalSymbol.SignalCode).Distinct());
      signalCodes.UnionWith(this.updateWireInfos.Select(info => info.OriginalSymbol.SignalCode).Distinct());

      // 現在表示中ページから他図面へ接続する配線図面取得
      // 1.Object_Data[A-22] misc情報は呼び合いコードからのみ図面情報との接続が判別可能であるため
      // 2.カレント図面上の渡りシンボル全件に対して配線取得・比較を行うと効率が悪い
      var twSymbolTableData = new WatariSymbolTableData(); // Order情報読み込みの判定のみなので、サイズは0でOK
      // The query covers only pages linked to the current page through these signal codes. A null
      // or empty answer ends the run before any wire is crawled.
      var connectedPageIds = twSymbolTableData.QueryConnectedPageIds(
        workDb, this.currentPage.Id.Id, signalCodes);
      if (connectedPageIds == null || !connectedPageIds.Any()) {
        SystemManager.Instance.LOGGER.InfoFormat("カレント図面中の呼び合いコードに対応する他図面が存在しない : pageId={0}", this.currentPage.Id.Id);
        return false;
      }
      
      // 配線情報の取得
      // 配線上に存在する渡りシンボルは配線毎にキャッシュ収集されているため
      // 配線毎にクロールを行って同一の渡りシンボルの存在が発見されたら 
      // 2回目以降のクロールはスキップする。
      var closedHandles = new HashSet<string>();
      // closedHandles collects every element handle of each crawled wire and is shared by forced
      // and normal entries. Forced entries are crawled first, so a normal entry on a wire already
      // crawled for a forced one is dropped. Example: forced symbol F and normal symbol N on the
      // same wire leave only F.
      var incrementDatabase = new DBWireCreator(workDb.Path);
      var newForceUpdateWireInfos = new List<WireUpdateInfo>();

      foreach (var info in this.forceUpdateWireInfos) {

        if (closedHandles.Contains(info.OriginalSymbol.Handle)) {
          SystemManager.Instance.LOGGER.InfoFormat(
            "同一配線上の重複の渡りシンボル、除外する : handle={0}", info.OriginalSymbol.Handle);
          continue;
        }

        var elems = incrementDatabase.GetWire(info.OriginalSymbol);
        // An entry whose crawl returns nothing is dropped without marking any handle.
        if (elems == null || !elems.Any()) { continue; }

        // 配線上に存在する渡りシンボルの　収集
        var directConnectedElems = GetDirectConnectedElements(info.OriginalSymbol, elems);

        // Wire and DirectConnectedElements are set on the existing entry object, which the rebuilt
        // list keeps.
        info.Wire = new Wire(elems);
        info.DirectConnectedElements = directConnectedElems;
        newForceUpdateWireInfos.Add(info);
        closedHandles.UnionWith(elems.Select(e => e.Handle));
      }
      this.forceUpdateWireInfos = newForceUpdateWireInfos;

      // The confirmed-number table is read only when there are normal entries; forced entries are
      // never checked against it.
      if (this.updateWireInfos.Any()) {

        // 更新前の表示ページの画面はすべて確定線番を持つ配線になっている。
        // この為、結果処理を行うと更新中に矛盾が見つかって中断する。

        // 希少な確定線番シンボルの情報をキャッシングする。
        var tableData = new WireNoSymbolTableData(); // Kakutei情報しか読まないのでサイズは0
        // Confirmed wire numbers are loaded once as page-id and handle pairs for HasKakuteiSenban.
        var kakuteiWireNo = new HashSet<IJEObjId>(tableData.QueryKakuteiWireNo(workDb));
        var newUpdateWireInfos = new List<WireUpdateInfo>();

        foreach (var info in this.updateWireInfos) {
          
          if (closedHandles.Contains(info.OriginalSymbol.Handle)) {
            SystemManager.Instance.LOGGER.InfoFormat(
              "同一配線上の重複の渡りシンボル、除外する : handle={0}", info.OriginalSymbol.Handle);
            continue;
          }

          var elems = incrementDatabase.GetWire(info.OriginalSymbol);
          if (elems == null || !elems.Any()) { continue; }

          // 配線上に存在する渡りシンボルの　収集
          var directConnectedElems = GetDirectConnectedElements(info.OriginalSymbol, elems);

          // アクティブ図面側(発側、着側)で保持する線番が確定かを判定する。
          if (info.OriginalSymbol.IsDeparture &&
              info.OriginalWireNoSymbol != null && HasKakuteiSenban(kakuteiWireNo, directConnectedElems)) {
            // First blocking case: a departure symbol with its own wire number, where one of its
            // connected elements on another page carries a confirmed number that pushing would
            // overwrite. The run stops before any page is changed.
            errmsg = WarnMessage;
            SystemManager.Instance.LOGGER.WarnFormat(
              "他図面の更新対象が確定線番、処理中断 : msg={0}, handle={1}", errmsg, info.OriginalSymbol.Handle);
            return false;
          }

          if (!info.OriginalSymbol.IsDeparture && 
              directConnectedElems.Any() && HasKakuteiSenban(kakuteiWireNo, new WatariSymbol[] { info.OriginalSymbol })) {
            // Second blocking case: an arrival symbol with connected elements, whose own wire
            // number on the current page is confirmed and would be overwritten by pulling.
            errmsg = WarnMessage;
            SystemManager.Instance.LOGGER.WarnFormat(
              "自図面の更新対象が確定線番、処理中断 : msg={0}, handle={1}", errmsg, info.OriginalSymbol.Handle);
            return false;
          }

          info.Wire = new Wire(elems);
          info.DirectConnectedElements = directConnectedElems;
          newUpdateWireInfos.Add(info);
          closedHandles.UnionWith(elems.Select(e => e.Handle));
        }
        this.updateWireInfos = newUpdateWireInfos;
      }

      SystemManager.Instance.LOGGER.InfoFormat(
        "有効な渡りシンボル個数（同一配線重複除去済み） : count={0} (pageId={1})", this.forceUpdateWireInfos.Count(), this.currentPage.Id.Id);
      // Returns true even when every entry was dropped. The caller then finds empty lists and
      // returns 0.
      return true;
    }

    /// <summary>
    /// Builds a page-id and handle key from each element that has a wire-number handle, and reports
    /// true at the first key found in the confirmed set. Elements without a wire-number handle
    /// never match, and an empty set returns false without reading the elements.
    /// </summary>
    static bool HasKakuteiSenban(ISet<IJEObjId> kakuteiSenban, IEnumerable<WireElement> elems)
    {
      if (!kakuteiSenban.Any()) { return false; }

      var targetIds = elems.
        Where(elem => !string.IsNullOrWhiteSpace(elem.GetWireNoSymbolHandle())).
        Select(elem => new IJEObjId(elem.PageNodeId, elem.GetWireNoSymbolHandle()));

      foreach (var targetId in targetIds) {
        if (!kakuteiSenban.Contains(targetId)) { continue; }
        SystemManager.Instance.LOGGER.InfoFormat("更新対象に確定線番有り : {0}", targetId);
        return true;
      }

      return false;
    }

    /// <summary>
    /// 呼び合いコード情報を取得する
    /// </summary>
    /// <param name="origSymbol"></param>
    /// <param name="elems"></param>
    static IEnumerable<WireElement>GetDirectConnectedElements(
      WatariSymbol origSymbol, IEnumerable<WireElement> elems)
    {
      // Keeps the elements of the crawled wire that share the origin's signal code, lie on another
      // page, and already carry a wire-number handle. The result is a deferred query, evaluated
      // again each time it is enumerated.
      return elems.Where(elem =>
        elem.GetSignalCode() == origSymbol.SignalCode &&
        elem.PageNodeId != origSymbol.PageNodeId &&
        !string.IsNullOrWhiteSpace(elem.GetWireNoSymbolHandle()));
    }

    /// <summary>
    /// カレント図面上の渡りシンボルを取得する。
    /// 派生した図面上から渡りシンボルを探す部分は上記処理と整合性が取れていないという問題もあり
    /// 抽出されるオブジェクトが異なると問題がある
    /// </summary>
    /// <param name="curDoc"></param>
    /// <param name="curPage"></param>
    /// <param name="updateHandles"></param>
    /// <param name="forceUpdateHandles"></param>
    /// <returns></returns>
    static bool SearchWatariSymbols(Document curDoc, PageNode curPage,
      IEnumerable<string> updateHandles, IEnumerable<string> forceUpdateHandles,
      List<WireUpdateInfo> updateWireInfos, List<WireUpdateInfo> forceUpdateWireInfos)
    {
      // 図面上に存在する渡りシンボルを取得する <= 渡りシンボルの文字を持つすべての図形(Extended_Data登録済み)
      var ed = curDoc.Editor;
      // Selects every entity of the current drawing whose extended data carries the application
      // name WatariSymbol (DXF group code 1001). It loads them as watari symbols in a read
      // transaction and keeps those whose handle is in one of the two lists. A handle found in
      // both lists counts as forced only.
      var pageId = curPage.Id.Id;
      var selectionFilter = new SelectionFilter(
        new TypedValue[] { new TypedValue(1001, typeof(WatariSymbol).Name) });
      var promptSelection = ed.SelectAll(selectionFilter);
      if (promptSelection.Status != PromptStatus.OK) {
        SystemManager.Instance.LOGGER.InfoFormat(
          "渡りシンボル取得結果無し (status != OK) : pageId={0}", pageId);
        return false;
      }

      var objIds = promptSelection.Value.GetObjectIds();
      if (objIds == null || objIds.Count() == 0) {
        SystemManager.Instance.LOGGER.InfoFormat(
          "渡りシンボル取得結果無し (count=0) : pageId={0}", pageId);
        return false;
      }
      
      // 強制更新対象ハンドルと通常更新対象ハンドルを分ける
      // 一つの対象ハンドルは片側のリストのみに属するのでこれで正当
      var updateWireInfoMap = new Dictionary<string, WireUpdateInfo>();
      var forceUpdateWireInfoMap = new Dictionary<string, WireUpdateInfo>();

      var ptMan = PageTransactionManager.GetForCurrentPage(curDoc, curPage, true);
      ptMan.ReadThrowOnError((tran, db, curPageId) =>
      {
        SystemManager.Instance.LOGGER.InfoFormat(
          "カレント図面中の渡りシンボル取得 -- 開始 : pageId={0}", pageId);

        var factory = new PageObjectFactory(tran, db, pageId);
        var symbols = factory.GetSymbols<WatariSymbol>(objIds);
        if (symbols == null) {
          SystemManager.Instance.LOGGER.InfoFormat(
            "カレント図面中の渡りシンボル取得 - ０件 -- 終了 : pageId={0}", pageId);
          return true;
        }

        // 和の線番が付与される情報を呼び合いコードに紐づける目的
        // 位置更新時は渡りで再探索する配線情報中に発側が存在する場合があるため、
        // 対応する発側シンボル情報をMap中へ再登録する
        foreach (var symbol in symbols) {
          // Symbols without a signal code cannot be matched to other pages and are skipped.
          if (symbol.SignalCode == null) { continue; }
          var info = new WireUpdateInfo()
          {
            OriginalSymbol = symbol,
            OriginalWireNoSymbol = symbol.GetWireNoSymbol(tran, db),
            Wire = null,
          };

          // Entries are keyed by signal code, so each list keeps at most one symbol per code: the
          // first one found, replaced by any later one that has a wire-number symbol. Example: S1
          // without and S2 with a wire number on the same code keep S2; if both have one, the
          // later one wins.
          if (forceUpdateHandles.Contains(symbol.Handle)) {
            // 確定線番を分散して発見する可能性があるため、
            // 発見時点のMapへの登録を行わない場合があります。
            if (!forceUpdateWireInfoMap.ContainsKey(symbol.SignalCode) ||
                info.OriginalWireNoSymbol != null) {

              SystemManager.Instance.LOGGER.InfoFormat("配線情報強制更新対象 : handle={0}", symbol.Handle);
              forceUpdateWireInfoMap[symbol.SignalCode] = info;
            }
          } else if (updateHandles.Contains(symbol.Handle)) {
            // 確定線番を分散して発見する可能性があるため、
            // 発見時点のMapへの登録を行わない場合があります。
            if (!updateWireInfoMap.ContainsKey(symbol.SignalCode) || 
                info.OriginalWireNoSymbol != null) {

              SystemManager.Instance.LOGGER.InfoFormat("配線情報通常更新対象 : handle={0}", symbol.Handle);
              updateWireInfoMap[symbol.SignalCode] = info;
            }
          }
        }

        SystemManager.Instance.LOGGER.InfoFormat("カレント図面中の渡りシンボル取得 -- 終了 : pageId={0}", pageId);
        return true;
      });

      // This also makes GetUpdater return null, so no updater is built when the handles match
      // nothing.
      if (!forceUpdateWireInfoMap.Any() && !updateWireInfoMap.Any()) {
        SystemManager.Instance.LOGGER.InfoFormat(
          "渡りシンボル取得結果無し (count=0) : pageId={0}", pageId);
        return false;
      }

      SystemManager.Instance.LOGGER.InfoFormat(
        "渡りシンボル取得結果（SignalCode重複除去済み） : 通常更新={0} 強制更新={1} (pageId={2})", 
        updateWireInfoMap.Count(),  forceUpdateWireInfoMap.Count(),  pageId);

      forceUpdateWireInfos.AddRange(forceUpdateWireInfoMap.Values);
      updateWireInfos.AddRange(updateWireInfoMap.Values);

      return true;
    }

    #endregion

    /// <summary>
    /// Work item for one signal code. SearchWatariSymbols sets the watari symbol on the current
    /// page and its wire-number symbol, which is null when it has none. Wire (the whole crawled
    /// wire) and DirectConnectedElements (its wire-numbered elements with the same code on other
    /// pages) stay null until SearchConnectedWires sets them.
    /// </summary>
    class WireUpdateInfo
    {
      public WatariSymbol OriginalSymbol { get; set; }
      public WireNoSymbol OriginalWireNoSymbol { get; set; }
      public Wire Wire { get; set; }
      public IEnumerable<WireElement> DirectConnectedElements { get; set; }

      public WireUpdateInfo() { }
    }
  }
}
