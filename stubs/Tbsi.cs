// Stand-in for the maker's Ixvera.IFace.Tbsi (transaction bitmap interface): the types, and the
// connector that keeps the registered server for the local TBSI client stand-ins.
namespace Ixvera.IFace.Tbsi
{
    public enum BlackpointCompensation
    {
        Off,
        Colors,
        Images
    }

    public enum BitmapFormat
    {
        RLE,
        rgba
    }

    public class ConfigInfo
    {
        public bool Licensed { get; set; }
        public int SraVersion { get; set; }
        public int MaxXSize { get; set; }
        public int MaxZSize { get; set; }
        public BitmapFormat BitmapFormat { get; set; }
    }

    public interface ITbsi
    {
        ITransactionBitmapServer RegisterBitmapClient(ITransactionBitmapClient client, string clientName);
        ITransactionConfigServer RegisterConfigClient(ITransactionConfigClient client, string clientName);
    }

    public interface ITransactionBitmapServer
    {
        void BitmapCompleted(int frameId, int bitmapId, string ripUnitId, bool blackOnly);
        void BlackpointCompensationSet();
        void CurrentProcessingAborted();
        void GenerateLogging();
        void TbmStarted();
        void TbmStopped();
        void UnregisterClient();
    }

    public interface ITransactionBitmapClient
    {
        void SetBlackpointCompensation(BlackpointCompensation bpc);
        void AbortCurrentProcessing();
        void ReleaseBitmap(int frameId, int bitmapId, string ripUnitId);
    }

    public interface ITransactionConfigServer
    {
        void GetConfigInfo();
        void UnregisterClient();
    }

    public interface ITransactionConfigClient
    {
        void SetConfigInfo(ConfigInfo configInfo);
    }

    public static class TbsiConnector
    {
        internal static ITbsi Server { get; private set; }

        public static void RegisterServer(ITbsi server)
        {
            Server = server;
        }

        public static void UnregisterServer()
        {
            Server = null;
        }
    }
}
