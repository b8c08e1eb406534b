using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Services.Workspace;

namespace Tests.LanguageServer
{
    /// <summary>
    /// The script execution jobs through the handlers of ScriptExecutionService, the real CommunicationManager and the
    /// database stand-in on a copy of the sample HR database; the client acknowledges each message and answers prompts.
    /// </summary>
    [Collection("LanguageServerHost")]
    public class ScriptExecuteJobsTests
    {
        private const string Uri = "file:///script.sql";
        private readonly FramedClient client = new FramedClient();
        private readonly List<JObject> events = new List<JObject>();
        private int id;
        private bool answerPrompts = true;

        private string tnsAdmin;

        /// <summary>
        /// Sets up the database files, registers and starts the services, opens the document with
        /// the script and connects it.
        /// </summary>
        private async Task StartAsync(string script)
        {
            string stubs = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(stubs, "PlsqlTools.slnx")))
                stubs = Path.GetDirectoryName(stubs);
            stubs = Path.Combine(stubs, "stubs", "OracleDb");
            tnsAdmin = Directory.CreateTempSubdirectory("se").FullName;
            File.Copy(Path.Combine(stubs, "tnsnames.ora"), Path.Combine(tnsAdmin, "tnsnames.ora"));
            Directory.CreateDirectory(Path.Combine(tnsAdmin, "SampleDb"));
            File.Copy(Path.Combine(stubs, "SampleDb", "HR.sql"), Path.Combine(tnsAdmin, "SampleDb", "HR.sql"));
            foreach (IHostedService service in new IHostedService[] { new ConnectionServiceProvider(), new WorkspaceService(), new ScriptExecutionService() })
            {
                LanguageServerHost.Instance.ServiceRegistry.RegisterService(service);
                service.Initialize(client.Manager);
            }
            await client.Manager.StartAsync();
            // didOpen is a notification, so no answer is awaited.
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", method = "textDocument/didOpen",
                @params = new { textDocument = new { uri = Uri, languageId = "oraclesql", version = 1, text = script } } }));
            await ConnectAsync();
        }

        private async Task ConnectAsync(string uri = Uri)
        {
            await RequestAsync("connection/connect", new { ownerUri = uri, type = "Default", connectionSource = 0,
                connectionAttributes = new { dataSource = "HRDB", userID = "hr", password = "hr", tnsAdmin } });
            // The connect request is answered first. The completion event comes after it.
            await NextAsync("connection/connectionComplete");
        }

        private async Task<JToken> RequestAsync(string method, object parameters)
        {
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = ++id, method, @params = parameters }));
            return await NextAsync();
        }

        /// <summary>The answer to the last request or the named event; acknowledges messages and answers prompts with 101.</summary>
        private async Task<JToken> NextAsync(string eventName = null)
        {
            while (true)
            {
                JObject message = await client.ReceiveAsync();
                JToken p = message["params"];
                if ((string)message["method"] != null)
                    events.Add(message);
                // The prompt's own params go back with the first variable filled in, so the server
                // sees the request it sent.
                if ((string)message["method"] == "script/userinputRequired" && answerPrompts)
                {
                    p["inputVariables"][0]["value"] = "101";
                    // The "in" and "ack" ids never equal id.ToString(), so their answers are never
                    // taken for the answer to the pending request.
                    await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = "in" + id, method = "script/consumeUserInput", @params = p }));
                }
                else if ((string)p?["messageId"] != null)
                    await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = "ack" + (string)p["messageId"], method = "script/acknowledgeMessage",
                        @params = new { ownerUri = (string)p["ownerUri"], executionId = (string)p["executionId"], messageId = (string)p["messageId"] } }));
                // A request yields its result or its error. An event yields its params.
                if (eventName == null ? (string)message["id"] == id.ToString() : (string)message["method"] == eventName)
                    return eventName == null ? (message["result"] ?? message["error"]) : p;
            }
        }

        /// <summary>
        /// Flattens every batched message into single items of the requested type.
        /// </summary>
        private IEnumerable<JToken> Items(string requestMessageType) =>
            events.Where(e => (string)e["method"] == "script/executionBatchedMessage").SelectMany(e => e["params"]["messageList"])
                .Where(m => (string)m["requestMessageType"] == requestMessageType);

        [Fact]
        public async Task ScriptRunsThroughScriptExecuteWithPagingSaveAndPrompts()
        {
            // The failing select and the PL/SQL block come before the prompt, so the run must go
            // on past an error. The prompt for &id is answered with 101.
            await StartAsync(string.Join("\n",
                "select employee_id from employees order by employee_id;",
                "insert into departments values (30, 'Sales', 'Oxford');",
                "select * from nope;",
                "begin dbms_output.put_line('hi'); end;",
                "/",
                "select last_name from employees where employee_id = &id;"));
            await RequestAsync("script/execute", new { ownerUri = Uri, executionId = "e1", executionMode = 0 });
            await NextAsync("script/executionFinished");

            Assert.Contains(events, e => (string)e["method"] == "script/userinputRequired");
            List<JToken> data = Items("script/executionData").ToList();
            Assert.Equal(new[] { "100", "101", "201" }, data[0]["queryResult"]["rows"].Select(r => (string)((JObject)r).Properties().First().Value));
            // The insert and the failing select give no data, so data[1] is the last query, run
            // for employee 101.
            Assert.Equal("Kochhar", (string)((JObject)data[1]["queryResult"]["rows"][0]).Properties().First().Value);
            List<string> messages = Items("script/executionMessage").Select(m => (string)m["message"]).ToList();
            Assert.Contains("1 row inserted.", messages);
            Assert.Contains(messages, m => m.StartsWith("ORA-00942"));
            Assert.Contains("hi", messages);
            Assert.Contains("PL/SQL procedure successfully completed.", messages);

            var result = new { ownerUri = Uri, executionId = "e1", queryId = (string)data[0]["queryId"], queryResultId = (string)data[0]["queryResultId"] };
            // The rows are 100, 101, 201, and indices 3 to 3 return only 201. Here the indices are
            // 1-based and inclusive.
            await RequestAsync("script/dataBatch", new { result.ownerUri, result.executionId, result.queryId, result.queryResultId, startIndex = 3, endIndex = 3 });
            JToken page = await NextAsync("script/executionData");
            Assert.Equal("201", (string)((JObject)page["queryResult"]["rows"].Single()).Properties().First().Value);
            await RequestAsync("script/saveQueryResult", new { result.ownerUri, result.executionId, result.queryId, result.queryResultId, fileFormat = 0, saveType = 0 });
            JToken saved = await NextAsync("script/saveQueryResultFinished");
            // The header and the three rows are checked. The \r characters are removed so line
            // endings do not matter.
            Assert.Equal("EMPLOYEE_ID\n100\n101\n201\n", ((string)saved["formattedResult"]).Replace("\r", ""));
        }

        [Fact]
        public async Task ConnectInAScriptConnectsTheDocument()
        {
            await StartAsync("connect hr/hr@HRDB\nselect user from dual;");
            await RequestAsync("script/execute", new { ownerUri = Uri, executionId = "k1", executionMode = 0 });
            await NextAsync("script/executionFinished");

            Assert.Contains("Connected.", Items("script/executionMessage").Select(m => (string)m["message"]));
            JToken connected = events.Last(e => (string)e["method"] == "connection/dbConnectDisconnect")["params"];
            Assert.True((bool)connected["connected"]);
            Assert.Equal(Uri, (string)connected["ownerUri"]);
        }

        [Fact]
        public async Task DisconnectInAScriptDropsTheDocumentsConnection()
        {
            await StartAsync("disconnect");
            await RequestAsync("script/execute", new { ownerUri = Uri, executionId = "d1", executionMode = 0 });
            await NextAsync("script/executionFinished");

            JToken disconnected = events.Single(e => (string)e["method"] == "connection/dbConnectDisconnect")["params"];
            Assert.False((bool)disconnected["connected"]);
            Assert.Equal(Uri, (string)disconnected["ownerUri"]);
            // After the script's disconnect no connection remains, so the request answers false.
            Assert.False((bool)await RequestAsync("connection/disconnect", new { uri = Uri }));
        }

        [Fact]
        public async Task HistoryItemAndBookmarkRun()
        {
            await StartAsync("select 1 from dual;");
            // a history or bookmark run closes the connections of its document when it ends: the bookmark runs in another
            await ConnectAsync("file:///bookmark.sql");
            await RequestAsync("queryHistoryManager/runHistoryObject", new { ownerUri = Uri, executionId = "h1", sqlQuery = "select count(*) from employees;" });
            await NextAsync("script/executionFinished");
            await RequestAsync("queryBookmarkManager/runBookmarkQuery", new { ownerUri = "file:///bookmark.sql", executionId = "b1", sqlQuery = "select max(salary) from employees;" });
            await NextAsync("script/executionFinished");

            // "3" is the employee count from the history run, and "24000" the top salary from the
            // bookmark run.
            Assert.Equal(new[] { "3", "24000" }, Items("script/executionData").Select(d => (string)((JObject)d["queryResult"]["rows"][0]).Properties().First().Value));
        }

        [Fact]
        public async Task ExecutionCancelStopsTheRunWaitingForInput()
        {
            await StartAsync("select &x from dual;\nprompt after");
            // With prompts left unanswered, the run stays blocked waiting for input until it is
            // cancelled.
            answerPrompts = false;
            await RequestAsync("script/execute", new { ownerUri = Uri, executionId = "c1", executionMode = 0 });
            await NextAsync("script/userinputRequired");
            await RequestAsync("script/executionCancel", new { ownerUri = Uri, executionId = "c1" });
            // the run may end before the answer to the cancel request comes
            if (!events.Any(e => (string)e["method"] == "script/executionFinished"))
                await NextAsync("script/executionFinished");

            Assert.Contains(events, e => (string)e["method"] == "script/executionCancelled");
            // The cancel stops the run before the prompt line after the input, and no query data
            // is produced.
            Assert.DoesNotContain(Items("script/executionMessage"), m => (string)m["message"] == "after");
            Assert.Empty(Items("script/executionData"));
        }
    }
}
