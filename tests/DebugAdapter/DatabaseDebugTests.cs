using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.DebugAdapter
{
    /// <summary>
    /// The DAP jobs through DebugSession -> DatabaseDebugSession -> JDWP, against the JDWP stand-in.
    /// One class: the JDWP listener of the process is shared, the sessions run one after the other.
    /// </summary>
    public class DatabaseDebugTests
    {
        /// <summary>
        /// The tests rely on these line numbers: 4 is v_x := p_n + 1, 5 calls inner_proc, 6 is the
        /// IF, 7 the RAISE.
        /// </summary>
        private const string OuterProc =
            "CREATE OR REPLACE PROCEDURE outer_proc(p_n IN NUMBER) IS\n" +
            "  v_x NUMBER;\n" +
            "BEGIN\n" +
            "  v_x := p_n + 1;\n" +
            "  inner_proc(v_x);\n" +
            "  IF v_x > 0 THEN\n" +
            "    RAISE_APPLICATION_ERROR(-20001, 'too big');\n" +
            "  END IF;\n" +
            "END;\n";
        private const string InnerProc =
            "CREATE OR REPLACE PROCEDURE inner_proc(p_v IN NUMBER) IS\n" +
            "  v_y NUMBER;\n" +
            "BEGIN\n" +
            "  v_y := p_v * 10;\n" +
            "END;\n";

        /// <summary>
        /// Builds setBreakpoints arguments for the harness's own unit, one entry per line.
        /// </summary>
        private static object LineBreakpoints(params int[] lines)
        {
            return new { source = new { path = DapSessionHarness.Unit }, breakpoints = lines.Select(l => new { line = l }).ToArray() };
        }

        [Fact]
        public void Launch_BreakpointsVerifiedOnLoad_StopAtFirst_ContinueToSecond_Terminate()
        {
            using (DapSessionHarness h = new DapSessionHarness())
            {
                int port = h.Launch();
                // These are set before the run, while the unit is not loaded yet, so none of them
                // can be verified.
                JArray set = (JArray)h.Body("setBreakpoints", LineBreakpoints(9, 11, 2))["breakpoints"];
                Assert.All(set, bp => Assert.False((bool)bp["verified"]));
                // Run goes after setBreakpoints so that the breakpoints are pending when the unit
                // loads.
                h.Run(port, DapSessionHarness.AddBonus);

                // The events are asserted in the order the adapter sends them: configComplete,
                // capabilities, thread started, then the first stop.
                Assert.Equal("configComplete", (string)h.WaitEvent("calvavo")["body"]["type"]);
                Assert.True((bool)h.WaitEvent("capabilities")["body"]["capabilities"]["supportsRestartFrame"]);
                Assert.Equal("started", (string)h.WaitEvent("thread")["body"]["reason"]);
                JObject stopped = h.WaitEvent("stopped");
                Assert.Equal("breakpoint", (string)stopped["body"]["reason"]);
                int[] verified = h.Events("breakpoint").Select(e => (int)e["body"]["breakpoint"]["line"]).ToArray();
                Assert.Equal(new[] { 9, 11 }, verified);   // line 2 holds no code
                JObject frame = h.TopFrame();
                Assert.Equal("HR.ADD_BONUS", (string)frame["name"]);
                Assert.Equal(9, (int)frame["line"]);

                h.Body("continue", new { threadId = 1 });
                h.WaitEvent("stopped");
                Assert.Equal(11, (int)h.TopFrame()["line"]);

                h.Body("terminate");
                h.WaitEvent("terminated");
            }
        }

        [Fact]
        public void Disconnect_TerminateDebuggee_EndsTheRun()
        {
            using (DapSessionHarness h = new DapSessionHarness())
            {
                int port = h.Launch();
                h.Body("setBreakpoints", LineBreakpoints(10));
                h.Run(port, DapSessionHarness.AddBonus);
                h.WaitEvent("stopped");

                h.Body("disconnect", new { terminateDebuggee = true });
                // Ending the debuggee ends the database run with error code 1013 instead of a
                // normal finish.
                Assert.True(h.Database.Wait(15000));
                Assert.Equal(1013, h.Database.Result.Error?.Code);
                Assert.Empty(h.Database.Result.Output);   // the stopped line did not run
            }
        }

        [Fact]
        public void Variables_Evaluate_SetVariable_Hex_Source()
        {
            using (DapSessionHarness h = new DapSessionHarness())
            {
                int port = h.Launch();
                h.Body("setBreakpoints", LineBreakpoints(9));
                h.Run(port, DapSessionHarness.AddBonus);
                h.WaitEvent("stopped");
                JObject frame = h.TopFrame();

                JArray scopes = (JArray)h.Body("scopes", new { frameId = (int)frame["id"] })["scopes"];
                // The scopes order is relied on: scopes[0] holds the parameters and scopes[1] the
                // locals.
                JArray parameters = (JArray)h.Body("variables", new { variablesReference = (int)scopes[0]["variablesReference"] })["variables"];
                Assert.Equal("P_BASE=100 P_RESULT=NULL", string.Join(" ", parameters.Select(v => v["name"] + "=" + v["value"])));
                int localsRef = (int)scopes[1]["variablesReference"];
                JArray locals = (JArray)h.Body("variables", new { variablesReference = localsRef })["variables"];
                JObject rec = (JObject)locals.First(v => (string)v["name"] == "V_REC");
                JArray fields = (JArray)h.Body("variables", new { variablesReference = (int)rec["variablesReference"] })["variables"];
                Assert.Equal("NAME=KING SALARY=100", string.Join(" ", fields.Select(v => v["name"] + "=" + v["value"])));

                Assert.Equal("10", (string)h.Body("evaluate", new { expression = "v_bonus", frameId = (int)frame["id"] })["result"]);
                Assert.Equal("KING", (string)h.Body("evaluate", new { expression = "v_rec.name", frameId = (int)frame["id"] })["result"]);
                // An unknown name fails the request instead of giving an empty result.
                Assert.False((bool)h.Request("evaluate", new { expression = "v_nothing", frameId = (int)frame["id"] })["success"]);

                // 26 is 0x1A, which is what the evaluate after toggleFormatting expects.
                Assert.Equal("26", (string)h.Body("setVariable", new { variablesReference = localsRef, name = "V_BONUS", value = "26" })["value"]);
                h.Body("toggleFormatting");
                Assert.Equal("0x1A", (string)h.Body("evaluate", new { expression = "v_bonus", frameId = (int)frame["id"] })["result"]);

                string source = (string)h.Body("source", new { sourceReference = (int)frame["source"]["sourceReference"] })["content"];
                Assert.Contains("v_total := v_rec.salary + v_bonus;", source);

                h.Body("continue", new { threadId = 1 });
                Assert.True(h.Database.Wait(15000));
                Assert.Equal(252.0, System.Convert.ToDouble(h.Database.Result.OutValues["P_RESULT"]));   // (100 + 26) * 2
            }
        }

        [Fact]
        public void StopOnEntryOfEntryScript_Next_StepIn_StepOut_RestartFrame()
        {
            using (DapSessionHarness h = new DapSessionHarness())
            {
                // The client's own URI for OUTER_PROC. The frame's source path must come back as
                // exactly this string.
                const string entryScript = "oracle:///conn/Procedure/HR/OUTER_PROC.plsql?sessionId=7&connectionUri=u1&schemaname=HR&objectname=OUTER_PROC&objectType=2&connectionname=conn";
                int port = h.Launch(stopOnEntry: true, entryScript: entryScript);
                h.Run(port, OuterProc, InnerProc);
                Assert.Equal("entry", (string)h.WaitEvent("stopped")["body"]["reason"]);
                JObject entry = h.TopFrame();
                Assert.Equal(4, (int)entry["line"]);
                Assert.Equal(entryScript, (string)entry["source"]["path"]);   // the client's own URI of the unit

                Assert.Equal(5, h.StepAndWait("next"));
                h.StepAndWait("stepIn");
                Assert.Equal("HR.INNER_PROC", (string)h.TopFrame()["name"]);
                Assert.Equal(6, h.StepAndWait("stepOut"));
                Assert.Equal("HR.OUTER_PROC", (string)h.TopFrame()["name"]);

                h.Body("restartFrame", new { frameId = (int)h.TopFrame()["id"] });
                Assert.Equal("restart", (string)h.WaitEvent("stopped")["body"]["reason"]);
                Assert.Equal(4, (int)h.TopFrame()["line"]);
            }
        }

        [Fact]
        public void ExceptionBreakpoint_ExceptionInfo_FunctionBreakpoint()
        {
            using (DapSessionHarness h = new DapSessionHarness())
            {
                int port = h.Launch(command: "attach");
                // The id is kept so that it can be matched against the breakpoint event sent once
                // the unit loads.
                int id = (int)h.Body("setFunctionBreakpoints", new { breakpoints = new[] { new { name = "HR.INNER_PROC" } } })["breakpoints"][0]["id"];
                h.Body("setExceptionBreakpoints", new { filters = new[] { "all" } });
                // An unknown filter fails the request. "all" is then set again so that the filters
                // in force are known before the run.
                Assert.False((bool)h.Request("setExceptionBreakpoints", new { filters = new[] { "nonsense" } })["success"]);
                h.Body("setExceptionBreakpoints", new { filters = new[] { "all" } });
                h.Run(port, OuterProc, InnerProc);

                Assert.Equal("function breakpoint", (string)h.WaitEvent("stopped")["body"]["reason"]);
                JObject changed = (JObject)h.Events("breakpoint").Single()["body"]["breakpoint"];
                Assert.True((bool)changed["verified"] && (int)changed["id"] == id);   // once set in the database
                Assert.Equal("HR.INNER_PROC", (string)h.TopFrame()["name"]);
                h.Body("continue", new { threadId = 1 });

                JObject stopped = h.WaitEvent("stopped");
                Assert.Equal("exception", (string)stopped["body"]["reason"]);
                Assert.Equal(7, (int)h.TopFrame()["line"]);
                JObject info = h.Body("exceptionInfo", new { threadId = 1 });
                Assert.Equal("ORA-20001: too big", (string)info["description"]);
            }
        }
    
        [Fact]
        public void Pause_StopsTheRunningLoop_SetVariableEndsIt()
        {
            const string loop =
                "CREATE OR REPLACE PROCEDURE spin(p_n IN NUMBER) IS\n" +
                "  v_i NUMBER := 0;\n" +
                "BEGIN\n" +
                "  WHILE v_i < 1000000 LOOP\n" +
                "    v_i := v_i + 1;\n" +
                "  END LOOP;\n" +
                "END;\n";
            using (DapSessionHarness h = new DapSessionHarness())
            {
                int port = h.Launch();
                h.Run(port, loop);
                h.WaitEvent("thread");
                // Lets the loop run for a while so that v_i is above 0 when the pause arrives.
                System.Threading.Thread.Sleep(300);
                h.Body("pause", new { threadId = 1 });
                Assert.Equal("pause", (string)h.WaitEvent("stopped")["body"]["reason"]);
                JObject frame = h.TopFrame();
                Assert.InRange((int)frame["line"], 4, 5);
                Assert.True(double.Parse((string)h.Body("evaluate", new { expression = "v_i", frameId = (int)frame["id"] })["result"]) > 0);

                JArray scopes = (JArray)h.Body("scopes", new { frameId = (int)frame["id"] })["scopes"];
                // With V_I at 1000000 the WHILE condition is false, so the loop ends and the run
                // finishes without error.
                h.Body("setVariable", new { variablesReference = (int)scopes[1]["variablesReference"], name = "V_I", value = "1000000" });
                h.Body("continue", new { threadId = 1 });
                h.WaitEvent("terminated");
                Assert.True(h.Database.Wait(15000));
                Assert.Null(h.Database.Result.Error);
            }
        }
    
        [Fact]
        public void Next_OverCallWithBreakpoint_StopsThereOnly()
        {
            using (DapSessionHarness h = new DapSessionHarness())
            {
                int port = h.Launch(stopOnEntry: true);
                h.Body("setBreakpoints", new { source = new { path = "L$Oracle/Procedure/HR/INNER_PROC;" }, breakpoints = new[] { new { line = 4 } } });
                h.Run(port, OuterProc, InnerProc);
                h.WaitEvent("stopped");
                Assert.Equal(5, h.StepAndWait("next"));

                Assert.Equal(4, h.StepAndWait("next"));   // the breakpoint in the called unit
                Assert.Equal("HR.INNER_PROC", (string)h.TopFrame()["name"]);
                h.Body("continue", new { threadId = 1 });
                h.WaitEvent("terminated");                // not stopped again by the interrupted step
                Assert.Empty(h.Events("stopped"));
            }
        }
    }
}
