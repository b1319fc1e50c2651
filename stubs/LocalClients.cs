// Stand-ins for the RIP unit's own programs that use the module's IPC servers: TBSI bitmap and
// config clients, DRIPI bitmap surface providers, the BAMI client (bitmap manager), the RSI client,
// and COS resource notifications. Each prints the calls it gets; their own calls come from lines:
//   tbsi RegisterBitmapClient ["Engine1"]       tbsi RegisterConfigClient ["Config1"]
//   dripi RegisterBitmapSurfaceProvider ["Provider1"]
//   bami RegisterClient ["<rip unit id>"]       rsi RegisterClient []
//   cos NotifyResourceUpdates [[{"ResourceName":"RS_SOFTWARE","Status":"RS_STABLE"}]]
//   bami BitmapCreated [7, "<rip unit id>", "<path of the bitmap's file>"]
//   <registered name> <session method> [arguments...], e.g. Engine1 BitmapCompleted [1, 7, "RU", false]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ixvera.IFace.Bami;
using Ixvera.IFace.Bmmi;
using Ixvera.IFace.Cosi;
using Ixvera.IFace.Dripi;
using Ixvera.IFace.Rsi;
using Ixvera.IFace.Tbsi;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Ixvera.StandIns
{
    public class LocalClients
    {
        /// <summary>
        /// Every call a local client got: its name, the method and the arguments.
        /// </summary>
        public readonly ConcurrentQueue<Tuple<string, string, object[]>> Received = new ConcurrentQueue<Tuple<string, string, object[]>>();

        private readonly Dictionary<string, object> _mSessions = new Dictionary<string, object>();
        private readonly Dictionary<string, string> _mBitmapFiles = new Dictionary<string, string>();

        /// <summary>
        /// Runs one line; returns what to print.
        /// </summary>
        public string Command(string line)
        {
            var parts = line.Trim().Split(new[] { ' ' }, 3);
            var name = parts[0];
            var method = parts.Length > 1 ? parts[1] : "";
            var args = parts.Length > 2 ? JArray.Parse(parts[2]) : new JArray();
            try
            {
                switch (name + " " + method)
                {
                    case "tbsi RegisterBitmapClient":
                        _mSessions[(string)args[0]] = TbsiConnector.Server.RegisterBitmapClient(new Client(this, (string)args[0]), (string)args[0]);
                        return "registered " + args[0];
                    case "tbsi RegisterConfigClient":
                        _mSessions[(string)args[0]] = TbsiConnector.Server.RegisterConfigClient(new Client(this, (string)args[0]), (string)args[0]);
                        return "registered " + args[0];
                    case "dripi RegisterBitmapSurfaceProvider":
                        _mSessions[(string)args[0]] = DistributedRipConnector.Server.RegisterBitmapSurfaceProvider(new Client(this, (string)args[0]));
                        return "registered " + args[0];
                    case "bami RegisterClient":
                        _mSessions[name] = BamiServerConnector.Server.RegisterClient((string)args[0], new Client(this, name));
                        return "registered " + name;
                    case "rsi RegisterClient":
                        _mSessions[name] = RSiServerConnector.Server.RegisterClient(new Client(this, name));
                        return "registered " + name;
                    case "cos NotifyResourceUpdates":
                        foreach (var observer in CosConnector.Observers)
                        {
                            observer.NotifyResourceUpdates(args[0].ToObject<List<ResourceUpdate>>());
                        }
                        return "notified";
                    case "bami BitmapCreated":
                        _mBitmapFiles[args[1] + "/" + args[0]] = (string)args[2];
                        args.RemoveAt(2);
                        break;
                }
                var session = _mSessions[name];
                var target = session.GetType().GetMethod(method);
                var values = target.GetParameters().Select((p, i) => args[i].ToObject(p.ParameterType)).ToArray();
                var result = target.Invoke(session, values);
                return target.ReturnType == typeof(void) ? "done" : JsonConvert.SerializeObject(result, new StringEnumConverter());
            }
            catch (Exception e)
            {
                return "error: " + (e.InnerException ?? e).Message;
            }
        }

        /// <summary>
        /// One local client of any kind: it prints and records each call, and the BAMI client
        /// answers AttachBitmap and OpenBitmap from the bitmaps it announced.
        /// </summary>
        private class Client : ITransactionBitmapClient, ITransactionConfigClient, IBitmapSurfaceProvider, IBamiClient, IRsiClient
        {
            private readonly LocalClients _mClients;
            private readonly string _mName;

            public Client(LocalClients clients, string name)
            {
                _mClients = clients;
                _mName = name;
            }

            private void Got(string method, params object[] args)
            {
                Console.WriteLine($"{_mName} <- {method} {JsonConvert.SerializeObject(args, new StringEnumConverter())}");
                _mClients.Received.Enqueue(Tuple.Create(_mName, method, args));
            }

            private System.IO.FileInfo BitmapFile(int bitmapId, string ripUnitId)
            {
                if (!_mClients._mBitmapFiles.TryGetValue(ripUnitId + "/" + bitmapId, out var path))
                {
                    throw new KeyNotFoundException("Unknown bitmap " + ripUnitId + "/" + bitmapId);
                }
                return new System.IO.FileInfo(path);
            }

            public void SetBlackpointCompensation(BlackpointCompensation bpc) { Got(nameof(SetBlackpointCompensation), bpc); }
            public void AbortCurrentProcessing() { Got(nameof(AbortCurrentProcessing)); }
            public void ReleaseBitmap(int frameId, int bitmapId, string ripUnitId) { Got(nameof(ReleaseBitmap), frameId, bitmapId, ripUnitId); }
            public void SetConfigInfo(ConfigInfo configInfo) { Got(nameof(SetConfigInfo), configInfo); }
            public void Initialize(GlobalParams global) { Got(nameof(Initialize), global); }
            public void CreateJob(int jobId, JobParams job) { Got(nameof(CreateJob), jobId, job); }
            public void CreateBitmapSurface(int surfaceId, FrameParams frame, List<PlacedObject> objects) { Got(nameof(CreateBitmapSurface), surfaceId, frame, objects); }
            public void CloseJob() { Got(nameof(CloseJob)); }
            public void AbortJob(int jobId) { Got(nameof(AbortJob), jobId); }
            public void ClearBitmapPersistency(int bitmapId, string ripUnitId) { Got(nameof(ClearBitmapPersistency), bitmapId, ripUnitId); }
            public void ClearBitmapsPersistency(List<BitmapIdData> ids) { Got(nameof(ClearBitmapsPersistency), ids); }
            public void SetBitmapPersistency(int bitmapId, string ripUnitId) { Got(nameof(SetBitmapPersistency), bitmapId, ripUnitId); }
            public void SetBitmapsPersistency(List<BitmapIdData> ids) { Got(nameof(SetBitmapsPersistency), ids); }
            public void CloseBitmap(int bitmapId, string ripUnitId) { Got(nameof(CloseBitmap), bitmapId, ripUnitId); }
            public void SetEShredConfiguration(Configuration config) { Got(nameof(SetEShredConfiguration), config); }

            // DRIPI's ReleaseBitmap(surfaceId, ...) and BAMI's ReleaseBitmap(bitmapId, ripUnitId).
            void IBitmapSurfaceProvider.ReleaseBitmap(int surfaceId, int bitmapId, string ripUnitId) { Got("ReleaseBitmap", surfaceId, bitmapId, ripUnitId); }
            void IBamiClient.ReleaseBitmap(int bitmapId, string ripUnitId) { Got("ReleaseBitmap", bitmapId, ripUnitId); }

            public BitmapInfo AttachBitmap(int bitmapId, string ripUnitId)
            {
                Got(nameof(AttachBitmap), bitmapId, ripUnitId);
                var file = BitmapFile(bitmapId, ripUnitId);
                return new BitmapInfo { BitmapId = bitmapId, RipUnitId = ripUnitId, Size = file.Length, SizeCompressed = file.Length };
            }

            public Ixvera.IFace.Bmmi.FileInfo OpenBitmap(int bitmapId, string ripUnitId, OpenMode openMode)
            {
                Got(nameof(OpenBitmap), bitmapId, ripUnitId, openMode);
                var file = BitmapFile(bitmapId, ripUnitId);
                return new Ixvera.IFace.Bmmi.FileInfo { FileName = file.FullName, BitmapOffset = 0, BitmapSize = file.Length };
            }
        }
    }
}
