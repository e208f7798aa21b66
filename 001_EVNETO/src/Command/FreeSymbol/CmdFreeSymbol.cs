/*
 * Two modal commands let the user outline a symbol shape, either by clicking orthogonally snapped
 * polygon vertices or by dragging a rectangle. They then ask for a base point and collect
 * attributes through a dialog. Preview lines drawn while outlining are recorded in tempIds and
 * erased in a finally block, so they are removed however the input phase ends. Attribute
 * definitions that the dialog appends are cloned and the originals erased. The outline becomes a
 * closed polyline in a new block with the base point moved to the origin, and a reference carrying
 * FreeSymbol xdata is inserted at the base point. When a current page and symbol xdata exist, a
 * page symbol is also saved, located and opened for editing.
 */
using EVNETO.Common.Attribute;
using EVNETO.Common.Utility;
using EVNETO.Config;
using EVNETO.GUI;
using EVNETO.PageObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ic = EVNETO.Common;

namespace EVNETO.Command.FreeSymbol
{
    class CmdFreeSymbol : Common.Page.PageCommand
    {
        /// <summary>
        /// Registered at insertion time and written as the first xdata item of each reference this
        /// command inserts.
        /// </summary>
        public const string FreeSymbolAppName = "FreeSymbol";

        /// <summary>
        /// Both command entry points differ only in the CmdMode they pass, which chooses the
        /// routine that fills the vertex list.
        /// </summary>
        [CommandMethod("IJE", "FreeSymbol", CommandFlags.Modal)]
        public void PolygonFreeSymbol()
        {
            CreateFreeSymbol(CmdMode.Polygon);
        }

        [CommandMethod("IJE", "FreeSymbolRect", CommandFlags.Modal)]
        public void RectFreeSymbol()
        {
            CreateFreeSymbol(CmdMode.Rect);
        }

        enum CmdMode
        {
            Polygon,
            Rect
        }

        /// <summary>
        /// Steps run in a fixed order: outline, base point, attributes, cleanup of preview lines,
        /// block creation, then page registration. An early return at any input step leaves the
        /// drawing without the block.
        /// </summary>
        private void CreateFreeSymbol(CmdMode mode)
        {
            // If the base class Init() reports false, nothing is prompted or drawn.
            if(!Init())
            {
                return;
            }

            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // vertex holds outline corners in pick order, and tempIds holds the preview lines that
            // the finally block must erase.
            List<Point3d> vertex = new List<Point3d>();
            Point3d? baseCenter = null;
            List<AttributeDefinition> attrDefs = new List<AttributeDefinition>();
            List<ObjectId> tempIds = new List<ObjectId>();

            // Set by InsertAttribute through ref; if it is still null afterwards, no page symbol
            // is created.
            PageSymbolXDataIO xdata = null;

            // Disposed in the finally block after the preview lines are erased, so it is released
            // on every path out of the try, including the early returns.
            ic.Utility.UCSReseter ucsReseter = new ic.Utility.UCSReseter(doc.Editor);
            try
            {
                // ポリゴン指定
                if (mode == CmdMode.Polygon)
                {
                    SelectPolygonPoints(doc, vertex, tempIds);
                }
                else if(mode == CmdMode.Rect)
                {
                    SelectRect(doc, vertex, tempIds);
                }

                // A closed outline needs at least three corners; a cancelled selection in either
                // routine leaves the list empty, so it also stops here, and the finally block
                // still runs.
                if (vertex.Count <= 2)
                {
                    return;
                }

                PromptPointOptions optCenter = new PromptPointOptions("\n基点を指示:");
                PromptPointResult resCenter = ed.GetPoint(optCenter);
                if(resCenter.Status != PromptStatus.OK)
                {
                    return;
                }
                baseCenter = resCenter.Value;

                // Repeats the dialog while no attribute was captured. Because of short-circuit
                // evaluation, the "abort?" question is only asked when attrDefs is empty, and
                // answering Yes ends the loop with nothing collected.
                do
                {
                    var attrIds = InsertAttribute(doc, ref xdata);

                    // DB保存外の属性定義を取得する
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        foreach (var attrId in attrIds)
                        {
                            // The clone stays outside the database and is appended to the new
                            // block later; the original, already appended by the dialog, is erased
                            // so it does not stay in the drawing.
                            var obj = trans.GetObject(attrId, OpenMode.ForWrite) as AttributeDefinition;
                            attrDefs.Add(obj.Clone() as AttributeDefinition);
                            obj.Erase();
                        }
                        trans.Commit();
                    }
                } while (attrDefs.Count == 0 && MessageBox.Show("属性が挿入されていません。\nフリーシンボルの作成を中止しますか？", "確認", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes);
            }
            finally
            {
                // 一時オブジェクトの削除
                using (var trans = db.TransactionManager.StartTransaction())
                {
                    // Runs whether the input phase finished, returned early or threw, so no
                    // preview line stays in the drawing.
                    foreach (var id in tempIds)
                    {
                        var obj = trans.GetObject(id, OpenMode.ForWrite) as Entity;
                        obj.Erase();
                    }
                    trans.Commit();
                }

                ucsReseter.Dispose();
            }

            // The outline and base point are already known to be valid here, so in practice this
            // returns when the user chose to stop without any attribute.
            if (vertex.Count <= 2 || !baseCenter.HasValue || attrDefs.Count == 0)
            {
                return;
            }

            PageSymbol symbol = null;

            // フリーシンボルを挿入
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                var blockTable = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                BlockTableRecord btr = new BlockTableRecord();
                // The block is created with the name "*U" rather than a user-chosen name.
                btr.Name = "*U";
                ObjectId blockId = blockTable.Add(btr);
                trans.AddNewlyCreatedDBObject(btr, true);

                // 基点が原点になるようにオブジェクトを平行移動する
                Matrix3d moveToOrigin = Matrix3d.Displacement(Point3d.Origin - baseCenter.Value);

                var translatedVertex = vertex.Select(p => p.TransformBy(moveToOrigin)) ;

                // ポリラインの作成
                Polyline poly = new Polyline();
                foreach (var p in translatedVertex)
                {
                    // Inserting at index 0 stores the vertices in reverse pick order; since the
                    // polyline is closed, the shape is the same. Z is dropped, and bulge and
                    // widths are zero.
                    poly.AddVertexAt(0, new Point2d(p.X, p.Y), 0d, 0d, 0d);
                }
                poly.Closed = true;
                btr.AppendEntity(poly);
                trans.AddNewlyCreatedDBObject(poly, true);

                // 属性定義を追加する
                foreach(var attrDef in attrDefs)
                {
                    // The clones are not yet in the database, so they are moved into block
                    // coordinates and appended for the first time here.
                    attrDef.TransformBy(moveToOrigin);  // 属性定義を基点が原点に来るよう移動する
                    btr.AppendEntity(attrDef);
                    trans.AddNewlyCreatedDBObject(attrDef, true);
                }

                // Uses the current space id, which is not necessarily model space despite the
                // variable name.
                var modelSpace = trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                // Placing the reference at the base point maps the block origin back to the picked
                // point, so with default scale and rotation the outline appears where it was
                // drawn.
                var bref = new BlockReference(baseCenter.Value, blockId);
                // 拡張データにアプリケーション名をセット
                XDataUtility.RegAppName(db, FreeSymbolAppName);
                // The xdata is the application name followed by an empty ASCII string; the name is
                // registered first.
                ResultBuffer resultBuffer = new ResultBuffer();
                XDataUtility.Add(resultBuffer, DxfCode.ExtendedDataRegAppName, FreeSymbolAppName);
                XDataUtility.Add(resultBuffer, DxfCode.ExtendedDataAsciiString, "");
                bref.XData = resultBuffer;

                ObjectId insId = modelSpace.AppendEntity(bref);
                trans.AddNewlyCreatedDBObject(bref, true);

                // 属性参照をコピー
                foreach(var attrDef in attrDefs)
                {
                    // 属性参照の作成
                    AttributeReference ar = new AttributeReference();                    
                    ar.LockPositionInBlock = false;
                    ar.Invisible = attrDef.Invisible;
                    ar.Tag = attrDef.Tag;
                    ar.TextString = attrDef.TextString;
                    // Visibility, tag and text come from the definition, and position comes from
                    // the definition moved through the reference's block transform.
                    ar.SetAttributeFromBlock(attrDef, bref.BlockTransform);
                    bref.AttributeCollection.AppendAttribute(ar);
                    trans.AddNewlyCreatedDBObject(ar, true);
                }

                var pageNode = ic.IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentPage();

                if(pageNode != null && xdata != null)
                {
                    // シンボルを作成する。
                    var newSymbol = PageObjectFactory.CreateSymbolFromXData(xdata, pageNode.Id.Id);
                    if (newSymbol != null)
                    {
                        newSymbol.Handle = insId.Handle.ToString();
                        newSymbol.AppSave(trans, db);
                        symbol = newSymbol;
                    }
                }

                trans.Commit();
            }

            // symbol is set only when a current page and xdata existed and the factory returned a
            // symbol.
            if(symbol != null)
            {
                // 挿入したシンボルをページオブジェクトに登録する
                var page = ic.IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentPage();

                using(var trans = db.TransactionManager.StartTransaction())
                {
                    var locFactory = new Helper.LocationFactory();
                    // Runs in its own transaction after the symbol's save has been committed,
                    // using the location of the current page.
                    locFactory.SetLocationToSymbol(trans, db, symbol.PageNodeId, symbol, page.Location);
                    trans.Commit();
                }

                // シンボル編集画面を開く
                CmdEditSymbol.EditSymbol(doc, symbol, CurrentPageTransaction);
            }
        }

        /// <summary>
        /// Each accepted point after the first is snapped horizontally or vertically to the
        /// previous one and drawn as a temporary Line. A segment that continues in the same
        /// direction extends the last line, a segment that doubles back is ignored, and a segment
        /// that crosses an earlier non-first line is not kept. Crossing the first line or pressing
        /// Enter closes the outline, and cancelling clears it.
        /// </summary>
        private void SelectPolygonPoints(Document doc, List<Point3d> vertex, List<ObjectId> tempIds)
        {
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // Draws a rubber band from the last vertex to the snapped cursor position in colour 7.
            // It is attached only for the duration of each GetPoint call.
            PointMonitorEventHandler monitor = (object senser, PointMonitorEventArgs e) =>
            {
                if (vertex.Any())
                {
                    Point3d basePoint = vertex.Last();
                    // Uses the computed point when the context has one, otherwise the raw cursor
                    // point.
                    Point3d pt = ToOrthoPoint(basePoint, e.Context.PointComputed ? e.Context.ComputedPoint : e.Context.RawPoint);

                    var traits = e.Context.DrawContext.SubEntityTraits;
                    traits.Color = 7;
                    Point3dCollection pts = new Point3dCollection();
                    pts.Add(basePoint);
                    pts.Add(pt);
                    e.Context.DrawContext.Geometry.Polyline(pts, Vector3d.ZAxis, IntPtr.Zero);
                }
            };

            while (true)
            {
                PromptPointOptions opt = new PromptPointOptions("\n頂点を指示:");
                ed.PointMonitor += monitor;
                PromptPointResult res = ed.GetPoint(opt);
                ed.PointMonitor -= monitor;

                if (res.Status == PromptStatus.None)
                {
                    // None=エンター
                    // ポリゴンの作成は>=3のはず
                    if (tempIds.Count < 3)
                    {
                        break;
                    }

                    // クロージング
                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        // Example: last vertex (10,4) and first vertex (0,0) snap to (0,4),
                        // because the horizontal foot is 4 away and the vertical foot is 10 away.
                        var closingPoint = ToOrthoPoint(vertex.Last(), vertex.First());
                        var closingLine = new Line(vertex.Last(), closingPoint);

                        Line firstEntity = trans.GetObject(tempIds.First(), OpenMode.ForRead) as Line;
                        // 最初の線分と閉じるための線分の交点
                        Point3dCollection closingInterPts = new Point3dCollection();
                        // Continuing the example with vertices (0,0),(0,6),(10,6),(10,4), the
                        // first line (0,0)-(0,6) meets the closing line (10,4)-(0,4) at (0,4).
                        // That point becomes the new first vertex, giving the rectangle
                        // (0,4),(0,6),(10,6),(10,4).
                        firstEntity.IntersectWith(closingLine, Intersect.ExtendBoth, closingInterPts, IntPtr.Zero, IntPtr.Zero);

                        // With no intersection, for example when the two lines are parallel,
                        // nothing is committed and the outline stays as picked.
                        if (closingInterPts.Count > 0)
                        {
                            // 先頭の線の始点を変更する
                            firstEntity.UpgradeOpen();
                            firstEntity.StartPoint = closingInterPts[0];

                            // 最初の線分と閉じるための線分の終点を接続
                            closingLine.EndPoint = firstEntity.StartPoint;

                            // 自動調整した始点を登録
                            vertex.RemoveAt(0);
                            vertex.Insert(0, firstEntity.StartPoint);

                            var space = trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                            tempIds.Add(space.AppendEntity(closingLine));
                            trans.AddNewlyCreatedDBObject(closingLine, true);
                            trans.Commit(); 
                        }
                    }

                    break;
                }
                else if (res.Status == PromptStatus.Cancel)
                {
                    // Clearing vertex makes the caller stop. tempIds is kept so the finally block
                    // still erases the drawn lines.
                    vertex.Clear();
                    return;
                }
                else if (res.Status == PromptStatus.OK)
                {
                    // 同じ点を指示するなら戻る
                    if (vertex.Any())
                    {
                        // Picking the same point again is ignored.
                        if (vertex.Last().IsEqualTo(res.Value))
                        {
                            continue;
                        }
                    }

                    Point3d pt = res.Value;

                    if (vertex.Any())
                    {
                        // 直交する点に調整する
                        pt = ToOrthoPoint(vertex.Last(), pt);
                    }

                    // 新規指示した点と直前に指示した点＝最新の線分＆新規指示した点で作られる新線分が
                    // 平行かどうか
                    // 平行なら一つの線にまとめるための判定に使う
                    bool bParallel = false;

                    // Example: after (0,0)->(5,0), picking (8,0) has the same direction, so the
                    // last line is extended to (8,0). Picking (2,0) points the opposite way and is
                    // skipped.
                    if (vertex.Count >= 2)
                    {
                        Point3d point1 = vertex[vertex.Count - 2];
                        Point3d point2 = vertex[vertex.Count - 1];

                        Vector3d direction1 = (point2 - point1).GetNormal();
                        Vector3d direction2 = (pt - point2).GetNormal();

                        // IsParallelTo=平行に向いている＋終点⇔始点の終点⇔終点も含む
                        if (direction1.IsParallelTo(direction2))
                        {
                            // 終点⇔終点は連続している線で連続性を確認できないので
                            // 2個前の線分を延長して新規線分を出力しない
                            if (!direction1.IsEqualTo(direction2))
                            {
                                continue;
                            }

                            bParallel = true;
                        }
                    }

                    // The first point only starts the outline; no line is drawn yet.
                    if (!vertex.Any())
                    {
                        // [0]の場合は登録のみ
                        vertex.Add(pt);
                        continue;
                    }

                    using (var trans = db.TransactionManager.StartTransaction())
                    {
                        if (bParallel && tempIds.Any())
                        {
                            // 平行な直近の線があるなら
                            // 直近の線の終点を延ばす
                            Line lastEntity = trans.GetObject(tempIds.Last(), OpenMode.ForWrite) as Line;
                            lastEntity.EndPoint = pt;

                            // 終点をまとめた新線分に変更
                            vertex.RemoveAt(vertex.Count- 1);
                            vertex.Add(pt);
                        }
                        else
                        {
                            // 新規作成
                            bool bAssignStartPoint = vertex.First().IsEqualTo(pt);
                            bool bEntityInterDected = false; // 意図しない点で線が交差している時true
                            var newLine = new Line(vertex.Last(), pt);
                            // The newest line is skipped because it shares an endpoint with the
                            // new line and would always report a crossing.
                            foreach (ObjectId id in tempIds)
                            {
                                if (tempIds.Last() == id)
                                {
                                    break;
                                }

                                // 最新線以外のすべての線と新線で交差する点を計算する
                                Line existLine = trans.GetObject(id, OpenMode.ForRead) as Line;
                                Point3dCollection interPts = new Point3dCollection();
                                // OnBothOperands counts only crossings that lie within both
                                // segments.
                                existLine.IntersectWith(newLine, Intersect.OnBothOperands, interPts, IntPtr.Zero, IntPtr.Zero);

                                if (interPts.Count > 0)
                                {
                                    // 第一ポイントとの交点なら始点を自動修正してクロージング終了
                                    if (tempIds.First() == id)
                                    {
                                        // existLineを上書き編集する
                                        existLine.UpgradeOpen();

                                        // existlineの始点の変更
                                        existLine.StartPoint = interPts[0];

                                        // 最初の線分と閉じるための線分の終点を接続
                                        newLine.EndPoint = existLine.StartPoint;

                                        // 終点は終点と同値になる
                                        pt = newLine.EndPoint;

                                        // 自動調整した始点を登録
                                        vertex.RemoveAt(0);
                                        vertex.Insert(0, existLine.StartPoint);

                                        bAssignStartPoint = true;
                                        break;
                                    }
                                    else
                                    {
                                        // 最新線分以外と交点をもったら
                                        // 新線は保存しない
                                        bEntityInterDected = true;
                                        break;
                                    }
                                }
                            }

                            // The non-short-circuit | gives the same result as || here. The line
                            // is kept unless it crossed a non-first line, and it is kept anyway
                            // when it reaches the start point.
                            if (!bEntityInterDected | bAssignStartPoint)
                            {
                                // 始点が自動調整されている可能性あり
                                var space = trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                                tempIds.Add(space.AppendEntity(newLine));
                                trans.AddNewlyCreatedDBObject(newLine, true);

                                // 調整後もそうでなければ
                                vertex.Add(pt);
                            }
                        }

                        trans.Commit();

                        // クロージング状態なら終了
                        if (vertex.Count > 1 && MathUtility.IsEqualPoint3d(vertex.First(), vertex.Last()))
                        {
                            vertex.RemoveAt(vertex.Count - 1);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Projects the cursor onto the horizontal and vertical lines through basePoint and returns
        /// the nearer foot. Example: base (0,0) and mouse (3,1) give (3,0) at distance 1 versus
        /// (0,1) at distance 3. Ties go to horizontal.
        /// </summary>
        private Point3d ToOrthoPoint(Point3d basePoint, Point3d ptMouse)
        {
            // The helper Line is never added to the database, so the using block disposes it.
            using (Line hrLine = new Line(basePoint, basePoint + Vector3d.XAxis))
            {
                // 交点 水平と垂直の線への垂線の足から近い方を取る
                Point3d ptHr = hrLine.GetClosestPointTo(ptMouse, true);

                // 垂直 水平は上で計算した
                hrLine.EndPoint = basePoint + Vector3d.YAxis;
                Point3d ptVu = hrLine.GetClosestPointTo(ptMouse, true);

                // 交点の座標から垂線の足までの距離を計算することで最小を特定する
                double cDist1 = ptMouse.DistanceTo(ptHr);
                double cDist2 = ptMouse.DistanceTo(ptVu);
                if(cDist2 < cDist1)
                {
                    return ptVu;
                }
                return ptHr;
            }
        }

        /// <summary>
        /// Builds four corners from the two picked points and draws the four edges as temporary
        /// lines. On a cancelled prompt, or when both points are equal, vertex is left empty.
        /// </summary>
        private void SelectRect(Document doc, List<Point3d> vertex, List<ObjectId> tempIds)
        {
            Database db = doc.Database;
            Editor ed = doc.Editor;

            PromptPointOptions opt = new PromptPointOptions("\n1点目を指示:");
            PromptPointResult res = ed.GetPoint(opt);

            if(res.Status != PromptStatus.OK)
            {
                return;
            }

            PromptCornerOptions optCorner = new PromptCornerOptions("\n対角点を指示:", res.Value);
            PromptPointResult resCorner = ed.GetCorner(optCorner);

            if (resCorner.Status != PromptStatus.OK)
            {
                return;
            }

            Point3d rt1 = res.Value;
            Point3d rt2 = resCorner.Value;

            // 同じ場所を選択するなら動作おかしくなる
            if (rt1.IsEqualTo(rt2))
            {
                return;
            }

            // Order is (minX,minY), (maxX,minY), (maxX,maxY), (minX,maxY), going around the
            // rectangle with Z set to 0; the variable names do not match these positions.
            Point3d lt = new Point3d(Math.Min(rt1.X, rt2.X), Math.Min(rt1.Y, rt2.Y), 0);
            Point3d lb = new Point3d(Math.Max(rt1.X, rt2.X), Math.Min(rt1.Y, rt2.Y), 0);
            Point3d rb = new Point3d(Math.Max(rt1.X, rt2.X), Math.Max(rt1.Y, rt2.Y), 0);
            Point3d rt = new Point3d(Math.Min(rt1.X, rt2.X), Math.Max(rt1.Y, rt2.Y), 0);

            vertex.Add(lt);
            vertex.Add(lb);
            vertex.Add(rb);
            vertex.Add(rt);

            using (var trans = db.TransactionManager.StartTransaction())
            {
                var space = trans.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                for (int i = 0; i < vertex.Count; i++)
                {
                    Point3d pt1 = vertex[i];
                    // The modulo closes the loop: for i=3 the edge runs back to vertex[0].
                    Point3d pt2 = vertex[(i + 1) % vertex.Count];

                    Line newLine = new Line(pt1, pt2);

                    tempIds.Add(space.AppendEntity(newLine));
                    trans.AddNewlyCreatedDBObject(newLine, true);
                }

                trans.Commit();
            }
        }

        /// <summary>
        /// Collects the ids of attribute definitions appended while the dialog and insertAttributes
        /// run, by subscribing to ObjectAppended around them. xdata is first loaded from the
        /// drawing dictionary and is replaced by the dialog's values when the user inserts
        /// attributes.
        /// </summary>
        private List<ObjectId> InsertAttribute(Document doc, ref PageSymbolXDataIO xdata)
        {
            List<ObjectId> attrIds = new List<ObjectId>();

            Database db = doc.Database;
            Editor ed = doc.Editor;

            // 属性定義が挿入されたことを把握するイベント
            ObjectEventHandler handler = (object sender, ObjectEventArgs e) =>
            {
                // Captures every attribute definition appended to this database during the
                // subscription, whatever created it.
                if(e.DBObject is AttributeDefinition)
                {
                    if(e.DBObject.ObjectId.IsValid)
                    {
                        attrIds.Add(e.DBObject.ObjectId);
                    }
                }
            };

            db.ObjectAppended += handler;

            using (var trans = db.TransactionManager.StartTransaction())
            {
                var attributes = new Dictionary<string, AttributeField>();

                // Layer and text style names present in the drawing are passed to the dialog.
                var layerNames = DwgInfoUtils.GetLayerNames(trans, db);   // 図面に存在しないメッセージを表示するため
                var textStyleNames = DwgInfoUtils.GetTextStyleNames(trans, db);
                xdata = DwgDictionaryUtils.LoadPageSymbolDictionary(db);

                using (var dlg = new FormCreateSymbol(layerNames, textStyleNames, attributes, xdata))
                {
                    // The nested transaction is committed only when the dialog returns a result
                    // other than None; otherwise it is disposed without commit.
                    using (var loopTrans = db.TransactionManager.StartTransaction())
                    {
                        // Connection points are turned off in the dialog for this command.
                        dlg.EnableConnectionPoint = false;

                        dlg.ShowDialog(doc.Window);
                        if (dlg.Result == FormCreateSymbol.FormResult.InsertAttribute)
                        {
                            xdata = dlg.InsertXDatas;
                            bool result = CmdCreateSymbol.insertAttributes(loopTrans, doc.Database, ed, dlg.InsertAtts);
                        }

                        if (dlg.Result != FormCreateSymbol.FormResult.None)
                        {
                            loopTrans.Commit();
                        }
                    }
                }

                trans.Commit();
            }

            // Unsubscribing here limits collection to the dialog session; later appends are not
            // recorded.
            db.ObjectAppended -= handler;

            return attrIds;
        }

        /// <summary>
        /// Left empty; the work starts from the CommandMethod entry points instead.
        /// </summary>
        public override void OnCommand()
        {
        }
    }
}
