using Ixvera.RR.ThriftInterface.Generated;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class SecureWipeTests
    {
        [Fact]
        public void SecureWipeEndsInDoneOrInUnavailableWithoutTheHardware()
        {
            using (var h = new Harness().Start())
            {
                h.Master.Send((client, seq) => client.InitiateSecureWipe(seq));
                Assert.Equal(WipeResult.Done, h.WaitForCall("SecureWipeDone")[2]);
                h.AssertLogged("COS: secure wipe done");

                // Set takes effect for the next request without restarting the module.
                h.Set("SecureWipe=false");
                h.Master.Send((client, seq) => client.InitiateSecureWipe(seq));
                // index 1 selects the answer to the second request.
                Assert.Equal(WipeResult.Unavailable, h.WaitForCall("SecureWipeDone", index: 1)[2]);
            }
        }
    }
}
