/*
 * Saves project drawings through two commands: one saves the pages chosen in the project tree, and
 * the other saves every open drawing that belongs to the project. Both run Init, do the work, log
 * the saved count and call Exit from a finally block, so Exit runs after an early return and after
 * an exception alike. Failures are logged and shown to the user, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common;
using EVNETO.Common.Page;
using EVNETO.Common.Interaction;

using EVNETO.Common.IJEApp;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Message = EVNETO.Common.Interaction.Message;
using Exception = System.Exception;

namespace EVNETO.Command
{
    public class CmdBatchSave : BaseCommand
    {
        [CommandMethod("IJE", "BatchSave", CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;

                // IsBatch is passed through, so the selection source follows the batch flag. A
                // null or empty result stops the command before anything is saved.
                var pageIds = SystemManager.Instance.ProjectTreeManager.GetSelectedPages(IsBatch);
                if (pageIds == null || !pageIds.Any())
                {
                    Message.Error("対象の図面を選択してください。");
                    return;
                }

                var cnt = BatchSaveUtils.SavePages(pageIds);
                SystemManager.Instance.LOGGER.InfoFormat("図面一括保存 : count={0}", cnt);
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("図面一括保存", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "図面一括保存", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        /// <summary>
        /// Unlike BatchSave, this ignores the tree selection and walks every document the
        /// application has open.
        /// </summary>
        [CommandMethod("IJE", "BatchSaveAll", CommandFlags.Session)]
        public void CommandBatchSaveAll()
        {
            try
            {
                if (!Init()) return;

                var pathList = new List<string>();

                // 図面を総ざらいする
                foreach (Document document in Application.DocumentManager)
                {
                    var node = SystemManager.Instance.ProjectTreeManager.GetPageNode(document);
                    // A document with no page node in the project tree is logged and skipped, so
                    // only project drawings contribute a path. If no document qualifies, the empty
                    // list is still handed to SavePages.
                    if (node == null)
                    {
                        SystemManager.Instance.LOGGER.FatalFormat("Eleの図面では無いため対象外[{0}]", document.Name);
                        continue;
                    }

                    pathList.Add(node.GetDwgFullPath());
                }

                var cnt = BatchSaveUtils.SavePages(pathList);
                SystemManager.Instance.LOGGER.InfoFormat("全図面一括保存 : count={0}", cnt);
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("全図面一括保存", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "全図面一括保存", ex.Message);
            }
            finally
            {
                Exit();
            }
        }
    }
}
