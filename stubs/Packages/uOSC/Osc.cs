// Stand-in for the uOSC package's OSC data: messages and bundles with their encoding and parsing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace uOSC
{
    public struct Message
    {
        public string address;
        public object[] values;

        public Message(string address, params object[] values)
        {
            this.address = address;
            this.values = values ?? new object[0];
        }

        /// <summary>OSC 1.0: address and type tag strings, then the arguments, all big-endian and padded to 4 bytes.</summary>
        public byte[] ToBytes()
        {
            var s = new MemoryStream();
            var tags = new StringBuilder(",");
            foreach (var v in values)
                tags.Append(v is int ? 'i' : v is float ? 'f' : v is string ? 's' : v is byte[] ? 'b' : v is bool b ? (b ? 'T' : 'F') : throw new ArgumentException("OSC cannot carry " + v?.GetType()));
            Osc.WriteString(s, address);
            Osc.WriteString(s, tags.ToString());
            foreach (var v in values)
            {
                if (v is int i) Osc.WriteInt(s, i);
                else if (v is float f) Osc.WriteInt(s, BitConverter.SingleToInt32Bits(f));
                else if (v is string str) Osc.WriteString(s, str);
                else if (v is byte[] blob) { Osc.WriteInt(s, blob.Length); s.Write(blob, 0, blob.Length); Osc.Pad(s); }
            }
            return s.ToArray();
        }
    }

    public class Bundle
    {
        public ulong timestamp = 1; // "immediately"
        public readonly List<object> elements = new List<object>();

        public void Add(Message message) { elements.Add(message); }
        public void Add(Bundle bundle) { elements.Add(bundle); }

        public byte[] ToBytes()
        {
            var s = new MemoryStream();
            Osc.WriteString(s, "#bundle");
            Osc.WriteInt(s, (int)(timestamp >> 32));
            Osc.WriteInt(s, (int)timestamp);
            foreach (var e in elements)
            {
                var data = e is Message m ? m.ToBytes() : ((Bundle)e).ToBytes();
                Osc.WriteInt(s, data.Length);
                s.Write(data, 0, data.Length);
            }
            return s.ToArray();
        }
    }

    public static class Osc
    {
        /// <summary>The messages of a packet, those of nested bundles in order. Throws FormatException on a broken packet.</summary>
        public static List<Message> Parse(byte[] data)
        {
            var list = new List<Message>();
            Parse(data, 0, data.Length, list);
            return list;
        }

        static void Parse(byte[] d, int pos, int end, List<Message> list)
        {
            string address = ReadString(d, ref pos, end);
            if (address == "#bundle")
            {
                pos += 8;
                while (pos < end)
                {
                    int size = ReadInt(d, ref pos, end);
                    if (size < 0 || pos + size > end) throw new FormatException("bundle element too long");
                    Parse(d, pos, pos + size, list);
                    pos += size;
                }
                return;
            }
            if (!address.StartsWith("/")) throw new FormatException("not an OSC address: " + address);
            string tags = pos < end ? ReadString(d, ref pos, end) : ",";
            var values = new List<object>();
            for (int i = 1; i < tags.Length; i++)
            {
                switch (tags[i])
                {
                    case 'i': values.Add(ReadInt(d, ref pos, end)); break;
                    case 'f': values.Add(BitConverter.Int32BitsToSingle(ReadInt(d, ref pos, end))); break;
                    case 's': values.Add(ReadString(d, ref pos, end)); break;
                    case 'b':
                        int n = ReadInt(d, ref pos, end);
                        if (n < 0 || pos + n > end) throw new FormatException("blob too long");
                        values.Add(d.AsSpan(pos, n).ToArray());
                        pos += (n + 3) & ~3;
                        break;
                    case 'T': values.Add(true); break;
                    case 'F': values.Add(false); break;
                    default: throw new FormatException("unknown OSC type " + tags[i]);
                }
            }
            list.Add(new Message(address, values.ToArray()));
        }

        static int ReadInt(byte[] d, ref int pos, int end)
        {
            if (pos + 4 > end) throw new FormatException("packet too short");
            int v = (d[pos] << 24) | (d[pos + 1] << 16) | (d[pos + 2] << 8) | d[pos + 3];
            pos += 4;
            return v;
        }

        static string ReadString(byte[] d, ref int pos, int end)
        {
            int zero = Array.IndexOf(d, (byte)0, pos, end - pos);
            if (zero < 0) throw new FormatException("unterminated OSC string");
            var s = Encoding.UTF8.GetString(d, pos, zero - pos);
            pos = (zero + 4) & ~3;
            return s;
        }

        internal static void WriteInt(Stream s, int v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }

        internal static void WriteString(Stream s, string v)
        {
            var b = Encoding.UTF8.GetBytes(v);
            s.Write(b, 0, b.Length);
            s.WriteByte(0);
            Pad(s);
        }

        internal static void Pad(Stream s)
        {
            while (s.Length % 4 != 0) s.WriteByte(0);
        }
    }
}
