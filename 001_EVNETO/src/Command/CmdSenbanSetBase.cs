/*
 * Gathers the pages selected in the project tree for batch wire number commands, along with the
 * owning project's StyleLineNumber and database path. Initialize resets these fields and
 * SetPageInfo fills them. Outside batch mode, SetPageInfo first asks for confirmation about opened
 * files and saves the open pages.
 */
using System.Collections.Generic;
using System.Linq;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;

using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Symbol;

using EVNETO.ProjectObject;
using EVNETO.Command.Helper;

using Msg = EVNETO.Common.Interaction.Message;
using EVNETO.Command;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command
{
    /// <summary>
    /// 線番一括コマンドの共有アクションクラス
    /// </summary>
    public abstract class CmdSenbanSetBase : BaseCommand
    {
        // 対象の図面ID
        protected List<NodeId> aryPageId = new List<NodeId>();

        /// <summary>
        /// SetPageInfo replaces this with the project's own StyleLineNumber.
        /// </summary>
        protected StyleLineNumber projectStyle = new StyleLineNumber();

        protected string DatabasePath = "";

        protected void Initialize()
        {
            // 対象の図面ID
            aryPageId.Clear();
            projectStyle = new StyleLineNumber();
            DatabasePath = "";
        }

        protected void DoExit()
        {
            Exit();
        }

        protected bool SetPageInfo(bool isMessage)
        {
            // 対象の図面ID
            IEnumerable<NodeId> pages = IJEApp.SystemManager.Instance.ProjectTreeManager.GetSelectedPages(IsBatch);
            // A null or empty selection fails, and shows an error only when isMessage is true.
            if (pages == null || !pages.Any())
            {
                if (isMessage)
                {
                    Msg.Error("対象の図面を選択してください。");
                }
                return false;
            }

            // 対象の図面ID
            aryPageId = pages.ToList();

            // 保存
            if (!IsBatch)
            {
                // Skipped in batch mode. A declined confirmation returns false with aryPageId
                // already replaced by the new selection.
                if (!ProjectMenuCommandUtils.ConfirmFileOpened())
                {
                    IJEApp.SystemManager.Instance.LOGGER.Info("キャンセルボタン押下、線番一括処理中断");
                    return false;
                }

                // 開いている図面の保存
                int iNumSavedPages = BatchSaveUtils.SaveOpenedPagesInCurrentProject();
                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("オープン中図面保存 : count={0}", iNumSavedPages);
            }
            // Only the first page's parent project is read, and its style and DBPath serve every
            // page in aryPageId.
            var prj = aryPageId.First().GetParentProjectId().GetObject() as ProjectNode;
            if (prj == null)
            {
                Msg.Error("プロジェクトの取得に失敗しました。");
                return false;
            }
            projectStyle = prj.StyleLineNumber;
            DatabasePath = prj.DBPath;

            return true;
        }
    }
}
