using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Oracle.Tools.Shared.DbProviders.Contracts;
using Oracle.Tools.Shared.Intellisense;
using Oracle.VsDevTools.ManagedSqlPlus;
using Xunit;
using ZalraNia.Infrastructure;
using ZalraNia.Services.ConnectionManager;
using ZalraNia.Services.Workspace;
using ZalraNia.Services.LanguageService;
using ZalraNia.Services.LanguageService.Contracts;
using ZalraNia.Services.Workspace.Contracts;

namespace Tests.LanguageServer
{
    /// <summary>
    /// The language service without a database: tokens at the caret, aliases, statement context and items in scope.
    /// </summary>
    public class LanguageServiceTests
    {
        /// <summary>
        /// The caret goes at the end of the single line, so each test string ends exactly where the
        /// user would be typing.
        /// </summary>
        private static TokenRequestResponse Tokens(string line, TokenSource source) =>
            DocumentLangServiceInfo.GetTokens(new PLSQLScriptFile(null, "file:///t.sql", line, false),
                new TokenRequestParameter { URI = "file:///t.sql", Line = 0, Column = line.Length, Source = source });

        [Fact]
        public void GetTokensAfterSchemaTableDot()
        {
            TokenRequestResponse r = Tokens("SELECT * FROM hr.employees.", TokenSource.AutoComplete);
            // After a trailing dot the word being typed is empty, so Token1 is null and the names
            // before the dot move up to Token2 and Token3. The DB-formatted forms are upper-cased.
            Assert.Equal(("hr", "employees", "HR", "EMPLOYEES", (string)null), (r.Token3, r.Token2, r.DBFormattedToken3, r.DBFormattedToken2, r.Token1));
            Assert.Equal(TokenTerminator.EndWithDOT, r.TokenTerminator);
        }

        [Fact]
        public void MethodParameterTokensCountTheCommasBeforeTheCaret()
        {
            // Commas inside the nested call f(1, 2) and inside the literal 'a,b' are not counted.
            // Only the two top-level commas after them are, which gives 2.
            TokenRequestResponse r = Tokens("BEGIN hr.emp_pkg.raise_salary(f(1, 2), 'a,b',", TokenSource.MethodParameter);
            Assert.Equal(2, r.CommaCount);
            // With a schema present, the method is Token1, the package Token2 and the schema
            // Token3.
            Assert.Equal(("HR", "EMP_PKG", "RAISE_SALARY"), (r.DBFormattedToken3, r.DBFormattedToken2, r.DBFormattedToken1));
            // Even a bare "(" with no name before it ends for the signature provider.
            Assert.Equal(TokenTerminator.EndForSignatureProvider, Tokens("(1,", TokenSource.MethodParameter).TokenTerminator);
        }

        [Fact]
        public void AliasesAndStatementContextAtTheCaret()
        {
            string line = "SELECT e.last_name n FROM hr.employees e JOIN departments d ON d.department_id = e.department_id WHERE ";
            // The statement goes on past the caret prefix, so the parser sees a whole statement
            // ending in ';'.
            string statement = line + "e.salary > 1;";
            var request = new TokenRequestParameter { Line = 3, Column = line.Length + 1, Source = TokenSource.AutoComplete };
            (AliasInfo aliases, OracleInternal.StatementsInfo.StatementContext context) =
                oracleAutoCompletionHelper.getAliasesAndStamentContext(statement, request, statement, 3);
            // Aliases are sorted because the assertion does not rely on the order they come back
            // in.
            Assert.Equal(new[] { "d", "e" }, aliases.TableAliases.Select(a => a.Alias).OrderBy(a => a));
            // The alias resolves to the table name alone, upper-cased and without the "hr" schema.
            Assert.Equal("EMPLOYEES", ((ParsedTable)aliases.TableAliases.First(a => a.Alias == "e").ParsedObject).DBFormatedName);
            // "n" follows its column without AS and is still taken as the only column alias.
            Assert.Equal("n", aliases.ColumnAliases.Single().Alias);
            Assert.Equal(OracleInternal.StatementsInfo.StatementContext.where_clause, context);
        }

        [Fact]
        public void AliasesContextAndDeclarationsInABlockAsTheServerHandsIt()
        {
            string block = "DECLARE\n  v_total NUMBER := 0;\n  CURSOR c_emp IS SELECT e.salary FROM employees e WHERE e.department_id = 90;\n" +
                "BEGIN\n  FOR r IN c_emp LOOP v_total := v_total + r.salary; END LOOP;\nEND;";
            foreach (string statement in new[] { block + "\n/", block + " /" }) // its own '/' line; the ' /' the server appends
            {
                var request = new TokenRequestParameter { Line = 12, Column = 59, Source = TokenSource.AutoComplete };
                (AliasInfo aliases, OracleInternal.StatementsInfo.StatementContext context) =
                    oracleAutoCompletionHelper.getAliasesAndStamentContext("", request, statement, 10);
                Assert.Equal("EMPLOYEES", ((ParsedTable)aliases.TableAliases.Single(a => a.Alias == "e").ParsedObject).DBFormatedName);
                Assert.Equal(OracleInternal.StatementsInfo.StatementContext.where_clause, context);
                // Only named declarations count. The loop record r is not expected among them, and
                // the sort is ordinal so the order does not depend on culture.
                Assert.Equal(new[] { "c_emp", "v_total" }, oracleAutoCompletionHelper.getParseContext(statement).CodeBlockItems
                    .Where(i => i.Identifier != null).Select(i => i.Identifier.Name).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        /// <summary>The steps of statementContextRequest: parse, offset, hover tokens, items in scope.</summary>
        private static (StatementScopeItems, AliasInfo) ScopeAt(string statement, string hovered)
        {
            var script = new PLSQLScriptFile(null, "file:///t.sql", statement, false);
            // A session with no connection is used only to split the text into commands. Single()
            // requires the text to hold exactly one command.
            var cmd = new OracleSQLPlusSession(null, null, null, null, null, null, false, null, null, null, null).FetchParsedQueries(statement, ScriptSourceType.Text).Single();
            var parseContext = oracleAutoCompletionHelper.getParseContext(statement);
            // IndexOf finds the first occurrence, so the hovered text must first appear where the
            // caret is meant to be.
            var request = new StatementContextRequestParams { FileUri = script.FileUri, Line = 0, Column = statement.IndexOf(hovered) };
            // The caret's line and column become an offset, measured from where the parsed command
            // starts.
            request.Offset = ParserUtils.GetPositionFromLineAndColumn(parseContext, script, 0, request.Column, cmd.StartLine, cmd.StartColumn);
            var tokens = DocumentLangServiceInfo.GetTokens(script, new TokenRequestParameter { Line = 0, Column = request.Column, Source = TokenSource.Hover }, statement, request.Offset);
            (StatementScopeItems items, AliasInfo aliases, bool isIdentifier) = DocumentLangServiceInfo.GetItemsinScope(tokens, parseContext, request, cmd, true);
            return (items, aliases);
        }

        [Fact]
        public void StatementContextGivesTheTableOfAQualifiedColumn()
        {
            (StatementScopeItems items, AliasInfo aliases) = ScopeAt("SELECT e.last_name FROM hr.employees e WHERE e.salary > 1;", "salary >");
            // Hovering a column of an aliased table matches no object. The table comes back in
            // Tables instead.
            Assert.Empty(items.MatchedObjects);
            // Schema and name keep the case written in the statement.
            Assert.Equal(("hr", "employees"), (items.Tables.Single().Schema, items.Tables.Single().Name));
            Assert.Equal("e", aliases.TableAliases.Single().Alias);
        }
    }

    /// <summary>
    /// The intellisense metadata and the handlers on the sample HR schema of the database stand-in (stubs/OracleDb), on a copy of it.
    /// </summary>
    [Collection("LanguageServerHost")]
    public sealed class LanguageServiceDbTests : IDisposable
    {
        private readonly OracleManagedCoreDataAccessDbProvider provider = new OracleManagedCoreDataAccessDbProvider();
        private readonly DbConnection connection;
        private readonly string tnsAdmin = Directory.CreateTempSubdirectory("ls").FullName;

        public LanguageServiceDbTests()
        {
            // Walks up from the build output to the folder holding the solution file. If none is
            // found, GetDirectoryName ends at null and Path.Combine throws.
            string stubs = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(stubs, "PlsqlTools.slnx")))
                stubs = Path.GetDirectoryName(stubs);
            stubs = Path.Combine(stubs, "stubs", "OracleDb");
            // Each test instance gets its own copy of tnsnames.ora and the HR script in a fresh
            // temp folder. Changes such as the CREATE TABLE below then never reach the files under
            // stubs.
            File.Copy(Path.Combine(stubs, "tnsnames.ora"), Path.Combine(tnsAdmin, "tnsnames.ora"));
            Directory.CreateDirectory(Path.Combine(tnsAdmin, "SampleDb"));
            File.Copy(Path.Combine(stubs, "SampleDb", "HR.sql"), Path.Combine(tnsAdmin, "SampleDb", "HR.sql"));
            // HRDB is resolved through the tnsnames.ora copied into tnsAdmin.
            connection = provider.CreateDbProviderConnection("DATA SOURCE=HRDB;USER ID=hr;PASSWORD=hr", tnsAdmin, null);
            connection.Open();
        }

        public void Dispose() => connection.Dispose();

        [Fact]
        public async Task SubObjectsOfTablesPackagesAndProcedures()
        {
            var metadata = new IntellisenseMetadata(provider, "HR", "file:///t.sql", Oracle.Management.Omo.DatabaseVersion.V19c);
            Task<List<CompletionItem>> Of(string name, SchemaObjectType type, string child = null) => metadata.GetObjectsAsync(name, child, "HR", type, connection);

            List<CompletionItem> columns = await Of("EMPLOYEES", SchemaObjectType.Table);
            // Columns come back in table order, not sorted.
            Assert.Equal(new[] { "EMPLOYEE_ID", "FIRST_NAME", "LAST_NAME", "EMAIL", "HIRE_DATE", "SALARY", "DEPARTMENT_ID" }, columns.Select(c => c.Name));
            // columns[2] is LAST_NAME. Nullability is reported as the text "NOT NULL".
            Assert.Equal((SchemaObjectType.Column, "NOT NULL", "EMPLOYEES"), (columns[2].ObjectType, columns[2].Nullable, columns[2].ParentName));

            List<CompletionItem> methods = await Of("EMP_PKG", SchemaObjectType.Package);
            // Functions carry their return type in DataType. Procedures have null.
            Assert.Equal(new[] { ("GET_SALARY", SchemaObjectType.Function, "NUMBER"), ("RAISE_SALARY", SchemaObjectType.Procedure, null) },
                methods.Select(m => (m.Name, m.ObjectType, m.DataType)));
            // Defaulted marks a parameter that has a default value and so may be left out.
            Assert.Equal(new[] { ("P_EMPLOYEE_ID", "IN", false), ("P_PERCENT", "IN", true) }, methods[1].Parameters.Select(p => (p.Name, p.Direction, p.Defaulted)));
            // Naming a child narrows a package to that one method.
            Assert.Equal("RAISE_SALARY", (await Of("EMP_PKG", SchemaObjectType.Package, "RAISE_SALARY")).Single().Name);
            CompletionItem procedure = (await Of("ADD_DEPARTMENT", SchemaObjectType.Procedure)).Single();
            Assert.Equal(new[] { ("P_NAME", "IN", "VARCHAR2"), ("P_LOCATION", "IN", "VARCHAR2"), ("P_ID", "OUT", "NUMBER") },
                procedure.Parameters.Select(p => (p.Name, p.Direction, p.DataType)));

            // An unknown object gives an empty list rather than an error.
            Assert.Empty(await Of("NO_SUCH_TABLE", SchemaObjectType.Table));
            List<CompletionItem> both = await metadata.GetObjectsAsync(new FetchMultipleObjectsRequestParameter
            {
                ObjectList = new List<AllObjectsData> { new AllObjectsData { Name = "DEPARTMENTS", Owner = "HR", Type = SchemaObjectType.Table }, new AllObjectsData { Name = "EMP_DETAILS_VIEW", Owner = "HR", Type = SchemaObjectType.View } }
            }, connection);
            // Distinct keeps first-seen order, so this also checks that results come back in the
            // order requested.
            Assert.Equal(new[] { "DEPARTMENTS", "EMP_DETAILS_VIEW" }, both.Select(c => c.ParentName).Distinct());
        }

        [Fact]
        public async Task ServiceBuildsOnConnectAnswersRequestsRebuildsAndClearsOnDisconnect()
        {
            var client = new FramedClient();
            var workspace = new WorkspaceService();
            var connections = new ConnectionServiceProvider();
            var scripts = new ZalraNia.Services.ScriptExecutionService.ScriptExecutionService();
            // Every handler is attached before StartAsync, so no message arrives before its
            // handler exists.
            LanguageServerHost.Instance.ServiceRegistry.RegisterService(workspace);
            LanguageServerHost.Instance.ServiceRegistry.RegisterService(connections);
            LanguageServerHost.Instance.ServiceRegistry.RegisterService(scripts);
            workspace.Initialize(client.Manager);
            connections.Initialize(client.Manager);
            scripts.Initialize(client.Manager);
            var languageService = new LanguageServiceProvider();
            languageService.Initialize(client.Manager);
            await client.Manager.StartAsync();
            int id = 0;
            // Sends a request (or an event when the method is one) and reads up to its answer or the named event.
            async Task<List<(string, JToken)>> Send(string method, string parameters, string until, bool isEvent = false)
            {
                // Events carry no id. Only requests take the next id.
                await client.SendAsync($"{{\"jsonrpc\":\"2.0\",{(isEvent ? "" : $"\"id\":{++id},")}\"method\":\"{method}\",\"params\":{parameters}}}");
                var messages = new List<(string, JToken)>();
                // With no event named, reading stops at the first message without a method, which
                // is the response. Otherwise it stops at the named event.
                while (messages.Count == 0 || (until == null ? messages[^1].Item1 != null : messages[^1].Item1 != until))
                {
                    JObject m = await client.ReceiveAsync();
                    // Events carry params and responses carry result, so one slot holds either.
                    messages.Add(((string)m["method"], m["params"] ?? m["result"]));
                }
                return messages;
            }
            string uri = "file:///ls.sql";
            await Send("textDocument/didOpen", $"{{\"textDocument\":{{\"uri\":\"{uri}\",\"languageId\":\"oraclesql\",\"version\":1,\"text\":\"EXEC emp_pkg.raise_salary(100,\\nSELECT e.last_name FROM hr.employees e WHERE e.salary > 1;\"}}}}", "textDocument/publishDiagnostics", true);

            // JsonConvert.ToString quotes the path and escapes its backslashes for the JSON text.
            var built = await Send("connection/connect", $"{{\"ownerUri\":\"{uri}\",\"type\":\"Default\",\"connectionAttributes\":{{\"dataSource\":\"HRDB\",\"userID\":\"hr\",\"password\":\"hr\",\"tnsAdmin\":{Newtonsoft.Json.JsonConvert.ToString(tnsAdmin)}}}}}", "textDocument/intelliSenseReady");
            var events = built.Where(m => m.Item1 != null && m.Item1.StartsWith("textDocument/intelliSense")).ToList();
            // A connect sends the schema list, objects, columns and public synonyms, in that
            // order, and ends with the ready event.
            Assert.Equal(new[] { "textDocument/intelliSenseSchemaList", "textDocument/intelliSenseAllObjectsData", "textDocument/intelliSenseColumnsData", "textDocument/intelliSensePublicSynonymsData", "textDocument/intelliSenseReady" },
                events.Select(e => e.Item1));
            Assert.Contains("HR", events[0].Item2["schemaList"].Values<string>());
            var objects = events[1].Item2["objectList"].ToDictionary(o => (string)o["name"], o => (SchemaObjectType)(int)o["type"]);
            // EMP is checked as a synonym, not as a table.
            Assert.Equal((SchemaObjectType.Table, SchemaObjectType.Package, SchemaObjectType.Synonym, SchemaObjectType.Procedure),
                (objects["EMPLOYEES"], objects["EMP_PKG"], objects["EMP"], objects["ADD_DEPARTMENT"]));
            JToken lastName = events[2].Item2["columnList"].Single(c => (string)c["tableName"] == "EMPLOYEES" && (string)c["name"] == "LAST_NAME");
            Assert.Equal(("VARCHAR2", "NOT NULL", "HR"), ((string)lastName["dataType"], (string)lastName["nullable"], (string)lastName["owner"]));
            JToken publicSynonym = events[3].Item2["publicSynonymList"].Single();
            Assert.Equal(("EMP_DETAILS", "HR", "EMP_DETAILS_VIEW"), ((string)publicSynonym["name"], (string)publicSynonym["tableOwner"], (string)publicSynonym["tableName"]));
            Assert.Equal("HR", (string)events[4].Item2["schema"]);

            JToken methods = (await Send("intelliSense/fetchSubobjects", $"{{\"objectName\":\"EMP_PKG\",\"schemaName\":\"HR\",\"objectType\":{(int)SchemaObjectType.Package},\"uri\":\"{uri}\"}}", null))[^1].Item2;
            Assert.Equal(new[] { "GET_SALARY", "RAISE_SALARY" }, methods.Select(m => (string)m["name"]));
            var other = await Send("intelliSense/fetchObjectsForSchema", $"{{\"schemaName\":\"HR\",\"uri\":\"{uri}\"}}", null);
            // A schema fetch sends objects and columns only: no schema list and no public
            // synonyms.
            Assert.Equal(new[] { "textDocument/intelliSenseAllObjectsData", "textDocument/intelliSenseColumnsData", "textDocument/intelliSenseReady" }, other.Where(m => m.Item1 != null).Select(m => m.Item1));
            Assert.Equal(1, (int)other[^1].Item2);
            JToken synonym = (await Send("intelliSense/fetchSynonymSubobjects", $"{{\"objectName\":\"EMP\",\"schemaName\":\"HR\",\"objectType\":{(int)SchemaObjectType.Synonym},\"uri\":\"{uri}\"}}", null))[^1].Item2;
            Assert.Equal(SchemaObjectType.Column, (SchemaObjectType)(int)synonym["objectType"]);
            // The synonym EMP resolves to all seven EMPLOYEES columns.
            Assert.Equal(7, synonym["objectList"].Values<string>().Intersect(new[] { "EMPLOYEE_ID", "FIRST_NAME", "LAST_NAME", "EMAIL", "HIRE_DATE", "SALARY", "DEPARTMENT_ID" }).Count());
            // Column 30 is the end of "EXEC emp_pkg.raise_salary(100,", just after its one comma.
            JToken tokens = (await Send("methodParameter/getTokens", $"{{\"uri\":\"{uri}\",\"line\":0,\"column\":30,\"source\":{(int)TokenSource.MethodParameter}}}", null))[^1].Item2;
            // Without a schema the names sit one slot higher than in
            // MethodParameterTokensCountTheCommasBeforeTheCaret.
            Assert.Equal((1, "EMP_PKG", "RAISE_SALARY"), ((int)tokens["commaCount"], (string)tokens["dbFormattedToken3"], (string)tokens["dbFormattedToken2"]));

            JToken context = (await Send("intelliSense/statementContextRequest", $"{{\"fileUri\":\"{uri}\",\"line\":1,\"column\":45}}", null))[^1].Item2;
            Assert.True((bool)context["isIdentifier"]);
            Assert.Equal(("e", "employees"), ((string)context["scopeItems"]["matchedObjects"].Single()["alias"], (string)context["scopeItems"]["matchedObjects"].Single()["aliasedSymbol"]));
            // Column 47 is just after "e.", so the token ends with a dot and the qualifier is E.
            JToken caret = (await Send("intelliSense/getTokens", $"{{\"uri\":\"{uri}\",\"line\":1,\"column\":47,\"scriptExecuteParams\":{{\"ownerUri\":\"{uri}\",\"executionMode\":1,\"selection\":{{\"startLine\":1,\"startColumn\":47,\"endLine\":1,\"endColumn\":47}}}}}}", null))[^1].Item2;
            Assert.Equal((TokenTerminator.EndWithDOT, "E", OracleSQLPlusStmtSubType.G_S_SELECT, OracleInternal.StatementsInfo.StatementContext.where_clause),
                ((TokenTerminator)(int)caret["tokenTerminator"], (string)caret["dbFormattedToken2"], (OracleSQLPlusStmtSubType)(int)caret["stmtSubType"], (OracleInternal.StatementsInfo.StatementContext)(int)caret["stmtContext"]));
            Assert.Equal("EMPLOYEES", (string)caret["aliasInfo"]["tableAliases"].Single(a => (string)a["alias"] == "e")["parsedObject"]["dbFormatedName"]);
            // At column 0 nothing is being typed, and the response is flagged as a Ctrl+Space
            // request.
            JToken lineStart = (await Send("intelliSense/getTokens", $"{{\"uri\":\"{uri}\",\"line\":1,\"column\":0,\"scriptExecuteParams\":{{\"ownerUri\":\"{uri}\",\"executionMode\":1,\"selection\":{{\"startLine\":1,\"startColumn\":0,\"endLine\":1,\"endColumn\":0}}}}}}", null))[^1].Item2;
            Assert.True((bool)lineStart["ctrlSpaceKeyPressed"]);

            // another language service for the document clears its intellisense; back to Oracle builds it again
            await Send("connection/languageServicechanged", $"{{\"uri\":\"{uri}\",\"language\":\"sql\",\"langServiceChosen\":\"Other\"}}", "textDocument/clearIntelliSenseCache", true);
            Assert.False(languageService.IsFileLevelLangServEnabled(uri));
            var back = await Send("connection/languageServicechanged", $"{{\"uri\":\"{uri}\",\"language\":\"oraclesql\",\"langServiceChosen\":\"Oracle\"}}", "textDocument/intelliSenseReady", true);
            Assert.Contains(back, m => m.Item1 == "textDocument/intelliSenseColumnsData");

            using (DbCommand create = connection.CreateCommand())
            {
                create.CommandText = "CREATE TABLE JOBS (JOB_ID VARCHAR2(10))";   // on another connection than the service's
                await Task.Run(() => create.ExecuteNonQuery());   // off the test thread: the service's work goes on meanwhile
            }
            var rebuilt = await Send("textDocument/rebuildIntelliSense", $"{{\"uri\":\"{uri}\"}}", "textDocument/intelliSenseReady", true);
            // A rebuild first clears the cache and then sends the full build again.
            Assert.Equal("textDocument/clearIntelliSenseCache", rebuilt[0].Item1);
            Assert.Contains(rebuilt, m => m.Item1 == "textDocument/intelliSenseColumnsData");
            // JOBS appears only because the rebuild reads the objects again.
            Assert.Contains("JOBS", rebuilt.Single(m => m.Item1 == "textDocument/intelliSenseAllObjectsData").Item2["objectList"].Select(o => (string)o["name"]));
            var cleared = await Send("connection/disconnect", $"{{\"uri\":\"{uri}\",\"type\":\"Default\"}}", "textDocument/clearIntelliSenseCache");
            // The last message is the clear event for this document.
            Assert.Equal(uri, (string)cleared[^1].Item2["uri"]);
        }
    }
}
