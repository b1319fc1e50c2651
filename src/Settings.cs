/*
 * Collects the client's network and timing configuration from two sources. OnRegister first reads
 * addresses and link state from the COS session, then reads ports and timings from a persisted
 * resource. Sender reads ServerIP, ServerPort and WaitTimeMs for connecting, and Watchdog reads
 * WatchdogTimer. ReloadCosSettings refreshes only the COS-derived values.
 */
using System.Linq;
using DUS = Ixvera.Proglibs.Dus.Dus;
using Ixvera.IFace.Cosi;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Ixvera.IFace.Persisti;

namespace Ixvera.RR.Client
{
    public class Settings
    {
        #region Properties
        public string LocalCmdIP { get; private set; }
        /// <summary>
        /// This is the only property with a public setter. Every COS load overwrites it.
        /// </summary>
        public string LocalDataIP { get; set; }
        public bool LocalDataLinkUp { get; private set; }
        public string ServerIP { get; private set; }
        public int ServerPort { get; private set; }
        public int ClientPort { get; private set; }
        public int WaitTimeMs { get; private set; }
        public int WatchdogTimer { get; private set; }
        public string LocalRipUnitIdentifier { get; private set; }
        #endregion

        private Ixvera.IFace.Persisti.IServerSession _mPersistServerSession;

        private Ixvera.IFace.Cosi.IServerSession _mCosServerSession;
        /// <summary>
        /// The COS session must be stored before GetSettingsFromCosi runs, because that method
        /// reads every value through it.
        /// </summary>
        public void OnRegister(Ixvera.IFace.Cosi.IServerSession cosServerSession)
        {
            _mCosServerSession = cosServerSession;
            GetSettingsFromCosi();
            GetPersistedSettings();
        }

        /// <summary>
        /// Releases the persistence registration made in GetPersistedSettings. It must follow
        /// OnRegister, because before that the field is null.
        /// </summary>
        public void OnDisconnect()
        {
            _mPersistServerSession.UnregisterClient();
            _mPersistServerSession = null;
        }

        private void GetSettingsFromCosi()
        {
            ServerIP = _mCosServerSession.GetMasterDeviceIpaddress(NetworkUsage.cui);
            LocalCmdIP = _mCosServerSession.GetAdapterIpV4Settings(NetworkUsage.cui).Address;
            LocalDataIP = _mCosServerSession.GetAdapterIpV4Settings(NetworkUsage.pci).Address;
            LocalDataLinkUp = _mCosServerSession.IsLinkstatusUp(NetworkUsage.pci);
            // The rip unit identifier is the MAC address of the rip adapter. Sender uses it as the
            // server session id.
            LocalRipUnitIdentifier = _mCosServerSession.GetMacAddress(NetworkUsage.rip);
            // Checks only the three addresses. The identifier and the data link state are not
            // checked.
            DUS.Assert(ServerIP != null && LocalCmdIP != null && LocalDataIP != null, "Error while retrieving configdata from COS");
            DUS.Trace2("Loaded settings from COS: serverIP=[" + ServerIP + "] localCmdIP=[" + LocalCmdIP + "] localDataIP=[" + LocalDataIP + "]");
        }
        private void GetPersistedSettings()
        {
            bool found;

            Ixvera.IFace.Persisti.IPersist persist = Ixvera.IFace.Persisti.PersistConnector.Connect();
            // Keeps the registered session in a field so that OnDisconnect can unregister it
            // later.
            _mPersistServerSession = persist.RegisterClient("RRClient");
            IResource config = _mPersistServerSession.GetResourceByPath("RES_CTLRSVC_SETTINGS/RES_RR_CONFIG", out found);

            // If the resource is missing, the failure is reported as fatal and the four values
            // keep their earlier contents, which is 0 on a first load.
            if (found)
            {
                ServerPort = config.GetIntAttribute(1054);
                ClientPort = config.GetIntAttribute(1055);
                WaitTimeMs = config.GetIntAttribute(1059);
                WatchdogTimer = config.GetIntAttribute(1056);
            }
            else
            {
                DUS.Fatal("can't read persisted settings");
            }
            config = null;
            persist = null;

            DUS.Trace2("Loaded persisted settings: serverPort=[" + ServerPort + "] clientPort=[" + ClientPort + "] waitTimeMs=[" + WaitTimeMs + "] WatchdogTimer=[" + WatchdogTimer + "]");
        }

        /// <summary>
        /// Used by Sender's connect loop after a transport failure to pick up a possibly changed
        /// server address without touching the persisted ports.
        /// </summary>
        public void ReloadCosSettings()
        {
            GetSettingsFromCosi();
        }

    }

}
