using System.Net.Sockets;
using QuaveVel.Common;

namespace QuaveVel.VsCodeDebuggerAdapter.Server
{
    /// <summary>
    /// Creates the database side of a debug session when the database connects to the JDWP listener
    /// </summary>
    internal static class DatabaseDebugSessionFactory
    {
        private static readonly object s_lock = new object();
        private static DebugSessionContext s_waitingContext;
        private static DebugSessionContext s_connectedContext;

        /// <summary>
        /// Schema of the unit the connected database debugs
        /// </summary>
        internal static string GetSessionSchemaName()
        {
            return s_connectedContext?.Initializer?._schemaName;
        }

        /// <summary>
        /// The session (after launch/attach) the next database connection belongs to
        /// </summary>
        internal static void WaitForDatabase(DebugSessionContext ctx)
        {
            lock (s_lock)
            {
                s_waitingContext = ctx;
            }
        }

        internal static void StopWaiting(DebugSessionContext ctx)
        {
            lock (s_lock)
            {
                if (s_waitingContext == ctx)
                {
                    s_waitingContext = null;
                }
            }
        }

        /// <summary>
        /// JDWPDBListener.DBConnected handler
        /// </summary>
        internal static void DbServerConnected(Socket connectedSocket)
        {
            DebugSessionContext ctx;
            lock (s_lock)
            {
                ctx = s_waitingContext;
                s_waitingContext = null;
            }
            if (ctx == null || ctx.Initializer == null)
            {
                Logger.Error("A database connected but no debug session waits for it");
                connectedSocket.Close();
                return;
            }
            DatabaseDebugSession dbSession = new DatabaseDebugSession(connectedSocket);
            dbSession.SessionCtx = ctx;
            ctx.Initializer.InitializeSession(dbSession);
            dbSession.DebugSessionReady += dbSession.StartBlockExecution;
            dbSession.VMStartedEvent += ctx.Session.OnVMStarted;
            dbSession.VMExitedEvent += ctx.Session.OnVMExited;
            ctx.DBSession = dbSession;
            s_connectedContext = ctx;
            dbSession.Start();
        }
    }
}
