/*
 * Reloads the configuration data of one or all registered projects, then refreshes the project
 * tree. OnCommand asks for a project name: an empty answer runs Execute on every entry of the
 * project list, while a name runs it only on the entry with that exact key. Execute opens that
 * project's database file and works inside one transaction. It adds default CONF_ rows for new
 * tree nodes, deletes CONF_ and DWG_ rows of nodes gone from CONF_ProjectTree, then syncs page
 * numbers and file names from the tree. The project tree is reloaded only when no project failed;
 * otherwise the failed names are shown in an error message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using EVNETO.Common;
using EVNETO.Common.Interaction;
using EVNETO.Common.SQLite;

using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.ApplicationServices.Core;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;
using IJEApp = EVNETO.Common.IJEApp;
using Application = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Command
{
    /// <summary>
    /// APIプロジェクトリロード
    /// </summary>
    internal class CmdApiReload : BaseCommand
    {
        /// <summary>
        /// Prefix for this command's log entries and its error dialog.
        /// </summary>
        private const string LogHeader = "★API_ProjectReload★";

        /// <summary>
        /// Tables keyed by NodeId; Execute inserts a default row into each of them for a new node
        /// and deletes their rows for a removed node.
        /// </summary>
        private readonly List<string> _confList = new List<string>
        {
            "CONF_StylePage",
            "CONF_StyleSenban",
            "CONF_StyleContactTable",
            "CONF_StyleType",
            "CONF_Attribute"
        };

        /// <summary>
        /// Drawing tables keyed by PageNodeId rather than NodeId, so the delete step matches them
        /// on that column.
        /// </summary>
        private readonly List<string> _dwgList = new List<string>
        {
            "DWG_Location",
            "DWG_PageSymbol",
            "DWG_SenbanSymbol",
            "DWG_WatariSymbol",
            "DWG_WireElement",
            "DWG_ZuwakuAddress",
        };
        
        // プロジェクトツリー
        private const string ProjectTreeSql = "SELECT NodeId, NodeName, OrderNo FROM CONF_ProjectTree WHERE Kind=2;";

        // ファイルを持つ自身は対象外
        private const string NewNodeIdSql =
            "SELECT NodeId, NodeName, OrderNo FROM CONF_ProjectTree WHERE Not Kind = 1" +
            " AND NodeID NOT IN (SELECT NodeID FROM CONF_StylePage);";
        /// <summary>
        /// Finds style pages whose node no longer exists in the tree; their NodeIds drive the
        /// deletes across every table in _confList and _dwgList.
        /// </summary>
        private const string DelNodeIdSql =
            "SELECT NodeId FROM CONF_StylePage WHERE NodeID NOT IN (SELECT NodeID FROM CONF_ProjectTree);";
        public override void OnCommand()
        {
            try
            {
                // Returning here still passes through finally, so Exit runs even when Init fails.
                if (Init() == false) return;

                // Checked before prompting because both the project list and the final reload go
                // through this manager.
                if (IJEApp.SystemManager.Instance.ProjectTreeManager == null)
                {
                    throw new Exception("致命的内部エラー：\nProjectTreeManagerがNULLのため、処理を中断します。");
                }

                var document = Application.DocumentManager.MdiActiveDocument;
                var promptResult =document.Editor.GetString(Language.Instance["MsgInputProjectName"]);

                var projectName = promptResult.StringResult;
                // Each entry pairs a project name (Key) with the path of its database file
                // (Value).
                var projectList = IJEApp.SystemManager.Instance.ProjectTreeManager.GetProjectNameList() ;
                if (!projectList.Any())
                {
                    throw new Exception("User.ini[ProjectList]の定義が空のため、処理を中断します。");
                }

                var errProjects = string.Empty;
                if (String.IsNullOrEmpty(projectName)) 
                {
                    // プロジェクト名が未入力
                    errProjects = DbUpdateAll(projectList);
                }
                else
                {
                    // プロジェクト名が入力
                    var foundFlg = false;
                    // Matching is exact and case-sensitive; the first matching entry is processed
                    // and the loop stops.
                    foreach(var project in projectList)
                    {
                        if (project.Key.Equals(projectName))
                        {
                            foundFlg = true;
                            errProjects = DbUpdate(projectName, project.Value);
                            break;
                        }
                    }
                    if (!foundFlg)
                    {
                        throw new Exception($"指定されたプロジェクト{projectName}がUser.ini[ProjectList]に定義されていないため、処理を中断します。");
                    }
                }
                // Stays empty only when every Execute call returned an empty string.
                if (errProjects.Equals(string.Empty))
                {
                    IJEApp.SystemManager.Instance.ProjectTreeManager.ProjectTreeReload();
                }
                else
                {
                    Message.ErrorFormat("以下のプロジェクトのリロード処理に失敗しました。\n{0}",
                        new []{errProjects});
                }
            }
            catch (Exception e)
            {
                IJEApp.SystemManager.Instance.LOGGER.Fatal(LogHeader, e);
                Message.ErrorFormat("{0}コマンド実行中にエラーが発生しました。\r\n\r\n例外：{1}", new string[] { LogHeader, e.Message });
            }
            finally
            {
                Exit();
            }
            return;
        }
        /// <summary>
        /// Single-project path; returns the project name plus a newline on failure, or an empty
        /// string.
        /// </summary>
        private string DbUpdate(string projectName, string projectPath)
        {
            return Execute(projectName, projectPath);
        }
        /// <summary>
        /// A failure does not stop the loop; if A succeeds and B and C fail, the result is
        /// "B\nC\n".
        /// </summary>
        private string DbUpdateAll(IEnumerable<KeyValuePair<string, string>> projectList)
        {
            var errProjects = string.Empty;
            foreach(var project in projectList)
            {
                errProjects += Execute(project.Key, project.Value);
            }
            return errProjects;
        }
        /// <summary>
        /// CONF_系のプロジェクトノード追加・削除およびCONF_ProjectTreeのノードインデックス更新
        /// （データ更新が入ったので、リロードは別途実施させる）
        /// </summary>
        private string Execute(string projectName, string projectPath)
        {
            try
            {
                // A missing file is caught below and reported as a failure of this project only.
                if (!File.Exists(projectPath))
                {
                    throw new Exception(projectPath + "が存在しません");
                }

                using (var db = new DBConnection(projectPath, true))
                {
                    // The insert, delete and update steps share this transaction and are committed
                    // together at the end.
                    db.BeginTransaction();

                    // Each new node gets one default row in each of the five CONF_ tables. PageNo
                    // comes from OrderNo and SavePath from NodeName with single quotes doubled, so
                    // a node named O'K gets 'O''K.dwg'.
                    var newRows = db.Execute(NewNodeIdSql);
                    if (newRows != null && newRows.Rows.Count > 0)
                    {
                        var addNodeIdList = new List<string>();
                        foreach (dynamic newRow in newRows.Rows)
                        {
                            var sql = string.Format("INSERT INTO CONF_StylePage (NodeId, KindID, SavePath, Scale1, Scale2, PageNo, LocationNo) VALUES ({0}, 1, '{1}.dwg', 1.0, 1.0, {2}, '');",
                                newRow[0], Convert.ToString(newRow[1]).Replace("'", "''"), newRow[2]);
                            sql += string.Format("INSERT INTO CONF_StyleSenban (NodeId, StartNumber, Countup, Rotate, Positional,Deployment, AngleV, Offset, Digits) VALUES ({0}, 1,1,0,1,0,90,0.5,1);",
                                newRow[0]);
                            sql += string.Format("INSERT INTO CONF_StyleContactTable (NodeId, TemplatePath, DefaultFile, SpaceX, SpaceY) VALUES ({0}, '', '', 0.0, 0.0);",
                                newRow[0]);
                            sql += string.Format("INSERT INTO CONF_StyleType (NodeId, NumberOrder) VALUES ({0}, 0);",
                                newRow[0]);
                            sql += string.Format("INSERT INTO CONF_Attribute (NodeId, InfoID) VALUES ({0}, -1);",
                                newRow[0]);
                            db.Execute(sql);
                            // Concatenating with an empty string turns the node id into text for
                            // the log line.
                            addNodeIdList.Add("" + newRow[0]);
                        }
                        IJEApp.SystemManager.Instance.LOGGER.InfoFormat(
                            "{0}[{1}]CONF_**に追加するNodeId={2}",
                            LogHeader, projectName, string.Join(",", addNodeIdList));
                    }

                    // Runs after the inserts; nodes inserted above are in the tree, so they are
                    // not selected here.
                    var delRows = db.Execute(DelNodeIdSql);
                    if (delRows != null && delRows.Rows.Count > 0)
                    {
                        // Each id is wrapped in single quotes for the IN list; ids 5 and 7 become
                        // '5','7'.
                        var delNodeIdLists =
                            (from dynamic delRow in delRows.Rows
                                select string.Format("'{0}'", delRow[0])).Cast<string>().ToList();
                        var delNodeStr = string.Join(",", delNodeIdLists);
                        // Builds one batch of five DELETE statements on NodeId and six on
                        // PageNodeId, sent in a single Execute call.
                        var sql = _confList.Aggregate("",
                            (current, tablename) =>
                                current + $"DELETE FROM {tablename} WHERE NodeId in ({delNodeStr});");
                        sql = _dwgList.Aggregate(sql,
                            (current, tablename) =>
                                current + $"DELETE FROM {tablename} WHERE PageNodeId in ({delNodeStr});");
                        db.Execute(sql);
                        IJEApp.SystemManager.Instance.LOGGER.InfoFormat(
                            "{0}[{1}]CONF_**から削除するNodeId={2}",LogHeader, projectName, string.Join(",", delNodeIdLists));
                    }

                    // Updates the style page of every Kind=2 node, including rows inserted above.
                    // For node 12 named P1 with OrderNo 3, it sets PageNo=3 and SavePath='P1.dwg'
                    // where NodeId=12.
                    var rows = db.Execute(ProjectTreeSql);
                    if (rows != null && rows.Rows.Count > 0)
                    {
                        foreach (dynamic row in rows.Rows)
                        {
                            var sql = string.Format("UPDATE CONF_StylePage SET PageNo={0}, SavePath='{1}.dwg' WHERE NodeId={2};",
                                row[2], Convert.ToString(row[1]).Replace("'", "''"), row[0]);
                            db.Execute(sql);
                            IJEApp.SystemManager.Instance.LOGGER.InfoFormat(
                                "{0}[{1}]CONF_StylePageのPageNo更新:NodeId={2}, NodeName={3}, PageNo={4}", 
                                LogHeader, projectName, row[0], row[1], row[2]);
                        }
                    }

                    // Reached only if every step above ran without throwing.
                    db.CommitTransaction();
                }

            }
            catch (Exception e)
            {
                // The error is logged with the project name. Returning that name with a trailing
                // newline lets DbUpdateAll build the list of failed projects.
                IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("{0}[{1}]{2}", LogHeader, projectName, e.Message);
                return projectName + "\n";
            }
            // An empty string means success to both callers.
            return string.Empty;
        }
    }
}
