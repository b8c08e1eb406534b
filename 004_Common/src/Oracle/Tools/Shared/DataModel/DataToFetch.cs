namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// The kinds of data a code editor fetches from the database, each once.
    /// </summary>
    internal enum DataToFetch
    {
        /// <summary>
        /// Values run from 0 to 3 and are not bit flags; ObjectNames | Dependencies equals
        /// DebugFlags.
        /// </summary>
        Objects,
        ObjectNames,
        Dependencies,
        DebugFlags
    }
}
