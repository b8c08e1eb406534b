namespace VelreNia.JDWP
{
    /// <summary>
    /// A DATE value; it adds nothing beyond the type it passes to the base.
    /// </summary>
    internal class JDWPPlsqlDateValue : JDWPPlsqlValue
    {
        internal JDWPPlsqlDateValue(
            JDWPVirtualMachine virtualMachine,
            byte[] id
            )
            :
                base(virtualMachine, id, JDWPTypeEnum.DATE)
        {

        }
    }
}
