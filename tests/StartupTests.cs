using System.Threading.Tasks;
using Ixvera.IFace.Pri2;
using Ixvera.RR.Master;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class StartupTests
    {
        [Fact]
        public void RegisterLoadsTheSettingsAndRetriesUntilTheMasterListens()
        {
            using (var h = new Harness("1059=200\n1056=60000\n", "Ip.cui=127.0.0.2", "Ip.pci=127.0.0.3"))
            {
                h.Run(Phase.Init);
                var register = Task.Run(() => h.Module.Run(Phase.Register, 20000));
                h.AssertLogged("Loaded settings from COS: serverIP=[127.0.0.1] localCmdIP=[127.0.0.2] localDataIP=[127.0.0.3]");
                h.AssertLogged($"Loaded persisted settings: serverPort=[{h.ServerPort}] clientPort=[{h.ClientPort}] waitTimeMs=[200] WatchdogTimer=[60000]");
                h.AssertLogged("firewall rule enabled ALL_OUTGOING_FROM_RIP_UNIT");
                h.AssertLogged("No connection could be made with the RRServer");
                Assert.False(register.IsCompleted);

                h.Master = new MasterStandIn();
                Assert.True(register.Result, "Register was not confirmed");
            }
        }

        [Fact]
        public void MissingRRConfigIsFatal()
        {
            using (var h = new Harness(rrConfig: null))
            {
                h.Run(Phase.Init);
                Assert.False(h.Module.Run(Phase.Register, 1000));
                h.AssertLogged("[FATAL] CORE: can't read persisted settings");
            }
        }
    }
}
