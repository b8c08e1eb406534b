namespace ZalraNia.Services.DataExplorer.Contracts
{
    /// <summary>
    /// Outcome of a script/consumeUserInput request.
    /// </summary>
    public enum ConsumeUserInputResponseMessageType
    {
        /// <summary>
        /// Values follow declaration order, so add new outcomes after Error.
        /// </summary>
        Success,
        Error
    }
}
