namespace VelreNia.JDWP
{ 
    /// <summary>
    /// A BOOLEAN value; it adds nothing beyond the type it passes to the base.
    /// </summary>
    internal class JDWPPlsqlBooleanValue : JDWPPlsqlValue
    {
        internal JDWPPlsqlBooleanValue(
            JDWPVirtualMachine virtualMachine,
            byte[] id
            )
            : base(virtualMachine, id, JDWPTypeEnum.BOOLEAN)
        {
        }
    }
}
