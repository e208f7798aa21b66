/*
 * Edits attributes of many symbols at once and writes the changes back into their drawings.
 * OnCommand picks the pages and, outside batch mode, confirms and saves opened drawings. It takes
 * a coil tracker and a parent-child linker before any edit, then calls InternalExecuteCommand.
 * InternalExecuteCommand shows FormEditMultiSymbol over device groups read from the work DB and
 * passes the changed rows to UpdateSymbols. UpdateSymbols writes them page by page, through an
 * open Document or a DWG read from disk, and reports rows whose symbol was not found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.Report;
using EVNETO.PageObject;
using EVNETO.GUI;
using System.Windows.Forms;
using EVNETO.ProjectObject;
using System.IO;
using System.Data;
using System.Data.SQLite;
using EVNETO.Cabinet;
using EVNETO.Common.IJEApp;
using EVNETO.Command.Helper;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Message = EVNETO.Common.Interaction.Message;
using Exception = System.Exception;

namespace EVNETO.Command
{
    class CmdEditMultiSymbols : BaseCommand
    {

        /// <summary>
        /// 親子機器属性を連動するか
        /// </summary>
        public static bool IsReflectParentToChild
        {
            get;
            set;
        } = false;

        [CommandMethod("IJE", "EditMultiSymbols", CommandFlags.Session)]
        public override void OnCommand()
        {
            try
            {
                if (!Init()) return;

                var pageNodeIds = SystemManager.Instance.ProjectTreeManager.GetSelectedPages(IsBatch).ToList();

                if (pageNodeIds == null || !pageNodeIds.Any())
                {
                    Message.Error("対象の図面を選択してください。");
                    return;
                }

                // Outside batch mode, the user confirms opened files and all opened drawings of
                // the project are saved before the dialog reads any symbol data.
                if (!IsBatch)
                {                 
                    if (!ProjectMenuCommandUtils.ConfirmFileOpened())
                    {
                        SystemManager.Instance.LOGGER.Info("キャンセルボタン押下、一括属性編集処理中断");
                        return;
                    }

                    var cnt = BatchSaveUtils.SaveOpenedPagesInCurrentProject();
                    SystemManager.Instance.LOGGER.InfoFormat("オープン中図面保存 : count={0}", cnt);
                }

                CoilSymbolTracker tracker = null;
                // Taken before the dialog runs and evaluated only after the edits and the linker
                // have run. A null tracker skips the coil step.
                tracker = CoilSymbolTracker.GetTracker(CoilSymbolTracker.EXECUTE_TYPE.ET_ALL);

                // Built over the selected page ids before editing, and run through ExecuteUpdate
                // only after a successful edit with linkage requested.
                var linker = new DeviceAttributeLinker(
                    SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path,
                    pageNodeIds.Select(x => x.Id));

                // Limits the dialog's device groups to symbols on the selected pages, matched on
                // PageNodeId.
                var condition = new Dictionary<ConditionColumn, IEnumerable<object>>()
                {
                    { ConditionColumn.PageNodeId, pageNodeIds.Select(a => (object)a.Id) }
                };

                var res = InternalExecuteCommand(condition);

                if (res)
                {
                    // The static flag was just set from the dialog inside InternalExecuteCommand,
                    // so this reads the answer from the same run that returned res.
                    if (IsReflectParentToChild)
                    {
                        // 親子属性の連動処理
                        linker.ExecuteUpdate();

                        if (tracker != null)
                        {
                            // コイル接点の更新チェック
                            CoilContactsUpdater.ModifiedCoils = tracker.Evaluate(CoilSymbolTracker.EXECUTE_TYPE.ET_ALL);

                            // ModifiedCoils is stored on the static CoilContactsUpdater before
                            // ExecuteCommand. The update runs only when at least one coil is
                            // reported.
                            if (CoilContactsUpdater.ModifiedCoils.Count > 0)
                            {
                                SystemManager.Instance.LOGGER.Info("コイル接点更新の必要有り");
                                var current = Application.DocumentManager.MdiActiveDocument;
                                CoilContactsUpdater.ExecuteCommand(current);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Fatal("一括属性編集", ex);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "一括属性編集", ex.Message);
            }
            finally
            {
                Exit();
            }
        }

        /// <summary>
        /// 属性編集（ダイアログ表示～編集適用処理）を実行する。
        /// </summary>
        /// <returns></returns>
        public static bool InternalExecuteCommand(Dictionary<ConditionColumn, IEnumerable<object>> condition)
        {
            // Returns false and changes nothing when the dialog is not closed with OK or yields no
            // ChangedDataTable. Otherwise it records the linkage choice, writes the changed rows
            // to the drawings and returns true. The using block disposes the form only after
            // UpdateSymbols has read its table.
            var path = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB.Path;
            var dataSource = new PageSymbolDataSource(path, true);
            var devices = dataSource.GetDeviceGroups(condition);

            using (FormEditMultiSymbol form = new FormEditMultiSymbol())
            {
                form.DeviceGroups = devices;

                if (form.ShowDialog() != DialogResult.OK || form.ChangedDataTable == null)
                {
                    return false;
                }

                IsReflectParentToChild = form.IsReflectParentToChild;

                // ダイアログから取得した結果を反映する。
                UpdateSymbols(form.ChangedDataTable);
            }
            return true;
        }

        private static void UpdateSymbols(DataTable changedDataTable)
        {
            // Rows whose handle no longer resolves to a symbol are collected here across all pages
            // and shown in one message box at the end.
            var errorRows = new List<DataRow>();
            var groupByPageNodeId =
                from row in changedDataTable.AsEnumerable()
                group row by row["PAGENODEID"];

            foreach (var pageGroup in groupByPageNodeId)
            {
                long pageNodeId;
                // A group key that does not parse as a long skips the whole page without a log
                // entry: "42" parses, "abc" does not. An opened page without a Document is skipped
                // silently as well.
                if (!long.TryParse((string)pageGroup.Key, out pageNodeId))
                {
                    continue;
                }

                var ptm = SystemManager.Instance.ProjectTreeManager;
                // カレントプロジェクトから、当該ページのPageNodeを取得
                var pageNode = WorkDbTool.GetNode(ptm.CurrentWorkDB, pageNodeId) as PageNode;

                // ---------- 対象ページが開かれているかで処理を変更するココから ----------
                if (pageNode == null)
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("ページが開けません（PageNodeが取得できない） : pageId={0}", pageNodeId);
                    continue;
                }
                else if (pageNode.isOpened())    // オープン中の場合
                {
                    Document doc = pageNode.GetDocument();

                    if (doc == null) { continue; }

                    // Ｄｗｇがオープンされているなら排他ロックする
                    using (doc.LockDocument())
                    {
                        using (var tr = doc.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                // グリッドビューから取得した情報のデータキーをキーとして対象ページシンボルの属性を更新する
                                UpdateSymbolAttributes(tr, doc.Database, pageNode.Id.Id, pageGroup, changedDataTable.Columns, errorRows);
                                tr.Commit();
                            }
                            catch (Exception ex)
                            {
                                // A failure aborts only this page's transaction and is logged. The
                                // save below still runs, and the loop moves on to the next page.
                                tr.Abort();
                                SystemManager.Instance.LOGGER.Error(ex);
                            }
                        }

                        DwgInfoUtils.SaveWithoutUpdateWindow(doc.Database);
                    }
                }
                else    // 未オープンの場合
                {
                    // A closed drawing is read from its DWG file into a separate database, edited,
                    // and saved back to the file. Its symbol list data in the work DB is then
                    // rebuilt.
                    using (var tr = new CadDatabase(false))
                    {
                        tr.ReadDwgFile(pageNode.GetDwgFullPath(), FileShare.Read, false, "");

                        using (var trans = tr.StartTransaction())
                        {
                            try
                            {
                                // グリッドビューから取得した情報のデータキーをキーとして対象ページシンボルの属性を更新する
                                UpdateSymbolAttributes(trans, tr.Database, pageNode.Id.Id, pageGroup, changedDataTable.Columns, errorRows);
                                trans.Commit();
                            }
                            catch (Exception ex)
                            {
                                trans.Abort();
                                SystemManager.Instance.LOGGER.Error(ex);
                            }
                        }

                        tr.Save();

                        // ファイルを閉じずに開いているので ここでシンボルリスト情報を作成する
                        var objMng = new PageObjectDBManager(ptm.CurrentWorkDB.Path);
                        objMng.SaveAll(tr.Database, pageNode.Id.Id);
                    }
                }
                // ---------- 対象ページが開かれているかで処理を変更するココまで ----------
            }

            // Each skipped row adds one line under the header, listing its ADDRESS, TAG, LOCATION,
            // MAKER and CATALOGNO values.
            if (errorRows.Count > 0)
            {
                // 対象が見つからなかったシンボルの一覧を表示用メッセージボックスへ表示するためのメッセージを生成
                string noUpdatedSymbols = "以下のシンボルは図面に存在しなかったため更新処理をスキップしました。\n[アドレス], [器具番号], [ロケーション], [メーカー], [型番]";
                foreach (DataRow row in errorRows)
                {
                    noUpdatedSymbols += "\n" + row["ADDRESS"] + ", " + row["TAG"] + ", " + row["LOCATION"] + ", " + row["MAKER"] + ", " + row["CATALOGNO"];
                }
                MessageBox.Show(noUpdatedSymbols);
            }
        }

        private static void UpdateSymbolAttributes(Transaction tr, Database db, long pageNodeId, IGrouping<object, DataRow> pageGroup, DataColumnCollection cols, List<DataRow> errorRows)
        {
            // Each row names its symbol by the HANDLE column. A handle that resolves to no
            // PageSymbol adds the row to errorRows and logs it. For a found symbol, every
            // attribute whose upper-cased tag names a column takes that row's value, so tag
            // "maker" matches column "MAKER". Attributes without a matching column keep their
            // text.
            var factory = new PageObjectFactory(tr, db, pageNodeId);

            foreach (var row in pageGroup)
            {
                var handle = (string)row["HANDLE"];
                var symbol = factory.GetPageSymbol(DwgInfoUtils.ToObjectId(db, handle));

                if (symbol == null)
                {
                    errorRows.Add(row);
                    SystemManager.Instance.LOGGER.WarnFormat("オブジェクトが取得できない（対象シンボルが図面に存在しない？） : handle={0}, pageNodeId={1}, tag={2}, location={3}, maker={4}, catalogNo={5}",
                        handle, row["PAGENODEID"], row["TAG"], row["LOCATION"], row["MAKER"], row["CATALOGNO"]);
                    continue;
                }

                // ＤＷＧファイル上のシンボルの属性リストを取得
                var attributes = symbol.GetAttributeList(tr, db);
                foreach (var attr in attributes)
                {
                    if (cols.Contains(attr.Tag.ToUpper()))
                    {
                        var value = row[attr.Tag.ToUpper()];
                        // UpgradeOpen switches the attribute to write mode before TextString is
                        // assigned. A null value is written as an empty string.
                        attr.UpgradeOpen();
                        attr.TextString = (value == null) ? "" : value.ToString();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs the same flow with IsBatch set, which skips the opened-file confirmation and the save
    /// of opened drawings.
    /// </summary>
    class CmdEditMultiSymbolsBatch : CmdEditMultiSymbols
    {
        [CommandMethod("IJE", "EditMultiSymbolsBatch", CommandFlags.Session)]
        public override void OnCommand()
        {
            IsBatch = true;
            base.OnCommand();
        }
    }


}
