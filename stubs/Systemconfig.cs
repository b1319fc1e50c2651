// Stand-in for the maker's Ixvera.IFace.Systemconfig: the controller version from the stand-in
// settings (version.release.level.patch).
using Ixvera.StandIns;

namespace Ixvera.IFace.Systemconfig
{
    public static class SystemConfigConnector
    {
        public static SystemConfig Connect()
        {
            return new SystemConfig();
        }
    }

    public class SystemConfig
    {
        public SystemConfigSession RegisterClient(string clientName)
        {
            return new SystemConfigSession();
        }
    }

    public class SystemConfigSession
    {
        public ControllerConfiguration GetControllerConfiguration()
        {
            return new ControllerConfiguration();
        }

        public void UnregisterClient()
        {
        }
    }

    public class ControllerConfiguration
    {
        public void GetControllerVersion(out int version, out int release, out int level, out int patch)
        {
            var parts = StandInSettings.Get("ControllerVersion").Split('.');
            version = int.Parse(parts[0]);
            release = int.Parse(parts[1]);
            level = int.Parse(parts[2]);
            patch = int.Parse(parts[3]);
        }
    }
}
