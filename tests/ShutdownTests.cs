/*
 * Checks how the master's Shutdown command is handled. Each known mode reaches ProcessFactory,
 * while an unknown or wrongly cased mode is fatal. A request made before Start is held and carried
 * out once at Start, and one made before the data path is confirmed resets the software upgrade
 * and is fatal without reaching ProcessFactory.
 */
using System.Threading;
using Ixvera.IFace.Pri2;
using Ixvera.RR.Master;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class ShutdownTests
    {
        [Fact]
        public void EachModeReachesProcessFactoryAndAnUnknownModeIsFatal()
        {
            using (var h = new Harness().Start())
            {
                foreach (var mode in new[] { "Reboot", "Restart", "Shutdown" })
                {
                    h.Master.Send((client, seq) => client.Shutdown(seq, mode));
                    h.AssertLogged("ProcessFactory: " + mode.ToLower() + " requested");
                }
                // Mode names are matched with case, so the lowercase reboot counts as unknown.
                h.Master.Send((client, seq) => client.Shutdown(seq, "reboot"));
                h.AssertLogged("[FATAL] CORE: Received unknown shutdown mode");
            }
        }

        [Fact]
        public void AShutdownBeforeStartIsReplayedOnceAtStart()
        {
            using (var h = new Harness())
            {
                h.Master = new MasterStandIn();
                h.Run(Phase.Init, Phase.Register, Phase.Connect, Phase.RecoverInternal, Phase.Prepare);
                h.Master.Send((client, seq) => client.Shutdown(seq, "Restart"));
                Assert.False(h.Logged("ProcessFactory: restart requested", 500));

                // Start must carry out the held restart. The half-second sleep then gives any
                // second execution time to show up in the count.
                h.Run(Phase.Start);
                h.AssertLogged("ProcessFactory: restart requested");
                Thread.Sleep(500);
                Assert.Equal(1, h.CountLogged("ProcessFactory: restart requested"));
            }
        }

        [Fact]
        public void AShutdownBeforeTheDataPathWasConfirmedResetsSwupAndIsFatal()
        {
            // The empty Ip.pci makes Register fail within its one second, so the data path is
            // never confirmed before the shutdown arrives.
            using (var h = new Harness(Harness.RRConfig, "Ip.pci="))
            {
                h.Master = new MasterStandIn();
                h.Run(Phase.Init);
                Assert.False(h.Module.Run(Phase.Register, 1000));
                h.Master.Send((client, seq) => client.Shutdown(seq, "Reboot"));
                h.AssertLogged("Swup: ResetHansiplast");
                h.AssertLogged("[FATAL] RR_RRClient_Receiver_ReceivedShutdownFromMaster_MasterIpNotAvailable");
                // A count of zero shows the fatal path never passed the request on to
                // ProcessFactory.
                Assert.Equal(0, h.CountLogged("ProcessFactory"));
            }
        }
    }
}
