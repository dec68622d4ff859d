// Stand-in for the maker's Ixvera.Proglibs.Ipc2 marshallers and byte streams, which no registry
// serves: only the members that the library calls.
using System;
using System.IO;
using System.Text;

namespace Ixvera.Proglibs.Ipc2
{
    /// <summary>
    /// One message's bytes: a request or reply is written through Writer or read through Reader.
    /// </summary>
    public class ByteStream
    {
        readonly MemoryStream mBuffer;
        public BinaryReader Reader { get; }
        public BinaryWriter Writer { get; }

        internal ByteStream(MemoryStream buffer)
        {
            mBuffer = buffer;
            Reader = new BinaryReader(buffer);
            Writer = new BinaryWriter(buffer);
        }

        internal byte[] ToArray()
        {
            return mBuffer.ToArray();
        }
    }

    // Same four bytes as BinaryWriter.Write(int), since the library mixes both.
    public static class IntMarshaller
    {
        public static int SizeOf(int value)
        {
            return sizeof(int);
        }

        public static void Encode(BinaryWriter toSend, int value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static int Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadInt32();
        }
    }

    public static class ByteMarshaller
    {
        public static void Encode(BinaryWriter toSend, byte value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static byte Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadByte();
        }
    }

    public static class BoolMarshaller
    {
        public static int SizeOf(bool value)
        {
            return sizeof(bool);
        }

        public static void Encode(BinaryWriter toSend, bool value, ConnectionHandler ch)
        {
            toSend.Write(value);
        }

        public static bool Decode(BinaryReader data, ConnectionHandler ch)
        {
            return data.ReadBoolean();
        }
    }

    /// <summary>
    /// A length and the UTF-8 bytes; length -1 stands for null, so null and "" come back as they
    /// went.
    /// </summary>
    public static class StringMarshaller
    {
        public static int SizeOf(string value)
        {
            return sizeof(int) + (value == null ? 0 : Encoding.UTF8.GetByteCount(value));
        }

        public static void Encode(BinaryWriter toSend, string value, ConnectionHandler ch)
        {
            if (value == null)
            {
                toSend.Write(-1);
                return;
            }
            var bytes = Encoding.UTF8.GetBytes(value);
            toSend.Write(bytes.Length);
            toSend.Write(bytes);
        }

        public static string Decode(BinaryReader data, ConnectionHandler ch)
        {
            int length = data.ReadInt32();
            if (length < 0)
                return null;
            var bytes = data.ReadBytes(length);
            if (bytes.Length != length)
                throw new EndOfStreamException("String runs past the end of the message");
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
