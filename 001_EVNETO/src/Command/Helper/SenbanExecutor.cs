/*
 * Assigns wire numbers to the wires that touch a chosen set of pages and places or updates the
 * number symbols on each page's drawing. SetTargetPageIds must be called first; Execute then reads
 * the fixed wire numbers and the crossing (watari) symbols from the work database. It skips wires
 * that are fixed or made only of crossing symbols, and groups the rest per page and per wire in
 * dictNoWire. CreateSenban then walks each target page in its own transaction and attaches one
 * number symbol per wire per page. Where crossing symbols split a wire, it adds copy symbols. The
 * IsReset flag decides whether existing numbers are overwritten or kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Forms;

using EVNETO.ProjectObject;
using EVNETO.PageObject;
using EVNETO.Report;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.Common.Symbol;

using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.DatabaseServices;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// Holds state across one numbering run: the target pages, the per-page grouping built by
    /// GetAllWire and the project style, which the page pass reuses and overwrites.
    /// </summary>
    public class SenbanExecutor
    {
        /// <summary>
        /// Path of the work database; every connection and data source in this class is opened from
        /// it.
        /// </summary>
        readonly string workDbPath;
        /// <summary>
        /// Grows with each SetTargetPageIds call, because AddRange never clears the earlier ids.
        /// </summary>
        List<NodeId> targetPageIds;
        /// <summary>
        /// Keyed by page node id, filled by ProcessEachWire and read by CreateSenban; GetAllWire
        /// clears it at the start of each run.
        /// </summary>
        Dictionary<long, PageWireNo> dictNoWire = new Dictionary<long, PageWireNo>();
        /// <summary>
        /// Hands out one distinct key per processed wire and is never reset, so keys stay unique
        /// even across repeated Execute calls.
        /// </summary>
        int wireKeyCounter = 0;
        /// <summary>
        /// Stays null until SetTargetPageIds runs; CreateSenban only touches it when dictNoWire has
        /// entries, and entries exist only for target pages.
        /// </summary>
        IEnumerable<PageTransactionManager> pageTransactions;
        /// <summary>
        /// Replaced by a copy of the caller's style in Execute, so the assignments made later in
        /// ExecuteEachElementInfo do not reach the caller's object.
        /// </summary>
        StyleLineNumber projectStyle = new StyleLineNumber();
        /// <summary>
        /// When true, every wire gets a fresh number from the style's start number and existing
        /// symbols are overwritten. When false, a wire with a stored number keeps it, and elements
        /// that already carry a symbol are left alone.
        /// </summary>
        public bool IsReset = true;

        /// <summary>
        /// Collects the elements of one wire on one page together with the number, digits and
        /// affixes to be written, plus the handles of any number symbols those elements already
        /// reference.
        /// </summary>
        class PageWireNoElement
        {
            /// <summary>
            /// Set by ProcessEachWire to the assigned or stored number; ExecuteEachElementInfo
            /// copies it into the style and the symbol.
            /// </summary>
            public int WireNumber;
            public int Digits = 1;      // 桁数
            public string Prefix = "";  // 前置文字
            public string Suffix = "";  // 後置文字
            /// <summary>
            /// Unordered as collected; ExecuteEachElementInfo sorts it in place by page order
            /// before use.
            /// </summary>
            public List<WireElement> ListWireElement = new List<WireElement>();
            /// <summary>
            /// Only the first handle is used to reuse an existing symbol; being a set, repeated
            /// handles from several elements count once.
            /// </summary>
            public HashSet<string> WireNoHandle = new HashSet<string>();   // 線番ハンドル
        }

        /// <summary>
        /// One entry per page that has at least one element of a numbered wire.
        /// </summary>
        class PageWireNo
        {
            public long PageNoId = -1;
            /// <summary>
            /// Keyed per wire, so elements of one wire on one page share a single entry and number
            /// symbol, while different wires keep separate entries even when their numbers match.
            /// </summary>
            public Dictionary<int, PageWireNoElement> DictWireNoElement = new Dictionary<int, PageWireNoElement>();
        }

        /// <summary>
        /// Starts with no target pages and a null transaction list, so SetTargetPageIds must run
        /// before Execute can place anything.
        /// </summary>
        public SenbanExecutor(string workDbPath)
        {
            this.workDbPath = workDbPath;
            this.targetPageIds = new List<NodeId>();
            this.pageTransactions = null;
        }

        /// <summary>
        /// Filters the transactions of all pages to those whose node id is among the accumulated
        /// targets. The set of ids is captured now, while the Where itself runs lazily when
        /// CreateSenban enumerates it.
        /// </summary>
        public void SetTargetPageIds(IEnumerable<NodeId> pageIds)
        {
            this.targetPageIds.AddRange(pageIds);
            var targetPageNodeIds = new HashSet<long>(this.targetPageIds.Select(nodeId => nodeId.Id));
            this.pageTransactions = PageTransactionManager.GetForAllPages(this.workDbPath, 7)
                .Where(t => targetPageNodeIds.Contains(t.PageNodeId));
        }

        /// <summary>
        /// Order matters: both lookup sets must exist before GetAllWire filters wires, and
        /// GetAllWire must fill dictNoWire before CreateSenban reads it.
        /// </summary>
        public bool Execute(StyleLineNumber style)
        {
            projectStyle = new StyleLineNumber(style);

            try
            {
                using (var workDb = new DBConnection(workDbPath, true))
                {
                    var kakuteiWireNoSet = GetKakuteiWireNoSet(workDb);         // 確定線番
                    var allWatariSymbolSet = GetAllWatariSymbolSet(workDb);     // 渡り記号
                    GetAllWire(workDb, kakuteiWireNoSet, allWatariSymbolSet);
                    CreateSenban(workDb);
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the highest stored number, or 0 when nothing is stored. On an empty table MAX
        /// yields one row holding NULL, which the nullable read turns into 0.
        /// </summary>
        public int GetMaxNumber()
        {
            DataTable result;
            using (var workDb = new DBConnection(workDbPath, true))
            {
                var sql = "SELECT MAX(Number) FROM DWG_SenbanSymbol";
                SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", sql);
                result = workDb.Execute(sql);

                if (result.Rows.Count > 0)
                {
                    return (int)(result.Rows[0].Field<long?>(0) ?? 0);
                }
            }

            return 0;
        }

        /// <summary>
        /// 全配線取得
        /// </summary>
        /// <param name="workDb"></param>
        /// <param name="kakuteiSet"></param>
        /// <param name="watariSet"></param>
        void GetAllWire(DBConnection workDb, ISet<IJEObjId> kakuteiSet, ISet<IJEObjId> watariSet)
        {
            dictNoWire.Clear();
            int wireNumber = projectStyle.StartNumber;

            // 全配線一覧取得
            var wireDataSource = new WireDataSource(workDbPath);
            // Reads wires through its own data source built from the path, not through the open
            // workDb connection.
            IList<Wire> wires = wireDataSource.GetAllWires();

            foreach (var wire in wires)
            {
                // 確定線番を含む配線は処理をスキップ
                if (IsKakuteiWire(kakuteiSet, wire))
                {
                    SystemManager.Instance.LOGGER.InfoFormat("確定線番、処理スキップ : wireNo={0}", string.Join(",", wire.GetWireNoSet()));
                    continue;
                }

                // 渡りシンボルのみの配線は処理をスキップ
                if (IsWatariOnly(watariSet, wire))
                {
                    SystemManager.Instance.LOGGER.Info("渡りシンボルのみ、処理スキップ");
                    continue;
                }

                wireNumber = ProcessEachWire(workDb, wire, wireNumber);
            }
        }

        /// <summary>
        /// 配線番号付与
        /// </summary>
        /// <param name="workDb"></param>
        void CreateSenban(DBConnection workDb)
        {
            if (this.dictNoWire.Count <= 0)
            {
                return;
            }

            // 全ページに対して線番配置
            SystemManager.Instance.LOGGER.Debug("--- 線番探索開始 SENBAN ---");
            foreach (var tm in this.pageTransactions)
            {
                SystemManager.Instance.LOGGER.DebugFormat("SENBAN PageNodeId={0}", tm.PageNodeId);
                
                // 配線付与結果
                var wireInfo = this.dictNoWire.ContainsKey(tm.PageNodeId) ? dictNoWire[tm.PageNodeId] : null;
                if (wireInfo == null)
                {
                    SystemManager.Instance.LOGGER.DebugFormat("付与すべき線番情報無し、スキップ : PageNodeId={0}", tm.PageNodeId);
                    continue;
                }

                var page = tm.Page;
                // This is the same object as projectStyle, so the field changes made per element
                // group persist on the project style for the rest of the run.
                var style = this.projectStyle;
                var orderEnum = page.StyleType.OrderInPage;

                // 区切線取得
                var reportData = new SeparatorDataSource(workDb);
                var separators = reportData.GetSeparatorRecords(tm.PageNodeId);
                var separatedArea = new SeparatedArea(separators);

                tm.ExecuteThrowOnError((tran, db, pageNodeId) =>
                {
                    SystemManager.Instance.LOGGER.InfoFormat("線番一括処理 : pageNodeId={0}", pageNodeId);
                    // Fetched once per page and shared by every element group, so each group can
                    // find the copy symbols that point at its existing symbol.
                    var cloneWireNos = WireNoUtils.GetAllWireNoCloneSymbols(tran, db);
                    foreach (var elemInfo in wireInfo.DictWireNoElement.Values)
                    {
                        ExecuteEachElementInfo(tran, db, style, orderEnum, cloneWireNos, elemInfo, separatedArea);
                    }

                    return true;
                });
            }
            SystemManager.Instance.LOGGER.Debug("--- 線番探索終了 ---");
        }

        /// <summary>
        /// Puts one number symbol on one wire's elements on a page. It reuses the symbol already
        /// referenced when it still loads; otherwise the first straight segment creates it. Circuit
        /// symbols are linked afterwards and copy symbols are added or updated. The symbol is saved
        /// at the end, or an error is logged when none could be obtained.
        /// </summary>
        private void ExecuteEachElementInfo(Transaction tran, Database db, StyleLineNumber style, OrderInPage orderEnum,
            IEnumerable<WireNoCloneSymbol> cloneWireNos, PageWireNoElement elemInfo, SeparatedArea separatedArea)
        {
            // Each group overwrites these four style fields before use, so values from the
            // previous group never carry over.
            style.StartNumber = elemInfo.WireNumber;
            style.Digits = elemInfo.Digits;
            style.Prefix = elemInfo.Prefix;
            style.Suffix = elemInfo.Suffix;
            SystemManager.Instance.LOGGER.DebugFormat("   WireNo={0}:{1}:{2}", style.Prefix, style.StartNumber, style.Suffix);

            // 線番記号取得
            WireNoSymbol wireNo = null;
            IEnumerable<WireNoCloneSymbol> prevCloneWireNos = Enumerable.Empty<WireNoCloneSymbol>();
            if (elemInfo.WireNoHandle.Count > 0)
            {
                wireNo = new WireNoSymbol(elemInfo.WireNoHandle.First());
                // If the stored handle no longer loads, wireNo is cleared below and a new symbol
                // is created from the first suitable segment.
                if (wireNo.AppLoad(tran, db))
                {
                    if (this.IsReset)
                    {
                        wireNo.Number = elemInfo.WireNumber;
                        wireNo.Digits = elemInfo.Digits;
                        wireNo.Prefix = elemInfo.Prefix;
                        wireNo.Suffix = elemInfo.Suffix;
                        wireNo.Format = style.Format;
                    }

                    SystemManager.Instance.LOGGER.DebugFormat("   Maked WireNo={0}:{1}:{2}", wireNo.Prefix, wireNo.Number, wireNo.Suffix);

                    // 線番を参照している線番コピーシンボルを抽出
                    prevCloneWireNos = cloneWireNos.Where(clone => clone.SourceWireNoHandle == wireNo.Handle);

                    SystemManager.Instance.LOGGER.DebugFormat("対応線番コピーシンボル : count={0}", prevCloneWireNos.Count());
                }
                else
                {
                    wireNo = null;
                }
            }

            // 渡りシンボル、斜め配線は特殊処理のため、ここでは処理しない。
            var circuitWires = new List<object>();  // 線番付与回路記号リスト
            var obliqueLines = new List<Segment>(); // 斜め配線リスト

            // 区切り線を基準に配線の並び順をソートする
            elemInfo.ListWireElement.Sort((src, dst) => OrderInPageExt.CompareOrder(orderEnum, src, dst, separatedArea));

            foreach (var elem in elemInfo.ListWireElement)
            {
                SystemManager.Instance.LOGGER.DebugFormat("      Elem={0}", elem.Handle);

                // リセット、または線番数がゼロの場合は、線番生成して貼り付ける
                if (this.IsReset || string.IsNullOrEmpty(elem.GetWireNoSymbolHandle()))
                {
                    Symbol symbol = elem.GetSymbol(tran, db);
                    var seg = symbol as Segment;
                    if (seg == null)
                    {
                        // 配線以外の回路記号は後で処理
                        circuitWires.Add(symbol);
                    }
                    else if (seg.IsOblique()) // 斜め配線は後で処理
                    {
                        obliqueLines.Add(seg);
                    }
                    else
                    {
                        // The first straight segment creates the symbol when none was reused, and
                        // every later segment gets that same instance back.
                        wireNo = SetAndCreateWireNoSymbol(tran, db, seg, style, wireNo);
                    }
                }
            }

            // Oblique segments are handled after straight ones, so the symbol is positioned on a
            // straight segment whenever the group has one. Only a group of oblique segments alone
            // creates it on an oblique line.
            foreach (var oblique in obliqueLines)
            {
                wireNo = SetAndCreateWireNoSymbol(tran, db, oblique, style, wireNo);
            }

            // 線番更新
            if (wireNo != null)
            {
                var watariWires = new List<WatariSymbol>();
                foreach (var circ in circuitWires)
                {
                    CircuitWireSymbol circWire = circ as CircuitWireSymbol;
                    circWire.SetWireNoSymbol(tran, db, wireNo);
                    circWire.AppSave(tran, db);

                    // 渡り記号はリストに格納
                    WatariSymbol watariSym = circWire as WatariSymbol;
                    if (watariSym != null)
                    {
                        watariWires.Add(watariSym);
                        SystemManager.Instance.LOGGER.DebugFormat("渡りシンボル : handle={0}", watariSym.SignalCode);
                    }
                }

                if (prevCloneWireNos.Any())
                {
                    // Points the copy symbols that referenced the reused symbol at its updated
                    // state.
                    int count = WireNoUtils.ReplaceWireNoForClones(tran, db, wireNo, prevCloneWireNos);
                    SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボル情報更新：count={0}", count);
                }

                // 線番コピーシンボルの生成対応
                if (watariWires.Any())
                {
                    var creator = new DBWireCreator(this.workDbPath);

                    var watariHandles = watariWires.Select(sym => sym.Handle);
                    // Shared across all start elements, so a piece found from one start is not
                    // searched again from another of its elements.
                    var closedElems = new HashSet<string>();
                    var generateTargets = new HashSet<WireElement>();

                    foreach (var startElem in elemInfo.ListWireElement)
                    {
                        string startHandle = startElem.Handle;

                        // 既に接続先を探索済みの場合はスキップ
                        if (closedElems.Contains(startHandle) || watariWires.Any(w => w.Handle == startHandle))
                        {
                            SystemManager.Instance.LOGGER.DebugFormat("チェック不要、処理スキップ : handle={0}", startHandle);
                            continue;
                        }

                        // 接続された配線要素リスト
                        var separatedWire = new List<WireElement>();

                        // 渡りシンボルに接続するまで探索
                        // 渡りシンボルを回避できない場合、無限ループになってしまうため要注意
                        creator.SearchWire(startElem, dbelem =>
                        {
                            var symbol = dbelem.GetSymbol(tran, db);
                            var element = symbol as WireElement;
                            SystemManager.Instance.LOGGER.DebugFormat("線番コピーチェック : handle={0}", element.Handle);

                            // 接続先を収集
                            separatedWire.Add(element);
                            closedElems.Add(element.Handle);

                            // Stops the walk at a crossing symbol. The symbol is still added to
                            // the collected piece and to the visited set.
                            if (watariHandles.Contains(element.Handle))
                            {
                                SystemManager.Instance.LOGGER.DebugFormat("渡りシンボルに接続、探索中断 : handle={0}", element.Handle);
                                return false;
                            }

                            return true;
                        });

                        SystemManager.Instance.LOGGER.DebugFormat("分離された配線 : numWireElems={0}", separatedWire.Count());

                        // Primaryの線番を持つ場合はスキップ
                        if (separatedWire.Any(elem => elem is Segment && ((Segment)elem).IsWireNoPrimary))
                        {
                            SystemManager.Instance.LOGGER.InfoFormat("Primaryの線番を含む分離した配線、線番コピー不要 : count={0}", separatedWire.Count());
                            continue;
                        }

                        // 線番コピーシンボルが付与済みはスキップ
                        if (separatedWire.Any(elem => prevCloneWireNos.Any(clone => clone.TargetSegmentHandle == elem.Handle)))
                        {
                            SystemManager.Instance.LOGGER.InfoFormat("既に線番コピーシンボル付与済み、スキップ : count={0}", separatedWire.Count());
                            continue;
                        }

                        // 分離した配線を、より線番の配線位置が近い配線と判定するために、区切線を基準にソートする
                        separatedWire.Sort((src, dst) => OrderInPageExt.CompareOrder(orderEnum, src, dst, separatedArea));

                        // 分離した配線群で一つを基準とする
                        var selectedWire = separatedWire.FirstOrDefault(elem => elem is Segment);
                        if (selectedWire != null)
                        {
                            SystemManager.Instance.LOGGER.InfoFormat("線番コピー対象 : handle={0} (count={1})", selectedWire.Handle, separatedWire.Count());
                            generateTargets.Add(selectedWire);
                        }
                    }

                    // 線番コピーシンボル生成
                    if (generateTargets.Any())
                    {
                        int count = 0;

                        // Copies take the original symbol's style but with Position forced to 1.
                        // The position is then computed from the segment's midpoint with that
                        // style.
                        var cloneStyle = new StyleLineNumber(wireNo.GetStyle());
                        cloneStyle.Position = 1;

                        foreach (var enumTarget in generateTargets)
                        {
                            var segment = enumTarget as Segment;
                            var cloneNo = WireNoCloneSymbol.CreateCloneSymbol(tran, db, Matrix3d.Identity, wireNo, segment, cloneStyle);

                            // PageWireProcessor.ProcessSetWireNoCloneSymbol api から wrapper を取得した際の処理に合わせる。
                            Point3d wirePosition = WireNoUtils.CalcWireNoPosition(cloneStyle, segment, segment.GetMidPoint());
                            cloneNo.SetPosition(tran, db, wirePosition);
                            cloneNo.AppSave(tran, db);

                            count++;
                        }

                        SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボル生成 : count={0}", count);
                    }
                }
            }

            // Saving last keeps the number, digits, affixes and format set on a reused symbol; a
            // missing symbol is logged with the intended number.
            if (wireNo != null)
            {
                wireNo.AppSave(tran, db);
            }
            else
            {
                SystemManager.Instance.LOGGER.ErrorFormat("線番が作成できない。線番番号={0}", elemInfo.WireNumber);
            }
        }

        /// <summary>
        /// Creates a new number symbol at a position derived from the segment's midpoint and the
        /// style. Horizontal or vertical orientation comes from the segment angle, and the rotation
        /// from the style's radian value.
        /// </summary>
        WireNoSymbol CreateWireNo(Transaction tr, Database db, Segment seg, StyleLineNumber style)
        {
            // 線番の座標計算 配線の中点
            bool isHorizontal = MathUtility.IsHorizontalAngle(seg.GetAngle());
            Point3d position = MoveExecutor.GetWireNoMovePosition(style, seg, seg.GetMidPoint());

            // 線番記号取得、なかった場合は仕方なく作る
            var wireNo = WireNoSymbol.CreateSymbol(tr, db, Matrix3d.Identity, position, isHorizontal, style);
            wireNo.SetRotation(tr, db, style.Radian);  // ATTENTION

            return wireNo;
        }

        /// <summary>
        /// Creates the symbol only when none is given and marks that segment as primary, which the
        /// copy-symbol pass later relies on. Every call then links and saves the segment.
        /// </summary>
        WireNoSymbol SetAndCreateWireNoSymbol(Transaction tr, Database db, Segment segment, StyleLineNumber style, WireNoSymbol wireNo)
        {
            if (wireNo == null)
            {
                wireNo = CreateWireNo(tr, db, segment, style);
                segment.IsWireNoPrimary = true;
            }

            segment.SetWireNoSymbol(tr, db, wireNo);
            segment.AppSave(tr, db);

            return wireNo;
        }

        /// <summary>
        /// Reads the stored prefix, number, suffix and digit count for a symbol handle on a page.
        /// It needs exactly one matching row; with none or several, the ref values stay untouched
        /// and false is returned.
        /// </summary>
        bool GetWorkDbWireNo(DBConnection db, long pageNoId, string handle, ref int number, ref string prefix, ref string suffix, ref int digit)
        {
            string sql = string.Format("SELECT Prefix, Number, Suffix, Digit FROM DWG_SenbanSymbol WHERE Handle='{0}' AND PageNodeId={1}",
                (handle ?? "").Replace("'", "''"), pageNoId);
            SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", sql);
            DataTable result = db.Execute(sql);
            if (result.Rows.Count == 1)
            {
                prefix = result.Rows[0].Field<string>("Prefix");
                suffix = result.Rows[0].Field<string>("Suffix");
                number = (int)result.Rows[0].Field<long>("Number");
                digit = (int)result.Rows[0].Field<long>("Digit");
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the page's entry for the given key, creating it when missing. It also records
        /// any symbol handle the element carries. Callers here pass the per-wire key, not a wire
        /// number, and overwrite WireNumber right after.
        /// </summary>
        PageWireNoElement CreateWireNoElement(PageWireNo wireNo, WireElement elem, int num)
        {
            if (!wireNo.DictWireNoElement.ContainsKey(num))
            {
                wireNo.DictWireNoElement.Add(num, new PageWireNoElement() { WireNumber = num });
            }
            var wireInfo = wireNo.DictWireNoElement[num];
            {
                if (!string.IsNullOrEmpty(elem.GetWireNoSymbolHandle()))
                {
                    wireInfo.WireNoHandle.Add(elem.GetWireNoSymbolHandle());
                }
            }
            return wireInfo;
        }

        /// <summary>
        /// Registers a wire's elements on target pages under one per-wire key and decides their
        /// number. The counter advances only when a new number was used and at least one element
        /// landed on a target page.
        /// </summary>
        private int ProcessEachWire(DBConnection workDb, Wire wire, int wireNumber)
        {
            var pageWires = wire.GetAsPageWires();
            SystemManager.Instance.LOGGER.DebugFormat("Element Count={0}", pageWires.Count());

            int wrkWireNumber = -1;
            string wrkPrefix = "";
            string wrkSuffix = "";
            int wrkDigit = -1;
            bool isRegistered = false;
            int wireKey = this.wireKeyCounter++;
            // Only outside reset mode is a stored number looked up, using the first element that
            // references a symbol.
            if (!this.IsReset)
            {
                var elem = wire.GetElements().FirstOrDefault(dat => !string.IsNullOrEmpty(dat.GetWireNoSymbolHandle()));
                if (elem != null)
                {
                    SystemManager.Instance.LOGGER.DebugFormat("対象線番 {0}[{1}]", elem.Handle, wire.GetType().Name);
                    bool ret1 = GetWorkDbWireNo(workDb, elem.PageNodeId, elem.GetWireNoSymbolHandle(), 
                        ref wrkWireNumber, ref wrkPrefix, ref wrkSuffix, ref wrkDigit);
                    // A failed lookup leaves wrkWireNumber at -1, so the wire falls through to a
                    // newly assigned number.
                    if (!ret1)
                    {
                        SystemManager.Instance.LOGGER.FatalFormat("DBからの情報取得に失敗。PageNoId={0}:Handle={1}", elem.PageNodeId, elem.Handle);
                    }
                }
            }

            foreach (var pageWireEntry in pageWires)
            {
                // Elements on pages outside the targets are left out entirely; a wire with none on
                // target pages registers nothing.
                if (targetPageIds.Exists(nodeId => nodeId.Id == pageWireEntry.Key))
                {
                    foreach (var elem in pageWireEntry.Value.GetElements())
                    {
                        if (!dictNoWire.ContainsKey(elem.PageNodeId))
                        {
                            dictNoWire.Add(elem.PageNodeId, new PageWireNo() { PageNoId = elem.PageNodeId });
                        }
                        var dictNo = dictNoWire[elem.PageNodeId];
                        PageWireNoElement wrkWireNo = null;
                        // A stored number from the database wins over the running counter, along
                        // with its own digits and affixes.
                        if (wrkWireNumber >= 0)
                        {
                            wrkWireNo = CreateWireNoElement(dictNo, elem, wireKey);
                            wrkWireNo.WireNumber = wrkWireNumber;
                            wrkWireNo.Prefix = wrkPrefix;
                            wrkWireNo.Suffix = wrkSuffix;
                            wrkWireNo.Digits = wrkDigit;
                        }
                        else
                        {
                            wrkWireNo = CreateWireNoElement(dictNo, elem, wireKey);
                            wrkWireNo.WireNumber = wireNumber;
                            wrkWireNo.Prefix = this.projectStyle.Prefix;
                            wrkWireNo.Suffix = this.projectStyle.Suffix;
                            wrkWireNo.Digits = this.projectStyle.Digits;
                        }
                        isRegistered = true;
                        SystemManager.Instance.LOGGER.DebugFormat("   Page={0} : Handle={1} : Number={2} : Prefix={3} : Suffix={4}",
                            elem.PageNodeId, elem.Handle, wrkWireNo.WireNumber, wrkWireNo.Prefix, wrkWireNo.Suffix);
                        wrkWireNo.ListWireElement.Add(elem);
                    }
                }
            }

            // Example: the counter is 5 and the wire gets a new number on a target page, so 5 is
            // used and 6 is returned. A wire that kept its stored number, or had no target-page
            // elements, returns 5 unchanged.
            if ((wrkWireNumber < 0) && isRegistered)
            {
                wireNumber++;
            }

            return wireNumber;
        }

        /// <summary>
        /// Copies the query result into a hash set so that the many per-wire lookups are fast.
        /// </summary>
        private static ISet<IJEObjId> GetKakuteiWireNoSet(DBConnection workDb)
        {
            var query = new WireNoSymbolTableData();
            var sqliteResult = query.QueryKakuteiWireNo(workDb);
            var set = new HashSet<IJEObjId>();
            set.UnionWith(sqliteResult);
            return set;
        }

        private static ISet<IJEObjId> GetAllWatariSymbolSet(DBConnection workDb)
        {
            var query = new WatariSymbolTableData();
            return query.QueryAllPageHandles(workDb);
        }

        /// <summary>
        /// A wire with no wire numbers is never treated as fixed. Otherwise it is fixed when any
        /// element's page and symbol handle pair is in the fixed set.
        /// </summary>
        private static bool IsKakuteiWire(ISet<IJEObjId> kakuteiSet, Wire wire)
        {
            var wireNoSet = wire.GetWireNoSet();

            if (wireNoSet == null || !wireNoSet.Any())
            {
                return false;
            }

            var wireElements = wire.GetElements()
                .Select(elem => new IJEObjId(elem.PageNodeId, elem.GetWireNoSymbolHandle()))
                .Distinct();

            return wireElements.Any(kakuteiSet.Contains);
        }

        /// <summary>
        /// All on an empty sequence is true, so a wire with no elements counts as crossing-only and
        /// is skipped.
        /// </summary>
        private static bool IsWatariOnly(ISet<IJEObjId> watariSet, Wire wire)
        {
            var wireElements = wire.GetElements()
                .Select(elem => new IJEObjId(elem.PageNodeId, elem.Handle));

            return wireElements.All(watariSet.Contains);
        }
    }
}
