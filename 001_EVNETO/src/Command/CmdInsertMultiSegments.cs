/*
 * Runs the multi-wire drawing command on an IJE page. After the FormMultiSegments dialog returns
 * OK, the command reads the wire count, start direction and spacing from the user ini file, in the
 * section named after the form. It maps these values into a SegmentDrawConfig and hands it to
 * SegmentDrawer while the UCS is held by a UCSReseter. An incomplete draw is rolled back with a
 * queued UNDO. A complete one has its WatariSymbolTracker evaluated so that connected pages can be
 * updated.
 */
using System;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.EditorInput;

using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using Message = EVNETO.Common.Interaction.Message;
using System.Windows.Forms;
using EVNETO.GUI;
using EVNETO.Common.Ini;
using Exception = System.Exception;

namespace EVNETO.Command
{
    /// <summary>配線（複数）コマンドクラス</summary>
    public class CmdInsertMultiSegments : PageCommand
    {
        /// <summary>
        /// Adds no checks of its own, so the result is exactly that of the base Init.
        /// </summary>
        protected override bool Init()
        {
            if (!base.Init())
            {
                return false;
            }
            return true;
        }

        [CommandMethod("IJE", "InsertMultiSegments", CommandFlags.Modal)]
        public override void OnCommand()
        {
            try
            {
                // IJE図面内で実行
                // 図面の初期化
                if (!Init())
                {
                    return;
                }

                FormMultiSegments gui = new FormMultiSegments();
                // Any result other than OK ends the command with nothing drawn. Exit still runs
                // through the finally block.
                var ret = gui.ShowDialog();
                if (ret != DialogResult.OK)
                {
                    return;
                }

                // The tracker is taken before drawing and is evaluated only after a completed
                // draw.
                Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // 多重配線時には回路情報が更新されないため、更新対象に追加する
                WatariSymbolTracker tracker = WatariSymbolTracker.GetTracker(doc, _pageInfo);


                IniFile iniFile = new IniFile(IniFile.FileKind.User);
                // The defaults apply when the keys are missing: spacing "5.0", start index 0
                // (horizontal) and count 3.
                string numSpan = iniFile.GetValue(gui.Name, "numSpan", "5.0");
                int gBoxStart = iniFile.GetValue(gui.Name, "gBoxStart", 0);
                int gBoxCount = iniFile.GetValue(gui.Name, "gBoxCount", 3);

                SegmentDrawConfig config = new SegmentDrawConfig();


                // 本数
                config.NumSegments = this.GetCountNum(gBoxCount);
                // 描画開始方向
                config.MultiSegmentStartFlg = this.GetStartFlg(gBoxStart);
                // 同じ間隔
                config.HorizontalInterval = decimal.Parse(numSpan);
                // The same spacing is used in both directions. decimal.Parse throws on a
                // non-numeric value, and that exception is caught below and reported as an error.
                config.VerticalInterval = decimal.Parse(numSpan);


                bool bIsComplete = false;
                // The UCSReseter is disposed when the drawing block ends, including when Draw
                // throws.
                using (new UCSReseter(doc.Editor))
                {
                    // セグメント描画クラス
                    SegmentDrawer drawer = new SegmentDrawer(this._pageInfo);
                    drawer.Init();
                    bIsComplete = drawer.Draw(config);
                }

                // エスケープなどでキャンセルされた場合、UndoストッククリアとUndoを実行する
                if (!bIsComplete)
                {
                    SystemManager.Instance.LOGGER.Warn("処理キャンセル、ロールバック実行");
                    // The string is queued to the command line, so the single undo runs after this
                    // command has finished.
                    doc.SendStringToExecute(".UNDO 1 ", true, false, false);
                    return;
                }

                // 多重配線時には回路情報が更新されないため、更新対象に追加する
                var connectedHandles = tracker.Evaluate();
                // A null result means no connected page needs updating.
                if (connectedHandles != null)
                {
                    SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                    ConnectedPageUpdater.ExecuteCommand(doc, connectedHandles);
                }
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Fatal("配線（複数）", e);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "配線（複数）", e.Message);
            }
            finally
            {
                this.Exit();
            }
        }

        /// <summary>
        /// 本数取得
        /// </summary>
        /// <returns></returns>
        private int GetCountNum(int eCount)
        {
            // Maps the stored count index to a wire count. Only 2, 3 and 4 are accepted; any other
            // value throws, and OnCommand reports it as an error.
            int ret = 0;
            switch (eCount)
            {
                case 2:
                    ret = 2;
                    break;
                case 3:
                    ret = 3;
                    break;
                case 4:
                    ret = 4;
                    break;
                default:
                    throw new NotImplementedException(string.Format("未対応のCountNumです。[{0}]", eCount));
            }
            return ret;
        }

        private MultiSegmentsStartFlg GetStartFlg(int eFlg)
        {
            // Index 0 maps to Horizontal, 1 to Vertical, 2 to Symbol and 3 to Wire. Any other
            // value throws before drawing starts.
            MultiSegmentsStartFlg ret = MultiSegmentsStartFlg.Horizontal;
            switch (eFlg)
            {
                case 0:
                    ret = MultiSegmentsStartFlg.Horizontal;
                    break;
                case 1:
                    ret = MultiSegmentsStartFlg.Vertical;
                    break;
                case 2:
                    ret = MultiSegmentsStartFlg.Symbol;
                    break;
                case 3:
                    ret = MultiSegmentsStartFlg.Wire;
                    break;
                default:
                    throw new NotImplementedException(string.Format("未対応のStartFlgです。[{0}]", eFlg));
            }
            return ret;
        }
    }
}
