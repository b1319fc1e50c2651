// Runs the real module as the example host joins it, against the master stand-in, with settings,
// ports and a console log of its own per test.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ixvera.IFace.Pri2;
using Ixvera.RR.Client;
using Ixvera.RR.Master;
using Ixvera.StandIns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixvera.RR.Tests
{
    public sealed class Harness : IDisposable
    {
        private static readonly LogWriter Log = new LogWriter(Console.Out);

        public const string RRConfig = "1059=200\n1056=60000\n";
        public static readonly Phase[] StartPhases = { Phase.Init, Phase.Register, Phase.Connect, Phase.RecoverInternal, Phase.Prepare, Phase.Start };
        public static readonly Phase[] StopPhases = { Phase.InfraStop, Phase.Disconnect, Phase.Terminate };

        public readonly RRClientModule Module = new RRClientModule();
        public readonly LocalClients Clients = new LocalClients();
        public MasterStandIn Master;
        public readonly int ServerPort = FreePort();
        public readonly int ClientPort = FreePort();
        private readonly string _mSettingsFile;
        private readonly int _mLogStart;
        private readonly List<Phase> _mPhasesRun = new List<Phase>();

        static Harness()
        {
            Console.SetOut(Log);
        }

        /// <summary>
        /// The default stand-in settings with the given "key=value" overrides, and an RR config with
        /// free ports (none when rrConfig is null).
        /// </summary>
        public Harness(string rrConfig = RRConfig, params string[] settings)
        {
            var dir = Path.Combine(Path.GetTempPath(), "rr-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Persist", "RES_CTLRSVC_SETTINGS"));
            if (rrConfig != null)
            {
                File.WriteAllText(Path.Combine(dir, "Persist", "RES_CTLRSVC_SETTINGS", "RES_RR_CONFIG"),
                    $"1054={ServerPort}\n1055={ClientPort}\n" + rrConfig);
            }
            _mSettingsFile = Path.Combine(dir, "standin.settings");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin.settings"), _mSettingsFile);
            Environment.SetEnvironmentVariable("RR_STANDIN_SETTINGS", _mSettingsFile);
            foreach (var setting in settings)
            {
                Set(setting);
            }
            _mLogStart = Log.Count;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Changes one stand-in setting, "key=value"; the stand-ins read it from then on.
        /// </summary>
        public void Set(string setting)
        {
            var key = setting.Split('=')[0] + "=";
            File.WriteAllLines(_mSettingsFile, File.ReadAllLines(_mSettingsFile).Where(line => !line.StartsWith(key)).Concat(new[] { setting }));
        }

        public void Run(params Phase[] phases)
        {
            foreach (var phase in phases)
            {
                _mPhasesRun.Add(phase);
                Assert.True(Module.Run(phase, 10000), phase + " was not confirmed");
            }
        }

        /// <summary>
        /// Starts the master, then runs the module's phases up to Start.
        /// </summary>
        public Harness Start()
        {
            Master = new MasterStandIn();
            Run(StartPhases);
            return this;
        }

        /// <summary>
        /// The arguments of the master's index-th call of that name, once it came.
        /// </summary>
        public object[] WaitForCall(string name, int timeoutMs = 10000, int index = 0)
        {
            object[] args = null;
            Assert.True(SpinWait.SpinUntil(() => (args = Master.Calls.Where(c => c.Item1 == name).Select(c => c.Item2).Skip(index).FirstOrDefault()) != null, timeoutMs),
                name + " did not reach the master");
            return args;
        }

        public object[] WaitForClientCall(string client, string method, int timeoutMs = 10000)
        {
            object[] args = null;
            Assert.True(SpinWait.SpinUntil(() => (args = Clients.Received.Where(c => c.Item1 == client && c.Item2 == method).Select(c => c.Item3).FirstOrDefault()) != null, timeoutMs),
                method + " did not reach " + client);
            return args;
        }

        /// <summary>
        /// Whether a console line of this test holds the text, within the timeout.
        /// </summary>
        public bool Logged(string text, int timeoutMs = 10000)
        {
            return SpinWait.SpinUntil(() => Log.Since(_mLogStart).Any(line => line.Contains(text)), timeoutMs);
        }

        public int CountLogged(string text)
        {
            return Log.Since(_mLogStart).Count(line => line.Contains(text));
        }

        public void AssertLogged(string text, int timeoutMs = 10000)
        {
            Assert.True(Logged(text, timeoutMs), "not logged: " + text);
        }

        /// <summary>
        /// A module that started and was not stopped by its test is stopped, so that its watchdog
        /// does not go on into the next tests.
        /// </summary>
        public void Dispose()
        {
            if (_mPhasesRun.Contains(Phase.Start) && !_mPhasesRun.Contains(Phase.InfraStop))
            {
                Run(StopPhases);
            }
            Master?.Stop();
        }

        private class LogWriter : StringWriter
        {
            private readonly TextWriter _mOut;
            private readonly List<string> _mLines = new List<string>();

            public LogWriter(TextWriter output)
            {
                _mOut = output;
            }

            public int Count
            {
                get { lock (_mLines) return _mLines.Count; }
            }

            public List<string> Since(int start)
            {
                lock (_mLines) return _mLines.Skip(start).ToList();
            }

            public override void WriteLine(string value)
            {
                lock (_mLines) _mLines.Add(value);
                _mOut.WriteLine(value);
            }
        }
    }
}
