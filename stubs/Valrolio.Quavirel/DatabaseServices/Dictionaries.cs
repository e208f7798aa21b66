// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): dictionaries, Xrecords, groups, draw order tables and object collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>One entry of a dictionary.</summary>
    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public ObjectId Value { get; }
    }

    /// <summary>Entries of a dictionary in key order.</summary>
    public class DbDictionaryEnumerator : IEnumerator<DBDictionaryEntry>, IDictionaryEnumerator
    {
        private readonly List<DBDictionaryEntry> _entries;
        private int _index = -1;

        internal DbDictionaryEnumerator(List<DBDictionaryEntry> entries)
        {
            _entries = entries;
        }

        public DBDictionaryEntry Current => _entries[_index];

        object IEnumerator.Current => Current;

        DictionaryEntry IDictionaryEnumerator.Entry => new DictionaryEntry(Current.Key, Current.Value);

        object IDictionaryEnumerator.Key => Current.Key;

        object IDictionaryEnumerator.Value => Current.Value;

        public bool MoveNext() => ++_index < _entries.Count;

        public void Reset() => _index = -1;

        public void Dispose() { }
    }

    /// <summary>A dictionary of objects by key (keys compare case-insensitively, enumeration is in key order).</summary>
    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        internal class Entry
        {
            public string Key;
            public ObjectId Value;
        }

        internal List<Entry> _entries = new List<Entry>();
        private bool _treatElementsAsHard;

        public DBDictionary() { }

        public bool TreatElementsAsHard
        {
            get { return _treatElementsAsHard; }
            set { AssertWriteEnabled(); _treatElementsAsHard = value; }
        }

        private Entry FindEntry(string key)
        {
            if (key == null)
                return null;
            foreach (var e in _entries)
                if (string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase) && IsLive(e.Value))
                    return e;
            return null;
        }

        private bool IsLive(ObjectId id)
        {
            var obj = Database?.Lookup(id.HandleValue);
            return obj != null && !obj.IsErased;
        }

        /// <summary>Number of entries whose object is not erased.</summary>
        public int Count => _entries.Count(e => IsLive(e.Value));

        public bool Contains(string key) => FindEntry(key) != null;

        public bool Contains(ObjectId id) => _entries.Any(e => e.Value == id && IsLive(id));

        public ObjectId GetAt(string key)
        {
            var e = FindEntry(key);
            if (e == null)
                throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);
            return e.Value;
        }

        public ObjectId this[string key] => GetAt(key);

        public string NameAt(ObjectId id) => _entries.FirstOrDefault(e => e.Value == id)?.Key;

        /// <summary>Stores an object under a key (adds it to the database when new); an object already there is erased.</summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            if (newValue == null)
                throw new ArgumentNullException(nameof(newValue));
            if (string.IsNullOrEmpty(searchKey))
                throw new Runtime.Exception(ErrorStatus.InvalidKey);
            if (Database == null)
                throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            AssertWriteEnabled();
            if (searchKey == "*")
            {
                // "*" asks for an anonymous key: "*A1", "*A2", ...
                int n = 1;
                while (_entries.Any(e => string.Equals(e.Key, "*A" + n, StringComparison.OrdinalIgnoreCase)))
                    n++;
                searchKey = "*A" + n;
            }
            var id = Database.AddObject(newValue, ObjectId);
            _entries.RemoveAll(e => !IsLive(e.Value) && string.Equals(e.Key, searchKey, StringComparison.OrdinalIgnoreCase));
            var existing = FindEntry(searchKey);
            if (existing != null)
            {
                if (existing.Value != id)
                {
                    var old = Database.Lookup(existing.Value.HandleValue);
                    if (old != null && !old.IsErased)
                        old.Erase(true);
                    existing.Value = id;
                }
                existing.Key = searchKey;
            }
            else
            {
                _entries.RemoveAll(e => e.Value == id);
                int i = 0;
                while (i < _entries.Count && string.Compare(_entries[i].Key, searchKey, StringComparison.OrdinalIgnoreCase) < 0)
                    i++;
                _entries.Insert(i, new Entry { Key = searchKey, Value = id });
            }
            return id;
        }

        /// <summary>Takes the entry out of the dictionary (the object stays in the database) and returns its id.</summary>
        public ObjectId Remove(string key)
        {
            var e = FindEntry(key);
            if (e == null)
                throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);
            AssertWriteEnabled();
            _entries.Remove(e);
            return e.Value;
        }

        public void Remove(ObjectId id)
        {
            AssertWriteEnabled();
            _entries.RemoveAll(e => e.Value == id);
        }

        public void SetName(string oldName, string newName)
        {
            var e = FindEntry(oldName);
            if (e == null)
                throw new Runtime.Exception(ErrorStatus.KeyNotFound, oldName);
            if (FindEntry(newName) != null)
                throw new Runtime.Exception(ErrorStatus.DuplicateKey, newName);
            AssertWriteEnabled();
            e.Key = newName;
            _entries.Remove(e);
            int i = 0;
            while (i < _entries.Count && string.Compare(_entries[i].Key, newName, StringComparison.OrdinalIgnoreCase) < 0)
                i++;
            _entries.Insert(i, e);
        }

        /// <summary>Adds an entry in key order without checks (clones).</summary>
        internal void AddEntry(string key, ObjectId id)
        {
            int i = 0;
            while (i < _entries.Count && string.Compare(_entries[i].Key, key, StringComparison.OrdinalIgnoreCase) < 0)
                i++;
            _entries.Insert(i, new Entry { Key = key, Value = id });
        }

        internal IEnumerable<DBDictionaryEntry> LiveEntries() =>
            _entries.Where(e => IsLive(e.Value)).Select(e => new DBDictionaryEntry(e.Key, e.Value)).ToList();

        public DbDictionaryEnumerator GetEnumerator() => new DbDictionaryEnumerator(LiveEntries().ToList());

        IEnumerator<DBDictionaryEntry> IEnumerable<DBDictionaryEntry>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A record of typed values kept in a dictionary.</summary>
    public class Xrecord : DBObject
    {
        private List<TypedValue> _data;
        private bool _xlateReferences = true;

        public Xrecord() { }

        public ResultBuffer Data
        {
            get { return _data == null ? null : new ResultBuffer(_data); }
            set { AssertWriteEnabled(); _data = value == null ? null : value.AsArray().Select(GroupCodeValues.Normalize).ToList(); }
        }

        public bool XlateReferences
        {
            get { return _xlateReferences; }
            set { AssertWriteEnabled(); _xlateReferences = value; }
        }

        public ResultBuffer GetXrecordData() => Data;

        public void SetXrecordData(ResultBuffer data) => Data = data;
    }

    /// <summary>A named set of entities, kept in the group dictionary.</summary>
    public class Group : DBObject
    {
        private string _name = string.Empty;
        private string _description = string.Empty;
        private bool _selectable = true;
        internal List<ObjectId> _entityIds = new List<ObjectId>();

        public Group() { }

        public Group(string description, bool selectable)
        {
            _description = description ?? string.Empty;
            _selectable = selectable;
        }

        /// <summary>The group's key in the group dictionary (the name given when it is not in one).</summary>
        public string Name
        {
            get
            {
                var dict = Database?.Lookup(OwnerId.HandleValue) as DBDictionary;
                var key = dict?.NameAt(ObjectId);
                return key ?? _name;
            }
            set
            {
                AssertWriteEnabled();
                var dict = Database?.Lookup(OwnerId.HandleValue) as DBDictionary;
                var key = dict?.NameAt(ObjectId);
                if (key != null && value != null && !string.Equals(key, value, StringComparison.Ordinal))
                {
                    dict.AssertWriteEnabled();
                    dict.SetName(key, value);
                }
                _name = value ?? string.Empty;
            }
        }

        public string Description
        {
            get { return _description; }
            set { AssertWriteEnabled(); _description = value ?? string.Empty; }
        }

        public bool Selectable
        {
            get { return _selectable; }
            set { AssertWriteEnabled(); _selectable = value; }
        }

        public bool IsAnonymous => Name.StartsWith("*", StringComparison.Ordinal);

        /// <summary>Number of member entities that are not erased.</summary>
        public int NumEntities => LiveIds().Count;

        public void Append(ObjectId id)
        {
            AssertWriteEnabled();
            if (!_entityIds.Contains(id))
                _entityIds.Add(id);
        }

        public void Append(ObjectIdCollection ids)
        {
            foreach (ObjectId id in ids)
                Append(id);
        }

        public void Remove(ObjectId id)
        {
            AssertWriteEnabled();
            _entityIds.Remove(id);
        }

        public void Clear()
        {
            AssertWriteEnabled();
            _entityIds.Clear();
        }

        public bool Has(DBObject entity) => entity != null && _entityIds.Contains(entity.ObjectId);

        public ObjectId[] GetAllEntityIds() => LiveIds().ToArray();

        internal void PruneNullIds() => _entityIds.RemoveAll(id => id.IsNull);

        private List<ObjectId> LiveIds() => _entityIds.Where(id => id.IsValid && !id.IsErased).ToList();
    }

    /// <summary>Draw order of the entities of one block: first drawn first.</summary>
    public class DrawOrderTable : DBObject
    {
        private List<ObjectId> _order = new List<ObjectId>();

        public DrawOrderTable() { }

        private List<ObjectId> FullOrder()
        {
            var result = new List<ObjectId>();
            var block = Database?.Lookup(OwnerId.HandleValue) as BlockTableRecord;
            var blockIds = block == null ? new List<ObjectId>() : block._entities;
            foreach (var id in _order)
                if (blockIds.Contains(id) && !result.Contains(id))
                    result.Add(id);
            foreach (var id in blockIds)
                if (!result.Contains(id))
                    result.Add(id);
            return result;
        }

        /// <summary>
        /// The honorSortentsMask argument is ignored in this stub, so the stored order always
        /// applies. The host's table checks the mask against the drawing's sort-entities setting
        /// and can return the plain block order instead.
        /// </summary>
        public ObjectIdCollection GetFullDrawOrder(byte honorSortentsMask) => new ObjectIdCollection(FullOrder().Where(id => !id.IsErased).ToArray());

        public void MoveToBottom(ObjectIdCollection ids)
        {
            AssertWriteEnabled();
            var order = FullOrder();
            var moved = ids.Cast<ObjectId>().Where(order.Contains).ToList();
            order.RemoveAll(moved.Contains);
            order.InsertRange(0, moved);
            _order = order;
        }

        public void MoveToTop(ObjectIdCollection ids)
        {
            AssertWriteEnabled();
            var order = FullOrder();
            var moved = ids.Cast<ObjectId>().Where(order.Contains).ToList();
            order.RemoveAll(moved.Contains);
            order.AddRange(moved);
            _order = order;
        }
    }

    /// <summary>A list of objects (not ids), e.g. the result of Explode.</summary>
    public class DBObjectCollection : IList, IEnumerable<DBObject>, IDisposable
    {
        private readonly List<DBObject> _items = new List<DBObject>();

        public DBObjectCollection() { }

        public int Count => _items.Count;

        public DBObject this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }

        public int Add(DBObject obj)
        {
            _items.Add(obj);
            return _items.Count - 1;
        }

        public void Remove(DBObject obj) => _items.Remove(obj);

        public void RemoveAt(int index) => _items.RemoveAt(index);

        public bool Contains(DBObject obj) => _items.Contains(obj);

        public int IndexOf(DBObject obj) => _items.IndexOf(obj);

        public void Insert(int index, DBObject obj) => _items.Insert(index, obj);

        public void Clear() => _items.Clear();

        public IEnumerator<DBObject> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

        /// <summary>Disposes the objects in the collection that are not in a database.</summary>
        public void Dispose()
        {
            foreach (var o in _items)
                if (o != null && o.Database == null)
                    o.Dispose();
        }

        object IList.this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = (DBObject)value; }
        }

        bool IList.IsReadOnly => false;

        bool IList.IsFixedSize => false;

        int IList.Add(object value) => Add((DBObject)value);

        bool IList.Contains(object value) => _items.Contains(value as DBObject);

        int IList.IndexOf(object value) => _items.IndexOf(value as DBObject);

        void IList.Insert(int index, object value) => Insert(index, (DBObject)value);

        void IList.Remove(object value) => Remove(value as DBObject);

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => _items;

        void ICollection.CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
    }
}
