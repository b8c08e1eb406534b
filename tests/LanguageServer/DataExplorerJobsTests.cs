using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalraNia.Contract;
using ZalraNia.Infrastructure;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.DataExplorer;
using ZalraNia.Services.LanguageService;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Services.Workspace;

namespace Tests.LanguageServer
{
    /// <summary>
    /// DisableParallelization keeps this collection from running beside any other, because the
    /// services register in the process-wide LanguageServerHost registry.
    /// </summary>
    [CollectionDefinition("LanguageServerHost", DisableParallelization = true)]
    public class LanguageServerHostCollection
    {
    }

    /// <summary>
    /// The data explorer jobs through DataExplorerService's handlers, the real CommunicationManager and the database
    /// stand-in on a copy of the sample HR database. The services share LanguageServerHost's registry, so the class
    /// runs alone.
    /// </summary>
    [Collection("LanguageServerHost")]
    public class DataExplorerJobsTests
    {
        private const string Uri = "file:///dx.sql";
        private readonly FramedClient client = new FramedClient();
        private int id;

        private async Task StartAsync(string userID = "hr", string password = "hr")
        {
            string stubs = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(stubs, "PlsqlTools.slnx")))
                stubs = Path.GetDirectoryName(stubs);
            stubs = Path.Combine(stubs, "stubs", "OracleDb");
            // Each StartAsync uses a fresh folder, so every test starts from its own unmodified
            // copy of the sample files.
            string tnsAdmin = Directory.CreateTempSubdirectory("dx").FullName;
            File.Copy(Path.Combine(stubs, "tnsnames.ora"), Path.Combine(tnsAdmin, "tnsnames.ora"));
            Directory.CreateDirectory(Path.Combine(tnsAdmin, "SampleDb"));
            File.Copy(Path.Combine(stubs, "SampleDb", "HR.sql"), Path.Combine(tnsAdmin, "SampleDb", "HR.sql"));
            // Adds a second user whose credentials RunOfAnotherSchemasProcedureUsesItsOwnersNames
            // connects with.
            File.WriteAllText(Path.Combine(tnsAdmin, "SampleDb", "SCOTT.sql"), "ALTER USER SCOTT IDENTIFIED BY tiger;\n");
            // All services are registered and initialized before the manager starts, so every
            // handler is in place when the first message is read.
            foreach (IHostedService service in new IHostedService[] { new ConnectionServiceProvider(), new WorkspaceService(), new LanguageServiceProvider(), new ScriptExecutionService(), new DataExplorerService() })
            {
                LanguageServerHost.Instance.ServiceRegistry.RegisterService(service);
                service.Initialize(client.Manager);
            }
            await client.Manager.StartAsync();
            await RequestAsync("connection/connect", new { ownerUri = Uri, type = "Default", connectionSource = 0,
                connectionAttributes = new { dataSource = "HRDB", userID, password, tnsAdmin } });
            // Waits for the connection to finish, so every later request finds it open;
            // RequestAsync has already consumed the connect answer.
            await NextAsync("connection/connectionComplete");
        }

        private async Task<JToken> RequestAsync(string method, object parameters)
        {
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = ++id, method, @params = parameters }));
            return await NextAsync();
        }

        private async Task<JToken> NextAsync(string eventName = null)
        {
            while (true)
            {
                JObject message = await client.ReceiveAsync();
                // Any message carrying a messageId is acknowledged with script/acknowledgeMessage
                // as it passes, whether the caller wants it or not. The "ack"-prefixed id of the
                // acknowledgement never equals a numeric request id, so its answer is skipped.
                if ((string)message["params"]?["messageId"] != null)
                    await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", method = "script/acknowledgeMessage", id = "ack" + (string)message["params"]["messageId"],
                        @params = new { ownerUri = Uri, executionId = (string)message["params"]["executionId"], messageId = (string)message["params"]["messageId"] } }));
                // The id is compared as a string, so the match does not depend on whether the
                // server echoes it as a number or a string.
                if (eventName == null ? (string)message["id"] == id.ToString() : (string)message["method"] == eventName)
                    return eventName == null ? (message["result"] ?? message["error"]) : message["params"];
            }
        }

        private Task<JToken> GetObjectsAsync(string type, params object[] restrictions)
        {
            // Restrictions come as type and value pairs, for example ("Owner", "HR", "ParentName",
            // "EMPLOYEES") gives two. An odd last item is dropped by the integer division.
            object[] r = new object[restrictions.Length / 2];
            for (int i = 0; i < r.Length; i++)
                r[i] = new { m_vRestrictionType = restrictions[2 * i], m_vRestriction = restrictions[2 * i + 1] };
            return RequestAsync("dataExplorer/getObjects", new { ownerUri = Uri, type, restrictions = r });
        }

        [Fact]
        public async Task GetObjectsListsTheSampleSchemaObjects()
        {
            await StartAsync();
            Assert.Contains("HR", (await GetObjectsAsync("USER"))["objects"].Select(o => (string)o["name"]));
            Assert.Equal(new[] { "DEPARTMENTS", "EMPLOYEES" }, (await GetObjectsAsync("TABLE", "Owner", "HR"))["objects"].Select(o => (string)o["name"]));
            JToken columns = (await GetObjectsAsync("TABLE_COLUMN", "Owner", "HR", "ParentName", "EMPLOYEES"))["objects"];
            Assert.Equal("EMPLOYEE_ID", (string)columns[0]["name"]);
            Assert.Equal("NUMBER", (string)columns[0]["dataTypeName"]);
            Assert.Equal("EMP_DETAILS_VIEW", (string)(await GetObjectsAsync("VIEW", "Owner", "HR"))["objects"][0]["name"]);
            Assert.Equal("ADD_DEPARTMENT", (string)(await GetObjectsAsync("PROCEDURE", "Owner", "HR"))["objects"][0]["name"]);
            Assert.Equal("EMP_PKG", (string)(await GetObjectsAsync("PACKAGE", "Owner", "HR"))["objects"][0]["name"]);
            JToken function = (await GetObjectsAsync("PACKAGE_FUNCTION", "Owner", "HR", "ParentName", "EMP_PKG"))["objects"][0];
            Assert.Equal("GET_SALARY", (string)function["name"]);
            Assert.False((bool)function["isProcedure"]);
            Assert.Equal("DEPARTMENTS_SEQ", (string)(await GetObjectsAsync("SEQUENCE", "Owner", "HR"))["objects"][0]["name"]);
            JToken synonym = (await GetObjectsAsync("SYNONYM", "Owner", "HR"))["objects"][0];
            Assert.Equal("EMPLOYEES", (string)synonym["referencedName"]);
            Assert.Equal("TABLE", (string)synonym["referencedType"]);
        }

        [Fact]
        public async Task DescribeAndGenerateStatementUseTheTableColumnsAndKey()
        {
            await StartAsync();
            string describe = (string)(await RequestAsync("dataExplorer/describeObject", new { connectionUri = Uri, schemaName = "HR", objectName = "EMPLOYEES", objectType = "TABLE" }))["message"];
            Assert.Matches(@"LAST_NAME\s+NOT NULL VARCHAR2\(25\)", describe);
            string procedure = (string)(await RequestAsync("dataExplorer/describeObject", new { connectionUri = Uri, schemaName = "HR", objectName = "ADD_DEPARTMENT", objectType = "PROCEDURE" }))["message"];
            Assert.Matches(@"P_LOCATION\s+VARCHAR2\s+IN\s+DEFAULT", procedure);
            string select = (string)(await RequestAsync("dataExplorer/generateStatement", new { connectionUri = Uri, schemaName = "HR", objectName = "EMPLOYEES", objectType = "TABLE", statementType = "Select" }))["message"];
            Assert.Contains("FROM", select);
            // Newlines are folded to spaces first, because the generated statement spans lines
            // with the platform newline.
            Assert.Contains("EMPLOYEE_ID = NUMBER(6);", select.Replace(Environment.NewLine, " "));
            string create = (string)(await RequestAsync("dataExplorer/generateStatement", new { connectionUri = Uri, schemaName = "HR", objectName = "EMPLOYEES", objectType = "TABLE", statementType = "Create" }))["message"];
            Assert.Contains("CONSTRAINT EMP_EMP_ID_PK PRIMARY KEY (EMPLOYEE_ID)", create);
            JToken missing = await RequestAsync("dataExplorer/generateStatement", new { connectionUri = Uri, schemaName = "HR", objectName = "NOPE", objectType = "TABLE", statementType = "Insert" });
            Assert.Equal("The object HR.NOPE does not exist.", (string)missing["message"]);
        }

        [Fact]
        public async Task FetchSourceReturnsThePackageText()
        {
            await StartAsync();
            JToken source = await RequestAsync("dataExplorer/fetchSource", new { ownerUri = Uri, objectType = "PACKAGE", objectName = "EMP_PKG", schemaName = "HR" });
            Assert.StartsWith("CREATE OR REPLACE PACKAGE EMP_PKG AS", (string)source["sourceText"]);
            Assert.False(string.IsNullOrEmpty((string)source["modifiedDateTime"]));
            JToken qualified = await RequestAsync("dataExplorer/fetchSource", new { ownerUri = Uri, objectType = "PACKAGE_BODY", objectName = "EMP_PKG", schemaName = "HR", appendSchema = true });
            Assert.StartsWith("CREATE OR REPLACE PACKAGE BODY \"HR\".EMP_PKG AS", (string)qualified["sourceText"]);
        }

        private async Task OpenAsync(string fileUri, string text)
        {
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", method = "textDocument/didOpen",
                @params = new { textDocument = new { uri = fileUri, languageId = "oraclesql", version = 1, text } } }));
        }

        [Fact]
        public async Task SaveUpdatesTheSourceAndABrokenUnitComesBackAsDiagnostics()
        {
            await StartAsync();
            const string file = "file:///ADD_JOB.sql";
            await OpenAsync(file, "CREATE OR REPLACE PROCEDURE HR.ADD_JOB (P_X IN NUMBER) IS\nBEGIN\n  DBMS_OUTPUT.PUT_LINE('x' || P_X);\nEND;\n");
            JToken saved = await RequestAsync("dataExplorer/saveToDatabase", new { fileUri = file, ownerUri = Uri, objectType = "PROCEDURE", objectName = "ADD_JOB", schemaName = "HR" });
            Assert.Equal(0, (int)saved["messageType"]);
            JToken source = await RequestAsync("dataExplorer/fetchSource", new { ownerUri = Uri, objectType = "PROCEDURE", objectName = "ADD_JOB", schemaName = "HR" });
            Assert.Contains("PUT_LINE('x' || P_X)", (string)source["sourceText"]);
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", method = "textDocument/didChange",
                @params = new { textDocument = new { uri = file, version = 2 }, contentChanges = new[] { new { text = "CREATE OR REPLACE PROCEDURE HR.ADD_JOB IS\nBEGIN\n  GOTO nowhere;\nEND;\n" } } } }));
            JToken broken = await RequestAsync("dataExplorer/saveToDatabase", new { fileUri = file, ownerUri = Uri, objectType = "PROCEDURE", objectName = "ADD_JOB", schemaName = "HR" });
            Assert.Equal(3, (int)broken["messageType"]);
            // The diagnostics come as a separate notification, after the save answer.
            JToken diagnostics = await NextAsync("textDocument/publishDiagnostics");
            Assert.Equal(file, (string)diagnostics["uri"]);
            Assert.NotEmpty(diagnostics["diagnostics"]);
        }

        [Fact]
        public async Task SaveOfABrokenPackageBodyGivesItsErrorsAsDiagnostics()
        {
            await StartAsync();
            const string file = "file:///EMP_PKG_BODY.sql";
            await OpenAsync(file, "CREATE OR REPLACE PACKAGE BODY HR.EMP_PKG AS\n  FUNCTION GET_SALARY (P_EMPLOYEE_ID IN NUMBER) RETURN NUMBER IS\n  BEGIN\n    GOTO nowhere;\n  END GET_SALARY;\nEND EMP_PKG;\n");
            JToken broken = await RequestAsync("dataExplorer/saveToDatabase", new { fileUri = file, ownerUri = Uri, objectType = "PACKAGE_BODY", objectName = "EMP_PKG", schemaName = "HR" });
            Assert.Equal(3, (int)broken["messageType"]);
            // Ranges are zero-based: GOTO is on the fourth line of the text (CREATE, FUNCTION,
            // BEGIN, GOTO), so the start line is 3.
            Assert.Equal(3, (int)(await NextAsync("textDocument/publishDiagnostics"))["diagnostics"].Single()["range"]["start"]["line"]);
        }

        [Fact]
        public async Task SaveRefusesAnotherObjectSeveralObjectsAndAChangedOrMissingOne()
        {
            await StartAsync();
            const string file = "file:///EMP_PKG.sql";
            await OpenAsync(file, "CREATE OR REPLACE PROCEDURE HR.OTHER IS\nBEGIN\n  NULL;\nEND;\n");
            object Save(string name, bool check) => new { fileUri = file, ownerUri = Uri, objectType = "PROCEDURE", objectName = name, schemaName = "HR", checkObjectState = check, modifiedDateTime = "01/01/2001 00:00:00" };
            // The file creates HR.OTHER, while the request names ADD_DEPARTMENT.
            Assert.Equal("The script creates objects of another schema than ADD_DEPARTMENT.", (string)(await RequestAsync("dataExplorer/saveToDatabase", Save("ADD_DEPARTMENT", false)))["message"]);
            Assert.Equal(4, (int)(await RequestAsync("dataExplorer/saveToDatabase", Save("OTHER", true)))["messageType"]);
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", method = "textDocument/didChange",
                @params = new { textDocument = new { uri = file, version = 2 }, contentChanges = new[] { new { text = "CREATE OR REPLACE PROCEDURE HR.ADD_DEPARTMENT IS\nBEGIN\n  NULL;\nEND;\n/\nCREATE SEQUENCE S2;\n" } } } }));
            // The script holds two statements separated by "/", so it creates more than one
            // object.
            Assert.Equal(1, (int)(await RequestAsync("dataExplorer/saveToDatabase", Save("ADD_DEPARTMENT", false)))["messageType"]);
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", method = "textDocument/didChange",
                @params = new { textDocument = new { uri = file, version = 3 }, contentChanges = new[] { new { text = "CREATE OR REPLACE PROCEDURE HR.ADD_DEPARTMENT IS\nBEGIN\n  NULL;\nEND;\n" } } } }));
            Assert.Equal(5, (int)(await RequestAsync("dataExplorer/saveToDatabase", Save("ADD_DEPARTMENT", true)))["messageType"]);
        }

        [Fact]
        public async Task CompileWithDebugSetsTheDebugFlag()
        {
            await StartAsync();
            JToken compiled = await RequestAsync("dataExplorer/compileCodeObject", new { connectionUri = Uri, objectType = "PROCEDURE", objectName = "ADD_DEPARTMENT", schemaName = "HR", debug = true });
            Assert.Contains("PLSQL_OPTIMIZE_LEVEL = 1", (string)compiled["queryText"]);
            JToken props = await RequestAsync("dataExplorer/fetchBasicObjectProperties", new { connectionUri = Uri, objectType = "PROCEDURE", objectName = "ADD_DEPARTMENT", schemaName = "HR" });
            Assert.True((bool)props["object"]["compiledWithDebug"]);
        }

        [Fact]
        public async Task CompileOfABrokenUnitGivesItsErrorsAsDiagnosticsWhenItsEditorOpens()
        {
            await StartAsync();
            await OpenAsync("file:///BAD.sql", "CREATE OR REPLACE PROCEDURE HR.BAD IS\nBEGIN\n  GOTO nowhere;\nEND;\n");
            await RequestAsync("dataExplorer/saveToDatabase", new { fileUri = "file:///BAD.sql", ownerUri = Uri, objectType = "PROCEDURE", objectName = "BAD", schemaName = "HR" });
            JToken compiled = await RequestAsync("dataExplorer/compileCodeObject", new { connectionUri = Uri, objectType = "PROCEDURE", objectName = "BAD", schemaName = "HR", fileUri = "file:///HR.BAD.sql" });
            // The answer asks the client to open the object; its diagnostics are only published
            // after editorOpened names the file.
            Assert.Equal((1, true), ((int)compiled["messageType"], (bool)compiled["openObject"]));
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", method = "dataExplorer/editorOpened", @params = new { ownerUri = Uri, fileUri = "file:///HR.BAD.sql" } }));
            JToken diagnostics;
            // Diagnostics for BAD.sql from the earlier save may come first; they are skipped until
            // those for the opened editor's file arrive.
            do diagnostics = await NextAsync("textDocument/publishDiagnostics"); while ((string)diagnostics["uri"] != "file:///HR.BAD.sql");
            Assert.Equal(2, (int)diagnostics["diagnostics"].Single()["range"]["start"]["line"]);
        }

        [Fact]
        public async Task RunPromptsForTheParametersAndGivesTheOutputLinesAndOutValues()
        {
            await StartAsync();
            await RequestAsync("dataExplorer/runCodeObject", new { ownerUri = Uri, connectionUri = Uri, executionId = "1", objectType = "PROCEDURE", objectName = "ADD_DEPARTMENT", schemaName = "HR" });
            JToken input = await NextAsync("script/userinputRequired");
            // The request's parameters are edited in place and sent back whole.
            // useNullValueForBinding false makes the given value be bound instead of a null.
            input["inputVariables"][0]["value"] = "Research";
            input["inputVariables"][0]["useNullValueForBinding"] = false;
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = "input", method = "script/consumeUserInput", @params = input }));
            Assert.Contains("Department Research added as 30", (string)(await NextAsync("script/executionMessage"))["message"]);
            JToken output = await NextAsync("script/codeObjectOutput");
            // The third variable carries the out value set by the procedure.
            Assert.Equal("30", (string)output["inputVariables"][2]["value"]);
        }

        [Fact]
        public async Task RunOfAnotherSchemasProcedureUsesItsOwnersNames()
        {
            await StartAsync("scott", "tiger");
            await RequestAsync("dataExplorer/runCodeObject", new { ownerUri = Uri, connectionUri = Uri, executionId = "3", objectType = "PROCEDURE", objectName = "ADD_DEPARTMENT", schemaName = "HR" });
            JToken input = await NextAsync("script/userinputRequired");
            input["inputVariables"][0]["value"] = "Sales";
            input["inputVariables"][0]["useNullValueForBinding"] = false;
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = "input", method = "script/consumeUserInput", @params = input }));
            Assert.Contains("Department Sales added as 30", (string)(await NextAsync("script/executionMessage"))["message"]);   // HR's sequence
        }

        [Fact]
        public async Task DebugSettingsAcceptOnlyAnAddressOfThisMachine()
        {
            await StartAsync();
            // 300 is beyond the 0 to 255 range of an IPv4 octet.
            JToken bad = await RequestAsync("plsqlDebug/validateSettings", new { startPort = 65000, endPort = 65010, hostIp = "300.1.1.1" });
            Assert.Equal("300.1.1.1 is not a valid IP address of this machine.", (string)bad["message"]);
            Assert.Equal(0, (int)(await RequestAsync("plsqlDebug/validateSettings", new { hostIp = "127.0.0.1" }))["messageType"]);
            Assert.True((bool)(await RequestAsync("plsqlDebug/verifyIPAddress", new { ipAddress = "127.0.0.1" }))["isValid"]);
            Assert.False((bool)(await RequestAsync("plsqlDebug/verifyIPAddress", new { ipAddress = "192.0.2.77" }))["isValid"]);
            Assert.NotNull((await RequestAsync("plsqlDebug/getIPAddresses", new { }))["ipAddresses"]);
            Assert.NotNull(await RequestAsync("plsqlDebug/startBlockExecution", new { connectionUri = Uri }));
        }

        [Fact]
        public async Task ShowObjectDataPagesTheRows()
        {
            await StartAsync();
            // Sent without RequestAsync because the rows arrive as events; NextAsync skips the
            // request's own answer. A fetch size of 2 pages the rows two at a time.
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = ++id, method = "dataExplorer/showObjectData", @params = new { ownerUri = Uri, connectionUri = Uri, schemaName = "HR", objectName = "EMPLOYEES", executionId = "7", showDataFetchSize = 2 } }));
            JToken data = await NextAsync("script/executionData");
            // Row values are keyed by the column name and its index.
            Assert.Equal("100", (string)data["queryResult"]["rows"][0]["EMPLOYEE_ID:0"]);
            Assert.Equal((int)ZalraNia.Services.MessageType.Success, (int)(await NextAsync("script/executionFinished"))["messageType"]);
        }

        [Fact]
        public async Task SymbolInformationListsTheDocumentAndCodeObjectSymbols()
        {
            await StartAsync();
            new ZalraNia.Services.CodeNavigation.CodeNavigationService().Initialize(client.Manager);
            const string file = "file:///sym.sql";
            await OpenAsync(file, "CREATE OR REPLACE PROCEDURE P1 (A IN NUMBER) IS\n  V NUMBER;\nBEGIN\n  V := A;\nEND;\n/\n");
            JToken symbols = await RequestAsync("textDocument/symbolInformationRequest", new { ownerUri = file });
            // Parameter A is not a symbol of its own; it is listed under P1's symbolParams.
            Assert.Equal(new[] { "P1", "V" }, symbols.Select(x => (string)x["objectName"]));
            Assert.Equal("A", (string)symbols[0]["symbolParams"][0]["name"]);
            JToken objectSymbols = await RequestAsync("textDocument/codeObjectSymbolInformationRequest", new { ownerUri = Uri, objectType = "PACKAGE_BODY", objectName = "EMP_PKG", objectSchema = "HR", connectedSchema = "HR" });
            Assert.Contains("FUNCTION GET_SALARY", objectSymbols.Select(x => (string)x["displayName"]));
        }

        [Fact]
        public async Task RunOfAFunctionGivesItsReturnValue()
        {
            await StartAsync();
            const string file = "file:///TWICE.sql";
            await OpenAsync(file, "CREATE OR REPLACE FUNCTION HR.TWICE (P_X IN NUMBER) RETURN NUMBER IS\nBEGIN\n  RETURN P_X * 2;\nEND;\n");
            await RequestAsync("dataExplorer/saveToDatabase", new { fileUri = file, ownerUri = Uri, objectType = "FUNCTION", objectName = "TWICE", schemaName = "HR" });
            await RequestAsync("dataExplorer/runCodeObject", new { ownerUri = Uri, connectionUri = Uri, executionId = "2", objectType = "FUNCTION", objectName = "TWICE", schemaName = "HR" });
            JToken input = await NextAsync("script/userinputRequired");
            // For a function, variable 0 holds the return value, so the parameter P_X is at index
            // 1. 21 doubled gives 42 back at index 0.
            input["inputVariables"][1]["value"] = "21";
            input["inputVariables"][1]["useNullValueForBinding"] = false;
            await client.SendAsync(JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = "input", method = "script/consumeUserInput", @params = input }));
            Assert.Equal("42", (string)(await NextAsync("script/codeObjectOutput"))["inputVariables"][0]["value"]);
        }
    }
}
