/*
 * Wraps one received reply: the constructor stores its id and error code and wraps the payload
 * bytes in a new JDWPMessageReader, which callers read through DataReader.
 */
namespace VelreNia.JDWP
{
    internal class JDWPReply
    {
        private int m_id;
        private short m_errorCode;
        private JDWPMessageReader m_dataReader;

        internal JDWPMessageReader DataReader
        {
            get { return m_dataReader; }
        }

        internal short ErrorCode
        {
            get { return m_errorCode; }
        }

        internal JDWPReply(int id, short errorCode, byte[] data)
        {
            m_id = id;
            m_errorCode = errorCode;
            m_dataReader = new JDWPMessageReader(data);
        }
    }
}
