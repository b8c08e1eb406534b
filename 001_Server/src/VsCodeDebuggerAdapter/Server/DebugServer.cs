/*
 * Runs the adapter as a TCP server that listens only on the loopback address. Each accepted client
 * gets its own DebugSession, which uses the connection's network stream for both reading and
 * writing.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using QuaveVel.Common;

namespace QuaveVel.VsCodeDebuggerAdapter.Server
{
    /// <summary>
    /// Debug adapter as a TCP server (--server=PORT): one debug session per client connection
    /// </summary>
    internal static class DebugServer
    {
        internal static async Task Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Logger.Log($"Debug Adapter waits for clients on port {port}");
            while (true)
            {
                // The accept loop never ends. Each client is served on its own discarded task, so
                // the next accept starts at once. The using blocks dispose the session, stream and
                // client when that client's Start returns.
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(async () =>
                {
                    Logger.Log("Debug Adapter client connected");
                    using (client)
                    using (NetworkStream stream = client.GetStream())
                    using (DebugSession session = new DebugSession(stream, stream))
                    {
                        await session.Start();
                    }
                    Logger.Log("Debug Adapter client session ended");
                });
            }
        }
    }
}
