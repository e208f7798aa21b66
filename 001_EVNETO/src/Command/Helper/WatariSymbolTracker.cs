using System.Collections.Generic;
using System.Linq;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// Snapshots the transfer symbols on one page and later reports which ones were added, removed
    /// or changed since that snapshot. Create it through GetTracker, which takes the snapshot
    /// straight away; Evaluate and GetNewlyAddedSymbolHandles throw if no snapshot exists.
    /// </summary>
    public class WatariSymbolTracker
    {
        /// <summary>
        /// Snapshot keyed by symbol handle, filled by Mark; it stays null until Mark runs, and
        /// Evaluate and GetNewlyAddedSymbolHandles use that null to detect a missing snapshot.
        /// </summary>
        IDictionary<string, WatariStatus> _handleToStatusMap;
        /// <summary>
        /// Cached current symbol list shared by Evaluate and GetNewlyAddedSymbolHandles; once
        /// loaded it is reused by later calls.
        /// </summary>
        IEnumerable<WatariSymbol> _latestWatariSymbols;

        readonly Document _doc;
        readonly ProjectObject.PageNode _currentPage;

        public static WatariSymbolTracker GetTracker(Document doc, ProjectObject.PageNode currentPage)
        {
            var tracker = new WatariSymbolTracker(doc, currentPage);
            // Marking here means a tracker from this factory can be evaluated at once without the
            // "Mark first" exception.
            tracker.Mark();
            return tracker;
        }

        /// <summary>
        /// 渡りシンボルの状態を記録(Mark)する。
        /// </summary>
        /// <returns>記録された渡りシンボルの状態数</returns>
        public int Mark()
        {
            var count = 0;
            // The count is passed out of the read callback through the captured local; the
            // callback returns true after doing its work.
            Common.Page.PageTransactionManager.GetForCurrentPage(_doc, _currentPage, false)
                .ReadThrowOnError((tran, db, pageId) =>
                {
                    count = Mark(tran, db, _doc.Editor, pageId);
                    return true;
                });
            return count;
        }
        /// <summary>
        /// 渡りシンボルの状態の変化があれば、変化のあるdbハンドルの一覧。
        /// 変化がなければnull。
        /// </summary>
        public IEnumerable<string> Evaluate()
        { 
            IEnumerable<string> ret = null;
            Common.Page.PageTransactionManager.GetForCurrentPage(_doc, _currentPage, false)
                .ReadThrowOnError((tran, db, pageId) =>
                {
                    ret = Evaluate(tran, db, _doc.Editor, pageId);
                    return true;
                });
            return ret;
        }

        /// <summary>
        /// Markしたときからの新規追加渡りシンボルのハンドルの一覧。
        /// </summary>
        public IEnumerable<string> GetNewlyAddedSymbolHandles()
        {
            IEnumerable<string> ret = null;
            Common.Page.PageTransactionManager.GetForCurrentPage(_doc, _currentPage, false)
                .ReadThrowOnError((tran, db, pageId) =>
                {
                    ret = GetNewlyAddedSymbolHandles(tran, db, _doc.Editor, pageId);
                    return true;
                });
            // The inner method returns an empty list rather than null, but ret stays null if the
            // callback never runs, so null is turned into an empty sequence.
            return ret ?? Enumerable.Empty<string>();
        }

        internal WatariSymbolTracker(Document doc, ProjectObject.PageNode currentPage)
        {
            _doc = doc;
            _currentPage = currentPage;
            // Left null on purpose so that Evaluate and GetNewlyAddedSymbolHandles refuse to run
            // before Mark.
            _handleToStatusMap = null;
        }

        static IEnumerable<WatariSymbol> GetAllWatariSymbols(Transaction tran, Database db, Editor editor, long pageNodeId)
        {
            var factory = new PageObjectFactory(tran, db, pageNodeId);
            var watariList = factory.GetAllSymbols<WatariSymbol>(db);

            // A null result from the factory becomes an empty sequence, so Mark then records zero
            // symbols instead of failing.
            return watariList ?? Enumerable.Empty<WatariSymbol>();
        }

        /// <summary>
        /// forceReload is the only way to refresh the cache once filled; both callers here use the
        /// default false.
        /// </summary>
        IEnumerable<WatariSymbol> LoadLatestWatariSymbols(Transaction tran, Database db, Editor editor, long pageNodeId, bool forceReload = false)
        {
            // Reloadは行わず既存データを使う。遷移が発生するのは
            // 対象ページが編集された時のみなので。
            // (同じページで渡しの状態が変化すれば、遷移ごとに
            //  Reload=Mark だと同じ状態になるし、設定との遷移が発生するので)
            if(_latestWatariSymbols == null || forceReload)
                _latestWatariSymbols = GetAllWatariSymbols(tran, db, editor, pageNodeId);
            return _latestWatariSymbols;
        }

        int Mark(Transaction tran, Database db, Editor editor, long pageNodeId)
        {
            // ToDictionary throws ArgumentException if two symbols share a handle. Each entry
            // keeps the symbol's signal code and wire number plus the details read from its wire
            // number symbol.
            _handleToStatusMap = GetAllWatariSymbols(tran, db, editor, pageNodeId)
                .ToDictionary(sym => sym.Handle, sym => new WatariStatus(sym, sym.GetWireNoSymbol(tran, db)));

            var count = _handleToStatusMap.Count();
            SystemManager.Instance.LOGGER.InfoFormat("MARK 渡りシンボル個数 : {0}", count);

            return count;
        }

        IEnumerable<string> Evaluate(Transaction tran, Database db, Editor editor, long pageNodeId)
        {
            // Same guard as in GetNewlyAddedSymbolHandles: without a snapshot there is nothing to
            // compare against.
            if(_handleToStatusMap == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("Mark(..)が実行されていない");
                throw new System.Exception("Mark(..)を先に実行する必要有り");
            }

            var newWatariList = LoadLatestWatariSymbols(tran, db, editor, pageNodeId);
            // Starts with the removed handles, which are in the snapshot but not in the current
            // list. Except also drops duplicates. Example: snapshot {A,B}, current {B,C} gives
            // [A].
            var changedSymbolHandles = _handleToStatusMap.Keys.Except(newWatariList.Select(sym => sym.Handle)).ToList();
            SystemManager.Instance.LOGGER.InfoFormat("削除された渡りシンボル個数 : count={0}", changedSymbolHandles.Count());

            // Each current symbol is added to the list at most once, under the first reason that
            // applies: new handle, then signal code, then wire number, then any other wire number
            // detail. Continuing the example, with B unchanged the result is [A, C].
            foreach(var newWatari in newWatariList)
            {
                // 増設
                if (!_handleToStatusMap.ContainsKey(newWatari.Handle))
                {
                    SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル状態変化有り : 新しい渡りシンボル handle={0}", newWatari.Handle);
                    changedSymbolHandles.Add(newWatari.Handle);
                    continue;
                }

                var oldWatariStatus = _handleToStatusMap[newWatari.Handle];
                // 信号コードの変化
                if (oldWatariStatus.SignalCode != newWatari.SignalCode)
                {
                    SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル状態変化有り : SignalCode={0}=>{1} (handle={2})", oldWatariStatus.SignalCode, newWatari.SignalCode, newWatari.Handle);
                    changedSymbolHandles.Add(newWatari.Handle);
                    continue;
                }
                // ダミー屏コードの変化
                else if (oldWatariStatus.WireNo != newWatari.GetWireNo())
                {
                    SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル状態変化有り : WireNo={0}=>{1} (handle={2})", oldWatariStatus.WireNo, newWatari.GetWireNo(), newWatari.Handle);
                    changedSymbolHandles.Add(newWatari.Handle);
                    continue;
                }

                // oldWireNo is the same snapshot object as oldWatariStatus. A fresh status is
                // built from the live symbol so that color, definition, confirmation flag and
                // visibility are compared as well.
                var oldWireNo = oldWatariStatus;
                var newWireNo = new WatariStatus(newWatari, newWatari.GetWireNoSymbol(tran, db));

                // 屏記号の中身に変化がある
                if (!oldWireNo.Equals(newWireNo))
                {
                    SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル状態変化有り : (handle={0})", newWatari.Handle);
                    changedSymbolHandles.Add(newWatari.Handle);
                }
            }

            SystemManager.Instance.LOGGER.InfoFormat("渡りシンボル状態数 : count={0}", changedSymbolHandles.Count());

            // An empty result becomes null, so callers test for null, not for empty.
            // GetNewlyAddedSymbolHandles returns an empty list instead.
            if (!changedSymbolHandles.Any())
                return null;
            else
                return changedSymbolHandles;
        }

        /// <summary>
        /// Mark時以降に新規追加された渡りシンボルのハンドルを返す
        /// </summary>
        public IEnumerable<string> GetNewlyAddedSymbolHandles(Transaction tran, Database db, Editor editor, long pageNodeId)
        {
            if (_handleToStatusMap == null)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("Mark(..)が実行されていない");
                throw new System.Exception("Mark(..)を先に実行する必要有り");
            }

            var newWatariList = LoadLatestWatariSymbols(tran, db, editor, pageNodeId);
            // Only additions count here. Removed or changed symbols are ignored, and the order
            // follows the current symbol list.
            var changedSymbolHandles = newWatariList.Where(sym => !_handleToStatusMap.ContainsKey(sym.Handle))
                .Select(sym => sym.Handle).ToList();

            SystemManager.Instance.LOGGER.InfoFormat("新規追加渡りシンボル count={0}", changedSymbolHandles.Count());

            return changedSymbolHandles;
        }

        internal class WatariStatus
        {
            /// <summary>信号コード</summary>
            public string SignalCode { get; private set; }
            /// <summary>増ダミー屏コード(`X))</summary>
            public string WireNo { get; private set; }
            /// <summary>屏線情報</summary>
            public ProjectObject.WireDefinition WireDef { get; private set; }

            /// <summary>屏線色</summary>
            public int? WireColor { get; private set; }

            /// <summary>屏線色(appPath文字列)</summary>
            public string WireColorName { get; private set; }

            /// <summary>確定チェック</summary>
            public bool? Kakutei { get; private set; }

            /// <summary>
            /// 増ダミー屏に含まれる各記号が表示状態であるかの可否リスト。
            /// 例) 311 F)T) の増ダミー屏にて表示状態の場合
            ///     F) : false
            ///     T) : true
            ///     =>  -> { false , true }
            /// </summary>
            public List<bool> InvisibleList { get; private set; }

            /// <summary>
            /// When wireNoSym is null, every wire detail stays null. Two such statuses are then
            /// equal when their signal code and wire number match.
            /// </summary>
            public WatariStatus(WatariSymbol watari, WireNoSymbol wireNoSym)
            {
                SignalCode = watari.SignalCode;
                WireNo = watari.GetWireNo();
                WireDef = wireNoSym?.GetWireDef();
                WireColor = wireNoSym?.WireColor;
                WireColorName = wireNoSym?.WireColorName;
                Kakutei = wireNoSym?.Kakutei;
                InvisibleList = wireNoSym?.GetInvisibleList();
            }

            /// <summary>
            /// Two null lists count as equal and one null list does not. Otherwise the lists are
            /// compared element by element in order, so {false,true} and {true,false} differ.
            /// </summary>
            bool EqualsList(List<bool> list1, List<bool> list2)
            {
                if (list1 == null && list2 == null)
                    return true;
                if (list1 == null || list2 == null)
                    return false;

                if (list1.Count() != list2.Count())
                    return false;

                var listSize = list1.Count();
                for (var i = 0; i < listSize; i++)
                {
                    if (list1[i] != list2[i])
                        return false;
                }
                return true;
            }
            protected bool Equals(WatariStatus other)
            {
                // WireDef is compared with object.Equals, so nulls are handled and the type's own
                // equality applies. Nullable Kakutei.Equals treats null and null as equal.
                return string.Equals(SignalCode, other.SignalCode) && string.Equals(WireNo, other.WireNo) && Equals(WireDef, other.WireDef)
                       && WireColor == other.WireColor && string.Equals(WireColorName, other.WireColorName)
                       && Kakutei.Equals(other.Kakutei) && EqualsList(InvisibleList, other.InvisibleList);
            }
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                // The exact type must match, so an instance of a derived type is never equal to a
                // base WatariStatus.
                if (obj.GetType() != this.GetType()) return false;
                return Equals((WatariStatus)obj);
            }
            public override int GetHashCode()
            {
                // unchecked lets the multiply-and-XOR chain wrap around on overflow instead of
                // throwing. A null reference field adds 0, and the nullable fields give 0 when
                // they have no value.
                unchecked
                {
                    var hashCode = (SignalCode != null ? SignalCode.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (WireNo != null ? WireNo.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ (WireDef != null ? WireDef.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ WireColor.GetHashCode();
                    hashCode = (hashCode * 397) ^ (WireColorName != null ? WireColorName.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^ Kakutei.GetHashCode();
                    hashCode = (hashCode * 397) ^ (InvisibleList != null ? InvisibleList.GetHashCode() : 0);
                    return hashCode;
                }
            }
            public static bool operator ==(WatariStatus left, WatariStatus right)
            {
                // The static object.Equals deals with null on either side before it calls the
                // overridden Equals, so "status == null" does not throw.
                return Equals(left, right);
            }
            public static bool operator !=(WatariStatus left, WatariStatus right)
            {
                return !Equals(left, right);
            }
        }
    }
}
