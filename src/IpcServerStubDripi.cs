/*
 * Routes DRIPI calls from bitmap surface providers to per-provider session stubs keyed by a
 * generated session id. RegisterBitmapSurfaceProvider runs on activeListener, builds the id,
 * passes it to Sender.DRIPIRegisterClient and stores the new session stub in the dictionary. The
 * DripiMethods look the stub up by session id and forward the call without the id.
 * UnregisterClient removes the entry on activeListener, so a session must be registered before any
 * forwarding call uses its id.
 */
using System;
using System.Collections.Generic;

using Ixvera.IFace.Dripi;
using Ixvera.Proglibs.AO;
using Dus = Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Client
{
    public class IpcServerStubDripi : IDistributedRip
    {
        public Sender Sender { get; private set; }

        /// <summary>
        /// Maps session ids to their stubs; entries are added only by RegisterBitmapSurfaceProvider
        /// and removed only by UnregisterClient.
        /// </summary>
        private Dictionary<string, IpcServerSessionStubDripi> _mIpcServerSessionStubs;
        private IActiveObject activeListener;
        private IActiveObject activeSender;
        /// <summary>
        /// Counts registrations and is never decremented, so a suffix it supplies is not reused
        /// after an unregister.
        /// </summary>
        private int _mNrBsProviders;
        private readonly Settings _mSettings;

        public IpcServerStubDripi(IActiveObject activeSender, IActiveObject activeListener, Sender sender, Settings settings)
        {
            _mSettings = settings;
            Dus.Dus.Trace2("IpcServerStubDripi: creating a new instance");
            this.activeSender = activeSender;
            this.activeListener = activeListener;
            this._mIpcServerSessionStubs = new Dictionary<string, IpcServerSessionStubDripi>();
            this._mNrBsProviders = 0;
            this.Sender = sender;
        }

        public IBitmapSurfaceManager RegisterBitmapSurfaceProvider(IBitmapSurfaceProvider client)
        {
            Dus.Dus.Trace2("IpcServerStubDripi: Register client");
            // Counter increment, id building, the Sender call and the dictionary update all run
            // inside the lambda scheduled on activeListener, the same object UnregisterClient
            // uses, and the built stub comes back through Result.
            return this.activeListener.Schedule<IpcServerSessionStubDripi>(() =>
            {
                _mNrBsProviders++;
                // For example, with LocalCmdIP "host" the first provider gets "host.1" and the
                // second "host.2".
                var sessionId = _mSettings.LocalCmdIP + "." + _mNrBsProviders;
                Dus.Dus.Assert(this.Sender != null, "No Sender");
                this.Sender.DRIPIRegisterClient(sessionId);
                Dus.Dus.Assert(this._mIpcServerSessionStubs != null, "No ServerSessions");
                var s = new IpcServerSessionStubDripi(this, client, sessionId, this.activeSender, activeListener);
                // Indexer assignment replaces any existing entry for the id rather than throwing.
                this._mIpcServerSessionStubs[sessionId] = s;
                return s;
            }).Result;
        }

        #region DripiMethods
        /// <summary>
        /// Initialize DRIP instance for current session.
        /// </summary>
        public void Initialize(GlobalParams global, string sessionId)
        {
            // Like the other DripiMethods, this lookup and forward run on the caller's thread, not
            // through activeListener.
            GetServerSession(sessionId).Initialize(global);
        }

        /// <summary>
        /// create job
        /// </summary>
        public void CreateJob(int jobId, JobParams jobParams, string sessionId)
        {
            GetServerSession(sessionId).CreateJob(jobId, jobParams);
        }

        /// <summary>
        /// Create BitmapSurface.
        /// </summary>
        public void CreateBitmapSurface(int surfaceId, FrameParams frameParams, List<PlacedObject> objects, string sessionId)
        {
            GetServerSession(sessionId).CreateBitmapSurface(surfaceId, frameParams, objects);
        }

        /// <summary>
        /// Close the job
        /// </summary>
        public void CloseJob(string sessionId)
        {
            GetServerSession(sessionId).CloseJob();
        }

        /// <summary>
        /// Releases a bitmap
        /// </summary>
        public void ReleaseBitmap(string sessionId, int surfaceId, int bitmapId, string ripUnitId)
        {
            GetServerSession(sessionId).DripiReleaseBitmap(surfaceId, bitmapId, ripUnitId);
        }

        /// <summary>
        /// Aborts a job
        /// </summary>
        public void AbortJob(string sessionId, int jobId) 
        {
            GetServerSession(sessionId).AbortJob(jobId);
        }

        /// <summary>
        /// Unregister this client from the central controller.
        /// Only used for the specific case where the client
        /// couldn't be notified this has happened.
        /// </summary>
        public void UnregisterClient(string sessionId)
        {
            // Lookup and removal are queued on activeListener so they are ordered with
            // registrations; no result of the scheduled work is read here, so this method reports
            // nothing about the outcome.
            Action a = new Action(() =>
                {
                    Dus.Dus.Assert(this._mIpcServerSessionStubs != null, "No ServerSessions");
                    if (this._mIpcServerSessionStubs.ContainsKey(sessionId))
                    {
                        Dus.Dus.Trace2("Removing " + sessionId + " from server session list.");
                        this._mIpcServerSessionStubs.Remove(sessionId);
                    }
                    else
                    {
                        // An id that is not in the dictionary, including one already removed, is
                        // reported through Dus.Fatal instead of being ignored.
                        Dus.Dus.Fatal("Client " + sessionId + " wasn't registered!", Dus.Dus.SDSCat.CORE);
                    }
                }
            );
            this.activeListener.Schedule(a);
        }
        #endregion 

        /// <summary>
        /// Gets the server session corresponding to a given session id
        /// </summary>
        /// <param name="sessionId">The session id associated to the ip of the client</param>
        /// <returns>The server session corresponding to the client with the given IP</returns>
        private IpcServerSessionStubDripi GetServerSession(string sessionId)
        {
            // If the id is absent and the asserts let execution continue, the Dictionary indexer
            // throws KeyNotFoundException.
            Dus.Dus.Assert(this._mIpcServerSessionStubs != null, "No ServerSessions");
            Dus.Dus.Assert(this._mIpcServerSessionStubs.ContainsKey(sessionId), "Unknown serverSession");
            return this._mIpcServerSessionStubs[sessionId];
        }
    }
}
