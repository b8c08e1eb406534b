using System;
using System.Collections.Generic;
using Oracle.Tools.Shared.Stackparser;
using Oracle.VsDevTools.ManagedSqlPlus;

namespace ZalraNia.Services.ScriptExecutionService.Contracts
{
    /// <summary>What of the document runs: all of it or the selection (an empty selection is the statement at the caret).</summary>
    public enum ScriptExecutionMode
    {
        File,
        Selection
    }

    public enum ScriptExecutionRequestSource
    {
        ScriptExecution,
        Bookmark,
        History
    }

    /// <summary>
    /// This is separate from ZalraNia.Services.MessageType. It has no Info or Success, and its
    /// cancel member is Cancel, not Cancelled.
    /// </summary>
    public enum ScriptExecutionMessageType
    {
        Message,
        Warning,
        Error,
        Cancel
    }

    /// <summary>Where the client shows a message.</summary>
    public enum OutputTarget
    {
        ScriptOutput,
        OutputWindow
    }

    public enum QueryExecutionType
    {
        Query,
        NonQuery,
        CodeObject,
        Desc
    }

    public enum QueryResultType
    {
        ResultSet,
        Text
    }

    public enum ScriptResultQueryType
    {
        Query,
        Describe
    }

    public enum ScriptExecutionCancelMessageType
    {
        Message,
        Error
    }

    public enum ScriptExecutionDataBatchResponseType
    {
        Message,
        Error
    }

    public enum SaveQueryResultMessageType
    {
        Message,
        Error
    }

    public enum SaveType
    {
        All,
        Range,
        Indexes
    }

    public enum FileFormat
    {
        Csv,
        Json,
        Text
    }

    /// <summary>Zero based range of a document.</summary>
    public class ScriptSelection
    {
        public int StartLine { get; set; }
        public int StartColumn { get; set; }
        public int EndLine { get; set; }
        public int EndColumn { get; set; }

        public override string ToString()
        {
            // Gives text such as "(1,0)-(3,4)".
            return $"({StartLine},{StartColumn})-({EndLine},{EndColumn})";
        }

        /// <summary>Whether the lines of this range lie within those of another range object (same lines included).</summary>
        public bool IsNestedOf(ScriptSelection other)
        {
            // Only lines are compared, so columns never matter. (2,9)-(5,1) counts as nested of
            // (2,0)-(5,0), and the reverse holds too. A range is never nested of itself, but an
            // equal copy of it is.
            return other != null && !ReferenceEquals(this, other) && other.StartLine <= StartLine && EndLine <= other.EndLine;
        }
    }

    public class CSVOptions
    {
        /// <summary>
        /// Defaults are a comma delimiter, double-quote quoting and a header row.
        /// </summary>
        public string Delimiter { get; set; } = ",";
        public string QuoteCharacter { get; set; } = "\"";
        public bool IncludeHeaders { get; set; } = true;
    }

    public class ColumnInfo
    {
        public string Name { get; set; }
        public string OriginalName { get; set; }
        public int Ordinal { get; set; }
    }

    /// <summary>A page of rows; each row maps "column:ordinal" to its display text.</summary>
    public class QueryResultData
    {
        public int BatchId { get; set; }
        public int StartRow { get; set; }
        public int EndRow { get; set; }
        public bool HasMoreRows { get; set; }
        public bool AllRowsFetched { get; set; }
        public int MaxRowsCount { get; set; }
        public List<ColumnInfo> Columns { get; set; }
        public List<Dictionary<string, string>> Rows { get; set; }
    }

    /// <summary>A message that blocks the run until the client acknowledges it.</summary>
    public interface IAcknowledgableMessage
    {
        string OwnerUri { get; set; }
        string ExecutionId { get; set; }
        string MessageId { get; set; }
    }

    /// <summary>
    /// A query message that is shown as output and also waits for acknowledgement.
    /// </summary>
    public interface IQueryOutputItem : IOutputItem, IAcknowledgableMessage
    {
        string QueryId { get; set; }
        string Message { get; set; }
        string SqlQuery { get; set; }
        QueryType QueryType { get; set; }
        ScriptExecutionMessageType MessageType { get; set; }
        OutputTarget OutputTarget { get; set; }
        bool Statement { get; set; }
        bool LogInHistory { get; set; }
    }

    public class ScriptExecutionRequestParams
    {
        public string OwnerUri { get; set; }
        public string ConnectionUri { get; set; }
        public string ExecutionId { get; set; }
        public ScriptExecutionMode ExecutionMode { get; set; }
        public ScriptSelection Selection { get; set; }
        /// <summary>run InlineScript instead of the document</summary>
        public bool ParseInlineScript { get; set; }
        public string InlineScript { get; set; }
        public int ShowDataFetchSize { get; set; }
    }

    public class ScriptExecutionResponse
    {
    }

    public class ScriptExecutionStartedEventParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
    }

    /// <summary>
    /// RequestMessageType is extra to IQueryOutputItem and cannot be reached through that
    /// interface.
    /// </summary>
    public class ScriptExecutionMessageEventParams : IQueryOutputItem
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public string MessageId { get; set; }
        public string QueryId { get; set; }
        public string Message { get; set; }
        public string SqlQuery { get; set; }
        public QueryType QueryType { get; set; }
        public ScriptExecutionMessageType MessageType { get; set; }
        public OutputTarget OutputTarget { get; set; }
        public bool Statement { get; set; }
        public bool LogInHistory { get; set; }
        public string RequestMessageType { get; set; }
    }

    /// <summary>
    /// One MessageId covers the whole list, so the batch is acknowledged as a unit.
    /// </summary>
    public class ScriptExecutionBatchedMessageEventParams : IAcknowledgableMessage
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public string MessageId { get; set; }
        public List<IOutputItem> MessageList { get; set; }
    }

    /// <summary>
    /// Being an IOutputItem, a data page can travel inside a batched message as well as on its own.
    /// </summary>
    public class ScriptExecutionDataEventParams : IOutputItem, IAcknowledgableMessage
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public string MessageId { get; set; }
        public string QueryId { get; set; }
        public string QueryResultId { get; set; }
        public string BindVariableId { get; set; }
        public string BindVariableName { get; set; }
        public bool IsImplicitRefCursor { get; set; }
        public string SqlQuery { get; set; }
        public ScriptResultQueryType SqlQueryType { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public string RowNumColumName { get; set; }
        public QueryResultData QueryResult { get; set; }
        public string RequestMessageType { get; set; }
    }

    public class ScriptExecutionCancelledEventParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The keys match those of ScriptExecutionDataEventParams, so a further page of the same result
    /// can be asked for.
    /// </summary>
    public class ScriptExecutionDataBatchRequestParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public string QueryId { get; set; }
        public string QueryResultId { get; set; }
        public string BindVariableId { get; set; }
        public string BindVariableName { get; set; }
        public bool IsImplicitRefCursor { get; set; }
        /// <summary>first row, one based</summary>
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
    }

    public class ScriptExecutionDataBatchResponse
    {
        public ScriptExecutionDataBatchResponseType MessageType { get; set; }
        public string Message { get; set; }
    }

    public class ScriptExecutionCancelRequestParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
    }

    public class ScriptExecutionCancelResponse
    {
        public ScriptExecutionCancelMessageType MessageType { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Carries the same three keys as IAcknowledgableMessage, naming which waiting message to
    /// release.
    /// </summary>
    public class ScriptExecutionAcknowledgeMessageRequestParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public string MessageId { get; set; }
    }

    public class ScriptExecutionAcknowledgeMessageResponse
    {
    }

    public class ScriptExecutionDisposeEventParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
    }

    public class ScriptExecutionClearEventParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        /// <summary>the queries whose results are freed</summary>
        public List<ScriptExecutionClearResource> ResourceList { get; set; }
    }

    public class ScriptExecutionClearResource
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public string QueryId { get; set; }
    }

    /// <summary>
    /// The query was cancelled before the operation asked of it.
    /// </summary>
    public class QueryAlreadyCancelledException : Exception
    {
        public QueryAlreadyCancelledException(string message) : base(message)
        {
        }
    }

    public class ScriptExecutionResetEventParams
    {
        public string OwnerUri { get; set; }
    }

    public class SaveQueryResultRequestParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public string QueryId { get; set; }
        public string QueryResultId { get; set; }
        public string BindVariableId { get; set; }
        public FileFormat FileFormat { get; set; }
        public SaveType SaveType { get; set; }
        /// <summary>one based rows of a Range</summary>
        public int StartRow { get; set; }
        public int EndRow { get; set; }
        /// <summary>one based rows of an Indexes save</summary>
        public List<int> Indexes { get; set; }
        /// <summary>
        /// When false, the rows are not written to FileName. They come back in FormattedResult of
        /// the finished event instead.
        /// </summary>
        public bool SaveDataToFile { get; set; }
        public string FileName { get; set; }
        public bool AppendResultToFile { get; set; }
        public CSVOptions CSVOptions { get; set; }
    }

    public class SaveQueryResultResponse
    {
        public SaveQueryResultMessageType MessageType { get; set; }
        public string Message { get; set; }
    }

    public class SaveQueryResultFinishedEventParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public string QueryId { get; set; }
        public string QueryResultId { get; set; }
        public bool SaveDataToFile { get; set; }
        public string FileName { get; set; }
        public SaveQueryResultMessageType MessageType { get; set; }
        public string Message { get; set; }
        /// <summary>the formatted rows when they are not saved to a file</summary>
        public string FormattedResult { get; set; }
    }

    /// <summary>
    /// Names the save to stop by the same keys that the save request used.
    /// </summary>
    public class SaveQueryResultCancelRequestParams
    {
        public string OwnerUri { get; set; }
        public string ExecutionId { get; set; }
        public string QueryId { get; set; }
        public string QueryResultId { get; set; }
        public string BindVariableId { get; set; }
        public bool SaveDataToFile { get; set; }
        public string FileName { get; set; }
    }

    public class SaveQueryResultCancelResponse
    {
        public SaveQueryResultMessageType MessageType { get; set; }
        public string Message { get; set; }
        public bool IsValid { get; set; }
    }

    public class RunHistoryObjectParams
    {
        public string OwnerUri { get; set; }
        public string ConnectionUri { get; set; }
        public string ExecutionId { get; set; }
        public string SqlQuery { get; set; }
        public bool ExecuteWithoutConnection { get; set; }
    }

    public class RunHistoryObjectResponse
    {
    }

    public class ValidationRequestResponse
    {
        public bool IsValid { get; set; }
        public string Message { get; set; }
    }
}
