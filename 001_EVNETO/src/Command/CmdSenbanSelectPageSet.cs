/*
 * Places wire numbers on pages that the user picks from the current project, rather than on pages
 * taken from the active drawing. SelectPage shows a page dialog and, outside batch mode, confirms
 * and saves open drawings. It then sets projectStyle and DatabasePath from the parent project of
 * the first chosen page. OnCommand stores the chosen pages in aryPageId and continues as the bulk
 * placement does: start number is max + 1, then FormSenban, then Execute. A null from SelectPage
 * at any step ends the command.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.Runtime;
using EVNETO.GUI;
using System;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common;
using EVNETO.Command.Helper;
using EVNETO.Common.Page;
using EVNETO.Common.IJEApp;
using EVNETO.ProjectObject;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Command
{
    /// <summary>
    /// 一括線番配置コマンド
    /// </summary>
    public class CmdSenbanSelectPageSet : CmdSenbanSetBase
    {
        /// <summary>
        /// コマンド実行
        /// </summary>
        [CommandMethod("IJE", "SenbanSelectPageSet", CommandFlags.Modal | CommandFlags.UsePickSet)]
        public override void OnCommand()
        {
            try
            {
                if (!Init())
                    return;

                Initialize();

                Document doc = Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage("\n一括線番配置処理実行中...");

                // 線番配置対象の図面を選択させる
                IEnumerable<NodeId> aryNodeId = SelectPage();
                // null covers every stop in SelectPage: a cancelled dialog, an empty selection, a
                // declined confirmation, or a project that can't be found.
                if (aryNodeId == null)
                {
                    doc.Editor.WriteMessage("\n一括線番配置処理終了");
                    return;
                }
                // The selection is copied into a list and replaces whatever aryPageId held from
                // Initialize.
                aryPageId = aryNodeId.ToList();

                SenbanExecutor executor = new SenbanExecutor(DatabasePath);
                // This depends on SelectPage having already set DatabasePath and projectStyle for
                // the chosen project, so the call order matters.
                projectStyle.StartNumber = executor.GetMaxNumber() + 1;

                FormSenban form = new FormSenban(projectStyle);
                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    doc.Editor.WriteMessage("\n一括線番配置処理終了");
                    return;
                }

                executor.SetTargetPageIds(aryPageId);
                // Execute places numbers because IsReset is false; the dialog's Kakutei value is
                // not copied into the style here.
                executor.IsReset = false;

                // 配置処理
                if (!executor.Execute(form.StyleLineNumber))
                {
                    Common.Interaction.Message.Error("線番の一括設定に失敗しました。");
                    doc.Editor.WriteMessage("\n一括線番配置処理終了");
                    return;
                }
                doc.Editor.WriteMessage("\n一括線番配置処理終了");
            }
            catch (System.Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("一括線番配置", ex);
                Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "一括線番配置", ex.Message);
            }
            finally
            {
                base.DoExit();
            }
        }

        /// <summary>
        ///図面選択
        /// </summary>
        /// <returns></returns>
        private IEnumerable<NodeId> SelectPage()
        {
            List<NodeId> listNodeId = new List<NodeId>();
            // 図面を選択させる
            using (FormPageSelect form = new FormPageSelect())
            {
                // Only project nodes of type Page are offered. The Where filter is lazy, so it
                // runs when the form enumerates Pages.
                IEnumerable<NodeId> pages = SystemManager.Instance.ProjectTreeManager.GetCurrentProjectNodeIds()
                                                    .Where(n => n.Type == NodeId.NodeObjectType.Page);

                form.Pages = pages;
                if (form.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    return null;
                // The selection is copied out before the using block disposes the form.
                listNodeId.AddRange(form.SelectedPages);
            }

            // An empty selection after OK is handled like a cancel.
            if (listNodeId == null || listNodeId.Count == 0)
                return null;

            // In batch mode there is no prompt and no save of open drawings.
            if (!IsBatch)
            {
                // If the user cancels the open-drawing confirmation, the cancel is logged and the
                // whole command stops.
                if (!ProjectMenuCommandUtils.ConfirmFileOpened())  // 開いたままの図面があれば確認
                {
                    SystemManager.Instance.LOGGER.Info("キャンセルボタン押下、線番一括処理中断");
                    return null;
                }
                // オープンされていた図面を保存
                int count = BatchSaveUtils.SaveOpenedPagesInCurrentProject();
                // count is the number of open drawings saved and is only logged.
                SystemManager.Instance.LOGGER.InfoFormat("オープン中図面保存 : count={0}", count);
            }

            // Only the first selected page is used to find the project; every offered page came
            // from GetCurrentProjectNodeIds.
            ProjectNode projectNode = listNodeId.First().GetParentProjectId().GetObject() as ProjectNode;
            if (projectNode == null)
            {
                Common.Interaction.Message.Error("プロジェクトの取得に失敗しました。");
                return null;
            }
            // These assignments set the base-class state that OnCommand reads next to build the
            // executor and the dialog.
            projectStyle = projectNode.StyleLineNumber;
            DatabasePath = projectNode.DBPath;

            return listNodeId;
        }
    }
}
