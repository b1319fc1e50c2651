// Stand-in for the maker's Ixvera.IFace.Bmmi (bitmap manager): the rip unit id from the stand-in
// settings (the MAC of the rip network), and the bitmap types that the BAMI client returns.
using Ixvera.IFace.Renderobjects;
using Ixvera.StandIns;

namespace Ixvera.IFace.Bmmi
{
    public enum OpenMode
    {
        READ,
        WRITE
    }

    public class BitmapInfo
    {
        public BitmapColorType Type { get; set; }
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
        public int ResolutionX { get; set; }
        public int ResolutionY { get; set; }
        public int ExternalId { get; set; }
        public bool Sensitive { get; set; }
        public int BitmapId { get; set; }
        public string RipUnitId { get; set; }
        public long Size { get; set; }
        public long SizeCompressed { get; set; }
    }

    public class FileInfo
    {
        public string FileName { get; set; }
        public long BitmapOffset { get; set; }
        public long BitmapSize { get; set; }
    }

    public interface IBmm
    {
        string GetRipUnitId();
    }

    public static class BmmConnector
    {
        public static IBmm Connect()
        {
            return new Bmm();
        }

        private class Bmm : IBmm
        {
            public string GetRipUnitId()
            {
                return StandInSettings.Get("Mac.rip");
            }
        }
    }
}
