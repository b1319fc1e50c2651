using System.Linq;
using Ixvera.IFace.Tbsi;
using Ixvera.RR.ThriftInterface.Generated;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class TbsiTests
    {
        [Fact]
        public void TbsiCommandsReachTheClientsAndTheirEventsTheMaster()
        {
            using (var h = new Harness().Start())
            {
                h.Clients.Command("tbsi RegisterConfigClient [\"Config1\"]");
                h.Clients.Command("tbsi RegisterBitmapClient [\"Engine1\"]");
                // In this test the config client, registered first, is expected as 127.0.0.1.1 and
                // the bitmap client as 127.0.0.1.2; the ids are read from index 2 of each
                // registration call.
                Assert.Equal("127.0.0.1.1", h.WaitForCall("TBRegisterConfigClient")[2]);
                var bitmapSession = (string)h.WaitForCall("TBRegisterBitmapClient")[2];
                Assert.Equal("127.0.0.1.2", bitmapSession);

                h.Master.Send((client, seq) => client.SetBlackpointCompensation(seq, bitmapSession, BPCType.Images));
                h.Master.Send((client, seq) => client.AbortCurrentProcessing(seq, bitmapSession));
                h.Master.Send((client, seq) => client.TbsiReleaseBitmap(seq, bitmapSession, 1, 7, "RU-1"));
                Assert.Equal(BlackpointCompensation.Images, h.WaitForClientCall("Engine1", "SetBlackpointCompensation")[0]);
                h.WaitForClientCall("Engine1", "AbortCurrentProcessing");
                // ReleaseBitmap reaches the client without the session id, carrying only the three
                // remaining arguments in order.
                Assert.Equal(new object[] { 1, 7, "RU-1" }, h.WaitForClientCall("Engine1", "ReleaseBitmap"));

                h.Clients.Command("Engine1 BitmapCompleted [1, 7, \"RU-1\", true]");
                // On the way back, the client's four arguments arrive at the master with the
                // bitmap session id appended; Skip(1) leaves out the first recorded argument.
                Assert.Equal(new object[] { 1, 7, "RU-1", true, bitmapSession }, h.WaitForCall("BitmapCompleted").Skip(1));
                foreach (var evt in new[] { "BlackpointCompensationSet", "CurrentProcessingAborted", "TbmStarted", "TbmStopped" })
                {
                    h.Clients.Command("Engine1 " + evt + " []");
                    Assert.Equal(bitmapSession, h.WaitForCall(evt)[1]);
                }
                h.Clients.Command("Config1 GetConfigInfo []");
                Assert.Equal("127.0.0.1.1", h.WaitForCall("GetConfigInfo")[1]);

                h.Clients.Command("Config1 UnregisterClient []");
                h.AssertLogged("Removing 127.0.0.1.1 from config server session list.");
            }
        }

        [Fact]
        public void AConfigSessionForABitmapCommandGenerateLoggingAndASecondUnregisterAreFatal()
        {
            using (var h = new Harness().Start())
            {
                h.Clients.Command("tbsi RegisterConfigClient [\"Config1\"]");
                h.Clients.Command("tbsi RegisterBitmapClient [\"Engine1\"]");
                // A config session id used for a bitmap-only command is rejected before dispatch,
                // so no client receives anything.
                h.Master.Send((client, seq) => client.AbortCurrentProcessing(seq, "127.0.0.1.1"));
                h.AssertLogged("[FATAL] CORE: Assert failed: Unknown Bitmap serverSession");
                Assert.Empty(h.Clients.Received);

                h.Clients.Command("Engine1 GenerateLogging []");
                h.AssertLogged("[FATAL] CORE: Synchronous GenerateLogging call not supported on Client");

                h.Clients.Command("Engine1 UnregisterClient []");
                h.AssertLogged("Removing 127.0.0.1.2 from bitmap server session list.");
                // Unregistering the same client a second time finds no session and logs a fatal
                // line.
                h.Clients.Command("Engine1 UnregisterClient []");
                h.AssertLogged("[FATAL] CORE: Client 127.0.0.1.2 wasn't registered!");
            }
        }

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

                // Both imported namespaces define ConfigInfo, so the wire and client types are
                // named in full.
                var wire = new Ixvera.RR.ThriftInterface.Generated.ConfigInfo { Licensed = true, SraVersion = 3, MaxXSize = 1200, MaxZSize = 800, Format = bitmapFormat.rgba };
                h.Master.Send((client, seq) => client.SetConfigInfo(seq, sessionId, wire));
                var got = (Ixvera.IFace.Tbsi.ConfigInfo)h.WaitForClientCall("Config1", "SetConfigInfo")[0];
                Assert.Equal(new object[] { true, 3, 1200, 800, BitmapFormat.rgba }, new object[] { got.Licensed, got.SraVersion, got.MaxXSize, got.MaxZSize, got.BitmapFormat });

                wire.Format = (bitmapFormat)7;
                // The failure on the receiving side comes back to the master's call as a
                // TApplicationException.
                Assert.ThrowsAny<Thrift.TApplicationException>(() => { h.Master.Send((client, seq) => client.SetConfigInfo(seq, sessionId, wire)); });
                h.AssertLogged("Non Supported BitmapFormat");
            }
        }
    }
}
