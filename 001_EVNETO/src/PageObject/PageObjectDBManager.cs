/*
 * Copies one page's drawing objects into the work DB's DWG_* tables. SaveAll first reads
 * everything from the drawing Database into lists of row arrays. Only then does it open the SQLite
 * file and, in one transaction, delete the page's old rows and insert the new ones, cables
 * included. A failure while reading leaves the file unopened. The circuit symbols found with the
 * page symbols are handed on to resolve wire ends. Reports, cabinets and the update hooks run
 * after the commit. Any exception is logged and turned into a false result.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using Newtonsoft.Json;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.PageObject
{
    /// <summary>
    /// ページ図面のオブジェクト（シンボル、線番、配線要素、渡り線シンボル、ロケーション、図枠アドレス、
    /// 区割線）をワークDBの DWG_* テーブルへ保存する。保存はページ単位で、既存の行を置き換える。
    /// </summary>
    public class PageObjectDBManager
    {
        /// <summary>
        /// Set once in the constructor; SaveAll checks on every call that the file exists.
        /// </summary>
        private readonly string _dbPath;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="dbPath">ワークDBのパス</param>
        public PageObjectDBManager(string dbPath)
        {
            _dbPath = dbPath;
        }

        /// <summary>
        /// 図面の全オブジェクトをページのデータとして保存する
        /// </summary>
        /// <param name="db">ページ図面のデータベース</param>
        /// <param name="pageNodeId">ページノードID</param>
        /// <returns>保存できたらtrue</returns>
        public bool SaveAll(Database db, long pageNodeId)
        {
            // Returns false without throwing when there is no drawing, no path, or no file at the
            // path.
            if (db == null || string.IsNullOrEmpty(_dbPath) || !File.Exists(_dbPath))
            {
                SystemManager.Instance.LOGGER.ErrorFormat("ページオブジェクト保存不可 DB={0} : pageNodeId={1}", _dbPath, pageNodeId);
                return false;
            }

            SystemManager.Instance.LOGGER.InfoFormat("ページオブジェクト保存開始 DB={0} : pageNodeId={1}", _dbPath, pageNodeId);
            // Covers both reading and writing, so any failure, including a rethrown write error,
            // is logged and returns false.
            try
            {
                // 図面から読み込む（DBへの書き込み前に全て集める）
                var symbols = new List<object[]>();
                // Each list gets one object[] per row, with values in the same order as the column
                // names later given to Replace for that table.
                var senbans = new List<object[]>();
                var wires = new List<object[]>();
                var wataris = new List<object[]>();
                var locations = new List<object[]>();
                var addresses = new List<object[]>();
                var separators = new List<object[]>();

                // Fills both the symbol and watari lists; the returned circuit symbols must exist
                // before wire elements are read.
                var circuits = ReadPageSymbols(db, pageNodeId, symbols, wataris);
                ReadWireNoSymbols(db, pageNodeId, senbans);
                ReadWireElements(db, pageNodeId, wires, circuits);
                ReadLocations(db, pageNodeId, locations);
                ReadZuwakuAddresses(db, pageNodeId, addresses);
                ReadSeparators(db, pageNodeId, separators);
                // Cable symbols are recognised by XData registered under the CableSymbol type
                // name.
                var cables = LoadSymbols(db, typeof(Command.Cable.CableSymbol).Name, id => new Command.Cable.CableSymbol(id, pageNodeId));
                var reports = ReadReports(db);

                using (var conn = new DBConnection(_dbPath, true))
                {
                    // Tables are created if absent before any DELETE or INSERT refers to them.
                    ProjectObject.WorkDbSchema.CreateMissingTables(conn);
                    // PRO版：変更前のプロジェクトDBを記録する（帳票の更新確認用）
                    EVNETO.DBManager.DBTreeManager.Instance.BeforeUpdateDB(conn);
                    // Every table for the page is replaced inside this one transaction, so either
                    // all of them change or none do.
                    conn.BeginTransaction();
                    try
                    {
                        // Column order matches the array built in ReadPageSymbols, Attributes
                        // being the JSON text.
                        Replace(conn, "DWG_PageSymbol", pageNodeId, symbols,
                            "Handle", "PageNodeId", "Tag", "LocationNo", "Maker", "CatalogNo", "SymbolGroupType",
                            "IsParent", "IsTerminal", "Contact", "X", "Y", "Attributes");
                        // Base receives the symbol's Countup and Digit its Digits, as laid out in
                        // ReadWireNoSymbols.
                        Replace(conn, "DWG_SenbanSymbol", pageNodeId, senbans,
                            "Handle", "PageNodeId", "WireNo", "Prefix", "Number", "Suffix", "Base", "Digit",
                            "WireName", "Color", "Kind", "Width", "Desc", "Kakutei", "WireNumberType", "Format");
                        // WireNoHandle and WireNoPageNodeId are NULL for links whose element has
                        // no wire number symbol.
                        Replace(conn, "DWG_WireElement", pageNodeId, wires,
                            "Handle", "PageNodeId", "LinkIndex", "SignalCode", "WireNo", "WireNoHandle", "WireNoPageNodeId",
                            "FromX", "FromY", "FromHandle", "FromTerminalNo", "ToX", "ToY", "ToHandle", "ToTerminalNo");
                        Replace(conn, "DWG_WatariSymbol", pageNodeId, wataris,
                            "Handle", "PageNodeId", "SignalCode", "IsDeparture", "Description", "X", "Y");
                        Replace(conn, "DWG_Location", pageNodeId, locations,
                            "Handle", "PageNodeId", "LocationNo");
                        // This table has no Handle column; its rows are still removed by
                        // PageNodeId.
                        Replace(conn, "DWG_ZuwakuAddress", pageNodeId, addresses,
                            "PageNodeId", "AddressCol", "AddressRow", "PointMinX", "PointMaxX", "PointMinY", "PointMaxY");
                        Replace(conn, "DWG_Separator", pageNodeId, separators,
                            "Handle", "PageNodeId", "BasePointX", "BasePointY", "SecondPointX", "SecondPointY");
                        // ケーブル（DWG_Cable）
                        Command.Cable.CableRecord.DeleteFromDatabase(conn, pageNodeId);
                        // Cable rows are deleted before being rewritten, matching the Replace
                        // pattern above.
                        Command.Cable.CableRecord.UpdateDatabase(conn, pageNodeId, cables.Select(c => c.Record));
                        conn.CommitTransaction();
                    }
                    catch
                    {
                        // Rolls back every table for the page and rethrows to the outer catch.
                        conn.RollbackTransaction();
                        throw;
                    }
                    // 帳票（DWG_Report）：図面の帳票ブロックのXDataから置き換える
                    EVNETO.DBManager.DBTreeManager.Instance.UpdateReportTable(conn, pageNodeId, reports);
                }

                // 盤（DWG_Cabinet, DWG_Board）：開いている図面は図面から読み直して保存する
                EVNETO.Cabinet.CabinetManager.GetManager(_dbPath, true).UpdateItems(pageNodeId);
                // PRO版：アイドル時に変更を検出し、帳票の更新を確認する
                EVNETO.DBManager.DBTreeManager.Instance.AfterUpdateDB();

                // Counts are rows prepared, after removing duplicate handles.
                SystemManager.Instance.LOGGER.InfoFormat(
                    "ページオブジェクト保存終了 pageNodeId={0} : シンボル={1} 線番={2} 配線={3} 渡り={4} ロケーション={5} アドレス={6} 区割={7}",
                    pageNodeId, symbols.Count, senbans.Count, wires.Count, wataris.Count, locations.Count, addresses.Count, separators.Count);
                return true;
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error("ページオブジェクト保存エラー", ex);
                return false;
            }
        }

        #region 図面からの読み込み

        /// <summary>
        /// シンボル（DWG_PageSymbol）と渡り線シンボル（DWG_WatariSymbol）
        /// </summary>
        /// <returns>モデル空間の回路シンボル（配線端の判定用）</returns>
        private static List<CircuitSymbol> ReadPageSymbols(Database db, long pageNodeId, List<object[]> symbols, List<object[]> wataris)
        {
            // This list is also extended below with board contents.
            var ids = GetModelSpaceIds(db);
            // Snapshot taken before boards are expanded, so symbols inside board blocks are left
            // out of the returned circuits.
            var modelSpace = new HashSet<string>(ids.Select(x => x.Handle.ToString()));
            IList<PageSymbol> pageSymbols;
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // 盤（入れ子の盤も）に配置された機器は盤のブロック定義の中にある（ページリアクタと同じ範囲）
                for (int i = 0; i < ids.Count; i++)
                {
                    var board = tr.GetObject(ids[i], OpenMode.ForRead) as BlockReference;
                    // A block reference counts as a board only when it carries XData under
                    // Cabinet.InnerBoard.XD_BOARD; the `as` cast yields null for other entities.
                    if (board != null && board.GetXDataForApplication(Cabinet.InnerBoard.XD_BOARD) != null)
                        ids.AddRange(((BlockTableRecord)tr.GetObject(board.BlockTableRecord, OpenMode.ForRead)).Cast<ObjectId>().Where(x => !x.IsErased));
                }
                var factory = new PageObjectFactory(tr, db, pageNodeId);
                pageSymbols = factory.GetPageSymbols(ids);
                tr.Commit();
            }

            // Keeps the first symbol for each handle, so one reached twice yields only one row.
            var handles = new HashSet<string>();
            foreach (var sym in pageSymbols)
            {
                if (!handles.Add(sym.Handle))
                {
                    continue;
                }
                var rec = new PageSymbolRecord(sym, db);
                var attributes = rec.GetAllAttributeRows();
                // Booleans are stored as 1 or 0, and a null attribute list becomes NULL through
                // Replace.
                symbols.Add(new object[]
                {
                    sym.Handle, pageNodeId, rec.Tag, rec.LocationNo, rec.Maker, rec.CatalogNo,
                    (long)rec.SymbolGroupType.ToNumber(), sym.IsParent ? 1L : 0L, rec.IsTerminal ? 1L : 0L,
                    rec.Contact.ToTextNONC(), rec.X, rec.Y,
                    attributes != null ? JsonConvert.SerializeObject(attributes) : null,
                });

                // A watari symbol gets a row in both DWG_PageSymbol and DWG_WatariSymbol.
                var watari = sym as WatariSymbol;
                if (watari != null)
                {
                    Point3d pos = watari.GetPosition();
                    wataris.Add(new object[]
                    {
                        watari.Handle, pageNodeId, watari.SignalCode, watari.IsDeparture ? 1L : 0L,
                        watari.Description, pos.X, pos.Y,
                    });
                }
            }
            // Only circuit symbols placed directly in model space are offered as wire ends.
            return pageSymbols.OfType<CircuitSymbol>().Where(s => modelSpace.Contains(s.Handle)).ToList();
        }

        /// <summary>
        /// 線番シンボル（DWG_SenbanSymbol）
        /// </summary>
        private static void ReadWireNoSymbols(Database db, long pageNodeId, List<object[]> senbans)
        {
            // Loads every model-space entity with XData under the WireNoSymbol type name that
            // loads successfully.
            var wireNos = LoadSymbols(db, typeof(WireNoSymbol).Name, id => new WireNoSymbol(id));

            var handles = new HashSet<string>();
            foreach (var no in wireNos)
            {
                if (!handles.Add(no.Handle))
                {
                    continue;
                }
                // A symbol with no wire definition gets the project's default one, so the name,
                // color, kind, width and description columns still have values.
                var def = no.GetWireDef() ?? ProjectObject.WireDefinition.GetDefault();
                senbans.Add(new object[]
                {
                    no.Handle, pageNodeId, no.GetWireNo(db), no.Prefix, (long)no.Number, no.Suffix, (long)no.Countup,
                    (long)no.Digits, def.WireName, def.Color, def.Kind, def.Width, def.Desc, no.Kakutei,
                    no.WireNumberType, no.Format,
                });
            }
        }

        /// <summary>
        /// 配線要素（DWG_WireElement）。リンク毎に1行。
        /// </summary>
        /// <param name="circuits">モデル空間の回路シンボル：リンクが持たない場合は端点に端子があるシンボルを配線端とする</param>
        private static void ReadWireElements(Database db, long pageNodeId, List<object[]> wires, List<CircuitSymbol> circuits)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var factory = new PageObjectFactory(tr, db, pageNodeId);
                // Duplicates are detected per element handle and link index, e.g. "1A2/0" and
                // "1A2/1" are separate rows.
                var keys = new HashSet<string>();
                foreach (var elem in factory.GetAllWireElements(db))
                {
                    string wireNoHandle = elem.GetWireNoSymbolHandle();
                    bool hasWireNo = !string.IsNullOrEmpty(wireNoHandle);
                    foreach (var link in elem.GetLinks())
                    {
                        int index = link.GetLinkIndex();
                        if (!keys.Add(elem.Handle + "/" + index))
                        {
                            continue;
                        }
                        Point3d from = link.GetFromPoint();
                        Point3d to = link.GetToPoint();
                        // Uses the link's own symbol first; failing that, the first circuit symbol
                        // other than the element itself with a terminal exactly at the end point.
                        CircuitSymbol fromSym = link.GetFromCircuitSymbol(db) ?? circuits.FirstOrDefault(s => s.Handle != elem.Handle && s.GetTerminalAtPoint(from) != null);
                        CircuitSymbol toSym = link.GetToCircuitSymbol(db) ?? circuits.FirstOrDefault(s => s.Handle != elem.Handle && s.GetTerminalAtPoint(to) != null);
                        // WireNoPageNodeId is this page only when a wire number handle exists,
                        // otherwise NULL.
                        wires.Add(new object[]
                        {
                            elem.Handle, pageNodeId, (long)index, elem.GetSignalCode(), elem.GetWireNo(),
                            hasWireNo ? wireNoHandle : null, hasWireNo ? (object)pageNodeId : null,
                            from.X, from.Y, fromSym != null ? fromSym.Handle : null, GetTerminalNo(fromSym, from),
                            to.X, to.Y, toSym != null ? toSym.Handle : null, GetTerminalNo(toSym, to),
                        });
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// ロケーション（DWG_Location）
        /// </summary>
        private static void ReadLocations(Database db, long pageNodeId, List<object[]> locations)
        {
            var handles = new HashSet<string>();
            foreach (var loc in LoadSymbols(db, typeof(LocationSymbol).Name, id => new LocationSymbol(id)))
            {
                // Locations with an empty name are skipped, and duplicate handles keep the first.
                if (string.IsNullOrEmpty(loc.Location) || !handles.Add(loc.Handle))
                {
                    continue;
                }
                locations.Add(new object[] { loc.Handle, pageNodeId, loc.Location });
            }
        }

        /// <summary>
        /// 図枠のアドレス区画（DWG_ZuwakuAddress）。図枠の左上から列は右へ、行は下へ並ぶ。
        /// </summary>
        private static void ReadZuwakuAddresses(Database db, long pageNodeId, List<object[]> addresses)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                // Each block reference that loads as a ZuwakuSymbol adds its own grid of cells, so
                // two frames give two sets of rows.
                foreach (Entity ent in DwgInfoUtils.IterateModelSpace(tr, db, false))
                {
                    if (!(ent is BlockReference))
                    {
                        continue;
                    }
                    var zuwaku = new ZuwakuSymbol(ent.ObjectId);
                    if (!zuwaku.AppLoad(tr, db))
                    {
                        continue;
                    }

                    ZuwakuInfo info = zuwaku.Info;
                    Extents3d ext = zuwaku.Extent;
                    double left = ext.MinPoint.X;
                    double top = ext.MaxPoint.Y;
                    double width = ext.MaxPoint.X - ext.MinPoint.X;
                    double height = ext.MaxPoint.Y - ext.MinPoint.Y;

                    List<string> cols = info.GetAddressColName().ToList();
                    List<string> rows = info.GetAddressRowName().ToList();
                    // Uses the frame's AddressWidth only when it is positive and there are at
                    // least two columns; otherwise the extent is split evenly, e.g. width 400 with
                    // 8 columns gives 50.
                    double colPitch = (info.AddressWidth > 0 && cols.Count > 1) ? info.AddressWidth : width / Math.Max(1, cols.Count);
                    double rowPitch = (info.AddressHeigh > 0 && rows.Count > 1) ? info.AddressHeigh : height / Math.Max(1, rows.Count);

                    for (int c = 0; c < cols.Count; c++)
                    {
                        double minX = left + colPitch * c;
                        // The last column is widened to the extent's right edge, e.g. left 0,
                        // right 410, pitch 50, 8 columns: last cell 350 to 410.
                        double maxX = (c == cols.Count - 1) ? Math.Max(ext.MaxPoint.X, minX + colPitch) : minX + colPitch;
                        for (int r = 0; r < rows.Count; r++)
                        {
                            // Rows run downward from the top edge, and the last row is extended
                            // down to the extent's bottom.
                            double maxY = top - rowPitch * r;
                            double minY = (r == rows.Count - 1) ? Math.Min(ext.MinPoint.Y, maxY - rowPitch) : maxY - rowPitch;
                            // Null column or row names are stored as empty strings.
                            addresses.Add(new object[] { pageNodeId, cols[c] ?? "", rows[r] ?? "", minX, maxX, minY, maxY });
                        }
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// 区割線（DWG_Separator）
        /// </summary>
        private static void ReadSeparators(Database db, long pageNodeId, List<object[]> separators)
        {
            var handles = new HashSet<string>();
            foreach (var sep in LoadSymbols(db, typeof(Separator).Name, id => new Separator(id)))
            {
                // Keeps the first separator for each handle.
                if (!handles.Add(sep.Handle))
                {
                    continue;
                }
                separators.Add(new object[]
                {
                    sep.Handle, pageNodeId, sep.BasePoint.X, sep.BasePoint.Y, sep.SecondPoint.X, sep.SecondPoint.Y,
                });
            }
        }

        #endregion

        #region 内部処理

        /// <summary>
        /// モデル空間の全図形のID（ロックされた画層も含む）
        /// </summary>
        /// <summary>
        /// 帳票（帳票XDataを持つエンティティ）
        /// </summary>
        private static List<EVNETO.DBManager.ReportXData> ReadReports(Database db)
        {
            // Keeps only entities whose report XData is read and has a ReportHandle.
            var reports = new List<EVNETO.DBManager.ReportXData>();
            foreach (var id in GetModelSpaceIds(db))
            {
                var report = EVNETO.DBManager.ReportXData.FromObjectId(id);
                if (report != null && report.ReportHandle != null)
                {
                    reports.Add(report);
                }
            }
            return reports;
        }

        /// <summary>
        /// Collects model-space ids in a short transaction that is committed before returning;
        /// ReadPageSymbols appends to the returned list.
        /// </summary>
        private static List<ObjectId> GetModelSpaceIds(Database db)
        {
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ids = DwgInfoUtils.IterateModelSpace(tr, db, false).Select(e => e.ObjectId).ToList();
                tr.Commit();
                return ids;
            }
        }

        /// <summary>
        /// 指定したアプリケーション名のXDataを持つモデル空間の図形を読み込む（読み込めないものは除く）
        /// </summary>
        private static List<T> LoadSymbols<T>(Database db, string appName, Func<ObjectId, T> create) where T : Common.Symbol.Symbol
        {
            // Each call opens its own transaction; entities whose AppLoad returns false are
            // dropped.
            var result = new List<T>();
            using (var tr = db.TransactionManager.StartTransaction())
            {
                foreach (Entity ent in DwgInfoUtils.IterateModelSpace(tr, db, false))
                {
                    if (!XDataUtility.HasAnyRegAppName(ent, new[] { appName }))
                    {
                        continue;
                    }
                    T symbol = create(ent.ObjectId);
                    if (symbol.AppLoad(tr, db))
                    {
                        result.Add(symbol);
                    }
                }
                tr.Commit();
            }
            return result;
        }

        /// <summary>
        /// 配線端の点にある端子の番号（無い場合null）
        /// </summary>
        private static object GetTerminalNo(CircuitSymbol symbol, Point3d point)
        {
            // Returns a boxed long so Replace can bind it, or null, which it binds as NULL.
            if (symbol == null)
            {
                return null;
            }
            Terminal terminal = symbol.GetTerminalAtPoint(point);
            return terminal != null ? (object)(long)terminal.Index : null;
        }

        /// <summary>
        /// ページの行を削除し、新しい行を登録する
        /// </summary>
        private static void Replace(DBConnection conn, string table, long pageNodeId, List<object[]> rows, params string[] columns)
        {
            // Deletes even when rows is empty, so a page with no such objects has its old rows
            // cleared.
            using (var cmd = new SQLiteCommand("DELETE FROM " + table + " WHERE PageNodeId = @PageNodeId", conn.Connection))
            {
                cmd.Parameters.AddWithValue("@PageNodeId", pageNodeId);
                cmd.ExecuteNonQuery();
            }

            // For DWG_Location this gives "INSERT INTO DWG_Location (Handle, PageNodeId,
            // LocationNo) VALUES (@Handle, @PageNodeId, @LocationNo)"; names are concatenated,
            // values bound.
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})",
                table, string.Join(", ", columns), string.Join(", ", columns.Select(c => "@" + c)));
            foreach (var row in rows)
            {
                using (var cmd = new SQLiteCommand(sql, conn.Connection))
                {
                    for (int i = 0; i < columns.Length; i++)
                    {
                        // Each row must have at least as many values as columns, in matching
                        // order; null values are bound as DBNull.
                        cmd.Parameters.AddWithValue("@" + columns[i], row[i] ?? DBNull.Value);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion
    }
}
