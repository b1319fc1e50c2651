using System;
using System.Threading.Tasks;
using Ixvera.IFace.Pri2;
using Ixvera.RR.Master;
using Ixvera.RR.ThriftInterface.Generated;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class DataPathTests
    {
        /// <summary>
        /// Without a data IP the check gives up after about thirty seconds, whatever WaitTimeMs is;
        /// a shutdown after that is fatal with the data path as its cause.
        /// </summary>
        [Theory]
        [InlineData("true", HandicapReason.LocalDataIpMissing)]
        [InlineData("false", HandicapReason.LocalDataLinkDown)]
        public void WithoutADataIpEnterPri2ConnectFails(string linkUp, HandicapReason reason)
        {
            // The empty Ip.pci override leaves no data IP. The LinkUp setting decides which
            // handicap reason the failure reports.
            using (var h = new Harness(Harness.RRConfig, "Ip.pci=", "LinkUp.pci=" + linkUp))
            {
                // The harness is not started with Start here, because Run asserts that every phase
                // is confirmed, and Register is expected to fail.
                h.Master = new MasterStandIn();
                h.Run(Phase.Init);
                // Register gets only one second and must come back unconfirmed.
                Assert.False(h.Module.Run(Phase.Register, 1000));
                // Argument 2 of EnterPri2ConnectFailed is the handicap reason.
                Assert.Equal(reason, h.WaitForCall("EnterPri2ConnectFailed", 45000)[2]);

                h.Master.Send((client, seq) => client.Shutdown(seq, "Reboot"));
                h.AssertLogged("Swup: ResetHansiplast");
                h.AssertLogged("[FATAL] RR_RRClient_Receiver_ReceivedShutdownFromMaster_LocalDataPathIpNotAvailable");
            }
        }

        [Fact]
        public async Task ADataIpThatComesLaterIsFoundByTheRetries()
        {
            using (var h = new Harness(Harness.RRConfig, "Ip.pci="))
            {
                h.Master = new MasterStandIn();
                h.Run(Phase.Init);
                // Register runs on another task with ten seconds to spare, so the test can supply
                // the address while the module keeps retrying.
                var register = Task.Run(() => h.Module.Run(Phase.Register, 10000));
                h.AssertLogged("Retry to get data path IP address");
                // Set rewrites the settings file, so a retry after this point reads the new
                // address.
                h.Set("Ip.pci=127.0.0.5");
                Assert.True(await register, "Register was not confirmed");
                h.Run(Phase.Connect, Phase.RecoverInternal);
                // Argument 1 of Pri2ConnectCompleted is the ClientInformation, whose
                // DataPathAddress must be the address that was set late.
                Assert.Equal("127.0.0.5", ((ClientInformation)h.WaitForCall("Pri2ConnectCompleted")[1]).DataPathAddress);
            }
        }

        [Fact]
        public void ASimulatedEngineOverrulesTheDataIp()
        {
            // The environment variable is process-wide. The finally block clears it so it cannot
            // leak into later tests, which the assembly attribute runs one at a time.
            Environment.SetEnvironmentVariable("SIMULATE_ENGINE", "PYTHON");
            try
            {
                using (var h = new Harness(Harness.RRConfig, "Ip.pci=").Start())
                {
                    // Even though Ip.pci is empty, Start must succeed, and the address reported is
                    // the simulated engine's fixed one.
                    Assert.Equal("111.111.111.111", ((ClientInformation)h.WaitForCall("Pri2ConnectCompleted")[1]).DataPathAddress);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("SIMULATE_ENGINE", null);
            }
        }
    }
}
