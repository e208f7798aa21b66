/*
 * Temporary block marker for a selected point on a line, with no data of its own. CreateSymbol
 * inserts the block from a template DWG on the Temporary layer, then saves and reloads it so that
 * Position is read from the block reference.
 */
using System;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.Common.IJEApp;
using Symbol = EVNETO.Common.Symbol.Symbol;

namespace EVNETO.PageObject
{
    class LineSelectionPointSymbol : TemporarySymbol
    {
        public static LineSelectionPointSymbol CreateSymbol(Transaction tran, Database db, Matrix3d cs, Point3d pos)
        {
            SystemManager.Instance.LOGGER.Info("LineSelectionPointSymbol生成処理開始");
            LineSelectionPointSymbol s = CreateBlockSymbolFromDwg(tran, db, cs, pos, "DWG\\LineSelectionPoint.dwg",
                                                               a => new LineSelectionPointSymbol(a)) as LineSelectionPointSymbol;
            if (s != null)
            {
                s.AppSave(tran, db);
                s.AppLoad(tran, db);
            }
            // s is null here when creation failed; the handle is logged only when s exists, and
            // null is returned otherwise.
            SystemManager.Instance.LOGGER.InfoFormat("LineSelectionPointSymbol生成処理終了 : handle={0}", s != null ? (object)s.Handle : null);
            return s;
        }

        public LineSelectionPointSymbol()
        {
        }

        public LineSelectionPointSymbol(ObjectId objId) : base(objId)
        {
        }

        public LineSelectionPointSymbol(String handle) : base(handle)
        {
        }

        public override bool AppSave(Transaction tran, Database db)
        {
            return InternalAppSave(tran, db, CreateXData());
        }

        protected override ResultBuffer CreateXData()
        {
            ResultBuffer rb = base.CreateXData();
            // A fixed 0 fills the slot after the application name, giving the same two-entry XData
            // shape that ConnectionPointSymbol uses for its direction.
            XDataUtility.Add(rb, DxfCode.ExtendedDataInteger32, 0);
            return rb;
        }

        public override bool AppLoad(Transaction tran, Database db)
        {
            return InternalAppLoad(tran, db);
        }

        /// <summary>
        /// Every entry, including the stored 0, is accepted without being read, so loading depends
        /// only on the version and block-reference checks in InternalAppLoad.
        /// </summary>
        protected override bool ParseXData(string appName, int index, TypedValue value)
        {
            return true;
        }
    }
}
