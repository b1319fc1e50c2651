// Stand-in for the master controller (RR server): listens on ServerPort and prints every
// ServerService call; on the handshake it connects back to the client's ClientPort and sends
// EnterPri2Connect; it answers RequestSecuritySettings with SynchronizeSecuritySettings, the admin
// password encrypted for the client's public key. Ports come from the RR config that Persist serves.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixvera.IFace.Persisti;
using Ixvera.RR.ThriftInterface.Generated;
using Ixvera.StandIns;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Thrift;
using Thrift.Protocol;
using Thrift.Server;
using Thrift.Transport;
using Thrift.Transport.Client;
using Thrift.Transport.Server;

namespace Ixvera.RR.Master
{
    public class MasterStandIn : ServerService.IAsync, ITServerEventHandler
    {
        /// <summary>
        /// Every ServerService call that arrived: its name and arguments.
        /// </summary>
        public readonly ConcurrentQueue<Tuple<string, object[]>> Calls = new ConcurrentQueue<Tuple<string, object[]>>();

        private readonly int _mClientPort;
        private readonly TServer _mServer;
        private readonly List<TTransport> _mConnections = new List<TTransport>();
        private readonly object _mClientLock = new object();
        private ClientService.Client _mClient;
        private int _mSeq;

        public MasterStandIn()
        {
            var config = PersistConnector.Connect().RegisterClient("RRServer")
                .GetResourceByPath("RES_CTLRSVC_SETTINGS/RES_RR_CONFIG", out _);
            _mClientPort = config.GetIntAttribute(1055);
            _mServer = new TThreadPoolAsyncServer(new ServerService.AsyncProcessor(this),
                new TServerSocketTransport(config.GetIntAttribute(1054), new TConfiguration()),
                new TTransportFactory(), new TBinaryProtocol.Factory());
            _mServer.SetEventHandler(this);
            new Thread(() => _mServer.ServeAsync(CancellationToken.None).GetAwaiter().GetResult()) { IsBackground = true }.Start();
            Console.WriteLine("master: listening on port " + config.GetIntAttribute(1054));
        }

        /// <summary>
        /// Stops listening and drops the client's connection, as a master that ends does.
        /// </summary>
        public void Stop()
        {
            _mServer.Stop();
            lock (_mConnections)
            {
                _mConnections.ForEach(connection => connection.Close());
            }
        }

        public Task<object> CreateContextAsync(TProtocol input, TProtocol output, CancellationToken cancellationToken)
        {
            lock (_mConnections)
            {
                _mConnections.Add(input.Transport);
            }
            return Task.FromResult<object>(null);
        }

        public Task PreServeAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task DeleteContextAsync(object serverContext, TProtocol input, TProtocol output, CancellationToken cancellationToken) => Task.CompletedTask;
        public Task ProcessContextAsync(object serverContext, TTransport transport, CancellationToken cancellationToken) => Task.CompletedTask;

        /// <summary>
        /// Sends a ClientService command to the client, one at a time, and waits for its end.
        /// </summary>
        public void Send(Func<ClientService.Client, int, Task> command)
        {
            lock (_mClientLock)
            {
                command(_mClient, _mSeq++).GetAwaiter().GetResult();
            }
        }

        public T Send<T>(Func<ClientService.Client, int, Task<T>> command)
        {
            Task<T> task = null;
            Send((client, seq) => (Task)(task = command(client, seq)));
            return task.Result;
        }

        /// <summary>
        /// A typed line: the command's name, then its arguments after seq as a JSON array.
        /// </summary>
        public string Command(string line)
        {
            try
            {
                var parts = line.Trim().Split(new[] { ' ' }, 2);
                var method = typeof(ClientService.Client).GetMethod(parts[0]) ?? throw new ArgumentException("unknown command " + parts[0]);
                var args = parts.Length > 1 ? JArray.Parse(parts[1]) : new JArray();
                var parameters = method.GetParameters();
                Task task = null;
                Send((client, seq) => task = (Task)method.Invoke(client, parameters.Select((p, i) =>
                    i == 0 ? seq : i == parameters.Length - 1 ? CancellationToken.None : args[i - 1].ToObject(p.ParameterType)).ToArray()));
                return method.ReturnType.IsGenericType
                    ? "result: " + JsonConvert.SerializeObject(task.GetType().GetProperty("Result").GetValue(task), new StringEnumConverter())
                    : "done";
            }
            catch (Exception e)
            {
                return "error: " + (e.InnerException ?? e).Message;
            }
        }

        private Task Got(string name, params object[] args)
        {
            Console.WriteLine($"master <- {name} {JsonConvert.SerializeObject(args, new StringEnumConverter())}");
            Calls.Enqueue(Tuple.Create(name, args));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs a call back to the client after the current call has been answered.
        /// </summary>
        private void After(Action action)
        {
            Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.WriteLine("master: " + e.Message);
                }
            });
        }

        public Task SetupRRNetworkConnection(int seq, string serverSessionId, string localCmdIp, SoftwareVersion version, CancellationToken cancellationToken = default)
        {
            After(() =>
            {
                lock (_mClientLock)
                {
                    var transport = new TSocketTransport(localCmdIp, _mClientPort, false, new TConfiguration());
                    transport.OpenAsync(CancellationToken.None).GetAwaiter().GetResult();
                    _mClient = new ClientService.Client(new TBinaryProtocol(transport));
                }
                Send((client, s) => client.EnterPri2Connect(s));
            });
            return Got(nameof(SetupRRNetworkConnection), seq, serverSessionId, localCmdIp, version);
        }

        public Task RequestSecuritySettings(int seq, ClientInformation info, CancellationToken cancellationToken = default)
        {
            After(() => Send((client, s) => client.SynchronizeSecuritySettings(s, SecuritySettingsFor(info.PublicKey))));
            return Got(nameof(RequestSecuritySettings), seq, info);
        }

        /// <summary>
        /// The admin password encrypted with AES-CBC under the key that ECDH with the client's
        /// public key derives, and a random IV.
        /// </summary>
        private static SecuritySettings SecuritySettingsFor(byte[] clientPublicKey)
        {
            var master = new ECDiffieHellmanCng();
            using (var aes = new AesCryptoServiceProvider())
            {
                aes.Key = master.DeriveKeyMaterial(CngKey.Import(clientPublicKey, CngKeyBlobFormat.EccPublicBlob));
                aes.GenerateIV();
                var password = Encoding.UTF8.GetBytes(StandInSettings.Get("AdminPassword"));
                return new SecuritySettings
                {
                    PublicKeyServer = master.PublicKey.ToByteArray(),
                    Iv = aes.IV,
                    EncryptedPassword = aes.CreateEncryptor().TransformFinalBlock(password, 0, password.Length),
                    TimeZone = StandInSettings.Get("TimeZone"),
                    EnableSolidify = StandInSettings.Get("EnableSolidify") == "true"
                };
            }
        }

        public Task Ping(int seq, CancellationToken cancellationToken = default) => Got(nameof(Ping), seq);
        public Task Pri2ConnectCompleted(int seq, ClientInformation info, CancellationToken cancellationToken = default) => Got(nameof(Pri2ConnectCompleted), seq, info);
        public Task EnterPri2ConnectFailed(int seq, string serverSessionId, HandicapReason reason, CancellationToken cancellationToken = default) => Got(nameof(EnterPri2ConnectFailed), seq, serverSessionId, reason);
        public Task Pri2StopCompleted(int seq, string serverSessionId, CancellationToken cancellationToken = default) => Got(nameof(Pri2StopCompleted), seq, serverSessionId);
        public Task NotifyResourceUpdates(int seq, string ripUnitId, List<ResourceUpdate> updateList, CancellationToken cancellationToken = default) => Got(nameof(NotifyResourceUpdates), seq, ripUnitId, updateList);
        public Task BitmapCompleted(int seq, int frameId, int bitmapId, string ripUnitId, bool blackOnly, string sessionId, CancellationToken cancellationToken = default) => Got(nameof(BitmapCompleted), seq, frameId, bitmapId, ripUnitId, blackOnly, sessionId);
        public Task TBRegisterBitmapClient(int seq, string serverSessionId, string sessionId, string clientName, CancellationToken cancellationToken = default) => Got(nameof(TBRegisterBitmapClient), seq, serverSessionId, sessionId, clientName);
        public Task TBRegisterConfigClient(int seq, string serverSessionId, string sessionId, string clientName, CancellationToken cancellationToken = default) => Got(nameof(TBRegisterConfigClient), seq, serverSessionId, sessionId, clientName);
        public Task BlackpointCompensationSet(int seq, string sessionId, CancellationToken cancellationToken = default) => Got(nameof(BlackpointCompensationSet), seq, sessionId);
        public Task CurrentProcessingAborted(int seq, string sessionId, CancellationToken cancellationToken = default) => Got(nameof(CurrentProcessingAborted), seq, sessionId);
        public Task TbmStarted(int seq, string sessionId, CancellationToken cancellationToken = default) => Got(nameof(TbmStarted), seq, sessionId);
        public Task TbmStopped(int seq, string sessionId, CancellationToken cancellationToken = default) => Got(nameof(TbmStopped), seq, sessionId);
        public Task GetConfigInfo(int seq, string sessionId, CancellationToken cancellationToken = default) => Got(nameof(GetConfigInfo), seq, sessionId);
        public Task DRIPIRegisterClient(int seq, string serverSessionId, string sessionId, CancellationToken cancellationToken = default) => Got(nameof(DRIPIRegisterClient), seq, serverSessionId, sessionId);
        public Task BitmapSurfaceCompleted(int seq, string ipAddress, int bitmapId, int jobId, int surfaceId, BitmapColorType colorType, string sessionId, CancellationToken cancellationToken = default) => Got(nameof(BitmapSurfaceCompleted), seq, ipAddress, bitmapId, jobId, surfaceId, colorType, sessionId);
        public Task JobCompleted(int seq, int jobId, string sessionId, CancellationToken cancellationToken = default) => Got(nameof(JobCompleted), seq, jobId, sessionId);
        public Task JobAborted(int seq, int jobId, string errorMessage, string sessionId, CancellationToken cancellationToken = default) => Got(nameof(JobAborted), seq, jobId, errorMessage, sessionId);
        public Task JobStarted(int seq, int jobId, string sessionId, CancellationToken cancellationToken = default) => Got(nameof(JobStarted), seq, jobId, sessionId);
        public Task BAMIRegisterClient(int seq, string ripUnitId, string serverSessionId, CancellationToken cancellationToken = default) => Got(nameof(BAMIRegisterClient), seq, ripUnitId, serverSessionId);
        public Task BitmapCreated(int seq, string serverSessionId, int bitmapId, string ripUnitId, CancellationToken cancellationToken = default) => Got(nameof(BitmapCreated), seq, serverSessionId, bitmapId, ripUnitId);
        public Task BitmapsDeleted(int seq, string serverSessionId, List<BitmapIdData> idList, CancellationToken cancellationToken = default) => Got(nameof(BitmapsDeleted), seq, serverSessionId, idList);
        public Task BitmapDeleted(int seq, string serverSessionId, int bitmapId, string ripUnitId, CancellationToken cancellationToken = default) => Got(nameof(BitmapDeleted), seq, serverSessionId, bitmapId, ripUnitId);
        public Task BitmapsRecovered(int seq, string serverSessionId, List<BitmapIdData> idList, bool allBitmapsRecovered, CancellationToken cancellationToken = default) => Got(nameof(BitmapsRecovered), seq, serverSessionId, idList, allBitmapsRecovered);
        public Task RSIRegisterClient(int seq, string serverSessionId, CancellationToken cancellationToken = default) => Got(nameof(RSIRegisterClient), seq, serverSessionId);
        public Task SecureWipeDone(int seq, string serverSessionId, WipeResult result, CancellationToken cancellationToken = default) => Got(nameof(SecureWipeDone), seq, serverSessionId, result);
    }
}
