using System;
using System.IO;
using Ixvera.Proglibs.Dus;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi {
    // Translate from the C# class to the correct format for the specific language of another end as needed.
    public static class PredicateMarshaller
    {
        /* Marshaller.SizeOf */
        public static int SizeOf(Predicate value)
        {
            int result = 0;
            result += StringMarshaller.SizeOf(value.Name);
            return result;
        }
        
        /* Marshaller.Encode */
        public static void Encode(BinaryWriter toSend, Predicate item, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // The wire form is just the string; SizeOf must stay in step with this single field.
            StringMarshaller.Encode(toSend, item.Name, ch);
        }
    
        /* Marshaller.Decode */
        public static Predicate Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            // Starts from an empty Name default, then overwrites it with the decoded string, which
            // may be null depending on StringMarshaller.
            Predicate item = new Predicate();
            item.Name = StringMarshaller.Decode(data, ch);
            return item;
        }
    }
}
