/*
 * Keeps an editable report table in step with drawing changes. Parse builds the table and adds a
 * Handles column that holds, for each row, the symbol ids that ReportXData records for that row
 * index. ApplyChange sorts each changed symbol into delete, add or update. Those branches find
 * their rows by matching ids in Handles, then rebuild cell values from project database records,
 * with separate logic for each report category. Commit rebuilds ReportXData's symbol list from the
 * Handles column of rows that are not deleted, and returns whether that list changed.
 */
using Valrolio.Quavirel.DatabaseServices;
using EVNETO.DBManager;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.SQLite;
using EVNETO.Common.Page;
using EVNETO.Catalog;
using EVNETO.Cabinet;
using EVNETO.ProjectObject;
using System;
using EVNETO.PageObject;
using EVNETO.Common.IJEApp;
using EVNETO.Command.Cable;

namespace EVNETO.Report.Editor
{
    internal class IJEReportEditor : ReportEditor
    {
        /// <summary>
        /// Result of ApplyChange. None means the chosen branch found nothing to change, for example
        /// a delete that matched no rows.
        /// </summary>
        public enum ApplyStatus
        {
            None,
            Added,
            Updated,
            Deleted,
        }
        /// <summary>
        /// Property to preserve report properties.
        /// </summary>
        public ReportXData ReportXData { get; private set; }
        /// <summary>
        /// Property to generate data for column "住所"
        /// </summary>
        public AddressAreaTableData AddressTable { get; set; }
        #region 初期化

        /// <summary>
        /// Project database connection used for the symbol, cable and wire lookups. When it is
        /// null, GetPageSymbolRecord logs an error and returns null.
        /// </summary>
        private DBConnection _conn;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="idReport">Report object</param>
        public IJEReportEditor(ReportXData report, ObjectId idReport, DBConnection conn)
            : base(idReport)
        {
            // The Symbols list here pairs ids with row indices. Parse reads it to fill Handles,
            // and Commit replaces it with what the table holds.
            ReportXData = report;
            _conn = conn;
        }

        /// <summary>
        /// Extract data and returns in table format
        /// </summary>
        /// <returns>Extracted data in <see cref="DataTable"/> format</returns>
        public override DataTable Parse()
        {
            // A null base result is passed on as it is, before any Handles column is added.
            DataTable report = base.Parse();
            if (report == null)
            {
                return null;
            }
            // 図面記号ID(Symbol.Id)の保持用の列
            report.Columns.Add("Handles");
            // Each row gets the ids whose RowIndex equals its position. For example, Symbols
            // (0,A), (0,B), (2,C) put A and B on row 0, C on row 2, and whatever ConvertToString
            // yields for no ids on row 1.
            foreach (DataRow row in report.Rows)
            {
                // IndexOf gives the row's position in Rows, which is the same position Commit
                // writes as RowIndex.
                int rowIndex = report.Rows.IndexOf(row);
                IEnumerable<IJEObjId> symbols = ReportXData.Symbols.Where(x => x.RowIndex == rowIndex).Select(x => x.Id);
                row["Handles"] = IJEObjId.ConvertToString(symbols);
            }
            return report;
        }

        #endregion

        #region ChangedSymbols更新
        /// <summary>
        /// Apply changes to specified rows
        /// </summary>
        /// <param name="symbols">Changed rows</param>
        public void ApplyChanges(IEnumerable<ChangedSymbol> symbols)
        {
            // The returned statuses are dropped. Each change edits Report before the next one is
            // matched, so later symbols see the rows that earlier ones added or removed.
            foreach (ChangedSymbol sym in symbols)
            {
                _ = ApplyChange(sym);
            }
        }

        /// <summary>
        /// changedItems を参照し、差分情報をもとにレポートを編集する
        /// </summary>
        /// <param name="symbols"></param>
        /// <returns></returns>
        public ApplyStatus ApplyChange(ChangedSymbol sym)
        {
            var result = ApplyStatus.None;
            // The condition is evaluated once and reused by both branch tests below.
            bool isMatchCondition = ReportXData.IsMatchCondition(sym);
            // The delete test comes first, so a symbol that no longer meets the report condition
            // has its rows removed whatever its status. A Modified symbol that falls outside the
            // locations is deleted, not updated.
            if (sym.Status == ObjectDiff.eState.Deleted || !isMatchCondition) // 削除された or 条件が合わないSymbol
            {
                if (DeleteFromTable(sym))
                {
                    result = ApplyStatus.Deleted;
                }
            }
            else if (sym.Status == ObjectDiff.eState.Added || (sym.Status == ObjectDiff.eState.Modified && !ReportXData.HasSymbol(sym)) && isMatchCondition) // 追加された or 未構成で更新されたSymbol
            {
                // This branch runs for Added symbols, and for Modified symbols that ReportXData
                // does not yet list. Because && binds tighter than ||, the trailing
                // isMatchCondition is true here in every case, since the delete branch already
                // took the false case.
                if (AddToTable(sym))
                {
                    result = ApplyStatus.Added;
                }
            }
            else if (sym.Status == ObjectDiff.eState.Modified || sym.HasChange) // 構成済みで更新された or プロパティに変更があったSymbol
            {
                // A Modified symbol that ReportXData already lists, or any other status with
                // HasChange set, rewrites its existing rows. A symbol whose rows are not in the
                // table yields None.
                if (UpdateRow(sym))
                {
                    result = ApplyStatus.Updated;
                }
            }
            return result;
        }

        /// <summary>
        /// Collects, in table order, the live rows linked to a symbol. A row matches when it holds
        /// the same id, or an option id with the same page and handle, so option rows expanded from
        /// a symbol come back with the symbol's own rows.
        /// </summary>
        private List<DataRow> GetSymbolRows(IJEObjId sym)
        {
            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow row in Report.Rows)
            {
                // Reading a field of a Deleted row throws DeletedRowInaccessibleException, so such
                // rows are skipped before Handles is read.
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                string hstr = row["Handles"].ToString();
                IEnumerable<IJEObjId> handles = IJEObjId.ConvertToHandles(hstr);
                IEnumerable<OptionItemId> options = handles.OfType<OptionItemId>();
                // The row is kept only when neither test matches.
                if (!handles.Any(x => x.IsSameHandle(sym)) &&
                    !options.Any(x => x.PageNodeId == sym.PageNodeId && x.Handle == sym.Handle))
                {
                    continue;
                }

                rows.Add(row);
            }
            return rows;
        }
        /// <summary>
        /// Gets handles from specified row
        /// </summary>
        /// <param name="r">A Row</param>
        /// <returns>Handles</returns>
        private IEnumerable<IJEObjId> GetHandles(DataRow r)
        {
            // An empty cell becomes an empty sequence without calling ConvertToHandles.
            string hstr = r["Handles"].ToString();
            if (string.IsNullOrEmpty(hstr))
            {
                return Enumerable.Empty<IJEObjId>();
            }
            return IJEObjId.ConvertToHandles(hstr);
        }

        /// <summary>
        /// Adds handle info to the row
        /// </summary>
        /// <param name="r">A row</param>
        /// <param name="sym">Symbol to add</param>
        private void AddHandle(DataRow r, IJEObjId sym)
        {
            // Duplicates are not filtered. The BuhinShukei path relies on this by adding one copy
            // of a symbol's id per counted unit.
            string hstr = r["Handles"]?.ToString();
            List<IJEObjId> curHandles = null;
            if (string.IsNullOrEmpty(hstr))
            {
                curHandles = new List<IJEObjId>();
            }
            else
            {
                curHandles = IJEObjId.ConvertToHandles(hstr).ToList();
            }
            // The id is appended after the existing ones, and the whole list is written back as
            // one string.
            curHandles.Add(sym);
            r["Handles"] = IJEObjId.ConvertToString(curHandles);
        }

        /// <summary>
        /// Removes specified handle
        /// </summary>
        /// <param name="r">A row</param>
        /// <param name="sym">A symbol</param>
        /// <returns>The count of removed handles</returns>
        private int RemoveHandle(DataRow r, IJEObjId sym)
        {
            // Removes every copy of the id and returns how many were removed. For example, [A,A,B]
            // with A gives 3 − 1 = 2, and DeleteFromTable subtracts that from COUNT.
            string s = r["Handles"].ToString();
            List<IJEObjId> curHandles = IJEObjId.ConvertToHandles(s).ToList();
            // When the row does not hold the id, the cell is left untouched and 0 is returned.
            if (!curHandles.Any(x => x.IsSameHandle(sym)))
            {
                return 0;
            }
            int original = curHandles.Count;
            curHandles.RemoveAll(x => x.IsSameHandle(sym));
            int after = curHandles.Count;
            // An emptied list is stored as string.Empty rather than the converted empty list, so
            // GetHandles and HandleCount see it as no ids.
            if (curHandles.Any())
            {
                r["Handles"] = IJEObjId.ConvertToString(curHandles);
            }
            else
            {
                r["Handles"] = string.Empty;
            }
            return original - after;
        }

        /// <summary>
        /// Queries if the row has the symbol
        /// </summary>
        /// <param name="r">A row</param>
        /// <param name="sym">A symbol</param>
        /// <returns><see cref="true"/> if the row has in</returns>
        private bool HasSymbol(DataRow r, IJEObjId sym)
        {
            string s = r["Handles"].ToString();
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            var handles = IJEObjId.ConvertToHandles(s);
            return handles.Any(x => x.IsSameHandle(sym));
        }

        /// <summary>
        /// Gets the count of assigned handles
        /// </summary>
        /// <param name="r">A DataRow</param>
        /// <returns>The count of assigned handles</returns>
        private int HandleCount(DataRow r)
        {
            // Copies of the same id are counted separately. Zero here makes DeleteFromTable drop
            // the row.
            string hstr = r["Handles"].ToString();
            if (string.IsNullOrEmpty(hstr))
            {
                return 0;
            }
            return IJEObjId.ConvertToHandles(hstr).Count();
        }

        /// <summary>
        /// Convenience overload that takes the page and handle from the id.
        /// </summary>
        private static PageSymbolRecord GetPageSymbolRecord(IJEObjId sym, DBConnection conn)
        {
            return GetPageSymbolRecord(sym.PageNodeId, sym.Handle, conn);
        }

        /// <summary>
        /// Looks the symbol up in DWG_PageSymbol, and if that gives anything other than exactly one
        /// row, looks in DWG_Cable with the same key columns. It returns null after logging when
        /// neither table gives exactly one row. It also returns null without a log when the cable
        /// row cannot be turned into a CableRecord.
        /// </summary>
        public static PageSymbolRecord GetPageSymbolRecord(long pageId, string handle, DBConnection conn)
        {
            if (conn == null)
            {
                SystemManager.Instance.LOGGER.Error("DBConnection is null.");
                return null;
            }
            // Doubling single quotes keeps the handle inside the quoted SQL literal. A null handle
            // stays null and is written as an empty string.
            string safeHandle = handle?.Replace("'", "''");
            string sql = $"SELECT * FROM {ProjectDBDef.TableNames.DWG_PageSymbol}" +
                         $" WHERE {ProjectDBDef.DWG_PageSymbol.PageNodeId} = {pageId} AND {ProjectDBDef.DWG_PageSymbol.Handle} = '{safeHandle}'";
            DataTable t = conn.Execute(sql);
            PageSymbolRecord rec = null;
            // Two or more matches count as no match here and send the lookup on to the cable
            // table.
            if (t.Rows.Count == 1)
            {
                rec = new PageSymbolRecord(t.Rows[0], true);
            }
            else
            {
                // The cable query reuses the DWG_PageSymbol column names for PageNodeId and
                // Handle.
                sql = $"SELECT * FROM {ProjectDBDef.TableNames.DWG_Cable}" +
                      $" WHERE {ProjectDBDef.DWG_PageSymbol.PageNodeId} = {pageId} AND {ProjectDBDef.DWG_PageSymbol.Handle} = '{safeHandle}'";
                t = conn.Execute(sql);
                if (t.Rows.Count == 1)
                {
                    CableRecord cable = CableRecord.GetRecord(t.Rows[0]);
                    if (cable != null)
                    {
                        rec = new PageSymbolRecord(cable, true);
                    }
                }
                else
                {
                    // The failing query is logged at Info level before the error.
                    SystemManager.Instance.LOGGER.Info(sql);
                    SystemManager.Instance.LOGGER.Error("Failed to get symbol from DWG_PageSymbol.");
                    return null;
                }
            }
            return rec;
        }

        #endregion

        #region Add to table
        /// <summary>
        /// changedItemsに対し、部品名の端子数分の行を作成する
        /// </summary>
        /// <param name="item">対象のChangedSymbol</param>
        /// <returns></returns>
        private bool AddToTable(ChangedSymbol changedItem)
        {
            // The record is looked up once for every category. The categories that return early
            // below either check it themselves or do not use it, and the rest pass it to
            // AddSymbolToLast, which returns null for a null record.
            PageSymbolRecord rec = GetPageSymbolRecord(changedItem, _conn);
            SenbanInfoRecord from = null;
            SenbanInfoRecord to = null;
            // BuhinShukei rows are totals. One row covers a LocationNo, CatalogNo and Maker
            // combination, its COUNT holds the number of units, and Handles holds one copy of a
            // symbol id per unit.
            if (ReportXData.Category == SheetAttribute.Category.BuhinShukei)
            {
                if (rec == null)
                {
                    return false;
                }
                DataRow existRow = null;
                // The first live row whose first handle's record has the same location, catalog
                // number and maker is reused. This costs one database lookup per row.
                foreach (DataRow row in this.Report.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    IJEObjId handle = GetHandles(row).FirstOrDefault();
                    if (handle == null)
                    {
                        continue;
                    }
                    // The first handle in a row stands for the whole row; if its symbol can no
                    // longer be read, the row is skipped.
                    var prec = GetPageSymbolRecord(handle.PageNodeId, handle.Handle, _conn);
                    // A row whose first symbol can no longer be read can never be picked, even if
                    // its later handles match.
                    if (prec == null || prec.LocationNo != rec.LocationNo || prec.CatalogNo != rec.CatalogNo || prec.Maker != rec.Maker)
                    {
                        continue;
                    }
                    existRow = row;
                    break;
                }
                // With an assembly name and at least one main item, the unit count comes from the
                // catalog database for the first main item. The catalog connection is opened only
                // for this call and closed by the using block.
                var option = rec.GetOptions();
                int count = 0;
                if (option != null && !string.IsNullOrEmpty(option.AssemName) && option.MainItems.Any())
                {
                    using (DBConnection cattmp = new DBConnection(SystemManager.Instance.CatalogDBPath, true))
                    {
                        count = CatalogManager.GetCount(option.Group, option.AssemName, false,
                            option.MainItems.First(), cattmp);
                    }
                }
                else
                {
                    // Options without an assembly name or main items are treated as absent for the
                    // expansion below.
                    option = null;
                }
                int curCount = 0;
                // A new or reused blank row is filled from the record. A catalog count of 0
                // becomes 1 so every symbol counts at least once.
                if (existRow == null)
                {
                    existRow = AddSymbolToLast(rec, null, null);
                    if (existRow != null && count == 0)
                    {
                        count = 1;
                    }
                }
                else
                {
                    // For an existing row, the old COUNT is kept and the new units are added to
                    // it. For example, COUNT 2 with a catalog count of 4 becomes 6, and four
                    // copies of the id are appended.
                    curCount = GetCount(existRow);
                    if (count == 0)
                    {
                        count = 1;
                    }
                }
                // This overwrites any default "1" that AddSymbolToLast wrote into COUNT.
                SetCount(existRow, count + curCount);
                // The number of copies equals the units just added, so DeleteFromTable can later
                // subtract exactly this many.
                for (int i = 0; i < count; i++)
                {
                    AddHandle(existRow, rec.IJEId);
                }

                // optItems maps each option record to the row that will count it, and itemCount
                // maps each row to the amount its COUNT must grow. The TAG and COUNT steps below
                // touch only these option rows, because the main row's COUNT was already set
                // above.
                var optItems = new Dictionary<OptionRecord, DataRow>();
                var itemCount = new Dictionary<DataRow, int>();

                // オプションを展開する
                if (ReportXData.IncOptions)
                {
                    // OptionRecord.GetOptionRecords is passed the possibly nulled option from
                    // above.
                    var options = OptionRecord.GetOptionRecords(option);
                    // With nothing to expand, the method returns before the option TAG and COUNT
                    // steps.
                    if (!options.Any())
                    {
                        return true;
                    }
                    // 削除行が見つからない場合には追加する
                    foreach (var opt in options)
                    {
                        // Every option starts unassigned, so any option that no existing row
                        // claims gets a new row below.
                        optItems[opt] = null;
                    }

                    // 同じオプションで部品情報が更新された場合と、フジツボが追加されて部品が増えていく場合がある
                    foreach (DataRow row in Report.Rows)
                    {
                        if (row.RowState == DataRowState.Deleted)
                        {
                            continue;
                        }
                        var optHandles = GetHandles(row).OfType<OptionItemId>();
                        if (!optHandles.Any())
                        {
                            continue;
                        }
                        foreach (var opt in optHandles)
                        {
                            var optRec = OptionRecord.GetOptionRecord(opt);
                            if (optRec == null)
                            {
                                continue;
                            }
                            foreach (var existOpt in optItems)
                            {
                                // The break ends the scan as soon as one option is assigned for
                                // this handle, so one handle copy accounts for one option. For
                                // example, two matching options Count 1 and Count 3 on the same
                                // row give itemCount 4 only when the row carries two matching
                                // handle copies.
                                if (existOpt.Value == null && existOpt.Key.Maker == optRec.Maker && existOpt.Key.CatalogNo == optRec.CatalogNo)
                                {
                                    optItems[existOpt.Key] = row;
                                    if (!itemCount.ContainsKey(row))
                                    {
                                        itemCount[row] = 0;
                                    }
                                    itemCount[row] += existOpt.Key.Count;
                                    break;
                                }
                            }
                        }
                    }
                    // 削除行に割り当たらなかったオプションには追加したBlockの行を対応させる
                    foreach (var opt in optItems.ToList())
                    {
                        // The loop walks a copy (ToList) because it writes into optItems. An
                        // unassigned option gets a detached new row whose itemCount starts at the
                        // option's own Count.
                        var row = opt.Value;
                        if (row == null)
                        {
                            row = Report.NewRow();
                            optItems[opt.Key] = row;
                            itemCount[row] = opt.Key.Count;
                        }
                        // Each unit of the option adds one OptionItemId carrying the symbol's page
                        // and handle plus the option's group and item id. GetSymbolRows finds
                        // these through the page and handle.
                        for (int i = 0; i < opt.Key.Count; i++)
                        {
                            AddHandle(row, new OptionItemId(rec.PageNodeId, rec.Handle, opt.Key.Group, opt.Key.ItemId));
                        }
                    }
                }

                // オプションが複数の部品で使われていると重複して処理されるのでDistinctで一つにする
                var rows = optItems.Values.Distinct().ToList();
                // Several options can share a row, so each row is adjusted only once here.
                foreach (var r in rows)
                {
                    // The symbol's tag is merged into a non-empty comma list, trimmed, and sorted
                    // with the default string comparer. For example, "K2, K1" plus K3 becomes
                    // "K1,K2,K3". A new row's TAG is still empty here and is filled later from the
                    // option record.
                    if (r.Table.Columns.Contains("TAG"))
                    {
                        string tag = r.Field<string>("TAG");
                        if (!string.IsNullOrEmpty(tag))
                        {
                            // Entries are trimmed before the Contains check, so a stored " K1"
                            // still counts as K1.
                            var tags = tag.Split(",".ToCharArray()).Select(x => x.Trim()).ToList();
                            if (!tags.Contains(rec.Tag))
                            {
                                tags.Add(rec.Tag);
                                tags.Sort();
                                tag = string.Join(",", tags);
                                r.SetField("TAG", tag);
                            }
                        }
                    }
                    // GetCount returns 0 for a detached new row, so it ends up holding its
                    // itemCount. An existing row grows by the counts of the options matched to it.
                    if (r.Table.Columns.Contains("COUNT"))
                    {
                        int count2 = GetCount(r);
                        count2 += itemCount[r];
                        SetCount(r, count2);
                    }
                }

                // Only rows created in this call are still Detached. They are appended at the end
                // of the table and filled in.
                foreach (var opt in optItems)
                {
                    var optRec = opt.Key;
                    var r = opt.Value;
                    // RowState is Detached until Rows.Add is called, which is why the cells are
                    // filled after that call in this loop.
                    if (r.RowState == DataRowState.Detached)
                    {
                        Report.Rows.Add(r);
                        foreach (DataColumn col in this.Report.Columns)
                        {
                            if (col.AutoIncrement)
                            {
                                continue;
                            }
                            // Each cell takes the option record's value first. COUNT is forced to
                            // the option's Count, and the symbol's own cell value fills whatever
                            // the option leaves empty.
                            string value = optRec.GetValue(col.ColumnName);
                            if (string.Compare(col.ColumnName, "COUNT", true) == 0)
                            {
                                value = optRec.Count.ToString();
                            }
                            // The fallback passes no wire info, so _FROM and _TO columns get plain
                            // attribute values.
                            if (string.IsNullOrEmpty(value))
                            {
                                value = GetCellValue(rec, col.ColumnName);
                            }
                            r[col] = value;
                        }
                    }
                }

                return true;
            }
            
            else if (ReportXData.Category == SheetAttribute.Category.NetList)
            {
                // ネットリスト
                // 条件のMAX_LINEを超えるか確かめる。
                // SymbolのTagは重複しないので、Dialogで指定したPageの中だけを検索すれば十分
                var cond = new Dictionary<ConditionColumn, IEnumerable<object>>()
                {
                    { ConditionColumn.PageNodeId, new List<object>(){ changedItem.PageNodeId} },
                    { ConditionColumn.LocationNo, new List<object>(ReportXData.Locations) },
                    { ConditionColumn.Tag, new List<object>(){ changedItem.Tag} }
                };
                // The net list is read from the symbol's own database path rather than from _conn.
                NetListDataSource source = new NetListDataSource(changedItem.DBPath);
                // The query covers the symbol's page, the report's locations and its tag. Only
                // records for this exact handle are kept, ordered by the record type's own
                // comparison.
                var records = source.GetRecords(cond).Where(x => x.Handle == changedItem.Handle).OrderBy(r => r);

                // Each wire pair of the symbol becomes one appended row that carries the symbol's
                // id, so later updates and deletes find all of them.
                foreach (CircuitSymbolWirePairRecord rec2 in records)
                {
                    var row = Report.NewRow();
                    foreach (DataColumn col in row.Table.Columns)
                    {
                        if (col.AutoIncrement)
                        {
                            continue;
                        }
                        string value = NetListReportGenerator.GetRecordValue(col.ColumnName, rec2, AddressTable);
                        row[col] = value;
                    }
                    Report.Rows.Add(row);
                    AddHandle(row, changedItem);
                }
                return true;
            }
            
            else if (ReportXData.Category == SheetAttribute.Category.DeviceList)
            {
                // Default insertion point is after the last row.
                CabinetManager mgr = CabinetManager.GetManager(_conn.Path, true);
                DeviceListReportGenerator generator = new DeviceListReportGenerator();
                generator.IncludeOptions = ReportXData.IncOptions;
                // Rows.Count counts rows still marked Deleted, so a new row can land after them.
                int idx = Report.Rows.Count;
                var records = new List<object>();
                // Inner boards, cabinets and plain symbols each gather a main record plus related
                // items. Each then chooses where its rows go.
                if (changedItem.ItemType == ChangedSymbol.eItemType.InnerBoard)
                {
                    // 軽微な盤なら信号線の情報を付与する
                    var b = mgr.GetBoard(changedItem.PageNodeId, changedItem.Handle);
                    if (b != null)
                    {
                        // Rows of the board's parent, plus the rows of every id those rows hold,
                        // mark where the board belongs. Its rows go right after the last of them.
                        List<DataRow> indRows = GetSymbolRows(new IJEObjId(b.PageNodeId, b.ParentHandle));
                        // 機器Boardに設置された場合は収容先の盤部材行の後に持ってくる
                        var deviceRows = indRows.SelectMany(r => GetHandles(r)).Distinct().ToList();
                        // For example, parent rows at 3 and 5 and a device row at 7 give idx 8.
                        if (deviceRows.Any())
                        {
                            foreach (var dr in deviceRows)
                            {
                                indRows.AddRange(GetSymbolRows(dr));
                            }
                        }
                        if (indRows.Any())
                        {
                            // A max over IndexOf puts the new rows after every related row,
                            // whatever their order in indRows.
                            idx = indRows.Max(r => this.Report.Rows.IndexOf(r));
                            idx += 1;
                        }
                        records.Add(b);

                        generator.CollectItems(b, records, mgr);
                    }
                }
                else if (changedItem.ItemType == ChangedSymbol.eItemType.Cabinet)
                {
                    // A cabinet is matched by page and handle among the manager's shapes, and its
                    // rows are appended at the end.
                    var cab = mgr.CabinetShapes.FirstOrDefault(x => x.PageNodeId == changedItem.PageNodeId && x.Handle == changedItem.Handle);
                    if (cab != null)
                    {
                        idx = this.Report.Rows.Count;
                        records.Add(cab);

                        generator.CollectItems(cab, records, mgr);
                    }
                }
                else
                {
                    // A plain symbol's rows are inserted after the rows of its parent symbol, if
                    // there are any.
                    var rec2 = GetPageSymbolRecord(changedItem, _conn);
                    if (rec2 != null)
                    {
                        // The parent lookup uses the record's ParentHandle on the same page.
                        List<DataRow> indRows = GetSymbolRows(new IJEObjId(rec2.PageNodeId, rec2.ParentHandle));
                        if (indRows.Any())
                        {
                            idx = indRows.Max(r => this.Report.Rows.IndexOf(r));
                            idx += 1;
                        }

                        records.Add(rec2);

                        generator.CollectOptions(rec2, records, mgr);
                    }
                }

                // 1端子でイメージを再生成しても機器情報行が増える
                foreach (object record in records)
                {
                    // The rows created in this loop get no ids in Handles, so GetSymbolRows does
                    // not find them by this symbol's id.
                    DataRow row = Report.NewRow();
                    foreach (DataColumn col in row.Table.Columns)
                    {
                        if (col.AutoIncrement)
                        {
                            continue;
                        }
                        // A null value leaves the cell at its default.
                        string value = DeviceListReportGenerator.GetRecordValue(col.ColumnName, record);
                        if (value != null)
                        {
                            row[col] = value;
                        }
                    }
                    // Each record goes right after the previous one, which keeps the collected
                    // order. InsertAt shifts every later row down by one.
                    Report.Rows.InsertAt(row, idx);
                    idx++;
                }

                return true;
            }
            else if (ReportXData.Category == SheetAttribute.Category.Tanshidai)
            {
                // Terminal rows need wire info for both ends of the symbol. They then fall through
                // to AddSymbolToLast below.
                from = GetSenbanInfo(changedItem, true, _conn);
                to = GetSenbanInfo(changedItem, false, _conn);
            }
            else if (ReportXData.Category == SheetAttribute.Category.CableList)
            {
                var cond = new Dictionary<ConditionColumn, IEnumerable<object>>()
                {
                    { ConditionColumn.PageNodeId, new List<object>(){ changedItem.PageNodeId} },
                    { ConditionColumn.LocationNo, new List<object>(ReportXData.Locations) },
                    { ConditionColumn.Tag, new List<object>(){ changedItem.Tag} }
                };
                // Generate builds the whole cable list for the page, locations and tag, and
                // FindRecords keeps the entries for this symbol.
                CableListReportGenerator generator = new CableListReportGenerator();
                // ToList runs the generation once, so FindRecords works on a fixed list.
                List<object> res = generator.Generate(cond).ToList();
                // Each match becomes an appended row carrying the symbol's id.
                var records2 = generator.FindRecords(changedItem.PageNodeId, changedItem.Handle, res);
                foreach (var rec2 in records2)
                {
                    var row = Report.NewRow();
                    foreach (DataColumn col in row.Table.Columns)
                    {
                        if (col.AutoIncrement)
                        {
                            continue;
                        }
                        string value = generator.ParseCellValue(col.ColumnName, rec2);
                        row[col] = value;
                    }
                    Report.Rows.Add(row);
                    AddHandle(row, changedItem);
                }
                return true;
            }
            // Tanshidai, and any category not handled above, gets a single row: a reused blank row
            // or a new one at the end.
            DataRow addedRow = AddSymbolToLast(rec, from, to);
            if (addedRow != null)
            {
                AddHandle(addedRow, changedItem);
                return true;
            }
            return false;
        }

        #endregion

        #region Update
        private bool UpdateRow(ChangedSymbol sym)
        {
            // Without rows already linked to the symbol there is nothing to update, and
            // ApplyChange reports None.
            List<DataRow> rows = GetSymbolRows(sym);
            if (!rows.Any())
            {
                return false;
            }
            SenbanInfoRecord from = null;
            SenbanInfoRecord to = null;
            if (ReportXData.Category == SheetAttribute.Category.NetList)
            {
                // ネットリスト
                // 条件のMAX_LINEを超えるか確かめる。
                // SymbolのTagは重複しないので、Dialogで指定したPageの中だけを検索すれば十分
                var cond = new Dictionary<ConditionColumn, IEnumerable<object>>()
                {
                    { ConditionColumn.PageNodeId, new List<object>(){ sym.PageNodeId} },
                    { ConditionColumn.LocationNo, new List<object>(ReportXData.Locations) },
                    { ConditionColumn.Tag, new List<object>(){ sym.Tag} }
                };
                // As in AddToTable, the net list comes from the symbol's database path.
                NetListDataSource source = new NetListDataSource(sym.DBPath);
                // Unlike the add path, this also keeps records where the symbol is at the From or
                // To end of a wire on the same page. The row count can therefore differ from the
                // one AddToTable created.
                var records = source.GetRecords(cond)
                    .Where(x => (x.Handle == sym.Handle && x.PageNodeId == sym.PageNodeId) ||
                                (x.WireInfoRecord.FromSymbolHandle == sym.Handle && x.WireInfoRecord.PageNodeId == sym.PageNodeId) ||
                                (x.WireInfoRecord.ToSymbolHandle == sym.Handle && x.WireInfoRecord.PageNodeId == sym.PageNodeId))
                    .OrderBy(r => r);

                // Rows are grown or shrunk to one per record before rewriting. Zero records
                // deletes every linked row.
                SetRowCount(rows, records.Count(), sym);
                for (int i = 0; i < rows.Count; i++)
                {
                    // After SetRowCount the list and the records have the same length, so record i
                    // goes to rows[i] in list order.
                    var rec = records.ElementAt(i);
                    DataRow r = rows[i];
                    foreach (DataColumn col in r.Table.Columns)
                    {
                        if (col.AutoIncrement)
                        {
                            continue;
                        }
                        string value = NetListReportGenerator.GetRecordValue(col.ColumnName, rec, AddressTable);
                        r[col] = value;
                    }
                }
                return true;
            }
            else if (ReportXData.Category == SheetAttribute.Category.BuhinShukei)
            {
                /* 元の実装では部品のHandleがリストに含まれていると、
                 * ある部品がlocationでフィルタされる変更があっても行にHandleが残る。
                 */
                DeleteFromTable(sym);
                // Rebuilding removes the old handle copies and COUNT share first, then applies the
                // current record, so location, catalog and count changes all land correctly.
                AddToTable(sym);
                return true;
            }
            else if (ReportXData.Category == SheetAttribute.Category.Buhin)
            {
                // The list always holds the symbol record, even when the lookup returned null,
                // followed by its options when IncOptions is set.
                var opts = new List<object>();
                var rec = GetPageSymbolRecord(sym, _conn);
                opts.Add(rec);
                // IncOptions has the same role as in AddToTable.
                if (ReportXData.IncOptions)
                {
                    opts.AddRange(OptionRecord.GetOptionRecords(rec));
                }

                if (opts.Any())
                {
                    // After resizing there is one row per item.
                    SetRowCount(rows, opts.Count, sym);
                    if (rows.Count == 0)
                    {
                        return true;
                    }
                    // Rows are assumed to sit next to each other from the lowest index. Item i
                    // goes to the row at minIdx + i, so the visible order is kept even when the
                    // list order differs. For example, rows at 10, 11 and 12 get items 0, 1 and 2.
                    int minIdx = rows.Min(r => this.Report.Rows.IndexOf(r));
                    for (int i = 0; i < rows.Count; i++)
                    {
                        if (i >= opts.Count) break;

                        // ソートを安定させるためにIndexを復旧してから編集する。
                        // DataRowの順番が入れ替わってしまい、最後に編集した行の下になってしまう。
                        var cur = opts.ElementAt(i);
                        // Find returns the list row now at that table position.
                        var r = rows.Find(x => this.Report.Rows.IndexOf(x) == minIdx + i);
                        foreach (DataColumn col in r.Table.Columns)
                        {
                            if (col.AutoIncrement)
                            {
                                continue;
                            }
                            string value = PartsListReportGenerator.GetRecordValue(col.ColumnName, cur, AddressTable);
                            r[col] = value;
                        }
                    }
                    return true;
                }
            }
            else if (ReportXData.Category == SheetAttribute.Category.DeviceList)
            {
                // The manager is opened on the same database path as _conn.
                CabinetManager mgr = CabinetManager.GetManager(_conn.Path, true);
                DeviceListReportGenerator generator = new DeviceListReportGenerator();
                generator.IncludeOptions = ReportXData.IncOptions;
                var records = new List<object>();
                // Lookups that find nothing still add null entries, so the list is never empty and
                // GetRecordValue receives null for them.
                if (sym.ItemType == ChangedSymbol.eItemType.Cabinet)
                {
                    var cab = mgr.CabinetShapes.FirstOrDefault(x => x.PageNodeId == sym.PageNodeId && x.Handle == sym.Handle);
                    records.Add(cab);
                }
                else if (sym.ItemType == ChangedSymbol.eItemType.InnerBoard)
                {
                    var b = mgr.GetBoard(sym.PageNodeId, sym.Handle);
                    records.Add(b);
                }
                else
                {
                    var rec = GetPageSymbolRecord(sym, _conn);
                    records.Add(rec);
                    generator.CollectOptions(rec, records, mgr);
                }

                // Rows are resized to the record count and rewritten in list order, as in the
                // net-list branch.
                if (records.Any())
                {
                    // Options collected for a plain symbol add rows after the last existing row.
                    SetRowCount(rows, records.Count, sym);
                    for (int i = 0; i < rows.Count; i++)
                    {
                        var rec = records.ElementAt(i);
                        DataRow r = rows[i];
                        foreach (DataColumn col in r.Table.Columns)
                        {
                            if (col.AutoIncrement)
                            {
                                continue;
                            }
                            string value = DeviceListReportGenerator.GetRecordValue(col.ColumnName, rec);
                            r[col] = value;
                        }
                    }
                    return true;
                }
            }
            else if (ReportXData.Category == SheetAttribute.Category.Tanshidai)
            {
                from = GetSenbanInfo(sym, true, _conn);
                to = GetSenbanInfo(sym, false, _conn);
            }
            else if (ReportXData.Category == SheetAttribute.Category.CableList)
            {
                var cond = new Dictionary<ConditionColumn, IEnumerable<object>>()
                {
                    { ConditionColumn.PageNodeId, new List<object>(){ sym.PageNodeId} },
                    { ConditionColumn.LocationNo, new List<object>(ReportXData.Locations) },
                    { ConditionColumn.Tag, new List<object>(){ sym.Tag} }
                };
                CableListReportGenerator generator = new CableListReportGenerator();
                var records = generator.FindRecords(sym.PageNodeId, sym.Handle, generator.Generate(cond));
                SetRowCount(rows, records.Count(), sym);
                for (int i = 0; i < rows.Count; i++)
                {
                    var rec = records.ElementAt(i);
                    DataRow r = rows[i];
                    foreach (DataColumn col in r.Table.Columns)
                    {
                        if (col.AutoIncrement)
                        {
                            continue;
                        }
                        string value = generator.ParseCellValue(col.ColumnName, rec);
                        r[col] = value;
                    }
                }
                return true;
            }
            // Terminal and other categories rewrite every linked row from the current symbol
            // record.
            PageSymbolRecord rec3 = GetPageSymbolRecord(sym, _conn);
            if (rec3 == null)
            {
                return false;
            }
            foreach (var r in rows)
            {
                foreach (DataColumn col in r.Table.Columns)
                {
                    // COUNT is skipped so an edited quantity survives updates. AutoIncrement
                    // columns are generated by the table and are skipped too.
                    if (col.AutoIncrement || col.ColumnName == "COUNT")
                    {
                        continue;
                    }
                    string value = GetCellValue(rec3, col.ColumnName, from, to);
                    // A null value keeps the cell's current content.
                    if (value != null)
                    {
                        r[col] = value;
                    }
                }
            }
            return true;
        }
        #endregion Update

        #region 削除
        /// <summary>
        /// changedItemsに対し、削除要求を行う項目を探し、削除する
        /// </summary>
        /// <returns></returns>
        private bool DeleteFromTable(ChangedSymbol sym)
        {
            // Without linked rows nothing is deleted, and the result is false.
            List<DataRow> rows = GetSymbolRows(sym);
            if (!rows.Any())
            {
                return false;
            }
            if (ReportXData.Category == SheetAttribute.Category.BuhinShukei)
            {
                // In total rows, a symbol's share is removed rather than the whole row, because
                // the same row can count other symbols.
                foreach (var row in rows)
                {
                    // count is the number of copies removed, which equals the units this symbol
                    // contributed.
                    int count = RemoveHandle(row, sym);
                    // まだ別のSymbolに含まれていたら消さない
                    if (HandleCount(row) == 0)
                    {
                        // A row with no ids left is deleted.
                        row.Delete();
                        continue;
                    }
                    if (row.Table.Columns.Contains("COUNT"))
                    {
                        // COUNT is read as text. For example, "5" with two removed copies becomes
                        // "3", while "2" with two removed copies deletes the row.
                        string c = row.Field<string>("COUNT");
                        int tmp = 0;
                        // A COUNT that is not a number is left unchanged, and the row stays.
                        if (int.TryParse(c, out tmp))
                        {
                            tmp -= count;
                            if (tmp <= 0)
                            {
                                row.Delete();
                                continue;
                            }
                            else
                            {
                                row.SetField("COUNT", tmp.ToString());
                            }
                        }
                    }
                    if (row.Table.Columns.Contains("TAG"))
                    {
                        var tags = new List<string>();

                        // TAG is rebuilt from the remaining ids' records, skipping unreadable ones
                        // and removing duplicates. A row with no readable records gets an empty
                        // TAG.
                        var recs = GetHandles(row).Select(x => GetPageSymbolRecord(x, _conn)).ToList();
                        recs.RemoveAll(t => t == null);
                        if (recs.Any())
                        {
                            tags.AddRange(recs.Select(t => t.Tag).Distinct());
                        }

                        tags.Sort();
                        row.SetField("TAG", string.Join(",", tags));
                    }
                }
                return true;
            }
            else if (ReportXData.Category == SheetAttribute.Category.DeviceList)
            {
                // Deleting a cabinet also drops its tag from ReportXData's locations, before its
                // rows are deleted below.
                if (sym.ItemType == ChangedSymbol.eItemType.Cabinet)
                {
                    // Cabinetの場合はreportxdataのlocationからにTagを削除する
                    ReportXData.RemoveLocation(sym.Tag);
                }
            }

            // Delete removes rows in the Added state from the table at once, and marks other rows
            // Deleted until changes are accepted.
            foreach (DataRow row in rows)
            {
                row.Delete();
            }
            return true;
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Fetches the wire-number details for one end of the wires attached to a symbol. Only the
        /// first result row is used, and null is returned when the query gives no table or no rows.
        /// </summary>
        private static SenbanInfoRecord GetSenbanInfo(ChangedSymbol sym, bool fromSide, DBConnection conn)
        {
            // fromSide picks whether the symbol must sit at the From or the To end of the wire
            // element.
            string wireNPageID = fromSide ? $"{ProjectDBDef.DWG_WireElement.FromHandle}" : $"{ProjectDBDef.DWG_WireElement.ToHandle}";
            string safeHandle = sym.Handle?.Replace("'", "''");
            string sql = "SELECT" +
                $" W.{ProjectDBDef.DWG_WireElement.FromTerminalNo}," +
                $" W.{ProjectDBDef.DWG_WireElement.ToTerminalNo}," +
                $" N.{ProjectDBDef.DWG_SenbanSymbol.WireNo}," +
                $" N.{ProjectDBDef.DWG_SenbanSymbol.WireName}," +
                $" N.{ProjectDBDef.DWG_SenbanSymbol.Color}," +
                $" N.{ProjectDBDef.DWG_SenbanSymbol.Kind}," +
                $" N.{ProjectDBDef.DWG_SenbanSymbol.Width}," +
                $" N.{ProjectDBDef.DWG_SenbanSymbol.Desc}," +
                $" N.{ProjectDBDef.DWG_SenbanSymbol.WireNumberType}" +
                $" FROM ({ProjectDBDef.TableNames.DWG_WireElement} W INNER JOIN {ProjectDBDef.TableNames.DWG_PageSymbol} S" +
                $" ON" +
                $" (S.{ProjectDBDef.DWG_PageSymbol.PageNodeId} = W.{ProjectDBDef.DWG_WireElement.PageNodeId} AND S.{ProjectDBDef.DWG_PageSymbol.Handle} = W.{wireNPageID})" +
                $")" +
                $" LEFT JOIN {ProjectDBDef.TableNames.DWG_SenbanSymbol} N" +
                $" ON" +
                $" (W.{ProjectDBDef.DWG_WireElement.WireNoPageNodeId} = N.PageNodeId AND W.{ProjectDBDef.DWG_WireElement.WireNoHandle} = N.{ProjectDBDef.DWG_SenbanSymbol.Handle})" +
                $" WHERE S.{ProjectDBDef.DWG_PageSymbol.PageNodeId} = {sym.PageNodeId} AND S.{ProjectDBDef.DWG_PageSymbol.Handle} = '{safeHandle}'";
            // The LEFT JOIN keeps wires that have no wire-number symbol, whose wire-number fields
            // come back empty.
            DataTable t = conn.Execute(sql);
            return t != null && t.Rows.Count > 0 ? new SenbanInfoRecord(t.Rows[0]) : null;
        }
        /// <summary>
        /// To move new rows to the last
        /// </summary>
        /// <param name="rec"><see cref="PageSymbolRecord"/></param>
        private DataRow AddSymbolToLast(PageSymbolRecord rec, SenbanInfoRecord wireFrom, SenbanInfoRecord wireTo)
        {
            // With no record there is nothing to add, so AddToTable reports failure.
            if (rec == null)
            {
                return null;
            }
            DataRow row = null;
            // The first live row whose non-auto-increment cells are all empty is reused before a
            // new row is appended. This fills gaps left by blanked rows.
            for (int index = 0; index < this.Report.Rows.Count; index++)
            {
                var r = this.Report.Rows[index];
                if (r.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                bool hasData = false;
                foreach (DataColumn col in this.Report.Columns)
                {
                    if (col.AutoIncrement)
                    {
                        continue;
                    }
                    // Convert.ToString turns DBNull into an empty string, so unset cells count as
                    // empty.
                    string value = System.Convert.ToString(r[col]);

                    if (string.Compare(col.ColumnName, "Handles", true) == 0)
                    {
                        // 一度でも使っていた行はかからないようにHandles列はその位を削除して判定する
                        value = value.Replace("[]", "");
                    }
                    if (!string.IsNullOrEmpty(value))
                    {
                        hasData = true;
                        break;
                    }
                }
                if (!hasData)
                {
                    row = r;
                    break;
                }
            }
            // When no blank row exists, a new row is appended at the end.
            if (row == null)
            {
                row = Report.NewRow();
                Report.Rows.Add(row);
            }

            foreach (DataColumn col in row.Table.Columns)
            {
                if (col.AutoIncrement)
                {
                    continue;
                }
                string value = GetCellValue(rec, col.ColumnName, wireFrom, wireTo);
                // An empty COUNT defaults to "1". Other empty strings are written as they are, and
                // null values leave the cell unchanged.
                if (string.IsNullOrEmpty(value) && col.ColumnName == "COUNT")
                {
                    value = 1.ToString();
                }
                if (value != null)
                {
                    row[col] = value;
                }
            }
            return row;
        }
        /// <summary>
        /// Grows or shrinks a symbol's row list to itemCount. New rows carry only the given id, and
        /// removed rows are taken from the bottom in table order.
        /// </summary>
        private void SetRowCount(List<DataRow> rows, int itemCount, IJEObjId itemHandle)
        {
            if (itemCount > rows.Count)
            {
                int newCount = itemCount - rows.Count;
                // New rows are inserted at the position of the last existing row, which pushes
                // that row down. For example, rows at 4 and 5 plus two more give new rows at 5 and
                // 6, with the old row moving to 7.
                int insertIndex = rows.Max(r => this.Report.Rows.IndexOf(r));
                for (int i = 0; i < newCount; i++)
                {
                    DataRow newRow = this.Report.NewRow();
                    // The list keeps the old rows first and the new ones after, even where the
                    // table order differs.
                    Report.Rows.InsertAt(newRow, insertIndex + i);
                    rows.Add(newRow);
                    AddHandle(newRow, itemHandle);
                }
                return;
            }

            if (itemCount < rows.Count)
            {
                // Reportの行順で並び替え
                var tmp = rows.OrderBy(r => this.Report.Rows.IndexOf(r)).ToList();
                rows.Clear();
                rows.AddRange(tmp);
                // After sorting by table position, the rows lowest in the table are removed. For
                // example, rows at 3, 4 and 5 with itemCount 1 delete 5 and then 4.
                while (rows.Count > itemCount)
                {
                    // Removing the row from the list keeps the list matching the rows that remain
                    // in use.
                    DataRow row = rows.Last();
                    rows.Remove(row);
                    // 行が重複しているのではなくて、本来のサイズよりも余分に設置した行を削除する
                    row.Delete();
                }
            }
        }
        /// <summary>
        /// Sets the value of the COUNT column
        /// </summary>
        /// <param name="r">A row</param>
        /// <param name="count">The count to set</param>
        private void SetCount(DataRow r, int count)
        {
            // Null and deleted rows are ignored, so a caller may pass a row that an earlier step
            // deleted.
            if (r == null || r.RowState == DataRowState.Deleted)
            {
                return;
            }
            string colName = "COUNT";
            if (r.Table.Columns.Contains(colName))
            {
                // String columns get the number as text, long columns get the number itself, and
                // other column types are left unchanged.
                if (r.Table.Columns[colName].DataType == typeof(string))
                {
                    r[colName] = count.ToString();
                    return;
                }
                if (r.Table.Columns[colName].DataType == typeof(long))
                {
                    r[colName] = count;
                }
            }
        }
        /// <summary>
        /// Gets the value of the COUNT column
        /// </summary>
        /// <param name="r">A row</param>
        /// <returns>The count, or 0 if not set</returns>
        private int GetCount(DataRow r)
        {
            // Null and deleted rows count as 0, matching SetCount, which ignores them.
            if (r == null || r.RowState == DataRowState.Deleted)
            {
                return 0;
            }
            string colName = "COUNT";
            if (r.Table.Columns.Contains(colName))
            {
                if (r[colName] == DBNull.Value || r[colName] == null)
                {
                    return 0;
                }
                // Text that is not a number counts as 0, like the TryParse used when deleting.
                int n;
                return int.TryParse(System.Convert.ToString(r[colName]), out n) ? n : 0;
            }
            return 0;
        }
        private string GetCellValue(PageSymbolRecord rec, string columnName, SenbanInfoRecord wireFrom = null, SenbanInfoRecord wireTo = null)
        {
            // NO is excluded, so row numbering is never overwritten, since callers skip null
            // values.
            if (rec == null || string.IsNullOrEmpty(columnName) || columnName == "NO")
            {
                return null;
            }
            string colName = columnName;
            // TERMINAL列はTERMINAL01を参照する
            if (colName == "TERMINAL")
            {
                // The single TERMINAL column shows the first terminal attribute.
                colName = "TERMINAL01";
            }
            // The attribute-row value is tried first, and the plain attribute is used when that is
            // null.
            string value = rec.GetAttributeRow(colName);
            if (value == null)
            {
                value = rec.GetAttribute(colName);
            }

            // XREF comes from the address table using the symbol's coordinates and page. Total
            // rows are excluded because a single position cannot stand for them.
            if (string.Compare(colName, "XREF", true) == 0 && AddressTable != null &&
                ReportXData.Category != SheetAttribute.Category.BuhinShukei)
            {
                value = AddressTable.QueryAddress(rec.X, rec.Y, rec.PageNodeId);
            }
            string upper = columnName.ToUpper();
            // Columns containing _FROM or _TO take the wire value named by the rest of the column.
            // For example, WIRENO_FROM reads WIRENO from the From-side wire. _FROM is checked
            // first, and the value is replaced even when it is null.
            if (wireFrom != null && upper.Contains("_FROM"))
            {
                value = wireFrom.GetWireDefValue(upper.Replace("_FROM", string.Empty));
            }
            else if (wireTo != null && upper.Contains("_TO"))
            {
                value = wireTo.GetWireDefValue(upper.Replace("_TO", string.Empty));
            }
            return value;
        }
        #endregion

        #region Settings
        /// <summary>
        /// Save properties to symbol
        /// </summary>
        /// <returns></returns>
        public override bool Commit()
        {
            // Symbols are rebuilt only after the base commit succeeds.
            if (!base.Commit())
            {
                return false;
            }
            // テーブルを基にハンドルを再作成する
            var orggRecs = ReportXData.Symbols.ToList();
            // The old list is copied before clearing so it can be compared at the end.
            ReportXData.ClearSymbols();
            // i counts every row in Rows, including deleted ones that are skipped, so a stored
            // index is a row's position at commit time.
            for (int i = 0; i < this.Report.Rows.Count; i++)
            {
                DataRow row = this.Report.Rows[i];
                if (row.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                IEnumerable<IJEObjId> ids = GetHandles(row);
                foreach (var id in ids)
                {
                    // Each copy of an id is stored, so the duplicate copies that stand for counted
                    // units survive a Parse that follows.
                    ReportXData.AddSymbol(id, i);
                }
            }
            // Returns true when the rebuilt list differs in content or order from the previous
            // one. Two empty lists give false.
            return !orggRecs.SequenceEqual(ReportXData.Symbols);
        }
        #endregion
    }
}
