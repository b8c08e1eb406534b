namespace VelreNia.JDWP
{
    /// <summary>
    /// A BFILE value; all behaviour comes from the LOB base class.
    /// </summary>
    internal class JDWPPlsqlBFileValue : JDWPPlsqlLobValue
    {
        internal JDWPPlsqlBFileValue(
            JDWPVirtualMachine virtualMachine,
            byte[] id
            )
            :
                base(virtualMachine, id, JDWPTypeEnum.BFILE)
        {
        }
    }
}
