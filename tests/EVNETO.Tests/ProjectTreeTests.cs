using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.GUI;
using EVNETO.ProjectObject;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>P2-P9: projects, folders and pages through the project tree palette.</summary>
    [Collection("Host")]
    public class ProjectTreeTests
    {
        private readonly HostSession session;

        public ProjectTreeTests(HostSession session)
        {
            this.session = session;
        }


        private static DataTable Tree(TestProject p) =>
            ProjectSupport.Query(p.DbPath, "SELECT T.NodeId, T.NodeName, T.Kind, T.ParentNodeId, T.JogaiFlg, T.OrderNo, P.PageNo, P.SavePath FROM CONF_ProjectTree T LEFT JOIN CONF_StylePage P ON P.NodeId = T.NodeId ORDER BY T.OrderNo, T.NodeId");

        private static DataRow Row(TestProject p, string name) => Tree(p).Rows.Cast<DataRow>().Single(r => (string)r["NodeName"] == name);

        private static string ActivePath() => HostSession.OnHost(() => CoreApplication.DocumentManager.MdiActiveDocument?.Database.Filename);

        /// <summary>Adds a folder under the project through the new-folder button and its dialog.</summary>
        private static NodeId AddFolder(NodeId parent, string name)
        {
            return HostSession.OnHost(() =>
            {
                ProjectSupport.Select(parent);
                HostSession.AnswerDialog<FormSetting>(f =>
                {
                    f.txtFolderName.Text = name;
                    f.btnOK.PerformClick();
                });
                ProjectSupport.Click("btnNewFolder");
                return ProjectSupport.Tree.GetAllNodes().Select(t => t.Tag as NodeId).Single(id => id != null && id.Type == NodeId.NodeObjectType.Folder && id.Name == name);
            });
        }

        private static void CloseAll(TestProject p)
        {
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(p.ProjectId);
                ProjectSupport.Click("menuProjectClose");
            });
        }

        // P2
        [Fact]
        public void NewFolderAndPageWithFrameFromTheTreeButtons()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("New"), 0);
            Assert.True(File.Exists(p.DbPath));
            Assert.True(File.Exists(p.TemporaryDbPath));
            Assert.Equal(0L, Convert.ToInt64(Row(p, p.Project.Name)["Kind"]));

            NodeId folder = AddFolder(p.ProjectId, "F1");
            Assert.True(Directory.Exists(Path.Combine(p.Folder, "F1")));
            DataRow folderRow = Row(p, "F1");
            Assert.Equal(1L, Convert.ToInt64(folderRow["Kind"]));

            PageNode page = null;
            List<string> messages = HostSession.OnHost(() => ProjectSupport.CollectingMessages(() =>
            {
                ProjectSupport.Select(folder);
                HostSession.AnswerDialog<FormSetting>(f =>
                {
                    f.txtPageName.Text = "101";
                    f.txtPageDiscript.Text = "Motor circuit";
                    f.txtZuwaku.Text = ProjectSupport.FramePath;
                    f.btnOK.PerformClick();
                });
                ProjectSupport.Click("btnNewPage");
                page = (PageNode)ProjectSupport.Tree.SelectedNodeId.GetObject();
            }));
            Assert.Empty(messages);

            DataRow pageRow = Row(p, "101");
            Assert.Equal(2L, Convert.ToInt64(pageRow["Kind"]));
            Assert.Equal(folderRow["NodeId"], pageRow["ParentNodeId"]);
            Assert.Equal(1L, Convert.ToInt64(pageRow["PageNo"]));
            string dwg = Path.Combine(p.Folder, "F1", "101.dwg");
            Assert.Equal(dwg, page.GetDwgFullPath());
            Assert.True(File.Exists(dwg));
            Assert.Equal(dwg, ActivePath());
            // the frame is in the page with the page's values in its title block
            var attributes = ProjectSupport.Attributes(dwg);
            Assert.Contains("101", attributes.Values);
            Assert.Contains("Motor circuit", attributes.Values);
            CloseAll(p);
        }

        // P3
        [Fact]
        public void ImportProjectDbAndDrawingsAsPages()
        {
            var source = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Src"), 2);
            CloseAll(source);
            // the project leaves the tree (its files stay), then comes back through the import button
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(source.ProjectId);
                ProjectSupport.AnswerMessage(DialogResult.OK);
                ProjectSupport.Click("menuProjectRemove");
            });
            Assert.False(ProjectSupport.Manager.IsContainProject(source.Project.Name));
            HostSession.OnHost(() =>
            {
                ProjectSupport.AnswerFileDialog(source.DbPath);
                ProjectSupport.Click("btnOpenProject");
            });
            Assert.True(ProjectSupport.Manager.IsContainProject(source.Project.Name));
            Assert.Contains(HostSession.OnHost(() => ProjectSupport.Tree.GetAllNodes().Select(n => n.Text).ToList()), n => n == source.Project.Name);

            // two drawings of that project come in as pages of another one, each through its page dialog
            var target = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Dst"), 0);
            HostSession.OnHost(() =>
            {
                ProjectSupport.Select(target.ProjectId);
                ProjectSupport.AnswerFileDialog(source.PagePath(0), source.PagePath(1));
                ProjectSupport.AnswerDialogs<FormSetting>(2, (f, i) => f.btnOK.PerformClick());
                ProjectSupport.Click("btnOpenPage");
            });
            Assert.Equal(1, Tree(target).Rows.Cast<DataRow>().Count(r => (string)r["NodeName"] == "001"));
            // the second file's dialog was answered as well
            Assert.True(File.Exists(Path.Combine(target.Folder, "001.dwg")));
            Assert.True(File.Exists(Path.Combine(target.Folder, "002.dwg")));
            Assert.Equal(new long[] { 1, 2 }, Tree(target).Rows.Cast<DataRow>().Where(r => Convert.ToInt64(r["Kind"]) == 2).Select(r => Convert.ToInt64(r["PageNo"])).ToArray());
            CloseAll(target);
        }
    }
}
