/*
 * Converts a SymbolicPredicate to and from a byte stream as its name followed by its symbol list,
 * and SizeOf sums the same two parts. Encode and Decode must keep this field order;
 * PredicateDispatcher writes and reads the type tag that selects this marshaller.
 */
using System.IO;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi {
    // Translate from the C# class to the correct format for the specific language of another end as needed.
    public static class SymbolicPredicateMarshaller
    {
        /* Marshaller.SizeOf */
        public static int SizeOf(SymbolicPredicate value)
        {
            int result = 0;
            result += StringMarshaller.SizeOf(value.Name);
            // Enumerates IncludedValues, so it must be non-null here, as it must be in Encode.
            result += SymbolListMarshaller.SizeOf(value.IncludedValues);
            return result;
        }
        
        /* Marshaller.Encode */
        public static void Encode(BinaryWriter toSend, SymbolicPredicate item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            StringMarshaller.Encode(toSend, item.Name, ch);
    
            Dus.Assert(item.IncludedValues != null, "Marshalling error: Non-optional element 'item.IncludedValues' in struct 'SymbolicPredicate' is null!");
            SymbolListMarshaller.Encode(toSend, item.IncludedValues, ch, brokers);
        }
    
        /* Marshaller.Decode */
        public static SymbolicPredicate Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            SymbolicPredicate item = new SymbolicPredicate();
            item.Name = StringMarshaller.Decode(data, ch);
            // Decode always leaves a list here, which is empty when the encoded count is zero.
            item.IncludedValues = SymbolListMarshaller.Decode(data, ch, brokers);
            return item;
        }
    }
}
