/*
 * Drives the module through its startup and stop phases against a harness standing in for the
 * master, and checks the calls the master receives and the log lines produced. One test follows
 * the full handshake and shutdown. One runs Register while no master listens, so it retries and
 * then succeeds. One shows that a missing RR config makes Register fail.
 */
using System.Threading.Tasks;
using Ixvera.IFace.Pri2;
using Ixvera.RR.Master;
using Ixvera.RR.ThriftInterface.Generated;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartUpToStartThenStop()
        {
            using (var h = new Harness().Start())
            {
                // The handshake's arguments are read by position: index 1 carries the unit id and
                // index 3 the software version.
                var handshake = h.WaitForCall("SetupRRNetworkConnection");
                var version = (SoftwareVersion)handshake[3];
                Assert.Equal("00-1A-2B-3C-4D-5E", handshake[1]);
                Assert.Equal(new[] { 2, 4, 1, 7 }, new[] { version.Version, version.Release, version.Level, version.Patch });
                var requested = (ClientInformation)h.WaitForCall("RequestSecuritySettings")[1];
                var connected = (ClientInformation)h.WaitForCall("Pri2ConnectCompleted")[1];
                Assert.Equal("00-1A-2B-3C-4D-5E", connected.BmmRipUnitId);
                Assert.Equal(140, connected.PublicKey.Length);
                // The key offered when requesting security settings must be the same one reported
                // on connect.
                Assert.Equal(requested.PublicKey, connected.PublicKey);

                h.Run(Harness.StopPhases);
                h.WaitForCall("Pri2StopCompleted");
                h.AssertLogged("COS: firewall rule disabled ALL_OUTGOING_FROM_RIP_UNIT");
                h.AssertLogged("COS: unregister client");
                h.AssertLogged("Swup: unregister client");
                h.AssertLogged("RSI Server unregistered");
            }
        }

        [Fact]
        public async Task RegisterLoadsTheSettingsAndRetriesUntilTheMasterListens()
        {
            using (var h = new Harness(Harness.RRConfig, "Ip.cui=127.0.0.2", "Ip.pci=127.0.0.3"))
            {
                h.Run(Phase.Init);
                // Register runs on its own task with a 20000 ms limit, so the test can watch it
                // retry while no master exists; it must still be pending before a master is
                // assigned.
                var register = Task.Run(() => h.Module.Run(Phase.Register, 20000));
                h.AssertLogged("Loaded settings from COS: serverIP=[127.0.0.1] localCmdIP=[127.0.0.2] localDataIP=[127.0.0.3]");
                h.AssertLogged($"Loaded persisted settings: serverPort=[{h.ServerPort}] clientPort=[{h.ClientPort}] waitTimeMs=[200] WatchdogTimer=[60000]");
                h.AssertLogged("firewall rule enabled ALL_OUTGOING_FROM_RIP_UNIT");
                h.AssertLogged("No connection could be made with the RRServer");
                Assert.False(register.IsCompleted);

                h.Master = new MasterStandIn();
                Assert.True(await register, "Register was not confirmed");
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
