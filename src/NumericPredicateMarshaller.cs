/*
 * Converts a NumericPredicate to and from a byte stream as its name followed by its range list,
 * and SizeOf predicts the encoded length. All three methods must keep the same field order,
 * because Decode reads the fields back in the order Encode writes them.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi {
    // Translate from the C# class to the correct format for the specific language of another end as needed.
    public static class NumericPredicateMarshaller
    {
        /* Marshaller.SizeOf */
        public static int SizeOf(NumericPredicate value)
        {
            int result = 0;
            result += StringMarshaller.SizeOf(value.Name);
            // Requires a non-null range list, because the list's size is computed by enumerating
            // it.
            result += RangeListMarshaller.SizeOf(value.IncludedValues);
            return result;
        }
        
        /* Marshaller.Encode */
        public static void Encode(BinaryWriter toSend, NumericPredicate item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            StringMarshaller.Encode(toSend, item.Name, ch);
    
            Dus.Assert(item.IncludedValues != null, "Marshalling error: Non-optional element 'item.IncludedValues' in struct 'NumericPredicate' is null!");
            RangeListMarshaller.Encode(toSend, item.IncludedValues, ch, brokers);
        }
    
        /* Marshaller.Decode */
        public static NumericPredicate Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            NumericPredicate item = new NumericPredicate();
            item.Name = StringMarshaller.Decode(data, ch);
            // The fields are read in the order Encode wrote them. The type tag that selects this
            // marshaller is handled by PredicateDispatcher, not here.
            item.IncludedValues = RangeListMarshaller.Decode(data, ch, brokers);
            return item;
        }
    }
}
