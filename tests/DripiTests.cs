/*
 * Checks that the rendering-provider interface passes the master's nested job data through
 * unchanged and maps provider events back to the master. The JSON constants are deserialized into
 * master-side types and sent by the master, then read back from the provider's received call as
 * the interface's own types. Every compared field has therefore crossed a conversion. Registering
 * the provider yields a session string that later master calls pass along and that each event
 * reaching the master carries as its last argument. The constants use single-quoted JSON, which
 * Json.NET accepts.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvera.RR.ThriftInterface.Generated;
using Newtonsoft.Json;
using Xunit;
using Dripi = Ixvera.IFace.Dripi;
using PrintQuality = Ixvera.IFace.Printqualitysettings;

namespace Ixvera.RR.Tests
{
    public class DripiTests
    {
        /// <summary>
        /// Nearly every field here is compared after Initialize; TmpDir and most of MarkBox are
        /// not. MarkBox.Max.Y of 4 must arrive as 4.0 and the limits as longs, so these change type
        /// on the provider side.
        /// </summary>
        private const string Global = @"{'TraceParams':{'BandLevel':1,'AdobeLevel':9,'MarkBox':{'Min':{'X':1,'Y':2},'Max':{'X':3,'Y':4}}},
            'RootDir':'/rip','TmpDir':'/tmp','FontPath':['/f1','/f2'],'Xcmm':true,'GarbageCollectionInterval':5,
            'DlLimits':{'MaxMem':100,'MaxDisk':200},'CacheLimits':{'MaxMem':300,'MaxDisk':400},
            'BandParams':{'MarkerType':'iwcs_marker','Height':64,'NumBands':3,'TransferType':'transfer_ddrtransfer'}}";

        /// <summary>
        /// Enum values are given by name, and CacheMode, MarkerType and OutputFormat must arrive as
        /// the provider's enum members of the same name.
        /// </summary>
        private const string Job = @"{'CacheMode':'WRITE_READ_CACHE','MarkerType':'fwa_marker','TagParams':{'TagByteText':7},'Timeout':30,'OutputFormat':'BLACK_PROCESS'}";

        /// <summary>
        /// The expected values pin down renamings across the conversion: BPCType becomes BpcType
        /// and ImageSmooth becomes ImageSmoothing. InkCurvesPath and TransfercurvePath are left out
        /// here and must arrive as null.
        /// </summary>
        private const string Frame = @"{'ColorParams':{'MaxTextCoverage':2.5,'PrimePath':'/prime','ProofPath':'/proof','ProofRi':'SATURATION','BPCType':'Images'},
            'RenderParams':{'FattenParams':{'TextFattenY':0.25},'ImageSmooth':true,'ImageMoireReduction':'STANDARD',
                'Resolution':{'X':600,'Y':1200},'ShadeResolution':{'X':300,'Y':300},'Size':{'X':210,'Y':297}},
            'CompressParams':{'Contrast':4,'HalftonePath':'/ht'}}";

        /// <summary>
        /// A single placed object fills every kind at once (a PDF page, a text, a path and a
        /// transformation matrix), so one call covers the mapping of each.
        /// </summary>
        private const string Objects = @"[{'PdfPage':{'DocumentId':1,'PageNumber':2,'PdfPath':'/d.pdf','Clip':{'Min':{'X':0,'Y':0},'Max':{'X':100,'Y':200}},
                'RenderParams':{'TrapRegion':{'TrappingParams':{'TrapWidth':0.1,'TrapJoinStyle':'Round','TrapEndStyle':'Triangle','ImageTrapPlacement':'Spread'},
                    'TrappingEnabled':true,'Trapzone':{'Min':{'X':1,'Y':1},'Max':{'X':9,'Y':9}}},'StrokeAdjust':'AA','MinLinewidth':0.3},
                'ColorParams':{'Cmyk':{'ColorMap':[{'Name':'red','CmykColor':{'C':0,'M':1,'Y':1,'K':0},'Tolerance':0.1}],'Intent':'PERCEPTUAL','Overrule':'DONT_USE','ProfilePath':'/c.icc'},
                    'Overprint':{'BlackTextOverprint':'AUTO'},'Rgb':{'ColorMap':[],'Intent':'SATURATION','Overrule':'PATH','ProfilePath':'/r.icc'},
                    'SpotMap':[{'Name':'gold','Spot':'S1'}],'SpotTable':[{'Spot':'S1','Tint':[10,20]}]}},
            'Text':{'Text':'Hello','TextBox':{'MinX':1,'MinY':2,'MaxX':3,'MaxY':4},'VAlign':'VA_MIDDLE','HAlign':'HA_RIGHT','FontName':'Arial','FontSize':12},
            'Path':{'ClipBox':{'Min':{'X':0,'Y':0},'Max':{'X':5,'Y':5}},'Path':[{'Type':'Move','X':1,'Y':1},{'Type':'Close'}],'StrokeWidth':2,'FillColor':{'C':0.1,'M':0.2,'Y':0.3,'K':0.4}},
            'Ctm':{'A':1,'D':1,'Tx':5,'Ty':6}}]";

        [Fact]
        public void InitializeCreateJobAndCreateBitmapSurfaceArriveIntactAtTheProvider()
        {
            using (var h = new Harness().Start())
            {
                // Provider1 is the name under which the harness types the provider's events and
                // records the calls it receives.
                h.Clients.Command("dripi RegisterBitmapSurfaceProvider [\"Provider1\"]");
                // Argument 2 of DRIPIRegisterClient is the session string, which every master call
                // below passes back.
                var session = (string)h.WaitForCall("DRIPIRegisterClient")[2];

                h.Master.Send((client, seq) => client.Initialize(seq, JsonConvert.DeserializeObject<GlobalParams>(Global), session));
                // The provider receives the interface's own GlobalParams as the first argument of
                // Initialize.
                var global = (Dripi.GlobalParams)h.WaitForClientCall("Provider1", "Initialize")[0];
                // FontPath is joined with commas, so the two-element list compares as the single
                // value "/f1,/f2".
                Assert.Equal(new object[] { 1, 9, 4.0, "/rip", "/f1,/f2", true, 5, 100L, 200L, 300L, 400L, Dripi.MarkerType.iwcs_marker, 64, 3, Dripi.TransferType.transfer_ddrtransfer },
                    new object[] { global.TraceParams.BandLevel, global.TraceParams.AdobeLevel, global.TraceParams.MarkBox.Max.Y, global.RootDir, string.Join(",", global.FontPath), global.Xcmm,
                        global.GarbageCollectionInterval, global.DlLimits.MaxMem, global.DlLimits.MaxDisk, global.CacheLimits.MaxMem, global.CacheLimits.MaxDisk,
                        global.BandParams.MarkerType, global.BandParams.Height, global.BandParams.NumBands, global.BandParams.TransferType });

                h.Master.Send((client, seq) => client.CreateJob(seq, 12, JsonConvert.DeserializeObject<JobParams>(Job), session));
                // Job id 12 arrives as the provider call's first argument and the job params as
                // its second.
                var created = h.WaitForClientCall("Provider1", "CreateJob");
                var job = (Dripi.JobParams)created[1];
                Assert.Equal(new object[] { 12, Dripi.CacheMode.WRITE_READ_CACHE, Dripi.MarkerType.fwa_marker, 7, 30, Dripi.OutputFormat.BLACK_PROCESS },
                    new object[] { created[0], job.CacheMode, job.MarkerType, job.TagParams.TagByteText, job.Timeout, job.OutputFormat });

                h.Master.Send((client, seq) => client.CreateBitmapSurface(seq, 5, JsonConvert.DeserializeObject<FrameParams>(Frame),
                    JsonConvert.DeserializeObject<List<PlacedObject>>(Objects), session));
                // The provider call carries 5, the frame params and the placed object list, in
                // that order.
                var surface = h.WaitForClientCall("Provider1", "CreateBitmapSurface");
                var frame = (Dripi.FrameParams)surface[1];
                // ProofRi SATURATION and BPCType Images must become enums of the print-quality
                // namespace, not of the provider namespace. Resolution.Y 1200 and Size.Y 297 must
                // arrive as doubles.
                Assert.Equal(new object[] { 5, 2.5, "/prime", "/proof", null, PrintQuality.RenderingIntent.SATURATION, PrintQuality.BlackpointCompensation.Images,
                        0.25, true, PrintQuality.ImageMoireReduction.STANDARD, 1200.0, 297.0, 4, "/ht", null },
                    new object[] { surface[0], frame.ColorParams.MaxTextCoverage, frame.ColorParams.PrimePath, frame.ColorParams.ProofPath, frame.ColorParams.InkCurvesPath,
                        frame.ColorParams.ProofRi, frame.ColorParams.BpcType, frame.RenderParams.FattenParams.TextFattenY, frame.RenderParams.ImageSmoothing,
                        frame.RenderParams.ImageMoireReduction, frame.RenderParams.Resolution.Y, frame.RenderParams.Size.Y, frame.CompressParams.Contrast,
                        frame.CompressParams.HalftonePath, frame.CompressParams.TransfercurvePath });

                // Single also asserts that the list kept exactly one placed object.
                var placed = ((List<Dripi.PlacedObject>)surface[2]).Single();
                var page = placed.PdfPage;
                // TrapRegion in the JSON arrives as TrapregionParams on the provider side.
                var trap = page.RenderParams.TrapregionParams;
                // The expected values check the trap width, the join, end and placement enums by
                // name, the enabled flag, the trap zone corner 9 as 9.0, and StrokeAdjust AA.
                Assert.Equal(new object[] { 2, 200.0, 0.1, Dripi.TrapJoinStyle.Round, Dripi.TrapEndStyle.Triangle, Dripi.TrapPlacement.Spread, true, 9.0, Dripi.StrokeAdjust.AA },
                    new object[] { page.PageNumber, page.Clip.Max.Y, trap.TrappingParams.TrapWidth, trap.TrappingParams.TrapJoinStyle, trap.TrappingParams.TrapEndStyle,
                        trap.TrappingParams.ImageTrapPlacement, trap.TrappingEnabled, trap.Trapzone.Max.X, page.RenderParams.StrokeAdjust });
                var colors = page.ColorParams;
                // The red entry gives only CmykColor, so its RgbColor must stay null, and its M of
                // 1 must arrive as 1.0.
                var red = colors.Cmyk.ColorMap.Single();
                // The CMYK intent is not compared, but the RGB intent and both Overrule values
                // are. The spot map and spot table are flattened to "gold/S1" and "S1:10,20".
                Assert.Equal(new object[] { "red", 1.0, null, PrintQuality.OverruleEmbeddedProfileIntent.DONT_USE, PrintQuality.RenderingIntent.SATURATION,
                        PrintQuality.OverruleEmbeddedProfileIntent.PATH, Dripi.BlackOverPrintValues.AUTO, "gold/S1", "S1:10,20" },
                    new object[] { red.Name, red.CmykColor.M, red.RgbColor, colors.Cmyk.Overrule, colors.Rgb.Intent, colors.Rgb.Overrule, colors.Overprint.BlackTextOverprint,
                        colors.SpotMap.Single().Name + "/" + colors.SpotMap.Single().Spot, colors.SpotTable.Single().Spot + ":" + string.Join(",", colors.SpotTable.Single().Tint) });
                // VAlign, HAlign and FontName map to VerticalAlignment, HorizontalAlignment and
                // Font, with the alignments as render-object enums. TextBox.MaxY 4 arrives as 4.0.
                Assert.Equal(new object[] { "Hello", 4.0, IFace.Renderobjects.VerticalAlignment.VA_MIDDLE, IFace.Renderobjects.HorizontalAlignment.HA_RIGHT, "Arial" },
                    new object[] { placed.Text.Text, placed.Text.TextBox.MaxY, placed.Text.VerticalAlignment, placed.Text.HorizontalAlignment, placed.Text.Font });
                // Each path command is flattened to "Type X,Y". The Close command has no
                // coordinates in the JSON and must read as 0,0. StrokeColor was not given and must
                // be null, while the fill K of 0.4 and the Ctm offsets 5 and 6 come through as
                // doubles.
                Assert.Equal(new object[] { "Move 1,1", "Close 0,0", 0.0, null, 0.4, 5.0, 6.0 },
                    placed.Path.Path.Select(c => (object)$"{c.Type} {c.X},{c.Y}").Concat(new object[] { placed.Path.StrokeWidth, placed.Path.StrokeColor,
                        placed.Path.FillColor.K, placed.Ctm.Tx, placed.Ctm.Ty }));

                // The three teardown calls are sent before any is checked. DripiReleaseBitmap must
                // reach the provider as ReleaseBitmap with 5, 8 and RU-1 in that order.
                h.Master.Send((client, seq) => client.DripiReleaseBitmap(seq, session, 5, 8, "RU-1"));
                h.Master.Send((client, seq) => client.AbortJob(seq, session, 12));
                h.Master.Send((client, seq) => client.CloseJob(seq, session));
                Assert.Equal(new object[] { 5, 8, "RU-1" }, h.WaitForClientCall("Provider1", "ReleaseBitmap"));
                Assert.Equal(12, h.WaitForClientCall("Provider1", "AbortJob")[0]);
                // The wait alone asserts that CloseJob arrived; its arguments are not compared.
                h.WaitForClientCall("Provider1", "CloseJob");
            }
        }

        [Fact]
        public void ProviderEventsReachTheMasterWithTheColourTypeMapped()
        {
            using (var h = new Harness().Start())
            {
                h.Clients.Command("dripi RegisterBitmapSurfaceProvider [\"Provider1\"]");
                var session = (string)h.WaitForCall("DRIPIRegisterClient")[2];

                // Each event is typed as a Provider1 command whose JSON array holds the event's
                // arguments in order.
                h.Clients.Command("Provider1 JobStarted [12]");
                // The colour type is given once as the name GRAY, once as RGB and once as the bare
                // number 9, so that each mapping path is covered.
                h.Clients.Command("Provider1 BitmapSurfaceCompleted [\"RU-1\", 8, 12, 5, \"GRAY\"]");
                h.Clients.Command("Provider1 BitmapSurfaceCompleted [\"RU-1\", 9, 12, 6, \"RGB\"]");
                h.Clients.Command("Provider1 BitmapSurfaceCompleted [\"RU-1\", 10, 12, 7, 9]");
                h.Clients.Command("Provider1 JobAborted [13, \"out of paper\"]");
                h.Clients.Command("Provider1 JobCompleted [12]");
                Assert.Equal(new object[] { 12, session }, h.WaitForCall("JobStarted").Skip(1));
                // The master receives each event with the session appended last, and the colour
                // name GRAY becomes BITMAP_COLOR_GRAY.
                Assert.Equal(new object[] { "RU-1", 8, 12, 5, BitmapColorType.BITMAP_COLOR_GRAY, session }, h.WaitForCall("BitmapSurfaceCompleted").Skip(1));
                // index picks the n-th master call of that name. The test relies on the three
                // surface events reaching the master in the order they were typed.
                Assert.Equal(BitmapColorType.BITMAP_COLOR_RGB, h.WaitForCall("BitmapSurfaceCompleted", index: 1)[5]);
                // The bare number 9 must map to BITMAP_COLOR_INVALID, not stop the event from
                // reaching the master.
                Assert.Equal(BitmapColorType.BITMAP_COLOR_INVALID, h.WaitForCall("BitmapSurfaceCompleted", index: 2)[5]);
                // Job id 13 need not match the started job; it is passed through together with the
                // reason text.
                Assert.Equal(new object[] { 13, "out of paper", session }, h.WaitForCall("JobAborted").Skip(1));
                Assert.Equal(new object[] { 12, session }, h.WaitForCall("JobCompleted").Skip(1));

                h.Clients.Command("Provider1 UnregisterClient []");
                // Unregistering must drop the provider's session, and the module logs that removal
                // with the session string.
                h.AssertLogged("Removing " + session + " from server session list.");
            }
        }
    }
}
