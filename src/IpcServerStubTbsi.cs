/*
 * Routes TBSI calls to per-client session stubs, holding bitmap clients and config clients in two
 * separate dictionaries. Both registration methods run on activeListener, take the next number
 * from one shared counter, build the session id from LocalCmdIP, pass it to Sender and store the
 * new stub. The TbsiMethods forward to a bitmap stub and SetConfigInfo to a config stub, each
 * found by session id. UnregisterClient removes the id from whichever dictionary holds it,
 * checking the bitmap one first.
 */
using System;
using System.Collections.Generic;
using Ixvera.IFace.Tbsi;

using Ixvera.Proglibs.AO;
using Dus = Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Client
{
    public class IpcServerStubTbsi : ITbsi
    {
        public Sender Sender { get; private set; }

        /// <summary>
        /// One counter serves both client kinds and is never decremented, so ids stay distinct
        /// across both dictionaries and are not reused after unregistering.
        /// </summary>
        private int _mNrTbClients;
        /// <summary>
        /// Readonly and created in the constructor, so the dictionaries themselves are never
        /// replaced; only their entries change.
        /// </summary>
        private readonly Dictionary<string, IpcServerSessionStubTbsiBitmap> _mIpcServerSessionBitmapStubs;
        private readonly Dictionary<string, IpcServerSessionStubTbsiConfig> _mIpcServerSessionConfigStubs;
        private IActiveObject activeSender;
        private IActiveObject activeListener;
        private readonly Settings _mSettings;

        public IpcServerStubTbsi(IActiveObject activeSender, IActiveObject activeListener, Sender sender, Settings settings)
        {
            Dus.Dus.Trace2("IpcServerStubTbsi: creating a new instance");
            _mSettings = settings;
            this.activeSender = activeSender;
            this.activeListener = activeListener;
            _mIpcServerSessionBitmapStubs = new Dictionary<string, IpcServerSessionStubTbsiBitmap>();
            _mIpcServerSessionConfigStubs = new Dictionary<string, IpcServerSessionStubTbsiConfig>();
            _mNrTbClients = 0;
            this.Sender = sender;
        }

        public ITransactionBitmapServer RegisterBitmapClient(ITransactionBitmapClient client, string clientName)
        {
            Dus.Dus.Trace2("IpcServerStubTbsi: Register Bitmap client");
            // The scheduled lambda does the counter increment, id building, Sender notification
            // and store together on activeListener, and the stub is returned through Result.
            return this.activeListener.Schedule<IpcServerSessionStubTbsiBitmap>(() =>
            {
                _mNrTbClients++;
                // For example, with LocalCmdIP "host", registering a bitmap client and then a
                // config client gives "host.1" and "host.2"; a later bitmap client gets "host.3".
                string sessionId = _mSettings.LocalCmdIP + "." + _mNrTbClients;
                Dus.Dus.Assert(this.Sender != null, "No Sender");
                this.Sender.TBRegisterBitmapClient(sessionId, clientName);
                Dus.Dus.Assert(this._mIpcServerSessionBitmapStubs != null, "No BitmapServerSessions");
                var s = new IpcServerSessionStubTbsiBitmap(this, client, sessionId, this.activeSender, activeListener);
                // Indexer assignment replaces any existing entry for the id rather than throwing.
                this._mIpcServerSessionBitmapStubs[sessionId] = s;
                return s;
            }).Result;
        }

        public ITransactionConfigServer RegisterConfigClient(ITransactionConfigClient client, string clientName)
        {
            Dus.Dus.Trace2("IpcServerStubTbsi: Register Config client");
            return this.activeListener.Schedule<IpcServerSessionStubTbsiConfig>(() =>
            {
                // Shares _mNrTbClients with RegisterBitmapClient, so a config id never equals a
                // bitmap id issued by this instance.
                _mNrTbClients++;
                string sessionId = _mSettings.LocalCmdIP + "." + _mNrTbClients;
                Dus.Dus.Assert(this.Sender != null, "No Sender");
                this.Sender.TBRegisterConfigClient(sessionId, clientName);
                Dus.Dus.Assert(this._mIpcServerSessionConfigStubs != null, "No ConfigServerSessions");
                var s = new IpcServerSessionStubTbsiConfig(this, client, sessionId, this.activeSender, activeListener);
                _mIpcServerSessionConfigStubs[sessionId] = s;
                return s;
            }).Result;
        }

        #region TbsiMethods

        /// <summary>
        /// Set the BlackPoint Compensation parameters
        /// </summary>
        public void SetBlackpointCompensation(string sessionId, BlackpointCompensation bpc)
        {
            // The TbsiMethods accept only bitmap-session ids; a config id is not found by
            // GetBitmapServerSession. Lookup and forward run on the caller's thread, not through
            // activeListener.
            GetBitmapServerSession(sessionId).SetBlackpointCompensation(bpc);
        }

        /// <summary>
        /// Aborts the current processing
        /// </summary>
        public void AbortCurrentProcessing(string sessionId)
        {
            GetBitmapServerSession(sessionId).AbortCurrentProcessing();
        }

        /// <summary>
        /// Releases a bitmap
        /// </summary>
        public void ReleaseBitmap(string sessionId, int frameId, int bitmapId, string ripUnitId)
        {
            GetBitmapServerSession(sessionId).ReleaseBitmap(frameId, bitmapId, ripUnitId);
        }
        #endregion //TbsiMethods

        #region TbsiConfigMethods

        /// <summary>
        /// Set the ConfigInfo parameters
        /// </summary>
        public void SetConfigInfo(string sessionId, ConfigInfo configInfo)
        {
            // Needs an id from RegisterConfigClient; a bitmap-session id is not found in the
            // config dictionary.
            GetConfigServerSession(sessionId).SetConfigInfo(configInfo);
        }

        #endregion //TbsiConfigMethods

        /// <summary>
        /// Unregister this client from the central controller.
        /// Only used for the specific case where the client
        /// couldn't be notified this has happened.
        /// </summary>
        public void UnregisterClient(string sessionId)
        {
            // Removal runs on activeListener, ordered with registrations; no result of the
            // scheduled work is read here.
            Action a = new Action(() =>
                {
                    Dus.Dus.Assert(this._mIpcServerSessionBitmapStubs != null, "No BitmapServerSessions");
                    // Since both kinds draw from the same counter, an id is stored in at most one
                    // dictionary, so checking bitmap first and then config finds it wherever it
                    // was registered.
                    if (this._mIpcServerSessionBitmapStubs != null && this._mIpcServerSessionBitmapStubs.ContainsKey(sessionId))
                    {
                        Dus.Dus.Trace2("Removing " + sessionId + " from bitmap server session list.");
                        this._mIpcServerSessionBitmapStubs.Remove(sessionId);
                    }
                    else if (this._mIpcServerSessionConfigStubs != null && this._mIpcServerSessionConfigStubs.ContainsKey(sessionId))
                    {
                        Dus.Dus.Trace2("Removing " + sessionId + " from config server session list.");
                        this._mIpcServerSessionConfigStubs.Remove(sessionId);
                    }
                    else
                    {
                        // An id found in neither dictionary, including one already removed, is
                        // reported through Dus.Fatal.
                        Dus.Dus.Fatal("Client " + sessionId + " wasn't registered!", Dus.Dus.SDSCat.CORE);
                    }
                }
            );
            this.activeListener.Schedule(a);
        }


        /// <summary>
        /// Gets the Bitmap server session corresponding to a given session id
        /// </summary>
        /// <param name="sessionId">The session id associated to the ip of the client</param>
        /// <returns>The server session corresponding to the client with the given IP</returns>
        private IpcServerSessionStubTbsiBitmap GetBitmapServerSession(string sessionId)
        {
            // If the id is missing and the asserts let execution continue, the Dictionary indexer
            // throws KeyNotFoundException.
            Dus.Dus.Assert(this._mIpcServerSessionBitmapStubs != null, "No Bitmap ServerSessions");
            Dus.Dus.Assert(this._mIpcServerSessionBitmapStubs.ContainsKey(sessionId), "Unknown Bitmap serverSession");
            return this._mIpcServerSessionBitmapStubs[sessionId];
        }

        /// <summary>
        /// Gets the Config server session corresponding to a given session id
        /// </summary>
        /// <param name="sessionId">The session id associated to the ip of the client</param>
        /// <returns>The server session corresponding to the client with the given IP</returns>
        private IpcServerSessionStubTbsiConfig GetConfigServerSession(string sessionId)
        {
            // Same lookup rules as GetBitmapServerSession, applied to the config dictionary.
            Dus.Dus.Assert(this._mIpcServerSessionConfigStubs != null, "No Config ServerSessions");
            Dus.Dus.Assert(this._mIpcServerSessionConfigStubs.ContainsKey(sessionId), "Unknown Config serverSession");
            return this._mIpcServerSessionConfigStubs[sessionId];
        }
    }
}
