using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.DebugAdapter
{
    /// <summary>
    /// Runs after the parallel collections: the JDWP listener of the process is shared with DatabaseDebugTests
    /// </summary>
    [CollectionDefinition("DebugJobs", DisableParallelization = true)]
    public class DebugJobsCollection
    {
    }

    /// <summary>
    /// DAP jobs (the uncaught exception filter, collections in variables) through the adapter against the JDWP stand-in
    /// </summary>
    [Collection("DebugJobs")]
    public class DebugJobsTests
    {
        [Fact]
        public void UncaughtExceptionFilter_SkipsAHandledError()
        {
            const string unit =
                "CREATE OR REPLACE PROCEDURE lookup(p_n IN NUMBER) IS\n" +
                "  v_x NUMBER;\n" +
                "BEGIN\n" +
                "  BEGIN\n" +
                "    SELECT 1 INTO v_x FROM (SELECT 1 WHERE 1 = 0);\n" +
                "  EXCEPTION WHEN NO_DATA_FOUND THEN\n" +
                "    v_x := -1;\n" +
                "  END;\n" +
                "  v_x := 'x' || v_x;\n" +
                "END;\n";
            using (DapSessionHarness h = new DapSessionHarness())
            {
                int port = h.Launch();
                h.Body("setExceptionBreakpoints", new { filters = new[] { "uncaught" } });
                h.Run(port, unit);

                Assert.Equal("exception", (string)h.WaitEvent("stopped")["body"]["reason"]);
                Assert.Equal(9, (int)h.TopFrame()["line"]);
                Assert.StartsWith("ORA-06502", (string)h.Body("exceptionInfo", new { threadId = 1 })["description"]);
            }
        }

        [Fact]
        public void AllFilter_ACaughtUserException_IsReportedAsHandledWithItsOwnMessage()
        {
            const string unit =
                "CREATE OR REPLACE PROCEDURE check_it(p_n IN NUMBER) IS\n" +
                "  e_bad EXCEPTION;\n" +
                "  v_x NUMBER;\n" +
                "BEGIN\n" +
                "  RAISE e_bad;\n" +
                "EXCEPTION WHEN e_bad THEN\n" +
                "  v_x := -1;\n" +
                "END;\n";
            using (DapSessionHarness h = new DapSessionHarness())
            {
                int port = h.Launch();
                h.Body("setExceptionBreakpoints", new { filters = new[] { "all" } });
                h.Run(port, unit);

                Assert.Equal("exception", (string)h.WaitEvent("stopped")["body"]["reason"]);
                JObject info = h.Body("exceptionInfo", new { threadId = 1 });
                // With "all" the caught error still stops, with breakMode "always". A user
                // exception is described as ORA-06510.
                Assert.Equal(("always", "ORA-06510: User-Defined Exception"), ((string)info["breakMode"], (string)info["description"]));
            }
        }

        [Fact]
        public void Variables_ShowCollectionsWithTheirElements_SetVariableOfAnElement()
        {
            const string unit =
                "CREATE OR REPLACE PROCEDURE fill(p_n IN NUMBER) IS\n" +
                "  TYPE t_nums IS TABLE OF NUMBER;\n" +
                "  v_nums t_nums := t_nums(10, 20);\n" +
                "BEGIN\n" +
                "  v_nums.EXTEND;\n" +
                "  v_nums(3) := v_nums(1) + v_nums(2);\n" +
                "  DBMS_OUTPUT.PUT_LINE(v_nums.COUNT);\n" +
                "END;\n";
            using (DapSessionHarness h = new DapSessionHarness())
            {
                int port = h.Launch();
                h.Body("setBreakpoints", new { source = new { path = "L$Oracle/Procedure/HR/FILL;" }, breakpoints = new[] { new { line = 7 } } });
                h.Run(port, unit);
                h.WaitEvent("stopped");

                JArray scopes = (JArray)h.Body("scopes", new { frameId = (int)h.TopFrame()["id"] })["scopes"];
                JArray locals = (JArray)h.Body("variables", new { variablesReference = (int)scopes[1]["variablesReference"] })["variables"];
                JObject nums = (JObject)locals.Single(v => (string)v["name"] == "V_NUMS");
                // indexedVariables is the element count after EXTEND: 3.
                Assert.Equal(3, (int)nums["indexedVariables"]);
                JArray elements = (JArray)h.Body("variables", new { variablesReference = (int)nums["variablesReference"] })["variables"];
                // Elements are named by their 1-based index in parentheses.
                Assert.Equal("(1)=10 (2)=20 (3)=30", string.Join(" ", elements.Select(v => v["name"] + "=" + v["value"])));
                // An element is set by its "(n)" name inside the collection's variablesReference.
                Assert.Equal("25", (string)h.Body("setVariable", new { variablesReference = (int)nums["variablesReference"], name = "(2)", value = "25" })["value"]);
            }
        }
    }
}
