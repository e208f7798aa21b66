/*
 * Runs a modeless spec holder dialog and the drawing-side logic behind it. That logic opens and
 * closes a pattern file, groups its block references by pattern-box member number, highlights one
 * group, and fills block attributes from a chosen property name. OpenPatternFile rebuilds the
 * shared static map of group number to entity ids, and SetSpecHolderHighlight reads that map, so
 * the file must be opened first. A click runs through three steps: OnClick hit-tests a mark and
 * stores the screen point, ProcessOnIdle pops up a list of names there, and listView_ItemActivate
 * writes attribute text. SpecHolder_PointMonitor refreshes marks and names as the cursor moves,
 * and the command start and end handlers detach and reattach it around each command.
 */
using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static EVNETO.Command.Helper.UnmanagedFunc;
using IJEApp = EVNETO.Common.IJEApp;

namespace EVNETO.Command.PatternBox
{
    using Point = System.Drawing.Point;

    internal class CmdSpecHolder : EVNETO.Common.BaseCommand
    {

#region field

        /// <summary>
        /// The single modeless dialog instance. OnCommand disposes any previous one before creating
        /// a new one, and SetSpecHolderHighlight brings it to the front when it finishes.
        /// </summary>
        public static FormSpecHolder _formSpecHolder = null;

        /// <summary>
        /// Maps a pattern-box member number to the block references carrying it. It also holds any
        /// model-space entities whose Segment xdata points at one of those references.
        /// OpenPatternFile clears and rebuilds it, and SetSpecHolderHighlight reads it.
        /// </summary>
        private static Dictionary<int, List<ObjectId>> _groupMembers = new Dictionary<int, List<ObjectId>>();

        /// <summary>
        /// Screen coordinates of the last click that OnClick accepted. They are kept so that
        /// ProcessOnIdle can open the drop-down list at that spot after the click handler has
        /// returned.
        /// </summary>
        public static POINT ScreenPt
        {
            get; set;
        }

#endregion field

#region method

        /// <summary>
        /// スペックホルダ
        /// </summary>
        [Valrolio.Quavirel.Runtime.CommandMethod("IJE", "SpecHolder",
                                    Valrolio.Quavirel.Runtime.CommandFlags.NoPaperSpace)]
        public override void OnCommand()
        {
            try
            {
                // If Init fails the command returns without showing the form, and Exit in the
                // finally block still runs.
                if (!Init()) return;

                Document acDoc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                // Disposing the old form first keeps a single dialog open when the command is run
                // again.
                if (_formSpecHolder != null)
                {
                    _formSpecHolder.Dispose();
                    _formSpecHolder = null;
                }
                _formSpecHolder = new FormSpecHolder();
                // Passing the document window as owner ties the modeless form to that window.
                _formSpecHolder.Show(acDoc.Window);

            }
            catch (Exception ex)
            {
                // Errors are logged as fatal and shown in a message box; Exit still runs
                // afterwards.
                IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                EVNETO.Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "スペックホルダ", ex.Message);
            }
            finally
            {
                Exit();
            }


        }

        /// <summary>
        /// スペックホルダ編集モードへ
        /// </summary>
        /// <param name="prvPatternFile"></param>
        public static void BackSpecHolderMode(string prvPatternFile)
        {
            try
            {
                Editor edi = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;

                // A null or empty name means there is nothing to close.
                if (!string.IsNullOrEmpty(prvPatternFile))
                {
                    foreach (Document doc in Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager)
                    {
                        // Names are compared as lowercased full paths, so prvPatternFile must
                        // already be a lowercased full path to match. For example, a document
                        // named "C:\Pat\A.dwg" matches only "c:\pat\a.dwg".
                        string localPath = Path.GetFullPath(doc.Name.ToLower()).ToLower();

                        if (localPath == prvPatternFile)
                        {
                            // Unsaved edits in that document are discarded. The loop stops at the
                            // first match, so at most one document is closed.
                            doc.CloseAndDiscard();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                EVNETO.Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "スペックホルダ", ex.Message);
            }
        }

        /// <summary>
        /// パターンボックスファイルを開く
        /// </summary>
        /// <param name="patternFile"></param>
        /// <param name="prvPatternFile"></param>
        /// <returns></returns>
        public static bool OpenPatternFile(string patternFile, string prvPatternFile)
        {
            try
            {
                // When the same file is requested, it is only made active again instead of being
                // reopened. This check compares the raw strings, case included, unlike the
                // lowercased path comparison inside the loops.
                if (patternFile == prvPatternFile)
                {
                    foreach (Document doc in Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager)
                    {
                        string localPath = Path.GetFullPath(doc.Name.ToLower()).ToLower();
                        if (localPath == prvPatternFile)
                        {
                            // 編集モードの切り替え
                            Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = doc;
                            break;
                        }
                    }
                }
                else
                {
                    // Before another file opens, the previous pattern file is closed without
                    // saving, as in BackSpecHolderMode.
                    if (!string.IsNullOrEmpty(prvPatternFile))
                    {
                        foreach (Document doc in Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager)
                        {
                            string localPath = Path.GetFullPath(doc.Name.ToLower()).ToLower();
                            if (localPath == prvPatternFile)
                            {
                                doc.CloseAndDiscard();
                                break;
                            }
                        }
                    }
                    Document dwg = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.Open(patternFile);
                    // A null document ends the method with false. Every other path returns true,
                    // including one that ends in a caught exception.
                    if (dwg == null)
                        return false;
                    // The opened file becomes the active document, which the grouping below reads.
                    Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = dwg;
                    // TileMode true switches the drawing to model space. The queued ZOOM E runs
                    // after this call returns and fits the drawing extents in the view.
                    dwg.Database.TileMode = true;
                    dwg.SendStringToExecute("ZOOM\nE\n", true, false, false);
                }

                // The grouping is rebuilt from scratch for the document that is active now, so
                // numbers from an earlier file do not linger.
                _groupMembers.Clear();

                // doc2 is the active document after either branch: the reactivated file or the
                // newly opened one.
                Document doc2 = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // The transaction only reads objects and is not committed, so disposing it leaves
                // the drawing unchanged.
                using (Transaction trans = doc2.TransactionManager.StartTransaction())
                {  //トランザクションを開始して図面を操作する準備

                    //ブロック参照を集める
                    List<ObjectId> ids = SelectAllBlockReferences(doc2);

                    //パターンボックスの情報の取得
                    foreach (ObjectId id in ids)
                    {
                        // A negative number means the reference is not a pattern-box member, so it
                        // is skipped. Members are grouped by that number.
                        int id_number = SpecHolderManager.GetPatternBoxMember(trans.GetObject(id, OpenMode.ForRead));
                        if (id_number >= 0)
                        {
                            var list = _groupMembers.ContainsKey(id_number) ? _groupMembers[id_number] : new List<ObjectId>();
                            list.Add(id);
                            // A repeated number adds the reference to the group already stored
                            // for that number.
                            _groupMembers[id_number] = list;
                        }
                    }
                    //ビューポートの情報の取得
                    foreach (Entity current in EVNETO.Common.Utility.DwgInfoUtils.IterateModelSpace(trans, doc2.Database, false))
                    {
                        // Entities carrying Segment xdata are attached to the group of the block
                        // reference they point at, so highlighting that group also highlights
                        // them.
                        if (XDataUtility.HasXData(current, typeof(EVNETO.PageObject.Segment).Name))
                        {
                            ResultBuffer rb = XDataUtility.GetXData(current, typeof(EVNETO.PageObject.Segment).Name);
                            TypedValue[] values = rb.AsArray();
                            // Entries with fewer than three values are ignored. The second value
                            // holds the referenced object's handle as hexadecimal text.
                            if (values.Count() >= 3)
                            {
                                string backUpData = XDataUtility.GetXDataValue(values[1], "");
                                if (!string.IsNullOrEmpty(backUpData))
                                {
                                    // The text is parsed in base 16; for example, "1A3" gives
                                    // handle 419. The handle is then resolved to an ObjectId
                                    // without creating one when it is absent.
                                    Handle oHandle = new Handle(Convert.ToInt64(backUpData, 16));
                                    ObjectId objectId = doc2.Database.GetObjectId(false, oHandle, 0);

                                    // The entity joins only the first group whose list holds that
                                    // reference. If no group holds it, the entity is left out of
                                    // all groups.
                                    foreach (var pair in _groupMembers)
                                    {
                                        if (pair.Value.Contains(objectId))
                                        {
                                            pair.Value.Add(current.ObjectId);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Focus returns to the drawing window once grouping finishes.
                doc2.Window.Focus();
            }
            catch (Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                EVNETO.Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "スペックホルダ", ex.Message);
            }
            return true;
        }

        /// <summary>
        /// パターンボックスプロパティに名称追加
        /// </summary>
        /// <param name="strPatternBox"></param>
        /// <param name="strPropertyName"></param>
        public static void AddPropertyName(string strPatternBox,string strPropertyName)
        {
            try
            {
                Document acDoc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // All block references found by SelectAllBlockReferences are handed to the manager
                // together with the pattern box name and the property name.
                List<ObjectId> objectIds = SelectAllBlockReferences(acDoc);

                IJEApp.ExtendApplication.SpecHolderManager.Add(acDoc, strPatternBox, strPropertyName, objectIds);

            }
            catch (Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                EVNETO.Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "スペックホルダ", ex.Message);
            }
        }

        /// <summary>
        /// ブロック参照を集める
        /// </summary>
        public static List<ObjectId> SelectAllBlockReferences(Document acDoc)
        {
            // The list starts empty, so callers get an empty list rather than null when the
            // selection finds nothing, is not OK, or throws.
            List<ObjectId> objectIds= new List<ObjectId>();
            try
            {
                #region モデル空間からブロック参照を集める

                // Instの情報
                List<TypedValue> filterList = new List<TypedValue>();
                // DxfCode.Start with "INSERT" restricts the selection to block references.
                filterList.Add(new TypedValue((int)DxfCode.Start, "INSERT"));

                SelectionFilter filter = new SelectionFilter(filterList.ToArray());
                // SelectAll runs without user picking and uses only the filter.
                PromptSelectionResult acSSPrompt = acDoc.Editor.SelectAll(filter);
                if (acSSPrompt.Status == Valrolio.Quavirel.EditorInput.PromptStatus.OK)
                {
                    objectIds = acSSPrompt.Value.GetObjectIds().ToList();
                }

                #endregion モデル空間からブロック参照を集める
            }
            catch (Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                EVNETO.Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "スペックホルダ", ex.Message);
            }

            return objectIds;
        }

        /// <summary>
        /// 枠線強調表示状態設定
        /// </summary>
        [Valrolio.Quavirel.Runtime.CommandMethod("IJE", "SetSpecHolderHighlight",
                                    Valrolio.Quavirel.Runtime.CommandFlags.Session | Valrolio.Quavirel.Runtime.CommandFlags.NoPaperSpace)]
        public void SetSpecHolderHighlight()
        {
            try
            {
                Document acDoc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                int  gno = -1;

                // The group number is read as text with an empty prompt. Text that is not an
                // integer makes int.Parse throw, and the catch below logs and reports it.
                PromptResult pr = acDoc.Editor.GetString("");

                gno = int.Parse(pr.StringResult);

                // An unknown number returns early and leaves the current highlights as they are;
                // the finally block still brings the form to the front.
                if (!_groupMembers.Keys.Contains(gno))
                    return;

                // Highlighting only changes the display, so the transaction is used for reading
                // and is not committed.
                using (Transaction trans = acDoc.TransactionManager.StartTransaction())
                {  //トランザクションを開始して図面を操作する準備

                    // Every grouped entity is visited: members of the chosen group are highlighted
                    // and all others are unhighlighted, so one group at a time shows highlighted.
                    // For example, gno 2 highlights group 2 and clears groups 0, 1 and 3.
                    foreach(var pair in _groupMembers)
                    {
                        foreach (ObjectId objid in pair.Value)
                        {
                            Entity ent = trans.GetObject(objid, OpenMode.ForRead) as Entity;

                            if(pair.Key == gno)
                            {
                                // 図形の強調表示
                                ent.Highlight();
                            }
                            else
                            {
                                // 図形の強調表示解除
                                ent.Unhighlight();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal("スペックホルダ", ex);
                EVNETO.Common.Interaction.Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", "スペックホルダ", ex.Message);
            }
            finally
            {
                // 前面に表示
                _formSpecHolder.Focus();
            }


        }



        /// <summary>
        /// 画面描画時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void SpecHolder_PointMonitor(object sender, PointMonitorEventArgs e)
        {
            // Runs on each cursor move while subscribed. The sender is the editor, which leads to
            // the document and its database.
            Editor ed = sender as Editor;
            Database db = ed.Document.Database;

            #region カーソル下のオブジェクトのハイライト

            {
                // Ids under the cursor and ids in the current implied selection are gathered
                // separately, and either one can mark a group.
                List<ObjectId> ids = new List<ObjectId>();
                ObjectId[] impliedIds = default(ObjectId[]);
                try
                {
                    #region picked

                    // pickedList (Globalのみ)
                    FullSubentityPath[] pickedLists = e.Context.GetPickedEntities();
                    if (pickedLists != null)
                    {
                        foreach (FullSubentityPath pickedList in pickedLists)
                        {
                            // Each picked path contributes every id along it, so a nested entity
                            // also brings in the references that contain it.
                            ids.AddRange(pickedList.GetObjectIds());
                        }
                    }

                    #endregion picked

                    #region impled

                    PromptSelectionResult psr = ed.SelectImplied();

                    if (psr.Status == Valrolio.Quavirel.EditorInput.PromptStatus.OK)
                    {
                        if(psr.Value != null)
                        {
                            impliedIds = psr.Value.GetObjectIds();
                        }
                    }

                    if (impliedIds == null)
                    {
                        // An empty array replaces null, so the Contains check below also works
                        // when nothing is preselected.
                        impliedIds = new ObjectId[0];
                    }
                    #endregion impled
                }
                catch (Exception)
                {

                }

                // Failures while collecting ids are ignored, and the mark update proceeds with
                // whatever was gathered.
                try
                {
                    #region マウスカーソルの近くにあるマークのハイライト

                    // Without a mark manager the handler returns here, which also skips the name
                    // drawing at the end.
                    if (IJEApp.ExtendApplication.SpecHolderMarkManager == null)
                        return;

                    // Mark positions are cleared and rebuilt on each call, so a mark stays only
                    // while its group is under the cursor or selected.
                    IJEApp.ExtendApplication.SpecHolderMarkManager.ClearSpecHolderMarkPosition(ed.Document);

                    List<ObjectId> pbGroupIds = IJEApp.ExtendApplication.SpecHolderMarkManager.GetPatternBoxGroupIds(ed.Document.Database);

                    // キーの一覧がなければ スペックホルダ設定をしていないので ここで終了
                    foreach (ObjectId groupId in pbGroupIds)
                    {
                        List<ObjectId> groupMembers = IJEApp.ExtendApplication.SpecHolderMarkManager.GetGroupMemberIds(groupId);

                        // A group gets a mark when any of its members is under the cursor or in
                        // the implied selection. The mark is placed at the group's first member,
                        // which exists because Any found one.
                        if (groupMembers.Any(x => ids.Contains(x) || impliedIds.Contains(x)))
                        {
                            IJEApp.ExtendApplication.SpecHolderMarkManager.AddSpecHolderMarkPosition(ed.Document, groupMembers.First());
                        }
                    }

                    #endregion マウスカーソルの近くにあるマークのハイライト
                }
                catch (Exception)
                {

                }
            }
            #endregion カーソル下のオブジェクトのハイライト

            #region スペックホルダの名称表示

            // Names are drawn on every call that reaches this point, whether or not a group was
            // marked.
            IJEApp.ExtendApplication.SpecHolderMarkManager?.DrawSpecHolderName(ed.Document, e);

            #endregion スペックホルダの名称表示



        }

        /// <summary>
        /// クリック時処理
        /// </summary>
        /// <param name="acDoc"></param>
        /// <param name="screen_x"></param>
        /// <param name="screen_y"></param>
        /// <returns></returns>
        public static bool OnClick(Document acDoc, int screen_x, int screen_y)
        {
            // With no marks shown, the click is not handled and false is returned.
            if (IJEApp.ExtendApplication.SpecHolderMarkManager.GetSpecHolderMarkPositionCount(acDoc) == 0)
                return false;

            POINT l_pt = new POINT();
            l_pt.x = screen_x;
            l_pt.y = screen_y;
            // The raw screen point is saved before conversion, because ProcessOnIdle places the
            // drop-down there.
            ScreenPt = l_pt;

            // ScreenToClient converts l_pt in place to coordinates relative to the drawing window.
            // PointToWorld then maps those coordinates to a world point for the hit test.
            ScreenToClient(acDoc.Editor.Document.Window.Handle, ref l_pt);

            var pt = new Point(l_pt.x, l_pt.y);
            Valrolio.Quavirel.Geometry.Point3d cursorPos = acDoc.Editor.PointToWorld(pt);

            if (IJEApp.ExtendApplication.SpecHolderMarkManager.HitSpecHolderMarkPosition(acDoc, cursorPos))
            {
                // The list is not opened inside the click handler. ProcessOnIdle is registered to
                // run on idle, and true reports the click as handled.
                IJEApp.AppIdleManager.Instance.Regist(new EventHandler(ProcessOnIdle));
                return true;
            }

            return false;
        }

        /// <summary>
        /// アイドル処理時 (for listbox)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void ProcessOnIdle(object sender, EventArgs e)
        {
            // Detaching from the Idle event first makes the handler run once per registration,
            // even when a later step returns early.
            Valrolio.Quavirel.ApplicationServices.Core.Application.Idle -= new EventHandler(ProcessOnIdle);

            var keys = IJEApp.ExtendApplication.SpecHolderManager.Keys;

            List<string> names;

            // HitPatternBox.Value.Key names the clicked pattern box in the spec holder manager. If
            // that name is not a key, the method returns without showing a list.
            if (!keys.Contains(IJEApp.ExtendApplication.SpecHolderMarkManager.HitPatternBox.Value.Key))
                return;

            names = new List<string>();


            var patternbox = IJEApp.ExtendApplication.SpecHolderManager[IJEApp.ExtendApplication.SpecHolderMarkManager.HitPatternBox.Value.Key];

            // names stays an empty list when the lookup gives null, which leads to the else branch
            // below.
            if(patternbox != null)
                names = patternbox.Keys; 

            if (names.Count > 0)
            {

                //コントロール作成
                var items = names.Select(x => new ListViewItem(x, 0)).ToArray();
                var listView = new System.Windows.Forms.ListView();
                listView.View = System.Windows.Forms.View.SmallIcon;
                listView.MultiSelect = false;
                listView.FullRowSelect = true;
                listView.Items.AddRange(items);
                // リストが5個以下のとき画面の大きさが不適切になるバグ修正
                listView.Height = items.Take(5).Last().Bounds.Bottom + listView.Margin.Top;
                listView.HotTracking = true;
                // A single click activates an item and raises ItemActivate, which writes the
                // attributes.
                listView.Activation = System.Windows.Forms.ItemActivation.OneClick;
                listView.ItemActivate += listView_ItemActivate;

                var dropDown = new ToolStripDropDown();
                // Turning off AutoSize and clearing margins and padding on both the drop-down and
                // the host lets the drop-down take exactly the list view's size.
                dropDown.AutoSize = false;
                dropDown.Margin = System.Windows.Forms.Padding.Empty;
                dropDown.Padding = System.Windows.Forms.Padding.Empty;
                var host = new ToolStripControlHost(listView);
                host.Margin = System.Windows.Forms.Padding.Empty;
                host.Padding = System.Windows.Forms.Padding.Empty;
                host.AutoSize = false;
                host.Size = listView.Size;
                dropDown.Size = listView.Size;
                dropDown.Items.Add(host);
                // However the drop-down closes, including after a selection, the close ends the
                // mark click state through EndSpecHolderClicked.
                dropDown.Closed += new ToolStripDropDownClosedEventHandler(ToolStripDropDownClosedEventHandler);
                // The drop-down opens at the screen point saved by OnClick.
                dropDown.Show(ScreenPt.x, ScreenPt.y);
            }
            else
            {
                // With no property names there is nothing to choose, so the click state ends at
                // once.
                EndSpecHolderClicked();
            }


        }

        /// <summary>
        /// リスト選択時イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected static void listView_ItemActivate(object sender, EventArgs e)
        {
            var listView = sender as ListView;
            // MultiSelect is off, so the activated item is the only selected one.
            string name = listView.SelectedItems[0].Text;
            var dropDown = listView.Parent as ToolStripDropDown;
            listView.SelectedIndexChanged -= new EventHandler(listView_ItemActivate);

            // Closing raises the Closed event, which ends the click state before the attributes
            // are written.
            dropDown.Close();

            // A missing pattern box or property name ends the method without changing the drawing.
            var packHeader = IJEApp.ExtendApplication.SpecHolderManager[IJEApp.ExtendApplication.SpecHolderMarkManager.HitPatternBox.Value.Key];
            if (packHeader == null)
                return;
            var propertyName = packHeader[name];
            if (propertyName == null)
                return;

            // The key of HitPatternBox is the id of the clicked group. Its value's Key is what
            // indexes the spec holder manager above.
            var pair = IJEApp.ExtendApplication.SpecHolderMarkManager.HitPatternBox;
            Document acDoc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            if (pair.Key.IsValid)
            {
                // The document is locked because this runs from a form event, outside any command,
                // and writes to the database.
                using (acDoc.LockDocument())
                using (Transaction trans = acDoc.TransactionManager.StartTransaction())
                {
                    var patternBox = trans.GetObject(pair.Key, OpenMode.ForRead) as Group;

                    if(patternBox != null)
                    {
                        // グループのメンバ分繰り返し
                        foreach (ObjectId item in patternBox.GetAllEntityIds())
                        {
                            // Only block references in the group are considered; other member
                            // types are skipped.
                            var br = trans.GetObject(item, OpenMode.ForRead) as BlockReference;
                            if (br == null)
                                continue;

                            if (XDataUtility.HasXData(br, SpecHolderMarkManager.APP_PATTERNBOX_MEMBER))
                            {
                                var rb_patternSymbol = XDataUtility.GetXData(br, SpecHolderMarkManager.APP_PATTERNBOX_MEMBER);

                                // The member number is the second xdata value. It is -1 when it
                                // cannot be read, so such a reference matches no pattern symbol.
                                int id_number = XDataUtility.GetXDataValue<int>(rb_patternSymbol.AsArray()[1], -1);

                                foreach (var pair2 in propertyName.PatternSymbols)
                                {
                                    // A pattern symbol whose key equals the member number supplies
                                    // attribute values for this reference.
                                    if (pair2.Key == id_number)
                                    {
                                        foreach (ObjectId attId in br.AttributeCollection)
                                        {
                                            var ar = trans.GetObject(attId, OpenMode.ForRead) as AttributeReference;
                                            if (ar == null) continue;

                                            foreach (var att in pair2.Value.AttributeFields)
                                            {
                                                // Tags are compared with ==, so case matters, and
                                                // the first matching field wins. For example, a
                                                // field tagged SIZE with text "100" sets the SIZE
                                                // attribute of each matching reference to "100".
                                                if (ar.Tag == att.Tag)
                                                {
                                                    // Only attributes that are changed are opened for
                                                    // write; the rest stay read-only.
                                                    ar.UpgradeOpen();
                                                    ar.TextString = att.TextString;
                                                    break;
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                        
                    }

                    // Commit keeps the attribute changes; disposing the transaction without it
                    // would discard them.
                    trans.Commit();
                }

            }
        }

        /// <summary>
        /// コンテキストメニュー終了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void ToolStripDropDownClosedEventHandler(object sender, ToolStripDropDownClosedEventArgs e)
        {
            EndSpecHolderClicked();
        }

        /// <summary>
        /// スペックホルダのマーク処理を終える
        /// </summary>
        private static void EndSpecHolderClicked()
        {
            Document document = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Without an active document there is nothing to reset.
            if (document == null)
                return;

            // スペックホルダーマーク クリック
            IJEApp.ExtendApplication.SpecHolderMarkManager.SetSpecHolderMarkClicked(document, false);
            // Focus returns to the drawing window after the clicked flag is cleared.
            document.Window.Focus();
        }

        /// <summary>
        /// コマンド開始時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void SpecHolder_CommandWillStart(object sender, Valrolio.Quavirel.ApplicationServices.CommandEventArgs e)
        {
            Document document = (Document)sender;
            // The point monitor is detached while a command runs, so mark and name updates pause
            // during commands.
            document.Editor.PointMonitor -= new PointMonitorEventHandler(SpecHolder_PointMonitor);
        }

        /// <summary>
        /// コマンド終了時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void SpecHolder_CommandEnded(object sender, Valrolio.Quavirel.ApplicationServices.CommandEventArgs e)
        {
            Document document = (Document)sender;
            // Reattaching after a command restores the monitor. Each += adds another subscription,
            // so detach and attach must stay paired, or the monitor would run more than once per
            // cursor move.
            document.Editor.PointMonitor += new PointMonitorEventHandler(SpecHolder_PointMonitor);
        }

#endregion method

    }
}
