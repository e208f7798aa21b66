/*
 * Loads form drawings and turns them into report blocks. The form's dictionary can be read from a
 * side database without opening the drawing in the editor. InsertFormDwg inserts the form as a
 * block, explodes it and sorts each resulting entity into an InsertFormDwgData. Entities go to a
 * title list or a separately handled clone list, attribute definitions go to table or single lists
 * depending on their tag, and the clone-side polylines set the frame extent. The id lists then
 * feed CopyTitleEntity and CopyDataEntity, which clone entities into a block definition from
 * GetCreateBlockRecord. InsertReportBlock places that definition in model space with attribute
 * references, and EraseExplodeObject removes the exploded originals.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Windows;
using EVNETO.Common.Page;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Attribute;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using EVNETO.Common.Utility;
using quavirel = Valrolio.Quavirel;
using System.IO;
using Exception = System.Exception;


namespace EVNETO.Report
{
    // cProjectTree.vbからコードを移植

    public class InsertFormDwgData
    {
        public string BlockName = "";                   //!< ブロック名
        /// <summary>
        /// Attribute definitions whose tag ends in "_" plus digits, one per table cell.
        /// </summary>
        public List<AttributeField> AryAtter = new List<AttributeField>();         //!< 属性配列（テーブル形式）
        /// <summary>
        /// Attribute definitions without such a numeric suffix, filled once per form.
        /// </summary>
        public List<AttributeField> ArySingleAttr = new List<AttributeField>();    //!< 属性配列（個別形式）
        public SheetAttribute.Category Category;        //!< 図面種類
        public SheetAttribute.Direction Direction;      //!< 図面方向
        /// <summary>
        /// Union of the clone-side polyline extents; stays null when no such polyline was found.
        /// </summary>
        public Extents3d? Extent = null;                        //!< 図枠範囲枠取得
        public ObjectIdCollection AryCloneId = new ObjectIdCollection();         //!< 個別処理対象の図面構成図形
        public ObjectIdCollection AryTitleId = new ObjectIdCollection();         //!< 通常処理対象の図面構成図形

        /// <summary>
        /// 図枠範囲の高さを取得
        /// </summary>
        public double GetExtentHeight()
        {
            // With no frame polyline the height is 0, so callers stepping by this height get no
            // offset.
            if (Extent == null) return 0.0;

            return Extent.Value.MaxPoint.Y - Extent.Value.MinPoint.Y;
        }

        /// <summary>
        /// 特殊処理オブジェクトの削除
        /// </summary>
        public void EraseExplodeObject(Transaction tr)
        {
            // Both lists hold ids of entities added by InsertFormDwg, which stay in the target
            // drawing until erased here; the transaction must allow write access.
            foreach (ObjectId id in AryTitleId)
            {
                DBObject obj = tr.GetObject(id, OpenMode.ForWrite);
                obj.Erase();
            }

            foreach (ObjectId id in AryCloneId)
            {
                DBObject obj = tr.GetObject(id, OpenMode.ForWrite);
                obj.Erase();
            }
        }
    }

    /// <summary>
    /// フォーム図面の出力処理
    /// </summary>
    public static class DwgOutput
    {
        /// <summary>
        /// Matches tags like "NAME_3" or "A_B_12", but not "NAME" or "_3", since at least one
        /// character must precede the underscore.
        /// </summary>
        static readonly Regex regexTableAttribute = new Regex(".+_[0-9]+$");

        /// <summary>
        /// フォーム図面定義取得処理
        /// </summary>
        /// <param name="dwgPath">フォーム図面ファイル名</param>
        /// <returns>フォーム図面定義格納クラスのインスタンス</returns>
        public static ReportFormInfo GetFormDictionaryInfo(string dwgPath)
        {
            ReportFormInfo rep = null;
            // The drawing is read into a separate database with read sharing, so it is never
            // opened as an editor document.
            using (CadDatabase db = new CadDatabase(false))
            {
                db.ReadDwgFile(dwgPath, FileShare.Read, true, "");
                using (Transaction tr = db.StartTransaction())
                {
                    try
                    {
                        rep = DwgDictionaryUtils.LoadReportFormDictionary(db.Database);
                        tr.Commit();
                    }
                    catch (Exception exp)
                    {
                        // The transaction is aborted before the exception is rethrown, so nothing
                        // partial is committed; the database is still disposed by the using block.
                        tr.Abort();
                        throw;
                    }
                }
            }

            return rep;
        }

        /// <summary>
        /// フォーム図面の挿入処理
        /// </summary>
        public static bool InsertFormDwg(Transaction tr, Database db, string dwgPath, Matrix3d coordinate, ref InsertFormDwgData data)
        {
            // An open editor document for the same path is refused with ArgumentException before
            // anything is inserted.
            if (DwgInfoUtils.GetDocument(dwgPath) != null)
                throw new ArgumentException(string.Format("フォームDWGを閉じて下さい。図面名:{0}", dwgPath), "dwgPath");

            // Callback passed to CreateSymbolFromDwg: multiline attribute definitions are switched
            // to single-line ones.
            Action<BlockReference, ObjectId> setSelect = (br, id) =>
            {
                if (DwgInfoUtils.IsObjectClass(id, typeof(AttributeDefinition)))
                {
                    var ad = tr.GetObject(id, OpenMode.ForWrite) as AttributeDefinition;
                    if (ad.IsMTextAttributeDefinition)
                        ad.IsMTextAttributeDefinition = false;
                }
            };

            ObjectId blkId = DwgInfoUtils.CreateSymbolFromDwg(tr, db, coordinate, dwgPath, setSelect, true);

            ObjectId btrId = ObjectId.Null;
            // If the created object is not a BlockReference, nothing is exploded, and the result
            // depends only on what data already holds.
            BlockReference blkref = tr.GetObject(blkId, OpenMode.ForWrite) as BlockReference;
            if (blkref != null)
            {
                btrId = blkref.BlockTableRecord;
                data.BlockName = blkref.Name;

                using (var collection = new DBObjectCollection())
                {
                    // Explode puts copies into the collection, so the reference itself is erased
                    // and disposed once its pieces are taken.
                    blkref.Explode(collection);
                    blkref.Erase();

                    blkref.Dispose();

                    if (collection.Count <= 0)
                    {
                        SystemManager.Instance.LOGGER.FatalFormat("取り込むエンティティがない。[{0}]", dwgPath);
                        return false;
                    }

                    // Each exploded piece must be added to the database before SortingEntity,
                    // which reads it back by id; the in-memory entity is then disposed.
                    foreach (Entity ent in collection)
                    {
                        var id = DwgInfoUtils.AddDatabaseEntity(tr, db, ent);

                        SortingEntity(tr, db, id, ref data);

                        ent.Dispose();
                    }
                }
            }

            // Data is passed by ref and only appended to, so the check also counts ids left from
            // earlier calls.
            if (data.AryTitleId.Count <= 0 && data.AryCloneId.Count <= 0)
            {
                SystemManager.Instance.LOGGER.FatalFormat("コピー対象のエンティティがない。[{0}]", dwgPath);
                return false;
            }


            return true;
        }

        /// <summary>
        /// 図面図形、個別処理対象、属性定義を取得
        /// </summary>
        public static void SortingEntity(Transaction tr, Database db, ObjectId id, ref InsertFormDwgData data)
        {
            Entity ed = tr.GetObject(id, OpenMode.ForRead) as Entity;

            ReportCloneSymbol clone = new ReportCloneSymbol(id); // 個別属性付与処理チェック用クラス
            // Only objects that pass the AppLoad check go down the clone path; all others become
            // plain title entities.
            if (clone.AppLoad(tr, db))
            {
                // 個別処理対象
                SystemManager.Instance.LOGGER.DebugFormat("SortingEntity : AppLoad=true : {0}", ed.GetRXClass().Name);

                // 個別処理対象
                AttributeDefinition attDef = ed as AttributeDefinition;
                if (attDef != null)
                {
                    // A numeric suffix routes the definition to the table list, and any other tag
                    // goes to the single list.
                    Match tableAttribute = regexTableAttribute.Match(attDef.Tag);
                    if (tableAttribute.Success)
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("AttributeDefinition : tag={0}", attDef.Tag);
                        data.AryAtter.Add(new AttributeField(attDef));
                    }
                    else
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("AttributeDefinition（個別挿入） : tag={0}", attDef.Tag);
                        data.ArySingleAttr.Add(new AttributeField(attDef));
                    }

                    // Erased attribute definitions are kept only as AttributeField copies and are
                    // not put in either id list.
                    attDef.Erase();

                    return;
                }

                Polyline poly = ed as Polyline;
                if (poly != null)
                {
                    // The first polyline sets the extent and later ones widen it, so Extent ends
                    // up as the union of all clone-side polylines.
                    if (!data.Extent.HasValue)
                    {
                        data.Extent = poly.GeometricExtents;
                    }
                    else
                    {
                        Extents3d ext = poly.GeometricExtents;
                        ext.AddExtents(data.Extent.Value);
                        data.Extent = ext;
                    }
                }


                // Clone-path polylines are recorded in the clone list as well as in the extent.
                data.AryCloneId.Add(id);
            }
            else
            {
                // 通常処理対象
                SystemManager.Instance.LOGGER.DebugFormat("SortingEntity : AppLoad=false : {0}", ed.GetRXClass().Name);

                data.AryTitleId.Add(id);
            }
        }

        /// <summary>
        /// 指定名に連番を付加した、未使用のブロック名でブロック定義を追加
        /// </summary>
        public static ObjectId GetCreateBlockRecord(Transaction tr, Database db, string name)
        {
            var newName = "";

            var bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            // Numbering starts at 1, so the bare name is never used. Example: with FORM_1 present,
            // "FORM" becomes FORM_2.
            int count = 1;
            do
            {
                newName = String.Format("{0}_{1}", name, count);
                count++;
            } while (bt.Has(newName));

            // The table is opened for write only to add the record, then downgraded again.
            bt.UpgradeOpen();

            using (var btr = new BlockTableRecord())
            {
                btr.Name = newName;
                bt.Add(btr);
                tr.AddNewlyCreatedDBObject(btr, true);

                bt.DowngradeOpen();
            }

            // The new record is looked up by name, so the returned id is the one just registered
            // in the table.
            return bt[newName];
        }

        /// <summary>
        /// 図面枠の図形コピー
        /// </summary>
        public static bool CopyTitleEntity(Transaction tr, BlockTableRecord btr, ObjectIdCollection aryTitle)
        {
            foreach (ObjectId id in aryTitle)
            {
                Entity ed = tr.GetObject(id, OpenMode.ForRead) as Entity;
                // Clones keep their original position; only CopyDataEntity applies an offset.
                using (var edClone = ed.Clone() as Entity)
                {
                    btr.AppendEntity(edClone);
                    tr.AddNewlyCreatedDBObject(edClone, true);
                }
            }

            return true;
        }

        /// <summary>
        /// 個別処理対象オブジェクトのコピー
        /// </summary>
        public static bool CopyDataEntity(Transaction tr, BlockTableRecord btr, ObjectIdCollection aryData, Vector3d vectMove)
        {
            foreach (ObjectId id in aryData)
            {
                Entity ed = tr.GetObject(id, OpenMode.ForRead) as Entity;
                // Objects that are not entities are skipped silently.
                if (ed != null)
                {
                    using (var edClone = ed.Clone() as Entity)
                    {
                        // Each clone is shifted by vectMove, so one clone list can be stamped at
                        // several offsets, such as one per table row.
                        edClone.TransformBy(Matrix3d.Displacement(vectMove));
                        // ブロック定義のトランザクション追加
                        btr.AppendEntity(edClone);
                        tr.AddNewlyCreatedDBObject(edClone, true);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// 図面ブロックの挿入
        /// </summary>
        public static ObjectId InsertReportBlock(Transaction tr, Database db, string blockName, Matrix3d coordinate, Point3d position)
        {
            // An empty name or an unknown block returns ObjectId.Null after logging, and nothing
            // is inserted.
            if (String.IsNullOrEmpty(blockName))
            {
                SystemManager.Instance.LOGGER.Error("ブロック名が設定されていない。");
                return ObjectId.Null;
            }

            var bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            if (!bt.Has(blockName))
            {
                SystemManager.Instance.LOGGER.ErrorFormat("ブロック名が存在しない。ブロック名=[{0}]", blockName);
                return ObjectId.Null;
            }

            ObjectId retId = ObjectId.Null;

            var ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
            using (BlockReference bref = new BlockReference(position, bt[blockName]))
            {
                // The coordinate matrix is applied after placement at position, so position is
                // given in the form's own coordinates.
                bref.TransformBy(coordinate);
                // Attributes are attached only after the reference has been added to model space
                // and registered with the transaction.
                retId = ms.AppendEntity(bref);
                tr.AddNewlyCreatedDBObject(bref, true);

                var btr = tr.GetObject(bt[blockName], OpenMode.ForRead) as BlockTableRecord;

                foreach (ObjectId id in btr)
                {
                    // Each attribute definition in the block becomes an attribute reference,
                    // placed with the reference's block transform and carrying the definition's
                    // tag, text and visibility, unlocked so it can be moved.
                    if (DwgInfoUtils.IsObjectClass(id, typeof(AttributeDefinition)))
                    {
                        AttributeDefinition attDef = tr.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
                        using (var attRef = new AttributeReference())
                        {
                            attRef.SetAttributeFromBlock(attDef, bref.BlockTransform);
                            attRef.LockPositionInBlock = false;
                            attRef.Invisible = attDef.Invisible;
                            attRef.Tag = attDef.Tag;
                            attRef.TextString = attDef.TextString;

                            var retRef = bref.AttributeCollection.AppendAttribute(attRef);
                            tr.AddNewlyCreatedDBObject(attRef, true);

                        }
                    }
                }
            }


            return retId;
        }
    }
}
