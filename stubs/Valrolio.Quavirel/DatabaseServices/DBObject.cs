// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): DBObject, the base of every object kept in a drawing database.
//
// CONVENTION for subclasses (persistence, Clone, deep clone, undo of aborted transactions):
// - An object's state is ALL its instance fields (private ones included, base classes included, auto-property backing
//   fields included). The stand-in copies state field by field with Newtonsoft.Json (DwgJson.cs): drawing files,
//   Clone(), deep clone/wblock/insert and the snapshot that Transaction.Abort restores all use it.
// - Skipped automatically: fields of type Database, DBObject (and subclasses), Transaction, delegates/events, IntPtr.
//   Mark any other field that is not state (caches, back-references to wrapper objects, ...) with [JsonIgnore] or
//   [NonSerialized].
// - Keep references to other database objects as ObjectId fields (or List<ObjectId>, ObjectId[]), never as object
//   references: ObjectIds are written as handles and are translated by deep clone. Do not use ObjectId as a
//   Dictionary key in a state field (use a List instead).
// - Field types must be serializable by field: primitives, strings, enums, arrays, List<T>, Dictionary<string,T>,
//   the Geometry structs, Colors.Color, TypedValue/ResultBuffer, and classes made of those. A class without a
//   parameterless constructor is created uninitialized and filled field by field.
// - A subclass needs a parameterless constructor (any access) or none at all (then it is created uninitialized).
// - A mutator of a database-resident object may call AssertWriteEnabled() first: it records the object's state in
//   the top transaction (so Abort restores it). GetObject(ForWrite) and UpgradeOpen() already do this.
// - Objects an object owns (e.g. attribute references of a block reference) are added with
//   Database.AddOwnedObject(owner, obj): it gives them an id, sets OwnerId and fires ObjectAppended. Deep clone
//   follows ownership (objects whose OwnerId is the cloned object are cloned with it).
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>Base of every object of a drawing database.</summary>
    public abstract class DBObject : RXObject
    {
        // Identity and open state: not part of the object's state.
        [JsonIgnore] internal Database _database;
        [JsonIgnore] internal long _handle;
        [JsonIgnore] internal Transaction _writeTransaction;
        [JsonIgnore] internal Transaction _createdBy;
        [JsonIgnore] internal bool _writeOpenOutsideTransaction;

        // State common to every object.
        internal ObjectId _ownerId;
        internal bool _erased;
        internal List<TypedValue> _xdata;
        internal ObjectId _extensionDictionary;

        protected DBObject() { }

        /// <summary>The database this object lives in (null before it is added).</summary>
        public Database Database => _database;

        public ObjectId ObjectId => _database == null ? ObjectId.Null : new ObjectId(_database, _handle);

        public ObjectId Id => ObjectId;

        public Handle Handle => new Handle(_handle);

        public ObjectId OwnerId => _ownerId;

        public bool IsErased => _erased;

        public bool IsNewObject => _database == null || _createdBy != null;

        public bool IsReadEnabled => true;

        /// <summary>Open for write in a live transaction, or not yet in a database.</summary>
        public bool IsWriteEnabled
        {
            get
            {
                if (_database == null)
                    return true;
                if (_writeOpenOutsideTransaction)
                    return true;
                return _writeTransaction != null && _writeTransaction.IsActive;
            }
        }

        /// <summary>Bounding box of the object, when it has one.</summary>
        public virtual Extents3d? Bounds => null;

        public ObjectId ExtensionDictionary => _extensionDictionary;

        /// <summary>All XData of the object (every application), or null.</summary>
        public ResultBuffer XData
        {
            get
            {
                if (_xdata == null || _xdata.Count == 0)
                    return null;
                return new ResultBuffer(_xdata);
            }
            set
            {
                AssertWriteEnabled();
                SetXData(value);
            }
        }

        /// <summary>XData of one registered application (its 1001 group and the values after it), or null; an empty name gives all of it.</summary>
        public ResultBuffer GetXDataForApplication(string appName)
        {
            if (_xdata == null || appName == null)
                return null;
            if (appName.Length == 0)
                return _xdata.Count == 0 ? null : new ResultBuffer(new List<TypedValue>(_xdata));
            var list = new List<TypedValue>();
            bool inApp = false;
            foreach (var tv in _xdata)
            {
                if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                {
                    if (inApp)
                        break;
                    inApp = string.Equals(tv.Value as string, appName, StringComparison.OrdinalIgnoreCase);
                }
                if (inApp)
                    list.Add(tv);
            }
            return list.Count == 0 ? null : new ResultBuffer(list);
        }

        private void SetXData(ResultBuffer value)
        {
            if (value == null)
                return;
            // Split the given values into application groups; each group replaces that application's XData,
            // a group of only the application name removes it.
            var groups = new List<KeyValuePair<string, List<TypedValue>>>();
            List<TypedValue> current = null;
            foreach (var tv in value.Values)
            {
                if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                {
                    current = new List<TypedValue> { new TypedValue((int)DxfCode.ExtendedDataRegAppName, Convert.ToString(tv.Value)) };
                    groups.Add(new KeyValuePair<string, List<TypedValue>>(Convert.ToString(tv.Value), current));
                }
                else if (current != null)
                {
                    current.Add(GroupCodeValues.Normalize(tv));
                }
            }
            var existing = SplitXData(_xdata);
            foreach (var g in groups)
            {
                existing.RemoveAll(e => string.Equals(e.Key, g.Key, StringComparison.OrdinalIgnoreCase));
                if (g.Value.Count > 1)
                {
                    existing.Add(g);
                    if (_database != null)
                        _database.EnsureRegApp(g.Key);
                }
            }
            var all = new List<TypedValue>();
            foreach (var e in existing)
                all.AddRange(e.Value);
            _xdata = all.Count == 0 ? null : all;
        }

        private static List<KeyValuePair<string, List<TypedValue>>> SplitXData(List<TypedValue> xdata)
        {
            var result = new List<KeyValuePair<string, List<TypedValue>>>();
            if (xdata == null)
                return result;
            List<TypedValue> current = null;
            foreach (var tv in xdata)
            {
                if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                {
                    current = new List<TypedValue>();
                    result.Add(new KeyValuePair<string, List<TypedValue>>(Convert.ToString(tv.Value), current));
                }
                if (current != null)
                    current.Add(tv);
            }
            return result;
        }

        /// <summary>Creates the extension dictionary when the object has none.</summary>
        public void CreateExtensionDictionary()
        {
            if (!_extensionDictionary.IsNull && !_extensionDictionary.IsErased)
                return;
            if (_database == null)
                throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            AssertWriteEnabled();
            var dict = new DBDictionary();
            _extensionDictionary = _database.AddOwnedObject(ObjectId, dict);
        }

        public void ReleaseExtensionDictionary()
        {
            if (_extensionDictionary.IsNull)
                return;
            AssertWriteEnabled();
            var dict = _database?.Lookup(_extensionDictionary.HandleValue);
            if (dict != null)
                dict.Erase(true);
            _extensionDictionary = ObjectId.Null;
        }

        /// <summary>Opens the object for write in the transaction that holds it (or the top transaction).</summary>
        public void UpgradeOpen()
        {
            if (_database == null || IsWriteEnabled)
                return;
            var tr = _database.TransactionManager.TopTransaction;
            _database.OpenForWrite(this, tr);
        }

        public void DowngradeOpen()
        {
            _writeTransaction = null;
            _writeOpenOutsideTransaction = false;
        }

        public void UpgradeFromNotify() => UpgradeOpen();

        public void DowngradeToNotify(bool wasWritable) => DowngradeOpen();

        /// <summary>Records the object's state in the top transaction before a change, so that Abort restores it.</summary>
        protected internal void AssertWriteEnabled()
        {
            if (_database != null)
                _database.RecordUndo(this, _database.TransactionManager.TopTransaction);
        }

        public void Erase() => Erase(true);

        public void Erase(bool erasing)
        {
            if (_erased == erasing)
                return;
            if (_database == null)
                throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            AssertWriteEnabled();
            _erased = erasing;
            _database.OnObjectErased(this, erasing);
        }

        /// <summary>Swaps ids (handles) of this object and another object of the same database.</summary>
        public void SwapIdWith(ObjectId otherId, bool swapXdata, bool swapExtDict)
        {
            if (_database == null || otherId.Database != _database)
                throw new Runtime.Exception(ErrorStatus.WrongDatabase);
            _database.SwapIds(this, _database.Lookup(otherId.HandleValue), swapXdata, swapExtDict);
        }

        /// <summary>A copy of the object with the same state (XData included), not in any database.</summary>
        public virtual object Clone()
        {
            var copy = DwgJson.CopyObject(this);
            copy._ownerId = ObjectId.Null;
            copy._extensionDictionary = ObjectId.Null;
            copy._erased = false;
            return copy;
        }

        /// <summary>Copies the state of another object of the same class into this one (ids and owner kept).</summary>
        public virtual void CopyFrom(RXObject source)
        {
            var src = source as DBObject;
            if (src == null)
                return;
            AssertWriteEnabled();
            var owner = _ownerId;
            var ext = _extensionDictionary;
            var erased = _erased;
            DwgJson.CopyState(src, this);
            _ownerId = owner;
            _extensionDictionary = ext;
            _erased = erased;
        }

        /// <summary>Database objects are owned by their database: disposing one leaves it usable.</summary>
        protected override void Dispose(bool disposing)
        {
        }

        public override string ToString() => GetType().Name + " " + Handle;
    }
}
