using System.Globalization;
using QuaveVel.DebugAdapterProtocol.Requests;
using QuaveVel.DebugAdapterProtocol.Types;
using QuaveVel.VsCodeDebuggerAdapter.Types;

namespace QuaveVel.VsCodeDebuggerAdapter.Server
{
    /// <summary>
    /// What the parts of one debug session share: the client session, its settings, the breakpoints and the database side
    /// </summary>
    internal class DebugSessionContext
    {
        internal DebugSession Session { get; }

        internal CultureInfo UICulture { get; set; } = CultureInfo.CurrentUICulture;

        /// <summary>
        /// What the client told in 'initialize'
        /// </summary>
        internal InitializeRequestArguments UICapabilities { get; set; } = new InitializeRequestArguments();

        /// <summary>
        /// What the adapter can do (sent in the initialize response, updated from the database's capabilities)
        /// </summary>
        internal Capabilities DebuggerCapabilities { get; set; }

        internal bool HexFormatting { get; set; }

        internal BPManager BPManager { get; }

        internal DatabaseDebuggingSessionInitializer Initializer { get; set; }

        internal DatabaseDebugSession DBSession { get; set; }

        internal bool ConfigurationDone { get; set; }

        /// <summary>
        /// Line numbering of the client, as the frames use it
        /// </summary>
        internal bool LinesStartAt1
        {
            get { return UICapabilities.linesStartAt1.HasValue ? UICapabilities.linesStartAt1.Value : false; }
        }

        internal DebugSessionContext(DebugSession session)
        {
            Session = session;
            BPManager = new BPManager(this);
        }
    }
}
