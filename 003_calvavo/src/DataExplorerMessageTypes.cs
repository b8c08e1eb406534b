public enum DataExplorerDescribeObjectMessageType
{
    Data,
    Error
}

public enum DataExplorerGenerateStatementType
{
    Insert,
    Select,
    Delete,
    Create
}

public enum DataExplorerGenerateStatementMessageType
{
    Data,
    Error
}

public enum PlsqlValidateSettingsMessageType
{
    /// <summary>
    /// These names are lowercase, unlike the other enums, so renaming them changes what ToString()
    /// returns.
    /// </summary>
    success,
    error
}
