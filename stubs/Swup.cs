// Stand-in for the maker's Ixvera.IFace.Swup: ResetHansiplast reports what was asked.
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Swup
{
    public interface IServerSession
    {
        void ResetHansiplast();
        void UnregisterClient();
    }

    public static class SoftwareUpgradeServerConnector
    {
        public static SoftwareUpgradeServer Connect()
        {
            return new SoftwareUpgradeServer();
        }
    }

    public class SoftwareUpgradeServer
    {
        public IServerSession RegisterClient(string clientName)
        {
            Dus.Trace2("Swup: register client " + clientName);
            return new Session();
        }

        private class Session : IServerSession
        {
            public void ResetHansiplast()
            {
                Dus.Trace2("Swup: ResetHansiplast");
            }

            public void UnregisterClient()
            {
                Dus.Trace2("Swup: unregister client");
            }
        }
    }
}
