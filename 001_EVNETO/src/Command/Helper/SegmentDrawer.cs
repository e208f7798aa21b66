/*
 * Runs the interactive multi-wire drawing command. Draw loops over DrawNextSegmentBundle, which
 * takes a start from a mouse point, connection-point symbols or existing wires (first pass only),
 * asks for an end point and creates one main segment plus its sub segments in a transaction. After
 * each bundle, MergeSegmentBundle trims the new segments against overlapping circuit symbols,
 * merges them with neighbouring segments and renders nodes, collecting handles per line in
 * SegmentHandleHolder objects. When the user stops, wire numbers are set from terminal addresses,
 * wire number symbols removed by merges are deleted and WireInfoUpdater refreshes the connections.
 * Init must run before Draw, because it fills every field that the other methods read;
 * removedPrimaryWireNos and endPointOrderer are shared across the calls of one drawing session.
 */
namespace EVNETO.Command.Helper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    using log4net;

    using Valrolio.Quavirel.ApplicationServices;
    using Valrolio.Quavirel.ApplicationServices.Core;
    using Valrolio.Quavirel.DatabaseServices;
    using Valrolio.Quavirel.EditorInput;
    using Valrolio.Quavirel.Geometry;

    using EVNETO.Common.IJEApp;
    using EVNETO.Common.Interaction;
    using EVNETO.Common.Page;
    using EVNETO.Common.Utility;
    using EVNETO.ProjectObject;
    using EVNETO.PageObject;

    /// <summary>
    /// Segment描画クラス
    /// </summary>
    public class SegmentDrawer
    {
        /// <summary>選択用フィルタアイテム</summary>
        private IEnumerable<TypedValue> filterValues = null;

        /// <summary>Segment切削用ヘルパー</summary>
        private SegmentTrimTool trimTool = null;

        /// <summary>Segment編集クラス</summary>
        private SegmentEditor segmentEditor = null;

        /// <summary>PageNode情報</summary>
        private PageNode pageInfo = null;

        /// <summary>PageNode ID</summary>
        private long pageNodeId = -1;

        /// <summary>カレントドキュメント</summary>
        private Document doc = null;

        /// <summary>エディタ参照</summary>
        private Editor editor = null;

        /// <summary>DB参照</summary>
        private Database db = null;

        /// <summary>選択処理用フィルタ</summary>
        private SelectionFilter selectionFilter = null;

        /// <summary>プロジェクトツリーマネージャ</summary>
        private ProjectTreeManager projManager = null;

        /// <summary>DATファイルパス</summary>
        private string dbPath = null;

        /// <summary>WireNodeレンダラ</summary>
        private WireNodeRenderer nodeRenderer = null;

        /// <summary>接続除去線番記号リスト</summary>
        private List<WireNoSymbol> removedPrimaryWireNos = null;

        /// <summary>セグメント端点の並び順計算</summary>
        private SegmentEndPointOrderer endPointOrderer = null;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="pageInfo">PageNode情報</param>
        public SegmentDrawer(PageNode pageInfo)
        {
            // Only the page is stored here; the document, editor, database and helper objects stay
            // null until Init runs, so Draw before Init would fail on null fields. A null page is
            // tolerated by Init and TrimSegments, but the wire-based start path dereferences
            // pageInfo.Id directly.
            this.pageInfo = pageInfo;
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void Init()
        {
            // The active document is captured once, and the editor and database below are cached
            // from it, so every later transaction in this drawer works on this document even if
            // another document becomes active.
            this.doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            this.editor = this.doc.Editor;
            this.db = this.doc.Database;
            // The lock-layer filter is read inside a read transaction for the current page; the
            // lambda returns true to report success, and filterValues must be set here because the
            // next lines call ToArray on it.
            PageTransactionManager.GetForCurrentPage(this.doc, this.pageInfo).ReadThrowOnError((tran, db0, pageId) =>
            {
                // ロック情報を取得する
                this.filterValues = DwgInfoUtils.GetLockLayersFilterString(db0);
                return true;
            });
            // The same selection filter is shared by the trim helper and by SegmentMerger searches
            // in MergeSegment, so the lock-layer rules apply to both trimming and merging.
            this.selectionFilter = new SelectionFilter(this.filterValues.ToArray());
            this.trimTool = new SegmentTrimTool(this.selectionFilter);
            this.segmentEditor = new SegmentEditor(this.pageInfo, this.filterValues);
            this.projManager = SystemManager.Instance.ProjectTreeManager;
            // -1 stands for no page; this id is passed to every Segment creation and
            // PageObjectFactory in the class.
            this.pageNodeId = this.pageInfo != null ? this.pageInfo.Id.Id : -1;
            this.dbPath = projManager.CurrentWorkDB.Path;
            // The renderer is built with the lock-layer values and is later handed the handles
            // touched by each merge to draw nodes.
            this.nodeRenderer = new WireNodeRenderer(this.pageInfo, this.filterValues, false);
            // Starts empty per Init; MergeSegment appends the symbols each merge removes, and Draw
            // deletes them all in one transaction after the drawing loop.
            this.removedPrimaryWireNos = new List<WireNoSymbol>();
            // One orderer is shared: DrawNextSegmentBundle recalculates its order for wire starts,
            // and DrawSegmentBundle reads the resulting indices to decide which segment is tested
            // first for an end on an existing wire.
            this.endPointOrderer = new SegmentEndPointOrderer();
        }

        /// <summary>
        /// セグメント描画。
        /// </summary>
        /// <param name="config">SegmentDrawConfigインスタンス</param>
        /// <returns>配線情報の更新に成功した場合true</returns>
        public bool Draw(SegmentDrawConfig config)
        {
            // Stays null until the first bundle is drawn; after the loop, null is the only sign
            // that the user drew nothing.
            SegmentHandleHolder[] resultHollHandles = null;
            // The point monitor is disposed when the drawing loop ends, before wire numbers and
            // connection updates are processed.
            using (SegmentBundlePointMonitor pm = new SegmentBundlePointMonitor(this.editor, config))
            {
                // The 90-degree angle mode is set before any prompt so that every end point in
                // this session is read with it.
                pm.InputAngleMode = SegmentBundlePointMonitor.AngleMode.Angle90;
                // A null previous bundle makes DrawNextSegmentBundle ask for a new start;
                // afterwards each bundle continues from the last one drawn.
                SegmentBundle prevBundle = null;
                // Each pass draws one bundle; the loop ends only when DrawNextSegmentBundle
                // returns null, for example when the user cancels or enters no point.
                while (true)
                {
                    // 配線処理によるセグメント生成
                    bool hasKakudoCyoseiSeg = false;
                    // Filled through ref only when the point monitor produced a
                    // kakudoCyoseiSegBundle during this pass.
                    SegmentBundle kakudoCyoseiSegBundle = null;
                    SegmentBundle resultBundle =
                        this.DrawNextSegmentBundle(config, prevBundle, pm, ref hasKakudoCyoseiSeg, ref kakudoCyoseiSegBundle);
                    if (resultBundle == null)
                    {
                        // 配線コマンド終了
                        SystemManager.Instance.LOGGER.Info("セグメント生成無し、配線処理ループ終了");
                        break;
                    }
                    SystemManager.Instance.LOGGER.InfoFormat("セグメント生成有り、端点 : pos={0}", resultBundle);
                    // The holders are sized on the first bundle because the symbol and wire start
                    // paths overwrite config.NumSegments with the number picked; three picked
                    // symbols give three holders, index 0 for the main line and 1 and 2 for the
                    // sub lines.
                    if (prevBundle == null)
                    {
                        // 初回の配線時にhandlesListを初期化しておく
                        resultHollHandles = new SegmentHandleHolder[config.NumSegments];
                        for (int i = 0; i < config.NumSegments; i++)
                        {
                            resultHollHandles[i] = new SegmentHandleHolder();
                        }
                    }

                    // 今回作成分を結果リストに追加する
                    this.MergeSegmentBundle(resultBundle, resultHollHandles);
                    // When a kakudoCyoseiSegBundle was drawn it is the last piece on screen, so
                    // it, not the bundle just returned, becomes the start for the next pass.
                    if (hasKakudoCyoseiSeg)
                    {
                        // 角度調整線作成有りの場合
                        SystemManager.Instance.LOGGER.InfoFormat("終端の角度調整有り、端点 : pos={0}", kakudoCyoseiSegBundle);
                        this.MergeSegmentBundle(kakudoCyoseiSegBundle, resultHollHandles);
                        prevBundle = kakudoCyoseiSegBundle;
                    }
                    else
                    {
                        prevBundle = resultBundle;
                    }
                }
            } // using

            // Null here means the very first pass returned null, so no wire numbers or updates are
            // attempted and the command reports failure.
            if (resultHollHandles == null)
            {
                // 一本も線を描画していない場合
                return false;
            }

            // 線描画成功

            int wireIndex = 0;
            // wireIndex counts every handle group across all holders; a holder yields several
            // groups when MergeSegment delimited trimmed pieces.
            foreach (var holHandles in resultHollHandles)
            {
                foreach (var segHandles in holHandles.GetAsNestedEnumerable())
                {
                    // Each group is resolved to segments and given wire numbers from terminal
                    // addresses; the count is only logged.
                    int count = this.SetWireNoByTerminalAddressAll(segHandles);

                    SystemManager.Instance.LOGGER.InfoFormat("端子アドレスを持つ端子からの線番付与 : count={0} (index={1})", count, wireIndex);
                    wireIndex++;
                }
            } // foreach

            // Wire number symbols dropped by all merges are deleted once, in a single transaction,
            // after every segment has been processed.
            if (this.removedPrimaryWireNos.Any())
            {
                PageTransactionManager.GetForCurrentPage(this.pageInfo).ExecuteThrowOnError((tran, db, pageId) =>
                {
                    // The collected list is not cleared here, so it keeps its entries until Init
                    // creates a new list.
                    WireNoUtils.DeleteWireNosWithClones(tran, db, this.editor, this.removedPrimaryWireNos);
                    return true;
                });
            }

            // 配線によって関係が変わったものたちを、すべて更新する。
            var wireInfoUpdater = new WireInfoUpdater(this.pageInfo, this.filterValues);
            // All holders and their groups are flattened into one sequence of handles so the
            // updater sees every segment drawn in this session.
            var segs = resultHollHandles
                .SelectMany(list => list.GetAsNestedEnumerable())
                .SelectMany(list => list);
            string messageForUser = null;
            // A negative result is only logged; the return value of Draw is decided by whether the
            // updater produced a message for the user.
            int esulut = wireInfoUpdater.ExecuteUpdate(this.doc, segs, ref messageForUser);
            if (esulut < 0)
            {
                SystemManager.Instance.LOGGER.WarnFormat($"許されない配線の接続、処理キャンセル");
            }

            // 配線情報更新結果メッセージ
            bool isUpdateSuccessful = true;
            // Any non-blank message is shown in a message box and turns the result to false,
            // although the drawn segments remain in the drawing.
            if (!string.IsNullOrWhiteSpace(messageForUser))
            {
                SystemManager.Instance.LOGGER.Debug(messageForUser);
                MessageBox.Show(messageForUser);
                isUpdateSuccessful = false;
            }

            return isUpdateSuccessful;
        }

        /// <summary>
        /// 描画したSegmentBundleセグメントの結合処理
        /// </summary>
        /// <param name="segBundle">結合したいセグメント</param>
        /// <param name="resultHandlesList">マージ済みのセグメントハンドルリスト</param>
        private void MergeSegmentBundle(SegmentBundle segBundle, SegmentHandleHolder[] resultHandlesList)
        {
            // Holder 0 always receives the main segment and holder i+1 the sub segment i, so the
            // array must hold at least NumSegments entries; when the merge yields no end segment
            // the bundle's handle becomes null.
            var mainSeg = this.MergeSegment(segBundle.GetMainSegmentHandle(), resultHandlesList[0]);
            segBundle.SetMainSegmentHandle(mainSeg?.Handle);
            // NumSegments 1 runs no iterations; with 3 lines, sub handles 0 and 1 are merged into
            // holders 1 and 2.
            for (int i = 0; i < segBundle.NumSegments - 1; i++)
            {
                var subSeg = this.MergeSegment(segBundle.GetSubSegmentHandle(i), resultHandlesList[i + 1]);
                segBundle.SetSubSegmentHandle(i, subSeg?.Handle);
            }
        }

        /// <summary>
        /// Segmentのハンドル文字列からのSegment結合処理
        /// </summary>
        /// <param name="segmentHandle">結合したいセグメント</param>
        /// <param name="resultHandles">マージ済みのセグメントハンドルリスト</param>
        /// <returns>結合後の終端セグメント</returns>
        private Segment MergeSegment(string segmentHandle, SegmentHandleHolder resultHandles)
        {
            Segment segment = null;
            // The handle is resolved in a read transaction; the cast throws if the element is some
            // other wire type, while a missing element stays null.
            PageTransactionManager.GetForCurrentPage(this.doc, this.pageInfo).ReadThrowOnError((tran, db0, pageId) =>
            {
                var factory0 = new PageObjectFactory(tran, db0, pageId);
                segment = (Segment)factory0.GetWireElement(DwgInfoUtils.ToObjectId(db0, segmentHandle));
                return true;
            });
            // A segment that cannot be loaded is only logged, and the caller then stores a null
            // handle in the bundle.
            if (segment == null)
            {
                SystemManager.Instance.LOGGER.WarnFormat("マージ対象のセグメントを取得できませんでした。ハンドル={0}", segmentHandle);
                return null;
            }
            return this.MergeSegment(segment, resultHandles);
        }

        /// <summary>
        /// 指定したSegmentの結合処理
        /// </summary>
        /// <param name="segment">結合したいセグメント</param>
        /// <param name="resultHandles">マージ済みのセグメントハンドルリスト</param>
        /// <returns>結合後の終端セグメント</returns>
        private Segment MergeSegment(Segment segment, SegmentHandleHolder resultHandles)
        {
            // The original to-point is taken before trimming and merging, and is the reference
            // used below to find which resulting segment is the new end.
            SystemManager.Instance.LOGGER.InfoFormat("== セグメントマージ処理 ==: 対象セグメント={0}", segment.Handle);

            // 現在のセグメントの始端または終端座標
            Point3d segmentEndPoint = segment.GetToPoint();

            // The segment is modified when trimming.
            var existsTrimmedSegment = false;

            // 回路記号トリム処理Before。セグメント削除&新規作成ではなく、回路記号トリムパスを使用する。→後でSegmentMergerで削除される。
            IEnumerable<Segment> breaks = this.TrimSegments(segment.Handle);
            // TrimSegments returns non-null whenever a circuit symbol overlaps the segment, even
            // if no cut was made; null means the segment is processed as a single piece.
            if (breaks != null)
            {
                SystemManager.Instance.LOGGER.InfoFormat("セグメントトリム実行→結果 : count={0}", breaks.Count());
                // With trimming, a delimiter opens a new handle group, each piece is followed by
                // its own delimiter and one more closes the run, so the pieces on either side of a
                // symbol end up in separate groups.
                resultHandles.Delimit();
                existsTrimmedSegment = true;
            }
            else
            {
                SystemManager.Instance.LOGGER.Info("セグメントトリム無し");
                // Without trimming, the segment itself is the only piece, so the loop below runs
                // once.
                breaks = new List<Segment>() { segment };
            }

            // Counted once for logging; for trimmed results the sequence is a HashSet, so piece
            // order is not guaranteed.
            var totalSegCount = breaks.Count();
            Segment endSegment = null;
            int index = 0;
            // 回路記号トリムBefore済みのセグメントをループする。
            foreach (Segment seg in breaks)
            {
                SystemManager.Instance.LOGGER.InfoFormat("セグメントマージ・ノード付与処理({0}/{1})", index, totalSegCount);
                // The set starts with the piece's own handle and later absorbs the merge results,
                // so duplicate handles are kept once.
                var handles = new HashSet<string>() { seg.Handle };

                // Each piece is merged in its own transaction; a failure aborts only that piece,
                // while pieces already committed stay merged.
                using (Transaction tran = this.doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // The search looks for segments this piece can be merged with, using the
                        // lock-layer filter; a null merger or one that needs no merge leaves the
                        // piece unchanged.
                        var merger = SegmentMerger.SearchAndCreateSegmentMerger(tran, this.db, this.editor, this.pageInfo, this.selectionFilter, seg, null);
                        if (merger != null && merger.IsRequireMerge())
                        {
                            // MergeAll can return null, which only means there are no extra
                            // handles to add to the set.
                            var results = merger.MergeAll(tran, this.db);

                            // API戻り値の結果格納 (MergeAllはnullを返し得る)
                            if (results != null)
                            {
                                handles.UnionWith(results);
                            }

                            SystemManager.Instance.LOGGER.InfoFormat("セグメントマージ実行({0}/{1}) : result={2}", index, totalSegCount, handles.Count());

                            // Wire number symbols made obsolete by this merge are kept for
                            // deletion at the end of Draw.
                            this.removedPrimaryWireNos.AddRange(merger.RemovedPrimaryWireNoSymbols);

                            // The last result segment is the one that can still reach the original
                            // end point.
                            var lastSegment = merger.ResultSegments.LastOrDefault();
                            if (lastSegment != null)
                            {
                                // If the merged segment starts at the original end, its points are
                                // swapped so it ends there; for example, a result from (10,0) to
                                // (0,0) with original end (10,0) becomes (0,0) to (10,0) and then
                                // passes the test below.
                                if (lastSegment.GetFromPoint().IsEqualTo(segmentEndPoint))
                                {
                                    // マージに使用したセグメントの始端と合致
                                    lastSegment.SetPoints(tran, this.db, lastSegment.GetToPoint(), lastSegment.GetFromPoint());
                                    lastSegment.AppSave(tran, this.db);
                                }
                                // Only a segment ending exactly at the original to-point becomes
                                // the end segment, so the next bundle connects at that point.
                                if (lastSegment.GetToPoint().IsEqualTo(segmentEndPoint))
                                {
                                    endSegment = lastSegment;
                                    SystemManager.Instance.LOGGER.InfoFormat("セグメントマージ結果終端セグメント({0}/{1}) : handle={2}", index, totalSegCount, endSegment.Handle);
                                }
                            }
                        }
                        else
                        {
                            SystemManager.Instance.LOGGER.InfoFormat("セグメントマージ不要({0}/{1})", index, totalSegCount);
                            // An unmerged piece becomes the end segment only if it reaches the
                            // original end; for trimmed pieces that is just the last one, and if
                            // none matches the method returns null.
                            if (seg.GetToPoint().IsEqualTo(segmentEndPoint))
                            {
                                endSegment = seg;
                            }
                        }

                        tran.Commit();
                    }
                    catch (System.Exception)
                    {
                        // The transaction is aborted and the exception rethrown, so Draw stops
                        // without post-processing.
                        tran.Abort();
                        throw;
                    }
                } // using

                // Nodes are rendered after the commit, for every handle touched by this merge,
                // including segments absorbed from the neighbourhood.
                int nodeRendered = this.nodeRenderer.RenderNodes(this.doc, handles);
                SystemManager.Instance.LOGGER.InfoFormat("ノード描画({0}/{1}) : count={2}", index, totalSegCount, nodeRendered);

                // All touched handles go into the current group, so later wire numbering and
                // updates also cover merged neighbours.
                resultHandles.AppendAll(handles);
                if (existsTrimmedSegment)
                {
                    resultHandles.Delimit();
                }

                index++;
            } // foreach

            if (existsTrimmedSegment)
            {
                resultHandles.Delimit();
            }

            SystemManager.Instance.LOGGER.InfoFormat("== セグメントマージ処理 - 終了 == : 対象セグメント={0}", segment.Handle);

            // May be null when no piece ends at the original end point; the caller then stores a
            // null handle.
            return endSegment;
        }

        /// <summary>
        /// 新規の始端点を入力し、新規SegmentBundleを作成する。
        /// </summary>
        /// <param name="config">SegmentDrawConfigインスタンス</param>
        /// <param name="pm">SegmentBundlePointMonitorインスタンス</param>
        /// <returns>新規SegmentBundleインスタンス</returns>
        private SegmentBundle CreateNewSegmentBundle(SegmentDrawConfig config, SegmentBundlePointMonitor pm)
        {
            SegmentBundle newBundle = null;

            // The start mode decides how the first bundle is built; any flag other than these four
            // throws NotSupportedException.
            switch (config.MultiSegmentStartFlg)
            {
                // Horizontal and Vertical both start from a single picked point; the direction is
                // kept in the bundle's StartFlg.
                case MultiSegmentsStartFlg.Horizontal:
                case MultiSegmentsStartFlg.Vertical:
                    // マウス位置から始端を入力する場合の処理
                    newBundle = this.CreateNewSegmentBundleByMousePos(config, pm);
                    break;
                case MultiSegmentsStartFlg.Symbol:
                    // シンボルから始端を入力する場合の処理
                    newBundle = this.CreateNewSegmentBundleBySymbol(config, pm);
                    break;
                case MultiSegmentsStartFlg.Wire:
                    // 別ワイヤから(を基に)始端を入力する場合の処理（移設処理）
                    newBundle = this.CreateNewSegmentBundleByWire(config, pm);
                    break;
                default:
                    throw new NotSupportedException();
            }

            // Null means the user cancelled in one of the start paths, which ends Draw's loop
            // before any segment exists.
            if (newBundle == null)
            {
                return null;
            }

            SystemManager.Instance.LOGGER.InfoFormat("セグメント始端 : pos={0}", newBundle);

            return newBundle;
        }

        /// <summary>
        /// ユーザー指定位置（マウスカーソール位置）から新規SegmentBundleを作成する。
        /// </summary>
        /// <param name="config">SegmentDrawConfigインスタンス</param>
        /// <param name="pm">SegmentBundlePointMonitorインスタンス</param>
        /// <returns>新規SegmentBundleインスタンス</returns>
        private SegmentBundle CreateNewSegmentBundleByMousePos(SegmentDrawConfig config, SegmentBundlePointMonitor pm)
        {
            // AllowNone lets the user press Enter; any status other than OK returns null and so
            // ends the drawing command.
            PromptPointOptions promptOptions = new PromptPointOptions(string.Format("\n配線の{0}を選択", "始端"))
            {
                AllowNone = true
            };

            var promptResult = this.editor.GetPoint(promptOptions);

            if (promptResult.Status == PromptStatus.OK)
            {
                Point3d startPoint = promptResult.Value;
                // ジグ始点はコネクタにスナップ
                Point3d? snapPoint = pm.SnapToNearestConnector(promptResult.Value);
                if (snapPoint != null)
                {
                    startPoint = snapPoint.Value;
                }

                // Model座標の符号を合わせる。（Y軸は反転させる。X軸はそのままで可）
                decimal mainSegmentToVOffset = -config.VerticalInterval;
                decimal subSegmentToHOffset = config.HorizontalInterval;

                // Only the main start point is set here; sub lines are placed through the two
                // interval offsets, for example intervals 5 and 5 give -5 vertically and 5
                // horizontally.
                SegmentBundle newBundle = new SegmentBundle(config.NumSegments, mainSegmentToVOffset, subSegmentToHOffset);
                newBundle.MainSegFromPoint = startPoint;
                // The flag is copied from the config, so this path always yields Horizontal or
                // Vertical.
                newBundle.StartFlg = config.MultiSegmentStartFlg;

                return newBundle;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// ユーザー指定位置（シンボル）から新規SegmentBundleを作成する。
        /// </summary>
        /// <param name="config">SegmentDrawConfigインスタンス</param>
        /// <param name="pm">SegmentBundlePointMonitorインスタンス</param>
        /// <returns>新規SegmentBundleインスタンス</returns>
        private SegmentBundle CreateNewSegmentBundleBySymbol(SegmentDrawConfig config, SegmentBundlePointMonitor pm)
        {
            // One transaction manager serves the helper-symbol setup, the selection reads and the
            // cleanup in finally.
            var ptm = PageTransactionManager.GetForCurrentPage(this.pageInfo);

            // Current Pageから回路接続点シンボルを取得し、プレビュー用に補助線を配置する
            try
            {
                // Every connection point found by selecting everything gets a helper symbol, so
                // the user has something to pick; the finally block clears the temporary layer
                // whether a bundle, null or an exception leaves this method.
                ptm.ExecuteThrowOnError((tran, db0, pageId) =>
                {
                    var selRes = doc.Editor.SelectAll();
                    var symbolInfos = pm.GetConnectionPointsFromSelectionResult(selRes);
                    var matrix = doc.Editor.CurrentUserCoordinateSystem;
                    foreach (var symbolInfo in symbolInfos)
                    {
                        ConnectionPointSymbol.CreateSymbol(tran, db0, matrix, symbolInfo.Value, symbolInfo.Key);
                    }
                    return true;
                });
                // The monitor is switched to symbol mode before the selection prompt starts.
                pm.MonitorMode = MonitorMode.Symbol;

                PromptSelectionOptions pso = new PromptSelectionOptions();
                pso.MessageForAdding = "\n接続点の選択:";
                // The filter allows only entities on the layer named Temporary, so the user can
                // pick only the helper symbols just placed.
                SelectionFilter filter = new SelectionFilter(new TypedValue[] {
                    new TypedValue((int)DxfCode.LayerName, "Temporary"),
                });
                PromptSelectionResult res;
                List<ConnectionPointSymbol> symbols;
                // The prompt repeats until 2 to 4 points with one common direction are chosen; a
                // cancelled or empty selection returns null.
                while (true)
                {
                    res = this.editor.GetSelection(pso, filter);
                    if (res.Status != PromptStatus.OK)
                    {
                        return null;
                    }

                    // The list is rebuilt on every attempt so symbols from a rejected selection
                    // are not carried over.
                    symbols = new List<ConnectionPointSymbol>();
                    ptm.ExecuteThrowOnError((tran, db0, pageId) =>
                    {
                        foreach (var objId in res.Value.GetObjectIds())
                        {
                            var symbol = new ConnectionPointSymbol(objId);
                            if (symbol != null)
                            {
                                symbol.AppLoad(tran, db0);
                                symbols.Add(symbol);
                            }
                        }
                        return true;
                    });

                    if (symbols.Count == 0)
                    {
                        return null;
                    }

                    // More than one direction group means the selection mixes directions; the
                    // message is shown and the loop asks again.
                    var pointGroups = symbols.GroupBy(a => a.PointDirection);
                    if (pointGroups.Count() > 1)
                    {
                        MessageBox.Show("選択されたポイントは、配線の方向が異なります。");
                        // 選択した配線の方向に一貫性がない場合は再入力を促す。
                    }
                    else
                    {
                        // 最大4ポイント
                        if (symbols.Count >= 2 && symbols.Count <= 4)
                        {
                            // Leaving the loop here guarantees 2 to 4 symbols sharing one
                            // direction.
                            break;
                        }
                        else
                        {
                            MessageBox.Show("選択可能なポイント数は、2個以上4個以下になります。");
                            // 範囲外の場合は再入力を促す。
                        }
                    }
                }

                // The number of lines drawn now follows the selection, which also sizes the handle
                // holders in Draw.
                config.NumSegments = symbols.Count;

                // Model座標の符号を合わせる。（Y軸は反転させる。X軸はそのままで可）
                decimal mainSegmentToVOffset = -config.VerticalInterval;
                decimal subSegmentToHOffset = config.HorizontalInterval;

                SegmentBundle newBundle = new SegmentBundle(config.NumSegments, mainSegmentToVOffset, subSegmentToHOffset);
                // One offset per sub line, so 3 symbols give arrays of length 2.
                newBundle.SubSegFromPointOffset = new Vector3d[symbols.Count - 1];
                newBundle.SubSegToPointOffset = new Vector3d[symbols.Count - 1]; // 操作中にすべて配線を移動させるため、事前に終点位置を生成される。

                // The first symbol's direction decides the layout; Top or Bottom connections are
                // ordered left to right, and the leftmost becomes the main start.
                if (symbols.First().PointDirection == Direction.Top || symbols.First().PointDirection == Direction.Bottom)
                {
                    newBundle.StartFlg = MultiSegmentsStartFlg.Vertical;
                    symbols = symbols.OrderBy(a => a.Position.X).ToList();

                    newBundle.MainSegFromPoint = symbols[0].Position;
                    for (int i = 0; i < symbols.Count - 1; i++)
                    {
                        // The offset is the part of the spacing beyond the regular interval; with
                        // symbols at X 0, 10 and 20 and an interval of 5, the offsets are 10-0-5=5
                        // and 20-0-10=10, and the end offsets keep only those X values.
                        Vector3d offsetVector =
                            new Vector3d(symbols[i + 1].Position.X - symbols[0].Position.X - (double)subSegmentToHOffset * (i + 1), symbols[i + 1].Position.Y - symbols[0].Position.Y, 0);
                        newBundle.SubSegFromPointOffset[i] = offsetVector;
                        newBundle.SubSegToPointOffset[i] = new Vector3d(offsetVector.X, 0, 0);
                    }
                }
                else
                {
                    // Other directions are ordered from top to bottom, and the topmost symbol
                    // becomes the main start.
                    newBundle.StartFlg = MultiSegmentsStartFlg.Horizontal;
                    symbols = symbols.OrderByDescending(a => a.Position.Y).ToList();

                    newBundle.MainSegFromPoint = symbols[0].Position;
                    for (int i = 0; i < symbols.Count - 1; i++)
                    {
                        // With symbols at Y 0, -10 and -20 and a vertical interval of 5 (offset
                        // -5), the offsets are -10+5=-5 and -20+10=-10, and the end offsets keep
                        // only these Y values.
                        Vector3d offsetVector =
                            new Vector3d(symbols[i + 1].Position.X - symbols[0].Position.X, symbols[i + 1].Position.Y - symbols[0].Position.Y - (double)mainSegmentToVOffset * (i + 1), 0);
                        newBundle.SubSegFromPointOffset[i] = offsetVector;
                        newBundle.SubSegToPointOffset[i] = new Vector3d(0, offsetVector.Y, 0);
                    }
                }

                return newBundle;
            }
            finally
            {
                // Runs on every exit, so the helper symbols never stay in the drawing after this
                // prompt.
                ptm.ExecuteThrowOnError((tran, db0, pageId) =>
                {
                    TemporarySymbol.ClearTemporaryLayer(tran, this.editor);
                    return true;
                });
            }
        }

        /// <summary>
        /// ユーザー指定位置（配線）から新規SegmentBundleを作成する。
        /// </summary>
        /// <param name="config">SegmentDrawConfigインスタンス</param>
        /// <param name="pm">SegmentBundlePointMonitorインスタンス</param>
        /// <returns>新規SegmentBundleインスタンス</returns>
        private SegmentBundle CreateNewSegmentBundleByWire(SegmentDrawConfig config, SegmentBundlePointMonitor pm)
        {
            // One transaction manager serves the marker placement, the segment reads and the
            // cleanup.
            var ptm = PageTransactionManager.GetForCurrentPage(this.pageInfo);

            try
            {
                // The monitor is put in wire mode before the first entity prompt.
                pm.MonitorMode = MonitorMode.Wire;

                // Only Line entities can be picked, and AllowNone below lets Enter end the picking
                // early.
                PromptEntityOptions peo = new PromptEntityOptions("\nワイヤの選択");
                // ワイヤ
                peo.AddAllowedClass(typeof(Line), true);
                // Enterキー押下で選択終了
                peo.AllowNone = true;

                List<PromptEntityResult> results;
                List<Segment> segments;
                while (true)
                {
                    // The temporary layer is cleared at the start of each attempt, so markers from
                    // a rejected selection disappear.
                    ptm.ExecuteThrowOnError((tran, db0, pageId) =>
                    {
                        TemporarySymbol.ClearTemporaryLayer(tran, this.editor);
                        return true;
                    });
                    results = new List<PromptEntityResult>();
                    // At most four wires are picked; a fifth prompt never appears.
                    for (int i = 0; i < 4; i++)
                    {
                        var res = this.editor.GetEntity(peo);
                        // Enter keeps the picks made so far, while Cancel or Error discards them
                        // all, which then returns null below.
                        if (res.Status != PromptStatus.OK)
                        {
                            // Enterキー押下またはEscキー押下
                            if (res.Status != PromptStatus.Cancel && res.Status != PromptStatus.Error)
                            {
                                // Enterキー押下で選択終了
                                break;
                            }
                            else
                            {
                                // Escキー押下で選択を取り消す
                                results.Clear();
                                break;
                            }
                        }
                        results.Add(res);
                        // A marker is saved at each picked point in its own transaction so the
                        // user sees what has been chosen.
                        ptm.ExecuteThrowOnError((tran1, db1, pageId) =>
                        {
                            Matrix3d matrix = this.doc.Editor.CurrentUserCoordinateSystem;
                            var mpSemp = LineSelectionPointSymbol.CreateSymbol(tran1, db1, matrix, res.PickedPoint);
                            mpSemp.AppSave(tran1, db1);
                            return true;
                        });
                    }

                    // No picks, whether from Escape or from Enter at the first prompt, ends the
                    // start selection with null.
                    if (results.Count == 0)
                    {
                        return null;
                    }

                    // A single pick falls here, shows the range message and starts a new attempt.
                    if (results.Count < 2 || results.Count > 4)
                    {
                        MessageBox.Show("選択可能な配線数は、2本以上4本以下になります。");
                        // 範囲外の場合は再入力を促す。
                        continue;
                    }

                    // Each picked line is loaded as a Segment on the current page, which requires
                    // pageInfo to be set.
                    segments = new List<Segment>();
                    ptm.ExecuteThrowOnError((tran, db0, pageId) =>
                    {
                        foreach (var result in results)
                        {
                            var seg = new Segment(result.ObjectId, this.pageInfo.Id.Id);
                            seg.AppLoad(tran, db0);
                            segments.Add(seg);
                        }
                        return true;
                    });

                    // Oblique wires and mixed horizontal and vertical wires both show a message
                    // and repeat the picking.
                    if (segments.Any(a => a.IsOblique()))
                    {
                        MessageBox.Show("水平または垂直の配線を選択して下さい。");
                    }
                    else
                    {
                        var directionGroups = segments.GroupBy(a => a.IsVertical());
                        if (directionGroups.Count() > 1)
                        {
                            MessageBox.Show("同一方向の配線を選択してください。");
                            // 選択した配線の方向に一貫性がない場合は再入力を促す。
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                // The number of lines drawn now follows the number of wires picked.
                config.NumSegments = segments.Count;

                // Model座標の符号を合わせる。（Y軸は反転させる。X軸はそのままで可）
                decimal mainSegmentToVOffset = -config.VerticalInterval;
                decimal subSegmentToHOffset = config.HorizontalInterval;

                SegmentBundle newBundle = new SegmentBundle(config.NumSegments, mainSegmentToVOffset, subSegmentToHOffset);
                newBundle.SubSegFromPointOffset = new Vector3d[segments.Count - 1];
                newBundle.SubSegToPointOffset = null; // 配線指定の場合は、終点位置はマウス位置から算出

                // Horizontal wires give a Vertical start: the main start uses the first pick's X
                // on the first wire's Y, and each offset is a pure Y difference in pick order;
                // wires at Y 0 and -5 picked at X 12 give start (12,0) and offset (0,-5).
                if (segments[0].IsHorizontal())
                {
                    newBundle.StartFlg = MultiSegmentsStartFlg.Vertical;
                    newBundle.MainSegFromPoint = new Point3d(results[0].PickedPoint.X, segments[0].GetFromPoint().Y, 0);
                    for (int i = 0; i < segments.Count - 1; i++)
                    {
                        newBundle.SubSegFromPointOffset[i] = new Vector3d(0, segments[i + 1].GetFromPoint().Y - segments[0].GetFromPoint().Y, 0);
                    }
                }
                else
                {
                    // Vertical wires give a Horizontal start, mirrored: the main start uses the
                    // first wire's X and the pick's Y, and each offset is a pure X difference.
                    newBundle.StartFlg = MultiSegmentsStartFlg.Horizontal;
                    newBundle.MainSegFromPoint = new Point3d(segments[0].GetFromPoint().X, results[0].PickedPoint.Y, 0);
                    for (int i = 0; i < segments.Count - 1; i++)
                    {
                        newBundle.SubSegFromPointOffset[i] = new Vector3d(segments[i + 1].GetFromPoint().X - segments[0].GetFromPoint().X, 0, 0);
                    }
                }

                return newBundle;
            }
            finally
            {
                // Runs on every exit so the pick markers never stay behind.
                ptm.ExecuteThrowOnError((tran, db0, pageId) =>
                {
                    TemporarySymbol.ClearTemporaryLayer(tran, this.editor);
                    return true;
                });
            }
        }

        /// <summary>
        /// 配線の始端を入力し、SegmentBundleを作成する。
        /// </summary>
        /// <param name="config">SegmentDrawConfigインスタンス</param>
        /// <param name="prevBundle">直近セグメント</param>
        /// <param name="pm">SegmentBundlePointMonitorインスタンス</param>
        /// <param name="hasKakudoCyoseiSeg">[In/Out] Modalモードチェック、角度調整線作成結果</param>
        /// <param name="kakudoCyoseiSegBundle">[Out]角度調整線セグメント</param>
        /// <returns>新規SegmentBundleインスタンス</returns>
        private SegmentBundle DrawNextSegmentBundle(
            SegmentDrawConfig config, SegmentBundle prevBundle, SegmentBundlePointMonitor pm, ref bool hasKakudoCyoseiSeg, ref SegmentBundle kakudoCyoseiSegBundle)
        {
            // Stays null only when the first start prompt is cancelled.
            SegmentBundle newBundle = null;
            bool isSubSegmentChange = false;

            Segment prevMainSegment = null;
            // Empty defaults let later calls run safely when there are no previous segments to
            // adjust.
            Segment[] prevSubsegs = new Segment[0];
            Point3d[] subSegOtherTerms = new Point3d[0];
            // Only the first pass asks for a start; later passes copy the previous bundle and
            // continue from its end.
            if (prevBundle == null)
            {
                // 最初の配線時の始端の位置表示
                newBundle = this.CreateNewSegmentBundle(config, pm);
            }
            else
            {
                // 続く配線時の、直近セグメントの終端と結合する場合の処理
                newBundle = new SegmentBundle(prevBundle);
                // The previous bundle ended on an existing wire, as decided in DrawSegmentBundle.
                if (prevBundle.IsEndWithWire)
                {
                    newBundle.Previous = null; // 2024-9-5 結合セグメントの配線で外側配線が消える回帰対応
                    // The sub lines now start where the previous ones ended, and their ends are
                    // left free to follow the next end point.
                    newBundle.SubSegFromPointOffset = prevBundle.SubSegToPointOffset;
                    newBundle.SubSegToPointOffset = null; // [2023/12/15] 配線の終点がwireの配線の場合は、wireへ結合のためSubの接続部分は自由になる。
                    // A zero-length previous main segment has no direction of its own, so the
                    // previous start flag is kept; otherwise the flag follows the previous
                    // bundle's angle.
                    if (prevBundle.MainSegFromPoint == prevBundle.MainSegToPoint)
                    {
                        // W-LA-01 コネクタ配置→回路シンボル配置→配線の移設で接続したコネクタからの配線 を考慮
                        newBundle.StartFlg = prevBundle.StartFlg;
                    }
                    else
                    {
                        newBundle.StartFlg = prevBundle.IsHorizontalAngle() ? MultiSegmentsStartFlg.Horizontal : MultiSegmentsStartFlg.Vertical;
                    }

                    // The config flag is switched to Wire for the rest of the session, which
                    // changes the symbol check below and the order calculation on later passes.
                    config.MultiSegmentStartFlg = MultiSegmentsStartFlg.Wire;
                }
                else
                {
                    // For symbol starts, the previous end offsets are reused only when the
                    // previous bundle was the first one or the direction did not change.
                    if (config.MultiSegmentStartFlg == MultiSegmentsStartFlg.Symbol)
                    {
                        if (prevBundle.SubSegToPointOffset != null)
                        {
                            if (prevBundle.Previous == null || (prevBundle.IsHorizontalAngle() && prevBundle.Previous.IsHorizontalAngle()) || (prevBundle.IsVerticalAngle() && prevBundle.Previous.IsVerticalAngle()))
                            {
                                // 直近がシンボルからの配線で、さらにその直近もシンボルからの同じ方向の配線である場合。
                                newBundle.SubSegFromPointOffset = prevBundle.SubSegToPointOffset;
                                newBundle.SubSegToPointOffset = prevBundle.SubSegToPointOffset;
                            }
                        }
                    }

                    // The previous segments are loaded and their sub segments shortened so the
                    // preview does not show them; their original ends are kept for restoring.
                    if (this.GetMainAndSubSegment(prevBundle, out prevMainSegment, out prevSubsegs))
                    {
                        // 直近のSegmentBundleを結合対象にする。
                        subSegOtherTerms = this.HideSubSegments(prevSubsegs);
                        // Marks that the previous bundle was changed and must be reconnected after
                        // the end point is known, or restored on cancel.
                        isSubSegmentChange = true;
                    }
                    else
                    {
                        SystemManager.Instance.LOGGER.Warn("直近のサブセグメントの取得に失敗しました。");
                    }
                }
            }

            // A cancelled start ends the drawing loop in Draw.
            if (newBundle == null)
            {
                return null;
            }

            // The monitor previews this bundle while the user moves the cursor toward the end
            // point.
            pm.CurrentSegmentBundle = newBundle;
            pm.UseBasePoint = true;

            // ここまででユーザー調整を除く、多重配線指定の配線を描くために最低限必要な情報を取得しきれた
            PageTransactionManager ptm;
            PromptPointResult promptResult;
            // Each keyword changes a monitor option and prompts again; any other status ends the
            // loop.
            while (true)
            {
                editor.WriteMessage("\n");
                promptResult = this.editor.GetPoint(pm.GetPointOptions("終端"));
                if (promptResult.Status != PromptStatus.Keyword)
                {
                    break;
                }

                pm.SetKeywordOption(promptResult.StringResult);
            }

            // Cancel or no input ends the command: the shortened previous sub segments get their
            // original ends back before returning null.
            if (promptResult.Status != PromptStatus.OK)
            {
                SystemManager.Instance.LOGGER.Info("配線処理 : 選択点無し");
                if (isSubSegmentChange)
                {
                    // 変更した直近のSegmentBundleを元に戻す。
                    this.RevealSubSegments(prevSubsegs, subSegOtherTerms);
                }

                return null;
            }

            // The end-point order is calculated only for a wire start with no previous segments;
            // otherwise the order from an earlier pass stays in effect.
            if (config.MultiSegmentStartFlg == MultiSegmentsStartFlg.Wire && !isSubSegmentChange)
            {
                // 回線移設で、直近の配線が移設対象線ではない場合
                this.endPointOrderer.CalcSegmentBundleOrder(newBundle);
            }

            // 配線描画の終端位置
            Point3d nextPoint = pm.ResultPoint;

            // The end point is snapped to a nearby symbol in its own transaction before any
            // segment is created.
            ptm = PageTransactionManager.GetForCurrentPage(this.pageInfo);
            ptm.ExecuteThrowOnError((tran, db0, pageId) =>
            {
                // 終端位置を近傍のシンボルにスナップさせ、メインセグメントの終端を合わせる。
                var trimResult = this.trimTool.SnapToNeighborSymbol(tran, db0, this.editor, this.pageNodeId, pm.ResultPoint, 0.01);
                // The snap shift is added to the main end point; for example, a result point
                // (10,0) snapped to (10,0.5) moves MainSegToPoint up by 0.5.
                if (trimResult != null)
                {
                    var diffVector = trimResult.Value - nextPoint;
                    nextPoint = trimResult.Value;
                    newBundle.MainSegToPoint += diffVector;
                }
                return true;
            });

            // The previous segments are stretched to the new bundle's starts, so the shortened sub
            // segments reconnect exactly where the new lines begin.
            if (isSubSegmentChange)
            {
                // 配線の描画終端位置を含めて直近SegmentBundleを更新する。
                this.ConnectPrevSegmentsToNewBundle(newBundle, prevMainSegment, prevSubsegs);
            }

            // The new bundle is created and its handles are stored, which the next pass and the
            // merge step rely on.
            this.DrawSegmentBundle(newBundle, prevMainSegment, prevSubsegs);

            // When the monitor produced a kakudoCyoseiSegBundle, the segments just drawn are
            // loaded, their ends are moved to that bundle's starts and it is drawn too; Draw then
            // uses it as the previous bundle.
            if (pm.KakudoCyoseiSegBundle != null)
            {
                // Modalモードの場合
                hasKakudoCyoseiSeg = true;
                kakudoCyoseiSegBundle = pm.KakudoCyoseiSegBundle;
                Segment kakudoCyoseiMainSegment = null;
                Segment[] kakudoCyoseiSubSegments = null;
                // If the just-drawn segments cannot be loaded, the kakudoCyoseiSegBundle is still
                // drawn, but without reconnecting to them.
                if (this.GetMainAndSubSegment(newBundle, out kakudoCyoseiMainSegment, out kakudoCyoseiSubSegments))
                {
                    // 角度調整線描画処理
                    this.ConnectPrevSegmentsToNewBundle(kakudoCyoseiSegBundle, kakudoCyoseiMainSegment, kakudoCyoseiSubSegments);
                }
                this.DrawSegmentBundle(kakudoCyoseiSegBundle, prevMainSegment, prevSubsegs);
            }

            // The caller merges this bundle even when a kakudoCyoseiSegBundle was also returned
            // through the ref parameters.
            return newBundle;
        }

        /// <summary>
        /// 直近のSegmentBundleからSegmentインスタンス（メインセグメント、サブセグメント）を取得する。
        /// </summary>
        /// <param name="segBundle">配線</param>
        /// <param name="mainSeg">直近のメインセグメント</param>
        /// <param name="subSegs">直近のサブセグメントの配列</param>
        private bool GetMainAndSubSegment(SegmentBundle segBundle, out Segment mainSeg, out Segment[] subSegs)
        {
            // Both outputs are null unless every segment loads, so callers never see a partial
            // set.
            mainSeg = null;
            subSegs = null;

            Segment mainSegWork = null;
            Segment[] subSegsWork = null;
            PageTransactionManager ptm = PageTransactionManager.GetForCurrentPage(this.pageInfo);
            // The transaction result is the lambda's value, false as soon as the main segment or
            // any sub segment cannot be found.
            bool allDbDataReadingSuccess = ptm.ExecuteThrowOnError((tran, db0, pageId) =>
            {

                PageObjectFactory factory = new PageObjectFactory(tran, db0, this.pageNodeId);
                mainSegWork = (Segment)factory.GetWireElement(DwgInfoUtils.ToObjectId(db0, segBundle.GetMainSegmentHandle()));
                if (mainSegWork == null)
                {
                    return false;
                }

                // NumSegments 1 gives an empty array, so a single-line bundle succeeds with only
                // its main segment.
                subSegsWork = new Segment[segBundle.NumSegments - 1];
                for (int i = 0; i < segBundle.NumSegments - 1; i++)
                {
                    Segment subSeg = (Segment)factory.GetWireElement(DwgInfoUtils.ToObjectId(db0, segBundle.GetSubSegmentHandle(i)));
                    if (subSeg == null)
                    {
                        return false;
                    }

                    subSegsWork[i] = subSeg;
                }

                return true;
            });

            // Failure leaves the outputs null, and the caller skips hiding and reconnecting.
            if (!allDbDataReadingSuccess)
            {
                return false;
            }

            // Outputs are assigned only after every lookup has succeeded.
            mainSeg = mainSegWork;
            subSegs = subSegsWork;
            return true;
        }

        /// <summary>
        /// 接続をユーザーに示すため、接続用のサブセグメントを描かないようにする。
        /// 直近のサブセグメントの終端を始端の直近に寄せる。
        /// </summary>
        /// <param name="subSegments"></param>
        /// <returns></returns>
        private Point3d[] HideSubSegments(Segment[] subSegments)
        {
            // The original ends are returned in the same order as the input, and RevealSubSegments
            // needs that order to restore them.
            var originalTerms = new Point3d[subSegments.Length];

            using (Transaction tran = this.doc.TransactionManager.StartTransaction())
            {
                try
                {
                    for (int i = 0; i < subSegments.Length; i++)
                    {
                        // 直近のサブセグメントの配置を、始端と終端を重ねて表示をしないようにする。
                        var subSeg = subSegments[i];
                        // For a sub segment from (0,0) to (10,0), the unit vector is (1,0), so its
                        // end moves to (1,0) and (10,0) is stored for restoring.
                        Point3d subFromPoint = subSeg.GetFromPoint();
                        Point3d subToPoint = subSeg.GetToPoint();
                        Vector3d vSubVector = subToPoint - subFromPoint;
                        Point3d newFromPoint = subFromPoint + vSubVector.GetNormal(); // W-LA-01 直近のサブセグメントの保護処理直前で、サブセグメントの勾配が0のままになっていた。

                        originalTerms[i] = subToPoint;

                        // Only the end moves; null for the first point keeps the start where it
                        // was, as the method summary describes.
                        subSeg.SetPoints(tran, this.db, null, newFromPoint);
                        subSeg.AppSave(tran, this.db);
                    }

                    // All sub segments change in one transaction, so either all are shortened or
                    // none.
                    tran.Commit();

                    return originalTerms;
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// 直近の配線の形状をもとに戻す。
        /// </summary>
        /// <param name="subSegments"></param>
        /// <param name="originalTerms"></param>
        private void RevealSubSegments(Segment[] subSegments, Point3d[] originalTerms)
        {
            // originalTerms must be at least as long as subSegments; the array from
            // HideSubSegments matches one to one.
            using (Transaction tran = this.doc.TransactionManager.StartTransaction())
            {
                try
                {
                    //元に戻す
                    for (int i = 0; i < subSegments.Length; i++)
                    {
                        var subSeg = subSegments[i];
                        // Each sub segment gets back the end it had before it was hidden.
                        subSeg.SetPoints(tran, this.db, null, originalTerms[i]);
                        subSeg.AppSave(tran, this.db);
                    }

                    tran.Commit();
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// End位置、Draw位置に合わせてセグメントを追加で描画する。
        /// </summary>
        /// <param name="newBundle">新規配線</param>
        /// <param name="prevMainSeg">直近配線のメインセグメント</param>
        /// <param name="prevSubsegments">直近配線のサブセグメント</param>
        private void DrawSegmentBundle(SegmentBundle newBundle, Segment prevMainSeg, Segment[] prevSubsegments)
        {
            // Segment 0 is the main line and segment i the sub line i-1; the handle assignment at
            // the end relies on this order.
            List<Segment> segments = new List<Segment>();

            using (Transaction tran = this.doc.TransactionManager.StartTransaction())
            {
                try
                {
                    // The main segment is created from the bundle's points in the current UCS on
                    // this page.
                    Segment mainSeg = Segment.CreateSegment(tran, this.db, this.editor.CurrentUserCoordinateSystem, newBundle.MainSegFromPoint, newBundle.MainSegToPoint, this.pageNodeId);
                    segments.Add(mainSeg);

                    for (int i = 0; i < newBundle.NumSegments - 1; i++)
                    {
                        // The bundle derives each sub line's points from the main points and its
                        // offsets.
                        Point3d subSegFromPoint = newBundle.CalcSubSegmentFromPoint(i);
                        Point3d subSegToPoint = newBundle.CalcSubSegmentToPoint(i);

                        Segment subSeg = Segment.CreateSegment(tran, this.db, this.editor.CurrentUserCoordinateSystem, subSegFromPoint, subSegToPoint, this.pageNodeId);
                        segments.Add(subSeg);
                    }

                    // The orderer chooses which new segment is tested first for an end on an
                    // existing wire.
                    int orderedIndex = this.endPointOrderer.GetOrderedIndex(0);
                    var searchTargetSeg = segments[orderedIndex];
                    var orthogonalSegments = this.GetOrthogonalSegments(tran, searchTargetSeg, segments);

                    // The bundle ends on a wire when an orthogonal neighbour exists and the first
                    // one starts at the tested segment's end along its axis; a horizontal segment
                    // ending at X 20 with a vertical neighbour starting at X 20 gives true.
                    newBundle.IsEndWithWire = (orthogonalSegments != null && orthogonalSegments.Any())
                                              && ((searchTargetSeg.IsHorizontal()
                                                   && MathUtility.IsEqualRealPoint(orthogonalSegments.First().GetFromPoint().X, searchTargetSeg.GetToPoint().X))
                                                  || (searchTargetSeg.IsVertical()
                                                      && MathUtility.IsEqualRealPoint(orthogonalSegments.First().GetFromPoint().Y, searchTargetSeg.GetToPoint().Y)));

                    // Each remaining segment, in the orderer's sequence, then has its end moved
                    // onto an orthogonal neighbour so that every line lands on its own wire.
                    if (newBundle.IsEndWithWire)
                    {
                        for (int i = 1; i < segments.Count; i++)
                        {
                            orderedIndex = this.endPointOrderer.GetOrderedIndex(i);
                            var segment = segments[orderedIndex];
                            var orthoSegs = this.GetOrthogonalSegments(tran, segment, segments);
                            if (orthoSegs != null && orthoSegs.Any())
                            {
                                // The neighbour is picked by position in the sorted list; with 3
                                // neighbours, i=1 uses the second and any i of 3 or more uses the
                                // last.
                                Segment relatedSeg = i < orthoSegs.Count() ? orthoSegs.ElementAt(i) : orthoSegs.Last();
                                if (segment.IsHorizontal())
                                {
                                    // A horizontal line keeps its Y and takes the neighbour's X;
                                    // the vertical case below keeps X and takes Y.
                                    segment.SetPoints(tran, this.db, null, new Point3d(relatedSeg.GetFromPoint().X, segment.GetToPoint().Y, 0));
                                }
                                else if (segment.IsVertical())
                                {
                                    segment.SetPoints(tran, this.db, null, new Point3d(segment.GetToPoint().X, relatedSeg.GetFromPoint().Y, 0));
                                }
                            }
                        }

                        // 重ねたセグメントの配置で、メインセグメントの終端位置を変える。
                        newBundle.SubSegToPointOffset = new Vector3d[newBundle.NumSegments - 1];
                        // The offsets are rebuilt from the adjusted ends relative to the main end;
                        // a main end at (20,0) and a horizontal sub end at (25,0) gives (5,0,0).
                        var mseg = segments[0];
                        newBundle.MainSegToPoint = mseg.GetToPoint();
                        for (int i = 1; i < segments.Count; i++)
                        {
                            var seg = segments[i];
                            if (seg.IsHorizontal())
                            {
                                newBundle.SubSegToPointOffset[i - 1] = new Vector3d(seg.GetToPoint().X - mseg.GetToPoint().X, 0, 0);
                            }
                            else if (seg.IsVertical())
                            {
                                newBundle.SubSegToPointOffset[i - 1] = new Vector3d(0, seg.GetToPoint().Y - mseg.GetToPoint().Y, 0);
                            }
                        }
                    }

                    // Every segment is saved before its handle is read, and handles go to main
                    // slot 0 or sub slot i-1 in creation order.
                    for (int i = 0; i < segments.Count; i++)
                    {
                        var seg = segments[i];
                        seg.AppSave(tran, this.db);

                        if (i == 0)
                        {
                            newBundle.SetMainSegmentHandle(seg.Handle);
                        }
                        else
                        {
                            newBundle.SetSubSegmentHandle(i - 1, seg.Handle);
                        }
                    }

                    tran.Commit();
                }
                catch
                {
                    // Any failure aborts the whole bundle, so no partial set of lines remains, and
                    // the exception is rethrown.
                    tran.Abort();
                    throw;
                }
            } // using

            // The projection is evaluated only in the log call, after the transaction is closed.
            var handles = segments.Select(item => item.Handle);
            SystemManager.Instance.LOGGER.InfoFormat("配線処理 : セグメント生成 handle={0}", string.Join(",", handles));
        }

        /// <summary>
        /// 直交するセグメントを取得する。
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="segment"></param>
        /// <param name="segments"></param>
        /// <returns></returns>
        private IEnumerable<Segment> GetOrthogonalSegments(Transaction tran, Segment segment, List<Segment> segments)
        {
            // Only horizontal or vertical segments can have orthogonal neighbours; oblique ones
            // return null.
            if (segment.IsOblique())
            {
                return null;
            }

            // Only entities carrying extended data under the Segment type's name are searched as
            // neighbours.
            TypedValue[] filterValues = {
                new TypedValue((int)DxfCode.ExtendedDataRegAppName, typeof(Segment).Name)
            };
            SelectionFilter filter = new SelectionFilter(filterValues);

            // Null from the search means no neighbours and is passed on as null.
            ObjectId[] resultObjIds = SegmentMerger.SearchNeighborObjects(segment, this.editor, filter);
            if (resultObjIds == null)
            {
                return null;
            }

            List<Segment> neighborSegments = new List<Segment>();
            foreach (ObjectId objId in resultObjIds)
            {
                Segment neighborSegment = new Segment(objId, this.pageNodeId);
                neighborSegment.AppLoad(tran, this.db);

                // A horizontal segment accepts only vertical neighbours whose start X is not used
                // by any new segment or accepted neighbour, so each X position is counted once;
                // the vertical case does the same with Y.
                if (segment.IsHorizontal() && neighborSegment.IsVertical())
                {
                    if (!segments.Union(neighborSegments).Any(a => MathUtility.IsEqualRealPoint(a.GetFromPoint().X, neighborSegment.GetFromPoint().X)))
                    {
                        neighborSegments.Add(neighborSegment);
                    }
                }
                else if (segment.IsVertical() && neighborSegment.IsHorizontal())
                {
                    if (!segments.Union(neighborSegments).Any(a => MathUtility.IsEqualRealPoint(a.GetFromPoint().Y, neighborSegment.GetFromPoint().Y)))
                    {
                        neighborSegments.Add(neighborSegment);
                    }
                }
            }

            // Callers treat null and empty the same, so an empty result is turned into null.
            if (neighborSegments.Count == 0)
            {
                return null;
            }

            // 重ねて描画するセグメントのベースポイントを遠い順に送ることでスナップ機能の回避も行う。
            IEnumerable<Segment> results = null;
            // Neighbours are sorted farthest first along the drawing direction; a segment from X 0
            // to 20 with neighbours at X 5, 15 and 25 gets 25, 15, 5.
            if (segment.IsHorizontal())
            {
                if (segment.GetFromPoint().X < segment.GetToPoint().X)
                {
                    // -->
                    results = neighborSegments.OrderByDescending(a => a.GetFromPoint().X);
                }
                else
                {
                    // <--
                    results = neighborSegments.OrderBy(a => a.GetFromPoint().X);
                }
            }
            else
            {
                if (segment.GetFromPoint().Y < segment.GetToPoint().Y)
                {
                    // ↑
                    results = neighborSegments.OrderByDescending(a => a.GetFromPoint().Y);
                }
                else
                {
                    // ↓
                    results = neighborSegments.OrderBy(a => a.GetFromPoint().Y);
                }
            }
            // The ordering is deferred, so it is evaluated again each time the caller enumerates
            // it.
            return results;
        }

        /// <summary>
        /// 直近のSegmentBundleの端点情報を新規SegmentBundleに移動させる。
        /// </summary>
        /// <param name="newBundle">新規配線</param>
        /// <param name="prevMainSeg">直近配線のメインセグメント</param>
        /// <param name="prevSubsegments">直近配線のサブセグメント</param>
        private void ConnectPrevSegmentsToNewBundle(SegmentBundle newBundle, Segment prevMainSeg, Segment[] prevSubsegments)
        {
            SystemManager.Instance.LOGGER.Debug("ConnectPrevSegmentsToNewBundle");

            using (Transaction tran = this.doc.TransactionManager.StartTransaction())
            {
                try
                {
                    // The previous main segment's end is moved to the new main start;
                    // prevSubsegments must hold at least NumSegments-1 entries.
                    prevMainSeg.SetPoints(tran, this.db, null, newBundle.MainSegFromPoint);
                    prevMainSeg.AppSave(tran, this.db);

                    for (int i = 0; i < newBundle.NumSegments - 1; i++)
                    {
                        var prevSubSeg = prevSubsegments[i];
                        // The new sub start is derived from the bundle, so the earlier shortened
                        // sub end is extended back to meet it.
                        Point3d newFromPoint = newBundle.CalcSubSegmentFromPoint(i);

                        prevSubSeg.SetPoints(tran, this.db, null, newFromPoint);
                        prevSubSeg.AppSave(tran, this.db);
                    }

                    // All reconnections commit together, or are aborted together on failure and
                    // the exception is rethrown.
                    tran.Commit();
                }
                catch
                {
                    tran.Abort();
                    throw;
                }
            }
        }

        /// <summary>
        /// 渡されたSegment列挙からコネクタ系シンボルか端子台系シンボルを判定し、配線番号を付与する
        /// </summary>
        /// <param name="handles">Segment列挙</param>
        /// <returns>配線番号を付与できた個数</returns>
        private int SetWireNoByTerminalAddressAll(IEnumerable<string> handles)
        {
            // Null or empty input gives 0 without opening a transaction.
            if (handles == null || !handles.Any())
            {
                return 0;
            }
            int result = 0;

            IEnumerable<EVNETO.Common.Symbol.Symbol> segments = null;
            PageTransactionManager.GetForCurrentPage(this.pageInfo).ReadThrowOnError((tran, db0, pageId) =>
            {
                var pageObjFact = new PageObjectFactory(tran, db0, pageId);
                // The handles are resolved to Segment symbols in one read transaction.
                segments = pageObjFact.GetSymbols<Segment>(handles.Select(h => DwgInfoUtils.ToObjectId(db0, h)));
                return true;
            });
            if (segments == null || !segments.Any())
            {
                return 0;
            }

            foreach (var segment in segments)
            {
                var seg = segment as Segment;
                // Every successful wire number assignment adds one to the count the caller logs.
                if (this.segmentEditor.SetWireNoByTerminalAddress(this.editor, seg, false))
                {
                    SystemManager.Instance.LOGGER.Info("端子アドレスからの線番付与");
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// 値渡しのセグメントと重なる他の回路記号を取得する。
        /// ・回路記号以外は除外される
        /// ・引数Segment自体は編集していないので、値渡しのままでOK
        /// ・水平配線および垂直配線以外は対応しない
        /// </summary>
        /// <param name="segment">対象のセグメント</param>
        /// <returns>引数Segmentと重なる回路記号シンボルの列挙</returns>
        private IEnumerable<CircuitSymbol> GetIntersectsCircuitSymbols(Transaction tran, Segment segment)
        {
            // Only horizontal or vertical segments are checked; oblique ones return null.
            if (segment.IsOblique())
            {
                return null;
            }
            // The segment's bounding box is the search area, and the segment's own handle is
            // excluded from the hits.
            var extents = segment.GetBound();
            var crossHandles = this.trimTool.GetCrossPointSymbol(extents.MinPoint, extents.MaxPoint, segment.Handle, Tolerance.Global.EqualPoint);
            if (crossHandles == null || crossHandles.Count() == 0)
            {
                return null;
            }

            List<CircuitSymbol> results = new List<CircuitSymbol>();
            var factory = new PageObjectFactory(tran, this.db, this.pageNodeId);
            Matrix3d matrix = doc.Editor.CurrentUserCoordinateSystem;
            foreach (var objId in crossHandles)
            {
                // Hits that are not circuit symbols are dropped by the type check.
                var symbol = factory.GetPageSymbol(objId) as CircuitSymbol;
                if (symbol != null)
                {
                    results.Add(symbol);
                }
            }

            // An empty result is returned as null so callers handle a single case.
            if (results.Count() <= 0)
            {
                return null;
            }

            return results;
        }

        /// <summary>
        /// 回路シンボルに重なるセグメントをトリムする。
        /// ・回路記号シンボルをトリムするため、回路記号シンボルの方に何か影響を及ぼすことはない。
        /// ・セグメントをトリムしてもOK
        /// </summary>
        /// <param name="handle">トリムの原因となったセグメントのハンドル</param>
        /// <returns>トリムした後のセグメント</returns>
        private IEnumerable<Segment> TrimSegments(string handle)
        {
            // Without a page the number order is 0; the order decides which end of each segment
            // counts as its start when trimming.
            int numberOrder = this.pageInfo != null ? this.pageInfo.StyleType.NumberOrder : 0;
            OrderInPage order = OrderInPageExt.ToEnum(numberOrder);

            SystemManager.Instance.LOGGER.InfoFormat("セグメント‐回路シンボルトリムチェック -- 開始 : handle={0}", handle);

            // カレント座標系で処理する
            Matrix3d matrix = this.editor.CurrentUserCoordinateSystem;
            // The set starts with the target alone and, for each overlapping symbol, is replaced
            // by the pieces left after trimming.
            HashSet<Segment> result = new HashSet<Segment>();

            using (Transaction tran = this.doc.TransactionManager.StartTransaction())
            {
                try
                {
                    var factory = new PageObjectFactory(tran, this.db, this.pageNodeId);
                    SystemManager.Instance.LOGGER.DebugFormat("対象セグメント handle={0}", handle);
                    Segment trimTarget = factory.GetSymbol<Segment>(DwgInfoUtils.ToObjectId(this.db, handle));
                    // A missing or oblique target returns null inside the using block, so the
                    // transaction is disposed without a commit.
                    if (trimTarget == null || trimTarget.IsOblique())
                    {
                        SystemManager.Instance.LOGGER.DebugFormat("対象セグメントが取得できないか斜め、処理スキップ handle={0}", handle);
                        return null;
                    }
                    // No overlapping circuit symbol means no trimming, and null tells MergeSegment
                    // to treat the segment as one piece.
                    var interSymbols = this.GetIntersectsCircuitSymbols(tran, trimTarget);
                    if (interSymbols == null || interSymbols.Count() == 0)
                    {
                        SystemManager.Instance.LOGGER.DebugFormat("交差する回路シンボルが存在しない、処理スキップ handle={0}", handle);
                        return null;
                    }

                    result.Add(trimTarget);

                    // Every current piece is checked against each symbol in turn; a segment
                    // crossing two symbols is first split by one, then both pieces are checked
                    // against the other.
                    foreach (var symbol in interSymbols)
                    {
                        HashSet<Segment> tmp = new HashSet<Segment>();
                        foreach (var seg in result) // result初回は要素1だが、2回目以降はトリム後の配線が入る
                        {
                            // GetFromPoint(),GetToPoint()は数学座標系であることに注意！！
                            bool isSegmentVector = 0 <= OrderInPageExt.CompareOrder(order, seg.GetFromPoint(), seg.GetToPoint());

                            // The direction flag is true when the from-point comes before or
                            // equals the to-point in the page's number order.
                            var breaks = this.trimTool.TrimSegmentByCircuitSymbol(tran, this.db, matrix, symbol, seg, isSegmentVector);

                            // A piece the symbol does not cut is kept unchanged.
                            if (breaks == null || breaks.Count() == 0)
                            {
                                SystemManager.Instance.LOGGER.DebugFormat("回路シンボルの接続点との連結無し、処理スキップ 回路シンボルhandle={0}", handle);
                                tmp.Add(seg);
                            }
                            else
                            {
                                SystemManager.Instance.LOGGER.InfoFormat("セグメントトリム実施 : count={0}", breaks.Count());
                                foreach (var b in breaks)
                                {
                                    // Each new piece is saved in this transaction before it joins
                                    // the next set.
                                    b.AppSave(tran, this.db);
                                    tmp.Add(b);
                                }
                            }
                            // Reassigning does not disturb the running foreach, which keeps
                            // enumerating the set it started with while tmp collects every result.
                            result = tmp;
                        }
                    }

                    tran.Commit();
                }
                catch
                {
                    tran.Abort();
                    throw;
                }
            } // using

            // At least the target segment is returned whenever an overlapping circuit symbol was
            // found, even if nothing was cut.
            return result;
        }
    }
}
