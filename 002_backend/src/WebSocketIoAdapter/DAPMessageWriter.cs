using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using QuaveVel.Common;
using QuaveVel.DebugAdapterProtocol.Protocol;

namespace QuaveVel.WebSocketIoAdapter
{
    /// <summary>
    /// Writes protocol messages as Content-Length framed JSON, numbering them (seq)
    /// </summary>
    internal class DAPMessageWriter
    {
        /// <summary>
        /// Null members are left out of the JSON.
        /// </summary>
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
        private readonly Stream _stream;
        private readonly object _lock = new object();
        private int _seq;

        internal DAPMessageWriter(Stream stream)
        {
            if (!stream.CanWrite)
            {
                throw new ArgumentException(ErrorStrings.DAPWriterStreamNoWriting);
            }
            _stream = stream;
        }

        internal void Write(ProtocolMessage message)
        {
            // Keeps seq numbers in the order messages are written, and keeps one message's header
            // and body from interleaving with another's.
            lock (_lock)
            {
                message.seq = ++_seq;
                byte[] body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, s_settings));
                // The length is the UTF-8 byte count of the body, not the string length.
                byte[] header = Encoding.ASCII.GetBytes($"Content-Length: {body.Length}\r\n\r\n");
                _stream.Write(header, 0, header.Length);
                _stream.Write(body, 0, body.Length);
                _stream.Flush();
            }
        }
    }
}
