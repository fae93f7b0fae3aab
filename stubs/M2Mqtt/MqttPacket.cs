// Stand-in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt), written from its callers.
// MQTT 3.1.1 framing shared by the client and the broker: fixed header, remaining length, strings, topic filters.
using System.IO;
using System.Text;

namespace uPLibrary.Networking.M2Mqtt
{
    internal static class MqttPacket
    {
        internal const byte CONNECT = 0x10;
        internal const byte CONNACK = 0x20;
        internal const byte PUBLISH = 0x30;
        internal const byte PUBACK = 0x40;
        internal const byte SUBSCRIBE = 0x82;
        internal const byte SUBACK = 0x90;
        internal const byte PINGREQ = 0xC0;
        internal const byte PINGRESP = 0xD0;
        internal const byte DISCONNECT = 0xE0;

        // Writes one whole packet; callers hold their own write lock.
        internal static void Write(Stream stream, byte header, byte[] body)
        {
            MemoryStream packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                byte digit = (byte)(length % 128);
                length /= 128;
                packet.WriteByte(length > 0 ? (byte)(digit | 0x80) : digit);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            stream.Write(packet.ToArray(), 0, (int)packet.Length);
            stream.Flush();
        }

        // Reads one whole packet; false when the connection has ended.
        internal static bool Read(Stream stream, out byte header, out byte[] body)
        {
            body = null;
            int first = stream.ReadByte();
            header = (byte)first;
            if (first < 0)
            {
                return false;
            }
            int length = 0;
            int multiplier = 1;
            int digit;
            do
            {
                digit = stream.ReadByte();
                if (digit < 0)
                {
                    return false;
                }
                length += (digit & 0x7F) * multiplier;
                multiplier *= 128;
            } while ((digit & 0x80) != 0);
            body = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(body, read, length - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        internal static byte[] Join(params byte[][] parts)
        {
            MemoryStream joined = new MemoryStream();
            foreach (byte[] part in parts)
            {
                joined.Write(part, 0, part.Length);
            }
            return joined.ToArray();
        }

        internal static byte[] UShort(int value)
        {
            return new byte[] { (byte)(value >> 8), (byte)value };
        }

        internal static int ReadUShort(byte[] body, ref int pos)
        {
            int value = (body[pos] << 8) | body[pos + 1];
            pos += 2;
            return value;
        }

        internal static byte[] String(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            return Join(UShort(bytes.Length), bytes);
        }

        internal static string ReadString(byte[] body, ref int pos)
        {
            int length = ReadUShort(body, ref pos);
            string text = Encoding.UTF8.GetString(body, pos, length);
            pos += length;
            return text;
        }

        // PUBLISH packet: header carries QoS and retain; the packet id is there only for QoS 1.
        internal static void WritePublish(Stream stream, string topic, byte[] message, byte qosLevel, bool retain, int messageId)
        {
            byte header = (byte)(PUBLISH | (qosLevel << 1) | (retain ? 1 : 0));
            byte[] id = qosLevel > 0 ? UShort(messageId) : new byte[0];
            Write(stream, header, Join(String(topic), id, message));
        }

        // Topic filter match with the '+' (one level) and '#' (this level and all below) wildcards.
        internal static bool Match(string filter, string topic)
        {
            string[] f = filter.Split('/');
            string[] t = topic.Split('/');
            for (int i = 0; i < f.Length; i++)
            {
                if (f[i] == "#")
                {
                    return true;
                }
                if (i >= t.Length || (f[i] != "+" && f[i] != t[i]))
                {
                    return false;
                }
            }
            return f.Length == t.Length;
        }
    }
}
