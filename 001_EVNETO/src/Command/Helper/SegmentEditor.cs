/*
 * Puts a wire number taken from a terminal address onto a run of connected wire elements on the
 * current page. The public entry checks the ends of a segment, in the page's number order, for a
 * circuit-symbol terminal with a non-empty address. Inside a page transaction, the private
 * overload then finds a start segment and collects the connected wires through an editor wire
 * creator. It creates one wire-number symbol carrying the address and attaches that symbol to
 * every collected element. The selection filter given to the constructor drives both the trim
 * tool's point lookups and the wire creator.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;

using log4net;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 線番など付加情報の編集を扱う。
    /// WireCreatorを利用するため、現在のページコンテキストに対して作用する。
    /// </summary>
    public class SegmentEditor
    {
        #region private fileds
        /// <summary>
        /// The page supplies the line-number style, the number order and the id used for the
        /// transactions.
        /// </summary>
        private readonly PageNode _pageInfo;
        /// <summary>
        /// These values are kept for the wire creator, and the same values also build the trim
        /// tool's filter.
        /// </summary>
        private readonly IEnumerable<TypedValue> _filterValues;
        private readonly SegmentTrimTool _trimTool;
        #endregion

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="pageInfo"></param>
        /// <param name="filterValues">選択フィルター</param>
        public SegmentEditor(PageNode pageInfo, IEnumerable<TypedValue> filterValues)
        {
            _pageInfo = pageInfo;
            _filterValues = filterValues;
            // The filter values are enumerated here, so a null sequence fails at construction.
            _trimTool = new SegmentTrimTool(new SelectionFilter(filterValues.ToArray()));
        }

        #region 線番付与

        /// <summary>
        /// 線番を付与する（端子アドレスより）<br/>
        /// 線番を付与したセグメントを起点に、線番付きセグメントまで滅サれたセグメントと端子に対して実行する。
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="segment">線番付与対象のセグメント</param>
        /// <param name="useInputSegment">端子に向かって線分検索する場合はfalse</param>
        /// <returns>線番付与した場合true, ここではJoinControlWindowで参照する対策（iOBJ-1962）</returns>
        public bool SetWireNoByTerminalAddress(Editor editor, Segment segment, bool useInputSegment = false)
        {
            Point3d pos;
            // Only the segment's two end points are checked, and false is returned with nothing
            // changed when neither end meets an addressed terminal.
            var term = GetTerminalAddress(segment.GetFromPoint(), segment.GetToPoint(), out pos);
            if (term == null)
            {
                return false;
            }
            // When useInputSegment is false, null is passed, so the start segment is looked up at
            // the terminal point instead.
            return SetWireNoByTerminalAddress(editor, term, pos, useInputSegment ? segment : null);
        }

        /// <summary>
        /// 線番を付与する（端子アドレスより）<br/>
        /// 線番を付与したセグメントを起点に、線番付きセグメントまで滅サれたセグメントと端子に対して実行する。
        /// </summary>
        /// <param name="editor"></param>
        /// <param name="term">端子</param>
        /// <param name="termPoint">端子の位置</param> 
        /// <param name="inputSegment">線番付与対象のセグメント、 nullならば端子を通過し線番付与された他のセグメントから検索する</param>
        /// <returns>線番付与した場合true, ここではJoinControlWindowで参照する対策（iOBJ-1962）</returns>
        private bool SetWireNoByTerminalAddress(Editor editor, Terminal term, Point3d termPoint, Segment inputSegment)
        {
            SystemManager.Instance.LOGGER.Info("端子アドレスを持つ端子からの自動線番付与処理 -- 開始");
            // The boolean from Execute decides which log line is written and is returned to the
            // caller.
            var isExec = PageTransactionManager.GetForCurrentPage(_pageInfo, false).Execute((tran, db, pageNodeId) =>
            {
                Segment segment = inputSegment;   // 検索線分
                if (segment == null)
                {
                    var factory = new PageObjectFactory(tran, db, pageNodeId);
                    // Symbols crossing the terminal point within the global point tolerance are
                    // scanned, and the first one that resolves to a Segment becomes the start;
                    // other element kinds are skipped.
                    foreach (var objId in _trimTool.GetCrossPointSymbol(termPoint, null, Tolerance.Global.EqualPoint))
                    {
                        segment = factory.GetWireElement(objId) as Segment;
                        if (segment != null)
                        {
                            break;
                        }
                    }
                }

                if (segment == null)
                {
                    SystemManager.Instance.LOGGER.WarnFormat("線番からの端子アドレス付与：起点となるセグメントが見つかりませんでした。処理終了");
                    // Nothing has been created or saved yet when this branch returns.
                    return false;   // 付加機能なので処理終了
                }

                SystemManager.Instance.LOGGER.InfoFormat("自動線番付与処理 : 起点セグメント handle={0}", segment.Handle);

                // 線番なしの連続セグメントで確認する
                WireCreator wireCreator = new EditorWireCreator(tran, db, editor, pageNodeId, _filterValues);
                var wires = wireCreator.GetWire(segment);

                var style = _pageInfo.StyleLineNumber;
                // The line-number style's position is forced to 1 before the symbol is created.
                style.Position = 1; // 位置は直列的に設定とする、すべてのスタイルの位置を１に変更してよい（自由配線も同様）
                SystemManager.Instance.LOGGER.InfoFormat("自動線番付与処理 : 線番オブジェクト生成 wireNo={0}", term.Address);
                // The start segment's angle picks the orientation, and the symbol is placed at
                // that segment's midpoint.
                var isHontate = MathUtility.IsHorizontalAngle(segment.GetAngle());
                var wireNoSymbol = WireNoSymbol.CreateSymbol(tran, db, editor.CurrentUserCoordinateSystem, segment.GetMidPoint(), isHontate, style);
                wireNoSymbol.SetExplicitWireNo(term.Address); // 明示的に指定された文字列を指定する
                wireNoSymbol.AppSave(tran, db);

                foreach (var aWire in wires)
                {
                    if (aWire is Segment)
                    {
                        var aSegment = aWire as Segment;
                        var oldWireNo = aSegment.GetWireNoSymbol(tran, db);
                        // The object casts make this a reference comparison. A previous symbol is
                        // deleted only when this segment was its primary holder; otherwise only
                        // the reference is replaced at the next step.
                        if (oldWireNo != null && (object)oldWireNo != (object)wireNoSymbol && aSegment.IsWireNoPrimary)
                        {
                            oldWireNo.Delete();
                            oldWireNo.AppSave(tran, db);
                        }
                        // Primary is cleared on every collected segment so that, after the loop,
                        // it is set again on the start segment alone.
                        aSegment.IsWireNoPrimary = false;   // 一先ずプライマリ解除する
                    }
                    // Every collected element, segment or not, receives the same new symbol and is
                    // saved.
                    aWire.SetWireNoSymbol(tran, db, wireNoSymbol);
                    (aWire as Symbol).AppSave(tran, db);
                }
                // If the start segment was among the collected wires, this overrides the false set
                // in the loop.
                segment.IsWireNoPrimary = true; // 端子アドレスを有する端子を通過したセグメントはプライマリ
                segment.AppSave(tran, db);
                return true;
            });
            if (isExec)
            {
                SystemManager.Instance.LOGGER.Info("端子アドレスを持つ端子からの自動線番付与処理 -- 終了");
            }
            else
            {
                SystemManager.Instance.LOGGER.Error("端子アドレスからの線番付与時のエラー、処理中断");
            }
            return isExec;
        }

        /// <summary>
        /// Returns the first terminal with a non-empty address found at the given ends and sets its
        /// point. The point stays at the default value when no terminal is found.
        /// </summary>
        private Terminal GetTerminalAddress(Point3d? startPos, Point3d? endPos, out Point3d terminalPoint)
        {
            terminalPoint = new Point3d();
            var endPoints = new List<Point3d>();
            if (startPos != null)
            {
                endPoints.Add(startPos.Value);
            }
            if (endPos != null)
            {
                endPoints.Add(endPos.Value);
            }
            if (endPoints.Count() == 0)
            {
                return null;
            }
            if (1 < endPoints.Count())
            {
                // The order falls back to 0 when there is no page info.
                var order = _pageInfo != null ? _pageInfo.StyleType.NumberOrder : 0;
                var orderEnum = OrderInPageExt.ToEnum(order);
                // When both ends meet addressed terminals, the end that comes first in the page's
                // number order wins.
                endPoints.Sort((src, dst) =>
                {
                    return OrderInPageExt.CompareOrder(orderEnum, src, dst, null);
                });  // ページの向きによって左上から端子を選択するようにソート
            }

            Point3d? outTerminalPoint = null;
            Terminal term = null;
            PageTransactionManager.GetForCurrentPage(_pageInfo, false).ReadThrowOnError((tran, db, pageId) =>
            {
                foreach(var point in endPoints)
                {
                    var aTerm = GetTerminal(tran, db, point);
                    if (aTerm != null && !string.IsNullOrEmpty(aTerm.Address))
                    {
                        outTerminalPoint = point;
                        term = aTerm;
                        // Returning from the lambda stops the scan at the first addressed
                        // terminal.
                        return true;
                    }
                }
                return true;
            });
            if (outTerminalPoint != null)
            {
                terminalPoint = outTerminalPoint.Value;
            }
            return term;
        }

        /// <summary>
        /// Returns a terminal lying exactly at pos on the first crossing CircuitSymbol that has
        /// one, or null; this step does not check the address.
        /// </summary>
        private Terminal GetTerminal(Transaction tran, Database db, Point3d pos)
        {
            var factory = new PageObjectFactory(tran, db, _pageInfo.Id.Id);
            var ids = _trimTool.GetCrossPointSymbol(pos, null, Tolerance.Global.EqualPoint);
            foreach (var objId in ids)
            {
                var symbol = factory.GetPageSymbol(objId) as CircuitSymbol;
                if (symbol != null)
                {
                    var term = symbol.GetTerminalAtPoint(pos);
                    if (term != null)
                    {
                        return term;
                    }
                }
            }
            return null;
        }
        #endregion
    }
}
