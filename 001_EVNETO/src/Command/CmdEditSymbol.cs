/*
 * Lets the user pick symbols one after another and edit their attributes, until nothing is picked,
 * a dialog is cancelled or a wire-number update fails. OnCommand creates the WatariSymbolTracker,
 * CoilSymbolTracker and DeviceAttributeLinker before any edit and loops on InternalExecuteCommand.
 * Afterwards it refreshes connected pages, runs the linker update and updates coil contacts for
 * changed coils. InternalExecuteCommand resolves the first usable selected object to a page
 * symbol, or to a cable symbol that gets its own dialog, and hands page symbols to EditSymbol.
 * EditSymbol shows the matching dialog and saves the symbol; for a WatariSymbol it also rewrites
 * the wire number inside an outer transaction that is aborted on error.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.DXF.Rendering;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

using EVNETO.Cabinet;
using EVNETO.Command.Cable;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.Command.Helper;
using static EVNETO.Command.Helper.SymbolEditTool;
using EVNETO.ProjectObject;
using EVNETO.PageObject;
using Exception = System.Exception;

namespace EVNETO.Command;

/// <summary>
/// シンボル編集コマンド
/// </summary>
public class CmdEditSymbol : PageCommand
{
    #region コマンド起動

    /// <summary>
    /// シンボル編集コマンド実行
    /// </summary>
    [CommandMethod("EVNETO", "EditSymbol", CommandFlags.UsePickSet)]
    public override void OnCommand()
    {
        try
        {
            // A false Init ends the command, and Exit in finally still runs.
            if (!Init()) { return; }

            // カレントドキュメント
            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // 記号トラッカー
            WatariSymbolTracker tracker = WatariSymbolTracker.GetTracker(doc, _pageInfo);
            CoilSymbolTracker coilTracker = null;

            // ネームコイル取得は他の記号と違い、
            // 選択契機なのではじめに存在しているコイルすべてを取得する
            // ネームコイルトラッカー
            coilTracker = CoilSymbolTracker.GetTracker(CoilSymbolTracker.EXECUTE_TYPE.ET_CURRENTONLY);

            // コマンド実行
            DeviceAttributeLinker deviceAttributeLinker = new(
                SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path, _pageInfo.Id.Id);
            // The loop repeats while InternalExecuteCommand returns true. An empty pick, a
            // cancelled dialog or a wire-number error returns false and ends it.
            bool isContinue;
            do
            {
                isContinue = InternalExecuteCommand(doc);
                SystemManager.Instance.LOGGER.InfoFormat("シンボル属性編集コマンド実行 : 継続有無={0}", isContinue);
            } while (isContinue);

            // 裏図面更新
            IEnumerable<string> pageNumbers = tracker.Evaluate();
            // A null result means no tracked page changed. Otherwise the page numbers go to
            // ConnectedPageUpdater as its second argument.
            if (pageNumbers != null)
            {
                SystemManager.Instance.LOGGER.Info("裏図面更新チェックの必要有り");
                ConnectedPageUpdater.ExecuteCommand(doc, pageNumbers, null);
            }

            // Epo更新
            deviceAttributeLinker.ExecuteUpdate();

            // ネームコイル接点情報の更新
            if (coilTracker != null)
            {
                // Coils changed since the snapshot are stored in the static ModifiedCoils before
                // ExecuteCommand runs; an empty result skips the contact update.
                CoilContactsUpdater.ModifiedCoils = coilTracker.Evaluate(CoilSymbolTracker.EXECUTE_TYPE.ET_CURRENTONLY);
                if (CoilContactsUpdater.ModifiedCoils.Count > 0)
                {
                    SystemManager.Instance.LOGGER.Info("コイル接点更新の必要有り");
                    CoilContactsUpdater.ExecuteCommand(doc);
                }
            }
        }
        catch (Exception ex)
        {
            // 異常発生時の処理
            SystemManager.Instance.LOGGER.Fatal("属性編集", ex);
            // Any exception is logged and shown with its message; the trackers' follow-up updates
            // are then skipped.
            Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "属性編集", ex.Message);
            return;
        }
        finally
        {
            Exit();
        }
    }

    /// <summary>
    /// シンボル編集コマンド実行
    /// </summary>
    /// <param name="doc"></param>
    /// <returns></returns>
    private bool InternalExecuteCommand(Document doc)
    {
        SystemManager.Instance.LOGGER.Info("属性編集");

        Editor editor = doc.Editor;

        // 属性を放したいシンボルを選択
        UsePickOrPromptSelector selector = new(editor)
        {
            MessageForAdding = "\nシンボルの選択:"
        };

        // Because the command is registered with UsePickSet, an existing pick set can be used
        // instead of a prompt. A null or empty result ends the loop.
        SelectionSet resSet = selector.GetSelection();
        if (null == resSet || 0 == resSet.Count)
        {
            SystemManager.Instance.LOGGER.Error("オブジェクトが取得できませんでした。");
            return false;
        }

        bool isContinue = true;

        Common.Symbol.Symbol symbol = null;
        CurrentPageTransaction.ReadThrowOnError((tran, db, pageId) =>
        {
            // Objects are filtered through the lock-layer check, and only the first remaining id
            // is used even when several were selected. If none remain, the first selected handle
            // is logged and the loop continues.
            ObjectId[] objIds = DwgInfoUtils.GetLockLayerObjectIDs(tran, resSet.GetObjectIds());
            if (objIds.Count() < 1)
            {
                SystemManager.Instance.LOGGER.WarnFormat("選択したオブジェクトが取得できない（ロック画層？） : handle={0}", resSet.GetObjectIds()[0].Handle);
                return true;
            }

            PageObjectFactory factory = new PageObjectFactory(tran, db, pageId);
            ObjectId id = objIds[0];

            symbol = factory.GetPageSymbol(id);
            if (symbol == null)
            {
                // An object that is not a page symbol is tried as a CableSymbol and, if it loads,
                // gets the cable dialog directly. symbol stays null either way, so the loop
                // continues whatever the dialog returns.
                CableSymbol cable = new CableSymbol(id, pageId);
                if (cable.AppLoad(tran, db))
                {
                    SymbolEditTool.SymbolEditStatus ret = CmdInsertCable.ShowFormEditAttributes(tran, db, cable);
                    return (ret == SymbolEditTool.SymbolEditStatus.OK);
                }

                SystemManager.Instance.LOGGER.WarnFormat("選択したオブジェクトが取得できない（対象シンボル以外？） : handle={0}", id.Handle);
                return true;
            }

            return true;
        });

        if (symbol == null)
        {
            return isContinue;
        }

        // The cast gives null for a symbol that is not a PageSymbol; EditSymbol treats null as
        // nothing to edit and continues.
        return EditSymbol(doc, symbol as PageSymbol, CurrentPageTransaction);
    }

    /// <summary>
    /// シンボルを編集する
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="symbol"></param>
    /// <param name="pageTransaction"></param>
    /// <returns></returns>
    public static bool EditSymbol(Document doc, PageSymbol symbol, PageTransactionManager pageTransaction)
    {
        Editor editor = doc.Editor;

        SymbolEditStatus dialogResult = SymbolEditStatus.OK;
        bool isContinue = true;
        string errorMessage = null;

        if (symbol == null)
        {
            return isContinue;
        }

        PageNode page = pageTransaction.Page;

        // Only a WatariSymbol gets an outer document transaction, so its attribute save and
        // wire-number update can be aborted together. For other symbols tran is null, which using
        // accepts.
        using (Transaction tran = (symbol is WatariSymbol) ? doc.TransactionManager.StartTransaction() : null)
        {
            // トランザクション開始
            SystemManager.Instance.LOGGER.Info("-- シンボル属性編集 -- BEGIN TRANSACTION --");

            // Inside this lambda, tran is the page transaction's own parameter, not the outer
            // transaction.
            pageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
            {

                // 整数を扱うため切り上げ・切り捨て計算しない
                // 子図面の実スケール（有効小数点2位まで）
                if (symbol is DeviceSymbol)
                {
                    (symbol as DeviceSymbol).PageScale = page.ScaleNumerator / page.ScaleDenominator;
                }

                
                // Device symbols whose Category matches CableShape use the cable dialog; every
                // other symbol uses the generic dialog with both flags false.
                if (symbol is DeviceSymbol) {
                    if (symbol.Category == PageSymbolXDataIO.SymbolKind.CableShape.ToString()) {
                        dialogResult = CmdInsertCable.ShowFormEditAttributes(tran, db, symbol as DeviceSymbol);   
                    } else {
                       dialogResult = SymbolEditTool.ShowFormEditAttributes(tran, db, symbol, false, false);
                    }
                } else {
                    dialogResult = SymbolEditTool.ShowFormEditAttributes(tran, db, symbol, false, false);
                }                
                // A cancel stops the loop and returns false from the lambda before AppSave runs.
                if (dialogResult == SymbolEditStatus.Canceled)
                {
                    // 属性編集ダイアログでキャンセル
                    isContinue = false;
                    SystemManager.Instance.LOGGER.Info("配置シンボル属性設定キャンセル：処理終了");
                    return false;
                }

                // 属性設定後、拡張データ変更前に、シンボル更新
                symbol.AppSave(tran, db);

                return true;
            });

            // This block runs even after a cancel. The symbol is reloaded by handle so the
            // wire-number update works on the saved state, and the lock-layer filter is read for
            // UpdateWireInfos.
            if (symbol is WatariSymbol)
            {
                // 線番関連の属性が編集されていれば線番情報をシンボルに反映
                IEnumerable<TypedValue> filterValues = null;
                WatariSymbol watari = null;
                pageTransaction.ReadThrowOnError((tran, db, pageId) =>
                {
                    PageObjectFactory factory = new PageObjectFactory(tran, db, pageId);
                    watari = factory.GetPageSymbol(DwgInfoUtils.ToObjectId(db, symbol.Handle)) as WatariSymbol;
                    if (watari != null)
                    {
                        errorMessage = Helper.WireNoUtils.UpdateWatariSymbolWireNo(tran, db, pageId, editor, watari);
                        filterValues = DwgInfoUtils.GetLockLayersFilterString(db);
                    }
                    return true;
                });

                if (watari != null)
                {
                    SymbolEditTool.UpdateWireInfos(doc, editor, page, new WatariSymbol[] { watari }, filterValues);
                }
            }

            // A non-blank error message from the wire-number update aborts the outer transaction;
            // otherwise the transaction commits.
            if (tran != null)
            {
                // トランザクション終了
                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    SystemManager.Instance.LOGGER.WarnFormat("線番情報更新不可、ロールバック実行 : handle={0}, msg={1}", symbol.Handle, errorMessage);
                    tran.Abort();
                    SystemManager.Instance.LOGGER.Warn("-- シンボル属性編集 -- ABORT TRANSACTION --");
                }
                else
                {
                    tran.Commit();
                    SystemManager.Instance.LOGGER.Info("-- シンボル属性編集 -- END TRANSACTION --");
                }
            }
        }

        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            // The error is shown only after the transaction has been closed.
            Message.Error(errorMessage);
        }

        // The caller keeps looping only when the dialog was not cancelled and no error occurred.
        return isContinue && string.IsNullOrWhiteSpace(errorMessage);
    }

    #endregion コマンド起動
}
