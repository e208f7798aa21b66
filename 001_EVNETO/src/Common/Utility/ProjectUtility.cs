/*
 * Resolves which registered project a drawing file belongs to and reads drawing data from that
 * project's SQLite database. Projects come from the ProjectList section of the user ini file,
 * where each key is a project name and each value is the path of its database file. The project
 * folder is the directory that holds that database. Drawing paths are either rebuilt from
 * CONF_ProjectTree rows or read from the CONF_StylePage save paths, which are relative to that
 * folder. The Document and Database overloads pass their file name down to the string overloads,
 * and each query opens its own connection.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EVNETO.Common.IJEApp;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using System;
using quavirel = Valrolio.Quavirel;

namespace EVNETO.Common.Utility
{
  /// <summary>
  /// プロジェクト DB に関するユーティリティ。
  /// ツールメニューから設定する DB パスはプロジェクトのメインのものと仮定する。
  /// </summary>
  public static class ProjectUtility
  {
    /// <summary>
    /// 登録されているプロジェクトの名称一覧を取得。
    /// アクセスの先ではファイルの存在をチェックするわけではない。
    /// </summary>
    /// <returns>プロジェクト名称一覧</returns>
    public static IEnumerable<string> GetProjectNames()
    {
      // The list is read from the user ini file on every call, so registrations made while the
      // program is running are seen at once.
      EVNETO.Common.Ini.IniFile ini = new Ini.IniFile(Ini.IniFile.FileKind.User);
      return ini.GetKeyList("ProjectList");
    }

    /// <summary>
    /// 引数 DWG が属するプロジェクト名を返す
    /// </summary>
    public static string GetDWGOwnerProject(string dwgPath)
    {
      // A null or empty path returns before the ini file is read at all.
      if (string.IsNullOrEmpty(dwgPath))
        return null;

      // Projects are tried in ini key order, and the first one that matches wins.
      foreach (string projName in ProjectUtility.GetProjectNames())
      {
        string projFolder = ProjectUtility.GetProjectFolderPath(projName);
        // The folder substring test comes first because && short-circuits, so projects whose
        // folder cannot contain the path never trigger the database query in GetProjectDWGFiles.
        // The final List.Contains check is an exact, case-sensitive string match against the
        // rebuilt paths.
        if (projFolder != null
            && dwgPath.Contains(projFolder)
            && ProjectUtility.GetProjectDWGFiles(projName).Contains(dwgPath))
          return projName;
      }

      return null;
    }

    /// <summary>
    /// 引数DWGファイルのPageNodeIDを返す
    /// </summary>
    public static long GetPageNodeId(string dwgPath)
    {
      // プロジェクトを探す
      var projName = GetDWGOwnerProject(dwgPath);
      // -1 is the single sentinel for every failure in this method: no owning project, no table,
      // or no matching row.
      if (string.IsNullOrEmpty(projName))
        return -1;

      var projDBPath = GetProjectDBPath(projName);

      // DBファイルに絶対パスでは登録されてないので、相対パスに変換
      var projFolder = Path.GetDirectoryName(projDBPath);
      // Example: with the database at C:\P\proj.db the folder is C:\P (length 4), so C:\P\A\x.dwg
      // becomes A\x.dwg, which is the form stored in SavePath.
      var relDwgPath = dwgPath.Substring(projFolder.Length + 1);  // + 1 はセパレータ "\"

      using (var conn = new SQLite.DBConnection(projDBPath, true))
      {
        // Single quotes are doubled so the relative path stays inside one SQL string literal.
        var sql = string.Format("SELECT {0} FROM {1} WHERE {2} = '{3}'",
                                ProjectDBDef.CONF_StylePage.NodeId,
                                ProjectDBDef.TableNames.CONF_StylePage,
                                ProjectDBDef.CONF_StylePage.SavePath,
                                relDwgPath.Replace("'", "''"));

        var table = conn.Execute(sql);
        if (table == null)
          return -1;

        var row = table.AsEnumerable().FirstOrDefault();
        if (row == null)
          return -1;

        // Only the first matching row is used, and -1 is passed to Misc.GetLong as the default.
        return Misc.GetLong(row, ProjectDBDef.CONF_StylePage.NodeId, -1);
      }
    }

    /// <summary>
    /// ProjectTreeの図面ノードのIDリストを返す
    /// 改版履歴は除く（２が図面を表すパス用ノード）
    /// </summary>
    public static List<long> GetPageNodeIds(string dbPath)
    {
      using (var conn = new SQLite.DBConnection(dbPath, true))
      {
        // Kind 2 selects drawing nodes, and JogaiFlg = 0 leaves out excluded rows. dbPath is used
        // as given, without the registration checks the other methods apply.
        var sql = string.Format("SELECT {0} FROM {1} WHERE {2} = 2 AND {3} = 0",
                                ProjectDBDef.CONF_ProjectTree.NodeId,
                                ProjectDBDef.TableNames.CONF_ProjectTree,
                                ProjectDBDef.CONF_ProjectTree.Kind,
                                ProjectDBDef.CONF_ProjectTree.JogaiFlg);

        var table = conn.Execute(sql);
        if (table == null)
          return new List<long>();

        // Each row becomes its NodeId, with -1 as the default passed to Misc.GetLong.
        return table.AsEnumerable().Select(r => Misc.GetLong(r, ProjectDBDef.CONF_ProjectTree.NodeId, -1)).ToList();
      }
    }

    /// <summary>
    /// 引数 DB が表すものに対応するPageIdを返す
    /// </summary>
    public static long GetPageNodeId(Database db)
    {
      if (db == null)
        return -1;

      // Delegates to the file-name overload, so a Database lookup gives the same result as passing
      // its Filename directly.
      return GetPageNodeId(db.Filename);
    }

    /// <summary>
    /// 引数 Doccument が開いている図面に対応するPageIdを返す
    /// </summary>
    public static long GetPageNodeId(quavirel.ApplicationServices.Document doc)
    {
      if (doc == null)
        return -1;

      // Document goes to Database, then to Filename, following the same chain as the other
      // overloads.
      return GetPageNodeId(doc.Database);
    }

    /// <summary>
    /// 引数 DB が属するプロジェクト名を返す
    /// </summary>
    public static string GetDWGOwnerProject(Database db)
    {
      if (db == null)
        return null;

      return ProjectUtility.GetDWGOwnerProject(db.Filename);
    }

    /// <summary>
    /// 引数 Document が開いている図面が属するプロジェクト名を返す
    /// </summary>
    public static string GetDWGOwnerProject(quavirel.ApplicationServices.Document doc)
    {
      if (doc == null)
        return null;

      return ProjectUtility.GetDWGOwnerProject(doc.Database);
    }

    /// <summary>
    /// プロジェクト名からデータベースファイルのパスを取得。
    /// </summary>
    /// <param name="projName">プロジェクト名称</param>
    /// <returns>データベースファイルのパス。引数のプロジェクトが存在しない場合には nullptr。</returns>
    public static string GetProjectDBPath(string projName)
    {
      string dbPath = null;
      // The name must be registered, and this test ignores case.
      if (GetProjectNames().Any(x => string.Compare(x, projName, true) == 0))
      {
        EVNETO.Common.Ini.IniFile ini = new Ini.IniFile(Ini.IniFile.FileKind.User);
        dbPath = ini.GetValue("ProjectList", projName, "");
        // A project that is registered but whose database file is missing is treated like an
        // unknown project. Its folder and drawing lookups then return null or empty results.
        if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
          dbPath = null;
      }

      return dbPath;
    }

    /// <summary>
    /// データベースファイルのパスからプロジェクト名称を取得。
    /// </summary>
    /// <param name="dbPath">データベースファイルのパス</param>
    /// <returns>プロジェクト名称。該当するデータベースファイルが存在しない場合はnullptr。</returns>
    public static string GetProjectNameFromDBPath(string dbPath)
    {
      // Only an existing file can be matched to a project.
      if (string.IsNullOrEmpty(dbPath) || !File.Exists(dbPath))
        return null;

      EVNETO.Common.Ini.IniFile ini = new Ini.IniFile(Ini.IniFile.FileKind.User);
      foreach (var projName in EVNETO.Common.Utility.ProjectUtility.GetProjectNames())
      {
        string projFolder = EVNETO.Common.Utility.ProjectUtility.GetProjectFolderPath(projName);
        // The registered ini value must equal dbPath, ignoring case, and dbPath must also contain
        // the folder derived from that same registration.
        if (projFolder != null
            && dbPath.Contains(projFolder)   // プロジェクトのフォルダと異なる場合はNG
            && (0 == string.Compare(ini.GetValue("ProjectList", projName, ""), dbPath, true)))
          return projName;
      }

      return null;
    }

    /// <summary>
    /// Key=プロジェクト名称、Val=データベースファイルのパス
    /// </summary>
    public static Dictionary<string, string> GetProjects()
    {
      EVNETO.Common.Ini.IniFile ini = new Ini.IniFile(Ini.IniFile.FileKind.User);
      // Values are the raw ini strings with "" as the default. Unlike GetProjectDBPath, this does
      // not check that the files exist.
      return ini.GetKeyList("ProjectList").ToDictionary(x => x, x => ini.GetValue("ProjectList", x, ""));
    }

    /// <summary>
    /// プロジェクト名からフォルダのパスを取得。
    /// </summary>
    /// <param name="projName">プロジェクト名称</param>
    /// <returns>フォルダのパス。引数のプロジェクトが存在しない場合は nullptr。</returns>
    public static string GetProjectFolderPath(string projName)
    {
      string dbPath = GetProjectDBPath(projName);
      if (dbPath == null)
        return null;

      // The project folder is simply the directory that contains the database file.
      return Path.GetDirectoryName(dbPath);
    }

    /// <summary>
    /// プロジェクトに属する図面ファイルのパスを取得
    /// </summary>
    /// <param name="projName">プロジェクト名称</param>
    /// <returns>プロジェクトに属する図面ファイルのパス。</returns>
    public static List<string> GetProjectDWGFiles(string projName)
    {
      List<string> dwgs = new List<string>();

      // プロジェクトの DB フォルダパスの取得。
      string projDBPath = GetProjectDBPath(projName);
      // Returns an empty list, not null, when the project has no usable database.
      if (projDBPath == null ||
          !File.Exists(projDBPath))
        return dwgs;

      // 図面情報テーブルのデータを取得する。
      DataTable dataTable = null;
      // Excluded rows are filtered out in SQL, and ORDER BY OrderNo fixes the order of the
      // returned paths.
      string sql = "SELECT " +
                   string.Format("{0}, {1}, {2}, {3}",
                                 ProjectDBDef.CONF_ProjectTree.NodeId,
                                 ProjectDBDef.CONF_ProjectTree.NodeName,
                                 ProjectDBDef.CONF_ProjectTree.Kind,
                                 ProjectDBDef.CONF_ProjectTree.ParentNodeId) +
                   string.Format(" FROM {0}", ProjectDBDef.TableNames.CONF_ProjectTree) +
                   string.Format(" Where {0} = 0 ORDER BY {1}", ProjectDBDef.CONF_ProjectTree.JogaiFlg, ProjectDBDef.CONF_ProjectTree.OrderNo);
      using (SQLite.DBConnection database = new SQLite.DBConnection(projDBPath, true))
        dataTable = database.Execute(sql);

      if (dataTable == null)
        return dwgs;

      List<DataRow> rows = dataTable.AsEnumerable().ToList();
      // Kind 0 (the root) is dropped and Kind 1 rows are split off as folders. Every other
      // remaining row is treated as a drawing.
      rows.RemoveAll(r => Misc.GetLong(r, ProjectDBDef.CONF_ProjectTree.Kind, -1) == 0); // Don't need root
      List<DataRow> folders = rows.Where(r => Misc.GetLong(r, ProjectDBDef.CONF_ProjectTree.Kind, -1) == 1).ToList();
      rows.RemoveAll(r => folders.Contains(r)); // nodes only

      string projFolder = GetProjectFolderPath(projName);

      foreach (DataRow row in rows)
      {
        List<string> path = new List<string>();
        // The file name is the node name with ".dwg" appended.
        path.Add(Misc.GetString(row, ProjectDBDef.CONF_ProjectTree.NodeName, null) + ".dwg");

        long parentId = Misc.GetLong(row, ProjectDBDef.CONF_ProjectTree.ParentNodeId, -1);
        // Walks up the parent chain through folder rows only, and stops at the first parent that
        // is not a folder, such as the removed root. Example: drawing "D1" with parent 5 ("Sub"),
        // whose parent is 3 ("Top"), whose parent is 1 (the root), gives
        // projFolder\Top\Sub\D1.dwg.
        while (true)
        {
          DataRow folder = folders.FirstOrDefault(r => Misc.GetLong(r, ProjectDBDef.CONF_ProjectTree.NodeId, -1) == parentId);
          if (folder == null)
            break;

          path.Insert(0, Misc.GetString(folder, ProjectDBDef.CONF_ProjectTree.NodeName, null));
          parentId = Misc.GetLong(folder, ProjectDBDef.CONF_ProjectTree.ParentNodeId, -1);
        }
        // The project folder goes in front so the result is an absolute path.
        path.Insert(0, projFolder);

        dwgs.Add(System.IO.Path.Combine(path.ToArray()));
      }

      return dwgs;
    }

    /// <summary>
    /// 図面からプロジェクトが管理するデータベースと図面の情報を取得。
    /// </summary>
    /// <param name="dwgPath">DWG フォルダパス</param>
    /// <param name="pageNodeId">CONF_ProjectTree の NODE_ID</param>
    /// <param name="dbPath">プロジェクト DB フォルダパス</param>
    public static bool GetProjDBAndPageID(string dwgPath, out long pageNodeId, out string dbPath)
    {
      // Out parameters are set first, and the calls below then overwrite them.
      pageNodeId = -1L;
      dbPath = null;
      pageNodeId = ProjectUtility.GetPageNodeId(dwgPath);
      string projName = ProjectUtility.GetDWGOwnerProject(dwgPath);
      dbPath = ProjectUtility.GetProjectDBPath(projName);
      // Success needs both a non-negative node ID and a non-empty database path.
      if (pageNodeId < 0 ||
          string.IsNullOrEmpty(dbPath))
        return false;
      else
        return true;
    }

    /// <summary>
    /// 図面からプロジェクトが管理するデータベースと図面の情報を取得。
    /// </summary>
    /// <param name="db">DX データベース</param>
    /// <param name="pageNodeId">CONF_ProjectTree の NODE_ID</param>
    /// <param name="dbPath">プロジェクト DB フォルダパス</param>
    public static bool GetProjDBAndPageID(Database db, out long pageNodeId, out string dbPath)
    {
      // Out parameters must be assigned before the null return.
      pageNodeId = -1L;
      dbPath = null;
      if (db == null)
        return false;

      return GetProjDBAndPageID(db.Filename, out pageNodeId, out dbPath);
    }

    /// <summary>
    /// 図面からプロジェクトが管理するデータベースと図面の情報を取得。
    /// </summary>
    /// <param name="doc">Document</param>
    /// <param name="pageNodeId">CONF_ProjectTree の NODE_ID</param>
    /// <param name="dbPath">プロジェクト DB フォルダパス</param>
    public static bool GetProjDBAndPageID(quavirel.ApplicationServices.Document doc, out long pageNodeId, out string dbPath)
    {
      // Same defaults as the Database overload, so a null document yields -1 and null.
      pageNodeId = -1L;
      dbPath = null;
      if (doc == null)
        return false;

      return GetProjDBAndPageID(doc.Database, out pageNodeId, out dbPath);
    }

    /// <summary>
    /// This is an iterator, so GetProjectDWGFiles runs on first enumeration. It yields each open
    /// document whose database file name exactly matches one of the rebuilt project drawing paths.
    /// </summary>
    public static IEnumerable<quavirel.ApplicationServices.Document> GetOpeningPages(string projName)
    {
      List<string> path = new List<string>();
      var projectFiles = GetProjectDWGFiles(projName);
      foreach (quavirel.ApplicationServices.Document doc in quavirel.ApplicationServices.Core.Application.DocumentManager)
      {
        if (projectFiles.Contains(doc.Database.Filename))
          yield return doc;
      }
    }

    /// <summary>
    /// プロジェクト DB の図面情報テーブルに登録されている xドキュメント名を返却する
    /// </summary>
    /// <param name="projName">プロジェクト名称</param>
    /// <param name="pageNodeId">CONF_ProjectTree の NODE_ID</param>
    /// <returns>フルパス</returns>
    public static string GetPagePath(string projName, long pageNodeId)
    {
      // Returns an empty string, not null, when nothing is found.
      string path = string.Empty;

      // プロジェクトの DB フォルダパスの取得。
      string projDBPath = GetProjectDBPath(projName);
      if (string.IsNullOrEmpty(projDBPath))
        return path;

      // 図面情報テーブルのデータを取得する。
      using (SQLite.DBConnection conn = new SQLite.DBConnection(projDBPath, true))
      {
        // pageNodeId is a long, so it is formatted into the SQL without quoting.
        string sql = string.Format("SELECT {0} FROM {1} WHERE {2} = {3}",
                                   ProjectDBDef.CONF_StylePage.SavePath,
                                   ProjectDBDef.TableNames.CONF_StylePage,
                                   ProjectDBDef.CONF_StylePage.NodeId,
                                   pageNodeId);

        DataTable dataTable = conn.Execute(sql);
        if (dataTable == null || dataTable.Rows.Count == 0)
          return path;

        // SavePath is relative to the project folder, and Path.Combine then prefixes that folder.
        // A rooted SavePath would be returned unchanged by Path.Combine.
        path = Misc.GetString(dataTable.AsEnumerable().First(), ProjectDBDef.CONF_StylePage.SavePath, null);
      }

      // プロジェクトが管理する DB フォルダパスと図面パスを結合した物を図面パスとする。
      path = System.IO.Path.Combine(GetProjectFolderPath(projName), path);
      return path;
    }

    /// <summary>
    /// プロジェクト DB から図面縮尺率の分子/分母を取得する
    /// </summary>
    public static bool GetPageScale(string dbPath, long pageNodeId, out double numerator, out double denominator)
    {
      // Preset to 1.0, so a failed lookup leaves the caller with a 1:1 scale.
      numerator = 1.0;
      denominator = 1.0;

      using (SQLite.DBConnection conn = new SQLite.DBConnection(dbPath, true))
      {
        string sql = string.Format("SELECT {0}, {1} FROM {2} WHERE {3} = {4}",
                                   ProjectDBDef.CONF_StylePage.Scale1,
                                   ProjectDBDef.CONF_StylePage.Scale2,
                                   ProjectDBDef.TableNames.CONF_StylePage,
                                   ProjectDBDef.CONF_StylePage.NodeId,
                                   pageNodeId);

        DataTable dataTable = conn.Execute(sql);
        if (dataTable == null)
          return false;

        DataRow row = dataTable.AsEnumerable().FirstOrDefault();
        if (row == null)
          return false;
        
        // Scale1 is the numerator and Scale2 the denominator. For example, 1 and 100 give a 1/100
        // scale, and each column falls back to 1.0.
        numerator = Misc.GetDouble(row, ProjectDBDef.CONF_StylePage.Scale1, 1.0);
        denominator = Misc.GetDouble(row, ProjectDBDef.CONF_StylePage.Scale2, 1.0);
        return true;
      }
    }
  }
}
