using System;
using System.IO;
using Ixvera.Proglibs.Ipc2;

namespace Ixvera.IFace.Chconfigi {
    using ValueType = Int32;

    /// <summary>
    /// Values travel as raw Int32, so existing numbers must never be renumbered.
    /// </summary>
    public enum ContradictionType : Int32 {
        NotAvailable = 0,
        NotSupported = 1,
        Violation = 2
    }

    // Translate from the C# class to the correct format for the specific language of another end as needed.
    public static class ContradictionTypeMarshaller
    {
        /* Marshaller.SizeOf */
        public static int SizeOf(ContradictionType value)
        {
            return sizeof(ValueType);
        }
        
        public static void Encode(BinaryWriter toSend, ContradictionType value, ConnectionHandler ch)
        {
            toSend.Write((ValueType)value);
        }
    
        public static ContradictionType Decode(BinaryReader data, ConnectionHandler ch)
        {
            // An out-of-range integer still casts without error to an undefined enum value.
            return (ContradictionType)data.ReadInt32();
        }
    }
}
