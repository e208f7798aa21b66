/*
 * Draws one wire through SegmentDrawer with a fixed single-segment configuration, undoes one step
 * if drawing does not succeed, and otherwise passes any change found by the page's symbol tracker
 * to ConnectedPageUpdater.
 */
using System;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Runtime;
using EVNETO.Command.Helper;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.Common;
using EVNETO.Common.Page;
using AcApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;
using IJEApp = EVNETO.Common.IJEApp;
using Exception = System.Exception;

namespace EVNETO.Command {

    /// <summary>
    /// 配線を行うコマンド
    /// </summary>
    public class CmdInsertSegment : PageCommand {

        #region オーバーライドメソッド
        /// <summary>
        /// Adds nothing to the base initialisation; a false from base.Init stops the command.
        /// </summary>
        protected override bool Init() {
            if (!base.Init()) return false;

            return true;
        }

        [CommandMethod("IJE", "InsertSegment", CommandFlags.Modal)]
        public override void OnCommand() {

            try {

                if(!Init()) return;

                var doc = AcApplication.DocumentManager.MdiActiveDocument;

                // The tracker is created before drawing, so its Evaluate after the draw decides
                // whether connected pages need updating.
                var wireSymbolTracker = WatariSymbolTracker.GetTracker(doc, _pageInfo);

                var config = new SegmentDrawConfig();

                // With a single segment, the horizontal start flag and zero intervals describe one
                // wire with no spacing between wires.
                config.NumSegments = 1;
                config.MultiSegmentStartFlg = MultiSegmentsStartFlg.Horizontal;
                config.HorizontalInterval = 0;
                config.VerticalInterval = 0;

                var res = false;
                // The UCS reset covers only the drawing step.
                using (new UCSReseter(doc.Editor)) {
                    var drawer = new SegmentDrawer(_pageInfo);
                    drawer.Init();
                    res = drawer.Draw(config);
                }

                // A false from Draw is logged as a cancel and one undo step is queued, and the
                // tracker check is skipped.
                if (!res) {
                    IJEApp.SystemManager.Instance.LOGGER.Warn("処理キャンセル、ロールバック実行");
                    doc.SendStringToExecute(".UNDO 1 ", true, false, false);
                    return;
                }

                var modified = wireSymbolTracker.Evaluate();
                if (modified != null) {
                    IJEApp.SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                    ConnectedPageUpdater.ExecuteCommand(doc, modified, null);
                }
                
            } catch (Exception ex) {
                // Exceptions are logged and reported, and finally calls Exit in every case.
                IJEApp.SystemManager.Instance.LOGGER.Fatal("配線", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "配線", ex.Message);
            } finally {
                Exit();
            }
        }
        #endregion オーバーライドメソッド
    }
}
