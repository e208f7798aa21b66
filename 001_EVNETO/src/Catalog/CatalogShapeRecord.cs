/*
 * Loads a catalog item's outline size (W, H, D, E) and four view file names from the catalog
 * database, one row per sequence number, in a table named by the group. Every Load overload ends
 * in Load(string, long). The symbol overloads first read the item's catalog attribute, and the
 * attribute overload also loads each selected accessory from the group's _Options table into a
 * list the caller supplies. Extents3dAt turns a loaded size into a 3D box around a point, and
 * IsSameValues compares two records by size and file names.
 */
using EVNETO.Common.Attribute;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVNETO.Catalog
{
    /// <summary>
    /// カタログ図面形状情報
    /// </summary>
    internal class CatalogShapeRecord
    {
        /// <summary>
        /// ファイルの種別
        /// </summary>
        public enum eFileType
        {
            eFront = 0,
            eRight = 1,
            eLeft = 2,
            eTop = 3
        }

        public string FrontFile { get; private set; }
        public string RightFile { get; private set; }
        public string LeftFile { get; private set; }
        public string TopFile { get; private set; }
        public double W { get; private set; }
        public double H { get; private set; }
        public double D { get; private set; }
        public double E { get; private set; }
        public long ParentId { get; private set; }

        public string GroupName { get; private set; }

        /// <summary>
        /// 種別に対応するファイル名を取得
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetFile(eFileType type)
        {
            // Starting empty means a value outside the four cases returns an empty string. A
            // matching case can still return null when FromDataRow found no file name in that
            // column.
            string str = string.Empty;

            switch (type)
            {
                case eFileType.eFront:
                    str = FrontFile;
                    break;

                case eFileType.eRight:
                    str = RightFile;
                    break;

                case eFileType.eLeft:
                    str = LeftFile;
                    break;

                case eFileType.eTop:
                    str = TopFile;
                    break;
            }
            return str;
        }

        /// <summary>
        /// Private, so records come only from FromDataRow and the Load overloads.
        /// </summary>
        private CatalogShapeRecord() { }

        public static CatalogShapeRecord Load(PageSymbolRecord sym)
        {
            if (sym == null)
                return null;

            // With no catalog options on the symbol there is no group or ParentId to look up, so
            // null is returned.
            var opt = sym.GetOptions();
            if (opt == null)
                return null;

            return Load(opt.Group, opt.ParentId);

        }

        public static CatalogShapeRecord Load(PageSymbolRecord sym, List<CatalogShapeRecord> optionShapes)
        {
            if (sym == null)
                return null;

            // A null result is not checked here; the attribute overload returns null for it.
            var opt = sym.GetOptions();
            return Load(opt, optionShapes);
        }

        public static CatalogShapeRecord Load(PageSymbol sym, List<CatalogShapeRecord> optionShapes)
        {
            if (sym == null)
                return null;

            var opt = CatalogItemAttribute.FromString(sym.Option);
            return Load(opt, optionShapes);
        }

        public static CatalogShapeRecord Load(CatalogItemAttribute opt, List<CatalogShapeRecord> optionShapes)
        {
            if (opt == null)
                return null;

            // The main shape can be null while accessory shapes are still loaded and appended
            // below.
            var shape = Load(opt.Group, opt.ParentId);

            // 付属品はoptionShapesで指定されたリストを取得する
            if (optionShapes != null)
            {
                // Only accessories flagged true are loaded, and each key is used as the sequence
                // number in the group's table with an _Options suffix: group X and key 3 read row
                // 3 of X_Options. Missing rows are skipped, and the list is only appended to,
                // never cleared.
                foreach (var o in opt.OptionItems.Where(x => x.Value))
                {
                    var oitemShape = Load(opt.Group + "_Options", o.Key);
                    if (oitemShape != null)
                    {
                        optionShapes.Add(oitemShape);
                    }
                }
            }
            return shape;
        }

        public static CatalogShapeRecord Load(string std, long parentId)
        {
            // An empty table name or a negative id returns null without opening the database. −1
            // is the ParentId FromDataRow sets when a row has no value.
            if (string.IsNullOrEmpty(std) || parentId < 0)
                return null;

            CatalogShapeRecord record = null;
            using (var conn = new Common.SQLite.DBConnectionAdapter(Common.IJEApp.SystemManager.Instance.CatalogDBPath))
            {
                // The table name is bracket-quoted with ']' doubled, and parentId is a
                // non-negative long, so only digits reach the SQL text.
                var sql = string.Format("SELECT * FROM [{0}] WHERE {1} = {2}", std.Replace("]", "]]"), Common.IJEApp.ProjectDBDef.CatalogShape.SeqNumber , parentId);
                var datatable = conn.Execute(sql);
                // A null table or no matching row gives null; when several rows match, only the
                // first is used.
                if ( null == datatable || 0 == datatable.Rows.Count)
                    return null;

                var row = datatable.Rows[0];
                record = FromDataRow(row, std);
            }
            return record;
        }


        public static CatalogShapeRecord FromDataRow(DataRow row, string group)
        {
            var record = new CatalogShapeRecord();
            record.GroupName = group;

            // Missing values fall back to −1 for numbers and null for file names, so HasSize is
            // false for a row without a size.
            record.ParentId = Misc.GetLong(row, Common.IJEApp.ProjectDBDef.CatalogShape.SeqNumber       , -1);
            record.W        = Misc.GetDouble(row, Common.IJEApp.ProjectDBDef.CatalogShape.W             , -1);
            record.H        = Misc.GetDouble(row, Common.IJEApp.ProjectDBDef.CatalogShape.H             , -1);
            record.D        = Misc.GetDouble(row, Common.IJEApp.ProjectDBDef.CatalogShape.D             , -1);
            record.E        = Misc.GetDouble(row, Common.IJEApp.ProjectDBDef.CatalogShape.E             , -1);

            record.FrontFile    = Misc.GetString(row, Common.IJEApp.ProjectDBDef.CatalogShape.Front     , null);
            record.RightFile    = Misc.GetString(row, Common.IJEApp.ProjectDBDef.CatalogShape.Right     , null);
            record.LeftFile     = Misc.GetString(row, Common.IJEApp.ProjectDBDef.CatalogShape.Left      , null);
            record.TopFile      = Misc.GetString(row, Common.IJEApp.ProjectDBDef.CatalogShape.Top       , null);
            return record;
        }

        /// <summary>
        /// 指定位置に配置した場合のBOXを取得
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="pt"></param>
        /// <param name="reverseZ"></param>
        /// <returns></returns>
        public static Extents3d Extents3dAt(CatalogShapeRecord shape, Point3d pt, bool reverseZ)
        {
            var zmul = reverseZ ? -1 : 1;

            // X and Y are centred on pt. Z runs from pt.Z + (D − E) to pt.Z − E, flipped by zmul.
            // Example: D=100, E=10, pt.Z=0 gives Z from 90 to −10, or from −90 to 10 when
            // reversed. Extents3d takes min and max as given, so the two Z values are ordered
            // before use.
            var z1 = pt.Z + (shape.D - shape.E) * zmul;
            var z2 = pt.Z - shape.E * zmul;
            // X and Y reach half the width and height on each side: W=200 at pt.X=50 gives X from
            // −50 to 150.
            var min = new Point3d(pt.X - shape.W * 0.5, pt.Y - shape.H * 0.5, Math.Min(z1, z2));
            var max = new Point3d(pt.X + shape.W * 0.5, pt.Y + shape.H * 0.5, Math.Max(z1, z2));

            return new Extents3d(min, max);
        }

        /// <summary>
        /// 外形情報が有効かどうか
        /// </summary>
        public bool HasSize
        {
            // E is not checked, so a record whose E is the −1 default still counts as sized.
            get { return W > 0 && H > 0 && D > 0; }
        }

        public bool IsSameValues(CatalogShapeRecord other)
        {
            if (other == null)
                return false;

            // Sizes must match within MathUtility.TOLERANCE before any file name is compared.
            if ( MathUtility.IsEqualReal(W, other.W, MathUtility.TOLERANCE) == false ||
                 MathUtility.IsEqualReal(H, other.H, MathUtility.TOLERANCE) == false ||
                 MathUtility.IsEqualReal(D, other.D, MathUtility.TOLERANCE) == false ||
                 MathUtility.IsEqualReal(E, other.E, MathUtility.TOLERANCE) == false)
                return false;

            // Two empty names count as equal, one empty and one set do not, and two set names are
            // compared ignoring case, so "Front" equals "FRONT".
            Func<string, string, bool> fnExists = (val1, val2) =>
            {
                if (string.IsNullOrEmpty(val1) == false || string.IsNullOrEmpty(val2) == false)
                    return !(string.IsNullOrEmpty(val1) || string.IsNullOrEmpty(val2)) && (string.Compare(val1, val2, true) == 0);
                else
                    return true;
            };

            if (!fnExists(FrontFile, other.FrontFile))
                return false;
            if (!fnExists(TopFile, other.TopFile))
                return false;
            if (!fnExists(LeftFile, other.LeftFile))
                return false;
            if (!fnExists(RightFile, other.RightFile))
                return false;
            return true;
        }
    }


}
