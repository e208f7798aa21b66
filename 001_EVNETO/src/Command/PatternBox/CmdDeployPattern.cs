/*
 * Lets the user pick a pattern box, drag its drawing as a temporary block at the cursor, and copy
 * that drawing's model space into the current drawing at the picked point. OnCommand runs Init,
 * the selection dialog and the file check, then calls CreateJigBlock and CopyFromPatternFile
 * inside one transaction that is committed only when CopyFromPatternFile returns true.
 * CreateJigBlock stores the id of the temporary anonymous block definition in _blockTableRecordId,
 * and the finally block of OnCommand uses that id to erase the definition after Exit.
 * CopyFromPatternFile reads the pattern file again, clones its model-space objects, moves them by
 * the offset of the picked point from the origin, and hands them to CreatePatternGroup, which
 * wraps them in an anonymous group tagged with the pattern name.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using EVNETO.Common.Utility;
using EVNETO.Common.Interaction;

using Point3d = Valrolio.Quavirel.Geometry.Point3d;
using Matrix3d = Valrolio.Quavirel.Geometry.Matrix3d;
using Vector3d = Valrolio.Quavirel.Geometry.Vector3d;

using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Command.PatternBox
{
    internal class CmdDeployPattern : EVNETO.Common.BaseCommand
    {
        /// <summary>
        /// Id of the anonymous block definition made by CreateJigBlock. A default ObjectId is not
        /// valid, so the cleanup in OnCommand skips the erase when no block was created.
        /// </summary>
        protected Valrolio.Quavirel.DatabaseServices.ObjectId _blockTableRecordId;

        /// <summary>
        /// Warning text for a missing pattern file. The {0} placeholder is filled with the full
        /// file path.
        /// </summary>
        protected static readonly string MB_MESSAGE_01 = "{0}が見つかりません。";

        /// <summary>
        /// パターンボックス配置からの<br/>
        /// パターン配置
        /// </summary>
        [Valrolio.Quavirel.Runtime.CommandMethod("IJE", "DeployPattern", Valrolio.Quavirel.Runtime.CommandFlags.NoPaperSpace)]
        public override void OnCommand()
        {
            Valrolio.Quavirel.ApplicationServices.Document acDoc = Application.DocumentManager.MdiActiveDocument;

            try
            {
                // Returning here still runs the finally block, so Exit and the temporary block
                // cleanup happen on every exit path.
                if (!Init())
                {
                    return;
                }

                // パターンボックスの選択
                FormInsertPatternBox dlg = new FormInsertPatternBox();
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }

                // パターンファイルの作成
                string patternFile = CmdPatternBox.GetPatternFile(dlg.SelectedPatternBox);
                // The file is checked before any database work, so a missing file only produces
                // the warning and creates no temporary block.
                if (!File.Exists(patternFile))
                {
                    EVNETO.Common.Interaction.Message.Warning(string.Format(MB_MESSAGE_01, patternFile));
                    return;
                }

                using (Valrolio.Quavirel.DatabaseServices.Transaction dstTran = acDoc.TransactionManager.StartTransaction())
                {

                    // The reference sits at the origin of the inserted definition, so the jig
                    // shows the pattern offset by the cursor position, which matches the
                    // displacement applied later in CopyFromPatternFile.
                    Valrolio.Quavirel.DatabaseServices.BlockReference blkRef = CreateJigBlock(acDoc, patternFile);
                    blkRef.LayerId = acDoc.Database.LayerZero;

                    var insertPos = new Point3d();
                    // A null result means no point was picked. Returning inside the using block
                    // leaves the transaction uncommitted.
                    var ret = BlockAttribJig.SelectPoint(dstTran, acDoc.Editor, blkRef);
                    if (ret == null)
                        return;
                    insertPos = (Point3d)ret;
                    
                    // Commit depends on whether a valid group id came back from
                    // CreatePatternGroup, so a failed grouping leaves the transaction uncommitted.
                    if (CopyFromPatternFile(dstTran, insertPos, patternFile))
                    {
                        dstTran.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and shown to the user with its message, and it is not
                // rethrown.
                EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.Fatal("パターンボックス", ex);
                EVNETO.Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "パターンボックス", ex.Message);
            }
            finally
            {
                Exit();
                // おまじない
                if (_blockTableRecordId.IsValid && !_blockTableRecordId.IsErased)
                {
                    // 一時ブロック削除
                    using (Valrolio.Quavirel.DatabaseServices.Transaction tr = acDoc.TransactionManager.StartTransaction())
                    {
                        // The record is opened for read and then upgraded before Erase, and the
                        // erase is committed in its own transaction.
                        var btr = tr.GetObject(_blockTableRecordId, Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead) as Valrolio.Quavirel.DatabaseServices.BlockTableRecord;
                        if (btr != null)
                        {
                            btr.UpgradeOpen();
                            btr.Erase();
                        }
                        tr.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// The caller owns the returned database and must dispose it; both callers do this in a
        /// finally block. A failing ReadDwgFile throws and reaches the catch in OnCommand.
        /// </summary>
        protected Valrolio.Quavirel.DatabaseServices.Database CreateDatabase(string dwgPath)
        {
            Valrolio.Quavirel.DatabaseServices.Database db = new Valrolio.Quavirel.DatabaseServices.Database(false, true);
            if (db == null)
                return null;

            db.ReadDwgFile(dwgPath, Valrolio.Quavirel.DatabaseServices.FileOpenMode.OpenForReadAndAllShare, true, "");

            return db;
        }

        /// <summary>
        /// Inserts the whole pattern drawing into the current database as a new anonymous ("*U")
        /// block definition and remembers its id for the later cleanup. The source database is
        /// disposed whether Insert succeeds or throws.
        /// </summary>
        protected Valrolio.Quavirel.DatabaseServices.BlockReference CreateJigBlock(Valrolio.Quavirel.ApplicationServices.Document acDoc, string dwgPath)
        {
            Valrolio.Quavirel.DatabaseServices.Database db = CreateDatabase(dwgPath);
            if (db == null)
                return null;

            try
            {
                _blockTableRecordId = acDoc.Database.Insert("*U", db, true);
            }
            finally
            {
                db.Dispose();
            }
            if (!_blockTableRecordId.IsValid)
                return null;

            return new Valrolio.Quavirel.DatabaseServices.BlockReference(Point3d.Origin, _blockTableRecordId);
        }

        /// <summary>
        /// Returns true only when a valid group was created. Every early return still disposes
        /// srcDb through the outer finally.
        /// </summary>
        protected bool CopyFromPatternFile(Valrolio.Quavirel.DatabaseServices.Transaction dstTran, Point3d insertPos, string patternFile)
        {
            Valrolio.Quavirel.DatabaseServices.Database dstDb = Application.DocumentManager.MdiActiveDocument.Database;

            Valrolio.Quavirel.DatabaseServices.Database srcDb = CreateDatabase(patternFile);
            try
            {

            Valrolio.Quavirel.DatabaseServices.ObjectIdCollection orgObjIds = new Valrolio.Quavirel.DatabaseServices.ObjectIdCollection();
            Valrolio.Quavirel.DatabaseServices.IdMapping idMap = new Valrolio.Quavirel.DatabaseServices.IdMapping();

            using (Valrolio.Quavirel.DatabaseServices.Transaction srcTran = srcDb.TransactionManager.StartTransaction())
            {
                // コピー元のシンボルをTIDコレクションに保存
                var srcBt = srcTran.GetObject(srcDb.BlockTableId, Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead) as Valrolio.Quavirel.DatabaseServices.BlockTable;
                if (srcBt == null)
                    return false;

                var srcBtr = srcTran.GetObject(srcBt[Valrolio.Quavirel.DatabaseServices.BlockTableRecord.ModelSpace], Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead) as Valrolio.Quavirel.DatabaseServices.BlockTableRecord;
                if (srcBtr == null)
                    return false;

                foreach (Valrolio.Quavirel.DatabaseServices.ObjectId id in srcBtr)
                {
                    orgObjIds.Add(id);
                }

                // Every model-space object id is cloned into the current model space. With
                // DuplicateRecordCloning.Ignore, symbol records that already exist in the
                // destination are kept and not overwritten, and idMap records each source id
                // against its clone.
                srcDb.WblockCloneObjects(orgObjIds,
                    Valrolio.Quavirel.DatabaseServices.SymbolUtilityServices.GetBlockModelSpaceId(dstDb),
                    idMap, Valrolio.Quavirel.DatabaseServices.DuplicateRecordCloning.Ignore, false);
            }

            // For example, a picked point of (100,50,0) gives a displacement of (100,50,0), so a
            // pattern entity at (10,0,0) ends at (110,50,0).
            Matrix3d mtxTranslate = Matrix3d.Displacement(insertPos - Point3d.Origin);

            // カレントDBで　TIDコレクションを取得して　座標移動
            Valrolio.Quavirel.DatabaseServices.ObjectIdCollection objIds = new Valrolio.Quavirel.DatabaseServices.ObjectIdCollection();
            foreach (Valrolio.Quavirel.DatabaseServices.ObjectId id in orgObjIds)
            {
                // The IdPair's Value is the id of the clone in the current drawing. Only clones
                // that are entities are moved and collected for the group.
                var orgId = idMap.Lookup(id);
                var ent = dstTran.GetObject(orgId.Value, Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead) as Valrolio.Quavirel.DatabaseServices.Entity;
                if (ent != null)
                {
                    ent.UpgradeOpen();
                    ent.TransformBy(mtxTranslate);
                    objIds.Add(orgId.Value);
                }
            }
            // All original ids and the mapping are passed here, not just the entities collected in
            // objIds.
            CmdPatternBox.UpdateSegmentXData(dstTran, orgObjIds, idMap);

            // For example, a pattern file "Motor1.dwg" gives the group name "Motor1".
            var groupName = System.IO.Path.GetFileNameWithoutExtension(patternFile);

            Valrolio.Quavirel.DatabaseServices.ObjectId gid = CreatePatternGroup(dstTran, dstDb, groupName, objIds, false);
            if (gid.IsValid)
                return true;

            return false;
            }
            finally
            {
                srcDb.Dispose();
            }
        }

        /// <summary>
        /// Returns the default, invalid ObjectId when the group dictionary cannot be opened, and
        /// CopyFromPatternFile then returns false. The dictionary is opened with
        /// forceOpenOnLockedLayers set to true.
        /// </summary>
        internal static Valrolio.Quavirel.DatabaseServices.ObjectId CreatePatternGroup(Valrolio.Quavirel.DatabaseServices.Transaction dstTran, Valrolio.Quavirel.DatabaseServices.Database db, string patternName, Valrolio.Quavirel.DatabaseServices.ObjectIdCollection objIds, bool selectable = false)
        {
            Valrolio.Quavirel.DatabaseServices.ObjectId groupId = new Valrolio.Quavirel.DatabaseServices.ObjectId();

            Valrolio.Quavirel.DatabaseServices.DBDictionary groupDict = dstTran.GetObject(db.GroupDictionaryId, Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead, false, true) as Valrolio.Quavirel.DatabaseServices.DBDictionary;
            if (groupDict != null)
            {
                groupDict.UpgradeOpen();

                var group = new Valrolio.Quavirel.DatabaseServices.Group();
                group.Selectable = selectable;
                // The key "*" asks the dictionary for an anonymous name, so repeated placements of
                // the same pattern each get their own group.
                groupId = groupDict.SetAt("*", group);

                // The new group is added to the transaction before any entities are appended to
                // it.
                dstTran.AddNewlyCreatedDBObject(group, true);

                for (var i = 0; i < objIds.Count; i++)
                {
                    group.Append(objIds[i]); 
                }

                // XDATAを追加
                group.SetXData(CmdPatternBox.CreateGroupXData(patternName));
            }

            return groupId;
        }

    }
}
