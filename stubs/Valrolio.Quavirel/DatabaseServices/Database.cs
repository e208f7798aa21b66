// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the drawing database (objects by handle, tables, header, events).
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>
    /// An in-memory drawing database: objects by handle, the symbol tables, the named-object dictionary and the header
    /// values. Drawing files are the stand-in's own JSON format (DwgJson.cs); cloning is in Database.Clone.cs.
    /// </summary>
    public sealed partial class Database : DisposableWrapper
    {
        private readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        // Handles of objects taken out again by an abort or an undo: their ids read as erased (callers that keep ids, such
        // as the plug-in's page reactor, skip erased ones).
        private readonly HashSet<long> _takenOut = new HashSet<long>();
        private long _nextHandle = 1;
        private readonly TransactionManager _transactionManager;
        internal DatabaseHeader Header = new DatabaseHeader();

        /// <summary>The database commands work on (set by the application part of the stand-in); the last one made otherwise.</summary>
        internal static Database WorkingDatabase { get; set; }

        private static Database s_lastCreated;
        private static Database s_lastDocumentDatabase;

        /// <summary>The working database: the one set by the application part, else the last database made for a document, else the last one made.</summary>
        internal static Database Working => WorkingDatabase ?? s_lastDocumentDatabase ?? s_lastCreated;

        public Database() : this(true, false) { }

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            _transactionManager = new TransactionManager(this);
            NoDocument = noDocument;
            if (buildDefaultDrawing)
                BuildDefaultDrawing();
            s_lastCreated = this;
            if (!noDocument)
                s_lastDocumentDatabase = this;
        }

        internal bool NoDocument { get; }

        public TransactionManager TransactionManager => _transactionManager;

        // ---- objects ----

        internal DBObject Lookup(long handle)
        {
            DBObject obj;
            return _objects.TryGetValue(handle, out obj) ? obj : null;
        }

        /// <summary>True when the handle named an object that an abort or an undo took out again.</summary>
        internal bool WasTakenOut(long handle) => _takenOut.Contains(handle);

        internal IEnumerable<DBObject> AllObjects => _objects.Values;

        internal long NextHandle
        {
            get { return _nextHandle; }
            set { _nextHandle = value; }
        }

        /// <summary>Adds an object to this database with the given owner: gives it a handle, fires ObjectAppended.</summary>
        internal ObjectId AddObject(DBObject obj, ObjectId ownerId)
        {
            if (obj.Database != null)
            {
                if (obj.Database != this)
                    throw new Runtime.Exception(ErrorStatus.WrongDatabase);
                if (!ownerId.IsNull)
                    obj._ownerId = ownerId;
                return obj.ObjectId;
            }
            long handle = _nextHandle++;
            Register(obj, handle);
            obj._ownerId = ownerId;
            var tr = _transactionManager.TopTransaction;
            if (tr != null)
            {
                obj._createdBy = tr;
                tr.AddCreated(obj);
                obj._writeTransaction = tr;
            }
            ObjectAppended?.Invoke(this, new ObjectEventArgs(obj));
            (obj as BlockReference)?.AppendClonedAttributes();
            return obj.ObjectId;
        }

        /// <summary>Adds an object owned by another one (attribute references, dictionaries, records, ...).</summary>
        internal ObjectId AddOwnedObject(ObjectId ownerId, DBObject obj) => AddObject(obj, ownerId);

        internal void Register(DBObject obj, long handle)
        {
            obj._database = this;
            obj._handle = handle;
            _objects[handle] = obj;
            _takenOut.Remove(handle);
            if (handle >= _nextHandle)
                _nextHandle = handle + 1;
        }

        internal void RemoveObject(DBObject obj)
        {
            DBObject current;
            if (_objects.TryGetValue(obj._handle, out current) && current == obj)
            {
                _objects.Remove(obj._handle);
                _takenOut.Add(obj._handle);
            }
            obj._database = null;
            obj._handle = 0;
        }

        internal DBObject OpenObject(ObjectId id, OpenMode mode, bool openErased, Transaction tr, bool forceOpenOnLockedLayer = true)
        {
            var obj = Lookup(id.HandleValue);
            if (obj == null)
                throw new Runtime.Exception(ErrorStatus.InvalidObjectId, "no object with handle " + id.Handle);
            if (obj.IsErased && !openErased)
                throw new Runtime.Exception(ErrorStatus.WasErased, "handle " + id.Handle);
            if (mode == OpenMode.ForWrite && !forceOpenOnLockedLayer && obj is Entity)
            {
                // An entity on a locked layer opens for write only when forced.
                var layer = Get<LayerTableRecord>(((Entity)obj).LayerId);
                if (layer != null && layer.IsLocked)
                    throw new Runtime.Exception(ErrorStatus.OnLockedLayer, "handle " + id.Handle + " on layer " + layer.Name);
            }
            if (mode == OpenMode.ForWrite && !obj.IsWriteEnabled)
                OpenForWrite(obj, tr);
            else if (mode == OpenMode.ForWrite && tr != null)
            {
                RecordUndo(obj, tr);
                tr.NoteModified(obj);
            }
            return obj;
        }

        internal void OpenForWrite(DBObject obj, Transaction tr)
        {
            RecordUndo(obj, tr);
            if (tr != null)
            {
                obj._writeTransaction = tr;
                tr.NoteModified(obj);
            }
            else
            {
                obj._writeOpenOutsideTransaction = true;
            }
            ObjectOpenedForModify?.Invoke(this, new ObjectEventArgs(obj));
        }

        /// <summary>Keeps the object's state in the transaction before its first change there.</summary>
        internal void RecordUndo(DBObject obj, Transaction tr)
        {
            // Objects added in this very transaction need no record: Abort takes them out.
            if (tr == null || !tr.IsActive || obj._database == null || obj._createdBy == tr)
                return;
            if (tr.Snapshots.ContainsKey(obj))
                return;
            tr.Snapshots.Add(obj, DwgJson.SaveState(obj));
            tr.SnapshotOrder.Add(obj);
            tr.NoteModified(obj);
        }

        internal void OnObjectErased(DBObject obj, bool erased)
        {
            ObjectErased?.Invoke(this, new ObjectErasedEventArgs(obj, erased));
        }

        internal void OnObjectModified(DBObject obj)
        {
            ObjectModified?.Invoke(this, new ObjectEventArgs(obj));
        }

        internal void OnObjectReappended(DBObject obj)
        {
            ObjectReappended?.Invoke(this, new ObjectEventArgs(obj));
        }

        internal void SwapIds(DBObject a, DBObject b, bool swapXdata, bool swapExtDict)
        {
            if (a == null || b == null || a == b)
                return;
            var tr = _transactionManager.TopTransaction;
            RecordUndo(a, tr);
            RecordUndo(b, tr);
            long ha = a._handle, hb = b._handle;
            // Objects owned by one of the two follow their owner to its new id.
            foreach (var o in _objects.Values)
            {
                if (o._ownerId.HandleValue == ha && o._ownerId.Database == this && o != a && o != b)
                {
                    RecordUndo(o, tr);
                    o._ownerId = new ObjectId(this, hb);
                }
                else if (o._ownerId.HandleValue == hb && o._ownerId.Database == this && o != a && o != b)
                {
                    RecordUndo(o, tr);
                    o._ownerId = new ObjectId(this, ha);
                }
            }
            var ownerA = a._ownerId;
            a._ownerId = b._ownerId;
            b._ownerId = ownerA;
            if (swapXdata)
            {
                var x = a._xdata;
                a._xdata = b._xdata;
                b._xdata = x;
            }
            if (swapExtDict)
            {
                var d = a._extensionDictionary;
                a._extensionDictionary = b._extensionDictionary;
                b._extensionDictionary = d;
            }
            Register(a, hb);
            Register(b, ha);
        }

        /// <summary>Object id of a handle; Null when no object has it or it is erased (unless createIfNotFound).</summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (objHandle.Value == 0)
                return ObjectId.Null;
            DBObject obj;
            if ((_objects.TryGetValue(objHandle.Value, out obj) && !obj.IsErased) || createIfNotFound)
                return new ObjectId(this, objHandle.Value);
            return ObjectId.Null;
        }

        internal T Get<T>(ObjectId id) where T : DBObject
        {
            if (id.IsNull || id.Database != this)
                return null;
            return Lookup(id.HandleValue) as T;
        }

        // ---- events ----

        public event ObjectEventHandler ObjectAppended;

        public event ObjectErasedEventHandler ObjectErased;

        public event ObjectEventHandler ObjectModified;

        public event ObjectEventHandler ObjectOpenedForModify;

        public event ObjectEventHandler ObjectReappended;

        public event DatabaseIOEventHandler BeginSave;

        public event DatabaseIOEventHandler SaveComplete;

        public event BeginInsertEventHandler BeginInsert;

        public event IdMappingEventHandler InsertMappingAvailable;

        public event EventHandler InsertEnded;

        public event BeginWblockBlockEventHandler BeginWblockBlock;

        public event BeginWblockObjectsEventHandler BeginWblockObjects;

        public event BeginWblockSelectedObjectsEventHandler BeginWblockSelectedObjects;

        public event IdMappingEventHandler WblockMappingAvailable;

        public event EventHandler WblockEnded;

        public event IdMappingEventHandler DeepCloneEnded;

        // ---- dispose ----

        protected override void Dispose(bool disposing)
        {
            if (WorkingDatabase == this)
                WorkingDatabase = null;
            if (s_lastCreated == this)
                s_lastCreated = null;
            if (s_lastDocumentDatabase == this)
                s_lastDocumentDatabase = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>Header values of a drawing (kept in the drawing file).</summary>
    internal class DatabaseHeader
    {
        public Point3d Extmin = new Point3d(1e20, 1e20, 1e20);
        public Point3d Extmax = new Point3d(-1e20, -1e20, -1e20);
        public Point3d Insbase;
        public bool Orthomode;
        public bool TileMode = true;
        public double Textsize = 2.5;
        public double Dimscale = 1.0;
        public double Ltscale = 1.0;
        public ObjectId Textstyle;
        public ObjectId Dimstyle;
        public ObjectId Clayer;
        public ObjectId Celtype;
        public int Insunits = 4;
        public int Measurement = 1;
        public DwgVersion LastSavedAsVersion = DwgVersion.Current;
        public string CurrentLayout;
        public Dictionary<string, string> Summary = new Dictionary<string, string>();
    }
}
