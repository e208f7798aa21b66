// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): Entity, the base of every drawable object of a drawing
// database (layer, colour, linetype, line weight, visibility, extents, transform, explode, intersections), and the enums
// the entities share.
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.Geometry;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>Line weight in hundredths of a millimetre; negative values are by layer, by block and the default.</summary>
    public enum LineWeight
    {
        ByLayer = -1,
        ByBlock = -2,
        ByLwDefault = -3,
        LineWeight000 = 0,
        LineWeight005 = 5,
        LineWeight009 = 9,
        LineWeight013 = 13,
        LineWeight015 = 15,
        LineWeight018 = 18,
        LineWeight020 = 20,
        LineWeight025 = 25,
        LineWeight030 = 30,
        LineWeight035 = 35,
        LineWeight040 = 40,
        LineWeight050 = 50,
        LineWeight053 = 53,
        LineWeight060 = 60,
        LineWeight070 = 70,
        LineWeight080 = 80,
        LineWeight090 = 90,
        LineWeight100 = 100,
        LineWeight106 = 106,
        LineWeight120 = 120,
        LineWeight140 = 140,
        LineWeight158 = 158,
        LineWeight200 = 200,
        LineWeight211 = 211,
    }

    /// <summary>Which operands of <see cref="Entity.IntersectWith"/> are extended before intersecting.</summary>
    public enum Intersect
    {
        OnBothOperands = 0,
        ExtendThis = 1,
        ExtendArgument = 2,
        ExtendBoth = 3,
        ExtendNone = OnBothOperands,
    }

    /// <summary>Base of every drawable object of a drawing database.</summary>
    public abstract class Entity : DBObject
    {
        // Layer and linetype are kept by id (translated by deep clone) and by name (for entities made before they
        // reach their database, or moved to another one).
        private ObjectId _layerId;
        private string _layerName;
        private ObjectId _linetypeId;
        private string _linetypeName;
        private Color _color = new Color();
        private LineWeight _lineWeight = LineWeight.ByLayer;
        private double _linetypeScale = 1.0;
        private bool _visible = true;

        protected Entity() { }

        // ---- owner ----

        /// <summary>The block (model space, paper space or block definition) that holds the entity.</summary>
        public ObjectId BlockId => OwnerId;

        // ---- layer ----

        public string Layer
        {
            get
            {
                var rec = Record<LayerTableRecord>(_layerId);
                if (rec != null)
                    return rec.Name;
                if (_layerName != null)
                    return _layerName;
                var db = Database;
                var cur = db == null ? null : Record<LayerTableRecord>(db.Header.Clayer);
                return cur != null ? cur.Name : "0";
            }
            set
            {
                AssertWriteEnabled();
                // Outside a database only the name is kept: the id is looked up where the entity ends up.
                _layerName = string.IsNullOrEmpty(value) ? "0" : value;
                _layerId = Database == null ? ObjectId.Null : FindIn(Database, Database.LayerTableId, _layerName);
            }
        }

        public ObjectId LayerId
        {
            get
            {
                var db = Database;
                if (!_layerId.IsNull && (db == null || _layerId.Database == db))
                    return _layerId;
                db = db ?? Database.Working;
                if (db == null)
                    return _layerId;
                var id = FindIn(db, db.LayerTableId, Layer);
                return id.IsNull ? db.LayerZero : id;
            }
            set
            {
                AssertWriteEnabled();
                _layerId = value;
                var rec = Record<SymbolTableRecord>(value);
                _layerName = rec != null ? rec.Name : _layerName;
            }
        }

        // ---- colour ----

        public Color Color
        {
            get { return _color ?? new Color(); }
            set
            {
                AssertWriteEnabled();
                _color = value ?? new Color();
            }
        }

        public int ColorIndex
        {
            get { return Color.ColorIndex; }
            set
            {
                AssertWriteEnabled();
                _color = Color.FromColorIndex(ColorMethod.None, (short)value);
            }
        }

        // ---- linetype ----

        internal string Linetype
        {
            get
            {
                var rec = Record<LinetypeTableRecord>(_linetypeId);
                if (rec != null)
                    return rec.Name;
                return _linetypeName ?? "ByLayer";
            }
            set
            {
                AssertWriteEnabled();
                _linetypeName = string.IsNullOrEmpty(value) ? "ByLayer" : value;
                _linetypeId = Database == null ? ObjectId.Null : FindIn(Database, Database.LinetypeTableId, _linetypeName);
            }
        }

        public ObjectId LinetypeId
        {
            get
            {
                var db = Database;
                if (!_linetypeId.IsNull && (db == null || _linetypeId.Database == db))
                    return _linetypeId;
                db = db ?? Database.Working;
                if (db == null)
                    return _linetypeId;
                return FindIn(db, db.LinetypeTableId, Linetype);
            }
            set
            {
                AssertWriteEnabled();
                _linetypeId = value;
                var rec = Record<SymbolTableRecord>(value);
                _linetypeName = rec != null ? rec.Name : _linetypeName;
            }
        }

        public double LinetypeScale
        {
            get { return _linetypeScale; }
            set
            {
                AssertWriteEnabled();
                _linetypeScale = value;
            }
        }

        public LineWeight LineWeight
        {
            get { return _lineWeight; }
            set
            {
                AssertWriteEnabled();
                _lineWeight = value;
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                AssertWriteEnabled();
                _visible = value;
            }
        }

        /// <summary>Gives the entity the current layer, by-layer colour, linetype and line weight of a database.</summary>
        public virtual void SetDatabaseDefaults(Database db)
        {
            db = db ?? Database.Working;
            AssertWriteEnabled();
            _color = new Color();
            _lineWeight = LineWeight.ByLayer;
            _linetypeScale = 1.0;
            _visible = true;
            if (db == null)
                return;
            var clayer = Record<SymbolTableRecord>(db.Header.Clayer);
            _layerId = clayer != null ? clayer.ObjectId : db.LayerZero;
            _layerName = Record<SymbolTableRecord>(_layerId)?.Name ?? "0";
            _linetypeId = db.ByLayerLinetype;
            _linetypeName = "ByLayer";
        }

        /// <summary>Copies layer, colour, linetype, line weight and visibility to another entity.</summary>
        internal void CopyPropertiesTo(Entity other)
        {
            other._layerId = _layerId;
            other._layerName = _layerName ?? Layer;
            other._linetypeId = _linetypeId;
            other._linetypeName = _linetypeName;
            other._color = _color;
            other._lineWeight = _lineWeight;
            other._linetypeScale = _linetypeScale;
            other._visible = _visible;
        }

        // ---- geometry ----

        /// <summary>The outline pieces of the entity in world coordinates (empty when it has none).</summary>
        internal virtual IEnumerable<Piece> Pieces() => new Piece[0];

        /// <summary>The pieces used for intersections (by default the outline, extended when asked).</summary>
        internal virtual List<Piece> IntersectionPieces(bool extend) => new List<Piece>(Pieces());

        /// <summary>Bounding box of the entity's geometry.</summary>
        public virtual Extents3d GeometricExtents
        {
            get
            {
                var pieces = new List<Piece>(Pieces());
                if (pieces.Count == 0)
                    throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
                return Geo.ExtentsOf(pieces);
            }
        }

        /// <summary>Bounding box, or null when the entity has no extents.</summary>
        public override Extents3d? Bounds
        {
            get
            {
                try
                {
                    return GeometricExtents;
                }
                catch (Runtime.Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>The tightest box around the entity (the same as its geometric extents here).</summary>
        public Extents3d GeometryExtentsBestFit() => GeometricExtents;

        /// <summary>Moves, rotates, scales or mirrors the entity.</summary>
        public virtual void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
        }

        /// <summary>Breaks the entity into simpler ones (new objects outside the database).</summary>
        public virtual void Explode(DBObjectCollection entitySet)
        {
            throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, GetType().Name + " cannot be exploded");
        }

        /// <summary>Adds the points where this entity meets another one.</summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            if (entityPointer == null || points == null)
                return;
            bool extendThis = intersectType == Intersect.ExtendThis || intersectType == Intersect.ExtendBoth;
            bool extendOther = intersectType == Intersect.ExtendArgument || intersectType == Intersect.ExtendBoth;
            Geo.Intersect(IntersectionPieces(extendThis), entityPointer.IntersectionPieces(extendOther), points);
        }

        // ---- display (nothing to show in the stand-in) ----

        public void Highlight() { }

        public void Unhighlight() { }

        public void RecordGraphicsModified(bool setModified) { }

        // ---- helpers for the entities ----

        /// <summary>The object with an id, outside transactions (null when the id is null or unknown).</summary>
        internal static T Record<T>(ObjectId id) where T : DBObject
        {
            if (id.IsNull || id.Database == null)
                return null;
            return id.Database.Lookup(id.HandleValue) as T;
        }

        /// <summary>
        /// A text style id as the entity should use it: the one kept when it belongs to the entity's database (or
        /// the entity has none), else the style of the same name there, else the database's current style.
        /// </summary>
        internal ObjectId ResolveTextStyle(ObjectId kept)
        {
            var db = Database;
            if (!kept.IsNull && (db == null || kept.Database == db))
                return kept;
            db = db ?? Database.Working;
            if (db == null)
                return kept;
            var rec = Record<TextStyleTableRecord>(kept);
            var id = rec == null ? ObjectId.Null : FindIn(db, db.TextStyleTableId, rec.Name);
            return id.IsNull ? db.Header.Textstyle : id;
        }

        /// <summary>The record of a name in a symbol table (Null when absent).</summary>
        internal static ObjectId FindIn(Database db, ObjectId tableId, string name)
        {
            if (db == null || name == null)
                return ObjectId.Null;
            var table = Record<SymbolTable>(tableId);
            if (table == null || !table.Has(name))
                return ObjectId.Null;
            return table[name];
        }
    }
}
