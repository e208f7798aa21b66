/*
 * Slides several wire segments together along one shared axis, then applies the move segment by
 * segment in order of distance from the drop point. Create keeps one SegmentScootExecutor for each
 * segment not already covered by an earlier executor, and records the page id and filter values.
 * Drag collects every target symbol, drags them with MovePreview and stores the clicked point.
 * MovePreview computes one displacement and saves it both on the executors and on the base
 * PreviewMatrix. Execute ignores the preview executors and rebuilds a fresh executor per segment,
 * each in its own committed transaction, using that saved matrix.
 */
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Command.Scoot
{
    /// <summary>
    /// 複数の配線をスライド指示するクラス。
    /// </summary>
    public class MultiSegmentScootExecutor : ScootExecutor
    {
        #region プロパティ(オーバーライド)
        public override int TargetCount
        {
            get => _singleExecuter.Count;
        }
        #endregion
        #region メンバ変数

        /// <summary>
        /// _pageId, _filterValues and _segments let Execute rebuild executors later; the first two
        /// are set only when Create returns a usable, non-empty executor.
        /// </summary>
        private long _pageId = -1;
        private List<TypedValue> _filterValues = new List<TypedValue>();
        private List<Segment> _segments = new List<Segment>();

        /// <summary>
        /// スライド可能な複数のSegmentSootExecutor
        /// TargetSymbolとmoveableComponentとmoveVectorは使用しない。
        /// </summary>
        private List<SegmentScootExecutor> _singleExecuter = new List<SegmentScootExecutor>();

        /// <summary>
        /// Keeps its default value unless the drag ends with OK status.
        /// </summary>
        private Point3d _ptClicked;
        #endregion

        #region メソッド

        #region 初期化
        /// <summary>
        /// SegmentのリストからSlideExecutorを作る
        /// </summary>
        public static MultiSegmentScootExecutor Create(Transaction tran, Database db, Editor ed, long pageId,
            IEnumerable<TypedValue> filterValues, IEnumerable<Segment> segments)
        {
            MultiSegmentScootExecutor multiExec = new MultiSegmentScootExecutor();

            foreach (var seg in segments)
            {
                if (multiExec._singleExecuter.Any())
                {
                    // A segment already among the TargetSymbols of an earlier executor is skipped
                    // by Handle, so one executor may stand for several input segments.
                    if (multiExec._singleExecuter.SelectMany((s) => { return s.TargetSymbols; }).Any((s) => { return s.Handle == seg.Handle; }))
                    {
                        continue;
                    }
                }

                var singleExec = SegmentScootExecutor.Create(tran, db, ed, pageId, filterValues, seg);
                if (singleExec != null)
                {
                    // _segments and _singleExecuter are appended together, so they stay the same
                    // length and order.
                    multiExec._segments.Add(seg);
                    multiExec._singleExecuter.Add(singleExec);
                }
            }

            if (!multiExec._singleExecuter.Any())
            {
                return multiExec;
            }
            else if (multiExec._singleExecuter.Select(x => x.IsHorizon).Distinct().Count() != 1)
            {
                // A mix of orientations yields null because MovePreview takes its axis from the
                // first executor only.
                return null;
            }

            multiExec._filterValues.AddRange(filterValues);
            multiExec._pageId = pageId;

            return multiExec;
        }

        private MultiSegmentScootExecutor() : base(null)
        {
        }

        protected MultiSegmentScootExecutor(Helper.SegmentTrimTool trimer) : base(trimer)
        {
        }
        #endregion

        public override IEnumerable<PageSymbol> GetPageSymbol()
        {
            // Flattens all executors' target symbols, keeping only those that are PageSymbol.
            return _singleExecuter.SelectMany((x) => { return x.TargetSymbols; }).OfType<PageSymbol>();
        }

        public override PromptPointResult Drag(Database db, Editor ed)
        {
            PromptPointResult ppr = ed.GetPoint("\n基点を指定:");
            if (Misc.IsCancel(ppr))
            {
                return ppr;
            }
            base.PreviewStartPoint = ppr.Value;

            // ドラッグしてる図形をすべて拾い集める。
            List<ObjectId> targetIdList = new List<ObjectId>();
            // Every target symbol of every executor is dragged, not just the input segments.
            foreach (var exec in _singleExecuter)
            {
                foreach (var sym in exec.TargetSymbols)
                {
                    targetIdList.Add(sym.GetObjectID(db));
                }
            }
            var ss = SelectionSet.FromObjectIds(targetIdList.ToArray());
            var dr = ed.Drag(ss, "\n移動先を指定:", new DragCallback(MovePreview)) as PromptPointResult;

            // 平行線上でクリックした時の複製用
            if (dr.Status == PromptStatus.OK)
            {
                _ptClicked = dr.Value;
            }

            return dr;
        }

        public override SamplerStatus MovePreview(Valrolio.Quavirel.Geometry.Point3d pt, ref Valrolio.Quavirel.Geometry.Matrix3d mat)
        {
            mat = new Valrolio.Quavirel.Geometry.Matrix3d();

            if (!_singleExecuter.Any())
            {
                return SamplerStatus.Cancel;
            }

            Vector3d vec = new Vector3d(pt.X - PreviewStartPoint.X, 0, 0);
            // If the first executor is IsHorizon, the starting candidate keeps only the Y
            // difference; otherwise it keeps only the X difference.
            if (_singleExecuter.First().IsHorizon)
            {
                vec = new Vector3d(0, pt.Y - PreviewStartPoint.Y, 0);
            }
            foreach (var exec in _singleExecuter)
            {
                // As in the circuit variant, a non-zero per-executor vector in another direction
                // zeroes the move. Otherwise the shortest vector wins, e.g. answers (0,4) and
                // (0,2) against a candidate (0,6) give (0,2).
                var v = exec.GetMoveVector(exec.PreviewStartPoint + (pt - PreviewStartPoint));
                if (!v.IsZeroLength() && !vec.IsCodirectionalTo(v))
                {
                    vec = new Vector3d();
                    break;
                }
                else if (vec.Length > v.Length)
                {
                    vec = v;
                }
            }
            var matrix = Matrix3d.Displacement(vec);
            foreach (var exec in _singleExecuter)
            {
                exec.PreviewMatrix = matrix;
            }
            mat = matrix;
            // Saved on the base so Execute can reuse it for executors it creates afresh.
            base.PreviewMatrix = matrix;
            return SamplerStatus.OK;
        }

        public override bool Execute(Transaction tran, Database db, Editor ed)
        {
            // クリックした位置から近い線順に複製する。
            var sortedSegments = _segments.OrderBy((seg) =>
            {
                // Segments are ordered by distance from the clicked point to their closest point,
                // computed with the extend argument true.
                var nearestPt = seg.GetClosestPointTo(this._ptClicked, true);
                return nearestPt.DistanceTo(this._ptClicked);
            });

            foreach (var seg in sortedSegments)
            {
                // The caller's transaction is not used; each segment gets its own transaction, so
                // each earlier move is committed before the next segment's executor is built.
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // Rebuilt against the current database state instead of reusing the preview
                    // executors.
                    var exec = SegmentScootExecutor.Create(tr, db, ed, this._pageId, _filterValues, seg);
                    if (exec != null)
                    {
                        exec.PreviewMatrix = this.PreviewMatrix;
                        exec.Execute(tr, db, ed);
                        base.ResultSegmentHandles.AddRange(exec.ResultSegmentHandles);
                    }
                    // Committed even when Create returned null and nothing changed.
                    tr.Commit();
                }
            }
            return true;
        }

        #endregion
    }
}
