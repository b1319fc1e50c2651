/*
 * Adapts IRSiServer to a single IPC session stub: RegisterClient, on activeListener, notifies
 * Sender and creates the stub, replacing any earlier one in the field. SetEShredConfiguration
 * forwards to that stub, and UnregisterClient clears it on activeListener.
 */
using System;
using Ixvera.IFace.Rsi;
using Ixvera.Proglibs.AO;
using Dus = Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Client
{
    public class IpcServerStubRsi : IRSiServer
    {
        public Sender Sender { get; private set; }
        private Ixvera.Proglibs.AO.IActiveObject activeSender;
        private Ixvera.Proglibs.AO.IActiveObject activeListener;

        /// <summary>
        /// Holds only the most recent session; it is null before RegisterClient and after the work
        /// scheduled by UnregisterClient has run.
        /// </summary>
        private IpcServerSessionStubRsi _mIpcServerSessionStubRsi;

        public IpcServerStubRsi(Ixvera.Proglibs.AO.IActiveObject activeSender, Ixvera.Proglibs.AO.IActiveObject activeListener, Sender sender)
        {
            Dus.Dus.Trace2("IpcServerStubRsi: creating a new instance");
            this.activeSender = activeSender;
            this.activeListener = activeListener;
            this.Sender = sender;
        }

        public ISession RegisterClient(IRsiClient client)
        {
            Dus.Dus.Trace2("IRsiServer: Register client");
            return this.activeListener.Schedule<IpcServerSessionStubRsi>(() =>
            {
                Dus.Dus.Assert(this.Sender != null, "No Sender");
                this.Sender.RSIRegisterClient();
                _mIpcServerSessionStubRsi = new IpcServerSessionStubRsi(this.activeSender, activeListener, client, this);
                return _mIpcServerSessionStubRsi;
            }).Result;
        }

        /// <summary>
        /// Calls setEShredConfiguration of the parent client.
        /// </summary>
        internal void SetEShredConfiguration(Ixvera.IFace.Rsi.Configuration config)
        {
            // Dereferences the field directly, so a registered session is required; with the field
            // null this throws NullReferenceException.
            _mIpcServerSessionStubRsi.SetEShredConfiguration(config);
        }

        /// <summary>
        /// Unregister this client from the central controller.
        /// Only used for the specific case where the client
        /// couldn't be notified this has happened.
        /// </summary>
        public void UnregisterClient()
        {
            var a = new Action(() =>
                {
                    this._mIpcServerSessionStubRsi = null;
                }
            );
            // Scheduling the clear on activeListener orders it with any registration queued there;
            // no result of the scheduled work is read.
            this.activeListener.Schedule(a);
        }
    }
}
