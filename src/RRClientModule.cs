/*
 * Runs the rip unit's client side of the master link through the module lifecycle. Each lifecycle
 * override schedules its work on activeListener and ends with the matching Confirm call. Register
 * stays unconfirmed until three flags in the shared RRClientStateVariable are all true: local
 * registration done, the master has reached connect, and the master's security settings have been
 * applied. These flags are set in any order by Register, the Receiver's connect callback and the
 * SecuritySettingsConsumer path. Each setter rechecks readiness, so the last one to arrive
 * confirms.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Bmmi;
using Ixvera.IFace.Pri2;
using Ixvera.IFace.Cosi;
using Ixvera.IFace.Dripi;
using Ixvera.IFace.Tbsi;
using Ixvera.IFace.Bami;
using Ixvera.IFace.Rsi;
using Ixvera.IFace.Swup;
using Ixvera.IFace.Systemconfig;
using Ixvera.Proglibs.AO;
using Ixvera.RR.ThriftInterface.Generated;

namespace Ixvera.RR.Client {
	/// <summary>
	/// Register handshake flags, read and written only from work scheduled on activeListener
	/// through innerStateListener.
	/// </summary>
	internal class RRClientStateVariable {
		public bool MasterReachedConnect;
		public bool WeFinishedRegister;
		public bool ReceivedSecuritySettingsFromMaster;
		/// <summary>
		/// Stored here so code holding the state can trigger the readiness check without a
		/// reference to the module.
		/// </summary>
		public readonly Action CheckReadyToConfirmRegister;

		internal RRClientStateVariable(Action checkReadyToConfirmRegister) {
			CheckReadyToConfirmRegister = checkReadyToConfirmRegister;
		}
	}

	public class RRClientModule : Module {
		/// <summary>
		/// activeSender carries outgoing traffic and activeListener runs lifecycle steps, state
		/// changes and incoming callbacks, so the two do not block each other.
		/// </summary>
		private readonly IActiveObject activeSender = ActiveObjectFactory.CreateActiveObject();
		private readonly IActiveObject activeListener = ActiveObjectFactory.CreateActiveObject();

		private IpcServerStubTbsi _mIpcServerStubTbsi;
		private IpcServerStubDripi _mIpcServerStubDripi;
		private IpcServerStubBami _mIpcServerStubBami;
		private IpcServerStubRsi _mIpcServerStubRsi;

		private Sender _mSender;
		private Receiver _mReceiver;

		private readonly IInner<RRClientStateVariable> innerStateListener;

		private Settings _mSettings;

		private IBmm _mBmmServer;
		private Watchdog _mWatchdog;
		private Ixvera.IFace.Cosi.IServerSession _mCosiServerSession;
		private SecuritySettingsConsumer mSecuritySettingsConsumer;
		private SecureWipeHandler _mSecureWipeHandler;
		private IResourceNotifications _mCosiResourceObserver;
		private Ixvera.IFace.Swup.IServerSession _mSwupSession;
		private IFirewall _mFirewallControl;
		/// <summary>
		/// Built in Init, so CheckReadyToConfirmRegister depends on Init having run. Lazy makes the
		/// settings request go out at most once, even if the readiness check runs several times
		/// before the settings arrive.
		/// </summary>
		private Lazy<bool> callSecuritySettingsFromMasterOnce;

		public RRClientModule() {
			this.innerStateListener = this.activeListener.CreateInner(new RRClientStateVariable(CheckReadyToConfirmRegister));
		}

		protected override void Init() {
			activeListener.Schedule(() => {
				this._mSettings = new Settings();

				this._mSender = new Sender(activeSender, _mSettings);
				callSecuritySettingsFromMasterOnce = new Lazy<bool>(() => {
					Dus.Trace2("Requesting security settings from master for ripunit...once only");
					this._mSender.RequestSecuritySettingsFromMaster();
					return true;
				});

				// MasterReachedConnect and ResetHansiplast are handed over as callbacks. Both
				// reschedule onto activeListener, so they are correct whichever thread the
				// Receiver calls them from.
				this._mReceiver = new Receiver(activeListener,
					MasterReachedConnect,
					_mSettings,
					_mSender,
					ResetHansiplast);

				_mIpcServerStubTbsi = new IpcServerStubTbsi(activeSender, activeListener, _mSender, this._mSettings);
				_mIpcServerStubDripi = new IpcServerStubDripi(activeSender, activeListener, _mSender, this._mSettings);
				_mIpcServerStubBami = new IpcServerStubBami(activeSender, activeListener, _mSender);
				_mIpcServerStubRsi = new IpcServerStubRsi(activeSender, activeListener, _mSender);

				// The stubs are given to the Receiver here, but they are only registered with
				// their connectors in Register.
				_mReceiver.SetIPCServers(_mIpcServerStubTbsi, _mIpcServerStubDripi, _mIpcServerStubBami, _mIpcServerStubRsi);

				ConfirmInit();
			});
		}

		private void MasterReachedConnect() {
			Dus.Trace2("Master reached connect");
			this.activeListener.Schedule(() => {
				this.innerStateListener.Value.MasterReachedConnect = true;
				this.innerStateListener.Value.CheckReadyToConfirmRegister();
			});
		}

		private void ResetHansiplast() {
			this.activeListener.Schedule(() => {
				// _mSwupSession is set only in Register, so a reset that arrives earlier is
				// dropped.
				if (_mSwupSession != null)
					_mSwupSession.ResetHansiplast();
			});
		}
		 
		protected override void Register() {
			activeListener.Schedule(() => {
				try {
					// The message box runs on its own thread because MessageBox.Show blocks until
					// the box is closed, and blocking here would stall activeListener.
					var messageBoxConnectingThread =
						new Thread(() => AutoClosingMessageBox.Show("The RipUnit is trying to connect to the master", "Connecting", 5000));
					messageBoxConnectingThread.Start();

					var cosInterface = CosConnector.Connect();
					_mCosiServerSession = cosInterface.RegisterClient("RRClient");
					_mFirewallControl = _mCosiServerSession.GetFirewallControl();
					// These rules are turned off again in Disconnect.
					_mFirewallControl.EnableRule(FirewallRule.ALL_OUTGOING_FROM_RIP_UNIT);
					_mFirewallControl.EnableRule(FirewallRule.ALL_OUTGOING_ICMP);

					this.mSecuritySettingsConsumer = new SecuritySettingsConsumer(_mCosiServerSession);
					_mReceiver.SetSecuritySettingsConsumer(mSecuritySettingsConsumer, SecuritySettingsApplied);
					_mSender.SetSecuritySettingsConsumer(mSecuritySettingsConsumer);

					var swupMainInterface = SoftwareUpgradeServerConnector.Connect();
					_mSwupSession = swupMainInterface.RegisterClient("RRClient");

					_mSettings.OnRegister(_mCosiServerSession);

					_mWatchdog = new Watchdog(_mSender, _mSettings);
					_mReceiver.SetWatchdog(_mWatchdog);

					// Registration order matters: the security consumer, settings, watchdog and
					// Sender wiring are all in place before the IPC servers are exposed and the
					// handshake goes out.
					_mSender.OnRegister(_mReceiver, _mCosiServerSession, _mWatchdog);

					TbsiConnector.RegisterServer(_mIpcServerStubTbsi);
					Dus.Trace2("TBSI Server registered");

					DistributedRipConnector.RegisterServer(_mIpcServerStubDripi);
					Dus.Trace2("DRIPI Server registered");

					BamiServerConnector.RegisterServer(_mIpcServerStubBami);
					Dus.Trace2("BAMI Server registered");

					RSiServerConnector.RegisterServer(_mIpcServerStubRsi);
					Dus.Trace2("RSI Server registered");

					Dus.Assert(_mSender != null, "No Sender");
					_mSender.HandshakeWithRRServer(getVersion());

					// This is only one of three conditions. The Register confirmation may come
					// later, from MasterReachedConnect or SecuritySettingsApplied.
					innerStateListener.Value.WeFinishedRegister = true;
					innerStateListener.Value.CheckReadyToConfirmRegister();

					var messageBoxSynchronisingThread =
						new Thread(() => AutoClosingMessageBox.Show("The RipUnit is connected and is going to synchronize with the master", "Synchronizing",5000));
					messageBoxSynchronisingThread.Start();
				} catch (Exception e) {
					// Any failure in this step is reported as fatal, and Register is then not
					// confirmed from here.
					Dus.FatalException(e);
				}
			});
		}

		/// <summary>
		/// Runs on activeListener. Once both connect flags are set, the first pass with no settings
		/// yet sends the one-time request, and a later pass with settings confirms Register. For
		/// example, if the master connects first, this logs and waits. When Register finishes, the
		/// request is sent. SecuritySettingsApplied then leads to ConfirmRegister.
		/// </summary>
		void CheckReadyToConfirmRegister() {
			var state = innerStateListener.Value;
			if (state.MasterReachedConnect && state.WeFinishedRegister) {
				if (!state.ReceivedSecuritySettingsFromMaster) {
					var unused = callSecuritySettingsFromMasterOnce.Value;
				} else {
					ConfirmRegister();
				}
			} else {
				Dus.Trace2(
					$"masterReachedConnect = {state.MasterReachedConnect} weFinishedRegister = {state.WeFinishedRegister} gotSecuritySettings={state.ReceivedSecuritySettingsFromMaster}");
			}
		}
		/// <summary>
		/// The flag is set inside the scheduled work, so it cannot race with the other flag
		/// writers.
		/// </summary>
		void SecuritySettingsApplied() {
			activeListener.Schedule(() => {
				Dus.Trace1();
				innerStateListener.Value.ReceivedSecuritySettingsFromMaster = true;
				innerStateListener.Value.CheckReadyToConfirmRegister();
			});
		}

		protected override void Connect() {
			activeListener.Schedule(() => {
				Dus.Trace1();
				_mBmmServer = BmmConnector.Connect();

				// Needs _mCosiServerSession, so Register must have run before Connect.
				this._mSecureWipeHandler = new SecureWipeHandler(activeListener, _mSender, _mCosiServerSession);

				_mReceiver.SetSecureWipeHandler(_mSecureWipeHandler);

				ConfirmConnect();
			});
		}

		protected override void RecoverInternal() {
			activeListener.Schedule(() => {
				Dus.Assert(_mSender != null, "No Sender");

				// The rip unit id comes from the BMM connection opened in Connect. It is used both
				// for the completion report and to tag resource notifications.
				var ripUnitId = _mBmmServer.GetRipUnitId();
				_mSender.Pri2ConnectCompleted(ripUnitId);

				_mCosiResourceObserver = new IpcClientCosiResourceObserver(activeListener, _mSender, ripUnitId);
				_mCosiServerSession.RegisterResourceObserver(_mCosiResourceObserver);
				Dus.Trace2("COSI Resource observer registered");

				ConfirmRecoverInternal();
			});
		}

		protected override void Prepare() {
			activeListener.Schedule(() => {
				var messageBoxOperationalThread =
					new Thread(() => AutoClosingMessageBox.Show("The RipUnit is operational", "Connected",5000));
				messageBoxOperationalThread.Start();

				ConfirmPrepare();
			});
		}

		protected override void Start() {
			activeListener.Schedule(() => {
				_mReceiver.Started();
				ConfirmStart();
			});
		}

		protected override void InfraStop() {
			activeListener.Schedule(() => {
				_mSender.Pri2StopCompleted();

				ConfirmInfraStop();
			});
		}

		protected override void Disconnect() {
			activeListener.Schedule(() => {
				// Undoes the two rules enabled in Register before the COSI session that supplied
				// the firewall control is closed.
				_mFirewallControl.DisableRule(FirewallRule.ALL_OUTGOING_FROM_RIP_UNIT);
				_mFirewallControl.DisableRule(FirewallRule.ALL_OUTGOING_ICMP);
				_mFirewallControl = null;

				_mCosiServerSession.UnregisterClient();
				_mSwupSession.UnregisterClient();

				_mSettings.OnDisconnect();
				_mBmmServer = null;
				ConfirmDisconnect();
			});
		}

		protected override void Terminate() {
			activeListener.Schedule(() => {
				try {
					// The IPC servers are removed in the same order Register added them.
					Dus.Assert(_mIpcServerStubTbsi != null, "No IpcServerStubTbsi");
					TbsiConnector.UnregisterServer();
					_mIpcServerStubTbsi = null;
					Dus.Trace2("TBSI Server unregistered");

					Dus.Assert(_mIpcServerStubDripi != null, "No IpcServerStubDripi");
					DistributedRipConnector.UnregisterServer();
					_mIpcServerStubDripi = null;
					Dus.Trace2("DRIPI Server unregistered");

					Dus.Assert(_mIpcServerStubBami != null, "No IpcServerStubBami");
					BamiServerConnector.UnregisterServer();
					_mIpcServerStubBami = null;
					Dus.Trace2("BAMI Server unregistered");

					Dus.Assert(_mIpcServerStubRsi != null, "No _mIpcServerStubRsi");
					RSiServerConnector.UnregisterServer();
					_mIpcServerStubRsi = null;
					Dus.Trace2("RSI Server unregistered");

					Dus.Assert(_mSender != null, "No Sender");
					_mSender = null;
					_mReceiver = null;

					_mWatchdog.End();
					_mWatchdog = null;

					_mBmmServer = null;
				} catch (Exception e) {
					Dus.FatalException(e);
				}

				// Placed outside the try, so Terminate is confirmed even after a failure was
				// reported as fatal.
				ConfirmTerminate();
			});
		}
		/// <summary>
		/// Opens a short-lived system configuration session, copies the controller's four version
		/// parts into the SoftwareVersion sent in the handshake, and closes the session again.
		/// </summary>
		private SoftwareVersion getVersion() {
			var systemconfigInterface = SystemConfigConnector.Connect();
			var sysconfigSession = systemconfigInterface.RegisterClient("RR");
			sysconfigSession.GetControllerConfiguration().GetControllerVersion(out int version, out int release,
				out int level, out int patch);
			var res = new SoftwareVersion();
			res.Version = version;
			res.Release = release;
			res.Level = level;
			res.Patch = patch;

			sysconfigSession.UnregisterClient();
			return res;
		}


		/// <summary>
		/// Shows a modal message box and closes it after the timeout. The constructor blocks until
		/// the box goes away, so callers run Show on a separate thread.
		/// </summary>
		private class AutoClosingMessageBox {
			readonly Timer _timeoutTimer;
			readonly string _caption;

			AutoClosingMessageBox(string text, string caption, int timeout) {
				this._caption = caption;
				// This is a one-shot timer: a period of Timeout.Infinite means the callback fires
				// only once, after the timeout in milliseconds (5000 in this module).
				this._timeoutTimer = new Timer(OnTimerElapsed, null, timeout, Timeout.Infinite);
				System.Windows.MessageBox.Show(text, caption);
			}

			public static void Show(string text, string caption, int timeout) {
				new AutoClosingMessageBox(text, caption, timeout);
			}

			[DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
			static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

			[DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
			static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

			const int WmClose = 0x0010;

			void OnTimerElapsed(object state) {
				// Finds the box by its caption text, so another top-level window with the same
				// caption could be matched instead. If the user has already closed the box,
				// nothing is found and only the timer is disposed.
				IntPtr mbWnd = FindWindow(null, this._caption);
				if (mbWnd != IntPtr.Zero)
					SendMessage(mbWnd, WmClose, IntPtr.Zero, IntPtr.Zero);
				this._timeoutTimer.Dispose();
			}
		}
	}
}
