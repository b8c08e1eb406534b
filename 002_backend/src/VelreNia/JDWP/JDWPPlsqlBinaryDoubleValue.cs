namespace VelreNia.JDWP
{
    /// <summary>
    /// A BINARY_DOUBLE value; it adds nothing beyond the type it passes to the base.
    /// </summary>
    internal class JDWPPlsqlBinaryDoubleValue : JDWPPlsqlValue
    {
        internal JDWPPlsqlBinaryDoubleValue(
            JDWPVirtualMachine virtualMachine,
            byte[] id
            )
            : base(virtualMachine, id, JDWPTypeEnum.BINARY_DOUBLE)
        {
        }
    }
}
