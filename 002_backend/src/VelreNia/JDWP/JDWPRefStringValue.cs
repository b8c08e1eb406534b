/*
 * Reference to a JDWP string object whose text is fetched on demand with StringReference.Value.
 */
using QuaveVel.Common;

namespace VelreNia.JDWP
{
    internal class JDWPRefStringValue: JDWPRefValue
    {
        internal JDWPRefStringValue(JDWPVirtualMachine virtualMachine, byte[] objectID)
            :base(virtualMachine,JDWPTag.STRING,JDWPTypeEnum.REFERENCE,objectID)
        {
        }

        /// <summary>
        /// Nothing is cached, so each call makes a round trip to the VM. When the command or the
        /// read fails, false is returned and strValue stays null.
        /// </summary>
        internal override bool GetValue(out string strValue)
        {
            bool ret = false;
            strValue = null;
            JDWPCommand command = new JDWPCommand(JDWPCommandSet.String_Reference, JDWPCommand.String_Reference_Value);
            command.DataWriter.WriteData(m_id);
            JDWPReply reply;
            if (m_virtualMachine.ExecuteCommand(command, out reply))
            {
                ret = reply.DataReader.ReadData(out strValue);
            }
            return ret;
        }
    }
}
