/*
 * Models a cabinet that is drawn as a block reference and holds its inner boards, and moves its
 * properties between in-memory properties, the block's XData and a SQLite table row. Load reads
 * XData from a block reference and Save writes it back. FromDataRow and AsItemArray map the table
 * columns that QueryCreateTable defines. Boards join through Add, which makes this cabinet their
 * Parent, and the entity helpers find a board's nested block reference or polylines inside this
 * cabinet's block definition. Which panels exist is packed into eFace bit flags, both for storage
 * and for enumeration.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVNETO.Cabinet
{
    public class CabinetShape : IEnumerable<InnerBoard>
    {
        /// <summary>
        /// Evaluates to "CabinetShape". It is the registered application name under which Save
        /// writes the XData, and it is the first XData entry that FromXData checks.
        /// </summary>
        public static string XD_CABINET => typeof(CabinetShape).Name;
        public const string XD_FACE = "CabinetFace";
        public const double DefaultPitch = 300;

        /// <summary>
        /// Block name derived from Name, so a cabinet named "A1" gives "__CABI_A1__".
        /// </summary>
        public string BlockName => "__CABI_" + Name + "__";

        public string Name { get; set; }
        public double W { get; set; }
        public double H { get; set; }
        public double D { get; set; }
        public double T { get; set; }
        public double DoorW { get; set; }
        public double DoorH { get; set; }
        public double DoorD { get; set; }

        // 正面は必ず存在している、そのほかの板は存在するかどうかを覚えておく
        public bool Front => true;
        public bool Top { get; set; }
        public bool Bottom { get; set; }
        public bool Right { get; set; }
        public bool Left { get; set; }
        public bool Door { get; set; }

        /// <summary>
        /// Depth of the frame without the door, for example D 400 and DoorD 50 give 350.
        /// </summary>
        public double FrameD => D - DoorD;
        public double X { get; set; }
        public double Y { get; set; }
        public string Location { get; set; }
        public string Maker { get; set; }
        public string CatalogNo { get; set; }
        public string Option { get; set; }
        /// <summary>
        /// Starts at DefaultPitch (300) until FromDataRow or FromXData overwrite it.
        /// </summary>
        public double Pitch { get; set; } = DefaultPitch;
        public bool DrawDim { get; set; }
        /// <summary>
        /// Stored only in XData; AsItemArray and the table have no column for DimScale, DrawDim or
        /// DimStyle.
        /// </summary>
        public double DimScale { get; set; } = 1;
        public string DimStyle { get; set; } = string.Empty;

        private IJEObjId _ijeId = new IJEObjId();
        /// <summary>
        /// The private setter copies into the existing _ijeId instead of replacing it, so
        /// PageNodeId and Handle below keep reading and writing that same instance.
        /// </summary>
        public IJEObjId IJEId { get => _ijeId; private set => _ijeId.CopyFrom(value); }
        public long PageNodeId { get => _ijeId.PageNodeId; set => _ijeId.PageNodeId = value; }
        public string Handle { get => _ijeId.Handle; set => _ijeId.Handle = value; }

        /// <summary>
        /// A dummy cabinet is refused by Save(Database) and prints as a fixed placeholder in
        /// ToString.
        /// </summary>
        public bool IsDummy { get; private set; }

        private List<InnerBoard> _boards = new List<InnerBoard>();

        public CabinetShape(bool isDummy = false)
        {
            IsDummy = isDummy;
        }

        /// <summary>
        /// Returns false when the board already belongs to another cabinet, or when a board with
        /// the same valid IJEId is already registered. Adding a board already in the list returns
        /// true without adding it twice.
        /// </summary>
        public bool Add(InnerBoard board)
        {
            // 他のキャビネットに含まれている場合はエラー
            if (board.Parent != null && board.Parent != this)
            {
                return false;
            }
            // 同じハンドルを持つ板を重複して登録しない
            if (board.IJEId.IsValid && _boards.Any(x => x.IJEId == board.IJEId))
            {
                return false;
            }

            if (!_boards.Contains(board))
            {
                board.Parent = this;
                _boards.Add(board);
            }

            return true;
        }

        public int Count => _boards.Count;

        public InnerBoard this[int index] => _boards[index];

        public void Remove(InnerBoard board)
        {
            if (board == null)
            {
                return;
            }
            // Matches by IJEId rather than by reference, so every board sharing that id is
            // removed. The removed board's Parent is left unchanged.
            _boards.RemoveAll(x => x.IJEId == board.IJEId);
        }

        /// <summary>
        /// Regroups boards by face and keeps the groups in the order their faces first appear.
        /// Front boards go by ascending Z, other faces by descending Z, and eDoorTop boards are
        /// appended last in their existing order.
        /// </summary>
        public void SortBoards()
        {
            var resultBoards = new List<InnerBoard>();
            var doorTopBoards = new List<InnerBoard>();
            var groupDict = _boards.GroupBy(b => b.Face);
            foreach (var g in groupDict)
            {
                // 扉の表面だけ後に追加
                if (g.Key == eFace.eDoorTop)
                {
                    doorTopBoards.AddRange(g);
                    continue;
                }
                // 正面は、板のZ座標が小さい順に。
                var thisBds = g.OrderBy(b => b.Z).ToList();
                // 正面以外は、板のZ座標が大きい順に。
                if (g.Key != eFace.eFront)
                {
                    thisBds.Reverse();
                }
                resultBoards.AddRange(thisBds);
            }
            resultBoards.AddRange(doorTopBoards);
            _boards.Clear();
            _boards.AddRange(resultBoards);
        }

        #region IEnumrator

        public IEnumerator<InnerBoard> GetEnumerator()
        {
            return _boards.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Element order must match the column order in QueryCreateTable: PageNodeId, Handle, Name,
        /// W through DoorD, Faces, Pitch, X, Y, then the four nullable text columns.
        /// </summary>
        public object[] AsItemArray()
            => new object[]
            {
                PageNodeId, Handle, Name, W, H, D, T, DoorW, DoorH, DoorD, GetFaceFlagAsLong(), Pitch, X, Y,
                Location, Maker, CatalogNo, Option,
            };

        /// <summary>
        /// eFront is always set, so the value is never 0. For example, Top and Door give 1|2|32 =
        /// 35.
        /// </summary>
        private long GetFaceFlagAsLong()
        {
            var flags = eFace.eFront;
            if (Top) flags |= eFace.eTop;
            if (Bottom) flags |= eFace.eBottom;
            if (Right) flags |= eFace.eRight;
            if (Left) flags |= eFace.eLeft;
            if (Door) flags |= eFace.eDoor;

            return (int)flags;
        }

        /// <summary>
        /// Front needs no bit because it is always true. Door is set by either eDoor or eDoorTop,
        /// and GetFaceFlagAsLong writes only eDoor back.
        /// </summary>
        private void FaceFlagsFromLong(long flags)
        {
            var face = (eFace)(int)flags;
            Top = face.HasFlag(eFace.eTop);
            Bottom = face.HasFlag(eFace.eBottom);
            Right = face.HasFlag(eFace.eRight);
            Left = face.HasFlag(eFace.eLeft);
            Door = face.HasFlag(eFace.eDoor) || face.HasFlag(eFace.eDoorTop);
        }

        /// <summary>
        /// Builds a cabinet from one table row. DimScale, DrawDim and DimStyle keep their defaults
        /// because the table does not hold them.
        /// </summary>
        public static CabinetShape FromDataRow(DataRow row)
        {
            var cabi = new CabinetShape();
            cabi.PageNodeId = row.GetLong(ProjectDBDef.DWG_Cabinet.PageNodeId);
            cabi.Handle = row.GetString(ProjectDBDef.DWG_Cabinet.Handle);
            cabi.Name = row.GetString(ProjectDBDef.DWG_Cabinet.Name);
            cabi.W = row.GetDouble(ProjectDBDef.DWG_Cabinet.W);
            cabi.H = row.GetDouble(ProjectDBDef.DWG_Cabinet.H);
            cabi.D = row.GetDouble(ProjectDBDef.DWG_Cabinet.D);
            cabi.T = row.GetDouble(ProjectDBDef.DWG_Cabinet.T);
            cabi.DoorW = row.GetDouble(ProjectDBDef.DWG_Cabinet.DoorW);
            cabi.DoorH = row.GetDouble(ProjectDBDef.DWG_Cabinet.DoorH);
            cabi.DoorD = row.GetDouble(ProjectDBDef.DWG_Cabinet.DoorD);
            cabi.Pitch = row.GetDouble(ProjectDBDef.DWG_Cabinet.Pitch);
            cabi.X = row.GetDouble(ProjectDBDef.DWG_Cabinet.X);
            cabi.Y = row.GetDouble(ProjectDBDef.DWG_Cabinet.Y);
            // Parses the same Handle column into IJEId, whose setter copies it into the shared
            // _ijeId after PageNodeId and Handle were set above.
            cabi.IJEId = IJEObjId.FromString(row.GetString(ProjectDBDef.DWG_Cabinet.Handle));
            // A missing Faces value defaults to 0, which leaves every optional panel false.
            cabi.FaceFlagsFromLong(row.GetLong(ProjectDBDef.DWG_Cabinet.Faces, 0L));
            cabi.Location = row.GetString(ProjectDBDef.DWG_Cabinet.Location);
            cabi.Maker = row.GetString(ProjectDBDef.DWG_Cabinet.Maker);
            cabi.CatalogNo = row.GetString(ProjectDBDef.DWG_Cabinet.CatalogNo);
            cabi.Option = row.GetString(ProjectDBDef.DWG_Cabinet.Option);
            return cabi;
        }

        /// <summary>
        /// The order of entries here defines the indexes that FromXData's switch reads, so adding
        /// or moving an entry needs the same change there.
        /// </summary>
        private ResultBuffer ToXData()
        {
            // A null DimStyle is written as an empty string.
            DimStyle = DimStyle ?? string.Empty;
            var subId = new ResultBuffer();
            XDataUtility.Add(subId, DxfCode.ExtendedDataRegAppName, XD_CABINET);
            XDataUtility.Add(subId, DxfCode.ExtendedDataInteger32, PageNodeId);        // PageNodeId
            XDataUtility.Add(subId, DxfCode.ExtendedDataAsciiString, Name);            // 名称
            XDataUtility.Add(subId, DxfCode.ExtendedDataReal, W);                      // W
            XDataUtility.Add(subId, DxfCode.ExtendedDataReal, H);                      // H
            XDataUtility.Add(subId, DxfCode.ExtendedDataReal, D);                      // D
            XDataUtility.Add(subId, DxfCode.ExtendedDataReal, T);                      // t
            XDataUtility.Add(subId, DxfCode.ExtendedDataReal, DoorW);                  // DoorW
            XDataUtility.Add(subId, DxfCode.ExtendedDataReal, DoorH);                  // DoorH
            XDataUtility.Add(subId, DxfCode.ExtendedDataReal, DoorD);                  // DoorD
            XDataUtility.Add(subId, DxfCode.ExtendedDataReal, Pitch);                  // Pitch
            XDataUtility.Add(subId, DxfCode.ExtendedDataInteger32, GetFaceFlagAsLong());       // 板の有無　Flags
            XDataUtility.Add(subId, DxfCode.ExtendedDataReal, DimScale);               // 寸法線尺度
            XDataUtility.Add(subId, DxfCode.ExtendedDataInteger32, DrawDim ? 1 : 0);           // 寸法線を描くかどうか
            XDataUtility.Add(subId, DxfCode.ExtendedDataAsciiString, DimStyle);        // 寸法線のスタイル
            XDataUtility.Add(subId, DxfCode.ExtendedDataAsciiString, Location);        // 使用場所
            XDataUtility.Add(subId, DxfCode.ExtendedDataAsciiString, Maker);           // 製造者
            XDataUtility.Add(subId, DxfCode.ExtendedDataAsciiString, CatalogNo);       // 型番
            XDataUtility.Add(subId, DxfCode.ExtendedDataAsciiString, Option);          // オプション

            return subId;
        }

        /// <summary>
        /// Reads entries by position. A first entry other than XD_CABINET rejects the buffer, and a
        /// missing trailing entry leaves its property unchanged. Returns true only when Name ends
        /// up non-empty.
        /// </summary>
        private bool FromXData(ResultBuffer xd)
        {
            var buf = xd.AsArray();
            var isFailed = false;
            for (int i = 0; i < buf.Length; i++)
            {
                var d = buf[i];
                switch (i)
                {
                    case 0:
                        if (d.GetXDataValue("") != XD_CABINET)
                        {
                            return false;
                        }
                        break;
                    case 1: PageNodeId = d.GetXDataValue(-1); break;
                    case 2: Name = d.GetXDataValue(""); break;
                    case 3: W = d.GetXDataValue(0D); break;
                    case 4: H = d.GetXDataValue(0D); break;
                    case 5: D = d.GetXDataValue(0D); break;
                    case 6: T = d.GetXDataValue(0D); break;
                    case 7: DoorW = d.GetXDataValue(0D); break;
                    case 8: DoorH = d.GetXDataValue(0D); break;
                    case 9: DoorD = d.GetXDataValue(0D); break;
                    case 10: Pitch = d.GetXDataValue(0D); break;
                    case 11: FaceFlagsFromLong(d.GetXDataValue(0)); break;
                    case 12: DimScale = d.GetXDataValue(1.0); break;
                    case 13: DrawDim = d.GetXDataValue(false); break;
                    case 14: DimStyle = d.GetXDataValue(string.Empty); break;
                    // isFailed is set only once index 15 exists, so a buffer with 15 or fewer
                    // entries takes Location from Name after the loop.
                    case 15: Location = d.GetXDataValue(""); isFailed = true; break;
                    case 16: Maker = d.GetXDataValue(""); break;
                    case 17: CatalogNo = d.GetXDataValue(""); break;
                    case 18: Option = d.GetXDataValue(""); break;
                }
            }
            if (!isFailed)
            {
                Location = Name;
            }

            return string.IsNullOrEmpty(Name) == false;
        }

        /// <summary>
        /// Returns null for an invalid id, a non-block-reference object, missing XData or XData
        /// that FromXData rejects.
        /// </summary>
        public static CabinetShape Load(ObjectId id, long pageNodeId)
        {
            CabinetShape cabi = null;

            if (id.IsValid == false || id.Database == null)
            {
                return null;
            }

            using (var tr = id.Database.TransactionManager.StartTransaction())
            {
                var body = tr.GetObject(id, OpenMode.ForRead, false, true) as BlockReference;
                if (body == null)
                {
                    return null;
                }
                // ブロックに対して設定されているXDataから、該当するPageNodeIdを持つ板を取得
                var xd = body.GetXDataForApplication(XD_CABINET);
                if (xd == null)
                {
                    return cabi;
                }
                cabi = new CabinetShape();
                if (cabi.FromXData(xd) == false)
                {
                    return null;
                }
                // PageNodeId and Handle come from the arguments and the object id, overriding the
                // PageNodeId read from XData.
                cabi.PageNodeId = pageNodeId;
                cabi.Handle = id.Handle.ToString();
                // ジオメトリ情報を取得
                cabi.X = body.Position.X;
                cabi.Y = body.Position.Y;
            }
            return cabi;
        }

        public bool Save(Database db)
        {
            if (db == null || IsDummy) return false;
            // Resolves the stored Handle to an ObjectId in db, then defers to Save(ObjectId).
            var id = DwgInfoUtils.ToObjectId(db, Handle);
            return Save(id);
        }

        public bool Save(ObjectId id)
        {
            if (id.IsValid == false || id.Database == null) return false;

            // Handle is overwritten with the target object's handle before the id check.
            Handle = id.Handle.ToString();
            if (IJEId.IsValid == false)
            {
                // When the id is still invalid, it takes the drawing's PageNodeId. If the id stays
                // invalid after that, nothing is written.
                PageNodeId = ProjectUtility.GetPageNodeId(id.Database);
            }
            if (IJEId.IsValid == false)
            {
                return false;
            }

            using (var tr = id.Database.TransactionManager.StartTransaction())
            {
                var body = tr.GetObject(id, OpenMode.ForWrite, false, true) as BlockReference;
                if (body == null)
                {
                    return false;
                }

                var xd = ToXData();
                if (xd == null)
                {
                    return false;
                }
                // ブロック参照にXDataを登録
                XDataUtility.RegAppName(id.Database, XD_CABINET);
                body.XData = xd;
                tr.Commit();
            }
            return true;
        }

        public override string ToString()
        {
            if (IsDummy) return "(なし)";
            return Name;
        }

        /// <summary>
        /// Yields in the fixed order Front, Top, Right, Left, Bottom, Door. eDoorTop is never
        /// yielded.
        /// </summary>
        public IEnumerable<eFace> Faces
        {
            get
            {
                if (Front) { yield return eFace.eFront; }
                if (Top) { yield return eFace.eTop; }
                if (Right) { yield return eFace.eRight; }
                if (Left) { yield return eFace.eLeft; }
                if (Bottom) { yield return eFace.eBottom; }
                if (Door) { yield return eFace.eDoor; }
            }
        }

        /// <summary>
        /// The box inside the panels, inset by T on every side, with depth along negative Z. For
        /// example, W 600, H 800, D 400 and T 20 give (20,20,-380) to (580,780,-20).
        /// </summary>
        public Extents3d AsExtend3d()
        {
            var t = T;
            var start = new Point3d(t, t, -D + t);
            var end = new Point3d(W - t, H - t, -t);
            return new Extents3d(start, end);
        }

        #region Entity Wrapper

        /// <summary>
        /// The Handle may name either a block reference, whose definition is then opened, or the
        /// block table record itself. Any other object gives null.
        /// </summary>
        private BlockTableRecord GetBlockTableRecord(Transaction tr, Database db)
        {
            var id = DwgInfoUtils.ToObjectId(db, Handle);
            BlockTableRecord thisBlk = null;
            // 新規挿入時、ブロック名が確定していないのでgdBlock.Recordによってはキャビネットモードの判定がおかしくなる
            // => ハンドルから直接取得
            var ent = tr.GetObject(id, OpenMode.ForRead, false, true);
            if (ent is BlockReference)
            {
                var br = ent as BlockReference;
                thisBlk = tr.GetObject(br.BlockTableRecord, OpenMode.ForRead, false, true) as BlockTableRecord;
            }
            else if (ent is BlockTableRecord)
            {
                thisBlk = ent as BlockTableRecord;
            }
            return thisBlk;
        }

        /// <summary>
        /// Returns the first nested block reference whose name matches brd.BlockName, ignoring
        /// case. Returns ObjectId.Null when brd is not this cabinet's board or nothing matches.
        /// </summary>
        public ObjectId GetBoradRefFromBlock(Transaction tr, Database db, InnerBoard brd)
        {
            if (this != brd.Parent)
            {
                return ObjectId.Null;
            }
            var blk = GetBlockTableRecord(tr, db);
            if (blk == null)
            {
                return ObjectId.Null;
            }
            foreach (var objId in blk)
            {
                if (objId.IsObjectClass(typeof(BlockReference)))
                {
                    var m = tr.GetObject(objId, OpenMode.ForRead, false, true) as BlockReference;
                    if (string.Compare(m.Name, brd.BlockName, true) == 0)
                    {
                        return objId;
                    }
                }
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Collects the polylines in this cabinet's block that carry board XData naming brd. The
        /// list is empty when brd belongs to another cabinet.
        /// </summary>
        public List<ObjectId> GetBoradPolylines(Transaction tr, Database db, InnerBoard brd)
        {
            var ids = new List<ObjectId>();
            if (this != brd.Parent)
            {
                return ids;
            }
            var blk = GetBlockTableRecord(tr, db);
            if (blk == null)
            {
                return ids;
            }
            foreach (var objId in blk)
            {
                if (objId.IsObjectClass(typeof(Polyline)))
                {
                    var m = tr.GetObject(objId, OpenMode.ForRead, false, true) as Polyline;
                    var bXd = m.GetXDataForApplication(InnerBoard.XD_BOARD);
                    if (bXd == null)
                    {
                        continue;
                    }
                    // Index 1 of the board XData is compared with the board name, ignoring case.
                    if (string.Compare(bXd.AsArray()[1].Value.ToString(), brd.Name, true) != 0)
                    {
                        continue;
                    }
                    ids.Add(objId);
                }
            }
            return ids;
        }
        #endregion

        #region SQLite
        /// <summary>
        /// Rows are keyed by the pair PageNodeId and Handle. Only Location, Maker, CatalogNo and
        /// Option may be null.
        /// </summary>
        public static string QueryCreateTable =
            $"CREATE TABLE IF NOT EXISTS {ProjectDBDef.TableNames.DWG_Cabinet} ("
                + $"{ProjectDBDef.DWG_Cabinet.PageNodeId} INTEGER NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.Handle} TEXT NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.Name} TEXT NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.W} REAL NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.H} REAL NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.D} REAL NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.T} REAL NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.DoorW} REAL NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.DoorH} REAL NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.DoorD} REAL NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.Faces} INTEGER NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.Pitch} REAL NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.X} REAL NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.Y} REAL NOT NULL, "
                + $"{ProjectDBDef.DWG_Cabinet.Location} TEXT, "
                + $"{ProjectDBDef.DWG_Cabinet.Maker} TEXT, "
                + $"{ProjectDBDef.DWG_Cabinet.CatalogNo} TEXT, "
                + $"{ProjectDBDef.DWG_Cabinet.Option} TEXT, "
                + $"PRIMARY KEY ({ProjectDBDef.DWG_Cabinet.PageNodeId}, {ProjectDBDef.DWG_Cabinet.Handle})"
            + ")";

        public static readonly string SQLSelectAll = $"SELECT * FROM {ProjectDBDef.TableNames.DWG_Cabinet}";
        /// <summary>
        /// Adds X to an existing table. The default 0 fills the NOT NULL column for rows that
        /// already exist.
        /// </summary>
        public static readonly string AddXColumn = $"ALTER TABLE {ProjectDBDef.TableNames.DWG_Cabinet} ADD COLUMN {ProjectDBDef.DWG_Cabinet.X} REAL NOT NULL DEFAULT 0";
        public static readonly string AddYColumn = $"ALTER TABLE {ProjectDBDef.TableNames.DWG_Cabinet} ADD COLUMN {ProjectDBDef.DWG_Cabinet.Y} REAL NOT NULL DEFAULT 0";
        /// <summary>
        /// The four text columns are added without defaults, so existing rows get null there.
        /// </summary>
        public static readonly string AddCabinetLocationColumn = $"ALTER TABLE {ProjectDBDef.TableNames.DWG_Cabinet} ADD COLUMN {ProjectDBDef.DWG_Cabinet.Location} TEXT";
        public static readonly string AddCabinetMakerColumn = $"ALTER TABLE {ProjectDBDef.TableNames.DWG_Cabinet} ADD COLUMN {ProjectDBDef.DWG_Cabinet.Maker} TEXT";
        public static readonly string AddCabinetCatalogNoColumn = $"ALTER TABLE {ProjectDBDef.TableNames.DWG_Cabinet} ADD COLUMN {ProjectDBDef.DWG_Cabinet.CatalogNo} TEXT";
        public static readonly string AddCabinetOptionColumn = $"ALTER TABLE {ProjectDBDef.TableNames.DWG_Cabinet} ADD COLUMN {ProjectDBDef.DWG_Cabinet.Option} TEXT";
        #endregion

        /// <summary>
        /// Each value is a distinct power of two, so faces combine by bitwise OR. eDoorTop marks
        /// boards that SortBoards places last.
        /// </summary>
        [Flags]
        public enum eFace
        {
            eFront = 1,
            eTop = 2,
            eBottom = 4,
            eRight = 8,
            eLeft = 16,
            eDoor = 32,
            eDoorTop = 64
        }

        /// <summary>
        /// Holds display names for the front, side and door faces. eTop and eBottom have no entry.
        /// </summary>
        public static readonly Dictionary<eFace, string> FaceStringDict = new Dictionary<eFace, string>()
        {
            { eFace.eFront, "正面" },
            { eFace.eRight, "右側面" },
            { eFace.eLeft, "左側面" },
            { eFace.eDoor, "扉面" },
            { eFace.eDoorTop, "扉表面" },
        };
    }
}
