using System.IO;
using System.Linq;
using EVNETO.ProjectObject;
using Xunit;

namespace EVNETO.Tests
{
    /// <summary>P2-P11: projects, folders and pages through the project tree palette.</summary>
    [Collection("Host")]
    public class ProjectTreeTests
    {
        private readonly HostSession session;

        public ProjectTreeTests(HostSession session)
        {
            this.session = session;
        }

        [Fact]
        public void CreateProjectWithPages()
        {
            var p = ProjectSupport.CreateProject(session, ProjectSupport.UniqueName("Create"), 2);
            Assert.True(File.Exists(p.DbPath));
            Assert.True(File.Exists(p.TemporaryDbPath));
            Assert.True(File.Exists(p.PagePath(0)));
            Assert.True(File.Exists(p.PagePath(1)));
            Assert.Equal(p.PagePath(1), HostSession.OnHost(() => Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Filename));
            ProjectSupport.OpenPage(p.Pages[0]);
            Assert.Equal(p.PagePath(0), HostSession.OnHost(() => Valrolio.Quavirel.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Filename));
        }
    }
}
