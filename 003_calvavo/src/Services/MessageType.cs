namespace ZalraNia.Services
{
    /// <summary>
    /// How a run ended, as the services report it in the script execution finished event
    /// (the services of ZalraNia.Services.* name it MessageType; the JSON-RPC kinds are ZalraNia.Contract.MessageType).
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Members are numbered 0 to 5 in declaration order, so inserting one renumbers those after
        /// it.
        /// </summary>
        Message,
        Info,
        Success,
        Warning,
        Error,
        Cancelled
    }
}
