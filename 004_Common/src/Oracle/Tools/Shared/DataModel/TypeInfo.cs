namespace Oracle.Tools.Shared.DataModel
{
    /// <summary>
    /// The data type a TypeProperties entry describes (no member is read yet).
    /// </summary>
    internal enum TypeInfo
    {
    }
}
