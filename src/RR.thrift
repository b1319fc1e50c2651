namespace netstd Ixvera.RR.ThriftInterface.Generated
// RR.thrift: wire interface between the RR client (rip unit) and the RR server (master).
// ServerService is called by the client; ClientService is served by the client.

enum HandicapReason
{
    LocalDataIpMissing,
    LocalDataLinkDown
}

enum WipeResult
{
    Done,
    Unavailable
}

enum resource
{
    RS_DEACTIVATION_TOKEN,
    RS_POSTSCRIPT_FONTS,
    RS_PRINT_SETTINGS,
    RS_QUARANTINED,
    RS_RESOURCES_INFO,
    RS_SECURITY_SETTINGS,
    RS_SOFTWARE,
    RS_SYSTEM_CONFIGURATION,
    RS_TEST_CERTIFIED_SETTINGS
}

enum resourceStatus
{
    RS_INSTALL,
    RS_PREPARE,
    RS_STABLE,
    RS_UNSTABLE
}

enum BitmapColorType
{
    BITMAP_COLOR_INVALID,
    BITMAP_COLOR_GRAY,
    BITMAP_COLOR_RGB
}

enum BPCType
{
    Off,
    Colors,
    Images
}

enum bitmapFormat
{
    RLE,
    rgba
}

enum openMode
{
    READ = 0,
    WRITE = 1
}

enum MarkerType
{
    no_marker,
    iarm_marker,
    iwcs_marker,
    fwa_marker
}

enum TransferType
{
    transfer_normal,
    transfer_ddrtransfer
}

enum CacheMode
{
    NO_CACHE,
    WRITE_CACHE,
    WRITE_READ_CACHE
}

enum OutputFormat
{
    CT,
    BI_LEVEL,
    GRAYSCALE,
    BLACK_PROCESS
}

enum RenderingIntent
{
    PERCEPTUAL,
    RELATIVE_COLORIMETRIC,
    SATURATION,
    ABSOLUTE_COLORIMETRIC
}

enum ImageMoireReduction
{
    NONE,
    STANDARD,
    ADVANCED_CONT_SCREEN_40LPI_OR_HIGHER,
    ADVANCED_RAND_SCREEN_10LPI_OR_HIGHER
}

enum TrapJoinStyle
{
    Bevel,
    Miter,
    Round
}

enum TrapEndStyle
{
    TruncatedTriangle,
    Triangle
}

enum TrapPlacement
{
    Center,
    Right,
    Left,
    Spread
}

enum StrokeAdjust
{
    OFF,
    AA,
    ON
}

enum OverruleEmbeddedProfileIntent
{
    PATH,
    DONT_USE,
    GRAPHICS_INTENT
}

enum BlackOverPrintValues
{
    ON,
    OFF,
    AUTO
}

enum VerticalAlignment
{
    VA_TOP,
    VA_BOTTOM,
    VA_MIDDLE
}

enum HorizontalAlignment
{
    HA_LEFT,
    HA_RIGHT,
    HA_CENTER
}

enum PlotType
{
    Move,
    Line,
    Close
}

struct SoftwareVersion
{
    1: i32 Version,
    2: i32 Release,
    3: i32 Level,
    4: i32 Patch
}

struct ClientInformation
{
    1: string BmmRipUnitId,
    2: string DataPathAddress,
    3: string Ip,
    4: binary PublicKey
}

struct SecuritySettings
{
    1: binary PublicKeyServer,
    2: binary Iv,
    3: binary EncryptedPassword,
    4: string TimeZone,
    5: bool EnableSolidify
}

struct ResourceUpdate
{
    1: resource ResourceName,
    2: resourceStatus Status
}

struct BitmapIdData
{
    1: i32 BitmapId,
    2: string RipUnitId
}

struct BitmapInfo
{
    1: i32 BitmapType,
    2: i32 PixelWidth,
    3: i32 PixelHeight,
    4: i32 ResolutionX,
    5: i32 ResolutionY,
    6: i32 ExternalId,
    7: bool Sensitive,
    8: i32 BitmapId,
    9: string RipUnitId,
    10: i64 BitmapSize,
    11: i64 BitmapSizeCompressed
}

struct FileInfo
{
    1: string FileName,
    2: i64 BitmapOffset,
    3: i64 BitmapSize
}

struct ConfigInfo
{
    1: bool Licensed,
    2: i32 SraVersion,
    3: i32 MaxXSize,
    4: i32 MaxZSize,
    5: bitmapFormat Format
}

struct PairXY
{
    1: double X,
    2: double Y
}

struct Box
{
    1: PairXY Min,
    2: PairXY Max
}

struct TraceParams
{
    1: i32 BandLevel,
    2: i32 DocLevel,
    3: i32 PageLevel,
    4: i32 ColorLevel,
    5: i32 XobjectLevel,
    6: i32 JobLevel,
    7: i32 FrameLevel,
    8: i32 MarkLevel,
    9: i32 TransferLevel,
    10: i32 AdobeLevel,
    11: Box MarkBox
}

struct Limits
{
    1: i64 MaxMem,
    2: i64 MaxDisk
}

struct GlobalBandParams
{
    1: MarkerType MarkerType,
    2: i32 Height,
    3: i32 MaxWidth,
    4: i32 NumColors,
    5: bool Tagged,
    6: i32 NumBands,
    7: bool Lossy,
    8: TransferType TransferType
}

struct GlobalParams
{
    1: TraceParams TraceParams,
    2: string RootDir,
    3: string TmpDir,
    4: list<string> FontPath,
    5: bool Xcmm,
    6: bool EnableGpu,
    7: bool UseSystemFonts,
    8: i32 GarbageCollectionInterval,
    9: Limits DlLimits,
    10: Limits CacheLimits,
    11: GlobalBandParams BandParams
}

struct TagParams
{
    1: i32 TagByteBackground,
    2: i32 TagByteFill,
    3: i32 TagByteImage,
    4: i32 TagByteStroke,
    5: i32 TagByteText
}

struct JobParams
{
    1: CacheMode CacheMode,
    2: bool EmulateFonts,
    3: MarkerType MarkerType,
    4: TagParams TagParams,
    5: bool TagText,
    6: i32 Timeout,
    7: bool MultipleOutputProfiles,
    8: OutputFormat OutputFormat,
    9: bool OutputProfileValidation
}

struct FrameColorParams
{
    1: optional string InkCurvesPath,
    2: double MaxGraphicsCoverage,
    3: double MaxImageCoverage,
    4: double MaxTextCoverage,
    5: string PrimePath,
    6: optional string PrimePathBw,
    7: optional string ProofPath,
    8: optional RenderingIntent ProofRi,
    9: optional string OutputIntentPath,
    10: bool UsePdfTransferCurve,
    11: BPCType BPCType,
    12: bool BlackPreservation,
    13: bool CMYKSaturationIntentICCCompliant
}

struct FattenParams
{
    1: double FillFattenX,
    2: double FillFattenY,
    3: double LineFattenX,
    4: double LineFattenY,
    5: bool RoundLinewidth,
    6: double TextFattenX,
    7: double TextFattenY
}

struct RenderParams
{
    1: bool ConvertTextToOutlines,
    2: FattenParams FattenParams,
    3: bool GlobalRasterization,
    4: bool ImageSmooth,
    5: ImageMoireReduction ImageMoireReduction,
    6: bool LowResFlatten,
    7: bool RasterizeRegionsHavingMultipleText,
    8: PairXY Resolution,
    9: PairXY ShadeResolution,
    10: PairXY Size,
    11: bool RenderLargeTextAsGraphics,
    12: bool RenderThickLinesAsGraphics
}

struct CompressParams
{
    1: i32 Brightness,
    2: i32 Contrast,
    3: bool Lossy,
    4: optional string HalftonePath,
    5: optional string TransfercurvePath
}

struct FrameParams
{
    1: FrameColorParams ColorParams,
    2: RenderParams RenderParams,
    3: CompressParams CompressParams
}

struct TrappingParams
{
    1: double TrapWidth,
    2: double BlackWidth,
    3: double SmallTextTrapWidthScaling,
    4: TrapJoinStyle TrapJoinStyle,
    5: TrapEndStyle TrapEndStyle,
    6: i32 StepLimit,
    7: i32 SlidingTrapLimit,
    8: double TrapColorScaling,
    9: double SmallTextLimit,
    10: double ThinStrokeLimit,
    11: TrapPlacement ImageTrapPlacement,
    12: bool ImageToObjectTrapping,
    13: bool ImageToImageTrapping,
    14: bool ImageMaskTrapping
}

struct TrapRegion
{
    1: TrappingParams TrappingParams,
    2: bool TrappingEnabled,
    3: Box Trapzone
}

struct PageRenderParams
{
    1: TrapRegion TrapRegion,
    2: StrokeAdjust StrokeAdjust,
    3: double MinLinewidth
}

struct Cmyk
{
    1: double C,
    2: double M,
    3: double Y,
    4: double K
}

struct Rgb
{
    1: double R,
    2: double G,
    3: double B
}

struct ColorMapEntry
{
    1: optional Cmyk CmykColor,
    2: string Name,
    3: optional Rgb RgbColor,
    4: double Tolerance
}

struct InputColorParams
{
    1: list<ColorMapEntry> ColorMap,
    2: RenderingIntent Intent,
    3: OverruleEmbeddedProfileIntent Overrule,
    4: string ProfilePath
}

struct OverprintParams
{
    1: bool BlackLineartOverprint,
    2: BlackOverPrintValues BlackTextOverprint,
    3: bool OverprintSimulation,
    4: bool WhiteTextKnockout
}

struct SpotMapEntry
{
    1: string Name,
    2: string Spot
}

struct SpotTableEntry
{
    1: string Spot,
    2: list<i32> Tint
}

struct PageColorParams
{
    1: InputColorParams Cmyk,
    2: bool IgnoreBlendSpace,
    3: OverprintParams Overprint,
    4: InputColorParams Rgb,
    5: list<SpotMapEntry> SpotMap,
    6: list<SpotTableEntry> SpotTable,
    7: optional string OutputIntentPath
}

struct PdfPageParams
{
    1: i32 DocumentId,
    2: i32 PageNumber,
    3: string PdfPath,
    4: Box Clip,
    5: PageRenderParams RenderParams,
    6: PageColorParams ColorParams
}

struct InfoBarParams
{
    1: PairXY Size,
    2: list<string> Fields
}

struct TextBox
{
    1: double MinX,
    2: double MinY,
    3: double MaxX,
    4: double MaxY
}

struct TextParams
{
    1: string Text,
    2: TextBox TextBox,
    3: VerticalAlignment VAlign,
    4: HorizontalAlignment HAlign,
    5: string FontName,
    6: double FontSize
}

struct PlotCommand
{
    1: PlotType Type,
    2: optional double X,
    3: optional double Y
}

struct PathParams
{
    1: Box ClipBox,
    2: list<PlotCommand> Path,
    3: double StrokeWidth,
    4: optional Cmyk StrokeColor,
    5: optional Cmyk FillColor
}

struct Transformation
{
    1: double A,
    2: double B,
    3: double C,
    4: double D,
    5: double Tx,
    6: double Ty
}

struct PlacedObject
{
    1: optional PdfPageParams PdfPage,
    2: optional InfoBarParams InfoBar,
    3: optional TextParams Text,
    4: optional PathParams Path,
    5: Transformation Ctm
}

service ServerService
{
    void Ping(1: i32 seq),
    void SetupRRNetworkConnection(1: i32 seq, 2: string serverSessionId, 3: string localCmdIp, 4: SoftwareVersion version),
    void RequestSecuritySettings(1: i32 seq, 2: ClientInformation info),
    void Pri2ConnectCompleted(1: i32 seq, 2: ClientInformation info),
    void EnterPri2ConnectFailed(1: i32 seq, 2: string serverSessionId, 3: HandicapReason reason),
    void Pri2StopCompleted(1: i32 seq, 2: string serverSessionId),
    void NotifyResourceUpdates(1: i32 seq, 2: string ripUnitId, 3: list<ResourceUpdate> updateList),
    void BitmapCompleted(1: i32 seq, 2: i32 frameId, 3: i32 bitmapId, 4: string ripUnitId, 5: bool blackOnly, 6: string sessionId),
    void TBRegisterBitmapClient(1: i32 seq, 2: string serverSessionId, 3: string sessionId, 4: string clientName),
    void TBRegisterConfigClient(1: i32 seq, 2: string serverSessionId, 3: string sessionId, 4: string clientName),
    void BlackpointCompensationSet(1: i32 seq, 2: string sessionId),
    void CurrentProcessingAborted(1: i32 seq, 2: string sessionId),
    void TbmStarted(1: i32 seq, 2: string sessionId),
    void TbmStopped(1: i32 seq, 2: string sessionId),
    void GetConfigInfo(1: i32 seq, 2: string sessionId),
    void DRIPIRegisterClient(1: i32 seq, 2: string serverSessionId, 3: string sessionId),
    void BitmapSurfaceCompleted(1: i32 seq, 2: string ipAddress, 3: i32 bitmapId, 4: i32 jobId, 5: i32 surfaceId, 6: BitmapColorType colorType, 7: string sessionId),
    void JobCompleted(1: i32 seq, 2: i32 jobId, 3: string sessionId),
    void JobAborted(1: i32 seq, 2: i32 jobId, 3: string errorMessage, 4: string sessionId),
    void JobStarted(1: i32 seq, 2: i32 jobId, 3: string sessionId),
    void BAMIRegisterClient(1: i32 seq, 2: string ripUnitId, 3: string serverSessionId),
    void BitmapCreated(1: i32 seq, 2: string serverSessionId, 3: i32 bitmapId, 4: string ripUnitId),
    void BitmapsDeleted(1: i32 seq, 2: string serverSessionId, 3: list<BitmapIdData> idList),
    void BitmapDeleted(1: i32 seq, 2: string serverSessionId, 3: i32 bitmapId, 4: string ripUnitId),
    void BitmapsRecovered(1: i32 seq, 2: string serverSessionId, 3: list<BitmapIdData> idList, 4: bool allBitmapsRecovered),
    void RSIRegisterClient(1: i32 seq, 2: string serverSessionId),
    void SecureWipeDone(1: i32 seq, 2: string serverSessionId, 3: WipeResult result)
}

service ClientService
{
    void Ping(1: i32 seq),
    void EnterPri2Connect(1: i32 seq),
    void SynchronizeSecuritySettings(1: i32 seq, 2: SecuritySettings settings),
    void Shutdown(1: i32 seq, 2: string shutdownMode),
    void SetBlackpointCompensation(1: i32 seq, 2: string sessionId, 3: BPCType bpc),
    void AbortCurrentProcessing(1: i32 seq, 2: string sessionId),
    void TbsiReleaseBitmap(1: i32 seq, 2: string sessionId, 3: i32 frameId, 4: i32 bitmapId, 5: string ripUnitId),
    void SetConfigInfo(1: i32 seq, 2: string sessionId, 3: ConfigInfo configInfo),
    void Initialize(1: i32 seq, 2: GlobalParams gp, 3: string sessionId),
    void CreateJob(1: i32 seq, 2: i32 jobId, 3: JobParams job, 4: string sessionId),
    void CreateBitmapSurface(1: i32 seq, 2: i32 surfaceId, 3: FrameParams frame, 4: list<PlacedObject> objects, 5: string sessionId),
    void CloseJob(1: i32 seq, 2: string sessionId),
    void DripiReleaseBitmap(1: i32 seq, 2: string sessionId, 3: i32 surfaceId, 4: i32 bitmapId, 5: string ripUnitId),
    void AbortJob(1: i32 seq, 2: string sessionId, 3: i32 jobId),
    void ClearBitmapPersistency(1: i32 seq, 2: i32 bitmapId, 3: string ripUnitId),
    void ClearBitmapsPersistency(1: i32 seq, 2: list<BitmapIdData> ids),
    void SetBitmapPersistency(1: i32 seq, 2: i32 bitmapId, 3: string ripUnitId),
    void SetBitmapsPersistency(1: i32 seq, 2: list<BitmapIdData> ids),
    BitmapInfo AttachBitmap(1: i32 seq, 2: i32 bitmapId, 3: string ripUnitId),
    FileInfo OpenBitmap(1: i32 seq, 2: i32 bitmapId, 3: string ripUnitId, 4: openMode openMode),
    void CloseBitmap(1: i32 seq, 2: i32 bitmapId, 3: string ripUnitId),
    void ReleaseBitmap(1: i32 seq, 2: i32 bitmapId, 3: string ripUnitId),
    void SetEShredConfiguration(1: i32 seq, 2: bool enabled, 3: i32 nbOfPass),
    void InitiateSecureWipe(1: i32 seq)
}
