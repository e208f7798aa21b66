// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): BlockReference, an insert of a block definition with its
// position, rotation, scale and attribute references; extents and explode go through the block transform.
using System;
using System.Collections.Generic;
using Valrolio.Quavirel.Geometry;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>A block reference: the entities of a block definition placed by the block transform.</summary>
    public class BlockReference : Entity
    {
        private ObjectId _blockTableRecord;
        private Point3d _position;
        private double _rotation;
        private Scale3d _scaleFactors = new Scale3d(1.0);
        private Vector3d _normal = Vector3d.ZAxis;
        private List<ObjectId> _attributes = new List<ObjectId>();

        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            _position = position;
            _blockTableRecord = blockTableRecord;
        }

        /// <summary>Uninitialized instances (file reading, cloning) keep their lists usable.</summary>
        private BlockReference() { }

        public ObjectId BlockTableRecord
        {
            get { return _blockTableRecord; }
            set
            {
                AssertWriteEnabled();
                _blockTableRecord = value;
            }
        }

        /// <summary>Name of the block definition.</summary>
        public string Name
        {
            get
            {
                var btr = Record<SymbolTableRecord>(_blockTableRecord);
                return btr != null ? btr.Name : string.Empty;
            }
        }

        public Point3d Position
        {
            get { return _position; }
            set
            {
                AssertWriteEnabled();
                _position = value;
            }
        }

        public double Rotation
        {
            get { return _rotation; }
            set
            {
                AssertWriteEnabled();
                _rotation = value;
            }
        }

        public Scale3d ScaleFactors
        {
            get { return _scaleFactors; }
            set
            {
                AssertWriteEnabled();
                _scaleFactors = value;
            }
        }

        public Vector3d Normal => _normal;

        /// <summary>Block coordinates to world: base point to position, then scale, rotation and the plane of the normal.</summary>
        public Matrix3d BlockTransform
        {
            get
            {
                Vector3d ax, ay;
                Geo.Axes(_normal, out ax, out ay);
                Vector3d n = _normal.GetNormal();
                double c = Math.Cos(_rotation), s = Math.Sin(_rotation);
                Vector3d xc = (ax * c + ay * s) * _scaleFactors.X;
                Vector3d yc = (ax * -s + ay * c) * _scaleFactors.Y;
                Vector3d zc = n * _scaleFactors.Z;
                Point3d origin = Origin;
                Vector3d t = _position.GetAsVector() + -(xc * origin.X + yc * origin.Y + zc * origin.Z);
                return new Matrix3d(new[]
                {
                    xc.X, yc.X, zc.X, t.X,
                    xc.Y, yc.Y, zc.Y, t.Y,
                    xc.Z, yc.Z, zc.Z, t.Z,
                    0, 0, 0, 1.0,
                });
            }
        }

        private Point3d Origin
        {
            get
            {
                var btr = Record<BlockTableRecord>(_blockTableRecord);
                return btr != null ? btr.Origin : Point3d.Origin;
            }
        }

        public AttributeCollection AttributeCollection => new AttributeCollection(this);

        internal IEnumerable<ObjectId> AttributeIds => _attributes ?? new List<ObjectId>();

        internal ObjectId AppendAttribute(AttributeReference attr)
        {
            if (attr == null)
                throw new ArgumentNullException(nameof(attr));
            if (Database == null)
                throw new Runtime.Exception(Runtime.ErrorStatus.NotInDatabase, "the block reference is not in a database");
            AssertWriteEnabled();
            var id = Database.AddOwnedObject(ObjectId, attr);
            if (_attributes == null)
                _attributes = new List<ObjectId>();
            if (!_attributes.Contains(id))
                _attributes.Add(id);
            return id;
        }

        /// <summary>The entities of the block definition (erased ones left out).</summary>
        private IEnumerable<Entity> BlockEntities()
        {
            var btr = Record<BlockTableRecord>(_blockTableRecord);
            if (btr == null)
                yield break;
            foreach (ObjectId id in btr)
            {
                var ent = Record<Entity>(id);
                if (ent != null && !ent.IsErased)
                    yield return ent;
            }
        }

        private IEnumerable<AttributeReference> Attributes()
        {
            foreach (var id in AttributeIds)
            {
                var att = Record<AttributeReference>(id);
                if (att != null && !att.IsErased)
                    yield return att;
            }
        }

        /// <summary>The block's geometry through the block transform (attribute definitions other than constant ones are not shown) and the shown attributes.</summary>
        internal override IEnumerable<Piece> Pieces() => Pieces(0);

        private IEnumerable<Piece> Pieces(int depth)
        {
            if (depth > 32)
                yield break;
            Matrix3d bt = BlockTransform;
            foreach (var ent in BlockEntities())
            {
                var def = ent as AttributeDefinition;
                if (def != null && !def.Constant)
                    continue;
                var nested = ent as BlockReference;
                var pieces = nested != null ? nested.Pieces(depth + 1) : ent.Pieces();
                foreach (var p in pieces)
                    yield return p.Transformed(bt);
            }
            foreach (var att in Attributes())
            {
                if (att.Invisible || string.IsNullOrEmpty(att.TextString))
                    continue;
                foreach (var p in att.Pieces())
                    yield return p;
            }
        }

        /// <summary>A block reference meets other entities on the outline of its extents.</summary>
        internal override List<Piece> IntersectionPieces(bool extend)
        {
            var pieces = new List<Piece>(Pieces());
            if (pieces.Count == 0)
                return pieces;
            return Geo.BoxOutline(Geo.ExtentsOf(pieces));
        }

        public override void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            Matrix3d bt = transform * BlockTransform;
            Vector3d x = bt.Apply(Vector3d.XAxis), y = bt.Apply(Vector3d.YAxis), z = bt.Apply(Vector3d.ZAxis);
            Vector3d newNormal = Geo.TransformNormal(transform, _normal);
            Vector3d ax, ay;
            Geo.Axes(newNormal, out ax, out ay);
            double xx = x.DotProduct(ax), xy = x.DotProduct(ay);
            double yx = y.DotProduct(ax), yy = y.DotProduct(ay);
            double sx = x.Length, sy = y.Length, sz = z.DotProduct(newNormal);
            double rotation;
            if (xx * yy - xy * yx < 0)
            {
                // Mirrored: a negative X scale with the rotation of the other way along X.
                sx = -sx;
                rotation = Math.Atan2(-xy, -xx);
            }
            else
            {
                rotation = Math.Atan2(xy, xx);
            }
            _position = transform.Apply(_position);
            _normal = newNormal;
            _rotation = Geo.Norm(rotation);
            _scaleFactors = new Scale3d(sx, sy, sz);
            foreach (var att in Attributes())
                att.TransformBy(transform);
        }

        /// <summary>Copies of the block's entities placed by the block transform (new objects outside the database).</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            Matrix3d bt = BlockTransform;
            foreach (var ent in BlockEntities())
            {
                var copy = (Entity)ent.Clone();
                copy.TransformBy(bt);
                entitySet.Add(copy);
            }
        }

        /// <summary>Copies of the attribute references of the reference this one was cloned from, not yet in a database.</summary>
        [Newtonsoft.Json.JsonIgnore]
        private List<AttributeReference> _clonedAttributes;

        /// <summary>
        /// A copy whose attribute references are copies of this one's: they join a database with the copy
        /// (callers clone a block reference and append the clone, expecting its attributes along).
        /// </summary>
        public override object Clone()
        {
            var copy = (BlockReference)base.Clone();
            copy._attributes = new List<ObjectId>();
            copy._clonedAttributes = new List<AttributeReference>();
            foreach (var id in AttributeIds)
            {
                var attr = Record<AttributeReference>(id);
                if (attr != null && !attr.IsErased)
                    copy._clonedAttributes.Add((AttributeReference)attr.Clone());
            }
            return copy;
        }

        /// <summary>Adds the attribute copies of a clone once the clone is in a database.</summary>
        internal void AppendClonedAttributes()
        {
            var attributes = _clonedAttributes;
            _clonedAttributes = null;
            if (attributes == null)
                return;
            foreach (var attr in attributes)
                AppendAttribute(attr);
        }
    }
}
