/*
 * Keeps pattern-box group data alive while objects are copied between drawings, by hooking the
 * database's copy events for one copy or paste. In Export mode, OnExport handles each group that
 * carries pattern-box XData and has copied members. For each one it builds a pattern group in the
 * destination. When the destination has no file name, it also stores the name, pattern id and base
 * point in an Xrecord under the IJEPTN key and gives the group the IJEPTN: prefix. In Import mode,
 * OnImportStart turns that Xrecord's point into a hidden base-point DBPoint inside the incoming
 * group, and OnImport writes group XData onto the mapped destination group. OnExport and OnImport
 * call Dispose when AutoDispose is true, which unhooks all three handlers; OnImportStart never
 * disposes.
 */
using System;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;

namespace EVNETO.Command.PatternBox
{
    /// <summary>
    /// パターンボックスの情報を維持するコピー＆ペースト用のヘルパー<br />
    /// [コピー＆ペースト以外の用途では使用禁止]
    /// </summary>
    internal class PatternCopyHelper : IDisposable
    {
        /// <summary>
        /// パターンボックス用の拡張辞書のキー名
        /// </summary>
        private const string PATBOX_TAG = "IJEPTN";

        /// <summary>
        /// 使用データベース
        /// </summary>
        public Database Db
        {
            // Dispose sets this to null, which is what makes a second Dispose call do nothing.
            get;
            private set;
        }

        /// <summary>
        /// コピー方向（コピー or ペースト）
        /// </summary>
        public CopyMode Mode
        {
            get;
            private set;
        }

        /// <summary>
        /// 自動で削除されるかどうか（trueならインスタンスを閉じるタイミングで削除される。）
        /// </summary>
        public bool AutoDispose
        {
            // Defaults to true. If it is set to false before the copy, the handlers stay hooked
            // after OnExport or OnImport finishes, and the caller must call Dispose itself.
            get;
            set;
        } = true;

        /// <summary>
        /// パターンボックスの情報を維持するコピー＆ペースト用のヘルパークラスインスタンスを生成する<br />
        /// 生成時にそれぞれのイベントハンドラが設定され、コピー＆ペースト時に拡張情報の蒸発を防ぐ<br />
        /// 【コピー＆ペースト以外での使用禁止】
        /// </summary>
        /// <param name="db">使用するデータベース</param>
        /// <param name="mode">コピー方向</param>
        public PatternCopyHelper(Database db, CopyMode mode)
        {
            this.Db = db;
            this.Mode = mode;

            // With a null database no handler is hooked and Dispose does nothing, so the instance
            // has no effect.
            if (this.Db == null) return;

            // Only the handlers for the chosen mode are added here, while Dispose removes all
            // three regardless of mode.
            if (this.Mode == CopyMode.Export) {
                //エクスポートイベント（コピー先に相手の図面が開かれていない場合）
                this.Db.WblockMappingAvailable += OnExport;
            } else {
                //ビギンインサートイベント（インポート開始）
                this.Db.BeginInsert += OnImportStart;

                //インポートイベント（コピー先に対象の図面が開かれている場合）
                this.Db.InsertMappingAvailable += OnImport;
            }

        }

        /// <summary>
        /// コピー先に対象の図面が開かれている場合のペーストイベント
        /// </summary>
        private void OnImport(object sender, IdMappingEventArgs e)
        {
            IdMapping idm = e.IdMapping;
            Database originDb = idm.OriginalDatabase;
            Database destinatonDb = idm.DestinationDatabase;
            // The group dictionary of the source database is scanned. The destination database is
            // reached only through the IdMapping and a second transaction below.
            using (Transaction t = originDb.TransactionManager.StartTransaction())
            {
                DBDictionary pDicGrp = t.GetObject(originDb.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry grpDicEntry in pDicGrp)
                {
                    Group grp = t.GetObject(grpDicEntry.Value, OpenMode.ForRead, false, true) as Group;

                    //グループに参加するオブジェクトのIDコレクションに、ペースト前のID（オブジェクトのオリジナルのハンドル）が含まれているか確認する。
                    ObjectIdCollection pEntList = new ObjectIdCollection();
                    foreach (ObjectId entId in grp.GetAllEntityIds())
                    {
                        if (idm.Contains(entId))
                        {
                            //含まれているならペーストデータのハンドルを取得し、追加しておく
                            pEntList.Add(idm[entId].Value);
                        }
                    }

                    // An empty list means none of this group's members took part in the paste, so
                    // the group is skipped.
                    if (pEntList.Count != 0)
                    {
                        //ペーストしたグループのIDコレクションにペースト先のハンドルが存在しているなら、
                        //図面情報からパターンボックスの情報を取得し、ペースト後の図面から対象のハンドルを検索して、パターンボックスの登録情報に復元する。
                        ResultBuffer rb = XDataUtility.GetXData(grp, SpecHolderMarkManager.APP_PATTERNBOX);
                        // Only groups without pattern-box XData are restored here. The data to
                        // restore comes from the IJEPTN Xrecord rather than from the XData.
                        if (rb == null)
                        {
                            long patternId = -1;
                            Point3d? pt = null;
                            string strName = null;

                            // Example: a group named IJEPTN:A with Xrecord ("A", 5, (10,20,0))
                            // gives strName A, patternId 5 and pt (10,20,0). A group whose name
                            // lacks the prefix keeps patternId -1 and pt null, so nothing is
                            // written.
                            if (grp.Name.StartsWith("IJEPTN:")) {
                            // 拡張辞書からデータ情報を取得する(製番図面からペーストした場合にのみ使用するパターンボックス情報)
                            grp.UpgradeOpen();
                            DBDictionary pDic = grp.ExtensionDictionary.IsValid ? t.GetObject(grp.ExtensionDictionary, OpenMode.ForRead) as DBDictionary : null;
                            if (pDic != null && pDic.Contains(PATBOX_TAG)) {
                                Xrecord xrec = t.GetObject(pDic.GetAt(PATBOX_TAG), OpenMode.ForRead) as Xrecord;
                                ResultBuffer buf = xrec.Data;
                                if (buf != null)
                                {
                                    TypedValue[] items = buf.AsArray();
                                    strName = Convert.ToString(items[0].Value);
                                    // OnExport stores the id with a 32-bit integer code, and it is
                                    // read back here with ToInt32.
                                    patternId = Convert.ToInt32(items[1].Value);
                                    pt = (Point3d)items[2].Value;
                                }
                            }
                            // The starting values -1 and null remain when the Xrecord is missing
                            // or has no data, and such groups are skipped.
                            if (patternId >= 0 && pt.HasValue)
                            {
                                // A separate transaction on the destination database is needed,
                                // because t belongs to the source database.
                                using (Transaction tNew = destinatonDb.TransactionManager.StartTransaction())
                                {
                                    ObjectId id1 = ObjectId.Null;
                                    // A destination group exists to receive the XData only when
                                    // the group object itself was mapped. Otherwise the inner
                                    // transaction commits with no change.
                                    if (idm.Contains(grp.ObjectId)) {
                                        id1 = idm[grp.ObjectId].Value;
                                        Group g = tNew.GetObject(id1, OpenMode.ForWrite) as Group;
                                         XDataUtility.SetXData(g, CmdPatternBox.CreateGroupXData(strName));
                                    }
                                    tNew.Commit();
                                }
                            }
                        }
                        }
                    }
                }
                t.Commit();
            }
            //インポートが完了したら役割を終了して削除される
            if (AutoDispose)
            {
                // Disposing here unhooks the handlers from Db, so later pastes into this database
                // are not handled by this instance.
                Dispose();
            }
        }

        /// <summary>
        /// インポート開始イベント
        /// </summary>
        private void OnImportStart(object sender, BeginInsertEventArgs e)
        {
            //コピーしてきたDBに含まれるグループからパターンボックスの起点に関する情報を含んだグループを探し、再構築する。
            Database originDb = e.From;
            // Works on the incoming database (e.From) rather than on Db, so the added point and
            // the new group member are changes made to that incoming database.
            using (Transaction t = originDb.TransactionManager.StartTransaction())
            {
                DBDictionary pDicGrp = t.GetObject(originDb.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry grpDicEntry in pDicGrp)
                {
                    Group grp = t.GetObject(grpDicEntry.Value, OpenMode.ForRead, false, true) as Group;

                    // 拡張辞書からデータ情報を取得する(製番図面からペーストした場合にのみ使用するパターンボックス情報)
                    if (grp.ExtensionDictionary.IsValid) {
                    DBDictionary pDic = t.GetObject(grp.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                    // Only the base point at index 2 is read here; the name and the id are left
                    // for OnImport.
                    if (pDic != null && pDic.Contains(PATBOX_TAG)) {
                        Point3d? pt = null;
                        Xrecord xrec = t.GetObject(pDic.GetAt(PATBOX_TAG), OpenMode.ForRead) as Xrecord;
                        ResultBuffer buf = xrec.Data;
                        if (buf != null) { 
                            TypedValue[] items = buf.AsArray();
                            pt = (Point3d)items[2].Value;
                        }

                        //グループのオーナーブロックに対し、起点を示すデータベースオブジェクトと、起点情報（XData)を設定する。
                        ObjectId id = ObjectId.Null;
                        // A missing point or a group with no entities leaves id null. That fails
                        // the IsValid test below, and the group is skipped.
                        if (pt.HasValue && grp.GetAllEntityIds().Length > 0)
                        {
                            // The owner of the first member entity is taken as the block that
                            // holds the group. Groups with no entities are left out.
                            ObjectId firstId = grp.GetAllEntityIds().First();
                            var entity = t.GetObject(firstId, OpenMode.ForRead) as Entity;
                            id = entity.OwnerId;
                        }

                        if (id.IsValid)
                        {
                            // 以後、図面から参照する必要はないが、
                            // 古い図面のパターンボックス情報を図面上から除外できないため、原点を作っておく
                            BlockTableRecord b = t.GetObject(id, OpenMode.ForWrite) as BlockTableRecord;
                            // The point is placed at the stored base point, hidden and on layer 0.
                            // It is tagged with base-point XData built from its own position, so
                            // OnExport's search for a DBPoint with base-point XData can find it in
                            // a later copy.
                            DBPoint pDbPt = new DBPoint(pt.Value);
                            pDbPt.Layer = "0";
                            pDbPt.Visible = false;
                            b.AppendEntity(pDbPt);
                            t.AddNewlyCreatedDBObject(pDbPt, true);
                            XDataUtility.SetXData(pDbPt, CmdPatternBox.CreateBasePointXData(pDbPt.Position));

                            int egsize = grp.NumEntities;
                            grp.UpgradeOpen();
                            // Appending the point makes it a member of the group, alongside the
                            // existing entities.
                            grp.Append(pDbPt.ObjectId);
                        }
                        }
                    }
                }
                t.Commit();

            }

        }

        /// <summary>
        /// エクスポート時のイベント
        /// </summary>
        private void OnExport(object sender, IdMappingEventArgs e)
        {
            IdMapping idm = e.IdMapping;
            Database originDb = idm.OriginalDatabase;
            Database destinatonDb = idm.DestinationDatabase;
            // Groups are read from the source database, and only those carrying pattern-box XData
            // go further.
            using (Transaction t = originDb.TransactionManager.StartTransaction())
            {
                DBDictionary pDicGrp = t.GetObject(originDb.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
                foreach (DBDictionaryEntry grpDicEntry in pDicGrp)
                {
                    Group grp = t.GetObject(grpDicEntry.Value, OpenMode.ForRead, false, true) as Group;
                    ResultBuffer rb = XDataUtility.GetXData(grp, SpecHolderMarkManager.APP_PATTERNBOX);
                    if (rb == null)
                    {
                        continue;
                    }

                    //パターンボックスのグループに参加するオブジェクトのIDコレクションに、コピー前のID（オブジェクトのオリジナルのハンドル）が含まれているか確認する。
                    ObjectIdCollection pEntList = new ObjectIdCollection();
                    foreach (ObjectId entId in grp.GetAllEntityIds())
                    {
                        if (idm.Contains(entId))
                        {
                            //含まれているならコピー後のIDを取得し、追加しておく
                            pEntList.Add(idm[entId].Value);
                        }
                    }

                    if (pEntList.Count != 0)
                    {
                        //コピーしたグループのIDコレクションにコピー先のハンドルが存在しているなら、
                        //パターンボックス情報から対象の起点情報ハンドルを検索し、図面に保存する。
                        long patternId = -1;
                        Point3d? pt = null;
                        string strGrpName = null;
                        // The pattern id comes from index 1 of the group's pattern-box XData and
                        // is looked up in the application's spec holder manager. An unknown id
                        // leaves pbox null, and the group is skipped.
                        patternId =Convert.ToInt64(rb.AsArray()[1].Value);
                        var pbox = ExtendApplication.SpecHolderManager[patternId];
                        if (pbox != null) {
                            strGrpName = pbox.PatternBoxName;
                        foreach (ObjectId id in grp.GetAllEntityIds()) {
                            // The class check avoids opening members that are not points. The
                            // first point carrying base-point XData supplies pt and ends the
                            // search; a group with no such point fails the test below.
                            if (id.ObjectClass.IsDerivedFrom(RXObject.GetClass(typeof(DBPoint)))) {
                                DBPoint pDbPt = t.GetObject(id, OpenMode.ForRead, false, true) as DBPoint;
                                    if (pDbPt.GetXDataForApplication(SpecHolderMarkManager.APP_BASEPOINT) != null) { 
                                        pt = pDbPt.Position;
                                        break;
                                    }
                            }
                        }
                        if (patternId >= 0 && pt.HasValue)
                        {
                            // The new destination group is built from pEntList, so it holds only
                            // the mapped ids of the members that were copied.
                            using (Transaction tNew = destinatonDb.TransactionManager.StartTransaction())
                            {
                                    ObjectId id1 = ObjectId.Null;
                                    //コピー先のグループにIDを移してしまうと、ここの処理の後に行われるグループコピーの処理で
                                    //選定のグループ構築が行われてしまう。そこで、ここではまだIDは移さず、
                                    //通常グループのコピー処理完了後に拡張辞書とグループのIDをコピー先のものに設定する。
                                    //（PageIdとPatternIdだけコピー先のものに変更すればいい。その他情報は流用すべき部分。）
                                    id1 = CmdDeployPattern.CreatePatternGroup(tNew, destinatonDb, strGrpName, pEntList, false);
                                // a new dwg must be created and saved.
                                // because If the dwg was not dwg file, Pattern box data deleted in open a new dwg.
                                if (string.IsNullOrEmpty(destinatonDb.Filename)) {
                                    // This branch runs only when the destination has no file name.
                                    // For a named destination, no Xrecord is written and the group
                                    // keeps the name CreatePatternGroup gave it.
                                    Group g = tNew.GetObject(id1, OpenMode.ForWrite) as Group;
                                    g.CreateExtensionDictionary();
                                    DBDictionary pDic = tNew.GetObject(g.ExtensionDictionary, OpenMode.ForWrite) as DBDictionary;
                                    Xrecord xRec = new Xrecord();
                                    ResultBuffer buf = new ResultBuffer();
                                    XDataUtility.Add(buf, DxfCode.ExtendedDataAsciiString, strGrpName);
                                    XDataUtility.Add(buf, DxfCode.ExtendedDataInteger32, patternId);
                                    // This layout matches what OnImportStart and OnImport read:
                                    // name at index 0, id at index 1, point at index 2.
                                    XDataUtility.Add(buf, DxfCode.ExtendedDataXCoordinate, pt.Value);
                                    xRec.Data = buf;
                                    pDic.SetAt(PATBOX_TAG, xRec);
                                    tNew.AddNewlyCreatedDBObject(xRec, true);
                                    DBDictionary gDic = tNew.GetObject(destinatonDb.GroupDictionaryId, OpenMode.ForRead) as DBDictionary;
                                    // The prefixed name is set only when no destination group
                                    // already uses it. Otherwise the group keeps its own name, and
                                    // OnImport, which checks the prefix, will not restore its
                                    // XData.
                                    if (!gDic.Contains("IJEPTN:" + strGrpName))
                                        g.Name = "IJEPTN:" + strGrpName;
                                }
                                tNew.Commit();
                            }
                        }
                        }
                    }
                }
                t.Commit();

            }

            //エクスポートが完了したら役割を終了して削除される
            if (AutoDispose)
            {
                // Disposing here unhooks all handlers, so one instance serves a single export.
                Dispose();
            }
        }

        /// <summary>
        /// このオブジェクトに割り当てられたデータベースのイベント登録を解除して、
        /// オブジェクトを削除可能にする。
        /// </summary>
        public void Dispose()
        {
            // Removes all three handlers whatever the mode and clears Db, so calling Dispose again
            // does nothing.
            if (this.Db != null)
            {
                //すべてのイベントの登録を解除して削除可能とする
                this.Db.WblockMappingAvailable -= OnExport;
                this.Db.BeginInsert -= OnImportStart;
                this.Db.InsertMappingAvailable -= OnImport;
                this.Db = null;
            }
        }

        /// <summary>
        /// コピー＆ペースト時のコピー方向のモード
        /// </summary>
        public enum CopyMode
        {
            /// <summary>
            /// コピー（書き出し）
            /// </summary>
            Export = 0,

            /// <summary>
            /// ペースト（貼り付け）
            /// </summary>
            Import
        }
    }
}
