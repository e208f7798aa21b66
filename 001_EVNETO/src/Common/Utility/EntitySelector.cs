/*
 * Collects the ObjectIds of model-space entities that pass optional allow and except lists for
 * type, layer and XData application name, and an optional geometric predicate. SelectAll,
 * SelectWindow and SelectCross each build a predicate and pass it to Select. Select opens each
 * entity, applies IsMatch, then runs the predicate. When the same value is in both an allow and an
 * except list, every selection returns empty. For block references with attributes, extents and
 * crossing tests use the exploded parts plus the visible attribute text instead of the reference
 * itself.
 */
using EVNETO.Common.Utility;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.DatabaseServices.TableGrid;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Common.Utility
{
    public class EntitySelector
    {
        /// <summary>
        /// May be null, in which case every selection returns an empty list.
        /// </summary>
        protected Database _database;

        /// <summary>
        /// An allow list that is not empty admits only listed values, and except lists remove their
        /// matches. Layer and XData names are compared case-insensitively. Types must equal the
        /// entity's runtime type exactly, so a derived type does not match its base.
        /// </summary>
        public List<string> AllowLayers { get; } = new List<string>();
        public List<string> ExceptLayers { get; } = new List<string>();
        public List<string> AllowXData { get; } = new List<string>();
        public List<string> ExceptXData { get; } = new List<string>();
        public List<Type> AllowObject { get; } = new List<Type>();
        public List<Type> ExceptObject { get; } = new List<Type>();

        public EntitySelector(Database db)
        {
            _database = db;
        }

        /// <summary>
        /// A null name means model space. Returns ObjectId.Null when there is no database or the
        /// name is not in the block table.
        /// </summary>
        private ObjectId GetBlockTableRecord(string name = null)
        {
            if (_database == null)
            {
                return ObjectId.Null;
            }

            string blockName = name == null ? BlockTableRecord.ModelSpace : name;
            using (Transaction t = _database.TransactionManager.StartTransaction())
            {
                var symbols = t.GetObject(_database.BlockTableId, OpenMode.ForRead) as BlockTable;
                if (symbols.Has(blockName))
                {
                    return symbols[blockName];
                }
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// Intersect uses the default comparers, so "A" and "a" are not counted as a duplicate even
        /// though IsMatch treats them as the same layer.
        /// </summary>
        private bool IsValidCondition()
        {
            // いずれかが重複したらfalse
            var dupLayers = AllowLayers.Intersect(ExceptLayers);
            if (dupLayers != null && dupLayers.Any()) { return false; }
            var dupXdatas = AllowXData.Intersect(ExceptXData);
            if (dupXdatas != null && dupXdatas.Any()) { return false; }
            var dupObjs = AllowObject.Intersect(ExceptObject);
            if (dupObjs != null && dupObjs.Any()) { return false; }

            return true;
        }

        /// <summary>
        /// Lets Select skip IsMatch when no list has entries.
        /// </summary>
        private bool HasFilter
        {
            get
            {
                return AllowLayers.Any() || ExceptLayers.Any() ||
                    AllowXData.Any() || ExceptXData.Any() ||
                    AllowObject.Any() || ExceptObject.Any();
            }
        }

        /// <summary>
        /// The predicate admits everything, but because it is not null each entity is still opened
        /// and IsMatch still applies.
        /// </summary>
        public List<ObjectId> SelectAll()
        {
            return Select(ent => { return true; });
        }

        /// <summary>
        /// An entity is taken when its extents lie inside the window. Otherwise it is taken when
        /// its geometry meets the outline of the window rectangle.
        /// </summary>
        public List<ObjectId> SelectCross(Point3d p1, Point3d p2)
        {
            Extents3d area = ToExtent(p1, p2);
            Func<Entity, bool> pred = (Entity ent) => {
                var ext = GetExtents(ent);
                // エリア内に含まれていればOK
                if (IsInsideOf(area, ext)) { return true; }
                int count = 0;
                // A new rectangle polyline is built for each entity and disposed after the test.
                using (var poly = ToPolyline(area))
                {
                    Point3dCollection colPt = new Point3dCollection();
                    if (ent is BlockReference)
                    {
                        BlockReference blockRef = ent as BlockReference;
                        // A hit on the block reference itself is only a first pass. When the block
                        // has attributes, the points are cleared and the test is repeated against
                        // the exploded parts and the visible, non-empty attribute text. If none of
                        // those meet the outline, the count is 0 and the block is left out.
                        blockRef.IntersectWith(poly, Intersect.OnBothOperands, colPt, IntPtr.Zero, IntPtr.Zero);
                        if (colPt.Count > 0 && blockRef.AttributeCollection.Count > 0)
                        {
                            colPt.Clear();
                            // ブロック参照をExplodeして、属性文字をテキストやMテキストに変換して比較する
                            List<Entity> explodes = new List<Entity>();
                            var objs = new DBObjectCollection();
                            blockRef.Explode(objs);
                            foreach (DBObject obj in objs)
                            {
                                // Attribute objects produced by Explode are dropped, because
                                // attribute text is taken from the reference's AttributeCollection
                                // instead.
                                if (obj is AttributeReference || obj is AttributeDefinition)
                                {
                                    obj.Dispose();
                                    continue;
                                }
                                explodes.Add(obj as Entity);
                            }
                            using (var tr = blockRef.Database.TransactionManager.StartTransaction())
                            {
                                foreach (ObjectId attrId in blockRef.AttributeCollection)
                                {
                                    var attr = tr.GetObject(attrId, OpenMode.ForRead) as AttributeReference;
                                    if (string.IsNullOrEmpty(attr.TextString) || attr.Invisible) { continue; }
                                    if (attr.IsMTextAttribute)
                                    {
                                        var mtxt = new MText();
                                        mtxt.CopyFrom(attr.MTextAttribute);
                                        explodes.Add(mtxt);
                                    }
                                    else
                                    {
                                        var txt = new DBText();
                                        txt.CopyFrom(attr);
                                        explodes.Add(txt);
                                    }
                                }
                            }

                            // Stops at the first part that gives intersection points, and count
                            // becomes that part's point count.
                            foreach (var explode in explodes)
                            {
                                explode.IntersectWith(poly, Intersect.OnBothOperands, colPt, IntPtr.Zero, IntPtr.Zero);
                                if (colPt.Count > 0)
                                {
                                    break;
                                }
                            }
                            // Disposes every temporary entity, including those not reached after
                            // the break.
                            explodes.ForEach(x => { x.Dispose(); });
                        }
                        // A block without attributes keeps the result of its own intersection
                        // test.
                        count = colPt.Count;
                    }
                    else
                    {
                        ent.IntersectWith(poly, Intersect.OnBothOperands, colPt, IntPtr.Zero, IntPtr.Zero);
                        count = colPt.Count;
                    }
                }
                return count > 0;
            };
            return Select(pred);
        }

        /// <summary>
        /// Only X and Y are compared, and edges count as inside, so an entity touching the window
        /// border is still selected.
        /// </summary>
        public List<ObjectId> SelectWindow(Point3d p1, Point3d p2)
        {
            Extents3d area = ToExtent(p1, p2);
            Func<Entity, bool> pred = (Entity ent) => {
                var ext = GetExtents(ent);
                // エリア内に含まれていればOK
                return IsInsideOf(area, ext);
            };
            return Select(pred);
        }

        /// <summary>
        /// Returns the union of the exploded non-attribute parts and the visible, non-empty
        /// attribute text. Parts whose extents throw are skipped. If nothing contributes, it falls
        /// back to the reference's own extents; blocks without attributes and other entities use
        /// their own extents directly.
        /// </summary>
        private static Extents3d GetExtents(Entity ent)
        {
            var blockRef = ent as BlockReference;
            if (blockRef == null || blockRef.AttributeCollection.Count == 0) return ent.GeometricExtents;
            // ブロック参照をExplodeして、ブロック構成の要素に内含する境界域を作成する
            Extents3d? extents = null;
            var objs = new DBObjectCollection();
            blockRef.Explode(objs);
            foreach (DBObject obj in objs)
            {
                if (obj is AttributeReference || obj is AttributeDefinition)
                {
                    obj.Dispose();
                    continue;
                }
                Entity entity = obj as Entity;
                try
                {
                    Extents3d ex = entity.GeometricExtents;
                    // Merges the running union into this part's extents and keeps the result as
                    // the new union.
                    if (extents.HasValue)
                        ex.AddExtents(extents.Value);
                    extents = ex;
                }
                catch (Exception)
                {
                }
                obj.Dispose();
            }
            // 属性文字も境界域に含んでおく
            using (var tr = blockRef.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId attrId in blockRef.AttributeCollection)
                {
                    var attr = tr.GetObject(attrId, OpenMode.ForRead) as AttributeReference;
                    if (string.IsNullOrEmpty(attr.TextString) || attr.Invisible) { continue; }
                    var ext = attr.GeometricExtents;
                    if (extents.HasValue)
                        ext.AddExtents(extents.Value);
                    extents = ext;
                }
            }
            if (extents.HasValue)
            {
                return extents.Value;
            }
            return ent.GeometricExtents;
        }

        /// <summary>
        /// Point order does not matter and Z is set to 0. For example, (10,0) and (0,5) give min
        /// (0,0) and max (10,5).
        /// </summary>
        private Extents3d ToExtent(Point3d p1, Point3d p2)
        {
            var pT = new Point3d(p1.X, p1.Y, 0.0);
            var ext = new Extents3d(pT, pT);
            ext.AddPoint(new Point3d(p2.X, p2.Y, 0.0));
            return ext;
        }
        /// <summary>
        /// Tests the four corners of the target box with inclusive bounds. With area (0,0)-(10,5),
        /// the target (2,1)-(10,3) is inside because 10 is not greater than 10.
        /// </summary>
        private bool IsInsideOf(Extents3d area, Extents3d target)
        {
            var min = area.MinPoint;
            var max = area.MaxPoint;
            // エリア内に含まれていなければfalse
            foreach (var pt in ToPoints(target))
            {
                if (pt.X < min.X || pt.X > max.X) { return false; }
                if (pt.Y < min.Y || pt.Y > max.Y) { return false; }
            }
            return true;
        }

        private bool IsCrossing(Extents3d area, Extents3d target)
        {
            var min = area.MinPoint;
            var max = area.MaxPoint;
            // 点が1つでも交差状態にあればtrue
            foreach (var pt in ToPoints(target))
            {
                if (pt.X > min.X && pt.X < max.X) { return true; }
                if (pt.Y > min.Y && pt.Y < max.Y) { return true; }
            }
            return false;
        }

        private List<Point3d> ToPoints(Extents3d ext)
        {
            var min = ext.MinPoint;
            var max = ext.MaxPoint;

            List<Point3d> pts = new List<Point3d>();
            // 反時計周りに、左下から4点
            pts.Add(new Point3d(min.X, min.Y, 0.0));
            pts.Add(new Point3d(max.X, min.Y, 0.0));
            pts.Add(new Point3d(max.X, max.Y, 0.0));
            pts.Add(new Point3d(min.X, max.Y, 0.0));

            return pts;
        }
        /// <summary>
        /// Builds a closed four-vertex polyline with no bulge or width, used as the crossing
        /// boundary.
        /// </summary>
        private Polyline ToPolyline(Extents3d ext)
        {
            var poly = new Polyline();
            var min = ext.MinPoint;
            var max = ext.MaxPoint;
            // 反時計周りに、左下から4点
            poly.AddVertexAt(0, new Point2d(min.X, min.Y), 0.0, 0.0, 0.0);
            poly.AddVertexAt(1, new Point2d(max.X, min.Y), 0.0, 0.0, 0.0);
            poly.AddVertexAt(2, new Point2d(max.X, max.Y), 0.0, 0.0, 0.0);
            poly.AddVertexAt(3, new Point2d(min.X, max.Y), 0.0, 0.0, 0.0);
            poly.Closed = true;
            return poly;
        }


        /// <summary>
        /// Returns an empty list when there is no database, when the lists conflict or when model
        /// space is missing. An exception from the predicate excludes only that entity. The
        /// predicate only sees entities that passed IsMatch.
        /// </summary>
        private List<ObjectId> Select(Func<Entity, bool> option)
        {
            var objs = new List<ObjectId>();
            if ((_database == null) || !IsValidCondition())
            {
                return objs;
            }
            using (Transaction t = _database.TransactionManager.StartTransaction())
            {
                var blockId = GetBlockTableRecord();
                if (!blockId.IsValid)
                {
                    return objs;
                }
                var modelSpace = t.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord;
                var hasFilter = this.HasFilter;

                foreach (var id in modelSpace)
                {
                    Entity ent = null;

                    // フィルターチェック
                    if (hasFilter || option != null)
                    {
                        ent = t.GetObject(id, OpenMode.ForRead) as Entity;
                        if (hasFilter && !IsMatch(ent)) { continue; }
                        if (option != null)
                        {
                            try { if (!option(ent)) { continue; } }
                            catch (Exception) { continue; }
                        }
                    }

                    objs.Add(id);
                }
            }
            return objs;
        }

        /// <summary>
        /// Checks type, then layer, then XData. Each group applies only when one of its lists has
        /// entries, and except is checked before allow for type and layer.
        /// </summary>
        private bool IsMatch(Entity ent)
        {
            if (AllowObject.Any() || ExceptObject.Any())
            {
                Type entType = ent.GetType();
                if (ExceptObject.Contains(entType)) { return false; }
                if (AllowObject.Any() && !AllowObject.Contains(entType)) { return false; }
            }

            // Layer
            if (AllowLayers.Any() || ExceptLayers.Any())
            {
                var layer = ent.Layer;
                if (ExceptLayers.Exists(x => { return (string.Compare(x, layer, true) == 0); })) { return false; }
                if (AllowLayers.Any() && !AllowLayers.Exists(x => { return (string.Compare(x, layer, true) == 0); })) { return false; }
            }

            // XData
            if (AllowXData.Any() || ExceptXData.Any())
            {
                using (var rb = ent.XData)
                {
                    if (rb == null)
                    {
                        // An entity with no XData passes unless an XData allow list is set.
                        return AllowXData.Any() ? false : true;
                    }
                    // Group code 1001 entries are the application names registered on the XData.
                    var appNames = rb.AsArray().
                        Where(x => { return (x.TypeCode == 1001); }).
                        Select(x => { return x.Value.ToString(); });
                    // The first application name found in a list decides; allow is checked before
                    // except for each name. If no name is listed, the entity passes only when no
                    // allow list is set.
                    foreach (var appName in appNames)
                    {
                        if (AllowXData.Exists(x => { return (string.Compare(x, appName, true) == 0); })) { return true; }
                        if (ExceptXData.Exists(x => { return (string.Compare(x, appName, true) == 0); })) { return false; }
                    }
                    if (AllowXData.Any()) { return false; }
                }
            }

            return true;
        }
    }

}
