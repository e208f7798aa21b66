/*
 * Lets the user drag one or more rectangular windows in model space, highlights the entities fully
 * inside each, and draws a closed polyline frame around every window that caught something. After
 * Enter or right-click, RegisterPattern asks for a base point and a pattern name, registers the
 * name, and groups the collected entities with a hidden base-point marker. It then copies them
 * into a drawing file in the pattern folder, shifted so that the base point lies at the origin.
 * The entity and frame id collections built in OnCommand are shared with RegisterPattern, which
 * adds to them. They are also passed to DeletePatternFrame in the finally block, which erases
 * every frame that did not join the entity collection.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;

using QUAVIREL = Valrolio.Quavirel.ApplicationServices.Core.Application;

using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Ini;
using EVNETO.Common.Interaction;
using EVNETO.Common.Utility;

using EVNETO.DBManager;
using EVNETO.PageObject;
using Message = EVNETO.Common.Interaction.Message;
using Exception = System.Exception;

namespace EVNETO.Command.PatternBox {
    /// <summary>
    /// パターンボックス
    /// </summary>
    class CmdPatternBox : BaseCommand {

        /// <summary>
        /// コマンド処理プログラム
        /// </summary>
        [CommandMethod("IJE", "PatternBox", CommandFlags.NoPaperSpace | CommandFlags.Session)]
        public override void OnCommand() {
            // The id collections live for the whole command because RegisterPattern and the
            // finally block both read them, and RegisterPattern adds frame and base-point ids to
            // acObjIds.
            Document acDoc = QUAVIREL.DocumentManager.MdiActiveDocument;
            ObjectIdCollection acObjIds = new ObjectIdCollection();
            ObjectIdCollection acFrameIds = new ObjectIdCollection();
            // The reseter is created before anything else and disposed as the last step of the
            // finally block, so it is disposed on every exit path.
            UCSReseter reseter = new UCSReseter(acDoc.Editor);

            // Returning from Init or PreCheck still runs the finally block, which then erases an
            // empty frame list and regenerates the view.
            try {
                //初期処理
                if (!Init()) return;

                //サブルーチン実行
                if (!PreCheck()) {
                    return;
                }

                //パターンの選択
                PromptPointResult acPointResult;
                // Each pass handles one window. The loop ends only when the first-point prompt
                // returns a status other than OK.
                while (true) {
                    //始点を取る
                    PromptPointOptions acPointOptions = new PromptPointOptions("\n1点目を指示[Enterまたは右クリックで登録確定]:");
                    // AllowNone makes Enter or right-click return PromptStatus.None instead of an
                    // error, and that status is the confirm signal tested after the loop.
                    acPointOptions.AllowNone = true;
                    acPointResult = acDoc.Editor.GetPoint(acPointOptions);
                    if (acPointResult.Status != PromptStatus.OK) {
                        break;
                    }

                    //終点を取る
                    PromptCornerOptions acCornerOptions = new PromptCornerOptions("\n2点目を指示:", acPointResult.Value);
                    acCornerOptions.AllowNone = true;
                    // If the corner prompt is not OK, nothing is selected or drawn, and the loop
                    // asks for a new first point.
                    PromptPointResult acCornerResult = acDoc.Editor.GetCorner(acCornerOptions);

                    if (acCornerResult.Status == PromptStatus.OK) {
                        Point3dCollection acPoints = new Point3dCollection();
                        List<ObjectId> acFilteredIds = new List<ObjectId>();

                        // The corners are normalised so the rectangle does not depend on drag
                        // direction. For example, first point (10,5) and corner (2,8) give min
                        // (2,5) and max (10,8), so the polygon is (2,5),(10,5),(10,8),(2,8).
                        double minX = Math.Min(acPointResult.Value.X, acCornerResult.Value.X);
                        double minY = Math.Min(acPointResult.Value.Y, acCornerResult.Value.Y);
                        double maxX = Math.Max(acPointResult.Value.X, acCornerResult.Value.X);
                        double maxY = Math.Max(acPointResult.Value.Y, acCornerResult.Value.Y);

                        acPoints.Add(new Point3d(minX, minY, 0));
                        acPoints.Add(new Point3d(maxX, minY, 0));
                        acPoints.Add(new Point3d(maxX, maxY, 0));
                        acPoints.Add(new Point3d(minX, maxY, 0));

                        PromptSelectionResult acSSPrompt;
                        // The frame is drawn only after this selection, so it can never be caught
                        // by its own window.
                        acSSPrompt = acDoc.Editor.SelectWindowPolygon(acPoints);

                        if (acSSPrompt.Status == PromptStatus.OK) {
                            // A window that selects nothing gets no frame and adds no ids.
                            if (acSSPrompt.Value.Count != 0) {
                                acFilteredIds = acSSPrompt.Value.GetObjectIds().ToList<ObjectId>();

                                ObjectId frameId;
                                frameId = CreatePatternFrame(acDoc, acPoints);
                                if (!frameId.IsNull) {
                                    acFrameIds.Add(frameId);

                                    // The transaction is only read from and is never committed. It
                                    // exists to open entities for highlighting, and the highlights
                                    // stay until the regen in the finally block.
                                    using (Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction()) {
                                        foreach (ObjectId i in acFilteredIds) {
                                            Entity acEnt = acTrans.GetObject(i, OpenMode.ForRead, false, true) as Entity;
                                            acEnt.Highlight();
                                            // Overlapping windows can select the same entity
                                            // twice, so duplicates are skipped to keep each id
                                            // once in the pattern.
                                            if (!acObjIds.Contains(i)) {
                                                acObjIds.Add(i);
                                            }
                                        }
                                        acDoc.TransactionManager.FlushGraphics();
                                    }
                                }
                            }
                        }
                    }
                }

                // Registration runs only when the loop ended with Enter or right-click and at
                // least one frame exists. Escape gives Cancel and discards the selection, and its
                // frames are still erased in finally.
                if (acPointResult.Status != PromptStatus.None || acFrameIds.Count == 0) return;

                //パターンの登録
                RegisterPattern(acObjIds, acFrameIds);

            } catch (Exception e) {
                // The error is logged and shown to the user. The finally block still cleans up the
                // frames afterwards.
                SystemManager.Instance.LOGGER.Fatal("パターンボックス", e);

                //エラー表示
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "パターンボックス", e.Message);
                return;

            } finally {
                // Frames added to acObjIds by the draw-frame option are kept. All other frames are
                // erased before the view is regenerated.
                DeletePatternFrame(acDoc, acObjIds, acFrameIds);
                acDoc.Editor.Regen();

                //終了処理
                Exit();

                reseter.Dispose();
            }
        }

        /// <summary>
        /// MB_MESSAGE_03 is a format string whose {0} receives the full path of the missing pattern
        /// file.
        /// </summary>
        protected static readonly string MB_MESSAGE_01 = "システム設定のパターンパスのフォルダが存在しないため処理できません。";
        protected static readonly string MB_MESSAGE_02 = "選択されたキーシンボルがパターン図形に含まれていません。";
        protected static readonly string MB_MESSAGE_03 = "{0}が見つかりません。";

        protected static readonly string SEC_PATTERNBOX = "PatternBox";
        protected static readonly string KEY_LINETYPE = "LineType";
        protected static readonly string KEY_FRAMECOLOR = "FrameColor";
        /// <summary>
        /// DEF_FRAMECOLOR is the frame colour index written to the user ini when the key is
        /// missing, and it is used as the fallback when the key is read.
        /// </summary>
        protected static readonly int DEF_FRAMECOLOR = 256;


        /// <summary>
        /// 事前処理
        /// </summary>
        public static bool PreCheck() {
            // Only missing keys are written, so values the user has already set are kept.
            // CreatePatternFrame reads these keys on every frame, so the defaults must exist
            // before the loop starts.
            IniFile iniFile = new IniFile(IniFile.FileKind.User);
            if (iniFile.GetSectionList().Contains(SEC_PATTERNBOX) == false) {
                iniFile.SetValue(SEC_PATTERNBOX, KEY_LINETYPE, "HIDDEN");
                iniFile.SetValue(SEC_PATTERNBOX, KEY_FRAMECOLOR, DEF_FRAMECOLOR);
            } else {
                if (iniFile.GetKeyList(SEC_PATTERNBOX).Contains(KEY_LINETYPE) == false) {
                    iniFile.SetValue(SEC_PATTERNBOX, KEY_LINETYPE, "HIDDEN");
                }
                if (iniFile.GetKeyList(SEC_PATTERNBOX).Contains(KEY_FRAMECOLOR) == false) {
                    iniFile.SetValue(SEC_PATTERNBOX, KEY_FRAMECOLOR, DEF_FRAMECOLOR);
                }
            }

            // This returns false only when the pattern folder is missing, and in that case
            // ExistsPatternDirectory has already shown the warning.
            if (ExistsPatternDirectory() == false) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// パターンを登録します。
        /// </summary>
        public static bool RegisterPattern(ObjectIdCollection targetIds, ObjectIdCollection frameIds) {
            // The steps run in a fixed order: base point, dialog, optional frames, registration of
            // the name, group creation, then file export.
            Document  acDoc = QUAVIREL.DocumentManager.MdiActiveDocument;

            try {
                //登録基準点の指示
                //初期始点を取る
                PromptPointResult basePointResult = acDoc.Editor.GetPoint("\n基準点を指示:");
                if (basePointResult.Status != PromptStatus.OK) {
                    return false;
                }

                // keySymbolId is left as the default id. Ids from a selection are never that
                // value, so the key-symbol XData branch in CreatePatternGroup does not fire for
                // this call.
                ObjectId keySymbolId = new ObjectId();
                FormPatternBox acFormPattern = new FormPatternBox();
                if (acFormPattern.ShowDialog() != DialogResult.OK) {
                    return false;
                }

                //枠線描画オプションのチェック
                if (acFormPattern.DrawFrame) {
                    // targetIds is the same collection as the caller's acObjIds. Adding the frames
                    // here puts them into the group and the exported file, and keeps
                    // DeletePatternFrame from erasing them.
                    foreach (ObjectId objId in frameIds) {
                        targetIds.Add(objId);
                    }
                }

                // The name is added and the store is saved and reloaded before the group is built,
                // because CreateGroupXData looks up this name's id in the same manager.
                ExtendApplication.SpecHolderManager.Add(acFormPattern.PatternName, new PatternBox());
                
                ExtendApplication.SpecHolderManager.SaveDb();
                ExtendApplication.SpecHolderManager.LoadDb();

                // targetIds is passed by ref and gains the base-point id here, so
                // CreatePatternFile also copies the marker into the pattern drawing.
                ObjectId FrameId = CreatePatternGroup(acDoc.Database, acFormPattern.PatternName, keySymbolId, ref targetIds, basePointResult.Value);
                CreatePatternFile(acDoc, acFormPattern.PatternName, targetIds, basePointResult.Value);

            } catch (Exception e) {
                // Exceptions are handled here and not in OnCommand. Execution then falls through
                // to return true, so only a cancelled point or dialog yields false.
                SystemManager.Instance.LOGGER.Fatal("パターンボックス", e);

                //エラー表示
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "パターンボックス", e.Message);
            }
            return true;
        }

        /// <summary>
        /// 登録基準点の追加
        /// </summary>
        protected static ObjectId CreatePatternGroup(Database db, string patternName, ObjectId keySymbolId, ref ObjectIdCollection objIds, Point3d basePoint) {
            // Returns the new group's id. It stays the default id when the group dictionary cannot
            // be opened, and in that case the transaction is not committed and the marker point is
            // discarded as well.
            ObjectId groupId = new ObjectId();
            using (Transaction trans = db.TransactionManager.StartTransaction()) {
                //基点マーク
                ObjectId basePointId = new ObjectId();
                // The marker is an invisible point on layer 0 at the base point. Its XData also
                // stores the coordinate so the base point can be found again.
                DBPoint acPoint = new DBPoint();
                acPoint.Position = basePoint;
                acPoint.Visible = false;
                acPoint.LayerId = db.LayerZero;

                BlockTableRecord btr = trans.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead, false, true) as BlockTableRecord;
                if (btr != null) {
                    btr.UpgradeOpen();
                    basePointId = btr.AppendEntity(acPoint);
                    if (!basePointId.IsNull) {

                        trans.AddNewlyCreatedDBObject(acPoint, true);
                        acPoint.SetXData(CreateBasePointXData(basePoint));
                    }
                }

                //グループ辞書
                DBDictionary dict = trans.GetObject(db.GroupDictionaryId, OpenMode.ForRead, false, true) as DBDictionary;
                if (dict != null) {
                    dict.UpgradeOpen();
                    Group group = new Group();
                    group.Selectable = false;
                    // The group is stored under the key "*" and made non-selectable. The returned
                    // id is what this method gives back to the caller.
                    groupId = dict.SetAt("*", group);
                    trans.AddNewlyCreatedDBObject(group, true);

                    // Member numbers start at 1 and count only block references that have
                    // attributes. For ids [line, block A with attributes, text, block B with
                    // attributes], A gets 1 and B gets 2, yet all four join the group.
                    int cnt = 1;
                    for (int i = 0; i < objIds.Count; i++) {
                        ObjectId entId = objIds[i];
                        BlockReference br = trans.GetObject(entId, OpenMode.ForRead, false, true) as BlockReference;
                        if (br != null && br.AttributeCollection.Count > 0) {
                            br.UpgradeOpen();
                            br.SetXData(CreateGroupMemberXData(cnt++));

                            if (entId == keySymbolId) {
                                br.SetXData(CreateKeySymbolXData());
                            }
                        }
                        group.Append(entId);
                    }

                    // The marker joins both the group and the caller's id list, so it is exported
                    // together with the pattern entities.
                    if (!basePointId.IsNull) {
                        group.Append(basePointId);
                        objIds.Add(basePointId);
                    }

                    group.SetXData(CreateGroupXData(patternName));
                    trans.Commit();
                }
            }
            return groupId;
        }

        /// <summary>
        /// 単線枠の作成
        /// </summary>
        public static ObjectId CreatePatternFrame(Document acDoc, Point3dCollection framePoints) {

            // Inserting every vertex at index 0 reverses the point order. Input
            // (minX,minY),(maxX,minY),(maxX,maxY),(minX,maxY) becomes
            // (minX,maxY),(maxX,maxY),(maxX,minY),(minX,minY).
            ObjectId acObjId = new ObjectId();

            using (Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction()) {
                Polyline polyline = new Polyline();
                foreach (Point3d point in framePoints) {
                    polyline.AddVertexAt(0, new Point2d(point.X, point.Y), 0, 0, 0);
                }
                var iniFile = new IniFile(IniFile.FileKind.User);
                // The linetype and colour come from the user ini, with the same defaults PreCheck
                // writes used as fallbacks.
                polyline.LinetypeId = LineTypeUtility.GetLineType(acDoc.Database, iniFile.GetValue(SEC_PATTERNBOX, KEY_LINETYPE, "HIDDEN"));
                polyline.ColorIndex = iniFile.GetValue(SEC_PATTERNBOX, KEY_FRAMECOLOR, DEF_FRAMECOLOR);
                polyline.LayerId = acDoc.Database.LayerZero;
                polyline.Closed = true;

                BlockTableRecord btr = acTrans.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(acDoc.Database), OpenMode.ForRead, false, true) as BlockTableRecord;

                if (btr != null) {
                    btr.UpgradeOpen();
                    acObjId = btr.AppendEntity(polyline);

                    // The transaction is committed only when the append succeeded. Otherwise the
                    // polyline is dropped and a null id is returned, which OnCommand treats as
                    // "skip this window".
                    if (!acObjId.IsNull) {

                        acTrans.AddNewlyCreatedDBObject(polyline, true);
                        polyline.SetXData(CreateGroupFrameXData());
                        acTrans.Commit();
                    }
                }
            }
            return acObjId;
        }

        /// <summary>
        /// パターンファイルの作成
        /// </summary>
        protected static bool CreatePatternFile(Document acDoc, string patternName, ObjectIdCollection targetIds, Point3d basePoint) {

            // 複製を行うためDB生成
            Database oldDb = acDoc.Database;
            // A separate in-memory database receives only the pattern entities. It starts from the
            // current project's base drawing, so the pattern file inherits that drawing's contents
            // and settings.
            using (Database newDb = new Database(false, true)) {

                // プロジェクトフォルダの baseDwg を読み込んで、その空間に配置する
                var dbCon = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
                var projectNode = ProjectObject.WorkDbTool.GetProjectNode(dbCon);

                newDb.ReadDwgFile(projectNode.GetBaseDwgPath(), FileShare.Read, false, "");

                // 必要なオブジェクトのみ複製
                IdMapping map = new IdMapping();
                // Cloning into the new model space fills map with source-to-clone id pairs. Both
                // the displacement loop and UpdateSegmentXData rely on those pairs.
                oldDb.WblockCloneObjects(targetIds, SymbolUtilityServices.GetBlockModelSpaceId(newDb), map, DuplicateRecordCloning.Replace, false);

                using (Transaction trans = newDb.TransactionManager.StartTransaction()) {
                    // ブロック図形をパターンが選択された座標分移動
                    Matrix3d disp = Matrix3d.Displacement(Point3d.Origin - basePoint);
                    foreach (ObjectId id in targetIds) {
                        // Source ids with no entry in the map are not moved.
                        if (map.Contains(id)) {
                            IdPair pair = map.Lookup(id);
                            Entity newEntity = trans.GetObject(pair.Value, OpenMode.ForRead, false, true) as Entity;
                            if (newEntity != null) {
                                newEntity.UpgradeOpen();
                                newEntity.TransformBy(disp);
                            }
                        }
                    }

                    // Segment情報のコピー
                    UpdateSegmentXData(trans, targetIds, map);

                    trans.Commit();
                }
                // The map is disposed only after UpdateSegmentXData, which still reads its pairs.
                map.Dispose();

                // The pattern drawing is saved to the pattern folder under the registered name.
                string patternFile = GetPatternFile(patternName);

                newDb.SaveAs(patternFile, DwgVersion.Current, true);

                using (new DBMonitorDisabler()) {
                    // The saved file is opened as a document so it can be zoomed to its extents
                    // and saved again, then closed.
                    Document newDoc = QUAVIREL.DocumentManager.Open(patternFile);

                    dynamic tmpAcadApp = Valrolio.Quavirel.ApplicationServices.Application.AcadApplication;
                    dynamic tmpAcadDocument = newDoc.GetAcadDocument();
                    using (newDoc.LockDocument()) {
                        tmpAcadApp.ZoomExtents();
                        tmpAcadDocument.Save();
                    }
                    tmpAcadDocument.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Clones still hold source-drawing handles in their XData, so every reference to an entity
        /// that was copied is rewritten to the matching clone's handle. References to entities that
        /// were not copied are left unchanged.
        /// </summary>
        public static void UpdateSegmentXData(Transaction tr, ObjectIdCollection srcEntIds, IdMapping idMap) {

            //コピー元とコピー先の図形IDの対を格納しておくリスト
            Dictionary<string, string> handleDict = new Dictionary<string, string>();
            //コピー先図形用のリスト
            List<ObjectId> dstIdList = new List<ObjectId>();

            //コピー元とコピー先の図形IDの対を登録する
            foreach (ObjectId id in srcEntIds) {
                if (idMap.Contains(id)) {
                    IdPair pair = idMap.Lookup(id);

                    // Keys are source handle strings. Repeated source ids are skipped because
                    // Dictionary.Add would throw on a duplicate key.
                    if (handleDict.ContainsKey(id.Handle.ToString()) == false) {
                        handleDict.Add(id.Handle.ToString(), pair.Value.Handle.ToString());
                        dstIdList.Add(pair.Value);
                    }
                }
            }

            //IdMappingでコピーした図形をループ(コピー先の図形をループ)
            foreach (ObjectId id in dstIdList) {
                Entity dstEnt = tr.GetObject(id, OpenMode.ForWrite, false, true) as Entity;

                if (dstEnt == null) {
                    continue;
                }
                //回路XData
                if (dstEnt.HasXData(typeof(Segment).Name)) {
                    ResultBuffer rb = dstEnt.GetXData(typeof(Segment).Name);
                    TypedValue[] tvs = rb.AsArray();

                    // The Segment XData is expected to be app name, referenced handle, then an
                    // integer flag. Buffers with fewer than three values are left as they are.
                    if (tvs.Count() >= 3) {
                        string handle = tvs[1].GetXDataValue("");
                        int dragFlag = tvs[2].GetXDataValue(0);

                        //コピー先に置き換える
                        if (handle != null && handleDict.Keys.Contains(handle)) {
                            // The buffer is rebuilt with the clone's handle and the original flag.
                            // Handles of entities outside the pattern keep their old value.
                            ResultBuffer resultBuffer = new ResultBuffer();
                            resultBuffer.Add(DxfCode.ExtendedDataRegAppName, typeof(Segment).Name);
                            resultBuffer.Add(DxfCode.ExtendedDataAsciiString, handleDict[handle]);
                            resultBuffer.Add(DxfCode.ExtendedDataInteger32, dragFlag);
                            dstEnt.SetXData(resultBuffer);
                        }
                    }
                }
                //ワイヤ名称情報
                if (dstEnt.HasXData(typeof(WireNoCloneSymbol).Name)) {
                    // The wire-name XData is copied value by value into a new buffer. Only the
                    // string that follows a "SourceWireNoHandle" or "TargetSegmentHandle" label is
                    // replaced.
                    ResultBuffer rb = new ResultBuffer();
                    ResultBuffer rbEx = dstEnt.GetXData(typeof(WireNoCloneSymbol).Name);    // arrayを次ループで使い回したいのでrbは使用しない。
                    TypedValue[] tvs = rbEx.AsArray();

                    // The look-ahead at tvs[i + 1] is checked against the end of the array so
                    // that it is always within range.
                    for (int i = 0; i < tvs.Count(); i++) {
                        rb.Add(tvs[i]);
                        if (tvs[i].TypeCode == (int)DxfCode.ExtendedDataAsciiString) {
                            if (tvs[i].Value.ToString() == "SourceWireNoHandle"
                                || tvs[i].Value.ToString() == "TargetSegmentHandle") {

                                if (i + 1 < tvs.Count() && tvs[i + 1].TypeCode == (int)DxfCode.ExtendedDataAsciiString && handleDict.Keys.Contains(tvs[i + 1].Value.ToString())) {
                                    // For example, [app, "SourceWireNoHandle", "1A3", ...] with
                                    // 1A3 mapped to 2F0 becomes [app, "SourceWireNoHandle", "2F0",
                                    // ...]. The index is then advanced so the old handle is not
                                    // copied as well.
                                    rb.Add(DxfCode.ExtendedDataAsciiString, handleDict[tvs[i + 1].Value.ToString()]);
                                    ++i;
                                }
                            }
                        }
                    }

                    dstEnt.SetXData(rb);
                }
            }
        }

        /// <summary>
        /// グループ用XDate作成
        /// </summary>
        public static ResultBuffer CreateGroupXData(string patternName) {

            // The group's XData holds the integer id that the manager assigned to the pattern
            // name, so the name must already be registered.
            ResultBuffer rb = new ResultBuffer();
            rb.Add(DxfCode.ExtendedDataRegAppName, SpecHolderMarkManager.APP_PATTERNBOX);
            rb.Add(DxfCode.ExtendedDataInteger32, ExtendApplication.SpecHolderManager.GetPatternBoxId(patternName));

            return rb;
        }

        /// <summary>
        /// グループメンバー用XData作成
        /// </summary>
        protected static ResultBuffer CreateGroupMemberXData(int memberId) {

            // The member number comes from CreatePatternGroup's running counter.
            ResultBuffer rb = new ResultBuffer();
            rb.Add(DxfCode.ExtendedDataRegAppName, SpecHolderMarkManager.APP_PATTERNBOX_MEMBER);
            rb.Add(DxfCode.ExtendedDataInteger32, memberId);

            return rb;
        }

        /// <summary>
        /// パターンボックス枠線用のXData
        /// </summary>
        protected static ResultBuffer CreateGroupFrameXData() {
            // Only the application name identifies the frame, and the string value is empty.
            ResultBuffer rb = new ResultBuffer();
            rb.Add(DxfCode.ExtendedDataRegAppName, SpecHolderMarkManager.APP_PATTERNBOX_FRAME);
            rb.Add(DxfCode.ExtendedDataAsciiString, "");

            return rb;
        }

        /// <summary>
        /// パターンボックスキーシンボル用のXData
        /// </summary>
        protected static ResultBuffer CreateKeySymbolXData() {
            // As with the frame marker, only the application name carries meaning.
            ResultBuffer rb = new ResultBuffer();
            rb.Add(DxfCode.ExtendedDataRegAppName, SpecHolderMarkManager.APP_KEYSYMBOL);
            rb.Add(DxfCode.ExtendedDataAsciiString, "");

            return rb;
        }

        /// <summary>
        /// 基準点XDate作成
        /// </summary>
        internal static ResultBuffer CreateBasePointXData(Point3d basePoint) {

            // The base point is stored as a world coordinate so the marker can carry its own
            // position.
            ResultBuffer rb = new ResultBuffer();
            rb.Add(DxfCode.ExtendedDataRegAppName, SpecHolderMarkManager.APP_BASEPOINT);
            rb.Add(DxfCode.ExtendedDataWorldXCoordinate, basePoint);

            return rb;
        }

        /// <summary>
        /// パターンファイルパス取得
        /// </summary>
        public static string GetPatternFile(string pattern) {
            // The pattern name is used directly as the file name. For example, "A1" becomes A1.dwg
            // inside the configured pattern folder.
            ProfileIO profile = new ProfileIO(null);
            return Path.Combine(profile.pathItem.Pattern, pattern + ".dwg");
        }

        /// <summary>
        /// パターンフォルダパスの取得
        /// </summary>
        public static string GetPatternDirectory() {
            ProfileIO profile = new ProfileIO(null);
            return profile.pathItem.Pattern;
        }

        /// <summary>
        /// This is the check PreCheck relies on. It warns the user and returns false when the
        /// folder is missing.
        /// </summary>
        public static bool ExistsPatternDirectory() {
            if (Directory.Exists(GetPatternDirectory()) == false) {
                Message.Warning(MB_MESSAGE_01);
                return false;
            }
            return true;
        }

        /// <summary>
        /// パターンファイルの存在チェック
        /// </summary>
        public static bool ExistsPatternFile(string pattern) {
            // The error message shows the full path that was checked.
            string patternFile = GetPatternFile(pattern);
            if (File.Exists(patternFile) == false) {
                Message.Error(String.Format(MB_MESSAGE_03, patternFile));
                return false;
            }
            return true;
        }

        /// <summary>
        /// 枠線部分の削除
        /// </summary>
        public static void DeletePatternFrame(Document acDoc, ObjectIdCollection targetIds, ObjectIdCollection frameIds) {
            
            // Frames the user chose to keep are skipped. The transaction is committed even when
            // nothing was erased.
            using (Transaction trans = acDoc.Database.TransactionManager.StartTransaction()) {
                foreach (ObjectId objId in frameIds) {
                    if (!targetIds.Contains(objId)) {
                        Entity acEnt = trans.GetObject(objId, OpenMode.ForWrite, false, true) as Entity;
                        acEnt.Erase();
                    }
                }
                trans.Commit();
            }
        }
    }
}
