/*
 * Finds control symbols whose catalog shapes overlap each other, stick out of the cabinet or touch
 * another board, or whose insertion point lies off their board, and either colors them in the
 * drawing or reports them as check results. Each device is wrapped in a DeviceShape that turns its
 * catalog or option shapes into an axis-aligned box in cabinet coordinates and caches that box for
 * the repeated pairwise tests. The drawing entry points open a DWG page and, inside one
 * transaction, run IntersectDeviceOfCabinet per cabinet and IntersectDeviceOfBoard per board of
 * the dummy cabinet, recoloring symbols, view items and overlapping boards. CheckDeviceIntersect
 * runs the same tests from symbol records instead of the drawing and builds error rows with
 * addresses.
 */
using EVNETO.Catalog;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.IJEApp;
using EVNETO.Reactor;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using EVNETO.Common;
using EVNETO.Common.SQLite;

namespace EVNETO.Cabinet
{
    public class DeviceIntersect
    {
        /// <summary>
        /// Pairs one symbol with its board and catalog geometry. ViewItems collects the entities in
        /// the cabinet block that show the same device, so they can be recolored along with the
        /// symbol.
        /// </summary>
        private class DeviceShape
        {
            /// <summary>
            /// Holds the result of the shape-based path in GetExtentsInCabinet. It is computed on
            /// the first call and then reused, so later changes to Position, Board or the shapes
            /// are not reflected.
            /// </summary>
            private Extents3d? _extInCabinet;
            public InnerBoard Board { get; set; }
            public Point3d Position { get; set; }
            public PageSymbolRecord Symbol { get; set; }//制御記号
            public CatalogShapeRecord Shape { get; set; }//カタログ記号
            public List<CatalogShapeRecord> OptionShapes { get; } = new List<CatalogShapeRecord>();
            public List<ObjectId> ViewItems { get; } = new List<ObjectId>();

            public Extents3d? GetExtentsInCabinet()
            {
                // Because && binds tighter than ||, this reads as (no main shape and no option
                // shapes) or no board. In that case there is nothing to size from, so only a duct
                // symbol gets extents, taken from its resizable bound. This path is recomputed on
                // every call rather than cached.
                if (Shape == null && !OptionShapes.Any() || Board == null)
                {
                    if (Symbol.SymbolKind == PageSymbolXDataIO.SymbolKind.Duct)//フレームのダクトのボリュームが0の面が有る為
                    {
                        var bound = Symbol.GetResizableSymbolBound();

                        if (bound == null) return null;

                        // The bound is lifted by the board thickness T along Z so it sits on the
                        // board face, matching the Z used for catalog shapes below.
                        var matd = Matrix3d.Displacement(Vector3d.ZAxis * Board.T);

                        var boundExt = bound.Value;
                        boundExt.TransformBy(matd);

                        return TransformToCabinetExt(boundExt, Board);
                    }
                    return null;
                }

                if (_extInCabinet != null) return _extInCabinet;

                // Z is replaced by the board thickness, so the Z stored in Position has no effect
                // on the extents.
                _extInCabinet = GetExtentsInCabinet(this, new Point3d(Position.X, Position.Y, Board.T), Board);

                return _extInCabinet;
            }

            /// <summary>
            /// Builds the device box in board coordinates and then maps it into cabinet
            /// coordinates. Option shapes that have a size take priority and are merged into one
            /// box. The main shape is used only when no option shape has a size; with neither, the
            /// box stays a default Extents3d.
            /// </summary>
            private Extents3d GetExtentsInCabinet(DeviceShape device, Point3d pt, InnerBoard board)
            {
                Extents3d ext = new Extents3d();
                var isDoor = board.Face == CabinetShape.eFace.eDoor;
                var opShapes = OptionShapes.Where(x => x.HasSize);
                if (opShapes.Any())
                {
                    var exts = opShapes.Select(op => CatalogShapeRecord.Extents3dAt(op, pt, isDoor));
                    ext = exts.First();
                    // Adding the min and max corners of each further box grows the first box to
                    // cover all option shapes. For example, boxes (0,0)-(10,10) and (20,5)-(30,8)
                    // give (0,0)-(30,10).
                    for (int i = 1; i < exts.Count(); i++)
                    {
                        ext.AddPoint(exts.ElementAt(i).MinPoint);
                        ext.AddPoint(exts.ElementAt(i).MaxPoint);
                    }
                }
                else if (device.Shape != null)
                {
                    ext = CatalogShapeRecord.Extents3dAt(device.Shape, pt, isDoor);
                }
                // A board with no parent has no cabinet transform, so the box is returned in board
                // coordinates.
                if (board.Parent == null) return ext;

                if (isDoor)
                {
                    // On a door the box is shifted in X by DoorW minus twice the device X. For
                    // DoorW 600 and X 100, the shift is 400.
                    var currDoorW = board.Parent.DoorW - (pt.X) * 2;
                    var displaceVec = new Vector3d(currDoorW, 0, 0);
                    ext.TransformBy(Matrix3d.Displacement(displaceVec));
                }
                return TransformToCabinetExt(ext, board);
            }
        }
        /// <summary>
        /// In its own coordinates the board spans X 0..W, Y -H..0 (Y runs into negative values) and
        /// Z 0..T. This is the same rectangle IsOutsideOfBoard tests against.
        /// </summary>
        private static Extents3d GetBoardExtInCabinet(InnerBoard board)
        {
            var minPt = new Point3d(0, 0, 0);
            var maxPt = new Point3d(board.W, -board.H, board.T);
            var ext = new Extents3d(minPt, maxPt);
            return TransformToCabinetExt(ext, board);
        }

        /// <summary>
        /// Maps all eight corners rather than only min and max, because the board-to-cabinet
        /// mapping may turn the box. The result is the axis-aligned box around the mapped corners.
        /// </summary>
        private static Extents3d TransformToCabinetExt(Extents3d ext, InnerBoard board)
        {
            var min = ext.MinPoint;
            var max = ext.MaxPoint;

            var pts = new List<Point3d>();
            pts.Add(new Point3d(min.X, min.Y, min.Z));
            pts.Add(new Point3d(max.X, min.Y, min.Z));
            pts.Add(new Point3d(max.X, min.Y, max.Z));
            pts.Add(new Point3d(min.X, min.Y, max.Z));

            pts.Add(new Point3d(min.X, max.Y, min.Z));
            pts.Add(new Point3d(max.X, max.Y, min.Z));
            pts.Add(new Point3d(max.X, max.Y, max.Z));
            pts.Add(new Point3d(min.X, max.Y, max.Z));

            pts = pts.Select(p => CabinetManager.ToCabinetPoint(board, p)).ToList();
            // Seeding with two mapped corners and then adding all eight gives the bounding box,
            // whichever corner ends up smallest after mapping.
            var extInCabi = new Extents3d(pts.First(), pts.Last());
            pts.ForEach(p => extInCabi.AddPoint(p));
            return extInCabi;
        }

        /// <summary>
        /// Reads devices from the drawing. Each block reference the board lists that loads a
        /// PageSymbolRecord becomes a DeviceShape; other objects are skipped.
        /// CatalogShapeRecord.Load returns the main shape and fills the passed list with option
        /// shapes.
        /// </summary>
        private static List<DeviceShape> GetDeviceFromBoard(Transaction tr, Database db, InnerBoard board)
        {
            var devList = new List<DeviceShape>();
            foreach (var id in board.GetObjects(db))
            {
                var symbol = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
                if (symbol == null) continue;

                PageSymbolRecord psr = PageSymbolRecord.Load(id);
                if (psr != null)
                {
                    List<CatalogShapeRecord> catalogShapeList = new List<CatalogShapeRecord>();
                    CatalogShapeRecord catalogShapeRecord = CatalogShapeRecord.Load(psr, catalogShapeList);
                    // Door devices get Z equal to -T and all others 0. GetExtentsInCabinet later
                    // replaces Z with T, so this value lives only in Position.
                    var z = board.Face == CabinetShape.eFace.eDoor ? -board.T : 0.0;
                    var dev = new DeviceShape();
                    dev.Symbol = psr;
                    dev.Board = board;
                    dev.Position = new Point3d(psr.X, psr.Y, z);//記号の座標
                    dev.Shape = catalogShapeRecord;
                    dev.OptionShapes.AddRange(catalogShapeList);
                    devList.Add(dev);
                }
            }
            return devList;
        }

        /// <summary>
        /// Returns the devices to flag. Each pair is compared once because j starts after i, both
        /// members of an overlapping pair are added, and devices without extents are ignored. When
        /// cabiExt is given, devices whose box leaves the cabinet box and devices overlapping a
        /// board other than their own are added too. Devices on door-top boards skip the outside
        /// test, and door-top boards are left out of the contact test.
        /// </summary>
        private static List<DeviceShape> IntersectDevice(List<DeviceShape> items, Extents3d? cabiExt = null)
        {
            List<DeviceShape> intersectDevs = new List<DeviceShape>();
            for (int i = 0; i < items.Count - 1; i++)
            {
                var d0 = items[i];
                Extents3d? ext0 = d0.GetExtentsInCabinet();
                if (ext0 == null) continue;
                for (int j = i + 1; j < items.Count; j++)
                {
                    var d1 = items[j];
                    Extents3d? ext1 = d1.GetExtentsInCabinet();
                    if (ext1 == null) continue;
                    if (MathUtility.IntersectWith(ext0.Value, ext1.Value))
                    {
                        intersectDevs.Add(d0);
                        intersectDevs.Add(d1);
                    }
                }
            }
            if (cabiExt != null)
            {
                foreach (var dev in items)
                {
                    Extents3d? ext = dev.GetExtentsInCabinet();
                    if (ext == null) continue;
                    if (dev.Board != null && dev.Board.Face == CabinetShape.eFace.eDoorTop)
                    {
                        continue;
                    }
                    var pts = MathUtility.PointsOfExtents3d(ext.Value);
                    // A single box corner outside the cabinet box is enough, so even a partial
                    // overhang flags the device.
                    if (pts.Any(p => !MathUtility.IsPointInside(cabiExt.Value, p)))
                    {
                        intersectDevs.Add(dev);
                    }
                }
                // 盤記号(板)と制御記号の接触のチェック
                var boards = items.Select(x => x.Board).Distinct();
                foreach (var board in boards)
                {
                    // Boards without a parent have no cabinet transform and are left out of the
                    // contact test.
                    if (board.Parent == null) continue;
                    if (board.Face == CabinetShape.eFace.eDoorTop)
                    {
                        continue;
                    }
                    var boardExt = GetBoardExtInCabinet(board);
                    foreach (var dev in items)
                    {
                        // Devices already flagged are not tested again, and a device is not tested
                        // against its own board.
                        if (intersectDevs.Contains(dev)) continue;
                        if (dev.Board == board) continue;
                        var devExt = dev.GetExtentsInCabinet();
                        if (devExt == null) continue;
                        if (MathUtility.IntersectWith(boardExt, devExt.Value))
                        {
                            intersectDevs.Add(dev);
                        }
                    }
                }
            }
            // A device that overlaps several others is added once per overlap. For example, A
            // overlapping B and C gives A, B, A, C, and Distinct reduces this to A, B, C.
            return intersectDevs.Distinct().ToList();
        }

        /// <summary>
        /// Checks one cabinet inside the caller's transaction and recolors the results. The return
        /// value is true when any device is flagged; board overlaps only change colors and do not
        /// affect it.
        /// </summary>
        public static bool IntersectDeviceOfCabinet(Transaction tr, Database db, CabinetShape cabinet, int colorIndex = 1)
        {
            var allDevs = new List<DeviceShape>();
            var outsideDevs = new List<DeviceShape>();
            foreach (var board in cabinet)
            {
                var devs = GetDeviceFromBoard(tr, db, board);
                foreach (var dev in devs)
                {
                    // Only the insertion point is tested here, so a device whose point is off the
                    // board is flagged even if its shape lies inside.
                    if (IsOutsideOfBoard(dev, board))
                    {
                        outsideDevs.Add(dev);
                    }
                }
                allDevs.AddRange(devs);
            }
            // The cabinet's block definition holds view entities that reference devices by handle.
            // Each one is attached to the first device with that handle so it gets the same color.
            var symbolId = DwgInfoUtils.ToObjectId(db, cabinet.Handle);
            var cabinetRef = tr.GetObject(symbolId, OpenMode.ForRead, false, true) as BlockReference;
            var cabinetBlock = tr.GetObject(cabinetRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
            foreach (var objId in cabinetBlock)
            {
                var entity = tr.GetObject(objId, OpenMode.ForRead, false, true) as Entity;
                var devHandle = DeviceViewItem.GetDeviceHandle(entity);
                if (string.IsNullOrEmpty(devHandle)) continue;
                var outsideDev = allDevs.FirstOrDefault(d => d.Symbol.Handle == devHandle);
                if (outsideDev != null) outsideDev.ViewItems.Add(objId);
            }

            List<DeviceShape> insideIntersectDevs = IntersectDevice(allDevs, cabinet.AsExtend3d());

            // Union also removes duplicates between the overlap list and the off-board list.
            insideIntersectDevs = insideIntersectDevs.Union(outsideDevs).ToList();
            foreach (var dev in allDevs)
            {
                // Every device is written: flagged ones get colorIndex and the rest get 256. A
                // repeated run therefore replaces colors left over from an earlier run.
                int ci = insideIntersectDevs.Contains(dev) ? colorIndex : 256;
                var symId = DwgInfoUtils.ToObjectId(db, dev.Symbol.Handle);
                var symbol = tr.GetObject(symId, OpenMode.ForWrite, false, true) as Entity;
                symbol.ColorIndex = ci;

                foreach (var vid in dev.ViewItems)
                {
                    var view = tr.GetObject(vid, OpenMode.ForWrite, false, true) as Entity;
                    view.ColorIndex = ci;
                }
            }

            // 盤記号の色上げ
            if (!cabinet.IsDummy)
            {
                // Each board that overlaps another board in the same cabinet is colored through
                // three entities: the board reference found in the cabinet block, its polylines,
                // and the board's own block reference found by handle. Any of these that does not
                // cast is skipped.
                var interBoradList = GetInterBoards(cabinet);
                var boards = cabinet.ToList();
                foreach (var board in boards)
                {
                    var copyColorIndex = interBoradList.Contains(board) ? colorIndex : 256;

                    ObjectId objId = cabinet.GetBoradRefFromBlock(tr, db, board);
                    Entity boardRef = tr.GetObject(objId, OpenMode.ForWrite, false, true) as Entity;
                    if (boardRef != null)
                    {
                        boardRef.ColorIndex = copyColorIndex;
                    }
                    foreach (var polylineId in cabinet.GetBoradPolylines(tr, db, board))
                    {
                        Entity polyline = tr.GetObject(polylineId, OpenMode.ForWrite, false, true) as Entity;
                        if (polyline != null)
                        {
                            polyline.ColorIndex = copyColorIndex;
                        }
                    }
                    ObjectId symId = DwgInfoUtils.ToObjectId(db, board.Handle);
                    BlockReference symbol = tr.GetObject(symId, OpenMode.ForWrite, false, true) as BlockReference;
                    if (symbol != null)
                    {
                        symbol.ColorIndex = copyColorIndex;
                    }
                }
            }
            return insideIntersectDevs.Any();
        }

        /// <summary>
        /// 盤記号(板)の中の板
        /// </summary>
        private static List<InnerBoard> GetInterBoards(CabinetShape cabi)
        {
            // Runs a pairwise test of board boxes in cabinet coordinates. Both boards of an
            // overlapping pair are added, so a board overlapping two others appears twice. A null
            // or dummy cabinet gives an empty list.
            List<InnerBoard> interBorads = new List<InnerBoard>();
            if (cabi == null || cabi.IsDummy)
            {
                return interBorads;
            }
            var boards = cabi.ToList();
            for (int i = 0; i < boards.Count - 1; i++)
            {
                var d0 = boards[i];
                Extents3d e0 = GetBoardExtInCabinet(d0);

                for (int j = i + 1; j < boards.Count; j++)
                {
                    var d1 = boards[j];
                    Extents3d e1 = GetBoardExtInCabinet(d1);

                    if (MathUtility.IntersectWith(e0, e1))
                    {
                        interBorads.Add(d0);
                        interBorads.Add(d1);
                    }
                }
            }
            return interBorads;
        }

        /// <summary>
        /// Variant for a board of the dummy cabinet. No cabinet box is passed, so only device
        /// overlaps on this board and off-board positions are flagged, and view items are not
        /// recolored.
        /// </summary>
        public static bool IntersectDeviceOfBoard(Transaction tr, Database db, InnerBoard board, int colorIndex = 1)
        {
            var allDevs = GetDeviceFromBoard(tr, db, board);
            var outsideDevs = new List<DeviceShape>();
            foreach (var dev in allDevs)
            {
                if (IsOutsideOfBoard(dev, board))
                {
                    outsideDevs.Add(dev);
                }
            }

            List<DeviceShape> insideIntersectDevs = IntersectDevice(allDevs);

            insideIntersectDevs = insideIntersectDevs.Union(outsideDevs).ToList();

            foreach (var dev in allDevs)
            {
                int ci = insideIntersectDevs.Contains(dev) ? colorIndex : 256;

                var symId = DwgInfoUtils.ToObjectId(db, dev.Symbol.Handle);
                var symbol = tr.GetObject(symId, OpenMode.ForWrite, false, true) as Entity;
                symbol.ColorIndex = ci;
            }
            return insideIntersectDevs.Any();
        }

        /// <summary>
        /// Tests only the insertion point against X 0..W and Y -H..0, and points on the edge count
        /// as inside. With W 500 and H 300, the points (600,-10), (100,10) and (100,-350) are
        /// outside, while (500,-300) is inside.
        /// </summary>
        private static bool IsOutsideOfBoard(DeviceShape dev, InnerBoard board)
        {
            if (dev.Position.X < 0 || dev.Position.Y > 0 || dev.Position.X > board.W || dev.Position.Y < -board.H)
            {
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Opens the page's DWG through DWGFileEditor and runs the check on its database. It
        /// returns without action when the manager is null or the file is missing. An open document
        /// is regenerated so the new colors show; otherwise the editor is closed.
        /// </summary>
        public static void IntersectDevice(CabinetManager cabiMgr, long pageNodeId, int colorIndex = 1)
        {
            if (cabiMgr == null) return;

            var path = ProjectUtility.GetPagePath(cabiMgr.ProjectName, pageNodeId);
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;

            using (var fe = new DWGFileEditor(path))
            {
                fe.Open(true);

                bool repaint = IntersectDevice(fe.Db, cabiMgr, pageNodeId, colorIndex);

                if (fe.Doc != null)
                {
                    fe.Doc.Editor.Regen();
                }
                else
                {

                    fe.Close(true);
                }
            }
        }

        /// <summary>
        /// Runs in a single transaction that is committed at the end. It checks every cabinet on
        /// the page first, then each dummy-cabinet board whose PageNodeId matches; the boards need
        /// this filter because the dummy cabinet itself is found without one. Returns true if any
        /// check flagged a device.
        /// </summary>
        internal static bool IntersectDevice(Database db, CabinetManager cabiMgr, long pageNodeId, int colorIndex = 1)
        {
            bool repaint = false;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                IEnumerable<CabinetShape> cabis = cabiMgr.CabinetShapes.Where(cabi => cabi.PageNodeId == pageNodeId);

                foreach (var cabi in cabis)
                {
                    bool rp = IntersectDeviceOfCabinet(tr, db, cabi, colorIndex);
                    repaint |= rp;
                }
                var dummyCab = cabiMgr.CabinetShapes.FirstOrDefault(x => x.IsDummy);
                if (dummyCab != null)
                {
                    var dummyBoards = dummyCab.Where(x => x.PageNodeId == pageNodeId);
                    foreach (var board in dummyBoards)
                    {
                        bool rp = IntersectDeviceOfBoard(tr, db, board, colorIndex);
                        repaint |= rp;
                    }
                }

                tr.Commit();
            }
            return repaint;
        }

        /// <summary>
        /// 1.寸法干渉
        /// </summary>
        public void IntersectDevice()
        {
            // Works on the currently active page and does nothing when there is none; colorIndex
            // keeps its default of 1.
            var pageReactor = IJEPageObjectManager.Current;
            if (pageReactor == null) return;

            long pageNodeId = pageReactor.PageNodeId;
            string dbPath = pageReactor.ProjectDBPath;

            CabinetManager cabiMgr = CabinetManager.GetManager(dbPath, true);

            IntersectDevice(cabiMgr, pageNodeId);
        }

        /// <summary>
        /// 制御記号(位置及び記号),板干渉chk
        /// </summary>
        public static List<CheckResultTableData.CheckResult> CheckDeviceIntersect(string dbPath, IEnumerable<PageSymbolRecord> symbolRecords)
        {
            // Builds devices from the given records instead of the drawing. A record belongs to a
            // board when its page and parent handle match the board's. Z is 0 here because the
            // extents code replaces it with the board thickness.
            Action<InnerBoard, List<DeviceShape>> GetDevice = (board, devList) =>
            {
                IEnumerable<PageSymbolRecord> devices = symbolRecords.Where(x => x.PageNodeId == board.PageNodeId && x.ParentHandle == board.Handle);
                foreach (PageSymbolRecord dev in devices)
                {
                    List<CatalogShapeRecord> catalogShapeList = new List<CatalogShapeRecord>();
                    CatalogShapeRecord catalogShapeRecord = CatalogShapeRecord.Load(dev, catalogShapeList);

                    var d = new DeviceShape();
                    d.Symbol = dev;
                    d.Board = board;
                    d.Position = new Point3d(dev.X, dev.Y, 0);
                    d.Shape = catalogShapeRecord;
                    d.OptionShapes.AddRange(catalogShapeList);
                    devList.Add(d);
                }
            };

            List<DeviceShape> outsideDevs = new List<DeviceShape>();

            CabinetManager cabiMgr = CabinetManager.GetManager(dbPath, true);
            var dummyCabi = cabiMgr.CabinetShapes.FirstOrDefault(x => x.IsDummy);

            foreach (var cabi in cabiMgr.CabinetShapes)
            {
                var cabiDevs = new List<DeviceShape>();
                // Dummy cabinets are skipped here and handled below, board by board.
                if (!cabi.IsDummy)
                {
                    foreach (var board in cabi)
                    {
                        var devs = new List<DeviceShape>();
                        GetDevice(board, devs);
                        cabiDevs.AddRange(devs);

                        foreach (var dev in devs)
                        {
                            if (IsOutsideOfBoard(dev, board))
                            {
                                outsideDevs.Add(dev);
                            }
                        }
                    }
                    // Overlaps, overhangs and board contacts for the cabinet go into the same list
                    // as the off-board devices.
                    outsideDevs.AddRange(IntersectDevice(cabiDevs, cabi.AsExtend3d()));
                }
            }

            if (dummyCabi != null)
            {
                foreach (var board in dummyCabi)
                {
                    var devs = new List<DeviceShape>();
                    GetDevice(board, devs);
                    foreach (var dev in devs)
                    {
                        if (IsOutsideOfBoard(dev, board))
                        {
                            outsideDevs.Add(dev);
                        }
                    }
                    // Dummy boards are checked one at a time, so devices on different dummy boards
                    // are not compared with each other.
                    outsideDevs.AddRange(IntersectDevice(devs));
                }
            }
            // Removes devices flagged by more than one test, so each gets a single result row.
            outsideDevs = outsideDevs.Distinct().ToList();

            foreach (var d in outsideDevs)
            {
                // The board-local position is mapped to model coordinates and written into the
                // record's X and Y through reflection, which reaches the setter even when it is
                // not public. The caller's records are changed in place, so the symbols handed to
                // QueryAddressMap below carry model coordinates.
                var pt = cabiMgr.ToModelPoint(d.Board, d.Position);
                var posInfo = d.Symbol.GetType().GetProperty("X", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                posInfo.SetValue(d.Symbol, pt.X, System.Reflection.BindingFlags.NonPublic, null, null, null);

                posInfo = d.Symbol.GetType().GetProperty("Y", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                posInfo.SetValue(d.Symbol, pt.Y, System.Reflection.BindingFlags.NonPublic, null, null, null);
            }

            var conn = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            AddressAreaTableData addressTable = new AddressAreaTableData(conn);
            // Addresses for all flagged symbols are fetched in one query and then looked up per
            // page and handle.
            var addressMap = addressTable.QueryAddressMap(outsideDevs.Distinct().Select(x => x.Symbol));

            // Each flagged device yields one error row with the interference message, Error 1, and
            // the symbol's location number and tag.
            var result = new List<CheckResultTableData.CheckResult>();
            foreach (var item in outsideDevs)
            {
                CheckResultTableData.CheckResult reseult = new CheckResultTableData.CheckResult();
                reseult.Handle = item.Symbol.Handle;
                reseult.PageNodeId = item.Symbol.PageNodeId;
                reseult.Error = 1;
                reseult.Address = addressMap.GetAddress(reseult.PageNodeId, reseult.Handle);
                reseult.Message = "干渉";
                reseult.LocationNo = item.Symbol.LocationNo;
                reseult.Label = item.Symbol.Tag;
                result.Add(reseult);
            }
            // Overlapping boards are reported as well. Because this list is not made distinct, a
            // board overlapping several others is reported once per overlap.
            var interBorads = new List<InnerBoard>();
            foreach (var cabi in cabiMgr.CabinetShapes)
            {
                interBorads.AddRange(GetInterBoards(cabi));
            }
            foreach (var board in interBorads)
            {
                // A board's address is queried at its local origin mapped to model coordinates,
                // with one query per board.
                var pt = cabiMgr.ToModelPoint(board, default(Point3d));
                CheckResultTableData.CheckResult reseult = new CheckResultTableData.CheckResult();
                reseult.Handle = board.Handle;
                reseult.PageNodeId = board.PageNodeId;
                reseult.Error = 1;
                reseult.Address = addressTable.QueryAddress(pt.X, pt.Y, reseult.PageNodeId);
                reseult.Message = "干渉";
                reseult.LocationNo = board.Location;
                reseult.Label = board.Name;
                result.Add(reseult);
            }
            return result;
        }
    }
}
