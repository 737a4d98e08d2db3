// Stand-in for Xam.Plugin.Connectivity (not the real library): connected while this machine has a
// network interface up (loopback counts); a remote is reachable when a TCP connect to it succeeds.
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
        Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000);
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new Connectivity();

        sealed class Connectivity : IConnectivity
        {
            /// <summary>
            /// Loopback counts, so this is true even without an outside network; the real plugin
            /// reports whether the device has network access.
            /// </summary>
            public bool IsConnected => NetworkInterface.GetAllNetworkInterfaces()
                .Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback);

            public async Task<bool> IsRemoteReachable(string host, int port = 80, int msTimeout = 5000)
            {
                using (var client = new TcpClient())
                {
                    try
                    {
                        var connect = client.ConnectAsync(host, port);
                        return await Task.WhenAny(connect, Task.Delay(msTimeout)) == connect && client.Connected;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
        }
    }
}
