// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): object ids, handles, id collections and open modes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>How an object is opened.</summary>
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1,
        ForNotify = 2,
        kForRead = ForRead,
        kForWrite = ForWrite,
        kForNotify = ForNotify,
    }

    /// <summary>Persistent handle of an object: unique within its database, kept in the drawing file. Prints as hex.</summary>
    public struct Handle : IEquatable<Handle>
    {
        private readonly long _value;

        public Handle(long value)
        {
            _value = value;
        }

        public long Value => _value;

        public bool Equals(Handle other) => _value == other._value;

        public override bool Equals(object obj) => obj is Handle && Equals((Handle)obj);

        public override int GetHashCode() => _value.GetHashCode();

        public static bool operator ==(Handle a, Handle b) => a._value == b._value;

        public static bool operator !=(Handle a, Handle b) => a._value != b._value;

        public override string ToString() => _value.ToString("X", CultureInfo.InvariantCulture);
    }

    /// <summary>Identifies an object of a database for the session: the database and the object's handle.</summary>
    public struct ObjectId : IEquatable<ObjectId>, IComparable<ObjectId>
    {
        private readonly Database _database;
        private readonly long _handle;

        internal ObjectId(Database database, long handle)
        {
            _database = handle == 0 ? null : database;
            _handle = database == null ? 0 : handle;
        }

        public static ObjectId Null => default(ObjectId);

        public Database Database => _database;

        public Handle Handle => new Handle(_handle);

        internal long HandleValue => _handle;

        public bool IsNull => _database == null || _handle == 0;

        /// <summary>True when the id names an object of its database (erased or not).</summary>
        public bool IsValid => !IsNull && _database.Lookup(_handle) != null;

        public bool IsErased
        {
            get
            {
                var obj = IsNull ? null : _database.Lookup(_handle);
                return obj != null ? obj.IsErased : !IsNull && _database.WasTakenOut(_handle);
            }
        }

        /// <summary>Erased itself, or owned by an erased object.</summary>
        public bool IsEffectivelyErased
        {
            get
            {
                if (IsNull)
                    return false;
                if (IsErased)
                    return true;
                var obj = _database.Lookup(_handle);
                int guard = 0;
                while (obj != null && guard++ < 64)
                {
                    if (obj.IsErased)
                        return true;
                    var owner = obj.OwnerId;
                    obj = owner.IsNull ? null : owner._database.Lookup(owner._handle);
                }
                return false;
            }
        }

        public RXClass ObjectClass
        {
            get
            {
                var obj = IsNull ? null : _database.Lookup(_handle);
                return obj == null ? null : obj.GetRXClass();
            }
        }

        /// <summary>Opens the object in the database's top transaction, or directly when there is none.</summary>
        public DBObject GetObject(OpenMode mode) => GetObject(mode, false, false);

        public DBObject GetObject(OpenMode mode, bool openErased) => GetObject(mode, openErased, false);

        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (IsNull)
                throw new Runtime.Exception(ErrorStatus.NullObjectId);
            var tr = _database.TransactionManager.TopTransaction;
            if (tr != null)
                return tr.GetObject(this, mode, openErased, forceOpenOnLockedLayer);
            return _database.OpenObject(this, mode, openErased, null, forceOpenOnLockedLayer);
        }

        public bool Equals(ObjectId other) => ReferenceEquals(_database, other._database) && _handle == other._handle;

        public override bool Equals(object obj) => obj is ObjectId && Equals((ObjectId)obj);

        public override int GetHashCode() => _handle.GetHashCode() ^ (_database == null ? 0 : _database.GetHashCode());

        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);

        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);

        public int CompareTo(ObjectId other) => _handle.CompareTo(other._handle);

        public override string ToString() => "(" + _handle.ToString(CultureInfo.InvariantCulture) + ")";
    }

    /// <summary>A list of object ids.</summary>
    public class ObjectIdCollection : IList, IEnumerable<ObjectId>, IDisposable
    {
        private readonly List<ObjectId> _ids = new List<ObjectId>();

        public ObjectIdCollection() { }

        public ObjectIdCollection(ObjectId[] values)
        {
            if (values != null)
                _ids.AddRange(values);
        }

        public int Count => _ids.Count;

        public ObjectId this[int index]
        {
            get { return _ids[index]; }
            set { _ids[index] = value; }
        }

        public int Add(ObjectId id)
        {
            _ids.Add(id);
            return _ids.Count - 1;
        }

        public void AddRange(IEnumerable<ObjectId> ids) => _ids.AddRange(ids);

        public bool Contains(ObjectId id) => _ids.Contains(id);

        public int IndexOf(ObjectId id) => _ids.IndexOf(id);

        public void Insert(int index, ObjectId id) => _ids.Insert(index, id);

        public void Remove(ObjectId id) => _ids.Remove(id);

        public void RemoveAt(int index) => _ids.RemoveAt(index);

        public void Clear() => _ids.Clear();

        public void CopyTo(ObjectId[] array, int index) => _ids.CopyTo(array, index);

        public ObjectId[] ToArray() => _ids.ToArray();

        public IEnumerator<ObjectId> GetEnumerator() => _ids.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _ids.GetEnumerator();

        public void Dispose() { }

        object IList.this[int index]
        {
            get { return _ids[index]; }
            set { _ids[index] = (ObjectId)value; }
        }

        bool IList.IsReadOnly => false;

        bool IList.IsFixedSize => false;

        int IList.Add(object value) => Add((ObjectId)value);

        bool IList.Contains(object value) => value is ObjectId && Contains((ObjectId)value);

        int IList.IndexOf(object value) => value is ObjectId ? IndexOf((ObjectId)value) : -1;

        void IList.Insert(int index, object value) => Insert(index, (ObjectId)value);

        void IList.Remove(object value)
        {
            if (value is ObjectId)
                Remove((ObjectId)value);
        }

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => _ids;

        void ICollection.CopyTo(Array array, int index) => ((ICollection)_ids).CopyTo(array, index);
    }
}
