/*
 * Carries coil tag and location changes over to the contact symbols that still hold a coil's old
 * values, on every page drawing where they appear. The static ModifiedCoils map, filled elsewhere,
 * is the shared input, and GetUpdater creates an instance only when it is set. SearchCoilContacts
 * queries the work database for matching symbols and groups them by drawing path.
 * UpdateCoilContacts then opens a page transaction for the current drawing or for each other page
 * and rewrites the matching symbols. MS symbols are included only if the ConfirmSyncMSSymbol
 * handler agrees, and it is asked at most once per instance.
 */
using EVNETO.Command.Helper;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using EVNETO.Report;
using Valrolio.Quavirel.ApplicationServices;
using System.Collections.Generic;
using System.Linq;

namespace EVNETO.Common.Page
{
    public class CoilContactsUpdater
    {
        private readonly Document currentDoc;
        private readonly PageNode currentPage;
        private readonly string currentWorkDbPath;

        /// <summary>
        /// Keyed by a long id; each value is a list of entries whose CoilStatus holds the original
        /// and new tag and location. Null means there is nothing to carry over.
        /// </summary>
        public static IDictionary<long, CoilUpdatingDatas> ModifiedCoils { get; set; }

        /// <summary>
        /// Three states: null until the first MS record is met, then the answer that fixes whether
        /// MS symbols are included for the rest of this instance.
        /// </summary>
        private bool? _syncMSSymbol { get; set; }

        public delegate bool ConfirmSyncMSSymbolHandler();

        public event ConfirmSyncMSSymbolHandler ConfirmSyncMSSymbol;

        CoilContactsUpdater(Document curDoc, PageNode curPage, string curWorkDbPath)
        {
            this.currentDoc = curDoc;
            this.currentPage = curPage;
            this.currentWorkDbPath = curWorkDbPath;
        }

        /// <summary>
        /// Returns null when ModifiedCoils is null, so callers must check the result before use.
        /// </summary>
        public static CoilContactsUpdater GetUpdater(Document curDoc, PageNode curPage, string curWorkDbPath)
        {
            if (ModifiedCoils != null)
                return new CoilContactsUpdater(curDoc, curPage, curWorkDbPath);
            return null;
        }

        public static void ExecuteCommand(Document doc)
        {
            // The trailing space ends the command input; SendStringToExecute queues the command
            // rather than running it immediately.
            var CMD = $"{"UpdateCoilContacts"} ";
            SystemManager.Instance.LOGGER.InfoFormat("COMMAND : {0}", CMD);
            doc.SendStringToExecute(CMD, true, false, false);
        }

        public int UpdateCoilContacts(ref string errmsg)
        {
            int updateCount = 0;

            //コイル接点 取得
            IDictionary<string, List<PageSymbolDeviceGroup>> symbosDict;
            // The connection stays open through the whole update because page node ids are
            // resolved from it inside the loops.
            using (DBConnection conn = new DBConnection(this.currentWorkDbPath, true))
            {
                symbosDict = SearchCoilContacts(conn);

                // If no contacts match, no page transactions are opened at all.
                if (!symbosDict.Any())
                {
                    if (this.currentPage != null)
                        SystemManager.Instance.LOGGER.InfoFormat("コイル接点無し、処理終了 : pageId={0}", this.currentPage.Id.Id);

                    return 0;
                }

                //更新対象ページ一覧を取得
                var currentPageTran = PageTransactionManager.GetForCurrentPage(currentDoc, currentPage, false);
                var pageNodeIds = new List<NodeId>();
                var addedPageNodeIds = new List<long>();
                // Collects each distinct page node id once; addedPageNodeIds prevents duplicates
                // when a page appears in several groups or records.
                foreach (var pair in symbosDict)
                {
                    foreach (var group in pair.Value)
                    {
                        foreach (var rec in group.GetRecords())
                        {
                            if (!addedPageNodeIds.Contains(rec.PageNodeId))
                            {
                                pageNodeIds.Add(WorkDbTool.GetNodeId(conn, rec.PageNodeId));
                                addedPageNodeIds.Add(rec.PageNodeId);
                            }
                        }
                    }
                }
                // Every affected page gets a transaction with the SaveAll option; the current
                // drawing's key is handled separately below.
                var nonCurrentPagesTran = PageTransactionManager.GetForNonCurrentPages(this.currentWorkDbPath, PageSaveOption.SaveAll, pageNodeIds);

                foreach (var group in symbosDict)
                {
                    // Keys are full DWG paths, so the current drawing is found by comparing its
                    // path with the key, and every other key is matched to the non-current
                    // transactions by the same path.
                    if (currentPage != null && group.Key.Equals(currentPage.GetDwgFullPath()))
                    {
                        //カレント図面更新
                        SystemManager.Instance.LOGGER.InfoFormat("カレント図面更新実行 : pageId={0}", currentPageTran.PageNodeId);
                        updateCount += UpdateCoilContacts(currentPageTran, group);
                    }
                    else
                    {
                        var nonCurrentPageTrans = nonCurrentPagesTran.Where(tran => tran.Page.GetDwgFullPath().Equals(group.Key));

                        foreach (var tran in nonCurrentPageTrans)
                        {
                            SystemManager.Instance.LOGGER.InfoFormat("更新対象ページ : pageId={0}", tran.PageNodeId);
                            updateCount += UpdateCoilContacts(tran, group);
                        }
                    }
                }
                SystemManager.Instance.LOGGER.InfoFormat("コイル接点更新処理 -- 終了 : count={0}", updateCount);
            }
            return updateCount;
        }

        IDictionary<string, List<PageSymbolDeviceGroup>> SearchCoilContacts(DBConnection conn)
        {
            if (this.currentPage != null)
                SystemManager.Instance.LOGGER.InfoFormat("コイル接点の取得 : pageId={0}", this.currentPage.Id.Id);

            var pageSymbolDs = new PageSymbolDataSource(this.currentWorkDbPath, true);
            ICollection<object> tagsToSearch = new List<object>();
            ICollection<object> locationNosToSearch = new List<object>();
            // Tags and locations go into two independent lists, so the search can return a symbol
            // whose tag and location come from different coils; UpdateCoilContacts checks the
            // exact pair before changing anything.
            foreach (var pair in ModifiedCoils)
            {
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    tagsToSearch.Add(pair.Value[i].CoilStatus.OriginalTag);
                    locationNosToSearch.Add(pair.Value[i].CoilStatus.OriginalLocation);
                }
            }
            var conditions = new Dictionary<ConditionColumn, IEnumerable<object>>()
            {
                { ConditionColumn.Tag, tagsToSearch },
                { ConditionColumn.LocationNo, locationNosToSearch },
            };

            // Contact symbols are always searched; MS is added to this list only after the user
            // confirms.
            var kind = new List<string>() { PageSymbolXDataIO.SymbolKind.Setten.ToString() };
            var dict = new Dictionary<string, List<PageSymbolDeviceGroup>>();
            var groups = pageSymbolDs.GetDeviceGroups(conditions);
            if (!groups.Any())
                return dict;   //１つも見つからなかった場合は空のDict配列を返す

            foreach (var group in groups)
            {
                var dictPath = new Dictionary<string, List<PageSymbolRecord>>();
                foreach (var record in group.GetRecords())
                {
                    if (record.Category == null)
                        continue;
                    // The question is asked on the first record whose Category is MS, and that
                    // record is then checked against the extended kind list, so it is included
                    // when the answer is yes. With no handler attached, MS symbols are excluded.
                    if (!this._syncMSSymbol.HasValue)
                    {
                        if (record.Category.Equals(PageSymbolXDataIO.SymbolKind.MS.ToString()))
                        {
                            if (this.ConfirmSyncMSSymbol != null)
                            {
                                this._syncMSSymbol = this.ConfirmSyncMSSymbol();//MS記号追加するかのindicator取得
                                if (this._syncMSSymbol.Value) kind.Add(PageSymbolXDataIO.SymbolKind.MS.ToString());
                            }
                            else
                            {
                                this._syncMSSymbol = false;
                            }
                        }
                    }
                    // Category comparison ignores case.
                    if (kind.Any(cat => string.Compare(cat, record.Category, true) == 0))
                    {
                        var pageNode = WorkDbTool.GetNode(conn, record.PageNodeId) as PageNode;
                        var path = pageNode.GetDwgFullPath();
                        if (dictPath.Keys.Contains(path))
                        {
                            dictPath[path].Add(record);
                        }
                        else
                        {
                            dictPath.Add(path, new List<PageSymbolRecord>() { record });
                        }
                    }
                }
                // Each original device group is split by drawing path, keeping only records of the
                // searched kinds and reusing the group's Tag and LocationNo; a group with no such
                // records adds nothing.
                foreach (var data in dictPath)
                {
                    if (dict.Keys.Contains(data.Key))
                    {
                        dict[data.Key].Add(new PageSymbolDeviceGroup(data.Value, group.Tag, group.LocationNo));
                    }
                    else
                    {
                        dict.Add(data.Key, new List<PageSymbolDeviceGroup>() { new PageSymbolDeviceGroup(data.Value, group.Tag, group.LocationNo) });
                    }
                }
            }
            return dict;
        }

        private int UpdateCoilContacts(PageTransactionManager pageTransaction, KeyValuePair<string, List<PageSymbolDeviceGroup>> group)
        {
            int updateCount = 0;
            // IsSave is set before executing so the page is saved after the changes.
            pageTransaction.IsSave = true;
            pageTransaction.ExecuteThrowOnError((tran, db, pageId) =>
            {
                foreach (var symbols in group.Value)
                {
                    foreach (var rec in symbols.GetRecords())
                    {
                        CircuitSymbol cs = new CircuitSymbol(rec.Handle, rec.PageNodeId);
                        cs.AppLoad(tran, db);

                        foreach (var pairCoilData in ModifiedCoils)
                        {
                            for (int i = 0; i < pairCoilData.Value.Count; i++)
                            {
                                var coilStatus = pairCoilData.Value[i].CoilStatus;
                                // A symbol is updated only when both its tag and its location
                                // equal one coil's original values; a null NewTag or NewLocation
                                // leaves that field unchanged.
                                if (coilStatus.OriginalTag.Equals(cs.Tag) && coilStatus.OriginalLocation.Equals(cs.Location))
                                {
                                    if (coilStatus.NewTag != null)
                                        cs.SetTag(tran, db, coilStatus.NewTag);
                                    if (coilStatus.NewLocation != null)
                                        cs.SetLocation(tran, db, coilStatus.NewLocation);
                                    updateCount++;
                                    // break ends only the scan of this entry's list; other
                                    // ModifiedCoils entries are still compared, so one symbol can
                                    // add more than one to the count.
                                    break;
                                }
                            }
                        }
                        // Every loaded symbol is saved back, whether or not it matched.
                        cs.AppSave(tran, db);
                    }
                }
                return true;
            });
            return updateCount;
        }
    }
}
