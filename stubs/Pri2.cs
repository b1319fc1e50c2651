// Stand-in for the maker's Ixvera.IFace.Pri2: the process framework's module phases, and the
// ProcessFactory device actions, which report what was asked and do not act on this machine.
using System.Threading;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Pri2
{
    public enum Phase
    {
        Init,
        Register,
        Connect,
        RecoverInternal,
        Prepare,
        Start,
        InfraStop,
        Disconnect,
        Terminate
    }

    public abstract class Module
    {
        private readonly ManualResetEventSlim[] _mConfirmed = new ManualResetEventSlim[9];

        protected Module()
        {
            for (var i = 0; i < _mConfirmed.Length; i++)
            {
                _mConfirmed[i] = new ManualResetEventSlim();
            }
        }

        /// <summary>
        /// The host's part: starts the phase and waits until the module confirms it. Returns false
        /// when the confirmation did not come within the timeout.
        /// </summary>
        public bool Run(Phase phase, int timeoutMs = Timeout.Infinite)
        {
            Dus.Trace1(phase.ToString());
            switch (phase)
            {
                case Phase.Init: Init(); break;
                case Phase.Register: Register(); break;
                case Phase.Connect: Connect(); break;
                case Phase.RecoverInternal: RecoverInternal(); break;
                case Phase.Prepare: Prepare(); break;
                case Phase.Start: Start(); break;
                case Phase.InfraStop: InfraStop(); break;
                case Phase.Disconnect: Disconnect(); break;
                case Phase.Terminate: Terminate(); break;
            }
            return _mConfirmed[(int)phase].Wait(timeoutMs);
        }

        protected abstract void Init();
        protected abstract void Register();
        protected abstract void Connect();
        protected abstract void RecoverInternal();
        protected abstract void Prepare();
        protected abstract void Start();
        protected abstract void InfraStop();
        protected abstract void Disconnect();
        protected abstract void Terminate();

        protected void ConfirmInit() { Confirm(Phase.Init); }
        protected void ConfirmRegister() { Confirm(Phase.Register); }
        protected void ConfirmConnect() { Confirm(Phase.Connect); }
        protected void ConfirmRecoverInternal() { Confirm(Phase.RecoverInternal); }
        protected void ConfirmPrepare() { Confirm(Phase.Prepare); }
        protected void ConfirmStart() { Confirm(Phase.Start); }
        protected void ConfirmInfraStop() { Confirm(Phase.InfraStop); }
        protected void ConfirmDisconnect() { Confirm(Phase.Disconnect); }
        protected void ConfirmTerminate() { Confirm(Phase.Terminate); }

        private void Confirm(Phase phase)
        {
            Dus.Trace1("Confirm" + phase, "Module");
            _mConfirmed[(int)phase].Set();
        }
    }

    public static class ProcessFactory
    {
        public static void Reboot()
        {
            Dus.Trace1("ProcessFactory: reboot requested");
        }

        public static void Restart()
        {
            Dus.Trace1("ProcessFactory: restart requested");
        }

        public static void Shutdown()
        {
            Dus.Trace1("ProcessFactory: shutdown requested");
        }
    }
}
