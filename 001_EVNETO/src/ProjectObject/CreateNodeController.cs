/*
 * Implements the project tree's create and edit commands for project, folder and page nodes. A
 * caller builds one of these objects, usually with the selected node's ID, then calls Execute.
 * Execute runs the subclass's IsValid and, only if that passes, its Create. Most IsValid overrides
 * resolve the selection into _curNode, which Create then relies on. Create prepares a node and
 * shows its settings form through InternalCreate; on OK a callback writes the node through the
 * shared ProjectTreeManager. Page creation also edits, saves and reopens the page's drawing file,
 * and page editing reads drawing attributes before the form and writes them back afterwards.
 */
using EVNETO.Cabinet;
using EVNETO.Command.Helper;
using EVNETO.Common;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Interaction;
using EVNETO.Common.Page;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.DBManager;
using EVNETO.GUI;
using EVNETO.PageObject;
using Valrolio.Quavirel.ApplicationServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.ProjectObject
{


    /// <summary>
    /// プロジェクト管理画面で行う各操作について送出するイベント
    /// </summary>
    public abstract class NodeCreator
    {
        /// <summary>
        /// Taken from the singleton when the object is constructed, and used by every subclass for
        /// database and tree operations.
        /// </summary>
        protected ProjectTreeManager _manager = SystemManager.Instance.ProjectTreeManager;
        /// <summary>
        /// Only the creators' callbacks set this, and only after the manager accepts the new node;
        /// editors never set it, so on a fresh instance it stays null.
        /// </summary>
        protected NodeId _createNodeId;       //!< 作成したノードのID
        /// <summary>
        /// ID of the tree node selected when the command was built; the parameterless constructor
        /// leaves it null, which IsValidNode rejects.
        /// </summary>
        protected NodeId _tvNode;

        /// <summary>
        /// Create implementations dereference this without checking, so Create must run only after
        /// a successful IsValid, which is the order Execute enforces.
        /// </summary>
        protected BaseNode _curNode = null;   //!< IsValidでセットされた現在のノード

        /// <summary>
        /// Only PageCreator reads copyPath and copyName; it copies them onto the new page, so
        /// copyName becomes the page's initial name.
        /// </summary>
        public string copyPath = "";

        public string copyName = "";

        /// <summary>
        /// Passed by PageCreator to CopyDefaultNode; false keeps the page's own Info instead of
        /// taking the project's.
        /// </summary>
        public bool updateInfo = true;


        /// <summary>
        /// Must report whether the command can run; overrides show their own error message before
        /// returning false.
        /// </summary>
        protected abstract bool IsValid();
        /// <summary>
        /// Builds or edits the node and returns true only when the change was stored.
        /// </summary>
        protected abstract bool Create(string tail);
        protected NodeCreator(){}
        protected NodeCreator(NodeId nodeId)
        {
            _tvNode = nodeId;
        }

        /// <param name="tail">名称（ファイルインポート時に使用）</param>
        public bool Execute(string tail = "")
        {
            // The user-facing message comes from IsValid; here the failure is only logged, and
            // Create is skipped.
            if (!IsValid())
            {
                SystemManager.Instance.LOGGER.Fatal("実行条件を満たしていない");
                return false;
            }

            return Create(tail);
        }


        /// <summary>
        /// 作成したノードのIDを取得
        /// </summary>
        /// <returns></returns>
        public NodeId GetCreateNodeId()
        {
            return this._createNodeId;
        }


        /// <summary>
        /// Shows errmsg and fails when there is no selected ID or the ID resolves to no object; on
        /// success it caches the resolved node in _curNode for Create.
        /// </summary>
        protected bool IsValidNode(string errmsg)
        {
            if( _tvNode == null )
            {
                Message.Error(errmsg);
                return false;
            }

            _curNode = _tvNode.GetObject();
            if ( _curNode == null )
            {
                Message.Error(errmsg);
                return false;
            }

            return true;
        }


        public DialogResult ShowForm(BaseSetting setting)
        {
            FormSetting form = new FormSetting(setting);
            return form.ShowDialog();
        }

        /// <summary>
        /// Makes dest inherit the style settings and standard of source and become its child by
        /// pointing dest's parent ID at source; Info is shared only when isUpdatedInfo is true.
        /// </summary>
        public static void CopyDefaultNode(BaseNode source, BaseNode dest, bool isUpdatedInfo = true)
        {
            dest.StyleLineNumber = source.StyleLineNumber;
            dest.StyleType = source.StyleType;
            dest.StyleContactTable = source.StyleContactTable;
            dest.StyleSymbol = source.StyleSymbol;
            dest.Standard = source.Standard;
            dest.Id.Parent = source.Id;
            if (isUpdatedInfo)
                dest.Info = source.Info;
        }

        /// <summary>
        /// Shows the settings form modally and runs funcExecute only on OK, returning its result;
        /// Cancel returns false without touching the manager.
        /// </summary>
        protected virtual bool InternalCreate( BaseSetting ctrl, BaseNode nodeItem, string errMsg, Func<BaseNode, bool> funcExecute)
        {
            DialogResult result = this.ShowForm(ctrl);

            bool bRet = false;
            if (result == DialogResult.OK)
            {
                SystemManager.Instance.LOGGER.DebugFormat("ノードの追加。ID={0}:名称={1}",nodeItem.Id.Id, nodeItem.Name);
                bRet = funcExecute(nodeItem);
            }
            return bRet;

        }

    }




    /// <summary>
    /// Creates a top-level project, so it needs no selected node and IsValid always passes.
    /// </summary>
    public class ProjectCreator : NodeCreator
    {


        protected override bool IsValid()
        {
            return true;
        }




        protected override bool Create(string tail)
        {
            SystemManager.Instance.LOGGER.Info("Start");

            // Any open work database is closed first so that the dummy database opened next
            // becomes the current one while the form is shown.
            if ( _manager.CurrentWorkDB != null )
            {
                SystemManager.Instance.LOGGER.Debug("カレントDBを閉じる");
                _manager.CloseWorkDb();
            }

            // If the dummy database cannot be opened, no form is shown and creation fails.
            if( ! _manager.OpenDummyDB() )
            {
                SystemManager.Instance.LOGGER.Error("DBが開けない");
                return false;
            }

            ProjectNode node = new ProjectNode();
            ProjectSetting ctrl = new ProjectSetting(node, FormSetting.ExecMode.New);
            DialogResult result = this.ShowForm(ctrl);

            // ここではまだDBは開いている
            _manager.CloseWorkDb();

            bool bRet = false;

            if (result == DialogResult.OK)
            {
                SystemManager.Instance.LOGGER.DebugFormat("プロジェクト追加。ID={0}:名称={1}", node.Id.Id, node.Name);
                // The node edited by the form replaces the local instance before it is added.
                node = ctrl.projectNode;
                // On failure the user sees an error and _createNodeId keeps its previous value.
                if ( _manager.AddProject(node) )
                {
                    _createNodeId = node.Id;
                    bRet = true;

                }
                else
                {
                    SystemManager.Instance.LOGGER.Error("プロジェクト作成失敗");
                    Message.Error("プロジェクトの作成に失敗しました。");
                }
            }
            SystemManager.Instance.LOGGER.InfoFormat("End {0}", bRet);
            return bRet;
        }
    }


    /// <summary>
    /// Adds a folder under the selected project or folder, taking its style defaults from that
    /// node.
    /// </summary>
    public class FolderCreator : NodeCreator
    {
        public FolderCreator(NodeId node) : base(node)
        {
        }

        protected override bool IsValid()
        {
            return IsValidNode("プロジェクト、またはフォルダを選択してから実行して下さい。");
        }

        protected override bool Create(string tail)
        {
            FolderNode folder = new FolderNode();
            CopyDefaultNode(_curNode, folder, true);
            FolderSetting ctrl = new FolderSetting(folder, FormSetting.ExecMode.New);
            return InternalCreate(ctrl, folder, "フォルダの作成に失敗しました。", (BaseNode nd) =>
            {
                folder = ctrl.folderNode;
                // nd is the folder object handed to InternalCreate; it is added as a child of the
                // selected node.
                if (_manager.AddNode(nd, _curNode))
                {
                    _createNodeId = nd.Id;
                    return true;
                }
                return false;
            });
        }
    }


    /// <summary>
    /// Adds a page whose drawing file is then prepared: its frame is replaced, circuit symbols get
    /// the page location, scale is set, and plot settings are kept.
    /// </summary>
    public class PageCreator : NodeCreator
    { 
        /// <summary>
        /// この値がtrueのとき、既存ページ図面をBulkImportで取り込むモード（CopyTabPageでは本プロパティはfalse）
        /// 
        /// </summary>
        public bool IsBatchImport = false;

        /// <summary>
        /// When set, Create reuses this object instead of a new PageNode, and InternalCreate skips
        /// the form and stores it directly.
        /// </summary>
        public PageNode PageNode;

        public PageCreator(NodeId node) : base(node)
        {
        }

        protected override bool IsValid()
        {
            return IsValidNode("プロジェクト、またはフォルダを選択してから実行して下さい。");
        }

        protected override bool Create(string tail)
        {
            PageNode page = PageNode;
            if( page == null ) page = new PageNode();
            // A fresh ID is assigned even to a preset PageNode, so it is always stored as a new
            // node.
            page.Id = new NodeId();
            page.Id.Type = NodeId.NodeObjectType.Page;
            page.copyPath = copyPath;
            page.Name = copyName;
            // Defaults come from the owning project rather than the selected folder; the parent
            // set by this call is replaced two lines below.
            CopyDefaultNode(_curNode.Id.GetParentProjectId().GetObject(), page, updateInfo);
            // Numbering continues from the manager's last page; for example, with a last page of
            // 12 the new page gets 13.
            page.PageNumber = _manager.GetLastPageNumber() + 1;
            // Selecting a page makes the new page its sibling by taking that page's parent;
            // selecting a project or folder makes the new page its child.
            page.Id.Parent = (_curNode.Id.Type == NodeId.NodeObjectType.Page) ? _curNode.Id.Parent : _curNode.Id;
            PageSetting ctrl = new PageSetting(page, FormSetting.ExecMode.New, tail);
            return InternalCreate(ctrl, page, "ページの作成に失敗しました。", (BaseNode nd) =>
            {
                page = ctrl.pageNode;
                if (_manager.AddNode(nd, _curNode))
                {
                    // Page numbers are recalculated in the work database after the insert.
                    _manager.UpdatePageNo(_manager.CurrentWorkDB);
                    _createNodeId = nd.Id;

                    // 図面プロット情報の再設定が必要なため、取り込む前に今の情報を保持しておく
                    var oSaveNames = DwgDictionaryUtils.GetDwgPlotSettingNames(page.ZuwakuPath);

                    // 非同期？でDBを取り込んでからでないと、DeleteLayerObjectが効かない
                    Document doc;
                    // The drawing is edited as a side database rather than an open document. If
                    // any step in the transaction throws, the transaction is aborted and the
                    // exception swallowed, so the file is still saved and the callback still
                    // returns true.
                    using (CadDatabase db = new CadDatabase(false))
                    {
                        db.ReadDwgFile(page.GetDwgFullPath(), System.IO.FileShare.Write, true, "");
                        using (Valrolio.Quavirel.DatabaseServices.Transaction tr = db.StartTransaction())
                        {
                            try
                            {
                                // ページ図面のバージョン用IDを設定する
                                DwgDictionaryUtils.SaveFileInfoDictionary(tr, db.Database, "2015060501");
                                // 図枠を読み込み、置き変える
                                InsertZuwaku(tr, db, page.ZuwakuPath, page);
                                // 回路記号にロケーション指示を適用する
                                SetLocationToAllCircuitSymbols(tr, db.Database, _createNodeId.Id, page.Location);
                                // 縮尺を調整する
                                double scale = page.ScaleNumerator / page.ScaleDenominator;
                                // The scale is numerator divided by denominator, e.g. 1 and 50
                                // give 0.02; both are doubles, so a zero denominator yields
                                // infinity or NaN rather than an exception.
                                CabinetManager.SetShapeScale(tr, db.Database, page.Id.Id, scale);
                                tr.Commit();
                            }
                            catch
                            {
                                tr.Abort();
                            }
                        }
                        // Saves the side database before it is disposed, so the document opened
                        // below sees the edits.
                        db.Save();
                    }

                    // The saved file is reopened as a document and made active so the plot setting
                    // names captured before the edit can be written back.
                    doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.Open(page.GetDwgFullPath());

                    // 保存したプロット情報の復元
                    Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = doc;
                    using (doc.LockDocument())
                    {
                        // ISAVEBAK is held at 1 for the SaveAs below.
                        using( new TemporarySysVar("ISAVEBAK", 1))
                        { 
                            using(Valrolio.Quavirel.DatabaseServices.Transaction tr = doc.TransactionManager.StartTransaction())
                            {
                                // 呼出し元を参照
                                // 呼出し元で図面が変更されて、上書き保存できないモーダルになることを抑止
                                DwgInfoUtils.SetSnapGrid();
                                // A failure here is only reported; the transaction is still
                                // committed and the drawing saved.
                                if (!DwgDictionaryUtils.SetPlotSetting(tr, doc.Database, oSaveNames))
                                {
                                    Message.Error("図枠の挿入に成功しましたが、印刷レイアウト設定の更新に失敗しました。\n手動でレイアウト設定を定義してください。");

                                }
                                tr.Commit();
                            }
                            // Saves over the document's own file in the current drawing format.
                            doc.Database.SaveAs(doc.Name, true, Valrolio.Quavirel.DatabaseServices.DwgVersion.Current, doc.Database.SecurityParameters);
                        }
                    }

                    // During bulk import each page is closed after saving so documents do not pile
                    // up; otherwise it stays open for the user.
                    if (IsBatchImport)
                    {
                        doc.CloseAndDiscard();
                    }

                    return true;
                }
                return false;
            });
        }


        /// <summary>
        /// Does nothing and returns true when the frame file is missing. Otherwise it removes
        /// entities on the Zuwaku layer, inserts the new frame at the identity transform, and zooms
        /// to its extent; it returns false only when the insert returns null.
        /// </summary>
        private bool InsertZuwaku(Valrolio.Quavirel.DatabaseServices.Transaction tr, CadDatabase db, string zuwakuPath, PageNode page)
        {
            // CAD図面図面へ図枠を挿入
            if (File.Exists(zuwakuPath))
            {
                SystemManager.Instance.LOGGER.DebugFormat("■図枠読込。[{0}]", zuwakuPath);

                // 図枠挿入/置換 
                // CAD図面下部に配置
                if (File.Exists(zuwakuPath))
                {
                    DeleteLayerObject(tr, db.Database);
                }

                ZuwakuFactory fact = new ZuwakuFactory();
                var zwk = fact.Insert(tr, db.Database, Valrolio.Quavirel.Geometry.Matrix3d.Identity, page, zuwakuPath);
                if (zwk != null)
                {
                    SystemManager.Instance.LOGGER.Debug("図枠読込完了");
                    ViewUtility.ZoomExt(db.Database, zwk.Extent);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks model space and deletes every entity on the Zuwaku layer through ZuwakuSymbol,
        /// saving each deletion in the caller's transaction; a drawing without that layer is left
        /// unchanged.
        /// </summary>
        private void DeleteLayerObject(Valrolio.Quavirel.DatabaseServices.Transaction tr, Valrolio.Quavirel.DatabaseServices.Database db)
        {
            using (Valrolio.Quavirel.DatabaseServices.LayerTable dgLayTbl =
                (Valrolio.Quavirel.DatabaseServices.LayerTable)tr.GetObject(db.LayerTableId,
                                                                    Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead))
            {

                if (dgLayTbl.Has("Zuwaku"))
                {
                    Valrolio.Quavirel.DatabaseServices.ObjectId id = dgLayTbl["Zuwaku"];

                    using (Valrolio.Quavirel.DatabaseServices.BlockTable bTbl =
                        tr.GetObject(db.BlockTableId, Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead)
                            as Valrolio.Quavirel.DatabaseServices.BlockTable)
                    {
                        Valrolio.Quavirel.DatabaseServices.ObjectId objId = bTbl[Valrolio.Quavirel.DatabaseServices.BlockTableRecord.ModelSpace];

                        using (Valrolio.Quavirel.DatabaseServices.BlockTableRecord blockTableRecord =
                            tr.GetObject(objId, Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead)
                                as Valrolio.Quavirel.DatabaseServices.BlockTableRecord)
                        {
                            if (blockTableRecord != null)
                            {
                                foreach (Valrolio.Quavirel.DatabaseServices.ObjectId OId in blockTableRecord)
                                {
                                    using (Valrolio.Quavirel.DatabaseServices.Entity ent =
                                        tr.GetObject(OId, Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead)
                                            as Valrolio.Quavirel.DatabaseServices.Entity)
                                    {
                                        if (ent != null && ent.LayerId == id)
                                        {
                                            ZuwakuSymbol zwk = new ZuwakuSymbol(ent.ObjectId);
                                            zwk.Delete();
                                            zwk.AppSave(tr, db);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// For each model-space entity it tries CircuitSymbol, then SimpleTwistSymbol, then
        /// StretchCircuitSymbol, and sets location on the first type that reports IsCircuitSymbol.
        /// </summary>
        private void SetLocationToAllCircuitSymbols(Valrolio.Quavirel.DatabaseServices.Transaction tr, Valrolio.Quavirel.DatabaseServices.Database db,
            long pageNodeId, string location)
        {
            //
            // DBブロック(全ブロック
            //
            var bTbl = tr.GetObject(db.BlockTableId, Valrolio.Quavirel.DatabaseServices.OpenMode.ForRead) 
                        as Valrolio.Quavirel.DatabaseServices.BlockTable;
            // A missing block table or model space record ends the method silently, leaving
            // symbols unchanged.
            if( bTbl == null )
            {
                return;
            }

            // ブロック記号
            var bTblRcd = tr.GetObject(bTbl[Valrolio.Quavirel.DatabaseServices.BlockTableRecord.ModelSpace], 
                                        Valrolio.Quavirel.DatabaseServices.OpenMode.ForWrite) 
                            as Valrolio.Quavirel.DatabaseServices.BlockTableRecord;
            if( bTblRcd == null )
            {
                return;
            }
            foreach (Valrolio.Quavirel.DatabaseServices.ObjectId btrdOId in bTblRcd)
            {
                // ブロック接続線
                CircuitSymbol ss = new CircuitSymbol(btrdOId, pageNodeId);
                // A later type is tried only when the previous one loaded but was not a circuit
                // symbol; if a load fails, the chain stops for that entity.
                if (ss.AppLoad(tr, db))
                {
                    if (ss.IsCircuitSymbol())
                    {
                        ss.SetLocation(tr, db, location);
                    }
                    else
                    {
                        SimpleTwistSymbol ss2 = new SimpleTwistSymbol(btrdOId, pageNodeId);
                        if (ss2.AppLoad(tr, db))
                        {
                            if (ss2.IsCircuitSymbol())
                            {
                                ss2.SetLocation(tr, db, location);
                            }
                            else
                            {
                                StretchCircuitSymbol ss3 = new StretchCircuitSymbol(btrdOId, pageNodeId);
                                if (ss3.AppLoad(tr, db))
                                {
                                    if (ss3.IsCircuitSymbol())
                                    {
                                        ss3.SetLocation(tr, db, location);
                                    }
                                }
                            }
                        }
                    }
                }
            }


        }


        /// <summary>
        /// When PageNode is preset, as in bulk import, the form is skipped and the callback runs
        /// immediately; otherwise it behaves like the base version.
        /// </summary>
        protected override bool InternalCreate(BaseSetting ctrl, BaseNode nodeItem, string errMsg, Func<BaseNode, bool> funcExecute)
        {
            bool bRet = false;
            if (PageNode == null)
            {
                DialogResult result = ShowForm(ctrl);

                if (result == DialogResult.OK)
                {
                    SystemManager.Instance.LOGGER.DebugFormat("ノードの追加。ID={0}:名称={1}", nodeItem.Id.Id, nodeItem.Name);
                    bRet = funcExecute(nodeItem);
                }
            }
            else
            {
                SystemManager.Instance.LOGGER.DebugFormat("ノードの追加。ID={0}:名称={1}", nodeItem.Id.Id, nodeItem.Name);
                bRet = funcExecute(nodeItem);
            }
            return bRet;

        }

    }


    /// <summary>
    /// Shares the Execute flow with the creators but updates an existing node, and can look up the
    /// UI tree node so a renamed node shows its new text.
    /// </summary>
    public abstract class NodeEditor : NodeCreator
    {
        protected NodeEditor(NodeId node) : base(node)
        {
        }

        protected TreeNode GetTreeNode(NodeId node)
        {
            return _manager.GetTreeNode(node);
        }


    }




    /// <summary>
    /// Edits the selected project in place through its settings form and refreshes the tree label
    /// after UpdateNode succeeds.
    /// </summary>
    public class ProjectEditor : NodeEditor
    {
        public ProjectEditor(NodeId node) : base(node)
        {
        }

        protected override bool IsValid()
        {
            if (!IsValidNode("プロジェクトを選択して下さい。"))
            {
                return false;
            }

            
            // IsValidNode only checks that the node exists, so the type is checked here.
            if (_curNode.Id.Type != NodeId.NodeObjectType.Project)
            {
                Message.Error("プロジェクトを選択して下さい。");
                return false;
            }

            return true;
        }

        protected override bool Create(string tail)
        {
            ProjectNode node = _curNode as ProjectNode;
            if (node == null)
            {
                SystemManager.Instance.LOGGER.FatalFormat("カレントノードがプロジェクトでない。 ID={0}:TypeE={1}", _curNode.Id.Id, _curNode.Id.GetType().Name);
                return false;
            }

            // Without a matching UI tree node the edit stops before any form is shown.
            TreeNode tn = this.GetTreeNode(_tvNode);
            if (tn == null)
            {
                return false;
            }

            ProjectSetting ctrl = new ProjectSetting(node, FormSetting.ExecMode.Edit);
            return InternalCreate(ctrl, node, "プロジェクトの作成に失敗しました。", (BaseNode nd) =>
            {
                node = ctrl.projectNode;
                if (_manager.UpdateNode(nd))
                {
                    tn.Text = nd.Name;
                    return true;
                }
                return false;
            });
        }


    }


    /// <summary>
    /// Same flow as ProjectEditor, but for folders.
    /// </summary>
    public class FolderEditor : NodeEditor
    {
        public FolderEditor(NodeId node) : base(node)
        {
        }

        protected override bool IsValid()
        {
            if (!IsValidNode("フォルダを選択して下さい。"))
            {
                return false;
            }

            // IsValidNode only checks that the node exists, so the folder type is checked here.
            if (_curNode.Id.Type != NodeId.NodeObjectType.Folder)
            {
                Message.Error("フォルダを選択して下さい。");
                return false;
            }

            return true;
        }

        protected override bool Create(string tail)
        {
            FolderNode node = _curNode as FolderNode;
            if (node == null)
            {
                SystemManager.Instance.LOGGER.FatalFormat("カレントノードがフォルダでない。 ID={0}:TypeE={1}", _curNode.Id.Id, _curNode.Id.GetType().Name);
                return false;
            }
            TreeNode tn = this.GetTreeNode(_tvNode);
            if (tn == null)
            {
                return false;
            }

            FolderSetting ctrl = new FolderSetting(node, FormSetting.ExecMode.Edit);
            return InternalCreate(ctrl, node, "フォルダの作成に失敗しました。", (BaseNode nd) =>
            {
                node = ctrl.folderNode;
                if (_manager.UpdateNode(nd))
                {
                    tn.Text = nd.Name;
                    return true;
                }
                return false;
            });
        }
    }

    /// <summary>
    /// ページの設定（編集）
    /// </summary>
    public class PageEditor : NodeEditor
    {
        public PageEditor(NodeId node) : base(node)
        {
        }

        protected override bool IsValid()
        {
            if (!IsValidNode("ページを選択して下さい。"))
            {
                return false;
            }

            if (_curNode.Id.Type != NodeId.NodeObjectType.Page)
            {
                Message.Error("ページを選択して下さい。");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the drawing's attributes into the node before the form opens, so the form shows
        /// the drawing's current values. After UpdateNode succeeds, it writes the values back into
        /// the drawing and notifies DBTreeManager.
        /// </summary>
        protected override bool Create(string tail)
        {
            PageNode node = _curNode as PageNode;
            if (node == null)
            {
                SystemManager.Instance.LOGGER.FatalFormat("カレントノードがページでない。 ID={0}:TypeE={1}", _curNode.Id.Id, _curNode.Id.GetType().Name);
                return false;
            }

            // This runs before the tree-node check, so the node may be refreshed from the drawing
            // even if the edit is then abandoned.
            GetDrawingAtter(node);

            TreeNode tn = this.GetTreeNode(_tvNode);
            if( tn == null)
            {
                return false;
            }
            PageSetting ctrl = new PageSetting(node, FormSetting.ExecMode.Edit, "");
            return InternalCreate(ctrl, node, "ページの作成に失敗しました。", (BaseNode nd) =>
            {
                node = ctrl.pageNode;
                if (_manager.UpdateNode(nd))
                {
                    tn.Text = nd.Name;
                    // 図面に属性を設定する
                    SetDrawingAtter(node);
                    DBTreeManager.Instance.OnPageEditChanged(node);

                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// An open drawing is read through its live document; a closed one is read from disk into a
        /// side database.
        /// </summary>
        protected void GetDrawingAtter(PageNode page)
        {
            if (page.isOpened())
            {
                SystemManager.Instance.LOGGER.Debug("開いている図面の処理");
                GetDrawingAtterOpenDwg( page );
                
            }
            else
            {
                SystemManager.Instance.LOGGER.Debug("閉じている図面の処理");
                GetDrawingAtterCloseDwg(page);
            }



        }

        /// <summary>
        /// Makes the page's document active, then collects every frame attribute in one
        /// transaction. If collection throws, the error is logged, nothing is added, and the page
        /// node stays unchanged.
        /// </summary>
        protected void GetDrawingAtterOpenDwg(PageNode page)
        {
            var db = page.GetDocument();
            if( db == null )
            {
                SystemManager.Instance.LOGGER.ErrorFormat("ドキュメントが取得出来なかった。ページ={0}", page.Name);
                return;
            }

            Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = db;
            Valrolio.Quavirel.DatabaseServices.Database ijedb = db.Database;
            Valrolio.Quavirel.EditorInput.Editor ed = db.Editor;
            var zwkFact = new ZuwakuFactory();


            // 属性を図面から吸い上げる
            List<TitleBlockInfo> aryInfos = new List<TitleBlockInfo>();
            using (Valrolio.Quavirel.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                try
                {
                    aryInfos.AddRange( zwkFact.GetZuwakuAttrAll(tr, ijedb, ed));
                    tr.Commit();
                }
                catch (Exception ex)
                {
                    tr.Abort();
                    SystemManager.Instance.LOGGER.Error(ex);
                }
            }

            // With no attributes found, the page node keeps its current values.
            if (aryInfos.Count > 0)
            {
                // PageNode試行に吸い上げた属性を反映する
                GetZuwakuData(zwkFact, aryInfos, page );
            }

        }


        /// <summary>
        /// Reads the file without saving it; as in the open-document case, an exception leaves the
        /// list empty and the node unchanged.
        /// </summary>
        protected void GetDrawingAtterCloseDwg(PageNode page)
        {
            // 図面を読み込む                
            using (CadDatabase db = new CadDatabase(false))
            {
                db.ReadDwgFile(page.GetDwgFullPath(), System.IO.FileShare.Write, true, "");
                var zwkFact = new ZuwakuFactory();
                // 属性を図面から吸い上げる
                List<TitleBlockInfo> aryInfos = new List<TitleBlockInfo>();
                using (Valrolio.Quavirel.DatabaseServices.Transaction tr = db.StartTransaction())
                {
                    try
                    {
                        aryInfos.AddRange(zwkFact.GetZuwakuAttrAll(tr, db));
                        tr.Commit();
                    }
                    catch (Exception ex)
                    {
                        tr.Abort();
                        SystemManager.Instance.LOGGER.Error(ex);
                    }
                }

                if (aryInfos.Count > 0)
                {
                    // PageNode試行に吸い上げた属性を反映する
                    GetZuwakuData(zwkFact, aryInfos, page);
                }
            }

        }






        /// <summary>
        /// Builds two callbacks and passes them to SetPageValue, which decides which attributes and
        /// indices to pass. Both callbacks look up the first collected attribute whose tag matches.
        /// </summary>
        protected void GetZuwakuData(ZuwakuFactory zwkFact, List<TitleBlockInfo> ary, PageNode page)
        {
            


            Action<TitleBlockInfo, int> actScale = (att, idx) =>
            {
                var info = ary.Find((TitleBlockInfo r) => { return r.Tag == att.Tag; });
                if (info == null)
                {
                    return;
                }

                // Index 1 sets the scale numerator, 2 the denominator, 4 the description and 5 the
                // location; other indices are ignored. Text that does not parse, such as "1:50",
                // leaves the scale value unchanged, while "50" sets it to 50.
                switch (idx)
                {
                    case 1:
                        double num;
                        if (!double.TryParse(info.TextString, out num))
                        {
                            break;
                        }
                        page.ScaleNumerator = num;
                        break;
                    case 2:
                        double den;
                        if (!double.TryParse(info.TextString, out den))
                        {
                            break;
                        }
                        page.ScaleDenominator = den;
                        break;
                    case 4:// Description
                        page.Description = info.TextString;
                        break;
                    case 5:// Location
                        page.Location = info.TextString;
                        break;

                }
            };

            // 属性
            var actInfo = new Action<TitleBlockInfo, int>((att, idx) =>
            {
                var info = ary.Find((TitleBlockInfo r) => { return r.Tag == att.Tag; });
                if (info == null)
                {
                    return;
                }
                // Copies the attribute text into the page's info list at the index supplied by
                // SetPageValue.
                page.Info.InfoList[idx] = info.TextString;
            });

            TitleBlockFactory fct = new TitleBlockFactory();
            zwkFact.SetPageValue(fct, page, actScale, actInfo);
        }


        /// <summary>
        /// Opens the drawing file and, in one transaction, updates every frame's attributes from
        /// the page and its project, then applies the page scale. Close receives whether the
        /// transaction committed.
        /// </summary>
        public void SetDrawingAtter(PageNode page)
        {
            using ( DWGFileEditor ed = new DWGFileEditor(page.GetDwgFullPath()))
            {
                ed.Open(true);
                bool bRet = false;

                var db = ed.Db;
                using (Valrolio.Quavirel.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    try
                    {

                        ProjectNode projNode = null;
                        projNode = page.Id.GetParentProjectId().GetObject() as ProjectNode;
                        if (projNode == null)
                        {
                            // The throw is caught below, which aborts the transaction and leaves
                            // the drawing unchanged.
                            throw new InvalidOperationException(string.Format("ページからプロジェクトが取得できない。[{0}:{1}]", page.Id.Id, page.Name));
                        }

                        // 属性を設定する
                        var zwkFact = new ZuwakuFactory();
                        System.Collections.Generic.IList<ZuwakuSymbol> ary = zwkFact.GetAllZuwaku(tr, db);

                        // 図枠のロック解除
                        ZuwakuFactory.SetLayerLock(tr, db, false);
                        // The frame layer is unlocked before the attribute updates and locked
                        // again afterwards.
                        foreach (ZuwakuSymbol zwk in ary)
                        {
                            zwkFact.UpateAttribute(tr, db, zwk, page, projNode);
                        }
                        // 図枠のロック
                        ZuwakuFactory.SetLayerLock(tr, db, true);
                        double scale = page.ScaleNumerator / page.ScaleDenominator;

                        // The same numerator-over-denominator scale that PageCreator applies.
                        CabinetManager.SetShapeScale(tr, db, page.Id.Id, scale);

                        tr.Commit();
                        bRet = true;
                    }
                    catch (Exception ex)
                    {
                        tr.Abort();
                        SystemManager.Instance.LOGGER.Error(ex);
                    }
                }
                ed.Close(bRet);

            }
        }


    }


}
