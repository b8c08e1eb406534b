/*
 * Program entry point, which runs one of two modes chosen from the command line. If an argument
 * "--server=N" parses to a nonzero port, logs go to the console and DebugServer.Start(N) is
 * awaited. Otherwise logging is set up from GetArgs and one DebugSession runs over standard input
 * and output. Whichever path runs, JDWPDBListener.Stop() is called in the final block.
 */
using System;
using QuaveVel.Common;
using QuaveVel.VsCodeDebuggerAdapter.Server;
using static QuaveVel.Common.Utilities;


namespace QuaveVel
{
    class OraclePlSqlDebugAdapter
    {
        static void Main(string[] args)
        {
            try
            {
                int nPortServer = 0;
                // Every "--server=" argument is parsed in turn, so the last one wins. A failed
                // TryParse writes 0, so "--server=4711 --server=x" ends in stdio mode.
                foreach (string arg in args)
                {
                    if (arg.StartsWith("--server="))
                    {
                        int.TryParse(arg.Substring("--server=".Length), out nPortServer);
                    }
                }

                if (nPortServer != 0)
                {
                    Logger.Configure(true, LogLevel.Information, new LogTextWriter(System.Console.Out));
                    Logger.IgnoreDetails = true;
                    DebugServer.Start(nPortServer).Wait();
                    return;
                }

                (bool bLogEnabled, LogLevel level, string strLogFile) = GetArgs(args);
                Logger.Configure(bLogEnabled, level, strLogFile);
                Logger.IgnoreDetails = false;

                try
                {
                    Logger.Log("Debug Adapter launches.");
                    using (DebugSession debugSession = new DebugSession(System.Console.OpenStandardInput(), System.Console.OpenStandardOutput()))
                    {
                        // Wait blocks until the session ends. A fault inside it surfaces as an
                        // AggregateException, which the outer catch logs.
                        debugSession.Start().Wait();
                    }
                }
                finally
                {
                    // Runs even when the session throws, so each launch that reaches this point
                    // logs a matching exit line.
                    Logger.Log("Debug Adapter exits.");
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
            finally
            {
                VelreNia.JDWP.JDWPDBListener.Stop();
            }

        }


    }
}
