using Newtonsoft.Json;
using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.DebugAdapterProtocol.Types;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    /// <summary>
    /// Arguments for "breakpointLocations". Only line is required. The nullable fields let a value
    /// the client left out be told apart from 0.
    /// </summary>
    public class BreakpointLocationsRequestArguments : RequestArguments
    {
        // The source location of the breakpoints; either 'source.path' or 'source.reference' must be specified.
        public Source source;

        // Start line of range to search possible breakpoint locations in. If only the line is specified, the
        // request returns all possible locations in that line.
        public int line;

        // Optional start column of range to search possible breakpoint locations in. If no start column is given,
        // the first column in the start line is assumed.
        public int? column;

        // Optional end line of range to search possible breakpoint locations in. If no end line is given, then
        // the end line is assumed to be the start line.
        public int? endLine;

        // Optional end column of range to search possible breakpoint locations in. If no end column is given,
        // then it is assumed to be in the last column of the end line.
        public int? endColumn;
    }

    public class BreakpointLocationsRequest : Request
    {
        /// <summary>
        /// Hides the base member under the narrower type. JsonIgnore keeps it out of the JSON, so
        /// the payload is written only once, through Arguments.
        /// </summary>
        [JsonIgnore]
        public new BreakpointLocationsRequestArguments TypedArguments { get; set; }

        public override RequestArguments Arguments
        {
            get { return TypedArguments; }
            // Any other RequestArguments subtype makes this cast throw InvalidCastException. Null
            // passes through unchanged.
            set { TypedArguments = (BreakpointLocationsRequestArguments)value; }
        }

        public BreakpointLocationsRequest(BreakpointLocationsRequestArguments args = null) : base("breakpointLocations", args)
        {
        }

        public BreakpointLocationsRequest(int aSeq, BreakpointLocationsRequestArguments args = null) : base(aSeq, "breakpointLocations", args)
        {
        }

        /// <summary>
        /// Passing this with its concrete static type is what makes overload resolution pick the
        /// breakpointLocations handler on ctx.
        /// </summary>
        internal override Response ProcessAndCreateResponse(IDebugRequestsProcessor ctx)
        {
            return ctx.ProcessRequest(this);
        }


        /// <summary>
        /// Same overload rule as above. Moving this call into the base class would select a
        /// different overload.
        /// </summary>
        internal override void PostProcessMessageActions(IDebugRequestsProcessor ctx)
        {
            ctx.PostProcessRequest(this);
        }
    }
}
