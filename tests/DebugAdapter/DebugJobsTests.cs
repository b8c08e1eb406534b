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
    /// DAP jobs (the uncaught exception filter) through the adapter against the JDWP stand-in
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
    }
}
