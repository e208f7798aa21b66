/*
 * Page separators are infinite construction lines on the Separate layer, created as either
 * horizontal or vertical. SeparatedArea turns a set of their records into a grid that maps a point
 * to column and row indices. CreateSeparator builds the line through a chosen point, adds it to
 * the drawing, then saves and reloads it so that BasePoint and SecondPoint mirror the line. The
 * static SetPosition fixes the convention that SeparatedArea relies on to split records into its
 * two lists: vertical lines pass through (x, 0) and horizontal ones through (0, y).
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using System;
using System.Linq;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;

namespace EVNETO.PageObject
{
    public class SeparatedArea
    {
        public SeparatedArea(System.Collections.Generic.IEnumerable<SeparatorRecord> records)
        {
            // Records whose base Y is zero are vertical lines, sorted left to right by X; records
            // whose base X is zero are horizontal, sorted by Y. A record based at the origin lands
            // in both lists.
            _verticalRecords = records.Where(a => Common.Utility.MathUtility.IsEqualRealPoint(a.BasePointY, 0.0)).OrderBy(a => a.BasePointX).ToList();
            _horizontalRecords = records.Where(a => Common.Utility.MathUtility.IsEqualRealPoint(a.BasePointX, 0.0)).OrderBy(a => a.BasePointY).ToList();
        }

        public Point3d GetAreaPos(Point3d pt)
        {
            // Starting at the count means a point past every separator gets the last index.
            var x = _verticalRecords.Count;
            var y = _horizontalRecords.Count;
            // The area number is the index of the first separator strictly greater than the
            // coordinate. With vertical lines at X 10 and 20, X 5 gives 0, X 15 gives 1 and X 25
            // gives 2, and X exactly 10 gives 1.
            for (var i = 0; i < _verticalRecords.Count; i++)
            {
                if (pt.X < _verticalRecords[i].BasePointX)
                {
                    x = i;
                    break;
                }
            }
            for (var i = 0; i < _horizontalRecords.Count; i++)
            {
                if (pt.Y < _horizontalRecords[i].BasePointY)
                {
                    y = i;
                    break;
                }
            }
            // X is the column index and Y the row index, not drawing coordinates; Z is always 0.
            return new Point3d(x, y, 0);
        }

        private System.Collections.Generic.List<SeparatorRecord> _verticalRecords;
        private System.Collections.Generic.List<SeparatorRecord> _horizontalRecords;
    }

    public class Separator : Common.Symbol.Symbol
    {
        public static Common.Symbol.Symbol CreateSeparator(Transaction tran, Database db, Point3d pt, bool isHorizontal)
        {
            var xline = new Xline();
            SetPosition(xline, pt, isHorizontal);
            DwgInfoUtils.AddDatabaseEntity(tran, db, xline);
            Separator s = new Separator(xline.ObjectId);
            s.Layer = "Separate";
            s.AppSave(tran, db);
            s.AppLoad(tran, db);
            return s;
        }

        public static void SetPosition(Xline xline, Point3d pt, bool isHorizontal)
        {
            if (isHorizontal)
            {
                xline.BasePoint = new Point3d(0, pt.Y, 0);
                xline.SecondPoint = new Point3d(1, pt.Y, 0);
            }
            else
            {
                xline.BasePoint = new Point3d(pt.X, 0, 0);
                xline.SecondPoint = new Point3d(pt.X, 1, 0);
            }
        }

        public static void ClearSeparateLayer(Transaction tran, Editor editor)
        {
            var filterList = new[]
            {
                new TypedValue((int)DxfCode.LayerName, "Separate")
            };
            var filter = new SelectionFilter(filterList);
            var ret = editor.SelectAll(filter);
            // With any status other than OK, nothing is erased.
            if (ret.Status == PromptStatus.OK)
            {
                foreach (var objId in ret.Value.GetObjectIds())
                {
                    var entity = tran.GetObject(objId, OpenMode.ForRead) as Entity;
                    if (entity != null)
                    {
                        // Erase needs write access, so the entity opened for read is upgraded
                        // first.
                        entity.UpgradeOpen();
                        entity.Erase();
                    }
                }
            }
        }

        public Separator()
        {
        }

        public Separator(ObjectId objId) : base(objId)
        {
        }

        public Separator(String handle) : base(handle)
        {
        }

        public Point3d BasePoint { get; private set; }

        public Point3d SecondPoint { get; private set; }

        public bool IsHorizontal
        {
            get
            {
                // A horizontal line from SetPosition has direction (1, 0, 0), so the Y difference
                // is zero. A vertical one has direction (0, 1, 0) and gives false.
                return Common.Utility.MathUtility.IsEqualRealVector((SecondPoint - BasePoint).Y, 0.0);
            }
        }

        public override bool AppSave(Transaction tran, Database db)
        {
            // The version is set before the base save, so the stored version is one that AppLoad
            // accepts.
            CurrentVersion = "2016020401";

            return base.AppSave(tran, db);
        }

        public override bool AppLoad(Transaction tran, Database db)
        {
            DBObject dbObj = GetDBObject(tran, db);
            if (!InternalAppLoad(dbObj, GetType().Name))
            {
                return false;
            }

            switch(GetVersion(dbObj))
            {
                // An empty version is read the same way as the current one; any other value is
                // logged and rejected.
                case "":
                case "2016020401":
                    var xline = dbObj as Xline;
                    if (xline == null)
                    {
                        return false;
                    }
                    BasePoint = xline.BasePoint;
                    SecondPoint = xline.SecondPoint;
                    break;
                default:
                    SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", GetVersion(dbObj));
                    return false;
            }

            return true;
        }

        public bool SetPosition(Transaction tran, Database db, Point3d pt, bool isHorizontal)
        {
            var xline = GetDBObject(tran, db, OpenMode.ForRead) as Xline;
            if (xline==null)
            {
                return false;
            }
            // Write access is taken only for the move and then dropped, so the line is left open
            // for read as it was fetched.
            xline.UpgradeOpen();
            SetPosition(xline, pt, isHorizontal);
            xline.DowngradeOpen();
            return true;
        }
    }
}
