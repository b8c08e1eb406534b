using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using QuaveVel.Common;
using QuaveVel.VsCodeDebuggerAdapter;

namespace QuaveVel.WebSocketIoAdapter
{
    /// <summary>
    /// Reads Content-Length framed messages (the DAP base protocol) from a stream through a ring buffer.
    /// A broken header is reported with its DAPReader message; reading then goes on at the next "Content-Length".
    /// </summary>
    internal class DAPMessageReader
    {
        /// <summary>
        /// Bodies larger than the buffer still fit: ReadBodyAsync copies them out in pieces as the
        /// buffer refills.
        /// </summary>
        private const int BufferSize = 64 * 1024;
        private const string ContentLengthHeader = "Content-Length";
        internal const string MissingContentLength = "Error reading message input: no valid Content-Length header";
        private const byte CR = (byte)'\r';
        private const byte LF = (byte)'\n';

        private readonly Stream _stream;
        private readonly RingBuffer _buffer = new RingBuffer(BufferSize);
        /// <summary>
        /// Set by Error. The next read first drops input up to the next "Content-Length".
        /// </summary>
        private bool _resync;

        internal DAPMessageReader(Stream stream)
        {
            if (!stream.CanRead)
            {
                throw new ArgumentException(ErrorStrings.DAPReaderStreamNoReading);
            }
            _stream = stream;
        }

        /// <summary>
        /// Reads the next message: (body, null), (null, error message) for a broken message, (null, null) at the end of the stream
        /// </summary>
        internal async Task<(string message, string error)> ReadMessageAsync()
        {
            StringBuilder line = new StringBuilder();
            if (_resync)
            {
                if (!await SkipToHeaderAsync())
                {
                    return (null, null);
                }
                _resync = false;
                // SkipToHeaderAsync consumed the header name, so it is put back for the header
                // line to parse as usual.
                line.Append(ContentLengthHeader);
            }

            int contentLength = -1;
            // Header lines end with CR LF, and an empty line (CR LF CR LF) ends the headers.
            int state = 0; // 0: in a line, 1: CR, 2: CR LF, 3: CR LF CR
            while (true)
            {
                int c = await NextByteAsync();
                if (c < 0)
                {
                    return (null, null);
                }
                switch (state)
                {
                    case 0:
                        if (c == CR)
                            state = 1;
                        else if (c == LF)
                            return Error(ErrorStrings.DAPReaderLFWithoutCR);
                        else
                            line.Append((char)c);
                        break;
                    case 1:
                        if (c == LF)
                        {
                            // An empty line can only come before the first header. It is skipped
                            // rather than taken as the end of the headers.
                            if (line.Length > 0)
                            {
                                ParseHeaderLine(line.ToString(), ref contentLength);
                                line.Clear();
                                state = 2;
                            }
                            else
                            {
                                state = 0;
                            }
                        }
                        else if (c == CR)
                            return Error(ErrorStrings.DAPReaderCRAfterCR);
                        else
                        {
                            // A CR not followed by LF is kept as part of the line.
                            line.Append('\r').Append((char)c);
                            state = 0;
                        }
                        break;
                    case 2:
                        if (c == CR)
                            state = 3;
                        else if (c == LF)
                            return Error(ErrorStrings.DAPReaderLFAfterLF);
                        else
                        {
                            line.Append((char)c);
                            state = 0;
                        }
                        break;
                    // State 3: an LF completes the blank line. A missing Content-Length arrives
                    // here as -1 and is reported by ReadBodyAsync.
                    default:
                        if (c == LF)
                            return await ReadBodyAsync(contentLength);
                        if (c == CR)
                            return Error(ErrorStrings.DAPReaderCRAfterCRLFCR);
                        line.Append('\r').Append((char)c);
                        state = 0;
                        break;
                }
            }
        }

        private async Task<(string message, string error)> ReadBodyAsync(int contentLength)
        {
            // A zero length is rejected too, so every accepted body has at least one byte.
            if (contentLength <= 0)
            {
                return Error(MissingContentLength);
            }
            byte[] body = new byte[contentLength];
            // The first byte is checked apart so that an extra CR or LF after the blank line is
            // reported as a framing error.
            int first = await NextByteAsync();
            if (first < 0)
            {
                return (null, null);
            }
            if (first == CR)
            {
                return Error(ErrorStrings.DAPReaderCRAfterCRLFCRLF);
            }
            if (first == LF)
            {
                return Error(ErrorStrings.DAPReaderLFAfterCRLFCRLF);
            }
            body[0] = (byte)first;
            int read = 1;
            while (read < contentLength)
            {
                if (_buffer.IsEmpty && !await FillAsync())
                {
                    return (null, null);
                }
                // Data may wrap past the end of the array. Example: capacity 65536, read index
                // 65530, write index 10 gives 6 bytes now and the rest from index 0 on the next
                // pass.
                int contiguous = _buffer.ReadIndex < _buffer.WriteIndex ? _buffer.WriteIndex - _buffer.ReadIndex : _buffer.Capacity - _buffer.ReadIndex;
                int chunk = Math.Min(Math.Min(contiguous, _buffer.Size), contentLength - read);
                Array.Copy(_buffer.Buffer, _buffer.ReadIndex, body, read, chunk);
                _buffer.IncrementReadIndex(chunk);
                read += chunk;
            }
            // Content-Length counts UTF-8 bytes, not characters.
            return (Encoding.UTF8.GetString(body), null);
        }

        private static void ParseHeaderLine(string line, ref int contentLength)
        {
            int colon = line.IndexOf(':');
            // The name is matched ignoring case and surrounding blanks. Other headers are ignored,
            // and if Content-Length appears twice the last one wins.
            if (colon > 0 && line.Substring(0, colon).Trim().Equals(ContentLengthHeader, StringComparison.OrdinalIgnoreCase))
            {
                if (!int.TryParse(line.Substring(colon + 1).Trim(), out contentLength))
                {
                    contentLength = -1;
                }
            }
        }

        private (string message, string error) Error(string error)
        {
            // Every error makes the next read resynchronise.
            _resync = true;
            return (null, error);
        }

        /// <summary>
        /// Drops bytes up to the next "Content-Length"
        /// </summary>
        private async Task<bool> SkipToHeaderAsync()
        {
            int matched = 0;
            while (matched < ContentLengthHeader.Length)
            {
                int c = await NextByteAsync();
                if (c < 0)
                {
                    return false;
                }
                // Restarting at 1 on a 'C' is enough because 'C' occurs only at the start of
                // "Content-Length", so no partial match can be lost.
                matched = c == ContentLengthHeader[matched] ? matched + 1 : (c == ContentLengthHeader[0] ? 1 : 0);
            }
            return true;
        }

        private async Task<int> NextByteAsync()
        {
            if (_buffer.IsEmpty && !await FillAsync())
            {
                return -1;
            }
            // Returned as 0–255 so that -1 can only mean end of stream.
            byte b = _buffer.Buffer[_buffer.ReadIndex];
            _buffer.IncrementReadIndex(1);
            return b;
        }

        private async Task<bool> FillAsync()
        {
            // Only the contiguous free space is filled, so a fill stops at the array end and the
            // next one starts at index 0. A read of 0 means the stream ended.
            int read = await _stream.ReadAsync(_buffer.Buffer, _buffer.WriteIndex, _buffer.GetContiguousFreeSpace());
            if (read <= 0)
            {
                return false;
            }
            _buffer.IncrementWriteIndex(read);
            return true;
        }
    }
}
