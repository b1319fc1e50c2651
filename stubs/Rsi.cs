// Stand-in for the maker's Ixvera.IFace.Rsi (e-shred interface): the types, and the connector that
// keeps the registered server for the local RSI client stand-in.
namespace Ixvera.IFace.Rsi
{
    public class Configuration
    {
        public bool Enabled { get; set; }
        public int NbOfPasses { get; set; }
    }

    public interface IRSiServer
    {
        ISession RegisterClient(IRsiClient client);
    }

    public interface ISession
    {
        void UnregisterClient();
    }

    public interface IRsiClient
    {
        void SetEShredConfiguration(Configuration config);
    }

    public static class RSiServerConnector
    {
        internal static IRSiServer Server { get; private set; }

        public static void RegisterServer(IRSiServer server)
        {
            Server = server;
        }

        public static void UnregisterServer()
        {
            Server = null;
        }
    }
}
