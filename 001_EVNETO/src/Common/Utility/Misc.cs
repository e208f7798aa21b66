/*
 * Extension helpers that have no shared state and can be called independently. The DataRow readers
 * turn a missing column or a DBNull value into a default. CopyAttributes copies attribute contents
 * between two references to the same block definition while keeping the target's placement. The
 * rest test prompt results, move points, take bounding corners of point sets, and read editor
 * state from system variables.
 */
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace EVNETO.Common.Utility
{
    public static class Misc
    {
        /// <summary>
        /// The column name is the enum member's name; a missing column or DBNull yields default(T),
        /// so 0 for long and null for string. Otherwise DataRow.Field&lt;T&gt; casts the stored
        /// value, which must fit T.
        /// </summary>
        public static T Field<T>(this DataRow r, Enum e)
        {
            var value = GetValue(r, e.ToString());
            if (value == DBNull.Value)
            {
                return default(T);
            }
            return r.Field<T>(e.ToString());
        }

        /// <summary>
        /// Any exception from the indexer, such as an unknown column name, is swallowed and
        /// reported as DBNull, so callers cannot tell a missing column from a null value.
        /// </summary>
        static object GetValue(this DataRow r, string col)
        {
            object value = DBNull.Value;
            try
            {
                value = r[col];
            }
            catch (Exception)
            {
            }

            return value;
        }

        /// <summary>
        /// Example: with no column matching the enum member's name, the call returns -1, the
        /// default def.
        /// </summary>
        public static long GetLong(this DataRow r, Enum e, long def = -1)
        {
            return r.GetLong(e.ToString(), def);
        }

        public static long GetLong(this DataRow r, string col, long def = -1)
        {
            var value = GetValue(r, col);
            if (value == DBNull.Value)
            {
                return def;
            }
            return r.Field<long>(col);
        }

        public static string GetString(this DataRow r, Enum e, string def = null)
        {
            return r.GetString(e.ToString(), def);
        }

        /// <summary>
        /// A missing or null column gives def, which is null unless the caller passes another
        /// value.
        /// </summary>
        public static string GetString(this DataRow r, string col, string def = null)
        {
            var value = GetValue(r, col);
            if (value == DBNull.Value)
            {
                return def;
            }
            return r.Field<string>(col);
        }

        public static double GetDouble(this DataRow r, Enum e, double def = -1)
        {
            return r.GetDouble(e.ToString(), def);
        }

        /// <summary>
        /// A stored -1 and a missing value both return -1 unless the caller passes a different def.
        /// </summary>
        public static double GetDouble(this DataRow r, string col, double def = -1)
        {
            var value = GetValue(r, col);
            if (value == DBNull.Value)
            {
                return def;
            }
            return r.Field<double>(col);
        }

        /// <summary>
        /// Returns false, changing nothing, when either id is invalid, the ids belong to different
        /// or null databases, both ids are the same, either object is not a BlockReference, or the
        /// two reference different block definitions. Otherwise it returns true after committing.
        /// </summary>
        public static bool CopyAttributes(ObjectId idDst, ObjectId idSrc, bool keepHeight = false)
        {
            if (!idDst.IsValid || !idSrc.IsValid ||
                idDst.Database == null ||
                idDst.Database != idSrc.Database)
                return false;
            
            if (idDst == idSrc)
                return false;

            if (!DwgInfoUtils.IsObjectClass(idDst, typeof(BlockReference)) ||
                !DwgInfoUtils.IsObjectClass(idSrc, typeof(BlockReference)))
                return false;

            using (var tr = idDst.Database.TransactionManager.StartTransaction())
            {
                var brSrc = tr.GetObject(idSrc, OpenMode.ForRead) as BlockReference;
                var brDst = tr.GetObject(idDst, OpenMode.ForWrite) as BlockReference;

                // Returning inside the using disposes the transaction uncommitted, so the
                // write-opened target stays unchanged.
                if (brSrc.BlockTableRecord != brDst.BlockTableRecord)
                    return false;

                var btrDef = tr.GetObject(brDst.BlockTableRecord, OpenMode.ForWrite) as BlockTableRecord;
                
                // This query is lazy and re-runs, reopening each definition, every time
                // FirstOrDefault is called below. attrDsts is materialized with ToList so the same
                // opened references are reused.
                var attrDefs = btrDef
                    .OfType<ObjectId>()
                    .Where(x => DwgInfoUtils.IsObjectClass(x, typeof(AttributeDefinition)))
                    .Select(x => tr.GetObject(x, OpenMode.ForRead) as AttributeDefinition);

                var attrDsts = brDst.AttributeCollection
                    .OfType<ObjectId>()
                    .Select(x => tr.GetObject(x, OpenMode.ForWrite) as AttributeReference)
                    .ToList();

                // Rotations within 0.0001 count as equal. Only when they differ does the target
                // keep its own attribute rotation after CopyFrom.
                var rotated = !MathUtility.IsEqualReal(brSrc.Rotation, brDst.Rotation, 0.0001);

                foreach (ObjectId sid in brSrc.AttributeCollection)
                {
                    var srcAttr = tr.GetObject(sid, OpenMode.ForRead) as AttributeReference;
                    var dstAttr = attrDsts.FirstOrDefault(x => x.Tag == srcAttr.Tag);
                    var attrDef = attrDefs.FirstOrDefault(x => x.Tag == srcAttr.Tag);

                    // If the source tag is missing on the target but defined in the block, a new
                    // reference is built from the definition with the target's transform. If the
                    // tag is on the target but no longer defined, that attribute is erased. If it
                    // is in neither, it is skipped. Target attributes whose tags the source lacks
                    // are left alone.
                    if (dstAttr == null)
                    {
                        if (attrDef == null)
                            continue;

                        dstAttr = new AttributeReference();
                        dstAttr.SetAttributeFromBlock(attrDef, brDst.BlockTransform);
                    }
                    else if (attrDef == null)
                    {
                        dstAttr.Erase();
                        continue;
                    }

                    // Placement is saved before CopyFrom overwrites it, so text and properties
                    // come from the source while position and alignment stay the target's. Height
                    // is restored only when keepHeight is set.
                    var alignpt = dstAttr.AlignmentPoint;
                    var location = dstAttr.Position;
                    var height = dstAttr.Height;
                    var rotate = dstAttr.Rotation;

                    dstAttr.CopyFrom(srcAttr);

                    dstAttr.Position = location;
                    if (keepHeight)
                        dstAttr.Height = height;
                    dstAttr.AlignmentPoint = alignpt;
                    if (rotated)
                        dstAttr.Rotation = rotate;

                    // Only a newly built reference lacks a valid id, so only it is appended to the
                    // target and registered with the transaction.
                    if (!dstAttr.ObjectId.IsValid)
                    {
                        brDst.AttributeCollection.AppendAttribute(dstAttr);
                        tr.AddNewlyCreatedDBObject(dstAttr, true);
                    }
                }

                tr.Commit();
            }

            return true;
        }

        /// <summary>
        /// None is grouped with Cancel and Error, so an empty response counts as a cancel as well.
        /// </summary>
        public static bool IsCancel(this PromptStatus status)
        {
            return status == PromptStatus.Cancel || 
                status == PromptStatus.Error ||
                status == PromptStatus.None;
        }

        public static bool IsCancel(this PromptResult res)
        {
            return IsCancel(res.Status);
        }

        /// <summary>
        /// Translates by the vector (vX, vY, vZ); vZ defaults to 0, giving a move in the XY plane.
        /// </summary>
        public static Point3d Move(this Point3d pt, double vX, double vY, double vZ = 0.0)
        {
            var mt = Matrix3d.Displacement(new Vector3d(vX, vY, vZ));
            return pt.TransformBy(mt);
        }

        /// <summary>
        /// Each coordinate is taken separately, so the corner need not be an input point: (1,5) and
        /// (3,2) give (1,2). Z is always 0, and an empty sequence makes Min throw.
        /// </summary>
        public static Point3d GetLBPoint(this IEnumerable<Point3d> pts)
        {
            return new Point3d(
                pts.Min(p => p.X),
                pts.Min(p => p.Y),
                0.0
            );
        }
        /// <summary>
        /// For (1,5) and (3,2) this gives (3,2): the largest X paired with the smallest Y.
        /// </summary>
        public static Point3d GetRBPoint(this IEnumerable<Point3d> pts)
        {
            return new Point3d(
                pts.Max(p => p.X),
                pts.Min(p => p.Y),
                0.0
            );
        }
        /// <summary>
        /// For (1,5) and (3,2) this gives (1,5): the smallest X paired with the largest Y.
        /// </summary>
        public static Point3d GetLTPoint(this IEnumerable<Point3d> pts)
        {
            return new Point3d(
                pts.Min(p => p.X),
                pts.Max(p => p.Y),
                0.0
            );
        }
        /// <summary>
        /// For (1,5) and (3,2) this gives (3,5), the opposite corner from GetLBPoint.
        /// </summary>
        public static Point3d GetRTPoint(this IEnumerable<Point3d> pts)
        {
            return new Point3d(
                pts.Max(p => p.X),
                pts.Max(p => p.Y),
                0.0
            );
        }

        /// <summary>
        /// Exchanges the two variables in place through a temporary.
        /// </summary>
        public static void Swap<T>(ref T left, ref T right)
        {
            var tmp = left;
            left = right;
            right = tmp;
        }

        /// <summary>
        /// With no documents open it returns false without reading BLOCKEDITOR; otherwise only a
        /// value of exactly 1 counts.
        /// </summary>
        public static bool InBlockEditor()
        {
            if (Application.DocumentManager.Count == 0)
                return false;
            return Convert.ToInt32(Application.GetSystemVariable("BLOCKEDITOR")) == 1;
        }

        /// <summary>
        /// Returns an empty string when no documents are open, which IsInRefEdit reads as not
        /// editing.
        /// </summary>
        public static string GetRefEditName()
        {
            if (Application.DocumentManager.Count == 0)
                return string.Empty;
            return Convert.ToString(Application.GetSystemVariable("REFEDITNAME"));
        }

        public static bool IsInRefEdit()
        {
            return !string.IsNullOrEmpty(GetRefEditName());
        }

        /// <summary>
        /// A null or non-enum type yields an empty sequence. As an iterator, nothing runs until
        /// enumeration, and names come in the order Enum.GetValues returns them.
        /// </summary>
        public static IEnumerable<string> EnumToStrings(Type enumType)
        {
            if (enumType != null && enumType.BaseType == typeof(Enum))
            {
                foreach (var item in Enum.GetValues(enumType))
                    yield return item.ToString();
            }
        }
    }
}
