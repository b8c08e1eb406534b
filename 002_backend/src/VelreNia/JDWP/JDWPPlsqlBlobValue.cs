namespace VelreNia.JDWP
{
    /// <summary>
    /// A BLOB value; all behaviour comes from the LOB base class.
    /// </summary>
    internal class JDWPPlsqlBlobValue : JDWPPlsqlLobValue
    {
        internal JDWPPlsqlBlobValue(
            JDWPVirtualMachine virtualMachine,
            byte[] id
            )
            :
            base(virtualMachine, id, JDWPTypeEnum.BLOB)
        {
        }
    }
}
