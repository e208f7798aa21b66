/*
 * Groups wire elements by page node id, one PageWire per page, and each PageWire keeps its
 * elements in order along with the set of their wire numbers. Wire combines element counts, wire
 * numbers and elements across all pages. PageWire resolves its elements to drawing symbols through
 * a transaction and database the caller supplies. With them it finds the first or primary segment,
 * collects wire-number symbol handles, and assigns or clears one wire-number symbol on every
 * element while marking one segment as primary. Each changed symbol is written with AppSave inside
 * the caller's transaction; these methods do not commit it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.Utility;
using EVNETO.Common.IJEApp;
using Valrolio.Quavirel;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.Symbol;
using EVNETO.Common.Page;
using EVNETO.Command.Cable;
using EVNETO.Common.Attribute;
using Newtonsoft.Json;
using System.Data;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.PageObject
{
    /// <summary>
    /// 配線情報
    /// </summary>
    public class Wire
    {
        // 頁ノードIDごとの頁配線情報
        private readonly Dictionary<long, PageWire> _pageWires;

        public Wire()
        {
            _pageWires = new Dictionary<long, PageWire>();
        }

        /// <summary>
        /// Elements are added in the given order, so within each page they keep their input order.
        /// </summary>
        public Wire(IEnumerable<WireElement> elems)
            : this()
        {
            foreach (var elem in elems)
            {
                AddElement(elem);
            }
        }

        /// <summary>
        /// 要素の追加
        /// 
        /// </summary>
        /// <param name="elem"></param>
        public void AddElement(WireElement elem)
        {
            // The bucket is created the first time a page id appears; because its id always
            // matches the element's, the page check in PageWire.AddElement cannot fail here.
            if (!_pageWires.ContainsKey(elem.PageNodeId))
            {
                _pageWires[elem.PageNodeId] = new PageWire(elem.PageNodeId);
            }
            _pageWires[elem.PageNodeId].AddElement(elem);
        }

        /// <summary>
        /// 要素数
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            // Adds up the element counts of all pages; an empty Wire gives 0.
            return _pageWires.Values.Sum(pageWire => pageWire.Count());
        }

        /// <summary>
        /// 線番集合
        /// </summary>
        /// <returns></returns>
        public ISet<string> GetWireNoSet()
        {
            // A wire number used on several pages appears only once in the result.
            var set = new HashSet<string>();
            foreach (var row in _pageWires)
            {
                set.UnionWith(row.Value.GetWireNoSet());
            }
            return set;
        }

        /// <summary>
        /// WireElementの一覧を取得（ページ環境ごと順番は保証しない）
        /// 
        /// </summary>
        /// <returns></returns>
        public IEnumerable<WireElement> GetElements()
        {
            // Elements within a page keep their list order; the order of pages follows the
            // dictionary's enumeration.
            return _pageWires.Values.SelectMany(pageWire => pageWire.GetElements());
        }

        /// <summary>
        /// 頁ノードＩＤ一覧取得
        /// 
        /// </summary>
        /// <returns></returns>
        public ISet<long> GetPageNodeIds()
        {
            // Returns a new set, so changing it does not affect the stored pages.
            return new HashSet<long>(_pageWires.Keys);
        }

        /// <summary>
        /// 頁配線情報取得
        /// 
        /// </summary>
        /// <param name="pageNodeId"></param>
        /// <returns></returns>
        public PageWire GetPageWire(long pageNodeId)
        {
            if (!_pageWires.ContainsKey(pageNodeId))
            {
                return null;
            }
            return _pageWires[pageNodeId];
        }

        /// <summary>
        /// Returns the internal dictionary itself, so callers can add or remove pages of this Wire
        /// through it.
        /// </summary>
        public IDictionary<long, PageWire> GetAsPageWires()
        {
            return _pageWires;
        }

    }

    public class PageWire
    {
        // 頁のノードＩＤ
        private readonly long _pageNodeId;

        // 配線要素一覧
        private readonly List<WireElement> _elements;
        // 配線要素の線番集合
        private readonly ISet<string> _wireNoSet;


        /// <summary>
        /// Each PageWire accepts only elements whose PageNodeId equals the id given here.
        /// </summary>
        public PageWire(long pageNodeId)
        {
            this._pageNodeId = pageNodeId;

            this._elements = new List<WireElement>();
            this._wireNoSet = new HashSet<string>();
        }

        public PageWire(long pageNodeId, IEnumerable<WireElement> elems)
            : this(pageNodeId)
        {
            foreach (var elem in elems)
            {
                AddElement(elem);
            }
        }

        /// <summary>
        /// データの追加
        /// 
        /// </summary>
        /// <param name="elem"></param>
        public void AddElement(WireElement elem)
        {
            // An element from another page throws ArgumentException, and nothing is added.
            if (elem.PageNodeId != this._pageNodeId)
            {
                throw new ArgumentException(string.Format("対象外のPageNodeIdの要素の追加 : pageNodeId={0} <- {1}", this._pageNodeId, elem.PageNodeId));
            }

            // The element is appended even when its wire number is already known; the set below
            // keeps each wire number once.
            this._elements.Add(elem);

            // 線番集合
            if (!_wireNoSet.Contains(elem.GetWireNo()))
            {
                this._wireNoSet.Add(elem.GetWireNo());
            }
        }

        /// <summary>
        /// 頁中の順序でソート
        /// </summary>
        public void Sort(OrderInPage order)
        {
            // Sorts the stored list in place using the given order's CompareOrder; List.Sort does
            // not keep the relative order of elements that compare equal.
            this._elements.Sort((src, dst) =>
            {
                return order.CompareOrder(src, dst);
            });
        }

        /// <summary>
        /// 要素数
        /// 
        /// </summary>
        /// <returns></returns>
        public int Count()
        {
            return this._elements.Count();
        }

        /// <summary>
        /// 線番集合
        /// 
        /// </summary>
        /// <returns></returns>
        public ISet<string> GetWireNoSet()
        {
            // Returns the live set, which grows as elements are added.
            return _wireNoSet;
        }

        /// <summary>
        /// WireElementの一覧を取得
        /// 
        /// </summary>
        /// <returns></returns>
        public IEnumerable<WireElement> GetElements()
        {
            // Returns the internal list; a later Sort changes the order a caller sees.
            return this._elements;
        }

        /// <summary>
        /// 頁ノードＩＤ取得
        /// 
        /// </summary>
        /// <returns></returns>
        public long GetPageNodeId()
        {
            return this._pageNodeId;
        }

        /// <summary>
        /// 該当データから線番のプライマリとしてふさわしそうな配線シンボルを取得
        /// ここでは最初の線分を取得するのみ
        /// </summary>
        /// <returns></returns>
        public Segment GetFirstSegment(Transaction tran, Database db)
        {
            // Resolves symbols one by one and stops at the first element that is a Segment;
            // returns null when there is none.
            return this._elements.Select(e => e.GetSymbol(tran, db) as Segment).FirstOrDefault(seg => seg != null);
        }

        public Segment GetPrimarySegment(Transaction tran, Database db)
        {
            // Returns the first Segment with IsWireNoPrimary set, or null if no segment is marked.
            return this._elements.Select(e => e.GetSymbol(tran, db) as Segment).Where(seg => seg != null && seg.IsWireNoPrimary).FirstOrDefault();
        }

        /// <summary>
        /// 網番シンボルのハンドルを取得
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetWireNoSymbolHandles()
        {
            // Reads the handles stored on the elements themselves without resolving symbols, skips
            // blank handles and removes duplicates.
            return this._elements.Select(elem => elem.GetWireNoSymbolHandle())
                .Where(handle => !string.IsNullOrWhiteSpace(handle))
                .Distinct();

        }

        /// <summary>
        /// 頁中の網番シンボル
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public IEnumerable<WireNoSymbol> GetWireNoSymbols(Transaction tran, Database db)
        {
            var handles = GetWireNoSymbolHandles();
            // An empty result here means no element carries a wire-number symbol.
            if (!handles.Any())
            {
                return Enumerable.Empty<WireNoSymbol>();
            }

            var ret = new List<WireNoSymbol>();

            foreach (var handle in handles)
            {
                var wns = new WireNoSymbol(handle);
                // Handles whose symbol fails AppLoad are logged and left out, so the result can
                // hold fewer symbols than there are handles.
                if (wns.AppLoad(tran, db))
                {
                    ret.Add(wns);
                }
                else
                {
                    IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("線番シンボル取得失敗（図面とワークDBの不整合？）: pageNodeId={0}, handle={1}",
                        this._pageNodeId, handle);
                }
            }

            return ret;

        }

        /// <summary>
        /// 線番シンボルのハンドルをリセット
        /// </summary>
        public IEnumerable<string> ResetWireNoSymbols(Transaction tran, Database db)
        {
            // Counts only the elements whose symbol was actually cleared and saved.
            int handlerCnt = 0;
            var handleSet = new HashSet<string>();

            foreach (var elem in this._elements)
            {
                // Elements that carry no handle are skipped completely, so their symbols are
                // neither cleared nor saved.
                string wireNoSymbolHandle = elem.GetWireNoSymbolHandle();
                if (string.IsNullOrWhiteSpace(wireNoSymbolHandle))
                {
                    continue;
                }
                if (!handleSet.Contains(wireNoSymbolHandle))
                {
                    handleSet.Add(wireNoSymbolHandle);
                }

                // The resolved symbol must itself be a WireElement; otherwise the mismatch is
                // logged and the element is skipped, although its handle is already in the set.
                var symbol = elem.GetSymbol(tran, db);
                var wireElement = symbol as WireElement;
                if (symbol == null || wireElement == null)
                {
                    IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("図面中のオブジェクト取得失敗（DBと図面の不整合等？）: pageNodeId={0}, handle={1}",
                        this._pageNodeId, elem.Handle);
                    continue;
                }

                // Passing null detaches the wire-number symbol from the element.
                wireElement.SetWireNoSymbol(tran, db, null);

                // リセット
                var segment = wireElement as Segment;
                if (segment != null)
                {
                    segment.IsWireNoPrimary = false;
                }

                // Saves each symbol inside the caller's transaction.
                symbol.AppSave(tran, db);
                handlerCnt++;
            }

            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("線番リセット : 対象セグメント数={0}",
                   handlerCnt);

            // Returns the distinct handles the elements held before the reset.
            return handleSet;
        }

        /// <summary>
        /// 線番シンボルのハンドルを設定
        /// ページ中のそれまでの線番ハンドルは全て解除する
        /// </summary>
        /// <param name="wireNo"></param>
        public IEnumerable<string> SetWireNoSymbol(Transaction tran, Database db, WireNoSymbol wireNo, string primarySegmentHandle = null)
        {
            // A null wire number means remove it, so the call is handed to ResetWireNoSymbols.
            if (wireNo == null)
            {
                // nullは引き抜き指定
                return ResetWireNoSymbols(tran, db);
            }

            var handleSet = new HashSet<string>();
            bool foundPrimarySegment = false;
            Segment firstSegment = null;

            foreach (var elem in this._elements)
            {
                var symbol = elem.GetSymbol(tran, db);
                var wireElement = symbol as WireElement;
                if (symbol == null || wireElement == null)
                {
                    IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("図面中のオブジェクト取得失敗（DBと図面の不整合等？）: pageNodeId={0}, handle={1}",
                        this._pageNodeId, elem.Handle);
                    continue;
                }

                // Unlike the reset path, the old handle is read from the resolved symbol rather
                // than from the stored element.
                string wireNoSymbolHandle = wireElement.GetWireNoSymbolHandle();
                if (!string.IsNullOrWhiteSpace(wireNoSymbolHandle) && !handleSet.Contains(wireNoSymbolHandle))
                {
                    handleSet.Add(wireNoSymbolHandle);
                }

                wireElement.SetWireNoSymbol(tran, db, wireNo);

                // 配線シンボルである場合
                var segment = symbol as Segment;
                if (segment != null)
                {
                    if (firstSegment == null)
                    {
                        firstSegment = segment;
                    }

                    // When a primary handle is given, only the segment with that exact handle
                    // becomes primary and every other segment is cleared; with no handle, the
                    // existing flags are kept.
                    if (primarySegmentHandle != null)
                    {
                        segment.IsWireNoPrimary = (segment.Handle == primarySegmentHandle);
                    }
                    foundPrimarySegment |= segment.IsWireNoPrimary;
                }

                symbol.AppSave(tran, db);
            }

            // Fallback rule: if no segment ends up primary, the first segment found becomes
            // primary and is saved a second time. Example: segments A, B and C with a handle that
            // matches none of them all end up false, so A is marked.
            if (!foundPrimarySegment)
            {
                if (firstSegment != null)
                {
                    firstSegment.IsWireNoPrimary = true;
                    firstSegment.AppSave(tran, db);

                    IJEApp.SystemManager.Instance.LOGGER.DebugFormat("最初のセグメントをプライマリに設定 : pageNodeId={0}, handle={1}",
                        this._pageNodeId, firstSegment.Handle);
                }
                else
                {
                    IJEApp.SystemManager.Instance.LOGGER.WarnFormat("Segment無しの配線、プライマリ設定無し : pageNodeId={0}",
                        this._pageNodeId);
                }
            }

            // Returns the distinct non-blank handles the elements held before the new symbol was
            // assigned.
            return handleSet;
        }


    }
}
