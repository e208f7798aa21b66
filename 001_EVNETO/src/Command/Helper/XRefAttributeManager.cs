/*
 * Refreshes the XREFLINK attribute of WatariSymbol objects from address data held in the work
 * database. UpdateAllXRefLinks finds the watari handles on the requested pages and builds two
 * dictionaries, departure and arrival, each mapping a signal code to link text. It then walks
 * every page through PageTransactionManager and calls UpdateXRefLinks inside the transaction of
 * each page that has such symbols. A page whose update throws is recorded as failed, and the rest
 * continue. GetXRefLink and GetAllXRefLinks query AddressAreaTableData through the stored
 * connection and join the addresses with commas.
 */
using Valrolio.Quavirel.DatabaseServices;
using EVNETO.Common.SQLite;
using EVNETO.PageObject;
using EVNETO.Common.IJEApp;
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.Utility;
using EVNETO.Common.Page;

namespace EVNETO.Command.Helper
{
    /// <summary>
    /// 渡りシンボル（XRefLink）情報の管理クラス
    /// </summary>
    public class XRefAttributeManager
    {
        #region Fields

        /// <summary>
        /// Work-database connection used for every address query; set once in the constructor.
        /// </summary>
        private readonly DBConnection _dbConn;

        #endregion Fields

        #region Methods

        /// <summary>
        /// 指定ページ内の全渡りシンボルのXRefLink属性を更新する
        /// </summary>
        /// <param name="targetPageNodeIds">更新処理対象のページNodeID一覧</param>
        /// <param name="failedPageNodeIds">処理失敗したページNodeID一覧</param>
        /// <returns>処理した渡りシンボル数</returns>
        public static int UpdateAllXRefLinks( IEnumerable<long> targetPageNodeIds, out IEnumerable<long> failedPageNodeIds )
        {
            SystemManager.Instance.LOGGER.InfoFormat("XRefLink一括更新処理 -- START --");

            // ページの指定が無い場合は処理しない
            if ( targetPageNodeIds == null || !targetPageNodeIds.Any() )
            {
                SystemManager.Instance.LOGGER.Warn("処理対象のページ指定無し、処理終了");
                // The early exits and the no-failure path all report null rather than an empty
                // sequence, so callers must null-check failedPageNodeIds.
                failedPageNodeIds = null;
                return 0;
            }

            var curDb = SystemManager.Instance.ProjectTreeManager.CurrentWorkDB;
            var dbPath = curDb.Path;
            var xrefManager = new XRefAttributeManager(curDb);

            //  指定ページ内の渡りシンボルを検索
            var symbolTable = new WatariSymbolTableData();
            // Yields records carrying PageNodeId and Handle; these are grouped by page further
            // down.
            var watari = symbolTable.QueryPageHandles(curDb, targetPageNodeIds);
            if ( !watari.Any() )
            {
                // 対象のページ上に渡りシンボル無いので終了
                SystemManager.Instance.LOGGER.Info("更新が必要な渡りシンボル無し、処理終了");
                failedPageNodeIds = null;
                return 0;
            }

            //  発回線・着回線別のXRefLink情報を取得（登録先アドレス情報を利用する）
            var depXrefLinks = xrefManager.GetAllXRefLinks( true );
            var arrXrefLinks = xrefManager.GetAllXRefLinks( false );

            // 更新が必要な渡りシンボル情報を、PageNodeIDをキーにした辞書に変換
            var watariLookup = watari.ToLookup( rec => rec.PageNodeId, rec => rec.Handle );

            var failedIds = new List<long>();

            //  各ページのXRefLink属性を更新
            var transManagers = PageTransactionManager.GetForAllPages( dbPath, 7 );
            var updateCount = 0;
            foreach ( var page in transManagers )
            {
                var pageNodeId = page.PageNodeId;
                // GetForAllPages covers every page in the project, so pages outside the target
                // list or without watari symbols are skipped here.
                if ( !watariLookup.Contains( pageNodeId ) )
                {
                    //  処理対象外あるいは渡りシンボル無し
                    SystemManager.Instance.LOGGER.InfoFormat("更新対象外あるいは渡りシンボル無しのため処理不要、スキップ : pageNodeId={0}", pageNodeId );
                    continue;
                }

                var watariHandles = watariLookup[pageNodeId];
                try
                {
                    SystemManager.Instance.LOGGER.DebugFormat("XRefLinkデータ更新処理実行 : pageNodeId={0}", pageNodeId );

                    //  ページ内の渡りシンボルのXRefLinkデータを更新
                    page.ExecuteThrowOnError(( tran, db, pageId ) =>
                    {
                        // The lambda reports success only when at least one symbol on the page was
                        // updated.
                        int result = xrefManager.UpdateXRefLinks( tran, db, pageNodeId, watariHandles, depXrefLinks, arrXrefLinks );
                        return 0 < result;
                    } );

                    // Counts pages that finished without throwing, and this count is the return
                    // value.
                    updateCount++;
                }
                catch ( System.Exception ex )
                {
                    // An exception stops only this page: it is logged, its id is recorded as
                    // failed, and the loop moves to the next page.
                    SystemManager.Instance.LOGGER.Error( string.Format("XRefLinkデータ更新処理中にエラー、処理スキップ : pageNodeId={0}", pageNodeId), ex );
                    failedIds.Add( pageNodeId );
                }
            }

            failedPageNodeIds = failedIds.Any() ? failedIds : null;

            SystemManager.Instance.LOGGER.InfoFormat("XRefLink一括更新処理 -- END -- : 処理ページ数={0}, 失敗={1}",
                    updateCount, failedIds.Count() );

            return updateCount;
        }

        /// <summary>
        /// XRefAttributeManagerクラスの新しいインスタンスを初期化します。
        /// </summary>
        public XRefAttributeManager( DBConnection dbConn )
        {
            _dbConn = dbConn;
        }

        /// <summary>
        /// 指定ページ内の指定された渡りシンボルのXRefLink属性を更新する
        /// </summary>
        /// <param name="tran"></param>
        /// <param name="db"></param>
        /// <param name="pageNodeId">ページNode</param>
        /// <param name="handles">更新対象の渡りシンボルのハンドル一覧</param>
        /// <param name="depXrefLinks">発回線情報（XRefLink -> 接続先アドレスの辞書）</param>
        /// <param name="arrXrefLinks">着回線情報（XRefLink -> 接続先アドレスの辞書）</param>
        /// <returns>更新した渡りシンボル数</returns>
        public int UpdateXRefLinks( Transaction tran, Database db,
                long pageNodeId, IEnumerable<string> handles,
                IDictionary<string, string> depXrefLinks,
                IDictionary<string, string> arrXrefLinks )
        {
            SystemManager.Instance.LOGGER.InfoFormat("XRefLinkデータ更新 : (pageNodeId={0})", pageNodeId );

            var updateCount = 0;

            var objFactory = new PageObjectFactory( tran, db, pageNodeId );
            foreach ( var hndl in handles )
            {
                // A handle whose object is missing or is not a WatariSymbol is skipped with a
                // warning and not counted.
                WatariSymbol watari = objFactory.GetPageSymbol( DwgInfoUtils.ToObjectId( db, hndl ) ) as WatariSymbol;
                if ( watari == null )
                {
                    SystemManager.Instance.LOGGER.WarnFormat("機器回路シンボル取得失敗（ワークＤＢと図面の不整合？)、処理スキップ : handle={0}", hndl );
                    continue;
                }

                // A null signal code becomes an empty string, so ContainsKey is never passed null.
                var signalCode = watari.SignalCode ?? string.Empty;
                string link = null;
                // Departure symbols read the arrival dictionary and arrival symbols read the
                // departure dictionary; a missing code yields an empty link.
                if ( watari.IsDeparture )
                {
                    // 渡りシンボルが発信の場合は着回線情報からXRefLinkを作る
                    link = arrXrefLinks.ContainsKey( signalCode ) ? arrXrefLinks[signalCode] : string.Empty;
                }
                else
                {
                    // 渡りシンボルが着信の場合は発回線情報からXRefLinkを作る
                    link = depXrefLinks.ContainsKey( signalCode ) ? depXrefLinks[signalCode] : string.Empty;
                }

                //  "-"の後ろのスペース（半角空き）を削除する
                if ( !string.IsNullOrEmpty( link ) )
                {
                    // Every "- " pair is removed. Example: "A- 12,B- 3" becomes "A12,B3".
                    link = link.Replace( "- ", "" );
                }

                // The attribute is written even when the link is empty, which clears the old
                // value. The AppSave result is not checked, so every symbol reaching this point is
                // counted.
                watari.SetAttribute( tran, db, "XREFLINK", link );
                watari.AppSave( tran, db );

                updateCount++;
            }

            SystemManager.Instance.LOGGER.InfoFormat("XRefLinkデータ更新 : count={0} (pageNodeId={1})", updateCount, pageNodeId );

            return updateCount;
        }

        /// <summary>
        /// 指定された渡りシンボルが接続している機器回路情報のリストを機器回路シンボルの属性値表記に変換する
        /// </summary>
        /// <param name="xrefs">機器回路情報リスト</param>
        /// <returns>属性値値表記に変換された文字列</returns>
        public string ToXRefLink( IEnumerable<string> xrefs )
        {
            // Example: ["1","2"] gives "1,2"; an empty sequence gives an empty string.
            return string.Join( ",", xrefs );
        }

        /// <summary>
        /// 渡り回路信号名に対する渡り情報を属性値表記で取得
        /// </summary>
        /// <param name="signalCode">信号名</param>
        /// <param name="queryDeparture">發(true) or 着(false)</param>
        /// <returns></returns>
        public string GetXRefLink(string signalCode, bool queryDeparture )
        {
            // A new table object is created on the stored connection for each call.
            var addrDb = new AddressAreaTableData( _dbConn );
            var xrefs = addrDb.QueryAddressForWatariSymbol( signalCode, queryDeparture );
            string link = ToXRefLink( xrefs );

            //  "-"の後ろのスペース（半角空き）を削除する
            if ( !string.IsNullOrEmpty( link ) )
            {
                link = link.Replace( "- ", "" );
            }

            return link;
        }

        /// <summary>
        /// 登録済の全渡りシンボルに対する渡り情報を属性値表記で取得
        /// </summary>
        /// <param name="queryDeparture">發(true) or 着(false)</param>
        /// <returns>渡り回路信号名(Key) と 渡り情報の属性値表記（Value） の辞書</returns>
        public IDictionary<string, string> GetAllXRefLinks( bool queryDeparture )
        {
            var addrDb = new AddressAreaTableData( _dbConn );

            //発信からの着信信号名(203002A8)などの、渡り情報データを取得
            var addresses = addrDb.QueryAddressForWatariSymbol( queryDeparture );

            //渡り情報データを机信号名でグループ化して、属性地表記に変換
            return addresses.ToDictionary( entry => entry.Key, ToXRefLink );
        }

        #endregion Methods
    }
}
