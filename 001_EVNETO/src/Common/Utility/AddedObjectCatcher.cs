/*
 * Records the ids of objects added to one database while an instance is alive. The constructor
 * hooks the database's object-appended and insert-mapping events, and both handlers add ids to one
 * shared list. Dispose unhooks both, so wrapping the work in a using block limits capture to that
 * span. The list is not de-duplicated, and a null database gives an instance that records nothing.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;

namespace EVNETO.Common.Utility
{
    internal class AddedObjectCatcher : IDisposable
    {
        public Database Db { get; private set; }

        public IEnumerable<ObjectId> AddedObjectIds => _addedObjectIds;
        private List<ObjectId> _addedObjectIds = new List<ObjectId>();

        public AddedObjectCatcher(Database db)
        {
            Db = db;
            if( db == null )
            {
                return;
            }

            db.ObjectAppended += OnObjectAppended;
            db.InsertMappingAvailable += OnInsertMappingAvailable;
        }

        private void OnInsertMappingAvailable(object sender, IdMappingEventArgs e)
        {
            var idMapping = e.IdMapping;
            // Mappings into other databases are ignored; for this one each pair's Value is
            // recorded.
            if( idMapping.DestinationDatabase != Db )
            {
                return;
            }
            foreach (IdPair pair in idMapping)
            {
                _addedObjectIds.Add(pair.Value);
            }
        }

        private void OnObjectAppended(object sender, ObjectEventArgs e)
        {
            if( e.DBObject == null )
            {
                return;
            }
            _addedObjectIds.Add(e.DBObject.ObjectId);
        }


        public void Dispose()
        {
            if (Db != null)
            {
                Db.InsertMappingAvailable -= OnInsertMappingAvailable;
                Db.ObjectAppended -= OnObjectAppended;
                // Clearing Db makes a second Dispose do nothing.
                Db = null;
            }
        }
    }
}
