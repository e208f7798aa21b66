/*
 * Represents a named board that sits in a drawing as a block reference, optionally under a
 * cabinet. Its data moves between three stores: extended data on the block reference, a project
 * table row, and the block name text. Load reads the extended data into a new instance and fills
 * the handle, page node and insertion point from the entity. Save writes the same fields back and
 * keeps a "TAG" attribute showing Name. AsItemArray and FromDataRaw carry a row whose values
 * follow QueryCreateTable's column order. The instance owns one id object for itself and one for
 * its parent, and the handle and page-node properties read and write their parts.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVNETO.Cabinet
{
	public class InnerBoard
	{
        #region Private property
        /// <summary>
        /// Stays null for boards read from a row or built without a cabinet; the block name,
        /// centring checks and ToString all treat null the same as a dummy parent.
        /// </summary>
        private CabinetShape _parent = null;
        private const double MaxSize = 5000.0;
        /// <summary>
        /// These id objects are assigned only here. The setters below copy into them with CopyFrom
        /// or change their parts, so the reference held by this instance is never replaced.
        /// </summary>
        private IJEObjId _parentIjeId = new IJEObjId();
        private IJEObjId _ijeId = new IJEObjId();
        #endregion


        #region Public static property
        /// <summary>
        /// Evaluates to the class name "InnerBoard". It is both the registered application name and
        /// extended-data value 0, so renaming the class stops Load from recognising boards saved
        /// under the old name.
        /// </summary>
        public static string XD_BOARD   { get { return typeof(InnerBoard).Name; } }
        #endregion


        #region public property
        public CabinetShape Parent
        {
            get { return _parent; }
            // A null value is ignored and the old parent stays. A non-null value also copies the
            // cabinet's whole id into ParentIJEId.
            set
            {
                if (value != null)
                {
                    ParentIJEId = value.IJEId;
                    _parent     = value;
                }
            }
		}
        public IJEObjId ParentIJEId
        {
            get { return _parentIjeId; }
            private set { _parentIjeId.CopyFrom(value); }
        }
        public Int64 ParentPageNodeId
        {
            get { return _parentIjeId.PageNodeId; }
            private set { _parentIjeId.PageNodeId = value; }
        }
        public string ParentHandle
        {
            get { return _parentIjeId.Handle; }
            private set { _parentIjeId.Handle = value; }
        }
        public string Name { get; set; }
        public double W { get; set; }
        public double H { get; set; }
        public double T { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double PosX { get; set; }
        public double PosY { get; set; }
        public string Location { get; set; }            // 器具番号
        public string Maker { get; set; }               // メーカー
        public string CatalogNo { get; set; }           // 品番
        public string Option { get; set; }              // OP
        public bool HasWipeout { get; set; }
        /// <summary>
        /// Selects the block-name suffix and the ToString prefix.
        /// </summary>
        public CabinetShape.eFace Face { get; set; } = CabinetShape.eFace.eFront;
        /// <summary>
        /// Set only by Load: true when the block reference carries at least one attribute.
        /// </summary>
        public bool HasAttributes { get; private set; }
        public IJEObjId IJEId
        {
            get { return _ijeId; }
            private set { _ijeId.CopyFrom(value); }
        }
        public Int64 PageNodeId
        {
            get { return _ijeId.PageNodeId; }
            private set { _ijeId.PageNodeId = value; }
        }
        public string Handle
        {
            get { return _ijeId.Handle; }
            private set { _ijeId.Handle = value; }
        }
        public string BlockName
        {
            get
            {
                // For example, Name "B1" under a real parent "P1" with the front face gives
                // "Board-P1-B1-eFront", since Face.ToString yields the enum member name. With no
                // parent or a dummy parent the result is "Board-B1".
                if(string.IsNullOrEmpty(Name))
                {
                    return null;
                }
                else
                if(null == Parent || Parent.IsDummy)
                {
                    // Boardのみ
                    return "Board-" + Name;
                }
                else
                {
                    return "Board-" + Parent.Name + "-" + Name + "-" + Face.ToString();
                }
            }
        }
        #endregion


        #region Public static method
        /// <summary>
        /// Reverses BlockName by splitting on dashes. Only the 2-part and 4-part forms with a
        /// case-insensitive "Board" first part are accepted, returning part 1 or part 2
        /// respectively. "Board-P1-B1-eFront" yields "B1". A cabinet or board name that itself
        /// contains a dash changes the part count and yields an empty string, as does any other
        /// input.
        /// </summary>
        public static string GetBoardNameFromBlockName(string blockName)
        {
            string ret = string.Empty;

            if(String.IsNullOrEmpty(blockName))
            {
                return ret;
            }
            string[] items = blockName.Split("-".ToCharArray());
            if (items.Length != 2 && items.Length != 4)
            {
                return ret;
            }
            if(0 != string.Compare(items[0], "Board", true))
            {
                return ret;
            }
            int nIdx = 1;
            if(items.Length == 4)
            {
                nIdx = 2;
            }
            ret = items[nIdx];

            return ret;
        }
        /// <summary>
        /// Reduces the name of the block being edited in place to a board name by the rule above;
        /// empty when that block is not a board block.
        /// </summary>
        public static string GetRefEditBoardName()
        {
            string blockName = Misc.GetRefEditName();
            string boardName = GetBoardNameFromBlockName(blockName);

            return boardName;
        }
        #endregion


        #region Constructor
        /// <summary>
        /// Used by the loaders, which set the fields themselves.
        /// </summary>
        private InnerBoard()
        {
        }
        public InnerBoard(CabinetShape parent)
        {
            Parent = parent;
            if (null != Parent && Parent.IsDummy == false)
            {
                ParentIJEId = Parent.IJEId;
            }
        }
        /// <summary>
        /// True when the board is horizontally centred in its parent. With Parent.W 600 and W 400,
        /// X must equal (600 - 400) * 0.5 = 100 within the tolerance. Always false without a real
        /// parent.
        /// </summary>
        public bool IsCenterX
        {
            get
            {
                if (null == Parent || Parent.IsDummy)
                {
                    return false;
                }
                return MathUtility.IsEqualReal((Parent.W - W) * 0.5, X, MathUtility.TOLERANCE);
            }
        }
        /// <summary>
        /// The vertical counterpart: with Parent.H 800 and H 500, Y must be 150 within the
        /// tolerance.
        /// </summary>
        public bool IsCenterY
        {
            get
            {
                if (null == Parent || Parent.IsDummy)
                {
                    return false;
                }
                return MathUtility.IsEqualReal((Parent.H - H) * 0.5, Y, MathUtility.TOLERANCE);
            }
        }
        #endregion


        #region Public Methods
        /// <summary>
        /// Values follow the column order of QueryCreateTable. HasWipeout has no column, so it does
        /// not survive a round trip through the table.
        /// </summary>
        public object[] AsItemArray()
        {
            return (new object[] {
                // PK
                ParentPageNodeId,
                ParentHandle,
                PageNodeId,
                Handle,
                // Not PK
                Name,
                (int)Face,
                X,
                Y,
                Z,
                W,
                H,
                T,
                PosX,
                PosY,
                Location,
                Maker,
                CatalogNo,
                Option
            });
        }
		/// <summary>
		/// Reads each field by column name, so column order does not matter here. Numbers pass -1
		/// and text passes null as defaults, which means a missing face becomes the enum value -1.
		/// HasWipeout stays false.
		/// </summary>
		public static InnerBoard FromDataRaw(DataRow row)
		{
			InnerBoard ret = new InnerBoard();
			ret.ParentPageNodeId    = Misc.GetLong      (row, ProjectDBDef.DWG_Board.ParentPageNodeId   , -1);
			ret.ParentHandle        = Misc.GetString    (row, ProjectDBDef.DWG_Board.ParentHandle       , null);
			ret.PageNodeId          = Misc.GetLong      (row, ProjectDBDef.DWG_Board.PageNodeId       	, -1);
			ret.Handle              = Misc.GetString    (row, ProjectDBDef.DWG_Board.Handle             , null);
			ret.Name                = Misc.GetString    (row, ProjectDBDef.DWG_Board.Name			    , null);
			ret.Face                = (CabinetShape.eFace)Misc.GetLong (row, ProjectDBDef.DWG_Board.Face , -1);
			ret.X                   = Misc.GetDouble    (row, ProjectDBDef.DWG_Board.X                  , -1);
			ret.Y                   = Misc.GetDouble    (row, ProjectDBDef.DWG_Board.Y                  , -1);
			ret.Z                   = Misc.GetDouble    (row, ProjectDBDef.DWG_Board.Z                  , -1);
			ret.W                   = Misc.GetDouble    (row, ProjectDBDef.DWG_Board.W                  , -1);
			ret.H                   = Misc.GetDouble    (row, ProjectDBDef.DWG_Board.H                  , -1);
			ret.T                   = Misc.GetDouble    (row, ProjectDBDef.DWG_Board.T                  , -1);
			ret.PosX                = Misc.GetDouble    (row, ProjectDBDef.DWG_Board.PosX               , -1);
			ret.PosY                = Misc.GetDouble    (row, ProjectDBDef.DWG_Board.PosY               , -1);
			ret.Location            = Misc.GetString    (row, ProjectDBDef.DWG_Board.Location           , null);
			ret.Maker               = Misc.GetString    (row, ProjectDBDef.DWG_Board.Maker              , null);
			ret.CatalogNo           = Misc.GetString    (row, ProjectDBDef.DWG_Board.CatalogNo          , null);
			ret.Option              = Misc.GetString    (row, ProjectDBDef.DWG_Board.Option             , null);
			return ret;
		}
		/// <summary>
		/// Builds a positional buffer. Value 0 is the application name, followed by the parent id
		/// as text, page node, name, face, six dimensions, the wipeout flag as 1 or 0, and four
		/// text fields. FromXData reads by the same indexes, so both must change together, and
		/// appended fields keep shorter buffers readable.
		/// </summary>
		private ResultBuffer ToXData()
		{
			ResultBuffer rb = new ResultBuffer();
			XDataUtility.Add(rb, DxfCode.ExtendedDataRegAppName, XD_BOARD);
			// Written as text and parsed back with IJEObjId.FromString.
			XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, ParentIJEId.ToString());
			// Only the page node of the board's own id is written; Load takes the handle from the
			// entity instead.
			XDataUtility.Add(rb, DxfCode.ExtendedDataInteger64, PageNodeId);
			XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, Name);
			XDataUtility.Add(rb, DxfCode.ExtendedDataInteger64, (Int64)Face);
			XDataUtility.Add(rb, DxfCode.ExtendedDataReal, X);
			XDataUtility.Add(rb, DxfCode.ExtendedDataReal, Y);
			XDataUtility.Add(rb, DxfCode.ExtendedDataReal, Z);
			XDataUtility.Add(rb, DxfCode.ExtendedDataReal, W);
			XDataUtility.Add(rb, DxfCode.ExtendedDataReal, H);
			XDataUtility.Add(rb, DxfCode.ExtendedDataReal, T);
			XDataUtility.Add(rb, DxfCode.ExtendedDataInteger64, HasWipeout ? 1 : 0);
			XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, Location);			// 器具番号
            XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, Maker);             // メーカー
            XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, CatalogNo);         // 品番
            XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, Option);            // OP
            return rb;
		}
		/// <summary>
		/// Reads only as many values as the buffer holds, so a short buffer leaves later fields
		/// untouched. Returns false at once if value 0 is not the board application name. Otherwise
		/// it returns false only when Name ends up empty.
		/// </summary>
		private bool FromXData(ResultBuffer xd)
		{
            bool    hasLocation = false;
            TypedValue[] values = xd.AsArray();
			for(int i = 0; i < values.Length; i++)
			{
				TypedValue value = values[i];
				switch(i)
				{
					case  0: if(XDataUtility.GetXDataValue(value, "") != XD_BOARD)  return false;       break;
					case  1: ParentIJEId        = IJEObjId.FromString(XDataUtility.GetXDataValue(value, string.Empty));  break;
					case  2: PageNodeId         = XDataUtility.GetXDataValue(value, -1);            break;
					case  3: Name               = XDataUtility.GetXDataValue(value, "");            break;
					case  4: Face               = (CabinetShape.eFace)XDataUtility.GetXDataValue(value, 0);  break;
					case  5: X                  = XDataUtility.GetXDataValue(value, 0.0);           break;
					case  6: Y                  = XDataUtility.GetXDataValue(value, 0.0);           break;
					case  7: Z                  = XDataUtility.GetXDataValue(value, 0.0);           break;
					case  8: W                  = XDataUtility.GetXDataValue(value, 0.0);           break;
					case  9: H                  = XDataUtility.GetXDataValue(value, 0.0);           break;
					case 10: T                  = XDataUtility.GetXDataValue(value, 0.0);           break;
					case 11: HasWipeout         = XDataUtility.GetXDataValue(value, 0) == 1;        break;
					// Set only when the buffer reaches index 12.
					case 12: hasLocation        = true; 
                             Location           = XDataUtility.GetXDataValue(value, "");            break;
					case 13: Maker              = XDataUtility.GetXDataValue(value, "");            break;
					case 14: CatalogNo          = XDataUtility.GetXDataValue(value, "");            break;
					case 15: Option             = XDataUtility.GetXDataValue(value, "");            break;
				}
			}
            // A buffer of 12 or fewer values has no location, so Name stands in for it.
            if (!hasLocation)
            {
                Location = Name;
            }
			return !string.IsNullOrEmpty(Name);
		}
		/// <summary>
		/// Opens the object read-only in a transaction that is disposed without commit. An object
		/// that is not a block reference reaches the overload below as null and yields null.
		/// </summary>
		public static InnerBoard Load(ObjectId id, Int64 pageNodeId, CabinetShape cabi = null)
		{
			InnerBoard ret = null;
			if(!id.IsValid || null == id.Database)
			{
				return null;
			}
			using(Transaction tr = id.Database.TransactionManager.StartTransaction())
			{
				BlockReference entBoard = tr.GetObject(id, OpenMode.ForRead) as BlockReference;
				ret = Load(entBoard, pageNodeId, cabi);
			}
			return ret;
		}
		/// <summary>
		/// Returns null when the entity is not a block reference, has no board extended data, or
		/// decodes to an empty name.
		/// </summary>
		public static InnerBoard Load(Entity ent, Int64 pageNodeId, CabinetShape cabi = null)
		{
			InnerBoard ret = null;
			if(null == ent || null == ent.Database)
			{
				return null;
			}
			BlockReference entBoard = ent as BlockReference;
			if (null == entBoard)
			{
				return null;
			}
			Valrolio.Quavirel.DatabaseServices.ResultBuffer xd = entBoard.GetXDataForApplication(XD_BOARD);
			if (null == xd)
			{
				return null;
			}
			ret = new InnerBoard();
			if(false == ret.FromXData(xd))
			{
				return null;
			}
			// The caller's page node replaces the parent page node read from extended data. When a
			// cabinet is given, a board on a different page node is rejected before the Parent
			// setter overwrites the whole parent id with the cabinet's.
			ret.ParentPageNodeId = pageNodeId;
			if (null != cabi)
			{
				if(ret.ParentPageNodeId != cabi.PageNodeId)
				{
					return null;
				}
				ret.Parent = cabi;
			}
			// Board and parent share the caller's page node. PosX and PosY come from the insertion
			// point, not from extended data.
			ret.PageNodeId = pageNodeId;
			ret.Handle = ent.ObjectId.Handle.ToString();
			ret.PosX = entBoard.Position.X;
            ret.PosY = entBoard.Position.Y;
            ret.HasAttributes = entBoard.AttributeCollection.Count > 0;
			return ret;
		}
		/// <summary>
		/// Resolves the stored Handle to an object id in db and saves to that object.
		/// </summary>
		public bool Save(Database db)
		{
			if (null == db)
			{
				return false;
			}
			return Save(DwgInfoUtils.ToObjectId(db, this.Handle));
		}
        /// <summary>
        /// Adopts the reference's handle and takes the page node from the drawing only while the
        /// board's own id is not valid. Fails if the id is still invalid. Returning from inside the
        /// transaction skips Commit, so nothing is written when the object is not a block
        /// reference.
        /// </summary>
        public bool Save(ObjectId idBoardRef)
        {
			if (!idBoardRef.IsValid || idBoardRef.Database == null)
			{
				return false;
			}
			Handle = idBoardRef.Handle.ToString();
            if(false == IJEId.IsValid)
            {
	            PageNodeId = ProjectUtility.GetPageNodeId(idBoardRef.Database);
            }
			if(false == IJEId.IsValid)
			{
				return false;
			}
			using(Transaction tr = idBoardRef.Database.TransactionManager.StartTransaction())
			{
				BlockReference entWipeout = tr.GetObject(idBoardRef, OpenMode.ForWrite, false, true) as Valrolio.Quavirel.DatabaseServices.BlockReference;
                if (null == entWipeout)
                {
                    return false;
                }
                ResultBuffer xd = ToXData();
				if (xd == null)
				{
					return false;
				}
				// The application name has to be registered in the drawing before extended data
				// naming it is attached.
				XDataUtility.RegAppName(idBoardRef.Database, XD_BOARD);
				entWipeout.XData = xd;
                // The attribute is maintained only when the board reference lies directly in a
                // layout, not when it is nested inside another block.
                Valrolio.Quavirel.DatabaseServices.BlockTableRecord boardBtr = tr.GetObject(entWipeout.OwnerId, OpenMode.ForRead, false, true) as Valrolio.Quavirel.DatabaseServices.BlockTableRecord;
                if (boardBtr.IsLayout)
                {
                    IEnumerable<AttributeReference> queryAttr = 
                        from ObjectId id in entWipeout.AttributeCollection
                        where id.IsValid
                        select tr.GetObject(id, OpenMode.ForWrite, false, true) as AttributeReference;

                    // Tag comparison ignores case.
                    AttributeReference attr = queryAttr.FirstOrDefault(a => 0 == string.Compare(a.Tag, "TAG", true));
                    if(null == attr)
                    {
                        // The reference has no TAG attribute, so a definition is ensured in the
                        // board's own block first. A reference is then built from it, placed with
                        // the block transform, appended and added to the transaction.
                        ObjectId idAttr = InnerBoard.CreateAttribute(entWipeout.BlockTableRecord, "TAG", "器具番号");
                        AttributeDefinition attrDef = tr.GetObject(idAttr, OpenMode.ForRead, false, true) as AttributeDefinition;
                        if(null != attrDef)
                        {
                            attr = new AttributeReference();
                            attr.Tag = attrDef.Tag;
                            attr.TextString = attrDef.TextString;
                            attr.SetAttributeFromBlock(attrDef, entWipeout.BlockTransform);
                            entWipeout.AttributeCollection.AppendAttribute(attr);
                            tr.AddNewlyCreatedDBObject(attr, true);
                        }
                    }
                    if (null != attr)
                    {
                        // Overwrites any earlier attribute text with the board name.
                        attr.TextString = Name;
                    }
                }
				tr.Commit();
			}
			return true;
		}
		/// <summary>
		/// Returns the id of the block's existing definition with the given tag, matched regardless
		/// of case. Otherwise it appends a new definition at (0, 1, 0) with height 20, empty
		/// default text and the drawing's current text style. Its own transaction commits only when
		/// a definition is added. Returns ObjectId.Null when the id has no database.
		/// </summary>
		static private ObjectId CreateAttribute(ObjectId idBlkRec, string tag, string prompt)
		{
			ObjectId ret = ObjectId.Null;
			Database db = idBlkRec.Database;
			if (null == db)
			{
				return ret;
			}
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				BlockTableRecord blockRec = tr.GetObject(idBlkRec, OpenMode.ForRead, false, true) as BlockTableRecord;
                IEnumerable<AttributeDefinition> queryAttr = 
                    from ObjectId id in blockRec
                    where DwgInfoUtils.IsObjectClass(id, typeof(AttributeDefinition))
                    let attr = tr.GetObject(id, OpenMode.ForRead, false, true) as AttributeDefinition
                    select attr;

                AttributeDefinition attrDef = queryAttr.FirstOrDefault(a => 0 == string.Compare(a.Tag, tag, true));
                if (null == attrDef)
                {
                    // The record was opened for read, so it must be upgraded before an entity can
                    // be appended.
                    blockRec.UpgradeOpen();
                    attrDef = new AttributeDefinition(new Point3d(0.0, 0.0, 0.0), "", tag, prompt, db.Textstyle);
                    attrDef.Position = new Point3d(0.0, 1.0, 0.0);
                    attrDef.Height = 20.0;
                    ret = blockRec.AppendEntity(attrDef);
                    tr.AddNewlyCreatedDBObject(attrDef, true);
                    tr.Commit();
                }
                else
                {
                    ret = attrDef.ObjectId;
                }
			}
			return ret;
		}
		#endregion


        #region Override method
        /// <summary>
        /// Prefixes a bracketed one-character face label. Faces not listed get no prefix, and a
        /// board without a real parent shows only Name.
        /// </summary>
        public override string ToString()
        {
            string dispFace = string.Empty;
            switch(Face)
            {
            case CabinetShape.eFace.eFront:     dispFace = "[正]"; break;
            case CabinetShape.eFace.eRight:     dispFace = "[右]"; break;
            case CabinetShape.eFace.eLeft:      dispFace = "[左]"; break;
            case CabinetShape.eFace.eDoor:      dispFace = "[扉]"; break;
            case CabinetShape.eFace.eDoorTop:   dispFace = "[表]"; break;
            }
            if(null == Parent || Parent.IsDummy)
            {
                dispFace = string.Empty;
            }

            return dispFace + Name;
        }
        #endregion


        #region Public method
        /// <summary>
        /// Collects the ids of every entity in the board's block definition, not the reference
        /// itself. The list is empty when db is null, Handle is empty, or the handle does not open
        /// a block reference.
        /// </summary>
        public List<ObjectId> GetObjects(Database db)
        {
            List<ObjectId> objs = new List<ObjectId>();
            if (null == db || string.IsNullOrEmpty(Handle))
	            return objs;

            ObjectId id = DwgInfoUtils.ToObjectId(db, Handle);

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // 掲示板取得
                BlockReference entWipeout = tr.GetObject(id, OpenMode.ForRead, false, true) as BlockReference;
                if (null == entWipeout)
                	return objs;

                BlockTableRecord btr = tr.GetObject(entWipeout.BlockTableRecord, OpenMode.ForRead, false, true) as BlockTableRecord;
                foreach (ObjectId idItem in btr)
                {
                    objs.Add(idItem);
                }
            }
            return objs;
        }
        #endregion


        #region Create sql query string
        /// <summary>
        /// The primary key is PageNodeId plus Handle, giving one row per board reference per page
        /// node. ParentPageNodeId and ParentHandle have no NOT NULL, so they may hold null.
        /// </summary>
        public static readonly string QueryCreateTable = 
			$"CREATE TABLE IF NOT EXISTS {ProjectDBDef.TableNames.DWG_Board} (" +
			$"{ProjectDBDef.DWG_Board.ParentPageNodeId} INTEGER, " +
			$"{ProjectDBDef.DWG_Board.ParentHandle} TEXT, " +
			$"{ProjectDBDef.DWG_Board.PageNodeId} INTEGER NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.Handle} TEXT NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.Name} TEXT NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.Face} INTEGER NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.X} REAL NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.Y} REAL NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.Z} REAL NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.W} REAL NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.H} REAL NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.T} REAL NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.PosX} REAL NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.PosY} REAL NOT NULL, " +
			$"{ProjectDBDef.DWG_Board.Location} TEXT, " +
			$"{ProjectDBDef.DWG_Board.Maker} TEXT, " +
			$"{ProjectDBDef.DWG_Board.CatalogNo} TEXT, " +
			$"{ProjectDBDef.DWG_Board.Option} TEXT, " +
			$"PRIMARY KEY ({ProjectDBDef.DWG_Board.PageNodeId}, {ProjectDBDef.DWG_Board.Handle})" +
			 ")";
        public static readonly string SQLSelectAll =
            $"SELECT * FROM {ProjectDBDef.TableNames.DWG_Board}";
		/// <summary>
		/// Adds a column to a table that lacks it. NOT NULL needs DEFAULT 0 so that existing rows
		/// receive a value.
		/// </summary>
		public static readonly string AddPosXColumn =
			$"ALTER TABLE {ProjectDBDef.TableNames.DWG_Board} ADD COLUMN {ProjectDBDef.DWG_Board.PosX} REAL NOT NULL DEFAULT 0";

		public static readonly string AddPosYColumn =
			$"ALTER TABLE {ProjectDBDef.TableNames.DWG_Board} ADD COLUMN {ProjectDBDef.DWG_Board.PosY} REAL NOT NULL DEFAULT 0";
        /// <summary>
        /// Added without a default, so rows that already exist hold null in these text columns.
        /// </summary>
        public static readonly string AddBoardLocationColumn =
			$"ALTER TABLE {ProjectDBDef.TableNames.DWG_Board} ADD COLUMN {ProjectDBDef.DWG_Board.Location} TEXT";
        public static readonly string AddBoardMakerColumn =
			$"ALTER TABLE {ProjectDBDef.TableNames.DWG_Board} ADD COLUMN {ProjectDBDef.DWG_Board.Maker} TEXT";
        public static readonly string AddBoardCatalogNoColumn =
			$"ALTER TABLE {ProjectDBDef.TableNames.DWG_Board} ADD COLUMN {ProjectDBDef.DWG_Board.CatalogNo} TEXT";
        public static readonly string AddBoardOptionColumn =
			$"ALTER TABLE {ProjectDBDef.TableNames.DWG_Board} ADD COLUMN {ProjectDBDef.DWG_Board.Option} TEXT";
		#endregion
	}
}
