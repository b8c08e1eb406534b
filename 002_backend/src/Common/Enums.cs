namespace QuaveVel.Common
{
    /// <summary>
    /// Kind of a PL/SQL unit, as used to build its JDWP signature (L$Oracle/Kind/SCHEMA/NAME;)
    /// </summary>
    internal enum DebugType
    {
        /// <summary>
        /// Member names must stay the ObjectType name plus "Type": GetPLSQLSignatureFromSourceName
        /// builds the name that way and passes it to Enum.Parse.
        /// </summary>
        BuiltinType,
        BlockType,
        FunctionType,
        PackageType,
        PackageBodyType,
        ProcedureType,
        TriggerType,
        TypeType,
        TypeBodyType
    }

    /// <summary>
    /// Kind of a database object; the code is the 'objectType' of the source URIs exchanged with the client
    /// </summary>
    internal enum ObjectType
    {
        /// <summary>
        /// These codes travel in the objectType query parameter, so they must not be renumbered.
        /// GetQueryParameters folds codes 9 to 12 into Trigger.
        /// </summary>
        Block = 1,
        Procedure = 2,
        Function = 3,
        Package = 4,
        PackageBody = 5,
        Trigger = 6,
        Type = 7,
        TypeBody = 8,
        DebugTrigger = 9,
        DebugNewTrigger = 10,
        DebugUpdateTrigger = 11,
        DebugDeleteTrigger = 12
    }
}
