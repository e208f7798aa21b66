// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): symbol tables (blocks, layers, linetypes, text styles, dim styles,
// registered applications, views, viewports) and their records.
using System;
using System.Collections;
using System.Collections.Generic;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>A table of named records, in the order they were added. Names compare case-insensitively.</summary>
    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        internal List<ObjectId> _records = new List<ObjectId>();

        protected SymbolTable() { }

        [Newtonsoft.Json.JsonIgnore]
        private bool _includingErased;

        /// <summary>Erased records are skipped by enumeration, Has and the indexer unless this is set.</summary>
        public bool IncludingErased
        {
            get { return _includingErased; }
            set { _includingErased = value; }
        }

        /// <summary>Adds a record (new or not yet in a table) and returns its id.</summary>
        public ObjectId Add(SymbolTableRecord value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (Database == null)
                throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            AssertWriteEnabled();
            value.PrepareName(this);
            if (string.IsNullOrEmpty(value.Name))
                throw new Runtime.Exception(ErrorStatus.InvalidInput, "record without a name");
            var existing = Find(value.Name, false);
            if (!existing.IsNull && existing != value.ObjectId)
                throw new Runtime.Exception(ErrorStatus.DuplicateRecordName, value.Name);
            var id = Database.AddObject(value, ObjectId);
            if (!_records.Contains(id))
                _records.Add(id);
            return id;
        }

        public bool Has(string key) => !Find(key, IncludingErased).IsNull;

        public bool Has(ObjectId id)
        {
            if (!_records.Contains(id))
                return false;
            return IncludingErased || !id.IsErased;
        }

        /// <summary>Id of the record with the given name; throws when there is none.</summary>
        public ObjectId this[string key]
        {
            get
            {
                var id = Find(key, IncludingErased);
                if (id.IsNull)
                    throw new Runtime.Exception(ErrorStatus.KeyNotFound, key);
                return id;
            }
        }

        internal ObjectId Find(string name, bool includingErased)
        {
            if (name == null || Database == null)
                return ObjectId.Null;
            ObjectId erasedMatch = ObjectId.Null;
            foreach (var id in _records)
            {
                var rec = Database.Lookup(id.HandleValue) as SymbolTableRecord;
                if (rec == null || !string.Equals(rec.Name, name, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (!rec.IsErased)
                    return id;
                if (includingErased)
                    erasedMatch = id;
            }
            return erasedMatch;
        }

        internal IEnumerable<SymbolTableRecord> Records()
        {
            foreach (var id in _records.ToArray())
            {
                var rec = Database?.Lookup(id.HandleValue) as SymbolTableRecord;
                if (rec != null && (IncludingErased || !rec.IsErased))
                    yield return rec;
            }
        }

        public SymbolTableEnumerator GetEnumerator()
        {
            var ids = new List<ObjectId>();
            foreach (var rec in Records())
                ids.Add(rec.ObjectId);
            return new SymbolTableEnumerator(ids);
        }

        IEnumerator<ObjectId> IEnumerable<ObjectId>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Enumerates the record ids of a symbol table.</summary>
    public sealed class SymbolTableEnumerator : IEnumerator<ObjectId>
    {
        private readonly List<ObjectId> _ids;
        private int _index = -1;

        internal SymbolTableEnumerator(List<ObjectId> ids)
        {
            _ids = ids;
        }

        public ObjectId Current => _ids[_index];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++_index < _ids.Count;

        public void Reset() => _index = -1;

        public void Dispose() { }
    }

    /// <summary>A named record of a symbol table.</summary>
    public abstract class SymbolTableRecord : DBObject
    {
        internal string _name = string.Empty;

        protected SymbolTableRecord() { }

        public string Name
        {
            get { return _name; }
            set
            {
                AssertWriteEnabled();
                var table = Database?.Lookup(OwnerId.HandleValue) as SymbolTable;
                if (table != null && value != null)
                {
                    var other = table.Find(value, false);
                    if (!other.IsNull && other != ObjectId)
                        throw new Runtime.Exception(ErrorStatus.DuplicateRecordName, value);
                }
                _name = value ?? string.Empty;
            }
        }

        public bool IsDependent => _name.IndexOf('|') >= 0;

        /// <summary>
        /// This is always true in the stub, even for dependent names containing '|', whereas the
        /// host gives false for a dependent record whose external reference is unresolved.
        /// </summary>
        public bool IsResolved => true;

        /// <summary>Gives anonymous names ("*U", "*D", ...) their number when the record joins a table.</summary>
        internal virtual void PrepareName(SymbolTable table) { }
    }

    // ---- blocks ----

    public sealed class BlockTable : SymbolTable
    {
        internal BlockTable() { }
    }

    /// <summary>A block definition: an ordered list of entities (model space and paper spaces are blocks too).</summary>
    public partial class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        internal List<ObjectId> _entities = new List<ObjectId>();
        private Point3d _origin;
        private ObjectId _layoutId;
        private ObjectId _drawOrderTableId;
        private string _comments = string.Empty;
        private bool _explodable = true;
        private string _pathName = string.Empty;

        public BlockTableRecord() { }

        public static string ModelSpace => "*Model_Space";

        public static string PaperSpace => "*Paper_Space";

        public Point3d Origin
        {
            get { return _origin; }
            set { AssertWriteEnabled(); _origin = value; }
        }

        public string Comments
        {
            get { return _comments; }
            set { AssertWriteEnabled(); _comments = value ?? string.Empty; }
        }

        public bool Explodable
        {
            get { return _explodable; }
            set { AssertWriteEnabled(); _explodable = value; }
        }

        public string PathName
        {
            get { return _pathName; }
            set { AssertWriteEnabled(); _pathName = value ?? string.Empty; }
        }

        public ObjectId LayoutId
        {
            get { return _layoutId; }
            set { AssertWriteEnabled(); _layoutId = value; }
        }

        public bool IsLayout => !_layoutId.IsNull;

        /// <summary>Anonymous blocks have names starting with '*' (other than the model and paper spaces).</summary>
        public bool IsAnonymous => _name.StartsWith("*", StringComparison.Ordinal) && !IsLayout
            && !_name.StartsWith(ModelSpace, StringComparison.OrdinalIgnoreCase)
            && !_name.StartsWith(PaperSpace, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Both of these are fixed at false here, whereas the host gives true for blocks of
        /// attached or overlaid external references.
        /// </summary>
        public bool IsFromExternalReference => false;

        public bool IsFromOverlayReference => false;

        public bool HasAttributeDefinitions
        {
            get
            {
                foreach (var id in this)
                    if (id.ObjectClass != null && id.ObjectClass.Name == "AcDbAttributeDefinition")
                        return true;
                return false;
            }
        }

        /// <summary>The draw order table of this block (made when first asked for).</summary>
        public ObjectId DrawOrderTableId
        {
            get
            {
                if ((_drawOrderTableId.IsNull || !_drawOrderTableId.IsValid) && Database != null)
                {
                    var table = new DrawOrderTable();
                    _drawOrderTableId = Database.AddOwnedObject(ObjectId, table);
                }
                return _drawOrderTableId;
            }
        }

        /// <summary>Union of the bounds of the block's entities, or null when none has bounds.</summary>
        public override Extents3d? Bounds
        {
            get
            {
                Extents3d? result = null;
                foreach (var id in this)
                {
                    var obj = Database.Lookup(id.HandleValue);
                    Extents3d? b = null;
                    try { b = obj?.Bounds; } catch (Runtime.Exception) { }
                    if (!b.HasValue)
                        continue;
                    if (result.HasValue)
                    {
                        var e = result.Value;
                        e.AddExtents(b.Value);
                        result = e;
                    }
                    else
                    {
                        result = b;
                    }
                }
                return result;
            }
        }

        /// <summary>Appends an entity (adds it to the database when it is new) and returns its id.</summary>
        public ObjectId AppendEntity(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            if (Database == null)
                throw new Runtime.Exception(ErrorStatus.NotInDatabase);
            AssertWriteEnabled();
            var id = Database.AddObject(entity, ObjectId);
            if (!_entities.Contains(id))
                _entities.Add(id);
            return id;
        }

        internal void RemoveEntityId(ObjectId id)
        {
            AssertWriteEnabled();
            _entities.Remove(id);
        }

        /// <summary>Ids of the block references that use this block (the database's block references).</summary>
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            // The directOnly and forceValidity arguments are ignored here, and every non-erased
            // object in the database that refers to this block is listed. The host uses directOnly
            // to choose whether nested references are included.
            var result = new ObjectIdCollection();
            if (Database == null)
                return result;
            var me = ObjectId;
            foreach (var obj in new List<DBObject>(Database.AllObjects))
            {
                if (obj.IsErased)
                    continue;
                if (DatabaseLinks.ReferencedBlock(obj) == me)
                    result.Add(obj.ObjectId);
            }
            return result;
        }

        /// <summary>
        /// This is always empty in the stub, whereas the host returns the anonymous blocks made
        /// from this block, such as a dynamic block's variants.
        /// </summary>
        public ObjectIdCollection GetAnonymousBlockIds() => new ObjectIdCollection();

        /// <summary>Enumerates the ids of the block's entities that are not erased.</summary>
        public BlockTableRecordEnumerator GetEnumerator()
        {
            var ids = new List<ObjectId>();
            if (Database != null)
            {
                foreach (var id in _entities)
                {
                    var obj = Database.Lookup(id.HandleValue);
                    if (obj != null && (IncludingErased || !obj.IsErased))
                        ids.Add(id);
                }
            }
            return new BlockTableRecordEnumerator(ids);
        }

        [Newtonsoft.Json.JsonIgnore]
        private bool _includingErasedEntities;

        /// <summary>Erased entities are skipped by enumeration unless this is set.</summary>
        public bool IncludingErased
        {
            get { return _includingErasedEntities; }
            set { _includingErasedEntities = value; }
        }

        IEnumerator<ObjectId> IEnumerable<ObjectId>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal override void PrepareName(SymbolTable table)
        {
            // "*U" / "*D" / "*T" / "*X" ... without a number: numbered anonymously.
            if (_name.Length == 2 && _name[0] == '*' && char.IsLetter(_name[1]))
            {
                int n = 1;
                while (table.Has(_name + n))
                    n++;
                _name = _name + n;
            }
        }
    }

    /// <summary>Enumerates the entity ids of a block.</summary>
    public sealed class BlockTableRecordEnumerator : IEnumerator<ObjectId>
    {
        private readonly List<ObjectId> _ids;
        private int _index = -1;

        internal BlockTableRecordEnumerator(List<ObjectId> ids)
        {
            _ids = ids;
        }

        public ObjectId Current => _ids[_index];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++_index < _ids.Count;

        public void Reset() => _index = -1;

        public void Dispose() { }
    }

    // ---- layers ----

    public sealed class LayerTable : SymbolTable
    {
        internal LayerTable() { }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        private Color _color = Color.FromColorIndex(ColorMethod.None, 7);
        private bool _isFrozen;
        private bool _isLocked;
        private bool _isOff;
        private bool _isPlottable = true;
        private bool _isHidden;
        private ObjectId _linetypeObjectId;
        private string _description = string.Empty;

        public LayerTableRecord() { }

        public Color Color
        {
            get { return _color; }
            set { AssertWriteEnabled(); _color = value; }
        }

        public bool IsFrozen
        {
            get { return _isFrozen; }
            set { AssertWriteEnabled(); _isFrozen = value; }
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set { AssertWriteEnabled(); _isLocked = value; }
        }

        public bool IsOff
        {
            get { return _isOff; }
            set { AssertWriteEnabled(); _isOff = value; }
        }

        public bool IsPlottable
        {
            get { return _isPlottable; }
            set { AssertWriteEnabled(); _isPlottable = value; }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            set { AssertWriteEnabled(); _isHidden = value; }
        }

        public ObjectId LinetypeObjectId
        {
            get { return _linetypeObjectId; }
            set { AssertWriteEnabled(); _linetypeObjectId = value; }
        }

        public string Description
        {
            get { return _description; }
            set { AssertWriteEnabled(); _description = value ?? string.Empty; }
        }

        /// <summary>
        /// This is fixed at true here, whereas the host gives a meaningful value only after
        /// Database.GenerateUsageData has run.
        /// </summary>
        public bool IsUsed => true;
    }

    // ---- linetypes ----

    public sealed class LinetypeTable : SymbolTable
    {
        internal LinetypeTable() { }
    }

    public class LinetypeTableRecord : SymbolTableRecord
    {
        private string _asciiDescription = string.Empty;
        private string _comments = string.Empty;
        private double _patternLength;
        private List<double> _dashes = new List<double>();
        private bool _isScaledToFit;

        public LinetypeTableRecord() { }

        public string AsciiDescription
        {
            get { return _asciiDescription; }
            set { AssertWriteEnabled(); _asciiDescription = value ?? string.Empty; }
        }

        public string Comments
        {
            get { return _comments; }
            set { AssertWriteEnabled(); _comments = value ?? string.Empty; }
        }

        public double PatternLength
        {
            get { return _patternLength; }
            set { AssertWriteEnabled(); _patternLength = value; }
        }

        public bool IsScaledToFit
        {
            get { return _isScaledToFit; }
            set { AssertWriteEnabled(); _isScaledToFit = value; }
        }

        /// <summary>Number of dashes; setting it resizes the dash list.</summary>
        public int NumDashes
        {
            get { return _dashes.Count; }
            set
            {
                AssertWriteEnabled();
                while (_dashes.Count < value)
                    _dashes.Add(0);
                if (_dashes.Count > value)
                    _dashes.RemoveRange(value, _dashes.Count - value);
            }
        }

        public double DashLengthAt(int index) => _dashes[index];

        public void SetDashLengthAt(int index, double value)
        {
            AssertWriteEnabled();
            _dashes[index] = value;
        }
    }

    // ---- text styles ----

    public sealed class TextStyleTable : SymbolTable
    {
        internal TextStyleTable() { }
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        private string _fileName = string.Empty;
        private string _bigFontFileName = string.Empty;
        private bool _isVertical;
        private bool _isShapeFile;
        private double _obliquingAngle;
        private double _priorSize = 2.5;
        private double _textSize;
        private double _xScale = 1.0;
        private int _flagBits;

        public TextStyleTableRecord() { }

        public string FileName
        {
            get { return _fileName; }
            set { AssertWriteEnabled(); _fileName = value ?? string.Empty; }
        }

        public string BigFontFileName
        {
            get { return _bigFontFileName; }
            set { AssertWriteEnabled(); _bigFontFileName = value ?? string.Empty; }
        }

        public bool IsVertical
        {
            get { return _isVertical; }
            set { AssertWriteEnabled(); _isVertical = value; }
        }

        public bool IsShapeFile
        {
            get { return _isShapeFile; }
            set { AssertWriteEnabled(); _isShapeFile = value; }
        }

        public double ObliquingAngle
        {
            get { return _obliquingAngle; }
            set { AssertWriteEnabled(); _obliquingAngle = value; }
        }

        public double PriorSize
        {
            get { return _priorSize; }
            set { AssertWriteEnabled(); _priorSize = value; }
        }

        public double TextSize
        {
            get { return _textSize; }
            set { AssertWriteEnabled(); _textSize = value; }
        }

        public double XScale
        {
            get { return _xScale; }
            set { AssertWriteEnabled(); _xScale = value; }
        }

        public int FlagBits
        {
            get { return _flagBits; }
            set { AssertWriteEnabled(); _flagBits = value; }
        }
    }

    // ---- dimension styles ----

    public sealed class DimStyleTable : SymbolTable
    {
        internal DimStyleTable() { }
    }

    public class DimStyleTableRecord : SymbolTableRecord
    {
        private double _dimtxt = 2.5;
        private double _dimscale = 1.0;
        private double _dimasz = 2.5;
        private double _dimexe = 1.25;
        private double _dimexo = 0.625;
        private double _dimgap = 0.625;
        private ObjectId _dimtxsty;

        public DimStyleTableRecord() { }

        public double Dimtxt
        {
            get { return _dimtxt; }
            set { AssertWriteEnabled(); _dimtxt = value; }
        }

        public double Dimscale
        {
            get { return _dimscale; }
            set { AssertWriteEnabled(); _dimscale = value; }
        }

        public double Dimasz
        {
            get { return _dimasz; }
            set { AssertWriteEnabled(); _dimasz = value; }
        }

        public double Dimexe
        {
            get { return _dimexe; }
            set { AssertWriteEnabled(); _dimexe = value; }
        }

        public double Dimexo
        {
            get { return _dimexo; }
            set { AssertWriteEnabled(); _dimexo = value; }
        }

        public double Dimgap
        {
            get { return _dimgap; }
            set { AssertWriteEnabled(); _dimgap = value; }
        }

        public ObjectId Dimtxsty
        {
            get { return _dimtxsty; }
            set { AssertWriteEnabled(); _dimtxsty = value; }
        }
    }

    // ---- registered applications ----

    public sealed class RegAppTable : SymbolTable
    {
        internal RegAppTable() { }
    }

    public class RegAppTableRecord : SymbolTableRecord
    {
        public RegAppTableRecord() { }
    }

    // ---- views and viewports ----

    /// <summary>Common part of view and viewport records: the view window.</summary>
    public abstract class AbstractViewTableRecord : SymbolTableRecord
    {
        private Point2d _centerPoint;
        private double _height = 1.0;
        private double _width = 1.0;
        private Point3d _target;
        private Vector3d _viewDirection = new Vector3d(0, 0, 1);
        private double _viewTwist;

        protected AbstractViewTableRecord() { }

        public Point2d CenterPoint
        {
            get { return _centerPoint; }
            set { AssertWriteEnabled(); _centerPoint = value; }
        }

        public double Height
        {
            get { return _height; }
            set { AssertWriteEnabled(); _height = value; }
        }

        public double Width
        {
            get { return _width; }
            set { AssertWriteEnabled(); _width = value; }
        }

        public Point3d Target
        {
            get { return _target; }
            set { AssertWriteEnabled(); _target = value; }
        }

        public Vector3d ViewDirection
        {
            get { return _viewDirection; }
            set { AssertWriteEnabled(); _viewDirection = value; }
        }

        public double ViewTwist
        {
            get { return _viewTwist; }
            set { AssertWriteEnabled(); _viewTwist = value; }
        }
    }

    public sealed class ViewTable : SymbolTable
    {
        internal ViewTable() { }
    }

    public class ViewTableRecord : AbstractViewTableRecord
    {
        public ViewTableRecord() { }
    }

    public sealed class ViewportTable : SymbolTable
    {
        internal ViewportTable() { }
    }

    public class ViewportTableRecord : AbstractViewTableRecord
    {
        public ViewportTableRecord() { }
    }
}
