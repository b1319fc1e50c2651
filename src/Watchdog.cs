/*
 * Periodically pings the server while no remote call is in progress. The timer starts disabled,
 * and Sender's InvokeRemote stops and restarts it around each call. Each tick checks ping changes
 * on the server address and queues a Sender.Ping.
 */
using System.Threading;
using DUS = Ixvera.Proglibs.Dus.Dus;

namespace Ixvera.RR.Client
{
    public class Watchdog
    {
        private readonly Sender sender;
        private readonly Timer timer;
        private readonly PingIpAddress pingAddress;

        private readonly int timeOut;

        public Watchdog(Sender sender, Settings settings)
        {
            this.sender = sender;
            timeOut = settings.WatchdogTimer;
            pingAddress = new PingIpAddress(settings.ServerIP);
            DUS.Trace2($"Initialized timeOut:{timeOut} server address:{settings.ServerIP}");
            // The Watchdog is passed in as the timer state, and the callback reads its fields from
            // that state.
            timer = new Timer(state =>
            {
                Watchdog watchdog = state as Watchdog;
                DUS.Trace3("sending Ping to Master");
                watchdog.pingAddress.CheckPingChanges();
                watchdog.sender.Ping();
            }, this, Timeout.Infinite, Timeout.Infinite);
        }

        public void Stop()
        {
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Start()
        {
            // The first tick comes after WatchdogTimer milliseconds, and later ticks repeat at the
            // same interval until Stop or End.
            timer.Change(timeOut, timeOut);
        }

        public void End()
        {
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

    }

}
