/*
 * Receives commands from the master through the Thrift-generated ClientService.IAsync interface
 * and passes each one to one of four local IPC stubs (Tbsi, Dripi, Bami, Rsi), to the
 * security-settings consumer or to the secure-wipe handler. Every handler except Ping and
 * SynchronizeSecuritySettings writes a trace line with the sequence number, converts the Thrift
 * structures into the matching IFace types, and hands the stub call to an active object, so the
 * calls run in the order they were scheduled. The owner wires in the stubs, the watchdog and the
 * handlers through the internal setters, then calls Started; a shutdown that arrives before
 * Started is stored and carried out from there. EnterPri2Connect waits for a local data IP within
 * a fixed retry budget, retrying on a timer, and reports success or failure; Shutdown reacts
 * differently depending on that outcome.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Ixvera.RR.ThriftInterface.Generated;
using Ixvera.IFace.Cosi;
using Ixvera.IFace.Pri2;
using Ixvera.IFace.Systemconfig;
using Ixvera.Proglibs.AO;
using Ixvera.Proglibs.Dus;
using Timer = System.Timers.Timer;

namespace Ixvera.RR.Client
{
    using BlackpointCompensation = IFace.Tbsi.BlackpointCompensation;
    using CacheMode = IFace.Dripi.CacheMode;
    using ConfigInfo = IFace.Tbsi.ConfigInfo;
    using Dripi = IFace.Dripi;
    using FrameColorParams = IFace.Dripi.FrameColorParams;
    using FrameParams = IFace.Dripi.FrameParams;
    using PageColorParams = IFace.Dripi.PageColorParams;
    using PrintQuality = Ixvera.IFace.Printqualitysettings;

    /// <summary>
    /// Implements the asynchronous service interface the Thrift server calls. Each method returns
    /// as soon as its work is queued, except AttachBitmap and OpenBitmap, which return the stub's
    /// result.
    /// </summary>
    public class Receiver : Ixvera.RR.ThriftInterface.Generated.ClientService.IAsync
    {
        /// <summary>
        /// Callback type with no arguments. The constructor adds the supplied callback to
        /// _mMasterInConnectReporters, and CheckDataPathIpAndConfirmRegisterIfPossible invokes it
        /// once a local data IP is found.
        /// </summary>
        public delegate void MasterInConnectReporter();

        /// <summary>
        /// Callback type stored in _mResetHansiPlast. Shutdown invokes it first when the connect
        /// did not complete in time, before it queues the fatal report.
        /// </summary>
        public delegate void ResetHansiPlast();

        /// <summary>
        /// The four stub fields are assigned only through SetIPCServers. Each handler asserts its
        /// stub inside the scheduled work, so a command that arrives before wiring trips the assert
        /// on the active object, not in the Thrift call.
        /// </summary>
        private IpcServerStubTbsi _mIpcServerStubTbsi;
        private IpcServerStubDripi _mIpcServerStubDripi;
        private IpcServerStubBami _mIpcServerStubBami;
        private IpcServerStubRsi _mIpcServerStubRsi;
        /// <summary>
        /// Active object that serialises the work. The command handlers schedule their stub calls
        /// here, and so do the retry timer ticks, so connect checks and commands never run at the
        /// same time.
        /// </summary>
        private IActiveObject activeListener;
        /// <summary>
        /// Total retry budget in milliseconds. EnterPri2Connect divides it by Settings.WaitTimeMs
        /// to get the number of retry ticks, for example 30000 / 1000 = 30.
        /// </summary>
        private const int _mMaxRetryTime = 30 * 1000;
        /// <summary>
        /// Multicast delegate: the constructor adds the reporter with +=. It is invoked without a
        /// null check, so the reporter passed to the constructor must not be null.
        /// </summary>
        private MasterInConnectReporter _mMasterInConnectReporters;
        private ResetHansiPlast _mResetHansiPlast;
        /// <summary>
        /// Set through SetWatchdog. It is started when the local data IP is found and stopped
        /// before a shutdown mode is carried out, so it must be set before EnterPri2Connect can
        /// succeed.
        /// </summary>
        private Watchdog _mWatchdog;

        /// <summary>
        /// Only CheckDataPathIpAndConfirmRegisterIfPossible sets this to true, on a non-empty local
        /// data IP, and nothing here resets it. Shutdown treats false as a connect that came too
        /// late.
        /// </summary>
        private bool _mConnectedInTime;
        /// <summary>
        /// Set when the retries run out. Shutdown uses it to choose the fatal category that reports
        /// a missing local data path.
        /// </summary>
        private bool _mLocalDatapathError;
        /// <summary>
        /// Together with _mShutdownMode this holds a shutdown that arrived before Started; Started
        /// replays it with the stored mode.
        /// </summary>
        private bool _mReceivedShutdown;
        /// <summary>
        /// Set only by Started. While it is false, a timely Shutdown only records its mode.
        /// </summary>
        private bool _mStarted;
        private string _mShutdownMode;
        private readonly Settings _mSettings;
        /// <summary>
        /// Null until an EnterPri2Connect whose first check fails. That is why the success path
        /// checks it for null before calling Stop.
        /// </summary>
        private Timer _mRetryTimer;
        /// <summary>
        /// Counts the checks made in the current EnterPri2Connect round; EnterPri2Connect resets it
        /// to 0.
        /// </summary>
        private int _mRetries;
        /// <summary>
        /// Upper bound for _mRetries, derived from _mMaxRetryTime and WaitTimeMs at each
        /// EnterPri2Connect.
        /// </summary>
        private int _mMaxRetries;
        /// <summary>
        /// Used only to send EnterPri2ConnectFailed, with the handicap reason, once the retries run
        /// out.
        /// </summary>
        private readonly Sender _mSender;
        /// <summary>
        /// Set through SetSecuritySettingsConsumer together with mSecuritySettingsApplied;
        /// SynchronizeSecuritySettings uses both.
        /// </summary>
        private SecuritySettingsConsumer mSecuritySettingsConsumer;
        /// <summary>
        /// Set through SetSecureWipeHandler; InitiateSecureWipe asserts it and then calls it on the
        /// active object.
        /// </summary>
        private SecureWipeHandler mSecureWipeHandler;
        private System.Action mSecuritySettingsApplied;

        /// <summary>
        /// Only stores the collaborators and sets the flags, counters and shutdown mode to their
        /// starting values. The stubs, watchdog, security consumer and wipe handler are wired in
        /// later through the internal setters.
        /// </summary>
        public Receiver(IActiveObject activeListener, MasterInConnectReporter reportMasterInConnect,
                        Settings settings, Sender sender, ResetHansiPlast hansiplast)
        {
            _mSender = sender;
            _mRetries = 0;
            _mMaxRetries = 0;
            _mSettings = settings;
            // Adding to a null delegate field gives just the supplied reporter, so after
            // construction the field holds exactly this one callback.
            _mMasterInConnectReporters += reportMasterInConnect;
            this.activeListener = activeListener;
            _mConnectedInTime = false;
            _mLocalDatapathError = false;
            _mReceivedShutdown = false;
            _mStarted = false;
            _mShutdownMode = "";
            _mResetHansiPlast = hansiplast;
        }

        /// <summary>
        /// Completes at once and schedules nothing, so its reply does not wait behind work queued
        /// on the active object.
        /// </summary>
        public async Task Ping(int seq, CancellationToken cancellationToken = default)
        {

        }
        
        /// <summary>
        /// Starts the wait for the local data IP. The first check runs on the active object. If it
        /// fails, a repeating timer with period WaitTimeMs schedules further checks until the IP
        /// appears or the retry budget is used up; CheckDataPathIpAndConfirmRegisterIfPossible
        /// decides which.
        /// </summary>
        public async Task EnterPri2Connect(int seq, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}]");
            
            activeListener.Schedule(() =>
            {
                // Recomputed on each call with integer division: WaitTimeMs 7000 gives 30000 /
                // 7000 = 4, and any WaitTimeMs above 30000 gives 0. WaitTimeMs must be positive,
                // because zero would divide by zero here and the Timer also needs a positive
                // interval.
                _mMaxRetries = _mMaxRetryTime / _mSettings.WaitTimeMs;
                // Resetting the count gives a repeated EnterPri2Connect the full budget again.
                _mRetries = 0;

                // The first check uses the settings as they are; only the timer ticks call
                // ReloadCosSettings before checking.
                var connectionConfirmed = CheckDataPathIpAndConfirmRegisterIfPossible();
                if (connectionConfirmed == false)
                {
                    // A timer left by an earlier EnterPri2Connect is ended first.
                    _mRetryTimer?.Dispose();
                    // With AutoReset true the timer fires every WaitTimeMs until the check calls
                    // Stop, on success or when the retries run out.
                    _mRetryTimer = new Timer(_mSettings.WaitTimeMs) {AutoReset = true};
                    // System.Timers.Timer raises this on a thread-pool thread, so each tick is
                    // scheduled on the active object, in order with the command handlers. A tick
                    // queued before its timer was stopped is dropped.
                    _mRetryTimer.Elapsed += (source, e) => activeListener.Schedule(() =>
                    {
                        if (!((Timer)source).Enabled)
                            return;
                        Dus.Trace2("Retry to get data path IP address");
                        // Settings are reloaded before each retry so that the check reads the
                        // current LocalDataIP and LocalDataLinkUp values.
                        _mSettings.ReloadCosSettings();
                        // The return value is not needed here, because both success and final
                        // failure stop the timer inside the check.
                        CheckDataPathIpAndConfirmRegisterIfPossible();
                    });
                    // Started only after the Elapsed handler is attached, so no tick can fire
                    // without it.
                    _mRetryTimer.Start();
                }
            });
        }
        
        
    /// <summary>
    /// Unlike the other handlers, this runs directly on the Thrift calling thread rather than
    /// through the active object. It passes the settings to the consumer and then invokes the
    /// applied callback. SetSecuritySettingsConsumer must have been called first, because both
    /// fields are used here without a null check.
    /// </summary>
    public async Task SynchronizeSecuritySettings(int seq, SecuritySettings settings, CancellationToken cancellationToken = default)
    {
        Dus.Trace2($"thrift:[{seq:0000}]");
        
        mSecuritySettingsConsumer.SetSecuritySettings(settings);
        // The callback runs only after SetSecuritySettings has returned, so it sees the new
        // settings in place.
        mSecuritySettingsApplied.Invoke();
       }

        /// <summary>
        /// Runs on the active object, once from EnterPri2Connect and once per timer tick. A
        /// non-empty LocalDataIP confirms the connect: it starts the watchdog, marks the connect as
        /// in time, stops any retry timer, calls the reporters and returns true. Otherwise it
        /// counts the attempt, and once the count passes _mMaxRetries it stops the timer, records
        /// the error and sends the failure reason to the master.
        /// </summary>
        bool CheckDataPathIpAndConfirmRegisterIfPossible()
        {
            // When SIMULATE_ENGINE equals PYTHON, a fixed address overwrites LocalDataIP before
            // the test below, so in that environment the first check always confirms.
            if (System.Environment.GetEnvironmentVariable("SIMULATE_ENGINE") == "PYTHON")
            {
                _mSettings.LocalDataIP = "111.111.111.111";
                Dus.Trace2("Overrule local data Ip for simulated environment to: " + _mSettings.LocalDataIP);
            }
            // Only the empty string counts as missing here; any other value, including one just
            // reloaded by a tick, confirms the connect.
            if (_mSettings.LocalDataIP != "")
            {
                Dus.Trace2("Local data Ip successfully initialized");
                // The watchdog is started before _mConnectedInTime is set and before the reporters
                // run, and it must have been set through SetWatchdog.
                _mWatchdog.Start();
                _mConnectedInTime = true;
                if (_mRetryTimer != null)
                {
                    // Stop disables the timer, so any tick already queued on the active object
                    // finds Enabled false and returns without checking again.
                    _mRetryTimer.Stop();
                }
                
                // Reporters run last, after the timer has stopped and the connect is marked as in
                // time.
                _mMasterInConnectReporters.Invoke();
                return true;
            }

            Dus.Trace2("Local data Ip is empty");
            
            // Post-increment compares the count from before the increment. With _mMaxRetries 30,
            // the first call sees 0 and ticks 1 to 30 see 1 to 30; all of them return false here.
            // Tick 31 sees 31 and falls through to the failure path. With WaitTimeMs 1000 that is
            // about 31 seconds after EnterPri2Connect.
            if (_mRetries++ <= _mMaxRetries) 
                return false;
            
            // This point is reached only from a tick. The first call always has _mRetries 0, which
            // is never above _mMaxRetries, so the timer exists and was started whenever this line
            // runs.
            _mRetryTimer.Stop();
            _mLocalDatapathError = true;
            // LocalDataLinkUp selects the reason: link up without an IP gives LocalDataIpMissing,
            // and link down gives LocalDataLinkDown.
            var handicapReason = _mSettings.LocalDataLinkUp ? HandicapReason.LocalDataIpMissing : HandicapReason.LocalDataLinkDown;
            Dus.Trace2("max retries reached,  sending EnterPri2ConnectFailed to master with reason: " + handicapReason);
            // Reported once per EnterPri2Connect round, because the stopped timer lets no further
            // check run in that round.
            _mSender.EnterPri2ConnectFailed(handicapReason);
            
            // Returns false, the same as an ordinary retry; only _mLocalDatapathError marks that
            // the budget ran out.
            return false;
        }
        
        /// <summary>
        /// Both arguments are asserted non-null and stored together, because
        /// SynchronizeSecuritySettings uses the consumer and then the callback one after the other.
        /// </summary>
        internal void SetSecuritySettingsConsumer(SecuritySettingsConsumer securitySettingsConsumer, System.Action settingsAppliedCallback) {
            Dus.Assert(securitySettingsConsumer != null, 
                       "Securitysettingsconsumer is not initialized"); 
            Dus.Assert(settingsAppliedCallback != null, 
                       "Callback cannot be null");
            mSecuritySettingsConsumer = securitySettingsConsumer;
            mSecuritySettingsApplied = settingsAppliedCallback;
        }
        
        /// <summary>
        /// Stores the handler that InitiateSecureWipe calls. It is asserted non-null here and again
        /// when a wipe is requested.
        /// </summary>
        internal void SetSecureWipeHandler(SecureWipeHandler secureWipeHandler) {
            Dus.Assert(secureWipeHandler != null,       
                      "SecureWipeHandler cannot be null"); 
            mSecureWipeHandler = secureWipeHandler;
        }

        /// <summary>
        /// The decision runs on the active object. If the connect never completed in time, it
        /// resets through _mResetHansiPlast and queues a fatal report whose category separates a
        /// local data path error from a missing master connect. After a timely connect it stops the
        /// watchdog and carries out the mode at once when Started has run; otherwise it stores the
        /// mode for Started to replay.
        /// </summary>
        public async Task Shutdown(int seq, string shutdownMode, CancellationToken cancellationToken = default)
        {
            //Don't place shutdown offline in watchdog, because restart as result of WD connect fail is expected
            //and reason should be recorded.
            Dus.Trace2($"thrift:[{seq:0000}] shutdown mode:{shutdownMode}");
            
            activeListener.Schedule(() =>
            {
                // Read on the active object, so a confirming check already queued there has run
                // before this test.
                if (_mConnectedInTime == false)
                {
                    // The reset runs before either fatal report is queued.
                    _mResetHansiPlast();
                    if (_mLocalDatapathError)
                    {
                        // The fatal report is queued as a new item instead of being raised here,
                        // so it runs after the work already waiting on the active object.
                        activeListener.Schedule(() =>
                        {
                            Dus.Fatal("Received shutdown from master. RU Connect was done too late",
                                Dus.SDSCat.RR_RRClient_Receiver_ReceivedShutdownFromMaster_LocalDataPathIpNotAvailable);
                        });
                        // Returning here skips the master-IP report below, so only one fatal
                        // report is queued per Shutdown.
                        return;
                    }

                    // Reached when the connect was late but the retries had not run out, for
                    // example when no EnterPri2Connect had been received yet.
                    activeListener.Schedule(() =>
                    {
                        Dus.Fatal("Received shutdown from master. RU Connect was done too late",
                            Dus.SDSCat.RR_RRClient_Receiver_ReceivedShutdownFromMaster_MasterIpNotAvailable);
                    });
                    return;
                }

                // Both branches below need a timely connect; the branch that is not started only
                // records the request.
                if (_mStarted)
                {
                    // The watchdog is stopped before any of the mode actions, including the fatal
                    // report for an unknown mode.
                    _mWatchdog.Stop();

                    // Equals on strings is ordinal and case-sensitive, so only the exact words
                    // Reboot, Restart and Shutdown match. A value such as reboot reaches the
                    // unknown-mode fatal, and a null mode would throw here.
                    if (shutdownMode.Equals("Reboot"))
                    {
                        ProcessFactory.Reboot();
                    }
                    else if (shutdownMode.Equals("Restart"))
                    {
                        ProcessFactory.Restart();
                    }
                    else if (shutdownMode.Equals("Shutdown"))
                    {
                        ProcessFactory.Shutdown();
                    }
                    else
                    {
                        Dus.Fatal("Received unknown shutdown mode");
                    }
                }
                else
                {
                    // A later Shutdown before Started overwrites the stored mode, so only the last
                    // request is replayed.
                    _mReceivedShutdown = true;
                    _mShutdownMode = shutdownMode;
                }
            });
        }

        /// <summary>
        /// Maps the Thrift BPC value to the Tbsi BlackpointCompensation enum inside the scheduled
        /// work, then forwards it with the session id to the Tbsi stub. Off is the starting value,
        /// and any value other than the three cases goes to Dus.Fatal.
        /// </summary>
        public async Task SetBlackpointCompensation(int seq, string sessionId, BPCType bpc, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] sessionId:{sessionId} bpcType:{bpc}");

            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubTbsi != null, "No IpcServerStubTbsi subscribed");

                var bpcType = BlackpointCompensation.Off;
                switch (bpc)
                {
                    case BPCType.Colors:
                        bpcType = BlackpointCompensation.Colors;
                        break;
                    case BPCType.Images:
                        bpcType = BlackpointCompensation.Images;
                        break;
                    case BPCType.Off:
                        bpcType = BlackpointCompensation.Off;
                        break;
                    default:
                        Dus.Fatal("Unknown BPC Type");
                        break;
                }

                // Unlike the frame BPC in CreateBitmapSurface, which uses the PrintQuality enum,
                // this path uses the Tbsi enum.
                _mIpcServerStubTbsi.SetBlackpointCompensation(sessionId, bpcType);
            });
        }

        /// <summary>
        /// Forwards the abort for the session to the Tbsi stub on the active object, in order with
        /// the commands queued before it.
        /// </summary>
        public async Task AbortCurrentProcessing(int seq, string sessionId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] sessionId:{sessionId}");

            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubTbsi != null, "No IpcServerStubTbsi subscribed");
                
                _mIpcServerStubTbsi.AbortCurrentProcessing(sessionId);
            });
        }

        /// <summary>
        /// Release on the Tbsi side, keyed by session, frame, bitmap and rip unit; the Dripi and
        /// Bami releases are DripiReleaseBitmap and ReleaseBitmap.
        /// </summary>
        public async Task TbsiReleaseBitmap(int seq, string sessionId, int frameId, int bitmapId, string ripUnitId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] sessionId:{sessionId} frameId:{frameId} bitmapId:{bitmapId} ripunitId:{ripUnitId}");
            
            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubTbsi != null, "No IpcServerStubTbsi subscribed");

                _mIpcServerStubTbsi.ReleaseBitmap(sessionId, frameId, bitmapId, ripUnitId);
            });
        }

        /// <summary>
        /// Copies the Thrift config into a Tbsi ConfigInfo on the calling thread, before
        /// scheduling, so an unsupported bitmap format reaches Dus.Fatal during the Thrift call
        /// itself. The scheduled work only captures the built object and passes it with the session
        /// id to the Tbsi stub.
        /// </summary>
        public async Task SetConfigInfo(int seq, string sessionId, Ixvera.RR.ThriftInterface.Generated.ConfigInfo configInfo, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] sessionId:{sessionId}");
            var tbsiConfigInfo = new ConfigInfo();
            tbsiConfigInfo.Licensed = configInfo.Licensed;
            tbsiConfigInfo.SraVersion = configInfo.SraVersion;
            tbsiConfigInfo.MaxXSize = configInfo.MaxXSize;
            tbsiConfigInfo.MaxZSize = configInfo.MaxZSize;

            // Only RLE and rgba are mapped; any other generated bitmapFormat goes to Dus.Fatal.
            switch (configInfo.Format)
            {
                case  Ixvera.RR.ThriftInterface.Generated.bitmapFormat.RLE:
                    tbsiConfigInfo.BitmapFormat = IFace.Tbsi.BitmapFormat.RLE;
                    break;
                case  Ixvera.RR.ThriftInterface.Generated.bitmapFormat.rgba:
                    tbsiConfigInfo.BitmapFormat = IFace.Tbsi.BitmapFormat.rgba;
                    break;
                default:
                    Dus.Fatal("Non Supported BitmapFormat");
                    break;
            }
            
            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubTbsi != null, "No IpcServerStubTbsi subscribed");

                _mIpcServerStubTbsi.SetConfigInfo(sessionId, tbsiConfigInfo);
            });
        }

        /// <summary>
        /// Converts the Thrift global parameters into Dripi.GlobalParams field by field on the
        /// calling thread and schedules only the Dripi Initialize call. Nested parts are rebuilt as
        /// new Dripi objects rather than passed through: the trace levels and their mark box, the
        /// font path list, the two limit sets and the band parameters.
        /// </summary>
        public async Task Initialize(int seq, Ixvera.RR.ThriftInterface.Generated.GlobalParams gp, string sessionId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] sessionId:{sessionId}");
            
            var global = new Dripi.GlobalParams();
            
            // All ten trace levels are copied one to one from gp.TraceParams.
            var tp = new Dripi.TraceParams();
            tp.BandLevel = gp.TraceParams.BandLevel;
            tp.DocLevel = gp.TraceParams.DocLevel;
            tp.PageLevel = gp.TraceParams.PageLevel;
            tp.ColorLevel = gp.TraceParams.ColorLevel;
            tp.XobjectLevel = gp.TraceParams.XobjectLevel;
            tp.JobLevel = gp.TraceParams.JobLevel;
            tp.FrameLevel = gp.TraceParams.FrameLevel;
            tp.MarkLevel = gp.TraceParams.MarkLevel;
            tp.TransferLevel = gp.TraceParams.TransferLevel;
            tp.AdobeLevel = gp.TraceParams.AdobeLevel;

            // The mark box is rebuilt as two new PairXY corners inside a new Dripi.Box, Min and
            // then Max.
            var min = new Dripi.PairXY();
            var max = new Dripi.PairXY();
            min.X = gp.TraceParams.MarkBox.Min.X;
            min.Y = gp.TraceParams.MarkBox.Min.Y;
            max.X = gp.TraceParams.MarkBox.Max.X;
            max.Y = gp.TraceParams.MarkBox.Max.Y;
            var box = new Dripi.Box();
            box.Min = min;
            box.Max = max;
    
            tp.MarkBox = box;
            
            global.TraceParams = tp;
            global.RootDir = gp.RootDir;
            global.TmpDir = gp.TmpDir;
            // Font paths are copied into a new list, so the Dripi object holds its own list. An
            // empty FontPath gives an empty list.
            var fonts = new List<string>();
            foreach (var font in gp.FontPath)
            {
                fonts.Add(font);
            }

            global.FontPath = fonts;
            global.Xcmm = gp.Xcmm;
            global.EnableGpu = gp.EnableGpu;
            global.UseSystemFonts = gp.UseSystemFonts;
            global.GarbageCollectionInterval =  gp.GarbageCollectionInterval;

            // set global limits
            var dlL = new Dripi.Limits();
            dlL.MaxMem = gp.DlLimits.MaxMem;
            dlL.MaxDisk = gp.DlLimits.MaxDisk;
            global.DlLimits = dlL;
             
            var cacheL = new Dripi.Limits();
            cacheL.MaxMem = gp.CacheLimits.MaxMem;
            cacheL.MaxDisk = gp.CacheLimits.MaxDisk;
            global.CacheLimits = cacheL;

            // set global band parameters (in dripi.thrift they are global job parameters)
            var gbp = new Dripi.GlobalBandParams();
            // MarkerType in the case labels is the generated enum, brought in by the using of the
            // generated namespace. The target is the Dripi enum, and each of the four markers maps
            // to the value of the same name.
            switch (gp.BandParams.MarkerType)
            {
                case MarkerType.no_marker:
                    gbp.MarkerType = Dripi.MarkerType.no_marker;
                    break;
                case MarkerType.iarm_marker:
                    gbp.MarkerType = Dripi.MarkerType.iarm_marker;
                    break;
                case MarkerType.iwcs_marker:
                    gbp.MarkerType = Dripi.MarkerType.iwcs_marker;
                    break;
                case MarkerType.fwa_marker:
                    gbp.MarkerType = Dripi.MarkerType.fwa_marker;
                    break;
                default:
                    Dus.Fatal("Unknown Marker Type");
                    break;
            }
            
            gbp.Height = gp.BandParams.Height;
            gbp.MaxWidth = gp.BandParams.MaxWidth;
            gbp.NumColors = gp.BandParams.NumColors;
            gbp.Tagged = gp.BandParams.Tagged;
            gbp.NumBands = gp.BandParams.NumBands;
            gbp.Lossy = gp.BandParams.Lossy;
            
            // Only the normal and ddrtransfer transfer types are mapped; anything else goes to
            // Dus.Fatal.
            switch (gp.BandParams.TransferType)
            {
                case TransferType.transfer_normal:
                    gbp.TransferType = Dripi.TransferType.transfer_normal;
                    break;
                case TransferType.transfer_ddrtransfer:
                    gbp.TransferType = Dripi.TransferType.transfer_ddrtransfer;
                    break;
                default:
                    Dus.Fatal("Unknown Transfer Type");
                    break;
            }
            
            global.BandParams = gbp;

            // The finished GlobalParams is captured by the closure; the active object only checks
            // the stub and calls it.
            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubDripi != null, "No IpcServerStubDripi subscribed");

                _mIpcServerStubDripi.Initialize(global, sessionId);
            });
        }

        /// <summary>
        /// Builds Dripi.JobParams from the Thrift job on the calling thread. Three enums, cache
        /// mode, marker type and output format, are mapped case by case, with Dus.Fatal for unknown
        /// values. Tag parameters are copied into a new TagParams. The scheduled work passes the
        /// job id, the params and the session id to the Dripi stub.
        /// </summary>
        public async Task CreateJob(int seq, int jobId,Ixvera.RR.ThriftInterface.Generated.JobParams job, string sessionId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] sessionId:{sessionId} jobId:{jobId}");
            
            var dripiJob = new Dripi.JobParams();
            // The unqualified CacheMode in the assignments is the Dripi alias; the Thrift side is
            // written in full.
            switch (job.CacheMode)
            {
                case Ixvera.RR.ThriftInterface.Generated.CacheMode.NO_CACHE:
                    dripiJob.CacheMode = CacheMode.NO_CACHE;
                    break;
                case Ixvera.RR.ThriftInterface.Generated.CacheMode.WRITE_CACHE:
                    dripiJob.CacheMode = CacheMode.WRITE_CACHE;
                    break;
                case Ixvera.RR.ThriftInterface.Generated.CacheMode.WRITE_READ_CACHE:
                    dripiJob.CacheMode = CacheMode.WRITE_READ_CACHE;
                    break;
                default:
                    Dus.Fatal("Unknown Cache Mode");
                    break;
            }

            dripiJob.EmulateFonts = job.EmulateFonts;
            
            switch (job.MarkerType)
            {
                case Ixvera.RR.ThriftInterface.Generated.MarkerType.no_marker:
                    dripiJob.MarkerType = Dripi.MarkerType.no_marker;
                    break;
                case Ixvera.RR.ThriftInterface.Generated.MarkerType.iarm_marker:
                    dripiJob.MarkerType = Dripi.MarkerType.iarm_marker;
                    break;
                case Ixvera.RR.ThriftInterface.Generated.MarkerType.iwcs_marker:
                    dripiJob.MarkerType = Dripi.MarkerType.iwcs_marker;
                    break;
                case Ixvera.RR.ThriftInterface.Generated.MarkerType.fwa_marker:
                    dripiJob.MarkerType = Dripi.MarkerType.fwa_marker;
                    break;
                default:
                    Dus.Fatal("Unknown Marker Type");
                    break;
            }

            // All five tag bytes are copied into a fresh TagParams rather than sharing the Thrift
            // object.
            dripiJob.TagParams = new IFace.Dripi.TagParams();
            dripiJob.TagParams.TagByteBackground = job.TagParams.TagByteBackground;
            dripiJob.TagParams.TagByteFill = job.TagParams.TagByteFill;
            dripiJob.TagParams.TagByteImage = job.TagParams.TagByteImage;
            dripiJob.TagParams.TagByteStroke = job.TagParams.TagByteStroke;
            dripiJob.TagParams.TagByteText = job.TagParams.TagByteText;

            dripiJob.TagText = job.TagText;
            dripiJob.Timeout = job.Timeout;
            
            dripiJob.MultipleOutputProfiles = job.MultipleOutputProfiles;

            // All four output formats map to the Dripi value of the same name; any other value
            // goes to Dus.Fatal.
            switch (job.OutputFormat)
            {
                case Ixvera.RR.ThriftInterface.Generated.OutputFormat.CT:
                    dripiJob.OutputFormat = Dripi.OutputFormat.CT;
                    break;
                case Ixvera.RR.ThriftInterface.Generated.OutputFormat.BI_LEVEL:
                    dripiJob.OutputFormat = Dripi.OutputFormat.BI_LEVEL;
                    break;
                case Ixvera.RR.ThriftInterface.Generated.OutputFormat.GRAYSCALE:
                    dripiJob.OutputFormat = Dripi.OutputFormat.GRAYSCALE;
                    break;
                case Ixvera.RR.ThriftInterface.Generated.OutputFormat.BLACK_PROCESS:
                    dripiJob.OutputFormat = Dripi.OutputFormat.BLACK_PROCESS;
                    break;
                default:
                    Dus.Fatal("Unknown Output Format");
                    break;
            }

            dripiJob.OutputProfileValidation = job.OutputProfileValidation;

            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubDripi != null, "No IpcServerStubDripi subscribed");

                _mIpcServerStubDripi.CreateJob(jobId, dripiJob, sessionId);
            });
        }

        /// <summary>
        /// Converts a frame and its placed objects into Dripi types on the calling thread and
        /// schedules a single CreateBitmapSurface call on the Dripi stub. The frame becomes color,
        /// render and compress parameters. Each placed object is converted in list order and may
        /// carry a PDF page, an info bar, text and a path at once, plus its transformation matrix.
        /// </summary>
        public async Task CreateBitmapSurface(int seq, int surfaceId, Ixvera.RR.ThriftInterface.Generated.FrameParams frame, List<PlacedObject> objects,
            string sessionId, CancellationToken cancellationToken = default)
        {
            
            Dus.Trace2($"thrift:[{seq:0000}] surfaceId:{surfaceId} sessionId:{sessionId}");
            
            var dframe = new FrameParams();
            var colorParams = new FrameColorParams();
            
            // __isset marks the optional Thrift fields the sender filled in. Unset ones are
            // skipped, so the Dripi field keeps its own default.
            if (frame.ColorParams.__isset.InkCurvesPath == true)
            {
                colorParams.InkCurvesPath = frame.ColorParams.InkCurvesPath; 
            }
            colorParams.MaxGraphicsCoverage = frame.ColorParams.MaxGraphicsCoverage;
            colorParams.MaxImageCoverage =  frame.ColorParams.MaxImageCoverage;
            colorParams.MaxTextCoverage =  frame.ColorParams.MaxTextCoverage;
            // PrimePath is copied without an isset check, unlike PrimePathBw, ProofPath and the
            // other optional paths around it.
            colorParams.PrimePath = frame.ColorParams.PrimePath;
            if (frame.ColorParams.__isset.PrimePathBw == true)
            {
                colorParams.PrimePathBw = frame.ColorParams.PrimePathBw;  
            }

            if (frame.ColorParams.__isset.ProofPath == true)
            {
                colorParams.ProofPath = frame.ColorParams.ProofPath;
            }

            // The proof rendering intent is mapped only when it is set; when set, a value outside
            // the four intents goes to Dus.Fatal.
            if (frame.ColorParams.__isset.ProofRi == true)
            {
                switch (frame.ColorParams.ProofRi)
                {
                    case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.PERCEPTUAL:
                        colorParams.ProofRi = PrintQuality.RenderingIntent.PERCEPTUAL;
                        break;
                    case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.RELATIVE_COLORIMETRIC:
                        colorParams.ProofRi = PrintQuality.RenderingIntent.RELATIVE_COLORIMETRIC;
                        break;
                    case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.SATURATION:
                        colorParams.ProofRi = PrintQuality.RenderingIntent.SATURATION;
                        break;
                    case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.ABSOLUTE_COLORIMETRIC:
                        colorParams.ProofRi = PrintQuality.RenderingIntent.ABSOLUTE_COLORIMETRIC;
                        break;
                    default:
                        Dus.Fatal("Unknown Rendering Intent");
                        break;
                }    
            }
            
            if (frame.ColorParams.__isset.OutputIntentPath == true)
            {
                colorParams.OutputIntentPath = frame.ColorParams.OutputIntentPath;  
            }
            
            colorParams.UsePdfTransferCurve =  frame.ColorParams.UsePdfTransferCurve;
             
            // The frame's BPC type maps to the PrintQuality BlackpointCompensation enum, not to
            // the Tbsi one used by SetBlackpointCompensation.
            switch(frame.ColorParams.BPCType)
            {
                case Ixvera.RR.ThriftInterface.Generated.BPCType.Colors:
                    colorParams.BpcType = PrintQuality.BlackpointCompensation.Colors;
                    break;
                case Ixvera.RR.ThriftInterface.Generated.BPCType.Images:
                    colorParams.BpcType = PrintQuality.BlackpointCompensation.Images;
                    break;
                case Ixvera.RR.ThriftInterface.Generated.BPCType.Off:
                    colorParams.BpcType = PrintQuality.BlackpointCompensation.Off;
                    break;
                default:
                    Dus.Fatal("Unknown BPC Type");
                    break;
            }
            
            colorParams.BlackPreservation = frame.ColorParams.BlackPreservation;
            colorParams.CMYKSaturationIntentICCCompliant =  frame.ColorParams.CMYKSaturationIntentICCCompliant;

            dframe.ColorParams = colorParams;

            var renderParams = new Dripi.RenderParams();
            renderParams.ConvertTextToOutlines =  frame.RenderParams.ConvertTextToOutlines;
            
            // The seven fatten values are copied one to one into a new FattenParams, which is then
            // attached to the render params.
            var fatten = new Dripi.FattenParams();
            fatten.FillFattenX = frame.RenderParams.FattenParams.FillFattenX;
            fatten.FillFattenY = frame.RenderParams.FattenParams.FillFattenY;
            fatten.LineFattenX = frame.RenderParams.FattenParams.LineFattenX;
            fatten.LineFattenY = frame.RenderParams.FattenParams.LineFattenY;
            fatten.RoundLinewidth = frame.RenderParams.FattenParams.RoundLinewidth; 
            fatten.TextFattenX = frame.RenderParams.FattenParams.TextFattenX; 
            fatten.TextFattenY = frame.RenderParams.FattenParams.TextFattenY; 

            renderParams.FattenParams = fatten;

            renderParams.GlobalRasterization = frame.RenderParams.GlobalRasterization;
            // The Thrift field ImageSmooth feeds the Dripi field ImageSmoothing.
            renderParams.ImageSmoothing = frame.RenderParams.ImageSmooth;

            // The unqualified ImageMoireReduction is the generated enum. Each of its four values
            // maps to the PrintQuality enum value of the same name.
            var imageMoireReduction = frame.RenderParams.ImageMoireReduction;
            switch (imageMoireReduction)
            {
                case ImageMoireReduction.NONE:
                    renderParams.ImageMoireReduction = PrintQuality.ImageMoireReduction.NONE;
                    break;
                case ImageMoireReduction.STANDARD:
                    renderParams.ImageMoireReduction = PrintQuality.ImageMoireReduction.STANDARD;
                    break;
                case ImageMoireReduction.ADVANCED_CONT_SCREEN_40LPI_OR_HIGHER:
                    renderParams.ImageMoireReduction = PrintQuality.ImageMoireReduction
                        .ADVANCED_CONT_SCREEN_40LPI_OR_HIGHER;
                    break;
                case ImageMoireReduction.ADVANCED_RAND_SCREEN_10LPI_OR_HIGHER:
                    renderParams.ImageMoireReduction = PrintQuality.ImageMoireReduction
                        .ADVANCED_RAND_SCREEN_10LPI_OR_HIGHER;
                    break;
                default:
                    Dus.Fatal("Unknown ImageMoireReduction type");
                    break;
            }
            
            renderParams.LowResFlatten = frame.RenderParams.LowResFlatten;
            renderParams.RasterizeRegionsHavingMultipleText = frame.RenderParams.RasterizeRegionsHavingMultipleText;
            
            // Resolution, ShadeResolution and Size each get their own new PairXY, copied from X
            // and Y.
            var resolution = new Dripi.PairXY();
            resolution.X = frame.RenderParams.Resolution.X;
            resolution.Y = frame.RenderParams.Resolution.Y;
            renderParams.Resolution = resolution;
            
            var shadeResolution = new Dripi.PairXY();
            shadeResolution.X = frame.RenderParams.ShadeResolution.X;
            shadeResolution.Y = frame.RenderParams.ShadeResolution.Y;
            renderParams.ShadeResolution = shadeResolution;
            
            var size = new Dripi.PairXY();
            size.X = frame.RenderParams.Size.X;
            size.Y = frame.RenderParams.Size.Y;
            renderParams.Size = size;

            renderParams.RenderLargeTextAsGraphics = frame.RenderParams.RenderLargeTextAsGraphics;
            renderParams.RenderThickLinesAsGraphics = frame.RenderParams.RenderThickLinesAsGraphics;  

            dframe.RenderParams = renderParams;

            // Brightness, contrast and the lossy flag are always copied. The halftone and transfer
            // curve paths are copied only when set.
            var compress = new Dripi.CompressParams();
            compress.Brightness = frame.CompressParams.Brightness;
            compress.Contrast = frame.CompressParams.Contrast;
            compress.Lossy = frame.CompressParams.Lossy;
            if (frame.CompressParams.__isset.HalftonePath == true)
            {
                compress.HalftonePath = frame.CompressParams.HalftonePath;   
            }
            if (frame.CompressParams.__isset.TransfercurvePath == true)
            {
                compress.TransfercurvePath = frame.CompressParams.TransfercurvePath;       
            }

            dframe.CompressParams = compress;
            
            // The Dripi objects are collected in the same order as the incoming list; an empty
            // list gives an empty Dripi list in the scheduled call.
            List<Dripi.PlacedObject> dobjects = new List<Dripi.PlacedObject>();
            foreach (PlacedObject ob in objects)
            {
                var dobject = new Dripi.PlacedObject();

                // Each optional part is tested on its own, so one object may have none, one or
                // several of PdfPage, InfoBar, Text and Path set.
                if (ob.__isset.PdfPage == true)
                {
                    var pdfPage = new Dripi.PdfPageParams();
                    pdfPage.DocumentId = ob.PdfPage.DocumentId;
                    pdfPage.PageNumber = ob.PdfPage.PageNumber;
                    pdfPage.PdfPath = ob.PdfPage.PdfPath;

                    // The page clip is rebuilt as a new Box from its Min and Max corners.
                    var boxMinPoint = new Dripi.PairXY();
                    var boxMaxPoint = new Dripi.PairXY();
                    boxMinPoint.X = ob.PdfPage.Clip.Min.X;
                    boxMinPoint.Y =  ob.PdfPage.Clip.Min.Y;
                    boxMaxPoint.X = ob.PdfPage.Clip.Max.X;
                    boxMaxPoint.Y = ob.PdfPage.Clip.Max.Y;

                    var box = new Dripi.Box();
                    box.Min = boxMinPoint;
                    box.Max = boxMaxPoint;
                    pdfPage.Clip = box;

                    // The trapping parameters are read from
                    // RenderParams.TrapRegion.TrappingParams. Numeric limits and flags are copied
                    // as they are, and the join style, end style and image placement enums are
                    // mapped case by case.
                    var trappingParams = new Dripi.TrappingParams();
                    trappingParams.TrapWidth = ob.PdfPage.RenderParams.TrapRegion.TrappingParams.TrapWidth;
                    trappingParams.BlackWidth = ob.PdfPage.RenderParams.TrapRegion.TrappingParams.BlackWidth;
                    trappingParams.SmallTextTrapWidthScaling = 
                        ob.PdfPage.RenderParams.TrapRegion.TrappingParams.SmallTextTrapWidthScaling;

                    // Bevel, Miter and Round map to the Dripi join styles of the same names; any
                    // other value goes to Dus.Fatal.
                    switch (ob.PdfPage.RenderParams.TrapRegion.TrappingParams.TrapJoinStyle)
                    {
                        case Ixvera.RR.ThriftInterface.Generated.TrapJoinStyle.Bevel:
                            trappingParams.TrapJoinStyle = Dripi.TrapJoinStyle.Bevel;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.TrapJoinStyle.Miter:
                            trappingParams.TrapJoinStyle = Dripi.TrapJoinStyle.Miter;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.TrapJoinStyle.Round:
                            trappingParams.TrapJoinStyle = Dripi.TrapJoinStyle.Round;
                            break;
                        default:
                            Dus.Fatal("Unknown TrapJoinStyle");
                            break;
                    }

                    // Only the TruncatedTriangle and Triangle end styles are mapped.
                    switch (ob.PdfPage.RenderParams.TrapRegion.TrappingParams.TrapEndStyle)
                    {
                        case Ixvera.RR.ThriftInterface.Generated.TrapEndStyle.TruncatedTriangle:
                            trappingParams.TrapEndStyle = Dripi.TrapEndStyle.TruncatedTriangle;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.TrapEndStyle.Triangle:
                            trappingParams.TrapEndStyle = Dripi.TrapEndStyle.Triangle;
                            break;
                        default:
                            Dus.Fatal("Unknown TrapEndStyle");
                            break;
                    }

                    trappingParams.StepLimit = ob.PdfPage.RenderParams.TrapRegion.TrappingParams.StepLimit;
                    trappingParams.SlidingTrapLimit =
                        ob.PdfPage.RenderParams.TrapRegion.TrappingParams.SlidingTrapLimit;
                    trappingParams.TrapColorScaling =
                        ob.PdfPage.RenderParams.TrapRegion.TrappingParams.TrapColorScaling;
                    trappingParams.SmallTextLimit = ob.PdfPage.RenderParams.TrapRegion.TrappingParams.SmallTextLimit;
                    trappingParams.ThinStrokeLimit = ob.PdfPage.RenderParams.TrapRegion.TrappingParams.ThinStrokeLimit;

                    // The four image trap placements map by name; any other value goes to
                    // Dus.Fatal.
                    switch (ob.PdfPage.RenderParams.TrapRegion.TrappingParams.ImageTrapPlacement)
                    {
                        case Ixvera.RR.ThriftInterface.Generated.TrapPlacement.Center:
                            trappingParams.ImageTrapPlacement = Dripi.TrapPlacement.Center;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.TrapPlacement.Right:
                            trappingParams.ImageTrapPlacement = Dripi.TrapPlacement.Right;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.TrapPlacement.Left:
                            trappingParams.ImageTrapPlacement = Dripi.TrapPlacement.Left;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.TrapPlacement.Spread:
                            trappingParams.ImageTrapPlacement = Dripi.TrapPlacement.Spread;
                            break;
                        default:
                            Dus.Fatal("Unknown TrapPlacment");
                            break;
                    }
                    
                    trappingParams.ImageToObjectTrapping =
                        ob.PdfPage.RenderParams.TrapRegion.TrappingParams.ImageToObjectTrapping;
                    trappingParams.ImageToImageTrapping =
                        ob.PdfPage.RenderParams.TrapRegion.TrappingParams.ImageToImageTrapping;
                    trappingParams.ImageMaskTrapping = ob.PdfPage.RenderParams.TrapRegion.TrappingParams.ImageMaskTrapping;

                    // The trap region combines the converted trapping parameters, the enable flag
                    // and the trap zone box, which is rebuilt from its two corners.
                    var trapBox = new Dripi.TrapRegion();
                    trapBox.TrappingParams = trappingParams;
                    trapBox.TrappingEnabled = ob.PdfPage.RenderParams.TrapRegion.TrappingEnabled;
                    var trapRegionBox = new Dripi.Box();
                    var trapMinPoint = new Dripi.PairXY();
                    var trapMaxPoint = new Dripi.PairXY();
                    trapMinPoint.X = ob.PdfPage.RenderParams.TrapRegion.Trapzone.Min.X;
                    trapMinPoint.Y = ob.PdfPage.RenderParams.TrapRegion.Trapzone.Min.Y;
                    trapMaxPoint.X = ob.PdfPage.RenderParams.TrapRegion.Trapzone.Max.X;
                    trapMaxPoint.Y = ob.PdfPage.RenderParams.TrapRegion.Trapzone.Max.Y;
                    trapRegionBox.Min = trapMinPoint;
                    trapRegionBox.Max = trapMaxPoint;
                    trapBox.Trapzone = trapRegionBox;

                    // The page render params combine the trap region, the stroke adjust mode and
                    // the minimum line width.
                    var pageRenderParams = new Dripi.PageRenderParams();
                    pageRenderParams.TrapregionParams = trapBox;

                    switch (ob.PdfPage.RenderParams.StrokeAdjust)
                    {
                        case Ixvera.RR.ThriftInterface.Generated.StrokeAdjust.OFF:
                            pageRenderParams.StrokeAdjust = Dripi.StrokeAdjust.OFF;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.StrokeAdjust.AA:
                            pageRenderParams.StrokeAdjust = Dripi.StrokeAdjust.AA;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.StrokeAdjust.ON:
                            pageRenderParams.StrokeAdjust = Dripi.StrokeAdjust.ON;
                            break;
                        default:
                            Dus.Fatal("Unknown StrokeAdjust");
                            break;
                    }
                    
                    pageRenderParams.MinLinewidth = ob.PdfPage.RenderParams.MinLinewidth;
                    pdfPage.RenderParams = pageRenderParams;

                    var pageColorParams = new PageColorParams();

                    // The CMYK input params are built from a color map, an intent, an overrule and
                    // a profile path; the RGB block below builds the same shape from
                    // ColorParams.Rgb.
                    var cmykParams = new Dripi.InputColorParams();
                    var cmykMap = new List<Dripi.ColorMapEntry>();
                    foreach (ColorMapEntry cme in ob.PdfPage.ColorParams.Cmyk.ColorMap)
                    {
                        var colorMapEntry = new Dripi.ColorMapEntry();
                        
                        // A map entry may carry a CMYK color, an RGB color, both or neither. Only
                        // the set ones are copied, while Name and Tolerance are always copied.
                        if (cme.__isset.CmykColor == true)
                        {
                            var cMykParam = new Dripi.Cmyk();
                            cMykParam.C = cme.CmykColor.C;
                            cMykParam.M = cme.CmykColor.M;
                            cMykParam.Y = cme.CmykColor.Y;
                            cMykParam.K = cme.CmykColor.K;
                            colorMapEntry.CmykColor = cMykParam;
                        }
                        colorMapEntry.Name = cme.Name;

                        if (cme.__isset.RgbColor == true)
                        {
                            var rgbCol = new Dripi.Rgb();
                            rgbCol.R = cme.RgbColor.R;
                            rgbCol.G = cme.RgbColor.G;
                            rgbCol.B = cme.RgbColor.B;
                            colorMapEntry.RgbColor = rgbCol;
                        }
                        
                        colorMapEntry.Tolerance = cme.Tolerance;
                        cmykMap.Add(colorMapEntry);
                    }
                    cmykParams.ColorMap = cmykMap;

                    switch (ob.PdfPage.ColorParams.Cmyk.Intent)
                    {
                        case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.PERCEPTUAL:
                            cmykParams.Intent = PrintQuality.RenderingIntent.PERCEPTUAL;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.RELATIVE_COLORIMETRIC:
                            cmykParams.Intent = PrintQuality.RenderingIntent.RELATIVE_COLORIMETRIC;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.SATURATION:
                            cmykParams.Intent = PrintQuality.RenderingIntent.SATURATION;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.ABSOLUTE_COLORIMETRIC:
                            cmykParams.Intent = PrintQuality.RenderingIntent.ABSOLUTE_COLORIMETRIC;
                            break;
                        default:
                            Dus.Fatal("Unknown Rendering Intent");
                            break;
                    }

                    // The three overrule values, PATH, DONT_USE and GRAPHICS_INTENT, map by name
                    // to the PrintQuality enum.
                    switch (ob.PdfPage.ColorParams.Cmyk.Overrule)
                    {
                        case Ixvera.RR.ThriftInterface.Generated.OverruleEmbeddedProfileIntent.PATH:
                            cmykParams.Overrule = PrintQuality.OverruleEmbeddedProfileIntent.PATH;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.OverruleEmbeddedProfileIntent.DONT_USE:
                            cmykParams.Overrule = PrintQuality.OverruleEmbeddedProfileIntent.DONT_USE;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.OverruleEmbeddedProfileIntent.GRAPHICS_INTENT:
                            cmykParams.Overrule = PrintQuality.OverruleEmbeddedProfileIntent.GRAPHICS_INTENT;
                            break;
                        default:
                            Dus.Fatal("Unknown Overrule embedded setting");
                            break;
                    }
                    cmykParams.ProfilePath = ob.PdfPage.ColorParams.Cmyk.ProfilePath; 
                    
                    pageColorParams.Cmyk = cmykParams;
                    pageColorParams.IgnoreBlendSpace = ob.PdfPage.ColorParams.IgnoreBlendSpace;
                    
                    // The black lineart flag, simulation and white text knockout are copied as
                    // they are; only the black text setting, ON, OFF or AUTO, goes through a
                    // switch.
                    var overPrintParams = new Dripi.OverprintParams();
                    overPrintParams.BlackLineartOverprint = ob.PdfPage.ColorParams.Overprint.BlackLineartOverprint;
                    switch (ob.PdfPage.ColorParams.Overprint.BlackTextOverprint)
                    {
                        case Ixvera.RR.ThriftInterface.Generated.BlackOverPrintValues.ON:
                            overPrintParams.BlackTextOverprint = Dripi.BlackOverPrintValues.ON;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.BlackOverPrintValues.OFF:
                            overPrintParams.BlackTextOverprint = Dripi.BlackOverPrintValues.OFF;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.BlackOverPrintValues.AUTO:
                            overPrintParams.BlackTextOverprint = Dripi.BlackOverPrintValues.AUTO;
                            break;
                        default:
                            Dus.Fatal("Unknown Black text overprint value");
                            break;
                    }
                    overPrintParams.OverprintSimulation = ob.PdfPage.ColorParams.Overprint.OverprintSimulation;
                    overPrintParams.WhiteTextKnockout = ob.PdfPage.ColorParams.Overprint.WhiteTextKnockout;
                    pageColorParams.Overprint = overPrintParams;

                    // Same conversion as the CMYK block, entry by entry, reading from
                    // ColorParams.Rgb instead.
                    var rgbParams = new Dripi.InputColorParams();
                    var rgbMap = new List<Dripi.ColorMapEntry>();
                    foreach (ColorMapEntry cme in ob.PdfPage.ColorParams.Rgb.ColorMap)
                    {
                        var colorMapEntry = new Dripi.ColorMapEntry();
                        if (cme.__isset.CmykColor == true)
                        {
                            var cMykParam = new Dripi.Cmyk();
                            cMykParam.C = cme.CmykColor.C;
                            cMykParam.M = cme.CmykColor.M;
                            cMykParam.Y = cme.CmykColor.Y;
                            cMykParam.K = cme.CmykColor.K;
                            colorMapEntry.CmykColor = cMykParam;
                        }
                        colorMapEntry.Name = cme.Name;

                        if (cme.__isset.RgbColor == true)
                        {
                            var rgbCol = new Dripi.Rgb();
                            rgbCol.R = cme.RgbColor.R;
                            rgbCol.G = cme.RgbColor.G;
                            rgbCol.B = cme.RgbColor.B;
                            colorMapEntry.RgbColor = rgbCol;
                        }
                        
                        colorMapEntry.Tolerance = cme.Tolerance;
                        rgbMap.Add(colorMapEntry);
                    }
                    rgbParams.ColorMap = rgbMap;

                    switch (ob.PdfPage.ColorParams.Rgb.Intent)
                    {
                        case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.PERCEPTUAL:
                            rgbParams.Intent = PrintQuality.RenderingIntent.PERCEPTUAL;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.RELATIVE_COLORIMETRIC:
                            rgbParams.Intent = PrintQuality.RenderingIntent.RELATIVE_COLORIMETRIC;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.SATURATION:
                            rgbParams.Intent = PrintQuality.RenderingIntent.SATURATION;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.RenderingIntent.ABSOLUTE_COLORIMETRIC:
                            rgbParams.Intent = PrintQuality.RenderingIntent.ABSOLUTE_COLORIMETRIC;
                            break;
                        default:
                            Dus.Fatal("Unknown Rendering Intent");
                            break;
                    }
                    
                    switch (ob.PdfPage.ColorParams.Rgb.Overrule)
                    {
                        case Ixvera.RR.ThriftInterface.Generated.OverruleEmbeddedProfileIntent.PATH:
                            rgbParams.Overrule = PrintQuality.OverruleEmbeddedProfileIntent.PATH;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.OverruleEmbeddedProfileIntent.DONT_USE:
                            rgbParams.Overrule = PrintQuality.OverruleEmbeddedProfileIntent.DONT_USE;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.OverruleEmbeddedProfileIntent.GRAPHICS_INTENT:
                            rgbParams.Overrule = PrintQuality.OverruleEmbeddedProfileIntent.GRAPHICS_INTENT;
                            break;
                        default:
                            Dus.Fatal("Unknown Overrule embedded setting");
                            break;
                    }
                    rgbParams.ProfilePath = ob.PdfPage.ColorParams.Rgb.ProfilePath;

                    pageColorParams.Rgb = rgbParams;

                    // Spot map entries copy Name and Spot unchanged, in list order.
                    var spotMap = new List<Dripi.SpotMapEntry>();
                    foreach (var entry in ob.PdfPage.ColorParams.SpotMap)
                    {
                        var spotMapEntry = new Dripi.SpotMapEntry();
                        spotMapEntry.Name = entry.Name;
                        spotMapEntry.Spot = entry.Spot;
                        
                        spotMap.Add(spotMapEntry);
                    }
                    
                    pageColorParams.SpotMap = spotMap;

                    // Each spot table entry gets its own copy of its tint list, so the Dripi
                    // entries share no lists with the Thrift structures.
                    var spotTable = new List<Dripi.SpotTableEntry>();
                    foreach (SpotTableEntry ste in ob.PdfPage.ColorParams.SpotTable)
                    { 
                        var spotTableEntry = new  Dripi.SpotTableEntry();
                        spotTableEntry.Spot = ste.Spot;
                        var tints = new List<int>();
                        foreach (int t in ste.Tint)
                        {
                            tints.Add(t);
                        }
                        spotTableEntry.Tint = tints;
                        spotTable.Add(spotTableEntry);
                    }
                    pageColorParams.SpotTable = spotTable;
                    
                    // The page output intent path is optional, like the frame's OutputIntentPath,
                    // and is copied only when set.
                    if (ob.PdfPage.ColorParams.__isset.OutputIntentPath == true)
                    {
                        pageColorParams.OutputIntentPath = ob.PdfPage.ColorParams.OutputIntentPath;  
                    }
                    
                    pdfPage.ColorParams = pageColorParams;

                    dobject.PdfPage = pdfPage;
                }

                // The info bar size and its field strings are copied into new Dripi objects; the
                // fields keep their order.
                if (ob.__isset.InfoBar == true)
                {
                    var infoBar = new Dripi.InfoBarParams();
                    var infoBarSize = new Dripi.PairXY();
                    infoBarSize.X = ob.InfoBar.Size.X;
                    infoBarSize.Y = ob.InfoBar.Size.Y;
                    infoBar.Size = infoBarSize;
                    var fields = new List<string>();
                    foreach (string s in ob.InfoBar.Fields)
                    {
                        fields.Add(s);
                    }

                    infoBar.Fields = fields;

                    dobject.InfoBar = infoBar;
                }

                // Text uses the IFace.Renderobjects types, whose box has MinX, MinY, MaxX and MaxY
                // fields instead of the PairXY corners used by Dripi.Box.
                if (ob.__isset.Text == true)
                {
                    var text = new IFace.Renderobjects.TextParams();

                    text.Text = ob.Text.Text;
                    var box = new IFace.Renderobjects.Box();
                    box.MinX = ob.Text.TextBox.MinX;
                    box.MinY = ob.Text.TextBox.MinY;
                    box.MaxX = ob.Text.TextBox.MaxX;
                    box.MaxY = ob.Text.TextBox.MaxY;
                    text.TextBox = box;

                    // The two alignment switches have no default case. A value outside the three
                    // listed ones is not copied and does not go to Dus.Fatal.
                    switch (ob.Text.VAlign)
                    {
                        case Ixvera.RR.ThriftInterface.Generated.VerticalAlignment.VA_TOP:
                            text.VerticalAlignment = IFace.Renderobjects.VerticalAlignment.VA_TOP;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.VerticalAlignment.VA_BOTTOM:
                            text.VerticalAlignment = IFace.Renderobjects.VerticalAlignment.VA_BOTTOM;
                            break;
                        case Ixvera.RR.ThriftInterface.Generated.VerticalAlignment.VA_MIDDLE:
                            text.VerticalAlignment = IFace.Renderobjects.VerticalAlignment.VA_MIDDLE;
                            break;
                    }

                    switch (ob.Text.HAlign)
                    {
                        case HorizontalAlignment.HA_LEFT:
                            text.HorizontalAlignment = IFace.Renderobjects.HorizontalAlignment.HA_LEFT;
                            break;
                        case HorizontalAlignment.HA_RIGHT:
                            text.HorizontalAlignment = IFace.Renderobjects.HorizontalAlignment.HA_RIGHT;
                            break;
                        case HorizontalAlignment.HA_CENTER:
                            text.HorizontalAlignment = IFace.Renderobjects.HorizontalAlignment.HA_CENTER;
                            break;
                    }

                    text.Font = ob.Text.FontName;
                    text.FontSize = ob.Text.FontSize;

                    dobject.Text = text;
                }

                if (ob.__isset.Path == true)
                {
                    var path = new Dripi.PathParams();

                    var min = new Dripi.PairXY();
                    min.X = ob.Path.ClipBox.Min.X;
                    min.Y = ob.Path.ClipBox.Min.Y;

                    var max = new Dripi.PairXY();
                    max.X = ob.Path.ClipBox.Max.X;
                    max.Y = ob.Path.ClipBox.Max.Y;

                    var clipBox = new Dripi.Box();
                    clipBox.Min = min;
                    clipBox.Max = max;

                    path.ClipBox = clipBox;

                    // Plot commands keep their order. X and Y are copied only when set, so a
                    // command without them keeps the Dripi defaults, while its Type is always
                    // mapped.
                    var pathCommands = new List<Dripi.PlotCommand>();
                    foreach (var command in ob.Path.Path)
                    {
                        var plotCommand = new Dripi.PlotCommand();
                        switch (command.Type)
                        {
                            case PlotType.Move:
                                plotCommand.Type = Dripi.PlotType.Move;
                                break;
                            case PlotType.Line:
                                plotCommand.Type = Dripi.PlotType.Line;
                                break;
                            case PlotType.Close:
                                plotCommand.Type = Dripi.PlotType.Close;
                                break;
                            default:
                                Dus.Fatal("Unknown PlotType");
                                break;
                        }
                        
                        if (command.__isset.X == true)
                        {
                            plotCommand.X = command.X;
                        }                        
                        if (command.__isset.Y == true)
                        {
                            plotCommand.Y = command.Y;
                        }
                        pathCommands.Add(plotCommand);
                    }

                    path.Path = pathCommands;

                    // StrokeWidth is copied together with the stroke color, and only when
                    // StrokeColor is set.
                    if (ob.Path.__isset.StrokeColor == true)
                    {
                        path.StrokeWidth = ob.Path.StrokeWidth;
                        var strokeCol = new Dripi.Cmyk();
                        strokeCol.C = ob.Path.StrokeColor.C;
                        strokeCol.M = ob.Path.StrokeColor.M;
                        strokeCol.Y = ob.Path.StrokeColor.Y;
                        strokeCol.K = ob.Path.StrokeColor.K;
                        path.StrokeColor = strokeCol;
                    }

                    // The fill color is copied only when set; a path may have a stroke, a fill,
                    // both or neither.
                    if (ob.Path.__isset.FillColor == true)
                    {
                        var fillCol = new Dripi.Cmyk();
                        fillCol.C = ob.Path.FillColor.C;
                        fillCol.M = ob.Path.FillColor.M;
                        fillCol.Y = ob.Path.FillColor.Y;
                        fillCol.K = ob.Path.FillColor.K;
                        path.FillColor = fillCol;
                    }

                    dobject.Path = path;
                }

                // The transformation matrix is copied for every object, whatever parts it carries.
                // A to D and Tx, Ty map one to one.
                var transformation = new Dripi.Transformation();
                transformation.A = ob.Ctm.A;
                transformation.B = ob.Ctm.B;
                transformation.C = ob.Ctm.C;
                transformation.D = ob.Ctm.D;
                transformation.Tx = ob.Ctm.Tx;
                transformation.Ty = ob.Ctm.Ty;

                dobject.Ctm = transformation;
                dobjects.Add(dobject);
            }

            // The built frame and object list are captured by the closure; the active object only
            // checks the stub and makes the call.
            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubDripi != null, "No IpcServerStubDripi subscribed");

                _mIpcServerStubDripi.CreateBitmapSurface(surfaceId, dframe, dobjects, sessionId);
            });
        }
        
        /// <summary>
        /// Closes the session's job through the Dripi stub on the active object, after any
        /// CreateBitmapSurface already queued for it.
        /// </summary>
        public async Task CloseJob(int seq, string sessionId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] sessionId:{sessionId}");
            
            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubDripi != null, "No IpcServerStubDripi subscribed");

                _mIpcServerStubDripi.CloseJob(sessionId);
            });
        }

        /// <summary>
        /// Release on the Dripi side, keyed by session, surface, bitmap and rip unit id.
        /// </summary>
        public async Task DripiReleaseBitmap(int seq, string sessionId, int surfaceId, int bitmapId, string ripUnitId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] sessionId:{sessionId} surfaceId:{surfaceId} bitmapId:{bitmapId} ripUnitId:{ripUnitId}");
            
            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubDripi != null, "No IpcServerStubDripi subscribed");

                _mIpcServerStubDripi.ReleaseBitmap(sessionId, surfaceId, bitmapId, ripUnitId);
            });
        }

        /// <summary>
        /// Unlike AbortCurrentProcessing, this goes to the Dripi stub and passes the job id as well
        /// as the session.
        /// </summary>
        public async Task AbortJob(int seq, string sessionId, int jobId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] sessionId:{sessionId} jobId:{jobId}");
            
            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubDripi != null, "No IpcServerStubDripi subscribed");

                _mIpcServerStubDripi.AbortJob(sessionId, jobId);
            });
        }

        /// <summary>
        /// Single-bitmap form; ClearBitmapsPersistency handles a list in one stub call.
        /// </summary>
        public async Task ClearBitmapPersistency(int seq, int bitmapId, string ripUnitId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] bitmapId:{bitmapId} ripUnitId:{ripUnitId}");
            
            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubBami != null, "No IpcServerStubBami subscribed");

                _mIpcServerStubBami.ClearBitmapPersistency(bitmapId, ripUnitId);
            });
        }

        /// <summary>
        /// Converts each id pair into a Bami BitmapIdData before scheduling, keeping the order. An
        /// empty list is forwarded as an empty list in a single stub call.
        /// </summary>
        public async Task ClearBitmapsPersistency(int seq, List<Ixvera.RR.ThriftInterface.Generated.BitmapIdData> ids, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}]");
            
            var idList = new List<IFace.Bami.BitmapIdData>();
            foreach (Ixvera.RR.ThriftInterface.Generated.BitmapIdData bmd in ids)
            {
                var bitmapIdData = new IFace.Bami.BitmapIdData();
                bitmapIdData.BitmapId = bmd.BitmapId;
                bitmapIdData.RipUnitId = bmd.RipUnitId;              
                idList.Add(bitmapIdData);
            }

            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubBami != null, "No IpcServerStubBami subscribed");

                _mIpcServerStubBami.ClearBitmapsPersistency(idList);
            });
        }

        /// <summary>
        /// Single-bitmap counterpart of SetBitmapsPersistency, forwarded unchanged to the Bami
        /// stub.
        /// </summary>
        public async Task SetBitmapPersistency(int seq, int bitmapId, string ripUnitId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] bitmapId:{bitmapId} ripUnitId:{ripUnitId}");

            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubBami != null, "No IpcServerStubBami subscribed");

                _mIpcServerStubBami.SetBitmapPersistency(bitmapId, ripUnitId);
            });
        }
        
        /// <summary>
        /// The list is converted the same way as in ClearBitmapsPersistency. The scheduled call
        /// forwards it to SetBitmapsPersistency on the Bami stub.
        /// </summary>
        public async Task SetBitmapsPersistency(int seq, List<Ixvera.RR.ThriftInterface.Generated.BitmapIdData> ids, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}]");
            
            // The closure captures this new list, not the Thrift one.
            var idList = new List<IFace.Bami.BitmapIdData>();
            foreach (Ixvera.RR.ThriftInterface.Generated.BitmapIdData bmd in ids) {
                var bitmapIdData = new IFace.Bami.BitmapIdData();
                bitmapIdData.BitmapId = bmd.BitmapId;
                bitmapIdData.RipUnitId = bmd.RipUnitId;
                idList.Add(bitmapIdData);
            }

            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubBami != null, "No IpcServerStubBami subscribed");

                _mIpcServerStubBami.SetBitmapsPersistency(idList);
            });
        }

        /// <summary>
        /// Because it returns a value, this handler does not just queue the work. It reads the
        /// Result of what Schedule returns for the lambda and hands the stub's BitmapInfo back as
        /// the reply to the master.
        /// </summary>
        public async Task<Ixvera.RR.ThriftInterface.Generated.BitmapInfo> AttachBitmap(int seq, int bitmapId, string ripUnitId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] bitmapId:{bitmapId} ripUnitId:{ripUnitId}");
            
            return activeListener.Schedule(() =>
            {
                // This second trace runs on the active object, so its place in the log shows when
                // the queued work actually ran.
                Dus.Trace2($"{ripUnitId}/{bitmapId}");
                
                Dus.Assert(_mIpcServerStubBami != null, "No IpcServerStubBami subscribed");
               
                return _mIpcServerStubBami.AttachBitmap(bitmapId, ripUnitId);
            }).Result;
        }

        /// <summary>
        /// Same pattern as AttachBitmap: the open mode is passed to the Bami stub unchanged, and
        /// the stub's FileInfo comes back through Result as the reply.
        /// </summary>
        public async Task<Ixvera.RR.ThriftInterface.Generated.FileInfo> OpenBitmap(int seq, int bitmapId, string ripUnitId, Ixvera.RR.ThriftInterface.Generated.openMode openMode, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] bitmapId:{bitmapId} ripUnitId:{ripUnitId}");
            
            return activeListener.Schedule(() =>
            {
                Dus.Trace2($"{ripUnitId}/{bitmapId}");
                
                Dus.Assert(_mIpcServerStubBami != null, "No IpcServerStubBami subscribed");
                
                return _mIpcServerStubBami.OpenBitmap(bitmapId, ripUnitId, openMode);
            }).Result;
        }

        /// <summary>
        /// Fire-and-forget, unlike AttachBitmap and OpenBitmap; the reply does not wait for the
        /// stub.
        /// </summary>
        public async Task CloseBitmap(int seq, int bitmapId, string ripUnitId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] bitmapId:{bitmapId} ripUnitId:{ripUnitId}");
            
            activeListener.Schedule(() =>
            {
                Dus.Trace2($"{ripUnitId}/{bitmapId}");
                
                Dus.Assert(_mIpcServerStubBami != null, "No IpcServerStubBami subscribed");
                
                _mIpcServerStubBami.CloseBitmap(bitmapId, ripUnitId);
            });
        }

        /// <summary>
        /// Release on the Bami side, keyed only by bitmap id and rip unit id, with no session.
        /// </summary>
        public async Task ReleaseBitmap(int seq, int bitmapId, string ripUnitId, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}] bitmapId:{bitmapId} ripUnitId:{ripUnitId}");
            
            activeListener.Schedule(() =>
            {
                Dus.Trace2($"{ripUnitId}/{bitmapId}");
                
                Dus.Assert(_mIpcServerStubBami != null, "No IpcServerStubBami subscribed");
                
                _mIpcServerStubBami.ReleaseBitmap(bitmapId, ripUnitId);
            });
        }
        
        /// <summary>
        /// Builds the Rsi configuration before scheduling; nbOfPass goes to NbOfPasses unchanged.
        /// </summary>
        public async Task SetEShredConfiguration(int seq, bool enabled, int nbOfPass, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}]");

            var config = new IFace.Rsi.Configuration();
            config.Enabled = enabled;
            config.NbOfPasses = nbOfPass;
            activeListener.Schedule(() =>
            {
                Dus.Assert(_mIpcServerStubRsi != null, "No IpcServerStubRsi subscribed");
                
                _mIpcServerStubRsi.SetEShredConfiguration(config);
            });
        }
        
        /// <summary>
        /// The handler is asserted on the active object, so a wipe that arrives before
        /// SetSecureWipeHandler trips the assert there.
        /// </summary>
        public async Task InitiateSecureWipe(int seq, CancellationToken cancellationToken = default)
        {
            Dus.Trace2($"thrift:[{seq:0000}]");
            
            activeListener.Schedule(() =>
            {
                Dus.Assert(mSecureWipeHandler != null, 
                               "No mSecureWipeHandler created!");
                mSecureWipeHandler.InitiateSecureWipe();
            });
        }

        /// <summary>
        /// Replaces all four stubs at once, on the caller's thread rather than through the active
        /// object. Nulls are accepted here and are caught only by the asserts when a command needs
        /// that stub.
        /// </summary>
        internal void SetIPCServers(IpcServerStubTbsi ipcServerStubTbsi, IpcServerStubDripi ipcServerStubDripi,
            IpcServerStubBami ipcServerStubBami, IpcServerStubRsi ipcServerStubRsi)
        {
            _mIpcServerStubTbsi = ipcServerStubTbsi;
            _mIpcServerStubDripi = ipcServerStubDripi;
            _mIpcServerStubBami = ipcServerStubBami;
            _mIpcServerStubRsi = ipcServerStubRsi;
        }

        /// <summary>
        /// Must be called before EnterPri2Connect can confirm, because the confirm path and
        /// Shutdown use the watchdog without a null check.
        /// </summary>
        internal void SetWatchdog(Watchdog watchdog)
        {
            _mWatchdog = watchdog;
        }

        /// <summary>
        /// Marks the receiver as started and replays a shutdown that arrived earlier.
        /// </summary>
        internal void Started()
        {
            _mStarted = true;
            if (_mReceivedShutdown)
            {
                // The first argument only appears in Shutdown's trace line. _mStarted is already
                // true, so after a timely connect the scheduled work carries out the stored mode.
                Shutdown(666, _mShutdownMode);
            }
        }
    }
}
