/*
 * Adds and removes connection points on free-symbol block references, and repairs terminal
 * attribute tags when a page drawing is created. ConnectPoint has the user pick one block
 * reference carrying FreeSymbol xdata. It then calls AddConnectPoint repeatedly until one call
 * returns false. Each addition explodes the reference to find its outline polyline, offsets it
 * inward by the point radius, previews the point shape under the cursor, and writes POINT and
 * TERMINAL attribute definitions plus a marker shape whose ConnectPoint xdata lists the
 * definitions' handles. DeleteConnectPoint reverses this through the marker's xdata, and
 * OnDocumentCreated runs RepairTerminalTag over the block references it scans.
 */
using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace EVNETO.Command.FreeSymbol
{
    /// <summary>
    /// Both command bodies start with Init. Its success is required before _pageInfo is used for
    /// the page id and for the connect-point size and shape style.
    /// </summary>
    class CmdConnectPoint : PageCommand
    {
        //! 接続ポイント用のXData名
        private const string ConnectPointXDName = "ConnectPoint";

        /// !ポイントの描画形状
        public enum PointShape
        {
            /// <summary>
            /// The page style's ConnectPointShape integer is cast to this enum, so 0, 1 and 2 map
            /// to these members in declaration order.
            /// </summary>
            Circle,     //!< 円
            Square,     //!< 四角
            Diamond,    //!< ダイヤ
        }

        /// <summary>
        /// フリーシンボルの接続ポイント追加
        /// </summary>
        [CommandMethod("IJE", "ConnectPoint", Valrolio.Quavirel.Runtime.CommandFlags.Modal)]
        public void ConnectPoint()
        {
            // When Init fails the command ends before the document is read.
            if (!this.Init())
            {
                return;
            }

            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // フリーシンボル選択
            PromptSelectionOptions selOption = new PromptSelectionOptions();
            // SingleOnly ends the prompt after one pick, and the filter below keeps only entities
            // that have FreeSymbol extended data.
            selOption.SingleOnly = true;
            selOption.MessageForAdding = "\nフリーシンボルを選択:";
            selOption.MessageForRemoval = "\nフリーシンボルを除外:";
            var filter = new SelectionFilter(new TypedValue[] {
                new TypedValue((int)Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataRegAppName, "FreeSymbol")}
            );

            ObjectId freeSymbolId;
            CircuitSymbol pageSymbol = null;
            // The loop repeats until a pick loads as a CircuitSymbol or the user cancels. A
            // non-circuit pick prints a message and prompts again, and so does any status other
            // than OK or Cancel.
            while (true)
            {
                PromptSelectionResult selected = ed.GetSelection(selOption, filter);
                if (selected.Status == PromptStatus.Cancel)
                {
                    return;
                }
                else if (selected.Status == PromptStatus.OK)
                {
                    var selids = selected.Value.GetObjectIds();
                    var selobj = selids.First();
                    if (selobj.IsValid)
                    {
                        CircuitSymbol sym = new CircuitSymbol(selobj, this._pageInfo.Id.Id);
                        // This transaction only loads the symbol to validate the pick. It is
                        // disposed without a commit.
                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            if (sym.AppLoad(tr, db))
                            {
                                pageSymbol = sym;
                                freeSymbolId = selobj;
                                break;
                            }
                            else
                            {
                                ed.WriteMessage("\n回路シンボルではありません。");
                            }
                        }
                    }
                }
            }

            // freeSymbolId is assigned only on the break path, so at this point it always holds
            // the accepted pick.
            if (!freeSymbolId.IsValid)
            {
                return;
            }

            int connectCounter = 0;
            // Each pass places one point. The loop stops on the first false from AddConnectPoint:
            // a cancelled or empty direction dialog, no outline, a failed offset, or a point
            // prompt that did not return OK.
            while (true)
            {
                if (!AddConnectPoint(doc, freeSymbolId))
                {
                    break;
                }
                ++connectCounter;
            }

            // If no point was placed, nothing was changed, so trimming and the handle refresh are
            // skipped.
            if (connectCounter <= 0)
            {
                return;
            }

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Segments on locked layers are excluded through the filter built from the
                // lock-layer string, so the trim tool does not touch them.
                var ginfo = DwgInfoUtils.GetLockLayersFilterString(db);
                SegmentTrimTool ttool = new SegmentTrimTool(new SelectionFilter(ginfo.ToArray()));
                EVNETO.ProjectObject.PageNode project = SystemManager.Instance.ProjectTreeManager.CurrentPage();
                var pageObjFactory
                    = new PageObject.PageObjectFactory(tr, db, project.Id.Id);
                var objIdSymbol = freeSymbolId;
                // The symbol is read in a fresh transaction, after every addition has been
                // committed by AddConnectPoint.
                var symbol = pageObjFactory.GetPageSymbol(objIdSymbol);
                IList<Segment> trimmedSegmens = ttool.TrimSegmentsByCircuitSymbol(tr, db, project.Id.Id, doc.Editor, project.StyleType.OrderInPage, symbol as CircuitSymbol);
                if (trimmedSegmens != null && trimmedSegmens.Any())
                {
                    foreach (Segment seg in trimmedSegmens)
                    {
                        // Each segment returned by the trim tool is saved in the same transaction,
                        // before the single commit below.
                        seg.AppSave(tr, db);
                    }
                }
                tr.Commit();
            }

            // The handle refresh runs after the commit, so it works on the saved state.
            CmdJumpSymbol.RefreshReferenceHandle(_pageInfo.Id.Id, doc);
        }

        /// <summary>
        /// コマンド処理：接続ポイント追加 (ConnectPoint)
        /// </summary>
        public override void OnCommand()
        {
            ConnectPoint();
        }

        /// <summary>
        /// Returns the ticked directions in the fixed order Top, Left, Right, Bottom. It returns an
        /// empty list when the dialog is not closed with OK. This order decides the numbering in
        /// AddConnectPoint: with Left and Bottom ticked and a highest existing number of 3, Left
        /// gets 4 and Bottom gets 5.
        /// </summary>
        private List<Direction> SelectDirections(Document doc)
        {
            List<Direction> directions = new List<Direction>();
            using (var frmCp = new FormConnectPoint())
            {
                if (frmCp.ShowDialog(doc.Window) != System.Windows.Forms.DialogResult.OK)
                {
                    return directions;
                }

                if (frmCp.HasTop)
                {
                    directions.Add(Direction.Top);
                }

                if (frmCp.HasLeft)
                {
                    directions.Add(Direction.Left);
                }

                if (frmCp.HasRight)
                {
                    directions.Add(Direction.Right);
                }

                if (frmCp.HasBottom)
                {
                    directions.Add(Direction.Bottom);
                }
            }

            return directions;
        }

        /// <summary>
        /// Provides the outline, the reference's BlockTransform and the highest existing point
        /// number. It returns true only when a polyline was found. ptNumber and blockTransForm are
        /// still filled when it returns false after the transaction ran, and they keep 0 and
        /// Identity on early exits.
        /// </summary>
        private bool GetPolylineFromFreeSymbol(ObjectId idFreeSymbol, out int ptNumber, out Matrix3d blockTransForm, out Polyline polyline)
        {
            ptNumber = 0;
            blockTransForm = Matrix3d.Identity;
            polyline = null;
            if (!idFreeSymbol.IsValid)
            {
                return false;
            }
            Database db = idFreeSymbol.Database;
            if (db == null)
            {
                return false;
            }

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference blkRef = tr.GetObject(idFreeSymbol, OpenMode.ForRead) as BlockReference;
                ObjectId blkId = blkRef.BlockTableRecord;
                blockTransForm = blkRef.BlockTransform;

                DBObjectCollection objColl = new DBObjectCollection();
                blkRef.Explode(objColl);

                foreach (DBObject obj in objColl)
                {
                    // Existing marker shapes are themselves polylines or circles. They are skipped
                    // so the outline is never a previous connection point.
                    if (XDataUtility.HasXData(obj, CmdConnectPoint.ConnectPointXDName))
                    {
                        continue;
                    }
                    // Only the first non-marker polyline is kept. The other exploded copies are
                    // not in the database, so they are disposed here.
                    if (polyline == null && obj is Polyline)
                    {
                        polyline = obj as Polyline;
                    }
                    else
                    {
                        obj.Dispose();
                    }
                }

                BlockTableRecord blkRec = tr.GetObject(blkId, OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId id in blkRec)
                {
                    // Every attribute definition in the block whose tag starts with POINT, in any
                    // letter case, raises ptNumber to its index. Definitions numbered 1 and 3 give
                    // 3, so the next point becomes 4.
                    if (DwgInfoUtils.IsObjectClass(id, typeof(AttributeDefinition)))
                    {
                        AttributeDefinition attdef = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                        if (attdef.Tag.ToUpper().StartsWith("POINT".ToUpper()))
                        {
                            var info = ConnectionPoint.CreateFromAttribute(attdef.Tag, new Vector3d());
                            if (info != null)
                            {
                                ptNumber = Math.Max(ptNumber, info.Index);
                            }
                        }
                    }
                }
            }

            return polyline != null;
        }

        private bool AddConnectPoint(Document doc, ObjectId idFreeSymbol)
        {
            // The shape radius is half the style's ConnectPointSize. A size of 3 gives a radius of
            // 1.5, used for the offset, the shape and the label positions.
            double radius = _pageInfo.StyleType.ConnectPointSize / 2.0;
            PointShape shape = (PointShape)_pageInfo.StyleType.ConnectPointShape;
            List<Direction> directions = this.SelectDirections(doc);
            if (directions == null || !directions.Any())
            {
                return false;
            }

            Database db = doc.Database;
            Editor ed = doc.Editor;
            Polyline plFreeSymbol = null;
            Matrix3d blkTrans;
            int ptCounter = 0;
            // The return value is not needed, because a null polyline is checked directly below.
            GetPolylineFromFreeSymbol(idFreeSymbol, out ptCounter, out blkTrans, out plFreeSymbol);
            if (plFreeSymbol == null)
            {
                ed.WriteMessage("\nフリーシンボルからポリラインを取得できません。");
                SystemManager.Instance.LOGGER.Error("Cannot get polyline from free symbol.");
                return false;
            }

            Polyline offsetPl = null;
            try
            {
                // The polyline is offset both ways, because which sign points inward depends on
                // its direction. Only a curve shorter than the original is kept, which for a
                // closed outline is the inner one. Example: a 20×10 rectangle with radius 1 gives
                // 52 inward and 68 outward against 60, so the 52 curve is kept. The other curves
                // are disposed.
                var tmpColl = plFreeSymbol.GetOffsetCurves(radius);
                foreach (DBObject obj in plFreeSymbol.GetOffsetCurves(-radius))
                {
                    tmpColl.Add(obj);
                }
                foreach (DBObject obj in tmpColl)
                {
                    var pl = obj as Polyline;
                    if (pl != null && pl.Length < plFreeSymbol.Length)
                    {
                        offsetPl = pl;
                    }
                    if (obj != offsetPl)
                    {
                        obj.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                // An offset failure is only logged. offsetPl stays null and the check below ends
                // the call.
                SystemManager.Instance.LOGGER.Error("ポリラインのオフセット失敗", ex);
            }

            if (offsetPl == null)
            {
                plFreeSymbol.Dispose();
                ed.WriteMessage("\nフリーシンボルのポリラインをオフセットできません。");
                return false;
            }

            Func<Point3d, Point3d, Point3d> pushOntoOutline = (curPt, orgPt) =>
            {
                // With exactly one direction, the preview and the placed point are pushed along that
                // direction onto the outline. A ray from the cursor's closest point hits the outline,
                // and the shape is drawn one radius back inside from the hit nearest the cursor. With
                // two or more directions, the point stays on the inner offset.
                if (directions.Count == 1)
                {
                    var dir = directions.First();

                    // Right needs no branch, because XAxis is the default.
                    Vector3d vecDir = Vector3d.XAxis;
                    if (dir == Direction.Top)
                    {
                        vecDir = Vector3d.YAxis;
                    }
                    else if (dir == Direction.Bottom)
                    {
                        vecDir = -Vector3d.YAxis;
                    }
                    else if (dir == Direction.Left)
                    {
                        vecDir = -Vector3d.XAxis;
                    }

                    using (var ray = new Ray())
                    {
                        var refPts = new Point3dCollection();
                        ray.BasePoint = curPt;
                        ray.UnitDir = vecDir;
                        plFreeSymbol.IntersectWith(ray, Intersect.OnBothOperands, refPts, IntPtr.Zero, IntPtr.Zero);
                        if (refPts.Count > 0)
                        {
                            Point3d intPt = new Point3d();
                            // -1 marks "no hit yet", so the first intersection is always taken.
                            // Distances are measured from the raw cursor point orgPt, not from the
                            // projected curPt.
                            double minDist = -1;
                            foreach (Point3d pt in refPts)
                            {
                                var dist = orgPt.DistanceTo(pt);
                                if (minDist < 0 || dist < minDist)
                                {
                                    minDist = dist;
                                    intPt = pt;
                                }
                            }
                            if (minDist >= 0)
                            {
                                // Example: with Top chosen, an outline top edge at y = 10 and
                                // radius 1, the centre becomes y = 9, so the shape touches the
                                // edge from inside.
                                curPt = intPt + vecDir * -radius;
                            }
                        }
                    }
                }
                return curPt;
            };

            var ptmon = new PointMonitorEventHandler((sender, ev) =>
            {
                ev.Context.DrawContext.SubEntityTraits.Color = 7;
                // An object-snapped point is used when one was computed, otherwise the raw cursor
                // point.
                Point3d orgPt = ev.Context.PointComputed ? ev.Context.ObjectSnappedPoint : ev.Context.RawPoint;
                // The cursor is first projected onto the inner offset, without extending it, so
                // with two or more directions the shape centre runs along a line one radius inside
                // the outline.
                Point3d curPt = pushOntoOutline(offsetPl.GetClosestPointTo(orgPt, false), orgPt);

                // A new preview entity is built on every cursor move and disposed at the end of
                // the using block. It is never added to the database.
                using (var dEntity = CreatePointShape(radius, curPt, shape))
                {
                    if (dEntity is Polyline)
                    {
                        var pl = dEntity as Polyline;
                        Point3dCollection pts = new Point3dCollection();
                        for (int i = 0; i < pl.NumberOfVertices; ++i)
                        {
                            pts.Add(pl.GetPoint3dAt(i));
                        }
                        // For a closed square or diamond, the first vertex is repeated so the
                        // transient polyline also draws its closing edge. A circle is drawn
                        // directly.
                        if (pl.Closed)
                        {
                            pts.Add(pl.GetPoint3dAt(0));
                        }
                        ev.Context.DrawContext.Geometry.Polyline(pts, Vector3d.ZAxis, IntPtr.Zero);
                    }
                    else
                    {
                        ev.Context.DrawContext.Geometry.Draw(dEntity);
                    }
                }
            });
            ed.PointMonitor += ptmon;
            PromptPointResult ppr = null;
            using (new UCSReseter(ed))
            {
                ppr = ed.GetPoint("\n挿入点を指示:");
            }
            // The monitor is removed right after the prompt. The lambda captures offsetPl, which
            // is disposed below, so it must not run after this point.
            ed.PointMonitor -= ptmon;

            Entity drawEntity = null;
            Point3d insPt = new Point3d();
            // Any status other than OK leaves drawEntity null. The polylines are still disposed
            // below before returning false, which ends ConnectPoint's loop.
            if (ppr.Status == PromptStatus.OK)
            {
                // The committed point is taken from the inner offset and, with one direction,
                // pushed onto the outline along it as the preview above does, so the placed point
                // is the one that was shown.
                insPt = pushOntoOutline(offsetPl.GetClosestPointTo(ppr.Value, false), ppr.Value);
                drawEntity = CreatePointShape(radius, insPt, shape);
            }

            // ポリラインを削除
            plFreeSymbol.Dispose();
            offsetPl.Dispose();
            offsetPl = null;

            if (drawEntity == null)
            {
                return false;
            }

            // Each chosen direction adds two definitions that share one number. The number is
            // incremented before use, so it starts one above the highest existing POINT index:
            // with a highest of 2 and Top plus Right chosen, Top uses 3 and Right uses 4.
            List<AttributeDefinition> attdefColl = new List<AttributeDefinition>();
            foreach (var dir in directions)
            {
                ptCounter++;
                var txtPt = insPt;
                Vector3d vecDir = Vector3d.XAxis;
                if (dir == Direction.Top)
                {
                    vecDir = Vector3d.YAxis;
                }
                else if (dir == Direction.Bottom)
                {
                    vecDir = -Vector3d.YAxis;
                }
                else if (dir == Direction.Left)
                {
                    vecDir = -Vector3d.XAxis;
                }
                else if (dir == Direction.Right)
                {
                    vecDir = Vector3d.XAxis;
                }
                // The label sits one radius from the centre along the direction, which is on the
                // shape's edge on that side.
                txtPt += vecDir * radius;

                string attTag = ConnectionPoint.GetAttributeKey(ptCounter) + dir.ToSingleLetterCode();
                AttributeDefinition attPt = new AttributeDefinition(txtPt, string.Empty, attTag, string.Empty, db.Textstyle);
                attPt.Justify = Valrolio.Quavirel.DatabaseServices.AttachmentPoint.MiddleCenter;
                attPt.Position = txtPt;
                attPt.AlignmentPoint = txtPt;
                attdefColl.Add(attPt);

                // The TERMINAL definition shares the POINT's number. Its prompt pads the number to
                // two digits, so 3 gives 端子番号03.
                attTag = Terminal.GetAttributeKey(ptCounter);
                AttributeDefinition attTerm = new AttributeDefinition(txtPt, string.Empty, attTag, string.Empty, db.Textstyle);
                attTerm.Justify = Valrolio.Quavirel.DatabaseServices.AttachmentPoint.MiddleCenter;
                attTerm.Position = txtPt;
                // Position is the text point, and the alignment point is placed 2.75 units below
                // it.
                attTerm.AlignmentPoint = new Point3d(txtPt.X, txtPt.Y - 2.75, txtPt.Z);
                attTerm.Prompt = "端子番号" + ptCounter.ToString("d2");
                attdefColl.Add(attTerm);
            }

            // 接続ポイント追加
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // フリーシンボルの元の座標系に戻すための変換行列
                var invTrans = blkTrans.Inverse();

                // 属性定義を追加
                BlockReference blkRef = tr.GetObject(idFreeSymbol, OpenMode.ForWrite) as BlockReference;
                // The block definition is opened for write, so the new definitions and the marker
                // go into the definition shared by every insert of it. Attribute references are
                // appended only to this picked reference.
                BlockTableRecord blkRec = tr.GetObject(blkRef.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord;
                List<ObjectId> ptIds = new List<ObjectId>();
                foreach (AttributeDefinition attdef in attdefColl)
                {
                    attdef.IsMTextAttributeDefinition = true;
                    attdef.Invisible = false;
                    attdef.LockPositionInBlock = false;
                    // Points were computed in the reference's placement. The inverse transform
                    // maps each definition into block space, and SetAttributeFromBlock with
                    // blkTrans maps the reference back to where it was shown.
                    attdef.TransformBy(invTrans);
                    // ptIds collects POINT and TERMINAL definition ids alike, in creation order.
                    // They become the marker's xdata.
                    ptIds.Add(blkRec.AppendEntity(attdef));
                    tr.AddNewlyCreatedDBObject(attdef, true);

                    AttributeReference attref = new AttributeReference();
                    attref.SetAttributeFromBlock(attdef, blkTrans);
                    attref.Invisible = false;
                    blkRef.AttributeCollection.AppendAttribute(attref);
                    tr.AddNewlyCreatedDBObject(attref, true);
                }

                // ポイントの描画オブジェクトを追加
                // ポイントの描画オブジェクトのXData
                XDataUtility.RegAppName(db, ConnectPointXDName);
                var xdPoint = new ResultBuffer();
                XDataUtility.Add(xdPoint, DxfCode.ExtendedDataRegAppName, ConnectPointXDName);
                foreach (var varObj in ptIds)
                {
                    XDataUtility.Add(xdPoint, DxfCode.ExtendedDataAsciiString, varObj.Handle.ToString());
                }
                drawEntity.XData = xdPoint;

                // The marker goes through the same inverse transform, so it lands in block space
                // at the picked centre.
                drawEntity.TransformBy(invTrans);
                blkRec.AppendEntity(drawEntity);
                tr.AddNewlyCreatedDBObject(drawEntity, true);

                tr.Commit();
            }

            return true;
        }

        /// <summary>
        /// Builds the marker around the origin and then moves it by the vector from the origin to
        /// center. The square has side 2·radius, and the diamond has its vertices one radius out
        /// along each axis. Example: radius 1.5 at (10, 5) gives a square from (8.5, 3.5) to (11.5,
        /// 6.5).
        /// </summary>
        private static Entity CreatePointShape(double radius, Point3d center, PointShape shape)
        {
            Entity newEnt = null;
            if (shape == PointShape.Circle)
            {
                var cir = new Circle();
                cir.Center = new Point3d();
                cir.Radius = radius;
                cir.Normal = Vector3d.ZAxis;
                newEnt = cir;
            }
            else if (shape == PointShape.Square)
            {
                var pl = new Valrolio.Quavirel.DatabaseServices.Polyline();
                pl.AddVertexAt(0, new Point2d(-radius, -radius), 0, 0, 0);
                pl.AddVertexAt(1, new Point2d(radius, -radius), 0, 0, 0);
                pl.AddVertexAt(2, new Point2d(radius, radius), 0, 0, 0);
                pl.AddVertexAt(3, new Point2d(-radius, radius), 0, 0, 0);
                pl.Closed = true;
                newEnt = pl;
            }
            else if (shape == PointShape.Diamond)
            {
                var pl = new Valrolio.Quavirel.DatabaseServices.Polyline();
                pl.AddVertexAt(0, new Point2d(-radius, 0), 0, 0, 0);
                pl.AddVertexAt(1, new Point2d(0, -radius), 0, 0, 0);
                pl.AddVertexAt(2, new Point2d(radius, 0), 0, 0, 0);
                pl.AddVertexAt(3, new Point2d(0, radius), 0, 0, 0);
                pl.Closed = true;
                newEnt = pl;
            }

            Matrix3d move = Matrix3d.Displacement(center - Point3d.Origin);
            newEnt.TransformBy(move);

            return newEnt;
        }

        /// <summary>
        /// 接続ポイントを削除する。
        /// </summary>
        [CommandMethod("IJE", "DeleteConnectPoint", Valrolio.Quavirel.Runtime.CommandFlags.Modal)]
        public void DeleteConnectPoint()
        {
            if (!this.Init())
            {
                return;
            }

            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // The segment ids are read once, before the prompt loop, and reused for every deletion
            // in this run.
            long pageID = ProjectUtility.GetPageNodeId(doc);
            var reactor = EVNETO.Reactor.IJEPageObjectManager.Instance.GetReactor(doc);
            var segIds = reactor.GetSegments(true).ToList();

            // A segment end closer than 0.01 to a point's position counts as a wire attached to
            // it.
            var tolerance = 0.01;

            while (true)
            {
                // A nested pick reaches the marker inside the block reference. A pick without
                // ConnectPoint xdata prints a message and prompts again.
                var pnr = ed.GetNestedEntity("\n削除する接続ポイントを選択:");
                if (pnr.Status == PromptStatus.Cancel)
                {
                    return;
                }
                var idObject = pnr.ObjectId;
                if (!XDataUtility.HasXData(idObject, CmdConnectPoint.ConnectPointXDName))
                {
                    ed.WriteMessage("\nフリーシンボルの接続ポイントを選択してください。");
                    continue;
                }

                // The first container of the nested pick is taken as the free-symbol reference
                // whose attribute references are matched below.
                var idFreeSymbol = pnr.GetContainers().First();
                var blkHandle = idFreeSymbol.Handle.ToString();

                var xd = XDataUtility.GetXData(idObject, CmdConnectPoint.ConnectPointXDName);
                List<ObjectId> ptIds = new List<ObjectId>();
                // Only the ASCII entries are read, so the application-name entry is skipped. Each
                // remaining handle is turned back into an attribute definition id.
                foreach (var tv in xd.AsArray())
                {
                    if (tv.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                    {
                        ptIds.Add(DwgInfoUtils.ToObjectId(db, tv.Value.ToString()));
                    }
                }

                using (var tr = db.TransactionManager.StartTransaction())
                {

                    var attdefs = ptIds.Select(i => tr.GetObject(i, OpenMode.ForRead) as AttributeDefinition).ToList();
                    // The POINT definitions supply the numbers, one per direction the point was
                    // placed with. The shape's own references are then matched by those numbers,
                    // taking any tag that holds TERMINAL or POINT.
                    var ptattdef = attdefs.FirstOrDefault(a => a.Tag.Contains("POINT"));

                    // Each continue inside this using block disposes the transaction without a
                    // commit, so nothing is erased and the user is prompted again.
                    if (ptattdef == null)
                    {
                        ed.WriteMessage("\n接続ポイントを取得できません。");
                        continue;
                    }
                    // The pattern takes the first run of digits, with an optional decimal part,
                    // from the tag. A tag holding 12 yields "12". If no digits are found, the
                    // point cannot be matched.
                    var ptstring = EVNETO.Common.Utility.StringUtils.GetNumberFromString(ptattdef.Tag, "\\d+([.][0-9]+)?");
                    if (string.IsNullOrEmpty(ptstring))
                    {
                        ed.WriteMessage("\n接続ポイントの番号を取得できません。");
                        continue;
                    }
                    var ptstrings = attdefs.Where(a => a.Tag.Contains("POINT")).Select(a => EVNETO.Common.Utility.StringUtils.GetNumberFromString(a.Tag, "\\d+([.][0-9]+)?")).ToList();
                    var blk = tr.GetObject(idFreeSymbol, OpenMode.ForRead) as BlockReference;
                    List<AttributeReference> attrefs = new List<AttributeReference>();
                    foreach (ObjectId idAttRef in blk.AttributeCollection)
                    {
                        var attref = tr.GetObject(idAttRef, OpenMode.ForRead) as AttributeReference;
                        if (!ptstrings.Contains(EVNETO.Common.Utility.StringUtils.GetNumberFromString(attref.Tag, "\\d+([.][0-9]+)?")))
                        {
                            continue;
                        }
                        if (attref.Tag.Contains("TERMINAL") || attref.Tag.Contains("POINT"))
                        {
                            attrefs.Add(attref);
                        }
                    }
                    var termrefs = attrefs.Where(a => a.Tag.Contains("POINT")).ToList();
                    if (!termrefs.Any())
                    {
                        ed.WriteMessage("\n接続ポイントの座標を取得できません。");
                        continue;
                    }

                    // A reference's location is its Position when it uses default alignment,
                    // otherwise its AlignmentPoint.
                    var ptList = termrefs.Select(r => r.IsDefaultAlignment ? r.Position : r.AlignmentPoint).ToList();
                    // 線分の端点と一致するか
                    var pts = new List<Point3d>();
                    // Both ends of every stored segment that opens as a Curve are gathered. Ids
                    // that are not curves are skipped.
                    foreach (var segId in segIds)
                    {

                        Curve curve = tr.GetObject(segId, OpenMode.ForRead) as Curve;
                        if (curve == null)
                        {
                            continue;
                        }
                        pts.Add(curve.StartPoint);
                        pts.Add(curve.EndPoint);
                    }

                    // A point is removed only if no segment end lies within 0.01 of any of its
                    // POINT attributes' points. The segment list was read once when the command
                    // started, so wires drawn during the loop are not counted.
                    if (pts.Exists(a => ptList.Exists(pt => a.DistanceTo(pt) < tolerance)))
                    {
                        ed.WriteMessage("\n配線が接続されているため削除できません。");
                        continue;
                    }

                    // The matched references on this insert are erased first, then the point's
                    // definitions from the block. The marker is erased after both.
                    foreach (var i in attrefs)
                    {
                        i.UpgradeOpen();
                        i.Erase();
                    }
                    foreach (var i in attdefs)
                    {
                        i.UpgradeOpen();
                        i.Erase();
                    }

                    var ent = tr.GetObject(pnr.ObjectId, OpenMode.ForWrite) as Entity;
                    // If the picked object does not open as an Entity, continue leaves the
                    // transaction uncommitted, so the erasures above are discarded as well.
                    if (ent == null)
                    {
                        continue;
                    }
                    ent.Erase();

                    tr.Commit();
                }

                // Regen is reached only after a commit, because every failure path continues past
                // it.
                ed.Regen();
            }
        }

        // 端子番号からタグと説明文が欠落しているのを補完する
        static bool RepairTerminalTag(Transaction tr, ObjectId idBlkRef)
        {
            // Only references with FreeSymbol xdata are processed. In their definition, a TERMINAL
            // definition with an empty prompt is renamed to TERMINAL plus the first one- or
            // two-digit run in its tag, and it gets a matching prompt. A tag TERMINAL05X becomes
            // TERMINAL05 with prompt 端子番号05.
            BlockReference blkRef = tr.GetObject(idBlkRef, OpenMode.ForWrite, false, true) as BlockReference;
            var xData = blkRef.GetXDataForApplication("FreeSymbol");
            var attTags = new Dictionary<string, string>();
            if (xData != null)
            {
                BlockTableRecord btr = tr.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId id in btr)
                {
                    if (DwgInfoUtils.IsObjectClass(id, typeof(AttributeDefinition)))
                    {
                        var attdef = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                        if (attdef.Tag.StartsWith("TERMINAL")
                            && string.IsNullOrEmpty(attdef.Prompt))
                        {
                            var mtch = System.Text.RegularExpressions.Regex.Match(attdef.Tag, @"[0-9]{1,2}");
                            if (mtch.Success)
                            {
                                var tNum = mtch.Value;
                                attdef.UpgradeOpen();
                                // Old tag to new tag is recorded so the attribute references of
                                // every insert of the block can be renamed to match their definition.
                                attTags[attdef.Tag] = "TERMINAL" + tNum;
                                attdef.Tag = "TERMINAL" + tNum;
                                attdef.Prompt = "端子番号" + tNum;
                                continue;
                            }
                        }
                    }
                }

                foreach (ObjectId id in btr.GetBlockReferenceIds(true, false).Cast<ObjectId>()
                    .SelectMany(i => (tr.GetObject(i, OpenMode.ForRead) as BlockReference).AttributeCollection.Cast<ObjectId>()))
                {
                    AttributeReference attref = tr.GetObject(id, OpenMode.ForRead) as AttributeReference;
                    // Only references whose tag was renamed in this call are touched, on every
                    // insert sharing the block, since the definitions are renamed only once.
                    if (attTags.ContainsKey(attref.Tag))
                    {
                        attref.UpgradeOpen();
                        attref.Tag = attTags[attref.Tag];
                    }
                }
            }

            // True when at least one definition was renamed, which tells the caller that a commit
            // is needed.
            return attTags.Count > 0;
        }

        #region イベントコールバック

        /// <summary>
        /// Runs when a document is created. It skips drawings without a page id and drawings with
        /// no FreeSymbol application registered. It commits only if some reference needed repair,
        /// otherwise the transaction is disposed unchanged.
        /// </summary>
        internal static void OnDocumentCreated(object sender, DocumentCollectionEventArgs e)
        {
            var db = e.Document.Database;
            var pageId = ProjectUtility.GetPageNodeId(db);
            if (pageId < 0)
            {
                return;
            }

            try
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var regTbl = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                    if (regTbl == null || !regTbl.Has("FreeSymbol"))
                    {
                        return;
                    }

                    var msBtr = tr.GetObject(DwgInfoUtils.GetBlockTableRecordId(db, null, false), OpenMode.ForRead) as BlockTableRecord;
                    bool fix = false;
                    foreach (ObjectId id in msBtr)
                    {
                        if (DwgInfoUtils.IsObjectClass(id, typeof(BlockReference)))
                        {
                            // Every block reference is checked, and fix becomes true once any one
                            // of them reports a rename.
                            if (RepairTerminalTag(tr, id))
                            {
                                fix = true;
                            }
                        }
                    }
                    if (fix)
                    {
                        tr.Commit();
                    }
                }

            }
            catch (System.Exception ee)
            {
                // Exceptions are logged instead of propagating out of the event handler, and any
                // uncommitted repair is dropped.
                SystemManager.Instance.LOGGER.Error(ee);
            }

        }

        #endregion //! イベントコールバック

    }
}
