/*
 * Sends this client's notifications to the RR server over a Thrift binary-protocol socket and
 * keeps a watchdog ping running between calls. OnRegister stores the watchdog and COS session,
 * blocks in OpenConnection until a socket opens, and then passes the receiver to
 * StartListenerThread. Each public call converts its arguments on the caller's thread, then queues
 * a blocking remote call on activeSender through InvokeRemote. InvokeRemote gives each call a
 * sequence number and pauses the watchdog while the call runs. HandleSendFailed reports every
 * failed call as fatal. Many calls also send _mServerSessionId, which HandshakeWithRRServer sets.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Ixvera.Proglibs.AO;
using Ixvera.IFace.Bami;
using Ixvera.IFace.Cosi;
using Ixvera.RR.ThriftInterface.Generated;
using tcp = Thrift.Transport;
using tProto = Thrift.Protocol;
using tServer = Thrift.Server;
using DUS = Ixvera.Proglibs.Dus.Dus;

namespace Ixvera.RR.Client
{   
    using BitmapIdData = Ixvera.RR.ThriftInterface.Generated.BitmapIdData;
    using ResourceUpdate = Ixvera.RR.ThriftInterface.Generated.ResourceUpdate;

    public partial class Sender
    {
        /// <summary>
        /// Transport, protocol and client are rebuilt together on every connect attempt in
        /// OpenConnection, so all three always refer to the same socket.
        /// </summary>
        private tcp.TTransport _mTTransport;
        private tProto.TProtocol _mTProtocol;
        private ServerService.Client serverSession;
        /// <summary>
        /// HandshakeWithRRServer sets this from the rip unit identifier. Any method that reads it
        /// before then gets null.
        /// </summary>
        private string _mServerSessionId;

        private tServer.TServer _mThriftListener;
        private readonly IActiveObject activeSender;
        private readonly Settings _mSettings;
        private IServerSession _mCosServerSession;
        private Watchdog _mWatchdog;
        /// <summary>
        /// SetSecuritySettingsConsumer must set this before RequestSecuritySettingsFromMaster or
        /// Pri2ConnectCompleted runs, because both read its public key while building their
        /// request.
        /// </summary>
        private SecuritySettingsConsumer mSecuritySettingsConsumer;
        /// <summary>
        /// Starts at 0. It is read and advanced only inside scheduled work, and only after a call
        /// succeeds, so a failed call's number is reused by the next call.
        /// </summary>
        private int seqId;

        public Sender(IActiveObject activeSender, Settings settings)
        {
            _mSettings = settings;
            this.activeSender = activeSender;
        }

        /// <summary>
        /// Wraps a remote call so it runs later on activeSender, not on the caller's thread. The
        /// action receives the current seqId, which it passes as the first Thrift argument. logMsg
        /// names the call in the trace lines and in any failure report.
        /// </summary>
        private void InvokeRemote(Action<int> action, string logMsg)
        {
            activeSender.Schedule(() =>
            {
                try
                {
                    // Pausing the timer stops the watchdog from queuing pings while this blocking
                    // call is in progress.
                    _mWatchdog.Stop();
                    // The 0000 format pads the number to four digits: 7 is logged as 0007, and
                    // 12345 keeps all five digits.
                    DUS.Trace2($"thrift:[{seqId:0000}] call {logMsg}");
                    action(seqId);
                    DUS.Trace2($"thrift:[{seqId:0000}] done");
                    // These two steps run only if the action returns. After an exception, seqId
                    // stays the same and the watchdog stays stopped until a later call succeeds.
                    seqId++;
                    _mWatchdog.Start();
                }
                catch (Exception e)
                {
                    HandleSendFailed(e, logMsg);
                }
            });
        }


        /// <summary>
        /// The watchdog and COS session must be stored first, because InvokeRemote and
        /// HandleSendFailed use them. OpenConnection does not return until a socket is open, so the
        /// listener starts only after the connection exists.
        /// </summary>
        public void OnRegister(Receiver receiver, IServerSession cosServerSession, Watchdog watchdog)
        {
            _mWatchdog = watchdog;
            _mCosServerSession = cosServerSession;
            OpenConnection();
            StartListenerThread(receiver);
        }

        /// <summary>
        /// Retries with no attempt limit. Only socket and Thrift transport exceptions are caught.
        /// Any other exception leaves the loop and propagates out of OnRegister.
        /// </summary>
        private void OpenConnection()
        {
            bool connectionEstablished = false;
            while (!connectionEstablished)
            {
                try
                {
                    // New objects are created on each attempt, so an attempt made after
                    // ReloadCosSettings uses the refreshed ServerIP.
                    _mTTransport = new tcp.Client.TSocketTransport(_mSettings.ServerIP, _mSettings.ServerPort, false, new Thrift.TConfiguration());
                    _mTProtocol = new tProto.TBinaryProtocol(_mTTransport);
                    serverSession = new ServerService.Client(_mTProtocol);
                    // Waits synchronously for the async open, so the calling thread is blocked for
                    // the whole retry loop.
                    _mTTransport.OpenAsync(CancellationToken.None).GetAwaiter().GetResult();
                    connectionEstablished = true;
                }
                catch (System.Net.Sockets.SocketException se)
                {
                    DUS.Trace2("No connection could be made with the RRServer " + se.Message + " sleeping " + _mSettings.WaitTimeMs + " ms");
                    Thread.Sleep(_mSettings.WaitTimeMs);
                }
                catch (tcp.TTransportException tte)
                {
                    DUS.Trace2("No connection could be made with the RRServer " + tte.Message + " sleeping " + _mSettings.WaitTimeMs + " ms and request IPs from COS again");

                    // Re-reads only the COS values, including ServerIP. ServerPort comes from
                    // persisted settings and stays the same on the next attempt.
                    _mSettings.ReloadCosSettings();
                    Thread.Sleep(_mSettings.WaitTimeMs);
                }
            }
            DUS.Trace2("Connected to RRServer");

        }

        /// <summary>
        /// Chooses the fatal-report category from the cui link state. If that link is up, the
        /// failure goes under cui; otherwise it goes under pci, for example when the command
        /// network cable is unplugged.
        /// </summary>
        private void HandleSendFailed(Exception e, string logMsg)
        {
            if (_mCosServerSession.IsLinkstatusUp(NetworkUsage.cui))
            {
                DUS.Fatal(logMsg + " failed: " + e.Message, DUS.SDSCat.cui);
            }
            else
            {
                DUS.Fatal(logMsg + " failed: " + e.Message, DUS.SDSCat.pci);
            }
        }

        /// <summary>
        /// Called by the watchdog timer. It bypasses InvokeRemote, so a ping uses no sequence
        /// number and neither stops nor restarts the watchdog.
        /// </summary>
        public void Ping()
        {
            DUS.Trace3("");
            activeSender.Schedule(() =>
            {
                DUS.Assert(serverSession != null, "No ServerSession");

                try
                {
                    // The argument is a fixed value. Only a failure of the call matters here.
                    serverSession.Ping(666).GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    HandleSendFailed(e, "PING");
                }
            });
        }

        public void HandshakeWithRRServer(SoftwareVersion version)
        {
            // Assigned at once on the caller's thread, not inside the queued work. Requests that
            // later methods build on the same thread therefore already contain the id.
            _mServerSessionId = _mSettings.LocalRipUnitIdentifier;
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.SetupRRNetworkConnection(seq, _mServerSessionId, _mSettings.LocalCmdIP, version).GetAwaiter().GetResult();
            }, "HandshakeWithRRServer");
        }
        /// <summary>
        /// SetSecuritySettingsConsumer must have been called before this. The public key is taken
        /// now, when the request is built, not when the call runs.
        /// </summary>
        public void RequestSecuritySettingsFromMaster()
        {
            DUS.Trace2("");
            // The session id is also copied at this point, so HandshakeWithRRServer must have been
            // called first or the request carries a null id.
            ClientInformation info = new ClientInformation()
            {
                BmmRipUnitId = _mServerSessionId,
                DataPathAddress = _mSettings.LocalDataIP,
                Ip = _mSettings.LocalCmdIP,
                PublicKey = mSecuritySettingsConsumer.ClientPublicKey
            };

            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.RequestSecuritySettings(seq, info).GetAwaiter().GetResult();
            }, "RequestSecuritySettingsFromMaster");
        }

        internal void SetSecuritySettingsConsumer(SecuritySettingsConsumer securitySettingsConsumer)
        {
            DUS.Assert(securitySettingsConsumer != null, "Securitysettingsconsumer is not initialized");
            mSecuritySettingsConsumer = securitySettingsConsumer;
        }

        public void Pri2ConnectCompleted(string ripUnitId)
        {
            DUS.Trace2("");
            // The id being reported must match the one set by the handshake. The request uses
            // ripUnitId, which the assert has just checked against _mServerSessionId.
            DUS.Assert(_mServerSessionId == ripUnitId, "RR and BMM Rip Unit identification must be equal to enable service tracking (use customer network MAC address)");
            ClientInformation info = new ClientInformation()
            {
                BmmRipUnitId = ripUnitId,
                DataPathAddress = _mSettings.LocalDataIP,
                Ip = _mSettings.LocalCmdIP,
                PublicKey = mSecuritySettingsConsumer.ClientPublicKey
            };

            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                // The ClientInformation was captured before scheduling, so settings that change
                // between queuing and running do not affect this message.
                serverSession.Pri2ConnectCompleted(seq, info).GetAwaiter().GetResult();
            }, "Pri2ConnectCompleted");
        }

        public void EnterPri2ConnectFailed(HandicapReason reason)
        {
            DUS.Trace2("");
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.EnterPri2ConnectFailed(seq, _mServerSessionId, reason).GetAwaiter().GetResult();
            }, "EnterPri2ConnectFailed");
        }

        internal void Pri2StopCompleted()
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.Pri2StopCompleted(seq, _mServerSessionId).GetAwaiter().GetResult();
            }, "Pri2StopCompleted");
            // Ends the watchdog after the stop message, and after InvokeRemote has started it again.
            activeSender.Schedule(() => _mWatchdog.End());
        }

        /// <summary>
        /// Sends ripUnitId as given, not _mServerSessionId. An empty update list still sends a
        /// message that contains an empty list.
        /// </summary>
        internal void NotifyResourceUpdates(string ripUnitId, List<Ixvera.IFace.Cosi.ResourceUpdate> update)
        {
            // Copying into the generated type before scheduling means later changes to the
            // caller's list do not change what is sent.
            List<ResourceUpdate> updateList = new List<ResourceUpdate>();
            foreach (Ixvera.IFace.Cosi.ResourceUpdate ru in update)
            {
                ResourceUpdate info = new ResourceUpdate();
                // Maps the nine COS resource names one-to-one onto the Thrift enum. Any other name
                // is reported as fatal.
                switch (ru.ResourceName)
                {
                    case Resource.RS_DEACTIVATION_TOKEN:
                        info.ResourceName = resource.RS_DEACTIVATION_TOKEN;
                        break;
                    case Resource.RS_POSTSCRIPT_FONTS:
                        info.ResourceName = resource.RS_POSTSCRIPT_FONTS;
                        break;
                    case Resource.RS_PRINT_SETTINGS:
                        info.ResourceName = resource.RS_PRINT_SETTINGS;
                        break;
                    case Resource.RS_QUARANTINED:
                        info.ResourceName = resource.RS_QUARANTINED;
                        break;
                    case Resource.RS_RESOURCES_INFO:
                        info.ResourceName = resource.RS_RESOURCES_INFO;
                        break;
                    case Resource.RS_SECURITY_SETTINGS:
                        info.ResourceName = resource.RS_SECURITY_SETTINGS;
                        break;
                    case Resource.RS_SOFTWARE:
                        info.ResourceName = resource.RS_SOFTWARE;
                        break;
                    case Resource.RS_SYSTEM_CONFIGURATION:
                        info.ResourceName = resource.RS_SYSTEM_CONFIGURATION;
                        break;
                    case Resource.RS_TEST_CERTIFIED_SETTINGS:
                        info.ResourceName = resource.RS_TEST_CERTIFIED_SETTINGS;
                        break;
                    default:
                        DUS.Fatal("Non supported resource");
                        break;
                }
                // Maps the four statuses the same way. An unknown status is also fatal.
                switch (ru.Status)
                {
                    case ResourceStatus.RS_INSTALL:
                        info.Status = resourceStatus.RS_INSTALL;
                        break;
                    case ResourceStatus.RS_PREPARE:
                        info.Status = resourceStatus.RS_PREPARE;
                        break;
                    case ResourceStatus.RS_STABLE:
                        info.Status = resourceStatus.RS_STABLE;
                        break;
                    case ResourceStatus.RS_UNSTABLE:
                        info.Status = resourceStatus.RS_UNSTABLE;
                        break;
                    default:
                        DUS.Fatal("Non supported resource status");
                        break;
                }
                updateList.Add(info);
            }
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.NotifyResourceUpdates(seq, ripUnitId, updateList).GetAwaiter().GetResult();
            }, "NotifyResourceUpdates");

        }

        /// <summary>
        /// Both ids and the session id are passed through unchanged. _mServerSessionId is not used
        /// here.
        /// </summary>
        public void BitmapCompleted(int frameId, int bitmapId, string ripUnitId, bool blackOnly, string sessionId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.BitmapCompleted(seq, frameId, bitmapId, ripUnitId, blackOnly, sessionId).GetAwaiter().GetResult();
            }, "BitmapCompleted");
        }

        /// <summary>
        /// Sends the handshake session id together with the caller's sessionId and client name.
        /// </summary>
        public void TBRegisterBitmapClient(string sessionId, string clientName)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.TBRegisterBitmapClient(seq, _mServerSessionId, sessionId, clientName).GetAwaiter().GetResult();
            }, "TBRegisterBitmapClient");
        }

        public void TBRegisterConfigClient(string sessionId, string clientName)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.TBRegisterConfigClient(seq, _mServerSessionId, sessionId, clientName).GetAwaiter().GetResult();
            }, "TBRegisterConfigClient");
        }

        public void BlackpointCompensationSet(string sessionId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.BlackpointCompensationSet(seq, sessionId).GetAwaiter().GetResult();
            }, "BlackpointCompensationSet");
        }

        public void CurrentProcessingAborted(string sessionId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.CurrentProcessingAborted(seq, sessionId).GetAwaiter().GetResult();
            }, "CurrentProcessingAborted");
        }

        public void TbmStarted(string sessionId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.TbmStarted(seq, sessionId).GetAwaiter().GetResult();
            }, "TbmStarted");
        }

        public void TbmStopped(string sessionId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.TbmStopped(seq, sessionId).GetAwaiter().GetResult();
            }, "TbmStopped");
        }

        public void GetConfigInfo(string sessionId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.GetConfigInfo(seq, sessionId).GetAwaiter().GetResult();
            }, "GetConfigInfo");
        }

        public void DRIPIRegisterClient(string sessionId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.DRIPIRegisterClient(seq, _mServerSessionId, sessionId).GetAwaiter().GetResult();
            }, "DRIPIRegisterClient");
        }

        /// <summary>
        /// Unlike the list conversions, the color conversion here runs inside the queued work, not
        /// on the caller's thread.
        /// </summary>
        public void BitmapSurfaceCompleted(string ipAddress, int bitmapId, int jobId, int surfaceId, Ixvera.IFace.Renderobjects.BitmapColorType colorType, string sessionId)
        {
            InvokeRemote((int seq) =>
            {
                // Starts as INVALID, so any color other than GRAY or RGB is sent as
                // BITMAP_COLOR_INVALID rather than raising an error.
                var ct = BitmapColorType.BITMAP_COLOR_INVALID;
                switch (colorType)
                {
                    case Ixvera.IFace.Renderobjects.BitmapColorType.GRAY:
                        ct = BitmapColorType.BITMAP_COLOR_GRAY;
                        break;
                    case Ixvera.IFace.Renderobjects.BitmapColorType.RGB:
                        ct = BitmapColorType.BITMAP_COLOR_RGB;
                        break;
                }
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.BitmapSurfaceCompleted(seq, ipAddress, bitmapId, jobId, surfaceId, ct, sessionId).GetAwaiter().GetResult();
            }, "BitmapSurfaceCompleted");
        }
        public void JobCompleted(int jobId, string sessionId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.JobCompleted(seq, jobId, sessionId).GetAwaiter().GetResult();
            }, "JobCompleted");
        }

        public void JobAborted(int jobId, string errorMessage, string sessionId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.JobAborted(seq, jobId, errorMessage, sessionId).GetAwaiter().GetResult();
            }, "JobAborted");
        }

        public void JobStarted(int jobId, string sessionId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.JobStarted(seq, jobId, sessionId).GetAwaiter().GetResult();
            }, "JobStarted");
        }

        /// <summary>
        /// The argument order puts ripUnitId before the handshake session id, which is the reverse
        /// of BitmapCreated and BitmapDeleted.
        /// </summary>
        internal void BAMIRegisterClient(string ripUnitId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.BAMIRegisterClient(seq, ripUnitId, _mServerSessionId).GetAwaiter().GetResult();
            }, "BAMIRegisterClient");
        }

        internal void BitmapCreated(int bitmapId, string ripUnitId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.BitmapCreated(seq, _mServerSessionId, bitmapId, ripUnitId).GetAwaiter().GetResult();
            }, "BitmapCreated");
        }

        /// <summary>
        /// Each id is copied field by field into the Thrift type before scheduling. A null list
        /// throws a NullReferenceException in the foreach on the caller's thread, before anything
        /// is queued.
        /// </summary>
        internal void BitmapsDeleted(List<Ixvera.IFace.Bami.BitmapIdData> ids)
        {
            List<BitmapIdData> idList = new List<BitmapIdData>();
            foreach (Ixvera.IFace.Bami.BitmapIdData id in ids)
            {
                BitmapIdData data = new BitmapIdData()
                {
                    BitmapId = id.BitmapId,
                    RipUnitId = id.RipUnitId
                };
                idList.Add(data);
            }
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.BitmapsDeleted(seq, _mServerSessionId, idList).GetAwaiter().GetResult();
            }, "BitmapsDeleted");


        }

        internal void BitmapDeleted(int bitmapId, string ripUnitId)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.BitmapDeleted(seq, _mServerSessionId, bitmapId, ripUnitId).GetAwaiter().GetResult();
            }, "BitmapDeleted");
        }

        /// <summary>
        /// Copies the ids the same way as BitmapsDeleted. allBitmapsRecovered is passed through
        /// unchanged.
        /// </summary>
        internal void BitmapsRecovered(List<Ixvera.IFace.Bami.BitmapIdData> ids, bool allBitmapsRecovered)
        {
            List<BitmapIdData> idList = new List<BitmapIdData>();
            foreach (Ixvera.IFace.Bami.BitmapIdData id in ids)
            {
                BitmapIdData data = new BitmapIdData()
                {
                    BitmapId = id.BitmapId,
                    RipUnitId = id.RipUnitId
                };
                idList.Add(data);
            }
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.BitmapsRecovered(seq, _mServerSessionId, idList, allBitmapsRecovered).GetAwaiter().GetResult();
            }, "BitmapsRecovered");


        }

        internal void RSIRegisterClient()
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.RSIRegisterClient(seq, _mServerSessionId).GetAwaiter().GetResult();
            }, "RSIRegisterClient");
        }

        /// <summary>
        /// The WipeResult is passed to the Thrift client exactly as received.
        /// </summary>
        internal void SecureWipeDone(WipeResult result)
        {
            InvokeRemote((int seq) =>
            {
                DUS.Assert(serverSession != null, "Cannot call actions in the Server if the connection is closed");
                serverSession.SecureWipeDone(seq, _mServerSessionId, result).GetAwaiter().GetResult();
            }, "SecureWipeDone");
        }
    }

}
