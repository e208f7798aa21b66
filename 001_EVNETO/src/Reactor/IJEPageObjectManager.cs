/*
 * Keeps one shared manager of page reactors, each tied to a document, and answers lookups over
 * them. CreateInstance must run first: before it, GetIJEId and Current return null. Reactors are
 * found by drawing database, active document, page node ID or project database path.
 * GetPageSymbolRecord reads the page symbols of a project's drawings, opening one transaction per
 * drawing.
 */
using System.Collections.Generic;
using System.Linq;
using EVNETO.Common.Page;
using EVNETO.PageObject;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.DatabaseServices;

namespace EVNETO.Reactor
{
  /// <summary>
  /// 図面単位のIJE操作を取り扱うリアクタクラス群を管理するクラス(シングルトン)
  /// </summary>
  class IJEPageObjectManager : DocumentReactorManager<IJEPageReactor>
  {
    #region プロパティ

    /// <summary>
    /// インスタンス取得
    /// </summary>
    public static IJEPageObjectManager Instance { get; private set; }
    
    #endregion

    #region 生成・開放

    /// <summary>
    /// シングルトンの生成
    /// </summary>
    public static void CreateInstance()
    {
      // Calling it again keeps the existing instance.
      if (Instance == null)
      {
        Instance = new IJEPageObjectManager();
      }
    }

    /// <summary>
    /// シングルトンの開放
    /// </summary>
    public static void Terminate()
    {
      if (Instance != null)
      {
        // Disposed before the field is cleared, so a later CreateInstance builds a new manager.
        Instance.Dispose();
        Instance = null;
      }
    }

    /// <summary>
    /// コンストラクタ(外部生成禁止)
    /// </summary>
    private IJEPageObjectManager()
    {
    }

    #endregion

    #region スタティック

    /// <summary>
    /// 指定したオブジェクトのIdおよび所属ページリアクターのIdから、
    /// 図面が異なるオブジェクトを区別するためのIdを取得する
    /// </summary>
    /// <param name="id">オブジェクトId</param>
    /// <returns>区別用Id</returns>
    public static IJEObjId GetIJEId(ObjectId id)
    {
      // Objects with no database, or calls before CreateInstance, give null.
      if (id.Database == null || Instance == null)
      {
        return null;
      }

      foreach (var r in Instance.Reactors)
      {
        // Matches by database identity; the result pairs the page node ID with the object ID, so
        // equal object IDs in different drawings stay distinct.
        if (r.Document.Database == id.Database)
        {
          return new IJEObjId(r.PageNodeId, id);
        }
      }

      // No reactor for the object's drawing also gives null.
      return null;
    }

    /// <summary>
    /// カレントドキュメントのページリアクター取得
    /// </summary>
    public static IJEPageReactor Current
    {
      get
      {
        if (Instance == null || Application.DocumentManager.MdiActiveDocument == null)
        {
          return null;
        }

        // Null when no document is active or the active document has no reactor.
        return Instance.Reactors.FirstOrDefault(x => x.Document == Application.DocumentManager.MdiActiveDocument);
      }
    }
    #endregion


    /// <summary>
    /// 指定したプロジェクトに紐づいたページリアクター一覧の取得
    /// </summary>
    /// <param name="dbPath">プロジェクトDBPath</param>
    /// <returns>ページリアクターオブジェクトの列挙子</returns>
    public IEnumerable<IJEPageReactor>  GetProjectPages(string dbPath)
    {
      // Lazy: reactors are filtered as the caller enumerates, with a case-insensitive path
      // comparison.
      foreach (var r in Reactors)
      {
        if (string.Compare(r.ProjectDBPath, dbPath, true) == 0)
        {
          yield return r;
        }
      }
    }

    /// <summary>
    /// 指定したページノードIdに紐づくページリアクターの取得(なければnull)
    /// </summary>
    /// <param name="pageNodeId">ページノードId</param>
    /// <returns>ページリアクター</returns>
    public IJEPageReactor GetReactor(long pageNodeId)
    {
      return Reactors.FirstOrDefault(x => x.PageNodeId == pageNodeId);
    }

    /// <summary>
    /// 指定したデータベースに紐づくページリアクターの取得(なければnull)
    /// </summary>
    /// <param name="db">DwgDatabase</param>
    /// <returns>ページリアクター</returns>
    public IJEPageReactor GetReactor(Database db)
    {
      return Reactors.FirstOrDefault(x => db == x.Document.Database);
    }
    
    /// <summary>
    /// ページシンボル情報取得(指定したプロジェクトのアクティブな図面がすべて対象)
    /// </summary>
    /// <param name="dbPath">プロジェクトパス</param>
    /// <param name="symbolType">シンボルタイプ</param>
    /// <returns>指定した種別のページシンボル</returns>
    public List<PageSymbolRecord> GetPageSymbolRecord(string dbPath, System.Type symbolType = null)
    {
      var list = new List<PageSymbolRecord>();
      // Here the path comparison uses ==, which is ordinal and case-sensitive, unlike
      // GetProjectPages.
      foreach(var r in Reactors.Where(r=> r.ProjectDBPath == dbPath))
      {
        // One transaction per drawing, since each reactor has its own database; it is disposed
        // after reading without a commit.
        using (var tran = r.Document.Database.TransactionManager.StartTransaction())
        {
          var factory = new PageObjectFactory(tran, r.Document.Database, r.PageNodeId);
          foreach (ObjectId id in r.GetIJEObjectIds(symbolType,true))
          {
            var symbol = factory.GetPageSymbol(id);
            if (symbolType != null)
            {
              // Exact type match, so symbols of types derived from symbolType are left out; a null
              // symbolType keeps every symbol.
              if (symbolType == symbol.GetType())
              {
                list.Add(new PageSymbolRecord(symbol, r.Document.Database));
              }
            }
            else
            {
              list.Add(new PageSymbolRecord(symbol, r.Document.Database));
            }
          }
        }
      }
      return list;
    }
  }
}
