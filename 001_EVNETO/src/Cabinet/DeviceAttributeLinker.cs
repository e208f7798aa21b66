/*
 * Propagates circuit attribute changes onto the device symbols paired with those circuits. The
 * constructor takes a snapshot for the given pages. It pairs each primary circuit record with the
 * first device record that CabinetManager.IsPairSymbol accepts, reading the project DB and then
 * replacing each open page's rows with that drawing's current symbols. ExecuteUpdate, called
 * later, rereads the circuits on the open target pages. For each snapshot circuit whose handle and
 * location number are unchanged but whose tag, maker, catalog number or options differ, it writes
 * the circuit's current values onto the paired device in that device's drawing file, then
 * regenerates the cabinet.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using log4net;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.Reactor;
using Valrolio.Quavirel.DatabaseServices;

namespace EVNETO.Cabinet
{
    /// <summary>
    /// 回路と機器の紐付けクラス
    /// </summary>
    internal class DeviceAttributeLinker
    {
        /// <summary>
        /// Project database path; when it is empty or the file does not exist, no snapshot is taken
        /// and ExecuteUpdate does nothing.
        /// </summary>
        public string DBPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Pages whose circuits are tracked; circuit records from other pages are dropped, while
        /// device records are kept from every page.
        /// </summary>
        readonly List<long> _pageNodeIds = new List<long>();

        static readonly string QueryBase = string.Format("SELECT * FROM {0}", EVNETO.Common.IJEApp.ProjectDBDef.TableNames.DWG_PageSymbol);
        /// <summary>
        /// Loads every page symbol row whose group type is 1 or 3; GetSymbolPair then splits them
        /// into circuit and device records by SymbolGroupType.
        /// </summary>
        static readonly string QuerySymbols = string.Format("{0} WHERE {1} IN (1,3)",
                                                            QueryBase,
                                                            EVNETO.Common.IJEApp.ProjectDBDef.DWG_PageSymbol.SymbolGroupType);
        static readonly string QueryCircuitSymbols = string.Format("{0} WHERE {1} = 1",
                                                                    QueryBase,
                                                                    EVNETO.Common.IJEApp.ProjectDBDef.DWG_PageSymbol.SymbolGroupType);

        /// <summary>
        /// Snapshot of circuit-to-device pairs: each key is a primary circuit record and each value
        /// the device matched with it; circuits without a matching device are left out, and the map
        /// is null when the inputs are invalid.
        /// </summary>
        Dictionary<PageSymbolRecord, PageSymbolRecord> _symbolPairs = null;

        /// <summary>
        /// The snapshot is taken here, so the object must be created before the circuit attributes
        /// are edited and ExecuteUpdate called afterwards; created after the edit, it would find no
        /// difference.
        /// </summary>
        public DeviceAttributeLinker(string dbPath, IEnumerable<long> pageNodeId)
        {
            DBPath = dbPath;

            _pageNodeIds.AddRange(pageNodeId);

            _symbolPairs = GetSymbolPair();
        }

        public DeviceAttributeLinker(string dbPath, long pageNodeId) : this(dbPath, new List<long> { pageNodeId }) { }

        /// <summary>
        /// 回路と機器のシンボルのペアリストを取得
        /// </summary>
        /// <returns></returns>
        private Dictionary<PageSymbolRecord, PageSymbolRecord> GetSymbolPair()
        {
            // An empty page list also yields null, since no circuit could be tracked.
            if (string.IsNullOrEmpty(DBPath) || 
                !File.Exists(DBPath) ||
                !_pageNodeIds.Any())
            {
                return null;
            }

            DataTable table = null;

            using (var db = new DBConnection(DBPath, true))
            {
                var query = QuerySymbols;
                table = db.Execute(query);
            }

            // This sequence is lazy and each ToList below enumerates it, so a separate record
            // object is built per row for each list.
            var records = table.AsEnumerable().Select(r => new PageSymbolRecord(r, true));

            var primaryRecords = records.Where(x => x.SymbolGroupType == SymbolGroupType.Primary).ToList();
            var deviceRecords = records.Where(x => x.SymbolGroupType == SymbolGroupType.Device).ToList();
            // Circuits are limited to the target pages, but devices are not filtered by page, so a
            // circuit can be paired with a device on any page.
            primaryRecords.RemoveAll(c => !_pageNodeIds.Contains(c.PageNodeId));

            // For every open page, the drawing's current symbols replace the rows read from the DB
            // for that page, so the snapshot follows the open drawings rather than the stored
            // state.
            foreach (var pageReactor in IJEPageObjectManager.Instance.Reactors)
            {
                var pageId = pageReactor.PageNodeId;

                using (var tr = pageReactor.Document.Database.TransactionManager.StartTransaction())
                {
                    var database = pageReactor.Document.Database;
                    var pageObjectFactory = new PageObjectFactory(tr, database, pageReactor.PageNodeId);


                    if (_pageNodeIds.Contains(pageId))
                    {
                        // Only target pages contribute circuits, and a circuit without a tag is
                        // not tracked.
                        primaryRecords.RemoveAll(c => c.PageNodeId == pageId);
                        var circuits = pageReactor.GetCircuitSymbols(true);
                        foreach (var objId in circuits)
                        {
                            var pageSymbol = pageObjectFactory.GetPageSymbol(objId);
                            var circuitSymbol = pageSymbol as CircuitSymbol;
                            if (pageSymbol != null &&
                                circuitSymbol != null &&
                                circuitSymbol.GetSymbolGroupType() == SymbolGroupType.Primary &&
                                !string.IsNullOrEmpty(pageSymbol.Tag))
                            {
                                primaryRecords.Add(new PageSymbolRecord(circuitSymbol, database));
                            }
                        }
                    }

                    // Device rows are replaced for every open page, target or not; a live device
                    // is kept only if it has both a tag and a parent handle.
                    deviceRecords.RemoveAll(d => d.PageNodeId == pageId);
                    var devices = pageReactor.GetDeviceSymbols(true);
                    foreach (var objId in devices)
                    {
                        var pageSymbol = pageObjectFactory.GetPageSymbol(objId);
                        var deviceSymbol = pageSymbol as DeviceSymbol;

                        if (pageSymbol != null &&
                            deviceSymbol != null &&
                            deviceSymbol.GetSymbolGroupType() == SymbolGroupType.Device &&
                            !string.IsNullOrEmpty(pageSymbol.Tag) &&
                            !string.IsNullOrEmpty(deviceSymbol.ParentHandle))
                        {
                            deviceRecords.Add(new PageSymbolRecord(deviceSymbol, database));
                        }
                    }
                }
            }


            // Pairs each circuit with the first device IsPairSymbol accepts, or null; ToDictionary
            // throws if the same circuit record appears twice. Example: circuits A and B where
            // only A matches device D give {A: D, B: null}, and the loop below keeps just {A: D}.
            var temp = primaryRecords.ToDictionary(c => c, c => deviceRecords.FirstOrDefault(d => CabinetManager.IsPairSymbol(c, d)));
            var result = new Dictionary<PageSymbolRecord, PageSymbolRecord>();

            foreach (var pair in temp)
            {
                if (pair.Value != null)
                {
                    result[pair.Key] = pair.Value;
                }
            }

            return result;
        }

        public void ExecuteUpdate()
        {
            // No snapshot exists, for example because the DB file was missing.
            if (_symbolPairs == null)
            {
                return;
            }

            //開いている図面ベースの回路情報を取得
            var circuitRecords = new List<PageSymbolRecord>();
            // Only open target pages are reread, so a snapshot circuit on a page that is not open
            // finds no match below and is skipped; circuits without a tag are included here, so a
            // cleared tag still shows up as a difference.
            foreach (var pageReactor in IJEPageObjectManager.Instance.Reactors.Where(x => _pageNodeIds.Contains(x.PageNodeId)))
            {
                var pageId = pageReactor.PageNodeId;

                //古い値は消しておく
                circuitRecords.RemoveAll(c => c.PageNodeId == pageId);

                using (var tr = pageReactor.Document.Database.TransactionManager.StartTransaction())
                {
                    var database = pageReactor.Document.Database;
                    var pageObjectFactory = new PageObjectFactory(tr, database, pageReactor.PageNodeId);


                    var circuits = pageReactor.GetCircuitSymbols(true);
                    foreach (var objId in circuits)
                    {
                        var pageSymbol = pageObjectFactory.GetPageSymbol(objId);
                        var circuitSymbol = pageSymbol as CircuitSymbol;
                        if (pageSymbol != null &&
                            circuitSymbol != null &&
                            circuitSymbol.GetSymbolGroupType() == SymbolGroupType.Primary)
                        {
                            circuitRecords.Add(new PageSymbolRecord(circuitSymbol, database));
                        }
                    }
                }
            }

            //差分の取得
            var diffDeviceSymbols = new Dictionary<PageSymbolRecord, PageSymbolRecord>();
            foreach (var pair in _symbolPairs)
            {
                var newDevice = pair.Value;
                var oldCircuit = pair.Key;

                //新情報を検索
                var newCircuit = circuitRecords.FirstOrDefault(x => x.PageNodeId == oldCircuit.PageNodeId &&
                                                                    x.Handle == oldCircuit.Handle);

                // A circuit is matched by page and drawing handle; one that was deleted finds no
                // match, and its device is left alone.
                if (newCircuit != null)
                {
                    var oldOption = oldCircuit.GetOptions();
                    var newOption = newCircuit.GetOptions();

                    //回路番号が変わっていたら別の対象
                    if (oldCircuit.LocationNo != newCircuit.LocationNo)
                    {
                        continue;
                    }

                    // A null option compares as an empty string, so a missing option equals an
                    // empty one.
                    var oldOptionString = oldOption == null ? string.Empty : oldOption.ToString();
                    var newOptionString = newOption == null ? string.Empty : newOption.ToString();

                    if (oldCircuit.Tag != newCircuit.Tag ||
                        oldCircuit.Maker != newCircuit.Maker ||
                        oldCircuit.CatalogNo != newCircuit.CatalogNo ||
                        oldOptionString != newOptionString)
                    {
                        // Keyed by the current circuit record so that its new values can be copied
                        // onto the device.
                        diffDeviceSymbols[newCircuit] = newDevice;
                    }
                }
            }

            if (!diffDeviceSymbols.Any())
            {
                return;
            }

            // Devices are grouped by the page that holds them, so each drawing file is opened
            // once.
            var projectName = ProjectUtility.GetProjectNameFromDBPath(DBPath);

            foreach (var group in diffDeviceSymbols.Values.GroupBy(x => x.PageNodeId))
            {
                var nodeId = group.Key;
                // A page whose drawing file cannot be found is skipped without error.
                var path = ProjectUtility.GetPagePath(projectName, nodeId);
                if (string.IsNullOrEmpty(path) ||
                    !File.Exists(path))
                {
                    continue;
                }

                using (var editor = new DWGFileEditor(path))
                {
                    var needsSave = false;
                    editor.Open(true);
                    var database = editor.Db;

                    using (var tr = editor.StartTransaction())
                    {
                        var pageFactory = new PageObjectFactory(tr, database, nodeId);
                        var needsCommit = false;

                        foreach (var deviceRec in group)
                        {
                            // Finds the circuit record this device was stored under (held in
                            // oldDevice); when none is found, the default KeyValuePair has a null
                            // Key, which the check below skips.
                            var oldDevice = diffDeviceSymbols.FirstOrDefault(x => x.Value == deviceRec).Key;
                            if (oldDevice != null)
                            {
                                // The device is looked up by its stored handle; an invalid id
                                // means it is no longer in this file.
                                var objId = DwgInfoUtils.ToObjectId(database, deviceRec.Handle);
                                if (objId.IsValid)
                                {
                                    var device = pageFactory.GetSymbol<DeviceSymbol>(objId);
                                    if (device != null)
                                    {
                                        // Copies the circuit's options, tag, maker and catalog
                                        // number onto the device, writing a null option as an
                                        // empty string.
                                        device.Option = oldDevice.GetOptions() == null
                                                        ? string.Empty
                                                        : oldDevice.GetOptions().ToString();
                                        device.SetTag(tr, database, oldDevice.Tag);
                                        device.SetAttribute(tr, database, "MAKER", oldDevice.Maker);
                                        device.SetAttribute(tr, database, "CATALOGNO", oldDevice.CatalogNo);

                                        device.AppSave(tr, database);

                                        needsCommit = true;
                                    }
                                }
                            }
                        }

                        // The transaction is committed only when at least one device was written;
                        // otherwise it is disposed without a commit, and the file is closed
                        // without saving.
                        if (needsCommit)
                        {
                            tr.Commit();
                            needsSave = true;
                        }
                    }

                    if (needsSave)
                    {
                        // The cabinet is regenerated after the commit so that it reflects the new
                        // device attributes.
                        var cabinetManager = CabinetManager.GetManager(DBPath, false);
                        CmdCabinet.RegenCabinet(cabinetManager, database, nodeId);
                    }

                    if (needsSave && editor.Doc == null)
                    {
                        //ドキュメントを開いていない時はPageObjectDBに情報を保存してしまう
                        //保存しないと展示された制御盤などが元に戻る
                        var manager = new PageObjectDBManager(DBPath);
                        manager.SaveAll(database, nodeId);
                    }

                    // The file is saved only when a device changed.
                    editor.Close(needsSave);
                }
            }
        }
    }
}
