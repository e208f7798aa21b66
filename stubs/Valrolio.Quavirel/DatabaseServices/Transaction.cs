// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): transactions and the transaction manager of a database.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>Starts and tracks the (nested) transactions of one database.</summary>
    public class TransactionManager : RXObject
    {
        private readonly Database _database;
        private readonly List<Transaction> _stack = new List<Transaction>();

        internal TransactionManager(Database database)
        {
            _database = database;
        }

        public Database Database => _database;

        public Transaction StartTransaction()
        {
            var tr = new Transaction(this, TopTransaction);
            _stack.Add(tr);
            return tr;
        }

        public Transaction StartOpenCloseTransaction() => StartTransaction();

        public Transaction TopTransaction => _stack.Count == 0 ? null : _stack[_stack.Count - 1];

        public int NumberOfActiveTransactions => _stack.Count;

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            var tr = TopTransaction;
            if (tr == null)
                throw new Runtime.Exception(ErrorStatus.NoActiveTransactions);
            return tr.GetObject(id, mode, openErased, forceOpenOnLockedLayer);
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            var tr = TopTransaction;
            if (tr == null)
                throw new Runtime.Exception(ErrorStatus.NoActiveTransactions);
            tr.AddNewlyCreatedDBObject(obj, add);
        }

        /// <summary>Display only: nothing to flush in the stand-in.</summary>
        public void FlushGraphics() { }

        public void QueueForGraphicsFlush() { }

        internal void Remove(Transaction tr)
        {
            _stack.Remove(tr);
        }
    }

    /// <summary>
    /// A unit of change. Objects opened for write are recorded (their state) the first time; Commit keeps the changes,
    /// Abort (or Dispose without Commit) restores every recorded object and removes the objects added meanwhile.
    /// </summary>
    public class Transaction : DisposableWrapper
    {
        private readonly TransactionManager _manager;
        private readonly Transaction _parent;
        private bool _ended;

        // Object state before the first change in this transaction.
        internal readonly Dictionary<DBObject, JObject> Snapshots = new Dictionary<DBObject, JObject>();
        internal readonly List<DBObject> SnapshotOrder = new List<DBObject>();
        // Objects added to a database in this transaction, in order.
        internal readonly List<DBObject> Created = new List<DBObject>();
        internal readonly HashSet<DBObject> CreatedSet = new HashSet<DBObject>();
        // Objects opened for write in this transaction (ObjectModified fires for them at the outermost Commit).
        internal readonly List<DBObject> Modified = new List<DBObject>();
        private readonly HashSet<DBObject> _modifiedSet = new HashSet<DBObject>();
        // Objects added in this transaction that a nested transaction then changed (they report ObjectModified too).
        private readonly HashSet<DBObject> _changedByNested = new HashSet<DBObject>();

        internal Transaction(TransactionManager manager, Transaction parent)
        {
            _manager = manager;
            _parent = parent;
        }

        public TransactionManager TransactionManager => _manager;

        internal bool IsActive => !_ended;

        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            CheckActive();
            if (id.IsNull)
                throw new Runtime.Exception(ErrorStatus.NullObjectId);
            return id.Database.OpenObject(id, mode, openErased, this, forceOpenOnLockedLayer);
        }

        /// <summary>Tells the transaction about an object just added to the database (adds it when it is not yet in one).</summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            CheckActive();
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            if (!add)
                return;
            if (obj.Database == null)
                _manager.Database.AddObject(obj, ObjectId.Null);
            if (obj._createdBy == null && !CreatedSet.Contains(obj))
            {
                // Added outside this transaction's view (e.g. before it started): track it here from now on.
                obj._createdBy = this;
                AddCreated(obj);
            }
            obj._writeTransaction = this;
        }

        public void Commit()
        {
            if (_ended)
                return;
            EndNested();
            _ended = true;
            _manager.Remove(this);
            if (_parent != null && _parent.IsActive)
            {
                // Hand the record of changes to the enclosing transaction.
                foreach (var obj in SnapshotOrder)
                {
                    if (!_parent.Snapshots.ContainsKey(obj) && obj._createdBy != _parent)
                    {
                        _parent.Snapshots.Add(obj, Snapshots[obj]);
                        _parent.SnapshotOrder.Add(obj);
                    }
                }
                foreach (var obj in Modified)
                {
                    if (_parent.CreatedSet.Contains(obj) || _changedByNested.Contains(obj))
                        _parent._changedByNested.Add(obj);
                }
                foreach (var obj in Created)
                {
                    obj._createdBy = _parent;
                    _parent.AddCreated(obj);
                }
                foreach (var obj in Modified)
                    _parent.NoteModified(obj);
            }
            else
            {
                _manager.Database.NoteCommitted(this);
                foreach (var obj in Created)
                    obj._createdBy = null;
                foreach (var obj in Modified)
                {
                    // An object added here reports it too when it was opened for write again after it was added.
                    if (obj.Database != null && !obj.IsErased)
                        obj.Database.OnObjectModified(obj);
                }
            }
            ReleaseOpen();
        }

        public void Abort()
        {
            if (_ended)
                return;
            EndNested();
            _ended = true;
            _manager.Remove(this);
            // Restore changed objects, newest first, then take out the objects added meanwhile.
            for (int i = SnapshotOrder.Count - 1; i >= 0; i--)
            {
                var obj = SnapshotOrder[i];
                DwgJson.RestoreState(obj, Snapshots[obj]);
            }
            for (int i = Created.Count - 1; i >= 0; i--)
            {
                var obj = Created[i];
                if (obj.Database != null)
                    obj.Database.RemoveObject(obj);
                obj._createdBy = null;
            }
            ReleaseOpen();
        }

        internal void AddCreated(DBObject obj)
        {
            if (CreatedSet.Add(obj))
                Created.Add(obj);
        }

        internal void NoteModified(DBObject obj)
        {
            if (_modifiedSet.Add(obj))
                Modified.Add(obj);
        }

        private void ReleaseOpen()
        {
            foreach (var obj in Modified)
                if (obj._writeTransaction == this)
                    obj._writeTransaction = null;
            foreach (var obj in Created)
                if (obj._writeTransaction == this)
                    obj._writeTransaction = null;
        }

        // Transactions started inside this one and still open end with it (aborted).
        private void EndNested()
        {
            Transaction top;
            while ((top = _manager.TopTransaction) != null && top != this && IsAncestorOf(top))
                top.Abort();
        }

        private bool IsAncestorOf(Transaction tr)
        {
            for (var t = tr._parent; t != null; t = t._parent)
                if (t == this)
                    return true;
            return false;
        }

        private void CheckActive()
        {
            if (_ended)
                throw new Runtime.Exception(ErrorStatus.NoActiveTransactions, "transaction already ended");
        }

        /// <summary>Disposing a transaction that was not committed aborts it.</summary>
        protected override void Dispose(bool disposing)
        {
            if (!_ended)
                Abort();
            base.Dispose(disposing);
        }
    }
}
