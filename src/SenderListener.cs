using System.Threading;
using Ixvera.RR.ThriftInterface.Generated;
using tcp = Thrift.Transport;
using tProto = Thrift.Protocol;
using tServer = Thrift.Server;
using DUS = Ixvera.Proglibs.Dus.Dus;

namespace Ixvera.RR.Client
{
    public partial class Sender
    {
        /// <summary>
        /// Serves the master's commands to the receiver on ClientPort, with the binary protocol on a
        /// plain socket as the client side uses, from a thread of its own. The port listens before
        /// this returns, so the master can connect back as soon as the handshake reaches it.
        /// </summary>
        private void StartListenerThread(Receiver receiver)
        {
            var serverTransport = new tcp.Server.TServerSocketTransport(_mSettings.ClientPort, new Thrift.TConfiguration());
            serverTransport.Listen();
            _mThriftListener = new tServer.TThreadPoolAsyncServer(new ClientService.AsyncProcessor(receiver),
                serverTransport, new tcp.TTransportFactory(), new tProto.TBinaryProtocol.Factory());
            var listenerThread = new Thread(() => _mThriftListener.ServeAsync(CancellationToken.None).GetAwaiter().GetResult());
            listenerThread.IsBackground = true;
            listenerThread.Start();
            DUS.Trace2("Listening for the RRServer on port " + _mSettings.ClientPort);
        }
    }
}
