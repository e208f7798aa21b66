// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the id mapping of deep clone, wblock and insert.
using System.Collections;
using System.Collections.Generic;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>How a clone treats a symbol table record (or dictionary entry) that exists in the destination.</summary>
    public enum DuplicateRecordCloning
    {
        NotApplicable = 0,
        Ignore = 1,
        Replace = 2,
        XrefMangleName = 3,
        MangleName = 4,
        Merge = 5,
    }

    /// <summary>Context of a deep clone.</summary>
    public enum DeepCloneType
    {
        Copy = 0,
        Explode = 1,
        Block = 2,
        Xref = 3,
        Wblock = 4,
        Insert = 5,
        WblockObjects = 6,
    }

    /// <summary>One source id and its clone.</summary>
    public struct IdPair
    {
        public IdPair(ObjectId key, ObjectId value, bool isCloned, bool isPrimary, bool isOwnerXlated)
        {
            Key = key;
            Value = value;
            IsCloned = isCloned;
            IsPrimary = isPrimary;
            IsOwnerXlated = isOwnerXlated;
        }

        public ObjectId Key { get; }

        public ObjectId Value { get; }

        public bool IsCloned { get; }

        public bool IsPrimary { get; }

        public bool IsOwnerXlated { get; }
    }

    /// <summary>Source ids mapped to their clones, in the order they were cloned.</summary>
    public class IdMapping : DisposableWrapper, IEnumerable
    {
        private readonly Dictionary<ObjectId, IdPair> _pairs = new Dictionary<ObjectId, IdPair>();
        private readonly List<ObjectId> _order = new List<ObjectId>();

        public IdMapping() { }

        public Database DestinationDatabase { get; internal set; }

        public Database OriginalDatabase { get; internal set; }

        public DeepCloneType DeepCloneContext { get; internal set; }

        public DuplicateRecordCloning DuplicateRecordCloning { get; internal set; }

        public void Add(IdPair pair)
        {
            if (!_pairs.ContainsKey(pair.Key))
                _order.Add(pair.Key);
            _pairs[pair.Key] = pair;
        }

        public void Delete(ObjectId key)
        {
            if (_pairs.Remove(key))
                _order.Remove(key);
        }

        public bool Contains(ObjectId key) => _pairs.ContainsKey(key);

        public IdPair Lookup(ObjectId key)
        {
            IdPair pair;
            if (!_pairs.TryGetValue(key, out pair))
                throw new Runtime.Exception(ErrorStatus.KeyNotFound);
            return pair;
        }

        public IdPair this[ObjectId key] => Lookup(key);

        internal bool TryGet(ObjectId key, out IdPair pair) => _pairs.TryGetValue(key, out pair);

        internal int Count => _order.Count;

        public IEnumerator GetEnumerator()
        {
            foreach (var key in _order.ToArray())
                yield return _pairs[key];
        }
    }
}
