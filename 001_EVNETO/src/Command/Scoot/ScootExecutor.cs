/*
 * Provides the shared logic for dragging a selection along a single axis, either horizontally or
 * vertically depending on IsHorizon. GetConnectSymbol gathers the wire segments and circuit
 * symbols attached to the dragged points, and builds a bounding box over the matched segments.
 * GetMoveVector turns the cursor position into an axis-only offset from PreviewStartPoint. It
 * clamps that offset so the selection stays at least one grid unit inside _segmentBound.
 * Subclasses fill _selectBound and _segmentBound and implement Drag and GetPageSymbol.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Symbol;
using EVNETO.Command.Helper;
using EVNETO.PageObject;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Valrolio.Quavirel.ApplicationServices.Core;

namespace EVNETO.Command.Scoot
{
    public abstract class ScootExecutor : MoveExecutor
    {
        public bool IsHorizon { get; protected set; }

        /// <summary>
        /// Bit 1 limits movement downward or to the left, and bit 2 limits movement upward or to
        /// the right, so the default 3 checks both sides.
        /// </summary>
        protected int moveRangeFlg = 3;
        protected List<ConnectSymbol> _aryConnection = new List<ConnectSymbol>();
        protected List<Symbol> _arySymbol = new List<Symbol>();

        protected Extents3d _selectBound;
        protected Extents3d _segmentBound;

        protected Point2d grid = new Point2d();

        /// <summary>
        /// The base getter has no backing assignment, so it yields 0 unless a subclass overrides
        /// it.
        /// </summary>
        public virtual int TargetCount { get; }

        //保護すべきs線を持つセグメント
        public List<IEnumerable<string>> ResultSegmentHandles = new List<IEnumerable<string>>();
        //不要になる補助番号符号のシンボル
        public HashSet<WireNoSymbol> RemoveWireNoSymbols = new HashSet<WireNoSymbol>();

        protected ScootExecutor(SegmentTrimTool trimer) : base(trimer)
        {
            // GRIDUNIT is read once at construction, and its X and Y serve as the horizontal and
            // vertical margins in the range checks.
            grid = (Point2d)Valrolio.Quavirel.ApplicationServices.Core.Application.GetSystemVariable("GRIDUNIT");
        }

        protected bool MoveAreaVirtical(Point3d pt, ref double minMax)
        {
            // Each margin is one grid unit plus the distance from the grab point to that edge of
            // the selection. Example: grid.Y 5, selection Y 10..30 and start Y 20 give 15 both
            // ways, so with a segment bound of 0..100 the cursor Y may range from 15 to 85.
            var downUnit = grid.Y + Math.Abs(_selectBound.MinPoint.Y - PreviewStartPoint.Y);
            var topUnit = grid.Y + Math.Abs(_selectBound.MaxPoint.Y - PreviewStartPoint.Y);

            //下は行けない
            if ((moveRangeFlg & 1) != 0)
            {
                if (pt.Y < _segmentBound.MinPoint.Y + downUnit)
                {
                    // On a violation, minMax receives the nearest allowed coordinate, and the
                    // lower check wins if both would fail.
                    minMax = _segmentBound.MinPoint.Y + downUnit;
                    return false;
                }
            }

            //上は行けない
            if ((moveRangeFlg & 2) != 0)
            {
                if (pt.Y > _segmentBound.MaxPoint.Y - topUnit)
                {
                    minMax = _segmentBound.MaxPoint.Y - topUnit;
                    return false;
                }
            }
            return true;
        }

        protected bool MoveAreaHorizon(Point3d pt, ref double minMax)
        {
            // This mirrors MoveAreaVirtical on the X axis, using grid.X for the margins.
            var lefUnit = grid.X + Math.Abs(_selectBound.MinPoint.X - PreviewStartPoint.X);
            var rigUnit = grid.X + Math.Abs(_selectBound.MaxPoint.X - PreviewStartPoint.X);

            //左いけない
            if ((moveRangeFlg & 1) != 0)
            {
                if (pt.X < _segmentBound.MinPoint.X + lefUnit)
                {
                    minMax = _segmentBound.MinPoint.X + lefUnit;
                    return false;
                }
            }

            //右いけない
            if ((moveRangeFlg & 2) != 0)
            {
                if (pt.X > _segmentBound.MaxPoint.X - rigUnit)
                {
                    minMax = _segmentBound.MaxPoint.X - rigUnit;
                    return false;
                }
            }
            return true;
        }

        protected static bool GetConnectSymbol(Transaction tran, Database db, Extents3d ext, List<Point3d> aryPoint, string handle,
            IEnumerable<TypedValue> filterValues, IEnumerable<WireNoCloneSymbol> allWireNoCloneSymbols, ref List<ConnectSymbol> aryConnect, ref Extents3d segExt)
        {
            // The page objects are resolved on the page that is currently open in the project
            // tree.
            long currentPageId = SystemManager.Instance.ProjectTreeManager.CurrentPage().Id.Id;

            var isFirstSetBound = false;
            var targets = new List<ConnectSymbol>();
            var segBound = new Extents3d();

            // The closure records a match in targets, stores the endpoint index (0 for the from
            // point, 1 for the to point) and returns whether the point is one of the dragged
            // points.
            Func<Point3d, Segment, bool, bool> result = (pt, seg, isfrom) =>
            {
                //セグメントの端っこを引っ張ることになったらこのセグメントも含める
                if (aryPoint.Contains(pt))
                {
                    targets.Add(new ConnectSegment() { Segment = seg, ConnectIndex = isfrom ? 0 : 1, ConnectPoint = pt, AllWireNoCloneSymbols = allWireNoCloneSymbols });
                    return true;
                }
                return false;
            };

            Action<Segment> extentSet = (seg) =>
            {
                // The first matched segment seeds the box from its own endpoints, so the bound
                // covers only the matched segments.
                if (isFirstSetBound == false)
                {
                    segBound.Set(seg.GetFromPoint(), seg.GetFromPoint());
                    segBound.AddPoint(seg.GetToPoint());
                    isFirstSetBound = true;
                }
                else
                {
                    segBound.AddPoint(seg.GetFromPoint());
                    segBound.AddPoint(seg.GetToPoint());
                }
            };

            var factory = new PageObjectFactory(tran, db, currentPageId);
            var trimer = new SegmentTrimTool(filterValues);

            //バウンディングボックスの中のエンティティを取る
            var wires = trimer.GetCrossPointSymbol(ext.MinPoint, ext.MaxPoint, handle, Tolerance.Global.EqualPoint);
            foreach (var wire in wires)
            {
                var segment = factory.GetWireElement(wire) as Segment;

                if (segment != null)
                {
                    //その交点にほかのが来ていたら何もしない
                    if (segment.IsVertical() || segment.IsHorizontal())
                    {
                        if (result(segment.GetFromPoint(), segment, true))
                            extentSet(segment);
                        else if (result(segment.GetToPoint(), segment, false))
                            extentSet(segment);
                    }
                }
                else
                {
                    CircuitSymbol cikr = factory.GetPageSymbol(wire) as CircuitSymbol;
                    if (cikr != null)
                    {
                        var allpt = cikr.GetAllConnectionPoint();

                        //端子のつなぎ場所にほかのが来ていたら戻る
                        foreach (var pt in allpt)
                        {
                            // This looks for other entities touching each connection point of the
                            // circuit symbol. If any entity's handle differs from handle, the
                            // whole search aborts and returns false, which leaves aryConnect and
                            // segExt untouched and discards the collected targets.
                            var linkwires = trimer.GetCrossPointSymbol(pt, cikr.Handle, Tolerance.Global.EqualPoint);

                            foreach (var linkwire in linkwires)
                            {
                                if (linkwire.Handle.ToString() != handle)
                                {
                                    return false;
                                }
                            }

                        }

                        foreach (var pt in allpt)
                        {
                            if (aryPoint.Contains(pt))
                            {
                                // Every dragged connection point of the symbol becomes its own
                                // entry, each with ConnectIndex 0.
                                targets.Add(new ConnectCircuitSymbol() { CircuitSymbol = cikr, ConnectIndex = 0, ConnectPoint = pt });
                            }
                        }
                    }
                }
            }

            // Results are appended only after the full scan succeeds. If no segment matched,
            // segExt receives a box that was never set.
            aryConnect.AddRange(targets);
            segExt = segBound;

            return true;
        }

        public virtual Vector3d GetMoveVector(Point3d pt)
        {
            double minMax = 0.0;
            Vector3d vector;
            // The vector never has a component on the other axis. Example: if the clamp yields 15
            // with start Y 20, the vector is (0, -5, 0).
            if (IsHorizon)
            {
                if (!MoveAreaHorizon(pt, ref minMax))
                {
                    vector = new Vector3d(minMax - PreviewStartPoint.X, 0, 0);
                }
                else
                {
                    vector = new Vector3d(pt.X - PreviewStartPoint.X, 0, 0);
                }
            }
            else
            {
                if (!MoveAreaVirtical(pt, ref minMax))
                {
                    vector = new Vector3d(0, minMax - PreviewStartPoint.Y, 0);
                }
                else
                {
                    vector = new Vector3d(0, pt.Y - PreviewStartPoint.Y, 0);
                }
            }

            return vector;
        }

        /// <summary>
        /// ドラッグするエディタ（CommandStart後に利用可能）
        /// </summary>
        public abstract PromptPointResult Drag(Database db, Editor ed);

        /// <summary>
        /// オブジェクトスナップを張る図面要素を返す
        /// </summary>
        public abstract IEnumerable<PageSymbol> GetPageSymbol();
    }
}
