/*
 * Holds the variables response with its Variable array body, plus the runInTerminal response whose
 * public body reports the nullable process and shell process ids.
 */
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    class VariablesResponseBody : ResponseBody
    {
        public Variable[] variables;
    }

    public class VariablesResponse : Response
    {
        public VariablesResponse(Request req) : base(req)
        {
        }

    }

    public class RunInTerminalResponseBody : ResponseBody
    {
        // The process ID.
        public int? processId;

        // The process ID of the terminal shell.
        public int? shellProcessId;
    }
}

namespace QuaveVel.DebugAdapterProtocol.Responses
{
    /// <summary>
    /// Declared in a second block of the same namespace, which C# merges with the first.
    /// </summary>
    public class RunInTerminalResponse : Response
    {
        public RunInTerminalResponse(Request req) : base(req)
        {
        }
    }
}
