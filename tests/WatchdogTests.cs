using System.Linq;
using System.Threading;
using Ixvera.IFace.Pri2;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class WatchdogTests
    {
        [Fact]
        public void NoPingAfterPri2StopCompleted()
        {
            using (var h = new Harness("1059=200\n1056=300\n").Start())
            {
                h.WaitForCall("Ping");
                h.Run(Phase.InfraStop);
                h.WaitForCall("Pri2StopCompleted");
                var calls = h.Master.Calls.Count;

                Thread.Sleep(1500);
                Assert.DoesNotContain(h.Master.Calls.Skip(calls), call => call.Item1 == "Ping");
            }
        }
    }
}
