// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): event arguments and handler delegates of the drawing database.
using System;

namespace Valrolio.Quavirel.DatabaseServices
{
    public delegate void ObjectEventHandler(object sender, ObjectEventArgs e);

    public delegate void ObjectErasedEventHandler(object sender, ObjectErasedEventArgs e);

    public delegate void DatabaseIOEventHandler(object sender, DatabaseIOEventArgs e);

    public delegate void BeginInsertEventHandler(object sender, BeginInsertEventArgs e);

    public delegate void BeginWblockBlockEventHandler(object sender, BeginWblockBlockEventArgs e);

    public delegate void BeginWblockObjectsEventHandler(object sender, BeginWblockObjectsEventArgs e);

    public delegate void BeginWblockSelectedObjectsEventHandler(object sender, BeginWblockSelectedObjectsEventArgs e);

    public delegate void IdMappingEventHandler(object sender, IdMappingEventArgs e);

    /// <summary>An object was appended, modified, opened for modify or reappended.</summary>
    public class ObjectEventArgs : EventArgs
    {
        public ObjectEventArgs(DBObject obj)
        {
            DBObject = obj;
        }

        public DBObject DBObject { get; }
    }

    /// <summary>An object was erased (Erased true) or unerased (Erased false).</summary>
    public class ObjectErasedEventArgs : EventArgs
    {
        public ObjectErasedEventArgs(DBObject obj, bool erased)
        {
            DBObject = obj;
            Erased = erased;
        }

        public DBObject DBObject { get; }

        public bool Erased { get; }
    }

    /// <summary>A save begins or completed.</summary>
    public class DatabaseIOEventArgs : EventArgs
    {
        public DatabaseIOEventArgs(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }
    }

    /// <summary>An insert of another database begins.</summary>
    public class BeginInsertEventArgs : EventArgs
    {
        public BeginInsertEventArgs(Database from, string blockName, Geometry.Matrix3d transform)
        {
            From = from;
            BlockName = blockName;
            Transform = transform;
        }

        public Database From { get; }

        public string BlockName { get; }

        public Geometry.Matrix3d Transform { get; }
    }

    /// <summary>A wblock of a block begins.</summary>
    public class BeginWblockBlockEventArgs : EventArgs
    {
        public BeginWblockBlockEventArgs(Database to, ObjectId blockId)
        {
            To = to;
            BlockId = blockId;
        }

        public Database To { get; }

        public ObjectId BlockId { get; }
    }

    /// <summary>A wblock clone of objects begins.</summary>
    public class BeginWblockObjectsEventArgs : EventArgs
    {
        public BeginWblockObjectsEventArgs(Database to, IdMapping idMapping)
        {
            To = to;
            IdMapping = idMapping;
        }

        public Database To { get; }

        public IdMapping IdMapping { get; }
    }

    /// <summary>A wblock of selected objects begins.</summary>
    public class BeginWblockSelectedObjectsEventArgs : EventArgs
    {
        public BeginWblockSelectedObjectsEventArgs(Database to, Geometry.Point3d insertionPoint)
        {
            To = to;
            InsertionPoint = insertionPoint;
        }

        public Database To { get; }

        public Geometry.Point3d InsertionPoint { get; }
    }

    /// <summary>The id mapping of an insert, wblock or deep clone is available.</summary>
    public class IdMappingEventArgs : EventArgs
    {
        public IdMappingEventArgs(IdMapping idMapping)
        {
            IdMapping = idMapping;
        }

        public IdMapping IdMapping { get; }
    }
}
