using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.LanguageServer
{
    /// <summary>
    /// The language server process as the editor starts it: framed JSON-RPC on its standard streams,
    /// against a copy of the database stand-in's sample database.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Every wait in these tests uses this limit.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        private static string Root()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "PlsqlTools.slnx")))
                root = Path.GetDirectoryName(root);
            return root;
        }

        /// <summary>The server as built (tests/bin/CONFIG/TFM is 003_calvavo/bin/CONFIG/TFM), with ObriVan.dll beside it.</summary>
        private static Process StartServer(params string[] args)
        {
            // Standard error is redirected as well, for the test that reads the start-up error.
            var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            // The part of the output path under tests is reused under 003_calvavo, so the server
            // comes from the same configuration and framework as the tests.
            string output = Path.GetRelativePath(Path.Combine(Root(), "tests"), AppContext.BaseDirectory);
            info.ArgumentList.Add(Path.Combine(Root(), "003_calvavo", output, "LanguageServer.dll"));
            args.ToList().ForEach(info.ArgumentList.Add);
            return Process.Start(info);
        }

        private static void Send(Process server, object message)
        {
            // Content-Length counts UTF-8 bytes, not characters. Header and body are written as
            // bytes to the base stream so the count matches what is sent.
            byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
            Stream input = server.StandardInput.BaseStream;
            input.Write(Encoding.ASCII.GetBytes($"Content-Length: {body.Length}\r\n\r\n"));
            input.Write(body);
            input.Flush();
        }

        /// <summary>Reads the framed messages of the server into a queue; the client acknowledges what waits for it.</summary>
        private static BlockingCollection<JObject> Listen(Process server)
        {
            var messages = new BlockingCollection<JObject>();
            new System.Threading.Thread(() =>
            {
                Stream output = server.StandardOutput.BaseStream;
                var header = new StringBuilder();
                while (true)
                {
                    // Reading one byte at a time keeps body bytes out of the header. The header
                    // must be a single Content-Length field, or the Substring and int.Parse below
                    // fail.
                    int b = output.ReadByte();
                    if (b < 0)
                    {
                        // After CompleteAdding, TryTake on the empty queue returns false at once
                        // instead of waiting out the timeout.
                        messages.CompleteAdding();
                        return;
                    }
                    header.Append((char)b);
                    if (!header.ToString().EndsWith("\r\n\r\n"))
                        continue;
                    byte[] body = new byte[int.Parse(header.ToString().Substring("Content-Length:".Length).Trim())];
                    output.ReadExactly(body);
                    header.Clear();
                    JObject message = JObject.Parse(Encoding.UTF8.GetString(body));
                    JToken p = message["params"];
                    // Execution messages that carry a messageId are acknowledged before they are
                    // queued, as the editor does. The ack id starts with "ack", so its answer
                    // never matches Answer(n) for a numeric id.
                    if (p is JObject && p["messageId"] != null && ((string)message["method"]).StartsWith("script/execution"))
                        Send(server, new { jsonrpc = "2.0", id = "ack" + p["messageId"], method = "script/acknowledgeMessage",
                            @params = new { ownerUri = p["ownerUri"], executionId = p["executionId"], messageId = p["messageId"] } });
                    messages.Add(message);
                }
            }) { IsBackground = true }.Start();
            return messages;
        }

        private static JObject Next(BlockingCollection<JObject> messages, Func<JObject, bool> match)
        {
            while (true)
            {
                // Messages that do not match are dropped. The test fails when nothing arrives
                // within Timeout or the stream has ended.
                Assert.True(messages.TryTake(out JObject message, Timeout), "no answer from the server");
                if (match(message))
                    return message;
            }
        }

        /// <summary>
        /// An answer has an id and no method; a request from the server has a method.
        /// </summary>
        private static Func<JObject, bool> Answer(int id) => m => (string)m["id"] == id.ToString() && m["method"] == null;

        private static Func<JObject, bool> Method(string name) => m => (string)m["method"] == name;

        /// <summary>Starts the server and sends initialize, didOpen of the script and connect to a copy of the sample database.</summary>
        private static (Process, BlockingCollection<JObject>, string uri) StartConnected(string script)
        {
            string folder = Directory.CreateTempSubdirectory("start").FullName;
            string stubs = Path.Combine(Root(), "stubs", "OracleDb");
            File.Copy(Path.Combine(stubs, "tnsnames.ora"), Path.Combine(folder, "tnsnames.ora"));
            Directory.CreateDirectory(Path.Combine(folder, "SampleDb"));
            File.Copy(Path.Combine(stubs, "SampleDb", "HR.sql"), Path.Combine(folder, "SampleDb", "HR.sql"));
            string uri = new Uri(Path.Combine(folder, "run.sql")).AbsoluteUri;

            Process server = StartServer("-EnableLogging", "false");
            BlockingCollection<JObject> messages = Listen(server);
            Send(server, new { jsonrpc = "2.0", id = 1, method = "initialize", @params = new { processId = 1, capabilities = new { } } });
            // In the LSP standard, textDocumentSync 2 means incremental changes.
            Assert.Equal(2, (int)Next(messages, Answer(1))["result"]["capabilities"]["textDocumentSync"]);
            Send(server, new { jsonrpc = "2.0", method = "textDocument/didOpen", @params = new { textDocument = new { uri, languageId = "oraclesql", version = 1, text = script } } });
            Send(server, new { jsonrpc = "2.0", id = 2, method = "connection/connect", @params = new { ownerUri = uri, type = "Default",
                connectionAttributes = new { dataSource = "HRDB", userID = "hr", password = "hr", tnsAdmin = folder } } });
            Assert.Equal("HR", (string)Next(messages, Method("connection/connectionComplete"))["params"]["currentSchema"]);
            return (server, messages, uri);
        }

        [Fact]
        public void InitializeConnectExecuteShutdownExit()
        {
            // Department 20 holds only Hartstein.
            string script = "DEFINE dept = 20\nSELECT last_name FROM employees WHERE department_id = &dept;\nBEGIN\n  DBMS_OUTPUT.PUT_LINE('done');\nEND;\n/\n";
            (Process server, BlockingCollection<JObject> messages, string uri) = StartConnected(script);
            try
            {
                Send(server, new { jsonrpc = "2.0", id = 3, method = "script/execute", @params = new { ownerUri = uri, executionId = "1", executionMode = "File" } });
                // Batched events carry messageList; an event sent alone is wrapped as a one-item
                // array. Each item gives its message text or the LAST_NAME of its first row, and
                // all other items become null and are filtered out.
                var output = Enumerable.Range(0, 1000).Select(_ => Next(messages, m => ((string)m["method"] ?? "").StartsWith("script/execution")))
                    .TakeWhile(m => (string)m["method"] != "script/executionFinished")
                    .SelectMany(m => m["params"]["messageList"] ?? new JArray(m["params"]))
                    .Select(item => (string)item["message"] ?? item["queryResult"]?["rows"]?.First?["LAST_NAME:0"]?.ToString()).ToList();
                Assert.Equal(new[] { "Hartstein", "done", "PL/SQL procedure successfully completed." }, output.Where(o => o != null));

                // Shutdown before exit gives exit code 0; exit without shutdown gives 1, as the
                // last-but-one test checks.
                Send(server, new { jsonrpc = "2.0", id = 4, method = "shutdown" });
                Next(messages, Answer(4));
                Send(server, new { jsonrpc = "2.0", method = "exit" });
                Assert.True(server.WaitForExit((int)Timeout.TotalMilliseconds), "exit did not end the server");
                Assert.Equal(0, server.ExitCode);
            }
            finally
            {
                if (!server.HasExited)
                    server.Kill();
                server.Dispose();
            }
        }

        [Fact]
        public void DebugRunOfAProcedureStopsAtItsBreakpointInTheDebugAdapter()
        {
            (Process server, BlockingCollection<JObject> messages, string uri) = StartConnected("");
            using Process adapter = Tests.DebugAdapter.DapTestClient.StartAdapter("-EnableLogging false");
            try
            {
                var dap = new Tests.DebugAdapter.DapTestClient(adapter.StandardInput.BaseStream, adapter.StandardOutput.BaseStream);
                int seq = 0;
                Action<string, object> request = (command, args) =>
                    dap.Send(JsonConvert.SerializeObject(new { seq = ++seq, type = "request", command, arguments = args ?? new { } }));
                Func<Func<JObject, bool>, JObject> until = match =>
                {
                    while (true)
                    {
                        JObject m = dap.Read((int)Timeout.TotalMilliseconds);
                        if (m == null || match(m))
                            return m;
                    }
                };
                // A random base in 40000–59999, with a range of 50 ports, makes port clashes
                // between runs less likely.
                int startPort = 40000 + new Random().Next(0, 20000);
                request("initialize", new { adapterID = "plsql", linesStartAt1 = true });
                request("launch", new { jdwp_address = "127.0.0.1", jdwp_startPort = startPort, jdwp_endPort = startPort + 50 });
                // The adapter reports the port it listens on, and that port is passed to the
                // server as debugPort.
                int port = (int)until(m => (string)m["event"] == "calvavo")["body"]["port"];
                request("setBreakpoints", new { source = new { path = "L$Oracle/Procedure/HR/ADD_DEPARTMENT;" }, breakpoints = new[] { new { line = 7 } } });

                Send(server, new { jsonrpc = "2.0", id = 3, method = "dataExplorer/runCodeObject", @params = new { ownerUri = uri, connectionUri = uri, executionId = "1",
                    schemaName = "HR", objectName = "ADD_DEPARTMENT", objectType = "PROCEDURE", isDebug = true, debugHostIP = "127.0.0.1", debugPort = port } });
                // configurationDone is sent only after the run has started, and breakpoints are
                // set before both.
                Next(messages, Method("script/executionStarted"));
                request("configurationDone", null);
                Send(server, new { jsonrpc = "2.0", id = 4, method = "plsqlDebug/startBlockExecution", @params = new { connectionUri = uri } });
                // The procedure's argument is asked through a prompt. The answer is bound as
                // "Research", not as null.
                JObject input = (JObject)Next(messages, Method("script/userinputRequired"))["params"];
                input["inputVariables"][0]["value"] = "Research";
                input["inputVariables"][0]["useNullValueForBinding"] = false;
                Send(server, new { jsonrpc = "2.0", id = 5, method = "script/consumeUserInput", @params = input });

                Assert.Equal("breakpoint", (string)until(m => (string)m["event"] == "stopped")["body"]["reason"]);
                request("stackTrace", new { threadId = 1 });
                JToken frame = until(m => (string)m["command"] == "stackTrace")["body"]["stackFrames"][0];
                Assert.Equal(("HR.ADD_DEPARTMENT", 7), ((string)frame["name"], (int)frame["line"]));
                request("continue", new { threadId = 1 });
                Assert.Contains("Department Research added as 30", (string)Next(messages, Method("script/executionMessage"))["params"]["message"]);
                Assert.True((bool)Next(messages, Method("script/executionFinished"))["params"]["debugConnectionCreated"]);
            }
            finally
            {
                // Both processes are killed if still running; the adapter is disposed by its
                // using.
                foreach (Process p in new[] { server, adapter })
                    if (!p.HasExited)
                        p.Kill();
                server.Dispose();
            }
        }

        [Fact]
        public void ExitWithoutShutdownIsAnErrorExit()
        {
            using Process server = StartServer("-EnableLogging", "false");
            Send(server, new { jsonrpc = "2.0", method = "exit" });
            Assert.True(server.WaitForExit((int)Timeout.TotalMilliseconds), "exit did not end the server");
            Assert.Equal(1, server.ExitCode);
        }

        [Fact]
        public void WrongCommandLineValueStopsTheStart()
        {
            using Process server = StartServer("-LogLevel", "Loud");
            // Standard error is read to its end before the process is awaited, so a full pipe
            // cannot block the exit.
            string error = server.StandardError.ReadToEndAsync().WaitAsync(Timeout).Result;
            Assert.True(server.WaitForExit((int)Timeout.TotalMilliseconds));
            Assert.NotEqual(0, server.ExitCode);
            Assert.Contains("Incorrect parameter -LogLevel Loud", error);
        }
    }
}
