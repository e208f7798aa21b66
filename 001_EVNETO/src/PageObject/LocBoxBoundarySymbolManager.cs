/*
 * Places terminal or connector symbols where wires cross the edges of location boxes on one page.
 * It also resolves which symbol file to use for each direction. InsertBoundarySymbols runs in two
 * phases. First, one page transaction hands every non-oblique segment to one LocBoxSegmentManager
 * per location box; each manager keeps the segments its box edges cross and computes
 * DeploymentInfo entries for them. Then each entry is placed in its own transaction by
 * InsertSymbolAtFixedPoint, which trims the touching segments and numbers tags. The wire info of
 * those segments is updated after that transaction. SymbolSet turns a configured path into
 * per-direction file paths, and ValidateSymbolFile checks a candidate file on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Command.Helper;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.ProjectObject;
using EVNETO.Common.Number;

namespace EVNETO.PageObject
{
    /// <summary>
    /// Created per page with the symbol kind and the location boxes to process;
    /// InsertBoundarySymbols is the entry point, and the tag and filter state below is kept across
    /// its calls.
    /// </summary>
    public class LocBoxBoundarySymbolManager
    {
        /// <summary>
        /// Only SymbolTypeConnector is ever compared against; any other symbolType value, this one
        /// included, selects the terminal symbol paths.
        /// </summary>
        public static readonly string SymbolTypeTanshi = "Tanshi";
        public static readonly string SymbolTypeConnector = "Connector";

        private readonly PageNode _pageInfo;
        private readonly StyleType _projectStyleType;

        private readonly string _symbolType;
        private readonly IEnumerable<LocationSymbol> _locations;
        /// <summary>
        /// Last tag written per location string, so consecutive symbols of the same location get
        /// counted-up tags; keys are set by InsertSymbolAtFixedPoint.
        /// </summary>
        private readonly Dictionary<string, string> _locationToCurrentTag;
        /// <summary>
        /// Null means the lock-layer filter has not been read yet; GetFilterValues fills it on
        /// first use and reuses it afterwards.
        /// </summary>
        private IEnumerable<TypedValue> _filterValues;

        public LocBoxBoundarySymbolManager(PageNode currentPageInfo, string symbolType, IEnumerable<LocationSymbol> locations)
        {
            _pageInfo = currentPageInfo;
            _locations = locations;
            _symbolType = symbolType;
            _locationToCurrentTag = new Dictionary<string, string>();
            _filterValues = null;

            // The project style is read once here; LocSpan and the LocCE/LocCI/LocTE/LocTI paths
            // used later all come from it.
            ProjectNode projectNode = _pageInfo.Id.GetParentProjectId().GetObject() as ProjectNode;
            _projectStyleType = projectNode.StyleType;
        }

        /// <summary>
        /// Returns true only if the file exists, loads as a drawing, carries the page-symbol
        /// dictionary, has app name CircuitSymbol or CircuitWireSymbol and has group type Group;
        /// every failure sets message and returns false.
        /// </summary>
        public static bool ValidateSymbolFile(string path, string symbolType, ref string message)
        {
            message = string.Empty;
            if (string.IsNullOrWhiteSpace(path))
            {
                message = "不正なパスです。";
                return false;
            }
            if (!File.Exists(path))
            {
                message = "対応するファイルが存在しません。";
                return false;
            }
            // The work database is disposed by the using block on every return path, including the
            // early failures.
            using (Database workDb = new Database(false, true))
            {
                try
                {
                    workDb.ReadDwgFile(path, FileShare.Read, true, "");
                    // Exceptions while reading the dictionary are caught by the inner handler
                    // without logging, while a failure of ReadDwgFile itself reaches the outer
                    // handler and is logged with the exception.
                    try
                    {
                        PageSymbolXDataIO xdata = DwgDictionaryUtils.LoadPageSymbolDictionary(workDb);
                        if (xdata == null)
                        {
                            SystemManager.Instance.LOGGER.ErrorFormat("シンボルdwgファイル解読失敗 : path={0}", path);
                            message = "シンボルファイル解読失敗\n回路シンボルファイル以外あるいは不正なファイルの可能性があります";
                            return false;
                        }

                        // Both accepted class names are needed because terminal and connector
                        // symbol files may be saved as either kind.
                        if (xdata.GetAppName() != typeof(CircuitSymbol).Name
                            && xdata.GetAppName() != typeof(CircuitWireSymbol).Name)
                        {
                            SystemManager.Instance.LOGGER.WarnFormat("クラス名が想定外 : appName={0}", xdata.GetAppName());
                            message = "端子あるいはコネクタ以外のシンボルファイルです";
                            return false;
                        }
                        // A file that passes the class check but is not a grouped symbol is
                        // rejected with the same message as a wrong class.
                        if (xdata.GetSymbolGroupType() != SymbolGroupType.Group)
                        {
                            SystemManager.Instance.LOGGER.WarnFormat("SymbolGroupTypeが想定外 : symbolGroupType={0}", xdata.GetSymbolGroupType());
                            message = "端子あるいはコネクタ以外のシンボルファイルです";
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                        message = "シンボルファイル解読失敗\n回路シンボルファイル以外あるいは不正なファイルの可能性があります";
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    SystemManager.Instance.LOGGER.Error("シンボルdwgファイルからのクラス名取得失敗", ex);
                    message = "シンボルファイル解読失敗\n回路シンボルファイル以外あるいは不正なファイルの可能性があります";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Phase one finds crossings and deployment points without changing the drawing; phase two
        /// inserts one symbol per transaction and then refreshes the wires that were trimmed.
        /// </summary>
        public void InsertBoundarySymbols(Document doc, Editor editor, IEnumerable<string> segmentHandles)
        {
            SystemManager.Instance.LOGGER.InfoFormat("ロケーション境界シンボル配置処理開始 : segmentCount={0}", segmentHandles?.Count() ?? 0);
            // Null and empty handle lists both end here, after the count is logged as 0 for null.
            if (segmentHandles == null || !segmentHandles.Any())
            {
                return;
            }

            // LocSpan is the spacing handed to each manager, which uses half of it as the gap
            // between a crossing point and a symbol.
            double distance = _projectStyleType.LocSpan;
            SymbolSet intSymbolSet;
            SymbolSet extSymbolSet;
            if (_symbolType == SymbolTypeConnector)
            {
                // コネクタシンボル
                SystemManager.Instance.LOGGER.InfoFormat("シンボル形状：コネクタ ({0})", _symbolType);
                extSymbolSet = SymbolSet.GetSymbolSet(_projectStyleType.LocCE);
                intSymbolSet = SymbolSet.GetSymbolSet(_projectStyleType.LocCI);
            }
            else
            {
                // 端子シンボル
                SystemManager.Instance.LOGGER.InfoFormat("シンボル形状：端子 ({0})", _symbolType);
                extSymbolSet = SymbolSet.GetSymbolSet(_projectStyleType.LocTE);
                intSymbolSet = SymbolSet.GetSymbolSet(_projectStyleType.LocTI);
            }

            // A SymbolSet is either empty or has a path for every direction, so an empty set here
            // means its configured path was blank or missing.
            if (extSymbolSet.IsEmpty() && intSymbolSet.IsEmpty())
            {
                // どちらも指定なしならばスキップ
                SystemManager.Instance.LOGGER.InfoFormat("設定されている境界シンボル無し、処理不要 : ({0})", _symbolType);
                return;
            }

            // One manager per location box keyed by box handle; ToDictionary throws if two boxes
            // share a handle.
            Dictionary<string, LocBoxSegmentManager> locationManagers =
                _locations.ToDictionary(
                    loc => loc.Handle,
                    loc => new LocBoxSegmentManager(_pageInfo, loc, intSymbolSet, extSymbolSet, distance)
                );

            // ロケーションボックスとセグメントの交差判定
            bool isSuspend = true;
            // ptm is reused for every insertion in phase two; phase one fetches its own manager
            // the same way.
            PageTransactionManager ptm = PageTransactionManager.GetForCurrentPage(_pageInfo);
            // The lambda returns true both when nothing crosses and after computing points;
            // whether work is needed is passed out only through isSuspend.
            PageTransactionManager.GetForCurrentPage(_pageInfo)
                .ExecuteThrowOnError((tran, db, pageId) =>
                {
                    PageObjectFactory factory = new PageObjectFactory(tran, db, pageId);

                    // セグメントとロケーションの交差判定し、セグメント(Segment)を保持
                    foreach (string handle in segmentHandles)
                    {
                        // Handles that do not resolve to a Segment, and oblique segments, are
                        // skipped, so only horizontal and vertical wires get boundary symbols.
                        if (factory.GetWireElement(DwgInfoUtils.ToObjectId(db, handle)) is Segment segment && !segment.IsOblique())
                        {
                            foreach (LocBoxSegmentManager manager in locationManagers.Values)
                            {
                                bool ret = manager.RegisterSegmentIfIntersects(segment);
                                SystemManager.Instance.LOGGER.DebugFormat("セグメント登録={0}, location={1}, segment={2}", ret, manager.Location.Handle, handle);
                            }
                        }
                    }

                    // A manager is valid once it holds at least one crossing segment; boxes with
                    // none are skipped in both phases.
                    int validCount = locationManagers.Values.Count(loc => loc.IsValid());
                    if (validCount == 0)
                    {
                        // 関係するロケーションボックスが無し -> 処理中断
                        SystemManager.Instance.LOGGER.InfoFormat("ロケーションボックスとの交差無し、端子挿入不要");
                        return true;
                    }

                    // 配置位置計算
                    SystemManager.Instance.LOGGER.InfoFormat("対象ロケーションボックス数 : {0}", validCount);
                    foreach (LocBoxSegmentManager manager in locationManagers.Values)
                    {
                        if (!manager.IsValid())
                        {
                            continue;
                        }
                        SystemManager.Instance.LOGGER.DebugFormat("LocationBox : handle={0}", manager.Location.Handle);

                        // 境界挿入シンボル探査
                        manager.CalcDeploymentPoints(tran, db, editor, pageId);
                        // isSuspend stays true unless some box produced at least one deployment,
                        // in which case phase two runs.
                        if (0 < manager.GetDeployCount())
                        {
                            // ロケーション境界配置するシンボルあり
                            SystemManager.Instance.LOGGER.InfoFormat("ロケーション境界シンボル配置要 : location={0}, count={1}", manager.Location.Handle, manager.GetDeployCount());
                            isSuspend = false;
                        }
                    }
                    return true;
                });
            // Reached when no segment crossed any box or no crossing produced a deployment point.
            if (isSuspend)
            {
                // ロケーションボックスとの交差無し
                SystemManager.Instance.LOGGER.Info("ロケーション境界シンボル配置処理中断（処理不要）");
                return;
            }

            // Managers keep the DeploymentInfo lists computed in phase one, so this loop only
            // reads them.
            foreach (LocBoxSegmentManager manager in locationManagers.Values)
            {
                if (!manager.IsValid())
                {
                    continue;
                }
                SystemManager.Instance.LOGGER.DebugFormat("LocationBox : handle={0}", manager.Location.Handle);

                // シンボル配置
                bool isDeployRequired = 0 < manager.GetDeployCount();
                SystemManager.Instance.LOGGER.InfoFormat("ロケーションボックス境界シンボル配置要否 : {0} (location={1})", isDeployRequired, manager.Location.Handle);
                if (isDeployRequired)
                {
                    // 配置するべきシンボルあり
                    IEnumerable<TypedValue> filter = null;
                    // Entries come sorted by the page's OrderInPage, which fixes the order tags
                    // are counted up in.
                    using (var deployInfoEnumerator = manager.GetSymbolDeployInfos().GetEnumerator())
                    {
                        while (deployInfoEnumerator.MoveNext())
                        {
                            DeploymentInfo deployInfo = deployInfoEnumerator.Current;
                            IEnumerable<Segment> modifiedSegment = null;
                            // Each symbol gets its own transaction, so a later insertion sees the
                            // segments trimmed by an earlier one.
                            ptm.ExecuteThrowOnError((tran, db, pageId) =>
                            {
                                SystemManager.Instance.LOGGER.DebugFormat("Deploy : pos={0}, file={1}", deployInfo.Pos, deployInfo.SymbolPath);

                                // filter is captured here so the wire update after the transaction
                                // uses the same lock-layer filter as the trimming.
                                filter = GetFilterValues(db);
                                modifiedSegment = InsertSymbolAtFixedPoint(tran, db, editor, deployInfo);

                                return true;
                            });

                            // セグメント変更時の配線情報更新
                            if (modifiedSegment != null && modifiedSegment.Any())
                            {
                                // The update runs outside the transaction, and only when
                                // InsertSymbolAtFixedPoint returned trimmed segments; a null
                                // result (symbol load failure) skips it.
                                SystemManager.Instance.LOGGER.InfoFormat("変更されたセグメントの配線情報更新 : count={0}", modifiedSegment.Count());
                                SymbolEditTool.UpdateWireInfos(doc, editor, _pageInfo, modifiedSegment, filter);
                            }
                        }
                    }
                }
            }
            SystemManager.Instance.LOGGER.Info("ロケーション境界シンボル配置処理終了（正常終了）");
        }

        /// <summary>
        /// Returns the segments trimmed by the new symbol, or null when the file does not yield a
        /// circuit symbol; the tag is taken from _locationToCurrentTag or from the symbol's own
        /// tag.
        /// </summary>
        private IEnumerable<Segment> InsertSymbolAtFixedPoint(Transaction tran, Database db, Editor editor, DeploymentInfo deployInfo)
        {
            string symbolPath = deployInfo.SymbolPath;
            SystemManager.Instance.LOGGER.InfoFormat("シンボル配置処理実行（ロケーション境界） : blockPath={0}", symbolPath);

            long thisPageId = _pageInfo.Id.Id;
            PageObjectFactory pageObjectFactory = new PageObjectFactory(tran, db, thisPageId);
            // The symbol is built in the current user coordinate system; a file whose object is
            // not a CircuitSymbol ends the method with null.
            Matrix3d cs = editor.CurrentUserCoordinateSystem;

            // PageObjectFactoryは回路シンボルと回路／機器端子シンボルのみ扱い可能
            if (!(pageObjectFactory.CreatePageSymbolFromDwg(cs, symbolPath, false) is CircuitSymbol symbol))
            {
                SystemManager.Instance.LOGGER.ErrorFormat("対象のシンボルdwgファイル解読不可 : file={0}", symbolPath);
                return null;
            }
            // A CircuitSymbol that is not a circuit symbol (a device symbol) is refused even
            // though the factory produced it.
            if (!symbol.IsCircuitSymbol())
            {
                // 念のため回路／機器シンボルがdwg指定されていた場合のために想定外をはじく
                SystemManager.Instance.LOGGER.ErrorFormat("機器シンボルは対象外、処理中断 : file={0}", symbolPath);
                return null;
            }

            // ロケーション境界シンボルを指定位置に配置
            symbol.SetPosition(tran, db, deployInfo.Pos);
            // AppLoad after SetPosition refreshes the symbol's loaded data at its new place before
            // trimming reads it.
            symbol.AppLoad(tran, db);

            // 挿入シンボルによって接線セグメントのトリミング
            SegmentTrimTool segmentTrimTool =
                new SegmentTrimTool(new SelectionFilter(GetFilterValues(db).ToArray()));
            // The position is adjusted first, then segments that overlap the symbol are trimmed,
            // both limited to objects passing the lock-layer filter.
            segmentTrimTool.AdjustCircuitSymbolPosition(tran, db, thisPageId, editor, symbol);
            IList<Segment> modifiedSegments = segmentTrimTool.TrimSegmentsByCircuitSymbol(
                tran, db, thisPageId, editor, _pageInfo.StyleType.OrderInPage, symbol);

            // Tag rule: the first symbol for a location uses the symbol's own tag (or empty);
            // later ones count up from the stored tag, and if it cannot be parsed they fall back
            // to the symbol's tag.
            string newTag = null;
            // deployInfo.Location is the page's location string, so this counter is shared by all
            // boxes on the page for the same location.
            if (_locationToCurrentTag.ContainsKey(deployInfo.Location))
            {
                string oldTag = _locationToCurrentTag[deployInfo.Location];
                DecoratedNumberCounter decoratedNumberCounter = DecoratedNumberCounter.Parse(oldTag);
                if (decoratedNumberCounter != null)
                {
                    newTag = decoratedNumberCounter.CountupAndGetNext();
                }
            }
            else
            {
                // Only marks the location as seen; the stored value is overwritten a few lines
                // below.
                _locationToCurrentTag[deployInfo.Location] = string.Empty;
            }

            if (newTag == null)
            {
                newTag = symbol.Tag ?? string.Empty;
            }

            // Whatever tag was chosen is stored so the next symbol of the same location counts up
            // from it.
            _locationToCurrentTag[deployInfo.Location] = newTag;
            Dictionary<string, string> newAttrs = new Dictionary<string, string>
            {
                { "LOCATION", deployInfo.Location },
                { "TAG", newTag }
            };

            // The LOCATION and TAG attributes are written with the values chosen above.
            symbol.SetAttributes(tran, db, newAttrs);

            // ロケーションボックス対応情報を格納して保存
            symbol.LocationBoxInOut = deployInfo.InOutFlag;
            // In/out flag and box handle link the symbol to its location box; AppSave persists
            // them and AppLoad reloads the saved state.
            symbol.LocationHandle = deployInfo.LocationHandle;
            symbol.AppSave(tran, db);
            symbol.AppLoad(tran, db);

            SystemManager.Instance.LOGGER.InfoFormat("ロケーション境界シンボル配置 : handle={0}, attr={1}"
                , symbol.Handle, newAttrs);

            // Trimmed segments are saved in the same transaction as the symbol, before the caller
            // refreshes their wire info.
            if (modifiedSegments != null)
            {
                foreach (Segment segment in modifiedSegments)
                {
                    segment.AppSave(tran, db);
                }
                SystemManager.Instance.LOGGER.InfoFormat("回路／機器シンボル配置 - セグメント変更： count={0}", modifiedSegments.Count);
            }
            return modifiedSegments;
        }

        /// <summary>
        /// Reads the lock-layer filter from the first database passed and returns that same
        /// sequence on every later call for this instance.
        /// </summary>
        private IEnumerable<TypedValue> GetFilterValues(Database db)
        {
            if (_filterValues == null)
            {
                _filterValues = DwgInfoUtils.GetLockLayersFilterString(db);
            }
            return _filterValues;
        }
    }

    /// <summary>
    /// 上下左右のシンボルパスを保持するクラス
    /// </summary>
    internal class SymbolSet
    {
        /// <summary>
        /// horizontalSuffix's length (6 characters) is also the tail length compared in
        /// GetSymbolSet, so direction suffixes match only if they have that length too.
        /// </summary>
        private const string horizontalSuffix = "_H.dwg";
        private const string verticalSuffix = "_V.dwg";
        /// <summary>
        /// Direction to file path; GetSymbolSet leaves it either empty or with a path for every
        /// Direction.
        /// </summary>
        private IDictionary<Direction, string> map;

        /// <summary>
        /// Per-direction suffixes built from each Direction's single-letter code in the form
        /// "_{code}.dwg".
        /// </summary>
        private static readonly IDictionary<Direction, string> mapSuffixes =
            Enum.GetValues(typeof(Direction)).Cast<Direction>().ToDictionary(
                r => r, r => string.Format("_{0}.dwg", r.ToSingleLetterCode()));


        /// <summary>
        /// A blank or missing path gives an empty set. A path without a direction suffix is used
        /// for every direction. A suffixed path fills the directions it names, and the rest are
        /// looked up as sibling files.
        /// </summary>
        public static SymbolSet GetSymbolSet(string path)
        {
            SymbolSet result = new SymbolSet();
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                SystemManager.Instance.LOGGER.WarnFormat("シンボル取得不可 : path={0}", path);
                return result;
            }

            bool isMatchSuffix = false;
            // Paths not longer than the suffix cannot carry one and fall through to the
            // no-direction case.
            int suffixLength = horizontalSuffix.Length;
            if (suffixLength < path.Length)
            {
                string tail = path.Substring(path.Length - suffixLength);

                // シンボル向き取得（ファイル名に向きが指定されたケース）
                switch (tail)
                {
                    // A horizontal file serves both Left and Right; a vertical file serves Bottom
                    // and Top.
                    case horizontalSuffix:
                        result.map[Direction.Left] = path;
                        result.map[Direction.Right] = path;
                        isMatchSuffix = true;
                        break;
                    case verticalSuffix:
                        result.map[Direction.Bottom] = path;
                        result.map[Direction.Top] = path;
                        isMatchSuffix = true;
                        break;
                    // Otherwise the tail is compared with each per-direction suffix, and the first
                    // match fills only that direction.
                    default:
                        foreach (var item in mapSuffixes)
                        {
                            if (tail == item.Value)
                            {
                                result.map[item.Key] = path;
                                isMatchSuffix = true;
                                break;
                            }
                        }
                        break;
                }
            }
            // No known suffix: the input path is used as-is for all four directions.
            if (!isMatchSuffix)
            {
                // ロケーションに向きが無いもの -> 入力パスを採用
                SystemManager.Instance.LOGGER.InfoFormat("向きを持たないシンボル : path={0}", path);
                foreach (Direction dir in Enum.GetValues(typeof(Direction)))
                {
                    result.map[dir] = path;
                }
                return result;
            }

            // Fill each direction not yet set. Try the direction's own sibling file first, then
            // the shared horizontal or vertical sibling, then the input path. Example: for
            // "Sym_H.dwg", Left and Right are set, and Top tries "Sym" plus its own suffix, then
            // "Sym_V.dwg", then "Sym_H.dwg".
            foreach (Direction dir in Enum.GetValues(typeof(Direction)))
            {
                // ！対応済みでないものに対してのみ処理する
                if (!result.map.ContainsKey(dir))
                {
                    string fileName = ReplacePath(path, mapSuffixes[dir]);
                    if (File.Exists(fileName))
                    {
                        result.map[dir] = fileName;
                    }
                    else
                    {
                        fileName = dir.IsHorizontal() ? ReplacePath(path, horizontalSuffix) : ReplacePath(path, verticalSuffix);
                        result.map[dir] = File.Exists(fileName) ? fileName : path; // フォールバック
                    }
                }
            }
            foreach (Direction dir in Enum.GetValues(typeof(Direction)))
            {
                SystemManager.Instance.LOGGER.DebugFormat("シンボルパス : dir={0}, path={1}", dir, result.map[dir]);
            }

            return result;
        }

        /// <summary>
        /// Drops as many trailing characters as the new suffix has and appends it, so it swaps one
        /// suffix for another of the same length: "Sym_H.dwg" with "_V.dwg" gives "Sym_V.dwg".
        /// </summary>
        private static string ReplacePath(string path, string suffix)
        {
            return path.Remove(path.Length - suffix.Length) + suffix;
        }


        internal SymbolSet()
        {
            map = new Dictionary<Direction, string>();
        }

        /// <summary>
        /// True only for a set whose path was blank or missing, since a successful GetSymbolSet
        /// fills every direction.
        /// </summary>
        public bool IsEmpty()
        {
            return !map.Any();
        }

        /// <summary>
        /// Returns null for a direction with no entry, which only happens for an empty set.
        /// </summary>
        public string GetByDirection(Direction dir)
        {
            if (!map.ContainsKey(dir))
            {
                return null;
            }
            return map[dir];
        }
    }

    /// <summary>
    /// ロケーションボックスに挿入するシンボルファイルと
    /// 挿入位置の保持クラス
    /// </summary>
    internal class DeploymentInfo
    {
        public string SymbolPath;
        public Point3d Pos;
        public string Location;
        public string Tag;
        /// <summary>
        /// Out for the outer-side symbol recorded by LocBoxSegmentManager; it is copied to the
        /// placed symbol's LocationBoxInOut.
        /// </summary>
        public LocationInOut InOutFlag;
        public string LocationHandle;
    }

    /// <summary>
    /// ロケーションボックスに挿入するシンボルファイルと
    /// 挿入位置の算出クラス
    /// </summary>
    internal class LocBoxSegmentManager
    {
        // ロケーションボックス上下左右辺に交差するセグメント(Segment)
        private readonly List<Segment> intersectsSegments;

        /// <summary>
        /// The location box whose edges are tested; its Handle keys the manager and is stored on
        /// each placed symbol.
        /// </summary>
        public LocationSymbol Location { get; internal set; }
        private readonly PageNode pageInfo;

        // 挿入するシンボル種類
        private readonly SymbolSet internalSymbolSet;
        private readonly SymbolSet externalSymbolSet;

        /// <summary>
        /// Spacing from the project style; half of it is the gap between the crossing point and the
        /// symbol.
        /// </summary>
        private readonly double distance;
        /// <summary>
        /// Filled by CalcDeploymentPoints and sorted in place by each GetSymbolDeployInfos call.
        /// </summary>
        private List<DeploymentInfo> symbolDeployInfos;

        public LocBoxSegmentManager(PageNode currentPageInfo, LocationSymbol location, SymbolSet intSymbols, SymbolSet extSymbols, double dist)
        {
            this.pageInfo = currentPageInfo;
            this.Location = location;
            this.internalSymbolSet = intSymbols;
            this.externalSymbolSet = extSymbols;
            this.distance = dist;

            intersectsSegments = new List<Segment>();
            symbolDeployInfos = new List<DeploymentInfo>();
        }

        /// <summary>
        /// Valid means at least one registered segment crosses the box; it says nothing about
        /// whether deployment points were found.
        /// </summary>
        public bool IsValid()
        {
            return intersectsSegments.Any();
        }

        /// <summary>
        /// Sorts the stored list in place by page order of insertion point and returns that list
        /// itself, not a copy.
        /// </summary>
        public IEnumerable<DeploymentInfo> GetSymbolDeployInfos()
        {
            // 挿入位置を基に整列
            OrderInPage orderInPage = pageInfo.StyleType.OrderInPage;
            // List.Sort is not stable, so entries that compare equal by position may come out in
            // any order.
            symbolDeployInfos.Sort((src, dst) =>
            {
                return orderInPage.CompareOrder(src.Pos, dst.Pos);
            });

            return symbolDeployInfos;
        }

        public int GetDeployCount()
        {
            return symbolDeployInfos.Count();
        }

        /// <summary>
        /// Keeps the segment only if it has at least one orthogonal intersection with the box
        /// edges; the same segment passed twice is kept twice.
        /// </summary>
        public bool RegisterSegmentIfIntersects(Segment segment)
        {
            LineSegment3d segmentLine = segment.GetAsLineSegment3d();
            if (!Location.GetOrthoIntersectPoints(segmentLine).Any())
            {
                return false;
            }
            intersectsSegments.Add(segment);
            return true;
        }

        public bool CalcDeploymentPoints(Transaction tran, Database db, Editor editor, long pageNodeId)
        {
            bool modified = false;
            foreach (Segment segment in intersectsSegments)
            {
                // |= instead of || so every segment is processed even after one has already added
                // points.
                modified |= CalcDeploymentPointsForEachSegment(tran, db, editor, pageNodeId, segment);
            }
            return modified;
        }

        private bool CalcDeploymentPointsForEachSegment(Transaction tran, Database db, Editor editor, long pageNodeId, Segment segment)
        {
            SystemManager.Instance.LOGGER.DebugFormat("シンボル配置位置計算 : segment={0}", segment.Handle);

            // The intersections are recomputed here from the stored segment rather than kept from
            // RegisterSegmentIfIntersects.
            LineSegment3d segmentLine = segment.GetAsLineSegment3d();
            IEnumerable<Point3d> hits = Location.GetOrthoIntersectPoints(segmentLine);
            if (!hits.Any())
            {
                //交点なし
                SystemManager.Instance.LOGGER.InfoFormat("交差する点無し、スキップ : location={0}, segment={1}", Location.Handle, segment.Handle);
                return false;
            }

            Matrix3d cs = editor.CurrentUserCoordinateSystem;

            bool symbolDeployInfoModified = false;
            foreach (Point3d hit in hits)
            {
                SystemManager.Instance.LOGGER.DebugFormat("配置位置計算 : pos={0}", hit);
                // 外側のシンボルの向きと方向を取得
                Vector3d segVector = segmentLine.EndPoint - segmentLine.StartPoint;
                // Unit vector from the segment's start to its end; it sets which way along the
                // wire the in/out test steps.
                Vector3d toEdgeVector = segVector / segVector.Length;

                // ロケーションの配線に対して、直交する方向と交点の外側離れた位置から内外側を判定
                var testPoint = hit + 2.0 * Tolerance.Global.EqualVector * toEdgeVector;
                // A point two tolerances past the hit along the wire is tested: inside gives +1,
                // outside -1, so the sign shows which way the wire enters the box.
                double inflag = Location.IsInner(testPoint) ? 1 : -1;
                Direction extDir;
                Direction intDir;
                // Example for a horizontal wire running left to right (X = +1): if the test point
                // is inside, inflag is +1 and X is positive, so the outer symbol gets Right and
                // the inner Left; if it is outside, the two swap.
                if (segment.IsHorizontal())
                {
                    // ロケーション配線が横方向のとき
                    extDir = inflag * toEdgeVector.X >= 0.0 ? Direction.Right : Direction.Left;
                    intDir = inflag * toEdgeVector.X >= 0.0 ? Direction.Left : Direction.Right;
                }
                else
                {
                    // ロケーション配線が縦方向のとき
                    extDir = inflag * toEdgeVector.Y >= 0.0 ? Direction.Top : Direction.Bottom;
                    intDir = inflag * toEdgeVector.Y >= 0.0 ? Direction.Bottom : Direction.Top;
                }

                // Each side is resolved only if its set is configured; a configured side that
                // cannot be resolved aborts this segment with false.
                var intDeployInfo = internalSymbolSet.IsEmpty() ? null : GetDeploymentInfo(tran, db, pageNodeId, cs, hit, segment, intDir, internalSymbolSet.GetByDirection(intDir));
                var extDeployInfo = externalSymbolSet.IsEmpty() ? null : GetDeploymentInfo(tran, db, pageNodeId, cs, hit, segment, extDir, externalSymbolSet.GetByDirection(extDir));
                if (!internalSymbolSet.IsEmpty() && intDeployInfo == null)
                {
                    SystemManager.Instance.LOGGER.Warn("内側シンボルの配置位置取得失敗、スキップ");
                    return false;
                }
                if (!externalSymbolSet.IsEmpty() && extDeployInfo == null)
                {
                    SystemManager.Instance.LOGGER.Warn("外側シンボルの配置位置取得失敗、スキップ");
                    return false;
                }

                // Only the outer-side result creates a DeploymentInfo; it stores the crossing
                // point, the symbol path, the page location and the box handle.
                if (extDeployInfo != null)
                {
                    DeploymentInfo info = new DeploymentInfo
                    {
                        SymbolPath = extDeployInfo.Value.Key,
                        Pos = hit,
                        Location = pageInfo.Location,
                        InOutFlag = LocationInOut.Out,
                        LocationHandle = Location.Handle
                    };
                    SystemManager.Instance.LOGGER.WarnFormat("外側シンボルの配置情報 : pos={0}, loc={1}, path={2}", info.Pos, info.SymbolPath, info.Location);
                    symbolDeployInfos.Add(info);
                    symbolDeployInfoModified = true;
                }
            }
            return symbolDeployInfoModified;
        }

        /// <summary>
        /// Returns the symbol path with a point offset from pos along dir, or null if the symbol
        /// cannot be built or its span plus half the spacing would not end strictly inside the
        /// segment.
        /// </summary>
        private KeyValuePair<string, Point3d>? GetDeploymentInfo(Transaction tran, Database db, long pageNodeId, Matrix3d cs, Point3d pos, Segment segment, Direction dir, string path)
        {
            PageObjectFactory factory = new PageObjectFactory(tran, db, pageNodeId);
            CircuitSymbol newSymbol = factory.CreatePageSymbolFromDwg(cs, path, false) as CircuitSymbol;
            if (newSymbol == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("シンボル取得失敗、処理中断 : path={0}", path);
                return null;
            }

            LineSegment3d segmentLine = segment.GetAsLineSegment3d();

            // 接線セグメントと接続点、シンボルの向きとサイズから配置点決定
            newSymbol.SetPosition(tran, db, new Point3d(0, 0, 0));
            // The symbol is built at the origin and saved/loaded so its connection points can be
            // measured, then deleted and saved again.
            newSymbol.AppSave(tran, db);
            newSymbol.AppLoad(tran, db);
            // Horizontal wires use the horizontal connection points and vertical wires the
            // vertical ones, matching the direction the symbol sits along the wire.
            var pairs = segment.IsHorizontal() ? newSymbol.GetHorizontalConnectionPoints(0.0) : newSymbol.GetVerticalConnectionPoints(0.0);
            newSymbol.Delete();
            newSymbol.AppSave(tran, db);

            double max;
            double min;

            // With fewer than two connection points, the longer side of the connect bound is used
            // as the span around the position. Example: a 10 by 4 box at X = 0 gives max 5 and min
            // -5.
            if (pairs == null || pairs.GetCount() < 2)
            {
                // 接続点がシンボルのサイズで代用
                SystemManager.Instance.LOGGER.WarnFormat("シンボルの接続点ペアが取得、シンボルのサイズで代用 : path={0}", path);
                Extents3d bbox = newSymbol.GetConnectBound(0.0);
                Vector3d bboxSize = bbox.MaxPoint - bbox.MinPoint;
                double edge = Math.Max(bboxSize.X, bboxSize.Y);
                double center = dir.IsHorizontal() ? newSymbol.GetPosition().X : newSymbol.GetPosition().Y;
                max = center + edge / 2.0;
                min = center - edge / 2.0;
            }
            else
            {
                // With at least two points, max and min are the outer bounds of the connection
                // points along the wire.
                max = pairs.GetMaxBounds();
                min = pairs.GetMinBounds();
            }

            // Example: spacing 4 and span 10 put the check point 2 + 10 = 12 from the hit; it must
            // be on the segment and equal to neither endpoint.
            Point3d checkPoint = pos + dir.GetVector(distance / 2.0 + max - min);
            if (!segmentLine.IsOn(checkPoint) || checkPoint.IsEqualTo(segmentLine.EndPoint) || checkPoint.IsEqualTo(segmentLine.StartPoint))
            {
                // シンボルがセグメント以外に配置予定になっている
                SystemManager.Instance.LOGGER.WarnFormat($"シンボルがセグメント外、処理中断");
                return null;
            }

            // The depth adds half the spacing to the extent on the side facing the hit: |max| when
            // IsLess holds for dir, else |min|. With spacing 4 and max 5 that gives 7.
            double depth = dir.IsLess()
                ? distance / 2.0 + Math.Abs(max)
                : distance / 2.0 + Math.Abs(min);
            Point3d dest = pos + dir.GetVector(depth);
            return new KeyValuePair<string, Point3d>(path, dest);
        }
    }
}
