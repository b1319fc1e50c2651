// Stand-in for the maker's Ixvera.IFace.Cosi (COS): answers from the stand-in settings; the device
// actions (firewall, time zone, integrity check, secure wipe) report what was asked.
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixvera.Proglibs.Dus;
using Ixvera.StandIns;

namespace Ixvera.IFace.Cosi
{
    public enum NetworkUsage
    {
        cui,
        pci,
        rip
    }

    public enum FirewallRule
    {
        ALL_OUTGOING_FROM_RIP_UNIT,
        ALL_OUTGOING_ICMP
    }

    public enum Resource
    {
        RS_DEACTIVATION_TOKEN,
        RS_POSTSCRIPT_FONTS,
        RS_PRINT_SETTINGS,
        RS_QUARANTINED,
        RS_RESOURCES_INFO,
        RS_SECURITY_SETTINGS,
        RS_SOFTWARE,
        RS_SYSTEM_CONFIGURATION,
        RS_TEST_CERTIFIED_SETTINGS
    }

    public enum ResourceStatus
    {
        RS_INSTALL,
        RS_PREPARE,
        RS_STABLE,
        RS_UNSTABLE
    }

    public class ResourceUpdate
    {
        public Resource ResourceName { get; set; }
        public ResourceStatus Status { get; set; }
    }

    public class IpV4Settings
    {
        public string Address { get; set; }
    }

    public interface IResourceNotifications
    {
        void NotifyResourceUpdates(List<ResourceUpdate> update);
    }

    public interface IReplyHandler
    {
        void Done();
    }

    public interface IFirewall
    {
        void EnableRule(FirewallRule rule);
        void DisableRule(FirewallRule rule);
    }

    public interface IControllerHardwareInformation
    {
        bool HasSecureWipe();
        void InitiateSecureWipe(IReplyHandler replyHandler);
    }

    public interface IServerSession
    {
        string GetMasterDeviceIpaddress(NetworkUsage usage);
        IpV4Settings GetAdapterIpV4Settings(NetworkUsage usage);
        bool IsLinkstatusUp(NetworkUsage usage);
        string GetMacAddress(NetworkUsage usage);
        IFirewall GetFirewallControl();
        DateTimeSettings GetDateTimeSettings();
        IntegrityCheckControl GetIntegrityCheckControl();
        IControllerHardwareInformation GetControllerHardwareInformation();
        void RegisterResourceObserver(IResourceNotifications observer);
        void UnregisterClient();
    }

    public class DateTimeSettings
    {
        public void SetTimeZone(string timeZone)
        {
            Dus.Trace2("COS: set time zone " + timeZone);
        }
    }

    public class IntegrityCheckControl
    {
        public void SetEnabled(bool enabled)
        {
            Dus.Trace2("COS: integrity check enabled " + enabled);
        }
    }

    public class Cos
    {
        public IServerSession RegisterClient(string clientName)
        {
            Dus.Trace2("COS: register client " + clientName);
            return new Session();
        }

        private class Session : IServerSession, IFirewall, IControllerHardwareInformation
        {
            public string GetMasterDeviceIpaddress(NetworkUsage usage)
            {
                return StandInSettings.Get("MasterIp");
            }

            public IpV4Settings GetAdapterIpV4Settings(NetworkUsage usage)
            {
                return new IpV4Settings { Address = StandInSettings.Get("Ip." + usage) };
            }

            public bool IsLinkstatusUp(NetworkUsage usage)
            {
                return StandInSettings.Get("LinkUp." + usage) == "true";
            }

            public string GetMacAddress(NetworkUsage usage)
            {
                return StandInSettings.Get("Mac." + usage);
            }

            public IFirewall GetFirewallControl()
            {
                return this;
            }

            public void EnableRule(FirewallRule rule)
            {
                Dus.Trace2("COS: firewall rule enabled " + rule);
            }

            public void DisableRule(FirewallRule rule)
            {
                Dus.Trace2("COS: firewall rule disabled " + rule);
            }

            public DateTimeSettings GetDateTimeSettings()
            {
                return new DateTimeSettings();
            }

            public IntegrityCheckControl GetIntegrityCheckControl()
            {
                return new IntegrityCheckControl();
            }

            public IControllerHardwareInformation GetControllerHardwareInformation()
            {
                return this;
            }

            public bool HasSecureWipe()
            {
                return StandInSettings.Get("SecureWipe") == "true";
            }

            /// <summary>
            /// The wipe is reported to the handler once it is done, from another thread.
            /// </summary>
            public void InitiateSecureWipe(IReplyHandler replyHandler)
            {
                Dus.Trace2("COS: secure wipe started");
                Task.Run(() =>
                {
                    Dus.Trace2("COS: secure wipe done");
                    replyHandler.Done();
                });
            }

            public void RegisterResourceObserver(IResourceNotifications observer)
            {
                CosConnector.Observers.Add(observer);
            }

            public void UnregisterClient()
            {
                Dus.Trace2("COS: unregister client");
            }
        }
    }

    public static class CosConnector
    {
        /// <summary>
        /// The resource observers, which the local client stand-ins notify.
        /// </summary>
        internal static readonly List<IResourceNotifications> Observers = new List<IResourceNotifications>();

        public static Cos Connect()
        {
            return new Cos();
        }
    }
}
