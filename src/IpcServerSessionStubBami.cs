/*
 * Session stubs that sit between a local client object and the sender of an owning server stub,
 * with one class for each interface: Bami, Dripi, Rsi and two for Tbsi. Each stub holds two active
 * objects. Calls into the local client are queued on activeSender, while events passed back to the
 * server stub's Sender, and the unregister hand-off, are queued on activeListener. Most methods
 * queue work through a private RunScheduled helper, which writes a trace line and returns without
 * waiting; only AttachToRemoteBitmap and OpenRemoteBitmap block the caller on a task result.
 * UnregisterClient returns the session to its server stub, and every stub except Bami also clears
 * client, so that later sender-queue actions do nothing.
 */
using System;

using System.Collections.Generic;
using System.Threading.Tasks;

using Ixvera.IFace.Bami;
using Ixvera.IFace.Bmmi;
using Ixvera.Proglibs.AO;
using Ixvera.Proglibs.Dus;

using Ixvera.IFace.Dripi;
using Ixvera.IFace.Renderobjects;
using Ixvera.IFace.Rsi;
using Ixvera.IFace.Tbsi;

namespace Ixvera.RR.Client
{

	/// <summary>
	/// Bitmap lifecycle events go to the server stub's Sender on the listener queue, while
	/// persistency changes and bitmap attach, open, close and release go to the client on the
	/// sender queue.
	/// </summary>
	public class IpcServerSessionStubBami : IBamiSession
	{
		/// <summary>
		/// Runs every call into client; the two blocking methods wait on the tasks it returns.
		/// </summary>
		private IActiveObject activeSender;
		/// <summary>
		/// Runs the outgoing bitmap notifications and the unregister hand-off.
		/// </summary>
		private IActiveObject activeListener;

		private IpcServerStubBami _mIpcServerStubBami;
		private IBamiClient client;

		/// <summary>
		/// Only client is asserted non-null; the active objects and the server stub are stored as
		/// given and are first used when a method queues work.
		/// </summary>
		public IpcServerSessionStubBami(IActiveObject activeSender, IActiveObject activeListener, IBamiClient client, IpcServerStubBami ipcServerStubBami)
		{
			Dus.Assert(client != null, "Client cannot be null");
			Dus.Trace2("IpcServerSessionStubBami: creating a new instance");

			_mIpcServerStubBami = ipcServerStubBami;
			this.client = client;
			this.activeSender = activeSender;
			this.activeListener = activeListener;
		}

		private delegate void ScheduledFunction();

		/// <summary>
		/// The trace is written when the action actually runs, not when it is queued. Whatever
		/// Schedule returns is discarded, so the caller does not wait for the action.
		/// </summary>
		private static void RunScheduled(IActiveObject ao, string description, ScheduledFunction scheduledFunction)
		{
			ao.Schedule(() =>
			                  	{
			                  		Dus.Trace2(string.Format("Action {0}", description));
			                  		scheduledFunction();
			                  	});
		}

		public void BitmapCreated(int bitmapId, string ripUnitId)
		{
			// Sender is read from the server stub inside the action, when it runs on the listener
			// queue, not at the time of the call.
			RunScheduled(activeListener, "BitmapCreated", () =>
			                                              	{
			                                              		_mIpcServerStubBami.Sender.BitmapCreated(bitmapId,
			                                              		                                         ripUnitId);
			                                              	});
		}

		public string GetRemoteFilePath(string ripUnitId)
		{
			// Asking a remote session for a file path is treated as fatal misuse; the empty string
			// only gives the method a value to return in case Fatal returns.
			Dus.Fatal("GetRemoteFilePath should not be called towards a remote BMM instance!");
			return String.Empty;
		}

		public void BitmapDeleted(int bitmapId, string ripUnitId)
		{
			RunScheduled(activeListener, "BitmapDeleted", () =>
			                                              	{
			                                              		_mIpcServerStubBami.Sender.BitmapDeleted(bitmapId,
			                                              		                                         ripUnitId);
			                                              	});
		}


		public void BitmapsDeleted(List<BitmapIdData> ids)
		{
		    // The whole list is handed on in a single Sender call rather than one call per bitmap.
		    RunScheduled(activeListener, "BitmapsDeleted", () =>
		    {
		        _mIpcServerStubBami.Sender.BitmapsDeleted(ids);
		    });
		}

        public void BitmapsRecovered(List<BitmapIdData> ids, bool allBitmapsRecovered)
        {
            RunScheduled(activeListener, "BitmapsRecovered", () =>
            {
                _mIpcServerStubBami.Sender.BitmapsRecovered(ids, allBitmapsRecovered);
            });
        }

		public void UnregisterClient()
		{
			// Schedule is called directly, so no trace line is written. Unlike the other stubs,
			// client stays set here, so client calls queued on the sender after this still reach
			// it.
			activeListener.Schedule(() =>
			                              	{
			                              		_mIpcServerStubBami.UnregisterClient();
			                              	});
		}

		internal void ClearBitmapPersistency(int bitmapId, string ripUnitId)
		{
			// Persistency changes are aimed at the client, so they go on the sender queue, and the
			// method returns before the client has acted.
			RunScheduled(activeSender, "ClearBitmapPersistency IpcServerSessionStubBami", () =>
			                                                                              	{
			                                                                              		client.
			                                                                              			ClearBitmapPersistency(
			                                                                              				bitmapId,
			                                                                              				ripUnitId);
			                                                                              	});
		}

        internal void ClearBitmapsPersistency(List<BitmapIdData> ids)
        {
            RunScheduled(activeSender, "ClearBitmapsPersistency IpcServerSessionStubBami", () =>
                {
                    client.ClearBitmapsPersistency(ids);
                });
        }

		internal void SetBitmapPersistency(int bitmapId, string ripUnitId)
		{
			RunScheduled(activeSender, "SetBitmapPersistency IpcServerSessionStubBami", () =>
			                                                                            	{
			                                                                            		client.
			                                                                            			SetBitmapPersistency(bitmapId,
			                                                                            			                     ripUnitId);
			                                                                            	});
		}

		internal void SetBitmapsPersistency(List<BitmapIdData> ids)
		{
			RunScheduled(activeSender, "SetBitmapsPersistency IpcServerSessionStubBami", () =>
			                                                                            	{
			                                                                            		client.SetBitmapsPersistency(ids);
			                                                                            	});
		}

		private Task<BitmapInfo> RunScheduledAttachToRemoteBitmap(int bitmapId, string ripUnitId)
		{
		    // Uses the Schedule overload that returns a Task carrying the client's BitmapInfo; the
		    // trace is written when the action starts on the sender queue.
		    return activeSender.Schedule(() =>
			                             	{
			                             		Dus.Trace2("AttachToRemoteBitmap IpcServerSessionStubBami");
			                                    return client.AttachBitmap(bitmapId, ripUnitId);
			                            });
		}

		public BitmapInfo AttachToRemoteBitmap(int bitmapId, string ripUnitId)
		{
		    // Result blocks the calling thread until the sender queue has run the attach; an
		    // exception thrown by the action comes back wrapped in an AggregateException.
		    return RunScheduledAttachToRemoteBitmap(bitmapId, ripUnitId).Result;
		}

        private Task<FileInfo> RunScheduledOpenRemoteBitmap(int bitmapId, string ripUnitId, OpenMode openMode)
        {
            return activeSender.Schedule(() =>
            {
                Dus.Trace2("OpenRemoteBitmap IpcServerSessionStubBami");

                return client.OpenBitmap(bitmapId, ripUnitId, openMode);
                

            });
        }

		public FileInfo OpenRemoteBitmap(int bitmapId, string ripUnitId, OpenMode openMode)
		{
		    // Blocks in the same way as AttachToRemoteBitmap; openMode is passed to the client
		    // unchanged.
		    return RunScheduledOpenRemoteBitmap(bitmapId, ripUnitId, openMode).Result;
		}

		public void CloseRemoteBitmap(int bitmapId, string ripUnitId)
		{
		    // Closing, unlike attach and open, does not wait, so the caller is not told when the
		    // client has finished.
		    RunScheduled(activeSender, "CloseRemoteBitmap IpcServerSessionStubBami", () =>
		    {
       
				client.
					CloseBitmap(bitmapId, ripUnitId);

			});

		}

		public void ReleaseRemoteBitmap(int bitmapId, string ripUnitId)
		{

            // Fire-and-forget like CloseRemoteBitmap, with its own trace description.
            RunScheduled(activeSender, "ReleaseRemoteBitmap IpcServerSessionStubBami", () =>
            {

				client.
					ReleaseBitmap(bitmapId, ripUnitId);

			});
		}
	}


    /// <summary>
    /// Job and bitmap surface commands go to the client on the sender queue, and job and surface
    /// progress events go back through the server stub's Sender, tagged with this session's id.
    /// </summary>
    public class IpcServerSessionStubDripi : IBitmapSurfaceManager
    {
        /// <summary>
        /// Identifies this session to the server stub, both on each outgoing event and when
        /// unregistering.
        /// </summary>
        private readonly string _mSessionId;
        private Ixvera.Proglibs.AO.IActiveObject activeListener;
        private Ixvera.Proglibs.AO.IActiveObject activeSender;
        private IpcServerStubDripi _mIpcServerStubDripi;
        /// <summary>
        /// UnregisterClient sets this to null, and each sender-queue action reads it with ?., so
        /// those calls are skipped from then on.
        /// </summary>
        private IBitmapSurfaceProvider client;

        /// <summary>
        /// Argument order differs from the Bami and Rsi stubs: the server stub, client and session
        /// id come first and the two active objects last.
        /// </summary>
        public IpcServerSessionStubDripi(IpcServerStubDripi ipcServerStubDripi, IBitmapSurfaceProvider client, string sessionId, IActiveObject activeSender, IActiveObject activeListener)
        {
            Dus.Assert(client != null, "Client cannot be null");

            _mIpcServerStubDripi = ipcServerStubDripi;
            this.client = client;
            _mSessionId = sessionId;
            this.activeListener = activeListener;
            this.activeSender = activeSender;
        }

        private delegate void ScheduledFunction();

        /// <summary>
        /// The description is built by the caller before queueing, so its string concatenation runs
        /// on the calling thread whatever the trace setting is.
        /// </summary>
        private static void RunScheduled(IActiveObject ao, string description, ScheduledFunction scheduledFunction)
        {
            ao.Schedule(() =>
                            {
                                Dus.Trace2("Execute " + description);
                                scheduledFunction();
                            });
        }

        /// <summary>
        /// The client is cleared on the listener queue. Actions still waiting on the sender queue
        /// that read the client afterwards find null and are dropped.
        /// </summary>
        public void UnregisterClient()
        {
            activeListener.Schedule(() =>
                                        {
                                            client = null;
                                            _mIpcServerStubDripi.UnregisterClient(_mSessionId);
                                        });
        }

        public void BitmapSurfaceCompleted(string ripUnitId, int bitmapId, int jobId,
                                  int surfaceId, BitmapColorType colorType)
        {

            // Example: ripUnitId "R1", bitmapId 5, jobId 2 and surfaceId 3 trace as Execute
            // BitmapCompleted, ripUnitId[R1] bitmap id[5] job id[2] page number[3] colorType[...],
            // where colorType prints through its ToString.
            RunScheduled(activeListener, "BitmapCompleted, ripUnitId[" + ripUnitId + "] bitmap id[" + bitmapId + "] job id["
                         + jobId + "] page number[" + surfaceId + "] colorType[" + colorType + "]",
                         () =>
                             {
                                 // Sender is checked when the action runs on the listener queue,
                                 // not when the event is raised.
                                 Dus.Assert(_mIpcServerStubDripi.Sender != null, "Sender cannot be null");
                                 _mIpcServerStubDripi.Sender.BitmapSurfaceCompleted(ripUnitId, bitmapId, jobId, surfaceId, colorType, _mSessionId);
                             });
        }

        public void JobCompleted(int jobId)
        {
            RunScheduled(activeListener, "JobCompleted", () =>
                                                             {
                                                                 Dus.Assert(_mIpcServerStubDripi.Sender != null,
                                                                            "Sender cannot be null");

                                                                 // The session id is added as the last argument so
                                                                 // the Sender can tell sessions apart.
                                                                 _mIpcServerStubDripi.Sender.JobCompleted(jobId, _mSessionId);
                                                             });
        }

        public void JobAborted(int jobId, string errorMessage)
        {

            // errorMessage is inserted into the trace text unchanged, including any brackets it
            // contains.
            RunScheduled(activeListener, "Execute JobAborted, job id[" + jobId + "] error message[" + errorMessage + "]",
                         () =>
                             {
                                 Dus.Assert(_mIpcServerStubDripi.Sender != null, "Sender cannot be null");

                                 _mIpcServerStubDripi.Sender.JobAborted(jobId, errorMessage, _mSessionId);
                             });
        }

        public void JobStarted(int jobId)
        {
            RunScheduled(activeListener, "JobStarted", () =>
                                                           {
                                                               Dus.Assert(_mIpcServerStubDripi.Sender != null,
                                                                          "Sender cannot be null");
                                                               _mIpcServerStubDripi.Sender.JobStarted(jobId, _mSessionId);
                                                           });
        }

        public void Initialize(GlobalParams global)
        {
            RunScheduled(activeSender, "Initialize IpcServerSessionStubDripi", () =>
                                                                                       {
                                                                                           // global.DlLimits is read inside the action, so
                                                                                           // global and its DlLimits must be non-null when the
                                                                                           // sender queue runs it. This trace is written even
                                                                                           // when client is already null.
                                                                                           Dus.Trace2(
                                                                                               "global.DlLimits: MaxMem = " +
                                                                                               global.DlLimits.MaxMem +
                                                                                               ", MaxDisk = " +
                                                                                               global.DlLimits.MaxDisk);
                                                                                           client?.Initialize(global);
                                                                                       });
        }

        public void CreateJob(int jobId, JobParams job)
        {
            RunScheduled(activeSender, "CreateJob", () =>
                                                        {
                                                            // Once UnregisterClient has run on the listener
                                                            // queue, this is dropped without notice.
                                                            client?.CreateJob(jobId, job);
                                                        });
        }

        public void CreateBitmapSurface(int surfaceId, FrameParams frame, List<PlacedObject> objects)
        {

            RunScheduled(activeSender, "CreateBitmapSurface", () =>
                                                                  {

                                                                      // The frame and object list are captured by
                                                                      // reference and read when the sender queue runs the
                                                                      // action.
                                                                      client?.CreateBitmapSurface(surfaceId, frame, objects);
                                                                  });
        }

        public void CloseJob()
        {

            RunScheduled(activeSender, "CloseJob", () =>
                                                       {
                                                           client?.CloseJob();
                                                       });
        }

        public void DripiReleaseBitmap(int surfaceId, int bitmapId, string ripUnitId)
        {
            RunScheduled(activeSender, "DripiReleaseBitmap", () =>

                                                               {
                                                                   // The arguments reach the client's ReleaseBitmap in
                                                                   // the same order: surfaceId, bitmapId, ripUnitId.
                                                                   client?.ReleaseBitmap(surfaceId, bitmapId, ripUnitId);
                                                               });

        }

        public void AbortJob(int jobId)
        {
            RunScheduled(activeSender, "AbortJob", () =>
            {
                // Like the other commands, the abort is queued behind any earlier sender work, so
                // it does not overtake a CreateJob or CreateBitmapSurface that is still pending.
                client?.AbortJob(jobId);
            });

        }


    }

	/// <summary>
	/// Carries one client command, SetEShredConfiguration, on the sender queue; unregistering calls
	/// the server stub without a session id, unlike the Dripi and Tbsi stubs.
	/// </summary>
	public class IpcServerSessionStubRsi : ISession
	{
		private IActiveObject activeListener;
		private IActiveObject activeSender;
		private IpcServerStubRsi _mIpcServerStubRsi;
		private IRsiClient client;

		/// <summary>
		/// The trace is written before the assert, so it appears even when client is null.
		/// </summary>
		public IpcServerSessionStubRsi(IActiveObject activeSender, IActiveObject activeListener, IRsiClient client, IpcServerStubRsi ipcServerStubRsi)
		{
			Dus.Trace2("IpcServerSessionStubRsi: creating a new instance");
			Dus.Assert(client != null, "Client cannot be null");

			_mIpcServerStubRsi = ipcServerStubRsi;
			this.client = client;
			this.activeListener = activeListener;
			this.activeSender = activeSender;
		}

		private delegate void ScheduledFunction();

		private static void RunScheduled(IActiveObject ao, string description, ScheduledFunction scheduledFunction)
		{
			ao.Schedule(() =>
			                         	{
			                         		Dus.Trace2("Execute " + description);
			                         		scheduledFunction();
			                         	});
		}

		/// <summary>
		/// The client is cleared on the listener thread. A SetEShredConfiguration already queued on
		/// the sender can then find the client null, and is dropped.
		/// </summary>
		public void UnregisterClient()
		{
			activeListener.Schedule(() =>
			                              	{
			                              		client = null;
			                              		_mIpcServerStubRsi.UnregisterClient();
			                              	});
		}

		/// <summary>
		/// Internal, so it is called from within this assembly rather than through ISession; config
		/// is captured and handed to the client when the action runs.
		/// </summary>
		internal void SetEShredConfiguration(Configuration config)
		{
			RunScheduled(activeSender, "SetEShredConfiguration IpcServerSessionStubRsi", () =>
			                                                                             	{
			                                                                             		client?.
			                                                                             			SetEShredConfiguration(config);
			                                                                             	});
		}
	}


    /// <summary>
    /// Processing controls and bitmap releases go to the client on the sender queue, while bitmap
    /// completion, blackpoint, abort and start/stop events go to the server stub's Sender with this
    /// session's id.
    /// </summary>
    public class IpcServerSessionStubTbsiBitmap : ITransactionBitmapServer
	{
		private IpcServerStubTbsi _mIpcServerStubTbsi;
		private IActiveObject activeListener;
		private IActiveObject activeSender;
		private ITransactionBitmapClient client;
		/// <summary>
		/// Passed with each event and on unregistering so the shared Tbsi server stub knows which
		/// session is meant.
		/// </summary>
		private readonly string _mSessionId;

		public IpcServerSessionStubTbsiBitmap(IpcServerStubTbsi ipcServerStubTbsi, ITransactionBitmapClient client, string sessionId, IActiveObject activeSender, IActiveObject activeListener)
		{
			Dus.Assert(client != null, "No Client");

			_mIpcServerStubTbsi = ipcServerStubTbsi;
			this.activeListener = activeListener;
			this.activeSender = activeSender;
			this.client = client;
			_mSessionId = sessionId;
		}

		private delegate void ScheduledFunction();

		private static void RunScheduled(IActiveObject ao, string description, ScheduledFunction scheduledFunction)
		{
			ao.Schedule(() =>
			                          	{
			                          		Dus.Trace2("Execute " + description);
			                          		scheduledFunction();
			                          	});
		}

		/// <summary>
		/// The client is set to null on the listener thread, while commands run on the sender
		/// thread, so the ordering between unregistering and commands already queued is not
		/// guaranteed; a command that finds the client null is dropped.
		/// </summary>
		public void UnregisterClient()
		{
			activeListener.Schedule(() =>
			                              	{
			                              		client = null;
			                              		_mIpcServerStubTbsi.UnregisterClient(_mSessionId);
			                              	});
		}

        public void BitmapCompleted(int frameId, int bitmapId, string ripUnitId, bool blackOnly)
		{
			// Example: frameId 1, bitmapId 7, ripUnitId "R1" and blackOnly true trace as Execute
			// BitmapCompleted, frame id[1] bitmap id[7] rip unit id[R1] black only[True].
			RunScheduled(activeListener, "BitmapCompleted, frame id[" + frameId + "] bitmap id[" + bitmapId + "] rip unit id[" + ripUnitId + "] black only[" + blackOnly + "]",
			             () =>
			             	{
			             		Dus.Assert(_mIpcServerStubTbsi.Sender != null, "Sender cannot be null");

			             		_mIpcServerStubTbsi.Sender.BitmapCompleted(frameId, bitmapId, ripUnitId, blackOnly, _mSessionId);
			             	});
		}

        public void BlackpointCompensationSet()
        {
            RunScheduled(activeListener, "BlackpointCompensationSet", () =>
                {

                    Dus.Assert(_mIpcServerStubTbsi.Sender != null, "Sender cannot be null");
                    _mIpcServerStubTbsi.Sender.BlackpointCompensationSet(_mSessionId);
                });
		}

		public void CurrentProcessingAborted()
		{
			RunScheduled(activeListener, "CurrentProcessingAborted",
			             () =>
			             	{

			             		Dus.Assert(_mIpcServerStubTbsi.Sender != null, "Sender cannot be null");
			             		_mIpcServerStubTbsi.Sender.CurrentProcessingAborted(_mSessionId);
			             	});
		}

		/// <summary>
		/// Neither client nor Sender is involved: the queued action raises a fatal error when it
		/// runs, which happens on the listener queue after GenerateLogging has already returned.
		/// </summary>
		public void GenerateLogging()
		{
			RunScheduled(activeListener, "GenerateLogging",
			             () =>
			             	{
			             		Dus.Fatal("Synchronous GenerateLogging call not supported on Client");
			             	});
		}

		public void TbmStarted()
		{
			RunScheduled(activeListener, "TbmStarted",
			             () =>
			             	{
			             		Dus.Assert(_mIpcServerStubTbsi.Sender != null, "Sender cannot be null");
			             		_mIpcServerStubTbsi.Sender.TbmStarted(_mSessionId);
			             	});
		}

		public void TbmStopped()
		{
			RunScheduled(activeListener, "TbmStopped",
			             () =>
			             	{
			             		Dus.Assert(_mIpcServerStubTbsi.Sender != null, "Sender cannot be null");
			             		_mIpcServerStubTbsi.Sender.TbmStopped(_mSessionId);
			             	});
		}

		public void SetBlackpointCompensation(BlackpointCompensation bpc)
		{
			// The helper adds its own Execute prefix to this description as well.
			RunScheduled(activeSender, "Execute setBlackpointCompensation",
			             () =>
			             	{
			             		client?.SetBlackpointCompensation(bpc);
			             	});
		}

		public void AbortCurrentProcessing()
		{
			RunScheduled(activeSender, "Execute AbortCurrentProcessing",
			             () =>
			             	{
			             		client?.AbortCurrentProcessing();
			             	});
		}

		public void ReleaseBitmap(int frameId, int bitmapId, string ripUnitId)
		{
			// Once the client is cleared, the release is skipped, so no release reaches the client
			// after unregistering.
			RunScheduled(activeSender, "Execure ReleaseBitmap, frame id[" + frameId + "] bitmap id[" + bitmapId + "] rip unit id[" + ripUnitId + "]",
			             () =>
			             	{
			             		client?.ReleaseBitmap(frameId, bitmapId, ripUnitId);
			             	});
		}
	}


	/// <summary>
	/// Uses the same Tbsi server stub as the bitmap stub, keyed by session id. GetConfigInfo is
	/// relayed outward to the Sender, and SetConfigInfo pushes configuration to the client.
	/// </summary>
	public class IpcServerSessionStubTbsiConfig : ITransactionConfigServer
	{
		private IpcServerStubTbsi _mIpcServerStubTbsi;
		private IActiveObject activeListener;
		private IActiveObject activeSender;
		private ITransactionConfigClient client;
		private readonly string _mSessionId;

		public IpcServerSessionStubTbsiConfig(IpcServerStubTbsi ipcServerStubTbsi, ITransactionConfigClient client, string sessionId, IActiveObject activeSender, IActiveObject activeListener)
		{
			Dus.Assert(client != null, "No Client");

			_mIpcServerStubTbsi = ipcServerStubTbsi;
			this.activeListener = activeListener;
			this.activeSender = activeSender;
			this.client = client;
			_mSessionId = sessionId;
		}

		/// <summary>
		/// Takes a plain Action instead of a private delegate type; apart from that it works like
		/// the other stubs' helpers.
		/// </summary>
		private static void RunScheduled(IActiveObject ao, string description, Action scheduledFunction)
		{
			ao.Schedule(() =>
			                          	{
			                          		Dus.Trace2("Execute " + description);
			                          		scheduledFunction();
			                          	});
		}

		/// <summary>
		/// The client is cleared on the listener queue, so a SetConfigInfo already queued on the
		/// sender queue may run before or after this.
		/// </summary>
		public void UnregisterClient()
		{
			activeListener.Schedule(() =>
			                              	{
			                              		client = null;
			                              		_mIpcServerStubTbsi.UnregisterClient(_mSessionId);
			                              	});
		}

		public void GetConfigInfo()
		{
			// The request goes out through the server stub's Sender, not to client, and runs on
			// the listener queue like the other outgoing events.
			RunScheduled(activeListener, "GetConfigInfo",
			             () =>
			             	{
			             		Dus.Assert(_mIpcServerStubTbsi.Sender != null, "Sender cannot be null");
			             		_mIpcServerStubTbsi.Sender.GetConfigInfo(_mSessionId);
			             	});
		}

		/// <summary>
		/// Configuration is pushed to the client on the sender queue and is not waited on. Once the
		/// client has been unregistered, the configuration is dropped.
		/// </summary>
		public void SetConfigInfo(ConfigInfo configInfo)
		{
			RunScheduled(activeSender, "Execute SetConfigInfo",
			             () =>
			             	{
			             		client?.SetConfigInfo(configInfo);
			             	});
		}
	}
}
