using System.Threading.Tasks;
using Ixvera.IFace.Tbsi;
using Ixvera.RR.ThriftInterface.Generated;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class TbsiTests
    {
        /// <summary>
        /// A master's SetConfigInfo crosses the wire through the generated code into the Receiver and
        /// reaches the config client converted; an unsupported bitmap format is fatal.
        /// </summary>
        [Fact]
        public void SetConfigInfoReachesTheConfigClientConverted()
        {
            using (var h = new Harness().Start())
            {
                h.Clients.Command("tbsi RegisterConfigClient [\"Config1\"]");
                var sessionId = (string)h.WaitForCall("TBRegisterConfigClient")[2];

                var wire = new Ixvera.RR.ThriftInterface.Generated.ConfigInfo { Licensed = true, SraVersion = 3, MaxXSize = 1200, MaxZSize = 800, Format = bitmapFormat.rgba };
                h.Master.Send((client, seq) => client.SetConfigInfo(seq, sessionId, wire));
                var got = (Ixvera.IFace.Tbsi.ConfigInfo)h.WaitForClientCall("Config1", "SetConfigInfo")[0];
                Assert.Equal(new object[] { true, 3, 1200, 800, BitmapFormat.rgba }, new object[] { got.Licensed, got.SraVersion, got.MaxXSize, got.MaxZSize, got.BitmapFormat });

                wire.Format = (bitmapFormat)7;
                Assert.ThrowsAny<Thrift.TApplicationException>(() => { h.Master.Send((client, seq) => client.SetConfigInfo(seq, sessionId, wire)); });
                h.AssertLogged("Non Supported BitmapFormat");
            }
        }
    }
}
