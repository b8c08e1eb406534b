namespace Oracle.VsDevTools.ManagedSqlPlus
{
    /// <summary>
    /// An item of the output a command sends to the client.
    /// </summary>
    public interface IOutputItem
    {
        /// <summary>Method name of the event the item goes with</summary>
        string RequestMessageType { get; set; }
    }

    /// <summary>
    /// The user input a run asks the client for.
    /// </summary>
    public enum OperationName
    {
        /// <summary>
        /// Members take values from their order (0 to 3), so inserting one shifts the values of the
        /// later ones.
        /// </summary>
        SubstituionVariableInput,
        BindVariableInput,
        RunCodeObject,
        PromptConnectionReconnect
    }

    /// <summary>
    /// Kind of a symbol declared in a script.
    /// </summary>
    public enum LocalSymbolType
    {
        /// <summary>
        /// None is 0, the value an unset field of this type reads as.
        /// </summary>
        None,
        Unknown,
        Function,
        Procedure,
        Variable,
        Constant,
        Cursor,
        Exception,
        Parameter,
        Pragma,
        Subtype,
        Type,
        TableAlias,
        ColumnAlias
    }
}
