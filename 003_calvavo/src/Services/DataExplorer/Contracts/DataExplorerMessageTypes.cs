namespace ZalraNia.Services.DataExplorer.Contracts
{
    public enum DataExplorerFetchMessageType
    {
        Data,
        Error
    }

    public enum DataExplorerGetObjectsMessageType
    {
        Data,
        Error
    }

    /// <summary>
    /// Values follow declaration order, so add new message types at the end to keep the existing
    /// values.
    /// </summary>
    public enum DataExplorerSaveToDatabaseMessageType
    {
        Success,
        Error,
        CompileWarning,
        CompileError,
        ObjectDoesNotExistInDatabase,
        WarningModifiedInDatabase
    }

    public enum RunCodeObjectResponseMessageType
    {
    }
}
