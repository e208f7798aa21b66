/*
 * Moves a device symbol by the preview transform without touching any wiring, returning false only
 * when saving the moved symbol fails.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common.IJEApp;
using EVNETO.PageObject;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 機器シンボル(PO_DEVICE_SYMBOL)の移動処理を、MoveCommand から分離したエグゼキュータ。
    /// </summary>
    public class DeviceSymbolMoveExecutor : MoveExecutor
    {
        /// <summary>移動対象の機器シンボル。</summary>
        public DeviceSymbolMoveExecutor(DeviceSymbol symbol, SegmentTrimTool trimer)
            : base(trimer)
        {
            this.symbol = symbol;
        }

        public override bool Execute(Transaction tr, Database db, Editor ed)
        {
            SystemManager.Instance.LOGGER.Info("Start");

            // The displacement is the transformed position minus the current one; with position
            // (2,3,0) and a preview translation of (4,0,0), the symbol moves by (4,0,0).
            DeviceSymbol deviceSymbol = symbol as DeviceSymbol;

            // 移動した点を算出
            Point3d movePt = deviceSymbol.GetPosition().TransformBy(PreviewMatrix);
            // 移動
            deviceSymbol.Move(tr, db, movePt-deviceSymbol.GetPosition());

            // 保存されているか確認
            if (!deviceSymbol.AppSave(tr, db))
            {
                // A failed save is reported as false after the move call has already run.
                SystemManager.Instance.LOGGER.Info("End false");
                return false;
            }

            SystemManager.Instance.LOGGER.Info("End true");
            return true;
        }
    }
}
