// Stand-in for the maker's Ixvera.IFace.Dripi types: only what src/ uses.
using System.Collections.Generic;

namespace Ixvera.IFace.Dripi
{
    public enum MarkerType
    {
        no_marker,
        iarm_marker,
        iwcs_marker,
        fwa_marker
    }

    public enum TransferType
    {
        transfer_normal,
        transfer_ddrtransfer
    }

    public enum CacheMode
    {
        NO_CACHE,
        WRITE_CACHE,
        WRITE_READ_CACHE
    }

    public enum OutputFormat
    {
        CT,
        BI_LEVEL,
        GRAYSCALE,
        BLACK_PROCESS
    }

    public enum TrapJoinStyle
    {
        Bevel,
        Miter,
        Round
    }

    public enum TrapEndStyle
    {
        TruncatedTriangle,
        Triangle
    }

    public enum TrapPlacement
    {
        Center,
        Right,
        Left,
        Spread
    }

    public enum StrokeAdjust
    {
        OFF,
        AA,
        ON
    }

    public enum BlackOverPrintValues
    {
        ON,
        OFF,
        AUTO
    }

    public enum PlotType
    {
        Move,
        Line,
        Close
    }

    public class PairXY
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class Box
    {
        public PairXY Min { get; set; }
        public PairXY Max { get; set; }
    }

    public class TraceParams
    {
        public int BandLevel { get; set; }
        public int DocLevel { get; set; }
        public int PageLevel { get; set; }
        public int ColorLevel { get; set; }
        public int XobjectLevel { get; set; }
        public int JobLevel { get; set; }
        public int FrameLevel { get; set; }
        public int MarkLevel { get; set; }
        public int TransferLevel { get; set; }
        public int AdobeLevel { get; set; }
        public Box MarkBox { get; set; }
    }

    public class Limits
    {
        public long MaxMem { get; set; }
        public long MaxDisk { get; set; }
    }

    public class GlobalBandParams
    {
        public MarkerType MarkerType { get; set; }
        public int Height { get; set; }
        public int MaxWidth { get; set; }
        public int NumColors { get; set; }
        public bool Tagged { get; set; }
        public int NumBands { get; set; }
        public bool Lossy { get; set; }
        public TransferType TransferType { get; set; }
    }

    public class GlobalParams
    {
        public TraceParams TraceParams { get; set; }
        public string RootDir { get; set; }
        public string TmpDir { get; set; }
        public List<string> FontPath { get; set; }
        public bool Xcmm { get; set; }
        public bool EnableGpu { get; set; }
        public bool UseSystemFonts { get; set; }
        public int GarbageCollectionInterval { get; set; }
        public Limits DlLimits { get; set; }
        public Limits CacheLimits { get; set; }
        public GlobalBandParams BandParams { get; set; }
    }

    public class TagParams
    {
        public int TagByteBackground { get; set; }
        public int TagByteFill { get; set; }
        public int TagByteImage { get; set; }
        public int TagByteStroke { get; set; }
        public int TagByteText { get; set; }
    }

    public class JobParams
    {
        public CacheMode CacheMode { get; set; }
        public bool EmulateFonts { get; set; }
        public MarkerType MarkerType { get; set; }
        public TagParams TagParams { get; set; }
        public bool TagText { get; set; }
        public int Timeout { get; set; }
        public bool MultipleOutputProfiles { get; set; }
        public OutputFormat OutputFormat { get; set; }
        public bool OutputProfileValidation { get; set; }
    }

    public class FrameColorParams
    {
        public string InkCurvesPath { get; set; }
        public double MaxGraphicsCoverage { get; set; }
        public double MaxImageCoverage { get; set; }
        public double MaxTextCoverage { get; set; }
        public string PrimePath { get; set; }
        public string PrimePathBw { get; set; }
        public string ProofPath { get; set; }
        public Printqualitysettings.RenderingIntent ProofRi { get; set; }
        public string OutputIntentPath { get; set; }
        public bool UsePdfTransferCurve { get; set; }
        public Printqualitysettings.BlackpointCompensation BpcType { get; set; }
        public bool BlackPreservation { get; set; }
        public bool CMYKSaturationIntentICCCompliant { get; set; }
    }

    public class FattenParams
    {
        public double FillFattenX { get; set; }
        public double FillFattenY { get; set; }
        public double LineFattenX { get; set; }
        public double LineFattenY { get; set; }
        public bool RoundLinewidth { get; set; }
        public double TextFattenX { get; set; }
        public double TextFattenY { get; set; }
    }

    public class RenderParams
    {
        public bool ConvertTextToOutlines { get; set; }
        public FattenParams FattenParams { get; set; }
        public bool GlobalRasterization { get; set; }
        public bool ImageSmoothing { get; set; }
        public Printqualitysettings.ImageMoireReduction ImageMoireReduction { get; set; }
        public bool LowResFlatten { get; set; }
        public bool RasterizeRegionsHavingMultipleText { get; set; }
        public PairXY Resolution { get; set; }
        public PairXY ShadeResolution { get; set; }
        public PairXY Size { get; set; }
        public bool RenderLargeTextAsGraphics { get; set; }
        public bool RenderThickLinesAsGraphics { get; set; }
    }

    public class CompressParams
    {
        public int Brightness { get; set; }
        public int Contrast { get; set; }
        public bool Lossy { get; set; }
        public string HalftonePath { get; set; }
        public string TransfercurvePath { get; set; }
    }

    public class FrameParams
    {
        public FrameColorParams ColorParams { get; set; }
        public RenderParams RenderParams { get; set; }
        public CompressParams CompressParams { get; set; }
    }

    public class TrappingParams
    {
        public double TrapWidth { get; set; }
        public double BlackWidth { get; set; }
        public double SmallTextTrapWidthScaling { get; set; }
        public TrapJoinStyle TrapJoinStyle { get; set; }
        public TrapEndStyle TrapEndStyle { get; set; }
        public int StepLimit { get; set; }
        public int SlidingTrapLimit { get; set; }
        public double TrapColorScaling { get; set; }
        public double SmallTextLimit { get; set; }
        public double ThinStrokeLimit { get; set; }
        public TrapPlacement ImageTrapPlacement { get; set; }
        public bool ImageToObjectTrapping { get; set; }
        public bool ImageToImageTrapping { get; set; }
        public bool ImageMaskTrapping { get; set; }
    }

    public class TrapRegion
    {
        public TrappingParams TrappingParams { get; set; }
        public bool TrappingEnabled { get; set; }
        public Box Trapzone { get; set; }
    }

    public class PageRenderParams
    {
        public TrapRegion TrapregionParams { get; set; }
        public StrokeAdjust StrokeAdjust { get; set; }
        public double MinLinewidth { get; set; }
    }

    public class Cmyk
    {
        public double C { get; set; }
        public double M { get; set; }
        public double Y { get; set; }
        public double K { get; set; }
    }

    public class Rgb
    {
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }
    }

    public class ColorMapEntry
    {
        public Cmyk CmykColor { get; set; }
        public string Name { get; set; }
        public Rgb RgbColor { get; set; }
        public double Tolerance { get; set; }
    }

    public class InputColorParams
    {
        public List<ColorMapEntry> ColorMap { get; set; }
        public Printqualitysettings.RenderingIntent Intent { get; set; }
        public Printqualitysettings.OverruleEmbeddedProfileIntent Overrule { get; set; }
        public string ProfilePath { get; set; }
    }

    public class OverprintParams
    {
        public bool BlackLineartOverprint { get; set; }
        public BlackOverPrintValues BlackTextOverprint { get; set; }
        public bool OverprintSimulation { get; set; }
        public bool WhiteTextKnockout { get; set; }
    }

    public class SpotMapEntry
    {
        public string Name { get; set; }
        public string Spot { get; set; }
    }

    public class SpotTableEntry
    {
        public string Spot { get; set; }
        public List<int> Tint { get; set; }
    }

    public class PageColorParams
    {
        public InputColorParams Cmyk { get; set; }
        public bool IgnoreBlendSpace { get; set; }
        public OverprintParams Overprint { get; set; }
        public InputColorParams Rgb { get; set; }
        public List<SpotMapEntry> SpotMap { get; set; }
        public List<SpotTableEntry> SpotTable { get; set; }
        public string OutputIntentPath { get; set; }
    }

    public class PdfPageParams
    {
        public int DocumentId { get; set; }
        public int PageNumber { get; set; }
        public string PdfPath { get; set; }
        public Box Clip { get; set; }
        public PageRenderParams RenderParams { get; set; }
        public PageColorParams ColorParams { get; set; }
    }

    public class InfoBarParams
    {
        public PairXY Size { get; set; }
        public List<string> Fields { get; set; }
    }

    public class PlotCommand
    {
        public PlotType Type { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class PathParams
    {
        public Box ClipBox { get; set; }
        public List<PlotCommand> Path { get; set; }
        public double StrokeWidth { get; set; }
        public Cmyk StrokeColor { get; set; }
        public Cmyk FillColor { get; set; }
    }

    public class Transformation
    {
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double D { get; set; }
        public double Tx { get; set; }
        public double Ty { get; set; }
    }

    public class PlacedObject
    {
        public PdfPageParams PdfPage { get; set; }
        public InfoBarParams InfoBar { get; set; }
        public Renderobjects.TextParams Text { get; set; }
        public PathParams Path { get; set; }
        public Transformation Ctm { get; set; }
    }

    public interface IDistributedRip
    {
        IBitmapSurfaceManager RegisterBitmapSurfaceProvider(IBitmapSurfaceProvider client);
    }

    public interface IBitmapSurfaceManager
    {
        void UnregisterClient();
        void BitmapSurfaceCompleted(string ripUnitId, int bitmapId, int jobId, int surfaceId, Ixvera.IFace.Renderobjects.BitmapColorType colorType);
        void JobCompleted(int jobId);
        void JobAborted(int jobId, string errorMessage);
        void JobStarted(int jobId);
    }

    public interface IBitmapSurfaceProvider
    {
        void Initialize(GlobalParams global);
        void CreateJob(int jobId, JobParams job);
        void CreateBitmapSurface(int surfaceId, FrameParams frame, List<PlacedObject> objects);
        void CloseJob();
        void ReleaseBitmap(int surfaceId, int bitmapId, string ripUnitId);
        void AbortJob(int jobId);
    }

    public static class DistributedRipConnector
    {
        internal static IDistributedRip Server { get; private set; }

        public static void RegisterServer(IDistributedRip server)
        {
            Server = server;
        }

        public static void UnregisterServer()
        {
            Server = null;
        }
    }
}
