namespace Oracle.VsData.SqlModel.Internal
{
    /// <summary>
    /// The functions of a COMPUTE command.
    /// </summary>
    internal enum ComputeFunctionType
    {
        /// <summary>
        /// No values are given, so members take 0 to 7 in this order.
        /// </summary>
        AVG,
        COUNT,
        MINIMUM,
        MAXIMUM,
        NUMBER,
        SUM,
        STD,
        VARIANCE
    }
}
