/*
 * Builds the settings for a database debugging session from a VS Code attach or launch request and
 * makes sure the shared JDWP listener is accepting database connections. Launch requests also read
 * query parameters from the entry script to fill in the session, connection and object identity.
 * The listener is process-wide static state: the first initializer configures and starts it, and
 * later ones reuse the port it already holds. InitializeSession then copies stop-on-entry and the
 * entry script onto a session and points the session back at this initializer.
 */
using VelreNia.JDWP;
using QuaveVel.Common;
using QuaveVel.DebugAdapterProtocol;
using QuaveVel.DebugAdapterProtocol.Requests;

namespace QuaveVel.VsCodeDebuggerAdapter.Server {
    internal class DatabaseDebuggingSessionInitializer {
        internal string _hostAddress;
        internal int _startPort;
        internal int _endPort;
        internal int _connectedPort;
        private string _entryScript;
        private bool _stopOnEntry;
        internal string _sessionId;
        internal string _connectionUri;
        internal string _objectType;
        internal string _schemaName;
        internal string _objectName;
        internal string _connectionName;

        /// <summary>
        /// Attach leaves the entry script and all query-derived fields null, and _connectedPort
        /// stays 0 unless InitialSetup assigns it.
        /// </summary>
        internal DatabaseDebuggingSessionInitializer(AttachRequest req) {
            _startPort = req.Arguments.jdwp_startPort;
            _endPort = req.Arguments.jdwp_endPort;
            _hostAddress = req.Arguments.jdwp_address;
            _stopOnEntry = req.Arguments.stopOnEntry;
            InitialSetup();
        }

        internal DatabaseDebuggingSessionInitializer(LaunchRequest req) {
            _startPort = req.Arguments.jdwp_startPort;
            _endPort = req.Arguments.jdwp_endPort;
            // Preset to the start port so it still has a value if the listener cannot return one.
            _connectedPort = _startPort;
            _hostAddress = req.Arguments.jdwp_address;
            _stopOnEntry = req.Arguments.stopOnEntry;
            _entryScript = req.Arguments.entryScript;
            var queryParams = Utilities.GetQueryParameters(_entryScript);
            // With no query parameters, the session and object fields stay null.
            if (queryParams != null) {
                _sessionId = queryParams.sessionId;
                _connectionUri = queryParams.connectionUri;
                _objectType = queryParams.objectType;
                _schemaName = queryParams.schemaname;
                _objectName = queryParams.objectname;
                _connectionName = queryParams.connectionname;
            }
            InitialSetup();
        }

        /// <summary>
        /// Initialization server code
        /// </summary>
        private void InitialSetup() {
            // Start the JDWP Server
            if (!JDWPDBListener.IsStarted) {
                JDWPDBListener.HostAddress = _hostAddress;
                JDWPDBListener.StartPort = _startPort;
                JDWPDBListener.EndPort = _endPort;
                // Subscribed only on first start, so later sessions do not add the handler again.
                JDWPDBListener.DBConnected += DatabaseDebugSessionFactory.DbServerConnected;
                var port = JDWPDBListener.StartListening();
                // A result of -1 skips accepting connections and leaves _connectedPort as the
                // constructor set it.
                if (port != -1) {
                    _connectedPort = port;
                    JDWPDBListener.StartAcceptingConnections();
                }
            }
            else {
                // A later session of the process: the listener waits again on the port it got
                _connectedPort = JDWPDBListener.Port;
                JDWPDBListener.StartAcceptingConnections();
            }

        }

        internal void InitializeSession(DatabaseDebugSession s) {
            s.StopOnEntry = this._stopOnEntry;
            s.EntryScript = this._entryScript;
            s.SessionIntializer = this;
        }



    }
}
