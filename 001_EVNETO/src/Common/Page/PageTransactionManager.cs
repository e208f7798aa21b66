/*
 * Runs one callback of the form (Transaction, Database, pageNodeId) → bool against whichever CAD
 * database holds a drawing page: the active document, another open document, or a drawing file
 * read from disk. The static factories choose the subclass. GetInstancesInternal reads page nodes
 * from a work database and returns them as closed files first, then the current page, then the
 * other open documents. Each subclass's ExecuteTransaction opens a transaction and hands it to
 * InternalExecute, which commits only when the callback returns true. When that succeeds and
 * IsSave was set beforehand, the subclass saves the drawing file. SaveDB is separate: it writes
 * the page's objects into a given database path and never touches the drawing file.
 */
using EVNETO.Common.IJEApp;
using EVNETO.Common.SQLite;
using EVNETO.Common.Utility;
using EVNETO.PageObject;
using EVNETO.ProjectObject;
using System;
using System.Collections.Generic;
using System.IO;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Common.Page
{
    /// <summary>
    /// The concrete subclasses are private nested classes, so callers get instances only through
    /// GetForCurrentPage, GetForNonCurrentPages and GetForAllPages.
    /// </summary>
    public abstract class PageTransactionManager
    {
        // -------------------------------------------
        // インスタンスメンバ
        // -------------------------------------------
        /// <summary>
        /// 指定ページのページノード
        /// </summary>
        public PageNode Page { get; private set; }

        /// <summary>
        /// 指定ページのPageNodeId
        /// </summary>
        public long PageNodeId { get; private set; }

        /// <summary>
        /// DB保存処理を行うか
        /// </summary>
        public bool IsSave { get; set; }

        /// <summary>
        /// DB保存処理
        /// </summary>
        /// <param name="dbPath">DB保存先パス</param>
        /// <returns>DB保存処理実施結果</returns>
        public abstract bool SaveDB(string dbPath);

        /// <summary>
        /// ノード指定 Transaction処理(インスタンスメンバ)コンストラクタ
        /// </summary>
        /// <param name="page">ページノード</param>
        protected PageTransactionManager(PageNode page)
        {
            Page = page;
            // -1 stands for "no page". The factories shown here either return null or throw before
            // reaching this constructor with a null page, so in practice the id comes from
            // page.Id.Id.
            PageNodeId = page != null ? page.Id.Id : -1;
            // Starts false, so no drawing file is written by a transaction until a caller or
            // GetInstancesInternal turns this on.
            IsSave = false;
        }

        /// <summary>
        /// cadDB(.dwg)に対し、autocadAPIをTransactionを実行する。
        /// </summary>
        /// <param name="func">API処理</param>
        /// <returns>API結果、失敗時例外はスローしない</returns>
        public bool Execute(Func<Transaction, Database, long, bool> func)
        {
            // Exceptions are logged and turned into a false result. The caller cannot tell a
            // callback that returned false from one that threw.
            return ExecuteTransaction(func, false);
        }

        /// <summary>
        /// cadDB(.dwg)に対し、autocadAPIをTransactionを実行する。
        /// </summary>
        /// <param name="func">API処理</param>
        /// <returns>API結果、失敗時は例外スロー</returns>
        public bool ExecuteThrowOnError(Func<Transaction, Database, long, bool> func)
        {
            // Logs and then rethrows the original exception after the transaction is disposed, so
            // nothing from a failed callback is committed.
            return ExecuteTransaction(func, true);
        }

        /// <summary>
        /// 指定したページでTransactionを実行する(ReadOnly)
        /// </summary>
        /// <param name="func">実行する処理 (引数は Transaction, boolを返す)</param>
        /// <returns>処理結果</returns>
        public bool Read(Func<Transaction, Database, long, bool> func)
        {
            // Only FilePage overrides ReadTransaction. On current-page and opened-page instances
            // this goes through ExecuteTransaction, so a successful read commits and also saves
            // the file when IsSave is true.
            return ReadTransaction(func, false);
        }

        /// <summary>
        /// 指定したページでTransactionを実行する(ReadOnly)
        /// </summary>
        /// <param name="func">実行する処理 (引数は Transaction, boolを返す)</param>
        /// <returns>処理結果</returns>
        public bool ReadThrowOnError(Func<Transaction, Database, long, bool> func)
        {
            return ReadTransaction(func, true);
        }

        /// <summary>
        /// The default treats a read like a write. Subclasses that can open the drawing without
        /// saving it override this.
        /// </summary>
        protected virtual bool ReadTransaction(Func<Transaction, Database, long, bool> func,bool throwOnError)
        {
            return ExecuteTransaction(func, throwOnError);
        }

        /// <summary>
        /// cadDB(.jdw)に対し、autocadAPIをTransactionを実行する。
        /// </summary>
        /// <param name="func">API処理</param>
        /// <param name="throwOnError">例外発生時にスローする場合true</param>
        /// <returns>API結果</returns>
        protected abstract bool ExecuteTransaction(Func<Transaction, Database, long, bool> func, bool throwOnError);

        /// <summary>
        /// transaction実行処理
        /// </summary>
        /// <param name="tr">transaction</param>
        /// <param name="db">autocad Database</param>
        /// <param name="pageNodeId">PageNodeId</param>
        /// <param name="func">実行する処理</param>
        /// <param name="throwOnError">例外発生時にスローする場合true</param>
        /// <returns>transactionの実行結果</returns>
        protected bool InternalExecute(Transaction tr,
                                             Database db, 
                                             long pageNodeId, 
                                             Func<Transaction, 
                                             Database, 
                                             long, 
                                             bool > func,
                                             bool throwOnError)
        {
            // Example flows: the callback returns true → Commit, result true. It returns false →
            // no Commit, result false. It throws with throwOnError false → logged, result false.
            // It throws with throwOnError true → logged here, rethrown, then logged again by the
            // subclass's catch and rethrown to the caller.
            SystemManager.Instance.LOGGER.DebugFormat("Transaction開始: pageNodeId={0}, throwOnError={1}", pageNodeId, throwOnError);
            bool success = false;

            try
            {
                // 処理実行
                success = func(tr, db, pageNodeId);
                SystemManager.Instance.LOGGER.DebugFormat("Transaction Function処理終了: pageNodeId={0}, throwOnError={1}", pageNodeId, throwOnError);

                // Commit sits inside the try. A failure during commit is therefore handled exactly
                // like a failure in the callback: it is logged, and it returns false or rethrows.
                if (success)
                {
                    // commit
                    tr.Commit();
                    SystemManager.Instance.LOGGER.InfoFormat("Transactionブロック処理(Commit): pageNodeId={0}, throwOnError={1}", pageNodeId, throwOnError);
                }
                else
                {
                    SystemManager.Instance.LOGGER.InfoFormat("Transactionブロック処理(Abort): pageNodeId={0}, throwOnError={1}", pageNodeId, throwOnError);
                    // ロールバック実行は処理側に任せる
                }
            }
            catch (Exception ex)
            {
                // 何れかの処理で例外が発行されたらcommitしない。(autocad transactionはcommit漏れがあった場合にロールバックする仕様)
                success = false;
                SystemManager.Instance.LOGGER.Error(string.Format("Transactionブロック処理(Exception): pageNodeId={0}, throwOnError={1}", pageNodeId, throwOnError), ex);

                // 例外発生時にスローする場合のみ
                if (throwOnError)
                {
                    // A bare throw keeps the original stack trace for the caller of
                    // ExecuteThrowOnError or ReadThrowOnError.
                    throw;
                }
                // 例外をスローしない場合、呼出元でcommit実行か、truncate、deleteを行うこと。
            }

            return success;
        }

        /// <summary>
        /// 指定したページ用のインスタンスを返す
        /// </summary>
        /// <param name="currentPage">指定ページ</param>
        /// <param name="isSessionMode">セッションモードかどうか</param>
        /// <returns>ページ処理インスタンス</returns>
        public static PageTransactionManager GetForCurrentPage(PageNode currentPage, bool isSessionMode = false)
        {
            // Returns null rather than throwing, so callers must null-check the result before
            // calling Execute or Read.
            if (currentPage == null)
            {
                SystemManager.Instance.LOGGER.Error("カレントページがNULLです。");
                return null;
            }

            SystemManager.Instance.LOGGER.InfoFormat("カレント図面用Transaction処理取得: pageNodeId={0}", currentPage.Id.Id);

            // The document is taken from the active window, not derived from currentPage. The pair
            // matches only when the given page is the drawing that is currently active.
            Document doc = Application.DocumentManager.MdiActiveDocument;

            // Session mode locks the document around the transaction and the save. Modal mode runs
            // the same steps without LockDocument.
            if (isSessionMode)
            {
                return new SessionModeCurrentPage(currentPage, doc);
            }
            else
            {
                return new ModalModeCurrentPage(currentPage, doc);
            }
        }

        /// <summary>
        /// 指定したページ用のインスタンスを返す
        /// </summary>
        /// <param name="doc">ドキュメント</param>
        /// <param name="currentPage">指定ページ</param>
        /// <param name="isSessionMode">セッションモードかどうか</param>
        /// <returns>ページ処理インスタンス</returns>
        public static PageTransactionManager GetForCurrentPage(Document doc, PageNode currentPage = null, bool isSessionMode = false)
        {
            // This overload takes the document from the caller. It falls back to the project
            // tree's current page only when no page is given.
            if (currentPage == null)
            {
                // If the project tree also has no current page, the method logs and returns null,
                // just like the other overload.
                currentPage = SystemManager.Instance.ProjectTreeManager.CurrentPage();

                if (currentPage == null)
                {
                    SystemManager.Instance.LOGGER.Error("カレントページがNULLです。");
                    return null;
                }
            }

            SystemManager.Instance.LOGGER.InfoFormat("カレント図面用Transaction処理取得: pageNodeId={0}", currentPage.Id.Id);

            if (isSessionMode)
            {
                return new SessionModeCurrentPage(currentPage, doc);
            }
            else
            {
                return new ModalModeCurrentPage(currentPage, doc);
            }
        }

        /// <summary>
        /// カレントページを除いたインスタンスのリストを返す。
        /// </summary>
        /// <param name="workDbPath">編集DB</param>
        /// <param name="pageSaveOption">ページ保存区分</param>
        /// <param name="nodeIds">処理対象図面リスト(nullの場合は全図面が対象)</param>
        /// <returns></returns>
        public static IEnumerable<PageTransactionManager> GetForNonCurrentPages(
                                                        String workDbPath,
                                                        int pageSaveOption = 1,
                                                        IEnumerable<NodeId> nodeIds = null)
        {
            // The default pageSaveOption 1 enables file saving only for closed drawings. Opened
            // and current drawings get IsSave false.
            return GetInstancesInternal(false, workDbPath, pageSaveOption, nodeIds);
        }

        /// <summary>
        /// カレントページを含めた全てのインスタンスを取得する
        /// </summary>
        /// <param name="workDbPath">編集DB</param>
        /// <param name="pageSaveOption">ページ保存区分</param>
        /// <returns></returns>
        public static IEnumerable<PageTransactionManager> GetForAllPages(
                                                           String workDbPath,
                                                           int pageSaveOption = 1)
        {
            // Unlike GetForNonCurrentPages, this always scans every node in the work database;
            // there is no nodeIds filter.
            return GetInstancesInternal(true, workDbPath, pageSaveOption);
        }

        /// <summary>
        /// インスタンス生成処理のメイン処理
        /// </summary>
        /// <param name="withCurrentPage">カレントページを含めるかどうか</param>
        /// <param name="workDbPath">編集DB</param>
        /// <param name="pageSaveOption">ページ保存区分</param>
        /// <param name="nodeIds">処理対象図面リスト(nullの場合は全図面が対象)</param>
        /// <returns></returns>
        private static IEnumerable<PageTransactionManager> GetInstancesInternal(
                                                                    bool withCurrentPage,
                                                                    String workDbPath,
                                                                    int pageSaveOption,
                                                                    IEnumerable<NodeId> nodeIds = null)
        {
            // When no document is active, activeDocFullPath stays null and the comparison below
            // never matches. As a result, found stays false and no current-page instance is added,
            // even for GetForAllPages.
            Document activeDoc = Application.DocumentManager.MdiActiveDocument;

            var activeDocFullPath = activeDoc != null ? Path.GetFullPath(activeDoc.Name) : null;

            // pageSaveOption is a bit set: 1 for closed files, 2 for opened documents, 4 for the
            // current page (checked further down). For example, 5 saves closed files and the
            // current page but not other opened documents, and 3 saves closed and opened but not
            // current.
            bool saveClosed = (pageSaveOption & 1) != 0;
            bool saveOpened = (pageSaveOption & 2) != 0;

            var closedPageInstances = new List<PageTransactionManager>();
            var openedPageInstances = new List<PageTransactionManager>();

            // Set only when the active drawing appears among the scanned nodes. The current-page
            // instance is built only in that case.
            bool found = false;

            // 非表示Dwgファイルインスタンス取得
            using (DBConnection connection = new DBConnection())
            {
                // The connection is disposed at the end of the using block, after every PageNode
                // has been read. The returned instances therefore hold page nodes but no open
                // connection.
                connection.Connect(workDbPath, true);

                // プロジェクト配下の全ノードIDを取得する。
                if (nodeIds == null)
                {
                    // A null filter means every node in the work database. An explicit empty
                    // sequence yields an empty list and no current page, because found stays
                    // false.
                    nodeIds = WorkDbTool.GetAllNodeIds(connection);
                }

                foreach (var nodeId in nodeIds)
                {
                    SystemManager.Instance.LOGGER.DebugFormat("NodeId={0}", nodeId.Id);

                    // ノードID指定時
                    if (nodeId.Type != NodeId.NodeObjectType.Page)
                    {
                        // Nodes of any type other than Page are skipped without creating an
                        // instance.
                        SystemManager.Instance.LOGGER.DebugFormat("NodeId={0} -> Not Page", nodeId.Id);
                        // 図面種類以外のため次へ
                        continue;
                    }

                    var pageNodeId = nodeId.Id;
                    // The node is expected to be a PageNode. If the cast yields null, the next
                    // line throws and the whole call ends without returning any instances.
                    var pageNode = WorkDbTool.GetNode(connection, pageNodeId) as PageNode;

                    // Both sides go through Path.GetFullPath, so relative paths and mixed
                    // separators compare equal. The == comparison is still case-sensitive.
                    var fullPath = Path.GetFullPath(pageNode.GetDwgFullPath());

                    if (Path.GetFullPath(fullPath) == activeDocFullPath)
                    {
                        // Only records the match. The current-page instance is built later from
                        // the project tree's current page, not from this pageNode.
                        found = true;
                        SystemManager.Instance.LOGGER.DebugFormat("カレント図面 → スキップ : pageNodeId={0}, path={1}", pageNodeId, activeDocFullPath);
                    }
                    else if (pageNode.isOpened())
                    {
                        // Open in the editor but not the active window: OpenedPage works on that
                        // document's in-memory database rather than the file.
                        SystemManager.Instance.LOGGER.InfoFormat("表示中図面用Transaction処理取得: pageNodeId={0}", pageNodeId);
                        openedPageInstances.Add(new OpenedPage(pageNode)
                        {
                            IsSave = saveOpened
                        });
                    }
                    else
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("非表示dwg図面用Transaction処理取得: pageNodeId={0}", pageNodeId);
                        // The work database path is kept so that, after saving the DWG, FilePage
                        // can write the page's objects back into the same work database.
                        closedPageInstances.Add(new FilePage(pageNode, workDbPath)
                        {
                            IsSave = saveClosed
                        });
                    }
                }
            }

            var pageInstances = new List<PageTransactionManager>();
            // Result order: closed files, then the current page (if included), then other opened
            // documents.
            pageInstances.AddRange(closedPageInstances);

            // カレントページ用インスタンス生成
            if (withCurrentPage && found)
            {
                var currentPage = SystemManager.Instance.ProjectTreeManager.CurrentPage();
                // Current-page instances built here always use session mode, so their transaction
                // and save happen under LockDocument. If CurrentPage() returns null, this returns
                // null and the next line throws.
                var instance = GetForCurrentPage(currentPage, true);
                // Bit 4 of pageSaveOption controls saving the current page.
                instance.IsSave = (pageSaveOption & 4) != 0;
                pageInstances.Add(instance);
            }

            pageInstances.AddRange(openedPageInstances);
            return pageInstances;
        }

        /// <summary>
        /// Works on the document passed in at construction and holds its lock for both the
        /// transaction and the following file save.
        /// </summary>
        private class SessionModeCurrentPage : PageTransactionManager
        {
            private readonly Document doc;
            internal SessionModeCurrentPage(PageNode pageNode, Document doc)
                : base(pageNode)
            {
                this.doc = doc;
            }

            /// <summary>
            /// Writes page objects from the live in-memory database, so unsaved edits in the editor
            /// are included. Unlike OpenedPage.SaveDB, no document lock is taken here.
            /// </summary>
            override public bool SaveDB(string dbPath)
            {
                SystemManager.Instance.LOGGER.InfoFormat("Sessionモードカレント図面DB保存: pageNodeId={0}", PageNodeId);
                var pageObjectDB = new PageObjectDBManager(dbPath);
                return pageObjectDB.SaveAll(doc.Database, PageNodeId);
            }

            /// <summary>
            /// InternalExecute already catches the callback's exceptions. This catch sees an
            /// exception only when InternalExecute rethrows (throwOnError true) or when something
            /// outside its try throws.
            /// </summary>
            protected override bool ExecuteTransaction(Func<Transaction, Database, long, bool> func, bool throwOnError)
            {
                SystemManager.Instance.LOGGER.InfoFormat("Sessionモードカレント図面Transactionブロック処理: pageNodeId={0}", PageNodeId);
                bool success = false;

                // The lock is held until after the save, so nothing else can change the document
                // between commit and file write.
                using (doc.LockDocument())
                {
                    SystemManager.Instance.LOGGER.DebugFormat("カレント図面Lock実行: pageNodeId={0}", PageNodeId);

                    // The transaction is disposed before the save step runs. Anything the callback
                    // did without a commit is gone before the file is written.
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // 処理実施
                            success = InternalExecute(tr, doc.Database, PageNodeId, func, throwOnError);
                        }
                        catch (Exception ex)
                        {
                            SystemManager.Instance.LOGGER.Error(ex.Message, ex);

                            // 例外発生時にスローする場合のみ
                            if (throwOnError)
                            {
                                throw;
                            }
                            //例外をスローしない場合、呼出元でcommit実行か、truncate、deleteを行うこと。
                            success = false;
                        }
                    }

                    // このタイミングでファイル保存を行う。
                    if (success && IsSave)
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("Sessionモードカレント図面Transactionファイル保存: pageNodeId={0}, path={1}", PageNodeId, doc.Database.Filename);
                        // Runs only after a committed transaction with IsSave true. A failed or
                        // false callback never writes the file.
                        DwgInfoUtils.SaveWithoutUpdateWindow(doc.Database);
                    }
                }
                return success;
            }
        }

        /// <summary>
        /// Same steps as SessionModeCurrentPage, except that LockDocument is never called around
        /// the transaction or the save.
        /// </summary>
        private class ModalModeCurrentPage : PageTransactionManager
        {
            private readonly Document doc;
            internal ModalModeCurrentPage(PageNode pageNode, Document doc)
                : base(pageNode)
            {
                this.doc = doc;
            }

            override public bool SaveDB(string dbPath)
            {
                SystemManager.Instance.LOGGER.InfoFormat("Modalモードカレント図面DB保存: pageNodeId={0}", PageNodeId);
                var pageObjectDB = new PageObjectDBManager(dbPath);
                // Reads directly from the in-memory document database, without a lock and without
                // going through a transaction.
                return pageObjectDB.SaveAll(doc.Database, PageNodeId);

            }

            protected override bool ExecuteTransaction(Func<Transaction, Database, long, bool> func, bool throwOnError)
            {
                SystemManager.Instance.LOGGER.InfoFormat("Modalモードカレント図面Transactionブロック処理: pageNodeId={0}", PageNodeId);
                bool success = false;

                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        // 処理実施
                        success = InternalExecute(tr, doc.Database, PageNodeId, func, throwOnError);
                    }
                    catch (Exception ex)
                    {
                        SystemManager.Instance.LOGGER.Error(ex.Message, ex);

                        // 例外発生時にスローする場合のみ
                        if (throwOnError)
                        {
                            throw;
                        }
                        //例外をスローしない場合、呼出元でcommit実行か、truncate、deleteを行うこと。
                        success = false;
                    }
                }

                // このタイミングでファイル保存を行う。
                if (success && IsSave)
                {
                    SystemManager.Instance.LOGGER.InfoFormat("Modalモードカレント図面Transactionファイル保存: pageNodeId={0}, path={1}", PageNodeId, doc.Database.Filename);
                    // Saving happens after the transaction has been disposed, and only when it
                    // committed and IsSave is true.
                    DwgInfoUtils.SaveWithoutUpdateWindow(doc.Database);
                }
                return success;
            }
        }

        /// <summary>
        /// Works on a drawing that is not open in the editor: each call reads the DWG from disk
        /// into a separate database, which is discarded when the call ends.
        /// </summary>
        private class FilePage : PageTransactionManager
        {
            private readonly String currentWorkDbPath;
            internal FilePage(PageNode pageNode, String workDbPath)
                : base(pageNode)
            {
                currentWorkDbPath = workDbPath;
            }

            override public bool SaveDB(string dbPath)
            {
                const bool READ_ONLY = false;
                bool success = true;
                // Reads the file from disk rather than any open document, so the saved objects
                // reflect the file's last saved contents.
                var dwgPath = base.Page.GetDwgFullPath();
                SystemManager.Instance.LOGGER.InfoFormat("非表示dwg図面DB保存: pageNodeId={0}, path={1}", PageNodeId, dwgPath);

                var pageObjectDB = new PageObjectDBManager(dbPath);
                using (var cadDb = new CadDatabase(READ_ONLY))
                {
                    cadDb.ReadDwgFile(dwgPath, FileShare.Read, true, ""); // FileShare.Readでは、Autocad起動中ファイルは読み込めないので注意
                    // The result of SaveAll becomes the return value. If reading the file throws,
                    // that exception leaves this method uncaught.
                    success = pageObjectDB.SaveAll(cadDb.Database, PageNodeId);
                }

                return success;
            }

            // 非表示Dwgファイルに対するTransaction処理
            protected override bool ExecuteTransaction(Func<Transaction, Database, long, bool> func, bool throwOnError)
            {
                SystemManager.Instance.LOGGER.InfoFormat("非表示dwg図面Transactionブロック処理: pageNodeId={0}", PageNodeId);
                bool success = false;

                // A fresh database is loaded on every call. Edits from one Execute survive into
                // the next only if IsSave caused this call to save the file.
                using (var cadDb = new CadDatabase(false))
                {
                    // 非表示Dwg読み込み
                    string dwgPath = Page.GetDwgFullPath();
                    SystemManager.Instance.LOGGER.InfoFormat("非表示dwg図面Transactionファイル読み込み: pageNodeId={0}, path={1}", PageNodeId, dwgPath);
                    // FileShare.Writeでないと、Autocad起動中に更新しているファイルは処理できません
                    cadDb.ReadDwgFile(dwgPath, FileShare.Write, true, "");

                    using (Transaction tr = cadDb.StartTransaction())
                    {
                        try
                        {
                            // 処理実施
                            success = InternalExecute(tr, cadDb.Database, PageNodeId, func, throwOnError);
                        }
                        catch (Exception ex)
                        {
                            SystemManager.Instance.LOGGER.Error(ex.Message, ex);

                            // 例外発生時にスローする場合のみ
                            if (throwOnError)
                            {
                                throw;
                            }
                            //例外をスローしない場合、呼出元でcommit実行か、truncate、deleteを行うこと。
                            success = false;
                        }
                    }

                    // Saving happens after the transaction is disposed, so only committed changes
                    // reach the file.
                    if (success && IsSave)
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("非表示dwg図面Transactionファイル保存開始: pageNodeId={0}, path={1}", PageNodeId, dwgPath);
                        // The file is written before the work database, so the work database is
                        // updated only after the file write returns without an exception.
                        cadDb.Save();
                        SystemManager.Instance.LOGGER.InfoFormat("非表示dwg図面Transactionファイル保存終了: pageNodeId={0}, path={1}", PageNodeId, dwgPath);

                        SystemManager.Instance.LOGGER.InfoFormat("非表示dwg図面DB保存開始: pageNodeId={0}, path={1}", PageNodeId, dwgPath);
                        // Uses the work database path captured at construction, not a
                        // caller-supplied path as SaveDB does.
                        var pageObjectDB = new PageObjectDBManager(currentWorkDbPath);
                        // The return value of SaveAll is not checked, so the method's result
                        // reflects only the transaction outcome.
                        pageObjectDB.SaveAll(cadDb.Database, PageNodeId);
                        SystemManager.Instance.LOGGER.InfoFormat("非表示dwg図面DB保存終了: pageNodeId={0}, path={1}", PageNodeId, dwgPath);
                    }
                }

                return success;
            }

            // 非表示Dwgファイルに対するTransaction処理
            protected override bool ReadTransaction(Func<Transaction, Database, long, bool> func, bool throwOnError)
            {
                // Same load as ExecuteTransaction but never saves the file, whatever IsSave is. A
                // commit made by InternalExecute is lost when the in-memory database is disposed.
                SystemManager.Instance.LOGGER.InfoFormat("非表示dwg図面ReadOnly Transactionブロック処理: pageNodeId={0}", PageNodeId);
                bool success = false;

                using (var cadDb = new CadDatabase(false))
                {
                    // 非表示Dwg読み込み
                    string dwgPath = Page.GetDwgFullPath();
                    SystemManager.Instance.LOGGER.InfoFormat("非表示dwg図面ReadOnly Transactionファイル読み込み: pageNodeId={0}, path={1}", PageNodeId, dwgPath);
                    // FileShare.Writeでないと、Autocad起動中に更新しているファイルは処理できません
                    cadDb.ReadDwgFile(dwgPath, FileShare.Write, true, "");

                    using (Transaction tr = cadDb.StartTransaction())
                    {
                        try
                        {
                            // 処理実施
                            success = InternalExecute(tr, cadDb.Database, PageNodeId, func, throwOnError);
                        }
                        catch (Exception ex)
                        {
                            SystemManager.Instance.LOGGER.Error(ex.Message, ex);

                            // 例外発生時にスローする場合のみ
                            if (throwOnError)
                            {
                                throw;
                            }
                            //例外をスローしない場合、呼出元でcommit実行か、truncate、deleteを行うこと。
                            success = false;
                        }
                    }

                    // Read指定なのでファイル保存は行わない。
                    SystemManager.Instance.LOGGER.InfoFormat("非表示dwg図面ReadOnly Transaction ⇒ ファイル保存スキップ: pageNodeId={0}, path={1}, success={2}", PageNodeId, dwgPath, success);
                }

                return success;
            }
        }

        /// <summary>
        /// Looks up the open document from the page node on each call instead of storing it, and
        /// locks it for SaveDB and for transactions.
        /// </summary>
        private class OpenedPage : PageTransactionManager
        {
            internal OpenedPage(PageNode pageNode)
                : base(pageNode)
            {
            }

            override public bool SaveDB(string dbPath)
            {
                SystemManager.Instance.LOGGER.InfoFormat("表示中図面DB保存: pageNodeId={0}", PageNodeId);
                bool success = true;
                var pageObjectDB = new PageObjectDBManager(dbPath);

                // Resolves the open document on each call. The lock below keeps it stable while
                // its objects are being read.
                var doc = Page.GetDocument();
                using (doc.LockDocument())
                {
                    // Page.Id.Id is the same value as PageNodeId, which the constructor set from
                    // it.
                    success = pageObjectDB.SaveAll(doc.Database, Page.Id.Id);
                }
                return success;
            }

            protected override bool ExecuteTransaction(Func<Transaction, Database, long, bool> func, bool throwOnError)
            {
                SystemManager.Instance.LOGGER.InfoFormat("表示中図面Transactionブロック処理: pageNodeId={0}", PageNodeId);
                bool success = false;

                // The document is fetched again here rather than cached, so a page that was closed
                // after the instance was built is not found through a stale reference.
                var doc = Page.GetDocument();
                using (doc.LockDocument())
                {
                    SystemManager.Instance.LOGGER.DebugFormat("表示中図面Lock実行: pageNodeId={0}", PageNodeId);

                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // 処理実施
                            success = InternalExecute(tr, doc.Database, PageNodeId, func, throwOnError);
                        }
                        catch (Exception ex)
                        {
                            SystemManager.Instance.LOGGER.Error(ex.Message, ex);

                            // 例外発生時にスローする場合のみ
                            if (throwOnError)
                            {
                                throw;
                            }
                            //例外をスローしない場合、呼出元でcommit実行か、truncate、deleteを行うこと。
                            success = false;
                        }
                    }

                    // このタイミングでファイル保存を行う。
                    if (success && IsSave)
                    {
                        SystemManager.Instance.LOGGER.InfoFormat("表示中図面Transactionファイル保存: pageNodeId={0}, path={1}", PageNodeId, doc.Database.Filename);
                        // Runs under the same lock as the transaction and only after a committed
                        // transaction with IsSave true.
                        DwgInfoUtils.SaveWithoutUpdateWindow(doc.Database);
                    }
                }

                // Returns false when the callback returned false, or when an exception was caught
                // and throwOnError was false.
                return success;
            }
        }
    }
}
