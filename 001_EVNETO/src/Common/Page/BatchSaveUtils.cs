/*
 * Saves the DWG drawings that are both open in the editor and named in a given set of pages or
 * file paths, and returns how many were saved. The NodeId overload and the current-project
 * overload each reduce their input to full DWG paths and call the string overload. That overload
 * walks the open documents, saves the ones that match, and leaves the active document for last.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.ProjectObject;
using Valrolio.Quavirel.ApplicationServices;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Common.Page
{
    public class BatchSaveUtils
    {
        /// <summary>
        /// 指定したページの図面でオープンしているものを保存
        /// </summary>
        /// <param name="nodeIds">対象NodeId一覧</param>
        /// <returns>保存したファイルの数</returns>
        public static int SavePages(IEnumerable<NodeId> nodeIds)
        {
            // nodeIds is enumerated here and again by the query below, so a lazy sequence runs
            // twice.
            if (nodeIds == null || !nodeIds.Any())
            {
                SystemManager.Instance.LOGGER.WarnFormat("対象NodeId一覧が空、処理不要 : paths={0}", nodeIds);
                return 0;
            }

            // Ids whose object is not a PageNode are silently dropped; the query is lazy and only
            // runs inside the next overload.
            IEnumerable<string> paths = nodeIds
                                        .Select(id => id.GetObject())
                                        .OfType<PageNode>()
                                        .Select(pageNode => pageNode.GetDwgFullPath());

            return SavePages(paths);
        }

        /// <summary>
        /// 指定したパスの図面でオープンしているものを保存
        /// </summary>
        /// <param name="paths">対象DWGファイルパス一覧</param>
        /// <returns>保存したファイルの数</returns>
        public static int SavePages(IEnumerable<string> paths)
        {
            if (paths == null || !paths.Any())
            {
                SystemManager.Instance.LOGGER.WarnFormat("対象ファイル一覧が空、処理不要 : paths={0}", paths);
                return 0;
            }

            // Matching against doc.Name is an exact, case-sensitive string comparison, and
            // duplicate paths collapse to one entry.
            HashSet<string> pathSet = new HashSet<string>(paths);

            DocumentCollection docManger = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager;
            Document curDoc = docManger.MdiActiveDocument;

            int successCount = 0;

            string currentDocPath = curDoc != null
                                  ? curDoc.Name
                                  : null;
            Document docOfCurrentDwg = null;
            foreach (Document doc in docManger)
            {
                // Documents whose name is not an existing file, such as drawings never saved to
                // disk, are skipped and not counted.
                if (!System.IO.File.Exists(doc.Name))
                {
                    SystemManager.Instance.LOGGER.WarnFormat("存在しないファイル、処理スキップ : {0}", doc.Name);
                    continue;
                }

                if (!pathSet.Contains(doc.Name))
                {
                    SystemManager.Instance.LOGGER.DebugFormat("対象外のファイル、処理スキップ : {0}", doc.Name);
                    continue;
                }

                // The active document is held back and saved only after all the others.
                if (currentDocPath == doc.Name)
                {
                    docOfCurrentDwg = doc;
                    continue;
                }

                SystemManager.Instance.LOGGER.InfoFormat("DWG図面保存 [{0}]", doc.Name);
                DwgInfoUtils.SaveWithoutUpdateWindow(doc.Database);
                successCount++;
            }

            if (docOfCurrentDwg != null)
            {
                SystemManager.Instance.LOGGER.InfoFormat("カレントDWG図面保存 [{0}]", docOfCurrentDwg.Name);
                DwgInfoUtils.SaveWithoutUpdateWindow(docOfCurrentDwg.Database);
                successCount++;
            }

            return successCount;
        }

        /// <summary>
        /// 現プロジェクトでオープンしている図面を保存
        /// </summary>
        /// <returns>保存したファイルの数</returns>
        public static int SaveOpenedPagesInCurrentProject()
        {
            var workDb = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            var pageDict = WorkDbTool.GetAllPagePaths(workDb);
            // An empty page dictionary returns 0 before the project node is looked up.
            if (!pageDict.Any())
                return 0;

            ProjectNode projNode = WorkDbTool.GetProjectNode(workDb);
            // Stored page paths are converted to full paths under the project so they can match
            // the names of open documents.
            var paths = pageDict.Select(entry => entry.Value)
                                .Select(savedPath => projNode.GetFileFullPath(savedPath));
            return SavePages(paths);
        }
    }
}
