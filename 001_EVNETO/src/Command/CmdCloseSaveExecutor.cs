/*
 * Saves every open project page drawing and saves the active one last, then refreshes
 * cross-reference links for all saved pages. Page node ids are collected in save order: non-active
 * pages in enumeration order, with the active page appended at the end. For example, with open
 * pages A (active), B and C, the save order and the id list are both B, C, A. That list then feeds
 * XRefAttributeManager.UpdateAllXRefLinks and CmdUpdateXRefLinks.InternalExecute, which takes its
 * UCS from the editor of the document that was active at the start. Init and Exit bracket the
 * work, and Exit runs in finally.
 */
using EVNETO.Common;
using EVNETO.Common.Utility;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using static Valrolio.Quavirel.Internal.AcException;
using Exception = System.Exception;
using IJEApp = EVNETO.Common.IJEApp;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.Command
{
    /// <summary>
    /// 終了保存 コマンドのエグゼキューター
    /// </summary>
    public class CmdCloseSaveExecutor : BaseCommand
    {
        /// <summary>
        /// コマンド実行
        /// </summary>
        [CommandMethod("IJE", "AllSave", CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                if (!Init())
                {
                    return;
                }

                var currentDocument = Application.DocumentManager.MdiActiveDocument;
                // The active document is identified by its Name path string, and each enumerated
                // document is compared by that string rather than by reference. When no document
                // is active, activeDocPath is null, so no page matches and every page is saved in
                // enumeration order.
                var activeDocPath = currentDocument is null ? null : currentDocument.Name;
                Document moveDoc = null;
                ProjectObject.PageNode pageNode = null;

                var XREFUpdateIdList = new List<long>();
                foreach (Document document in Application.DocumentManager)
                {
                    // Documents without an existing file on disk are neither saved nor added to
                    // the update list.
                    if (!File.Exists(document.Name)) { continue; }
                    var pn = IJEApp.SystemManager.Instance.ProjectTreeManager.GetPageNode(document);
                    // Non-page documents are logged and skipped, so they are never saved by this
                    // command.
                    if (pn is null)
                    {
                        // Elecページではない
                        // なにか対処が必要だが致命的なので落とす
                        IJEApp.SystemManager.Instance.LOGGER.FatalFormat("Eleページではないものは対象外[{0}]", document.Name);
                        continue;
                    }

                    // The active page is only remembered here, and saving it is deferred until
                    // after the loop.
                    if (activeDocPath == document.Name)
                    {
                        // 見ている図面を一番後に保存するように。
                        moveDoc = document;
                        pageNode = pn;
                    }
                    else
                    {
                        IJEApp.SystemManager.Instance.LOGGER.DebugFormat("Ele図面を保存 [{0}]", document.Name);
                        // The id is added only after the save call returns, so a page whose save
                        // throws never reaches the update list.
                        DwgInfoUtils.SaveWithoutUpdateWindow(document.Database);

                        // Non-active pages are added to the list here; the active page is added after it is saved.
                        XREFUpdateIdList.Add(pn.Id.Id);
                    }
                }

                // Both values are set together, so this block runs only when the active document
                // was a project page with a file on disk.
                if (moveDoc != null && pageNode != null)
                {
                    IJEApp.SystemManager.Instance.LOGGER.DebugFormat("カレントEle図面を保存 [{0}]", moveDoc.Name);
                    DwgInfoUtils.SaveWithoutUpdateWindow(moveDoc.Database);
                    XREFUpdateIdList.Add(pageNode.Id.Id);
                }

                // XREF更新
                // XREF参照がなくても配線記号の更新はある
                IEnumerable<long> updatedList;
                // The ids passed here are the page nodes' numeric ids (pn.Id.Id), in the order the
                // pages were saved.
                Helper.XRefAttributeManager.UpdateAllXRefLinks(XREFUpdateIdList, out updatedList);
                // The same id list drives this second update pass, using the UCS of the document
                // captured before the loop.
                CmdUpdateXRefLinks.InternalExecute(XREFUpdateIdList, currentDocument.Editor.CurrentUserCoordinateSystem, true, false);
            }
            catch (Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("図面一括保存", ex);
                // A failure part way through leaves the pages already saved as they are and skips
                // both link updates.
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "図面一括保存", ex.Message);
            }
            finally
            {
                Exit();
            }
        }
    }
}
