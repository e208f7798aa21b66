/*
 * Inserts device shapes into cabinet (board) blocks of a page drawing. InsertDevice collects
 * primary circuit symbols and the device symbols that match them, from the saved project database
 * and from every open page of the same project. It lets the user pick a board and an item in a
 * dialog, then queues the InsertToBoardBlock command with the board handle, page node id and
 * symbol handle as command-line answers. InsertToBoardBlock opens the board for in-place reference
 * editing, builds a temporary drawing of the device's front shape, drags it into place and
 * attaches DeviceSymbol data. Closing that edit sets off a chain of command events that rebuilds
 * the page's cabinet blocks, and the static helpers build the temporary shape drawings from
 * catalog files, option shapes or plain rectangles.
 */
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using EVNETO.Config;
using EVNETO.Common;
using EVNETO.Command.Helper;
using EVNETO.Common.Page;
using EVNETO.Common.Attribute;
using EVNETO.Common.Interaction;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.Common.IJEApp;
using EVNETO.DBManager;
using EVNETO.Reactor;
using EVNETO.Catalog;
using EVNETO.PageObject;
using EVNETO.GUI;
using log4net;
using Valrolio.Quavirel.Colors;
using Application = Valrolio.Quavirel.ApplicationServices.Application;

namespace EVNETO.Cabinet
{
    /// <summary>
    /// Commands are instance methods, and the REFCLOSE handlers are registered with the instance
    /// that ran InsertToBoardBlock. Each handler runs on that same instance, so removing a handler
    /// with a new delegate matches the registered one, because delegates with the same target and
    /// method compare equal.
    /// </summary>
    class CmdInsertDevice
    {
        /// <summary>
        /// Prefix for generated shape block names; CreateShapeBlockName appends the first free
        /// counter to it.
        /// </summary>
        public const string ShapeBlockPrefix = "_Shp";

        /// <summary>
        /// Session makes the command run in application context so it can queue work in the active
        /// document; NoBlockEditor keeps it out of the block editor.
        /// </summary>
        [CommandMethod("InsertDevice", CommandFlags.Session | CommandFlags.NoBlockEditor)]
        public void InsertDevice()
        {
            // The LT edition has no device insertion, so the command silently does nothing.
            if (AppConstants.AppEdition == AppConstants.eEdition.LT)
                return;

            var doc = Application.DocumentManager.MdiActiveDocument;
            // Without a current page object there is no project database to read, so the command
            // ends.
            var page = IJEPageObjectManager.Current;
            if (page == null)
                return;
            var db = doc.Database;

            var dbPath = page.ProjectDBPath;

            var mgr = CabinetManager.GetManager(dbPath, false);

            //REFEDITNAMEを取得
            string refEditName = Convert.ToString(Application.GetSystemVariable("REFEDITNAME"));
            InnerBoard board = null;
            if (!string.IsNullOrEmpty(refEditName))
            {
                // When a reference edit is open, REFEDITNAME holds the edited block's name, and
                // the first cabinet shape with that block name becomes the preselected board. An
                // empty value means no edit is open, and board stays null.
                board = mgr.CabinetShapes.SelectMany(x => x).FirstOrDefault(b => b.BlockName == refEditName);
            }

            //ProjectDBから前回のRC一覧情報取得
            List<PageSymbolRecord> rcCircuits = null;
            // Loads every saved page symbol row of the project as the starting list; rows for
            // pages open in the editor are replaced below with live drawing data.
            using (var conn = new DBConnection(dbPath, true))
            {
                DataTable dt = conn.Execute(String.Format("SELECT * FROM {0}",
                    ProjectDBDef.TableNames.DWG_PageSymbol));
                rcCircuits = dt.AsEnumerable().Select(r => new PageSymbolRecord(r, true)).ToList();
            }

            var inputDict = new Dictionary<PageSymbolRecord, PageSymbolRecord>();
            if (rcCircuits != null)
            {
                //削除分の補正を含んだテーブルを作成
                foreach (var page2 in IJEPageObjectManager.Instance.Reactors)
                {
                    // Only open pages of the current page's project are merged, because page node
                    // ids can repeat across projects.
                    if (page2.OwnerProjectName != page.OwnerProjectName)
                        continue;
                    // A transaction on that page's own document is needed so that AppLoad can read
                    // symbol data from its database.
                    using (var tr = page2.Document.TransactionManager.StartTransaction())
                    {
                        //今回のRCトランザクションをオープンした時のdb情報と、保存してあるProjectDBの情報は異なっているので、直接、データベースから情報を取得する
                        var circuits = page2.GetCircuitSymbols(true).Select(x => new CircuitSymbol(x, page2.PageNodeId)).ToList();
                        //今回のRCトランザクションをオープンした時のdb情報と、保存してあるProjectDBの情報は異なっているので、直接、データベースから情報を取得する
                        var devices = page2.GetDeviceSymbols(true).Select(x => new DeviceSymbol(x, page2.PageNodeId)).ToList();

                        // AppLoad fills each symbol's data from the drawing before it is turned
                        // into a record.
                        circuits.ForEach(s => s.AppLoad(tr, page2.Document.Database));
                        devices.ForEach(s => s.AppLoad(tr, page2.Document.Database));

                        // For an open page, the saved rows are dropped and replaced by its circuit
                        // and device symbols, so unsaved additions and deletions in that drawing
                        // are reflected. An open page with no symbols ends up with no rows at all.
                        rcCircuits.RemoveAll(s => s.PageNodeId == page2.PageNodeId);
                        rcCircuits.AddRange(circuits.Select(x => new PageSymbolRecord(x, page2.Document.Database)));
                        rcCircuits.AddRange(devices.Select(x => new PageSymbolRecord(x, page2.Document.Database)));
                    }
                }

                // Both queries are deferred, so they run over the merged list as it stands now,
                // and devices2 is enumerated again for each primary.
                var primaries = rcCircuits.Where(x => x.SymbolGroupType.IsPrimary());
                var devices2 = rcCircuits.Where(x => x.SymbolGroupType.IsDeviceSymbol());
                foreach (var primary in primaries)
                {
                    // A device belongs to a primary only when location, tag, maker and catalog
                    // number are all equal. The first such device wins and any later duplicates
                    // are ignored.
                    var primaryDevice = devices2
                        .FirstOrDefault(d => primary.LocationNo == d.LocationNo
                            && primary.Tag == d.Tag
                            && primary.Maker == d.Maker
                            && primary.CatalogNo == d.CatalogNo);

                    if (primaryDevice != null)
                    {
                        //RC一覧情報の更新
                        //編集中の筐体外にある情報を弾く
                        if (board != null && primaryDevice.ParentHandle != board.Handle)
                        {
                            // While a board is being edited, a device placed in some other board
                            // is treated as unmatched, so the primary is listed with no device.
                            primaryDevice = null;
                        }
                        // Every primary gets an entry. The value is null when no device matches or
                        // when the match lies outside the edited board.
                        inputDict[primary] = primaryDevice;
                    }
                    else
                    {
                        inputDict[primary] = null;
                    }
                }

            }

            //筐体名だけだと、一意に判定できないため、
            //のちほど、BoardBlockより判定
            PageSymbolRecord insertItem = null;
            InnerBoard board2 = null;
            // The dialog receives the preselected board, the primary-to-device map and all cabinet
            // shapes. On OK it yields the chosen item, which may be null, and the chosen board.
            using (var frm = new FormInsertDevice())
            {
                frm.SelectedBoard = board;
                frm.Primary_Device = inputDict;
                frm.CabinetItems = mgr.CabinetShapes.ToList();

                // Any result other than OK ends the command with nothing changed.
                if (Application.ShowModalDialog(frm) != DialogResult.OK)
                    return;
                insertItem = frm.InsertItem;
                board2 = frm.SelectedBoard;
            }
            
            //RC一覧が見えなくなるので、フォーカスさせておく
            var tools = new CrossPageTools();
            tools.FocusPageSymbol(board2.PageNodeId, board2.Handle);

            if (insertItem != null)
            {
                // The active document is read again after focusing, so the queued command goes to
                // whichever document is active now.
                doc = Application.DocumentManager.MdiActiveDocument;
                // Queues InsertToBoardBlock. Each space ends one prompt, answering its board
                // handle, page node id and symbol handle prompts in order. The data travels as
                // text because the command only runs after this one returns. For example, board
                // 2A0, page 15 and symbol 3F1 give "InsertToBoardBlock 2A0 15 3F1 ".
                doc.SendStringToExecute("InsertToBoardBlock " + 
                    board2.Handle + " " + 
                    insertItem.PageNodeId + " " + 
                    insertItem.Handle + " ", true, false, false);
            }
            else
            {
                // With no item chosen, -1 answers the page prompt and the lone space gives an
                // empty handle. InsertToBoardBlock then finds no record and makes no shape; it
                // only opens the board for editing, after which the queued InsertSymbol command
                // follows.
                doc.SendStringToExecute("InsertToBoardBlock " + 
                    board2.Handle + " " + 
                    (-1) + " " + 
                    string.Empty + " " + 
                    "InsertSymbol ", true, false, false);
            }
        }

        [CommandMethod("InsertToBoardBlock")]
        public void InsertToBoardBlock()
        {
            var page = IJEPageObjectManager.Current;
            if (page == null)
                return;

            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;
            // The three prompts have empty messages because their answers come from the string
            // queued by InsertDevice.
            var pr = ed.GetString("");
            if (pr.Status != PromptStatus.OK)
                return;
            var boardHandle = pr.StringResult;
            if (string.IsNullOrEmpty(boardHandle))
                return;

            string tempTransPath = String.Empty;
            var catalogList = new List<CatalogShapeRecord>();
            PageSymbolRecord rec = null;

            {

                var pi = ed.GetInteger("");
                if (pi.Status != PromptStatus.OK)
                    return;

                long pageNodeId = pi.Value;

                PromptResult ps = ed.GetString("");
                string symHandle = "";
                // A failed or cancelled handle prompt leaves the handle empty, and
                // GetCircuitSymbolRecord answers an empty handle with null.
                if (ps.Status == PromptStatus.OK)
                {
                    symHandle = ps.StringResult;
                }

                // rec is non-null only for a primary symbol. In that case the front view of its
                // catalog shape is written to a temporary drawing, or an existing catalog file
                // path is returned as it is.
                rec = GetCircuitSymbolRecord(pageNodeId, symHandle);

                if (rec != null)
                {
                    tempTransPath = CreateShapeAsTempDWG(rec, CatalogShapeRecord.eFileType.eFront);
                }
            }

            // The manager and the board come from the current page, not from the page node id read
            // above, so the board handle must belong to the current drawing.
            var mgr = CabinetManager.GetManager(page.ProjectDBPath, false);
            if (mgr == null)
                return;

            var board = mgr.GetBoard(page.PageNodeId, boardHandle);
            if (board == null)
                return;

            // An invalid id means the handle does not resolve in this drawing, so nothing is
            // inserted.
            ObjectId boardId = db.ToObjectId(boardHandle);
            if (!boardId.IsValid)
                return;

            //最後のHandle資料ではUCSとインサートする筐体が別RCの場合があるので
            //editおよびUCSの設定を明示的に行う
            var notClose = EndRefedit(board.BlockName);

            // EndRefedit returns false only when this board is already the block under edit.
            // Otherwise any other open edit has been closed, and the board is opened for editing
            // here; either way insertion continues.
            if(notClose)
            {
                // The id is resolved again after the possible REFCLOSE above.
                var boardId2 = db.ToObjectId(boardHandle);
                //2015.08.17
                //選択時にレイヤチェックをすると機器図形挿入のコマンドでレスポンスが
                //悪くなるので、挿入できる状態(レイヤチェックNG)の場合は早めにダイアログを出して終了する
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // The last argument forces the open even on a locked layer, so that the layer
                    // can be inspected. A locked or frozen layer stops the command with a message
                    // before any edit starts.
                    var ent = tr.GetObject(boardId2, OpenMode.ForRead, false, true) as Entity;
                    var layer = tr.GetObject(ent.LayerId, OpenMode.ForRead) as LayerTableRecord;
                    if (layer.IsLocked || layer.IsFrozen)
                    {
                        ed.WriteMessage("\n画層のロック、フリーズを解除してください。");
                        return;
                    }
                 }
                //選択して編集モードに
                ed.SetImpliedSelection(new ObjectId[] { boardId2 });
                try
                {
                    // Runs the command-line -REFEDIT through acedInvoke, passing its option
                    // answers as strings, with the board set as the implied selection just before.
                    using (var rb = new ResultBuffer())
                    {
                        rb.Add(UnmanagedFunc.RTSTR, "Command");
                        rb.Add(UnmanagedFunc.RTSTR, "-REFEDIT");
                        rb.Add(UnmanagedFunc.RTSTR, "OK");
                        rb.Add(UnmanagedFunc.RTSTR, "A");
                        rb.Add(UnmanagedFunc.RTSTR, "Y");
                        var res = IntPtr.Zero;
                        UnmanagedFunc.acedInvoke(rb.ResbufObject, ref res);
                    }
                    // The board's cabinet blocks are rebuilt when this edit is closed (REFCLOSE).
                    doc.CommandWillStart += new CommandEventHandler(BeginRefClose);
                    //AutoUCSの調整
                    var reactor = AutoUCSManager.Instance.GetReactor(doc);
                    // When the document has an AutoUCS reactor, the board is registered with it as
                    // a container.
                    if (reactor != null)
                        reactor.AddContainer(boardId2);
                }
                catch (System.Exception)
                {
                    // Failures while starting the edit are swallowed, so insertion continues even
                    // without an open edit.
                    ;
                }
            }

            // This check comes only after the edit is opened, so a missing shape still leaves the
            // board in edit mode. It is also the path taken when InsertDevice passes no item.
            if(string.IsNullOrEmpty(tempTransPath))
            {
                ed.WriteMessage("\n機器の形状が設定されていません。");
                return;
            }
            // newDb only reads the shape file to get its page-symbol dictionary; the geometry
            // itself is imported separately into the current drawing.
            using (var newDb = new Database(false, true))  //ソースを読み込む為のデータベース
            using (var tr = db.TransactionManager.StartTransaction())
            {
                doc = Application.DocumentManager.MdiActiveDocument;
                db = doc.Database;
                ed = doc.Editor;


                newDb.ReadDwgFile(tempTransPath, System.IO.FileShare.Read, true, "");
                var xdata = DwgDictionaryUtils.LoadPageSymbolDictionary(newDb);
                // A shape file without device-symbol data, such as a catalog file returned
                // unchanged, gets default device data at a 1:1 scale.
                if (xdata == null || xdata.GetAppName() != typeof(DeviceSymbol).Name)
                {
                    xdata = new PageSymbolXDataIO("2015071701");
                    xdata.SetAppName(typeof(DeviceSymbol));
                    xdata.SetSymbolGroupType(SymbolGroupType.Device);
                    xdata.SetCategory(PageSymbolXDataIO.SymbolKind.Device.ToString());
                    xdata.SetScaleDenominator(1);
                    xdata.SetScaleNumerator(1);
                }
               

                // This stays 1, so the device takes exactly the board's X scale. For example, a
                // board at scale 2 gives a device at uniform scale 2.
                double boardScaleDen = 1;

                
                //トランザクションファイル読み込み
                ObjectId blkId = DwgInfoUtils.ImportAsBlockRecord(tr, db, tempTransPath, "*", true);
                // The whole temporary drawing was imported as a new block definition, which is
                // opened for write so that attribute definitions can be added.
                BlockTableRecord blkTblRec = tr.GetObject(blkId, OpenMode.ForWrite) as BlockTableRecord;


                //ブロック定義に表示属性作成
                CreateDeviceAttributes(tr, db, blkTblRec);

                // The reference starts at the origin. The jig moves it, and it is added to the
                // database only after the drag is accepted.
                using (var br = new BlockReference(Point3d.Origin, blkId))
                {
                    var isUpdated = false;
                    //xrefの場合は、筐体の縮尺はxref図面で行われるため、
                    //選択された筐体がモデル空間の場合のみ縮尺を掛け合わせる
                    {
                        // Reads the board by the id resolved before the edit. If that object is
                        // not a block reference, no scaling is applied.
                        BlockReference selectedBoard = tr.GetObject(boardId, OpenMode.ForRead, false, true) as BlockReference;

                        if (selectedBoard != null)
                        {
                            // Scale3d with a single value gives uniform scaling taken from the
                            // board's X factor.
                            br.ScaleFactors = new Scale3d(selectedBoard.ScaleFactors.X / boardScaleDen);
                        }
                    }

                    var jig = new BlockJig(br);
                    // Cancelling the drag leaves isUpdated false, so the transaction is disposed
                    // without commit and the imported block definition and its attributes roll
                    // back with it.
                    var pr2 = ed.Drag(jig);
                    if (pr2.Status == PromptStatus.OK)
                    {
                        //ブロック参照にDeviceSymbolのXデータ付与
                        //モデル空間
                        var bId = DwgInfoUtils.GetBlockTableRecordId(db, null, false);
                        var bTblRec = tr.GetObject(bId, OpenMode.ForWrite) as BlockTableRecord;

                        // The jigged reference is appended to the fetched block table record, and
                        // the attribute entities created for it are set to ByBlock color.
                        var brId = bTblRec.AppendEntity(br);
                        tr.AddNewlyCreatedDBObject(br, true);

                        //属性内容設定
                        var attRefIds = br.MakeAttributeReference();
                        foreach (var attId in attRefIds)
                        {
                            var att = tr.GetObject(attId, OpenMode.ForWrite, false, true) as Entity;
                            if (att != null)
                            {
                                att.Color = DwgInfoUtils.ColorByBlock;
                            }
                        }

                        // The new symbol copies the shape file's data or the default data, points
                        // to the board through ParentHandle, and is saved once before its
                        // attributes are set.
                        var symbol = new DeviceSymbol(br.ObjectId, page.PageNodeId);
                        symbol.CopyXDataFrom(xdata);
                        symbol.ParentHandle = boardHandle;
                        symbol.AppSave(tr, db);

                        // With a primary record, the tag, location, catalog number and maker are
                        // copied from it without asking, and its catalog options are stored in
                        // Option.
                        if (rec != null)
                        {
                            {
                                symbol.SetTag(tr, db, rec.Tag);
                                symbol.SetLocation(tr, db, rec.LocationNo);
                                symbol.SetAttribute(tr, db, "CATALOGNO", rec.CatalogNo);
                                symbol.SetAttribute(tr, db, "MAKER", rec.Maker);
                            }
                            var cata = rec.GetOptions();
                            if (cata != null)
                            {
                                symbol.Option = cata.ToString();
                            }
                            symbol.AppSave(tr, db);
                            isUpdated = true;
                        }
                        else
                        {
                            //ロケーションの強制せっと
                            symbol.SetLocation(tr, db, board.Location);

                            // Without a record, the board's location is forced and the user edits
                            // the attributes. Cancelling that form leaves isUpdated false, which
                            // drops the inserted reference along with the whole transaction.
                            if (SymbolEditTool.ShowFormEditAttributes(tr, db, symbol, false, false) == SymbolEditTool.SymbolEditStatus.OK)
                            {
                                symbol.AppSave(tr, db);
                                isUpdated = true;
                            }
                        }
                    }

                    if (isUpdated)
                    {
                        // This is the only commit point, so the block definition, reference,
                        // attributes and symbol data are kept together or not at all.
                        tr.Commit();
                    }
                }
            }

            //選択状態をクリアする
            ed.SetImpliedSelection(new ObjectId[]{});

            //コマンド終了
        }

        /// <summary>
        /// 編集作業を終了する際のイベントの登録を行うメソッド
        /// (Refcloseのイベント登録)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BeginRefClose(object sender, Valrolio.Quavirel.ApplicationServices.CommandEventArgs e)
        {
            // Runs on every command start in the document after an insertion. Only a command whose
            // name contains REFCLOSE hooks the cancel and end handlers.
            var doc = sender as Document;

            if (e.GlobalCommandName.ToUpper().Contains("REFCLOSE"))
            {
                doc.CommandCancelled += new CommandEventHandler(CancelRefClose);
                doc.CommandEnded += new CommandEventHandler(EndRefClose);
            }
        }
        /// <summary>
        /// refcloseがキャンセルした時にイベントを解除するメソッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CancelRefClose(object sender, Valrolio.Quavirel.ApplicationServices.CommandEventArgs e)
        {
            var doc = sender as Document;

            // A cancelled REFCLOSE removes all three handlers, so no rebuild happens and a later
            // REFCLOSE no longer triggers one.
            if (e.GlobalCommandName.ToUpper().Contains("REFCLOSE"))
            {
                //キャンセルされたイベントからBeginRefCloseが走ることがあるので
                //BeginRefCloseの登録も解除する
                doc.CommandWillStart -= new CommandEventHandler(BeginRefClose);
                doc.CommandCancelled -= new CommandEventHandler(CancelRefClose);
                doc.CommandEnded -= new CommandEventHandler(EndRefClose);
            }
        }
        /// <summary>
        /// refclose終了後のイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EndRefClose(object sender, Valrolio.Quavirel.ApplicationServices.CommandEventArgs e)
        {
            var doc = sender as Document;

            if (e.GlobalCommandName.ToUpper().Contains("REFCLOSE"))
            {
                // All three handlers are unhooked before the work is done, so the rebuild runs
                // once for each registration.
                doc.CommandWillStart -= new CommandEventHandler(BeginRefClose);
                doc.CommandCancelled -= new CommandEventHandler(CancelRefClose);
                doc.CommandEnded -= new CommandEventHandler(EndRefClose);

                var oprId = ProjectUtility.GetDWGOwnerProject(doc);
                // A drawing that belongs to no project has nothing to rebuild.
                if (string.IsNullOrEmpty(oprId)) return;

                var dbPath = ProjectUtility.GetProjectDBPath(oprId);
                var pageId = ProjectUtility.GetPageNodeId(doc);
                var mgr = CabinetManager.GetManager(dbPath, true);

                //筐体ブロックを作り直します。
                foreach (var bl in mgr.CabinetShapes.Where(x => x.PageNodeId == pageId))
                    CmdCabinet.CreateCabinetBlockTableRecord(doc.Database, bl);


                // Every cabinet block of this page is rebuilt so that changes saved from the edit
                // show up, and the cabinet tree refresh is deferred until idle time.
                DBTreeManager.Instance.ResetCabinetTreeOnIdle(true, false);
            }
        }

#region privates

        /// <summary>
        /// 指定ページ・ハンドルの一次側シンボルのレコードを取得する
        /// 一次側シンボルでなければnullを返す
        /// </summary>
        /// <param name="pageNodeId"></param>
        /// <param name="symHandle"></param>
        /// <returns></returns>
        public static PageSymbolRecord GetCircuitSymbolRecord(long pageNodeId, string symHandle)
        {
            PageSymbolRecord rec = null;
            var page = IJEPageObjectManager.Current;
            if (page == null)
                return null;


            // An empty handle skips both lookups, and the method returns null.
            if (!string.IsNullOrEmpty(symHandle))
            {
                // A page open in the editor is read from its drawing; a closed page falls back to
                // the saved project database.
                // Page node ids repeat across projects: the open page must belong to the current page's project.
                var pageReactor = IJEPageObjectManager.Instance.Reactors.FirstOrDefault(x => x.PageNodeId == pageNodeId && x.OwnerProjectName == page.OwnerProjectName);
                // No open page matches, so the saved row is read from the project database
                // instead.
                if (pageReactor == null)
                {
                    using(var conn = new DBConnection(page.ProjectDBPath, true))
                    {

                        // Single quotes in the handle are doubled so it stays one SQL string
                        // literal, while the numeric page node id is inserted directly. Only the
                        // first matching row is used.
                        var query = String.Format("SELECT * FROM {0} WHERE {1} = {2} AND {3} = '{4}'",
                            ProjectDBDef.TableNames.DWG_PageSymbol,
                            ProjectDBDef.DWG_PageSymbol.PageNodeId, pageNodeId,
                            ProjectDBDef.DWG_PageSymbol.Handle, symHandle.Replace("'", "''"));
                        var dt = conn.Execute(query);
                        if (dt.Rows.Count == 0)
                            return null;
                        rec = new PageSymbolRecord(dt.Rows[0], true);
                    }
                }
                else
                {
                    // The circuit is identified by handle and page. AppLoad returning false means
                    // it could not be read, which gives null.
                    var circuit = new CircuitSymbol(symHandle, pageNodeId);
                    using (var tr = pageReactor.Document.Database.TransactionManager.StartTransaction())
                    {
                        if (!circuit.AppLoad(tr, pageReactor.Document.Database))
                            return null;
                    }
                    rec = new PageSymbolRecord(circuit, pageReactor.Document.Database);
                }
            }
            // Both sources are filtered the same way: any symbol other than a primary becomes
            // null.
            if (rec != null && rec.SymbolGroupType != SymbolGroupType.Primary)
                rec = null;
            return rec;
        }

        /// <summary>
        /// Returns the path of the first chosen file whose page-symbol dictionary names
        /// DeviceSymbol. Other choices print a message when a document is open and show the dialog
        /// again; closing it with anything but OK returns null.
        /// </summary>
        public static string SelectDeviceFile()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;

            Editor ed = null;
            if (doc != null)
            {
                ed = doc.Editor;
            }

            string path = null;
            using (var frm = new FormInsertSymbol())
            {
                while (frm.ShowDialog() == DialogResult.OK)
                {
                    //機器シンボル記録の確認
                    string spath = frm.SymbolPath;
                    if(string.IsNullOrEmpty(spath))
                    {
                        continue;
                    }

                    using (var newDb = new Database(false, true))  //ソースを読み込む為のデータベース
                    {
                        newDb.ReadDwgFile(spath, System.IO.FileShare.Read, true, "");
                        var xdata = DwgDictionaryUtils.LoadPageSymbolDictionary(newDb);
                        if (xdata == null)
                        {
                            if (ed != null)
                            {
                                ed.WriteMessage("\nシンボルファイルを選択してください");
                            }
                            continue;
                        }
                        if (xdata.GetAppName() != typeof(DeviceSymbol).Name)
                        {
                            if (ed != null)
                            {
                                ed.WriteMessage("\n機器シンボルではありません");
                            }
                            continue;
                        }

                        path = spath;
                        break;
                    }
                }
            }
            return path;
        }


        /// <summary>
        /// 編集中の筐体が挿入筐体と異なれば
        /// 編集作業を終了する
        /// </summary>
        /// <param name="nextEdit"></param>
        /// <returns></returns>
        static bool EndRefedit(string nextEdit)
        {
            // Returns true when the caller must open the board for editing, meaning no edit is
            // open or another block's edit was just closed. Returns false when the named block is
            // already being edited or no document is active.
            var doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return false;

            string refEditName = Convert.ToString(Application.GetSystemVariable("REFEDITNAME"));

            if (String.IsNullOrEmpty(refEditName))
            {
                return true;
            }
            if (nextEdit == refEditName)
            {
                return false;
            }

            var noti = System.Windows.Forms.MessageBox.Show(refEditName + "への編集を保存しますか?",
                "確認",
                 System.Windows.Forms.MessageBoxButtons.YesNo,
                 System.Windows.Forms.MessageBoxIcon.Question);

            // Yes answers REFCLOSE with S to save the edited block, and No answers with D to
            // discard it.
            var closeKey = noti == DialogResult.Yes ? "S" : "D";

            // REFCLOSE is sent through acedInvoke before the method returns true, so the caller's
            // new -REFEDIT follows the close.
            using (var rb = new ResultBuffer())
            {
                rb.Add(UnmanagedFunc.RTSTR, "Command");
                rb.Add(UnmanagedFunc.RTSTR, "REFCLOSE");
                rb.Add(UnmanagedFunc.RTSTR, closeKey);
                var res = IntPtr.Zero;
                UnmanagedFunc.acedInvoke(rb.ResbufObject, ref res);
            }

            return true;
        }

        /// <summary>
        /// 編集で変更した筐体内容を上書保存する
        /// </summary>
        [CommandMethod("SaveRefEdit")]
        public void SaveRefEdit()
        {
            // Saves and closes the current reference edit. If the REFCLOSE handlers are
            // registered, they then rebuild the page's cabinet blocks.
            var doc = Application.DocumentManager.MdiActiveDocument;
            doc.Editor.Command("REFCLOSE", "S");
        }

        /// <summary>
        /// ファイルパスを作成する処理
        /// </summary>
        /// <returns></returns>
        private static string CreateTempDWGFilePath()
        {
            // GetTempFileName creates an empty .tmp file and returns its path. Swapping the
            // extension gives a .dwg path beside it, for example tmp1A2B.tmp becomes tmp1A2B.dwg,
            // which SaveAs writes later.
            string path = System.IO.Path.GetTempFileName();
    
            string ext = System.IO.Path.GetExtension(path);
            path = path.Replace(ext, ".dwg");
            return path;
        }

        /// <summary>
        /// 機種の寸法から矩形を作成する
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private static Polyline RectFromShape(CatalogShapeRecord shape, CatalogShapeRecord.eFileType type)
        {
            // Builds a closed rectangle for one view of a catalog shape around the insertion
            // point. For W=100, H=50, D=80 and E=10: front corners are ±50, ±25; right spans x
            // from -70 to 10; left spans -10 to 70; top spans y from -70 to 10. Any other view
            // leaves the polyline empty.
            Polyline pl = new Polyline();
            var ptList = new List<Point2d>();
            if (type == CatalogShapeRecord.eFileType.eFront)
            {
                double w = shape.W;
                double h = shape.H;
                ptList.Add(new Point2d(-w / 2, -h / 2));
                ptList.Add(new Point2d(w / 2, -h / 2));
                ptList.Add(new Point2d(w / 2, h / 2));
                ptList.Add(new Point2d(-w / 2, h / 2));
            }
            else if (type == CatalogShapeRecord.eFileType.eRight)
            {
                double h = shape.H;
                double d = shape.D - shape.E;
                ptList.Add(new Point2d(-d, -h / 2));
                ptList.Add(new Point2d(shape.E, -h / 2));
                ptList.Add(new Point2d(shape.E, h / 2));
                ptList.Add(new Point2d(-d, h / 2));
            }
            else if (type == CatalogShapeRecord.eFileType.eLeft)
            {
                double h = shape.H;
                double d = shape.D - shape.E;
                ptList.Add(new Point2d(-shape.E, -h / 2));
                ptList.Add(new Point2d(d, -h / 2));
                ptList.Add(new Point2d(d, h / 2));
                ptList.Add(new Point2d(-shape.E, h / 2));
            }
            else if (type == CatalogShapeRecord.eFileType.eTop)
            {
                double w = shape.W;
                double d = shape.D - shape.E;
                ptList.Add(new Point2d(-w / 2, -d));
                ptList.Add(new Point2d(w / 2, -d));
                ptList.Add(new Point2d(w / 2, shape.E));
                ptList.Add(new Point2d(-w / 2, shape.E));
            }

            // Each vertex gets zero bulge and zero width, so every edge is straight.
            for (int i = 0; i < ptList.Count; i++)
                pl.AddVertexAt(i, ptList[i], 0, 0, 0);

            pl.Closed = true;
            // ByBlock color lets the color of the inserted reference drive the outline.
            pl.Color = DwgInfoUtils.ColorByBlock;

            return pl;
        }

        /// <summary>
        /// ブロック表示設定の作成
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="blkRec"></param>
        public static void CreateDeviceAttributes(Transaction tr, Database db, BlockTableRecord blkRec)
        {
            // Five attribute definitions are made, each on its own ATT_ layer such as ATT_MAKER,
            // 2.5 high and top-center justified at (0, -2.5), just below the insertion point. Only
            // TAG is displayed.
            var attDict = new Dictionary<string, string>
            {
                { "TAG", "器具番号" },
                { "LOCATION", "ロケーション" },
                { "MAKER", "製造元" },
                { "CATALOGNO", "型番" },
                { "XREF", "クロスリファレンス" },
            };

            var attrs = attDict.Select(att => new AttributeField
            {
                Tag = att.Key,
                Prompt = att.Value,
                Justify = AttachmentPoint.TopCenter,
                Layer = "ATT_" + att.Key,
                IsInsert = true,
                IsDisplay = att.Key == "TAG",
                Height = 2.5
            });
            CmdCreateSymbol.insertAttributes(tr, db, blkRec, new Point3d(0, -2.5, 0), attrs);
        }

        /// <summary>
        /// 一時的な機種の矩形シンボルの作成
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="blkRec"></param>
        /// <param name="shape"></param>
        public static void CreateRectShape(Transaction tr, Database db, BlockTableRecord blkRec,
            CatalogShapeRecord shape, bool addAttr = true)
        {
            // Always uses the front view; attributes are added unless addAttr is false.
            Polyline pl = RectFromShape(shape, CatalogShapeRecord.eFileType.eFront);
            blkRec.AppendEntity(pl);
            tr.AddNewlyCreatedDBObject(pl, true);
            if (addAttr)
                CreateDeviceAttributes(tr, db, blkRec);
        }

        /// <summary>
        /// ブロックレコードのネームを取得
        /// ブロックパレット名被りを避けるため、
        /// 既存ブロックレコードに存在しない連番名を取得
        /// </summary>
        /// <param name="blkTbl"></param>
        /// <returns></returns>
        public static string CreateShapeBlockName(BlockTable blkTbl)
        {
            // Counts up from 1 until a name is free; with _Shp1 and _Shp2 present it returns
            // _Shp3. The name is only checked against the table, not added to it.
            var num = 1;
            var name = string.Format("{0}{1}", ShapeBlockPrefix, num);
            while(blkTbl.Has(name)){
                ++num;
                name = string.Format("{0}{1}", ShapeBlockPrefix, num);
            }
            return name;
        }

        /// <summary>
        /// 機器形状の一時ファイルを作成する
        /// </summary>
        /// <param name="rec"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        public static string CreateShapeAsTempDWG(PageSymbolRecord rec, CatalogShapeRecord.eFileType fileType)
        {

            // CatalogShapeRecord.Load is given optShapes to fill and returns the main shape. No
            // main shape gives an empty path.
            var optShapes = new List<CatalogShapeRecord>();
            var cShape = CatalogShapeRecord.Load(rec, optShapes);
            if (cShape == null) return string.Empty;

            // This overload always allows the rectangle fallback.
            return CreateShapeAsTempDWGImpl(cShape, optShapes, fileType, true);
        }

        public static string CreateShapeAsTempDWG(PageSymbol sym, CatalogShapeRecord.eFileType fileType, bool createRectIfNotFound = true)
        {

            // For a resizable device, a side or top view with known extents and a loadable catalog
            // record is drawn from those extents, and the front view always returns an empty path.
            // Other cases fall through to the normal catalog lookup.
            var resSym = sym as ResizableDeviceSymbol;
            if (resSym != null)  //可変機器
            {
                //変形図形処理
                if (resSym.Extents.HasValue && fileType != CatalogShapeRecord.eFileType.eFront)
                {
                    var ext = resSym.Extents.Value;
                    CatalogRecord cata = null;
                    var gid = CatalogItemAttribute.FromString(sym.Option);
                    if (gid != null)
                    {
                        cata = CatalogRecord.Load(gid.Group, gid.ParentId);
                    }
                    if (cata != null)
                    {
                        //左の場合は奥行きが反転するので設定しなおす必要があるため確認を行う
                        double s = fileType == CatalogShapeRecord.eFileType.eLeft ? -1 : 1;
                        // Extents are made relative to the symbol position, with depth along Z
                        // from -Depth to 0, and the left view flips the sign. With Depth 30, the
                        // right view gets Z from -30 to 0 and the left gets 30 to 0, which
                        // RectFromExt turns into horizontal spans of -30 to 0 and 0 to 30.
                        Point3d sp = sym.GetPosition();
                        var min = new Point3d(ext.MinPoint.X - sp.X, ext.MinPoint.Y - sp.Y, -cata.Depth * s);
                        var max = new Point3d(ext.MaxPoint.X - sp.X, ext.MaxPoint.Y - sp.Y, 0);
                        ext = new Extents3d(min, max);
                        return CreateTempRectFile(ext, fileType);
                    }
                }
                else if (fileType == CatalogShapeRecord.eFileType.eFront)
                {
                    //正面の場合は空のパスを返す
                    return string.Empty;
                }
            }

            //通常の機器の処理
            var optShapes2 = new List<CatalogShapeRecord>();
            // Resizable devices without usable extents end up here as well.
            var mShape = CatalogShapeRecord.Load(sym, optShapes2);
            if (mShape == null) return string.Empty;

            return CreateShapeAsTempDWGImpl(mShape, optShapes2, fileType, createRectIfNotFound);
        }

        private static string CreateShapeAsTempDWGImpl(CatalogShapeRecord mainShape, List<CatalogShapeRecord> optShapes,
            CatalogShapeRecord.eFileType fileType, bool createRectIfNotFound = true)
        {
            // Geometry is chosen in this order: the option shapes' files for this view; otherwise
            // rectangles for option shapes that have a size; otherwise the main shape's own file,
            // returned unchanged; otherwise a rectangle of the main shape.
            var optFiles = optShapes.Where(x => !string.IsNullOrEmpty(x.GetFile(fileType))).Select(x => x.GetFile(fileType)).ToList();

            var entList = new List<Entity>();
            // Option rectangles are made only when no option shape has a file for this view.
            if (!optFiles.Any())
                foreach (var opt in optShapes)
                    if (opt.HasSize)
                        entList.Add(RectFromShape(opt, fileType));

            if (!optFiles.Any() && !entList.Any())
            {
                //形状ファイルがあれば、そのファイルをそのまま使用する
                string file = mainShape.GetFile(fileType);
                bool fileFound = !string.IsNullOrEmpty(file) &&
                    System.IO.File.Exists(file);
                // Returning the catalog file itself means no temporary file, no added attributes
                // and no device registration. InsertToBoardBlock then supplies default device data
                // for it.
                if (!optFiles.Any() && fileFound)
                {

                    return file;
                }
                else if (mainShape.HasSize)
                {
                    entList.Add(RectFromShape(mainShape, fileType));
                }
            }

            string transitionFile = CreateTempDWGFilePath();
            // Database(true, true) builds the default tables, so model space exists for the
            // generated shape.
            using (var newDb = new Database(true, true))  //ソースを読み込む為のデータベース
            using (var tr = newDb.TransactionManager.StartTransaction())
            {
                var blk = tr.GetObject(DwgInfoUtils.GetBlockTableRecordId(newDb, null, false), OpenMode.ForWrite) as BlockTableRecord;

                var isWritten = false;
                if(entList.Any()){
                    //矩形からの作成の場合
                    foreach (var ent in entList)
                    {
                        blk.AppendEntity(ent);
                        tr.AddNewlyCreatedDBObject(ent, true);

                    }
                    isWritten = true;
                }
                else if (optFiles.Any())
                {
                    //シンボルライブラリからの作成の場合
                    foreach (var file in optFiles)
                    {
                        if (System.IO.File.Exists(file))
                        {
                            //形状ファイルをブロックとして取り込む
                            var id = DwgInfoUtils.ImportAsBlockRecord(tr, newDb, file, true);
                            // Each option file that exists becomes a block reference at the
                            // origin, so all option shapes overlap at the insertion point; missing
                            // files are skipped.
                            var blkRef = new BlockReference(Point3d.Origin, id);
                            blk.AppendEntity(blkRef);
                            tr.AddNewlyCreatedDBObject(blkRef, true);
                            isWritten = true;
                        }
                    }
                }

                // When nothing was written, because no option file existed on disk and no shape
                // had a size, the method returns null. Callers test with IsNullOrEmpty, so null
                // and empty both mean no shape.
                if (isWritten)
                {
                    //通常の機器属性を付与する
                    CreateDeviceAttributes(tr, newDb, blk);
                    // The drawing is registered as a device symbol at 1:1 so the inserting command
                    // can read its data. The commit comes before SaveAs so the new objects are in
                    // the saved file.
                    DwgDictionaryUtils.RegisterAsDeviceSymbol(tr, newDb, 1, 1, PageSymbolXDataIO.SymbolKind.Device.ToString());
                    tr.Commit();
                    DwgInfoUtils.SaveAs(newDb, transitionFile, true);
                }
                else
                {
                    return null;
                }
            }
            return transitionFile;
        }

        /// <summary>
        /// 範囲から指定方向の矩形を作成する
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="fileType"></param>
        /// <returns></returns>
        private static Polyline RectFromExt(Extents3d ext, CatalogShapeRecord.eFileType fileType)
        {

            Polyline pl = new Polyline();
            var ptList = new List<Point2d>();
            Point3d min = ext.MinPoint;
            Point3d max = ext.MaxPoint;
            // Front uses X and Y. Left and right put Z on the horizontal axis and Y on the
            // vertical, with left taking the corners in reverse order. Top uses X and Z. Any other
            // view leaves the polyline empty.
            switch (fileType)
            {
                case CatalogShapeRecord.eFileType.eFront:
                    ptList.Add(new Point2d(min.X, min.Y));
                    ptList.Add(new Point2d(max.X, min.Y));
                    ptList.Add(new Point2d(max.X, max.Y));
                    ptList.Add(new Point2d(min.X, max.Y));
                    break;
                case CatalogShapeRecord.eFileType.eLeft:
                    ptList.Add(new Point2d(max.Z, min.Y));
                    ptList.Add(new Point2d(min.Z, min.Y));
                    ptList.Add(new Point2d(min.Z, max.Y));
                    ptList.Add(new Point2d(max.Z, max.Y));
                    break;
                case CatalogShapeRecord.eFileType.eRight:
                    ptList.Add(new Point2d(min.Z, min.Y));
                    ptList.Add(new Point2d(max.Z, min.Y));
                    ptList.Add(new Point2d(max.Z, max.Y));
                    ptList.Add(new Point2d(min.Z, max.Y));
                    break;
                case CatalogShapeRecord.eFileType.eTop:
                    ptList.Add(new Point2d(min.X, min.Z));
                    ptList.Add(new Point2d(max.X, min.Z));
                    ptList.Add(new Point2d(max.X, max.Z));
                    ptList.Add(new Point2d(min.X, max.Z));
                    break;
            }

            for (int i = 0; i < ptList.Count; i++)
                pl.AddVertexAt(i, ptList[i], 0, 0, 0);

            pl.Closed = true;
            pl.Color = DwgInfoUtils.ColorByBlock;

            return pl;
        }

        private static string CreateTempRectFile(Extents3d ext, CatalogShapeRecord.eFileType fileType)
        {
            // Writes the single rectangle into model space of a fresh drawing, saves it at a new
            // temporary .dwg path and returns that path.
            var rect = RectFromExt(ext, fileType);
            if (rect == null) return string.Empty;

            Wipeout wo = null;

            string transitionFile = CreateTempDWGFilePath();
            using (var newDb = new Database(true, true))  //ソースを読み込む為のデータベース
            using (var tr = newDb.TransactionManager.StartTransaction())
            {
                var blk = tr.GetObject(DwgInfoUtils.GetBlockTableRecordId(newDb, null, false), OpenMode.ForWrite) as BlockTableRecord;

                blk.AppendEntity(rect);
                tr.AddNewlyCreatedDBObject(rect, true);
                if (wo != null)
                {
                    blk.AppendEntity(wo);
                    tr.AddNewlyCreatedDBObject(wo, true);
                }
                tr.Commit();
                DwgInfoUtils.SaveAs(newDb, transitionFile, true);
            }

            return transitionFile;
        }

        public static Wipeout WipeoutFromPolyline(Polyline pl)
        {
            // Fewer than three vertices cannot enclose an area, so null is returned. The first
            // point is appended again to close the boundary, and the polyline's normal sets the
            // plane; bulges are not read, so arcs become straight edges.
            if (pl == null || pl.NumberOfVertices < 3) return null;

            var pts = new Point2dCollection();
            for (int i = 0; i < pl.NumberOfVertices; i++)
            {
                pts.Add(pl.GetPoint2dAt(i));
            }
            pts.Add(pl.GetPoint2dAt(0));

            var wo = new Wipeout();
            wo.SetFrom(pts, pl.Normal);
            return wo;
        }
#endregion
    }


}
