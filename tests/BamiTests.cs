using System.Collections.Generic;
using System.Linq;
using Ixvera.RR.ThriftInterface.Generated;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class BamiTests
    {
        [Fact]
        public void SetBitmapsPersistencyReachesTheClientAsSet()
        {
            using (var h = new Harness().Start())
            {
                h.Clients.Command("bami RegisterClient [\"RU-1\"]");
                h.WaitForCall("BAMIRegisterClient");

                var ids = new List<BitmapIdData> { new BitmapIdData { BitmapId = 4, RipUnitId = "RU-1" }, new BitmapIdData { BitmapId = 9, RipUnitId = "RU-2" } };
                h.Master.Send((client, seq) => client.SetBitmapsPersistency(seq, ids));
                var got = (List<Ixvera.IFace.Bami.BitmapIdData>)h.WaitForClientCall("bami", "SetBitmapsPersistency")[0];
                Assert.Equal(new[] { "RU-1/4", "RU-2/9" }, got.Select(id => id.RipUnitId + "/" + id.BitmapId));
                Assert.DoesNotContain(h.Clients.Received, call => call.Item2 == "ClearBitmapsPersistency");
            }
        }
    }
}
