using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using QuaveVel.Common;

namespace VelreNia.JDWP
{
    public static class JDWPDBListener
    {
        public delegate void DBConnectedEventHandler(Socket connectedSocket);

        /// <summary>
        /// Raised on the accept task, not on the caller's thread, once for each accepted
        /// connection. If a handler throws, the catch in the accept loop closes the socket.
        /// Otherwise the socket stays open and belongs to the handler.
        /// </summary>
        public static event DBConnectedEventHandler DBConnected; 

        private static object _sLock = new object();

        private static bool _sKeepRunning = false;

        public static string HostAddress
        {
            get;
            set;
        }

        public static int StartPort
        {
            get;
            set;
        }

        public static int EndPort
        {
            get;
            set;
        }

        /// <summary>
        /// The port the listener got
        /// </summary>
        public static int Port
        {
            get;
            private set;
        }

        public static bool IsStarted
        {
            get;
            private set;
        }

        public static bool IsListening
        {
            get;
            private set;
        }

        public static bool IsAcceptingConnections
        {
            get;
            private set;
        }

        /// <summary>
        /// The TCP listener for DB connections
        /// </summary>
        private static TcpListener _sListener = null;

        public static bool _listenerStopped = false;

        /// <summary>
        /// Starts the TCP listener on the first available port of the configured range
        /// </summary>
        /// <returns>The port the listener was started on, -1 otherwise</returns>
        public static int StartListening()
        {
            int iPort = -1;
            // The outer check skips the lock on repeat calls. The inner check repeats it under the
            // lock because another thread may have set it meanwhile.
            if (!IsListening)
            {
                lock (_sLock)
                {
                    if (!IsListening)
                    {
                        // Set before the attempt, so a concurrent or repeated call returns -1
                        // without starting a second listener. It is reset on failure below.
                        IsListening = true;

                        using (new MethodLogger("JDWPDBListener - StartListening", "StartListening"))
                        {
                            if (_sListener != null)
                            {
                                Logger.Log("DB listener already started", "StartListening");

                                return iPort;
                            }
                            try
                            {
                                IsStarted = true;

                                _sKeepRunning = true;

                                Logger.Log("Starting DB listener", "StartListening");

                                // manage multiple ip issue for Ipv4 and Ipv6
                                IPAddress[] ipAddressList = null;

                                try
                                {
                                    // A failed lookup is only logged. The null list then raises
                                    // the wrong-address error below.
                                    ipAddressList = System.Net.Dns.GetHostAddresses(HostAddress);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Log("Error on starting DB listener", "StartListening");
                                    Logger.Log(ex, "StartListening");
                                }

                                // https://docs.microsoft.com/en-us/dotnet/api/system.net.iphostentry.hostname?view=netcore-3.1#remarks
                                // DNS.GetHostEntry returns a nullable collection, having found no matches.
                                // When that collection has no items, it's an invalid host - throw an exception.
                                // Do not suspend or return null. Raise the exception.
                                if (ipAddressList == null || ipAddressList.Length == 0)
                                {
                                    throw new Exception(QuaveVelResourceManager.GetString(QuaveVelStringIds.PlsqlDebuggerWrongIPAddress));
                                }

                                // try with each ip until it finds the one that works
                                foreach (var ipAddress in ipAddressList)
                                {
                                    // The null check ends the search at the first address that
                                    // bound, since the break only leaves the port loop. Addresses
                                    // of other families are skipped.
                                    if (_sListener == null && (ipAddress.AddressFamily == AddressFamily.InterNetwork || ipAddress.AddressFamily == AddressFamily.InterNetworkV6))
                                    {
                                        // Inclusive range: StartPort 4000 and EndPort 4002 try
                                        // 4000, 4001 and 4002. If StartPort is above EndPort
                                        // nothing is tried, and the no-port error follows.
                                        for (int port = StartPort; port <= EndPort; port++)
                                        {
                                            try
                                            {
                                                _sListener = new TcpListener(ipAddress, port);
                                                _sListener.Start();
                                                iPort = port;
                                                Port = port;

                                                // it worked. 
                                                break;
                                            }
                                            catch (SocketException)
                                            {
                                                // Failed - Address already being used, try another port
                                                _sListener = null;
                                            }
                                        }
                                    }
                                }
                                // if no port was found
                                if (_sListener == null)
                                {
                                    throw new Exception(string.Format(QuaveVelResourceManager.GetString(QuaveVelStringIds.PlsqlDebuggerNoPortAvailable),StartPort, EndPort));
                                }
                            }
                            catch (Exception ex)
                            {
                                // Cleanup from any parts that were created before the error.
                                if (_sListener != null)
                                {
                                    // This catch also receives the wrong-address and no-port
                                    // errors thrown above. Their text reaches the caller after the
                                    // failed-to-start message. The state is reset so a later
                                    // StartListening can try again.
                                    _sListener.Stop();
                                }
                                _sListener = null;
                                IsStarted = false;
                                IsListening = false;

                                Logger.Log(ex, "StartListening");

                                throw new System.Exception($"{QuaveVelResourceManager.GetString(QuaveVelStringIds.PlsqlDebuggerFailedToStart)} {ex.Message}");

                            }
                        }
                    }
                }
            }
            // Also -1 when listening had already started.
            return iPort;
        }
        /// <summary>
        /// Starting listening for DB connections.
        /// 
        /// Prerequisites:
        ///  - The listener was started by StartListening()
        /// </summary>
        public static void StartAcceptingConnections()
        {
            Exception error = null;
            if (!IsAcceptingConnections)
            {
                lock (_sLock)
                {
                    try
                    {
                        if (!IsAcceptingConnections)
                        {
                            // Set before the task starts, so a second call cannot start another
                            // accept loop. It is cleared when a connection is accepted or the
                            // accept fails.
                            IsAcceptingConnections = true;
                            // listen again at once (a later session): the database may connect as soon as it learns the port
                            if (_listenerStopped)
                            {
                                // The listener keeps its endpoint, so restarting binds the same
                                // Port the database was given before.
                                _sListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                                _sListener.Start();
                                _listenerStopped = false;
                            }

                            // start an async task.
                            Task.Run(async () =>
                            {
                                Logger.Log("Start accepting connections on the listener socket", "StartAcceptingConnections");
                                // Stop() clears this flag and also stops the listener. A pending
                                // accept then fails, so the loop usually ends through the catch
                                // below rather than through this check.
                                while (_sKeepRunning)
                                {
                                    Socket connectedSocket = null;
                                    try
                                    {
                                        if (_listenerStopped)
                                        {
                                            _sListener.Start();
                                            _listenerStopped = false;
                                        }
                                        connectedSocket = await _sListener.AcceptSocketAsync();
                                        if (connectedSocket != null)
                                        {
                                            Logger.Log("Accepted connection from a DB client", "StartAcceptingConnections");
                                            
                                            //accepted the connection from DB. Stop to listen for any more connection 
                                            _sListener.Stop();
                                            _listenerStopped = true;
                                            IsAcceptingConnections = false;

                                            // Local copy, so an unsubscribe between the null check
                                            // and the call cannot leave a null delegate.
                                            DBConnectedEventHandler handlers = DBConnected;
                                            if (handlers != null)
                                            {
                                                handlers(connectedSocket);
                                            }
                                            break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Error("Error in StartAcceptingConnections");
                                        Logger.Log(ex, "StartAcceptingConnections");

                                        IsAcceptingConnections = false;
                                        if (connectedSocket != null)
                                        {
                                            connectedSocket.Close();
                                            connectedSocket.Dispose();
                                        }
                                        // The rethrow ends the task. IsAcceptingConnections is
                                        // already false, so the next call starts a new loop.
                                        throw;
                                    }
                                    connectedSocket = null;
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in StartAcceptingConnections");
                        Logger.Log(ex, "StartAcceptingConnections");

                        error = ex;
                    }
                }

                if (error != null)
                {
                    throw error;
                }
            }
        }

        /// <summary>
        /// Stops the TCP listener
        /// </summary>
        public static void Stop()
        {
            lock (_sLock)
            {
                Logger.Log("Stopping DB listener.", "Stop");

                // Without a prior start there may be no listener, so nothing is stopped.
                if (IsStarted)
                {
                    _sKeepRunning = false;

                    _sListener.Stop();

                    IsStarted = false;
                }
            }
        }
    }
}
