/*
 * Tracks whether one host answers a ping and traces only changes in that answer. The constructor
 * pings once, stores the result and traces it; each later CheckPingChanges call pings again and
 * traces and stores the new result only when it differs from the stored one.
 */
using System;
using System.Net.NetworkInformation;
using Ixvera.Proglibs.Dus;

namespace Ixvera.RR.Client
{
  public class PingIpAddress
  {
    private readonly string _mMasterIpAddress;

    private bool _mPingResult;

    public PingIpAddress(string masterIpAddress)
    {
      Dus.Trace2();
      _mMasterIpAddress = masterIpAddress;
      _mPingResult = Ping2Host();
      LogPingResult(_mPingResult);
    }

    public void CheckPingChanges()
    {
      Dus.Trace3();
      var currentPingResult = Ping2Host();

      // A host that stays unreachable is traced once, not on every check.
      if (currentPingResult != _mPingResult)
      {
        LogPingResult(currentPingResult);
        _mPingResult = currentPingResult;
      }
    }

    public bool Ping2Host()
    {
        bool pingResult = false;
        using (var pinger = new System.Net.NetworkInformation.Ping())
        {
            // Any exception from Send, like any status other than Success, leaves the result
            // false, so errors count as an unreachable host.
            try
            {
                PingReply reply = pinger.Send(_mMasterIpAddress);

                if (reply.Status == IPStatus.Success)
                {
                    pingResult = true;
                }
            }
            catch (Exception)
            {
                Dus.Trace3("ping fails");
            }
        }

      return (pingResult);
    }

    private void LogPingResult(bool result)
    {
      if (result)
      {
        Dus.Trace2("Ping to " + _mMasterIpAddress + " succeeds");
      }
      else
      {
        Dus.Trace2("Ping to " + _mMasterIpAddress + " fails");
      }
    }
  }
}
