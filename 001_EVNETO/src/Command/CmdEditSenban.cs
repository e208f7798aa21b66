/*
 * Runs an interactive loop that lets the user pick a wire segment or an existing wire-number
 * symbol, then adds, rebuilds or re-attributes that wire number. OnCommand takes a
 * WatariSymbolTracker snapshot before the loop and, once the loop ends, passes the pages it
 * reports as changed to ConnectedPageUpdater. In the loop, a straight segment that has a wire
 * number goes to EditSenban, one without a wire number goes to InsertSenban, and a picked symbol
 * or copy symbol goes to EditAttributesOnly. Each of these shows the form first and then builds a
 * fresh symbol with InsertWireNo inside a page transaction. They all read the pickPoint and
 * selectedSegment fields, so a selection has to come first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.DXF.Rendering;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using ExecMode = EVNETO.GUI.FormSenban.ExecMode;
using SenbanFormInfo = EVNETO.GUI.FormSenban.SenbanFormInfo;
using EVNETO.ProjectObject;
using EVNETO.PageObject;
using Exception = System.Exception;

namespace EVNETO.Command;

/// <summary>
/// 線番編集コマンド
/// </summary>
public class CmdEditSenban : CmdSenbanBase
{
    #region コマンド起動

    /// <summary>
    /// 線番編集コマンド実行
    /// </summary>
    [CommandMethod("EVNETO", "EditSenban", CommandFlags.Modal)]
    public override void OnCommand()
    {
        try
        {
            // Init and Initialize must both succeed. A false result from either ends the command
            // without a message, and OnExit in finally still runs.
            if (!Init()) { return; }
            if (!Initialize()) { return; }

            // 記号トラッカー
            WatariSymbolTracker tracker = WatariSymbolTracker.GetTracker(doc, _pageInfo);

            // コマンド実行
            InternalExecuteCommand();

            // 記号トラッカー監視
            IEnumerable<string> modifiedPages = tracker.Evaluate();
            // The tracker was created before any edit, so Evaluate compares against that earlier
            // state. A null result means no tracked page needs updating; otherwise the changed
            // pages go to ConnectedPageUpdater as its third argument.
            if (modifiedPages != null)
            {
                SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                ConnectedPageUpdater.ExecuteCommand(doc, null, modifiedPages);
            }
        }
        catch (Exception ex)
        {
            // 異常発生時の処理
            SystemManager.Instance.LOGGER.Fatal("線番編集", ex);
            // Any exception from the loop or its transactions is logged and shown with its
            // message, and the command ends.
            Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "線番編集", ex.Message);
            return;
        }
        finally
        {
            OnExit();
        }
    }

    /// <summary>
    /// 線番編集コマンド実行
    /// </summary>
    private void InternalExecuteCommand()
    {
        // The current UCS matrix is read once and passed to every form-and-insert step, so all
        // symbols placed during this run share the same coordinate system.
        Matrix3d cs = ed.CurrentUserCoordinateSystem;

        // The helpers return true to stop and false to go round again. A successful edit or
        // insertion therefore prompts for the next pick, and only a cancel or an error leaves the
        // loop.
        while (true)
        {
            // セグメントの選択
            WireNoBaseSymbol wireNoBase = null;
            // After this call the code checks the selectedSegment field; when that field is null,
            // wireNoBase holds the picked symbol instead.
            PromptStatus result = SelectSegmentOrSenban(ref wireNoBase, false, null, true);
            if (Misc.IsCancel(result))
            {
                return;
            }

            // Any status other than OK or cancel prompts again without doing anything.
            if (result != PromptStatus.OK)
            {
                continue;
            }

            if (selectedSegment != null)
            {
                // セグメントが選択された

                if (selectedSegment.IsOblique())
                {
                    // 斜めのセグメントは対象外
                    ed.WriteMessage("水平または垂直の配線を選択して下さい。");
                    // Oblique segments are rejected with a message and the user is prompted again.
                    continue;
                }

                WireNoSymbol wireNo = null;
                // A read-only transaction is enough to find out whether the segment already
                // carries a wire-number symbol; null means it has none.
                CurrentPageTransaction.ReadThrowOnError((tran, db0, pageId) =>
                {
                    // 線番シンボル取得
                    wireNo = selectedSegment.GetWireNoSymbol(tran, db0);
                    return true;
                });

                SystemManager.Instance.LOGGER.DebugFormat("セグメント選択：線番シンボル有無={0}", wireNo);
                // When either helper returns true (the form was cancelled or an error stopped the
                // run), the method returns. When it returns false, the loop continues for the next
                // pick.
                if (wireNo != null)
                {
                    // 線番あり : 線番編集
                    if (!EditSenban(_pageInfo, wireNo, cs))
                    {
                        continue;
                    }
                }
                else
                {
                    // 線番無し : 線番付与
                    if (!InsertSenban(cs))
                    {
                        continue;
                    }
                }
                return;
            }
            else
            {
                // 線番シンボルが選択された
                if (wireNoBase != null)
                {
                    // A picked WireNoSymbol or copy symbol has only its attributes edited. A
                    // cancel breaks out of the loop, while success loops again. A pick that yields
                    // neither a segment nor a symbol also loops.
                    if (EditAttributesOnly(wireNoBase, ed, cs))
                    {
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 線番編集
    /// </summary>
    /// <param name="pageInfo">図面情報</param>
    /// <param name="wireNo">線番シンボル</param>
    /// <param name="cs"></param>
    /// <returns></returns>
    private bool EditSenban(PageNode pageInfo, WireNoSymbol wireNo, Matrix3d cs)
    {
        // The style's start number is overwritten with the symbol's own number, so the form opens
        // showing the current value rather than the page's next number.
        StyleLineNumber style = wireNo.GetStyle();
        style.StartNumber = wireNo.Number;

        SenbanFormInfo senbanInfo = FormInfoOf(wireNo, style);
        SenbanFormInfo formInfo = FromSenbanShow(senbanInfo, _pageInfo, ExecMode.Edit);
        // A null form result means the user cancelled; returning true ends the selection loop.
        if (formInfo == null) { OnExit(); return true; }

        SystemManager.Instance.LOGGER.Info("セグメント選択 → カレント図面線番編集処理開始");
        CurrentPageTransaction.ExecuteThrowOnError((tran, database, pageNodeId) =>
        {
            SystemManager.Instance.LOGGER.InfoFormat("カレント図面線番編集: pageNodeId={0}", pageNodeId);

            // By default the rebuilt symbol goes at the clicked point on the selected segment.
            Point3d boundPnt = pickPoint;
            Segment targetSeg = selectedSegment;

            // With IsNoMove set, the symbol keeps its present position and the placement offset is
            // zeroed, so only its content changes.
            if (formInfo.IsNoMove)
            {
                // 位置移動ではない場合、位置変更なし、配置オフセットなし
                boundPnt = wireNo.GetPosition();
                formInfo.Style.Position = 0;

                // A non-primary segment is replaced by the first segment that has the same symbol
                // handle and is primary. If no segment matches, the selected segment stays the
                // target.
                if (!targetSeg.IsWireNoPrimary)
                {
                    // 線番付与対象セグメントがプライマリではない
                    // → 線番シンボルが同一であるプライマリのセグメント取得
                    //    HULFT対応で不要と思うが後方互換で残しておく

                    string symbolHandle = targetSeg.GetWireNoSymbolHandle();

                    PageObjectFactory factory = new PageObjectFactory(tran, database, pageNodeId);
                    foreach (WireElement w in factory.GetAllWireElements(database))
                    {
                        if (w is not Segment seg) { continue; }
                        if (seg.GetWireNoSymbolHandle() != symbolHandle) { continue; }
                        if (!seg.IsWireNoPrimary) { continue; }

                        targetSeg = seg;
                        SystemManager.Instance.LOGGER.InfoFormat("線番固定、対象セグメント={0}, 選択セグメント={1}", targetSeg.Handle, selectedSegment.Handle);
                        break;
                    }
                }
            }

            // 線番の内容を約物で同期。
            WireNoSymbol formedWireNo = InsertWireNo(tran, database, formInfo, cs, boundPnt, targetSeg);
            // The new symbol is built entirely from the form and saved before the swap, because
            // the swap below needs its relation attributes already stored.
            formedWireNo.AppSave(tran, db);
            // Handles are hex strings, so Convert.ToInt64 with base 16 turns them into Handle
            // values for the ObjectId lookup; for example, "1A3" becomes 419.
            ObjectId newWireNoId = database.GetObjectId(false, new Handle(Convert.ToInt64(formedWireNo.Handle, 16)), 0);
            ObjectId oldWireNoId = database.GetObjectId(false, new Handle(Convert.ToInt64(wireNo.Handle, 16)), 0);
            // 存在しているが触れなかった線番シンボルを
            // 新しく作った線番シンボルとのすり替える。
            // 新しく作った線番シンボルの属性はリレーション情報がいるのでAppSaveしておく
            tran.GetObject(oldWireNoId, OpenMode.ForWrite).SwapIdWith(newWireNoId, false, false);
            // After SwapIdWith, the rebuilt content sits under the old handle, so everything that
            // referenced the old symbol now sees the new one. The wrapper handles are swapped to
            // match, the wrapper now pointing at the old content is deleted and saved, and
            // formedWireNo becomes the working symbol.
            wireNo.Handle = newWireNoId.Handle.ToString();
            formedWireNo.Handle = oldWireNoId.Handle.ToString();
            wireNo.Delete();
            wireNo.AppSave(tran, db);
            wireNo = formedWireNo;

            // 線番付与対象セグメントに背番号の参照付け替え
            int numOfSegments = Helper.WireNoUtils.ReplaceWireNoForWireElements(tran, database, pageNodeId, ed, wireNo, null, targetSeg.Handle);
            SystemManager.Instance.LOGGER.InfoFormat("セグメント線番シンボル付け替え : handle={0}->{1}, count={2}", wireNo.Handle, formedWireNo.Handle, numOfSegments);

            // 線番クローン（背番号・ホース名）の付け替え
            IEnumerable<WireNoCloneSymbol> clones = Helper.WireNoUtils.SelectCloneSymbols(tran, db, ed, wireNo.Handle, null);
            // Copy symbols are looked up by the surviving handle, which after the swap is the old
            // one. Existing copies therefore stay matched and only have their content and
            // reference refreshed.
            if (clones != null && clones.Any())
            {
                int numOfClones = Helper.WireNoUtils.ReplaceWireNoForClones(tran, db, wireNo, clones);
                SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボルの内容・参照先更新 : wireNoSymbol={0}, numOfClones={1}", formedWireNo.Handle, numOfClones);
            }

            return true;
        });

        // Returning false tells the loop to prompt for the next segment.
        return false;
    }

    /// <summary>
    /// 線番付与
    /// </summary>
    /// <param name="cs"></param>
    /// <returns></returns>
    private bool InsertSenban(Matrix3d cs)
    {
        long pageId = _pageInfo.Id.Id;
        // The proposed number is never below one past the page's current highest number. For
        // example, a highest number of 12 with a start of 5 gives 13, while a start of 20 stays
        // 20.
        int maxLineNumber = GetCurrentMaxLineNumber() + 1;
        if (_pageInfo.StyleLineNumber.StartNumber < maxLineNumber)
        {
            _pageInfo.StyleLineNumber.StartNumber = maxLineNumber;
        }

        // A new wire number starts with the default wire definition, ByLayer colour, all five
        // invisibility flags set and IsKakutei off.
        SenbanFormInfo senbanInfo = new()
        {
            Style = _pageInfo.StyleLineNumber,
            WireDef = WireDefinition.GetDefault(),
            Color = DwgInfoUtils.ColorByLayer.ColorValue.ToArgb(),
            ColorName = "ByLayer",
            AryInvisible = new List<bool> { true, true, true, true, true },
            IsKakutei = false
        };

        SenbanFormInfo formInfo = FromSenbanShow(senbanInfo, _pageInfo, ExecMode.Create);
        // A null form result means the user cancelled; returning true ends the selection loop.
        if (formInfo == null) { OnExit(); return true; }

        // ロックレイヤ一覧取得
        IEnumerable<TypedValue> filterValues = null;
        // The lock-layer filter is read in its own read transaction before the write. The
        // WireInfoUpdater is built from it before the new symbol exists.
        CurrentPageTransaction.ReadThrowOnError((tran, db0, pageId) =>
        {
            filterValues = DwgInfoUtils.GetLockLayersFilterString(db0);
            return true;
        });

        // 線番付近のパーツの電線サイズ情報を作成する。
        WireInfoUpdater updater = new(_pageInfo, filterValues);

        SystemManager.Instance.LOGGER.Info("セグメント選択 → カレント図面線番配置処理開始");
        // The result of Execute is checked below; on false the user is told and the loop stops.
        bool ret = CurrentPageTransaction.Execute((tran, database, pageId) =>
        {
            SystemManager.Instance.LOGGER.InfoFormat("カレント図面線番付与: pageNodeId={0}", pageId);
            WireNoSymbol wns = InsertWireNo(tran, database, formInfo, cs, pickPoint, selectedSegment);
            // The segment is linked to the new symbol and marked primary. Later edits made through
            // other segments that share this symbol then resolve to this one.
            selectedSegment.SetWireNoSymbol(tran, database, wns);
            selectedSegment.IsWireNoPrimary = true;
            selectedSegment.AppSave(tran, database);
            return true;
        });
        if (!ret)
        {
            SystemManager.Instance.LOGGER.FatalFormat("カレント図面線番付与エラー、処理中断: pageNodeId={0}", pageId);
            MessageBox.Show("線番付与エラー、処理を中断します");
            return true;
        }

        string msg = null;
        // Wire information is updated for this single segment handle, and only after the insertion
        // has succeeded.
        updater.ExecuteUpdate(doc, new string[] { selectedSegment.Handle }, ref msg);

        // With count-up on, the returned style's start number is incremented so the next form
        // proposes the following number. The max-plus-one check at the top still applies on the
        // next pass.
        if (formInfo.IsCountup)
        {
            formInfo.Style.StartNumber++;
        }

        return false;
    }

    /// <summary>
    /// シンボル属性編集（背番号・ホース留め・ネーム等）
    /// </summary>
    /// <param name="wireNo"></param>
    /// <param name="editor"></param>
    /// <param name="cs"></param>
    /// <returns></returns>
    private bool EditAttributesOnly(WireNoBaseSymbol wireNo, Editor editor, Matrix3d cs)
    {
        // Unlike EditSenban, the start number is left as it is, and the form opens in
        // EditAttributesOnly mode.
        StyleLineNumber style = wireNo.GetStyle();
        SenbanFormInfo senbanInfo = FormInfoOf(wireNo, style);
        SenbanFormInfo formInfo = FromSenbanShow(senbanInfo, _pageInfo, ExecMode.EditAttributesOnly);
        if (formInfo == null) { OnExit(); return true; }

        SystemManager.Instance.LOGGER.InfoFormat("線番シンボル（線番コピーシンボル）選択 → カレント図面線番編集処理開始 : type={0}", wireNo.GetType().Name);

        string errmsg = null;
        CurrentPageTransaction.ExecuteThrowOnError((tran, database, pageNodeId) =>
        {
            // A copy symbol is resolved to its source WireNoSymbol, because the primary-segment
            // lookup and the content update both work on the source.
            WireNoSymbol symbol = wireNo as WireNoSymbol;
            if (symbol == null && wireNo is WireNoCloneSymbol)
            {
                // 線番コピーシンボルの場合は参照先の線番シンボルを取得
                WireNoCloneSymbol clone = wireNo as WireNoCloneSymbol;
                symbol = clone.GetSourceWireNoSymbol(tran, database);
            }

            SystemManager.Instance.LOGGER.InfoFormat("カレント図面線番編集: pageNodeId={0}", pageNodeId);

            // 線番シンボルに対応するプライマリのセグメント
            PageObjectFactory factory = new PageObjectFactory(tran, database, pageNodeId);
            Segment segment = null;
            IList<WireElement> segments = factory.GetAllWireElements(database);
            if (segments != null && segments.Any())
            {
                // The primary segment is found by the source symbol's handle among all wire
                // elements on the page. An empty page or no match leaves segment null.
                segment = PageWireUtils.GetPrimarySegment(tran, db, pageNodeId, segments, symbol.Handle);
                if (segment == null)
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("線番シンボルからのプライマリセグメントの取得に失敗 : wireNoHandle={0}", symbol.Handle);
                }
            }

            // Without a primary segment, the error is recorded and logged, and the lambda returns
            // before any symbol is changed.
            if (segment == null)
            {
                errmsg = "プライマリのセグメントの取得に失敗";
                SystemManager.Instance.LOGGER.Error(errmsg);
                return true;
            }

            // 線番の内容を反映する線番
            WireNoSymbol primarySymbol = symbol.Handle == segment.GetWireNoSymbolHandle() ? symbol : segment.GetWireNoSymbol(tran, database);
            // primarySymbol is the picked source symbol when the segment points to it; otherwise
            // it is the symbol the segment itself holds.
            if (primarySymbol == null)
            {
                errmsg = "プライマリの線番シンボルの取得に失敗";
                SystemManager.Instance.LOGGER.Error(errmsg);
                return true;
            }

            // 線番の内容を約物で同期
            WireNoSymbol formedSymbol = InsertWireNo(tran, database, formInfo, cs, primarySymbol.GetPosition(), segment);
            // A temporary symbol is formed at the primary symbol's position. Its attributes and
            // text height go to the picked symbol, its full content goes to the primary symbol,
            // and it is then deleted, so no handle changes here, unlike the swap in EditSenban.
            wireNo.CopyAttributesFrom(formedSymbol);
            wireNo.GetStyle().TextHeight = formedSymbol.GetStyle().TextHeight;
            wireNo.AppSave(tran, db);
            primarySymbol.CopyFrom(tran, db, formedSymbol, true);
            primarySymbol.AppSave(tran, db);
            formedSymbol.Delete();
            formedSymbol.AppSave(tran, db);

            // 線番付与対象セグメントに背番号の参照付け替え
            int numOfSegments = Helper.WireNoUtils.ReplaceWireNoForWireElements(tran, database, pageNodeId, ed, primarySymbol, null, segment.Handle);
            SystemManager.Instance.LOGGER.InfoFormat("セグメント線番シンボル付け替え : handle={0}->{1}, count={2}", symbol.Handle, formedSymbol.Handle, numOfSegments);

            // 線番クローン（背番号・ホース名）の付け替え
            IEnumerable<WireNoCloneSymbol> clones = Helper.WireNoUtils.SelectCloneSymbols(tran, db, ed, primarySymbol.Handle, null);
            // Segments and copies are re-pointed to primarySymbol, so the copies are refreshed
            // from the updated source as well as the picked symbol.
            if (clones != null && clones.Any())
            {
                int numOfClones = Helper.WireNoUtils.ReplaceWireNoForClones(tran, db, primarySymbol, clones);
                SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボルの内容・参照先更新 : wireNoSymbol={0}, numOfClones={1}", formedSymbol.Handle, numOfClones);
            }

            return true;
        });

        return false;
    }

    #endregion コマンド起動

    #region 線番DBアクセス

    /// <summary>
    /// ネーム文章編集
    /// </summary>
    /// <param name="wireNo">線番シンボル</param>
    /// <param name="cs"></param>
    /// <returns></returns>
    public bool SimpleEditSenban(WireNoSymbol wireNo, Matrix3d cs)
    {
        // No form is shown. The form information is built directly from the symbol, with the start
        // number set to the symbol's own number.
        StyleLineNumber style = wireNo.GetStyle();
        style.StartNumber = wireNo.Number;

        SenbanFormInfo formInfo = FormInfoOf(wireNo, style);

        // The form info is filled from the symbol, so its own style and number shape the formed
        // symbol that is copied into wireNo.
        CurrentPageTransaction.ExecuteThrowOnError((tran, database, pageNodeId) =>
        {
            SystemManager.Instance.LOGGER.InfoFormat("カレント図面線番編集: pageNodeId={0}", pageNodeId);

            // 線番の内容を約物で同期。
            WireNoSymbol formedWireNo = InsertWireNo(tran, database, formInfo, cs, pickPoint, selectedSegment);
            // The temporary symbol is formed at pickPoint on selectedSegment, so those fields must
            // already hold a selection. Its content is copied into wireNo (with false passed to
            // CopyFrom) and it is then deleted, so wireNo keeps its handle.
            wireNo.CopyFrom(tran, db, formedWireNo, false);
            wireNo.AppSave(tran, db);
            formedWireNo.Delete();
            formedWireNo.AppSave(tran, db);

            // 線番付与対象セグメントに背番号の参照付け替え
            int numOfSegments = Helper.WireNoUtils.ReplaceWireNoForWireElements(tran, database, pageNodeId, ed, wireNo, null, selectedSegment.Handle);
            SystemManager.Instance.LOGGER.InfoFormat("セグメント線番シンボル付け替え : handle={0}->{1}, count={2}", wireNo.Handle, formedWireNo.Handle, numOfSegments);

            // 線番クローン（背番号・ホース名）の付け替え
            IEnumerable<WireNoCloneSymbol> clones = Helper.WireNoUtils.SelectCloneSymbols(tran, db, ed, wireNo.Handle, null);
            // Copy symbols are found by wireNo's unchanged handle and refreshed from its new
            // content.
            if (clones != null && clones.Any())
            {
                int numOfClones = Helper.WireNoUtils.ReplaceWireNoForClones(tran, db, wireNo, clones);
                SystemManager.Instance.LOGGER.InfoFormat("線番コピーシンボルの内容・参照先更新 : wireNoSymbol={0}, numOfClones={1}", formedWireNo.Handle, numOfClones);
            }

            return true;
        });

        return false;
    }

    #endregion 線番DBアクセス
}
