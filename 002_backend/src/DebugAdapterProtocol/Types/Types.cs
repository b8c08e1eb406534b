using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace QuaveVel.DebugAdapterProtocol.Types
{
    /// <summary>
    /// Information about the capabilities of a debug adapter.
    /// </summary>
    public class Capabilities : QuaveVel.DebugAdapterProtocol.Protocol.ResponseBody
    {
        public bool? supportsConfigurationDoneRequest;
        public bool? supportsFunctionBreakpoints;
        public bool? supportsConditionalBreakpoints;
        public bool? supportsHitConditionalBreakpoints;
        public bool? supportsEvaluateForHovers;
        public ExceptionBreakpointsFilter[] exceptionBreakpointFilters;
        public bool? supportsStepBack;
        public bool? supportsSetVariable;
        public bool? supportsRestartFrame;
        public bool? supportsGotoTargetsRequest;
        public bool? supportsStepInTargetsRequest;
        public bool? supportsCompletionsRequest;
        public bool? supportsModulesRequest;
        public bool? supportsRestartRequest;
        public bool? supportsExceptionOptions;
        public bool? supportsValueFormattingOptions;
        public bool? supportsExceptionInfoRequest;
        public bool? supportTerminateDebuggee;
        public bool? supportsDelayedStackTraceLoading;
        public bool? supportsLoadedSourcesRequest;
        public bool? supportsLogPoints;
        public bool? supportsTerminateThreadsRequest;
        public bool? supportsSetExpression;
        public bool? supportsTerminateRequest;
        public bool? supportsDataBreakpoints;
        public bool? supportsReadMemoryRequest;
        public bool? supportsDisassembleRequest;
        public bool? supportsCancelRequest;
        public bool? supportsBreakpointLocationsRequest;
        public bool? supportsClipboardContext;
        public bool? supportsSteppingGranularity;
        public bool? supportsInstructionBreakpoints;
        public bool? supportsExceptionFilterOptions;
    }

    /// <summary>
    /// An ExceptionBreakpointsFilter is shown in the UI as an filter option for configuring how exceptions are dealt with.
    /// </summary>
    public class ExceptionBreakpointsFilter
    {
        /// <summary>
        /// filter is the ID the client sends back when the user turns this option on. label is only
        /// display text.
        /// </summary>
        public string filter;
        public string label;
        /// <summary>
        /// The @ only lets the C# keyword be used as an identifier. The member is still named
        /// "default" when serialized.
        /// </summary>
        public bool? @default;
        public bool? supportsCondition;
    }

    /// <summary>
    /// A structured message object. Used to return errors from requests.
    /// </summary>
    public class Message
    {
        public int id;
        /// <summary>
        /// Placeholders in format are filled from variables by name, e.g. "{path}" is replaced by
        /// variables["path"].
        /// </summary>
        public string format;
        public Dictionary<string, object> variables;
        public bool? sendTelemetry;
        public bool? showUser;
        public string url;
        public string urlLabel;
    }

    /// <summary>
    /// A Module object represents a row in the modules view.
    /// </summary>
    public class Module
    {
        /// <summary>
        /// Typed as object because the protocol allows either a number or a string as the ID.
        /// StackFrame.moduleId follows the same rule.
        /// </summary>
        public object id;
        public string name;
        public string path;
        public bool? isOptimized;
        public bool? isUserCode;
        public string version;
        public string symbolStatus;
        public string symbolFilePath;
        public string dateTimeStamp;
        public string addressRange;
    }

    /// <summary>
    /// A Source is a descriptor for source code.
    /// </summary>
    public class Source
    {
        public string name;
        public string path;
        /// <summary>
        /// A positive value means the content is fetched through this reference rather than read
        /// from path.
        /// </summary>
        public int? sourceReference;
        public string presentationHint;
        public string origin;
        public Source[] sources;
        /// <summary>
        /// The client treats this as opaque and only hands it back unchanged.
        /// </summary>
        public object adapterData;
    }

    /// <summary>
    /// A Thread.
    /// </summary>
    public class Thread
    {
        public int id;
        public string name;
    }

    /// <summary>
    /// A Stackframe contains the source location.
    /// </summary>
    public class StackFrame
    {
        public int id;
        public string name;
        public Source source;
        /// <summary>
        /// line and column are not nullable, so they are always present, as 0 when never set.
        /// </summary>
        public int line;
        public int column;
        public int? endLine;
        public int? endColumn;
        public bool? canRestart;
        public string instructionPointerReference;
        public object moduleId;
        public string presentationHint;
    }

    /// <summary>
    /// A Scope is a named container for variables.
    /// </summary>
    public class Scope
    {
        public string name;
        public string presentationHint;
        /// <summary>
        /// Zero means the scope has no variables to fetch.
        /// </summary>
        public int variablesReference;
        public int? namedVariables;
        public int? indexedVariables;
        /// <summary>
        /// Not nullable, so it is always sent and defaults to false.
        /// </summary>
        public bool expensive;
        public Source source;
        public int? line;
        public int? column;
        public int? endLine;
        public int? endColumn;
    }

    /// <summary>
    /// A Variable is a name/value pair.
    /// </summary>
    public class Variable
    {
        public string name;
        public string value;
        public string type;
        public VariablePresentationHint presentationHint;
        public string evaluateName;
        public int variablesReference;
        public int? namedVariables;
        public int? indexedVariables;
        public string memoryReference;
    }

    /// <summary>
    /// Optional properties of a variable that can be used to determine how to render the variable in the UI.
    /// </summary>
    public class VariablePresentationHint
    {
        public string kind;
        public string[] attributes;
        public string visibility;
    }

    /// <summary>
    /// Properties of a breakpoint or logpoint passed to the setBreakpoints request.
    /// </summary>
    public class SourceBreakpoint
    {
        public int line;
        public int? column;
        public string condition;
        public string hitCondition;
        public string logMessage;
    }

    /// <summary>
    /// Properties of a breakpoint passed to the setFunctionBreakpoints request.
    /// </summary>
    public class FunctionBreakpoint
    {
        public string name;
        public string condition;
        public string hitCondition;
    }

    /// <summary>
    /// Properties of a data breakpoint passed to the setDataBreakpoints request.
    /// </summary>
    public class DataBreakpoint
    {
        public string dataId;
        public string accessType;
        public string condition;
        public string hitCondition;
    }

    /// <summary>
    /// Properties of a breakpoint passed to the setInstructionBreakpoints request.
    /// </summary>
    public class InstructionBreakpoint
    {
        public string instructionReference;
        public int? offset;
        public string condition;
        public string hitCondition;
    }

    /// <summary>
    /// Information about a Breakpoint created in setBreakpoints, setFunctionBreakpoints, setInstructionBreakpoints, or setDataBreakpoints.
    /// </summary>
    public class Breakpoint
    {
        public int? id;
        public bool verified;
        public string message;
        public Source source;
        public int? line;
        public int? column;
        public int? endLine;
        public int? endColumn;
        public string instructionReference;
        public int? offset;

        /// <summary>
        /// Only line and source are set here. verified starts false and id stays null until the
        /// caller fills them in.
        /// </summary>
        public Breakpoint(int? line, Source source)
        {
            this.line = line;
            this.source = source;
        }
    }

    /// <summary>
    /// The granularity of one 'step' in the stepping requests 'next', 'stepIn', 'stepOut', and 'stepBack'.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SteppingGranularity
    {
        statement,
        line,
        instruction
    }

    /// <summary>
    /// A StepInTarget can be used in the 'stepIn' request and determines into which single target the stepIn request should step.
    /// </summary>
    public class StepInTarget
    {
        public int id;
        public string label;
    }

    /// <summary>
    /// Provides formatting information for a value.
    /// </summary>
    public class ValueFormat
    {
        public bool? hex;
    }

    /// <summary>
    /// Provides formatting information for a stack frame.
    /// </summary>
    public class StackFrameFormat : ValueFormat
    {
        public bool? parameters;
        public bool? parameterTypes;
        public bool? parameterNames;
        public bool? parameterValues;
        public bool? line;
        public bool? module;
        public bool? includeAll;
    }

    /// <summary>
    /// An ExceptionFilterOptions is used to specify an exception filter together with a condition for the setExceptionBreakpoints request.
    /// </summary>
    public class ExceptionFilterOptions
    {
        public string filterId;
        public string condition;
    }

    /// <summary>
    /// An ExceptionOptions assigns configuration options to a set of exceptions.
    /// </summary>
    public class ExceptionOptions
    {
        public ExceptionPathSegment[] path;
        public string breakMode;
    }

    /// <summary>
    /// An ExceptionPathSegment represents a segment in a path that is used to match leafs or nodes in a tree of exceptions.
    /// </summary>
    public class ExceptionPathSegment
    {
        /// <summary>
        /// When true, this segment matches every name except those listed. Otherwise it matches
        /// only the listed names.
        /// </summary>
        public bool? negate;
        public string[] names;
    }

    /// <summary>
    /// Detailed information about an exception that has occurred.
    /// </summary>
    public class ExceptionDetails
    {
        public string message;
        public string typeName;
        public string fullTypeName;
        public string evaluateName;
        public string stackTrace;
        /// <summary>
        /// Despite the singular name this is an array, with one entry per inner exception.
        /// </summary>
        public ExceptionDetails[] innerException;
    }
}
