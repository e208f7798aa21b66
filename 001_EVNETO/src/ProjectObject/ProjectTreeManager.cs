/*
 * Keeps the registry of projects in the user INI file, one current work-DB connection and the tree
 * palette, and routes node operations through them. A typical write first resolves the owning
 * project's work-DB path with GetWorkDBPath and makes that DB current with OpenWorkDb. It then
 * changes rows, mostly inside a transaction, and moves, copies or deletes the matching files.
 * Reads on other projects go through WithDb, which reuses the current connection when the path
 * matches and otherwise opens a short-lived one. The Projects cache is rebuilt lazily after any
 * registry change. Page numbers are renumbered after deletes, removals, copies and reordering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Ini;
using EVNETO.Common.SQLite;
using EVNETO.DBManager;
using EVNETO.GUI;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Windows;
using Message = EVNETO.Common.Interaction.Message;

namespace EVNETO.ProjectObject
{
    /// <summary>
    /// プロジェクトツリーの管理。
    /// 登録プロジェクト（User.ini [ProjectList] 名称=ワークDBパス）、カレントのワークDB、
    /// ノード（プロジェクト・フォルダ・ページ）の追加・更新・削除・除外・移動・複写、
    /// 図面からのページ検索、およびプロジェクトツリーのパレットを扱う。
    /// </summary>
    public class ProjectTreeManager : IDisposable
    {
        #region 定数

        /// <summary>User.ini のプロジェクト一覧のセクション</summary>
        public const string SectionProjectList = "ProjectList";

        /// <summary>
        /// Used both as the palette set title and as the name of its single tab.
        /// </summary>
        private const string PaletteName = "プロジェクト";
        private const string PaletteSetGuid = "3A1C7E52-8F0B-4D26-9C41-6B2E5D0F7A93";
        private const string DirTemplate = "Template";
        /// <summary>
        /// Fixed name in the user's temp folder, so OpenDummyDB reuses the same path on every call.
        /// </summary>
        private const string DummyDBName = "EVNETO_dummy.sqlite3";

        #endregion

        #region フィールド

        /// <summary>
        /// 登録プロジェクト（プロジェクトのNodeId → ワークDBパス）。User.ini の順。
        /// </summary>
        private List<KeyValuePair<NodeId, string>> _projects = null;

        private PaletteSet _paletteSet = null;
        /// <summary>
        /// Created by ShowProjectTree. Methods that use it return early or empty while it is null,
        /// except CreateNewPage and CreateAutoNewPage, which show the palette first.
        /// </summary>
        private UserCtrlProjectTree _control = null;
        private bool _isDisposed = false;

        #endregion

        #region コンストラクタ

        public ProjectTreeManager()
        {
        }

        public void Dispose()
        {
            // A second call does nothing; the first closes the current work DB.
            if (_isDisposed)
            {
                return;
            }
            CloseWorkDb();
            _isDisposed = true;
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// カレントプロジェクトのワークDB（未選択の場合null）
        /// </summary>
        public DBConnection CurrentWorkDB { get; private set; }

        /// <summary>
        /// カレントプロジェクトの一時DBのパス
        /// </summary>
        public string CurrentTemporaryDBPath { get; private set; }

        #endregion

        #region プロジェクト・ワークDB

        /// <summary>
        /// 既存のプロジェクト（ワークDB）をインポートする
        /// </summary>
        /// <param name="path">ワークDBのパス</param>
        /// <param name="err">エラー内容（正常時は空）</param>
        /// <returns>プロジェクトのNodeId。失敗時null</returns>
        public NodeId OpenProject(string path, out string err)
        {
            err = string.Empty;
            try
            {
                // A missing file or a path already registered (compared case-insensitively with
                // separators normalized) is refused before the DB is opened.
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    err = string.Format("ファイルがありません。[{0}]", path);
                    return null;
                }
                if (GetProjectNameList().Any(kv => IsSamePath(kv.Value, path)))
                {
                    err = string.Format("既にインポート済みです。[{0}]", path);
                    return null;
                }

                ProjectNode project;
                using (DBConnection db = new DBConnection(path, true))
                {
                    // Tables missing from the DB are created before the project node is read.
                    WorkDbSchema.CreateMissingTables(db);
                    project = WorkDbTool.GetProjectNode(db);
                }
                // The project name comes from the DB, not from the file name; a case-insensitive
                // clash with a registered name is refused.
                if (IsContainProject(project.Name))
                {
                    err = string.Format("同名のプロジェクトがあります。[{0}]", project.Name);
                    return null;
                }
                // The temporary DB is created beside the work DB before the project is registered.
                WorkDbSchema.CreateTemporaryDb(ProjectNode.GetTemporaryDBPath(path));

                RegistProject(project.Id, path);
                DBTreeManager.Instance.AddProject(project);
                SystemManager.Instance.LOGGER.InfoFormat("プロジェクトインポート {0} [{1}]", project.Name, path);
                // Any exception on the way is logged and its message returned in err, with null as
                // the result.
                return project.Id;
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 同名のプロジェクトが登録されているか
        /// </summary>
        public bool IsContainProject(string name)
        {
            // Names are compared case-insensitively against the INI keys, so "abc" and "ABC" count
            // as the same project.
            return GetProjectNameList().Any(kv => string.Compare(kv.Key, name, true) == 0);
        }

        /// <summary>
        /// プロジェクトを新規作成する（フォルダ・ワークDB・一時DB・ベースDWGを作成し登録する）
        /// </summary>
        public bool AddProject(ProjectNode node)
        {
            SystemManager.Instance.LOGGER.InfoFormat("プロジェクト作成 {0} [{1}]", node.Name, node.Folder);
            try
            {
                // A null Folder makes this throw, which the catch turns into false.
                Directory.CreateDirectory(node.Folder);
                string dbPath = node.DBPath;
                // An existing work DB is never overwritten; the method returns false before
                // creating anything.
                if (File.Exists(dbPath))
                {
                    SystemManager.Instance.LOGGER.ErrorFormat("ワークDBが既に存在する。{0}", dbPath);
                    return false;
                }

                WorkDbSchema.CreateWorkDb(dbPath);
                WorkDbSchema.CreateTemporaryDb(ProjectNode.GetTemporaryDBPath(dbPath));

                // The node is saved in its own transaction on a fresh connection, so a failed save
                // leaves an empty work DB with no project row.
                using (DBConnection db = new DBConnection(dbPath, false))
                {
                    db.BeginTransaction();
                    try
                    {
                        node.Save(db);
                        db.CommitTransaction();
                    }
                    catch
                    {
                        db.RollbackTransaction();
                        throw;
                    }
                }

                // ページの元になるベースDWG
                string template = PageNode.GetTemplateDwgPath();
                string baseDwg = Path.ChangeExtension(dbPath, PageNode.DwgExtend);
                // The template is copied only when it exists and no base DWG is there yet;
                // otherwise pages fall back to the template through GetBaseDwgPath.
                if (File.Exists(template) && !File.Exists(baseDwg))
                {
                    File.Copy(template, baseDwg);
                }

                // Registration comes last, so the INI file lists the project only after its DB and
                // files exist.
                RegistProject(node.Id, dbPath);
                DBTreeManager.Instance.AddProject(node);
                return true;
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error("プロジェクト作成エラー", ex);
                return false;
            }
        }

        /// <summary>
        /// カレントのワークDBを切り替える
        /// </summary>
        public bool OpenWorkDb(string dbPath)
        {
            if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
            {
                SystemManager.Instance.LOGGER.ErrorFormat("ワークDBがない。[{0}]", dbPath);
                return false;
            }
            // Asking again for the DB that is already current returns true without reopening it.
            if (CurrentWorkDB != null && IsSamePath(CurrentWorkDB.Path, dbPath))
            {
                return true;
            }

            try
            {
                // The old connection is closed before the new one is tried, so a failure leaves no
                // current DB at all.
                CloseWorkDb();
                string tempPath = ProjectNode.GetTemporaryDBPath(dbPath);
                // The temporary DB is created next to the work DB before the work DB is opened.
                WorkDbSchema.CreateTemporaryDb(tempPath);
                CurrentWorkDB = new DBConnection(dbPath, true);
                CurrentTemporaryDBPath = tempPath;
                WorkDbSchema.CreateMissingTables(CurrentWorkDB);
                SystemManager.Instance.LOGGER.DebugFormat("カレントワークDB [{0}]", dbPath);
                return true;
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
                CurrentWorkDB = null;
                CurrentTemporaryDBPath = null;
                return false;
            }
        }

        /// <summary>
        /// カレントのワークDBを閉じる
        /// </summary>
        public void CloseWorkDb()
        {
            if (CurrentWorkDB != null)
            {
                CurrentWorkDB.Dispose();
                CurrentWorkDB = null;
            }
            CurrentTemporaryDBPath = null;
        }

        /// <summary>
        /// 新規プロジェクトの設定画面用に、空のワークDBをカレントにする
        /// </summary>
        public bool OpenDummyDB()
        {
            try
            {
                CloseWorkDb();
                // The dummy DB is built in the temp folder and then opened like any other work DB,
                // so its temporary DB also lands there.
                string path = Path.Combine(Path.GetTempPath(), DummyDBName);
                WorkDbSchema.CreateWorkDb(path);
                return OpenWorkDb(path);
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// プロジェクトのワークDBのパスを取得する
        /// </summary>
        /// <param name="projectId">プロジェクトのNodeId（nullの場合はカレント）</param>
        public string GetWorkDBPath(NodeId projectId)
        {
            // A null id means the current DB; with no current DB the result is null.
            if (projectId == null)
            {
                return CurrentWorkDB != null ? CurrentWorkDB.Path : null;
            }
            // Any node id is first lifted to its project id, so pages and folders resolve to their
            // project's DB.
            NodeId id = projectId.GetParentProjectId() ?? projectId;
            foreach (var kv in Projects)
            {
                if (kv.Key.Equals(id))
                {
                    return kv.Value;
                }
            }
            // Falls back to matching the project name against the INI keys case-insensitively,
            // which still finds a project whose id is not in the Projects cache.
            foreach (var kv in GetProjectNameList())
            {
                if (string.Compare(kv.Key, id.Name, true) == 0)
                {
                    return kv.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// ページのDWGファイルのフルパスを取得する
        /// </summary>
        public string GetDWGPath(string dbPath, long pageNodeId)
        {
            // A failed lookup also gives null, because WithDb returns the default value on error.
            string savePath = WithDb(dbPath, db =>
            {
                DataTable dt = WorkDbCommand.Query(db, "SELECT SavePath FROM CONF_StylePage WHERE NodeId = @p0", pageNodeId);
                return dt.Rows.Count > 0 ? dt.Rows[0]["SavePath"] as string : null;
            });
            if (savePath == null)
            {
                return null;
            }
            // SavePath is relative to the folder of the work DB.
            return Path.Combine(Path.GetDirectoryName(dbPath), savePath);
        }

        /// <summary>
        /// テンプレートフォルダ（プラグインのフォルダの Template）
        /// </summary>
        public string GetTemplateDir()
        {
            return Path.Combine(SystemManager.Instance.AppDir, DirTemplate);
        }

        /// <summary>
        /// ページ番号をツリーの順（除外ページを除く）に1から振り直す
        /// </summary>
        public void UpdatePageNo(DBConnection db)
        {
            if (db == null)
            {
                return;
            }
            // Only non-excluded pages are numbered, in GetTreeList order. Example: project P holds
            // folder F with page B, then page A, so B gets 1 and A gets 2.
            int pageNo = 1;
            foreach (NodeId id in GetTreeList(db))
            {
                if (id.Type != NodeId.NodeObjectType.Page)
                {
                    continue;
                }
                WorkDbCommand.Execute(db, "UPDATE CONF_StylePage SET PageNo = @p0 WHERE NodeId = @p1", (long)pageNo, id.Id);
                pageNo++;
            }
        }

        /// <summary>
        /// 登録プロジェクトの一覧（Key:名称, Value:ワークDBパス）
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> GetProjectNameList()
        {
            // The INI file is read on every call; nothing is cached here.
            IniFile ini = new IniFile(IniFile.FileKind.User);
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            foreach (string key in ini.GetKeyList(SectionProjectList))
            {
                list.Add(new KeyValuePair<string, string>(key, ini.GetValue(SectionProjectList, key, "")));
            }
            return list;
        }

        /// <summary>
        /// ワークDBのパスからプロジェクトを取得する
        /// </summary>
        public ProjectNode GetPathProject(string dbPath)
        {
            if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
            {
                return null;
            }
            // Returns null if the file is missing or the read fails.
            return WithDb(dbPath, db => WorkDbTool.GetProjectNode(db));
        }

        /// <summary>
        /// ページの属するプロジェクトを取得する
        /// </summary>
        public ProjectNode GetProjectNode(PageNode page)
        {
            if (page == null)
            {
                return null;
            }
            NodeId projectId = page.Id.GetParentProjectId();
            if (projectId == null)
            {
                return null;
            }
            return GetObject(projectId) as ProjectNode;
        }

        /// <summary>
        /// 登録プロジェクトのNodeId一覧（ワークDBのあるもの）
        /// </summary>
        public IEnumerable<NodeId> GetProjectIdList()
        {
            // Clears the cache so the list reflects the current INI file and DB contents.
            _projects = null;
            return Projects.Select(kv => kv.Key).ToList();
        }

        /// <summary>
        /// カレントプロジェクトの全ノード（親が子より先、兄弟は並び順）
        /// </summary>
        public List<NodeId> GetProjectTreeList()
        {
            if (CurrentWorkDB == null)
            {
                return new List<NodeId>();
            }
            return GetTreeList(CurrentWorkDB);
        }

        /// <summary>
        /// カレントプロジェクトの全ノード
        /// </summary>
        public IEnumerable<NodeId> GetCurrentProjectNodeIds()
        {
            return GetProjectTreeList();
        }

        /// <summary>
        /// カレントプロジェクトの指定種別のノード一覧（NodeId, NodeName, ParentNodeId）
        /// </summary>
        /// <param name="type">ノード種別</param>
        /// <param name="isExcludeRemoved">除外ノードを含めない</param>
        public DataTable GetExistDataTable(NodeId.NodeObjectType type, bool isExcludeRemoved)
        {
            if (CurrentWorkDB == null)
            {
                // With no current DB, callers still get a table with the same three columns, just
                // without rows.
                DataTable empty = new DataTable();
                empty.Columns.Add("NodeId", typeof(long));
                empty.Columns.Add("NodeName", typeof(string));
                empty.Columns.Add("ParentNodeId", typeof(long));
                return empty;
            }
            string sql = "SELECT NodeId, NodeName, ParentNodeId FROM CONF_ProjectTree WHERE Kind = @p0" +
                (isExcludeRemoved ? " AND JogaiFlg = 0" : "") + " ORDER BY OrderNo";
            return WorkDbCommand.Query(CurrentWorkDB, sql, (long)type);
        }

        #endregion

        #region ノード

        /// <summary>
        /// ノードのオブジェクトを取得する（所属プロジェクトのワークDBから読み込む）
        /// </summary>
        public BaseNode GetObject(NodeId id)
        {
            if (id == null)
            {
                return null;
            }
            // Without a project id the node is looked up in the current DB.
            NodeId projectId = id.GetParentProjectId();
            string dbPath = projectId != null ? GetWorkDBPath(projectId) : GetWorkDBPath(null);
            if (dbPath == null)
            {
                return null;
            }
            return WithDb(dbPath, db =>
            {
                // For a project node the DB's project row is loaded, not the row matching id.Id.
                if (id.Type == NodeId.NodeObjectType.Project)
                {
                    return WorkDbTool.GetProjectNode(db);
                }
                return WorkDbTool.GetNode(db, id.Id);
            });
        }

        /// <summary>
        /// カレントプロジェクトから名称でノードを取得する
        /// </summary>
        public BaseNode GetNodeFromName(NodeId.NodeObjectType type, string name, bool isExcludeRemoved)
        {
            if (CurrentWorkDB == null)
            {
                return null;
            }
            string sql = "SELECT NodeId FROM CONF_ProjectTree WHERE Kind = @p0 AND NodeName = @p1" +
                (isExcludeRemoved ? " AND JogaiFlg = 0" : "") + " ORDER BY OrderNo";
            // If several nodes match, the one with the lowest OrderNo is returned.
            DataTable dt = WorkDbCommand.Query(CurrentWorkDB, sql, (long)type, name);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            try
            {
                return WorkDbTool.GetNode(CurrentWorkDB, Convert.ToInt64(dt.Rows[0]["NodeId"]));
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// ノード（フォルダ・ページ）を追加する
        /// </summary>
        /// <param name="node">追加するノード（Id.Parentに親を設定しておく）</param>
        /// <param name="selected">選択中のノード（親が未設定の場合に使う）</param>
        public bool AddNode(BaseNode node, BaseNode selected)
        {
            if (node.Id.Parent == null && selected != null)
            {
                // If no parent was set, the selection decides it: a selected page supplies its own
                // parent, and a selected folder or project becomes the parent.
                node.Id.Parent = (selected.Id.Type == NodeId.NodeObjectType.Page) ? selected.Id.Parent : selected.Id;
            }
            if (!OpenWorkDb(GetWorkDBPath(node.Id.GetParentProjectId())))
            {
                return false;
            }

            DBConnection db = CurrentWorkDB;
            db.BeginTransaction();
            try
            {
                // Save assigns the NodeId. A folder's directory is created inside the same try, so
                // a failure there rolls back the inserted rows.
                node.Save(db);
                FolderNode folder = node as FolderNode;
                if (folder != null)
                {
                    Directory.CreateDirectory(folder.Folder);
                }
                db.CommitTransaction();
                SystemManager.Instance.LOGGER.InfoFormat("ノード追加 ID={0}:名称={1}:種別={2}", node.Id.Id, node.Name, node.Id.Type);
                return true;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                SystemManager.Instance.LOGGER.Error("ノード追加エラー", ex);
                Message.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// ノードの設定を更新する
        /// </summary>
        public bool UpdateNode(BaseNode node)
        {
            if (!OpenWorkDb(GetWorkDBPath(node.Id.GetParentProjectId())))
            {
                return false;
            }
            DBConnection db = CurrentWorkDB;
            db.BeginTransaction();
            try
            {
                // Children are not updated here, since the flag passed is false.
                node.Update(db, false);
                db.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                SystemManager.Instance.LOGGER.Error("ノード更新エラー", ex);
                Message.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// ノードを削除する（ファイルも削除する）
        /// </summary>
        /// <returns>削除したノード数</returns>
        public int DeleteNode(List<NodeId> ids)
        {
            int count = 0;
            foreach (NodeId id in ids)
            {
                try
                {
                    // Projects are removed as a whole by DeleteProject and do not go through the
                    // per-node steps below.
                    if (id.Type == NodeId.NodeObjectType.Project)
                    {
                        if (DeleteProject(id))
                        {
                            count++;
                        }
                        continue;
                    }

                    string dbPath = GetWorkDBPath(id.GetParentProjectId());
                    if (!OpenWorkDb(dbPath))
                    {
                        continue;
                    }
                    BaseNode node = GetObject(id);
                    // A node that cannot be loaded, or that has an open page in its subtree, is
                    // skipped and not counted.
                    if (node == null || node.isOpened())
                    {
                        continue;
                    }

                    List<BaseNode> targets = new List<BaseNode>();
                    foreach (NodeId child in node.GetAllChildren())
                    {
                        BaseNode childNode = GetObject(child);
                        if (childNode != null)
                        {
                            targets.Add(childNode);
                        }
                    }
                    // Descendants come first and the node itself last, so the delete loop below
                    // handles children before their parent.
                    targets.Add(node);

                    // ファイルの削除
                    foreach (BaseNode target in targets.Where(t => t is PageNode))
                    {
                        // Page files are removed through each page's InternalDelete before any DB
                        // change.
                        target.InternalDelete();
                    }
                    FolderNode folder = node as FolderNode;
                    if (folder != null)
                    {
                        string dir = folder.Folder;
                        if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                        {
                            // The folder's whole directory is deleted recursively, together with
                            // any files left in it.
                            Directory.Delete(dir, true);
                        }
                        folder.InternalDelete();
                    }

                    // DBの削除
                    DBConnection db = CurrentWorkDB;
                    db.BeginTransaction();
                    try
                    {
                        foreach (BaseNode target in targets)
                        {
                            // Rows of every target, including DWG_* rows for pages, are deleted in
                            // one transaction, so the tree rows of a subtree go together.
                            DeleteNodeRows(db, target.Id.Id, target is PageNode);
                        }
                        db.CommitTransaction();
                    }
                    catch
                    {
                        db.RollbackTransaction();
                        throw;
                    }
                    count++;
                }
                catch (Exception ex)
                {
                    // A failure with one id is logged and the loop goes on with the next id.
                    SystemManager.Instance.LOGGER.Error("ノード削除エラー", ex);
                }
            }
            // Renumbering runs on whichever DB is current at the end; with none it does nothing.
            UpdatePageNo(CurrentWorkDB);
            return count;
        }

        /// <summary>
        /// ノードをプロジェクトから除外する。ページは __removed__ へ移し、除外フラグを立てる。
        /// プロジェクトは登録を外す（ファイルは残す）。
        /// </summary>
        /// <returns>除外したノード数</returns>
        public int RemoveNode(List<NodeId> ids)
        {
            int count = 0;
            foreach (NodeId id in ids)
            {
                try
                {
                    if (id.Type == NodeId.NodeObjectType.Project)
                    {
                        string path = GetWorkDBPath(id);
                        if (CurrentWorkDB != null && IsSamePath(CurrentWorkDB.Path, path))
                        {
                            // The connection is closed first if it belongs to this project; the
                            // files stay on disk.
                            CloseWorkDb();
                        }
                        UnregistProject(id);
                        count++;
                        continue;
                    }

                    NodeId projectId = id.GetParentProjectId();
                    if (!OpenWorkDb(GetWorkDBPath(projectId)))
                    {
                        continue;
                    }
                    BaseNode node = GetObject(id);
                    if (node == null || node.isOpened())
                    {
                        continue;
                    }
                    ProjectNode project = GetObject(projectId) as ProjectNode;

                    List<PageNode> pages = new List<PageNode>();
                    List<BaseNode> folders = new List<BaseNode>();
                    // The node itself comes first, followed by its pre-order descendants. The
                    // reference comparison reuses the already loaded node instead of loading it a
                    // second time.
                    foreach (NodeId child in new[] { node.Id }.Concat(node.GetAllChildren()))
                    {
                        BaseNode childNode = (child == node.Id) ? node : GetObject(child);
                        if (childNode is PageNode)
                        {
                            pages.Add((PageNode)childNode);
                        }
                        else if (childNode != null)
                        {
                            folders.Add(childNode);
                        }
                    }

                    DBConnection db = CurrentWorkDB;
                    foreach (PageNode page in pages)
                    {
                        // Each page is moved out of its folder and flagged, so it stays in the DB
                        // as an excluded page under the project.
                        RemovePage(db, project, page);
                    }

                    // フォルダは行とフォルダ（空の場合）を削除する
                    foreach (FolderNode folder in folders.OfType<FolderNode>().Reverse())
                    {
                        string dir = folder.Folder;
                        folder.InternalRemove();
                        DeleteNodeRows(db, folder.Id.Id, false);
                        DeleteEmptyDirectory(dir);
                    }
                    count++;
                }
                catch (Exception ex)
                {
                    SystemManager.Instance.LOGGER.Error("ノード除外エラー", ex);
                }
            }
            UpdatePageNo(CurrentWorkDB);
            return count;
        }

        /// <summary>
        /// ノードの名称を変更する（ツリーのNodeIdの名称も変更する）
        /// </summary>
        public bool EditNodeName(NodeId id, string newName)
        {
            try
            {
                if (id.Type == NodeId.NodeObjectType.Project)
                {
                    string dbPath = GetWorkDBPath(id);
                    if (dbPath == null)
                    {
                        return false;
                    }
                    string oldName = id.Name;
                    // The rename runs on the project's own DB, whether or not it is current.
                    WithDb(dbPath, db =>
                    {
                        ProjectNode project = WorkDbTool.GetProjectNode(db);
                        project.UpdateName(db, newName);
                        return true;
                    });
                    IniFile ini = new IniFile(IniFile.FileKind.User);
                    // The INI key changes from the old name to the new one, pointing at the same
                    // DB path; the cache is then cleared.
                    ini.UpdateKeyValue(SectionProjectList, oldName, newName, dbPath);
                    // The caller's NodeId is renamed in place, so tree nodes holding it show the
                    // new name.
                    id.Name = newName;
                    _projects = null;
                    return true;
                }

                if (!OpenWorkDb(GetWorkDBPath(id.GetParentProjectId())))
                {
                    return false;
                }
                BaseNode node = GetObject(id);
                if (node == null)
                {
                    return false;
                }
                node.UpdateName(CurrentWorkDB, newName);
                id.Name = newName;
                return true;
            }
            catch (Exception ex)
            {
                SystemManager.Instance.LOGGER.Error("名称変更エラー", ex);
                Message.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 同じ親の下に同種・同名のノードがあるか（カレントプロジェクト）
        /// </summary>
        public bool IsContainNodeName(NodeId.NodeObjectType type, string name, long parentId)
        {
            if (CurrentWorkDB == null)
            {
                return false;
            }
            DataTable dt = WorkDbCommand.Query(CurrentWorkDB,
                "SELECT COUNT(*) AS Cnt FROM CONF_ProjectTree WHERE Kind = @p0 AND NodeName = @p1 AND ParentNodeId = @p2 AND JogaiFlg = 0",
                (long)type, name, parentId);
            // Excluded nodes are not counted, and the parent id is matched exactly.
            return Convert.ToInt64(dt.Rows[0]["Cnt"]) > 0;
        }

        /// <summary>
        /// 親の直下に同名のノードがあるか
        /// </summary>
        public bool IsContainChildNode(NodeId parent, string name)
        {
            if (parent == null)
            {
                return false;
            }
            string dbPath = GetWorkDBPath(parent.GetParentProjectId());
            if (dbPath == null)
            {
                return false;
            }
            return WithDb(dbPath, db =>
            {
                // Nodes of any kind except Kind 0 are counted, so a page and a folder with the
                // same name under one parent conflict.
                DataTable dt = WorkDbCommand.Query(db,
                    "SELECT COUNT(*) AS Cnt FROM CONF_ProjectTree WHERE ParentNodeId = @p0 AND NodeName = @p1 AND JogaiFlg = 0 AND Kind <> 0",
                    parent.Id, name);
                return Convert.ToInt64(dt.Rows[0]["Cnt"]) > 0;
            });
        }

        /// <summary>
        /// ノードを移動できるか
        /// </summary>
        public bool CanMoveNode(List<NodeId> ids, NodeId target, ref string msg)
        {
            // Dropping onto a page means moving into that page's parent.
            NodeId parent = GetContainerId(target);
            if (parent == null || ids == null)
            {
                return false;
            }
            foreach (NodeId id in ids)
            {
                if (id == null || id.Type == NodeId.NodeObjectType.Project)
                {
                    msg = "プロジェクトは移動できません。";
                    return false;
                }
                // 自分自身、または配下への移動
                for (NodeId p = parent; p != null; p = p.Parent)
                {
                    if (p.Equals(id))
                    {
                        msg = "フォルダを自身の配下には移動できません。";
                        return false;
                    }
                }
                // A node that already sits under the destination is left as it is and skips the
                // remaining checks.
                if (id.Parent != null && id.Parent.Equals(parent))
                {
                    continue;
                }
                BaseNode node = GetObject(id);
                // An unloadable node gives false without setting msg, as does a null destination.
                if (node == null)
                {
                    return false;
                }
                if (node.isOpened())
                {
                    msg = "DWGファイルを全て閉じてから実行して下さい。";
                    return false;
                }
                if (IsContainChildNode(parent, id.Name))
                {
                    msg = string.Format("移動先に同名の「{0}」があるため、移動できません。", id.Name);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ノードを移動する（DWGファイル・フォルダも移動する）
        /// </summary>
        public bool MoveNode(List<NodeId> ids, NodeId target)
        {
            NodeId parent = GetContainerId(target);
            if (parent == null || !OpenWorkDb(GetWorkDBPath(parent.GetParentProjectId())))
            {
                return false;
            }
            DBConnection db = CurrentWorkDB;
            try
            {
                foreach (NodeId id in ids)
                {
                    if (id.Parent != null && id.Parent.Equals(parent))
                    {
                        continue;
                    }
                    BaseNode node = GetObject(id);
                    if (node is PageNode)
                    {
                        PageNode page = (PageNode)node;
                        // The old path is computed before the parent changes, because the DWG path
                        // is computed again from the new parent right after.
                        string oldPath = page.GetDwgFullPath();
                        SetParent(db, id, parent);
                        // Updating the in-memory parent lets GetDwgFullPath return the new
                        // location.
                        page.Id.Parent = parent;
                        string newPath = page.GetDwgFullPath();
                        MoveFile(oldPath, newPath);
                        UpdateSavePath(db, page);
                    }
                    else if (node is FolderNode)
                    {
                        FolderNode folder = (FolderNode)node;
                        string oldDir = folder.Folder;
                        SetParent(db, id, parent);
                        folder.Id.Parent = parent;
                        string newDir = folder.Folder;
                        // The directory is moved only if it exists and the path actually changes.
                        if (Directory.Exists(oldDir) && !IsSamePath(oldDir, newDir))
                        {
                            Directory.Move(oldDir, newDir);
                        }
                        // Every page in the moved subtree gets its stored SavePath rewritten,
                        // since those paths are relative to the project folder.
                        foreach (NodeId child in folder.GetAllChildren())
                        {
                            PageNode page = GetObject(child) as PageNode;
                            if (page != null)
                            {
                                UpdateSavePath(db, page);
                            }
                        }
                    }
                    // The caller's NodeId is updated so the tree reflects the move without a
                    // reload.
                    id.Parent = parent;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Moves are not transactional; rows and files changed before an error stay
                // changed, and the error gives false.
                SystemManager.Instance.LOGGER.Error("ノード移動エラー", ex);
                return false;
            }
        }

        /// <summary>
        /// ページを複写する
        /// </summary>
        /// <param name="target">複写先（フォルダ・プロジェクト）</param>
        /// <param name="srcIds">複写元のページ</param>
        /// <param name="createdIds">作成したページ</param>
        /// <param name="srcDbPath">複写元のワークDB</param>
        public bool CopyPages(NodeId target, List<NodeId> srcIds, List<NodeId> createdIds, string srcDbPath)
        {
            NodeId parent = GetContainerId(target);
            if (parent == null || string.IsNullOrEmpty(srcDbPath) || !OpenWorkDb(GetWorkDBPath(parent.GetParentProjectId())))
            {
                return false;
            }
            string srcFolder = Path.GetDirectoryName(srcDbPath);
            foreach (NodeId srcId in srcIds.Where(i => i.Type == NodeId.NodeObjectType.Page))
            {
                try
                {
                    PageNode src = WithDb(srcDbPath, db => WorkDbTool.GetNode(db, srcId.Id)) as PageNode;
                    if (src == null)
                    {
                        continue;
                    }
                    // The stored SavePath from the source DB is preferred. If there is none, the
                    // page's DwgPath is combined with the source DB's folder.
                    string fromPath = GetDWGPath(srcDbPath, srcId.Id) ?? Path.Combine(srcFolder, src.DwgPath);

                    PageNode page = new PageNode(src);
                    // A fresh NodeId with no id yet places the copy under the destination;
                    // InternalCopy is expected to write it into the current DB.
                    page.Id = new NodeId() { Type = NodeId.NodeObjectType.Page, Parent = parent };
                    // Example: if "P1" exists under the destination, the copy is named "P1_コピー".
                    page.Name = GetCopyName(parent, src.Name);
                    // The copy is numbered after the current last page; UpdatePageNo below
                    // renumbers all pages in tree order anyway.
                    page.PageNumber = GetLastPageNumber() + 1;

                    DBConnection db = CurrentWorkDB;
                    db.BeginTransaction();
                    try
                    {
                        page.InternalCopy(db, fromPath);
                        db.CommitTransaction();
                    }
                    catch
                    {
                        db.RollbackTransaction();
                        throw;
                    }
                    createdIds.Add(page.Id);
                }
                catch (Exception ex)
                {
                    // A failed page is logged and shown to the user, and copying goes on with the
                    // next page.
                    SystemManager.Instance.LOGGER.Error("ページ複写エラー", ex);
                    Message.Error(ex.Message);
                }
            }
            UpdatePageNo(CurrentWorkDB);
            // The result is true whenever createdIds holds any ids after the loop, counting ids
            // that were already in the list.
            return createdIds.Count > 0;
        }

        /// <summary>
        /// ノードの並び順を更新する（start から順に OrderNo を振る）
        /// </summary>
        public void UpdateOrder(int start, NodeId[] ids)
        {
            if (ids == null || ids.Length == 0)
            {
                return;
            }
            // All ids are assumed to belong to the project of the first id.
            if (!OpenWorkDb(GetWorkDBPath(ids[0].GetParentProjectId())))
            {
                return;
            }
            DBConnection db = CurrentWorkDB;
            db.BeginTransaction();
            try
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    // Order numbers run consecutively from start. Example: start 3 with [A, B]
                    // gives A 3 and B 4.
                    WorkDbCommand.Execute(db, "UPDATE CONF_ProjectTree SET OrderNo = @p0 WHERE NodeId = @p1", (long)(start + i), ids[i].Id);
                }
                db.CommitTransaction();
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();
                SystemManager.Instance.LOGGER.Error("並び順更新エラー", ex);
                return;
            }
            // Page numbers follow tree order, so they are recomputed after reordering, but not
            // after a rollback.
            UpdatePageNo(db);
        }

        /// <summary>
        /// カレントプロジェクトの最後のページ番号（ページが無い場合0）
        /// </summary>
        public int GetLastPageNumber()
        {
            if (CurrentWorkDB == null)
            {
                return 0;
            }
            DataTable dt = WorkDbCommand.Query(CurrentWorkDB,
                "SELECT MAX(P.PageNo) AS LastNo FROM CONF_StylePage P, CONF_ProjectTree T WHERE P.NodeId = T.NodeId AND T.JogaiFlg = 0");
            object val = dt.Rows[0]["LastNo"];
            // MAX returns NULL when no non-excluded page exists, which gives 0.
            return (val == null || val is DBNull) ? 0 : Convert.ToInt32(val);
        }

        /// <summary>
        /// 新しいページを作成する（ページ設定画面を表示する）
        /// </summary>
        public NodeId CreateNewPage(NodeId parent, string name)
        {
            ShowProjectTree();
            // The palette is shown first so that the control exists.
            return _control.CreateNewPage(parent, name);
        }

        /// <summary>
        /// 元ページの名称の末尾を置き換えた新しいページを作成する
        /// </summary>
        public NodeId CreateAutoNewPage(NodeId parent, NodeId origin, string oriTail, string tail)
        {
            ShowProjectTree();
            return _control.CreateAutoNewPage(parent, origin, oriTail, tail);
        }

        #endregion

        #region ページ・図面

        /// <summary>
        /// カレント図面のページ（ページでない場合null）。ページのプロジェクトをカレントにする。
        /// </summary>
        public PageNode CurrentPage()
        {
            Document doc = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return null;
            }
            string dbPath;
            PageNode page = FindPage(doc.Database, out dbPath);
            if (page != null)
            {
                // A drawing that is a project page makes that page's project current.
                OpenWorkDb(dbPath);
            }
            return page;
        }

        /// <summary>
        /// ワークDBとページノードIDからページを取得する
        /// </summary>
        public PageNode GetPage(string dbPath, long pageNodeId)
        {
            if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
            {
                return null;
            }
            // A missing file, failed read or node that is not a page gives null.
            return WithDb(dbPath, db => WorkDbTool.GetNode(db, pageNodeId) as PageNode);
        }

        /// <summary>
        /// 図面のページを取得する
        /// </summary>
        public PageNode GetPageNode(Document doc)
        {
            if (doc == null)
            {
                return null;
            }
            return GetPageNode(doc.Database);
        }

        /// <summary>
        /// 図面データベースのページを取得する
        /// </summary>
        public PageNode GetPageNode(Database db)
        {
            string dbPath;
            // Unlike CurrentPage, this lookup does not change the current DB.
            return FindPage(db, out dbPath);
        }

        /// <summary>
        /// 図面のページをプロジェクトツリーで選択する
        /// </summary>
        public void SelectPageNode(Document doc)
        {
            if (doc == null)
            {
                return;
            }
            string dbPath;
            PageNode page = FindPage(doc.Database, out dbPath);
            if (page == null)
            {
                return;
            }
            OpenWorkDb(dbPath);
            if (_control == null)
            {
                return;
            }

            NodeId projectId = page.Id.GetParentProjectId();
            // The project's tree node is expanded first so the page can be selected under it.
            TreeNode projectNode = _control.GetAllNodes().FirstOrDefault(t =>
            {
                NodeId id = t.Tag as NodeId;
                return id != null && id.Type == NodeId.NodeObjectType.Project && id.Equals(projectId);
            });
            if (projectNode != null && !projectNode.IsExpanded)
            {
                projectNode.Expand();
            }
            _control.SetSelectNode(page.Id);
        }

        /// <summary>
        /// 選択中のページを取得する。プロジェクト・フォルダを選択している場合は配下のページ。
        /// </summary>
        /// <param name="isBatch">一括処理画面の選択を使う</param>
        /// <param name="filter">対象ページの条件（nullは全て）</param>
        public IEnumerable<NodeId> GetSelectedPages(bool isBatch = false, Func<NodeId, bool> filter = null)
        {
            List<NodeId> pages = new List<NodeId>();
            if (_control == null)
            {
                return pages;
            }

            IEnumerable<NodeId> selected;
            if (isBatch)
            {
                var batch = _control.BatchDlgSelectedNodeIds;
                if (batch == null)
                {
                    return pages;
                }
                // The batch dialog's project is found by exact, case-sensitive name and made
                // current, if it is registered.
                string dbPath = GetProjectNameList().Where(kv => kv.Key == batch.Item1).Select(kv => kv.Value).FirstOrDefault();
                if (dbPath != null)
                {
                    OpenWorkDb(dbPath);
                }
                selected = _control.SelectedNodeIds(true).ToList();
            }
            else
            {
                selected = _control.SelectedNodeIds(false).ToList();
            }

            // Selected pages are taken as they are; a selected project or folder contributes all
            // pages below it.
            foreach (NodeId id in selected)
            {
                if (id.Type == NodeId.NodeObjectType.Page)
                {
                    AddPage(pages, id);
                    continue;
                }
                BaseNode node = GetObject(id);
                if (node == null)
                {
                    continue;
                }
                foreach (NodeId child in node.GetAllChildren())
                {
                    if (child.Type == NodeId.NodeObjectType.Page)
                    {
                        AddPage(pages, child);
                    }
                }
            }

            if (filter != null)
            {
                // The filter is applied after duplicates are removed.
                return pages.Where(filter).ToList();
            }
            return pages;
        }

        /// <summary>
        /// カレントプロジェクトの指定ページをツリーで警告表示する
        /// </summary>
        public bool SetWarningPageNodes(IEnumerable<long> pageNodeIds)
        {
            if (_control == null || CurrentWorkDB == null)
            {
                return false;
            }
            // The project name is taken from the cached registry entry whose path equals the
            // current DB.
            string projectName = Projects.Where(kv => IsSamePath(kv.Value, CurrentWorkDB.Path)).Select(kv => kv.Key.Name).FirstOrDefault();
            if (projectName == null)
            {
                return false;
            }
            // The control's count is taken as success when it is zero or more.
            return _control.SetWarningPageNodes(projectName, pageNodeIds) >= 0;
        }

        #endregion

        #region 画面

        /// <summary>
        /// プロジェクトツリーのパレットを表示する
        /// </summary>
        public void ShowProjectTree()
        {
            // The palette set is created once; later calls only show it again.
            if (_paletteSet == null)
            {
                _paletteSet = new PaletteSet(PaletteName, new Guid(PaletteSetGuid));
                _paletteSet.Style = PaletteSetStyles.ShowAutoHideButton |
                    PaletteSetStyles.ShowCloseButton |
                    PaletteSetStyles.ShowPropertiesMenu;
                _paletteSet.MinimumSize = new System.Drawing.Size(250, 250);
            }
            // The tree control is added only while the palette set has no tabs.
            if (_paletteSet.Count == 0)
            {
                _control = new UserCtrlProjectTree(this);
                _paletteSet.Add(PaletteName, _control);
            }
            _paletteSet.Visible = true;
        }

        /// <summary>
        /// プロジェクトツリーを読み直す
        /// </summary>
        public void ProjectTreeReload()
        {
            // Clearing the cache makes the reloaded tree read the registry again.
            _projects = null;
            if (_control != null)
            {
                _control.Reload();
            }
        }

        /// <summary>
        /// ノードのツリーノードを取得する
        /// </summary>
        public TreeNode GetTreeNode(NodeId id)
        {
            if (_control == null || id == null)
            {
                return null;
            }
            List<TreeNode> nodes = _control.GetAllNodes();
            // An exact match via EqualsCompletely is preferred; otherwise the first node whose tag
            // is Equals is used.
            return nodes.FirstOrDefault(t => id.EqualsCompletely(t.Tag))
                ?? nodes.FirstOrDefault(t => id.Equals(t.Tag));
        }

        /// <summary>
        /// ツリーでノードが選択される時、そのノードのプロジェクトをカレントにする
        /// </summary>
        public void InternalSelectedNodeEvent(TreeNode node)
        {
            NodeId id = (node != null) ? node.Tag as NodeId : null;
            if (id == null)
            {
                return;
            }
            // Selecting any node makes its project's DB current.
            string dbPath = GetWorkDBPath(id.GetParentProjectId());
            if (dbPath != null)
            {
                OpenWorkDb(dbPath);
            }
        }

        #endregion

        #region 内部処理

        /// <summary>
        /// 登録プロジェクト（ワークDBの存在するもの）。User.ini から読み込みキャッシュする。
        /// </summary>
        private List<KeyValuePair<NodeId, string>> Projects
        {
            get
            {
                if (_projects == null)
                {
                    var list = new List<KeyValuePair<NodeId, string>>();
                    foreach (var kv in GetProjectNameList())
                    {
                        // Entries whose DB file is missing are left out, so the cache can hold
                        // fewer projects than the INI file.
                        if (string.IsNullOrEmpty(kv.Value) || !File.Exists(kv.Value))
                        {
                            continue;
                        }
                        try
                        {
                            NodeId id = WithDb(kv.Value, db =>
                            {
                                // The row with Kind 0 and the lowest NodeId is taken as the
                                // project row. If its name is not a string, the INI key is used
                                // instead.
                                DataTable dt = WorkDbCommand.Query(db,
                                    "SELECT NodeId, NodeName FROM CONF_ProjectTree WHERE Kind = 0 ORDER BY NodeId LIMIT 1");
                                if (dt.Rows.Count == 0)
                                {
                                    return null;
                                }
                                return new NodeId()
                                {
                                    Id = Convert.ToInt64(dt.Rows[0]["NodeId"]),
                                    Type = NodeId.NodeObjectType.Project,
                                    Name = dt.Rows[0]["NodeName"] as string ?? kv.Key,
                                };
                            });
                            if (id != null)
                            {
                                list.Add(new KeyValuePair<NodeId, string>(id, kv.Value));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A DB that cannot be read is logged and skipped, and the rest of the
                            // list is still built.
                            SystemManager.Instance.LOGGER.Error(string.Format("プロジェクト読み込みエラー [{0}]", kv.Value), ex);
                        }
                    }
                    _projects = list;
                }
                return _projects;
            }
        }

        /// <summary>
        /// プロジェクトを User.ini に登録する
        /// </summary>
        private void RegistProject(NodeId id, string dbPath)
        {
            IniFile ini = new IniFile(IniFile.FileKind.User);
            // The project name is the INI key; registering a name again replaces its path.
            ini.SetValue(SectionProjectList, id.Name, dbPath);
            _projects = null;
        }

        /// <summary>
        /// プロジェクトの登録を外す
        /// </summary>
        private void UnregistProject(NodeId id)
        {
            string dbPath = GetWorkDBPath(id);
            IniFile ini = new IniFile(IniFile.FileKind.User);
            foreach (var kv in GetProjectNameList())
            {
                // Removes every entry matching the project's name case-insensitively or its DB
                // path, so duplicates listed under other names go too.
                if (string.Compare(kv.Key, id.Name, true) == 0 || (dbPath != null && IsSamePath(kv.Value, dbPath)))
                {
                    ini.DeleteKey(SectionProjectList, kv.Key);
                }
            }
            _projects = null;
        }

        /// <summary>
        /// プロジェクトを削除する（ページ・ワークDB・一時DB・ベースDWGを削除し、登録を外す）
        /// </summary>
        private bool DeleteProject(NodeId id)
        {
            string dbPath = GetWorkDBPath(id);
            if (dbPath == null)
            {
                return false;
            }
            ProjectNode project = GetObject(id) as ProjectNode;
            // A project with any open page is not deleted.
            if (project != null && project.isOpened())
            {
                return false;
            }
            if (CurrentWorkDB != null && IsSamePath(CurrentWorkDB.Path, dbPath))
            {
                CloseWorkDb();
            }

            List<string> files = new List<string>();
            WithDb(dbPath, db =>
            {
                // Page DWG paths are collected from the DB before it is closed, as absolute paths
                // relative to the DB folder.
                DataTable dt = WorkDbCommand.Query(db, "SELECT SavePath FROM CONF_StylePage");
                foreach (DataRow row in dt.Rows)
                {
                    string savePath = row["SavePath"] as string;
                    if (!string.IsNullOrEmpty(savePath))
                    {
                        files.Add(Path.Combine(Path.GetDirectoryName(dbPath), savePath));
                    }
                }
                return true;
            });
            // Pooled SQLite connections still hold the DB files open; clearing the pools releases
            // them so File.Delete can succeed.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();

            string tempPath = ProjectNode.GetTemporaryDBPath(dbPath);
            files.Add(Path.ChangeExtension(dbPath, PageNode.DwgExtend));
            // Both DBs are deleted along with their -wal and -shm companion files, which may exist
            // when SQLite journaling left them.
            foreach (string db in new[] { dbPath, tempPath })
            {
                files.Add(db);
                files.Add(db + "-wal");
                files.Add(db + "-shm");
            }
            foreach (string file in files)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
                catch (IOException ex)
                {
                    // A file that cannot be deleted is logged and the rest are still tried; the
                    // project is unregistered anyway.
                    SystemManager.Instance.LOGGER.ErrorFormat("ファイルの削除に失敗。{0}:{1}", file, ex.Message);
                }
            }
            // Sorting directories longest first removes inner folders before outer ones; each is
            // removed only if it is empty.
            foreach (string dir in files.Select(f => Path.GetDirectoryName(f)).Distinct().OrderByDescending(d => d.Length))
            {
                DeleteEmptyDirectory(dir);
            }
            UnregistProject(id);
            return true;
        }

        /// <summary>
        /// ページをプロジェクトから除外する
        /// </summary>
        private void RemovePage(DBConnection db, ProjectNode project, PageNode page)
        {
            string oldPath = page.GetDwgFullPath();
            page.JogaiFlg = true;
            // The page is moved under the project, and its new file location is taken from DwgPath
            // below the project folder.
            page.Id.Parent = project.Id;
            string newPath = Path.Combine(project.Folder, page.DwgPath);
            MoveFile(oldPath, newPath);
            page.InternalRemove();

            // The row stays in the DB but flagged excluded under the project, with SavePath
            // updated to the new location.
            WorkDbCommand.Execute(db, "UPDATE CONF_ProjectTree SET JogaiFlg = 1, ParentNodeId = @p0 WHERE NodeId = @p1",
                project.Id.Id, page.Id.Id);
            WorkDbCommand.Execute(db, "UPDATE CONF_StylePage SET SavePath = @p0 WHERE NodeId = @p1", page.DwgPath, page.Id.Id);
            // The page's drawing-object rows are dropped while the page row itself is kept.
            DeletePageObjectRows(db, page.Id.Id);
        }

        /// <summary>
        /// ノードの行を全テーブルから削除する
        /// </summary>
        private static void DeleteNodeRows(DBConnection db, long nodeId, bool isPage)
        {
            // All of the node's configuration rows are removed; DWG_* rows only for pages.
            WorkDbCommand.Execute(db, "DELETE FROM CONF_ProjectTree WHERE NodeId = @p0", nodeId);
            WorkDbCommand.Execute(db, "DELETE FROM CONF_StylePage WHERE NodeId = @p0", nodeId);
            BaseNode.DeleteStyleRows(db, nodeId);
            if (isPage)
            {
                DeletePageObjectRows(db, nodeId);
            }
        }

        /// <summary>
        /// ページの図面オブジェクトの行（DWG_*）を削除する
        /// </summary>
        private static void DeletePageObjectRows(DBConnection db, long pageNodeId)
        {
            foreach (string table in WorkDbSchema.PageObjectTables.Concat(new[] { "DWG_Report", "DWG_Cabinet", "DWG_Board", "DWG_Cable" }))
            {
                // Tables that do not exist in this DB are skipped, so DBs without some of these
                // tables still work.
                DataTable exists = WorkDbCommand.Query(db, "SELECT name FROM sqlite_master WHERE type = 'table' AND name = @p0", table);
                if (exists.Rows.Count > 0)
                {
                    WorkDbCommand.Execute(db, "DELETE FROM " + table + " WHERE PageNodeId = @p0", pageNodeId);
                }
            }
        }

        private static void SetParent(DBConnection db, NodeId id, NodeId parent)
        {
            WorkDbCommand.Execute(db, "UPDATE CONF_ProjectTree SET ParentNodeId = @p0 WHERE NodeId = @p1", parent.Id, id.Id);
        }

        private static void UpdateSavePath(DBConnection db, PageNode page)
        {
            WorkDbCommand.Execute(db, "UPDATE CONF_StylePage SET SavePath = @p0 WHERE NodeId = @p1", page.DwgPath ?? "", page.Id.Id);
        }

        private static void MoveFile(string oldPath, string newPath)
        {
            // Empty paths, identical paths and a missing source file make this a no-op.
            if (string.IsNullOrEmpty(oldPath) || string.IsNullOrEmpty(newPath) || IsSamePath(oldPath, newPath) || !File.Exists(oldPath))
            {
                return;
            }
            // The destination folder is created first; File.Move still throws if the destination
            // file already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(newPath));
            File.Move(oldPath, newPath);
        }

        private static void DeleteEmptyDirectory(string dir)
        {
            try
            {
                // Only empty directories are removed; an IOException is logged and not rethrown.
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir) && !Directory.EnumerateFileSystemEntries(dir).Any())
                {
                    Directory.Delete(dir);
                }
            }
            catch (IOException ex)
            {
                SystemManager.Instance.LOGGER.ErrorFormat("フォルダの削除に失敗。{0}:{1}", dir, ex.Message);
            }
        }

        /// <summary>
        /// 子を持てるノード（ページの場合はその親）
        /// </summary>
        private static NodeId GetContainerId(NodeId target)
        {
            if (target == null)
            {
                return null;
            }
            return target.Type == NodeId.NodeObjectType.Page ? target.Parent : target;
        }

        /// <summary>
        /// 複写先で重複しない名称
        /// </summary>
        private string GetCopyName(NodeId parent, string name)
        {
            if (!IsContainChildNode(parent, name))
            {
                return name;
            }
            // Candidates go "name_コピー", then "name_コピー2", "name_コピー3", and so on, until one is
            // free under the parent.
            for (int i = 1; ; i++)
            {
                string candidate = string.Format("{0}_コピー{1}", name, i == 1 ? "" : i.ToString());
                if (!IsContainChildNode(parent, candidate))
                {
                    return candidate;
                }
            }
        }

        private static void AddPage(List<NodeId> pages, NodeId id)
        {
            // Duplicates are detected by NodeId together with the owning project, so the same page
            // reached through several selections is added once.
            if (!pages.Any(p => p.Id == id.Id && Equals(p.GetParentProjectId(), id.GetParentProjectId())))
            {
                pages.Add(id);
            }
        }

        /// <summary>
        /// ワークDBの全ノード（除外を除く）を、親が子より先・兄弟は OrderNo 順に並べる
        /// </summary>
        private static List<NodeId> GetTreeList(DBConnection db)
        {
            // Excluded nodes are left out. Ordering by OrderNo and then NodeId fixes the sibling
            // order used below.
            DataTable dt = WorkDbCommand.Query(db,
                "SELECT NodeId, NodeName, Kind, ParentNodeId FROM CONF_ProjectTree WHERE JogaiFlg = 0 ORDER BY OrderNo, NodeId");
            var rows = dt.Rows.Cast<DataRow>().Select(r => new
            {
                Id = new NodeId()
                {
                    Id = Convert.ToInt64(r["NodeId"]),
                    Name = r["NodeName"] as string ?? "",
                    Type = (NodeId.NodeObjectType)Convert.ToInt64(r["Kind"]),
                },
                ParentId = r["ParentNodeId"] is DBNull ? 0L : Convert.ToInt64(r["ParentNodeId"]),
            }).ToList();

            List<NodeId> result = new List<NodeId>();
            var roots = rows.Where(r => r.Id.Type == NodeId.NodeObjectType.Project).ToList();
            Action<NodeId> addChildren = null;
            // Depth-first: each child is added, and a folder's own children follow it before the
            // next sibling. Example: project P holds folder F (with page B) and page A, giving P,
            // F, B, A. Rows whose parent is not reached are not included.
            addChildren = parent =>
            {
                foreach (var child in rows.Where(r => r.ParentId == parent.Id && r.Id.Type != NodeId.NodeObjectType.Project))
                {
                    // Parent links are set here, so callers can walk up from any returned id.
                    child.Id.Parent = parent;
                    result.Add(child.Id);
                    if (child.Id.Type == NodeId.NodeObjectType.Folder)
                    {
                        addChildren(child.Id);
                    }
                }
            };
            foreach (var root in roots)
            {
                result.Add(root.Id);
                addChildren(root.Id);
            }
            return result;
        }

        /// <summary>
        /// ページを図面データベースから探す（図面のパスとプロジェクトのページの保存先を比較する）
        /// </summary>
        private PageNode FindPage(Database db, out string dbPath)
        {
            dbPath = null;
            if (db == null || string.IsNullOrEmpty(db.Filename))
            {
                return null;
            }
            string fileName = NormalizePath(db.Filename);
            foreach (var kv in Projects)
            {
                // A drawing counts only when it lies below a registered project's DB folder; the
                // first project with a matching page wins.
                string folder = NormalizePath(Path.GetDirectoryName(kv.Value)) + "/";
                if (!fileName.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // Example: drawing "x/Proj/F/a.dwg" and DB folder "x/Proj/" give "F/a.dwg", which
                // is compared case-insensitively with each normalized SavePath.
                string rel = fileName.Substring(folder.Length);
                string path = kv.Value;
                long pageNodeId = WithDb(path, conn =>
                {
                    DataTable dt = WorkDbCommand.Query(conn,
                        "SELECT P.NodeId, P.SavePath FROM CONF_StylePage P, CONF_ProjectTree T WHERE P.NodeId = T.NodeId AND T.Kind = 2 AND T.JogaiFlg = 0");
                    foreach (DataRow row in dt.Rows)
                    {
                        string savePath = row["SavePath"] as string;
                        if (savePath != null && string.Compare(NormalizePath(savePath), rel, true) == 0)
                        {
                            return Convert.ToInt64(row["NodeId"]);
                        }
                    }
                    return -1L;
                });
                // A WithDb failure returns 0 and no match returns -1; the check for a positive id
                // rejects both.
                if (pageNodeId > 0)
                {
                    dbPath = path;
                    return GetPage(path, pageNodeId);
                }
            }
            return null;
        }

        /// <summary>
        /// 指定したワークDBで処理する（カレントならその接続、違えば一時的に接続する）
        /// </summary>
        private T WithDb<T>(string dbPath, Func<DBConnection, T> func)
        {
            try
            {
                // Reusing the current connection avoids opening the same file twice.
                if (CurrentWorkDB != null && IsSamePath(CurrentWorkDB.Path, dbPath))
                {
                    return func(CurrentWorkDB);
                }
                using (DBConnection db = new DBConnection(dbPath, true))
                {
                    return func(db);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into default(T): null, false or 0.
                SystemManager.Instance.LOGGER.Error(string.Format("ワークDB処理エラー [{0}]", dbPath), ex);
                return default(T);
            }
        }

        private static string NormalizePath(string path)
        {
            // Backslashes become slashes and trailing slashes are removed. Example: "a\b\" gives
            // "a/b"; null gives "".
            return (path ?? string.Empty).Replace('\\', '/').TrimEnd('/');
        }

        private static bool IsSamePath(string a, string b)
        {
            // Null never matches, not even another null.
            if (a == null || b == null)
            {
                return false;
            }
            return string.Compare(NormalizePath(a), NormalizePath(b), true) == 0;
        }

        #endregion
    }
}
