// The host's part: creates RRClientModule, runs its start phases in order, each once the one before
// was confirmed; then hands the lines of standard input to the local client stand-ins, and at its
// end runs the stop phases.
using System;
using Ixvera.IFace.Pri2;
using Ixvera.RR.Client;
using Ixvera.StandIns;

namespace Ixvera.RR.Example
{
    public static class Program
    {
        public static void Main()
        {
            var module = new RRClientModule();
            foreach (var phase in new[] { Phase.Init, Phase.Register, Phase.Connect, Phase.RecoverInternal, Phase.Prepare, Phase.Start })
            {
                module.Run(phase);
            }

            var localClients = new LocalClients();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine(localClients.Command(line));
                }
            }

            foreach (var phase in new[] { Phase.InfraStop, Phase.Disconnect, Phase.Terminate })
            {
                module.Run(phase);
            }
        }
    }
}
