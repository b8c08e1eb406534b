namespace VelreNia.JDWP
{
    using VelreNia.Data;
    using VelreNia.Data.JDWP;

    /// <summary>
    /// NCLOB value. Every property reader comes from the LOB base class.
    /// </summary>
    internal class JDWPPlsqlNClobValue : JDWPPlsqlLobValue
    {
        internal JDWPPlsqlNClobValue(JDWPVirtualMachine virtualMachine, byte[] id) :
            base(virtualMachine, id, JDWPTypeEnum.NCLOB)
        {
        }
    }
}
