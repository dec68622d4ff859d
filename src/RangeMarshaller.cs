/*
 * Writes a Range as its lower bound then its upper bound, each through IntMarshaller, and reads
 * them back in the same order.
 */
using System;
using System.IO;

using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi
{
    public static class RangeMarshaller
    {
        public static int SizeOf(Range value)
        {
            return IntMarshaller.SizeOf(value.LowerBound)
                + IntMarshaller.SizeOf(value.UpperBound);
        }

        public static void Encode(BinaryWriter toSend, Range item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            IntMarshaller.Encode(toSend, item.LowerBound, ch);
            IntMarshaller.Encode(toSend, item.UpperBound, ch);
        }

        public static Range Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // Object initializers run in textual order, so LowerBound is read first, matching
            // Encode.
            return new Range()
            {
                LowerBound = IntMarshaller.Decode(data, ch),
                UpperBound = IntMarshaller.Decode(data, ch),
            };
        }
    }
}
