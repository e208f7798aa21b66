/*
 * Debug hooks for insert and wblock copying that carry pattern box groups from one database to
 * another. DebugFunc2 attaches the handlers to the active database. Before an insert,
 * Db_BeginInsert adds a hidden base point to each source group that has an IJEPTN record. Once the
 * object id mapping is available, CopyPatternBox rebuilds each copied group in the destination
 * with its pattern box name, id and base point. Group data is read in two forms: XData under the
 * pattern box application name, or the older IJEPTN extension dictionary record together with the
 * group name prefix.
 */
using System;
using System.Linq;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.Utility;
using EVNETO.Command.PatternBox;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.DebugFunc
{
	public class CmdDebug
	{
		/// <summary>
		/// Walks every group in the active drawing and fetches its XData under the pattern box
		/// application name; the transaction is never committed, so the drawing is not changed.
		/// </summary>
		public void DebugFunc()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				DBDictionary groupDict = tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;

				foreach (DBDictionaryEntry entry in groupDict)
				{
					Group group = (Group)tr.GetObject(entry.Value, OpenMode.ForRead);
					string groupName = group.Name;

					ResultBuffer rbJPNPATTERNBOX = XDataUtility.GetXData(group, Command.PatternBox.SpecHolderMarkManager.APP_PATTERNBOX);
				}
			}

		}

		public void DebugFunc2()
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Database db = doc.Database;
			// Each handler is removed before it is added, so calling DebugFunc2 again on the same
			// database does not register it twice; removing one that is not attached has no
			// effect.
			db.BeginInsert -= Db_BeginInsert;
			db.InsertMappingAvailable -= Db_InsertMappingAvailable;
			db.WblockMappingAvailable -= Db_WblockMappingAvailable;
			db.BeginWblockObjects -= Db_BeginWblockObjects;
            db.BeginWblockBlock -= Db_BeginWblockBlock;
			db.WblockEnded -= Db_WblockEnded;
			db.InsertEnded -= Db_InsertEnded;
			db.BeginWblockSelectedObjects -= Db_BeginWblockSelectedObjects;
			
            db.BeginInsert += Db_BeginInsert;
			db.InsertMappingAvailable += Db_InsertMappingAvailable;
			db.WblockMappingAvailable += Db_WblockMappingAvailable;
			db.BeginWblockObjects += Db_BeginWblockObjects;
            db.BeginWblockBlock += Db_BeginWblockBlock;
			db.WblockEnded += Db_WblockEnded;
			db.InsertEnded += Db_InsertEnded;
			db.BeginWblockSelectedObjects += Db_BeginWblockSelectedObjects;
		}

        /// <summary>
        /// databaseのinsertが開始された際に実行されるevent
        /// https://help.zwsoft.cn/_CAXAA_ZH/WebHelp/GUID-2EF4BF7E-66D8-46AB-89B3-A2202E406ADA.htm
        /// </summary>
        private void Db_BeginInsert(object sender, BeginInsertEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            string cmd = doc.CommandInProgress;
            if (string.IsNullOrEmpty(cmd)) return;  // SAVAS時に動作しないように

            // e.From is the drawing being inserted; the hidden points are written into it, in its
            // own transaction, before the insert goes on.
            Database dbFrom = e.From;

            using (Transaction trFrom = dbFrom.TransactionManager.StartTransaction())
            {
                DBDictionary groupDict = trFrom.GetObject(dbFrom.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry entry in groupDict)
                {
                    Group group = (Group)trFrom.GetObject(entry.Value, OpenMode.ForRead, false, true);
                    if (!group.ExtensionDictionary.IsValid) continue;
                    DBDictionary groupExtDict = trFrom.GetObject(group.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                    if (groupExtDict == null) continue;
                    if(!groupExtDict.Contains("IJEPTN")) continue;

                    Point3d? orgPnt = null;

                    // The record holds name, box id and point in that order, as CopyPatternBox
                    // writes it, so index 2 is the base point; a record with no data leaves orgPnt
                    // null and the group gets no point.
                    Xrecord x = trFrom.GetObject(groupExtDict.GetAt("IJEPTN"), OpenMode.ForRead) as Xrecord;
                    ResultBuffer rbPt = x.Data;
                    if (rbPt != null)
                    {
                        var tvPt = rbPt.AsArray();
                        orgPnt = (Point3d)tvPt[2].Value;
                    }

                    ObjectId newOwnerId = ObjectId.Null;
                    if (orgPnt != null && group.GetAllEntityIds().Length > 0)
                    {
                        // The point goes into the same block table record as the group's first
                        // member. Groups with no members are left out.
                        ObjectId idFromEnt1st = group.GetAllEntityIds().First();
                        Entity entFrom1st = trFrom.GetObject(idFromEnt1st, OpenMode.ForRead) as Entity;
                        newOwnerId = entFrom1st.OwnerId;
                    }

                    // Stays Null, so the group is skipped, unless a point was read and the group
                    // has at least one member.
                    if (newOwnerId.IsValid)
                    {
                        BlockTableRecord btrTo = trFrom.GetObject(newOwnerId, OpenMode.ForWrite) as BlockTableRecord;
                        // The new point is invisible and on the mark layer, and it gets base point
                        // XData; a DBPoint member with APP_BASEPOINT XData is what CopyPatternBox
                        // reads as the base point in the new format.
                        DBPoint dbpt = new DBPoint(orgPnt.Value);
                        dbpt.Layer = SpecHolderMarkManager.LAYER;
                        dbpt.Visible = false;
                        btrTo.AppendEntity(dbpt);
                        trFrom.AddNewlyCreatedDBObject(dbpt, true);
                        XDataUtility.SetXData(dbpt, CmdPatternBox.CreateBasePointXData(dbpt.Position));

                        int numAll = group.NumEntities;
                        // The group was opened for read, so it is upgraded before the point is
                        // appended; the source changes only when trFrom commits.
                        group.UpgradeOpen();
                        group.Append(dbpt.ObjectId);
                        int numNew = group.NumEntities;
                    }
                }
                trFrom.Commit();
            }
        }

		private void Db_BeginWblockSelectedObjects(object sender, BeginWblockSelectedObjectsEventArgs e)
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;

			PromptSelectionResult result = ed.SelectImplied();
			if (result.Status == PromptStatus.OK)
			{
				ObjectId[] ids = result.Value.GetObjectIds();
			}

			string cmd = doc.CommandInProgress;
			if (string.IsNullOrEmpty(cmd)) return;  // SAVAS時に動作しないように

		}

		private void Db_InsertEnded(object sender, EventArgs e)
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;

			string cmd = doc.CommandInProgress;
			if (string.IsNullOrEmpty(cmd)) return;  // SAVAS時に動作しないように
		}

        /// <summary>
        /// The InsertMappingAvailable event fires during an insert after cloning objects to the modelspace of the current database, but prior to actually bringing graphical content from the source drawing. 
        /// This event provides an ObjectId mapping between objects in the source and destination databases to be used when consulting the drawing being inserted.
        /// </summary>
        private void Db_InsertMappingAvailable(object sender, IdMappingEventArgs e)
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;

			string cmd = doc.CommandInProgress;
			if (string.IsNullOrEmpty(cmd)) return;  // SAVAS時に動作しないように
			// The mapping pairs each cloned source id with its destination id, which
			// CopyPatternBox needs in order to find where each group member went.
			CopyPatternBox(e.IdMapping);
		}

		private void Db_WblockMappingAvailable(object sender, IdMappingEventArgs e)
		{
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;

			string cmd = doc.CommandInProgress;
			if (string.IsNullOrEmpty(cmd)) return;  // SAVAS時に動作しないように

			// Wblock copies go through the same group rebuild as inserts.
			CopyPatternBox(e.IdMapping);
		}

        /// <summary>
        /// Rebuilds pattern box groups in the destination of idMap. For each source group with at
        /// least one copied member, it reads the box name, id and base point, and skips the group
        /// if the id or the point is missing. It then either tags the copied group or creates a new
        /// one. Each group gets its own destination transaction, committed inside the source
        /// transaction, which itself commits after the loop.
        /// </summary>
        private void CopyPatternBox(IdMapping idMap)
        {
            Database dbFrom = idMap.OriginalDatabase;
            Database dbTo = idMap.DestinationDatabase;

            using (Transaction trFrom = dbFrom.TransactionManager.StartTransaction())
            {
                DBDictionary groupDict = trFrom.GetObject(dbFrom.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry entry in groupDict)
                {
                    Group group = (Group)trFrom.GetObject(entry.Value, OpenMode.ForRead, false, true);
                    ObjectIdCollection toIds = new ObjectIdCollection();
                    foreach (ObjectId id in group.GetAllEntityIds())
                    {
                        // インサートなので、除外
                        if (!idMap.Contains(id)) continue;              // IdMap[0] is ObjectId.Null, Delete Object
                        toIds.Add((ObjectId)idMap[id].Value);
                    }
                    // toIds holds the destination ids of the copied members; when the group itself
                    // was not cloned, the new group gets only these, so 3 members with 1 copied
                    // gives a group of 1.
                    if (toIds.Count == 0) continue;

                    ResultBuffer rbJPNPATTERNBOX = XDataUtility.GetXData(group, SpecHolderMarkManager.APP_PATTERNBOX);  // New XData Format
                    long boxId = -1;
                    Point3d? orgPnt = null;
                    string patBoxName = null;
                    if (rbJPNPATTERNBOX == null)  // Old XData Format
                    {
                        // 旧コマンドPSPTNCNVで登録したもの
                        // 登録した248ポタンコマンドが引き継がれていない場合は抽出不可能
                        // #で始まら無くても、IJEPTN(+NAME)拡張辞書が登録されており、オブジェクト名が「IJEPTN:」で始まるものはパターン箱要素である
                        if (group.Name.StartsWith("IJEPTN:"))
                        {
                            // The text after the prefix, for example "ABC" from "IJEPTN:ABC", is
                            // used to look up the box id; an IJEPTN record, if present, then
                            // overrides the name, the id and the point.
                            patBoxName = group.Name.Substring("IJEPTN:".Length);
                            group.UpgradeOpen();
                            boxId = Common.IJEApp.ExtendApplication.SpecHolderManager.GetPatternBoxId(patBoxName);

                            DBDictionary groupExtDict = group.ExtensionDictionary.IsValid ? trFrom.GetObject(group.ExtensionDictionary, OpenMode.ForRead) as DBDictionary : null;
                            if (groupExtDict != null)
                            {
                                if (groupExtDict.Contains("IJEPTN"))
                                {
                                    Xrecord x = trFrom.GetObject(groupExtDict.GetAt("IJEPTN"), OpenMode.ForRead) as Xrecord;
                                    ResultBuffer rbPt = x.Data;
                                    if (rbPt != null)
                                    {
                                        var tvPt = rbPt.AsArray();
                                        patBoxName = Convert.ToString(tvPt[0].Value);
                                        // Old records store the id as a 32-bit integer, which is
                                        // widened into the long boxId.
                                        boxId = Convert.ToInt32(tvPt[1].Value);
                                        orgPnt = (Point3d)tvPt[2].Value;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        TypedValue[] tv = rbJPNPATTERNBOX.AsArray();
                        // In the new format the second value is the box id; a box the spec holder
                        // manager does not know skips the group, and the name comes from the box
                        // rather than from the XData.
                        boxId = Convert.ToInt64(tv[1].Value);
                        Command.PatternBox.PatternBox pb = Common.IJEApp.ExtendApplication.SpecHolderManager[boxId];
                        if (pb == null)
                            continue;
                        patBoxName = pb.PatternBoxName;
                        foreach (ObjectId id in group.GetAllEntityIds())
                        {
                            // The base point is the first DBPoint member that carries base point
                            // XData; without one, orgPnt stays null and the group is skipped
                            // below.
                            if (id.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(DBPoint))))
                            {
                                DBPoint dbpt = trFrom.GetObject(id, OpenMode.ForRead, false, true) as DBPoint;
                                if (dbpt.GetXDataForApplication(SpecHolderMarkManager.APP_BASEPOINT) != null)
                                {
                                    orgPnt = dbpt.Position;
                                    break;
                                }
                            }
                        }
                    }
                    // boxId stays -1 and orgPnt stays null when neither format supplies them, as
                    // for a plain group without the IJEPTN: prefix.
                    if (boxId < 0 || orgPnt == null) continue;

                    using (Transaction trTo = dbTo.TransactionManager.StartTransaction())
                    {
                        ObjectId toId = ObjectId.Null;
                        // When the group object itself was cloned, only its XData is rewritten
                        // with the box name; otherwise a new pattern group is made from the copied
                        // members.
                        if (idMap.Contains(group.ObjectId))
                        {
                            toId = idMap[group.ObjectId].Value;
                            Group toGroup = trTo.GetObject(toId, OpenMode.ForWrite) as Group;
                            XDataUtility.SetXData(toGroup, CmdPatternBox.CreateGroupXData(patBoxName));
                        }
                        else
                        {
                            toId = CmdDeployPattern.CreatePatternGroup(trTo, dbTo, patBoxName, toIds, false);
                        }

                        // A destination with no file name also gets the old-format record and,
                        // when that name is free, the "IJEPTN:" name. The old-format branch above
                        // can then recover name, id and point.
                        if (string.IsNullOrEmpty(dbTo.Filename))
                        {
                            Group toGroup = trTo.GetObject(toId, OpenMode.ForWrite) as Group;
                            toGroup.CreateExtensionDictionary();
                            DBDictionary dict = trTo.GetObject(toGroup.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary;
                            Xrecord x = new Xrecord();
                            ResultBuffer rb = new ResultBuffer();
                            // The values go in the order name, id, point, which is the order both
                            // readers index as 0, 1 and 2.
                            XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, patBoxName);
                            XDataUtility.Add(rb, DxfCode.ExtendedDataInteger32, boxId);
                            XDataUtility.Add(rb, DxfCode.ExtendedDataXCoordinate, orgPnt.Value);
                            x.Data = rb;
                            dict.SetAt("IJEPTN", x);
                            trTo.AddNewlyCreatedDBObject(x, true);
                            DBDictionary toGroupDict = trTo.GetObject(dbTo.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
                            // If another group already has that name, such as a second copy of box
                            // ABC, this group keeps its current name but still gets the record.
                            if (!toGroupDict.Contains("IJEPTN:" + patBoxName))
                                toGroup.Name = "IJEPTN:" + patBoxName;
                        }


                        // Committing per group writes each destination group before the next
                        // source group is read.
                        trTo.Commit();
                    }
                }
                trFrom.Commit();
            }
        }

    private void Db_BeginWblockObjects(object sender, BeginWblockObjectsEventArgs e)
        {
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;

			string cmd = doc.CommandInProgress;
		}

        private void Db_WblockEnded(object sender, EventArgs e)
        {
			Document doc = Application.DocumentManager.MdiActiveDocument;
			Editor ed = doc.Editor;

			string cmd = doc.CommandInProgress;
		}

		private void Db_BeginWblockBlock(object sender, BeginWblockBlockEventArgs e)
        {
		}
	}
}
