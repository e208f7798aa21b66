using System.IO;
using System.Linq;
using EVNETO.Common.IJEApp;
using Valrolio.Quavirel.ApplicationServices;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>S1, S2, P1: the start behind the edition check.</summary>
    [Collection("Host")]
    public class StartTests
    {
        private readonly HostSession session;

        public StartTests(HostSession session)
        {
            this.session = session;
        }

        [Fact]
        public void StartUnpacksSettingsFindsDatabasesAndOpensTheProjectTree()
        {
            string appData = Path.Combine(HostSession.AppDataRoot, "QUAVIREL Electrical");
            Assert.True(File.Exists(Path.Combine(appData, "Profile", "System.profile")));
            Assert.True(File.Exists(Path.Combine(appData, "IJE_Manager.sqlite3")));
            Assert.True(File.Exists(SystemManager.Instance.MasterDBPath));
            Assert.NotNull(SystemManager.Instance.ProjectTreeManager);
            Assert.DoesNotContain("ConfigSystem", session.Output.ToString());
        }
    }
}
