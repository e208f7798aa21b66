/*
 * Inserts a twist symbol into a wire. The user picks a Line that carries Segment XData. The code
 * finds the span of length TwistSymbolWidth centred on the pick, previews a V-shaped polyline
 * (pt1, cursor-driven apex, pt2) while the cursor moves, and on confirmation adds that polyline
 * and splits the wire's Segment data. The original segment now starts at the polyline's end, and a
 * new segment runs from the wire's old start to the polyline's start, inheriting the wire number
 * symbol and layer. A jump segment ties the polyline to both segments. The command uses three
 * transactions in order, for pick validation, geometry and the edit, and only the last one
 * commits.
 */
using EVNETO.Common;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using static Valrolio.Quavirel.Internal.AcException;
using static EVNETO.Common.Utility.MathUtility;
using System;
using System.Collections.Generic;
using System.Linq;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
namespace EVNETO.Command
{
    class CmdTwist : PageCommand
    {
        /// <summary>
        /// コマンド実行
        /// </summary>
        [CommandMethod("IJE", "TwistSymbol", CommandFlags.Modal)]
        public override void OnCommand()
        {
            if (!Init()) { return; }
            var acDoc = Application.DocumentManager.MdiActiveDocument; ;
            var acCurDb = acDoc.Database;
            var ed = acDoc.Editor;

            // The current page node id is used when the Segment objects are rebuilt below.
            var pageId = CurrentPageTransaction.PageNodeId;

            // 外から変更できるかもしれないので取得を残しておく
            // タイルの最小幅
            var width = _pageInfo.StyleType.TwistSymbolWidth;
            // The width is clamped to at least 0.1 so the intersection circle has a positive
            // radius; for example, a style width of 0 gives a radius of 0.05.
            width = Math.Max(width, 0.1);

            PromptEntityOptions peOpt = new PromptEntityOptions("\n対象の配線を選択:");
            ObjectId lineId = ObjectId.Null;
            Point3d pickedPoint;
            List<Point3d> pointOnLines = new List<Point3d>();
            ObjectId blockId = ObjectId.Null;
            ObjectId layerId = ObjectId.Null;
            // Color index 256 with ByLayer is the default until the wire's own color is read.
            Color color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
            Segment originalSegment = null;
            WireNoSymbol wireNoSymbol = null;
            using (var UCSChange = new UCSReseter(ed))
            {
                // 配線記号を追加する配線を選択
                while (true)
                {
                    PromptEntityResult peRes = ed.GetEntity(peOpt);
                    // Cancel ends the command, while any other non-OK status re-prompts.
                    if (peRes.Status == PromptStatus.Cancel) { return; }
                    if (peRes.Status != PromptStatus.OK) { continue; }
                    lineId = peRes.ObjectId;
                    pickedPoint = peRes.PickedPoint;
                    // Only Line entities qualify, so polylines and other entities trigger another
                    // prompt.
                    if (!DwgInfoUtils.IsObjectClass(lineId, typeof(Line))) { continue; }

                    using (var tr = acCurDb.TransactionManager.StartTransaction())
                    {
                        // 配線の取得
                        var line = tr.GetObject(lineId, OpenMode.ForRead) as Line;
                        if (line == null) { continue; }

                        // 接続ピン判定：XDataから判定
                        var xLineSeg = line.GetXDataForApplication(nameof(EVNETO.PageObject.Segment));
                        // A Line without XData registered under the name "Segment" is not treated
                        // as a wire, and the user is asked again.
                        if (xLineSeg is null) { continue; }

                        // Breaking inside the using disposes this read-only transaction without a
                        // commit, while lineId and pickedPoint keep the accepted pick.
                        break;
                    }
                }
            }

            // 対象領域を決める
            pointOnLines = new List<Point3d>();

            blockId = ObjectId.Null;
            layerId = ObjectId.Null;
            color = Color.FromColorIndex(ColorMethod.ByLayer, 256);
            originalSegment = null;
            wireNoSymbol = null;
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                var line = tr.GetObject(lineId, OpenMode.ForRead) as Line;

                blockId = line.BlockId;
                layerId = line.LayerId;
                color = line.Color;

                // 選択点に一番近い位置を求める
                pickedPoint = line.GetClosestPointTo(pickedPoint, false);

                // 配線と選択点の円のコリジョンを探す
                var acPoint3dCollection = new Point3dCollection();
                // A circle whose diameter is the width, centred on that point, intersects the line
                // at the ends of the cut span. For example, width 4 on a horizontal line through
                // (10,0) gives (8,0) and (12,0).
                using (var circle = new Circle(pickedPoint, Vector3d.ZAxis, width * 0.5))
                {
                    line.IntersectWith(circle, Intersect.OnBothOperands, acPoint3dCollection, IntPtr.Zero, IntPtr.Zero);
                }
                foreach (Point3d point in acPoint3dCollection)
                {
                    pointOnLines.Add(point);
                }

                // Exactly two intersections are required. Near an end of the line only one may
                // exist, and then the command ends at the check below without changing anything.
                if (pointOnLines.Count == 2)
                {
                    // AutoCADでは始点→終点でソート
                    pointOnLines.Sort((a, b) =>
                    {
                        var startParam = line.GetParameterAtPoint(a);
                        var endParam = line.GetParameterAtPoint(b);
                        var param = startParam - endParam;
                        if ( param < 0.0) { return -1; }
                        else if ( param > 0.0) { return 1; }
                        else { return 0; }
                    });

                    // 作る予定の配線記号の順位決めで使う
                    originalSegment = new Segment(lineId, pageId);
                    // The segment is loaded and its wire number symbol read while this transaction
                    // is open, so both can be carried over to the new segment.
                    originalSegment.AppLoad(tr, acCurDb);
                    wireNoSymbol = originalSegment.GetWireNoSymbol(tr, acCurDb);
                }
            }

            // 配線記号を入れるポイントを選ぶ必要がある
            if (pointOnLines.Count != 2) { return; }
            var pt1 = pointOnLines[0];
            var pt2 = pointOnLines[1];
            var ptMid = pt1+(pt2-pt1)*0.5;

            // 垂直方向の線を作る（選択点に一番近い位置を算出するのに使う）
            Line orthoLine = new Line(pt1, pt2);
            var mat = Matrix3d.Rotation(Math.PI * 0.5, Vector3d.ZAxis, ptMid);
            orthoLine.TransformBy(mat);

            Point3dCollection symPoints = new Point3dCollection();
            // The monitor rebuilds the preview on every cursor move and shares symPoints with the
            // prompt loop and the final transaction, so the last previewed points are the ones
            // that get built.
            PointMonitorEventHandler monitor = (senser, e) =>
            {
                // 移動先の配線の位置を特定
                var targetPt = orthoLine.GetClosestPointTo(e.Context.ComputedPoint, true);
                symPoints.Clear();
                // An apex at ptMid leaves symPoints empty, which the prompt loop treats as no
                // valid position.
                if (ptMid.IsEqualPoint3d(targetPt)) { return; }

                // 記号表示
                symPoints.Add(pt1);
                symPoints.Add(targetPt);
                symPoints.Add(pt2);
                // 色、線種、ポリラインを描画
                e.Context.DrawContext.SubEntityTraits.Color = color.ColorIndex;
                e.Context.DrawContext.Geometry.Polyline(symPoints, Vector3d.ZAxis, IntPtr.Zero);
            };
            ed.PointMonitor += monitor;

            PromptPointResult ppRes = null;
            using (var UCSChange = new UCSReseter(ed))
            {
                while (true)
                {
                    ppRes = ed.GetPoint("\n位置を指定:");
                    // The loop ends on a non-OK status, or when a point was accepted while the
                    // preview held points.
                    if (ppRes.Status != PromptStatus.OK || symPoints.Count != 0) { break; }
                }
            }

            // The handler is removed and the helper line disposed on both paths, before the status
            // is checked.
            ed.PointMonitor -= monitor;
            orthoLine.Dispose();
            if (ppRes.Status != PromptStatus.OK) { return; }

            // 移動した配線の取得
            using (Transaction tr = acCurDb.TransactionManager.StartTransaction())
            {
                // The wire's owning block table record is opened for write so the polyline can be
                // appended beside the wire.
                var blockTableRecord = tr.GetObject(blockId, OpenMode.ForWrite) as BlockTableRecord;

                // 配線記号を追加
                var polyline = new Polyline();
                // The vertices are added in the order pt1, apex, pt2 with zero bulge and width, so
                // StartPoint is pt1 and EndPoint is pt2. Z values are dropped by Point2d.
                for (int loc = 0; loc < symPoints.Count; ++loc)
                {
                    Point3d point3d = symPoints[loc];
                    polyline.AddVertexAt(loc, new Point2d(point3d.X, point3d.Y), 0.0, 0.0, 0.0);
                }

                polyline.LayerId = layerId;
                polyline.Color = color;
                ObjectId addLineId = blockTableRecord.AppendEntity(polyline);
                tr.AddNewlyCreatedDBObject(polyline, true);

                // 作る予定の配線記号のIJE配線情報作成
                var fromPoint = originalSegment.GetFromPoint();
                var toPoint = originalSegment.GetToPoint();
                // The original segment now runs from pt2 to its old end point.
                originalSegment.SetPoints(tr, acCurDb, polyline.EndPoint, toPoint);

                // 追加した配線のIJE配線情報作成
                var addSegment = Segment.CreateSegment(tr, acCurDb, ed.CurrentUserCoordinateSystem, fromPoint, polyline.StartPoint, originalSegment.PageNodeId);
                // 情報引き継ぎ
                addSegment.SetWireNoSymbol(tr, acCurDb, wireNoSymbol);
                addSegment.Layer = originalSegment.Layer;
                addSegment.AppSave(tr, acCurDb);

                // ジャンプ配線作成
                var jumpSegment = Segment.CreateJumpSegment(addLineId, addSegment, originalSegment);
                jumpSegment.AppLoad(tr, acCurDb);
                jumpSegment.AppSave(tr, acCurDb);

                // The commit stores the polyline and all three segments together. If anything
                // before it throws, disposal aborts the transaction and none of them is saved.
                tr.Commit();
            }
        }
    }
}
