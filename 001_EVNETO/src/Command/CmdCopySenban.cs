/*
 * Copies an existing wire number onto another segment as a placed clone symbol, one copy per round
 * until the user cancels. Each round picks a source symbol, which is either an original or a clone
 * resolved to its original. It then takes a horizontal or vertical segment that carries that same
 * symbol and shows the wire number form in copy mode. One write transaction then creates and
 * positions the clone, copies its attributes back to the source and refreshes the matching clones
 * in the open drawing. selectedSegment, pickPoint and ed are inherited fields that these methods
 * share.
 */
using System;
using System.Linq;
using IJEApp = EVNETO.Common.IJEApp;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.DatabaseServices;
using EVNETO.Common;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.Command.Helper;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using Exception = System.Exception;

namespace EVNETO.Command
{
    public class CmdCopySenban : CmdSenbanBase
    {
        /// <summary>
        /// Returns false with no symbol only when selection is cancelled; every other path returns
        /// true, leaving srcSymbol null when nothing usable was picked so that the caller prompts
        /// again.
        /// </summary>
        private bool GetSourceSymbol(Editor editor, out WireNoSymbol srcSymbol)
        {
            var selector = new UsePickOrPromptSelector(editor)
            {
                MessageForAdding = "\n線番の選択:"
            };
            var resSet = selector.GetSelection();
            if (resSet == null)
            {
                srcSymbol = null;
                return false;
            }
            if (resSet.Count == 0)
            {
                srcSymbol = null;
                return true;
            }

            WireNoSymbol resultSymbol = null;
            CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
            {
                // 選択オブジェクトのロック画層チェック
                var objIds = DwgInfoUtils.GetLockLayerObjectIDs(tran, resSet.GetObjectIds());
                // If the lock-layer filter leaves nothing, the result stays null and the first
                // selected handle is logged; resSet is non-empty here, so index zero exists.
                if (objIds.Count() < 1)
                {
                    IJEApp.SystemManager.Instance.LOGGER.WarnFormat("選択したオブジェクトが取得できない（ロック画層？） : handle={0}", resSet.GetObjectIds()[0].Handle);
                    return true;
                }

                // 線番シンボル取得
                ObjectId objId = objIds[0];
                var wireNoSymbol = new WireNoSymbol(objId);

                // オリジナル線番シンボルの場合
                if (wireNoSymbol.AppLoad(tran, db))
                {
                    IJEApp.SystemManager.Instance.LOGGER.InfoFormat("コピー元線番シンボル取得 : handle={0}", wireNoSymbol.Handle);
                    resultSymbol = wireNoSymbol;
                }

                // 差し込み線番シンボルの場合
                else if (new WireNoCloneSymbol(objId) is var cloneSym && cloneSym.AppLoad(tran, db))
                {
                    var wnSym = cloneSym.GetSourceWireNoSymbol(tran, db);
                    if (wnSym != null)
                    {
                        IJEApp.SystemManager.Instance.LOGGER.InfoFormat("コピー元線番シンボル取得 : handle={0}", wireNoSymbol.Handle);
                        resultSymbol = wnSym;
                    }
                }
                if (resultSymbol == null)
                {
                    IJEApp.SystemManager.Instance.LOGGER.Info("コピー元線番シンボル取得失敗");
                }
                return true;
            });
              
            srcSymbol = resultSymbol;
            return true;
        }

        /// <summary>
        /// Returns false on cancel or any other non-OK prompt status, which ends the command. A
        /// rejected segment is reset to null and returns true so that the caller prompts again. A
        /// segment is accepted only when it carries a wire number symbol with the source's handle
        /// and is not oblique.
        /// </summary>
        private bool GetSegmentCopyTo(WireNoSymbol srcSymbol)
        {
            var selRes = GetSelectedSegment();
            if (Misc.IsCancel(selRes))
            {
                return false;
            }

            if (selRes != PromptStatus.OK)
            {
                return false;
            }
            if (selectedSegment == null)
            {
                return true;
            }
            WireNoSymbol wireNo = null;
            CurrentPageTransaction.ReadThrowOnError((tran, db0, pageId) => { 
                wireNo = selectedSegment.GetWireNoSymbol(tran, db0);
                return true;
            });
            if (wireNo == null)
            {
                selectedSegment = null;
                ed.WriteMessage("線番が設定されている配線を選択して下さい。");
                return true;
            }
            if (wireNo.Handle != srcSymbol.Handle)
            {
                selectedSegment = null;
                ed.WriteMessage("コピー元と同一の線番が設定されている配線を選択して下さい。");
                return true;
            }
            if (selectedSegment.IsOblique())
            {
                selectedSegment = null;
                ed.WriteMessage("水平または垂直の配線を選択して下さい。");
                return true;
            }
            return true;
        }

        /// <summary>
        /// The position comes from the form's style, the segment and the pick point. After the
        /// clone is saved, its attributes are copied onto the source and the source is saved. Then
        /// each clone in the open drawing that refers to the source handle gets its number
        /// replaced, keeping them in step. Always returns true.
        /// </summary>
        private bool CopyWireNo(Transaction tran0, Database db0, Matrix3d cs, WireNoSymbol srcWireNo, GUI.FormSenban.SenbanFormInfo formInfo)
        {
            IJEApp.SystemManager.Instance.LOGGER.Info("線番コピー配置実行");

            // 配置位置の取得
            Point3d pos = MoveExecutor.GetWireNoMovePosition(formInfo.Style, selectedSegment, pickPoint);

            // 差し込み線番シンボルの作成
            WireNoCloneSymbol wnClone = WireNoCloneSymbol.CreateCloneSymbol(
                tran0, db0, cs,
                srcWireNo, selectedSegment, formInfo.Style);

            wnClone.SetPosition(tran0, db0, pos);
            wnClone.AppSave(tran0, db0);

            srcWireNo.CopyAttributesFrom(wnClone);

            // 開いている作図画面の線番シンボル属性の更新
            srcWireNo.AppSave(tran0, db0);

            // 開いている作図画面の差し込み線番シンボルの線番の更新
            var cloneSymsInOpenDoc = WireNoUtils.SelectCloneSymbols(tran0, db0, ed, srcWireNo.Handle, null);
            if (cloneSymsInOpenDoc != null && cloneSymsInOpenDoc.Any())
            {
                var res = WireNoUtils.ReplaceWireNoForClones(tran0, db0, srcWireNo, cloneSymsInOpenDoc);
            }
            return true;
        }

        [CommandMethod("IJE", "CopySenban", CommandFlags.UsePickSet)]
        public override void OnCommand()
        {
            try
            {
                if (!Init())
                    return;

                if (!Initialize()) return;

                var editor = doc.Editor;
                var filterLockLayer = DwgInfoUtils.GetLockLayersFilterString(db);
                // Each pass copies one wire number; the loop ends only through the returns below
                // or through an exception.
                while (true)
                {
                    WireNoSymbol wireNo = null;
                    bool cont;
                    // Repeats while the picker returns true without a symbol; a false return
                    // leaves wireNo null and ends the command.
                    do
                    {
                        cont = GetSourceSymbol(editor, out wireNo);
                    }
                    while (cont && wireNo == null);
                    if (wireNo == null)
                    {
                        IJEApp.SystemManager.Instance.LOGGER.InfoFormat("線番コピーコマンド処理中断");
                        return;
                    }

                    var style = wireNo.GetStyle();
                    bool contSegment;
                    do
                    {
                        contSegment = GetSegmentCopyTo(wireNo);
                    }
                    while (contSegment && selectedSegment == null);
                    if (selectedSegment == null)
                    {
                        IJEApp.SystemManager.Instance.LOGGER.InfoFormat("線番コピーコマンド処理中断");
                        return;
                    }

                    // 線番文字列の取得
                    style.StartNumber = wireNo.Number;

                    // 線番書式
                    var frmInfo = FormInfoOf(wireNo, style);
                    var formInfo = FromSenbanShow(frmInfo, _pageInfo, GUI.FormSenban.ExecMode.Copy);
                    // A null form result ends the command without copying.
                    if (formInfo == null)
                    {
                        return;
                    }
                    // The copy runs in a write transaction on the current page and uses the
                    // editor's current user coordinate system for the clone.
                    CurrentPageTransaction.ExecuteThrowOnError((tran0, db0, pageId) =>
                    {
                        CopyWireNo(tran0, db0, editor.CurrentUserCoordinateSystem, wireNo, formInfo);
                        return true;
                    });
                }
            }
            catch (Exception exc)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("線番コピー", exc);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}",
                    new string[] { "線番コピー", exc.Message });
            }
            finally
            {
                // Runs after every return and after a caught exception.
                OnExit();
            }
        }
    }
}
