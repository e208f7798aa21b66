/*
 * Runs the consistency check command. It requires a current work database, saves open pages when
 * run interactively, creates the result tables in the temporary database and shows a docked
 * palette that holds the check control. The static Execute checks symbols and wires in the work
 * database and merges the per-table result lists. It then rewrites those tables in the temporary
 * database in one transaction, draws leaders on the pages and marks failing pages in the project
 * tree. The static Clear deletes every stored result and leader. The palette and its control are
 * static, so every invocation shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CheckResultTableData = EVNETO.PageObject.CheckResultTableData;
using IJEApp = EVNETO.Common.IJEApp;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Windows;
using Valrolio.Quavirel.Colors;
using EVNETO.GUI;
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.Command.Helper;
using EVNETO.PageObject;
using EVNETO.Report;
using Exception = System.Exception;

namespace EVNETO.Command
{
    public class CmdCheckConsistency : BaseCommand
    {
        /// <summary>
        /// Assigned only when the palette is still empty; later runs reuse this same control to
        /// reload its grid.
        /// </summary>
        public static UserCtrlCheck check;
        /// <summary>
        /// Created on the first run and kept afterwards; later runs only make it visible again.
        /// </summary>
        public static PaletteSet palette;
        [CommandMethod("IJE", "CheckConsistency", CommandFlags.Session)]
        public override void OnCommand()
        {
            // Every path, including the early returns below, reaches the finally block, so Exit
            // runs once per invocation.
            try
            {
                if (!Init())
                    return;

                // Without a current work database the command stops without a message.
                if (!canUsedCommand())
                    return;

                // Interactive runs ask for confirmation and save the pages open in the editor
                // before checking; batch runs skip both the prompt and the save.
                if (!IsBatch)
                {
                    if (!ProjectMenuCommandUtils.ConfirmFileOpened())
                    {
                        IJEApp.SystemManager.Instance.LOGGER.Info("キャンセルボタン押下、整合性チェック処理中断");
                        return;
                    }

                    int countSaved = BatchSaveUtils.SaveOpenedPagesInCurrentProject();
                    IJEApp.SystemManager.Instance.LOGGER.InfoFormat("オープン中図面保存 : count={0}", countSaved);
                }

                // The result tables are created here, before the palette appears, so the later
                // summary query and result updates find them in the temporary database.
                InitCheckResultTable();
                showToulPalette();
            }
            catch (Exception exception)
            {
                // Any exception is logged as fatal and shown to the user with its message; Exit
                // still runs afterwards.
                IJEApp.SystemManager.Instance.LOGGER.Fatal("整合性チェック", exception);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", new string[] { "整合性チェック", exception.Message });
            }
            finally
            {
                Exit();
            }
        }

        public static bool canUsedCommand()
        {
            // True only while the project tree manager has a current work database.
            return IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB != null;
        }

        /// <summary>
        /// Opens a pooled connection to the current project's temporary database and lets
        /// CheckResultTableData create its tables; the connection is disposed right after.
        /// </summary>
        private void InitCheckResultTable()
        {
            string tempDBPath = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentTemporaryDBPath;

            var presenter = new CheckResultTableData();
            using (var connTemp = new DBConnection())
            {
                connTemp.Connect(tempDBPath, pooling: true);
                presenter.CheckAndCreateTables(connTemp);
            }
        }

        /// <summary>
        /// Builds the palette once with a close button, properties menu, snapping and auto-hide, at
        /// a minimum of 250 by 250, and later calls only show it again.
        /// </summary>
        private void showToulPalette()
        {
            if (palette == null)
            {
                palette = new PaletteSet("整合性チェック");

                palette.Style = PaletteSetStyles.ShowCloseButton | //閉じるボタン表示
                    PaletteSetStyles.ShowPropertiesMenu | //ペインの設定メニュー表示 (これ外すとパレット上で右クリックしても表示しない)
                    PaletteSetStyles.Snappable | //ドッキング可能にする
                    PaletteSetStyles.ShowAutoHideButton; //自動的に隠すボタン表示

                palette.MinimumSize = new System.Drawing.Size(250, 250); // 最小幅・高さを指定
                palette.Visible = true;
            }
            else
            {
                palette.Visible = true;
            }

            // Count is zero only before the control has been added, so the else branch relies on
            // check having been set by an earlier run.
            if (palette.Count == 0)
            {
                check = new UserCtrlCheck();
                palette.Add("CONF_CHECK", check);
            }
            else
            {
                check.setGridCheckData();
            }
            // Applied on every run, so a palette the user moved or resized is docked left at 440
            // by 500 again.
            palette.Dock = DockSides.Left; // 左側にドッキング
            palette.Size = new System.Drawing.Size(440, 500);
        }

        /// <summary>
        /// Returns whatever QuerySummaryAll reads from the temporary database, keyed by table tag
        /// with a nullable flag per table; the connection is closed before returning.
        /// </summary>
        public static IDictionary<string, bool?> QuerySummary()
        {
            string tempDBPath = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentTemporaryDBPath;
            var presenter = new CheckResultTableData();
            IDictionary<string, bool?> resultTables = null;
            using (var connTemp = new DBConnection())
            {
                connTemp.Connect(tempDBPath, pooling: true);
                resultTables = presenter.QuerySummaryAll(connTemp);
            }
            return resultTables;
        }

        /// <summary>
        /// items maps each selected table tag to an integer id, and the returned map pairs that id
        /// with the flag InsertResults gave for the tag. Empty items returns an empty map without
        /// logging, checking or touching pages. Results are stored before UpdatePages reads the
        /// temporary database to draw leaders, and the project tree is marked last. changeColor and
        /// color pass straight through to the leader display.
        /// </summary>
        public static IDictionary<int, bool> Execute(IDictionary<string, int> items, Color color, bool changeColor = false)
        {
            if (items.Count <= 0)
                return new Dictionary<int, bool>();

            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("整合性チェック処理 -- START --");

            var projectTreeManager = IJEApp.SystemManager.Instance.ProjectTreeManager;
            string workDBPath = projectTreeManager.CurrentWorkDB.Path;
            string tempDBPath = projectTreeManager.CurrentTemporaryDBPath;

            // 整合性チェック & チェック結果の集約
            var resultsPageSymbol = CheckPageSymbols(workDBPath, items.Keys);
            var resultsWire = CheckWires(workDBPath, items.Keys);
            foreach (var entry in resultsWire)
            {
                // Add throws on a duplicate key, so symbol checks and wire checks must never
                // report under the same table tag.
                resultsPageSymbol.Add(entry.Key, entry.Value);
            }
            var results = resultsPageSymbol;

            // チェック結果の一時 DB への反映
            var res = UpdateResults(tempDBPath, results, items);

            // 作図画面上でのチェック結果の表示
            var failedPageNodeIds = UpdatePages(workDBPath, tempDBPath, changeColor, color);
            // Failed page ids only raise a dialog; the run still marks the tree and returns the
            // stored results.
            if (failedPageNodeIds != null && failedPageNodeIds.Any())
            {
                ShowErrorDialogForPages(failedPageNodeIds);
            }

            //  * プロジェクトマネージャの図面に印をつける
            if (!CheckResultLeaderManager.MarkErrorPageNodes())
            {
                ShowErrorDialogForProjectTree();
            }

            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("整合性チェック処理 -- END --");
            return res;
        }

        /// <summary>
        /// Dereferences CurrentWorkDB, so it needs the same open work database that canUsedCommand
        /// tests. Order: stored results are deleted first, then every leader in the project, then
        /// the project tree is marked again.
        /// </summary>
        public static void Clear()
        {
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("整合性チェック結果クリア -- START --");

            var projectTreeManager = IJEApp.SystemManager.Instance.ProjectTreeManager;
            string workDBPath = projectTreeManager.CurrentWorkDB.Path;
            string tempDBPath = projectTreeManager.CurrentTemporaryDBPath;

            // チェック結果の一時 DB からの削除
            DeleteAllResults(tempDBPath);

            //  * 全てのリーダ（警告線）を削除
            IEnumerable<long> failedPageNodeIds = null;
            CheckResultLeaderManager.DeleteAllLeadersInCurrentProject(workDBPath, out failedPageNodeIds);
            if (failedPageNodeIds != null && failedPageNodeIds.Any())
            {
                ShowErrorDialogForPages(failedPageNodeIds);
            }

            //  * プロジェクトマネージャの図面に印をつける
            if (!CheckResultLeaderManager.MarkErrorPageNodes())
            {
                ShowErrorDialogForProjectTree();
            }

            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("整合性チェック結果クリア -- END --");
        }

        /// <summary>
        /// 機器・回路シンボルの整合性チェック
        /// </summary>
        /// <param name="workDbPath"></param>
        /// <param name="tables"></param>
        /// <returns></returns>
        private static Dictionary<string, List<CheckResultTableData.CheckResult>> CheckPageSymbols(string workDbPath, ICollection<string> tables)
        {
            // 機器・回路シンボルシンボルレコードデータの読み込み
            var dataSource = new PageSymbolDataSource(workDbPath, withAllAttributes: true);
            // GetDeviceGroups is passed null, and records is a deferred SelectMany that walks the
            // groups again each time it is consumed: once for the address map and once more for
            // the intersect check.
            var groups = dataSource.GetDeviceGroups(null);
            var records = groups.SelectMany(group => group.GetRecords());

            // アドレス領域の取得
            var workDB = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            var tableAddress = new AddressAreaTableData(workDB);
            var addressMap = tableAddress.QueryAddressMap(records);

            // チェック処理の生成
            var factory = new ConsistencyCheckerFactory();
            // Each checker is keyed by table tag and is called with one device group, returning a
            // list of results or null.
            var checkeers = factory.CreatePageSymbolChecker(tables, addressMap);
            // With no checker selected this returns an empty map before any group is checked,
            // which also skips the intersect check even when CHK_Intersect is in tables.
            if (checkeers.Count == 0)
            {
                IJEApp.SystemManager.Instance.LOGGER.Info("機器・回路シンボル整合性チェック → 非選択、処理スキップ");
                return new Dictionary<string, List<CheckResultTableData.CheckResult>>();
            }

            // One empty list per checker tag, so a tag with no findings is still present and
            // UpdateResults clears its table. results holds only the factory's tags, so the
            // intersect step below needs the factory to have returned a CHK_Intersect entry too.
            var results = checkeers
                .ToDictionary(
                    entry => entry.Key,
                    entry => new List<CheckResultTableData.CheckResult>()
                );
            IJEApp.SystemManager.Instance.LOGGER.InfoFormat("機器・回路シンボル整合性チェック : チェック処理数={0}", checkeers.Count);

            // Groups drive the outer loop, so each tag's list holds its findings in group order; a
            // null result adds nothing.
            foreach (var group in groups)
            {
                foreach (var checkeer in checkeers)
                {
                    var res = checkeer.Value(group);
                    if (res != null)
                    {
                        results[checkeer.Key].AddRange(res);
                    }
                }
            }

            // table: (CHK_Intersect) 機器・回路シンボル交差チェック
            if (tables.Contains("CHK_Intersect"))
            {
                // TableTag="CHK_Intersect"のチェック
                results["CHK_Intersect"].AddRange(EVNETO.Cabinet.DeviceIntersect.CheckDeviceIntersect(workDbPath, records));
            }
            return results;
        }

        /// <summary>
        /// 配線／配線要素の整合性チェック
        /// </summary>
        /// <param name="workDbPath"></param>
        /// <param name="tables"></param>
        /// <returns></returns>
        private static Dictionary<string, List<CheckResultTableData.CheckResult>> CheckWires(string workDbPath, ICollection<string> tables)
        {
            // 配線要素レコードデータの読み込み
            var dataSource = new WireDataSource(workDbPath);
            var allWires = dataSource.GetAllWires();

            // WireElement を収集して、重複を排除する
            var wireElements = new List<WireElement>();
            // Wires can share elements, so an element is kept once per PageNodeId and Handle pair:
            // page 7, handle 2A listed under two wires is added only for the first wire.
            foreach (var wire in allWires)
            {
                foreach (var elm in wire.GetElements())
                {
                    if (!wireElements.Any(e => e.PageNodeId == elm.PageNodeId && e.Handle == elm.Handle))
                    {
                        wireElements.Add(elm);
                    };
                }
            }

            // アドレス領域の取得
            var workDB = IJEApp.SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            var tableAddress = new AddressAreaTableData(workDB);
            var addressMap = tableAddress.QueryAddressMap(wireElements);

            // チェック処理の生成
            var factory = new ConsistencyCheckerFactory();
            // Wire checkers later receive the whole wire collection at once, while element
            // checkers receive one wire at a time; both are keyed by table tag.
            var checkersWire = factory.CreateWireChecker(workDB, tables, addressMap);
            var checkersWireElement = factory.CreateWireElementChecker(workDB, tables, addressMap);

            // Returns early only when both factories return nothing.
            if (checkersWire.Count == 0 && checkersWireElement.Count == 0)
            {
                IJEApp.SystemManager.Instance.LOGGER.Info("配線／配線要素整合性チェック → 非選択、処理スキップ");
                return new Dictionary<string, List<CheckResultTableData.CheckResult>>();
            }

            var results = checkersWireElement
                .ToDictionary(
                    entry => entry.Key,
                    entry => new List<CheckResultTableData.CheckResult>()
                );
            // The indexer assignment, unlike Add, accepts a tag shared by both checker kinds,
            // giving that tag one list that both loops below fill.
            foreach (var checker in checkersWire)
            {
                results[checker.Key] = new List<CheckResultTableData.CheckResult>();
            }

            // 配線要素整合チェック
            if (0 < checkersWireElement.Count)
            {
                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("配線要素整合性チェック : チェック処理数={0}", checkersWireElement.Count);
                // Element checkers run per wire, and a finding whose PageNodeId and Handle already
                // appear in the tag's list is skipped, so an element reached through two wires is
                // reported once.
                foreach (var wire in allWires)
                {
                    foreach (var checker in checkersWireElement)
                    {
                        var res = checker.Value(wire);
                        if (res != null)
                        {
                            foreach (var item in res)
                            {
                                if (!results[checker.Key].Any(r => r.PageNodeId == item.PageNodeId && r.Handle == item.Handle))
                                {
                                    results[checker.Key].Add(item);
                                }
                            }
                        }
                    }
                }
            }

            // 配線整合チェック
            if (0 < checkersWire.Count)
            {
                IJEApp.SystemManager.Instance.LOGGER.InfoFormat("配線整合性チェック : チェック処理数={0}", checkersWire.Count);
                // Wire checkers run once over all wires, with the same PageNodeId and Handle test,
                // which also covers findings an element checker stored under a shared tag.
                foreach (var checker in checkersWire)
                {
                    var res = checker.Value(allWires);
                    if (res != null)
                    {
                        foreach (var item in res)
                        {
                            if (!results[checker.Key].Any(r => r.PageNodeId == item.PageNodeId && r.Handle == item.Handle))
                            {
                                results[checker.Key].Add(item);
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Every tag in results must be a key of items, or the indexer throws, and two tags mapped
        /// to the same integer would make res.Add throw. Each tag's table is emptied and then
        /// refilled inside one transaction committed after the last tag, so tables for tags absent
        /// from results keep their earlier rows.
        /// </summary>
        private static IDictionary<int, bool> UpdateResults(string tempDbPath, IDictionary<string, List<CheckResultTableData.CheckResult>> results, IDictionary<string, int> items)
        {
            if (items.Count <= 0)
                return new Dictionary<int, bool>();

            var presenter = new CheckResultTableData();
            var res = new Dictionary<int, bool>();
            using (var connTemp = new DBConnection())
            {
                connTemp.Connect(tempDbPath, true);

                connTemp.BeginTransaction();
                foreach (var entry in results)
                {
                    var tableTag = entry.Key;

                    // テーブルレコードの削除
                    presenter.DeleteFromTable(connTemp, tableTag);

                    // チェック結果をテーブルへ反映
                    var resItem = presenter.InsertResults(connTemp, tableTag, entry.Value);
                    res.Add(items[tableTag], resItem);
                }
                connTemp.CommitTransaction();
            }
            return res;
        }

        /// <summary>
        /// Empties every result table through DeleteAll in a single committed transaction.
        /// </summary>
        private static void DeleteAllResults(string tempDbPath)
        {
            var presenter = new CheckResultTableData();
            using (var connTemp = new DBConnection())
            {
                connTemp.Connect(tempDbPath, true);

                connTemp.BeginTransaction();
                presenter.DeleteAll(connTemp);
                connTemp.CommitTransaction();
            }
        }

        /// <summary>
        /// Draws leaders for the stored results on the project's pages through the temporary
        /// database connection; ids of pages that could not be updated come back to the caller,
        /// which allows for null.
        /// </summary>
        private static IEnumerable<long> UpdatePages(string workDbPath, string tempDbPath, bool changeColor, Color color)
        {
            IEnumerable<long> failedPageNodeIds = null;

            using (var connTemp = new DBConnection())
            {
                connTemp.Connect(tempDbPath, pooling: true);
                CheckResultLeaderManager.ShowLeadersInCurrentProject(connTemp, workDbPath, out failedPageNodeIds, changeColor, color);
            }
            return failedPageNodeIds;
        }

        private static void ShowErrorDialogForPages(IEnumerable<long> pageNodeIds)
        {
            ProjectMenuCommandUtils.ShowErrorDialogForPages("次のページのチェック結果の反映に失敗しました", pageNodeIds);
        }

        private static void ShowErrorDialogForProjectTree()
        {
            Message.Error("不整合チェックエラーの図面のプロジェクトマネージャ上での警告表示に失敗");
        }
    }
}
