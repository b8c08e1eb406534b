using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalraNia.Infrastructure;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.ConnectionManager.Contracts;
using ZalraNia.Services.Workspace;

namespace Tests.LanguageServer
{
    /// <summary>
    /// The connection jobs through ConnectionServiceProvider's handlers, the real CommunicationManager and the
    /// database stand-in (ObriVan.dll) on a copy of the sample database of stubs/OracleDb.
    /// </summary>
    public class ConnectionTests
    {
        private readonly FramedClient client = new FramedClient();
        private readonly ConnectionServiceProvider service = new ConnectionServiceProvider();
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temporary folder
        /// and its own copy of the sample files.
        /// </summary>
        private readonly string tnsAdmin = Directory.CreateTempSubdirectory("tns").FullName;
        private int id;

        public ConnectionTests()
        {
            // Walks up from the test output folder until it reaches the folder holding
            // PlsqlTools.slnx. The tests therefore have to run from inside that tree, because at
            // the root GetDirectoryName returns null and Path.Combine throws.
            string stubs = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(stubs, "PlsqlTools.slnx")))
                stubs = Path.GetDirectoryName(stubs);
            stubs = Path.Combine(stubs, "stubs", "OracleDb");
            File.Copy(Path.Combine(stubs, "tnsnames.ora"), Path.Combine(tnsAdmin, "tnsnames.ora"));
            Directory.CreateDirectory(Path.Combine(tnsAdmin, "SampleDb"));
            File.Copy(Path.Combine(stubs, "SampleDb", "HR.sql"), Path.Combine(tnsAdmin, "SampleDb", "HR.sql"));
        }

        private async Task StartAsync()
        {
            service.Initialize(client.Manager);
            await client.Manager.StartAsync();
        }

        /// <summary>
        /// tnsAdmin goes through JsonConvert.ToString so that the backslashes of a Windows path are
        /// escaped. The data source is inserted raw, so it must hold no quote or backslash.
        /// </summary>
        private string Attributes(string dataSource) => $"{{\"dataSource\":\"{dataSource}\",\"userID\":\"hr\",\"password\":\"hr\",\"tnsAdmin\":{Newtonsoft.Json.JsonConvert.ToString(tnsAdmin)}}}";

        /// <summary>
        /// id is incremented before sending so that NextAsync matches the reply against the current
        /// value. Requests must therefore go out one at a time, each answer read before the next
        /// send.
        /// </summary>
        private Task SendAsync(string method, string parameters) =>
            client.SendAsync($"{{\"jsonrpc\":\"2.0\",\"id\":{++id},\"method\":\"{method}\",\"params\":{parameters}}}");

        /// <summary>The next message that is the answer to the last request or the named event.</summary>
        private async Task<JToken> NextAsync(string eventName = null)
        {
            while (true)
            {
                JObject message = await client.ReceiveAsync();
                // An answer is matched by the id of the last request and an event by its method.
                // Every other message is dropped, so the server has to send a request's answer
                // before the event that the test waits for next.
                if (eventName == null ? (int?)message["id"] == id : (string)message["method"] == eventName)
                    return eventName == null ? message["result"] : message["params"];
            }
        }

        [Fact]
        public async Task ConnectGivesTheCurrentSchemaAndDisconnectWaitsForItsSubscribers()
        {
            var connected = new TaskCompletionSource<ConnectionSource>();
            var disconnecting = new List<string>();
            // TrySetResult is used so that a second connection callback does not throw.
            service.RegisterOnConnectionTask((props, uri, type, source) => { connected.TrySetResult(source); return Task.CompletedTask; });
            // The empty list gives disconnect no subscriber tasks to wait for.
            service.RegisterOnDisconnectingTask((props, uri, type, sqlplus) => { disconnecting.Add(uri + " " + type); return Task.FromResult(new List<Task>()); });
            await StartAsync();

            await SendAsync("connection/connect", $"{{\"ownerUri\":\"file:///a.sql\",\"type\":\"Default\",\"connectionSource\":0,\"connectionAttributes\":{Attributes("HRDB")}}}");
            // This answer only says the request was taken; the outcome comes afterwards in
            // connection/connectionComplete.
            Assert.True((bool)await NextAsync());
            JToken complete = await NextAsync("connection/connectionComplete");
            Assert.Null((string)complete["errorMessage"]);
            Assert.Equal("HR", (string)complete["currentSchema"]);
            Assert.Equal("HRDB", (string)complete["connectionSummary"]["dataSource"]);
            Assert.Equal(ConnectionSource.Editor, await FramedClient.Within(connected.Task));
            Assert.Equal("HR", service.GetCurrentUser("file:///a.sql"));
            // DotNetCore and ODP yield the very same provider instance.
            Assert.Same(ConnectionServiceProvider.GetProvider(Oracle.Management.Omo.OracleDBProviderType.DotNetCore), ConnectionServiceProvider.GetProvider(Oracle.Management.Omo.OracleDBProviderType.ODP));

            await SendAsync("connection/cancelConnect", "{\"uri\":\"file:///a.sql\",\"type\":\"Default\"}");
            Assert.True((bool)await NextAsync());
            await SendAsync("connection/disconnect", "{\"uri\":\"file:///a.sql\",\"type\":\"Default\"}");
            Assert.True((bool)await NextAsync());
            Assert.Equal(new[] { "file:///a.sql Default" }, disconnecting);
            Assert.True(service.IsDisconnected("file:///a.sql"));
            // Disconnecting a uri that is already disconnected answers false.
            await SendAsync("connection/disconnect", "{\"uri\":\"file:///a.sql\",\"type\":\"Default\"}");
            Assert.False((bool)await NextAsync());
        }

        [Fact]
        public async Task UnknownDataSourceAndIncompleteRequestsGiveTheErrorMessages()
        {
            await StartAsync();
            await SendAsync("connection/connect", $"{{\"ownerUri\":\"file:///b.sql\",\"type\":\"Default\",\"connectionAttributes\":{Attributes("NOSUCHDB")}}}");
            Assert.True((bool)await NextAsync());
            JToken failed = await NextAsync("connection/connectionComplete");
            Assert.Equal(12154, (int)failed["errorNumber"]);
            Assert.Equal("ORA-12154: TNS:could not resolve the connect identifier specified", (string)failed["errorMessage"]);
            // Only the password's case differs from the accepted request, so error 1017 comes from
            // that change alone.
            await SendAsync("connection/connect", $"{{\"ownerUri\":\"file:///b.sql\",\"type\":\"Default\",\"connectionAttributes\":{Attributes("HRDB").Replace("\"password\":\"hr\"", "\"password\":\"HR\"")}}}");
            Assert.True((bool)await NextAsync());
            Assert.Equal(1017, (int)(await NextAsync("connection/connectionComplete"))["errorNumber"]);   // passwords are case-sensitive

            await SendAsync("connection/connect", "{\"ownerUri\":\"file:///b.sql\",\"type\":\"Default\"}");
            Assert.True((bool)await NextAsync());
            Assert.Equal("The connect request has no connection attributes.", (string)(await NextAsync("connection/connectionComplete"))["messages"]);

            // A cancel without a uri answers false.
            await SendAsync("connection/cancelConnect", "{\"type\":\"Default\"}");
            Assert.False((bool)await NextAsync());
        }

        [Fact]
        public async Task DataSourcesAndSchemasComeFromTnsnamesAndTheDatabase()
        {
            await StartAsync();
            await SendAsync("connection/getDataSources", $"{{\"ownerUri\":\"file:///c.sql\",\"location\":{Newtonsoft.Json.JsonConvert.ToString(tnsAdmin)}}}");
            Assert.Equal(new[] { "HRDB", "SAMPLEDB" }, ((JArray)(await NextAsync())["dataSources"]).ToObject<string[]>());

            await SendAsync("connection/getSchemas", $"{{\"ownerUri\":\"file:///c.sql\",\"connectionAttributes\":{Attributes("SAMPLEDB")}}}");
            JToken schemas = await NextAsync();
            Assert.Equal(new[] { "HR" }, ((JArray)schemas["schemas"]).ToObject<string[]>());
            Assert.Equal("hr", (string)schemas["userIdUsedToConnect"]);
        }

        [Fact]
        public async Task ConfigurationChangeAndSessionDisconnectAreAnnounced()
        {
            var workspace = new WorkspaceService();
            workspace.Initialize(client.Manager);
            LanguageServerHost.Instance.ServiceRegistry.RegisterService(workspace);
            await StartAsync();
            // This is a notification without an id, so no answer comes; only the tnsAdminUpdated
            // event is awaited.
            await client.SendAsync("{\"jsonrpc\":\"2.0\",\"method\":\"workspace/didChangeConfiguration\",\"params\":{\"settings\":{\"oracledevtools\":{\"connection\":{\"configFilesLocation\":"
                + Newtonsoft.Json.JsonConvert.ToString(tnsAdmin) + "}}}}}");
            JToken updated = await NextAsync("connection/tnsAdminUpdated");
            Assert.True((bool)updated["updated"]);
            Assert.Equal(tnsAdmin, (string)updated["tnsAdmin"]);

            await SendAsync("connection/connect", $"{{\"ownerUri\":\"file:///d.sql\",\"type\":\"Default\",\"connectionAttributes\":{Attributes("HRDB")}}}");
            await NextAsync("connection/connectionComplete");
            // Called on the service directly, not through the client; the true shows up as
            // showMessage in the event.
            service.OnDbDisconnect("file:///d.sql", true);
            JToken gone = await NextAsync("connection/dbConnectDisconnect");
            Assert.False((bool)gone["connected"]);
            Assert.True((bool)gone["showMessage"]);
            Assert.Equal("file:///d.sql", (string)gone["ownerUri"]);
        }
    }
}
