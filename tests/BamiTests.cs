/*
 * Drives the bitmap-management path in both directions through the harness. Commands typed for the
 * local bami client become events at the master, and master calls come out as calls on that client
 * with their arguments converted to the interface's own types. Each test first registers the
 * client under the rip unit name RU-1, which later calls carry. WaitForCall and WaitForClientCall
 * poll the recorded calls for up to ten seconds, so an assertion does not fail just because a call
 * arrives a little later.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixvera.IFace.Bmmi;
using Ixvera.RR.ThriftInterface.Generated;
using Newtonsoft.Json;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class BamiTests
    {
        [Fact]
        public void AttachAndOpenBitmapAnswerFromTheClientsBitmaps()
        {
            // A temp file of 1234 zero bytes stands in for the bitmap, and its length is what
            // AttachBitmap and OpenBitmap must report back.
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[1234]);
            using (var h = new Harness().Start())
            {
                h.Clients.Command("bami RegisterClient [\"RU-1\"]");
                // JsonConvert.ToString quotes and escapes the path, so backslashes in a Windows
                // temp path survive inside the JSON argument array.
                h.Clients.Command("bami BitmapCreated [7, \"RU-1\", " + JsonConvert.ToString(file) + "]");
                // Skip(1) drops the master call's first argument. What remains is the same fixed
                // identifier string that leads RSIRegisterClient and NotifyResourceUpdates, then
                // bitmap id 7 and rip unit RU-1 as typed.
                Assert.Equal(new object[] { "00-1A-2B-3C-4D-5E", 7, "RU-1" }, h.WaitForCall("BitmapCreated").Skip(1));

                // Both the size and the compressed size are expected to equal the file's 1234
                // bytes.
                var info = h.Master.Send((client, seq) => client.AttachBitmap(seq, 7, "RU-1"));
                Assert.Equal(new object[] { 7, "RU-1", 1234L, 1234L }, new object[] { info.BitmapId, info.RipUnitId, info.BitmapSize, info.BitmapSizeCompressed });
                // The master-side openMode.WRITE must reach the client as OpenMode.WRITE, its
                // third argument. The answer must name the created file, with offset 0 and length
                // 1234.
                var opened = h.Master.Send((client, seq) => client.OpenBitmap(seq, 7, "RU-1", openMode.WRITE));
                Assert.Equal(new object[] { file, 0L, 1234L }, new object[] { opened.FileName, opened.BitmapOffset, opened.BitmapSize });
                Assert.Equal(OpenMode.WRITE, h.WaitForClientCall("bami", "OpenBitmap")[2]);

                // Bitmap 8 was never created for RU-1, so attaching it must surface at the master
                // as a Thrift application exception instead of an answer.
                Assert.ThrowsAny<Thrift.TApplicationException>(() => h.Master.Send((client, seq) => client.AttachBitmap(seq, 8, "RU-1")));
            }
        }

        [Fact]
        public void BamiCommandsReachTheClientAndItsEventsTheMaster()
        {
            using (var h = new Harness().Start())
            {
                h.Clients.Command("bami RegisterClient [\"RU-1\"]");
                // Argument 1 of BAMIRegisterClient is the rip unit given at registration.
                Assert.Equal("RU-1", h.WaitForCall("BAMIRegisterClient")[1]);
                var ids = new List<BitmapIdData> { new BitmapIdData { BitmapId = 4, RipUnitId = "RU-1" } };
                // All five master calls are sent before any is awaited. The checks below look each
                // one up by client and method name, so the order in which they arrive is not
                // asserted.
                h.Master.Send((client, seq) => client.ClearBitmapPersistency(seq, 4, "RU-1"));
                h.Master.Send((client, seq) => client.ClearBitmapsPersistency(seq, ids));
                h.Master.Send((client, seq) => client.SetBitmapPersistency(seq, 5, "RU-1"));
                h.Master.Send((client, seq) => client.CloseBitmap(seq, 6, "RU-1"));
                h.Master.Send((client, seq) => client.ReleaseBitmap(seq, 7, "RU-1"));
                Assert.Equal(new object[] { 4, "RU-1" }, h.WaitForClientCall("bami", "ClearBitmapPersistency"));
                // The list arrives as the interface's own BitmapIdData type, so the cast would
                // fail if it were passed through as the master-side type.
                Assert.Equal(4, ((List<Ixvera.IFace.Bami.BitmapIdData>)h.WaitForClientCall("bami", "ClearBitmapsPersistency")[0]).Single().BitmapId);
                Assert.Equal(new object[] { 5, "RU-1" }, h.WaitForClientCall("bami", "SetBitmapPersistency"));
                Assert.Equal(new object[] { 6, "RU-1" }, h.WaitForClientCall("bami", "CloseBitmap"));
                Assert.Equal(new object[] { 7, "RU-1" }, h.WaitForClientCall("bami", "ReleaseBitmap"));

                // Events now go the other way, from client to master. A bitmap id list is written
                // as JSON objects with BitmapId and RipUnitId.
                h.Clients.Command("bami BitmapDeleted [4, \"RU-1\"]");
                h.Clients.Command("bami BitmapsDeleted [[{\"BitmapId\":5,\"RipUnitId\":\"RU-1\"}]]");
                h.Clients.Command("bami BitmapsRecovered [[{\"BitmapId\":6,\"RipUnitId\":\"RU-2\"}], true]");
                // Skip(2) drops the first two master arguments, which leaves the bitmap id and the
                // rip unit.
                Assert.Equal(new object[] { 4, "RU-1" }, h.WaitForCall("BitmapDeleted").Skip(2));
                // Each id is flattened to "rip unit/bitmap id", here RU-1/5, so that the single
                // entry compares as one string.
                Assert.Equal("RU-1/5", ((List<BitmapIdData>)h.WaitForCall("BitmapsDeleted")[2]).Select(id => id.RipUnitId + "/" + id.BitmapId).Single());
                var recovered = h.WaitForCall("BitmapsRecovered");
                Assert.Equal("RU-2/6", ((List<BitmapIdData>)recovered[2]).Select(id => id.RipUnitId + "/" + id.BitmapId).Single());
                // The trailing boolean of BitmapsRecovered is passed through as the fourth
                // argument.
                Assert.Equal(true, recovered[3]);
            }
        }

        [Fact]
        public void SetBitmapsPersistencyReachesTheClientAsSet()
        {
            using (var h = new Harness().Start())
            {
                h.Clients.Command("bami RegisterClient [\"RU-1\"]");
                h.WaitForCall("BAMIRegisterClient");

                // Two ids from different rip units check that the whole list arrives in order, not
                // only the entries for the registered RU-1.
                var ids = new List<BitmapIdData> { new BitmapIdData { BitmapId = 4, RipUnitId = "RU-1" }, new BitmapIdData { BitmapId = 9, RipUnitId = "RU-2" } };
                h.Master.Send((client, seq) => client.SetBitmapsPersistency(seq, ids));
                var got = (List<Ixvera.IFace.Bami.BitmapIdData>)h.WaitForClientCall("bami", "SetBitmapsPersistency")[0];
                Assert.Equal(new[] { "RU-1/4", "RU-2/9" }, got.Select(id => id.RipUnitId + "/" + id.BitmapId));
                // Item2 of each received call is its method name, so this checks that setting
                // persistency was never routed to the clear method.
                Assert.DoesNotContain(h.Clients.Received, call => call.Item2 == "ClearBitmapsPersistency");
            }
        }
    }
}
