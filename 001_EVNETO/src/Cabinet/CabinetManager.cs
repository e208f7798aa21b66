/*
 * Keeps one cached manager per project database path, holding that project's cabinets and the
 * inner boards of each. Load builds the lists from the database and replaces pages that are open
 * in the editor with data read from their drawings. It then attaches boards to cabinets and puts
 * boards without a cabinet into a dummy cabinet placed last. UpdateItems writes the in-memory
 * lists back, page by page, by deleting and re-adding rows. The other members pick cabinets or
 * boards in the editor, collect symbols located on a board, convert board coordinates to model
 * space and scale shapes in a drawing.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.Reactor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static EVNETO.Common.Utility.DwgInfoUtils;

namespace EVNETO.Cabinet
{
    public partial class CabinetManager
    {
        #region Constants

        private const bool _UsePartialMatch = true;

        #endregion
        #region Private Properties

        /// <summary>
        /// Kept sorted by Name with any dummy cabinet at the end. Load and Add both rebuild it in
        /// that order.
        /// </summary>
        private List<CabinetShape> _cabinetShapes = new List<CabinetShape>();

        #endregion

        #region Public Properties

        public string ProjectName { get; private set; }

        public string DBPath { get; private set; }

        public IEnumerable<CabinetShape> CabinetShapes => _cabinetShapes;

        #endregion

        #region Constructor

        /// <summary>
        /// Instances come from GetManager, which registers them in _instances and loads them.
        /// </summary>
        private CabinetManager(string dbPath)
        {
            DBPath = dbPath;
            ProjectName = ProjectUtility.GetProjectNameFromDBPath(DBPath);
        }

        #endregion

        #region Public Methods

        public static CabinetManager GetManager(string dbPath, bool reload = true)
        {
            // Paths compare case-insensitively, so differently cased paths to the same database
            // share one manager.
            var result = _instances.FirstOrDefault(x => string.Compare(x.DBPath, dbPath, true) == 0);

            if (result == null)
            {
                result = new CabinetManager(dbPath);
                _instances.Add(result);
                // A new manager always loads once. An existing one reloads only when reload is
                // true.
                result.Load();
            }
            else if (reload == true)
            {
                result.Load();
            }

            return result;
        }

        public static CabinetManager GetManagerFromProjectName(string projeName, bool reload = true)
        {
            string dbPath = ProjectUtility.GetProjectDBPath(projeName);
            return GetManager(dbPath, reload);
        }

        // 図面更新時に更新する
        public void Load()
        {
            // Builds new lists locally and swaps them into _cabinetShapes only after boards are
            // attached, so the field stays filled while the database and drawing reads run.
            List<CabinetShape> shapes = new List<CabinetShape>();
            List<InnerBoard> innerBoards = new List<InnerBoard>();

            // Only the pages listed for this project are kept. The same list later becomes the set
            // of pages that are not open in the editor.
            var ids = ProjectUtility.GetPageNodeIds(DBPath);

            bool isUpdatedCabi = false;
            bool isUpdatedBoard = false;

            // DBから読込
            using (var conn = new DBConnection(DBPath, true))
            {
                #region 筐体

                conn.Execute(CabinetShape.QueryCreateTable);

                // 古いテーブルの更新
                isUpdatedCabi = this.UpdateCabinetDBTable(conn);

                string whereStr = string.Empty;
                // With no page ids the query has no WHERE clause and reads every cabinet row.
                // Boards are filtered against the page list in memory instead.
                if (ids.Any() == true)
                    whereStr = $" WHERE {ProjectDBDef.DWG_Cabinet.PageNodeId} IN " + $"({string.Join(",", ids)})";

                DataTable dtCabi = conn.Execute(CabinetShape.SQLSelectAll + whereStr);

                foreach (DataRow dr in dtCabi.AsEnumerable())
                {
                    var cabi = CabinetShape.FromDataRow(dr);
                    if (cabi != null)
                    {
                        shapes.Add(cabi);
                    }
                }

                #endregion

                #region 中板

                // 古いテーブルの更新
                isUpdatedBoard = UpdateBoardDBTable(conn);

                // For boards the column upgrade runs before the create statement, and the TEXT
                // repair runs after it.
                conn.Execute(InnerBoard.QueryCreateTable);

                // 誤ってTEXTで保存されてしまったフィールドを修正
                this.RepairBoardTable(conn);

                DataTable dtBoard = conn.Execute(InnerBoard.SQLSelectAll);

                foreach (DataRow dr in dtBoard.AsEnumerable())
                {
                    var board = InnerBoard.FromDataRaw(dr);
                    // A board is kept only when its page is in the project's page list, so an
                    // empty list yields no boards.
                    if (board != null && ids.Contains(board.PageNodeId) == true)
                    {
                        innerBoards.Add(board);
                    }
                }

                #endregion
            }

            // 開いている図面は図面データから取得し直す
            var opendReactors = IJEPageObjectManager.Instance.Reactors
                                    .Where(r => r.ProjectDBPath == this.DBPath);
            // For each page open in the editor, the database rows are discarded and rebuilt from
            // the drawing objects, which hold the newer data.
            foreach (var reactor in opendReactors)
            {
                shapes.RemoveAll(x => x.IJEId.PageNodeId == reactor.PageNodeId);
                innerBoards.RemoveAll(x => x.IJEId.PageNodeId == reactor.PageNodeId);

                foreach (var id in reactor.GetCabinetShapes(true))
                {
                    var cabi = CabinetShape.Load(id, reactor.PageNodeId);
                    if (cabi != null)
                        shapes.Add(cabi);
                }

                foreach (var id in reactor.GetInnerBoards(true))
                {
                    var bd = InnerBoard.Load(id, reactor.PageNodeId, null);
                    if (bd != null)
                        innerBoards.Add(bd);
                }

                // Removing the open page leaves ids holding only closed pages for the position
                // refresh below.
                ids.Remove(reactor.PageNodeId); // 開いている図面は最新でるため除去
            }

            // After a schema upgrade the new X/Y or PosX/PosY columns hold no real positions yet.
            // Closed drawings are therefore read from disk to take each block reference's
            // insertion point.
            if (isUpdatedCabi || isUpdatedBoard)
            {
                foreach (var notOpenId in ids)
                {
                    // 該当図面の他のパラメータを取得する
                    var tmpcabIds = shapes.Where(x => x.PageNodeId == notOpenId);
                    var tmpibIds = innerBoards.Where(x => x.PageNodeId == notOpenId);

                    if (tmpcabIds.Any() || tmpibIds.Any())
                    {
                        string dwgpath = ProjectUtility.GetPagePath(this.ProjectName, notOpenId);

                        using (Database doc = new Database(false, true))
                        {
                            // The file is read with share-read access into a side database that is
                            // disposed after use. The transaction is not committed because objects
                            // are only read.
                            doc.ReadDwgFile(dwgpath, System.IO.FileShare.Read, true, "");

                            using (var tr = doc.TransactionManager.StartTransaction())
                            {
                                if (isUpdatedCabi)
                                {
                                    foreach (var cabi in tmpcabIds)
                                    {
                                        // The handle stored in the database locates the block
                                        // reference in that file.
                                        ObjectId id = DwgInfoUtils.ToObjectId(doc, cabi.Handle);
                                        var br = tr.GetObject(id, OpenMode.ForRead, false, true) as BlockReference;

                                        cabi.X = br.Position.X;
                                        cabi.Y = br.Position.Y;
                                    }
                                }

                                if (isUpdatedBoard)
                                {
                                    foreach (var ib in tmpibIds)
                                    {
                                        ObjectId id = DwgInfoUtils.ToObjectId(doc, ib.Handle);
                                        var br = tr.GetObject(id, OpenMode.ForRead, false, true) as BlockReference;

                                        ib.PosX = br.Position.X;
                                        ib.PosY = br.Position.Y;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // 中板の筐体情報を付加
            foreach (var cabi in shapes)
            {
                // Boards are matched to a cabinet by ParentIJEId. Each matched board is then
                // removed from the list, so only boards without a cabinet remain.
                var tmpBds = innerBoards.Where(x => x.ParentIJEId == cabi.IJEId);
                foreach (var bd in tmpBds)
                {
                    cabi.Add(bd);
                }
                innerBoards.RemoveAll(b => cabi.Contains(b) == true);
            }

            _cabinetShapes.Clear();
            _cabinetShapes.AddRange(shapes.OrderBy(c => c.Name));

            // 筐体を保持していないダミーを生成し、後ろに追加する
            if (innerBoards.Any() == true)
            {
                // Boards whose cabinet was not found go into one dummy cabinet. It is appended
                // after the sorted list so that it stays last.
                CabinetShape dummy = new CabinetShape(true);
                innerBoards.ForEach(b => dummy.Add(b));

                _cabinetShapes.Add(dummy);
            }

            // 図面を更新したら図面データにそのまま保存されているため、ここで更新した分もDB更新
            if (isUpdatedCabi || isUpdatedBoard)
            {
                // After a cabinet table upgrade, page ids come from the cabinets. After a board
                // table upgrade, they come from every board, dummy boards included. Duplicates are
                // removed before writing.
                List<long> updatePageIds = new List<long>();

                if (isUpdatedCabi)
                    updatePageIds.AddRange(_cabinetShapes.Select(x => x.PageNodeId));
                if (isUpdatedBoard)
                    updatePageIds.AddRange(_cabinetShapes.SelectMany(x => x).Select(x => x.PageNodeId));

                this.UpdateItems(updatePageIds.Distinct());
            }
        }

        /// <summary>
        /// Resolves the drawing's page id and saves that one page.
        /// </summary>
        public void UpdateItems(Database db)
        {
            long pageNodeId = ProjectUtility.GetPageNodeId(db);
            UpdateItems(pageNodeId);
        }

        public void UpdateItems(long pageNodeIds)
        {
            UpdateItems(new long[] { pageNodeIds });
        }

        public void UpdateItems(IEnumerable<long> pageNodeIds)
        {
            // An empty id list returns before any connection is opened.
            if (pageNodeIds.Any() == false)
                return;

            using (var conn = new DBConnection(this.DBPath, true))
            {
                // Both tables are rewritten in one transaction, which is committed only after both
                // adapter updates.
                conn.BeginTransaction();

                #region 筐体
                using (var da = new DBConnectionAdapter(conn))
                {
                    var dtCabi = da.Execute(CabinetShape.SQLSelectAll +
                                            $" WHERE {ProjectDBDef.DWG_Cabinet.PageNodeId} IN " +
                                            $"({string.Join(",", pageNodeIds)})");
                    // Every stored row of the given pages is marked deleted, and then the rows
                    // from memory are added. The adapter's Update therefore removes rows no longer
                    // in memory and inserts the current ones.
                    foreach (DataRow dr in dtCabi.AsEnumerable())
                    {
                        dr.Delete();
                    }

                    foreach (var cabi in _cabinetShapes)
                    {
                        if (pageNodeIds.Contains(cabi.PageNodeId) == false)
                            continue;

                        // Dummy cabinets are not stored. Their boards are still written in the
                        // board section below.
                        if (cabi != null && !cabi.IsDummy)
                        {
                            dtCabi.Rows.Add(cabi.AsItemArray());
                        }
                    }
                    da.Update(dtCabi);
                }
                #endregion

                #region 中板

                using (var da = new DBConnectionAdapter(conn))
                {
                    var dtBoard = da.Execute(InnerBoard.SQLSelectAll +
                                            $" WHERE {ProjectDBDef.DWG_Board.PageNodeId} IN " +
                                            $"({string.Join(",", pageNodeIds)})");
                    foreach (DataRow dr in dtBoard.AsEnumerable())
                    {
                        dr.Delete();
                    }

                    // Boards are taken from every cabinet, the dummy included.
                    foreach (var item in this._cabinetShapes.SelectMany(x => x))
                    {
                        if (pageNodeIds.Contains(item.PageNodeId) == false)
                            continue;

                        dtBoard.Rows.Add(item.AsItemArray());
                    }
                    da.Update(dtBoard);
                }

                #endregion
                conn.CommitTransaction();
            }
        }

        public CabinetShape SelectCabinet(Document doc, string massage = null)
        {
            long pageNodeId = ProjectUtility.GetPageNodeId(doc);
            // A document whose page id is negative returns null before any prompt.
            if (pageNodeId < 0)
                return null;

            Database db = doc.Database;
            Editor editor = doc.Editor;

            CabinetShape result = null;

            // Prompts until the picked entity matches a loaded cabinet, repeating the prompt for
            // any other pick. Cancel or any other non-OK status returns null.
            while (true)
            {
                var res = editor.GetEntity(string.IsNullOrEmpty(massage) ? "\n筐体を選択:" : massage);
                if (res.Status == PromptStatus.Cancel)
                    return null;

                if (res.Status != PromptStatus.OK)
                    return null;

                // Cabinets are matched by page id plus handle string, so the pick must lie on this
                // document's page.
                IJEObjId ijId = new IJEObjId(pageNodeId, res.ObjectId.Handle.ToString());

                result = this.CabinetShapes.FirstOrDefault(x => x.IJEId == ijId);
                if (result != null)
                    break;
            }

            return result;
        }

        public InnerBoard SelectBoard(Document doc, string massage = null)
        {
            long pageNodeId = ProjectUtility.GetPageNodeId(doc);
            Editor editor = doc.Editor;

            // The boards of every cabinet, dummy included, are candidates. The query is lazy and
            // reads the current list on each match.
            IEnumerable<InnerBoard> innerBoards = this.CabinetShapes.SelectMany(x => x);

            InnerBoard result = null;

            while (true)
            {
                var res = editor.GetEntity(string.IsNullOrEmpty(massage) ? "\n中板を選択:" : massage);
                if (res.Status == PromptStatus.Cancel)
                    return null;

                if (res.Status != PromptStatus.OK)
                    return null;

                // This id is built from the ObjectId, whereas SelectCabinet passes the handle
                // string.
                IJEObjId ijId = new IJEObjId(pageNodeId, res.ObjectId);

                result = innerBoards.FirstOrDefault(x => x.IJEId == ijId);
                if (result != null)
                    break;
            }

            return result;
        }

        public List<PageSymbolRecord> GetSymbolRecordsFromInnerBoard(InnerBoard board)
        {
            // Collects Primary and Device symbols whose location number starts with the board's
            // Location. A null board gives an empty list.
            List<PageSymbolRecord> sym = new List<PageSymbolRecord>();
            if (board == null)
                return sym;

            // 開いていない図面
            using (DBConnection conn = new DBConnection(this.DBPath, true))
            {
                var types = new List<SymbolGroupType>() { SymbolGroupType.Primary, SymbolGroupType.Device };
                var typeStr = string.Join(",", types.Select(x => x.ToNumber().ToString()));

                // LIKE with a trailing % gives a prefix match. Single quotes in the location are
                // doubled by EscapeSqlText.
                var query = $"SELECT * FROM {ProjectDBDef.TableNames.DWG_PageSymbol}" +
                            $" WHERE {ProjectDBDef.DWG_PageSymbol.LocationNo} LIKE '{EscapeSqlText(board.Location)}%'" +
                            $" AND {ProjectDBDef.DWG_PageSymbol.SymbolGroupType} IN ({typeStr})";
                var dt = conn.Execute(query);

                sym.AddRange(from DataRow dr in dt.AsEnumerable()
                             select new PageSymbolRecord(dr, true));
            }

            // 開いている図面
            var opendReactors = IJEPageObjectManager.Instance.Reactors
                                    .Where(r => r.ProjectDBPath == this.DBPath);
            // Database rows of each open page are dropped and replaced with records read from the
            // drawing's circuit, device, rail and duct symbols.
            foreach (var mgr in opendReactors)
            {
                sym.RemoveAll(x => x.PageNodeId == mgr.PageNodeId);

                var ids = mgr.GetCircuitSymbols(true).Union(mgr.GetDeviceSymbols(true)).Union(mgr.GetRailDeviceSymbols(true)).Union(mgr.GetDuctDeviceSymbols(true)).Distinct().ToList();
                foreach (var id in ids)
                {
                    var rec = PageSymbolRecord.Load(id);
                    if (rec == null || rec.LocationNo == null)
                        continue;

                    // StartsWith here applies the same prefix rule as the database LIKE.
                    if (rec.LocationNo.StartsWith(board.Location) == true)
                    {
                        if (rec.SymbolGroupType == SymbolGroupType.Device)
                        {
                            // A Device symbol on an open page must also be owned by a block
                            // definition with the board's block name. When it has a parent handle,
                            // that handle must be the board's. Other symbol kinds need only the
                            // location prefix.
                            using (var tr = id.Database.TransactionManager.StartTransaction())
                            {
                                var dbObj = tr.GetObject(id, OpenMode.ForRead, false, true);

                                BlockTableRecord btr = tr.GetObject(dbObj.OwnerId, OpenMode.ForRead) as BlockTableRecord;
                                if (btr == null || btr.Name != board.BlockName)
                                    continue;
                            }

                            if (string.IsNullOrEmpty(rec.ParentHandle) == false && rec.ParentHandle != board.Handle)
                                continue;
                        }

                        sym.Add(rec);
                    }
                }
            }

            return sym;
        }

        public void Add(CabinetShape cabi)
        {
            // Ignores null and any cabinet whose page and handle are already present.
            if (cabi == null ||
                this._cabinetShapes.Any(x => x.PageNodeId == cabi.PageNodeId && x.Handle == cabi.Handle))
            {
                return;
            }

            List<CabinetShape> tmp = new List<CabinetShape>(this._cabinetShapes);
            tmp.Add(cabi);

            // Dummies are split off before sorting so that they stay after the named cabinets.
            List<CabinetShape> dummys = tmp.Where(c => c.IsDummy).ToList();
            tmp.RemoveAll(c => c.IsDummy);

            this._cabinetShapes.Clear();
            this._cabinetShapes.AddRange(tmp.OrderBy(c => c.Name));
            this._cabinetShapes.AddRange(dummys);
        }

        public void Remove(CabinetShape cabi)
        {
            if (cabi == null)
                return;

            // Removes the cabinet by reference, and its boards go with it.
            this._cabinetShapes.Remove(cabi);
        }

        // 図面番号とハンドルから図面に入っている中板を返す
        public InnerBoard GetBoard(long pageNodeId, string handle)
        {
            // Searches every cabinet, the dummy included. Returns null when no board on that page
            // has the handle.
            InnerBoard item = null;

            foreach (var cabi in this.CabinetShapes)
            {
                item = cabi.FirstOrDefault(b => b.PageNodeId == pageNodeId && b.Handle == handle);
                if (item != null)
                    break;
            }

            return item;
        }

        // 図面番号とハンドルから図面に入っている筐体を返す
        public CabinetShape GetCabinet(long pageNodeId, string handle)
        {
            if (this.CabinetShapes.Any() == false)
                return null;

            return this.CabinetShapes.FirstOrDefault(x => x.PageNodeId == pageNodeId && x.Handle == handle);
        }

        public Point3d ToModelPoint(InnerBoard board, Point3d ptSym)
        {
            double pageScale = 1;

            // The page scale is old divided by new. For example, old 100 and new 50 gives 2, so
            // coordinates double.
            double pageScaleOld = 1.0;
            double pageScaleNew = 1.0;
            ProjectUtility.GetPageScale(this.DBPath, board.PageNodeId, out pageScaleOld, out pageScaleNew);
            pageScale = pageScaleOld / pageScaleNew;

            return ToModelPoint(board, ptSym, pageScale);
        }

        private static Point3d ToModelPoint(InnerBoard board, Point3d ptSym, double pageScale)
        {
            // Moves a board point to cabinet space, then to the flattened face layout, then scales
            // it and shifts it by the cabinet position. For example, face point (10,20) with scale
            // 2 and a cabinet at (1000,500) gives (1020,540).
            Point3d p1 = ToCabinetPoint(board, ptSym);
            Point3d p2 = ToFacePoint(board.Parent, p1, board.Face);
            p2 = new Point3d(p2.X * pageScale, p2.Y * pageScale, 0);

            // 筐体が追加された図面ではボードの筐体位置情報がないため中板だけの位置とする
            if (board.Parent.IsDummy == true)
            {
                // A dummy has no position, so the board's own PosX and PosY are used.
                p2 = new Point3d(p2.X + board.PosX, p2.Y + board.PosY, 0);
            }
            else
            {
                p2 = new Point3d(p2.X + board.Parent.X, p2.Y + board.Parent.Y, 0);

            }

            return p2;
        }

        public Extents3d ToModelBound(DeviceSymbol sym, Extents3d ext)
        {
            // Finds the board by the symbol's parent handle. If none is found, the extents come
            // back unchanged.
            var ib = this.GetBoard(sym.PageNodeId, sym.ParentHandle);
            if (ib == null)
                return ext;

            double pageScale = 1;

            double pageScaleOld = 1.0;
            double pageScaleNew = 1.0;

            ProjectUtility.GetPageScale(this.DBPath, ib.PageNodeId, out pageScaleOld, out pageScaleNew);
            pageScale = pageScaleOld / pageScaleNew;

            // Each corner is converted separately with the same page scale.
            Point3d ptMin = ToModelPoint(ib, ext.MinPoint, pageScale);
            Point3d ptMax = ToModelPoint(ib, ext.MaxPoint, pageScale);

            return new Extents3d(ptMin, ptMax);
        }

        public static Point3d ToCabinetPoint(InnerBoard board, Point3d ptInBoard)
        {
            var cabi = board.Parent;

            // Board X is added, board Y is subtracted, and Z plus thickness T is added. For
            // example, point (10,5,0) on a board at X=100, Y=50, Z=0, T=2 becomes (110,-45,2).
            Point3d pt = new Point3d(ptInBoard.X + board.X, ptInBoard.Y - board.Y, ptInBoard.Z + board.Z + board.T);
            // Without a real parent cabinet, no face transform is applied.
            if (cabi == null || cabi.IsDummy == true)
                return pt;

            Matrix3d mtx1 = Matrix3d.Identity;
            Matrix3d mtx2 = Matrix3d.Identity;

            // The rotation is applied first, then the displacement, and faces not listed keep the
            // identity matrices. Continuing the example on eFront with H=800 and D=400 gives
            // (110,755,-398).
            if (board.Face == CabinetShape.eFace.eRight)
            {
                mtx1 = Matrix3d.Rotation(-Math.PI / 2.0, Vector3d.YAxis, Point3d.Origin);
                mtx2 = Matrix3d.Displacement(new Vector3d(cabi.W, cabi.H, -cabi.D));
            }
            else if (board.Face == CabinetShape.eFace.eFront)
            {
                mtx2 = Matrix3d.Displacement(new Vector3d(0, cabi.H, -cabi.D));
            }
            else if (board.Face == CabinetShape.eFace.eDoor)
            {
                // The door board is centred on the cabinet front by half the width and height
                // margins, and moved back in Z by twice Z plus T.
                mtx2 = Matrix3d.Displacement(new Vector3d((cabi.W - cabi.DoorW) * 0.5,
                                                          cabi.H - (cabi.H - cabi.DoorH) * 0.5,
                                                         -board.Z * 2 - board.T));
            }
            else if (board.Face == CabinetShape.eFace.eLeft)
            {
                mtx1 = Matrix3d.Rotation(Math.PI / 2.0, Vector3d.YAxis, Point3d.Origin);
                mtx2 = Matrix3d.Displacement(new Vector3d(0, cabi.H, -cabi.DoorD));
            }
            else if (board.Face == CabinetShape.eFace.eDoorTop)
            {
                mtx2 = Matrix3d.Displacement(new Vector3d(0, cabi.H, 0));
            }

            pt = pt.TransformBy(mtx1);
            pt = pt.TransformBy(mtx2);

            return pt;
        }

        public static Point3d ToFacePoint(CabinetShape cabi, Point3d pt3dInCabi, CabinetShape.eFace faceToDraw)
        {
            // Rotates a cabinet face by 90 degrees into the drawing plane and offsets it by Pitch,
            // plus depth D for some faces. eTop and eBottom turn about the X axis, eRight and
            // eLeft about the Y axis, and all other faces pass through unchanged.
            Point3d pt = new Point3d(pt3dInCabi.X, pt3dInCabi.Y, pt3dInCabi.Z);
            Matrix3d mtx1 = Matrix3d.Identity;
            Matrix3d mtx2 = Matrix3d.Identity;

            if (faceToDraw == CabinetShape.eFace.eTop)
            {
                mtx1 = Matrix3d.Rotation(Math.PI / 2.0, Vector3d.XAxis, new Point3d(0, cabi.H, -cabi.D));
                mtx2 = Matrix3d.Displacement(new Vector3d(0, cabi.Pitch + cabi.D, cabi.D));
            }
            else if (faceToDraw == CabinetShape.eFace.eBottom)
            {
                mtx1 = Matrix3d.Rotation(-Math.PI / 2.0, Vector3d.XAxis, new Point3d(0, 0, -cabi.D));
                mtx2 = Matrix3d.Displacement(new Vector3d(0, -cabi.Pitch - cabi.D, cabi.D));
            }
            else if (faceToDraw == CabinetShape.eFace.eRight)
            {
                mtx1 = Matrix3d.Rotation(-Math.PI / 2.0, Vector3d.YAxis, new Point3d(cabi.W, 0, -cabi.D));
                mtx2 = Matrix3d.Displacement(new Vector3d(cabi.Pitch + cabi.D, 0, cabi.D));
            }
            else if (faceToDraw == CabinetShape.eFace.eLeft)
            {
                mtx1 = Matrix3d.Rotation(Math.PI / 2.0, Vector3d.YAxis, Point3d.Origin);
                mtx2 = Matrix3d.Displacement(new Vector3d(-cabi.Pitch, 0, 0));
            }

            pt = pt.TransformBy(mtx1);
            pt = pt.TransformBy(mtx2);

            return pt;
        }

        public static bool IsSameValue(string str1, string str2)
        {
            // Null and empty count as equal, so (null, "") is true while ("A", "a") is false.
            if (str1 == str2 || (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2)))
                return true;

            return false;
        }

        public static bool IsPairSymbol(PageSymbolRecord item1, PageSymbolRecord item2)
        {
            // A pair needs different group types and equal Tag, Maker, CatalogNo and LocationNo.
            // Records of the same type never pair.
            if (item1 == null || item2 == null || item1.SymbolGroupType == item2.SymbolGroupType)
                return false;

            return IsSameValue(item1.Tag, item2.Tag) && IsSameValue(item1.Maker, item2.Maker) &&
                IsSameValue(item1.CatalogNo, item2.CatalogNo) && IsSameValue(item1.LocationNo, item2.LocationNo);
        }

        public static PageSymbolRecord GetCircuitFromDevice(PageSymbolRecord device, string dbPath)
        {
            // A device with no parent handle returns null without running a query.
            if (device == null || string.IsNullOrEmpty(device.ParentHandle) == true)
                return null;

            using (DBConnection conn = new DBConnection(dbPath, true))
            {
                // Only the first matching row is returned. A null field escapes to null, which
                // interpolates as an empty string, so the query compares that field against ''.
                var simpleQuery = $"SELECT * FROM {ProjectDBDef.TableNames.DWG_PageSymbol} WHERE " +
                                  $"{ProjectDBDef.DWG_PageSymbol.SymbolGroupType} = 1" +
                                  $" AND {ProjectDBDef.DWG_PageSymbol.Tag} = '{EscapeSqlText(device.Tag)}'" +
                                  $" AND {ProjectDBDef.DWG_PageSymbol.LocationNo} = '{EscapeSqlText(device.LocationNo)}'" +
                                  $" AND {ProjectDBDef.DWG_PageSymbol.Maker} = '{EscapeSqlText(device.Maker)}'" +
                                  $" AND {ProjectDBDef.DWG_PageSymbol.CatalogNo} = '{EscapeSqlText(device.CatalogNo)}'";
                DataTable dt = conn.Execute(simpleQuery);

                if (dt == null)
                    return null;

                if (dt.Rows.Count > 0)
                {
                    return new PageSymbolRecord(dt.Rows[0], true);
                }
            }

            return null;
        }

        public static void SetShapeScale(Transaction tr, Database db, long pageNodeId, double scale)
        {
            // Negative or near-zero scales leave the drawing untouched.
            if (db == null || scale < 0 || MathUtility.IsEqualReal(scale, 0, MathUtility.TOLERANCE))
                return;

            var btr = tr.GetObject(DwgInfoUtils.GetBlockTableRecordId(db, null, false), OpenMode.ForRead) as BlockTableRecord;
            var factory = new PageObjectFactory(tr, db, pageNodeId);

            // 縮尺を変更する対象
            List<ObjectId> targetIds = new List<ObjectId>();

            // Each object is tried as a cabinet, then as a board, then as a page symbol, and only
            // Device, Duct and Rail symbols are scaled. Objects are opened for write only after
            // the scan.
            foreach (ObjectId id in btr)
            {
                if (DwgInfoUtils.IsObjectClass(id, typeof(BlockReference)) == false)
                    continue;

                var cabi = CabinetShape.Load(id, pageNodeId);
                if (cabi != null)
                {
                    targetIds.Add(id);
                    continue;
                }

                var board = InnerBoard.Load(id, pageNodeId, null);
                if (board != null)
                {
                    targetIds.Add(id);
                    continue;
                }

                var symbol = factory.GetPageSymbol(id);
                if (symbol != null &&
                    (symbol.SymbolKind == PageSymbolXDataIO.SymbolKind.Device ||
                     symbol.SymbolKind == PageSymbolXDataIO.SymbolKind.Duct ||
                     symbol.SymbolKind == PageSymbolXDataIO.SymbolKind.Rail))
                {
                    targetIds.Add(id);
                }
            }

            foreach (var id in targetIds)
            {
                // Applies the same scale on all three axes. Objects that are not block references
                // are skipped.
                var br = tr.GetObject(id, OpenMode.ForWrite, false, true) as BlockReference;
                if (br != null)
                    br.ScaleFactors = new Scale3d(scale, scale, scale);
            }
        }

        #endregion

        private static string EscapeSqlText(string value)
        {
            // Doubles single quotes for use in SQL string literals. Null stays null.
            return value?.Replace("'", "''");
        }

        #region Instances

        /// <summary>
        /// This cache is searched and filled by GetManager.
        /// </summary>
        private static List<CabinetManager> _instances = new List<CabinetManager>();

        #endregion
    }
}
