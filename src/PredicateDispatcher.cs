/*
 * Marshals any Predicate polymorphically: it writes an Int32 type tag before the body, and when
 * reading it picks the concrete marshaller from that tag. SizeOf, Encode and Decode test for the
 * subclasses before falling back to the base Predicate. That order matters because every subclass
 * is also a Predicate.
 */
using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi {
    public static class PredicateDispatcher
    {
        /// <summary>
        /// These numeric values are the wire tags; renumbering them changes what the other end
        /// decodes.
        /// </summary>
        private enum Type
        {
            Base = 0,
            Symbolic = 1,
            Numeric = 2,
        };
    
        /* Marshaller.SizeOf */
        public static int SizeOf(Predicate value)
        {
            // For example, a SymbolicPredicate costs four tag bytes plus the sizes of its name and
            // its symbol list.
            if (value is SymbolicPredicate) return sizeof(Int32) + SymbolicPredicateMarshaller.SizeOf((SymbolicPredicate)value);
            if (value is NumericPredicate) return sizeof(Int32) + NumericPredicateMarshaller.SizeOf((NumericPredicate)value);
            return sizeof(Int32) + PredicateMarshaller.SizeOf(value);
        }
        
        public static void Encode(BinaryWriter data, Predicate value, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            if (value is SymbolicPredicate) { IntMarshaller.Encode(data, (Int32)Type.Symbolic, ch); SymbolicPredicateMarshaller.Encode(data, (SymbolicPredicate) value, ch, brokers); return; }
            if (value is NumericPredicate) { IntMarshaller.Encode(data, (Int32)Type.Numeric, ch); NumericPredicateMarshaller.Encode(data, (NumericPredicate) value, ch, brokers); return; }
            IntMarshaller.Encode(data, (Int32)Type.Base, ch); PredicateMarshaller.Encode(data, value, ch, brokers);
        }
    
        public static Predicate Decode(BinaryReader data, ConnectionHandler ch, IInterfaceBrokers brokers)
        {
            Type type = (Type)IntMarshaller.Decode(data, ch);
            switch(type) {
                case Type.Base: return PredicateMarshaller.Decode(data, ch, brokers);
                case Type.Symbolic: return SymbolicPredicateMarshaller.Decode(data, ch, brokers);
                case Type.Numeric: return NumericPredicateMarshaller.Decode(data, ch, brokers);
                // An unknown tag yields null without reading the body bytes that follow.
                default: return null;
            }
        }
    }
}
