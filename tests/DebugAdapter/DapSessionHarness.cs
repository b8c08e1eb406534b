using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OracleDb.Debugger;
using OracleDb.Plsql;
using QuaveVel.VsCodeDebuggerAdapter.Server;
using Xunit;

namespace Tests.DebugAdapter
{
    /// <summary>
    /// A client of a real DebugSession over a 127.0.0.1 socket, and the JDWP stand-in the session debugs
    /// </summary>
    internal sealed class DapSessionHarness : IDisposable
    {
        internal const string Unit = "L$Oracle/Procedure/HR/ADD_BONUS;";
        internal const string AddBonus =
            "CREATE OR REPLACE PROCEDURE add_bonus(p_base IN NUMBER, p_result OUT NUMBER) IS\n" +
            "  TYPE emp_rec IS RECORD (name VARCHAR2(30), salary NUMBER);\n" +
            "  v_rec emp_rec;\n" +
            "  v_bonus NUMBER := 10;\n" +
            "  v_total NUMBER;\n" +
            "BEGIN\n" +
            "  v_rec.name := 'KING';\n" +
            "  v_rec.salary := p_base;\n" +
            "  v_total := v_rec.salary + v_bonus;\n" +
            "  DBMS_OUTPUT.PUT_LINE('total ' || v_total);\n" +
            "  p_result := v_total * 2;\n" +
            "END;\n";

        // the JDWP listener's range; random so that test runs of other checkouts on this machine do not meet
        private static readonly int s_startPort = 20000 + new Random().Next(0, 20000);

        private readonly TcpClient _tcp;
        private readonly DapTestClient _client;
        private readonly List<JObject> _events = new List<JObject>();
        private readonly SqlitePlsqlHost _sqlHost = new SqlitePlsqlHost();
        private int _seq;

        internal Task SessionTask { get; }
        internal Task<PlsqlResult> Database { get; private set; }

        internal DapSessionHarness()
        {
            // Port 0 lets the OS pick a free loopback port; the listener only has to accept this
            // one connection and is stopped right after.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _tcp = new TcpClient();
            // Connect comes before AcceptSocket, so the connection already waits in the backlog
            // and the blocking accept returns at once.
            _tcp.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            _tcp.ReceiveTimeout = 15000;
            Socket server = listener.AcceptSocket();
            listener.Stop();
            // The stream owns the socket, so disposing it closes the server side of the
            // connection.
            NetworkStream serverStream = new NetworkStream(server, true);
            SessionTask = Task.Run(async () =>
            {
                using (DebugSession session = new DebugSession(serverStream, serverStream))
                {
                    await session.Start();
                }
                serverStream.Dispose();   // as the TCP server closes the connection after disconnect
            });
            _client = new DapTestClient(_tcp.GetStream(), _tcp.GetStream());
        }

        internal JObject Request(string command, object args = null)
        {
            int seq = ++_seq;
            // Null args become an empty object, so "arguments" is always a JSON object.
            _client.Send(new JObject { ["seq"] = seq, ["type"] = "request", ["command"] = command, ["arguments"] = JObject.FromObject(args ?? new object()) }.ToString());
            while (true)
            {
                // A null from Read is taken as the end of the session and throws instead of
                // looping forever.
                JObject m = _client.Read(15000) ?? throw new Exception("the session ended");
                if ((string)m["type"] == "response" && (int)m["request_seq"] == seq)
                {
                    return m;
                }
                // Events and responses to other seqs are kept in order so a later WaitEvent can
                // still find an event that arrived before this response.
                _events.Add(m);
            }
        }

        internal JObject Body(string command, object args = null)
        {
            JObject response = Request(command, args);
            Assert.True((bool)response["success"], (string)response["message"]);
            return (JObject)response["body"];
        }

        internal JObject WaitEvent(string name)
        {
            while (true)
            {
                // Buffered messages are searched first, and only the first match is removed, so
                // repeated events are consumed in arrival order.
                JObject found = _events.FirstOrDefault(e => (string)e["event"] == name);
                if (found != null)
                {
                    _events.Remove(found);
                    return found;
                }
                _events.Add(_client.Read(15000) ?? throw new Exception("the session ended"));
            }
        }

        internal List<JObject> Events(string name)
        {
            return _events.Where(e => (string)e["event"] == name).ToList();
        }

        /// <summary>
        /// initialize + launch; returns the JDWP port the client learns from the calvavo event
        /// </summary>
        internal int Launch(bool stopOnEntry = false, string command = "launch", string entryScript = null)
        {
            Body("initialize", new { adapterID = "plsql", linesStartAt1 = true });
            // The adapter may pick any JDWP port from s_startPort to s_startPort + 50.
            Body(command, new { jdwp_address = "127.0.0.1", jdwp_startPort = s_startPort, jdwp_endPort = s_startPort + 50, stopOnEntry, entryScript });
            JObject listenerEvent = WaitEvent("calvavo");
            Assert.Equal("jdwpListener", (string)listenerEvent["body"]["type"]);
            return (int)listenerEvent["body"]["port"];
        }

        /// <summary>
        /// configurationDone, then the database runs the unit under the debugger
        /// </summary>
        internal void Run(int port, string source, params string[] calledUnits)
        {
            Body("configurationDone");
            foreach (string called in calledUnits)
            {
                _sqlHost.AddUnit(called, "HR");
            }
            // With P_BASE = 100, AddBonus computes v_total = 100 + 10 = 110 and p_result = 220.
            Database = JdwpDebuggee.Start("127.0.0.1", port, source, new Dictionary<string, object> { ["P_BASE"] = 100, ["P_N"] = 1 }, _sqlHost, "HR");
        }

        internal JObject TopFrame()
        {
            return (JObject)Body("stackTrace", new { threadId = 1 })["stackFrames"][0];
        }

        internal int StepAndWait(string command)
        {
            Body(command, new { threadId = 1 });
            WaitEvent("stopped");
            return (int)TopFrame()["line"];
        }

        /// <summary>
        /// Errors during disconnect are swallowed so a session that already ended does not hide the
        /// test's own failure; the socket and the SQLite host are still disposed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Request("disconnect");
                SessionTask.Wait(10000);
                // Database is null when Run was never called.
                Database?.Wait(2000);
            }
            catch (Exception)
            {
            }
            _tcp.Dispose();
            _sqlHost.Dispose();
        }
    }
}
