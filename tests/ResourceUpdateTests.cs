/*
 * Checks that resource updates typed for the local cos client reach the master as
 * NotifyResourceUpdates, with each resource name and status passed through by enum name, and that
 * an update naming an unsupported resource is logged as fatal.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvera.RR.ThriftInterface.Generated;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class ResourceUpdateTests
    {
        [Fact]
        public void ResourceUpdatesReachTheMasterMappedAndAnUnsupportedOneIsFatal()
        {
            using (var h = new Harness().Start())
            {
                h.Clients.Command("cos NotifyResourceUpdates [[{\"ResourceName\":\"RS_SOFTWARE\",\"Status\":\"RS_STABLE\"},{\"ResourceName\":\"RS_QUARANTINED\",\"Status\":\"RS_INSTALL\"}]]");
                var call = h.WaitForCall("NotifyResourceUpdates");
                Assert.Equal("00-1A-2B-3C-4D-5E", call[1]);
                Assert.Equal(new[] { "RS_SOFTWARE/RS_STABLE", "RS_QUARANTINED/RS_INSTALL" },
                    ((List<ResourceUpdate>)call[2]).Select(update => update.ResourceName + "/" + update.Status));

                // A bare number 99 in place of a resource name must end in a fatal log line
                // instead of being forwarded.
                h.Clients.Command("cos NotifyResourceUpdates [[{\"ResourceName\":99,\"Status\":\"RS_STABLE\"}]]");
                h.AssertLogged("[FATAL] CORE: Non supported resource");
            }
        }
    }
}
