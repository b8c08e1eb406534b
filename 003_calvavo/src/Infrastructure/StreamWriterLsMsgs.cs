using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZalraNia.Contract;

namespace ZalraNia.Infrastructure
{
    /// <summary>
    /// Writes messages in the language server base protocol: a Content-Length header,
    /// an empty line, then the JSON in the given encoding (UTF-8 by default).
    /// </summary>
    internal class StreamWriterLsMsgs : IWriter
    {
        private readonly Stream stream;
        private readonly ISerializer serializer;
        private readonly Encoding encoding;
        /// <summary>
        /// One writer at a time, so the header and body of two messages never interleave.
        /// </summary>
        private readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);

        public StreamWriterLsMsgs(Stream stream, ISerializer serializer, Encoding encoding)
        {
            this.stream = stream;
            this.serializer = serializer;
            this.encoding = encoding ?? new UTF8Encoding(false);
        }

        public void Initialize()
        {
            if (stream == null || !stream.CanWrite)
            {
                throw new OracleVSLangServerException(LangServerErrorCodes.INVALID_STREAM);
            }
        }

        public async Task WriteAsync(MessageProp message)
        {
            Message toWrite = new Message()
            {
                Type = message.messsageType,
                Id = message.id,
                Method = message.method
            };
            if (message.messsageType == MessageType.Error)
            {
                // an error goes back as the response of the failed request
                toWrite.Type = MessageType.Response;
                // An error message carries the payload in Error and leaves PayLoad unset.
                toWrite.Error = serializer.ToJToken(message.payLoad);
            }
            else
            {
                toWrite.PayLoad = serializer.ToJToken(message.payLoad);
            }

            // Content-Length counts encoded bytes, not characters. In UTF-8, "é" adds 2.
            byte[] content = encoding.GetBytes(serializer.Serialize(toWrite));
            // The header is ASCII and ends with an empty line, "\r\n\r\n".
            byte[] header = Encoding.ASCII.GetBytes("Content-Length: " + content.Length + "\r\n\r\n");
            // Serialisation happens before the lock is taken, so only the stream writes are
            // serialised.
            await writeLock.WaitAsync();
            try
            {
                await stream.WriteAsync(header, 0, header.Length);
                await stream.WriteAsync(content, 0, content.Length);
                await stream.FlushAsync();
            }
            catch (IOException e)
            {
                // An I/O failure is rethrown as INVALID_STREAM with the original message. The
                // finally block still releases the lock.
                throw new OracleVSLangServerException(LangServerErrorCodes.INVALID_STREAM, e.Message);
            }
            finally
            {
                writeLock.Release();
            }
        }
    }
}
