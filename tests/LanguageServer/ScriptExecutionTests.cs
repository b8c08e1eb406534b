using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Oracle.Tools.Shared.DbProviders.Contracts;
using Oracle.VsDevTools.ManagedSqlPlus;
using Xunit;
using ZalraNia.Contract;
using ZalraNia.ManagedSqlPlus;
using ZalraNia.Services.DataExplorer.Contracts;
using ZalraNia.Services.ScriptExecutionService;
using ZalraNia.Services.ScriptExecutionService.Contracts;

namespace Tests.LanguageServer
{
    /// <summary>
    /// Scripts run by the SQL*Plus session of OracleSQLPlusIntegrator on the database stand-in; the client side
    /// records the events and acknowledges each message as the client does.
    /// </summary>
    public class ScriptExecutionTests
    {
        /// <summary>
        /// Stands in for the editor side. It records every event in order and, as the client does,
        /// answers prompts and acknowledges messages so the session's pending tasks can finish.
        /// Queries must be set before a script runs, because both replies look up pending tasks
        /// through it.
        /// </summary>
        private sealed class RecordingClient : ICommunicationManager
        {
            public Queries Queries;
            public readonly ConcurrentQueue<(string method, object parameters)> Events = new ConcurrentQueue<(string, object)>();

            /// <summary>run on each event the client gets</summary>
            public Action<string> OnEvent = method => { };

            /// <summary>the value the client gives for a prompted variable</summary>
            public string Answer;

            public Task SendEventToChannelAsync<TParams>(EventStronglyTyped<TParams> eventRaised, TParams parameters)
            {
                // The event is recorded, then OnEvent runs, and only then is Answer read below.
                // This order lets a handler change Answer for the prompt it is being told about,
                // as the CONNECT part of the disconnect test does.
                Events.Enqueue((eventRaised.EventedMethodName, parameters));
                OnEvent(eventRaised.EventedMethodName);
                // Only the first input variable gets the answer, so each prompt event carries one
                // variable here. The pending task for QueryId must be an
                // OracleWaitForUserInputTask; finishing it lets the waiting session go on.
                if (parameters is UserInputParams input && eventRaised.EventedMethodName == "script/userinputRequired")
                {
                    input.inputVariables[0].Value = Answer;
                    ((OracleWaitForUserInputTask)Queries.GetPendingOracleTask(input.QueryId)).HandlerToFinishWaitingTask(input);
                }
                // A message without a MessageId needs no acknowledgement. When no task is pending
                // for the id, nothing is finished.
                if (parameters is IAcknowledgableMessage message && message.MessageId != null)
                {
                    Queries.GetPendingOracleTask(message.MessageId)?.FinishTask(false);
                }
                // The task is already complete, so the sending side never waits on this client.
                return Task.CompletedTask;
            }

            public Task StopAsync() => Task.CompletedTask;

            public void AddRequestHandler<TArguments, TResult>(RequestStronglyTyped<TArguments, TResult> request,
                Func<IContext<TResult>, TArguments, Task<TResult>> handler, bool replaceRequest = true, bool isParallelProcessingSupported = true)
            {
            }

            public void AddEventListenerHandler<TParams>(EventStronglyTyped<TParams> eventtoAdd, Func<IContext, TParams, Task> handler, bool replaceEvent = true)
            {
            }

            /// <summary>
            /// Text from batched lists comes first, then text from events sent alone. Order is kept
            /// only within each group, so order checks hold only for messages of one kind.
            /// </summary>
            public IEnumerable<string> Messages => Events.Select(e => e.parameters).OfType<ScriptExecutionBatchedMessageEventParams>()
                .SelectMany(b => b.MessageList).OfType<ScriptExecutionMessageEventParams>().Select(m => m.Message)
                .Concat(Events.Select(e => e.parameters).OfType<ScriptExecutionMessageEventParams>().Select(m => m.Message));

            /// <summary>
            /// Only data inside batched lists is counted. A data event sent alone, such as the page
            /// fetched in the paging test, is read from Events instead.
            /// </summary>
            public IEnumerable<ScriptExecutionDataEventParams> Data => Events.Select(e => e.parameters).OfType<ScriptExecutionBatchedMessageEventParams>()
                .SelectMany(b => b.MessageList).OfType<ScriptExecutionDataEventParams>();
        }

        /// <summary>
        /// The folder of the latest Start. Tests that put files beside the script, or read files
        /// the script writes, use it. Each Start overwrites it.
        /// </summary>
        private static string StartDirectory;

        /// <summary>
        /// Walks up from the test output folder to the folder holding PlsqlTools.slnx. If none is
        /// found, GetDirectoryName reaches null and Path.Combine throws.
        /// </summary>
        private static (OracleSQLPlusIntegrator, RecordingClient) Start()
        {
            string stubs = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(stubs, "PlsqlTools.slnx")))
            {
                stubs = Path.GetDirectoryName(stubs);
            }
            stubs = Path.Combine(stubs, "stubs", "OracleDb");
            // Each start gets its own temporary folder with copies of tnsnames.ora and the sample
            // HR script. That folder is at once TNS_ADMIN, the script folder and the start
            // directory.
            string tnsAdmin = Directory.CreateTempSubdirectory("tns").FullName;
            File.Copy(Path.Combine(stubs, "tnsnames.ora"), Path.Combine(tnsAdmin, "tnsnames.ora"));
            Directory.CreateDirectory(Path.Combine(tnsAdmin, "SampleDb"));
            File.Copy(Path.Combine(stubs, "SampleDb", "HR.sql"), Path.Combine(tnsAdmin, "SampleDb", "HR.sql"));

            StartDirectory = tnsAdmin;
            var provider = new OracleManagedCoreDataAccessDbProvider();
            // HRDB must be named in the copied tnsnames.ora.
            DbConnection connection = provider.CreateDbProviderConnection($"Data Source=HRDB;User Id=hr;Password=hr;TNS_ADMIN={tnsAdmin}", tnsAdmin, null);
            connection.Open();
            // script.sql sits in the same folder, so relative names such as @second and out.txt
            // are looked up there.
            var requestParams = new ScriptExecutionRequestParams { OwnerUri = "file:///" + tnsAdmin + "/script.sql", ExecutionId = "1" };
            var client = new RecordingClient();
            // Queries and the client need each other, so Queries is set after both exist and
            // before the session starts.
            client.Queries = new Queries(requestParams, client);
            var integrator = new OracleSQLPlusIntegrator(client, requestParams);
            integrator.InitializeSQLPlusSession(connection, provider, tnsAdmin, null, client.Queries, tnsAdmin, Path.Combine(tnsAdmin, "script.sql"), false);
            return (integrator, client);
        }

        [Fact]
        public void ScriptRunsItsStatementsAndGoesOnAfterAnError()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // An error in one statement does not end the run: the ORA-00942 is reported and the
            // block and update after it still run.
            integrator.ExecuteScript(string.Join("\n",
                "select employee_id, last_name from employees order by employee_id;",
                "insert into departments values (30, 'Sales', 'Oxford');",
                "select * from no_such_table;",
                "begin",
                "  dbms_output.put_line('hello from the block');",
                "end;",
                "/",
                "update employees set salary = salary + 1 where department_id = 10;"), ScriptExecutionRequestSource.ScriptExecution);

            // One data event only, because the failing select gives no rows. The three ids are the
            // whole employees table of the sample.
            ScriptExecutionDataEventParams data = client.Data.Single();
            Assert.Equal(new[] { "100", "101", "201" }, data.QueryResult.Rows.Select(r => r.First().Value));
            List<string> messages = client.Messages.ToList();
            Assert.Contains("1 row inserted.", messages);
            Assert.Contains(messages, m => m.Contains("ORA-00942"));
            Assert.Contains(messages, m => m.Contains("hello from the block"));
            Assert.Contains("PL/SQL procedure successfully completed.", messages);
            // Two rows in department 10, the same count the define test reads as "2".
            Assert.Contains("2 rows updated.", messages);
        }

        [Fact]
        public void SubstitutionVariableIsAskedOnceThroughTheClientAndKeptByDoubleAmpersand()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // &&id defines id from the answer, so the later &id is not asked again. Employee 101
            // gives last name Kochhar and first name Neena.
            client.Answer = "101";
            integrator.ExecuteScript("select last_name from employees where employee_id = &&id;\nselect first_name from employees where employee_id = &id;",
                ScriptExecutionRequestSource.ScriptExecution);

            Assert.Single(client.Events, e => e.method == "script/userinputRequired");
            Assert.Equal(new[] { "Kochhar", "Neena" }, client.Data.Select(d => d.QueryResult.Rows.Single().First().Value));
        }

        [Fact]
        public async Task RowsArePagedAndSavedAsCsvJsonAndText()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            integrator.ExecuteScript("select employee_id, last_name from employees order by employee_id;", ScriptExecutionRequestSource.ScriptExecution);
            ScriptExecutionDataEventParams first = client.Data.Single();

            // Per the assertion below, StartIndex and EndIndex are 1-based and inclusive. With
            // rows 100, 101 and 201, the range 2..3 gives 101 and 201.
            await client.Queries.FetchAndSendQueryResultAsync(new ScriptExecutionDataBatchRequestParams
            {
                OwnerUri = first.OwnerUri, ExecutionId = first.ExecutionId, QueryId = first.QueryId, QueryResultId = first.QueryResultId, StartIndex = 2, EndIndex = 3
            });
            // The fetched page arrives as a data event of its own, not in a batch, so it is taken
            // from the last event.
            var page = (ScriptExecutionDataEventParams)client.Events.Last().parameters;
            Assert.Equal(new[] { "101", "201" }, page.QueryResult.Rows.Select(r => r.First().Value));

            var save = new SaveQueryResultRequestParams
            {
                OwnerUri = first.OwnerUri, ExecutionId = first.ExecutionId, QueryId = first.QueryId, QueryResultId = first.QueryResultId, SaveType = SaveType.All
            };
            save.FileFormat = FileFormat.Csv;
            // Carriage returns are removed so the check holds with either line ending.
            Assert.Equal("EMPLOYEE_ID,LAST_NAME\n100,King\n101,Kochhar\n201,Hartstein\n", (await client.Queries.SaveQueryResultAsync(save)).Replace("\r", ""));
            save.FileFormat = FileFormat.Json;
            // The JSON is an array of row objects keyed by column name; index 2 is the third row,
            // 201.
            Assert.Equal("Hartstein", (string)JArray.Parse(await client.Queries.SaveQueryResultAsync(save))[2]["LAST_NAME"]);
            save.FileFormat = FileFormat.Text;
            string text = await client.Queries.SaveQueryResultAsync(save);
            Assert.Matches("LAST_NAME[^\n]*\n-+ -+", text.Replace("\r", ""));
            // lines[1] is the dash underline and lines[2] the first row. The first space of the
            // underline ends the first column.
            string[] lines = text.Replace("\r", "").Split('\n');
            Assert.Equal(lines[2].IndexOf(" King"), lines[1].IndexOf(' '));   // heading, underline and values take one width
            Assert.Contains("Kochhar", text);
        }

        [Fact]
        public void CancelStopsTheRunAfterTheStatementInProgress()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // OnEvent cancels on the first event. The insert in progress still completes and
            // reports, and the second insert never runs.
            client.OnEvent = method => integrator.CancelScriptRun();
            integrator.ExecuteScript("insert into departments values (40, 'IT', 'Oslo');\ninsert into departments values (50, 'HR', 'Rome');",
                ScriptExecutionRequestSource.ScriptExecution);

            Assert.Equal(new[] { "1 row inserted." }, client.Messages);
            Assert.True(integrator.session.IsCompleted);
        }

        [Fact]
        public void UnitCreatedWithErrorsGivesTheWarningAndItsErrors()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            integrator.ExecuteScript("-- lower in the script\n\ncreate or replace procedure broken as\nbegin\n  goto nowhere;\nend;\n/", ScriptExecutionRequestSource.ScriptExecution);

            string message = client.Messages.Single();
            Assert.StartsWith("Warning: Procedure created with compilation errors.", message);
            Assert.Contains("3", message);
            var published = (ZalraNia.Services.LanguageService.Contracts.PublishDiagnosticParameters)client.Events.Single(e => e.method == "textDocument/publishDiagnostics").parameters;
            Assert.Equal(4, published.Diagnostics.Single().Range.Start.Line);
        }

        [Fact]
        public void UndefinedBindIsAskedForAndBound()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // :emp was never declared with VARIABLE, so its value is asked as bind input. Employee
            // 201 is Hartstein.
            client.Answer = "201";
            integrator.ExecuteScript("select last_name from employees where employee_id = :emp;", ScriptExecutionRequestSource.ScriptExecution);

            var asked = (UserInputParams)client.Events.Single(e => e.method == "script/userinputRequired").parameters;
            Assert.Equal(OperationName.BindVariableInput, asked.OperationName);
            Assert.Equal("Hartstein", client.Data.Single().QueryResult.Rows.Single().First().Value);
        }

        [Fact]
        public void PromptDefineExecuteRunAndWheneverSqlErrorExit()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // "/" after the select runs the buffer again, giving the two "2" rows. WHENEVER
            // SQLERROR EXIT ends the script at the ORA-00942, so "prompt not reached" never prints
            // and there are five messages.
            integrator.ExecuteScript(string.Join("\n",
                "define dept = 10",
                "prompt Department &dept",
                "exec dbms_output.put_line('from exec')",
                "select count(*) from employees where department_id = &dept;",
                "/",
                "whenever sqlerror exit rollback",
                "insert into departments values (60, 'Temp', 'Lima');",
                "select * from nope;",
                "prompt not reached"), ScriptExecutionRequestSource.ScriptExecution);

            List<string> messages = client.Messages.ToList();
            Assert.Equal(new[] { "Department 10", "from exec", "PL/SQL procedure successfully completed.", "1 row inserted." }, messages.Take(4));
            Assert.Contains("ORA-00942", messages[4]);
            Assert.Equal(5, messages.Count);
            Assert.Equal(new[] { "2", "2" }, client.Data.Select(d => d.QueryResult.Rows.Single().First().Value));
        }

        [Fact]
        public void BindSetByExecuteIsShownByPrint()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // messages[0] is the completion of exec. PRINT right-aligns the number under a heading
            // padded to ten characters. An undeclared name gives SP2-0552.
            integrator.ExecuteScript("variable n number\nexec :n := 40 + 2\nprint n\nprint nothere", ScriptExecutionRequestSource.ScriptExecution);

            List<string> messages = client.Messages.ToList();
            Assert.Equal("         N\n----------\n        42", messages[1].Replace("\r", ""));
            Assert.Equal("SP2-0552: Bind variable \"NOTHERE\" not declared.", messages[2]);
        }

        [Fact]
        public void AtRunsAFileWithArgumentsAndSpoolWritesTheOutput()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // second.sql lies in the script folder, where @second finds it. &1 is the first
            // argument, 100, which is employee King.
            File.WriteAllText(Path.Combine(StartDirectory, "second.sql"), "prompt in second &1\nselect last_name from employees where employee_id = &1;\n");
            // Only output between SPOOL out.txt and SPOOL OFF reaches the file, so "after" stays
            // out of it.
            integrator.ExecuteScript("spool out.txt\n@second 100\nspool off\nprompt after", ScriptExecutionRequestSource.ScriptExecution);

            Assert.Equal(new[] { "in second 100", "after" }, client.Messages);
            Assert.Equal("King", client.Data.Single().QueryResult.Rows.Single().First().Value);
            string spooled = File.ReadAllText(Path.Combine(StartDirectory, "out.txt"));
            Assert.Contains("in second 100", spooled);
            Assert.Contains("King", spooled);
            Assert.DoesNotContain("after", spooled);
        }

        [Fact]
        public void AcceptAsksTheClientAndDefinesTheAnswer()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            client.Answer = "Seattle";
            integrator.ExecuteScript("accept city char prompt 'City? '\nprompt &city", ScriptExecutionRequestSource.ScriptExecution);

            var asked = (UserInputParams)client.Events.Single(e => e.method == "script/userinputRequired").parameters;
            // The prompt text is passed as written, trailing space included.
            Assert.Equal("City? ", asked.inputVariables[0].PromptText);
            Assert.Equal(new[] { "Seattle" }, client.Messages);
        }

        [Fact]
        public void DisconnectThenConnectGivesTheScriptANewConnection()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // Between DISCONNECT and CONNECT, a query gives SP2-0640 and no data. After CONNECT,
            // USER is HR again.
            integrator.ExecuteScript("disconnect\nselect 1 from dual;\nconnect hr/hr@HRDB\nselect user from dual;", ScriptExecutionRequestSource.ScriptExecution);

            List<string> messages = client.Messages.ToList();
            Assert.Equal("Disconnected.", messages[0]);
            Assert.Equal("SP2-0640: Not connected", messages[1]);
            Assert.Equal("Connected.", messages[2]);
            Assert.Equal("HR", client.Data.Single().QueryResult.Rows.Single().First().Value);

            // CONNECT alone asks for the user, then for the password
            (integrator, client) = Start();
            var answers = new Queue<string>(new[] { "hr@HRDB", "hr" });
            // Each prompt event takes the next answer from the queue; other events keep the
            // current one. Two prompts use up the queue exactly.
            client.OnEvent = method => client.Answer = method == "script/userinputRequired" ? answers.Dequeue() : client.Answer;
            integrator.ExecuteScript("connect", ScriptExecutionRequestSource.ScriptExecution);
            Assert.Equal("Connected.", client.Messages.Single());
        }

        [Fact]
        public void ContinuedLineOfAStatementKeepsItsText()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // The line ending in " -" continues onto the next line. The block must still insert,
            // and the hyphen inside 'R-D' stays part of the value.
            integrator.ExecuteScript("begin insert into departments values (80, 'R-D', -\nnull); end;\n/\nselect department_name from departments where department_id = 80;",
                ScriptExecutionRequestSource.ScriptExecution);

            Assert.Equal("R-D", client.Data.Single().QueryResult.Rows.Single().First().Value);
        }

        [Fact]
        public void ComputeKeepsItsSpecificationsAndReportsAMissingOn()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // COMPUTE alone lists the stored specification with its keywords in upper case. A
            // COMPUTE without ON gives SP2-0085.
            integrator.ExecuteScript("compute sum label total of salary on department_id\ncompute\ncompute avg of salary", ScriptExecutionRequestSource.ScriptExecution);

            List<string> messages = client.Messages.ToList();
            Assert.Equal("COMPUTE sum LABEL total OF salary ON department_id", messages[0].Trim());
            Assert.StartsWith("SP2-0085", messages[1]);
        }

        [Fact]
        public void SetOptionsShapeFeedbackAndTextResultsAndListShowsTheBuffer()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // With feedback off the insert reports nothing. The lone ";" lists the buffer, with
            // "*" on the current line, and that listing is the only message. colsep, heading and
            // null shape only the text result.
            integrator.ExecuteScript(string.Join("\n",
                "set feedback off",
                "insert into departments values (70, 'Ops', null);",
                "set feedback on",
                "set colsep | heading off null (none)",
                "select department_id, location from departments",
                " where department_id = 70;",
                ";"), ScriptExecutionRequestSource.ScriptExecution);

            List<string> messages = client.Messages.ToList();
            Assert.Equal("  1  select department_id, location from departments\n  2*  where department_id = 70", messages.Single().Replace("\r", ""));
            ScriptExecutionDataEventParams data = client.Data.Single();
            string text = client.Queries.SaveQueryResultAsync(new SaveQueryResultRequestParams
            {
                OwnerUri = data.OwnerUri, ExecutionId = data.ExecutionId, QueryId = data.QueryId, QueryResultId = data.QueryResultId, SaveType = SaveType.All, FileFormat = FileFormat.Text
            }).Result;
            Assert.Matches(@"^\s+70\|\(none\)", text.Replace("\r", ""));
        }

        [Fact]
        public void SqlterminatorSetBackToSemicolonEndsStatementsAgain()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // Setting the terminator to its current value, and back to ";", produces no message.
            // After it is set back, ";" ends statements again.
            integrator.ExecuteScript("set sqlterminator ;\nset sqlterminator !\nselect 1 from dual!\nset sqlterminator ;\nselect 2 from dual;\nselect 3 from dual;", ScriptExecutionRequestSource.ScriptExecution);

            Assert.Empty(client.Messages);
            Assert.Equal(new[] { "1", "2", "3" }, client.Data.Select(d => d.QueryResult.Rows.Single().First().Value));
        }

        [Fact]
        public void ServeroutputOffDropsTheLinesOfItsBlocks()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // Completion messages come too, so only the put_line text is compared. The block run
            // while serveroutput is off shows nothing.
            integrator.ExecuteScript(string.Join("\n",
                "exec dbms_output.put_line('first output')",
                "set serveroutput off",
                "exec dbms_output.put_line('hidden output')",
                "set serveroutput on",
                "exec dbms_output.put_line('shown output')"), ScriptExecutionRequestSource.ScriptExecution);

            Assert.Equal(new[] { "first output", "shown output" }, client.Messages.Where(m => m.EndsWith(" output")));
        }

        [Fact]
        public void CmdsepLinesPrefixedLinesAndUnknownCommands()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // With cmdsep on, ";" splits one line into two commands. A line starting with # runs
            // as a command inside the unfinished select, which still gives one data result. An
            // unknown command is reported and the run goes on.
            integrator.ExecuteScript("set cmdsep on\nprompt a; prompt b\nselect 1\n#prompt now\nfrom dual;\nfoo bar\nprompt end", ScriptExecutionRequestSource.ScriptExecution);

            Assert.Equal(new[] { "a", "b", "now", "SP2-0734: unknown command beginning \"foo bar...\" - rest of line ignored.", "end" }, client.Messages);
            Assert.Single(client.Data);
        }

        [Fact]
        public void DescribeListsTheColumns()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            integrator.ExecuteScript("desc departments\ndesc nosuch", ScriptExecutionRequestSource.ScriptExecution);

            List<string> messages = client.Messages.ToList();
            Assert.Matches(@"DEPARTMENT_ID\s+NOT NULL NUMBER\(4\)", messages[0]);
            Assert.Contains("LOCATION", messages[0]);
            Assert.Contains("ORA-04043: object NOSUCH does not exist", messages[1]);
        }

        [Fact]
        public void InputAddsLinesToTheBufferThatSlashRuns()
        {
            (OracleSQLPlusIntegrator integrator, RecordingClient client) = Start();
            // The first "/" runs the buffer, giving all three rows. INPUT adds the where line, so
            // the second "/" runs the longer statement.
            integrator.ExecuteScript("select last_name from employees\n/\ninput where employee_id = 201\n/", ScriptExecutionRequestSource.ScriptExecution);

            Assert.Equal(3, client.Data.First().QueryResult.Rows.Count);
            Assert.Equal("Hartstein", client.Data.Last().QueryResult.Rows.Single().First().Value);
        }
    }
}
