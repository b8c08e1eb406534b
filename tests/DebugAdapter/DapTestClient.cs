using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Tests.DebugAdapter
{
    /// <summary>
    /// Writes framed DAP messages to the adapter and reads its framed replies (with a timeout)
    /// </summary>
    internal class DapTestClient
    {
        private readonly Stream _input;
        private readonly Stream _output;

        internal DapTestClient(Stream adapterInput, Stream adapterOutput)
        {
            _input = adapterInput;
            _output = adapterOutput;
        }

        internal static byte[] Frame(string json)
        {
            // Content-Length counts UTF-8 bytes, not characters. For "é" the byte count is 2 and
            // the char count is 1, so json.Length would cut the body short.
            return Encoding.UTF8.GetBytes($"Content-Length: {Encoding.UTF8.GetByteCount(json)}\r\n\r\n{json}");
        }

        internal void Send(string json)
        {
            byte[] bytes = Frame(json);
            _input.Write(bytes, 0, bytes.Length);
            _input.Flush();
        }

        /// <summary>
        /// The next message, or null at the end of the stream
        /// </summary>
        internal JObject Read(int timeoutMs = 10000)
        {
            // The read runs on a Task only so that it can time out. A timed-out read is not
            // cancelled and keeps reading in the background.
            Task<JObject> read = Task.Run(() => ReadFrame(_output));
            if (!read.Wait(timeoutMs))
            {
                throw new TimeoutException("No message from the adapter");
            }
            return read.Result;
        }

        internal static JObject ReadFrame(Stream stream)
        {
            StringBuilder header = new StringBuilder();
            // The header is read one byte at a time so that no body byte is consumed. Each byte is
            // cast straight to char, so the header is taken as ASCII.
            while (!header.ToString().EndsWith("\r\n\r\n"))
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                header.Append((char)b);
            }
            // Expects exactly one Content-Length header. "Content-Length: 12\r\n\r\n" gives 12.
            int length = int.Parse(header.ToString().Trim().Substring("Content-Length:".Length).Trim());
            byte[] body = new byte[length];
            int read = 0;
            // Stream.Read may return fewer bytes than asked for, so it loops until the whole body
            // is in. End of stream part way through gives null, as it does in the header.
            while (read < length)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return JObject.Parse(Encoding.UTF8.GetString(body));
        }

        /// <summary>
        /// Starts the built adapter (its real Main) with the given arguments
        /// </summary>
        internal static Process StartAdapter(string arguments)
        {
            string dll = typeof(QuaveVel.VsCodeDebuggerAdapter.Server.DebugSession).Assembly.Location;
            // Uses DOTNET_HOST_PATH when it is set and falls back to "dotnet" on the PATH.
            ProcessStartInfo psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", $"\"{dll}\" {arguments}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = Path.GetTempPath()
            };
            return Process.Start(psi);
        }
    }
}
