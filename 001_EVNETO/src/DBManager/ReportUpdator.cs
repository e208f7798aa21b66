/*
 * Applies symbol changes to report tables stored as XData in page drawings, and mirrors the result
 * into the project SQLite database. UpdateAll and UpdateReport group each symbol's report handles
 * by page node and pass each page to UpdateReportImpl. That method edits single reports in place
 * and hands multi-page report sets to UpdateReportSet. Once a report is written, its handle is
 * removed from every symbol involved. A symbol whose handle list becomes empty has its diff states
 * cleared through EraseDiffSymbolFromDB. ChangedSymbol and ReportHandle carry the pending state
 * and convert it to and from DIFF_Symbol rows and bracketed handle strings.
 */
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using static EVNETO.ProjectObject.SheetAttribute;
using EVNETO.Report.Editor;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using IJEApp = EVNETO.Common.IJEApp;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.DBManager
{
    /// <summary>
    /// Stateless entry points; every call works on the active document plus the drawings and
    /// database named by the symbols passed in.
    /// </summary>
    static public class ReportUpdator
    {
        /// <summary>
        /// Updates every report referenced by any of the symbols, holding a write lock on the
        /// active document for the whole run when one exists; the lock is released in the finally
        /// block even if an update throws.
        /// </summary>
        static internal void UpdateAll(IEnumerable<ChangedSymbol> symbols)
        {
            IJEApp.SystemManager.Instance.LOGGER.Debug("Start");
            var doc = Application.DocumentManager.MdiActiveDocument;
            DocumentLock docLock = null;
            if (doc != null) {
                IJEApp.SystemManager.Instance.LOGGER.Debug("Start operation UpdateReport");
                docLock = doc.LockDocument(DocumentLockMode.Write, "UpdateReport", "UpdateReport", false);
            }
            try {
            // Symbols are grouped by project database first, because each page's DWG path and DB
            // connection are resolved from that path.
            foreach (var dbGroup in symbols.GroupBy(x => x.DBPath)) {
                IJEApp.SystemManager.Instance.LOGGER.Debug("ProjectDB " + dbGroup.Key);
                // Report handles from all symbols of one database are merged, then grouped by page
                // so each drawing is opened once per group.
                var reports = dbGroup.SelectMany(x => x.ReportHandles).Distinct();
                foreach (var rep in reports.GroupBy(r => r.PageNodeId)) {
                    // The symbol filter is a lazy Where, so it is re-evaluated every time
                    // UpdateReportImpl enumerates it; handles removed during processing can change
                    // which symbols a later enumeration yields.
                    UpdateReportImpl(rep.Key, rep,
                        symbols.Where(x => rep.Any(r => x.HasReportHandle(r))),
                        dbGroup.Key);
                }
            }

            // Regen document
            if (doc != null) {
                IJEApp.SystemManager.Instance.LOGGER.Debug("Regen document.");
                // Regen runs only after all pages are processed and before the lock is disposed,
                // so the display refresh still happens under the write lock.
                doc.Editor.Regen();
            }
            } finally {
                if (docLock != null) docLock.Dispose();
            }

            IJEApp.SystemManager.Instance.LOGGER.Debug("end");
        }

        /// <summary>
        /// Updates the reports of a single symbol, optionally limited to the given categories;
        /// exceptions are logged rather than rethrown.
        /// </summary>
        static internal void UpdateReport(ChangedSymbol sym, IEnumerable<Category> categories = null)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            DocumentLock docLock = null;
            if (doc != null) {
                docLock = doc.LockDocument(DocumentLockMode.Write, "UpdateReport", "UpdateReport", false);
            }
            try {
                // ToList snapshots the page groups, because UpdateReportImpl removes entries from
                // sym.ReportHandles while this loop is still running.
                foreach (var rep in sym.ReportHandles.GroupBy(x => x.PageNodeId).ToList()) {
                    UpdateReportImpl(rep.Key, rep, new List<ChangedSymbol>() { sym }, sym.DBPath, categories);
                }
            } catch (Exception ex) {
                IJEApp.SystemManager.Instance.LOGGER.Error(ex);
            }
            if (docLock != null) docLock.Dispose();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal, e.g.
        /// O'Neil becomes O''Neil; a null input returns null.
        /// </summary>
        static private string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Processes every report handle on one page. Single reports are edited through the page
        /// drawing opened here, while report sets are delegated to UpdateReportSet, which opens its
        /// own drawings. Handled reports are removed from the symbols, and the page drawing is
        /// closed at the end if it is still open.
        /// </summary>
        static private void UpdateReportImpl(
            long pageNodeId, IEnumerable<ReportHandle> reports,
            IEnumerable<ChangedSymbol> symbols, string dbPath, IEnumerable<Category> categories = null)
        {
            IJEApp.SystemManager.Instance.LOGGER.Info("Start");
            string filePath = IJEApp.SystemManager.Instance.ProjectTreeManager.GetDWGPath(dbPath, pageNodeId);
            IJEApp.SystemManager.Instance.LOGGER.Info(filePath);
            // No DWG path for this page means nothing is opened and the symbols keep their handles
            // for this page.
            if (string.IsNullOrEmpty(filePath))
                return;
            DWGFileEditor dwg = new DWGFileEditor(filePath);
            Database db = null;
            dwg.Open(true);
            db = dwg.Db;
            // When the drawing cannot be loaded, every handle on this page is removed from all
            // given symbols, so the page is no longer counted as pending for them.
            if (db == null) {
                IJEApp.SystemManager.Instance.LOGGER.Debug("DB is null.");
                foreach (var sym in symbols) {
                    sym.ReportHandles.RemoveAll(x => x.PageNodeId == pageNodeId);
                }
                return;
            } else {
                IJEApp.SystemManager.Instance.LOGGER.Debug(db.Filename);
            }

            AddressAreaTableData addrTable = null;
            // One connection serves the address table, the set lookup and all DWG_Report updates
            // for this page; it is disposed before the final close of the drawing.
            using (var conn = new DBConnection(dbPath, true)) {
                addrTable = new AddressAreaTableData(conn);

                // Holds the handles of every set already processed, so that another member of the
                // same set met later in the loop is skipped.
                var memberHandles = new List<ReportHandle>();
                foreach (var report in reports) {
                    // Edit report
                    if (memberHandles.Any(x => x.PageNodeId == report.PageNodeId && x.Handle == report.Handle))
                        continue;

                    // A null categories sequence means no filter; otherwise only reports of the
                    // listed categories are touched.
                    if (categories != null && !categories.Contains(report.Category))
                        continue;
                    IJEApp.SystemManager.Instance.LOGGER.Info(report.Category.ToString());
                    IJEApp.SystemManager.Instance.LOGGER.Debug(report.Handle);
                    var reportSetUtil = new ReportSetUtility(conn);
                    var rowSet = reportSetUtil.GetMambers(report.Handle, report.PageNodeId);
                    // A member count of zero or one is treated as a stand-alone report and edited
                    // in place; two or more members are handled as a multi-page set.
                    if (rowSet.Count <= 1) {
                        // dwg is null only after a set branch has closed it; the page is reopened
                        // so the single report can be edited.
                        if (dwg == null) {
                            dwg = new DWGFileEditor(filePath);
                            dwg.Open(true);
                            db = dwg.Db;
                        }
                        var idReport = db.ToObjectId(report.Handle);
                        var repData = ReportXData.FromObjectId(idReport);
                        // A report with no XData ends processing of this whole page, and the
                        // drawing is then saved and closed as usual.
                        if (repData == null) break;
                        var editor = new IJEReportEditor(repData, idReport, conn);
                        editor.AddressTable = addrTable;
                        editor.Parse();
                        editor.ApplyChanges(symbols);

                        // The XData and the database are written only when Commit reports a
                        // change; the handle cleanup below runs in either case.
                        if (editor.Commit()) {
                            // 変更があったのでXDataを書き込む
                            using (var tr = db.TransactionManager.StartTransaction()) {
                                var dbObj = tr.GetObject(idReport, OpenMode.ForWrite, false, true);
                                dbObj.XData = repData.ToResultBuffer(db);
                                tr.Commit();
                            }

                            // DBにも反映する
                            string query = $"UPDATE {ProjectDBDef.TableNames.DWG_Report}" +
                              $" SET {ProjectDBDef.DWG_Report.Items} = '{EscapeSql(ReportRowHandle.ToDBString(repData.Symbols))}'" +
                              $" WHERE {ProjectDBDef.DWG_Report.PageNodeId} = {report.PageNodeId}" +
                              $" AND {ProjectDBDef.DWG_Report.Handle} = '{EscapeSql(report.Handle)}'";
                            // Keeps the DWG_Report Items column in step with the symbols just
                            // written into the report's XData, matched by page node and handle.
                            conn.Execute(query);
                        }

                        // Each symbol gives up this report handle. A symbol left with no handles
                        // has finished every report it appears in, so its diff state is cleared.
                        foreach (var sym in symbols) {
                            sym.ReportHandles.Remove(report);
                            if (!sym.ReportHandles.Any()) {
                                EraseDiffSymbolFromDB(sym);
                            }
                        }
                    } else {
                        // 連帳表
                        if (dwg != null) {
                            // The page drawing is saved and closed before the set editor
                            // opens pages itself, this page included. Any single-page edits made
                            // earlier in this loop are therefore kept. Afterwards dwg is
                            // null until a later single-page report reopens it.
                            using (var monitor = new DBMonitorDisabler()) {
                                dwg.Close(true);
                            }
                            dwg.Dispose();
                            dwg = null;
                        }
                        // The handles returned are the set's members, which lets the skip check at
                        // the top of the loop bypass them if they show up later.
                        memberHandles.AddRange(
                            UpdateReportSet(conn, rowSet, addrTable, symbols));
                    }
                }
            }

            // 更新したDBを閉じる
            if (dwg != null) {
                // Final close for the page drawing if it is still open, done after the connection
                // has been disposed.
                using (var monitor = new DBMonitorDisabler()) {
                    dwg.Close(true);
                }
                dwg.Dispose();
                dwg = null;
            }
        }

        /// <summary>
        /// Edits all members of a multi-page report set together. It reads each member's XData in
        /// page order and lets one set editor parse and apply the changes. On commit, it writes the
        /// XData back to each drawing and each DWG_Report row. Every drawing opened here is closed
        /// in the finally block, and the returned member handles are read only from reports that
        /// had XData.
        /// </summary>
        static private List<ReportHandle> UpdateReportSet(
            DBConnection conn,
            List<Report.Editor.ReportSetRecord> rowSet,
            AddressAreaTableData addressTable,
            IEnumerable<ChangedSymbol> symbols)
        {
            List<IJEReportEditor> editorList = new List<IJEReportEditor>();
            var memberHandles = new List<ReportHandle>();

            // DWGを開いておく
            Dictionary<long, DWGFileEditor> dwgList = new Dictionary<long, DWGFileEditor>();
            // dwgList caches one open drawing per page node, so members that share a page reuse
            // the same Database.
            try {
                // 読み込み
                foreach (var report in rowSet.OrderBy(x => x.PageIndex)) {
                    // XData取得
                    string pagePath = ProjectUtility.GetPagePath(ProjectUtility.GetProjectNameFromDBPath(conn.Path), report.PageNodeId);

                    Database db = null;
                    if (dwgList.ContainsKey(report.PageNodeId)) {
                        db = dwgList[report.PageNodeId].Db;
                    } else {
                        DWGFileEditor dwg = new DWGFileEditor(pagePath);
                        dwg.Open(true);
                        dwgList[report.PageNodeId] = dwg;
                        db = dwg.Db;
                    }
                    if (db == null) {
                        // OrderBy buffers the whole list before yielding its first element, so
                        // removing a member here does not break the enumeration; the removal keeps
                        // later loops from revisiting that page.
                        rowSet.Remove(report);
                        continue;
                    }

                    try {
                        var idReport = db.ToObjectId(report.Handle);
                        var repData = ReportXData.FromObjectId(idReport);
                        // Members without XData get no editor and no member handle, so they take
                        // no part in parsing or write-back.
                        if (repData != null) {
                            var editor = new IJEReportEditor(repData, idReport, conn);
                            editorList.Add(editor);
                            memberHandles.Add(
                                new ReportHandle(repData.ReportHandle, repData.Category));
                        }
                    } catch (Exception ex) {
                        IJEApp.SystemManager.Instance.LOGGER.Error(ex);
                    }
                }

                // Parse and Apply changes
                using (var editor = new EVNETOReportSetEditor(editorList)) {
                    editor.AddressTable = addressTable;
                    editor.Parse();
                    editor.ApplyChanges(symbols);
                    // Parse and ApplyChanges work across all editors together; Commit reports
                    // whether anything changed.
                    if (editor.Commit()) {
                        // Write back
                        try {
                            foreach (var report in rowSet.OrderBy(x => x.PageIndex)) {
                                string pagePath = ProjectUtility.GetPagePath(ProjectUtility.GetProjectNameFromDBPath(conn.Path), report.PageNodeId);

                                Database db = null;
                                // Pages were cached by the read loop, so this normally reuses the
                                // drawing already open instead of opening it again.
                                if (dwgList.ContainsKey(report.PageNodeId)) {
                                    db = dwgList[report.PageNodeId].Db;
                                } else {
                                    DWGFileEditor dwg = new DWGFileEditor(pagePath);
                                    dwg.Open(true);
                                    dwgList[report.PageNodeId] = dwg;
                                    db = dwg.Db;
                                }
                                if (db == null) continue;

                                try {
                                    var idReport = db.ToObjectId(report.Handle);
                                    // The editor is found by matching object id, because
                                    // editorList holds only members with XData and its order need
                                    // not match rowSet.
                                    var editor1 = editorList.FirstOrDefault(x => x.ReportId == idReport);
                                    var repData = editor1.ReportXData;
                                    // 変更があったのでXDataを書き込む
                                    using (var tr = db.TransactionManager.StartTransaction()) {
                                        var dbObj = tr.GetObject(idReport, OpenMode.ForWrite, false, true);
                                        dbObj.XData = repData.ToResultBuffer(db);
                                        tr.Commit();
                                    }
                                } catch (Exception ex) {
                                    IJEApp.SystemManager.Instance.LOGGER.Error(ex);
                                }
                            }
                        } catch (Exception ex) {
                            IJEApp.SystemManager.Instance.LOGGER.Error(ex);
                        }

                        // DBにも反映する
                        for (int i = 0; i < editorList.Count(); i++) {
                            // Database rows are paired with the set editor's report data by index
                            // over editorList; each row is addressed by the page node and handle
                            // stored in that report data.
                            var repData = editor.GetReportData().ElementAt(i);
                            string query = $"UPDATE {ProjectDBDef.TableNames.DWG_Report}" +
                                    $" SET {ProjectDBDef.DWG_Report.Items} = '{EscapeSql(ReportRowHandle.ToDBString(repData.Symbols))}'" +
                                    $" WHERE {ProjectDBDef.DWG_Report.PageNodeId} = {repData.ReportHandle.PageNodeId}" +
                                    $" AND {ProjectDBDef.DWG_Report.Handle} = '{EscapeSql(repData.ReportHandle.Handle)}'";
                            conn.Execute(query);
                        }
                    }

                    foreach (var sym in symbols) {
                        // Unlike the single-report path, matching here also requires the same
                        // category. For example, a symbol holding [7|A1|2] loses it only if a
                        // member with page 7, handle A1 and category 2 was read.
                        sym.ReportHandles.RemoveAll(x =>
                            memberHandles.Any(y =>
                                x.PageNodeId == y.PageNodeId && x.Handle == y.Handle && x.Category == y.Category));
                        if (!sym.ReportHandles.Any()) {
                            EraseDiffSymbolFromDB(sym);
                        }
                    }
                }
                return memberHandles;
            } finally {
                // Runs on return and on exceptions alike; each cached drawing is closed and
                // disposed, including pages whose Database was null.
                using (var monitor = new DBMonitorDisabler()) {
                    foreach (var pair in dwgList) {
                        var dwgEditor = pair.Value;
                        dwgEditor.Close(true);
                        dwgEditor.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Resets the diff state of the symbol and of every From and To terminal entry, then passes
        /// the symbol to the DIFF_Symbol update.
        /// </summary>
        static void EraseDiffSymbolFromDB(ChangedSymbol sym)
        {
            foreach (var ft in sym.FromToList) {
                // ObjectDiffの状態をクリアする
                if (ft.From != null) ft.From.Status = ObjectDiff.eState.None;
                if (ft.To != null) ft.To.Status = ObjectDiff.eState.None;
            }
            // The statuses are reset before the database call so the call receives the symbol
            // already in the None state.
            sym.Status = ObjectDiff.eState.None;

            // DIFF_Symbol テーブルから削除
            ProjectDBDiff.UpdateDBChangedSymbolRecord(sym);
        }
    }

    /// <summary>
    /// 回路図上の機器を表し、追加/変更/削除状態、同一表の集合、ケーブルターミナルのFrom-To情報の集合、機器の位置情報を持つクラス
    /// </summary>
    class ChangedSymbol : IJEObjId
    {
        public eItemType ItemType { get; set; }
        public string DBPath { get; set; }
        public string PageName { get; set; }
        public ObjectDiff.eState Status { get; set; }
        public string Location { get; set; }
        public string Tag { get; set; }
        public SymbolGroupType SymbolGroup { get; set; }
        public string Maker { get; set; }
        public string CatalogNo { get; set; }
        /// <summary>
        /// Pending report handles; the updaters remove entries as reports are written, and an empty
        /// list marks the symbol as finished.
        /// </summary>
        public List<ReportHandle> ReportHandles { get; } = new List<ReportHandle>();
        public List<TerminalFromTo> FromToList { get; } = new List<TerminalFromTo>();
        /// <summary>
        /// Both related lists start empty but have setters, so they can be replaced; HasChange
        /// still checks RelatedSymbols for null.
        /// </summary>
        public List<string> RelatedHandles { get; set; } = new List<string>();
        public List<ChangedSymbol> RelatedSymbols { get; set; } = new List<ChangedSymbol>();

        /// <summary>
        /// The related handle is added only when it is non-empty, so a null or empty value leaves
        /// RelatedHandles empty.
        /// </summary>
        public ChangedSymbol(long pageNodeId, string handle, ObjectDiff.eState state = ObjectDiff.eState.None, string relatedHandle = null)
            : base(pageNodeId, handle)
        {
            this.Status = state;
            if (!string.IsNullOrEmpty(relatedHandle)) {
                this.RelatedHandles.Add(relatedHandle);
            }
        }

        /// <summary>
        /// The related handle is not forwarded to the other constructor and is added only here, so
        /// it appears once.
        /// </summary>
        public ChangedSymbol(IJEObjId id, ObjectDiff.eState state = ObjectDiff.eState.None, string relatedHandle = null)
            : this(id.PageNodeId, id.Handle, state)
        {
            if (!string.IsNullOrEmpty(relatedHandle)) {
                this.RelatedHandles.Add(relatedHandle);
            }
        }

        /// <summary>
        /// Matches on page node and handle only; the category of the stored handle is ignored.
        /// </summary>
        public bool HasReportHandle(IJEObjId rep)
        {
            return ReportHandles.Any(x => (x.Handle == rep.Handle && x.PageNodeId == rep.PageNodeId));
        }

        /// <summary>
        /// 報告整定対象のデータか？
        /// </summary>
        public bool HasChange
        {
            // A symbol with no report handles is never a target. A non-None status of its own is
            // enough. Otherwise a changed From or To terminal, or a changed related symbol, counts
            // only if a NetList or Tanshidai report is held. For example, an unchanged symbol with
            // one changed terminal and only another category returns false.
            get {
                if (!ReportHandles.Any())
                    return false;

                if (this.Status != ObjectDiff.eState.None)
                    return true;

                bool hasChange = false;
                foreach (var ft in this.FromToList) {
                    if (ft.From != null && ft.From.Status != ObjectDiff.eState.None) {
                        hasChange = true;
                        break;
                    }
                    if (ft.To != null && ft.To.Status != ObjectDiff.eState.None) {
                        hasChange = true;
                        break;
                    }
                }
                if (!hasChange) {
                    if (this.RelatedSymbols != null) {
                        foreach (var rs in RelatedSymbols) {
                            if (rs.Status != ObjectDiff.eState.None) {
                                hasChange = true;
                                break;
                            }
                        }
                    }
                }
                if (hasChange) {
                    // A changed terminal or related symbol alone qualifies only for the NetList
                    // and Tanshidai categories.
                    return ReportHandles.Any(x => x.Category == Category.NetList || x.Category == Category.Tanshidai);
                }
                return false;
            }
        }

        /// <summary>
        /// 部品表対象のデータか？
        /// </summary>
        public bool IsPartsListTarget
        {
            get {
                // Primary symbols always qualify; Group symbols need a non-blank maker or catalog
                // number; every other group type is excluded.
                if (SymbolGroup == SymbolGroupType.Primary) return true;

                return SymbolGroup == SymbolGroupType.Group
                    && (!string.IsNullOrWhiteSpace(Maker) || !string.IsNullOrWhiteSpace(CatalogNo));
            }
        }

        /// <summary>
        /// Builds a symbol from a DIFF_Symbol row and returns null for a null row. Any exception
        /// during parsing, such as a null handle reaching EndsWith, is logged and also yields null.
        /// </summary>
        static public ChangedSymbol ParseRow(DataRow r)
        {
            if (r == null) return null;

            ChangedSymbol sym = null;
            try {
                long pageNodeId = Misc.GetLong(r, DiffSymbolColumns.PageNodeId, -1);
                string handle = Misc.GetString(r, DiffSymbolColumns.Handle, null);
                long state = Misc.GetLong(r, DiffSymbolColumns.State, -1);
                string location = Misc.GetString(r, DiffSymbolColumns.Location, null);
                string tag = Misc.GetString(r, DiffSymbolColumns.Tag, null);
                string maker = Misc.GetString(r, DiffSymbolColumns.Maker, null);
                string catNo = Misc.GetString(r, DiffSymbolColumns.CatalogNo, null);
                string reports = Misc.GetString(r, DiffSymbolColumns.Reports, null);
                string ft = Misc.GetString(r, DiffSymbolColumns.FromTo, null);
                long typeNum = Misc.GetLong(r, DiffSymbolColumns.SymbolGroupType, -1);

                eItemType itemType = eItemType.Symbol;
                // The type suffix is removed from the handle and kept in ItemType, e.g. 2F0_C
                // becomes handle 2F0 with type Cabinet; TypedHandle adds it back.
                if (handle.EndsWith("_C")) {
                    itemType = eItemType.Cabinet;
                    handle = handle.Substring(0, handle.Length - "_C".Length);
                } else if (handle.EndsWith("_B")) {
                    itemType = eItemType.InnerBoard;
                    handle = handle.Substring(0, handle.Length - "_B".Length);
                }
                sym = new ChangedSymbol(pageNodeId, handle, (ObjectDiff.eState)state) {
                    Location = location,
                    ItemType = itemType,
                    Tag = tag,
                    SymbolGroup = SymbolGroupTypeExt.FromNumber((short)typeNum),
                    Maker = maker,
                    CatalogNo = catNo,
                };
                sym.ReportHandles.AddRange(ReportHandle.ParseDBString(reports));
                sym.FromToList.AddRange(TerminalFromTo.ParseDBString(ft));
            } catch (Exception ex) {
                IJEApp.SystemManager.Instance.LOGGER.Error(ex);
                sym = null;
            }
            return sym;
        }

        /// <summary>
        /// The order of this enum is not the table's column order; SymbolGroupType is declared last
        /// in the table and placed last in ToItemArray.
        /// </summary>
        public enum DiffSymbolColumns { PageNodeId, Handle, State, Location, Tag, SymbolGroupType, Maker, CatalogNo, Reports, FromTo }

        public enum eItemType { Symbol, InnerBoard, Cabinet, Cable }

        /// <summary>
        /// Symbol and Cable types get no suffix, so their stored handle equals Handle.
        /// </summary>
        public string TypedHandle
        {
            get {
                string lastWord = string.Empty;
                switch (ItemType) {
                case eItemType.InnerBoard: lastWord = "_B"; break;
                case eItemType.Cabinet: lastWord = "_C"; break;
                }
                return Handle + lastWord;
            }
        }

        /// <summary>
        /// Values follow the column order of the CREATE TABLE statement below, so the array can
        /// fill a row of that table by position.
        /// </summary>
        public object[] ToItemArray()
        {
            var row = new object[] {
                this.PageNodeId,
                this.TypedHandle,
                this.Status,
                this.Location,
                this.Tag,
                this.Maker,
                this.CatalogNo,
                ReportHandle.ToDBString(this.ReportHandles),
                TerminalFromTo.ToDBString(this.FromToList),
                SymbolGroupTypeExt.ToNumber(this.SymbolGroup)
            };
            return row;
        }

        public const string SymbolDiffTable = "DIFF_Symbol";
        /// <summary>
        /// The key is page node plus typed handle, so 5A and 5A_C on one page are separate rows.
        /// </summary>
        static public string QueryCreateTempTable = "CREATE TABLE IF NOT EXISTS DIFF_Symbol (" +
            $"{DiffSymbolColumns.PageNodeId} INTEGER NOT NULL, " +
            $"{DiffSymbolColumns.Handle} TEXT NOT NULL, " +
            $"{DiffSymbolColumns.State} INTEGER NOT NULL, " +
            $"{DiffSymbolColumns.Location} TEXT, " +
            $"{DiffSymbolColumns.Tag} TEXT, " +
            $"{DiffSymbolColumns.Maker} TEXT, " +
            $"{DiffSymbolColumns.CatalogNo} TEXT, " +
            $"{DiffSymbolColumns.Reports} TEXT, " +
            $"{DiffSymbolColumns.FromTo} TEXT, " +
            $"{DiffSymbolColumns.SymbolGroupType} INTEGER, " +
            $"PRIMARY KEY ({DiffSymbolColumns.PageNodeId}, {DiffSymbolColumns.Handle}))";

        static public string QueryTempTable = "SELECT * FROM DIFF_Symbol";
    }

    /// <summary>
    /// 機器の報告整理handle情報を持つクラス
    /// </summary>
    public class ReportHandle : IJEObjId
    {
        /// <summary>
        /// Each stored handle is wrapped in these brackets, and entries are concatenated without
        /// any separator.
        /// </summary>
        private const string BracketS = "[";
        private const string BracketE = "]";

        public ProjectObject.SheetAttribute.Category Category { get; set; }

        public ReportHandle(IJEObjId ijeid, Category category)
            : this(ijeid.PageNodeId, ijeid.Handle, category)
        { }
        public ReportHandle(long pageNodeId, string handle, Category category)
          : base(pageNodeId, handle)
        {
            this.Category = category;
        }

        private string ToDBString()
        {
            // Appends the category's integer value after a pipe to the base string.
            return base.ToString() + "|" + ((int)this.Category).ToString();
        }

        /// <summary>
        /// A null or empty sequence gives an empty string, which ParseDBString turns back into an
        /// empty list.
        /// </summary>
        static public string ToDBString(IEnumerable<ReportHandle> handles)
        {
            string dbText = string.Empty;
            if (handles != null) {
                dbText = string.Join("", handles.Select(x => BracketS + x.ToDBString() + BracketE));
            }
            return dbText;
        }

        /// <summary>
        /// Reads each bracketed entry as three pipe-separated fields: page node id, handle and
        /// category number. For example, [12|1A3|2][12|1A4|5] yields two handles on page 12.
        /// </summary>
        static public IEnumerable<ReportHandle> ParseDBString(string dbStr)
        {
            List<ReportHandle> list = new List<ReportHandle>();
            if (!string.IsNullOrEmpty(dbStr)) {
                // The lazy pattern stops at the first closing bracket, so consecutive entries are
                // matched one at a time.
                var matches = System.Text.RegularExpressions.Regex.Matches(dbStr, @"\[.+?\]");
                foreach (var m in matches) {
                    var str = (m as System.Text.RegularExpressions.Match).Value;
                    if (!string.IsNullOrEmpty(str)) {
                        str = str.TrimStart(BracketS.ToCharArray());
                        str = str.TrimEnd(BracketE.ToCharArray());
                        var sp = str.Split("|".ToCharArray());
                        // Entries without exactly three fields are skipped silently; non-numeric
                        // id or category fields make Convert throw.
                        if (sp.Length == 3) {
                            // PageNodeId, Handle, Category
                            long pageNodeId = System.Convert.ToInt64(sp[0]);
                            string hdl = sp[1];
                            int catInt = System.Convert.ToInt32(sp[2]);
                            ReportHandle repHdl = new ReportHandle(pageNodeId, hdl, (Category)catInt);
                            list.Add(repHdl);
                        }
                    }
                }
            }
            return list;
        }
    }
}
