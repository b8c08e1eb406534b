namespace VelreNia.JDWP
{
    /// <summary>
    /// A CLOB value; all behaviour comes from the LOB base class.
    /// </summary>
    internal class JDWPPlsqlClobValue : JDWPPlsqlLobValue
    {
        internal JDWPPlsqlClobValue(
            JDWPVirtualMachine virtualMachine,
            byte[] id
            )
            :
            base(virtualMachine, id, JDWPTypeEnum.CLOB)
        {
        }
    }
}
