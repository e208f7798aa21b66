// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): deep clone between databases (WblockCloneObjects, Wblock,
// Insert) with id mapping, and Purge.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>
    /// One clone operation from a source database into a destination database. An object is cloned with everything it
    /// owns (objects whose OwnerId is it); object ids in the clones are translated: cloned objects to their clones,
    /// symbol table records by name (cloned when the destination lacks them), other objects to Null (across databases)
    /// or kept (within one database).
    /// </summary>
    internal sealed class CloneSession
    {
        private readonly Database _src;
        private readonly Database _dest;
        private readonly IdMapping _map;
        private readonly JsonSerializer _writer;
        private readonly JsonSerializer _reader;
        private Dictionary<long, List<DBObject>> _owned;

        /// <summary>How records that exist in the destination are treated, per table class (default for the rest).</summary>
        internal DuplicateRecordCloning RecordCloning = DuplicateRecordCloning.Ignore;
        internal DuplicateRecordCloning BlockCloning = DuplicateRecordCloning.Ignore;

        internal CloneSession(Database src, Database dest, IdMapping map, DeepCloneType context)
        {
            _src = src;
            _dest = dest;
            _map = map ?? new IdMapping();
            _map.OriginalDatabase = src;
            _map.DestinationDatabase = dest;
            _map.DeepCloneContext = context;
            _writer = DwgJson.CreateSerializer(new IdContext { WriteDatabase = src, ReadDatabase = src });
            _reader = DwgJson.CreateSerializer(new IdContext { ReadDatabase = dest, Resolve = Translate });
        }

        internal IdMapping Map => _map;

        private bool SameDatabase => _src == _dest;

        private List<DBObject> Owned(DBObject obj)
        {
            if (_owned == null)
            {
                _owned = new Dictionary<long, List<DBObject>>();
                foreach (var o in _src.AllObjects.OrderBy(o => o._handle))
                {
                    if (o.IsErased || o.OwnerId.IsNull || o.OwnerId.Database != _src)
                        continue;
                    List<DBObject> list;
                    if (!_owned.TryGetValue(o.OwnerId.HandleValue, out list))
                        _owned[o.OwnerId.HandleValue] = list = new List<DBObject>();
                    list.Add(o);
                }
            }
            List<DBObject> result;
            return _owned.TryGetValue(obj._handle, out result) ? result : new List<DBObject>();
        }

        private void Collect(DBObject obj, List<DBObject> nodes, HashSet<DBObject> seen)
        {
            if (!seen.Add(obj))
                return;
            nodes.Add(obj);
            foreach (var child in Owned(obj))
                if (!_map.Contains(child.ObjectId))
                    Collect(child, nodes, seen);
        }

        /// <summary>Clones an object and what it owns; the clone gets the given owner. Returns the clone's id.</summary>
        internal ObjectId CloneTree(DBObject root, ObjectId destOwner, bool primary)
        {
            var nodes = new List<DBObject>();
            Collect(root, nodes, new HashSet<DBObject>());
            var handles = new long[nodes.Count];
            var newIds = new HashSet<ObjectId>();
            for (int i = 0; i < nodes.Count; i++)
            {
                handles[i] = _dest.NextHandle++;
                var newId = new ObjectId(_dest, handles[i]);
                newIds.Add(newId);
                _map.Add(new IdPair(nodes[i].ObjectId, newId, true, primary && i == 0, i != 0));
            }
            var copies = new List<DBObject>();
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                var state = DwgJson.SaveState(node, _writer);
                var copy = DwgJson.NewInstance(node.GetType());
                DwgJson.Populate(copy, state, _reader);
                copy._erased = false;
                if (i == 0)
                    copy._ownerId = destOwner;
                copies.Add(copy);
            }
            for (int i = 0; i < copies.Count; i++)
            {
                PruneOwnedLists(copies[i], newIds);
                _dest.AdoptClone(copies[i], handles[i]);
            }
            return new ObjectId(_dest, handles[0]);
        }

        // Lists of owned objects keep only the objects that were cloned along (erased ones are left behind).
        private static void PruneOwnedLists(DBObject copy, HashSet<ObjectId> newIds)
        {
            var btr = copy as BlockTableRecord;
            if (btr != null)
                btr._entities.RemoveAll(id => !newIds.Contains(id));
            var table = copy as SymbolTable;
            if (table != null)
                table._records.RemoveAll(id => !newIds.Contains(id));
            var dict = copy as DBDictionary;
            if (dict != null)
                dict._entries.RemoveAll(e => !newIds.Contains(e.Value));
            var group = copy as Group;
            if (group != null)
                group.PruneNullIds();
        }

        /// <summary>Translates a handle of the source database for a clone.</summary>
        private ObjectId Translate(long handle)
        {
            var srcId = new ObjectId(_src, handle);
            IdPair pair;
            if (_map.TryGet(srcId, out pair))
                return pair.Value;
            if (SameDatabase)
                return srcId;
            var obj = _src.Lookup(handle);
            if (obj == null)
                return ObjectId.Null;
            var root = _dest.RootLike(_src, obj);
            if (!root.IsNull)
                return root;
            var rec = obj as SymbolTableRecord;
            if (rec != null && !rec.IsErased)
                return CloneRecord(rec);
            var ownerDict = _src.Lookup(obj.OwnerId.HandleValue) as DBDictionary;
            if (ownerDict != null && !obj.IsErased && !(obj is Layout) && ownerDict.OwnerId == _src.NamedObjectsDictionaryId)
                return CloneNamedEntry(obj, ownerDict);
            return ObjectId.Null;
        }

        /// <summary>A record in the destination table of the same kind: the one of the same name, or a clone.</summary>
        internal ObjectId CloneRecord(SymbolTableRecord rec)
        {
            IdPair pair;
            if (_map.TryGet(rec.ObjectId, out pair))
                return pair.Value;
            var srcTable = _src.Lookup(rec.OwnerId.HandleValue) as SymbolTable;
            var destTable = srcTable == null ? null : _dest.Get<SymbolTable>(_dest.RootLike(_src, srcTable));
            if (destTable == null)
                return ObjectId.Null;
            var existingId = destTable.Find(rec.Name, false);
            if (!existingId.IsNull)
            {
                var cloning = rec is BlockTableRecord ? BlockCloning : RecordCloning;
                var existing = _dest.Lookup(existingId.HandleValue) as SymbolTableRecord;
                bool replace = cloning == DuplicateRecordCloning.Replace && existing != null && !IsLayoutBlock(rec) && !IsLayoutBlock(existing);
                _map.Add(new IdPair(rec.ObjectId, existingId, replace, false, true));
                if (replace)
                    ReplaceRecord(rec, existing);
                return existingId;
            }
            var newId = CloneTree(rec, destTable.ObjectId, false);
            destTable.AssertWriteEnabled();
            destTable._records.Add(newId);
            return newId;
        }

        private static bool IsLayoutBlock(SymbolTableRecord rec)
        {
            var btr = rec as BlockTableRecord;
            return btr != null && (btr.IsLayout || SymbolUtilityServices.IsBlockModelSpaceName(btr.Name) || SymbolUtilityServices.IsBlockPaperSpaceName(btr.Name));
        }

        /// <summary>Gives an existing destination record the contents of the source record (a block gets its entities).</summary>
        private void ReplaceRecord(SymbolTableRecord src, SymbolTableRecord existing)
        {
            _dest.RecordUndo(existing, _dest.TransactionManager.TopTransaction);
            var btr = existing as BlockTableRecord;
            if (btr != null)
            {
                foreach (var id in btr._entities.ToArray())
                {
                    var old = _dest.Lookup(id.HandleValue);
                    if (old != null && !old.IsErased)
                        old.Erase(true);
                }
            }
            var children = new HashSet<ObjectId>();
            foreach (var child in Owned(src).ToArray())
            {
                if (_map.Contains(child.ObjectId))
                    continue;
                children.Add(CloneTree(child, existing.ObjectId, false));
            }
            var keepName = existing._name;
            var keepOwner = existing._ownerId;
            var state = DwgJson.SaveState(src, _writer);
            DwgJson.Populate(existing, state, _reader);
            existing._name = keepName;
            existing._ownerId = keepOwner;
            existing._erased = false;
            if (btr != null)
                btr._entities.RemoveAll(id => !children.Contains(id));
        }

        /// <summary>An entry of a dictionary of the named-object dictionary (multiline style, group, ...) in the destination.</summary>
        /// <summary>The source's page setups (ACAD_PLOTSETTINGS) that the destination lacks, cloned under their names.</summary>
        internal void ClonePageSetups()
        {
            var dict = _src.Get<DBDictionary>(_src.PlotSettingsDictionaryId);
            if (dict == null)
                return;
            foreach (DBDictionaryEntry entry in dict)
            {
                var obj = _src.Lookup(entry.Value.HandleValue);
                if (obj != null && !obj.IsErased)
                    CloneNamedEntry(obj, dict);
            }
        }

        private ObjectId CloneNamedEntry(DBObject obj, DBDictionary ownerDict)
        {
            var nod = _src.Get<DBDictionary>(_src.NamedObjectsDictionaryId);
            var dictKey = nod?.NameAt(ownerDict.ObjectId);
            var key = ownerDict.NameAt(obj.ObjectId);
            var destDict = dictKey == null ? null : _dest.NamedDictionary(dictKey, true);
            if (destDict == null || key == null)
                return ObjectId.Null;
            if (destDict.Contains(key))
            {
                var existing = destDict.GetAt(key);
                _map.Add(new IdPair(obj.ObjectId, existing, false, false, true));
                return existing;
            }
            var newId = CloneTree(obj, destDict.ObjectId, false);
            destDict.AssertWriteEnabled();
            destDict.AddEntry(key, newId);
            return newId;
        }

        /// <summary>Clones one of the objects asked for under the given owner (a block, a table or a dictionary).</summary>
        internal ObjectId ClonePrimary(DBObject obj, ObjectId destOwner)
        {
            IdPair pair;
            if (_map.TryGet(obj.ObjectId, out pair))
                return pair.Value;
            var owner = _dest.Lookup(destOwner.HandleValue);
            var rec = obj as SymbolTableRecord;
            if (rec != null && owner is SymbolTable)
                return CloneRecord(rec);
            var newId = CloneTree(obj, destOwner, true);
            var btr = owner as BlockTableRecord;
            if (btr != null)
            {
                btr.AssertWriteEnabled();
                btr._entities.Add(newId);
            }
            var dict = owner as DBDictionary;
            if (dict != null)
            {
                var srcDict = _src.Lookup(obj.OwnerId.HandleValue) as DBDictionary;
                var key = srcDict?.NameAt(obj.ObjectId) ?? ("*" + newId.Handle);
                dict.AssertWriteEnabled();
                dict.AddEntry(UniqueKey(dict, key), newId);
            }
            return newId;
        }

        /// <summary>Clones the groups that have a member among the cloned objects (after the members).</summary>
        internal void CloneGroups()
        {
            var srcGroups = _src.Get<DBDictionary>(_src.GroupDictionaryId);
            var destGroups = _dest.NamedDictionary("ACAD_GROUP", true);
            if (srcGroups == null || destGroups == null)
                return;
            foreach (var entry in srcGroups.LiveEntries())
            {
                var group = _src.Get<Group>(entry.Value);
                if (group == null || _map.Contains(group.ObjectId))
                    continue;
                var members = group._entityIds.Where(id => { IdPair p; return _map.TryGet(id, out p) && p.IsCloned; }).ToList();
                if (members.Count == 0)
                    continue;
                bool anonymous = entry.Key.StartsWith("*", StringComparison.Ordinal);
                if (!anonymous && destGroups.Contains(entry.Key))
                {
                    // A named group of the destination gets the cloned members.
                    var existing = _dest.Get<Group>(destGroups.GetAt(entry.Key));
                    _map.Add(new IdPair(group.ObjectId, existing.ObjectId, false, false, true));
                    foreach (var m in members)
                        existing.Append(_map[m].Value);
                    continue;
                }
                var newId = CloneTree(group, destGroups.ObjectId, false);
                destGroups.AssertWriteEnabled();
                destGroups.AddEntry(anonymous ? UniqueKey(destGroups, "*A") : entry.Key, newId);
            }
        }

        private static string UniqueKey(DBDictionary dict, string key)
        {
            if (key == "*A" || key == "*U")
            {
                int n = 1;
                while (dict.Contains(key + n))
                    n++;
                return key + n;
            }
            if (!dict.Contains(key))
                return key;
            int i = 1;
            while (dict.Contains(key + i))
                i++;
            return key + i;
        }
    }

    public sealed partial class Database
    {
        /// <summary>Registers a clone under a handle reserved for it: in the top transaction, with ObjectAppended.</summary>
        internal void AdoptClone(DBObject copy, long handle)
        {
            Register(copy, handle);
            var tr = _transactionManager.TopTransaction;
            if (tr != null)
            {
                copy._createdBy = tr;
                tr.AddCreated(copy);
            }
            ObjectAppended?.Invoke(this, new ObjectEventArgs(copy));
        }

        /// <summary>The object of this database that plays the same root part (a table, the named-object dictionary) as obj in src.</summary>
        internal ObjectId RootLike(Database src, DBObject obj)
        {
            var id = obj.ObjectId;
            var r = src.Roots;
            if (id == r.BlockTable) return Roots.BlockTable;
            if (id == r.LayerTable) return Roots.LayerTable;
            if (id == r.LinetypeTable) return Roots.LinetypeTable;
            if (id == r.TextStyleTable) return Roots.TextStyleTable;
            if (id == r.DimStyleTable) return Roots.DimStyleTable;
            if (id == r.RegAppTable) return Roots.RegAppTable;
            if (id == r.ViewTable) return Roots.ViewTable;
            if (id == r.ViewportTable) return Roots.ViewportTable;
            if (id == r.NamedObjectsDictionary) return Roots.NamedObjectsDictionary;
            if (id == r.ModelSpace) return Roots.ModelSpace;
            if (id == r.PaperSpace) return Roots.PaperSpace;
            return ObjectId.Null;
        }

        /// <summary>A dictionary of the named-object dictionary by key (made when asked to).</summary>
        internal DBDictionary NamedDictionary(string key, bool create)
        {
            var nod = Get<DBDictionary>(Roots.NamedObjectsDictionary);
            if (nod == null)
                return null;
            if (nod.Contains(key))
                return Get<DBDictionary>(nod.GetAt(key));
            if (!create)
                return null;
            var dict = new DBDictionary();
            nod.SetAt(key, dict);
            return dict;
        }

        /// <summary>Clones objects of this database into another one (or this one) under the given owner.</summary>
        public void WblockCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            if (id.IsNull)
                throw new Runtime.Exception(ErrorStatus.NullObjectId);
            var dest = id.Database;
            // Of the duplicate-record modes, only Replace acts differently in this stub. Any other
            // mode, MangleName included, maps a record to the destination's record of the same
            // name, as Ignore does. The host would instead give the clone a new, prefixed name.
            var session = new CloneSession(this, dest, mapping, DeepCloneType.WblockObjects)
            {
                RecordCloning = cloning,
                BlockCloning = cloning,
            };
            session.Map.DuplicateRecordCloning = cloning;
            BeginWblockObjects?.Invoke(this, new BeginWblockObjectsEventArgs(dest, session.Map));
            // deferTranslation is never read. Ids inside each clone are translated as the object
            // is copied, whereas the host with true defers its translation phase.
            foreach (ObjectId srcId in identifiers)
            {
                var obj = srcId.Database == this ? Lookup(srcId.HandleValue) : null;
                if (obj == null || obj.IsErased)
                    continue;
                session.ClonePrimary(obj, id);
            }
            WblockMappingAvailable?.Invoke(this, new IdMappingEventArgs(session.Map));
            session.CloneGroups();
            WblockEnded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Clones objects within this database under the given owner.</summary>
        public void DeepCloneObjects(ObjectIdCollection identifiers, ObjectId id, IdMapping mapping, bool deferTranslation)
        {
            // deferTranslation is ignored here too, and this stub raises only DeepCloneEnded. The
            // host also raises BeginDeepClone and BeginDeepCloneTranslation during a deep clone.
            var session = new CloneSession(this, this, mapping, DeepCloneType.Copy);
            foreach (ObjectId srcId in identifiers)
            {
                var obj = Lookup(srcId.HandleValue);
                if (obj == null || obj.IsErased)
                    continue;
                session.ClonePrimary(obj, id);
            }
            DeepCloneEnded?.Invoke(this, new IdMappingEventArgs(session.Map));
        }

        /// <summary>A new database holding clones of the given entities in its model space; its base point is basePoint.</summary>
        public Database Wblock(ObjectIdCollection outObjIds, Point3d basePoint)
        {
            var dest = new Database(true, true);
            dest.Insbase = basePoint;
            CopyHeaderTo(dest);
            BeginWblockSelectedObjects?.Invoke(this, new BeginWblockSelectedObjectsEventArgs(dest, basePoint));
            var session = new CloneSession(this, dest, new IdMapping(), DeepCloneType.Wblock);
            foreach (ObjectId srcId in outObjIds)
            {
                var obj = srcId.Database == this ? Lookup(srcId.HandleValue) : null;
                if (obj == null || obj.IsErased)
                    continue;
                session.ClonePrimary(obj, dest.Roots.ModelSpace);
            }
            WblockMappingAvailable?.Invoke(this, new IdMappingEventArgs(session.Map));
            session.CloneGroups();
            WblockEnded?.Invoke(this, EventArgs.Empty);
            return dest;
        }

        /// <summary>A new database holding the contents of a block (its entities in model space).</summary>
        public Database Wblock(ObjectId blockId)
        {
            var btr = Get<BlockTableRecord>(blockId);
            if (btr == null)
                throw new Runtime.Exception(ErrorStatus.InvalidInput);
            var dest = new Database(true, true);
            dest.Insbase = btr.Origin;
            CopyHeaderTo(dest);
            BeginWblockBlock?.Invoke(this, new BeginWblockBlockEventArgs(dest, blockId));
            var session = new CloneSession(this, dest, new IdMapping(), DeepCloneType.Wblock);
            foreach (var id in btr)
                session.ClonePrimary(Lookup(id.HandleValue), dest.Roots.ModelSpace);
            WblockMappingAvailable?.Invoke(this, new IdMappingEventArgs(session.Map));
            WblockEnded?.Invoke(this, EventArgs.Empty);
            return dest;
        }

        /// <summary>A copy of the whole database.</summary>
        public Database Wblock()
        {
            // Only model-space entities are handed to the selection wblock, so paper-space layouts
            // and their contents are not copied. Only what those entities refer to comes along,
            // unlike a whole-database wblock in the host.
            var ids = new ObjectIdCollection();
            var ms = Get<BlockTableRecord>(Roots.ModelSpace);
            if (ms != null)
                foreach (var id in ms)
                    ids.Add(id);
            return Wblock(ids, Insbase);
        }

        private void CopyHeaderTo(Database dest)
        {
            dest.Header.Textsize = Header.Textsize;
            dest.Header.Dimscale = Header.Dimscale;
            dest.Header.Ltscale = Header.Ltscale;
            dest.Header.Insunits = Header.Insunits;
            dest.Header.Measurement = Header.Measurement;
        }

        /// <summary>
        /// Inserts the model space of another database as a block definition named blockName (a block of that name is
        /// redefined; "*U" makes an anonymous block). Blocks of the source that exist here are replaced when
        /// replaceIfDuplicate, other records of the same name are kept. Returns the block's id.
        /// </summary>
        public ObjectId Insert(string blockName, Database dataBase, bool replaceIfDuplicate)
        {
            if (dataBase == null)
                throw new ArgumentNullException(nameof(dataBase));
            // A bare "*" asks for a new anonymous block, as "*U" does.
            if (blockName == "*")
                blockName = "*U";
            BeginInsert?.Invoke(this, new BeginInsertEventArgs(dataBase, blockName, Matrix3d.Identity));
            var session = new CloneSession(dataBase, this, new IdMapping(), DeepCloneType.Insert)
            {
                RecordCloning = DuplicateRecordCloning.Ignore,
                BlockCloning = replaceIfDuplicate ? DuplicateRecordCloning.Replace : DuplicateRecordCloning.Ignore,
            };
            var table = Get<BlockTable>(Roots.BlockTable);
            table.AssertWriteEnabled();
            BlockTableRecord target = null;
            var existingId = table.Find(blockName, false);
            if (!existingId.IsNull && !(blockName.Length == 2 && blockName[0] == '*'))
            {
                target = Get<BlockTableRecord>(existingId);
                target.AssertWriteEnabled();
                foreach (var id in target._entities.ToArray())
                {
                    var old = Lookup(id.HandleValue);
                    if (old != null && !old.IsErased)
                        old.Erase(true);
                }
                target._entities.Clear();
            }
            else
            {
                target = new BlockTableRecord { Name = blockName };
                table.Add(target);
            }
            target.Origin = dataBase.Insbase;
            session.Map.Add(new IdPair(dataBase.Roots.ModelSpace, target.ObjectId, false, false, true));
            var ms = dataBase.Get<BlockTableRecord>(dataBase.Roots.ModelSpace);
            if (ms != null)
                foreach (var id in ms)
                    session.ClonePrimary(dataBase.Lookup(id.HandleValue), target.ObjectId);
            // A drawing inserted as a block brings its page setups along (the plug-in applies the frame's page
            // setup to the page's layout by name right after inserting the frame).
            session.ClonePageSetups();
            InsertMappingAvailable?.Invoke(this, new IdMappingEventArgs(session.Map));
            InsertEnded?.Invoke(this, EventArgs.Empty);
            return target.ObjectId;
        }

        /// <summary>Inserts the model space of another database into this model space, transformed; its groups come along.</summary>
        public void Insert(Matrix3d transform, Database dataBase, bool preserveSourceDatabase)
        {
            if (dataBase == null)
                throw new ArgumentNullException(nameof(dataBase));
            BeginInsert?.Invoke(this, new BeginInsertEventArgs(dataBase, null, transform));
            // preserveSourceDatabase is never read, so the source database is always left intact.
            // The host with false may move objects out of the source instead of copying them,
            // leaving the source unusable afterwards.
            var session = new CloneSession(dataBase, this, new IdMapping(), DeepCloneType.Insert)
            {
                RecordCloning = DuplicateRecordCloning.Ignore,
                BlockCloning = DuplicateRecordCloning.Ignore,
            };
            session.Map.Add(new IdPair(dataBase.Roots.ModelSpace, Roots.ModelSpace, false, false, true));
            var model = Get<BlockTableRecord>(Roots.ModelSpace);
            model.AssertWriteEnabled();
            var ms = dataBase.Get<BlockTableRecord>(dataBase.Roots.ModelSpace);
            var added = new List<ObjectId>();
            if (ms != null)
                foreach (var id in ms)
                    added.Add(session.ClonePrimary(dataBase.Lookup(id.HandleValue), Roots.ModelSpace));
            // The inserted drawing's named blocks come along, used in it or not (the plug-in carries blocks in its
            // clipboard drawing that way); blocks of the same name here are kept.
            foreach (var id in dataBase.Get<BlockTable>(dataBase.Roots.BlockTable))
            {
                var block = dataBase.Lookup(id.HandleValue) as BlockTableRecord;
                if (block != null && !block.IsErased && !block.IsLayout && !block.Name.StartsWith("*", StringComparison.Ordinal))
                    session.CloneRecord(block);
            }
            foreach (var id in added)
            {
                var ent = Lookup(id.HandleValue) as Entity;
                if (ent != null)
                    ent.TransformBy(transform);
            }
            session.CloneGroups();
            InsertMappingAvailable?.Invoke(this, new IdMappingEventArgs(session.Map));
            InsertEnded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Keeps in ids only the objects nothing else refers to (those that can be purged).</summary>
        public void Purge(ObjectIdCollection ids)
        {
            var candidates = new HashSet<long>();
            foreach (ObjectId id in ids)
                if (id.Database == this)
                    candidates.Add(id.HandleValue);
            var referenced = new HashSet<long>();
            foreach (var id in new[] { Header.Clayer, Header.Celtype, Header.Textstyle, Header.Dimstyle, Roots.ModelSpace, Roots.PaperSpace,
                                       LayerZero, ByLayerLinetype, ByBlockLinetype, ContinuousLinetype })
                referenced.Add(id.HandleValue);
            var live = LiveObjects();
            foreach (var obj in live)
            {
                var ctx = new IdContext { WriteDatabase = this, ReadDatabase = this, Written = new HashSet<long>() };
                DwgJson.SaveState(obj, DwgJson.CreateSerializer(ctx));
                foreach (var h in ctx.Written)
                {
                    if (!candidates.Contains(h) || h == obj._handle || h == obj._ownerId.HandleValue)
                        continue;
                    var target = Lookup(h);
                    if (target != null && target._ownerId.HandleValue == obj._handle)
                        continue;
                    referenced.Add(h);
                }
            }
            // Names in use: registered applications of XData, layers of entities, non-empty groups, the plot style "Normal".
            var appNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var layerNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var obj in live)
            {
                if (obj._xdata != null)
                    foreach (var tv in obj._xdata)
                        if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                            appNames.Add(Convert.ToString(tv.Value));
                var ent = obj as Entity;
                if (ent != null)
                {
                    try { layerNames.Add(ent.Layer); } catch (System.Exception) { }
                }
                var group = obj as Group;
                if (group != null && group.NumEntities > 0)
                    referenced.Add(group._handle);
            }
            foreach (ObjectId id in ids)
            {
                var obj = id.Database == this ? Lookup(id.HandleValue) : null;
                if (obj is RegAppTableRecord && appNames.Contains(((RegAppTableRecord)obj).Name))
                    referenced.Add(obj._handle);
                else if (obj is LayerTableRecord && layerNames.Contains(((LayerTableRecord)obj).Name))
                    referenced.Add(obj._handle);
                else if (obj != null && obj.OwnerId == PlotStyleNameDictionaryId)
                    referenced.Add(obj._handle);
            }
            for (int i = ids.Count - 1; i >= 0; i--)
                if (referenced.Contains(ids[i].HandleValue))
                    ids.RemoveAt(i);
        }

        /// <summary>Objects neither erased nor owned (directly or not) by an erased object.</summary>
        internal List<DBObject> LiveObjects()
        {
            var state = new Dictionary<long, bool>();
            Func<DBObject, bool> isLive = null;
            isLive = o =>
            {
                bool r;
                if (state.TryGetValue(o._handle, out r))
                    return r;
                state[o._handle] = true;
                if (o.IsErased)
                    r = false;
                else if (o.OwnerId.IsNull || o.OwnerId.Database != this)
                    r = true;
                else
                {
                    var owner = Lookup(o.OwnerId.HandleValue);
                    r = owner == null ? !(o is Entity) : isLive(owner);
                }
                state[o._handle] = r;
                return r;
            };
            return _objects.Values.OrderBy(o => o._handle).Where(o => isLive(o)).ToList();
        }
    }
}
