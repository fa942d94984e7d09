// Stand-in for the body-worn system's signaling server: one websocket connection of it (server side of RFC 6455, text messages).
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace SignalingServerStandIn
{
    /// <summary>A client's websocket on the server side: the upgrade, text messages in and out.</summary>
    internal sealed class WebSocketConnection
    {
        private readonly Stream stream;

        public WebSocketConnection(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>The request line's path and query and the request's headers, names lower-cased.</summary>
        public static (string Path, System.Collections.Generic.Dictionary<string, string> Headers) ReadRequest(Stream stream)
        {
            var header = new StringBuilder();
            while (!header.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                var b = stream.ReadByte();
                if (b < 0)
                {
                    throw new IOException("Request cut short");
                }

                header.Append((char)b);
            }

            var lines = header.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var headers = lines.Skip(1).Where(line => line.Contains(':'))
                .ToDictionary(line => line.Substring(0, line.IndexOf(':')).Trim().ToLowerInvariant(), line => line.Substring(line.IndexOf(':') + 1).Trim());
            return (lines[0].Split(' ')[1], headers);
        }

        public static void Answer(Stream stream, string statusLine, string headers = "")
        {
            var response = Encoding.ASCII.GetBytes("HTTP/1.1 " + statusLine + "\r\n" + headers + "Content-Length: 0\r\n\r\n");
            stream.Write(response, 0, response.Length);
        }

        public void Accept(string key)
        {
            var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            var response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            stream.Write(response, 0, response.Length);
        }

        /// <summary>The next text message from the client (masked frames), or null when it closes.</summary>
        public string Read()
        {
            var message = new MemoryStream();
            while (true)
            {
                var head = ReadExactly(2);
                var opcode = head[0] & 0x0F;
                long length = head[1] & 0x7F;
                if (length == 126)
                {
                    var ext = ReadExactly(2);
                    length = (ext[0] << 8) | ext[1];
                }
                else if (length == 127)
                {
                    length = ReadExactly(8).Aggregate(0L, (value, b) => (value << 8) | b);
                }

                // Unmasked client frames are read as they come, whereas RFC 6455 has a server fail
                // the connection on any unmasked frame from a client.
                var mask = (head[1] & 0x80) != 0 ? ReadExactly(4) : new byte[4];
                var payload = ReadExactly((int)length);
                for (var i = 0; i < payload.Length; i++)
                {
                    payload[i] ^= mask[i % 4];
                }

                // A close frame ends the read and no close frame is sent back, whereas RFC 6455
                // has the endpoint that receives a close answer with one of its own.
                if (opcode == 8)
                {
                    return null;
                }

                // Ping and pong frames fall through here and are dropped, so no pong answers a
                // ping as RFC 6455 requires.
                if (opcode == 0 || opcode == 1)
                {
                    message.Write(payload, 0, payload.Length);
                    if ((head[0] & 0x80) != 0)
                    {
                        return Encoding.UTF8.GetString(message.ToArray());
                    }
                }
            }
        }

        public void Send(JObject message)
        {
            var payload = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
            var frame = new MemoryStream();
            frame.WriteByte(0x81);
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }

            frame.Write(payload, 0, payload.Length);
            lock (stream)
            {
                stream.Write(frame.ToArray(), 0, (int)frame.Length);
                stream.Flush();
            }
        }

        public void Close()
        {
            stream.Close();
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new IOException("Connection closed");
                }

                read += n;
            }

            return buffer;
        }
    }
}
