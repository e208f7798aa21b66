/*
 * Static helpers for a CAD drawing database cover layer queries and toggles, creating text styles,
 * linetypes and layers, adding entities, importing blocks from external drawing files, choosing
 * plot media, applying grid and snap settings, and saving. Methods that take a Transaction work
 * inside it and leave committing to the caller. GetLockedLayerNames, GetEntityExtentsAll,
 * GetBlockTableRecordId, MakeAttributeReference and a few others open their own short
 * transactions, which nest inside any transaction the caller already has open. Symbols are placed
 * in two steps: CreateSymbolFromDwg imports the definition through ImportAsBlockRecord, inserts a
 * BlockReference and passes each definition entity to a callback. MakeAttributeReference can then
 * build attribute references.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.Ini;
using EVNETO.Common.Page;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

using Valrolio;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.PlottingServices;
using Valrolio.Quavirel.Publishing;
using Valrolio.Quavirel.Runtime;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;
using Color = Valrolio.Quavirel.Colors.Color;

namespace EVNETO.Common.Utility
{
    static class DwgInfoUtils
    {
        /// <summary>
        /// This constant is also the colour-name key that GetColorIndexToColor matches, so changing
        /// it changes which colour names map to ColorByLayer.
        /// </summary>
        public const string LineTypeByLayer = "ByLayer";
        /// <summary>
        /// These shared static colours are public and writable, and every layer created through the
        /// single-argument CreateLayer uses ColorByLayer.
        /// </summary>
        public static Color ColorByLayer = Color.FromColorIndex(ColorMethod.ByLayer, 256);
        public static Color ColorByBlock = Color.FromColorIndex(ColorMethod.ByBlock, 0);

        /// <summary>
        /// Returns a selection filter that matches entities on unlocked layers. With no locked
        /// layers it matches only entities on the "Model" layout instead.
        /// </summary>
        public static IEnumerable<TypedValue> GetLockLayersFilterString(this Database db)
        {
            IList<string> lockLayers = GetLockedLayerNames(db);
            // This path covers both a null result, when the layer table could not be read, and a
            // drawing with no locked layers.
            if (lockLayers == null || lockLayers.Count() == 0)
            {
                return new List<TypedValue>()
                {
                     new TypedValue((int)DxfCode.LayoutName, "Model")
                 };
            }
            // The four operators form a NOT(OR(...)) group, and the layer-name terms are inserted
            // between "<OR" and "OR>".
            List<TypedValue> retList = new List<TypedValue>() {
                new TypedValue((int)DxfCode.Operator, "<NOT"),
                new TypedValue((int)DxfCode.Operator, "<OR"),
                new TypedValue((int)DxfCode.Operator, "OR>"),
                new TypedValue((int)DxfCode.Operator, "NOT>")
            };
            foreach (string name in lockLayers)
            {
                // Each name goes in at index 2, just after "<OR", so the names end up in reverse
                // order. Locked layers A then B give <NOT, <OR, B, A, OR>, NOT>.
                retList.Insert(2, new TypedValue((int)DxfCode.LayerName, name));
            }
            return retList;
        }


        /// <summary>
        /// Despite its name, returns the ids whose entity lies on an unlocked layer, in input
        /// order, and drops those on locked layers.
        /// </summary>
        public static ObjectId[] GetLockLayerObjectIDs(Transaction tr, IEnumerable<ObjectId> ids)
        {
            List<ObjectId> retList = new List<ObjectId>();
            // Caches each layer's locked state by layer id, so every layer record is opened at
            // most once however many entities share it.
            Dictionary<ObjectId, bool> checkedLayer = new Dictionary<ObjectId, bool>();
            foreach (ObjectId id in ids)
            {
                // The direct cast means every id must refer to an Entity. Any other object type
                // throws InvalidCastException.
                Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead, false, true);
                bool isLock = false;
                // On a cache hit, isLock holds the stored locked state and the layer record is not
                // opened again.
                if (checkedLayer.TryGetValue(ent.LayerId, out isLock))
                {
                    if (!isLock)
                    {
                        retList.Add(id);
                    }
                }
                else
                {
                    LayerTableRecord layer = (LayerTableRecord)tr.GetObject(ent.LayerId, OpenMode.ForRead);
                    if (!layer.IsLocked)
                    {
                        retList.Add(id);
                    }
                    // Stores the state read from the record, so later entities on the same layer
                    // take the cached branch.
                    checkedLayer[ent.LayerId] = layer.IsLocked;
                }
            }
            return retList.ToArray();
        }

        /// <summary>
        /// Runs in its own transaction, which is never committed because it only reads. Returns
        /// null if the layer table cannot be read, otherwise a list that may be empty.
        /// </summary>
        public static IList<string> GetLockedLayerNames(Database db)
        {
            List<string> retList = new List<string>();
            // The return inside the using disposes the transaction without committing, which is
            // enough for a read.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                SymbolTable layerTable = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as SymbolTable;
                if (layerTable == null)
                {
                    return null;
                }
                foreach (ObjectId id in layerTable)
                {
                    LayerTableRecord layer = tr.GetObject(id, OpenMode.ForRead) as LayerTableRecord;
                    if ((layer != null) && (layer.IsLocked))
                    {
                        retList.Add(layer.Name);
                    }
                }
                return retList;
            }
        }

        /// <summary>
        /// Collects the record names of any symbol table (layers, text styles, linetypes) in table
        /// order. Returns null when targetId is not a symbol table.
        /// </summary>
        public static IList<string> GetSymbolTableNames(Transaction tran, ObjectId targetId)
        {
            SymbolTable tbl = tran.GetObject(targetId, OpenMode.ForRead) as SymbolTable;
            if (tbl == null)
            {
                return null;
            }
            IList<string> nameList = new List<string>();
            foreach (ObjectId id in tbl)
            {
                // Objects in the table that are not SymbolTableRecord give null and are skipped,
                // not added as empty names.
                using (SymbolTableRecord rec = tran.GetObject(id, OpenMode.ForRead) as SymbolTableRecord)
                {
                    if (rec == null)
                    {
                        continue;
                    }
                    nameList.Add(rec.Name);
                }
            }
            return nameList;
        }

        /// <summary>
        /// Looks a name up in the table in its own read-only transaction. Returns ObjectId.Null
        /// when the id has no database, is not a symbol table, or does not contain the name.
        /// </summary>
        public static ObjectId GetSymbolTableRecordId(ObjectId idTbl, string name)
        {
            ObjectId retId = ObjectId.Null;
            if (idTbl.Database != null)
            {
                using (Transaction tr = idTbl.Database.TransactionManager.StartTransaction())
                {
                    SymbolTable tbl = tr.GetObject(idTbl, OpenMode.ForRead) as SymbolTable;
                    if (tbl != null && tbl.Has(name))
                    {
                        retId = tbl[name];
                    }
                }
            }
            return retId;
        }

        public static IList<string> GetLayerNames(Transaction tran, Database db)
        {
            return GetSymbolTableNames(tran, db.LayerTableId);
        }

        public static IList<string> GetTextStyleNames(Transaction tran, Database db)
        {
            return GetSymbolTableNames(tran, db.TextStyleTableId);
        }

        public static IList<string> GetLineStyleNames(Transaction tran, Database db)
        {
            return GetSymbolTableNames(tran, db.LinetypeTableId);
        }


        /// <summary>
        /// Creates the layer with ColorByLayer, or returns the existing layer's id unchanged.
        /// </summary>
        public static ObjectId CreateLayer(Transaction tran, Database db, string layerName)
        {
            return CreateLayer(tran, db, layerName, ColorByLayer);
        }

        /// <summary>
        /// Returns the existing id when the name is already present. In that case the color
        /// argument is ignored and the existing layer is not recolored.
        /// </summary>
        public static ObjectId CreateLayer(Transaction tran, Database db, string layerName, Color color)
        {
            LayerTable layerTbl = tran.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
            if (layerTbl.Has(layerName))
            {
                return layerTbl[layerName];
            }
            ObjectId newLayerId;
            using (LayerTableRecord layerRec = new LayerTableRecord())
            {
                layerRec.Name = layerName;
                layerRec.Color = color;
                // The table was opened for read, so it must be upgraded before Add.
                layerTbl.UpgradeOpen();
                newLayerId = layerTbl.Add(layerRec);
                tran.AddNewlyCreatedDBObject(layerRec, true);
                // Returns the table to read mode after the add so it is left open the way it was
                // fetched.
                layerTbl.DowngradeOpen();
            }
            return newLayerId;
        }

        /// <summary>
        /// Opens the record for write and sets its color. Returns false without change when objId
        /// is not a LayerTableRecord.
        /// </summary>
        public static bool ChangeLayerColor(Transaction tran, Database db, ObjectId objId, Color color)
        {
            LayerTableRecord layer = tran.GetObject(objId, OpenMode.ForWrite) as LayerTableRecord;
            if (layer == null)
            {
                return false;
            }
            layer.Color = color;
            return true;
        }



        /// <summary>
        /// Creates a text style with the given fonts and sizes, or returns the existing style's id
        /// unchanged when the name is already used.
        /// </summary>
        public static ObjectId CreateStringStyle(Transaction tran, Database db
                                     , string styleName
                                     , string fileName = "txt.shx"
                                     , string bigFileName = "extfont2.shx"
                                     , double priorSize = 0
                                     , double textSize = 0
                                     , double obliquingAngle = 0
                                     , double xScale = 1
                                     , bool isVertical = false)
        {
            // The table is opened for write up front, even when the style already exists and
            // nothing is added.
            TextStyleTable tstTbl = tran.GetObject(db.TextStyleTableId, OpenMode.ForWrite) as TextStyleTable;
            if (tstTbl.Has(styleName))
            {
                return tstTbl[styleName];
            }
            ObjectId newTStyleId;
            using (TextStyleTableRecord tstRec = new TextStyleTableRecord())
            {
                tstRec.Name = styleName;
                tstRec.FileName = fileName;
                tstRec.BigFontFileName = bigFileName;
                // PriorSize falls back in order: the given priorSize, then textSize, then the
                // drawing's Textsize. For example, priorSize 0 with textSize 2.5 gives PriorSize
                // 2.5 and TextSize 2.5, while both at 0 give PriorSize = db.Textsize and TextSize
                // 0.
                if (priorSize <= 0 || MathUtility.IsEqualRealVector(priorSize, 0))
                {
                    if (textSize <= 0 || MathUtility.IsEqualRealVector(textSize, 0))
                    {
                        priorSize = db.Textsize;
                    }
                    else
                    {
                        priorSize = textSize;
                    }
                }
                tstRec.PriorSize = priorSize;
                tstRec.TextSize = textSize;
                tstRec.ObliquingAngle = obliquingAngle;
                tstRec.XScale = xScale;
                tstRec.IsVertical = isVertical;
                newTStyleId = tstTbl.Add(tstRec);
                tran.AddNewlyCreatedDBObject(tstRec, true);
            }
            return newTStyleId;
        }

        /// <summary>
        /// Creates a linetype, or returns the existing one's id. Each pair in aryDashLength is a
        /// dash index and its length.
        /// </summary>
        public static ObjectId CreateLineStyle(Transaction tran, Database db
                                     , string styleName
                                     , double patternLength = 1
                                     , List<KeyValuePair<int, double>> aryDashLength = null)
        {
            LinetypeTable linetypeTbl = tran.GetObject(db.LinetypeTableId, OpenMode.ForWrite) as LinetypeTable;
            if (linetypeTbl.Has(styleName))
            {
                return linetypeTbl[styleName];
            }
            ObjectId newLineTypeId;
            using (LinetypeTableRecord linetypeRec = new LinetypeTableRecord())
            {
                linetypeRec.Name = styleName;
                linetypeRec.PatternLength = patternLength;
                if (aryDashLength != null)
                {
                    // NumDashes must be set before SetDashLengthAt, and every key must lie from 0
                    // to Count-1. For example, [(0, 0.5), (1, -0.25)] gives two dashes.
                    linetypeRec.NumDashes = aryDashLength.Count;
                    foreach (KeyValuePair<int, double> item in aryDashLength)
                    {
                        linetypeRec.SetDashLengthAt(item.Key, item.Value);
                    }
                }
                newLineTypeId = linetypeTbl.Add(linetypeRec);
                tran.AddNewlyCreatedDBObject(linetypeRec, true);
            }
            return newLineTypeId;
        }

        /// <summary>
        /// "ByLayer" and "ByBlock" map to the shared colours. Any other name, including null, goes
        /// to the default case and uses colorIndex.
        /// </summary>
        public static Color GetColorIndexToColor(string colorName, int colorIndex)
        {
            Color retColor = new Color();
            switch (colorName)
            {
                case LineTypeByLayer:
                    retColor = ColorByLayer;
                    break;

                case "ByBlock":
                    retColor = ColorByBlock;
                    break;

                default:
                    // The integer is read as a packed ARGB value, not as a palette index. For
                    // example, 0xFF0000FF gives opaque blue.
                    retColor = Color.FromColor(System.Drawing.Color.FromArgb(colorIndex));
                    break;
            }
            return retColor;
        }



        /// <summary>
        /// Returns false both when the layer table cannot be read and when the name is missing.
        /// </summary>
        public static bool HasLayerName(Transaction tran, Database db, string name)
        {
            LayerTable layerTbl = tran.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
            return (layerTbl != null) && layerTbl.Has(name);
        }

        /// <summary>
        /// Returns ObjectId.Null when the style is missing.
        /// </summary>
        public static ObjectId GetTextStyleId(Transaction tran, Database db, string name)
        {
            SymbolTable tsTable = tran.GetObject(db.TextStyleTableId, OpenMode.ForRead) as SymbolTable;
            if (tsTable == null || !tsTable.Has(name)) return ObjectId.Null;
            return tsTable[name];
        }

        /// <summary>
        /// Returns the largest TextSize or PriorSize across all text styles, or 0 for a null
        /// database or a drawing with no styles. For example, styles (TextSize 0, PriorSize 2.5)
        /// and (3.5, 3.5) give 3.5.
        /// </summary>
        public static double GetStringStyleMaxHeight(Database db)
        {
            double height = 0;
            if (db == null) return height;
            using (Transaction tran = db.TransactionManager.StartTransaction())
            {
                var tbl = tran.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable;
                if (tbl == null) return height;
                foreach (ObjectId id in tbl)
                {
                    TextStyleTableRecord rec = tran.GetObject(id, OpenMode.ForRead) as TextStyleTableRecord;
                    if (rec == null) continue;
                    // Both sizes count, because a style with a TextSize of 0 still carries its
                    // height in PriorSize.
                    height = Math.Max(height, rec.TextSize);
                    height = Math.Max(height, rec.PriorSize);
                }
            }
            return height;
        }

        /// <summary>
        /// Returns the style's fixed height, or 0 when the style is missing.
        /// </summary>
        public static double GetTextHeight(Transaction tr, Database db, string textStyleName)
        {
            double height = 0;
            var tbl = tr.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable;
            if (tbl == null || !tbl.Has(textStyleName))
            {
                return height;
            }
            ObjectId tsid = tbl[textStyleName];
            var rec = tr.GetObject(tsid, OpenMode.ForRead) as TextStyleTableRecord;
            if (rec != null)
            {
                // A TextSize within the global tolerance of zero means the style has no fixed
                // height, so PriorSize is used instead. For example, TextSize 0 with PriorSize 2.5
                // returns 2.5.
                if (Math.Abs(rec.TextSize) < Tolerance.Global.EqualVector)
                {
                    height = rec.PriorSize;
                }
                else
                {
                    height = rec.TextSize;
                }
            }
            return height;
        }


        /// <summary>
        /// Sets IsFrozen on every layer. When isFreeze is true, the current layer (db.Clayer) is
        /// left unchanged.
        /// </summary>
        public static void SetLayerFreezeAll(Transaction tr, Database db, bool isFreeze)
        {
            // レイヤ一覧取得
            var layerTbl = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
            foreach (ObjectId id in layerTbl)
            {
                // Every layer is opened for write, including the current layer that the condition
                // then skips.
                var layer = tr.GetObject(id, OpenMode.ForWrite) as LayerTableRecord;
                if (layer != null && !(isFreeze && id == db.Clayer))
                {
                    // The current layer cannot be frozen, so it is skipped above when freezing.
                    try
                    {
                        layer.IsFrozen = isFreeze;
                    }
                    // DWG図面の場合、現在レイヤだと落ちるので、スルー仕様とした
                    // eCurrentLayerDependency
                    catch (Valrolio.Quavirel.Runtime.Exception err)
                    {
                        // Exceptions whose ErrorStatus is OK are swallowed. Any other status is
                        // rethrown to the caller.
                        if (err.ErrorStatus != ErrorStatus.OK)
                        {
                            throw err;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing when the name is missing.
        /// </summary>
        public static void SetLayerFreeze(Transaction tr, Database db, string name, bool isFreeze)
        {
            var layerTbl = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
            if (layerTbl.Has(name))
            {
                var layer = tr.GetObject(layerTbl[name], OpenMode.ForWrite) as LayerTableRecord;
                if (layer != null)
                {
                    layer.IsFrozen = isFreeze;
                }
            }
        }

        /// <summary>
        /// Returns the combined bounding box of all model space entities, or null when there are
        /// none or none can report extents.
        /// </summary>
        public static Extents3d? GetEntityExtentsAll(Database db)
        {
            Extents3d? ext = null;
            bool isFirst = true;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    var btbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    if (btbl != null)
                    {
                        var rec = tr.GetObject(btbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                        foreach (ObjectId id in rec)
                        {
                            var ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                            if (ent == null)
                            {
                                continue;
                            }
                            try
                            {
                                // isFirst only turns false after an extents read succeeds. If the
                                // first entity throws, the next entity that succeeds seeds the
                                // box.
                                if (isFirst)
                                {
                                    Extents3d first = new Extents3d();
                                    first.Set(ent.GeometricExtents.MinPoint, ent.GeometricExtents.MaxPoint);
                                    ext = first;
                                    isFirst = false;
                                }
                                else
                                {
                                    // Extents3d is a struct, so the nullable's value is copied,
                                    // extended and assigned back. Without the assignment the
                                    // growth would be lost.
                                    Extents3d current = ext.Value;
                                    current.AddExtents(ent.GeometricExtents);
                                    ext = current;
                                }
                            }
                            catch (System.Exception err)
                            {
                                // 境界箱取得NG
                                SystemManager.Instance.LOGGER.FatalFormat("境界箱が取得できません。[{0}:{1}] {2}", ent.Handle.ToString(), ent.GetType().Name, err.Message);
                            }
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
            return ext;
        }

        /// <summary>
        /// 引数にセットしたレイヤーのロックを変更
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <param name="isLock"></param>
        public static void SetLayerLock(Transaction tr, Database db, string name, bool isLock)
        {
            var layerTbl = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
            // A missing layer name is a no-op.
            if (layerTbl.Has(name))
            {
                var layer = tr.GetObject(layerTbl[name], OpenMode.ForWrite) as LayerTableRecord;
                if (layer != null)
                {
                    layer.IsLocked = isLock;
                }
            }
        }
        /// <summary>
        /// Applies SetLayerLock to each name in turn, skipping names that are not in the table.
        /// </summary>
        public static void SetLayerLock(Transaction tr, Database db, IEnumerable<string> names, bool isLock)
        {
            foreach (var name in names)
            {
                SetLayerLock(tr, db, name, isLock);
            }
        }
        /// <summary>
        /// Returns false for a missing name. The record is opened for write even though it is only
        /// read.
        /// </summary>
        public static bool IsLayerLock(Transaction tr, Database db, string name)
        {
            bool retIsLock = false;
            var layerTbl = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
            if (layerTbl.Has(name))
            {
                var layer = tr.GetObject(layerTbl[name], OpenMode.ForWrite) as LayerTableRecord;
                if (layer != null)
                {
                    retIsLock = layer.IsLocked;
                }
            }
            return retIsLock;
        }

        /// <summary>
        /// 引数にセットしたレイヤーの可視状態を反転する
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <param name="targetOnly"></param>
        public static bool SwitchLayerVisibility(Transaction tr, Database db, string name, bool targetOnly = true)
        {
            var layerTbl = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;
            // Returns false without change when the layer is missing or not a LayerTableRecord.
            if (!layerTbl.Has(name))
            {
                return false;
            }
            var layer = tr.GetObject(layerTbl[name], OpenMode.ForWrite) as LayerTableRecord;
            if (layer == null)
            {
                return false;
            }
            layer.IsOff = !layer.IsOff;
            // When targetOnly is false, every other layer is set to the opposite of the target's
            // new state. A target turned on switches the rest off, and a target turned off
            // switches the rest on.
            if (!targetOnly)
            {
                foreach (ObjectId id in layerTbl)
                {
                    var rec = tr.GetObject(id, OpenMode.ForRead) as LayerTableRecord;
                    if (rec.Name != name)
                    {
                        rec.UpgradeOpen();
                        rec.IsOff = !layer.IsOff;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Always appends to model space, whatever the current space is, and registers the entity
        /// with the transaction. Returns the new id.
        /// </summary>
        public static ObjectId AddDatabaseEntity(Transaction tr, Database db, Entity ent)
        {
            var tbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            var rec = tr.GetObject(tbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
            var retId = rec.AppendEntity(ent);
            tr.AddNewlyCreatedDBObject(ent, true);
            return retId;
        }

        /// <summary>
        /// Opens the file into a CadDatabase for reading and returns the database's
        /// ThumbnailBitmap.
        /// </summary>
        public static Bitmap GetDwgThumbnail(string path)
        {
            using (CadDatabase db = new CadDatabase(false))
            {
                db.ReadDwgFile(path, System.IO.FileShare.Read, true, "");
                return db.Database.ThumbnailBitmap;
            }
        }

        /// <summary>
        /// isLock true disables switching between open drawings, and false enables it again.
        /// </summary>
        public static void LockDrawingTab(bool isLock)
        {
            DocumentCollection dm = Application.DocumentManager;
            bool activeEnable = dm.DocumentActivationEnabled;
            // Logs the previous locked state (the inverse of activation being enabled) and the
            // requested one.
            SystemManager.Instance.LOGGER.InfoFormat("図面タブのロック状態={0} → {1}", !activeEnable, isLock);
            dm.DocumentActivationEnabled = !isLock;
        }

        /// <summary>
        /// Inserts an existing block definition into the current space. Returns ObjectId.Null when
        /// the block table is missing or has no such name, and never imports the definition.
        /// </summary>
        public static ObjectId CopySymbol(Transaction tran, Database db
            , Matrix3d coordinateSystem
            , string blockName
            , Action<BlockReference, ObjectId> actAttribute
            , bool isAfterUpdate = false)
        {
            ObjectId retId;
            var bTbl = tran.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            if (bTbl == null || !bTbl.Has(blockName))
            {
                return ObjectId.Null;
            }

            // 図面に図形追加
            var curSpaceRec = tran.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
            // The reference is created at the origin, so coordinateSystem alone decides where it
            // ends up.
            using (BlockReference blkRef = new BlockReference(Point3d.Origin, bTbl[blockName]))
            {
                // The transform is applied before AppendEntity, so the entity is stored already
                // placed.
                blkRef.TransformBy(coordinateSystem);
                curSpaceRec.AppendEntity(blkRef);
                tran.AddNewlyCreatedDBObject(blkRef, true);
                // 図星の属性を更新
                var blkRec = tran.GetObject(bTbl[blockName], OpenMode.ForRead) as BlockTableRecord;
                // The callback gets the new reference and the id of each entity in the definition,
                // and it decides which ones, such as attribute definitions, to act on.
                foreach (ObjectId id in blkRec)
                {
                    //属性定義データ参照後、属性参照のプロパティ変更
                    actAttribute(blkRef, id);
                }

                // The id is read inside the using, while blkRef is still valid.
                retId = blkRef.ObjectId;
            }
            return retId;
        }


        /// <summary>
        /// シンボル図形を読み込んで貼り付けする　IJEHelper参照版
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="blockPath"></param>
        /// <param name="coordinateSystem"></param>
        /// <param name="actAttribute"></param>
        /// <param name="isAfterUpdate"></param>
        /// <returns></returns>
        public static ObjectId CreateSymbolFromDwg(Transaction tran, Database db
                                             , Matrix3d coordinateSystem
                                             , string blockPath
                                             , Action<BlockReference, ObjectId> actAttribute
                                             , bool isAfterUpdate = true)
        {
            // The block name is the file name without extension, so "valve.dwg" becomes block
            // "valve".
            string blockName = Path.GetFileNameWithoutExtension(blockPath);
            return CreateSymbolFromDwg(tran, db, coordinateSystem, blockPath, blockName, actAttribute, isAfterUpdate);
        }
        /// <summary>
        /// シンボル図形を読み込んで貼り付けする　IJEHelper参照版
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="blockPath"></param>
        /// <param name="coordinateSystem"></param>
        /// <param name="actAttribute"></param>
        /// <param name="isAfterUpdate"></param>
        /// <returns></returns>
        public static ObjectId CreateSymbolFromDwg(Transaction tran, Database db
                                             , Matrix3d coordinateSystem
                                             , string blockPath
                                             , string blockName
                                             , Action<BlockReference, ObjectId> actAttribute
                                             , bool isAfterUpdate = true)
        {
            // isAfterUpdate is passed to ImportAsBlockRecord as overWriteIfExist. With the default
            // true, the definition is re-read from blockPath on every call.
            ObjectId retId;
            //図形外部ファイルから取り込み
            ObjectId blockBaseId = ImportAsBlockRecord(tran, db, blockPath, blockName, isAfterUpdate);

            // 図面に図形追加
            var curSpaceRec = tran.GetObject(db.CurrentSpaceId, OpenMode.ForWrite) as BlockTableRecord;
            // The reference is inserted into the current space, not model space.
            BlockReference blkRef = new BlockReference(Point3d.Origin, blockBaseId);
            blkRef.TransformBy(coordinateSystem);
            curSpaceRec.AppendEntity(blkRef);
            tran.AddNewlyCreatedDBObject(blkRef, true);
            // 図星の属性を更新
            var blkRec = tran.GetObject(blockBaseId, OpenMode.ForRead) as BlockTableRecord;
            foreach (ObjectId id in blkRec)
            {
                // Null or erased ids in the definition are skipped, so the callback only sees live
                // entities.
                if (id.IsNull || id.IsErased)
                {
                    continue;
                }
                //属性定義データ参照後、属性参照のプロパティ変更
                actAttribute(blkRef, id);
            }
            retId = blkRef.ObjectId;
            return retId;
        }


        /// <summary>
        /// 指定したファイルをブロック図形として取り込む
        ///     IJEHelper参照版
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <param name="blockPath"></param>
        /// <param name="blockName"></param>
        /// <param name="overWriteIfExist"></param>
        /// <returns></returns>
        public static ObjectId ImportAsBlockRecord(Transaction tran, Database db
                                      , string blockPath
                                      , string blockName
                                      , bool overWriteIfExist)
        {
            // When the block exists and overWriteIfExist is false, returns the existing
            // definition. Otherwise reads blockPath and inserts it as blockName, replacing any
            // existing definition.
            var bTbl = tran.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            ObjectId retId = ObjectId.Null;
            if (bTbl.Has(blockName) && !overWriteIfExist)
            {
                retId = bTbl[blockName];
            }
            else if (!bTbl.Has(blockName) || overWriteIfExist)
            {
                // The side database starts empty and is not tied to a document. It is disposed
                // when the insert is done.
                using (Database extDb = new Database(false, true))
                {
                    // Opens the file for read with shared read access, so other readers are not
                    // blocked.
                    extDb.ReadDwgFile(blockPath, FileShare.Read, true, "");
                    // 挿入後の図面内の属性を取得するイベントを設ける
                    bool idMapEventHandled = false;
                    Dictionary<ObjectId, ObjectId> translatedIdDict = new Dictionary<ObjectId, ObjectId>();
                    Dictionary<ObjectId, ObjectId> translatedAttrIdDict = new Dictionary<ObjectId, ObjectId>();
                    IdMappingEventHandler handler = (sender, e) =>
                    {
                        idMapEventHandled = true;

                        foreach (IdPair pair in e.IdMapping)
                        {
                            if (pair.Key.IsValid && pair.Value.IsValid)
                            {
                                // 属性定義
                                if (pair.Key.IsObjectClass(typeof(AttributeDefinition)))
                                {
                                    // 属性情報
                                    translatedIdDict[pair.Key] = pair.Value;
                                }
                                // 属性参照
                                else if (pair.Key.IsObjectClass(typeof(AttributeReference)))
                                {
                                    // 属性参照情報
                                    translatedAttrIdDict[pair.Key] = pair.Value;
                                }
                            }
                        }
                    };
                    // The handler is attached just before Insert so it sees that insert's id
                    // mapping, and it is removed right after so later inserts into db do not run
                    // it.
                    db.InsertMappingAvailable += handler;
                    // Insert copies extDb into db as a block named blockName and returns that
                    // block's id.
                    retId = db.Insert(blockName, extDb, true);
                    db.InsertMappingAvailable -= handler; // remove this handler
                    return retId;
                }
            }
            return retId;
        }


        public static ObjectId ImportAsBlockRecord(Transaction tran, Database db
                                      , string blockPath
                                      , bool overWriteIfExist)
        {
            // Derives the block name from the file name without extension, as CreateSymbolFromDwg
            // does.
            string blockName = Path.GetFileNameWithoutExtension(blockPath);
            return ImportAsBlockRecord(tran, db, blockPath, blockName, overWriteIfExist);
        }

        /// <summary>
        /// 読み込んだ属性定義のプロパティを移植先の属性定義にセット
        /// </summary>
        /// <param name="srcAttr"></param>
        /// <param name="dstAttr"></param>
        public static void CopyAttrDefProperties(AttributeDefinition srcAttr, AttributeDefinition dstAttr)
        {
            // Copies the settings of one attribute definition onto another. Does nothing when
            // either is null.
            if (srcAttr == null || dstAttr == null)
            {
                return;
            }
            // クローンの為の拡張データがある場合追加
            if ((srcAttr.XData != null) && dstAttr.XData == null)
            {
                // XData is copied only when the destination has none and the source has XData
                // registered under the ReportCloneSymbol type name. The whole XData is copied, not
                // just that application's part.
                var setName = typeof(PageObject.ReportCloneSymbol).Name;
                var xData = srcAttr.GetXDataForApplication(setName);
                if (xData != null)
                {
                    dstAttr.XData = srcAttr.XData;
                }
            }

            dstAttr.IsMTextAttributeDefinition = srcAttr.IsMTextAttributeDefinition;
            dstAttr.Tag = srcAttr.Tag;
            dstAttr.Position = srcAttr.Position;
            dstAttr.TextString = srcAttr.TextString;
            // styleName違うか？ textStyleName変換に時間がかかる為先に比較しておい
            if (string.Compare(dstAttr.TextStyleName, srcAttr.TextStyleName, true) != 0 && dstAttr.Database != null)
            {
                // The text style is matched by name in the destination's own database. The
                // transaction commits only when that name exists there, otherwise the destination
                // keeps its style.
                using (Transaction tran = dstAttr.Database.TransactionManager.StartTransaction())
                {
                    var tsTable = tran.GetObject(dstAttr.Database.TextStyleTableId, OpenMode.ForRead) as SymbolTable;
                    if (tsTable.Has(srcAttr.TextStyleName))
                    {
                        dstAttr.TextStyleId = tsTable[srcAttr.TextStyleName];
                        tran.Commit();
                    }
                }
            }

            // The remaining properties are plain value copies. Layer is assigned by name, so it
            // needs the source's layer name to exist where the destination lives.
            dstAttr.Prompt = srcAttr.Prompt;
            dstAttr.Constant = srcAttr.Constant;
            dstAttr.LockPositionInBlock = srcAttr.LockPositionInBlock;
            dstAttr.Rotation = srcAttr.Rotation;
            dstAttr.Height = srcAttr.Height;
            dstAttr.WidthFactor = srcAttr.WidthFactor;
            dstAttr.VerticalMode = srcAttr.VerticalMode;
            dstAttr.HorizontalMode = srcAttr.HorizontalMode;
            dstAttr.Color = srcAttr.Color;
            dstAttr.AlignmentPoint = srcAttr.AlignmentPoint;
            dstAttr.Preset = srcAttr.Preset;
            dstAttr.Verifiable = srcAttr.Verifiable;
            dstAttr.Layer = srcAttr.Layer;
            dstAttr.Invisible = srcAttr.Invisible;
        }

        public static ObjectId ReadBlockFormDwg(Transaction tran, Database db
                                         , string blockPath)
        {
            // Always inserts the file as a block named after it, without checking whether that
            // name already exists.
            string blockName = Path.GetFileNameWithoutExtension(blockPath);
            ObjectId retId;
            using (Database extDb = new Database(false, true))
            {
                extDb.ReadDwgFile(blockPath, FileShare.Read, true, "");
                var bTbl = tran.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Same insert as ImportAsBlockRecord, but with no id mapping handler.
                retId = db.Insert(blockName, extDb, true);
            }
            return retId;
        }

        /// <summary>
        /// Adds a line to model space. Returns the new id.
        /// </summary>
        public static ObjectId CreateLine(Transaction tr, Database db, Point3d start, Point3d end)
        {
            ObjectId retId = ObjectId.Null;
            using (Line ln = new Line(start, end))
            {
                retId = AddDatabaseEntity(tr, db, ln);
            }
            return retId;
        }

        /// <summary>
        /// Adds an MText to model space at pt. The default attachment is bottom-left.
        /// </summary>
        public static ObjectId CreateText(Transaction tr, Database db, Point3d pt, string message, AttachmentPoint attach = AttachmentPoint.BottomLeft)
        {
            ObjectId retId = ObjectId.Null;
            using (MText txt = new MText())
            {
                txt.Location = pt;
                txt.Contents = message;
                txt.Attachment = attach;
                // The attachment is applied again through SetAttachmentMovingLocation after
                // Location is set, and the text is added to model space afterwards.
                txt.SetAttachmentMovingLocation(txt.Attachment);
                retId = AddDatabaseEntity(tr, db, txt);
            }
            return retId;
        }

        /// <summary>
        /// Returns the open document whose database file name equals dwgPath, or null if none does.
        /// </summary>
        public static Document GetDocument(string dwgPath)
        {
            // 既存のドキュメントを探して変更を適用する。
            DocumentCollection dm = Application.DocumentManager;
            foreach (Document doc in dm)
            {
                // The comparison is an exact, case-sensitive string match, so the path must be
                // written the same way the document records it.
                if (doc.Database.Filename == dwgPath)
                {
                    EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.InfoFormat("ドキュメントを取得できた。{0}", dwgPath);
                    return doc;
                }
            }
            EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.DebugFormat("ドキュメントが取得できなかった。{0}", dwgPath);
            return null;
        }

        /// <summary>
        /// 図形に指定されている文字のスタイルがスタイル一覧に含まれていない場合
        /// 大文字で比較しヒット⇒見つかったもの、無い⇒スタイル一覧の先頭
        /// </summary>
        /// <param name="aryStyleName"></param>
        /// <param name="styleName"></param>
        /// <returns></returns>
        public static string GetMatchStyleName(List<string> aryStyleName, string styleName)
        {
            // Returns styleName when it is in the list. Otherwise returns the first entry equal to
            // it in upper case, and otherwise the list's first entry.
            string styleValue = styleName;
            if (!aryStyleName.Exists(r => r == styleValue))
            {
                // ここにきた⇒一致するスタイルがスタイル一覧に無い。
                int findIdx = aryStyleName.FindIndex(r => r.ToUpper() == styleValue.ToUpper());
                if (findIdx >= 0)
                {
                    styleValue = aryStyleName[findIdx];
                }
                else
                {
                    // First throws InvalidOperationException when the list is empty.
                    styleValue = aryStyleName.First();
                }
            }
            return styleValue;
        }

        /// <summary>
        /// Lazily yields the plot device names known to the current PlotSettingsValidator. The list
        /// is read only when enumeration starts.
        /// </summary>
        public static IEnumerable<string> GetPlotters()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var psv = PlotSettingsValidator.Current;
            foreach (var item in psv.GetPlotDeviceList())
            {
                yield return item;
            }
        }

        /// <summary>
        /// 用紙の推奨される標準名を取得する
        /// 図面情報サイズの情報から用紙範囲、指示された場合印刷範囲を見て標準名を選択する
        /// </summary>
        /// <param name="psv"></param>
        /// <param name="device"></param>
        /// <param name="layout"></param>
        /// <param name="pageWidth"></param>
        /// <param name="pageHeight"></param>
        /// <param name="units"></param>
        /// <param name="matchPrintableArea"></param>
        /// <param name="localMedia"></param>
        /// <param name="rotateion"></param>
        public static void SetClosestMediaName(PlotSettingsValidator psv, string device, Layout layout, double pageWidth, double pageHeight, PlotPaperUnit units, bool matchPrintableArea,
            out string localMedia, out PlotRotation rotateion)
        {
            // Sets the layout to plot extents, scaled to fit on the device. It then picks the
            // canonical media whose area is nearest the page size and still holds the page,
            // rotating 90 degrees when only the swapped orientation fits.
            localMedia = "";
            rotateion = PlotRotation.Degrees000;

            // The validator settings are applied before RefreshLists so the media list is the
            // device's list for these settings.
            psv.SetPlotType(layout, PlotType.Extents);
            psv.SetPlotPaperUnits(layout, units);
            psv.SetUseStandardScale(layout, false);
            psv.SetStdScaleType(layout, StdScaleType.ScaleToFit);
            psv.SetPlotConfigurationName(layout, device, null);
            psv.RefreshLists(layout);

            // 論理サイズ(縦横対応)と図面情報を参照してサイズ比較する
            // 縦横なしだと図面情報が横図なで計算しているので、用紙サイズが縦図をすると
            // 図面が見切れてしまう為
            var sizeList = psv.GetCanonicalMediaNameList(layout);

            // 用紙が見つからない場合最も近い値を返すので、全てチェックする
            double fitOffset = 0;
            string fitMedia = string.Empty;
            PlotRotation fitRotation = PlotRotation.Degrees000;
            // Every media name is tried, because setting a name on the layout is the only way to
            // read its paper size and margins.
            foreach (string media in sizeList)
            {
                // Setting the media name on the layout is what updates PlotPaperSize and
                // PlotPaperMargins for the checks below.
                psv.SetCanonicalMediaName(layout, media);
                psv.SetPlotPaperUnits(layout, units);
                // PlotSettingsが公開するMediaMarginsを計算に含めることはできますか。
                double layoutWidth = layout.PlotPaperSize.X;
                double layoutHeight = layout.PlotPaperSize.Y;
                if (matchPrintableArea)
                {
                    // With matchPrintableArea, the margins on both sides are subtracted so only
                    // the printable area is compared.
                    layoutWidth -= (layout.PlotPaperMargins.MinPoint.X + layout.PlotPaperMargins.MaxPoint.X);
                    layoutHeight -= (layout.PlotPaperMargins.MinPoint.Y + layout.PlotPaperMargins.MaxPoint.Y);
                }
                // wide > x, height > y で画像が入る用紙
                // wide > y, height > x で画像が入る用紙
                PlotRotation rot = PlotRotation.Degrees000;
                // Media that holds the page as is keeps Degrees000.
                if (layoutWidth < pageWidth || layoutHeight < pageHeight)
                {
                    // Otherwise the sides are swapped. For a 420 x 297 page, 297 x 420 paper fails
                    // the first check but passes here and gets Degrees090.
                    if (layoutHeight < pageWidth || layoutWidth < pageHeight)
                    {
                        continue;
                    }
                    rot = PlotRotation.Degrees090;
                }
                // The fit is scored by the absolute difference in area. For example, 297 x 420
                // paper for a 420 x 297 page scores 0.
                double offset = Math.Abs((layoutWidth * layoutHeight) - (pageWidth * pageHeight));
                if (string.IsNullOrEmpty(fitMedia) || offset < fitOffset)
                {
                    fitMedia = media;
                    fitOffset = offset;
                    fitRotation = rot;
                    // An exact area match cannot be beaten, so the search stops there.
                    if (fitOffset == 0) break;
                }
            }
            // The winning media and rotation are set on the layout last, because the loop left it
            // on the last media tried.
            psv.SetCanonicalMediaName(layout, fitMedia);
            psv.SetPlotRotation(layout, fitRotation);
            var localMedia2 = psv.GetLocaleMediaName(layout, fitMedia);
            localMedia = localMedia2;
            rotateion = fitRotation;
            SystemManager.Instance.LOGGER.InfoFormat("選択用紙[{0}]{1}(オフセット={2})", localMedia, rotateion, fitOffset);
        }

        public static string SetSnapGrid()
        {
            // Reads the user INI section "ConfigSwitch", where "mode" picks a numbered set of
            // keys. For example, mode 2 reads "grid2", "snap2", "gridValueX2" and so on. Missing
            // keys default to 1 for the switches and "5" for the spacings.
            var ini = new IniFile(IniFile.FileKind.User);
            int configID = ini.GetValue("ConfigSwitch", "mode", 1);
            int gridMode = ini.GetValue("ConfigSwitch", "grid" + configID, 1);
            int snapMode = ini.GetValue("ConfigSwitch", "snap" + configID, 1);
            string gridUnitX = ini.GetValue("ConfigSwitch", "gridValueX" + configID, "5");
            string gridUnitY = ini.GetValue("ConfigSwitch", "gridValueY" + configID, "5");
            string snapUnitX = ini.GetValue("ConfigSwitch", "snapValueX" + configID, "5");
            string snapUnitY = ini.GetValue("ConfigSwitch", "snapValueY" + configID, "5");

            Application.SetSystemVariable("GRIDMODE", gridMode);
            // double.Parse uses the current culture and throws on text that is not a number. Grid
            // spacing is passed as read.
            Point2d gridUnit = new Point2d(double.Parse(gridUnitX), double.Parse(gridUnitY));
            Application.SetSystemVariable("GRIDUNIT", gridUnit);
            Application.SetSystemVariable("SNAPMODE", snapMode);
            // A snap spacing within 0.0001 of zero is raised to 0.0001. For example, "0" becomes
            // 0.0001, while "-3" stays -3.
            Point2d snapUnit = new Point2d(Math.Abs(double.Parse(snapUnitX)) < 0.0001 ? 0.0001 : double.Parse(snapUnitX)
                , Math.Abs(double.Parse(snapUnitY)) < 0.0001 ? 0.0001 : double.Parse(snapUnitY));
            Application.SetSystemVariable("SNAPUNIT", snapUnit);
            // The summary shows the raw INI strings, so a "0" snap value appears as 0 even though
            // 0.0001 was applied.
            return string.Format("mode:{0} Grid:{1}-({2},{3}) Snap:{4}-({5},{6})\n"
                , configID, gridMode == 1 ? "ON" : "OFF", gridUnitX, gridUnitY, snapMode == 1 ? "ON" : "OFF", snapUnitX, snapUnitY);
        }

        /// <summary>
        /// DBの中からレイヤ判定せずに図形を取得したい
        /// エラーで途中で止まる
        /// 登録済みのdatabaseを引数に持たせ、terator実行中に図形の追加や削除などdatabaseの内容をを変更すると
        /// GetNextId throw "eCantGetNextObject failed" という Autodesk.AutoCAD.Runtime.Exception をスローします。 
        /// </summary>
        /// <param name="tr"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public static IEnumerable<Entity> IterateModelSpace(Transaction tr, Database db, bool ignoreOnLockedLayer = true)
        {
            // This is an iterator, so nothing runs until enumeration starts, and the caller's
            // transaction must stay open until enumeration ends.
            BlockTable tbl = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            var rel = tr.GetObject(tbl[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
            IList<string> lockedLayers = null;
            // Locked layer names are read once, through a separate nested transaction, when
            // enumeration starts.
            if (ignoreOnLockedLayer)
            {
                lockedLayers = GetLockedLayerNames(db);
            }
            // Model space objects that are not entities are logged and skipped.
            foreach (ObjectId id in rel)
            {
                Entity ent = tr.GetObject(id, OpenMode.ForRead) as Entity;
                if (ent == null)
                {
                    SystemManager.Instance.LOGGER.WarnFormat("Entity取得失敗、処理スキップ : db={0}, handle={1}", db.Filename, id.Handle);
                    continue;
                }
                // The layer check is an exact, case-sensitive name match against the locked names.
                if ((lockedLayers != null) && (lockedLayers.Contains(ent.Layer)))
                {
                    continue;
                }
                yield return ent;
            }
        }



        /// <summary>
        /// diwgファイルの16進数からIDを取得する
        /// </summary>
        /// <param name="db"></param>
        /// <param name="handle"></param>
        /// <returns></returns>
        public static ObjectId ToObjectId(this Database db, string handle)
        {
            // The handle string is parsed as hexadecimal. For example, "1A3" gives 419. Text that
            // is not hex makes Convert.ToInt64 throw FormatException.
            long nHandle = Convert.ToInt64(handle, 16);
            Handle handler = new Handle(nHandle);
            return db.GetObjectId(false, handler, 0);
        }

        /// <summary>
        /// True when the id's runtime class is derived from the runtime class registered for
        /// rxClass. False for a null id, a null type, or a type with no runtime class.
        /// </summary>
        public static bool IsObjectClass(this ObjectId id, Type rxClass)
        {
            if (id.IsNull || rxClass == null)
            {
                return false;
            }
            var targetClass = Valrolio.Quavirel.Runtime.RXObject.GetClass(rxClass);
            if (targetClass == null)
            {
                return false;
            }
            return id.ObjectClass.IsDerivedFrom(targetClass);
        }

        /// <summary>
        /// ブロックテーブル一覧から名前に一致するブロックを引っ張ってくる
        /// </summary>
        /// <param name="db"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static ObjectId GetBlockTableRecordId(this Database db, string name = null, bool createIfNotExist = false)
        {
            ObjectId retId = ObjectId.Null;
            if (db == null)
            {
                return retId;
            }
            using (var tr = db.TransactionManager.StartTransaction())
            {
                BlockTable tbl = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                // A null name looks up model space. An empty string is looked up as given and is
                // never created.
                string blkName = name == null ? BlockTableRecord.ModelSpace : name;
                if (tbl.Has(blkName))
                {
                    retId = tbl[blkName];
                }
                else
                {
                    // A new, empty block is added only when asked for and given a real name. The
                    // transaction commits only in this branch, because lookups need no commit.
                    if (createIfNotExist && !string.IsNullOrEmpty(name))
                    {
                        var record = new BlockTableRecord();
                        record.Name = name;
                        tbl.UpgradeOpen();
                        retId = tbl.Add(record);
                        tr.AddNewlyCreatedDBObject(record, true);
                        tr.Commit();
                    }
                }
            }
            return retId;
        }

        /// <summary>
        /// 属性参照を作成、属性が含まれていない場合はなし
        /// </summary>
        /// <param name="blkRef"></param>
        /// <returns></returns>
        public static List<ObjectId> MakeAttributeReference(this BlockReference blkRef)
        {
            List<ObjectId> retIds = new List<ObjectId>();
            // Returns an empty list for a null reference, one with no database, or one whose
            // definition id is invalid.
            if (blkRef == null || blkRef.Database == null || !blkRef.BlockTableRecord.IsValid)
            {
                return retIds;
            }
            using (var tr = blkRef.Database.TransactionManager.StartTransaction())
            {
                BlockTableRecord rec = (BlockTableRecord)tr.GetObject(blkRef.BlockTableRecord, OpenMode.ForRead);
                foreach (ObjectId infoId in rec)
                {
                    if (infoId.IsObjectClass(typeof(AttributeDefinition)))
                    {
                        // The reference is upgraded only once an attribute definition is found, so
                        // blocks without attributes are left read-only.
                        if (!blkRef.IsWriteEnabled)
                        {
                            blkRef.UpgradeOpen();
                        }
                        AttributeDefinition attrDef = (AttributeDefinition)tr.GetObject(infoId, OpenMode.ForRead);
                        AttributeReference attrRef = new AttributeReference();
                        // Each reference takes its settings from the definition, placed by the
                        // reference's block transform. Every call appends a new set and does not
                        // check for references already present.
                        attrRef.SetAttributeFromBlock(attrDef, blkRef.BlockTransform);
                        retIds.Add(blkRef.AttributeCollection.AppendAttribute(attrRef));
                        tr.AddNewlyCreatedDBObject(attrRef, true);
                    }
                }
                // Commits this nested transaction. The new references still depend on any outer
                // transaction committing.
                tr.Commit();
            }
            return retIds;
        }

        public static List<ObjectId> MakeAttributeReference(ObjectId idBlkRef)
        {
            List<ObjectId> retIds = new List<ObjectId>();
            if (!idBlkRef.IsValid || idBlkRef.Database == null)
            {
                return retIds;
            }
            using (var tr = idBlkRef.Database.TransactionManager.StartTransaction())
            {
                // Opens the reference for write in this transaction, then has the overload above
                // add its attributes in a nested transaction before this one commits.
                var blkRec = (BlockReference)tr.GetObject(idBlkRef, OpenMode.ForWrite);
                retIds.AddRange(MakeAttributeReference(blkRec));
                tr.Commit();
            }
            return retIds;
        }

        public static void SaveAs(this Database db, string path, bool saveThumbnailImage = true)
        {
            if (db == null || string.IsNullOrEmpty(path))
            {
                return;
            }
            // uncBパスで保存すると再描写が走り落ちる
            var ver = db.LastSavedAsVersion;
            // A LastSavedAsVersion of MC0To0 is replaced by AC1032 before saving, and any other
            // version is kept.
            if (ver == DwgVersion.MC0To0)
            {
                ver = DwgVersion.AC1032;
            }
            using (new RedrawDisabler())
            {
                db.SaveAs(path, ver, saveThumbnailImage);
            }
        }

        /// <summary>
        /// Saves to the database's current file inside a RedrawDisabler scope. A null database is
        /// ignored.
        /// </summary>
        public static void SaveWithoutUpdateWindow(this Database db)
        {
            if (db == null)
            {
                return;
            }
            // uncBパスで保存すると再描写が走り落ちる
            using (new RedrawDisabler())
            {
                db.Save();
            }
        }
    }
}
