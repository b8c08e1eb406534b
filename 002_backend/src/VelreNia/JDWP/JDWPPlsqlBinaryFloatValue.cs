namespace VelreNia.JDWP
{
    /// <summary>
    /// A BINARY_FLOAT value; it adds nothing beyond the type it passes to the base.
    /// </summary>
    internal class JDWPPlsqlBinaryFloatValue : JDWPPlsqlValue
    {
        internal JDWPPlsqlBinaryFloatValue(
            JDWPVirtualMachine virtualMachine,
            byte[] id
            )
            : base(virtualMachine, id, JDWPTypeEnum.BINARY_FLOAT)
        {
        }
    }
}
