/*
 * Compares a project database against a snapshot taken earlier and keeps a running record of
 * changed symbols, cables, boards and cabinets in a temporary database. Creating an instance from
 * an open connection takes the snapshot of symbol, wire, wire element, board, cabinet and cable
 * data. DetectDiff then rereads the same tables, diffs them, extends the changes to symbols joined
 * by wires, links each change to matching reports, and merges the result into the DIFF_Symbol
 * table through MergeWithDB. Static handlers registered by OnInitialize check for stored change
 * records when a project page document is activated, during idle time, at most once per temporary
 * database path. UpdateDBChangedSymbolRecord rewrites or deletes a single stored record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Drawing;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using QuavirelApp = Valrolio.Quavirel.ApplicationServices.Core.Application;

using EVNETO.Common;
using EVNETO.Cabinet;
using EVNETO.PageObject;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.Common.SQLite;
using EVNETO.Common.Page;
using EVNETO.Command.Cable;

namespace EVNETO.DBManager
{
    ///----------------------------------------------------------------
    /// <summary>
    /// 【変更検知が必要なシンボルの内容】(※下のリストの全て
    ///  or 図番、盤プロパティ情報、ケーブルプロパティ情報ダイアログ表示対象のシンボル)
    /// ・タグ情報
    /// ・所属情報
    /// ・器具名情報
    /// ・型式情報
    /// ・配線情報
    /// ・レイヤ
    /// 【再描画ボタン非表示状態での検知項目】
    /// ・キャビネット追加、変更、削除
    /// ・シンボル追加、変更、削除
    /// ・配線データの変更
    /// 
    /// 以下の操作で再描画表示の切替え
    /// ・ボタン右クリックメニューで表示（保存情報から再描画）
    /// ・お気に入りの一括配置のコマンド完了
    /// 　　※コマンド完了時はっ表示中は強制的にいったん最新情報再描画。
    /// </summary>
    internal class ProjectDBDiff
    {
        /// <summary>
        /// Temporary DB paths already checked in this process. CheckOnIdle adds a path before
        /// reading it, so later activations of any page in the same project skip the check. Nothing
        /// in this class ever removes an entry.
        /// </summary>
        private static List<string> _projDBPath = new List<string>();
        /// <summary>
        /// Diff objects built in BeforeUpdate from the snapshot tables. DetectDiff calls GetDiff on
        /// each with the current table and then reads AllDiff and OldTable. If BeforeUpdate throws
        /// before reaching them, they stay null.
        /// </summary>
        private DBTableDiff _diffSymbol;
        private DBTableDiff _diffWire;
        private DBTableDiff _diffWireElement;
        /// <summary>
        /// Snapshot lists read in BeforeUpdate. The cabinet change pass uses them to find deleted
        /// or modified items, and the device location pass uses them to resolve boards that no
        /// longer exist.
        /// </summary>
        private List<CableRecord> _beforeCable;
        private List<InnerBoard> _beforeBoards;
        private List<CabinetShape> _beforeCabinets;

        /// <summary>
        /// Hooks document activation so the stored-change check can run. Each call adds one more
        /// subscription, so it belongs in one-time startup code.
        /// </summary>
        public static void OnInitialize()
        {
            QuavirelApp.DocumentManager.DocumentToBeActivated += OnDocumentToBeActivated;
        }

        // プロジェクトDBの更新チェックを起動
        private static void OnDocumentToBeActivated(object sender, DocumentCollectionEventArgs e) // Document manager
        {
            // When monitoring is switched off, nothing is queued for idle time.
            if (DBTreeManager.Instance.DisableMonitoring)
            {
                return;
            }

            // Documents that do not map to a page node in the project tree are ignored.
            EVNETO.ProjectObject.PageNode pageNode = SystemManager.Instance.ProjectTreeManager.GetPageNode(e.Document);
            if (pageNode == null)            
            {
                return;
            }

            // The database read is deferred to idle time. CheckOnIdle unsubscribes itself from the
            // application Idle event on entry, so each activation leads to at most one check.
            AppIdleManager.Instance.Regist(CheckOnIdle);
        }

        ///----------------------------------------------------------------
        ///   <summary>    
        ///プロジェクトDBの更新チェック  
        ///   </summary>
        private static void CheckOnIdle(object sender, EventArgs e)
        {
            // Unsubscribing comes before every early return, so the handler cannot fire again on
            // the next idle cycle even when the edition or page checks end it.
            QuavirelApp.Idle -= CheckOnIdle;
            
            // The LT edition does no change tracking.
            if (AppConstants.AppEdition == AppConstants.eEdition.LT)
            {
                return;
            }

            // At idle time the active document is read again instead of relying on the activation
            // event arguments, which are not available to this handler.
            EVNETO.ProjectObject.PageNode pageNode = SystemManager.Instance.ProjectTreeManager.GetPageNode(QuavirelApp.DocumentManager.MdiActiveDocument);
            if (pageNode == null)
            {
                return;
            }
            
            EVNETO.ProjectObject.ProjectNode projNode = SystemManager.Instance.ProjectTreeManager.GetProjectNode(pageNode);            
            if (projNode == null)
            {
                return;                
            }

            // The path is recorded before any reading is done. A project whose records are empty,
            // unreadable or unchanged is still marked, and later activations do not retry it.
            string tempDBPath = projNode.GetTemporaryDBPath();
            if (_projDBPath.Contains(tempDBPath))
            {
                // 既に表示済み
                return;
            }
            _projDBPath.Add(tempDBPath);


            // Null means there is no table, no rows, or that unreadable rows were cleared. Records
            // are forwarded only when at least one reports HasChange.
            IEnumerable<ChangedSymbol> changedSymbols = GetChangedSymbolRecords(projNode);
            if (changedSymbols != null)
            {
                if (changedSymbols.Any(x => x.HasChange))
                {
                    // 変更するメッセージを表示し、プロジェクトを展開、図枠ノードを表示
                    DBTreeManager.Instance.AddItemToErrorBox(projNode.DBPath, changedSymbols, true);                    
                }
            }
        }


        /// <summary>
        /// Loads the change records stored in the project's temporary DB, creating the temporary
        /// table first when it does not exist. If any row fails to parse, every row is deleted and
        /// null is returned. An empty table also gives null. Otherwise each record gets the project
        /// DB path and its page name from the project DB's page table.
        /// </summary>
        private static IEnumerable<ChangedSymbol> GetChangedSymbolRecords(EVNETO.ProjectObject.ProjectNode projNode)
        {
            if (projNode == null)
            {
                return null;
            }

            SystemManager.Instance.LOGGER.Info("Get changed symbols from DB.");
            // The adapter is disposed on every return path, including the early return after
            // clearing rows.
            using (DBConnectionAdapter adapter = new DBConnectionAdapter(projNode.GetTemporaryDBPath()))
            {
                // テンポラリテーブルがなければ作る
                adapter.ExecuteNonQuery(ChangedSymbol.QueryCreateTempTable);

                // A null result from Execute falls through to the final null return.
                DataTable tempTable = adapter.Execute(ChangedSymbol.QueryTempTable);
                if (tempTable != null)
                {
                    // ParseRow yields null for a row it cannot read. One null is enough to discard
                    // the whole stored set.
                    List<ChangedSymbol> records = tempTable.AsEnumerable().Select(r => ChangedSymbol.ParseRow(r)).ToList();
                    if (records.Any(x => x == null))
                    {
                        SystemManager.Instance.LOGGER.Warn("Reading record failed. Clear all records.");
                        // 1個でも失敗したら全レコードクリア
                        foreach (DataRow row in tempTable.Rows)
                        {
                            // Delete only marks each row. The following Update writes those
                            // deletions back to the temporary table.
                            row.Delete();
                        }
                        adapter.Update(tempTable);
                        return null;
                    }
                    else if (records.Any())
                    {
                        // The parsed list is returned as is, with page information added in place.
                        List<ChangedSymbol> changedSymbols = records;

                        // 図枠、図番情報設定
                        using (DBConnection conn = new DBConnection(projNode.DBPath, true))
                        {
                            // 図枠情報取得(ページノードID、図枠名)
                            DataTable pageTable = conn.Execute(DBTreeManager.QueryPage);
                            // The project DB is opened here, not the temporary DB, because page
                            // names live in the project's page table.
                            SetPageInfo(changedSymbols, pageTable, projNode.DBPath);
                        }

                        return changedSymbols;
                    }
                }
            }
            // Reached when the temporary table query returned null.
            return null;
        }




        // 比較元
        public string DBPath { get; private set; }

        // 最新テンポラリDBパス
        public string TempDBPath { get; private set; }

        // 記録対象(すべての変更列情報)
        public IEnumerable<ChangedSymbol> ChangedSymbols { get; private set; }

        // 現在の変更行情報(DB格納対象ではない)
        public IEnumerable<ChangedSymbol> CurrentChangedSymbols { get; private set; }

        /// <summary>
        /// Keeps instances from being created without a snapshot. DetectDiff depends on the fields
        /// set by the public constructor.
        /// </summary>
        private ProjectDBDiff()
        {
        }

        /// <summary>
        /// The snapshot is taken here, so the instance must be created before the changes it is
        /// meant to detect are written through this connection.
        /// </summary>
        public ProjectDBDiff(DBConnection conn)
        {
            DBPath = conn.Path;
            // The temporary DB path is derived from the project DB path by ProjectNode's static
            // helper. MergeWithDB later writes to that database.
            TempDBPath = EVNETO.ProjectObject.ProjectNode.GetTemporaryDBPath(conn.Path);
            BeforeUpdate(conn);
        }

        /// <summary>
        /// BeforeUpdate and DetectDiff both run this query, so the symbol diff always compares the
        /// same column set. Changes in Tag or Attributes are what trigger the wire-based extension
        /// in DetectDiff.
        /// </summary>
        private static readonly string QueryPageSymbol = "SELECT "
                                                         + $"{ProjectDBDef.DWG_PageSymbol.Handle}, "
                                                         + $"{ProjectDBDef.DWG_PageSymbol.PageNodeId}, "
                                                         + $"{ProjectDBDef.DWG_PageSymbol.Tag}, "
                                                         + $"{ProjectDBDef.DWG_PageSymbol.LocationNo}, "
                                                         + $"{ProjectDBDef.DWG_PageSymbol.Maker}, "
                                                         + $"{ProjectDBDef.DWG_PageSymbol.CatalogNo}, " 
                                                         + $"{ProjectDBDef.DWG_PageSymbol.SymbolGroupType}, "
                                                         + $"{ProjectDBDef.DWG_PageSymbol.X}, "
                                                         + $"{ProjectDBDef.DWG_PageSymbol.Y}, "
                                                         + $"{ProjectDBDef.DWG_PageSymbol.Attributes} "
                                                         + $"FROM {ProjectDBDef.TableNames.DWG_PageSymbol}";

        /// <summary>
        /// The board, cabinet, cable and wire element queries read entire tables. The board and
        /// cabinet rows become typed snapshot objects, and the wire element rows feed a diff.
        /// </summary>
        private static readonly string QueryBoard = "SELECT * "
                                                         + $"FROM {ProjectDBDef.TableNames.DWG_Board}";

        private static readonly string QueryCabinet = "SELECT * "
                                                         + $"FROM {ProjectDBDef.TableNames.DWG_Cabinet}";

        private static readonly string QueryCable = "SELECT * "
                                                         + $"FROM {ProjectDBDef.TableNames.DWG_Cable}";

        private static readonly string QueryWireElement = "SELECT * "
                                                         + $"FROM {ProjectDBDef.TableNames.DWG_WireElement}";

        /// <summary>
        /// Adds the SymbolGroupType column to a DIFF_Symbol table that lacks it. MergeWithDB runs
        /// this only after checking the field names.
        /// </summary>
        private static readonly string AddGroupTypeColumn = $"ALTER TABLE DIFF_Symbol ADD COLUMN {ChangedSymbol.DiffSymbolColumns.SymbolGroupType} INTEGER";

        /// <summary>
        /// The create statements run before any read, so a project without cabinet, board or cable
        /// tables gives empty snapshots instead of failing queries. Any exception is logged and
        /// swallowed, which leaves the remaining fields null. DetectDiff then reports uninitialized
        /// only if the symbol or wire diff is missing.
        /// </summary>
        private void BeforeUpdate(DBConnection conn)
        {
            try
            {
                // 更新前情報
                // 盤
                conn.Execute(CabinetShape.QueryCreateTable);
                CabinetManager.UpdateBoardDBTable(conn);
                conn.Execute(InnerBoard.QueryCreateTable);

                // ケーブル
                CableRecord.CreateCableTable(conn);

                // Each diff object keeps the table passed here as its old side. GetDiff supplies
                // the new side later.
                _diffSymbol = new SymbolTableDiff(conn.Execute(QueryPageSymbol));
                _diffWire = new DBTableDiff(conn.Execute(WireInfoRecord.QueryWireInfo));
                _diffWireElement = new DBTableDiff(conn.Execute(QueryWireElement));

                // 盤情報
                _beforeBoards = new List<InnerBoard>();
                foreach (DataRow irow in conn.Execute(QueryBoard).AsEnumerable())
                {
                    // FromDataRaw can return null for a row it cannot read. Nulls are stripped
                    // after the loop so later lookups can dereference every element.
                    _beforeBoards.Add(InnerBoard.FromDataRaw(irow));
                }
                _beforeBoards.RemoveAll(x => x == null);
                // キャビネット情報
                _beforeCabinets = new List<CabinetShape>();
                foreach (DataRow irow in conn.Execute(QueryCabinet).AsEnumerable())
                {
                    _beforeCabinets.Add(CabinetShape.FromDataRow(irow));
                }
                _beforeCabinets.RemoveAll(x => x == null);

                // The cable snapshot is read directly as records. GetCableChanges later matches
                // them by EVNETOId against a fresh read.
                _beforeCable = CableRecord.GetRecords(conn);
            }
            catch (Exception e)
            {
                SystemManager.Instance.LOGGER.Error("更新前のDBテーブル取得エラー", e);
            }
        }

        /// <summary>
        /// Rereads the project DB, derives all change records, links them to reports, and stores
        /// the merged result. It returns false only when the DB file is missing or the symbol or
        /// wire snapshot is null. Every other completed run returns true. ChangedSymbols and
        /// CurrentChangedSymbols are set only on a completed run.
        /// </summary>
        public bool DetectDiff()
        {
            SystemManager.Instance.LOGGER.Info("プロジェクトDBの差分検出開始");

            // 盤選択画面の場合nullになる
            if (!File.Exists(DBPath) || _diffSymbol == null || _diffWire == null)
            {
                // エラー
                SystemManager.Instance.LOGGER.Error("未初期化");
                // Nothing is written to the temporary DB in this case, and the result properties
                // keep their previous values.
                return false;
            }

            List<ChangedSymbol> changedSymbols = null;

            // Every read in the rest of the method shares this single connection, which is
            // disposed when the method ends.
            using (DBConnection conn = new DBConnection(DBPath, true))
            {
                SystemManager.Instance.LOGGER.Info("プロジェクトDBパス:" + DBPath);

                // These are the same three queries used in BeforeUpdate, so each pair of tables
                // has matching columns.
                DataTable newSymTable = conn.Execute(QueryPageSymbol);
                DataTable newWireTable = conn.Execute(WireInfoRecord.QueryWireInfo);
                DataTable newWireElementTable = conn.Execute(QueryWireElement);

                // After these calls each diff exposes AllDiff, with per-object state and
                // per-column ValueDiff entries, and still keeps OldTable for rows that no longer
                // exist.
                _diffSymbol.GetDiff(newSymTable);
                _diffWire.GetDiff(newWireTable);
                _diffWireElement.GetDiff(newWireElementTable);

                // The starting list holds one entry per changed symbol row, keyed by page node id
                // and handle, with that row's state and no related handle.
                changedSymbols = _diffSymbol.AllDiff
                    .Select(x => new ChangedSymbol(
                        x.PageNodeId, x.Handle, x.State, null))
                    .ToList();

                // Adds a symbol reached through a wire, or updates one already present. Given a
                // wire from A to B on page 5 where A's Tag changed, it is called with B as the
                // first argument and A as the last. If B is not yet listed, a new None-state entry
                // for B is created carrying A. Otherwise A is appended to B's RelatedHandles
                // unless it is already there.
                Action<string, long, ObjectDiff.eState, string> AddChangedSymbol = (string relatedVal, long pageId, ObjectDiff.eState status, string val) =>
                {
                    if (string.IsNullOrEmpty(relatedVal))
                    {
                        return;
                    }

                    if (!changedSymbols.Any(x => x.PageNodeId == pageId && x.Handle == relatedVal))
                    {
                        changedSymbols.Add(new ChangedSymbol(pageId, relatedVal, status, val));
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(val))
                        {
                            return;
                        }
                        // 更新されたシンボルが既に登録済みの場合はリストのみ更新
                        ChangedSymbol changedSymbol = changedSymbols.Where(x => x.PageNodeId == pageId && x.Handle == relatedVal).FirstOrDefault();
                        if (changedSymbol != null)
                        {
                            if (!changedSymbol.RelatedHandles.Contains(val))
                            {
                                changedSymbol.RelatedHandles.Add(val);
                            }
                        }
                    }
                };

                // Adds the symbols at one end of a changed wire. Both the current and the previous
                // handle value are taken, and duplicates are removed. If a wire's from-handle
                // moved from 1A to 2B, both 1A and 2B are added as None-state entries when they
                // are not yet listed for that page.
                Action<ValueDiff, long> AddWiredSymbol = (ValueDiff val, long pageId) =>
                {
                    List<string> handles = new List<string>();
                    if (val.Current != null)
                    {
                        handles.Add(val.Current.ToString());
                    }
                    if (val.Before != null)
                    {
                        handles.Add(val.Before.ToString());
                    }
                    foreach (string handle in handles.Distinct())
                    {
                        if (!changedSymbols.Any(x => x.PageNodeId == pageId && x.Handle == handle))
                        {
                            changedSymbols.Add(new ChangedSymbol(pageId, handle, ObjectDiff.eState.None, null));
                        }
                    }
                };


                // 配線情報から記号情報を参照
                List<string> RelatedToNewListColumns = new List<string>()
                { 
                    $"{ProjectDBDef.DWG_PageSymbol.Tag}",
                    $"{ProjectDBDef.DWG_PageSymbol.Attributes}",
                };
                // Only symbols whose Tag or Attributes column changed are extended to the symbols
                // at the other end of their wire elements.
                foreach (var symDiff in _diffSymbol.AllDiff)
                {
                    bool changedNewListColumns = symDiff.Values.Any(x => x.HasChange && RelatedToNewListColumns.Contains(x.Name));
                    string handle = symDiff.Handle;
                    long pageNodeId = symDiff.PageNodeId;
                    if (changedNewListColumns)
                    {
                        DataRow[] wiresFromTo = null;
                        DataRow[] wiresToFrom = null;
                        // Added and modified symbols are looked up in the current wire element
                        // table. Deleted symbols are looked up in the snapshot, because their
                        // wires may be gone now.
                        if (symDiff.State == ObjectDiff.eState.Added || symDiff.State == ObjectDiff.eState.Modified)
                        {
                            // The handle is put inside single quotes and the page id is used as a
                            // number in the DataTable.Select filter expression.
                            wiresFromTo = newWireElementTable.Select($"{ProjectDBDef.DWG_WireElement.FromHandle} = '{handle}' AND {ProjectDBDef.DWG_WireElement.PageNodeId} = {pageNodeId}");
                            wiresToFrom = newWireElementTable.Select($"{ProjectDBDef.DWG_WireElement.ToHandle} = '{handle}' AND {ProjectDBDef.DWG_WireElement.PageNodeId} = {pageNodeId}");
                        }
                        else if (symDiff.State == ObjectDiff.eState.Deleted)
                        {
                            wiresFromTo = _diffWireElement.OldTable.Select($"{ProjectDBDef.DWG_WireElement.FromHandle} = '{handle}' AND {ProjectDBDef.DWG_WireElement.PageNodeId} = {pageNodeId}");
                            wiresToFrom = _diffWireElement.OldTable.Select($"{ProjectDBDef.DWG_WireElement.ToHandle} = '{handle}' AND {ProjectDBDef.DWG_WireElement.PageNodeId} = {pageNodeId}");
                        }

                        IEnumerable<WireInfoRecord> wiresFrom = wiresFromTo.AsEnumerable().Select(r => new WireInfoRecord(r));
                        IEnumerable<WireInfoRecord> wiresTo = wiresToFrom.AsEnumerable().Select(r => new WireInfoRecord(r));

                        foreach (WireInfoRecord wire in wiresFrom)
                        {
                            string val = wire.ToSymbolHandle;
                            string relatedVal = wire.FromSymbolHandle;
                            // The lookup matches on handle alone, across all pages. The other
                            // end's handle is recorded on this symbol, and then the other end
                            // itself is added or updated through AddChangedSymbol.
                            ChangedSymbol fromSym = changedSymbols.Where(sym => sym.Handle == relatedVal).FirstOrDefault();
                            if (changedSymbols != null)
                            {
                                if (!string.IsNullOrEmpty(val))
                                {
                                    if (!fromSym.RelatedHandles.Contains(val))
                                    {
                                        fromSym.RelatedHandles.Add(val);
                                    }
                                }
                            }

                            AddChangedSymbol(val, pageNodeId, ObjectDiff.eState.None, relatedVal);
                        }
                        // This mirrors the loop above for wires that end at the changed symbol, so
                        // the from-side symbol is added and linked.
                        foreach (WireInfoRecord wire in wiresTo)
                        {
                            string val = wire.FromSymbolHandle;
                            string relatedVal = wire.ToSymbolHandle;
                            ChangedSymbol toSym = changedSymbols.Where(sym => sym.Handle == relatedVal).FirstOrDefault();
                            if (changedSymbols != null)
                            {
                                if (!string.IsNullOrEmpty(val))
                                {
                                    if (!toSym.RelatedHandles.Contains(val))
                                    {
                                        toSym.RelatedHandles.Add(val);
                                    }
                                }
                            }

                            AddChangedSymbol(val, pageNodeId, ObjectDiff.eState.None, relatedVal);
                        }
                    }
                }

                // 配線名称から線条シンボル参照
                List<string> LineTypeColumns = new List<string>()
                { 
                    $"{ProjectDBDef.DWG_SenbanSymbol.WireName}",
                    $"{ProjectDBDef.DWG_SenbanSymbol.Color}",
                    $"{ProjectDBDef.DWG_SenbanSymbol.Kind}",
                    $"{ProjectDBDef.DWG_SenbanSymbol.Desc}",
                    $"{ProjectDBDef.DWG_SenbanSymbol.Width}",
                    $"{ProjectDBDef.DWG_SenbanSymbol.WireNumberType}",
                };
                // For each changed wire, the symbol at an end is added when that end's handle or
                // terminal number changed, when the wire number changed, or when any line type
                // column changed. Column names come from DWG_WireElement even though the rows come
                // from the wire info query.
                foreach (var wireDiff in _diffWire.AllDiff)
                {
                    bool changedLineType = wireDiff.Values.Any(x => x.HasChange && LineTypeColumns.Contains(x.Name));
                    ValueDiff fromSymbolHandle = wireDiff.GetValue($"{ProjectDBDef.DWG_WireElement.FromHandle}");
                    ValueDiff fromTerminalNo = wireDiff.GetValue($"{ProjectDBDef.DWG_WireElement.FromTerminalNo}");
                    ValueDiff wireNo = wireDiff.GetValue($"{ProjectDBDef.DWG_WireElement.WireNo}");
                    if ((fromSymbolHandle.HasChange || fromTerminalNo.HasChange || wireNo.HasChange) || changedLineType)
                    {
                        AddWiredSymbol(fromSymbolHandle, wireDiff.PageNodeId);
                    }
                    ValueDiff toSymbolHandle = wireDiff.GetValue($"{ProjectDBDef.DWG_WireElement.ToHandle}");
                    ValueDiff toTerminalNo = wireDiff.GetValue($"{ProjectDBDef.DWG_WireElement.ToTerminalNo}");
                    if ((toSymbolHandle.HasChange || toTerminalNo.HasChange || wireNo.HasChange) || changedLineType)
                    {
                        AddWiredSymbol(toSymbolHandle, wireDiff.PageNodeId);
                    }
                }


                // 帳表のデータ要素
                IEnumerable<WireInfoRecord> addWires = newWireTable.AsEnumerable().Select(r => new WireInfoRecord(r));

                // Current and snapshot wires are combined by page and handle. Union keeps the
                // first occurrence, so a wire present in both uses its current row, and deleted
                // wires still appear through the snapshot row.
                IEnumerable<WireInfoRecord> oldWires = _diffWire.OldTable.AsEnumerable().Select(r => new WireInfoRecord(r));

                IEnumerable<WireInfoRecord> wires = addWires.Union(oldWires, new WireInfoRecordComparer());

                // テンポラリ
                IEnumerable<PageSymbolRecord> oldRecords = _diffSymbol.OldTable.AsEnumerable().Select(r => new PageSymbolRecord(r, true));
                // The same merge is done for symbols, so deleted symbols can still supply their
                // location, tag and maker below.
                IEnumerable<PageSymbolRecord> records = newSymTable.AsEnumerable().Select(r => new PageSymbolRecord(r, true)).Union(oldRecords, new PageSymbolRecordComparer());

                // 盤情報更新
                CabinetManager cabiMgr = CabinetManager.GetManager(DBPath, true);

                // 帳表用の情報を追加
                foreach (ChangedSymbol sym in changedSymbols)
                {
                    // 設置場所(プロパティ情報登録部設定名)
                    PageSymbolRecord rec = records.Where(x => x.PageNodeId == sym.PageNodeId && x.Handle == sym.Handle).FirstOrDefault();
                    // An entry whose page and handle match no current or snapshot symbol row is
                    // logged and keeps no report details.
                    if (rec == null)
                    {
                        SystemManager.Instance.LOGGER.Warn("PageSymbolRecord is null.");
                        continue;
                    }

                    // This location may be replaced below by the parent board's or cabinet's
                    // location for devices.
                    sym.Location = rec.LocationNo;

                    // タグ (設備符号1+設備符号2+設備機器番号)
                    sym.Tag = rec.Tag;

                    // シンボルグループ種別
                    sym.SymbolGroup = rec.SymbolGroupType;

                    sym.Maker = rec.Maker;

                    sym.CatalogNo = rec.CatalogNo;

                    // 配線情報
                    // このシンボルに関係する配線情報
                    IEnumerable<WireInfoRecord> filteredWires = wires.Where(r => r.PageNodeId == sym.PageNodeId && r.Handle != sym.Handle);

                    // こちらに入ってくる
                    IEnumerable<WireInfoRecord> toWires = filteredWires.Where(w => w.ToSymbolHandle == sym.Handle && w.ToPoint.HasValue);

                    // This is kept as a list because paired outgoing wires are removed from it
                    // while pairing.
                    List<WireInfoRecord> fromWires = filteredWires.Where(w => w.FromSymbolHandle == sym.Handle).ToList();

                    // Each incoming wire with a ToPoint becomes one terminal pair. An outgoing
                    // wire is paired with it when its start X equals the incoming end X, or its
                    // start Y equals the incoming end Y, within 0.0001. For example, an end at
                    // (100, 50) pairs with a start at (100, 80). Each side takes its state from
                    // the wire diff when that wire changed.
                    foreach (WireInfoRecord fromWire in toWires) // from を toに変更
                    {
                        SymbolTerminal stTo = new SymbolTerminal(fromWire.ToTerminalNo, fromWire.WireNo);
                        ObjectDiff toDiff = _diffWire.AllDiff.FirstOrDefault(
                            x => x.PageNodeId == fromWire.PageNodeId && x.Handle == fromWire.Handle);
                        if (toDiff != null)
                        {
                            stTo.Status = toDiff.State;
                        }

                        SymbolTerminal stFrom = null;
                        // こちらから出て行く
                        WireInfoRecord toWire = fromWires.FirstOrDefault(to =>
                            (MathUtility.IsEqualReal((double)fromWire.ToX, to.FromX, 0.0001) || MathUtility.IsEqualReal((double)fromWire.ToY, to.FromY, 0.0001))
                            );
                        // When no outgoing wire lines up, the pair is stored with only the To
                        // side.
                        if (toWire != null)
                        {
                            stFrom = new SymbolTerminal(toWire.FromTerminalNo, toWire.WireNo);
                            ObjectDiff fromDiff = _diffWire.AllDiff.FirstOrDefault(
                                x => x.PageNodeId == toWire.PageNodeId && x.Handle == toWire.Handle);
                            if (fromDiff != null)
                            {
                                stFrom.Status = fromDiff.State;
                            }
                            // The paired wire is removed so each outgoing wire is used in at most
                            // one pair. Wires never paired are handled in the next loop.
                            fromWires.Remove(toWire);
                        }

                        sym.FromToList.Add(new TerminalFromTo(stTo, stFrom));
                    }
                    // Outgoing wires left over become pairs with no To side.
                    foreach (WireInfoRecord toWire in fromWires)
                    {
                        SymbolTerminal stFrom = new SymbolTerminal(toWire.FromTerminalNo, toWire.WireNo);
                        ObjectDiff fromDiff = _diffWire.AllDiff.FirstOrDefault(
                            x => x.PageNodeId == toWire.PageNodeId && x.Handle == toWire.Handle);
                        if (fromDiff != null)
                        {
                            stFrom.Status = fromDiff.State;
                        }
                        sym.FromToList.Add(new TerminalFromTo(null, stFrom));
                    }

                    // 機器の所属
                    if (sym.SymbolGroup == SymbolGroupType.Device && !string.IsNullOrEmpty(rec.ParentHandle))
                    {
                        // A device with a parent handle takes its location from that board. The
                        // board is looked up in the current cabinet data first, then in the
                        // snapshot, so deleted boards still resolve.
                        var parent = cabiMgr.GetBoard(rec.PageNodeId, rec.ParentHandle);
                        if (parent == null)
                        {
                            // 削除された場合記録しているデータベース情報から取得する
                            parent = _beforeBoards.FirstOrDefault(b => b.PageNodeId == rec.PageNodeId && b.Handle == rec.ParentHandle);
                        }
                        if (parent != null)
                        {
                            // ダミーの場合は親キャビネットを所属に設定する
                            string parentLoc = parent.Location;
                            // The board's own location is used unless the board has a parent that
                            // is not a dummy, in which case the parent's location replaces it.
                            if (parent.Parent != null && !parent.Parent.IsDummy)
                            {
                                parentLoc = parent.Parent.Location;
                            }

                            sym.Location = parentLoc;
                        }
                    }
                }

                // ケーブル
                changedSymbols.AddRange(GetCableChanges(_beforeCable, changedSymbols, addWires, conn));

                // 盤、キャビネット
                changedSymbols.AddRange(GetCabinetChanges(_beforeBoards, _beforeCabinets, cabiMgr));




                // 帳票の対象のデータを取得
                DataTable reportDataTable = conn.Execute(DBTreeManager.QueryReport);
                // Rows that FromDataRow cannot read come back as null and are skipped. The
                // category checks that follow decide which change kinds each report can list.
                IEnumerable<ReportXData> reportDatas = reportDataTable.AsEnumerable().Select(r => ReportXData.FromDataRow(r));
                // Buhin reports take only parts-list targets. BuhinShukei and NetList take only
                // Device group entries. CableList takes only cable items. Every other category has
                // no filter here.
                foreach (var report in reportDatas)
                {
                    if (report == null)
                    {
                        continue;
                    }

                    foreach (var sym in changedSymbols)
                    {
                        // 表示対象か
                        if (report.Category == EVNETO.ProjectObject.SheetAttribute.Category.Buhin && !sym.IsPartsListTarget)
                        {
                            continue;
                        }
                        if ((report.Category == EVNETO.ProjectObject.SheetAttribute.Category.BuhinShukei
                            || report.Category == EVNETO.ProjectObject.SheetAttribute.Category.NetList)
                            && sym.SymbolGroup != SymbolGroupType.Device)
                        {
                            continue;
                        }
                        if (report.Category == EVNETO.ProjectObject.SheetAttribute.Category.CableList && sym.ItemType != ChangedSymbol.eItemType.Cable)
                        {
                            continue;
                        }

                        // 新規追加
                        if (sym.Status == ObjectDiff.eState.Added)
                        {
                            // An added item is linked only when it meets the report condition and
                            // the report does not already hold it.
                            if (report.IsMatchCondition(sym))
                            {
                                if (!report.HasSymbol(sym))
                                {
                                    sym.ReportHandles.Add(new ReportHandle(report.ReportHandle, report.Category));
                                }
                            }
                        }
                        else
                        {
                            // A modified, deleted or None-state item is linked when the report
                            // already lists its handle or when it meets the condition. Items a
                            // report used to show are therefore flagged even if they no longer
                            // match.
                            if ((report.Symbols.Any(x => sym.IsSameHandle(x.Id))
                                 || report.IsMatchCondition(sym)))
                            {
                                sym.ReportHandles.Add(new ReportHandle(report.ReportHandle, report.Category));
                            }
                        }
                    }
                }

                // 図枠名称、図番情報
                DataTable pageTable = conn.Execute(DBTreeManager.QueryPage);

                // テンポラリDB
                List<ChangedSymbol> filteredSymbols = null;

                // The temporary DB is opened separately from the project connection. MergeWithDB
                // reads, rewrites and saves its DIFF table.
                using (DBConnectionAdapter adapter = new DBConnectionAdapter(TempDBPath))
                {
                    filteredSymbols = MergeWithDB(changedSymbols, reportDatas, adapter, pageTable);
                }

                // ChangedSymbols is the full stored list after filtering. CurrentChangedSymbols
                // keeps only the items that also appear in this run's list, using ChangedSymbol's
                // equality.
                ChangedSymbols = filteredSymbols;
                CurrentChangedSymbols = filteredSymbols.Intersect(changedSymbols);

                // 取得した結果からハンドルに該当するシンボルを紐づけ
                bool ret = true;
                // Turns RelatedHandles into object links within this run's list. Matching is by
                // handle alone, and a symbol is added once even if its handle is repeated.
                foreach (ChangedSymbol sym in changedSymbols)
                {
                    List<string> handles = sym.RelatedHandles;
                    foreach (string relatedHandle in handles)
                    {
                        if (!string.IsNullOrEmpty(relatedHandle))
                        {
                            ChangedSymbol add = changedSymbols.Where(x => x.Handle == relatedHandle).FirstOrDefault();
                            if (add != null)
                            {
                                if (!sym.RelatedSymbols.Contains(add))
                                {
                                    sym.RelatedSymbols.Add(add);
                                }
                            }
                        }
                    }
                }
                // A run that gets this far always returns true.
                return ret;
            }
        }

        /// <summary>
        /// ケーブル情報取得
        /// </summary>
        /// <param name="oldCables"></param>
        /// <param name="changedSymbols"></param>
        /// <param name="wires"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        private IEnumerable<ChangedSymbol> GetCableChanges(IEnumerable<CableRecord> oldCables, IEnumerable<ChangedSymbol> changedSymbols, IEnumerable<WireInfoRecord> wires, DBConnection conn)
        {
            // Finds cable changes by comparing the snapshot with a fresh read. Added means the
            // EVNETOId matches no snapshot cable. Removed means the snapshot cable matches no
            // remaining current cable. Modified means a remaining current cable either touches a
            // changed symbol on its page or has values equal to no snapshot cable. Each result is
            // tagged as a cable item.
            List<CableRecord> curCables = CableRecord.GetRecords(conn);

            // 追加分
            List<CableRecord> addedItems = new List<CableRecord>();
            // Added cables are taken out of the current list so that the removed and modified
            // passes see only cables that existed before.
            addedItems.AddRange(curCables.Where(cur => !oldCables.Any(old => old.EVNETOId.IsSameHandle(cur.EVNETOId))));

            // 追加分削除
            curCables.RemoveAll(cur => addedItems.Contains(cur));

            // 削除分
            List<CableRecord> removedItems = oldCables.ToList();
            removedItems.RemoveAll(old => curCables.Any(cur => cur.EVNETOId.IsSameHandle(old.EVNETOId)));

            // 変更分
            List<CableRecord> modifedItems = new List<CableRecord>();
            foreach (CableRecord cur in curCables)
            {
                // Segment handles are put in single quotes, with embedded quotes doubled, and
                // joined for an SQL IN list. For example, a and b'c give 'a','b''c'.
                string handles = String.Join(",", cur.SegmentHandles.Select(x => $"'{x?.Replace("'", "''")}'"));
                string wireQuery = $"SELECT {ProjectDBDef.DWG_WireElement.FromHandle}," +
                                      $"{ProjectDBDef.DWG_WireElement.ToHandle}" +
                                      $" FROM {ProjectDBDef.TableNames.DWG_WireElement}" +
                                      $" WHERE " + $"{ProjectDBDef.DWG_WireElement.PageNodeId} = {cur.PageNodeId} AND " +
                                      $"{ProjectDBDef.DWG_WireElement.Handle} IN ({handles})";
                // The wire elements of the cable's segments give the symbols at both ends. Null
                // and DBNull handles are skipped.
                var wireTable = conn.Execute(wireQuery);
                List<string> symbolHandles = new List<string>();
                foreach(var row in wireTable.AsEnumerable())
                {
                    var handleObj = row[ProjectDBDef.DWG_WireElement.FromHandle.ToString()];
                    if (handleObj != null && handleObj != DBNull.Value)
                    {
                        symbolHandles.Add(handleObj.ToString());
                    }
                    handleObj = row[ProjectDBDef.DWG_WireElement.ToHandle.ToString()];
                    if (handleObj != null && handleObj != DBNull.Value)
                    {
                        symbolHandles.Add(handleObj.ToString());
                    }
                }

                // A cable counts as modified when a changed symbol on its page is one of its
                // terminals, one of its segments, or a symbol at a segment end.
                if (changedSymbols.Any(sym => sym.PageNodeId == cur.PageNodeId && 
                    (cur.TerminalHandles.Contains(sym.Handle) || 
                     cur.SegmentHandles.Contains(sym.Handle) ||
                     symbolHandles.Contains(sym.Handle))))
                {
                    modifedItems.Add(cur);
                }
                else
                {
                    //  比較判定
                    if (!oldCables.Any(old => cur.IsSameValues(old)))
                    {
                        modifedItems.Add(cur);
                    }
                }
            }

            // Entries are built from the three disjoint lists with the matching state, then given
            // the details the diff lists do not carry.
            Dictionary<CableRecord, ChangedSymbol> changedCables = new Dictionary<CableRecord, ChangedSymbol>();
            foreach (CableRecord addItem in addedItems)
            {
                ChangedSymbol changedSym = new ChangedSymbol(addItem.EVNETOId, ObjectDiff.eState.Added, null);
                changedCables[addItem] = changedSym;
            }
            foreach (CableRecord delItem in removedItems)
            {
                ChangedSymbol changedSym = new ChangedSymbol(delItem.EVNETOId, ObjectDiff.eState.Deleted, null);
                changedCables[delItem] = changedSym;
            }
            foreach (CableRecord modItem in modifedItems)
            {
                ChangedSymbol changedSym = new ChangedSymbol(modItem.EVNETOId, ObjectDiff.eState.Modified, null);
                changedCables[modItem] = changedSym;
            }

            foreach(var pair in changedCables)
            {
                CableRecord rec = pair.Key;
                // 差分リストにない情報を設定する
                pair.Value.Tag = rec.Tag;
                pair.Value.Location = rec.Location;
                // Primary cables get the Primary group. All other cables get Normal.
                pair.Value.SymbolGroup = rec.IsPrimary ? SymbolGroupType.Primary : SymbolGroupType.Normal;
                pair.Value.ItemType = ChangedSymbol.eItemType.Cable;
            }

            // These entries are appended to DetectDiff's list before report linking.
            return changedCables.Values;
        }

        // 盤情報は削除した場合キャビネットに移行するように仕様変更
        // キャビネットに戻さないと削除検知ができない
        private IEnumerable<ChangedSymbol> GetCabinetChanges(IEnumerable<InnerBoard> oldBoards, IEnumerable<CabinetShape> oldCabinets, CabinetManager cabiMgr)
        {
            // Each snapshot board is checked against the current cabinet data. Missing means
            // Deleted. A different name or face, or a W, H or T difference over 0.0001, means
            // Modified. Location comes from the snapshot parent cabinet's name.
            List<ChangedSymbol> changes = new List<ChangedSymbol>();
            foreach(InnerBoard oldBoard in oldBoards)
            {
                ChangedSymbol changedSym = null;

                CabinetShape oldCabinet = oldCabinets.FirstOrDefault(x => x.PageNodeId == oldBoard.ParentPageNodeId && x.Handle == oldBoard.ParentHandle);

                // Boards are matched on their own page node id and handle. The parent cabinet is
                // matched on the board's parent page node id and parent handle.
                InnerBoard curBoard = cabiMgr.GetBoard(oldBoard.PageNodeId, oldBoard.Handle);

                // 削除された
                if (curBoard == null)
                {
                    changedSym = new ChangedSymbol(oldBoard.PageNodeId, oldBoard.Handle, ObjectDiff.eState.Deleted, null);
                }
                else
                {
                    // 変更あり
                    if (oldBoard.Name != curBoard.Name
                        || oldBoard.Face != curBoard.Face
                        || !MathUtility.IsEqualReal(oldBoard.W, curBoard.W, 0.0001)
                        || !MathUtility.IsEqualReal(oldBoard.H, curBoard.H, 0.0001)
                        || !MathUtility.IsEqualReal(oldBoard.T, curBoard.T, 0.0001))
                    {
                        changedSym = new ChangedSymbol(oldBoard.PageNodeId, oldBoard.Handle, ObjectDiff.eState.Modified, null);
                    }
                }

                if (changedSym != null)
                {
                    changedSym.ItemType = ChangedSymbol.eItemType.InnerBoard;
                    changedSym.Tag = oldBoard.Name;
                    changedSym.Location = oldCabinet != null ? oldCabinet.Name : null;
                    changedSym.SymbolGroup = SymbolGroupType.Device;
                    changes.Add(changedSym);
                }
            }

            // 内部盤一覧
            List<InnerBoard> addedBoards = cabiMgr.CabinetShapes.SelectMany(x => x).ToList();

            // 追加された
            addedBoards.RemoveAll(cur => oldBoards.Any(old => old.PageNodeId == cur.PageNodeId && old.Handle == cur.Handle));
            // Added boards take their location from the current parent cabinet's name, or null
            // when they have none.
            foreach (InnerBoard curBoard in addedBoards)
            {
                ChangedSymbol changedSym = new ChangedSymbol(curBoard.PageNodeId, curBoard.Handle, ObjectDiff.eState.Added, null);
                // 差分リストにない情報を設定する
                changedSym.ItemType = ChangedSymbol.eItemType.InnerBoard;
                changedSym.Tag = curBoard.Name;
                changedSym.Location = curBoard.Parent != null ? curBoard.Parent.Name : null;
                changedSym.SymbolGroup = SymbolGroupType.Device;
                changes.Add(changedSym);
            }

            // キャビネット情報
            foreach (CabinetShape oldCabinet in oldCabinets)
            {
                ChangedSymbol changedSym = null;

                CabinetShape curShape = cabiMgr.CabinetShapes.FirstOrDefault(x => x.PageNodeId == oldCabinet.PageNodeId && x.Handle == oldCabinet.Handle);
                if (curShape == null)
                {
                    // 削除された
                    changedSym = new ChangedSymbol(oldCabinet.PageNodeId, oldCabinet.Handle, ObjectDiff.eState.Deleted, null);
                }
                else
                {
                    // 変更あり
                    if (oldCabinet.Name != curShape.Name
                        || !MathUtility.IsEqualReal(oldCabinet.W, curShape.W, 0.0001)
                        || !MathUtility.IsEqualReal(oldCabinet.H, curShape.H, 0.0001)
                        || !MathUtility.IsEqualReal(oldCabinet.D, curShape.D, 0.0001)
                        || !MathUtility.IsEqualReal(oldCabinet.T, curShape.T, 0.0001))
                    {
                        changedSym = new ChangedSymbol(oldCabinet.PageNodeId, oldCabinet.Handle, ObjectDiff.eState.Modified, null);
                    }
                }

                if (changedSym != null)
                {
                    changedSym.ItemType = ChangedSymbol.eItemType.Cabinet;
                    changedSym.Tag = oldCabinet.Name;
                    changedSym.Location = oldCabinet.Name;
                    changedSym.SymbolGroup = SymbolGroupType.Device;
                    changes.Add(changedSym);
                }
            }

            // Every entry returned here is in the Device group.
            return changes;
        }


        /// <summary>
        /// Stamps each change with the project DB path and its page name, using NodeId and NodeName
        /// from the page table. A missing NodeId reads as -1. A page id with no row gets a fixed
        /// placeholder name. The name query is deferred, so its rows are re-read for each symbol.
        /// </summary>
        private static void SetPageInfo(List<ChangedSymbol> changedSymbols, DataTable pageTbl, string dbPath)
        {
            var pageNames = pageTbl.AsEnumerable().Select(r =>
            {
                long nodeId = Misc.GetLong(r, "NodeId", -1);
                string nodeName = Misc.GetString(r, "NodeName");
                return new { Id = nodeId, Name = nodeName };
            });

            changedSymbols
                .ForEach(x =>
                {
                    // 変更記号が所属するページノードIDの情報を持たせておく
                    x.DBPath = dbPath;
                    var pageName = pageNames.Where(p => p.Id == x.PageNodeId).FirstOrDefault();
                    x.PageName = pageName == null ? "*不明*" : pageName.Name;
                });
        }

        /// <summary>
        /// Writes one edited change back to the temporary DB. A None-state change with no terminal
        /// pair that carries a non-None state is deleted. Otherwise the row is overwritten with
        /// ToItemArray. Returns false when no row matches the page node id and TypedHandle.
        /// </summary>
        public static bool UpdateDBChangedSymbolRecord(ChangedSymbol sym)
        {
            // 削除対象
            bool isRemove = false;
            // Only None-state entries can be removed. An entry with any state of its own is always
            // rewritten.
            if (sym.Status == ObjectDiff.eState.None)
            {
                // ハンドルの変更のみ
                if (!sym.FromToList.Any(x => (x.From != null && x.From.Status != ObjectDiff.eState.None)
                                         || (x.To != null && x.To.Status != ObjectDiff.eState.None)))
                {
                    // 配線接続情報がない場合
                    isRemove = true;
                }
            }

            // The temporary DB path is derived from the DB path stored on the change itself, not
            // from an instance.
            using (DBConnectionAdapter adapter = new DBConnectionAdapter(EVNETO.ProjectObject.ProjectNode.GetTemporaryDBPath(sym.DBPath)))
            {
                // Quotes in TypedHandle are doubled so the value stays inside the SQL string
                // literal.
                DataTable table = adapter.Execute(ChangedSymbol.QueryTempTable
                    + $" WHERE PageNodeId = {sym.PageNodeId} AND Handle = '{sym.TypedHandle?.Replace("'", "''")}'");

                if (table == null || table.Rows.Count == 0)
                {
                    return false;
                }

                // Only the first matching row is updated or deleted.
                DataRow row = table.Rows[0];
                if (isRemove)
                {
                    row.Delete();
                }
                else
                {
                    row.ItemArray = sym.ToItemArray();
                }
                // Update writes either the deletion or the new values.
                adapter.Update(table);
            }

            return true;
        }

        // テーブル への保存は分かりやすく一旦全データ削除→新規追加にした
        public List<ChangedSymbol> MergeWithDB(IEnumerable<ChangedSymbol> changedSymbols, IEnumerable<ReportXData> reportDatas, DBConnectionAdapter adapter, DataTable pageTbl)
        {
            // テンポラリテーブルがなければ作る
            adapter.ExecuteNonQuery(ChangedSymbol.QueryCreateTempTable);

            // An older DIFF_Symbol table gets the SymbolGroupType column here. Any failure is
            // ignored, which leaves the table as it was.
            try
            {
                // 接続先、集計のみの場合フィールドが無いのでエラーになる
                // テーブルがあるか
                var fieldNames = adapter.GetFieldNames("DIFF_Symbol");
                if (fieldNames != null)
                {
                    // フィールドがあるか
                    bool hasField = fieldNames.AsEnumerable().Any(name => name == ChangedSymbol.DiffSymbolColumns.SymbolGroupType.ToString());
                    if (!hasField)
                    {
                        adapter.ExecuteNonQuery(AddGroupTypeColumn);
                    }
                }
            }
            catch(Exception)
            {
            }


            DataTable tempTable = adapter.Execute(ChangedSymbol.QueryTempTable);

            // Unreadable rows are skipped instead of clearing the table, unlike the idle-time
            // check.
            List<ChangedSymbol> dbRecs = tempTable.AsEnumerable()
                                                  .Select(r => ChangedSymbol.ParseRow(r))
                                                  .Where(x => x != null)
                                                  .ToList();

            if (changedSymbols == null)
            {
                return dbRecs;
            }

            // 新しい情報をデータベースに反映する
            foreach (ChangedSymbol item in changedSymbols)
            {
                // 既に保存されている情報があるか
                ChangedSymbol dbItem = dbRecs.FirstOrDefault(x => x.IsSameHandle(item));
                // A change not stored yet is appended as the same object, so it can appear in
                // CurrentChangedSymbols.
                if (dbItem == null)
                {
                    // 未保存
                    dbRecs.Add(item);
                    continue;
                }


                // 今までの状態と現在の状態のをかけ合わせる
                dbItem.Status = UpdateState(dbItem.Status, item.Status);

                // 端子情報
                foreach (TerminalFromTo fromTo in dbItem.FromToList)
                {
                    // A stored pair without a From side takes the From of the new pair whose To
                    // has the same Index. A stored pair without a To side takes the To of the new
                    // pair whose From has the same Index.
                    if (fromTo.From == null)
                    {
                        TerminalFromTo newFromTo = item.FromToList.FirstOrDefault(ft => ft.To != null && ft.To.Index == fromTo.To.Index);
                        if (newFromTo != null)
                        {
                            fromTo.SetFrom(newFromTo.From);
                        }
                    }
                    else if (fromTo.To == null)
                    {
                        TerminalFromTo token = item.FromToList.FirstOrDefault(ft => ft.From != null && ft.From.Index == fromTo.From.Index);
                        if (token != null)
                        {
                            fromTo.SetTo(token.To);
                        }
                    }
                }

                // New pairs are appended only when the new list is longer. Within it, a pair is
                // added only if no stored pair has a From or To with the same Index.
                if (dbItem.FromToList.Count < item.FromToList.Count)
                {
                    // 新規のリストを追加
                    foreach (TerminalFromTo fromTo in item.FromToList)
                    {
                        if (fromTo.From != null)
                        {
                            if (!dbItem.FromToList.Any(x => x.From != null && x.From.Index == fromTo.From.Index))
                            {
                                dbItem.FromToList.Add(new TerminalFromTo(fromTo));
                            }
                        }
                        else
                        {
                            if (fromTo.To != null && !dbItem.FromToList.Any(x => x.To != null && x.To.Index == fromTo.To.Index))
                            {
                                dbItem.FromToList.Add(new TerminalFromTo(fromTo));
                            }
                        }
                    }
                }

                // 終端同士を結合
                var froms = dbItem.FromToList.SelectMany(x => new SymbolTerminal[] { x.From, x.To } ).ToList();
                // This list holds every terminal of the stored record. The next list holds every
                // terminal of the new change.
                froms.RemoveAll(x => x == null);

                var tos = item.FromToList.SelectMany(x => new SymbolTerminal[] { x.From, x.To } ).ToList();
                tos.RemoveAll(x => x == null);

                // 全消し
                if (froms.Count == 0)
                {
                    dbItem.FromToList.AddRange(item.FromToList);
                }
                else
                {
                    // Each new terminal updates the first stored terminal with the same Index or
                    // the same wire number. That terminal's state is merged by UpdateState and its
                    // wire number is replaced.
                    foreach (SymbolTerminal term in tos)
                    {
                        // 同じ端子、線名情報 - 方向配線用でindex部と端子番号か
                        SymbolTerminal fromTerm = froms.FirstOrDefault(t => t.Index == term.Index || t.WireNumber == term.WireNumber);
                        if (fromTerm != null)
                        {
                            fromTerm.Status = UpdateState(fromTerm.Status, term.Status);
                            fromTerm.WireNumber = term.WireNumber;
                        }
                    }
                }

                // Descriptive fields always take this run's values.
                dbItem.Location = item.Location;
                dbItem.SymbolGroup = item.SymbolGroup;
                dbItem.Maker = item.Maker;
                dbItem.CatalogNo = item.CatalogNo;
                dbItem.Tag = item.Tag;

                // 帳票に出力しなくなったものをリストから消す
                // 同じ所属先だけの帳票がなくなった場合
                // 完全削除するとUndo/Redo整合性が取れない可能性が出るので帳票ハンドルはApplyで更新する
                dbItem.ReportHandles.Clear();
                // Report links are replaced with this run's links rather than merged.
                dbItem.ReportHandles.AddRange(item.ReportHandles);
            }

            // さらに帳表が出力しない記号はテンポラリDBに表示しない
            IEnumerable<IJEObjId> repHandles = reportDatas.Select(rep => rep.ReportHandle);
            dbRecs.ForEach(sym =>
            {
                // Links to reports that no longer appear among this run's report rows are removed,
                // by page node id and handle.
                sym.ReportHandles.RemoveAll(rep => !repHandles.Any(rh => rh.PageNodeId == rep.PageNodeId && rh.Handle == rep.Handle));
            });

            // 表示対象リストを作成
            var refHandles = reportDatas.SelectMany(rep => rep.Symbols).Distinct();

            // 帳票に表示対象がないレコードを除外
            List<ChangedSymbol> filteredDbRecs = new List<ChangedSymbol>(dbRecs);
            // Records left with no report link are dropped, so after the rewrite they are gone
            // from the temporary DB.
            filteredDbRecs.RemoveAll(x => !x.ReportHandles.Any());


            //更新前の段階で、Filterで絞った記号のページノードを加える。
            SetPageInfo(filteredDbRecs, pageTbl, DBPath);


            // 全てのデータを削除
            foreach (var r in tempTable.AsEnumerable())
            {
                // Every stored row is marked deleted. The filtered records are then added as new
                // rows, and a single Update writes both.
                r.Delete();
            }
            

            // アイテムを生成しテーブルに登録
            foreach (ChangedSymbol sym in filteredDbRecs)
            {
                object[] itemArray = sym.ToItemArray();                
                tempTable.Rows.Add(itemArray);
            }

            // insertを1行ずつやると、フィールドの値が一部置き換わるなど、うまくいかないので、Uodate使用。
            //異なるスレッド間のエラーの可能性あり。更新を行う更新前天ダイアログの開く、ショートカットキーで開く。個別に更新する。
            int insertCount = tempTable.Rows.Count;

            // The returned list is the one that was written, with page names set.
            adapter.Update(tempTable);
            //この更新処理がネットワーク環境でエラーになる。
            
            return filteredDbRecs;
        }

        /// <summary>
        /// Combines a stored change state with a new one. Equal states stay the same, and None on
        /// either side yields the other. Added then Modified gives Added. Added then Deleted gives
        /// None. Modified then Deleted gives Deleted. Modified then Added gives Modified. Deleted
        /// then Modified gives Modified. Deleted then Added gives None. Any other pair yields the
        /// new state.
        /// </summary>
        private static ObjectDiff.eState UpdateState(ObjectDiff.eState before, ObjectDiff.eState after)
        {
            if (before == after)
            {
                return before;
            }

            // クロス
            if (before == ObjectDiff.eState.None)
            {
                return after;
            }
            else if (after == ObjectDiff.eState.None)
            {
                return before;
            }

            // 追加　-> (修正、削除
            if (before == ObjectDiff.eState.Added)
            {
                if (after == ObjectDiff.eState.Modified)
                {
                    return ObjectDiff.eState.Added;
                }
                else if (after == ObjectDiff.eState.Deleted)
                {
                    return ObjectDiff.eState.None;
                }
            }
            // 修正 -> (削除、追加
            else if (before == ObjectDiff.eState.Modified)
            {
                if (after == ObjectDiff.eState.Deleted)
                {
                    return ObjectDiff.eState.Deleted;
                }
                else if (after == ObjectDiff.eState.Added)
                {
                    return ObjectDiff.eState.Modified;
                }
            }
            // 削除 -> (修正、追加
            else if (before == ObjectDiff.eState.Deleted)
            {
                if (after == ObjectDiff.eState.Modified)
                {
                    return ObjectDiff.eState.Modified;
                }
                else if (after == ObjectDiff.eState.Added)
                {
                    return ObjectDiff.eState.None;
                }
            }

            return after;
        }

        /// <summary>
        /// Wire records are equal when page node id and handle match. This lets Union merge current
        /// and snapshot wires.
        /// </summary>
        private class WireInfoRecordComparer : IEqualityComparer<WireInfoRecord>
        {
            // ページノードIDとハンドルが同じなら同一
            public bool Equals(WireInfoRecord x, WireInfoRecord y)
            {
                //Check whether the compared objects are null.
                if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                    return false;

                // A null on either side compares unequal, even when both are null.
                return x.PageNodeId == y.PageNodeId && x.Handle == y.Handle;
            }

            // If Equals() returns true for a pair of objects  
            // then GetHashCode() must return the same value for these objects.
            public int GetHashCode(WireInfoRecord obj)
            {
                //Check whether the object is null
                if (Object.ReferenceEquals(obj, null)) return 0;
                // The hash XORs the page id hash with the handle hash, so records that are equal
                // always hash alike.
                return obj.PageNodeId.GetHashCode() ^ obj.Handle.GetHashCode();
            }
        }
        /// <summary>
        /// Symbol records are equal when page node id and handle match. The snapshot row and the
        /// current row of the same symbol collapse to the current one in Union.
        /// </summary>
        private class PageSymbolRecordComparer : IEqualityComparer<PageSymbolRecord>
        {
            // ページノードIDとハンドルが同じなら同一
            public bool Equals(PageSymbolRecord x, PageSymbolRecord y)
            {
                //Check whether the compared objects are null.
                if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                    return false;

                // A null on either side compares unequal.
                return x.PageNodeId == y.PageNodeId && x.Handle == y.Handle;
            }

            // If Equals() returns true for a pair of objects  
            // then GetHashCode() must return the same value for these objects.
            public int GetHashCode(PageSymbolRecord obj)
            {
                //Check whether the object is null
                if (Object.ReferenceEquals(obj, null)) return 0;
                // The hash combines the same two fields that Equals compares.
                return obj.PageNodeId.GetHashCode() ^ obj.Handle.GetHashCode();
            }
        }
    }
}
