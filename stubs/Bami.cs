// Stand-in for the maker's Ixvera.IFace.Bami (bitmap manager interface): the types, and the
// connector that keeps the registered server for the local BAMI client stand-in.
using System.Collections.Generic;
using Ixvera.IFace.Bmmi;

namespace Ixvera.IFace.Bami
{
    public class BitmapIdData
    {
        public int BitmapId { get; set; }
        public string RipUnitId { get; set; }
    }

    public interface IBamiServer
    {
        IBamiSession RegisterClient(string ripUnitId, IBamiClient client);
    }

    public interface IBamiSession
    {
        void BitmapCreated(int bitmapId, string ripUnitId);
        void BitmapDeleted(int bitmapId, string ripUnitId);
        void BitmapsDeleted(List<BitmapIdData> ids);
        void BitmapsRecovered(List<BitmapIdData> ids, bool allBitmapsRecovered);
        void UnregisterClient();
    }

    public interface IBamiClient
    {
        void ClearBitmapPersistency(int bitmapId, string ripUnitId);
        void ClearBitmapsPersistency(List<BitmapIdData> ids);
        void SetBitmapPersistency(int bitmapId, string ripUnitId);
        void SetBitmapsPersistency(List<BitmapIdData> ids);
        BitmapInfo AttachBitmap(int bitmapId, string ripUnitId);
        FileInfo OpenBitmap(int bitmapId, string ripUnitId, OpenMode openMode);
        void CloseBitmap(int bitmapId, string ripUnitId);
        void ReleaseBitmap(int bitmapId, string ripUnitId);
    }

    public static class BamiServerConnector
    {
        internal static IBamiServer Server { get; private set; }

        public static void RegisterServer(IBamiServer server)
        {
            Server = server;
        }

        public static void UnregisterServer()
        {
            Server = null;
        }
    }
}
