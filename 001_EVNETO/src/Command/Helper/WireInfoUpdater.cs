/*
 * Copies wire-number symbols along connected wiring on the current page, and clears or removes
 * them when wiring must lose them. Each public Execute method runs inside a page transaction and
 * hands off to an internal routine. That routine loads watari symbol links, walks the wiring from
 * the given handles with an EditorWireCreator driven by searcher callbacks, and sorts the
 * resulting wire units. It then writes the winning wire-number symbol onto every element found,
 * including sub-wires reached across watari links. Primary symbols that get replaced are deleted
 * at the end along with their clone symbols. _closedHandles survives between ExecuteUpdate calls
 * until Reset clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 起点シンボルから終点シンボルまでの配線情報更新クラス
    /// </summary>
    public class WireInfoUpdater
    {
        /// <summary>
        /// Message CheckUpdable returns when both the source and the destination wire number are
        /// Kakutei; it reaches callers through errmsg.
        /// </summary>
        const string ErrMsg_BothKakutei = "確定線番同士の配線を接続することはできません。";
        /// <summary>
        /// Format used by CheckUpdable: {0} receives the destination wire number and {1} the source
        /// wire number.
        /// </summary>
        const string ErrMsg_WatariToKakutei = "確定線番<{0}>を<{1}>に更新できません。";

        /// <summary>
        /// ページ内の並び順
        /// </summary>
        private readonly OrderInPage _order;
        /// <summary>
        /// Page whose transaction manager wraps every Execute call and whose style supplies _order.
        /// </summary>
        private readonly PageNode _currentPage;
        /// <summary>
        /// Passed unchanged to every EditorWireCreator built in this class, so all walks use the
        /// same filter.
        /// </summary>
        private readonly IEnumerable<TypedValue> _filterValues;
        /// <summary>
        /// Handles claimed by earlier ExecuteUpdate runs; SearchNeightbors refuses them as start
        /// points, and only Reset empties the set.
        /// </summary>
        private readonly ISet<string> _closedHandles;
        /// <summary>
        /// 渡りシンボルマネージャー
        /// </summary>
        private readonly PageWatariSymbolManager _watariManager;

        /// <summary>
        /// 線番情報更新クラスインスタンス生成
        /// </summary>
        /// <param name="currentPage"></param>
        public WireInfoUpdater(PageNode currentPage, IEnumerable<TypedValue> filterValues)
        {
            _currentPage = currentPage;
            // Read once here and used by both comparers and by the page-order sort in
            // UpdateForSeparatedWire.
            _order = currentPage.StyleType.OrderInPage;
            _filterValues = filterValues;
            // One manager serves every call because each internal routine calls Load on it before
            // any lookup or comparison.
            _watariManager = new PageWatariSymbolManager();
            _closedHandles = new HashSet<string>();
        }

        /// <summary>
        /// 状態リセット
        /// </summary>
        public void Reset()
        {
            // Call this between independent runs; otherwise handles closed by an earlier update
            // stay excluded as search starts.
            _closedHandles.Clear();
        }

        /// <summary>
        /// Returns the number of elements whose wire information changed, 0 when nothing was
        /// numbered, or -1 when a Kakutei conflict cancelled the run.
        /// </summary>
        public int ExecuteUpdate(Document doc, IEnumerable<string> handles, ref string errmsg)
        {
            int count = 0;
            // A local is needed because a ref parameter cannot be used inside the lambda below; it
            // is copied out afterwards.
            string err = null;

            PageTransactionManager.GetForCurrentPage(doc, _currentPage).ExecuteThrowOnError((tran, db, pageId) =>
            {
                count = InternalExecuteUpdate(tran, db, doc.Editor, pageId, handles, ref err);
                // Tells the transaction wrapper the run succeeded only for a non-negative count,
                // so a -1 cancel reports failure.
                return 0 <= count;
            });

            // errmsg is overwritten only when a real message came back, so the caller's previous
            // value survives a successful run.
            if (!string.IsNullOrWhiteSpace(err))
            {
                errmsg = err;
            }

            return count;
        }

        /// <summary>
        /// Single-handle form; the handle is wrapped in a one-element array and passed to the
        /// set-based overload.
        /// </summary>
        public int ExecuteUpdate(Document doc, string handle, ref string errmsg)
        {
            return ExecuteUpdate(doc, new[] { handle }, ref errmsg);
        }

        /// <summary>
        /// 線番情報のフィル／クリア処理実行
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="handles"></param>
        /// <param name="fillOnly"></param>
        /// <returns></returns>
        public int ExecuteFillOrClear(Document doc, IEnumerable<string> handles, bool fillOnly = false)
        {
            // Unlike ExecuteUpdate, no error text is passed back; only the count, or -1 on a
            // rejected pattern, is returned.
            int count = 0;

            PageTransactionManager.GetForCurrentPage(doc, _currentPage).ExecuteThrowOnError((tran, db, pageId) =>
            {
                count = InternalExecuteFillOrClear(tran, db, doc.Editor, pageId, handles, fillOnly);
                return 0 <= count;
            });

            return count;
        }

        /// <summary>
        /// 線番情報のフィル／クリア処理実行
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="handle"></param>
        /// <param name="fillOnly"></param>
        /// <returns></returns>
        public int ExecuteFillOrClear(Document doc, string handle, bool fillOnly = false)
        {
            // Single-handle form of the set-based overload; fillOnly is passed through unchanged.
            return ExecuteFillOrClear(doc, new[] { handle }, fillOnly);
        }

        /// <summary>
        /// 線番情報を更新する。
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="editor"></param>
        /// <param name="pageId"></param>
        /// <param name="handles"></param>
        /// <param name="errmsg"></param>
        /// <returns></returns>
        private int InternalExecuteUpdate(Transaction tran, Database db, Editor editor, long pageId, IEnumerable<string> handles, ref string errmsg)
        {
            // Stays 0 if nothing is numbered; each main wire and sub-wire update adds its count of
            // changed elements.
            int res = 0;

            SystemManager.Instance.LOGGER.InfoFormat("InternalExecuteUpdate -- START : count={0}", handles.Count());

            // 渡り情報をロード
            _watariManager.Load(tran, db, pageId, editor);

            #region フィルターを挟んで隣接する線番付き配線要素取得
            // SearchNeightbors fills this set with numbered elements next to the given handles;
            // collecting into a set means an element found from several starts becomes only one
            // source below.
            var numberedWires = new HashSet<WireElement>();
            SearchNeightbors(tran, db, editor, pageId, handles, numberedWires);
            SystemManager.Instance.LOGGER.DebugFormat("線番付与配線要素数 : count={0}", numberedWires.Count());
            if (0 == numberedWires.Count())
            {
                SystemManager.Instance.LOGGER.Info("線番情報無し、線番情報コピー実施せず");
                // Nothing numbered was found, so nothing is written and _closedHandles is left
                // unchanged.
                return res;
            }
            #endregion

            #region 対象配線要素取得と渡り線を考慮したソート
            var wireElemInfos = numberedWires
                .Select(elem => new WireElementInfo(tran, db, elem))
                .ToList();
            // The sort must come after _watariManager.Load because CompareWireElement asks it
            // about watari inclusion. Order decides which number wins a shared run: numbered
            // first, then numbers including watari links, then Kakutei, then page order.
            wireElemInfos.Sort(CompareWireElement);
            #endregion

            // 使用されなくなった線番シンボル
            var allCloneSymbols = WireNoUtils.GetAllWireNoCloneSymbols(tran, db, editor);
            // Handles of wire-number symbols knocked off primary segments; they are deleted only
            // after every unit has been written.
            var delWireNoHandles = new HashSet<string>();

            var creator = new EditorWireCreator(tran, db, editor, pageId, _filterValues);
            // Shared by every walk in this run: an element claimed by an earlier, higher-sorted
            // unit stops later walks, so it keeps the first number that reached it.
            var terminatedHandles = new HashSet<string>();
            foreach (var wireElemInfo in wireElemInfos)
            {
                SystemManager.Instance.LOGGER.DebugFormat("セグメント探索起点 : {0} ({1})", wireElemInfo.Element, wireElemInfo.WireNo);
                var wireNoSymbol = wireElemInfo.WireNo;
                // A source element without a loaded wire-number symbol has nothing to copy and is
                // skipped.
                if (wireNoSymbol == null)
                {
                    continue;
                }

                // 始点を含め、線番付き配線（渡り線込み）を探索取得する。
                var wireUnit = new WireUnit(wireElemInfo);
                // The update searcher claims each element, keeps going past the start, stops at
                // watari symbols and records them, and otherwise continues only while the
                // element's symbol handle differs from the source's.
                Func<WireElement, bool> seachNext = GetUpdateWireSearcher(wireUnit, wireNoSymbol, terminatedHandles);
                // The walk starts at the unit's own start element, so the source element is part
                // of the wire it numbers.
                creator.SearchWire(wireUnit.Start.Element, seachNext);

                // 配線情報無しの起点（コネクター対線から渡り線で接続取得された配線情報無しの配線情報単位）の場合、
                // 配線情報有りの配線再探索を行う。
                //--------------------------------------------------------------------------------
                // ※ 例外的な処理
                // コネクター線番付け　->　矩形対線付け ->　渡り線先接続付け
                // と処理した場合、単一目的で採用された矩形対線から渡り線接続先を検出することが無いので
                // 上記の処理順で、渡り線＋矩形対線の配線に配線情報を付けることが不能となる。
                // しかしながら楕円対線検出のために上記パターンの使用者は一定数いると思われる、
                // という説により、以下の対策を行う。
                // 但し、対策を行うと、判定ロジック細工の都合上、ファンクション線の末端に渡りシンボルを
                // 置いて、線番付けを行っても線番付きの配線情報が空に更新されてしまう動作となるが、これは仕様。
                //--------------------------------------------------------------------------------
                if (wireUnit.IsStartedByWatariLink())
                {
                    // When the unit starts from a watari link, it may be replaced by a re-walk
                    // from one of its segments that carries the same number; the original unit is
                    // kept if that yields nothing valid.
                    wireUnit = RetrySearchMainWireUnit(creator, tran, db, wireElemInfo, wireUnit, terminatedHandles);
                }
                // WireInfo holds this unit as MainWire and gathers the units reached across watari
                // links in SubWires.
                var wireInfo = new WireInfo(wireUnit);

                // 配線上に渡りシンボルが検出されている場合
                if (wireInfo.MainWire.TerminatedSymbols.Any())
                {
                    SystemManager.Instance.LOGGER.InfoFormat("取得した配線内に渡りシンボル有り、接続先探索 : count={0}",
                        wireInfo.MainWire.TerminatedSymbols.Count());

                    // サブ配線情報取得
                    SearchSubWires(GetUpdateWireSearcher, creator, tran, db, wireInfo, terminatedHandles, null);
                }

                SystemManager.Instance.LOGGER.InfoFormat("取得した配線の情報更新");
                if (wireInfo.MainWire.Wire.Any())
                {
                    String err = null;
                    // Every element on the main wire gets the main start's symbol. On -1 the whole
                    // run stops at once, so queued deletions are not done and _closedHandles is
                    // not extended.
                    int count = UpdateForWire(tran, db, wireInfo.MainWire.Start.WireNo, wireInfo.MainWire.Wire, delWireNoHandles, ref err);
                    if (0 > count)
                    {
                        errmsg = err;
                        SystemManager.Instance.LOGGER.WarnFormat("不正な結合パターン、処理キャンセル : {0}", err);
                        return -1;
                    }
                    // Only elements actually rewritten are counted; elements already holding the
                    // symbol add nothing.
                    res += count;
                }

                if (wireInfo.SubWires.Any())
                {
                    // Segments from sub-wires that should show a clone of the number; at most one
                    // per sub-wire comes back from UpdateForSeparatedWire.
                    var targets = new HashSet<WireElement>();
                    foreach (var wire in wireInfo.SubWires)
                    {
                        WireElement outCloneTargetElem;
                        String err = null;
                        // Same conflict rule as the main wire, but elements are written in page
                        // order and one segment per sub-wire is picked as a clone target.
                        int count = UpdateForSeparatedWire(tran, db, wireInfo.MainWire.Start.WireNo, wire.Wire, delWireNoHandles, out outCloneTargetElem, ref err);
                        if (0 > count)
                        {
                            errmsg = err;
                            SystemManager.Instance.LOGGER.WarnFormat("不正な結合パターン、処理キャンセル : {0}", err);
                            return -1;
                        }
                        if (outCloneTargetElem != null)
                        {
                            targets.Add(outCloneTargetElem);
                        }
                        res += count;
                    }

                    if (targets.Any())
                    {
                        Matrix3d cs = editor.CurrentUserCoordinateSystem;
                        // Clones are placed in the editor's current user coordinate system, so the
                        // number is visible on each separated piece of wiring.
                        AppendWireNoClones(tran, db, cs, wireNoSymbol, targets);
                    }
                }
            }

            // 線番付きシンボル削除
            if (delWireNoHandles.Any())
            {
                // Deletion waits until every unit is written, so a symbol queued by one unit can
                // still be read while later units are checked.
                DeleteUnuseWireNoSymbols(tran, db, delWireNoHandles, allCloneSymbols);
            }

            // 処理済みとして次回実行用に登録
            _closedHandles.UnionWith(terminatedHandles);

            return res;
        }


        /// <summary>
        /// 線番情報のフィル／クリア処理実行
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="editor"></param>
        /// <param name="pageId"></param>
        /// <param name="handles"></param>
        /// <param name="fillOnly"></param>
        /// <returns></returns>
        private int InternalExecuteFillOrClear(Transaction tran, Database db, Editor editor, long pageId, IEnumerable<string> handles, bool fillOnly)
        {
            // Counts elements filled or cleared; a -1 from an update cancels the run.
            int res = 0;
            SystemManager.Instance.LOGGER.InfoFormat("InternalExecuteFillOrClear -- START : count={0}", handles.Count());

            // 渡り情報をロード
            _watariManager.Load(tran, db, pageId, editor);

            var factory = new PageObjectFactory(tran, db, pageId);

            #region フィルターを挟んで隣接する配線要素取得
            // No neighbour search here: the given handles themselves become start elements,
            // resolved through the page object factory.
            IList<WireElement> wires = factory.GetWireElements(handles.Select(h => db.ToObjectId(h)));

            if (wires == null || !wires.Any())
            {
                SystemManager.Instance.LOGGER.InfoFormat("配線要素取得無し、処理終了");
                return res;
            }
            #endregion

            // 使用されなくなった線番シンボル
            var allCloneSymbols = WireNoUtils.GetAllWireNoCloneSymbols(tran, db, editor);
            var delWireNoHandles = new HashSet<string>();

            // 対象配線要素取得
            var wireElemInfos = wires.Select(elem => new WireElementInfo(tran, db, elem));

            var creator = new EditorWireCreator(tran, db, editor, pageId, _filterValues);

            // 配線情報を使って配線探索（ソート前だけど・・・）
            var wireUnits = new List<WireUnit>();
            // First-pass claim set: an element already walked from an earlier start is not used as
            // a start again, so each element belongs to at most one unit.
            var watariSearchedHandles = new HashSet<string>();
            foreach (var wireElemInfo in wireElemInfos)
            {
                if (fillOnly && wireElemInfo.WireNo == null)
                {
                    // FillOnlyモードかつ配線情報無しの場合は処理スキップ
                    SystemManager.Instance.LOGGER.InfoFormat("FillOnlyモード、線番無し⇒スキップ : handle={0}", wireElemInfo.Element.Handle);
                    continue;
                }

                if (watariSearchedHandles.Contains(wireElemInfo.Element.Handle))
                {
                    // 渡り関連で検出済みの場合は処理スキップ
                    SystemManager.Instance.LOGGER.DebugFormat("既に探索済み、スキップ : start={0}", wireElemInfo.Element.Handle);
                    continue;
                }

                // 配線探索
                var wireUnit = new WireUnit(wireElemInfo);
                // The fill-or-clear searcher walks through numbered and unnumbered elements alike
                // and stops only at watari symbols and already-claimed elements.
                Func<WireElement, bool> seachNext = GetFillOrClearSearcher(wireUnit, null, watariSearchedHandles);
                creator.SearchWire(wireElemInfo.Element, seachNext);

                if (wireUnit.IsStartedByWatariLink())
                {
                    wireUnit = RetrySearchMainWireUnit(creator, tran, db, wireElemInfo, wireUnit, watariSearchedHandles);
                }

                // Units are gathered unsorted here and sorted once all walks are done.
                wireUnits.Add(wireUnit);
            }

            if (!wireUnits.Any())
            {
                SystemManager.Instance.LOGGER.InfoFormat("対象配線無し、処理終了");
                return res;
            }

            // 配線情報を使ってソート -> 始点配線から重複無しに配線リスト作成
            wireUnits.Sort(CompareWireUnit);
            // A fresh set for the second pass; first-pass claims only served to split elements
            // into units.
            watariSearchedHandles = new HashSet<string>();
            // Wire-number handles already owned by a unit written earlier in this pass; a later
            // unit starting with one of them is cleared instead of filled.
            var closedWireNoHandles = new HashSet<string>();
            var wireInfos = new List<WireInfo>();
            var clearTargets = new HashSet<WireElement>();
            // For each wire number whose start unit was cleared, the primary segment it had; later
            // used to move the primary and to spare the symbol from deletion.
            var wireNoHandleToPrimarySegment = new Dictionary<string, Segment>();
            foreach (var wireUnit in wireUnits)
            {
                if (watariSearchedHandles.Contains(wireUnit.Start.Element.Handle))
                {
                    // 渡り関連で検出済みの場合は処理スキップ
                    SystemManager.Instance.LOGGER.InfoFormat("既に配線情報更新処理済み、処理スキップ : start={0}", wireUnit.Start.Element.Handle);
                    continue;
                }

                // 配線情報更新済みの配線をマーク (処理スキップ用)
                watariSearchedHandles.UnionWith(wireUnit.Wire.Select(elem => elem.Handle));
                // Example: units A and B both start with symbol S and A sorts first. A records S
                // and is filled, then B finds S recorded and is cleared. An unnumbered start is
                // always cleared.
                bool clearFlag = wireUnit.Start.WireNo == null || closedWireNoHandles.Contains(wireUnit.Start.WireNo.Handle);
                if (wireUnit.Start.WireNo != null)
                {
                    closedWireNoHandles.Add(wireUnit.Start.WireNo.Handle);
                }

                // サブ配線の線番付きシンボルを処理済みに登録しておく
                var subWireNoHandles = wireUnit.Wire
                    .Select(elem => elem.GetWireNoSymbolHandle())
                    .Where(handle => handle != null && !closedWireNoHandles.Contains(handle))
                    .Distinct();
                if (subWireNoHandles.Any())
                {
                    foreach (var handle in subWireNoHandles)
                    {
                        var wireNoSymbol = new WireNoSymbol(handle);
                        if (wireNoSymbol.AppLoad(tran, db))
                        {
                            closedWireNoHandles.Add(handle);
                        }
                    }
                }

                // 配線探索
                var wireInfo = new WireInfo(wireUnit);
                if (wireInfo.MainWire.TerminatedSymbols.Any())
                {
                    SystemManager.Instance.LOGGER.InfoFormat("取得した配線内に渡りシンボル有り、接続先探索 : count={0}",
                        wireInfo.MainWire.TerminatedSymbols.Count());

                    // サブ配線情報取得
                    SearchSubWires(GetFillOrClearSearcher, creator, tran, db, wireInfo, watariSearchedHandles, closedWireNoHandles);
                }

                if (clearFlag)
                {
                    // 配線情報クリアの処理
                    SystemManager.Instance.LOGGER.InfoFormat("クリア対象配線 : start={0}", wireUnit.Start.Element.Handle);
                    // Main wire and every sub-wire are gathered for one ClearWireInfo call after
                    // the loop, after primaries have been moved.
                    clearTargets.UnionWith(wireInfo.MainWire.Wire);
                    foreach (var sub in wireInfo.SubWires)
                    {
                        clearTargets.UnionWith(sub.Wire);
                    }

                    if (wireInfo.MainWire.Start.WireNo != null)
                    {
                        // The primary segment of the cleared unit is remembered under its number's
                        // handle; a later entry for the same handle replaces an earlier one.
                        var primarySegment = wireInfo.GetPrimarySegment();
                        if (primarySegment != null)
                        {
                            wireNoHandleToPrimarySegment[wireInfo.MainWire.Start.WireNo.Handle] = primarySegment;
                        }
                    }
                }
                else
                {
                    // 配線情報更新の処理
                    string err = null;

                    SystemManager.Instance.LOGGER.InfoFormat("取得した配線の情報更新");
                    if (wireInfo.MainWire.Wire.Any())
                    {
                        // A conflict ends the run with -1; this path passes no message text out.
                        int count = UpdateForWire(tran, db, wireUnit.Start.WireNo, wireUnit.Wire, delWireNoHandles, ref err);
                        if (0 > count)
                        {
                            return -1;
                        }
                        res += count;
                    }

                    if (wireInfo.SubWires.Any())
                    {
                        var targets = new HashSet<WireElement>();
                        foreach (var wire in wireInfo.SubWires)
                        {
                            WireElement outCloneTargetElem;
                            int count = UpdateForSeparatedWire(tran, db, wireUnit.Start.WireNo, wire.Wire, delWireNoHandles, out outCloneTargetElem, ref err);
                            if (0 > count)
                            {
                                return -1;
                            }
                            if (outCloneTargetElem != null)
                            {
                                targets.Add(outCloneTargetElem);
                            }
                            res += count;
                        }

                        if (targets.Any())
                        {
                            Matrix3d cs = editor.CurrentUserCoordinateSystem;
                            // Clones take the unit's start number, the number that was just copied
                            // onto the sub-wires.
                            AppendWireNoClones(tran, db, cs, wireUnit.Start.WireNo, targets);
                        }
                    }

                    // Only filled wires are kept, since only they can take over a primary segment
                    // below.
                    wireInfos.Add(wireInfo);
                }
            }

            // Runs only when some cleared unit had a numbered start with a primary segment.
            if (wireNoHandleToPrimarySegment.Any())
            {
                // 付け替え用プライマリセグメント指定
                foreach (var wireInfo in wireInfos)
                {
                    if (wireInfo.MainWire.Start.WireNo != null)
                    {
                        string handle = wireInfo.MainWire.Start.WireNo.Handle;
                        if (wireNoHandleToPrimarySegment.ContainsKey(handle))
                        {
                            // For each filled wire whose start number belonged to a cleared unit,
                            // WireInfo moves the primary onto this wire; the result is only
                            // logged.
                            bool result = wireInfo.SetPrimarySegment(tran, db);
                            SystemManager.Instance.LOGGER.InfoFormat("線番シンボルプライマリ付け替え : wireNoHandle={0}, result={1}", handle, result);
                        }
                    }
                }
            }

            SystemManager.Instance.LOGGER.InfoFormat("クリア対象配線要素 : count={0}", clearTargets.Count());
            if (clearTargets.Any())
            {
                // ClearWireInfo may add more handles to delWireNoHandles for the primary segments
                // it clears.
                res += ClearWireInfo(tran, db, clearTargets, delWireNoHandles);
            }

            // Numbers recorded in the primary map are dropped from deletion, so the symbol whose
            // primary was moved is kept.
            delWireNoHandles.RemoveWhere(handle => wireNoHandleToPrimarySegment.ContainsKey(handle));
            if (delWireNoHandles.Any())
            {
                // 線番付きシンボル削除
                DeleteUnuseWireNoSymbols(tran, db, delWireNoHandles, allCloneSymbols);
            }

            return res;
        }


        /// <summary>
        /// サブ配線情報取得
        /// </summary>
        /// <param name="getSearcher"></param>
        /// <param name="wireCreator"></param>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="wireInfo"></param>
        /// <param name="closed"></param>
        /// <param name="closedWireNoHandles"></param>
        private void SearchSubWires(Func<WireUnit, WireNoSymbol, ISet<string>, Func<WireElement, bool>> getSearcher,
            WireCreator wireCreator, Transaction tran, Database db, WireInfo wireInfo, ISet<string> closed, ISet<string> closedWireNoHandles)
        {
            // プライマリセグメントに付いた線番
            WireNoSymbol primaryWireNo = wireInfo.MainWire.Start.WireNo;

            // キーとなる渡りシンボルのリスト
            IEnumerable<WatariSymbol> keySymbols = wireInfo.MainWire.TerminatedSymbols;

            // サブ配線情報取得
            for (int loop = 0; loop < 100; loop++)
            {
                // 渡り関連シンボル取得
                IEnumerable<WatariSymbol> basedSymbols = _watariManager.GetConnectedSymbols(keySymbols);
                // Each round asks _watariManager which symbols link to the current key symbols and
                // walks from each of them. Watari symbols that end those walks become the next
                // keys. Example: the main wire ends at W1, round 0 walks from W1's partner and
                // ends at W2, and round 1 walks from W2's partner. Rounds stop when no links
                // remain, or after 100.
                SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル接続先(loop={0}) : count={1}", loop, basedSymbols.Count());

                if (!basedSymbols.Any())
                    break;

                // 渡りシンボル情報取得（次回処理のため）
                List<WatariSymbol> watariSymbols = new List<WatariSymbol>();

                // 接続先の配線探索
                foreach (var basedSymbol in basedSymbols)
                {
                    SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル接続先起点 : handle={0}", basedSymbol.Handle);
                    // The sub-unit starts at the linked watari symbol itself. The searcher checks
                    // the start before the watari test, so this symbol does not end its own walk.
                    WireUnit wire = new WireUnit(new WireElementInfo(tran, db, basedSymbol));
                    // The shared closed set means elements already claimed by the main wire or by
                    // earlier sub-wires stop this walk; primaryWireNo is the reference number for
                    // the update searcher.
                    Func<WireElement, bool> seachNext = getSearcher(wire, primaryWireNo, closed);
                    wireCreator.SearchWire(basedSymbol, seachNext);
                    SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル配線 : handle={0}, size={1}", basedSymbol.Handle, wire.Wire.Count());

                    // Only units that pass IsValid become sub-wires and supply key symbols for the
                    // next round.
                    if (wire.IsValid())
                    {
                        wireInfo.SubWires.Add(wire);
                        watariSymbols.AddRange(wire.TerminatedSymbols);  // 次回起点用
                        // Null in update mode; in fill-or-clear mode sub-wire numbers are marked
                        // owned, as the main loop does for the main wire.
                        if (closedWireNoHandles != null)
                        {
                            // サブ配線の線番付きシンボルを処理済みに登録しておく
                            var subWireNoHandles = wire.Wire
                                .Select(elem => elem.GetWireNoSymbolHandle())
                                .Where(handle => handle != null && !closedWireNoHandles.Contains(handle))
                                .Distinct();
                            if (subWireNoHandles.Any())
                            {
                                foreach (var handle in subWireNoHandles)
                                {
                                    var wireNoSymbol = new WireNoSymbol(handle);
                                    if (wireNoSymbol.AppLoad(tran, db))
                                    {
                                        closedWireNoHandles.Add(handle);
                                    }
                                }
                            }
                        }
                    }
                }

                // 次回起点設定
                keySymbols = watariSymbols;
            }
        }

        /// <summary>
        /// 接続配線情報更新の探索関数取得
        /// </summary>
        /// <param name="wireUnit"></param>
        /// <param name="refWireNoSymbol"></param>
        /// <param name="closed"></param>
        /// <returns></returns>
        private static Func<WireElement, bool> GetUpdateWireSearcher(WireUnit wireUnit, WireNoSymbol refWireNoSymbol, ISet<string> closed)
        {
            // The returned callback adds every element it accepts to wireUnit, and its return
            // value tells the walker whether to continue beyond that element.
            Func<WireElement, bool> res = (elem =>
            {
                // Checked first, so an element claimed by any unit sharing this set, including one
                // from an earlier walk, ends the path there.
                if (closed.Contains(elem.Handle))
                {
                    // EditorWireCreator側は、これをしないとダメ
                    SystemManager.Instance.LOGGER.DebugFormat("接続配線情報処理済み（WireCreator中）、スキップ : handle={0}", elem.Handle);
                    return false;
                }
                // Claimed before any other test, so even elements that stop the walk are never
                // visited again in this run.
                closed.Add(elem.Handle);

                wireUnit.AddWireElement(elem);
                // The start element always continues, even when it is a watari symbol or already
                // carries the reference number.
                if (wireUnit.Start.Element.Handle == elem.Handle)
                {
                    // 開始要素なら後続探索
                    return true;
                }

                // A watari symbol is kept both as a wire element and as a terminated symbol;
                // SearchSubWires uses the latter to reach linked wiring.
                if (elem is WatariSymbol)
                {
                    SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル、探索中断 : handle={0}", elem.Handle);
                    wireUnit.AddTerminatedSymbol(elem as WatariSymbol);
                    // return true とすると、同じパスを通過したことになるので
                    // 他ルートで探索される
                    return false;
                }

                // 同一線番付き配線の場合は後続探索
                string handle = elem.GetWireNoSymbolHandle();
                // Continues only when the element's symbol handle differs from the reference
                // handle, and stops at an element that already carries the reference symbol.
                bool searchNext = (refWireNoSymbol.Handle != handle);
                SystemManager.Instance.LOGGER.DebugFormat("接続配線情報 : searchNext={0} handle={1}", searchNext, elem.Handle);
                return searchNext;
            });
            return res;
        }


        /// <summary>
        /// 線番・プライマリフィル／クリアの探索関数取得
        /// </summary>
        /// <param name="wireUnit"></param>
        /// <param name="dummy"></param>
        /// <param name="closed"></param>
        /// <returns></returns>
        private static Func<WireElement, bool> GetFillOrClearSearcher(WireUnit wireUnit, WireNoSymbol dummy, ISet<string> closed)
        {
            // Same claim, start and watari rules as GetUpdateWireSearcher, but every other element
            // continues. The dummy parameter is ignored and exists only to fit SearchSubWires'
            // delegate type.
            Func<WireElement, bool> res = (elem =>
            {
                if (closed.Contains(elem.Handle))
                {
                    // EditorWireCreator側は、これをしないとダメ
                    SystemManager.Instance.LOGGER.DebugFormat("接続配線情報処理済み（WireCreator中）、スキップ : handle={0}", elem.Handle);
                    return false;
                }
                SystemManager.Instance.LOGGER.DebugFormat("CLOSED (searcher) : handle={0}", elem.Handle);

                wireUnit.AddWireElement(elem);
                // Here the element is added to the unit before it is claimed; nothing between the
                // two steps reads the set, so the order has no effect.
                closed.Add(elem.Handle);

                if (elem.Handle == wireUnit.Start.Element.Handle)
                {
                    // 開始要素なら後続探索
                    return true;
                }

                if (elem is WatariSymbol)
                {
                    SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル、探索中断 : handle={0}", elem.Handle);
                    wireUnit.AddTerminatedSymbol(elem as WatariSymbol);
                    // return true とすると、同じパスを通過したことになるので
                    // 他ルートで探索される
                    SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル : handle={0}, searchNext={1}", elem.Handle, true);
                    return false;
                }

                // ※線番付きは条件によって無いパターンがあるが、情報無しでもそのまま探索を継続
                SystemManager.Instance.LOGGER.DebugFormat("接続配線情報 : handle={0}", elem.Handle);
                return true;
            });
            return res;
        }


        /// <summary>
        /// 対象配線の隣接配線要素を探索取得
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="pageId"></param>
        /// <param name="handles"></param>
        /// <param name="numberedWires"></param>
        private void SearchNeightbors(Transaction tran, Database db, Editor editor, long pageId, IEnumerable<string> handles, ISet<WireElement> numberedWires)
        {
            // For each start, the walk spreads only from an unnumbered start. Any numbered element
            // it touches, including the start itself, is collected. Example: unnumbered A touches
            // numbered B and unnumbered C, so B is collected and C is not expanded. A numbered
            // start is collected alone.
            SystemManager.Instance.LOGGER.InfoFormat("隣接配線要素探索 : handles={0}", handles.Count());

            // One creator and factory serve every start handle, built with the class filter
            // values.
            EditorWireCreator creator = new EditorWireCreator(tran, db, editor, pageId, _filterValues);
            PageObjectFactory factory = new PageObjectFactory(tran, db, pageId);
            foreach (string handle in handles)
            {
                if (_closedHandles.Contains(handle))
                {
                    // このツール下では未クローズになっている配線情報更新実施済みの配線要素なので探索処理スキップ
                    SystemManager.Instance.LOGGER.DebugFormat("起点となる配線情報処理済み、スキップ : handle={0}", handle);
                    continue;
                }

                // Null when the handle does not resolve to a wire element on this page; such
                // handles are logged and skipped.
                var start = factory.GetWireElement(db.ToObjectId(handle));
                if (start == null)
                {
                    SystemManager.Instance.LOGGER.WarnFormat("起点となる配線要素取得失敗、スキップ : handle={0}", handle);
                    continue;
                }

                creator.SearchWire(start, elem =>
                {
                    // Only the start may open the walk, and only when it has no number; every
                    // other element returns false below, so the search never goes further than one
                    // step.
                    if (start.Handle == elem.Handle && string.IsNullOrWhiteSpace(elem.GetWireNoSymbolHandle()))
                    {
                        // 配線情報無しの起点からの探索で配線を辿れるポイントは少ないので
                        // この経路での探索最初の一歩を優先して探索する。
                        SystemManager.Instance.LOGGER.DebugFormat("隣接配線要素探索：配線情報無しの起点、隣接探索 : handle={0}", elem.Handle);
                        return true;
                    }

                    if (!string.IsNullOrWhiteSpace(elem.GetWireNoSymbolHandle()))
                    {
                        SystemManager.Instance.LOGGER.DebugFormat("隣接配線要素探索：配線番号有り : handle={0}, wireNoHandle={1}",
                            elem.Handle, elem.GetWireNoSymbolHandle());
                        numberedWires.Add(elem);
                    }

                    return false;
                });
            }
        }

        /// <summary>
        /// 渡線を考慮した線番付き配線の配線番号更新処理
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="wireNoSymbol"></param>
        /// <param name="list"></param>
        private int UpdateForWire(Transaction tran, Database db, WireNoSymbol wireNoSymbol, IEnumerable<WireElement> list,
            ISet<string> outDeleteWireNoSymbols, ref string errmsg)
        {
            // Counts rewritten elements; elements already holding wireNoSymbol are skipped
            // uncounted.
            int result = 0;

            foreach (var elem in list)
            {
                // The Symbol view supplies the handle for logging and the AppSave call that
                // persists the change.
                var sym = elem as Symbol;
                if (wireNoSymbol.Handle == elem.GetWireNoSymbolHandle())
                {
                    // 線番付き配線のみ上書き
                    SystemManager.Instance.LOGGER.DebugFormat("同一の配線情報を保持済み、処理スキップ : handle={0}", sym.Handle);
                    continue;
                }

                var seg = (elem as Segment);
                if (seg != null)
                {
                    // Only a primary segment can reject the copy, since CheckUpdable is consulted
                    // only for the symbol it currently owns.
                    if (seg.IsWireNoPrimary)
                    {
                        // 旧情報が確定線番の場合エラー
                        errmsg = CheckUpdable(wireNoSymbol, seg.GetWireNoSymbol(tran, db));
                        if (errmsg != null)
                            return -1;

                        // The old primary's symbol is queued for deletion by the caller instead of
                        // being deleted now.
                        outDeleteWireNoSymbols.Add(seg.GetWireNoSymbolHandle());
                    }
                    // Every rewritten segment loses primary status, so the copied number keeps its
                    // primary on the source wire.
                    seg.IsWireNoPrimary = false;
                }

                elem.SetWireNoSymbol(tran, db, wireNoSymbol);
                sym.AppSave(tran, db);
                SystemManager.Instance.LOGGER.InfoFormat("配線情報コピー : handle={0}, wireNo={1}", sym.Handle, wireNoSymbol.GetWireNo(null));
                result++;
            }

            // Reset on success so the caller sees null after a complete pass.
            errmsg = null;
            return result;
        }

        /// <summary>
        /// 渡線を考慮した線番付き配線の配線番号更新処理
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="wireNoSymbol"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        private int UpdateForSeparatedWire(Transaction tran, Database db, WireNoSymbol wireNoSymbol, IEnumerable<WireElement> list,
            ISet<string> outDeleteWireNoSymbols, out WireElement outCloneTargetElem, ref string errmsg)
        {
            // Same write rules as UpdateForWire, plus the choice of one segment to carry a clone
            // of the number.
            int result = 0;

            outCloneTargetElem = null;
            WireElement firstPrimaryElem = null;
            var work = new List<WireElement>(list);

            // Sorting a copy by page order makes the first-segment fallback below the earliest
            // rewritten segment on the page.
            work.Sort((WireElement src, WireElement dst) => OrderInPageExt.CompareOrder(_order, src, dst));

            foreach (var elem in work)
            {
                var sym = elem as Symbol;
                if (wireNoSymbol.Handle == elem.GetWireNoSymbolHandle())
                {
                    // 線番付き配線のみ上書き
                    SystemManager.Instance.LOGGER.DebugFormat("同一の配線情報を保持済み、処理スキップ : handle={0}", sym.Handle);
                    continue;
                }

                var seg = (elem as Segment);
                if (seg != null)
                {
                    if (firstPrimaryElem == null)
                    {
                        // Only segments that are actually rewritten can become the fallback
                        // target, since elements already holding the symbol were skipped above.
                        firstPrimaryElem = elem;
                    }
                    if (seg.IsWireNoPrimary)
                    {
                        // 旧情報が確定線番の場合エラー
                        errmsg = CheckUpdable(wireNoSymbol, seg.GetWireNoSymbol(tran, db));
                        if (errmsg != null)
                            return -1;

                        outDeleteWireNoSymbols.Add(seg.GetWireNoSymbolHandle());
                        if (outCloneTargetElem == null)
                        {
                            // The first primary segment met in page order is preferred as the
                            // clone target, as it held the number that is being replaced.
                            outCloneTargetElem = seg;
                        }
                    }
                    seg.IsWireNoPrimary = false;
                }

                elem.SetWireNoSymbol(tran, db, wireNoSymbol);
                sym.AppSave(tran, db);
                SystemManager.Instance.LOGGER.InfoFormat("配線情報コピー : handle={0}, wireNo={1}", sym.Handle, wireNoSymbol.GetWireNo(null));
                result++;
            }

            if (outCloneTargetElem == null)
            {
                // プライマリ線番付きのセグメントが無い場合は、最初のセグメントを対象とする
                outCloneTargetElem = firstPrimaryElem;
            }

            errmsg = null;
            return result;
        }

        /// <summary>
        /// 始点配線が渡り関連由来の場合に、同じSignalCodeの渡り関連配線の後続を構築
        /// （※渡り＋矩形枠の場合、矩形枠配線を始点にして探索を実施しているが、
        /// _watariManager.GetConnectedSymbolsの影響で渡り関連を接続対象に求められない。）
        ///  ⇒　矩形枠配線を再度始点にして探索する
        /// </summary>
        /// <param name="creator"></param>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="start"></param>
        /// <param name="mainWireUnit"></param>
        /// <param name="closed"></param>
        /// <returns></returns>
        private static WireUnit RetrySearchMainWireUnit(WireCreator creator, Transaction tran, Database db,
            WireElementInfo start, WireUnit mainWireUnit, ISet<String> closed)
        {
            // Only the start's wire number matters here; the re-walk runs with the fill-or-clear
            // searcher whichever mode called it.
            SystemManager.Instance.LOGGER.InfoFormat("始点が渡りシンボルで同一のSignalCodeの渡りシンボルが複数個→再探索 : start={0}, signalCode={1}",
                start.Element.Handle, ((WatariSymbol)start.Element).SignalCode);

            // 始点配線と同じ線番の配線を1本選択
            var choice = mainWireUnit.Wire
                .FirstOrDefault(elem =>
                    elem is Segment
                    && elem.GetWireNoSymbolHandle() == start.Element.GetWireNoSymbolHandle());
            if (choice == null)
            {
                // 渡り＋矩形枠パターンではない場合
                return mainWireUnit;
            }

            // 再取得
            closed.ExceptWith(mainWireUnit.Wire.Select(elem => elem.Handle));
            WireUnit wireUnit = new WireUnit(new WireElementInfo(tran, db, choice));
            Func<WireElement, bool> seachNext = GetFillOrClearSearcher(wireUnit, null, closed);
            // The new unit starts at the chosen segment, and the walk begins there too.
            // The unit is used only if IsValid holds, else the first result is kept.
            creator.SearchWire(choice, seachNext);
            if (!wireUnit.IsValid())
            {
                // The first walk's claims are put back so other units still skip its elements.
                closed.UnionWith(mainWireUnit.Wire.Select(elem => elem.Handle));
                return mainWireUnit;
            }

            SystemManager.Instance.LOGGER.InfoFormat("再探索した配線を使用 : start={0}", mainWireUnit.Start.Element.Handle);
            return wireUnit;
        }

        /// <summary>
        /// 配線情報クリア
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="list"></param>
        private int ClearWireInfo(Transaction tran, Database db, IEnumerable<WireElement> list, ISet<string> outDeleteWireNoSymbols)
        {
            // Elements without a symbol are skipped and not counted, so the result counts only
            // real clears.
            int result = 0;

            foreach (var elem in list)
            {
                if (string.IsNullOrWhiteSpace(elem.GetWireNoSymbolHandle()))
                {
                    continue;
                }

                var sym = elem as Symbol;
                var seg = (elem as Segment);
                if (seg != null)
                {
                    if (seg.IsWireNoPrimary)
                    {
                        // A cleared primary's symbol is queued for deletion;
                        // InternalExecuteFillOrClear later spares those whose primary it moved.
                        outDeleteWireNoSymbols.Add(seg.GetWireNoSymbolHandle());
                    }

                    seg.IsWireNoPrimary = false;
                }

                // Passing null detaches the symbol from the element, and AppSave persists that.
                elem.SetWireNoSymbol(tran, db, null);
                sym.AppSave(tran, db);
                SystemManager.Instance.LOGGER.InfoFormat("配線情報クリア : handle={0}", sym.Handle);
                result++;
            }

            return result;
        }


        /// <summary>
        /// 線番更新可能チェック
        /// 確定線番同士は違反
        /// ロケーション線番から渡り、渡りから確定線番は違反
        /// </summary>
        /// <param name="srcWireNo"></param>
        /// <param name="dstWireNo"></param>
        /// <returns></returns>
        private string CheckUpdable(WireNoSymbol srcWireNo, WireNoSymbol dstWireNo)
        {
            // Returns null to allow the copy, or a message to reject it. Only a Kakutei
            // destination can reject: a Kakutei source is refused, and so is a source that
            // _watariManager reports as including a watari link.
            if (dstWireNo == null)
                return null;

            // 確定線番同士は違反
            if (dstWireNo.Kakutei)
            {
                if (srcWireNo.Kakutei)
                {
                    SystemManager.Instance.LOGGER.WarnFormat("確定線番同士での線番コピー→処理キャンセル : target={0}({1}), src={2}({3})",
                        srcWireNo.Handle, srcWireNo.Kakutei, dstWireNo.Handle, dstWireNo.Kakutei);
                    return ErrMsg_BothKakutei;
                }

                // ロケーション線番から渡り、渡りから確定線番は違反
                if (_watariManager.IncludeWatari(srcWireNo))
                {
                    SystemManager.Instance.LOGGER.WarnFormat("渡り線から確定線番への線番コピー→処理キャンセル : target={0}({1}), src={2}({3})",
                        srcWireNo.Handle, srcWireNo.Kakutei, dstWireNo.Handle, dstWireNo.Kakutei);
                    // Example: destination Kakutei, source not Kakutei but including a watari
                    // link, gives the second message with both wire numbers filled in.
                    return string.Format(ErrMsg_WatariToKakutei, dstWireNo.GetWireNo(null), srcWireNo.GetWireNo(null));
                }
            }

            return null;
        }

        /// <summary>
        /// 線番付きシンボルを含めて、未使用の線番記号／線番記号を削除する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="delWireNoHandles"></param>
        private void DeleteUnuseWireNoSymbols(Transaction tran, Database db, IEnumerable<String> delWireNoHandles, IEnumerable<WireNoCloneSymbol> allCloneSymbols)
        {
            // Handles that no longer load are skipped silently.
            foreach (var handle in delWireNoHandles)
            {
                var wireNoSymbol = new WireNoSymbol(handle);
                if (wireNoSymbol.AppLoad(tran, db))
                {
                    SystemManager.Instance.LOGGER.InfoFormat("線番シンボル削除 : handle={0}, wireNo={1}",
                        wireNoSymbol.Handle, wireNoSymbol.GetWireNo(null));

                    // Delete marks the symbol, and AppSave writes that change in the transaction.
                    wireNoSymbol.Delete();
                    wireNoSymbol.AppSave(tran, db);
                }
            }

            //線番付きシンボルを削除されていないか、ページ中の線番付きシンボルハンドル一覧をチェックして、
            //削除されている場合はダミー線番シンボルも削除する。
            if (allCloneSymbols == null || !allCloneSymbols.Any())
                return;
            // Clones whose SourceWireNoHandle is among the deleted handles are removed too, so no
            // clone is left showing a deleted number.
            var copyTargets = allCloneSymbols
                .Where(sym => delWireNoHandles.Contains(sym.SourceWireNoHandle));
            foreach (var delTarget in copyTargets)
            {
                SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボル削除 : handle={0}", delTarget.Handle);
                delTarget.Delete();
                delTarget.AppSave(tran, db);
            }
        }

        /// <summary>
        /// ダミー線番シンボルを発生させる
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="cs"></param>
        /// <param name="refWireNoSymbol"></param>
        /// <param name="cloneTargetElems"></param>
        /// <returns></returns>
        private int AppendWireNoClones(Transaction tran, Database db, Matrix3d cs, WireNoSymbol refWireNoSymbol, IEnumerable<WireElement> cloneTargetElems)
        {
            int result = 0;
            // The style comes from the reference symbol, with Position set to 1 for every clone.
            StyleLineNumber style = new StyleLineNumber(refWireNoSymbol.GetStyle()); // ※SettingSymbolは使わない
            style.Position = 1;
            foreach (var elem in cloneTargetElems) // ※複数あるのでcloneTargetElemは配列になっているが、要素数は多分1
            {
                // Every target from UpdateForSeparatedWire is a segment, so this cast yields the
                // segment whose midpoint places the clone.
                var seg = elem as Segment;
                var newSymbol = WireNoCloneSymbol.CreateCloneSymbol(tran, db, cs, refWireNoSymbol, seg, style);
                var wireNoSymbolPosition = WireNoUtils.CalcWireNoPosition(style, seg, seg.GetMidPoint());
                newSymbol.SetPosition(tran, db, wireNoSymbolPosition);
                newSymbol.AppSave(tran, db);
                // The count is returned, but neither caller reads it.
                result++;
            }

            return result;
        }


        /// <summary>
        /// 配線要素を渡り線を考慮して比較
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        private int CompareWireElement(WireElementInfo src, WireElementInfo dst)
        {
            // 線番が付いていない配線は後回し（ページ内の並び順で比較）
            bool srcHasNumber = src.WireNo != null;
            // Numbered before unnumbered, and unnumbered ones by page order.
            bool dstHasNumber = dst.WireNo != null;
            if (srcHasNumber != dstHasNumber)
            {
                return !srcHasNumber ? +1 : -1;
            }

            if (!srcHasNumber)
            {
                return OrderInPageExt.CompareOrder(_order, src.Element, dst.Element);
            }

            // 渡り関連が含まれる配線がファイルの先方なら先に処理
            bool srcHasWatari = _watariManager.IncludeWatari(src.WireNo);
            // Both checks use the watari links loaded at the start of the run.
            bool dstHasWatari = _watariManager.IncludeWatari(dst.WireNo);
            if (srcHasWatari != dstHasWatari)
            {
                return !srcHasWatari ? +1 : -1;
            }

            // 確定線番が含まれる配線がファイルの先方なら先に処理
            if (src.WireNo.Kakutei != dst.WireNo.Kakutei)
            {
                // Example: both numbered and neither including watari, with src Kakutei and dst
                // not, gives -1, so src sorts first.
                return !src.WireNo.Kakutei ? +1 : -1;
            }

            if (src.WireNo.Kakutei)
            {
                // 確定線番なのでページ並び順になっている想定
                return 0;
            }

            // 渡り関連を含む場合は、渡り関連が含まれる順番でページの先方にある配線から処理する
            // （要するに、渡り関連が含まれる配線のファイル内の出現位置を使う）
            return OrderInPageExt.CompareOrder(_order, src.Element, dst.Element);
        }

        /// <summary>
        /// 配線情報を渡り線を考慮して比較
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        private int CompareWireUnit(WireUnit src, WireUnit dst)
        {
            // 線番が付いていない配線は後回し（ページ内の並び順で比較）
            bool srcHasNumber = src.Start.WireNo != null;
            // Same ordering as CompareWireElement, but watari links are read from the unit's
            // terminated symbols.
            bool dstHasNumber = dst.Start.WireNo != null;
            if (srcHasNumber != dstHasNumber)
            {
                return !srcHasNumber ? +1 : -1;
            }

            if (!srcHasNumber)
            {
                return OrderInPageExt.CompareOrder(_order, src.Start.Element, dst.Start.Element);
            }

            // 渡り関連が含まれる配線がファイルの先方なら先に処理
            bool srcHasWatari = src.TerminatedSymbols.Any();
            bool dstHasWatari = dst.TerminatedSymbols.Any();
            if (srcHasWatari != dstHasWatari)
            {
                return !srcHasWatari ? +1 : -1;
            }
            // 出線入線を考慮
            if (srcHasWatari)
            {
                // Only departure symbols are counted.
                var srcCount = src.TerminatedSymbols.Count(sym => sym.IsDeparture);
                var dstCount = dst.TerminatedSymbols.Count(sym => sym.IsDeparture);
                if (srcCount != dstCount)
                {
                    // The unit with more departures sorts after the other; for example src 2 and
                    // dst 1 gives +1.
                    return srcCount >= dstCount ? +1 : -1;
                }
            }

            // 確定線番が含まれる配線がファイルの先方なら先に処理
            if (src.Start.WireNo.Kakutei != dst.Start.WireNo.Kakutei)
            {
                // Non-Kakutei start numbers sort after Kakutei ones; when both match, page order
                // of the start elements decides.
                return !src.Start.WireNo.Kakutei ? +1 : -1;
            }

            // 渡り関連を含む場合は、渡り関連が含まれる順番でページの先方にある配線から処理する
            // （要するに、渡り関連が含まれる配線のファイル内の出現位置を使う）
            return OrderInPageExt.CompareOrder(_order, src.Start.Element, dst.Start.Element);
        }
    }
}
