/*
 * Slides several circuit symbols together along one shared axis by bundling one
 * CircuitSymbolScootExecutor per symbol. Create builds and filters the per-symbol executors. Drag
 * then asks for a base point and drags the symbols' objects with MovePreview as the callback.
 * MovePreview narrows the pointer offset to a single displacement that every executor accepts and
 * pushes it into each of them. Execute then lets each executor apply its own stored PreviewMatrix
 * in the caller's transaction.
 */
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Command.Scoot
{
    /// <summary>
    /// 複数の器具をスライド指示するクラス。
    /// </summary>
    public class MultiCircuitSymbolScootExecutor : ScootExecutor
    {

        #region プロパティ(オーバーライド)
        public override int TargetCount
        {
            // Counts only the per-symbol executors kept by Create, so it is 0 when none of the
            // symbols could slide.
            get => _singleExecuter.Count;
        }
        #endregion

        #region メンバ変数
        /// <summary>
        /// スライド可能な複数のCircuitSymbolSootExecutor
        /// TargetSymbolとmoveableComponentとmoveVectorは使用しない。
        /// </summary>
        private List<CircuitSymbolScootExecutor> _singleExecuter = new List<CircuitSymbolScootExecutor>();
        #endregion

        #region メソッド

        #region 初期化
        /// <summary>
        /// CircuitSymbolのリストからSlideExecutorを作る
        /// </summary>
        public static MultiCircuitSymbolScootExecutor Create(Transaction tran, Database db, Editor ed, long pageId,IEnumerable<TypedValue> filterValues,IEnumerable<CircuitSymbol> circuit)
        {
            MultiCircuitSymbolScootExecutor multiExec = new MultiCircuitSymbolScootExecutor();
            foreach (var cir in circuit)
            {
                var singleExec = CircuitSymbolScootExecutor.Create(tran, db, ed, pageId, filterValues, cir);
                // Symbols for which CircuitSymbolScootExecutor.Create returns null are dropped
                // without notice.
                if (singleExec != null)
                {
                    multiExec._singleExecuter.Add(singleExec);
                }
            }
            if (!multiExec._singleExecuter.Any())
            {
                // An empty executor is returned rather than null, so callers can tell "nothing to
                // slide" (TargetCount 0) apart from the null case below.
                return multiExec;
            }
            else if (multiExec._singleExecuter.Select(x => x.IsHorizon).Distinct().Count() != 1)
            {
                // A mix of horizontal and vertical executors yields null, because MovePreview
                // takes its axis from the first executor only.
                return null;
            }
            return multiExec;
        }

        private MultiCircuitSymbolScootExecutor() : base(null)
        {
        }

        protected MultiCircuitSymbolScootExecutor(Helper.SegmentTrimTool trimer) : base(trimer)
        {
        }
        #endregion

        public override IEnumerable<PageSymbol> GetPageSymbol()
        {
            return _singleExecuter.Select(x => x.symbol as PageSymbol);
        }

        public override PromptPointResult Drag(Database db, Editor ed)
        {
            // ドラッグ開始位置を指定させる
            PromptPointResult ppr = ed.GetPoint("\n基点を指定:");
            if (Misc.IsCancel(ppr))
            {
                return ppr;
            }
            // MovePreview measures the pointer offset from this base point.
            PreviewStartPoint = ppr.Value;

            // ドラッグ
            var ids = _singleExecuter.Select(x => x.symbol.GetObjectID(db)).ToArray();
            SelectionSet ss = SelectionSet.FromObjectIds(ids);
            return ed.Drag(ss, "\n移動先を指定:", MovePreview);

        }

        public override SamplerStatus MovePreview(Valrolio.Quavirel.Geometry.Point3d pt, ref Valrolio.Quavirel.Geometry.Matrix3d mat)
        {
            mat = new Valrolio.Quavirel.Geometry.Matrix3d();

            if (!_singleExecuter.Any())
            {
                return SamplerStatus.Cancel;
            }

            // Worked example: with the base at (0,0) and the pointer at (10,3), a horizontal set
            // starts from (10,0,0) and a vertical set from (0,3,0).
            Valrolio.Quavirel.Geometry.Vector3d vec = new Valrolio.Quavirel.Geometry.Vector3d(pt.X - PreviewStartPoint.X, 0, 0);
            if (_singleExecuter.First().IsHorizon == false)
            {
                vec = new Valrolio.Quavirel.Geometry.Vector3d(0, pt.Y - PreviewStartPoint.Y, 0);
            }
            foreach (var exec in _singleExecuter)
            {
                // The shared offset is added to each executor's own start point. Any non-zero
                // answer pointing another way freezes the preview at zero, and otherwise the
                // shortest answer wins. A zero answer also shrinks vec to zero.
                var v = exec.GetMoveVector(exec.PreviewStartPoint + (pt - PreviewStartPoint));
                if (!v.IsZeroLength() && !vec.IsCodirectionalTo(v))
                {
                    vec = new Valrolio.Quavirel.Geometry.Vector3d();
                    break;
                }
                else if (vec.Length > v.Length)
                {
                    vec = v;
                }
            }
            var matrix = Valrolio.Quavirel.Geometry.Matrix3d.Displacement(vec);
            foreach (var exec in _singleExecuter)
            {
                // Execute relies on this, since each executor applies its own PreviewMatrix.
                exec.PreviewMatrix = matrix;
            }
            mat = matrix;
            return SamplerStatus.OK;
        }

        public override bool Execute(Transaction tr, Database db, Editor ed)
        {
            foreach (var exec in _singleExecuter)
            {
                // Each executor's result is ignored and true is returned regardless.
                exec.Execute(tr, db, ed);
            }
            return true;
        }
        #endregion
    }
}
