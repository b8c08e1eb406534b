using System;
using System.IO;
using System.IO.Pipelines;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Services.Workspace;
using ZalraNia.Services.Workspace.Contracts;

namespace Tests.LanguageServer
{
    /// <summary>
    /// A client on the other end of in-memory pipes, talking to the real Communicator, Dispatcher and CommunicationManager.
    /// </summary>
    internal sealed class FramedClient
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        private readonly Pipe input = new Pipe();
        private readonly Pipe output = new Pipe();
        private readonly Stream fromServer;

        public FramedClient()
        {
            fromServer = output.Reader.AsStream();
            JSONSerializerDeserializer serializer = new JSONSerializerDeserializer();
            Manager = new CommunicationManager(new Communicator(
                new StreamReaderLSMsgs(input.Reader.AsStream(), serializer, Encoding.UTF8),
                new StreamWriterLsMsgs(output.Writer.AsStream(), serializer, Encoding.UTF8)));
            Manager.Initialize();
        }

        public CommunicationManager Manager { get; }

        public async Task SendAsync(string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            await input.Writer.WriteAsync(Encoding.ASCII.GetBytes($"Content-Length: {body.Length}\r\n\r\n"));
            await input.Writer.WriteAsync(body);
        }

        public async Task<JObject> ReceiveAsync()
        {
            return JObject.Parse(await ReadFramedAsync().WaitAsync(Timeout));
        }

        private async Task<string> ReadFramedAsync()
        {
            string header = string.Empty;
            byte[] one = new byte[1];
            while (!header.EndsWith("\r\n\r\n"))
            {
                await fromServer.ReadExactlyAsync(one);
                header += (char)one[0];
            }
            byte[] body = new byte[int.Parse(header.Substring("Content-Length:".Length).Trim())];
            await fromServer.ReadExactlyAsync(body);
            return Encoding.UTF8.GetString(body);
        }

        public static Task<T> Within<T>(Task<T> task)
        {
            return task.WaitAsync(Timeout);
        }
    }

    public class EchoParams
    {
        public string Text { get; set; }
    }

    public class FoundationTests
    {
        [Fact]
        public async Task FramedRequestAndEventReachTheirHandlers()
        {
            FramedClient client = new FramedClient();
            client.Manager.AddRequestHandler(RequestStronglyTyped<EchoParams, EchoParams>.GetInstance("test/echo"), async (context, p) =>
            {
                EchoParams result = new EchoParams() { Text = p.Text.ToUpperInvariant() };
                await context.SendResultAsync(result);
                return result;
            });
            TaskCompletionSource<string> eventText = new TaskCompletionSource<string>();
            client.Manager.AddEventListenerHandler(EventStronglyTyped<EchoParams>.GetInstance("test/note"), (context, p) =>
            {
                eventText.SetResult(p.Text);
                return Task.CompletedTask;
            });
            await client.Manager.StartAsync();

            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"id\":7,\"method\":\"test/echo\",\"params\":{\"text\":\"héllo\"}}");
            JObject response = await client.ReceiveAsync();
            Assert.Equal("7", (string)response["id"]);
            Assert.Equal("HÉLLO", (string)response["result"]["text"]);

            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"method\":\"test/note\",\"params\":{\"text\":\"hi\"}}");
            Assert.Equal("hi", await FramedClient.Within(eventText.Task));
        }

        [Fact]
        public async Task FailedRequestAndUnreadableMessageAreReportedToTheClient()
        {
            FramedClient client = new FramedClient();
            client.Manager.AddRequestHandler(RequestStronglyTyped<EchoParams, EchoParams>.GetInstance("test/fail"), async (context, p) =>
            {
                await context.SendExceptionAsync(new InvalidOperationException("no " + p.Text));
                return null;
            });
            await client.Manager.StartAsync();

            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"id\":\"a1\",\"method\":\"test/fail\",\"params\":{\"text\":\"way\"}}");
            JObject error = await client.ReceiveAsync();
            Assert.Equal("a1", (string)error["id"]);
            Assert.Equal("no way", (string)error["error"]["message"]);
            Assert.Null(error["result"]);

            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"id\":\"a2\",\"method\":\"test/fail\",\"params\":\"way\"}");
            JObject unreadableParams = await client.ReceiveAsync();
            Assert.Equal("a2", (string)unreadableParams["id"]);
            Assert.NotNull(unreadableParams["error"]["message"]);

            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"id\":");
            JObject readError = await client.ReceiveAsync();
            Assert.Equal("communication/error", (string)readError["method"]);
        }

        [Fact]
        public async Task WorkspaceServiceTracksOpenChangeAndCloseOfDocuments()
        {
            FramedClient client = new FramedClient();
            WorkspaceService service = new WorkspaceService();
            service.Initialize(client.Manager);
            TaskCompletionSource<PLSQLScriptFile> opened = new TaskCompletionSource<PLSQLScriptFile>();
            TaskCompletionSource<PLSQLScriptFile> closed = new TaskCompletionSource<PLSQLScriptFile>();
            service.RegisterTextDocOpenCallback((file, context) => { opened.SetResult(file); return Task.CompletedTask; });
            service.RegisterTextDocCloseCallback((file, context) => { closed.SetResult(file); return Task.CompletedTask; });
            await client.Manager.StartAsync();
            const string uri = "untitled:Script-1.sql";

            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"method\":\"textDocument/didOpen\",\"params\":{\"textDocument\":{\"uri\":\"" + uri
                + "\",\"languageId\":\"oraclesql\",\"version\":1,\"text\":\"select 1\\nfrom dual;\"}}}");
            PLSQLScriptFile openedFile = await FramedClient.Within(opened.Task);
            Assert.Same(openedFile, service.Workspace.GetExistingFile(uri));
            Assert.Equal(new[] { "select 1", "from dual;" }, openedFile.FileLines);

            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"method\":\"textDocument/didChange\",\"params\":{\"textDocument\":{\"uri\":\"" + uri
                + "\",\"version\":2},\"contentChanges\":[{\"range\":{\"start\":{\"line\":0,\"character\":7},\"end\":{\"line\":1,\"character\":4}},\"text\":\"2 x\\nfrom\"}]}}");
            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"method\":\"textDocument/didClose\",\"params\":{\"textDocument\":{\"uri\":\"" + uri + "\"}}}");
            PLSQLScriptFile closedFile = await FramedClient.Within(closed.Task);
            Assert.Equal("select 2 x\nfrom dual;", closedFile.Contents);
            Assert.Equal("2 x\nfr", closedFile.GetFileContentBetweenRange(new FileRangeStartAtOne(new FilePositionStartAtOne(1, 8), new FilePositionStartAtOne(2, 3))));
            Assert.Null(service.Workspace.GetExistingFile(uri));
        }

        [Fact]
        public async Task LifecycleAndConfigurationChangeReachTheServices()
        {
            FramedClient client = new FramedClient();
            WorkspaceService service = new WorkspaceService();
            service.Initialize(client.Manager);
            TaskCompletionSource<(OracleLangServerSettings, OracleLangServerSettings)> changed = new TaskCompletionSource<(OracleLangServerSettings, OracleLangServerSettings)>();
            service.RegisterConfigChangeCallback((newConfig, oldConfig, context) => { changed.SetResult((newConfig, oldConfig)); return Task.CompletedTask; });
            await client.Manager.StartAsync();
            Task alive = Task.Factory.StartNew(client.Manager.KeepThreadAlive, TaskCreationOptions.LongRunning);

            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"initialize\",\"params\":{\"rootUri\":null}}");
            Assert.Equal(2, (int)(await client.ReceiveAsync())["result"]["capabilities"]["textDocumentSync"]);

            // another extension's settings leave the server's as they were
            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"method\":\"workspace/didChangeConfiguration\",\"params\":{\"settings\":{\"otherextension\":{\"enable\":true}}}}");
            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"method\":\"workspace/didChangeConfiguration\",\"params\":{\"settings\":{\"oracledevtools\":"
                + "{\"connection\":{\"configFilesLocation\":\"/tns\"},\"intellisense\":{\"enable\":false}}}}}");
            (OracleLangServerSettings newConfig, OracleLangServerSettings oldConfig) = await FramedClient.Within(changed.Task);
            Assert.Equal("/tns", newConfig.OracleLangServerSettingValues.Connection.ConfigFilesLocation);
            Assert.False(newConfig.OracleLangServerSettingValues.Intellisense.Enable);
            Assert.True(oldConfig.OracleLangServerSettingValues.Intellisense.Enable);

            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"id\":2,\"method\":\"shutdown\"}");
            JObject shutdown = await client.ReceiveAsync();
            Assert.Equal(JTokenType.Null, shutdown["result"].Type);
            Assert.True(service.ShutdownRequested);
            Assert.Equal("/tns", service.CurrentSettings.OracleLangServerSettingValues.Connection.ConfigFilesLocation);

            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"method\":\"exit\"}");
            await alive.WaitAsync(TimeSpan.FromSeconds(10));
        }
    }
}
