/*
 * Temporary block marker for a connection point that also records a direction. CreateSymbol
 * inserts the block from a template DWG, sets the direction, then saves and reloads the symbol.
 * The direction is kept in XData as a 32-bit integer placed after the application name that
 * TemporarySymbol writes. ParseXData reads it back by its position in that list.
 */
using System;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.Common.IJEApp;
using Symbol = EVNETO.Common.Symbol.Symbol;

namespace EVNETO.PageObject
{
    class ConnectionPointSymbol : TemporarySymbol
    {
        public Direction PointDirection { get; private set; }

        public static ConnectionPointSymbol CreateSymbol(Transaction tran, Database db, Matrix3d cs, Point3d pos, Direction direction)
        {
            SystemManager.Instance.LOGGER.Info("ConnectionPointSymbol生成処理開始");
            ConnectionPointSymbol s = CreateBlockSymbolFromDwg(tran, db, cs, pos, "DWG\\ConnectionPoint.dwg",
                                                               a => new ConnectionPointSymbol(a)) as ConnectionPointSymbol;
            if (s != null)
            {
                // Set before AppSave so that CreateXData writes this direction and not the
                // default; the AppLoad that follows caches the block position.
                s.PointDirection = direction;
                s.AppSave(tran, db);
                s.AppLoad(tran, db);
            }
            // s is null here when creation failed; the handle is logged only when s exists, and
            // null is returned otherwise.
            SystemManager.Instance.LOGGER.InfoFormat("ConnectionPointSymbol生成処理終了 : handle={0}", s != null ? (object)s.Handle : null);
            return s;
        }

        public ConnectionPointSymbol()
        {
        }

        public ConnectionPointSymbol(ObjectId objId) : base(objId)
        {
        }

        public ConnectionPointSymbol(String handle) : base(handle)
        {
        }

        public override bool AppSave(Transaction tran, Database db)
        {
            return InternalAppSave(tran, db, CreateXData());
        }

        protected override ResultBuffer CreateXData()
        {
            ResultBuffer rb = base.CreateXData();
            // This is the second entry, index 1, after the application name added by the base; the
            // enum is stored as its integer value.
            XDataUtility.Add(rb, DxfCode.ExtendedDataInteger32, (int)PointDirection);
            return rb;
        }

        public override bool AppLoad(Transaction tran, Database db)
        {
            return InternalAppLoad(tran, db);
        }

        protected override bool ParseXData(string appName, int index, TypedValue value)
        {
            // Index 0 is the application name and is skipped, and only index 1 is read. Later
            // entries are accepted and ignored, because true is returned for every index.
            if (index == 0)
            {
                // アプリケーション名
            }
            else if (index==1)
            {
                PointDirection = (Direction)value.Value;
            }
            return true;
        }
    }
}
