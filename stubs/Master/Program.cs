// Stand-in for the master controller (RR server): serves ServerService and sends the ClientService
// commands typed on standard input, one a line: the command's name, then its arguments (without
// seq) as a JSON array, e.g. `Shutdown ["Reboot"]`.
using System;
using System.Threading;

namespace Ixvera.RR.Master
{
    public static class Program
    {
        public static void Main()
        {
            var master = new MasterStandIn();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine(master.Command(line));
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
