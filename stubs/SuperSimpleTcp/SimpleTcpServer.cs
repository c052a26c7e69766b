// Stand-in for the SuperSimpleTcp package (SimpleTcpServer and its events), which is not served here:
// a small TCP server on a TcpListener with the members the driver calls.
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SuperSimpleTcp
{
    public enum DisconnectReason
    {
        Normal,
        Shutdown
    }

    public class ConnectionEventArgs : EventArgs
    {
        public string IpPort { get; private set; }
        public DisconnectReason Reason { get; private set; }

        public ConnectionEventArgs(string ipPort, DisconnectReason reason = DisconnectReason.Normal)
        {
            IpPort = ipPort;
            Reason = reason;
        }
    }

    public class DataReceivedEventArgs : EventArgs
    {
        public string IpPort { get; private set; }
        public ArraySegment<byte> Data { get; private set; }

        public DataReceivedEventArgs(string ipPort, ArraySegment<byte> data)
        {
            IpPort = ipPort;
            Data = data;
        }
    }

    public class SimpleTcpServerEvents
    {
        public event EventHandler<ConnectionEventArgs> ClientConnected;
        public event EventHandler<ConnectionEventArgs> ClientDisconnected;
        public event EventHandler<DataReceivedEventArgs> DataReceived;

        internal void OnClientConnected(object sender, ConnectionEventArgs e) => ClientConnected?.Invoke(sender, e);
        internal void OnClientDisconnected(object sender, ConnectionEventArgs e) => ClientDisconnected?.Invoke(sender, e);
        internal void OnDataReceived(object sender, DataReceivedEventArgs e) => DataReceived?.Invoke(sender, e);
    }

    /// <summary>
    /// Listens on "ip:port"; each client is known by its remote "ip:port". Events run on the
    /// client's reading thread.
    /// </summary>
    public class SimpleTcpServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly ConcurrentDictionary<string, TcpClient> _clients = new ConcurrentDictionary<string, TcpClient>();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        public SimpleTcpServerEvents Events { get; } = new SimpleTcpServerEvents();
        public bool IsListening { get; private set; }

        public SimpleTcpServer(string ipPort)
        {
            var colon = ipPort.LastIndexOf(':');
            _listener = new TcpListener(IPAddress.Parse(ipPort.Substring(0, colon)), int.Parse(ipPort.Substring(colon + 1)));
        }

        public void Start()
        {
            _listener.Start();
            IsListening = true;
            Task.Run(AcceptClients);
        }

        public void Send(string ipPort, byte[] data)
        {
            TcpClient client;
            if (!_clients.TryGetValue(ipPort, out client))
            {
                // SuperSimpleTcp throws an InvalidOperationException when the server is already
                // listening. This stub doesn't check, so a second Start fails in TcpListener
                // instead.
                throw new ArgumentException("Client " + ipPort + " is not connected.");
            }
            var stream = client.GetStream();
            lock (client)
            {
                stream.Write(data, 0, data.Length);
            }
        }

        private async Task AcceptClients()
        {
            while (!_cancel.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_cancel.Token);
                }
                catch (Exception)
                {
                    return;
                }
                var ipPort = client.Client.RemoteEndPoint.ToString();
                _clients[ipPort] = client;
                Events.OnClientConnected(this, new ConnectionEventArgs(ipPort));
                _ = Task.Run(() => ReadClient(ipPort, client));
            }
        }

        private async Task ReadClient(string ipPort, TcpClient client)
        {
            var buffer = new byte[65536];
            try
            {
                var stream = client.GetStream();
                while (true)
                {
                    var read = await stream.ReadAsync(buffer, 0, buffer.Length, _cancel.Token);
                    if (read == 0)
                    {
                        break;
                    }
                    var data = new byte[read];
                    Array.Copy(buffer, data, read);
                    Events.OnDataReceived(this, new DataReceivedEventArgs(ipPort, new ArraySegment<byte>(data)));
                }
            }
            catch (Exception)
            {
            }

            TcpClient removed;
            if (_clients.TryRemove(ipPort, out removed))
            {
                client.Dispose();
                Events.OnClientDisconnected(this, new ConnectionEventArgs(ipPort, _cancel.IsCancellationRequested ? DisconnectReason.Shutdown : DisconnectReason.Normal));
            }
        }

        /// <summary>
        /// Stops listening and drops every client.
        /// </summary>
        public void Dispose()
        {
            _cancel.Cancel();
            IsListening = false;
            _listener.Stop();
            foreach (var ipPort in _clients.Keys)
            {
                TcpClient client;
                if (_clients.TryRemove(ipPort, out client))
                {
                    client.Dispose();
                    Events.OnClientDisconnected(this, new ConnectionEventArgs(ipPort, DisconnectReason.Shutdown));
                }
            }
        }
    }
}
