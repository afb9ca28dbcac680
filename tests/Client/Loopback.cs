using System.Net;
using System.Net.Sockets;

namespace Tests.Client
{
    internal static class Loopback
    {
        // A port on 127.0.0.1 that nothing listens on, for a backend or HTTP listener the test starts
        internal static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
