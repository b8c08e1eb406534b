using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using ZalraNia.Contract;

namespace ZalraNia.Infrastructure
{
    /// <summary>
    /// Reads the messages of the language server base protocol: a header part of
    /// "Name: value" lines ending with an empty line, one of them Content-Length,
    /// then that many bytes of JSON.
    /// </summary>
    internal class StreamReaderLSMsgs : IReader
    {
        private const string ContentLengthHeader = "Content-Length";

        private readonly Stream stream;
        private readonly ISerializer serializer;
        private readonly Encoding encoding;
        /// <summary>
        /// Bytes read past the current message stay between bufferStart and bufferEnd for the next
        /// call. The whole stream must therefore be read through this one instance.
        /// </summary>
        private readonly byte[] buffer = new byte[8192];
        private int bufferStart;
        private int bufferEnd;

        public StreamReaderLSMsgs(Stream stream, ISerializer serializer, Encoding encoding)
        {
            this.stream = stream;
            this.serializer = serializer;
            this.encoding = encoding ?? new UTF8Encoding(false);
        }

        public void Initialize()
        {
            if (stream == null || !stream.CanRead)
            {
                throw new OracleVSLangServerException(LangServerErrorCodes.INVALID_STREAM);
            }
        }

        public async Task<Message> ListenAsync()
        {
            // -1 means the header has not been seen yet.
            int contentLength = -1;
            string header;
            while ((header = await ReadHeaderLineAsync()).Length > 0)
            {
                int colon = header.IndexOf(':');
                // Names are compared case-insensitively, other headers are skipped, and a later
                // Content-Length overrides an earlier one. NumberStyles.None rejects signs, spaces
                // and separators, so "-5" or "1,024" is an error.
                if (colon > 0 && header.Substring(0, colon).Trim().Equals(ContentLengthHeader, StringComparison.OrdinalIgnoreCase)
                    && !int.TryParse(header.Substring(colon + 1).Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out contentLength))
                {
                    throw new OracleVSLangServerException(LangServerErrorCodes.INVALID_HEADER, header);
                }
            }
            // A header block without Content-Length is an error. Zero is accepted and gives empty
            // content.
            if (contentLength < 0)
            {
                throw new OracleVSLangServerException(LangServerErrorCodes.INVALID_HEADER, ContentLengthHeader + " missing");
            }

            byte[] content = new byte[contentLength];
            // Content may span several buffer fills. For example, 20000 bytes with an 8192-byte
            // buffer need at least three reads.
            for (int read = 0; read < contentLength;)
            {
                if (bufferStart == bufferEnd)
                {
                    await FillBufferAsync();
                }
                int count = Math.Min(contentLength - read, bufferEnd - bufferStart);
                Array.Copy(buffer, bufferStart, content, read, count);
                bufferStart += count;
                read += count;
            }
            // Decoding happens only once all bytes are in, so a multi-byte character split between
            // reads stays whole.
            return serializer.Deserialize(encoding.GetString(content));
        }

        /// <summary>
        /// Reads one header line (ASCII, ended by CRLF) without its line end.
        /// </summary>
        private async Task<string> ReadHeaderLineAsync()
        {
            StringBuilder line = new StringBuilder();
            while (true)
            {
                if (bufferStart == bufferEnd)
                {
                    await FillBufferAsync();
                }
                // Each byte becomes the char of the same value, which matches only ASCII header
                // text.
                char c = (char)buffer[bufferStart++];
                if (c == '\n')
                {
                    // A bare LF also ends a line. Any trailing CRs are dropped.
                    return line.ToString().TrimEnd('\r');
                }
                line.Append(c);
            }
        }

        private async Task FillBufferAsync()
        {
            bufferStart = 0;
            // A read of zero bytes means the stream has ended, which throws even in the middle of
            // a message.
            bufferEnd = await stream.ReadAsync(buffer, 0, buffer.Length);
            if (bufferEnd == 0)
            {
                throw new OracleVSLangServerException(LangServerErrorCodes.STREAM_ENDED);
            }
        }
    }
}
