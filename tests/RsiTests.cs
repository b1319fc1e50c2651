/*
 * Checks that, once the rsi client has registered, the master's SetEShredConfiguration reaches it
 * as one Configuration object that keeps both the enabled flag and the pass count.
 */
using Ixvera.IFace.Rsi;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class RsiTests
    {
        [Fact]
        public void SetEShredConfigurationReachesTheRsiClient()
        {
            using (var h = new Harness().Start())
            {
                h.Clients.Command("rsi RegisterClient []");
                Assert.Equal("00-1A-2B-3C-4D-5E", h.WaitForCall("RSIRegisterClient")[1]);
                h.Master.Send((client, seq) => client.SetEShredConfiguration(seq, true, 3));
                var config = (Configuration)h.WaitForClientCall("rsi", "SetEShredConfiguration")[0];
                Assert.True(config.Enabled);
                Assert.Equal(3, config.NbOfPasses);
            }
        }
    }
}
