using QuaveVel.DebugAdapterProtocol.Protocol;
using QuaveVel.WebSocketIoAdapter;

namespace QuaveVel.DebugAdapterProtocol.Requests
{
    /// <summary>
    /// The byte offset is applied first, then the instruction offset. For example, offset -16 with
    /// instructionOffset 2 moves back 16 bytes, then forward 2 instructions. The reply must hold
    /// exactly instructionCount entries.
    /// </summary>
    public class DisassembleRequestArguments : RequestArguments
    {
        // Memory reference to the base location containing the instructions to disassemble.
        public string memoryReference;

        // Optional offset(in bytes) to be applied to the reference location before disassembling.
        // Can be negative.
        public int? offset;

        // Optional offset(in instructions) to be applied after the byte offset (if any) before disassembling.
        // Can be negative.
        public int? instructionOffset;

        // Number of instructions to disassemble starting at the specified location and offset.
        // An adapter must return exactly this number of instructions - any unavailable instructions should be
        // replaced with an implementation- defined 'invalid instruction' value.
        public int instructionCount;

        // If true, the adapter should attempt to resolve memory addresses and other values to symbolic names.
        public bool? resolveSymbols;
    }


    /// <summary>
    /// There is no typed argument accessor here, so the arguments are read through the base Request
    /// members.
    /// </summary>
    public class DisassembleRequest : Request
    {
        public DisassembleRequest(DisassembleRequestArguments args = null) : base("disassemble", args)
        {
        }

        public DisassembleRequest(int aSeq, DisassembleRequestArguments args = null) : base(aSeq, "disassemble", args)
        {
        }

        /// <summary>
        /// The static type of this picks the disassemble overload on ctx.
        /// </summary>
        internal override Response ProcessAndCreateResponse(IDebugRequestsProcessor ctx)
        {
            return ctx.ProcessRequest(this);
        }


        internal override void PostProcessMessageActions(IDebugRequestsProcessor ctx)
        {
            ctx.PostProcessRequest(this);
        }
    }
}
