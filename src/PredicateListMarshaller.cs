/*
 * Marshals a list of predicates as an Int32 count followed by each element through
 * PredicateDispatcher, so every element carries its own type tag. SizeOf adds four count bytes to
 * the sum of the dispatched element sizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi {
    // Translate from the C# class to the correct format for the specific language of another end as needed.
    public static class PredicateListMarshaller
    {
        /* Marshaller.SizeOf */
        public static int SizeOf(List<Predicate> value)
        {
            int result = sizeof(Int32);
            foreach (Predicate i in value)
            {
                result += PredicateDispatcher.SizeOf(i);
            }
            return result;
        }
        
        public static void Encode(BinaryWriter toSend, List<Predicate> predicateList, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // Encoding works on a copy, so the count that is written and the elements that are
            // enumerated come from one snapshot.
            List<Predicate> elements = new List<Predicate>(predicateList);
            int size = elements.Count;
    
            toSend.Write(size);
            foreach (Predicate i in elements)
            {
                PredicateDispatcher.Encode(toSend, i, ch, brokers);
            }
        }
    
        public static List<Predicate> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            int size = data.ReadInt32();
            // A negative count is rejected outright; a count of zero yields an empty list.
            if (size < 0)
            {
                throw new InvalidDataException("Invalid element count in PredicateList: " + size);
            }
            List<Predicate> predicateList = new List<Predicate>();
    
            for (int i = 0; i < size; i++)
            {
                // Each element reads its own tag first, so a mix of symbolic and numeric
                // predicates decodes in order.
                predicateList.Add(PredicateDispatcher.Decode(data, ch, brokers));
            }
            return predicateList;
        }
    }
}
