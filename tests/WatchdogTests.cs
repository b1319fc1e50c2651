using System.Linq;
using System.Threading;
using Ixvera.IFace.Pri2;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class WatchdogTests
    {
        /// <summary>
        /// Pings follow WatchdogTimer ms without another call; once the master is gone the failed
        /// call is fatal under cui while its link is up, under pci otherwise.
        /// </summary>
        [Fact]
        public void PingAfterIdleAndAFailedCallIsFatal()
        {
            using (var h = new Harness("1059=200\n1056=300\n").Start())
            {
                h.WaitForCall("Ping");
                h.Master.Stop();
                h.AssertLogged("[FATAL] cui: PING failed");
                h.Set("LinkUp.cui=false");
                h.AssertLogged("[FATAL] pci: PING failed");
            }
        }

        [Fact]
        public void NoPingAfterPri2StopCompleted()
        {
            using (var h = new Harness("1059=200\n1056=300\n").Start())
            {
                h.WaitForCall("Ping");
                h.Run(Phase.InfraStop);
                h.WaitForCall("Pri2StopCompleted");
                Thread.Sleep(300);
                var calls = h.Master.Calls.Count;

                Thread.Sleep(1500);
                Assert.DoesNotContain(h.Master.Calls.Skip(calls), call => call.Item1 == "Ping");
            }
        }
    }
}
