using System;
using Microsoft.Win32;
using Xunit;

namespace Ixvera.RR.Tests
{
    public class SecuritySettingsTests
    {
        [Fact]
        public void TheMastersPasswordIsDecryptedIntoTheRegistry()
        {
            // The password is random on each run, so a value left in the registry by an earlier
            // run cannot satisfy the check.
            var password = "pw-" + Guid.NewGuid();
            using (var h = new Harness(Harness.RRConfig, "AdminPassword=" + password, "TimeZone=Pacific Standard Time", "EnableSolidify=false").Start())
            {
                Assert.Equal(password, Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Ixvera", "oceadminpw", null));
                h.AssertLogged("COS: set time zone Pacific Standard Time");
                h.AssertLogged("COS: integrity check enabled False");
            }
        }
    }
}
