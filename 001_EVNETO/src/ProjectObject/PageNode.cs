/*
 * Represents one drawing page in the project tree, tying a DWG file on disk to rows in
 * CONF_ProjectTree and CONF_StylePage. The file location is derived from the page name and its
 * parent: DwgPath is relative to the project folder, and GetDwgFullPath joins it to that folder.
 * Creating, copying, renaming and deleting a page keep the file and the database rows in step.
 * Opening, saving and closing go through the CAD host's document manager, which matches documents
 * by their full path.
 */
using System;
using System.Data;
using System.IO;

using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using EVNETO.Common.SQLite;

using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.ApplicationServices;
using Exception = System.Exception;

namespace EVNETO.ProjectObject
{
  public class PageNode : BaseNode
  {
    //----------------------------------------
    // 固有の変数
    public long KindID = -1;
    public double ScaleNumerator = 1;           // 縮尺（分子）
    public double ScaleDenominator = 1;         // 縮尺（分母）
    public int PageNumber = 1;                  // ページ番号
    public string Location = "";                // ロケーション
    public string OldLocation = "";             // 変更前のロケーション
    public string ZuwakuPath = "";              // 図枠ファイルパス
    /// <summary>
    /// Source DWG used by CreateFile; when it is empty, the project's base DWG is used instead.
    /// </summary>
    public string copyPath = "";                // コピー元パス

    private const string dirTemplateDwg = "DWG";
    private const string fileTemplateDwg = "Template.dwg";
    public const string DwgExtend = ".dwg";
    // 図面のバージョン
    public const string CurrentVersion = "2015060501";

    /// <summary>
    /// Path relative to the project folder: null without a parent, a file under __removed__ when
    /// the page is removed, Name.dwg directly under a project, and otherwise joined to the folder's
    /// RelationPath. E.g. a removed page with Id 5 and Name A gives __removed__\5.A..removed, and
    /// page A in a folder with RelationPath F gives F\A.dwg.
    /// </summary>
    public string DwgPath
    {
      get
      {
        // コンテナがprojectTreeに無い場合（故障の復帰の時などあり）
        NodeId parentId = this.Id.Parent;
        if (parentId == null)
          return null;

        if (JogaiFlg)
          return Path.Combine("__removed__", string.Format("{0}.{1}.{2}", Id.Id, Id.Name, ".removed"));


        NodeId.NodeObjectType type = parentId.Type;
        string xpath = Name + DwgExtend;
        if (type == NodeId.NodeObjectType.Project)
          return xpath;

        FolderNode node = parentId.GetObject() as FolderNode;
        return Path.Combine(node.RelationPath, xpath);
      }
    }

    //----------------------------------------
    // コンストラクタ
    public PageNode()
    {
      Id = new NodeId() { Type = NodeId.NodeObjectType.Page };
    }
    /// <summary>
    /// Copies the page-specific fields except OldLocation and copyPath.
    /// </summary>
    public PageNode(PageNode node)
      : base(node)
    {
      ScaleNumerator = node.ScaleNumerator;
      ScaleDenominator = node.ScaleDenominator;
      PageNumber = node.PageNumber;
      Location = node.Location;
      ZuwakuPath = node.ZuwakuPath;
      KindID = node.KindID;
    }

    // DWGファイルのフルパス取得
    public string GetDwgFullPath()
    {
      // Requires a Project ancestor that the tree manager can resolve; that project's Folder is
      // the root DwgPath is joined to.
      NodeId parentId = Id.GetParentProjectId();
      ProjectNode node = parentId.GetObject() as ProjectNode;
      return Path.Combine(node.Folder, DwgPath);
    }

    public bool GetNodeId(DBConnection db, string pageName)
    {
      string sql;
      // Takes the first non-removed row whose name matches and whose Kind equals this id's type;
      // only Id and Name are set, and the Parent link is left as it was.
      sql = string.Format("SELECT NodeId FROM CONF_ProjectTree WHERE NodeName = '{0}' AND Kind = {1} AND JogaiFlg=0;",
        Common.Utility.StringUtils.EscapeSql(pageName),
        (int)Id.Type);

      SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", sql);
      DataTable dt = db.ExecuteNonExcp(sql);

      if (dt == null || dt.Rows.Count == 0)
      {
        return false;
      }
      this.Id.Id = dt.Rows[0].Field<long>("NodeId");
      this.Id.Name = pageName;
      return true;
    }

    public bool GetJogaiNodeId(DBConnection db, long nodeId)
    {
      string sql;
      // Looks up a removed page by id; the parent is rebuilt as a Project holding only its id, so
      // its name stays empty and GetTreeFullPath stops below it.
      sql = string.Format("SELECT NodeId, NodeName, ParentNodeId FROM CONF_ProjectTree WHERE NodeId = '{0}' AND Kind = 2 AND JogaiFlg=1", 
        nodeId);

      SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", sql);
      DataTable dt = db.ExecuteNonExcp(sql);

      if (dt == null || dt.Rows.Count == 0)
      {
        return false;
      }

      this.Id.Parent = new NodeId();
      this.Id.Parent.Type = NodeId.NodeObjectType.Project;
      this.Id.Parent.Id = dt.Rows[0].Field<long>("ParentNodeId");
      this.Id.Id = dt.Rows[0].Field<long>("NodeId");
      this.Id.Name = dt.Rows[0].Field<string>("NodeName");

      return true;
    }

    //----------------------------------------
    // 内部メソッド
    public override bool InternalDelete()
    {
      // ファイルの削除
      try
      {
        // Only IOException is caught and turned into false; database rows are not touched here.
        File.Delete(GetDwgFullPath());
      }
      catch (IOException e)
      {
        SystemManager.Instance.LOGGER.ErrorFormat("ファイルの削除に失敗。{0}:{1}", GetDwgFullPath(), e.Message);
        return false;
      }
      return true;
    }

    public override bool InternalRemove()
    {
      // Always reports success; no file work is done on remove.
      return true;
    }

    public void InternalCopy(DBConnection db, string fromDwgPath)
    {
      SystemManager.Instance.LOGGER.Info("Start");

      // ファイルの存在チェック
      if (File.Exists(GetDwgFullPath()))
      {
        SystemManager.Instance.LOGGER.FatalFormat("同名のファイルが存在した。{0}", GetDwgFullPath());
        throw new InvalidOperationException("同名のファイルが存在します。");
      }

      // データベースの登録
      InsertProjectTreeDb(db);
      InsertAttributeDB(db, Info);
      InsertStyleLineNumberDB(db);
      InsertSytleTypeDB(db);
      InsertStyleContactTableDB(db);
      InsertStyleSymbolDB(db);
      InsertPageDB(db);

      SystemManager.Instance.LOGGER.DebugFormat("DWGファイルのコピー [{0}]→[{1}]", fromDwgPath, GetDwgFullPath());
      File.Copy(fromDwgPath, GetDwgFullPath());

      SystemManager.Instance.LOGGER.Info("End");
    }

    public override bool isOpened()
    {
      // A page counts as open when the host has a document at this page's full path.
      Document doc = GetDocument();
      if (doc == null)
        return false;
      return true;
    }

    // DWGファイルを開く
    public Document Open()
    {
      // Returns null when the file is missing; a document that is already open is made current
      // instead of being opened a second time.
      string filePath = GetDwgFullPath();
      if (File.Exists(filePath) == false)
      {
        SystemManager.Instance.LOGGER.FatalFormat("DWGファイルが存在しない。 {0}", filePath);
        return null;
      }

      // 既に開かれていたら、カレントにして終了
      Document doc = GetDocument();
      if (doc != null)
      {
        SystemManager.Instance.LOGGER.DebugFormat("既に開かれているので、カレントに設定する。 {0}", doc.Name);
        Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = doc;
        return doc;
      }

      // 未オープンの場合、ファイルを開く
      DocumentCollection coll = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager;
      SystemManager.Instance.LOGGER.DebugFormat("DWGを開く。 {0}", filePath);
      doc = coll.Open(filePath, false);
      if (doc != null)
      {
        SystemManager.Instance.LOGGER.DebugFormat("開いた図面をカレントに設定する。 {0}", doc.Name);
        // 開いた図面をカレントにする
        coll.MdiActiveDocument = doc;

        // バージョンの取得
        string version = Common.Utility.DwgDictionaryUtils.LoadFileInfoDictionary(doc.Database);
        // An empty string and CurrentVersion pass silently; any other value is only logged, and
        // the document is still returned.
        switch (version)
        {
          case "":
          case CurrentVersion:
            break;
          default:
            SystemManager.Instance.LOGGER.ErrorFormat("バージョンが不正です。[{0}]", version);
            break;
        }
      }

      return doc;
    }

    // 図面を閉じる（保存しない）
    public bool CloseAndDiscard()
    {
      // Documents are matched by exact Database.Filename equality with the full path; true is
      // returned even when no document matches.
      string path = GetDwgFullPath();

      DocumentCollection coll = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager;
      foreach (Document d in coll)
      {
        if (d.Database.Filename == path)
        {
          d.CloseAndDiscard();
          SystemManager.Instance.LOGGER.InfoFormat("「{0}」を閉じました", path);
          break;
        }
      }

      return true;
    }

    // 図面を保存（閉じはしない）
    public bool Save()
    {
      // Uses the same exact-path match as CloseAndDiscard, saves only the first match, and returns
      // true either way.
      string path = GetDwgFullPath();

      DocumentCollection coll = Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager;
      foreach (Document d in coll)
      {
        if (d.Database.Filename == path)
        {
          DwgInfoUtils.SaveWithoutUpdateWindow(d.Database);
          SystemManager.Instance.LOGGER.InfoFormat("「{0}」を保存", path);
          break;
        }
      }

      return true;
    }

    public override void Save(DBConnection db)
    {
          // DWGファイルの作成
          CreateFile();
          // The file already exists at this point; rows are written only after CreateFile has
          // succeeded, since it throws on a clash or a missing source.
          base.Save(db);
          InsertPageDB(db);
    }

    public override void Load(DBConnection db)
    {
      base.Load(db);
      // Reads CONF_StylePage by Id.Id after the base load.
      LoadPageDB(db);
    }

    public override void Update(DBConnection db, bool bUpdateChildren)
    {
          base.Update(db, bUpdateChildren);
          UpdatePageDB(db);
    }

    // 名前の更新
    public override void UpdateName(DBConnection db, string newName)
    {
          SystemManager.Instance.LOGGER.InfoFormat("名称の更新 [{0}] → [{1}]", Name, newName);

          // Renaming moves the DWG, which cannot be done while the host holds it open.
          if (isOpened())
          {
            SystemManager.Instance.LOGGER.Error("DWGファイルが開いているため、更新できない");
            throw new InvalidOperationException(string.Format("{0}ファイルを閉じてください。", Name));
          }

          // Captured before the base rename because DwgPath is derived from Name; e.g. renaming A
          // to B moves ...\A.dwg to ...\B.dwg.
          string oldPath = GetDwgFullPath();
          base.UpdateName(db, newName);
          // SavePath is rewritten from the new DwgPath before the file is moved.
          UpdatePageDB(db);

          // ファイル名を更新
          SystemManager.Instance.LOGGER.DebugFormat("ファイル名の更新 [{0}] → [{1}]", oldPath, GetDwgFullPath());
          File.Move(oldPath, GetDwgFullPath());
    }

    //----------------------------------------
    // 個別メソッド
    // DWGファイルの作成
    private bool CreateFile()
    {
      SystemManager.Instance.LOGGER.Info("Start");
      // --親となるプロジェクトから、ベースのDWGファイルのパスを取得する
      NodeId parentId = this.Id.GetParentProjectId();
      // Throws if no project node is found; the target is the same full path GetDwgFullPath gives.
      ProjectNode prjNode = parentId.GetObject() as ProjectNode;
      if (prjNode == null)
      {
        throw new Exception("プロジェクトがありません。");
      }

      // --作成先のファイルパス
      string toPath = Path.Combine(prjNode.Folder, DwgPath);


      // ファイル存在チェック
      if (File.Exists(toPath))
      {
        string msg = string.Format("既に同名のDWGファイルがあります。\n[{0}]", toPath); 
        throw new Exception(msg);
      }

      string fromPath;
      // コピー元
      if (copyPath.Length == 0)
        fromPath = prjNode.GetBaseDwgPath();
      else
        fromPath = copyPath;
        
      // Both an existing target and a missing source throw a plain Exception before anything is
      // copied.
      if (File.Exists(fromPath) == false)
      {
        string msg = string.Format("コピー元のTemplate.dwgファイルがありません。\n[{0}]", fromPath); 
        throw new Exception(msg);
      }

      SystemManager.Instance.LOGGER.DebugFormat("テンプレートファイルのコピー [{0}] → [{1}]", fromPath, toPath);
      File.Copy(fromPath, toPath);
      SystemManager.Instance.LOGGER.Info("End true");
      return true;
    }

    protected void InsertPageDB(DBConnection db)
    {
      string sql;
      // Stores the relative DwgPath as SavePath; Scale1 is the numerator and Scale2 the
      // denominator, and text values are escaped.
      sql = string.Format("INSERT INTO CONF_StylePage (NodeId, KindID, SavePath, Scale1, " +
        "Scale2, PageNo, LocationNo, ZuwakuPath) VALUES " +
        "({0}, {1}, '{2}', {3}, {4}, {5}, '{6}', '{7}')",
        this.Id.Id,
        KindID,
        Common.Utility.StringUtils.EscapeSql(DwgPath), ScaleNumerator, ScaleDenominator, PageNumber,
        Common.Utility.StringUtils.EscapeSql(Location),
        Common.Utility.StringUtils.EscapeSql(ZuwakuPath)
      );
      SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", sql);
      db.Execute(sql);
    }

    private void LoadPageDB(DBConnection db)
    {
      string sql;
      sql = string.Format("SELECT * FROM CONF_StylePage WHERE NodeId={0}", this.Id.Id);
      SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", sql);
      DataTable dt = db.Execute(sql);

      // With no row, the defaults stay; PageNo is read as a 64-bit integer and narrowed to int,
      // and null texts become empty strings.
      if (dt.Rows.Count > 0)
      {
        this.KindID = dt.Rows[0].Field<long>("KindID");
        this.ScaleNumerator = dt.Rows[0].Field<double>("Scale1");
        this.ScaleDenominator = dt.Rows[0].Field<double>("Scale2");
        this.PageNumber = (Int32)dt.Rows[0].Field<long>("PageNo");
        this.Location = dt.Rows[0].Field<string>("LocationNo") ?? String.Empty;
        this.ZuwakuPath = dt.Rows[0].Field<string>("ZuwakuPath") ?? String.Empty;

        SystemManager.Instance.LOGGER.InfoFormat("ページ情報   分母={0}:分子={1}:ページ番号={2}:"
          + "ファイル名={3}:ロケーション={4}:図枠パス={5}:図面種別={6}",
          ScaleDenominator, ScaleNumerator, PageNumber, 
          DwgPath, Location, ZuwakuPath, KindID);
      }
    }

    private void UpdatePageDB(DBConnection db)
    {
      string sql;
      // Writes every page column for this NodeId; an UPDATE that matches no row creates nothing.
      sql = string.Format(
          "UPDATE CONF_StylePage SET " +
          "SavePath='{0}', Scale1={1}, Scale2={2}, PageNo={3}, LocationNo='{4}', ZuwakuPath='{5}', KindID={6} "+
          "WHERE NodeId={7} ",
        Common.Utility.StringUtils.EscapeSql(DwgPath),
        ScaleNumerator,
        ScaleDenominator,
        PageNumber,
        Common.Utility.StringUtils.EscapeSql(this.Location),
        Common.Utility.StringUtils.EscapeSql(ZuwakuPath),
        KindID,
        Id.Id);

      SystemManager.Instance.LOGGER.DebugFormat("SQL={0}", sql);
      db.Execute(sql);
    }


    //-------------------------------------------
    // 静的な関数
    // ページ用のテンプレートDWGファイルのフルパスを取得する
    public static string GetTemplateDwgPath()
    {
      // Result is the template directory followed by DWG\Template.dwg.
      return Path.Combine(
        SystemManager.Instance.ProjectTreeManager.GetTemplateDir(),
        dirTemplateDwg,
        fileTemplateDwg);
    }

    public Document GetDocument()
    {
      // Looked up by full path, so the page must have a resolvable project.
      return DwgInfoUtils.GetDocument(GetDwgFullPath());
    }
  }
}
