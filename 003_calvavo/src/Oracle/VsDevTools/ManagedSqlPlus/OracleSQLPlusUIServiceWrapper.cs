using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using ZalraNia.Services.DataExplorer.Contracts;

namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// Names of the operations the session asks its host (the integrator) to perform.
    /// </summary>
    internal static class OracleSQLPlusOperationNames
    {
        /// <summary>
        /// These strings are keys in the handler table, so the registering host and the calling
        /// session must use the same constant; changing a value breaks the pairing without any
        /// error.
        /// </summary>
        public const string DisplayInVSOputWindow = "DisplayInVSOputWindow";
        public const string DisplayBatchedOutputMessage = "DisplayBatchedOutputMessage";
        public const string PopulateSubstitutionVariable = "PopulateSubstitutionVariable";
        public const string PopulateBindVariables = "PopulateBindVariables";
        public const string PromptForUserInput = "PromptForUserInput";
        public const string GetPassword = "GetPassword";
        public const string PromptForReconnect = "PromptForReconnect";
    }

    /// <summary>
    /// Arguments of a host operation: the payload, and where the handler hands its result.
    /// </summary>
    internal class OracleSQLPlusUIOperationArgs<TResult, TPayload> : EventArgs
    {
        public TPayload PayLoad { get; set; }

        public Action<TResult> ResultProcessor { get; set; }
    }

    internal class OracleSQLPlusSubstitutionUserInputEventArg
    {
        public OracleSQLPlusISQLCommand Command { get; set; }

        public OracleSQLPlusSubstitutionVariable Variable { get; set; }

        public string PromptText { get; set; }
    }

    internal class OracleSQLPlusBindVariablesUserInputEventArg
    {
        public OracleSQLPlusISQLCommand Command { get; set; }

        public List<InputVariable> Variables { get; set; }
    }

    internal class OracleSQLPlusVariableUserInputEventArg
    {
        public OracleSQLPlusISQLCommand Command { get; set; }

        public InputVariable InputVariable { get; set; } = new InputVariable();
    }

    /// <summary>
    /// Hands UI operations (output, prompts) from the session to the handlers its host registers.
    /// </summary>
    internal class OracleSQLPlusUIServiceWrapper
    {
        /// <summary>
        /// One handler per operation name; concurrent, so registration and lookup may run on
        /// different threads.
        /// </summary>
        private readonly ConcurrentDictionary<string, Delegate> m_handlers = new ConcurrentDictionary<string, Delegate>();

        public void RegisterHandler<TResult, TPayload>(string operationName, EventHandler<OracleSQLPlusUIOperationArgs<TResult, TPayload>> handler)
        {
            // The indexer replaces any earlier handler for the same name, so the last registration
            // wins.
            m_handlers[operationName] = handler;
        }

        /// <summary>
        /// Runs the handler of the operation; returns its result, default when no handler is registered.
        /// </summary>
        /// <param name="waitForResult">when false the handler runs without blocking the caller</param>
        public TResult DoOperation<TResult, TPayload>(string operationName, TPayload payload, bool waitForResult)
        {
            TResult result = default;
            // A handler registered with different TResult or TPayload types fails this type test
            // and is treated as absent, so default is returned.
            if (m_handlers.TryGetValue(operationName, out Delegate handler) && handler is EventHandler<OracleSQLPlusUIOperationArgs<TResult, TPayload>> typed)
            {
                // The handler reports its result by calling ResultProcessor, which writes the
                // local returned below; a handler that never calls it leaves the default.
                var args = new OracleSQLPlusUIOperationArgs<TResult, TPayload> { PayLoad = payload, ResultProcessor = r => result = r };
                if (waitForResult)
                {
                    typed(this, args);
                }
                else
                {
                    // The caller returns without waiting, so the returned value may still be
                    // default; use this only for operations whose result is not needed.
                    System.Threading.Tasks.Task.Run(() => typed(this, args));
                }
            }
            return result;
        }
    }
}
