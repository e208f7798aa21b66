/*
 * Regenerates the cabinets on pages whose devices use catalog shapes that have changed, deferring
 * the work to an idle handler. Each UpdateDeviceShapes call appends shapes to a shared static
 * queue and registers UpdateOnIdle; the idle run takes the whole queue at once, so shapes from
 * several calls are handled together. For each project it reads the device rows from the project
 * DB and replaces the rows of open pages with their live records. It keeps the devices whose
 * options name the group and parent of a changed shape. Each page holding such a device has its
 * drawing file opened, its cabinet regenerated and the file saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using log4net;
using EVNETO.Catalog;
using EVNETO.Common;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.Reactor;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using AcadApp = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Cabinet
{
    /// <summary>
    /// 機器の構成品の設定の変更に対応する為のクラス
    /// </summary>
    internal class DeviceShapeUpdator
    {
        /// <summary>
        /// Pending shapes, filled by UpdateDeviceShapes and emptied in one step by UpdateOnIdle.
        /// </summary>
        static List<CatalogShapeRecord> _changedShapes = new List<CatalogShapeRecord>();

        public static void UpdateDeviceShapes(CatalogShapeRecord shape)
        {
            UpdateDeviceShapes(new List<CatalogShapeRecord>() { shape });
        }
        public static void UpdateDeviceShapes(IEnumerable<CatalogShapeRecord> shapes)
        {
            _changedShapes.AddRange(shapes);

            EVNETO.Common.IJEApp.AppIdleManager.Instance.Regist(new EventHandler(UpdateOnIdle));
        }

        private static void UpdateOnIdle(object sender, EventArgs e)
        {
            // Returns before the handler is detached and the queue taken, so the queued shapes
            // stay pending while a command runs.
            if (AcadApp.DocumentManager.MdiActiveDocument != null &&
                !string.IsNullOrEmpty(AcadApp.DocumentManager.MdiActiveDocument.CommandInProgress))
            {
                //コマンドの動作中はアイドル処理を見送る
                return;
            }

            AcadApp.Idle -= new EventHandler(UpdateOnIdle);

            // The queue is copied and cleared before processing, so shapes queued during the
            // update wait for a later idle run.
            var list = new List<CatalogShapeRecord>(_changedShapes);
            _changedShapes.Clear();

            UpdateDeviceCatalogShapeImpl(list);
        }

        private static void UpdateDeviceCatalogShapeImpl(IEnumerable<CatalogShapeRecord> shapes)
        {
            // Nothing to do when the queue was empty at the idle run.
            if (shapes == null || !shapes.Any())
            {
                return;
            }

            foreach (var pair in ProjectUtility.GetProjects())
            {
                var projectName = pair.Key;
                var dbPath = pair.Value;

                using (var db = new DBConnection(dbPath, true))
                {
                    // Rows of group type 3 are read; the option match below selects among them.
                    var query = string.Format("SELECT * FROM {0} WHERE {1} = 3",
                        EVNETO.Common.IJEApp.ProjectDBDef.TableNames.DWG_PageSymbol,
                        EVNETO.Common.IJEApp.ProjectDBDef.DWG_PageSymbol.SymbolGroupType);

                    var table = db.Execute(query);
                    // A project whose query returns no table is skipped.
                    if (table == null)
                    {
                        continue;
                    }

                    var records = table.AsEnumerable().Select(r => new PageSymbolRecord(r, true)).ToList();

                    //開いているページがあれば最新の状態で置き換える
                    var openedRecords = IJEPageObjectManager.Instance.GetPageSymbolRecord(dbPath, typeof(DeviceSymbol));
                    // Every DB row from a page that has an open record is dropped and replaced by
                    // the live records, so the match uses the drawings' current options.
                    if (openedRecords.Any())
                    {
                        var openPages = openedRecords.Select(x => x.PageNodeId).Distinct().ToList();
                        records.RemoveAll(x => openPages.Contains(x.PageNodeId));
                        records.AddRange(openedRecords);
                    }

                    // A device matches when its options' Group and ParentId both equal those of
                    // some changed shape; a device without options never matches. Example: options
                    // with Group G and ParentId 5 match a shape G/5 but not G/6.
                    var devices = records.Where(d =>
                    {
                        var opt = d.GetOptions();

                        if (opt == null)
                        {
                            return false;
                        }

                        return shapes.Any(s =>
                        {
                            return opt.Group == s.GroupName &&
                                   opt.ParentId == s.ParentId;
                        });
                    });

                    // This filter is lazy, so Any here and UpdateDevices each evaluate it again.
                    if (!devices.Any())
                    {
                        continue;
                    }

                    UpdateDevices(dbPath, devices);
                }
            }
        }

        private static void UpdateDevices(string dbPath, IEnumerable<PageSymbolRecord> devices)
        {
            if (!devices.Any())
            {
                return;
            }

            CabinetManager cabinetManager = CabinetManager.GetManager(dbPath, true);

            // Any number of matching devices on a page causes a single regeneration of that page's
            // cabinet; the individual records are not used further.
            foreach (var group in devices.GroupBy(d => d.PageNodeId))
            {
                var nodeId = group.Key;
                var path = ProjectUtility.GetPagePath(cabinetManager.ProjectName, nodeId);
                if (string.IsNullOrEmpty(path) ||
                    !File.Exists(path))
                {
                    continue;
                }

                using (var editor = new DWGFileEditor(path))
                {
                    // A file that cannot be opened is skipped.
                    if (!editor.Open(true))
                    {
                        continue;
                    }

                    using (var tr = editor.StartTransaction())
                    {
                        // Regenerates the cabinet in the opened database and commits; once the
                        // file has opened, it is closed with saving requested.
                        CmdCabinet.RegenCabinet(cabinetManager, editor.Db, nodeId);
                        tr.Commit();
                    }
                    editor.Close(true);
                }
            }
        }
    }
}
