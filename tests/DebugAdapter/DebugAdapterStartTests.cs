using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using QuaveVel.Common;
using QuaveVel.VsCodeDebuggerAdapter.Server;
using Xunit;

namespace Tests.DebugAdapter
{
    public class DebugAdapterStartTests
    {
        /// <summary>
        /// seq 1 here is checked as request_seq in the response.
        /// </summary>
        private const string Initialize = "{\"seq\":1,\"type\":\"request\",\"command\":\"initialize\",\"arguments\":{\"adapterID\":\"plsql\",\"linesStartAt1\":true}}";
        private const string Disconnect = "{\"seq\":9,\"type\":\"request\",\"command\":\"disconnect\",\"arguments\":{}}";

        /// <summary>
        /// The initialize response must arrive before the initialized event. The disconnect
        /// response is the last message read.
        /// </summary>
        private static void AssertInitializeAndDisconnect(DapTestClient client)
        {
            client.Send(Initialize);
            JObject response = client.Read();
            Assert.Equal("response", (string)response["type"]);
            Assert.True((bool)response["success"]);
            Assert.Equal(1, (int)response["request_seq"]);
            Assert.True((bool)response["body"]["supportsConfigurationDoneRequest"]);
            Assert.Equal("all", (string)response["body"]["exceptionBreakpointFilters"][0]["filter"]);
            JObject initialized = client.Read();
            Assert.Equal("initialized", (string)initialized["event"]);

            client.Send(Disconnect);
            JObject disconnect = client.Read();
            Assert.Equal("disconnect", (string)disconnect["command"]);
            Assert.True((bool)disconnect["success"]);
        }

        [Fact]
        public void Stdio_InitializeAndDisconnect_ExitsCleanly()
        {
            // Over stdio the adapter exits with code 0 after disconnect.
            using (Process adapter = DapTestClient.StartAdapter("-EnableLogging false"))
            {
                try
                {
                    DapTestClient client = new DapTestClient(adapter.StandardInput.BaseStream, adapter.StandardOutput.BaseStream);
                    AssertInitializeAndDisconnect(client);
                    Assert.True(adapter.WaitForExit(10000), "the adapter did not exit after disconnect");
                    Assert.Equal(0, adapter.ExitCode);
                }
                finally
                {
                    // Kills the adapter when an assert failed before it exited, so no process is
                    // left running.
                    if (!adapter.HasExited)
                    {
                        adapter.Kill();
                    }
                }
            }
        }

        [Fact]
        public void Server_OneSessionPerConnection_EndsOnDisconnect()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped again so that the
            // adapter can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (Process adapter = DapTestClient.StartAdapter($"--server={port}"))
            {
                try
                {
                    // Two sessions in a row show that each connection gets its own session and
                    // that the server keeps running after a disconnect.
                    for (int session = 0; session < 2; session++)
                    {
                        using (TcpClient tcp = Connect(port))
                        {
                            NetworkStream stream = tcp.GetStream();
                            DapTestClient client = new DapTestClient(stream, stream);
                            AssertInitializeAndDisconnect(client);
                            // After disconnect the adapter closes the connection, so the next read
                            // sees end of stream and returns null.
                            Assert.Null(client.Read());
                        }
                    }
                    Assert.False(adapter.HasExited);
                }
                finally
                {
                    adapter.Kill();
                }
            }
        }

        [Fact]
        public void Server_LaunchWithoutAFreeJdwpPort_FailsAndTheNextSessionListens()
        {
            // This listener stays open for the whole test, so busyPort cannot be taken for JDWP.
            TcpListener busy = new TcpListener(IPAddress.Loopback, 0);
            busy.Start();
            int busyPort = ((IPEndPoint)busy.LocalEndpoint).Port;
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            using (Process adapter = DapTestClient.StartAdapter($"--server={port}"))
            {
                try
                {
                    // The first launch may use only busyPort and must fail. The second gets 47300
                    // to 47399 and must succeed.
                    foreach (int startPort in new[] { busyPort, 47300 })
                    {
                        using (TcpClient tcp = Connect(port))
                        {
                            NetworkStream stream = tcp.GetStream();
                            DapTestClient client = new DapTestClient(stream, stream);
                            client.Send($"{{\"seq\":2,\"type\":\"request\",\"command\":\"launch\",\"arguments\":{{\"jdwp_address\":\"127.0.0.1\",\"jdwp_startPort\":{startPort},\"jdwp_endPort\":{(startPort == busyPort ? busyPort : startPort + 99)}}}}}");
                            JObject launch = client.Read();
                            Assert.Equal(startPort != busyPort, (bool)launch["success"]);
                            if (startPort != busyPort)
                            {
                                // On success the next message carries the JDWP port chosen inside
                                // the range.
                                Assert.InRange((int)client.Read()["body"]["port"], startPort, startPort + 99);
                            }
                            client.Send(Disconnect);
                            Assert.Equal("disconnect", (string)client.Read()["command"]);
                        }
                    }
                }
                finally
                {
                    adapter.Kill();
                    busy.Stop();
                }
            }
        }

        private static TcpClient Connect(int port)
        {
            // The adapter may not be listening yet, so connecting is retried every 100 ms. After
            // 15 s the filter no longer matches and the SocketException propagates.
            DateTime deadline = DateTime.Now.AddSeconds(15);
            while (true)
            {
                try
                {
                    TcpClient tcp = new TcpClient();
                    tcp.Connect(IPAddress.Loopback, port);
                    // Makes a read on the stream fail after 10 s instead of blocking the test.
                    tcp.ReceiveTimeout = 10000;
                    return tcp;
                }
                catch (SocketException) when (DateTime.Now < deadline)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Runs a session over in-memory streams with the given input; returns what it wrote
        /// </summary>
        private static JObject[] RunSession(params byte[][] input)
        {
            // All input is written first and then rewound, so the session reads to end of stream
            // and then ends.
            MemoryStream inStream = new MemoryStream();
            foreach (byte[] part in input)
            {
                inStream.Write(part, 0, part.Length);
            }
            inStream.Position = 0;
            MemoryStream outStream = new MemoryStream();
            using (DebugSession session = new DebugSession(inStream, outStream))
            {
                // Start completes only when the input runs out. The 10 s wait guards against a
                // session that never ends.
                Assert.True(session.Start().Wait(10000), "the session did not end");
            }
            // The session's output is read back frame by frame until ReadFrame returns null.
            MemoryStream replies = new MemoryStream(outStream.ToArray());
            var messages = new System.Collections.Generic.List<JObject>();
            for (JObject m = DapTestClient.ReadFrame(replies); m != null; m = DapTestClient.ReadFrame(replies))
            {
                messages.Add(m);
            }
            return messages.ToArray();
        }

        [Fact]
        public void BrokenHeader_IsReported_AndNextMessageAnswered()
        {
            // The first header uses bare LF. It is reported as an output event, gets no response,
            // and the framed threads request after it is still answered.
            JObject[] replies = RunSession(
                System.Text.Encoding.ASCII.GetBytes("Content-Length: 2\n\n{}"),
                DapTestClient.Frame("{\"seq\":2,\"type\":\"request\",\"command\":\"threads\"}"));

            Assert.Equal(2, replies.Length);
            Assert.Equal("output", (string)replies[0]["event"]);
            Assert.Equal(ErrorStrings.DAPReaderLFWithoutCR, ((string)replies[0]["body"]["output"]).Trim());
            Assert.Equal("threads", (string)replies[1]["command"]);
            Assert.True((bool)replies[1]["success"]);
            Assert.Empty((JArray)replies[1]["body"]["threads"]);
        }

        [Fact]
        public void BodyStartingWithCR_IsReported()
        {
            // Content-Length 3 covers "\r{}", so the body starts with CR.
            JObject[] replies = RunSession(System.Text.Encoding.ASCII.GetBytes("Content-Length: 3\r\n\r\n\r{}"));

            Assert.Single(replies);
            Assert.Equal(ErrorStrings.DAPReaderCRAfterCRLFCRLF, ((string)replies[0]["body"]["output"]).Trim());
        }

        [Fact]
        public void RequestWithoutLogic_AndUnknownCommand_GetErrorResponses()
        {
            // stepBack is a known command without logic and noSuchCommand is unknown. Both get
            // failed responses that carry their request_seq or command.
            JObject[] replies = RunSession(
                DapTestClient.Frame("{\"seq\":5,\"type\":\"request\",\"command\":\"stepBack\",\"arguments\":{\"threadId\":1}}"),
                DapTestClient.Frame("{\"seq\":6,\"type\":\"request\",\"command\":\"noSuchCommand\"}"));

            Assert.Equal(2, replies.Length);
            Assert.False((bool)replies[0]["success"]);
            Assert.Equal(5, (int)replies[0]["request_seq"]);
            Assert.Contains("not supported", (string)replies[0]["message"]);
            Assert.False((bool)replies[1]["success"]);
            Assert.Equal("noSuchCommand", (string)replies[1]["command"]);
        }

        [Fact]
        public void CalvaVoLogging_UpdatesSettings_UnknownTypeFails()
        {
            JObject[] replies = RunSession(
                DapTestClient.Frame("{\"seq\":1,\"type\":\"request\",\"command\":\"calvavo\",\"arguments\":{\"type\":\"logging\",\"loggingEnabled\":true,\"logLevel\":\"Error\"}}"),
                DapTestClient.Frame("{\"seq\":2,\"type\":\"request\",\"command\":\"calvavo\",\"arguments\":{\"type\":\"other\"}}"));

            Assert.True((bool)replies[0]["success"]);
            // Logger.Settings is static, so this test changes logging for the whole test process.
            Assert.True(Logger.Settings.Enable);
            Assert.Equal(LogLevel.Error, Logger.Settings.Level);
            Assert.False((bool)replies[1]["success"]);
        }
    }
}
