namespace VelreNia.JDWP
{
    using VelreNia.Data;
    using VelreNia.Data.JDWP;
    using VelreNia.Debug;

    internal class JDWPPlsqlNClobValue : JDWPPlsqlLobValue
    {
        internal JDWPPlsqlNClobValue(JDWPVirtualMachine virtualMachine, byte[] id) :
            base(virtualMachine, id, JDWPTypeEnum.NCLOB)
        {
        }
    }
}
