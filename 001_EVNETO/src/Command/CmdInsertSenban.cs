/*
 * Places wire-number symbols on wires the user picks, using settings entered once in the
 * wire-number form. OnCommand prepares the page, creates TemporaryOSMODE with 0 and a UCS reset,
 * and then runs InternalExecuteCommand. InternalExecuteCommand raises the start number to at least
 * one above the page's highest existing number and shows the form. For each accepted horizontal or
 * vertical wire without a number, it inserts the symbol, marks it primary on the wire, refreshes
 * that wire's info and counts the number up when the form asks. Tracked changes are then passed to
 * ConnectedPageUpdater.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Command.Helper;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.Common;
using ExecMode = EVNETO.GUI.FormSenban.ExecMode;
using SenbanFormInfo = EVNETO.GUI.FormSenban.SenbanFormInfo;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using IJEApp = EVNETO.Common.IJEApp;
using Exception = System.Exception;

namespace EVNETO.Command {
    /// <summary>
    /// 線番を配置
    /// </summary>
    public class CmdInsertSenban : CmdSenbanBase {

        #region オーバーライドメソッド
        [CommandMethod("IJE", "InsertSenban", CommandFlags.Modal)]
        public override void OnCommand() {

            TemporaryOSMODE osmodeReseter = null;
            UCSReseter ucsReseter = null;
            try {

                // Both the PageCommand and CmdSenbanBase initialisations must succeed before
                // anything is changed; the resetters are created only after that, and finally
                // disposes whichever exist.
                if (!base.Init()) return;

                if (!Initialize()) return;
                osmodeReseter = new TemporaryOSMODE(0);
                ucsReseter = new UCSReseter(this.doc.Editor);
                var wireSymbolTracker = WatariSymbolTracker.GetTracker(doc, _pageInfo);

                InternalExecuteCommand();

                var modified = wireSymbolTracker.Evaluate();
                if (modified != null) {
                    IJEApp.SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                    // Here the tracked changes go to ConnectedPageUpdater as its third argument,
                    // with null as the second.
                    ConnectedPageUpdater.ExecuteCommand(doc, null, modified);
                }

            } catch (Exception ex) {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("線番配置", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "線番配置", ex.Message);
            } finally {

                if (ucsReseter != null) ucsReseter.Dispose();
                if (osmodeReseter != null) osmodeReseter.Dispose();

                OnExit();
            }
        }
        #endregion オーバーライドメソッド

        #region プライベートメソッド
        /// <summary>
        /// コマンドの実行
        /// </summary>
        private void InternalExecuteCommand() {
            var pageNodeId = _pageInfo.Id.Id;

            // The start number is never below the next free number; e.g. a highest existing number
            // of 41 and a style start of 10 give 42, while a style start of 50 stays 50.
            var startNumber = GetCurrentMaxLineNumber() + 1;
            if (_pageInfo.StyleLineNumber.StartNumber < startNumber) {
                _pageInfo.StyleLineNumber.StartNumber = startNumber;
            }

            var data = new SenbanFormInfo() {

                //線番設定 新規書き込みの際は開始番号に設定
                Style = _pageInfo.StyleLineNumber,
                //配線仕様は標準で作成
                WireDef = WireDefinition.GetDefault(),
                Color = DwgInfoUtils.ColorByLayer.ColorValue.ToArgb(),
                //線色 ByLayerで作成
                ColorName = "ByLayer",
                //表示非表示 各項目を表示で作成
                AryInvisible = new List<bool> { true, true, true, true, true },
                IsKakutei = false,
            };

            // A null result means the form was not confirmed, and the command ends without placing
            // anything.
            var formInfo = FromSenbanShow(data, _pageInfo, ExecMode.Create);
            if (formInfo == null) {
                OnExit();
                return;
            }

            // 更新対象判別用 更新対象のセグメントを線番ごとに取得しておく。
            IEnumerable<TypedValue> filterValues = null;
            CurrentPageTransaction.ReadThrowOnError((tran, db0, pageId) => {
                filterValues = EVNETO.Common.Utility.DwgInfoUtils.GetLockLayersFilterString(db0);
                return true;
            });

            var wireInfoUpdater = new WireInfoUpdater(_pageInfo, filterValues);

            // The UCS is read once before the loop and reused for every placement.
            var cs = ed.CurrentUserCoordinateSystem;

            while (true) {

                // Cancel ends the loop; any other non-OK status or a null selectedSegment prompts
                // again.
                var nRes = GetSelectedSegment();
                if (nRes.IsCancel()) {
                    break;
                }

                if (nRes != PromptStatus.OK) {
                    continue;
                }

                if (selectedSegment == null) continue;

                //線番設定済みの線の場合は中断
                WireNoSymbol presetWireNo = null;
                // Wires that already carry a wire-number symbol are refused, so this command never
                // adds a second one.
                CurrentPageTransaction.ReadThrowOnError((tr, db0, pageId) => {
                    presetWireNo = selectedSegment.GetWireNoSymbol(tr, db0);
                    return true;
                });
                if (presetWireNo != null) {
                    ed.WriteMessage("線番が設定していない配線を選択して下さい。");
                    continue;
                }

                // 斜め配線か
                if (selectedSegment.IsOblique()) {
                    ed.WriteMessage("水平または垂直の配線を選択して下さい。");
                    continue;
                }
                
                // カレントの図面へ線番を配置
                IJEApp.SystemManager.Instance.LOGGER.Info("セグメント選択 → カレント図面線番配置処理開始");
                //カレント図面のトランザクション状態
                var ret = CurrentPageTransaction.Execute((tran, database, pageId) => {

                    IJEApp.SystemManager.Instance.LOGGER.InfoFormat("カレント図面線番付与: pageNodeId={0}", pageId);

                    // The symbol is inserted at pickPoint using the form settings and cs, then
                    // linked to the wire, marked as its primary number and saved in the same
                    // transaction.
                    var ws = InsertWireNo(tran, database, formInfo, cs, pickPoint, selectedSegment);

                    //セグメントに線番設定
                    selectedSegment.SetWireNoSymbol(tran, database, ws);
                    selectedSegment.IsWireNoPrimary = true;
                    selectedSegment.AppSave(tran, database);
                    return true;
                });

                // A failed transaction stops the whole loop rather than skipping just this wire.
                if (!ret) {
                    IJEApp.SystemManager.Instance.LOGGER.FatalFormat("カレント図面線番付与エラー、処理中断: pageNodeId={0}", pageNodeId);
                    System.Windows.Forms.MessageBox.Show("線番付与エラー、処理を中断します");
                    break;
                }

                //線情報の更新
                String resLog = null;
                // Only the numbered wire's handle is updated, and any message returned in resLog
                // is not checked.
                wireInfoUpdater.ExecuteUpdate(doc, new[] { selectedSegment.Handle }, ref resLog);

                //次番
                if (formInfo.IsCountup) {
                    formInfo.Style.StartNumber++;
                }
            }
        }

        #endregion プライベートメソッド
    }
}
