/*
 * Registers drawing commands that add, edit, erase and regenerate cabinets and the boards inside
 * them. Each command resolves the active page, its project database and a CabinetManager, then
 * hands off to a static worker. Cabinets and boards are drawn as block definitions:
 * CreateCabinetBlockTableRecord clears a cabinet block and redraws its face outlines, dimensions,
 * per-face board views and projected device views, while CreateBoardBlock rebuilds a board's
 * outline and re-binds the devices it holds. Edit flows show a modal form first, then rebuild the
 * definition, then find or drag-place a block reference and save the object against it. Most
 * workers open their own transaction, so several of them run nested inside a caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using EVNETO.Common.Interaction;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;

using EVNETO.Reactor;
using EVNETO.PageObject;
using EVNETO.Catalog;
using EVNETO.Common.Attribute;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.EditorInput;

using EVNETO.DBManager;
using Application = Valrolio.Quavirel.ApplicationServices.Application;

namespace EVNETO.Cabinet
{
    /// <summary>
    /// Holds the command entry points and the static workers they share; the workers are also
    /// public so other code can drive the same flows without a command prompt.
    /// </summary>
    internal class CmdCabinet
    {
        /// <summary>
        /// Starts a new cabinet tied to the current page and runs the shared edit flow; if the form
        /// or the placement drag is cancelled, the cabinet is never added to the manager.
        /// </summary>
        [CommandMethod("AddCabinet")]
        public static void AddCabinet()
        {
            // With no active page object there is no project database to attach to, so the command
            // ends silently.
            IJEPageReactor pageReactor = IJEPageObjectManager.Current;
            if (pageReactor == null) return;

            long pageNodeId = pageReactor.PageNodeId;
            string dbFileName = pageReactor.ProjectDBPath;

            CabinetManager cabiMgr = CabinetManager.GetManager(dbFileName, true);
            CabinetShape cabi = new CabinetShape(false);
            cabi.PageNodeId = pageNodeId;

            EditCabinet(cabi, cabiMgr);
        }

        /// <summary>
        /// Edits an existing cabinet picked by the user; a failed project lookup or an empty pick
        /// ends the command without any change.
        /// </summary>
        [CommandMethod("EditCabinet")]
        public void EditCabinet()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            long pageNodeId = -1;
            string dbFileName = null;
            if (!ProjectUtility.GetProjDBAndPageID(doc, out pageNodeId, out dbFileName)) return;
            CabinetManager cabiMgr = CabinetManager.GetManager(dbFileName, true);

            CabinetShape cabi = cabiMgr.SelectCabinet(doc);
            if (cabi == null) return;
            EditCabinet(cabi, cabiMgr);
        }

        /// <summary>
        /// Shared add/edit flow: show the form, resize door-top braces, rebuild the cabinet
        /// definition, find or place its reference, then save, register and commit. It returns true
        /// only on the commit path; every other exit leaves the outer transaction uncommitted.
        /// </summary>
        public static bool EditCabinet(CabinetShape cabi, CabinetManager cabiMgr)
        {
            if (cabi == null) return false;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            
            // The cabinet's Option string is parsed into catalog attributes so the form can start
            // from the cabinet's current catalog data.
            CatalogItemAttribute Catalog = CatalogItemAttribute.FromString(cabi.Option);

            using (FormCabinet frm = new FormCabinet(cabi, Catalog))
            {
                // The cabinet itself is excluded so its own current name is not reported as taken;
                // the query is deferred and runs when the form enumerates it.
                frm.RegisteredNames = cabiMgr.CabinetShapes.Where(x => x != cabi).Select(x => x.Name);

                // Collects every dimension style name in the drawing for the form's list; this
                // transaction only reads and is disposed without commit.
                List<string> dimStyles = new List<string>();
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    dimStyles.AddRange(DwgInfoUtils.GetSymbolTableNames(tr, db.DimStyleTableId));

                    using (DimStyleTableRecord curDimStyle = (tr.GetObject(db.Dimstyle, OpenMode.ForRead)) as DimStyleTableRecord)
                    {
                        // Removing then inserting at index 0 keeps the current style once and
                        // first, e.g. ["A","Standard","B"] with current "Standard" becomes
                        // ["Standard","A","B"].
                        dimStyles.Remove(curDimStyle.Name);
                        dimStyles.Insert(0, curDimStyle.Name);
                    }
                }
                frm.DimStyles = dimStyles;

                // Cancelling returns before any transaction is opened, so nothing in the drawing
                // changes.
                if (Application.ShowModalDialog(frm) != DialogResult.OK) return false; //실행 중단

                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // 도어 상부 브레이스 수정
                    foreach (InnerBoard brd in cabi)
                    {
                        // Only door-top braces are tied to the door size; all other faces keep
                        // their own dimensions.
                        if (brd.Face != CabinetShape.eFace.eDoorTop) continue;
                        // The tolerance compare skips rebuilding braces whose size already
                        // matches, e.g. DoorW 560 against a brace W of 560.0000001.
                        if (!MathUtility.IsEqualReal(brd.W, cabi.DoorW) || !MathUtility.IsEqualReal(brd.H, cabi.DoorH))
                        {
                            brd.W = cabi.DoorW;
                            brd.H = cabi.DoorH;
                            // The brace definition is rebuilt before Save so the saved board and
                            // its drawn outline agree on the new W and H.
                            CreateBoardBlock(db, brd);

                            brd.Save(db);
                        }
                    }

                    // The cabinet definition is redrawn first, so an existing reference shows the
                    // new geometry as soon as it is found below.
                    ObjectId idRec = CreateCabinetBlockTableRecord(db, cabi);

                    // The space returned for a null name is opened for read; it is upgraded to
                    // write only when a new reference has to be appended.
                    BlockTableRecord curSpace = tr.GetObject(DwgInfoUtils.GetBlockTableRecordId(db, null, false), OpenMode.ForRead) as BlockTableRecord;
                    ObjectId idBlk = ObjectId.Null;
                    // A cabinet that already has a valid IJEId is located through its stored
                    // handle; a handle that no longer resolves leaves idBlk null and falls through
                    // to placement.
                    if (cabi.IJEId.IsValid)
                    {
                        idBlk = DwgInfoUtils.ToObjectId(db, cabi.Handle);
                    }
                    else
                    {
                        // A cabinet without an id is matched to the first block reference in the
                        // space that uses its definition, which lets a re-run of the flow reuse a
                        // reference already placed.
                        foreach (ObjectId idChild in curSpace)
                        {
                            if (!DwgInfoUtils.IsObjectClass(idChild, typeof(BlockReference))) continue;
                            BlockReference childBlk = tr.GetObject(idChild, OpenMode.ForRead, false, true) as BlockReference;
                            if (childBlk.BlockTableRecord == idRec)
                            {
                                idBlk = idChild;
                                break;
                            }
                        }
                    }

                    double curPageScale = 1;
                    double origPageScale = 1;
                    // The two scales are out parameters, so the call overwrites the initial 1
                    // values.
                    ProjectUtility.GetPageScale(cabiMgr.DBPath, cabi.PageNodeId, out curPageScale, out origPageScale);
                    if (!idBlk.IsValid)
                    {
                        using (BlockReference blk = new BlockReference(Point3d.Origin, idRec))
                        {
                            // The reference is scaled by current over original page scale, e.g. 50
                            // / 100 gives 0.5.
                            double curDwgScale = curPageScale / origPageScale;
                            blk.ScaleFactors = new Scale3d(curDwgScale);

                            BlockJig blkJig = new BlockJig(blk);

                            // The user drags the new reference into place; any status other than
                            // OK leaves idBlk null and the reference is disposed without being
                            // added.
                            PromptResult pr = doc.Editor.Drag(blkJig);
                            if (pr.Status == PromptStatus.OK)
                            {
                                // UpgradeOpen is needed because curSpace was opened for read
                                // above.
                                curSpace.UpgradeOpen();
                                idBlk = curSpace.AppendEntity(blk);
                                tr.AddNewlyCreatedDBObject(blk, true);
                            }
                        }
                    }

                    if (idBlk.IsValid)
                    {
                        // Save, Add and Commit happen only once a valid reference exists, so the
                        // manager never gains a cabinet that has no drawing object.
                        cabi.Save(idBlk);

                        cabiMgr.Add(cabi);
                        tr.Commit();

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Adds a board to the picked cabinet; an empty pick passes null, and AddBoardImpl then
        /// makes a board with no parent cabinet.
        /// </summary>
        [CommandMethod("AddBoard")]
        public void AddBoard()
        {
            IJEPageReactor pageReactor = IJEPageObjectManager.Current;
            if (pageReactor == null) return;

            CabinetManager cabiMgr = CabinetManager.GetManager(pageReactor.ProjectDBPath, true);
            CabinetShape cabi = cabiMgr.SelectCabinet(pageReactor.Document);

            AddBoardImpl(cabi);
        }

        /// <summary>
        /// Board creation flow: show the form, attach the board to its cabinet and mark the
        /// matching side visible, rebuild definitions, then find or drag-place the board reference.
        /// If no reference results, the board is detached and its definition erased.
        /// </summary>
        public static void AddBoardImpl(CabinetShape cabi)
        {
            IJEPageReactor pageReactor = IJEPageObjectManager.Current;
            if (pageReactor == null) return;

            Document doc = pageReactor.Document;
            long pageNodeId = pageReactor.PageNodeId;
            string dbFileName = pageReactor.ProjectDBPath;

            Database db = doc.Database;
            // cabi may be null here; the cabinet-specific steps below check for that.
            InnerBoard brd = new InnerBoard(cabi);

            using (FormBoard frm = new FormBoard(brd, null))
            {
                // Cancelling the form returns before the cabinet or drawing is touched.
                if (Application.ShowModalDialog(frm) != DialogResult.OK) return;
            }

            // Dummy cabinets only group loose boards, so they get no side flags or redraw.
            if (cabi != null && !cabi.IsDummy)
            {
                cabi.Add(brd);
                // A board on the right, left or door face switches that side on, so the cabinet
                // redraw below includes the view where the board appears; other faces leave the
                // flags unchanged.
                switch (brd.Face)
                {
                case CabinetShape.eFace.eRight:
                    cabi.Right = true;
                    break;
                case CabinetShape.eFace.eLeft:
                    cabi.Left = true;
                    break;
                case CabinetShape.eFace.eDoor:
                case CabinetShape.eFace.eDoorTop:
                    cabi.Door = true;
                    break;
                }
                
                // The cabinet is redrawn and saved with the new board before the board's own
                // reference is placed.
                ObjectId idRec = CreateCabinetBlockTableRecord(db, cabi);
                cabi.Save(db);
            }

            double curPageScale = 1;
            double origPageScale = 1;
            ProjectUtility.GetPageScale(dbFileName, pageNodeId, out curPageScale, out origPageScale);
            // The same ratio is used for the board outline's linetype scale and the reference's
            // scale factors, e.g. 200 / 100 gives 2.
            double lineScale = curPageScale / origPageScale;

            // The three-argument overload is used because lineScale is already known here.
            ObjectId idBoardBlockTable = CreateBoardBlock(db, brd, lineScale);
            ObjectId idBlk = ObjectId.Null;
            using(Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The current space is opened for write at once, unlike the cabinet flow, since a
                // reference may be appended below.
                BlockTableRecord curSpace = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;

                // Same lookup as for cabinets: stored handle first, otherwise the first reference
                // that uses the board definition.
                if (brd.IJEId.IsValid)
                {
                    idBlk = DwgInfoUtils.ToObjectId(db, brd.Handle);
                }
                else
                {
                    foreach (ObjectId idChild in curSpace)
                    {
                        if (!DwgInfoUtils.IsObjectClass(idChild, typeof(BlockReference))) continue;
                        BlockReference childBlk = tr.GetObject(idChild, OpenMode.ForRead, false, true) as BlockReference;
                        if (childBlk.BlockTableRecord == idBoardBlockTable)
                        {
                            idBlk = childBlk.ObjectId;
                            break;
                        }
                    }
                }

                // The reference is created at the origin with the page scale and then dragged; it
                // is only appended when the drag returns OK.
                if (!idBlk.IsValid)
                {
                    BlockReference blk = new BlockReference(Point3d.Origin, idBoardBlockTable);
                    
                    blk.ScaleFactors = new Scale3d(lineScale);

                    BlockJig blkJig = new BlockJig(blk);

                    PromptResult pr = doc.Editor.Drag(blkJig);
                    if (pr.Status == PromptStatus.OK)
                    {
                        idBlk = curSpace.AppendEntity(blk);
                        tr.AddNewlyCreatedDBObject(blk, true);
                    }
                }

                // Success ties the board to its reference through Save.
                if (idBlk.IsValid)
                {
                    brd.Save(idBlk);
                }
                else
                {
                    // Failure path: the board is taken out of its cabinet and the cabinet is
                    // redrawn and saved without it.
                    if (cabi != null && !cabi.IsDummy)
                    {
                        cabi.Remove(brd);
                        CreateCabinetBlockTableRecord(db, cabi);
                        cabi.Save(db);
                    }

                    // The board definition built above is erased so no orphan definition stays
                    // after a cancelled placement.
                    BlockTableRecord recBoardBlock = tr.GetObject(idBoardBlockTable, OpenMode.ForWrite) as BlockTableRecord;
                    if (recBoardBlock != null) recBoardBlock.Erase();
                }

                // Commit runs on both paths, so the cleanup of a cancelled placement is kept as
                // well.
                tr.Commit();
            }

            if (idBlk.IsValid)
            {
                // Board editing is started with the reference handle only after commit, when the
                // reference exists in the database.
                DBTreeManager.Instance.StartBoardEdit(idBlk.Handle.ToString());
            }
        }

        /// <summary>
        /// Edits a picked board; a null pick makes EditBoardImpl return false.
        /// </summary>
        [CommandMethod("EditBoard")]
        public void EditBoard()
        {
            IJEPageReactor pageReactor = IJEPageObjectManager.Current;
            if (pageReactor == null) return;

            Document doc = pageReactor.Document;
            Database db = doc.Database;
            long pageNodeId = pageReactor.PageNodeId;
            string dbFileName = pageReactor.ProjectDBPath;
            CabinetManager cabiMgr = CabinetManager.GetManager(dbFileName, true);
            
            InnerBoard brd = cabiMgr.SelectBoard(doc);
            
            EditBoardImpl(brd, db);
        }

        /// <summary>
        /// Unlike AddBoardImpl, nothing is placed here: the existing reference keeps pointing at
        /// the definition that CreateBoardBlock rebuilds. It returns true whenever the form is
        /// confirmed.
        /// </summary>
        public static bool EditBoardImpl(InnerBoard board, Database db)
        {
            if (board == null) return false;
            // Parent may be null or a dummy cabinet, in which case no cabinet redraw happens.
            CabinetShape cabi = board.Parent;

            // Catalog attributes come from the board's Option string and seed the form.
            CatalogItemAttribute Catalog = CatalogItemAttribute.FromString(board.Option);

            using (FormBoard frm = new FormBoard(board, Catalog))
            {
                if (Application.ShowModalDialog(frm) != DialogResult.OK) return false;
            }

            // Same side-flag rule as when adding: right, left, door and door-top boards turn on
            // the matching cabinet view before the redraw.
            if (cabi != null && !cabi.IsDummy)
            {
                switch (board.Face)
                {
                case CabinetShape.eFace.eRight:
                    cabi.Right = true;
                    break;
                case CabinetShape.eFace.eLeft:
                    cabi.Left = true;
                    break;
                case CabinetShape.eFace.eDoor:
                case CabinetShape.eFace.eDoorTop:
                    cabi.Door = true;
                    break;
                }
                
                ObjectId idRec = CreateCabinetBlockTableRecord(db, cabi);
                cabi.Save(db);
            }

            // The two-argument overload derives the line scale from the board's page scale.
            ObjectId idBoardBlockTable = CreateBoardBlock(db, board);

            board.Save(db);

            return true;
        }

        /// <summary>
        /// Clears and redraws a cabinet's block definition and returns its id, or ObjectId.Null for
        /// a null cabinet. It draws the face outlines and dimensions, places each board in every
        /// view where it shows, then adds projected device views. Every entity already in the
        /// definition is erased first, so repeated calls do not stack geometry.
        /// </summary>
        public static ObjectId CreateCabinetBlockTableRecord(Database db, CabinetShape cabi)
        {
            ObjectId idRec = ObjectId.Null;
            if (cabi == null) return idRec;

            // Stays 1 for a new definition; for a placed cabinet it takes the reference's X scale
            // and is passed on as the board block line scale and the hidden linetype scale.
            double blockScale = 1;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord btr = null;
                // The definition of a placed cabinet is found through its reference and renamed to
                // the current BlockName, so a renamed cabinet keeps the same definition and
                // reference.
                if(cabi.IJEId.IsValid)
                {
                    ObjectId idBlkRef = DwgInfoUtils.ToObjectId(db, cabi.Handle);
                    if(idBlkRef.IsValid)
                    {
                        BlockReference blkRef = tr.GetObject(idBlkRef, OpenMode.ForRead, false, true) as BlockReference;
                        idRec = blkRef.BlockTableRecord;
                        blockScale = blkRef.ScaleFactors.X;
                        btr = tr.GetObject(idRec, OpenMode.ForWrite) as BlockTableRecord;
                        btr.Name=cabi.BlockName;
                    }
                }

                // Without a reachable reference, the definition is taken by BlockName with the
                // third argument set to true.
                if(!idRec.IsValid)
                {
                    idRec = DwgInfoUtils.GetBlockTableRecordId(db, cabi.BlockName, true);
                    btr = tr.GetObject(idRec, OpenMode.ForWrite) as BlockTableRecord;
                }

                // Non-entity children give a null cast and are skipped; board references drawn
                // earlier are erased here too, while the boards' own definitions are left in
                // place.
                foreach (ObjectId idChild in btr)
                {
                    Entity ent = tr.GetObject(idChild, OpenMode.ForWrite, false, true) as Entity;
                    if (ent != null) ent.Erase();
                }

                // 정면 보드처럼 아웃라인 찾기
                List<Point3d> ptsFront = CreateRectVertex(Point3d.Origin, cabi.W, cabi.H);
                // Outlines sit around the front one, separated by Pitch. With W=600, H=800,
                // Pitch=100, DoorD=20, D=300, FrameD=300: top spans y 920..1220, bottom y
                // -400..-100, right x 720..1020 and left x -400..-100.
                List<Point3d> ptsTop = CreateRectVertex(new Point3d(0, cabi.H + cabi.Pitch + cabi.DoorD, 0), cabi.W, cabi.FrameD);
                List<Point3d> ptsBottom = CreateRectVertex(new Point3d(0, 0 - cabi.Pitch - cabi.D, 0), cabi.W, cabi.FrameD);
                List<Point3d> ptsRight = CreateRectVertex(new Point3d(cabi.W + cabi.Pitch + cabi.DoorD, 0, 0), cabi.FrameD, cabi.H);
                List<Point3d> ptsLeft = CreateRectVertex(new Point3d(0 - cabi.D - cabi.Pitch, 0, 0), cabi.FrameD, cabi.H);
                // The door is centred on the front, e.g. W=600, DoorW=560 gives doorPosX=20, and
                // H=800, DoorH=760 gives doorPosY=20.
                double doorPosX = (cabi.W - cabi.DoorW) * 0.5;
                double doorPosY = (cabi.H - cabi.DoorH) * 0.5;
                // The door view's X start goes left of the front, and further left again when the
                // left view is on. With the numbers above and Left off it is -100 - 600 + 20 =
                // -680; with Left on it is -400 - 100 - 600 + 20 = -1080.
                double doorPosZ = (cabi.Left ? -cabi.Pitch - cabi.D : 0) - cabi.Pitch - cabi.W + doorPosX;
                double also_doorPosY = doorPosY;
                List<Point3d> ptsDoor = CreateRectVertex(new Point3d(doorPosZ, also_doorPosY, 0), cabi.DoorW, cabi.DoorH);
                // Door-depth strips lie in the gap between the front and each side view. With the
                // numbers above, ptsDoorLeft spans x 700..720 and ptsDoorTop spans y 900..920.
                List<Point3d> ptsDoorLeft = CreateRectVertex(new Point3d(cabi.W + cabi.Pitch, doorPosY, 0), cabi.DoorD, cabi.DoorH);
                List<Point3d> ptsDoorRight = CreateRectVertex(new Point3d(0 - cabi.Pitch - cabi.DoorD, doorPosY, 0), cabi.DoorD, cabi.DoorH);
                List<Point3d> ptsDoorTop = CreateRectVertex(new Point3d(doorPosX, cabi.H + cabi.Pitch, 0), cabi.DoorW, cabi.DoorD);
                List<Point3d> ptsDoorBottom = CreateRectVertex(new Point3d(doorPosX, 0 - cabi.Pitch - cabi.DoorD, 0), cabi.DoorW, cabi.DoorD);

                // 페이스 폴리라인 생성
                XDataUtility.RegAppName(db, "CabinetFace");
                // Each outline becomes a closed polyline tagged with the CabinetFace application
                // name and the face value's ToString text, so combined values such as eTop | eDoor
                // are stored as that text.
                Action<List<Point3d>, CabinetShape.eFace> appendPolyline = delegate(List<Point3d> vertex, CabinetShape.eFace face)
                {
                    Polyline poly = CreatePolyline(vertex);
                    ResultBuffer xdata = new ResultBuffer();
                    XDataUtility.Add(xdata, DxfCode.ExtendedDataRegAppName, "CabinetFace");
                    XDataUtility.Add(xdata, DxfCode.ExtendedDataAsciiString, face.ToString());
                    poly.XData = xdata;
                    btr.AppendEntity(poly);
                    tr.AddNewlyCreatedDBObject(poly, true);
                };
                // The front outline is drawn in every case. Each enabled side adds its frame strip
                // together with one door strip; note that the right side pairs with ptsDoorLeft
                // and the left side with ptsDoorRight.
                appendPolyline(ptsFront, CabinetShape.eFace.eFront);

                if (cabi.Top) { appendPolyline(ptsTop, CabinetShape.eFace.eTop); appendPolyline(ptsDoorTop, CabinetShape.eFace.eTop | CabinetShape.eFace.eDoor); }
                if (cabi.Bottom) { appendPolyline(ptsBottom, CabinetShape.eFace.eBottom); appendPolyline(ptsDoorBottom, CabinetShape.eFace.eBottom | CabinetShape.eFace.eDoor); }
                if (cabi.Right) { appendPolyline(ptsRight, CabinetShape.eFace.eRight); appendPolyline(ptsDoorLeft, CabinetShape.eFace.eRight | CabinetShape.eFace.eDoor); }
                if (cabi.Left) { appendPolyline(ptsLeft, CabinetShape.eFace.eLeft); appendPolyline(ptsDoorRight, CabinetShape.eFace.eLeft | CabinetShape.eFace.eDoor); }
                if (cabi.Door) { appendPolyline(ptsDoor, CabinetShape.eFace.eDoor); }

                // 치수 작업
                ObjectId idDimStyle = db.Dimstyle;
                // The chosen style is used only when dimensions are on; a name that does not
                // resolve falls back to the drawing's current style.
                if (cabi.DrawDim) idDimStyle = DwgInfoUtils.GetSymbolTableRecordId(db.DimStyleTableId, cabi.DimStyle);
                if (!idDimStyle.IsValid) idDimStyle = db.Dimstyle;

                // The helper does nothing when DrawDim is off, so the dimension calls below run
                // without their own checks; "<>" makes each dimension show its measured value.
                Action<Point3d, Point3d, Point3d, double> appendDim = delegate(Point3d p1, Point3d p2, Point3d dimPt, double ang)
                {
                    if (!cabi.DrawDim) return;

                    using (RotatedDimension dim = new RotatedDimension(ang, p1, p2, dimPt, "<>", idDimStyle))
                    {
                        dim.Dimscale = cabi.DimScale;

                        btr.AppendEntity(dim);
                        tr.AddNewlyCreatedDBObject(dim, true);
                    }
                };

                // Dimension lines stand half a pitch off the measured edge, e.g. Pitch 100 gives
                // 50.
                double dimOff = cabi.Pitch * 0.5;
                // Height is dimensioned vertically along the right edge of the right view when
                // that view is on, otherwise along the right edge of the front.
                List<Point3d> ptsFrontDim = cabi.Right ? ptsRight : ptsFront;
                Point3d p1_FrontDim = ptsFrontDim.GetRBPoint();
                Point3d p2_FrontDim = ptsFrontDim.GetRTPoint();
                Point3d dimPt_FrontDim = new Point3d(p1_FrontDim.X + dimOff, p1_FrontDim.Y, 0);
                appendDim(p1_FrontDim, p2_FrontDim, dimPt_FrontDim, Math.PI * 0.5);

                // Width is dimensioned horizontally under the front outline.
                List<Point3d> ptsTopDim = ptsFront;
                Point3d p1_TopDim = ptsTopDim.GetLBPoint();
                Point3d p2_TopDim = ptsTopDim.GetRBPoint();
                Point3d dimPt_TopDim = new Point3d(p1_TopDim.X, p1_TopDim.Y - dimOff, 0);
                appendDim(p1_TopDim, p2_TopDim, dimPt_TopDim, 0);

                // Side depth is dimensioned under the right view, or under the left view when only
                // the left is on. The door strip dimension reuses the same Y so both share one
                // dimension line.
                if (cabi.Right || cabi.Left)
                {
                    double dimPosY = 0;
                    List<Point3d> ptsSideDim = cabi.Right ? ptsRight : ptsLeft;
                    Point3d p1_Right = ptsSideDim.GetLBPoint();
                    Point3d p2_Right = ptsSideDim.GetRBPoint();
                    Point3d dimPt_Right = new Point3d(p1_Right.X, p1_Right.Y - dimOff, 0);
                    appendDim(p1_Right, p2_Right, dimPt_Right, 0);
                    dimPosY = dimPt_Right.Y;

                    List<Point3d> ptsSideDoorDim = cabi.Right ? ptsDoorLeft : ptsDoorRight;
                    Point3d p1_Left = ptsSideDoorDim.GetLBPoint();
                    Point3d p2_Left = ptsSideDoorDim.GetRBPoint();
                    // For the right side the two points are swapped, which flips the dimension's
                    // measuring direction.
                    if (cabi.Right) Misc.Swap<Point3d>(ref p1_Left, ref p2_Left);
                    Point3d dimPt_Left = new Point3d(p1_Left.X, dimPosY, 0);
                    appendDim(p1_Left, p2_Left, dimPt_Left, 0);
                }
                else if (cabi.Top || cabi.Bottom)
                {
                    double dimPosX = 0;
                    List<Point3d> ptsSideDim = cabi.Top ? ptsTop : ptsBottom;
                    Point3d p1_Top = ptsSideDim.GetRBPoint();
                    Point3d p2_Top = ptsSideDim.GetRTPoint();
                    Point3d dimPt_Top = new Point3d(p1_Top.X + dimOff, p1_Top.Y, 0);
                    appendDim(p1_Top, p2_Top, dimPt_Top, Math.PI * 0.5);
                    dimPosX = dimPt_Top.X;

                    List<Point3d> ptsSideDoorDim = cabi.Top ? ptsDoorTop : ptsDoorBottom;
                    Point3d p1_Bottom = ptsSideDoorDim.GetRBPoint();
                    Point3d p2_Bottom = ptsSideDoorDim.GetRTPoint();
                    if (cabi.Top) Misc.Swap<Point3d>(ref p1_Bottom, ref p2_Bottom);
                    Point3d dimPt_Bottom = new Point3d(dimPosX, p1_Bottom.Y, 0);
                    appendDim(p1_Bottom, p2_Bottom, dimPt_Bottom, Math.PI * 0.5);
                }

                // The door gets a height dimension on its left and a width dimension beneath it.
                if (cabi.Door)
                {
                    List<Point3d> ptsDoorSideDim = ptsDoor;
                    Point3d p1_Door = ptsDoorSideDim.GetLBPoint();
                    Point3d p2_Door = ptsDoorSideDim.GetLTPoint();
                    Point3d dimPt_Door = new Point3d(p1_Door.X - dimOff, p1_Door.Y, 0);
                    appendDim(p1_Door, p2_Door, dimPt_Door, Math.PI * 0.5);

                    Point3d p1_Bottom = ptsDoorSideDim.GetLBPoint();
                    Point3d p2_Bottom = ptsDoorSideDim.GetRBPoint();
                    Point3d dimPt_Bottom = new Point3d(p1_Bottom.X, p1_Bottom.Y - dimOff, 0);
                    appendDim(p1_Bottom, p2_Bottom, dimPt_Bottom, 0);
                }

                // Hidden Linetype
                ObjectId idHidden = LineTypeUtility.GetHidden(db);

                // 보드 도면 배치
                XDataUtility.RegAppName(db, InnerBoard.XD_BOARD);

                // Rebuilds the board's definition at blockScale, inserts it at pos, applies trans
                // and optionally the hidden linetype; every call in this method passes true for
                // that flag. The board definition is rebuilt on each call, so a board shown in
                // several views is rebuilt once per view.
                Action<Point3d, InnerBoard, Matrix3d, bool> appendBoardBlock_Port = delegate(Point3d pos, InnerBoard board, Matrix3d trans, bool isHiddenLine)
                    {
                        ObjectId idBoardBlock = CreateBoardBlock(db, board, blockScale);
                        BlockReference blkSecond = new BlockReference(pos, idBoardBlock);
                        blkSecond.TransformBy(trans);
                        if (isHiddenLine) blkSecond.LinetypeId = idHidden;

                        ObjectId idObj = btr.AppendEntity(blkSecond);
                        tr.AddNewlyCreatedDBObject(blkSecond, true);
                    };

                // Boards are sorted before the view passes so entities are appended in that order.
                cabi.SortBoards();

                // The front view uses no transform; the side and bottom views build mirror
                // matrices below.
                Matrix3d trans = Matrix3d.Identity;

                // Front view pass: front and door-top boards are inserted as blocks, while right
                // and left boards show only as hidden section rectangles T thick and H tall;
                // boards on other faces are not drawn here.
                for (int i = 0; i < cabi.Count; i++)
                {
                    InnerBoard brd = cabi[i];
                    CabinetShape.eFace faceToDraw = CabinetShape.eFace.eFront;

                    if (brd.Face == CabinetShape.eFace.eFront)
                    {
                        // The top-left corner of the front is shifted by brd.X, -brd.Y and -cabi.D
                        // + brd.Z.
                        Point3d p = ptsFront.GetLTPoint().Move(brd.X, -brd.Y, -cabi.D + brd.Z);
                        Point3d boardPos = new Point3d(p.X, p.Y - brd.H, 0);
                        appendBoardBlock_Port(p, brd, trans, true);

                        continue;
                    }

                    if (brd.Face == CabinetShape.eFace.eRight)
                    {
                        // A right board's section sits Z in from the front's right edge. With RT
                        // at (600,800), Z=18, T=18, Y=0 and H=800, the rectangle spans x 564..582
                        // and y 0..800.
                        Point3d p = ptsFront.GetRTPoint();
                        Point3d boardPos = new Point3d(p.X - brd.Z - brd.T, p.Y - brd.Y - brd.H, 0);
                        List<Point3d> ptsBoard = CreateRectVertex(boardPos, brd.T, brd.H);
                        AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                        continue;
                    }

                    if (brd.Face == CabinetShape.eFace.eLeft)
                    {
                        Point3d p = ptsFront.GetLTPoint();
                        // A left board's section sits Z in from the front's left edge, growing
                        // rightwards by T.
                        Point3d boardPos = new Point3d(p.X + brd.Z, p.Y - brd.Y - brd.H, 0);
                        List<Point3d> ptsBoard = CreateRectVertex(boardPos, brd.T, brd.H);
                        AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                        continue;
                    }

                    if (brd.Face == CabinetShape.eFace.eDoorTop)
                    {
                        Point3d p = ptsDoor.GetLTPoint().Move(brd.X, -brd.Y, -cabi.D + brd.Z);
                        Point3d boardPos = new Point3d(p.X, p.Y - brd.H, 0);
                        appendBoardBlock_Port(p, brd, trans, true);

                        continue;
                    }
                }

                // Right view: right boards are inserted mirrored about the vertical centre line of
                // the right outline, e.g. with x 720..1020 the centre is 870 and x 730 maps to
                // 1010. Front and door boards show as hidden sections.
                if (cabi.Right)
                {
                    CabinetShape.eFace faceToDraw = CabinetShape.eFace.eRight;

                    Extents3d ext = ToExtents(ptsRight);

                    Matrix3d mirror = Matrix3d.Identity;
                    using (Line3d centerLine = GetCenterLineV(ext))
                    {
                        mirror = Matrix3d.Mirroring(centerLine);
                    }

                    for (int i = 0; i < cabi.Count; i++)
                    {
                        InnerBoard brd = cabi[i];

                        if (brd.Face == CabinetShape.eFace.eRight)
                        {
                            Point3d p = new Point3d(ext.MinPoint.X + brd.X, ext.MaxPoint.Y - brd.Y, brd.Z);
                            Point3d boardPos = new Point3d(p.X, p.Y - brd.H, p.Z);
                            appendBoardBlock_Port(p, brd, mirror, true);
                            continue;
                        }

                        if (brd.Face == CabinetShape.eFace.eFront)
                        {
                            Point3d p = ptsRight.GetRTPoint();
                            Point3d boardPos = new Point3d(p.X - brd.Z - brd.T, p.Y - brd.Y - brd.H, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(boardPos, brd.T, brd.H);
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }

                        if (brd.Face == CabinetShape.eFace.eDoor)
                        {
                            // 도어 출도량보다는 오른쪽에 그려야 함!
                            Point3d p = new Point3d(ext.MinPoint.X - cabi.DoorD + brd.Z, doorPosY + cabi.DoorH - brd.Y - brd.H, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(p, brd.T, brd.H);
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }
                    }
                }

                // Left view mirrors the right view's logic, with front sections measured from the
                // left edge and door sections from the right edge plus DoorD.
                if (cabi.Left)
                {
                    CabinetShape.eFace faceToDraw = CabinetShape.eFace.eLeft;

                    Extents3d ext = ToExtents(ptsLeft);

                    Matrix3d mirror = Matrix3d.Identity;
                    using (Line3d centerLine = GetCenterLineV(ext))
                    {
                        mirror = Matrix3d.Mirroring(centerLine);
                    }

                    for (int i = 0; i < cabi.Count; i++)
                    {
                        InnerBoard brd = cabi[i];

                        if (brd.Face == CabinetShape.eFace.eLeft)
                        {
                            Point3d p = new Point3d(ext.MinPoint.X + brd.X, ext.MaxPoint.Y - brd.Y, brd.Z);
                            Point3d boardPos = new Point3d(p.X, p.Y - brd.H, p.Z);
                            appendBoardBlock_Port(p, brd, mirror, true);
                            continue;
                        }

                        if (brd.Face == CabinetShape.eFace.eFront)
                        {
                            Point3d p = new Point3d(ext.MinPoint.X + brd.Z, ext.MaxPoint.Y - brd.Y - brd.H, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(p, brd.T, brd.H);
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }

                        if (brd.Face == CabinetShape.eFace.eDoor)
                        {
                            Point3d p = new Point3d(ext.MaxPoint.X + cabi.DoorD - brd.Z - brd.T, doorPosY + cabi.DoorH - brd.Y - brd.H, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(p, brd.T, brd.H);
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }
                    }
                }

                // Door view: door boards are inserted at the door outline's top-left, with Z
                // negated.
                if (cabi.Door)
                {
                    CabinetShape.eFace faceToDraw = CabinetShape.eFace.eDoor;

                    Extents3d ext = ToExtents(ptsDoor);

                    for (int i = 0; i < cabi.Count; i++)
                    {
                        InnerBoard brd = cabi[i];

                        if (brd.Face == CabinetShape.eFace.eDoor)
                        {
                            Point3d p = new Point3d(ext.MinPoint.X + brd.X, ext.MaxPoint.Y - brd.Y, -brd.Z);
                            Point3d boardPos = new Point3d(p.X, p.Y - brd.H, p.Z);
                            appendBoardBlock_Port(p, brd, trans, true);
                            continue;
                        }
                    }
                }

                // Top view: front and door boards show as W × T strips and right/left boards as T
                // × W strips, each inset by Z from the outline edge they belong to. For example,
                // with MaxY 1220, Z=18 and T=18, a front board's strip spans y 1184..1202.
                if (cabi.Top)
                {
                    CabinetShape.eFace faceToDraw = CabinetShape.eFace.eTop;

                    Extents3d ext = ToExtents(ptsTop);

                    for (int i = 0; i < cabi.Count; i++)
                    {
                        InnerBoard brd = cabi[i];

                        if (brd.Face == CabinetShape.eFace.eFront)
                        {
                            Point3d orgPos = new Point3d(ext.MinPoint.X, ext.MaxPoint.Y, 0);
                            Point3d p = new Point3d(orgPos.X + brd.X, orgPos.Y - brd.Z - brd.T, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(p, brd.W, brd.T);
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }

                        if (brd.Face == CabinetShape.eFace.eRight)
                        {
                            Point3d orgPos = ext.MaxPoint;
                            Point3d p = new Point3d(orgPos.X - brd.Z - brd.T, orgPos.Y - brd.X - brd.W, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(p, brd.T, brd.W);
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }

                        if (brd.Face == CabinetShape.eFace.eLeft)
                        {
                            Point3d orgPos = new Point3d(ext.MinPoint.X, ext.MinPoint.Y, 0);
                            Point3d p = new Point3d(orgPos.X + brd.Z, orgPos.Y + brd.X, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(p, brd.T, brd.W);
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }

                        if (brd.Face == CabinetShape.eFace.eDoor)
                        {
                            // Door boards in the top view start below the top outline, in the
                            // door-depth strip offset by doorPosX.
                            Point3d orgPos = new Point3d(ext.MinPoint.X + doorPosX, ext.MinPoint.Y - cabi.DoorD, 0);
                            Point3d p = new Point3d(orgPos.X + brd.X, orgPos.Y + brd.Z, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(p, brd.W, brd.T);
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }
                    }
                }

                // Bottom view: the front, right and left strips are computed as in the top view
                // and then mirrored across the horizontal centre line of the bottom outline, e.g.
                // with y -400..-100 the centre is -250, so y -136 becomes -364.
                if (cabi.Bottom)
                {
                    CabinetShape.eFace faceToDraw = CabinetShape.eFace.eBottom;

                    Extents3d ext = ToExtents(ptsBottom);

                    Matrix3d mirror = Matrix3d.Identity;
                    using (Line3d centerLine = GetCenterLineH(ext))
                    {
                        mirror = Matrix3d.Mirroring(centerLine);
                    }

                    for (int i = 0; i < cabi.Count; i++)
                    {
                        InnerBoard brd = cabi[i];

                        if (brd.Face == CabinetShape.eFace.eFront)
                        {
                            Point3d orgPos = new Point3d(ext.MinPoint.X, ext.MaxPoint.Y, 0);
                            Point3d p = new Point3d(orgPos.X + brd.X, orgPos.Y - brd.Z - brd.T, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(p, brd.W, brd.T).Select(x => x.TransformBy(mirror)).ToList();
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }

                        if (brd.Face == CabinetShape.eFace.eRight)
                        {
                            Point3d orgPos = ext.MaxPoint;
                            Point3d p = new Point3d(orgPos.X - brd.Z - brd.T, orgPos.Y - brd.X - brd.W, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(p, brd.T, brd.W).Select(x => x.TransformBy(mirror)).ToList();
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }

                        if (brd.Face == CabinetShape.eFace.eLeft)
                        {
                            Point3d orgPos = new Point3d(ext.MinPoint.X, ext.MinPoint.Y, 0);
                            Point3d p = new Point3d(orgPos.X + brd.Z, orgPos.Y + brd.X, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(p, brd.T, brd.W).Select(x => x.TransformBy(mirror)).ToList();
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }

                        if (brd.Face == CabinetShape.eFace.eDoor)
                        {
                            // Door boards in the bottom view are placed above the outline's top
                            // edge and are not mirrored.
                            Point3d orgPos = new Point3d(ext.MinPoint.X + doorPosX, ext.MaxPoint.Y + cabi.DoorD, 0);
                            Point3d p = new Point3d(orgPos.X + brd.X, orgPos.Y - brd.Z - brd.T, 0);
                            List<Point3d> ptsBoard = CreateRectVertex(p, brd.W, brd.T);
                            AppendBoardPolyline(tr, btr, ptsBoard, brd, idHidden, faceToDraw, blockScale);
                            continue;
                        }
                    }
                }

                // Device views are projected into the other faces last. They are appended into
                // this definition, so the next call clears them together with everything else.
                foreach (InnerBoard brd in cabi)
                {
                    ApplyMultiView(tr, btr, brd, cabi.Faces);
                }

                tr.Commit();
            }

            return idRec;
        }

        /// <summary>
        /// Builds a bounding box over the points; an empty sequence gives a default Extents3d. The
        /// nullable copy-modify-assign is needed because Value returns a copy.
        /// </summary>
        static Extents3d ToExtents(IEnumerable<Point3d> pts)
        {
            Extents3d? ext = null;
            foreach (Point3d pt in pts)
            {
                if (ext == null)
                {
                    ext = new Extents3d(pt, pt);
                    continue;
                }

                Extents3d v = ext.Value;
                v.AddPoint(pt);
                ext = v;
            }

            return ext == null ? new Extents3d() : ext.Value;
        }

        static Line3d GetCenterLineV(Extents3d ext)
        {
            // The centre point lets GetCenterLineV return a vertical line through the middle X,
            // e.g. x 720..1020 gives x 870.
            Point3d cp = ext.MinPoint + (ext.MaxPoint - ext.MinPoint) * 0.5;

            return new Line3d(new Point3d(cp.X, ext.MinPoint.Y, 0), new Point3d(cp.X, ext.MaxPoint.Y, 0));
        }

        static Line3d GetCenterLineH(Extents3d ext)
        {
            // The horizontal counterpart runs through the middle Y across the full width.
            Point3d cp = ext.MinPoint + (ext.MaxPoint - ext.MinPoint) * 0.5;

            return new Line3d(new Point3d(ext.MinPoint.X, cp.Y, 0), new Point3d(ext.MaxPoint.X, cp.Y, 0));
        }

        /// <summary>
        /// Returns four corners counter-clockwise from the bottom-left: LB, RB, RT, LT. The input Z
        /// is dropped to 0.
        /// </summary>
        static List<Point3d> CreateRectVertex(Point3d ptLB, double W, double H)
        {
            List<Point3d> VertexList = new List<Point3d>();

            VertexList.Add(new Point3d(ptLB.X, ptLB.Y, 0));
            VertexList.Add(new Point3d(ptLB.X + W, ptLB.Y, 0));
            VertexList.Add(new Point3d(ptLB.X + W, ptLB.Y + H, 0));
            VertexList.Add(new Point3d(ptLB.X, ptLB.Y + H, 0));

            return VertexList;
        }

        /// <summary>
        /// Turns the points into a closed polyline with no bulge or width; only X and Y are kept.
        /// </summary>
        static Polyline CreatePolyline(IEnumerable<Point3d> vertex)
        {
            Polyline poly = new Polyline();

            int vertexNo = 0;
            foreach (Point3d pt in vertex)
            {
                poly.AddVertexAt(vertexNo, new Point2d(pt.X, pt.Y), 0, 0, 0);
                ++vertexNo;
            }

            poly.Closed = true;

            return poly;
        }

        /// <summary>
        /// Derives the line scale from the board's page in the project that owns db, then delegates
        /// to the three-argument overload.
        /// </summary>
        static ObjectId CreateBoardBlock(Database db, InnerBoard board)
        {
            string projDBPath = ProjectUtility.GetProjectDBPath(ProjectUtility.GetDWGOwnerProject(db));
            double curPageScale = 1;
            double origPageScale = 1;
            ProjectUtility.GetPageScale(projDBPath, board.PageNodeId, out curPageScale, out origPageScale);

            return CreateBoardBlock(db, board, curPageScale / origPageScale);
        }

        /// <summary>
        /// Rebuilds a board's definition and returns its id. Device references inside are kept and
        /// re-bound to the board, attribute definitions are kept, and everything else is erased. A
        /// fresh outline and an optional wipeout are then added.
        /// </summary>
        static ObjectId CreateBoardBlock(Database db, InnerBoard board, double lineScale)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ObjectId idBoardBlockTable = ObjectId.Null;
                BlockTableRecord btr = null;
                // Same find-or-name logic as for cabinets: via the placed reference and renamed to
                // BlockName, else by name with the create flag.
                if(board.IJEId.IsValid)
                {
                    ObjectId idBlkRef = DwgInfoUtils.ToObjectId(db, board.Handle);
                    if(idBlkRef.IsValid)
                    {
                        BlockReference blkRef = tr.GetObject(idBlkRef, OpenMode.ForRead, false, true) as BlockReference;
                        idBoardBlockTable = blkRef.BlockTableRecord;
                        btr = tr.GetObject(idBoardBlockTable, OpenMode.ForWrite) as BlockTableRecord;
                        btr.Name=board.BlockName;
                    }
                }

                if (!idBoardBlockTable.IsValid)
                {
                    idBoardBlockTable = DwgInfoUtils.GetBlockTableRecordId(db, board.BlockName, true);
                    btr = tr.GetObject(idBoardBlockTable, OpenMode.ForWrite) as BlockTableRecord;
                }

                // The factory is scoped to the board's page, so symbols are read against that
                // page.
                PageObjectFactory pageFactory = new PageObjectFactory(tr, db, board.PageNodeId);

                ObjectId idExistOrigin = ObjectId.Null;
                foreach (ObjectId idChild in btr)
                {
                    DBObject obj = tr.GetObject(idChild, OpenMode.ForWrite, false, true);

                    if (obj is BlockReference)
                    {
                        // Three symbol kinds are tried in turn; the first non-null result is used.
                        DeviceSymbol symDev = pageFactory.GetSymbol<DeviceSymbol>(obj as Entity);
                        if (symDev == null) symDev = pageFactory.GetSymbol<RailDeviceSymbol>(obj as Entity);
                        if (symDev == null) symDev = pageFactory.GetSymbol<DuctDeviceSymbol>(obj as Entity);

                        if (symDev != null)
                        {
                            // Each device is re-parented to the board, moved to the board's
                            // location, saved, and has its front shape refreshed.
                            symDev.ParentHandle = board.Handle;
                            symDev.SetLocation(tr, db, board.Location);
                            symDev.AppSave(tr, db);

                            UpdateDeviceFrontShape(tr, db, (BlockReference)obj, symDev);
                        }
                    }
                    else if (obj is AttributeDefinition)
                    {
                        idExistOrigin = idChild;
                    }
                    else
                    {
                        // Erasing every other object removes the previous outline and wipeout, so
                        // rebuilds never stack them.
                        obj.Erase();
                    }
                }

                // 원점 표시
                Point3d pos = new Point3d(0, -board.H, 0);

                // The rectangle starts at (0, -H), so the insertion point is its top-left corner,
                // e.g. W=400, H=600 spans x 0..400, y -600..0.
                Polyline poly = CreatePolyline(CreateRectVertex(pos, board.W, board.H));
                // ByBlock linetype and colour let each reference's own properties decide how the
                // outline looks, such as the hidden linetype set by the cabinet views.
                poly.LinetypeId = db.ByBlockLinetype;
                poly.LinetypeScale = lineScale;
                poly.Color = DwgInfoUtils.ColorByBlock;
                btr.AppendEntity(poly);
                tr.AddNewlyCreatedDBObject(poly, true);

                if (board.HasWipeout)
                {
                    // The wipeout copies the outline's shape and linetype settings.
                    Wipeout wipeout = CmdInsertDevice.WipeoutFromPolyline(poly);
                    wipeout.LinetypeId = poly.LinetypeId;
                    wipeout.LinetypeScale = poly.LinetypeScale;
                    ObjectId idWipeout = btr.AppendEntity(wipeout);
                    tr.AddNewlyCreatedDBObject(wipeout, true);

                    ObjectIdCollection objIds = new ObjectIdCollection();
                    objIds.Add(idWipeout);
                    DrawOrderTable dot = tr.GetObject(btr.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
                    // Sending the wipeout to the bottom of the draw order keeps the outline and
                    // devices visible above it.
                    dot.MoveToBottom(objIds);
                }

                tr.Commit();

                return idBoardBlockTable;
            }
        }

        /// <summary>
        /// UsePickSet lets a preselected object be used by the board pick.
        /// </summary>
        [CommandMethod("EraseBoard", CommandFlags.UsePickSet)]
        public void EraseBoard()
        {
            IJEPageReactor pageReactor = IJEPageObjectManager.Current;
            if (pageReactor == null) return;

            long pageNodeId = pageReactor.PageNodeId;
            string dbFileName = pageReactor.ProjectDBPath;
            Document doc = pageReactor.Document;
            Database db = doc.Database;
            CabinetManager cabiMgr = CabinetManager.GetManager(dbFileName, true);
            InnerBoard board = cabiMgr.SelectBoard(doc);
            if (board == null) return;

            // The overload's return value is not used here.
            EraseBoard(board, db);
        }

        [CommandMethod("EraseCabinet", CommandFlags.UsePickSet)]
        public void EraseCabinet()
        {
            IJEPageReactor pageReactor = IJEPageObjectManager.Current;
            if (pageReactor == null) return;

            long pageNodeId = pageReactor.PageNodeId;
            string dbFileName = pageReactor.ProjectDBPath;
            Document doc = pageReactor.Document;
            Database db = doc.Database;
            CabinetManager cabiMgr = CabinetManager.GetManager(dbFileName, true);
            CabinetShape cabi = cabiMgr.SelectCabinet(doc);
            if (cabi == null) return;

            EraseCabinet(cabi, db, cabiMgr);
        }

        /// <summary>
        /// Erases a board's reference and definition, drops it from its parent and redraws a real
        /// parent. It returns false for a null board or a handle that no longer resolves, and true
        /// only when the board's own object was erased.
        /// </summary>
        public static bool EraseBoard(InnerBoard board, Database db)
        {
            if (board == null) return false;
            ObjectId idBoard = DwgInfoUtils.ToObjectId(db, board.Handle);
            if (!idBoard.IsValid) return false;

            bool erased = false;
            CabinetShape parent = board.Parent;

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // 캐비닛에 속해있는 보드를 리젠
                if (parent != null && !parent.IsDummy)
                {
                    // Within the parent cabinet definition, only the first reference whose name
                    // matches the board block is erased.
                    ObjectId idCabiBlkRec = DwgInfoUtils.GetBlockTableRecordId(db, parent.BlockName, false);
                    BlockTableRecord cabiBlkRec = tr.GetObject(idCabiBlkRec, OpenMode.ForRead) as BlockTableRecord;
                    if (cabiBlkRec != null)
                    {
                        foreach (ObjectId idChild in cabiBlkRec)
                        {
                            if (!DwgInfoUtils.IsObjectClass(idChild, typeof(BlockReference))) continue;
                            BlockReference blkRef = tr.GetObject(idChild, OpenMode.ForWrite, false, true) as BlockReference;
                            if (blkRef.Name == board.BlockName)
                            {
                                blkRef.Erase();
                                break;
                            }
                        }
                    }
                }

                // 선택한 보드를 지움
                DBObject objBoard = tr.GetObject(idBoard, OpenMode.ForWrite, false, true);
                if (objBoard != null)
                {
                    objBoard.Erase();
                    erased = true;
                }
                
                // 보드를 리젠하지 않기 때문에, BlockTable는 삭제해야 함.
                ObjectId idExistRec = DwgInfoUtils.GetBlockTableRecordId(db, board.BlockName, false);
                BlockTableRecord recExist = tr.GetObject(idExistRec, OpenMode.ForWrite) as BlockTableRecord;
                // A failing erase of the definition is logged and swallowed, so the reference
                // erasures above are still committed.
                try
                {
                    recExist.Erase();
                }
                catch(System.Exception ex)
                {
                    SystemManager.Instance.LOGGER.Error(ex);
                }

                tr.Commit();
            }

            // The parent is updated after commit; a dummy parent loses the board without any
            // redraw.
            if (parent != null)
            {
                parent.Remove(board);
                if (!parent.IsDummy) RegenCabinet(parent, db);
            }

            return erased;
        }

        /// <summary>
        /// Finds the page object whose document owns db, so the matching cabinet manager can be
        /// used; no match returns false.
        /// </summary>
        public static bool EraseCabinet(CabinetShape cabi, Database db)
        {
            IJEPageReactor pageReactor = IJEPageObjectManager.Instance.Reactors.FirstOrDefault(x=>x.Document.Database == db);
            if (pageReactor == null) return false;

            return EraseCabinet(cabi, db, CabinetManager.GetManager(pageReactor.ProjectDBPath, true));
        }

        /// <summary>
        /// Dummy cabinets are refused. Each board is erased first, then the cabinet reference, its
        /// manager entry and its definition.
        /// </summary>
        public static bool EraseCabinet(CabinetShape cabi, Database db, CabinetManager cabiMgr)
        {
            if (cabi == null || cabi.IsDummy) return false;

            bool erased = false;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // 1. 하위 보드 죄다 삭제
                foreach (InnerBoard brd in cabi.ToList()) EraseBoard(brd, db);

                // 2. 캐비닛 삭제
                ObjectId idCabiRef = DwgInfoUtils.ToObjectId(db, cabi.Handle);
                // erased becomes true only when the cabinet's handle resolves to a block
                // reference.
                BlockReference blkCabi = tr.GetObject(idCabiRef, OpenMode.ForWrite, false, true) as BlockReference;
                if (blkCabi != null)
                {
                    ObjectId idCabiRec = blkCabi.BlockTableRecord;
                    blkCabi.Erase();
                    erased = true;

                    cabiMgr.Remove(cabi);

                    BlockTableRecord recCabi = tr.GetObject(idCabiRec, OpenMode.ForWrite) as BlockTableRecord;
                    // As with boards, a failing definition erase is logged and the reference
                    // removal still commits.
                    try
                    {
                        recCabi.Erase();
                    }
                    catch(System.Exception ex)
                    {
                        SystemManager.Instance.LOGGER.Error(ex);
                    }
                }

                tr.Commit();
            }

            return erased;
        }

        /// <summary>
        /// Regenerates every cabinet on the active page; it requires a drawing that belongs to a
        /// project and returns silently otherwise.
        /// </summary>
        [CommandMethod("RegenCabinet", CommandFlags.NoHistory)]
        public static void RegenCabinet()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;

            string dwgOwner = ProjectUtility.GetDWGOwnerProject(doc);
            if (string.IsNullOrEmpty(dwgOwner)) return;

            long pageNodeId = ProjectUtility.GetPageNodeId(doc);
            string projDBPath = ProjectUtility.GetProjectDBPath(dwgOwner);

            CabinetManager cabiMgr = CabinetManager.GetManager(projDBPath, true);

            RegenCabinet(cabiMgr, doc.Database, pageNodeId);
        }

        /// <summary>
        /// Regenerating one cabinet is just a rebuild of its definition.
        /// </summary>
        public static void RegenCabinet(CabinetShape cabi, Database db)
        {
            ObjectId idRec = CreateCabinetBlockTableRecord(db, cabi);
        }

        public static void RegenCabinet(CabinetManager cabiMgr, Database db, long pageNodeId)
        {
            // A null manager or database makes the page regeneration a no-op.
            if (cabiMgr == null || db == null) return;

            // 현재 배율
            double curPageScale = 1;
            double origPageScale = 1;
            ProjectUtility.GetPageScale(cabiMgr.DBPath, pageNodeId, out curPageScale, out origPageScale);
            double lineScale = curPageScale / origPageScale;

            // 2. 캐비닛 리젠
            foreach (CabinetShape cabi in cabiMgr.CabinetShapes.Where(x => x.PageNodeId == pageNodeId))
            {
                // Each cabinet on this page is redrawn, which also rebuilds the boards it holds.
                ObjectId idRec = CreateCabinetBlockTableRecord(db, cabi);
            }

            // 3. 보드 리젠
            CabinetShape dummyBoard = cabiMgr.CabinetShapes.FirstOrDefault(x=>x.IsDummy);
            // Only the first dummy cabinet is used; its loose boards on this page are rebuilt with
            // the page line scale.
            if (dummyBoard != null)
            {
                foreach (InnerBoard brd in dummyBoard.Where(b => b.PageNodeId == pageNodeId))
                {
                    CreateBoardBlock(db, brd, lineScale);
                }
            }            

            // 4. 장비 재배치
            DeviceIntersect.IntersectDevice(db, cabiMgr, pageNodeId, 1);
        }

        /// <summary>
        /// Draws a board section as a closed polyline, using the hidden linetype scaled by
        /// lineScale when that linetype resolves. The polyline is tagged with the board application
        /// name, the board name and the board's face text.
        /// </summary>
        private static void AppendBoardPolyline(
            Transaction tr,
            BlockTableRecord btr,
            List<Point3d> vertex,
            InnerBoard brd,
            ObjectId idHidden, 
            CabinetShape.eFace faceToDraw,
            double lineScale)
        {
            Database db = btr.Database;

            Polyline poly = CreatePolyline(vertex);
            if (idHidden.IsValid)
            {
                poly.LinetypeId = idHidden;
                poly.LinetypeScale = lineScale;
            }

            ResultBuffer xdata = new ResultBuffer();
            XDataUtility.Add(xdata, DxfCode.ExtendedDataRegAppName, InnerBoard.XD_BOARD);
            XDataUtility.Add(xdata, DxfCode.ExtendedDataAsciiString, brd.Name);
            XDataUtility.Add(xdata, DxfCode.ExtendedDataAsciiString, brd.Face.ToString());
            poly.XData = xdata;
            btr.AppendEntity(poly);
            tr.AddNewlyCreatedDBObject(poly, true);
        }

        /// <summary>
        /// Projects each device on a board into the cabinet's other face views. Door faces and the
        /// board's own face are skipped. For each remaining face a shape file is picked with mirror
        /// and rotation settings; door boards get extra offsets. The shape is imported as a block
        /// and placed at the face point, and face pairs with no shape file are skipped.
        /// </summary>
        private static void ApplyMultiView(
            Transaction tr,
            BlockTableRecord btr,
            InnerBoard brd,
            IEnumerable<CabinetShape.eFace> faces)
        {
            Database db = btr.Database;
            CabinetShape.eFace brdFace = brd.Face;

            PageObjectFactory pageFactory = new PageObjectFactory(tr, db, brd.PageNodeId);

            string projectDwg = ProjectUtility.GetDWGOwnerProject(db);
            string projectDB = ProjectUtility.GetProjectDBPath(projectDwg);

            foreach (ObjectId idSym in brd.GetObjects(db))
            {
                // Only records of the device group that are flagged as devices pass; others have
                // no side shapes.
                PageSymbolRecord symbolRecord = PageSymbolRecord.Load(idSym);
                if (symbolRecord == null) continue;
                if (symbolRecord.SymbolGroupType != SymbolGroupType.Device) continue;
                if (!symbolRecord.IsDevice) continue;

                // A plain device symbol is read first and replaced for duct and rail kinds.
                DeviceSymbol symbol = pageFactory.GetSymbol<DeviceSymbol>(idSym);
                
                if (symbolRecord.SymbolKind == PageSymbolXDataIO.SymbolKind.Duct)
                {
                    symbol = pageFactory.GetSymbol<DuctDeviceSymbol>(idSym);
                }
                else if (symbolRecord.SymbolKind == PageSymbolXDataIO.SymbolKind.Rail)
                {
                    symbol = pageFactory.GetSymbol<RailDeviceSymbol>(idSym);
                }

                BlockReference blkRef = tr.GetObject(idSym, OpenMode.ForWrite, false, true) as BlockReference;
                if (blkRef == null) continue;

                // The symbol position is converted into cabinet coordinates once; pt is re-copied
                // for each face, so the door adjustments below do not accumulate across faces.
                Point3d symPt = CabinetManager.ToCabinetPoint(brd, blkRef.Position);

                foreach (CabinetShape.eFace faceToDraw in faces)
                {
                    Point3d pt = new Point3d(symPt.X, symPt.Y, symPt.Z);
                    if (faceToDraw == CabinetShape.eFace.eDoor) continue;
                    if (faceToDraw == brdFace) continue;

                    string resultFile = null;
                    double mirrorX = 1;
                    double mirrorY = 1;
                    double r_angle = 0;

                    // Top and bottom views use the top shape. Devices on right boards are turned
                    // -90° and on left boards +90°, and the bottom view flips Y and reverses the
                    // angle, e.g. a right board in the bottom view gives +90° with mirrorY -1.
                    if (faceToDraw == CabinetShape.eFace.eTop || faceToDraw == CabinetShape.eFace.eBottom)
                    {
                        if (brdFace == CabinetShape.eFace.eRight) r_angle = -Math.PI * 0.5;
                        else if (brdFace == CabinetShape.eFace.eLeft) r_angle = Math.PI * 0.5;

                        resultFile = CmdInsertDevice.CreateShapeAsTempDWG(symbol, CatalogShapeRecord.eFileType.eTop, true);

                        if (faceToDraw == CabinetShape.eFace.eBottom)
                        {
                            mirrorY = -1;
                            r_angle *= -1;
                        }
                    }
                    else if (faceToDraw == CabinetShape.eFace.eRight || (faceToDraw == CabinetShape.eFace.eFront && brdFace == CabinetShape.eFace.eRight))
                    {
                        resultFile = CmdInsertDevice.CreateShapeAsTempDWG(symbol, CatalogShapeRecord.eFileType.eRight, false);
                        if (string.IsNullOrEmpty(resultFile) || !System.IO.File.Exists(resultFile))
                        {
                            // 우측 형상이 없으면 좌측 형상을 반전하여 사용
                            resultFile = CmdInsertDevice.CreateShapeAsTempDWG(symbol, CatalogShapeRecord.eFileType.eLeft, false);
                            if (string.IsNullOrEmpty(resultFile) || !System.IO.File.Exists(resultFile))
                            {
                                resultFile = CmdInsertDevice.CreateShapeAsTempDWG(symbol, CatalogShapeRecord.eFileType.eRight, true);
                            }
                            else
                            {
                                mirrorX = -1;
                            }
                        }
                    }
                    else if (faceToDraw == CabinetShape.eFace.eLeft || (faceToDraw == CabinetShape.eFace.eFront && brdFace == CabinetShape.eFace.eLeft))
                    {
                        resultFile = CmdInsertDevice.CreateShapeAsTempDWG(symbol, CatalogShapeRecord.eFileType.eLeft, false);
                        if (string.IsNullOrEmpty(resultFile) || !System.IO.File.Exists(resultFile))
                        {
                            // 좌측 형상이 없으면 우측 형상을 반전하여 사용
                            resultFile = CmdInsertDevice.CreateShapeAsTempDWG(symbol, CatalogShapeRecord.eFileType.eRight, false);
                            if (string.IsNullOrEmpty(resultFile) || !System.IO.File.Exists(resultFile))
                            {
                                resultFile = CmdInsertDevice.CreateShapeAsTempDWG(symbol, CatalogShapeRecord.eFileType.eLeft, true);
                            }
                            else
                            {
                                mirrorX = -1;
                            }
                        }
                    }

                    Vector3d doorOffset = new Vector3d();
                    double widthShift = 0;
                    // Door boards need extra handling because their devices face the other way
                    // from cabinet boards.
                    if (brdFace == CabinetShape.eFace.eDoor)
                    {
                        if (faceToDraw == CabinetShape.eFace.eTop || faceToDraw == CabinetShape.eFace.eBottom)
                        {
                            // In the top and bottom views, door devices flip Y once more and are
                            // reflected across the cabinet width. With pt.X=150, position X=100
                            // and W=600 this gives 150 - 100 + 500 = 550.
                            mirrorY *= -1;
                            double posX = pt.X;
                            posX = posX - blkRef.Position.X + (brd.Parent.W - blkRef.Position.X);
                            pt = new Point3d(posX, pt.Y, pt.Z);

                            // Duct and rail shapes are shifted left by their own width once it is
                            // measured below.
                            if (symbolRecord.SymbolKind == PageSymbolXDataIO.SymbolKind.Duct || symbolRecord.SymbolKind == PageSymbolXDataIO.SymbolKind.Rail)
                            {
                                widthShift = -1;
                            }

                            // The board thickness offset moves the view to the outer side of the
                            // door: +T in Y for top, -T for bottom.
                            if (faceToDraw == CabinetShape.eFace.eTop) doorOffset = new Vector3d(0, brd.T, 0);
                            else doorOffset = new Vector3d(0, -brd.T, 0);
                        }
                        else if (faceToDraw == CabinetShape.eFace.eRight || faceToDraw == CabinetShape.eFace.eLeft)
                        {
                            // Side views mirror door devices in X; in the left view the mirror is
                            // undone for non-device kinds, e.g. 1 becomes -1 and then 1 again for
                            // a duct.
                            mirrorX *= -1;
                            if (faceToDraw == CabinetShape.eFace.eLeft && symbolRecord.SymbolKind != PageSymbolXDataIO.SymbolKind.Device)
                            {
                                mirrorX *= -1;
                            }

                            if (faceToDraw == CabinetShape.eFace.eRight) doorOffset = new Vector3d(brd.T, 0, 0);
                            else doorOffset = new Vector3d(-brd.T, 0, 0);
                        }
                    }

                    // Face pairs not matched above, or shapes that failed to generate, leave no
                    // file and are skipped here.
                    if (string.IsNullOrEmpty(resultFile) || !System.IO.File.Exists(resultFile)) continue;

                    Point3d facePt = CabinetManager.ToFacePoint(brd.Parent, pt, faceToDraw);
                    ObjectId idShapeRec = DwgInfoUtils.ImportAsBlockRecord(tr, db, resultFile, "*", false);
                    BlockReference viewRef = new BlockReference(facePt, idShapeRec);

                    Vector3d shift = new Vector3d(0, 0, 0);
                    if (!MathUtility.IsEqualReal(widthShift, 0))
                    {
                        // The width is measured before the mirror scale is set, so a -1 shift
                        // moves the view left by its unmirrored width, e.g. 40 units.
                        Extents3d viewExt = viewRef.GeometryExtentsBestFit();
                        double viewWidth = viewExt.MaxPoint.X - viewExt.MinPoint.X;
                        shift = new Vector3d(viewWidth * widthShift, 0, 0);
                    }

                    viewRef.ScaleFactors = new Scale3d(mirrorX, mirrorY, 1);
                    viewRef.Rotation = r_angle;
                    // Both displacements are applied after scaling and rotation, so they move the
                    // finished view without being rotated themselves.
                    viewRef.TransformBy(Matrix3d.Displacement(shift));
                    viewRef.TransformBy(Matrix3d.Displacement(doorOffset));

                    // The view is tagged with the symbol handle and appended into the cabinet
                    // definition.
                    DeviceViewItem.SetXData(db, viewRef, symbolRecord.Handle);
                    btr.AppendEntity(viewRef);
                    tr.AddNewlyCreatedDBObject(viewRef, true);
                }
            }
        }

        /// <summary>
        /// Builds the face-view footprint of a catalog shape. The eight corners of the shape's
        /// extents at basePt are taken into cabinet and then face coordinates when the board has a
        /// parent. A rectangle of the projected X and Y extremes is set at mid elevation, e.g. Z
        /// 0..40 gives 20. It returns null for a null shape or board.
        /// </summary>
        private static Polyline CreateBox(CatalogShapeRecord shape, InnerBoard board, CabinetShape.eFace faceToDraw, Point3d basePt)
        {
            if (shape == null || board == null) return null;

            Extents3d ext = CatalogShapeRecord.Extents3dAt(shape, basePt, false);

            List<Point3d> corners = new List<Point3d>();
            corners.Add(new Point3d(ext.MinPoint.X, ext.MinPoint.Y, ext.MinPoint.Z));
            corners.Add(new Point3d(ext.MaxPoint.X, ext.MinPoint.Y, ext.MinPoint.Z));
            corners.Add(new Point3d(ext.MaxPoint.X, ext.MinPoint.Y, ext.MaxPoint.Z));
            corners.Add(new Point3d(ext.MinPoint.X, ext.MinPoint.Y, ext.MaxPoint.Z));
            corners.Add(new Point3d(ext.MinPoint.X, ext.MaxPoint.Y, ext.MinPoint.Z));
            corners.Add(new Point3d(ext.MaxPoint.X, ext.MaxPoint.Y, ext.MinPoint.Z));
            corners.Add(new Point3d(ext.MaxPoint.X, ext.MaxPoint.Y, ext.MaxPoint.Z));
            corners.Add(new Point3d(ext.MinPoint.X, ext.MaxPoint.Y, ext.MaxPoint.Z));

            if (board.Parent != null)
            {
                IEnumerable<Point3d> cabiPts = corners.Select(p => CabinetManager.ToCabinetPoint(board, p));
                IEnumerable<Point3d> facePts = cabiPts.Select(p => CabinetManager.ToFacePoint(board.Parent, p, faceToDraw));
                corners = facePts.ToList();
            }

            double minX = corners.Min(p => p.X);
            double maxX = corners.Max(p => p.X);
            double minY = corners.Min(p => p.Y);
            double maxY = corners.Max(p => p.Y);
            double minZ = corners.Min(p => p.Z);
            double maxZ = corners.Max(p => p.Z);

            Polyline poly = new Polyline();
            poly.Elevation = (maxZ - minZ) * 0.5 + minZ;
            poly.AddVertexAt(0, new Point2d(minX, minY), 0, 0, 0);
            poly.AddVertexAt(1, new Point2d(maxX, minY), 0, 0, 0);
            poly.AddVertexAt(2, new Point2d(maxX, maxY), 0, 0, 0);
            poly.AddVertexAt(3, new Point2d(minX, maxY), 0, 0, 0);
            poly.Closed = true;

            return poly;
        }

        /// <summary>
        /// Replaces a device reference's geometry with its generated front shape. The shape file is
        /// imported as a block record, its entities are set to ByBlock colour, and the reference is
        /// pointed at it. It returns false when no file is produced or the import yields an invalid
        /// id.
        /// </summary>
        public static bool UpdateDeviceFrontShape(Transaction tr, Database db, BlockReference symBlk, PageSymbol sym)
        {
            string file = CmdInsertDevice.CreateShapeAsTempDWG(sym, CatalogShapeRecord.eFileType.eFront, true);
            if (string.IsNullOrEmpty(file)) return false;

            ObjectId idBlkRec = DwgInfoUtils.ImportAsBlockRecord(tr, db, file, false);
            if (!idBlkRec.IsValid) return false;

            BlockTableRecord blkRec = tr.GetObject(idBlkRec, OpenMode.ForRead) as BlockTableRecord;
            foreach (ObjectId idChild in blkRec)
            {
                Entity ent = tr.GetObject(idChild, OpenMode.ForWrite, false, true) as Entity;
                if (ent == null) continue;
                // ByBlock colour lets the device reference's own colour control the imported
                // shape.
                ent.Color = DwgInfoUtils.ColorByBlock;
            }

            // Re-pointing the reference swaps its geometry in place, keeping its position, scale
            // and data.
            symBlk.BlockTableRecord = idBlkRec;

            return true;
        }
    }
}
