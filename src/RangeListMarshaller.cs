/*
 * Marshals a list of ranges as an Int32 count followed by each range through RangeMarshaller, and
 * SizeOf returns four bytes plus the size of every range. Decode reads the count first and then
 * exactly that many ranges, so the stream must carry them in the order Encode wrote them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi {
    // Translate from the C# class to the correct format for the specific language of another end as needed.
    public static class RangeListMarshaller
    {
        /* Marshaller.SizeOf */
        public static int SizeOf(List<Range> value)
        {
            int result = sizeof(Int32);
            foreach (Range i in value)
            {
                result += RangeMarshaller.SizeOf(i);
            }
            return result;
        }
        
        public static void Encode(BinaryWriter toSend, List<Range> rangeList, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // The list is copied so that the count matches the enumerated ranges; a null argument
            // fails here when the list is constructed.
            List<Range> elements = new List<Range>(rangeList);
            int size = elements.Count;
    
            toSend.Write(size);
            foreach (Range i in elements)
            {
                RangeMarshaller.Encode(toSend, i, ch, brokers);
            }
        }
    
        public static List<Range> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            int size = data.ReadInt32();
            // A negative count throws InvalidDataException; a count of zero produces an empty list
            // without reading further.
            if (size < 0)
            {
                throw new InvalidDataException("Invalid element count in RangeList: " + size);
            }
            List<Range> rangeList = new List<Range>();
    
            for (int i = 0; i < size; i++)
            {
                rangeList.Add(RangeMarshaller.Decode(data, ch, brokers));
            }
            return rangeList;
        }
    }
}
