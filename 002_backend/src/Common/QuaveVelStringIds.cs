namespace QuaveVel.Common
{
    /// <summary>
    /// Ids of the strings of ResourceStrings.resx (resource name = "Str" + id)
    /// </summary>
    public enum QuaveVelStringIds
    {
        /// <summary>
        /// The resource is looked up as "Str" plus the member name (StrMsgLength), so a rename
        /// breaks the lookup.
        /// </summary>
        MsgLength,
        PlsqlDbgUnsupportedType,
        PlsqlDebuggerFailedToStart,
        PlsqlDebuggerNoPortAvailable,
        PlsqlDebuggerWrongIPAddress
    }
}
