/*
 * Marshals a list of strings as an Int32 count followed by each string through StringMarshaller,
 * and SizeOf returns four bytes plus every string's encoded size. Decode reverses this by reading
 * the count and then that many strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi {
    // Translate from the C# class to the correct format for the specific language of another end as needed.
    public static class SymbolListMarshaller
    {
        /* Marshaller.SizeOf */
        public static int SizeOf(List<string> value)
        {
            int result = sizeof(Int32);
            foreach (string i in value)
            {
                result += StringMarshaller.SizeOf(i);
            }
            return result;
        }
        
        public static void Encode(BinaryWriter toSend, List<string> symbolList, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // Copying first keeps the written count consistent with the strings that are then
            // encoded.
            List<string> elements = new List<string>(symbolList);
            int size = elements.Count;
    
            toSend.Write(size);
            foreach (string i in elements)
            {
                StringMarshaller.Encode(toSend, i, ch);
            }
        }
    
        public static List<string> Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // For example, a list of two symbols is read back as the count 2 followed by two
            // encoded strings.
            int size = data.ReadInt32();
            // Negative counts are rejected before the list is created.
            if (size < 0)
            {
                throw new InvalidDataException("Invalid element count in SymbolList: " + size);
            }
            List<string> symbolList = new List<string>();
    
            for (int i = 0; i < size; i++)
            {
                symbolList.Add(StringMarshaller.Decode(data, ch));
            }
            return symbolList;
        }
    }
}
