using System.Data.Common;
using Oracle.Management.Omo;
using Oracle.VsDevTools.ManagedSqlPlus;
using ZalraNia.Contract;
using ZalraNia.Services.ScriptExecutionService.Contracts;

namespace ZalraNia.ManagedSqlPlus
{
    partial class OracleSQLPlusIntegrator
    {
        /// <summary>
        /// Starts with empty request parameters; Update replaces them later.
        /// </summary>
        public OracleSQLPlusIntegrator(ICommunicationManager hostingProviderService)
            : this(hostingProviderService, new ScriptExecutionRequestParams())
        {
        }

        /// <summary>
        /// A session on the connection used to parse, not to run scripts.
        /// </summary>
        public void InitializeSQLPlusSession(DbConnection conn, DbProvider provider)
        {
            // TNS, wallet, queries and paths are left null, and no-log mode is on.
            InitializeSQLPlusSession(conn, provider, null, null, null, null, null, true);
        }

        public void InitializeSQLPlusSession(DbConnection conn, DbProvider provider, string tnsAdmin, string walletLocation, ZalraNia.Services.ScriptExecutionService.Queries queriesDataManager, string sqlPlusStartPath, string ownerScriptPath)
        {
            // Script sessions run with no-log mode off.
            InitializeSQLPlusSession(conn, provider, tnsAdmin, walletLocation, queriesDataManager, sqlPlusStartPath, ownerScriptPath, false);
        }

        /// <summary>
        /// Runs the script text with the session.
        /// </summary>
        internal void ExecuteScript(string scriptContent, ScriptExecutionRequestSource requestSource)
        {
            ExecuteScript(scriptContent, requestSource, ScriptSourceType.Text);
        }

        /// <summary>
        /// Asks the client for the value of a prompt (ACCEPT, CONNECT user name, PASSWORD) and hands back its answer.
        /// </summary>
        private void GetUserInput(object sender, OracleSQLPlusUIOperationArgs<string, OracleSQLPlusVariableUserInputEventArg> args)
        {
            // .Result blocks this session thread until the client answers. When Item2 is true the
            // run is cancelled, but the answer is still passed back.
            var query = session.QueryResultsManager.GetQuery(args.PayLoad.Command.Id);
            var result = session.QueryResultsManager.TakeSubstitutionVariableInput(query, OperationName.SubstituionVariableInput, args.PayLoad.InputVariable).Result;
            if (result.Item2)
            {
                CancelScriptRun();
            }
            // A non-string answer goes through Convert.ToString, and a null answer becomes an
            // empty string.
            args.ResultProcessor?.Invoke(result.Item1 as string ?? System.Convert.ToString(result.Item1));
        }
    }
}
