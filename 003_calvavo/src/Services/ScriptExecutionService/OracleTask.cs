/*
 * Models script-execution steps that pause until an outside reply arrives. The base holds the
 * identifiers, cancellation token and awaited task. Each subclass keeps a handler that releases
 * the waiter, and its FinishTask override invokes that handler only when the CanStartTask check on
 * WaitingTaskHandle passes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZalraNia.Services.DataExplorer.Contracts;
using ZalraNia.Utilities;

namespace ZalraNia.Services.ScriptExecutionService
{
    public abstract class OracleTask
    {
        public string ExecutionId { get; set; }
        public CancellationToken CancelToken { get; internal set; }
        internal string OwnerUri;
        public Task WaitingTaskHandle { get; set; } = null;
        public string MessageId { get; set; }

        public virtual void FinishTask(bool abortSession)
        {
        }
    }

    public class OracleWaitForUserInputTask : OracleTask
    {
        public Func<UserInputParams, UserInputParams> HandlerToFinishWaitingTask { get; internal set; }
        public UserInputParams UserInputParams { get; set; }
        public Query Query { get; internal set; }

        public override void FinishTask(bool abortSession)
        {
            base.FinishTask(abortSession);
            if (UserInputParams != null)
            {
                // The handler then receives a cancel request rather than user input. If
                // UserInputParams is null, the handler is still invoked, with null.
                UserInputParams.CancelScript = true;
            }
            if (WaitingTaskHandle.CanStartTask())
            {
                HandlerToFinishWaitingTask?.Invoke(UserInputParams);
            }
        }
    }

    public class OracleWaitForAcknowledgmentTask : OracleTask
    {
        public bool CancelTask { get; set; }
        public Action<bool> CallableHandlerToAcknowledgeMessage { get; internal set; }

        public override void FinishTask(bool abortSession)
        {
            base.FinishTask(abortSession);
            if (WaitingTaskHandle.CanStartTask())
            {
                // The acknowledgment handler receives abortSession unchanged.
                CallableHandlerToAcknowledgeMessage?.Invoke(abortSession);
            }
        }
    }
}
