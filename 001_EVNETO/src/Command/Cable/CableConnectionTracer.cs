/*
 * Builds a cable diagram as a single block for one cable the user picks: its "from" devices sit on
 * the left and its "to" devices on the right, joined by filled multi-line strokes and horizontal
 * dimensions. InsertCableShape gathers the cables from the work database, shows the settings
 * dialog and links other cables that share an end symbol with the chosen one. It then hands off to
 * MakeCableShape. MakeCableShape resolves the page symbols, inserts each device's front shape into
 * a block definition named after the cable, lays the shapes out, draws the lines and labels, and
 * moves everything so the cable midpoint becomes the block's base point. All drawing work happens
 * inside one outer transaction, with nested transactions from Insert, GetMultiLineStyle and
 * DrawMultiLine.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

using EVNETO.Catalog;
using EVNETO.Command;
using EVNETO.Common.Attribute;
using EVNETO.Common.Page;
using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;
using EVNETO.PageObject;
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using System.Windows.Forms;
using EVNETO.Cabinet;

namespace EVNETO.Command.Cable
{
    class CableConnectionTracer : PageCommand
    {
        /// <summary>
        /// Tracks one device shape inserted into the cable block: its symbol id, the DeviceSymbol
        /// wrapper, and the block reference id used for moving it. LinePoint is where cable lines
        /// attach: the right-edge midpoint for from-side devices and the left-edge midpoint for
        /// to-side devices.
        /// </summary>
        private class DeviceInsertInfo
        {
            public IJEObjId IJEId;
            public DeviceSymbol Device;
            public ObjectId BlockRefId;
            public Point3d LinePoint;
        }

        /// <summary>
        /// Pairs a page symbol with the temporary drawing file of its front shape, so later steps
        /// can insert the file and still know which symbol it belongs to.
        /// </summary>
        private struct SymbolFile
        {
            public PageSymbolRecord Symbol;
            public string FilePath;
        }

        /// <summary>
        /// Entry point of the command; the empty OnCommand override leaves all work to this method.
        /// </summary>
        [CommandMethod("InsertCableShape")]
        public void InsertCableShape()
        {
            // Stops quietly when the base command's initialisation fails; the page id read later
            // comes from the base class state.
            if (!Init())
                return;

            DBConnection conn = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            List<CableConnection> cablesConnections = CableConnection.GetConnections(conn);
            // With no cables in the work database there is nothing to offer in the dialog, so the
            // command ends after writing a message.
            if (!cablesConnections.Any())
            {
                Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage("ケーブルが見つかりません。");
                return;
            }
            foreach (CableConnection cableCon in cablesConnections)
            {
                string s = string.Format("{0}: FromSym={1}, ToSym={2}",
                    cableCon.CableName, cableCon.FromSymbols.Count(), cableCon.ToSymbols.Count());
            }
            CableConnection cable1 = null;
            // The settings are saved only after the dialog returns OK, so cancelling keeps the
            // stored pitch, width, text size and dimension style unchanged.
            var setting = CableShapeSetting.Load();
            using (FormCableShape dlg = new FormCableShape())
            {
                dlg.ShapeSetting = setting;
                dlg.StartPosition = FormStartPosition.CenterParent;
                dlg.Cables = cablesConnections.OrderBy(c => c.CableName);
                if (dlg.ShowDialog(Valrolio.Quavirel.ApplicationServices.Core.Application.MainWindow) != DialogResult.OK)
                    return;
                cable1 = dlg.SelectedItem;
                setting.Save();
            }
            //ケーブルが接続している機器の情報
            if(!cable1.FromSymbols.Any () || ! cable1.ToSymbols.Any())
            {
                Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                doc.Editor.WriteMessage(cable1.CableName + "は回路シンボルに接続していません。");
                return;
            }
            // Removing the chosen cable first keeps it from matching its own symbols in the loop
            // below.
            cablesConnections.Remove(cable1);
            // A cable sharing any from-symbol with the chosen cable goes into OtherCablesFrom, and
            // one sharing any to-symbol goes into OtherCablesTo. For example, if cable A runs P→Q
            // and cable B runs P→R, then B joins A.OtherCablesFrom, and R will later be drawn on
            // A's to-side.
            foreach (CableConnection cable2 in cablesConnections)
            {
                if (cable2.FromSymbols.Intersect(cable1.FromSymbols).Any())
                    cable1.OtherCablesFrom.Add(cable2);
                if (cable2.ToSymbols.Intersect(cable1.ToSymbols).Any())
                    cable1.OtherCablesTo.Add(cable2);
            }
            long pageNodeId = _pageInfo.Id.Id;
            MakeCableShape(cable1, pageNodeId, setting);
        }

        /// <summary>
        /// ケーブル形状を製作する
        /// </summary>
        /// <param name="cableCon"></param>
        /// <param name="pageNodeId"></param>
        /// <param name="shapeSetting"></param>
        private static void MakeCableShape(CableConnection cableCon, long pageNodeId, CableShapeSetting shapeSetting)
        {
            DBConnection conn = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            //ケーブル台帳を全て取得
            List<CableRecord> cableRec = CableRecord.GetRecords(conn, -1);
            // Every page symbol row is read once into a table and then scanned twice. The first
            // pass completes before the second, so the chosen cable's own symbols come before any
            // symbols added for linked cables.
            DataTable dt = conn.Execute(string.Format("SELECT * FROM {0}", ProjectDBDef.TableNames.DWG_PageSymbol));
            List<PageSymbolRecord> fromSymbols = new List<PageSymbolRecord>();
            List<PageSymbolRecord> toSymbols = new List<PageSymbolRecord>();
            foreach (DataRow row in dt.AsEnumerable())
            {
                PageSymbolRecord s = new PageSymbolRecord(row, true);
                if (cableCon.FromSymbols.Any(id => id == s.IJEId))
                    fromSymbols.Add(s);
                if (cableCon.ToSymbols.Any(id => id == s.IJEId))
                    toSymbols.Add(s);
            }
            // The second pass adds the far ends of the linked cables. Cables sharing a from-symbol
            // add their to-symbols to the right side, and cables sharing a to-symbol add their
            // from-symbols to the left side. The same symbol can be added more than once here;
            // duplicates are dropped when the file lists are built.
            foreach (DataRow row in dt.AsEnumerable())
            {
                PageSymbolRecord s = new PageSymbolRecord(row, true);
                foreach (CableConnection cableCon2 in cableCon.OtherCablesFrom)
                {
                    if (cableCon2.ToSymbols.Any(id => id == s.IJEId))
                        toSymbols.Add(s);
                }
                foreach (CableConnection cableCon2 in cableCon.OtherCablesTo)
                {
                    if (cableCon2.FromSymbols.Any(id => id == s.IJEId))
                        fromSymbols.Add(s);
                }
            }

            // A symbol is skipped when it has no catalog number, when no front-shape file could be
            // created, or when its IJEId is already in the list. Each device therefore appears at
            // most once per side.
            var fromFiles = new List<SymbolFile>();
            foreach (PageSymbolRecord sym in fromSymbols)
            {
                if (string.IsNullOrEmpty(sym.CatalogNo))
                    continue;
                string fn = CmdInsertDevice.CreateShapeAsTempDWG(sym, CatalogShapeRecord.eFileType.eFront);
                if (string.IsNullOrEmpty(fn))
                    continue;
                if (fromFiles.Any(sf => sf.Symbol.IJEId == sym.IJEId))
                    continue;
                var symFile = new SymbolFile();
                symFile.Symbol = sym;
                symFile.FilePath = fn;
                fromFiles.Add(symFile);
            }
            var toFiles = new List<SymbolFile>();
            foreach (PageSymbolRecord sym in toSymbols)
            {
                if (string.IsNullOrEmpty(sym.CatalogNo))
                    continue;
                string fn = CmdInsertDevice.CreateShapeAsTempDWG(sym, CatalogShapeRecord.eFileType.eFront);
                if (string.IsNullOrEmpty(fn))
                    continue;
                if (toFiles.Any(sf => sf.Symbol.IJEId == sym.IJEId))
                    continue;
                var symFile = new SymbolFile();
                symFile.Symbol = sym;
                symFile.FilePath = fn;
                toFiles.Add(symFile);
            }

            //<string, string>はCable属性キーと値
            Dictionary<string, string> cableInfo = new Dictionary<string, string>();
            if (cableCon.Record != null)
            {
                foreach (KeyValuePair<string, string> pair in cableCon.Record.Attributes)
                    cableInfo[pair.Key] = pair.Value;
            }
            // These four settings drive the layout. XPitch is the horizontal gap added between the
            // two sides, YPitch both spaces stacked devices and offsets dimension lines, LineWidth
            // becomes the multi-line scale, and TextSize is the dimension text height.
            double XPitch = shapeSetting.XPitch;
            double YPitch = shapeSetting.YPitch;
            double Weight = shapeSetting.LineWidth;
            double textSize = shapeSetting.TextSize;

            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            ObjectId blockRefId = ObjectId.Null;     // 挿入される図形のID
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bTbl = tr.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                // The block definition name is derived from the cable name, so running the command
                // again for the same cable rebuilds the same definition.
                string name = "IJE_CABLE_" + cableCon.CableName;
                // ブロック テーブル レコードを開く
                BlockTableRecord bTblRec = null;
                // An existing definition is emptied and refilled rather than replaced. Block
                // references already placed in the drawing therefore keep pointing at it and show
                // the new content.
                if (bTbl.Has(name))
                {
                    ObjectId id = bTbl[name];
                    bTblRec = tr.GetObject(id, OpenMode.ForWrite) as BlockTableRecord;
                    ClearBlockTableRecord(bTblRec, tr);
                }
                else
                {
                    bTblRec = new BlockTableRecord();
                    bTblRec.Name = name;
                    ObjectId id = bTbl.Add(bTblRec);
                    tr.AddNewlyCreatedDBObject(bTblRec, true);
                }


                List<AttributeField> list = new List<AttributeField>();
                foreach (var pair in cableInfo)
                    list.Add(new AttributeField() { Tag = pair.Key });
                list.Sort(FormEditCableSymbol.AttributeKeyDisplayOrder);


                // References to this definition, collected here, decide the ending: when there are
                // none a new reference is dragged into place, otherwise the existing ones only
                // have their attributes refreshed.
                ObjectIdCollection usesId = bTblRec.GetBlockReferenceIds(true, true);   // ブロック テーブル レコードで参照される図面内の全てのブロック参照を取得

                //ソースファイルからコピー
                List<DeviceInsertInfo> fromInfos = new List<DeviceInsertInfo>();
                // Each shape is inserted at the origin inside the cable block, and the layout
                // loops below then move it. Shapes whose insert returns null are left out of the
                // layout.
                foreach (SymbolFile fromSym in fromFiles)
                {
                    PageSymbolRecord sym = fromSym.Symbol;
                    var device = Insert(fromSym.FilePath, doc, fromSym.Symbol, pageNodeId, Point3d.Origin, bTblRec);
                    if (device != null)
                    {
                        DeviceInsertInfo info = new DeviceInsertInfo();
                        info.IJEId = sym.IJEId;
                        info.Device = device;
                        info.BlockRefId = device.GetObjectID(db);
                        fromInfos.Add(info);
                    }
                }
                List<DeviceInsertInfo> toInfos = new List<DeviceInsertInfo>();
                foreach (SymbolFile toSym in toFiles)
                {
                    PageSymbolRecord sym = toSym.Symbol;
                    var device = Insert(toSym.FilePath, doc, toSym.Symbol, pageNodeId, Point3d.Origin, bTblRec);
                    if (device != null)
                    {
                        DeviceInsertInfo info = new DeviceInsertInfo();
                        info.IJEId = sym.IJEId;
                        info.Device = device;
                        info.BlockRefId = device.GetObjectID(db);
                        toInfos.Add(info);
                    }
                }

                // Both sides need at least one inserted shape. Returning here leaves the outer
                // transaction uncommitted, so disposing it discards the block changes made so far.
                if (!fromInfos.Any() || !toInfos.Any())
                {
                    doc.Editor.WriteMessage("\nシンボル形状が設定されていません。");
                    return;
                }

                //形状を配置しなおす
                Point3d? linePt = null;
                double prevHeight = 0;
                double maxWidth = 0;
                // Stacks the from-side shapes right-aligned on the first shape's right edge. The
                // first shape's anchor equals its own right-edge midpoint, so it does not move;
                // each later shape moves so its right-edge midpoint lands below the previous
                // anchor. The same pass records the widest from-side shape.
                for (int i = 0; i < fromInfos.Count; i++)
                {
                    DeviceInsertInfo info = fromInfos[i];
                    BlockReference blockRef  = (BlockReference)tr.GetObject(info.BlockRefId, OpenMode.ForWrite);
                    // GetExtents returns null for a block with no non-attribute geometry, and
                    // reading Value then throws. Every inserted shape must therefore contain
                    // drawable entities.
                    Extents3d? extents = GetExtents(blockRef);
                    Extents3d extents3d = extents.Value;
                    double pitch = extents3d.MaxPoint.Y - extents3d.MinPoint.Y;
                    double cy = extents3d.MinPoint.Y + pitch * 0.5;
                    Point3d bpt = new Point3d(extents3d.MaxPoint.X, cy, 0);
                    double cx = extents3d.MaxPoint.X;
                    if (linePt.HasValue)
                    {
                        cx = linePt.Value.X;
                        cy = linePt.Value.Y - prevHeight * 0.5;
                        // Each later centre lies below the previous one by prevHeight/2 + YPitch +
                        // pitch/2. For example, prev height 10, height 6 and YPitch 20 move the
                        // centre down by 5 + 20 + 3 = 28, which leaves a gap of 20 between the two
                        // extents.
                        cy -= YPitch + pitch * 0.5;
                    }
                    Point3d dpt = new Point3d(cx, cy, 0);
                    prevHeight = pitch;
                    blockRef.TransformBy(Matrix3d.Displacement(dpt - bpt));
                    linePt = dpt;
                    info.LinePoint = dpt;
                    
                    if (maxWidth < extents3d.MaxPoint.X - extents3d.MinPoint.X)
                        maxWidth = extents3d.MaxPoint.X - extents3d.MinPoint.X;
                }

                // The to-side starts a fresh stack, and its first shape keeps its own vertical
                // centre. Its left edge moves right by XPitch + maxWidth; for example MinX 0,
                // XPitch 50 and maxWidth 40 put the left edge at x = 90. Later to-side shapes are
                // left-aligned under it with the same spacing rule as the from-side.
                linePt = null;
                prevHeight = 0;
                for (int i = 0; i < toInfos.Count; i++)
                {
                    DeviceInsertInfo info = toInfos[i];
                    BlockReference blockRef = (BlockReference)tr.GetObject(info.BlockRefId, OpenMode.ForWrite);
                    Extents3d? extents = GetExtents(blockRef);
                    Extents3d extents3d = extents.Value;
                    double pitch = extents3d.MaxPoint.Y - extents3d.MinPoint.Y;
                    double cy = extents3d.MinPoint.Y + pitch * 0.5;
                    Point3d bpt = new Point3d(extents3d.MinPoint.X, cy, 0);
                    double cx = extents3d.MinPoint.X + XPitch + maxWidth;
                    if (linePt.HasValue)
                    {
                        cx = linePt.Value.X;
                        cy = linePt.Value.Y - prevHeight * 0.5;
                        cy -= YPitch + pitch * 0.5;
                    }
                    Point3d dpt = new Point3d(cx, cy, 0);
                    prevHeight = pitch;
                    blockRef.TransformBy(Matrix3d.Displacement(dpt - bpt));
                    linePt = dpt;
                    info.LinePoint = dpt;
                }

                //以下で製作対象のケーブルの形状を配置する
                //マージケーブルの形状を配置する
                List<CableConnection> list1 = new List<CableConnection>();
                list1.Add(cableCon);
                list1.AddRange(cableCon.OtherCablesFrom);
                list1.AddRange(cableCon.OtherCablesTo);
                List<CableConnection> list2 = new List<CableConnection>();
                List<ObjectId> list3 = new List<ObjectId>();
                List<ObjectId> list4 = new List<ObjectId>();
                {
                    //製作対象のケーブルからの線形状配置
                    DeviceInsertInfo deviceFrom1st = fromInfos.First();
                    DeviceInsertInfo deviceTo1st = toInfos.First();
                    Point3d fromP1 = fromInfos.First().LinePoint;
                    Point3d toP1 = toInfos.First().LinePoint;
                    // The main cable runs between the first device on each side. Its midpoint is
                    // the hub for every branch line and becomes the block's base point at the end.
                    Point3d center = fromP1 + (toP1 - fromP1) * 0.5;
                    List<Point3d> pts = new List<Point3d>();
                    pts.Add(fromP1);
                    pts.Add(toP1);
                    list3.Add(DrawMultiLine(pts, db, Weight, bTblRec));

                    list2.Add(cableCon);
                    Vector3d vect = Vector3d.YAxis * YPitch * 0.5;
                    string s = getDimStr(cableCon, shapeSetting);
                    // A rotation of 0 makes a horizontal dimension measuring the x distance
                    // between the two attachment points. Its line sits YPitch/2 above the to-side
                    // point, and its text is replaced by getDimStr's label.
                    RotatedDimension dim = new RotatedDimension(0, fromP1, toP1, toP1 + vect, s, db.Dimstyle);
                    dim.Dimtxt = textSize;
                    ObjectId id = bTblRec.AppendEntity(dim);
                    list4.Add(id);
                    tr.AddNewlyCreatedDBObject(dim, true);
                    // Each extra from-side device gets a branch that runs horizontally to 5 units
                    // left of the hub and then into the hub. The label comes from the cable in
                    // list1 that links this device with the first to-side device.
                    for (int i = 1; i < fromInfos.Count; i++)
                    {
                        DeviceInsertInfo deviceFrom = fromInfos[i];
                        CableConnection cable = list1.FirstOrDefault(cn => cn.FromSymbols.Contains(deviceFrom.IJEId) && cn.ToSymbols.Contains(deviceTo1st.IJEId));
                        Point3d toP = fromInfos[i].LinePoint;
                        Point3d relay = new Point3d(center.X - 5, toP.Y, 0);
                        pts.Clear();
                        pts.Add(toP);
                        pts.Add(relay);
                        pts.Add(center);
                        list3.Add(DrawMultiLine(pts, db, Weight, bTblRec));
                        // The dimension for a branch cable is placed YPitch/2 below the branch and
                        // is added only when that cable has not been labelled yet.
                        if (!list2.Contains(cable))
                        {
                            list2.Add(cable);
                            Vector3d v1 = Vector3d.YAxis * YPitch * 0.5;
                            string s1 = getDimStr(cable, shapeSetting);
                            RotatedDimension dim1 = new RotatedDimension(0, toP, center, toP - v1, s1, db.Dimstyle);
                            dim1.Dimtxt = textSize;
                            ObjectId id1 = bTblRec.AppendEntity(dim1);
                            list4.Add(id1);
                            tr.AddNewlyCreatedDBObject(dim1, true);
                        }
                    }

                    //製作対象のケーブルへの線形状配置
                    for (int i = 1; i < toInfos.Count; i++)
                    {
                        DeviceInsertInfo deviceTo = toInfos[i];
                        CableConnection cable = list1.FirstOrDefault(cn => cn.FromSymbols.Contains(deviceFrom1st.IJEId) && cn.ToSymbols.Contains(deviceTo.IJEId));
                        Point3d toP = toInfos[i].LinePoint;
                        Point3d relay = new Point3d(center.X + 5, toP.Y, 0);
                        pts.Clear();
                        pts.Add(center);
                        pts.Add(relay);
                        pts.Add(toP);
                        list3.Add(DrawMultiLine(pts, db, Weight, bTblRec));

                        if (cable != null && !list2.Contains(cable))
                        {
                            list2.Add(cable);
                            Vector3d v = Vector3d.YAxis * YPitch * 0.5;
                            string s1 = getDimStr(cable, shapeSetting);
                            RotatedDimension dim2 = new RotatedDimension(0, center, toP, toP - v, s1, db.Dimstyle);
                            dim2.Dimtxt = textSize;
                            ObjectId id1 = bTblRec.AppendEntity(dim2);
                            list4.Add(id1);
                            tr.AddNewlyCreatedDBObject(dim2, true);
                        }
                    }

                    //原点位置に移動させる
                    Vector3d vec = Point3d.Origin - center;
                    Matrix3d xform = Matrix3d.Displacement(vec);
                    List<ObjectId> list5 = new List<ObjectId>();
                    list5.AddRange(fromInfos.Select(di => di.BlockRefId));
                    list5.AddRange(toInfos.Select(di => di.BlockRefId));
                    list5.AddRange(list3);
                    list5.AddRange(list4);
                    foreach (ObjectId objId in list5)
                    {
                        Entity ent = tr.GetObject(objId, OpenMode.ForWrite) as Entity;
                        ent.TransformBy(xform);
                    }
                }

                //新規ブロック定義の場合のブロック参照（DeviceSymbol）の登録
                if (usesId.Count == 0)
                {
                    BlockReference newRef = new BlockReference(Point3d.Origin, bTblRec.ObjectId);
                    BlockJig jigBrush = new BlockJig(newRef);
                    PromptResult result = doc.Editor.Drag(jigBrush);
                    if (result.Status != PromptStatus.OK)
                    {
                        return;
                    }

                    ObjectId ownerSpaceId = DwgInfoUtils.GetBlockTableRecordId(db, null, false);
                    BlockTableRecord ownerSpace = (BlockTableRecord)tr.GetObject(ownerSpaceId, OpenMode.ForWrite);
                    blockRefId = ownerSpace.AppendEntity(newRef);
                    tr.AddNewlyCreatedDBObject(newRef, true);
                    usesId.Add(blockRefId);

                    BlockTableRecord blockTableRecord = (BlockTableRecord)tr.GetObject(bTblRec.Id, OpenMode.ForRead);
                    // Creates an attribute reference for each non-constant attribute definition
                    // found directly in the cable block.
                    foreach (ObjectId objectId in blockTableRecord)
                    {
                        if (DwgInfoUtils.IsObjectClass(objectId, typeof(AttributeDefinition)))
                        {
                            AttributeDefinition attDef = (AttributeDefinition)tr.GetObject(objectId, OpenMode.ForRead);
                            if (!attDef.Constant)
                            {
                                AttributeReference attRef = new AttributeReference();
                                attRef.SetAttributeFromBlock(attDef, newRef.BlockTransform);
                                newRef.AttributeCollection.AppendAttribute(attRef);
                                tr.AddNewlyCreatedDBObject(attRef, true);
                            }
                        }
                    }

                    // Writes device xdata on the new reference with category CableShape at 1:1
                    // scale. This is the same setup Insert uses for device shapes, apart from the
                    // category.
                    PageSymbolXDataIO xdataIO = new PageSymbolXDataIO("2015071701");
                    xdataIO.SetAppName(typeof(DeviceSymbol));   // アプリケーション名を設定する
                    xdataIO.SetSymbolGroupType(SymbolGroupType.Device); // シンボルグループタイプを設定する
                    xdataIO.SetCategory(PageSymbolXDataIO.SymbolKind.CableShape.ToString());
                    xdataIO.SetScaleDenominator(1);                     // 表示サイズを設定
                    xdataIO.SetScaleNumerator(1);

                    DeviceSymbol device = new DeviceSymbol(newRef.ObjectId, pageNodeId); // 既存ブロックシンボルの情報に置き換わるので、最終的にはすべてデフォルト値に戻る
                    device.CopyXDataFrom(xdataIO);
                    device.AppSave(tr, db);
                }

                //ブロック参照の属性にケーブル台帳の値をセット（参照つまり、新規作成からこの関数が呼ばれた時）
                foreach (ObjectId id in usesId)
                {
                    BlockReference blkRef = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                    foreach (ObjectId attId in blkRef.AttributeCollection)
                    {
                        AttributeReference attRef = (AttributeReference)tr.GetObject(attId, OpenMode.ForWrite);
                        if (cableInfo.ContainsKey(attRef.Tag))
                        {
                            attRef.TextString = cableInfo[attRef.Tag];
                        }
                        if (string.Compare(attRef.Tag, "TAG", true) != 0)
                        {
                            attRef.Invisible = true;
                        }
                    }
                }

                tr.Commit();
            }
        }
        /// <summary>
        /// Builds the dimension text from the setting. CableNameAndLength gives "name:length", and
        /// a missing record yields "name:". Length gives the record's length or an empty string.
        /// Any other style gives an empty string, and every empty result is turned into a single
        /// space so the dimension text override is never empty.
        /// </summary>
        private static string getDimStr(CableConnection cableCon, CableShapeSetting shapeSetting)
        {
            string s = "";            
            switch (shapeSetting.DimStrStyle)
            {
                case CableShapeSetting.DimStrStyleType.CableNameAndLength:
                    s = cableCon.CableName + ":" + cableCon.Record?.CableLength;
                    break;
                case CableShapeSetting.DimStrStyleType.Length:
                    s = cableCon.Record?.CableLength ?? "";
                    break;
                default:
                    break;
            }
            if (s.Equals(string.Empty))
                s = " ";
            return s;
        }

        /// <summary>
        /// ブロックを挿入する
        /// </summary>
        /// <param name="deviceFile"></param>
        /// <param name="doc"></param>
        /// <param name="circuitSymbol"></param>
        /// <param name="pageNodeId"></param>
        /// <param name="insertPt"></param>
        /// <param name="rec"></param>
        /// <returns></returns>
        static DeviceSymbol Insert(string deviceFile, Document doc, PageSymbolRecord circuitSymbol, long pageNodeId, Point3d? insertPt, BlockTableRecord rec)
        {
            DeviceSymbol device = null;

            Database db = doc.Database;
            Editor ed = doc.Editor;
            using (Database idunnoDb = new Database(false, true))
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    //下記でReadDwgFileを行い、元データのDBがdbではなくidunnoDbになっても、IdArrayはdbのままになっている→AppendEntity
                    idunnoDb.ReadDwgFile(deviceFile, System.IO.FileShare.Read, true, "");
                    PageSymbolXDataIO xdataIO = DwgDictionaryUtils.LoadPageSymbolDictionary(idunnoDb);
                    if (xdataIO == null || xdataIO.GetAppName() != typeof(DeviceSymbol).Name)
                    {
                        xdataIO = new PageSymbolXDataIO("2015071701");
                        xdataIO.SetAppName(typeof(DeviceSymbol));   // アプリケーション名を設定する
                        xdataIO.SetSymbolGroupType(SymbolGroupType.Device); // シンボルグループタイプを設定する
                        xdataIO.SetCategory(PageSymbolXDataIO.SymbolKind.Device.ToString());
                        xdataIO.SetScaleDenominator(1);                     // 表示サイズを設定
                        xdataIO.SetScaleNumerator(1);
                    }

                    double scale_defalt = 1;

                    //追加
                    ObjectId recId = DwgInfoUtils.ImportAsBlockRecord(tr, db, deviceFile, "*", true);
                    BlockTableRecord bTblRec = (BlockTableRecord)tr.GetObject(recId, OpenMode.ForWrite);
                    CmdInsertDevice.CreateDeviceAttributes(tr, db, bTblRec);

                    Point3d pt = insertPt == null ? Point3d.Origin : insertPt.Value;

                    using (BlockReference br = new BlockReference(pt, recId))
                    {
                        if (insertPt == null)
                        {
                            BlockJig jigBrush = new BlockJig(br);
                            PromptResult result = ed.Drag(jigBrush);
                            if (result.Status != PromptStatus.OK)
                            {
                                return null;
                            }
                        }

                        BlockTableRecord currentSpace = rec;
                        if (currentSpace == null)
                        {
                            ObjectId currentSpaceId = DwgInfoUtils.GetBlockTableRecordId(db, null, false);
                            currentSpace = tr.GetObject(currentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                        }

                        ObjectId id = currentSpace.AppendEntity(br);
                        tr.AddNewlyCreatedDBObject(br, true);

                        //2019.05.16 属性定義をコピーする処理追加
                        List<ObjectId> ids = DwgInfoUtils.MakeAttributeReference(br);
                        // Attribute references copied from the definition are coloured ByBlock so
                        // they follow the reference's colour.
                        foreach (ObjectId attId in ids)
                        {
                            Entity ent = tr.GetObject(attId, OpenMode.ForWrite, false, true) as Entity;
                            if (ent != null)
                                ent.Color = DwgInfoUtils.ColorByBlock;
                        }

                        bool IsWriteAttribute = false;
                        device = new DeviceSymbol(br.ObjectId, pageNodeId); // 既存ブロックシンボルの情報に置き換わるので、最終的にはすべてデフォルト値に戻る
                        device.CopyXDataFrom(xdataIO);
                        device.AppSave(tr, db);
                        //------以下 IP--------
                        if (circuitSymbol != null)
                        {

                            device.SetTag(tr, db, circuitSymbol.Tag);
                            device.SetLocation(tr, db, circuitSymbol.LocationNo);
                            device.SetAttribute(tr, db, "CATALOGNO", circuitSymbol.CatalogNo);
                            device.SetAttribute(tr, db, "MAKER", circuitSymbol.Maker);
                            CatalogItemAttribute option = circuitSymbol.GetOptions();

                            if (option != null)
                                device.Option = option.ToString();
                            device.AppSave(tr, db);
                            IsWriteAttribute = true;
                        }
                        if (IsWriteAttribute)
                            tr.Commit();
                    }
                }
            }
            return device;
        }

        /// <summary>
        /// 次のブロック線
        /// </summary>
        /// <param name="cur"></param>
        /// <param name="allWires"></param>
        /// <returns></returns>
        static IEnumerable<WireInfoRecord> GetNextWires(WireInfoRecord cur, IEnumerable<WireInfoRecord> allWires)
        {
            return allWires.Where(n => n.PageNodeId == cur.PageNodeId && cur.ToPoint.Value.IsEqualTo(n.FromPoint));
        }

        /// <summary>
        /// 指定名のマルチラインスタイルが存在するか確認する
        /// </summary>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <param name="bCreateIfNotExist"></param>
        /// <returns></returns>
        private static ObjectId GetMultiLineStyle(Database db, string name, bool bCreateIfNotExist)
        {
            ObjectId msId = ObjectId.Null;
            if (db == null)
            {
                return msId;
            }
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Mline スタイルの辞書を取得し、その全ての要素を読み取る
                DBDictionary msDict = tr.GetObject(db.MLStyleDictionaryId,
                                                  OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry entry in msDict)
                {
                    if (string.Compare(entry.Key, name, true) == 0)
                    {
                        msId = entry.Value;
                        break;
                    }
                }
                //見つからない場合は、新規に指定名で作成する
                if (bCreateIfNotExist && (!msId.IsValid))
                {
                    msDict.UpgradeOpen();
                    MlineStyle mls = new MlineStyle();
                    mls.Name = name;
                    msId = msDict.SetAt(name, mls);
                    tr.AddNewlyCreatedDBObject(mls, true);
                    tr.Commit();
                }
            }
            return msId;
        }
        /// <summary>
        /// Draws one multi-line through the vertices in order and returns its id. It appends to
        /// rec, or to the current space when rec is null. The "IJE_CABLE" style is created and set
        /// up on first use so that later calls reuse it.
        /// </summary>
        private static ObjectId DrawMultiLine(IEnumerable<Point3d> vertex, Database db, double weight, BlockTableRecord rec = null)
        {
            if (db == null)
            {
                Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                db = doc.Database;
            }

            //マルチラインスタイルの準備
            ObjectId msId = GetMultiLineStyle(db, "IJE_CABLE", false);
            //ストローク（線）
            if (!msId.IsValid)
            {
                msId = GetMultiLineStyle(db, "IJE_CABLE", true);
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    MlineStyle mls = (MlineStyle)tr.GetObject(msId, OpenMode.ForWrite);
                    Color strokeColor = Color.FromColorIndex(ColorMethod.None, 7);
                    // The two elements sit at offsets +0.5 and -0.5 with fill between them, so the
                    // band is one unit wide before scaling. With weight 2 the drawn stroke is 2
                    // units wide.
                    MlineStyleElement element = new MlineStyleElement(0.5,
                                                        strokeColor,
                                                        db.ContinuousLinetype);
                    mls.Elements.Add(element, true);
                    element = new MlineStyleElement(-0.5,
                                                    strokeColor,
                                                    db.ContinuousLinetype);
                    mls.Elements.Add(element, false);
                    // フィル（塗りつぶし）
                    mls.FillColor = strokeColor;
                    mls.Filled = true;
                    tr.Commit();
                }
            }

            // 図面内のカレント スペースを取得
            BlockTableRecord cs = rec;
            ObjectId msLineId = ObjectId.Null;     // 挿入される図形のID

            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                if (cs == null)
                {
                    cs = tr.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
                }

                Mline mLine = new Mline();
                mLine.Style = msId;
                mLine.Scale = weight;
                // Zero justification centres the band on the vertices, so the stroke is symmetric
                // about the attachment points computed in the layout.
                mLine.Justification = MlineJustification.Zero;
                foreach (Point3d pt in vertex)
                    mLine.AppendSegment(pt);

                msLineId = cs.AppendEntity(mLine);
                tr.AddNewlyCreatedDBObject(mLine, true);
                tr.Commit();
            }
            return msLineId;
        }
        public override void OnCommand()
        {
        }

        /// <summary>
        /// ブロック参照の図面範囲を取得する
        /// </summary>
        /// <param name="blkRef"></param>
        /// <returns></returns>
        private static Extents3d? GetExtents(BlockReference blkRef)
        {
            // Explodes the reference into temporary entities and merges their extents, skipping
            // attributes so their text does not widen the box. Returns null for a null reference
            // or when no geometry entity remains.
            Extents3d? extends = null;
            if (blkRef == null)
                return extends;
            DBObjectCollection ecs = new DBObjectCollection();
            blkRef.Explode(ecs);
            foreach(Entity ent in ecs)
            {
                if (ent is AttributeReference || ent is AttributeDefinition)
                    continue;
                Extents3d ext = ent.GeometricExtents;
                if (!extends.HasValue)
                    extends = ext;
                // On the first entity the box is merged with itself, which leaves it unchanged;
                // each later entity widens the running box.
                ext.AddExtents(extends.Value);
                extends = ext;
            }
            return extends;
        }

        /// <summary>
        /// Erases every entity in the definition so MakeCableShape can refill it while existing
        /// references stay attached.
        /// </summary>
        private static void ClearBlockTableRecord(BlockTableRecord rec, Transaction tr)
        {
            foreach (ObjectId id in rec)
            {
                Entity ent = tr.GetObject(id, OpenMode.ForWrite) as Entity;
                ent.Erase();
            }
        }
    }
}
