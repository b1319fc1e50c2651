/*
 * Runs a secure wipe on the controller hardware when a master request comes in and reports the
 * outcome back through the Sender. The result is either Unavailable, sent right away, or Done,
 * sent once the hardware reply handler fires. Both reports are scheduled on the given active
 * object, so Sender is always called from that thread.
 */
using Ixvera.IFace.Cosi;
using Ixvera.RR.ThriftInterface.Generated;
using Ixvera.Proglibs.AO;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Client {
	internal class SecureWipeHandler {
		internal delegate void SecureWipeDone();

		readonly Sender _mSender;
		readonly IActiveObject _mActiveObjectThrift;
		readonly IControllerHardwareInformation _mCosiControllerHardware;

		public SecureWipeHandler(IActiveObject activeObjectThrift, Sender sender, IServerSession cosiServer) {
			Dus.Assert(activeObjectThrift != null, "activeObjectThrift cannot be null");
			Dus.Assert(sender != null, "sender cannot be null");
			Dus.Assert(cosiServer != null, "cosiServer cannot be null");

			_mActiveObjectThrift = activeObjectThrift;
			_mSender = sender;
			_mCosiControllerHardware = cosiServer.GetControllerHardwareInformation();
		}

		internal void InitiateSecureWipe() {
			Dus.Trace2();

			if (!_mCosiControllerHardware.HasSecureWipe()) {
				_mActiveObjectThrift.Schedule(() => _mSender.SecureWipeDone(WipeResult.Unavailable));
				return;
			}

			// The hardware calls Done from its own context. Wrapping it in Schedule moves the
			// Sender call onto the active object thread.
			_mCosiControllerHardware.InitiateSecureWipe(new ReplyHandler(() => _mActiveObjectThrift.Schedule(() => _mSender.SecureWipeDone(WipeResult.Done))));
		}

		private class ReplyHandler : IReplyHandler {
			SecureWipeDone _mDone;

			public ReplyHandler(SecureWipeDone done) {
				this._mDone = done;
			}

			void IReplyHandler.Done() {
				this._mDone();
			}
		}
	}
}
