// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the undo record of a drawing. Each command run from the
// command line is one undo group: the state of the objects its committed transactions changed (before the first
// change) and the objects they added. UNDO n takes back the last n groups, newest first.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Valrolio.Quavirel.DatabaseServices
{
    public sealed partial class Database
    {
        private sealed class UndoGroup
        {
            public readonly Dictionary<DBObject, JObject> Snapshots = new Dictionary<DBObject, JObject>();
            public readonly List<DBObject> SnapshotOrder = new List<DBObject>();
            public readonly List<DBObject> Created = new List<DBObject>();
            public readonly HashSet<DBObject> CreatedSet = new HashSet<DBObject>();
        }

        private readonly List<UndoGroup> _undoGroups = new List<UndoGroup>();
        private UndoGroup _openUndoGroup;
        private int _undoGroupDepth;

        /// <summary>A command begins (nested commands belong to the outer one's group).</summary>
        internal void BeginUndoGroup()
        {
            if (_undoGroupDepth++ == 0)
                _openUndoGroup = new UndoGroup();
        }

        internal void EndUndoGroup()
        {
            if (_undoGroupDepth == 0 || --_undoGroupDepth > 0)
                return;
            _undoGroups.Add(_openUndoGroup);
            _openUndoGroup = null;
        }

        /// <summary>An outermost transaction committed: its record joins the open group.</summary>
        internal void NoteCommitted(Transaction tr)
        {
            var group = _openUndoGroup;
            if (group == null)
                return;
            foreach (var obj in tr.SnapshotOrder)
            {
                if (group.CreatedSet.Contains(obj) || group.Snapshots.ContainsKey(obj))
                    continue;
                group.Snapshots.Add(obj, tr.Snapshots[obj]);
                group.SnapshotOrder.Add(obj);
            }
            foreach (var obj in tr.Created)
            {
                if (group.CreatedSet.Add(obj))
                    group.Created.Add(obj);
            }
        }

        /// <summary>Takes back the last count groups; returns how many were taken back.</summary>
        internal int Undo(int count)
        {
            int done = 0;
            while (done < count && _undoGroups.Count > 0)
            {
                var group = _undoGroups[_undoGroups.Count - 1];
                _undoGroups.RemoveAt(_undoGroups.Count - 1);
                for (int i = group.SnapshotOrder.Count - 1; i >= 0; i--)
                {
                    var obj = group.SnapshotOrder[i];
                    if (obj.Database == this)
                        DwgJson.RestoreState(obj, group.Snapshots[obj]);
                }
                for (int i = group.Created.Count - 1; i >= 0; i--)
                {
                    var obj = group.Created[i];
                    if (obj.Database == this)
                        RemoveObject(obj);
                }
                done++;
            }
            return done;
        }
    }
}
