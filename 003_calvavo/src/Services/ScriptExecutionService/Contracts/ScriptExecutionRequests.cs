using ZalraNia.Contract;

namespace ZalraNia.Services.ScriptExecutionService.Contracts
{
    public class ScriptExecutionRequest
    {
        /// <summary>
        /// The string passed to GetInstance is the method name on the wire. Client and server must
        /// use the same text, so renaming it breaks the protocol even though the C# still compiles.
        /// </summary>
        public static readonly RequestStronglyTyped<ScriptExecutionRequestParams, ScriptExecutionResponse> Type =
            RequestStronglyTyped<ScriptExecutionRequestParams, ScriptExecutionResponse>.GetInstance("script/execute");
    }

    public class ScriptExecutionDataBatchRequest
    {
        public static readonly RequestStronglyTyped<ScriptExecutionDataBatchRequestParams, ScriptExecutionDataBatchResponse> Type =
            RequestStronglyTyped<ScriptExecutionDataBatchRequestParams, ScriptExecutionDataBatchResponse>.GetInstance("script/dataBatch");
    }

    public class ScriptExecutionCancelRequest
    {
        public static readonly RequestStronglyTyped<ScriptExecutionCancelRequestParams, ScriptExecutionCancelResponse> Type =
            RequestStronglyTyped<ScriptExecutionCancelRequestParams, ScriptExecutionCancelResponse>.GetInstance("script/executionCancel");
    }

    public class ScriptExecutionAcknowledgeMessageRequest
    {
        public static readonly RequestStronglyTyped<ScriptExecutionAcknowledgeMessageRequestParams, ScriptExecutionAcknowledgeMessageResponse> Type =
            RequestStronglyTyped<ScriptExecutionAcknowledgeMessageRequestParams, ScriptExecutionAcknowledgeMessageResponse>.GetInstance("script/acknowledgeMessage");
    }

    /// <summary>
    /// Despite the Request name, this registers a notification. EventStronglyTyped has no response
    /// type, so the sender gets no reply and cannot learn whether it was handled.
    /// </summary>
    public class ScriptExecutionDisposeRequest
    {
        public static readonly EventStronglyTyped<ScriptExecutionDisposeEventParams> Type =
            EventStronglyTyped<ScriptExecutionDisposeEventParams>.GetInstance("script/executionDispose");
    }

    /// <summary>
    /// This is also a notification with no reply, like ScriptExecutionDisposeRequest.
    /// </summary>
    public class ScriptExecutionClearRequest
    {
        public static readonly EventStronglyTyped<ScriptExecutionClearEventParams> Type =
            EventStronglyTyped<ScriptExecutionClearEventParams>.GetInstance("script/executionClear");
    }

    public class ScriptExecutionResetEvent
    {
        public static readonly EventStronglyTyped<ScriptExecutionResetEventParams> Type =
            EventStronglyTyped<ScriptExecutionResetEventParams>.GetInstance("script/executionReset");
    }

    public class SaveQueryResultRequest
    {
        public static readonly RequestStronglyTyped<SaveQueryResultRequestParams, SaveQueryResultResponse> Type =
            RequestStronglyTyped<SaveQueryResultRequestParams, SaveQueryResultResponse>.GetInstance("script/saveQueryResult");
    }

    public class SaveQueryResultCancelRequest
    {
        public static readonly RequestStronglyTyped<SaveQueryResultCancelRequestParams, SaveQueryResultCancelResponse> Type =
            RequestStronglyTyped<SaveQueryResultCancelRequestParams, SaveQueryResultCancelResponse>.GetInstance("script/saveQueryResultCancel");
    }

    public class QueryHistoryRunObjectRequest
    {
        /// <summary>
        /// This method uses the queryHistoryManager prefix rather than script, although the class
        /// sits with the script contracts.
        /// </summary>
        public static readonly RequestStronglyTyped<RunHistoryObjectParams, RunHistoryObjectResponse> Type =
            RequestStronglyTyped<RunHistoryObjectParams, RunHistoryObjectResponse>.GetInstance("queryHistoryManager/runHistoryObject");
    }

    /// <summary>
    /// From here down each class exposes its registration as Event rather than Type, so callers
    /// write ScriptExecutionStartedEvent.Event and so on.
    /// </summary>
    public class ScriptExecutionStartedEvent
    {
        public static readonly EventStronglyTyped<ScriptExecutionStartedEventParams> Event =
            EventStronglyTyped<ScriptExecutionStartedEventParams>.GetInstance("script/executionStarted");
    }

    public class ScriptExecutionMessageEvent
    {
        public static readonly EventStronglyTyped<ScriptExecutionMessageEventParams> Event =
            EventStronglyTyped<ScriptExecutionMessageEventParams>.GetInstance("script/executionMessage");
    }

    public class ScriptExecutionBatchedMessageEvent
    {
        public static readonly EventStronglyTyped<ScriptExecutionBatchedMessageEventParams> Event =
            EventStronglyTyped<ScriptExecutionBatchedMessageEventParams>.GetInstance("script/executionBatchedMessage");
    }

    public class ScriptExecutionDataEvent
    {
        public static readonly EventStronglyTyped<ScriptExecutionDataEventParams> Event =
            EventStronglyTyped<ScriptExecutionDataEventParams>.GetInstance("script/executionData");
    }

    public class ScriptExecutionFinishedEvent
    {
        public static readonly EventStronglyTyped<ScriptExecutionFinishedEventParams> Event =
            EventStronglyTyped<ScriptExecutionFinishedEventParams>.GetInstance("script/executionFinished");
    }

    public class ScriptExecutionCancelledEvent
    {
        public static readonly EventStronglyTyped<ScriptExecutionCancelledEventParams> Event =
            EventStronglyTyped<ScriptExecutionCancelledEventParams>.GetInstance("script/executionCancelled");
    }

    /// <summary>
    /// The values of the OUT parameters and result sets of a code object run.
    /// </summary>
    public class CodeObjectOutputEvent
    {
        /// <summary>
        /// The payload reuses the UserInputParams type of the input prompt.
        /// Queries.ExecuteQueriesAsync fills it with the bind variables of a finished code object
        /// or run command, with OperationName set to RunCodeObject.
        /// </summary>
        public static readonly EventStronglyTyped<ZalraNia.Services.DataExplorer.Contracts.UserInputParams> Event =
            EventStronglyTyped<ZalraNia.Services.DataExplorer.Contracts.UserInputParams>.GetInstance("script/codeObjectOutput");
    }

    public class SaveQueryResultFinishedEvent
    {
        public static readonly EventStronglyTyped<SaveQueryResultFinishedEventParams> Event =
            EventStronglyTyped<SaveQueryResultFinishedEventParams>.GetInstance("script/saveQueryResultFinished");
    }

    public class ScriptExecutionFinishedEventParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public ZalraNia.Services.MessageType MessageType { get; set; }
        public string Message { get; set; }
        public string DebugSessionId { get; set; }
        public bool DebugConnectionCreated { get; set; }
    }

}

namespace ZalraNia.Scripting.Contracts
{
    using ZalraNia.Services.DataExplorer.Contracts;
    using ZalraNia.Services.ScriptExecutionService.Contracts;

    /// <summary>
    /// Checks a value the user gives for a prompted variable before the run takes it.
    /// </summary>
    public class ValidationRequest
    {
        public static readonly RequestStronglyTyped<ValidationRequestRequestParams, ValidationRequestResponse> Type =
            RequestStronglyTyped<ValidationRequestRequestParams, ValidationRequestResponse>.GetInstance("script/validationRequest");

        public static ValidationRequestResponse CreateResponse(ValidationRequestRequestParams requestParams)
        {
            return new ValidationRequestResponse { IsValid = false, Message = string.Empty };
        }
    }

    public class ValidationRequestRequestParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public InputVariable Variable { get; set; }
    }
}
